/*
 * Defines the "Registration" container view, which has no content of its own. Its constructor
 * registers twelve child views in the navigation panel. These cover relay and punch registration,
 * radio test variants, hire card allocation, registration sheet printing, entry sequence changes,
 * entry checks, card deallocation and manual registration. Each child is given this view as its
 * parent.
 */
using GaldaVio.SiTiming;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class RegistrationView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>
    {
        public RegistrationView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            AddToNavigationPanel(new RelayRegistrationView(application, this));
            AddToNavigationPanel(new PunchRegistrationView(application, this));
            AddToNavigationPanel(new PunchRegistrationSiacRadioTestView(application, this));
            AddToNavigationPanel(new AllocateHireCardsView(application, this));
            AddToNavigationPanel(new PrintRegistrationSheetView(application, this));
            AddToNavigationPanel(new ModifyEntrySequenceView(application, this));
            AddToNavigationPanel(new PunchEntryCheckView(application, this));
            AddToNavigationPanel(new PunchEntryCheckSelfServiceView(application, this));
            AddToNavigationPanel(new PunchEntryCheckSiacRadioTestView(application, this));
            AddToNavigationPanel(new PunchEntryCheckListView(application, this));
            AddToNavigationPanel(new PunchDeallocateCardsView(application, this));
            AddToNavigationPanel(new ManualRegistrationView(application, this));
        }

        /// <summary>
        /// Left empty because this view builds no controls of its own and only offers its
        /// navigation entries.
        /// </summary>
        protected override void DelayedBuild()
        {
        }

        public override string GetName()
        {
            return "Registration";
        }
    }
}
