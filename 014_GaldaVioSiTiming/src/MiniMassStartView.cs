/*
 * Shows the details of one mini-mass start: its time of day, the long name of its control, its
 * wave names joined by commas and its starter count. It also hosts two child views in the
 * navigation panel that work on the same start. A caller must assign the MiniMassStart property
 * before the view is opened. The setter is what hands the start to both child views, and
 * OpenViewShowData reads it directly.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class MiniMassStartView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
    {
        private MiniMassStart miniMassStart;

        private AddMiniMassStartByRaceNumberView addMiniMassStartByBibNumberView;
        private MiniMassStartEntriesView miniMassStartCompetitorsView;
        private DataLabel massStartTime;
        private DataLabel controlMaster;
        private DataLabel name;
        private DataLabel numberStarters;

        /// <summary>
        /// Both child views are built once here and reused. They get the current start through the
        /// MiniMassStart setter, not through the constructor.
        /// </summary>
        public MiniMassStartView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            this.AddToNavigationPanel(this.addMiniMassStartByBibNumberView = new AddMiniMassStartByRaceNumberView(application, this));
            this.AddToNavigationPanel(this.miniMassStartCompetitorsView = new MiniMassStartEntriesView(application, this));
        }

        /// <summary>
        /// The labels are created here rather than in the constructor. They stay empty until
        /// OpenViewShowData fills them.
        /// </summary>
        protected override void DelayedBuild()
        {
            this.massStartTime = new DataLabel(this);
            this.controlMaster = new DataLabel(this);
            this.name = new DataLabel(this);
            this.numberStarters = new DataLabel(this);
        }

        public override string GetName()
        {
            return "Mini-Mass Start";
        }

        /// <summary>
        /// A course qualifies only when its start contains the MiniMass time precedence. The list
        /// view of all mini-mass starts uses the same test.
        /// </summary>
        public bool CourseAllowed(Course course)
        {
            return course.StartContainsPrecedence(TimePrecedence.MiniMass);
        }

        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                return true;
            }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event e = this.DataTableCacheGet.Event;
            this.massStartTime.Text = e.FormatTimespanTimeOfDay(TimeFormatType.Display, this.miniMassStart.MassStartTime, false);
            this.controlMaster.Text = e.ControlNamingModel.ControlMasterNameLong(this.miniMassStart.ControlMaster);
            this.name.Text = string.Join(", ", this.miniMassStart.WaveNames);
            // Shows the length of the array from GetStarters; for example, 12 starters reads "12
            // Starters".
            this.numberStarters.Text = this.miniMassStart.GetStarters().Length + " Starters";
        }


        /// <summary>
        /// Write-only. It keeps the start for OpenViewShowData and forwards the same object to both
        /// child views, so all three views work on one start.
        /// </summary>
        public MiniMassStart MiniMassStart
        {
            set
            {
                this.miniMassStart = value;
                this.addMiniMassStartByBibNumberView.MiniMassStart = value;
                this.miniMassStartCompetitorsView.MiniMassStart = value;
            }
        }
        
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get { return base.DataTableCacheGet; }
        }
    }
}
