using System;
using System.Linq;
using GaldaVio;

namespace GaldaVio;
/// <summary>
///     Database integritry failures detected by the data consistency check.
/// </summary>
[Serializable]
public enum FailureType
{
    /// <summary>
    ///     No integrity issue detected.
    /// </summary>
    None = 0,

    /// <summary>
    ///     Missing database table required by configuration.
    /// </summary>
    MissingTable,

    /// <summary>
    ///     Missing field in any of required tables from configuration.
    /// </summary>
    MissingField,

    /// <summary>
    ///     Field was found, but its type is mismatching from configuaration.
    /// </summary>
    WrongType,

    /// <summary>
    ///     Unknown table detected within database.
    /// </summary>
    UnknownTable,

    /// <summary>
    ///     Unknown field detected within database.
    /// </summary>
    UnknownField
}
