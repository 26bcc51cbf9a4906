/*
 * Common base for printed results. It adds a results title line marked provisional until the
 * event's results are final, keeps the page-per-course and top-N options, and builds bold,
 * underline and strikeout variants of the grid font for derived jobs. The nested group adds a
 * position column and lays out a pattern of repeating columns so that each repeat's columns stay
 * together on one line. When the page width would be exceeded, it wraps to a new line that is
 * padded to line up under the first repeating column. Derived groups supply that pattern and the
 * overall columns whose width is kept free, and the nested row fills the second column of each
 * repeat with a bracketed position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.EventConfig;

namespace GaldaVio.SiTimingBase
{
    public abstract class PrintResultsBase : SiTimingPrintJobParticipant
    {
        protected bool printCompetitorNames;
        protected bool newPagePerCourse;
        protected int? topN;

        protected Font GridFontResult { get; private set; }
        protected Font GridFontFirst { get; private set; }
        protected Font GridFontDiscarded { get; private set; }

        public PrintResultsBase(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool printCompetitorNames, bool newPagePerCourse, int? topN)
          : base(application, printJobParameters, eventObj, printFlags)
        {
            this.printCompetitorNames = printCompetitorNames;
            this.newPagePerCourse = newPagePerCourse;
            this.topN = topN;

            // Built once, from the GridFont that the base constructor has already set up by this
            // point.
            GridFontResult = new Font(GridFont, FontStyle.Bold);
            GridFontFirst = new Font(GridFont, FontStyle.Underline);
            GridFontDiscarded = new Font(GridFont, FontStyle.Strikeout);
        }
        
        protected override bool NewPageAfterEachGroup
        {
            get { return newPagePerCourse; }
        }

        /// <summary>
        /// A results name of "Results" becomes "Results - Provisional" until FinalForResults is
        /// true. The line is added after the base titles.
        /// </summary>
        protected override string[] Titles
        {
            get
            {
                var result = new List<string>(base.Titles);
                var resultsTitle = ResultsNameForTitles;
                if (!eventObj.FinalForResults)
                {
                    resultsTitle += " - Provisional";
                }
                result.Add(resultsTitle);
                return result.ToArray();
            }
        }

        protected abstract string ResultsNameForTitles { get;  }

        protected abstract class ResultsBaseGroup<T1> : ParticipantGroup<T1> where T1 : PrintResultsBase
        {
            /// <summary>
            /// Line that currently takes repeating columns. It starts at 0 and only moves forward
            /// as lines fill.
            /// </summary>
            private int lastRepeatingColOnLine;
            /// <summary>
            /// -1 means the left edge of the repeating columns has not been measured yet.
            /// LineToAddTo records it when it places the first repeating column.
            /// </summary>
            private int repeatingColLeft = -1;

            public ResultsBaseGroup(T1 printJob, string title, string bibNumberTypeLabel, int maxNumCompetitors)
                : base(printJob, title, bibNumberTypeLabel, printJob.printCompetitorNames, maxNumCompetitors)
            {
                // Created before CreateBasicColumns, so the position column is added to the shared
                // list ahead of the basic columns.
                Position = new Column(columns);
                
                CreateBasicColumns();
            }

            protected Column Position { get; private set; }

            protected override bool ColumnApplies(int columnNo)
            {
                return base.ColumnApplies(columnNo);
            }

            /// <summary>
            /// True on narrow paper. FormatPosition passes it to Position.ToString.
            /// </summary>
            protected bool NoSmartPos
            {
                get
                {
                    T1 printJobBase = base.PrintJob;
                    return printJobBase.NarrowPaper;
                }
            }

            protected override Alignment ColumnAlign(int colNo)
            {
                return base.ColumnAlign(colNo);
            }

            /// <summary>
            /// Pattern index 1 of every repeat is titled "Pos", like the main position column. The
            /// row's ColumnValue fills that same index with the bracketed position.
            /// </summary>
            protected override string ColumnTitle(int colNo)
            {
                if (RepeatingColumnsKeepTogether != null && RepeatingColumnsKeepTogether.ContainsColumnNo(colNo) &&
                    RepeatingColumnsKeepTogether.GetPointersFromColumnNumber(colNo).PatternPtr == 1)
                {
                    return "Pos";
                }
                if (colNo == Position.Number)
                {
                    return "Pos";
                }
                return base.ColumnTitle(colNo);
            }

            /// <summary>
            /// Adds one width group for each pattern index, holding that index's column from every
            /// repeat. For example, a pattern of 2 with 3 repeats adds two groups of three column
            /// numbers each.
            /// </summary>
            protected override int[][] ColumnWidthGroupings
            {
                get
                {
                    var result = new List<int[]>(base.ColumnWidthGroupings);
                    if (RepeatingColumnsKeepTogether != null)
                    {
                        if (RepeatingColumnsKeepTogether.NumberRepeats > 0)
                        {
                            for (var patternPtr = 0; patternPtr < RepeatingColumnsKeepTogether.NumberInPattern; patternPtr++)
                            {
                                var group = new int[RepeatingColumnsKeepTogether.NumberRepeats];
                                for (var repeatPtr = 0; repeatPtr < RepeatingColumnsKeepTogether.NumberRepeats;repeatPtr++)
                                {
                                    group[repeatPtr] = RepeatingColumnsKeepTogether.GetColumn(repeatPtr, patternPtr).Number;
                                }
                                result.Add(group);
                            }
                        }
                    }

                    return result.ToArray();
                }
            }

            protected abstract RepeatingColumnPattern RepeatingColumnsKeepTogether
            {
               get;
            }
         
            /// <summary>
            /// Repeating columns ignore the base line and go on the current repeating line, which
            /// starts at 0. The width checked is this column plus the later applicable columns of
            /// the same repeat, so a repeat is never split. If that does not fit in the page width
            /// minus the overall columns' width, the column moves to the next line. For example,
            /// with page 1000, overall 200, line at 700 and 150 needed, 850 is more than 800, so it
            /// wraps.
            /// </summary>
            protected override int LineToAddTo(int columnNo)
            {
                var lineNo = base.LineToAddTo(columnNo);

                if (RepeatingColumnsKeepTogether != null && RepeatingColumnsKeepTogether.ContainsColumnNo(columnNo))
                {
                    if (repeatingColLeft < 0)
                    {
                        // Measured once, from the base line's width, before the first repeating
                        // column is placed. Every later wrapped line is padded to this offset.
                        repeatingColLeft = LineWidth(lineNo);
                    }
                    lineNo = lastRepeatingColOnLine;

                    var pointers = RepeatingColumnsKeepTogether.GetPointersFromColumnNumber(columnNo);

                    var extraWidth = GetColumnWidthLayout(columnNo);
                    for (var patternPtr = pointers.PatternPtr + 1; patternPtr < RepeatingColumnsKeepTogether.NumberInPattern; patternPtr++ )
                    {
                        var repeatingColNum = RepeatingColumnsKeepTogether.GetColumn(pointers.RepeatPtr, patternPtr).Number;
                        if (ColumnApplies(repeatingColNum))
                        {
                            extraWidth += GetColumnWidthLayout(repeatingColNum);
                        }
                    }

                    var newLineWidth = LineWidth(lineNo) + extraWidth;
                    if (newLineWidth > PrintJob.PageWidth - OverallColsWidth)
                    {
                        lineNo++;
                        lastRepeatingColOnLine = lineNo;

                        var width = LineWidth(lineNo);
                        // A spacer is added only when the new line is narrower than the recorded
                        // left edge, so that repeats line up.
                        if (width < repeatingColLeft)
                        {
                            AddSpacer(lineNo, repeatingColLeft - LineWidth(lineNo));
                        }
                    }
                }

                return lineNo;
            }

            /// <summary>
            /// Columns whose widths, when they apply, are taken off the page width available to
            /// repeating columns.
            /// </summary>
            protected abstract int[] OverallCols { get; }

            private int OverallColsWidth
            {
                get
                {
                    var overallColsWidth = 0;
                    foreach (var colNum in OverallCols)
                    {
                        if (ColumnApplies(colNum))
                        {
                            overallColsWidth += GetColumnWidthLayout(colNum);
                        }
                    }
                    return overallColsWidth;
                }
            }

            protected abstract class ResultsBaseGroupRow<T2> : ParticipantGroupRow<T2> where T2 : ResultsBaseGroup<T1>
            {
                /// <summary>
                /// Gives an empty string when there is no position or no result, and otherwise the
                /// ordinal in brackets.
                /// </summary>
                protected static string FormatPositionForRepeatingColumns(Position position)
                {
                    if (position == null || !position.GotResult)
                    {
                        return String.Empty;
                    }

                    return "(" + position.PositionOrdinal + ")";
                }

                public ResultsBaseGroupRow(T2 group, string club, string country, string[] competitorNames)
                    : base(group, club, country, competitorNames)
                {
                }

                public override string ColumnValue(int colNo)
                {
                    if (null!=Group.RepeatingColumnsKeepTogether && Group.RepeatingColumnsKeepTogether.ContainsColumnNo(colNo) && Group.RepeatingColumnsKeepTogether.GetPointersFromColumnNumber(colNo).PatternPtr == 1)
                    {
                        return FormatPositionForRepeatingColumns(GetRepeatingColumnPosition(Group.RepeatingColumnsKeepTogether.GetPointersFromColumnNumber(colNo).RepeatPtr));
                    }

                    return base.ColumnValue(colNo);
                }

                /// <summary>
                /// Derived rows return the position for repeat index repeatPtr, which fills that
                /// repeat's pattern index 1 cell.
                /// </summary>
                protected abstract Position GetRepeatingColumnPosition(int repeatPtr);

                /// <summary>
                /// Null gives an empty string. Otherwise the group's NoSmartPos setting chooses how
                /// the position is written.
                /// </summary>
                protected string FormatPosition(Position pos)
                {
                    if (pos == null)
                    {
                        return string.Empty;
                    }
                    return pos.ToString(Group.NoSmartPos);
                }
            }
        }
    }
}
