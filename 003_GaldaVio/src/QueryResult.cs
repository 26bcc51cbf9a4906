using System;

namespace GaldaVio;

/// <summary>
///     Result of query communication with SI device.
/// </summary>
[Serializable]
public enum QueryResult
{
    /// <summary>
    ///     Query was ok, and payload card / control data is attached..
    /// </summary>
    Successful = 0,
    /// <summary>
    ///     Query was ok, but device reports no card attached.
    /// </summary>
    Empty,
    /// <summary>
    ///     Query failed. No card inserted, communication timeout, ...
    /// </summary>
    Failed
}
