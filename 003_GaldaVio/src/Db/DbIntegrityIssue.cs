using System;
using System.Linq;
using System.Text;
using GaldaVio.Db;

namespace GaldaVio.Db;

/// <summary>
///     Integrity issue diagnosis related to database and data structure consistency checks.
/// </summary>
public sealed class DbIntegrityIssue
{
    /// <summary>
    ///     Type of the detected failure.
    /// </summary>
    public FailureType FailureType { get; }
    /// <summary>
    ///     Context of the detected failure.
    /// </summary>
    public string ItemName { get; }
    /// <summary>
    ///     Expected database item, if data type compare fails.
    /// </summary>
    public string ExpectedValue { get; }
    /// <summary>
    ///     Item found in database, if data type compare fails.
    /// </summary>
    public string FoundValue { get; }

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    /// <param name="failureType">error type detected by consistency test</param>
    /// <param name="itemName">Context of the failure - string describing item name related to failure</param>
    public DbIntegrityIssue(FailureType failureType, string itemName)
    {
        // Used for issues that carry no values. The values are set to empty strings, not null, so
        // ToString can skip them.
        FailureType = failureType;
        ItemName = itemName;
        ExpectedValue = "";
        FoundValue = "";
    }

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    /// <param name="failureType">error type detected by consistency test</param>
    /// <param name="itemName">Context of the failure - string describing item name related to failure</param>
    /// <param name="expectedValue">type of item expected from the configuration</param>
    /// <param name="foundValue">type of the table item found in database</param>
    public DbIntegrityIssue(FailureType failureType, string itemName, string expectedValue, string foundValue)
    {
        FailureType = failureType;
        ItemName = itemName;
        ExpectedValue = expectedValue;
        FoundValue = foundValue;
    }

    /// <summary>
    ///     ToString overload, for debugging purposes.
    /// </summary>
    /// <returns>content of this object, as a human readable string</returns>
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        // The issue type and item name are always written first; the expected and found values are
        // added only for a WrongType issue.
        stringBuilder.AppendFormat("Issue of type {0}; Item name: [{1}]", FailureType, ItemName);
        switch (FailureType)
        {
            case FailureType.WrongType:
            {
                // Each value is added only when it is non-empty, so a WrongType issue built
                // without values prints only its type and item name.
                if (!string.IsNullOrEmpty(ExpectedValue))
                {
                    stringBuilder.AppendFormat(", Expected value: [{0}]", ExpectedValue);
                }
                if (!string.IsNullOrEmpty(FoundValue))
                {
                    stringBuilder.AppendFormat(", Found value: [{0}]", FoundValue);
                }

                break;
            }

            // A FailureType outside the listed cases, including None, returns the base ToString,
            // which is the type name, and drops the text built above.
            default:
                return base.ToString();
            // These types have no expected or found values, so the output stops after the item
            // name.
            case FailureType.MissingTable:
            case FailureType.MissingField:
            case FailureType.UnknownTable:
            case FailureType.UnknownField:
                break;
        }
        return stringBuilder.ToString();
    }
}
