using System;

namespace GaldaVio;

/// <summary>
///     Definition of supported output file format.
/// </summary>
[Serializable]
public enum ListFormat
{
    /// <summary>
    ///     Default GaldaVio format.
    /// </summary>
    SiReader = 0,

    /// <summary>
    ///     GaldaVio Config+ readout format.
    /// </summary>
    SiConfigReadout,

    /// <summary>
    ///     GaldaVio Config+ control format.
    /// </summary>
    SiConfigControl,

    /// <summary>
    ///     Database compatible format.
    /// </summary>
    SiTiming,

    /// <summary>
    ///     Receive format.
    /// </summary>
    SiReceive
}
