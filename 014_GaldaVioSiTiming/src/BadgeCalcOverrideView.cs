/*
 * Lets the user override, class by class, which badge class type each class of the current event
 * uses; the view is shown only when badge calculation applies to the event. It works only on
 * classes, so each ICourseClass it receives is cast to Class.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class BadgeCalcOverrideView : AwardLevelsOverrideViewBase<BadgeCalcHelper.ClassType?>
    {
        public BadgeCalcOverrideView(SiTiming application, WinBase.View parentView) : base(application, parentView, false)
        {
        }

        public override string GetName()
        {
            return "Badge Standards";
        }

        protected override bool CanShowView()
        {
            bool ret = base.CanShowView();

            if (!BadgeCalcHelper.EventApplies(DataTableCacheGet.Event)) { ret = false; }

            return ret;
        }

        protected override BadgeCalcHelper.ClassType?[] GetDataForOverride()
        {
            // The drop-down lists these six types in this order, with None offered as an explicit
            // choice.
            return new List<BadgeCalcHelper.ClassType?>()
            {
                BadgeCalcHelper.ClassType.None,
                BadgeCalcHelper.ClassType.E,
                BadgeCalcHelper.ClassType.L,
                BadgeCalcHelper.ClassType.A,
                BadgeCalcHelper.ClassType.B,
                BadgeCalcHelper.ClassType.S
            }.ToArray();
        }

        protected override string GetDefaultValue(ICourseClass courseClass)
        {
            // The default is computed for the class, and its enum name is reformatted for display.
            return CommonFunctions.FormatEnumName(BadgeCalcHelper.ClassTypeDefault(courseClass as Class).ToString());
        }

        protected override BadgeCalcHelper.ClassType? GetOverrideValue(ICourseClass courseClass)
        {
            return (courseClass as Class).BadgeClassTypeOverride;
        }

        protected override void UpdateCourseClass(Data.DataTransaction transaction, ICourseClass courseClass, BadgeCalcHelper.ClassType? overrideValue)
        {
            Class c = courseClass as Class;
            // The chosen value, which may be null, is written to the class and saved inside the
            // base view's transaction.
            c.BadgeClassTypeOverride = overrideValue;
            c.Save(transaction, false, false);
        }
    }

}
