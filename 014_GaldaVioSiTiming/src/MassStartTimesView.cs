/*
 * Lists the cached event's courses that allow a mass start, with each course's name and formatted
 * mass start time, if any. Drilling into a row puts that course in the data cache and opens the
 * edit view for its mass start time. The view is shown only when the event's start time precedence
 * includes mass starts.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using System.Windows.Forms;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    public class MassStartTimesView : View<SiTiming>
    {
        private SetMassStartTimeView modifyView;
        private Grid<Course> grid;

        public MassStartTimesView(SiTiming application, View parentView)
            : base(application, parentView)
        {
            // The edit view is created once here and reused for every course drilled into.
            modifyView = new SetMassStartTimeView(application, this);
        }
        protected override void DelayedBuild()
        {
            // Two columns: course name and mass start time.
            grid = new Grid<Course>(this, 2);
            grid.DrillDownDelegate = SetMassStartTime;
        }
        public override string GetName()
        {
            return "Mass Start Times";
        }
        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();

            // Hides the view unless mass start is one of the event's start time precedences.
            if (!DataTableCacheGet<Event>().StartTimePrecedence.ContainsPrecedence(TimePrecedence.Mass))
            {
                canShowView = false;
            }

            return canShowView;
        }
        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            ClearView();

            List<Grid<Course>.GridRow> gridRows = new List<Grid<Course>.GridRow>();

            foreach (Course course in Course.GetCoursesForEvent(DataTableCacheGet<Event>()))
            {
                if (course.CanSetMassStartTime)
                {
                    // Sized from the grid's column count; the time cell stays null for a course
                    // with no mass start time.
                    string[] gridRow = new string[grid.getColumnCount()];

                    gridRow[0] = course.Name;
                    if (course.MassStartTime != null)
                    {
                        gridRow[1] = course.Event.FormatTimespanTimeOfDay(course.MassStartTime.Value, false, false);
                    }

                    gridRows.Add(new Grid<Course>.GridRow(course, gridRow));
                }
            }

            grid.SetData(gridRows.ToArray());
        }
        private void SetMassStartTime(Course course)
        {
            // Caches the chosen course, registering RefreshCourse, before opening the edit view,
            // so that view works on this course.
            DataTableCacheSet<Course>(course, Application.RefreshCourse);
            Application.OpenView(modifyView);
        }
    }
}
