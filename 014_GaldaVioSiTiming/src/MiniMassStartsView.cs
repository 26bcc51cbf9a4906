/*
 * Lists every mini-mass start of the current event in a three-column grid showing start time,
 * short control name and wave names, and drills into a single start. The one MiniMassStartView
 * child is built in the constructor and reused. DrillDown sets its MiniMassStart before opening
 * it, because that view needs the start to show its data.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class MiniMassStartsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
    {
        private MiniMassStartView miniMassStartView;
        private Grid<MiniMassStart> miniMassStarts;

        public MiniMassStartsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            this.miniMassStartView = new MiniMassStartView(application, this);
        }

        protected override void DelayedBuild()
        {
            // The column count of 3 must match the three strings built for each row in
            // OpenViewShowData.
            this.miniMassStarts = new Grid<MiniMassStart>(this, 3);
            this.miniMassStarts.DrillDownDelegate = new Grid<MiniMassStart>.GridDrillDownDelegate(DrillDown);
        }

        public override string GetName()
        {
            return "Mini-Mass Starts";
        }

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
            List<Grid<MiniMassStart>.GridRow> rows = new List<Grid<MiniMassStart>.GridRow>();
            // Rows are rebuilt from scratch each time the view is shown, in the order
            // GetMiniMassStarts returns them. Each row carries its MiniMassStart, so DrillDown
            // gets the object back directly.
            foreach (MiniMassStart curMiniMassStart in MiniMassStart.GetMiniMassStarts(this.DataTableCacheGet.Event))
            {
                rows.Add(new Grid<MiniMassStart>.GridRow(new string[] { 
                            curMiniMassStart.ControlMaster.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, curMiniMassStart.MassStartTime, false),
                            curMiniMassStart.ControlMaster.Event.ControlNamingModel.ControlMasterNameShort(curMiniMassStart.ControlMaster),
                            string.Join(", ", curMiniMassStart.WaveNames)
                        }, curMiniMassStart));
            }
            this.miniMassStarts.SetData(rows.ToArray());
        }

        /// <summary>
        /// The order matters: the start is assigned before OpenView, so the detail view has data
        /// when it shows.
        /// </summary>
        private void DrillDown(MiniMassStart mms)
        {
            this.miniMassStartView.MiniMassStart = mms;
            this.Application.OpenView(this.miniMassStartView);
        }

        /// <summary>
        /// Explicit interface member that hands the base view's DataTableCacheGet to
        /// ICourseTypeRestrictedView callers.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get
            {
                return this.DataTableCacheGet;
            }
        }
    }
}
