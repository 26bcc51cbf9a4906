/*
 * Builds the shared layout for printed event results: a print job base class, a nested group that
 * adds Course, Class, Time and Behind columns to an individual results table, and a nested row
 * that fills those columns from one EntryEvent. The group constructor scans the results once to
 * decide whether the Class column is shown. The Course column is always hidden. Time and Behind
 * are assigned by a derived group, and the column methods here read their Number, so both must be
 * set before columns are queried.
 */
using GaldaVio;
using GaldaVio.Base;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
    public abstract class PrintEventResultsBase : PrintIndividualResultsBase
    {
        public PrintEventResultsBase(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool printCompetitorNames, bool newPagePerCourse, int? topN, PrintIndividualResultsBase.CategoryResultsFormat categoryResultsFormat, PrintIndividualResultsBase.ExtraResultsFormat handicapResultsFormat, EligibilityFieldResult eligibility) : base(application, printJobParameters, eventObj, printFlags, printCompetitorNames, newPagePerCourse, topN, categoryResultsFormat, handicapResultsFormat, eligibility)
        {
        }

        /// <summary>
        /// Group of rows for one results table, holding the EntryEvent array its rows are built
        /// from.
        /// </summary>
        protected abstract class EventResultsBaseGroup<T1> : PrintIndividualResultsBase.IndividualResultsGroup<T1> where T1 : PrintEventResultsBase
        {
            protected EntryEvent[] results;
            protected Column Course { get; private set;}
            protected Column Class { get; private set; }
            protected Column Time { get; set; }
            protected Column Behind { get; set; }

            /// <summary>
            /// True only for course results where at least one entry's class wants its name
            /// printed; this alone decides whether the Class column appears.
            /// </summary>
            private bool gotTrueClasses;

            public EventResultsBaseGroup(T1 printJob, string title, SiTimingPrintJobParticipant.EntriesParameters entriesParameters, bool isCourseResults, EntryEvent[] results) : base(printJob, title, EntryEvent.BibNumberTypeLabel(printJob.eventObj, true), entriesParameters)
            {
                this.results = results;

                gotTrueClasses = false;
                // The loop stops at the first match. For example, in course results whose first
                // entry has a null Class and whose second entry's class prints its name, the flag
                // becomes true at the second entry. For non-course results it stays false.
                foreach (EntryEvent e in results)
                {
                    if (isCourseResults && (e.Class != null) && e.Class.ShouldPrintClassName)
                    {
                        gotTrueClasses = true;
                        break;
                    }
                }

                Course = new Column(columns);
                Class = new Column(columns);
            }

            protected override bool ColumnApplies(int columnNo)
            {
                // Course never appears as a column, even though rows can supply a value for it.
                if (columnNo == Course.Number) return false;
                if (columnNo == Class.Number) return gotTrueClasses;
                return base.ColumnApplies(columnNo);
            }

            protected override Alignment ColumnAlign(int colNo)
            {
                // Times and time gaps are right aligned so their digits line up.
                if (colNo == Time.Number || colNo == Behind.Number) return Alignment.Right;
                return base.ColumnAlign(colNo);
            }

            protected override string ColumnTitle(int colNo)
            {
                if (colNo == Course.Number) return "Course";
                if (colNo == Class.Number) return "Class";
                if (colNo == Time.Number) return "Time";
                if (colNo == Behind.Number) return "Behind";
                return base.ColumnTitle(colNo);
            }

            protected override int[] OverallCols
            {
                // Marks Time and Behind as the columns the base class treats as overall results.
                get { return new int[] { Time.Number, Behind.Number }; }
            }

            // OK this is unfortunately "Row" within a "Group" within a print job
            protected abstract class EventResultsBaseGroupRow<T2> : PrintIndividualResultsBase.IndividualResultsGroup<T1>.IndividualResultsGroupRow<T2> where T2 : PrintEventResultsBase.EventResultsBaseGroup<T1>
            {
                protected EntryEvent result;

                /// <summary>
                /// Club and country are passed on so the base row can handle them.
                /// </summary>
                public EventResultsBaseGroupRow(T2 group, EntryEvent result) : base(group, result, result.Club, result.Country)
                {
                    this.result = result;
                }

                public override string ColumnValue(int colNo)
                {
                    if (colNo == Group.Position.Number) return FormatPosition(result.Position);
                    if (colNo == Group.BibNumber.Number) return result.BibNumberForDisplay(true).Number;
                    // Entries without a class show an empty cell rather than failing on a null
                    // class.
                    if (colNo == Group.Course.Number) return result.Class != null ? result.Class.Course.Name : "";
                    if (colNo == Group.Class.Number) return result.Class != null ? result.Class.Name : "";
                    // The gap to the leader is formatted by the combined event in minutes and
                    // seconds.
                    if (colNo == Group.Behind.Number) return result.Event.CombinedEvent.FormatTimeBehind(result.TimeBehind, TimeBehindSettings.MINS_SECS);
                    return base.ColumnValue(colNo);
                }
            }
        }
    }
}
