/*
 * Imports a BMBO file chosen by the user into the application database after a confirmation,
 * showing progress and then the returned ProcessingResult in a log window. DelayedBuild creates
 * the controls that ReadFile later reads.
 */
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class ImportBMBOFileView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, IReadFileView
    {
        private CsvControl csvControl;
        private ProgressBar progress;
        private LogWindowReportable logWindow;

        public ImportBMBOFileView(SiTiming application, View parentView) : base(application, parentView) { }

        protected override void DelayedBuild()
        {
            this.csvControl = new CsvControl(this, true);
            this.csvControl.Label = "Filename";

            Button okButton = new Button(this);
            okButton.SetAction(WinAction.ReadFile);

            this.progress = new ProgressBar(this);
            this.logWindow = new LogWindowReportable(this);
        }

        public override string GetName() { return "Import BMBO File"; }

        #region IReadFileView Members

        public void ReadFile()
        {
            // Nothing happens unless the view's inputs validate.
            if (ValidateView())
            {
                Application.ShowQuestion("Import BMBO File?",
                    delegate
                    {
                        // Runs only if the user answers the question, and its result is always
                        // passed to the log window.
                        ProcessingResult result = ImportBMBOArchive.Import(Application, Application.Database, this.progress,
                            this.csvControl.Filename, this.csvControl.FileDetails);

                        this.logWindow.ShowReport(result);
                    }
                );
            }
        }

        #endregion
    }
}
