namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines the product interface.
  /// </summary>
  public enum ProductInterface
  {
    /// <summary>
    /// Interface not set.
    /// </summary>
    NotSet = 0,
    /// <summary>
    /// RS 232 interface.
    /// </summary>
    Rs232 = 1,
    /// <summary>
    /// USB VCP interface.
    /// </summary>
    UsbVcp = 2,
    /// <summary>
    /// USB HID interface.
    /// </summary>
    UsbHid = 3,
    Usb = 4,
    Remote = 5
  }
}
