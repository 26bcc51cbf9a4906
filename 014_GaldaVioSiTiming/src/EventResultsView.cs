/*
 * Shows one results grid for the event's selected course or class, with columns that vary with
 * what the selected course uses. DelayedBuild creates a shared course/class selection helper, an
 * interim-results control and a course/class selector, and routes their change callbacks to
 * Refresh. OpenViewShowData loads courses and configures both controls before the first refresh.
 * GetGridData fetches results through EntryEvent.GetResults and rebuilds columnsAndSelectionData
 * from what comes back, and then formats every cell. The column title, width, alignment and
 * applicability overrides all read that same column set, so they depend on GetGridData having
 * assigned it first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using static GaldaVio.WinBase.GridNoData;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Grid view of one course's or class's results, built on EventResultsViewBase, which owns the
    /// grid and calls the overrides below.
    /// </summary>
    public class EventResultsView : EventResultsViewBase
    {
        public EventResultsView(SiTiming application, GaldaVio.WinBase.View parentView) : base(application, parentView) { }

        /// <summary>
        /// Shared by the interim-results control and the course/class selector, so both work on one
        /// course list.
        /// </summary>
        private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        /// <summary>
        /// Supplies the interim setting (interimResults.Value) that GetGridData passes to the
        /// results calculation.
        /// </summary>
        private InterimResultsControl interimResults;
        /// <summary>
        /// Holds the current CourseClass and category, eligibility and handicap selections. A null
        /// CourseClass means nothing is selected, and many overrides test for that.
        /// </summary>
        private CourseClassResultsSelectionControl courseClassSelector;

        /// <summary>
        /// Replaced on every GetGridData call. It stays null until the first call, so column
        /// overrides reached before then would dereference null.
        /// </summary>
        private ColumnsExtendedAndSelectionData columnsAndSelectionData;

        /// <summary>
        /// Exposes the extended column set to the base class in place of a plain ColumnsBasic, so
        /// base handling such as Columns.Handicap uses the same column numbers as this class.
        /// </summary>
        protected override ColumnsBasic Columns
        {
            get { return this.columnsAndSelectionData; }
        }

        //**************************************************** Buttons at top ******************************************

        protected override void DelayedBuild()
        {
            // The helper must exist before either control, because both take it in their
            // constructors.
            this.courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);

            this.interimResults = new InterimResultsControl(this, this.courseClassSelectionHelper, true);
            // Lets the helper ask the interim-results control whether a course applies, so the
            // course list depends on the interim setting.
            this.courseClassSelectionHelper.AppliesDelegate = this.interimResults.CourseApplies;
            this.interimResults.ChangeResultsAtDelegate = this.ChangeResultsAt;
            this.interimResults.ChangeValidatedDelegate = this.ChangeInterimValidated;

            // The selector's change callbacks all end in Refresh, so any change of course, class
            // or selection rebuilds the view.
            this.courseClassSelector = new CourseClassResultsSelectionControl(this, this.courseClassSelectionHelper, false);
            this.courseClassSelector.ChangeCourseClass = this.ChangeCourseClass;
            this.courseClassSelector.Selections.ChangeSelection = this.ChangeSelection;

            // The base build runs only after the controls and delegates are wired.
            base.DelayedBuild();
        }

        /// <summary>
        /// Refreshes the selector's course list before the view, because the interim-results
        /// control takes part in deciding which courses apply.
        /// </summary>
        private void ChangeResultsAt()
        {
            this.courseClassSelector.RefreshCourses();
            this.Refresh();
        }

        private void ChangeInterimValidated()
        {
            this.Refresh();
        }
        private void ChangeCourseClass(ICourseClass courseClass)
        {
            this.Refresh();
        }

        private void ChangeSelection()
        {
            this.Refresh();
        }

        /// <summary>
        /// Picks the view title from the event type. The relay test comes first, so a relay that is
        /// part of a combined event is still titled "Course Results".
        /// </summary>
        public override String GetName()
        {
            Event eventObj = this.DataTableCacheGet.Event;
            
            if (eventObj.IsRelay)
                return "Course Results";
            
            // Only non-relay events in a combined event with more than one event reach this test.
            if (!eventObj.CombinedEvent.IsSingleEvent)
                return "Event Results";

            return "View Results";
        }

        //**************************************************** Setting up the grid ******************************************

        protected override void OpenViewShowData()
        {
            // Must run first, since the base call sets up the grid that the later configuration
            // and refresh use.
            base.OpenViewShowData();        // Also initialises the grid

            // Courses are loaded before the controls are configured, because both controls work
            // from the helper's course list.
            this.courseClassSelectionHelper.GetCourses();
            this.interimResults.Configure(true);
            this.courseClassSelector.Configure();

            this.Refresh();
        }

        /// <summary>
        /// A class name is shown only when a course or class is selected and the selector's own
        /// ShowClassName flag is on.
        /// </summary>
        protected override bool ShowClassName
        {
            get
            {
                return ((this.courseClassSelector.CourseClass != null) && this.courseClassSelector.ShowClassName);
            }
        }

        /// <summary>
        /// Repeating blocks are tested first, then single columns. StageTimes and Activity repeat a
        /// pair per item (value, "Pos."), and TimeLimits repeats a triple per control (score,
        /// "Time", "Pos."). PatternPtr picks the place within the group and RepeatPtr picks the
        /// key, activity or control.
        /// </summary>
        protected override string ColumnTitle(int columnNo)
        {
            if (this.columnsAndSelectionData.StageTimes.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = this.columnsAndSelectionData.StageTimes.GetPointersFromColumnNumber(columnNo);
                switch (pointers.PatternPtr)
                {
                    // The stage key at RepeatPtr supplies the title of its time column.
                    case 0: return this.columnsAndSelectionData.StageTimeKeys[pointers.RepeatPtr].Title;
                    case 1: return "Pos.";
                    default: return String.Empty;
                }
            }

            if (this.columnsAndSelectionData.Activity.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers2 = this.columnsAndSelectionData.Activity.GetPointersFromColumnNumber(columnNo);
                switch (pointers2.PatternPtr)
                {
                    // For activities, the activity name string is itself the column title.
                    case 0: return this.columnsAndSelectionData.ActivitiesToUse[pointers2.RepeatPtr];
                    case 1: return "Pos.";
                    default: return String.Empty;
                }
            }

            if (this.columnsAndSelectionData.TimeLimits.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers3 = this.columnsAndSelectionData.TimeLimits.GetPointersFromColumnNumber(columnNo);
                switch (pointers3.PatternPtr)
                {
                    // The score column of each time-limit control is titled with the control's
                    // short name, taken from the naming model of that control's own event.
                    case 0: return this.columnsAndSelectionData.TimeLimitControls[pointers3.RepeatPtr].CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(this.columnsAndSelectionData.TimeLimitControls[pointers3.RepeatPtr]);
                    case 1: return "Time";
                    case 2: return "Pos.";
                    default: return String.Empty;
                }
            }

            if (columnNo == this.columnsAndSelectionData.Result.Number) return "Result";
            if (columnNo == this.columnsAndSelectionData.TimeBehind.Number) return "Behind";
            // The Handicap column belongs to the base column set and is reached through Columns.
            // Both handicap titles come from the selected course or class's handicap name, with "
            // Result" added for the result column.
            if (columnNo == Columns.Handicap.Number) return HandicapTypeHelper.HandicapName(this.courseClassSelector.CourseClass);
            if (columnNo == this.columnsAndSelectionData.HandicapResult.Number) return HandicapTypeHelper.HandicapName(this.courseClassSelector.CourseClass) + " Result";

            if (columnNo == this.columnsAndSelectionData.StartWave.Number) return "Start Wave";
            if (columnNo == this.columnsAndSelectionData.ExcludedExcess.Number) return "Excl Excess";
            if (columnNo == this.columnsAndSelectionData.LiaisonExcess.Number) return "Liaison Excess";
            if (columnNo == this.columnsAndSelectionData.TotalPenalty.Number) return "Penalty";
            if (columnNo == this.columnsAndSelectionData.TotalBonus.Number) return "Bonus";

            // Any other column, such as position, eligibility or custom fields, takes its title
            // from the base class.
            return base.ColumnTitle(columnNo);
        }

        /// <summary>
        /// Widths follow the same group layout as ColumnTitle. Stage and activity pairs are 100
        /// then 50, and time-limit triples are 50, 100, 50. The Handicap column has no case here
        /// and takes the base width.
        /// </summary>
        protected override int ColumnWidth(int columnNo)
        {
            if (this.columnsAndSelectionData.StageTimes.ContainsColumnNo(columnNo))
            {
                int patternPtr = this.columnsAndSelectionData.StageTimes.GetPointersFromColumnNumber(columnNo).PatternPtr;
                switch (patternPtr)
                {
                    case 0: return 100;
                    case 1: return 50;
                    default: return 0;
                }
            }

            if (this.columnsAndSelectionData.Activity.ContainsColumnNo(columnNo))
            {
                int patternPtr = this.columnsAndSelectionData.Activity.GetPointersFromColumnNumber(columnNo).PatternPtr;
                switch (patternPtr)
                {
                    case 0: return 100;
                    case 1: return 50;
                    default: return 0;
                }
            }

            if (this.columnsAndSelectionData.TimeLimits.ContainsColumnNo(columnNo))
            {
                int patternPtr = this.columnsAndSelectionData.TimeLimits.GetPointersFromColumnNumber(columnNo).PatternPtr;
                switch (patternPtr)
                {
                    case 0: return 50;
                    case 1: return 100;
                    case 2: return 50;
                    default: return 0;
                }
            }

            if (columnNo == this.columnsAndSelectionData.Result.Number) return 180;
            if (columnNo == this.columnsAndSelectionData.TimeBehind.Number) return 100;
            if (columnNo == this.columnsAndSelectionData.HandicapResult.Number) return 60;

            if (columnNo == this.columnsAndSelectionData.StartWave.Number) return 100;
            if (columnNo == this.columnsAndSelectionData.ExcludedExcess.Number) return 100;
            if (columnNo == this.columnsAndSelectionData.LiaisonExcess.Number) return 100;
            if (columnNo == this.columnsAndSelectionData.TotalPenalty.Number) return 100;
            if (columnNo == this.columnsAndSelectionData.TotalBonus.Number) return 100;

            return base.ColumnWidth(columnNo);
        }

        /// <summary>
        /// Only the Result column is forced to right alignment. Every other column keeps the base
        /// alignment.
        /// </summary>
        protected override bool ColumnRightAlign(int columnNo)
        {
            if (columnNo == this.columnsAndSelectionData.Result.Number) return true;

            return base.ColumnRightAlign(columnNo);
        }

        /// <summary>
        /// Decides which columns are shown. Value columns in the repeating blocks are shown, while
        /// their position columns depend on the stage key's ShowPositions or on the event being
        /// competitive. Penalty and bonus return null, not true or false, and what null means is
        /// left to the base class.
        /// </summary>
        protected override bool? ColumnApplies(int columnNo)
        {
            if (this.columnsAndSelectionData.StageTimes.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = this.columnsAndSelectionData.StageTimes.GetPointersFromColumnNumber(columnNo);
                switch (pointers.PatternPtr)
                {
                    case 0: return true;
                    // Each stage key decides separately whether its position column is shown.
                    case 1: return this.columnsAndSelectionData.StageTimeKeys[pointers.RepeatPtr].ShowPositions;
                    default: return false;
                }
            }

            if (this.columnsAndSelectionData.Activity.ContainsColumnNo(columnNo))
            {
                int patternPtr = this.columnsAndSelectionData.Activity.GetPointersFromColumnNumber(columnNo).PatternPtr;
                switch (patternPtr)
                {
                    case 0: return true;
                    // A NonCompetitiveEventSortOrder value hides the activity position columns,
                    // and ColumnValue also blanks the main position in that case.
                    case 1: return !(this.DataTableCacheGet.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue);
                    default: return false;
                }
            }

            if (this.columnsAndSelectionData.TimeLimits.ContainsColumnNo(columnNo))
            {
                int patternPtr = this.columnsAndSelectionData.TimeLimits.GetPointersFromColumnNumber(columnNo).PatternPtr;
                switch (patternPtr)
                {
                    case 0:
                    // The score and time columns of a time-limit control are shown in every case;
                    // only the position column depends on competitiveness.
                    case 1: return true;
                    case 2: return !(this.DataTableCacheGet.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue);
                    default: return false;
                }
            }

            if (columnNo == this.columnsAndSelectionData.Result.Number) return true;
            // The "Behind" column is shown only when the course could compute time behind for the
            // current interim setting, as captured in GetGridData.
            if (columnNo == this.columnsAndSelectionData.TimeBehind.Number) return this.columnsAndSelectionData.CanDoTimeBehind;
            // The handicap columns appear only when a course or class is selected and its handicap
            // result type is something other than None.
            if (columnNo == Columns.Handicap.Number) return ((this.courseClassSelector.CourseClass != null) && (HandicapTypeHelper.HandicapResultsApply(this.courseClassSelector.CourseClass) != HandicapTypeHelper.HandicapResultType.None));
            if (columnNo == this.columnsAndSelectionData.HandicapResult.Number) return ((this.courseClassSelector.CourseClass != null) && (HandicapTypeHelper.HandicapResultsApply(this.courseClassSelector.CourseClass) != HandicapTypeHelper.HandicapResultType.None));

            // These three columns need a selected course or class. The start wave column also
            // needs a mini-mass start with wave names, and the two excess columns need excluded
            // limits, where false selects the excluded case and true the liaison case.
            if (columnNo == this.columnsAndSelectionData.StartWave.Number) return this.courseClassSelector.CourseClass != null && this.courseClassSelector.CourseClass.CourseDetails.StartContainsMiniMassWithWaveNames();
            if (columnNo == this.columnsAndSelectionData.ExcludedExcess.Number) return this.courseClassSelector.CourseClass != null && this.courseClassSelector.CourseClass.CourseDetails.GotExcludedLimits(false);
            if (columnNo == this.columnsAndSelectionData.LiaisonExcess.Number) return this.courseClassSelector.CourseClass != null && this.courseClassSelector.CourseClass.CourseDetails.GotExcludedLimits(true);
            if (columnNo == this.columnsAndSelectionData.TotalPenalty.Number) return null;
            if (columnNo == this.columnsAndSelectionData.TotalBonus.Number) return null;

            return base.ColumnApplies(columnNo);
        }

        /// <summary>
        /// Rebuilds the column set and then the rows. With no course or class selected, it installs
        /// a set with no stage, activity or time-limit columns and null interim settings, and
        /// returns an empty array.
        /// </summary>
        protected override GridNoDataRow[] GetGridData()
        {
            List<GridNoDataRow> gridData = new List<GridNoDataRow>();
            if (this.courseClassSelector.CourseClass == null)
                this.columnsAndSelectionData = new ColumnsExtendedAndSelectionData(this.DataTableCacheGet.Event, null, false, new StageTimeKey[0], new String[0], new CourseControl[0]);
            else
            {
                // A stage-key callback is passed only for courses that use stages. It builds the
                // stage keys from whatever interim settings the results calculation resolves.
                EntryEvent.GetStageTimeKeys keysDelegate = this.courseClassSelector.CourseClass.CourseDetails.UseStages
                    ? ((resolvedInterimResultSettings) => StageTimeKey.GetKeysSummary(this.courseClassSelector.CourseClass, resolvedInterimResultSettings))
                    : (EntryEvent.GetStageTimeKeys)null;
                try
                {
                    // Gets the filtered results for the selected course or class, using the
                    // current category, eligibility, handicap and interim selections and the
                    // event's activity-reporting option.
                    EntryEventResults returnValueWithErrors = EntryEvent.GetResults(this.courseClassSelector.CourseClass, this.courseClassSelector.Selections.Categories, this.courseClassSelector.Selections.Eligibility, null, this.courseClassSelector.Selections.Handicap, false, false, interimResults.Value, CalcLegPositions.No, false, this.DataTableCacheGet.Event.GetActivityOption(ActivityOptions.UseActivityReporting) , keysDelegate, true, false, null);
                    // The column set is built from the returned interim settings, stage keys and
                    // activities and from the course's time-limit controls, so the number of
                    // repeating columns matches this result set. Time behind is allowed only when
                    // the course permits it for a result that has, or lacks, interim settings.
                    this.columnsAndSelectionData = new ColumnsExtendedAndSelectionData(this.courseClassSelector.CourseClass.Event, returnValueWithErrors.InterimResultSettings, this.courseClassSelector.CourseClass.CourseDetails.CanDoTimeBehind(returnValueWithErrors.InterimResultSettings != null), returnValueWithErrors.StageTimeKeys, returnValueWithErrors.Activities, this.courseClassSelector.CourseClass.CourseDetails.TimeLimitControls);
                    foreach (EntryEvent r in returnValueWithErrors.ReturnValue)
                    {
                        // Each entry's stored result at the resolved interim point feeds the start
                        // wave, excess, penalty and bonus columns.
                        StoredResultAt resultAt = r.GetResultAt(returnValueWithErrors.InterimResultSettings);
                        string[] dString = new string[this.columnsAndSelectionData.NumberColumns];
                        for (int col = 0; col < this.columnsAndSelectionData.NumberColumns; col++)
                        {
                            // One string per column, so every row is exactly NumberColumns wide.
                            dString[col] = ColumnValue(r, resultAt, col);
                        }
                        gridData.Add(new GridNoDataRow(dString));
                    }
                    
                }
                catch (Exception e)
                {
                    // A failure is logged rather than raised. The rows built before the failure
                    // are still returned, and if GetResults itself failed, the previous column set
                    // stays in place.
                    this.Application.LogException(e);
                }
            }

            return gridData.ToArray();
        }

        /// <summary>
        /// Formats one cell, checking the repeating blocks first and then the single columns, and
        /// falls back to the two-argument ColumnValue for any column not handled here. It is called
        /// only from GetGridData, after a course or class has been selected.
        /// </summary>
        private string ColumnValue(EntryEvent result, StoredResultAt resultAt, int columnNo)
        {
            if (this.columnsAndSelectionData.StageTimes.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = this.columnsAndSelectionData.StageTimes.GetPointersFromColumnNumber(columnNo);
                switch (pointers.PatternPtr)
                {
                    case 0: return result.StageTimes.ResultForDisplay(this.columnsAndSelectionData.StageTimeKeys[pointers.RepeatPtr]);
                    // A null stage position gives an empty cell; otherwise the position's ToString
                    // is used.
                    case 1: return result.StageTimes.GetPosition(this.columnsAndSelectionData.StageTimeKeys[pointers.RepeatPtr]) == null ? String.Empty : result.StageTimes.GetPosition(this.columnsAndSelectionData.StageTimeKeys[pointers.RepeatPtr]).ToString();
                    default: return String.Empty;
                }
            }

            if (this.columnsAndSelectionData.Activity.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = this.columnsAndSelectionData.Activity.GetPointersFromColumnNumber(columnNo);
                // The activity time is looked up by the activity name for this repeat, so the
                // value and position columns of one pair describe the same activity.
                ActivityTime activityTime = result.GetActivityTime(this.columnsAndSelectionData.ActivitiesToUse[pointers.RepeatPtr]);
                switch (pointers.PatternPtr)
                {
                    case 0: return activityTime.TotalTime == null ? String.Empty : result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, activityTime.TotalTime);
                    case 1: return activityTime.Position == null ? String.Empty : activityTime.Position.ToString();
                    default: return String.Empty;
                }
            }

            if (this.columnsAndSelectionData.TimeLimits.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = this.columnsAndSelectionData.TimeLimits.GetPointersFromColumnNumber(columnNo);
                // Stats are looked up by the control's Number. The score column shows score minus
                // penalty; for example, a score of 30 with a penalty of 5 displays "25".
                TimeLimitStats timeLimitStats = result.GetTimeLimitStats(this.columnsAndSelectionData.TimeLimitControls[pointers.RepeatPtr].Number);
                switch (pointers.PatternPtr)
                {
                    case 0: return (timeLimitStats.Score - timeLimitStats.Penalty).ToString();
                    case 1: return timeLimitStats.TimeTaken == null ? String.Empty : result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeLimitStats.TimeTaken);
                    case 2: return timeLimitStats.Position == null ? String.Empty : timeLimitStats.Position.ToString();
                    default: return String.Empty;
                }
            }

            // Position is left blank for non-competitive events, matching the hidden position
            // columns in ColumnApplies.
            if (columnNo == this.columnsAndSelectionData.Position.Number) return result.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue ? String.Empty : result.Position.ToString();
            if (columnNo == this.columnsAndSelectionData.Result.Number) return result.ResultValue(true, this.columnsAndSelectionData.InterimResultSettings, true);
            // Time behind is formatted only when the column set allows it, which gives an empty
            // string even if the column is asked for.
            if (columnNo == this.columnsAndSelectionData.TimeBehind.Number) return this.columnsAndSelectionData.CanDoTimeBehind ? result.Event.CombinedEvent.FormatTimeBehind(result.TimeBehind, TimeBehindSettings.MyResult) : String.Empty;
            if (columnNo == this.columnsAndSelectionData.HandicapResult.Number) return result.ResultForDisplay(true, this.columnsAndSelectionData.InterimResultSettings);

            if (columnNo == this.columnsAndSelectionData.StartWave.Number) return resultAt.StartWaveName;
            // A zero excess displays as blank rather than as a formatted zero time.
            if (columnNo == this.columnsAndSelectionData.ExcludedExcess.Number) return resultAt.ExcludedExcess == TimeSpan.Zero ? String.Empty : result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.ExcludedExcess);
            if (columnNo == this.columnsAndSelectionData.LiaisonExcess.Number) return resultAt.LiaisonExcess == TimeSpan.Zero ? String.Empty : result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.LiaisonExcess);
            // Penalty and bonus are blank when zero, and also when the course uses complex
            // scoring, in which case the totals are not shown as times.
            if (columnNo == this.columnsAndSelectionData.TotalPenalty.Number) return resultAt.TotalTimePenalty == TimeSpan.Zero || this.courseClassSelector.CourseClass.CourseDetails.ComplexScoring ? String.Empty : result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.TotalTimePenalty);
            if (columnNo == this.columnsAndSelectionData.TotalBonus.Number) return resultAt.TotalTimeBonus == TimeSpan.Zero || this.courseClassSelector.CourseClass.CourseDetails.ComplexScoring ? String.Empty : result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.TotalTimeBonus);

            // Any remaining column, such as eligibility or custom fields, is formatted by the
            // two-argument overload.
            return ColumnValue(result, columnNo);
        }



        /// <summary>
        /// Column layout for one result set, together with the data needed to title and fill it:
        /// the interim settings, the time-behind flag, and the stage keys, activities and
        /// time-limit controls that set how many times each repeating block repeats.
        /// </summary>
        private class ColumnsExtendedAndSelectionData : ColumnsBasic
        {
            private InterimResultSettings interimResultSettings;
            private bool canDoTimeBehind;
            private StageTimeKey[] stageTimeKeys;
            private String[] activitiesToUse;
            private CourseControl[] timeLimitControls;

            /// <summary>
            /// The column objects are created in sequence against the shared columns collection.
            /// Moving a line changes where that column sits relative to the others.
            /// </summary>
            public ColumnsExtendedAndSelectionData(Event eventObj, InterimResultSettings interimResultSettings, bool canDoTimeBehind, StageTimeKey[] stageTimeKeys, String[] activitiesToUse, CourseControl[] timeLimitControls)
            {
                this.interimResultSettings = interimResultSettings;
                this.canDoTimeBehind = canDoTimeBehind;
                this.stageTimeKeys = stageTimeKeys;
                this.activitiesToUse = activitiesToUse;
                this.timeLimitControls = timeLimitControls;

                this.Result = new Column(this.columns);
                this.TimeBehind = new Column(this.columns);
                // Handicap and Eligibility are base-class properties, assigned here so that they
                // take part in this class's sequence.
                this.Handicap = new Column(this.columns);
                this.HandicapResult = new Column(this.columns);
                this.Eligibility = new Column(this.columns);
                // Custom field columns come from the event and are placed between Eligibility and
                // StartWave.
                this.CreateCustomFieldsColumns(eventObj);
                this.StartWave = new Column(this.columns);

                // Each repeating block gets one group per item. For example, 3 stage keys give 3 ×
                // 2 = 6 stage columns, and 2 time-limit controls give 2 × 3 = 6 time-limit
                // columns. An empty array gives a block with no columns.
                this.StageTimes = new RepeatingColumnPattern(this.columns, stageTimeKeys.Length, 2);
                this.Activity = new RepeatingColumnPattern(this.columns, activitiesToUse.Length, 2);
                this.TimeLimits = new RepeatingColumnPattern(this.columns, timeLimitControls.Length, 3);

                this.ExcludedExcess = new Column(this.columns);
                this.LiaisonExcess = new Column(this.columns);
                this.TotalPenalty = new Column(this.columns);
                this.TotalBonus = new Column(this.columns);
            }

            /// <summary>
            /// The setters are private, so the column layout is fixed once the constructor ends; a
            /// new layout needs a new instance.
            /// </summary>
            public Column Result { get; private set; }
            public Column TimeBehind { get; private set; }
            public Column HandicapResult { get; private set; }
            public Column StartWave { get; private set; }
            public RepeatingColumnPattern StageTimes { get; private set; }
            public RepeatingColumnPattern Activity { get; private set; }
            public RepeatingColumnPattern TimeLimits { get; private set; }
            public Column ExcludedExcess { get; private set; }
            public Column LiaisonExcess { get; private set; }
            public Column TotalPenalty { get; private set; }
            public Column TotalBonus { get; private set; }

            /// <summary>
            /// Null when the set was built with no course or class selected; it is passed unchanged
            /// to ResultValue and ResultForDisplay.
            /// </summary>
            public InterimResultSettings InterimResultSettings
            {
                get { return this.interimResultSettings; }
            }

            public bool CanDoTimeBehind
            {
                get { return this.canDoTimeBehind; }
            }

            /// <summary>
            /// Indexed by RepeatPtr in the StageTimes block, so its length must match the repeat
            /// count given to that block in the constructor.
            /// </summary>
            public StageTimeKey[] StageTimeKeys
            {
                get { return this.stageTimeKeys; }
            }

            public String[] ActivitiesToUse
            {
                get { return this.activitiesToUse; }
            }

            /// <summary>
            /// Indexed by RepeatPtr in the TimeLimits block, and each entry's Number is the key
            /// used to look up that control's time-limit stats.
            /// </summary>
            public CourseControl[] TimeLimitControls
            {
                get { return this.timeLimitControls; }
            }

        }
    }
}
