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
        // The configuration program's names for these products (its device panels, product
        // pictures, device protocol headers and hardware configuration matrix switch on them)
        // stand beside them; each product's own name stands where the runtime's search of the
        // sorted names lands, so that ToString gives it.
        NotSet = 0,
        SRR = SimSrr, PC_SRR_Dongle = SimSrr, SimSrr = 0x0021, SRR_Dongle = SimSrr, SerialInterfaceModem = SimSrr,
        GsmDongle = GsmDn, BS12 = GsmDn, GsmDn = 0x1B9D, Reserved3 = GsmDn,
        BasicStationV2 = Bs8SiMaster, BSS = Bs8SiMaster, dConnectv3 = Bs8SiMaster, Bs8SiMaster = 0x8188,
        MediumStationV2UsbHid = Bsf8Ostarter, Bsf8Ostarter = 0x8190, BSF8oStartStorage = Bsf8Ostarter, BSF9a = Bsf8Ostarter,
        Bsf7 = 0x8197, ControlUnit = Bsf7, BSF7 = Bsf7, BSF8 = Bsf7,
        PointUnit = Bsf8, Bsf8 = 0x8198,
        UplinkUnit = Bsf9, BSF89 = Bsf9, BSF_PS = Bsf9, BSF9a2 = Bsf9, Bsf9 = 0x819E,
        SIM = Bs11LoopAntenna, Bs11LoopAntenna = 0x8D99, BSS_M1L = Bs11LoopAntenna, BC = Bs11LoopAntenna,
        Galnera = 0x9072, GalneRa = Galnera, SiGalneRa = Galnera,
        GsmUnit = GalneraDn, GalneRa_small = GalneraDn, GalneraDn = 0x90F1, GalneRaRx = GalneraDn,
        BeaconControlUnit = Bsm7, BSmicro = Bsm7, Bsm7 = 0x9197, BS7 = Bsm7, FUNKY = Bsm7,
        AirPlusAutoControlStation = Bsm8, BSM8 = Bsm8, Bsm8 = 0x9198, BS8 = Bsm8, BSF8a = Bsm8,
        ControlUnitPlus = Bsm9, BSM9 = Bsm9, Bsm9 = 0x919F, BS_PS = Bsm9,
        SlimBCU = Bs7S, BSM = Bs7S, dConnect = Bs7S, Bs7S = 0x9597,
        SIMplus = Bs11Large, Bs11Large = 0x9D9A, BSS_M1 = Bs11Large, BS11_Loop = Bs11Large,
        Bs7P = 0xB197, Air = Bs7P, BSM_Perf = Bs7P, BS7_Sprint = Bs7P, dConnectv2 = Bs7P,
        Bs11Small = 0xCD9B, GolfUnit = Bs11Small, BSS_M2 = Bs11Small, BS11_Large = Bs11Small,

        // Names of the configuration program without a product number of their own.
        GsmDn_Appliance = 0x10000, GsmDn_CT, SIAC, SIAC45, SIAC46, Unit,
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
