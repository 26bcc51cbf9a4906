/*
 * Builds a grid showing, for one selected course or class, each entrant's standing at a chosen
 * interim results control, optionally alongside combined-event standings and their previous
 * values. DelayedBuild creates the selector controls and wires their change handlers, each of
 * which ends by calling Refresh. OpenViewShowData must run before any grid or column method: it
 * creates the columns and the combined-event helper, loads the courses and fills the dropdown.
 * GetGridData turns each CommentaryData row into cells via ColumnValue and the colour methods,
 * while ColumnApplies hides columns that do not fit the current class and combined-result state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class PrizegivingCertaintyView : EventResultsViewBase
  {
    /// <summary>
    /// The testing flag changes three things: the view name, the licence check in CanShowView, and
    /// the time of day passed to TimeNowTimeOfDay when building the grid.
    /// </summary>
    public PrizegivingCertaintyView(SiTiming application, View parentView, bool testing)
      : base(application, parentView)
    {
      this.testing = testing;
    }

    private bool testing;

    /// <summary>
    /// Each column is created against the inherited columns collection, and the view's column
    /// methods match a column by comparing its Number. Handicap and Eligibility are inherited
    /// properties that are assigned here.
    /// </summary>
    private class ColumnsExtended : ColumnsBasic
    {
      public ColumnsExtended(Event eventObj)
      {
        CombinedEventResult = new Column(columns);
        CombinedEventTimeBehind = new Column(columns);
        CombinedEventPreviousPosition = new Column(columns);
        CombinedEventPreviousResult = new Column(columns);
        CombinedEventPreviousTimeBehind = new Column(columns);
        EventPosition = new Column(columns);
        EventResult = new Column(columns);
        EventTimeBehind = new Column(columns);
        EventTime = new Column(columns);
        Handicap = new Column(columns);
        Eligibility = new Column(columns);
        // Custom field columns are created after all the fixed columns.
        CreateCustomFieldsColumns(eventObj);
      }

      public Column CombinedEventResult { get; private set; }
      public Column CombinedEventTimeBehind { get; private set; }
      public Column CombinedEventPreviousPosition { get; private set; }
      public Column CombinedEventPreviousResult { get; private set; }
      public Column CombinedEventPreviousTimeBehind { get; private set; }
      public Column EventPosition { get; private set; }
      public Column EventResult { get; private set; }
      public Column EventTimeBehind { get; private set; }
      public Column EventTime { get; private set; }
    }

    /// <summary>
    /// Returns null until OpenViewShowData has built the columns, so nothing that reads columns may
    /// run before it.
    /// </summary>
    protected override ColumnsBasic Columns { get { return columns; } }
    private ColumnsExtended columns;
    private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;

    /// <summary>
    /// Result and elapsed-time columns share this width. Time-behind columns use 100 and position
    /// columns use 50 in ColumnWidth.
    /// </summary>
    private const int ResultColumnWidth = 60;
    /// <summary>
    /// Light grey background used only for the three "previous" combined-event columns, to set them
    /// apart from the current ones.
    /// </summary>
    private static readonly Color BackColourPrevious = Color.FromArgb(221, 221, 221);

    private CommentaryData.CombinedEventHelper combinedEventHelper;
    private DropDownList<ControlMasterInterimResultVisit> interimResults;
    private CourseClassResultsSelectionControl courseClassSelector;
    private CheckBox combinedEventResults;
    private DataLabel lastRefreshTime;

    protected override void DelayedBuild()
    {
      // Course Class selection
      courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
      // Ties the course list to the Results At dropdown, so courses without the selected interim
      // control drop out of the selector.
      courseClassSelectionHelper.AppliesDelegate = CourseApplies;
      // Results at
      interimResults = new DropDownList<ControlMasterInterimResultVisit>(this);
      interimResults.Label = "Results At";
      interimResults.GetData = GetInterimResultsData;
      interimResults.ChangeDelegate = ChangeResultsAt;
      // Course Class selector
      courseClassSelector = new CourseClassResultsSelectionControl(this, courseClassSelectionHelper, false);
      courseClassSelector.ChangeCourseClass = ChangeCourseClass;
      courseClassSelector.Selections.ChangeSelection = ChangeSelection;
      // Combined Event results
      combinedEventResults = new CheckBox(this);
      combinedEventResults.Text = "Combined Event results?";
      combinedEventResults.ChangeDelegate = ChangeCombinedEventResults;
      //  Last Refreshed
      lastRefreshTime = new DataLabel(this);
      // Rest
      base.DelayedBuild();
    }

    public override string GetName()
    {
      string result = "Prizegiving Certainty";
      if (testing)
      {
        result += " (Test)";
      }
      return result;
    }

    /// <summary>
    /// If no interim control is selected, every course applies. Otherwise a course applies only if
    /// its interim visit list contains the selected visit. For example, with X selected, a course
    /// whose list holds X and Y applies and one holding only Y does not.
    /// </summary>
    private bool CourseApplies(Course course)
    {
      if (!interimResults.ValueSelected)
        return true;
      return Array.Exists(course.ControlMasterInterimResultVisits(false), findInterimResultsControl => findInterimResultsControl == interimResults.Value);
    }

    /// <summary>
    /// Gathers the interim visits of all courses into one list without duplicates, sorts it with
    /// CompareAcrossCourses, and pairs each visit with its Legend as the display text. For example,
    /// course A with X and Y plus course B with Y and Z gives three entries, not four.
    /// </summary>
    private DropDownList<ControlMasterInterimResultVisit>.DropDownListData[] GetInterimResultsData()
    {
      // Put all Interim Controls into a single list
      List<ControlMasterInterimResultVisit> allInterimResults = new List<ControlMasterInterimResultVisit>();
      foreach (var course in courseClassSelectionHelper.AllCourses)
      {
        foreach (var interimResult in course.ControlMasterInterimResultVisits(false))
        {
          // Contains removes a visit shared by several courses, so it appears only once in the
          // dropdown.
          if (!allInterimResults.Contains(interimResult))
          {
            allInterimResults.Add(interimResult);
          }
        }
      }
      // Sort the controls 
      ControlMasterInterimResultVisit[] sortedInterimResults = allInterimResults.ToArray();
      Array.Sort(sortedInterimResults, ControlMasterInterimResultVisit.CompareAcrossCourses);
      // Return them with their legend
      List<DropDownList<ControlMasterInterimResultVisit>.DropDownListData> listData = new List<DropDownList<ControlMasterInterimResultVisit>.DropDownListData>();
      foreach (var result in sortedInterimResults)
      {
        listData.Add(new DropDownList<ControlMasterInterimResultVisit>.DropDownListData(result.Legend, result));
      }
      return listData.ToArray();
    }

    /// <summary>
    /// The course list is refreshed before Refresh because CourseApplies depends on the newly
    /// selected interim control.
    /// </summary>
    private void ChangeResultsAt()
    {
      courseClassSelector.RefreshCourses();
      Refresh();
    }

    /// <summary>
    /// Checkbox visibility is recomputed before Refresh because CombinedResult, and with it several
    /// columns, depends on the newly chosen class.
    /// </summary>
    private void ChangeCourseClass(ICourseClass courseClass)
    {
      ConfigureCombinedEventResults();
      Refresh();
    }

    private void ChangeSelection()
    {
      Refresh();
    }

    private void ChangeCombinedEventResults()
    {
      Refresh();
    }

    /// <summary>
    /// Starts from the base answer. Each of the following checks can only switch it to false, never
    /// back to true.
    /// </summary>
    protected override bool CanShowView()
    {
      bool result = base.CanShowView();
      Event eventObj = DataTableCacheGet.Event;
      // Interim Results must be setup to use this report
      if (eventObj.GetControlMastersInterimResults().Length == 0)
      {
        result = false;
      }
      // Not relevant for Relay events as no overall positions.
      if (eventObj.IsRelay)
      {
        result = false;
      }
      // Testing Prizegiving Certainity is only available to users of the Express Addon
      if (testing && !Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Express))
      {
        result = false;
      }
      return result;
    }

    /// <summary>
    /// The order matters here. Columns must exist before any column method runs. GetCourses must
    /// precede interimResults.RefreshData, because GetInterimResultsData reads AllCourses.
    /// combinedEventHelper must exist before ConfigureCombinedEventResults uses it.
    /// </summary>
    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      Event eventObj = DataTableCacheGet.Event;
      columns = new ColumnsExtended(eventObj);
      // Course Classes
      courseClassSelectionHelper.GetCourses();
      // Combined Event results
      combinedEventHelper = new CommentaryData.CombinedEventHelper(eventObj);
      // Refresh and Configure controls ready for loading data
      interimResults.RefreshData();
      courseClassSelector.Configure();
      ConfigureCombinedEventResults();
      // Show the report data
      Refresh();
    }

    /// <summary>
    /// The checkbox is shown only when a class is selected and the helper reports combined results
    /// for it.
    /// </summary>
    private void ConfigureCombinedEventResults()
    {
      combinedEventResults.Visible = (courseClassSelector.CourseClass != null && combinedEventHelper.AreCombinedResultsToShow(courseClassSelector.CourseClass));
    }

    protected override bool ShowClassName
    {
      get
      {
        return courseClassSelector.CourseClass != null && courseClassSelector.ShowClassName;
      }
    }

    private bool CanDoTimeBehind
    {
      get
      {
        return courseClassSelector.CourseClass != null && courseClassSelector.CourseClass.CourseDetails.CanDoTimeBehind(true);
      }
    }

    /// <summary>
    /// All three conditions must hold. A ticked checkbox has no effect for a class without combined
    /// results, or when no class is selected.
    /// </summary>
    private bool CombinedResult
    {
      get
      {
        return courseClassSelector.CourseClass != null && combinedEventHelper.AreCombinedResultsToShow(courseClassSelector.CourseClass) && combinedEventResults.Value;
      }
    }

    /// <summary>
    /// Returns an empty grid unless both an interim control and a course or class are selected. The
    /// last-refreshed label is cleared first so it stays blank in that case.
    /// </summary>
    protected override GridNoData.GridNoDataRow[] GetGridData()
    {
      // Refresh time
      lastRefreshTime.Clear();
      Application.ClearMessages();
      // Build the report
      var resultList = new List<GridNoData.GridNoDataRow>();
      if (interimResults.ValueSelected && courseClassSelector.CourseClass != null)
      {
        Event eventObj = DataTableCacheGet.Event;
        // In testing mode this passes true, so the time of day is taken as TimeNowTimeOfDay
        // computes it for testing. The same value drives both the label and the data query.
        TimeSpan timeOfDay = eventObj.TimeNowTimeOfDay(testing);
        lastRefreshTime.Text = "Last Refreshed: " + eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, timeOfDay, false);
        CommentaryData.CombinedEventOptions combinedEventOptions = CommentaryData.CombinedEventOptions.None;
        // With combined results on, the query computes current and previous combined results and
        // sorts rows by combined result. Otherwise no combined options are set.
        if (CombinedResult)
        {
          combinedEventOptions = CommentaryData.CombinedEventOptions.CalcResults | CommentaryData.CombinedEventOptions.CalcPreviousResults | CommentaryData.CombinedEventOptions.SortByResults;
        }
        // The selector's category, handicap and eligibility selections filter the rows returned
        // for the chosen interim control and class.
        var dataResult = CommentaryData.GetDataCourseClass(timeOfDay, null, combinedEventHelper, combinedEventOptions, interimResults.Value, courseClassSelector.CourseClass, courseClassSelector.Selections.Categories, courseClassSelector.Selections.Handicap, courseClassSelector.Selections.Eligibility, false);
        foreach (CommentaryData data in dataResult.ReturnValue)
        {
          var gridCells = new GridCell[columns.NumberColumns];
          for (int column = 0; column < columns.NumberColumns; column++)
          {
            // Null column values become empty strings. Background colour depends only on the
            // column, while foreground colour depends on the row.
            gridCells[column] = new GridCell(ColumnValue(data, column) ?? string.Empty, ColumnForeColour(data, column), ColumnBackColour(column));
          }
          resultList.Add(new GridNoData.GridNoDataRow(gridCells));
        }
        // Errors are reported after all rows have been built, and the rows are still returned and
        // shown.
        if (dataResult.Errors.Length > 0)
        {
          Application.ShowError("The following errors occurred:\r\n\r\n" + string.Join("\r\n", dataResult.Errors));
        }
      }
      return resultList.ToArray();
    }

    protected override string ColumnTitle(int columnNo)
    {
      if (columnNo == columns.CombinedEventResult.Number) { return "Combined Result"; }
      if (columnNo == columns.CombinedEventTimeBehind.Number) { return "Combined Time Behind"; }
      if (columnNo == columns.CombinedEventPreviousPosition.Number) { return "Combined Previous Position"; }
      if (columnNo == columns.CombinedEventPreviousResult.Number) { return "Combined Previous Result"; }
      if (columnNo == columns.CombinedEventPreviousTimeBehind.Number) { return "Combined Previous Behind"; }
      if (columnNo == columns.EventPosition.Number) { return "Event Position"; }
      if (columnNo == columns.EventResult.Number) { return "Event Result"; }
      if (columnNo == columns.EventTimeBehind.Number) { return "Event Behind"; }
      if (columnNo == columns.EventTime.Number) { return "Event Time"; }
      // The handicap column title comes from HandicapTypeHelper for the selected class.
      // Columns.Handicap is the same object as columns.Handicap.
      if (columnNo == Columns.Handicap.Number) { return HandicapTypeHelper.HandicapName(courseClassSelector.CourseClass); }
      return base.ColumnTitle(columnNo);
    }

    /// <summary>
    /// Widths for the added columns; any other column falls back to the base width.
    /// </summary>
    protected override int ColumnWidth(int columnNo)
    {
      if (columnNo == columns.CombinedEventResult.Number) { return ResultColumnWidth; }
      if (columnNo == columns.CombinedEventTimeBehind.Number) { return 100; }
      if (columnNo == columns.CombinedEventPreviousPosition.Number) { return 50; }
      if (columnNo == columns.CombinedEventPreviousResult.Number) { return ResultColumnWidth; }
      if (columnNo == columns.CombinedEventPreviousTimeBehind.Number) { return 100; }
      if (columnNo == columns.EventPosition.Number) { return 50; }
      if (columnNo == columns.EventResult.Number) { return ResultColumnWidth; }
      if (columnNo == columns.EventTimeBehind.Number) { return 100; }
      if (columnNo == columns.EventTime.Number) { return ResultColumnWidth; }
      return base.ColumnWidth(columnNo);
    }

    /// <summary>
    /// Only result and elapsed-time columns are right-aligned. Position and time-behind columns use
    /// the base alignment.
    /// </summary>
    protected override bool ColumnRightAlign(int columnNo)
    {
      if (columnNo == columns.CombinedEventResult.Number) { return true; }
      if (columnNo == columns.CombinedEventPreviousResult.Number) { return true; }
      if (columnNo == columns.EventResult.Number) { return true; }
      if (columnNo == columns.EventTime.Number) { return true; }
      return base.ColumnRightAlign(columnNo);
    }

    /// <summary>
    /// Rows whose entry has no data are greyed out across every column; otherwise the row's own
    /// ForeColour is used.
    /// </summary>
    protected Color? ColumnForeColour(CommentaryData data, int columnNo)
    {
      if (!data.EntryEvent.AnyData)
        return Color.Gray;
      return data.ForeColour;
    }

    /// <summary>
    /// A null return leaves the cell's background at its default.
    /// </summary>
    protected Color? ColumnBackColour(int columnNo)
    {
      if (columnNo == columns.CombinedEventPreviousPosition.Number)
        return BackColourPrevious;
      if (columnNo == columns.CombinedEventPreviousResult.Number)
        return BackColourPrevious;
      if (columnNo == columns.CombinedEventPreviousTimeBehind.Number)
        return BackColourPrevious;
      return null;
    }

    /// <summary>
    /// Decides column visibility from the combined state, CanDoTimeBehind and the result method.
    /// For example, with combined results off and time behind possible, Event Result and Event
    /// Behind show, while all combined columns and Event Position hide. Event Position is needed
    /// only in combined mode, because the Position column then holds the combined position.
    /// </summary>
    protected override bool? ColumnApplies(int columnNo)
    {
      if (columnNo == columns.CombinedEventResult.Number) { return CombinedResult; }
      if (columnNo == columns.CombinedEventTimeBehind.Number) { return CombinedResult && CanDoTimeBehind; }
      if (columnNo == columns.CombinedEventPreviousPosition.Number) { return CombinedResult; }
      if (columnNo == columns.CombinedEventPreviousResult.Number) { return CombinedResult; }
      if (columnNo == columns.CombinedEventPreviousTimeBehind.Number) { return CombinedResult && CanDoTimeBehind; }
      if (columnNo == columns.EventPosition.Number) { return CombinedResult; }
      if (columnNo == columns.EventResult.Number) { return true; }
      if (columnNo == columns.EventTimeBehind.Number) { return CanDoTimeBehind; }
      // Event Time appears only for Time or Points result methods, and never when no class is
      // selected.
      if (columnNo == columns.EventTime.Number)
      {
        if (courseClassSelector.CourseClass == null) { return false; }
        switch (courseClassSelector.CourseClass.CourseDetails.ResultMethod)
        {
          case ResultMethod.Time:
          case ResultMethod.Points:
            return true;
          default:
            return false;
        }
      }
      // The handicap column shows only when a class is selected and its handicap result type is
      // not None.
      if (columnNo == columns.Handicap.Number) { return courseClassSelector.CourseClass != null && HandicapTypeHelper.HandicapResultsApply(courseClassSelector.CourseClass) != HandicapTypeHelper.HandicapResultType.None; }
      return base.ColumnApplies(columnNo);
    }

    private string ColumnValue(CommentaryData data, int columnNo)
    {
      // The shared Position column switches source: event position normally, combined position
      // when CombinedResult holds. A null position gives an empty cell.
      if (columnNo == columns.Position.Number)
      {
        if (!CombinedResult)
        {
          if (data.Position != null)
          {
            return data.Position.ToString();
          }
        }
        else
        {
          if (data.CombinedPosition != null)
          {
            return data.CombinedPosition.ToString();
          }
        }
        return string.Empty;
      }
      if (columnNo == columns.CombinedEventResult.Number)
      {
        return data.CombinedResultString;
      }
      if (columnNo == columns.CombinedEventTimeBehind.Number)
      {
        // Time-behind values are formatted through the event's CombinedEvent with ShowNumber, or
        // left empty when the selected class cannot do time behind.
        return CanDoTimeBehind ? data.EntryEvent.Event.CombinedEvent.FormatTimeBehind(data.CombinedTimeBehind, TimeBehindSettings.ShowNumber) : string.Empty;
      }
      if (columnNo == columns.CombinedEventPreviousPosition.Number)
      {
        if (data.CombinedPositionPrevious != null)
        {
          return data.CombinedPositionPrevious.ToString();
        }
        return string.Empty;
      }
      if (columnNo == columns.CombinedEventPreviousResult.Number)
      {
        return data.CombinedResultPreviousString;
      }
      if (columnNo == columns.CombinedEventPreviousTimeBehind.Number)
      {
        return CanDoTimeBehind ? data.EntryEvent.Event.CombinedEvent.FormatTimeBehind(data.CombinedTimeBehindPrevious, TimeBehindSettings.ShowNumber) : string.Empty;
      }
      if (columnNo == columns.EventPosition.Number)
      {
        if (data.Position != null)
        {
          return data.Position.ToString();
        }
        return string.Empty;
      }
      if (columnNo == columns.EventResult.Number)
      {
        return data.ResultString;
      }
      if (columnNo == columns.EventTimeBehind.Number)
      {
        return CanDoTimeBehind ? data.EntryEvent.Event.CombinedEvent.FormatTimeBehind(data.TimeBehind, TimeBehindSettings.ShowNumber) : string.Empty;
      }
      if (columnNo == columns.EventTime.Number)
      {
        // Elapsed time is formatted only when TotalTime is present, so entrants without a time get
        // an empty cell.
        return data.TotalTime != null ? data.EntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, data.TotalTime) : string.Empty;
      }
      // Any column not handled here is delegated to the base view using the row's EntryEvent.
      return base.ColumnValue(data.EntryEvent, columnNo);
    }
  }
}
