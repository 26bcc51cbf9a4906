using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public partial class ViewStartTimesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
  {
    private static Columns columns = new Columns();

    private class Columns : ColumnsBase
    {
      public Columns() : base(false)
      {
        BibNumber        = new Column(columns);
        NonCompetitive   = new Column(columns);
        Name             = new Column(columns);
        Club             = new Column(columns);
        Country          = new Column(columns);
        Category         = new Column(columns);
        Class            = new Column(columns);
        Seed             = new Column(columns);
        Handicap         = new Column(columns);
        Eligibility      = new Column(columns);
        StartTime        = new Column(columns);
        StartPreference  = new Column(columns);
      }

      public Column BibNumber { get; private set; }
      public Column NonCompetitive { get; private set; }
      public Column Name { get; private set; }
      public Column Club { get; private set; }
      public Column Country { get; private set; }
      public Column Category { get; private set; }
      public Column Class { get; private set; }
      public Column Seed { get; private set; }
      public Column Handicap { get; private set; }
      public Column Eligibility { get; private set; }
      public Column StartTime { get; private set; }
      public Column StartPreference { get; private set; }
    }

    private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
    private CourseClassSelectionControl                        courseClassSelectionControl;
    private GridNoData                                         starts;

    public ViewStartTimesView(SiTiming application, View parentView)
      : base(application, parentView, false)
    {
    }

    protected override GaldaVio.WinBase.View.Action[] Actions
    {
      get
      {
        List<Action> l = new List<Action>(base.Actions);
        if (DataTableCacheGet.Event.UseAllocatedStartTimes)
        {
          l.Add(new Action("Blank All", "DeleteAll.gif", BlankAll));
          l.Add(new Action("Blank All (excluding Manual)", "DeleteAll.gif", BlankAllExcludingManual));
          l.Add(new Action("Blank Selected", "DeleteAll.gif", BlankSelected));
        }
        return l.ToArray();
      }
    }

    protected override void DelayedBuild()
    {
      courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
      courseClassSelectionControl = new CourseClassSelectionControl(this, courseClassSelectionHelper);
      courseClassSelectionControl.ChangeCourseClass = ChangeCourseClass;
      starts = new GridNoData(this, columns.NumberColumns);
    }

    public override string GetName()
    {
      return "View Start Times";
    }

    protected override bool CanShowView()
    {
      bool ok = base.CanShowView();
      if (!DataTableCacheGet.Event.StartListApplies)
        ok = false;
      return ok;
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      courseClassSelectionHelper.GetCourses();
      courseClassSelectionControl.Configure();
      Refresh();
    }

    private void ChangeCourseClass(ICourseClass courseClass)
    {
      Refresh();
    }

    public void Refresh()
    {
      string[] titles = new string[columns.NumberColumns];
      bool[] hides = new bool[columns.NumberColumns];
      int[] widths = new int[columns.NumberColumns];
      bool[] rightAligns = new bool[columns.NumberColumns];
      for (int i = 0; i < columns.NumberColumns; i++)
      {
        titles[i] = ColumnTitle(i);
        hides[i] = !ColumnApplies(i);
        widths[i] = ColumnWidth(i);
        rightAligns[i] = ColumnRightAlign(i);
      }
      starts.SetTitles(titles);
      starts.SetColumnHides(hides);
      starts.setColumnWidths(widths);
      starts.SetColumnRightAligns(rightAligns);
      List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
      if (courseClassSelectionControl.CourseClass != null)
      {
        EntryEvent[] entries = courseClassSelectionControl.CourseClass.GetEntries(null);
        Array.Sort(
          entries,
          EntryEvent.EntryEventSorter.CreateStartTimeSorter(
            DataTableCacheGet.Event,
            EntryEvent.SortOrder.Name));
        foreach (EntryEvent e in entries)
        {
          string[] colVals = new string[starts.getColumnCount()];
          for (int i = 0; i < columns.NumberColumns; i++)
            colVals[i] = ColumnValue(e, i);
          rows.Add(new GridNoData.GridNoDataRow(colVals));
        }
      }
      starts.SetData(rows.ToArray());
    }

    private string ColumnTitle(int columnNo)
    {
      if (columnNo == columns.BibNumber.Number)
        return EntryEvent.BibNumberTypeLabel(DataTableCacheGet.Event, true);
      else if (columnNo == columns.NonCompetitive.Number)
        return "n/c";
      else if (columnNo == columns.Name.Number)
        return "Name";
      else if (columnNo == columns.Club.Number)
      {
        if (DataTableCacheGet.Event.CombinedEvent.ClubType != null)
          return DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
        else
          return string.Empty;
      }
      else if (columnNo == columns.Country.Number)
        return "Country";
      else if (columnNo == columns.Category.Number)
      {
        if (DataTableCacheGet.Event.CombinedEvent.CategoryType != null)
          return DataTableCacheGet.Event.CombinedEvent.CategoryType.Label;
        else
          return string.Empty;
      }
      else if (columnNo == columns.Class.Number)
        return "Class";
      else if (columnNo == columns.Seed.Number)
        return "Seed?";
      else if (columnNo == columns.Handicap.Number)
        return HandicapTypeHelper.HandicapName(courseClassSelectionControl.CourseClass);
      else if (columnNo == columns.Eligibility.Number)
      {
        var eligibilityFields = DataTableCacheGet.Event.CombinedEvent.Eligibility;
        if (eligibilityFields.Length > 1)
          return "Eligibility";
        else if (eligibilityFields.Length == 1)
          return eligibilityFields[0].Name;
        else
          return string.Empty;
      }
      else if (columnNo == columns.StartTime.Number)
        return "Start Time";
      else if (columnNo == columns.StartPreference.Number)
        return "Start Pref.";
      else
        return string.Empty;
    }

    private bool ColumnApplies(int columnNo)
    {
      if (columnNo == columns.BibNumber.Number)
        return DataTableCacheGet.Event.BibNumberApplies(true);
      else if (columnNo == columns.NonCompetitive.Number)
        return true;
      else if (columnNo == columns.Name.Number)
        return true;
      else if (columnNo == columns.Club.Number)
        return DataTableCacheGet.Event.CombinedEvent.ClubType != null;
      else if (columnNo == columns.Country.Number)
        return DataTableCacheGet.Event.CombinedEvent.UseCountry;
      else if (columnNo == columns.Category.Number)
        return DataTableCacheGet.Event.CombinedEvent.CategoryType != null;
      else if (columnNo == columns.Class.Number)
        return courseClassSelectionControl.CourseClass != null && courseClassSelectionControl.ShowClassName;
      else if (columnNo == columns.Seed.Number)
        return DataTableCacheGet.Event.UseAllocatedStartTimes;
      else if (columnNo == columns.Handicap.Number)
        return courseClassSelectionControl.CourseClass != null && HandicapTypeHelper.HandicapResultsApply(courseClassSelectionControl.CourseClass) != HandicapTypeHelper.HandicapResultType.None;
      else if (columnNo == columns.Eligibility.Number)
        return DataTableCacheGet.Event.CombinedEvent.Eligibility.Length > 0;
      else if (columnNo == columns.StartTime.Number)
        return true;
      else if (columnNo == columns.StartPreference.Number)
        return DataTableCacheGet.Event.UseAllocatedStartTimes;
      else
        return false;
    }

    private int ColumnWidth(int columnNo)
    {
      if (columnNo == columns.BibNumber.Number)
        return 80;
      else if (columnNo == columns.NonCompetitive.Number)
        return 50;
      else if (columnNo == columns.Name.Number)
        return 180;
      else if (columnNo == columns.Club.Number)
        return 120;
      else if (columnNo == columns.Country.Number)
        return 50;
      else if (columnNo == columns.Category.Number)
        return 80;
      else if (columnNo == columns.Class.Number)
        return 80;
      else if (columnNo == columns.Seed.Number)
        return 50;
      else if (columnNo == columns.Handicap.Number)
        return 80;
      else if (columnNo == columns.Eligibility.Number)
        return 100;
      else if (columnNo == columns.StartTime.Number)
        return 150;
      else if (columnNo == columns.StartPreference.Number)
        return 100;
      else
        return 0;
    }

    private bool ColumnRightAlign(int columnNo)
    {
      if (columnNo == columns.Handicap.Number)
        return true;
      return false;
    }

    private string ColumnValue(EntryEvent entry, int columnNo)
    {
      if (columnNo == columns.BibNumber.Number)
        return entry.BibNumberForDisplay(true).Number;
      else if (columnNo == columns.NonCompetitive.Number)
        return CompetitiveHelper.CompetitiveLabel(entry.Competitive);
      else if (columnNo == columns.Name.Number)
        return entry.Entry.NameForDisplay;
      else if (columnNo == columns.Club.Number)
        return entry.Club;
      else if (columnNo == columns.Country.Number)
        return entry.Country;
      else if (columnNo == columns.Category.Number)
        return entry.Entry.Category;
      else if (columnNo == columns.Class.Number)
        return entry.Class != null ? entry.Class.Name : string.Empty;
      else if (columnNo == columns.Seed.Number)
        return entry.Seeded ? "*" : string.Empty;
      else if (columnNo == columns.Handicap.Number)
        return entry.Entry.Handicap.HasValue ? entry.Entry.Handicap.Value.ToString() : string.Empty;
      else if (columnNo == columns.Eligibility.Number)
        return entry.Entry.EligibilityString;
      else if (columnNo == columns.StartTime.Number)
      {
        StoredTimeSource? timeSource = entry.StartListTimeSource;
        if (timeSource != null)
        {
          if (timeSource.Value.Time != null)
            return
              CommonFunctions.FormatEnumName(timeSource.Value.Source.ToString()) + " " +
              DataTableCacheGet.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, timeSource.Value.Time, false);
        }
        return "Punching";
      }
      else if (columnNo == columns.StartPreference.Number)
        return entry.StartTimePref != null ? CommonFunctions.FormatEnumName(entry.StartTimePref.Value.ToString()) : string.Empty;
      return string.Empty;
    }

    private void BlankAll()
    {
      BlankInternal("Blank all allocated start times?");
    }

    private void BlankAllExcludingManual()
    {
      BlankInternal("Blank all allocated start times, excluding manual?", null, true);
    }

    private void BlankSelected()
    {
      if (courseClassSelectionControl.CourseClass == null)
      {
        Application.ShowMessage("Nothing selected.");
        return;
      }
      BlankInternal(
        "Blank all allocated start times shown in the selected course/class?",
        courseClassSelectionControl.CourseClass);
    }

    private void BlankInternal(string question, ICourseClass courseClass = null, bool excludeManual = false)
    {
      if (DataTableCacheGet.Event.EventStarted)
      {
        Application.ShowMessage("Cannot blank start times as the event has started.");
        return;
      }
      Application.ShowSuperQuestion(
        CommonFunctions.FullDeleteQuestion(question),
        delegate
        {
          RunTransactionShowError(
           delegate(DataTransaction transaction)
           {
             if (courseClass != null)
               EntryEvent.BlankAllocatedStartTimes(transaction, courseClass, excludeManual);
             else
               EntryEvent.BlankAllocatedStartTimes(transaction, DataTableCacheGet.Event, excludeManual);
           },
           delegate
           {
             Refresh();
             Application.ShowMessage("Start times blanked.");
           });
        });
    }
  }
}
