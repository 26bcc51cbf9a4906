/*
 * Prints series results: one group for each series class, one row for each series competitor, one
 * column for each event in the series, and an overall total. The SeriesResultCalculator passed in
 * is shared by every group. It supplies the ranked results, the event names, and whether club,
 * country and category data exist for a class. Each row reads its event scores by index from
 * AllEvents, in the calculator's event order. Scores for events that do not count toward the total
 * are printed in the discarded font.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase
{
    public class PrintSeriesResults : PrintResultsBase
    {
        SeriesResultCalculator seriesCalculator;
        ISeriesResultCalculatorClass[] seriesClasses;

        public PrintSeriesResults(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool newPagePerCourse, int? topN, SeriesResultCalculator seriesCalculator, ISeriesResultCalculatorClass[] seriesClasses)
            : base(application, printJobParameters, eventObj, printFlags, false, newPagePerCourse, topN)
        {
            this.seriesCalculator = seriesCalculator;
            this.seriesClasses = seriesClasses;
        }

        protected override string ResultsNameForTitles { get { return "Series Results"; } }
        /// <summary>
        /// The only title line is the event's series name.
        /// </summary>
        protected override string[] Titles { get { return new string[] { eventObj.SeriesName }; } }

        protected override PrintReportBase.Group[] Groups
        {
            get
            {
                List<SeriesResultsGroup> groupsList = new List<SeriesResultsGroup>();
                foreach (ISeriesResultCalculatorClass seriesClass in seriesClasses)
                {
                    groupsList.Add(new SeriesResultsGroup(this, seriesClass));
                }

                return groupsList.ToArray();
            }
        }

        private class SeriesResultsGroup : ResultsBaseGroup<PrintSeriesResults>
        {
            ISeriesResultCalculatorClass seriesClass;

            /// <summary>
            /// The base receives no competitor-name count, and every row passes an empty name
            /// array. The competitor is printed from the Name column instead.
            /// </summary>
            public SeriesResultsGroup(PrintSeriesResults printJob, ISeriesResultCalculatorClass seriesClass)
                : base(printJob, seriesClass.Name, null, 0)
            {
                this.seriesClass = seriesClass;
                // One column for each event in the calculator. RepeatPtr is the event index used
                // for both the title and the score.
                Events = new RepeatingColumnPattern(columns, printJob.seriesCalculator.Events.Length, 1);
                Total = new Column(columns);
                CompetitorNames = new Column(columns);
            }

            RepeatingColumnPattern Events { get; set; }
            Column Total { get; set; }

            protected override GroupRow[] Rows
            {
                get
                {
                    List<SeriesResultsGroupRow> rowsList = new List<SeriesResultsGroupRow>();
                    // Rows are rebuilt on each read, in the order the calculator returns them,
                    // limited by the print job's topN.
                    foreach (SeriesResultCalculator.SeriesResult result in PrintJob.seriesCalculator.SeriesResults(seriesClass, PrintJob.topN))
                    {
                        rowsList.Add(new SeriesResultsGroupRow(this, result));
                    }

                    return rowsList.ToArray();
                }
            }

            protected override bool ColumnApplies(int colNo)
            {
                if (Events.ContainsColumnNo(colNo))
                {
                    if (PrintJob.NarrowPaper) return false;
                    return true;
                }
                if (colNo == Position.Number) return true;
                // Club, country and flag need both the base rule and the calculator to confirm the
                // data exists for this class. Category depends only on the calculator.
                if (colNo == Club.Number) return (base.ColumnApplies(colNo) && PrintJob.seriesCalculator.ClubInfoAvailable(seriesClass));
                if (colNo == Country.Number || colNo == Flag.Number) return (base.ColumnApplies(colNo) && PrintJob.seriesCalculator.CountryInfoAvailable(seriesClass));
                if (colNo == Category.Number) return (PrintJob.seriesCalculator.CategoryInfoAvailable(seriesClass));
                if (colNo == Total.Number) return true;
                return base.ColumnApplies(colNo);
            }

            protected override Font ColumnFontCell(int colNo)
            {
                if (colNo == Total.Number) return PrintJob.GridFontResult; 
                return base.ColumnFontCell(colNo);
            }

            protected override string ColumnTitle(int colNo)
            {
                if (Events.ContainsColumnNo(colNo))
                {
                    // The event index goes straight to the calculator for the heading.
                    return PrintJob.seriesCalculator.EventName(Events.GetPointersFromColumnNumber(colNo).RepeatPtr, true);
                }
                if (colNo == Name.Number) return "Name";
                if (colNo == Total.Number) return "Total";
                return base.ColumnTitle(colNo);
            }

            protected override Alignment ColumnAlign(int colNo)
            {
                if (Events.ContainsColumnNo(colNo)) return Alignment.Centre;
                if (colNo == Total.Number) return Alignment.Centre;
                return base.ColumnAlign(colNo);
            }

            protected override RepeatingColumnPattern RepeatingColumnsKeepTogether { get { return Events; } }

            protected override int[] OverallCols
            {
                get
                {
                    return new int[] { Total.Number };
                }
            }

            private class SeriesResultsGroupRow : ResultsBaseGroupRow<SeriesResultsGroup>
            {
                SeriesResultCalculator.SeriesResult result;

                public SeriesResultsGroupRow(SeriesResultsGroup group, SeriesResultCalculator.SeriesResult result)
                    : base(group, result.Entry.Club, result.Entry.Country, new string[0])
                {
                    this.result = result;
                }

                public override string ColumnValue(int colNo)
                {
                    if (Group.Events.ContainsColumnNo(colNo))
                    {
                        // AllEvents is indexed by the event column's RepeatPtr, so it must follow
                        // the calculator's event order and hold an entry for every event.
                        return result.AllEvents[Group.Events.GetPointersFromColumnNumber(colNo).RepeatPtr].SeriesScoreString;
                    }
                    if (colNo == Group.Position.Number) return FormatPosition(result.Position);
                    if (colNo == Group.Name.Number) return result.Entry.NameForDisplay;
                    if (colNo == Group.Category.Number) return result.Entry.Category;
                    if (colNo == Group.Total.Number) return result.SeriesOverallScoreString;
                    return base.ColumnValue(colNo);
                }

                /// <summary>
                /// No position is given for a single event column; only the overall position is
                /// printed.
                /// </summary>
                protected override Position GetRepeatingColumnPosition(int repeatPtr)
                {
                    return null;
                }

                /// <summary>
                /// An event whose score does not count toward the series total is printed in the
                /// discarded font. Every other cell uses the base font.
                /// </summary>
                protected override Font ColumnFontCell(int columnNo)
                {
                    bool greyOut = false;
                    if (Group.Events.ContainsColumnNo(columnNo))
                    {
                        if (!result.IsCountingEvent(Group.Events.GetPointersFromColumnNumber(columnNo).RepeatPtr)) greyOut = true;
                    }
                    if (greyOut) return Group.PrintJob.GridFontDiscarded;
                    return base.ColumnFontCell(columnNo);
                }
            }
        }
    }
}
