namespace GaldaVio;

/// <summary>
///     Operating mode of a lap station.
/// </summary>
public enum LapOperatingMode
{
    /// <summary>
    ///     Unknown mode.
    /// </summary>
    Unknown = 0,

    /// <summary>
    ///     Lap mode.
    /// </summary>
    Lap = 2,

    /// <summary>
    ///     Start mode.
    /// </summary>
    Start = 3,

    /// <summary>
    ///     Finish mode.
    /// </summary>
    Finish = 4
}
