/*
 * Pairs a station's clock reading with the PC time taken alongside it, to give the offset between
 * the two clocks.
 */
using System;

namespace GaldaVio.Base
{
    public class StationTime
    {
        private DateTime? stationDateTime;

        private DateTime pcTime;

        public StationTime(
            DateTime stationDateTime, DateTime pcTime)
        {
            this.stationDateTime = stationDateTime;
            this.pcTime = pcTime;
        }

        public DateTime DateTime
        {
            get
            {
                return this.stationDateTime.Value;
            }
        }

        /// <summary>
        /// Station time minus PC time, so it is positive when the station is ahead. Example:
        /// station 10:00:05 against PC 10:00:00 gives +5 s.
        /// </summary>
        public TimeSpan Difference
        {
            get
            {
                return DateTime - pcTime;
            }
        }

        public override string ToString()
        {
            return DateTime.ToString();
        }
    }
}
