/*
 * Exports every download of the current event to an .xlsx sheet. Each download gets one row
 * holding its bib number, its card number, and three cells per punch: control code, station mode
 * and time of day. WriteFile does its work in a background process. It links each download to its
 * entry, sorts the downloads, and sizes the punch columns from the longest filtered punch list. It
 * then writes a title row and one data row per download before saving. FilterPunchesToInclude is
 * applied both when sizing the columns and when filling the rows, so every row's punches fit the
 * header.
 */
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
	public class ExportComplexScoringTestDataView : ImportExportComplexScoringTestDataViewBase, IWriteFileView
	{
		/// <summary>
		/// Path chosen by the user. It is created in DelayedBuild and read only when the background
		/// export saves the file.
		/// </summary>
		TextBoxBrowseFile filename;
        public ExportComplexScoringTestDataView(SiTiming application, View parentView) :
			base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
			filename = new TextBoxBrowseFile(this, false);
			filename.Label = "File";
			filename.SetFileExtension(".xlsx");
			var exportButton = new Button(this);
			exportButton.SetAction(WinAction.WriteFile);
        }

		public override string GetName()
		{
			return "Export Complex Scoring Test Data";
		}

		protected override bool IsImport => false;

		public void WriteFile()
		{
			if (ValidateView())
			{
				Application.BackgroundProcess("Exporting", delegate
				{
					// The following orders bib number users above SI-Card users then by bib number then card number.
					var downloads = Download.GetAllForEventFast(DataTableCacheGet<Event>());
					// Each download's entry is looked up once here so the sort comparison never
					// needs to query SI-Card downloads. A null value means the download has no
					// linked entry.
					var downloadToEntry = new Dictionary<Download, EntryEvent>();
					foreach (var download in downloads)
					{
						EntryEvent entry = null;
						var siCardDownload = SiCardDownload.GetForDownload(download);
						if (siCardDownload != null)
						{
							entry = siCardDownload.SiCard.EntryEvent;
						}
						downloadToEntry.Add(download, entry);
					}
					// Rows with a linked entry sort before rows without one, and linked entries
					// compare by bib number. Remaining ties fall back to card number: two unlinked
					// downloads with cards 100 and 200 give -1, so card 100 comes first.
					Array.Sort(downloads, delegate(Download x, Download y)
					{
						var compareBib = 0;
						var xEntry = downloadToEntry[x];
						var yEntry = downloadToEntry[y];
						if (xEntry == null && yEntry == null)
						{
							compareBib = 0;
						}
						else if (xEntry != null && yEntry == null)
						{
							compareBib = -1;
						}
						else if (xEntry == null && yEntry != null)
						{
							compareBib = 1;
						}
						else
						{
							// Even if bib numbers aren't supposed to be included in the output, we should be sorting by them first.
							compareBib = BibNumberTable.CompareBibNumbers(xEntry.BibNumberForDisplay(false), yEntry.BibNumberForDisplay(false), false);
						}
						if (compareBib == 0)
						{
							compareBib = x.CardNumber.CompareTo(y.CardNumber);
						}
						return compareBib;
					});
					// The punch columns are made wide enough for the longest filtered punch list,
					// so shorter rows just leave trailing cells empty. With no downloads this
					// stays 0.
					var maximumNumberPunches = 0;
					foreach (var download in downloads)
					{
						maximumNumberPunches = Math.Max(maximumNumberPunches, FilterPunchesToInclude(download.AllPunchesAsPunch).Length);
					}
					var columns = new Columns(maximumNumberPunches);
					var csv = new CSVPlus("Data", columns.NumberColumns);
					var line = new CSVPlus.Cell[columns.NumberColumns];
					// The first line holds the column titles.
					for (var c = 0; c < columns.NumberColumns; c++) line[c] = new CSVPlus.Cell(columns.Titles[c]);
					csv.AddLine(line);
					foreach (var download in downloads)
					{
						var lineWithDownload = new CSVPlus.Cell[columns.NumberColumns];
						var eventEvent = download.Event;
						// The bib cell is filled only when the event uses bib numbers and the
						// download has a linked entry. Otherwise that cell stays null.
						if (eventEvent.BibNumberApplies(false) && downloadToEntry[download] != null)
						{
							lineWithDownload[columns.BibNumber.Number] = new CSVPlus.Cell(downloadToEntry[download].BibNumberForDisplay(false).Number);
						}
						lineWithDownload[columns.CardNumber.Number] = new CSVPlus.Cell(download.CardNumber);
						var punches = FilterPunchesToInclude(download.AllPunchesAsPunch);
						for (var punchIndex = 0; punchIndex < punches.Length; punchIndex++)
						{
							if (punches[punchIndex].ControlCode.HasValue)
							{
								lineWithDownload[columns.Punches.GetColumn(punchIndex, 0).Number] = new CSVPlus.Cell(punches[punchIndex].ControlCode.Value);
							}
							if (punches[punchIndex].PunchStationMode.HasValue)
							{
								// Punches in Control mode leave the mode cell blank, so only other
								// station modes are written out.
								if (punches[punchIndex].PunchStationMode.Value != StationMode.Control)
								{
									lineWithDownload[columns.Punches.GetColumn(punchIndex, 1).Number] = new CSVPlus.Cell(punches[punchIndex].PunchStationMode.Value.ToString());
								}
							}
							if (punches[punchIndex].CalculatedTimeOfDay.HasValue)
							{
								// The time passes through OffsetTime before being written, and it
								// is formatted without hours.
								lineWithDownload[columns.Punches.GetColumn(punchIndex, 2).Number] = new CSVPlus.Cell(OffsetTime(punches[punchIndex].CalculatedTimeOfDay.Value), false, false, eventEvent.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.WithoutHours));
							}
						}
						csv.AddLine(lineWithDownload);
					}
					CSVPlus.SaveExcelFile(filename.Value, csv);
                }, delegate
				{
					Application.ShowMessage("File exported.");
				}, Application.LogException);
            }
        }

        /// <summary>
        /// When the event's IgnorePunchesNotFromThisEvent is set, only punches whose station config
        /// maps to a control master of the event are kept. Otherwise every punch is returned in its
        /// original order. An empty input gives an empty array.
        /// </summary>
        private DownloadPunch[] FilterPunchesToInclude(DownloadPunch[] punchesIn)
        {
            var filteredList = new List<DownloadPunch>();
            foreach (var punchIn in punchesIn)
            {
                var exportPunch = true;
                if (punchIn.Download.Event.IgnorePunchesNotFromThisEvent)
                {
                    exportPunch = punchIn.Download.Event.GetControlMasterForStation(punchIn.StationConfig) != null;
                }
                if (exportPunch)
                {
                    filteredList.Add(punchIn);
                }
            }
            return filteredList.ToArray();
        }
    }
}
