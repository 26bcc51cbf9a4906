/*
 * Gives out a configured pool of bonus points in proportion to each competitor's points, through
 * the base class's pro-rata set. A competitor's share of TotalBonusPoints is rounded, capped at
 * BonusLimit when one is set, and added to the destination points set.
 */
using System;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private class ProRataPointsToPointsDistributeBonusResultComponent : ProRataPointsDistributeBonusResultComponent
            {
                #region fields

                private ComplexScoringConfig.ProRataPointsToPointsDistributeBonus proRataPointsToPoints;
                private decimal bonus;

                #endregion

                #region public properties

                public decimal Bonus
                {
                    get { return bonus; }
                }

                #endregion

                #region constructors

                /// <summary>
                /// The constructor is private, so a component exists only through
                /// AddToProRataCalculator, which also registers it in its set.
                /// </summary>
                private ProRataPointsToPointsDistributeBonusResultComponent(ComplexScoringResult result, string description, ComplexScoringConfig.ProRataPointsToPointsDistributeBonus proRataPointsToPoints, decimal points) : base(result, description, points)
                {
                    this.proRataPointsToPoints = proRataPointsToPoints;
                }

                #endregion

                #region public static methods

                /// <summary>
                /// Bonus stays 0 until the set's Coordinate reaches this component.
                /// </summary>
                public static ProRataPointsToPointsDistributeBonusResultComponent AddToProRataCalculator(ComplexScoringResult result, string description, ComplexScoringConfig.ProRataPointsToPointsDistributeBonus proRata, decimal points)
                {
                    ProRataPointsToPointsDistributeBonusResultComponent component = new ProRataPointsToPointsDistributeBonusResultComponent(result, description, proRata, points);
                    ProRataPointsDistributeBonusResultSet set = GetResultSet(result.coordinator, proRata.ProRataNo);
                    set.AddResult(component);
                    return component;
                }

                #endregion

                #region protected methods

                protected override void AddBonus(ResultLine line, decimal ratio)
                {
                    // Rounds half away from zero to ResultingDecimalPlaces: a pool of 100 with
                    // ratio 2/3 and 0 places gives 67, and with 1 place gives 66.7.
                    decimal addBonus = Math.Round(proRataPointsToPoints.TotalBonusPoints * ratio, proRataPointsToPoints.ResultingDecimalPlaces, MidpointRounding.AwayFromZero);
                    // The cap only lowers this competitor's bonus; the amount cut off is not
                    // handed to the other members.
                    if (proRataPointsToPoints.BonusLimit.HasValue)
                    {
                        if (addBonus > proRataPointsToPoints.BonusLimit.Value)
                        {
                            addBonus = proRataPointsToPoints.BonusLimit.Value;
                        }
                    }
                    // Stored so that Bonus reports the amount actually added, after any cap.
                    bonus = addBonus;
                    new ResultDetail(result, line).AddPoints(proRataPointsToPoints.DestinationPointsSetNumber, bonus);
                }

                #endregion
            }
        }
    }
}
