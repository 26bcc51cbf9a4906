namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines the firmware version status.
  /// </summary>
  public enum FirmwareVersionStatus
  {
    /// <summary>
    /// The version status is not available.
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// The version is up to date.
    /// </summary>
    Uptodate = 1,
    /// <summary>
    /// The version is deprecated.
    /// </summary>
    Deprecated = 2,
    /// <summary>
    /// The version is experimental.
    /// </summary>
    Experimental = 3,
    UpToDate = 16, NewerThanRemoteVersion, OutdatedComparedToRemoteVersion
  }
}
