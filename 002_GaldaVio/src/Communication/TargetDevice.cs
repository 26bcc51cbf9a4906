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
    Remote = 1
  }
}
