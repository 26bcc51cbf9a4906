using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase
{
    public enum UseNonDownloadData
    {
        No,
        Yes,
        UntilDownload
    }

    public enum StartTimePreference
    {
        Early,
        Middle,
        Late,
        Any,
        VeryEarly,
        VeryLate,
        Punching,
        Manual
    }

    public enum EntriesImportMode
    {
        DeleteExistingThenAddAll,
        AddAll,
        UpdateExistingAndAddMissing,
        UpdateExistingOnly,
        AddMissingOnly
    }

    public enum ResultsInclude
    {
        ThosePresentAtAnyCourseControl,
        ThoseWithAnyData,
        AllEntries
    }

    public enum FastestLapsType
    {
        All = 0,
        OnePerCompetitor = 1
    }

    public enum OnlineResultsDetailSplitTimesResults
    {
        None,
        Hide,
        Show
    }
    public enum OnlineResultsDetailSplitTimesEntry
    {
        None,
        Show,
        ShowWithPositions
    }
    public enum OnlineResultsDetailOverall
    {
        Interim,
        Final
    }

    public enum StageTimeKeyType
    {
        Sector,
        Run,
        BestSector,
        BestRunSector,
        BestRun,
        Total,
        Cumulative
    }
    public enum TimeFormatType
    {
        Display,
        Calculation
    }

    public enum NonCompetitiveEventSortOrder
    {
        Name,
        BibNumber
    }

    [Flags]
    public enum SplitsPrintOptions
    {
        None = 0,
        AutomaticOnDownload = 1,
        CardModePictures = 2,
        IncludeAverageSpeed = 8,
        SuppressSplitTimes = 16,
        PrintLogo = 32,
        IncludePosition_false_true_false_false = 64,
        IncludePosition_true_false_false_false = 128,
        IncludePosition_true_true_false_false = 256,
        IncludePosition_false_false_false_false = 512,
        IncludePosition_false_true_true_false = 1024,
        IncludePosition_true_false_true_false = 2048,
        IncludePosition_true_true_true_false = 4096,
        IncludePosition_false_false_true_false = 8192,
        CombinedEventResult = 16384,
        PrintCertificate = 32768,
        IncludePosition_false_true_false_true = 65536,
        IncludePosition_true_false_false_true = 131072,
        IncludePosition_true_true_false_true = 262144,
        IncludePosition_false_false_false_true = 524288,
        IncludePosition_false_true_true_true = 1048576,
        IncludePosition_true_false_true_true = 2097152,
        IncludePosition_true_true_true_true = 4194304,
        IncludePosition_false_false_true_true = 8388608
    }

    public enum ResultLevel
    {
        NoData,
        Data,
        Result,
        Returned,
        Unclassified
    }

    public enum ResultMethod
    {
        Time,
        Points,
        Laps,
        LiveEventMonitor,
        TimeCheckpointPointsFromTime
    }

    public enum NumberDownloads
    {
        Zero,
        One,
        Multiple
    }

    public enum TimePrecedence
    {
        External = -2,
        Manual = -1,
        Punching = 0,
        Allocated = 1,
        Mass = 2,
        Sprinter = 3,
        RelayMass = 4,
        MiniMass = 5,
        PriorLegFinish = 6,
        BeaconMiniMassStart = 8,
        ClassMass = 9
    }

    public enum ReplicationMode
    {
        PunchesAndDownloads=1,
        AllTwoWay

    }

    [Flags]
    public enum CategoryResultsType
    {
        Strict,
        AgePlus = 1,
        AgeOpenAndStrict = 2,
        GenderOpenPlusStrict = 4
    }

    public enum CardMatchMode
    {
        None = 0,
        Archive = 1,
        EntryThenArchive = 2
    }

    public enum ControlMasterRdoStatus
    {
        None,
        NoStop,
        Stop
    }

    [Flags]
    public enum ControlType
    {
        None = 0,
        Optional = 1,
        FreeOrder = 2,
        TimePenalty = 4,
        TimeBonus = 8,
        Transition = 16,
        Lap = 32,
        Possible = 64,
        Segment = 128,
        Rejoin = 256
    }

    public enum CardArchiveStatus
    {
        NoCard,
        Owned,
        Hire,
        LostOwned,
        LostHire
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum RequiredField
    {
        BlankOK,
        ShouldHave
    }
}

namespace GaldaVio.SiTimingBase.CertificateLayout
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum CertificateItemPositionType
    {
        Simple,
        Smart,
        ShortText,
        FullText
    }
}

