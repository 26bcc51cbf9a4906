/*
 * Refreshes an award level by id: DoRefresh reads the current course from the view's course cache
 * and looks the award level up under it.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheSetAwardLevel : DataTableCacheSetBaseSiTiming<DataTableCacheGetCourse, AwardLevel>
  {
    private GaldaVio.SiTiming.DataTableCacheGetCourse dataTableCacheGet;

    public DataTableCacheSetAwardLevel(View<SiTiming, SiTimingDatabase, DataTableCacheGetCourse> view, AwardLevel awardLevel)
      : base(view, awardLevel)
    {
      this.dataTableCacheGet = view.DataTableCacheGet;
    }

    /// <summary>
    /// When no course is loaded, this returns null without calling GetById, because an award level
    /// is only found under its course.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id)
    {
      Course course = this.dataTableCacheGet.Course;
      if (course == null)
        return null;
      else
        return AwardLevel.GetById(course, id);
    }
  }
}
