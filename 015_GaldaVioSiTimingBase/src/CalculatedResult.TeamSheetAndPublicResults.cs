/*
 * Builds the per-control rows of a team result sheet and defines the small value types that carry
 * calculated results. The sheet group decides column grouping, width limits, alignment, titles,
 * borders and which printed line each column goes on. Punch-time and notes columns move to an
 * extra line when the page width left is too small. Each group row turns one SplitWorking into
 * cell text, while ResultPublic, SplitPublic and DisqReason hold finished results, and SplitFinal,
 * SplitTotal, FooterLine and ComplexScoringProcessedDataFile serve processing and output.
 * SplitWorking's constructor links each split to the one before it, carrying forward the last
 * course control reached, excluded time, running result totals and finish time.
 */
namespace GaldaVio.SiTimingBase
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Drawing;
    using System.Data.Common;
    using GaldaVio.Data;
    using GaldaVio.Base;
    using GaldaVio.Constants;

    public static partial class CalculatedResult
    {

        private partial class TeamResultSheet : PrintSplitsEntryBase
        {
            private partial class TeamResultSheetGroup : StandardFormatPrintJob.StandardFormatGroup<CalculatedResult.TeamResultSheet>
            {
                /// <summary>
                /// Appends one grouping per points repeat to the base groupings, so the layout
                /// treats the points columns of each repeat as one group. With two points sets and
                /// a pattern of two columns (Change, Total), two arrays of two column numbers are
                /// added after the base ones.
                /// </summary>
                protected override int[][] ColumnWidthGroupings
                {
                    get
                    {
                        List<int[]> widthGroupings = new List<int[]>(base.ColumnWidthGroupings);
                        // Join points columns together
                        for (int rep = 0; rep < this.Points.NumberRepeats; rep++)
                        {
                            // Holds the column numbers of one repeat, in pattern order.
                            int[] eachPointsRepeat = new int[this.Points.NumberInPattern];
                            for (int ptr = 0; ptr < this.Points.NumberInPattern; ptr++)
                            {
                                eachPointsRepeat[ptr] = this.Points.GetColumn(rep, ptr).Number;
                            }
                            widthGroupings.Add(eachPointsRepeat);
                        }
                        return widthGroupings.ToArray();
                    }
                }

                /// <summary>
                /// Caps the Description column at 140 so long control names cannot widen it without
                /// limit; every other column keeps the base limit.
                /// </summary>
                protected override int? ColumnMaxWidth(int columnNo)
                {
                    if (columnNo == Description.Number)
                    {
                        return 140;
                    }

                    return base.ColumnMaxWidth(columnNo);
                }

                protected override int? ColumnFillRow
                {
                    get
                    {
                        // Notes fills to end of line
                        return this.Notes.Number;
                    }
                }

                /// <summary>
                /// Starts from the base line for the column and may move punch-time and notes
                /// columns down one line. On narrow paper the rule is fixed: punch times move down
                /// when the team has more than two punch competitors, and notes never move.
                /// Otherwise the move depends on whether the columns fit in the page width left
                /// after what is already on the line.
                /// </summary>
                protected override int LineToAddTo(int columnNo)
                {
                    int lineForColumn = base.LineToAddTo(columnNo);

                    if (this.PrintJob.NarrowPaper)
                    {
                        // Punch times on extra row
                        if (this.PunchTimes.ContainsColumnNo(columnNo) && base.PrintJob.punchCompetitors.Length > 2)
                        {
                            lineForColumn++;
                        }
                    }
                    else
                    {
                        if (this.PunchTimes.ContainsColumnNo(columnNo))
                        {
                            // Punch times on extra row?
                            if (!punchTimesSecondRow.HasValue)
                            {
                                // Punch times themselves don't fit on page if called all inline
                                int columnWidthTotal = 0;
                                // The decision covers all punch-time columns together and is
                                // cached in punchTimesSecondRow on first use, so every punch
                                // column lands on the same line. Only columns that apply to this
                                // sheet count towards the width.
                                foreach (Column column in this.PunchTimes.Columns)
                                {
                                    if (this.ColumnApplies(column.Number))
                                    {
                                        columnWidthTotal += base.GetColumnWidthLayout(column.Number);
                                    }
                                }
                                // Example: page width 1000 with 700 already used on the line
                                // leaves 300; three applying punch columns of 120 each total 360,
                                // so they go to the next line. The cached result uses the line
                                // width seen by the first punch column asked about.
                                punchTimesSecondRow = columnWidthTotal > base.PrintJob.PageWidth - base.LineWidth(lineForColumn);
                            }
                            if (punchTimesSecondRow.Value)
                            {
                                lineForColumn++;
                            }
                        }

                        // Notes moves down only if it, plus every applying column after it up to
                        // the end of the column list, cannot fit in the space left on its base
                        // line.
                        if (columnNo == this.Notes.Number)
                        {
                            // Notes on extra row?

                            // Total of width of notes and all columns after it
                            int columnWidthTotal = 0;
                            for (int colNo = this.Notes.Number; colNo < this.columns.Count; colNo++)
                            {
                                if (this.ColumnApplies(colNo))
                                {
                                    columnWidthTotal += base.GetColumnWidthLayout(colNo);
                                }
                            }
                            if (columnWidthTotal > base.PrintJob.PageWidth - base.LineWidth(lineForColumn))
                            {
                                lineForColumn++;
                            }
                        }
                    }

                    return lineForColumn;
                }

                /// <summary>
                /// Punch times and time bonus/penalty are right-aligned; a points column uses
                /// decimal alignment when its points set has a money format and right alignment
                /// otherwise; everything else is left-aligned.
                /// </summary>
                protected override Alignment ColumnAlign(int colNo)
                {
                    if (this.PunchTimes.ContainsColumnNo(colNo) || colNo == TimeBonus.Number || colNo == TimePenalty.Number)
                    {
                        return Alignment.Right;
                    }
                    else if (this.Points.ContainsColumnNo(colNo))
                    {
                        // The repeat pointer of the points column selects which PointsSettings
                        // entry applies.
                        if (!string.IsNullOrEmpty(this.PrintJob.courseVariant.Course.ComplexScoringConfig.PointsSettings[this.Points.GetPointersFromColumnNumber(colNo).RepeatPtr].MoneyFormat))
                        {
                            return Alignment.Decimal;
                        }
                        else
                        {
                            return Alignment.Right;
                        }
                    }
                    else
                    {
                        return Alignment.Left;
                    }
                }

                /// <summary>
                /// For an entry with one competitor, punch columns are titled "Elapsed"; otherwise
                /// each punch column takes the Representation of the competitor picked by its
                /// repeat pointer.
                /// </summary>
                protected override string ColumnTitle(int colNo)
                {
                    if (this.PunchTimes.ContainsColumnNo(colNo))
                    {
                        if (this.PrintJob.entry.Entry.Competitors.Length == 1)
                        {
                            return "Elapsed";
                        }
                        else
                        {
                            return this.PrintJob.punchCompetitors[this.PunchTimes.GetRepeatPtrFromColumnNumber(colNo)].Representation;
                        }
                    }

                    if (this.Points.ContainsColumnNo(colNo))
                    {
                        RepeatingColumnPattern.Pointers pointers = this.Points.GetPointersFromColumnNumber(colNo);
                        // When the points set has a currency it goes on a second title line in
                        // brackets, e.g. a currency X gives "Total" with "(X)" beneath.
                        string currencyNewline = string.Empty;
                        if (!string.IsNullOrEmpty(this.PrintJob.courseVariant.Course.ComplexScoringConfig.PointsSettings[pointers.RepeatPtr].Currency))
                        {
                            currencyNewline = "\r\n(" + this.PrintJob.courseVariant.Course.ComplexScoringConfig.PointsSettings[pointers.RepeatPtr].Currency + ")";
                        }
                        // Pattern position 0 is titled Change and position 1 Total; ColumnValue
                        // uses the same positions for the values.
                        switch (pointers.PatternPtr)
                        {
                            case 0: return "Change" + currencyNewline;
                            case 1: return "Total" + currencyNewline;
                            default: return string.Empty;
                        }
                    }

                    if (colNo == this.Description.Number)
                    {
                        return "Description";
                    }
                    else if (colNo == this.Notes.Number)
                    {
                        return "Notes";
                    }
                    else if (colNo == this.TimeBonus.Number)
                    {
                        // In Both mode bonus and penalty have separate columns; in any other mode
                        // this one column carries the combined time and is titled Bonus/Penalty.
                        if (this.PrintJob.courseVariant.Course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode == ComplexScoringConfig.BonusPenaltyMode.Both)
                        {
                            return "Bonus";
                        }
                        else
                        {
                            return "Bonus/Penalty";
                        }
                    }
                    else if (colNo == this.TimePenalty.Number)
                    {
                        return "Penalty";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                protected override PrintJobBase.Borders ColumnBordersCell(int columnNo)
                {
                    return this.GetBorders();
                }

                protected override PrintJobBase.Borders ColumnBordersTitle(int columnNo)
                {
                    return this.GetBorders();
                }

                /// <summary>
                /// Titles and cells share one rule: no borders on narrow paper, a full grid
                /// otherwise.
                /// </summary>
                private PrintJobBase.Borders GetBorders()
                {
                    // Grid
                    if (this.PrintJob.NarrowPaper)
                    {
                        return null;
                    }
                    else
                    {
                        return PrintJobBase.Borders.All;
                    }
                }


                /// <summary>
                /// Renders one split as one row of the sheet, taking each value from the
                /// SplitWorking given at construction and the course settings reached through the
                /// group's print job.
                /// </summary>
                private class TeamResultSheetGroupRow : TeamResultSheetGroup.GroupRow<CalculatedResult.TeamResultSheet.TeamResultSheetGroup>
                {
                    private CalculatedResult.SplitWorking split;

                    public TeamResultSheetGroupRow(CalculatedResult.TeamResultSheet.TeamResultSheetGroup group, CalculatedResult.SplitWorking split)
                        : base(group)
                    {
                        this.split = split;
                    }

                    /// <summary>
                    /// Returns an empty string wherever a split has no value for a column, and for
                    /// any column number the group does not know.
                    /// </summary>
                    public override string ColumnValue(int colNo)
                    {
                        if (base.Group.PunchTimes.ContainsColumnNo(colNo))
                        {
                            // The repeat pointer of the punch column picks the competitor whose
                            // punch time is read for this split.
                            PunchCompetitor rotogainingCompetitor = this.Group.PrintJob.punchCompetitors[base.Group.PunchTimes.GetRepeatPtrFromColumnNumber(colNo)];
                            TimeSpan? punchTime = this.split.PunchTime(null, rotogainingCompetitor);

                            if (!punchTime.HasValue)
                            {
                                return string.Empty;
                            }
                            else
                            {
                                string val = this.Group.PrintJob.courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, punchTime);
                                // A dagger is appended when ShowMultiplePunchesSymbol returns true
                                // for this split and competitor.
                                if (CalculatedResult.TeamResultSheet.ShowMultiplePunchesSymbol(this.split, rotogainingCompetitor))
                                {
                                    val += "†";
                                }
                                return val;
                            }
                        }
                        else if (base.Group.Points.ContainsColumnNo(colNo))
                        {
                            RepeatingColumnPattern.Pointers pointers = base.Group.Points.GetPointersFromColumnNumber(colNo);
                            ComplexScoringConfig.PointsSettings pointsSettings = this.Group.PrintJob.courseVariant.Course.ComplexScoringConfig.PointsSettings[pointers.RepeatPtr];
                            switch (pointers.PatternPtr)
                            {
                                // Position 0 (titled Change) shows this split's own points from
                                // ResultDetail; position 1 (titled Total) shows the running
                                // ResultDetailTotals. A points set with no value gives an empty
                                // cell.
                                case 0:
                                    decimal? total = this.split.ResultDetail.GetPointsTotal(pointsSettings.PointsSetNumber);
                                    if (total.HasValue)
                                    {
                                        return this.Group.PrintJob.courseVariant.Course.FormatPoints(total.Value, false, pointsSettings);
                                    }
                                    else
                                    {
                                        return string.Empty;
                                    }
                                case 1:
                                    decimal? change = this.split.ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber);
                                    if (change.HasValue)
                                    {
                                        return this.Group.PrintJob.courseVariant.Course.FormatPoints(change.Value, false, pointsSettings);
                                    }
                                    else
                                    {
                                        return string.Empty;
                                    }
                                default: return string.Empty;
                            }

                        }
                        else if (colNo == base.Group.Description.Number)
                        {
                            // Description shows the split's long control name.
                            return this.split.ControlNameLong;
                        }
                        else if (colNo == base.Group.Notes.Number)
                        {
                            // Notes gathers the split's own notes first, then bonus/penalty and
                            // points text that have no column of their own, and joins them with ";
                            // ".
                            List<string> lVals = new List<string>();

                            lVals.AddRange(this.split.Notes);

                            // Time Bonus/Penalty if not already shown
                            if (this.Group.PrintJob.courseVariant.Course.ComplexScoringConfig.TimeSettings == null || this.Group.PrintJob.courseVariant.Course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode != ComplexScoringConfig.BonusPenaltyMode.Both)
                            {
                                // Bonus and penalty go into notes only when there are no time
                                // settings or the mode is not Both; in Both mode they have their
                                // own columns and would otherwise appear twice.
                                CalculatedResult.ResultDetailTotal resultDetailTotal = this.split.ResultDetail;
                                if (resultDetailTotal.TimeBonus.HasValue)
                                {
                                    lVals.Add("Bonus " + this.Group.PrintJob.courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultDetailTotal.TimeBonus));
                                }
                                if (resultDetailTotal.TimePenalty.HasValue)
                                {
                                    lVals.Add("Penalty " + this.Group.PrintJob.courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultDetailTotal.TimePenalty));
                                }
                            }

                            // Points if requested
                            if (this.Group.PrintJob.courseVariant.Course.ComplexScoringConfig.PointsSettings != null)
                            {
                                // A points set adds a note only when the split has a value for it,
                                // the note is not suppressed for that set, and the set hides its
                                // change column, so the change still appears somewhere on the row.
                                foreach (ComplexScoringConfig.PointsSettings pointsSettings in this.Group.PrintJob.courseVariant.Course.ComplexScoringConfig.PointsSettings)
                                {
                                    CalculatedResult.ResultDetailTotal resultDetailTotal = this.split.ResultDetail;
                                    decimal? total = resultDetailTotal.GetPointsTotal(pointsSettings.PointsSetNumber);
                                    if (total.HasValue && !this.split.GetPointsSuppressNote(pointsSettings.PointsSetNumber) && pointsSettings.HideChangeColumn)
                                    {
                                        lVals.Add(this.Group.PrintJob.courseVariant.Course.FormatPoints(resultDetailTotal.GetPointsTotal(pointsSettings.PointsSetNumber).Value, true, pointsSettings));
                                    }
                                }
                            }
                            // Example: one split note plus a bonus gives the note, then "; ", then
                            // "Bonus " and the formatted time; with nothing to show the cell is
                            // empty.
                            return string.Join("; ", lVals.ToArray());
                        }
                        else if (colNo == base.Group.TimeBonus.Number)
                        {
                            // In Both mode the column shows only the bonus; in any other mode it
                            // shows TimeTotal, the combined value that the Bonus/Penalty title
                            // refers to.
                            if (this.Group.PrintJob.courseVariant.Course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode == ComplexScoringConfig.BonusPenaltyMode.Both)
                            {
                                if (this.split.ResultDetail.TimeBonus.HasValue)
                                {
                                    return this.Group.PrintJob.courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, this.split.ResultDetail.TimeBonus);
                                }
                                else
                                {
                                    return string.Empty;
                                }
                            }
                            else
                            {
                                if (this.split.ResultDetail.TimeTotal.HasValue)
                                {
                                    return this.Group.PrintJob.courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, this.split.ResultDetail.TimeTotal);
                                }
                                else
                                {
                                    return string.Empty;
                                }
                            }
                        }
                        else if (colNo == base.Group.TimePenalty.Number)
                        {
                            // Penalty shows only this split's own penalty, not the running total.
                            if (this.split.ResultDetail.TimePenalty.HasValue)
                            {
                                return this.Group.PrintJob.courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, this.split.ResultDetail.TimePenalty);
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read-only snapshot of one stored result together with its public splits; all values are
        /// fixed by the constructor behind private setters.
        /// </summary>
        public class ResultPublic
        {
            public ResultPublic(StoredResult3 storedResult, bool needsCoordination, bool timeOrderUsed, TimeSpan? startTime, int matchPercent, SplitPublic[] splits)
            {
                this.StoredResult = storedResult;
                this.NeedsCoordination = needsCoordination;
                this.TimeOrderUsed = timeOrderUsed;
                this.StartTime = startTime;
                this.MatchPercent = matchPercent;
                this.Splits = splits;
            }

            public StoredResult3 StoredResult { get; private set; }
            public bool NeedsCoordination { get; private set; }
            public bool TimeOrderUsed { get; private set; }
            public TimeSpan? StartTime { get; private set; }
            public int MatchPercent { get; private set; }
            public SplitPublic[] Splits { get; private set; }
        }

        /// <summary>
        /// One reason for disqualification. Instances are built only through the three factory
        /// methods, each setting one of control, standard code or message together with the DNF
        /// flag.
        /// </summary>
        public class DisqReason
        {
            /// <summary>
            /// A missed control always counts as DNF-equivalent; a standard code never does;
            /// OtherReason takes the flag from the caller.
            /// </summary>
            public static DisqReason MissedControl(CourseControl control)
            {
                return new DisqReason(true) { control = control };
            }

            public static DisqReason ForStandardCode(DisqReasonConfig.StandardCode standardCode)
            {
                return new DisqReason(false) { standardCode = standardCode };
            }

            public static DisqReason OtherReason(bool reasonEquatesToDNF, string message)
            {
                return new DisqReason(reasonEquatesToDNF) { message = message };
            }

            private CourseControl control;
            private DisqReasonConfig.StandardCode? standardCode = null;
            private string message;
            private bool reasonEquatesToDNF;

            private DisqReason(bool reasonEquatesToDNF)
            {
                this.reasonEquatesToDNF = reasonEquatesToDNF;
            }

            public CourseControl Control
            {
                get
                {
                    return this.control;
                }
            }

            public DisqReasonConfig.StandardCode? StandardCode
            {
                get
                {
                    return this.standardCode;
                }
            }

            public bool ReasonEquatesToDNF
            {
                get
                {
                    return this.reasonEquatesToDNF;
                }
            }

            /// <summary>
            /// Precedence: a non-empty message wins, then a missed control, then a standard code,
            /// and "unknown" when none is set. Example: a control whose NumberForDisqReason is 5,
            /// with no message, gives "m5".
            /// </summary>
            public string ReasonString
            {
                get
                {
                    // Use the reason code if set previously during result processing
                    if (!string.IsNullOrEmpty(this.message))
                    {
                        return this.message;
                    }
                    else if (this.control != null)
                    {
                        return "m" + this.control.NumberForDisqReason;
                    }
                    else if (this.standardCode != null)
                    {
                        return DisqReasonHelper.StandardCodeToString(this.standardCode.Value);
                    }
                    else
                    {
                        return "unknown";
                    }
                }
            }

            /// <summary>
            /// Delegates so the reason reads the same wherever the object is turned into text.
            /// </summary>
            public override string ToString()
            {
                return this.ReasonString;
            }
        }

        /// <summary>
        /// Read-only public form of one split, fixed at construction; points per points set are
        /// kept privately and read through GetPointsTotal.
        /// </summary>
        public class SplitPublic
        {
            public SplitPublic(string publishedCode, ControlMaster controlMaster, CourseControl courseControl, string controlNameLong, string sequence, CombinedPunch punch, PrecedenceTimeDetails precedenceDetails, TimeSpan? timeOfDay, TimeSpan? total, TimeSpan? elapsed, TimeSpan? leg, decimal points, decimal penaltyPoints, int? laps, Color textColour, DisqReason[] disqReasons, bool suppressSplit, Dictionary<int, decimal?> pointsSets)
            {
                this.PublishedCode = publishedCode;
                this.ControlMaster = controlMaster;
                this.CourseControl = courseControl;
                this.ControlNameLong = controlNameLong;
                this.Sequence = sequence;
                this.Punch = punch;
                this.PrecedenceDetails = precedenceDetails;
                this.TimeOfDay = timeOfDay;
                this.Total = total;
                this.Elapsed = elapsed;
                this.Leg = leg;
                this.Points = points;
                this.PenaltyPoints = penaltyPoints;
                this.Laps = laps;
                this.TextColour = textColour;
                this.DisqReasons = disqReasons;
                this.SuppressSplit = suppressSplit;
                this.pointsSets = pointsSets;
            }

            public string PublishedCode { get; private set; }
            public ControlMaster ControlMaster { get; private set; }
            public CourseControl CourseControl { get; private set; }
            public string ControlNameLong { get; private set; }
            public string Sequence { get; private set; }
            public CombinedPunch Punch { get; private set; }
            public PrecedenceTimeDetails PrecedenceDetails { get; private set; }
            public TimeSpan? TimeOfDay { get; private set; }
            public TimeSpan? Total { get; private set; }
            public TimeSpan? Elapsed { get; private set; }
            public TimeSpan? Leg { get; private set; }
            public decimal Points { get; private set; }
            public decimal PenaltyPoints { get; private set; }
            public int? Laps { get; private set; }
            public Color TextColour { get; private set; }
            public DisqReason[] DisqReasons { get; private set; }
            public bool SuppressSplit { get; private set; }

            private Dictionary<int, decimal?> pointsSets;
            /// <summary>
            /// Returns null both for a points set number not present and for a set stored with a
            /// null value, so callers cannot tell those two cases apart.
            /// </summary>
            public decimal? GetPointsTotal(int pointsSetNumber)
            {
                if (this.pointsSets.ContainsKey(pointsSetNumber))
                {
                    return this.pointsSets[pointsSetNumber];
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Finished state of one split. Its ResultDetail is built in the constructor from this
        /// split's own details, while ResultDetailTotals is passed in as the running totals.
        /// </summary>
        private class SplitFinal
        {
            private ResultDetail[] resultDetails;

            public SplitFinal(SplitWorking.ResultWorking result, CourseControl courseControl, CombinedPunch punch,
                bool invalid, TimeSpan? elapsedAllowForExcluded, TimeSpan? minPunchTime, TimeSpan? maxPunchTime, TimeSpan? finishTime,
                  ResultDetail[] resultDetails, ResultDetailTotal resultDetailTotals, int? laps)
            {
                this.Result = result;
                this.CourseControl = courseControl;
                this.Punch = punch;
                this.Invalid = invalid;
                this.ElapsedAllowForExcluded = elapsedAllowForExcluded;
                this.MinPunchTime = minPunchTime;
                this.MaxPunchTime = maxPunchTime;
                this.FinishTime = finishTime;

                this.resultDetails = resultDetails;
                // ResultDetail combines only the details given for this split; the raw array is
                // kept as well for filtering by custom output group.
                this.ResultDetail = new ResultDetailTotal(result, resultDetails);
                this.ResultDetailTotals = resultDetailTotals;
                this.Laps = laps;
            }

            /// <summary>
            /// Applies the running bonus and penalty from ResultDetailTotals to the elapsed time
            /// passed in, returning null when there is no elapsed time. Example: 60:00 elapsed with
            /// a 2:00 bonus and a 5:00 penalty gives 63:00; a missing bonus or penalty is skipped.
            /// </summary>
            public TimeSpan? CalculateTotalBasic(TimeSpan? elapsedTimeToUse)
            {
                if (!elapsedTimeToUse.HasValue)
                {
                    return null;
                }
                else
                {
                    TimeSpan totalLocal = elapsedTimeToUse.Value;
                    ResultDetailTotal resultDetailTotal = this.ResultDetailTotals;
                    if (resultDetailTotal.TimeBonus.HasValue)
                    {
                        totalLocal = totalLocal - (TimeSpan)resultDetailTotal.TimeBonus;
                    }
                    if (resultDetailTotal.TimePenalty.HasValue)
                    {
                        totalLocal = totalLocal + (TimeSpan)resultDetailTotal.TimePenalty;
                    }
                    return totalLocal;
                }
            }

            /// <summary>
            /// Keeps the details whose CustomOutputGroup equals groupName by string value, in
            /// stored order; a name with no match gives an empty array.
            /// </summary>
            public ResultDetail[] ResultDetailsForCustomOutputGroup(string groupName)
            {
                List<ResultDetail> resultDetails = new List<ResultDetail>();
                foreach (ResultDetail resultDetail in this.resultDetails)
                {
                    if (resultDetail.CustomOutputGroup == groupName)
                    {
                        resultDetails.Add(resultDetail);
                    }
                }
                return resultDetails.ToArray();
            }


            public SplitWorking.ResultWorking Result { get; private set; }
            public CourseControl CourseControl { get; private set; }
            public CombinedPunch Punch { get; private set; }
            public bool Invalid { get; private set; }
            public TimeSpan? ElapsedAllowForExcluded { get; private set; }
            public TimeSpan? MinPunchTime { get; private set; }
            public TimeSpan? MaxPunchTime { get; private set; }
            public TimeSpan? FinishTime { get; private set; }
            public ResultDetailTotal ResultDetail { get; private set; }
            public ResultDetailTotal ResultDetailTotals { get; private set; }
            public int? Laps { get; private set; }
        }

        /// <summary>
        /// Running figures after a split: finish time, total excluded time, total and result
        /// totals, fixed at construction.
        /// </summary>
        private class SplitTotal
        {
            public SplitTotal(TimeSpan? finishTime, TimeSpan totalExcluded, TimeSpan? total, ResultDetailTotal resultDetailTotals)
            {
                this.FinishTime = finishTime;
                this.TotalExcluded = totalExcluded;
                this.Total = total;
                this.ResultDetailTotals = resultDetailTotals;
            }

            public TimeSpan? FinishTime { get; private set; }
            public TimeSpan TotalExcluded { get; private set; }
            public TimeSpan? Total { get; private set; }
            public ResultDetailTotal ResultDetailTotals { get; private set; }
        }

        /// <summary>
        /// One footer line: blank, a single text that may be large, or a title and value with an
        /// optional note. Only the factory members create instances.
        /// </summary>
        private class FooterLine
        {
            /// <summary>
            /// Returns a new instance on each call, with every text null and Large false.
            /// </summary>
            public static FooterLine Blank
            {
                get
                {
                    return new FooterLine();
                }
            }

            /// <summary>
            /// Text2 and Text3 stay null for a single-text line.
            /// </summary>
            public static FooterLine Single(string text, bool large = false)
            {
                return new FooterLine() { text1 = text, large = large };
            }

            /// <summary>
            /// Lines built this way are never large.
            /// </summary>
            public static FooterLine TitleAndValue(string title, string value, string note = null)
            {
                return new FooterLine() { text1 = title, text2 = value, text3 = note };
            }


            private FooterLine() { }

            private string text1;
            public string Text1
            {
                get
                {
                    return this.text1;
                }
            }

            private string text2;
            public string Text2
            {
                get
                {
                    return this.text2;
                }
            }

            private string text3;
            public string Text3
            {
                get
                {
                    return this.text3;
                }
            }

            private bool large;
            public bool Large
            {
                get
                {
                    return this.large;
                }
            }
        }

        /// <summary>
        /// A CSV of processed complex-scoring data, identified by a key made of the processor's
        /// type name plus an optional legend. Equality and hashing use only this key, so two files
        /// from the same processor and legend compare equal whatever their contents.
        /// </summary>
        private class ComplexScoringProcessedDataFile
        {
            /// <summary>
            /// Uses "_" plus the entry's displayed bib number as the legend, e.g. processor type P
            /// and bib 12 give the key P_12. The entry is cast to EntryEvent to read the bib.
            /// </summary>
            public ComplexScoringProcessedDataFile(GaldaVio.Base.CSV file, ResultProcessorBase processor, IEntryEventForCalculatedResult entry)
                : this(file, processor, "_" + (entry as EntryEvent).BibNumberForDisplay(true).Number)
            { }

            public ComplexScoringProcessedDataFile(GaldaVio.Base.CSV file, ResultProcessorBase processor, string extraLegend = null)
            {
                this.file = file;
                this.fileKey = processor.GetType().Name;
                // A null or empty legend leaves the key as the bare type name.
                if (!string.IsNullOrEmpty(extraLegend))
                {
                    this.fileKey += extraLegend;
                }
            }

            /// <summary>
            /// Writes to folder, directory separator, key and ".csv" with the CSV default file
            /// details, e.g. folder out and key P_12 give out/P_12.csv where the separator is '/'.
            /// </summary>
            public void Save(string folder)
            {
                this.file.Save(folder + Path.DirectorySeparatorChar + this.fileKey + ".csv", CSV.DefaultFileDetails);
            }

            /// <summary>
            /// An object of any other type falls back to reference equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is ComplexScoringProcessedDataFile)
                    return Equals(obj as ComplexScoringProcessedDataFile);
                return base.Equals(obj);
            }

            public bool Equals(ComplexScoringProcessedDataFile other)
            {
                return this.fileKey == other.fileKey;
            }

            /// <summary>
            /// Hashes the key only, matching Equals so equal files share a hash.
            /// </summary>
            public override int GetHashCode()
            {
                return this.fileKey.GetHashCode();
            }

            /// <summary>
            /// The same reference, including both null, is equal; exactly one null is not equal;
            /// otherwise the keys are compared.
            /// </summary>
            public static bool operator ==(ComplexScoringProcessedDataFile x, ComplexScoringProcessedDataFile y)
            {
                if (Object.ReferenceEquals(x, y))
                    return true;
                if ((object)x == null || (object)y == null)
                    return false;
                return x.Equals(y);
            }

            public static bool operator !=(ComplexScoringProcessedDataFile c1, ComplexScoringProcessedDataFile c2)
            {
                return !(c1 == c2);
            }

            private GaldaVio.Base.CSV file;
            private string fileKey;
        }

        private partial class SplitWorking : IFreeOrderStageRunSplit
        {
            /// <summary>
            /// Links a new split to the previous one. The last course-control number, time of day
            /// and elapsed time come from the previous split if it has a course control, or else
            /// are carried over from what that split itself inherited, so splits without a control
            /// pass along the last real one. Example: A on control 31, B with none; C gets 31 and
            /// A's times through B.
            /// </summary>
            private SplitWorking(ResultWorking result, SplitWorking previousSplit)
            {
                this.result = result;
                this.previousCourseControlNumber = null;
                this.previousCourseControlTimeOfDay = null;
                this.previousCourseControlElapsedAllowForExcluded = null;
                if (previousSplit != null)
                {
                    if (previousSplit.CourseControl != null)
                    {
                        this.previousCourseControlNumber = previousSplit.CourseControl.Number;
                        this.previousCourseControlTimeOfDay = previousSplit.TimeOfDay;
                        this.previousCourseControlElapsedAllowForExcluded = previousSplit.ElapsedAllowForExcluded;
                    }
                    else
                    {
                        this.previousCourseControlNumber = previousSplit.previousCourseControlNumber;
                        this.previousCourseControlTimeOfDay = previousSplit.previousCourseControlTimeOfDay;
                        this.previousCourseControlElapsedAllowForExcluded = previousSplit.previousCourseControlElapsedAllowForExcluded;
                    }
                }
                // Excluded time accumulates along the chain: the previous split's TotalExcluded
                // becomes this split's starting amount, zero for the first split.
                this.previousTotalExcluded = TimeSpan.Zero;
                if (previousSplit != null)
                {
                    this.previousTotalExcluded += previousSplit.TotalExcluded;
                }
                this.previousResultDetailTotal = null;
                if (previousSplit != null)
                {
                    // Running result totals and finish time are taken from the previous split; for
                    // the first split both stay null.
                    this.previousResultDetailTotal = previousSplit.ResultDetailTotals;
                }
                this.previousFinishTime = null;
                if (previousSplit != null)
                {
                    this.previousFinishTime = previousSplit.FinishTime;
                }
            }

            /// <summary>
            /// These setters only store values; nothing is calculated when they run.
            /// SetLapScoreManual replaces only the lap score set here.
            /// </summary>
            public void SetLapDetails(int laps, decimal lapScore, TimeSpan? lapTime, bool lapCanBeFastest, string lapSectionName)
            {
                this.laps = laps;
                this.lapScore = lapScore;
                this.lapTime = lapTime;
                this.lapCanBeFastest = lapCanBeFastest;
                this.lapSectionName = lapSectionName;
            }

            public void SetLapScoreManual(decimal lapScore)
            {
                this.lapScore = lapScore;
            }

            /// <summary>
            /// Kept apart from the finish time inherited from the previous split.
            /// </summary>
            public void FinishTimeAdjust(TimeSpan? finishTime)
            {
                this.finishTimeAdjusted = finishTime;
            }

            public void SetDisciplineDetails(string disciplineCurrent, TimeSpan? disciplineTimeTaken, decimal disciplineTimeLimitPenalty)
            {
                this.disciplineCurrent = disciplineCurrent;
                this.disciplineTimeTaken = disciplineTimeTaken;
                this.disciplineTimeLimitPenalty = disciplineTimeLimitPenalty;
            }

            public void SetStageTime(TimeSpan? stageTime, string stageRunDisqReason)
            {
                this.stageTime = stageTime;
                this.stageRunDisqReason = stageRunDisqReason;
            }

            public void SetEta(TimeSpan lower, TimeSpan upper)
            {
                this.etaLower = lower;
                this.etaUpper = upper;
            }

            public void SetRunIsNonCounter()
            {
                this.runIsNonCounter = true;
            }

            public void SetNotEnoughRuns()
            {
                this.notEnoughRuns = true;
            }

            /// <summary>
            /// A null excluded time adds nothing to the list, but the excess is always added to the
            /// running excess.
            /// </summary>
            public void AddExcludedTime(TimeSpan? excluded, TimeSpan excludedExcess)
            {
                if (excluded.HasValue)
                {
                    this.excludedTime.Add((TimeSpan)excluded);
                }
                this.excludedExcess += excludedExcess;
            }


            private TimeSpan? timeOfDay = null;
            private ResultWorking result;
            private CombinedPunch punch;
            private CourseControl courseControl;
            private int repeatCount;
            private ControlMaster controlMaster;
            private PrecedenceTimeDetails precedenceDetails;
            private bool invalid;
            private string descriptionForNoControl;
            private string publishedSequence;
            private string disciplineCurrent;
            private TimeSpan? disciplineTimeTaken = null;
            private decimal disciplineTimeLimitPenalty;
            private bool lapCanBeFastest;
            private string lapSectionName;
            private int? laps = null;
            private decimal? lapScore = null;
            private TimeSpan? lapTime = null;
            private bool runIsNonCounter;
            private bool notEnoughRuns;
            private string stageRunDisqReason = null;
            private string[] activities;
            private List<ResultDetail> resultDetails = new List<ResultDetail>();
            private List<string> notes = new List<string>();
            /// <summary>
            /// Null until a value is set, so "not set" is told apart from false.
            /// </summary>
            private bool? suppressSplit = null;
            /// <summary>
            /// Points set numbers whose note is suppressed for this split.
            /// </summary>
            private List<int> pointsSetsSuppressNotes = new List<int>();

            /// <summary>
            /// The previous-split fields below are filled by the constructor from the chain of
            /// earlier splits.
            /// </summary>
            private int? previousCourseControlNumber = null;
            private TimeSpan? previousCourseControlTimeOfDay = null;
            private TimeSpan? previousCourseControlElapsedAllowForExcluded = null;
            private TimeSpan previousTotalExcluded = TimeSpan.Zero;
            /// <summary>
            /// One entry per non-null excluded time passed to AddExcludedTime.
            /// </summary>
            private List<TimeSpan> excludedTime = new List<TimeSpan>();
            private TimeSpan excludedExcess = TimeSpan.Zero;
            private TimeSpan? total = null;
            private TimeSpan? stageTime = null;
            private ResultDetailTotal previousResultDetailTotal = null;
            private TimeSpan? previousFinishTime = null;
            private TimeSpan? finishTimeAdjusted = null;
            private TimeSpan? etaLower = null;
            private TimeSpan? etaUpper = null;
        }
    }
}
