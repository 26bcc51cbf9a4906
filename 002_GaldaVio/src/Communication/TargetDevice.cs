namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines the target device.
  /// </summary>
  public enum TargetDevice
  {
    /// <summary>
    /// The target device is not set.
    /// </summary>
    NotSet = -1,
    /// <summary>
    /// The directly connected device.
    /// </summary>
    Direct = 0,
    /// <summary>
    /// The remote device.
    /// </summary>
    Remote = 1,
    /// <summary>
    /// No master/slave switch is sent before a command.
    /// </summary>
    None = 2,
    // Names of the configuration and reader programs.
    AutoDetect = NotSet,
    Local = Direct,
    Base = Direct,
    Bs = Direct,
    RemoteDevice = Remote
  }
}
