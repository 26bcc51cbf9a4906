/*
 * Imports manually recorded punches from a CSV file into the current event. ReadFile validates the
 * view and asks for confirmation. ReallyRead then parses each non-empty row into a PunchData and
 * saves it as a NonDownloadPunch in its own database transaction, together with a link to an SI
 * card when one is found for the punch. Every row is counted as successful or failed, and the
 * tally with its errors is shown in the log window built in DelayedBuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using View = GaldaVio.WinBase.View;
using Button = GaldaVio.WinBase.Button;

namespace GaldaVio.SiTiming
{
    public class ImportManualPunchesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
    {

        /// <summary>
        /// Both fields are created in DelayedBuild, which must have run before ReadFile uses them.
        /// </summary>
        private CsvControl filename;
        private LogWindowReportable log;


        public ImportManualPunchesView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, true, null);
            this.filename.Label = "Filename";

            Button button = new Button(this);
            button.SetAction(WinAction.ReadFile);

            this.log = new LogWindowReportable(this);
        }

        /// <summary>
        /// Keeps the base actions and appends one that shows the sample file ManualPunches.csv.
        /// </summary>
        protected override Action[] Actions
        {
            get
            {
                List<Action> ret = new List<Action>(base.Actions);
                ret.Add(this.Application.ShowSampleFile("ManualPunches.csv", "Sample File"));

                return ret.ToArray();
            }
        }


        public override string GetName()
        {
            return "Import Manual Punches";
        }

        public void ReadFile()
        {
            if (this.ValidateView())
            {
                // ReallyRead is passed as the callback of the confirmation question, so no rows
                // are read until the question is answered.
                this.Application.ShowQuestion("Import punches?", this.ReallyRead, null);
            }
        }

        private void ReallyRead()
        {
            int card;

            // Rows hold five columns: card number, station mode, control code, date and time of
            // day.
            CSV csv = this.filename.Read(5, true);

            ProcessingResultWithCount result = new ProcessingResultWithCount(this.Application, this.GetName(), ProcessingResultWithCount.CountType.Successful, ProcessingResultWithCount.CountType.Failed);

            // Each row is handled on its own, so one bad row does not stop the rest.
            foreach (CSV.Row row in csv.Rows)
            {
                if (!CSV.IsLineEmpty(row))
                {
                    Database.TransactionFailDelegate fail = null;
                    try
                    {
                        // Parse errors throw and land in the catch below, which counts the row as
                        // failed and records the error with the row.
                        if (!CardNumber.TryParse(row.Contents[0], out card))
                        {
                            throw new InvalidOperationException("SI-Card " + row.Contents[0] + " is not valid.");
                        }
                        PunchData punchData = new PunchData();
                        punchData.CardNumber = card;
                        if (!String.IsNullOrEmpty(row.Contents[1]))
                        {
                            // Mode and control code are optional, and blank cells leave the
                            // PunchData defaults; Enum.Parse accepts a member name or a number and
                            // throws on anything else.
                            punchData.PunchStationMode = (StationMode)Enum.Parse(typeof(StationMode), row.Contents[1]);
                        }
                        if (!String.IsNullOrEmpty(row.Contents[2]))
                        {
                            punchData.ControlCode = Int32.Parse(row.Contents[2]);
                        }
                        // The time of day comes from column 4 and the date from column 3; both
                        // parsers throw on text they cannot read.
                        punchData.PunchDateTime = new PunchDateTime(TimeSpan.Parse(row.Contents[4]), Constants.Date.Parse(row.Contents[3]));
                        punchData.PunchStatus = PunchDataStatus.OK;

                        // One transaction per row: its success callback counts the row as
                        // successful, and its failure callback counts it as failed and records the
                        // error.
                        this.Application.Database.RunTransaction(transaction =>
                        {
                            NonDownloadPunch punch = new NonDownloadPunch(this.DataTableCacheGet.Event, punchData);
                            punch.Save(transaction);

                            // When SiCardShouldBe finds a card for the punch, a link record is
                            // saved in the same transaction, so the punch and its link are stored
                            // together.
                            SiCard shouldBe = SiCardNonDownloadPunch.SiCardShouldBe(punch);
                            if (shouldBe != null)
                            {
                                SiCardNonDownloadPunch thisPunch = new SiCardNonDownloadPunch(shouldBe, punch);
                                thisPunch.Save(transaction);
                            }
                        }, () =>
                        {
                            result.AddProcessed(ProcessingResultWithCount.CountType.Successful);
                        }, fail = (e) =>
                        {
                            result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                            result.AddError(e, row);
                        });
                    }
                    catch (Exception e)
                    {
                        result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                        result.AddError(e, row);
                    }
                }
            }

            // Shows the report once every row has been handled.
            this.log.ShowReport(result);
        }


    }
}
