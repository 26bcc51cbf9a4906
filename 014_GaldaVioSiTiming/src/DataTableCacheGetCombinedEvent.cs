/*
 * Layers combined event access on the singleton cache; the event cache derives from this class, so
 * every event-based cache also exposes the combined event and the singleton.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetCombinedEvent : DataTableCacheGetSingleton
  {
    public DataTableCacheGetCombinedEvent(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.CombinedEvent CombinedEvent
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.CombinedEvent>(); }
    }

    public void CombinedEventDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.CombinedEvent>();
    }
  }
}
