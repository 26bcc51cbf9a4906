/*
 * Two abstract layers of a monitor view that lists control passages as a grid, one row per
 * commentary item and one cell per column. MonitorControlViewBase builds a checkbox list of radio
 * controls and lays out the grid through a Columns object. It turns each CommentaryData row from
 * the subclass's RefreshData into cells, adding a position suffix and colours.
 * MonitorControlViewIndividualBase refuses relay events, adds course or class filtering, and
 * computes flags that switch the class, variant and start wave columns on. CreateSelectionControls
 * must run before the selection methods and GetNumberColumns before any column method, because
 * radioControls and columns are null until then.
 */
#region using

using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using RalteRel = GaldaVio.SiTiming.SiTiming;

#endregion

namespace GaldaVio.SiTiming {
  /// <summary>
  /// Subclasses supply the control list, the refresh data and the reaction to a changed control
  /// selection; this class maps CommentaryData onto numbered grid columns.
  /// </summary>
  public abstract class MonitorControlViewBase : MonitorViewBase {

    /// <summary>
    /// Checked items of this list are read through Value by NothingSelected and SelectionLabels;
    /// its item list comes from GetRadioControlData.
    /// </summary>
    protected CheckBoxList<ControlMasterInterimResultVisit> radioControls;
    /// <summary>
    /// Shown only when the subclass reports that a selection was made yet no radio controls came
    /// back.
    /// </summary>
    Label noRadioControlsDefinedWarning;

    /// <summary>
    /// Replaced by a new layout on every GetNumberColumns call; every column method reads its
    /// Number values, so it must be set first.
    /// </summary>
    protected Columns columns;

    public MonitorControlViewBase(RalteRel application, View parentView, bool testing) : base(application, parentView, testing) {
    } // MonitorControlViewBase()

    /// <summary>
    /// The control list and the warning label are placed in the same layout panel, so the warning
    /// appears next to the list it refers to.
    /// </summary>
    protected override void CreateSelectionControls() {
      // radio controls
      LayoutPanel pControl = new LayoutPanel(this, true);
      radioControls = new CheckBoxList<ControlMasterInterimResultVisit>(pControl, CheckBoxListStyle.Vertical);
      radioControls.Label = "Controls";
      radioControls.GetData = GetRadioControlData;
      radioControls.ChangeDelegate = ChangeRadioControls;
      noRadioControlsDefinedWarning = new Label(pControl);
      noRadioControlsDefinedWarning.SetFont(Label.FontType.Default, Color.Red);
      noRadioControlsDefinedWarning.Text = "No radio controls defined!";
    } // CreateSelectionControls()

    protected override string ViewName {
      get { return "Monitor Control"; }
    } // ViewName

    /// <summary>
    /// Even when the base view could be shown, the view is hidden for an event that has no control
    /// master interim results.
    /// </summary>
    protected override bool CanShowView() {
      bool result=base.CanShowView();

      if (DataTableCacheGet.Event.GetControlMastersInterimResults().Length==0) {
        result=false;
      } // if

      return result;
    } // CanShowView()

    /// <summary>
    /// selectionMade tells GetRadioControlData whether an empty result means nothing has been
    /// chosen yet or that nothing matches.
    /// </summary>
    abstract protected ControlMasterInterimResultVisit[] GetRadioControls(out bool selectionMade);

    CheckBoxList<ControlMasterInterimResultVisit>.CheckBoxListData[] GetRadioControlData() {
      bool selectionMade;
      ControlMasterInterimResultVisit[] controls=GetRadioControls(out selectionMade);
      // For example, selectionMade true with zero controls shows the warning; selectionMade false
      // with zero controls keeps it hidden.
      noRadioControlsDefinedWarning.Visible=selectionMade&&controls.Length==0;
      // Sorts the array returned by the subclass in place, so the list order does not depend on
      // the order the subclass produced.
      Array.Sort(controls, ControlMasterInterimResultVisit.CompareAcrossCourses);
      List<CheckBoxList<ControlMasterInterimResultVisit>.CheckBoxListData> result=new List<CheckBoxList<ControlMasterInterimResultVisit>.CheckBoxListData>();
      foreach (ControlMasterInterimResultVisit control in controls) {
        result.Add(new CheckBoxList<ControlMasterInterimResultVisit>.CheckBoxListData(control.Legend, control, false));
      } // foreach
      return result.ToArray();
    } // GetRadioControlData()

