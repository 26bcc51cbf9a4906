/*
 * Exposes the award level table through the inherited generic GetDataTable, and inherits course,
 * event, combined event and singleton access through its base classes.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetAwardLevel : DataTableCacheGetCourse
  {
    public DataTableCacheGetAwardLevel(View view)
      : base(view)
    {
    }

    public AwardLevel AwardLevel
    {
      get { return GetDataTable<AwardLevel>(); }
    }

    public void AwardLevelDeleted()
    {
      Deleted<AwardLevel>();
    }
  }
}
