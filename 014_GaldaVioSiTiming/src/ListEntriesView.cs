/*
 * Builds the entries search screen for the event held in the data cache. Filter controls feed
 * DoSearch, which fills up to three grids: relay teams for relay events, then either one row per
 * entry across the combined event or one row per entry event on this event. OpenViewShowData loads
 * event-dependent dropdowns, filter options and column layouts each time the view opens.
 * ConfigureEventOrAllEvents then picks which controls and grids are visible. RefillSortBy offers
 * only the sort orders that the visible grid's comparer factory can handle. Drill-down handlers
 * pass the picked row to a child view.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using EligibilityConfig = GaldaVio.SiTimingBase.EligibilityConfig;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Holds every control as a field created once in DelayedBuild. The column layouts
    /// entryMasterColumns and relayTeamColumns are rebuilt in OpenViewShowData for the current
    /// event, so DoSearch and the column helper methods depend on that having run first. The three
    /// column-layout classes and the helper methods share column numbers through the Column
    /// objects: title, width, alignment, visibility and value helpers all compare a column number
    /// against those objects, in the same order.
    /// </summary>
    public class ListEntriesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISearchView, IClearView
    {
        /// <summary>
        /// Choices for the maximum-rows dropdown, in display order. DelayedBuild turns int.MaxValue
        /// into the "All" item, and the cap check in DoSearch can never stop a list at that size.
        /// The smallest choice is 50, which DoSearch relies on when it treats a single row as a
        /// single match.
        /// </summary>
        private static readonly int[] EntriesListSizes = new int[] { 50, 100, 200, 500, 1000, int.MaxValue };

        /// <summary>
        /// Preset filters handed in through SetSearchCriteria. OpenViewStartAction copies every
        /// value that is non-null or non-empty into its control, runs one search, then discards the
        /// object so later opens start from a plain reset. Each argument is optional, and a null
        /// leaves that control at its reset value.
        /// </summary>
        public class SearchCriteria
        {
            public SearchCriteria(string club = null, string country = null, ResultStatus? resultStatus = null, EventFilterOptions? eventFilterOption = null)
            {
                this.Club = club;
                this.Country = country;
                this.ResultStatus = resultStatus;
                this.EventFilterOption = eventFilterOption;
            }

            public string Club { get; private set; }

            public string Country { get; private set; }

            public ResultStatus? ResultStatus { get; private set; }

            public EventFilterOptions? EventFilterOption { get; private set; }
        }

        /// <summary>
        /// Wraps one entry for the entry-per-row grid so that its entry events are read at most
        /// once per search. Sorting, per-event cell values and the relay team, club and country
        /// lookups all share the cached list.
        /// </summary>
        private class EntryMasterWithEntryEvents
        {
            private Entry entryMaster;
            /// <summary>
            /// Null until LazyLoadIfNeeded runs. After loading, an empty list is a valid state that
            /// means the entry has no entry events, and it is not reloaded.
            /// </summary>
            private List<EntryEvent> entryEvents;

            public EntryMasterWithEntryEvents(Entry entryMaster)
            {
                this.entryMaster = entryMaster;
            }

            public Entry EntryMaster
            {
                get { return this.entryMaster; }
            }

            /// <summary>
            /// Collects the entry's entry events for each event of its combined event, appending
            /// event by event, so the list follows the combined event's event order. The null test
            /// makes this run only once per wrapper.
            /// </summary>
            private void LazyLoadIfNeeded()
            {
                if (this.entryEvents == null)
                {
                    this.entryEvents = new List<EntryEvent>();
                    foreach (Event eventObj in this.entryMaster.CombinedEvent.Events)
                    {
                        this.entryEvents.AddRange(EntryEvent.GetForEntryMaster(this.entryMaster, eventObj));
                    }
                }
            }

            /// <summary>
            /// Scans the cached entry events and returns the first whose key equals key by ==.
            /// Returns null when the entry has no entry event for that key; EntryMasterColumnValue
            /// then shows empty cells for that event's block.
            /// </summary>
            public EntryEvent GetEntryEvent(EntryEventKey key)
            {
                this.LazyLoadIfNeeded();
                foreach (EntryEvent entryEvent in this.entryEvents)
                {
                    if (entryEvent.EntryEventKey == key)
                    {
                        return entryEvent;
                    }
                }
                return null;
            }

            /// <summary>
            /// For relay combined events the team comes from the first cached entry event. It is
            /// null for non-relay events and for a relay entry with no entry events.
            /// EntryMasterColumnValue reads TeamNumber and TeamName from it only after checking
            /// IsRelay. Compare reads it whenever the event is a relay.
            /// </summary>
            public RelayTeam RelayTeam
            {
                get
                {
                    this.LazyLoadIfNeeded();
                    if (this.EntryMaster.CombinedEvent.IsRelay && this.entryEvents.Count > 0)
                    {
                        return this.entryEvents[0].RelayTeam;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// A relay entry reports its team's club, taken through the first entry event, instead
            /// of its own. A non-relay entry, or a relay entry without entry events, reports the
            /// entry's own club. Both the Club sort and the Club column read this value, so sort
            /// order and displayed club agree.
            /// </summary>
            public string Club
            {
                get
                {
                    this.LazyLoadIfNeeded();
                    if (this.EntryMaster.CombinedEvent.IsRelay && this.entryEvents.Count > 0)
                    {
                        return this.entryEvents[0].RelayTeam.Club;
                    }
                    else
                    {
                        return this.EntryMaster.Club;
                    }
                }
            }

            /// <summary>
            /// Follows the same rule as Club: a relay entry takes its team's country from the first
            /// entry event, and any other entry uses its own country.
            /// </summary>
            public string Country
            {
                get
                {
                    this.LazyLoadIfNeeded();
                    if (this.EntryMaster.CombinedEvent.IsRelay && this.entryEvents.Count > 0)
                    {
                        return this.entryEvents[0].RelayTeam.Country;
                    }
                    else
                    {
                        return this.EntryMaster.Country;
                    }
                }
            }
        }

        /// <summary>
        /// Orders wrapped entries for the entry-per-row grid. The constructor decides whether a
        /// sort order is usable for the event and which underlying sorters to hold. Compare applies
        /// the keys in a fixed sequence, and each key only breaks ties that the earlier keys left.
        /// </summary>
        private class EntryMasterWithEntryEventsComparer : IComparer<EntryMasterWithEntryEvents>
        {
            private Event eventObj;
            private ListEntriesView.SortOrder sortOrder;
            private bool canCompare;
            private IComparer<Entry> entryMasterComparer;
            private IComparer<RelayTeam> relayTeamComparer;

            /// <summary>
            /// Returns null when the event cannot be sorted in the requested order. RefillSortBy
            /// uses that null to keep the order out of the Sort by list, so only orders with a
            /// comparer reach Array.Sort in DoSearch.
            /// </summary>
            public static EntryMasterWithEntryEventsComparer GetComparer(Event eventObj, ListEntriesView.SortOrder sortOrder)
            {
                EntryMasterWithEntryEventsComparer comparer = new EntryMasterWithEntryEventsComparer(eventObj, sortOrder);
                if (comparer.canCompare)
                {
                    return comparer;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// canCompare is set only in branches that configure a sorter. SiCard, Course, Class,
            /// StartTime and DownloadTime have no case, so they are never offered for this grid.
            /// For BibNumber, relay events sort by team number. A non-relay event needs bib numbers
            /// to apply to the combined event, and then sorts by bib with name as the tie-break.
            /// </summary>
            private EntryMasterWithEntryEventsComparer(Event eventObj, ListEntriesView.SortOrder sortOrder)
            {
                this.eventObj = eventObj;
                this.sortOrder = sortOrder;
                switch (sortOrder)
                {
                    case ListEntriesView.SortOrder.BibNumber:
                        if (eventObj.IsRelay)
                        {
                            this.relayTeamComparer = new RelayTeam.RelayTeamSorter(eventObj, RelayTeam.SortOrder.TeamNumber);
                            this.canCompare = true;
                        }
                        else if (eventObj.CombinedEvent.BibNumberApplies(false))
                        {
                            this.entryMasterComparer = new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.BibNumber, Entry.SortOrder.Name);
                            this.canCompare = true;
                        }
                        break;
                    case ListEntriesView.SortOrder.Name:
                        this.entryMasterComparer = new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.Name);
                        this.canCompare = true;
                        break;
                    case ListEntriesView.SortOrder.RelayClass:
                        if (eventObj.IsRelay)
                        {
                            this.relayTeamComparer = new RelayTeam.RelayTeamSorter(eventObj, RelayTeam.SortOrder.RelayClass, RelayTeam.SortOrder.TeamNumber);
                            this.canCompare = true;
                        }
                        break;
                    case ListEntriesView.SortOrder.Club:
                        // The club ordering itself happens in Compare through the Club strings.
                        // The name sorter set here only orders entries within the same club, and
                        // it exists only when the combined event has a club type.
                        if (eventObj.CombinedEvent.ClubType != null)
                        {
                            this.entryMasterComparer = new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.Name);
                            this.canCompare = true;
                        }
                        break;
                    case ListEntriesView.SortOrder.Category:
                        if (eventObj.CombinedEvent.CategoryType != null)
                        {
                            this.entryMasterComparer = new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.Category, Entry.SortOrder.Name);
                            this.canCompare = true;
                        }
                        break;
                }
            }

            /// <summary>
            /// Chains up to four keys: the club string (Club order only), the relay team sorter,
            /// the entry sorter, and for relays the member's entry number within its team. Example
            /// for a relay sorted by BibNumber: two members of team 12 tie on team number, and no
            /// entry sorter is set, so their entry numbers in team 12 decide which comes first.
            /// </summary>
            public int Compare(EntryMasterWithEntryEvents x, EntryMasterWithEntryEvents y)
            {
                int result = 0;
                switch (this.sortOrder)
                {
                    case ListEntriesView.SortOrder.Club:
                        // string.CompareTo compares using the current culture, so club order
                        // follows culture rules rather than raw character codes.
                        result = x.Club.CompareTo(y.Club);
                        break;
                }
                if (result == 0 && this.relayTeamComparer != null)
                {
                    result = this.relayTeamComparer.Compare(x.RelayTeam, y.RelayTeam);
                }
                if (result == 0 && this.entryMasterComparer != null)
                {
                    result = this.entryMasterComparer.Compare(x.EntryMaster, y.EntryMaster);
                }
                // This last tie-break applies to every relay order. It keeps members of the same
                // team in entry-number order when all earlier keys tie.
                if (result == 0 && this.eventObj.IsRelay)
                {
                    result = x.RelayTeam.GetEntryNumber(x.EntryMaster).CompareTo(y.RelayTeam.GetEntryNumber(y.EntryMaster));
                }
                return result;
            }
        }

        /// <summary>
        /// Column layout for the entry-per-row grid: eight fixed columns, then a block of per-event
        /// columns repeated once for each EntryEventKey of the combined event. The helper methods
        /// first ask IsEntryEventColumn and only then compare against the fixed columns.
        /// </summary>
        private class EntryMasterColumns : ColumnsBase
        {
            private EntryEventKey[] entryEventKeys;
            /// <summary>
            /// Repeats a pattern with one slot per EntryEventColumnType value, once for each key in
            /// entryEventKeys.
            /// </summary>
            private RepeatingColumnPattern entryEvents;

            /// <summary>
            /// The decoded meaning of one repeating column: the event key whose block it belongs
            /// to, and which per-event value it shows.
            /// </summary>
            public class EntryEventColumnDetail
            {
                public EntryEventColumnDetail(EntryEventKey entryEventKey, EntryEventColumnType entryEventColumnType)
                {
                    this.EntryEventKey = entryEventKey;
                    this.EntryEventColumnType = entryEventColumnType;
                }

                public EntryEventKey EntryEventKey { get; private set; }

                public EntryEventColumnType EntryEventColumnType { get; private set; }
            }

            /// <summary>
            /// Member order matters. GetEntryEventColumnDetail casts the pattern position straight
            /// to this enum, so reordering the members changes which value appears under which
            /// title.
            /// </summary>
            public enum EntryEventColumnType
            {
                CourseClass,
                EntryEventBibNumber,
                NonCompetitive,
                Result,
            }

            /// <summary>
            /// DelayedBuild calls this with an empty key array, only to create the grid.
            /// OpenViewShowData calls it again with the combined event's keys and then redimensions
            /// the grid to the new NumberColumns.
            /// </summary>
            public EntryMasterColumns(EntryEventKey[] entryEventKeys)
                : base(false)
            {
                this.entryEventKeys = entryEventKeys;
                this.Name = new Column(this.columns);
                this.BibNumber = new Column(this.columns);
                this.RelayTeamNumber = new Column(this.columns);
                this.Category = new Column(this.columns);
                this.Eligibility = new Column(this.columns);
                this.RelayTeamName = new Column(this.columns);
                this.Club = new Column(this.columns);
                this.Country = new Column(this.columns);
                // The pattern width is the enum's value count, four here. Adding an
                // EntryEventColumnType member therefore widens every repeated block, and every
                // switch over the enum then needs a case for it.
                this.entryEvents = new RepeatingColumnPattern(this.columns, this.entryEventKeys.Length, Enum.GetValues(typeof(EntryEventColumnType)).Length);
            }

            public Column Name { get; private set; }

            public Column BibNumber { get; private set; }

            public Column RelayTeamNumber { get; private set; }

            public Column Category { get; private set; }

            public Column Eligibility { get; private set; }

            public Column RelayTeamName { get; private set; }

            public Column Club { get; private set; }

            public Column Country { get; private set; }

            /// <summary>
            /// True when columnNo falls inside the repeated per-event block. Each helper tests this
            /// first, before comparing columnNo with the fixed columns.
            /// </summary>
            public bool IsEntryEventColumn(int columnNo)
            {
                return this.entryEvents.ContainsColumnNo(columnNo);
            }

            /// <summary>
            /// Splits columnNo into a repeat pointer, which indexes entryEventKeys, and a pattern
            /// pointer, which is cast to EntryEventColumnType. Example: a pattern pointer of 1
            /// inside the second key's block gives that key with EntryEventBibNumber.
            /// </summary>
            public EntryEventColumnDetail GetEntryEventColumnDetail(int columnNo)
            {
                RepeatingColumnPattern.Pointers pointers = this.entryEvents.GetPointersFromColumnNumber(columnNo);
                return new EntryEventColumnDetail(entryEventKeys[pointers.RepeatPtr], (EntryEventColumnType)pointers.PatternPtr);
            }
        }

        /// <summary>
        /// Fixed column layout for the entry-event grid. It has no repeating part, so DelayedBuild
        /// creates it once and it is never rebuilt or resized.
        /// </summary>
        private class EntryEventColumns : ColumnsBase
        {
            public EntryEventColumns()
                : base(false)
            {
                this.Name = new Column(this.columns);
                this.BibNumber = new Column(this.columns);
                this.SiCards = new Column(this.columns);
                this.Category = new Column(this.columns);
                this.Eligibility = new Column(this.columns);
                this.RelayTeam = new Column(this.columns);
                this.Club = new Column(this.columns);
                this.Country = new Column(this.columns);
                this.CourseClass = new Column(this.columns);
                this.NonCompetitive = new Column(this.columns);
                this.Result = new Column(this.columns);
                this.StartTime = new Column(this.columns);
                this.EnvelopeNumber = new Column(this.columns);
                this.StartTimePref = new Column(this.columns);
            }

            public Column Name { get; private set; }

            public Column BibNumber { get; private set; }

            public Column SiCards { get; private set; }

            public Column Category { get; private set; }

            public Column Eligibility { get; private set; }

            public Column RelayTeam { get; private set; }

            public Column Club { get; private set; }

            public Column Country { get; private set; }

            public Column CourseClass { get; private set; }

            public Column NonCompetitive { get; private set; }

            public Column Result { get; private set; }

            public Column StartTime { get; private set; }

            public Column EnvelopeNumber { get; private set; }

            public Column StartTimePref { get; private set; }
        }

        /// <summary>
        /// Layout for the relay team grid: eight fixed columns plus one Leg column per leg.
        /// DelayedBuild passes 3 only to create the grid. OpenViewShowData rebuilds the layout from
        /// the largest leg count among the event's relay classes.
        /// </summary>
        private class RelayTeamColumns : ColumnsBase
        {
            public RelayTeamColumns(int maxRelayLegs)
                : base(false)
            {
                this.TeamNumber = new Column(this.columns);
                this.RelayClass = new Column(this.columns);
                this.NonCompetitive = new Column(this.columns);
                this.TeamName = new Column(this.columns);
                this.Category = new Column(this.columns);
                this.Club = new Column(this.columns);
                this.Country = new Column(this.columns);
                this.Names = new Column(this.columns);
                // Sized to the largest leg count over the event's relay classes. Teams whose class
                // has fewer legs leave the extra leg columns blank.
                this.Legs = new RepeatingColumn(this.columns, maxRelayLegs);
            }

            public Column TeamNumber { get; private set; }

            public Column RelayClass { get; private set; }

            public Column NonCompetitive { get; private set; }

            public Column TeamName { get; private set; }

            public Column Category { get; private set; }

            public Column Club { get; private set; }

            public Column Country { get; private set; }

            public Column Names { get; private set; }

            public RepeatingColumn Legs { get; private set; }
        }

        /// <summary>
        /// Tick-box filters for problem entries. Every ticked option must hold for a row to stay.
        /// OpenViewShowData only offers the options that fit the event's configuration, and the
        /// options are hidden when searching all events.
        /// </summary>
        public enum EventFilterOptions
        {
            NonCompetitive,
            LostCard,
            MissingOrInvalidCategory,
            MissingOrInvalidClub,
            MissingOrInvalidCountryCode,
            ClassAssignedNotMeetingGenderOrAgeRequirements
        }

        /// <summary>
        /// Builds the category tick-box label from the category type. Example: a type labelled
        /// Grade that is not BlankOK gives "Missing/Invalid Grade?", while a BlankOK type gives
        /// "Invalid Grade?". This matches the filters, where a blank category only counts as a
        /// problem when blanks are not allowed.
        /// </summary>
        private static CheckBoxList<EventFilterOptions>.CheckBoxListData CreateEventFilterOptionCategoryType(CategoryType categoryType)
        {
            string value = string.Empty;
            if (categoryType.CategoryRequired != RequiredField.BlankOK)
            {
                value = "Missing/";
            }
            value += "Invalid " + categoryType.Label + "?";
            return new CheckBoxList<ListEntriesView.EventFilterOptions>.CheckBoxListData(value, EventFilterOptions.MissingOrInvalidCategory);
        }

        /// <summary>
        /// Values of the Result Status dropdown. IncludeResultStatus has a case for each value and
        /// throws for any value without one, so a new member needs a matching case there.
        /// </summary>
        public enum ResultStatus
        {
            /// <summary>
            /// Entries that have any downloaded results, not just finishers
            /// </summary>
            PartDownloaded,
            /// <summary>
            /// Entries that have result data, that they're valid for at least one course (and some course has been defined, e.g. results before start), but they have not been allocated to a class (e.g. Overall)
            /// </summary>
            ResultDataNoClass,
            /// <summary>
            /// Entries that have result data, are valid for one course, and have one card all returning or lost (i.e. the result data is considered final)
            /// </summary>
            Finisher,
            /// <summary>
            /// As Finisher, above, but also present at some course control and disqualified
            /// </summary>
            Unclassified
        }

        /// <summary>
        /// Every order the Sort by list can show. RefillSortBy keeps only those for which the
        /// visible entry grid's comparer factory returns a comparer. The relay team grid maps these
        /// orders separately in RelayTeamComparer.
        /// </summary>
        private enum SortOrder
        {
            BibNumber,
            Name,
            SiCard,
            Course,
            Class,
            RelayClass,
            Club,
            Category,
            StartTime,
            DownloadTime
        }

        /// <summary>
        /// Creates the drill-down and delete child views once and keeps them in fields, so the
        /// drill-down handlers and Actions reopen the same instances. The other child views are
        /// only registered in the navigation panel.
        /// </summary>
        public ListEntriesView(SiTiming application, View parentView)
            : base(application, parentView)
        {
            this.viewEntryMasterView = new ViewEntryMasterView(application, this);
            this.relayTeamView = new RelayTeamView(application, this);
            this.deleteEntriesView = new DeleteAllEntriesView(application, this);
            this.deleteRelayTeamsView = new DeleteRelayTeamsView(application, this);

            this.AddToNavigationPanel(new AddEntryView(application, this));
            this.AddToNavigationPanel(new AddCombinedEventEntryView(application, this));
            this.AddToNavigationPanel(new AddEntryByPunchView(application, this));
            this.AddToNavigationPanel(new AddRelayTeamView(application, this));
            this.AddToNavigationPanel(new ImportEntriesView(application, this));
            this.AddToNavigationPanel(new StartTimesView(application, this));
            this.AddToNavigationPanel(new PrintEntriesView(application, this));
            this.AddToNavigationPanel(new SiCardsView(application, this));
            this.AddToNavigationPanel(new ManualValuesEventView(application, this));
            this.AddToNavigationPanel(new ManualValuesEventRelayView(application, this));
            this.AddToNavigationPanel(new RegistrationView(application, this));
            this.AddToNavigationPanel(new MembershipCheckArchiveView(application, this, false));
            this.AddToNavigationPanel(new MembershipCheckArchiveView(application, this, true));
            this.AddToNavigationPanel(new MembershipCheckSeriesView(application, this, false));
            this.AddToNavigationPanel(new MembershipCheckSeriesView(application, this, true));
            this.AddToNavigationPanel(new ProgressSummaryView(application, this));
            this.AddToNavigationPanel(new UnidentifiedDownloadAllocationView(application, this));
            this.AddToNavigationPanel(new RelayStartListPrintView(application, this));
            this.AddToNavigationPanel(new RelayClubListPrintView(application, this));
            this.AddToNavigationPanel(new PrintGaffleReportView(application, this));
        }

        /// <summary>
        /// Rebuilt in OpenViewShowData for the combined event being viewed. relayTeamColumns stays
        /// null until a relay event is opened, and only relay code paths read it.
        /// </summary>
        private ListEntriesView.EntryMasterColumns entryMasterColumns;
        private ListEntriesView.EntryEventColumns entryEventColumns;
        private ListEntriesView.RelayTeamColumns relayTeamColumns;
        /// <summary>
        /// Set by SetSearchCriteria. OpenViewStartAction consumes it and sets it back to null.
        /// </summary>
        private ListEntriesView.SearchCriteria searchCriteria;
        private ViewEntryMasterView viewEntryMasterView;
        private RelayTeamView relayTeamView;
        private DeleteAllEntriesView deleteEntriesView;
        private DeleteRelayTeamsView deleteRelayTeamsView;

        /// <summary>
        /// Adds each delete action only when CheckViewForShowOrOpen allows its target view, so the
        /// action list changes with what the application permits. The base actions always come
        /// first.
        /// </summary>
        protected override View.Action[] Actions
        {
            get
            {
                List<View.Action> actions = new List<View.Action>(base.Actions);
                if (this.Application.CheckViewForShowOrOpen(this.deleteRelayTeamsView, false))
                {
                    actions.Add(new View.Action("Delete All Relay Teams", "DeleteAll.gif", delegate { this.Application.OpenView(this.deleteRelayTeamsView); }));
                }
                if (this.Application.CheckViewForShowOrOpen(this.deleteEntriesView, false))
                {
                    actions.Add(new View.Action("Delete All", "DeleteAll.gif", delegate { this.Application.OpenView(this.deleteEntriesView); }));
                }
                return actions.ToArray();
            }
        }

        /// <summary>
        /// Search controls created in DelayedBuild. Their data, labels and visibility are set per
        /// event in OpenViewShowData and ConfigureEventOrAllEvents.
        /// </summary>
        private GaldaVio.WinBase.CheckBox searchAllEvents;
        private GaldaVio.WinBase.TextBoxText bibNumberSearch;
        private GaldaVio.WinBase.TextBoxCardNumber cardNumberSearch;
        private GaldaVio.WinBase.TextBoxText name;
        private GaldaVio.WinBase.TextBoxText teamName;
        private ClubControl<DataTableCacheGetEvent> clubControl;
        private GaldaVio.WinBase.TextBoxText countrySearch;
        private GaldaVio.WinBase.DropDownList<CombinedEventClass> combinedEventClass;
        private GaldaVio.WinBase.DropDownList<CombinedEventClass> combinedEventCourse;
        private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        private CourseClassSelectionControl courseClassSelector;
        private GaldaVio.WinBase.DropDownList<EligibilityConfig.EligibilityField> eligibility;
        private GaldaVio.WinBase.DropDownList<RelayClass> relayClass;
        private GaldaVio.WinBase.TextBoxInteger envelopeNumber;
        private GaldaVio.WinBase.DropDownList<ResultStatus?> resultStatus;
        private GaldaVio.WinBase.CheckBoxList<EventFilterOptions> eventOptions;
        private GaldaVio.WinBase.DropDownList<ListEntriesView.SortOrder> sortBy;
        private GaldaVio.WinBase.DropDownList<int> maxEntries;
        /// <summary>
        /// Three pairs of count label and grid. The relay pair is shown only for relay events.
        /// Exactly one of the two entry pairs is shown, chosen by ShowEntryMasterGrid.
        /// </summary>
        private GaldaVio.WinBase.DataLabel countRelayTeams;
        private GaldaVio.WinBase.Grid<RelayTeam> relayTeams;
        private GaldaVio.WinBase.DataLabel countEntryMasters;
        private GaldaVio.WinBase.Grid<Entry> entryMasters;
        private GaldaVio.WinBase.DataLabel countEntryEvents;
        private GaldaVio.WinBase.Grid<EntryEvent> entryEvents;

        /// <summary>
        /// Creates every control and grid once. Data, labels and column layouts that depend on the
        /// event are left to OpenViewShowData, so the grids start with placeholder column counts.
        /// </summary>
        protected override void DelayedBuild()
        {
            this.searchAllEvents = new GaldaVio.WinBase.CheckBox(this);
            this.searchAllEvents.Text = "Search across all Events?";
            // Ticking or unticking re-runs ConfigureEventOrAllEvents, which swaps the visible
            // filters and grid and rebuilds the sort list for that grid.
            this.searchAllEvents.ChangeDelegate = this.ChangeSearchAllEvents;
            this.bibNumberSearch = new GaldaVio.WinBase.TextBoxText(this);
            this.bibNumberSearch.Required = false;
            this.cardNumberSearch = new GaldaVio.WinBase.TextBoxCardNumber(this);
            this.cardNumberSearch.Label = "SI-Card Number";
            this.cardNumberSearch.Required = false;
            this.name = new GaldaVio.WinBase.TextBoxText(this);
            this.name.Label = "Name";
            this.name.Required = false;
            this.teamName = new GaldaVio.WinBase.TextBoxText(this);
            this.teamName.Label = "Team Name";
            this.teamName.Required = false;
            this.clubControl = new ClubControl<DataTableCacheGetEvent>(this, this);
            this.countrySearch = new GaldaVio.WinBase.TextBoxText(this);
            this.countrySearch.Label = "Country";
            this.countrySearch.Required = false;
            this.countrySearch.CapsLock = true;
            this.combinedEventClass = new DropDownList<CombinedEventClass>(this);
            this.combinedEventClass.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.combinedEventClass.Label = "Class";
            // allowed to be blank
            this.combinedEventClass.Required = false;
            this.combinedEventCourse = new DropDownList<CombinedEventClass>(this);
            this.combinedEventCourse.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.combinedEventCourse.Label = "Course";
            // allowed to be blank
            this.combinedEventCourse.Required = false;
            this.courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            // The selector reads courses and classes through the helper. OpenViewShowData reloads
            // the helper with GetCourses before it calls Configure on the selector.
            this.courseClassSelector = new CourseClassSelectionControl(this, this.courseClassSelectionHelper);
            // control handles validation of selection vs Required for us
            this.courseClassSelector.Required = false;
            this.eligibility = new DropDownList<EligibilityConfig.EligibilityField>(this);
            this.eligibility.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.eligibility.Label = "Eligibility";
            this.eligibility.Required = false;
            this.relayClass = new DropDownList<RelayClass>(this);
            this.relayClass.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.relayClass.Label = "Relay Class";
            // allowed to be blank
            this.relayClass.Required = false;
            this.envelopeNumber = new TextBoxInteger(this);
            this.envelopeNumber.Label = "Envelope Number";
            this.envelopeNumber.Required = false;
            this.resultStatus = new DropDownList<ResultStatus?>(this);
            this.resultStatus.Label = "Result Status";
            this.resultStatus.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.eventOptions = new CheckBoxList<EventFilterOptions>(this, CheckBoxListStyle.Vertical);
            this.sortBy = new DropDownList<SortOrder>(this);
            this.sortBy.Label = "Sort by";
            this.sortBy.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.maxEntries = new DropDownList<int>(this);
            this.maxEntries.Label = "Maximum Number to Return";
            this.maxEntries.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            List<DropDownList<int>.DropDownListData> maxEntriesData = new List<DropDownList<int>.DropDownListData>();
            // Every size shows as its number, except int.MaxValue, which gets the text "All".
            foreach (int size in EntriesListSizes)
            {
                if (size != int.MaxValue)
                {
                    maxEntriesData.Add(new DropDownList<int>.DropDownListData(size));
                }
                else
                {
                    maxEntriesData.Add(new DropDownList<int>.DropDownListData("All", size));
                }
            }
            this.maxEntries.Data = maxEntriesData.ToArray();
            LayoutPanel buttonList = new LayoutPanel(this, true);
            new Button(buttonList).SetAction(WinAction.Search);
            new Button(buttonList).SetAction(WinAction.Clear);
            this.countRelayTeams = new DataLabel(this);
            // A three-leg placeholder layout. For relay events OpenViewShowData rebuilds the
            // layout and redimensions this grid.
            this.relayTeams = new Grid<RelayTeam>(this, new RelayTeamColumns(3).NumberColumns);
            this.relayTeams.SetHeightAbsolute(200);
            this.relayTeams.DrillDownDelegate = this.ViewRelayTeam;
            this.countEntryMasters = new DataLabel(this);
            // An empty key array gives only the fixed columns until OpenViewShowData supplies the
            // event keys.
            this.entryMasters = new Grid<Entry>(this, new EntryMasterColumns(new EntryEventKey[0]).NumberColumns);
            this.entryMasters.DrillDownDelegate = this.ViewEntryMaster;
            this.countEntryEvents = new DataLabel(this);
            this.entryEventColumns = new EntryEventColumns();
            this.entryEvents = new Grid<EntryEvent>(this, this.entryEventColumns.NumberColumns);
            // Entry-event rows drill down to their owning entry, so both entry grids lead to the
            // same child view.
            this.entryEvents.DrillDownDelegate = this.ViewEntryEvent;
        }

        public override string GetName()
        {
            return "Entries";
        }

        /// <summary>
        /// The DataTableCacheSetEntry object is created and not kept, so its constructor is what
        /// records the entry for the child view before that view opens.
        /// </summary>
        private void ViewEntryMaster(Entry entryMaster)
        {
            new DataTableCacheSetEntry<DataTableCacheGetEvent>(this, entryMaster);
            this.Application.OpenView(this.viewEntryMasterView);
        }

        /// <summary>
        /// Opens the owning entry, not the single entry event.
        /// </summary>
        private void ViewEntryEvent(EntryEvent entryEvent)
        {
            this.ViewEntryMaster(entryEvent.Entry);
        }

        /// <summary>
        /// Records the team in the data cache through DataTableCacheSetRelayTeam, then opens the
        /// relay team view, in the same way as ViewEntryMaster.
        /// </summary>
        private void ViewRelayTeam(RelayTeam relayTeam)
        {
            new DataTableCacheSetRelayTeam<DataTableCacheGetEvent>(this, relayTeam);
            this.Application.OpenView(this.relayTeamView);
        }

        private void ChangeSearchAllEvents()
        {
            this.ConfigureEventOrAllEvents();
        }

        /// <summary>
        /// False for single-event combined events, even if the hidden box was left ticked. Every
        /// caller therefore gets the same answer as the visible controls show.
        /// </summary>
        private bool SearchAllEvents
        {
            get
            {
                return !this.DataTableCacheGet.Event.CombinedEvent.IsSingleEvent && this.searchAllEvents.Value;
            }
        }

        /// <summary>
        /// Chooses the entry-per-row grid when searching all events, or when an entry may take more
        /// than one course in this event. Otherwise the entry-event grid is used. Example:
        /// MaximumCoursesPerEntryToUse of 2 shows entries with per-event columns even when the
        /// all-events box is clear.
        /// </summary>
        private bool ShowEntryMasterGrid
        {
            get
            {
                return this.SearchAllEvents || this.DataTableCacheGet.Event.MaximumCoursesPerEntryToUse > 1;
            }
        }

        /// <summary>
        /// Applies visibility for the current event and the all-events choice inside
        /// RedrawSmoothly. The Class and Course dropdowns show only when searching all events and
        /// they hold data. The course/class selector, result status and event options show only
        /// when searching one event. RefillSortBy runs last because the sort choices depend on
        /// which grid is shown.
        /// </summary>
        private void ConfigureEventOrAllEvents()
        {
            Event eventObj = this.DataTableCacheGet.Event;
            this.RedrawSmoothly(delegate
            {
                this.bibNumberSearch.Label = EntryEvent.BibNumberTypeLabel(eventObj, false);
                // An empty bib label means bib numbers do not apply to the event, so the bib
                // search box is hidden.
                this.bibNumberSearch.Visible = !string.IsNullOrEmpty(this.bibNumberSearch.Label);
                this.teamName.Visible = eventObj.IsRelay;
                this.combinedEventClass.Visible = this.SearchAllEvents && this.combinedEventClass.Data.Length > 0;
                this.combinedEventCourse.Visible = this.SearchAllEvents && this.combinedEventCourse.Data.Length > 0;
                this.courseClassSelector.Visible = !this.SearchAllEvents;
                this.relayClass.Visible = eventObj.IsRelay;
                this.resultStatus.Visible = !this.SearchAllEvents;
                this.eventOptions.Visible = !this.SearchAllEvents;
                this.countRelayTeams.Visible = eventObj.IsRelay;
                this.relayTeams.Visible = eventObj.IsRelay;
                this.countEntryMasters.Visible = this.ShowEntryMasterGrid;
                this.entryMasters.Visible = this.ShowEntryMasterGrid;
                this.countEntryEvents.Visible = !this.ShowEntryMasterGrid;
                this.entryEvents.Visible = !this.ShowEntryMasterGrid;
                this.RefillSortBy();
            });
        }

        /// <summary>
        /// Prepares everything that depends on the event: dropdown data, filter options and the
        /// column layouts of all three grids, then resets the criteria and applies visibility. The
        /// order matters. The relay layout must exist before its titles are set. The course helper
        /// must be loaded before AllClasses is read for the gender/age option. ResetSearchCriteria
        /// clears the all-events box before ConfigureEventOrAllEvents reads it.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event eventObj = this.DataTableCacheGet.Event;

            // The Class dropdown is filled only when AnyTrueClasses finds real classes. Otherwise
            // its data is emptied, and ConfigureEventOrAllEvents then keeps it hidden because it
            // has no data.
            CombinedEventClass[] combinedEventClasses = CombinedEventClass.GetCoursesClassesForEntries(eventObj.CombinedEvent, false).ReturnValue;
            if (CombinedEventClass.AnyTrueClasses(combinedEventClasses))
            {
                this.combinedEventClass.SetDataDirect(combinedEventClasses);
            }
            else
            {
                this.combinedEventClass.Data = new DropDownList<CombinedEventClass>.DropDownListData[0];
            }
            // The second call passes true and loads the Course dropdown directly, without the
            // real-class check used for Class.
            this.combinedEventCourse.SetDataDirect(CombinedEventClass.GetCoursesClassesForEntries(eventObj.CombinedEvent, true).ReturnValue);

            this.courseClassSelectionHelper.GetCourses();
            this.courseClassSelector.Configure();

            this.eligibility.SetDataDirect(eventObj.CombinedEvent.Eligibility);
            this.eligibility.Visible = this.eligibility.Data.Length > 0;

            // Tracks the largest leg count over the event's relay classes. It stays 0 for
            // non-relay events, where the relay layout is not rebuilt and the relay class dropdown
            // is emptied.
            int maxRelayLegs = 0;
            if (!eventObj.IsRelay)
            {
                this.relayClass.SetDataDirect(new RelayClass[0]);
            }
            else
            {
                RelayClass[] relayClasses = RelayClass.GetClassesForEvent(eventObj);
                this.relayClass.SetDataDirect(relayClasses);
                foreach (RelayClass relayClass in relayClasses)
                {
                    maxRelayLegs = Math.Max(maxRelayLegs, relayClass.NumLegs);
                }
                this.relayTeamColumns = new RelayTeamColumns(maxRelayLegs);
                this.relayTeams.Redimension(this.relayTeamColumns.NumberColumns);
            }

            // The all-events box is offered only when the combined event has more than one event.
            this.searchAllEvents.Visible = !eventObj.CombinedEvent.IsSingleEvent;

            this.clubControl.Configure(true);
            this.countrySearch.Visible = eventObj.CombinedEvent.UseCountry;
            this.countrySearch.Enabled = eventObj.CombinedEvent.UseCountry;
            this.envelopeNumber.Visible = eventObj.UseAllocatedStartTimes;

            List<DropDownList<ResultStatus?>.DropDownListData> resultStatusData = new List<DropDownList<ResultStatus?>.DropDownListData>();
            resultStatusData.Add(new DropDownList<ResultStatus?>.DropDownListData("<All Statuses>", null));
            // PartDownloaded is offered unless the combined event allows exactly one competitor
            // and a single card. For example, MaxNumberCompetitors of 2 keeps the option.
            if (eventObj.CombinedEvent.MaxNumberCompetitors != 1 || !eventObj.CombinedEvent.CardAllocation.OneOnly)
            {
                // Don't include this if lock competitors to 1 and 1 card (at least likely useless)
                resultStatusData.Add(new DropDownList<ResultStatus?>.DropDownListData(ResultStatus.PartDownloaded));
            }
            resultStatusData.Add(new DropDownList<ResultStatus?>.DropDownListData(ResultStatus.ResultDataNoClass));
            resultStatusData.Add(new DropDownList<ResultStatus?>.DropDownListData(ResultStatus.Finisher));
            resultStatusData.Add(new DropDownList<ResultStatus?>.DropDownListData(ResultStatus.Unclassified));
            // The null "<All Statuses>" item comes first, so it is the first item the dropdown
            // holds.
            this.resultStatus.Data = resultStatusData.ToArray();

            List<CheckBoxList<EventFilterOptions>.CheckBoxListData> filterData = new List<CheckBoxList<EventFilterOptions>.CheckBoxListData>();
            filterData.Add(new CheckBoxList<EventFilterOptions>.CheckBoxListData("Non-Competitive Only?", EventFilterOptions.NonCompetitive));
            filterData.Add(new CheckBoxList<EventFilterOptions>.CheckBoxListData("Lost/Broken SI-Card?", EventFilterOptions.LostCard));
            // The category option uses the combined event's category type. Only relays without one
            // fall back to the relay category type, and the option is added at most once.
            if (eventObj.CombinedEvent.CategoryType != null)
            {
                filterData.Add(CreateEventFilterOptionCategoryType(eventObj.CombinedEvent.CategoryType));
            }
            else if (eventObj.IsRelay && eventObj.RelayCategoryType != null)
            {
                filterData.Add(CreateEventFilterOptionCategoryType(eventObj.RelayCategoryType));
            }
            // The club label names only the problems that can occur. "Missing" appears when the
            // club type is not BlankOK, and "Invalid" appears when a club list exists that is not
            // lookup-only. Example: both apply for a type labelled Club, giving "Missing/Invalid
            // Club?". When neither applies the option is not offered.
            if (eventObj.CombinedEvent.ClubType != null)
            {
                List<string> vals = new List<string>();
                if (eventObj.CombinedEvent.ClubType.ClubRequired != RequiredField.BlankOK)
                {
                    vals.Add("Missing");
                }
                if (eventObj.CombinedEvent.ClubType.ClubList != null && !eventObj.CombinedEvent.ClubType.ClubList.IDLookupOnly)
                {
                    vals.Add("Invalid");
                }
                if (vals.Count > 0)
                {
                    filterData.Add(new CheckBoxList<EventFilterOptions>.CheckBoxListData(string.Join("/", vals.ToArray()) + " " + eventObj.CombinedEvent.ClubType.Label + "?", EventFilterOptions.MissingOrInvalidClub));
                }
            }
            if (eventObj.CombinedEvent.UseCountry)
            {
                filterData.Add(new CheckBoxList<EventFilterOptions>.CheckBoxListData("Missing/Invalid Country Code?", EventFilterOptions.MissingOrInvalidCountryCode));
            }
            // Offered only when gender and date of birth are in use and some class has
            // requirements.
            if (eventObj.CombinedEvent.UseGenderDOB && Class.AnyClassesWithRequirements(this.courseClassSelectionHelper.AllClasses))
            {
                filterData.Add(new CheckBoxList<EventFilterOptions>.CheckBoxListData("Class Assigned not meeting Gender or Age Requirements?", EventFilterOptions.ClassAssignedNotMeetingGenderOrAgeRequirements));
            }
            this.eventOptions.Data = filterData.ToArray();

            // Relay grid titles, widths and hidden columns are set here because the leg count and
            // labels depend on the event.
            this.countRelayTeams.Clear();
            this.relayTeams.Clear();
            if (eventObj.IsRelay)
            {
                string[] titles = new string[this.relayTeamColumns.NumberColumns];
                int[] colWidths = new int[this.relayTeamColumns.NumberColumns];
                bool[] colHides = new bool[this.relayTeamColumns.NumberColumns];
                for (int n = 0; n < this.relayTeamColumns.NumberColumns; n++)
                {
                    titles[n] = this.RelayTeamColumnTitle(eventObj, n);
                    colWidths[n] = this.RelayTeamColumnWidth(n);
                    colHides[n] = !this.RelayTeamColumnApplies(eventObj, n);
                }
                this.relayTeams.SetTitles(titles);
                this.relayTeams.setColumnWidths(colWidths);
                this.relayTeams.SetColumnHides(colHides);
            }

            this.entryMasters.Clear();
            this.countEntryMasters.Clear();
            // Rebuilds the entry-per-row layout with one repeated block per event key of the
            // combined event. The grid is redimensioned before titles, widths, alignment and hides
            // are applied, so the arrays match its column count.
            this.entryMasterColumns = new EntryMasterColumns(EntryEventKey.GetKeys(eventObj.CombinedEvent.Events));
            this.entryMasters.Redimension(this.entryMasterColumns.NumberColumns);
            string[] titles2 = new string[this.entryMasterColumns.NumberColumns];
            int[] colWidths2 = new int[this.entryMasterColumns.NumberColumns];
            bool[] rightAligns2 = new bool[this.entryMasterColumns.NumberColumns];
            bool[] colHides2 = new bool[this.entryMasterColumns.NumberColumns];
            for (int n = 0; n < this.entryMasterColumns.NumberColumns; n++)
            {
                titles2[n] = this.EntryMasterColumnTitle(n);
                colWidths2[n] = this.EntryMasterColumnWidth(n);
                rightAligns2[n] = this.EntryMasterColumnRightAlign(n);
                // Columns that do not apply stay in the layout but are hidden, so a column's
                // number does not depend on the event's settings.
                colHides2[n] = !this.EntryMasterColumnApplies(n);
            }
            this.entryMasters.SetTitles(titles2);
            this.entryMasters.setColumnWidths(colWidths2);
            this.entryMasters.SetColumnRightAligns(rightAligns2);
            this.entryMasters.SetColumnHides(colHides2);

            this.entryEvents.Clear();
            this.countEntryEvents.Clear();
            string[] titles3 = new string[this.entryEventColumns.NumberColumns];
            int[] colWidths3 = new int[this.entryEventColumns.NumberColumns];
            bool[] colRightAligns3 = new bool[this.entryEventColumns.NumberColumns];
            bool[] colHides3 = new bool[this.entryEventColumns.NumberColumns];
            // The entry-event layout never changes size, but titles and hides are still set again
            // each time because labels and applicability depend on the event.
            for (int n = 0; n < this.entryEventColumns.NumberColumns; n++)
            {
                titles3[n] = this.EntryEventColumnTitle(n);
                colWidths3[n] = this.EntryEventColumnWidth(n);
                colRightAligns3[n] = this.EntryEventColumnRightAlign(n);
                colHides3[n] = !this.EntryEventColumnApplies(n);
            }
            this.entryEvents.SetTitles(titles3);
            this.entryEvents.setColumnWidths(colWidths3);
            this.entryEvents.SetColumnRightAligns(colRightAligns3);
            this.entryEvents.SetColumnHides(colHides3);

            // Passing true also unticks all events and clears the sort order and maximum count,
            // which the Clear button leaves as they are.
            this.ResetSearchCriteria(true);
            this.ConfigureEventOrAllEvents();
        }

        /// <summary>
        /// When the view is shown again from a child view, the club control is reconfigured and the
        /// last criteria are searched again without auto drill-down. This only happens if the
        /// visible entry grid already had rows, so a grid that was never searched stays empty.
        /// </summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            this.clubControl.Configure(true);
            bool gotData;
            if (this.ShowEntryMasterGrid)
            {
                gotData = this.entryMasters.GotData;
            }
            else
            {
                gotData = this.entryEvents.GotData;
            }
            if (gotData)
            {
                this.DoSearch(false);
            }
        }

        /// <summary>
        /// Applies preset criteria once. It resets everything, copies each set preset into its
        /// control, and clears the preset so later opens are unaffected. It then searches without
        /// auto drill-down. A preset event option replaces any ticked options with that single
        /// option.
        /// </summary>
        protected override void OpenViewStartAction()
        {
            base.OpenViewStartAction();
            if (this.searchCriteria != null)
            {
                this.ResetSearchCriteria(true);
                if (!string.IsNullOrEmpty(this.searchCriteria.Club))
                {
                    this.clubControl.Value = this.searchCriteria.Club;
                }
                if (!string.IsNullOrEmpty(this.searchCriteria.Country))
                {
                    this.countrySearch.Value = this.searchCriteria.Country;
                }
                if (this.searchCriteria.ResultStatus != null)
                {
                    this.resultStatus.Value = this.searchCriteria.ResultStatus.Value;
                }
                if (this.searchCriteria.EventFilterOption != null)
                {
                    this.eventOptions.Value = new EventFilterOptions[] { this.searchCriteria.EventFilterOption.Value };
                }
                this.searchCriteria = null;
                this.DoSearch(false);
            }
        }

        /// <summary>
        /// Runs the search for the Search button. Passing true lets a single match open its entry
        /// directly.
        /// </summary>
        public void Search()
        {
            this.DoSearch(true);
        }

        /// <summary>
        /// Fills all three grids in one pass. For relay events team rows are built first. Then
        /// either the entry grid or the entry-event grid is filled, and the other gets no rows. In
        /// each path every entered criterion adds one candidate array, and the arrays go to
        /// DataTable.Intersection; with no criteria everything is taken. Result status and event
        /// options trim the set further, then rows are sorted and capped at maxEntries while the
        /// count keeps the full total.
        /// </summary>
        private void DoSearch(bool userInitiated)
        {
            Event eventObj = this.DataTableCacheGet.Event;
            int relayTeamCount = 0;
            List<Grid<RelayTeam>.GridRow> relayTeamRows = new List<Grid<RelayTeam>.GridRow>();
            if (eventObj.IsRelay)
            {
                List<RelayTeam[]> filters = new List<RelayTeam[]>();
                int teamNumber;
                int? startOrCarry, legNo;
                // Only the team number from the parsed bib text is used. Text that fails
                // RelayClass.ParseBibNumber adds no bib filter, so it does not narrow the team
                // list.
                if (!string.IsNullOrEmpty(this.bibNumberSearch.Value) && RelayClass.ParseBibNumber(this.bibNumberSearch.Value, out teamNumber, out startOrCarry, out legNo))
                {
                    filters.Add(RelayTeam.GetTeamsByTeamNumber(eventObj, teamNumber));
                }
                // Collects teams with a member on the chosen course or class, and the Contains
                // check keeps each team once.
                if (this.courseClassSelector.UserSelectedCourseClass)
                {
                    List<RelayTeam> courseClassTeams = new List<RelayTeam>();
                    foreach (EntryEvent entry in this.courseClassSelector.CourseClass.GetEntries(null))
                    {
                        // No need to do CombinedEventClass check here, control prevents you selecting invalid CombinedEvent/Course or CombinedEvent/Class combos

                        if (!courseClassTeams.Contains(entry.RelayTeam))
                        {
                            courseClassTeams.Add(entry.RelayTeam);
                        }
                    }
                    filters.Add(courseClassTeams.ToArray());
                }
                // Finds cards with the entered number on this event and follows each card's entry
                // event to its team.
                if (this.cardNumberSearch.Value != null)
                {
                    List<RelayTeam> cardTeams = new List<RelayTeam>();
                    foreach (SiCard siCard in EntryEvent.GetByCardNumber(eventObj, this.cardNumberSearch.Value.Value))
                    {
                        if (!cardTeams.Contains(siCard.EntryEvent.RelayTeam))
                        {
                            cardTeams.Add(siCard.EntryEvent.RelayTeam);
                        }
                    }
                    filters.Add(cardTeams.ToArray());
                }
                // Name matches are found per entry across the combined event. Each match's entry
                // events on this event supply their teams.
                if (!string.IsNullOrEmpty(this.name.Value))
                {
                    List<RelayTeam> nameTeams = new List<RelayTeam>();
                    foreach (Entry entryMaster in Entry.GetByName(eventObj.CombinedEvent, this.name.Value))
                    {
                        foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(entryMaster, eventObj))
                        {
                            if (!nameTeams.Contains(entryEvent.RelayTeam))
                            {
                                nameTeams.Add(entryEvent.RelayTeam);
                            }
                        }
                    }
                    filters.Add(nameTeams.ToArray());
                }
                if (!string.IsNullOrEmpty(this.teamName.Value))
                {
                    filters.Add(RelayTeam.GetTeamsByName(eventObj, this.teamName.Value));
                }
                if (this.relayClass.Value != null)
                {
                    filters.Add(RelayTeam.GetTeamsInClass(this.relayClass.Value));
                }
                if (!string.IsNullOrEmpty(this.clubControl.Value))
                {
                    filters.Add(RelayTeam.GetTeamsByClub(eventObj, this.clubControl.Value, false));
                }
                if (!string.IsNullOrEmpty(this.countrySearch.Value))
                {
                    filters.Add(RelayTeam.GetTeamsByCountry(eventObj, this.countrySearch.Value));
                }
                // Envelope number and eligibility do not narrow the relay team list; they apply
                // only in the entry grids below.
                RelayTeam[] relayTeams;
                if (filters.Count > 0)
                {
                    relayTeams = DataTable.Intersection<RelayTeam>(filters.ToArray());
                }
                else
                {
                    relayTeams = RelayTeam.GetAllTeams(eventObj);
                }
                // This second stage runs only when a result status or event option is set, and
                // each team is judged as a whole.
                if (this.resultStatus.Value != null || this.eventOptions.Value.Length > 0)
                {
                    List<RelayTeam> filteredRelayTeams = new List<RelayTeam>();
                    foreach (RelayTeam relayTeam in relayTeams)
                    {
                        // Each ticked option must pass. The first failure stops checking the
                        // remaining options for this team.
                        bool add = true;
                        foreach (EventFilterOptions option in this.eventOptions.Value)
                        {
                            switch (option)
                            {
                                case EventFilterOptions.NonCompetitive:
                                    if (!relayTeam.NonCompetitive)
                                    {
                                        add = false;
                                    }
                                    break;

                                case EventFilterOptions.LostCard:
                                    // A team passes when any member has any card flagged lost or
                                    // broken. Both loops stop at the first such card.
                                    bool gotLost = false;
                                    foreach (EntryEvent entryEvent in relayTeam.AllEntryEvents)
                                    {
                                        foreach (SiCard siCard in entryEvent.SiCards)
                                        {
                                            if (siCard.CardLostBroken)
                                            {
                                                gotLost = true;
                                                break;
                                            }
                                        }
                                        if (gotLost)
                                        {
                                            break;
                                        }
                                    }
                                    if (!gotLost)
                                    {
                                        add = false;
                                    }
                                    break;

                                case EventFilterOptions.MissingOrInvalidCategory:
                                    // The team-level category check uses the relay category type.
                                    // ShouldHave keeps teams whose category is blank or invalid.
                                    // BlankOK keeps only teams with a non-blank invalid category.
                                    // Example under BlankOK: a blank category is dropped and an
                                    // invalid one is kept. Any other RequiredField value leaves
                                    // the team in, and with no relay category type every team is
                                    // dropped.
                                    if (eventObj.RelayCategoryType == null)
                                    {
                                        add = false;
                                    }
                                    else
                                    {
                                        switch (eventObj.RelayCategoryType.CategoryRequired)
                                        {
                                            case RequiredField.ShouldHave:
                                                if (!string.IsNullOrEmpty(relayTeam.Category) && eventObj.RelayCategoryType.ValidCategory(relayTeam.Category))
                                                {
                                                    add = false;
                                                }
                                                break;
                                            case RequiredField.BlankOK:
                                                if (string.IsNullOrEmpty(relayTeam.Category) || eventObj.RelayCategoryType.ValidCategory(relayTeam.Category))
                                                {
                                                    add = false;
                                                }
                                                break;
                                        }
                                    }
                                    break;

                                case EventFilterOptions.MissingOrInvalidClub:
                                    // Follows the category rule, using the combined event's club
                                    // type and ClubTypeConfigHelper.ValidateClub on the team's
                                    // club.
                                    if (eventObj.CombinedEvent.ClubType == null)
                                    {
                                        add = false;
                                    }
                                    else
                                    {
                                        switch (eventObj.CombinedEvent.ClubType.ClubRequired)
                                        {
                                            case RequiredField.ShouldHave:
                                                if (!string.IsNullOrEmpty(relayTeam.Club) && ClubTypeConfigHelper.ValidateClub(eventObj.CombinedEvent.ClubType, relayTeam.Club))
                                                {
                                                    add = false;
                                                }
                                                break;
                                            case RequiredField.BlankOK:
                                                if (string.IsNullOrEmpty(relayTeam.Club) || ClubTypeConfigHelper.ValidateClub(eventObj.CombinedEvent.ClubType, relayTeam.Club))
                                                {
                                                    add = false;
                                                }
                                                break;
                                        }
                                    }
                                    break;

                                case EventFilterOptions.MissingOrInvalidCountryCode:
                                    // Keeps teams whose country is blank or fails
                                    // FlagsHelper.ValidCountry.
                                    if (!string.IsNullOrEmpty(relayTeam.Country) && FlagsHelper.ValidCountry(relayTeam.Country))
                                    {
                                        add = false;
                                    }
                                    break;

                                case EventFilterOptions.ClassAssignedNotMeetingGenderOrAgeRequirements:
                                    // At team level this option drops every team, so ticking it
                                    // leaves the relay grid empty.
                                    add = false;
                                    break;
                            }
                            if (!add)
                            {
                                break;
                            }
                        }
                        if (add)
                        {
                            // A team passes the result status when at least one member's entry
                            // event passes IncludeResultStatus.
                            if (this.resultStatus.Value != null)
                            {
                                bool foundEntry = false;
                                foreach (EntryEvent entryEvent in relayTeam.AllEntryEvents)
                                {
                                    if (this.IncludeResultStatus(entryEvent))
                                    {
                                        foundEntry = true;
                                        break;
                                    }
                                }
                                if (!foundEntry)
                                {
                                    add = false;
                                }
                            }
                            if (add)
                            {
                                filteredRelayTeams.Add(relayTeam);
                            }
                        }
                    }
                    relayTeams = filteredRelayTeams.ToArray();
                }

                // RelayTeamComparer always returns a sorter, falling back to team number, so this
                // sort never uses the default comparer.
                Array.Sort(relayTeams, this.RelayTeamComparer(this.sortBy.Value));
                foreach (RelayTeam relayTeam in relayTeams)
                {
                    relayTeamCount++;
                    // Only the first maxEntries teams become rows, but relayTeamCount counts every
                    // team. Example: 1200 teams with 500 chosen gives 500 rows and the label "1200
                    // teams (showing 500)".
                    if (relayTeamRows.Count < this.maxEntries.Value)
                    {
                        string[] values = new string[this.relayTeamColumns.NumberColumns];
                        for (int n = 0; n < this.relayTeamColumns.NumberColumns; n++)
                        {
                            values[n] = this.RelayTeamColumnValue(relayTeam, n);
                        }
                        relayTeamRows.Add(new Grid<RelayTeam>.GridRow(values, relayTeam));
                    }
                }
            }

            int entryMasterCount = 0;
            List<Grid<Entry>.GridRow> entryMasterRows = new List<Grid<Entry>.GridRow>();
            int entryEventCount = 0;
            List<Grid<EntryEvent>.GridRow> entryEventRows = new List<Grid<EntryEvent>.GridRow>();
            // Entry-per-row path. Every filter array holds entries, and Contains keeps each entry
            // at most once within an array.
            if (this.ShowEntryMasterGrid)
            {
                List<Entry[]> filters = new List<Entry[]>();
                // The bib is looked up in every event of the combined event, because this grid
                // spans the whole combined event.
                if (!string.IsNullOrEmpty(this.bibNumberSearch.Value))
                {
                    List<Entry> bibTeams = new List<Entry>();
                    foreach (Event relevantEvent in eventObj.CombinedEvent.Events)
                    {
                        foreach (EntryEvent entryEvent in EntryEvent.FindByBibNumber(relevantEvent, this.bibNumberSearch.Value))
                        {
                            if (!bibTeams.Contains(entryEvent.Entry))
                            {
                                bibTeams.Add(entryEvent.Entry);
                            }
                        }
                    }
                    filters.Add(bibTeams.ToArray());
                }
                // The course/class selector is hidden when searching all events, so any earlier
                // choice in it is ignored here.
                if (!this.SearchAllEvents && this.courseClassSelector.UserSelectedCourseClass)
                {
                    List<Entry> courseClassTeams = new List<Entry>();
                    foreach (EntryEvent entry in this.courseClassSelector.CourseClass.GetEntries(null))
                    {
                        // No need to do CombinedEventClass check here, control prevents you selecting invalid CombinedEvent/Course or CombinedEvent/Class combos

                        if (!courseClassTeams.Contains(entry.Entry))
                        {
                            courseClassTeams.Add(entry.Entry);
                        }
                    }
                    filters.Add(courseClassTeams.ToArray());
                }
                if (this.cardNumberSearch.Value != null)
                {
                    List<Entry> cardTeams = new List<Entry>();
                    foreach (Event relevantEvent in eventObj.CombinedEvent.Events)
                    {
                        foreach (SiCard siCard in EntryEvent.GetByCardNumber(relevantEvent, this.cardNumberSearch.Value.Value))
                        {
                            if (!cardTeams.Contains(siCard.EntryEvent.Entry))
                            {
                                cardTeams.Add(siCard.EntryEvent.Entry);
                            }
                        }
                    }
                    filters.Add(cardTeams.ToArray());
                }
                if (!string.IsNullOrEmpty(this.name.Value))
                {
                    filters.Add(Entry.GetByName(eventObj.CombinedEvent, this.name.Value));
                }
                // Team name, relay class, and relay club or country searches expand each matching
                // team to the entries of all its members.
                if (eventObj.IsRelay && !string.IsNullOrEmpty(this.teamName.Value))
                {
                    List<Entry> nameTeams = new List<Entry>();
                    foreach (RelayTeam relayTeam in RelayTeam.GetTeamsByName(eventObj, this.teamName.Value))
                    {
                        foreach (EntryEvent legEntry in relayTeam.AllEntryEvents)
                        {
                            if (!nameTeams.Contains(legEntry.Entry))
                            {
                                nameTeams.Add(legEntry.Entry);
                            }
                        }
                    }
                    filters.Add(nameTeams.ToArray());
                }
                if (eventObj.IsRelay && this.relayClass.Value != null)
                {
                    List<Entry> relayClassTeams = new List<Entry>();
                    foreach (RelayTeam relayTeam in RelayTeam.GetTeamsInClass(this.relayClass.Value))
                    {
                        foreach (EntryEvent legEntry in relayTeam.AllEntryEvents)
                        {
                            if (!relayClassTeams.Contains(legEntry.Entry))
                            {
                                relayClassTeams.Add(legEntry.Entry);
                            }
                        }
                    }
                    filters.Add(relayClassTeams.ToArray());
                }
                if (!string.IsNullOrEmpty(this.clubControl.Value))
                {
                    // For non-relay events club and country match on the entry itself. For relay
                    // events they match on the team, and each matching team adds all its members'
                    // entries.
                    if (!eventObj.IsRelay)
                    {
                        filters.Add(Entry.GetByClub(eventObj.CombinedEvent, this.clubControl.Value));
                    }
                    else
                    {
                        List<Entry> clubTeams = new List<Entry>();
                        foreach (RelayTeam relayTeam in RelayTeam.GetTeamsByClub(eventObj, this.clubControl.Value, false))
                        {
                            foreach (EntryEvent legEntry in relayTeam.AllEntryEvents)
                            {
                                if (!clubTeams.Contains(legEntry.Entry))
                                {
                                    clubTeams.Add(legEntry.Entry);
                                }
                            }
                        }
                        filters.Add(clubTeams.ToArray());
                    }
                }
                if (!string.IsNullOrEmpty(this.countrySearch.Value))
                {
                    if (!eventObj.IsRelay)
                    {
                        filters.Add(Entry.GetByCountry(eventObj.CombinedEvent, this.countrySearch.Value));
                    }
                    else
                    {
                        List<Entry> countryTeams = new List<Entry>();
                        foreach (RelayTeam relayTeam in RelayTeam.GetTeamsByCountry(eventObj, this.countrySearch.Value))
                        {
                            foreach (EntryEvent legEntry in relayTeam.AllEntryEvents)
                            {
                                if (!countryTeams.Contains(legEntry.Entry))
                                {
                                    countryTeams.Add(legEntry.Entry);
                                }
                            }
                        }
                        filters.Add(countryTeams.ToArray());
                    }
                }
                if (this.envelopeNumber.Value != null)
                {
                    filters.Add(Entry.GetByEnvelopeNumber(eventObj.CombinedEvent, this.envelopeNumber.Value.Value));
                }
                // Eligibility filters only when the dropdown is shown, which needs eligibility
                // fields, and a value is chosen. Each entry of the combined event is then tested
                // with GetEligibility.
                if (this.eligibility.Visible && this.eligibility.ValueSelected)
                {
                    List<Entry> eligibilityEntries = new List<Entry>();
                    foreach (Entry entry in Entry.GetAllEntriesOnCombinedEvent(eventObj.CombinedEvent))
                    {
                        if (entry.GetEligibility(this.eligibility.Value))
                        {
                            eligibilityEntries.Add(entry);
                        }
                    }
                    filters.Add(eligibilityEntries.ToArray());
                }
                Entry[] entryMasters;
                if (filters.Count > 0)
                {
                    entryMasters = DataTable.Intersection<Entry>(filters.ToArray());
                }
                else
                {
                    entryMasters = Entry.GetAllEntriesOnCombinedEvent(eventObj.CombinedEvent);
                }
                // All-events searches narrow the entries with CouldBeClass against the Class and
                // Course dropdowns. Result status and event options are hidden in this mode and
                // are not applied.
                if (this.SearchAllEvents)
                {
                    if (this.combinedEventClass.Visible && this.combinedEventClass.Value != null)
                    {
                        List<Entry> filteredEntries = new List<Entry>();
                        foreach (Entry entry in entryMasters)
                        {
                            if (entry.CouldBeClass(this.combinedEventClass.Value))
                            {
                                filteredEntries.Add(entry);
                            }
                        }
                        entryMasters = filteredEntries.ToArray();
                    }
                    if (this.combinedEventCourse.Visible && this.combinedEventCourse.Value != null)
                    {
                        List<Entry> filteredEntries = new List<Entry>();
                        foreach (Entry entry in entryMasters)
                        {
                            if (entry.CouldBeClass(this.combinedEventCourse.Value))
                            {
                                filteredEntries.Add(entry);
                            }
                        }
                        entryMasters = filteredEntries.ToArray();
                    }
                }
                else if (this.resultStatus.Value != null || this.eventOptions.Value.Length > 0)
                {
                    // An entry stays when at least one of its entry events on the current event
                    // passes both the result status and every ticked option. The inner loop stops
                    // at the first entry event that passes.
                    List<Entry> filteredEntries = new List<Entry>();
                    foreach (Entry entry in entryMasters)
                    {
                        // Filter out entries with no entry events at all (non applicable)
                        foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(entry, this.DataTableCacheGet.Event))
                        {
                            if (this.IncludeResultStatus(entryEvent) && this.IncludeEventOptions(entryEvent))
                            {
                                filteredEntries.Add(entry);
                                break;
                            }
                        }
                    }
                    entryMasters = filteredEntries.ToArray();
                }
                // Each entry is wrapped so its entry events load once and serve both the sort and
                // the per-event cells.
                EntryMasterWithEntryEvents[] entryMasterWithEntryEvents = new EntryMasterWithEntryEvents[entryMasters.Length];
                for (int n = 0; n < entryMasters.Length; n++)
                {
                    entryMasterWithEntryEvents[n] = new EntryMasterWithEntryEvents(entryMasters[n]);
                }
                // RefillSortBy offers only orders for which GetComparer returns a comparer, so
                // sortBy holds one of those orders here.
                Array.Sort(entryMasterWithEntryEvents, EntryMasterWithEntryEventsComparer.GetComparer(eventObj, this.sortBy.Value));
                foreach (EntryMasterWithEntryEvents entryMaster in entryMasterWithEntryEvents)
                {
                    entryMasterCount++;
                    // Applies the same cap as for teams: rows stop at maxEntries while
                    // entryMasterCount keeps the full total for the label.
                    if (entryMasterRows.Count < this.maxEntries.Value)
                    {
                        GridCell[] values = new GridCell[this.entryMasterColumns.NumberColumns];
                        for (int n = 0; n < this.entryMasterColumns.NumberColumns; n++)
                        {
                            values[n] = this.EntryMasterColumnValue(entryMaster, n);
                        }
                        entryMasterRows.Add(new Grid<Entry>.GridRow(entryMaster.EntryMaster, values));
                    }
                }
            }
            else
            {
                // Entry-event path for a single event. Criteria produce entry events directly, and
                // matches found on entries (name, club, country, envelope) are expanded to their
                // entry events on this event.
                List<EntryEvent[]> filters = new List<EntryEvent[]>();
                if (!string.IsNullOrEmpty(this.bibNumberSearch.Value))
                {
                    filters.Add(EntryEvent.FindByBibNumber(eventObj, this.bibNumberSearch.Value));
                }
                if (this.courseClassSelector.UserSelectedCourseClass)
                {
                    List<EntryEvent> courseClassTeams = new List<EntryEvent>();
                    foreach (EntryEvent entry in this.courseClassSelector.CourseClass.GetEntries(null))
                    {
                        // No need to do CombinedEventClass check here, control prevents you selecting invalid CombinedEvent/Course or CombinedEvent/Class combos

                        if (!courseClassTeams.Contains(entry))
                        {
                            courseClassTeams.Add(entry);
                        }
                    }
                    filters.Add(courseClassTeams.ToArray());
                }
                if (this.cardNumberSearch.Value != null)
                {
                    List<EntryEvent> cardTeams = new List<EntryEvent>();
                    // Each card is mapped to its own entry event, and the Contains check keeps
                    // each entry event once.
                    foreach (SiCard siCard in EntryEvent.GetByCardNumber(eventObj, this.cardNumberSearch.Value.Value))
                    {
                        if (!cardTeams.Contains(siCard.EntryEvent))
                        {
                            cardTeams.Add(siCard.EntryEvent);
                        }
                    }
                    filters.Add(cardTeams.ToArray());
                }
                if (!string.IsNullOrEmpty(this.name.Value))
                {
                    List<EntryEvent> nameTeams = new List<EntryEvent>();
                    foreach (Entry entryMaster in Entry.GetByName(eventObj.CombinedEvent, this.name.Value))
                    {
                        foreach (EntryEvent legEntry in EntryEvent.GetForEntryMaster(entryMaster, eventObj))
                        {
                            nameTeams.Add(legEntry);
                        }
                    }
                    filters.Add(nameTeams.ToArray());
                }
                if (eventObj.IsRelay && !string.IsNullOrEmpty(this.teamName.Value))
                {
                    List<EntryEvent> nameTeams = new List<EntryEvent>();
                    foreach (RelayTeam relayTeam in RelayTeam.GetTeamsByName(eventObj, this.teamName.Value))
                    {
                        foreach (EntryEvent legEntry in relayTeam.AllEntryEvents)
                        {
                            nameTeams.Add(legEntry);
                        }
                    }
                    filters.Add(nameTeams.ToArray());
                }
                if (eventObj.IsRelay && this.relayClass.Value != null)
                {
                    List<EntryEvent> relayClassTeams = new List<EntryEvent>();
                    foreach (RelayTeam relayTeam in RelayTeam.GetTeamsInClass(this.relayClass.Value))
                    {
                        foreach (EntryEvent legEntry in relayTeam.AllEntryEvents)
                        {
                            relayClassTeams.Add(legEntry);
                        }
                    }
                    filters.Add(relayClassTeams.ToArray());
                }
                if (!string.IsNullOrEmpty(this.clubControl.Value))
                {
                    if (!eventObj.IsRelay)
                    {
                        List<EntryEvent> clubTeams = new List<EntryEvent>();
                        foreach (Entry entryMaster in Entry.GetByClub(eventObj.CombinedEvent, this.clubControl.Value))
                        {
                            clubTeams.AddRange(EntryEvent.GetForEntryMaster(entryMaster, eventObj));
                        }
                        filters.Add(clubTeams.ToArray());
                    }
                    else
                    {
                        List<EntryEvent> clubTeams = new List<EntryEvent>();
                        foreach (RelayTeam relayTeam in RelayTeam.GetTeamsByClub(eventObj, this.clubControl.Value, false))
                        {
                            clubTeams.AddRange(relayTeam.AllEntryEvents);
                        }
                        filters.Add(clubTeams.ToArray());
                    }
                }
                if (!string.IsNullOrEmpty(this.countrySearch.Value))
                {
                    if (!eventObj.IsRelay)
                    {
                        List<EntryEvent> countryTeams = new List<EntryEvent>();
                        foreach (Entry entryMaster in Entry.GetByCountry(eventObj.CombinedEvent, this.countrySearch.Value))
                        {
                            countryTeams.AddRange(EntryEvent.GetForEntryMaster(entryMaster, eventObj));
                        }
                        filters.Add(countryTeams.ToArray());
                    }
                    else
                    {
                        List<EntryEvent> countryTeams = new List<EntryEvent>();
                        foreach (RelayTeam relayTeam in RelayTeam.GetTeamsByCountry(eventObj, this.countrySearch.Value))
                        {
                            countryTeams.AddRange(relayTeam.AllEntryEvents);
                        }
                        filters.Add(countryTeams.ToArray());
                    }
                }
                if (this.envelopeNumber.Value != null)
                {
                    List<EntryEvent> envelopeEntryEvents = new List<EntryEvent>();
                    foreach (Entry entryMaster in Entry.GetByEnvelopeNumber(eventObj.CombinedEvent, this.envelopeNumber.Value.Value))
                    {
                        envelopeEntryEvents.AddRange(EntryEvent.GetForEntryMaster(entryMaster, eventObj));
                    }
                    filters.Add(envelopeEntryEvents.ToArray());
                }
                if (this.eligibility.Visible && this.eligibility.ValueSelected)
                {
                    List<EntryEvent> eligibilityEntries = new List<EntryEvent>();
                    // Scans every entry event on this event and keeps those whose owning entry has
                    // the chosen eligibility.
                    foreach (EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEvent(eventObj))
                    {
                        if (entryEvent.Entry.GetEligibility(this.eligibility.Value))
                        {
                            eligibilityEntries.Add(entryEvent);
                        }
                    }
                    filters.Add(eligibilityEntries.ToArray());
                }
                EntryEvent[] entryEvents;
                if (filters.Count > 0)
                {
                    entryEvents = DataTable.Intersection<EntryEvent>(filters.ToArray());
                }
                else
                {
                    entryEvents = EntryEvent.GetAllEntriesOnEvent(eventObj);
                }

                // Each entry event must pass the chosen result status and every ticked option.
                if (this.resultStatus.Value != null || this.eventOptions.Value.Length > 0)
                {
                    List<EntryEvent> filteredEntryEvents = new List<EntryEvent>();
                    foreach (EntryEvent entryEvent in entryEvents)
                    {
                        if (this.IncludeResultStatus(entryEvent) && this.IncludeEventOptions(entryEvent))
                        {
                            filteredEntryEvents.Add(entryEvent);
                        }
                    }
                    entryEvents = filteredEntryEvents.ToArray();
                }
                // EntryEventComparer returns null for orders that do not apply, but RefillSortBy
                // lists only orders for which it returns a comparer.
                Array.Sort(entryEvents, this.EntryEventComparer(this.sortBy.Value));

                foreach (EntryEvent entryEvent in entryEvents)
                {
                    entryEventCount++;
                    // Applies the same cap: rows stop at maxEntries, and entryEventCount keeps the
                    // full total.
                    if (entryEventRows.Count < this.maxEntries.Value)
                    {
                        GridCell[] values = new GridCell[this.entryEventColumns.NumberColumns];
                        for (int n = 0; n < this.entryEventColumns.NumberColumns; n++)
                        {
                            values[n] = this.EntryEventColumnValue(entryEvent, n);
                        }
                        entryEventRows.Add(new Grid<EntryEvent>.GridRow(entryEvent, values));
                    }
                }
            }

            // All three grids are set on every search, so the grids not in use are emptied. Their
            // labels still show zero counts.
            this.relayTeams.SetData(relayTeamRows.ToArray());
            this.countRelayTeams.Text = relayTeamCount.ToString() + " teams";
            if (relayTeamRows.Count < relayTeamCount)
            {
                this.countRelayTeams.Text += " (showing " + relayTeamRows.Count.ToString() + ")";
            }

            this.entryMasters.SetData(entryMasterRows.ToArray());
            this.countEntryMasters.Text = entryMasterCount.ToString() + " entries";
            if (entryMasterRows.Count < entryMasterCount)
            {
                this.countEntryMasters.Text += " (showing " + entryMasterRows.Count.ToString() + ")";
            }
            // A user search that yields exactly one entry row opens that entry straight away.
            // Searches run on reopen or from presets never do this. The smallest cap is 50, so a
            // single row means a single match.
            if (userInitiated)
            {
                if (entryMasterRows.Count == 1)
                {
                    this.ViewEntryMaster(entryMasterRows[0].Data);
                }
            }

            this.entryEvents.SetData(entryEventRows.ToArray());
            this.countEntryEvents.Text = entryEventCount.ToString() + " entries";
            if (entryEventRows.Count < entryEventCount)
            {
                this.countEntryEvents.Text += " (showing " + entryEventRows.Count.ToString() + ")";
            }
            // The same shortcut for the entry-event grid applies only to non-relay events.
            if (userInitiated)
            {
                if (entryEventRows.Count == 1 && !eventObj.IsRelay)
                {
                    this.ViewEntryEvent(entryEventRows[0].Data);
                }
            }
        }

        /// <summary>
        /// Returns true when no status is chosen. PartDownloaded needs some downloaded data.
        /// ResultDataNoClass needs no class yet and a result that CanCalcResult(false) accepts.
        /// Finisher needs result data with every card returned or lost/broken. Unclassified adds
        /// presence at some course control and a disqualified result.
        /// </summary>
        private bool IncludeResultStatus(EntryEvent entryEvent)
        {
            bool include = true;
            if (this.resultStatus.Value != null)
            {
                switch (this.resultStatus.Value.Value)
                {
                    case ResultStatus.PartDownloaded:
                        if (!entryEvent.PartDownloaded)
                        {
                            include = false;
                        }
                        break;

                    case ResultStatus.ResultDataNoClass:
                        if (entryEvent.Class != null || !entryEvent.CanCalcResult(false))
                        {
                            include = false;
                        }
                        break;

                    case ResultStatus.Finisher:
                        if (!entryEvent.GotResultData || !entryEvent.AllReturnedOrLostBroken)
                        {
                            include = false;
                        }
                        break;

                    case ResultStatus.Unclassified:
                        if (!entryEvent.GotResultData || !entryEvent.AllReturnedOrLostBroken || !entryEvent.PresentAtAnyCourseControl || !entryEvent.Result.Disq)
                        {
                            include = false;
                        }
                        break;

                    default:
                        // A status value with no case throws rather than being treated as a match.
                        throw new ApplicationException("Unknown result status.");
                }
            }
            return include;
        }

        /// <summary>
        /// Applies every ticked option to one entry event. All options must pass, and with none
        /// ticked the result is true. The checks follow the relay team ones but read the entry's
        /// category, club and country and the combined event's types.
        /// </summary>
        private bool IncludeEventOptions(EntryEvent entryEvent)
        {
            bool include = true;
            foreach (EventFilterOptions option in this.eventOptions.Value)
            {
                switch (option)
                {
                    case EventFilterOptions.NonCompetitive:
                        // An entry event whose Competitive value equals 65535 is left out, and any
                        // other value passes.
                        if (entryEvent.Competitive == 65535)
                        {
                            include = false;
                        }
                        break;

                    case EventFilterOptions.LostCard:
                        // Passes when any card of this entry event is flagged lost or broken.
                        bool gotLost = false;
                        foreach (SiCard siCard in entryEvent.SiCards)
                        {
                            if (siCard.CardLostBroken)
                            {
                                gotLost = true;
                                break;
                            }
                        }
                        if (!gotLost)
                        {
                            include = false;
                        }
                        break;

                    case EventFilterOptions.MissingOrInvalidCategory:
                        // With no category type no entry event passes. ShouldHave keeps blank or
                        // invalid categories. BlankOK keeps only non-blank invalid ones. Any other
                        // RequiredField value keeps the entry event.
                        if (entryEvent.Event.CombinedEvent.CategoryType == null)
                        {
                            include = false;
                        }
                        else
                        {
                            switch (entryEvent.Event.CombinedEvent.CategoryType.CategoryRequired)
                            {
                                case RequiredField.ShouldHave:
                                    if (!string.IsNullOrEmpty(entryEvent.Entry.Category) && entryEvent.Event.CombinedEvent.CategoryType.ValidCategory(entryEvent.Entry.Category))
                                    {
                                        include = false;
                                    }
                                    break;
                                case RequiredField.BlankOK:
                                    if (string.IsNullOrEmpty(entryEvent.Entry.Category) || entryEvent.Event.CombinedEvent.CategoryType.ValidCategory(entryEvent.Entry.Category))
                                    {
                                        include = false;
                                    }
                                    break;
                            }
                        }
                        break;

                    case EventFilterOptions.MissingOrInvalidClub:
                        // Follows the category rule, using the club type and
                        // ClubTypeConfigHelper.ValidateClub on the entry's club.
                        if (entryEvent.Event.CombinedEvent.ClubType == null)
                        {
                            include = false;
                        }
                        else
                        {
                            switch (entryEvent.Event.CombinedEvent.ClubType.ClubRequired)
                            {
                                case RequiredField.ShouldHave:
                                    if (!string.IsNullOrEmpty(entryEvent.Entry.Club) && ClubTypeConfigHelper.ValidateClub(entryEvent.Event.CombinedEvent.ClubType, entryEvent.Entry.Club))
                                    {
                                        include = false;
                                    }
                                    break;
                                case RequiredField.BlankOK:
                                    if (string.IsNullOrEmpty(entryEvent.Entry.Club) || ClubTypeConfigHelper.ValidateClub(entryEvent.Event.CombinedEvent.ClubType, entryEvent.Entry.Club))
                                    {
                                        include = false;
                                    }
                                    break;
                            }
                        }
                        break;

                    case EventFilterOptions.MissingOrInvalidCountryCode:
                        // Keeps entry events whose entry's country is blank or fails
                        // FlagsHelper.ValidCountry.
                        if (!string.IsNullOrEmpty(entryEvent.Entry.Country) && FlagsHelper.ValidCountry(entryEvent.Entry.Country))
                        {
                            include = false;
                        }
                        break;

                    case EventFilterOptions.ClassAssignedNotMeetingGenderOrAgeRequirements:
                        // Entry events without a class are left out. Otherwise each competitor's
                        // gender and date of birth is collected, and the entry event is kept only
                        // when Class.RequirementsMet returns false for them.
                        if (entryEvent.Class == null)
                        {
                            include = false;
                        }
                        else
                        {
                            GenderDateOfBirth[] competitors = new GenderDateOfBirth[entryEvent.Entry.Competitors.Length];
                            for (int n = 0; n < entryEvent.Entry.Competitors.Length; n++)
                            {
                                competitors[n] = new GenderDateOfBirth(entryEvent.Entry.Competitors[n].Gender, entryEvent.Entry.Competitors[n].DateOfBirth);
                            }
                            if (entryEvent.Class.RequirementsMet(competitors))
                            {
                                include = false;
                            }
                        }
                        break;
                }
            }
            return include;
        }

        /// <summary>
        /// Handles the Clear button: filters are reset, and the all-events choice, sort order and
        /// maximum count are kept.
        /// </summary>
        public void ClearCriteria()
        {
            this.ResetSearchCriteria(false);
        }

        /// <summary>
        /// Clears every filter inside one RedrawSmoothly call. With allSettings it also unticks all
        /// events and clears the sort order and maximum count. It does not re-run
        /// ConfigureEventOrAllEvents; callers that change the all-events box do that themselves.
        /// </summary>
        private void ResetSearchCriteria(bool allSettings)
        {
            this.RedrawSmoothly(delegate
            {
                this.bibNumberSearch.Clear();
                this.cardNumberSearch.Clear();
                this.name.Clear();
                this.teamName.Clear();
                this.clubControl.Value = null;
                this.countrySearch.Clear();
                this.combinedEventClass.Clear();
                this.combinedEventCourse.Clear();
                this.courseClassSelector.ClearUserChoices();
                this.relayClass.Clear();
                this.envelopeNumber.Clear();
                this.resultStatus.Clear();
                this.eventOptions.Clear();
                if (allSettings)
                {
                    this.searchAllEvents.Value = false;
                    this.sortBy.Clear();
                    this.maxEntries.Clear();
                }
            });
        }

        /// <summary>
        /// Rebuilds the Sort by choices from the comparer factory of whichever entry grid is shown,
        /// so only orders that can sort that grid appear. The previous choice is restored when it
        /// is still offered, except while the view is opening. Example: switching to all events
        /// drops SiCard, which has no entry comparer, so a previous SiCard choice is not restored.
        /// </summary>
        private void RefillSortBy()
        {
            ListEntriesView.SortOrder previousSortOrder = this.sortBy.Value;
            List<DropDownList<ListEntriesView.SortOrder>.DropDownListData> sortOrderData = new List<DropDownList<ListEntriesView.SortOrder>.DropDownListData>();
            foreach (ListEntriesView.SortOrder sortOrder in Enum.GetValues(typeof(ListEntriesView.SortOrder)))
            {
                bool? canSortBy = null;
                if (this.ShowEntryMasterGrid)
                {
                    canSortBy = EntryMasterWithEntryEventsComparer.GetComparer(this.DataTableCacheGet.Event, sortOrder) != null;
                }
                else
                {
                    canSortBy = this.EntryEventComparer(sortOrder) != null;
                }
                if (canSortBy == true)
                {
                    sortOrderData.Add(new DropDownList<ListEntriesView.SortOrder>.DropDownListData(this.SortOrderLabel(sortOrder), sortOrder));
                }
            }
            this.sortBy.Data = sortOrderData.ToArray();
            if (!this.IsOpening)
            {
                foreach (DropDownList<ListEntriesView.SortOrder>.DropDownListData data in sortOrderData)
                {
                    if (data.Data == previousSortOrder)
                    {
                        this.sortBy.Value = previousSortOrder;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The bib label depends on the grid. The entry grid for non-relay events uses the entry
        /// bib label, and every other case uses the entry-event bib label. Club and Category read
        /// their type labels directly, which is only reached when the matching comparer exists and
        /// so the type is set. Other orders use the formatted enum name.
        /// </summary>
        private string SortOrderLabel(ListEntriesView.SortOrder sortOrder)
        {
            Event eventObj = this.DataTableCacheGet.Event;

            switch (sortOrder)
            {
                case ListEntriesView.SortOrder.BibNumber:
                    if (this.ShowEntryMasterGrid && !eventObj.IsRelay)
                    {
                        return Entry.BibNumberTypeLabel(eventObj.CombinedEvent, false);
                    }
                    else
                    {
                        return EntryEvent.BibNumberTypeLabel(eventObj, false);
                    }

                case ListEntriesView.SortOrder.SiCard:
                    return "SI-Card Number";

                case ListEntriesView.SortOrder.Club:
                    return eventObj.CombinedEvent.ClubType.Label;

                case ListEntriesView.SortOrder.Category:
                    return eventObj.CombinedEvent.CategoryType.Label;

                default:
                    return CommonFunctions.FormatEnumName(sortOrder.ToString());
            }
        }

        /// <summary>
        /// Returns the sorter chain for the entry-event grid, or null when the order does not
        /// apply. That happens when bib numbers do not apply, for RelayClass on a non-relay event,
        /// when there is no club or category type, or without allocated start times. Each chain
        /// ends with name or bib as a tie-break.
        /// </summary>
        private IComparer<EntryEvent> EntryEventComparer(ListEntriesView.SortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case ListEntriesView.SortOrder.BibNumber:
                    if (this.DataTableCacheGet.Event.BibNumberApplies(false))
                    {
                        return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.BibNumber, EntryEvent.SortOrder.Name);
                    }
                    else
                    {
                        return null;
                    }

                case ListEntriesView.SortOrder.Name:
                    return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.Name);

                case ListEntriesView.SortOrder.SiCard:
                    return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.CardNumber, EntryEvent.SortOrder.Name);

                case ListEntriesView.SortOrder.Course:
                    return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.Course, EntryEvent.SortOrder.Class, EntryEvent.SortOrder.Name);

                case ListEntriesView.SortOrder.Class:
                    return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.Class, EntryEvent.SortOrder.Name);

                case ListEntriesView.SortOrder.RelayClass:
                    if (this.DataTableCacheGet.Event.IsRelay)
                    {
                        return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.RelayClass, EntryEvent.SortOrder.BibNumber);
                    }
                    else
                    {
                        return null;
                    }

                case ListEntriesView.SortOrder.Club:
                    if (this.DataTableCacheGet.Event.CombinedEvent.ClubType != null)
                    {
                        return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.Club, EntryEvent.SortOrder.Name);
                    }
                    else
                    {
                        return null;
                    }

                case ListEntriesView.SortOrder.Category:
                    if (this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null)
                    {
                        return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.Category, EntryEvent.SortOrder.Name);
                    }
                    else
                    {
                        return null;
                    }

                case ListEntriesView.SortOrder.StartTime:
                    if (this.DataTableCacheGet.Event.UseAllocatedStartTimes)
                    {
                        return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.StartListTime, EntryEvent.SortOrder.Name);
                    }
                    else
                    {
                        return null;
                    }

                case ListEntriesView.SortOrder.DownloadTime:
                    return new EntryEvent.EntryEventSorter(this.DataTableCacheGet.Event, EntryEvent.SortOrder.DownloadedDateTime, EntryEvent.SortOrder.Name);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps sort orders to relay team sorters, with Name meaning team name. Orders without a
        /// case, and Club when there is no club type, fall back to team number, so this never
        /// returns null.
        /// </summary>
        private IComparer<RelayTeam> RelayTeamComparer(ListEntriesView.SortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case ListEntriesView.SortOrder.BibNumber:
                    return new RelayTeam.RelayTeamSorter(this.DataTableCacheGet.Event, RelayTeam.SortOrder.TeamNumber);

                case ListEntriesView.SortOrder.Name:
                    return new RelayTeam.RelayTeamSorter(this.DataTableCacheGet.Event, RelayTeam.SortOrder.TeamName, RelayTeam.SortOrder.TeamNumber);

                case ListEntriesView.SortOrder.RelayClass:
                    return new RelayTeam.RelayTeamSorter(this.DataTableCacheGet.Event, RelayTeam.SortOrder.RelayClass, RelayTeam.SortOrder.TeamNumber);

                case ListEntriesView.SortOrder.Club:
                    if (this.DataTableCacheGet.Event.CombinedEvent.ClubType != null)
                    {
                        return new RelayTeam.RelayTeamSorter(this.DataTableCacheGet.Event, RelayTeam.SortOrder.Club, RelayTeam.SortOrder.TeamNumber);
                    }
                    break;
            }
            return new RelayTeam.RelayTeamSorter(this.DataTableCacheGet.Event, RelayTeam.SortOrder.TeamNumber);
        }

        /// <summary>
        /// Per-event columns take their title from the key (course/class), the event's entry-event
        /// bib label, "n/c" or "Result". Fixed columns use event labels. Anything not configured
        /// falls through to an empty string, and EntryMasterColumnApplies hides those columns.
        /// </summary>
        private string EntryMasterColumnTitle(int columnNo)
        {
            if (this.entryMasterColumns.IsEntryEventColumn(columnNo))
            {
                ListEntriesView.EntryMasterColumns.EntryEventColumnDetail detail = this.entryMasterColumns.GetEntryEventColumnDetail(columnNo);
                switch (detail.EntryEventColumnType)
                {
                    case ListEntriesView.EntryMasterColumns.EntryEventColumnType.CourseClass:
                        return detail.EntryEventKey.Title;

                    case ListEntriesView.EntryMasterColumns.EntryEventColumnType.EntryEventBibNumber:
                        if (detail.EntryEventKey.Event.BibNumberTypeEntryEvent != null)
                        {
                            return detail.EntryEventKey.Event.BibNumberTypeEntryEvent.Label;
                        }
                        break;

                    case ListEntriesView.EntryMasterColumns.EntryEventColumnType.NonCompetitive:
                        return "n/c";

                    case ListEntriesView.EntryMasterColumns.EntryEventColumnType.Result:
                        return "Result";
                }
            }
            else if (columnNo == this.entryMasterColumns.Name.Number)
            {
                return "Name";
            }
            else if (columnNo == this.entryMasterColumns.BibNumber.Number)
            {
                return Entry.BibNumberTypeLabel(this.DataTableCacheGet.Event.CombinedEvent, false);
            }
            else if (columnNo == this.entryMasterColumns.RelayTeamNumber.Number)
            {
                return "Team Number";
            }
            else if (columnNo == this.entryMasterColumns.Category.Number)
            {
                if (this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null)
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.CategoryType.Label;
                }
            }
            else if (columnNo == this.entryMasterColumns.Eligibility.Number)
            {
                EligibilityConfig.EligibilityField[] eligibilities = this.DataTableCacheGet.Event.CombinedEvent.Eligibility;
                // One eligibility field gives its own name, several share the generic title, and
                // none leaves the title empty.
                if (eligibilities.Length > 1)
                {
                    return "Eligibility";
                }
                else if (eligibilities.Length == 1)
                {
                    return eligibilities[0].Name;
                }
            }
            else if (columnNo == this.entryMasterColumns.RelayTeamName.Number)
            {
                return "Team Name";
            }
            else if (columnNo == this.entryMasterColumns.Club.Number)
            {
                if (this.DataTableCacheGet.Event.CombinedEvent.ClubType != null)
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
                }
            }
            else if (columnNo == this.entryMasterColumns.Country.Number)
            {
                return "Country";
            }

            return string.Empty;
        }

        /// <summary>
        /// Widths handed to setColumnWidths. Every per-event column gets 80, and an unknown column
        /// number gets 0.
        /// </summary>
        private int EntryMasterColumnWidth(int columnNo)
        {
            if (this.entryMasterColumns.IsEntryEventColumn(columnNo))
            {
                return 80;
            }
            else if (columnNo == this.entryMasterColumns.Name.Number)
            {
                return 170;
            }
            else if (columnNo == this.entryMasterColumns.BibNumber.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryMasterColumns.RelayTeamNumber.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryMasterColumns.Category.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryMasterColumns.Eligibility.Number)
            {
                return 100;
            }
            else if (columnNo == this.entryMasterColumns.RelayTeamName.Number)
            {
                return 100;
            }
            else if (columnNo == this.entryMasterColumns.Club.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryMasterColumns.Country.Number)
            {
                return 50;
            }
            return 0;
        }

        /// <summary>
        /// No column in the entry-per-row grid is right-aligned.
        /// </summary>
        private bool EntryMasterColumnRightAlign(int columnNo)
        {
            return false;
        }

        /// <summary>
        /// Decides which columns are hidden. A per-event n/c or Result column appears only when
        /// that key's event lets an entry take more than one course. A per-event bib column appears
        /// only when the event has an entry-event bib type. The relay team columns appear only for
        /// relay combined events.
        /// </summary>
        private bool EntryMasterColumnApplies(int columnNo)
        {
            if (this.entryMasterColumns.IsEntryEventColumn(columnNo))
            {
                ListEntriesView.EntryMasterColumns.EntryEventColumnDetail detail = this.entryMasterColumns.GetEntryEventColumnDetail(columnNo);
                switch (detail.EntryEventColumnType)
                {
                    case ListEntriesView.EntryMasterColumns.EntryEventColumnType.CourseClass:
                        return true;

                    case ListEntriesView.EntryMasterColumns.EntryEventColumnType.EntryEventBibNumber:
                        return detail.EntryEventKey.Event.BibNumberTypeEntryEvent != null;

                    case ListEntriesView.EntryMasterColumns.EntryEventColumnType.NonCompetitive:
                    case ListEntriesView.EntryMasterColumns.EntryEventColumnType.Result:
                        return detail.EntryEventKey.Event.MaximumCoursesPerEntryToUse > 1;
                }
            }
            else if (columnNo == this.entryMasterColumns.Name.Number)
            {
                return true;
            }
            else if (columnNo == this.entryMasterColumns.BibNumber.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.BibNumberApplies(false);
            }
            else if (columnNo == this.entryMasterColumns.RelayTeamNumber.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.IsRelay;
            }
            else if (columnNo == this.entryMasterColumns.Category.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null;
            }
            else if (columnNo == this.entryMasterColumns.Eligibility.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.Eligibility.Length > 0;
            }
            else if (columnNo == this.entryMasterColumns.RelayTeamName.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.IsRelay;
            }
            else if (columnNo == this.entryMasterColumns.Club.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.ClubType != null;
            }
            else if (columnNo == this.entryMasterColumns.Country.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.UseCountry;
            }
            return false;
        }

        /// <summary>
        /// Per-event cells come from the wrapped entry's entry event for the column's key. An entry
        /// without one shows an empty cell, and one without a class shows "[Entry]". Relay team
        /// number and name read the team from the first entry event, guarded by IsRelay.
        /// </summary>
        private GridCell EntryMasterColumnValue(EntryMasterWithEntryEvents entryMaster, int columnNo)
        {
            if (this.entryMasterColumns.IsEntryEventColumn(columnNo))
            {
                ListEntriesView.EntryMasterColumns.EntryEventColumnDetail detail = this.entryMasterColumns.GetEntryEventColumnDetail(columnNo);
                EntryEvent entryEvent = entryMaster.GetEntryEvent(detail.EntryEventKey);
                if (entryEvent == null)
                {
                    return GridCell.Empty;
                }
                else
                {
                    switch (detail.EntryEventColumnType)
                    {
                        case ListEntriesView.EntryMasterColumns.EntryEventColumnType.CourseClass:
                            if (entryEvent.Class == null)
                            {
                                return new GridCell("[Entry]");
                            }
                            else
                            {
                                return new GridCell(entryEvent.Class.Name);
                            }

                        case ListEntriesView.EntryMasterColumns.EntryEventColumnType.EntryEventBibNumber:
                            return this.Application.GridCellDisplayBibNumber(entryEvent.BibNumberAndColour, null, null);

                        case ListEntriesView.EntryMasterColumns.EntryEventColumnType.NonCompetitive:
                            return new GridCell(CompetitiveHelper.CompetitiveLabel(entryEvent.Competitive));

                        case ListEntriesView.EntryMasterColumns.EntryEventColumnType.Result:
                            if (entryEvent.GotResultData)
                            {
                                return new GridCell(entryEvent.ResultValue(true, null, true));
                            }
                            else
                            {
                                return GridCell.Empty;
                            }
                    }
                }
            }
            else if (columnNo == this.entryMasterColumns.Name.Number)
            {
                return new GridCell(entryMaster.EntryMaster.CombinedEvent.NameStyleType.EntryNameForListing(entryMaster.EntryMaster));
            }
            else if (columnNo == this.entryMasterColumns.BibNumber.Number)
            {
                // Bib cells stay blank when bib numbers do not apply to the combined event.
                if (!entryMaster.EntryMaster.CombinedEvent.BibNumberApplies(false))
                {
                    return GridCell.Empty;
                }
                else
                {
                    return this.Application.GridCellDisplayBibNumber(entryMaster.EntryMaster.BibNumberForDisplay(false), null, null);
                }
            }
            else if (columnNo == this.entryMasterColumns.RelayTeamNumber.Number)
            {
                if (entryMaster.EntryMaster.CombinedEvent.IsRelay)
                {
                    return new GridCell(entryMaster.RelayTeam.TeamNumber.ToString());
                }
                else
                {
                    return GridCell.Empty;
                }
            }
            else if (columnNo == this.entryMasterColumns.Category.Number)
            {
                return new GridCell(entryMaster.EntryMaster.Category);
            }
            else if (columnNo == this.entryMasterColumns.Eligibility.Number)
            {
                return new GridCell(entryMaster.EntryMaster.EligibilityString);
            }
            else if (columnNo == this.entryMasterColumns.RelayTeamName.Number)
            {
                if (entryMaster.EntryMaster.CombinedEvent.IsRelay)
                {
                    return new GridCell(entryMaster.RelayTeam.TeamName);
                }
                else
                {
                    return GridCell.Empty;
                }
            }
            else if (columnNo == this.entryMasterColumns.Club.Number)
            {
                return new GridCell(entryMaster.Club);
            }
            else if (columnNo == this.entryMasterColumns.Country.Number)
            {
                return new GridCell(entryMaster.Country);
            }
            return GridCell.Empty;
        }

        /// <summary>
        /// Titles for the entry-event grid. Category, club and eligibility titles are empty when
        /// they are not configured, and those columns are hidden.
        /// </summary>
        private string EntryEventColumnTitle(int columnNo)
        {
            if (columnNo == entryEventColumns.Name.Number)
            {
                return "Name";
            }
            else if (columnNo == this.entryEventColumns.BibNumber.Number)
            {
                return EntryEvent.BibNumberTypeLabel(this.DataTableCacheGet.Event, false);
            }
            else if (columnNo == this.entryEventColumns.SiCards.Number)
            {
                return "SI-Card";
            }
            else if (columnNo == this.entryEventColumns.Category.Number)
            {
                if (this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null)
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.CategoryType.Label;
                }
            }
            else if (columnNo == this.entryEventColumns.Eligibility.Number)
            {
                EligibilityConfig.EligibilityField[] eligibilities = this.DataTableCacheGet.Event.CombinedEvent.Eligibility;
                if (eligibilities.Length > 1)
                {
                    return "Eligibility";
                }
                else if (eligibilities.Length == 1)
                {
                    return eligibilities[0].Name;
                }
            }
            else if (columnNo == this.entryEventColumns.RelayTeam.Number)
            {
                return "Relay Team";
            }
            else if (columnNo == this.entryEventColumns.Club.Number)
            {
                if (this.DataTableCacheGet.Event.CombinedEvent.ClubType != null)
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
                }
            }
            else if (columnNo == this.entryEventColumns.Country.Number)
            {
                return "Country";
            }
            else if (columnNo == this.entryEventColumns.CourseClass.Number)
            {
                return "Course";
            }
            else if (columnNo == this.entryEventColumns.NonCompetitive.Number)
            {
                return "n/c";
            }
            else if (columnNo == this.entryEventColumns.Result.Number)
            {
                return "Result";
            }
            else if (columnNo == this.entryEventColumns.StartTime.Number)
            {
                return "Start Time";
            }
            else if (columnNo == this.entryEventColumns.EnvelopeNumber.Number)
            {
                return "Envelope Number";
            }
            else if (columnNo == this.entryEventColumns.StartTimePref.Number)
            {
                return "Start Pref.";
            }

            return string.Empty;
        }

        /// <summary>
        /// Widths handed to setColumnWidths. Name is widest at 170, and an unknown column number
        /// gets 0.
        /// </summary>
        private int EntryEventColumnWidth(int columnNo)
        {
            if (columnNo == this.entryEventColumns.Name.Number)
            {
                return 170;
            }
            else if (columnNo == this.entryEventColumns.BibNumber.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryEventColumns.SiCards.Number)
            {
                return 120;
            }
            else if (columnNo == this.entryEventColumns.Category.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryEventColumns.Eligibility.Number)
            {
                return 100;
            }
            else if (columnNo == this.entryEventColumns.RelayTeam.Number)
            {
                return 100;
            }
            else if (columnNo == this.entryEventColumns.Club.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryEventColumns.Country.Number)
            {
                return 50;
            }
            else if (columnNo == this.entryEventColumns.CourseClass.Number)
            {
                return 120;
            }
            else if (columnNo == this.entryEventColumns.NonCompetitive.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryEventColumns.Result.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryEventColumns.StartTime.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryEventColumns.EnvelopeNumber.Number)
            {
                return 80;
            }
            else if (columnNo == this.entryEventColumns.StartTimePref.Number)
            {
                return 100;
            }

            return 0;
        }

        /// <summary>
        /// Result, start time and envelope number are right-aligned; every other column is
        /// left-aligned.
        /// </summary>
        private bool EntryEventColumnRightAlign(int columnNo)
        {
            if (columnNo == this.entryEventColumns.Result.Number)
            {
                return true;
            }
            else if (columnNo == this.entryEventColumns.StartTime.Number)
            {
                return true;
            }
            else if (columnNo == this.entryEventColumns.EnvelopeNumber.Number)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Start time, envelope number and start preference appear only with allocated start times.
        /// Relay team appears only for relay events. Name, cards, course, n/c and result always
        /// show.
        /// </summary>
        private bool EntryEventColumnApplies(int columnNo)
        {
            if (columnNo == this.entryEventColumns.Name.Number)
            {
                return true;
            }
            else if (columnNo == this.entryEventColumns.BibNumber.Number)
            {
                return this.DataTableCacheGet.Event.BibNumberApplies(false);
            }
            else if (columnNo == this.entryEventColumns.SiCards.Number)
            {
                return true;
            }
            else if (columnNo == this.entryEventColumns.Category.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null;
            }
            else if (columnNo == this.entryEventColumns.Eligibility.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.Eligibility.Length > 0;
            }
            else if (columnNo == this.entryEventColumns.RelayTeam.Number)
            {
                return this.DataTableCacheGet.Event.IsRelay;
            }
            else if (columnNo == this.entryEventColumns.Club.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.ClubType != null;
            }
            else if (columnNo == this.entryEventColumns.Country.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.UseCountry;
            }
            else if (columnNo == this.entryEventColumns.CourseClass.Number)
            {
                return true;
            }
            else if (columnNo == this.entryEventColumns.NonCompetitive.Number)
            {
                return true;
            }
            else if (columnNo == this.entryEventColumns.Result.Number)
            {
                return true;
            }
            else if (columnNo == this.entryEventColumns.StartTime.Number)
            {
                return this.DataTableCacheGet.Event.UseAllocatedStartTimes;
            }
            else if (columnNo == this.entryEventColumns.EnvelopeNumber.Number)
            {
                return this.DataTableCacheGet.Event.UseAllocatedStartTimes;
            }
            else if (columnNo == this.entryEventColumns.StartTimePref.Number)
            {
                return this.DataTableCacheGet.Event.UseAllocatedStartTimes;
            }
            return false;
        }

        /// <summary>
        /// Builds one cell per column for an entry event, reading most personal details from the
        /// owning entry. Club and country are read from the entry event itself.
        /// </summary>
        private GridCell EntryEventColumnValue(EntryEvent entryEvent, int columnNo)
        {
            if (columnNo == this.entryEventColumns.Name.Number)
            {
                return new GridCell(entryEvent.Event.CombinedEvent.NameStyleType.EntryNameForListing(entryEvent.Entry));
            }
            else if (columnNo == this.entryEventColumns.BibNumber.Number)
            {
                if (!entryEvent.Event.BibNumberApplies(false))
                {
                    return GridCell.Empty;
                }
                else
                {
                    return this.Application.GridCellDisplayBibNumber(entryEvent.BibNumberForDisplay(false), null, null);
                }
            }
            else if (columnNo == this.entryEventColumns.SiCards.Number)
            {
                // Multiple card numbers are joined with "/", for example "1234/5678".
                return new GridCell(string.Join("/", entryEvent.CardNumbersForDisplay));
            }
            else if (columnNo == this.entryEventColumns.Category.Number)
            {
                return new GridCell(entryEvent.Entry.Category);
            }
            else if (columnNo == this.entryEventColumns.Eligibility.Number)
            {
                return new GridCell(entryEvent.Entry.EligibilityString);
            }
            else if (columnNo == this.entryEventColumns.RelayTeam.Number)
            {
                if (entryEvent.Event.IsRelay)
                {
                    return new GridCell(entryEvent.RelayTeam.TeamName);
                }
                else
                {
                    return GridCell.Empty;
                }
            }
            else if (columnNo == this.entryEventColumns.Club.Number)
            {
                return new GridCell(entryEvent.Club);
            }
            else if (columnNo == this.entryEventColumns.Country.Number)
            {
                return new GridCell(entryEvent.Country);
            }
            else if (columnNo == this.entryEventColumns.CourseClass.Number)
            {
                // Shows the course name, plus the class name in parentheses when
                // ShouldPrintClassName is set. Example: course Blue with class M21 shows "Blue
                // (M21)". An entry event with no class gives an empty cell.
                string value = string.Empty;
                if (entryEvent.Class != null)
                {
                    value = entryEvent.Class.Course.Name;
                    if (entryEvent.Class.ShouldPrintClassName)
                    {
                        value += " (" + entryEvent.Class.Name + ")";
                    }
                }
                return new GridCell(value);
            }
            else if (columnNo == this.entryEventColumns.NonCompetitive.Number)
            {
                return new GridCell(CompetitiveHelper.CompetitiveLabel(entryEvent.Competitive));
            }
            else if (columnNo == this.entryEventColumns.Result.Number)
            {
                if (entryEvent.GotResultData)
                {
                    return new GridCell(entryEvent.ResultValue(true, null, true));
                }
                else
                {
                    return GridCell.Empty;
                }
            }
            else if (columnNo == this.entryEventColumns.StartTime.Number)
            {
                // Blank until a start time has been allocated.
                if (entryEvent.AllocatedStartTime != null)
                {
                    return new GridCell(entryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, entryEvent.AllocatedStartTime, false));
                }
                else
                {
                    return GridCell.Empty;
                }
            }
            else if (columnNo == this.entryEventColumns.EnvelopeNumber.Number)
            {
                if (entryEvent.Entry.EnvelopeNumber != null)
                {
                    return new GridCell(entryEvent.Entry.EnvelopeNumber.Value.ToString());
                }
                else
                {
                    return GridCell.Empty;
                }
            }
            else if (columnNo == this.entryEventColumns.StartTimePref.Number)
            {
                if (entryEvent.StartTimePref != null)
                {
                    return new GridCell(CommonFunctions.FormatEnumName(entryEvent.StartTimePref.Value.ToString()));
                }
                else
                {
                    return GridCell.Empty;
                }
            }
            return GridCell.Empty;
        }

        /// <summary>
        /// Leg columns are numbered from 1, so repeat index 0 is titled "Leg 1". The
        /// non-competitive column has no title, and its cells show "n/c".
        /// </summary>
        private string RelayTeamColumnTitle(Event eventObj, int columnNo)
        {
            if (this.relayTeamColumns.Legs.ContainsColumnNo(columnNo))
            {
                return "Leg " + (this.relayTeamColumns.Legs.GetRepeatPtrFromColumnNumber(columnNo) + 1).ToString();
            }
            else if (columnNo == this.relayTeamColumns.TeamNumber.Number)
            {
                return "Team Number";
            }
            else if (columnNo == this.relayTeamColumns.RelayClass.Number)
            {
                return "Class";
            }
            else if (columnNo == this.relayTeamColumns.NonCompetitive.Number)
            {
                return string.Empty;
            }
            else if (columnNo == this.relayTeamColumns.TeamName.Number)
            {
                return "Team Name";
            }
            else if (columnNo == this.relayTeamColumns.Category.Number)
            {
                if (eventObj.RelayCategoryType != null)
                {
                    return eventObj.RelayCategoryType.Label;
                }
            }
            else if (columnNo == this.relayTeamColumns.Club.Number)
            {
                if (eventObj.CombinedEvent.ClubType != null)
                {
                    return eventObj.CombinedEvent.ClubType.Label;
                }
            }
            else if (columnNo == this.relayTeamColumns.Country.Number)
            {
                return "Country";
            }
            else if (columnNo == this.relayTeamColumns.Names.Number)
            {
                return "Names";
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Widths handed to setColumnWidths. Each leg column gets 50 and Names gets the widest,
        /// 250.
        /// </summary>
        private int RelayTeamColumnWidth(int columnNo)
        {
            if (this.relayTeamColumns.Legs.ContainsColumnNo(columnNo))
            {
                return 50;
            }
            else if (columnNo == this.relayTeamColumns.TeamNumber.Number)
            {
                return 80;
            }
            else if (columnNo == this.relayTeamColumns.RelayClass.Number)
            {
                return 100;
            }
            else if (columnNo == this.relayTeamColumns.NonCompetitive.Number)
            {
                return 50;
            }
            else if (columnNo == this.relayTeamColumns.TeamName.Number)
            {
                return 200;
            }
            else if (columnNo == this.relayTeamColumns.Category.Number)
            {
                return 80;
            }
            else if (columnNo == this.relayTeamColumns.Club.Number)
            {
                return 80;
            }
            else if (columnNo == this.relayTeamColumns.Country.Number)
            {
                return 50;
            }
            else if (columnNo == this.relayTeamColumns.Names.Number)
            {
                return 250;
            }

            return 0;
        }

        /// <summary>
        /// Only category, club and country depend on the event's configuration. Leg columns always
        /// show, including those beyond a team's own leg count.
        /// </summary>
        private bool RelayTeamColumnApplies(Event eventObj, int columnNo)
        {
            if (this.relayTeamColumns.Legs.ContainsColumnNo(columnNo))
            {
                return true;
            }
            else if (columnNo == relayTeamColumns.TeamNumber.Number)
            {
                return true;
            }
            else if (columnNo == relayTeamColumns.RelayClass.Number)
            {
                return true;
            }
            else if (columnNo == this.relayTeamColumns.NonCompetitive.Number)
            {
                return true;
            }
            else if (columnNo == this.relayTeamColumns.TeamName.Number)
            {
                return true;
            }
            else if (columnNo == this.relayTeamColumns.Category.Number)
            {
                return eventObj.RelayCategoryType != null;
            }
            else if (columnNo == this.relayTeamColumns.Club.Number)
            {
                return eventObj.CombinedEvent.ClubType != null;
            }
            else if (columnNo == this.relayTeamColumns.Country.Number)
            {
                return eventObj.CombinedEvent.UseCountry;
            }
            else if (columnNo == this.relayTeamColumns.Names.Number)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leg columns show GaffleName for legs within the team's class and are blank beyond them.
        /// Example: with a four-leg maximum, a three-leg team leaves Leg 4 blank. Names joins the
        /// team's member names with commas.
        /// </summary>
        private string RelayTeamColumnValue(RelayTeam team, int columnNo)
        {
            if (this.relayTeamColumns.Legs.ContainsColumnNo(columnNo))
            {
                int legNo = this.relayTeamColumns.Legs.GetRepeatPtrFromColumnNumber(columnNo) + 1;
                if (legNo <= team.RelayClass.NumLegs)
                {
                    return team.GaffleName(legNo);
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (columnNo == this.relayTeamColumns.TeamNumber.Number)
            {
                return team.TeamNumber.ToString();
            }
            else if (columnNo == this.relayTeamColumns.RelayClass.Number)
            {
                return team.RelayClass.Name;
            }
            else if (columnNo == this.relayTeamColumns.NonCompetitive.Number)
            {
                if (team.NonCompetitive)
                {
                    return "n/c";
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (columnNo == this.relayTeamColumns.TeamName.Number)
            {
                return team.TeamName;
            }
            else if (columnNo == this.relayTeamColumns.Category.Number)
            {
                return team.Category;
            }
            else if (columnNo == this.relayTeamColumns.Club.Number)
            {
                return team.Club;
            }
            else if (columnNo == this.relayTeamColumns.Country.Number)
            {
                return team.Country;
            }
            else if (columnNo == this.relayTeamColumns.Names.Number)
            {
                return string.Join(", ", team.EntryMasterNames);
            }

            return string.Empty;
        }

        /// <summary>
        /// Stores presets for the next OpenViewStartAction. Nothing on screen changes until then.
        /// </summary>
        public void SetSearchCriteria(SearchCriteria searchCriteria)
        {
            this.searchCriteria = searchCriteria;
        }
    }
}
