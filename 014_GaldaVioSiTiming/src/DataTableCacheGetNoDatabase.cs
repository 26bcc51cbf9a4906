/*
 * Cache that derives straight from the view base and adds no tables of its own, not even the
 * singleton.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetNoDatabase : GaldaVio.WinBase.View.DataTableCacheGetBase
  {
    public DataTableCacheGetNoDatabase(View view)
      : base(view)
    {
    }
  }
}
