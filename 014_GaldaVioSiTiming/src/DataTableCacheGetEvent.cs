/*
 * Central link in the cache chain: it adds event access to the combined event cache, most caches
 * here derive from it, and several set classes read Event from it for their lookups.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetEvent : DataTableCacheGetCombinedEvent
  {
    public DataTableCacheGetEvent(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.Event Event
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.Event>(); }
    }

    public void EventDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.Event>();
    }
  }
}
