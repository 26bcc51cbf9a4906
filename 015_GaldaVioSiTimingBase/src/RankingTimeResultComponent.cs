/*
 * Ranks the times of competitors who share a ranking number and turns each competitor's position
 * into bonus lines. Each component joins a set in the shared coordinator keyed by RankingNo. On
 * Coordinate, the set hands all its members to a result helper with CompareResults as the
 * ordering, and the helper sorts them and sets their positions. SetPosition stores the position
 * and at once builds the bonus lines, so Position and Bonus stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private class RankingTimeResultComponent : ResultComponentBase, IResult<ResultsOptionsRanking>
            {
                #region fields

                private ComplexScoringResult result;
                private string description;
                private ComplexScoringConfig.RankingTime rankingTime;
                private TimeSpan timeTaken;
                /// <summary>
                /// Passed through to the ranking bonus lines; null means no extra multiplier.
                /// </summary>
                private decimal? extraPointsMultiplier;
                private Position position;
                private ResultDetailTotal bonus;

                /// <summary>
                /// Each component has its own instance for building the bonus lines for its
                /// position.
                /// </summary>
                private RankingBonusResultComponent rankingBonusResultComponent = new RankingBonusResultComponent();

                #endregion

                #region properties

                public TimeSpan TimeTaken
                {
                    get { return timeTaken; }
                }

                #endregion
                
                #region constructors

                private RankingTimeResultComponent(ComplexScoringResult result, String description, ComplexScoringConfig.RankingTime rankingTime, TimeSpan timeTaken, decimal? extraPointsMultiplier)
                {
                    this.result = result;
                    this.description = description;
                    this.rankingTime = rankingTime;
                    this.timeTaken = timeTaken;
                    this.extraPointsMultiplier = extraPointsMultiplier;
                }

                #endregion

                #region public static methods

                /// <summary>
                /// Finds or creates the set for this RankingNo in the coordinator, so all
                /// components sharing it are ranked against each other.
                /// </summary>
                public static RankingTimeResultComponent AddToRankingCoordinator(ComplexScoringResult result, string description, ComplexScoringConfig.RankingTime rankingTime, TimeSpan timeTaken, decimal? extraPointsMultiplier = null)
                {
                    RankingTimeResultComponent component = new RankingTimeResultComponent(result, description, rankingTime, timeTaken, extraPointsMultiplier);
                    RankingTimeResultSet set = result.coordinator.GetItem<RankingTimeResultSet>(rankingTime.RankingNo);
                    if (set == null)
                    {
                        set = new RankingTimeResultSet(rankingTime.RankingNo);
                        result.coordinator.AddItem(set);
                    }
                    set.AddResult(component);
                    return component;
                }

                #endregion

                #region public methods

                /// <summary>
                /// resultsOptions is not used. The bonus also depends on ApplyIfLostAllBonus from
                /// the ranking configuration.
                /// </summary>
                public void SetPosition(Position position, ResultsOptionsRanking resultsOptions)
                {
                    this.position = position;
                    bonus = rankingBonusResultComponent.AddRankingBonusLines(result, rankingTime.RankingBonus, description, position, extraPointsMultiplier, rankingTime.ApplyIfLostAllBonus);
                }

                /// <summary>
                /// Never non-competitive, so every registered time takes part in the ranking.
                /// </summary>
                public bool AreNonCompetitive(ResultsOptionsRanking resultsOptions)
                {
                    return false;
                }

                /// <summary>
                /// Always has a result, so no member is left out of the positions.
                /// </summary>
                public bool NoResult(ResultsOptionsRanking resultsOptions)
                {
                    return false;
                }

                #endregion

                #region public properties

                public Position Position
                {
                    get { return position; }
                }

                public ResultDetailTotal Bonus
                {
                    get { return bonus; }
                }

                #endregion

                #region private class RankingTimeResultSet

                private class RankingTimeResultSet : ResultCoordinator.ResultCoordinatorItemBase
                {
                    /// <summary>
                    /// Built with an empty options object, because the ordering reads no options.
                    /// </summary>
                    private ResultHelper<RankingTimeResultComponent, ResultsOptionsRanking> resultHelper;
                    private List<RankingTimeResultComponent> results = new List<RankingTimeResultComponent>();

                    public RankingTimeResultSet(int number) : base(number)
                    {
                        resultHelper = new ResultHelper<RankingTimeResultComponent, ResultsOptionsRanking>(CompareResults, new ResultsOptionsRanking());
                    }

                    public void AddResult(RankingTimeResultComponent result)
                    {
                        results.Add(result);
                    }

                    /// <summary>
                    /// Only the time taken is compared, and the options and compareForEquals
                    /// arguments are not used.
                    /// </summary>
                    private int CompareResults(RankingTimeResultComponent x, RankingTimeResultComponent y, ResultsOptionsRanking resultsOptions, bool compareForEquals)
                    {
                        int number = x.timeTaken.CompareTo(y.timeTaken);
                        // Ascending time puts the fastest first; when FastestFirst is false the
                        // order is reversed, so the slowest is first.
                        if (!x.rankingTime.FastestFirst)
                        {
                            number = -number;
                        }
                        return number;
                    }

                    /// <summary>
                    /// Positions are set only here, so bonuses depend on Coordinate having run for
                    /// the set.
                    /// </summary>
                    public override void Coordinate()
                    {
                        RankingTimeResultComponent[] array = results.ToArray();
                        resultHelper.SortAndSetPositions(array);
                    }
                }

                #endregion
            }

            #region private class ResultsOptionsRanking : IResultsOptions

            /// <summary>
            /// Has no members; it only fills the options type parameter that the result helper and
            /// IResult need.
            /// </summary>
            private class ResultsOptionsRanking : IResultsOptions
            {

            }

            #endregion
        }
    }
}
