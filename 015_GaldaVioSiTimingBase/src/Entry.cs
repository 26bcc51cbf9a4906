using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.EligibilityConfig;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.SiTimingBase.SocialMedia;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// An entry of a combined event: one competitor or a team, with its name, category, club,
    /// country, handicap, envelope number, eligibility, bib and manual values. Each event it runs in
    /// has an EntryEvent; its people are its Competitors.
    /// </summary>
    public class Entry : ManualValueTable
    {
        public const int EntryNameLength = NameStyleType.NameSize;
        public const int CategoryLength = 6;
        public const int ClubLength = 50;
        public const int CountryLength = 3;

        /// <summary>
        /// Stands for each eligibility field the entry is not eligible for.
        /// </summary>
        private const string EligibilityNotSet = "-";

        #region Statics

        public static Entry GetById(CombinedEvent combinedEvent, Guid id)
        {
            // The factory gives each row read an entry bound to this combined event.
            return GetRowById(combinedEvent.Database, id, delegate { return new Entry(combinedEvent); });
        }

        /// <summary>
        /// Reads the entry and its competitors in one query.
        /// </summary>
        public static Entry GetByIdFast(CombinedEvent combinedEvent, Guid id)
        {
            Entry prototype = new Entry(combinedEvent);
            SqlBuilder sql = CreateSelectWithCompetitors(prototype);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(prototype.IDField, id);

            Entry[] entries = GetWithCompetitors(combinedEvent, sql);
            // The first row's entry is taken; null when the ID is not found.
            return entries.Length > 0 ? entries[0] : null;
        }

        /// <summary>
        /// Every entry of the combined event, each with its competitors, in one query.
        /// </summary>
        public static Entry[] GetAllEntriesOnCombinedEvent(CombinedEvent combinedEvent)
        {
            Entry prototype = new Entry(combinedEvent);
            SqlBuilder sql = CreateSelectWithCompetitors(prototype);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(prototype.combinedEventId, combinedEvent.ID);

            return GetWithCompetitors(combinedEvent, sql);
        }

        private static SqlBuilder CreateSelectWithCompetitors(Entry prototype)
        {
            Competitor.CompetitorPrototype competitor = new Competitor.CompetitorPrototype(prototype);
            SqlBuilder sql = new SqlBuilder();
            sql.Append("SELECT " + SqlFieldList(prototype, competitor.Prototype) + " FROM " + prototype.TableName);
            // A LEFT JOIN keeps entries that have no competitors. Those entries come back with an
            // empty list rather than being lost.
            sql.Append(" LEFT JOIN " + competitor.Prototype.TableName + " ON " + competitor.EntryId.SqlJoinOn);
            return sql;
        }

        private static Entry[] GetWithCompetitors(CombinedEvent combinedEvent, SqlBuilder sql)
        {
            // Starting each entry with an empty list marks its competitors as loaded, so
            // Competitors never queries again. The joined rows then fill the list.
            return GetDataSet<Entry>(combinedEvent.Database, sql,
                delegate { return new Entry(combinedEvent) { competitors = new List<Competitor>() }; },
                delegate(Entry entry, Database.ReadData data)
                {
                    // Each joined row carries one competitor, which adds itself to the entry.
                    CreateFromFieldValues<Competitor>(combinedEvent.Database, data, delegate { return new Competitor(entry); });
                });
        }

        private static Entry[] GetWhere(CombinedEvent combinedEvent, DataField field, object value, string operatorSymbol = "=")
        {
            SqlBuilder sql = new SqlBuilder();
            Entry prototype = new Entry(combinedEvent);
            sql.AddSimpleSelect(prototype);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(prototype.combinedEventId, combinedEvent.ID);
            sql.Append(" AND ");
            sql.AddWhere(field, value, operatorSymbol);

            return GetDataSet<Entry>(combinedEvent.Database, sql, delegate { return new Entry(combinedEvent); });
        }

        public static Entry[] GetByBibNumber(CombinedEvent combinedEvent, string bibNumber)
        {
            return GetWhere(combinedEvent, new Entry(combinedEvent).bibNumber, bibNumber);
        }

        /// <summary>
        /// Entries are only looked for by bib when the combined event has an entry bib type.
        /// </summary>
        public static Entry[] FindByBibNumber(CombinedEvent combinedEvent, string bibNumber)
        {
            // Without an entry bib type, or with a blank bib, no query runs and the result is
            // empty.
            if (combinedEvent.BibNumberTypeEntry == null || string.IsNullOrEmpty(bibNumber))
                return new Entry[0];

            return GetByBibNumber(combinedEvent, bibNumber);
        }

        public static Entry[] GetByClub(CombinedEvent combinedEvent, string club)
        {
            return GetWhere(combinedEvent, new Entry(combinedEvent).club, club);
        }

        public static Entry[] GetByCountry(CombinedEvent combinedEvent, string country)
        {
            return GetWhere(combinedEvent, new Entry(combinedEvent).country, country);
        }

        public static Entry[] GetByEnvelopeNumber(CombinedEvent combinedEvent, int envelopeNumber)
        {
            return GetWhere(combinedEvent, new Entry(combinedEvent).envelopeNumber, envelopeNumber);
        }

        public static Entry[] GetByEntryNameExact(CombinedEvent combinedEvent, string entryName)
        {
            return GetWhere(combinedEvent, new Entry(combinedEvent).entryName, entryName);
        }

        /// <summary>
        /// Entries whose name, or one of whose competitors' names, contains the text, ignoring
        /// case.
        /// </summary>
        public static Entry[] GetByName(CombinedEvent combinedEvent, string name)
        {
            List<Entry> found = new List<Entry>();
            string nameLower = name.ToLower();

            foreach (Entry entry in GetAllEntriesOnCombinedEvent(combinedEvent))
            {
                // The display name is tried first, and competitors are only searched while there
                // is still no match. name must not be null, because ToLower is called on it.
                bool match = !string.IsNullOrEmpty(entry.NameForDisplay) && entry.NameForDisplay.ToLower().Contains(nameLower);

                foreach (Competitor competitor in entry.Competitors)
                {
                    if (!match && !ForenameSurname.IsNullOrEmpty(competitor.ForenameSurname))
                        match = competitor.NameMatchesSearchCriteria(name);
                }

                if (match)
                    found.Add(entry);
            }

            return found.ToArray();
        }

        /// <summary>
        /// The competitors of the combined event with exactly this forename and surname.
        /// </summary>
        public static Competitor[] GetByCompetitorNameExact(CombinedEvent combinedEvent, ForenameSurname forenameSurname)
        {
            SqlBuilder sql = new SqlBuilder();
            Entry prototype = new Entry(combinedEvent);
            Competitor.CompetitorPrototype competitor = new Competitor.CompetitorPrototype(prototype);
            sql.AddSimpleSelect(prototype);
            sql.Append(" INNER JOIN " + competitor.Prototype.TableName + " ON " + competitor.EntryId.SqlJoinOn);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(prototype.combinedEventId, combinedEvent.ID);
            sql.Append(" AND ");
            sql.AddWhereEquals(competitor.Forename, forenameSurname.Forename);
            sql.Append(" AND ");
            sql.AddWhereEquals(competitor.Surname, forenameSurname.Surname);

            List<Competitor> competitors = new List<Competitor>();
            foreach (Entry entry in GetDataSet<Entry>(combinedEvent.Database, sql, delegate { return new Entry(combinedEvent); }))
            {
                foreach (Competitor comp in entry.Competitors)
                {
                    // The query only narrows to entries that have a matching competitor.
                    // Competitors loads all of an entry's competitors, so teammates are filtered
                    // out again here.
                    if (comp.ForenameSurname == forenameSurname)
                        competitors.Add(comp);
                }
            }

            return competitors.ToArray();
        }

        /// <summary>
        /// Entries whose competitors carry exactly these entry system IDs.
        /// </summary>
        public static Entry[] GetByEntrySystemIds(CombinedEvent combinedEvent, int[] entrySystemIds)
        {
            // Besides returning nothing for nothing wanted, this keeps entrySystemIds[0] below
            // from throwing on an empty array.
            if (entrySystemIds.Length == 0)
                return new Entry[0];

            SqlBuilder sql = new SqlBuilder();
            Entry prototype = new Entry(combinedEvent);
            Competitor.CompetitorPrototype competitor = new Competitor.CompetitorPrototype(prototype);
            sql.AddSimpleSelect(prototype);
            sql.Append(" INNER JOIN " + competitor.Prototype.TableName + " ON " + competitor.EntryId.SqlJoinOn);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(prototype.combinedEventId, combinedEvent.ID);
            sql.Append(" AND ");
            // Only the first wanted ID goes into the SQL. The exact set is checked in memory
            // below, so an entry whose competitors carry more IDs, or other IDs, is read here and
            // then dropped.
            sql.AddWhereEquals(competitor.EntrySystemId, entrySystemIds[0]);

            // Both lists are sorted so that equal sets compare equal position by position. For
            // example, wanted { 7, 3 } becomes [3, 7]; competitors 3 and 7 match, but 3, 7 and 9
            // do not. A repeated ID counts as many times as it occurs.
            List<int> wanted = new List<int>(entrySystemIds);
            wanted.Sort();

            List<Entry> entries = new List<Entry>();
            foreach (Entry entry in GetDataSet<Entry>(combinedEvent.Database, sql, delegate { return new Entry(combinedEvent); }))
            {
                List<int> ids = new List<int>(entry.EntrySystemIDsAllCompetitors);
                ids.Sort();

                bool same = ids.Count == wanted.Count;
                for (int i = 0; same && i < ids.Count; i++)
                    same = ids[i] == wanted[i];

                // The inner join yields one row per matching competitor, so the same entry can
                // come back more than once; this check skips one already added.
                if (same && !entries.Contains(entry))
                    entries.Add(entry);
            }

            return entries.ToArray();
        }

        public static bool AnyEntries(CombinedEvent combinedEvent)
        {
            SqlBuilder sql = new SqlBuilder();
            Entry prototype = new Entry(combinedEvent);
            sql.AddCount(prototype);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(prototype.combinedEventId, combinedEvent.ID);
            return CountQuery(combinedEvent.Database, sql) > 0;
        }

        /// <summary>
        /// The smallest (min true) or largest number of competitors any entry has; 0 with no entries.
        /// </summary>
        public static int MinOrMaxNumberCompetitorsInUse(CombinedEvent combinedEvent, bool min)
        {
            int? result = null;

            foreach (Entry entry in GetAllEntriesOnCombinedEvent(combinedEvent))
            {
                int count = entry.Competitors.Length;

                // For example, counts 2, 1 and 3 give 1 for min and 3 for max.
                if (result == null || (min ? count < result.Value : count > result.Value))
                    result = count;
            }

            return result ?? 0;
        }

        public static bool AnyEntriesWithEligibilityNumber(CombinedEvent combinedEvent, int eligibilityNumber)
        {
            foreach (Entry entry in GetAllEntriesOnCombinedEvent(combinedEvent))
            {
                // All entries are read, with their competitors, to test one bit each.
                if ((entry.eligibility.Value & EligibilityBit(eligibilityNumber)) != 0)
                    return true;
            }

            return false;
        }

        #region Cards

        private static int[] SiCardCountsPerEntry(CombinedEvent combinedEvent, bool perCompetitor)
        {
            Dictionary<object, int> counts = new Dictionary<object, int>();

            foreach (Event eventObj in combinedEvent.Events)
            {
                foreach (EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEvent(eventObj))
                {
                    foreach (SiCard siCard in entryEvent.SiCards)
                    {
                        // Counts are kept per entry event, so one entry in two events is counted
                        // separately for each. In per-competitor mode, a card with no competitor
                        // is skipped.
                        object key = perCompetitor ? (object)siCard.Competitor : entryEvent;

                        if (key == null)
                            continue;

                        int count;
                        // A missing key leaves count at 0, so the first card stores 1.
                        counts.TryGetValue(key, out count);
                        counts[key] = count + 1;
                    }
                }
            }

            // Only keys with at least one card appear, so an empty result means no cards at all.
            return new List<int>(counts.Values).ToArray();
        }

        public static bool AnyEntriesWithSiCards(CombinedEvent combinedEvent)
        {
            return SiCardCountsPerEntry(combinedEvent, false).Length > 0;
        }

        public static bool AnyEntriesWithMoreThanOneSiCard(CombinedEvent combinedEvent)
        {
            return Array.Exists(SiCardCountsPerEntry(combinedEvent, false), count => count > 1);
        }

        public static bool AnyCompetitorsWithMoreThanOneSiCard(CombinedEvent combinedEvent)
        {
            return Array.Exists(SiCardCountsPerEntry(combinedEvent, true), count => count > 1);
        }

        public static bool AnyEntriesWithMoreSiCardsThanCompetitors(CombinedEvent combinedEvent)
        {
            foreach (Event eventObj in combinedEvent.Events)
            {
                foreach (EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEvent(eventObj))
                {
                    // This compares per event: the cards on one entry event against the entry's
                    // competitors.
                    if (entryEvent.SiCards.Length > entryEvent.Entry.Competitors.Length)
                        return true;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// A new entry with as many (blank) competitors as the combined event requires at least.
        /// </summary>
        public static Entry CreateNewWithMinNumberCompetitors(CombinedEvent combinedEvent)
        {
            // The empty list marks the new entry as loaded, so no query runs for an entry that is
            // not in the database. Competitors are numbered from 1; with a minimum of 0 the entry
            // has none.
            Entry entry = new Entry(combinedEvent) { competitors = new List<Competitor>() };

            for (int i = 1; i <= combinedEvent.MinNumberCompetitors; i++)
                new Competitor(entry, i);

            return entry;
        }

        public static string BibNumberTypeLabel(CombinedEvent combinedEvent, bool forPublic)
        {
            return BibNumberTypeLabelConcatenate(new[] { combinedEvent.BibNumberTypeEntry, combinedEvent.BibNumberTypeCompetitor }, forPublic);
        }

        /// <summary>
        /// With the event's own gender and date of birth in use, the competitors' are taken.
        /// Otherwise they are worked out from the category (one per competitor), where the event
        /// has categories.
        /// </summary>
        public static GenderDateOfBirth[] GetCompetitorGenderDOBs(CombinedEvent combinedEvent, string category, GenderDateOfBirth[] competitorGenderDobs)
        {
            // With the event's own values in use, the array is returned as given, not copied.
            if (combinedEvent.UseGenderDOB)
                return competitorGenderDobs;

            // The result has one slot per competitor. Slots stay at their default where there is
            // no category type or no category.
            GenderDateOfBirth[] fromCategory = new GenderDateOfBirth[competitorGenderDobs.Length];

            if (combinedEvent.CategoryType != null && !string.IsNullOrEmpty(category))
            {
                CategoryType.GenderDateOfBirthCalculated calculated = combinedEvent.CategoryType.GetGenderDateOfBirthCalculatedFromCategory(combinedEvent.DateForAge, category);

                for (int i = 0; i < fromCategory.Length; i++)
                {
                    Gender? gender = null;
                    // When the category yields fewer genders than there are competitors, the rest
                    // get a null gender. They still get the category's date of birth.
                    if (calculated.Genders.Length > i)
                        gender = calculated.Genders[i];

                    fromCategory[i] = new GenderDateOfBirth(gender, calculated.DateOfBirth);
                }
            }

            return fromCategory;
        }

        /// <summary>
        /// Keeps the items whose entry is in one of the categories; all of them without categories.
        /// </summary>
        public static T[] FilterCategories<T>(T[] items, CategoryResultsCategories categories) where T : IGotEntry
        {
            // A null category set means no filtering, and the same array is returned.
            if (categories == null)
                return items;

            return Array.FindAll(items, item => categories.IncludeCategory(item.Entry.Category));
        }

        /// <summary>
        /// Keeps the items whose entry has a handicap.
        /// </summary>
        public static T[] FilterHandicapOnly<T>(T[] items) where T : IGotEntry
        {
            return Array.FindAll(items, item => item.Entry.Handicap != null);
        }

        private static int EligibilityBit(int eligibilityNumber)
        {
            // Field number 1 maps to bit 0, so number 3 gives 1 << 2 = 4. C# masks an int shift
            // count to five bits, so only numbers 1 to 32 give distinct bits; 32 gives the sign
            // bit.
            return 1 << (eligibilityNumber - 1);
        }

        #endregion

        #region Fields

        private CombinedEvent combinedEvent;
        private List<Competitor> competitors;

        private DataFieldGuid combinedEventId;
        private DataFieldStringNullable entryName;
        private DataFieldStringNullable category;
        private DataFieldStringNullable club;
        private DataFieldStringNullable country;
        private DataFieldIntNullable handicap;
        private DataFieldIntNullable envelopeNumber;
        private DataFieldInt eligibility;

        private DataIndex index1;

        #endregion

        public Entry(CombinedEvent combinedEvent)
            : base(combinedEvent.Database, null, "Entry")
        {
            this.combinedEvent = combinedEvent;

            combinedEventId = new DataFieldGuid(this, "CombinedEventID", combinedEvent);
            // The combined event ID is set on every instance, including prototypes, so rows
            // written from a new entry belong to this event.
            combinedEventId.Value = combinedEvent.ID;

            CreateBibNumberFields();
            CreateManualValuesField();

            entryName = new DataFieldStringNullable(this, "EntryName", EntryNameLength, false);
            category = new DataFieldStringNullable(this, "Category", CategoryLength, false);
            club = new DataFieldStringNullable(this, "Club", ClubLength, false);
            country = new DataFieldStringNullable(this, "Country", CountryLength, false);
            handicap = new DataFieldIntNullable(this, "Handicap", false);
            envelopeNumber = new DataFieldIntNullable(this, "EnvelopeNumber", false);
            eligibility = new DataFieldInt(this, "Eligibility", 0, false);

            // Nearly every query filters on the combined event ID, which this index covers.
            index1 = new DataIndex(this, 1, false, combinedEventId);
        }

        #region DataTable

        public override DataCollection[] Collections
        {
            get
            {
                return new DataCollection[]
                {
                    new DataCollection(delegate { return new Competitor(this); }, () => Competitors,
                        delegate(Guid id) { foreach (Competitor competitor in Competitors) if (competitor.ID == id) return competitor; return null; })
                };
            }
        }

        protected override DataTable ParentObject
        {
            get { return combinedEvent; }
        }

        public override string RecordRepresentation
        {
            get { return NameForDisplay; }
        }

        public override BibNumberTypeConfig.BibNumberTypeConfig BibNumberTypeConfig
        {
            get { return combinedEvent.BibNumberTypeEntry; }
        }

        protected override BibNumberTypeValidatorBase BibNumberTypeValidator
        {
            get { return new BibNumberTypeValidatorEntry(combinedEvent); }
        }

        #endregion

        #region Competitors

        private void LazyLoadCompetitors()
        {
            // The list is set before loading. Any AddCompetitor call made while loading then finds
            // it non-null and does not start a second load.
            if (competitors == null)
            {
                competitors = new List<Competitor>();
                Competitor.GetForEntry(this);
            }
        }

        internal void AddCompetitor(Competitor competitor)
        {
            LazyLoadCompetitors();
            // Adding the same competitor twice leaves it listed once.
            if (!competitors.Contains(competitor))
                competitors.Add(competitor);
        }

        internal void RemoveCompetitor(Competitor competitor)
        {
            LazyLoadCompetitors();
            competitors.Remove(competitor);
        }

        /// <summary>
        /// In competitor order.
        /// </summary>
        public Competitor[] Competitors
        {
            get
            {
                LazyLoadCompetitors();
                Competitor[] toReturn = competitors.ToArray();
                // Competitors are sorted on a copy, so the stored list keeps its insertion order.
                // Each call builds and sorts a new array.
                Array.Sort(toReturn);
                return toReturn;
            }
        }

        public ForenameSurname[] CompetitorForenameSurnames
        {
            get { return Array.ConvertAll(Competitors, competitor => competitor.ForenameSurname); }
        }

        /// <summary>
        /// The first competitor's name, or null without competitors.
        /// </summary>
        public ForenameSurname ForenameSurname
        {
            // This is null when there are no competitors, and callers must allow for that.
            get { return Competitors.Length > 0 ? Competitors[0].ForenameSurname : null; }
        }

        /// <summary>
        /// The competitors' names in the standard style.
        /// </summary>
        public string[] CompetitorNames
        {
            get { return Array.ConvertAll(Competitors, competitor => NameStyleType.CompetitorNameForDisplay(NameStyleType.CompetitorNameStyleStandard, competitor.ForenameSurname)); }
        }

        /// <summary>
        /// The competitors' names in the combined event's style.
        /// </summary>
        public string[] CompetitorNamesForDisplay
        {
            get { return Array.ConvertAll(Competitors, competitor => competitor.NameForDisplay); }
        }

        public GenderDateOfBirth[] CompetitorGenderDOBs
        {
            get
            {
                GenderDateOfBirth[] genderDobs = Array.ConvertAll(Competitors, competitor => new GenderDateOfBirth(competitor.Gender, competitor.DateOfBirth));
                return GetCompetitorGenderDOBs(combinedEvent, Category, genderDobs);
            }
        }

        public int[] EntrySystemIDsAllCompetitors
        {
            get
            {
                List<int> ids = new List<int>();
                foreach (Competitor competitor in Competitors)
                {
                    // Competitors without an entry system ID are skipped, so the array can be
                    // shorter than Competitors.
                    if (competitor.EntrySystemId != null)
                        ids.Add(competitor.EntrySystemId.Value);
                }
                return ids.ToArray();
            }
        }

        public SocialMediaField[] SocialMediaAllCompetitors
        {
            get
            {
                List<SocialMediaField> fields = new List<SocialMediaField>();
                foreach (Competitor competitor in Competitors)
                    fields.AddRange(competitor.SocialMedia);
                return fields.ToArray();
            }
        }

        #endregion

        #region Field accessors

        public CombinedEvent CombinedEvent
        {
            get { return combinedEvent; }
        }

        public string EntryName
        {
            get { return entryName.Value; }
            set { entryName.Value = value; }
        }

        /// <summary>
        /// The typed entry name, or the name generated from the competitors' names when the name
        /// style generates it.
        /// </summary>
        public string NameForDisplay
        {
            get
            {
                NameStyleType nameStyleType = combinedEvent.NameStyleType;

                // A generated name is used only when the style does not use typed names for this
                // number of competitors. A null generated name falls back to the typed one.
                if (!nameStyleType.UseEntryNames(Competitors.Length))
                {
                    string generated = nameStyleType.EntryNameForDisplay(CompetitorForenameSurnames);
                    if (generated != null)
                        return generated;
                }

                return EntryName;
            }
        }

        public string Category
        {
            get { return category.Value; }
            set { category.Value = value; }
        }

        public string Club
        {
            get { return club.Value; }
            set { club.Value = value; }
        }

        public string Country
        {
            get { return country.Value; }
            set { country.Value = value; }
        }

        public int? Handicap
        {
            get { return handicap.Value; }
            set { handicap.Value = value; }
        }

        public int? EnvelopeNumber
        {
            get { return envelopeNumber.Value; }
            set { envelopeNumber.Value = value; }
        }

        /// <summary>
        /// The registration notes are kept as the manual value of that name.
        /// </summary>
        public string RegistrationNotes
        {
            get
            {
                // The cast gives null when there is no such manual value or it is not a string
                // value.
                ManualValueString notes = GetManualValue(ManualValuePrototype.FixedNameRegistrationNotes) as ManualValueString;
                return notes == null ? null : notes.Value;
            }
        }

        /// <summary>
        /// One bit per eligibility field, bit 0 for field number 1.
        /// </summary>
        public int EligibilityRaw
        {
            get { return eligibility.Value; }
            set { eligibility.Value = value; }
        }

        public bool GetEligibility(EligibilityField field)
        {
            return (eligibility.Value & EligibilityBit(field.Number)) != 0;
        }

        public void SetEligibility(EligibilityField field, bool eligible)
        {
            if (eligible)
                eligibility.Value |= EligibilityBit(field.Number);
            else
                eligibility.Value &= ~EligibilityBit(field.Number);
        }

        /// <summary>
        /// The letter of each of the combined event's eligibility fields, or "-" where the entry is
        /// not eligible; for example "A-C".
        /// </summary>
        public string EligibilityString
        {
            get
            {
                string result = string.Empty;
                foreach (EligibilityField field in combinedEvent.Eligibility)
                    result += GetEligibility(field) ? field.Letter : EligibilityNotSet;
                return result;
            }
        }

        /// <summary>
        /// The entry's own bib, then its competitors'.
        /// </summary>
        public BibNumberAndColour BibNumberForDisplay(bool forPublic)
        {
            List<BibNumberTable[]> bibNumberTableList = new List<BibNumberTable[]>();
            // The entry's own bib goes first, so it comes before any competitor's in the combined
            // display.
            bibNumberTableList.Add(new BibNumberTable[] { this });
            if (Competitors.Length > 0)
                bibNumberTableList.Add(Competitors);
            return BibNumberForDisplayConcatenate(bibNumberTableList.ToArray(), forPublic);
        }

        #endregion

        #region Combined event classes

        /// <summary>
        /// True when the entry runs, in one of the class's events, the course or class the
        /// combined class takes from that event.
        /// </summary>
        public bool CouldBeClass(CombinedEventClass combinedEventClass)
        {
            foreach (CombinedEventClass.CombinedEventClassEventDetail eventDetail in combinedEventClass.EventDetails)
            {
                // An event detail with no course or class cannot match and is skipped.
                if (eventDetail.CourseClass == null)
                    continue;

                foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(this, eventDetail.Event))
                {
                    if (eventDetail.CourseClass.MatchesEntry(entryEvent))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The combined event's overall classes (up to this event) that the entry could be in.
        /// </summary>
        public CombinedEventClass[] PossibleClassesForResults(Event eventUpTo, bool courseBased)
        {
            List<CombinedEventClass> classes = new List<CombinedEventClass>();

            // Only classes up to the given event are offered, course- or class-based as asked.
            foreach (CombinedEventClass combinedEventClass in CombinedEventClass.GetCoursesClassesForResults(eventUpTo, courseBased).ReturnValue)
            {
                if (CouldBeClass(combinedEventClass))
                    classes.Add(combinedEventClass);
            }

            return classes.ToArray();
        }

        #endregion

        #region Sorting

        public enum SortOrder
        {
            Name,
            BibNumber,
            Category,
            Club,
            EnvelopeNumber,
            EntryNameOnly,
            LAST_NAME_FIRST_NAME,
            MembershipNumber,
            QueueTime,
            Organisers
        }

        public class EntrySorter : IComparer<Entry>
        {
            private CombinedEvent combinedEvent;
            private SortOrder[] sortOrders;

            public EntrySorter(CombinedEvent combinedEvent, params SortOrder[] sortOrders)
            {
                this.combinedEvent = combinedEvent;
                this.sortOrders = sortOrders;
            }

            /// <summary>
            /// Blanks sort after values.
            /// </summary>
            private static int CompareStrings(string x, string y)
            {
                bool xBlank = string.IsNullOrEmpty(x);
                bool yBlank = string.IsNullOrEmpty(y);

                // false sorts before true, so a blank sorts after a value and two blanks tie. For
                // example, "" against "A" gives 1.
                if (xBlank || yBlank)
                    return xBlank.CompareTo(yBlank);

                return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
            }

            private static int CompareInts(int? x, int? y)
            {
                // As with strings, a null number sorts after a value, and two nulls tie.
                if (x == null || y == null)
                    return (x == null).CompareTo(y == null);

                return x.Value.CompareTo(y.Value);
            }

            private string MembershipNumber(Entry entry)
            {
                if (combinedEvent.MembershipTypes.Length == 0 || entry.Competitors.Length == 0)
                    return null;

                // Only the first competitor's number, for the first membership type, is compared.
                return entry.Competitors[0].GetMembershipNumber(combinedEvent.MembershipTypes[0]);
            }

            /// <summary>
            /// Compares by each sort order in turn while the entries still tie. The queue order
            /// (the order the entries were read in) leaves entries tied.
            /// </summary>
            public int Compare(Entry x, Entry y)
            {
                int result = 0;

                foreach (SortOrder sortOrder in sortOrders)
                {
                    // Later sort orders only decide between entries that are still tied.
                    if (result != 0)
                        break;

                    switch (sortOrder)
                    {
                        case SortOrder.Name:
                            result = NameStyleType.Compare(null, null, x.NameForDisplay, y.NameForDisplay);
                            break;

                        case SortOrder.EntryNameOnly:
                            result = CompareStrings(x.EntryName, y.EntryName);
                            break;

                        case SortOrder.LAST_NAME_FIRST_NAME:
                            result = NameStyleType.Compare(x.ForenameSurname, y.ForenameSurname, x.NameForDisplay, y.NameForDisplay);
                            break;

                        case SortOrder.BibNumber:
                        case SortOrder.Organisers:
                            // The non-public bib form is compared. Organisers then breaks ties by
                            // display name.
                            result = BibNumberTable.CompareBibNumbers(x.BibNumberForDisplay(false), y.BibNumberForDisplay(false), false);
                            if (result == 0 && sortOrder == SortOrder.Organisers)
                                result = NameStyleType.Compare(null, null, x.NameForDisplay, y.NameForDisplay);
                            break;

                        case SortOrder.Category:
                            result = CompareStrings(x.Category, y.Category);
                            break;

                        case SortOrder.Club:
                            result = CompareStrings(x.Club, y.Club);
                            break;

                        case SortOrder.EnvelopeNumber:
                            result = CompareInts(x.EnvelopeNumber, y.EnvelopeNumber);
                            break;

                        case SortOrder.MembershipNumber:
                            result = CompareStrings(MembershipNumber(x), MembershipNumber(y));
                            break;

                        // This returns 0, so the read order survives only if the caller's sort
                        // keeps equal items in place.
                        case SortOrder.QueueTime:
                            break;

                        default:
                            // A sort order added to the enum without a case here fails at compare
                            // time.
                            throw new ApplicationException("Unknown sort order: " + sortOrder.ToString());
                    }
                }

                return result;
            }
        }

        #endregion

        #region Bib number validators

        /// <summary>
        /// Checks the entries' bib numbers across the combined event.
        /// </summary>
        public class BibNumberTypeValidatorEntry : BibNumberTypeValidatorBase
        {
            private CombinedEvent combinedEvent;

            public BibNumberTypeValidatorEntry(CombinedEvent combinedEvent)
            {
                this.combinedEvent = combinedEvent;
            }

            public override BibNumberTable[] CheckForDuplicateBibNumbers(BibNumberAndColour bibNumber)
            {
                return GetByBibNumber(combinedEvent, bibNumber.Number);
            }

            /// <summary>
            /// The builder ends in " AND ", so every caller must append exactly one condition.
            /// </summary>
            private SqlBuilder CountWhere(out Entry entryQ)
            {
                SqlBuilder sql = new SqlBuilder();
                entryQ = new Entry(combinedEvent);
                sql.AddCount(entryQ);
                sql.Append(" WHERE ");
                sql.AddWhereEquals(entryQ.combinedEventId, combinedEvent.ID);
                sql.Append(" AND ");
                return sql;
            }

            public override bool AnyNonNumericBibNumbers()
            {
                Entry entryQ;
                SqlBuilder sql = CountWhere(out entryQ);
                sql.AddWhere(entryQ.bibNumber, LikeNonNumericValue, "LIKE", false);
                return CountQuery(combinedEvent.Database, sql) > 0;
            }

            public override bool AnyDuplicateBibNumbers()
            {
                SqlBuilder sql = new SqlBuilder();
                Entry entryQ = new Entry(combinedEvent);
                // The inner query yields one row per bib shared by more than one entry; null bibs
                // are left out. The outer count is the number of such bibs. For example, bibs 5, 5
                // and 7 give one group and a count of 1.
                sql.Append("SELECT Count(*) AS Count FROM (");
                sql.Append("SELECT '' AS DummySelectField FROM " + entryQ.TableName);
                sql.Append(" WHERE ");
                sql.AddWhereEquals(entryQ.combinedEventId, combinedEvent.ID);
                sql.Append(" AND ");
                sql.AddWhere(entryQ.bibNumber, null, "<>", false);
                // Grouping by the bib column makes each group one bib value.
                sql.Append(" GROUP BY " + entryQ.bibNumber.SqlName);
                sql.Append(" HAVING Count(*) > 1");
                // The derived table needs an alias for the outer SELECT to read from it.
                sql.Append(") AS TempTableName");
                return CountQuery(combinedEvent.Database, sql) > 0;
            }

            public override bool AnyEntriesWithoutBibNumber()
            {
                Entry entryQ;
                SqlBuilder sql = CountWhere(out entryQ);
                sql.AddWhereEquals(entryQ.bibNumber, null);
                return CountQuery(combinedEvent.Database, sql) > 0;
            }
        }

        /// <summary>
        /// Checks the competitors' bib numbers across the combined event.
        /// </summary>
        public class BibNumberTypeValidatorCompetitor : BibNumberTypeValidatorBase
        {
            private CombinedEvent combinedEvent;

            public BibNumberTypeValidatorCompetitor(CombinedEvent combinedEvent)
            {
                this.combinedEvent = combinedEvent;
            }

            private Competitor[] GetCompetitorsWhere(object value, string operatorSymbol)
            {
                SqlBuilder sql = new SqlBuilder();
                Entry prototype = new Entry(combinedEvent);
                Competitor.CompetitorPrototype competitor = new Competitor.CompetitorPrototype(prototype);
                sql.AddSimpleSelect(prototype);
                sql.Append(" INNER JOIN " + competitor.Prototype.TableName + " ON " + competitor.EntryId.SqlJoinOn);
                sql.Append(" WHERE ");
                sql.AddWhereEquals(prototype.combinedEventId, combinedEvent.ID);
                sql.Append(" AND ");
                sql.AddWhere(competitor.BibNumber, value, operatorSymbol);

                List<Competitor> competitors = new List<Competitor>();
                foreach (Entry entry in GetDataSet<Entry>(combinedEvent.Database, sql, delegate { return new Entry(combinedEvent); }))
                    competitors.AddRange(entry.Competitors);
                return competitors.ToArray();
            }

            public override BibNumberTable[] CheckForDuplicateBibNumbers(BibNumberAndColour bibNumber)
            {
                // As with entries, the query selects whole entries and every competitor of each.
                // Only those whose own bib equals the number are kept.
                return Array.FindAll(GetCompetitorsWhere(bibNumber.Number, "="), competitor => competitor.BibNumberAndColour.Number == bibNumber.Number);
            }

            public override bool AnyNonNumericBibNumbers()
            {
                foreach (Entry entry in GetAllEntriesOnCombinedEvent(combinedEvent))
                    foreach (Competitor competitor in entry.Competitors)
                        if (!string.IsNullOrEmpty(competitor.BibNumberAndColour.Number) && !competitor.BibNumberAndColour.Number.IsInt32())
                            return true;
                return false;
            }

            public override bool AnyDuplicateBibNumbers()
            {
                List<string> seen = new List<string>();
                foreach (Entry entry in GetAllEntriesOnCombinedEvent(combinedEvent))
                {
                    foreach (Competitor competitor in entry.Competitors)
                    {
                        string number = competitor.BibNumberAndColour.Number;
                        if (string.IsNullOrEmpty(number))
                            continue;
                        // Blank bibs are never duplicates. A number repeated within one entry or
                        // across entries returns true at once. Comparison is exact, case included.
                        if (seen.Contains(number))
                            return true;
                        seen.Add(number);
                    }
                }
                return false;
            }

            public override bool AnyEntriesWithoutBibNumber()
            {
                foreach (Entry entry in GetAllEntriesOnCombinedEvent(combinedEvent))
                    foreach (Competitor competitor in entry.Competitors)
                        if (string.IsNullOrEmpty(competitor.BibNumberAndColour.Number))
                            return true;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Exposes a prototype's fields so queries built elsewhere can join to and filter on
        /// entries.
        /// </summary>
        internal class EntryPrototype
        {
            private Entry proto;

            public EntryPrototype(CombinedEvent combinedEvent)
            {
                proto = new Entry(combinedEvent);
            }

            public Entry Prototype
            {
                get { return proto; }
            }

            public DataField Id
            {
                get { return proto.IDField; }
            }

            public DataField CombinedEventID
            {
                get { return proto.combinedEventId; }
            }

            public DataFieldStringNullable Category
            {
                get { return proto.category; }
            }

            public DataField Club
            {
                get { return proto.club; }
            }
        }
    }
}
