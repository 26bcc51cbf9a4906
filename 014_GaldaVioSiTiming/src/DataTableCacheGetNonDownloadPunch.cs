/*
 * Punch cache whose Punch property reads the non-download punch table; otherwise it has the same
 * shape as the download punch cache.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetNonDownloadPunch : DataTableCacheGetPunchBase<NonDownloadPunch>
  {
    public DataTableCacheGetNonDownloadPunch(View view)
      : base(view)
    {
    }

    public override GaldaVio.SiTimingBase.NonDownloadPunch Punch
    {
      get { return GetDataTable<NonDownloadPunch>(); }
    }
  }
}
