/*
 * Averages points within each alliance and passes each entry's alliance average back to it through
 * callbacks. AddToAverageCoordinator reads the entry's alliance name from a manual value and wraps
 * the entry's points in a component. It files that component in a shared result set on the
 * result's coordinator, looked up by the AllianceAverage number, so all entries using that number
 * end up in one set. When the coordinator calls Coordinate, every component gets its alliance's
 * average in Average, and each ApplyAverage callback registered on it is invoked with that value.
 * Callbacks must therefore be added before coordination to take effect.
 */
using GaldaVio.Base;
using GaldaVio.NorvoLor.ComplexScoringConfig;
using GaldaVio.NorvoLor.ManualValue;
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
            /// Alliance average result component.
            /// </summary>
            private class AllianceAverageResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Collects every component that shares one alliance-average number, so that
                /// averages are taken across all entries in that group.
                /// </summary>
                private class AllianceAverageResultSet : ResultCoordinator.ResultCoordinatorItemBase
                {
                    private List<AllianceAverageResultComponent> results = new List<AllianceAverageResultComponent>();

                    public AllianceAverageResultSet(int number) : base(number)
                    {
                    }

                    /// <summary>
                    /// Add the result to be coordinated.
                    /// </summary>
                    /// <param name="result">Result.</param>
                    public void AddResult(AllianceAverageResultComponent result)
                    {
                        results.Add(result);
                    }

                    /// <summary>
                    /// Performs the coordination of the results.
                    /// </summary>
                    public override void Coordinate()
                    {
                        // The first pass totals points and counts entries per alliance name. Both
                        // dictionaries gain a key together, so each key's count is at least 1 and
                        // the later division cannot be by zero.
                        Dictionary<string, decimal> allianceTotals = new Dictionary<string, decimal>();
                        Dictionary<string, int> allianceCounts = new Dictionary<string, int>();
                        foreach (AllianceAverageResultComponent result in results)
                        {
                            if (!allianceTotals.ContainsKey(result.allianceName))
                            {
                                allianceTotals.Add(result.allianceName, decimal.Zero);
                                allianceCounts.Add(result.allianceName, 0);
                            }
                            allianceTotals[result.allianceName] += result.points;
                            allianceCounts[result.allianceName]++;
                        }
                        // Example: alliance "A" has entries with 10 and 20 points, so the total is
                        // 30, the count is 2 and both entries receive 15.
                        foreach (string alliance in allianceTotals.Keys)
                        {
                            decimal average = allianceTotals[alliance] / (decimal)allianceCounts[alliance];
                            // Every result is scanned again for each alliance, and only members of
                            // that alliance are updated. Names are matched by exact string
                            // equality.
                            foreach (AllianceAverageResultComponent result in results)
                            {
                                if (result.allianceName == alliance)
                                {
                                    result.average = average;
                                    foreach (ApplyAverage apply in result.applyAverages)
                                        apply(average);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Callback that receives the alliance average once coordination has computed it.
                /// </summary>
                public delegate void ApplyAverage (decimal average);

                private ComplexScoringResult result;
                private string allianceName;
                private decimal points;
                /// <summary>
                /// Stays at the decimal default of zero until Coordinate sets it.
                /// </summary>
                private decimal average;

                /// <summary>
                /// Returns null, and registers nothing, when the alliance-name manual value is
                /// missing or is not a ManualValueString. Otherwise the component is added to the
                /// set for the AllianceAverageNo, creating and registering that set on first use.
                /// </summary>
                public static AllianceAverageResultComponent AddToAverageCoordinator(ComplexScoringResult result, AllianceAverage allianceAverage, decimal points)
                {
                    ManualValueString allianceValue = result.entry.GetManualValue(allianceAverage.ManualValueFieldAllianceName) as ManualValueString;
                    if (allianceValue == null)
                        return null;
                    AllianceAverageResultComponent allianceAverageResultComponent = new AllianceAverageResultComponent(result, allianceValue.Value, points);
                    AllianceAverageResultSet allianveAverageResultSet = result.coordinator.GetItem<AllianceAverageResultSet>(allianceAverage.AllianceAverageNo);
                    if (allianveAverageResultSet == null)
                    {
                        allianveAverageResultSet = new AllianceAverageResultSet(allianceAverage.AllianceAverageNo);
                        result.coordinator.AddItem(allianveAverageResultSet);
                    }
                    allianveAverageResultSet.AddResult(allianceAverageResultComponent);
                    return allianceAverageResultComponent;
                }

                private List<ApplyAverage> applyAverages = new List<ApplyAverage>();
                private AllianceAverageResultComponent(ComplexScoringResult result, string allianceName, decimal points)
                {
                    this.result = result;
                    this.allianceName = allianceName;
                    this.points = points;
                }

                /// <summary>
                /// Callbacks added after Coordinate has run are not invoked.
                /// </summary>
                public void AddApplyAverage(ApplyAverage applyAverage)
                {
                    applyAverages.Add(applyAverage);
                }

                /// <summary>
                /// Gets the average.
                /// </summary>
                /// <value>The average.</value>
                public decimal Average
                {
                    get
                    {
                        return average;
                    }
                }
            }
        }
    }
}