    abstract protected void ChangeRadioControls();

    /// <summary>
    /// The Columns layout has 23 single columns plus a repeating block sized by the count of
    /// visible custom fields; NumberColumns reports the total.
    /// </summary>
    protected override int GetNumberColumns() {
      columns=new Columns(DataTableCacheGet.Event.CombinedEvent.VisibleCustomFields.Length);
      return columns.NumberColumns;
    } // GetNumberColumns()

    protected override void InitialiseSelectionControls() {
      radioControls.RefreshData();
    } // InitialiseSelectionControls()

    /// <summary>
    /// In full-screen mode the control list is hidden, but its checked values still drive
    /// NothingSelected and the labels.
    /// </summary>
    protected override void ConfigureSelectors() {
      base.ConfigureSelectors();
      radioControls.Visible=!Application.IsFullScreen;
    } // ConfigureSelectors()

    protected override bool NothingSelected {
      get {
        // control miss messages are always in-range (no 'select start time in range') so have to specify we have some controls
        return radioControls.Value.Length==0;
      } // get
    } // NothingSelected

    /// <summary>
    /// A control label is added only when some but not all controls are checked; for example, 2 of
    /// 5 gives "Controls: A, B", while 0 or 5 of 5 adds nothing.
    /// </summary>
    protected override string[] SelectionLabels {
      get {
        List<string> result=new List<string>();
        ControlMasterInterimResultVisit[] controls=radioControls.Value;
        if (controls.Length>0&&controls.Length!=radioControls.Count) {
          string label="Control";
          if (controls.Length>1) {
            label+="s";
          } // if
          result.Add(label+": "+CommonFunctions.GenericJoin(", ", controls, delegate(ControlMasterInterimResultVisit radioControl) { return radioControl.Legend; }));
        } // if
        return result.ToArray();
      } // get
    } // SelectionLabels

    /// <summary>
    /// Each row gets exactly NumberColumns cells; columns that are unselected or that do not apply
    /// to this view get GridCell.Empty, so the grid shape stays fixed.
    /// </summary>
    protected override GridNoData.GridNoDataRow[] RefreshGridData(TimeSpan refreshTime, TimeSpan recentIsAfter, TimeSpan highlightIsAfter) {
      List<GridNoData.GridNoDataRow> result=new List<GridNoData.GridNoDataRow>();

      foreach (CommentaryData data in RefreshData(refreshTime, recentIsAfter)) {
        GridCell[] rowGrid=new GridCell[columns.NumberColumns];
        for (int columnNo=0; columnNo<columns.NumberColumns; columnNo++) {
          if (!ColumnSelected(columnNo)||!ColumnApplies(columnNo)) {
            rowGrid[columnNo]=GridCell.Empty;
          } else {
            string value=ColumnValue(data, columnNo);
            // The highlight background applies only when the row has a time of day later than
            // highlightIsAfter; a row with no time is never highlighted.
            Color? backColour=BackColour(data.TimeOfDay.HasValue&&data.TimeOfDay.Value>highlightIsAfter);
            Color foreColour=data.ForeColour;
            Position position=ColumnPosition(data, columnNo);
            // For the result columns, the position text is appended in brackets; a position
            // background colour, when there is one, replaces the highlight and forces black text
            // for contrast.
            if (position!=null&&position.GotResult) {
              value+=" ("+position.ToString()+")";
              Color? positionBackColour=PositionBackColour(position.PositionOrdinal);
              if (positionBackColour!=null) {
                backColour=positionBackColour;
                foreColour=Color.Black;
              } // if
            } // if
            rowGrid[columnNo]=new GridCell(value, foreColour, backColour);
          } // else
        } // for
        result.Add(new GridNoData.GridNoDataRow(rowGrid));
      } // foreach

      return result.ToArray();
    } // RefreshGridData()

