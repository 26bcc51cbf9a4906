namespace GaldaVio;

/// <summary>
///     Type of external target for delivery of data downloaded from SI cards.
/// </summary>
public enum ReaderDeviceType
{
    /// <summary>
    ///     None.
    /// </summary>
    None = 0,

    /// <summary>
    ///     GaldaVio device.
    /// </summary>
    SiDevice,

    /// <summary>
    ///     Device of UsbHID family.
    /// </summary>
    [System.Obsolete]
    UsbHid,

    /// <summary>
    ///     GaldaVio Network device.
    /// </summary>
    [System.Obsolete]
    Network,

    /// <summary>
    ///     Readout data are written to text file.
    /// </summary>
    Textfile,

    /// <summary>
    ///     Readout data are written to database.
    /// </summary>
    Database,

    /// <summary>
    ///     Readout data are passed to external plugin.
    /// </summary>
    Plugin,

    /// <summary>
    ///     Readout data are passed to SiLive SOAP service.
    /// </summary>
    SiLiveSoapService
}
