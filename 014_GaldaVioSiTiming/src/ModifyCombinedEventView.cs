/*
 * Holds two event-editing views. ModifyCombinedEventView has no controls of its own; it groups
 * nine child editing views in the navigation panel and is hidden when the combined event is a
 * single event. ModifyEventViewBase is an abstract base that shows the event's results status. Its
 * button flips FinalForResults in a transaction and then redraws the label and the button text.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyCombinedEventView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>
    {
        /// <summary>
        /// Child views appear in the navigation panel in the order they are added here.
        /// </summary>
        public ModifyCombinedEventView(SiTiming application, View parentView) : base(application, parentView, false)
        {
            AddToNavigationPanel(new ModifyCombinedEventBasicDetailsView(application, this));
            AddToNavigationPanel(new ModifyEventKeyDetailsView.ModifyEventKeyDetailsCombinedEventView(application, this));
            AddToNavigationPanel(new ViewClubTypeConfigView(application, this));
            AddToNavigationPanel(new ViewCategoryTypeView(application, this));
            AddToNavigationPanel(new ModifyEventCompetitorSettingsView(application, this));
            AddToNavigationPanel(new ModifyEventResultsOptionsView.ModifyEventResultsOptionsCombinedEventView(application, this));
            AddToNavigationPanel(new ModifyEligibilityView(application, this));
            AddToNavigationPanel(new ModifyCustomFieldsEventView(application, this));
            AddToNavigationPanel(new SetReplicationView(application, this));
        }

        /// <summary>
        /// Left empty because this view shows only its child views.
        /// </summary>
        protected override void DelayedBuild()
        {

        }
        public override string GetName()
        {
            return "Modify Combined Event";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            // The view is hidden when the combined event is a single event.
            if (DataTableCacheGet.CombinedEvent.IsSingleEvent)
            {
                result = false;
            }
            return result;
        }
    }

    public abstract class ModifyEventViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private DataLabel resultsStatus;
        private Button toggleResultsStatus;

        public ModifyEventViewBase(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            resultsStatus = new DataLabel(this);
            resultsStatus.SetFont(Label.FontType.Big);

            toggleResultsStatus = new Button(this);
            // The click flips FinalForResults and saves the event inside a transaction;
            // ConfigureResultsStatus is passed along so the status is redrawn from the event
            // afterwards.
            toggleResultsStatus.ClickDelegate = delegate
                {
                    RunTransactionShowError(transaction =>
                        {
                            Event e = DataTableCacheGet.Event;
                            e.FinalForResults = !e.FinalForResults;
                            e.Save(transaction, false, false);
                        }, ConfigureResultsStatus);
                };
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            ConfigureResultsStatus();
        }

        private void ConfigureResultsStatus()
        {
            Application.ShowResultsStatusMessage(DataTableCacheGet.Event, resultsStatus, true);
            // The button names the opposite state: a final event shows "Make Provisional", a
            // provisional one shows "Make Final".
            toggleResultsStatus.Text = DataTableCacheGet.Event.FinalForResults ? "Make Provisional" : "Make Final";
        
        }
    }
}
