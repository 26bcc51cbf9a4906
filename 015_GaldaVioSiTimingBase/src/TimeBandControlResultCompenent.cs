/*
 * Applies the bonus or penalty of every time-band control whose open band contains a punch's time.
 * The band check is delegated to an OpenBandResultComponent, whose offset is set through
 * SetOffset. The bonus or penalty itself is handled by a shared
 * BonusPenaltyTimeOrPointsResultComponent. All details are written to the given line and returned
 * as one total.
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
            private class TimeBandControlResultCompenent : ResultComponentBase
            {
                /// <summary>
                /// Holds the offset used by every band check made by this component.
                /// </summary>
                private OpenBandResultComponent openBandComponent = new OpenBandResultComponent();
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();

                /// <summary>
                /// Applies to every later ProcessPunch call, because the offset is kept in the
                /// shared band component.
                /// </summary>
                public void SetOffset(TimeSpan offset)
                {
                    openBandComponent.SetOffset(offset);
                }

                public ResultDetailTotal ProcessPunch(ComplexScoringResult result, ResultLine line, TimeSpan time, ComplexScoringConfig.TimeBandControl[] timeBandControls)
                {
                    List<ResultDetailBase> list = new List<ResultDetailBase>();
                    // Bands are checked independently, so a time inside several open bands
                    // collects all of their bonuses; an empty array gives an empty total.
                    foreach (ComplexScoringConfig.TimeBandControl t in timeBandControls)
                    {
                        // The single punch time is passed as both the earliest and the latest
                        // time, so it must lie inside the band at both ends; bands without a bonus
                        // or penalty are skipped.
                        if (openBandComponent.IsOpen(t.OpenBand, time, time) && t.BonusPenaltyTimeOrPoints != null)
                        {
                            list.Add(bonusPenaltyComponent.ProcessPunch(result, line, null, t.BonusPenaltyTimeOrPoints, null));
                        }
                    }
                    return new ResultDetailTotal(result, list.ToArray());
                }
            }
        }
    }
}
