using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// These are the results for all the entries.
    /// </summary>
    public static partial class CalculatedResult
    {
        /// <summary>
        /// Uses special rules to determine which results to calculate
        /// </summary>
        private static partial class ResultProcessorContainerComplex
        {
            private partial class CluedoResultProcessor : ResultProcessorBase
            {
                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                SpeedBonusComponent speedBonusComponent;

                /// <summary>
                /// Game state for the murder-mystery rules. Most of it is keyed by murder number.
                /// </summary>
                PunchCompetitor chiefInspectorComp;
                List<int> currentMurders;
                Dictionary<int, TimeSpan?> murdersStartTimes;
                Dictionary<int, int> controlPerMurderLookup;
                bool chiefInspectorReset;
                Dictionary<int, int> murderAttemptCounts;
                Dictionary<int, MurderStatus> murderStatuses;
                Dictionary<int, List<CourseControl>> murderControlsVisited;
                Dictionary<int, List<ResultDetailBase>> murderBonus;
                Dictionary<int, ResultDetailBase> murderSpeedBonus;
                List<ResultDetailBase> penalties;

                /// <summary>
                /// Creates the processor for the given result.
                /// </summary>
                /// <param name="result">Result.</param>
                public CluedoResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// Determines if the current result is checked against this result processor.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        // Applies to every course with murder-mystery settings, whatever its
                        // controls.
                        return Result.CourseVariant.Course.ComplexScoringConfig.CluedoSettings != null;
                    }
                }
            }
        }
    }
}
