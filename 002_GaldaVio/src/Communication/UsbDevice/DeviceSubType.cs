namespace GaldaVio.Communication.UsbDevice
{
  /// <summary>
  /// Defines the device sub type.
  /// </summary>
  public enum DeviceSubType
  {
    /// <summary>
    /// Unknown.
    /// </summary>
    None = 0,
    /// <summary>
    /// The device is connected via Silicon Labs CP2110 device and implements HID.
    /// </summary>
    Cp2110 = 1,
    /// <summary>
    /// The device is connected directly with the MSP430 microcontoller (BSX5 V3+).
    /// </summary>
    Msp430 = 2,
    /// <summary>
    /// The device is connected via a COM port.
    /// </summary>
    ComPort = 3
  }
}
