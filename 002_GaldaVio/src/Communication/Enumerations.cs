// Enumerations of the station communication (products, commands of the action queue, card read
// modes, backup memory layout) that Communication and its callers use by name. Product types are
// the two product bytes of the system data (offsets 11 and 12) as one number, and product families
// the low byte of it, as the stations report them.
using System;

namespace GaldaVio.Communication
{
    /// <summary>
    /// Product of a station: system data byte 11 in the high and byte 12 in the low part.
    /// </summary>
    public enum ProductType
    {
        NotSet = 0,
        SimSrr = 0x0021,
        GsmDn = 0x1B9D,
        Bs8SiMaster = 0x8188,
        Bsf8Ostarter = 0x8190,
        Bsf7 = 0x8197,
        Bsf8 = 0x8198,
        Bsf9 = 0x819E,
        Bs11LoopAntenna = 0x8D99,
        Galnera = 0x9072,
        GalneraDn = 0x90F1,
        Bsm7 = 0x9197,
        Bsm8 = 0x9198,
        Bsm9 = 0x919F,
        Bs7S = 0x9597,
        Bs11Large = 0x9D9A,
        Bs7P = 0xB197,
        Bs11Small = 0xCD9B,

        // Names of the configuration program.
        Air = 0x10000, AirPlusAutoControlStation, BC, BS11_Large, BS11_Loop, BS12, BS7, BS7_Sprint, BS8,
        BSF7, BSF8, BSF89, BSF8a, BSF8oStartStorage, BSF9a, BSF9a2, BSF_PS, BSM, BSM8, BSM9, BSM_Perf, BSS,
        BSS_M1, BSS_M1L, BSS_M2, BS_PS, BSmicro, BasicStationV2, BeaconControlUnit, ControlUnit,
        ControlUnitPlus, FUNKY, GalneRa, GalneRaRx, GalneRa_small, GolfUnit, GsmDn_Appliance, GsmDn_CT,
        GsmDongle, GsmUnit, MediumStationV2UsbHid, PC_SRR_Dongle, PointUnit, Reserved3, SIAC, SIAC45,
        SIAC46, SIM, SIMplus, SRR, SRR_Dongle, SerialInterfaceModem, SiGalneRa, SlimBCU, Unit, UplinkUnit,
        dConnect, dConnectv2, dConnectv3,
    }

    /// <summary>
    /// Commands of the action queue; each names what an ActionItem asks of the station.
    /// </summary>
    public enum Command
    {
        None = 0,
        GetMsMode,
        SetMsMode,
        GetSystemData,
        SetSystemData,
        GetBackupMemory,
        ClearBackupMemory,
        GetTime,
        SetTime,
        SetBaud,
        SwitchOff,
        Reset,
        GetSiCardData,
        WriteSiCardData,
        BeepIfCardReady,
        GetMassStartTime,
        ClearMassStartTime,
        GetPrintData,
        SetPrintData,
        Boot,
    }

    /// <summary>
    /// Memory chip family of a card, which decides the block layout of its data.
    /// </summary>
    public enum ChipType
    {
        NotSet = 0,
        Series5,
        Series6,
        SiHtag,
        Siac,
    }

    /// <summary>
    /// Identifier bytes that mark the first blocks of a card in the backup memory: the byte
    /// value repeated four times (Siac3 is the text "siac").
    /// </summary>
    public enum BlockIdentifier : byte
    {
        NotSet = 0x00,
        CardX = 0xEA,
        Siac1 = 0xEB,
        Siac2 = 0xEC,
        Card6 = 0xED,
        Siac3 = 0x73,
    }

    /// <summary>
    /// How a card put into the station is read (flags, as the callers combine them).
    /// </summary>
    [Flags]
    public enum CardsReadMode
    {
        Off = 0,
        ReadCards = 0x0001,
        DetectOnly = 0x0002,
        NoReadoutMode = 0x0004,
        CardReadBlocksMode = 0x0008,
        ConfigCardsAutoRead = 0x0010,

        // Names of the configuration and reader programs.
        Full = 0x0020,
        CardDetect = 0x0040,
        Continuous = 0x0080,
        Never = 0x0100,
        OnlyBasicCardData = 0x0200,
        OnlyFullCardBackup = 0x0400,
        QuitSleepModeWhenCardInSlot = 0x0800,
        ReadCard = 0x1000,
        ReadFirstPage = 0x2000,
        ReadOutput = 0x4000,
    }

    /// <summary>
    /// Health of a station's or card's battery.
    /// </summary>
    public enum BatteryHealthStatus
    {
        NotSet = 0,
        Ok,
        Medium,
        Low,
        Critical,

        // Names of the configuration program.
        CriticalBeforeBatteryLevel, CriticalLowBatteryLevel, Empty, High, RemainingCapacity_10_percent_needs_changing,
        RemainingCapacity_33_percent_OK, RemainingCapacity_5_percent_critical, Warning, WarningLowBatteryLevel,
    }

    /// <summary>
    /// Special function of a SIAC station: the code number that selects it.
    /// </summary>
    public enum AirPlusSpecialMode
    {
        NotSetOrDisabled = 0,
        AirPlusServerBackup = 123,
        AirPlusFullMemoryBackup = 124,
        AirPlusClearAirPlusServer = 125,
        AirPlusStopFullBackup = 127,

        // Names of the configuration program.
        SiacTest = 0x1000, DisableSrrRadio, EnableSrrRadioAll, EnableSrrRadioLast, EnableSrrRadioUnsent,
        SiacSrrRxMode1, SrrFullMemoryBackup,
    }

    /// <summary>
    /// Why a firmware boot stopped.
    /// </summary>
    public enum BootProgressResult
    {
        Ok = 0,
        FirmwareBootFailed, FirmwareBootNotSupported, FirmwareDeviceNotSupported, FirmwareUpdateDirectoryNotFound,
        ImageFileFileNameInvalid, ImageFileFileReadFailed, ImageFileInvalid, ImageFileNotFound, KeyFileFileReadFailed,
        KeyFileInvalid, KeyFileNotFound,
    }

    /// <summary>
    /// Baud rates the stations talk at.
    /// </summary>
    public static class DeviceBaudrate
    {
        public const int HighSpeed = 38400;
        public const int LowSpeed = 4800;
    }
}
