/*
 * Imports punch data from a CSV or Excel file as SI card downloads, optionally deleting existing
 * SI data first. ReadFile validates the view, then in a background process reads the file and runs
 * the delete step if the checkbox is set. It then calls ImportFile and shows the collected reports
 * in the log window when the work ends. ImportFile builds a download from each non-empty row and
 * saves it in its own transaction, linking it to the SI card it should belong to. It queues the
 * affected classes and recalculates them once after the last row, recording per-row failures
 * without stopping the import.
 */
namespace GaldaVio.SiTiming {
    using System;
    using System.Collections.Generic;
    using GaldaVio.Base;
    using GaldaVio.Data;
    using GaldaVio.SiTimingBase;
    using GaldaVio.WinBase;

    public class ImportComplexScoringTestDataView : ImportExportComplexScoringTestDataViewBase, IReadFileView {
        private CheckBox deleteExisting;
        private ReadCsvOrExcelControl filename;
        private LogWindowReportable logWindow;

        /// <summary>
        /// Creates a new ImportComplexScoringTestDataView instance.
        /// </summary>
        /// <param name="application">The application instance.</param>
        /// <param name="parentView">The previous view.</param>
        public ImportComplexScoringTestDataView(SiTiming application, View parentView)
            : base(application, parentView) { }

        /// <summary>
        /// The checkbox, file control and log window fields are first assigned here, so
        /// OpenViewShowData and ReadFile depend on this build having run.
        /// </summary>
        protected override void DelayedBuild() {
            base.DelayedBuild();

            this.deleteExisting = new CheckBox(this);
            this.deleteExisting.Text = "Delete existing data first?";


            this.filename = new ReadCsvOrExcelControl(this);
            new Button(this).SetAction(Is.Prev);

            this.logWindow = new LogWindowReportable(this);
        }

        public override string GetName() {
            return "Import Complex Scoring Test Data";
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            // The checkbox is reset to checked each time the view opens, so deleting existing data
            // is the default.
            deleteExisting.Value = true;
            filename.Configure();
        }

        protected override bool IsImport {
            get { return true; }
        }


        public void ReadFile() {
            if (ValidateView()) {
                // The list is declared outside both delegates so the background delegate can fill
                // it and the completion delegate can read it.
                List<IReportable> reports = new List<IReportable>();

                Application.BackgroundProcess("Importing",
                delegate {
                    // One Columns instance supplies the column count for reading and the positions
                    // ImportFile looks up.
                    Columns columns = new Columns(192);

                    CSV csv = CSV.Read(this.filename.Value, columns.NumberColumns, true);

                    // Deletion runs before the import, so its report is listed before the import
                    // report.
                    if (this.deleteExisting.Value) {
                        // delete data
                        reports.Add(DeleteHelper.DeleteAllSiData(this.Application, DataTableCacheGet<Event>()));
                    }
                    reports.Add(ImportFile(csv, columns));
                },
                delegate {
                    this.logWindow.ShowReports(reports.ToArray());
                },
                Application.LogException);
            }
        }

