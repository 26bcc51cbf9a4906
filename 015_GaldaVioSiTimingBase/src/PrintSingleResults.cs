/*
 * Prints results for one stage or one activity, with subclasses giving the results name, the way
 * results are selected and ordered, and the time text of each row. Entries are gathered either per
 * course class or pooled across all the given course classes, then optionally split by category
 * set, with one group built for each resulting list. CreateGroup applies the handicap and
 * eligibility filters, hands the list to the subclass's GetResults, and builds the title from the
 * parts that apply. The nested group adds Time, Behind and competitor name columns, and each row
 * caches its time text from GetResultTime when it is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    public abstract class PrintSingleResults : PrintEventResultsBase
    {
        /// <summary>
        /// Text used after "Results for" in titles; the stage subclass passes the stage and the
        /// activity subclass the activity.
        /// </summary>
        string resultsThing;
        ICourseClass[] courseClasses;
        /// <summary>
        /// When set, entries of all course classes are pooled into shared groups and the Course
        /// column is shown.
        /// </summary>
        bool crossCourses;

        public PrintSingleResults(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool printCompetitorNames, bool newPagePerCourse, int? topN, CategoryResultsFormat categoryResultsFormat, bool handicapResults, EligibilityFieldResult eligibility,
            string resultsThing, ICourseClass[] courseClasses, bool crossCourses)
            : base(application, printJobParameters, eventObj, printFlags, printCompetitorNames, newPagePerCourse, topN, categoryResultsFormat, new ExtraResultsFormat(handicapResults ? 1 : 0), eligibility)
        {
            this.resultsThing = resultsThing;
            this.courseClasses = courseClasses;
            this.crossCourses = crossCourses;
        }

        /// <summary>
        /// Word placed before " Results for " in titles.
        /// </summary>
        protected abstract string ResultsName { get; }

        protected override string ResultsNameForTitles
        {
            get
            {
                // For example a ResultsName of "Stage" and a stage of "3" give "Stage Results for
                // 3".
                return ResultsName + " Results for " + resultsThing;
            }
        }

        /// <summary>
        /// Receives the already filtered entries and returns the rows to print, in print order.
        /// </summary>
        protected abstract EntryEvent[] GetResults(EntryEvent[] results);
        /// <summary>
        /// Called once per row when the row is constructed, and the returned text is reused for the
        /// Time column.
        /// </summary>
        protected abstract string GetResultTime(EntryEvent result);

        /// <summary>
        /// Rebuilt on every read: entries are collected again and every group is recreated.
        /// </summary>
        protected override Group[] Groups
        {
            get
            {
                List<Group> groups = new List<Group>();

                if (crossCourses)
                {
                    List<EntryEvent> thisCrossCourse = new List<EntryEvent>();
                    // Entries from each course class are appended in the order of courseClasses,
                    // so duplicates across classes are not removed here.
                    foreach (ICourseClass courseClass in courseClasses)
                        thisCrossCourse.AddRange(courseClass.GetEntries(null));

                    if (!categoryResultsFormat.FullCategoryResults())
                        groups.Add(CreateGroup(null, null, thisCrossCourse.ToArray()));
                    else
                    {
                        // Category sets are worked out from the pooled entries across the event
                        // rather than from any single course class.
                        foreach (CategoryResultsCategories categories in CategoryResultsCategories.GetCategories(eventObj, thisCrossCourse.ToArray()))
                        {
                            // only do these categories if they are required by this print
                            if (categoryResultsFormat.IncludeCategories(categories))
                            {
                                // A fresh array is filtered for each category set, so the sets are
                                // filtered independently from the same pooled list.
                                EntryEvent[] thisCrossCourseThing = thisCrossCourse.ToArray();
                                thisCrossCourseThing = Entry.FilterCategories(thisCrossCourseThing, categories);

                                groups.Add(CreateGroup(null, categories, thisCrossCourseThing));
                            }
                        }                        
                    }
                }
                else
                {
                    foreach (ICourseClass courseClass in courseClasses)
                    {
                        // Without pooling, each course class gets its own groups, and its category
                        // sets come from that class alone.
                        List<EntryEvent> selectedEntries = new List<EntryEvent>(courseClass.GetEntries(null));

                        if (!categoryResultsFormat.FullCategoryResults())
                            groups.Add(CreateGroup(courseClass, null, selectedEntries.ToArray()));
                        else
                        {
                            foreach (CategoryResultsCategories categories in CategoryResultsCategories.GetCategories(courseClass))
                            {
                                // only do these categories if they are required by this print
                                if (categoryResultsFormat.IncludeCategories(categories))
                                {
                                    EntryEvent[] selectedEntriesThing = selectedEntries.ToArray();
                                    selectedEntriesThing = Entry.FilterCategories(selectedEntriesThing, categories);

                                    groups.Add(CreateGroup(courseClass, categories, selectedEntriesThing));
                                }
                            }
                        }
                    }
                }

                return groups.ToArray();
            }
        }

        /// <summary>
        /// Runs the filters in a fixed order: handicap-only when full handicap results are on, then
        /// removal of non-eligible entries unless they are to appear as non-competitive, and only
        /// after that the subclass's GetResults; the title is built from course, category, handicap
        /// and eligibility parts joined by " - ".
        /// </summary>
        SingleResultsGroup CreateGroup(ICourseClass courseClass, CategoryResultsCategories categories, EntryEvent[] results)
        {
            if (handicapResultsFormat.Value == ExtraResultsFormat.Full)
                results = Entry.FilterHandicapOnly(results);

            if (eligibility != null && !eligibility.IncludeNonEligibleAsNonComp)
                results = EntryEvent.FilterEntriesForNonEligible(results, eligibility.Field);

            results = GetResults(results);

            List<string> groupName = new List<string>();
            if (courseClass != null)
                groupName.Add(courseClass.Name);
            if (categories != null)
                groupName.Add(categories.Label);
            if (handicapResultsFormat.Value == ExtraResultsFormat.Full)
            {
                // In pooled mode courseClass is null here, and any null or empty name is replaced
                // by "Handicap" so the title part is never blank.
                string name = HandicapTypeHelper.HandicapName(courseClass);
                if (string.IsNullOrEmpty(name)) name = "Handicap";
                groupName.Add(name);
            }
            if (eligibility != null)
                groupName.Add(eligibility.ToString());

            // isCourseResults is true for pooled groups and for plain courses, and false for other
            // course class kinds.
            return new SingleResultsGroup(
                this,
                string.Join(" - ", groupName.ToArray()),
                SiTimingPrintJobParticipant.EntriesParameters.Get(eventObj.CombinedEvent, results),
                (courseClass == null || courseClass is Course),
                results);
        }

        /// <summary>
        /// Table layout for single stage or activity results, adding Time and Behind columns to the
        /// shared event results layout.
        /// </summary>
        private class SingleResultsGroup : EventResultsBaseGroup<PrintSingleResults>
        {
            public SingleResultsGroup(
                PrintSingleResults printJob,
                string title,
                SiTimingPrintJobParticipant.EntriesParameters entriesParameters,
                bool isCourseResults,
                EntryEvent[] results)
                : base(printJob, title, entriesParameters, isCourseResults, results)
            {
                Time = new Column(columns);
                Behind = new Column(columns);
                CompetitorNames = new Column(columns);
            }

            private class SingleResultsGroupRow : EventResultsBaseGroupRow<SingleResultsGroup>
            {
                /// <summary>
                /// Cached once per row, so GetResultTime is not called again while cells are drawn.
                /// </summary>
                string thingTime;

                public SingleResultsGroupRow(SingleResultsGroup group, EntryEvent result)
                    : base(group, result)
                {
                    thingTime = group.PrintJob.GetResultTime(result);
                }

                public override string ColumnValue(int colNo)
                {
                    if (colNo == Group.Time.Number)
                        return thingTime;

                    return base.ColumnValue(colNo);
                }

                /// <summary>
                /// Single results have no repeating columns, so no repeating position is ever
                /// returned.
                /// </summary>
                protected override Position GetRepeatingColumnPosition(int repeatPtr)
                {
                    return null;
                }
            }

            protected override Group.GroupRow[] Rows
            {
                get
                {
                    List<Group.GroupRow> rows = new List<Group.GroupRow>();

                    foreach (EntryEvent result in results)
                        rows.Add(new SingleResultsGroupRow(this, result));

                    return rows.ToArray();
                }
            }

            /// <summary>
            /// No repeating column pattern needs keeping together in this table.
            /// </summary>
            protected override RepeatingColumnPattern RepeatingColumnsKeepTogether
            {
                get { return null; }
            }

            /// <summary>
            /// Position and Behind are hidden for a non-competitive event, Course appears only when
            /// entries are pooled across courses, and Time always applies.
            /// </summary>
            protected override bool ColumnApplies(int colNo)
            {
                if (colNo == Position.Number)
                    return (PrintJob.eventObj.CombinedEvent.NonCompetitiveEventSortOrder == null);
                else if (colNo == Course.Number)
                    return PrintJob.crossCourses;
                else if (colNo == Time.Number)
                    return true;
                else if (colNo == Behind.Number)
                    return (PrintJob.eventObj.CombinedEvent.NonCompetitiveEventSortOrder == null);
                else
                    return base.ColumnApplies(colNo);
            }

            /// <summary>
            /// The Time column uses the result font so the main result stands out.
            /// </summary>
            protected override Font ColumnFontCell(int colNo)
            {
                if (colNo == Time.Number)
                    return PrintJob.GridFontResult;

                return base.ColumnFontCell(colNo);
            }
        }
    }

    public class PrintStageSingleResults : PrintSingleResults
    {
        /// <summary>
        /// Stage key taken from the first course class; with an empty courseClasses array it stays
        /// null, and the per-course branch of Groups then builds no groups.
        /// </summary>
        StageTimeKey key;

        public PrintStageSingleResults(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool printCompetitorNames, bool newPagePerCourse, int? topN, CategoryResultsFormat categoryResultsFormat, bool handicapResults, EligibilityFieldResult eligibility,
            string stage, ICourseClass[] courseClasses, bool crossCourses, bool wantTotal)
            : base(application, printJobParameters, eventObj, printFlags, printCompetitorNames, newPagePerCourse, topN, categoryResultsFormat, handicapResults, eligibility, stage, courseClasses, crossCourses)
        {
            if (courseClasses.Length > 0)
                key = StageTimeKey.GetSingleStageKey(courseClasses[0], stage, wantTotal);
        }

        protected override string ResultsName { get { return "Stage"; } }

        protected override EntryEvent[] GetResults(EntryEvent[] results)
        {
            // Stage selection receives the full-handicap flag, eligibility, topN and the stage
            // key.
            return EntryEvent.GetResultsForIndividualStage(results, handicapResultsFormat.Value == ExtraResultsFormat.Full, eligibility, topN, key);
        }

        protected override string GetResultTime(EntryEvent result)
        {
            // The time text comes from the entry's stage times for the same key used to select the
            // results.
            return result.StageTimes.ResultForDisplay(key);
        }
    }

    public class PrintActivitySingleResults : PrintSingleResults
    {
        string activity;

        public PrintActivitySingleResults(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool printCompetitorNames, bool newPagePerCourse, int? topN, CategoryResultsFormat categoryResultsFormat, bool handicapResults, EligibilityFieldResult eligibility,
            string activity, ICourseClass[] courseClasses, bool crossCourses)
            : base(application, printJobParameters, eventObj, printFlags, printCompetitorNames, newPagePerCourse, topN, categoryResultsFormat, handicapResults, eligibility, activity, courseClasses, crossCourses)
        {
            this.activity = activity;
        }

        protected override string ResultsName { get { return "Activity"; } }

        protected override EntryEvent[] GetResults(EntryEvent[] results)
        {
            return EntryEvent.GetResultsForIndividualActivity(results, handicapResultsFormat.Value == ExtraResultsFormat.Full, eligibility, topN, activity);
        }

        protected override string GetResultTime(EntryEvent result)
        {
            // An entry with no total time for the activity gets an empty Time cell.
            TimeSpan? time = result.GetActivityTime(activity).TotalTime;
            if (time != null)
                return result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, time);
            else
                return string.Empty;
        }
    }
}
