/*
 * Refreshes a download by id under the event from the view's cache. It is generic over any
 * event-derived cache, so views with richer caches can use it too.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheSetDownload<T> : DataTableCacheSetBaseSiTiming<T, Download>
    where T : GaldaVio.SiTiming.DataTableCacheGetEvent
  {
    private GaldaVio.SiTiming.DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetDownload(View<SiTiming, SiTimingDatabase, T> view, Download download)
      : base(view, download)
    {
      this.dataTableCacheGet = view.DataTableCacheGet;
    }

    /// <summary>
    /// With no current event it returns null without calling GetById, since downloads are only
    /// looked up under an event.
    /// </summary>
    protected override DataTable DoRefresh(System.Guid id)
    {
      Event @event = this.dataTableCacheGet.Event;
      if (@event == null)
        return null;
      else
        return Download.GetById(@event, id);
    }
  }
}
