/*
 * Lists the award levels of the current course in a three-column grid and opens a modify view for
 * the row the user picks. The constructor registers the add view and creates one modify view that
 * every drill-down reuses. The grid is created in DelayedBuild and filled in OpenViewShowData, so
 * it must exist before data is shown. The view is hidden unless the course is scored on time with
 * one competitor per entry and, for the variant flavour, has at most one variant.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class AwardLevelsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourse>
    {
        private bool isCourseVariantView;
        private ModifyAwardLevelView _objModifyView;
        private Grid<AwardLevel> _objAwardLevels;

        public AwardLevelsView(SiTiming application, View parentView, bool isCourseVariantView)
            : base(application, parentView, false)
        {
            // Selects the variant flavour of the view, which CanShowView also hides for courses
            // with several variants.
            this.isCourseVariantView = isCourseVariantView;
            AddToNavigationPanel(new AddAwardLevelView(application, this));
            _objModifyView = new ModifyAwardLevelView(application, this);
        }

        protected override void DelayedBuild()
        {
            _objAwardLevels = new Grid<AwardLevel>(this, 3);
            _objAwardLevels.setColumnWidths(new int[] { 150, 75, 100 });
            _objAwardLevels.SetTitles(new string[] { "Gender/Age", "Time", "Award" });
            _objAwardLevels.DrillDownDelegate = DrillDown;
        }

        public override string GetName()
        {
            return "Award Levels";
        }

        protected override bool CanShowView()
        {
            // Both checks below can only turn the base result off, never on. For example, a
            // variant view of a course with two variants is hidden even if the base allows it.
            bool can = base.CanShowView();
            Course course = DataTableCacheGet.Course;
            if (isCourseVariantView && course.Variants.Length > 1)
            {
                can = false;
            }

            if (course.ResultMethod != ResultMethod.Time || course.Event.CombinedEvent.MaxNumberCompetitors != 1)
            {
                can = false;
            }

            return can;
        }

        protected override bool OpenViewFromChildReshowData
        {
            get { return true; }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Course course = DataTableCacheGet.Course;
            List<Grid<AwardLevel>.GridRow> rows = new List<Grid<AwardLevel>.GridRow>();
            foreach (AwardLevel awardLevel in AwardLevel.GetAwardLevelsForCourse(course))
            {
                // The array length comes from the grid's column count, which is three here and
                // matches the three indexes filled below.
                string[] data = new string[_objAwardLevels.getColumnCount()];
                data[0] = awardLevel.RecordRepresentation;
                // The elapsed time is formatted by the combined event, so it follows that event's
                // display format.
                data[1] = course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, awardLevel.Time);
                data[2] = awardLevel.Standard;
                // The row carries its AwardLevel, so DrillDown gets back the object behind the
                // clicked row.
                rows.Add(new Grid<AwardLevel>.GridRow(data, awardLevel));
            }
            _objAwardLevels.SetData(rows.ToArray());
        }

        private void DrillDown(AwardLevel awardLevel)
        {
            // The object built from the chosen row is created and not kept; building it is the
            // only step taken before the modify view opens.
            new DataTableCacheSetAwardLevel(this, awardLevel);
            Application.OpenView(_objModifyView);
        }
    }
}
