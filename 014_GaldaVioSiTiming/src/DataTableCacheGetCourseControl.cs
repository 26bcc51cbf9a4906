/*
 * Extends the course variant cache with course control access, so one object reaches course
 * control, course variant, course, event, combined event and singleton tables through its base
 * classes.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetCourseControl : DataTableCacheGetCourseVariant
  {
    public DataTableCacheGetCourseControl(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.CourseControl CourseControl
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.CourseControl>(); }
    }

    public void CourseControlDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.CourseControl>();
    }
  }
}
