using GaldaVio.Communication.UsbDevice;

namespace GaldaVio.Communication
{
  /// <summary>
  /// Definition of the instruction event handler.
  /// </summary>
  /// <param name="sender">Sender object.</param>
  /// <param name="e">Event arguments.</param>
  public delegate void InstructionEventHandler(object sender, InstructionEventArgs e);

  /// <summary>
  /// Definition of the SI card event handler.
  /// </summary>
  /// <param name="sender">Sender object.</param>
  /// <param name="e">Event arguments.</param>
  public delegate void SiCardEventHandler(object sender, SiCardEventArgs e);

  /// <summary>
  /// Definition of the galdavio data event handler.
  /// </summary>
  /// <param name="sender">Sender object.</param>
  /// <param name="e">Event arguments.</param>
  public delegate void DataReadCompletedEventHandler(object sender, GaldavioDataEventArgs e);

  /// <summary>
  /// Definition of the station configuration event handler.
  /// </summary>
  /// <param name="sender">Sender object.</param>
  /// <param name="e">Event arguments.</param>
  public delegate void StationConfigurationEventHandler(object sender, StationConfigurationEventArgs e);

  /// <summary>
  /// Definition of the device time event handler.
  /// </summary>
  /// <param name="sender">Sender object.</param>
  /// <param name="e">Event arguments.</param>
  public delegate void DeviceTimeEventHandler(object sender, DeviceTimeEventArgs e);

  /// <summary>
  /// Definition of the device change state event handler.
  /// </summary>
  /// <param name="sender">Sender object.</param>
  /// <param name="e">Event arguments.</param>
  public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangedEventArgs e);
  /// <summary>
  /// Serial data event handler.
  /// </summary>
  /// <param name="sender">Sender object.</param>
  /// <param name="e">Data event arguments.</param>
  public delegate void SerialDataEventHandler(object sender, byte deviceIndex, DataEventArgs e);
}