        private IReportable ImportFile(CSV csv, Columns columns) {
            ProcessingResultWithCount result = new ProcessingResultWithCount(Application,
                    GetName(),
                    ProcessingResultWithCount.CountType.ComplexScoringTests,
                    ProcessingResultWithCount.CountType.Errors);

            // The flag is read once and decides three things: the last argument of each card save,
            // whether FindPunches runs inside each transaction, and whether a class is queued only
            // when its entry has no calculation error.
            bool doRecalcsAsWeGo = this.DataTableCacheGet<Event>().AllowCardReuse;
            // Classes are deduplicated, so ten rows for cards in one class lead to a single Recalc
            // after all rows.
            List<Class> classesToRecalc = new List<Class>();

            foreach (CSV.Row row in csv.Rows) {
                // Blank rows are skipped and are not counted as processed or as errors.
                if (!CSV.IsLineEmpty(row.Contents)) {
                    SiCardDownload siCardDownload;
                    DownloadData downloadData = null;
                    try {
                        int cardNumber;
                        // Throwing here sends an invalid card number to the catch block, which
                        // records it as an error for this row.
                        if (!CardNumber.TryParse(row.Contents[columns.CardNumber.Number], out cardNumber)) {
                            throw new InvalidOperationException(string.Format("SI-Card {0} is not valid.", row.Contents[columns.CardNumber.Number]));
                        }

                        // load the download
                        downloadData = new DownloadData(cardNumber, PunchDataStatus.Valid, false);
                        // Only control punches advance the order: for start, control, control,
                        // finish, the two controls get 1 and 2.
                        int nextVisitedOrder = 1;
                        for (int i = 0; i < columns.Punches.NumberRepeats; i++) {
                            // has something
                            if (!string.IsNullOrEmpty(row.Contents[columns.Punches.GetColumn(i, 0).Number]) || !string.IsNullOrEmpty(row.Contents[columns.Punches.GetColumn(i, 1).Number])) {
                                int? stationNumber = null;
                                if (!string.IsNullOrEmpty(row.Contents[columns.Punches.GetColumn(i, 0).Number])) {
                                    // A non-numeric station throws and fails the row; an empty
                                    // station stays null.
                                    stationNumber = int.Parse(row.Contents[columns.Punches.GetColumn(i, 0).Number]);
                                }

                                StationMode stationMode = StationMode.Control;
                                if (!string.IsNullOrEmpty(row.Contents[columns.Punches.GetColumn(i, 1).Number])) {
                                    // The case-insensitive parse accepts any casing of a
                                    // StationMode name; an unknown name throws and fails the row.
                                    stationMode = (StationMode)Enum.Parse(typeof(StationMode), row.Contents[columns.Punches.GetColumn(i, 1).Number], true);
                                }

                                PunchDateTime punchTime = null;
                                if (!string.IsNullOrEmpty(row.Contents[columns.Punches.GetColumn(i, 2).Number])) {
                                    // The HH:MM:SS text goes through OffsetTime and is then parsed
                                    // against the event; an empty time leaves the punch time null.
                                    punchTime = PunchDateTime.ParseManualEntry(OffsetTime(TimeFunctions.ParseTimeSpan(row.Contents[columns.Punches.GetColumn(i, 2).Number], "HH:MM:SS").Value), this.DataTableCacheGet<Event>());
                                }

                                PunchData punchData = new PunchData(downloadData.CardNumber,
                                    punchTime,
                                    stationNumber,
                                    stationMode);

                                if (stationMode == StationMode.Control) {
                                    punchData.VisitedOrder = nextVisitedOrder;
                                    nextVisitedOrder++;
                                }

                                downloadData.AddPunch(punchData);
                            }
                        }
                    } catch (Exception ex) {
                        // Clearing downloadData skips the save, and the loop moves on to the next
                        // row.
                        result.AddError(ex, row);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Errors);
                        result.Failed = true;

                        downloadData = null;
                    }

                    if (downloadData != null) {
                        // Reset so the success delegate never sees the card download from an
                        // earlier row.
                        siCardDownload = null;

                        // save this
                        Application.Database.RunTransaction(delegate (DataTransaction transaction) {
                            Download download = new Download(this.DataTableCacheGet<Event>(), downloadData);
                            download.SaveAndPunches(transaction);

                            // When no card is found, the download and its punches are still saved
                            // but not linked to a card.
                            SiCard siCard = SiCardDownload.SiCardShouldBe(download);
                            if (siCard != null) {
                                siCardDownload = new SiCardDownload(siCard, download);
                                siCardDownload.Save(transaction, false, !doRecalcsAsWeGo);
                                if (doRecalcsAsWeGo) {
                                    siCard.FindPunches(transaction);
                                }
                            }
                        },
                        delegate () {
                            // A class is queued only when the saved card has an entry with a
                            // class; with card reuse on, the entry must also have no calculation
                            // error.
                            if (siCardDownload != null && siCardDownload.SiCard.EntryEvent.Class != null) {
                                if (!doRecalcsAsWeGo || siCardDownload.SiCard.EntryEvent.ResultCalculationError == EntryEvent.ResultCalculationErrorType.None) {
                                    if (!classesToRecalc.Contains(siCardDownload.SiCard.EntryEvent.Class)) {
                                        classesToRecalc.Add(siCardDownload.SiCard.EntryEvent.Class);
                                    }
                                }
                            }
                            // Counted even when no SI card matched the download.
                            result.AddProcessed(ProcessingResultWithCount.CountType.ComplexScoringTests);
                        },
                        delegate (Exception e) {
                            // A failed transaction is recorded against its row.
                            result.AddError(e, row);
                            result.AddProcessed(ProcessingResultWithCount.CountType.Errors);
                            result.Failed = true;
                        });
                    }
                }
            }

            if (classesToRecalc.Count > 0) {
                // recalc the results
                foreach (Class recalcClass in classesToRecalc) {
                    // Recalculation errors have no row to attach to, so only the exception is
                    // recorded.
                    recalcClass.Recalc(delegate (Exception e) {
                        result.AddError(e);
                        result.Failed = true;
                    });
                }
            }

            // The result is returned as a report, and ReadFile shows it in the log window.
            return result;
        }
    }
}
