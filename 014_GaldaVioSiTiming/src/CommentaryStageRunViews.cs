/*
 * Builds two live views of stage runs for a course or class that uses stages: a monitor grid and a
 * recent-runs scoreboard with a leader panel. Each view owns a StageRunCommon helper that holds
 * the course/class selector, the combined-results check box, the stage drop-down and the current
 * Columns layout. On refresh the view asks the helper for a CommentaryStageRunReturn (an optional
 * leader plus recent runs), then asks it cell by cell for text, colours, font style and whether
 * the cell ticks. Columns must be rebuilt from the applicable courses' maximum times per stage
 * before rows are built, because every cell lookup indexes into that layout.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
    public static partial class CommentaryStageRunViews
    {
        /// <summary>
        /// Light grey shading applied to every other repeat of the stage-time column group, so
        /// adjacent times can be told apart.
        /// </summary>
        private static readonly Color BackColourAlternate = Color.FromArgb(221, 221, 221);

        //--------------------------------------------------
        // MonitorStageView
        //--------------------------------------------------

        public class MonitorStageView : MonitorViewBase, ICourseTypeRestrictedView
        {
            /// <summary>
            /// Created in CreateSelectionControls; every later override reads it, so that method
            /// has to run before columns or data are requested.
            /// </summary>
            private StageRunCommon<MonitorStageView> common;

            public MonitorStageView(SiTiming application, View parentView, bool testing)
                : base(application, parentView, testing)
            {
            }

            protected override void CreateSelectionControls()
            {
                // Passes ConfigureSelectors so the helper can refresh selector visibility whenever
                // the course/class, stage or combined-results choice changes.
                common = new StageRunCommon<MonitorStageView>(this, ConfigureSelectors);
            }

            protected override string ViewName
            {
                get { return "Monitor Stage"; }
            }

            public bool CourseAllowed(Course course)
            {
                // Only courses with stages can be chosen, which keeps StageNames meaningful in
                // RefillStages.
                return course.UseStages;
            }

            protected override int GetNumberColumns()
            {
                // Courses are reloaded first so that ApplicableCourses reflects the current event
                // before the column count is derived from it.
                common.CourseClassSelectionHelper.GetCourses();
                // The layout is rebuilt each time, sized by the largest number of times per stage
                // among applicable courses; for example a maximum of 3 gives three repeats of the
                // five-column stage-time group.
                common.Columns = new Columns(CommentaryStageRun.GetMaxNumberOfTimesPerStage(common.CourseClassSelectionHelper.ApplicableCourses));
                return common.Columns.NumberColumns;
            }

            protected override void InitialiseSelectionControls()
            {
                common.CourseClassSelector.Configure();
                // Called before RefillStages here, but both only depend on the course/class now
                // selected, so either order gives the same visibility.
                common.ConfigureCourseAndClassResults();
                common.RefillStages();
            }

            protected override void ConfigureSelectors()
            {
                base.ConfigureSelectors();
                // In full screen all selection controls are hidden so only the grid shows.
                common.CourseClassSelector.Visible = !Application.IsFullScreen;
                // A single-stage course needs no stage choice, because RefillStages makes the list
                // pick its only entry automatically.
                common.Stage.Visible = !Application.IsFullScreen && (common.Stage.Data.Length != 1);
            }

            protected override bool NothingSelected
            {
                // Mirrors the early-out in StageRunCommon.GetData, which returns no runs in
                // exactly this case.
                get { return (common.CourseClassSelector.CourseClass == null) || !common.Stage.ValueSelected; }
            }

            protected override string[] SelectionLabels
            {
                get
                {
                    List<string> selectionLabels = new List<string>();
                    // The course/class name is only shown when the user picked it, not when the
                    // selector chose it by itself.
                    if (common.CourseClassSelector.UserSelectedCourseClass)
                    {
                        selectionLabels.Add(common.CourseClassSelector.CourseClass.Name);
                    }
                    // Matches the stage visibility rule: with one stage there is nothing to tell
                    // the reader.
                    if (common.Stage.Data.Length != 1)
                    {
                        selectionLabels.Add(common.Stage.Value);
                    }
                    return selectionLabels.ToArray();
                }
            }

            protected override GridNoData.GridNoDataRow[] RefreshGridData(TimeSpan refreshTime, TimeSpan recentIsAfter, TimeSpan highlightIsAfter)
            {
                // The inherited storedResultCache is handed through so results computed on earlier
                // refreshes can be reused.
                CommentaryStageRunReturn data = common.GetData(refreshTime, recentIsAfter, storedResultCache);

                List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
                if (data.Leader != null)
                {
                    // The leader comes first and is followed by a row of empty cells as a
                    // separator; both are omitted when there is no leader, leaving only recent
                    // runs.
                    rows.Add(CreateRow(refreshTime, highlightIsAfter, data.Leader, true));
                    rows.Add(new GridNoData.GridNoDataRow(new string[common.Columns.NumberColumns]));
                }
                foreach (CommentaryStageRun stageRun in data.Recent)
                {
                    rows.Add(CreateRow(refreshTime, highlightIsAfter, stageRun, false));
                }
                return rows.ToArray();
            }

            /// <summary>
            /// Builds one grid row by asking the helper for each column's value and styling; the
            /// leader row keeps only the helper's own back colours.
            /// </summary>
            private GridNoData.GridNoDataRow CreateRow(TimeSpan refreshTime, TimeSpan highlightIsAfter, CommentaryStageRun stageRun, bool isLeaderRow)
            {
                GridCell[] cells = new GridCell[common.Columns.NumberColumns];
                for (int i = 0; i < common.Columns.NumberColumns; i++)
                {
                    string cellValue = common.CellValue(refreshTime, stageRun, i);
                    // A ticking cell shows the running time computed at refreshTime instead of its
                    // stored value.
                    if (common.ShouldTick(stageRun, i))
                    {
                        cellValue = common.TickingTime(refreshTime, stageRun);
                    }
                    Color? backColour = common.CellBackColour(stageRun, i);
                    // Cells the helper leaves uncoloured get the base view's recency colour,
                    // chosen by whether the run's latest time of day falls after highlightIsAfter;
                    // the leader row is skipped so it does not look recent.
                    if (!backColour.HasValue && !isLeaderRow)
                    {
                        backColour = BackColour(stageRun.MostRecentTimeOfDay > highlightIsAfter);
                    }
                    cells[i] = new GridCell(
                        cellValue,
                        common.CellForeColour(stageRun, i),
                        backColour,
                        common.CellFontStyle(stageRun, i),
                        null);
                }
                return new GridNoData.GridNoDataRow(cells);
            }

            private void ChangeSelection()
            {
                ConfigureSelectors();
            }

            /// <summary>
            /// Column metadata is delegated so both views share one definition keyed by the current
            /// Columns layout.
            /// </summary>
            protected override string ColumnTitle(int columnNo)
            {
                return common.ColumnTitle(columnNo);
            }

            protected override int ColumnWidth(int columnNo)
            {
                return common.ColumnWidth(columnNo);
            }

            protected override bool ColumnApplies(int columnNo)
            {
                return common.ColumnApplies(columnNo);
            }

            protected override bool ColumnRightAlign(int columnNo)
            {
                return common.ColumnRightAlign(columnNo);
            }

            DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
            {
                get { return DataTableCacheGet; }
            }
        }

        //--------------------------------------------------
        // RecentStageRunsScoreboardView
        //--------------------------------------------------

        public class RecentStageRunsScoreboardView : SiTimingRecentScoreboard, ICourseTypeRestrictedView
        {
            private StageRunCommon<RecentStageRunsScoreboardView> common;

            /// <summary>
            /// Scoreboard-owned cache of stored results, cleared each time the view is opened so
            /// values from a previous opening are not reused.
            /// </summary>
            private Dictionary<Guid, StoredResultCacheItem> storedResultCache = new Dictionary<Guid, StoredResultCacheItem>();

            /// <summary>
            /// A one-time-per-stage layout gives the starting column count; OpenViewShowData
            /// redimensions once the real courses are known.
            /// </summary>
            public RecentStageRunsScoreboardView(SiTiming application, View parentView, bool testing)
                : base(application, parentView, new Columns(1).NumberColumns, testing)
            {
            }

            protected override Label[] CreateSelectionControls(ScoreboardControl scoreboardControl)
            {
                Label[] labels = base.CreateSelectionControls(scoreboardControl);
                // Created after the base controls; the highlight settings below reference
                // HighlightResultRows, ShowLeaderRow and GetLogo to build the leader panel.
                common = new StageRunCommon<RecentStageRunsScoreboardView>(this, ConfigureSelectors);
                scoreboardControl.ResultHighlightSettings = new ScoreboardResultHighlightSettings(
                    "Leader",
                    HighlightResultRows,
                    ShowLeaderRow,
                    GetLogo);
                return labels;
            }

            public override string GetName()
            {
                string name = "Recent Stage Runs";
                if (testing)
                {
                    name += " (Test)";
                }
                return name;
            }

            public bool CourseAllowed(Course course)
            {
                return course.UseStages;
            }

            protected override void OpenViewShowData()
            {
                // Order matters: the cache is cleared, courses loaded, selectors configured and
                // stages refilled before the layout is computed, and Redimension must precede the
                // base call that starts showing data.
                storedResultCache.Clear();
                common.CourseClassSelectionHelper.GetCourses();
                common.CourseClassSelector.Configure();
                common.ConfigureCourseAndClassResults();
                common.RefillStages();
                // Same sizing rule as the monitor view: the group of stage-time columns repeats
                // once per time in the busiest stage.
                common.Columns = new Columns(CommentaryStageRun.GetMaxNumberOfTimesPerStage(common.CourseClassSelectionHelper.ApplicableCourses));
                Redimension(common.Columns.NumberColumns);
                base.OpenViewShowData();
            }

            protected override string ScoreboardTitle
            {
                get { return string.Empty; }
            }

            protected override ScoreboardParameters GetParameters
            {
                get
                {
                    ScoreboardParameters parameters = base.GetParameters;
                    // The default logo is only switched on when the event has no scoreboard logo
                    // of its own.
                    parameters.DefaultShowLogo = (GetLogo() == null);
                    return parameters;
                }
            }

            private void ConfigureSelectors()
            {
                // Hides the stage choice when the course has exactly one stage, then re-applies
                // column enabling because the selection can change which columns apply.
                common.Stage.Visible = !(common.Stage.Data.Length == 1);
                AdjustDisabledColumns();
            }

            /// <summary>
            /// Labels and sizes of the four leader-panel rows; ShowLeaderRow and the highlightRows
            /// array in GetResults use the same index order.
            /// </summary>
            private static readonly KeyValuePair<string, int>[] HighlightResultRows = new KeyValuePair<string, int>[]
            {
                new KeyValuePair<string, int>("Leader", 16),
                new KeyValuePair<string, int>("No/Name", 16),
                new KeyValuePair<string, int>("Club/Country", 16),
                new KeyValuePair<string, int>("Course/Class", 12)
            };

            /// <summary>
            /// Decides per leader-panel row whether it is shown: the label and name always,
            /// club/country only when the event uses a club type or countries, and the class row
            /// only when class names are shown.
            /// </summary>
            private bool ShowLeaderRow(int rowNumber)
            {
                switch (rowNumber)
                {
                    case 0:
                        return true;
                    case 1:
                        return true;
                    case 2:
                        return (DataTableCacheGet.Event.CombinedEvent.ClubType != null) || (DataTableCacheGet.Event.CombinedEvent.UseCountry);
                    case 3:
                        return common.CourseClassSelector.ShowClassName;
                }
                // Any row number outside the four defined rows is hidden.
                return false;
            }

            private Image GetLogo()
            {
                return EventLogo.GetLogoImage(DataTableCacheGet.Event, EventLogo.LogoType.Scoreboard, null);
            }

            protected override RecentScoreboardResultsTransfer GetResults(TimeSpan refreshTime, TimeSpan recentIsAfter)
            {
                // Uses the scoreboard's own cache rather than an inherited one.
                CommentaryStageRunReturn data = common.GetData(refreshTime, recentIsAfter, storedResultCache);

                List<ScoreboardResult[]> results = new List<ScoreboardResult[]>();
                foreach (CommentaryStageRun stageRun in data.Recent)
                {
                    ScoreboardResult[] row = new ScoreboardResult[common.Columns.NumberColumns];
                    for (int i = 0; i < common.Columns.NumberColumns; i++)
                    {
                        ScoreboardResult.TickingTimeDelegate tickingTimeDelegate = null;
                        // Only stage-time cells that ShouldTick accepts get a delegate; all other
                        // cells stay static between refreshes.
                        if (common.ShouldTick(stageRun, i))
                        {
                            // The delegate captures this row's stageRun and reads the event's
                            // current time on each call, so the scoreboard can advance the running
                            // time between data refreshes rather than freezing at refreshTime.
                            tickingTimeDelegate = () => { return common.TickingTime(DataTableCacheGet.Event.TimeNowTimeOfDay(testing), stageRun); };
                        }
                        row[i] = new ScoreboardResult(
                            common.CellValue(refreshTime, stageRun, i),
                            common.CellFontStyle(stageRun, i),
                            common.CellForeColour(stageRun, i),
                            common.CellBackColour(stageRun, i),
                            tickingTimeDelegate);
                    }
                    results.Add(row);
                }

                string[] highlightRows = new string[HighlightResultRows.Length];
                // With no leader every panel row is an empty string, keeping the array length
                // equal to HighlightResultRows.
                if (data.Leader == null)
                {
                    for (int i = 0; i < highlightRows.Length; i++)
                    {
                        highlightRows[i] = string.Empty;
                    }
                }
                else
                {
                    highlightRows[0] = "Leader";
                    // Rows 1 to 3 follow the HighlightResultRows order: name row, club/country
                    // row, then the leader's class name.
                    highlightRows[1] = SiTimingScoreboard.ResultHighlightEntryNameRow(data.Leader.EntryEvent, true);
                    highlightRows[2] = SiTimingScoreboard.ResultHighlightClubCountryRow(data.Leader.EntryEvent, true, true);
                    highlightRows[3] = data.Leader.EntryEvent.Class.Name;
                }

                return new RecentScoreboardResultsTransfer(results.ToArray(), highlightRows);
            }

            /// <summary>
            /// Returns the indices of columns that ColumnApplies accepts, in ascending order; for
            /// example if only 0, 2 and 7 apply the result is [0, 2, 7].
            /// </summary>
            protected override int[] EnabledColumns()
            {
                List<int> cols = new List<int>();
                for (int i = 0; i < common.Columns.NumberColumns; i++)
                {
                    if (common.ColumnApplies(i))
                    {
                        cols.Add(i);
                    }
                }
                return cols.ToArray();
            }

            protected override string GetColumnNameForColumnSelector(int columnNo)
            {
                return common.ColumnTitle(columnNo);
            }

            protected override int GetDefaultWidth(int columnNo)
            {
                return common.ColumnWidth(columnNo);
            }

            protected override bool GetRightAlign(int columnNo)
            {
                return common.ColumnRightAlign(columnNo);
            }

            DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
            {
                get { return DataTableCacheGet; }
            }
        }

        //--------------------------------------------------
        // Columns and shared STUFF
        //--------------------------------------------------

        private class Columns : ColumnsBase
        {
            /// <summary>
            /// Each column is registered on the shared columns collection in the order listed, with
            /// the repeating stage-time group placed before the two position columns.
            /// </summary>
            public Columns(int maxTimesPerStage)
                : base(false)
            {
                Start = new Column(columns);
                BibNumber = new Column(columns);
                Name = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                Category = new Column(columns);
                Class = new Column(columns);
                // Five columns per repeat, one repeat per time: pattern slot 0 holds the time
                // itself, slot 2 the time behind the best and slot 4 the time behind the leader,
                // as used by the styling methods below.
                StageTimes = new RepeatingColumnPattern(columns, maxTimesPerStage, 5);
                PositionClass = new Column(columns);
                PositionCourse = new Column(columns);
            }

            public Column Start { get; private set; }

            public Column BibNumber { get; private set; }

            public Column Name { get; private set; }

            public Column Club { get; private set; }

            public Column Country { get; private set; }

            public Column Category { get; private set; }

            public Column Class { get; private set; }

            public RepeatingColumnPattern StageTimes { get; private set; }

            public Column PositionClass { get; private set; }

            public Column PositionCourse { get; private set; }
        }

        //--------------------------------------------------
        private partial class StageRunCommon<T> where T : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
        {
            /// <summary>
            /// The owning view, constrained to be a stage-capable view that exposes its data cache.
            /// </summary>
            private T view;
            /// <summary>
            /// Callback into the owning view, run after any selector change so its visibility rules
            /// are re-applied.
            /// </summary>
            private ConfigureSelectorsDelegate configureSelectors;

            public CourseClassSelectionHelper<DataTableCacheGetEvent> CourseClassSelectionHelper
            {
                get;
                private set;
            }

            /// <summary>
            /// Publicly settable because each view rebuilds it when courses change; cell methods
            /// assume it matches the current data.
            /// </summary>
            public Columns Columns
            {
                get;
                set;
            }

            public CourseClassSelectionControl CourseClassSelector
            {
                get;
                private set;
            }

            public CheckBox CourseAndClassResults
            {
                get;
                private set;
            }

            public DropDownList<string> Stage
            {
                get;
                private set;
            }

            private void ChangeCourseClass(ICourseClass courseClass)
            {
                // Stages are refilled before configureSelectors runs, because the view's
                // visibility rule reads Stage.Data.Length.
                RefillStages();
                ConfigureCourseAndClassResults();
                configureSelectors();
            }

            private void ChangeCourseAndClassResults()
            {
                configureSelectors();
            }

            private void ChangeStage()
            {
                configureSelectors();
            }

            public void ConfigureCourseAndClassResults()
            {
                CourseAndClassResults.Visible = CourseAndClassResultsApply();
            }

            /// <summary>
            /// The combined course-and-class option only makes sense when more than one class runs
            /// the selected course; for example two classes on the same course returns true, a
            /// class alone on its course returns false.
            /// </summary>
            private bool CourseAndClassResultsApply()
            {
                // No selection means no option.
                if (CourseClassSelector.CourseClass == null)
                {
                    return false;
                }
                List<Class> classesWithSameCourse = new List<Class>();
                foreach (Class c in CourseClassSelectionHelper.AllClasses)
                {
                    if (c.Course == CourseClassSelector.CourseClass.CourseDetails)
                    {
                        classesWithSameCourse.Add(c);
                    }
                }
                return (classesWithSameCourse.Count > 1);
            }

            public void RefillStages()
            {
                // Starts empty, so with no course/class selected the stage list is cleared.
                string[] stageNames = new string[0];
                if (CourseClassSelector.CourseClass != null)
                {
                    stageNames = CourseClassSelector.CourseClass.CourseDetails.StageNames;
                }
                // A single stage is picked automatically on clear; otherwise a blank entry is
                // added so the user must choose one.
                Stage.BlankMode = (stageNames.Length == 1 ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption);
                Stage.SetDataDirect(stageNames);
            }

            //--------------------------------------------------
            public CommentaryStageRunReturn GetData(TimeSpan refreshTime, TimeSpan recentIsAfter, Dictionary<Guid, StoredResultCacheItem> storedResultCache)
            {
                // Without a course/class and a selected stage there is nothing to query, so no
                // leader and an empty run list are returned.
                if ((CourseClassSelector.CourseClass == null) || !Stage.ValueSelected)
                {
                    return new CommentaryStageRunReturn(null, new CommentaryStageRun[0]);
                }

                // Combined course-and-class results are only requested when the option applies and
                // its check box is ticked.
                return CommentaryStageRun.GetData(refreshTime, recentIsAfter, storedResultCache, CourseClassSelector.CourseClass, Stage.Value, DoCourseAndClassResults());
            }

            //----------
            private bool CourseSelected()
            {
                // True only for a course, not a class, since CourseClass can hold either.
                return ((CourseClassSelector.CourseClass != null) && (CourseClassSelector.CourseClass is Course));
            }

            private bool DoCourseAndClassResults()
            {
                return CourseAndClassResultsApply() && CourseAndClassResults.Value;
            }

            /// <summary>
            /// When a class is selected its class position always shows; when a course is selected
            /// class positions need the combined option.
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
            /// The reverse of DoClassPosition: a course selection always shows course position, a
            /// class selection only with the combined option.
            /// </summary>
            private bool DoCoursePosition()
            {
                if (CourseSelected())
                {
                    return true;
                }
                return DoCourseAndClassResults();
            }

            //--------------------------------------------------
            public bool ColumnRightAlign(int columnNo)
            {
                // Only the stage-time group is right-aligned; every other column is left-aligned.
                if (Columns.StageTimes.ContainsColumnNo(columnNo))
                {
                    return true;
                }

                return false;
            }

            public Color? CellForeColour(CommentaryStageRun stageRun, int columnNo)
            {
                Color? cellForeColour = null;

                if (Columns.StageTimes.ContainsColumnNo(columnNo))
                {
                    RepeatingColumnPattern.Pointers patternPointers = Columns.StageTimes.GetPointersFromColumnNumber(columnNo);
                    // Repeats beyond the run's own number of times get no colour, because those
                    // cells hold no time for this run.
                    if (patternPointers.RepeatPtr < stageRun.NumberOfTimes)
                    {
                        switch (patternPointers.PatternPtr)
                        {
                            case 0:
                                // A running time is blue, a completed one black.
                                cellForeColour = (stageRun.Ticking(patternPointers.RepeatPtr) ? Color.Blue : Color.Black);
                                break;
                            case 2:
                                cellForeColour = TimeBehindForeColour(stageRun.TimeBehindBest(patternPointers.RepeatPtr));
                                break;
                            case 4:
                                cellForeColour = TimeBehindForeColour(stageRun.TimeBehindLeader(patternPointers.RepeatPtr));
                                break;
                        }
                    }
                }
                else if ((columnNo == Columns.PositionClass.Number) || (columnNo == Columns.PositionCourse.Number))
                {
                    // Positions of a discarded run are greyed; CellFontStyle also strikes them
                    // out.
                    if (stageRun.Discard)
                    {
                        cellForeColour = Color.Gray;
                    }
                }

                return cellForeColour;
            }

            /// <summary>
            /// Colours a time-behind value by sign: zero black, behind (positive) red, ahead
            /// (negative) dark green; null input or a null time leaves the colour unset.
            /// </summary>
            private Color? TimeBehindForeColour(TimeBehind timeBehind)
            {
                Color? returnColour = null;
                if (timeBehind != null)
                {
                    TimeSpan? time = timeBehind.Time(TimeBehindSettings.CommentarySpLeg);
                    if (time.HasValue)
                    {
                        if (time.Value == TimeSpan.Zero)
                        {
                            returnColour = Color.Black;
                        }
                        else if (time.Value > TimeSpan.Zero)
                        {
                            returnColour = Color.Red;
                        }
                        else
                        {
                            returnColour = Color.DarkGreen;
                        }
                    }
                }
                return returnColour;
            }

            public Color? CellBackColour(CommentaryStageRun stageRun, int columnNo)
            {
                Color? cellBackColour = null;

                if (Columns.StageTimes.ContainsColumnNo(columnNo))
                {
                    RepeatingColumnPattern.Pointers patternPointers = Columns.StageTimes.GetPointersFromColumnNumber(columnNo);
                    // Even repeats are shaded, e.g. repeats 0 and 2 grey and repeat 1 unshaded,
                    // but only where the run has that many times.
                    if ((patternPointers.RepeatPtr < stageRun.NumberOfTimes) && (patternPointers.RepeatPtr % 2) == 0)
                    {
                        cellBackColour = BackColourAlternate;
                    }
                }
                else if (columnNo == Columns.PositionClass.Number)
                {
                    // Position colour only appears when class positions are shown for this
                    // selection and a result exists; PositionBackColour may still return none for
                    // some ordinals.
                    if (DoClassPosition() && (stageRun.ClassPosition != null) && (stageRun.ClassPosition.GotResult))
                    {
                        Color? colour = MonitorViewBase.PositionBackColour(stageRun.ClassPosition.PositionOrdinal);
                        if (colour.HasValue)
                        {
                            cellBackColour = MonitorViewBase.PositionBackColour(stageRun.ClassPosition.PositionOrdinal);
                        }
                    }
                }
                else if ((columnNo == Columns.PositionCourse.Number) && DoCoursePosition() && (stageRun.CoursePosition != null) && (stageRun.CoursePosition.GotResult))
                {
                    Color? colour = MonitorViewBase.PositionBackColour(stageRun.CoursePosition.PositionOrdinal);
                    if (colour.HasValue)
                    {
                        cellBackColour = MonitorViewBase.PositionBackColour(stageRun.CoursePosition.PositionOrdinal).Value;
                    }
                }

                return cellBackColour;
            }

            public FontStyle? CellFontStyle(CommentaryStageRun stageRun, int columnNo)
            {
                FontStyle? fontStyle = null;

                if (Columns.StageTimes.ContainsColumnNo(columnNo))
                {
                    RepeatingColumnPattern.Pointers patternPointers = Columns.StageTimes.GetPointersFromColumnNumber(columnNo);
                    // The time slot of every repeat is bold, even where the run has no time for
                    // that repeat.
                    switch (patternPointers.PatternPtr)
                    {
                        case 0:
                            fontStyle = FontStyle.Bold;
                            break;
                    }
                }
                else if ((columnNo == Columns.PositionClass.Number) || (columnNo == Columns.PositionCourse.Number))
                {
                    if (stageRun.Discard)
                    {
                        fontStyle = FontStyle.Strikeout;
                    }
                }
                return fontStyle;
            }

            /// <summary>
            /// A cell ticks only in a time slot whose repeat the run reports as ticking and only if
            /// the run has a start time to count from.
            /// </summary>
            public bool ShouldTick(CommentaryStageRun stageRun, int columnNo)
            {
                if (!Columns.StageTimes.ContainsColumnNo(columnNo))
                {
                    return false;
                }
                RepeatingColumnPattern.Pointers patternPointers = Columns.StageTimes.GetPointersFromColumnNumber(columnNo);
                if ((patternPointers.PatternPtr == 0) && stageRun.Ticking(patternPointers.RepeatPtr))
                {
                    return stageRun.StartTime.HasValue;
                }
                return false;
            }

            /// <summary>
            /// Signature of the callback supplied by each view.
            /// </summary>
            public delegate void ConfigureSelectorsDelegate();
        }
    }
}
