using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    public enum StartMatrixDetailLevel
    {
        FullDetails,
        ClassAndClub,
        Club,
        X
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum ColourStandardsExport
    {
        None,
        SingleStandard,
        SeparateMensAndWomensStandards
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum Gender
    {
        Male,
        Female,
        Nonbinary,
        NONE
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum EntryAge
    {
        Minimum,
        Average,
        Maximum
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    public enum PositionType
    {
        CourseClassPosition,
        PositionWithinSelection
    }

    // Note that .Gender and .DateOfBirth can be null!

    public interface ISeriesResultCalculatorClass : INamedItem
    {
        int? NumEventsToCount { get; }
        SeriesResultCalculatorConfig.SeriesResultCalculatorScoreMethod SeriesResultCalculatorScoreMethod { get; }
        SeriesResultCalculatorConfig.SeriesResultCalculatorClassEvent[] SeriesResultCalculatorClassEvent { get; }
        SeriesResultCalculatorConfig.SeriesResultCalculatorEventGrouping[] SeriesResultCalculatorEventGrouping { get; }
    }

    public interface ICardArchive
    {
        string Country { get; }
        Date? DateOfBirth { get; }
        ForenameSurname ForenameSurname { get; }
        Gender? Gender { get; }
        string GetCategory(Date eventDate, CategoryType categoryType);
        string GetClub(MembershipTypeConfig.MembershipTypeConfig[] membershipTypes, ClubTypeConfig.ClubTypeConfig clubType);
        string GetMembershipNumber(MembershipTypeConfig.MembershipTypeConfig membershipType);
    }

    public interface ICourseClass : ISortIndex
    {
        GaldaVio.Data.Database Database { get; }
        Course CourseDetails { get; }
        EntryEvent[] GetEntries(Dictionary<Guid, StoredResultCacheItem> storedResultCache = null);
        bool MatchesEntry(EntryEvent entry);
        string[] GetCategories();
        ColourCalcHelper.CourseClassType? ColourCourseClassTypeOverride { get; }
        Event Event { get; }
        Guid ID { get; }
    }

    public interface IEntryEventForCalculatedResult
    {
        bool DisqManual { get; }
        bool AllReturnedOrLostBroken { get; }
        GaldaVio.SiTimingBase.ManualValue.IManualValue GetManualValue(string name);
        PunchCompetitor[] PunchCompetitors { get; }
        PunchCombinationResult GetCombinedPunches();
    }

    public interface IEventForEventsList
    {
        GaldaVio.Constants.Date Date { get; }
        int EntryCountForEventsList { get; }
        bool FinalForResults { get; }
        Guid ID { get; }
        string SeriesName { get; }
        bool ClosedOnline { get; }
    }

    public interface ICombinedEventForEventsList
    {
        IEventForEventsList[] EventsForEventsList { get; }
        System.Nullable<ReplicationMode> ReplicationMode { get;  }
        bool IsSingleEvent { get; }
        Guid ID { get; }
        string Name { get; }
        System.Nullable<int> HtmlGenerationFrequency { get; }
    }

    public enum HtmlSkinTextType
    {
        Links,
        CSS,
        LinksCombinedEvent,
        CSSCombinedEvent
    }

    public enum CalcLegPositions
    {
        No,
        LegPositions,
        LegPositionsAndTimeLoss
    };
}
