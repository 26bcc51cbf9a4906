/*
 * Matches each competitor on an entry form to an SI-Card archive record, and shows a name-search
 * results view for the competitors it cannot match automatically. Search starts a SearchResults
 * run, which first takes archives from the card numbers passed in. It then tries each membership
 * type's number across all competitors, and finally searches by name. A yes/no question or the
 * opening of the results view suspends the run, and callbacks or ResumeSearchIfNeeded pick it up
 * at the next competitor. When every competitor has been visited, the archives found are shown on
 * the entry control and their card numbers go to the caller's delegate.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;

using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

#endregion // Using Directives

namespace GaldaVio.SiTiming
{
  /// <summary>
  /// Owns one results view, which is reused for every name search, and the SearchResults run most
  /// recently started by Search.
  /// </summary>
  public class AddModifyEntryMasterSearchControl<T> where T : DataTableCacheGetCombinedEvent
  {
    #region Constructors

    public AddModifyEntryMasterSearchControl(View<SiTiming, SiTimingDatabase, T> view)
    {
      this.view = view;
      searchResultsView = new AddModifyEntryMasterSearchResultsView(view.Application, view);
    }

    #endregion // Constructors

    #region Base Methods

    /// <summary>
    /// Called when a child view hands control back to the owning view. If a name search is waiting
    /// on the results view, this feeds the user's choice back to the run so it can continue. It
    /// does nothing before the first Search.
    /// </summary>
    public void OpenViewFromChildShowData()
    {
      if(searchResults != null)
      {
        searchResults.ResumeSearchIfNeeded();
      }
    }

    #endregion // Base Methods

    #region Methods

    /// <summary>
    /// The delegate to run when search finished
    /// </summary>
    public delegate void SearchFinishedDelegate(int?[] cardNumbersOut);

    /// <summary>
    /// Each call replaces any earlier run, so a name search still pending from that run will not be
    /// resumed. The run starts at once in the SearchResults constructor and may finish before this
    /// returns if no question or view is needed.
    /// </summary>
    public void Search(AddModifyEntryMasterControl<T> entryMasterControl, int?[] cardNumbersIn, SearchFinishedDelegate searchFinishedDelegate)
    {
      searchResults = new SearchResults(view, this, entryMasterControl, cardNumbersIn, searchFinishedDelegate);
    }

    #endregion // Methods

    #region Sub-Classes

    /// <summary>
    /// A child view that lists archive records matching a name and records the one the user drills
    /// into. SetSearchCriteria must be called before the view is opened, because the name field is
    /// filled from it.
    /// </summary>
    class AddModifyEntryMasterSearchResultsView : View<SiTiming, SiTimingDatabase, T>, ISearchView
    {
      #region Constructors

      public AddModifyEntryMasterSearchResultsView(SiTiming application, View parentView) :
        base(application, parentView, false)
      {
      }

      #endregion // Constructors

      #region Screen Fields

      TextBoxText name;
      Grid<CardArchive> grid;

      #endregion // Screen Fields

      #region Build Methods

      /// <summary>
      /// The grid starts with only the fixed columns, because no event is known yet.
      /// OpenViewShowData resizes it once the event's membership types are available.
      /// </summary>
      protected override void DelayedBuild()
      {
        this.name = new TextBoxText(this);
        this.name.Label = "Name";

        LayoutPanel layoutPanelButtons = new LayoutPanel(this, true);
        Button buttonBack = new Button(layoutPanelButtons);
        // Skip closes the view without a choice, so ArchiveChosen stays null and the run leaves
        // this competitor unmatched.
        buttonBack.Text = "Skip";
        buttonBack.SetImage("Back.gif");
        buttonBack.ClickDelegate = delegate()
        {
          Application.CloseView();
        };
        Button buttonSearch = new Button(layoutPanelButtons);
        buttonSearch.SetAction(WinAction.Search);

        this.grid = new Grid<CardArchive>(this, new Columns(0).NumberColumns);
        this.grid.DrillDownDelegate = ChooseName;
        this.grid.DrillDownImage = "Action.gif";
      }

      #endregion // Build Methods

      #region Methods

      public override string GetName()
      {
        return "Search Archive by Name";
      }

      #endregion // Methods

      #region ISearchView Implementation

      /// <summary>
      /// Cleared on every open, so a choice from an earlier competitor's search cannot leak into
      /// the next one.
      /// </summary>
      CardArchive archiveChosen = null;
      ForenameSurname nameSearchFor;
      Columns columns;

      /// <summary>
      /// Rebuilds the column layout on each open, because the number of membership-number columns
      /// depends on the event's membership types. For example, with two membership types the grid
      /// has the seven fixed columns plus two membership columns. Category, club and country are
      /// hidden when the event has no category type, no club type, or does not use country.
      /// </summary>
      protected override void OpenViewShowData()
      {
        base.OpenViewShowData();
        archiveChosen = null;
        CombinedEvent combinedEvent = this.DataTableCacheGet.CombinedEvent;
        this.name.Value = NameStyleType.CompetitorNameForDisplay(NameStyleType.CompetitorNameStyleStandard, nameSearchFor);
        this.columns = new Columns(combinedEvent.MembershipTypes.Length);
        this.grid.Redimension(this.columns.NumberColumns);
        string[] titles = new string[this.grid.getColumnCount()];
        bool[] colHides = new bool[this.grid.getColumnCount()];
        int[] colWidths = new int[this.grid.getColumnCount()];
        for(int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++)
        {
          titles[columnNo] = ColumnTitle(columnNo);
          colHides[columnNo] = !ColumnApplies(columnNo);
          colWidths[columnNo] = ColumnWidth(columnNo);
        }
        this.grid.SetTitles(titles);
        this.grid.SetColumnHides(colHides);
        this.grid.setColumnWidths(colWidths);
      }

      /// <summary>
      /// Runs the search as soon as the view opens, so the user sees matches for the prefilled name
      /// without pressing Search.
      /// </summary>
      protected override void OpenViewStartAction()
      {
        base.OpenViewStartAction();
        Search();
      }

      /// <summary>
      /// Looks up archives by the name in the text box and keeps only those whose status allows
      /// personal details. It sorts them by name and builds one grid row per archive. Each row
      /// carries the archive itself, so a drill-down returns the record and not only its text.
      /// </summary>
      public void Search()
      {
        if(ValidateView())
        {
          CombinedEvent combinedEvent = this.DataTableCacheGet.CombinedEvent;
          List<CardArchive> cardArchivesFound1 = new List<CardArchive>();
          foreach(CardArchive cardArchiveFound in CardArchive.FindByName(this.Application.Database, name.Value))
          {
            if(CardArchiveStatusHelper.PersonalDetailsApply(cardArchiveFound.Status))
            {
              cardArchivesFound1.Add(cardArchiveFound);
            }
          }
          CardArchive[] cardArchivesFound2 = cardArchivesFound1.ToArray();
          Array.Sort(cardArchivesFound2, new CardArchive.CardArchiveSorter(CardArchive.SortOrder.Name));
          List<Grid<CardArchive>.GridRow> gridData = new List<Grid<CardArchive>.GridRow>();
          foreach(CardArchive cardArchive in cardArchivesFound2)
          {
            // Holds one membership per event membership type, in the event's order, so the repeat
            // index of a membership column selects the matching entry. A slot stays null when the
            // archive has no membership of that type.
            CardArchiveMembership[] cardArchiveMemberships = new CardArchiveMembership[combinedEvent.MembershipTypes.Length];
            for(int memNo = 0; memNo < cardArchiveMemberships.Length; memNo++)
            {
              cardArchiveMemberships[memNo] = cardArchive.GetCardArchiveMembership(combinedEvent.MembershipTypes[memNo]);
            }
            string[] gridRowData = new string[this.grid.getColumnCount()];
            for(int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++)
            {
              gridRowData[columnNo] = ColumnValue(cardArchive, cardArchiveMemberships, columnNo);
            }
            gridData.Add(new Grid<CardArchive>.GridRow(cardArchive, gridRowData));
          }
          this.grid.SetData(gridData.ToArray());
        }
      }

      /// <summary>
      /// Membership columns are checked first and are titled by the membership type they stand for.
      /// Category and club take their labels from the event's types, and are blank when the event
      /// has none.
      /// </summary>
      string ColumnTitle(int columnNo)
      {
        if(this.columns.MembershipNumbers.ContainsColumnNo(columnNo))
        {
          return MembershipTypeHelper.MembershipNumberName(
            this.DataTableCacheGet.CombinedEvent.MembershipTypes[this.columns.MembershipNumbers.GetRepeatPtrFromColumnNumber(columnNo)]);
        }
        if(columnNo == this.columns.Name.Number)
        {
          return "Name";
        }
        if(columnNo == this.columns.SiCard.Number)
        {
          return "SI-Card";
        }
        if(columnNo == this.columns.Gender.Number)
        {
          return "Gender";
        }
        if(columnNo == this.columns.DateOfBirth.Number)
        {
          return "Date of Birth";
        }
        if(columnNo == this.columns.Category.Number)
        {
          return (this.DataTableCacheGet.CombinedEvent.CategoryType != null ? this.DataTableCacheGet.CombinedEvent.CategoryType.Label : string.Empty);
        }
        if(columnNo == this.columns.Club.Number)
        {
          return (this.DataTableCacheGet.CombinedEvent.ClubType != null ? this.DataTableCacheGet.CombinedEvent.ClubType.Label : string.Empty);
        }
        if(columnNo == this.columns.Country.Number)
        {
          return "Country";
        }
        return string.Empty;
      }

      /// <summary>
      /// Decides which columns are shown. Membership, name, card, gender and date-of-birth columns
      /// always show, while the others depend on the event's settings. Any column number not
      /// recognised is hidden.
      /// </summary>
      bool ColumnApplies(int columnNo)
      {
        if(this.columns.MembershipNumbers.ContainsColumnNo(columnNo))
        {
          return true;
        }
        if(columnNo == this.columns.Name.Number)
        {
          return true;
        }
        if(columnNo == this.columns.SiCard.Number)
        {
          return true;
        }
        if(columnNo == this.columns.Gender.Number)
        {
          return true;
        }
        if(columnNo == this.columns.DateOfBirth.Number)
        {
          return true;
        }
        if(columnNo == this.columns.Category.Number)
        {
          return (this.DataTableCacheGet.CombinedEvent.CategoryType != null);
        }
        if(columnNo == this.columns.Club.Number)
        {
          return (this.DataTableCacheGet.CombinedEvent.ClubType != null);
        }
        if(columnNo == this.columns.Country.Number)
        {
          return this.DataTableCacheGet.CombinedEvent.UseCountry;
        }
        return false;
      }

      /// <summary>
      /// Pixel widths for each column. Unrecognised columns get zero.
      /// </summary>
      int ColumnWidth(int columnNo)
      {
        if(this.columns.MembershipNumbers.ContainsColumnNo(columnNo))
        {
          return 80;
        }
        if(columnNo == this.columns.Name.Number)
        {
          return 200;
        }
        if(columnNo == this.columns.SiCard.Number)
        {
          return 60;
        }
        if(columnNo == this.columns.Gender.Number)
        {
          return 40;
        }
        if(columnNo == this.columns.DateOfBirth.Number)
        {
          return 80;
        }
        if(columnNo == this.columns.Category.Number)
        {
          return 80;
        }
        if(columnNo == this.columns.Club.Number)
        {
          return 150;
        }
        if(columnNo == this.columns.Country.Number)
        {
          return 50;
        }
        return 0;
      }

      /// <summary>
      /// Produces the text shown for one cell. Missing values become empty strings rather than
      /// nulls.
      /// </summary>
      string ColumnValue(CardArchive cardArchive, CardArchiveMembership[] cardArchiveMemberships, int columnNo)
      {
        if(this.columns.MembershipNumbers.ContainsColumnNo(columnNo))
        {
          return (cardArchiveMemberships[this.columns.MembershipNumbers.GetRepeatPtrFromColumnNumber(columnNo)] != null ? cardArchiveMemberships[this.columns.MembershipNumbers.GetRepeatPtrFromColumnNumber(columnNo)].MembershipNumber : string.Empty);
        }
        if(columnNo == this.columns.Name.Number)
        {
          return cardArchive.NameForDisplay;
        }
        if(columnNo == this.columns.SiCard.Number)
        {
          return cardArchive.CardNumber != null ? cardArchive.CardNumber.ToString() : string.Empty;
        }
        if(columnNo == this.columns.Gender.Number)
        {
          return cardArchive.Gender != null ? cardArchive.Gender.Value.ToString() : string.Empty;
        }
        if(columnNo == this.columns.DateOfBirth.Number)
        {
          return cardArchive.DateOfBirth != null ? cardArchive.DateOfBirth.Value.ToShortString() : string.Empty;
        }
        // The category is worked out from gender and date of birth at the event's age date, not
        // read from the archive.
        if(columnNo == this.columns.Category.Number)
        {
          CombinedEvent combinedEvent = this.DataTableCacheGet.CombinedEvent;
          return (combinedEvent.CategoryType != null ? combinedEvent.CategoryType.CategoryFromGenderDateOfBirth(combinedEvent.DateForAge, cardArchive.Gender, cardArchive.DateOfBirth) : string.Empty);
        }
        // Takes the club from the first membership, in event membership-type order, that has a
        // non-empty club. For example, if type 0 has no club and type 1 has club "X", the cell
        // shows "X".
        if(columnNo == this.columns.Club.Number)
        {
          if(this.DataTableCacheGet.CombinedEvent.ClubType != null)
          {
            foreach(CardArchiveMembership cardArchiveMembership in cardArchiveMemberships)
            {
              if(cardArchiveMembership != null && !string.IsNullOrEmpty(cardArchiveMembership.Club))
              {
                return cardArchiveMembership.Club;
              }
            }
          }
          return string.Empty;
        }
        if(columnNo == this.columns.Country.Number)
        {
          return this.DataTableCacheGet.CombinedEvent.UseCountry ? cardArchive.Country : string.Empty;
        }
        return string.Empty;
      }

      /// <summary>
      /// Drill-down handler. It stores the chosen archive before closing, so ResumeSearchIfNeeded
      /// can read it afterwards.
      /// </summary>
      void ChooseName(CardArchive archive)
      {
        archiveChosen = archive;
        Application.CloseView();
      }

      public void SetSearchCriteria(ForenameSurname nameSearchFor)
      {
        this.nameSearchFor = nameSearchFor;
      }

      public CardArchive ArchiveChosen
      {
        get
        {
          return this.archiveChosen;
        }
      }

      #endregion // ISearchView Implementation

      #region Columns

      /// <summary>
      /// Column layout for the results grid. The membership-number column repeats once per
      /// membership type passed in.
      /// </summary>
      class Columns : ColumnsBase
      {
        #region Constructors

        public Columns(int numMembershipTypes) :
          base(false)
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

        #endregion // Constructors
        #region Properties

        public Column Name { get; private set; }

        public Column SiCard { get; private set; }

        public Column Gender { get; private set; }

        public Column DateOfBirth { get; private set; }

        public Column Category { get; private set; }

        public Column Club { get; private set; }

        public Column Country { get; private set; }

        public RepeatingColumn MembershipNumbers { get; private set; }
        
        #endregion // Properties
      }

      #endregion // Columns
    }

    /// <summary>
    /// One matching run over all competitors of an entry form. cardArchives holds the match found
    /// so far for each competitor number, and a slot that is already filled is skipped by every
    /// later stage.
    /// </summary>
    class SearchResults
    {
      #region Constructors

      /// <summary>
      /// Each competitor slot starts from its incoming card number, but only when an archive with
      /// that number exists and has Owned status. The run then begins with membership type 0 and
      /// competitor 0.
      /// </summary>
      public SearchResults(View<SiTiming, SiTimingDatabase, T> view,
        AddModifyEntryMasterSearchControl<T> searchControl, AddModifyEntryMasterControl<T> entryMasterControl, int?[] cardNumbersIn, SearchFinishedDelegate searchFinishedDelegate)
      {
        this.view = view;
        this.searchControl = searchControl;
        this.entryMasterControl = entryMasterControl;
        this.cardNumbersIn = cardNumbersIn;
        this.searchFinishedDelegate = searchFinishedDelegate;
        this.cardArchives = new CardArchive[entryMasterControl.NumberCompetitors];
        // The incoming array may differ in length from the competitor count. Extra entries are
        // ignored, and competitors past its end start unmatched.
        for(int compNo = 0; compNo < Math.Min(cardNumbersIn.Length, this.cardArchives.Length); compNo++)
        {
          if(cardNumbersIn[compNo] != null)
          {
            CardArchive cardArchive = CardArchive.FindByCardNumber(this.view.Application.Database, cardNumbersIn[compNo].Value);
            if(cardArchive != null && cardArchive.Status == CardArchiveStatus.Owned)
            {
              this.cardArchives[compNo] = cardArchive;
            }
          }
        }
        SearchMembershipNumber(0, 0);
      }

      #endregion // Constructors

      #region Fields

      View<SiTiming, SiTimingDatabase, T> view;

      AddModifyEntryMasterSearchControl<T> searchControl;

      AddModifyEntryMasterControl<T> entryMasterControl;

      int?[] cardNumbersIn;

      SearchFinishedDelegate searchFinishedDelegate;

      CardArchive[] cardArchives;
      /// <summary>
      /// Set while the results view is open for a competitor. ResumeSearchIfNeeded uses it as the
      /// signal to continue, and ignores the call when it is null.
      /// </summary>
      int? nameSearchInProgressCompNo = null;

      #endregion // Fields

      #region Methods

      /// <summary>
      /// Walks the competitors for one membership type, then moves to the next type, and after the
      /// last type starts the name search. For example, with two types and three competitors it
      /// visits (0,0), (0,1), (0,2), (1,0), (1,1), (1,2) and then calls SearchName(0). Every step
      /// continues by recursion, or through the question callbacks when it has to ask.
      /// </summary>
      void SearchMembershipNumber(int memTypePtr, int compNo)
      {
        CombinedEvent combinedEvent = this.view.DataTableCacheGet.CombinedEvent;
        if(memTypePtr >= combinedEvent.MembershipTypes.Length)
        {
          SearchName(0);
          return;
        }
        if(compNo >= this.entryMasterControl.NumberCompetitors)
        {
          SearchMembershipNumber(memTypePtr + 1, 0);
          return;
        }
        bool allSearchesCompleted = true;
        if(this.cardArchives[compNo] == null)
        {
          AddModifyEntryMasterControl<T>.ICompetitorControl competitorControl = this.entryMasterControl.GetActiveCompetitorControlForCompetitorNo(compNo);
          if(competitorControl != null)
          {
            string membershipNumber = competitorControl.GetMembershipNumber(memTypePtr);
            if(!string.IsNullOrEmpty(membershipNumber))
            {
              CardArchive[] cardArchives = CardArchive.FindByMembershipNumber(this.view.Application.Database, combinedEvent.MembershipTypes[memTypePtr], membershipNumber);
              if(cardArchives.Length > 0)
              {
                // A single match is taken directly. Several matches are also taken without asking,
                // using the first, when the caller gave a card number for this competitor. That
                // card number did not itself resolve to an owned archive, since this slot is still
                // empty.
                if(cardArchives.Length == 1 || (compNo < this.cardNumbersIn.Length && this.cardNumbersIn[compNo] != null))
                {
                  this.cardArchives[compNo] = cardArchives[0];
                }
                else
                {
                  // The walk stops here and is carried on by ChooseMembershipNumber after the user
                  // answers.
                  allSearchesCompleted = false;
                  ChooseMembershipNumber(membershipNumber + " has " + cardArchives.Length + " different SI-Card archive records.",
                    new Queue<CardArchive>(cardArchives), memTypePtr, compNo);
                }
              }
            }
          }
        }
        if(allSearchesCompleted)
        {
          SearchMembershipNumber(memTypePtr, compNo + 1);
        }
      }

      /// <summary>
      /// Offers the candidate archives one at a time. Accepting stores that archive and moves to
      /// the next competitor, and declining offers the next candidate. When the queue runs out, the
      /// competitor is left unmatched and the walk continues.
      /// </summary>
      void ChooseMembershipNumber(string baseQuestion, Queue<CardArchive> archivesToChoose, int memTypeNo, int compNo)
      {
        if(archivesToChoose.Count == 0)
        {
          SearchMembershipNumber(memTypeNo, compNo + 1);
          return;
        }
        CardArchive archive = archivesToChoose.Dequeue();
        // Archives without a card number are still offered, and are described by a placeholder.
        string archiveDescr = archive.CardNumber != null ? archive.CardNumber.ToString() : "[No Card]";
        this.view.Application.ShowQuestion(baseQuestion + " Use " + archiveDescr + "?", delegate()
        {
          this.cardArchives[compNo] = archive;
          SearchMembershipNumber(memTypeNo, compNo + 1);
        },
        delegate()
        {
          ChooseMembershipNumber(baseQuestion, archivesToChoose, memTypeNo, compNo);
        });
      }

      /// <summary>
      /// Second stage: for each competitor still unmatched, searches archives by the name entered
      /// on the form, but only when the event uses competitor names. Opening the results view
      /// pauses the run, and ResumeSearchIfNeeded carries it on at the next competitor.
      /// </summary>
      void SearchName(int compNo)
      {
        if(compNo >= this.entryMasterControl.NumberCompetitors)
        {
          SetValuesToScreen();
          return;
        }
        bool allSearchesCompleted = true;
        if(this.cardArchives[compNo] == null)
        {
          AddModifyEntryMasterControl<T>.ICompetitorControl competitorControl = this.entryMasterControl.GetActiveCompetitorControlForCompetitorNo(compNo);
          if(competitorControl != null)
          {
            ForenameSurname nameSearchFor = null;
            if(this.view.DataTableCacheGet.CombinedEvent.NameStyleType.UseCompetitorNames && !ForenameSurname.IsNullOrEmpty(competitorControl.Name))
            {
              nameSearchFor = competitorControl.Name;
            }
            if(nameSearchFor == null && this.cardArchives[compNo] != null)
            {
              nameSearchFor = this.cardArchives[compNo].ForenameSurname;
            }
            if(!ForenameSurname.IsNullOrEmpty(nameSearchFor))
            {
              // Records which competitor the view is for before opening it, because the view
              // itself does not know the competitor number.
              allSearchesCompleted = false;
              this.nameSearchInProgressCompNo = compNo;
              this.searchControl.searchResultsView.SetSearchCriteria(nameSearchFor);
              this.view.Application.OpenView(this.searchControl.searchResultsView);
            }
          }
        }
        if(allSearchesCompleted)
        {
          SearchName(compNo + 1);
        }
      }

      /// <summary>
      /// Stores the view's choice when there is one; Skip leaves the slot empty. It clears the
      /// pending marker first, so a repeated call cannot resume twice, and then continues with the
      /// next competitor.
      /// </summary>
      public void ResumeSearchIfNeeded()
      {
        if(this.nameSearchInProgressCompNo != null)
        {
          int compNo = this.nameSearchInProgressCompNo.Value;
          CardArchive archive = this.searchControl.searchResultsView.ArchiveChosen;
          if(archive != null)
          {
            this.cardArchives[compNo] = archive;
          }
          this.nameSearchInProgressCompNo = null;
          SearchName(compNo + 1);
        }
      }

      /// <summary>
      /// Last stage. It passes the whole archive array to the entry control, then each matched
      /// archive to its active competitor control. Finally it reports the matched card numbers,
      /// where a null means no match or an archive without a card.
      /// </summary>
      void SetValuesToScreen()
      {
        this.entryMasterControl.DisplayArchive(this.cardArchives);
        for(int compNo = 0; compNo < this.entryMasterControl.NumberCompetitors; compNo++)
        {
          AddModifyEntryMasterControl<T>.ICompetitorControl competitorControl = this.entryMasterControl.GetActiveCompetitorControlForCompetitorNo(compNo);
          if(competitorControl != null && this.cardArchives[compNo] != null)
          {
            competitorControl.DisplayArchive(this.cardArchives[compNo]);
          }
        }
        int?[] cardNumbersOut = new int?[this.entryMasterControl.NumberCompetitors];
        for(int compNo = 0; compNo < this.entryMasterControl.NumberCompetitors; compNo++)
        {
          cardNumbersOut[compNo] = null;
          if(this.cardArchives[compNo] != null)
          {
            cardNumbersOut[compNo] = this.cardArchives[compNo].CardNumber;
          }
        }
        this.searchFinishedDelegate(cardNumbersOut);
      }

      #endregion // Methods
    }

    #endregion // Sub-Classes

    #region Fields

    /// <summary>
    /// The view the control works within, used for database access and the event's settings.
    /// </summary>
    View<SiTiming, SiTimingDatabase, T> view;

    /// <summary>
    /// Created once in the constructor and reused for every name search, so its fields carry over
    /// between opens.
    /// </summary>
    AddModifyEntryMasterSearchResultsView searchResultsView;
    SearchResults searchResults;

    #endregion // Fields
  }
}
