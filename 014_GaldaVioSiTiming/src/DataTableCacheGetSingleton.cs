/*
 * Root of most cache chains here: it derives from the view base and adds access to the singleton
 * table.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetSingleton : GaldaVio.WinBase.View.DataTableCacheGetBase
  {
    public DataTableCacheGetSingleton(View view)
      : base(view)
    {
    }

    public Singleton Singleton
    {
      get { return GetDataTable<Singleton>(); }
    }
  }
}
