/*
 * Pairs the reduced time of a group, null when no punch was timed, with the legend text saying how
 * it was chosen, as built by CombinedPunch.PunchTime.
 */
using GaldaVio.Base;
using System;

namespace GaldaVio.SiTimingBase
{
    public class CombinedPunchTime
    {
        private TimeSpan? time;
        private string minMaxLegend;

        public CombinedPunchTime(TimeSpan? time, string minMaxLegend)
        {
            this.time = time;
            this.minMaxLegend = minMaxLegend;
        }

        public TimeSpan? Time
        {
            get
            {
                return this.time;
            }
        }

        public string MinMaxLegend
        {
            get
            {
                return this.minMaxLegend;
            }
        }
    }
}
