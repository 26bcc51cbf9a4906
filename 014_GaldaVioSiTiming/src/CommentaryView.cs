/*
 * Groups the commentary, monitoring, TV feed and Emma export views under one navigation entry and
 * shows nothing itself. Each monitor, simple monitor and TV feed view is registered twice, once
 * with false and once with true, for both individual and relay events. Each Emma export view is
 * registered once. The view is hidden when the event has no interim-result control masters and no
 * course uses stages.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class CommentaryView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        public CommentaryView(SiTiming application, View parentView) : base(application, parentView, false)
        {
            // The two views in each pair differ only in the boolean flag passed to them.
            this.AddToNavigationPanel(new CommentaryStageRunViews.MonitorStageView(application, this, false));
            this.AddToNavigationPanel(new CommentaryStageRunViews.MonitorStageView(application, this, true));
            this.AddToNavigationPanel(new MonitorControlViewIndividual(application, this, false));
            this.AddToNavigationPanel(new MonitorControlViewIndividualSimple(application, this, false));
            this.AddToNavigationPanel(new EmmaClientExportViewIndividual(application, this));
            this.AddToNavigationPanel(new TvFeedView(application, this, false));
            this.AddToNavigationPanel(new MonitorControlViewIndividual(application, this, true));
            this.AddToNavigationPanel(new MonitorControlViewIndividualSimple(application, this, true));
            this.AddToNavigationPanel(new TvFeedView(application, this, true));
            this.AddToNavigationPanel(new MonitorControlViewRelay(application, this, false));
            this.AddToNavigationPanel(new MonitorControlViewRelaySimple(application, this, false));
            this.AddToNavigationPanel(new EmmaClientExportViewRelay(application, this));
            this.AddToNavigationPanel(new TvFeedRelayView(application, this, false));
            this.AddToNavigationPanel(new MonitorControlViewRelay(application, this, true));
            this.AddToNavigationPanel(new MonitorControlViewRelaySimple(application, this, true));
            this.AddToNavigationPanel(new TvFeedRelayView(application, this, true));
        }

        /// <summary>
        /// No controls are built; the view serves only to hold the navigation entries above.
        /// </summary>
        protected override void DelayedBuild()
        {
            // Nothing to do
        }

        public override string GetName()
        {
            return "Commentary";
        }

        protected override bool CanShowView()
        {
            bool can = base.CanShowView();
            // Hidden only if both tests fail. With no interim-result control masters but one
            // course using stages, the base result is kept.
            if (DataTableCacheGet.Event.GetControlMastersInterimResults().Length == 0)
            {
                if (System.Array.Exists(DataTableCacheGet.Event.CourseCache, (course) => course.UseStages) == false)
                {
                    can = false;
                }
            }

            return can;
        }
    }
}
