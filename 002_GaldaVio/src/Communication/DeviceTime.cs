using System;

namespace GaldaVio.Communication
{
  /// <summary>
  /// Galdavio device time.
  /// </summary>
  [Serializable]
  public struct DeviceTime
  {
    /// <summary>
    /// Pc time when get time command was send.
    /// </summary>
    public DateTime PcGetTimeSend;
    /// <summary>
    /// Pc time when the answer has been received.
    /// </summary>
    public DateTime PcGetTimeReceived;
    /// <summary>
    /// Station time when get time command was received.
    /// </summary>
    public DateTime StationGetTimeReceived;
    /// <summary>
    /// The time difference between pc and station.
    /// </summary>
    public TimeSpan StationToPcTimeDiff;
    /// <summary>
    /// The round trip time in ms.
    /// </summary>
    public int RoundTripTimeMs;
  }
}
