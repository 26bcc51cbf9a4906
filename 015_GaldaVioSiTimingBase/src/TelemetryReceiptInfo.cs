namespace GaldaVio.SiTimingBase
{
  /// <summary>
  /// Information on a telemetry device.
  /// </summary>
  public class TelemetryReceiptInfo
  {
    /// <summary>
    /// Create a new one.
    /// </summary>
    /// <param name="lastSentPunch">See <see cref="LastSentPunch"/>.</param>
    /// <param name="lastSentStatus">See <see cref="LastSentStatus"/>.</param>
    /// <param name="batteryInfo">See <see cref="BatteryInfo"/>.</param>
    public TelemetryReceiptInfo (string lastSentPunch, string lastSentStatus, string batteryInfo)
	  {
      // Each value is set only here, so an instance cannot change after it is built, and any
      // argument may be null.
      this.LastSentPunch = lastSentPunch;
      this.LastSentStatus = lastSentStatus;
      this.BatteryInfo = batteryInfo;
  	}

    /// <summary>
    /// Text explaining type and time of last sent punch.
    /// </summary>
    public string LastSentPunch { get; private set; }
    
    /// <summary>
    /// Text explaining type and time of last sent status report, <para />
    /// eg. "T55 Antenna Ok. Last basic status report at 11:43:31 (23 mins 21 secs ago)".
    /// </summary>
    public string LastSentStatus { get; private set; }
    
    /// <summary>
    /// Text explaining the battery situation.
    /// </summary>
    public string BatteryInfo { get; private set; }
  }
}
