/*
 * Refreshes an event logo by id under the current event of a view whose cache is exactly
 * DataTableCacheGetEvent, returning null when no event is loaded.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheSetEventLogo : DataTableCacheSetBaseSiTiming<DataTableCacheGetEvent, EventLogo>
  {
    GaldaVio.SiTiming.DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetEventLogo(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, EventLogo eventLogo)
      : base(view, eventLogo)
    {
      this.dataTableCacheGet = view.DataTableCacheGet;
    }

    protected override GaldaVio.Data.DataTable DoRefresh(System.Guid id)
    {
      Event @event = this.dataTableCacheGet.Event;
      if (@event == null)
        return null;
      else
        return EventLogo.GetById(@event, id);
    }
  }
}
