/*
 * Adds entry access and an entry deletion notice to the event cache; the entry event cache builds
 * on it, so caches derived from that also reach the entry.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetEventAndEntry : DataTableCacheGetEvent
  {
    public DataTableCacheGetEventAndEntry(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.Entry Entry
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.Entry>(); }
    }

    public void EntryDeleted()
    {
      Deleted<Entry>();
    }
  }
}
