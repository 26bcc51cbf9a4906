using System;
using System.Linq;
using GaldaVio.SiLiveSoapService;
using GaldaVio.Db;

namespace GaldaVio.Db;

/// <summary>
///     Container for database card download item.
/// </summary>
internal sealed class DbPendingCardItem
{
    /// <summary>
    ///     Card number.
    /// </summary>
    public string CardNumber;
    /// <summary>
    ///     Registry Id of downloaded card.
    /// </summary>
    public long IdCard;
    /// <summary>
    ///     Card control parameters.
    /// </summary>
    public DbCardParameters CardParameters;
    /// <summary>
    ///     Local time of last control channged on this card.
    /// </summary>
    public DateTime LastModified;
    /// <summary>
    ///     Receiption status for individual records within card.
    /// </summary>
    public bool[] ReceivedRecords;

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    public DbPendingCardItem()
    {
        // Starts from empty and minimum values. ReceivedRecords stays null until the record count
        // is known, and IsCardComplete treats that as not complete.
        CardNumber = string.Empty;
        IdCard = 0;
        CardParameters = new DbCardParameters();
        LastModified = DateTime.MinValue;
        ReceivedRecords = null;
    }

    /// <summary>
    ///     Copy constructor.
    /// </summary>
    /// <param name="item">Source object to be copied.</param>
    public DbPendingCardItem(DbPendingCardItem item)
        : this()
    {
        // This is a shallow copy. CardParameters and the ReceivedRecords array are shared with the
        // source, so marking a record received in one item marks it in the other.
        CardNumber = item.CardNumber;
        IdCard = item.IdCard;
        CardParameters = item.CardParameters;
        LastModified = item.LastModified;
        ReceivedRecords = item.ReceivedRecords;
    }

    /// <summary>
    ///     Check wether all card records were downloaded.
    /// </summary>
    public bool IsCardComplete
    {
        get
        {
            // A null or empty array means the record count is unknown, so the card is reported as
            // not complete. All() would return true on an empty array.
            if (ReceivedRecords == null || ReceivedRecords.Length == 0)
            {
                return false;
            }
            // The card is complete only when every slot in the array has been set to true.
            return ReceivedRecords.All(item => item == true);
        }
    }
}
