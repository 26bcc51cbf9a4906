/*
 * Provides the colour-standard override views for courses and for classes, each shown only when
 * colour calculation applies to the event. The shared base supplies the CourseClassType values as
 * choices, the formatted default, and the current override read through ICourseClass. The two
 * subclasses differ only in the type they cast to before writing the override and saving.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public abstract class ColourCalcOverrideViewBase : AwardLevelsOverrideViewBase<ColourCalcHelper.CourseClassType?>
    {
        public ColourCalcOverrideViewBase(SiTiming application, WinBase.View parentView, bool isCourse) : base(application, parentView, isCourse)
        {
        }

        public override string GetName()
        {
            return "Colour Standards";
        }

        protected override bool CanShowView()
        {
            bool ret = base.CanShowView();

            if (!ColourCalcHelper.EventApplies(DataTableCacheGet.Event)) { ret = false; }

            return ret;
        }

        protected override ColourCalcHelper.CourseClassType?[] GetDataForOverride()
        {
            // Choices are built from the CourseClassType enum type and returned as nullable values
            // to match the drop-down's type.
            return CommonFunctions.GetEnumData<ColourCalcHelper.CourseClassType?>(typeof(ColourCalcHelper.CourseClassType));
        }

        protected override string GetDefaultValue(ICourseClass courseClass)
        {
            return CommonFunctions.FormatEnumName(ColourCalcHelper.CourseClassTypeDefault(courseClass).ToString());
        }

        protected override ColourCalcHelper.CourseClassType? GetOverrideValue(ICourseClass courseClass)
        {
            return courseClass.ColourCourseClassTypeOverride;
        }
    }

    /// <summary>
    /// Runs the base view in course mode, so it lists courses and is not hidden for events without
    /// true classes.
    /// </summary>
    public class ColourCalcOverrideViewCourse : ColourCalcOverrideViewBase
    {
        public ColourCalcOverrideViewCourse(SiTiming application, WinBase.View parentView) : base(application, parentView, true)
        {
        }

        protected override void UpdateCourseClass(Data.DataTransaction transaction, ICourseClass courseClass, ColourCalcHelper.CourseClassType? overrideValue)
        {
            // Each row in course mode holds a Course, so the cast matches; the value is saved
            // within the shared transaction.
            Course c = courseClass as Course;
            c.ColourCourseClassTypeOverride = overrideValue;
            c.Save(transaction, false, false);
        }
    }

    /// <summary>
    /// Class mode: rows hold classes, and the base view hides this view when the event has no true
    /// classes.
    /// </summary>
    public class ColourCalcOverrideViewClass : ColourCalcOverrideViewBase
    {
        public ColourCalcOverrideViewClass(SiTiming application, WinBase.View parentView) : base(application, parentView, false)
        {
        }

        protected override void UpdateCourseClass(Data.DataTransaction transaction, ICourseClass courseClass, ColourCalcHelper.CourseClassType? overrideValue)
        {
            Class c = courseClass as Class;
            c.ColourCourseClassTypeOverride = overrideValue;
            c.Save(transaction, false, false);
        }

    }

}
