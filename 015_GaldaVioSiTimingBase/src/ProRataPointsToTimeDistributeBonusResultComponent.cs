/*
 * Turns a competitor's share of a pro-rata distribution into bonus time. The set in the base class
 * supplies the share as a ratio, and this class converts that ratio of the configured total bonus
 * hours into whole seconds. The result is capped at BonusLimit when one is set and recorded as
 * bonus time on the line the base class adds.
 */
using System;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private class ProRataPointsToTimeDistributeBonusResultComponent : ProRataPointsDistributeBonusResultComponent
            {
                #region fields

                private ComplexScoringConfig.ProRataPointsToTimeDistributeBonus proRataPointsToTime;
                private TimeSpan bonus = TimeSpan.Zero;

                #endregion

                #region public properties

                public TimeSpan Bonus
                {
                    get { return bonus; }
                }

                #endregion

                #region constructors

                /// <summary>
                /// The constructor is private, so components are created and registered in their
                /// set only through AddToProRataCalculator.
                /// </summary>
                private ProRataPointsToTimeDistributeBonusResultComponent(ComplexScoringResult result, string description, ComplexScoringConfig.ProRataPointsToTimeDistributeBonus proRataPointsToTime, decimal points) : base(result, description, points)
                {
                    this.proRataPointsToTime = proRataPointsToTime;
                }

                #endregion

                #region public static methods

                /// <summary>
                /// Every component with the same ProRataNo joins one set and shares one pool of
                /// hours.
                /// </summary>
                public static ProRataPointsToTimeDistributeBonusResultComponent AddToProRataCalculator(ComplexScoringResult result, string description, ComplexScoringConfig.ProRataPointsToTimeDistributeBonus proRata, decimal points)
                {
                    ProRataPointsToTimeDistributeBonusResultComponent component = new ProRataPointsToTimeDistributeBonusResultComponent(result, description, proRata, points);
                    ProRataPointsDistributeBonusResultSet set = GetResultSet(result.coordinator, proRata.ProRataNo);
                    set.AddResult(component);
                    return component;
                }

                #endregion

                #region protected overriden methods

                protected override void AddBonus(ResultLine line, decimal ratio)
                {
                    // Hours become seconds and the share is rounded half away from zero to whole
                    // seconds: 2 hours at a ratio of 0.3 gives 2160 s, or 36 minutes.
                    int seconds = (int)Math.Round((decimal)(proRataPointsToTime.TotalBonusHours * 60 * 60) * ratio, MidpointRounding.AwayFromZero);
                    TimeSpan useBonus = TimeSpan.FromSeconds(seconds);
                    // The cap only shortens this competitor's bonus; the time cut off is not
                    // redistributed.
                    if (proRataPointsToTime.BonusLimit.HasValue)
                    {
                        if (useBonus > proRataPointsToTime.BonusLimit.Value)
                        {
                            useBonus = proRataPointsToTime.BonusLimit.Value;
                        }
                    }
                    // Bonus stays zero until Coordinate reaches this component, and afterwards it
                    // holds the capped value.
                    bonus = useBonus;
                    new ResultDetail(result, line).AddBonusTime(bonus);
                }

                #endregion
            }
        }
    }
}
