/*
 * Helper types nested in EntryEvent that supply query field handles, result option holders,
 * sorting, bib number validation and storage conversion. EntryEventSorter compares two entry
 * events by a list of sort keys in turn, using lazily built entry, relay team and class sorters
 * for the keys that depend on those objects. EntryEventNonCompSorter wraps it with a single key
 * picked from the combined event's setting. The bib number validator answers each of its questions
 * with a count query limited to one event's rows. RetiredFields keeps field definitions that carry
 * patch numbers and supplies the patches that copy their data into current fields before dropping
 * them. It also converts any values still loaded into manual values or the allocated start time
 * before a save.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.SiTimingBase.CommentaryData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase {
    public partial class EntryEvent : ManualValueTable, IResultWithTimeBehind<EntryEvent.EntryEventResultsOptions>, IResultWithTopN<EntryEvent.EntryEventResultsOptions>, IResult<EntryEvent.EntryEventResultsOptions>, IGotEntry, IEntryEventForCalculatedResult {
        /// <summary>
        /// Holds one EntryEvent built for an event so that its field objects can be handed out when
        /// building queries against the entry event table. The instance is created once in the
        /// constructor and reused by every property.
        /// </summary>
        internal class EntryEventPrototype {
            private EntryEvent proto;

            public EntryEventPrototype(Event eventObj) {
                proto = new EntryEvent(eventObj);
            }

            public EntryEvent Prototype {
                get { return proto; }
            }

            public DataField Id {
                get { return proto.IDField; }
            }

            public DataField EventId {
                get { return proto.eventId; }
            }

            public DataField EntryMasterId {
                get { return proto.entryId; }
            }

            public DataField ClassId {
                get { return proto.classId; }
            }
        }

        public partial class EntryEventResultsOptions: IResultsOptions {
            /// <summary>
            /// Read-only view of the commentary ticking time, visible only inside this assembly.
            /// </summary>
            internal TickingTime? CommentaryTickingTime {
                get {
                    return commentaryTickingTime;
                }
            }

            /// <summary>
            /// Immutable pair of an activity and the IsIndividualActivityResult flag, both fixed by
            /// the constructor.
            /// </summary>
            internal class ActivityResultsOptions {
                private String activity;
                public String Activity {
                    get {
                        return activity;
                    }
                }

                private bool isIndividualActivityResult;
                public bool IsIndividualActivityResult {
                    get {
                        return isIndividualActivityResult;
                    }
                }

                public ActivityResultsOptions(String activity, bool isIndividualActivityResult) {
                    this.activity = activity;
                    this.isIndividualActivityResult = isIndividualActivityResult;
                }
            }

            /// <summary>
            /// Immutable pair of a stage time key and the IndividualStageResults flag, both fixed
            /// by the constructor.
            /// </summary>
            internal class StageResultsOptions {
                private StageTimeKey key;
                public StageTimeKey Key {
                    get {
                        return key;
                    }
                }

                private bool individualStageResults;
                public bool IndividualStageResults {
                    get {
                        return individualStageResults;
                    }
                }

                public StageResultsOptions(StageTimeKey key, bool individualStageResults) {
                    this.key = key;
                    this.individualStageResults = individualStageResults;
                }
            }
        }

        /// <summary>
        /// Keys for EntryEventSorter. Every value has a case in Compare, and a value added here
        /// without a matching case there makes Compare throw an ApplicationException.
        /// </summary>
        public enum SortOrder {
            Name,
            CardNumber,
            Course,
            Club,
            Category,
            Class,
            AllocatedStartTime,
            BibNumber,
            DownloadedDateTime,
            RelayClass,
            EnvelopeNumber,
            StartListTime,
        }

        /// <summary>
        /// Compares entry events key by key in the order given, moving to the next key only while
        /// the result is still zero, so earlier keys take priority over later ones.
        /// </summary>
        public class EntryEventSorter : IComparer<EntryEvent> {
            private Event eventObj;
            private SortOrder[] sortOrders;

            /// <summary>
            /// Builds a sorter from the given keys and, when the event says bib numbers apply,
            /// appends BibNumber as the last tie-breaker. For example, keys [AllocatedStartTime]
            /// become [AllocatedStartTime, BibNumber], so two runners with the same start time are
            /// ordered by bib.
            /// </summary>
            public static EntryEventSorter CreateStartTimeSorter(Event eventObj, params SortOrder[] basicSortOrders) {
                List<EntryEvent.SortOrder> sortOrders = new List<EntryEvent.SortOrder>(basicSortOrders);

                if (eventObj.BibNumberApplies(true)) {
                    sortOrders.Add(SortOrder.BibNumber);
                }

                return new EntryEventSorter(eventObj, sortOrders.ToArray());
            }

            public EntryEventSorter(Event eventObj, params SortOrder[] sortOrders) {
                this.eventObj = eventObj;
                // A null key list becomes an empty one. In that case Compare returns zero unless
                // both sides share an Entry, when the entry order decides.
                this.sortOrders = sortOrders ?? new SortOrder[0];
            }

            /// <summary>
            /// Each helper sorter below is built on first use and kept for the sorter's lifetime,
            /// so repeated comparisons during a sort don't rebuild it. The entry sorters work
            /// against the combined event; the relay team and class sorters work against this
            /// event.
            /// </summary>
            private Entry.EntrySorter nameSorter;
            private Entry.EntrySorter NameSorter {
                get {
                    if (nameSorter == null) {
                        nameSorter = new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.Name);
                    }
                    return nameSorter;
                }
            }

            private RelayTeam.RelayTeamSorter relayClubSorter;
            private RelayTeam.RelayTeamSorter RelayClubSorter {
                get {
                    if (relayClubSorter == null) {
                        relayClubSorter = new RelayTeam.RelayTeamSorter(eventObj, RelayTeam.SortOrder.Club);
                    }
                    return relayClubSorter;
                }
            }

            private Entry.EntrySorter clubSorter;
            private Entry.EntrySorter ClubSorter {
                get {
                    if (clubSorter == null) {
                        clubSorter = new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.Club);
                    }
                    return clubSorter;
                }
            }

            private Entry.EntrySorter categorySorter;
            private Entry.EntrySorter CategorySorter {
                get {
                    if (categorySorter == null) {
                        categorySorter = new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.Category);
                    }
                    return categorySorter;
                }
            }

            private CourseClassSortHelper.ClassSorter classSorter;
            private CourseClassSortHelper.ClassSorter ClassSorter {
                get {
                    if (classSorter == null) {
                        // Whether any of this event's classes count as true classes is worked out
                        // once, when this sorter is first built, and is not checked again later.
                        classSorter = new CourseClassSortHelper.ClassSorter(eventObj, Class.AreAnyTrueClasses(Class.GetClassesForEvent(eventObj)));
                    }
                    return classSorter;
                }
            }

            private RelayTeam.RelayTeamSorter relayClassSorter;
            private RelayTeam.RelayTeamSorter RelayClassSorter {
                get {
                    if (relayClassSorter == null) {
                        relayClassSorter = new RelayTeam.RelayTeamSorter(eventObj, RelayTeam.SortOrder.RelayClass);
                    }
                    return relayClassSorter;
                }
            }

            private Entry.EntrySorter envelopeNumberSorter;
            private Entry.EntrySorter EnvelopeNumberSorter {
                get {
                    if (envelopeNumberSorter == null) {
                        envelopeNumberSorter = new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.EnvelopeNumber);
                    }
                    return envelopeNumberSorter;
                }
            }

            public int Compare(EntryEvent x, EntryEvent y) {
                int compareResult = 0;

                // A fresh queue is made on each call, so the stored key list stays untouched and
                // every comparison starts from the first key.
                Queue<SortOrder> notUsedSortOrders = new Queue<SortOrder>(this.sortOrders);
                while (notUsedSortOrders.Count > 0 && compareResult == 0) {
                    SortOrder sortOrder = notUsedSortOrders.Dequeue();

                    switch (sortOrder) {
                        case SortOrder.BibNumber:
                            // Bib numbers are taken in display form and compared by
                            // BibNumberTable's rule, not as plain strings or integers.
                            compareResult = BibNumberTable.CompareBibNumbers(
                                x.BibNumberForDisplay(false),
                                y.BibNumberForDisplay(false),
                                false
                            );
                            break;

                        case SortOrder.Name:
                            compareResult = NameSorter.Compare(x.Entry, y.Entry);
                            break;

                        case SortOrder.CardNumber:
                            // Only the first SI card of each entry counts. An entry with a card
                            // sorts before one without, so for x with card 123456 and y with none
                            // the result is -1 and x comes first.
                            int? leftCardNumber = null;
                            if (x.SiCards.Length > 0) {
                                leftCardNumber = x.SiCards[0].CardNumber;
                            }
     
                            int? rightCardNumber = null;
                            if (y.SiCards.Length > 0) {
                                rightCardNumber = y.SiCards[0].CardNumber;
                            }

                            if (leftCardNumber == null && rightCardNumber == null) {
                                compareResult = 0;
                            }
                            else if (leftCardNumber != null && rightCardNumber == null) {
                                compareResult = -1;
                            }
                            else if (leftCardNumber == null && rightCardNumber != null) {
                                compareResult = 1;
                            }
                            else {
                                compareResult = leftCardNumber.Value.CompareTo(rightCardNumber.Value);
                            }

                            break;

                        case SortOrder.Course:
                            // Entry events with a class come before those without. When both have
                            // one, the courses of their classes are compared.
                            if (x.Class == null && y.Class == null) {
                                compareResult = 0;
                            }
                            else if (x.Class != null && y.Class == null) {
                                compareResult = -1;
                            }
                            else if (x.Class == null && y.Class != null) {
                                compareResult = 1;
                            }
                            else {
                                compareResult = CourseClassSortHelper.CompareCourses(
                                    x.Class.Course,
                                    y.Class.Course
                                );
                            }
                            break;

                        case SortOrder.Club:
                            // In relay events clubs are compared through the relay teams;
                            // otherwise they are compared through the entries themselves.
                            if (eventObj.IsRelay) {
                                compareResult = RelayClubSorter.Compare(x.RelayTeam, y.RelayTeam);
                            }
                            else {
                                compareResult = ClubSorter.Compare(x.Entry, y.Entry);
                            }
                            break;

                        case SortOrder.Category:
                            compareResult = CategorySorter.Compare(x.Entry, y.Entry);
                            break;

                        case SortOrder.Class:
                            // Same null rule as Course: a missing class sorts last, and two
                            // missing classes tie.
                            if (x.Class == null && y.Class == null) {
                                compareResult = 0;
                            }
                            else if (x.Class != null && y.Class == null) {
                                compareResult = -1;
                            }
                            else if (x.Class == null && y.Class != null) {
                                compareResult = 1;
                            }
                            else {
                                compareResult = ClassSorter.Compare(x.Class, y.Class);
                            }
                            break;

                        case SortOrder.AllocatedStartTime:
                            // AllocatedStartTime and StartListTime use the same time comparison,
                            // so the two keys differ only in which value is read.
                            compareResult = CommonFunctions.CompareTimes(
                                x.AllocatedStartTime, y.AllocatedStartTime, false
                            );
                            break;

                        case SortOrder.StartListTime:
                            compareResult = CommonFunctions.CompareTimes(
                                x.StartListTime, y.StartListTime, false
                            );
                            break;
                        
                        case SortOrder.DownloadedDateTime:
                            // Entries never downloaded go after those that were, and among
                            // downloaded ones the most recent comes first. For x at 10:05 and y at
                            // 10:00, CompareTo gives 1, which is negated to -1, so x leads.
                            TimeSpan? leftDownloadedDateTime = x.LastDownload;
                            TimeSpan? rightDownloadedDateTime = y.LastDownload;
                            if (leftDownloadedDateTime == null && rightDownloadedDateTime == null) {
                                compareResult = 0;
                            }
                            else if (leftDownloadedDateTime != null && rightDownloadedDateTime == null) {
                                compareResult = -1;
                            }
                            else if (leftDownloadedDateTime == null && rightDownloadedDateTime != null) {
                                compareResult = 1;
                            }
                            else {
                                // Reversed to give descending order
                                compareResult = -(leftDownloadedDateTime.Value.CompareTo(rightDownloadedDateTime.Value));
                            }
                            break;

                        case SortOrder.RelayClass:
                            // Unlike Club, this key always reads the relay teams, whatever the
                            // event type.
                            compareResult = RelayClassSorter.Compare(x.RelayTeam, y.RelayTeam);
                            break;

                        case SortOrder.EnvelopeNumber:
                            compareResult = EnvelopeNumberSorter.Compare(x.Entry, y.Entry);
                            break; 

                        default:
                            // Reached only for a SortOrder value that has no case above.
                            throw new ApplicationException("Unknown sort order: " + sortOrder.ToString());
                    }
                }

                // When every key ties and both sides share the same Entry, EntryOrder breaks the
                // tie, so several entry events of one entry keep a stable order. Different entries
                // that tie stay equal at zero.
                if (compareResult == 0 && x.Entry == y.Entry) {
                    compareResult = x.EntryOrder.CompareTo(y.EntryOrder);
                }

                return compareResult;
            }
        }

        /// <summary>
        /// Answers the bib number checks of BibNumberTypeValidatorBase for the entry events of one
        /// event, each by a query whose count is tested against zero.
        /// </summary>
        public class BibNumberTypeValidatorEntryEvent : BibNumberTypeValidatorBase {
            private Event eventObj;

            public BibNumberTypeValidatorEntryEvent(Event eventObj) {
                this.eventObj = eventObj;
            }

            public override BibNumberTable[] CheckForDuplicateBibNumbers(BibNumberAndColour bibNumber) {
                // Only the number of the bib is looked up; its colour plays no part in finding
                // duplicates.
                return GetByBibNumber(eventObj, bibNumber.Number);
            }

            public override bool AnyNonNumericBibNumbers() {
                // Counts this event's rows whose bib number matches the LIKE pattern
                // LikeNonNumericValue; any match makes the answer true.
                SqlBuilder sql = new SqlBuilder();

                EntryEvent entryEventQ = new EntryEvent(eventObj);
                sql.AddCount(entryEventQ);
                sql.Append(" WHERE ");
                sql.AddWhereEquals(entryEventQ.eventId, eventObj.ID);
                sql.Append(" AND ");
                sql.AddWhere(entryEventQ.bibNumber, LikeNonNumericValue, "LIKE", false);

                return CountQuery(eventObj.Database, sql) > 0;
            }

            public override bool AnyDuplicateBibNumbers() {
                // The inner query groups the event's filtered rows by bib number and keeps only
                // groups with more than one row, and the outer query counts those groups. For bibs
                // 5, 5 and 7, one group survives, the count is 1 and the answer is true.
                SqlBuilder sql = new SqlBuilder();

                EntryEvent entryEventQ = new EntryEvent(eventObj);
                sql.Append("SELECT Count(*) AS Count FROM (");
                // The inner select needs a column, but only the row count matters, so it selects a
                // constant. The derived table gets an alias, which SQL Server requires.
                sql.Append("SELECT '' AS DummySelectField FROM " + entryEventQ.TableName);
                sql.Append(" WHERE ");
                sql.AddWhereEquals(entryEventQ.eventId, eventObj.ID);
                sql.Append(" AND ");
                sql.AddWhere(entryEventQ.bibNumber, null, "<>", false);
                sql.Append(" GROUP BY " + entryEventQ.bibNumber.SqlName);
                sql.Append(" HAVING Count(*) > 1");
                sql.Append(") AS TempTableName");

                return CountQuery(eventObj.Database, sql) > 0;
            }

            public override bool AnyEntriesWithoutBibNumber() {
                // Counts this event's rows matched by an equality test of the bib number against
                // null; any such row makes the answer true.
                SqlBuilder sql = new SqlBuilder();

                EntryEvent entryEventQ = new EntryEvent(eventObj);
                sql.AddCount(entryEventQ);
                sql.Append(" WHERE ");
                sql.AddWhereEquals(entryEventQ.eventId, eventObj.ID);
                sql.Append(" AND ");
                sql.AddWhereEquals(entryEventQ.bibNumber, null);

                return CountQuery(eventObj.Database, sql) > 0;
            }
        }

        public enum ResultCalculationErrorType {
            None,
            GeneralException,
            ComplexScoringCoordinationRequired,
        }

        /// <summary>
        /// Orders non-competitive entry events by the single key chosen in the combined event's
        /// setting, name or bib number, and hands each comparison to EntryEventSorter.
        /// </summary>
        private class EntryEventNonCompSorter : IComparer<EntryEvent> {
            private EntryEvent.EntryEventSorter entryEventSorter;

            public EntryEventNonCompSorter(Event eventObj) {
                // The key is chosen once here, so later changes to the setting don't affect a
                // sorter that already exists.
                switch (eventObj.CombinedEvent.NonCompetitiveEventSortOrder.Value) {
                    case NonCompetitiveEventSortOrder.Name:
                        entryEventSorter = new EntryEvent.EntryEventSorter(
                            eventObj,
                            SortOrder.Name
                        );
                        break;

                    case NonCompetitiveEventSortOrder.BibNumber:
                        entryEventSorter = new EntryEvent.EntryEventSorter(
                            eventObj,
                            SortOrder.BibNumber
                        );
                        break;
                }
            }

            public int Compare(EntryEvent x, EntryEvent y) {
                return entryEventSorter.Compare(x, y);
            }
        }

        /// <summary>
        /// Field definitions on the entry event table that carry patch numbers, together with the
        /// patches and the pre-save conversion that move their data into current fields and manual
        /// values.
        /// </summary>
        private class RetiredFields {
            private EntryEvent entryEvent;
            private DataFieldBoolean nonCompetitive;
            private DataFieldTimeOldNullable manualTimeAdjust;
            private DataFieldIntNullable manualScoreAdjust;
            private DataFieldTimeOldNullable finishTime;
            private DataFieldTimeOldNullable startTime;
            private DataFieldTimeOldNullable lastDownloadPunch;
            
            public RetiredFields(EntryEvent entryEvent) {
                this.entryEvent = entryEvent;

                // NonCompetitive is marked retired at patch 67. The numbers passed to the time
                // fields match the patches in GetPatches that drop them: 279 for FinishTime, and
                // 329 for StartTime and LastDownloadPunch.
                nonCompetitive = new DataFieldBoolean(this.entryEvent, "NonCompetitive", false, false);
                nonCompetitive.PatchNumberRetired = 67;

                manualTimeAdjust = new DataFieldTimeOldNullable(this.entryEvent, "ManualTimeAdjust", 93, false);

                manualScoreAdjust = new DataFieldIntNullable(this.entryEvent, "ManualScoreAdjust", false);
                manualScoreAdjust.PatchNumberRetired = 93;

                finishTime = new DataFieldTimeOldNullable(this.entryEvent, "FinishTime", 279, false);

                startTime = new DataFieldTimeOldNullable(this.entryEvent, "StartTime", 329, false);

                lastDownloadPunch = new DataFieldTimeOldNullable(this.entryEvent, "LastDownloadPunch", 329, true);
            }

            /// <summary>
            /// Patches are listed in ascending number. Patch 277 re-saves the affected records
            /// while FinishTime still exists, 279 drops FinishTime, and 329 moves start and
            /// download times into their new fields.
            /// </summary>
            public Database.Patch[] GetPatches() {
                List<Database.Patch> patches = new List<Database.Patch>();

                patches.Add(entryEvent.CreatePatch(277, ConvertTimePrecedencePatch));

                patches.Add(entryEvent.CreatePatch(279, finishTime.DropField));

                patches.Add(entryEvent.CreatePatch(329, delegate(DataTransaction transaction) {
                        // Each new field is created with data copied from its old column before
                        // that column is dropped. Reversing the two steps would lose the stored
                        // start and download times.
                        entryEvent.allocatedStartTime.CreateField(
                            transaction,
                            delegate() { return startTime.SqlToNewTimeField(entryEvent.allocatedStartTime); }
                        );
                        startTime.DropField(transaction);

                        entryEvent.lastDownload.CreateField(
                            transaction,
                            delegate() { return lastDownloadPunch.SqlToNewTimeField(entryEvent.lastDownload); }
                        );
                        lastDownloadPunch.DropField(transaction);
                    }
                ));

                return patches.ToArray();
            }

            private void ConvertTimePrecedencePatch(DataTransaction transaction) {
                // Walks every combined event and each of its events. It re-saves the event and
                // every course control of its courses in the given transaction, then re-saves only
                // the entry events that still hold values in the retired time fields.
                foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(entryEvent.Database)) {
                    foreach (Event eventObj in combinedEvent.Events) {
                        eventObj.Save(transaction, false, false);

                        foreach (Course course in Course.GetCoursesForEvent(eventObj)) {
                            foreach (CourseVariant courseVariant in course.Variants) {
                                foreach (CourseControl courseControl in courseVariant.Controls) {
                                    courseControl.Save(transaction, false, false);
                                }
                            }
                        }

                        SqlBuilder sql = new SqlBuilder();

                        EntryEvent entryEventQ = new EntryEvent(eventObj);
                        sql.AddSimpleSelect(entryEventQ);
                        sql.Append(" WHERE ");
                        sql.AddWhereEquals(entryEventQ.eventId, eventObj.ID);
                        sql.Append(" AND ");
                        // When allocated start times are used, only FinishTime selects a row;
                        // otherwise StartTime or FinishTime does. This matches
                        // ConvertFieldsPreSave, which turns StartTime into a manual value only
                        // when allocated start times are not used.
                        if (eventObj.UseAllocatedStartTimes) {
                            sql.AddWhere(entryEventQ.retiredFields.finishTime, null, "<>", false);
                        }
                        else {
                            sql.Append("(");
                            sql.AddWhere(entryEventQ.retiredFields.startTime, null, "<>", false);
                            sql.Append(" OR ");
                            sql.AddWhere(entryEventQ.retiredFields.finishTime, null, "<>", false);
                            sql.Append(")");
                        }

                        foreach (EntryEvent loadedEntryEvent in DataTable.GetDataSet<EntryEvent>(
                                eventObj.Database, sql, delegate() { return new EntryEvent(eventObj); }, null, null
                        )) {
                            // Entry events are loaded through a factory bound to the current event
                            // and saved with both flags true in the same transaction.
                            loadedEntryEvent.Save(transaction, true, true);
                        }
                    } // foreach (Event eventObj in combinedEvent.Events)
                } // foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(Database))
            }

            /// <summary>
            /// Turns values held in the retired fields into current data on the entry event. Each
            /// manual value is added only if none of that name exists yet, so repeated saves don't
            /// add it twice.
            /// </summary>
            public void ConvertFieldsPreSave() {
                // The IsInitialised check stops an unset field from being read; a true value
                // clears the competitive flag.
                if (nonCompetitive.IsInitialised && nonCompetitive.Value) {
                    entryEvent.competitive.Value = 0;
                }

                // A manual time adjustment becomes a TimePenaltyAdjust seconds value; for example,
                // an adjustment of 2:00 gives a manual value of two minutes.
                if (manualTimeAdjust.Value != null && entryEvent.GetManualValue("TimePenaltyAdjust") == null) {
                    global::GaldaVio.SiTimingBase.ManualValue.ManualValueSeconds adjustManualValue = new global::GaldaVio.SiTimingBase.ManualValue.ManualValueSeconds();
                    adjustManualValue.Name = "TimePenaltyAdjust";
                    adjustManualValue.ValueAsTimeSpan = (TimeSpan)manualTimeAdjust.Value;
                    entryEvent.AddManualValue(adjustManualValue);
                }

                // A score adjustment needs a class, because the manual value's name comes from the
                // points settings of the class's course. Without a class the adjustment is left
                // unconverted.
                if (manualScoreAdjust.Value != null && entryEvent.Class != null) {
                    string pointsName = ManualValuePrototype.FixedNamePointsBonusAdjust(entryEvent.Class.Course.GetPointsSettings(0));
                    if (entryEvent.GetManualValue(pointsName) == null) {
                        global::GaldaVio.SiTimingBase.ManualValue.ManualValueDecimal pointsManualValue = new global::GaldaVio.SiTimingBase.ManualValue.ManualValueDecimal();
                        pointsManualValue.Name = pointsName;
                        pointsManualValue.Value = (decimal)manualScoreAdjust.Value.Value;
                        entryEvent.AddManualValue(pointsManualValue);
                    }
                }

                {
                    if (finishTime.Value != null &&  entryEvent.GetManualValue("ManualFinishTime") == null) {
                        global::GaldaVio.SiTimingBase.ManualValue.ManualValueTimeOfDay finishManualValue = new global::GaldaVio.SiTimingBase.ManualValue.ManualValueTimeOfDay();
                        finishManualValue.Name = "ManualFinishTime";
                        finishManualValue.Value = finishTime.Value.Value;
                        entryEvent.AddManualValue(finishManualValue);
                    }

                    // If the event doesn't use allocated start times, a stored start becomes a
                    // ManualStartTime value only for non-relay events whose conversion precedence
                    // exists and names a source other than punching. The start is then cleared
                    // either way, so the block below skips it.
                    if (startTime.Value != null && !entryEvent.Event.UseAllocatedStartTimes) {
                        if (
                                entryEvent.GetManualValue("ManualStartTime") == null
                                && !entryEvent.Event.IsRelay
                                && entryEvent.Event.RetiredFields.StartTimePrecedenceForConversion != null
                                && !TimePrecedenceHelper.OnlyContainsSource(
                                    entryEvent.Event.RetiredFields.StartTimePrecedenceForConversion,
                                    TimePrecedence.Punching
                                )
                        ) {
                            entryEvent.AddManualValue(
                                ManualValuePrototype.ConvertAllocatedStartToManual(
                                    startTime.Value.Value
                                )
                            );    
                        }

                        // Example: in a non-relay event without allocated starts, whose precedence
                        // includes more than punching and which has no ManualStartTime yet, a
                        // start of 10:30 gains a manual start of 10:30, and this field is set to
                        // null.
                        startTime.Value = null;
                    }

                    if (startTime.Value != null) {
                        // Reached with a value only for events that use allocated start times. The
                        // value moves into allocatedStartTime only if that field is empty and the
                        // database has reached patch 329, the patch in GetPatches that creates
                        // allocatedStartTime.
                        if (entryEvent.allocatedStartTime.Value == null && entryEvent.Database.DatabasePatchNumber >= 329) {
                            entryEvent.allocatedStartTime.Value = startTime.Value;
                        }
                    }
                }
            }

            /// <summary>
            /// Registers the ManualValue table with one collection whose factory builds it for this
            /// entry event. The list delegate yields no tables, and the lookup yields null for
            /// every id.
            /// </summary>
            public DataCollection[] Collections {
                get {
                    return new DataCollection[] {
                        new DataCollection(
                            delegate() { return new ManualValue(entryEvent); },
                            delegate() { return new DataTable[] { }; },
                            delegate(Guid id) { return null; }
                        )
                    };
                }
            }

            /// <summary>
            /// Name and value rows stored per entry event, linked through EntryStageID and indexed
            /// on that id together with the name. The table is marked retired at patch 95.
            /// </summary>
            private class ManualValue : DataTable<SiTimingDatabase> {
                private EntryEvent entryEvent;

                private DataFieldGuid entryEventId;
                private DataFieldString name;
                private DataFieldString value;
                private DataIndex index1;

                public ManualValue(EntryEvent entryEvent) 
                        : base(
                            entryEvent.Database, "ManualValue", true
                ) {
                    this.entryEvent = entryEvent;
                    PatchNumberRetired = 95;

                    entryEventId = new DataFieldGuid(this, "EntryStageID", entryEvent);
                    // The link field is set to the owning entry event's ID at construction, so
                    // every instance belongs to that entry event.
                    entryEventId.Value = entryEvent.ID;
                    name = new DataFieldString(this, "Name", 30);
                    value = new DataFieldString(this, "Value", 30);

                    index1 = new DataIndex(this, 1, true, entryEventId, name);
                }

                public override DataCollection[] Collections {
                    get {
                        return null;
                    }
                }

                protected override DataTable ParentObject {
                    get {
                        return entryEvent;
                    }
                }

                public override string RecordRepresentation {
                    get {
                        return null;
                    }
                }

                /// <summary>
                /// After the base conversion, the stored name and text value are turned into a
                /// manual value on the owning entry event. That entry event is then saved in the
                /// same transaction.
                /// </summary>
                protected override void ConvertOldFieldsPostSave(DataTransaction transaction) {
                    base.ConvertOldFieldsPostSave(transaction);

                    entryEvent.AddManualValue(
                        ManualValuePrototype.ConvertOldManualValue(
                            entryEvent,
                            name.Value,
                            value.Value
                        )
                    );
                    entryEvent.Save(transaction, true, false);
                }

                protected override Database.Patch[] GetPatches() {
                    List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());
                    // Patch 406 drops the table, checking SQL Server's sys.tables first so the
                    // patch does nothing on databases where the table is absent.
                    patches.Add(CreatePatch(406, 
                        delegate() { 
                            return "IF EXISTS (SELECT * FROM sys.tables WHERE name = '" + this.TableName + "') DROP TABLE " + this.TableName;    
                        }
                    ));
                    return patches.ToArray();
                }
            }
        }

        /// <summary>
        /// Signature for code that picks the stage time keys to use for given interim result
        /// settings.
        /// </summary>
        public delegate StageTimeKey[] GetStageTimeKeys(InterimResultSettings interimResultSettings);
    }
}
