/*
 * Refreshes a class by id under the event taken from the view's cache, returning null when no
 * event is loaded; the class is generic so that any event-derived cache type can be used.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheSetClass<T> : DataTableCacheSetBaseSiTiming<T, Class>
    where T : GaldaVio.SiTiming.DataTableCacheGetEvent
  {
    /// <summary>
    /// Stored as the event cache base type, because Event is all that DoRefresh uses.
    /// </summary>
    private GaldaVio.SiTiming.DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetClass(View<SiTiming, SiTimingDatabase, T> view, Class classObj)
      : base(view, classObj)
    {
      this.dataTableCacheGet = view.DataTableCacheGet;
    }

    protected override DataTable DoRefresh(System.Guid id)
    {
      Event @event = this.dataTableCacheGet.Event;
      if (@event == null)
        return null;
      else
        return Class.GetById(@event, id);
    }
  }
}
