/*
 * Writes the current event as an OS-format CSV file, and the view is offered only for relay
 * events. WriteFile validates the view, asks for confirmation, builds the CSV in a background
 * process and saves it to the chosen file in the completion callback, logging any failure.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ExportOSView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        private CsvControl filename;

        public ExportOSView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, false, ";");
            this.filename.Label = "Filename";

            Button okButton = new Button(this);
            okButton.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Export OS File";
        }

        /// <summary>
        /// Adds one condition to the base check: a non-relay event always hides this view.
        /// </summary>
        protected override bool CanShowView()
        {
            bool ret = base.CanShowView();
            if (!this.DataTableCacheGet.Event.IsRelay)
            {
                ret = false;
            }
            return ret;
        }

        public void WriteFile()
        {
            if (this.ValidateView())
            {
                this.Application.ShowQuestion("Start export?", delegate ()
                {
                    // Filled by the background delegate and read by the completion delegate, which
                    // runs after it.
                    CSV csv = null;
                    this.Application.BackgroundProcess("Exporting", delegate ()
                    {
                        csv = ImportExportOEFunctions.ExportOS(this.DataTableCacheGet.Event);
                    }, delegate
                    {
                        try
                        {
                            // The success message follows the save, so it is skipped when saving
                            // throws and the exception is logged instead.
                            this.filename.Save(csv);
                            this.Application.ShowMessage("File exported.");
                        }
                        catch (System.Exception e)
                        {
                            this.Application.LogException(e);
                        }
                    }, this.Application.LogException);
                }, null);
            }
        }
    }
}
