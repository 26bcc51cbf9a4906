/*
 * Defines two event-editing views that share the title "Modify Event" and split by event kind.
 * CanShowView lets the first show only when the current combined event is a single event, and the
 * second only when it is not, so the base permission decides which one, at most, is offered. Each
 * constructor fills the navigation panel with sub-views, one for each area of event settings. The
 * single-event view gets 17 sub-views and the in-combined-event view gets 10, with its own
 * variants of basic details, key details and results options.
 */
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;


namespace GaldaVio.SiTiming
{
	public class ModifySingleEventView : ModifyEventViewBase
	{
        /// <summary>
        /// The order of these calls is the order in which the sub-views are added to the navigation
        /// panel. Club type, category, competitor, relay category, eligibility, custom field and
        /// replication settings appear only here, not in the combined-event view.
        /// </summary>
        public ModifySingleEventView(SiTiming application, View parentView)
            : base(application, parentView)
        {
            AddToNavigationPanel(new ModifySingleEventBasicDetailsView(application, this));
            AddToNavigationPanel(new ModifyEventKeyDetailsView.ModifyEventKeyDetailsSingleEventView(application, this));
            AddToNavigationPanel(new ViewClubTypeConfigView(application, this));
            AddToNavigationPanel(new ViewCategoryTypeView(application, this));
            AddToNavigationPanel(new ModifyEventCompetitorSettingsView(application, this));
            AddToNavigationPanel(new ViewCategoryTypeRelayView(application, this));
            AddToNavigationPanel(new ModifyEventGaldaVioSettingsView(application, this));
            AddToNavigationPanel(new ModifyEventResultsOptionsView.ModifyEventResultsOptionsSingleEventView(application, this));
            AddToNavigationPanel(new ModifyEventDownloadOptionsView(application, this));
            AddToNavigationPanel(new ModifyEligibilityView(application, this));
            AddToNavigationPanel(new ModifyCustomFieldsEventView(application, this));
            AddToNavigationPanel(new SetLogosView(base.Application, this));
            AddToNavigationPanel(new SetCertificateView(application, this));
            AddToNavigationPanel(new ViewHtmlSkinView(application, this));
            AddToNavigationPanel(new ModifyLiveEventMonitorMessageSettingsView(application, this));
            AddToNavigationPanel(new SetReplicationView(application, this));
            AddToNavigationPanel(new TimeOffsetsView(application, this));
        }

        public override string GetName()
        {
            return "Modify Event";
        }

        /// <summary>
        /// Starts from the base decision and can only turn it off. A false from the base stays
        /// false, and an event whose CombinedEvent is not a single event also gives false.
        /// </summary>
        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();
            if (!DataTableCacheGet.Event.CombinedEvent.IsSingleEvent)
            {
                canShowView = false;
            }
            return canShowView;
        }

    }

    public class ModifyEventInCombinedEventView : ModifyEventViewBase
    {
        /// <summary>
        /// Builds the shorter panel used when the event is not a single event. The basic details,
        /// key details and results options entries use their combined-event variants.
        /// </summary>
        public ModifyEventInCombinedEventView(SiTiming application, View parentView)
            : base(application, parentView)
        {
            AddToNavigationPanel(new ModifyEventInCombinedEventBasicDetailsView(application, this));
            AddToNavigationPanel(new ModifyEventKeyDetailsView.ModifyEventKeyDetailsEventInCombinedEventView(application, this));
            AddToNavigationPanel(new ModifyEventGaldaVioSettingsView(application, this));
            AddToNavigationPanel(new ModifyEventResultsOptionsView.ModifyEventResultsOptionsEventInCombinedEventView(application, this));
            AddToNavigationPanel(new ModifyEventDownloadOptionsView(application, this));
            AddToNavigationPanel(new SetLogosView(base.Application, this));
            AddToNavigationPanel(new SetCertificateView(application, this));
            AddToNavigationPanel(new ViewHtmlSkinView(application, this));
            AddToNavigationPanel(new ModifyLiveEventMonitorMessageSettingsView(application, this));
            AddToNavigationPanel(new TimeOffsetsView(application, this));
        }

        public override string GetName()
        {
            return "Modify Event";
        }

        /// <summary>
        /// Mirrors the single-event check: the view is hidden whenever the combined event is a
        /// single event, so the two views never both pass.
        /// </summary>
        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();
            if (DataTableCacheGet.Event.CombinedEvent.IsSingleEvent)
            {
                canShowView = false;
            }
            return canShowView;
        }

    }
}
