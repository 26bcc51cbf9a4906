using System;

namespace GaldaVio;

/// <summary>
///     Type of database connection.
/// </summary>
[Serializable]
public enum DatabaseType
{
    /// <summary>
    ///     None.
    /// </summary>
    None = 0,

    /// <summary>
    ///     MySQL database.
    /// </summary>
    MySql,

    /// <summary>
    ///     MsSQL database.
    /// </summary>
    MsSql,

    /// <summary>
    ///     SQLite database.
    /// </summary>
    SqLite,

    /// <summary>
    ///     MS Access database.
    /// </summary>
    MsAccess
}
