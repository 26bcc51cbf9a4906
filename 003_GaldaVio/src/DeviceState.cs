namespace GaldaVio;

/// <summary>
///     State of a reader input or output device, as the Reader reports it in its state events
///     (the USB power states of GaldaVio.Communication.UsbDevice.DeviceState are mapped onto it).
/// </summary>
public enum DeviceState
{
    /// <summary>
    ///     Device is closed.
    /// </summary>
    Closed = 0,

    /// <summary>
    ///     Device is open and ready.
    /// </summary>
    Open,

    /// <summary>
    ///     Device connection is open, waiting for the device to report its state.
    /// </summary>
    OpenWaiting,

    /// <summary>
    ///     Device is busy transferring data.
    /// </summary>
    Transfering,

    /// <summary>
    ///     Device has been identified.
    /// </summary>
    Identified,

    /// <summary>
    ///     Device was not found.
    /// </summary>
    NotFound,

    /// <summary>
    ///     Device runs its boot loader.
    /// </summary>
    BootLoader
}
