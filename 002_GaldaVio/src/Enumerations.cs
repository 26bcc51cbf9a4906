// Enumerations of the station data model (punches, cards, personal data) that the communication
// library and its callers (ConfigPlus, Reader, ReaderUI, plug-ins) use by name. Values that the
// station protocol defines (operating mode byte, day of week bits, beacon and radio bits, frame
// characters) keep the protocol's numbers; the other names get numbers of their own.
using System;

namespace GaldaVio
{
    /// <summary>
    /// Operating mode of a station as stored in the low five bits of the mode byte (system data
    /// offset 113, SIAC punch byte 10). Beacon modes are the plain mode plus 16.
    /// </summary>
    public enum OperatingMode
    {
        // The configuration program's names for these modes (its operating mode list, the
        // hardware configuration matrix, the special functions by code number, the card reading
        // check) stand beside them; each mode's own name stands where the runtime's search of the
        // sorted names lands, so that ToString gives it.
        NotSet = -1,
        None = Unknown,
        Unknown = 0,
        DataMode = DControl,
        DControl = 1,
        Special = DControl, Air = DControl, AirPlus = DControl, SiacSpecialFunction = DControl,
        Control = 2,
        NoCardNoControl_BC = Control,
        Start = 3,
        NoCardOneControl_BC = Start,
        Finish = 4,
        NoCardTwoControl_BC = Finish,
        NoCardRadio_BC = Readout,
        Readout = 5, SiAc = Readout,
        ClearAccess = 6,
        NoCardRadioThreeControl_BC = Clear,
        Clear = 7,
        NoCardNoControl_SC = Check,
        Check = 10,
        Reserved = Printout,
        Printout = 11,
        PrintStation = Printout,
        Reserved1 = StartWithTime,
        StartWithTime = 12,
        StartWithTimeTrigger = StartWithTime,
        FinishWithTime = 13,
        Reserved2 = FinishWithTime,
        FinishWithTimeTrigger = FinishWithTime,
        Reserved3 = BcDControl,
        BcDControl = 17,
        SiacTest = BcDControl, ReadoutPrimary = BcDControl, SrrModeC = BcDControl, SiacFunctions = BcDControl,
        DataMode_SC_1_3 = BcControl,
        BeaconModeHybridControl = BcControl,
        BcControl = 18,
        DataMode_SC_2 = BcStart,
        BeaconModeHybridStart = BcStart,
        BcStart = 19,
        DataMode_SC_3 = BcFinish,
        BcFinish = 20,
        BeaconModeHybridFinish = BcFinish,
        BcReadout = 21,
        BcClear = 23,
        BcCheck = 26,
        BcLineMasSta = 28,
        BcLineMasFin = 29,

        // Names of the configuration and reader programs without a mode byte of their own; the
        // beacon slave mode (code number 300) goes by five names.
        Reserved4 = BeaconModeHybridSlave, BeaconModeHybridSlave = 64, BeaconSlaveStationControl = BeaconModeHybridSlave,
        Beacon = BeaconModeHybridSlave, GolfSrr = BeaconModeHybridSlave,
        Automatic = 65, BC, BeaconControl, BeaconFinish, BeaconSlave, BeaconStart,
        EventmodeCardlog78, ExtendedMaster, ExtendedPermanent, ExtractionMode, FinishTimeTrigger,
        Gate, Master, PunchOnly, Reaction, Read, ReadOut, ReadOutPro, ReadoutLegacy,
        SR6, SRRDL, SiCard6Beac, SiDummy, SiacCheck, SiacMini, Slave, Sleep,
        SpmDataLogging, SpmReport, SrdOnly, StartTimeTrigger, TimeSettings, Undefined,
    }

    /// <summary>
    /// Card family, as Helper.GetCardTypeFromSiid derives it from the card number.
    /// </summary>
    public enum CardType
    {
        NotSet = 0,
        Card5 = 1,
        Card6 = 2,
        Card8 = 3,
        Card9 = 4,
        Card10 = 5,
        Card11 = 6,
        PCard = 7,
        TCard = 8,
        FCard = 9,
        ActiveCard = 10,
        ComCardUp = 11,
        ComCardPro = 12,
        ComCardAir = 13,
        Card_5R = 14,
        Card_5U = 15,

