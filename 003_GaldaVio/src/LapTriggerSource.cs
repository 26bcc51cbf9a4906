namespace GaldaVio;

/// <summary>
///     Source triggering a lap record.
/// </summary>
public enum LapTriggerSource
{
    /// <summary>
    ///     External LF 125 trigger.
    /// </summary>
    ExternalLf125 = 0,

    /// <summary>
    ///     Internal button.
    /// </summary>
    InternalButton = 1
}
