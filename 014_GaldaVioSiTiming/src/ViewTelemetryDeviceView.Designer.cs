namespace GaldaVio.SiTiming
{
  partial class ViewTelemetryDeviceView
  {
    protected override void DelayedBuild()
    {
      device = new WinBase.DataLabel(this);
      packetCount = new WinBase.DataLabel(this);
    }
  }
}
