/*
 * Implementers expose the complete course and class collections as arrays.
 */
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public interface IAllCoursesAndClasses
    {
        Course[] AllCourses { get; }
        Class[] AllClasses { get; }
    }
}
