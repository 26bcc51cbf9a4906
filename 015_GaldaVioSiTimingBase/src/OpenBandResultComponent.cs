/*
 * Decides whether a time band is open for a span of punch times, after shifting both times back by
 * the component's optional offset. When no offset is set, the times are compared unchanged.
 */
using System;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private partial class OpenBandResultComponent : ResultComponentBase
            {
                public bool IsOpen(ComplexScoringConfig.OpenBand band, TimeSpan minTime, TimeSpan maxTime)
                {
                    // A missing offset acts as zero.
                    TimeSpan offSet = TimeSpan.Zero;
                    if (offset.HasValue)
                    {
                        offSet = offset.Value;
                    }
                    // The band is open when From is absent or From ≤ minTime − offset, and To is
                    // absent or To ≥ maxTime − offset. For example, band 10:00–11:00 with a 1:00
                    // offset accepts a punch at 11:30.
                    if (!(band.From.HasValue && band.From.Value > (minTime - offSet)))
                    {
                        if (band.To.HasValue)
                        {
                            return band.To.Value >= (maxTime - offSet);
                        }
                        return true;
                    }
                    return false;
                }
            }
        }
    }
}
