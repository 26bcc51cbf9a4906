/*
 * Prints overall results for combined events, building one printed group per selected combined
 * event class, or one per included category set of a class when full category results are
 * requested. For each group, CombinedEventResult.CalcResults produces the results and any errors,
 * and the errors go to AddErrors before the group is built. The nested group lays out repeating
 * per-event columns plus total, time, handicap and position-improvement columns, and decides which
 * of them apply and how they are titled, aligned, sized and styled. Its row class turns one
 * CombinedEventResult into cell text, choosing by which column or column pattern a column number
 * falls into.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    public class PrintCombinedEventResults : PrintIndividualResultsBase
    {
        /// <summary>
        /// Passed straight to CombinedEventResult.CalcResults for every group; it is not read
        /// anywhere else here.
        /// </summary>
        private bool onlyCompetedAllEvents;
        /// <summary>
        /// Gates the per-event position columns and the position column beside the improvement
        /// label in ColumnApplies.
        /// </summary>
        private bool printEventPositions;
        private CombinedEventClass[] selectedCombinedEventClasses;

        public PrintCombinedEventResults(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool printCompetitorNames, bool newPagePerCourse, int? topN, CategoryResultsFormat categoryResultsFormat, ExtraResultsFormat handicapResultsFormat, EligibilityFieldResult eligibility,
            bool onlyCompetedAllEvents, bool printEventPositions, CombinedEventClass[] selectedCombinedEventClasses)
            : base(application, printJobParameters, eventObj, printFlags, printCompetitorNames, newPagePerCourse, topN, categoryResultsFormat, handicapResultsFormat, eligibility)
        {
            this.onlyCompetedAllEvents = onlyCompetedAllEvents;
            this.printEventPositions = printEventPositions;
            this.selectedCombinedEventClasses = selectedCombinedEventClasses;
        }

        /// <summary>
        /// When the combined event has a non-competitive sort order, titles say "Overall Times"
        /// instead of "Overall Results", matching ColumnApplies hiding the position columns in that
        /// case.
        /// </summary>
        protected override string ResultsNameForTitles { get { return eventObj.CombinedEvent.NonCompetitiveEventSortOrder != null ? "Overall Times" : "Overall Results"; } }
        protected override bool IsCombinedEventPrint { get { return true; } }

        /// <summary>
        /// Rebuilt on every read, so each access recalculates results and adds their errors again.
        /// </summary>
        protected override Group[] Groups
        {
            get
            {
                List<Group> groups = new List<Group>();
                foreach (CombinedEventClass combinedEventClass in selectedCombinedEventClasses)
                    if (categoryResultsFormat.FullCategoryResults())
                    {
                        // Only category sets accepted by IncludeCategories get a group, so a class
                        // can contribute zero, one or several groups; the else branch below always
                        // contributes exactly one group with null categories.
                        foreach (CategoryResultsCategories categoriesGroup in CategoryResultsCategories.GetCategories(combinedEventClass))
                            // only do these categories if they are required by this print
                            if (categoryResultsFormat.IncludeCategories(categoriesGroup))
                                groups.Add(PrintCombinedEventClass(combinedEventClass, categoriesGroup));
                    }
                    else
                        groups.Add(PrintCombinedEventClass(combinedEventClass, null));
                return groups.ToArray();
            }
        }

        /// <summary>
        /// Computes one class's results for an optional category set and wraps them in a printable
        /// group whose title names the class and any filters applied.
        /// </summary>
        private CombinedEventResultsGroup PrintCombinedEventClass(CombinedEventClass classObj, CategoryResultsCategories categories)
        {
            // The two booleans derived from the formats tell CalcResults whether category and
            // handicap positions are to be shown inline, and the Full test tells it to produce
            // handicap results.
            ReturnValueWithErrors<CombinedEventResult> results = CombinedEventResult.CalcResults(
                classObj, categories, eligibility, onlyCompetedAllEvents,
                this.handicapResultsFormat.Value == ExtraResultsFormat.Full, this.topN, this.categoryResultsFormat.Value == CategoryResultsFormat.Inline,
                this.handicapResultsFormat.Value == ExtraResultsFormat.Inline);

            // Errors are collected on the print job rather than stopping the print, so a group is
            // still built from whatever results came back.
            AddErrors(results.Errors);

            // Entries parameters are derived from the same results array that becomes the rows.
            SiTimingPrintJobParticipant.EntriesParameters entriesParameters = SiTimingPrintJobParticipant.EntriesParameters.Get(classObj.CombinedEvent, results.ReturnValue);

            // Title parts are appended with " - "; for example class "Open", categories labelled
            // "Juniors" and full handicap results give "Open - Juniors - " followed by the
            // handicap name. A category set with an empty Categories array adds no label.
            string groupName = classObj.Name;
            if (categories != null && categories.Categories.Length > 0)
                groupName += " - " + categories.Label;
            if (this.handicapResultsFormat.Value == ExtraResultsFormat.Full)
                groupName += " - " + HandicapTypeHelper.HandicapName(classObj);
            if (eligibility != null)
                groupName += " - " + eligibility.ToString();

            return new CombinedEventResultsGroup(
                this,
                groupName,
                entriesParameters,
                classObj,
                results.ReturnValue
            );
        }

        /// <summary>
        /// Column layout and per-column rules for one combined-event results table; the columns
        /// used here are created in the constructor and compared by Number in every override below.
        /// </summary>
        private class CombinedEventResultsGroup : IndividualResultsGroup<PrintCombinedEventResults>
        {
            /// <summary>
            /// The class and results are the ones given by PrintCombinedEventClass, and the rows
            /// are built from results in array order.
            /// </summary>
            private CombinedEventClass classObj;
            private CombinedEventResult[] results;

            private RepeatingColumnPattern Events { get; set; }
            private Column Total { get; set; }
            private Column TotalTime { get; set; }
            private Column Handicap { get; set; }
            private Column HandicapTotal { get; set; }
            private RepeatingColumnPattern PositionImprovementFrom { get; set; }

            public CombinedEventResultsGroup(PrintCombinedEventResults printJob, string title, SiTimingPrintJobParticipant.EntriesParameters entriesParameters, CombinedEventClass classObj, CombinedEventResult[] results)
                : base(
                printJob, title, Entry.BibNumberTypeLabel(classObj.CombinedEvent, true),
                entriesParameters
            )
            {
                this.classObj = classObj;
                this.results = results;

                // One repeat per event detail, two columns per repeat: pattern pointer 0 is the
                // event result cell and pointer 1 its position cell, so three events take six
                // columns, and RepeatPtr indexes EventDetails.
                Events = new RepeatingColumnPattern(columns, classObj.EventDetails.Length, 2);
                Total = new Column(columns);
                TotalTime = new Column(columns);
                Handicap = new Column(columns);
                HandicapTotal = new Column(columns);
                // A single repeat of the same two-column shape: pointer 0 holds the improvement
                // figure and pointer 1 the position it gives.
                PositionImprovementFrom = new RepeatingColumnPattern(columns, 1, 2);

                // CompetitorNames is assigned here after the group's own columns.
                CompetitorNames = new Column(columns);
            }

            /// <summary>
            /// Supplies the text, font and repeating position for one competitor's row.
            /// </summary>
            private class CombinedEventResultsGroupRow : IndividualResultsGroupRow<CombinedEventResultsGroup>
            {
                private CombinedEventResult result;

                public CombinedEventResultsGroupRow(CombinedEventResultsGroup group, CombinedEventResult result)
                    : base(group, result, result.Entry.Club, result.Entry.Country)
                {
                    this.result = result;
                }

                /// <summary>
                /// Event and improvement columns are tested first because they span ranges of
                /// column numbers; the remaining single columns are matched by number, category and
                /// handicap cells may carry an inline position, and the total time cell stays empty
                /// when TotalTime() is null.
                /// </summary>
                public override string ColumnValue(int colNo)
                {
                    if (Group.Events.ContainsColumnNo(colNo))
                    {
                        RepeatingColumnPattern.Pointers pointers = Group.Events.GetPointersFromColumnNumber(colNo);
                        if (pointers.PatternPtr == 0)
                        {
                            // The first argument false asks for the non-handicap display, the same
                            // value the Total column uses, while HandicapTotal passes true.
                            string data = result.EventResultDisplay(false, pointers.RepeatPtr);
                            // With the combined standing after every event, the cell gets a second
                            // line showing the overall result after that event.
                            if (Group.classObj.IncludeCombinedAfterEveryEvent)
                                data += "\r\n" + result.OverallResultDisplay(false, pointers.RepeatPtr);
                            return data;
                        }
                        else
                        {
                            // Without the combined-after-every-event option, the position cell is
                            // left to the base implementation.
                            if (!Group.classObj.IncludeCombinedAfterEveryEvent)
                                return base.ColumnValue(colNo);

                            // Two lines, event position over overall position, so they line up
                            // with the two-line result cell beside them.
                            return FormatPositionForRepeatingColumns(result.EventPosition(pointers.RepeatPtr)) + "\r\n" + FormatPositionForRepeatingColumns(result.OverallPosition(pointers.RepeatPtr));
                        }
                    }
                    else if (Group.PositionImprovementFrom.ContainsColumnNo(colNo))
                    {
                        // Pointer 0 shows the formatted improvement and pointer 1 the position
                        // from PositionImprovementPosition.
                        if (Group.PositionImprovementFrom.GetPointersFromColumnNumber(colNo).PatternPtr == 0)
                            return result.PositionImprovementFormatted;
                        else
                            return FormatPositionForRepeatingColumns(result.PositionImprovementPosition);
                    }
                    else if (colNo == Group.Position.Number)
                        return FormatPosition(result.Position);
                    else if (colNo == Group.BibNumber.Number)
                        return result.Entry.BibNumberForDisplay(true).Number;
                    else if (colNo == Group.Category.Number)
                        return InlinePositionValue(Group.PrintJob.categoryResultsFormat.Value, base.ColumnValue(colNo), result.CategoryPosition);
                    else if (colNo == Group.Total.Number)
                        return result.OverallResultDisplay(false, null);
                    else if (colNo == Group.TotalTime.Number)
                        return result.TotalTime() == null ? string.Empty : result.CombinedEventClass.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, result.TotalTime());
                    else if (colNo == Group.Handicap.Number)
                    {
                        // A null handicap gives an empty value, which is still passed through
                        // InlinePositionValue together with the handicap position.
                        string value = result.Entry.Handicap == null ? string.Empty : result.Entry.Handicap.ToString();
                        return InlinePositionValue(Group.PrintJob.handicapResultsFormat.Value, value, result.HandicapPosition);
                    }
                    else if (colNo == Group.HandicapTotal.Number)
                        return result.OverallResultDisplay(true, null);
                    else
                        return base.ColumnValue(colNo);
                }

                /// <summary>
                /// Both the result and position columns of an event use the discarded font when
                /// that event is discarded for this competitor; all other cells keep the base font.
                /// </summary>
                protected override Font ColumnFontCell(int columnNo)
                {
                    bool discarded = false;
                    if (Group.Events.ContainsColumnNo(columnNo))
                    {
                        RepeatingColumnPattern.Pointers pointers = Group.Events.GetPointersFromColumnNumber(columnNo);
                        if (result.Discarded(pointers.RepeatPtr))
                            discarded = true;
                    }

                    if (discarded)
                        return Group.PrintJob.GridFontDiscarded;
                    else
                        return base.ColumnFontCell(columnNo);
                }

                /// <summary>
                /// An event position is returned only when the class shows positions and does not
                /// include the combined standing after every event; otherwise null is returned.
                /// </summary>
                protected override Position GetRepeatingColumnPosition(int repeatPtr)
                {
                    if (Group.classObj.ShowPosition && !Group.classObj.IncludeCombinedAfterEveryEvent)
                        return result.EventPosition(repeatPtr);

                    return null;
                }
            }

            protected override Group.GroupRow[] Rows
            {
                get
                {
                    List<Group.GroupRow> rows = new List<Group.GroupRow>();

                    foreach (CombinedEventResult result in results)
                        rows.Add(new CombinedEventResultsGroupRow(this, result));

                    return rows.ToArray();
                }
            }

            /// <summary>
            /// The event columns are the pattern whose columns are to be kept together.
            /// </summary>
            protected override RepeatingColumnPattern RepeatingColumnsKeepTogether
            {
                get { return Events; }
            }

            /// <summary>
            /// Total and TotalTime are the columns reported as overall columns.
            /// </summary>
            protected override int[] OverallCols { get { return new int[] { Total.Number, TotalTime.Number }; } }

            /// <summary>
            /// Event result and Total columns always apply; the remaining columns depend on the
            /// print options, the class settings and whether the event is competitive.
            /// </summary>
            protected override bool ColumnApplies(int colNo)
            {
                if (Events.ContainsColumnNo(colNo))
                {
                    // Event position columns need all three of printEventPositions, the class's
                    // ShowPosition and a competitive event.
                    if (Events.GetPointersFromColumnNumber(colNo).PatternPtr == 0)
                        return true;
                    else
                        return PrintJob.printEventPositions && classObj.ShowPosition && classObj.CombinedEvent.NonCompetitiveEventSortOrder == null;
                }
                else if (PositionImprovementFrom.ContainsColumnNo(colNo))
                {
                    // Both improvement columns are hidden unless a starting event pointer is set
                    // and the event is competitive; past that, the label column always shows and
                    // its position column follows printEventPositions.
                    if (!classObj.ShowPositionImprovementFromEventPtr.HasValue || classObj.CombinedEvent.NonCompetitiveEventSortOrder != null)
                        return false;
                    if (PositionImprovementFrom.GetPointersFromColumnNumber(colNo).PatternPtr == 0)
                        return true;
                    else
                        return PrintJob.printEventPositions;
                }
                else if (colNo == Position.Number)
                    return classObj.CombinedEvent.NonCompetitiveEventSortOrder == null;
                else if (colNo == Total.Number)
                    return true;
                else if (colNo == TotalTime.Number)
                    return classObj.TotalTimeColumnApplies;
                else if (colNo == Handicap.Number)
                    return HandicapTypeHelper.HandicapResultsApply(classObj) != HandicapTypeHelper.HandicapResultType.None;
                else if (colNo == HandicapTotal.Number)
                    return HandicapTypeHelper.HandicapResultsApply(classObj) != HandicapTypeHelper.HandicapResultType.None;
                else
                    return base.ColumnApplies(colNo);
            }

            /// <summary>
            /// Only the Total column gets the result font at group level; everything else,
            /// including TotalTime, uses the base font.
            /// </summary>
            protected override Font ColumnFontCell(int colNo)
            {
                if (colNo == Total.Number)
                    return PrintJob.GridFontResult;

                return base.ColumnFontCell(colNo);
            }

            /// <summary>
            /// Result and label columns are left aligned and the position half of each repeating
            /// pattern is right aligned.
            /// </summary>
            protected override Alignment ColumnAlign(int colNo)
            {
                if (Events.ContainsColumnNo(colNo))
                {
                    if (Events.GetPointersFromColumnNumber(colNo).PatternPtr == 0)
                        return Alignment.Left;
                    else
                        return Alignment.Right;
                }
                else if (PositionImprovementFrom.ContainsColumnNo(colNo))
                {
                    if (PositionImprovementFrom.GetPointersFromColumnNumber(colNo).PatternPtr == 0)
                        return Alignment.Left;
                    else
                        return Alignment.Right;
                }
                else if (colNo == Total.Number || colNo == TotalTime.Number || colNo == Handicap.Number || colNo == HandicapTotal.Number)
                    return Alignment.Left;

                return base.ColumnAlign(colNo);
            }

            /// <summary>
            /// Event and improvement columns are capped at 70 while the other columns use the base
            /// maximum.
            /// </summary>
            protected override int? ColumnMaxWidth(int columnNo)
            {
                if (Events.ContainsColumnNo(columnNo) || PositionImprovementFrom.ContainsColumnNo(columnNo))
                    return 70;
                else
                    return base.ColumnMaxWidth(columnNo);
            }

            /// <summary>
            /// Event result columns take the event's title and the improvement columns take the
            /// class's improvement label and "Pos"; event position columns use the base title, and
            /// the handicap total title is the handicap name plus the class's total label.
            /// </summary>
            protected override string ColumnTitle(int colNo)
            {
                if (Events.ContainsColumnNo(colNo))
                {
                    RepeatingColumnPattern.Pointers pointers = Events.GetPointersFromColumnNumber(colNo);
                    if (pointers.PatternPtr == 0)
                        return classObj.EventDetails[pointers.RepeatPtr].EventTitle;
                    else
                        return base.ColumnTitle(colNo);
                }
                else if (PositionImprovementFrom.ContainsColumnNo(colNo))
                {
                    if (PositionImprovementFrom.GetPointersFromColumnNumber(colNo).PatternPtr == 0)
                        return classObj.ShowPositionImprovementFromLabel;
                    else
                        return "Pos";
                }
                else if (colNo == Total.Number)
                    return classObj.LabelForTotal;
                else if (colNo == TotalTime.Number)
                    return "Time";
                else if (colNo == Handicap.Number)
                    return HandicapTypeHelper.HandicapName(classObj);
                else if (colNo == HandicapTotal.Number)
                    return HandicapTypeHelper.HandicapName(classObj) + " " + classObj.LabelForTotal;
                else
                    return base.ColumnTitle(colNo);
            }
        }
    }
}
