/*
 * Builds an event scoreboard with one results set for each course or class group chosen in each
 * panel, plus extra column groups for control splits, stage times, activities, time-limit finishes
 * and complex-scoring export columns. OpenViewShowData scans every course first and sizes each
 * repeating column group to the largest course. It must run before any title, width, enabled
 * column or result is requested, because all of these read the columns field it builds.
 * RefreshResults then fetches results for each course or class and fills one row per entry,
 * finding each cell's column through the repeating patterns. When the same results set recurs in a
 * later panel, its finished rows are reused. Changes to the selection controls call
 * AdjustDisabledColumns, so the enabled columns follow the chosen courses and the checkbox states.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using ComplexScoringConfig = GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTiming
{
    public class EventScoreboardView : SiTimingScoreboard
    {
        /// <summary>
        /// Adds five repeating groups to the basic layout, created in this order: controls, stage
        /// times, activities, time limits and complex-scoring columns. AddFinalColumns is called
        /// only after them. Each repeat count comes from a maximum or union over all courses, so
        /// column numbers stay fixed when the panel selection changes.
        /// </summary>
        private class ColumnsExtended : EventScoreboardControl.ColumnsBasic
        {
            public ColumnsExtended(Event eventObj, Course[] allCourses, int maxControls, int maxStageTimeKeys,
                int maxActivities, int maxTimeLimitControls, int numComplexScoringColumns)
                : base(eventObj, allCourses, false)
            {
                // Controls, stage times and activities each use two columns per repeat: pattern 0
                // holds the value and pattern 1 the position, as RefreshResults writes them. For
                // example, a maximum of 3 controls gives 6 control columns.
                Controls = new RepeatingColumnPattern(columns, maxControls, 2);
                StageTimes = new RepeatingColumnPattern(columns, maxStageTimeKeys, 2);
                Activity = new RepeatingColumnPattern(columns, maxActivities, 2);
                // The pattern width is the number of TimeLimitColumns members, so each time-limit
                // control gets three columns. Adding an enum member would widen every repeat.
                TimeLimits = new RepeatingColumnPattern(columns, maxTimeLimitControls,
                    Enum.GetValues(typeof (TimeLimitColumns)).Length);
                // There is one column per merged scoreboard column, not per course, and its index
                // equals the index in complexScoringColumnsScoreboard.
                ComplexScoringColumns = new RepeatingColumn(columns, numComplexScoringColumns);
                AddFinalColumns();
            }

            public RepeatingColumnPattern Controls { get; private set; }
            public RepeatingColumnPattern StageTimes { get; private set; }
            public RepeatingColumnPattern Activity { get; private set; }
            public RepeatingColumnPattern TimeLimits { get; private set; }
            public RepeatingColumn ComplexScoringColumns { get; private set; }
        }

        /// <summary>
        /// Each member's position is its PatternPtr within a time-limit repeat: Time 0, Points 1,
        /// Position 2. RefreshResults writes GetColumn(n, 0), (n, 1) and (n, 2) in that same order,
        /// so reordering the members would mislabel the cells.
        /// </summary>
        private enum TimeLimitColumns
        {
            Time,
            Points,
            Position
        }

        /// <summary>
        /// Represents one scoreboard column shared by every course whose complex-scoring export
        /// group has the same title. For each course it keeps that course's scoreboard-filtered
        /// export columns, so per-entry data can be matched back. A course may be added only once,
        /// because Dictionary.Add throws on a duplicate key. OpenViewShowData keeps to this by
        /// making a new instance when every same-titled one already holds the course.
        /// </summary>
        private class ComplexScoringColumnScoreboard
        {
            private string title;
            /// <summary>
            /// Stays null until FindColumn first finds a match. It is taken from the matched data,
            /// not from the configuration.
            /// </summary>
            private Alignment? alignment = null;

            private readonly Dictionary<Course, ComplexScoringConfig.ExportColumnForPublishingExportColumn[]>
                courseToColumns =
                    new Dictionary<Course,
                        ComplexScoringConfig.ExportColumnForPublishingExportColumn[]>();

            public ComplexScoringColumnScoreboard(string title)
            {
                this.title = title;
            }

            public string Title
            {
                get { return title; }
            }

            public void AddCourse(Course course, ComplexScoringConfig.ExportColumnForPublishingExportColumn[] columns)
            {
                courseToColumns.Add(course, columns);
            }

            public bool IncludesCourse(Course course)
            {
                return courseToColumns.ContainsKey(course);
            }

            /// <summary>
            /// Returns the first published column whose title equals this column's title and whose
            /// columns match this course's configured ones, or null. The indexer throws
            /// KeyNotFoundException for a course never added, so callers test IncludesCourse first,
            /// as RefreshResults does.
            /// </summary>
            public ExportColumnForPublishing FindColumn(Course course, ExportColumnForPublishing[] complexScoringColumnsData)
            {
                foreach (ExportColumnForPublishing complexScoringColumnData in complexScoringColumnsData)
                {
                    if (complexScoringColumnData.Title == Title &&
                        ExportColumnForPublishing.ColumnsMatch(complexScoringColumnData, courseToColumns[course]))
                    {
                        // Only the first match sets the alignment. Later matches with a different
                        // alignment leave it unchanged.
                        if (alignment == null)
                            alignment = complexScoringColumnData.Alignment;

                        return complexScoringColumnData;
                    }
                }

                return null;
            }

            public bool RightAlign
            {
                // False until some result has been matched, so a complex column is shown
                // left-aligned before any results are filled.
                get { return alignment != null && (Alignment) alignment == Alignment.Right; }
            }
        }


        /// <summary>
        /// Replaced on every OpenViewShowData. GetTitle, the width and alignment lookups,
        /// EnabledColumnsPerCourse and RefreshResults all find column numbers through it.
        /// </summary>
        private ColumnsExtended columns;
        private EventScoreboardControl eventScoreboardControl;
        private CourseClassResultsMultiSelectControl courseClasses;
        private CheckBox includeControlTimes;
        private DropDownList<ControlMaster> filterControl;
        private CheckBox sortByParticipant;

        private CheckBox includeComplexScoringColumns;
        /// <summary>
        /// Runs parallel to columns.ComplexScoringColumns: entry i here describes column i there.
        /// </summary>
        private ComplexScoringColumnScoreboard[] complexScoringColumnsScoreboard;
        /// <summary>
        /// This class only clears this cache in OpenViewShowData and passes it to each
        /// EntryEvent.GetResults call.
        /// </summary>
        private readonly Dictionary<Guid, StoredResultCacheItem> storedResultCache = new Dictionary<Guid, StoredResultCacheItem>();

        public EventScoreboardView(SiTiming application, View parentView) : base(application, parentView, 1)
        {
            // The helper exists from construction, but its controls are created later, in
            // CreateSelectionControls.
            eventScoreboardControl = new EventScoreboardControl(this);
        }

        /// <summary>
        /// Creates the selection controls and hooks each change delegate to a handler that
        /// recomputes enabled columns. The panel spacer labels of the multi-select control are
        /// returned to the base layout.
        /// </summary>
        protected override Label[] CreateSelectionControls(ScoreboardControl scoreboardControl)
        {
            eventScoreboardControl.CreateControls(ChangeResultsAt);
            courseClasses = new CourseClassResultsMultiSelectControl(this, eventScoreboardControl.CourseClassSelectionHelper);
            courseClasses.ChangeCourseBased = ChangeCourseBased;
            courseClasses.ChangeCourseClasses = ChangeCourseClasses;
            includeControlTimes = new CheckBox(this);
            includeControlTimes.Text = "Include Control Times?";
            includeControlTimes.ChangeDelegate = ChangeIncludeControlTimes;
            filterControl = new DropDownList<ControlMaster>(this);
            filterControl.BlankMode = DropDownListBlankMode.AddBlankOption;
            filterControl.Required = false;
            filterControl.Label = "Only Show who Reached";
            // This box gets no text here. OpenViewShowData sets it once it knows whether bib
            // numbers apply.
            sortByParticipant = new CheckBox(this);
            includeComplexScoringColumns = new CheckBox(this);
            includeComplexScoringColumns.Text = "Include Complex Scoring Columns?";
            includeComplexScoringColumns.ChangeDelegate = ChangeIncludeComplexScoringColumns;
            return courseClasses.PanelSpacerLabels;
        }

        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();

            // Relay events never show this view, whatever the base check returns.
            if (DataTableCacheGet.Event.IsRelay)
                canShowView = false;

            return canShowView;
        }

        /// <summary>
        /// Gathers per-course maxima and the merged complex-scoring columns from every course, not
        /// only the selected ones, and builds the column layout from them. For example, courses
        /// with 5 and 8 split-reporting controls give maxControls 8, which means 16 control
        /// columns. The controls are then configured against the new layout, and the base runs
        /// last.
        /// </summary>
        protected override void OpenViewShowData()
        {
            Event eventObj = DataTableCacheGet.Event;

            // Cleared here so that results cached for earlier data are not passed to the next
            // fetch.
            storedResultCache.Clear();
            // This runs before AllCourses is enumerated below.
            eventScoreboardControl.CourseClassSelectionHelper.GetCourses();
            int maxControls = 0;
            int maxStageTimeKeys = 0;
            int maxTimeLimitControls = 0;
            var activities = new List<string>();
            var complexScoringColumns = new List<ComplexScoringColumnScoreboard>();

            foreach (Course course in eventScoreboardControl.CourseClassSelectionHelper.AllCourses)
            {
                // Sizing passes null for the interim settings, while display-time lookups pass the
                // current interim choice. These maxima only cap how many columns can be filled.
                maxControls = Math.Max(maxControls, course.SplitsReportingCourse(null).Length);
                maxStageTimeKeys = Math.Max(maxStageTimeKeys, StageTimeKeysPerCourse(course).Length);
                maxTimeLimitControls = Math.Max(maxTimeLimitControls, course.TimeLimitControls.Length);

                // Activities are merged by name across courses, so the repeat count is the number
                // of distinct names, not a per-course maximum. For example, course A {Run, Swim}
                // and course B {Swim, Bike} give 3.
                foreach (string activity in course.Activities(null))
                {
                    if (!activities.Contains(activity))
                        activities.Add(activity);
                }


                // Only courses with complex scoring and a non-null publishing configuration add
                // columns.
                if (course.ComplexScoring && course.ComplexScoringConfig.ExportColumnForPublishing != null)
                {
                    foreach (ComplexScoringConfig.ExportColumnForPublishing exportColumnForPublishing in course.ComplexScoringConfig.ExportColumnForPublishing)
                    {
                        var exportColumnForPublishingExportColumnList = new List<ComplexScoringConfig.ExportColumnForPublishingExportColumn>();
                        foreach (ComplexScoringConfig.ExportColumnForPublishingExportColumn exportColumn in
                            exportColumnForPublishing.ExportColumn)
                        {
                            // Keeps only the export columns marked for the scoreboard export type.
                            // A group with none left adds no column.
                            if (ExportColumnForPublishing.IncludeColumnExportType(exportColumn, ComplexScoringConfig.ExportTypes.Scoreboard))
                                exportColumnForPublishingExportColumnList.Add(exportColumn);
                        }

                        if (exportColumnForPublishingExportColumnList.Count > 0)
                        {
                            // The title comes from the first kept column, unless the group sets a
                            // non-empty override.
                            string title = exportColumnForPublishingExportColumnList[0].Title;
                            if (!string.IsNullOrEmpty(exportColumnForPublishing.TitleOverride))
                                title = exportColumnForPublishing.TitleOverride;

                            ComplexScoringColumnScoreboard complexScoringColumnScoreboard = null;
                            // Uses the first same-titled column that does not yet hold this
                            // course. For example, course A has two groups titled Bonus and course
                            // B has one: A's first group creates column 1, A's second creates
                            // column 2, and B joins column 1.
                            foreach (ComplexScoringColumnScoreboard col in complexScoringColumns.FindAll(delegate (ComplexScoringColumnScoreboard col) { return col.Title == title; }))
                            {
                                if (!col.IncludesCourse(course))
                                {
                                    complexScoringColumnScoreboard = col;
                                    break;
                                }
                            }
                            if (complexScoringColumnScoreboard == null)
                            {
                                complexScoringColumnScoreboard = new ComplexScoringColumnScoreboard(title);
                                complexScoringColumns.Add(complexScoringColumnScoreboard);
                            }
                            complexScoringColumnScoreboard.AddCourse(course, exportColumnForPublishingExportColumnList.ToArray());

                        }
                    }
                }
            }

            // This array stays fixed until the next open, and its length sizes the complex-scoring
            // repeat.
            this.complexScoringColumnsScoreboard = complexScoringColumns.ToArray();

            columns = new ColumnsExtended(eventObj, eventScoreboardControl.CourseClassSelectionHelper.AllCourses,
                maxControls, maxStageTimeKeys, activities.Count, maxTimeLimitControls, complexScoringColumnsScoreboard.Length);
            eventScoreboardControl.OpenControl(columns);
            // The grid is resized to the total column count of the new layout.
            Redimension(columns.NumberColumns);
            courseClasses.Configure();
            ConfigureIncludeControls();
            // The filter offers every control master of the event, not just those on the selected
            // courses.
            filterControl.SetDataDirect(eventObj.ControlMasters);
            filterControl.Visible = FilterControlVisible();
            sortByParticipant.Visible = SortByParticipantVisible();
            // Produces "Sort by Name" when bib numbers do not apply. RefreshResults picks the
            // matching sort order from the same test.
            sortByParticipant.Text = "Sort by " +
                                     (eventObj.BibNumberApplies(true)
                                         ? EntryEvent.BibNumberTypeLabel(eventObj, true)
                                         : "Name");
            // The checkbox is shown only when at least one course has a scoreboard export column.
            includeComplexScoringColumns.Visible = this.complexScoringColumnsScoreboard.Length > 0;

            base.OpenViewShowData();
        }

        private void ChangeResultsAt()
        {
            // The course and class list is refreshed before the enabled columns are recomputed,
            // because those columns are derived from the selected courses and the interim choice.
            courseClasses.RefreshCourseClassList();
            AdjustDisabledColumns();
        }

        private void ChangeCourseBased()
        {
            AdjustDisabledColumns();
        }

        private void ChangeCourseClasses()
        {
            AdjustDisabledColumns();
            // A new course or class selection can also change whether any selected course reports
            // splits, so the checkbox's visibility is checked again.
            ConfigureIncludeControls();
        }

        private void ChangeIncludeControlTimes()
        {
            AdjustDisabledColumns();
        }

        private void ConfigureIncludeControls()
        {
            includeControlTimes.Visible = IncludeControlTimesVisible();
        }

        /// <summary>
        /// True when any selected course has at least one split-reporting control. With nothing
        /// selected it returns false.
        /// </summary>
        private bool IncludeControlTimesVisible()
        {
            foreach (Course course in DistinctCoursesSelected())
            {
                if (course.SplitsReportingCourse(null).Length > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The filter is offered only while the event is not final for results. RefreshResults
        /// checks this again, so a value left selected is ignored once the event is final.
        /// </summary>
        private bool FilterControlVisible()
        {
            // The operator of the desktop program is its administrator.
            return !DataTableCacheGet.Event.FinalForResults;
        }

        private bool SortByParticipantVisible()
        {
            // Always true at present. Callers still test it before reading the checkbox.
            return true;
        }

        private void ChangeIncludeComplexScoringColumns()
        {
            AdjustDisabledColumns();
        }

        /// <summary>
        /// Creates selector panels lazily and hides surplus ones instead of removing them. For
        /// example, going from 2 panels to 3 creates panel 2, and going back to 1 hides panels 1
        /// and 2 but keeps them for reuse.
        /// </summary>
        protected override void ChangedPanelCount()
        {
            for (int panelNo = 0; panelNo < PanelCount; panelNo++)
            {
                // A panel is created only when the loop reaches the first index not yet built,
                // which keeps panel indexes contiguous.
                if (courseClasses.PanelCount == panelNo)
                    courseClasses.CreatePanel();

                courseClasses.SetCourseClassSelectorVisible(panelNo, true);
            }
            for (int panelNo = PanelCount; panelNo < courseClasses.PanelCount; panelNo++)
            {
                courseClasses.SetCourseClassSelectorVisible(panelNo, false);
            }
        }

        /// <summary>
        /// Returns the union of activity names over the courses of all selected courses and
        /// classes, in order of first appearance, or sorted when the alphabetical option is set. It
        /// returns empty when activity reporting is off. The list is recomputed on each call, and
        /// titles, cells and enabled columns all map repeat indexes through it.
        /// </summary>
        private string[] Activities()
        {
            Event eventObj = DataTableCacheGet.Event;

            if (!eventObj.GetActivityOption(ActivityOptions.UseActivityReporting))
                return new string[0];

            InterimResultSettings interimResultSettings = null;
            // Only a chosen snapshot that is not the latest is passed on. No choice, or the
            // latest, passes null.
            if (eventScoreboardControl.InterimResults.Value != null && !eventScoreboardControl.InterimResults.Value.IsLatest)
                interimResultSettings = eventScoreboardControl.InterimResults.Value;

            var activities = new List<string>();
            foreach (ICourseClass courseClass in courseClasses.UniqueValues)
            {
                foreach (string activity in courseClass.CourseDetails.Activities(interimResultSettings))
                {
                    if (!activities.Contains(activity))
                        activities.Add(activity);
                }
            }

            var activitiesArray = activities.ToArray();
            if (eventObj.GetActivityOption(ActivityOptions.SortActivitiesAlphabetically))
                Array.Sort(activitiesArray);

            return activitiesArray;
        }

        protected override string GetColumnNameForColumnSelector(int columnNo)
        {
            return GetTitle(columnNo, null);
        }

        /// <summary>
        /// With a null courseClass this yields the column-selector title, which is generic when
        /// several courses are selected. Otherwise it yields the header for that course or class's
        /// results set. In every group, RepeatPtr picks the control, stage, activity or finish, and
        /// PatternPtr picks the value or position column.
        /// </summary>
        private string GetTitle(int columnNo, ICourseClass courseClass)
        {
            if (columns.Controls.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = columns.Controls.GetPointersFromColumnNumber(columnNo);
                Course[] coursesSelected = DistinctCoursesSelected();
                // For a single course, real control names are used, taken from the controls
                // currently shown.
                if (courseClass != null || coursesSelected.Length == 1)
                {
                    Course course = courseClass != null ? courseClass.CourseDetails : coursesSelected[0];
                    CourseControl[] controlsToShow = ControlsToShow(course);
                    // A repeat beyond this course's own control count gets an empty title.
                    if (controlsToShow.Length <= pointers.RepeatPtr)
                        return string.Empty;
                    if (pointers.PatternPtr == 0)
                        return DataTableCacheGet.Event.ControlNamingModel.CourseControlNameShort(
                            controlsToShow[pointers.RepeatPtr]);

                    // When the value column of this repeat is not on the scoreboard, the position
                    // column takes the control's name instead of "Pos.".
                    if (courseClass == null || ColumnOnScoreboard(columns.Controls.GetColumn(pointers.RepeatPtr, 0).Number))
                        return "Pos.";
                    return DataTableCacheGet.Event.ControlNamingModel.CourseControlNameShort(
                        controlsToShow[pointers.RepeatPtr]);
                }
                // For several courses, generic numbered titles run up to the longest course. For
                // example, with 4 and 6 controls, repeat 5 gives "CP 6" and repeat 6 gives an
                // empty title.
                int maxLength = 0;
                foreach (Course course in coursesSelected)
                    maxLength = Math.Max(maxLength, ControlsToShow(course).Length);
                if (maxLength <= pointers.RepeatPtr)
                    return string.Empty;
                if (pointers.PatternPtr == 0)
                    return string.Concat("CP ", (pointers.RepeatPtr + 1).ToString());
                return "Pos";
            }
            // Stage columns follow the same scheme, with stage key titles for one course and
            // "Stage n" for several.
            if (columns.StageTimes.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = columns.StageTimes.GetPointersFromColumnNumber(columnNo);
                Course[] coursesSelected = DistinctCoursesSelected();
                if (courseClass != null || coursesSelected.Length == 1)
                {
                    Course course = courseClass != null ? courseClass.CourseDetails : coursesSelected[0];
                    StageTimeKey[] stageTimeKeys = StageTimeKeysPerCourse(course);
                    if (stageTimeKeys.Length <= pointers.RepeatPtr)
                        return string.Empty;
                    if (pointers.PatternPtr == 0)
                        return stageTimeKeys[pointers.RepeatPtr].Title;

                    if (courseClass == null ||
                        ColumnOnScoreboard(columns.StageTimes.GetColumn(pointers.RepeatPtr, 0).Number))
                        return "Pos.";
                    return stageTimeKeys[pointers.RepeatPtr].Title;
                }
                int maxLength = 0;
                foreach (Course course in coursesSelected)
                    maxLength = Math.Max(maxLength, StageTimeKeysPerCourse(course).Length);
                if (pointers.RepeatPtr >= maxLength)
                    return string.Empty;
                if (pointers.PatternPtr == 0)
                    return string.Concat("Stage ", (pointers.RepeatPtr + 1).ToString());
                return "Pos.";
            }
            // Activity titles come from the merged list, whichever course is asked about.
            if (columns.Activity.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = columns.Activity.GetPointersFromColumnNumber(columnNo);
                string[] activities = Activities();
                if (activities.Length <= pointers.RepeatPtr)
                    return string.Empty;
                if (pointers.PatternPtr == 0)
                    return activities[pointers.RepeatPtr];

                if (courseClass == null || ColumnOnScoreboard(columns.Activity.GetColumn(pointers.RepeatPtr, 0).Number))
                    return "Pos.";
                return activities[pointers.RepeatPtr];
            }
            else if (columns.TimeLimits.ContainsColumnNo(columnNo))
            {
                // Builds a base title from the control name, or "Finish n" when several courses
                // are selected, then adds a suffix chosen by the pattern. For example, repeat 1,
                // Points, with two courses selected gives "Finish 2 Score".
                RepeatingColumnPattern.Pointers pointers = columns.TimeLimits.GetPointersFromColumnNumber(columnNo);
                Course[] coursesSelected = DistinctCoursesSelected();
                string title;
                if (courseClass != null || coursesSelected.Length == 1)
                {
                    CourseControl[] timeLimitControls = (courseClass != null ? courseClass.CourseDetails : coursesSelected[0]).TimeLimitControls;
                    if (timeLimitControls.Length <= pointers.RepeatPtr)
                        title = string.Empty;
                    else
                        title = DataTableCacheGet.Event.ControlNamingModel.CourseControlNameShort(
                            timeLimitControls[pointers.RepeatPtr]);
                }
                else
                {
                    int maxLength = 0;
                    foreach (Course course in coursesSelected)
                        maxLength = Math.Max(maxLength, course.TimeLimitControls.Length);
                    if (pointers.RepeatPtr >= maxLength)
                        title = string.Empty;
                    else
                        title = string.Concat("Finish ", (pointers.RepeatPtr + 1).ToString());
                }
                // An empty base title is returned without a suffix, so columns past a course's
                // count stay blank.
                if (string.IsNullOrEmpty(title))
                    return title;
                switch ((TimeLimitColumns)pointers.PatternPtr)
                {
                    case TimeLimitColumns.Points:
                        return string.Concat(title, " Score");
                    case TimeLimitColumns.Time:
                        return string.Concat(title, " Time");
                    case TimeLimitColumns.Position:
                        return string.Concat(title, " Pos.");
                }

                // Reached only for a PatternPtr outside the three enum members.
                return string.Empty;
            }
            else if (columns.ComplexScoringColumns.ContainsColumnNo(columnNo))
            {
                // The merged column's title is the same for every course.
                return complexScoringColumnsScoreboard[columns.ComplexScoringColumns.GetRepeatPtrFromColumnNumber(columnNo)].Title;
            }
            else
            {
                // Columns outside the five groups are handled by the basic scoreboard control.
                return eventScoreboardControl.GetTitle(columnNo, courseClass);
            }
        }

        /// <summary>
        /// Value columns in the controls, stage and activity groups get width 9 and position
        /// columns get 5.
        /// </summary>
        protected override int GetDefaultWidth(int columnNo)
        {
            if (columns.Controls.ContainsColumnNo(columnNo))
            {
                if (columns.Controls.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                    return 9;
                return 5;
            }
            if (columns.StageTimes.ContainsColumnNo(columnNo))
            {
                if (columns.StageTimes.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                    return 9;
                return 5;
            }
            if (columns.Activity.ContainsColumnNo(columnNo))
            {
                if (columns.Activity.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                    return 9;
                return 5;
            }
            if (columns.TimeLimits.ContainsColumnNo(columnNo))
            {
                switch ((TimeLimitColumns) columns.TimeLimits.GetPointersFromColumnNumber(columnNo).PatternPtr)
                {
                    case TimeLimitColumns.Points:
                        return 9;
                    case TimeLimitColumns.Time:
                        return 9;
                    case TimeLimitColumns.Position:
                        return 5;
                    default:
                        return 100;
                }
            }
            if (columns.ComplexScoringColumns.ContainsColumnNo(columnNo))
            {
                return 9;
            }
            return eventScoreboardControl.GetDefaultWidth(columnNo);
        }

        /// <summary>
        /// Value columns (pattern 0) of the controls, stage and activity groups are right-aligned
        /// here. Their position columns fall through the later checks to
        /// eventScoreboardControl.GetRightAlign.
        /// </summary>
        protected override bool GetRightAlign(int columnNo)
        {
            if (columns.Controls.ContainsColumnNo(columnNo) &&
                columns.Controls.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                return true;
            if (columns.StageTimes.ContainsColumnNo(columnNo) &&
                columns.StageTimes.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                return true;
            if (columns.Activity.ContainsColumnNo(columnNo) &&
                columns.Activity.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                return true;
            if (columns.TimeLimits.ContainsColumnNo(columnNo))
            {
                switch ((TimeLimitColumns)columns.TimeLimits.GetPointersFromColumnNumber(columnNo).PatternPtr)
                {
                    case TimeLimitColumns.Points:
                    case TimeLimitColumns.Time:
                        return true;
                    case TimeLimitColumns.Position:
                    default:
                        return false;
                }
            }
            if (columns.ComplexScoringColumns.ContainsColumnNo(columnNo))
            {
                // The alignment comes from the first matched result data, so it is false until
                // RefreshResults has run FindColumn.
                return complexScoringColumnsScoreboard[columns.ComplexScoringColumns.GetRepeatPtrFromColumnNumber(columnNo)].RightAlign;
            }

            return eventScoreboardControl.GetRightAlign(columnNo);
        }

        protected override bool ColumnSelectedByDefault(int columnNo)
        {
            return eventScoreboardControl.ColumnSelectedByDefault(columnNo);
        }

        protected override ScoreboardParameters GetParameters
        {
            get
            {
                ScoreboardParameters scoreboardParameters = base.GetParameters;
                // Image columns are taken from the basic control on each read.
                scoreboardParameters.ImageColumns = eventScoreboardControl.ImageColumns;
                return scoreboardParameters;
            }
        }

        /// <summary>
        /// For each panel, splits its selected courses or classes into results sets, optionally by
        /// category, and builds one ScoreboardResultSet per set, numbered by panel index. A set
        /// already built for an earlier panel is reused with its titles and rows under the new
        /// panel number. One under-title is added per panel, so the under-titles line up with
        /// resultsSetNo.
        /// </summary>
        protected override ScoreboardResultsSetsTransfer RefreshResults(int? topN)
        {
            // The cache is refreshed first, so the event, course and class lookups below see
            // current data.
            DataTableCacheRefresh();
            Event eventObj = DataTableCacheGet.Event;
            var resultSets = new List<ScoreboardResultSet>();
            bool categoryResults;
            var resultUnderTitles = new List<string>();

            var createdCourseClassResultsSets = new Dictionary<CourseClassResultsSet, ScoreboardResultSet>();
            int resultsSetNo = 0;
            foreach (ICourseClass[] courseClasses in this.courseClasses.Values)
            {
                var thisResultsCourseClassTitles = new List<string>();
                foreach (CourseClassResultsSet courseClassResultsSet in CourseClassResultsSet.GetResultsSets(courseClasses,
                    this.courseClasses.Selections.CategoryResults))
                {
                    thisResultsCourseClassTitles.Add(courseClassResultsSet.Title);
                    // The reuse depends on CourseClassResultsSet equality as a dictionary key.
                    if (createdCourseClassResultsSets.ContainsKey(courseClassResultsSet))
                    {
                        resultSets.Add(new ScoreboardResultSet(resultsSetNo, courseClassResultsSet.Title,
                            createdCourseClassResultsSets[courseClassResultsSet].Titles,
                            createdCourseClassResultsSets[courseClassResultsSet].Results, null));
                    }
                    else
                    {
                        EntryEvent.GetStageTimeKeys getStageTimeKeys = null;
                        ICourseClass courseClass;
                        // The course or class is fetched again by ID from the refreshed event. If
                        // it is no longer found, nothing is added for this set, though its title
                        // still counts toward the panel's under-title.
                        if (courseClassResultsSet.CourseClass is Class)
                            courseClass = Class.GetById(eventObj, courseClassResultsSet.CourseClass.ID);
                        else
                            courseClass = Course.GetById(eventObj, courseClassResultsSet.CourseClass.ID);
                        if (courseClass != null)
                        {
                            CourseControl[] coursesToShow = ControlsToShow(courseClass.CourseDetails);
                            CourseControl[] timeLimitControls = courseClass.CourseDetails.TimeLimitControls;
                            var entryEventResults = new List<ScoreboardResult[]>();

                            // The shared cache is passed in, and complex-scoring export columns
                            // are requested only when the checkbox is ticked.
                            EntryEventResults results = EntryEvent.GetResults(courseClass,
                                courseClassResultsSet.Categories,
                                this.courseClasses.Selections.Eligibility, topN, this.courseClasses.Selections.HandicapResults,
                                false, false, eventScoreboardControl.InterimResults.Value, CalcLegPositions.LegPositions,
                                coursesToShow.Length > 0, eventObj.GetActivityOption(ActivityOptions.UseActivityReporting),
                                getStageTimeKeys, true, storedResultCache: this.storedResultCache, complexScoringExportColumns: includeComplexScoringColumns.Value);
                            EntryEvent[] entryEvents = results.ReturnValue;
                            // Cells are read at the interim settings returned with the results,
                            // not directly from the control's value.
                            InterimResultSettings interimResultSettings = results.InterimResultSettings;
                            
                            StageTimeKey[] stageTimeKeys = results.StageTimeKeys;
                            // This reorders the rows after retrieval: by bib number when bib
                            // numbers apply, otherwise by name, matching the checkbox label.
                            if (SortByParticipantVisible() && sortByParticipant.Value)
                            {
                                if (eventObj.BibNumberApplies(true))
                                {
                                    Array.Sort(entryEvents, new EntryEvent.EntryEventSorter(eventObj,
                                        EntryEvent.SortOrder.BibNumber));
                                }
                                else
                                    Array.Sort(entryEvents,
                                              new EntryEvent.EntryEventSorter(eventObj,
                                                                              EntryEvent.SortOrder.Name));
                            }

                            // Headers are computed for this course or class, so they can differ
                            // between sets while column numbers stay shared.
                            var columnTitles = new List<string>();
                            for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++)
                                columnTitles.Add(GetTitle(columnNo, courseClassResultsSet.CourseClass));
                            foreach (EntryEvent entryEvent in entryEvents)
                            {
                                StoredResultAt resultAt = entryEvent.GetResultAt(interimResultSettings);
                                bool include = true;
                                // With a control chosen, an entry is kept only if it has a split
                                // with a course control number at that control's published code.
                                // An entry with no splits is dropped.
                                if (FilterControlVisible() && filterControl.Value != null)
                                {
                                    include = false;
                                    foreach (StoredSplit storedSplit in resultAt.Splits)
                                    {
                                        if (storedSplit.CourseControlNumber != null &&
                                            storedSplit.PublishedCode == filterControl.Value.PublishedCode)
                                        {
                                            include = true;
                                            break;
                                        }
                                    }
                                }

                                if (include)
                                {
                                    // The row spans every column. Cells that are not filled stay
                                    // null.
                                    var resultRow = new ScoreboardResult[columns.NumberColumns];

                                    // The basic columns are filled first by the shared control.
                                    eventScoreboardControl.FillResultRow(resultRow, entryEvent, interimResultSettings, false);

                                    // For each shown control, every split with a matching control
                                    // number and a sequence other than "*" writes its time and
                                    // position, so a later match overwrites an earlier one. For
                                    // example, control number 3 shown at index 1 fills
                                    // GetColumn(1, 0) with the time and GetColumn(1, 1) with the
                                    // position.
                                    for (int courseControlNo = 0; courseControlNo < coursesToShow.Length; courseControlNo++)
                                    {
                                        foreach (StoredSplit storedSplit in resultAt.Splits)
                                        {
                                            if (storedSplit.CourseControlNumber != null &&
                                                storedSplit.PublishedSequence != "*")
                                            {
                                                if ((int) storedSplit.CourseControlNumber ==
                                                    coursesToShow[courseControlNo].Number)
                                                {
                                                    SplitTotalTime splitTotalTime =
                                                        entryEvent.GetSplitTotalTime(storedSplit);
                                                    // A null split total, or a null time or position in
                                                    // it, leaves that cell empty.
                                                    if (splitTotalTime != null)
                                                    {
                                                        if (splitTotalTime.TotalTime != null)
                                                            resultRow[columns.Controls.GetColumn(courseControlNo, 0).Number] =
                                                                new ScoreboardResult(
                                                                    eventObj.CombinedEvent.FormatTimespanElapsed(
                                                                        TimeFormatType.Display, splitTotalTime.TotalTime));
                                                        if (splitTotalTime.Position != null)
                                                            resultRow[columns.Controls.GetColumn(courseControlNo, 1).Number] =
                                                                new ScoreboardResult(
                                                                    splitTotalTime.Position.ToString());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The stage keys come from the results themselves, so they
                                    // can outnumber the repeats sized in OpenViewShowData.
                                    // The count is clamped here as in EnabledColumnsPerCourse.
                                    for (int stageTimeKey = 0;
                                         stageTimeKey < Math.Min(stageTimeKeys.Length, columns.StageTimes.NumberRepeats);
                                         stageTimeKey++)
                                    {
                                        resultRow[columns.StageTimes.GetColumn(stageTimeKey, 0).Number] = new ScoreboardResult(
                                            entryEvent.StageTimes.ResultForDisplay(stageTimeKeys[stageTimeKey]));
                                        if (entryEvent.StageTimes.GetPosition(stageTimeKeys[stageTimeKey]) !=
                                        null)
                                        {
                                            resultRow[columns.StageTimes.GetColumn(stageTimeKey, 1).Number] =
                                                new ScoreboardResult(
                                                entryEvent.StageTimes.GetPosition(stageTimeKeys[stageTimeKey]).ToString());
                                        }
                                    }

                                    // Covers all activity repeats. GetActivityTime returns null
                                    // for an index past the current list or an activity this
                                    // course lacks, which leaves both cells empty.
                                    for (int activityNo = 0; activityNo < columns.Activity.NumberRepeats; activityNo++)
                                    {
                                        ActivityTime activityTime = GetActivityTime(courseClass, interimResultSettings, entryEvent, activityNo);
                                        if (activityTime != null)
                                        {
                                            if (activityTime.TotalTime != null)
                                                resultRow[columns.Activity.GetColumn(activityNo, 0).Number] =
                                                    new ScoreboardResult(
                                                        eventObj.CombinedEvent.FormatTimespanElapsed(
                                                            TimeFormatType.Display, activityTime.TotalTime));
                                            if (activityTime.Position != null)
                                            {
                                                resultRow[columns.Activity.GetColumn(activityNo, 1).Number] =
                                                    new ScoreboardResult(
                                                        activityTime.Position.ToString());
                                            }
                                        }
                                    }

                                    // Iterates this course's own time-limit controls, within
                                    // repeats sized to the largest course at open. The score is
                                    // always written, while time and position are written only
                                    // when non-null.
                                    for (int timeLimitNo = 0; timeLimitNo < timeLimitControls.Length; timeLimitNo++)
                                    {
                                        TimeLimitStats timeLimitStats = entryEvent.GetTimeLimitStats(timeLimitControls[timeLimitNo].Number);
                                        if (timeLimitStats.TimeTaken != null)
                                            resultRow[columns.TimeLimits.GetColumn(timeLimitNo, 0).Number] =
                                                new ScoreboardResult(
                                                    courseClass.Event.CombinedEvent.FormatTimespanElapsed(
                                                        TimeFormatType.Display, timeLimitStats.TimeTaken));
                                        resultRow[columns.TimeLimits.GetColumn(timeLimitNo, 1).Number] =
                                            new ScoreboardResult(
                                            timeLimitStats.Score.ToString());
                                        if (timeLimitStats.Position != null)
                                            resultRow[columns.TimeLimits.GetColumn(timeLimitNo, 2).Number] =
                                                new ScoreboardResult(
                                                timeLimitStats.Position.ToString());
                                    }

                                    // Complex cells are filled only for complex-scoring courses
                                    // while the checkbox is ticked. Values are joined with "/", so
                                    // ["12", "3"] becomes "12/3".
                                    if (courseClass.CourseDetails.ComplexScoring && includeComplexScoringColumns.Value)
                                    {
                                        ExportColumnForPublishing[] exportColumnForPublishings = courseClass.CourseDetails.GetComplexScoringResultExportColumnsForPublishing(
                                            ComplexScoringConfig.ExportTypes.Scoreboard, entryEvent);
                                        if (exportColumnForPublishings != null)
                                        {
                                            for (int complexScoringNo = 0;
                                                 complexScoringNo < complexScoringColumnsScoreboard.Length;
                                                 complexScoringNo++)
                                            {
                                                // IncludesCourse must be checked first, because
                                                // FindColumn indexes its dictionary by course.
                                                if (
                                                    complexScoringColumnsScoreboard[complexScoringNo].IncludesCourse(
                                                        courseClass.CourseDetails))
                                                {
                                                    ExportColumnForPublishing columnForPublishing =
                                                        complexScoringColumnsScoreboard[complexScoringNo].FindColumn(
                                                            courseClass.CourseDetails, exportColumnForPublishings);
                                                    if (columnForPublishing != null)
                                                    {
                                                        resultRow[columns.ComplexScoringColumns.Columns[complexScoringNo].Number] =
                                                            new ScoreboardResult(string.Join("/", columnForPublishing.Values));
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    entryEventResults.Add(resultRow);
                                }
                            }

                            ScoreboardResultSet scoreboardResultSet = new ScoreboardResultSet(resultsSetNo,
                                courseClassResultsSet.Title, columnTitles.ToArray(), entryEventResults.ToArray(), null);
                            resultSets.Add(scoreboardResultSet);
                            // The set is recorded so that a later panel producing an equal results
                            // set reuses it.
                            createdCourseClassResultsSets.Add(courseClassResultsSet, scoreboardResultSet);
                        }
                    }
                }

                // The titles are listed only when a panel splits into more than one set and not
                // everything is selected, for example "M21, W21". Otherwise the under-title is
                // empty.
                if (thisResultsCourseClassTitles.Count > 1 && !this.courseClasses.AllSelected)
                    resultUnderTitles.Add(string.Join(", ", thisResultsCourseClassTitles.ToArray()));
                else
                    resultUnderTitles.Add(string.Empty);

                resultsSetNo++;
            }

            // With more than one course or class in the event, the category flag is true. With
            // exactly one, it is true only if category results are chosen and that course or class
            // has more than one category.
            ICourseClass oneCourseClass = null;
            if (courseClasses.CourseBased)
            {
                if (eventScoreboardControl.CourseClassSelectionHelper.AllCourses.Length == 1)
                    oneCourseClass = eventScoreboardControl.CourseClassSelectionHelper.AllCourses[0];
            }
            else
            {
                if (eventScoreboardControl.CourseClassSelectionHelper.AllClasses.Length == 1)
                    oneCourseClass = eventScoreboardControl.CourseClassSelectionHelper.AllClasses[0];
            }

            if (oneCourseClass == null)
                categoryResults = true;
            else
            {
                if (courseClasses.Selections.CategoryResults)
                    categoryResults =
                        CategoryResultsCategories.GetCategories(oneCourseClass).Length > 1;
                else
                    categoryResults = false;
            }

            return new ScoreboardResultsSetsTransfer(resultSets.ToArray(), categoryResults, resultUnderTitles.ToArray(), false);
        }

        /// <summary>
        /// Maps a repeat index to an activity name through the current merged list, for example
        /// index 2 of [Bike, Run, Swim] to Swim. Returns null when the index is past the list or
        /// the course lacks that activity at these interim settings.
        /// </summary>
        private ActivityTime GetActivityTime(ICourseClass courseClass, InterimResultSettings irs,
                                             EntryEvent entryEvent, int activityNo)
        {
            string[] activities = Activities();
            if (activities.Length <= activityNo)
                return null;
            string activityRequired = activities[activityNo];

            if (!new List<string>(courseClass.CourseDetails.Activities(irs)).Contains(activityRequired))
                return null;

            return entryEvent.GetActivityTime(activityRequired);
        }

        public override string GetName()
        {
            // The name depends on whether the combined event holds a single event.
            if (DataTableCacheGet.Event.CombinedEvent.IsSingleEvent)
                return "Scoreboard";
            else
                return "Event Scoreboard";
        }

        /// <summary>
        /// Returns the union of enabled columns over the distinct selected courses, in order of
        /// first appearance. With no course selected it returns an empty array.
        /// </summary>
        protected override int[] EnabledColumns()
        {
            var allEnabledColumns = new List<int>();
            foreach (Course course in DistinctCoursesSelected())
            {
                foreach (int enabledColumn in EnabledColumnsPerCourse(course))
                {
                    if (!allEnabledColumns.Contains(enabledColumn))
                        allEnabledColumns.Add(enabledColumn);
                }
            }
            return allEnabledColumns.ToArray();
        }

        /// <summary>
        /// Classes sharing a course count once, by List.Contains equality on the course.
        /// </summary>
        private Course[] DistinctCoursesSelected()
        {
            var courses = new List<Course>();

            foreach (ICourseClass courseClass in courseClasses.UniqueValues)
            {
                if (!courses.Contains(courseClass.CourseDetails))
                    courses.Add(courseClass.CourseDetails);
            }

            return courses.ToArray();
        }

        /// <summary>
        /// Gets the basic columns from the helper, then adds each group's columns for this course.
        /// Position columns are enabled only when the combined event has no non-competitive sort
        /// order.
        /// </summary>
        private int[] EnabledColumnsPerCourse(Course course)
        {
            var enabledColumns = new List<int>();
            enabledColumns.AddRange(eventScoreboardControl.EnabledColumnsPerCourse(course, courseClasses.CourseBased));

            CourseControl[] controlsToShow = ControlsToShow(course);
            for (int controlsNo = 0; controlsNo < controlsToShow.Length; controlsNo++)
            {
                enabledColumns.Add(columns.Controls.GetColumn(controlsNo, 0).Number);
                if (course.Event.CombinedEvent.NonCompetitiveEventSortOrder == null)
                    enabledColumns.Add(
                    columns.Controls.GetColumn(controlsNo, 1).Number);
            }
            // Stage columns are enabled only for courses using stages, and a stage's position
            // column only when its key shows positions.
            if (course.UseStages)
            {
                StageTimeKey[] stageTimeKeys = StageTimeKeysPerCourse(course);
                for (int stageNo = 0;
                     stageNo < Math.Min(stageTimeKeys.Length, columns.StageTimes.NumberRepeats);
                     stageNo++)
                {
                    enabledColumns.Add(columns.StageTimes.GetColumn(stageNo, 0).Number);
                    if (stageTimeKeys[stageNo].ShowPositions)
                        enabledColumns.Add(columns.StageTimes.GetColumn(stageNo, 1).Number);
                }
            }

            string[] activities = Activities();
            // The loop runs over the merged activity list, so every selected course enables all
            // activity columns, not only its own.
            for (int activityNo = 0; activityNo < activities.Length; activityNo++)
            {
                enabledColumns.Add(columns.Activity.GetColumn(activityNo, 0).Number);
                if (course.Event.CombinedEvent.NonCompetitiveEventSortOrder == null)
                    enabledColumns.Add(columns.Activity.GetColumn(activityNo, 1).Number);
            }

            for (int timeLimitControlNo = 0; timeLimitControlNo < course.TimeLimitControls.Length;
                 timeLimitControlNo++)
            {
                // Score and time columns are always enabled. Adding them in the order 1 then 0
                // does not change the resulting union.
                enabledColumns.Add(columns.TimeLimits.GetColumn(timeLimitControlNo, 1).Number);
                enabledColumns.Add(columns.TimeLimits.GetColumn(timeLimitControlNo, 0).Number);
                if (course.Event.CombinedEvent.NonCompetitiveEventSortOrder == null)
                    enabledColumns.Add(columns.TimeLimits.GetColumn(timeLimitControlNo, 2).Number);
            }

            // A complex column is enabled only while the checkbox is ticked and the column holds
            // this course.
            if (includeComplexScoringColumns.Value)
            {
                for (int complexScoringNo = 0; complexScoringNo < complexScoringColumnsScoreboard.Length;
                     complexScoringNo++)
                {
                    if (complexScoringColumnsScoreboard[complexScoringNo].IncludesCourse(course))
                    {
                        enabledColumns.Add(columns.ComplexScoringColumns.Columns[complexScoringNo].Number);
                    }
                }
            }

            return enabledColumns.ToArray();
        }

        /// <summary>
        /// Returns an empty array unless the control-times box is both visible and ticked.
        /// Otherwise it returns the course's split-reporting controls at the current interim value,
        /// passed through as it is, latest included.
        /// </summary>
        private CourseControl[] ControlsToShow(Course course)
        {
            CourseControl[] controlsToShow = new CourseControl[0];
            if (IncludeControlTimesVisible() && includeControlTimes.Value)
                controlsToShow = course.SplitsReportingCourse(eventScoreboardControl.InterimResults.Value, false);
            return controlsToShow;
        }

        /// <summary>
        /// A missing or latest interim choice is passed as null, and only a chosen earlier snapshot
        /// is passed through.
        /// </summary>
        private StageTimeKey[] StageTimeKeysPerCourse(Course course)
        {
            InterimResultSettings interimResultSettings = null;
            if (eventScoreboardControl.InterimResults.Value != null &&
                !eventScoreboardControl.InterimResults.Value.IsLatest)
                    interimResultSettings = eventScoreboardControl.InterimResults.Value;

            return StageTimeKey.GetKeysScoreboard(course, interimResultSettings);
        }
    }
}
