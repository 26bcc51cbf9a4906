/*
 * Couples a data-table cache getter with a per-course allow check.
 */
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public interface ICourseTypeRestrictedView
    {
        DataTableCacheGetEvent DataTableCacheGet { get; }
        bool CourseAllowed(Course course);
    }
}
