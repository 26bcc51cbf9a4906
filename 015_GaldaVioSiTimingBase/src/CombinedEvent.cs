/*
 * Maps one row of the CombinedEvent table to typed data fields. The row holds settings shared by
 * its child Event rows: competitor counts, SI-Card allocation, name style, time formats, custom
 * fields and XML configs, plus replication and HTML generation settings. Static query methods
 * build SQL with SqlBuilder and load rows through DataTable.GetDataSet. A query either joins Event
 * columns into the same result and sets loadedEventsJoin, or leaves AfterLoadRecord to fetch the
 * events through Event.GetEventsForCombinedEvent. Overrides hook the base class's save, restore
 * and replication paths. The nested RetiredFields class keeps old columns readable so they can be
 * converted into current fields, and it registers the patches that move their data and then drop
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.Base;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Drawing;
using GaldaVio.SiTimingBase.SocialMedia;
using GaldaVio.SiTimingBase.CustomFieldsConfig;
using GaldaVio.SiTimingBase.EligibilityConfig;
using GaldaVio.SiTimingBase.CategoryTypeConfig;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using GaldaVio.SiTimingBase.ClubTypeConfig;
using GaldaVio.SiTimingBase.NameStyleConfig;
using GaldaVio.SiTimingBase.CombinedEventClassConfig;
using GaldaVio.SiTimingBase.HTMLExportConfig;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Both list interfaces are implemented, and their ID members are given explicitly near the end
    /// of the class, both returning the base row ID. The static list builders return CombinedEvent
    /// arrays typed as ICombinedEventForEventsList where needed.
    /// </summary>
    public class CombinedEvent : DataTable<SiTimingDatabase>, ICombinedEventForEventsList, ISessionFilter
    {
        /// <summary>
        /// The constructor uses this as the column length of HTMLGenerationPath, so it is the
        /// longest path the field accepts.
        /// </summary>
        public const int HtmlGenerationPathLength = 200;

        public const int HtmlGenerationOnceValue = -2147483648;

        /// <summary>
        /// Selects how much of a backup is restored. Skeleton stops ShouldRestoreFieldValue from
        /// restoring replicationMode, and it makes name style conversion use the skeleton variant.
        /// Only FullIncludeReplicationRecords lets ReplicationQueue rows be restored. WholeEvent
        /// does neither of these.
        /// </summary>
        public enum RestoreType
        {
            Skeleton,
            WholeEvent,
            FullIncludeReplicationRecords
        }

        /// <summary>
        /// Starts as the fullest restore. SetRestoreType changes it, and SkeletonRestore and the
        /// ReplicationQueue collection factory read it.
        /// </summary>
        private CombinedEvent.RestoreType restoreType = CombinedEvent.RestoreType.FullIncludeReplicationRecords;

        /// <summary>
        /// The constructor passes this to the base class and also registers "MultiStage" as the
        /// older name of the same table.
        /// </summary>
        private const string TableNameToUse = "CombinedEvent";

        /// <summary>
        /// Constructed before every current field, so the old columns it declares are registered on
        /// this same table.
        /// </summary>
        private RetiredFields retiredFields;
        private DataFieldString name;
        private DataFieldBoolean singleEvent;
        /// <summary>
        /// Stored as a nullable int and cast to the CategoryResultsType enum by its property.
        /// EnforceFieldValues clears it whenever no CategoryType is configured.
        /// </summary>
        private DataFieldIntNullable categoryResultsType;
        /// <summary>
        /// Both counts default to 1. SaveValidate requires min &lt;= max, and it allows min 0 only
        /// when max is also 0. A max of 0 makes EnforceFieldValues clear all competitor-level
        /// settings.
        /// </summary>
        private DataFieldInt minNumberCompetitors;
        private DataFieldInt maxNumberCompetitors;
        private DataFieldXml<CustomFieldEventDocument> customFields;
        private DataFieldXml<EligibilityFields> eligibility;
        private DataFieldInt specialResultsFormats;
        private DataFieldXml<CombinedEventClassConfig.CombinedEventClassConfig> classConfig;
        /// <summary>
        /// This is the persisted form of cardAllocation. AfterLoadRecord builds the CardAllocation
        /// object from it, and the CardAllocation setter writes it back.
        /// </summary>
        private DataFieldInt cardAllocationType;
        /// <summary>
        /// Read through ReplicationModeFromInt, so integers outside the enum read as null. A
        /// skeleton restore does not restore it. FieldReplicationValueSave writes it only when
        /// saving a backup.
        /// </summary>
        private DataFieldIntNullable replicationMode;
        private CategoryType.CategoryTypeField categoryTypeConfig;
        private DataFieldBoolean useGenderDOB;
        private DataFieldXml<HTMLExportConfigs> htmlExportConfig;
        /// <summary>
        /// FieldReplicationValueSave never writes this field or htmlGenerationFrequency. A non-null
        /// frequency is what GetForHtmlGeneration selects on and what produces the "HTML
        /// Generating" status.
        /// </summary>
        private DataFieldStringNullable htmlGenerationPath;
        private DataFieldIntNullable htmlGenerationFrequency;
        private DataFieldXml<ClubTypeConfig.ClubTypeConfig> clubTypeConfig;
        private DataFieldBoolean useCountry;
        private DataFieldInt courseClassSortOptions;
        private DataFieldBoolean onlineResultsHideEvent;
        private DataFieldXml<NameStyleConfig.NameStyleConfig> nameStyleConfig;
        private DataFieldString timeFormatDisplay;
        private DataFieldString timeFormatCalculation;
        private DataFieldXml<BibNumberTypeConfig.BibNumberTypeConfig> bibNumberTypeEntry;
        private DataFieldXml<BibNumberTypeConfig.BibNumberTypeConfig> bibNumberTypeCompetitor;
        private DataFieldXml<MembershipTypeConfigs> membershipTypes;
        private DataFieldIntNullable nonCompetitiveEventSortOrder;
        /// <summary>
        /// Set by the factories in GetAllFast and GetEventList, which fill events from joined
        /// columns. It stops AfterLoadRecord from loading the events a second time.
        /// </summary>
        private bool loadedEventsJoin;
        /// <summary>
        /// Cached object derived from nameStyleConfig. CreateNameStyleType rebuilds it after each
        /// deserialisation and each time the NameStyleConfig setter runs.
        /// </summary>
        private NameStyleType nameStyleType;
        private CardAllocation cardAllocation;
        /// <summary>
        /// Kept in the order AddEvent was called. Events returns a copy sorted by
        /// CombinedEventOrder, while EventsForEventsList returns it unsorted.
        /// </summary>
        private List<Event> events = new List<Event>();

        /// <summary>
        /// Loads one row by primary key. The delegate is the factory GetRowById uses to make the
        /// empty instance it fills.
        /// </summary>
        public static CombinedEvent GetById(SiTimingDatabase database, Guid id)
        {
            return DataTable.GetRowById<CombinedEvent>(database, id,
                delegate()
                {
                    return new CombinedEvent(database);
                });
        }

        /// <summary>
        /// Loads every row with a plain select. Since loadedEventsJoin stays false, AfterLoadRecord
        /// loads each row's events separately before the sort runs.
        /// </summary>
        public static CombinedEvent[] GetAll(SiTimingDatabase database)
        {
            SqlBuilder sb = new SqlBuilder();
            CombinedEvent instance = new CombinedEvent(database);
            sb.AddSimpleSelect(instance);
            CombinedEvent[] combinedEvents = DataTable.GetDataSet<CombinedEvent>(database, sb,
                delegate()
                {
                    return new CombinedEvent(database);
                },
                null,
                null);
            // CompareByDate reads EventsForEventsList, so this sort depends on the events already
            // being attached to each row.
            Array.Sort(combinedEvents, new Comparison<CombinedEvent>(CompareByDate));
            return combinedEvents;
        }

        /// <summary>
        /// Matches the name exactly through AddWhereEquals. It returns an array because more than
        /// one row can carry the same name.
        /// </summary>
        public static CombinedEvent[] GetByName(SiTimingDatabase database, string name)
        {
            SqlBuilder sb = new SqlBuilder();
            CombinedEvent instance = new CombinedEvent(database);
            sb.AddSimpleSelect(instance);
            sb.Append(" WHERE ");
            sb.AddWhereEquals(instance.name, name);

            CombinedEvent[] combinedEvents = DataTable.GetDataSet<CombinedEvent>(database, sb,
                delegate()
                {
                    return new CombinedEvent(database);
                },
                null,
                null);
            Array.Sort(combinedEvents, new Comparison<CombinedEvent>(CompareByDate));
            return combinedEvents;
        }

        /// <summary>
        /// Loads rows and their events in one query by LEFT JOINing the Event table. The factory
        /// marks each row with loadedEventsJoin. The second delegate receives each read record with
        /// its CombinedEvent and builds an Event from that record's Event columns, passing the
        /// combined event to the Event constructor.
        /// </summary>
        public static CombinedEvent[] GetAllFast(SiTimingDatabase database)
        {
            SqlBuilder sb = new SqlBuilder();
            CombinedEvent instance = new CombinedEvent(database);
            Event.EventPrototype events = new Event.EventPrototype(instance);

            // SqlFieldList is given both prototypes, so the select list holds the CombinedEvent
            // columns and the Event columns side by side for the two delegates to read.
            sb.Append("SELECT " + SqlFieldList(instance, events.Prototype) + " FROM " + instance.TableName);
            sb.Append(" LEFT JOIN " + events.Prototype.TableName + " ON " + events.CombinedEventId.SqlJoinOn);

            CombinedEvent[] combinedEvents = DataTable.GetDataSet<CombinedEvent>(database, sb,
                delegate() { return new CombinedEvent(database) { loadedEventsJoin = true }; },
                delegate(CombinedEvent combinedEvent, GaldaVio.Data.Database.ReadData data) {
                    CreateFromFieldValues<Event>(database, data, delegate() { return new Event(combinedEvent); }, null); },
                null);
            Array.Sort(combinedEvents, new Comparison<CombinedEvent>(CompareByDate));
            return combinedEvents;
        }

        /// <summary>
        /// Builds a lighter list for event pickers. It selects only the columns in distinctFields
        /// and counts EntryEvent rows per event. SQL Count over a column skips nulls, so with the
        /// LEFT JOINs an event with three entries reports 3, and an event with none reports 0
        /// instead of 1.
        /// </summary>
        public static ICombinedEventForEventsList[] GetEventList(SiTimingDatabase database)
        {
            SqlBuilder sb = new SqlBuilder();
            CombinedEvent instance = new CombinedEvent(database);
            Event.EventPrototype events = new Event.EventPrototype(instance);
            EntryEvent.EntryEventPrototype entryEvents = new EntryEvent.EntryEventPrototype(events.Prototype);

            // Each field here goes into both the SELECT list and the GROUP BY, so any field added
            // to this array is grouped on automatically.
            DataField[] distinctFields = new DataField[] { 
                instance.IDField, instance.name, instance.singleEvent,
                instance.replicationMode, instance.htmlGenerationFrequency,
                events.IDField, events.CombinedEventOrder, 
                events.Date, events.SeriesName, events.FinalForResults,
                events.ClosedOnline
            };

            sb.Append("SELECT " + CommonFunctions.GenericJoin<DataField>(", ", distinctFields,
                field => { return field.AsAutoName; })
                + ", Count(" + entryEvents.Id.SqlName + ") AS Count"
                + " FROM " + instance.TableName);

            sb.Append(" LEFT JOIN " + events.Prototype.TableName + " ON " + events.CombinedEventId.SqlJoinOn);
            sb.Append(" LEFT JOIN " + entryEvents.Prototype.TableName + " ON " + entryEvents.EventId.SqlJoinOn);
            // Grouping by every selected field plus the event ID gives one result row per event,
            // and that row carries the event's entry count.
            sb.Append(" GROUP BY " + events.IDField.SqlName + ", " + CommonFunctions.GenericJoin<DataField>(", ", distinctFields,
                field => { return field.SqlName; }));

            CombinedEvent[] combinedEvents = DataTable.GetDataSet<CombinedEvent>(database, sb,
                delegate() { return new CombinedEvent(database) { loadedEventsJoin = true }; },
                delegate(CombinedEvent combinedEvent, GaldaVio.Data.Database.ReadData data) 
                {
                    // The Event constructor overload takes the aggregated "Count" column from the
                    // same record that the Event's own fields come from.
                    CreateFromFieldValues<Event>(database, data, delegate() { return new Event(combinedEvent, data.GetFieldByName("Count")); }, null);
                },
                null);
            // The CombinedEvent array is returned as ICombinedEventForEventsList[] through array
            // covariance. The sort is the same newest-first order the other list methods use.
            Array.Sort(combinedEvents, new Comparison<CombinedEvent>(CompareByDate));
            return combinedEvents;
        }

        /// <summary>
        /// Orders the list with dateless groups first and then newest first. A group with no event
        /// dates compares below one that has dates, since x with dates against y without gives 1.
        /// Otherwise it compares the first element of Event.DateRange in descending order and
        /// breaks ties on the last element. Example: x spans 1–3 May and y spans 1–2 May. The first
        /// dates are equal, then -(3 May vs 2 May) gives -1, so x comes first.
        /// </summary>
        private static int CompareByDate(ICombinedEventForEventsList x, ICombinedEventForEventsList y)
        {
            int result = 0;
            Date[] xEventDateRange = Event.DateRange(x.EventsForEventsList);
            Date[] yEventDateRange = Event.DateRange(y.EventsForEventsList);

            if (xEventDateRange.Length == 0 && yEventDateRange.Length == 0)
            {
                result = 0;
            }
            else if (xEventDateRange.Length > 0 && yEventDateRange.Length == 0)
            {
                result = 1;
            }
            else if (xEventDateRange.Length == 0 && yEventDateRange.Length > 0)
            {
                result = -1;
            }
            else
            {
                result = -xEventDateRange[0].CompareTo(yEventDateRange[0]);
                if (result == 0)
                {
                    result = -xEventDateRange[xEventDateRange.Length - 1]
                        .CompareTo(yEventDateRange[yEventDateRange.Length - 1]);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the status labels shown beside a list entry, always in this order: provisional,
        /// replication mode, HTML generation, open online. With no events, anyProvisional stays
        /// false and allClosedOnline stays true, so only the replication and HTML labels can
        /// appear.
        /// </summary>
        public static string[] EventListStatusMessages(ICombinedEventForEventsList combinedEvent, bool showClosedOnline = false)
        {
            bool anyProvisional = false;
            bool allClosedOnline = true;
            foreach (IEventForEventsList eventObj in combinedEvent.EventsForEventsList)
            {
                if (!eventObj.FinalForResults) 
                {
                    anyProvisional = true;
                }
                if (!eventObj.ClosedOnline) 
                {
                    allClosedOnline = false;
                }
            }
            List<string> messages = new List<string>();
            if (anyProvisional)
            {
                messages.Add("Provisional Results");
            }
            if (combinedEvent.ReplicationMode != null)
            {
                // The replication mode's enum name is turned into display text by
                // CommonFunctions.FormatEnumName, instead of using a fixed label.
                messages.Add(CommonFunctions.FormatEnumName(combinedEvent.ReplicationMode.Value.ToString()));
            }
            if (combinedEvent.HtmlGenerationFrequency != null)
            {
                messages.Add("HTML Generating");
            }
            // "Open Online" is added only when the caller asks for it and at least one event is
            // still open.
            if (showClosedOnline && !allClosedOnline)
            {
                messages.Add("Open Online");
            }
            return messages.ToArray();
        }

        /// <summary>
        /// Gathers every event, across all combined events, that shares the input event's
        /// SeriesName. The SQL join keeps only combined events that have a matching event. Each
        /// loaded row then brings all of its events through AfterLoadRecord, so the loop below
        /// filters on SeriesName again.
        /// </summary>
        public static Event[] GetSeries(Event eventInput)
        {
            SqlBuilder sb = new SqlBuilder();
            CombinedEvent instance = new CombinedEvent(eventInput.Database);
            Event.EventPrototype events = new Event.EventPrototype(instance);

            sb.AddSimpleSelect(instance);
            sb.Append(" LEFT JOIN " + events.Prototype.TableName + " ON " + events.CombinedEventId.SqlJoinOn);
            sb.Append(" WHERE ");
            sb.AddWhereEquals(events.SeriesName, eventInput.SeriesName);

            List<Event> seriesEvents = new List<Event>();
            foreach (CombinedEvent instanceResult in DataTable.GetDataSet<CombinedEvent>(eventInput.Database, sb,
                delegate() { return new CombinedEvent(eventInput.Database); }, null, null))
            {
                foreach (Event evt in instanceResult.Events)
                {
                    if (evt.SeriesName == eventInput.SeriesName)
                    {
                        seriesEvents.Add(evt);
                    }
                }
            }

            Event[] sortedSeriesEvents = seriesEvents.ToArray();
            // Sorts by event date. Same-date events are ordered by CombinedEventOrder only inside
            // one combined event. Same-date events from different combined events compare as 0,
            // and Array.Sort is unstable, so their relative order is not fixed.
            Array.Sort(sortedSeriesEvents, delegate(Event x, Event y)
            {
                int result = x.Date.CompareTo(y.Date);
                if (result == 0 && x.CombinedEvent == y.CombinedEvent)
                {
                    result = x.CombinedEventOrder.CompareTo(y.CombinedEventOrder);
                }
                return result;
            });
            return sortedSeriesEvents;
        }

        /// <summary>
        /// The INNER JOIN with ClosedOnline = false keeps only combined events that have at least
        /// one open event. Each row still loads all its events, so closed ones are filtered out
        /// again in the loop. The result is sorted newest date first.
        /// </summary>
        public static Event[] GetEventsOpenOnline(SiTimingDatabase database)
        {
            SqlBuilder sb = new SqlBuilder();
            CombinedEvent instance = new CombinedEvent(database);
            Event.EventPrototype events = new Event.EventPrototype(instance);

            sb.AddSimpleSelect(instance);
            sb.Append(" INNER JOIN " + events.Prototype.TableName + " ON " + events.CombinedEventId.SqlJoinOn);
            sb.Append(" WHERE ");
            sb.AddWhereEquals(events.ClosedOnline, false);

            List<Event> filteredEvents = new List<Event>();
            foreach (CombinedEvent instanceResult in DataTable.GetDataSet<CombinedEvent>(database, sb,
                delegate() { return new CombinedEvent(database); }, null, null))
            {
                foreach (Event evt in instanceResult.Events)
                {
                    if (!evt.ClosedOnline)
                    {
                        filteredEvents.Add(evt);
                    }
                }
            }

            Event[] sortedEvents = filteredEvents.ToArray();
            Array.Sort(sortedEvents, delegate(Event x, Event y)
            {
                return -x.Date.CompareTo(y.Date);
            });
            return sortedEvents;
        }

        /// <summary>
        /// Selects the rows whose htmlGenerationFrequency meets the "&lt;&gt;" null condition given
        /// to AddWhere, which is the setting that EventListStatusMessages reports as "HTML
        /// Generating". Unlike the other list methods, the result is not sorted.
        /// </summary>
        public static CombinedEvent[] GetForHtmlGeneration(SiTimingDatabase database)
        {
            SqlBuilder sb = new SqlBuilder();
            CombinedEvent instance = new CombinedEvent(database);
            sb.AddSimpleSelect(instance);
            sb.Append(" WHERE ");
            sb.AddWhere(instance.htmlGenerationFrequency, null, "<>");
            return DataTable.GetDataSet<CombinedEvent>(database, sb,
                delegate()
                {
                    return new CombinedEvent(database);
                },
                null,
                null);
        }

        /// <summary>
        /// Walks the chain SiCard → EntryEvent → Event → CombinedEvent to find the combined events
        /// where the card number was used. Within each one it collects every punch on that card
        /// that carries a SiacVoltage reading, paired with its SiCard. Results are ordered by event
        /// date newest first, and then by later calculated time of day first.
        /// </summary>
        public static PunchBaseToSiCard[] GetSiacBatteryHistory(SiTimingDatabase database, int cardNumber)
        {
            SqlBuilder sb = new SqlBuilder();
            CombinedEvent instance = new CombinedEvent(database);
            Event.EventPrototype events = new Event.EventPrototype(instance);
            EntryEvent.EntryEventPrototype entryEvents = new EntryEvent.EntryEventPrototype(events.Prototype);
            SiCard.SiCardPrototype siCards = new SiCard.SiCardPrototype(entryEvents.Prototype);

            sb.Append("SELECT ");
            // Only the CombinedEvent columns are selected, even though the FROM starts at the
            // SiCard table, so each result row can be loaded as a CombinedEvent.
            sb.Append(SqlFieldList(instance));
            sb.Append(" FROM ");
            sb.Append(siCards.Prototype.TableName);
            sb.Append(" INNER JOIN ");
            sb.Append(entryEvents.Prototype.TableName);
            sb.Append(" ON ");
            sb.Append(siCards.EntryEventId.SqlJoinOn);
            sb.Append(" INNER JOIN ");
            sb.Append(events.Prototype.TableName);
            sb.Append(" ON ");
            sb.Append(entryEvents.EventId.SqlJoinOn);
            sb.Append(" INNER JOIN ");
            sb.Append(instance.TableName);
            sb.Append(" ON ");
            sb.Append(events.CombinedEventId.SqlJoinOn);
            sb.Append(" WHERE ");
            sb.AddWhereEquals(siCards.CardNumber, cardNumber);

            List<PunchBaseToSiCard> results = new List<PunchBaseToSiCard>();
            foreach (CombinedEvent instanceResult in DataTable.GetDataSet<CombinedEvent>(
                database, sb, delegate() { return new CombinedEvent(database); }, null, null))
            {
                foreach (Event evt in instanceResult.Events)
                {
                    // The cards are fetched again per event with EntryEvent.GetByCardNumber,
                    // because the query above returned only the combined event rows.
                    foreach (SiCard card in EntryEvent.GetByCardNumber(evt, cardNumber))
                    {
                        foreach (PunchBase punch in card.PunchesCombined(true))
                        {
                            if (punch.SiacVoltage != null)
                            {
                                results.Add(new PunchBaseToSiCard(punch, card));
                            }
                        }
                    }
                }
            }

            PunchBaseToSiCard[] array = results.ToArray();
            Array.Sort(array, delegate(PunchBaseToSiCard x, PunchBaseToSiCard y)
            {
                int result = -x.SiCard.EntryEvent.Event.Date.CompareTo(y.SiCard.EntryEvent.Event.Date);
                if (result == 0)
                {
                    result = -CommonFunctions.CompareTimes(x.Punch.CalculatedTimeOfDay, y.Punch.CalculatedTimeOfDay);
                }
                return result;
            });
            return array;
        }

        /// <summary>
        /// Converts the stored integer only when Enum.IsDefined recognises it. A null, or any
        /// integer that is not a defined ReplicationMode value, gives null and so reads as no
        /// replication.
        /// </summary>
        private static ReplicationMode? ReplicationModeFromInt(int? intValue)
        {
            if (intValue != null && System.Enum.IsDefined(typeof(ReplicationMode), intValue.Value))
            {
                return (ReplicationMode)intValue.Value;
            }
            return null;
        }

        /// <summary>
        /// Registers every column on this table. The numbers passed to SetOldName and
        /// PatchNumberCreated from 217 upward match patches registered in GetPatches or
        /// RetiredFields.GetPatches, so any new field needs its number kept in step with a patch
        /// there.
        /// </summary>
        public CombinedEvent(SiTimingDatabase database)
            : base(database, TableNameToUse)
        {
            // Lets the table be found under its older name when the database is below the given
            // patch.
            SetOldTableName("MultiStage", 142);
            retiredFields = new RetiredFields(this);

            name = new DataFieldString(this, "Name", 50);
            singleEvent = new DataFieldBoolean(this, "SingleEvent");
                singleEvent.SetOldName("SingleStage", 144);
            categoryResultsType = new DataFieldIntNullable(this, "CategoryResultsType");
            minNumberCompetitors = new DataFieldInt(this, "MinNumberCompetitors", 1);
                minNumberCompetitors.SetOldName("MinTeamSize", 335);
            maxNumberCompetitors = new DataFieldInt(this, "MaxNumberCompetitors", 1);
                maxNumberCompetitors.SetOldName("MaxTeamSize", 336);
            // The fourth argument is a hook that rewrites the raw XML before it is deserialised
            // (CustomFieldsPreDeserialise), and the fifth is a callback run afterwards. The name
            // style field passes CreateNameStyleType as that callback.
            customFields = new DataFieldXml<CustomFieldEventDocument>(this, "CustomFields", "CustomFieldsConfig.xsd", CustomFieldsPreDeserialise, null);
            eligibility = new DataFieldXml<EligibilityFields>(this, "Eligibility", "EligibilityConfig.xsd");
            specialResultsFormats = new DataFieldInt(this, "SpecialResultsFormats", 0);
            classConfig = new DataFieldXml<CombinedEventClassConfig.CombinedEventClassConfig>(this, "ClassConfig", "CombinedEventClassConfig.xsd", ClassConfigPreDeserialise);
            cardAllocationType = new DataFieldInt(this, "CardAllocationType");
                cardAllocationType.SetOldName("CardsSpecificCompetitors", 232);
            replicationMode = new DataFieldIntNullable(this, "ReplicationMode");
            categoryTypeConfig = new CategoryType.CategoryTypeField(this, "CategoryTypeConfig", 6);
            useGenderDOB = new DataFieldBoolean(this, "UseGenderDOB", false);
            htmlExportConfig = new DataFieldXml<HTMLExportConfigs>(this, "HtmlExportConfig", "HTMLExportConfig.xsd");
            htmlGenerationPath = new DataFieldStringNullable(this, "HTMLGenerationPath", HtmlGenerationPathLength);
            htmlGenerationFrequency = new DataFieldIntNullable(this, "HTMLGenerationFrequency");
            // Fields given PatchNumberCreated exist only from that patch onward. GetPatches pairs
            // each of these with a CreateField patch of the same number.
            clubTypeConfig = new DataFieldXml<ClubTypeConfig.ClubTypeConfig>(this, "ClubTypeConfig", "ClubTypeConfig.xsd", ClubTypeConfigPreDeserialise);
                clubTypeConfig.PatchNumberCreated = 217;
            useCountry = new DataFieldBoolean(this, "UseCountry", false);
                useCountry.PatchNumberCreated = 218;
            courseClassSortOptions = new DataFieldInt(this, "CourseClassSortOptions", 0);
                courseClassSortOptions.PatchNumberCreated = 244;
            onlineResultsHideEvent = new DataFieldBoolean(this, "OnlineResultsHideEvent", false);
                onlineResultsHideEvent.PatchNumberCreated = 256;
            nameStyleConfig = new DataFieldXml<NameStyleConfig.NameStyleConfig>(this, "NameStyleConfig", "NameStyleConfig.xsd", null, CreateNameStyleType);
                nameStyleConfig.PatchNumberCreated = 314;
            timeFormatDisplay = new DataFieldString(this, "TimeFormatDisplay", 12);
                timeFormatDisplay.PatchNumberCreated = 340;
            timeFormatCalculation = new DataFieldString(this, "TimeFormatCalculation", 12);
                timeFormatCalculation.PatchNumberCreated = 340;
            bibNumberTypeEntry  = new DataFieldXml<BibNumberTypeConfig.BibNumberTypeConfig>(this, "BibNumberTypeEntry", "BibNumberTypeConfig.xsd");
                bibNumberTypeEntry.PatchNumberCreated = 351;
            bibNumberTypeCompetitor = new DataFieldXml<BibNumberTypeConfig.BibNumberTypeConfig>(this, "BibNumberTypeCompetitor", "BibNumberTypeConfig.xsd");
                bibNumberTypeCompetitor.PatchNumberCreated = 351;
            membershipTypes = new DataFieldXml<MembershipTypeConfigs>(this, "MembershipTypes", "MembershipTypeConfig.xsd");
                membershipTypes.PatchNumberCreated = 376;
            nonCompetitiveEventSortOrder = new DataFieldIntNullable(this, "NonCompetitiveEventSortOrder");
                nonCompetitiveEventSortOrder.PatchNumberCreated = 393;
        }

        /// <summary>
        /// Runs after a row's columns are read. cardAllocation is built only when the column was
        /// initialised, so otherwise it stays null. Events are loaded here only when the query did
        /// not already join them.
        /// </summary>
        protected override void AfterLoadRecord()
        {
            base.AfterLoadRecord();

            if (cardAllocationType.IsInitialised)
            {
                cardAllocation = new CardAllocation((CardAllocation.CardAllocationType)cardAllocationType.Value);
            }

            if (!loadedEventsJoin)
            {
                Event.GetEventsForCombinedEvent(this);
            }
        }

        /// <summary>
        /// Rewrites old custom field XML that has no "Visibility" anywhere in it. Each opening
        /// CustomFieldEvent tag is rebuilt with only a Visibility attribute, which is built from
        /// whether the old tag held Visible="false". Example: &lt;CustomFieldEvent&gt; becomes
        /// &lt;CustomFieldEvent Visibility="Results Splits"&gt;, and &lt;CustomFieldEvent
        /// Visible="false"&gt; becomes &lt;CustomFieldEvent Visibility=""&gt;.
        /// </summary>
        private string CustomFieldsPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw) && !configRaw.Contains("Visibility"))
            {
                string remaining = configRaw;
                StringBuilder builder = new StringBuilder();
                // The search text "<CustomFieldEvent" also matches the start of
                // "<CustomFieldEventDocument", and closing tags are not matched because they begin
                // with "</".
                while (remaining.Contains("<CustomFieldEvent"))
                {
                    string before = remaining.Substring(0, remaining.IndexOf("<CustomFieldEvent") + "<CustomFieldEvent".Length);
                    remaining = remaining.Substring(before.Length);
                    builder.Append(before);

                    string end = remaining.Substring(0, remaining.IndexOf(">") + 1);
                    remaining = remaining.Substring(end.Length);

                    // When the rest of the tag begins with "Document", the match was the document
                    // root, and that tag is copied unchanged.
                    if (!end.StartsWith("Document"))
                    {
                        List<string> visibility = new List<string>();
                        if (!end.Contains("Visible=\"false\""))
                        {
                            visibility.Add(CustomFieldsConfig.Visibility.Results.ToString());
                            visibility.Add(CustomFieldsConfig.Visibility.Splits.ToString());
                        }
                        builder.Append(" Visibility=\"");
                        // The flag names are joined with spaces, which is the form XmlSerializer
                        // uses for a flags enum written as an attribute.
                        builder.Append(string.Join(" ", visibility.ToArray()));
                        builder.Append("\">");
                    } 
                    else 
                    {
                        builder.Append(end);
                    }
                }
                builder.Append(remaining);
                configRaw = builder.ToString();
            }
            return configRaw;
        }

        /// <summary>
        /// Converts class config XML saved under the older "Stage" naming. The root name is
        /// replaced first. If "Stage" were replaced first, "MultiStageClassConfig" would become
        /// "MultiEventClassConfig" and the first Replace would then find nothing.
        /// </summary>
        private string ClassConfigPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw) && configRaw.Contains("MultiStageClassConfig"))
            {
                configRaw = configRaw.Replace("MultiStageClassConfig", "CombinedEventClassConfig");
                configRaw = configRaw.Replace("Stage", "Event");
            }
            return configRaw;
        }

        /// <summary>
        /// Wraps old club XML in a ClubList element. It inserts &lt;ClubList&gt; before the first
        /// "&lt;Club " and puts &lt;/ClubList&gt; before the closing root tag. Example:
        /// &lt;ClubTypeConfig&gt;&lt;Club .../&gt;&lt;/ClubTypeConfig&gt; becomes
        /// &lt;ClubTypeConfig&gt;&lt;ClubList&gt;&lt;Club
        /// .../&gt;&lt;/ClubList&gt;&lt;/ClubTypeConfig&gt;. XML that already contains
        /// "&lt;ClubList" is returned unchanged.
        /// </summary>
        private string ClubTypeConfigPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw) && configRaw.Contains("<Club ") && !configRaw.Contains("<ClubList"))
            {
                string before = configRaw.Substring(0, configRaw.IndexOf("<Club "));
                string after = configRaw.Substring(before.Length);
                configRaw = before + "<ClubList>" + after.Replace("</ClubTypeConfig>", "</ClubList></ClubTypeConfig>");
            }
            return configRaw;
        }

        /// <summary>
        /// Rebuilds the cached NameStyleType from the current config. The XML field calls it after
        /// each deserialisation, and the NameStyleConfig setter calls it after each assignment.
        /// </summary>
        private void CreateNameStyleType()
        {
            nameStyleType = new NameStyleType(nameStyleConfig.Value);
        }

        /// <summary>
        /// A single-event row is shown to users as "Event" rather than under the table's own
        /// readable name.
        /// </summary>
        public override string ReadableTableName
        {
            get
            {
                if (IsSingleEvent)
                {
                    return "Event";
                }
                return base.ReadableTableName;
            }
        }

        /// <summary>
        /// During a skeleton restore, replicationMode is not restored, so the row keeps its current
        /// value and does not take the backup's.
        /// </summary>
        protected override bool ShouldRestoreFieldValue(DataField field)
        {
            bool result = base.ShouldRestoreFieldValue(field);
            if (SkeletonRestore && field == replicationMode)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Lists the child collections used for backup and restore, in this order: the retired Logo
        /// collection, entries, events, then the replication queue. Each DataCollection is given a
        /// factory for a blank child, a way to list existing children, and a lookup by ID.
        /// </summary>
        public override DataTable.DataCollection[] Collections
        {
            get
            {
                List<DataTable.DataCollection> list = new List<DataTable.DataCollection>();
                list.AddRange(retiredFields.Collections);
                list.Add(new DataTable.DataCollection
                    (
                        delegate
                        {
                            return new Entry(this);
                        },
                        delegate
                        {
                            return Entry.GetAllEntriesOnCombinedEvent(this);
                        },
                        (Guid id) =>
                        {
                            return Entry.GetById(this, id);
                        }
                    ));
                list.Add(new DataTable.DataCollection(
                    delegate
                    {
                        return new Event(this);
                    },
                    delegate
                    {
                        return Events;
                    },
                    (Guid id) =>
                    {
                        return GetEventById(id);
                    }
                    ));
                list.Add(new DataTable.DataCollection
                    (
                        delegate
                        {
                            ReplicationQueue rq = new ReplicationQueue(this);
                            // Replication queue records are restored only when the restore type is
                            // FullIncludeReplicationRecords.
                            rq.SetShouldRestore(restoreType == RestoreType.FullIncludeReplicationRecords);
                            return rq;
                        },
                        delegate
                        {
                            return ReplicationQueue.GetAllForContext(this);
                        },
                        (Guid id) =>
                        {
                            return ReplicationQueue.GetById(this, id);
                        }
                    ));
                return list.ToArray();
            }
        }

        /// <summary>
        /// Returning null makes a combined event a top-level row, with no parent row above it.
        /// </summary>
        protected override DataTable ParentObject
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Must be set before a restore to take effect. It is read by ShouldRestoreFieldValue, by
        /// the ReplicationQueue collection factory, and by the name style conversion in
        /// RetiredFields.ConvertOldFieldsPreSave.
        /// </summary>
        internal void SetRestoreType(RestoreType value)
        {
            restoreType = value;
        }

        internal bool SkeletonRestore
        {
            get
            {
                return restoreType == RestoreType.Skeleton;
            }
        }

        public string Name
        {
            get
            {
                return name.Value;
            }
            set
            {
                name.Value = value;
            }
        }

        /// <summary>
        /// For a multi-event row, this is the name followed by the database connection legend. For
        /// a single-event row it returns null.
        /// </summary>
        public override string RecordRepresentation
        {
            get
            {
                if (!IsSingleEvent)
                {
                    return Name + GaldaVio.Data.Database.ConnectionLegend(Database.ConnectionString, true);
                }
                return null;
            }
        }

        public CategoryType CategoryType
        {
            get
            {
                return categoryTypeConfig.CategoryType;
            }
        }

        /// <summary>
        /// Write-only. Reads go through CategoryType (the parsed object) or CategoryTypeConfigRaw
        /// (the stored text).
        /// </summary>
        public CategoryTypeConfig.CategoryTypeConfig CategoryTypeConfig
        {
            set
            {
                categoryTypeConfig.Value = value;
            }
        }

        public string CategoryTypeConfigRaw
        {
            get
            {
                return categoryTypeConfig.RawValue;
            }
        }

        /// <summary>
        /// The XML list properties here (membership types, custom fields, eligibility, HTML export)
        /// all follow the same rule. A missing document reads as an empty array, and assigning null
        /// or an empty array clears the column instead of storing an empty document.
        /// </summary>
        public MembershipTypeConfig.MembershipTypeConfig[] MembershipTypes
        {
            get
            {
                if (membershipTypes.Value == null)
                {
                    return new MembershipTypeConfig.MembershipTypeConfig[0];
                }
                return membershipTypes.Value.MembershipTypeConfig;
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    membershipTypes.Value = null;
                }
                else
                {
                    membershipTypes.Value = new MembershipTypeConfigs();
                    membershipTypes.Value.MembershipTypeConfig = value;
                }
            }
        }

        /// <summary>
        /// Returns the first configured membership type that MembershipTypeHelper.AreEqual matches
        /// to the requested standard type, or null when none matches.
        /// </summary>
        public MembershipTypeConfig.MembershipTypeConfig GetStandardMembershipType(MembershipTypeHelper.Standard standard)
        {
            foreach (MembershipTypeConfig.MembershipTypeConfig data in MembershipTypes)
            {
                if (MembershipTypeHelper.AreEqual(data, MembershipTypeHelper.GetStandardType(standard)))
                {
                    return data;
                }
            }
            return null;
        }

        public BibNumberTypeConfig.BibNumberTypeConfig BibNumberTypeEntry
        {
            get
            {
                return bibNumberTypeEntry.Value;
            }
            set
            {
                bibNumberTypeEntry.Value = value;
            }
        }

        public BibNumberTypeConfig.BibNumberTypeConfig BibNumberTypeCompetitor
        {
            get
            {
                return bibNumberTypeCompetitor.Value;
            }
            set
            {
                bibNumberTypeCompetitor.Value = value;
            }
        }

        /// <summary>
        /// Bib numbers count as applying whenever Entry.BibNumberTypeLabel returns a non-empty
        /// label for this combined event and audience.
        /// </summary>
        public bool BibNumberApplies(bool forPublic)
        {
            return !string.IsNullOrEmpty(Entry.BibNumberTypeLabel(this, forPublic));
        }

        public ClubTypeConfig.ClubTypeConfig ClubType
        {
            get
            {
                return clubTypeConfig.Value;
            }
            set
            {
                clubTypeConfig.Value = value;
            }
        }

        public bool UseCountry
        {
            get
            {
                return useCountry.Value;
            }
            set
            {
                useCountry.Value = value;
            }
        }

        public NameStyleType NameStyleType
        {
            get
            {
                return nameStyleType;
            }
        }

        /// <summary>
        /// Returns the message unless both conditions hold: the name style uses competitor names,
        /// and no competitor count in the allowed range uses entry names. Otherwise it returns
        /// null, meaning there is no error.
        /// </summary>
        public string NameStyleRelayError()
        {
            if (!NameStyleType.UseCompetitorNames || NameStyleUseEntryNameAnyNumberCompetitors())
            {
                return "To use all features on a Relay, the Name Style should be set to use Competitor Names and generate Entry Names automatically from them.";
            }
            return null;            
        }

        /// <summary>
        /// Checks each competitor count from min to max inclusive. Example: min 2 and max 4 test 2,
        /// 3 and 4 and stop at the first true result. If min were above max, the loop would not run
        /// and the result is false.
        /// </summary>
        public bool NameStyleUseEntryNameAnyNumberCompetitors()
        {
            for (int competitors = MinNumberCompetitors; competitors <= MaxNumberCompetitors; competitors++)
            {
                if (NameStyleType.UseEntryNames(competitors))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same inclusive min-to-max loop as the entry-name check, but asks whether
        /// competitor names are shown.
        /// </summary>
        public bool NameStyleShowCompetitorNameAnyNumberCompetitors()
        {
            for (int competitors = MinNumberCompetitors; competitors <= MaxNumberCompetitors; competitors++)
            {
                if (NameStyleType.ShowCompetitorNames(competitors))
                {
                    return true;
                }
            }
            return false;
        }

        public NameStyleConfig.NameStyleConfig NameStyleConfig
        {
            get
            {
                return nameStyleConfig.Value;
            }
            set
            {
                nameStyleConfig.Value = value;
                // Rebuilds nameStyleType straight away, so NameStyleType matches the config that
                // was just assigned.
                CreateNameStyleType();
            }
        }

        public CourseClassSortHelper.CourseClassSortOptions CourseClassSortOptions
        {
            get
            {
                // The stored integer is cast straight to the enum, with no check that it is a
                // defined value.
                return (CourseClassSortHelper.CourseClassSortOptions)courseClassSortOptions.Value;
            }
            set
            {
                courseClassSortOptions.Value = (Int32)value;
            }
        }

        public CardAllocation CardAllocation
        {
            get
            {
                return cardAllocation;
            }
            set
            {
                // Updates the object and the integer column together, so the value SaveValidate
                // compares with cardAllocationType.OldValue follows this assignment.
                cardAllocation = value;
                cardAllocationType.Value = (Int32)value.Value;
            }
        }

        public int MinNumberCompetitors
        {
            get
            {
                return minNumberCompetitors.Value;
            }
            set
            {
                minNumberCompetitors.Value = value;
            }
        }

        public int MaxNumberCompetitors
        {
            get
            {
                return maxNumberCompetitors.Value;
            }
            set
            {
                maxNumberCompetitors.Value = value;
            }
        }

        /// <summary>
        /// False whenever only one competitor is allowed. Otherwise it is true unless the
        /// allocation is both per entry and one only. Example: max 3 with PerEntry and OneOnly
        /// gives false, while max 3 with PerEntry alone gives true.
        /// </summary>
        public bool LazyPunchingAllowed
        {
            get
            {
                if (MaxNumberCompetitors == 1)
                {
                    return false;
                }
                return !CardAllocation.PerEntry || !CardAllocation.OneOnly;
            }
        }

        public void SetTimeFormats(string display, string calculation)
        {
            timeFormatDisplay.Value = display;
            timeFormatCalculation.Value = calculation;
        }

        /// <summary>
        /// Any TimeFormatType other than Display or Calculation leads to the
        /// InvalidOperationException after the switch.
        /// </summary>
        public string TimeFormat(TimeFormatType timeFormatType)
        {
            switch (timeFormatType)
            {
                case TimeFormatType.Display: return timeFormatDisplay.Value;
                case TimeFormatType.Calculation: return timeFormatCalculation.Value;
            }
            throw new InvalidOperationException("Unkown time format type!");
        }

        /// <summary>
        /// Expands the elapsed format for time-of-day output. "SSS" is replaced before "MMM" so the
        /// "MMM" it produces is expanded too. Example: "SSS" becomes "MMM:SS" and then "HH:MM:SS",
        /// and "MMM:SS" becomes "HH:MM:SS".
        /// </summary>
        public string TimeFormatTimeOfDay(TimeFormatType timeFormatType)
        {
            string result = TimeFormat(timeFormatType);
            result = result.Replace("SSS", "MMM:SS");
            result = result.Replace("MMM", "HH:MM");
            return result;
        }

        public string FormatTimespanElapsed(TimeFormatType timeFormatType, TimeSpan? timeSpan)
        {
            return TimeFunctions.TimeSpanToTime(timeSpan, TimeFormat(timeFormatType), false);
        }

        /// <summary>
        /// Returns an empty string when there is no TimeBehind or when it yields no time for these
        /// settings. A "+" is added only for positive times, so zero is shown with no sign.
        /// Negative values are left to the formatter.
        /// </summary>
        public string FormatTimeBehind(TimeBehind timeBehind, TimeBehindSettings settings)
        {
            string result = string.Empty;
            if (timeBehind != null)
            {
                TimeSpan? time = timeBehind.Time(settings);
                if (time != null)
                {
                    if (time > TimeSpan.Zero)
                    {
                        result += "+";
                    }
                    result += FormatTimespanElapsed(TimeFormatType.Display, time);
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the time-of-day form of the format from TimeFormatTimeOfDay rather than the plain
        /// elapsed format that FormatTimespanElapsed uses.
        /// </summary>
        public string FormatTimespanElapsedForCSV(TimeFormatType timeFormatType, TimeSpan? timeSpan)
        {
            return TimeFunctions.TimeSpanToTime(timeSpan, TimeFormatTimeOfDay(timeFormatType), false);
        }

        public NonCompetitiveEventSortOrder? NonCompetitiveEventSortOrder
        {
            get
            {
                int? intValue = nonCompetitiveEventSortOrder.Value;
                return intValue == null ? null : (NonCompetitiveEventSortOrder?)nonCompetitiveEventSortOrder.Value.Value;
            }
            set
            {
                nonCompetitiveEventSortOrder.Value = value == null ? null : (int?)value.Value;
            }
        }

        public CustomFieldEvent[] CustomFields
        {
            get
            {
                if (customFields.Value == null)
                {
                    return new CustomFieldEvent[0];
                }
                return customFields.Value.CustomFieldEvent;
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    customFields.Value = null;
                }
                else
                {
                    customFields.Value = new CustomFieldEventDocument();
                    customFields.Value.CustomFieldEvent = value;
                }
            }
        }

        /// <summary>
        /// Treats Visibility as flags. A field is included when its flags share any bit with the
        /// requested ones. Example: a field marked Results and Splits is returned for Results alone
        /// and for Splits alone.
        /// </summary>
        public CustomFieldEvent[] FilterCustomFields(CustomFieldsConfig.Visibility visibility)
        {
            List<CustomFieldEvent> outputFields = new List<CustomFieldEvent>();
            foreach (CustomFieldEvent data in CustomFields)
            {
                if ((data.Visibility & visibility) > 0)
                {
                    outputFields.Add(data);
                }
            }
            return outputFields.ToArray();
        }

        /// <summary>
        /// "Visible" here means visible in results, meaning fields whose Visibility includes the
        /// Results flag.
        /// </summary>
        public CustomFieldEvent[] VisibleCustomFields
        {
            get
            {
                return FilterCustomFields(CustomFieldsConfig.Visibility.Results);
            }
        }

        public GaldaVio.SiTimingBase.CategoryResultsType? CategoryResultsType
        {
            get
            {
                Int32? intValue = categoryResultsType.Value;
                return intValue == null ? null : (GaldaVio.SiTimingBase.CategoryResultsType?)categoryResultsType.Value.Value;
            }
            set
            {
                if (value == null)
                {
                    categoryResultsType.Value = null;
                }
                else
                {
                    categoryResultsType.Value = (int)value.Value;
                }
            }
        }

        public ReplicationMode? ReplicationMode
        {
            get
            {
                // Goes through ReplicationModeFromInt, so a stored integer that is not a defined
                // enum value reads as null. That value is then treated as no replication by
                // IsPushUpReplication, IsPullDownReplication and ShouldReplicate.
                return ReplicationModeFromInt(replicationMode.Value);
            }
            set
            {
                if (value == null)
                {
                    replicationMode.Value = null;
                }
                else
                {
                    replicationMode.Value = (int)value.Value;
                }
            }
        }

        /// <summary>
        /// Push-up is true for both PunchesAndDownloads and AllTwoWay, while pull-down below is
        /// true only for AllTwoWay.
        /// </summary>
        public bool IsPushUpReplication
        {
            get
            {
                if (ReplicationMode == null) 
                {
                    return false;
                }
                switch (ReplicationMode.Value)
                {
                    case GaldaVio.SiTimingBase.ReplicationMode.PunchesAndDownloads:
                    case GaldaVio.SiTimingBase.ReplicationMode.AllTwoWay:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsPullDownReplication
        {
            get
            {
                if (ReplicationMode == null)
                {
                    return false;
                }
                switch (ReplicationMode.Value)
                {
                    case GaldaVio.SiTimingBase.ReplicationMode.AllTwoWay:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Forces replication on for AllTwoWay only while at least one event is still open online.
        /// With no events, AllEventsClosedOnline is true, so the base decision applies.
        /// </summary>
        protected override bool? ShouldReplicate
        {
            get
            {
                if (ReplicationMode != null && !AllEventsClosedOnline)
                {
                    switch (ReplicationMode.Value)
                    {
                        case GaldaVio.SiTimingBase.ReplicationMode.AllTwoWay:
                            return true;
                    }
                }
                return base.ShouldReplicate;
            }
        }

        /// <summary>
        /// Returning null leaves a field out of the replication data. replicationMode is left out
        /// except when writing a backup. The HTML generation path and frequency are always left
        /// out, backups included.
        /// </summary>
        protected override GaldaVio.Data.Replication.ReplicationField FieldReplicationValueSave(DataField field, bool isBackup)
        {
            bool result = true;
            if (field == replicationMode && !isBackup)
            {
                result = false;
            }
            if (field == htmlGenerationPath || field == htmlGenerationFrequency)
            {
                result = false;
            }
            if (result)
            {
                return base.FieldReplicationValueSave(field, isBackup);
            }
            return null;
        }

        public EligibilityField[] Eligibility
        {
            get
            {
                EligibilityFields data = eligibility.Value;
                if (data != null)
                {
                    return data.EligibilityField;
                }
                return new EligibilityField[0];
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    eligibility.Value = null;
                }
                else
                {
                    eligibility.Value = new EligibilityFields();
                    eligibility.Value.EligibilityField = value;
                }
            }
        }

        public SpecialResultsFormats AllSpecialResultsFormats
        {
            get
            {
                return ((SpecialResultsFormats)specialResultsFormats.Value);
            }
            set
            {
                specialResultsFormats.Value = (int)value;
            }
        }

        /// <summary>
        /// Bit test against the stored flags. Example: a stored value of 5 tests true for a format
        /// of 4 and false for a format of 2.
        /// </summary>
        public bool GetSpecialResultsFormat(SpecialResultsFormats format)
        {
            return ((specialResultsFormats.Value & (Int32)format) > 0);
        }

        public CombinedEventClassConfig.CombinedEventClassConfig ClassConfig
        {
            get
            {
                return classConfig.Value;
            }
        }

        /// <summary>
        /// Assigning raw XML goes around the typed setter. Any problems found when it is
        /// deserialised appear in ClassConfigErrors.
        /// </summary>
        public string ClassConfigRaw
        {
            get
            {
                return classConfig.RawValue;
            }
            set
            {
                classConfig.RawValue = value;
            }
        }

        public string[] ClassConfigErrors
        {
            get
            {
                return classConfig.DeserialiseErrors;
            }
        }

        public bool UseGenderDOB
        {
            get
            {
                return useGenderDOB.Value;
            }
            set
            {
                useGenderDOB.Value = value;
            }
        }

        public HTMLExportConfig.HTMLExportConfig[] HtmlExportConfig
        {
            get
            {
                if (htmlExportConfig.Value == null)
                {
                    return new HTMLExportConfig.HTMLExportConfig[] {};
                }
                return htmlExportConfig.Value.HTMLExportConfig;
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    htmlExportConfig.Value = null;
                }
                else
                {
                    htmlExportConfig.Value = new HTMLExportConfigs();
                    htmlExportConfig.Value.HTMLExportConfig = value;
                }
            }
        }

        public string HtmlGenerationPath
        {
            get
            {
                return htmlGenerationPath.Value;
            }
            set
            {
                htmlGenerationPath.Value = value;
            }
        }

        public int? HtmlGenerationFrequency
        {
            get
            {
                return htmlGenerationFrequency.Value;
            }
            set
            {
                htmlGenerationFrequency.Value = value;
            }
        }

        /// <summary>
        /// Events is sorted by CombinedEventOrder, so the last element holds the highest order.
        /// With no events the result is 0.
        /// </summary>
        public int LastEventOrder
        {
            get
            {
                Event[] events = Events;
                if (events.Length == 0)
                {
                    return 0;
                }
                return events[events.Length - 1].CombinedEventOrder;
            }
        }

        public bool IsSingleEvent
        {
            get
            {
                return singleEvent.Value;

            }
            set
            {
                singleEvent.Value = value;
            }
        }

        /// <summary>
        /// Only a single-event row can be a relay, and the answer comes from its first event in
        /// CombinedEventOrder.
        /// </summary>
        public bool IsRelay
        {
            get
            {
                return (IsSingleEvent && Events.Length > 0 && Events[0].IsRelay);
            }
        }

        public bool OnlineResultsHideEvent
        {
            get
            {
                return onlineResultsHideEvent.Value;
            }
            set
            {
                onlineResultsHideEvent.Value = value;
            }
        }

        /// <summary>
        /// The list is not checked for duplicates. RemoveEvent removes only the first matching
        /// reference.
        /// </summary>
        internal void AddEvent(Event eventObj)
        {
            events.Add(eventObj);
        }

        internal void RemoveEvent(Event eventObj)
        {
            events.Remove(eventObj);
        }

        private int CompareEvents(Event x, Event y)
        {
            return x.CombinedEventOrder.CompareTo(y.CombinedEventOrder);
        }

        /// <summary>
        /// Returns a fresh sorted copy on each call, so callers may change the array without
        /// touching the internal list. Every call pays for a copy and a sort.
        /// </summary>
        public Event[] Events
        {
            get
            {
                Event[] eventsArray = events.ToArray();
                Array.Sort(eventsArray, CompareEvents);
                return eventsArray;
            }
        }

        /// <summary>
        /// Unlike Events, this array is not sorted. CompareByDate and EventListStatusMessages do
        /// not depend on event order.
        /// </summary>
        public IEventForEventsList[] EventsForEventsList
        {
            get
            {
                return events.ToArray();
            }
        }

        public Event[] PreviousEvents(Event eventObj, bool includeThisOne = true)
        {
            return PreviousOrFutureEvents(eventObj, includeThisOne, false);
        }

        public Event[] FutureEvents(Event eventObj, bool includeThisOne = true)
        {
            return PreviousOrFutureEvents(eventObj, includeThisOne, true);
        }

        /// <summary>
        /// Walks the events in order and uses found to split before from after. When isFuture is
        /// false, events seen before the match are kept; when true, events after it are kept.
        /// Example: with A, B, C and B passed in, previous gives A, B and future without B gives C.
        /// If the event is not in the list, previous returns all events and future returns none.
        /// </summary>
        private Event[] PreviousOrFutureEvents(Event eventObj, bool includeThisOne, bool isFuture)
        {
            List<Event> filteredList = new List<Event>();
            bool found = false;
            foreach (Event evt in Events)
            {
                if (evt == eventObj)
                {
                    found = true;
                    if (includeThisOne)
                    {
                        filteredList.Add(evt);
                    }
                }
                else if (isFuture == found)
                {
                    filteredList.Add(evt);
                }
            }
            return filteredList.ToArray();
        }

        /// <summary>
        /// Returns null when the event is the last one or is not part of this combined event.
        /// </summary>
        public Event NextEvent(Event eventObj)
        {
            Event[] futureEvents = FutureEvents(eventObj, false);
            if (futureEvents.Length > 0)
            {
                return futureEvents[0];
            }
            return null;
        }

        public Event GetEventById(Guid id)
        {
            foreach (Event eventObj in Events)
            {
                if (eventObj.ID == id)
                {
                    return eventObj;
                }
            }
            return null;
        }

        public bool AnyUseAllocatedStartTimes
        {
            get
            {
                foreach (Event eventObj in Events)
                {
                    if (eventObj.UseAllocatedStartTimes)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool AllEventsClosedOnline
        {
            get
            {
                foreach (Event eventObj in Events)
                {
                    if (!eventObj.ClosedOnline)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool AnyGotHandicapTypeConfig
        {
            get
            {
                foreach (Event eventObj in Events)
                {
                    if (eventObj.HandicapTypeConfig != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the first date in Event.DateRange across all events.
        /// </summary>
        public Date DateForAge
        {
            get
            {
                return Event.DateRange(Events)[0];
            }
        }

        protected override void InsertingCopy()
        {
            base.InsertingCopy();
            // The copied name is made through CommonFunctions.CopyName with a limit of 50, which
            // matches the length given to the Name column.
            Name = CommonFunctions.CopyName(Name, 1, 50);
        }

        /// <summary>
        /// Lets RetiredFields copy values from old columns into current fields before the row is
        /// written.
        /// </summary>
        protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
        {
            base.ConvertOldFieldsPreSave(transaction);
            retiredFields.ConvertOldFieldsPreSave();
        }

        /// <summary>
        /// A max of 0 competitors means competitor-level settings do not apply, so they are reset.
        /// The NameStyleConfig setter also rebuilds the cached NameStyleType. A results type that
        /// depends on categories is cleared when no CategoryType exists.
        /// </summary>
        protected override void EnforceFieldValues()
        {
            base.EnforceFieldValues();
            if (MaxNumberCompetitors == 0)
            {
                MembershipTypes = null;
                UseGenderDOB = false;
                NameStyleConfig = new NameStyleConfig.NameStyleConfig();
                BibNumberTypeCompetitor = null;
            }
            if (CategoryType == null)
            {
                CategoryResultsType = null;
            }
        }

        /// <summary>
        /// Checks the count range first. Example: min 2 with max 1 is rejected, min 0 with max 3 is
        /// rejected, and min 0 with max 0 passes.
        /// </summary>
        protected override void SaveValidate()
        {
            base.SaveValidate();
            if (MaxNumberCompetitors < MinNumberCompetitors)
            {
                throw new InvalidOperationException("Max number competitors cannot be less than the min.");
            }
            if (MinNumberCompetitors == 0 && MaxNumberCompetitors != 0)
            {
                throw new InvalidOperationException("Min number competitors cannot be zero if max is not also zero.");
            }
            // On existing rows the new counts are compared with the saved ones. Only a narrowing
            // change (raising min or lowering max) is checked against the entries already made,
            // using the count Entry.MinOrMaxNumberCompetitorsInUse reports.
            if (!IsNewRecord)
            {
                bool minHigherWhenSaved = MinNumberCompetitors > minNumberCompetitors.OldValue;
                bool maxLowerWhenSaved = MaxNumberCompetitors < maxNumberCompetitors.OldValue;
                if (minHigherWhenSaved || maxLowerWhenSaved)
                {
                    if (Entry.AnyEntries(this))
                    {
                        if (minHigherWhenSaved)
                        {
                            if (MinNumberCompetitors > Entry.MinOrMaxNumberCompetitorsInUse(this, true))
                            {
                                throw new InvalidOperationException("You can't increase number competitors above the level that have been entered.");
                            }
                        }
                        if (maxLowerWhenSaved)
                        {
                            if (MaxNumberCompetitors < Entry.MinOrMaxNumberCompetitorsInUse(this, false))
                            {
                                throw new InvalidOperationException("You can't reduce number competitors below the level that have been entered.");
                            }
                        }
                    }
                }
            }
            // A change of card allocation is checked only when some entry already holds SI-Cards.
            // Moving to specific-competitor allocation is refused unless the old setting was
            // already specific-competitor. One-only allocations are then checked against existing
            // card counts at entry level, competitor level, or entry level against competitor
            // numbers.
            if (!IsNewRecord && (Int32)CardAllocation.Value != cardAllocationType.OldValue)
            {
                if (Entry.AnyEntriesWithSiCards(this))
                {
                    CardAllocation oldSetting = new CardAllocation((CardAllocation.CardAllocationType)cardAllocationType.OldValue);
                    if (CardAllocation.SpecificCompetitor && !oldSetting.SpecificCompetitor)
                    {
                        throw new InvalidOperationException("You cannot select this type of SI-Card allocation as existing SI-Cards will not have Competitor references.");
                    }
                    if (CardAllocation.OneOnly)
                    {
                        if (CardAllocation.PerEntry)
                        {
                            if (Entry.AnyEntriesWithMoreThanOneSiCard(this))
                            {
                                throw new InvalidOperationException("You cannot select this type of SI-Card allocation as at least one entry has too many SI-Cards.");
                            }
                        }
                        else if (CardAllocation.SpecificCompetitor)
                        {
                            if (Entry.AnyCompetitorsWithMoreThanOneSiCard(this))
                            {
                                throw new InvalidOperationException("You cannot select this type of SI-Card allocation as at least one competitor already has multiple SI-Cards.");
                            }
                        }
                        else
                        {
                            if (Entry.AnyEntriesWithMoreSiCardsThanCompetitors(this))
                            {
                                throw new InvalidOperationException("You cannot select this type of SI-Card allocation as at least one entry has too many SI-Cards.");
                            }
                        }
                    }
                }
            }
            // The full bib number validation runs only on existing rows where that config changed.
            if (!IsNewRecord && bibNumberTypeEntry.Changed)
            {
                (new Entry.BibNumberTypeValidatorEntry(this)).FullValidateConfig(this.BibNumberTypeEntry);
            }
            if (!IsNewRecord && bibNumberTypeCompetitor.Changed)
            {
                (new Entry.BibNumberTypeValidatorCompetitor(this)).FullValidateConfig(this.BibNumberTypeCompetitor);
            }
            // Membership type names must be unique. List.Contains compares strings ordinally, so
            // names that differ only in case both pass.
            List<string> names = new List<string>();
            foreach (MembershipTypeConfig.MembershipTypeConfig data in MembershipTypes)
            {
                if (names.Contains(data.Name))
                {
                    throw new InvalidOperationException("Cannot have the same membership type twice: " + data.Name);
                }
                names.Add(data.Name);
            }
        }

        /// <summary>
        /// Runs after the child collections are restored, so RetiredFields can move old data into
        /// the events that now exist.
        /// </summary>
        protected override void AfterRestoredCollectionsRestore(Database.TransactionFailDelegate transactionFail, string action)
        {
            base.AfterRestoredCollectionsRestore(transactionFail, action);
            retiredFields.AfterRestoredCollectionsRestore(transactionFail);
        }

        /// <summary>
        /// For each entry, it removes social media items whose type SocialMediaHelper marks as
        /// sensitive. Items with no parsed type are kept. The changed competitors of one entry are
        /// saved in a single transaction. The result counts each entry as changed or failed, not
        /// each competitor, and a failure also records the exception.
        /// </summary>
        public ProcessingResultWithCount RemoveSensitiveSocialMedia(Application application)
        {
            ProcessingResultWithCount retVal = new ProcessingResultWithCount(application, "Remove Sensitive Social Media for " + Name,
                ProcessingResultWithCount.CountType.ChangedCount, ProcessingResultWithCount.CountType.FailedCount);
            foreach (Entry entry in Entry.GetAllEntriesOnCombinedEvent(this))
            {
                Database.TransactionDataChangesDelegate dataChanges = null;
                List<Competitor> competitorsChanged = new List<Competitor>();
                foreach (Competitor competitor in entry.Competitors)
                {
                    bool foundOne = false;
                    List<SocialMediaField> newList = new List<SocialMediaField>();
                    foreach (SocialMediaField socialMedia in competitor.SocialMedia)
                    {
                        if (socialMedia.TypeAsType != null && SocialMediaHelper.IsSensitiveType(socialMedia.TypeAsType.Value))
                        {
                            foundOne = true;
                        }
                        else
                        {
                            newList.Add(socialMedia);
                        }
                    }
                    if (foundOne)
                    {
                        // The competitor is changed in memory before the transaction runs. The
                        // delegate below saves the competitors collected for this entry only.
                        competitor.SocialMedia = newList.ToArray();
                        competitorsChanged.Add(competitor);

                    }
                }
                if (competitorsChanged.Count > 0)
                {
                    Database.RunTransaction(
                        dataChanges ??
                        (dataChanges = delegate(DataTransaction transaction)
                        {
                            foreach (Competitor competitor in competitorsChanged)
                            {
                                competitor.Save(transaction, false, false);
                            }
                        }),
                        delegate
                        {  
                            retVal.AddProcessed(ProcessingResultWithCount.CountType.ChangedCount);
                        },
                        delegate(Exception e)
                        {
                            retVal.AddError(e);
                            retVal.AddProcessed(ProcessingResultWithCount.CountType.FailedCount);
                        });
                }
            }
            return retVal;
        }

        /// <summary>
        /// Collects the base patches, then the retired-field patches, then one patch per field
        /// created or renamed in the constructor, each keyed by the number given there.
        /// </summary>
        protected override Database.Patch[] GetPatches()
        {
            List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());
            patches.AddRange(retiredFields.GetPatches());

            patches.Add(CreatePatch(217, clubTypeConfig.CreateField));
            patches.Add(CreatePatch(218, useCountry.CreateField));
            patches.Add(CreatePatch(232, cardAllocationType.RenameSql));
            patches.Add(CreatePatch(244, courseClassSortOptions.CreateField));
            patches.Add(CreatePatch(256, onlineResultsHideEvent.CreateField));
            patches.Add(CreatePatch(314, nameStyleConfig.CreateField));
            patches.Add(CreatePatch(335, minNumberCompetitors.RenameSql));
            patches.Add(CreatePatch(336, maxNumberCompetitors.RenameSql));
            // Both bib number fields were added under the same patch number, so one patch creates
            // both.
            patches.Add(CreatePatch(351, delegate(DataTransaction transaction)
            {
                bibNumberTypeEntry.CreateField(transaction);
                bibNumberTypeCompetitor.CreateField(transaction);
            }));
            patches.Add(CreatePatch(376, membershipTypes.CreateField));
            patches.Add(CreatePatch(393, nonCompetitiveEventSortOrder.CreateField));
            return patches.ToArray();
        }

        System.Guid ICombinedEventForEventsList.ID
        {
            get { return base.ID; }
        }

        Guid ISessionFilter.ID
        {
            get { return base.ID; }
        }

        /// <summary>
        /// Holds the old columns of the CombinedEvent table that are marked with
        /// PatchNumberRetired. ConvertOldFieldsPreSave copies their values into current fields once
        /// the database patch number shows the target field exists. GetPatches then places resave
        /// or move patches before the patch that drops each old column. Example: 218 creates
        /// UseCountry, 219 resaves every row, and 220 drops ClubCountryType.
        /// </summary>
        private class RetiredFields
        {
            private CombinedEvent combinedEvent;
            private DataFieldInt categoryType;
            private DataFieldText config;
            private DataFieldInt clubCountryType;
            private DataFieldInt defaultCourseClassSortType;
            private DataFieldText externalLinks;
            private DataFieldText skinCssNew;
            private DataFieldInt nameStyleType;
            private DataFieldString timeFormat;
            private DataFieldIntNullable handicapType;
            private DataFieldText classGroups;
            private DataFieldInt raceNumbers;
            private DataFieldDate date;
            /// <summary>
            /// Three old columns, named MembershipType1 to MembershipType3 by the constructor loop.
            /// </summary>
            private DataFieldIntNullable[] membershipTypes = new DataFieldIntNullable[3];
            private DataFieldBoolean nonCompetitiveEvent;

            /// <summary>
            /// Filled by Logo.ConvertOldFieldsPostSave while old Logo rows are restored, and
            /// emptied into EventLogo rows by AfterRestoredCollectionsRestore.
            /// </summary>
            private List<Logo> logoV2sPendingSave = new List<Logo>();

            public RetiredFields(CombinedEvent combinedEvent)
            {
                this.combinedEvent = combinedEvent;
                categoryType = new DataFieldInt(combinedEvent, "CategoryType");
                    categoryType.PatchNumberRetired = 82;
                config = new DataFieldText(combinedEvent, "Config");
                    config.PatchNumberRetired = 83;
                clubCountryType = new DataFieldInt(combinedEvent, "ClubCountryType");
                    clubCountryType.PatchNumberRetired = 220;
                defaultCourseClassSortType = new DataFieldInt(combinedEvent, "DefaultCourseClassSortType");
                    defaultCourseClassSortType.PatchNumberRetired = 246;
                externalLinks = new DataFieldText(combinedEvent, "ExternalLinks");
                    externalLinks.PatchNumberRetired = 302;
                skinCssNew = new DataFieldText(combinedEvent, "SkinCssNew");
                    skinCssNew.PatchNumberRetired = 302;
                nameStyleType = new DataFieldInt(combinedEvent, "NameStyleType");
                    nameStyleType.PatchNumberRetired = 318;
                timeFormat = new DataFieldString(combinedEvent, "TimeFormat", 10);
                    timeFormat.PatchNumberRetired = 341;
                handicapType = new DataFieldIntNullable(combinedEvent, "HandicapType");
                    handicapType.PatchNumberRetired = 344;
                classGroups = new DataFieldText(combinedEvent, "ClassGroups");
                    classGroups.PatchNumberRetired = 349;
                raceNumbers = new DataFieldInt(combinedEvent, "UseRaceNumbers");
                    raceNumbers.PatchNumberRetired = 354;
                date = new DataFieldDate(combinedEvent, "Date");
                    date.PatchNumberRetired = 370;
                for (int i = 0; i < membershipTypes.Length; i++)
                {
                    membershipTypes[i] = new DataFieldIntNullable(combinedEvent, "MembershipType" + (i + 1).ToString());
                    membershipTypes[i].PatchNumberRetired = 379;
                }
                nonCompetitiveEvent = new DataFieldBoolean(combinedEvent, "NonCompetitiveEvent", false);
                    nonCompetitiveEvent.SetOldName("ResultsSortOrder", 271);
                    nonCompetitiveEvent.PatchNumberRetired = 395;
            }

            /// <summary>
            /// After a restore, it moves old data into the restored events: logos when the database
            /// is at patch 252 or higher, skins at 300 or higher, and handicap types at 342 or
            /// higher. Each move runs in its own transaction, and failures go to the caller's
            /// transactionFail delegate.
            /// </summary>
            public void AfterRestoredCollectionsRestore(Database.TransactionFailDelegate transactionFail)
            {
                if (combinedEvent.Database.DatabasePatchNumber >= 252 && logoV2sPendingSave.Count > 0)
                {
                    combinedEvent.Database.RunTransaction(
                        delegate(DataTransaction transaction)
                        {
                            foreach (Logo logo in logoV2sPendingSave)
                            {
                                logo.MoveLogoV2(transaction);
                            }
                        },
                        null,
                        transactionFail);
                }
                if (combinedEvent.Database.DatabasePatchNumber >= 300)
                {
                    if (!string.IsNullOrEmpty(externalLinks.Value) || !string.IsNullOrEmpty(skinCssNew.Value))
                    {
                        combinedEvent.Database.RunTransaction(
                            delegate(DataTransaction transaction)
                            {
                                MoveSkin(transaction);
                            },
                            null,
                            transactionFail);
                    }
                }
                if (combinedEvent.Database.DatabasePatchNumber >= 342)
                {
                    if (handicapType.Value != null)
                    {
                        combinedEvent.Database.RunTransaction(
                            delegate(DataTransaction transaction)
                            {
                                MoveHandicapType(transaction);
                            },
                            null,
                            transactionFail);
                    }
                }
            }

            /// <summary>
            /// Each conversion runs only when the database patch number shows the target field
            /// exists. Most also need the old value to be set and the new field to be empty, so
            /// values already converted or edited are not overwritten.
            /// </summary>
            public void ConvertOldFieldsPreSave()
            {
                if (categoryType.IsInitialised && string.IsNullOrEmpty(combinedEvent.categoryTypeConfig.RawValue))
                {
                    combinedEvent.CategoryTypeConfig = CategoryTypeConfigHelper.ConvertOldCategoryType(categoryType.Value);
                }
                // This reads the old Config text only for the attribute
                // UseGenderDateOfBirth="true". It can turn UseGenderDOB on but never off.
                if (config.Value != null && config.Value.Contains("UseGenderDateOfBirth=\"true\""))
                {
                    combinedEvent.UseGenderDOB = true;
                }
                if (combinedEvent.Database.DatabasePatchNumber >= 218 && clubCountryType.IsInitialised && combinedEvent.clubTypeConfig.Value == null)
                {
                    combinedEvent.ClubType = ClubTypeConfigHelper.OldClubCountryTypeConvertClub(clubCountryType.Value);
                    combinedEvent.UseCountry = ClubTypeConfigHelper.OldClubCountryTypeWasUseCountry(clubCountryType.Value);
                }
                // Unlike most steps here, this one overwrites CourseClassSortOptions whenever the
                // old column was initialised.
                if (combinedEvent.Database.DatabasePatchNumber >= 244 && defaultCourseClassSortType.IsInitialised)
                {
                    combinedEvent.CourseClassSortOptions = CourseClassSortHelper.ConvertOldCourseClassSortType(combinedEvent, defaultCourseClassSortType.Value);
                }
                if (combinedEvent.Database.DatabasePatchNumber >= 314)
                {
                    if (nameStyleType.IsInitialised)
                    {
                        combinedEvent.NameStyleConfig = GaldaVio.SiTimingBase.NameStyleType.ConvertOldNameStyleType(nameStyleType.Value);
                    }
                    // On a skeleton restore, a name style that was auto-converted earlier is
                    // converted again from its AutoConvertedFrom value using the skeleton variant.
                    if (combinedEvent.IsRestoring && combinedEvent.SkeletonRestore && !string.IsNullOrEmpty(combinedEvent.NameStyleConfig.AutoConvertedFrom))
                    {
                        combinedEvent.NameStyleConfig = GaldaVio.SiTimingBase.NameStyleType.ConvertOldNameStyleTypeSkeletonRestore(combinedEvent.NameStyleConfig.AutoConvertedFrom);
                    }
                }
                // The single old format is copied into both the display and the calculation
                // formats, but only when both are still empty.
                if (combinedEvent.Database.DatabasePatchNumber >= 340 
                    && !string.IsNullOrEmpty(timeFormat.Value) && string.IsNullOrEmpty(combinedEvent.timeFormatDisplay.Value) && string.IsNullOrEmpty(combinedEvent.timeFormatCalculation.Value))
                {
                    combinedEvent.SetTimeFormats(timeFormat.Value, timeFormat.Value);
                }
                // Old race number settings become an entry bib config labelled "Race Number".
                // Relays are skipped. Example: an old value of 1 gives a required numeric label
                // that is not unique, and a value of 2 also makes it unique.
                if (combinedEvent.Database.DatabasePatchNumber >= 352
                    && raceNumbers.IsInitialised && raceNumbers.Value != 0 && ! combinedEvent.IsRelay)
                {
                    BibNumberTypeConfig.BibNumberTypeConfig data = new BibNumberTypeConfig.BibNumberTypeConfig();
                    data.Label = "Race Number";
                    data.Numeric = true;
                    data.Unique = (raceNumbers.Value == 2);
                    data.Required = true;
                    data.AutoConverted = true;
                    combinedEvent.BibNumberTypeEntry = data;
                }
                // Runs only when no new-style membership types exist yet. Each non-null old slot
                // is converted in slot order.
                if (combinedEvent.Database.DatabasePatchNumber >= 377
                    && combinedEvent.membershipTypes.Value == null)
                {
                    List<MembershipTypeConfig.MembershipTypeConfig> membershipTypeList = new List<MembershipTypeConfig.MembershipTypeConfig>();
                    for (int i = 0; i < membershipTypes.Length; i++)
                    {
                        if (membershipTypes[i].Value != null)
                        {
                            membershipTypeList.Add(MembershipTypeHelper.ConvertOldMembershipType(membershipTypes[i].Value.Value));
                            // This standard membership type also turns on the Eventor results
                            // format.
                            switch (membershipTypes[i].Value)
                            {
                                case 6: // Orienteering Australia, as ConvertOldMembershipType numbers it
                                    if (!combinedEvent.GetSpecialResultsFormat(SpecialResultsFormats.Eventor))
                                    {
                                        combinedEvent.AllSpecialResultsFormats |= SpecialResultsFormats.Eventor;
                                    }
                                    break;
                            }
                        }
                    }
                    // Nothing is assigned when all three slots were empty, so the column stays
                    // null.
                    if (membershipTypeList.Count > 0)
                    {
                        combinedEvent.MembershipTypes = membershipTypeList.ToArray();
                    }
                }
                // A row flagged as non-competitive under the old boolean gets a Name sort order,
                // unless a sort order is already set.
                if (combinedEvent.Database.DatabasePatchNumber >= 393 &&
                    nonCompetitiveEvent.IsInitialised && nonCompetitiveEvent.Value)
                {
                    if (combinedEvent.NonCompetitiveEventSortOrder == null)
                    {
                        combinedEvent.NonCompetitiveEventSortOrder = GaldaVio.SiTimingBase.NonCompetitiveEventSortOrder.Name;
                    }
                }
            }

            /// <summary>
            /// Registers patches in ascending number order, each move or resave placed before the
            /// drop of the column it reads. Example: 301 moves skins and 302 drops ExternalLinks
            /// and SkinCssNew. 343 moves handicap types and 344 drops HandicapType.
            /// </summary>
            public Database.Patch[] GetPatches()
            {
                List<Database.Patch> patches = new List<Database.Patch>();

                patches.Add(combinedEvent.CreatePatch(219, ResaveAll));
                patches.Add(combinedEvent.CreatePatch(220, clubCountryType.DropField));
                patches.Add(combinedEvent.CreatePatch(245, ResaveAll));
                patches.Add(combinedEvent.CreatePatch(246, defaultCourseClassSortType.DropField));
                patches.Add(combinedEvent.CreatePatch(271, nonCompetitiveEvent.RenameSql));
                patches.Add(combinedEvent.CreatePatch(301, delegate(DataTransaction transaction)
                {
                    // The loop variable shadows the field of the same name, so the database is
                    // reached through this.combinedEvent.
                    foreach (CombinedEvent combinedEvent in CombinedEvent.GetAll(this.combinedEvent.Database))
                    {
                        combinedEvent.retiredFields.MoveSkin(transaction);
                    }
                }));
                patches.Add(combinedEvent.CreatePatch(302, delegate(DataTransaction transaction)
                {
                    externalLinks.DropField(transaction);
                    skinCssNew.DropField(transaction);
                }));
                patches.Add(combinedEvent.CreatePatch(316, ConvertNameStyle));
                patches.Add(combinedEvent.CreatePatch(318, nameStyleType.DropField));
                // Creates the two new format columns, each with an UPDATE statement that copies
                // the old TimeFormat column into it. Patch 341 then drops TimeFormat.
                patches.Add(combinedEvent.CreatePatch(340, delegate(DataTransaction transaction)
                {
                    combinedEvent.timeFormatDisplay.CreateField(transaction,
                        delegate()
                        {
                            return "UPDATE " + combinedEvent.TableName + " SET "
                                + combinedEvent.timeFormatDisplay.SqlName + " = " + timeFormat.SqlName;
                        });
                    combinedEvent.timeFormatCalculation.CreateField(transaction,
                        delegate()
                        {
                            return "UPDATE " + combinedEvent.TableName + " SET "
                                + combinedEvent.timeFormatCalculation.SqlName + " = " + timeFormat.SqlName;
                        });
                }));
                patches.Add(combinedEvent.CreatePatch(341, timeFormat.DropField));
                patches.Add(combinedEvent.CreatePatch(343, delegate(DataTransaction transaction)
                {
                    foreach (CombinedEvent combinedEvent in CombinedEvent.GetAll(this.combinedEvent.Database))
                    {
                        if (combinedEvent.retiredFields.handicapType.Value != null)
                        {
                            combinedEvent.retiredFields.MoveHandicapType(transaction);
                        }
                    }
                }));
                patches.Add(combinedEvent.CreatePatch(344, handicapType.DropField));
                patches.Add(combinedEvent.CreatePatch(349, classGroups.DropField));
                // Resaves every event and then every combined event. The race number conversion
                // needs patch 352 or higher, so this resave comes before patch 354 drops
                // UseRaceNumbers.
                patches.Add(combinedEvent.CreatePatch(353, delegate(DataTransaction transaction)
                {
                    foreach (CombinedEvent combinedEvent in CombinedEvent.GetAll(this.combinedEvent.Database))
                    {
                        foreach (Event eventObj in combinedEvent.Events)
                        {
                            eventObj.Save(transaction, false);
                        }
                        combinedEvent.Save(transaction, false);
                    }
                }));
                patches.Add(combinedEvent.CreatePatch(354, raceNumbers.DropField));
                patches.Add(combinedEvent.CreatePatch(370, date.DropField));
                patches.Add(combinedEvent.CreatePatch(378, ConvertMembershipTypes));
                patches.Add(combinedEvent.CreatePatch(379, delegate(DataTransaction transaction)
                {
                    foreach (var field in membershipTypes)
                    {
                        field.DropField(transaction);
                    }
                }));
                // A full resave placed between creating NonCompetitiveEventSortOrder (393) and
                // dropping the old boolean (395).
                patches.Add(combinedEvent.CreatePatch(394, delegate(DataTransaction transaction)
                {
                    foreach (CombinedEvent combinedEvent in CombinedEvent.GetAll(this.combinedEvent.Database))
                    {
                        combinedEvent.Save(transaction, false);
                    }
                }));
                patches.Add(combinedEvent.CreatePatch(395, nonCompetitiveEvent.DropField));
                return patches.ToArray();
            }

            /// <summary>
            /// GetAll loads every row, and each row's events, and each row is then saved inside the
            /// patch's transaction.
            /// </summary>
            private void ResaveAll(DataTransaction transaction)
            {
                foreach (CombinedEvent combinedEvent in CombinedEvent.GetAll(this.combinedEvent.Database))
                {
                    combinedEvent.Save(transaction, false);
                }
            }

            /// <summary>
            /// Translates the old links XML names before copying. Example: ExternalLink becomes
            /// SkinLink, "EventWebsite" becomes "Left", and "Logo" becomes "Right". Every event
            /// gets the links and CSS; on a multi-event row the combined-event variants are set
            /// too. Empty old links are passed as null.
            /// </summary>
            private void MoveSkin(DataTransaction transaction)
            {
                string externalLinksToUse = null;
                if (!string.IsNullOrEmpty(externalLinks.Value))
                {
                    externalLinksToUse = externalLinks.Value;
                    externalLinksToUse = externalLinksToUse.Replace("ExternalLink", "SkinLink");
                    externalLinksToUse = externalLinksToUse.Replace("\"EventWebsite\"", "\"Left\"");
                    externalLinksToUse = externalLinksToUse.Replace("\"Logo\"", "\"Right\"");
                }
                foreach (Event eventObj in combinedEvent.Events)
                {
                    eventObj.SetHtmlSkinText(HtmlSkinTextType.Links, externalLinksToUse);
                    eventObj.SetHtmlSkinText(HtmlSkinTextType.CSS, skinCssNew.Value);
                    if (!combinedEvent.IsSingleEvent)
                    {
                        eventObj.SetHtmlSkinText(HtmlSkinTextType.LinksCombinedEvent, externalLinksToUse);
                        eventObj.SetHtmlSkinText(HtmlSkinTextType.CSSCombinedEvent, skinCssNew.Value);
                    }
                    eventObj.Save(transaction, false);
                }
            }

            /// <summary>
            /// Every event gets the same handicap config converted from the old value. Both callers
            /// check that the value is non-null before calling.
            /// </summary>
            private void MoveHandicapType(DataTransaction transaction)
            {
                foreach (Event eventObj in combinedEvent.Events)
                {
                    eventObj.HandicapTypeConfig = HandicapTypeHelper.OldHandicapTypeConvert(handicapType.Value.Value);
                    eventObj.Save(transaction, false);
                }
            }

            /// <summary>
            /// Resaves every combined event. Where the name style uses competitor names, it also
            /// resaves every competitor on every entry.
            /// </summary>
            private void ConvertNameStyle(DataTransaction transaction)
            {
                foreach (CombinedEvent combinedEvent in CombinedEvent.GetAll(this.combinedEvent.Database))
                {
                    combinedEvent.Save(transaction, false);
                    if (combinedEvent.NameStyleType.UseCompetitorNames)
                    {
                        foreach (Entry entry in Entry.GetAllEntriesOnCombinedEvent(combinedEvent))
                        {
                            foreach (Competitor competitor in entry.Competitors)
                            {
                                competitor.Save(transaction, false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Resaves every combined event and then all competitors on all of its entries, with no
            /// condition.
            /// </summary>
            private void ConvertMembershipTypes(DataTransaction transaction)
            {
                foreach (CombinedEvent combinedEvent in CombinedEvent.GetAll(this.combinedEvent.Database))
                {
                    combinedEvent.Save(transaction, false);
                    foreach (Entry entry in Entry.GetAllEntriesOnCombinedEvent(combinedEvent))
                    {
                        foreach (Competitor competitor in entry.Competitors)
                        {
                            competitor.Save(transaction, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Exposes the old Logo table as a restore collection. Its factory can build Logo rows
            /// from restored data, while listing returns an empty array and lookup by ID returns
            /// null.
            /// </summary>
            public DataTable.DataCollection[] Collections
            {
                get
                {
                    return new DataTable.DataCollection[] 
                    {
                       new DataTable.DataCollection(delegate() { return new Logo(this); }, delegate() { return new DataTable[]{}; }, delegate(Guid id) { return null; })
                    };
                }
            }

            /// <summary>
            /// The old per-combined-event Logo table, retired at patch 254. Its rows are moved into
            /// EventLogo rows on every event of the owning combined event.
            /// </summary>
            private class Logo : DataTable<SiTimingDatabase>
            {
                private RetiredFields retiredFields;
                private DataFieldGuid combinedEventID;
                private DataFieldInt logoType;
                private DataFieldImage image;
                private DataTable.DataIndex index1;

                public static Logo[] GetAllLogos(RetiredFields retiredFields)
                {
                    SqlBuilder sb = new SqlBuilder();
                    Logo instance = new Logo(retiredFields);
                    sb.AddSimpleSelect(instance);
                    sb.Append(" WHERE ");
                    sb.AddWhereEquals(instance.combinedEventID, retiredFields.combinedEvent.ID);
                    return DataTable.GetDataSet<Logo>(
                        retiredFields.combinedEvent.Database,
                        sb,
                        delegate()
                        {
                            return new Logo(retiredFields);
                        },
                        null,
                        null);
                }

                public Logo(RetiredFields retiredFields)
                    : base(retiredFields.combinedEvent.Database, "Logo")
                {
                    this.retiredFields = retiredFields;
                    this.PatchNumberRetired = 254;

                    combinedEventID = new DataFieldGuid(this, "CombinedEventID", retiredFields.combinedEvent);
                    combinedEventID.SetOldName("MultiStageID", 145);
                    // The owner's ID is set when the row is built, so a restored logo points at
                    // the combined event whose RetiredFields created it.
                    combinedEventID.Value = retiredFields.combinedEvent.ID;
                    logoType = new DataFieldInt(this, "LogoType");
                    image = new DataFieldImage(this, "Image");

                    // Index over the combined event ID and logo type.
                    index1 = new DataIndex(this, 1, true, combinedEventID, logoType);
                }

                public Logo(RetiredFields retiredFields, EventLogo.LogoType logoType)
                    : this(retiredFields)
                {
                    this.logoType.Value = (int)logoType;
                }

                protected override GaldaVio.Data.DataTable ParentObject
                {
                    get
                    {
                        return retiredFields.combinedEvent;
                    }
                }

                public override string RecordRepresentation
                {
                    get
                    {
                        return null;
                    }
                }

                public override DataTable.DataCollection[] Collections
                {
                    get
                    {
                        return null;
                    }
                }

                public System.Drawing.Image Image
                {
                    get
                    {
                        return image.ValueAsImage;
                    }
                    set
                    {
                        image.ValueAsImage = value;
                    }
                }

                /// <summary>
                /// Patch 253 moves every logo of every combined event into EventLogo rows. Patch
                /// 254 drops the table. Patch 404 runs a DROP only if sys.tables still lists the
                /// table, so it does nothing where the table is already gone.
                /// </summary>
                protected override Database.Patch[] GetPatches()
                {
                    return new List<Database.Patch>(base.GetPatches()) 
                        {
                            CreatePatch(253, delegate(DataTransaction transaction)
                            {
                                foreach (CombinedEvent combinedEvent in CombinedEvent.GetAll(retiredFields.combinedEvent.Database))
                                {
                                    foreach (Logo logo in GetAllLogos(combinedEvent.retiredFields))
                                    {
                                        logo.MoveLogoV2(transaction);
                                    }
                                }
                            }),
                            CreatePatch(254, DropTable),
                            CreatePatch(404, () => { return "IF EXISTS (SELECT * FROM sys.tables WHERE name = '" + TableName + "') DROP TABLE " + TableName; })
                        }.ToArray();
                }

                /// <summary>
                /// After a restored logo row is saved, it is queued on RetiredFields so
                /// AfterRestoredCollectionsRestore can move it once the events exist.
                /// </summary>
                protected override void ConvertOldFieldsPostSave(DataTransaction transaction)
                {
                    base.ConvertOldFieldsPostSave(transaction);
                    retiredFields.logoV2sPendingSave.Add(this);
                }

                /// <summary>
                /// Creates one EventLogo per event of the owning combined event, with this row's
                /// logo type and image, and saves each in the caller's transaction.
                /// </summary>
                public void MoveLogoV2(DataTransaction transaction)
                {
                    foreach (Event eventObj in retiredFields.combinedEvent.Events)
                    {
                        (new EventLogo(eventObj, (EventLogo.LogoType)logoType.Value, null)
                        {
                            Image = this.Image
                        }).Save(transaction, false);
                    }
                }
            }
        }
    }
}
