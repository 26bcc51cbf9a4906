/*
 * Imports and exports per-card punch test data as CSV rows of bib number, notes, card number and
 * repeating code/mode/time triples. Import can first clear all SI data, then builds a DownloadData
 * from each row and saves it in its own transaction, linking it to an SiCard when one matches.
 * Depending on AllowCardReuse, punches are matched to the card immediately, or the affected
 * classes are collected and recalculated once at the end. Export takes all downloads of the event,
 * sorts them by the entry's bib number and then card number, and writes one row per download. The
 * time of day is shifted back by the offset that import adds, so re-importing an export with the
 * same offset restores the times. The nested Columns class defines the column layout used in both
 * directions.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// This class used for reading and writing method-of-entry checkpoint data (i.e. code, type, time) for testing.
    /// </summary>
    public static class ImportExportCSVTestData
    {
        /// <summary>
        /// offset is added to every parsed punch time. deleteExistingDataFirst removes the event's
        /// SI data before any rows are read.
        /// </summary>
        public static ProcessingResultWithCount ImportFile(Application application, Event eventObj, TimeSpan offset,
            bool deleteExistingDataFirst, CSV.CsvOrExcelDetails fileDetails)
        {
            var result = new ProcessingResultWithCount(application, "Import Test Data", ProcessingResultWithCount.CountType.Added, ProcessingResultWithCount.CountType.Errors);

            // The import layout has room for 192 punch triples; punch columns beyond what a row
            // uses are simply blank.
            var fields = new Columns(192);

            CSV csv = CSV.Read(fileDetails, fields.NumberColumns);

            // First delete all existing data.
            if (deleteExistingDataFirst)
            {
                // Errors from the deletion are recorded, but the import carries on.
                foreach (string errString in DeleteHelper.DeleteAllSiData(application, eventObj).Errors)
                {
                    result.AddError(errString);
                }
            }

            // If the event allows card reuse, punches are found as each record is inserted;
            // otherwise the affected classes are recalculated after the import.
            bool doRecalcsAsWeGo = eventObj.AllowCardReuse;
            // This list is filled from the per-row success callbacks, with each class added only
            // once.
            List<Class> classesToRecalc = new List<Class>();

            foreach (CSV.Row csvRow in csv.Rows)
            {
                if (CSV.IsLineEmpty(csvRow.Contents))
                {
                    continue;
                }

                DownloadData downloadData = null;
                try
                {
                    int cardNum;
                    // An invalid card number throws, is caught below, and discards the whole row.
                    if (!CardNumber.TryParse(csvRow.Contents[fields.CardNumber.Number], out cardNum))
                    {
                        throw new InvalidOperationException("SI-Card " + csvRow.Contents[fields.CardNumber.Number] + " is not valid.");
                    }
                    downloadData = new DownloadData(cardNum, PunchDataStatus.FromSiCard, false);

                    // Only punches in Punch mode get a visited order, numbered 1, 2, 3 in column
                    // order; punches in other modes do not advance the counter.
                    int visitedOrder = 1;
                    for (int repeatNo = 0; repeatNo < fields.Punches.NumberRepeats; repeatNo++)
                    {
                        // A triple whose code and mode are both blank is skipped, even if its time
                        // cell is filled.
                        if (string.IsNullOrEmpty(csvRow.Contents[fields.Punches.GetColumn(repeatNo, 0).Number])
                             && string.IsNullOrEmpty(csvRow.Contents[fields.Punches.GetColumn(repeatNo, 1).Number]))
                        {
                            continue; // Neither field specified: skip.
                        }

                        int? code = null;
                        if (!string.IsNullOrEmpty(csvRow.Contents[fields.Punches.GetColumn(repeatNo, 0).Number]))
                        {
                            // A non-numeric code throws and fails the whole row.
                            code = int.Parse(csvRow.Contents[fields.Punches.GetColumn(repeatNo, 0).Number]);
                        }

                        StationMode stationMode = StationMode.Punch; // Default
                        if (!string.IsNullOrEmpty(csvRow.Contents[fields.Punches.GetColumn(repeatNo, 1).Number]))
                        {
                            // Mode text must match a StationMode name, ignoring case; a blank mode
                            // means Punch.
                            stationMode = (StationMode)Enum.Parse(typeof(StationMode), csvRow.Contents[fields.Punches.GetColumn(repeatNo, 1).Number], true);
                        }

                        PunchDateTime timeOfDay = null;
                        if (!string.IsNullOrEmpty(csvRow.Contents[fields.Punches.GetColumn(repeatNo, 2).Number]))
                        {
                            // Time text must be in HH:MM:SS form, and .Value throws if it does not
                            // parse. For example, "09:15:00" with a one-hour offset becomes
                            // 10:15:00.
                            timeOfDay = PunchDateTime.ParseManualEntry(TimeFunctions.ParseTimeSpan(csvRow.Contents[fields.Punches.GetColumn(repeatNo, 2).Number], "HH:MM:SS").Value + offset, eventObj);
                        }

                        PunchData punchData = new PunchData(downloadData.CardNumber, timeOfDay, code, stationMode);

                        if (stationMode == StationMode.Punch)
                        {
                            punchData.VisitedOrder = visitedOrder;
                            visitedOrder++;
                        }

                        downloadData.AddPunch(punchData);
                    }
                }
                catch (Exception e)
                {
                    // Any parse error in a row records the error, marks the result failed, and
                    // clears downloadData so nothing from that row is saved.
                    result.AddError(e, csvRow);
                    result.AddProcessed(ProcessingResultWithCount.CountType.Errors);
                    result.Failed = true;
                    downloadData = null;
                }

                if (downloadData != null)
                {
                    SiCardDownload siCardToRecalc = null;

                    // Insert into database
                    eventObj.Database.RunTransaction(delegate (DataTransaction transaction)
                    {
                        Download download = new Download(eventObj, downloadData);
                        download.SaveAndPunches(transaction);

                        // When no SiCard matches the download, only the download and its punches
                        // are saved.
                        SiCard siCard = SiCardDownload.SiCardShouldBe(download);
                        if (siCard != null)
                        {
                            siCardToRecalc = new SiCardDownload(siCard, download);
                            siCardToRecalc.Save(transaction, false, !doRecalcsAsWeGo);
                            if (doRecalcsAsWeGo)
                            {
                                siCard.FindPunches(transaction);
                            }
                        }
                    }, delegate ()
                    {
                        // Only entries that have a class can be queued for recalculation.
                        if (siCardToRecalc != null && siCardToRecalc.SiCard.EntryEvent.Class != null)
                        {
                            // A class is queued either when recalculation is deferred for all
                            // cards, or when this entry needs complex scoring coordination, which
                            // cannot be settled one card at a time.
                            if (!doRecalcsAsWeGo || siCardToRecalc.SiCard.EntryEvent.ResultCalculationError ==
                                EntryEvent.ResultCalculationErrorType.ComplexScoringCoordinationRequired)
                            {
                                // No point recalcing each one as we insert 'cos we won't know if there are
                                // any missing now. So just recalc the class afterwards.
                                if (!classesToRecalc.Contains(siCardToRecalc.SiCard.EntryEvent.Class))
                                {
                                    classesToRecalc.Add(siCardToRecalc.SiCard.EntryEvent.Class);
                                }
                            }
                        }

                        // The row counts as added even when no SiCard matched it.
                        result.AddProcessed(ProcessingResultWithCount.CountType.Added);
                    }, delegate (Exception e)
                    {
                        result.AddError(e, csvRow);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Errors);
                        result.Failed = true;
                    });
                }
            }

            // Recalc classes for any times that need it now all are in.
            if (classesToRecalc.Count > 0)
            {
                // Each queued class is recalculated once, after all rows are saved. A failure is
                // recorded and marks the result failed, but the remaining classes are still
                // recalculated.
                foreach (Class @class in classesToRecalc)
                {
                    @class.Recalc(delegate(Exception e)
                    {
                        result.AddError(e);
                        result.Failed = true;
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Punch is the mode that import assumes for a blank cell, so export leaves the Mode cell
        /// empty for it; other modes are written by name.
        /// </summary>
        private const StationMode BlankMode = StationMode.Punch;

        /// <summary>
        /// Column numbers follow the order of construction: bib number, notes, card number, then
        /// maxPunches groups of code, mode and time.
        /// </summary>
        private class Columns : ColumnsBase
        {
            public Columns(int maxPunches) :
                base(false)
            {
                BibNumber = new Column(columns);
                Notes = new Column(columns);
                CardNumber = new Column(columns);
                Punches = new RepeatingColumnPattern(columns, maxPunches, 3);
            }

            public Column BibNumber { get; private set; }
            public Column Notes { get; private set; }
            public Column CardNumber { get; private set; }
            public RepeatingColumnPattern Punches { get; private set; }

            /// <summary>
            /// Repeating columns are titled by their position within the triple; all other columns
            /// keep the base title.
            /// </summary>
            protected override string ColumnTitle(Column col)
            {
                // Punch headers are recognised.
                string output = base.ColumnTitle(col);

                if (Punches.ContainsColumnNo(col.Number))
                {
                    switch (Punches.GetPointersFromColumnNumber(col.Number).PatternPtr)
                    {
                        case 0:
                            output = "Code";
                            break;
                        case 1:
                            output = "Mode";
                            break;
                        case 2:
                            output = "Time";
                            break;
                    }
                }

                return output;
            }
        }

        /// <summary>
        /// This method EXPORTS test data into a CSV.
        /// </summary>
        public static CSVPlus ExportFile(Event eventObj, TimeSpan offset)
		{
            // Get all downloads (and sort them by bib number, then card number).
            Download[] downloads = Download.GetAllForEventFast(eventObj);

            // Create a hash of downloads to entry events for sorting.
            Dictionary<Download, EntryEvent> downloadToEntry = new Dictionary<Download, EntryEvent>();
            // Each download maps to the entry event of its SiCard link, or to null when it has no
            // SiCardDownload.
            foreach (Download download in downloads)
            {
                EntryEvent entryEvent = null;
                SiCardDownload siCardDownload = SiCardDownload.GetForDownload(download);
                if (siCardDownload != null)
                {
                    entryEvent = siCardDownload.SiCard.EntryEvent;
                }
                downloadToEntry.Add(download, entryEvent);
            }

            // Sort.
            Array.Sort(downloads, delegate(Download x, Download y)
            {
                // Downloads with an entry sort before those without. Ties, including two unlinked
                // downloads, fall back to card number. For example, bibs 12 and 7 plus one
                // unlinked download sort as 7, 12, then the unlinked one.
                int comp = 0;
                EntryEvent entryEventX = downloadToEntry[x];
                EntryEvent entryEventY = downloadToEntry[y];
                if (entryEventX == null && entryEventY == null)
                {
                    comp = 0;
                }
                else if (entryEventX != null && entryEventY == null)
                {
                    comp = -1;
                }
                else if (entryEventX == null && entryEventY != null)
                {
                    comp = 1;
                }
                else
                {
                    comp = BibNumberTable.CompareBibNumbers(entryEventX.BibNumberForDisplay(false), entryEventY.BibNumberForDisplay(false), false);
                }

                if (comp == 0)
                {
                    comp = x.CardNumber.CompareTo(y.CardNumber);
                }
                return comp;
            });

            // Find max punches in a download.
			int maxPunches = 0;
			foreach (Download download in downloads)
			{
				// The width is measured on filtered punches, so the column count matches what is
				// written below.
				maxPunches = Math.Max(maxPunches, FilterPunchesToInclude(download.AllPunchesAsPunch).Length);
			}

			// With no downloads, maxPunches stays 0 and only the fixed columns are created.
			Columns fields = new Columns(maxPunches);

            CSVPlus csv = new CSVPlus("Data", fields.NumberColumns);

            // Create header.
            CSVPlus.Cell[] headerInfo = new CSVPlus.Cell[fields.NumberColumns];
            for (int count = 0; count < fields.NumberColumns; count++)
            {
                headerInfo[count] = new CSVPlus.Cell(fields.Titles[count]);
            }
            csv.AddLine(headerInfo);

            // Add lines.
            CSVPlus.Cell[] line;
            foreach (Download download in downloads)
			{
				line = new CSVPlus.Cell[fields.NumberColumns];

                // Bib-Number
                if (download.Event.BibNumberApplies(false) &&
                    downloadToEntry[download] != null)
                {
                    // The bib cell is filled only when the event uses bib numbers and the download
                    // is linked to an entry; the Notes column is never filled.
                    line[fields.BibNumber.Number] =
                        new CSVPlus.Cell(downloadToEntry[download].BibNumberForDisplay(false).Number);
                }

                // CardNumber will always be specified for this method as it is a download, not a card
                line[fields.CardNumber.Number] = new CSVPlus.Cell(download.CardNumber);

                DownloadPunch[] punches = FilterPunchesToInclude(download.AllPunchesAsPunch);
                for (int punchCount = 0; punchCount < punches.Length; punchCount++)
                {
                    if (punches[punchCount].ControlCode != null)
                    {
                        line[fields.Punches.GetColumn(punchCount, 0).Number] =
                            new CSVPlus.Cell(punches[punchCount].ControlCode.Value);
                    }

                    // The mode is left blank when it is null or equal to BlankMode, which import
                    // reads back as Punch.
                    if (punches[punchCount].PunchStationMode != null &&
                        punches[punchCount].PunchStationMode != BlankMode)
                    {
                        line[fields.Punches.GetColumn(punchCount, 1).Number] =
                            new CSVPlus.Cell(punches[punchCount].PunchStationMode.Value.ToString());
                    }

                    if (punches[punchCount].CalculatedTimeOfDay != null)
                    {
                        // The offset is subtracted here, reversing the import: a stored 10:15:00
                        // with a one-hour offset exports as 09:15:00. The time uses the event's
                        // calculation time-of-day format.
                        line[fields.Punches.GetColumn(punchCount, 2).Number] =
                            new CSVPlus.Cell((punches[punchCount].CalculatedTimeOfDay.Value - offset), false, false,
                                download.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));
                    }
                }

                csv.AddLine(line);
			}

            return csv;
		}

        /// <summary>
        /// When the event ignores punches not from this event, only punches whose station has a
        /// control master in the event are kept. Otherwise every punch is returned, in its original
        /// order.
        /// </summary>
        private static DownloadPunch[] FilterPunchesToInclude(DownloadPunch[] punchesIn)
        {
            List<DownloadPunch> punchesOut = new List<DownloadPunch>();
            foreach (DownloadPunch punch in punchesIn)
            {
                bool include = true;

                if (punch.Download.Event.IgnorePunchesNotFromThisEvent)
                {
                    include = punch.Download.Event.GetControlMasterForStation(punch.StationConfig) != null;
                }

                if (include)
                {
                    punchesOut.Add(punch);
                }
            }
            return punchesOut.ToArray();
        }
    }
}
