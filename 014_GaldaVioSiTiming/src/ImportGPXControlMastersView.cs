/*
 * Imports GPX waypoints as control masters of the current event, matching each waypoint's name to
 * a published code. After confirmation, OutputReadFile deserialises the file. For each waypoint it
 * then finds or creates the master, sets its position and description, and saves it in its own
 * transaction. Each waypoint is counted as new, updated or failed, and the report is shown in the
 * log window.
 */
using System;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.GPS.GPX;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ImportGPXControlMastersView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView, ILicenceRestrictedView
    {
        private TextBoxBrowseFile filename;
        private LogWindowReportable log;

        public ImportGPXControlMastersView(SiTiming application, View parentView) : base(application, parentView, false) {}

        protected override void DelayedBuild()
        {
            this.filename = new TextBoxBrowseFile(this, true);
            this.filename.Label = "Filename";
            this.filename.SetFileExtension(".gpx");

            Button button = new Button(this);
            button.SetAction(WinAction.ReadFile);

            log = new LogWindowReportable(this);
        }

        public override string GetName() { return "Import GPX Waypoints"; }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return (LicenceDetails.Products.OMeTiming);
        }

        public void ReadFile()
        {
            if (!ValidateView()) return;

            this.Application.ShowQuestion("Import this file?", delegate { this.OutputReadFile(); });
        }

        private void OutputReadFile()
        {
            gpxType gpx;
            // The file is read before the result object exists, so any exception here ends the
            // import with no report.
            using (StreamReader reader = new StreamReader(this.filename.Value)) {
                gpx = XmlSerialisationHelper.Deserialise<gpxType>(reader);
            }

            ProcessingResultWithCount result = new ProcessingResultWithCount(
               this.Application,
               this.GetName(),
               new ProcessingResultWithCount.CountType[3] { ProcessingResultWithCount.CountType.Success, ProcessingResultWithCount.CountType.Updated, ProcessingResultWithCount.CountType.Fail }
           );

            foreach(wptType wpt in gpx.wpt) {

                string pubCode = wpt.name;
                // A waypoint without a name has nothing to match a published code against, so it
                // is counted as a failure and skipped.
                if(pubCode == null) {
                    result.AddError("Waypoint has no name, skipped");
                    result.AddProcessed(ProcessingResultWithCount.CountType.Fail);
                    continue;
                }

                // Codes longer than three characters are cut to their first three, so "1234"
                // becomes "123". This is logged as an error, but the waypoint is still imported,
                // and two long names sharing a prefix update the same master.
                if(pubCode.Length > 3) {
                    result.AddError("Published code too long, trimmed: " + pubCode);
                    pubCode = pubCode.Substring(0, 3);
                }

                // The flag is set inside the transaction and read by the success callback, which
                // uses it to count a new master as Success and an existing one as Updated.
                bool imported = false;
                this.Application.Database.RunTransaction(
                    delegate(DataTransaction transaction)
                    {
                        ControlMaster controlMaster = ControlMaster.FindOrCreate(this.DataTableCacheGet.Event, pubCode);
                        imported = controlMaster.IsNewRecord;
                        // Longitude goes to X and latitude to Y, the same mapping the GPX course
                        // export reads back.
                        controlMaster.LonLat = new GPS.PointDouble(System.Convert.ToDouble(wpt.lon), System.Convert.ToDouble(wpt.lat));
                        // The description is always overwritten, including with null when the
                        // waypoint has no description.
                        controlMaster.Description = wpt.desc;
                        controlMaster.Save(transaction);
                    },
                    delegate
                    { result.AddProcessed(imported ? ProcessingResultWithCount.CountType.Success : ProcessingResultWithCount.CountType.Updated); },
                    delegate(Exception exception)
                    {
                        result.AddError(exception);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Fail);
                    }
                );
            }

            log.ShowReport(result);
        }
    }
}
