using System;

namespace GaldaVio;

/// <summary>
///     Punch types for which the base date is ignored.
/// </summary>
[Serializable]
public enum PunchBaseDateIgnoreFlags
{
    /// <summary>
    ///     None.
    /// </summary>
    None = 0,

    /// <summary>
    ///     Clear punch.
    /// </summary>
    ClearPunch = 1,

    /// <summary>
    ///     Check punch.
    /// </summary>
    CheckPunch = 2,

    /// <summary>
    ///     Start punch.
    /// </summary>
    StartPunch = 4,

    /// <summary>
    ///     Finish punch.
    /// </summary>
    FinishPunch = 8
}
