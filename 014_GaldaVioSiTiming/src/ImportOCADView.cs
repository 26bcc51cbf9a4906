/*
 * Lets the user choose a semicolon-separated file and import courses from it into the cached
 * event. ReadFile validates the view, asks for confirmation, runs the import as a background
 * process, then shows the returned report in the log window and recalculates the event's results.
 * The local result variable carries the import outcome from the background step to the completion
 * step.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Linq;

namespace GaldaVio.SiTiming
{
    public class ImportOCADView : View<SiTiming>, IReadFileView
    {
        private CsvControl _objFilename;
        private LogWindowReportable log;

        public ImportOCADView(SiTiming application, View parentView)
            : base(application, parentView)
        { }

        protected override void DelayedBuild()
        {
            // The file control is given ';' as its separator.
            _objFilename = new CsvControl(this, true, false, ";");
            _objFilename.Label = "Filename";

            Button btnReadFile = new Button(this);
            btnReadFile.SetAction(WinAction.ReadFile);

            log = new LogWindowReportable(this);
        }

        public override string GetName()
        {
            return "Import Courses from OCAD 8";
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);
            ClearView();
        }

        public void ReadFile()
        {
            if (ValidateView())
            {
                Application.ShowQuestion("Import courses?", () =>
                {
                    // Set by the background step and read by the completion step, so the report is
                    // shown only after the import has returned.
                    ProcessingResultWithCount result = null;
                    Application.BackgroundProcess("Importing", () =>
                    {
                        result = Course.ImportOCAD8Courses(Application, DataTableCacheGet<Event>(), _objFilename.Filename, _objFilename.FileDetails);
                    }, () =>
                    {
                        log.ShowReport(result);
                        // Only results are recalculated, using the event's started flag and the
                        // same cached event.
                        Recalculator.RecalcEvent(Application, DataTableCacheGet<Event>().EventStarted, null, Recalculator.RecalcEventType.ResultsOnly, DataTableCacheGet<Event>());
                    }, Application.LogException);
                });
            }
        }
    }
}
