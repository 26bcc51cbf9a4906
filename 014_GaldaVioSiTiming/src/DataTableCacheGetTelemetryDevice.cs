/*
 * Adds telemetry device access and a deletion notice to the event cache; unlike the other caches,
 * access is through the method TelemetryDevice() rather than a property.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetTelemetryDevice : DataTableCacheGetEvent
  {
    public DataTableCacheGetTelemetryDevice(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.TelemetryDevice TelemetryDevice()
    {
      return GetDataTable<GaldaVio.SiTimingBase.TelemetryDevice>();
    }

    public void TelemetryDeviceDeleted()
    {
      Deleted<GaldaVio.SiTimingBase.TelemetryDevice>();
    }
  }
}
