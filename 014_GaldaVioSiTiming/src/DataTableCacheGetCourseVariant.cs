/*
 * Adds course variant access and a deletion notice to the course cache; the course control cache
 * builds on this class.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetCourseVariant : DataTableCacheGetCourse
  {
    public DataTableCacheGetCourseVariant(View view)
      : base(view)
    {
    }

    public CourseVariant CourseVariant
    {
      get { return GetDataTable<CourseVariant>(); }
    }

    public void CourseVariantDeleted()
    {
      Deleted<CourseVariant>();
    }
  }
}