    abstract protected CommentaryData[] RefreshData(TimeSpan refreshTime, TimeSpan recentIsAfter);

    /// <summary>
    /// Custom fields are checked first, and the column number is turned into an index into
    /// VisibleCustomFields; club, category and relay category titles come from the event's type
    /// labels, or are empty when that type is null.
    /// </summary>
    protected override string ColumnTitle(int columnNo) {
      if (columns.CustomFields.ContainsColumnNo(columnNo)) return DataTableCacheGet.Event.CombinedEvent.VisibleCustomFields[columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)].CustomFieldName;
      if (columnNo==columns.Control.Number) return "Control";
      if (columnNo==columns.BibNumber.Number) return EntryEvent.BibNumberTypeLabel(DataTableCacheGet.Event, true);
      if (columnNo==columns.NonCompetitive.Number) return "n/c";
      if (columnNo==columns.TeamName.Number) return "Team Name";
      if (columnNo==columns.Name.Number) return "Name";
      if (columnNo==columns.Club.Number) {
        if (DataTableCacheGet.Event.CombinedEvent.ClubType!=null) return DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
        return string.Empty;
      } // if
      if (columnNo==columns.Country.Number) return "Country";
      if (columnNo==columns.Category.Number) {
        if (DataTableCacheGet.Event.CombinedEvent.CategoryType!=null) return DataTableCacheGet.Event.CombinedEvent.CategoryType.Label;
        return string.Empty;
      } // if
      if (columnNo==columns.RelayCategory.Number) {
        if (DataTableCacheGet.Event.RelayCategoryType!=null) return DataTableCacheGet.Event.RelayCategoryType.Label;
        return string.Empty;
      } // if
      if (columnNo==columns.RelayClass.Number) return "Class";
      if (columnNo==columns.Class.Number) return "Class";
      if (columnNo==columns.Course.Number) return "Course";
      if (columnNo==columns.Variant.Number) return "Variant";
      if (columnNo==columns.StartTime.Number) return "Start Time";
      if (columnNo==columns.StartWave.Number) return "Start Wave";
      if (columnNo==columns.TimeOfDay.Number) return "Time of Day";
      if (columnNo==columns.Result.Number) return "Result";
      if (columnNo==columns.Behind.Number) return "Behind";
      if (columnNo==columns.NextLeg.Number) return "Next Leg";
      if (columnNo==columns.CombinedResultPrevious.Number) return "Combined Previous";
      if (columnNo==columns.CombinedBehindPrevious.Number) return "Combined Behind";
      if (columnNo==columns.CombinedResult.Number) return "Combined Result";
      if (columnNo==columns.CombinedBehind.Number) return "Combined Behind";
      return string.Empty;
    } // ColumnTitle()

    /// <summary>
    /// Only the listed columns apply here, some depending on event settings; all others return
    /// false, so a subclass must override this to show them.
    /// </summary>
    protected override bool ColumnApplies(int columnNo) {
      if (columns.CustomFields.ContainsColumnNo(columnNo)) return true;
      if (columnNo==columns.Control.Number) return true;
      if (columnNo==columns.BibNumber.Number) return DataTableCacheGet.Event.BibNumberApplies(true);
      if (columnNo==columns.NonCompetitive.Number) return true;
      if (columnNo==columns.Name.Number) return true;
      if (columnNo==columns.Club.Number) return DataTableCacheGet.Event.CombinedEvent.ClubType!=null;
      if (columnNo==columns.Country.Number) return DataTableCacheGet.Event.CombinedEvent.UseCountry;
      if (columnNo==columns.Category.Number) return DataTableCacheGet.Event.CombinedEvent.CategoryType!=null;
      if (columnNo==columns.Course.Number) return true;
      if (columnNo==columns.StartTime.Number) return true;
      if (columnNo==columns.TimeOfDay.Number) return true;
      // everything else is viewType-dependent
      return false;
    } // ColumnApplies()

