/*
 * Groups utility views under one parent that implements INoDatabaseConnectionRequiredView. The
 * constructor registers each child view in the navigation panel, and the parent builds no controls
 * of its own and only supplies its display name.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
    public class GaldaVioUtilitiesView: View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView
    {
        public GaldaVioUtilitiesView(SiTiming application, View parentView) : base(application, parentView, false)
        {
            // The backup reader and health check views are each added twice, differing only in
            // their boolean argument, so each variant gets its own navigation entry.
            base.AddToNavigationPanel(new PrintoutStationBackupReaderView(application, this, false));
            base.AddToNavigationPanel(new PrintoutStationBackupReaderView(application, this, true));
            base.AddToNavigationPanel(new ResetPrintoutStationView(application, this));
            base.AddToNavigationPanel(new StationHealthCheckView(application, this, true));
            base.AddToNavigationPanel(new StationHealthCheckView(application, this, false));
            base.AddToNavigationPanel(new SiacSignalStrengthView(application, this));
            base.AddToNavigationPanel(new IofXmlImportOrganisationList(application, this));
        }

        protected override void DelayedBuild()
        {
        }

        public override string GetName()
        {
            return "GaldaVio Utilities";
        }
    }
}
