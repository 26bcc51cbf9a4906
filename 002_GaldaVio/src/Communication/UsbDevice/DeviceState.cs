namespace GaldaVio.Communication.UsbDevice
{
  /// <summary>
  /// Defines a device state.
  /// </summary>
  public enum DeviceState
  {
    /// <summary>The device is connected.</summary>
    D0Online = 0,
    /// <summary />
    D1Suspended,
    /// <summary />
    D2Sleeping,
    /// <summary />
    D3PwredDwn,
    /// <summary>The device is disconnected.</summary>
    D4Disconnected,
    /// <summary />
    D5Busy
  }
}
