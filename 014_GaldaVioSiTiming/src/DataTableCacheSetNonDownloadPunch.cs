using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  /// <summary>
  /// Refreshes a non-download punch by id under the current event of a view using the plain event
  /// cache; it returns null when no event is loaded.
  /// </summary>
  public class DataTableCacheSetNonDownloadPunch : DataTableCacheSetBaseSiTiming<DataTableCacheGetEvent, NonDownloadPunch>
  {
    GaldaVio.SiTiming.DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetNonDownloadPunch(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, NonDownloadPunch nonDownloadPunch)
      : base(view, nonDownloadPunch)
    {
      this.dataTableCacheGet = view.DataTableCacheGet;
    }

    protected override GaldaVio.Data.DataTable DoRefresh(System.Guid id)
    {
      // The event is read from the cache on every refresh, so a change of event in the view is
      // picked up.
      Event @event = this.dataTableCacheGet.Event;
      if (@event == null)
        return null;
      else
        return NonDownloadPunch.GetById(@event, id);
    }
  }
}
