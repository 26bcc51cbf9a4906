/*
 * Adds course access to the event cache; the course variant and award level caches derive from it,
 * and DataTableCacheSetAwardLevel reads Course from it to find award levels.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetCourse : DataTableCacheGetEvent
  {
    public DataTableCacheGetCourse(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.Course Course
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.Course>(); }
    }

    public void CourseDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.Course>();
    }
  }
}
