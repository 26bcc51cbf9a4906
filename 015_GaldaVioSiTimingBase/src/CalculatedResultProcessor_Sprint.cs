/*
 * Scores start-sprint controls. Each valid sprint punch with a time is registered with a shared
 * result coordinator. The coordinator later ranks all registered entries by time, and each ranked
 * entry gets penalty points equal to its position in a configured points set. The processor also
 * keeps a tilde-joined list of competitor representations: it is seeded in InitaliseStorage from a
 * manual value and extended with the competitors on each punch. It counts how many competitors did
 * each number of sprints and marks a no-result when a count breaks the configured limits. The
 * export shows the sprint position, the competitor list and the no-result flag.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            /// <summary>
            /// InitaliseStorage must run before ProcessPunch, because it sets the competitor string
            /// that ProcessPunch parses and appends to.
            /// </summary>
            private class StartSprintResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Used both to split the stored competitor string and to join new entries onto it.
                /// </summary>
                private const string CompetitorSeparator = "~";

                /// <summary>
                /// Coordinator item number shared by every SprintTimeRanking, so all entries land
                /// in one SprintTimeResultSet and are ranked together.
                /// </summary>
                private const int SprintRankingNumber = 0;

                /// <summary>
                /// Stays null until a sprint punch is ranked; the export then shows a null
                /// position.
                /// </summary>
                private SprintTimeRanking rankComponent;
                private string punchCompetitorsForExport;
                /// <summary>
                /// True until a sprint punch is processed, and set back to true when any sprint
                /// count breaks its limit.
                /// </summary>
                private bool noResultCombined;

                private class SprintTimeRanking : ResultComponentCoordinatedBase, IResult<ResultProcessorContainerComplex.ResultsOptionsRanking>
                {
                    /// <summary>
                    /// The first call for a coordinator creates and adds the result set, and later
                    /// calls reuse it; each call adds one new entry and returns it.
                    /// </summary>
                    public static SprintTimeRanking AddToRankingCoordinator(CalculatedResult.SplitWorking.ResultWorking result, int destinationPointsSetNumber, TimeSpan timeTaken)
                    {
                        SprintTimeRanking sprintTimeRanking = new SprintTimeRanking(result, destinationPointsSetNumber, timeTaken);
                        SprintTimeResultSet sprintTimeResultSet = result.Coordinator.GetItem<SprintTimeResultSet>(SprintRankingNumber);
                        if (sprintTimeResultSet == null)
                        {
                            sprintTimeResultSet = new SprintTimeResultSet();
                            result.Coordinator.AddItem(sprintTimeResultSet);
                        }
                        sprintTimeResultSet.AddResult(sprintTimeRanking);
                        return sprintTimeRanking;
                    }

                    /// <summary>
                    /// Number of the points set that receives the ranking penalty.
                    /// </summary>
                    private int destinationPointsSetNumber;
                    private TimeSpan timeTaken;
                    private Position position;

                    /// <summary>
                    /// Private, so entries are only made through AddToRankingCoordinator and each
                    /// one is registered with the coordinator.
                    /// </summary>
                    private SprintTimeRanking(CalculatedResult.SplitWorking.ResultWorking result, int destinationPointsSetNumber, TimeSpan timeTaken)
                        : base(result)
                    {
                        this.destinationPointsSetNumber = destinationPointsSetNumber;
                        this.timeTaken = timeTaken;
                    }

                    public TimeSpan TimeTaken
                    {
                        get { return this.timeTaken; }
                    }

                    #region IResult<ResultsOptionsRanking> Members

                    /// <summary>
                    /// Called during ranking. When the position has a result, it adds a "Sprint
                    /// Ranking - " adjustment split whose penalty points equal PositionOrdinal,
                    /// e.g. ordinal 3 adds 3 points to the destination set.
                    /// </summary>
                    public void SetPosition(Position position, ResultProcessorContainerComplex.ResultsOptionsRanking resultsOptions)
                    {
                        this.position = position;
                        if (position.GotResult)
                            resultsOptions.CreateSplitForAdjustment(Result, "Sprint Ranking - " + position.ToString(), false, (split) 
                                => new CalculatedResult.ResultDetail(split, null).AddPenaltyPoints(destinationPointsSetNumber, position.PositionOrdinal));
                    }

                    /// <summary>
                    /// Every sprint entry competes and counts as having a result.
                    /// </summary>
                    public bool AreNonCompetitive(ResultProcessorContainerComplex.ResultsOptionsRanking resultsOptions)
                    {
                        return false;
                    }

                    public bool NoResult(ResultProcessorContainerComplex.ResultsOptionsRanking resultsOptions)
                    {
                        return false;
                    }

                    public Position Position
                    {
                        get { return this.position; }
                    }

                    #endregion

                    /// <summary>
                    /// Coordinator item that collects every sprint entry and ranks them together
                    /// when coordinated.
                    /// </summary>
                    private class SprintTimeResultSet : ResultCoordinator.ResultCoordinatorItemBase<SprintTimeRanking>
                    {
                        public SprintTimeResultSet()
                            : base(SprintRankingNumber)
                        {
                        }

                        /// <summary>
                        /// The order depends only on timeTaken.
                        /// </summary>
                        private int CompareResults(SprintTimeRanking x, SprintTimeRanking y, ResultsOptionsRanking resultsOptions, bool compareForEquals)
                        {
                            return x.timeTaken.CompareTo(y.timeTaken);
                        }

                        /// <summary>
                        /// ResultHelper sorts the entries with CompareResults and sets their
                        /// positions; the options carry createSplitForAdjustment so that
                        /// SetPosition can add penalty splits.
                        /// </summary>
                        protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, SprintTimeRanking[] results)
                        {
                            new ResultHelper<SprintTimeRanking, ResultsOptionsRanking>(
                                CompareResults,
                                new ResultsOptionsRanking(createSplitForAdjustment))
                                .SortAndSetPositions(results);
                        }
                    }
                }

                public StartSprintResultProcessor(CalculatedResult.SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// True when any control in the course variant has a StartSprintControl.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                            if (control.ComplexScoringConfig.StartSprintControl != null)
                                return true;
                        return false;
                    }
                }

                /// <summary>
                /// When several sprint controls name a manual value, the last one in control order
                /// that resolves to a ManualValueString wins; other kinds of manual value are
                /// ignored.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.rankComponent = null;
                    this.noResultCombined = true;
                    this.punchCompetitorsForExport = string.Empty;

                    foreach (CourseControl control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.StartSprintControl != null && !string.IsNullOrEmpty(control.ComplexScoringConfig.StartSprintControl.ManualValueForPreviousCompetitors))
                        {
                            ManualValueString manualValueString = Result.Entry.GetManualValue(control.ComplexScoringConfig.StartSprintControl.ManualValueForPreviousCompetitors) as ManualValueString;
                            if (manualValueString != null)
                                this.punchCompetitorsForExport = manualValueString.Value;
                        }
                    }
                }

                /// <summary>
                /// This processor never marks a split invalid.
                /// </summary>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Only valid splits at sprint controls that have a punch time are handled.
                /// </summary>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.StartSprintControl != null)
                    {
                        if (split.PunchTime().HasValue)
                        {
                            // Each qualifying punch replaces rankComponent with a newly registered
                            // entry; earlier entries are not removed from the coordinator here.
                            this.rankComponent = SprintTimeRanking.AddToRankingCoordinator(Result, split.CourseControl.ComplexScoringConfig.StartSprintControl.DestinationPointsSetNumber, split.PunchTime().Value);
                            split.AddNote("Ranked later");

                            // Counts are built from the whole stored string plus this punch's
                            // competitors, so they cover earlier sprints too. For example, stored
                            // "A~B" and a punch with A give A=2 and B=1.
                            Dictionary<string, int> competitors = new Dictionary<string, int>();
                            // RemoveEmptyEntries means "A~~B" yields two competitors, not three.
                            if (!string.IsNullOrEmpty(this.punchCompetitorsForExport))
                                foreach (string competitor in this.punchCompetitorsForExport.Split(new string[] { CompetitorSeparator }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    if (!competitors.ContainsKey(competitor))
                                        competitors.Add(competitor, 0);
                                    competitors[competitor]++;
                                }
                            foreach (PunchCompetitor punch in split.PunchCompetitors)
                            {
                                if (!competitors.ContainsKey(punch.Representation))
                                    competitors.Add(punch.Representation, 0);
                                competitors[punch.Representation]++;
                                // The separator is added only between entries, so the string never
                                // starts with a tilde.
                                if (this.punchCompetitorsForExport.Length > 0)
                                    this.punchCompetitorsForExport += CompetitorSeparator;
                                this.punchCompetitorsForExport += punch.Representation;
                            }
                            this.noResultCombined = false;

                            // Without CompetitorSprintCount entries no limits are checked and the
                            // result stays valid.
                            if (split.CourseControl.ComplexScoringConfig.StartSprintControl.CompetitorSprintCount != null)
                            {
                                // Counts competitors per sprint count: A=2, B=2 and C=1 give {2:
                                // 2, 1: 1}.
                                Dictionary<int, int> sprintCountToUnitsCompleted = new Dictionary<int, int>();
                                foreach (string competitor in competitors.Keys)
                                {
                                    if (!sprintCountToUnitsCompleted.ContainsKey(competitors[competitor]))
                                        sprintCountToUnitsCompleted.Add(competitors[competitor], 0);
                                    sprintCountToUnitsCompleted[competitors[competitor]]++;
                                }

                                foreach (int sprintCount in sprintCountToUnitsCompleted.Keys)
                                {
                                    StartSprintControlCompetitorSprintCount competitorSprintCount = Array.Find<StartSprintControlCompetitorSprintCount>(
                                            split.CourseControl.ComplexScoringConfig.StartSprintControl.CompetitorSprintCount,
                                            ((findCount) => findCount.SprintCountCompetitor == sprintCount));
                                    // A sprint count passes only if a config entry has the same
                                    // count and either has no maximum or is within it. A count
                                    // with no matching entry fails, and so does {2: 2} against
                                    // MaxNumberCompetitors 1.
                                    if (competitorSprintCount != null && (!competitorSprintCount.MaxNumberCompetitors.HasValue || sprintCountToUnitsCompleted[sprintCount] <= competitorSprintCount.MaxNumberCompetitors.Value))
                                        continue;

                                    // Builds notes such as "2 sprints for 2 competitors" or "1
                                    // sprint for 1 competitor".
                                    StringBuilder message = new StringBuilder();
                                    message.Append(sprintCount);
                                    message.Append(" sprint");
                                    if (sprintCount > 1)
                                        message.Append("s");
                                    message.Append(" for ");
                                    message.Append(sprintCountToUnitsCompleted[sprintCount]);
                                    message.Append(" competitor");
                                    if (sprintCountToUnitsCompleted[sprintCount] > 1)
                                        message.Append("s");
                                    split.AddNote(message.ToString());
                                    // Each failing count adds its own note, and any single failure
                                    // makes the combined result no-result.
                                    this.noResultCombined = true;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Adds the three sprint columns after the base columns; the position is null when
                /// no sprint punch was ranked.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    return new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal))
                    {
                        new ExportColumnPosition(entryEvent, this.rankComponent != null ? this.rankComponent.Position : null, "SprintPosition"),
                        new ExportColumnString(entryEvent, this.punchCompetitorsForExport, "SprintCompetitors"),
                        new ExportColumnBoolean(entryEvent, this.noResultCombined, "SprintNoResult")
                    }.ToArray();
                }
            }
        }
    }
}
