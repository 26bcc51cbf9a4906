/*
 * Builds new timing events from a chosen template: an event type, allowed card types, option flags
 * and a few extra values decide how a combined event and its events are configured. The enums and
 * label helpers feed a setup screen, with OptionApplicable, CardTypesAllowedChoices and
 * CountriesAllowed saying which choices fit each event type. CreateCombinedEvent configures and
 * saves a CombinedEvent inside one database transaction and then calls CreateEventInternal once
 * per EventDetails, while CreateEventInCombinedEvent adds a single event to an existing combined
 * event the same way. CreateEventInternal sets punch, results, card and download settings, saves
 * the event, creates default control masters and, when BMBO course details are given, a points
 * course with classes. Notes for the user collect in a message list that reaches the after-create
 * callback.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.CategoryTypeConfig;
using GaldaVio.SiTimingBase.CourseConfig;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.SiTimingBase.NameStyleConfig;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Holds only static members and nested types; every method works from its arguments, and the
    /// only shared state is the two read-only start times below.
    /// </summary>
    public static class EventTemplateHelper
    {
        /// <summary>
        /// Earliest punch used when TypeCard5 is among the allowed card types and the EveningEvent
        /// option is off: six hours after midnight.
        /// </summary>
        private static readonly TimeSpan DayEventStart = TimeSpan.FromHours(6);
        /// <summary>
        /// Earliest punch for evening events when TypeCard5 is allowed; the same value is printed
        /// into the EveningEvent label, so changing it changes both.
        /// </summary>
        private static readonly TimeSpan EveningEventStart = TimeSpan.FromHours(16);

        /// <summary>
        /// Template families offered to the user; each value picks its own branch in the option,
        /// card, club, category, competitor-count and punch-window switches below, and several fall
        /// to the default branches.
        /// </summary>
        public enum EventType
        {
            Minimum
            , Orienteering
            , BMBO
            , SchoolsOrienteering
            , Cyclosportive
            , GravityEnduro
            , LappedEnduro
            , Running
            , MountainMarathon
            , AdventureRace
            , CharityChallenge
            , CorporateChallenge
            , Miscellaneous
        }

        /// <summary>
        /// Which card kinds a new event accepts; CreateEventInternal turns the choice into CardType
        /// flags by testing every CardType value.
        /// </summary>
        public enum CardTypesAllowed
        {
            All
            , AllExceptCard5
            , SiacOnly
        }

        /// <summary>
        /// Bit flags so a template can carry several options at once; each value is a distinct
        /// power of two, and tests use (options &amp; flag) &gt; 0.
        /// </summary>
        [Flags]
        public enum Options
        {
            HandicapResults = 1
            , EveningEvent = 2
            , Commentary = 4
            , LiveData = 8
            , MultipleDownloads = 16
            , MapRun = 32
            , Pairs = 64
            , PrintoutStation = 128
        }

        /// <summary>
        /// Sub-type read only when the event type is BMBO or when BMBO course details are supplied;
        /// it picks punch windows, competitor counts, category config, time format and finish
        /// penalties.
        /// </summary>
        public enum BMBOEventType
        {
            MTBO
            , MBOScore
            , BikeO
        }

        /// <summary>
        /// Number of numbered controls placed on the generated points course between the start and
        /// finish controls, giving 38 controls in all.
        /// </summary>
        public const int BmboMaxControls = 36;

        /// <summary>
        /// Builds the display label from the enum name; the Minimum entry alone gets an explanatory
        /// suffix.
        /// </summary>
        public static string EventTypeToString(EventType eventType)
        {
            var result = CommonFunctions.FormatEnumName(eventType.ToString());
            if (eventType == EventType.Minimum) result += " [A minimal configuration allowing you to choose all settings]";
            return result;
        }

        /// <summary>
        /// MTBO keeps the plain formatted name, while MBOScore and BikeO get a bracketed
        /// alternative name appended.
        /// </summary>
        public static string BMBOEventTypeToString(BMBOEventType eventType)
        {
            var result = CommonFunctions.FormatEnumName(eventType.ToString());
            switch (eventType)
            {
                case BMBOEventType.MBOScore:
                    result += " (Trailquest)";
                    break;
                case BMBOEventType.BikeO:
                    result += " (Lanequest)";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns a question text for the setup screen. Commentary has no case here, so it takes
        /// the fallback, which formats the enum name and appends a question mark; a combined value
        /// such as EveningEvent | Pairs matches no case and also takes the fallback.
        /// </summary>
        public static string OptionToString(Options option)
        {
            switch (option)
            {
                case Options.HandicapResults:
                    return "Include Handicap results?";
                case Options.EveningEvent:
                    return "Evening event? (event does not start until at least " + TimeFunctions.TimeSpanToTime(EveningEventStart, "HH:MM", false) + ")";
                case Options.LiveData:
                    return "Punch Data coming live from the stage finishes?";
                case Options.MultipleDownloads:
                    return "Download each rider's SI-Card multiple times?";
                case Options.MapRun:
                    return "Use MapRun?";
                case Options.Pairs:
                    return "Allow pairs?";
                case Options.PrintoutStation:
                    return "Read backup memory of Printout Station?";
            }
            return CommonFunctions.FormatEnumName(option.ToString()) + "?";
        }

        /// <summary>
        /// Returns a new array on each call, listing the card choices offered for the event type.
        /// The order differs between groups, so the first entry is AllExceptCard5 for the listed
        /// types, SiacOnly for GravityEnduro and All for the default types Orienteering, BMBO and
        /// SchoolsOrienteering. GravityEnduro is never offered All.
        /// </summary>
        public static CardTypesAllowed[] CardTypesAllowedChoices(EventType eventType)
        {
            switch (eventType)
            {
                case EventTemplateHelper.EventType.Minimum:
                case EventTemplateHelper.EventType.Cyclosportive:
                case EventTemplateHelper.EventType.LappedEnduro:
                case EventTemplateHelper.EventType.Running:
                case EventTemplateHelper.EventType.MountainMarathon:
                case EventTemplateHelper.EventType.AdventureRace:
                case EventTemplateHelper.EventType.CharityChallenge:
                case EventTemplateHelper.EventType.CorporateChallenge:
                case EventTemplateHelper.EventType.Miscellaneous:
                    return new[] { EventTemplateHelper.CardTypesAllowed.AllExceptCard5, EventTemplateHelper.CardTypesAllowed.All, EventTemplateHelper.CardTypesAllowed.SiacOnly };
                case EventTemplateHelper.EventType.GravityEnduro:
                    return new[] { EventTemplateHelper.CardTypesAllowed.SiacOnly, EventTemplateHelper.CardTypesAllowed.AllExceptCard5 };
                default:
                    return new []{ EventTemplateHelper.CardTypesAllowed.All, EventTemplateHelper.CardTypesAllowed.SiacOnly, EventTemplateHelper.CardTypesAllowed.AllExceptCard5 };
            }
        }

        /// <summary>
        /// Tells the setup screen whether an option may be shown for a template. Each branch masks
        /// the option with the flags that type supports, so a single flag gives true only when it
        /// is in that set, and a combined value gives true if any one of its flags is.
        /// bmboEventType is read only for BMBO.
        /// </summary>
        public static bool OptionApplicable(EventType eventType, BMBOEventType bmboEventType, Options option)
        {
            switch (eventType)
            {
                case EventTemplateHelper.EventType.Minimum:
                    // Example: EveningEvent (2) & (2 | 128) = 2, so true; Commentary (4) & 130 =
                    // 0, so false.
                    return ((Options.EveningEvent | Options.PrintoutStation) & option) > 0;
                case EventTemplateHelper.EventType.Orienteering:
                    return ((Options.EveningEvent | Options.Commentary | Options.PrintoutStation) & option) > 0;
                case EventTemplateHelper.EventType.BMBO:
                    switch (bmboEventType)
                    {
                        case EventTemplateHelper.BMBOEventType.MBOScore:
                        case EventTemplateHelper.BMBOEventType.BikeO:
                            // MapRun is offered only for the MBOScore and BikeO sub-types; MTBO
                            // falls to the default and gets EveningEvent alone.
                            return ((Options.EveningEvent | Options.MapRun) & option) > 0;
                        default:
                            return (Options.EveningEvent & option) > 0;
                    }
                case EventTemplateHelper.EventType.SchoolsOrienteering:
                    return ((Options.EveningEvent | Options.PrintoutStation) & option) > 0;
                case EventTemplateHelper.EventType.GravityEnduro:
                    // GravityEnduro is the one type that offers LiveData and MultipleDownloads,
                    // and it does not offer EveningEvent.
                    return ((Options.LiveData | Options.MultipleDownloads) & option) > 0;
                case EventTemplateHelper.EventType.Running:
                    return ((Options.EveningEvent | Options.Pairs) & option) > 0;
                case EventTemplateHelper.EventType.MountainMarathon:
                    return ((Options.HandicapResults | Options.EveningEvent) & option) > 0;
                case EventTemplateHelper.EventType.AdventureRace:
                    return (Options.EveningEvent & option) > 0;
                // Cyclosportive, LappedEnduro, CharityChallenge, CorporateChallenge and
                // Miscellaneous offer no options at all.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Country list for a template and whether a country outside the list may be chosen; both
        /// are fixed at construction by the private setters.
        /// </summary>
        public class Countries
        {
            /// <summary>
            /// params lets callers list codes inline, as CountriesAllowed does for Orienteering;
            /// the resulting array is stored as the CountryCodes value.
            /// </summary>
            public Countries(bool otherAllowed, params string[] countryCodes)
            {
                OtherAllowed = otherAllowed;
                CountryCodes = countryCodes;
            }

            public bool OtherAllowed { get; private set; }

            /// <summary>
            /// The private setter stops reassignment of the array but not changes to its elements.
            /// </summary>
            public string[] CountryCodes { get; private set; }
        }

        /// <summary>
        /// Returns null for every event type other than Orienteering and SchoolsOrienteering, so
        /// callers must treat null as no country choice.
        /// </summary>
        public static Countries CountriesAllowed(EventType eventType)
        {
            switch (eventType)
            {
                case EventTemplateHelper.EventType.Orienteering:
                    // Orienteering lists six codes and also lets the user pick another; the chosen
                    // code later drives the club and membership switches in CreateCombinedEvent.
                    return new EventTemplateHelper.Countries(true, "AUS", "ENG", "NIR", "IRL", "SCO", "WAL");
                case EventTemplateHelper.EventType.SchoolsOrienteering:
                    // SchoolsOrienteering takes its list from the category helper and allows no
                    // other country; the chosen code is later passed to
                    // CreateSchoolsOrienteeringConfig.
                    return new EventTemplateHelper.Countries(false, CategoryTypeConfigHelper.SchoolsOrienteeringCountriesAllowed);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Per-event values from the user; CreateEventInternal copies each onto the new Event, one
        /// EventDetails per event created.
        /// </summary>
        public class EventDetails
        {
            private string name;
            private Date date;
            private string splitsAdvertising;

            public EventDetails(string name, Date date, string splitsAdvertising)
            {
                this.name = name;
                this.date = date;
                this.splitsAdvertising = splitsAdvertising;
            }

            public string Name
            {
                get { return this.name; }
            }

            public Date Date
            {
                get { return this.date; }
            }

            public string SplitsAdvertising
            {
                get { return this.splitsAdvertising; }
            }
        }

        /// <summary>
        /// Template choices shared by every event created in one call; read by CreateCombinedEvent
        /// and CreateEventInternal and never changed after construction.
        /// </summary>
        public class TemplateDetails
        {
            private EventType eventType;
            private CardTypesAllowed cardTypesAllowed;
            private Options options;
            private BMBOEventType bmboEventType;
            private string countryCode;
            private BMBOCourseCreationDetails bmboCourseCreationDetails;
            private StationMode? punchRegMode;
            private int? safetyControlCode;
            /// <summary>
            /// Used twice: as the upper bound of the LappedEnduro entry-name-style loop and as
            /// MaxNumberCompetitors for LappedEnduro; other event types ignore it.
            /// </summary>
            private int lappedEnduroMaxCompetitors;

            /// <summary>
            /// Optional arguments default to MTBO, no country, no BMBO course, no punch
            /// registration mode or safety control code, and one LappedEnduro competitor.
            /// </summary>
            public TemplateDetails(EventType eventType, CardTypesAllowed cardTypesAllowed, Options options, BMBOEventType bmboEventType = BMBOEventType.MTBO, string countryCode = null
                , BMBOCourseCreationDetails bmboCourseCreationDetails = null
                , StationMode? punchRegMode = null, int? safetyControlCode = null
                , int lappedEnduroMaxCompetitors = 1)
            {
                this.eventType = eventType;
                this.cardTypesAllowed = cardTypesAllowed;
                this.options = options;
                this.bmboEventType = bmboEventType;
                this.countryCode = countryCode;
                this.bmboCourseCreationDetails = bmboCourseCreationDetails;
                this.punchRegMode = punchRegMode;
                this.safetyControlCode = safetyControlCode;
                this.lappedEnduroMaxCompetitors = lappedEnduroMaxCompetitors;
            }

            public EventType EventType
            {
                get { return this.eventType; }
            }

            public CardTypesAllowed CardTypesAllowed
            {
                get { return this.cardTypesAllowed; }
            }

            public Options Options
            {
                get { return this.options; }
            }

            public BMBOEventType BMBOEventType
            {
                get { return this.bmboEventType; }
            }

            public string CountryCode
            {
                get { return this.countryCode; }
            }

            public BMBOCourseCreationDetails BMBOCourseCreationDetails
            {
                get { return this.bmboCourseCreationDetails; }
            }

            public StationMode? PunchRegMode
            {
                get { return this.punchRegMode; }
            }

            public int? SafetyControlCode
            {
                get { return this.safetyControlCode; }
            }

            public int LappedEnduroMaxCompetitors
            {
                get { return this.lappedEnduroMaxCompetitors; }
            }
        }

        /// <summary>
        /// When present on a TemplateDetails, CreateEventInternal generates a points course for
        /// each new event, whatever the event type.
        /// </summary>
        public class BMBOCourseCreationDetails
        {
            /// <summary>
            /// Hundreds offset added to control numbers 1 to 36 to form station codes; a range of 2
            /// makes control 5 use station code 205.
            /// </summary>
            private int controlNumberRange;
            /// <summary>
            /// Time limit placed on the finish control of the generated course.
            /// </summary>
            private TimeSpan timeLimit;

            public BMBOCourseCreationDetails(int controlNumberRange, TimeSpan timeLimit)
            {
                this.controlNumberRange = controlNumberRange;
                this.timeLimit = timeLimit;
            }

            public int ControlNumberRange
            {
                get { return this.controlNumberRange; }
            }

            public TimeSpan TimeLimit
            {
                get { return this.timeLimit; }
            }
        }

        /// <summary>
        /// Called with the saved combined event and the messages gathered while building it.
        /// </summary>
        public delegate void AfterCreateCombinedEventDelegate(CombinedEvent combinedEvent, string[] messages);
        /// <summary>
        /// Builds and saves one CombinedEvent, then one Event per entry of eventDetails, all inside
        /// a single transaction from database.RunTransaction. The first delegate does the work, the
        /// second hands the result and messages to afterCreate, and failDelegate is passed through
        /// unchanged. A null eventDetails throws at the Length read inside the work delegate; an
        /// empty array saves the combined event with no events and IsSingleEvent false.
        /// </summary>
        public static void CreateCombinedEvent(SiTimingDatabase database, string name, bool isRelay
            , EventDetails[] eventDetails, TemplateDetails templateDetails
            , AfterCreateCombinedEventDelegate afterCreate, Database.TransactionFailDelegate failDelegate)
        {
            // Filled by this body and by CreateEventInternal, then copied to an array for the
            // callback.
            var afterCreateMessages = new List<string>();
            // Declared outside the delegates so the work delegate can set it and the completion
            // delegate can read it.
            CombinedEvent combinedEvent = null;

            database.RunTransaction(
                delegate(DataTransaction transaction)
                {
                    //create CombinedEvent
                    combinedEvent = new CombinedEvent(database);
                    // Only exactly one event counts as single; this flag later decides whether
                    // MountainMarathon events get combined results.
                    combinedEvent.IsSingleEvent = eventDetails.Length == 1;
                    combinedEvent.Name = name;

                    //set identification type
                    switch (templateDetails.EventType)
                    {
                        case EventType.Cyclosportive:
                        case EventType.GravityEnduro:
                        case EventType.LappedEnduro:
                        case EventType.Running:
                        case EventType.MountainMarathon:
                        case EventType.AdventureRace:
                        case EventType.CharityChallenge:
                        case EventType.CorporateChallenge:
                        case EventType.Miscellaneous:
                            // These types get a numeric bib field that is neither unique nor
                            // required; the other types leave BibNumberTypeEntry unset.
                            var bibNumberType = new GaldaVio.SiTimingBase.BibNumberTypeConfig.BibNumberTypeConfig();
                            bibNumberType.Label = "Bib Number";
                            bibNumberType.ShortLabel = "Bib";
                            bibNumberType.Numeric = true;
                            bibNumberType.Unique = false;
                            bibNumberType.Required = false;
                            combinedEvent.BibNumberTypeEntry = bibNumberType;
                            break;
                    }

                    //set NameStyle
                    var nameStyleTypeConfig = new NameStyleConfig.NameStyleConfig();
                    // Competitor names use the standard style for every type; only the entry name
                    // style differs between LappedEnduro and the rest.
                    nameStyleTypeConfig.UseCompetitorNames = new NameStyleConfigUseCompetitorNames();
                    nameStyleTypeConfig.UseCompetitorNames.CompetitorNameStyle = NameStyleType.CompetitorNameStyleStandard;
                    if (templateDetails.EventType != EventType.LappedEnduro)
                    {
                        // A single style with no NumberCompetitors set generates entry names from
                        // competitor names with "/" as separator.
                        nameStyleTypeConfig.UseCompetitorNames.EntryNameStyle = new EntryNameStyle[1];
                        nameStyleTypeConfig.UseCompetitorNames.EntryNameStyle[0] = new EntryNameStyle();
                        nameStyleTypeConfig.UseCompetitorNames.EntryNameStyle[0].Type = EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames;
                        nameStyleTypeConfig.UseCompetitorNames.EntryNameStyle[0].Separator = "/";
                    }
                    else
                    {
                        var lappedEnduroEntryNameStyles = new List<EntryNameStyle>();
                        // LappedEnduro gets one entry name style for each team size from 1 to
                        // LappedEnduroMaxCompetitors. Solo entries type their entry name, and larger
                        // teams generate it from the competitor names. A maximum below 1 leaves the list
                        // empty.
                        for (int i = 1; i <= templateDetails.LappedEnduroMaxCompetitors; i++)
                        {
                            var entryNameStyle = new EntryNameStyle();
                            entryNameStyle.NumberCompetitors = i;
                            // Example: a maximum of 3 gives styles for 1, 2 and 3 competitors, in
                            // that order: FreeFormat, then generated, then generated.
                            entryNameStyle.Type = i == 1 ? EntryNameStyleType.FreeFormat : EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames;
                            lappedEnduroEntryNameStyles.Add(entryNameStyle);
                        }
                        nameStyleTypeConfig.UseCompetitorNames.EntryNameStyle = lappedEnduroEntryNameStyles.ToArray();
                    }
                    combinedEvent.NameStyleConfig = nameStyleTypeConfig;

                    //create ClubTypeConfig
                    switch (templateDetails.EventType)
                    {
                        // Orienteering club setup depends on the country code: AUS gets an
                        // ID-lookup-only club list and a special results format, and every other
                        // code, including null, takes the default branch.
                        case EventType.Orienteering:
                            switch(templateDetails.CountryCode)
                            {
                                case "AUS":
                                    combinedEvent.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("Club", false, null, true);
                                    combinedEvent.ClubType.ClubList = new GaldaVio.SiTimingBase.ClubTypeConfig.ClubTypeConfigClubList();
                                    combinedEvent.ClubType.ClubList.IDLookupOnly = true;
                                    combinedEvent.AllSpecialResultsFormats = SpecialResultsFormats.Eventor;
                                    break;
                                default:
                                    combinedEvent.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("Club", true, 7, true);
                                    break;
                            }
                            break;
                        case EventType.BMBO:
                            combinedEvent.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("Club", false, null, true);
                            break;
                        case EventType.SchoolsOrienteering:
                            combinedEvent.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("School", false, null, true);
                            break;
                        case EventType.GravityEnduro:
                        case EventType.CharityChallenge:
                        case EventType.Miscellaneous:
                            combinedEvent.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("Team", false, null, true);
                            break;
                        // Minimum and MountainMarathon are left without a club type.
                        case EventType.Minimum:
                        case EventType.MountainMarathon:
                            break;
                        default:
                            // The default covers Cyclosportive, LappedEnduro, Running,
                            // AdventureRace and CorporateChallenge, all labelled Club.
                            combinedEvent.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("Club", false, null, true);
                            break;
                    }

                    // Relay combined events get no category configuration and no membership types
                    // from this template.
                    if (!isRelay)
                    {
                        //create CategoryTypeConfig
                        GaldaVio.SiTimingBase.CategoryTypeConfig.CategoryTypeConfig categoryTypeConfig = null;
                        // Types without a case here (Minimum, GravityEnduro, LappedEnduro,
                        // CharityChallenge, CorporateChallenge, Miscellaneous) leave
                        // categoryTypeConfig null, so nothing is assigned and no message is added;
                        // Running alone adds a message for the user.
                        switch (templateDetails.EventType)
                        {
                            case EventType.Orienteering:
                                categoryTypeConfig = CategoryTypeConfigHelper.CreateOrienteeringConfig(false, true);
                                break;
                            case EventType.BMBO:
                                // MTBO passes false and the other two sub-types pass true to the
                                // same BMBO helper.
                                switch (templateDetails.BMBOEventType)
                                {
                                    case BMBOEventType.MTBO:
                                        categoryTypeConfig = CategoryTypeConfigHelper.CreateBMBOConfig(false);
                                        break;
                                    default:
                                        categoryTypeConfig = CategoryTypeConfigHelper.CreateBMBOConfig(true);
                                        break;
                                }
                                break;
                            case EventType.SchoolsOrienteering:
                                categoryTypeConfig = CategoryTypeConfigHelper.CreateSchoolsOrienteeringConfig(templateDetails.CountryCode, true);
                                break;
                            case EventType.Cyclosportive:
                                categoryTypeConfig = CategoryTypeConfigHelper.CreateGenderAgeConfig("M", "W", null, 1, 40, null, CategoryTypeConfigHelper.VetPrefixSuffix.None, null, null);
                                break;
                            case EventType.AdventureRace:
                                categoryTypeConfig = CategoryTypeConfigHelper.CreateGenderAgeConfig(null, null, null, 10, 40, null, CategoryTypeConfigHelper.VetPrefixSuffix.SuffixPlus, null, null);
                                break;
                            case EventType.MountainMarathon:
                                categoryTypeConfig = CategoryTypeConfigHelper.CreateMountainMarathonConfig();
                                // MountainMarathon also turns on gender and date-of-birth use for
                                // the combined event.
                                combinedEvent.UseGenderDOB = true;
                                break;
                            case EventType.Running:
                                afterCreateMessages.Add("No Category Type Configuration has been created automatically.");
                                break;
                        }
                        // CategoryResultsType is set only here, and only to Strict for
                        // Orienteering; CreateEventInternal later adds a class position option
                        // when it is non-null.
                        if (categoryTypeConfig != null)
                        {
                            combinedEvent.CategoryTypeConfig = categoryTypeConfig;
                            switch (templateDetails.EventType)
                            {
                                case EventType.Orienteering:
                                    combinedEvent.CategoryResultsType = CategoryResultsType.Strict;
                                    break;
                            }
                        }
                    }

                    //create MembershipTypeConfig
                    if (!isRelay)
                    {
                        // Starts empty, so a type or country without a case, for example
                        // Orienteering with IRL, stores an empty array rather than leaving
                        // MembershipTypes unset.
                        var membershipTypes = new List<MembershipTypeConfig.MembershipTypeConfig>();
                        switch (templateDetails.EventType)
                        {
                            case EventType.Orienteering:
                                switch (templateDetails.CountryCode)
                                {
                                    case "AUS":
                                        membershipTypes.Add(MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.OrienteeringAustralia));
                                        break;
                                    case "ENG":
                                    case "NIR":
                                    case "WAL":
                                        membershipTypes.Add(MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.BritishOrienteering));
                                        break;
                                    // SCO gets two membership types, in this order.
                                    case "SCO":
                                        membershipTypes.Add(MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.BritishOrienteering));
                                        membershipTypes.Add(MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.ScottishOrienteering));
                                        break;
                                }
                                break;
                            case EventType.BMBO:
                                membershipTypes.Add(MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.BMBO));
                                break;
                            case EventType.SchoolsOrienteering:
                            case EventType.GravityEnduro:
                            case EventType.AdventureRace:
                                // SchoolsOrienteering, GravityEnduro and AdventureRace share one
                                // custom type named League with no other fields set here.
                                var leagueMembershipType = new MembershipTypeConfig.MembershipTypeConfig();
                                leagueMembershipType.Name = "League";
                                membershipTypes.Add(leagueMembershipType);
                                break;
                        }
                        combinedEvent.MembershipTypes = membershipTypes.ToArray();
                    }

                    //set splits times display format
                    if (templateDetails.EventType == EventType.GravityEnduro)
                    {
                        combinedEvent.SetTimeFormats("MMM:SS.FF", "MMM:SS.FF");         //Display in format 10:20.23
                    }
                    else if (templateDetails.EventType == EventType.Orienteering || (templateDetails.EventType == EventType.BMBO && templateDetails.BMBOEventType == BMBOEventType.MTBO))
                    {
                        // MTBO shares Orienteering's format; the other BMBO sub-types fall to the
                        // hour-based format below.
                        combinedEvent.SetTimeFormats("MMM:SS", "MMM:SS");         //Display in format 65:20
                    }
                    else
                    {
                        combinedEvent.SetTimeFormats("HH:MM:SS", "HH:MM:SS");       //Display in format 01:10:20
                    }

                    //set course class sort
                    switch (templateDetails.EventType)
                    {
                        // Only Orienteering and GravityEnduro set a course-class sort; the others
                        // keep the CombinedEvent value.
                        case EventType.Orienteering:
                            combinedEvent.CourseClassSortOptions = CourseClassSortHelper.CourseClassSortOptions.SortOrienteeringAutomatic;
                            break;
                        case EventType.GravityEnduro:
                            combinedEvent.CourseClassSortOptions = CourseClassSortHelper.CourseClassSortOptions.SortClassesByCourseFirst;
                            break;
                        default:
                            //do nothing
                            break;
                    }

                    //set min and max number of competitors
                    switch (templateDetails.EventType)
                    {
                        // Each case pairs a competitor maximum with a CardAllocation type; most
                        // one-competitor cases use OnePerSpecificCompetitor, while
                        // CharityChallenge uses MultiplePerSpecificCompetitor.
                        case EventType.Minimum:
                        case EventType.Orienteering:
                            combinedEvent.MaxNumberCompetitors = 1;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerSpecificCompetitor);
                            break;
                        case EventType.BMBO:
                            // The three BMBO sub-types are all covered, so no default is needed
                            // here.
                            switch (templateDetails.BMBOEventType)
                            {
                                case EventTemplateHelper.BMBOEventType.MBOScore:
                                case EventTemplateHelper.BMBOEventType.BikeO:
                                    combinedEvent.MaxNumberCompetitors = 2;
                                    combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerSpecificCompetitor);
                                    break;
                                case EventTemplateHelper.BMBOEventType.MTBO:
                                    combinedEvent.MaxNumberCompetitors = 1;
                                    combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerSpecificCompetitor);
                                    break;
                            }
                            break;
                        case EventType.MountainMarathon:
                            combinedEvent.MaxNumberCompetitors = 2;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerCompetitorNotSpecified);
                            break;
                        case EventType.Running:
                            // The Pairs flag also picks the five-minute punch window for Running
                            // in CreateEventInternal.
                            if ((templateDetails.Options & EventTemplateHelper.Options.Pairs) > 0)
                            {
                                combinedEvent.MaxNumberCompetitors = 2;
                                combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerCompetitorNotSpecified);
                            }
                            else
                            {
                                combinedEvent.MaxNumberCompetitors = 1;
                                combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerSpecificCompetitor);
                            }
                            break;
                        case EventType.AdventureRace:
                            combinedEvent.MaxNumberCompetitors = 2;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerCompetitorNotSpecified);
                            break;
                        case EventType.LappedEnduro:
                            // Takes the same template value that bounded the entry-name-style loop
                            // above.
                            combinedEvent.MaxNumberCompetitors = templateDetails.LappedEnduroMaxCompetitors;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.MultiplePerEntry);
                            break;
                        case EventType.CorporateChallenge:
                            // CorporateChallenge is the only type that sets a minimum, and it sets
                            // both bounds to 0.
                            combinedEvent.MinNumberCompetitors = 0;
                            combinedEvent.MaxNumberCompetitors = 0;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.MultiplePerEntry);
                            break;
                        case EventType.CharityChallenge:
                            combinedEvent.MaxNumberCompetitors = 1;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.MultiplePerSpecificCompetitor);
                            break;
                        // The default covers SchoolsOrienteering, Cyclosportive, GravityEnduro and
                        // Miscellaneous.
                        default:
                            combinedEvent.MaxNumberCompetitors = 1;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerSpecificCompetitor);
                            break;
                    }

                    //set NonCompetitiveEventSortOrder
                    if (templateDetails.EventType == EventType.Cyclosportive)
                    {
                        combinedEvent.NonCompetitiveEventSortOrder = NonCompetitiveEventSortOrder.Name;
                    }

                    //save CombinedEvent (so that Events can be created below)
                    combinedEvent.Save(transaction);

                    // Called with cloneIfCan false, so every event here is built fresh; each takes
                    // LastEventOrder + 1 as its order at the moment it is created.
                    foreach (var singleEventDetails in eventDetails)
                    {
                        CreateEventInternal(transaction, combinedEvent, isRelay, singleEventDetails, templateDetails, afterCreateMessages, false);
                    }
                },
                delegate
                {
                    // Runs as the second delegate of RunTransaction; combinedEvent here is the
                    // instance built in the work delegate.
                    if (afterCreate != null) afterCreate(combinedEvent, afterCreateMessages.ToArray());
                },
                failDelegate);
        }

        /// <summary>
        /// Receives the new event and any messages from CreateEventInternal.
        /// </summary>
        public delegate void AfterCreateEventDelegate(Event eventObj, string[] messages);

        /// <summary>
        /// Adds one non-relay event to an existing combined event inside a transaction on the
        /// combined event's own database, cloning the first existing event when there is one.
        /// </summary>
        public static void CreateEventInCombinedEvent(CombinedEvent combinedEvent, EventDetails eventDetails, TemplateDetails templateDetails,
            AfterCreateEventDelegate afterCreate, Database.TransactionFailDelegate failDelegate)
        {
            Event eventObj = null;
            var afterCreateMessages = new List<string>();

            combinedEvent.Database.RunTransaction(
                delegate(DataTransaction transaction)
                {
                    // isRelay is always false here, so the relay check in CreateEventInternal
                    // never skips the position options for events added this way.
                    eventObj = CreateEventInternal(transaction, combinedEvent, false , eventDetails, templateDetails, afterCreateMessages, true);
                },
                delegate
                {
                    if (afterCreate != null) afterCreate(eventObj, afterCreateMessages.ToArray());
                },
                failDelegate);
        }
        
        /// <summary>
        /// Creates, configures and saves one Event, then its default control masters and optional
        /// BMBO course, all within the caller's transaction; the combined event must already be
        /// saved. Messages for the user are appended to afterCreateMessages.
        /// </summary>
        private static Event CreateEventInternal(DataTransaction transaction, CombinedEvent combinedEvent, bool isRelay, EventDetails eventDetails, TemplateDetails templateDetails,
            List<string> afterCreateMessages, bool cloneIfCan)
        {
            //create Event
            Event eventObj;
            // When cloning, only settings assigned below are replaced; fields set only in some
            // branches, such as DisqReasonConfig or HandicapTypeConfig, keep the values copied
            // from the first event when their branch is not taken.
            if (cloneIfCan && combinedEvent.Events.Length > 0)
            {
                // The clone is taken from Events[0] but given the next order number,
                // LastEventOrder + 1.
                eventObj = Event.Clone(combinedEvent.Events[0], combinedEvent.LastEventOrder + 1);
            }
            else
            {
                // Without cloning, a new Event gets the next order number and the relay flag.
                eventObj = new Event(combinedEvent, combinedEvent.LastEventOrder + 1, isRelay);
            }
            // Name, date and splits advertising come from eventDetails in both paths, including a
            // clone.
            eventObj.Name = eventDetails.Name;
            eventObj.Date = eventDetails.Date;
            eventObj.SplitsAdvertising = eventDetails.SplitsAdvertising;

            //set Logo option
            eventObj.SetSplitsPrintOption(SplitsPrintOptions.PrintLogo, true);

            //set PunchWindow
            switch (templateDetails.EventType)
            {
                // Punch window per type: MBOScore, BikeO and CorporateChallenge use one minute,
                // MountainMarathon and Running pairs five minutes, AdventureRace fifteen,
                // LappedEnduro zero, and all other cases one second.
                case EventType.BMBO:
                    switch (templateDetails.BMBOEventType)
                    {
                        case BMBOEventType.MBOScore:
                        case BMBOEventType.BikeO:
                            eventObj.PunchWindow = TimeSpan.FromMinutes(1);
                            break;
                        case BMBOEventType.MTBO:
                            eventObj.PunchWindow = TimeSpan.FromSeconds(1);
                            break;
                    }
                    break;
                case EventType.MountainMarathon:
                    eventObj.PunchWindow = TimeSpan.FromMinutes(5);
                    break;
                case EventType.Running:
                    if ((templateDetails.Options & EventTemplateHelper.Options.Pairs) > 0)
                    {
                        eventObj.PunchWindow = TimeSpan.FromMinutes(5);
                    }
                    else
                    {
                        eventObj.PunchWindow = TimeSpan.FromSeconds(1);
                    }
                    break;
                case EventType.AdventureRace:
                    eventObj.PunchWindow = TimeSpan.FromMinutes(15);
                    break;
                case EventType.LappedEnduro:
                    eventObj.PunchWindow = TimeSpan.Zero;
                    break;
                case EventType.CorporateChallenge:
                    eventObj.PunchWindow = TimeSpan.FromMinutes(1);
                    break;
                default:
                    eventObj.PunchWindow = TimeSpan.FromSeconds(1);
                    break;
            }

            //set results automatic
            eventObj.SetSplitsPrintOption(SplitsPrintOptions.AutomaticOnDownload, true);
            // Relay events, AdventureRace and Cyclosportive skip all position and combined-result
            // options below.
            if (!isRelay && templateDetails.EventType != EventType.AdventureRace && templateDetails.EventType != EventTemplateHelper.EventType.Cyclosportive)
            {
                //set position option for some event types
                switch (templateDetails.EventType)
                {
                    // Only BMBO, GravityEnduro and LappedEnduro get the all-false position option.
                    case EventType.BMBO:
                    case EventType.GravityEnduro:
                    case EventType.LappedEnduro:
                        eventObj.SetSplitsPrintOption(new SplitsPrintOptionPosition(eventObj, false, false, false, false).ToSplitsPrintOption(), true);
                        break;
                }

                //set auto match pos number
                if (templateDetails.EventType != EventType.BMBO)
                {
                    // Every non-BMBO type that reaches here gets this option, so GravityEnduro and
                    // LappedEnduro end up with both position variants.
                    eventObj.SetSplitsPrintOption(new SplitsPrintOptionPosition(eventObj, true, false, false, false).ToSplitsPrintOption(), true);
                }

                //set auto class pos number
                if (combinedEvent.CategoryResultsType != null)
                {
                    // CreateCombinedEvent sets CategoryResultsType only for Orienteering; when
                    // adding to an existing combined event, whatever that combined event holds
                    // decides.
                    eventObj.SetSplitsPrintOption(new SplitsPrintOptionPosition(eventObj, true, true, false, false).ToSplitsPrintOption(), true);
                }

                //set combined results
                if (templateDetails.EventType == EventType.MountainMarathon && !combinedEvent.IsSingleEvent)
                {
                    // Only MountainMarathon with more than one event (IsSingleEvent false) gets
                    // combined results and the matching position option.
                    eventObj.SetSplitsPrintOption(SplitsPrintOptions.CombinedEventResult, true);
                    eventObj.SetSplitsPrintOption(new SplitsPrintOptionPosition(eventObj, true, false, true, false).ToSplitsPrintOption(), true);
                }
            }
            // Cyclosportive gets average speed even though it skipped the block above.
            if (templateDetails.EventType == EventTemplateHelper.EventType.Cyclosportive)
            {
                eventObj.SetSplitsPrintOption(SplitsPrintOptions.IncludeAverageSpeed, true);
            }

            // Control naming: code only for the orienteering-style types and AdventureRace, code
            // and description for MountainMarathon, description only for the rest.
            switch (templateDetails.EventType)
            {
                case EventType.Minimum:
                case EventType.Orienteering:
                case EventType.BMBO:
                case EventType.SchoolsOrienteering:
                case EventType.AdventureRace:
                    eventObj.ControlNamingModel = ControlNamingModel.GetControlNamingModel(ControlNamingModel.ControlNamingModelEnum.CodeOnly);
                    break;
                case EventType.MountainMarathon:
                    eventObj.ControlNamingModel = ControlNamingModel.GetControlNamingModel(ControlNamingModel.ControlNamingModelEnum.CodeAndDescription);
                    break;
                default:
                    eventObj.ControlNamingModel = ControlNamingModel.GetControlNamingModel(ControlNamingModel.ControlNamingModelEnum.DescriptionOnly);
                    break;
            }

            // Only Cyclosportive and GravityEnduro replace the disqualification reasons; others
            // keep what the Event already holds.
            switch (templateDetails.EventType)
            {
                case EventType.Cyclosportive:
                case EventType.GravityEnduro:
                    eventObj.DisqReasonConfig = DisqReasonHelper.StandardDNFOnly;
                    break;
            }

            //set card types allowed
            CardType cardTypesAllowed = 0;
            // Tests every CardType value against the template choice and ORs the allowed ones into
            // one flags value. Example: AllExceptCard5 includes each value but TypeCard5, and
            // SiacOnly includes only TypeSIAC.
            foreach (CardType cardType in Enum.GetValues(typeof(CardType)))
            {
                bool allowed;
                switch (templateDetails.CardTypesAllowed)
                {
                    case CardTypesAllowed.All:
                        allowed = true;
                        break;
                    case CardTypesAllowed.AllExceptCard5:
                        allowed = cardType != CardType.TypeCard5;
                        break;
                    case CardTypesAllowed.SiacOnly:
                        allowed = cardType == CardType.TypeSIAC;
                        break;
                    default:
                        // Reached only for a CardTypesAllowed value outside the three named
                        // members, such as an integer cast; the exception leaves this method
                        // before the event is saved.
                        throw new InvalidOperationException("Unknown card types allowed: " + templateDetails.CardTypesAllowed);
                }

                if (allowed)
                {
                    cardTypesAllowed |= cardType;
                }
            }
            eventObj.CardTypesAllowed = cardTypesAllowed;

            //set different options if they are different for non-GaldaVio cards
            if (!cardTypesAllowed.HasFlag(CardType.TypeCard5))
            {
                // Without TypeCard5 in the set, the event gets a 24-hour maximum duration and an
                // earliest punch of zero, whatever the event type or options.
                eventObj.MaxDuration = MaxDuration._24h;
                eventObj.EarliestPunch = TimeSpan.Zero;
            }
            else
            {
                // With TypeCard5 allowed, MountainMarathon gets nine hours and all others twelve,
                // and the earliest punch is 16:00 with EveningEvent set or 06:00 otherwise.
                switch (templateDetails.EventType)
                {
                    case EventType.MountainMarathon:
                        eventObj.MaxDuration = MaxDuration._9h;
                        break;
                    default:
                        eventObj.MaxDuration = MaxDuration._12h;
                        break;
                }
                eventObj.EarliestPunch = (templateDetails.Options & Options.EveningEvent) > 0 ? EveningEventStart : DayEventStart;
            }

            //set special options
            switch (templateDetails.EventType)
            {
                // Lazy punching is on only for LappedEnduro and CorporateChallenge.
                case EventType.LappedEnduro:
                case EventType.CorporateChallenge:
                    eventObj.LazyPunching = true;
                    break;
                default:
                    eventObj.LazyPunching = false;
                    break;
            }
            switch (templateDetails.EventType)
            {
                case EventType.Orienteering:
                    // Orienteering alone disables forcing a valid result.
                    eventObj.EnableForceValidResult = false;
                    break;
                default:
                    eventObj.EnableForceValidResult = true;
                    break;
            }
            // LappedEnduro and CharityChallenge always use non-download data. Otherwise LiveData
            // or MapRun gives Yes and Commentary alone gives UntilDownload; with Commentary |
            // LiveData, the LiveData test comes first and gives Yes.
            switch (templateDetails.EventType)
            {
                case EventType.LappedEnduro:
                case EventType.CharityChallenge:
                    eventObj.UseNonDownloadData = UseNonDownloadData.Yes;
                    break;
                default:
                    if ((templateDetails.Options & (Options.LiveData | Options.MapRun)) > 0)
                    {
                        eventObj.UseNonDownloadData = UseNonDownloadData.Yes;
                    }
                    else if ((templateDetails.Options & Options.Commentary) > 0)
                    {
                        eventObj.UseNonDownloadData = UseNonDownloadData.UntilDownload;
                    }
                    else
                    {
                        eventObj.UseNonDownloadData = UseNonDownloadData.No;
                    }
                    break;
            }
            // MultipleDownloads is checked before MapRun, so MapRun | MultipleDownloads gives
            // Multiple; MapRun alone gives Zero and neither flag gives One.
            if ((templateDetails.Options & EventTemplateHelper.Options.MultipleDownloads) > 0)
            {
                eventObj.NumberDownloads = NumberDownloads.Multiple;
            }
            else if ((templateDetails.Options & Options.MapRun) > 0)
            {
                eventObj.NumberDownloads = NumberDownloads.Zero;
            }
            else
            {
                eventObj.NumberDownloads = NumberDownloads.One;
            }
            // Orienteering and MTBO allow card reuse and automatic course matching; every BMBO
            // sub-type matches cards against the archive; all other types turn these three
            // settings off.
            switch (templateDetails.EventType)
            {
                case EventType.Orienteering:
                    eventObj.AllowCardReuse = true;
                    eventObj.AutoDownloadCourseMatch = true;
                    eventObj.AutoDownloadCardMatch = CardMatchMode.Archive;
                    break;
                case EventType.BMBO:
                    eventObj.AutoDownloadCardMatch = CardMatchMode.Archive;

                    switch (templateDetails.BMBOEventType)
                    {
                        case BMBOEventType.MTBO:
                            eventObj.AllowCardReuse = true;
                            eventObj.AutoDownloadCourseMatch = true;
                            break;
                        default:
                            eventObj.AllowCardReuse = false;
                            eventObj.AutoDownloadCourseMatch = false;
                            break;
                    }
                    break;
                default:
                    eventObj.AllowCardReuse = false;
                    eventObj.AutoDownloadCourseMatch = false;
                    eventObj.AutoDownloadCardMatch = CardMatchMode.None;
                    break;
            }
            // The handicap config is added whenever the flag is set, regardless of event type;
            // OptionApplicable offers the flag only for MountainMarathon.
            if ((templateDetails.Options & Options.HandicapResults) > 0)
            {
                var handicapTypeConfig = new GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapTypeConfig();
                // Two result methods with identical settings apart from ResultMethod: one for Time
                // and one for Points, both named Vet.
                handicapTypeConfig.HandicapTypeResultMethod = new GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapTypeResultMethod[2];

                handicapTypeConfig.HandicapTypeResultMethod[0] = new GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapTypeResultMethod();
                handicapTypeConfig.HandicapTypeResultMethod[0].HandicapName = "Vet";
                handicapTypeConfig.HandicapTypeResultMethod[0].ResultMethod = ResultMethod.Time;
                handicapTypeConfig.HandicapTypeResultMethod[0].FactorLabel = "%";
                handicapTypeConfig.HandicapTypeResultMethod[0].FactorType = GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapFactorType.Factor;
                handicapTypeConfig.HandicapTypeResultMethod[0].HandicapToFactor = new object[1];
                // Each method's factor list holds one Add step with value -45, paired with a
                // hidden final divide of 100.
                handicapTypeConfig.HandicapTypeResultMethod[0].HandicapToFactor[0] = new GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapTypeResultMethodAdd();
                (handicapTypeConfig.HandicapTypeResultMethod[0].HandicapToFactor[0] as GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapTypeResultMethodAdd).Value = -45M;
                handicapTypeConfig.HandicapTypeResultMethod[0].HiddenFinalDivide = 100M;

                handicapTypeConfig.HandicapTypeResultMethod[1] = new GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapTypeResultMethod();
                handicapTypeConfig.HandicapTypeResultMethod[1].HandicapName = "Vet";
                handicapTypeConfig.HandicapTypeResultMethod[1].ResultMethod = ResultMethod.Points;
                handicapTypeConfig.HandicapTypeResultMethod[1].FactorLabel = "%";
                handicapTypeConfig.HandicapTypeResultMethod[1].FactorType = GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapFactorType.Factor;
                handicapTypeConfig.HandicapTypeResultMethod[1].HandicapToFactor = new object[1];
                handicapTypeConfig.HandicapTypeResultMethod[1].HandicapToFactor[0] = new GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapTypeResultMethodAdd();
                (handicapTypeConfig.HandicapTypeResultMethod[1].HandicapToFactor[0] as GaldaVio.SiTimingBase.HandicapTypeConfig.HandicapTypeResultMethodAdd).Value = -45M;
                handicapTypeConfig.HandicapTypeResultMethod[1].HiddenFinalDivide = 100M;

                eventObj.HandicapTypeConfig = handicapTypeConfig;
            }

            //Save Event
            eventObj.Save(transaction);

            // Runs after the event has been saved in this transaction. MapRun leaves the default
            // station mode null; otherwise PrintoutStation picks the printout-station mode and
            // anything else picks Readout.
            StationMode? defaultPunchStationMode = null;
            if ((templateDetails.Options & Options.MapRun) == 0)
            {
                if ((templateDetails.Options & Options.PrintoutStation) > 0)
                {
                    defaultPunchStationMode = StationMode.ControlLegIdPrintoutStation;
                }
                else
                {
                    defaultPunchStationMode = StationMode.Readout;
                }
            }
            // PunchRegMode and SafetyControlCode pass straight through from the template and may
            // be null.
            eventObj.CreateDefaultControlMasters(transaction, defaultPunchStationMode, templateDetails.PunchRegMode, templateDetails.SafetyControlCode);

            // Course generation depends only on the details being non-null, not on EventType;
            // BMBOEventType still picks the finish penalty.
            if (templateDetails.BMBOCourseCreationDetails != null)
            {
                //create Course
                Course course = new Course(eventObj);
                // The course scores by points with no draw resolution; point values are not set
                // here, which is why the closing message asks the user to add them.
                course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Points, false, false);
                course.PointsOptions.DrawResolution = PointsDrawResolution.None;
                course.Name = "Course";

                CourseVariant courseVariant = new CourseVariant(course, false);

                // Start, controls 1 to BmboMaxControls, then finish: 38 numbers in that order.
                var numberList = new List<int>();
                numberList.Add(CourseControl.StartControlNumber);
                for (int i = 1; i <= BmboMaxControls; i++)
                {
                    numberList.Add(i);
                }
                numberList.Add(CourseControl.FinishControlNumber);

                foreach (var number in numberList)
                {
                    // Each number gets its own control master, saved before the course control
                    // that refers to it.
                    var controlMaster = new ControlMaster(eventObj, false);
                    controlMaster.PublishedCode = CourseControl.ConvertNumberForPresentation(number);
                    switch (number)
                    {
                        case CourseControl.StartControlNumber:
                            controlMaster.AddStation(new Base.StationConfigCourse(StationMode.ControlLegIdStartStation));
                            break;
                        case CourseControl.FinishControlNumber:
                            controlMaster.AddStation(new Base.StationConfigCourse(StationMode.ControlLegIdFinishStation));
                            break;
                        default:
                            // Example: range 2 and control 5 give station code 205 and one
                            // station. Range 3 and control 1 give 301, above 255, so a second
                            // station with code 301 - 256 = 45 is added to the same master.
                            var stationCode = number + 100 * templateDetails.BMBOCourseCreationDetails.ControlNumberRange;
                            controlMaster.AddStation(new Base.StationConfigCourse(StationMode.ControlSimple, stationCode));
                            if (stationCode > 255)
                            {
                                controlMaster.AddStation(new Base.StationConfigCourse(StationMode.ControlSimple, stationCode - 256));
                            }
                            break;
                    }
                    controlMaster.Save(transaction);

                    // Start and finish get ControlType.None; numbered controls are marked optional
                    // and free-order.
                    var courseControl = new CourseControl(courseVariant, false);
                    courseControl.Number = number;
                    courseControl.ControlMaster = controlMaster;
                    switch (number)
                    {
                        case CourseControl.StartControlNumber:
                        case CourseControl.FinishControlNumber:
                            courseControl.ControlType = ControlType.None;
                            break;
                        default:
                            courseControl.ControlType = ControlType.Optional | ControlType.FreeOrder;
                            break;
                    }
                    // Only the finish carries the time limit; MTBO sets no score penalty because
                    // the switch has no case for it.
                    if (number == CourseControl.FinishControlNumber)
                    {
                        courseControl.TimeLimitConfig = new GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimeLimit();
                        courseControl.TimeLimitConfig.TimeLimit = templateDetails.BMBOCourseCreationDetails.TimeLimit;
                        switch (templateDetails.BMBOEventType)
                        {
                            case BMBOEventType.BikeO:
                                courseControl.TimeLimitConfig.CourseControlScorePenalty = CourseControl.StandardPenalties.BikeO;
                                break;
                            case BMBOEventType.MBOScore:
                                courseControl.TimeLimitConfig.CourseControlScorePenalty = CourseControl.StandardPenalties.MboScore;
                                break;
                        }
                    }
                }
                // Saves the course with its variant and course controls after every control master
                // has been saved.
                course.SaveAndVariants(transaction);

                //create classes
                foreach (var name in new[] { "A", "E" })
                {
                    // Two classes, A and E, are created on the same course and each saved
                    // separately.
                    var class1 = new Class(course.Event);
                    class1.Course = course;
                    class1.Name = name;
                    class1.Save(transaction);
                }
                afterCreateMessages.Add("Default course created, you need to remember to add the points values.");
            }

            // CreateEventInCombinedEvent passes this event to its callback; CreateCombinedEvent
            // ignores the return value.
            return eventObj;
        }
    }
}
