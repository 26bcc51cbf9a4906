using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
	/// <summary>
    /// This is the View that shows a prompt then deletes all galdavio data (downloads and non-downloaded punches) for an event.
	/// </summary>
	public class DeleteAllSiDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
        private LogWindowReportable log;

        /// <summary>
        /// Create a new DeleteAllSiDataView using super View code.
        /// </summary>
        /// <param name="application">The application hosting the View.</param>
        /// <param name="parentView">The View that opened this View.</param>
		public DeleteAllSiDataView(SiTiming application, View parentView)
			: base(application, parentView, false)
        { }

        /// <summary>
        /// Build the contents on the first open (but after constructor and after OpenStartup)
        /// </summary>
        /// <remarks>
        /// Although this code is called on IWin.OpenStartup and IWin.OpenMenu, it is only called once in the parent View's life as IWin.OpenEnd calls this if necessary.
        /// This method is only called if the View's the first to open. Consider caching object values in here if they are reused and may be slow to fetch.
        /// </remarks>
        protected override void DelayedBuild()
        {
            Button deleteButton = new Button(this);
            deleteButton.Text = "Delete All";
            deleteButton.SetImage("DeleteAll.gif");
            deleteButton.ClickDelegate = DeleteAll;

            // The log window is created once and reused to show each deletion report.
            log = new LogWindowReportable(this);
        }

        /// <summary>
        /// Get the name of this View, used for TabPage text.
        /// </summary>
        /// <returns>The name of this View.</returns>
        public override string GetName()
        {
            return "Delete All GaldaVio Data";
        }

        private void DeleteAll()
        {
            // The prompt comes from CommonFunctions.FullDeleteQuestion, and deletion starts only
            // after the user confirms it.
            Application.ShowSuperQuestion(CommonFunctions.FullDeleteQuestion("Delete all download and non-download punches in this event?"),
                () =>
                {
                    // Do the deletion
                    IReportable results = null;

                    // The deletion runs in the first delegate; the second shows its report, so
                    // results is assigned before the log reads it.
                    Application.BackgroundProcess
                    (GetName(),
                        () => 
                        {
                            // The event is read when the user confirms, not when the View was
                            // built.
                            results = DeleteHelper.DeleteAllSiData(Application, DataTableCacheGet.Event);
                        },
                        () =>
                        {
                            // Show log window
                            log.ShowReport(results);
                        }
                    , Application.LogException);
                }
            );
        }
    }
}
