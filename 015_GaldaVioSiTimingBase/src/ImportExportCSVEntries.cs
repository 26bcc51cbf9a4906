/*
 * Reads entries and relay team members from CSV rows into entries, competitors, entry events and
 * SI-Cards, and writes entries, results, stage times, combined event results, relay results and
 * lap results back out as CSV. Nested ColumnsBase subclasses build each layout, and every new
 * Column(columns) takes the next column number, so the order of construction in those constructors
 * is the file format. Import handles one row at a time: it parses the fields, works out how many
 * competitors the entry has from whichever multi-valued field supplies a count, checks that the
 * counts agree, and then writes the row in its own database transaction, whose fail delegate
 * records the exception against that row. Multi-valued fields use '~' between competitors and '&'
 * between cards or membership types, the same separators the export helpers write. All problems go
 * to a ProcessingResultWithCount, which also counts the added, updated and error rows.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.DisqReasonConfig;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.SiTimingBase.SocialMedia;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public static partial class ImportExportCSVEntries
    {
        /// <summary>
        /// Entry CSV layouts. New puts a number-of-competitors column after the bib number and the
        /// forename and surname columns straight after membership numbers. Old has no
        /// number-of-competitors column and puts forenames and surnames after Gender/DOB.
        /// OldNoForenameSurname keeps the Old positions but leaves those two columns as
        /// placeholders, so names come only from the free-format Name column.
        /// </summary>
        public enum ColumnOrder
        {
            New,
            Old,
            OldNoForenameSurname
        }

        /// <summary>
        /// Returns the layouts an import may offer for this event. New and Old are always included.
        /// OldNoForenameSurname is included only when the combined event uses competitor names and
        /// every entry has exactly one competitor (minimum and maximum both 1), because that layout
        /// yields a single name split from the Name column.
        /// </summary>
        public static ColumnOrder[] ColumnOrdersApplicable(Event eventObj)
        {
            List<ColumnOrder> ret = new List<ColumnOrder>();
            // Enum.GetValues returns the values in declaration order, so the result is ordered
            // New, Old, then the conditional OldNoForenameSurname.
            foreach (ColumnOrder columnOrder in Enum.GetValues(typeof(ColumnOrder)))
            {
                switch (columnOrder)
                {
                    case ColumnOrder.New:
                    case ColumnOrder.Old:
                        ret.Add(columnOrder);
                        break;

                    case ColumnOrder.OldNoForenameSurname:
                        if (eventObj.CombinedEvent.NameStyleType.UseCompetitorNames &&
                            eventObj.CombinedEvent.MinNumberCompetitors == 1 &&
                            eventObj.CombinedEvent.MaxNumberCompetitors == 1)
                        {
                            ret.Add(columnOrder);
                        }
                        break;
                }
            }
            return ret.ToArray();
        }

        #region Entries

        /// <summary>
        /// Leading columns shared by the entry and results layouts. Subclass constructors run after
        /// this one, so their columns always follow these. Properties with protected setters stay
        /// null unless a subclass creates them, which is why the fill helpers test them against
        /// null before writing.
        /// </summary>
        private abstract class CSVColumnsBase : ColumnsBase
        {
            /// <summary>
            /// Kept for ColumnTitle, which names custom field columns after the event's custom
            /// fields, and for CreateCustomFields, which sizes those columns from the same list.
            /// </summary>
            private CombinedEvent combinedEvent;

            public CSVColumnsBase(CombinedEvent combinedEvent, ColumnOrder columnOrder)
                : base(false)
            {
                this.combinedEvent = combinedEvent;
                BibNumber = new Column(columns);
                // Only the New layout has a number-of-competitors column. In Old layouts it stays
                // null, and the import derives the count from the other multi-valued fields
                // instead.
                switch (columnOrder)
                {
                    case ColumnOrder.New:
                        NumberCompetitors = new Column(columns);
                        break;
                }
                CardNumbers = new Column(columns);
                MembershipNumbers = new Column(columns);
                // In New, forenames and surnames sit here, before Name. Old layouts add them (or
                // placeholders for them) later in EntryColumns, so Name follows six columns in New
                // (bib, number of competitors, cards, membership numbers, forenames, surnames) but
                // only three in Old.
                switch (columnOrder)
                {
                    case ColumnOrder.New:
                        Forenames = new Column(columns);
                        Surnames = new Column(columns);
                        break;
                }
                Name = new Column(columns);
                Category = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                CourseClass = new Column(columns);
            }

            /// <summary>
            /// Custom field columns take the name of the event's custom field at the same repeat
            /// position, and Name gets a fixed free-format title. Every other column, including
            /// padded custom field columns beyond the event's fields, uses the base title.
            /// </summary>
            protected override string ColumnTitle(Column col)
            {
                if (CustomField.ContainsColumnNo(col.Number))
                {
                    int ptr = CustomField.GetRepeatPtrFromColumnNumber(col.Number);
                    // A position beyond the event's fields comes from CreateCustomFields padding
                    // up to a minimum. For example, an event with 3 custom fields and 12 reserved
                    // columns gives positions 3 to 11 the base title.
                    if (ptr >= combinedEvent.CustomFields.Length)
                    {
                        return base.ColumnTitle(col);
                    }
                    return combinedEvent.CustomFields[ptr].CustomFieldName;
                }
                else if (col.Number == Name.Number)
                {
                    return "Name (Free Format)";
                }
                else
                {
                    return base.ColumnTitle(col);
                }
            }

            /// <summary>
            /// Sets how many custom field columns to reserve: none when custom fields are excluded,
            /// otherwise the event's field count but at least minNumber. For example, 2 event
            /// fields with minNumber 12 give 12 columns, and 15 fields give 15. Each subclass here
            /// calls this, because ColumnTitle and FillBaseColumnsEntry use CustomField without
            /// checking for null.
            /// </summary>
            protected void CreateCustomFields(bool includeCustomFields, int minNumber)
            {
                int number;
                if (!includeCustomFields)
                {
                    number = 0;
                }
                else if (combinedEvent.CustomFields.Length < minNumber)
                {
                    number = minNumber;
                }
                else
                {
                    number = combinedEvent.CustomFields.Length;
                }
                CustomField = new RepeatingColumn(columns, number);
            }

            public Column BibNumber { get; private set; }
            public Column NumberCompetitors { get; private set; }
            public Column CardNumbers { get; private set; }
            public Column MembershipNumbers { get; private set; }
            public Column Name { get; private set; }
            public Column Category { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column CourseClass { get; private set; }
            /// <summary>
            /// From here on the setters are protected. A column in this group exists only in
            /// layouts whose subclass creates it and is otherwise null.
            /// </summary>
            public Column NonCompetitive { get; protected set; }
            public Column Handicap { get; protected set; }
            public Column EntrySystemIDs { get; protected set; }
            public Column Eligibility { get; protected set; }
            public Column GenderDOB { get; protected set; }
            public Column Forenames { get; protected set; }
            public Column Surnames { get; protected set; }
            public Column SocialMedia { get; protected set; }
            public RepeatingColumn CustomField { get; private set; }
        }

        /// <summary>
        /// Layout used to import and export entries. After the base columns it adds the entry event
        /// and extra entry columns, one placeholder before Handicap, the Old-layout name columns or
        /// their placeholders, four more placeholders and one column per event custom field.
        /// Because OldNoForenameSurname puts two placeholders exactly where Old puts the name
        /// columns, custom fields start after 26 columns in both Old layouts and after 27 in New.
        /// </summary>
        private class EntryColumns : CSVColumnsBase
        {
            public EntryColumns(CombinedEvent combinedEvent, ColumnOrder columnOrder)
                : base(combinedEvent, columnOrder)
            {
                StartTime = new Column(columns);
                StartTimePreference = new Column(columns);
                EnvelopeNumber = new Column(columns);
                NonCompetitive = new Column(columns);
                Seeded = new Column(columns);
                // A placeholder keeps Handicap and every later column at the same position while
                // reserving a column that nothing reads or writes.
                new NotUsedColumn(columns);
                Handicap = new Column(columns);
                RegistrationNotes = new Column(columns);
                EntrySystemIDs = new Column(columns);
                Eligibility = new Column(columns);
                SocialMedia = new Column(columns);
                GenderDOB = new Column(columns);
                // New already created Forenames and Surnames in the base constructor, so it needs
                // no case here.
                switch (columnOrder)
                {
                    case ColumnOrder.Old:
                        Forenames = new Column(columns);
                        Surnames = new Column(columns);
                        break;

                    case ColumnOrder.OldNoForenameSurname:
                        new NotUsedColumn(columns);
                        new NotUsedColumn(columns);
                        break;
                }
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                // With a minimum of 0 there is exactly one column per event custom field, so the
                // import can index CustomField.Columns[i] for every field i of the event.
                CreateCustomFields(true, 0);
            }

            public Column StartTime { get; private set; }
            public Column StartTimePreference { get; private set; }
            public Column EnvelopeNumber { get; private set; }
            public Column Seeded { get; private set; }
            public Column RegistrationNotes { get; private set; }

            /// <summary>
            /// The bib number and name column numbers, handed to CSV.Read as the key columns for
            /// error reporting.
            /// </summary>
            public int[] KeyColumnsForErrors
            {
                get
                {
                    return new int[] { BibNumber.Number, Name.Number };
                }
            }
        }

        /// <summary>
        /// Layout for relay team import. It has fixed team columns and three placeholders, followed
        /// by a block of columns for each team member, one per MemberColumnType, repeated
        /// maxMembers times. GetMemberColumn maps a zero-based member index and a column type to
        /// the actual column, so GetMemberColumn(1, Surname) is the surname column of the second
        /// member's block.
        /// </summary>
        private class RelayEntryColumns : ColumnsBase
        {
            /// <summary>
            /// The enum order is the column order within each member block, and its length sets the
            /// block width, so adding a value widens every member block and shifts all later
            /// blocks.
            /// </summary>
            public enum MemberColumnType
            {
                MembershipNumbers,
                Forename,
                Surname,
                Category,
                SiCard
            }

            private RepeatingColumnPattern members;

            /// <summary>
            /// maxMembers is the largest member count of any relay class in the event, so classes
            /// with fewer members leave their trailing blocks empty. ImportRelayTeams reports any
            /// values it finds there.
            /// </summary>
            public RelayEntryColumns(int maxMembers) : base(false)
            {
                RelayClass = new Column(columns);
                TeamNumber = new Column(columns);
                NonCompetitive = new Column(columns);
                TeamName = new Column(columns);
                Category = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                EntrySystemId = new Column(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                members = new RepeatingColumnPattern(columns, maxMembers, Enum.GetValues(typeof(MemberColumnType)).Length);
            }

            public Column RelayClass { get; private set; }
            public Column TeamNumber { get; private set; }
            public Column NonCompetitive { get; private set; }
            public Column TeamName { get; private set; }
            public Column Category { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column EntrySystemId { get; private set; }

            /// <summary>
            /// True when columnNo falls inside any member block.
            /// </summary>
            public bool IsMemberColumn(int columnNo)
            {
                return members.ContainsColumnNo(columnNo);
            }

            public Column GetMemberColumn(int memberPtr, MemberColumnType memberColumnType)
            {
                return members.GetColumn(memberPtr, (int)memberColumnType);
            }
        }

        /// <summary>
        /// Holds what ImportSiCards found: the accepted card numbers for each competitor, the
        /// number of '~'-separated groups in the raw field, and whether several groups were merged
        /// into one list because the event's card allocation allows one card per entry.
        /// </summary>
        private class ImportSiCardsResults
        {
            public ImportSiCardsResults(int[][] cardNumbersPerCompetitor, int numberCompetitors, bool fixedSeparatorProblem)
            {
                this.cardNumbersPerCompetitor = cardNumbersPerCompetitor;
                this.numberCompetitors = numberCompetitors;
                this.fixedSeparatorProblem = fixedSeparatorProblem;
            }

            public int[][] CardNumbersPerCompetitor
            {
                get
                {
                    return cardNumbersPerCompetitor;
                }
            }

            /// <summary>
            /// The number of groups as written in the field, not the length of
            /// CardNumbersPerCompetitor, which drops to 1 after merging. For example, "123~456"
            /// that gets merged gives NumberCompetitors 2 but a single card list {123, 456}.
            /// </summary>
            public int NumberCompetitors
            {
                get
                {
                    return numberCompetitors;
                }
            }

            public bool FixedSeparatorProblem
            {
                get
                {
                    return fixedSeparatorProblem;
                }
            }

            private int[][] cardNumbersPerCompetitor;
            private int numberCompetitors;
            private bool fixedSeparatorProblem;
        }

        /// <summary>
        /// Imports entries for one entry event from a CSV or Excel file in the chosen layout. The
        /// EntryColumns built here tells CSV.Read how many columns to expect, and
        /// ImportEntriesInternal does the rest.
        /// </summary>
        public static ProcessingResultWithCount ImportEntries(Application application, EntryEventKey entryEventKey, ColumnOrder columnOrder, EntriesImportModeExtended modeExtended, CSV.CsvOrExcelDetails fileDetails)
        {
            EntryColumns entryColumns = new EntryColumns(entryEventKey.Event.CombinedEvent, columnOrder);
            // The key columns identify each row in any errors CSV.Read reports.
            CSV objEntries = CSV.Read(fileDetails, entryColumns.NumberColumns, true, entryColumns.KeyColumnsForErrors);

            return ImportEntriesInternal(application, entryEventKey, entryColumns, objEntries, modeExtended);
        }

        /// <summary>
        /// Imports entries from a stream, using a comma separator and double-quote quoting. They
        /// always go into entry event 1 of the event, in AddMissingOnly mode.
        /// </summary>
        public static ProcessingResultWithCount ImportEntriesSiEntries(Application application, Event eventObj, ColumnOrder columnOrder, Stream stream)
        {
            EntryColumns entryColumns = new EntryColumns(eventObj.CombinedEvent, columnOrder);
            CSV objEntries = CSV.Read(
                stream,
                entryColumns.NumberColumns,
                true,
                new CSV.FileDetails(",", "\""),
                entryColumns.KeyColumnsForErrors);

            return ImportEntriesInternal(application, new EntryEventKey(eventObj, 1), entryColumns, objEntries, new EntriesImportModeExtended(EntriesImportMode.AddMissingOnly, true));
        }

        /// <summary>
        /// For each non-empty row it works in three stages. First it parses and validates every
        /// field while settling the number of competitors. Then it asks FindEntryForUpdate for the
        /// existing entry master and entry event. Finally it writes everything in one transaction
        /// for that row. A fatal problem sets canImport to false, and the row is counted as an
        /// error before anything reaches the database. Other problems, such as truncation, an
        /// unknown class or a bad start time, are recorded against the row but it still imports.
        /// </summary>
        private static ProcessingResultWithCount ImportEntriesInternal(Application application, EntryEventKey entryEventKey, EntryColumns entryColumns, CSV objEntries, EntriesImportModeExtended modeExtended)
        {
            ProcessingResultWithCount result = new ProcessingResultWithCount(
                application,
                "Import of Entries for " + entryEventKey.Title,
                ProcessingResultWithCount.CountType.Added,
                ProcessingResultWithCount.CountType.Updated,
                ProcessingResultWithCount.CountType.Error);

            bool canDo = true;
            // In DeleteExistingThenAddAll mode every entry of the event is deleted first. If that
            // fails, nothing is imported and the result holds only the delete errors.
            if (modeExtended.Mode == EntriesImportMode.DeleteExistingThenAddAll)
            {
                canDo = EntriesImportHelper.DeleteAll(entryEventKey.Event, result);
            }
            if (canDo)
            {
                // IDs of the entry masters already matched by earlier rows of this file. IDs are
                // added inside the transaction delegate, and a later row that resolves to one of
                // them is rejected.
                List<Guid> importedEntryMasters = new List<Guid>();
                // Card numbers accepted so far in this file, shared with ImportSiCards so each
                // card number can be used by only one row. Cards are added at parse time, before
                // the row's other checks finish.
                List<int> importedSiCards = new List<int>();
                foreach (CSV.Row row in objEntries.Rows)
                {
                    // Created inside the loop, so each delegate captures its own row. It records
                    // the transaction exception against that row and counts the row as an error.
                    Database.TransactionFailDelegate reportImportTransactionErrors = delegate (Exception e)
                    {
                        result.AddError(e, row);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                    };
                    // Blank lines are skipped without adding to any count.
                    if (!CSV.IsLineEmpty(row))
                    {
                        bool canImport = true;

                        // 0 means the count is not yet known. The first source that supplies a
                        // count sets it, in this order: the number-of-competitors column,
                        // competitor bibs, names, entry system IDs, membership numbers, social
                        // media, SI-Cards, then gender/DOB. Any later source with a different
                        // count clears allCountsConsistent. For example, names "A~B" give 2, then
                        // cards "1~2~3" give 3, so the row is rejected.
                        int numCompsRequired = 0;

                        bool allCountsConsistent = true;

                        if (entryColumns.NumberCompetitors != null && !string.IsNullOrEmpty(row.Contents[entryColumns.NumberCompetitors.Number]))
                        {
                            // A non-numeric value is reported but does not stop the row. TryParse
                            // leaves numCompsRequired at 0, so the count is then derived from the
                            // other fields.
                            if (!Int32.TryParse(row.Contents[entryColumns.NumberCompetitors.Number], out numCompsRequired))
                            {
                                result.AddError("Non-numeric Number of Competitors: " + row.Contents[entryColumns.NumberCompetitors.Number], row);
                            }
                        }

                        // All three default to no bib, so an empty bib column clears any existing
                        // bibs when the row is written.
                        BibNumberAndColour entryMasterBibNumber = BibNumberAndColour.NoBib;
                        BibNumberAndColour entryEventBibNumber = BibNumberAndColour.NoBib;
                        BibNumberAndColour[] competitorBibNumbers = new BibNumberAndColour[0];
                        // The field has the form entry[:entryEvent][|comp~comp], where each part
                        // may end in "#colour". For example, "12:3|12a~12b" gives entry bib 12,
                        // entry event bib 3 and competitor bibs 12a and 12b, and if no count is
                        // known yet it sets the count to 2.
                        if (!string.IsNullOrEmpty(row.Contents[entryColumns.BibNumber.Number]))
                        {
                            string bibNumber = row.Contents[entryColumns.BibNumber.Number];
                            if (bibNumber.Contains("|")) // both competitor and entry event
                            {
                                // competitor bib numbers
                                string[] compBibNumbers = SplitImportField(bibNumber.Substring(bibNumber.IndexOf("|") + 1), "~");
                                competitorBibNumbers = new BibNumberAndColour[compBibNumbers.Length];
                                for (int i = 0; i < competitorBibNumbers.Length; i++)
                                {
                                    competitorBibNumbers[i] = BibNumberSplitColourAndValidate(result, row, entryEventKey.Event.CombinedEvent.BibNumberTypeCompetitor, compBibNumbers[i]);
                                }
                                // The part before '|' is then split again into the entry bib and
                                // the entry event bib.
                                bibNumber = bibNumber.Substring(0, bibNumber.IndexOf("|"));
                                // check consistency
                                if (competitorBibNumbers.Length > 0 && numCompsRequired != competitorBibNumbers.Length)
                                {
                                    if (numCompsRequired == 0)
                                    {
                                        // prefer to derive number of competitors from competitor bib numbers
                                        numCompsRequired = competitorBibNumbers.Length;
                                    }
                                    else
                                    {
                                        allCountsConsistent = false;
                                    }
                                }
                            }
                            // ':' is tested before '_', so a value containing both splits at ':'
                            // and keeps any '_' in the entry bib. For example, "A_1:5" gives entry
                            // event bib 5 and entry bib "A_1".
                            if (bibNumber.Contains(":"))
                            {
                                // separate bib number for entry event in (Class Based) Combined Event (only makes sense for Entry Masters)
                                entryEventBibNumber = BibNumberSplitColourAndValidate(result, row, entryEventKey.Event.BibNumberTypeEntryEvent, bibNumber.Substring(bibNumber.IndexOf(":") + 1));
                                bibNumber = bibNumber.Substring(0, bibNumber.IndexOf(":"));
                            }
                            else if (bibNumber.Contains("_"))
                            {
                                // separate bib number for entry event in (Class Based) Combined Event (legacy format for same event)
                                entryEventBibNumber = BibNumberSplitColourAndValidate(result, row, entryEventKey.Event.BibNumberTypeEntryEvent, bibNumber.Substring(bibNumber.IndexOf("_") + 1));
                                bibNumber = bibNumber.Substring(0, bibNumber.IndexOf("_"));
                            }
                            // Whatever remains is the entry master bib. Bib validation only
                            // records errors and never sets canImport, so bib problems never stop
                            // a row.
                            entryMasterBibNumber = BibNumberSplitColourAndValidate(result, row, entryEventKey.Event.CombinedEvent.BibNumberTypeEntry, bibNumber);
                        }

                        string entryName = row.Contents[entryColumns.Name.Number];
                        // A name that combines competitors with '|' or '~' is fatal, because
                        // competitor names must come from the separate forename and surname
                        // columns.
                        if (entryName.Contains("|") || entryName.Contains("~"))
                        {
                            result.AddError("Competitor names must be specified in individual columns now.", row);
                            canImport = false;
                        }
                        // A name over 50 characters is reported and cut to 50, not rejected.
                        if (entryName.Length > 50)
                        {
                            result.AddError("Name is too long and has been truncated: " + entryName, row);
                            entryName = entryName.Substring(0, 50);
                        }
                        ForenameSurname[] compNames;
                        // Without forename and surname columns (the OldNoForenameSurname layout),
                        // the free-format name is split into exactly one forename and surname.
                        if (entryColumns.Forenames == null || entryColumns.Surnames == null)
                        {
                            compNames = new ForenameSurname[] { NameStyleType.StandardSplitLegacy(entryName) };
                        }
                        else
                        {
                            // ImportForenameSurnames returns an empty array when both columns are
                            // empty or their '~' counts differ, and an empty array adds nothing to
                            // the count check below.
                            compNames = ImportForenameSurnames(result, row, row.Contents[entryColumns.Forenames.Number], row.Contents[entryColumns.Surnames.Number]);
                        }
                        if (compNames.Length > 0 && numCompsRequired != compNames.Length)
                        {
                            if (numCompsRequired == 0)
                            {
                                // prefer to derive number of competitors from comp names
                                numCompsRequired = compNames.Length;
                            }
                            else
                            {
                                allCountsConsistent = false;
                            }
                        }

                        // One ID per competitor, separated by '~'. An empty slot stays null, so
                        // "101~~103" gives 101, null, 103. A non-numeric slot is fatal.
                        int?[] entrySystemIds = new int?[0];
                        if (!string.IsNullOrEmpty(row.Contents[entryColumns.EntrySystemIDs.Number]))
                        {
                            string[] entrySystemIdsString = SplitImportField(row.Contents[entryColumns.EntrySystemIDs.Number], "~");
                            entrySystemIds = new int?[entrySystemIdsString.Length];
                            for (int i = 0; i < entrySystemIdsString.Length; i++)
                            {
                                if (string.IsNullOrEmpty(entrySystemIdsString[i]))
                                {
                                    entrySystemIds[i] = null;
                                }
                                else
                                {
                                    int parseId;
                                    if (Int32.TryParse(entrySystemIdsString[i], out parseId))
                                    {
                                        entrySystemIds[i] = parseId;
                                    }
                                    else
                                    {
                                        result.AddError("Non-numeric Entry System ID!", row);
                                        canImport = false;
                                    }
                                }
                            }
                        }
                        if (entrySystemIds.Length > 0 && numCompsRequired != entrySystemIds.Length)
                        {
                            if (numCompsRequired == 0)
                            {
                                // prefer to derive number of competitors from entry system IDs
                                numCompsRequired = entrySystemIds.Length;
                            }
                            else
                            {
                                allCountsConsistent = false;
                            }
                        }

                        // An empty field gives an empty dictionary. Otherwise there is one array
                        // per event membership type, each with one slot per competitor, so every
                        // type gives the same length to this count check.
                        Dictionary<MembershipTypeConfig.MembershipTypeConfig, string[]> memberIds = ImportMembershipNumbers(result, row, entryEventKey.Event, row.Contents[entryColumns.MembershipNumbers.Number], ref canImport);
                        foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in memberIds.Keys)
                        {
                            if (numCompsRequired != memberIds[membershipType].Length)
                            {
                                if (numCompsRequired == 0)
                                {
                                    // prefer to derive number of competitors from membership numbers
                                    numCompsRequired = memberIds[membershipType].Length;
                                }
                                else
                                {
                                    allCountsConsistent = false;
                                }
                            }
                        }

                        SocialMediaField[][] socialMediaFields = new SocialMediaField[0][];
                        // Each competitor's block is split into key=value pairs, and pairs with an
                        // empty key or value are dropped. If parsing throws, the error is reported
                        // but the row is not blocked.
                        try
                        {
                            string[] socialMediaPerComp = SplitImportField(row.Contents[entryColumns.SocialMedia.Number], "~");
                            socialMediaFields = new SocialMediaField[socialMediaPerComp.Length][];
                            for (int iSM = 0; iSM < socialMediaPerComp.Length; iSM++)
                            {
                                KeyValuePair<string, string>[] pairs = ConnectionString.Split(socialMediaPerComp[iSM]);
                                List<SocialMediaField> fields = new List<SocialMediaField>();
                                foreach (KeyValuePair<string, string> kvp in pairs)
                                {
                                    if (!string.IsNullOrEmpty(kvp.Key) && !string.IsNullOrEmpty(kvp.Value))
                                    {
                                        SocialMediaField field = new SocialMediaField();
                                        // remove all hyphens - keys stored without them (Facebook-profile etc)
                                        field.Type = kvp.Key.Replace("-", string.Empty);
                                        field.AccountId = kvp.Value;
                                        fields.Add(field);
                                    }
                                }
                                socialMediaFields[iSM] = fields.ToArray();
                            }
                        }
                        catch (Exception e)
                        {
                            result.AddError(new ApplicationException("Bad social media: " + e.Message, e), row);
                        }
                        if (socialMediaFields.Length > 0 && socialMediaFields.Length != numCompsRequired)
                        {
                            if (numCompsRequired == 0)
                            {
                                // prefer to derive number of competitors from social media
                                numCompsRequired = socialMediaFields.Length;
                            }
                            else
                            {
                                allCountsConsistent = false;
                            }
                        }

                        // The card group count takes part in the check only when cards belong to
                        // specific competitors or when groups were merged. For example, merged
                        // "123~456" still gives 2 competitors, while plain per-entry cards say
                        // nothing about the count.
                        ImportSiCardsResults importSiCardsResults = ImportSiCards(result, row, entryEventKey.Event, importedSiCards, row.Contents[entryColumns.CardNumbers.Number], ref canImport);
                        if (importSiCardsResults.NumberCompetitors > 0 &&
                            (entryEventKey.Event.CombinedEvent.CardAllocation.SpecificCompetitor || importSiCardsResults.FixedSeparatorProblem) &&
                            numCompsRequired != importSiCardsResults.NumberCompetitors)
                        {
                            if (numCompsRequired == 0)
                            {
                                // prefer to derive number of competitors from si cards
                                numCompsRequired = importSiCardsResults.NumberCompetitors;
                            }
                            else
                            {
                                allCountsConsistent = false;
                            }
                        }

                        GenderDateOfBirth[] compGenderDobs = new GenderDateOfBirth[0];
                        // Gender/DOB is parsed only when the event uses it. Each '~' slot is
                        // either a gender letter followed by a date, such as the letter plus
                        // "2001-05-04" that FillBaseColumnsEntry writes, or a date alone.
                        if (entryEventKey.Event.CombinedEvent.UseGenderDOB && !string.IsNullOrEmpty(row.Contents[entryColumns.GenderDOB.Number]))
                        {
                            string[] compGenderDobsString = SplitImportField(row.Contents[entryColumns.GenderDOB.Number], "~");
                            compGenderDobs = new GenderDateOfBirth[compGenderDobsString.Length];
                            for (int i = 0; i < compGenderDobs.Length; i++)
                            {
                                Gender? gender = null;
                                Constants.Date? dateOfBirth = null;

                                if (!string.IsNullOrEmpty(compGenderDobsString[i]))
                                {
                                    // The slot is non-empty here, so taking its first character is
                                    // always possible. If that character is not a gender, the
                                    // whole slot is read as the date.
                                    gender = ImportExportCSVMiscellaneous.GenderFromString(compGenderDobsString[i].Substring(0, 1));
                                    string dateOfBirthString;
                                    if (gender != null)
                                    {
                                        dateOfBirthString = compGenderDobsString[i].Substring(1);
                                    }
                                    else
                                    {
                                        dateOfBirthString = compGenderDobsString[i];
                                    }
                                    if (!string.IsNullOrEmpty(dateOfBirthString))
                                    {
                                        Constants.Date dateOfBirthTyped = default(Constants.Date);
                                        if (Constants.Date.TryParse(dateOfBirthString, out dateOfBirthTyped))
                                        {
                                            dateOfBirth = dateOfBirthTyped;
                                        }
                                        else
                                        {
                                            // A bad date is reported, but the gender is still kept
                                            // and the row still imports.
                                            result.AddError(new ApplicationException("Bad format date of birth: " + dateOfBirthString), row);
                                        }
                                    }
                                }
                                compGenderDobs[i] = new GenderDateOfBirth(gender, dateOfBirth);
                            }
                            // This check sits inside the Gender/DOB block, so it applies only when
                            // the event uses gender and date of birth and the column was
                            // non-empty.
                            if (compGenderDobs.Length > 0 && numCompsRequired != compGenderDobs.Length)
                            {
                                if (numCompsRequired == 0)
                                {
                                    // prefer to derive number of competitors from Gender / DOBs
                                    numCompsRequired = compGenderDobs.Length;
                                }
                                else
                                {
                                    allCountsConsistent = false;
                                }
                            }
                        }
                        // Any disagreement between the sources' counts is fatal for the row.
                        if (!allCountsConsistent)
                        {
                            result.AddError("Inconsistent number of SI-Cards, Membership Numbers, Competitor Names, Bib Numbers, Entry System IDs, Social Media blocks or Gender/Date of Births.", row);
                            canImport = false;
                        }
                        // always at least one competitor per entry
                        if (numCompsRequired == 0 && entryEventKey.Event.CombinedEvent.MaxNumberCompetitors > 0)
                        {
                            // This applies only when the event allows at least one competitor, so
                            // an event whose maximum is 0 keeps a count of 0.
                            numCompsRequired = 1;
                        }
                        // For example, with a minimum of 2 and a maximum of 3, a row with a single
                        // name gives a count of 1 and is rejected with "Not allowed 1
                        // competitors.".
                        if (numCompsRequired < entryEventKey.Event.CombinedEvent.MinNumberCompetitors ||
                            numCompsRequired > entryEventKey.Event.CombinedEvent.MaxNumberCompetitors)
                        {
                            result.AddError("Not allowed " + numCompsRequired + " competitors.", row);
                            canImport = false;
                        }

                        // Name checks run only when entry masters may be rewritten or the event
                        // has no entry bib number type. Otherwise they are skipped.
                        if (modeExtended.ShouldUpdateEntryMasters || entryEventKey.Event.CombinedEvent.BibNumberTypeEntry == null)
                        {
                            // able to update entries -> ensure valid name
                            if (entryEventKey.Event.CombinedEvent.NameStyleType.UseEntryNames(numCompsRequired))
                            {
                                // must have a name
                                if (string.IsNullOrEmpty(row.Contents[entryColumns.Name.Number]))
                                {
                                    result.AddError("Name cannot be blank.", row);
                                    canImport = false;
                                }
                            }
                            else
                            {
                                // When entry names are not used, a supplied name must equal the
                                // display name that NameStyleType generates from the competitor
                                // names. It is not checked when either the name or the competitor
                                // names are missing.
                                if (!string.IsNullOrEmpty(row.Contents[entryColumns.Name.Number]) && compNames.Length > 0 &&
                                    entryEventKey.Event.CombinedEvent.NameStyleType.EntryNameForDisplay(compNames) != entryName)
                                {
                                    result.AddError("Name supplied does not match display name generated from competitor names.", row);
                                    canImport = false;
                                }
                            }
                            if (entryEventKey.Event.CombinedEvent.NameStyleType.UseCompetitorNames && compNames.Length == 0)
                            {
                                result.AddError("Competitor names must be specified.", row);
                                canImport = false;
                            }
                        }

                        // First exit: validation failed, so the row counts as an error before any
                        // entry lookup.
                        if (!canImport)
                        {
                            result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                            continue;
                        }

                        // Entry system IDs are passed to FindEntryForUpdate as a plain int array,
                        // or as null when there are none or any slot is empty.
                        int[] entrySystemIdsForFind = null;
                        if (entrySystemIds.Length > 0)
                        {
                            entrySystemIdsForFind = new int[entrySystemIds.Length];
                            for (int i = 0; i < entrySystemIds.Length; i++)
                            {
                                if (entrySystemIds[i] == null)
                                {
                                    // only usable when every competitor has an ID
                                    entrySystemIdsForFind = null;
                                    break;
                                }
                                entrySystemIdsForFind[i] = entrySystemIds[i].Value;
                            }
                        }

                        // FindEntryForUpdate uses the mode and the identifiers to decide whether
                        // the row matches an existing entry. A null EntryMaster means a new entry
                        // is created in the transaction, and a null EntryEvent means an insert.
                        // Its errors are recorded whether or not it allows the import.
                        EntriesImportFindEntryResult findResult = EntriesImportHelper.FindEntryForUpdate(entryEventKey, modeExtended, entrySystemIdsForFind, entryMasterBibNumber, entryName, compNames, numCompsRequired);
                        // Overwriting canImport is safe here because every earlier failure has
                        // already left through the first exit, so canImport was true before this
                        // point.
                        canImport = findResult.CanImport;
                        Entry entryMaster = findResult.EntryMaster;
                        EntryEvent entryEvent = findResult.EntryEvent;
                        foreach (string error in findResult.Errors)
                        {
                            result.AddError(error, row);
                        }

                        // A second row that resolves to an entry master already written from this
                        // file is rejected. The bib number is added to the message when the row
                        // has one.
                        if (entryMaster != null && importedEntryMasters.Contains(entryMaster.ID))
                        {
                            string error = "Entry already found in the file";
                            if (!string.IsNullOrEmpty(entryMasterBibNumber.Number))
                            {
                                error += ": " + entryMasterBibNumber.Number;
                            }
                            else
                            {
                                error += ".";
                            }
                            result.AddError(error, row);
                            canImport = false;
                        }

                        if (!canImport)
                        {
                            result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                            continue;
                        }

                        // Worked out before the transaction, which assigns entryEvent. It decides
                        // whether a successful row counts as Added or Updated.
                        bool inserting = entryEvent == null;
                        SiTimingDatabase objDb = entryEventKey.Event.Database;

                        // All database writes for the row happen in this delegate, run by
                        // RunTransaction. An exception goes to the fail delegate. Errors added
                        // with result.AddError inside it, such as an unknown class, do not abort
                        // the transaction.
                        Database.TransactionDataChangesDelegate updateData = delegate (DataTransaction transaction)
                        {
                            // A new entry master is created here so that its creation is part of
                            // the row's transaction.
                            if (entryMaster == null)
                            {
                                entryMaster = new Entry(entryEventKey.Event.CombinedEvent);
                            }
                            importedEntryMasters.Add(entryMaster.ID);

                            #region Entry Master
                            // Entry master fields and competitors are written only when the mode
                            // allows updating entry masters. Otherwise only the entry event and
                            // its cards change.
                            if (modeExtended.ShouldUpdateEntryMasters)
                            {
                                // Adjusts the master's competitor list to numCompsRequired before
                                // the loop below indexes Competitors from 0 to numCompsRequired -
                                // 1.
                                EntriesImportHelper.EnsureNumberCompetitors(transaction, entryEventKey.Event, entryMaster, numCompsRequired, entryEvent);

                                entryMaster.BibNumberAndColour = entryMasterBibNumber;

                                if (entryEventKey.Event.CombinedEvent.NameStyleType.UseEntryNames(numCompsRequired))
                                {
                                    entryMaster.EntryName = entryName;
                                }

                                // Category and club are normalised and validated. Invalid or
                                // missing values are reported and stored as empty.
                                entryMaster.Category = ImportCategory(result, row, entryEventKey.Event.CombinedEvent.CategoryType, row.Contents[entryColumns.Category.Number]);
                                entryMaster.Club = ImportClub(result, row, entryEventKey.Event.CombinedEvent.ClubType, row.Contents[entryColumns.Club.Number]);

                                // Country is cleared first, so an event without countries leaves
                                // no old value. Otherwise it is upper-cased and anything over 3
                                // characters is reported and cut.
                                entryMaster.Country = null;
                                if (entryEventKey.Event.CombinedEvent.UseCountry)
                                {
                                    string country = row.Contents[entryColumns.Country.Number].ToUpper();
                                    // just display a warning
                                    if (country.Length > 3)
                                    {
                                        result.AddError("Country is too long and has been truncated: " + country, row);
                                        country = country.Substring(0, 3);
                                    }
                                    entryMaster.Country = country;
                                }

                                // Custom field column i belongs to event custom field i. An empty
                                // cell removes the stored value, because UpdateManualValueString
                                // only adds non-empty values.
                                for (int i = 0; i < entryEventKey.Event.CombinedEvent.CustomFields.Length; i++)
                                {
                                    UpdateManualValueString(
                                        entryMaster,
                                        ManualValuePrototype.CustomFieldName(entryEventKey.Event.CombinedEvent.CustomFields[i].CustomFieldName),
                                        row.Contents[entryColumns.CustomField.Columns[i].Number]);
                                }

                                // Registration notes are stored the same way as custom fields, as
                                // a string manual value under a fixed name.
                                UpdateManualValueString(
                                    entryMaster,
                                    "RegistrationNotes",
                                    row.Contents[entryColumns.RegistrationNotes.Number]);

                                // The envelope number is kept only when the event uses allocated
                                // start times and the cell holds an integer. A non-numeric value
                                // is reported and left null.
                                entryMaster.EnvelopeNumber = null;
                                if (entryEventKey.Event.UseAllocatedStartTimes && !string.IsNullOrEmpty(row.Contents[entryColumns.EnvelopeNumber.Number]))
                                {
                                    int envelopeNumber;
                                    if (!Int32.TryParse(row.Contents[entryColumns.EnvelopeNumber.Number], out envelopeNumber))
                                    {
                                        result.AddError("Non-numeric envelope number: " + row.Contents[entryColumns.EnvelopeNumber.Number], row);
                                    }
                                    else
                                    {
                                        entryMaster.EnvelopeNumber = envelopeNumber;
                                    }
                                }

                                // ImportEligibility sets every known flag even when it returns
                                // false, so unknown letters are reported while the recognised
                                // flags still stick.
                                if (!ImportEligibility(entryMaster, entryEventKey.Event.CombinedEvent.Eligibility, row.Contents[entryColumns.Eligibility.Number]))
                                {
                                    result.AddError("Unknown eligibility: " + row.Contents[entryColumns.Eligibility.Number], row);
                                }

                                // Handicap is cleared unless the event has a handicap type
                                // configured and the cell holds an integer. A non-numeric value is
                                // reported and left null.
                                entryMaster.Handicap = null;
                                if (entryEventKey.Event.CombinedEvent.AnyGotHandicapTypeConfig)
                                {
                                    string handicap = row.Contents[entryColumns.Handicap.Number];
                                    if (!string.IsNullOrEmpty(handicap))
                                    {
                                        int handicapNum;
                                        if (!Int32.TryParse(handicap, out handicapNum))
                                        {
                                            result.AddError("Non-numeric handicap: " + handicap, row);
                                        }
                                        else
                                        {
                                            entryMaster.Handicap = handicapNum;
                                        }
                                    }
                                }

                                entryMaster.Save(transaction);
                                // One-based loop over the competitor count, with arrays indexed
                                // numComps - 1. A per-competitor array shorter than the count
                                // clears the missing competitor's value instead of keeping the old
                                // one. For example, 2 competitors with one bib give the second
                                // competitor no bib.
                                for (int numComps = 1; numComps <= numCompsRequired; numComps++)
                                {
                                    Competitor comp = entryMaster.Competitors[numComps - 1];

                                    if (competitorBibNumbers.Length < numComps)
                                    {
                                        comp.BibNumberAndColour = BibNumberAndColour.NoBib;
                                    }
                                    else
                                    {
                                        comp.BibNumberAndColour = competitorBibNumbers[numComps - 1];
                                    }
                                    // Competitor names are stored only when the event uses
                                    // competitor names; otherwise they are set to null.
                                    if (!entryEventKey.Event.CombinedEvent.NameStyleType.UseCompetitorNames || compNames.Length < numComps)
                                    {
                                        comp.ForenameSurname = null;
                                    }
                                    else
                                    {
                                        comp.ForenameSurname = compNames[numComps - 1];
                                    }
                                    if (!entryEventKey.Event.CombinedEvent.UseGenderDOB || compGenderDobs.Length < numComps)
                                    {
                                        comp.Gender = null;
                                        comp.DateOfBirth = null;
                                    }
                                    else
                                    {
                                        comp.Gender = compGenderDobs[numComps - 1].Gender;
                                        comp.DateOfBirth = compGenderDobs[numComps - 1].DateOfBirth;
                                    }
                                    foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in entryEventKey.Event.CombinedEvent.MembershipTypes)
                                    {
                                        // An empty dictionary means the membership column was
                                        // blank, so every type is cleared for every competitor.
                                        if (memberIds.Count == 0 || memberIds[membershipType].Length < numComps)
                                        {
                                            comp.SetMembershipNumber(membershipType, null);
                                        }
                                        else
                                        {
                                            comp.SetMembershipNumber(membershipType, memberIds[membershipType][numComps - 1]);
                                        }
                                    }
                                    if (entrySystemIds.Length < numComps)
                                    {
                                        comp.EntrySystemId = null;
                                    }
                                    else
                                    {
                                        comp.EntrySystemId = entrySystemIds[numComps - 1];
                                    }
                                    if (socialMediaFields.Length < numComps)
                                    {
                                        comp.SocialMedia = null;
                                    }
                                    else
                                    {
                                        comp.SocialMedia = socialMediaFields[numComps - 1];
                                    }
                                    comp.Save(transaction);
                                }
                            }
                            #endregion Entry Master

                            #region Entry Event
                            if (entryEvent == null)
                            {
                                // A new entry event links the entry master to this entry event
                                // key.
                                entryEvent = new EntryEvent(entryMaster, entryEventKey);
                            }

                            // Always overwritten, so a bib with no ':' or '_' part clears the
                            // entry event bib.
                            entryEvent.BibNumberAndColour = entryEventBibNumber;

                            // A number is stored directly as the competitive flags, and "Y" in any
                            // case stores 0. Anything else, including "N" or an empty cell, stores
                            // ushort.MaxValue. Export reverses this: MaxValue becomes "N", 0
                            // becomes "Y", and any other value is written as its number.
                            UInt16 nonCompetitive;
                            if (UInt16.TryParse(row.Contents[entryColumns.NonCompetitive.Number], out nonCompetitive))
                            {
                                entryEvent.Competitive = nonCompetitive;
                            }
                            else if (row.Contents[entryColumns.NonCompetitive.Number].ToUpper() == "Y")
                            {
                                entryEvent.Competitive = 0;
                            }
                            else
                            {
                                entryEvent.Competitive = ushort.MaxValue;
                            }

                            // Only "Y" in either case marks the entry as seeded.
                            entryEvent.Seeded = !string.IsNullOrEmpty(row.Contents[entryColumns.Seeded.Number]) && row.Contents[entryColumns.Seeded.Number].ToUpper() == "Y";

                            // The class is looked up by name. If it is not found, the error is
                            // reported, the class stays null and the row is still saved.
                            entryEvent.Class = null;
                            if (!string.IsNullOrEmpty(row.Contents[entryColumns.CourseClass.Number]))
                            {
                                Class courseClass = Class.GetByName(entryEventKey.Event, row.Contents[entryColumns.CourseClass.Number]);
                                if (courseClass == null)
                                {
                                    result.AddError("Cannot find class: " + row.Contents[entryColumns.CourseClass.Number], row);
                                }
                                else
                                {
                                    entryEvent.Class = courseClass;
                                }
                            }

                            // The class must already be assigned, because the uniqueness check
                            // compares this start time against other entries on that class's
                            // course. A time that cannot be parsed or is not unique is reported
                            // and left null.
                            entryEvent.AllocatedStartTime = null;
                            if (entryEventKey.Event.UseAllocatedStartTimes && !string.IsNullOrEmpty(row.Contents[entryColumns.StartTime.Number]))
                            {
                                TimeSpan? tsStartTime = ImportExportCSVMiscellaneous.ParseTimeOfDay(entryEventKey.Event, row.Contents[entryColumns.StartTime.Number]);
                                if (tsStartTime == null)
                                {
                                    result.AddError("Invalid start time: " + row.Contents[entryColumns.StartTime.Number], row);
                                }
                                else if (!EntryEvent.ValidateStartTimeUniqueCourse(entryEvent.Class, tsStartTime, entryEvent))
                                {
                                    result.AddError("Start time for already exists on course.", row);
                                }
                                else
                                {
                                    entryEvent.AllocatedStartTime = tsStartTime;
                                }
                            }

                            // Enum.Parse ignores case here and also accepts numeric strings.
                            // Unknown names are reported and the preference stays null.
                            entryEvent.StartTimePref = null;
                            if (entryEventKey.Event.UseAllocatedStartTimes && !string.IsNullOrEmpty(row.Contents[entryColumns.StartTimePreference.Number]))
                            {
                                try
                                {
                                    entryEvent.StartTimePref = (StartTimePreference)Enum.Parse(typeof(StartTimePreference), row.Contents[entryColumns.StartTimePreference.Number], true);
                                }
                                catch (ArgumentException)
                                {
                                    result.AddError("Unknown start preference: " + row.Contents[entryColumns.StartTimePreference.Number], row);
                                }
                            }

                            // The entry event is saved before its cards, because UpdateSiCards
                            // creates SiCard records for it.
                            entryEvent.Save(transaction);
                            #endregion Entry Event

                            #region si cards
                            UpdateSiCards(transaction, result, row, entryEvent, importSiCardsResults.CardNumbersPerCompetitor);
                            #endregion si cards
                        };
                        // Runs only after the transaction commits, so the Added and Updated counts
                        // include only rows that were actually written.
                        Database.TransactionSuccessDelegate transactionSuccess = delegate
                        {
                            if (inserting)
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Added);
                            }
                            else
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Updated);
                            }
                        };
                        objDb.RunTransaction(updateData, transactionSuccess, reportImportTransactionErrors);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Hyphens are removed, every field is cleared, and each field whose letter occurs in the
        /// input is set and its letter removed. The method returns true only if nothing is left
        /// over. For example, with letters A and B, "A-C" sets A, clears B, leaves "C" and returns
        /// false.
        /// </summary>
        private static bool ImportEligibility(Entry entry, EligibilityConfig.EligibilityField[] fields, string input)
        {
            string value = input;
            value = value.Replace("-", string.Empty);
            foreach (EligibilityConfig.EligibilityField field in fields)
            {
                entry.SetEligibility(field, false);
                if (value.Contains(field.Letter))
                {
                    entry.SetEligibility(field, true);
                    value = value.Replace(field.Letter, string.Empty);
                }
            }
            return value.Length == 0;
        }

        /// <summary>
        /// Any existing value with this name is removed first, and a new one is added only for a
        /// non-empty value, so an empty cell deletes the stored value.
        /// </summary>
        private static void UpdateManualValueString(ManualValueTable manualValueTable, string manualValueName, string value)
        {
            IManualValue remove = manualValueTable.GetManualValue(manualValueName);
            if (remove != null)
            {
                manualValueTable.RemoveManualValue(remove);
            }
            if (!string.IsNullOrEmpty(value))
            {
                ManualValueString mv = new ManualValueString();
                mv.Name = manualValueName;
                mv.Value = value;
                manualValueTable.AddManualValue(mv);
            }
        }

        /// <summary>
        /// Splits "number#colour" at the first '#'. The colour is looked up through the bib type
        /// config, with an error when the config has no colours or the colour is unknown. It is
        /// ignored when the config is null or the part after '#' is empty. The format is then
        /// validated. Every problem is only reported, and the bib is always returned. For example,
        /// "25#red" gives number "25" with the colour looked up from "red".
        /// </summary>
        private static BibNumberAndColour BibNumberSplitColourAndValidate(ProcessingResultWithCount result, CSV.Row row, BibNumberTypeConfig.BibNumberTypeConfig bibNumberTypeConfig, string bibNumberPossiblyWithColour)
        {
            string bibNumber = bibNumberPossiblyWithColour;
            Color? bibColour = null;
            if (!string.IsNullOrEmpty(bibNumberPossiblyWithColour) && bibNumberPossiblyWithColour.Contains("#"))
            {
                bibNumber = bibNumberPossiblyWithColour.Substring(0, bibNumberPossiblyWithColour.IndexOf("#"));
                string colourString = bibNumberPossiblyWithColour.Substring(bibNumberPossiblyWithColour.IndexOf("#") + 1);
                if (!string.IsNullOrEmpty(colourString) && bibNumberTypeConfig != null)
                {
                    if (bibNumberTypeConfig.Colour == null)
                    {
                        result.AddError("Bib colours not allowed.", row);
                    }
                    else
                    {
                        bibColour = BibNumberTable.GetBibNumberColourFromColourString(bibNumberTypeConfig, colourString);
                        if (bibColour == null)
                        {
                            result.AddError("Unknown bib colour: " + colourString, row);
                        }
                    }
                }
            }
            BibNumberAndColour ret = new BibNumberAndColour(bibNumber, bibColour);
            string errorFormat = BibNumberTable.ValidateBibNumberFormatOnly(bibNumberTypeConfig, ret);
            if (!string.IsNullOrEmpty(errorFormat))
            {
                result.AddError(errorFormat, row);
            }
            return ret;
        }

        #endregion Entries

        #region Relay Teams
        /// <summary>
        /// Updates existing relay teams and never creates them. Each row names a relay class and
        /// team number, gives team details, and then one column block per member. Throws
        /// InvalidOperationException when the event's name style cannot be used for relays. When
        /// removeExistingEntries is set, team details are removed first, and the method returns
        /// early if that fails. Each matched row is written in one transaction covering the team,
        /// each member's entry master and competitors, and their SI-Cards.
        /// </summary>
        public static ProcessingResultWithCount ImportRelayTeams(Application application, Event eventObj, CSV.CsvOrExcelDetails fileDetails, bool removeExistingEntries)
        {
            string nameError = eventObj.CombinedEvent.NameStyleRelayError();
            if (!string.IsNullOrEmpty(nameError))
            {
                throw new InvalidOperationException(nameError);
            }

            ProcessingResultWithCount result = new ProcessingResultWithCount(
                application,
                "Import Relay Teams",
                ProcessingResultWithCount.CountType.Updated,
                ProcessingResultWithCount.CountType.Error);

            if (removeExistingEntries && !RelayTeam.RemoveAllExistingTeamDetails(eventObj, result.AddError))
            {
                return result;
            }

            // Class names are stored lower-cased so the lookup ignores case. Dictionary.Add throws
            // if two classes differ only in case.
            Dictionary<string, RelayClass> relayClassesByName = new Dictionary<string, RelayClass>();
            // The widest class sets how many member blocks the layout has.
            int maxMembers = 0;
            foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventObj))
            {
                relayClassesByName.Add(relayClass.Name.ToLower(), relayClass);
                maxMembers = Math.Max(maxMembers, relayClass.NumEntryMasters);
            }

            // Shared across rows so each card number can be accepted only once in the file.
            List<int> importedSiCards = new List<int>();

            RelayEntryColumns columns = new RelayEntryColumns(maxMembers);
            CSV objTeamMembers = CSV.Read(fileDetails, columns.NumberColumns, true, null);
            foreach (CSV.Row row in objTeamMembers.Rows)
            {
                if (!CSV.IsLineEmpty(row))
                {
                    // An unknown class, a non-numeric team number or a team that does not exist
                    // each count the row as one error and skip it without opening a transaction.
                    string relayClassKey = row.Contents[columns.RelayClass.Number].ToLower();
                    if (!relayClassesByName.ContainsKey(relayClassKey))
                    {
                        result.AddError("Unknown relay class: " + row.Contents[columns.RelayClass.Number], row);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Error);

                        // no further work
                        continue;
                    }
                    RelayClass relayClass = relayClassesByName[relayClassKey];

                    int teamNumber;
                    if (!Int32.TryParse(row.Contents[columns.TeamNumber.Number], out teamNumber))
                    {
                        result.AddError("Non-numeric team number: " + row.Contents[columns.TeamNumber.Number], row);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Error);

                        // no further work
                        continue;
                    }

                    RelayTeam relayTeam = RelayTeam.GetTeamByClassAndTeamNumber(relayClass, teamNumber);
                    if (relayTeam == null)
                    {
                        result.AddError("Cannot find relay team: " + row.Contents[columns.RelayClass.Number] + "/" + row.Contents[columns.TeamNumber.Number], row);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Error);

                        // no further work
                        continue;
                    }

                    Database.TransactionFailDelegate reportImportTransactionErrors = delegate (Exception e)
                    {
                        result.AddError(e, row);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                    };

                    Database.TransactionDataChangesDelegate updateData = delegate (DataTransaction transaction)
                    {
                        // The team is non-competitive only for "Y" in any case.
                        relayTeam.NonCompetitive = row.Contents[columns.NonCompetitive.Number].ToUpper() == "Y";

                        if (string.IsNullOrEmpty(row.Contents[columns.TeamName.Number]))
                        {
                            // leave for validation not to require team name
                            result.AddError("Team name should not be blank.", row);
                        }
                        // A blank team name is reported but still written.
                        relayTeam.TeamName = row.Contents[columns.TeamName.Number];
                        relayTeam.Category = ImportCategory(result, row, eventObj.RelayCategoryType, row.Contents[columns.Category.Number]);
                        relayTeam.Club = ImportClub(result, row, eventObj.CombinedEvent.ClubType, row.Contents[columns.Club.Number]);
                        relayTeam.Country = row.Contents[columns.Country.Number].ToUpper();
                        // The entry system ID is null when the cell is empty or non-numeric, and
                        // only the non-numeric case is reported.
                        if (string.IsNullOrEmpty(row.Contents[columns.EntrySystemId.Number]))
                        {
                            relayTeam.EntrySystemId = null;
                        }
                        else
                        {
                            int parseId;
                            if (Int32.TryParse(row.Contents[columns.EntrySystemId.Number], out parseId))
                            {
                                relayTeam.EntrySystemId = parseId;
                            }
                            else
                            {
                                relayTeam.EntrySystemId = null;
                                result.AddError("Non-numeric Entry System ID!", row);
                            }
                        }
                        relayTeam.Save(transaction);

                        // Members are processed by leg position, 0 to NumEntryMasters - 1, each
                        // through its own block, with the same count rules as entry import. A
                        // member that fails its checks is skipped with errors recorded, while the
                        // team and the other members are still saved, because nothing here throws.
                        for (int numM = 0; numM < relayClass.NumEntryMasters; numM++)
                        {
                            Entry entryMaster = relayTeam.GetEntryMaster(numM + 1);
                            bool canImport = true;

                            int numCompsRequired = 0;

                            bool allCountsConsistent = true;

                            // Names are required, and they set the count first.
                            ForenameSurname[] compNames = ImportForenameSurnames(result, row, row.Contents[columns.GetMemberColumn(numM, RelayEntryColumns.MemberColumnType.Forename).Number], row.Contents[columns.GetMemberColumn(numM, RelayEntryColumns.MemberColumnType.Surname).Number]);
                            if (compNames.Length == 0)
                            {
                                // presently mandatory
                                result.AddError("No name(s) specified.", row);
                                canImport = false;
                            }
                            else
                            {
                                if (numCompsRequired != compNames.Length)
                                {
                                    if (numCompsRequired == 0)
                                    {
                                        // prefer to derive number of competitors from comp names
                                        numCompsRequired = compNames.Length;
                                    }
                                    else
                                    {
                                        allCountsConsistent = false;
                                    }
                                }
                            }

                            ImportSiCardsResults importSiCardsResults = ImportSiCards(result, row, eventObj, importedSiCards, row.Contents[columns.GetMemberColumn(numM, RelayEntryColumns.MemberColumnType.SiCard).Number], ref canImport);
                            // Here the card group count takes part only under competitor-specific
                            // allocation. Merged groups do not add to the count.
                            if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor &&
                                importSiCardsResults.NumberCompetitors > 0 && numCompsRequired != importSiCardsResults.NumberCompetitors)
                            {
                                if (numCompsRequired == 0)
                                {
                                    // prefer to derive number of competitors from si cards
                                    numCompsRequired = importSiCardsResults.NumberCompetitors;
                                }
                                else
                                {
                                    allCountsConsistent = false;
                                }
                            }

                            Dictionary<MembershipTypeConfig.MembershipTypeConfig, string[]> memberIds = ImportMembershipNumbers(result, row, eventObj, row.Contents[columns.GetMemberColumn(numM, RelayEntryColumns.MemberColumnType.MembershipNumbers).Number], ref canImport);
                            foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in memberIds.Keys)
                            {
                                if (numCompsRequired != memberIds[membershipType].Length)
                                {
                                    if (numCompsRequired == 0)
                                    {
                                        // prefer to derive number of competitors from membership numbers
                                        numCompsRequired = memberIds[membershipType].Length;
                                    }
                                    else
                                    {
                                        allCountsConsistent = false;
                                    }
                                }
                            }
                            if (!allCountsConsistent)
                            {
                                result.AddError("Inconsistent number of SI-Cards, Membership Numbers or Competitor Names.", row);
                                canImport = false;
                            }

                            // Only category, competitor names, membership numbers and SI-Cards are
                            // written for a member.
                            if (canImport)
                            {
                                entryMaster.Category = ImportCategory(result, row, eventObj.CombinedEvent.CategoryType, row.Contents[columns.GetMemberColumn(numM, RelayEntryColumns.MemberColumnType.Category).Number]);
                                entryMaster.Save(transaction);

                                // Called after the master is saved and with no entry event, so
                                // that Competitors has exactly numCompsRequired entries for the
                                // loop below.
                                EntriesImportHelper.EnsureNumberCompetitors(transaction, eventObj, entryMaster, numCompsRequired, null);
                                for (int numCompetitors = 0; numCompetitors < numCompsRequired; numCompetitors++)
                                {
                                    // compNames.Length always equals numCompsRequired here,
                                    // because names set the count and any other count that
                                    // differed blocked the import.
                                    entryMaster.Competitors[numCompetitors].ForenameSurname = compNames[numCompetitors];
                                    foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in eventObj.CombinedEvent.MembershipTypes)
                                    {
                                        if (memberIds.Count == 0 || numCompetitors >= memberIds[membershipType].Length)
                                        {
                                            entryMaster.Competitors[numCompetitors].SetMembershipNumber(membershipType, null);
                                        }
                                        else
                                        {
                                            entryMaster.Competitors[numCompetitors].SetMembershipNumber(membershipType, memberIds[membershipType][numCompetitors]);
                                        }
                                    }
                                    entryMaster.Competitors[numCompetitors].Save(transaction);
                                }

                                // Cards are applied to every entry event of the master in this
                                // event.
                                EntryEvent[] entryEvents = EntryEvent.GetForEntryMaster(entryMaster, eventObj);
                                foreach (EntryEvent entry in entryEvents)
                                {
                                    UpdateSiCards(transaction, result, row, entry, importSiCardsResults.CardNumbersPerCompetitor);
                                }
                            }
                        }

                        // Member blocks beyond this class's member count must be empty. For
                        // example, if another class sets 4 blocks and this class has 3 members,
                        // any value in block 4 is reported, but the row still counts as updated.
                        bool extraMemberSpecified = false;
                        for (int numM = relayClass.NumEntryMasters; numM < maxMembers; numM++)
                        {
                            foreach (RelayEntryColumns.MemberColumnType columnType in Enum.GetValues(typeof(RelayEntryColumns.MemberColumnType)))
                            {
                                if (!string.IsNullOrEmpty(row.Contents[columns.GetMemberColumn(numM, columnType).Number]))
                                {
                                    extraMemberSpecified = true;
                                }
                            }
                        }
                        if (extraMemberSpecified)
                        {
                            result.AddError("Too many team members specified for team: " + row.Contents[columns.TeamNumber.Number] + " (" + row.Contents[columns.RelayClass.Number] + ")", row);
                        }
                    };
                    Database.TransactionSuccessDelegate transactionSuccess = delegate
                    {
                        result.AddProcessed(ProcessingResultWithCount.CountType.Updated);
                    };
                    eventObj.Database.RunTransaction(updateData, transactionSuccess, reportImportTransactionErrors);
                }
            }
            return result;
        }

        #endregion Relay Teams

        #region Export Entries
        /// <summary>
        /// Writes one line per entry event in the New layout, the layout ImportEntries reads with
        /// ColumnOrder.New.
        /// </summary>
        public static CSV ExportEntries(Event eventObj)
        {
            EntryColumns columns = new EntryColumns(eventObj.CombinedEvent, ColumnOrder.New);
            CSV objCSV = new CSV(columns.NumberColumns);

            objCSV.Titles = columns.Titles;

            EntryEvent[] entries = EntryEvent.GetAllEntriesOnEventSiCardJoin(eventObj);

            // If any allocated start time lands on a different calendar day from the event date,
            // such as 25:00 rolling past midnight, every start time goes through
            // eventObj.FormatTimespanTimeOfDay. Otherwise the plain time-of-day format is used.
            bool increaseStartTimeRange = false;
            foreach (EntryEvent entry in entries)
            {
                if (entry.AllocatedStartTime != null)
                {
                    if ((eventObj.Date + entry.AllocatedStartTime.Value).Date != eventObj.Date.ToDateTime())
                    {
                        increaseStartTimeRange = true;
                        break;
                    }
                }
            }

            foreach (EntryEvent entry in entries)
            {
                string[] values = objCSV.CreateLineTemplate();

                // The base helper fills bibs, names, membership numbers, cards and the other
                // shared columns. The class and the entry-specific columns are filled below.
                FillBaseColumnsEntryEvent(columns, values, entry);
                if (entry.Class != null)
                {
                    values[columns.CourseClass.Number] = entry.Class.Name;
                }

                if (entry.AllocatedStartTime != null)
                {
                    if (increaseStartTimeRange)
                    {
                        values[columns.StartTime.Number] = eventObj.FormatTimespanTimeOfDay(TimeFormatType.Calculation, entry.AllocatedStartTime.Value, true);
                    }
                    else
                    {
                        values[columns.StartTime.Number] = TimeFunctions.TimeSpanToTime(entry.AllocatedStartTime.Value, eventObj.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation), false);
                    }
                }
                if (entry.Entry.RegistrationNotes != null)
                {
                    values[columns.RegistrationNotes.Number] = entry.Entry.RegistrationNotes;
                }

                // Seeded, envelope number and start preference are written only when the event
                // uses allocated start times, the same condition under which import reads them.
                if (eventObj.UseAllocatedStartTimes)
                {
                    values[columns.Seeded.Number] = entry.Seeded ? "Y" : "N";
                    if (entry.Entry.EnvelopeNumber != null)
                    {
                        values[columns.EnvelopeNumber.Number] = entry.Entry.EnvelopeNumber.Value.ToString();
                    }
                    if (entry.StartTimePref != null)
                    {
                        values[columns.StartTimePreference.Number] = entry.StartTimePref.ToString();
                    }
                }

                objCSV.AddLine(values);
            }
            return objCSV;
        }

        /// <summary>
        /// Parses "a&amp;b~c&amp;d", where '~' separates competitors and '&amp;' separates one
        /// number per membership type, in the event's type order. For types T1 and T2,
        /// "x1&amp;y1~x2&amp;y2" gives T1 → [X1, X2] and T2 → [Y1, Y2]. Numbers are upper-cased and
        /// validated. Invalid ones are reported and stored as empty. Only a wrong number of '&amp;'
        /// parts is fatal.
        /// </summary>
        private static Dictionary<MembershipTypeConfig.MembershipTypeConfig, string[]> ImportMembershipNumbers(ProcessingResultWithCount result, CSV.Row row, Event eventObj, string membershipNumbersColumn, ref bool canImport)
        {
            Dictionary<MembershipTypeConfig.MembershipTypeConfig, string[]> ret = new Dictionary<MembershipTypeConfig.MembershipTypeConfig, string[]>();

            string[] memberIdsPerCompetitor = SplitImportField(membershipNumbersColumn, "~");
            // An empty field returns an empty dictionary and only reports the types marked
            // ShouldHave.
            if (memberIdsPerCompetitor.Length == 0)
            {
                for (int i = 0; i < eventObj.CombinedEvent.MembershipTypes.Length; i++)
                {
                    if (eventObj.CombinedEvent.MembershipTypes[i].MembershipNumberRequired == RequiredField.ShouldHave)
                    {
                        result.AddError(MembershipTypeHelper.MembershipNumberName(eventObj.CombinedEvent.MembershipTypes[i]) + " missing.", row);
                    }
                }
            }
            else
            {
                foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in eventObj.CombinedEvent.MembershipTypes)
                {
                    // Every type's array is created at the full competitor count before filling,
                    // so skipped slots stay null and all arrays have the same length.
                    ret.Add(membershipType, new string[memberIdsPerCompetitor.Length]);
                }

                for (int i = 0; i < memberIdsPerCompetitor.Length; i++)
                {
                    string[] memberIds = SplitImportField(memberIdsPerCompetitor[i], "&");
                    if (memberIds.Length == 0)
                    {
                        for (int j = 0; j < eventObj.CombinedEvent.MembershipTypes.Length; j++)
                        {
                            if (eventObj.CombinedEvent.MembershipTypes[j].MembershipNumberRequired == RequiredField.ShouldHave)
                            {
                                result.AddError(MembershipTypeHelper.MembershipNumberName(eventObj.CombinedEvent.MembershipTypes[j]) + " missing.", row);
                            }
                        }
                    }
                    else if (memberIds.Length != eventObj.CombinedEvent.MembershipTypes.Length)
                    {
                        // For example, two membership types but "x1" alone for one competitor is
                        // fatal, while the other competitors' numbers are still parsed.
                        result.AddError("Number of sets of membership numbers does not match those specified in the event.", row);
                        canImport = false;
                    }
                    else
                    {
                        for (int j = 0; j < eventObj.CombinedEvent.MembershipTypes.Length; j++)
                        {
                            // Empty parts are checked against ShouldHave and stored as empty
                            // strings, not null.
                            string memberId = memberIds[j].ToUpper();
                            if (string.IsNullOrEmpty(memberId))
                            {
                                if (eventObj.CombinedEvent.MembershipTypes[j].MembershipNumberRequired == RequiredField.ShouldHave)
                                {
                                    result.AddError(MembershipTypeHelper.MembershipNumberName(eventObj.CombinedEvent.MembershipTypes[j]) + " missing.", row);
                                }
                            }
                            else
                            {
                                if (!MembershipTypeHelper.Validate(eventObj.CombinedEvent.MembershipTypes[j], memberId))
                                {
                                    result.AddError(MembershipTypeHelper.MembershipNumberName(eventObj.CombinedEvent.MembershipTypes[j]) + " invalid.", row);
                                    memberId = string.Empty;
                                }
                            }
                            ret[eventObj.CombinedEvent.MembershipTypes[j]][i] = memberId;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Pairs forenames and surnames by their '~' position. For example, "Ann~Bob" with
        /// "Lee~Ray" gives Ann Lee and Bob Ray. If only one column is filled, the counts differ (1
        /// against 0), so the mismatch error is reported and an empty array is returned. Each part
        /// longer than 35 characters is reported and cut.
        /// </summary>
        private static ForenameSurname[] ImportForenameSurnames(ProcessingResultWithCount result, CSV.Row row, string forenameColumn, string surnameColumn)
        {
            ForenameSurname[] ret = new ForenameSurname[0];

            if (!string.IsNullOrEmpty(forenameColumn) || !string.IsNullOrEmpty(surnameColumn))
            {
                string[] forenames = SplitImportField(forenameColumn, "~");
                string[] surnames = SplitImportField(surnameColumn, "~");
                if (forenames.Length != surnames.Length)
                {
                    result.AddError("Competitor names number of forenames/surnames not matching.", row);
                }
                else
                {
                    ret = new ForenameSurname[forenames.Length];
                    for (int i = 0; i < ret.Length; i++)
                    {
                        string forename = forenames[i];
                        if (forename.Length > 35)
                        {
                            result.AddError("Forename is too long and has been truncated: " + forename, row);
                            forename = forename.Substring(0, 35);
                        }

                        string surname = surnames[i];
                        if (surname.Length > 35)
                        {
                            result.AddError("Surname is too long and has been truncated: " + surname, row);
                            surname = surname.Substring(0, 35);
                        }

                        ret[i] = new ForenameSurname(forename, surname);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Parses the card field, with '~' between competitors and '&amp;' between one competitor's
        /// cards. A card that is invalid, of a type the event does not allow, or already used in
        /// this file is reported and dropped without blocking the row. Accepted cards go into
        /// importedSiCards at once.
        /// </summary>
        private static ImportSiCardsResults ImportSiCards(ProcessingResultWithCount result, CSV.Row row, Event eventObj, List<int> importedSiCards, string cardNumbersColumn, ref bool canImport)
        {
            int[][] cardNumbersPerCompetitor = new int[0][];
            string[] cardNumbersPerCompetitorString = SplitImportField(cardNumbersColumn, "~");
            bool fixedSeparatorProblem = false;
            if (cardNumbersPerCompetitorString.Length > 0)
            {
                cardNumbersPerCompetitor = new int[cardNumbersPerCompetitorString.Length][];
                for (int numComp = 0; numComp < cardNumbersPerCompetitorString.Length; numComp++)
                {
                    string[] cardNumbers = SplitImportField(cardNumbersPerCompetitorString[numComp], "&");
                    List<int> cardNumbersNumeric = new List<int>();
                    for (int j = 0; j < cardNumbers.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(cardNumbers[j]))
                        {
                            int siCard;
                            if (!CardNumber.TryParse(cardNumbers[j], out siCard))
                            {
                                result.AddError("SI-Card " + cardNumbers[j] + " is not valid.", row);
                            }
                            else if (!eventObj.CardTypesAllowed.HasFlag(CardNumber.CardType(siCard).Value))
                            {
                                result.AddError("SI-Card " + siCard.ToString() + "  is not an allowed type for this event.", row);
                            }
                            else if (importedSiCards.Contains(siCard))
                            {
                                result.AddError("SI-Card " + siCard.ToString() + " already found in the file.", row);
                            }
                            else
                            {
                                cardNumbersNumeric.Add(siCard);
                                importedSiCards.Add(siCard);
                            }
                        }
                    }
                    cardNumbersPerCompetitor[numComp] = cardNumbersNumeric.ToArray();
                }
                // merge the per-competitor cards into one list if the event setting allows it
                if (!eventObj.CombinedEvent.CardAllocation.SpecificCompetitor && cardNumbersPerCompetitor.Length > 1)
                {
                    // Groups are merged only when the event allows one card and not per entry, and
                    // no group holds more than one card. Then "123~456" becomes the single list
                    // {123, 456} and the merged flag is set. Several groups without
                    // competitor-specific allocation are otherwise fatal.
                    if (!eventObj.CombinedEvent.CardAllocation.PerEntry && eventObj.CombinedEvent.CardAllocation.OneOnly)
                    {
                        int maxCardsPerComp = 0;
                        List<int> allCards = new List<int>();
                        foreach (int[] compCards in cardNumbersPerCompetitor)
                        {
                            maxCardsPerComp = Math.Max(maxCardsPerComp, compCards.Length);
                            allCards.AddRange(compCards);
                        }
                        if (maxCardsPerComp <= 1)
                        {
                            cardNumbersPerCompetitor = new int[1][];
                            cardNumbersPerCompetitor[0] = allCards.ToArray();
                            fixedSeparatorProblem = true;
                        }
                    }

                    if (!fixedSeparatorProblem)
                    {
                        result.AddError("SI-Card has competitor allocation which is not allowed.", row);
                        canImport = false;
                    }
                }
                // Under competitor-specific single-card allocation, each competitor with more than
                // one card adds an error and blocks the row.
                if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor && eventObj.CombinedEvent.CardAllocation.OneOnly)
                {
                    for (int i = 0; i < cardNumbersPerCompetitor.Length; i++)
                    {
                        if (cardNumbersPerCompetitor[i].Length > 1)
                        {
                            result.AddError("SI-Cards are Multiple but event setting is One.", row);
                            canImport = false;
                        }
                    }
                }
            }
            // The raw group count is passed, not the length after merging.
            return new ImportSiCardsResults(cardNumbersPerCompetitor, cardNumbersPerCompetitorString.Length, fixedSeparatorProblem);
        }

        /// <summary>
        /// Makes the entry event's cards match the imported lists. Existing cards not listed are
        /// deleted and their downloads and punches reassigned. Each listed card then reuses an
        /// existing record of the entry event, or is created, after taking it over from any other
        /// use that SiCardUsesHelper finds. Cards are linked to a competitor only under
        /// competitor-specific allocation.
        /// </summary>
        private static void UpdateSiCards(DataTransaction transaction, ProcessingResultWithCount result, CSV.Row row, EntryEvent entryEvent, int[][] cardNumbersPerCompetitor)
        {
            foreach (SiCard card in entryEvent.SiCards)
            {
                bool matched = false;
                foreach (int[] competitorCards in cardNumbersPerCompetitor)
                {
                    foreach (int newCardNumber in competitorCards)
                    {
                        if (card.CardNumber == newCardNumber)
                        {
                            matched = true;
                            break;
                        }
                    }
                    if (matched)
                    {
                        break;
                    }
                }
                if (!matched)
                {
                    card.DeleteAndReassignDownloadsAndPunches(transaction);
                }
            }

            // The group index is also the competitor index, so under competitor-specific
            // allocation the entry needs at least as many competitors as card groups. The count
            // checks in both imports keep this true.
            for (int numCompetitors = 0; numCompetitors < cardNumbersPerCompetitor.Length; numCompetitors++)
            {
                foreach (int newCardNumber in cardNumbersPerCompetitor[numCompetitors])
                {
                    SiCard siCard = null;
                    // validated new card numbers exist above, but some could have already been assigned
                    foreach (SiCard card in entryEvent.SiCards)
                    {
                        if (card.CardNumber == newCardNumber)
                        {
                            siCard = card;
                            break;
                        }
                    }

                    if (siCard == null)
                    {
                        // maybe card is assigned to somebody else and should be reassigned - that way we get downloads that previously just had the related punches reassigned
                        SiCardUsesHelper siCardUsesHelper = new SiCardUsesHelper(entryEvent, newCardNumber, true);
                        // A helper error means the card number cannot be used here. It is reported
                        // and the card is skipped.
                        if (!string.IsNullOrEmpty(siCardUsesHelper.Error))
                        {
                            result.AddError(siCardUsesHelper.Error, row);
                        }
                        else
                        {
                            // When the card is in use elsewhere and can be moved, the move is
                            // reported as a message and done within the same transaction.
                            if (siCardUsesHelper.GotSiCardCouldBeReassigned)
                            {
                                result.AddError(siCardUsesHelper.ReassignSiCardMessage, row);
                                siCardUsesHelper.ReassignSiCards(transaction);
                            }

                            // doesn't exist yet at all -> create
                            siCard = new SiCard(entryEvent, newCardNumber);
                        }
                    }
                    if (siCard != null)
                    {
                        if (entryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                        {
                            siCard.Competitor = entryEvent.Entry.Competitors[numCompetitors];
                        }
                        // Captured before Save so that FindDownloads runs only for records created
                        // here.
                        bool inserting = siCard.IsNewRecord;
                        siCard.Save(transaction);
                        if (inserting)
                        {
                            siCard.FindDownloads(transaction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns empty when the event has no club type. A club found in the club list ignoring
        /// case takes the list's spelling. It is then upper-cased if CapsLock is set, cut to
        /// MaxLength with an error, and validated. An invalid club is reported and becomes empty.
        /// </summary>
        private static string ImportClub(ProcessingResultWithCount result, CSV.Row row, ClubTypeConfig.ClubTypeConfig clubType, string clubInFile)
        {
            string club = string.Empty;
            if (clubType != null)
            {
                if (string.IsNullOrEmpty(clubInFile))
                {
                    if (clubType.ClubRequired == RequiredField.ShouldHave)
                    {
                        result.AddError(clubType.Label + " missing.", row);
                    }
                }
                else
                {
                    club = clubInFile;
                    // The list lookup runs before upper-casing, so a list name such as "North"
                    // turns an input "NORTH" into "North" unless CapsLock is on.
                    if (clubType.ClubList != null && clubType.ClubList.Club != null)
                    {
                        foreach (ClubTypeConfig.Club clubListClub in clubType.ClubList.Club)
                        {
                            if (clubListClub.Name.ToUpper() == club.ToUpper())
                            {
                                club = clubListClub.Name;
                                break;
                            }
                        }
                    }
                    if (clubType.CapsLock)
                    {
                        club = club.ToUpper();
                    }
                    if (club.Length > clubType.MaxLength)
                    {
                        result.AddError(clubType.Label + " is too long and has been truncated: " + clubInFile, row);
                        club = club.Substring(0, clubType.MaxLength);
                    }
                    if (!ClubTypeConfigHelper.ValidateClub(clubType, club))
                    {
                        result.AddError(clubType.Label + " is invalid: " + clubInFile, row);
                        club = string.Empty;
                    }
                }
            }
            return club;
        }

        /// <summary>
        /// Returns empty when the event has no category type. Otherwise the input is trimmed,
        /// upper-cased if set, cut to MaxLength with an error, and validated. An invalid category
        /// is reported and becomes empty.
        /// </summary>
        private static string ImportCategory(ProcessingResultWithCount result, CSV.Row row, CategoryType categoryType, string categoryInFile)
        {
            string category = string.Empty;
            if (categoryType != null)
            {
                if (string.IsNullOrEmpty(categoryInFile))
                {
                    if (categoryType.CategoryRequired == RequiredField.ShouldHave)
                    {
                        result.AddError(categoryType.Label + " missing.", row);
                    }
                }
                else
                {
                    category = categoryInFile.Trim();
                    if (categoryType.CategoryCapsLock)
                    {
                        category = category.ToUpper();
                    }
                    if (category.Length > categoryType.MaxLength)
                    {
                        result.AddError(categoryType.Label + " is too long and has been truncated: " + categoryInFile, row);
                        // Trimmed again because the cut may end in a space.
                        category = category.Substring(0, categoryType.MaxLength).Trim();
                    }
                    if (!categoryType.ValidCategory(category))
                    {
                        result.AddError(categoryType.Label + " is invalid: " + categoryInFile, row);
                        category = string.Empty;
                    }
                }
            }
            return category;
        }

        /// <summary>
        /// Writes the entry's columns in the forms ImportEntriesInternal reads back: bib number
        /// "entry[:entryEvent]|competitor~competitor", '~' between competitors in the name,
        /// membership number ('&amp;' between membership types), entry system ID, gender and date of
        /// birth and social media (key=value pairs) columns, and the eligibility letters. Columns
        /// the layout does not have are left alone.
        /// </summary>
        private static void FillBaseColumnsEntry(CSVColumnsBase columns, string[] values, Entry entry, string entryEventBibNumber = null)
        {
            CombinedEvent combinedEvent = entry.CombinedEvent;
            Competitor[] competitors = entry.Competitors;

            // Built as entry[#colour][:entryEvent][|comp~comp]. Import splits at '|' first and
            // then at ':', so the string reads back in the same parts.
            string bibNumber = BibNumberForExport(combinedEvent.BibNumberTypeEntry, entry.BibNumberAndColour);
            if (!string.IsNullOrEmpty(entryEventBibNumber))
            {
                bibNumber += ":" + entryEventBibNumber;
            }
            // Competitor bibs are added only when at least one competitor has one. Then every
            // competitor gets a slot, including empty ones, so positions stay aligned. For
            // example, bibs "" and "7" give "|~7".
            if (competitors.Any(competitor => !string.IsNullOrEmpty(competitor.BibNumberAndColour.Number)))
            {
                bibNumber += "|" + string.Join("~", competitors.Select(competitor => BibNumberForExport(combinedEvent.BibNumberTypeCompetitor, competitor.BibNumberAndColour)));
            }
            values[columns.BibNumber.Number] = bibNumber;
            // This column is null in Old-based layouts such as the results layouts.
            if (columns.NumberCompetitors != null)
            {
                values[columns.NumberCompetitors.Number] = competitors.Length.ToString();
            }
            values[columns.Name.Number] = entry.NameForDisplay;
            // Written only when the layout has name columns and the event uses competitor names. A
            // competitor with no name gets an empty slot.
            if (columns.Forenames != null && columns.Surnames != null && combinedEvent.NameStyleType.UseCompetitorNames)
            {
                values[columns.Forenames.Number] = string.Join("~", competitors.Select(competitor => competitor.ForenameSurname == null ? string.Empty : competitor.ForenameSurname.Forename));
                values[columns.Surnames.Number] = string.Join("~", competitors.Select(competitor => competitor.ForenameSurname == null ? string.Empty : competitor.ForenameSurname.Surname));
            }
            // Written only when some competitor has some membership number. Missing numbers become
            // empty parts between the '&' separators.
            if (combinedEvent.MembershipTypes.Length > 0 && competitors.Any(competitor => combinedEvent.MembershipTypes.Any(type => !string.IsNullOrEmpty(competitor.GetMembershipNumber(type)))))
            {
                values[columns.MembershipNumbers.Number] = string.Join("~", competitors.Select(competitor => string.Join("&", combinedEvent.MembershipTypes.Select(type => competitor.GetMembershipNumber(type) ?? string.Empty))));
            }
            values[columns.Category.Number] = entry.Category;
            values[columns.Club.Number] = entry.Club;
            values[columns.Country.Number] = entry.Country;
            if (columns.Handicap != null && entry.Handicap != null)
            {
                values[columns.Handicap.Number] = entry.Handicap.Value.ToString();
            }
            if (columns.EntrySystemIDs != null && competitors.Any(competitor => competitor.EntrySystemId != null))
            {
                values[columns.EntrySystemIDs.Number] = string.Join("~", competitors.Select(competitor => competitor.EntrySystemId == null ? string.Empty : competitor.EntrySystemId.Value.ToString()));
            }
            if (columns.Eligibility != null)
            {
                values[columns.Eligibility.Number] = entry.EligibilityString;
            }
            // The gender letter is left out for null or NONE, and the date is written as
            // yyyy-MM-dd. A competitor with neither gets an empty slot.
            if (columns.GenderDOB != null && combinedEvent.UseGenderDOB && competitors.Any(competitor => competitor.Gender != null || competitor.DateOfBirth != null))
            {
                values[columns.GenderDOB.Number] = string.Join("~", competitors.Select(competitor =>
                    (competitor.Gender == null || competitor.Gender == Gender.NONE ? string.Empty : ImportExportCSVMiscellaneous.GenderToString(competitor.Gender.Value))
                    + (competitor.DateOfBirth == null ? string.Empty : competitor.DateOfBirth.Value.ToString("yyyy-MM-dd"))));
            }
            // Pairs are written as "Type=AccountId" joined by ';' for ConnectionString.Split to
            // read back. Types are stored without hyphens, because import removes them.
            if (columns.SocialMedia != null && competitors.Any(competitor => competitor.SocialMedia != null && competitor.SocialMedia.Length > 0))
            {
                values[columns.SocialMedia.Number] = string.Join("~", competitors.Select(competitor => competitor.SocialMedia == null ? string.Empty
                    : string.Join(";", competitor.SocialMedia.Select(field => field.Type + "=" + field.AccountId))));
            }
            // Bounded by both counts, because results layouts may reserve more columns than the
            // event has fields, or none at all.
            for (int i = 0; i < columns.CustomField.Columns.Length && i < combinedEvent.CustomFields.Length; i++)
            {
                values[columns.CustomField.Columns[i].Number] = entry.GetManualValueAsString(combinedEvent.CustomFields[i]);
            }
        }

        /// <summary>
        /// The entry's columns (with the entry on the event's own bib number), its SI-Cards ('&amp;'
        /// between cards, '~' between competitors when cards belong to competitors) and whether it
        /// is non-competitive ("Y", "N" or the competitive flags as a number).
        /// </summary>
        private static void FillBaseColumnsEntryEvent(CSVColumnsBase columns, string[] values, EntryEvent entryEvent)
        {
            // The entry event bib is passed only when it is non-empty, so no trailing ':' is
            // written.
            string entryEventBibNumber = null;
            if (!string.IsNullOrEmpty(entryEvent.BibNumberAndColour.Number))
            {
                entryEventBibNumber = BibNumberForExport(entryEvent.Event.BibNumberTypeEntryEvent, entryEvent.BibNumberAndColour);
            }
            FillBaseColumnsEntry(columns, values, entryEvent.Entry, entryEventBibNumber);

            SiCard[] siCards = entryEvent.SiCards;
            // With competitor-specific allocation, cards are grouped by competitor in competitor
            // order, and cards without a competitor are left out. Otherwise all cards go into one
            // '&'-joined group.
            if (entryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
            {
                Competitor[] competitors = entryEvent.Entry.Competitors;
                values[columns.CardNumbers.Number] = string.Join("~", competitors.Select(competitor =>
                    string.Join("&", siCards.Where(siCard => siCard.Competitor != null && siCard.Competitor.ID == competitor.ID).Select(siCard => siCard.CardNumber.ToString()))));
            }
            else
            {
                values[columns.CardNumbers.Number] = string.Join("&", siCards.Select(siCard => siCard.CardNumber.ToString()));
            }

            if (columns.NonCompetitive != null)
            {
                values[columns.NonCompetitive.Number] = entryEvent.Competitive == ushort.MaxValue ? "N" : entryEvent.Competitive == 0 ? "Y" : entryEvent.Competitive.ToString();
            }
        }

        /// <summary>
        /// Appends "#colour" only when the config gives a colour string, the reverse of
        /// BibNumberSplitColourAndValidate.
        /// </summary>
        private static string BibNumberForExport(BibNumberTypeConfig.BibNumberTypeConfig bibNumberTypeConfig, BibNumberAndColour bibNumberAndColour)
        {
            string bibNumber = bibNumberAndColour.Number;
            string colourString = BibNumberTable.GetBibNumberColourStringFromColour(bibNumberTypeConfig, bibNumberAndColour.Colour);
            if (!string.IsNullOrEmpty(colourString))
            {
                bibNumber += "#" + colourString;
            }
            return bibNumber;
        }
        #endregion Export Entries

        #region Export Results
        /// <summary>
        /// Results layouts start with the base columns in Old order, so there is no
        /// number-of-competitors column and the name columns come later. Then come the results
        /// columns, the name columns, two placeholders and, when included, at least 12 custom field
        /// columns.
        /// </summary>
        private abstract class ResultsColumnsBase : CSVColumnsBase
        {
            /// <summary>
            /// With up to 12 event custom fields the padding keeps the total column count the same.
            /// For example, 3 fields still reserve 12 columns.
            /// </summary>
            private const int MinCustomFields = 12;

            public ResultsColumnsBase(CombinedEvent combinedEvent, bool includeCustomFields)
                : base(combinedEvent, ColumnOrder.Old)
            {
                StartTime = new Column(columns);
                FinishTime = new Column(columns);
                RaceTime = new Column(columns);
                NonCompetitive = new Column(columns);
                Position = new Column(columns);
                Status = new Column(columns);
                Handicap = new Column(columns);
                PenaltyScore = new Column(columns);
                ManualScoreAdjust = new Column(columns);
                FinalScore = new Column(columns);
                HandicapTime = new Column(columns);
                HandicapScore = new Column(columns);
                AwardLevel = new Column(columns);
                EntrySystemIDs = new Column(columns);
                Eligibility = new Column(columns);
                JourneyTime = new Column(columns);
                ExcludedExcess = new Column(columns);
                BehindTime = new Column(columns);
                GenderDOB = new Column(columns);
                Forenames = new Column(columns);
                Surnames = new Column(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                CreateCustomFields(includeCustomFields, MinCustomFields);
            }

            public Column StartTime { get; private set; }
            public Column FinishTime { get; private set; }
            public Column RaceTime { get; private set; }
            public Column Position { get; private set; }
            public Column Status { get; private set; }
            public Column PenaltyScore { get; private set; }
            public Column ManualScoreAdjust { get; private set; }
            public Column FinalScore { get; private set; }
            public Column HandicapTime { get; private set; }
            public Column HandicapScore { get; private set; }
            public Column AwardLevel { get; private set; }

            public Column JourneyTime { get; private set; }
            public Column ExcludedExcess { get; private set; }
            public Column BehindTime { get; private set; }
        }

        /// <summary>
        /// Adds a two-column block per activity (time, position), a split count column, and a
        /// three-column block per split (control code, split, points). Both widths come from the
        /// data, so ExportResults measures them before building this.
        /// </summary>
        private class EventResultsColumns : ResultsColumnsBase
        {
            public EventResultsColumns(CombinedEvent combinedEvent, bool includeCustomFields, int maxNumberActivities, int maxNumberControls)
                : base(combinedEvent, includeCustomFields)
            {
                Activity = new RepeatingColumnPattern(columns, maxNumberActivities, 2);
                NumSplits = new Column(columns);
                Split = new RepeatingColumnPattern(columns, maxNumberControls, 3);
            }

            public RepeatingColumnPattern Activity { get; private set; }
            public Column NumSplits { get; private set; }
            public RepeatingColumnPattern Split { get; private set; }
        }

        /// <summary>
        /// Fills the columns shared by the event, stage-time and lap exports. These are start and
        /// finish times from the start and finish splits, the status or race time, the position,
        /// time or points penalties and manual adjustments, the handicap result, the award, journey
        /// time, excluded excess and time behind.
        /// </summary>
        private static void FillResultBaseColumnsEvent(ResultsColumnsBase resultsColumnsBase, string[] line, ICourseClass courseClass, EntryEvent result, StoredResultAt resultAt, InterimResultSettings irs)
        {
            FillBaseColumnsEntryEvent(resultsColumnsBase, line, result);
            // The class column takes the results set's class name.
            line[resultsColumnsBase.CourseClass.Number] = courseClass.Name;
            foreach (StoredSplit split in resultAt.Splits)
            {
                if (split.CourseControlNumber == CourseControl.StartControlNumber && split.TimeOfDay != null)
                {
                    line[resultsColumnsBase.StartTime.Number] = result.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay.Value, true);
                }
                if (split.CourseControlNumber == CourseControl.FinishControlNumber && split.TimeOfDay != null)
                {
                    line[resultsColumnsBase.FinishTime.Number] = result.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay.Value, true);
                }
            }

            ResultTime resultTime = result.ResultTime(irs, resultAt);
            // A disqualified result shows its reason in Status and leaves the race time empty.
            if (resultTime.Disq)
            {
                line[resultsColumnsBase.Status.Number] = resultTime.DisqReason;
            }
            else if (resultTime.Time != null)
            {
                line[resultsColumnsBase.RaceTime.Number] = result.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, resultTime.Time);
            }

            if (result.Position != null && result.Position.GotResult)
            {
                line[resultsColumnsBase.Position.Number] = result.Position.PositionOrdinal.ToString();
            }

            switch (result.Class.Course.ResultMethod)
            {
                case ResultMethod.Time:
                    // For time courses, the penalty column holds the total time penalty when it is
                    // non-zero. The manual adjustment is the penalty adjustment minus the bonus
                    // adjustment, so a 30s bonus and a 10s penalty give -20s.
                    if (resultAt.TotalTimePenalty != TimeSpan.Zero)
                    {
                        line[resultsColumnsBase.PenaltyScore.Number] = result.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, resultAt.TotalTimePenalty);
                    }
                    TimeSpan manualTimeAdjust = TimeSpan.Zero;
                    ManualValueSeconds adjustTimeBonus = result.GetManualValue("TimeBonusAdjust") as ManualValueSeconds;
                    if (adjustTimeBonus != null)
                    {
                        manualTimeAdjust -= adjustTimeBonus.ValueAsTimeSpan;
                    }
                    ManualValueSeconds adjustTimePelanty = result.GetManualValue("TimePenaltyAdjust") as ManualValueSeconds;
                    if (adjustTimePelanty != null)
                    {
                        manualTimeAdjust += adjustTimePelanty.ValueAsTimeSpan;
                    }
                    if (manualTimeAdjust != TimeSpan.Zero)
                    {
                        line[resultsColumnsBase.ManualScoreAdjust.Number] = result.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, manualTimeAdjust);
                    }
                    break;

                // For points courses, the sign depends on LowestWins. When highest wins, a bonus
                // adds and a penalty subtracts, so a bonus of 5 and a penalty of 2 give 3. When
                // lowest wins the signs flip, giving -3.
                case ResultMethod.Points:
                    line[resultsColumnsBase.PenaltyScore.Number] = resultAt.Penalty.ToString();
                    decimal manualPointsAdjust = 0;
                    IPointsSettings overallPointsSettings = result.Class.CourseDetails.GetPointsSettings(0);
                    ManualValueDecimal pointsBonus = result.GetManualValue(ManualValuePrototype.FixedNamePointsBonusAdjust(overallPointsSettings)) as ManualValueDecimal;
                    if (pointsBonus != null)
                    {
                        if (overallPointsSettings.LowestWins)
                        {
                            manualPointsAdjust -= pointsBonus.Value;
                        }
                        else
                        {
                            manualPointsAdjust += pointsBonus.Value;
                        }
                    }
                    ManualValueDecimal pointsPenalty = result.GetManualValue(ManualValuePrototype.FixedNamePointsPenaltyAdjust(overallPointsSettings)) as ManualValueDecimal;
                    if (pointsPenalty != null)
                    {
                        if (overallPointsSettings.LowestWins)
                        {
                            manualPointsAdjust += pointsPenalty.Value;
                        }
                        else
                        {
                            manualPointsAdjust -= pointsPenalty.Value;
                        }
                    }
                    if (manualPointsAdjust != 0)
                    {
                        line[resultsColumnsBase.ManualScoreAdjust.Number] = manualPointsAdjust.ToString();
                    }
                    line[resultsColumnsBase.FinalScore.Number] = resultAt.FinalScore.ToString();
                    break;
            }

            // A handicap time or score is written only when handicap results apply to the class,
            // the entry has a handicap, and a combined result exists.
            if (HandicapTypeHelper.HandicapResultsApply(courseClass) != HandicapTypeHelper.HandicapResultType.None)
            {
                if (result.Entry.Handicap.HasValue)
                {
                    ResultForCombination resultForCombination = result.ResultForCombination(true, irs);
                    if (resultForCombination != null)
                    {
                        switch (result.Class.Course.ResultMethod)
                        {
                            case ResultMethod.Time:
                                line[resultsColumnsBase.HandicapTime.Number] = resultForCombination.Representation(true);
                                break;

                            case ResultMethod.Points:
                                line[resultsColumnsBase.HandicapScore.Number] = resultForCombination.Representation(true);
                                break;
                        }
                    }
                }
            }

            if (result.Class.Course.GotAwards)
            {
                line[resultsColumnsBase.AwardLevel.Number] = AwardLevel.GetAwardLevel(result);
            }

            if (result.Class.Course.UseStages && result.Class.Course.StageOptions.ShowJourneyTime && resultAt.JourneyTime != null)
            {
                line[resultsColumnsBase.JourneyTime.Number] = result.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, resultAt.JourneyTime);
            }

            if (resultAt.ExcludedExcess != TimeSpan.Zero)
            {
                line[resultsColumnsBase.ExcludedExcess.Number] = result.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, resultAt.ExcludedExcess);
            }

            if (result.TimeBehind != null)
            {
                line[resultsColumnsBase.BehindTime.Number] = result.Event.CombinedEvent.FormatTimeBehind(result.TimeBehind, TimeBehindSettings.ForResults);
            }
        }

        /// <summary>
        /// Works in two passes. First it collects results for each set and measures the widest
        /// activity and split blocks, so the column layout can be built. Then it writes one line
        /// per result. Activities form a union in first-seen order, sorted alphabetically when any
        /// set's event asks for that.
        /// </summary>
        public static CSV ExportResults(Event eventObj, ICourseClass[] courseClasses, InterimResultSettings irs, bool categoryResults, EligibilityFieldResult eligibility, bool handicapResults, bool includeCustomFields, bool includeActivities, bool includeAllSplits)
        {
            Dictionary<CourseClassResultsSet, EntryEventResults> results = new Dictionary<CourseClassResultsSet, EntryEventResults>();
            foreach (CourseClassResultsSet resultsSet in CourseClassResultsSet.GetResultsSets(courseClasses, categoryResults))
            {
                results.Add(resultsSet, EntryEvent.GetResults(resultsSet.CourseClass, resultsSet.Categories, eligibility, null, handicapResults, false, false, irs, CalcLegPositions.No, false, includeActivities, null, false, false, null, false, null, null, CompetitiveFlags.Results, null));
            }

            List<string> activities = new List<string>();
            if (includeActivities)
            {
                bool forceSort = false;
                foreach (CourseClassResultsSet resultsSet in results.Keys)
                {
                    foreach (string resultActivity in results[resultsSet].Activities)
                    {
                        if (!activities.Contains(resultActivity))
                        {
                            activities.Add(resultActivity);
                        }
                    }
                    // One set's event option is enough to sort the whole activity list.
                    if (resultsSet.CourseClass.Event.GetActivityOption(ActivityOptions.SortActivitiesAlphabetically))
                    {
                        forceSort = true;
                    }
                }
                if (forceSort)
                {
                    string[] activitiesArray = activities.ToArray();
                    Array.Sort(activitiesArray);
                    activities = new List<string>(activitiesArray);
                }
            }

            // Uses the same FilterSplits call as the fill pass, so the column width matches what
            // each line writes.
            int maxSplitsColumns = 0;
            foreach (CourseClassResultsSet resultsSet in results.Keys)
            {
                foreach (EntryEvent result in results[resultsSet].ReturnValue)
                {
                    StoredResultAt resultAt = result.GetResultAt(results[resultsSet].InterimResultSettings);
                    maxSplitsColumns = Math.Max(maxSplitsColumns, FilterSplits(resultsSet.CourseClass.CourseDetails, resultAt, includeAllSplits).Length);
                }
            }

            EventResultsColumns columns = new EventResultsColumns(eventObj.CombinedEvent, includeCustomFields, activities.Count, maxSplitsColumns);
            CSV objCSV = new CSV(columns.NumberColumns);

            string[] titles = columns.Titles;
            // Each activity gets "<name> Time" and "<name> Pos" titles, and every split block
            // repeats the same three titles.
            for (int i = 0; i < activities.Count; i++)
            {
                titles[columns.Activity.GetColumn(i, 0).Number] = activities[i] + " Time";
                titles[columns.Activity.GetColumn(i, 1).Number] = activities[i] + " Pos";
            }
            for (int i = 0; i < maxSplitsColumns; i++)
            {
                titles[columns.Split.GetColumn(i, 0).Number] = "ControlCode";
                titles[columns.Split.GetColumn(i, 1).Number] = "Split";
                titles[columns.Split.GetColumn(i, 2).Number] = "Points";
            }
            objCSV.Titles = titles;

            foreach (CourseClassResultsSet resultsSet in results.Keys)
            {
                foreach (EntryEvent result in results[resultsSet].ReturnValue)
                {
                    StoredResultAt resultAt = result.GetResultAt(results[resultsSet].InterimResultSettings);
                    string[] values = new string[objCSV.ColumnCount];

                    FillResultBaseColumnsEvent(columns, values, resultsSet.CourseClass, result, resultAt, results[resultsSet].InterimResultSettings);

                    if (includeActivities)
                    {
                        foreach (string activity in results[resultsSet].Activities)
                        {
                            ActivityTime activityTime = result.GetActivityTime(activity);

                            if (activityTime.TotalTime != null)
                            {
                                // Positions come from the shared activity list, so an activity
                                // uses the same columns for every class.
                                int activityPtr = activities.IndexOf(activity);
                                values[columns.Activity.GetColumn(activityPtr, 0).Number] = result.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, activityTime.TotalTime);
                                if (activityTime.Position != null && activityTime.Position.GotResult)
                                {
                                    values[columns.Activity.GetColumn(activityPtr, 1).Number] = activityTime.Position.PositionOrdinal.ToString();
                                }
                            }
                        }
                    }

                    StoredSplit[] splits = FilterSplits(resultsSet.CourseClass.CourseDetails, resultAt, includeAllSplits);
                    for (int i = 0; i < splits.Length; i++)
                    {
                        values[columns.Split.GetColumn(i, 0).Number] = splits[i].PublishedCode;
                        TimeSpan? split;
                        // With all splits included, each split writes its Elapsed value. Otherwise
                        // it writes its Total.
                        if (includeAllSplits)
                        {
                            split = splits[i].Elapsed;
                        }
                        else
                        {
                            split = splits[i].Total;
                        }
                        if (split != null)
                        {
                            values[columns.Split.GetColumn(i, 1).Number] = result.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, split);
                        }
                        // The points column is filled only for points courses.
                        if (result.Class.Course.ResultMethod == ResultMethod.Points)
                        {
                            values[columns.Split.GetColumn(i, 2).Number] = splits[i].Points.ToString();
                        }
                    }

                    // Tells how many split blocks are filled on this line. The rest stay empty.
                    values[columns.NumSplits.Number] = splits.Length.ToString();

                    objCSV.AddLine(values);
                }
            }
            return objCSV;
        }

        /// <summary>
        /// With includeAllSplits, every split is kept. Otherwise it drops splits with no control
        /// number or a published sequence of "*", splits at or before the start or after the
        /// finish, and the finish itself except on LiveEventMonitor courses. On LiveEventMonitor
        /// courses, numbered splits after the one matching LastSplitInterimResults are dropped even
        /// with includeAllSplits. That matching split is kept, because the flag is tested before it
        /// is set.
        /// </summary>
        private static StoredSplit[] FilterSplits(Course course, StoredResultAt resultAt, bool includeAllSplits)
        {
            List<StoredSplit> ret = new List<StoredSplit>();
            bool onLastLiveEventMonitorControl = false;
            foreach (StoredSplit split in resultAt.Splits)
            {
                bool allow = true;

                if (split.CourseControlNumber == null || split.PublishedSequence == "*")
                {
                    if (!includeAllSplits)
                    {
                        allow = false;
                    }
                }
                else
                {
                    if (!includeAllSplits)
                    {
                        if (split.CourseControlNumber <= CourseControl.StartControlNumber)
                        {
                            allow = false;
                        }
                        if (split.CourseControlNumber > CourseControl.FinishControlNumber)
                        {
                            allow = false;
                        }
                        if (course.ResultMethod != ResultMethod.LiveEventMonitor)
                        {
                            if (split.CourseControlNumber == CourseControl.FinishControlNumber)
                            {
                                allow = false;
                            }
                        }
                    }

                    // The flag is set only after the current split is judged, so only later splits
                    // are affected.
                    if (course.ResultMethod == ResultMethod.LiveEventMonitor)
                    {
                        if (onLastLiveEventMonitorControl)
                        {
                            allow = false;
                        }
                        else
                        {
                            if (resultAt.LastSplitInterimResults != null)
                            {
                                if (resultAt.LastSplitInterimResults.Value.CourseControlNumber == split.CourseControlNumber)
                                {
                                    onLastLiveEventMonitorControl = true;
                                }
                            }
                        }
                    }
                }

                if (allow)
                {
                    ret.Add(split);
                }
            }
            return ret.ToArray();
        }

        #endregion

        #region Export Stage Times
        /// <summary>
        /// Adds liaison excess, total stage runs, five placeholders, a two-column block (time,
        /// position) per stage key, and one penalty column per stage name.
        /// </summary>
        private class StageTimeResultsColumns : ResultsColumnsBase
        {
            public StageTimeResultsColumns(CombinedEvent combinedEvent, bool includeCustomFields, int numberRunCols, int numberPenaltyCols)
                : base(combinedEvent, includeCustomFields)
            {
                LiaisonExcess = new Column(columns);
                TotalStageRuns = new Column(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                StageTime = new RepeatingColumnPattern(columns, numberRunCols, 2);
                StagePenalty = new RepeatingColumn(columns, numberPenaltyCols);
            }

            public Column LiaisonExcess { get; private set; }
            public Column TotalStageRuns { get; private set; }
            public RepeatingColumnPattern StageTime { get; private set; }
            public RepeatingColumn StagePenalty { get; private set; }
        }

        /// <summary>
        /// Collects results with their stage time keys for each set, then forms the union of stage
        /// names and keys. Keys are sorted by their stage's position in the name list, then by run
        /// number (numbered runs before unnumbered), then by key type, and each key gets a time and
        /// position block.
        /// </summary>
        public static CSV ExportStageTimes(Event eventObj, ICourseClass[] courseClasses, InterimResultSettings interimResultSettings, bool categoryResults, EligibilityFieldResult eligibility, bool handicapResults, bool includeCustomFields, bool includeSectorTimes)
        {
            Dictionary<CourseClassResultsSet, EntryEventResults> results = new Dictionary<CourseClassResultsSet, EntryEventResults>();
            foreach (CourseClassResultsSet resultsSet in CourseClassResultsSet.GetResultsSets(courseClasses, categoryResults))
            {
                EntryEvent[] entries = resultsSet.CourseClass.GetEntries(null);
                EntryEvent[] entriesFilteredCategories = Entry.FilterCategories(entries, resultsSet.Categories);
                results.Add(
                    resultsSet,
                    EntryEvent.GetResults(
                        resultsSet.CourseClass,
                        resultsSet.Categories,
                        eligibility,
                        null,
                        handicapResults,
                        false,
                        false,
                        interimResultSettings,
                        CalcLegPositions.No,
                        false,
                        false,
                        delegate (InterimResultSettings resolvedInterimResultSettings)
                        {
                            // GetResults calls this with its resolved interim settings to get the
                            // stage keys for the set's entries in the filtered categories.
                            return StageTimeKey.GetKeysDetail(resultsSet.CourseClass, resolvedInterimResultSettings, entriesFilteredCategories, false, includeSectorTimes);
                        },
                        false,
                        false,
                        null,
                        false,
                        null,
                        null,
                        CompetitiveFlags.Results,
                        entries));
            }

            List<Course> distinctCourses = new List<Course>();
            List<string> stageNames = new List<string>();
            List<StageTimeKey> stageTimeKeys = new List<StageTimeKey>();
            foreach (CourseClassResultsSet resultsSet in results.Keys)
            {
                if (!distinctCourses.Contains(resultsSet.CourseClass.CourseDetails))
                {
                    distinctCourses.Add(resultsSet.CourseClass.CourseDetails);
                }
                foreach (StageTimeKey stageKey in results[resultsSet].StageTimeKeys)
                {
                    if (!stageNames.Contains(stageKey.StageName))
                    {
                        stageNames.Add(stageKey.StageName);
                    }
                    if (!stageTimeKeys.Contains(stageKey))
                    {
                        stageTimeKeys.Add(stageKey);
                    }
                }
            }
            string[] stages = stageNames.ToArray();
            StageTimeKey[] stageKeys = stageTimeKeys.ToArray();
            // Stage names are sorted alphabetically only when several distinct courses take part.
            // With one course they keep first-seen order.
            if (distinctCourses.Count > 1)
            {
                Array.Sort(stages);
            }
            // For example, keys for one stage with runs 2, none and 1 sort as run 1, run 2, then
            // the unnumbered key.
            Array.Sort(stageKeys, delegate (StageTimeKey x, StageTimeKey y)
            {
                int ret = Array.IndexOf(stages, x.StageName).CompareTo(Array.IndexOf(stages, y.StageName));
                if (ret == 0)
                {
                    if ((x.RunNumber == null) && (y.RunNumber == null))
                    {
                        ret = 0;
                    }
                    else if ((x.RunNumber != null) && (y.RunNumber == null))
                    {
                        ret = -1;
                    }
                    else if ((x.RunNumber == null) && (y.RunNumber != null))
                    {
                        ret = 1;
                    }
                    else
                    {
                        ret = x.RunNumber.Value.CompareTo(y.RunNumber.Value);
                    }
                }
                if (ret == 0)
                {
                    ret = x.KeyType.CompareTo(y.KeyType);
                }
                return ret;
            });


            StageTimeResultsColumns columns = new StageTimeResultsColumns(eventObj.CombinedEvent, includeCustomFields, stageKeys.Length, stages.Length);
            CSV objCSV = new CSV(columns.NumberColumns);

            string[] titles = columns.Titles;
            for (int i = 0; i < stageKeys.Length; i++)
            {
                titles[columns.StageTime.GetColumn(i, 0).Number] = stageKeys[i].Title + " Time";
                titles[columns.StageTime.GetColumn(i, 1).Number] = stageKeys[i].Title + " Pos";
            }
            for (int i = 0; i < stages.Length; i++)
            {
                titles[columns.StagePenalty.Columns[i].Number] = "Penalty " + stages[i];
            }
            objCSV.Titles = titles;

            foreach (CourseClassResultsSet resultsSet in results.Keys)
            {
                foreach (EntryEvent result in results[resultsSet].ReturnValue)
                {
                    StoredResultAt resultAt = result.GetResultAt(results[resultsSet].InterimResultSettings);
                    string[] values = objCSV.CreateLineTemplate();

                    FillResultBaseColumnsEvent(columns, values, resultsSet.CourseClass, result, resultAt, results[resultsSet].InterimResultSettings);

                    if (resultAt.LiaisonExcess != TimeSpan.Zero)
                    {
                        values[columns.LiaisonExcess.Number] = resultsSet.CourseClass.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, resultAt.LiaisonExcess);
                    }

                    for (int i = 0; i < stageKeys.Length; i++)
                    {
                        StageTimeKey key = stageKeys[i];
                        // Filled only when this set has the key, so classes without that stage
                        // leave those columns empty.
                        if (Array.Exists(results[resultsSet].StageTimeKeys, delegate (StageTimeKey findKey)
                            {
                                return findKey == key;
                            }))
                        {
                            values[columns.StageTime.GetColumn(i, 0).Number] = result.StageTimes.ResultForDisplay(key);
                            if (key.ShowPositions && result.StageTimes.GetPosition(key) != null && result.StageTimes.GetPosition(key).GotResult)
                            {
                                values[columns.StageTime.GetColumn(i, 1).Number] = result.StageTimes.GetPosition(key).PositionOrdinal.ToString();
                            }
                        }
                    }

                    // Runs completed are summed over all stage names of the course.
                    int stageRuns = 0;
                    foreach (string stageName in resultsSet.CourseClass.CourseDetails.StageNames)
                    {
                        stageRuns += result.StageTimes.RunsCompleted(stageName);
                    }
                    values[columns.TotalStageRuns.Number] = stageRuns.ToString();

                    for (int i = 0; i < stages.Length; i++)
                    {
                        // Penalties are looked up per stage name as manual second values, and only
                        // present values are written.
                        ManualValueSeconds penalty = result.GetManualValue(ManualValuePrototype.StagePenaltyName(stages[i])) as ManualValueSeconds;
                        if (penalty != null)
                        {
                            values[columns.StagePenalty.Columns[i].Number] = resultsSet.CourseClass.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, penalty.ValueAsTimeSpan);
                        }
                    }

                    objCSV.AddLine(values);
                }
            }
            return objCSV;
        }
        #endregion Export Stage Times

        #region Export Combined Event Results
        /// <summary>
        /// Base columns in New order, then competitive and result columns, five placeholders,
        /// custom fields without a minimum, and a three-column block (result, time, position) per
        /// event in the output.
        /// </summary>
        private class CombinedEventResultsColumns : CSVColumnsBase
        {
            public CombinedEventResultsColumns(CombinedEvent combinedEvent, bool includeCustomFields, int eventsToOutput)
                : base(combinedEvent, ColumnOrder.New)
            {
                NonCompetitive = new Column(columns);
                Handicap = new Column(columns);
                EntrySystemIDs = new Column(columns);
                Eligibility = new Column(columns);
                GenderDOB = new Column(columns);
                CombinedResult = new Column(columns);
                TotalTime = new Column(columns);
                Position = new Column(columns);
                HandicapResult = new Column(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                CreateCustomFields(includeCustomFields, 0);
                Event = new RepeatingColumnPattern(columns, eventsToOutput, 3);
            }

            public Column CombinedResult { get; private set; }
            public Column TotalTime { get; private set; }
            public Column Position { get; private set; }
            public Column HandicapResult { get; private set; }
            public RepeatingColumnPattern Event { get; private set; }
        }

        /// <summary>
        /// Writes one line per combined result of each class set. The event columns use the order
        /// from GetEventsForResults. Each class's event results are placed by matching EventIndex,
        /// so events a class does not include stay empty.
        /// </summary>
        public static CSV ExportCombinedEventResults(Event eventUpTo, bool onlyCompetedAllEvents, CombinedEventClassResultsSet[] resultsSets, EligibilityFieldResult eligibility, bool handicapResults, bool includeCustomFields)
        {
            CombinedEventClass.CombinedEventEventForResults[] eventsToOutput = CombinedEventClass.GetEventsForResults(eventUpTo);
            CombinedEventResultsColumns columns = new CombinedEventResultsColumns(eventUpTo.CombinedEvent, includeCustomFields, eventsToOutput.Length);
            CSV objCSV = new CSV(columns.NumberColumns);

            string[] titles = columns.Titles;
            for (int eventToOutputPtr = 0; eventToOutputPtr < eventsToOutput.Length; eventToOutputPtr++)
            {
                string eventTitle;
                // The title is the override if set, then the short combined-results title, then
                // the event name.
                if (!string.IsNullOrEmpty(eventsToOutput[eventToOutputPtr].TitleOverride))
                {
                    eventTitle = eventsToOutput[eventToOutputPtr].TitleOverride;
                }
                else if (!string.IsNullOrEmpty(eventsToOutput[eventToOutputPtr].Event.Config.EventTitleShortForCombinedResults))
                {
                    eventTitle = eventsToOutput[eventToOutputPtr].Event.Config.EventTitleShortForCombinedResults;
                }
                else
                {
                    eventTitle = eventsToOutput[eventToOutputPtr].Event.Name;
                }
                titles[columns.Event.GetColumn(eventToOutputPtr, 0).Number] = eventTitle + " Result";
                titles[columns.Event.GetColumn(eventToOutputPtr, 1).Number] = eventTitle + " Time";
                titles[columns.Event.GetColumn(eventToOutputPtr, 2).Number] = eventTitle + " Position";
            }
            objCSV.Titles = titles;

            foreach (CombinedEventClassResultsSet resultsSet in resultsSets)
            {
                foreach (CombinedEventResult result in CombinedEventResult.CalcResults(resultsSet.CombinedEventClass, resultsSet.Categories, eligibility, onlyCompetedAllEvents, handicapResults, null, false, false, null, null, CompetitiveFlags.Results, null, false).ReturnValue)
                {
                    string[] values = new string[objCSV.ColumnCount];

                    FillBaseColumnsEntry(columns, values, result.Entry);
                    values[columns.CourseClass.Number] = resultsSet.CombinedEventClass.Name;

                    // Did not start when no event was attended, did not finish when the result is
                    // not OK across all events, and otherwise the overall result display.
                    if (!result.AttendedAnyEvent)
                    {
                        values[columns.CombinedResult.Number] = DisqReasonHelper.StandardCodeToString(StandardCode.DidNotStart);
                    }
                    else if (!result.OKOverallAllEvents)
                    {
                        values[columns.CombinedResult.Number] = DisqReasonHelper.StandardCodeToString(StandardCode.DidNotFinish);
                    }
                    else
                    {
                        values[columns.CombinedResult.Number] = result.OverallResultDisplay(false, null);
                    }

                    TimeSpan? totaltime = result.TotalTime();
                    if (totaltime != null)
                    {
                        values[columns.TotalTime.Number] = eventUpTo.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, totaltime);
                    }

                    // "N" when the result is competitive for results, otherwise "Y".
                    values[columns.NonCompetitive.Number] = result.GetCompetitive(CompetitiveFlags.Results) ? "N" : "Y";

                    if (result.Position != null && result.Position.GotResult)
                    {
                        values[columns.Position.Number] = result.Position.PositionOrdinal.ToString();
                    }

                    if (result.Entry.Handicap != null)
                    {
                        values[columns.Handicap.Number] = result.Entry.Handicap.Value.ToString();
                        values[columns.HandicapResult.Number] = result.OverallResultDisplay(true, null);
                    }

                    for (int eventToOutputPtr = 0; eventToOutputPtr < eventsToOutput.Length; eventToOutputPtr++)
                    {
                        // The class's own event list can differ from the output order, so the
                        // match is by EventIndex, and the class-local index eventChecking is used
                        // for result lookups.
                        for (int eventChecking = 0; eventChecking < resultsSet.CombinedEventClass.EventDetails.Length; eventChecking++)
                        {
                            if (eventsToOutput[eventToOutputPtr].EventIndex == resultsSet.CombinedEventClass.EventDetails[eventChecking].EventIndex &&
                                result.EventResult(eventChecking) != null)
                            {
                                values[columns.Event.GetColumn(eventToOutputPtr, 0).Number] = result.EventResultDisplay(false, eventChecking);
                                if (resultsSet.CombinedEventClass.TotalTimeColumnApplies)
                                {
                                    values[columns.Event.GetColumn(eventToOutputPtr, 1).Number] = eventUpTo.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, result.EventResult(eventChecking).Result.TotalTime);
                                }
                                if (resultsSet.CombinedEventClass.ShowPosition && result.EventPosition(eventChecking) != null && result.EventPosition(eventChecking).GotResult)
                                {
                                    values[columns.Event.GetColumn(eventToOutputPtr, 2).Number] = result.EventPosition(eventChecking).PositionOrdinal.ToString();
                                }
                            }
                        }
                    }

                    objCSV.AddLine(values);
                }
            }

            return objCSV;
        }
        #endregion Export Combined Event Results

        #region Export Relay Team Results
        /// <summary>
        /// Results layout without custom fields. The bib column is titled "Team Number", and a
        /// four-column block per leg follows: name, class, time and position.
        /// </summary>
        private class RelayResultsColumns : ResultsColumnsBase
        {
            public RelayResultsColumns(CombinedEvent combinedEvent, int maxLegs)
                : base(combinedEvent, false)
            {
                Leg = new RepeatingColumnPattern(columns, maxLegs, 4);
            }

            protected override string ColumnTitle(Column col)
            {
                if (col.Number == BibNumber.Number)
                {
                    return "Team Number";
                }
                return base.ColumnTitle(col);
            }

            public RepeatingColumnPattern Leg { get; private set; }
        }

        /// <summary>
        /// Sizes the leg blocks from the class with the most legs. It then writes one line per
        /// team, with team details, the race time, the competitive flag, the position, and the
        /// name, class, time or disqualification reason, and position of each leg.
        /// </summary>
        public static CSV ExportRelayResults(Event eventObj, RelayClass[] relayClasses, bool categoryResults)
        {
            int maxLegs = 0;
            foreach (RelayClass relayClass in relayClasses)
            {
                maxLegs = Math.Max(maxLegs, relayClass.NumLegs);
            }

            RelayResultsColumns columns = new RelayResultsColumns(eventObj.CombinedEvent, maxLegs);
            CSV outputCsv = new CSV(columns.NumberColumns);

            string[] titles = columns.Titles;
            for (int leg = 1; leg <= maxLegs; leg++)
            {
                string title = "Leg" + leg.ToString();
                titles[columns.Leg.GetColumn(leg - 1, 0).Number] = title + "Name";
                titles[columns.Leg.GetColumn(leg - 1, 1).Number] = title + "CourseClass";
                titles[columns.Leg.GetColumn(leg - 1, 2).Number] = title + "Time";
                titles[columns.Leg.GetColumn(leg - 1, 3).Number] = title + "Position";
            }
            outputCsv.Titles = titles;

            foreach (RelayClassResultsSet resultsSet in RelayClassResultsSet.GetResultsSets(relayClasses, categoryResults, null))
            {
                foreach (RelayTeam result in RelayTeam.GetResults(resultsSet.RelayClass, resultsSet.Categories, null, resultsSet.InterimResultSettings, true, false, null).ReturnValue)
                {
                    string[] values = outputCsv.CreateLineTemplate();

                    values[columns.BibNumber.Number] = result.TeamNumber.ToString();
                    values[columns.Name.Number] = result.TeamName;
                    values[columns.Category.Number] = result.Category;
                    values[columns.Club.Number] = result.Club;
                    values[columns.Country.Number] = result.Country;
                    values[columns.CourseClass.Number] = resultsSet.RelayClass.Name;
                    if (result.GetResultTime(resultsSet.InterimResultSettings) != null)
                    {
                        values[columns.RaceTime.Number] = resultsSet.RelayClass.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, result.GetResultTime(resultsSet.InterimResultSettings));
                    }
                    values[columns.NonCompetitive.Number] = result.NonCompetitive ? "Y" : "N";
                    if (result.Position != null && result.Position.GotResult)
                    {
                        values[columns.Position.Number] = result.Position.PositionOrdinal.ToString();
                    }

                    for (int leg = 1; leg <= resultsSet.RelayClass.NumLegs; leg++)
                    {
                        EntryEvent entry = result.GetResultForLegNumber(leg);
                        values[columns.Leg.GetColumn(leg - 1, 0).Number] = entry.Entry.NameForDisplay;
                        values[columns.Leg.GetColumn(leg - 1, 1).Number] = entry.Class.Name;
                        // Time and position are written only when the leg has result data. A
                        // disqualified leg shows its reason in the time column and no position.
                        if (entry.GotResultData)
                        {
                            if (!entry.Result.Disq)
                            {
                                values[columns.Leg.GetColumn(leg - 1, 2).Number] = resultsSet.RelayClass.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, entry.Result.TotalTime);
                                if (entry.Position != null && entry.Position.GotResult)
                                {
                                    values[columns.Leg.GetColumn(leg - 1, 3).Number] = entry.Position.PositionOrdinal.ToString();
                                }
                            }
                            else
                            {
                                values[columns.Leg.GetColumn(leg - 1, 2).Number] = entry.Result.DisqReason;
                            }
                        }
                    }

                    outputCsv.AddLine(values);
                }
            }

            return outputCsv;
        }
        #endregion Export Relay Team Results

        #region Export Individual Lap Results
        /// <summary>
        /// Adds an optional competitors column, total laps and total time, then one block per lap
        /// column holding the lap time, plus the competitor when representation is included.
        /// </summary>
        private class LapsResultsColumns : ResultsColumnsBase
        {
            public LapsResultsColumns(CombinedEvent combinedEvent, bool includeCustomFields, bool includeCompetitorRepresentation, int numLapsColumns)
                : base(combinedEvent, includeCustomFields)
            {
                if (includeCompetitorRepresentation)
                {
                    Competitors = new Column(columns);
                }
                TotalLaps = new Column(columns);
                TotalTime = new Column(columns);
                Laps = new RepeatingColumnPattern(columns, numLapsColumns, includeCompetitorRepresentation ? 2 : 1);
            }

            public Column Competitors { get; private set; }
            public Column TotalLaps { get; private set; }
            public Column TotalTime { get; private set; }
            public RepeatingColumnPattern Laps { get; private set; }
        }

        /// <summary>
        /// Exports only classes whose result method is laps. The number of lap columns is the sum,
        /// over lap section names, of the most laps any result has in that section, and
        /// LapSectionHelper maps each column index to a section and lap.
        /// </summary>
        public static CSV ExportLaps(Event eventObj, bool includeCustomFields, bool includeCompetitorRepresentation)
        {
            Dictionary<string, int> maxLapsInEachSection = new Dictionary<string, int>();
            Dictionary<Class, EntryEvent[]> lapsResultsByClass = new Dictionary<Class, EntryEvent[]>();
            foreach (Class resultClass in Class.GetClassesForEvent(eventObj))
            {
                if (resultClass.Course.ResultMethod == ResultMethod.Laps)
                {
                    for (int iSection = 0; iSection < resultClass.Course.OnlyVariant.NumberLapSections; iSection++)
                    {
                        // A null section name becomes the empty key, so unnamed sections in
                        // different classes share one set of columns.
                        string thisLapSectionName = resultClass.Course.OnlyVariant.LapSectionNameForReporting(iSection) ?? string.Empty;
                        if (!maxLapsInEachSection.ContainsKey(thisLapSectionName))
                        {
                            maxLapsInEachSection.Add(thisLapSectionName, 0);
                        }
                    }

                    lapsResultsByClass.Add(resultClass, EntryEvent.GetResults(resultClass, null, null, null, false, false, false, null, CalcLegPositions.No, false, false, null, false, false, null, false, null, null, CompetitiveFlags.Results, null).ReturnValue);
                    foreach (EntryEvent result in lapsResultsByClass[resultClass])
                    {
                        LapSectionHelper.CalcMaxLapsInEachSection(maxLapsInEachSection, result.Result);
                    }
                }
            }
            // For example, an unnamed section with a maximum of 5 laps and a "Night" section with
            // a maximum of 3 give 8 lap columns.
            int numLaps = 0;
            foreach (int lapsInSection in maxLapsInEachSection.Values)
            {
                numLaps += lapsInSection;
            }

            LapsResultsColumns columns = new LapsResultsColumns(eventObj.CombinedEvent, includeCustomFields, includeCompetitorRepresentation, numLaps);
            CSV outputCsv = new CSV(columns.NumberColumns);

            string[] titles = columns.Titles;
            for (int i = 0; i < numLaps; i++)
            {
                string colTitle = LapSectionHelper.LapColumnTitle(maxLapsInEachSection, i);
                titles[columns.Laps.GetColumn(i, 0).Number] = colTitle;
                if (includeCompetitorRepresentation)
                {
                    titles[columns.Laps.GetColumn(i, 1).Number] = colTitle + " Competitor";
                }
            }
            outputCsv.AddLine(titles);

            foreach (Class resultClass in lapsResultsByClass.Keys)
            {
                foreach (EntryEvent result in lapsResultsByClass[resultClass])
                {
                    string[] values = outputCsv.CreateLineTemplate();

                    FillResultBaseColumnsEvent(columns, values, resultClass, result, result.Result, null);
                    if (includeCompetitorRepresentation)
                    {
                        List<string> compRepresentations = new List<string>();
                        foreach (Competitor competitor in result.Entry.Competitors)
                        {
                            compRepresentations.Add(competitor.CompetitorRepresentation(true));
                        }
                        // Competitor representations are joined with '/' in competitor order.
                        values[columns.Competitors.Number] = string.Join("/", compRepresentations.ToArray());
                    }
                    values[columns.TotalLaps.Number] = result.Result.LapsScore.ToString();
                    values[columns.TotalTime.Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, result.Result.TotalTime);

                    for (int i = 0; i < numLaps; i++)
                    {
                        StoredSplit? lapSplit = LapSectionHelper.GetLapSplit(maxLapsInEachSection, result.Result, i);
                        if (lapSplit != null)
                        {
                            values[columns.Laps.GetColumn(i, 0).Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, lapSplit.Value.LapTime);
                            if (includeCompetitorRepresentation)
                            {
                                values[columns.Laps.GetColumn(i, 1).Number] = lapSplit.Value.CompetitorRepresentation;
                            }
                        }
                    }

                    outputCsv.AddLine(values);
                }
            }

            return outputCsv;
        }
        #endregion Export Individual Lap Results

        /// <summary>
        /// Null or empty input gives an empty array, meaning no values rather than one empty value.
        /// Otherwise it splits on each character of split and keeps empty parts, so "a~~b" gives
        /// "a", "", "b".
        /// </summary>
        private static string[] SplitImportField(string input, string split)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new string[0];
            }
            return input.Split(split.ToCharArray());
        }
    }
}
