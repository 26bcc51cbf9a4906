/*
 * Adds class table access and a class deletion notice to the event cache chain, using the
 * inherited generic GetDataTable and Deleted.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetClass : DataTableCacheGetEvent
  {
    public DataTableCacheGetClass(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.Class Class
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.Class>(); }
    }

    public void ClassDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.Class>();
    }
  }
}
