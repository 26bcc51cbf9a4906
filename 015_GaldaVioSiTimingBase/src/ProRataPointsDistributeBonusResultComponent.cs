/*
 * Base for sharing a fixed bonus among competitors in proportion to their points. Each
 * competitor's component is registered in a set that the shared coordinator keys by pro-rata
 * number. When the set's Coordinate runs, it sums the non-negative points of its members and gives
 * each member its share of that sum. The subclass's AddBonus turns the share into points or time.
 * CalculatePointsToSend works out the points a competitor contributes, and drops them to zero when
 * the finish time reaches the lose-all time.
 */
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private abstract class ProRataPointsDistributeBonusResultComponent : ResultComponentBase
            {
                #region fields

                /// <summary>
                /// Protected so that subclasses can attach their ResultDetail to the same result.
                /// </summary>
                protected ComplexScoringResult result;
                private string description;
                private decimal points;

                #endregion

                #region constructors

                public ProRataPointsDistributeBonusResultComponent(ComplexScoringResult result, string description, decimal points)
                {
                    this.result = result;
                    this.description = description;
                    this.points = points;
                }

                #endregion

                #region public static methods

                /// <summary>
                /// Finds the set for this pro-rata number in the coordinator, or creates and
                /// registers it, so every component with the same number joins one set.
                /// </summary>
                protected static ProRataPointsDistributeBonusResultSet GetResultSet(ResultCoordinator coordinator, int proRataNo)
                {
                    ProRataPointsDistributeBonusResultSet set = coordinator.GetItem<ProRataPointsDistributeBonusResultSet>(proRataNo);
                    if (set == null)
                    {
                        set = new ProRataPointsDistributeBonusResultSet(proRataNo);
                        coordinator.AddItem(set);
                    }
                    return set;
                }

                /// <summary>
                /// Adds a line for the label either way, and returns the points the competitor
                /// contributes to the distribution.
                /// </summary>
                public static decimal CalculatePointsToSend(ComplexScoringResult result, String label, int sourcePointsSet, TimeSpan? loseAllAt)
                {
                    // A missing total for the source points set counts as 0.
                    decimal numberOfPoints = result.ResultDetailTotals.GetPointsTotal(sourcePointsSet) ?? (decimal)0;
                    ResultLine line = new ResultLine(result, null, false);
                    line.DescriptionForNoPunch = label;
                    // Finishing at or after loseAllAt zeroes the points and marks the loss of all
                    // bonus; with no finish time or no loseAllAt, the points are kept.
                    if (loseAllAt.HasValue && result.finishTime.HasValue && result.finishTime.Value >= loseAllAt.Value)
                    {
                        line.AddNote("Lose all");
                        numberOfPoints = 0;
                        new ResultDetail(result, line).LoseAllBonus();
                    }
                    line.AddNote("Pro-rata done later");
                    result.AddLine(line);
                    return numberOfPoints;
                }

                #endregion

                #region private methods

                private void ApplyProRata(decimal totalPoints)
                {
                    // ratio is this member's share of the set's total, for example 30 of 100 gives
                    // 0.3. Coordinate calls this only when the total is positive, so the division
                    // cannot be by zero.
                    decimal ratio = points / totalPoints;
                    ResultLine line = new ResultLine(result, null, false);
                    line.DescriptionForNoPunch = description;
                    AddBonus(line, ratio);
                    result.AddLine(line);
                }

                /// <summary>
                /// Receives the share as a ratio between 0 and 1 and must record the bonus on the
                /// given line; the base adds the line afterwards.
                /// </summary>
                protected abstract void AddBonus(ResultLine line, decimal ratio);

                #endregion

                #region protected class ProRataPointsDistributeBonusResultSet

                protected class ProRataPointsDistributeBonusResultSet : ResultCoordinator.ResultCoordinatorItemBase
                {
                    private List<ProRataPointsDistributeBonusResultComponent> results = new List<ProRataPointsDistributeBonusResultComponent>();

                    public ProRataPointsDistributeBonusResultSet(int number)
                        : base(number)
                    {
                    }

                    public void AddResult(ProRataPointsDistributeBonusResultComponent result)
                    {
                        results.Add(result);
                    }

                    /// <summary>
                    /// Runs once for the whole set. Members with negative points are left out of
                    /// both the sum and the distribution and get no line; if no member has positive
                    /// points, no line is added for anyone.
                    /// </summary>
                    public override void Coordinate()
                    {
                        decimal totalPoints = 0;
                        foreach (ProRataPointsDistributeBonusResultComponent result in results)
                        {
                            if (result.points >= 0)
                            {
                                totalPoints += result.points;
                            }
                        }
                        if (totalPoints > 0)
                        {
                            foreach (ProRataPointsDistributeBonusResultComponent result in results)
                            {
                                if (result.points >= 0)
                                {
                                    result.ApplyProRata(totalPoints);
                                }
                            }
                        }
                    }
                }

                #endregion
            }
        }
    }
}
