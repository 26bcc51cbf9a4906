using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  /// <summary>
  /// Record added when uploading telemetry data - better for output velocity of progress display.
  /// </summary>
  public class TelemetryPacketProcessingResultWithCount : ProcessingResultWithCount
  {
    private string errorPrefix;         // Text identifying the device
    private List<string> punches = new List<string>();       // Normalised punch data as added

    /// <summary>
    /// A result for one pull or push from the device; errors and punches are prefixed with the
    /// device's serial number. (Constructor written from its caller, TelemetryReceipt.ProcessPackets.)
    /// </summary>
    public TelemetryPacketProcessingResultWithCount (Application application, TelemetryDevice device)
      : base (application, device == null ? null : device.SerialNumber, CountType.PacketsProcessed, CountType.DuplicatePunches)
    {
      this.errorPrefix = device == null ? "" : device.SerialNumber + ": ";
    }

    /// <summary>
    /// Text that goes before all other errors.
    /// </summary>
    protected override string ErrorPrefix
    {
      get
      {
        return this.errorPrefix;
      }
    }

    /// <summary>
    /// Add an observation that may not even be in the database yet just to audit.
    /// </summary>
    /// <param name="punch">Punch details.</param>
    public void AddPunch (NonDownloadPunch punch)
    {
      // Each entry starts with the device prefix, so punches from different devices can be told
      // apart in one audit list.
      this.punches.Add (this.ErrorPrefix + PunchDataHelper.ToString(punch));
    }

    /// <summary>
    /// Punch contents.
    /// </summary>
    public string[] Punches
    {
      get
      {
        // A copy is returned, so callers cannot change the stored list.
        return this.punches.ToArray();
      }
    }
  }
}
