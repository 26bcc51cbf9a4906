/*
 * Builds the Results menu view. It has no controls of its own. It only registers its child views
 * in its navigation panel: result displays, printouts, exports, prizegiving certainty, score
 * boards, team sheets, lap times, certificates and checking reports. Each child gets the shared
 * application object and this view as its parent. The view's name is the caption the menu shows.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ResultsView : WinBase.View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>
    {
        public ResultsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // Every child view is built eagerly, at the moment the Results view itself is
            // constructed, and it keeps this view as its parent.
            AddToNavigationPanel(new RelayResultsView(application, this));
            AddToNavigationPanel(new EventResultsView(application, this));
            AddToNavigationPanel(new StageSingleResultsView(application, this));
            AddToNavigationPanel(new StageSectorSingleResultsView(application, this));
            AddToNavigationPanel(new ActivitySingleResultsView(application, this));
            AddToNavigationPanel(new CombinedEventResultsView(application, this));
            AddToNavigationPanel(new InterClubResultsView(application, this));
            AddToNavigationPanel(new HTMLExportView(application, this));
            AddToNavigationPanel(new SiCenterResultsView(application, this));
            AddToNavigationPanel(new PrintRelayResultsView(application, this));
            AddToNavigationPanel(new PrintEventResultsView(application, this));
            AddToNavigationPanel(new PrintStageSingleResultsView(application, this));
            AddToNavigationPanel(new PrintActivitySingleResultsView(application, this));
            AddToNavigationPanel(new PrintCombinedEventResultsView(application, this));
            AddToNavigationPanel(new PrintInterClubView(application, this));
            AddToNavigationPanel(new PrintSeriesResultsView(application, this));
            // Each of the two prizegiving certainty views is registered twice, once with false and
            // once with true as the third argument, so there are two separate instances of each.
            AddToNavigationPanel(new PrizegivingCertaintyView(application, this, false));
            AddToNavigationPanel(new InterClubPrizegivingCertaintyView(application, this, false));
            AddToNavigationPanel(new PrizegivingCertaintyView(application, this, true));
            AddToNavigationPanel(new InterClubPrizegivingCertaintyView(application, this, true));
            AddToNavigationPanel(new ExportResultsView(application, this));
            AddToNavigationPanel(new ScoreBoardsView(application, this));
            AddToNavigationPanel(new PrintAllTeamResultSheetsEventView(application, this));
            AddToNavigationPanel(new PdfAllTeamResultSheetsEventView(application, this));
            AddToNavigationPanel(new PdfAllTeamResultSheetsTeamsView(application, this));
            AddToNavigationPanel(new FastestLapsView(application, this));
            AddToNavigationPanel(new PrintFastestLapsView(application, this));
            AddToNavigationPanel(new SingleLegTimesView(application, this));
            AddToNavigationPanel(new PrintCertificateBatchViewEvent(application, this));
            AddToNavigationPanel(new PrintCertificateBatchViewCombinedEvent(application, this));
            AddToNavigationPanel(new ResultCheckingReportsView(application, this));
        }

        /// <summary>
        /// Nothing to build here, because the view's only content is the navigation entries added
        /// in the constructor.
        /// </summary>
        protected override void DelayedBuild()
        {
        }

        public override string GetName()
        {
            // Fixed caption for this view in the navigation panel.
            return "Results";
        }
    }
}