namespace GaldaVio.SiTimingBase.CombinedEventStartCalculatorConfig
{
    public interface IChasingStartBaseOrStartTime
    {
        TimeSpan Time { get; }
    }

    [Serializable]
    [XmlType(IncludeInSchema = false)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum ItemChoiceType
    {
        IntervalTime,
        MassStart,
        PunchStart,
        UseExistingAllocation
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum Order
    {
        LeaderFirst,
        LeaderLast
    }
}

namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum AirTravelControlType
    {
        Passenger,
        Carrier,
        Destination,
        Upgrade
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum BoggleMultiplierType
    {
        DoubleWord,
        TripleWord,
        DoubleLetter,
        TripleLetter
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum BonusPenaltyMode
    {
        Neither,
        OneColumn,
        Both
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum BonusPenaltyRangeApplication
    {
        Once,
        PerPointFromUpward,
        PerPointToDownward
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum BrainCellControlType
    {
        QuestionPoint,
        Incorrect,
        Correct,
        TimeUp
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum ChessControlType
    {
        Survived,
        Win,
        Draw
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum CommodityCollectionRevisitType
    {
        NotAllowed,
        AllowedAfterDelivery,
        Allowed
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum Connect4LineType
    {
        Diagonal,
        Horizontal,
        Vertical
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum Connect4Mode
    {
        Basic,
        Expert
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum ConsultancyChallengeLevel
    {
        Analyst,
        JuniorConsultant,
        SeniorConsultant,
        Partner
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum ControlNumberHint
    {
        PreStart,
        Start,
        Control,
        Finish,
        PostFinish
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum EstimateRaceControlType
    {
        Start,
        Transition,
        Finish
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [Flags]
    public enum ExportTypes
    {
        Print = 1,
        Html = 2,
        Scoreboard = 4
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum RalriTroControlsShut
    {
        None,
        Close,
        Max
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        NumberNotPunched,
        NumberPunched
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum LapControlType
    {
        Start,
        Course,
        Finish
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum LapStartType
    {
        None,
        FirstLapOnly,
        EveryLap
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum ManualValueValidation
    {
        Time,
        Decimal,
        String,
        Integer,
        Boolean
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum MinecraftMaterial
    {
        Timber,
        Iron,
        Leather,
        Reed,
        Mud,
        Stone,
        Wool,
        Diamond,
        Stick,
        Plank,
        Brick
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum MinecraftObjectType
    {
        Weapon,
        Armour,
        Shelter
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum PlayingCardRank
    {
        A,
        [XmlEnum("2")]
        Item2,
        [XmlEnum("3")]
        Item3,
        [XmlEnum("4")]
        Item4,
        [XmlEnum("5")]
        Item5,
        [XmlEnum("6")]
        Item6,
        [XmlEnum("7")]
        Item7,
        [XmlEnum("8")]
        Item8,
        [XmlEnum("9")]
        Item9,
        T,
        J,
        Q,
        K
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum PlayingCardSuit
    {
        Club,
        Diamond,
        Heart,
        Spade
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum PointsEstimateAction
    {
        NoChange,
        AddDifference,
        SubtractDifference,
        EstimateBecomesActual
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum PokerHandType
    {
        HighCard,
        OnePair,
        TwoPairs,
        ThreeOfAKind,
        Straight,
        Flush,
        FullHouse,
        FourOfAKind,
        StraightFlush,
        RoyalFlush
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum PrePointRequiredClearType
    {
        Never,
        Always,
        IfValid
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum RevisitType
    {
        NotAllowedInvalid,
        NotAllowedValid,
        Allowed
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum SequenceBandTimeType
    {
        TimeAtStartSequence,
        TimeAtEndSequence,
        TimeTakenForSequence,
        DifferenceFromEstimate,
        SinceSequencesStartControl
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum SequenceType
    {
        PerTeam,
        PerCard,
        PerCardEvenDistribution
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum SnookerColour
    {
        White,
        Red,
        Yellow,
        Green,
        Brown,
        Blue,
        Pink,
        Black
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum TeamCompositionChangeMode
    {
        Assign,
        AssignIfNotAssigned,
        Unassign
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    [Flags]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum TimeLimitFinishControlNotStartOrFinishPenaltyAppliesTo
    {
        FinishedNotStarted = 1,
        StartedNotFinished = 2,
        NotStartedOrFinished = 4
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum TimeLimitNotFinishType
    {
        None,
        CloseTime,
        FinishTime,
        Infinite,
        SpecifiedTimeTaken
    }

    [Serializable]
    [Flags]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum TimeSummaryMode
    {
        FinishTime = 1,
        BonusTime = 2,
        PenaltyTime = 4,
        ResultTime = 8
    }
}

namespace GaldaVio.SiTimingBase.CourseConfig
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum PointsDrawResolution
    {
        Time,
        None
    }

}

namespace GaldaVio.SiTimingBase.CourseControlConfig
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum TimePrecedencePriority
    {
        Never,
        WhenEarlier,
        WhenLater
    }
}

namespace GaldaVio.SiTimingBase.CustomFieldsConfig
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [Flags]
    public enum Visibility
    {
        Results = 1,
        Splits = 2
    }
}

namespace GaldaVio.SiTimingBase.DisqReasonConfig
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum StandardCode
    {
        DidNotFinish,
        DidNotStart,
        ManualDisqualify,
        TimedOut
    }
}

namespace GaldaVio.SiTimingBase.HTMLExportConfig
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum HTMLExportSplits
    {
        None,
        Splits,
        SplitsAndTimeLoss
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum HTMLExportStageTimes
    {
        None,
        StageTimes,
        StageTimesAndSectors
    }
}

namespace GaldaVio.SiTimingBase.HandicapTypeConfig
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum HandicapFactorType
    {
        Factor,
        Flat
    }
}

namespace GaldaVio.SiTimingBase.IOF
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true, Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum ClassSex
    {
        B,
        F,
        M
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true, Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum ContactType
    {
        PhoneNumber,
        MobilePhoneNumber,
        FaxNumber,
        EmailAddress,
        WebAddress,
        Other
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true, Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum ClassResultListMode
    {
        Default,
        Unordered,
        UnorderedNoTimes
    }

    // zit toevallig namespacedubbel in IOF gespecificeerd vandaar...
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum ControlType
    {
        Control,
        Start,
        Finish,
        CrossingPoint,
        EndOfMarkedRoute
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true, Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum CourseControlSpecialInstruction
    {
        None,
        TapedRoute,
        FunnelTapedRoute,
        MandatoryCrossingPoint,
        MandatoryOutOfBoundsAreaPassage
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum EventClassStatus
    {
        Normal,
        Divided,
        Joined,
        Invalidated,
        InvalidatedNoFee
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum EventClassification
    {
        International,
        National,
        Regional,
        Local,
        Club
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum EventForm
    {
        Individual,
        Team,
        Relay
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum EventStatus
    {
        Planned,
        Applied,
        Proposed,
        Sanctioned,
        Canceled,
        Rescheduled
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true, Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum EventURLType
    {
        Website,
        StartList,
        ResultList,
        Other
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true, Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum FeeType
    {
        Normal,
        Late
    }

    public interface IRaceResult
    {
        DateTime? FinishTime { get; set; }
        double? Time { get; set; }
        SplitTime[] SplitTime { get; set; }
        DateTime? StartTime { get; set; }
    }


    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true, Namespace = "http://www.orienteering.org/datastandard/3.0")]
    public enum MapPositionUnit
    {
        px,
        mm
    }

}
