/*
 * Adds entry event access and a deletion notice on top of the event-and-entry cache; the SI card
 * download and SI card non-download punch caches derive from it.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetEntryEvent : DataTableCacheGetEventAndEntry
  {
    public DataTableCacheGetEntryEvent(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.EntryEvent EntryEvent
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.EntryEvent>(); }
    }

    public void EntryEventDeleted()
    {
      Deleted<EntryEvent>();
    }
  }
}
