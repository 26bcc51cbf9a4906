/*
 * Base for views that show one entry read-only, built around controls that subclasses create and
 * fill. Subclasses call BuildEntryMasterControls while building and ShowEntryMasterData while
 * showing, in that order, because ShowEntryMasterData writes to the controls the first call
 * creates. RedrawEntryEventsGrid fills a grid with the entry's per-event entries, either for the
 * cached event only or for every event of the combined event. Four private helpers map a column
 * number to its title, width, visibility and cell value, all keyed by one EntryEventsColumns
 * layout. NonCompLabel lets a subclass append a suffix to the displayed name.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.CustomFieldsConfig;
using GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTiming
{
  public abstract class ViewEntryViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetEventAndEntry
  {
    /// <summary>
    /// Every control is disabled and used only for display. The labels of the bib, category and
    /// club boxes are set in ShowEntryMasterData, because they depend on the combined event's
    /// configuration.
    /// </summary>
    private TextBoxStatus bibNumberEntryMaster;
    private TextBoxText name;
    private TextBoxText membershipNumbers;
    private TextBoxText categoryEtc;
    private TextBoxText club;
    private TextBoxText country;
    private TextBoxText registrationNotes;
    private TextBoxText eligibility;
    private TextBoxText customFields;
    private TextBoxText entrySystemId;

    public ViewEntryViewBase(SiTiming application, View parentView)
      : base(application, parentView, false)
    {
    }

    protected void BuildEntryMasterControls()
    {
      this.bibNumberEntryMaster = new TextBoxStatus(this);
      this.bibNumberEntryMaster.Enabled = false;

      this.name = new TextBoxText(this);
      this.name.Label = "Name";
      this.name.Enabled = false;

      this.membershipNumbers = new TextBoxText(this);
      this.membershipNumbers.Label = "Membership Numbers";
      this.membershipNumbers.Enabled = false;

      this.categoryEtc = new TextBoxText(this);
      this.categoryEtc.Enabled = false;

      this.club = new TextBoxText(this);
      this.club.Enabled = false;

      this.country = new TextBoxText(this);
      this.country.Label = "Country";
      this.country.Enabled = false;

      this.registrationNotes = new TextBoxText(this);
      this.registrationNotes.Label = "Registration Notes";
      this.registrationNotes.Enabled = false;

      this.eligibility = new TextBoxText(this);
      this.eligibility.Label = "Eligibility";
      this.eligibility.Enabled = false;

      this.customFields = new TextBoxText(this);
      this.customFields.Label = "Custom Fields";
      this.customFields.Enabled = false;

      this.entrySystemId = new TextBoxText(this);
      this.entrySystemId.Label = "Entry System ID";
      this.entrySystemId.Enabled = false;
    }

    /// <summary>
    /// Returning from a child view redisplays this view's data instead of keeping what was shown
    /// before.
    /// </summary>
    protected override bool OpenViewFromChildReshowData
    {
      get { return true; }
    }

    protected void ShowEntryMasterData()
    {
      Entry entry = this.DataTableCacheGet.Entry;

      // The label is set even when the box is hidden. The value is written only when bib numbers
      // apply.
      this.bibNumberEntryMaster.Visible = entry.CombinedEvent.BibNumberApplies(false);
      this.bibNumberEntryMaster.Label = Entry.BibNumberTypeLabel(entry.CombinedEvent, false);

      if (entry.CombinedEvent.BibNumberApplies(false))
      {
        this.Application.TextBoxStatusDisplayBibNumber(this.bibNumberEntryMaster, entry.BibNumberForDisplay(false));
      }

      this.name.Value = entry.CombinedEvent.NameStyleType.EntryNameForListing(entry);
      // The subclass suffix goes in parentheses after the name, e.g. "Smith (X)". The base returns
      // an empty string, so by default nothing is appended.
      string nonCompLabel = NonCompLabel;

      if (!string.IsNullOrEmpty(nonCompLabel))
      {
        this.name.Value += " (" + nonCompLabel + ")";
      }

      this.membershipNumbers.Visible = (entry.CombinedEvent.MembershipTypes.Length > 0);

      List<string> membershipNumbersArray = new List<string>();

      // Builds one "TypeName: a/b" item per membership type, listing each competitor's number for
      // that type and skipping competitors without one. Items are joined with spaces. If no
      // competitor has a number for a type, that item still appears with nothing after the colon.
      foreach (MembershipTypeConfig membershipType in entry.CombinedEvent.MembershipTypes)
      {
        List<string> membershipNumbersAllCompetitors = new List<string>();

        foreach (Competitor competitor in entry.Competitors)
        {
          if (!string.IsNullOrEmpty(competitor.GetMembershipNumber(membershipType)))
          {
            membershipNumbersAllCompetitors.Add(competitor.GetMembershipNumber(membershipType));
          }
        }

        membershipNumbersArray.Add(MembershipTypeHelper.MembershipNumberName(membershipType) + ": " + string.Join("/", membershipNumbersAllCompetitors.ToArray()));
      }

      this.membershipNumbers.Value = string.Join(" ", membershipNumbersArray.ToArray());

      // Reset first so that a label or visibility from a previously shown entry does not carry
      // over. The first section present (category, then handicap, then gender/DOB) supplies the
      // box label, and each later section prefixes its own name. For example, with category and
      // handicap the value reads like "M21; Handicap: 5".
      this.categoryEtc.Visible = false;
      this.categoryEtc.Label = string.Empty;

      List<string> categoryEtcArray = new List<string>();

      if (entry.CombinedEvent.CategoryType != null)
      {
        this.categoryEtc.Visible = true;
        this.categoryEtc.Label = entry.CombinedEvent.CategoryType.Label;
        categoryEtcArray.Add(entry.Category);
      }

      if (entry.CombinedEvent.AnyGotHandicapTypeConfig)
      {
        this.categoryEtc.Visible = true;

        string hcap = string.Empty;

        // With no category section, "Handicap" becomes the label and the value has no prefix. A
        // missing handicap shows as "-".
        if (string.IsNullOrEmpty(this.categoryEtc.Label))
        {
          this.categoryEtc.Label = "Handicap";
        }
        else
        {
          hcap = "Handicap: ";
        }

        if (entry.Handicap != null)
        {
          hcap += entry.Handicap.Value.ToString();
        }
        else
        {
          hcap += "-";
        }

        categoryEtcArray.Add(hcap);
      }

      if (entry.CombinedEvent.UseGenderDOB)
      {
        this.categoryEtc.Visible = true;

        string genderDOB = string.Empty;

        if (string.IsNullOrEmpty(this.categoryEtc.Label))
        {
          this.categoryEtc.Label = "Gender/Date of Birth";
        }
        else
        {
          genderDOB = "Gender/Date of Birth: ";
        }

        // One item per competitor: the gender text followed directly by the short date, with no
        // separator, or "-" when both are missing. Items are joined with ", ".
        List<string> genderDobAllCompetitors = new List<string>();

        foreach (Competitor competitor in entry.Competitors)
        {
          string genderDobOneCompetitor = string.Empty;

          if(competitor.Gender != null)
          {
            genderDobOneCompetitor += competitor.Gender.ToString();
          }

          if (competitor.DateOfBirth != null)
          {
            genderDobOneCompetitor += competitor.DateOfBirth.Value.ToShortString();
          }

          if(string.IsNullOrEmpty(genderDobOneCompetitor))
          {
            genderDobOneCompetitor = "-";
          }

          genderDobAllCompetitors.Add(genderDobOneCompetitor);
        }

        genderDOB += string.Join(", ", genderDobAllCompetitors.ToArray());

        categoryEtcArray.Add(genderDOB);
      }

      // Sections are joined with "; ". If none applies, the box stays hidden with an empty value.
      this.categoryEtc.Value = string.Join("; ", categoryEtcArray.ToArray());
      this.registrationNotes.Value = entry.RegistrationNotes;

      // Eligibility is shown only when the combined event defines eligibility settings.
      this.eligibility.Visible = (entry.CombinedEvent.Eligibility.Length > 0);
      this.eligibility.Value = entry.EligibilityString;

      this.customFields.Visible = (entry.CombinedEvent.CustomFields.Length > 0);

      List<string> customFieldsList = new List<string>();

      // Each custom field of the combined event gives "FieldName: value", using the entry's manual
      // value. Fields are joined with "; ".
      foreach ( CustomFieldEvent customFieldEvent in entry.CombinedEvent.CustomFields)
      {
        customFieldsList.Add(customFieldEvent.CustomFieldName + ": " + entry.GetManualValueAsString(customFieldEvent));
      }

      this.customFields.Value = string.Join("; ", customFieldsList.ToArray());

      // Entry system IDs of all competitors are joined with "/", e.g. "12/34". The box is hidden
      // when there are none.
      this.entrySystemId.Value = string.Join<int>("/", entry.EntrySystemIDsAllCompetitors);
      this.entrySystemId.Visible = (entry.EntrySystemIDsAllCompetitors.Length > 0);

      // Club and country are hidden for relays. The club label and the club and country values are
      // still assigned, so the country value always has the "code - name" form.
      this.club.Visible = ((entry.CombinedEvent.ClubType != null) && (!entry.CombinedEvent.IsRelay));

      if (entry.CombinedEvent.ClubType != null)
      {
        this.club.Label = entry.CombinedEvent.ClubType.Label;
      }

      this.club.Value = entry.Club;

      this.country.Visible = (entry.CombinedEvent.UseCountry && (!entry.CombinedEvent.IsRelay));
      this.country.Value = entry.Country + " - " + Base.FlagsHelper.CountryName(entry.Country);
    }

    /// <summary>
    /// A fresh EntryEventsColumns fixes the column count and numbering for this redraw. Titles,
    /// widths and hidden flags are computed per column before the rows. With currentEventOnly,
    /// there is one row per entry event of the cached event. Otherwise each event of the combined
    /// event is walked in turn, and an event with no entry events still gets a placeholder row, so
    /// every event is listed.
    /// </summary>
    protected void RedrawEntryEventsGrid(Grid<EntryEvent> grid, bool currentEventOnly)
    {
      EntryEventsColumns entryEventsColumns = new EntryEventsColumns();

      // The grid is resized to the column count before the per-column arrays of that same length
      // are applied.
      grid.Redimension(entryEventsColumns.NumberColumns);

      string[] titles = new string[entryEventsColumns.NumberColumns];
      int[] widths = new int[entryEventsColumns.NumberColumns];
      bool[] hides = new bool[entryEventsColumns.NumberColumns];

      for (int i = 0; i < entryEventsColumns.NumberColumns; i++)
      {
        titles[i] = this.EntryEventTitle(entryEventsColumns, i);
        widths[i] = this.EntryEventWidth(entryEventsColumns, i);
        hides[i] = !this.EntryEventApplicable(currentEventOnly, entryEventsColumns, i);
      }

      grid.SetTitles(titles);
      grid.setColumnWidths(widths);
      grid.SetColumnHides(hides);

      List<Grid<EntryEvent>.GridRow> rows = new List<Grid<EntryEvent>.GridRow>();

      if (currentEventOnly)
      {
        foreach ( EntryEvent entryEvent in EntryEvent.GetForEntryMaster(this.DataTableCacheGet.Entry, this.DataTableCacheGet.Event) )
        {
          GridCell[] objects = new GridCell[entryEventsColumns.NumberColumns];

          for (int i = 0; i < entryEventsColumns.NumberColumns; i++)
          {
            objects[i] = this.EntryEventValue(entryEvent, entryEventsColumns, i);
          }

          rows.Add(new Grid<EntryEvent>.GridRow(entryEvent, objects));
        }
      }
      else
      {
        foreach (Event evt in this.DataTableCacheGet.Entry.CombinedEvent.Events)
        {
          EntryEvent[] entryEvents = EntryEvent.GetForEntryMaster(this.DataTableCacheGet.Entry, evt);

          // The placeholder row carries a null item and only the event name. Every other cell is
          // empty.
          if (entryEvents.Length == 0)
          {
            GridCell[] objects = new GridCell[entryEventsColumns.NumberColumns];

            for (int i = 0; i < entryEventsColumns.NumberColumns; i++)
            {
              if (i == entryEventsColumns.Event.Number)
              {
                objects[i] = new GridCell(evt.Name);
              }
              else
              {
                objects[i] = GridCell.Empty;
              }
            }

            rows.Add(new Grid<EntryEvent>.GridRow(null, objects));
          }
          else
          {
            foreach (EntryEvent entryEvent in entryEvents)
            {
              GridCell[] objects = new GridCell[entryEventsColumns.NumberColumns];

              for (int i = 0; i < entryEventsColumns.NumberColumns; i++)
              {
                objects[i] = this.EntryEventValue(entryEvent, entryEventsColumns, i);
              }

              rows.Add(new Grid<EntryEvent>.GridRow(entryEvent, objects));
            }
          }
        }
      }

      grid.SetData(rows.ToArray());
      // The height covers all rows plus one extra row height, e.g. 3 rows give 4 × RowHeight.
      grid.SetHeightAbsolute((rows.Count + 1) * grid.RowHeight);
    }

    /// <summary>
    /// The RecalcErrors column has no title. An unmatched column number also gets an empty title.
    /// </summary>
    private string EntryEventTitle(EntryEventsColumns columns, int columnNo)
    {
      if (columnNo == columns.EntryOrder.Number)
      {
        return "Entry";
      }

      if (columnNo == columns.Event.Number)
      {
        return "Event";
      }

      if (columnNo == columns.SiCards.Number)
      {
        return "SI-Cards(s)";
      }

      if (columnNo == columns.CourseClass.Number)
      {
        return "Course/Class";
      }

      if (columnNo == columns.BibNumber.Number)
      {
        return "Bib Number";
      }

      if (columnNo == columns.StartTime.Number)
      {
        return "Start Time";
      }

      if (columnNo == columns.Result.Number)
      {
        return "Result";
      }

      if (columnNo == columns.RecalcErrors.Number)
      {
        return string.Empty;
      }

      return string.Empty;
    }

    /// <summary>
    /// Fixed pixel widths per column, with the error column widest at 250. An unmatched column
    /// number gets 0.
    /// </summary>
    private int EntryEventWidth(EntryEventsColumns columns, int columnNo)
    {
      if (columnNo == columns.EntryOrder.Number)
      {
        return 50;
      }

      if (columnNo == columns.Event.Number)
      {
        return 150;
      }

      if (columnNo == columns.SiCards.Number)
      {
        return 100;
      }

      if (columnNo == columns.CourseClass.Number)
      {
        return 100;
      }

      if (columnNo == columns.BibNumber.Number)
      {
        return 100;
      }

      if (columnNo == columns.StartTime.Number)
      {
        return 100;
      }

      if (columnNo == columns.Result.Number)
      {
        return 100;
      }

      if (columnNo == columns.RecalcErrors.Number)
      {
        return 250;
      }

      return 0;
    }

    /// <summary>
    /// A column is shown when it can hold data for the rows being drawn. EntryOrder, BibNumber and
    /// StartTime check the cached event's own flag in current-event mode, and in combined mode
    /// appear if any event of the combined event has that flag. The Event column appears only in
    /// combined mode, since in current-event mode every row shares one event. Cards, course/class,
    /// result and errors always show.
    /// </summary>
    private bool EntryEventApplicable(bool currentEventOnly, EntryEventsColumns columns, int columnNo)
    {
      if (columnNo == columns.EntryOrder.Number)
      {
        if (currentEventOnly)
        {
          return (this.DataTableCacheGet.Event.MaximumCoursesPerEntryToUse > 1);
        }

        foreach (Event evt in this.DataTableCacheGet.Entry.CombinedEvent.Events)
        {
          if (evt.MaximumCoursesPerEntryToUse > 1)
          {
            return true;
          }
        }

        return false;
      }

      if (columnNo == columns.Event.Number)
      {
        return !currentEventOnly;
      }

      if (columnNo == columns.SiCards.Number)
      {
        return true;
      }

      if (columnNo == columns.CourseClass.Number)
      {
        return true;
      }

      if (columnNo == columns.BibNumber.Number)
      {
        if (currentEventOnly)
        {
          return this.DataTableCacheGet.Event.BibNumberEntryEventOnlyApplies;
        }

        foreach (Event evt in this.DataTableCacheGet.Entry.CombinedEvent.Events)
        {
          if (evt.BibNumberEntryEventOnlyApplies)
          {
            return true;
          }
        }

        return false;
      }

      if (columnNo == columns.StartTime.Number)
      {
        if (currentEventOnly)
        {
          return this.DataTableCacheGet.Event.UseAllocatedStartTimes;
        }

        foreach (Event evt in this.DataTableCacheGet.Entry.CombinedEvent.Events)
        {
          if (evt.UseAllocatedStartTimes)
          {
            return true;
          }
        }

        return false;
      }

      if (columnNo == columns.Result.Number)
      {
        return true;
      }

      if (columnNo == columns.RecalcErrors.Number)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Builds the cell for one entry event and one column. Each helper here uses the same if-chain
    /// order, so a new column needs a branch in all four.
    /// </summary>
    private GridCell EntryEventValue(EntryEvent entryEvent, EntryEventsColumns columns, int columnNo)
    {
      if (columnNo == columns.EntryOrder.Number)
      {
        return new GridCell(entryEvent.EntryOrder.ToString());
      }

      if (columnNo == columns.Event.Number)
      {
        return new GridCell(entryEvent.Event.Name);
      }

      if (columnNo == columns.SiCards.Number)
      {
        List<string> cards = new List<string>();

        // Each card number gets " (H)" when its card archive record has Hire status. Cards are
        // joined with "/", e.g. "1234 (H)/5678".
        foreach (SiCard card in entryEvent.SiCards)
        {
          string thisCard = card.CardNumber.ToString();

          CardArchive cardArchive = CardArchive.FindByCardNumber(this.Application.Database, card.CardNumber);

          if (cardArchive != null)
          {
            if (cardArchive.Status == CardArchiveStatus.Hire)
            {
              thisCard += " (H)";
            }
          }

          cards.Add(thisCard);
        }

        return new GridCell(string.Join("/", cards.ToArray()));
      }

      if (columnNo == columns.CourseClass.Number)
      {
        // "[Entry]" is shown when the entry event has no class. Otherwise the cell shows the
        // course name, plus the class name in parentheses when the class says it should be
        // printed.
        if (entryEvent.Class == null)
        {
          return new GridCell("[Entry]");
        }

        string org = entryEvent.Class.Course.Name;

        if (entryEvent.Class.ShouldPrintClassName)
        {
          org = org + " (" + entryEvent.Class.Name + ")";
        }

        return new GridCell(org);
      }

      if (columnNo == columns.BibNumber.Number)
      {
        return this.Application.GridCellDisplayBibNumber(entryEvent.BibNumberEntryEventOnly);
      }

      if (columnNo == columns.StartTime.Number)
      {
        // The start time is formatted by the row's own event. Without an allocated start time the
        // cell is empty.
        if (entryEvent.AllocatedStartTime != null)
        {
          return new GridCell(entryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, entryEvent.AllocatedStartTime));
        }
        else
        {
          return GridCell.Empty;
        }
      }

      if (columnNo == columns.Result.Number)
      {
        // The result cell is filled only when the entry event has result data.
        if (entryEvent.GotResultData)
        {
          return new GridCell(entryEvent.ResultValue(true, null, true));
        }

        return GridCell.Empty;
      }

      if (columnNo == columns.RecalcErrors.Number)
      {
        return new GridCell(EntryEvent.ResultCalculationErrorTypeToString(entryEvent.ResultCalculationError));
      }

      return GridCell.Empty;
    }

    protected virtual string NonCompLabel
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// Defines the grid's column layout. Each column is created with the shared columns collection
    /// in the order listed, and the helpers compare against each column's Number, so the order here
    /// decides where each column appears.
    /// </summary>
    private class EntryEventsColumns : ColumnsBase
    {
      public EntryEventsColumns()
        : base(false)
      {
        this.EntryOrder = new Column(columns);
        this.Event = new Column(columns);
        this.SiCards = new Column(columns);
        this.CourseClass = new Column(columns);
        this.BibNumber = new Column(columns);
        this.StartTime = new Column(columns);
        this.Result = new Column(columns);
        this.RecalcErrors = new Column(columns);
      }

      public Column EntryOrder { get; private set; }

      public Column Event { get; private set; }

      public Column SiCards { get; private set; }

      public Column CourseClass { get; private set; }

      public Column BibNumber { get; private set; }

      public Column StartTime { get; private set; }

      public Column Result { get; private set; }

      public Column RecalcErrors { get; private set; }
    }
  }
}
