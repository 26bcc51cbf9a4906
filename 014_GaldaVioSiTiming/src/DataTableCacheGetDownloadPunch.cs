/*
 * Defines a generic punch cache base whose subclasses expose their own punch table as Punch, and a
 * download punch cache that fills Punch from the download punch table.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public abstract class DataTableCacheGetPunchBase<T> : DataTableCacheGetEvent
    where T : PunchBase
  {
    /// <summary>
    /// Each subclass returns its own punch table here, so callers can read Punch through the base
    /// type without knowing which punch kind is cached.
    /// </summary>
    public abstract T Punch { get; }

    public DataTableCacheGetPunchBase(View view)
      : base(view)
    {
    }
  }

  public class DataTableCacheGetDownloadPunch : DataTableCacheGetPunchBase<GaldaVio.SiTimingBase.DownloadPunch>
  {
    public DataTableCacheGetDownloadPunch(View view)
      : base(view)
    {
    }

    public override GaldaVio.SiTimingBase.DownloadPunch Punch
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.DownloadPunch>(); }
    }
  }
}
