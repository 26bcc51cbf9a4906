/*
 * Adds a new course to the current event using the shared course form, starting with empty values
 * and treating any course with the same name as a duplicate. Save runs as one transaction: it
 * builds the course with a variant, fills it from the form, and creates a default class for it. It
 * then requests an event-wide recalculation, and AfterRecalc closes the view.
 */
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class AddCourseView : AddModifyCourseViewBase<DataTableCacheGetEvent>, ISaveView
    {
        public AddCourseView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        public override string GetName()
        {
            return "Add Course";
        }

        protected override void RefreshData()
        {
            stageControl.ShowData(null);
        }

        protected override bool CanUseStageControl()
        {
            return StageControl<DataTableCacheGetEvent>.CanUseStageControl(null);
        }

        protected override bool IsDuplicateCourse(Course duplicateFound)
        {
            // The new course does not exist yet, so any course with the same name at this event
            // blocks saving.
            return true;
        }

        public void Save()
        {
            RunTransactionShowError(delegate (DataTransaction transaction)
            {
                Course course = new Course(DataTableCacheGet.Event);
                new CourseVariant(course, false);

                UpdateCourse(transaction, course);

                // create a default class

                Class.CreateDefaultClass(course).Save(transaction, false, false);
            },
            delegate ()
            {
                Recalculator.RecalcCheckEvent(this, AfterRecalc);
            });
        }
    }
}
