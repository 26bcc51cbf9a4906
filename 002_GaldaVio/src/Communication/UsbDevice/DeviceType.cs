namespace GaldaVio.Communication.UsbDevice
{
  /// <summary>
  /// Defines a device type.
  /// </summary>
  public enum DeviceType
  {
    /// <summary>None</summary>
    None,
    /// <summary>
    /// A serial wrapped device.
    /// </summary>
    Serial,
    /// <summary />
    UsbHid = 4,
    /// <summary />
    AndroidUSBSerial = 5,
  }
}
