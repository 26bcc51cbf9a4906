/*
 * Gives each competitor bonus time according to where their points fall among the other members of
 * the same pro-rata set. Coordinate sorts the set's members with CompareTo and calls ApplyProRata
 * on every member with the first and last sorted members. Without LowestBonus, the bonus is
 * HighestBonus scaled by points / first's points. With LowestBonus, the range between first and
 * last is mapped linearly onto LowestBonus–HighestBonus. Each member gets a line with its bonus
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private class ProRataPointsToTimeResultComponent : ResultComponentBase
            {
                #region fields

                private ComplexScoringResult result;
                private string description;
                /// <summary>
                /// This is the value that is both sorted on and scaled.
                /// </summary>
                private decimal points;
                private ComplexScoringConfig.ProRataPointsToTime proRataPointsToTime;
                private TimeSpan bonus = TimeSpan.Zero;

                #endregion

                #region public properties

                public TimeSpan Bonus
                {
                    get { return bonus; }
                }

                #endregion

                #region constructors

                private ProRataPointsToTimeResultComponent(ComplexScoringResult result, string description, ComplexScoringConfig.ProRataPointsToTime proRataPointsToTime, decimal points)
                {
                    this.result = result;
                    this.description = description;
                    this.proRataPointsToTime = proRataPointsToTime;
                    this.points = points;
                }

                #endregion

                #region public static methods

                public static ProRataPointsToTimeResultComponent AddToProRataCalculator(ComplexScoringResult result, string description, ComplexScoringConfig.ProRataPointsToTime proRata, decimal points)
                {
                    ProRataPointsToTimeResultComponent component = new ProRataPointsToTimeResultComponent(result, description, proRata, points);
                    ProRataPointsToTimeResultSet set = result.coordinator.GetItem<ProRataPointsToTimeResultSet>(proRata.ProRataNo);
                    if (set == null)
                    {
                        set = new ProRataPointsToTimeResultSet(proRata.ProRataNo);
                        result.coordinator.AddItem(set);
                    }
                    set.AddResult(component);
                    return component;
                }

                #endregion

                #region private methods

                /// <summary>
                /// Orders by points ascending; HighestPointsFirst reverses the order so that the
                /// member with the most points is first and receives HighestBonus.
                /// </summary>
                private int CompareTo(ProRataPointsToTimeResultComponent other)
                {
                    int number = 0;
                    number = points.CompareTo(other.points);
                    if (proRataPointsToTime.HighestPointsFirst)
                    {
                        number = -number;
                    }
                    return number;
                }

                /// <summary>
                /// With LowestBonus: Highest 60 min, Lowest 10 min, first 100, last 20 and 60
                /// points give 3000 s × 40 / 80 = 1500 s, plus 10 min, which is 35 min. Without
                /// LowestBonus: Highest 60 min, first 100 and 60 points give 36 min.
                /// </summary>
                private void ApplyProRata(ProRataPointsToTimeResultComponent first, ProRataPointsToTimeResultComponent last)
                {
                    ResultLine line = new ResultLine(result, null, false);
                    line.DescriptionForNoPunch = description;
                    // The span to share is HighestBonus, less LowestBonus when one is set.
                    double totalSeconds = proRataPointsToTime.HighestBonus.TotalSeconds;
                    if (proRataPointsToTime.LowestBonus.HasValue)
                    {
                        totalSeconds -= proRataPointsToTime.LowestBonus.Value.TotalSeconds;
                    }
                    // With LowestBonus, points are measured from the last member, so the last
                    // member gets only LowestBonus.
                    decimal innerNumerator = points;
                    if (proRataPointsToTime.LowestBonus.HasValue)
                    {
                        innerNumerator = innerNumerator - last.points;
                    }
                    // If first and last have the same points (with LowestBonus), or first has zero
                    // points, the divisor is zero and no part of the span is added.
                    decimal innerDenominator = first.points;
                    if (proRataPointsToTime.LowestBonus.HasValue)
                    {
                        innerDenominator = innerDenominator - last.points;
                    }
                    int seconds = innerDenominator == 0 ? 0 : (int)Math.Round(totalSeconds * (double)innerNumerator / (double)innerDenominator, MidpointRounding.AwayFromZero);
                    TimeSpan useBonus = TimeSpan.FromSeconds(seconds);
                    // LowestBonus is added back as a floor on the bonus after scaling.
                    if (proRataPointsToTime.LowestBonus.HasValue)
                    {
                        useBonus += proRataPointsToTime.LowestBonus.Value;
                    }
                    bonus = useBonus;
                    new ResultDetail(result, line).AddBonusTime(bonus);
                    result.AddLine(line);
                }

                #endregion

                #region private class ProRataPointsToTimeResultSet

                private class ProRataPointsToTimeResultSet : ResultCoordinator.ResultCoordinatorItemBase
                {
                    private List<ProRataPointsToTimeResultComponent> results = new List<ProRataPointsToTimeResultComponent>();

                    public ProRataPointsToTimeResultSet(int number) : base(number)
                    {
                    }

                    private int CompareResults(ResultProcessorContainer.ProRataPointsToTimeResultComponent x, ResultProcessorContainer.ProRataPointsToTimeResultComponent y)
                    {
                        return x.CompareTo(y);
                    }

                    public void AddResult(ProRataPointsToTimeResultComponent result)
                    {
                        results.Add(result);
                    }

                    public override void Coordinate()
                    {
                        // With no members the array is empty and the loop never runs, so array[0]
                        // is never read.
                        ProRataPointsToTimeResultComponent[] array = results.ToArray();
                        // The sort places the reference member at index 0 and the other end of the
                        // range at the last index.
                        Array.Sort(array, CompareResults);
                        foreach (ProRataPointsToTimeResultComponent result in array)
                        {
                            // Every member, including the first and last, scales against the same
                            // two ends.
                            result.ApplyProRata(array[0], array[array.Length - 1]);
                        }
                    }
                }

                #endregion
            }
        }
    }
}
