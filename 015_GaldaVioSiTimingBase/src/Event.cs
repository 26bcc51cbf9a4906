/*
 * Loads, edits, validates and recalculates one event of a combined event, stored as a row of the
 * Event table with one typed DataField object per column. Rows are read by
 * GetEventsForCombinedEvent and registered with the owning CombinedEvent in AfterLoadRecord.
 * Before XML columns are parsed, pre-deserialise hooks rewrite superseded element and attribute
 * names. Most setters on a saved record only raise the in-memory needsRecalcTimes or
 * needsRecalcResults flags. Recalc later resaves downloads and punches and recalculates every
 * class, then clears both flags. The nested EventRetiredFields owns columns the schema patches
 * drop; it converts their values into current fields before save and supplies the patches that
 * GetPatches combines with this class's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.SiTimingBase.CourseControlConfig;
using GaldaVio.SiTimingBase.EventConfig;
using GaldaVio.SiTimingBase.CertificateLayout;
using GaldaVio.SiTimingBase.StartTimeAllocatorConfig;
using GaldaVio.Base;
using GaldaVio.Base.SkinLinks;
using GaldaVio.SiTimingBase.InterClubConfig;
using GaldaVio.SiTimingBase.SeriesResultCalculatorConfig;
using GaldaVio.SiTimingBase.CombinedEventStartCalculatorConfig;
using GaldaVio.Base.SiData;
using System.Drawing;
using GaldaVio.SiTimingBase.TimeOffsetConfig;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using GaldaVio.SiTimingBase.HandicapTypeConfig;
using GaldaVio.SiTimingBase.DisqReasonConfig;
using GaldaVio.SiTimingBase.CategoryTypeConfig;
using Patch = GaldaVio.Data.Database.Patch;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// A row of the Event table that always belongs to exactly one CombinedEvent, passed to every
    /// constructor. It also supplies punch-data settings through IPunchDataConfig. The main rule
    /// for edits: on an existing record, setters for values that affect times or results mark the
    /// record as needing recalculation rather than recalculating at once.
    /// </summary>
    public class Event : DataTable<SiTimingDatabase>, IEventForEventsList, IPunchDataConfig
    {
        /// <summary>
        /// Column length for SeriesName, passed to its DataFieldStringNullable in the constructor.
        /// </summary>
        public const int SeriesNameLength = 30;
        /// <summary>
        /// Column length for SiEntriesReportKey, passed to its DataFieldStringNullable in the
        /// constructor.
        /// </summary>
        public const int SiEntriesReportKeyLength = 12;

        #region Variables

        #region System Variables

        /// <summary>
        /// Owning combined event, set once in the base constructor; it is returned both as
        /// CombinedEvent and as ParentObject.
        /// </summary>
        private CombinedEvent combinedEvent;

        /// <summary>
        /// Set only by NeedsRecalcTimes, from setters of saved records whose change alters punch
        /// times (Date, EarliestPunch, MaxDuration, TimeOffsets). Recalc clears it at its end. It
        /// is not a column, so the flag is lost if this object is dropped before Recalc runs.
        /// </summary>
        private bool needsRecalcTimes;
        /// <summary>
        /// Set by NeedsRecalcResults and cleared with needsRecalcTimes at the end of Recalc. Only
        /// RecalcRequired reads it; Recalc decides whether to resave downloads from its recalcTimes
        /// argument, not from this flag.
        /// </summary>
        private bool needsRecalcResults;
        /// <summary>
        /// Stays null until LazyLoadControlMasters runs. That method ignores the return value of
        /// ControlMaster.GetAllControlsForEvent, so this list changes only through AddControlMaster
        /// and RemoveControlMaster.
        /// </summary>
        private List<ControlMaster> controlMasters;
        /// <summary>
        /// Filled on first read of CourseCache; nothing in this class resets it, so courses added
        /// or removed afterwards are not seen through it.
        /// </summary>
        private Course[] courseCache;
        /// <summary>
        /// Filled on first read of ClassCache from the course cache; nothing in this class resets
        /// it.
        /// </summary>
        private Class[] classCache;
        /// <summary>
        /// Filled on first read of RelayClassCache and never reset in this class.
        /// MaximumCoursesPerEntryToUse reads it, so that property can lag behind later relay class
        /// edits.
        /// </summary>
        private RelayClass[] relayClassCache;

        /// <summary>
        /// Set only by the constructor that takes an entry count column; it stays zero for events
        /// created or loaded any other way.
        /// </summary>
        private int entryCountForEventsList;

        #endregion

        #region Database Fields

        /// <summary>
        /// Holds the columns that later patches drop, plus the code that turns their values into
        /// current fields. It is created first in the constructor because EventConfigPreDeserialise
        /// calls into it.
        /// </summary>
        private EventRetiredFields retiredFields;
        /// <summary>
        /// Foreign key to the owning combined event. Together with combinedEventOrder it forms the
        /// unique index1.
        /// </summary>
        private DataFieldGuid combinedEventID;
        private DataFieldInt combinedEventOrder;
        private DataFieldString name;
        private DataFieldDate date;
        private DataFieldBoolean finalForResults;
        private DataFieldStringNullable seriesName;
        /// <summary>
        /// Holds the int value of ControlNamingModelEnum; the ControlNamingModel property turns it
        /// into a model object.
        /// </summary>
        private DataFieldInt controlNamingModel;
        private DataFieldBoolean lazyPunching;
        /// <summary>
        /// A stored int that the AutoDownloadCourseMatch property reads as true whenever it is
        /// above zero.
        /// </summary>
        private DataFieldInt autoDownloadCourseMatch;
        private DataFieldInt autoDownloadCardMatch;
        private DataFieldBoolean isRelay;
        private DataFieldInt relayResultsSortOrder;
        private DataFieldBoolean useAllocatedStartTimes;
        private DataFieldInt maxDuration;
        private DataFieldText splitsAdvertising;
        private DataFieldXml<CertificateLayout.CertificateLayout> certificatePrintingLayout;
        private DataFieldImageNullable certificateBackground;
        private DataFieldXml<StartTimeAllocatorConfig.StartTimeAllocatorConfig> startTimeAllocatorConfig;
        /// <summary>
        /// Bit flags of ActivityOptions, tested one option at a time by GetActivityOption.
        /// </summary>
        private DataFieldInt activityOptions;
        /// <summary>
        /// Bit flags of SplitsPrintOptions, changed bit by bit through SetSplitsPrintOption.
        /// </summary>
        private DataFieldInt splitsPrintOptions;
        private DataFieldStringNullable messagePrefix;
        private DataFieldStringNullable messageSuffix;
        private DataFieldBoolean enableForceValidResult;
        /// <summary>
        /// Holds the int value of the NumberDownloads enum; SaveValidate checks it against card
        /// reuse, MaxDuration and existing downloads.
        /// </summary>
        private DataFieldInt numberDownloads;
        private DataFieldInt useNonDownloadData;
        private DataFieldBoolean allowCardReuse;
        private DataFieldXml<InterClubConfig.InterClubConfig> interClubConfig;
        private DataFieldIntNullable teamResultSheetNumberCards; // No longer just team size, historical name
        private DataFieldXml<CombinedEventStartCalculatorConfig.CombinedEventStartCalculatorConfig> combinedEventStartTimeCalculatorConfig;
        private DataFieldXml<SeriesResultCalculatorConfig.SeriesResultCalculatorConfig> seriesConfig;
        private DataFieldXml<EventConfig.EventConfig> config;
        private DataFieldBoolean closedOnline;
        private DataFieldIntNullable siEntriesEventId;
        private DataFieldStringNullable siEntriesReportKey;
        private DataFieldStringNullable enduroResultLoaderServiceUrl;
        private DataFieldStringNullable enduroResultLoaderToken;
        private CategoryType.CategoryTypeField relayCategoryTypeConfig;
        private DataFieldBoolean ignorePunchesNotFromThisEvent;
        private DataFieldXml<TimeOffsetConfig.TimeOffsetConfig> timeOffsetConfig;
        private DataFieldBoolean externalSourceTimes;
        private DataFieldXml<SkinLinks> skinLinks;
        private DataFieldText skinCss;
        private DataFieldXml<SkinLinks> skinLinksCombinedEvent;
        private DataFieldText skinCssCombinedEvent;
        private DataFieldBoolean liveEventSms;
        private DataFieldTime punchWindow;
        private DataFieldTimeNullable punchBlockBefore;
        private DataFieldXml<HandicapTypeConfig.HandicapTypeConfig> handicapTypeConfig;
        private DataFieldXml<BibNumberTypeConfig.BibNumberTypeConfig> bibNumberTypeEntryEvent;
        private DataFieldInt maximumCoursesPerEntry;
        /// <summary>
        /// CardType bit flags. Patch 387 fills this column from the retired card5Allowed column.
        /// </summary>
        private DataFieldInt cardTypesAllowed;
        private DataFieldInt resultsInclude;
        private DataFieldXml<DisqReasonConfig.DisqReasonConfig> disqReasonConfig;
        /// <summary>
        /// Time of the earliest accepted punch. Patch 396 fills it from the retired punchEarliest
        /// column, turning null into zero.
        /// </summary>
        private DataFieldTime earliestPunchTime;

        #endregion

        #region Database Constraints

        /// <summary>
        /// Unique index over combinedEventID and combinedEventOrder, so two events in one combined
        /// event cannot share an order number.
        /// </summary>
        private DataIndex index1;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Base constructor used by every other constructor, by loading and by the prototypes. It
        /// creates every column object and points the foreign key at the owner. It does not add the
        /// event to the combined event: the public constructor does that, and so does
        /// AfterLoadRecord for loaded rows.
        /// </summary>
        internal Event(CombinedEvent combinedEvent)
            : base(combinedEvent.Database, "Event", true)
        {
            this.combinedEvent = combinedEvent;
            // Passes the table's earlier name and a patch number to the data layer.
            SetOldTableName("Stage", 149);

            // Must come before config is created. The config field's pre-deserialise hook,
            // EventConfigPreDeserialise, calls retiredFields.ConvertEventConfig.
            retiredFields = new EventRetiredFields(this);
            combinedEventID = new DataFieldGuid(this, "CombinedEventID", combinedEvent);
            combinedEventID.SetOldName("MultiStageID", 151);
            // The key is set right away, so a new record, and the prototype used to build the load
            // query, already refer to the owning combined event.
            combinedEventID.Value = combinedEvent.ID;
            combinedEventOrder = new DataFieldInt(this, "CombinedEventOrder", null, false);
            combinedEventOrder.SetOldName("MultiStageOrder", 153);
            name = new DataFieldString(this, "Name", 50, false);
            date = new DataFieldDate(this, "Date", null, false);
            finalForResults = new DataFieldBoolean(this, "FinalForResults", false, false);
            finalForResults.SetOldName("StageClosed", 155);
            seriesName = new DataFieldStringNullable(this, "SeriesName", SeriesNameLength, false);
            // The default naming model is stored as its enum's int value.
            controlNamingModel = new DataFieldInt(this, "ControlNamingModel", (int)ControlNamingModel.ControlNamingModelEnum.CodeOnly, false);
            lazyPunching = new DataFieldBoolean(this, "LazyPunching", null, false);
            lazyPunching.SetOldName("LazyTeamPunching", 333);
            autoDownloadCourseMatch = new DataFieldInt(this, "AutoDownloadCourseMatch", 1, false);
            autoDownloadCardMatch = new DataFieldInt(this, "AutoDownloadCardMatch", 1, false);
            autoDownloadCardMatch.SetOldName("AutoDownloadCardArchiveMatch", 334);
            isRelay = new DataFieldBoolean(this, "IsRelay", null, false);
            relayResultsSortOrder = new DataFieldInt(this, "RelayResultsSortOrder", (int) RelayTeam.ResultsSort.TotalTimeOnly, false);
            useAllocatedStartTimes = new DataFieldBoolean(this, "UseAllocatedStartTimes", false, false);
            useAllocatedStartTimes.SetOldName("UseStartTimeAllocation", 284);
            maxDuration = new DataFieldInt(this, "MaxDuration", null, false);
            splitsAdvertising = new DataFieldText(this, "SplitsAdvertising");
            // A pre-deserialise hook is given here, and for the other XML columns below. It
            // rewrites the raw text before the typed object is built.
            certificatePrintingLayout = new DataFieldXml<CertificateLayout.CertificateLayout>(this, "CertificatePrintingLayout", "CertificateLayout.xsd", CertificatePrintingLayoutPreDeserialise, null);
            certificateBackground = new DataFieldImageNullable(this, "CertificateBackground", false);
            startTimeAllocatorConfig = new DataFieldXml<StartTimeAllocatorConfig.StartTimeAllocatorConfig>(this, "StartTimeAllocatorConfig", "StartTimeAllocatorConfig.xsd", StartTimeAllocatorConfigPreDeserialise, null);
            activityOptions = new DataFieldInt(this, "ActivityOptions", 0, false);
            activityOptions.SetOldName("SubStageOptions", 203);
            splitsPrintOptions = new DataFieldInt(this, "SplitsPrintOptions", (int)SplitsPrintOptions.None, false);
            messagePrefix = new DataFieldStringNullable(this, "MessagePrefix", 255, false);
            messageSuffix = new DataFieldStringNullable(this, "MessageSuffix", 255, false);
            enableForceValidResult = new DataFieldBoolean(this, "EnableForceValidResult", false, false);
            enableForceValidResult.SetOldName("EnableCreditAll", 332);
            numberDownloads = new DataFieldInt(this, "NumberDownloads", null, false);
            useNonDownloadData = new DataFieldInt(this, "UseNonDownloadData", null, false);
            allowCardReuse = new DataFieldBoolean(this, "AllowCardReuse", null, false);
            interClubConfig = new DataFieldXml<InterClubConfig.InterClubConfig>(this, "InterClubConfig", "InterClubConfig.xsd", InterClubConfigPreDeserialise, null);
            teamResultSheetNumberCards = new DataFieldIntNullable(this, "TeamResultSheetNumberCards", false);
            teamResultSheetNumberCards.SetOldName("MaxTeamSize", 234);
            combinedEventStartTimeCalculatorConfig = new DataFieldXml<CombinedEventStartCalculatorConfig.CombinedEventStartCalculatorConfig>(this, "CombinedEventStartTimeCalculatorConfig", "CombinedEventStartCalculatorConfig.xsd", CombinedEventStartTimeCalculatorConfigPreDeserialise, null);
            combinedEventStartTimeCalculatorConfig.SetOldName("MulitStageStartTimeCalculatorConfig", 154);
            seriesConfig = new DataFieldXml<SeriesResultCalculatorConfig.SeriesResultCalculatorConfig>(this, "SeriesConfig", "SeriesResultCalculatorConfig.xsd", SeriesConfigPreDeserialise, null);
            // The only XML column that also has a post-deserialise hook.
            // EventConfigPostDeserialise replaces a null result with an empty EventConfig.
            config = new DataFieldXml<EventConfig.EventConfig>(this, "Config", "EventConfig.xsd", EventConfigPreDeserialise, EventConfigPostDeserialise);
            closedOnline = new DataFieldBoolean(this, "ClosedOnline", false, false);
            siEntriesEventId = new DataFieldIntNullable(this, "SiEntriesEventId", false);
            siEntriesReportKey = new DataFieldStringNullable(this, "SiEntriesReportKey", SiEntriesReportKeyLength, false);
            enduroResultLoaderServiceUrl = new DataFieldStringNullable(this, "EnduroResultLoaderServiceUrl", 200, false);
            enduroResultLoaderToken = new DataFieldStringNullable(this, "EnduroResultLoaderToken", 50, false);
            relayCategoryTypeConfig = new CategoryType.CategoryTypeField(this, "RelayCategoryTypeConfig", 50);
            ignorePunchesNotFromThisEvent = new DataFieldBoolean(this, "IgnorePunchesNotFromThisEvent", false, false);
            // PatchNumberCreated must match the number that GetPatches uses for this column's
            // CreateField patch. The same pairing holds for the other columns marked below.
            ignorePunchesNotFromThisEvent.PatchNumberCreated = 233;
            timeOffsetConfig = new DataFieldXml<TimeOffsetConfig.TimeOffsetConfig>(this, "TimeOffsetConfig", "TimeOffsetConfig.xsd", null, null);
            timeOffsetConfig.PatchNumberCreated = 242;
            externalSourceTimes = new DataFieldBoolean(this, "ExternalSourceTimes", false, false);
            externalSourceTimes.PatchNumberCreated = 291;
            skinLinks = new DataFieldXml<SkinLinks>(this, "SkinLinks", "SkinLinks.xsd", null, null);
            skinLinks.PatchNumberCreated = 300;
            skinCss = new DataFieldText(this, "SkinCss");
            skinCss.PatchNumberCreated = 300;
            skinLinksCombinedEvent = new DataFieldXml<SkinLinks>(this, "SkinLinksCombinedEvent", "SkinLinks.xsd", null, null);
            skinLinksCombinedEvent.PatchNumberCreated = 300;
            skinCssCombinedEvent = new DataFieldText(this, "SkinCssCombinedEvent");
            skinCssCombinedEvent.PatchNumberCreated = 300;

            liveEventSms = new DataFieldBoolean(this, "LiveEventSms", false, false);
            liveEventSms.PatchNumberCreated = 304;

            // Created by retired patch 325 and filled from the dropped TeamPunchingWindow column,
            // not by a plain CreateField patch in GetPatches.
            punchWindow = new DataFieldTime(this, "PunchWindow", null, false);
            punchWindow.PatchNumberCreated = 325;
            punchBlockBefore = new DataFieldTimeNullable(this, "PunchBlockBefore", false);
            punchBlockBefore.PatchNumberCreated = 325;

            handicapTypeConfig = new DataFieldXml<HandicapTypeConfig.HandicapTypeConfig>(this, "HandicapTypeConfig", "HandicapTypeConfig.xsd", HandicapTypeHelper.PreDeserialise, null);
            handicapTypeConfig.PatchNumberCreated = 342;

            bibNumberTypeEntryEvent = new DataFieldXml<BibNumberTypeConfig.BibNumberTypeConfig>(this, "BibNumberTypeEntryEvent", "BibNumberTypeConfig.xsd", null, null);
            bibNumberTypeEntryEvent.PatchNumberCreated = 352;

            maximumCoursesPerEntry = new DataFieldInt(this, "MaximumCoursesPerEntry", 1, false);
            maximumCoursesPerEntry.PatchNumberCreated = 385;

            cardTypesAllowed = new DataFieldInt(this, "CardTypesAllowed", null, false);
            cardTypesAllowed.PatchNumberCreated = 387;

            resultsInclude = new DataFieldInt(this, "ResultsInclude", (int) ResultsInclude.ThosePresentAtAnyCourseControl, false);
            resultsInclude.PatchNumberCreated = 388;
            disqReasonConfig = new DataFieldXml<DisqReasonConfig.DisqReasonConfig>(this, "DisqReasonConfig", "DisqReasonConfig.xsd", null, null);
            disqReasonConfig.PatchNumberCreated = 388;

            earliestPunchTime = new DataFieldTime(this, "EarliestPunchTime", null, false);
            earliestPunchTime.PatchNumberCreated = 396;

            // Built after both key fields exist, because the index takes the field objects
            // themselves.
            index1 = new DataIndex(this, 1, true, combinedEventID, combinedEventOrder);

            // Makes sure Config is not null on a freshly built object. Code such as
            // AfterLoadRecord and HireCardToBeCollected reads Config members without a null check.
            EventConfigPostDeserialise();
        }

        /// <summary>
        /// Used when events are read together with an extra count column for the events list. A
        /// null count leaves the value at zero. A non-null value must be a boxed int for the cast
        /// to work.
        /// </summary>
        internal Event(CombinedEvent combinedEvent, Database.ReadData.ReadDataField entryEventCountField)
            : this(combinedEvent)
        {
            entryCountForEventsList = 0;
            if (!entryEventCountField.IsNull)
            {
                entryCountForEventsList = (int)entryEventCountField.FieldValue;
            }
        }

        /// <summary>
        /// Creates a new, unsaved event at the given order with a fixed relay flag. It then
        /// registers the event with the combined event, which loaded events do in AfterLoadRecord
        /// instead. SaveValidate later stops the relay flag from changing once the event has been
        /// saved.
        /// </summary>
        public Event(CombinedEvent combinedEvent, int eventOrder, bool isRelay)
            : this(combinedEvent)
        {
            combinedEventOrder.Value = eventOrder;
            this.isRelay.Value = isRelay;

            combinedEvent.AddEvent(this);
        }

        #endregion

        #region Loading & Cloning

        /// <summary>
        /// Reads all events of a saved combined event, ordered by CombinedEventOrder. An unsaved
        /// combined event has no rows, so no query runs. A prototype Event gives the column list
        /// and SQL names. Each row gets a new Event from the factory delegate, and AfterLoadRecord
        /// adds it to the combined event. That is why the result of GetDataSet is not kept.
        /// </summary>
        internal static void GetEventsForCombinedEvent(CombinedEvent combinedEvent)
        {
            if (!combinedEvent.IsNewRecord)
            {
                SqlBuilder sql = new SqlBuilder();
                Event newPrototype = new Event(combinedEvent);
                sql.AddSimpleSelect(newPrototype);
                sql.Append(" WHERE ");
                sql.AddWhereEquals(newPrototype.combinedEventID, combinedEvent.ID );
                sql.Append(" ORDER BY " + newPrototype.combinedEventOrder.SqlName);
                GetDataSet(combinedEvent.Database, sql, delegate { return new Event(combinedEvent); }, null, null);
            }
        }

        /// <summary>
        /// Builds a new Event in the same combined event at the given order and copies field values
        /// with CopyFields, which receives name, date and order as a separate array. The copy is
        /// neither saved nor added to the combined event here.
        /// </summary>
        public static Event Clone(Event existingEvent, int eventOrder)
        {
            Event newEvent = new Event(existingEvent.CombinedEvent);
            newEvent.combinedEventOrder.Value = eventOrder;
            CopyFields(existingEvent, newEvent, new DataField[] { existingEvent.name, existingEvent.date, existingEvent.combinedEventOrder });
            return newEvent;
        }

        /// <summary>
        /// Runs after each row is read. It registers the event with its combined event and turns
        /// any CardModePictures flag into position flags. In a skeleton restore it also blanks
        /// three Config values, so a restored skeleton does not carry them over.
        /// </summary>
        protected override void AfterLoadRecord()
        {
            base.AfterLoadRecord();

            CombinedEvent.AddEvent(this);
            ConvertSplitsPrintOptions();

            if (IsRestoring && CombinedEvent.SkeletonRestore)
            {
                Config.MapRunEventName = null;
                Config.WorkflowItemComplete = null;
                Config.SiCenterEventId = null;
            }
        }

        /// <summary>
        /// Rewrites the raw certificate layout XML before parsing: MultiStage becomes
        /// CombinedEvent, CertificateLayoutItem becomes CertificateItem, and UseSmartPosition true
        /// or false becomes Type Smart or Simple. Null or empty text is returned unchanged.
        /// String.Replace is ordinal and case-sensitive, so only these exact spellings change.
        /// </summary>
        private string CertificatePrintingLayoutPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw))
            {
                if (configRaw.Contains("MultiStage"))
                {
                    configRaw = configRaw.Replace("MultiStage", "CombinedEvent");
                }
                if (configRaw.Contains("CertificateLayoutItem"))
                {
                    configRaw = configRaw.Replace("CertificateLayoutItem", "CertificateItem");
                    // Runs only when item names were renamed, and marks the root with
                    // OldStyleXY="true". The search text includes a trailing space, so only a root
                    // start tag followed by an attribute matches.
                    configRaw = configRaw.Replace("<CertificateLayout ", "<CertificateLayout OldStyleXY=\"true\" ");
                }
                if (configRaw.Contains("UseSmartPosition"))
                {
                    configRaw = configRaw.Replace("UseSmartPosition=\"true\"", "Type=\"Smart\"");
                    configRaw = configRaw.Replace("UseSmartPosition=\"false\"", "Type=\"Simple\"");
                }
            }

            return configRaw;
        }

        /// <summary>
        /// Rewrites the SameEntryOtherStage value to SameEntryOtherEvent, and renames the opening
        /// and closing Event tags to StartTimeAllocatorConfig. Null or empty text is returned
        /// unchanged.
        /// </summary>
        private string StartTimeAllocatorConfigPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw))
            {
                if (configRaw.Contains("SameEntryOtherStage"))
                {
                    configRaw = configRaw.Replace("SameEntryOtherStage", "SameEntryOtherEvent");
                }
                if (configRaw.Contains("<Event"))
                {
                    configRaw = configRaw.Replace("<Event", "<StartTimeAllocatorConfig");
                    configRaw = configRaw.Replace("</Event", "</StartTimeAllocatorConfig");
                }
            }

            return configRaw;
        }

        /// <summary>
        /// Renames two names. It then turns each ResolveDraw attribute into a child element placed
        /// right after the start tag that held it. Example: &lt;InterClubCategory
        /// ResolveDraw="Random" Name="A"&gt;rest becomes &lt;InterClubCategory
        /// Name="A"&gt;&lt;InterClubResolveDraw Type="Random" /&gt;rest. A value of none, in any
        /// letter case, only removes the attribute. Each pass removes one attribute, so the loop
        /// ends.
        /// </summary>
        private string InterClubConfigPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw))
            {
                configRaw = configRaw.Replace("InterClubAgeClass", "InterClubCategory");
                configRaw = configRaw.Replace("PositionWithinCategorySelection", "PositionWithinSelection");

                while (configRaw.Contains("ResolveDraw=\""))
                {
                    // Everything before the attribute name; the start tag is later rebuilt from
                    // this plus what follows the attribute value.
                    string start = configRaw.Substring(0, configRaw.IndexOf("ResolveDraw=\""));
                    string end = configRaw.Substring(start.Length + "ResolveDraw=\"".Length);
                    string drawType = end.Substring(0, end.IndexOf("\""));
                    end = end.Substring(drawType.Length + 1);
                    // The rest of the start tag after the removed attribute, up to and including
                    // its closing angle bracket; it is appended to start so the child element
                    // comes after it.
                    string resolveDrawEnd = end.Substring(0, end.IndexOf(">") + 1);
                    start += resolveDrawEnd;
                    end = end.Substring(resolveDrawEnd.Length);

                    if (drawType.ToLower() != "none")
                    {
                        start = start + "<InterClubResolveDraw Type=\"" + drawType + "\" />";
                    }

                    configRaw = start + end;
                }
            }

            return configRaw;
        }

        /// <summary>
        /// Renames the root and turns element text into a Time attribute on StartTime, BaseTime and
        /// MassStart. For example, &lt;StartTime&gt;10:00&lt;/StartTime&gt; becomes &lt;StartTime
        /// Time="10:00" /&gt;. It also removes IneligibleStartFirst="true", so the parser sees that
        /// attribute as absent. Null or empty text is returned unchanged.
        /// </summary>
        private string CombinedEventStartTimeCalculatorConfigPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw))
            {
                if (configRaw.Contains("MultiStageStartCalculatorConfig"))
                {
                    configRaw = configRaw.Replace("MultiStageStartCalculatorConfig", "CombinedEventStartCalculatorConfig");
                }
                if (configRaw.Contains("<StartTime>"))
                {
                    configRaw = configRaw.Replace("<StartTime>", "<StartTime Time=\"").Replace("</StartTime>", "\" />");
                }
                if (configRaw.Contains("<BaseTime>"))
                {
                    configRaw = configRaw.Replace("<BaseTime>", "<BaseTime Time=\"").Replace("</BaseTime>", "\" />");
                }
                if (configRaw.Contains("<MassStart>"))
                {
                    configRaw = configRaw.Replace("<MassStart>", "<MassStart Time=\"").Replace("</MassStart>", "\" />");
                }
                if (configRaw.Contains("IneligibleStartFirst=\"true\""))
                {
                    configRaw = configRaw.Replace("IneligibleStartFirst=\"true\"", string.Empty);
                }
            }

            return configRaw;
        }

        /// <summary>
        /// Renames the series calculator root and the UseMultiStageResult attribute. It maps
        /// BaseScoreType WinnerOverall and AverageOverall to WinnerCourse and AverageCourse, and
        /// renames SplitTeam and MinimumNumberMustCount. Search strings ending in =" match
        /// attribute names only, not values. Null or empty text is returned unchanged.
        /// </summary>
        private string SeriesConfigPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw))
            {
                if (configRaw.Contains("SeriesResultCalculatorSettings"))
                {
                    configRaw = configRaw.Replace("SeriesResultCalculatorSettings", "SeriesResultCalculatorConfig");
                }
                if (configRaw.Contains("UseMultiStageResult"))
                {
                    configRaw = configRaw.Replace("UseMultiStageResult", "UseCombinedEventResult");
                }
                if (configRaw.Contains("BaseScoreType=\"WinnerOverall\""))
                {
                    configRaw = configRaw.Replace("BaseScoreType=\"WinnerOverall\"", "BaseScoreType=\"WinnerCourse\"");
                }
                if (configRaw.Contains("BaseScoreType=\"AverageOverall\""))
                {
                    configRaw = configRaw.Replace("BaseScoreType=\"AverageOverall\"", "BaseScoreType=\"AverageCourse\"");
                }
                if (configRaw.Contains("SplitTeam=\""))
                {
                    configRaw = configRaw.Replace("SplitTeam=\"", "SplitEntry=\"");
                }
                if (configRaw.Contains("MinimumNumberMustCount=\""))
                {
                    configRaw = configRaw.Replace("MinimumNumberMustCount=\"", "NumEventsToCount=\"");
                }
            }

            return configRaw;
        }

        /// <summary>
        /// Passes the raw text to retiredFields first, so any BeaconMiniMassStart settings are read
        /// before anything is renamed. The three renames run only if StageConfig appears in the
        /// text.
        /// </summary>
        private string EventConfigPreDeserialise(string configRaw)
        {
            retiredFields.ConvertEventConfig(configRaw);

            if (!string.IsNullOrEmpty( configRaw) && configRaw.Contains("StageConfig"))
            {
                configRaw = configRaw.Replace("StageConfig", "EventConfig");
                // Must come before the StageSecondTitle replacement. StageSecondTitle is a
                // substring of MultiStageSecondTitle, so reversing the order would leave
                // MultiEventSecondTitle.
                configRaw = configRaw.Replace("MultiStageSecondTitle", "CombinedEventSecondTitle");
                configRaw = configRaw.Replace("StageSecondTitle", "EventSecondTitle");
            }

            return configRaw;
        }

        /// <summary>
        /// Shared by the constructor and the config field. Config is never null after construction
        /// or after the column is parsed, even when the column holds nothing.
        /// </summary>
        private void EventConfigPostDeserialise()
        {
            if (config.Value == null)
            {
                config.Value = new EventConfig.EventConfig();
            }
        }

        /// <summary>
        /// Classes queued during a restore to be recalculated once all child collections are back.
        /// The Contains check keeps each class in the list at most once.
        /// </summary>
        private List<Class> classesNeedsComplexScoringCoordinationOnRestore = new List<Class>();
        internal void AddClassNeedsComplexScoringCoordinationOnRestore(Class classObj)
        {
            if (!classesNeedsComplexScoringCoordinationOnRestore.Contains(classObj))
            {
                classesNeedsComplexScoringCoordinationOnRestore.Add(classObj);
            }
        }

        /// <summary>
        /// Runs after child collections are restored. The retired fields may first apply a beacon
        /// mini mass start conversion, which itself runs a full Recalc. When that happens the
        /// queued class recalculations are skipped. The queue is cleared either way, so the next
        /// restore starts empty.
        /// </summary>
        protected override void AfterRestoredCollectionsRestore(Database.TransactionFailDelegate transactionFail, string action)
        {
            base.AfterRestoredCollectionsRestore(transactionFail, action);

            // Note: if you changed the currently restoring field (for example convert ControlNamings -> ControlNamingModel)
            // you probably don't want the further code to then kick off as it will cause it to crash.
            bool restoringFieldChanged = retiredFields.AfterRestoredCollectionsRestore(transactionFail);

            if (!restoringFieldChanged)
            {
                foreach (Class classObj in classesNeedsComplexScoringCoordinationOnRestore)
                {
                    classObj.Recalc(transactionFail);
                }
            }

            classesNeedsComplexScoringCoordinationOnRestore.Clear();
        }

        /// <summary>
        /// Each DataCollection groups three delegates for one child record type: a factory for a
        /// blank record, a loader for all records of this event, and a lookup by ID. A new array is
        /// built each time the property is read.
        /// </summary>
        public override DataCollection[] Collections
        {
            get
            {
                return new DataCollection[]
                {
                    new DataCollection(
                        delegate
                        {
                            return new EventLogo(this);
                        },
                        delegate
                        {
                            return EventLogo.GetAllLogos(this);
                        },
                        delegate(Guid id)
                        {
                            return EventLogo.GetById(this, id);
                        }
                    ),
                    new DataCollection(
                        delegate
                        {
                            return new ControlMaster(this, true);
                        },
                        delegate
                        {
                            return ControlMasters;
                        },
                        GetControlMasterById
                    ),
                    new DataCollection(
                        delegate
                        {
                            return new Course(this);
                        },
                        delegate
                        {
                            return Course.GetCoursesForEvent(this);
                        },
                        delegate(Guid id)
                        {
                            return Course.GetById(this, id);
                        }
                    ),
                    new DataCollection(
                        delegate
                        {
                            return new Class(this);
                        },
                        delegate
                        {
                            return Class.GetClassesForEvent(this);
                        },
                        delegate(Guid id)
                        {
                            return Class.GetById(this, id);
                        }
                    ),
                    new DataCollection(
                        retiredFields.GetOldMiniMassStartPrototype,
                        delegate
                        {
                            return new DataTable[] { };
                        },
                        delegate(Guid id)
                        {
                            return null;
                        }
                    ),
                    new DataCollection(
                        delegate
                        {
                            return new Download(this);
                        },
                        delegate
                        {
                            return Download.GetAllForEventFast(this);
                        },
                        delegate(Guid id)
                        {
                            return Download.GetById(this, id);
                        }
                    ),
                    new DataCollection(
                        delegate
                        {
                            return new NonDownloadPunch(this);
                        },
                        delegate
                        {
                            NonDownloadPunch[] punches = NonDownloadPunch.GetAllForEvent(this);
                            // Non-download punches are returned in time order, using
                            // PunchBase.CompareTimeOrder, not in query order.
                            Array.Sort<NonDownloadPunch>(punches, PunchBase.CompareTimeOrder);
                            return punches;
                        },
                        delegate(Guid id)
                        {
                            return NonDownloadPunch.GetById(this, id);
                        }
                    ),
                    new DataCollection(
                        delegate
                        {
                            return new RelayClass(this);
                        },
                        delegate
                        {
                            return RelayClass.GetClassesForEvent(this);
                        },
                        delegate(Guid id)
                        {
                            return RelayClass.GetById(this, id);
                        }
                    ),
                    new DataCollection(
                        delegate
                        {
                            return new RelayTeam(this);
                        },
                        delegate
                        {
                            return RelayTeam.GetAllTeams(this);
                        },
                        delegate(Guid id)
                        {
                            return RelayTeam.GetById(this, id);
                        }
                    ),
                    new DataCollection(
                        delegate
                        {
                            return new EntryEvent(this);
                        },
                        delegate
                        {
                            EntryEvent[] entries = EntryEvent.GetAllEntriesOnEventSiCardJoin(this);
                            // Relay entries are sorted by bib number. When more than one course
                            // per entry is used, entries are sorted by EntryOrder. Otherwise the
                            // query order is kept.
                            if (IsRelay)
                            {
                                Array.Sort(entries, new EntryEvent.EntryEventSorter(this, EntryEvent.SortOrder.BibNumber));
                            }
                            else if (MaximumCoursesPerEntryToUse > 1)
                            {
                                Array.Sort(entries, delegate(EntryEvent x, EntryEvent y) { return x.EntryOrder.CompareTo(y.EntryOrder); });
                            }

                            return entries;
                        },
                        delegate(Guid id)
                        {
                            return EntryEvent.GetById(this, id);
                        }
                    ),
                    new DataCollection(
                        delegate
                        {
                            return new TelemetryDevice(this);
                        },
                        delegate
                        {
                            return TelemetryDevice.GetForEvent(this);
                        },
                        delegate(Guid id)
                        {
                            return TelemetryDevice.GetById(this, id);
                        }
                    )
                };
            }
        }

        protected override bool ShouldRestoreFieldValue(DataField field)
        {
            bool result = base.ShouldRestoreFieldValue(field);

            // When restoring just the skeleton of a CombinedEvent, do not
            // restore certain freshly changed fields.
            if (CombinedEvent.SkeletonRestore)
            {
                // Only these five fields are held back in a skeleton restore; for every other
                // field the base decision stands.
                if (field == finalForResults ||
                    field == closedOnline ||
                    field == enduroResultLoaderServiceUrl ||
                    field == enduroResultLoaderToken ||
                    field == timeOffsetConfig)
                {
                    result = false;
                }
            }

            return result;
        }

        #endregion

        #region Replication

        protected override void ReplicationRestoreCheck()
        {
            // The base check runs first. An event closed online then fails with an
            // ApplicationException even if the base check passed.
            base.ReplicationRestoreCheck();

            if (ClosedOnline)
            {
                throw new ApplicationException("Replication is not permitted as the event has been closed online.");
            }
        }

        protected override bool? ShouldReplicate
        {
            get
            {
                // Only the AllTwoWay mode overrides the base decision, and then it replicates
                // unless the event is closed online.
                if (CombinedEvent.ReplicationMode != null &&
                    CombinedEvent.ReplicationMode == ReplicationMode.AllTwoWay)
                {
                    return !ClosedOnline;
                }

                return base.ShouldReplicate;
            }
        }

        /// <summary>
        /// True only in PunchesAndDownloads replication mode while the event is not closed online;
        /// false when there is no mode.
        /// </summary>
        internal bool IsReplicatePunchesAndDownloads
        {
            get
            {
                if (CombinedEvent.ReplicationMode != null &&
                    CombinedEvent.ReplicationMode == ReplicationMode.PunchesAndDownloads)
                {
                    return !ClosedOnline;
                }

                return false;
            }
        }

        #region SelectedRestrictedProperties
        /// <summary>
        /// Gives other types, through the internal interface, access to the mini mass start and
        /// precedence conversion members of the private EventRetiredFields class.
        /// </summary>
        internal IEventRetiredFields RetiredFields
        {
            get
            {
                return retiredFields;
            }
        }
        #endregion

        #region Selective Replication

        protected override ReplicationField FieldReplicationValueSave(DataField field, bool isBackup)
        {
            // ClosedOnline should not be replicated.
            if (field == closedOnline)
            {
                // closedOnline gets null instead of a ReplicationField; every other field goes to
                // the base method.
                return null;
            }

            return base.FieldReplicationValueSave(field, isBackup);
        }

        #endregion

        #endregion

        #region Public Properties

        protected override DataTable ParentObject
        {
            get { return combinedEvent; }
        }

        Guid IEventForEventsList.ID
        {
            get { return ID; }
        }

        public CombinedEvent CombinedEvent
        {
            get { return combinedEvent; }
        }

        public int CombinedEventOrder
        {
            get { return combinedEventOrder.Value; }
            set { combinedEventOrder.Value = value; }
        }

        public string Name
        {
            get { return name.Value; }
            set { name.Value = value; }
        }

        /// <summary>
        /// On a saved record, a different date marks times for recalculation. The check runs before
        /// the assignment, so it compares against the old value. Date is the base that
        /// FormatTimespanTimeOfDayInternal and TimeNowTimeOfDay add time-of-day values to.
        /// </summary>
        public Date Date
        {
            get { return date.Value; }
            set
            {
                if (!IsNewRecord && (value != this.Date))
                {
                    NeedsRecalcTimes();
                }

                date.Value = value;
            }
        }

        /// <summary>
        /// A single event is shown with the combined event's name, any other event with its own
        /// name. The date goes in parentheses after it, and single events also get the connection
        /// legend. Example: an event named Day 2 in a multi-event combined event gives Day 2
        /// followed by the smart date in parentheses.
        /// </summary>
        public override string RecordRepresentation
        {
            get
            {
                string result;
                if (CombinedEvent.IsSingleEvent)
                {
                    result = CombinedEvent.Name;
                }
                else
                {
                    result = Name;
                }
                result += " (" + Date.ToSmartString() + ")";
                if (CombinedEvent.IsSingleEvent)
                {
                    result += GaldaVio.Data.Database.ConnectionLegend(base.Database.ConnectionString, true);
                }
                return result;
            }
        }

        public bool FinalForResults
        {
            get { return finalForResults.Value; }
            set { finalForResults.Value = value; }
        }

        public bool ClosedOnline
        {
            // Read-only here; only ToggleCloseOnline changes it.
            get { return closedOnline.Value; }
        }

        public int EntryCountForEventsList
        {
            get { return entryCountForEventsList; }
        }

        /// <summary>
        /// Flips closedOnline and saves in one transaction; failures go to failDelegate. Two calls
        /// in a row bring back the first value.
        /// </summary>
        public void ToggleCloseOnline(Database.TransactionFailDelegate failDelegate)
        {
            base.Database.RunTransaction
            (
                delegate(DataTransaction transaction)
                {
                    closedOnline.Value = !ClosedOnline;
                    base.Save(transaction, false, false);
                },
                null,
                failDelegate
            );
        }

        public string SeriesName
        {
            get { return seriesName.Value; }
            set { seriesName.Value = value; }
        }

        public bool AutoDownloadCourseMatch
        {
            // Any stored value above zero reads as true; the setter writes only 1 or 0.
            get { return autoDownloadCourseMatch.Value > 0; }
            set { autoDownloadCourseMatch.Value = value ? 1 : 0; }
        }

        public CardMatchMode AutoDownloadCardMatch
        {
            get { return (CardMatchMode)autoDownloadCardMatch.Value; }
            set { autoDownloadCardMatch.Value = (int) value; }
        }

        /// <summary>
        /// None is always possible. Archive needs a minimum of one competitor and competitor names
        /// that do not come from entry names. EntryThenArchive also needs AllowCardReuse. Any other
        /// mode returns false.
        /// </summary>
        public bool AutoDownloadCardMatchPossible(CardMatchMode mode)
        {
            bool minNumberCompetitorsIsOne = CombinedEvent.MinNumberCompetitors == 1;
            bool competitorNameDoesNotUseEntryNames = !CombinedEvent.NameStyleType.UseEntryNames(1);

            switch (mode)
            {
                case CardMatchMode.None:
                    return true;

                case CardMatchMode.Archive:
                    return minNumberCompetitorsIsOne && competitorNameDoesNotUseEntryNames;

                case CardMatchMode.EntryThenArchive:
                    return minNumberCompetitorsIsOne && 
                            competitorNameDoesNotUseEntryNames && 
                            AllowCardReuse;

                default:
                    return false;
            }
        }

        public bool IsRelay
        {
            // No setter: the relay flag is fixed by the public constructor or by the stored row.
            get { return isRelay.Value; }
        }

        public bool UseAllocatedStartTimes
        {
            get
            {
                return useAllocatedStartTimes.Value;
            }
            set
            {
                useAllocatedStartTimes.Value = value;
            }
        }

        public ActivityOptions AllActivityOptions
        {
            get
            {
                return (ActivityOptions)activityOptions.Value;
            }
            set
            {
                activityOptions.Value = (int)value;
            }
        }
        public bool GetActivityOption(ActivityOptions option)
        {
            // True when any bit of option is set. With a multi-bit option this means any one of
            // its bits: option 6 against stored 2 gives 2 & 6 = 2, so true.
            return (activityOptions.Value & (int)option) > 0;
        }

        /// <summary>
        /// Punching by any team member will appear to other members of the team. 
        /// </summary>
        public bool LazyPunching
        {
            // Stored boolean read directly.
            get { return lazyPunching.Value; }
            set
            {
                // On a saved record, a change marks results for recalculation; new records never
                // mark it.
                if (!IsNewRecord && (value != LazyPunching))
                {
                    NeedsRecalcResults();
                }

                lazyPunching.Value = value;
            }
        }

        public bool CanShowCompetitorRepresentationOnSplit
        {
            get
            {
                // All three must hold: cards go to a specific competitor, an entry can have more
                // than one competitor, and lazy punching is on.
                return CombinedEvent.CardAllocation.SpecificCompetitor
                    && CombinedEvent.MaxNumberCompetitors > 1
                    && LazyPunching;
            }
        }

        public TimeSpan PunchWindow
        {
            get { return punchWindow.Value; }
            set
            {
                // On a saved record, a different window marks results for recalculation.
                if (!IsNewRecord && (value != PunchWindow))
                {
                    NeedsRecalcResults();
                }

                punchWindow.Value = value;
            }
        }

        /// <summary>
        /// Setting ORs the option's bits in. Clearing uses XOR only after GetSplitsPrintOption
        /// reports the option set; XOR on an unset single-bit option would turn it on.
        /// </summary>
        public void SetSplitsPrintOption(SplitsPrintOptions option, bool value)
        {
            if (value)
            {
                splitsPrintOptions.Value |= (int)option;
            }
            else
            {
                if (GetSplitsPrintOption(option))
                {
                    splitsPrintOptions.Value ^= (int)option;
                }
            }
        }

        public bool GetSplitsPrintOption(SplitsPrintOptions option)
        {
            return (splitsPrintOptions.Value & (int)option) > 0;
        }

        /// <summary>
        /// The setter runs ConvertSplitsPrintOptions right away, so an incoming CardModePictures
        /// bit never stays stored.
        /// </summary>
        public SplitsPrintOptions AllSplitsPrintOptions
        {
            get
            {
                return (SplitsPrintOptions)splitsPrintOptions.Value;
            }
            set
            {
                splitsPrintOptions.Value = (int)value;
                ConvertSplitsPrintOptions();
            }
        }

        /// <summary>
        /// When CardModePictures is set, its value is subtracted, which works only because the bit
        /// is known to be set. Two flags from SplitsPrintOptionPosition are then set in its place,
        /// differing only in the second constructor argument. Called after load and from the
        /// AllSplitsPrintOptions setter.
        /// </summary>
        private void ConvertSplitsPrintOptions()
        {
            if ((splitsPrintOptions.Value & (int)SplitsPrintOptions.CardModePictures) > 0)
            {
                splitsPrintOptions.Value -= (int)SplitsPrintOptions.CardModePictures;

                SetSplitsPrintOption(
                    new SplitsPrintOptionPosition(this, false, false, false, false).ToSplitsPrintOption(),
                    true);
                SetSplitsPrintOption(
                    new SplitsPrintOptionPosition(this, true, false, false, false).ToSplitsPrintOption(),
                    true);
            }
        }

        public string SplitsAdvertising
        {
            get { return splitsAdvertising.Value; }
            set { splitsAdvertising.Value = value; }
        }

        public string CertificateLayoutRaw
        {
            // Raw XML text of the certificate layout column; CertificateLayout gives the parsed
            // object and CertificateLayoutErrors the parse errors from the same field.
            get { return certificatePrintingLayout.RawValue; }
            set { certificatePrintingLayout.RawValue = value; }
        }

        public CertificateLayout.CertificateLayout CertificateLayout
        {
            get { return certificatePrintingLayout.Value; }
        }

        public string[] CertificateLayoutErrors
        {
            get { return certificatePrintingLayout.DeserialiseErrors; }
        }

        public Image CertificateBackground
        {
            get
            {
                return certificateBackground.ValueAsImage;
            }

            set
            {
                certificateBackground.ValueAsImage = value;
            }
        }

        public TimeSpan EarliestPunch
        {
            get { return earliestPunchTime.Value; }
            set
            {
                // On a saved record, a different earliest punch marks times for recalculation.
                if (!IsNewRecord && (value != EarliestPunch))
                {
                    NeedsRecalcTimes();
                }
                earliestPunchTime.Value = value;
            }
        }

        public MaxDuration MaxDuration
        {
            get { return (MaxDuration)maxDuration.Value; }
            set
            {
                // On a saved record, a change marks times for recalculation. MaxDuration also
                // controls NeedDateOnTimeOfDay and the Card 5 and card reuse checks in
                // SaveValidate.
                if (!IsNewRecord && (value != MaxDuration))
                {
                    NeedsRecalcTimes();
                }

                maxDuration.Value = (int)value;
            }
        }

        public string MessagePrefix
        {
            get { return messagePrefix.Value; }
            set { messagePrefix.Value = value; }
        }

        public string MessageSuffix
        {
            get { return messageSuffix.Value; }
            set { messageSuffix.Value = value; }
        }

        public TimeSpan? BlockPunchesBefore
        {
            get { return punchBlockBefore.Value; }
            set
            {
                // New records never mark a recalculation. On saved records, results are marked
                // when the value goes from null to set or back, or when both are set and differ.
                // Examples: null to 5 minutes marks; 5 to 5 does not; 5 to null marks.
                if (!IsNewRecord)
                {
                    //change in recalc required state
                    if ((value != null) != (BlockPunchesBefore != null) ||
                        ((value != null) && (value != BlockPunchesBefore)))
                    {
                        NeedsRecalcResults();
                    }
                }

                punchBlockBefore.Value = value;
            }
        }
        public string StartTimeAllocatorConfigRaw
        {
            // Raw XML text of the start time allocator column, next to the parsed
            // StartTimeAllocatorConfig and its errors.
            get { return startTimeAllocatorConfig.RawValue; }
            set { startTimeAllocatorConfig.RawValue = value; }
        }

        public StartTimeAllocatorConfig.StartTimeAllocatorConfig StartTimeAllocatorConfig
        {
            get { return startTimeAllocatorConfig.Value; }
            set { startTimeAllocatorConfig.Value = value; }
        }

        public string[] StartTimeAllocatorConfigErrors
        {
            get { return startTimeAllocatorConfig.DeserialiseErrors; }
        }

        public string InterClubConfigRaw
        {
            // Raw XML of the inter-club column; InterClubConfigPreDeserialise rewrites it before
            // InterClubConfig is parsed.
            get { return interClubConfig.RawValue; }
            set { interClubConfig.RawValue = value; }
        }

        public InterClubConfig.InterClubConfig InterClubConfig
        {
            get { return interClubConfig.Value; }
        }

        public string[] InterClubConfigErrors
        {
            get { return interClubConfig.DeserialiseErrors; }
        }

        public string SeriesConfigRaw
        {
            // Raw XML of the series column; CanDoSeriesResults tests this text for emptiness
            // rather than the parsed object.
            get { return seriesConfig.RawValue; }
            set { seriesConfig.RawValue = value; }
        }

        public SeriesResultCalculatorConfig.SeriesResultCalculatorConfig SeriesConfig
        {
            get { return seriesConfig.Value; }
        }

        public string[] SeriesConfigErrors
        {
            get { return seriesConfig.DeserialiseErrors; }
        }

        public bool CanDoSeriesResults
        {
            get { 
                    // Needs a series name, non-empty series XML, and at least one membership type
                    // on the combined event.
                    return !String.IsNullOrEmpty(SeriesName) &&
                    !String.IsNullOrEmpty(SeriesConfigRaw) &&
                    (CombinedEvent.MembershipTypes.Length > 0);

            }
        }

        public string CombinedEventStartTimeCalculatorConfigRaw
        {
            // Raw XML of the combined event start time calculator column; the typed value and
            // errors follow below.
            get { return combinedEventStartTimeCalculatorConfig.RawValue; }
            set { combinedEventStartTimeCalculatorConfig.RawValue = value; }
        }

        public string[] CombinedEventStartTimeCalculatorConfigErrors
        {
            get { return combinedEventStartTimeCalculatorConfig.DeserialiseErrors; }
        }

        public CombinedEventStartCalculatorConfig.CombinedEventStartCalculatorConfig CombinedEventStartTimeCalculatorConfig
        {
            get { return combinedEventStartTimeCalculatorConfig.Value; }
        }

        #region Bib Number type details

        public BibNumberTypeConfig.BibNumberTypeConfig BibNumberTypeEntryEvent
        {
            // Event-level bib number configuration, checked by BibNumberTypeValidatorEntryEvent in
            // SaveValidate when it changes on a saved record.
            get { return bibNumberTypeEntryEvent.Value; }
            set { bibNumberTypeEntryEvent.Value = value; }
        }

        public bool BibNumberApplies(bool forPublic)
        {
            // True when EntryEvent.BibNumberTypeLabel returns a non-empty label for the public or
            // non-public view.
            return (!String.IsNullOrEmpty(EntryEvent.BibNumberTypeLabel(this, forPublic)));
        }

        public bool BibNumberEntryEventOnlyApplies
        {
            // True when an event-level bib configuration exists, and always true for relays.
            get { return (BibNumberTypeEntryEvent != null) || IsRelay; }
        }

        #endregion

        public ResultsInclude ResultsInclude
        {
            get { return (ResultsInclude) resultsInclude.Value; }
            set { resultsInclude.Value = (int) value; }
        }

        public DisqReasonConfig.DisqReasonConfig DisqReasonConfig
        {
            get { return disqReasonConfig.Value; }
            set
            {
                // New records never mark a recalculation. Otherwise the new value is serialised
                // and compared as text with the stored raw XML, so any text difference marks
                // results for recalculation.
                if (!IsNewRecord)
                {
                    //change in recalc required state
                    if (XmlSerialisationHelper.Serialise(value) != disqReasonConfig.RawValue)
                    {
                        NeedsRecalcResults();
                    }
                }

                disqReasonConfig.Value = value;
            }
        }

        public ControlNamingModel ControlNamingModel
        {
            // Converts the stored enum int to a model object with GetControlNamingModel.
            get
            {
                return ControlNamingModel.GetControlNamingModel((ControlNamingModel.ControlNamingModelEnum)controlNamingModel.Value);
            }
            set
            {
                // On a saved record, a model that is not equal to the current one marks results
                // for recalculation. The value must not be null, because its
                // ControlNamingModelValue is read to store it.
                if (!IsNewRecord && value != ControlNamingModel)
                {
                    NeedsRecalcResults();
                }
                controlNamingModel.Value = (int)(value.ControlNamingModelValue);
            }
        }

        public bool LiveEventSms
        {
            get { return liveEventSms.Value; }
            set { liveEventSms.Value = value; }
        }

        public bool EnableForceValidResult
        {
            get { return enableForceValidResult.Value; }
            set { enableForceValidResult.Value = value; }
        }

        public RelayTeam.ResultsSort RelayResultsSortOrder
        {
            get { return (RelayTeam.ResultsSort)relayResultsSortOrder.Value; }
            set { relayResultsSortOrder.Value = (int)value; }
        }

        public EventConfig.EventConfig Config
        {
            get { return config.Value; }
        }

        public bool HireCardToBeCollected(string hireCardOrganisationName)
        {
            // If there are no organisations selected, then all hire cards will be shown as to be collected
            if (Config.HireCardOrganisation == null || Config.HireCardOrganisation.Length == 0)
            {
                // The names compared in the loop below use exact, case-sensitive equality, so a
                // name that differs only in letter case counts as not found.
                return true;
            }

            foreach (EventConfig.EventConfigHireCardOrganisation organisationName in Config.HireCardOrganisation)
            {
                if (organisationName.Name == hireCardOrganisationName)
                {
                    return true;
                }
            }

            // If the hire card organisation wasn't found in the list, then we assume it was deselected, and it will not be shown as to be collected
            return false;
        }

        #region Category Type

        public CategoryType RelayCategoryType
        {
            get
            {
                // Parsed category type from the CategoryTypeField wrapper;
                // RelayCategoryResultsType tests it for null.
                return relayCategoryTypeConfig.CategoryType;
            }
        }

        public CategoryTypeConfig.CategoryTypeConfig RelayCategoryTypeConfig
        {
            set
            {
                // Write-only; the stored text can be read back through RelayCategoryTypeConfigRaw.
                relayCategoryTypeConfig.Value = value;
            }
        }

        public string RelayCategoryTypeConfigRaw
        {
            get
            {
                return relayCategoryTypeConfig.RawValue;
            }
        }

        public CategoryResultsType? RelayCategoryResultsType
        {
            get
            {
                // With no category type there is no results type; when one is configured the
                // result is always Strict.
                if (RelayCategoryType == null)
                {
                    return null;
                }

                return CategoryResultsType.Strict;
            }
        }

        #endregion

        public bool IgnorePunchesNotFromThisEvent
        {
            get { return ignorePunchesNotFromThisEvent.Value; }
            set
            {
                // On a saved record, a change marks results for recalculation.
                if (!IsNewRecord && (value != ignorePunchesNotFromThisEvent.Value))
                {
                    NeedsRecalcResults();
                }

                ignorePunchesNotFromThisEvent.Value = value; 
            }
        }

        /// <summary>
        /// Joins the parts that apply with a comma and a space: Provisional Results when not final,
        /// the formatted replication mode name, and HTML Generating when a generation frequency is
        /// set. With none, it returns an empty string. Example: not final, no replication, HTML on
        /// gives Provisional Results, HTML Generating.
        /// </summary>
        public string StatusMessage()
        {
            List<string> results = new List<string>();

            if (!FinalForResults)
            {
                results.Add("Provisional Results");
            }

            if (CombinedEvent.ReplicationMode != null)
            {
                results.Add(CommonFunctions.FormatEnumName(CombinedEvent.ReplicationMode.Value.ToString()));
            }

            if (CombinedEvent.HtmlGenerationFrequency != null)
            {
                results.Add("HTML Generating");
            }

             return string.Join(", ", results.ToArray());
        }

        public string TimeFormatPunchData
        {
            // The combined event's calculation time format is used for punch data.
            get { return CombinedEvent.TimeFormat(TimeFormatType.Calculation); }
        }

        public string FormatTimespanTimeOfDay(TimeFormatType timeFormatType, TimeSpan? timeSpan, bool forCSV = false)
        {
            // Uses the combined event's time-of-day format for the given type, then the shared
            // formatting below.
            return FormatTimespanTimeOfDayInternal(timeSpan, combinedEvent.TimeFormatTimeOfDay(timeFormatType), forCSV);
        }

        //this one always uses minutes - since that's the raw level we get punches at - and is only used for estimate times
        public string FormatTimespanTimeOfDayEstimate(TimeSpan? timeSpan)
        {
            // Fixed hours-and-minutes format, with no CSV layout.
            return FormatTimespanTimeOfDayInternal(timeSpan, "HH:MM", false);
        }

        /// <summary>
        /// Day and Stopwatch events format the time span alone. Other events return ----- for an
        /// unknown time; otherwise they add the span to Date and put a day in front, the short date
        /// for CSV or the abbreviated day name. Example: 25:30:00 on an event dated on a Friday
        /// gives Sat then 01:30 in timeFormat.
        /// </summary>
        private string FormatTimespanTimeOfDayInternal(TimeSpan? timeSpan, string timeFormat, bool forCSV)
        {
            if (!NeedDateOnTimeOfDay)
            {
                //we can just return the timespan formatted as it is
                return timeSpan.TimeSpanToTime(timeFormat);
            }
            else if (timeSpan == null)
            {
                //unknown time on multi-day event
                return "-----";
            }
            else
            {
                //we need to add the date on
                DateTime timeOfDay = Date + timeSpan.Value;
                //put the day first followed by the number
                if (forCSV)
                {
                    return timeOfDay.Date.ToShortDateString() + " " + ((TimeSpan?)timeOfDay.TimeOfDay).TimeSpanToTime(timeFormat);
                }

                return timeOfDay.Date.ToString("ddd") + " " + ((TimeSpan?)timeOfDay.TimeOfDay).TimeSpanToTime(timeFormat);
            }
        }

        public bool NeedDateOnTimeOfDay
        {
            get
            {
                // Only Day and Stopwatch durations leave the date off; every other duration needs
                // it.
                switch (MaxDuration)
                {
                    case MaxDuration.Day:
                    case MaxDuration.Stopwatch:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public bool ManualEvent
        {
            // Manual means no downloads and no non-download data.
            get { return (NumberDownloads == NumberDownloads.Zero) && (UseNonDownloadData == UseNonDownloadData.No); }
        }

        public bool EventStarted
        {
            get
            {
                // Any stored download or non-download punch counts as started. Each read runs
                // these count queries again.
                if (Download.GetDownloadCountEvent(this) > 0 ||
                    NonDownloadPunch.GetPunchCountEvent(this) > 0)
                {
                    return true;
                }
                else if (ManualEvent && EntryEvent.GotAnyManualValues(this))
                {
                    return true;
                }

                return false;
            }
        }

        public NumberDownloads NumberDownloads
        {
            get { return (NumberDownloads)numberDownloads.Value; }
            set
            {
                // Unlike most setters, this one also marks a recalculation on new records. The
                // value is written, and results marked, whenever the field is not yet initialised
                // or the value differs.
                if (!numberDownloads.IsInitialised || value != NumberDownloads)
                {
                    numberDownloads.Value = (int)value;
                    NeedsRecalcResults();
                }
            }
        }

        public UseNonDownloadData UseNonDownloadData
        {
            get { return (UseNonDownloadData)useNonDownloadData.Value; }
            set
            {
                // Same rule as NumberDownloads: the first assignment always writes and marks
                // results, later ones only when the value changes.
                if (!useNonDownloadData.IsInitialised || value != UseNonDownloadData)
                {
                    useNonDownloadData.Value = (int)value;
                    NeedsRecalcResults();
                }
            }
        }

        public bool AllowCardReuse
        {
            get { return allowCardReuse.Value; }
            set { allowCardReuse.Value = value; }
        }

        //per individual (non-relay)
        public int MaximumCoursesPerEntryNonRelay
        {
            // Stored courses-per-entry count for individual events; MaximumCoursesPerEntryToUse
            // ignores it for relays.
            get { return maximumCoursesPerEntry.Value; }
            set{
                maximumCoursesPerEntry.Value = value;
            }
        }

        //used to set how many rows per entry model (there might by more than one course per row in the latter case)
        public int MaximumCoursesPerEntryToUse
        {
            // For relays, returns the largest MaxLegsPerEntryMaster among cached relay classes,
            // and never less than 1. Classes with 2 and 4 give 4; no classes give 1. Other events
            // return the stored value.
            get {
                if (IsRelay)
                {
                    //loop through all the relay classes - and find the greatest number of MaxLegsPerEntryMaster in a single entry (other entries will have fewer or equal legs)
                    int maxLegsPerEntryMasterAcrossAllClasses = 1;
                    foreach (RelayClass cls in RelayClassCache)
                    {
                        maxLegsPerEntryMasterAcrossAllClasses = Math.Max(maxLegsPerEntryMasterAcrossAllClasses, cls.MaxLegsPerEntryMaster);
                    }
                    return maxLegsPerEntryMasterAcrossAllClasses;
                }

                return MaximumCoursesPerEntryNonRelay;            
            }
        }
        
        public bool IsSingleEventAndSingleCoursePerEntry
        {
            get
            {
                // Both conditions must hold: a single-event combined event and one course per
                // entry.
                return (CombinedEvent.IsSingleEvent) && (MaximumCoursesPerEntryToUse == 1);
            }
        }


        public CardType CardTypesAllowed
        {
            // CardType flag set; SaveValidate blocks removing a type that entries already use.
            get { return (CardType)cardTypesAllowed.Value; }
            set { cardTypesAllowed.Value = (int) value; }
        }

        public int? TeamResultSheetNumberCards
        {
            // Nullable count stored in a column whose SQL name was renamed by patch 234.
            get { return teamResultSheetNumberCards.Value; }
            set { teamResultSheetNumberCards.Value = value; }
        }

        public int? SiEntriesEventId
        {
            get { return siEntriesEventId.Value; }
            set { siEntriesEventId.Value = value; }
        }

        public string SiEntriesReportKey
        {
            get { return siEntriesReportKey.Value; }
            set { siEntriesReportKey.Value = value; }
        }

        public string EnduroResultLoaderServiceUrl
        {
            get { return enduroResultLoaderServiceUrl.Value; }
        }

        public string EnduroResultLoaderToken
        {
            get { return enduroResultLoaderToken.Value; }
        }

        /// <summary>
        /// The only way to set the two loader values; they are always written together.
        /// </summary>
        public void SetEnduroResultLoaderParameters(string serviceUrl, string token)
        {
            this.enduroResultLoaderServiceUrl.Value = serviceUrl;
            this.enduroResultLoaderToken.Value = token;
        }

        public TimeOffsetConfig.TimeOffset[] TimeOffsets
        {
            get
            {
                // Returns an empty array rather than null when there is no config or no offsets,
                // so AdjustPunchTime can loop over it directly.
                if (timeOffsetConfig.Value == null ||
                    timeOffsetConfig.Value.TimeOffset == null)
                {
                    return new TimeOffsetConfig.TimeOffset[] { };
                }

                return timeOffsetConfig.Value.TimeOffset;
            }
            set
            {
                // The raw text is captured before the change, and times are marked for
                // recalculation only if the serialised text differs. This applies to new records
                // too. A null or empty array clears the config; otherwise a new config wraps the
                // given array.
                string oldRaw = timeOffsetConfig.RawValue;
                if (value == null || value.Length == 0)
                {
                    timeOffsetConfig.Value = null;
                }
                else
                {
                    timeOffsetConfig.Value = new TimeOffsetConfig.TimeOffsetConfig();
                    timeOffsetConfig.Value.TimeOffset = value;
                }

                if (timeOffsetConfig.RawValue != oldRaw)
                {
                    NeedsRecalcTimes();
                }
            }
        }

        public bool ExternalSourceTimes
        {
            get { return externalSourceTimes.Value; }
            set { externalSourceTimes.Value = value; }
        }

        #region Handicap Type

        public HandicapTypeConfig.HandicapTypeConfig HandicapTypeConfig
        {
            get
            {
                return handicapTypeConfig.Value;
            }
            set
            {
                handicapTypeConfig.Value = value;
            }
        }

        public string HandicapTypeConfigRaw
        {
            get
            {
                return handicapTypeConfig.RawValue;
            }
            set
            {
                handicapTypeConfig.RawValue = value;
            }
        }

        public string[] HandicapTypeErrors
        {
            get
            {
                return handicapTypeConfig.DeserialiseErrors;
            }
        }

        #endregion

        #region HTML Skins

        public string GetHtmlSkinText(HtmlSkinTextType textType)
        {
            // Links come from the raw XML of the SkinLinks columns and CSS from plain text
            // columns; any other type throws InvalidOperationException.
            switch (textType)
            {
                case HtmlSkinTextType.Links:
                    return skinLinks.RawValue;
                case HtmlSkinTextType.CSS:
                    return skinCss.Value;
                case HtmlSkinTextType.LinksCombinedEvent:
                    return skinLinksCombinedEvent.RawValue;
                case HtmlSkinTextType.CSSCombinedEvent:
                    return skinCssCombinedEvent.Value;
                default:
                    throw new InvalidOperationException("Unknown HTML Skin Text type: " + textType);
            }
        }

        public void SetHtmlSkinText(HtmlSkinTextType textType, string value)
        {
            // Mirrors GetHtmlSkinText. Links are written as raw XML, so they are parsed from that
            // text, and unknown types throw.
            switch (textType)
            {
                case HtmlSkinTextType.Links:
                    skinLinks.RawValue = value;
                    break;
                case HtmlSkinTextType.CSS:
                    skinCss.Value = value;
                    break;
                case HtmlSkinTextType.LinksCombinedEvent:
                    skinLinksCombinedEvent.RawValue = value;
                    break;
                case HtmlSkinTextType.CSSCombinedEvent:
                    skinCssCombinedEvent.Value = value;
                    break;
                default:
                    throw new InvalidOperationException("Unknown HTML Skin Text type: " + textType);
            }
        }

        /// <summary>
        /// The parameter hides the combinedEvent field; true picks the combined event skin links.
        /// Returns an empty array when that column holds no value.
        /// </summary>
        public SkinLink[] GetSkinLinks(bool combinedEvent)
        {
            SkinLinks eventSkinLinks;
            if (combinedEvent)
            {
                eventSkinLinks=skinLinksCombinedEvent.Value;
            }
            else
            {
                eventSkinLinks=skinLinks.Value;
            }

            if (eventSkinLinks != null)
            {
                return eventSkinLinks.SkinLink;
            }

            return new SkinLink[] { };
        }
        #endregion

        #region Control Masters

        /// <summary>
        /// Creates the list before loading, so it is non-null during the load call.
        /// </summary>
        private void LazyLoadControlMasters()
        {
            if (controlMasters == null)
            {
                controlMasters = new List<ControlMaster>();
                ControlMaster.GetAllControlsForEvent(this);
            }
        }

        internal void AddControlMaster(ControlMaster controlMaster)
        {
            // Loading first keeps an early add from leaving the list with this one control master
            // only.
            LazyLoadControlMasters();
            controlMasters.Add(controlMaster);
        }

        internal void RemoveControlMaster(ControlMaster controlMaster)
        {
            LazyLoadControlMasters();
            controlMasters.Remove(controlMaster);
        }

        public ControlMaster[] ControlMasters
        {
            get
            {
                LazyLoadControlMasters();
                // Returns a sorted copy, so callers cannot change the internal list, and every
                // read sorts again with ControlMaster.Compare.
                ControlMaster[] result = controlMasters.ToArray();
                Array.Sort<ControlMaster>(result, ControlMaster.Compare);
                return result;
            }
        }

        /// <summary>
        /// Linear search of the unsorted internal list; returns null when no ID matches.
        /// </summary>
        public ControlMaster GetControlMasterById(Guid id)
        {
            LazyLoadControlMasters();

            foreach (ControlMaster controlMaster in controlMasters)
            {
                if (controlMaster.ID == id)
                {
                    return controlMaster;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a control master only when exactly one has a station and course match for the
        /// given station. No match, several matches or a null station give null, so an ambiguous
        /// setup is treated as not found.
        /// </summary>
        public ControlMaster GetControlMasterForStation(StationConfigCourse stationToFind)
        {
            if (stationToFind == null)
            {
                return null;
            }

            //look for exact match on course too
            List<ControlMaster> matches = new List<ControlMaster>();
            foreach (ControlMaster controlMaster in ControlMasters)
            {
                if (controlMaster.ContainsStationCourseMatch(stationToFind))
                {
                    matches.Add(controlMaster);
                }
            }

            if (matches.Count == 1)
            {
                return matches[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Control masters flagged for interim results, in ControlMasters sort order.
        /// </summary>
        public ControlMaster[] GetControlMastersInterimResults()
        {
            List<ControlMaster> results = new List<ControlMaster>();

            foreach (ControlMaster controlMaster in ControlMasters)
            {
                if (controlMaster.InterimResults)
                {
                    results.Add(controlMaster);
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// First control master, in sorted order, whose published code equals the given text
        /// exactly; null if none.
        /// </summary>
        public ControlMaster GetControlMasterByPublishedCode(string publishedCode)
        {
            foreach (ControlMaster controlMaster in ControlMasters)
            {
                if (controlMaster.PublishedCode == publishedCode)
                {
                    return controlMaster;
                }
            }

            return null;
        }

        /// <summary>
        /// Control masters marked as stop controls, in sorted order.
        /// </summary>
        public ControlMaster[] GetControlMastersStopControl()
        {
            List<ControlMaster> results = new List<ControlMaster>();

            foreach (ControlMaster controlMaster in ControlMasters)
            {
                if (controlMaster.StopControl)
                {
                    results.Add(controlMaster);
                }
            }

            return results.ToArray();
        }

        public bool HasControlMasterSprinter
        {
            get
            {
                // Stops at the first station in Sprinter20 or Sprinter60 mode; stations with no
                // mode are skipped.
                foreach (ControlMaster controlMaster in ControlMasters)
                {
                    foreach (StationConfigCourse stationConfig in controlMaster.Stations)
                    {
                        if (stationConfig.StationMode != null)
                        {
                            switch (stationConfig.StationMode.Value)
                            {
                                case StationMode.Sprinter20:
                                case StationMode.Sprinter60:
                                    return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        public bool HasControlMasterBeaconMMS
        {
            get
            {
                // True as soon as one control master has a beacon mini mass start window.
                foreach (ControlMaster controlMaster in ControlMasters)
                {
                    if (controlMaster.BeaconMiniMassStartWindow != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public ControlMasterRdoStatus GetControlMasterRdoStatus()
        {
            // None when no control master uses MasterStation5 or MasterStation11 stations. NoStop
            // when such masters exist but none is a stop control. Stop as soon as one is.
            ControlMasterRdoStatus result = ControlMasterRdoStatus.None;

            ControlMasterSet controlMasterSet = new ControlMasterSet(
                this, new StationMode[] { StationMode.MasterStation5, StationMode.MasterStation11 }, null);

            if (controlMasterSet.ControlMasters.Length > 0)
            {
                result = ControlMasterRdoStatus.NoStop;
                foreach (ControlMaster cm in controlMasterSet.ControlMasters)
                {
                    if (cm.StopControl)
                    {
                        result = ControlMasterRdoStatus.Stop;
                        break;
                    }
                }
            }

            return result;
        }

        #endregion

        public Course[] CourseCache
        {
            get
            {
                // Loaded once and kept; ClassCache also reads it.
                if (courseCache == null)
                {
                    courseCache = Course.GetCoursesForEvent(this);
                }
                return courseCache;
            }
        }

        public Class[] ClassCache
        {
            get
            {
                if (classCache == null)
                {
                    // Loads courses through CourseCache first and passes them on, so classes are
                    // built against the cached courses.
                    classCache = Class.GetClassesForEventFast(this, CourseCache);
                }
                return classCache;
            }
        }

        public RelayClass[] RelayClassCache
        {
            get
            {
                // Loaded once and kept for the life of this object.
                if (relayClassCache == null)
                {
                    relayClassCache = RelayClass.GetClassesForEvent(this);
                }
                return relayClassCache;
            }
        }

        public bool StartListApplies
        {
            get
            {
                // Relays never have a start list. Allocated start times always do. Otherwise a
                // course whose start includes any time precedence that is a start list source is
                // enough.
                if (IsRelay)
                {
                    return false;
                }
                else
                {
                    if (UseAllocatedStartTimes)
                    {
                        return true;
                    }

                    foreach (Course course in CourseCache)
                    {
                        foreach (TimePrecedence timePrecedence in Enum.GetValues(typeof(TimePrecedence)))
                        {
                            if (timePrecedence.SourceForStartList() &&
                                course.StartContainsPrecedence(timePrecedence))
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Punches with error status keep their time. For every other punch, each offset that
        /// applies is added in turn, so several can add up. Example: matching offsets of +5 minutes
        /// and -1 minute move 10:00:00 to 10:04:00.
        /// </summary>
        public TimeSpan AdjustPunchTime(TimeSpan input, IPunchData punchData)
        {
            TimeSpan result = input;

            if (punchData.PunchStatus != PunchDataStatus.Error)
            {
                foreach (TimeOffsetConfig.TimeOffset timeOffset in TimeOffsets)
                {
                    bool apply = false;

                    TimeOffsetMatchType match = TimeOffsetMatchPunch(timeOffset, punchData);
                    switch (match)
                    {
                        case TimeOffsetMatchType.Match:
                            apply = true;
                            break;

                        // When the offset's criteria cannot be checked because the punch lacks
                        // some data, a stored punch for the same card is used instead. It must
                        // match the same station and course, and the same second of a 12-hour
                        // clock time.
                        case TimeOffsetMatchType.NotEnoughInfo:
                            //This can only happen if we match, but don't have enough information to be sure
                            //If we can find one in the database that matches in exact same way, apply offset
                            if (punchData.PunchDateTime != null)
                            {
                                StationConfigCourse sc = PunchDataHelper.GetStationConfigCourse(punchData);

                                foreach (NonDownloadPunch check in NonDownloadPunch.GetAllForCardNumber(this, punchData.CardNumber))
                                {
                                    if (sc.EqualsCourseMatch(PunchDataHelper.GetStationConfigCourse(check), true) &&
                                        check.PunchDateTime != null)
                                    {
                                        // Hours are compared on a 12-hour clock, so 02:15:30 and
                                        // 14:15:30 count as the same time here.
                                        if (check.PunchDateTime.TimeOfDay12Hr.Hours == punchData.PunchDateTime.TimeOfDay12Hr.Hours &&
                                            check.PunchDateTime.TimeOfDay.Minutes == punchData.PunchDateTime.TimeOfDay.Minutes &&
                                            check.PunchDateTime.TimeOfDay.Seconds == punchData.PunchDateTime.TimeOfDay.Seconds)
                                        {
                                            //it matches at what could otherwise be a risky time
                                            //check that the DayOfWeek matches, so we can use day or date on time accurately - if that is used - otherwise set to null

                                            DayOfWeek? timeOffsetDay = null;
                                            if (check.PunchDateTime.Day != null)
                                            {
                                                timeOffsetDay = check.PunchDateTime.Day;
                                            }
                                            else if (check.PunchDateTime.Date != null)
                                            {
                                                timeOffsetDay = check.PunchDateTime.Date.Value.DayOfWeek;
                                            }

                                            DayOfWeek? punchDay = null;
                                            if (punchData.PunchDateTime.Day != null)
                                            {
                                                punchDay = punchData.PunchDateTime.Day;
                                            }
                                            else if (punchData.PunchDateTime.Date != null)
                                            {
                                                punchDay = punchData.PunchDateTime.Date.Value.DayOfWeek;
                                            }
                                            
                                            // A missing day on either side does not prevent the
                                            // match; only two known, different days do.
                                            if ((timeOffsetDay == null) || (punchDay == null) || (timeOffsetDay.Value == punchDay.Value))
                                            {
                                                // The stored punch must fully match the offset. The
                                                // break then leaves the search loop, so the offset
                                                // is added once.
                                                if (TimeOffsetMatchPunch(timeOffset, check) == TimeOffsetMatchType.Match)
                                                {
                                                    apply = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            break;

                        default:
                            break;
                    }

                    if (apply)
                    {
                        result += timeOffset.Time;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Result of testing one offset against one punch. NotEnoughInfo means no criterion failed
        /// but at least one could not be checked.
        /// </summary>
        private enum TimeOffsetMatchType
        {
            NotMatch,
            Match,
            NotEnoughInfo,
        }

        /// <summary>
        /// Each of the three criteria is tested only when the offset sets it. Any mismatch gives
        /// NotMatch, even if other data is missing. Otherwise missing punch data gives
        /// NotEnoughInfo, and everything checked gives Match. An offset with no criteria matches
        /// every punch. Example: offset code 31, serial 1234; a punch with code 31 and no serial
        /// gives NotEnoughInfo; code 32 gives NotMatch.
        /// </summary>
        private static TimeOffsetMatchType TimeOffsetMatchPunch(TimeOffsetConfig.TimeOffset timeOffset, IPunchData punchData)
        {
            bool notMatch = false;
            bool notEnoughInfo = false;

            //one match requirement/non-requirement either way results in this not matching the data
            if (timeOffset.StationMode != null)
            {
                if (punchData.PunchStationMode == null)
                {
                    notEnoughInfo = true;
                }
                else if (punchData.PunchStationMode.Value != timeOffset.StationMode.Value)
                {
                    notMatch = true;
                }
            }

            if (timeOffset.ElectronicCode != null)
            {
                if (punchData.ControlCode == null)
                {
                    notEnoughInfo = true;
                }
                else if (punchData.ControlCode.Value != timeOffset.ElectronicCode.Value)
                {
                    notMatch = true;
                }
            }

            if (timeOffset.SerialNumber != null)
            {
                if (punchData.SerialNumber == null)
                {
                    notEnoughInfo = true;
                }
                else if (punchData.SerialNumber.Value != timeOffset.SerialNumber.Value)
                {
                    notMatch = true;
                }
            }

            if (notMatch)
            {
                return TimeOffsetMatchType.NotMatch;
            }
            else if (notEnoughInfo)
            {
                return TimeOffsetMatchType.NotEnoughInfo;
            }
            else
            {
                return TimeOffsetMatchType.Match;
            }
        }

        /// <summary>
        /// Collects distinct dates and sorts them. Up to two dates are returned as they are; three
        /// or more shrink to the first and last. Example: dates d3, d1, d2, d1 give d1, d2, d3, so
        /// the result is d1 and d3.
        /// </summary>
        public static Date[] DateRange(IEventForEventsList[] events)
        {
            List<Date> dates = new List<Date>();
            foreach (IEventForEventsList one in events)
            {
                if (! dates.Contains(one.Date))
                {
                    dates.Add(one.Date);
                }
            }

            Date[] result = dates.ToArray();
            Array.Sort(result);

            if (result.Length < 3)
            {
                return result;
            }
            else
            {
                return new Date[] { result[0], result[result.Length - 1] };
            }
        }

        #endregion

        #region Public Functions

        internal void NeedsRecalcTimes()
        {
            // Only sets the flag; the work happens when a caller runs Recalc with recalcTimes.
            needsRecalcTimes = true;
        }

        internal void NeedsRecalcResults()
        {
            needsRecalcResults = true;
        }

        /// <summary>
        /// True if either flag is set.
        /// </summary>
        public bool RecalcRequired
        {
            get { return needsRecalcResults || needsRecalcTimes; }
        }

        public bool RecalcRequiredTimes
        {
            get { return needsRecalcTimes; }
        }

        /// <summary>
        /// With recalcTimes, every download is resaved with its punches, and its card link, in its
        /// own transaction. Each non-download punch is then resaved and has its card link
        /// corrected, and sprinter and beacon mini mass start stations are recalculated per control
        /// master. After that, every relay class or class is recalculated from a fresh query rather
        /// than the caches. Both recalc flags are cleared at the end.
        /// </summary>
        public void Recalc(Database.TransactionFailDelegate failDelegate, bool recalcTimes)
        {
            if (recalcTimes)
            {
                Download[] downloads = Download.GetAllForEvent(this);
                foreach (Download download in downloads)
                {
                    SiCardDownload siCardDownload = SiCardDownload.GetForDownload(download);
                    Database.RunTransaction
                    (
                        delegate(DataTransaction transaction)
                        {
                            download.SaveAndPunches(transaction);
                            if (siCardDownload != null)
                            {
                                siCardDownload.Save(transaction, false, false);
                            }
                        },
                        null,
                        failDelegate
                    );
                }

                NonDownloadPunch[] nonDownloadPunches = NonDownloadPunch.GetAllForEvent(this);
                // Declared outside the loop, so the save delegate is built once and reused. It
                // captures the shared loop variable punchPtr, so each run saves the punch at the
                // current index.
                Database.TransactionDataChangesDelegate noDownloadPunchSaveDelegate = null;
                for (int punchPtr = 0; punchPtr < nonDownloadPunches.Length; punchPtr++)
                {
                    Database.RunTransaction
                    (
                        noDownloadPunchSaveDelegate ??
                           (noDownloadPunchSaveDelegate = delegate(DataTransaction transaction)
                        {
                            nonDownloadPunches[punchPtr].Save(transaction, false, true);
                        }),
                        null,
                        failDelegate
                    );

                    // Punches with error status keep their card links unchanged.
                    if (nonDownloadPunches[punchPtr].PunchStatus != PunchDataStatus.Error)
                    {
                        Database.TransactionDataChangesDelegate punchCardShouldBeChangeDelegate = null;

                        SiCardNonDownloadPunch siCardNonDownloadPunch = SiCardNonDownloadPunch.GetForNonDownloadPunch(nonDownloadPunches[punchPtr]);
                        SiCard siCardShouldBe = SiCardNonDownloadPunch.SiCardShouldBe(nonDownloadPunches[punchPtr]);
                        // Works when either side is null. No link and no card means nothing to do;
                        // otherwise the old link is deleted and a link to the expected card is
                        // created.
                        if (siCardNonDownloadPunch?.SiCard != siCardShouldBe)
                        {
                            Database.RunTransaction
                            (
                                 punchCardShouldBeChangeDelegate ??
                                    (punchCardShouldBeChangeDelegate = delegate(DataTransaction transaction)
                                {
                                    if (siCardNonDownloadPunch != null)
                                    {
                                        siCardNonDownloadPunch.Delete(transaction, true);
                                    }
                                    if (siCardShouldBe != null)
                                    {
                                        new SiCardNonDownloadPunch(siCardShouldBe, nonDownloadPunches[punchPtr]).Save(transaction, false, true);
                                    }
                                }
                                ),
                                null,
                                failDelegate
                            );
                        }
                    }

                    nonDownloadPunches[punchPtr] = null; //give garbage collection a hand 
                }

                // Read once through the property, so the loop works over a sorted copy that stays
                // fixed while delegates run.
                ControlMaster[] controlMasters = ControlMasters;
                for (int controlMasterPtr = 0; controlMasterPtr < controlMasters.Length; controlMasterPtr++)
                {
                    Database.TransactionDataChangesDelegate sprinterDelegate = null;

                    Database.TransactionDataChangesDelegate miniMassStartDelegate = null;

                    ControlMaster controlMaster = controlMasters[controlMasterPtr];
                    if (controlMaster.SprinterStations.Length > 0)
                    {
                        Database.RunTransaction
                        (
                             sprinterDelegate ??
                                (sprinterDelegate = delegate(DataTransaction transaction)
                            {
                                NonDownloadPunch.SprinterRecalc(transaction, controlMaster, null);
                            }),
                            null,
                            failDelegate
                        );
                    }

                    if (controlMaster.BeaconMiniMassStartWindow != null)
                    {
                        Database.RunTransaction
                        (
                             miniMassStartDelegate ??
                                (miniMassStartDelegate = delegate(DataTransaction transaction)
                            {
                                NonDownloadPunch.BeaconMiniMassStartRecalc(transaction, controlMaster, null);
                            }),
                            null,
                            failDelegate
                        );
                    }
                }
            }


            // Class recalculation runs whether or not times were redone, using relay classes or
            // ordinary classes to match the event type.
            if (IsRelay)
            {
                RelayClass[] classes = RelayClass.GetClassesForEvent(this);
                foreach (RelayClass one in classes)
                {
                    one.Recalc(failDelegate);
                }
            }
            else
            {
                Course[] courses = Course.GetCoursesForEvent(this);
                Class[] classes = Class.GetClassesForEventFast(this, courses);
                foreach (Class one in classes)
                {
                    one.Recalc(failDelegate);
                }
            }

            needsRecalcTimes = false;
            needsRecalcResults = false;
        }

        /// <summary>
        /// Stores deserialised SI data, one transaction per download and per punch. Each download
        /// is saved with its punches and linked to its expected card if there is one; with card
        /// reuse allowed, that card then looks for punches. Each punch is saved and linked the same
        /// way. These records are new, so no existing links are checked.
        /// </summary>
        public void SaveSiDataFromDeserialise(XSiData xSiData, Database.TransactionFailDelegate failDelegate)
        {
            if (xSiData.XDownloadData != null)
            {
                foreach (IDownloadData downloadData in xSiData.XDownloadData)
                {
                    Database.TransactionDataChangesDelegate downloadSaveDelegate = null;

                    Database.RunTransaction
                    (
                         downloadSaveDelegate ??
                         (downloadSaveDelegate = delegate(DataTransaction transaction)
                        {
                            Download download = new Download(this, downloadData);
                            download.SaveAndPunches(transaction);

                            SiCard siCardShouldBe = SiCardDownload.SiCardShouldBe(download);
                            if (siCardShouldBe != null)
                            {
                                SiCardDownload siCardDownload = new SiCardDownload(siCardShouldBe, download);

                                siCardDownload.Save(transaction, false, false);

                                if (AllowCardReuse)
                                {
                                    siCardShouldBe.FindPunches(transaction);
                                }
                            }
                        }),
                        null,
                        failDelegate
                    );
                }
            }

            if (xSiData.XPunchData != null)
            {
                foreach (IPunchData punch in xSiData.XPunchData)
                {
                    Database.TransactionDataChangesDelegate punchSaveDelegate = null;

                    Database.RunTransaction
                    (
                         punchSaveDelegate ??
                         (punchSaveDelegate = delegate(DataTransaction transaction)
                        {
                            NonDownloadPunch nonDownloadPunch = new NonDownloadPunch(this, punch);
                            nonDownloadPunch.Save(transaction, false, false);

                            SiCard siCardShouldBe = SiCardNonDownloadPunch.SiCardShouldBe(nonDownloadPunch);
                            if (siCardShouldBe != null)
                            {
                                SiCardNonDownloadPunch siCardNonDownloadPunch = new SiCardNonDownloadPunch(siCardShouldBe, nonDownloadPunch);

                                siCardNonDownloadPunch.Save(transaction, false, false);
                            }
                        }),
                        null,
                        failDelegate
                    );
                }
            }
        }

        public bool VariantsAllowed
        {
            get
            {
                // Course variants are allowed for every non-relay event.
                return (!IsRelay);
            }
        }

        /// <summary>
        /// Normally subtracts the event Date from the current time, so the result can pass 24 hours
        /// on a later day. Example: 09:00 on the day after Date gives 1.09:00:00. In testing mode
        /// it uses today's clock time. Either way the result is cut down to the calculation
        /// format's precision.
        /// </summary>
        public TimeSpan TimeNowTimeOfDay(bool testing)
        {
            TimeSpan timeNow;

            if (!testing)
            {
                timeNow = DateTime.Now - Date;
            }
            else
            {
                timeNow = DateTime.Now.TimeOfDay;
            }

            return timeNow.FloorToLevelRequired(CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));
        }

        #endregion

        #region DataTable Functions

        /// <summary>
        /// The base conversion runs first, then the retired fields copy their values into current
        /// fields.
        /// </summary>
        protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
        {
            base.ConvertOldFieldsPreSave(transaction);

            retiredFields.ConvertOldFieldsPreSave(transaction);
        }

        /// <summary>
        /// Also run by retired patch 319 over every stored event, so a combined event holding a
        /// relay stops that patch.
        /// </summary>
        private void RelayOnCombinedEventCheck()
        {
            if ((!CombinedEvent.IsSingleEvent) && (IsRelay))
            {
                throw new InvalidOperationException("You can no longer have a Relay inside a Combined Event.");
            }
        }

        /// <summary>
        /// Checks settings that only work together, then the rules that apply to changes of a saved
        /// record, and finally the date check. Each rule throws NotSupportedException, or
        /// InvalidOperationException for the relay check, to stop the save.
        /// </summary>
        protected override void SaveValidate()
        {
            base.SaveValidate();

            RelayOnCombinedEventCheck();

            // With Card 5 allowed and downloads in use, MaxDuration must be Day or CardMemory.
            if (CardTypesAllowed.HasFlag(CardType.Card5))
            {
                if (NumberDownloads != NumberDownloads.Zero)
                {
                    if (MaxDuration != MaxDuration.Day && MaxDuration != MaxDuration.CardMemory)
                    {
                        throw new NotSupportedException("Invalid maximum duration for Card 5 download.");
                    }
                }
            }

            // Card reuse needs exactly one download, and cannot be used with CardMemory duration.
            if (AllowCardReuse)
            {
                if (NumberDownloads == NumberDownloads.Zero)
                {
                    throw new NotSupportedException("Cannot allow card reuse when no downloads are being done.");
                }
                if (NumberDownloads == NumberDownloads.Multiple)
                {
                    throw new NotSupportedException("Cannot allow card reuse when multiple downloads are being done.");
                }

                if (MaxDuration == MaxDuration.CardMemory)
                {
                    throw new NotSupportedException("Cannot allow card reuse for Rolling 12 events.");
                }
            }

            if (UseNonDownloadData == UseNonDownloadData.UntilDownload && NumberDownloads != NumberDownloads.One)
            {
                throw new NotSupportedException("Can only use non-download data until download if the number of downloads is one.");
            }

            if (!IsNewRecord)
            {
                // The relay flag cannot change once saved; OldValue is compared with the pending
                // value.
                if (isRelay.Value != isRelay.OldValue)
                {
                    throw new NotSupportedException("Cannot change to/from relay.");
                }
                // Turning reuse off fails while any card has already been reused.
                if (allowCardReuse.Value == false && allowCardReuse.OldValue == true && EntryEvent.AnySiCardReuse(this))
                {
                    throw new NotSupportedException("Cannot stop SI-Card reuse as at least one card has already been reused.");
                }

                if (cardTypesAllowed.Value != cardTypesAllowed.OldValue)
                {
                    // Each card type that was allowed and is now removed fails if any entry
                    // already uses that type.
                    foreach (CardType cardType in Enum.GetValues(typeof(CardType)))
                    {
                        if (((CardType)cardTypesAllowed.OldValue).HasFlag(cardType) && (!CardTypesAllowed.HasFlag(cardType)) && EntryEvent.AnySiCardOfType(this, cardType))
                        {
                            throw new NotSupportedException("Cannot stop " + cardType + " use as there are already some entered.");
                        }
                    }
                }

                // Switching to zero downloads fails only if downloads already exist.
                if ((NumberDownloads == NumberDownloads.Zero) && (numberDownloads.OldValue != (int)NumberDownloads.Zero))
                {
                    if (Download.GetDownloadCountEvent(this) > 0)
                    {
                        throw new NotSupportedException("Cannot change to zero downloads as there are some.");
                    }
                }

                // Switching from multiple to one download fails while any card has more than one
                // download.
                if ((NumberDownloads == NumberDownloads.One) && (numberDownloads.OldValue == (int)NumberDownloads.Multiple))
                {
                    if (EntryEvent.AnySiCardMultipleDownload(this))
                    {
                        throw new NotSupportedException("Cannot change to one download as some SI-Cards have more than one already.");
                    }
                }

                if (bibNumberTypeEntryEvent.Changed)
                {
                    new EntryEvent.BibNumberTypeValidatorEntryEvent(this).FullValidateConfig(BibNumberTypeEntryEvent);
                }
            }

            // Runs last, after every rule above has passed.
            base.Database.CheckDateForSave(date.Value, TableName);
        }

        protected override void RemoveFromCollections()
        {
            base.RemoveFromCollections();

            // Base removal first, then the event is dropped from its combined event.
            CombinedEvent.RemoveEvent(this);
        }

        /// <summary>
        /// Creates or updates standard control masters by published code, all with split
        /// suppressed. A download master needs a download mode and a non-zero download count, and
        /// becomes a stop control. MasterStation5 gives RDO for one download and RD2 otherwise;
        /// MasterStation11 gives PRN; any other mode throws. RD3 is added whenever downloads are
        /// not One. REG and SAF follow when their arguments are given.
        /// </summary>
        public void CreateDefaultControlMasters(DataTransaction transaction, StationMode? download = null, StationMode? punchReg = null, int? safetyControl = null)
        {
            if (download != null && NumberDownloads != NumberDownloads.Zero )
            {
                ControlMaster controlMaster;

                switch (download)
                {
                    case (StationMode.MasterStation5):
                        {
                            if (NumberDownloads != NumberDownloads.One)
                            {
                                controlMaster = ControlMaster.FindOrCreate(this, "RD2");
                                controlMaster.Description = "Download - Final";
                                controlMaster.ShortDescription = "Download F";
                                controlMaster.AddStation(new StationConfigCourse(StationMode.MasterStation5, 2));
                            }
                            else
                            {
                                controlMaster = ControlMaster.FindOrCreate(this, "RDO");
                                controlMaster.Description = "Download";
                                controlMaster.ShortDescription = "Download";

                                // REG is created further down in this same call, so punchReg
                                // covers the case where registration is being added now. An
                                // existing REG is found by its published code.
                                if (punchReg == StationMode.MasterStation5 || GetControlMasterByPublishedCode("REG") != null)
                                {
                                    controlMaster.AddStation(new StationConfigCourse(StationMode.MasterStation5, 2));
                                }
                                else
                                {
                                    controlMaster.AddStation(new StationConfigCourse(StationMode.MasterStation5));
                                }
                            }
                        }
                        break;
                    case (StationMode.MasterStation11):
                        {
                            controlMaster = ControlMaster.FindOrCreate(this, "PRN");
                            controlMaster.Description = "Printout";
                            controlMaster.ShortDescription = "Printout";
                            controlMaster.AddStation(new StationConfigCourse(StationMode.MasterStation11));
                        }
                        break;
                    default:
                        throw new InvalidOperationException("Invalid download mode.");
                }

                controlMaster.StopControl = true;
                controlMaster.SuppressSplit = true;
                controlMaster.SaveAndCheckStopControl(transaction);

                // Runs for MasterStation11 too, so any download setup other than exactly one
                // download gets the RD3 intermediate, which is not a stop control.
                if (NumberDownloads != NumberDownloads.One)
                {
                    ControlMaster intermediateControlMaster = ControlMaster.FindOrCreate(this, "RD3");
                    intermediateControlMaster.Description = "Download - Intermediate";
                    intermediateControlMaster.ShortDescription = "Download I";
                    intermediateControlMaster.AddStation(new StationConfigCourse(StationMode.MasterStation5, 3));
                    intermediateControlMaster.StopControl = false;
                    intermediateControlMaster.SuppressSplit = true;
                    intermediateControlMaster.SaveAndCheckStopControl(transaction);
                }
            }

            if (punchReg != null)
            {
                ControlMaster controlMaster = ControlMaster.FindOrCreate(this, "REG");
                controlMaster.Description = "Registration";
                controlMaster.ShortDescription = "Registration";
                controlMaster.StopControl = false;
                controlMaster.SuppressSplit = true;
                // MasterStation5 and Rdo get station code 1 and RdoMMSWestern gets 5. Any other
                // mode adds no station, but REG is still saved.
                switch (punchReg)
                {
                    case (StationMode.MasterStation5):
                        controlMaster.AddStation(new StationConfigCourse((StationMode)punchReg, 1));
                        break;
                    case (StationMode.Rdo):
                        controlMaster.AddStation(new StationConfigCourse((StationMode)punchReg, 1));
                        break;
                    case (StationMode.RdoMMSWestern):
                        controlMaster.AddStation(new StationConfigCourse((StationMode)punchReg, 5));
                        break;
                }

                controlMaster.SaveAndCheckStopControl(transaction);
            }

            if (safetyControl != null)
            {
                ControlMaster controlMaster = ControlMaster.FindOrCreate(this, "SAF");
                controlMaster.Description = "Safety";
                controlMaster.ShortDescription = "Safety";
                // Uses the given safety control code for a Control-mode station.
                controlMaster.AddStation(new StationConfigCourse(StationMode.Control, (int) safetyControl));
                controlMaster.StopControl = false;
                controlMaster.SuppressSplit = true;
                controlMaster.SaveAndCheckStopControl(transaction);
            }
        }

        /// <summary>
        /// Combines the base patches, the retired-field patches and this class's own. Each
        /// CreatePatch number must match the PatchNumberCreated or SetOldName number given to the
        /// field in the constructor.
        /// </summary>
        protected override Patch[] GetPatches()
        {
            List<Patch> result = new List<Patch>(base.GetPatches());

            result.AddRange(retiredFields.GetPatches());

            result.Add(CreatePatch(233, ignorePunchesNotFromThisEvent.CreateField));
            result.Add(CreatePatch(234, teamResultSheetNumberCards.RenameSql));
            result.Add(CreatePatch(242, timeOffsetConfig.CreateField));
            result.Add(CreatePatch(284, useAllocatedStartTimes.RenameSql));
            result.Add(CreatePatch(291, externalSourceTimes.CreateField));
            // Patch 300 creates all four skin columns in one transaction.
            result.Add(CreatePatch(300, delegate(DataTransaction transaction)
            {
                skinLinks.CreateField(transaction);
                skinCss.CreateField(transaction);
                skinLinksCombinedEvent.CreateField(transaction);
                skinCssCombinedEvent.CreateField(transaction);
            }));
            result.Add(CreatePatch(304, liveEventSms.CreateField));
            result.Add(CreatePatch(320, autoDownloadCardMatch.AlterField));
            result.Add(CreatePatch(332, enableForceValidResult.RenameSql));
            result.Add(CreatePatch(333, lazyPunching.RenameSql));
            result.Add(CreatePatch(334, autoDownloadCardMatch.RenameSql));

            result.Add(CreatePatch(342, handicapTypeConfig.CreateField));

            result.Add(CreatePatch(352, bibNumberTypeEntryEvent.CreateField));

            result.Add(CreatePatch(385, maximumCoursesPerEntry.CreateField));

            // Patch 388 creates both results-related columns together.
            result.Add(CreatePatch(388, delegate (DataTransaction transaction)
            {
                resultsInclude.CreateField(transaction);
                disqReasonConfig.CreateField(transaction);
            }));

            return result.ToArray();
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Exposes the private field objects of a prototype Event to internal code that builds
        /// queries against Event columns.
        /// </summary>
        internal class EventPrototype
        {
            Event proto;
            public EventPrototype(CombinedEvent combinedEvent)
            {
                proto = new Event(combinedEvent);
            }
            public Event Prototype
            {
                get { return proto; }
            }

            public DataField IDField
            {
                get { return proto.IDField; }
            }

            public DataField CombinedEventId
            {
                get { return proto.combinedEventID; }
            }
            public DataField CombinedEventOrder
            {
                get { return proto.combinedEventOrder; }
            }

            public DataField Date
            {
                get { return proto.date; }
            }

            public DataField SeriesName
            {
                get { return proto.seriesName; }
            }

            public DataField FinalForResults
            {
                get { return proto.finalForResults; }
            }

            public DataField ClosedOnline
            {
                get { return proto.closedOnline; }
            }
        }

        /// <summary>
        /// Conversion services of the retired fields, reached through Event.RetiredFields.
        /// </summary>
        internal interface IEventRetiredFields
        {
            CourseControlTimePrecedence[] StartTimePrecedenceForConversion { get; }
            CourseControlTimePrecedence[] FinishTimePrecedenceForConversion { get; }
            DataTable GetOldMiniMassStartPrototype();
            DataTable[] LoadMiniMassStartsFromDatabase();
            void MoveMiniMassStartTimeToManual(DataTransaction transaction, SiCardNonDownloadPunch siCardNonDownloadPunch, Guid mmsID);
            void RegisterOldMiniMassStartPunch(NonDownloadPunch nonDownloadPunch, Guid mmsID);
            void MoveMiniMassStartTimeToManualIfNeeded(DataTransaction transaction, SiCardNonDownloadPunch siCardNonDownloadPunch);
        }

        /// <summary>
        /// Owns columns that patches later drop. It registers them on the owning event, turns their
        /// values into current fields before save, and keeps the data needed to convert mini mass
        /// starts and beacon settings during a restore.
        /// </summary>
        private class EventRetiredFields : IEventRetiredFields
        {
            #region Constants

            /// <summary>
            /// A stored numberDownloads value of 3 is rewritten to NumberDownloads.Multiple before
            /// save.
            /// </summary>
            private const int NumberDownloadsMoreThanOneClear = 3;

            #endregion

            private Event eventObj;

            /// <summary>
            /// Set by ConvertEventConfig when the config text holds a BeaconMiniMassStart element,
            /// and applied in AfterRestoredCollectionsRestore.
            /// </summary>
            private BeaconMmsForConversion beaconMmsForConversion;
            /// <summary>
            /// Filled by ConvertOldFieldsPreSave and exposed through the interface; it stays null
            /// until a start precedence value has been converted.
            /// </summary>
            private CourseControlTimePrecedence[] startTimePrecedenceForConversion;
            private CourseControlTimePrecedence[] finishTimePrecedenceForConversion;

            private DataFieldBoolean printCertificate;
            private DataFieldText defaultMeasurementUnits;
            private DataFieldTimeOldNullable externalTimeOffset;
            private DataFieldInt startTimePrecedence;
            private DataFieldInt finishTimePrecedence;
            private DataFieldBoolean uniqueStartTimes;
            private DataFieldIntNullable liveEventUpdateMedia;
            private DataFieldTimeOld teamPunchingWindow;
            private DataFieldTimeOldNullable earliestPunch;
            private DataFieldTimeOldNullable blockPunchesBefore;
            private DataFieldIntNullable raceNumberType;
            private DataFieldBoolean card5Allowed;
            private DataFieldInt disqReasonModel;
            
            private DataFieldTimeNullable punchEarliest;

            /// <summary>
            /// Registers each retired column on the owning event with the patch number that drops
            /// it. Some of the time-field constructors take that number directly.
            /// </summary>
            public EventRetiredFields(Event eventObj)
            {
                this.eventObj = eventObj;

                printCertificate = new DataFieldBoolean(this.eventObj, "PrintCertificate", false, false);
                printCertificate.PatchNumberRetired = 87;
                defaultMeasurementUnits = new DataFieldText(this.eventObj, "DefaultMeasurementUnits");
                defaultMeasurementUnits.PatchNumberRetired = 229;
                externalTimeOffset = new DataFieldTimeOldNullable(this.eventObj, "StartTimeOffset", 243, false);

                startTimePrecedence = new DataFieldInt(this.eventObj, "StartTimePrecedence", null, false);
                startTimePrecedence.PatchNumberRetired = 278;
                finishTimePrecedence = new DataFieldInt(this.eventObj, "FinishTimePrecedence", null, false);
                finishTimePrecedence.PatchNumberRetired = 278;
                uniqueStartTimes = new DataFieldBoolean(this.eventObj, "UniqueStartTimes", false, false);
                uniqueStartTimes.PatchNumberRetired = 278;

                liveEventUpdateMedia = new DataFieldIntNullable(this.eventObj, "LiveEventUpdateMedia", false);
                liveEventUpdateMedia.PatchNumberRetired = 306;

                teamPunchingWindow = new DataFieldTimeOld(this.eventObj, "TeamPunchingWindow", 325);
                earliestPunch = new DataFieldTimeOldNullable(this.eventObj, "EarliestPunch", 325, false);
                blockPunchesBefore = new DataFieldTimeOldNullable(this.eventObj, "BlockPunchesBefore", 325, false);

                raceNumberType = new DataFieldIntNullable(this.eventObj, "RaceNumberType", false);
                raceNumberType.PatchNumberRetired = 355;

                card5Allowed = new DataFieldBoolean(this.eventObj, "Card5Allowed", null, false);
                card5Allowed.PatchNumberRetired = 387;

                disqReasonModel = new DataFieldInt(this.eventObj, "DisqReasonModel", (int) DisqReasonModel.Orienteering, false);
                disqReasonModel.PatchNumberRetired = 390;

                // Created by patch 325 and dropped by patch 396, so this column only lives between
                // those two patches.
                punchEarliest = new DataFieldTimeNullable(this.eventObj, "PunchEarliest", false);
                punchEarliest.PatchNumberCreated = 325;
                punchEarliest.PatchNumberRetired = 396;
            }

            /// <summary>
            /// Patches that remove retired columns or move their data. Patch 231 carries no action.
            /// 319 checks for relays in combined events. 325 copies three time columns into new
            /// ones before dropping them. 387 and 396 fill a new column with SQL before dropping
            /// the old one. 389 resaves every event.
            /// </summary>
            public Patch[] GetPatches()
            {
                return new List<Patch>()
                {
                    eventObj.CreatePatch(229, defaultMeasurementUnits.DropField),
                    eventObj.CreatePatch(231),
                    eventObj.CreatePatch(243, externalTimeOffset.DropField),
                    eventObj.CreatePatch(278, delegate(DataTransaction transaction)
                    {
                        startTimePrecedence.DropField(transaction);
                        finishTimePrecedence.DropField(transaction);
                        uniqueStartTimes.DropField(transaction);
                    }),
                    eventObj.CreatePatch(305, ConvertLiveEventUpdates),
                    eventObj.CreatePatch(306, liveEventUpdateMedia.DropField),
                    eventObj.CreatePatch(319, delegate(DataTransaction transaction)
                    {
                        // check that no relays exist in a Combined Event
                        foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(eventObj.Database))
                        {
                            foreach (Event evVar in combinedEvent.Events)
                            {
                                evVar.RelayOnCombinedEventCheck();
                            }
                        }
                    }),

                    eventObj.CreatePatch(325, delegate(DataTransaction transaction)
                    {
                        // Move TeamPunchingWindow -> PunchWindow
                        eventObj.punchWindow.CreateField(transaction, delegate
                        {
                            return teamPunchingWindow.SqlToNewTimeField(eventObj.punchWindow);
                        });

                        teamPunchingWindow.DropField(transaction);

                        // Move EarliestPunch -> punchEarliest
                        punchEarliest.CreateField(transaction, delegate
                        {
                            return earliestPunch.SqlToNewTimeField(punchEarliest);
                        });

                        earliestPunch.DropField(transaction);

                        // Move BlockPunchesBefore -> punchBlockBefore
                        eventObj.punchBlockBefore.CreateField(transaction, delegate
                        {
                            return blockPunchesBefore.SqlToNewTimeField(eventObj.punchBlockBefore);
                        });

                        blockPunchesBefore.DropField(transaction);
                    }),
                    eventObj.CreatePatch(355, raceNumberType.DropField),
                    eventObj.CreatePatch(387, delegate (DataTransaction transaction)
                    {
                        eventObj.cardTypesAllowed.CreateField(transaction, delegate
                        {
                            // Rows with card5Allowed = 1 get every CardType flag, and all other
                            // rows get every flag except Card5, both computed by
                            // ConvertCard5Allowed.
                            return "UPDATE " + eventObj.TableName + " SET " + eventObj.cardTypesAllowed.SqlName +
                                " =  CASE WHEN " + card5Allowed.SqlName + " = 1 THEN " +
                                ((int)ConvertCard5Allowed(true)) + " ELSE " + ((int)ConvertCard5Allowed(false)) + " END";
                        });

                        card5Allowed.DropField(transaction);
                    }),

                    // patches for datetimes
                    eventObj.CreatePatch(389, delegate(DataTransaction transaction)
                    {
                        foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(eventObj.Database))
                        {
                            foreach (Event evVar in combinedEvent.Events)
                            {
                                evVar.Save(transaction, false, false);
                            }
                        }
                    }),

                    eventObj.CreatePatch(390, disqReasonModel.DropField),

                    eventObj.CreatePatch(396, delegate(DataTransaction transaction)
                    {
                        eventObj.earliestPunchTime.CreateField(transaction, delegate
                                        {
                                            // ISNULL turns a missing earliest punch into zero, so
                                            // the new non-nullable column gets a value for every
                                            // row.
                                            return "UPDATE " + eventObj.TableName + " SET " + eventObj.earliestPunchTime.SqlName +
                                              " = ISNULL(" + punchEarliest.SqlName + ", 0)";
                                        });
                        punchEarliest.DropField(transaction);
                    }),
                }.ToArray();
            }

            /// <summary>
            /// Resaves only events whose media value is above zero. During the save,
            /// ConvertOldFieldsPreSave turns that value into LiveEventSms. This patch is numbered
            /// before 306, which drops the media column.
            /// </summary>
            private void ConvertLiveEventUpdates(DataTransaction transaction)
            {
                foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(eventObj.Database))
                {
                    foreach (Event evVar in combinedEvent.Events)
                    {
                        int? updates = evVar.retiredFields.liveEventUpdateMedia.Value;
                        if ((updates != null) && (evVar.retiredFields.liveEventUpdateMedia.Value.Value > 0))
                        {
                            evVar.Save(transaction, false, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads the ControlCode and TimeWindowSeconds values from the text after
            /// BeaconMiniMassStart, up to the first /&gt;. Each value starts two characters after
            /// its attribute name, past the = and the quote. Example: ControlCode="100"
            /// TimeWindowSeconds="30" gives code 100 and a 30-second window. Non-numeric values
            /// make int.Parse or double.Parse throw.
            /// </summary>
            public void ConvertEventConfig(string configRaw)
            {
                if (configRaw != null && configRaw.Contains("BeaconMiniMassStart"))
                {
                    string trimmed = configRaw.Substring(configRaw.IndexOf("BeaconMiniMassStart") + "BeaconMiniMassStart".Length);
                    trimmed = trimmed.Substring(0, trimmed.IndexOf("/>"));

                    string ctl = trimmed.Substring(trimmed.IndexOf("ControlCode") + "ControlCode".Length + 2);
                    ctl = ctl.Substring(0, ctl.IndexOf("\""));

                    string window = trimmed.Substring(trimmed.IndexOf("TimeWindowSeconds") + "TimeWindowSeconds".Length + 2);
                    window = window.Substring(0, window.IndexOf("\""));

                    beaconMmsForConversion = new BeaconMmsForConversion(int.Parse(ctl), TimeSpan.FromSeconds(double.Parse(window)));
                }
            }

            /// <summary>
            /// Starts from None and ORs in every CardType value; Card5 is left out when
            /// card5Allowed is false.
            /// </summary>
            private CardType ConvertCard5Allowed(bool card5Allowed)
            {
                CardType newValue = CardType.None;

                foreach (CardType ct in Enum.GetValues(typeof(CardType)))
                {
                    if ((card5Allowed) || (ct != CardType.Card5))
                    {
                        newValue |= ct;
                    }
                }

                return newValue;
            }

            /// <summary>
            /// Each conversion needs a minimum DatabasePatchNumber, and most also need the old
            /// value to be present. Some also need the new field to be unset, so a value already
            /// there is kept.
            /// </summary>
            public void ConvertOldFieldsPreSave(DataTransaction transaction)
            {
                if ((printCertificate.IsInitialised) && (printCertificate.Value))
                {
                    eventObj.SetSplitsPrintOption(SplitsPrintOptions.PrintCertificate, true);
                }

                // Replaces the stored value 3 with Multiple before saving.
                if (eventObj.numberDownloads.Value == NumberDownloadsMoreThanOneClear)
                {
                    eventObj.numberDownloads.Value = (int)NumberDownloads.Multiple;
                }

                if (startTimePrecedence.IsInitialised && eventObj.Database.DatabasePatchNumber >= 276)
                {
                    startTimePrecedenceForConversion = TimePrecedenceHelper.ConvertOldStartTimePrecedence(startTimePrecedence.Value, eventObj.UseAllocatedStartTimes, uniqueStartTimes.Value);
                    
                    // A converted start precedence that takes times from allocation also turns on
                    // UseAllocatedStartTimes.
                    if ((eventObj.UseAllocatedStartTimes == false) && (startTimePrecedenceForConversion.ContainsSource(TimePrecedence.Allocated)))
                    {
                        eventObj.UseAllocatedStartTimes = true;
                    }
                }

                if (finishTimePrecedence.IsInitialised && eventObj.Database.DatabasePatchNumber >= 276)
                {
                    finishTimePrecedenceForConversion = TimePrecedenceHelper.ConvertOldFinishTimePrecedence(finishTimePrecedence.Value);
                }
                if (liveEventUpdateMedia.Value != null &&
                    (liveEventUpdateMedia.Value.Value > 0) &&
                    (eventObj.Database.DatabasePatchNumber >= 304))
                {
                    eventObj.LiveEventSms = true;
                }

                if (teamPunchingWindow.IsInitialised && !eventObj.punchWindow.IsInitialised && (eventObj.Database.DatabasePatchNumber >= 325))
                {
                    eventObj.punchWindow.Value = teamPunchingWindow.Value;
                }

                if (earliestPunch.Value != null && !punchEarliest.Value.HasValue && (eventObj.Database.DatabasePatchNumber >= 325))
                {
                    punchEarliest.Value = earliestPunch.Value;
                }

                if ((blockPunchesBefore.Value != null) && (eventObj.punchBlockBefore.Value == null) && (eventObj.Database.DatabasePatchNumber >= 325))
                {
                    eventObj.punchBlockBefore.Value = blockPunchesBefore.Value;
                }

                // Maps the race number type. 0 does nothing. 1 and 2 create an event bib
                // configuration. 3 clears the combined event's entry bib configuration. 4 sets a
                // competitor configuration on the combined event. Cases 3 and 4 save the combined
                // event in the same transaction.
                if (eventObj.Database.DatabasePatchNumber >= 352)
                {
                    if (raceNumberType.Value != null)
                    {
                        switch (raceNumberType.Value)
                        {
                            case 0:
                                //no race number
                                break;
                            case 1:
                            case 2://auto and manual were the same
                                eventObj.BibNumberTypeEntryEvent = new BibNumberTypeConfig.BibNumberTypeConfig()
                                {
                                    Label = "Bib Number",
                                    Numeric = false,
                                    Unique = false,
                                    Required = false,
                                    AutoConverted = true // Mark this conversion as automatically generated
                                };
                                break;
                            case 3:
                                if (eventObj.CombinedEvent.BibNumberTypeEntry != null)
                                {
                                    eventObj.CombinedEvent.BibNumberTypeEntry = null; //drop anything that was applied directly at the Combined Event level only
                                    eventObj.CombinedEvent.Save(transaction, false, false);
                                }
                                break;
                            case 4:
                                eventObj.CombinedEvent.BibNumberTypeCompetitor = new BibNumberTypeConfig.BibNumberTypeConfig()
                                {
                                    Label = "Bib Number",
                                    Numeric = false,
                                    Unique = false,
                                    Required = false,
                                    AutoConverted = true // Mark this conversion as automatically generated
                                };
                                eventObj.CombinedEvent.Save(transaction, false, false);
                                break;
                        }
                    }
                }

                if (card5Allowed.IsInitialised && !eventObj.cardTypesAllowed.IsInitialised && (eventObj.Database.DatabasePatchNumber >= 387))
                {
                    // Uses the same mapping as patch 387, and only when CardTypesAllowed has no
                    // value yet.
                    eventObj.CardTypesAllowed = ConvertCard5Allowed(card5Allowed.Value);
                }

                if ((disqReasonModel.IsInitialised) && (eventObj.Database.DatabasePatchNumber >= 388))
                {
                    // Orienteering and unknown values change nothing. DNFOnly sets the standard
                    // DNF-only configuration, and DNFOnlyIncludeDNS also includes all entries in
                    // results. On a saved record, these go through the DisqReasonConfig setter, so
                    // a text change also marks results for recalculation.
                    switch (disqReasonModel.Value)
                    {
                        case (int) DisqReasonModel.Orienteering:
                        default:
                            break;

                        case (int)DisqReasonModel.DNFOnly:
                            eventObj.DisqReasonConfig = DisqReasonHelper.StandardDNFOnly;
                            break;

                        case (int) DisqReasonModel.DNFOnlyIncludeDNS:
                            eventObj.ResultsInclude = ResultsInclude.AllEntries;
                            eventObj.DisqReasonConfig = DisqReasonHelper.StandardDNFOnly;
                            break;
                    }
                }

                if (!eventObj.earliestPunchTime.IsInitialised && (eventObj.Database.DatabasePatchNumber >= 396))
                {
                    // A null retired value becomes zero, the same rule as patch 396.
                    eventObj.earliestPunchTime.Value = punchEarliest.Value != null ? punchEarliest.Value.Value : TimeSpan.Zero;
                }
            }

            /// <summary>
            /// Applies saved beacon settings only when exactly one control master matches the
            /// beacon control code. In one transaction it sets the window, and puts beacon mini
            /// mass start then punching-never precedence on every course control using that master.
            /// It then runs a full time Recalc and returns true. Otherwise nothing changes and it
            /// returns false.
            /// </summary>
            public bool AfterRestoredCollectionsRestore(Database.TransactionFailDelegate transactionFail)
            {
                bool result = false;

                if (beaconMmsForConversion != null)
                {
                    Database.TransactionDataChangesDelegate transactionDelegate = null;

                    ControlMaster controlMaster = eventObj.GetControlMasterForStation(new StationConfigCourse(beaconMmsForConversion.ControlCode));
                    if (controlMaster != null)
                    {
                        eventObj.Database.RunTransaction(
                            transactionDelegate ??
                                (transactionDelegate = delegate(DataTransaction transaction)
                                    {
                                        controlMaster.BeaconMiniMassStartWindow = beaconMmsForConversion.TimeWindow;
                                        controlMaster.Save(transaction, false, false);


                                        foreach (Course course in Course.GetCoursesWithControl(controlMaster))
                                        {
                                            foreach (CourseVariant courseVariant in course.Variants)
                                            {
                                                foreach (CourseControl courseControl in courseVariant.Controls)
                                                {
                                                    if (courseControl.ControlMaster == controlMaster)
                                                    {
                                                        courseControl.TimePrecedence = new CourseControlTimePrecedence[]
                                                        {
                                                            TimePrecedenceHelper.CreatePrecedence(TimePrecedence.BeaconMiniMassStart),
                                                            TimePrecedenceHelper.CreatePunchingPrecedence(CourseControlConfig.TimePrecedencePriority.Never),
                                                        };
                                                        courseControl.Save(transaction, false, false);
                                                    }
                                                }
                                            }
                                        }
                                    }),
                            null,
                            transactionFail);

                        eventObj.Recalc(transactionFail, true);

                        result = true;
                    }
                }

                return result;
            }

            #region Public Properties

            public CourseControlTimePrecedence[] StartTimePrecedenceForConversion
            {
                get { return startTimePrecedenceForConversion; }
            }

            public CourseControlTimePrecedence[] FinishTimePrecedenceForConversion
            {
                get { return finishTimePrecedenceForConversion; }
            }

            #endregion

            #region Mini Mass Start

            public DataTable GetOldMiniMassStartPrototype()
            {
                return new MiniMassStartOld(eventObj);
            }

            /// <summary>
            /// Filled by MiniMassStartOld.AfterLoadRecord and keyed by record ID; a repeated ID
            /// makes Dictionary.Add throw.
            /// </summary>
            private Dictionary<Guid, MiniMassStartOld> miniMassStartLookup = new Dictionary<Guid, MiniMassStartOld>();
            public DataTable[] LoadMiniMassStartsFromDatabase()
            {
                return MiniMassStartOld.GetMiniMassStartsForEvent(eventObj);
            }

            /// <summary>
            /// Maps a restored non-download punch ID to its mini mass start ID; registering the
            /// same punch twice throws.
            /// </summary>
            private Dictionary<Guid, Guid> restoreNonDownloadPunchToMininMassStartLookup = new Dictionary<Guid, Guid>();

            /// <summary> Generate a manual value from the mms punch, mmsID provided in RegisterOldMiniMassStartPunch </summary>
            public void MoveMiniMassStartTimeToManual(DataTransaction transaction, SiCardNonDownloadPunch siCardNonDownloadPunch, Guid mmsID)
            {
                // The indexer throws KeyNotFoundException if that mini mass start was not loaded
                // into the lookup.
                MiniMassStartOld mms = miniMassStartLookup[mmsID];
                ManualValuePrototype.ConvertOldMiniMassStart(transaction, siCardNonDownloadPunch.SiCard.EntryEvent, mms.MassStartTime, mms.Name, true); // True for Creation mode - as we want to force the creation of a value in MassStart only mode
            }

            public void RegisterOldMiniMassStartPunch(NonDownloadPunch nonDownloadPunch, Guid mmsID)
            {
                restoreNonDownloadPunchToMininMassStartLookup.Add(nonDownloadPunch.ID, mmsID);
            }

            public void MoveMiniMassStartTimeToManualIfNeeded(DataTransaction transaction, SiCardNonDownloadPunch siCardNonDownloadPunch)
            {
                // Acts only for punches registered through RegisterOldMiniMassStartPunch; others
                // are left alone.
                if (restoreNonDownloadPunchToMininMassStartLookup.ContainsKey(siCardNonDownloadPunch.NonDownloadPunch.ID))
                {
                    MoveMiniMassStartTimeToManual(transaction, siCardNonDownloadPunch, restoreNonDownloadPunchToMininMassStartLookup[siCardNonDownloadPunch.NonDownloadPunch.ID]);
                }
            }

            /// <summary>
            /// Control code and time window taken from the event config text, kept until the
            /// restore can apply them.
            /// </summary>
            private class BeaconMmsForConversion
            {
                private int controlCode;
                private TimeSpan timeWindow;

                public BeaconMmsForConversion(int controlCode, TimeSpan timeWindow)
                {
                    this.controlCode = controlCode;
                    this.timeWindow = timeWindow;
                }

                public int ControlCode
                {
                    get { return controlCode; }
                }

                public TimeSpan TimeWindow
                {
                    get { return timeWindow; }
                }
            }

            /// <summary>
            /// Read-only mapping of the MiniMassStart table. It has no child collections and no
            /// record text, and exists so its rows can be read and turned into manual values.
            /// </summary>
            private class MiniMassStartOld : DataTable<SiTimingDatabase>
            {
                #region Database Fields

                private DataFieldGuid eventId;
                private DataFieldTimeOld massStartTime;
                private DataFieldStringNullable name;
                #endregion

                #region Database Contstraints

                private DataIndex index1;

                #endregion

                #region Variables

                private Event eventObj;

                #endregion

                #region Constructors

                /// <summary>
                /// Loads this event's rows ordered by mass start time; each loaded row adds itself
                /// to the lookup in AfterLoadRecord.
                /// </summary>
                public static MiniMassStartOld[] GetMiniMassStartsForEvent(Event eventObj)
                {
                    SqlBuilder sql = new SqlBuilder();
                    MiniMassStartOld newPrototype = new MiniMassStartOld(eventObj);
                    sql.AddSimpleSelect(newPrototype);
                    sql.Append(" WHERE ");
                    sql.AddWhereEquals( newPrototype.eventId, eventObj.ID);
                    sql.Append(" ORDER BY " + newPrototype.massStartTime.SqlName);
                    return GetDataSet(eventObj.Database, sql,
                        delegate { return new MiniMassStartOld(eventObj); }, null, null);
                }

                public MiniMassStartOld(Event eventObj)
                    : base(eventObj.Database, "MiniMassStart", true)
                {
                    this.eventObj = eventObj;

                    // The whole table is marked with the patch number that drops it.
                    PatchNumberRetired = 283;

                    eventId = new DataFieldGuid(this, "EventID", this.eventObj);
                    eventId.SetOldName("StageID", 169);
                    eventId.Value = eventObj.ID;

                    massStartTime = new DataFieldTimeOld(this, "MassStartTime", 283);

                    name = new DataFieldStringNullable(this, "Name", 15, false);

                    index1 = new DataIndex(this, 1, true, eventId);
                }

                protected override void AfterLoadRecord()
                {
                    base.AfterLoadRecord();

                    // Adds itself to the owning event's lookup so MoveMiniMassStartTimeToManual
                    // can find it by ID.
                    eventObj.retiredFields.miniMassStartLookup.Add(ID, this);
                }

                protected override bool ShouldRestoreRecord()
                {
                    // Don't restore in skeleton restore mode (was the mode used when Exporting).
                    if (eventObj.CombinedEvent.SkeletonRestore)
                    {
                        // A skeleton restore never brings these rows back.
                        return false;
                    }

                    return base.ShouldRestoreRecord();
                }

                #endregion

                #region Database Functions

                public override DataCollection[] Collections
                {
                    // No child collections.
                    get { return null; }
                }

                protected override DataTable ParentObject
                {
                    get { return eventObj; }
                }
                #endregion

                #region Public Properties

                public override string RecordRepresentation
                {
                    get { return null; }
                }

                public TimeSpan MassStartTime
                {
                    get { return massStartTime.Value; }
                }

                public string Name
                {
                    get { return name.Value; }
                }

                /// <summary>
                /// Patch 283 drops the table. Patch 405 drops it again only if it still exists,
                /// checking the SQL Server sys.tables catalog view, so running it on a database
                /// where the table is already gone does nothing.
                /// </summary>
                protected override Patch[] GetPatches()
                {
                    return new List<Patch>(base.GetPatches())
                    {
                        CreatePatch(283, DropTable),
                        CreatePatch(405, delegate
                        {
                            return "IF EXISTS (SELECT * FROM sys.tables WHERE name = '" + TableName + "') DROP TABLE " + TableName;
                        })
                    }.ToArray();
                }

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
