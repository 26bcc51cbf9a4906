using GaldaVio.NorvoLor.ComplexScoringConfig;
using System;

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
            /// Pro rata points to points result component.
            /// </summary>
            private partial class ProRataPointsToPointsResultComponent : ResultComponentBase
            {
                private partial class ProRataPointsToPointsResultSet : ResultCoordinator.ResultCoordinatorItemBase
                {
                    /// <summary>
                    /// Add the result to be coordinated.
                    /// </summary>
                    /// <param name="result">Result.</param>
                    public void AddResult(ProRataPointsToPointsResultComponent result)
                    {
                        results.Add(result);
                    }

                    /// <summary>
                    /// Performs the coordination of the results.
                    /// </summary>
                    public override void Coordinate()
                    {
                        // Sorted with CompareResults so the first and last entries are the two
                        // extremes that every result is scaled between.
                        ProRataPointsToPointsResultComponent[] sortedResults = results.ToArray();
                        Array.Sort(sortedResults, CompareResults);

                        foreach (ProRataPointsToPointsResultComponent result in sortedResults)
                        {
                            // Every result, including the two extremes, is scaled against the same
                            // pair, so the set must hold at least one result or indexing fails.
                            result.ApplyProRata(sortedResults[0], sortedResults[sortedResults.Length - 1]);
                        }
                    }
                }

                public delegate decimal RoundingDelegate(decimal unrounded);
            }
        }
    }
}
