/*
 * Builds a live monitor grid of runs on one selected stage for a chosen course or class that uses
 * stages. RefreshGridData splits each entry's stored splits into StageRun objects, one per attempt
 * at the stage. It puts the fastest competitive finished run at the top as a leader row, followed
 * by a blank row, and then lists runs whose start falls after the "recent" cut-off. Each row shows
 * the run's split times beside the entry's own best run and beside the leader, with class and
 * course positions. GetNumberColumns must run before the column callbacks and RefreshGridData,
 * because it builds the Columns layout they all index into.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using static GaldaVio.CourseClassSelectionHelper;

namespace GaldaVio.SiTiming
{

    /// <summary>
    /// Monitor view restricted to courses with stages, driven by a course/class selector, a stage
    /// drop-down and an optional course-and-class positions checkbox.
    /// </summary>
    public class MonitorStageView : MonitorViewBase, ICourseTypeRestrictedView
    {

	    /// <summary>
	    /// Background for even-numbered split groups, so each group of five split columns stands
	    /// apart from its neighbours.
	    /// </summary>
	    private static readonly Color BackColourAlternate = Color.FromArgb(0xDD, 0xDD, 0xDD);

	    /// <summary>
	    /// Shared with courseClassSelector; CreateSelectionControls replaces this instance, so the
	    /// two always refer to the same helper after controls are made.
	    /// </summary>
	    private CourseClassSelectionHelper courseClassSelectionHelper;

	    /// <summary>
	    /// Rebuilt by GetNumberColumns; null until that runs, and every column callback
	    /// dereferences it.
	    /// </summary>
	    private Columns columns;

	    private CourseClassSelectionControl courseClassSelector;

	    private GaldaVio.WinBase.CheckBox courseAndClassResults;

	    private DropDownList<string> stage;

	    public MonitorStageView(SiTiming application, View parentView, bool testing) : base(application, parentView, testing)
	    {
		    courseClassSelectionHelper = new CourseClassSelectionHelper();
	    }

	    protected override void CreateSelectionControls()
	    {
		    // A fresh helper is handed to the selector, and its AppliesDelegate limits the offered
		    // courses to those with stages.
		    courseClassSelectionHelper = new CourseClassSelectionHelper();
		    courseClassSelector = new CourseClassSelectionControl(this, courseClassSelectionHelper);
		    courseClassSelectionHelper.AppliesDelegate = CourseAllowed;
		    courseClassSelector.ChangeCourseClass = ChangeCourseClass;
		    courseClassSelector.Required = false;
		    courseAndClassResults = new GaldaVio.WinBase.CheckBox(this);
		    courseAndClassResults.Label = "Show positions for course and class?";
		    courseAndClassResults.ChangeDelegate = ChangeCourseAndClassResults;
		    stage = new DropDownList<string>(this);
		    stage.Label = ("Stage");
		    stage.ChangeDelegate = ChangeStage;
		    // Not required, because NothingSelected already treats an unselected stage as "nothing
		    // to show" rather than an error.
		    stage.Required = false;
	    }

	    protected override string ViewName
	    {
		    get
		    {
			    return "Monitor Stage";
		    }
	    }

	    /// <summary>
	    /// Filter used by the selection helper: only courses with UseStages set are offered.
	    /// </summary>
	    public bool CourseAllowed(Course course)
	    {
		    return course.UseStages;
	    }

	    /// <summary>
	    /// Widest stage across all applicable courses, counted in legs (controls minus one, the
	    /// first control being the start), fixes how many split groups the grid has. For example,
	    /// stages of 4 and 6 controls give 5 groups of 5 columns.
	    /// </summary>
	    protected override int GetNumberColumns()
	    {
		    Event eve = DataTableCacheGet<Event>();
            // Refreshes the helper's ApplicableCourses for the current event before they are
            // scanned.
            courseClassSelectionHelper.GetCourses(eve);
		    int maxTimesPerStage = 0;
		    foreach (var course in courseClassSelectionHelper.ApplicableCourses)
		    {
			    foreach (var stageID in course.StageNames)
			    {
				    maxTimesPerStage = Math.Max(maxTimesPerStage, course.OnlyVariant.ControlsForStage(stageID).Length - 1);
			    }
		    }
		    columns = new Columns(maxTimesPerStage);
		    return columns.NumberColumns;
	    }

	    protected override void InitialiseSelectionControls()
	    {
		    courseClassSelector.Configure();
		    ConfigureCourseAndClassResults();
		    RefillStages();
	    }

	    protected override void ConfigureSelectors()
	    {
		    base.ConfigureSelectors();
		    courseClassSelector.Visible = !Application.IsFullScreen;
		    // A single stage is picked automatically (see RefillStages), so the drop-down is
		    // hidden then as well as in full screen.
		    stage.Visible = !Application.IsFullScreen && stage.Data.Length != 1;
	    }

	    /// <summary>
	    /// Either a missing course/class or a missing stage leaves the grid empty.
	    /// </summary>
	    protected override bool NothingSelected
	    {
		    get
		    {
			    return courseClassSelector.CourseClass == null || !stage.ValueSelected;
		    }
	    }

	    /// <summary>
	    /// Labels shown for the current selection; each is omitted when it adds nothing.
	    /// </summary>
	    protected override string[] SelectionLabels
	    {
		    get
		    {
			    var list = new List<string>();
			    if (courseClassSelector.UserSelectedCourseClass)
			    {
				    list.Add(courseClassSelector.CourseClass.Name);
			    }
			    // With exactly one stage the stage name is implied and not listed.
			    if (stage.Data.Length != 1)
			    {
				    list.Add(stage.Value);
			    }
			    return list.ToArray();
		    }
	    }

	    private void ConfigureCourseAndClassResults()
	    {
		    courseAndClassResults.Visible = CourseAndClassResultsApply();
	    }

	    /// <summary>
	    /// The course-and-class option only makes sense when the selected item's course is shared
	    /// by two or more classes; with one class the course and class positions would be
	    /// identical.
	    /// </summary>
	    private bool CourseAndClassResultsApply()
	    {
		    if (courseClassSelector.CourseClass == null)
		    {
			    return false;
		    }
		    var classesForCourse = new List<Class>();
		    foreach (var thisClass in courseClassSelectionHelper.AllClasses)
		    {
			    if (thisClass.Course == courseClassSelector.CourseClass.CourseDetails)
			    {
				    classesForCourse.Add(thisClass);
			    }
		    }
		    return classesForCourse.Count > 1;
	    }

	    /// <summary>
	    /// Reloads the stage list from the selected course; with nothing selected the list is
	    /// emptied.
	    /// </summary>
	    private void RefillStages()
	    {
		    string[] stageNames = new string[0];
		    if (courseClassSelector.CourseClass != null)
		    {
			    stageNames = courseClassSelector.CourseClass.CourseDetails.StageNames;
		    }
		    // With a single stage the drop-down picks it on clear instead of offering a blank, so
		    // the view shows data without user action.
		    stage.BlankMode = (stageNames.Length == 1) ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption;
		    stage.SetDataDirect(stageNames);
	    }

	    /// <summary>
	    /// True only when the selection is a whole course rather than a class.
	    /// </summary>
	    private bool CourseSelected()
	    {
		    return courseClassSelector.CourseClass != null && courseClassSelector.CourseClass is Course;
	    }

	    private bool DoCourseAndClassResults()
	    {
		    return CourseAndClassResultsApply() && courseAndClassResults.Value;
	    }

	    /// <summary>
	    /// With a class selected, class positions always show; with a course selected, they show
	    /// only when course-and-class results are switched on.
	    /// </summary>
	    private bool DoClassPosition()
	    {
		    if (!CourseSelected())
		    {
			    return true;
		    }
		    return DoCourseAndClassResults();
	    }

	    /// <summary>
	    /// Mirror of DoClassPosition: a selected course always shows course positions; a class
	    /// shows them only with course-and-class results.
	    /// </summary>
	    private bool DoCoursePosition()
	    {
		    if (CourseSelected())
		    {
			    return true;
		    }
		    return DoCourseAndClassResults();
	    }

	    /// <summary>
	    /// Builds the grid rows: a leader row plus a blank separator (when a leader exists), then
	    /// the recent runs. Returns an empty array when nothing is selected.
	    /// </summary>
	    protected override GridNoData.GridNoDataRow[] RefreshGridData(TimeSpan refreshTime, TimeSpan recentIsAfter, TimeSpan highlightIsAfter)
	    {
		    var rows = new List<GridNoData.GridNoDataRow>();
		    if (courseClassSelector.CourseClass != null && stage.ValueSelected)
		    {
			    // Controls of the selected stage in order; index 0 is the stage start and the last
			    // is its finish. An empty stage would make the indexing below fail.
			    CourseControl[] controlsForStage = courseClassSelector.CourseClass.CourseDetails.OnlyVariant.ControlsForStage(stage.Value);
			    EntryEvent[] entries = courseClassSelector.CourseClass.GetEntries(storedResultCache);
			    var stageRuns = new List<StageRun>();
			    foreach (var entry in entries)
			    {
				    // Entries without result data contribute no runs.
				    if (entry.GotResultData)
				    {
					    var splits = new List<StoredSplit>();
					    foreach (var split in entry.Result.Splits)
					    {
                            StoredSplit thisSplit = split;
						    // Splits with no course control number are ignored and do not break
						    // the current run.
						    if (thisSplit.CourseControlNumber != null)
						    {
							    // A punch belonging to no stage or another stage ends any partial
							    // run being collected, discarding it.
							    if (string.IsNullOrEmpty(thisSplit.StageName) || thisSplit.StageName != stage.Value)
							    {
								    splits.Clear();
							    }
							    else
							    {
								    // Punching the stage's first control starts a new attempt and
								    // drops any earlier partial one.
								    if (thisSplit.CourseControlNumber == controlsForStage[0].Number)
								    {
									    splits.Clear();
								    }
								    splits.Add(thisSplit);
								    // A split carrying a stage time closes the run: it is emitted
								    // and collection restarts.
								    if (thisSplit.StageTime != null)
								    {
									    stageRuns.Add(new StageRun(refreshTime, controlsForStage, entry, splits.ToArray()));
									    splits.Clear();
								    }
								    // Reaching the stage's last control without a stage time also
								    // ends collection; those splits are dropped rather than
								    // emitted.
								    if (thisSplit.CourseControlNumber == controlsForStage[controlsForStage.Length - 1].Number)
								    {
									    splits.Clear();
								    }
							    }
						    }
					    }
					    // Leftover splits form an unfinished run still in progress, which StageRun
					    // can show as ticking.
					    if (splits.Count > 0)
					    {
						    stageRuns.Add(new StageRun(refreshTime, controlsForStage, entry, splits.ToArray()));
					    }
				    }
			    }
			    var stageRunsArray = stageRuns.ToArray();
			    if (stageRunsArray.Length != 0)
			    {
				    // Sorted by completed run time, so the first qualifying run in the loop below
				    // is the fastest.
				    Array.Sort(stageRunsArray, StageRun.Compare);
				    StageRun bestStageRun = null;
				    // Leader: the first run that is competitive in class, not manually
				    // disqualified and fully finished (no ticking leg).
				    for (int i = 0; i < stageRunsArray.Length; i++)
				    {
					    var stageRun = stageRunsArray[i];
					    if (stageRun.EntryEvent.GetCompetitive(CompetitiveFlags.InClass) && !stageRun.EntryEvent.DisqManual && stageRun.FullRunTimeNoTick != null)
					    {
						    bestStageRun = stageRun;
						    break;
					    }
				    }
				    // Runs count as recent only when their start time of day is after
				    // recentIsAfter; runs with no start are never listed here.
				    var recentStageRuns = new List<StageRun>();
				    foreach (var stageRun in stageRunsArray)
				    {
					    if (stageRun.StartTime != null && stageRun.StartTime > recentIsAfter)
					    {
						    recentStageRuns.Add(stageRun);
					    }
				    }
				    var stageRunsRecentArray = recentStageRuns.ToArray();
				    // Comparison is negated, so the recent rows come in the reverse of
				    // CompareTimes' order on start times.
				    Array.Sort(stageRunsRecentArray, (x, y) => -CommonFunctions.CompareTimes(x.StartTime, y.StartTime, true));
				    // Positions keyed first by course or class, then by entry; the selected item's
				    // own positions are always present.
				    var positions = new Dictionary<ICourseClass, Dictionary<EntryEvent, Position>>();
				    positions.Add(courseClassSelector.CourseClass, GetStageResults(courseClassSelector.CourseClass, entries));
				    if (DoCourseAndClassResults())
				    {
					    // Course selected: positions are also worked out for each class that
					    // appears among its entries.
					    if (CourseSelected())
					    {
						    var classes = new Dictionary<Class, List<EntryEvent>>();
						    foreach (var entry in entries)
						    {
							    if (!classes.ContainsKey(entry.Class))
							    {
								    classes.Add(entry.Class, new List<EntryEvent>());
							    }
							    classes[entry.Class].Add(entry);
						    }
						    foreach (var thisClass in classes.Keys)
						    {
							    positions.Add(thisClass, GetStageResults(thisClass, classes[thisClass].ToArray()));
						    }
					    }
					    else
					    {
						    // Class selected: course positions need entries from every class on
						    // that course; the selected class reuses the entries already fetched.
						    var allEntries = new List<EntryEvent>();
						    foreach (var thisClass in courseClassSelectionHelper.AllClasses)
						    {
							    if (thisClass.Course == courseClassSelector.CourseClass.CourseDetails)
							    {
								    if (thisClass.ID == courseClassSelector.CourseClass.ID)
								    {
									    allEntries.AddRange(entries);
								    }
								    else
								    {
									    allEntries.AddRange(thisClass.GetEntries(storedResultCache));
								    }
							    }
						    }
						    positions.Add(courseClassSelector.CourseClass.CourseDetails, GetStageResults(courseClassSelector.CourseClass.CourseDetails, allEntries.ToArray()));
					    }
				    }
				    // p = -1 stands for the leader row, drawn before the recent rows; without a
				    // leader the loop starts at 0. The leader's run can appear again among the
				    // recent rows.
				    for (int p = (bestStageRun != null) ? -1 : 0; p < stageRunsRecentArray.Length; p++)
				    {
					    StageRun stageRun = (p == -1) ? bestStageRun : stageRunsRecentArray[p];
					    // All runs by the same entry, used to find the entry's own best finished
					    // run for the Best/Behind columns.
					    StageRun[] allStageRunsForEntry = Array.FindAll(stageRunsArray, findStageRun => findStageRun.EntryEvent == stageRun.EntryEvent);
					    Array.Sort(allStageRunsForEntry, StageRun.Compare);
					    StageRun bestStageRunForEntry = null;
					    // The array always holds at least the current run. After sorting, its
					    // first element is the best only if it finished; otherwise there is no
					    // personal best to compare with.
					    if (allStageRunsForEntry[0].FullRunTimeNoTick != null)
					    {
						    bestStageRunForEntry = allStageRunsForEntry[0];
					    }
					    // The leader row gets no background; other rows are highlighted when their
					    // latest punch is after highlightIsAfter.
					    Color? colourBackground = (p == -1) ? null : BackColour(stageRun.MostRecentTimeOfDay > highlightIsAfter);
					    GridCell[] cells = new GridCell[columns.NumberColumns];
						cells[columns.Start.Number] = new GridCell(stageRun.EntryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Minutes, stageRun.StartTime, false), null, colourBackground);
						cells[columns.BibNumber.Number] = new GridCell(stageRun.EntryEvent.BibNumberForDisplay(true).Number, null, colourBackground);
						cells[columns.Name.Number] = new GridCell(stageRun.EntryEvent.Entry.NameForDisplay, null, colourBackground);
						cells[columns.Club.Number] = new GridCell(stageRun.EntryEvent.Entry.Club, null, colourBackground);
						cells[columns.Country.Number] = new GridCell(stageRun.EntryEvent.Entry.Country, null, colourBackground);
						cells[columns.Category.Number] = new GridCell(stageRun.EntryEvent.Entry.Category, null, colourBackground);
						cells[columns.Class.Number] = new GridCell(stageRun.EntryEvent.Class.Name, null, colourBackground);
					    // Stays true, striking out positions, unless this run's final leg time
					    // equals the entry's best run's, i.e. this run is the entry's best.
					    bool discard = true;
					    for (int s = 0; s < columns.SplitTimes.NumberRepeats; s++)
					    {
						    // Split groups past this stage's leg count are filled with empty
						    // cells, since the column count follows the widest stage of any
						    // course.
						    if (s >= controlsForStage.Length - 1)
						    {
							    for (int c = 0; c < columns.SplitTimes.NumberInPattern; c++)
							    {
								    cells[columns.SplitTimes.GetColumn(s, c).Number] = GridCell.Empty;
							    }
						    }
						    else
						    {
							    // Even split groups use the grey alternate background, odd ones
							    // the row background.
							    Color? colourBackgroundRow = (s % 2 == 0) ? (Color?)BackColourAlternate : colourBackground;
							    TimeSpan? timeTaken = stageRun.TimeTakenAt(s);
							    bool ticking = stageRun.Ticking(s);
							    // The ticking leg is counted up to refresh time; it is floored to
							    // whole seconds and drawn in blue so a running clock does not show
							    // fractions.
							    if (ticking && timeTaken != null)
							    {
								    timeTaken = TimeSpan.FromSeconds(Math.Floor(timeTaken.Value.TotalSeconds));
							    }
							    cells[columns.SplitTimes.GetColumn(s, 0).Number] = new GridCell((timeTaken == null) ? string.Empty : stageRun.EntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Minutes, timeTaken), ticking ? Color.Blue : Color.Black, colourBackgroundRow, FontStyle.Bold, null);
							    // Columns 1 and 2 of each group: the entry's best run at this
							    // split and this run's difference from it.
							    if (bestStageRunForEntry == null)
							    {
								    cells[columns.SplitTimes.GetColumn(s, 1).Number] = new GridCell(string.Empty, null, colourBackgroundRow);
								    cells[columns.SplitTimes.GetColumn(s, 2).Number] = new GridCell(string.Empty, null, colourBackgroundRow);
							    }
							    else
							    {
								    TimeSpan? overallBestTimeTaken = bestStageRunForEntry.TimeTakenAt(s);
								    cells[columns.SplitTimes.GetColumn(s, 1).Number] = new GridCell((overallBestTimeTaken == null) ? string.Empty : stageRun.EntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Minutes, overallBestTimeTaken), null, colourBackgroundRow);
								    TimeBehind timeBehind = null;
								    // No difference is shown for a ticking leg, because its time
								    // is not a real punch.
								    if (overallBestTimeTaken != null && timeTaken != null && !ticking)
								    {
									    TimeSpan same = timeTaken.Value - overallBestTimeTaken.Value;
									    timeBehind = new TimeBehind(same, false);
									    // s == legs - 1 is the final leg, which decides whether
									    // this run matches the entry's best.
									    if (s == controlsForStage.Length - 2)
									    {
										    discard = same != TimeSpan.Zero;
									    }
								    }
								    cells[columns.SplitTimes.GetColumn(s, 2).Number] = CreateTimeBehindGridCell(timeBehind, colourBackgroundRow);
							    }
							    // Columns 3 and 4 compare against the leader run in the same way.
							    if (bestStageRun == null)
							    {
								    cells[columns.SplitTimes.GetColumn(s, 3).Number] = new GridCell(string.Empty, null, colourBackgroundRow);
								    cells[columns.SplitTimes.GetColumn(s, 4).Number] = new GridCell(string.Empty, null, colourBackgroundRow);
							    }
							    else
							    {
								    TimeSpan? overallBestTimeTaken = bestStageRun.TimeTakenAt(s);
								    cells[columns.SplitTimes.GetColumn(s, 3).Number] = new GridCell((overallBestTimeTaken == null) ? string.Empty : stageRun.EntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Minutes, overallBestTimeTaken), null, colourBackgroundRow);
								    TimeBehind timeBehind = null;
								    if (overallBestTimeTaken != null && timeTaken != null && !ticking)
								    {
									    timeBehind = new TimeBehind(timeTaken.Value - overallBestTimeTaken.Value, false);
								    }
								    cells[columns.SplitTimes.GetColumn(s, 4).Number] = CreateTimeBehindGridCell(timeBehind, colourBackgroundRow);
							    }
						    }
					    }
					    // A class position is shown only for finished runs whose entry appears in
					    // that class's stage results.
					    if (DoClassPosition() && stageRun.FullRunTimeNoTick != null && positions.ContainsKey(stageRun.EntryEvent.Class) && positions[stageRun.EntryEvent.Class].ContainsKey(stageRun.EntryEvent))
					    {
						    cells[columns.PositionClass.Number] = CreatePositionGridCell(stageRun, positions[stageRun.EntryEvent.Class][stageRun.EntryEvent], discard, colourBackground);
					    }
					    else
					    {
						    cells[columns.PositionClass.Number] = new GridCell(string.Empty, null, colourBackground);
					    }
					    // Course positions are looked up under the entry's class's course,
					    // matching the key added for course-and-class results.
					    if (DoCoursePosition() && stageRun.FullRunTimeNoTick != null && positions.ContainsKey(stageRun.EntryEvent.Class.Course) && positions[stageRun.EntryEvent.Class.Course].ContainsKey(stageRun.EntryEvent))
					    {
						    cells[columns.PositionCourse.Number] = CreatePositionGridCell(stageRun, positions[stageRun.EntryEvent.Class.Course][stageRun.EntryEvent], discard, colourBackground);
					    }
					    else
					    {
						    cells[columns.PositionCourse.Number] = new GridCell(string.Empty, null, colourBackground);
					    }
					    rows.Add(new GridNoData.GridNoDataRow(cells));
					    // A blank row separates the leader row from the recent rows.
					    if (p == -1)
					    {
						    rows.Add(new GridNoData.GridNoDataRow(new string[columns.NumberColumns]));
					    }
				    }
			    }
		    }
		    return rows.ToArray();
	    }

        /// <summary>
        /// Maps each entry to its position on the selected stage within the given course or class,
        /// using the single-stage key for that stage.
        /// </summary>
        private Dictionary<EntryEvent, Position> GetStageResults(ICourseClass courseClass, EntryEvent[] entries)
	    {
		    var stageResults = new Dictionary<EntryEvent, Position>();
		    // The results call returns entries in result order with Position set; each is stored
		    // by entry for lookup during row building.
		    EntryEvent[] courseStageResults = EntryEvent.GetResultsForIndividualStage(entries, false, null, null, StageTimeKey.GetSingleStageKey(courseClass, stage.Value, true));
		    foreach (var thisStageResult in courseStageResults)
		    {
			    stageResults.Add(thisStageResult, thisStageResult.Position);
		    }
		    return stageResults;
	    }

        /// <summary>
        /// Colours a time-behind cell: zero is black, slower (positive) is red, faster (negative)
        /// is dark green; with no time the text colour stays default.
        /// </summary>
        private GridCell CreateTimeBehindGridCell(TimeBehind timeBehind, Color? backColourTime)
	    {
		    Color? colourTime = null;
		    if (timeBehind != null)
		    {
			    TimeSpan? t = timeBehind.Time(TimeBehindSettings.WithSecs);
			    if (t != null)
			    {
				    if (t == TimeSpan.Zero)
				    {
					    colourTime = Color.Black;
				    }
				    else if (t > TimeSpan.Zero)
				    {
					    colourTime = Color.Red;
				    }
				    else
				    {
					    colourTime = Color.DarkGreen;
				    }
			    }
		    }
		    return new GridCell(DataTableCacheGet<Event>().CombinedEvent.FormatTimeBehind(timeBehind, TimeBehindSettings.WithSecs), colourTime, backColourTime);
	    }

	    /// <summary>
	    /// Formats a position cell. Positions from runs that are not the entry's best are grey and
	    /// struck out; otherwise a placed result may get a podium-style background from
	    /// PositionBackColour, falling back to the row colour.
	    /// </summary>
	    private GridCell CreatePositionGridCell(StageRun stageRun, Position stageResult, bool discard, Color? backColour)
	    {
		    Color? colourText;
		    Color? colourBackground;
            FontStyle? fontStyle;
		    if (discard)
		    {
			    colourText = Color.Gray;
			    colourBackground = backColour;
			    fontStyle = FontStyle.Strikeout;
		    }
		    else
		    {
			    colourText = null;
			    fontStyle = null;
			    if (!stageResult.GotResult)
			    {
				    colourBackground = backColour;
			    }
			    else
			    {
				    colourBackground = PositionBackColour(stageResult.PositionOrdinal);
				    if (colourBackground == null)
				    {
					    colourBackground = backColour;
				    }
			    }
		    }
		    return new GridCell(stageResult.ToString(), colourText, colourBackground, fontStyle);
	    }

	    /// <summary>
	    /// A new course or class changes the available stages and whether course-and-class results
	    /// apply, so both are rebuilt before the selectors are laid out again.
	    /// </summary>
	    private void ChangeCourseClass(ICourseClass courseClass)
	    {
		    RefillStages();
		    ConfigureCourseAndClassResults();
		    ConfigureSelectors();
	    }

	    private void ChangeCourseAndClassResults()
	    {
		    ConfigureSelectors();
	    }

	    private void ChangeSelection()
	    {
		    ConfigureSelectors();
	    }

	    private void ChangeStage()
	    {
		    ConfigureSelectors();
	    }

	    /// <summary>
	    /// Within each split group, pattern 0 is this run's time numbered by leg, 1–2 the entry's
	    /// best and gap, 3–4 the leader's time and gap.
	    /// </summary>
	    protected override string ColumnTitle(int columnNo)
	    {
		    if (columns.SplitTimes.ContainsColumnNo(columnNo))
		    {
			    var remainderPointers = columns.SplitTimes.GetPointersFromColumnNumber(columnNo);
			    switch (remainderPointers.PatternPtr)
			    {
			    case 0:
				    return "Time " + (remainderPointers.RepeatPtr + 1);
			    case 1:
				    return "Best";
			    case 2:
				    return "Behind";
			    case 3:
				    return "Leader";
			    case 4:
				    return "Behind";
			    }
			    return string.Empty;
		    }
		    else if (columnNo == columns.Start.Number)
		    {
			    return "Start";
		    }
		    else if (columnNo == columns.BibNumber.Number)
		    {
			    return EntryEvent.BibNumberTypeLabel(DataTableCacheGet<Event>(), true);
		    }
		    else if (columnNo == columns.Name.Number)
		    {
			    return "Name";
		    }
		    else if (columnNo == columns.Club.Number)
		    {
			    return DataTableCacheGet<Event>().CombinedEvent.ClubType == null ? string.Empty : DataTableCacheGet<Event>().CombinedEvent.ClubType.Label;
		    }
		    else if (columnNo == columns.Country.Number)
		    {
			    return "Country";
		    }
		    else if (columnNo == columns.Category.Number)
		    {
			    return DataTableCacheGet<Event>().CombinedEvent.CategoryType == null ? string.Empty : DataTableCacheGet<Event>().CombinedEvent.CategoryType.Label;
		    }
		    else if (columnNo == columns.Class.Number)
		    {
			    return "Class";
		    }
		    else if (columnNo == columns.PositionClass.Number)
		    {
			    return DoCourseAndClassResults() ? "Class Position" : "Position";
		    }
		    else if (columnNo == columns.PositionCourse.Number)
		    {
			    return DoCourseAndClassResults() ? "Course Position" : "Position";
		    }
		    return string.Empty;
	    }

	    protected override int ColumnWidth(int columnNo)
	    {
		    // All split columns share one width of 8.
		    if (columns.SplitTimes.ContainsColumnNo(columnNo))
		    {
			    return 8;
		    }
		    else if (columnNo == columns.Start.Number)
		    {
			    return 11;
		    }
		    else if (columnNo == columns.BibNumber.Number)
		    {
			    return 8;
		    }
		    else if (columnNo == columns.Name.Number)
		    {
			    return 20;
		    }
		    else if (columnNo == columns.Club.Number)
		    {
			    // Club width scales a base of 20 by the club type's adjustment factor, rounded up;
			    // for example, a factor of 1.1 gives 22. With no club type the width is 0.
			    return DataTableCacheGet<Event>().CombinedEvent.ClubType == null ? 0 : (int)Math.Ceiling(ClubTypeConfigHelper.ClubWidthAdjustmentFactor(DataTableCacheGet<Event>().CombinedEvent.ClubType) * 20);
		    }
		    else if (columnNo == columns.Country.Number)
		    {
			    return 4;
		    }
		    else if (columnNo == columns.Category.Number)
		    {
			    return 8;
		    }
		    else if (columnNo == columns.Class.Number)
		    {
			    return 15;
		    }
		    else if (columnNo == columns.PositionClass.Number || columnNo == columns.PositionCourse.Number)
		    {
			    return 6;
		    }
		    return 0;
	    }

	    /// <summary>
	    /// Decides which columns are visible for the current selection and event settings.
	    /// </summary>
	    protected override bool ColumnApplies(int columnNo)
	    {
		    if (columns.SplitTimes.ContainsColumnNo(columnNo))
		    {
			    if (courseClassSelector.CourseClass == null || !stage.ValueSelected)
			    {
				    return false;
			    }
			    CourseControl[] controlsForStage = courseClassSelector.CourseClass.CourseDetails.OnlyVariant.ControlsForStage(stage.Value);
			    var remainderPointers = columns.SplitTimes.GetPointersFromColumnNumber(columnNo);
			    // Split groups beyond the selected stage's legs are hidden.
			    if (remainderPointers.RepeatPtr >= controlsForStage.Length - 1)
			    {
				    return false;
			    }
			    // The entry's-best columns only matter when the stage allows more than one run,
			    // judged by the stage's last control.
			    switch (remainderPointers.PatternPtr)
			    {
			    case 1:
			    case 2:
				    return controlsForStage[controlsForStage.Length - 1].StageMaximumRuns > 1;
			    default:
				    return true;
			    }
		    }
		    else if (columnNo == columns.Start.Number)
		    {
			    return true;
		    }
		    else if (columnNo == columns.BibNumber.Number)
		    {
			    return DataTableCacheGet<Event>().BibNumberApplies(true);
		    }
		    else if (columnNo == columns.Name.Number)
		    {
			    return true;
		    }
		    else if (columnNo == columns.Club.Number)
		    {
			    return DataTableCacheGet<Event>().CombinedEvent.ClubType != null;
		    }
		    else if (columnNo == columns.Country.Number)
		    {
			    return DataTableCacheGet<Event>().CombinedEvent.UseCountry;
		    }
		    else if (columnNo == columns.Category.Number)
		    {
			    return DataTableCacheGet<Event>().CombinedEvent.CategoryType != null;
		    }
		    else if (columnNo == columns.Class.Number)
		    {
			    // The class column is only useful when a whole course is selected, since a class
			    // selection makes it constant.
			    return CourseSelected();
		    }
		    else if (columnNo == columns.PositionClass.Number)
		    {
			    return DoClassPosition();
		    }
		    else if (columnNo == columns.PositionCourse.Number)
		    {
			    return DoCoursePosition();
		    }
		    return false;
	    }

	    protected override bool ColumnRightAlign(int columnNo)
	    {
		    if (columns.SplitTimes.ContainsColumnNo(columnNo))
		    {
			    return true;
		    }
		    return false;
	    }


	    /// <summary>
	    /// One attempt by one entry at the stage, holding the elapsed time from the stage start to
	    /// each later control.
	    /// </summary>
	    private class StageRun
	    {

            EntryEvent entryEvent;

		    TimeSpan? startTime;

		    /// <summary>
		    /// Index of the single leg currently counted up to refresh time, or null when nothing
		    /// is ticking.
		    /// </summary>
		    int? tickingPtr;

		    /// <summary>
		    /// One slot per leg, i.e. per control after the first; null where the time is unknown.
		    /// </summary>
		    TimeSpan?[] timeTakenAts;

		    TimeBehind[] timeBehindsLeader;

		    TimeBehind[] timeBehindsThisEntry;

		    /// <summary>
		    /// Orders runs by finished time; runs with a ticking leg compare with a null time.
		    /// </summary>
		    public static int Compare(StageRun x, StageRun y)
		    {
			    return CommonFunctions.CompareTimes(x.FullRunTimeNoTick, y.FullRunTimeNoTick, false);
		    }

		    /// <summary>
		    /// Latest punch time of day seen in this run's splits, used for row highlighting; stays
		    /// zero when no split has a time.
		    /// </summary>
		    TimeSpan mostRecentTimeOfDay = TimeSpan.Zero;
		    /// <summary>
		    /// For each stage control, takes the first split matching its number. The first control
		    /// gives the start time; each later control gives elapsed time from the start, with at
		    /// most one missing leg filled by refreshTime.
		    /// </summary>
		    public StageRun(TimeSpan refreshTime, CourseControl[] controlsForStage, EntryEvent entryEvent, StoredSplit[] splits)
		    {
			    this.entryEvent = entryEvent;
			    // Length is legs, so a stage must have at least one control.
			    timeTakenAts = new TimeSpan?[controlsForStage.Length - 1];
			    timeBehindsLeader = new TimeBehind[timeTakenAts.Length];
			    timeBehindsThisEntry = new TimeBehind[timeTakenAts.Length];
			    for (int c = 0; c < controlsForStage.Length; c++)
			    {
				    TimeSpan? timeOfDay = null;
				    foreach (var split in splits)
				    {
                        StoredSplit thisSplit = split;
					    if (thisSplit.CourseControlNumber != null && thisSplit.CourseControlNumber == controlsForStage[c].Number)
					    {
						    timeOfDay = thisSplit.TimeOfDay;
						    if (timeOfDay != null && timeOfDay.Value > mostRecentTimeOfDay)
						    {
							    mostRecentTimeOfDay = timeOfDay.Value;
						    }
						    break;
					    }
				    }
				    // Control 0 is the stage start; without a start time every leg stays null.
				    if (c == 0)
				    {
					    startTime = timeOfDay;
				    }
				    else
				    {
					    TimeSpan? timeTaken = null;
					    // Example: controls S,1,2,F; S at 10:00, 1 at 10:05, refresh 10:08. Leg 1
					    // is 5:00. Control 2 is missing and leg 1 is known, so leg 2 ticks at
					    // 8:00. F is missing, and the leg before it ticks, so F stays null.
					    if (startTime != null)
					    {
						    if (timeOfDay != null)
						    {
							    // A later real punch shows the ticking leg was a skipped control
							    // rather than the current leg, so its provisional time is removed.
							    if (tickingPtr != null)
							    {
								    timeTakenAts[tickingPtr.Value] = null;
								    tickingPtr = null;
							    }
						    }
						    else if (!(c > 1 && timeTakenAts[c - 2] == null || tickingPtr != null && tickingPtr == c - 2))
						    {
							    // Tick only the first missing leg straight after a known time;
							    // this is reached only when the previous leg is known or c is 1.
							    timeOfDay = refreshTime;
							    tickingPtr = c - 1;
						    }
						    if (timeOfDay != null)
						    {
							    timeTaken = timeOfDay.Value - startTime.Value;
						    }
					    }
					    timeTakenAts[c - 1] = timeTaken;
				    }
			    }
		    }

		    public EntryEvent EntryEvent
		    {
			    get
			    {
				    return entryEvent;
			    }
		    }

		    public TimeSpan? StartTime
		    {
			    get
			    {
				    return startTime;
			    }
		    }

		    /// <summary>
		    /// timePtr is a leg index from 0 up to legs minus 1.
		    /// </summary>
		    public TimeSpan? TimeTakenAt(int timePtr)
		    {
			    return timeTakenAts[timePtr];
		    }

		    /// <summary>
		    /// True only for the leg being counted up to refresh time.
		    /// </summary>
		    public bool Ticking(int timePtr)
		    {
			    return tickingPtr != null && tickingPtr.Value == timePtr;
		    }

		    public TimeSpan MostRecentTimeOfDay
		    {
			    get
			    {
				    return mostRecentTimeOfDay;
			    }
		    }

		    /// <summary>
		    /// Time at the final control, or null while any leg is ticking or the finish is
		    /// unknown.
		    /// </summary>
		    public TimeSpan? FullRunTimeNoTick
		    {
			    get
			    {
				    if (tickingPtr != null)
				    {
					    return null;
				    }
				    return timeTakenAts[timeTakenAts.Length - 1];
			    }
		    }
	    }

	    /// <summary>
	    /// Grid layout; columns are numbered in the order they are created in the constructor.
	    /// </summary>
	    private class Columns : ColumnsBase
	    {

		    /// <summary>
		    /// Order sets the column numbers: seven detail columns, then the split groups, then the
		    /// two position columns.
		    /// </summary>
		    public Columns(int maxTimesPerStage) : base(false)
		    {
			    Start = new Column(this.columns);
			    BibNumber = new Column(this.columns);
			    Name = new Column(this.columns);
			    Club = new Column(this.columns);
			    Country = new Column(this.columns);
			    Category = new Column(this.columns);
			    Class = new Column(this.columns);
			    // Five columns per leg (time, best, behind, leader, behind), repeated for the
			    // widest stage.
			    SplitTimes = new RepeatingColumnPattern(this.columns, maxTimesPerStage, 5);
			    PositionClass = new Column(this.columns);
			    PositionCourse = new Column(this.columns);
		    }

		    public Column Start
		    {
			    get;
                private set;
		    }

		    public Column BibNumber
		    {
			    get;
                private set;
		    }

		    public Column Name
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

		    public Column Category
		    {
			    get;
                private set;
		    }

		    public Column Class
		    {
			    get;
                private set;
		    }

		    public RepeatingColumnPattern SplitTimes
		    {
			    get;
                private set;
		    }

		    public Column PositionClass
		    {
			    get;
                private set;
		    }

		    public Column PositionCourse
		    {
			    get;
                private set;
		    }
	    }
    }
}
