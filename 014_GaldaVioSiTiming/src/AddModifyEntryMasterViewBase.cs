/*
 * Lets a derived view fill in archived personal details for each competitor of a combined-class
 * entry, first by card number, then by membership number, then by name. Search creates a
 * SearchResults object that walks the competitors. It pauses whenever it must ask the user to pick
 * between several archive records or open the name search view. When the name search view closes,
 * OpenViewFromChildShowData resumes the walk. At the end, the chosen archives are pushed into the
 * entry master control and the resulting card numbers are passed to the caller's delegate. Derived
 * views must call BuildEntryMasterControl before the view is opened, validated or saved, because
 * every other member reads entryMasterControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;

/// @file

namespace GaldaVio.SiTiming
{
    /// @brief This is the view for adding or modifying an entry for combined classes
    public abstract class AddModifyEntryMasterViewBase : View<SiTiming>
    {

        /// @brief Constructor
        /// @param application The SiTiming application object
        /// @param parentView The parent view from which this view was called
        public AddModifyEntryMasterViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // The name search view is created once and reused for every name lookup, so its fields
            // persist between openings and are refreshed through SetSearchCriteria and
            // OpenViewShowData.
            this.searchResultsView = new AddModifyEntryMasterSearchResultsView(application, this);
        }

        /// <summary>
        /// Until this runs, entryMasterControl is null, and OpenViewShowData, ExtraValidation,
        /// SaveQuestions and SearchResults would all fail when they dereference it.
        /// </summary>
        protected void BuildEntryMasterControl(bool isModifyEntryMaster, bool isEditEventEntry, AddModifyEntryMasterControl.ChangeCompetitorsDelegate changeCompetitors)
        {
            this.entryMasterControl = new AddModifyEntryMasterControl(this, this, isModifyEntryMaster, isEditEventEntry, changeCompetitors);
        }

        /// @brief Perform actions when the View is opened
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The control is configured after the base class has shown its data.
            this.entryMasterControl.Configure(true);
        }

        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();

            // See if there was a search to resume after the search results were shown
            if (this.searchResults != null)
            {
                // searchResults stays non-null after a search finishes. Returning from any child
                // view therefore calls ResumeSearchIfNeeded, which does nothing unless a name
                // lookup is pending.
                this.searchResults.ResumeSearchIfNeeded();
            }
        }

        public void Search(int?[] cardNumbersIn, SearchFinishedDelegate searchFinishedDelegate)
        {
            // Replaces any earlier search. The SearchResults constructor starts the work at once,
            // so if no question or name lookup is needed, searchFinishedDelegate can already have
            // run before this assignment completes.
            this.searchResults = new SearchResults(this, cardNumbersIn, searchFinishedDelegate);
        }

        /*
         * Properties
         */

        /// @brief The user control which displays and validates competitor information
        protected AddModifyEntryMasterControl EntryMasterControl { get { return this.entryMasterControl; } }

        /*
         * Methods overridden from base classes
         */

        // @brief Validate the view
        protected override bool ExtraValidation()
        {
            // Assume it is OK
            bool okSoFar = base.ExtraValidation();

            // The control is validated even when the base validation has already failed, because
            // the result is only combined afterwards.
            if (!this.entryMasterControl.Validate())
            {
                okSoFar = false;
            }

            return okSoFar;
        }

        /// @brief Save questions which are displayed at once
        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                // The base class questions come first, followed by those from the entry master
                // control, all shown together.
                List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);
                questions.AddRange(this.entryMasterControl.SaveQuestions());
                return questions.ToArray();
            }
        }

        /*
         * Search Results View
         */

        private class AddModifyEntryMasterSearchResultsView : View<SiTiming>, ISearchView
        {
            /*
             * Constructor
             */

            /// @brief Constructor
            /// @param application The SiTiming application
            /// @param parentView The parent View invoking this one
            public AddModifyEntryMasterSearchResultsView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            /*
             * Standard methods, which may be overwritten
             */

            // @brief Create the human readable name
            // The human readable name will be used in log files
            // @returns Human readable name
            public override string GetName()
            {
                return "Search Archive by Name";
            }

            /// <summary>
            /// Builds the name box, the Skip and Search buttons and a grid of archive records. The
            /// grid starts with the column count for zero membership types and is resized in
            /// OpenViewShowData once the event's membership types are known.
            /// </summary>
            protected override void DelayedBuild()
            {
                this.name = new TextBoxText(this);
                this.name.Label = "Name";

                LayoutPanel buttonPanel = new LayoutPanel(this, true);

                Button skipButton = new Button(buttonPanel);
                skipButton.Text = "Skip";
                skipButton.SetImage("Back.gif");
                // Skip closes the view without choosing anything. archiveChosen stays null, so the
                // resumed search leaves this competitor without an archive.
                skipButton.ClickDelegate = delegate() { this.Application.CloseView(); };

                Button searchButton = new Button(buttonPanel);
                searchButton.SetAction(WinAction.Search);

                this.grid = new Grid<CardArchive>(this, new Columns(0).NumberColumns);
                // Drilling down on a row hands that row's CardArchive to ChooseName.
                this.grid.DrillDownDelegate = this.ChooseName;
                this.grid.DrillDownImage = "Action.gif";
            }

            /// @brief Perform actions when the View is opened
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                // Cleared on every opening so that a choice made in an earlier lookup cannot be
                // reused for the next competitor.
                this.archiveChosen = null;

                CombinedEvent combinedEvent = this.DataTableCacheGet<CombinedEvent>();

                // Shows the name being looked up in the standard display style, and this becomes
                // the search text.
                this.name.Value = NameStyleType.CompetitorNameForDisplay(NameStyleType.CompetitorNameStyleStandard, this.nameSearchFor);

                // Initialize columns
                this.columns = new Columns(combinedEvent.MembershipTypes.Length);

                // Initialize the grid
                this.grid.Redimension(this.columns.NumberColumns);

                // Set the titles
                string[] titles = new string[this.grid.getColumnCount()];
                bool[] titlesNotApplicableGreyedOut = new bool[this.grid.getColumnCount()];
                int[] columnWidths = new int[this.grid.getColumnCount()];
                // Titles, hidden flags and widths all come from the same column-to-meaning
                // dispatch, so the three arrays line up by column number.
                for (int columnNo = 0; columnNo < this.columns.NumberColumns; ++columnNo)
                {
                    titles[columnNo] = this.ColumnTitle(columnNo);
                    titlesNotApplicableGreyedOut[columnNo] = ! this.ColumnApplies(columnNo);
                    columnWidths[columnNo] = this.ColumnWidth(columnNo);
                }
                this.grid.SetTitles(titles);
                // A column is hidden where ColumnApplies returns false, which happens for Category
                // without a category type, Club without a club type, and Country when the event
                // does not use countries.
                this.grid.SetColumnHides(titlesNotApplicableGreyedOut);
                this.grid.setColumnWidths(columnWidths);
            }

            protected override void OpenViewStartAction()
            {
                base.OpenViewStartAction();
                // The search runs as soon as the view opens, using the prefilled name, so the user
                // sees matches without pressing Search.
                this.Search();
            }

            /*
             * Data manipulation methods
             */

            public void Search()
            {
                // Nothing changes when validation fails, and the grid keeps its previous rows.
                if (this.ValidateView())
                {
                    CombinedEvent combinedEvent = this.DataTableCacheGet<CombinedEvent>();

                    List<CardArchive> archives = new List<CardArchive>();
                    foreach (CardArchive cardArchive in CardArchive.FindByName(this.Application.Database, this.name.Value))
                    {
                        // Only archive records whose status allows personal details are listed.
                        if (CardArchiveStatusHelper.PersonalDetailsApply(cardArchive.Status))
                        {
                            archives.Add(cardArchive);
                        }
                    }
                    CardArchive[] sortedArchives = archives.ToArray();
                    // Rows are ordered by forename, then surname, card number and membership
                    // number.
                    Array.Sort(sortedArchives, new CardArchive.CardArchiveSorter(CardArchive.SortOrder.ForenameSurnameCardNoMemNo));

                    List<Grid<CardArchive>.GridRow> gridRows = new List<Grid<CardArchive>.GridRow>();
                    foreach (CardArchive cardArchive in sortedArchives)
                    {
                        // The array is indexed like combinedEvent.MembershipTypes, so a repeat
                        // pointer from the membership column selects the matching membership.
                        // Entries may be null where the record has no membership of that type.
                        CardArchiveMembership[] cardArchiveMemberships = new CardArchiveMembership[combinedEvent.MembershipTypes.Length];

                        for (int i = 0; i < cardArchiveMemberships.Length; ++i)
                        {
                            cardArchiveMemberships[i] = cardArchive.GetCardArchiveMembership(combinedEvent.MembershipTypes[i]);
                        }

                        string[] gridValues = new string[this.grid.getColumnCount()];
                        for (int columnNo = 0; columnNo < this.columns.NumberColumns; ++columnNo)
                        {
                            gridValues[columnNo] = this.ColumnValue(cardArchive, cardArchiveMemberships, columnNo);
                        }

                        gridRows.Add(new Grid<CardArchive>.GridRow(cardArchive, gridValues));
                    }


                    // An empty match list clears the grid rather than keeping earlier rows.
                    this.grid.SetData(gridRows.ToArray());
                }
            }

            /*
             * Private methods to show data in the grid
             */

            private string ColumnTitle(int columnNo)
            {
                // Membership columns are checked first. GetRepeatPtrFromColumnNumber turns the
                // column number into an index into the event's membership types, which names the
                // column.
                if (this.columns.MembershipNumbers.ContainsColumnNo(columnNo))
                {
                    return MembershipTypeHelper.MembershipNumberName(this.DataTableCacheGet<CombinedEvent>().MembershipTypes[this.columns.MembershipNumbers.GetRepeatPtrFromColumnNumber(columnNo)]);
                }
                else if (columnNo == this.columns.Name.Number)
                {
                    return "Name";
                }
                else if (columnNo == this.columns.SiCard.Number)
                {
                    return "SI-Card";
                }
                else if (columnNo == this.columns.Gender.Number)
                {
                    return "Gender";
                }
                else if (columnNo == this.columns.DateOfBirth.Number)
                {
                    return "Date of Birth";
                }
                else if (columnNo == this.columns.Category.Number)
                {
                    // An empty title is used when the event has no category type. That column is
                    // also hidden by ColumnApplies.
                    return this.DataTableCacheGet<CombinedEvent>().CategoryType != null ? this.DataTableCacheGet<CombinedEvent>().CategoryType.Label : string.Empty;
                }
                else if (columnNo == this.columns.Club.Number)
                {
                    return this.DataTableCacheGet<CombinedEvent>().ClubType != null ? this.DataTableCacheGet<CombinedEvent>().ClubType.Label : string.Empty;
                }
                else if (columnNo == this.columns.Country.Number)
                {
                    return "Country";
                }
                else
                {
                    return string.Empty;
                }
            }

            private bool ColumnApplies(int columnNo)
            {
                // The branch order mirrors ColumnTitle, ColumnWidth and ColumnValue. A new column
                // must be added to all four methods in the same way.
                if (this.columns.MembershipNumbers.ContainsColumnNo(columnNo))
                {
                    return true;
                }
                else if (columnNo == this.columns.Name.Number)
                {
                    return true;
                }
                else if (columnNo == this.columns.SiCard.Number)
                {
                    return true;
                }
                else if (columnNo == this.columns.Gender.Number)
                {
                    return true;
                }
                else if (columnNo == this.columns.DateOfBirth.Number)
                {
                    return true;
                }
                else if (columnNo == this.columns.Category.Number)
                {
                    return this.DataTableCacheGet<CombinedEvent>().CategoryType != null;
                }
                else if (columnNo == this.columns.Club.Number)
                {
                    return this.DataTableCacheGet<CombinedEvent>().ClubType != null;
                }
                else if (columnNo == this.columns.Country.Number)
                {
                    return this.DataTableCacheGet<CombinedEvent>().UseCountry;
                }
                else
                {
                    return false;
                }
            }

            private int ColumnWidth(int columnNo)
            {
                // Widths are fixed per kind of column, and every membership number column gets the
                // same width.
                if (this.columns.MembershipNumbers.ContainsColumnNo(columnNo))
                {
                    return 80;
                }
                else if (columnNo == this.columns.Name.Number)
                {
                    return 200;
                }
                else if (columnNo == this.columns.SiCard.Number)
                {
                    return 60;
                }
                else if (columnNo == this.columns.Gender.Number)
                {
                    return 40;
                }
                else if (columnNo == this.columns.DateOfBirth.Number)
                {
                    return 80;
                }
                else if (columnNo == this.columns.Category.Number)
                {
                    return 80;
                }
                else if (columnNo == this.columns.Club.Number)
                {
                    return 150;
                }
                else if (columnNo == this.columns.Country.Number)
                {
                    return 50;
                }
                else
                {
                    return 0;
                }
            }

            private string ColumnValue(CardArchive cardArchive, CardArchiveMembership[] cardArchiveMemberships, int columnNo)
            {
                if (this.columns.MembershipNumbers.ContainsColumnNo(columnNo))
                {
                    // A record with no membership of this column's type shows an empty cell.
                    return cardArchiveMemberships[this.columns.MembershipNumbers.GetRepeatPtrFromColumnNumber(columnNo)] != null ? cardArchiveMemberships[this.columns.MembershipNumbers.GetRepeatPtrFromColumnNumber(columnNo)].MembershipNumber : string.Empty;
                }
                else if (columnNo == this.columns.Name.Number)
                {
                    return cardArchive.NameForDisplay;
                }
                else if (columnNo == this.columns.SiCard.Number)
                {
                    return cardArchive.CardNumber.HasValue ? cardArchive.CardNumber.ToString() : string.Empty;
                }
                else if (columnNo == this.columns.Gender.Number)
                {
                    return cardArchive.Gender.HasValue ? cardArchive.Gender.Value.ToString() : string.Empty;
                }
                else if (columnNo == this.columns.DateOfBirth.Number)
                {
                    return cardArchive.DateOfBirth.HasValue ? cardArchive.DateOfBirth.Value.ToShortString() : string.Empty;
                }
                else if (columnNo == this.columns.Category.Number)
                {
                    CombinedEvent combinedEvent = this.DataTableCacheGet<CombinedEvent>();
                    // The category is worked out from the archived gender and date of birth as of
                    // the event's age date, not read from the archive.
                    return combinedEvent.CategoryType != null ? combinedEvent.CategoryType.CategoryFromGenderDateOfBirth(combinedEvent.DateForAge, cardArchive.Gender, cardArchive.DateOfBirth) : string.Empty;
                }
                else if (columnNo == this.columns.Club.Number)
                {
                    if (this.DataTableCacheGet<CombinedEvent>().ClubType != null)
                    {
                        // Memberships are scanned in membership-type order, and the first
                        // non-empty club wins. For example, if the first type has no club but the
                        // second has one, the second type's club is shown.
                        foreach (CardArchiveMembership cardArchiveMembership in cardArchiveMemberships)
                        {
                            if (cardArchiveMembership != null && ! string.IsNullOrEmpty(cardArchiveMembership.Club))
                            {
                                return cardArchiveMembership.Club;
                            }
                        }
                    }
                    return string.Empty;
                }
                else if (columnNo == this.columns.Country.Number)
                {
                    return this.DataTableCacheGet<CombinedEvent>().UseCountry ? cardArchive.Country : string.Empty;
                }
                else
                {
                    return string.Empty;
                }
            }

            /*
             * Event Handlers
             */

            private void ChooseName(CardArchive archive)
            {
                // Closing the view returns control to the parent. The parent's
                // OpenViewFromChildShowData then reads ArchiveChosen through ResumeSearchIfNeeded.
                this.archiveChosen = archive;
                this.Application.CloseView();
            }

            public void SetSearchCriteria(ForenameSurname nameSearchFor)
            {
                // This must be called before the view is opened, because OpenViewShowData copies
                // this name into the search box.
                this.nameSearchFor = nameSearchFor;
            }

            /*
             * Public functions
             */

            public CardArchive ArchiveChosen { get { return this.archiveChosen; } }

            /*
             * Columns
             */

            private class Columns : ColumnsBase
            {
                /// <summary>
                /// Each column is registered with the base list in the order it is created here.
                /// The membership number columns are a repeating group with one column per
                /// membership type of the event.
                /// </summary>
                public Columns(int numMembershipTypes)
                    : base(false)
                {
                    this.Name = new Column(this.columns);
                    this.SiCard = new Column(this.columns);
                    this.Gender = new Column(this.columns);
                    this.DateOfBirth = new Column(this.columns);
                    this.Category = new Column(this.columns);
                    this.Club = new Column(this.columns);
                    this.Country = new Column(this.columns);
                    this.MembershipNumbers = new RepeatingColumn(this.columns, numMembershipTypes);
                }

                public Column Name
                {
                    get;
                    private set;
                }

                public Column SiCard
                {
                    get;
                    private set;
                }

                public Column Gender
                {
                    get;
                    private set;
                }

                public Column DateOfBirth
                {
                    get;
                    private set;
                }

                public Column Category
                {
                    get;
                    private set;
                }

                public Column Club
                {
                    get;
                    private set;
                }

                public Column Country
                {
                    get;
                    private set;
                }

                public RepeatingColumn MembershipNumbers
                {
                    get;
                    private set;
                }

            }

            /*
             * Private Data
             */

            private ForenameSurname nameSearchFor;
            /// <summary>
            /// This is set only by a drill-down and reset on each opening, so it is null after Skip
            /// or after closing without a choice.
            /// </summary>
            private CardArchive archiveChosen;
            private Columns columns;
            private TextBoxText name;
            private Grid<CardArchive> grid;

        }

        /*
         * Search
         */

        public delegate void SearchFinishedDelegate(int?[] cardNumbersOut);

        /// <summary>
        /// Holds the state of one search across user interactions. It stores one archive slot per
        /// competitor, and each step calls the next directly or through a question or child-view
        /// callback. The search moves in three stages: card numbers in the constructor, then each
        /// membership type across all competitors, then names.
        /// </summary>
        private class SearchResults
        {
            public SearchResults(AddModifyEntryMasterViewBase view, int?[] cardNumbersIn, SearchFinishedDelegate searchFinishedDelegate)
            {
                this.view = view;
                this.cardNumbersIn = cardNumbersIn;
                this.searchFinishedDelegate = searchFinishedDelegate;

                // There is one slot per competitor on the control. Card numbers beyond that count
                // are ignored, and missing ones leave slots null.
                this.cardArchives = new CardArchive[this.view.entryMasterControl.NumberCompetitors];
                for (int i = 0; i < Math.Min(cardNumbersIn.Length, this.cardArchives.Length); ++i)
                {
                    if (cardNumbersIn[i].HasValue)
                    {
                        CardArchive cardArchive = CardArchive.FindByCardNumber(this.view.Application.Database, cardNumbersIn[i].Value);
                        // A card number only fills the slot if its archive record has the
                        // CardLoaned status. Otherwise the competitor is left for the membership
                        // and name stages.
                        if (cardArchive != null && cardArchive.Status == CardArchiveStatus.CardLoaned)
                        {
                            this.cardArchives[i] = cardArchive;
                        }
                    }
                }

                // The stages begin here, with membership type 0 and competitor 0.
                this.SearchMembershipNumber(0, 0);
            }

            /// <summary>
            /// This works like a nested loop written as recursion: competitors advance inside each
            /// membership type. For example, with 2 types and 3 competitors, the order is
            /// (0,0),(0,1),(0,2),(1,0)…(1,2), and then SearchName(0).
            /// </summary>
            private void SearchMembershipNumber(int memTypePtr, int compNo)
            {
                CombinedEvent combinedEvent = this.view.DataTableCacheGet<CombinedEvent>();

                if (memTypePtr >= combinedEvent.MembershipTypes.Length)
                {
                    this.SearchName(0);
                }
                else if (compNo >= this.view.entryMasterControl.NumberCompetitors)
                {
                    this.SearchMembershipNumber(memTypePtr + 1, 0);
                }
                else
                {
                    bool stillSearching = true;

                    // A slot already filled by a card number or an earlier membership type is not
                    // searched again.
                    if (this.cardArchives[compNo] == null)
                    {
                        AddModifyEntryMasterControl.ICompetitorControl competitorControl = this.view.entryMasterControl.GetActiveCompetitorControlForCompetitorNo(compNo);
                        if (competitorControl != null)
                        {
                            string membershipNumber = competitorControl.GetMembershipNumber(memTypePtr);
                            if (!string.IsNullOrEmpty(membershipNumber))
                            {
                                CardArchive[] cardArchives = CardArchive.FindByMembershipNumber(this.view.Application.Database, combinedEvent.MembershipTypes[memTypePtr], membershipNumber);
                                if (cardArchives.Length > 0)
                                {
                                    // A single match is taken directly. With several matches, the
                                    // first one is taken silently if a card number was supplied
                                    // for this competitor. Otherwise the user is asked.
                                    if (cardArchives.Length == 1 || (compNo < this.cardNumbersIn.Length && this.cardNumbersIn[compNo].HasValue))
                                    {
                                        this.cardArchives[compNo] = cardArchives[0];
                                    }
                                    else
                                    {
                                        stillSearching = false;
                                        // stillSearching is cleared because ChooseMembershipNumber
                                        // now owns the continuation, and advancing here as well
                                        // would run the rest of the search twice.
                                        this.ChooseMembershipNumber(membershipNumber + " has " + cardArchives.Length.ToString() + " different SI-Card archive records.", new Queue<CardArchive>(cardArchives), memTypePtr, compNo);
                                    }
                                }
                            }
                        }
                    }

                    if (stillSearching)
                    {
                        this.SearchMembershipNumber(memTypePtr, compNo + 1);
                    }
                }
            }

            /// <summary>
            /// Offers the candidates one at a time. Yes stores that archive and moves to the next
            /// competitor, and No offers the next candidate. Once every candidate is declined, the
            /// slot stays empty and the search moves on. For example, if 3 records are all
            /// declined, the competitor goes on to the name stage.
            /// </summary>
            private void ChooseMembershipNumber(string baseQuestion, Queue<CardArchive> archivesToChoose, int memTypeNo, int compNo)
            {
                if (archivesToChoose.Count == 0)
                {
                    this.SearchMembershipNumber(memTypeNo, compNo + 1);
                }
                else
                {
                    CardArchive archive = archivesToChoose.Dequeue();
                    string label;
                    if (archive.CardNumber.HasValue)
                    {
                        label = archive.CardNumber.ToString();
                    }
                    else
                    {
                        label = "[No Card]";
                    }

                    // The search continues only inside these callbacks, so nothing further happens
                    // until the question is answered.
                    this.view.Application.ShowQuestion(baseQuestion + " Use " + label + "?",
                        delegate()
                        {
                            this.cardArchives[compNo] = archive;
                            this.SearchMembershipNumber(memTypeNo, compNo + 1);
                        },
                        delegate()
                        {
                            this.ChooseMembershipNumber(baseQuestion, archivesToChoose, memTypeNo, compNo);
                        });
                }
            }

            /// <summary>
            /// This runs after every membership type has been tried. It opens the name search view
            /// for the first competitor that is still unmatched and has a name, then stops until
            /// ResumeSearchIfNeeded calls back.
            /// </summary>
            private void SearchName(int compNo)
            {
                if (compNo >= this.view.entryMasterControl.NumberCompetitors)
                {
                    this.SetValuesToScreen();
                }
                else
                {
                    bool stillSearching = true;

                    if (this.cardArchives[compNo] == null)
                    {
                        AddModifyEntryMasterControl.ICompetitorControl competitorControl = this.view.entryMasterControl.GetActiveCompetitorControlForCompetitorNo(compNo);
                        if (competitorControl != null)
                        {
                            ForenameSurname nameSearchFor = null;

                            // A name is only used when the event's name style uses competitor
                            // names and the control holds a non-empty name.
                            if (this.view.DataTableCacheGet<CombinedEvent>().NameStyleType.UseCompetitorNames && ! ForenameSurname.IsNullOrEmpty(competitorControl.Name))
                            {
                                nameSearchFor = competitorControl.Name;
                            }

                            if (nameSearchFor == null && this.cardArchives[compNo] != null)
                            {
                                nameSearchFor = this.cardArchives[compNo].ForenameSurname;
                            }

                            if (! ForenameSurname.IsNullOrEmpty(nameSearchFor))
                            {
                                stillSearching = false;

                                // The competitor number is recorded so that ResumeSearchIfNeeded
                                // knows which slot the chosen archive belongs to.
                                this.nameSearchInProgressCompNo = compNo;
                                this.view.searchResultsView.SetSearchCriteria(nameSearchFor);
                                this.view.Application.OpenView(this.view.searchResultsView);
                            }
                        }
                    }

                    if (stillSearching)
                    {
                        this.SearchName(compNo + 1);
                    }
                }
            }

            /// <summary>
            /// Fills the pending slot with the archive chosen in the name view, if there was one,
            /// and then continues with the next competitor.
            /// </summary>
            public void ResumeSearchIfNeeded()
            {
                if (this.nameSearchInProgressCompNo.HasValue)
                {
                    int compNo = this.nameSearchInProgressCompNo.Value;

                    CardArchive cardArchive = this.view.searchResultsView.ArchiveChosen;
                    if (cardArchive != null)
                    {
                        this.cardArchives[compNo] = cardArchive;
                    }
                    // This is cleared before continuing, so a later return from another child view
                    // cannot apply the same choice twice.
                    this.nameSearchInProgressCompNo = null;

                    this.SearchName(compNo + 1);
                }
            }

            private void SetValuesToScreen()
            {
                // The whole slot array goes to the control first, and then each active competitor
                // control that has an archive is updated individually.
                this.view.entryMasterControl.DisplayArchive(this.cardArchives);

                for (int compNo = 0; compNo < this.view.entryMasterControl.NumberCompetitors; ++compNo)
                {
                    AddModifyEntryMasterControl.ICompetitorControl competitorControl = this.view.entryMasterControl.GetActiveCompetitorControlForCompetitorNo(compNo);
                    if (competitorControl != null && this.cardArchives[compNo] != null)
                    {
                        competitorControl.DisplayArchive(this.cardArchives[compNo]);
                    }
                }

                // Find the card numbers chosen
                int?[] cardNumbersOut = new int?[this.view.entryMasterControl.NumberCompetitors];
                for (int compNo = 0; compNo < this.view.entryMasterControl.NumberCompetitors; ++compNo)
                {
                    cardNumbersOut[compNo] = null;
                    if (this.cardArchives[compNo] != null)
                    {
                        // The output holds null where no archive was found or the archive has no
                        // card number. Its length always equals NumberCompetitors, whatever the
                        // length of cardNumbersIn.
                        cardNumbersOut[compNo] = this.cardArchives[compNo].CardNumber;
                    }
                }
                // The caller is told the outcome only once every stage has finished, possibly
                // after several questions and name lookups.
                this.searchFinishedDelegate(cardNumbersOut);
            }

            private AddModifyEntryMasterViewBase view;
            
            private int?[] cardNumbersIn;
            private SearchFinishedDelegate searchFinishedDelegate;

            private CardArchive[] cardArchives;
            /// <summary>
            /// This has a value only while the name search view is open for a competitor.
            /// </summary>
            private int? nameSearchInProgressCompNo;
        }

        /*
         * Private Data
         */

        private AddModifyEntryMasterSearchResultsView searchResultsView;
        /// <summary>
        /// This is null until the first Search call, and afterwards it holds the most recent
        /// search.
        /// </summary>
        private SearchResults searchResults;
        private AddModifyEntryMasterControl entryMasterControl;

    }
}
