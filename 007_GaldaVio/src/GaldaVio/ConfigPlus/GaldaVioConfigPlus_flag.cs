/*
 * Declares the enumerations for export formats, device actions, protocol events, card view modes,
 * post-export behaviour, USB driver state and a combinable message-box mask. The first four start
 * with NotSet, so a zero value means unset.
 */
using System;

namespace GaldaVio.ConfigPlus
{
    public enum ExportFormat
    { 
        NotSet,
        MsExcel,
        Csv,
        RawSysMem,
        RawBackupMem,
        RawCardMem,
        CpSettings,
        CmpSettings,
        DmpSettings
    }

    public enum Action
    {
        NotSet,
        NewDeviceBattery,
        NewSiacBattery,
        ReadCards,
        ViewPunch,
        FirmwareUpdate,
        StartBootFirmware,
        ConfigCards,
        ChangeBaudrate,
        Clock
    }

    public enum ProtocolAction
    {
        NotSet,
        ConfigRead,
        ConfigReadAsDefault,
        ConfigWritten,
        ConfigWrittenAsDefault,
        BatteryService,
        GetDeviceTime,
        SetDeviceTime,
        FirmwareBootOk,
        FirmwareBootError
    }

    enum ReadCardViewMode
    {
        NotSet,
        ReadCard,
        ShowCardBackup,
        ConfigCard,
        NewSiacBattery
    }

    [Serializable]
    public enum ExportAfterAction
    {
        None,       // do nothing
        OpenFile,   // if a file was written, open that file with the configured app
        OpenPath,   // if a file was written, open the containing directory
        AskWhatToDo // tell the user that the file was written
    }

    /// <summary>
    /// UpToDate is explicitly 0, so a default-initialized status reads as up to date; Outdated is 1
    /// and NotInstalled 2.
    /// </summary>
    enum UsbDriverStatus
    {
        UpToDate = 0,
        Outdated,
        NotInstalled
    }

    [Serializable()]
    [Flags]
    public enum MessageBoxMask
    {
        /// <summary>
        /// HasFlag(None) is true for any value, so test None by equality.
        /// </summary>
        None = 0,
        SmallerOperatingTime = 1,
        AutosendRecommended = 2,
        AutosendNotRecommended = 4,
        LegacymodeNotRecommended = 8,
        PrintoutWrongBaudrate = 16,
        CodeNumberRangeRecommended = 32,
        CodeNumberBetween31And255Recommended = 64,
        GsmUserIsNotDefault = 128,
        GsmPasswordIsNotDefault = 256,
        GsmApnIsNotDefault = 512,
        GsmPinIsNotDefault = 1024,
        StationIsBcFinish = 2048,
        SetDefaultOpTimeQuestion = 4096,
        WriteMainStationQuestion = 8192,
        BootFirmwareStartHint = 16384,
        /// <summary>
        /// The highest bit in use; all members set gives 65535.
        /// </summary>
        ClearStationIsNotCn1 = 32768
    }
}
