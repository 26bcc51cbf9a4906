/*
 * Refreshes a telemetry device by id under the current event from the view's event cache. The
 * telemetry device type is written fully qualified throughout, and null is returned when no event
 * is loaded.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheSetTelemetryDevice : DataTableCacheSetBaseSiTiming<DataTableCacheGetEvent, GaldaVio.SiTimingBase.TelemetryDevice>
  {
    private GaldaVio.SiTiming.DataTableCacheGetEvent dataTableCacheGet;

    public DataTableCacheSetTelemetryDevice(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, GaldaVio.SiTimingBase.TelemetryDevice telemetryDevice) : base(view, telemetryDevice)
    {
      this.dataTableCacheGet = view.DataTableCacheGet;
    }

    protected override DataTable DoRefresh(System.Guid id)
    {
      Event @event = this.dataTableCacheGet.Event;
      if (@event == null)
        return null;
      else
        return GaldaVio.SiTimingBase.TelemetryDevice.GetById(@event, id);
    }
  }
}
