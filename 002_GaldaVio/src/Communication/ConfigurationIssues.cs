using System;

namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines the type of configuration issue.
  /// </summary>
  [Serializable, Flags]
  public enum ConfigurationIssues
  {
    /// <summary>
    /// No configuration issue found.
    /// </summary>
    None = 0,
    /// <summary>
    /// Operating time is smaller than the minimum recommended operating time.
    /// </summary>
    SmallerOperatingTime = 1,
    /// <summary>
    /// Readout auto-send is disabled.
    /// </summary>
    AutosendRecommended = 2,
    /// <summary>
    /// Readout auto-send is enabled.
    /// </summary>
    AutosendNotRecommended = 4,
    /// <summary>
    /// Legacy mode is enabled.
    /// </summary>
    LegacymodeNotRecommended = 8,
    /// <summary>
    /// Printout baudrate is wrong.
    /// </summary>
    PrintoutWrongBaudrate = 16,
    /// <summary>
    /// Code number is not between 1 and 30.
    /// </summary>
    CodeNumberBetween1And30Recommended = 32,
    /// <summary>
    /// Code number is not between 31 and 255.
    /// </summary>
    CodeNumberBetween31And255Recommended = 64,
    /// <summary>
    /// The GSM user name is not the default one.
    /// </summary>
    GsmUserIsNotDefault = 128,
    /// <summary>
    /// The GSM password is not the default one.
    /// </summary>
    GsmPasswordIsNotDefault = 256,
    /// <summary>
    /// The GSM APN (Access point name) is not the default one.
    /// </summary>
    GsmApnIsNotDefault = 512,
    /// <summary>
    /// The GSM PIN is set.
    /// </summary>
    GsmPinIsNotDefault = 1024,
    /// <summary>
    /// The station is programmed as a BSF finish station.
    /// </summary>
    StationIsBcFinish = 2048,
    /// <summary>
    /// The station is not programmed as a clear station (C.N.1).
    /// </summary>
    ClearStationIsNotCn1 = 4096,
    BCFinishRecommended = 8192,
    CodeNumberRangeRecommended = 16384,
    CodeNumberRangeRequired = 32768,
    LegacyprotocolNotRecommended = 65536,
    WkPortActiveRecommended = 131072
  }
}
