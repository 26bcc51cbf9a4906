using System;
using System.Xml.Serialization;

namespace GaldaVio;

/// <summary>
///     Result of SiLive web service operation.
/// </summary>
[Serializable]
public enum SiLiveSoapServiceError
{
    /// <summary>
    ///     Unknown error condition has occured.
    /// </summary>
    ErrorUnknown = -1,
    /// <summary>
    ///     Success. No error detected.
    /// </summary>
    ErrorSuccess = 0,
    /// <summary>
    ///     Invalid application parameters supplied.
    /// </summary>
    ErrorInvalidSettings = 1,
    /// <summary>
    ///     Invalid mandatory parameters supplied.
    /// </summary>
    ErrorInvalidParameter = 2,
    /// <summary>
    ///     Invalid filter supplied.
    /// </summary>
    ErrorInvalidFilters = 3,
    /// <summary>
    ///     Event identification does not exist.
    /// </summary>
    ErrorInvalidEventId = 4,
    /// <summary>
    ///     Web service returned empty reply - this should never happen practically.
    /// </summary>
    ErrorEmptyReply = 5,
    /// <summary>
    ///     Record offset is out of range.
    /// </summary>
    ErrorOffsetOutOfRange = 6,
    /// <summary>
    ///     Invalid number of records in reply message.
    /// </summary>
    ErrorInvalidReturnValue = 7,
    /// <summary>
    ///     Requested number of records is out of range.
    /// </summary>
    ErrorCountOutOfRange = 8,
    /// <summary>
    ///     User login has invalid (incompatible) privileges level.
    /// </summary>
    ErrorNotEnoughRights = 10,
    /// <summary>
    ///     Invalid card identification.
    /// </summary>
    ErrorInvalidCardId = 14,
    /// <summary>
    ///     Invalid specification of station identification.
    /// </summary>
    ErrorInvalidControlCode = 15,
    /// <summary>
    ///     Unknown stamp type.
    /// </summary>
    ErrorInvalidStampType = 16,
    /// <summary>
    ///     Invalid date and time of card readout.
    /// </summary>
    ErrorInvalidReadoutDateTime = 17,
    /// <summary>
    ///     Invalid date and time of punch.
    /// </summary>
    ErrorInvalidPunchDateTime = 18,
    /// <summary>
    ///     Duplicate punch record detected. This is reported always by service, 
    ///     for any duplicate record. Any data send to database after the first punch
    ///     will be discarded.
    /// </summary>
    ErrorDuplicatePunch = 19
};
