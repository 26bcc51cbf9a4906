namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines a station configuration result code.
  /// </summary>
  public enum StationConfigurationResult
  {
    /// <summary>
    /// No value set.
    /// </summary>
    NotSet = 0,
    /// <summary>
    /// Station configuration has been read successfully.
    /// </summary>
    SuccessfullyRead = 1,
    /// <summary>
    /// Station configuration has been written successfully.
    /// </summary>
    SuccessfullyWritten = 2,
    /// <summary>
    /// The configuration can not be as the station is in an unsupported operating mode.
    /// </summary>
    OperatingModeNotSupported = 3,
    /// <summary>
    /// The backup configuration can not be read as the device does not support GSM readout.
    /// </summary>
    ReadoutMasterBackupNotSupported = 4,
    /// <summary>
    /// The backup configuration can not be read as the device does not support GSM readout.
    /// </summary>
    ReadoutGsmDnBackupNotSupported = 5,
    /// <summary>
    /// The device has no backup configuration available.
    /// </summary>
    DeviceDoesNotHaveBackup = 6,
    /// <summary>
    /// The device firmware is too old for this operation.
    /// </summary>
    DeviceFirmwareNotSupported = 7,
    /// <summary>
    /// The operation is not supported by the device.
    /// </summary>
    OperationNotSupported = 8,
    /// <summary>
    /// The operation failed.
    /// </summary>
    OperationFailed = 9,
    BackupMemoryNotAvailable = 16, DeviceHasNoBackup, DeviceNotSupported, HardwareNotSupported, SiMasterReadBackupOnlyOnFw595
  }
}
