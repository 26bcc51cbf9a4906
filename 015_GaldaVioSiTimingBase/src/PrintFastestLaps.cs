/*
 * Prints a fastest-laps report as a sequence of groups, one per selected course or class and lap
 * section, and one per category as well when category results are requested. The Groups getter
 * decides which sections appear and builds each group's title. Each FastestLapGroup fetches its
 * ranked laps once, in its constructor, and decides which columns apply. FastestLapGroupRow turns
 * one lap into the text for each column. The options given to the constructor are kept in fields,
 * and the nested groups read them later through PrintJob.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public class PrintFastestLaps : PrintResultsBase
    {
        private ICourseClass[] selectedCourseClasses;
        private bool categoryResults;
        private bool handicapResults;
        private EligibilityFieldResult eligibility;
        private string[] selectedLapSections;
        private FastestLapsType fastestLapsType;

        /// <summary>
        /// The fifth base argument is fixed to false here. PrintInterClub passes its
        /// printCompetitorNames value in that slot.
        /// </summary>
        public PrintFastestLaps(Application application, PrintJobParameters printJobParameters, Event eventObj, 
            bool printFlags, bool newPagePerCourse, int? topN, ICourseClass[] selectedCourseClasses, 
            bool categoryResults, bool handicapResults, EligibilityFieldResult eligibility,
            string[] selectedLapSections, FastestLapsType fastestLapsType)
            : base(application, printJobParameters, eventObj, printFlags, false, newPagePerCourse, topN)
        {
            this.selectedCourseClasses = selectedCourseClasses;
            this.categoryResults = categoryResults;
            this.handicapResults = handicapResults;
            this.eligibility = eligibility;
            this.selectedLapSections = selectedLapSections;
            this.fastestLapsType = fastestLapsType;
        }

        protected override string ResultsNameForTitles =>
            "Fastest Laps";

        protected override Group[] Groups
        {
            get
            {
                // More than one course in the event makes multiCourse true, and FastestLapsTitle
                // receives that flag for every group.
                bool multiCourse = Course.GetCoursesForEvent(eventObj).Length > 1;
                // Copied into a List so that each section name can be checked with Contains.
                List<string> selectedLapSectionsList = new List<string>(selectedLapSections);

                List<FastestLapGroup> result = new List<FastestLapGroup>();
                foreach (ICourseClass courseClass in selectedCourseClasses)
                {
                    int numberLapSections = courseClass.CourseDetails.OnlyVariant.NumberLapSections;
                    // A variant with only one lap section is always included, whatever the
                    // selection. With several sections, only those whose reporting name is in
                    // selectedLapSections get a group. For example, three sections with only the
                    // second one selected give one group for this course or class.
                    for (int lapSectionPtr = 0; lapSectionPtr < numberLapSections; lapSectionPtr++)
                        if (numberLapSections == 1 || selectedLapSectionsList.Contains(courseClass.CourseDetails.OnlyVariant.LapSectionNameForReporting(lapSectionPtr)))
                        {
                            string title = Lap.FastestLapsTitle(courseClass, multiCourse, lapSectionPtr, fastestLapsType);
                            // The suffix is built once and placed after the category label, so a
                            // title reads: base title, then category, then handicap name, then
                            // eligibility.
                            string appendix = String.Empty;
                            if (handicapResults)
                                appendix += " - " + HandicapTypeHelper.HandicapName(courseClass);
                            if (eligibility != null)
                                appendix += " - " + eligibility.ToString();
                            // Without category results the categories argument is null, so each
                            // selected section yields exactly one group.
                            if (!categoryResults)
                                result.Add(new FastestLapGroup(this, title + appendix, courseClass, lapSectionPtr, null, handicapResults, eligibility));
                            else
                                foreach (var cat in CategoryResultsCategories.GetCategories(courseClass))
                                    result.Add(new FastestLapGroup(this, title + " - " + cat.Label + appendix, courseClass, lapSectionPtr, cat, handicapResults, eligibility));
                        }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// One printed table of fastest laps for a single course or class, lap section and optional
        /// category.
        /// </summary>
        private class FastestLapGroup : ResultsBaseGroup<PrintFastestLaps>
        {
            private ICourseClass courseClass;
            private Lap[] laps;
            /// <summary>
            /// Decides whether the Class column is shown; it is set in the constructor from the
            /// fetched laps.
            /// </summary>
            private bool gotTrueClasses;

            public FastestLapGroup(PrintFastestLaps printJob, string title, ICourseClass courseClass, int lapSectionPtr, CategoryResultsCategories categories, 
                bool isHandicap, EligibilityFieldResult eligibility)
            : base(printJob, title, EntryEvent.BibNumberTypeLabel(printJob.eventObj, true), 0)
            {
                this.courseClass = courseClass;
                // The laps are fetched once here, limited by the print job's topN. Rows and
                // gotTrueClasses both use this one array.
                this.laps = EntryEvent.GetFastestLaps(courseClass, lapSectionPtr, PrintJob.fastestLapsType, categories, 
                    isHandicap, eligibility, PrintJob.topN, null);
                this.gotTrueClasses = false;
                // The Class column is worth showing only when the group is for a Course and at
                // least one lap's entry has a class that should print its name. Groups for other
                // ICourseClass kinds never show it.
                foreach (Lap lap in this.laps)
                    if (courseClass is Course && lap.EntryEvent.Class != null && lap.EntryEvent.Class.ShouldPrintClassName)
                        this.gotTrueClasses = true;

                Class = new Column(columns);
                LapTime = new Column(columns);
                Competitor = new Column(columns);
                LapNo = new Column(columns);
                CompetitorNames = new Column(columns);
            }

            private Column Class { get; set; }

            private Column LapTime { get; set; }

            private Column Competitor { get; set; }

            private Column LapNo { get; set; }

            /// <summary>
            /// Position, LapTime and LapNo are always shown. The other columns depend on event
            /// settings, and anything not handled here falls back to the base rule.
            /// </summary>
            protected override bool ColumnApplies(int columnNo)
            {
                if (columnNo == Position.Number)
                    return true;
                if (columnNo == BibNumber.Number)
                    return (LapSectionHelper.ShowBibNumberColumn(PrintJob.eventObj));
                else if (columnNo == Category.Number)
                    return (PrintJob.eventObj.CombinedEvent.CategoryType != null);
                else if (columnNo == Class.Number)
                    return this.gotTrueClasses;
                else if (columnNo == LapTime.Number)
                    return true;
                else if (columnNo == Competitor.Number)
                    return (PrintJob.eventObj.CanShowCompetitorRepresentationOnSplit);
                else if (columnNo == LapNo.Number)
                    return true;
                else
                    return base.ColumnApplies(columnNo);
            }

            protected override Alignment ColumnAlign(int columnNo)
            {
                if (columnNo == LapTime.Number)
                    return Alignment.Right;
                else
                    return base.ColumnAlign(columnNo);
            }

            /// <summary>
            /// In this report the base Name column is titled "Team Name".
            /// </summary>
            protected override string ColumnTitle(int columnNo)
            {
                if (columnNo == Class.Number)
                    return "Class";
                else if (columnNo == LapTime.Number)
                    return "Lap Time";
                else if (columnNo == Competitor.Number)
                    return "Competitor";
                else if (columnNo == Name.Number)
                    return "Team Name";
                else if (columnNo == LapNo.Number)
                    return "Lap No.";
                else
                    return base.ColumnTitle(columnNo);
            }

            /// <summary>
            /// Makes one row per lap, kept in the order GetFastestLaps returned.
            /// </summary>
            protected override GroupRow[] Rows
            {
                get
                {
                    List<FastestLapGroupRow> result = new List<FastestLapGroupRow>();
                    foreach (Lap lap in this.laps)
                        result.Add(new FastestLapGroupRow(this, lap));
                    return result.ToArray();
                }
            }

            /// <summary>
            /// This table has no repeating columns, so there is no pattern to keep together, and
            /// GetRepeatingColumnPosition returns null to match.
            /// </summary>
            protected override RepeatingColumnPattern RepeatingColumnsKeepTogether => null;

            /// <summary>
            /// These are the lap-specific columns handed to the base as OverallCols.
            /// </summary>
            protected override int[] OverallCols =>
                new int[] { LapTime.Number, Competitor.Number, LapNo.Number };

            private class FastestLapGroupRow : ResultsBaseGroupRow<FastestLapGroup>
            {
                private Lap lap;

                /// <summary>
                /// Club and country come from the lap's entry, and the competitor names list is
                /// passed empty.
                /// </summary>
                public FastestLapGroupRow(FastestLapGroup group, Lap lap)
                : base(group, lap.EntryEvent.Club, lap.EntryEvent.Country, new string[0])
                {
                    this.lap = lap;
                }

                /// <summary>
                /// If a lap's entry has no class, the Class column shows an empty string. The lap
                /// time is formatted by the event's combined event, and the lap number goes through
                /// SmartPosition with " lap" added.
                /// </summary>
                public override string ColumnValue(int columnNo)
                {
                    if (columnNo == Group.Position.Number)
                        return FormatPosition(lap.Position);
                    else if (columnNo == Group.BibNumber.Number)
                        return lap.BibNumberForDisplay(true).Number;
                    else if (columnNo == Group.Name.Number)
                        return lap.EntryEvent.Entry.NameForDisplay;
                    else if (columnNo == Group.Category.Number)
                        return lap.EntryEvent.Entry.Category;
                    else if (columnNo == Group.Class.Number)
                        return this.lap.EntryEvent.Class != null ? this.lap.EntryEvent.Class.Name : String.Empty;
                    else if (columnNo == Group.LapTime.Number)
                        return Group.PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, this.lap.LapTime);
                    else if (columnNo == Group.Competitor.Number)
                        return this.lap.CompetitorRepresentation;
                    else if (columnNo == Group.LapNo.Number)
                        return CommonFunctions.SmartPosition(this.lap.LapNumber) + " lap";
                    else
                        return base.ColumnValue(columnNo);
                }

                protected override Position GetRepeatingColumnPosition(int repeatPtr)
                {
                    return null;
                }
            }
        }
    }
}
