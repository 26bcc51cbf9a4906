/*
 * Finds the slowest time taken within a group of entries and passes it to callbacks registered on
 * every entry of that group. AddToSlowestCoordinator wraps an entry's time in a component and
 * files it in a shared set on the result's coordinator, looked up by the time-limit number. When
 * the coordinator calls Coordinate, the set finds the largest time and invokes each ApplySlowest
 * callback of each member with it. Callbacks must therefore be registered before coordination.
 */
using System;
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
            /// Slowest result component.
            /// </summary>
            private class SlowestResultComponent : ResultComponentBase
            {
                private class SlowestResultResultSet : ResultCoordinator.ResultCoordinatorItemBase
                {
                    private List<SlowestResultComponent> results = new List<SlowestResultComponent>();

                    public SlowestResultResultSet(int number) : base(number)
                    {
                    }

                    /// <summary>
                    /// Add the result to be coordinated.
                    /// </summary>
                    /// <param name="result">Result.</param>
                    public void AddResult(SlowestResultComponent result)
                    {
                        results.Add(result);
                    }

                    /// <summary>
                    /// Performs the coordination of the results.
                    /// </summary>
                    public override void Coordinate()
                    {
                        // Starts at zero and ignores entries with no time. Example: 0:30:00, none
                        // and 0:45:00 give 0:45:00. If no entry has a time above zero, every
                        // callback receives TimeSpan.Zero.
                        TimeSpan slowest = TimeSpan.Zero;
                        foreach (SlowestResultComponent result in results)
                            if (result.timeTaken.HasValue && result.timeTaken.Value > slowest)
                                slowest = result.timeTaken.Value;
                        // Entries with no time of their own still receive the group's slowest
                        // time.
                        foreach (SlowestResultComponent result in results)
                            foreach (ApplySlowest apply in result.applySlowests)
                                apply(slowest);
                    }
                }

                public delegate void ApplySlowest (TimeSpan slowest);

                private ComplexScoringResult result;
                private TimeSpan? timeTaken;

                /// <summary>
                /// Creates the set for a time-limit number on first use and registers it on the
                /// coordinator. A null timeTaken is allowed and simply does not affect the slowest
                /// time.
                /// </summary>
                public static SlowestResultComponent AddToSlowestCoordinator(ComplexScoringResult result, int timeLimitNumber, TimeSpan? timeTaken)
                {
                    SlowestResultComponent slowestAllowedResultComponent = new SlowestResultComponent(result, timeTaken);
                    SlowestResultResultSet slowestResultResultSet = result.coordinator.GetItem<SlowestResultResultSet>(timeLimitNumber);
                    if (slowestResultResultSet == null)
                    {
                        slowestResultResultSet = new SlowestResultResultSet(timeLimitNumber);
                        result.coordinator.AddItem(slowestResultResultSet);
                    }
                    slowestResultResultSet.AddResult(slowestAllowedResultComponent);
                    return slowestAllowedResultComponent;
                }

                private List<ApplySlowest> applySlowests = new List<ApplySlowest>();
                /// <summary>
                /// Initializes a new instance of the <see cref="SlowestResultComponent"/> class.
                /// </summary>
                /// <param name="result">Result.</param>
                /// <param name="timeTaken">Time taken.</param>
                public SlowestResultComponent(ComplexScoringResult result, TimeSpan? timeTaken)
                {
                    this.result = result;
                    this.timeTaken = timeTaken;
                }

                /// <summary>
                /// Callbacks added after Coordinate has run are not invoked.
                /// </summary>
                public void AddApplySlowest(ApplySlowest applySlowest)
                {
                    applySlowests.Add(applySlowest);
                }
            }
        }
    }
}
