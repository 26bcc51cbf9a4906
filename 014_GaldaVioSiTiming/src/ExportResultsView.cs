/*
 * Groups the result export screens under a single navigation entry. The constructor builds one
 * instance of each export view with this view as its parent and adds each to the navigation panel.
 * The children therefore exist as soon as this view is constructed, rather than after the delayed
 * build. DelayedBuild is empty because the view has no controls of its own.
 * IofXmlExportResultListView is registered twice, and the two instances differ only in their final
 * boolean argument.
 */
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ExportResultsView : View<SiTiming, GaldaVio.SiTimingBase.SiTimingDatabase, DataTableCacheGetSingleton>
    {

        public ExportResultsView(SiTiming application, View parentView) : base(application, parentView, false)
        {

            AddToNavigationPanel(new StageTimeExportView(application, this));
            AddToNavigationPanel(new ExportLapsView(application, this));
            AddToNavigationPanel(new ExportEnduroSpreadsheetView(application, this));
            AddToNavigationPanel(new ExportEDRQualifierView(application, this));
            AddToNavigationPanel(new ExportCSVRelayResultsView(application, this));
            AddToNavigationPanel(new IofXmlExportResultListView(application, this, false));
            AddToNavigationPanel(new ExportCSVResultsView(application, this));
            AddToNavigationPanel(new ExportUKUrbanLeagueView(application, this));
            AddToNavigationPanel(new ExportOEView(application, this));
            AddToNavigationPanel(new ExportOSView(application, this));
            AddToNavigationPanel(new ExportPublishingCSVView(application, this));
            AddToNavigationPanel(new SingleLegTimesExportView(application, this));
            AddToNavigationPanel(new IofXmlExportResultListView(application, this, true));
            AddToNavigationPanel(new CourseSplitDumpView(application, this));
            AddToNavigationPanel(new TMPTReportView(application, this));
            AddToNavigationPanel(new ComplexScoringExportCSVView(application, this));
            AddToNavigationPanel(new ExportControlTimesCSVView(application, this));
            AddToNavigationPanel(new ExportCSVCombinedEventResultsView(application, this));
            AddToNavigationPanel(new TalviNiaExportView(application, this));
            AddToNavigationPanel(new ExportSeriesResultsView(application, this));
            AddToNavigationPanel(new ETADumpView(application, this));
            AddToNavigationPanel(new InterClubExportView(application, this));
            AddToNavigationPanel(new ExportSkyRunningWorldSeriesView(application, this));
            AddToNavigationPanel(new UtmbExportView(application, this));
            AddToNavigationPanel(new DuvExportView(application, this));
            AddToNavigationPanel(new ExportSimpleResultsView(application, this));
        }

        protected override void DelayedBuild()
        {
        }

        public override string GetName()
        {
            return "Export Results";
        }
    }
}
