/*
 * Ranks entries on their points within a ranking group and turns each entry's position into bonus
 * lines. AddToRankingCoordinator wraps an entry's points in a component. It files that component
 * in a shared RankingPointsResultSet on the result's coordinator, looked up by RankingNo. When the
 * coordinator calls Coordinate, the set sorts its components with a comparison based only on
 * points and hands them to a ResultHelper to sort and assign positions. SetPosition, part of the
 * IResult contract, stores the position and builds the ranking bonus from it. Position and Bonus
 * stay unset until that happens.
 */
using GaldaVio.Base;
using GaldaVio.NorvoLor.ComplexScoringConfig;
using System.Collections.Generic;

namespace GaldaVio.NorvoLor
{
    /// <summary>
    /// Complex scoring system result
    /// </summary>
    public partial class ComplexScoringResult
    {
        /// <summary>
        /// Result processors
        /// </summary>
        static partial class ResultProcessorContainer
        {
            /// <summary>
            /// Ranking points result component.
            /// </summary>
            private class RankingPointsResultComponent : ResultComponentBase, IResult<ResultsOptionsRanking>
            {
                private ComplexScoringResult result;
                private string description;
                private RankingPoints rankingPoints;
                private decimal points;
                private Position position;
                /// <summary>
                /// Builds the bonus lines for a position from the RankingBonus configuration.
                /// </summary>
                private RankingBonusResultComponent rankingBonusResultComponent = new RankingBonusResultComponent();
                /// <summary>
                /// Null until SetPosition has run.
                /// </summary>
                private ResultDetailTotal bonus;

                /// <summary>
                /// Groups every component sharing one ranking number so that positions are assigned
                /// across the whole group.
                /// </summary>
                private class RankingPointsResultSet : ResultCoordinator.ResultCoordinatorItemBase
                {
                    private ResultHelper<RankingPointsResultComponent, ResultsOptionsRanking> resultHelper;
                    private List<RankingPointsResultComponent> results = new List<RankingPointsResultComponent>();
                    public RankingPointsResultSet(int number)
                        : base(number)
                    {
                        resultHelper = new ResultHelper<RankingPointsResultComponent, ResultsOptionsRanking>(CompareResults, new ResultsOptionsRanking());
                    }

                    /// <summary>
                    /// Add the result to be coordinated.
                    /// </summary>
                    /// <param name="result">Result.</param>
                    public void AddResult(RankingPointsResultComponent result)
                    {
                        results.Add(result);
                    }

                    /// <summary>
                    /// Only points decide the order, and the options and equality flag are ignored,
                    /// so equal points compare as 0. HighestFirst reverses the order. Example: 30
                    /// against 20 compares as positive, becomes negative and so places 30 first.
                    /// </summary>
                    private int CompareResults(RankingPointsResultComponent x, RankingPointsResultComponent y, ResultsOptionsRanking resultsOptions, bool compareForEquals)
                    {
                        int r = x.points.CompareTo(y.points);
                        if (x.rankingPoints.HighestFirst)
                            r = 0 - r;
                        return r;
                    }

                    /// <summary>
                    /// Performs the coordination of the results.
                    /// </summary>
                    public override void Coordinate()
                    {
                        // Sorts a copy, which leaves the insertion order of results unchanged.
                        RankingPointsResultComponent[] sortedResults = results.ToArray();
                        resultHelper.SortAndSetPositions(sortedResults);
                    }
                }

                /// <summary>
                /// Creates the set for a ranking number the first time it is used and registers it
                /// on the coordinator, so later entries with the same number join it.
                /// </summary>
                public static RankingPointsResultComponent AddToRankingCoordinator(ComplexScoringResult result, string description, RankingPoints rankingPoints, decimal points)
                {
                    RankingPointsResultComponent rankingPointsResultComponent = new RankingPointsResultComponent(result, description, rankingPoints, points);
                    RankingPointsResultSet rankingResultSet = result.coordinator.GetItem<RankingPointsResultSet>(rankingPoints.RankingNo);
                    if (rankingResultSet == null)
                    {
                        rankingResultSet = new RankingPointsResultSet(rankingPoints.RankingNo);
                        result.coordinator.AddItem(rankingResultSet);
                    }
                    rankingResultSet.AddResult(rankingPointsResultComponent);
                    return rankingPointsResultComponent;
                }

                /// <summary>
                /// Initializes a new instance of the <see cref="RankingPointsResultComponent"/> class.
                /// </summary>
                /// <param name="result">Result.</param>
                /// <param name="description">Description.</param>
                /// <param name="rankingPoints">Ranking points.</param>
                /// <param name="points">Points.</param>
                private RankingPointsResultComponent(ComplexScoringResult result, string description, RankingPoints rankingPoints, decimal points)
                {
                    this.result = result;
                    this.description = description;
                    this.rankingPoints = rankingPoints;
                    this.points = points;
                }

                /// <summary>
                /// The description given at creation labels the bonus lines built for this
                /// position.
                /// </summary>
                public void SetPosition(Position position, ResultsOptionsRanking resultsOptions)
                {
                    this.position = position;
                    bonus = rankingBonusResultComponent.AddRankingBonusLines(result, rankingPoints.RankingBonus, description, position, null, false);
                }

                /// <summary>
                /// Every ranking entry counts as competitive.
                /// </summary>
                public bool AreNonCompetitive(ResultsOptionsRanking resultsOptions)
                {
                    return false;
                }

                /// <summary>
                /// Every ranking entry counts as having a result.
                /// </summary>
                public bool NoResult(ResultsOptionsRanking resultsOptions)
                {
                    return false;
                }

                /// <summary>
                /// Gets the position.
                /// </summary>
                /// <value>The position.</value>
                public Position Position { get { return position; } }

                /// <summary>
                /// Gets the bonus (or penalty).
                /// </summary>
                /// <value>The bonus.</value>
                public ResultDetailTotal Bonus { get { return bonus; } }
            }
        }
    }
}
