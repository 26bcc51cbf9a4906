/*
 * Prints relay results: each selected relay class, category or leg selection becomes one printed
 * group of team rows. The constructor builds the results sets once. Each read of Groups fetches
 * the team results again for every set and adds any errors to the print job. Inside a group, the
 * legs are a repeating pair of columns: the leg time, then a second column whose content comes
 * from the base class. A team total column follows. When interim result settings are present, the
 * group narrows to a single leg, both in the columns it shows and in the competitor names it
 * lists.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    public class PrintRelayResults : PrintResultsBase
    {
        private RelayClassResultsSet[] resultsSets;

        /// <summary>
        /// Only the results sets are computed here; team results are fetched later, each time
        /// Groups is read.
        /// </summary>
        public PrintRelayResults(Application application, PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool newPagePerCourse, int? topN, int[] legNumbers, RelayClass[] selectedRelayClasses, bool categoryResults)
            : base(application, printJobParameters, eventObj, printFlags, true, newPagePerCourse, topN)
        {
            this.resultsSets = RelayClassResultsSet.GetResultsSets(selectedRelayClasses, categoryResults, legNumbers);
        }

        protected override string ResultsNameForTitles { get { return "Relay Results"; } }

        protected override PrintReportBase.Group[] Groups
        {
            get
            {
                List<RelayResultsGroup> groupsList = new List<RelayResultsGroup>();
                foreach (RelayClassResultsSet resultsSet in resultsSets)
                {
                    // The topN limit and the interim settings of the set are handed to the results
                    // query. Errors do not stop printing: they are collected and the group is
                    // still built from whatever ReturnValue holds.
                    ReturnValueWithErrors<RelayTeam> resultsErr = RelayTeam.GetResults(resultsSet.RelayClass, resultsSet.Categories, topN, resultsSet.InterimResultSettings, true, false, null);
                    AddErrors(resultsErr.Errors);
                    groupsList.Add(new RelayResultsGroup(this, resultsSet.Title, resultsSet.RelayClass, resultsSet.InterimResultSettings, resultsErr.ReturnValue));
                }

                return groupsList.ToArray();
            }
        }

        private class RelayResultsGroup : ResultsBaseGroup<PrintRelayResults>
        {
            RelayClass relayClass;
            RelayInterimResultSettings interimResultSettings;
            RelayTeam[] teamResults;

            /// <summary>
            /// The last base argument is 1 for an interim leg, where only that leg's runner is
            /// named, and otherwise NumEntryMasters. That is the most names Rows can collect for a
            /// team.
            /// </summary>
            public RelayResultsGroup(PrintRelayResults printJob, string title, RelayClass relayClass, RelayInterimResultSettings interimResultSettings, RelayTeam[] teamResults)
                : base(printJob, title, null, (interimResultSettings != null ? 1 : relayClass.NumEntryMasters))
            {
                this.relayClass = relayClass;
                this.interimResultSettings = interimResultSettings;
                this.teamResults = teamResults;
                // Two columns per leg, so a 4-leg class gives 8 leg columns. Within a pair,
                // PatternPtr 0 is the leg time and PatternPtr 1 is left to the base class.
                // RepeatPtr is the zero-based leg index.
                Legs = new RepeatingColumnPattern(columns, relayClass.NumLegs, 2);
                Time = new Column(columns);
                CompetitorNames = new Column(columns);
            }

            RepeatingColumnPattern Legs { get; set; }
            Column Time { get; set; }

            protected override GroupRow[] Rows
            {
                get
                {
                    List<RelayResultsGroupRow> rowsList = new List<RelayResultsGroupRow>();
                    foreach (RelayTeam teamResult in teamResults)
                    {
                        List<string> competitorNames = new List<string>();
                        // An interim group names only the competitor on the interim leg. A full
                        // result lists each entry master from 1 to NumEntryMasters and skips blank
                        // names, so a row can carry fewer names than the group's count.
                        if (interimResultSettings != null)
                        {
                            competitorNames.Add(teamResult.GetResultForLegNumber(interimResultSettings.LegNumber).Entry.NameForDisplay);
                        }
                        else
                        {
                            for (int entryMasterNo = 1; entryMasterNo <= relayClass.NumEntryMasters; entryMasterNo++)
                            {
                                Entry entryMaster = teamResult.GetEntryMaster(entryMasterNo);
                                if (!string.IsNullOrEmpty(entryMaster.NameForDisplay))
                                {
                                    competitorNames.Add(entryMaster.NameForDisplay);
                                }
                            }
                        }
                        rowsList.Add(new RelayResultsGroupRow(this, teamResult, competitorNames.ToArray()));
                    }

                    return rowsList.ToArray();
                }
            }

            /// <summary>
            /// Leg columns are dropped entirely on narrow paper. With interim settings, only the
            /// pair whose RepeatPtr equals LegNumber - 1 is kept; for LegNumber 3, that is
            /// RepeatPtr 2.
            /// </summary>
            protected override bool ColumnApplies(int colNo)
            {
                if (Legs.ContainsColumnNo(colNo))
                {
                    if (PrintJob.NarrowPaper) return false;
                    RepeatingColumnPattern.Pointers ptrs = Legs.GetPointersFromColumnNumber(colNo);
                    return (interimResultSettings == null ? true : ptrs.RepeatPtr == interimResultSettings.LegNumber - 1);
                }
                if (colNo == Position.Number || colNo == BibNumber.Number || colNo == Time.Number) return true;
                // The category column is shown only if the event defines a relay category type;
                // ColumnTitle reads that type's Label for the heading.
                if (colNo == Category.Number) return (PrintJob.eventObj.RelayCategoryType != null);
                return base.ColumnApplies(colNo);
            }

            protected override Font ColumnFontCell(int colNo)
            {
                if (colNo == Time.Number) return PrintJob.GridFontResult; 
                return base.ColumnFontCell(colNo);
            }

            protected override Alignment ColumnAlign(int colNo)
            {
                if (Legs.ContainsColumnNo(colNo))
                {
                    // Leg time columns are centred. The second column of each pair is
                    // left-aligned, like text.
                    if (Legs.GetPointersFromColumnNumber(colNo).PatternPtr == 0)
                    {
                        return Alignment.Centre;
                    }
                    else
                    {
                        return Alignment.Left;
                    }
                }
                if (colNo == Time.Number) return Alignment.Centre;
                return base.ColumnAlign(colNo);
            }

            protected override int? ColumnMaxWidth(int columnNo)
            {
                if (Legs.ContainsColumnNo(columnNo))
                {
                    int ptr = Legs.GetPointersFromColumnNumber(columnNo).PatternPtr;
                    if (ptr == 0)
                    {
                        // Leg time columns are capped at 70. The paired column keeps the base
                        // limit.
                        return 70;
                    }
                    else
                    {
                        return base.ColumnMaxWidth(columnNo);
                    }
                }
                return base.ColumnMaxWidth(columnNo);
            }

            protected override string ColumnTitle(int colNo)
            {
                if (Legs.ContainsColumnNo(colNo))
                {
                    RepeatingColumnPattern.Pointers ptrs = Legs.GetPointersFromColumnNumber(colNo);
                    if (ptrs.PatternPtr == 0)
                    {
                        // Headings are one-based: RepeatPtr 0 is shown as "Leg 1".
                        return "Leg " + (ptrs.RepeatPtr + 1).ToString();
                    }
                    else return base.ColumnTitle(colNo);
                }
                if (colNo == BibNumber.Number) return "Team Number";
                if (colNo == Name.Number) return "Team Name";
                if (colNo == Category.Number)
                {
                    if (PrintJob.eventObj.RelayCategoryType == null) return string.Empty;
                    else return PrintJob.eventObj.RelayCategoryType.Label;
                }
                if (colNo == Time.Number) return "Total";
                return base.ColumnTitle(colNo);
            }

            /// <summary>
            /// Giving the Legs pattern here marks the leg columns as a repeating set that the base
            /// layout keeps together.
            /// </summary>
            protected override RepeatingColumnPattern RepeatingColumnsKeepTogether { get { return Legs; } }

            protected override int[] OverallCols
            {
                get
                {
                    return new int[] { Time.Number };
                }
            }

            /// <summary>
            /// One printed team line. Club and country go to the base class, and the leg time and
            /// total come from the team's results.
            /// </summary>
            private class RelayResultsGroupRow : ResultsBaseGroupRow<RelayResultsGroup>
            {
                RelayTeam teamResult;

                public RelayResultsGroupRow(RelayResultsGroup group, RelayTeam teamResult, string[] competitorNames)
                    : base(group, teamResult.Club, teamResult.Country, competitorNames)
                {
                    this.teamResult = teamResult;
                }

                public override string ColumnValue(int colNo)
                {
                    if (Group.Legs.ContainsColumnNo(colNo))
                    {
                        RepeatingColumnPattern.Pointers ptrs = Group.Legs.GetPointersFromColumnNumber(colNo);
                        // The second column of a leg pair is filled by the base class. Only the
                        // time column, PatternPtr 0, is worked out here.
                        if (ptrs.PatternPtr == 1)
                        {
                            return base.ColumnValue(colNo);
                        }
                        else
                        {
                            EntryEvent eventResult = teamResult.GetResultForLegNumber(ptrs.RepeatPtr + 1);
                            // A leg with no result data prints blank. A disqualified leg prints
                            // its reason instead of a time.
                            if (!eventResult.GotResultData) return string.Empty;
                            if (!eventResult.Result.Disq)
                            {
                                return Group.PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, eventResult.Result.TotalTime);
                            }
                            else
                            {
                                return eventResult.Result.DisqReason;
                            }
                        }
                    }
                    if (colNo == Group.Position.Number) return FormatPosition(teamResult.Position);
                    if (colNo == Group.BibNumber.Number) return teamResult.TeamNumber.ToString();
                    if (colNo == Group.Name.Number) return teamResult.TeamName;
                    if (colNo == Group.Category.Number)
                    {
                        return teamResult.Category;
                    }
                    if (colNo == Group.Time.Number)
                    {
                        // Any team status other than ok is printed by its enum name in place of a
                        // total. An ok team with no time yet prints blank. The status and time are
                        // read with the group's interim settings, so an interim group shows the
                        // total up to that leg.
                        if (teamResult.GetTeamStatus(Group.interimResultSettings) != RelayTeam.Status.ok)
                        {
                            return teamResult.GetTeamStatus(Group.interimResultSettings).ToString();
                        }
                        else if (!teamResult.GetResultTime(Group.interimResultSettings).HasValue)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return Group.PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, teamResult.GetResultTime(Group.interimResultSettings));
                        }
                    }
                    return base.ColumnValue(colNo);
                }

                /// <summary>
                /// Per-leg positions come from the leg's own result, converting the zero-based
                /// repeat index to a one-based leg number.
                /// </summary>
                protected override Position GetRepeatingColumnPosition(int repeatPtr)
                {
                    EntryEvent result = teamResult.GetResultForLegNumber(repeatPtr + 1);
                    return result.Position;
                }
            }
        }
    }
}
