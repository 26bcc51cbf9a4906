/*
 * Edits an existing course with the shared course form, loading its stored values. A name match
 * counts as a duplicate only when it belongs to another course. When constructed as a variant
 * view, it refuses to open for a course with more than one variant. On save, a renamed course also
 * renames its single class if that class's name matched the old course name. Afterwards it
 * recalculates the whole event if the event flags it, or else just the course, and AfterRecalc
 * closes the view.
 */
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyCourseView : AddModifyCourseViewBase<DataTableCacheGetCourse>, ISaveView
    {
        /// <summary>
        /// Set once at construction and read only by CanShowView.
        /// </summary>
        private bool isCourseVariantView;

        public ModifyCourseView(SiTiming application, View parentView, bool isCourseVariantView) : base(application, parentView)
        {
            this.isCourseVariantView = isCourseVariantView;
        }

        public override string GetName()
        {
            return "Modify Course";
        }

        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();

            if (isCourseVariantView)
            {
                // Example: a course with 2 variants cannot be shown in variant mode; with 1 the
                // base decision stands.
                if (DataTableCacheGet.Course.Variants.Length > 1) { canShowView = false; }
            }

            return canShowView;
        }

        protected override void RefreshData()
        {
            Course course = DataTableCacheGet.Course;

            name.Value = course.Name;
            resultMethod.Value = course.ResultMethodExtraOptions;

            // A null distance or climb leaves those fields at their built defaults.
            if (course.Distance != null)
            {
                distance.Value = course.Distance.Value;
                distanceUOM.Value = course.Distance.Units;
            }

            if (course.Climb != null)
            {
                climb.Value = course.Climb.Value;
                climbUOM.Value = course.Climb.Units;
            }

            // Mirrors the branches in UpdateCourse, loading only the options for the stored
            // method.
            if (course.UseStages)
            {
                stagesResolveDrawsStagesReverseOrder.Value = course.StageOptions.ResolveDrawsStagesReverseOrder;
                stagesShowJourneyTime.Value = course.StageOptions.ShowJourneyTime;
            }
            else
            {
                switch (course.ResultMethod)
                {
                    case ResultMethod.Time:
                        timeSortDNFByControlReached.Value = course.TimeOptions.SortDNFByControlReached;
                        break;

                    case ResultMethod.Points:
                        pointsDrawResolution.Value = course.PointsOptions.DrawResolution;
                        break;
                }
            }

            complexScoringConfig.Value = course.ComplexScoringConfigRaw;

            // Stage rows are loaded only if the stage control is usable for this course.
            if (StageControl<DataTableCacheGetCourse>.CanUseStageControl(course))
            {
                stageControl.ShowData(course);
            }
        }

        protected override bool CanUseStageControl()
        {
            return StageControl<DataTableCacheGetCourse>.CanUseStageControl(DataTableCacheGet.Course);
        }

        protected override bool IsDuplicateCourse(Course duplicateFound)
        {
            // Reference comparison: finding the course being edited under its own name is not a
            // conflict.
            return DataTableCacheGet.Course != duplicateFound;
        }

        public void Save()
        {
            RunTransactionShowError(delegate (DataTransaction transaction)
            {
                Course course = DataTableCacheGet.Course;
                // Captured before UpdateCourse overwrites the name, so the rename can be detected.
                string nameOriginal = course.Name;

                UpdateCourse(transaction, course);

                // update the class name also if our name has changed and there is only one class using this course and the class
                // and course names were in sync

                if (course.Name != nameOriginal)
                {
                    Class[] classes = Class.GetClassesForCourse(course);

                    // Example: renaming "Blue" to "Red" with one class named "Blue" renames the
                    // class to "Red". A differently named class, or two classes, stay unchanged.
                    if (classes.Length == 1)
                    {
                        if (classes[0].Name == nameOriginal)
                        {
                            classes[0].Name = course.Name;
                            classes[0].Save(transaction, false, false);
                        }
                    }
                }
            },
            delegate ()
            {
                // Runs after the transaction. An event flagged as needing recalculation gets a
                // full event recalculation instead of the course-only one.
                if (DataTableCacheGet.Course.Event.RecalcRequired)
                {
                    Recalculator.RecalcCheckEvent(this, AfterRecalc);
                }
                else
                {
                    Recalculator.RecalcCheckCourse(this, AfterRecalc);
                }
            });
        }
    }
}
