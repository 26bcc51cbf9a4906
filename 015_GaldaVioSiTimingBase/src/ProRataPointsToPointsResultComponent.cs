/*
 * Converts each competitor's source points into points for a destination set, scaled linearly
 * against a reference result. Components join a set that the coordinator keys by pro-rata number.
 * They are ordered by source points, ascending or highest first depending on HighestPointsFirst.
 * ApplyProRata then scales against the first result, applies an optional multiplier and the
 * supplied rounding, and adds a line carrying the points. ResultingPoints reads 0 until
 * ApplyProRata has run.
 */
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private partial class ProRataPointsToPointsResultComponent : ResultComponentBase
            {
                #region fields

                private ComplexScoringResult result;
                private string description;
                private ComplexScoringConfig.ProRataPointsToPoints proRataPointsToPoints;
                private decimal sourcePoints;
                private int destinationPointsSetNumber;
                /// <summary>
                /// Applied last, so the rounding acts on the value after any extra multiplier.
                /// </summary>
                private RoundingDelegate roundingDelegate;
                /// <summary>
                /// Null means no extra multiplier is applied.
                /// </summary>
                private decimal? extraMultiplier;
                private decimal resultingPoints;

                #endregion

                #region public properties

                public decimal ResultingPoints
                {
                    get { return resultingPoints; }
                }

                #endregion

                #region constructors

                private ProRataPointsToPointsResultComponent(ComplexScoringResult result, string description, ComplexScoringConfig.ProRataPointsToPoints proRataPointsToPoints, decimal sourcePoints, int destinationPointsSetNumber, RoundingDelegate roundingDelegate, decimal? extraMultiplier)
                {
                    this.result = result;
                    this.description = description;
                    this.proRataPointsToPoints = proRataPointsToPoints;
                    this.sourcePoints = sourcePoints;
                    this.destinationPointsSetNumber = destinationPointsSetNumber;
                    this.roundingDelegate = roundingDelegate;
                    this.extraMultiplier = extraMultiplier;
                }

                #endregion

                #region public static methods
                
                /// <summary>
                /// Finds or creates the set for this pro-rata number in the coordinator, so every
                /// component sharing the number is scaled together.
                /// </summary>
                public static ProRataPointsToPointsResultComponent AddToProRataCalculator(ComplexScoringResult result, string description, ComplexScoringConfig.ProRataPointsToPoints proRataPointsToPoints, decimal sourcePoints, int destinationPointsSetNumber, RoundingDelegate roundingDelegate, decimal? extraMultiplier = null)
                {
                    ProRataPointsToPointsResultComponent component = new ProRataPointsToPointsResultComponent(result, description, proRataPointsToPoints, sourcePoints, destinationPointsSetNumber, roundingDelegate, extraMultiplier);
                    ProRataPointsToPointsResultSet set = result.coordinator.GetItem<ProRataPointsToPointsResultSet>(proRataPointsToPoints.ProRataNo);
                    if (set == null)
                    {
                        set = new ProRataPointsToPointsResultSet(proRataPointsToPoints.ProRataNo);
                        result.coordinator.AddItem(set);
                    }
                    set.AddResult(component);
                    return component;
                }

                #endregion

                #region private methods

                /// <summary>
                /// Orders by source points ascending; HighestPointsFirst reverses the order, so the
                /// highest source points come first.
                /// </summary>
                private int CompareTo(ProRataPointsToPointsResultComponent other)
                {
                    int number = sourcePoints.CompareTo(other.sourcePoints);
                    if (proRataPointsToPoints.HighestPointsFirst)
                    {
                        number = -number;
                    }
                    return number;
                }

                #endregion

                #region public methods

                public void ApplyProRata(ProRataPointsToPointsResultComponent first, ProRataPointsToPointsResultComponent last)
                {
                    ResultLine line = new ResultLine(result, null, false);
                    line.DescriptionForNoPunch = description;
                    // Linear scaling against the first result, e.g. MaxPoints 100, source 45,
                    // first 90 gives 50. If the first result has zero source points, the result
                    // is zero. The last result is not used.
                    resultingPoints = first.sourcePoints == 0 ? 0 : proRataPointsToPoints.MaxPoints * sourcePoints / first.sourcePoints;
                    // For example, a scaled value of 50 with a multiplier of 1.5 becomes 75 before
                    // rounding.
                    if (extraMultiplier.HasValue)
                    {
                        resultingPoints *= extraMultiplier.Value;
                    }
                    // The rounded value is both stored in ResultingPoints and added to the
                    // destination set, so they always match.
                    resultingPoints = roundingDelegate(resultingPoints);
                    new ResultDetail(result, line).AddPoints(destinationPointsSetNumber, resultingPoints);
                    result.AddLine(line);
                }

                #endregion

                #region private class ProRataPointsToPointsResultSet

                private partial class ProRataPointsToPointsResultSet : ResultCoordinator.ResultCoordinatorItemBase
                {
                    private List<ProRataPointsToPointsResultComponent> results = new List<ProRataPointsToPointsResultComponent>();
                    
                    public ProRataPointsToPointsResultSet(int number)
                        : base(number)
                    {
                    }

                    /// <summary>
                    /// Adapts the component's private CompareTo to a two-argument comparison over
                    /// components.
                    /// </summary>
                    private int CompareResults(ResultProcessorContainer.ProRataPointsToPointsResultComponent x, ResultProcessorContainer.ProRataPointsToPointsResultComponent y)
                    {
                        return x.CompareTo(y);
                    }
                }

                #endregion
            }
        }
    }
}
