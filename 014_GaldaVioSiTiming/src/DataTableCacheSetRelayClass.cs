using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  /// <summary>
  /// Refreshes a relay class by id under the current event taken from the view's event cache,
  /// returning null when no event is loaded.
  /// </summary>
  public class DataTableCacheSetRelayClass : DataTableCacheSetBaseSiTiming<DataTableCacheGetEvent, RelayClass>
  {
    GaldaVio.SiTiming.DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetRelayClass(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, RelayClass relayClass)
      : base(view, relayClass)
    {
      this.dataTableCacheGet = view.DataTableCacheGet;
    }

    protected override GaldaVio.Data.DataTable DoRefresh(System.Guid id)
    {
      Event @event = this.dataTableCacheGet.Event;
      if (@event == null)
        return null;
      else
        return RelayClass.GetById(@event, id);
    }
  }
}