    /// <summary>
    /// The club width scales a base of 20 by the club type's factor and rounds up; for example, a
    /// factor of 1.3 gives ceil(26.0) = 26, and no club type gives 0.
    /// </summary>
    protected override int ColumnWidth(int columnNo) {
      if (columns.CustomFields.ContainsColumnNo(columnNo)) return 15;
      // A code-only control naming model needs only a narrow column of 6; any other model gets 15.
      if (columnNo==columns.Control.Number) return DataTableCacheGet.Event.ControlNamingModel.ControlNamingModelValue==ControlNamingModel.ControlNamingModelEnum.CodeOnly?6:15;
      if (columnNo==columns.BibNumber.Number) return 8;
      if (columnNo==columns.NonCompetitive.Number) return 4;
      if (columnNo==columns.TeamName.Number) return 25;
      if (columnNo==columns.Name.Number) return 20;
      if (columnNo==columns.Club.Number) {
        if (DataTableCacheGet.Event.CombinedEvent.ClubType!=null) return (int)Math.Ceiling(ClubTypeConfigHelper.ClubWidthAdjustmentFactor(DataTableCacheGet.Event.CombinedEvent.ClubType)*20);
        return 0;
      } // if
      if (columnNo==columns.Country.Number) return 4;
      if (columnNo==columns.Category.Number) return 8;
      if (columnNo==columns.RelayCategory.Number) return 15;
      if (columnNo==columns.RelayClass.Number) return 12;
      if (columnNo==columns.Class.Number) return 15;
      if (columnNo==columns.Course.Number) return 12;
      if (columnNo==columns.Variant.Number) return 6;
      if (columnNo==columns.StartTime.Number) return 11;
      if (columnNo==columns.StartWave.Number) return 12;
      if (columnNo==columns.TimeOfDay.Number) return 11;
      if (columnNo==columns.Result.Number) return 12;
      if (columnNo==columns.Behind.Number) return 8;
      if (columnNo==columns.NextLeg.Number) return 50;
      if (columnNo==columns.CombinedResultPrevious.Number) return 10;
      if (columnNo==columns.CombinedBehindPrevious.Number) return 8;
      if (columnNo==columns.CombinedResult.Number) return 10;
      if (columnNo==columns.CombinedBehind.Number) return 8;
      return 0;
    } // ColumnWidth()

    /// <summary>
    /// Only time and time-behind columns are right-aligned, so their digits line up.
    /// </summary>
    protected override bool ColumnRightAlign(int columnNo) {
      if (columnNo==columns.StartTime.Number) return true;
      if (columnNo==columns.TimeOfDay.Number) return true;
      if (columnNo==columns.Behind.Number) return true;
      if (columnNo==columns.CombinedBehindPrevious.Number) return true;
      if (columnNo==columns.CombinedBehind.Number) return true;
      return false;
    } // ColumnRightAlign()

