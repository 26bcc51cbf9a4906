/*
 * Refreshes a relay team by id under the current event. It is generic over any event-derived cache
 * type, and returns null when no event is loaded.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheSetRelayTeam<T> : DataTableCacheSetBaseSiTiming<T, RelayTeam>
    where T : GaldaVio.SiTiming.DataTableCacheGetEvent
  {
    /// <summary>
    /// Kept as the event cache base type whatever T is, since DoRefresh only needs Event.
    /// </summary>
    private GaldaVio.SiTiming.DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetRelayTeam(View<SiTiming, SiTimingDatabase, T> view, RelayTeam relayTeam)
      : base(view, relayTeam)
    {
      this.dataTableCacheGet = view.DataTableCacheGet;
    }

    protected override DataTable DoRefresh(System.Guid id)
    {
      Event @event = this.dataTableCacheGet.Event;
      if (@event == null)
        return null;
      else
        return RelayTeam.GetById(@event, id);
    }
  }
}
