/*
 * Builds a printed results report for an event. For each selected course or class, and optionally
 * for each category within it, results are fetched and turned into a grid group with one row per
 * result; one extra group listing stage penalties is added when any exist. The Groups property
 * drives the work: it calls GetResultsSet per course/class and category, then scans every fetched
 * result to find which courses have time penalties, time bonuses or stage penalties, and only then
 * builds the groups. Each EventResultsGroup decides which columns apply and how they are titled,
 * fonted, sized and aligned, while its nested row class supplies the cell text. Constructor
 * options are held in fields that the nested groups and rows read through PrintJob or the printJob
 * argument; the chief ones are the ExtraColumns flags, the badge and colour standard choices and
 * the next event.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public class PrintEventResults : PrintEventResultsBase
    {
        /// <summary>
        /// Each member is a distinct power of two, so values combine with |. The code tests them
        /// either with &amp; against zero or with HasFlag, which agree for single-bit values. E.g.
        /// ControlTimes | StageTimes is 10: 10 &amp; 2 is 2, so control times are on, while 10
        /// &amp; 4 is 0, so Activities is off.
        /// </summary>
        [Flags]
        public enum ExtraColumns
        {
            NextEventStartTime = 1,
            ControlTimes = 2,
            Activities = 4,
            StageTimes = 8,
            ComplexScoringColumns = 16,
        }

        /// <summary>
        /// Courses or classes to print, in print order; Groups walks this array on every read.
        /// </summary>
        private ICourseClass[] selectedCourseClasses;
        /// <summary>
        /// Passed into EntryEvent.GetResults; the groups use the interim settings returned with
        /// each result set, not this field.
        /// </summary>
        private InterimResultSettings interimResultSettings;
        private ColourStandardsExport colourCalc;
        private ExtraColumns extraColumns;
        /// <summary>
        /// Set only when NextEventStartTime is requested and null otherwise; a null value hides the
        /// next-start column and leaves its cells empty.
        /// </summary>
        private Event nextEvent;

        /// <summary>
        /// Decides whether the course or class name is the first part of each group title.
        /// </summary>
        private bool printCourseClassName;
        /// <summary>
        /// Keyed by class ID. It is filled only in the constructor and read by EventResultsGroup to
        /// build badge standard lines for classes.
        /// </summary>
        private Dictionary<Guid, BadgeCalcHelper.BadgeStandardClass> badgeStandardLookup;

        /// <summary>
        /// Stores the options first, then derives the next event, the title-name rule and the badge
        /// lookup; the shared print options go to the base class.
        /// </summary>
        public PrintEventResults(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool printCompetitorNames, bool newPagePerCourse, int? topN, CategoryResultsFormat categoryResultsFormat, ExtraResultsFormat handicapResultsFormat, EligibilityFieldResult eligibility, ICourseClass[] selectedCourseClasses, InterimResultSettings interimResultSettings, BadgeStandardsExport badgeCalc, ColourStandardsExport colourCalc, ExtraColumns extraColumns)
            : base(application, printJobParameters, eventObj, printFlags, printCompetitorNames, newPagePerCourse, topN, categoryResultsFormat, handicapResultsFormat, eligibility)
        {
            badgeStandardLookup = new Dictionary<Guid, BadgeCalcHelper.BadgeStandardClass>();

            this.selectedCourseClasses = selectedCourseClasses;
            this.interimResultSettings = interimResultSettings;
            this.colourCalc = colourCalc;
            this.extraColumns = extraColumns;

            // The NextEvent lookup runs only when the flag is set, so reports without next start
            // times never resolve a next event.
            if ((this.extraColumns & ExtraColumns.NextEventStartTime) > 0)
            {
                nextEvent = eventObj.CombinedEvent.NextEvent(eventObj);
            }

            // True when more than one course/class is printed or when the event itself has more
            // than one class. E.g. one selected course in an event with three classes still prints
            // names, because 3 > 1.
            printCourseClassName = selectedCourseClasses.Length > 1 || Class.GetClassesForEvent(eventObj).Length > 1;

            // With None the lookup stays empty, so no group gets badge lines. Whether the level is
            // LevelA is passed as a boolean, and AddError collects problems reported while the
            // standards are computed.
            if (badgeCalc != BadgeStandardsExport.None)
            {
                foreach (BadgeCalcHelper.BadgeStandardClass bsc in BadgeCalcHelper.GetBadgeStandards(eventObj, badgeCalc == BadgeStandardsExport.LevelA, AddError))
                {
                    // Dictionary.Add throws when the key is already present, so each class ID must
                    // come back at most once from GetBadgeStandards.
                    this.badgeStandardLookup.Add(bsc.Class.ID, bsc);
                }
            }
        }

        /// <summary>
        /// Fixed bundle of one course/class, with an optional category, its fetched results and the
        /// sources for its breakdown columns. GetResultsSet creates it, Groups reads it, and its
        /// contents are handed on to an EventResultsGroup.
        /// </summary>
        class EventResultsSet
        {
            private ICourseClass courseClass;
            /// <summary>
            /// Null when results are not split by category; Groups then leaves the category label
            /// out of the title.
            /// </summary>
            private CategoryResultsCategories categories;
            /// <summary>
            /// The interim settings returned by GetResults, possibly null. When null, the group
            /// title shows distance and climb instead of an interim legend.
            /// </summary>
            private InterimResultSettings irs;
            private EntryEvent[] results;
            private CourseControl[] controlsToShow;
            private string[] activitiesToPrint;
            private StageTimeKey[] stageTimeKeysToPrint;

            public EventResultsSet(ICourseClass courseClass, CategoryResultsCategories categories, InterimResultSettings irs, EntryEvent[] results, CourseControl[] controlsToShow, string[] activitiesToPrint, StageTimeKey[] stageTimeKeysToPrint)
            {
                this.courseClass = courseClass;
                this.categories = categories;
                this.results = results;
                this.irs = irs;
                this.controlsToShow = controlsToShow;
                this.activitiesToPrint = activitiesToPrint;
                this.stageTimeKeysToPrint = stageTimeKeysToPrint;
            }
            public ICourseClass CourseClass { get { return courseClass; } }
            public CategoryResultsCategories Categories { get { return categories; } }
            public InterimResultSettings InterimResultSettings { get { return irs; } }
            public EntryEvent[] Results { get { return results; } }
            public CourseControl[] ControlsToShow { get { return controlsToShow; } }
            public string[] ActivitiesToPrint { get { return activitiesToPrint; } }
            public StageTimeKey[] StageTimeKeysToPrint { get { return stageTimeKeysToPrint; } }
        }

        /// <summary>
        /// Picks the word used in report titles. A non-competitive sort order takes precedence, so
        /// even a single non-competitive event reads "Times". Otherwise a single event gives
        /// "Results" and a combination of events gives "Event Results".
        /// </summary>
        protected override string ResultsNameForTitles
        {
            get
            {
                if (eventObj.CombinedEvent.NonCompetitiveEventSortOrder.HasValue)
                {
                    return "Times";
                }
                else if (eventObj.CombinedEvent.IsSingleEvent)
                {
                    return "Results";
                }
                else
                {
                    return "Event Results";
                }
            }
        }

        /// <summary>
        /// Fetches one course/class's results, optionally limited to one category, and packages
        /// them with the breakdown column sources. Errors from the fetch go to the print job's
        /// error list rather than stopping the report.
        /// </summary>
        private EventResultsSet GetResultsSet(ICourseClass courseClass, CategoryResultsCategories categories)
        {
            // Stays null unless stage times are requested. The delegate captures courseClass and
            // builds keys from whatever interim settings GetResults passes to it.
            EntryEvent.GetStageTimeKeys getStageTimeKeys = null;
            if (extraColumns.HasFlag(ExtraColumns.StageTimes))
            {
                getStageTimeKeys = delegate (InterimResultSettings resolvedInterimResultSettings)
                {
                    return StageTimeKey.GetKeysSummary(courseClass, resolvedInterimResultSettings);
                };
            }

            // The inline and full booleans come from the handicap and category formats, and
            // control times and activities follow the ExtraColumns flags. Complex scoring columns
            // are requested only when the course uses complex scoring and the
            // ComplexScoringColumns flag is also set.
            EntryEventResults results = EntryEvent.GetResults(courseClass, categories, this.eligibility, topN, this.handicapResultsFormat.Value == ExtraResultsFormat.Inline, categoryResultsFormat.Value == CategoryResultsFormat.Inline, this.handicapResultsFormat.Value == ExtraResultsFormat.Full, interimResultSettings, CalcLegPositions.No, extraColumns.HasFlag(ExtraColumns.ControlTimes), extraColumns.HasFlag(ExtraColumns.Activities), getStageTimeKeys, true, false, null, courseClass.CourseDetails.ComplexScoring && (extraColumns & ExtraColumns.ComplexScoringColumns) > 0, null, null, CompetitiveFlags.Results, null);

            // Errors are collected before the set is built, so they are kept even if a later step
            // uses the results differently.
            base.AddErrors(results.Errors);

            // Starts as an empty array rather than null, because EventResultsGroup adds its length
            // into the breakdown column count and indexes into it.
            CourseControl[] controlsToShow = new CourseControl[0];
            if ((this.extraColumns & ExtraColumns.ControlTimes) > 0)
            {
                // Passes the interim settings returned with the results rather than the field, so
                // the chosen controls and the results rest on the same settings.
                controlsToShow = courseClass.CourseDetails.SplitsReportingCourse(results.InterimResultSettings, false);
            }

            // Activities and stage time keys are taken from what GetResults returned, not read
            // straight from the flags.
            return new EventResultsSet(courseClass, categories, results.InterimResultSettings, results.ReturnValue, controlsToShow, results.Activities, results.StageTimeKeys);
        }

        /// <summary>
        /// Builds the printable groups in three passes. The penalty, bonus and stage-penalty scan
        /// must cover every set before any group is created, because a course's flag can depend on
        /// a result in a later set for the same course, such as another category or another class
        /// on that course.
        /// </summary>
        protected override PrintReportBase.Group[] Groups
        {
            get
            {
                List<EventResultsSet> resultsSets = new List<EventResultsSet>();

                foreach (ICourseClass courseClass in this.selectedCourseClasses)
                {
                    // In full category mode a course/class yields one set per included category,
                    // or none if every category is excluded. Otherwise it yields exactly one set
                    // with null categories.
                    if (categoryResultsFormat.FullCategoryResults())
                    {
                        foreach (CategoryResultsCategories category in CategoryResultsCategories.GetCategories(courseClass))
                        {
                            if (categoryResultsFormat.IncludeCategories(category))
                            {
                                resultsSets.Add(GetResultsSet(courseClass, category));
                            }
                        }
                    }
                    else
                    {
                        resultsSets.Add(GetResultsSet(courseClass, null));
                    }
                }

                // These lists act as sets: Contains is checked before Add, so each course appears
                // at most once. They are keyed by course details, so classes on the same course
                // share the penalty and bonus columns.
                List<Course> pens = new List<Course>();
                List<Course> bons = new List<Course>();
                List<EntryEvent> stagePens = new List<EntryEvent>();
                foreach (var resultsSet in resultsSets)
                {
                    foreach (var result in resultsSet.Results)
                    {
                        // Each result is evaluated at its own set's interim settings, the same
                        // settings its group row uses later.
                        StoredResultAt resultAt = result.GetResultAt(resultsSet.InterimResultSettings);
                        if (resultAt.TotalTimePenalty != TimeSpan.Zero && !pens.Contains(resultsSet.CourseClass.CourseDetails))
                        {
                            pens.Add(resultsSet.CourseClass.CourseDetails);
                        }
                        if (resultAt.TotalTimeBonus != TimeSpan.Zero && !bons.Contains(resultsSet.CourseClass.CourseDetails))
                        {
                            bons.Add(resultsSet.CourseClass.CourseDetails);
                        }
                        // Stage penalties count only on courses that use stages. A result is added
                        // once for each set it appears in.
                        if (resultsSet.CourseClass.CourseDetails.UseStages && StagePenalty.Get(result).Length > 0)
                        {
                            stagePens.Add(result);
                        }
                    }
                }

                List<Group> groups = new List<Group>();
                foreach (var resultsSet in resultsSets)
                {
                    // Entries parameters are computed per group, from that group's results only.
                    SiTimingPrintJobParticipant.EntriesParameters entriesParameters = SiTimingPrintJobParticipant.EntriesParameters.Get(eventObj.CombinedEvent, resultsSet.Results);
                    CourseControl[] timeLimitControls = resultsSet.CourseClass.CourseDetails.TimeLimitControls;

                    // Title parts are joined with " - " in this order: name, handicap name,
                    // eligibility, category label, then either the interim legend or distance and
                    // climb. E.g. a printed name "M21", no handicap or eligibility, category label
                    // "Juniors" and legend "Radio" give "M21 - Juniors - Radio".
                    List<string> titleStrings = new List<string>();
                    if (printCourseClassName)
                    {
                        titleStrings.Add(resultsSet.CourseClass.Name);
                    }
                    if (handicapResultsFormat.Value == ExtraResultsFormat.Inline)
                    {
                        titleStrings.Add(HandicapTypeHelper.HandicapName(resultsSet.CourseClass).ToString());
                    }
                    if (eligibility != null)
                    {
                        titleStrings.Add(eligibility.ToString());
                    }
                    // A category object with an empty category list adds nothing to the title.
                    if (resultsSet.Categories != null && resultsSet.Categories.Categories.Length > 0)
                    {
                        titleStrings.Add(resultsSet.Categories.Label);
                    }

                    if (resultsSet.InterimResultSettings != null)
                    {
                        titleStrings.Add(resultsSet.InterimResultSettings.ControlMasterInterimResultVisit.Legend);
                    }
                    else
                    {
                        // Added only when non-empty, so a course without distance or climb gets no
                        // trailing separator.
                        string measurements = MeasurementsHelper.MeasurementsToString(resultsSet.CourseClass.CourseDetails.Distance, resultsSet.CourseClass.CourseDetails.Climb);
                        if (!string.IsNullOrEmpty(measurements))
                        {
                            titleStrings.Add(measurements);
                        }
                    }

                    // The last two arguments tell the group whether any result on this course had
                    // a nonzero penalty or bonus; this decides whether those columns appear.
                    groups.Add(new EventResultsGroup(this, string.Join(" - ", titleStrings.ToArray()), entriesParameters, resultsSet.CourseClass, resultsSet.Results, resultsSet.InterimResultSettings, resultsSet.ControlsToShow, resultsSet.StageTimeKeysToPrint, resultsSet.ActivitiesToPrint, timeLimitControls, pens.Contains(resultsSet.CourseClass.CourseDetails), bons.Contains(resultsSet.CourseClass.CourseDetails)));
                }

                // The penalties group comes after all result groups and is added only when at
                // least one stage penalty was found.
                if (stagePens.Count > 0)
                {
                    EntryEvent[] stagePensArray = stagePens.ToArray();
                    groups.Add(new EventResultsPenaltiesGroup(this, SiTimingPrintJobParticipant.EntriesParameters.Get(eventObj.CombinedEvent, stagePensArray), stagePensArray));
                }

                return groups.ToArray();
            }
        }

        /// <summary>
        /// One printed grid for a single results set. The constructor fixes which columns exist and
        /// precomputes the award standard lines. The overrides decide, for each column number,
        /// whether it applies and how it is titled, aligned and sized, and EventResultsGroupRow
        /// fills each cell.
        /// </summary>
        private class EventResultsGroup : EventResultsBaseGroup<PrintEventResults>
        {
            /// <summary>
            /// Kinds of data in the breakdown. Its repeats are laid out as all control columns
            /// first, then stage times, then activities, then time-limit controls.
            /// </summary>
            private enum BreakdownColumnType
            {
                Controls,
                StageTime,
                Activity,
                TimeLimit
            }

            /// <summary>
            /// Result of mapping a breakdown repeat index: the kind, and a zero-based index into
            /// that kind's own array.
            /// </summary>
            private class BreakdownColumnTypeAndColumnNumber
            {
                public BreakdownColumnTypeAndColumnNumber(BreakdownColumnType type, int number)
                {
                    this.Type = type;
                    this.Number = number;
                }

                public BreakdownColumnType Type { get; private set; }
                public int Number { get; private set; }
            }

            protected ICourseClass courseClass;
            private InterimResultSettings irs;
            private CourseControl[] controlsToShow;
            private StageTimeKey[] stageTimeKeys;
            private string[] activitiesToPrint;
            private CourseControl[] timeLimitControls;
            /// <summary>
            /// Starts from the Groups scan, but the constructor forces both flags false when
            /// complex scoring columns are in use and the group has results.
            /// </summary>
            private bool anyPenalties;
            private bool anyBonuses;
            /// <summary>
            /// Copied from the course details; it alone decides whether the Award column applies.
            /// </summary>
            private bool gotAwards;

            /// <summary>
            /// Lines printed under the group title: badge lines first, then colour standard lines.
            /// </summary>
            private string[] awardLevelLines;
            /// <summary>
            /// Titles of the complex scoring columns, taken from the first result. Empty when
            /// complex columns are off or the group has no results, which leaves the
            /// ComplexScoringColumns pattern with no repeats.
            /// </summary>
            private ExportColumnForPublishing[] complexScoringTitles;

            /// <summary>
            /// Each property holds one column; ColumnApplies, ColumnValue and the other overrides
            /// compare its Number with the column number they are asked about.
            /// </summary>
            private Column TeamName { get; set; }
            private RepeatingColumnPattern Breakdown { get; set; }
            private RepeatingColumnPattern ComplexScoringColumns { get; set; }
            private Column TotalTimePenalty { get; set; }
            private Column TotalTimeBonus { get; set; }
            private Column Points { get; set; }
            private Column Laps { get; set; }
            private Column LastLocation { get; set; }
            private Column Award { get; set; }
            private Column Handicap { get; set; }
            private Column HandicapResult { get; set; }
            private Column NextEventStart { get; set; }

            public EventResultsGroup(PrintEventResults printJob, string title, SiTimingPrintJobParticipant.EntriesParameters entriesParameters, ICourseClass courseClass, EntryEvent[] results, InterimResultSettings irs, CourseControl[] controlsToShow, StageTimeKey[] stageTimeKeys, string[] activitiesToPrint, CourseControl[] timeLimitControls, bool anyPenalties, bool anyBonuses)
                : base(printJob, title, entriesParameters, courseClass is Course, results)
            {
                this.courseClass = courseClass;
                this.irs = irs;
                this.controlsToShow = controlsToShow;
                this.stageTimeKeys = stageTimeKeys;
                this.activitiesToPrint = activitiesToPrint;
                this.timeLimitControls = timeLimitControls;

                this.results = results;
                this.anyPenalties = anyPenalties;
                this.anyBonuses = anyBonuses;

                // Copied from the course details; ColumnApplies uses it to show or hide the Award
                // column.
                this.gotAwards = courseClass.CourseDetails.GotAwards;

                // Badge lines are added only for Class objects found in the lookup, so a Course
                // group never gets them. Every BadgeStandard value is tried, and only those with a
                // time are printed, as the formatted enum name, a colon and the elapsed time.
                List<string> awardLevels = new List<string>();
                if (this.courseClass is Class && printJob.badgeStandardLookup.ContainsKey(courseClass.ID))
                {
                    BadgeCalcHelper.BadgeStandardClass badgeStandardClass = printJob.badgeStandardLookup[courseClass.ID];
                    foreach (BadgeCalcHelper.BadgeStandard badgeStandard in Enum.GetValues(typeof(BadgeCalcHelper.BadgeStandard)))
                    {
                        TimeSpan? badgeTime = badgeStandardClass.GetBadgeTime(badgeStandard);
                        if (badgeTime.HasValue)
                        {
                            awardLevels.Add(badgeStandard.ToString().FormatEnumName() + ": " + PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, badgeTime));
                        }
                    }
                }

                // Colour standards apply to courses and classes alike and are computed from this
                // group's results. A null standard adds no lines, and the separate men's and
                // women's option is passed as a boolean.
                if (printJob.colourCalc != ColourStandardsExport.None)
                {
                    ColourCalcHelper.ColourStandard colourStandard = ColourCalcHelper.GetStandardCourse(courseClass, printJob.colourCalc == ColourStandardsExport.SeparateMensAndWomensStandards, results);
                    if (colourStandard != null)
                    {
                        foreach (ColourCalcHelper.StandardType standardType in Enum.GetValues(typeof(ColourCalcHelper.StandardType)))
                        {
                            TimeSpan? t = colourStandard.GetTime(standardType);
                            if (t.HasValue)
                            {
                                // Each standard type with a time becomes one line, named by the
                                // standard and formatted as elapsed time.
                                awardLevels.Add(colourStandard.Name(standardType) + ": " + PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, t));
                            }
                        }
                    }
                }

                this.awardLevelLines = awardLevels.ToArray();

                TeamName = new Column(this.columns);
                // One breakdown repeat per control, stage time key, activity and time-limit
                // control; e.g. 3 controls, 2 stage keys, 1 activity and 2 time-limit controls
                // give 8 repeats. The members below treat PatternPtr 0 as the value cell and any
                // other PatternPtr as a position cell.
                Breakdown = new RepeatingColumnPattern(this.columns, controlsToShow.Length + stageTimeKeys.Length + activitiesToPrint.Length + timeLimitControls.Length, patternItemsBefore: 2);
                complexScoringTitles = new ExportColumnForPublishing[0];
                // The first result is read only when the group has results. A null answer from the
                // course is replaced by an empty array.
                if (courseClass.CourseDetails.ComplexScoring && (printJob.extraColumns & PrintEventResults.ExtraColumns.ComplexScoringColumns) > 0)
                {
                    // Complex scoring we calculate our own penalty and bonus columns
                    if (results.Length > 0)
                    {
                        this.anyPenalties = false;
                        this.anyBonuses = false;
                        complexScoringTitles = courseClass.CourseDetails.GetComplexScoringResultExportColumnsForPublishing(ComplexScoringConfig.ExportTypes.Print, results[0]) ?? new ExportColumnForPublishing[0];
                    }
                }
                // Always created, even with zero repeats, so other members can call
                // ContainsColumnNo on it without checking for null.
                ComplexScoringColumns = new RepeatingColumnPattern(this.columns, complexScoringTitles.Length, patternItemsBefore: 2);

                // These single columns are created after the two repeating patterns. Time and
                // Behind are assigned here although the base group declares them, and
                // CompetitorNames is created last.
                TotalTimePenalty = new Column(this.columns);
                TotalTimeBonus = new Column(this.columns);
                Points = new Column(this.columns);
                Laps = new Column(this.columns);
                LastLocation = new Column(this.columns);
                Time = new Column(this.columns);
                Behind = new Column(this.columns);
                Award = new Column(this.columns);
                Handicap = new Column(this.columns);
                HandicapResult = new Column(this.columns);
                NextEventStart = new Column(this.columns);

                CompetitorNames = new Column(this.columns);
            }

            /// <summary>
            /// Base titles followed by one full-width, left-aligned line per award standard, in the
            /// order awardLevelLines was built.
            /// </summary>
            public override PrintJobBase.Item[][] Titles
            {
                get
                {
                    List<PrintJobBase.Item[]> list = new List<PrintJobBase.Item[]>(base.Titles);

                    foreach (string awardLevel in awardLevelLines)
                    {
                        list.Add(PrintJobBase.Item.CreateFullWidthText(PrintJob.GridFont, awardLevel, Base.Alignment.Left, false));
                    }

                    return list.ToArray();
                }
            }

            /// <summary>
            /// One grid row for one result. The result is evaluated once, in the constructor, at
            /// the group's interim settings, and every cell reads that snapshot.
            /// </summary>
            class EventResultsGroupRow : EventResultsBaseGroupRow<EventResultsGroup>
            {
                private StoredResultAt resultAt;
                /// <summary>
                /// Filled only when the course uses complex scoring and the flag is set. If it is
                /// null for any reason, every complex cell in the row prints empty.
                /// </summary>
                private ExportColumnForPublishing[] complexScoringRow;

                public EventResultsGroupRow(EventResultsGroup group, EntryEvent result)
                    : base(group, result)
                {
                    resultAt = result.GetResultAt(base.Group.irs);
                    if (base.Group.courseClass.CourseDetails.ComplexScoring && (PrintJob.extraColumns & PrintEventResults.ExtraColumns.ComplexScoringColumns) > 0)
                    {
                        complexScoringRow = base.Group.courseClass.CourseDetails.GetComplexScoringResultExportColumnsForPublishing(ComplexScoringConfig.ExportTypes.Print, result);
                    }
                }

                /// <summary>
                /// Finds the cumulative time at the breakdown control with index controlsToShowPtr.
                /// It scans this result's splits for the first one whose course control number
                /// equals that control's number, skipping splits whose published sequence is "*",
                /// and returns null when none matches.
                /// </summary>
                private SplitTotalTime GetSplitTotalTime(int controlsToShowPtr)
                {
                    foreach (StoredSplit split in resultAt.Splits)
                    {
                        if (split.CourseControlNumber.HasValue && split.PublishedSequence != "*" && split.CourseControlNumber.Value == base.Group.controlsToShow[controlsToShowPtr].Number)
                        {
                            return result.GetSplitTotalTime(split);
                        }
                    }
                    return null;
                }

                /// <summary>
                /// Supplies the position for a breakdown position cell. The repeat index is first
                /// mapped to a kind and local index; a control with no matching split has no
                /// position.
                /// </summary>
                protected override Position GetRepeatingColumnPosition(int repeatPtr)
                {
                    BreakdownColumnTypeAndColumnNumber btcn = base.Group.GetBreakdownColumnTypeAndColumnNumber(repeatPtr);

                    switch (btcn.Type)
                    {
                        case BreakdownColumnType.Controls:
                            SplitTotalTime splitTotalTime = GetSplitTotalTime(btcn.Number);
                            if (splitTotalTime != null)
                            {
                                return splitTotalTime.Position;
                            }
                            return null;
                        case BreakdownColumnType.StageTime:
                            // Stage and activity positions are read from the result at the stage
                            // key or activity name for that repeat; time-limit positions are keyed
                            // by the control's number.
                            return result.StageTimes.GetPosition(base.Group.stageTimeKeys[btcn.Number]);
                        case BreakdownColumnType.Activity:
                            ActivityTime activityTime = result.GetActivityTime(base.Group.activitiesToPrint[btcn.Number]);
                            return activityTime.Position;
                        case BreakdownColumnType.TimeLimit:
                            TimeLimitStats timeLimitStats = result.GetTimeLimitStats(base.Group.timeLimitControls[btcn.Number].Number);
                            return timeLimitStats.Position;
                        default:
                            return null;
                    }
                }

                /// <summary>
                /// Turns a column number into cell text. The two repeating patterns are checked
                /// first by range, then the single columns by exact number, and anything unmatched
                /// falls back to the base row.
                /// </summary>
                public override string ColumnValue(int colNo)
                {
                    if (base.Group.Breakdown.ContainsColumnNo(colNo))
                    {
                        // Breakdown column
                        RepeatingColumnPattern.Pointers ptr = base.Group.Breakdown.GetPointersFromColumnNumber(colNo);
                        BreakdownColumnTypeAndColumnNumber btcn = base.Group.GetBreakdownColumnTypeAndColumnNumber(ptr.RepeatPtr);
                        // Value cells are built here; position cells in the breakdown are left to
                        // the base row implementation.
                        if (ptr.PatternPtr == 0)
                        {
                            switch (btcn.Type)
                            {
                                case BreakdownColumnType.Controls:
                                    SplitTotalTime splitTotalTime = GetSplitTotalTime(btcn.Number);
                                    // Empty when the control has no matching split or the split
                                    // carries no total time.
                                    if (splitTotalTime != null && splitTotalTime.TotalTime != null)
                                    {
                                        return result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, splitTotalTime.TotalTime);
                                    }
                                    return null;
                                case BreakdownColumnType.StageTime:
                                    return result.StageTimes.ResultForDisplay(base.Group.stageTimeKeys[btcn.Number]);
                                case BreakdownColumnType.Activity:
                                    ActivityTime activityTime = result.GetActivityTime(base.Group.activitiesToPrint[btcn.Number]);
                                    // An activity without a total time prints an empty string
                                    // rather than null.
                                    if (activityTime.TotalTime == null)
                                    {
                                        return string.Empty;
                                    }
                                    return result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, activityTime.TotalTime);
                                case BreakdownColumnType.TimeLimit:
                                    TimeLimitStats timeLimitStats = result.GetTimeLimitStats(base.Group.timeLimitControls[btcn.Number].Number);
                                    // Prints the net score, score minus penalty: e.g. score 50 and
                                    // penalty 10 print "40". When a time was taken it follows
                                    // after a space.
                                    string stats = (timeLimitStats.Score - timeLimitStats.Penalty).ToString();
                                    if (timeLimitStats.TimeTaken != null)
                                    {
                                        stats += " " + result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeLimitStats.TimeTaken.Value);
                                    }
                                    return stats;
                                default:
                                    return null;
                            }
                        }
                        else
                        {
                            return base.ColumnValue(colNo);
                        }
                    }
                    else if (base.Group.ComplexScoringColumns.ContainsColumnNo(colNo))
                    {
                        // A row without complex scoring data prints empty cells in every complex
                        // column.
                        if (complexScoringRow == null)
                        {
                            return string.Empty;
                        }

                        RepeatingColumnPattern.Pointers ptr = base.Group.ComplexScoringColumns.GetPointersFromColumnNumber(colNo);
                        if (ptr.PatternPtr == 0)
                        {
                            // The values of one complex column are stacked in one cell, separated
                            // by CRLF; position cells are joined the same way, one formatted
                            // position per line.
                            return string.Join("\r\n", complexScoringRow[ptr.RepeatPtr].Values);
                        }
                        else
                        {
                            return complexScoringRow[ptr.RepeatPtr].Positions.GenericJoin("\r\n", position => FormatPositionForRepeatingColumns(position));
                        }
                    }
                    else if (colNo == base.Group.Category.Number)
                    {
                        // InlinePositionValue combines the base category text with the category
                        // position according to the category results format.
                        return InlinePositionValue(PrintJob.categoryResultsFormat.Value, base.ColumnValue(colNo), result.CategoryPosition);
                    }
                    else if (colNo == base.Group.Position.Number)
                    {
                        // With GermanBodge set, a disqualified result shows its disqualification
                        // reason in place of the position.
                        if (PrintJob.GermanBodge && resultAt.Disq)
                        {
                            return resultAt.DisqReason;
                        }

                        return base.ColumnValue(colNo);
                    }
                    else if (colNo == base.Group.TeamName.Number)
                    {
                        return result.RelayTeam.TeamName;
                    }
                    else if (colNo == base.Group.TotalTimePenalty.Number)
                    {
                        // A zero penalty or bonus prints empty rather than a zero time.
                        if (resultAt.TotalTimePenalty != TimeSpan.Zero)
                        {
                            return result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.TotalTimePenalty);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else if (colNo == base.Group.TotalTimeBonus.Number)
                    {
                        if (resultAt.TotalTimeBonus != TimeSpan.Zero)
                        {
                            return result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.TotalTimeBonus);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else if (colNo == base.Group.Points.Number)
                    {
                        // Points and laps are formatted by the course details from the snapshot's
                        // final score and laps score.
                        return base.Group.courseClass.CourseDetails.FormatPoints(resultAt.FinalScore, false);
                    }
                    else if (colNo == base.Group.Laps.Number)
                    {
                        return base.Group.courseClass.CourseDetails.FormatLaps(resultAt.LapsScore);
                    }
                    else if (colNo == base.Group.LastLocation.Number)
                    {
                        // Empty when there is no last split with interim results; otherwise that
                        // control's short name.
                        if (resultAt.LastSplitInterimResults == null)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return resultAt.LastSplitInterimResults.Value.ControlNameShort;
                        }
                    }
                    else if (colNo == base.Group.Time.Number)
                    {
                        // The result time is computed from the group's interim settings and this
                        // row's snapshot.
                        return result.ResultTime(base.Group.irs, resultAt).FormatString;
                    }
                    else if (colNo == base.Group.Award.Number)
                    {
                        return AwardLevel.GetAwardLevel(result);
                    }
                    else if (colNo == base.Group.Handicap.Number)
                    {
                        // A missing handicap prints as empty text, but it still goes through
                        // InlinePositionValue together with the handicap position.
                        string handicap = result.Entry.Handicap != null ? result.Entry.Handicap.Value.ToString() : string.Empty;
                        return InlinePositionValue(PrintJob.handicapResultsFormat.Value, handicap, result.HandicapPosition);
                    }
                    else if (colNo == base.Group.HandicapResult.Number)
                    {
                        ResultForCombination resultForCombination = result.ResultForCombination(true, base.Group.irs);
                        // A null combination result prints empty.
                        if (resultForCombination == null)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return resultForCombination.Representation(false);
                        }
                    }
                    else if (colNo == base.Group.NextEventStart.Number)
                    {
                        // Stays empty unless all of these hold: a next event exists, it yields at
                        // least one key, this entry has a record in that event under the first
                        // key, and that record has a start list time. The time is then formatted
                        // as a time of day by the next event.
                        string nextTime = string.Empty;
                        if (PrintJob.nextEvent != null)
                        {
                            var nextEventKeys = EntryEventKey.GetKeys(new Event[] { PrintJob.nextEvent });
                            if (nextEventKeys.Length > 0)
                            {

                                var nextEventObj = EntryEvent.GetForEntryMaster(result.Entry, nextEventKeys[0]);
                                if (nextEventObj != null)
                                {
                                    if (nextEventObj.StartListTime != null)
                                    {
                                        nextTime = PrintJob.nextEvent.FormatTimespanTimeOfDay(TimeFormatType.Display, nextEventObj.StartListTime);
                                    }
                                }
                            }
                        }
                        return nextTime;
                    }
                    else
                    {
                        return base.ColumnValue(colNo);
                    }
                }

                /// <summary>
                /// Uses the first-place font for a complex scoring position cell only when that
                /// column has exactly one rank legend and this result's first position is a result
                /// in first place. All other cells use the base font.
                /// </summary>
                protected override Font ColumnFontCell(int columnNo)
                {
                    if (base.Group.ComplexScoringColumns.ContainsColumnNo(columnNo))
                    {
                        RepeatingColumnPattern.Pointers ptr = base.Group.ComplexScoringColumns.GetPointersFromColumnNumber(columnNo);
                        if (ptr.PatternPtr == 1 && complexScoringRow != null && complexScoringRow[ptr.RepeatPtr].RankLegends.Length == 1)
                        {
                            var p = complexScoringRow[ptr.RepeatPtr].Positions[0];
                            if (p != null && p.GotResult && p.PositionOrdinal == 1)
                            {
                                return PrintJob.GridFontFirst;
                            }
                        }
                    }
                    return base.ColumnFontCell(columnNo);
                }
            }

            /// <summary>
            /// Maps a breakdown repeat index to its kind and local index, in the fixed order
            /// controls, stage times, activities, time limits. E.g. with 3 controls, 2 stage keys,
            /// 1 activity and 2 time limits: 1 gives Controls 1, 4 gives StageTime 1, 5 gives
            /// Activity 0, and 7 gives TimeLimit 1. repeatPtr must be below the total of the four
            /// lengths.
            /// </summary>
            BreakdownColumnTypeAndColumnNumber GetBreakdownColumnTypeAndColumnNumber(int repeatPtr)
            {
                if (repeatPtr < controlsToShow.Length)
                {
                    // Controls
                    return new BreakdownColumnTypeAndColumnNumber(BreakdownColumnType.Controls, repeatPtr);
                }
                else if (repeatPtr < controlsToShow.Length + stageTimeKeys.Length)
                {
                    // Stages
                    return new BreakdownColumnTypeAndColumnNumber(BreakdownColumnType.StageTime, repeatPtr - controlsToShow.Length);
                }
                else if (repeatPtr < controlsToShow.Length + stageTimeKeys.Length + activitiesToPrint.Length)
                {
                    // Activities
                    return new BreakdownColumnTypeAndColumnNumber(BreakdownColumnType.Activity, repeatPtr - controlsToShow.Length - stageTimeKeys.Length);
                }
                else
                {
                    // TimeLimit controls
                    return new BreakdownColumnTypeAndColumnNumber(BreakdownColumnType.TimeLimit, repeatPtr - controlsToShow.Length - stageTimeKeys.Length - activitiesToPrint.Length);

                }
            }

            /// <summary>
            /// Decides for each column whether it appears in this group; columns not matched here
            /// defer to the base group.
            /// </summary>
            protected override bool ColumnApplies(int colNo)
            {
                if (Breakdown.ContainsColumnNo(colNo))
                {
                    RepeatingColumnPattern.Pointers ptr = Breakdown.GetPointersFromColumnNumber(colNo);
                    // Breakdown value cells always apply.
                    if (ptr.PatternPtr == 0)
                    {
                        return true;
                    }
                    else
                    {
                        BreakdownColumnTypeAndColumnNumber btcn = GetBreakdownColumnTypeAndColumnNumber(ptr.RepeatPtr);
                        // Stage time positions follow each key's ShowPositions setting. Positions
                        // for controls, activities and time limits appear only when the combined
                        // event has no non-competitive sort order.
                        switch (btcn.Type)
                        {
                            case BreakdownColumnType.StageTime:
                                return stageTimeKeys[btcn.Number].ShowPositions;
                        }
                        return this.courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder == null;
                    }
                }
                else if (ComplexScoringColumns.ContainsColumnNo(colNo))
                {
                    // Complex scoring columns
                    RepeatingColumnPattern.Pointers ptr = ComplexScoringColumns.GetPointersFromColumnNumber(colNo);
                    if (ptr.PatternPtr == 0)
                    {
                        return true;
                    }
                    else
                    {
                        // Complex position columns need a competitive event and at least one rank
                        // legend in that column's title.
                        return this.courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder == null && complexScoringTitles[ptr.RepeatPtr].RankLegends.Length > 0;
                    }
                }
                else if (colNo == this.Position.Number)
                {
                    return PrintJob.eventObj.CombinedEvent.NonCompetitiveEventSortOrder == null;
                }
                else if (colNo == this.TeamName.Number)
                {
                    // Team names appear only for relay events.
                    return courseClass.Event.IsRelay;
                }
                else if (colNo == this.TotalTimePenalty.Number)
                {
                    // Penalty and bonus columns follow the flags passed in, as adjusted by the
                    // constructor.
                    return anyPenalties;
                }
                else if (colNo == this.TotalTimeBonus.Number)
                {
                    return anyBonuses;
                }
                else if (colNo == this.Points.Number)
                {
                    return this.courseClass.CourseDetails.ResultMethod == ResultMethod.Points;
                }
                else if (colNo == this.Laps.Number)
                {
                    // Laps show for lap-based results, and also for interim results on courses
                    // that have lap controls.
                    return this.courseClass.CourseDetails.ResultMethod == ResultMethod.Laps || (this.courseClass.CourseDetails.GotLapControls && irs != null);
                }
                else if (colNo == this.LastLocation.Number)
                {
                    return InterimResultSettings.ShowLastLocation(irs, this.courseClass.CourseDetails.ResultMethod);
                }
                else if (colNo == this.Time.Number)
                {
                    // On points courses Time is hidden unless points draws are resolved by time;
                    // every other result method shows it.
                    return this.courseClass.CourseDetails.ResultMethod != ResultMethod.Points || this.courseClass.CourseDetails.PointsOptions.DrawResolution == CourseConfig.PointsDrawResolution.Time;
                }
                else if (colNo == this.Behind.Number)
                {
                    // The course details decide whether time behind can be shown, told whether
                    // interim settings are in use.
                    return this.courseClass.CourseDetails.CanDoTimeBehind(irs != null);
                }
                else if (colNo == this.Award.Number)
                {
                    return this.gotAwards;
                }
                else if (colNo == this.Handicap.Number)
                {
                    // The handicap and handicap result columns share one condition.
                    return HandicapTypeHelper.HandicapResultsApply(this.courseClass) != HandicapTypeHelper.HandicapResultType.None;
                }
                else if (colNo == this.HandicapResult.Number)
                {
                    return HandicapTypeHelper.HandicapResultsApply(this.courseClass) != HandicapTypeHelper.HandicapResultType.None;
                }
                else if (colNo == this.NextEventStart.Number)
                {
                    // Depends on the next event found by the print job constructor, so it never
                    // applies when NextEventStartTime was not requested.
                    return PrintJob.nextEvent != null;
                }

                return base.ColumnApplies(colNo);
            }

            /// <summary>
            /// Gives the result font to the column holding the ranking result for the course's
            /// result method: Time for time, Points for points, Laps for laps. Any other method
            /// highlights no column.
            /// </summary>
            protected override Font ColumnFontCell(int colNo)
            {
                bool isResultColumn = false;
                if (courseClass.CourseDetails.ResultMethod == ResultMethod.Time) isResultColumn = colNo == this.Time.Number;
                else if (courseClass.CourseDetails.ResultMethod == ResultMethod.Points) isResultColumn = colNo == this.Points.Number;
                else if (courseClass.CourseDetails.ResultMethod == ResultMethod.Laps) isResultColumn = colNo == this.Laps.Number;

                if (isResultColumn)
                {
                    return PrintJob.GridFontResult;
                }

                return base.ColumnFontCell(colNo);
            }

            /// <summary>
            /// Breakdown values align right and their positions left. Complex values take their
            /// title's alignment and their positions align left. The listed single columns align
            /// right, and everything else uses the base alignment.
            /// </summary>
            protected override Alignment ColumnAlign(int colNo)
            {
                if (Breakdown.ContainsColumnNo(colNo))
                {
                    RepeatingColumnPattern.Pointers ptr = Breakdown.GetPointersFromColumnNumber(colNo);
                    if (ptr.PatternPtr == 0)
                    {
                        return Alignment.Right;
                    }
                    return Alignment.Left;
                }
                if (ComplexScoringColumns.ContainsColumnNo(colNo))
                {
                    RepeatingColumnPattern.Pointers ptr = ComplexScoringColumns.GetPointersFromColumnNumber(colNo);
                    if (ptr.PatternPtr == 0)
                    {
                        return complexScoringTitles[ptr.RepeatPtr].Alignment;
                    }
                    return Alignment.Left;
                }
                if (colNo == TotalTimePenalty.Number || colNo == TotalTimeBonus.Number || colNo == Points.Number || colNo == Laps.Number || colNo == LastLocation.Number || colNo == Award.Number || colNo == Handicap.Number || colNo == HandicapResult.Number || colNo == NextEventStart.Number)
                {
                    return Alignment.Right;
                }
                return base.ColumnAlign(colNo);
            }

            /// <summary>
            /// Complex value columns take their maximum width from their title and the Time column
            /// is capped at 70; all others use the base group's limit.
            /// </summary>
            protected override int? ColumnMaxWidth(int columnNo)
            {
                if (ComplexScoringColumns.ContainsColumnNo(columnNo)) {
                    var ptr = ComplexScoringColumns.GetPointersFromColumnNumber(columnNo);
                    if (ptr.PatternPtr == 0) {
                        return complexScoringTitles[ptr.RepeatPtr].PrintMaxWidth;
                    } else {
                        return base.ColumnMaxWidth(columnNo);
                    }
                }
                if (columnNo == Time.Number)
                {
                    return 70;
                }
                return base.ColumnMaxWidth(columnNo);
            }

            /// <summary>
            /// Breakdown value columns are titled by what they show: the short control name for
            /// controls and time-limit controls, the stage key's title, or the activity name. Their
            /// position cells take the base title.
            /// </summary>
            protected override string ColumnTitle(int colNo)
            {
                if (Breakdown.ContainsColumnNo(colNo))
                {
                    RepeatingColumnPattern.Pointers ptr = Breakdown.GetPointersFromColumnNumber(colNo);
                    if (ptr.PatternPtr > 0)
                    {
                        return base.ColumnTitle(colNo);
                    }
                    BreakdownColumnTypeAndColumnNumber btcn = GetBreakdownColumnTypeAndColumnNumber(ptr.RepeatPtr);
                    switch (btcn.Type)
                    {
                        case BreakdownColumnType.Controls:
                            return PrintJob.eventObj.ControlNamingModel.CourseControlNameShort(controlsToShow[btcn.Number]);
                        case BreakdownColumnType.StageTime:
                            return stageTimeKeys[btcn.Number].Title;
                        case BreakdownColumnType.Activity:
                            return activitiesToPrint[btcn.Number];
                        case BreakdownColumnType.TimeLimit:
                            return PrintJob.eventObj.ControlNamingModel.CourseControlNameShort(timeLimitControls[btcn.Number]);
                        default:
                            return string.Empty;
                    }
                }
                if (ComplexScoringColumns.ContainsColumnNo(colNo))
                {
                    RepeatingColumnPattern.Pointers ptr = ComplexScoringColumns.GetPointersFromColumnNumber(colNo);
                    if (ptr.PatternPtr == 0)
                    {
                        return complexScoringTitles[ptr.RepeatPtr].Title;
                    }
                    // Every complex position column shares the title "Pos".
                    return "Pos";
                }
                if (colNo == TeamName.Number)
                {
                    return "Team Name";
                }
                if (colNo == TotalTimePenalty.Number)
                {
                    return "Penalty";
                }
                if (colNo == TotalTimeBonus.Number)
                {
                    return "Bonus";
                }
                if (colNo == Points.Number)
                {
                    return "Score";
                }
                if (colNo == Laps.Number)
                {
                    return "Laps";
                }
                if (colNo == LastLocation.Number)
                {
                    return "CP";
                }
                if (colNo == Time.Number)
                {
                    // When activity columns are present, the total time column is titled
                    // "Overall", which separates it from the per-activity times.
                    if (activitiesToPrint.Length > 0)
                    {
                        return "Overall";
                    }
                    return base.ColumnTitle(colNo);
                }
                if (colNo == Award.Number)
                {
                    return "Award";
                }
                if (colNo == Handicap.Number)
                {
                    return HandicapTypeHelper.HandicapName(courseClass);
                }
                if (colNo == HandicapResult.Number)
                {
                    // The handicap result title is the handicap name, a space, then the title for
                    // the course's result method.
                    return HandicapTypeHelper.HandicapName(courseClass) + " " + ResultMethodHelper.ResultTitle(courseClass.CourseDetails.ResultMethod);
                }
                if (colNo == NextEventStart.Number)
                {
                    return "Start " + PrintJob.nextEvent.Name;
                }

                return base.ColumnTitle(colNo);
            }

            /// <summary>
            /// The breakdown columns are the set kept together; complex scoring columns are not.
            /// </summary>
            protected override RepeatingColumnPattern RepeatingColumnsKeepTogether
            {
                get { return Breakdown; }
            }

            /// <summary>
            /// Defines which columns should have 'overall' colouring in printing.
            /// </summary>
            protected override int[] OverallCols
            {
                get
                {
                    // Adds the penalty and bonus columns to the base list, so they get the same
                    // overall colouring.
                    return new List<int>(base.OverallCols) { TotalTimePenalty.Number, TotalTimeBonus.Number }.ToArray();
                }
            }

            /// <summary>
            /// One row per result, in the order GetResults returned them, built afresh on each
            /// read.
            /// </summary>
            protected override Group.GroupRow[] Rows
            {
                get
                {
                    List<Group.GroupRow> rows = new List<Group.GroupRow>();
                    foreach (EntryEvent result in results)
                    {
                        rows.Add(new EventResultsGroupRow(this, result));
                    }
                    return rows.ToArray();
                }
            }
        }

        /// <summary>
        /// Separate grid titled "Penalties" listing stage penalties, with one row per penalty
        /// rather than per result.
        /// </summary>
        class EventResultsPenaltiesGroup : SiTimingPrintJobParticipant.ParticipantGroup<PrintEventResults>
        {
            private SiTimingPrintJobParticipant.EntriesParameters entriesParameters;
            private EntryEvent[] resultsWithPenalties;

            private Column PenaltyValue { get; set; }
            private Column PenaltyDescription { get; set; }

            /// <summary>
            /// The bib label and the competitor-name option come from the print job; the maximum
            /// competitor count comes from entries parameters computed over the results with
            /// penalties.
            /// </summary>
            public EventResultsPenaltiesGroup(PrintEventResults printJob, SiTimingPrintJobParticipant.EntriesParameters entriesParameters, EntryEvent[] resultsWithPenalties)
                : base(printJob, "Penalties", EntryEvent.BibNumberTypeLabel(printJob.eventObj, true), printJob.printCompetitorNames, entriesParameters.MaxCompetitors)
            {
                this.entriesParameters = entriesParameters;
                this.resultsWithPenalties = resultsWithPenalties;

                // The basic participant columns are created first, then penalty value and
                // description, then competitor names.
                CreateBasicColumns();
                PenaltyValue = new Column(this.columns);
                PenaltyDescription = new Column(this.columns);
                CompetitorNames = new Column(this.columns);
            }

            /// <summary>
            /// One row for one stage penalty of one result; club, country and display names are
            /// passed to the base participant row.
            /// </summary>
            class EventResultsPenaltiesGroupRow : SiTimingPrintJobParticipant.ParticipantGroup<PrintEventResults>.ParticipantGroupRow<EventResultsPenaltiesGroup>
            {
                private EntryEvent entry;
                private StagePenalty penalty;

                public EventResultsPenaltiesGroupRow(EventResultsPenaltiesGroup group, EntryEvent entry, StagePenalty penalty)
                    : base(group, entry.Club, entry.Country, entry.Entry.CompetitorNamesForDisplay)
                {
                    this.entry = entry;
                    this.penalty = penalty;
                }

                public override string ColumnValue(int colNo)
                {
                    if (colNo == base.Group.BibNumber.Number)
                    {
                        return entry.BibNumberForDisplay(true).Number;
                    }
                    if (colNo == base.Group.Name.Number)
                    {
                        return entry.Entry.NameForDisplay;
                    }
                    if (colNo == base.Group.Category.Number)
                    {
                        return entry.Entry.Category;
                    }
                    if (colNo == base.Group.PenaltyValue.Number)
                    {
                        // The penalty value is formatted as elapsed time by the combined event.
                        return PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, penalty.Value);
                    }
                    if (colNo == base.Group.PenaltyDescription.Number)
                    {
                        // Details are the stage name and the penalty description joined by ": ".
                        return penalty.StageName + ": " + penalty.Description;
                    }
                    return base.ColumnValue(colNo);
                }
            }

            protected override bool ColumnApplies(int colNo)
            {
                if (colNo == Category.Number)
                {
                    // The category column appears only when the combined event has a category
                    // type.
                    return this.PrintJob.eventObj.CombinedEvent.CategoryType != null;
                }
                if (colNo == PenaltyValue.Number)
                {
                    return true;
                }
                if (colNo == PenaltyDescription.Number)
                {
                    return true;
                }
                return base.ColumnApplies(colNo);
            }

            protected override string ColumnTitle(int colNo)
            {
                if (colNo == Name.Number)
                {
                    return "Name";
                }
                if (colNo == PenaltyValue.Number)
                {
                    return "Penalty";
                }
                if (colNo == PenaltyDescription.Number)
                {
                    return "Details";
                }
                return base.ColumnTitle(colNo);
            }

            /// <summary>
            /// Each result gives one row per stage penalty, so a result with two penalties gives
            /// two rows; results keep the order in which Groups collected them.
            /// </summary>
            protected override Group.GroupRow[] Rows
            {
                get
                {
                    List<Group.GroupRow> rows = new List<Group.GroupRow>();
                    foreach (EntryEvent result in resultsWithPenalties)
                    {
                        foreach (StagePenalty penalty in StagePenalty.Get(result))
                        {
                            rows.Add(new EventResultsPenaltiesGroupRow(this, result, penalty));
                        }
                    }
                    return rows.ToArray();
                }
            }
        }
    }
}