    /// <summary>
    /// Virtual so that subclasses can add values for columns not handled here, such as Behind or
    /// NextLeg; any unhandled column yields an empty string.
    /// </summary>
    virtual protected string ColumnValue(CommentaryData data, int columnNo) {
      if (columns.CustomFields.ContainsColumnNo(columnNo)) return data.EntryEvent.Entry.GetManualValueAsString(data.EntryEvent.Event.CombinedEvent.VisibleCustomFields[columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)]);
      if (columnNo==columns.Control.Number) return data.Control.Legend;
      if (columnNo==columns.BibNumber.Number) return data.EntryEvent.BibNumberForDisplay(true).Number;
      // The nested if/else is one statement belonging to the column test: non-competitive rows
      // show "n/c", others are blank.
      if (columnNo==columns.NonCompetitive.Number) if (!data.NonCompetitive) return string.Empty; else return "n/c";
      if (columnNo==columns.Name.Number) return data.EntryEvent.Entry.NameForDisplay;
      if (columnNo==columns.Club.Number) return data.EntryEvent.Club;
      if (columnNo==columns.Country.Number) return data.EntryEvent.Country;
      if (columnNo==columns.Category.Number) return data.EntryEvent.Entry.Category;
      if (columnNo==columns.Class.Number) return data.EntryEvent.Class.Name;
      if (columnNo==columns.Course.Number) return data.EntryEvent.Class.Course.Name;
      // Variant and start wave are read from the result, so an entry with no result data shows a
      // blank cell rather than reading it.
      if (columnNo==columns.Variant.Number) if (data.EntryEvent.GotResultData) return data.EntryEvent.Result.VariantName; else return string.Empty;
      if (columnNo==columns.StartTime.Number) {
        TimeSpan? startTime=CommentaryData.GetStartTime(data.EntryEvent);
        if (startTime!=null) return data.EntryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, startTime, false);
        return string.Empty;
      } // if
      if (columnNo==columns.StartWave.Number) if (data.EntryEvent.GotResultData) return data.EntryEvent.Result.StartWaveName; else return string.Empty;
      if (columnNo==columns.TimeOfDay.Number) {
        // While the row is still ticking, no time of day is shown yet.
        if (data.Ticking) return string.Empty;
        return data.EntryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, data.TimeOfDay, false);
      } // if
      if (columnNo==columns.Result.Number) return data.ResultString;
      return string.Empty;
    } // ColumnValue()

    /// <summary>
    /// Only the result and combined result columns carry a position; null elsewhere makes
    /// RefreshGridData add no suffix or position colour.
    /// </summary>
    private Position ColumnPosition(CommentaryData data, int columnNo) {
      if (columnNo == columns.Result.Number) return data.Position;
      if (columnNo == columns.CombinedResultPrevious.Number) return data.CombinedPositionPrevious;
      if (columnNo == columns.CombinedResult.Number) return data.CombinedPosition;
      return null;
    } // ColumnPosition()

    /// <summary>
    /// Every Column and the RepeatingColumn register with the same shared list in constructor
    /// order, so reordering these lines reorders the column numbers; the custom field block sits
    /// between RelayCategory and RelayClass.
    /// </summary>
    protected class Columns : ColumnsBase {
      public Columns(int visibleCustomFields) : base(false) {
        Control=new Column(this.columns);
        BibNumber=new Column(this.columns);
        NonCompetitive=new Column(this.columns);
        TeamName=new Column(this.columns);
        Name=new Column(this.columns);
        Club=new Column(this.columns);
        Country=new Column(this.columns);
        Category=new Column(this.columns);
        RelayCategory=new Column(this.columns);
        // Custom Fields
        CustomFields=new RepeatingColumn(this.columns, visibleCustomFields);
        RelayClass=new Column(this.columns);
        Class=new Column(this.columns);
        Course=new Column(this.columns);
        Variant=new Column(this.columns);
        StartTime=new Column(this.columns);
        StartWave=new Column(this.columns);
        TimeOfDay=new Column(this.columns);
        Result=new Column(this.columns);
        Behind=new Column(this.columns);
        NextLeg=new Column(this.columns);
        CombinedResultPrevious=new Column(this.columns);
        CombinedBehindPrevious=new Column(this.columns);
        CombinedResult=new Column(this.columns);
        CombinedBehind=new Column(this.columns);
      } // Columns()
      public Column Control { get; private set; }
      public Column BibNumber { get; private set; }
      public Column NonCompetitive { get; private set;}
      public Column TeamName { get; private set; }
      public Column Name { get; private set; }
      public Column Club { get; private set; }
      public Column Country { get; private set; }
      public Column Category { get; private set; }
      public Column RelayCategory { get; private set; }
      public RepeatingColumn CustomFields { get; private set; }
      public Column RelayClass { get; private set; }
      public Column Class { get; private set; }
      public Column Course { get; private set; }
      public Column Variant { get; private set; }
      public Column StartTime { get; private set; }
      public Column StartWave { get; private set; }
      public Column TimeOfDay { get; private set; }
      public Column Result { get; private set; }
      public Column Behind { get; private set; }
      public Column NextLeg { get; private set; }
      public Column CombinedResultPrevious { get; private set; }
      public Column CombinedBehindPrevious { get; private set; }
      public Column CombinedResult { get; private set; }
      public Column CombinedBehind { get; private set; }
    } // Columns

  } // MonitorControlViewBase

  /// <summary>
  /// Adds course or class filtering for events that are not relays, and switches columns on only
  /// when the loaded courses and classes need them.
  /// </summary>
  public abstract class MonitorControlViewIndividualBase: MonitorControlViewBase {

    /// <summary>
    /// Never assigned in this class, so a subclass must set it before InitialiseSelectionControls
    /// calls GetCourses on it.
    /// </summary>
    protected CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;

    /// <summary>
    /// These three flags are recomputed on each InitialiseSelectionControls and are read by
    /// ColumnApplies.
    /// </summary>
    bool useClasses;
    bool gotVariants;
    bool gotMiniMassStartsWithWaveNames;

    public MonitorControlViewIndividualBase(RalteRel application, View parentView, bool testing) : base(application, parentView, testing) {
    } // MonitorControlViewIndividualBase()

    protected override void InitialiseSelectionControls() {
      base.InitialiseSelectionControls();

      // Called before AllClasses and AllCourses are read below, so the flags reflect the current
      // courses.
      courseClassSelectionHelper.GetCourses();

      // mass start things
      useClasses=Class.AreAnyTrueClasses(courseClassSelectionHelper.AllClasses);

      // Reset first, so that a true value left from an earlier set of courses cannot persist.
      gotVariants=false;
      gotMiniMassStartsWithWaveNames=false;
      foreach (Course course in courseClassSelectionHelper.AllCourses) {
        // One course with two or more variants is enough to show the Variant column for every row.
        if (course.Variants.Length>1) gotVariants=true;
        if (course.StartContainsMiniMassWithWaveNames()) gotMiniMassStartsWithWaveNames=true;
      } // foreach
    } // InitialiseSelectionControls()

    protected override bool CanShowView() {
      bool result=base.CanShowView();

      // Relay events are excluded whatever the base decides.
      if (DataTableCacheGet.Event.IsRelay) {
        result=false;
      } // if

      return result;
    } // CanShowView()

    abstract protected ICourseClass[] SelectedCourseClassesForSelectionLabel { get; }

    /// <summary>
    /// Nothing counts as selected when either no control is checked or no course or class is
    /// chosen.
    /// </summary>
    protected override bool NothingSelected {
      get {
        return base.NothingSelected||SelectedCourseClassesForSelectionLabel.Length==0;
      } // get
    } // NothingSelected

    protected override string[] SelectionLabels {
      get {
        List<string> result=new List<string>(base.SelectionLabels);
        ICourseClass[] selectedCourseClasses=SelectedCourseClassesForSelectionLabel;
        if (selectedCourseClasses.Length>0) {
          string label=string.Empty;
          // The kind of the first entry decides whether the whole list is labelled as courses or
          // as classes.
          if (selectedCourseClasses[0] is Course) {
            // As with controls, a label appears only for a partial selection; for example, 2 of 6
            // courses gives "Courses: A, B", and all 6 adds nothing.
            if (selectedCourseClasses.Length!=courseClassSelectionHelper.AllCourses.Length) {
              label="Course";
              if (selectedCourseClasses.Length>1) label+='s';
            } // if
          } else {
            if (selectedCourseClasses.Length!=courseClassSelectionHelper.AllClasses.Length) {
              label="Class";
              if (selectedCourseClasses.Length>1) label+="es";
            } // if
          } // else
          if (label!=string.Empty) result.Add(label+": "+CommonFunctions.GenericJoin(", ", selectedCourseClasses, delegate(ICourseClass courseClass) { return courseClass.Name; }));
        } // if
        return result.ToArray();
      } // get
    } // SelectionLabels

    /// <summary>
    /// Class, Variant and StartWave are switched on by the flags computed at initialisation; every
    /// other column defers to the base rules.
    /// </summary>
    protected override bool ColumnApplies(int columnNo) {
      if (columnNo==columns.Class.Number) return useClasses;
      if (columnNo==columns.Variant.Number) return gotVariants;
      if (columnNo==columns.StartWave.Number) return gotMiniMassStartsWithWaveNames;
      return base.ColumnApplies(columnNo);
    } // ColumnApplies()

  } // MonitorControlViewIndividualBase
} // GaldaVio.SiTiming
