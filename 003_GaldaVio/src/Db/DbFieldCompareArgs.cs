using GaldaVio;

namespace GaldaVio.Db;

/// <summary>
///     Containter of expected and found values of a single database record field.
/// </summary>
internal struct DbFieldCompareArgs
{
    /// <summary>
    ///     Database field name expected from configuration.
    /// </summary>
    public string FieldNameExpected;

    /// <summary>
    ///     Database field name found within database.
    /// </summary>
    public string FieldNameFound;

    /// <summary>
    ///     Database field type (SQL type) expected from configuration.
    /// </summary>
    public string DataTypeExpected;

    /// <summary>
    ///     Field type found withing database.
    /// </summary>
    public string DataTypeFound;

    /// <summary>
    ///     Required nullability expected from field configuration.
    /// </summary>
    public string NullableExpected;

    /// <summary>
    ///     Field nullability found within database.
    /// </summary>
    public string NullableFound;

    /// <summary>
    ///     Result of entire field compare operation.
    /// </summary>
    public bool FieldOk;
}