        // Names of the configuration and reader programs. SiMain, the card Config cards' Auto apply
        // prepares personal data for, stands for ActiveCard (SIAC), one of the cards that take every
        // field in one shared area; ActiveCard keeps its own name where the runtime's search of the
        // sorted names lands, so that ToString gives it.
        Auto = 32, BSMedia, BsfCard, ConfigCard, GaldavioCard11, PersonalCard, ReadCard, RemoteControl,
        SIAC, SiAC, SiCard11Or11C, SiMain = ActiveCard, SiTag = 44, SiacTechnology, pCard, pCard12, pCard_6, pCard_6p,
        pCard_8, pCard_9, page, tCard,
    }

    /// <summary>
    /// Day of week as the station stores it in bits 1..3 of a punch's flag byte: 0 is Sunday, 7
    /// means no day is given.
    /// </summary>
    public enum DayOfWeek : sbyte
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        NotSetOrInvalid = 7,
        Ignore = NotSetOrInvalid,
        Unknown = NotSetOrInvalid,
        None = NotSetOrInvalid,
    }

    /// <summary>
    /// Beacon flag of a station or SIAC punch (bit 5 of the mode byte).
    /// </summary>
    public enum BeaconTimingMode
    {
        NotSetOrDisabled = -1,
        Unknown = 0,
        Default = 1,
        SrBeaconPlus = 2,
        Off = 3,
        On = 4,

        // Names of the configuration and reader programs.
        AirPlus30 = 16, AirplusTiming, AutomaticFinishMode, BeaconPulses, BeaconWaveform, CpTiming,
        Enlarged, No, NormalMode, PunchingMode, TimingMode, Unknow, Yes,
    }

    /// <summary>
    /// SRR radio send mode of a station or SIAC punch (bits 6 and 7 of the mode byte).
    /// </summary>
    public enum AirPlusRadioMode
    {
        NotSetOrDisabled = 0,
        SrRadioSendLast = 1,
        SrRadioSendAll = 2,
        SrRadioSendAllNew = 3,

        // Names of the configuration and reader programs.
        All = 16, FastMode, JunctionBoxEnabled, Last, NormalMode, RadioEnabled, RadioNotUsed, SendAll,
        SendLast, SendUnsent, SuperSlowMode, Unsent,
    }

    /// <summary>
    /// Where a punch record came from.
    /// </summary>
    public enum StampSource
    {
        Readout = 0,
        Online = 1,
        Backup = 2,
        RadioReadout = 3,
        PunchingRadio = 4,

        // Names of the reader program.
        AFControl = 16, Control, Database, RadioControl, Simulation, Touch,
    }

    /// <summary>
    /// Character set of the personal data stored on a card (flags, as the callers combine them).
    /// </summary>
    [Flags]
    public enum SiCardCharacterSet
    {
        Default = 0,
        Unknown = 0x100,
        Western = 0x01,
        Cyrillic = 0x02,
        Latin9 = 0x04,
        ChineseSimplified = 0x08,
        ExtAscii = 0x10,
        Utf8 = 0x20,
    }

    /// <summary>
    /// A field of the personal data stored on a card.
    /// </summary>
    public enum PersonalDataField
    {
        FirstName, LastName, Sex, DateOfBirth, Club, Email, Phone, City, Street, ZipCode, Country,
        Class, StartNo, UniqueId,

        // Names of the configuration program.
        CountryCode, Dob, FamilyName, Gender, PhoneNumber, PostalCode, TelephoneNo,
    }

    /// <summary>
    /// Result of checking personal data against a card's field limits.
    /// </summary>
    public enum PersonalDataValidationResult
    {
        Valid = 0,
        Ok = Valid,
        CardTypeNotSupported, FieldsTooLong, FieldCityTooLong, FieldClubTooLong, FieldCountryTooLong,
        FieldDobTooLong, FieldEmailTooLong, FieldFirstNameTooLong, FieldLastNameTooLong,
        FieldPhoneTooLong, FieldSexTooLong, FieldStreetTooLong, FieldZipCodeTooLong,

        // Names of the configuration program; its name for the shared area's overflow stands last,
        // where the runtime's search leaves FieldsTooLong its own name for ToString.
        LimitCityExceeded, LimitClubExceeded, LimitCountryExceeded,
        LimitDateOfBirthExceeded, LimitEmailExceeded, LimitFirstNameExceeded, LimitLastNameExceeded,
        LimitSexExceeded, LimitStreetExceeded, LimitTelephoneExceeded, LimitZipCodeExceeded,
        ExceedPageOrCardCapacity = FieldsTooLong,
    }

    /// <summary>
    /// Control characters of the station frames.
    /// </summary>
    public enum DataCharacter : byte
    {
        STX = 0x02,
        ETX = 0x03,
        ACK = 0x06,
        DLE = 0x10,
        NAK = 0x15,
        IC3_WakeUp = 0xFF,
    }
}
