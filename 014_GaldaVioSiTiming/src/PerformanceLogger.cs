/*
 * Accumulates timings into a running total and a histogram of second buckets, then formats the
 * average and the per-bucket counts as text.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming
{
    /// <summary>Log Performance</summary>
    public class PerformanceLogger
    {
        private int count = 0;
        private TimeSpan totalTime = TimeSpan.Zero;
        private Dictionary<int, int> secondsToCount = new Dictionary<int, int>();
        /// <summary>
        /// Bucket upper limits in ascending order; Int32.MaxValue catches every time that is not
        /// below 60s.
        /// </summary>
        private static readonly int[] SecondsToLog = { 1, 2, 3, 5, 7, 10, 15, 30, 60, Int32.MaxValue };

        /// <summary>Log Performance</summary>
        public PerformanceLogger()
        {
            foreach (int i in SecondsToLog)
            {
                secondsToCount.Add(i, 0);
            }
        }

        /// <summary>Log Performance</summary>
        public void LogPerformance(TimeSpan timeTaken)
        {
            totalTime += timeTaken;
            count++;

            // now increment whichever we need
            foreach (int key in secondsToCount.Keys)
            {
                // The first key greater than the time gets the count, which depends on the keys
                // being enumerated in the ascending order they were added: 2.5s skips 1 and 2 and
                // lands in 3.
                if (key > timeTaken.TotalSeconds)
                {
                    // increment
                    var counts = secondsToCount;
                    counts[key] = counts[key] + 1;
                    break;
                }
            }
        }

        /// <summary>Show performance.</summary>
        public string ShowPerformance()
        {
            List<string> text = new List<string>();
            // Double division; with nothing logged this is 0.0/0, which gives NaN.
            text.Add("Avg: " + (totalTime.TotalSeconds / count) + "s");
            foreach (int key in secondsToCount.Keys)
            {
                string time;
                if (key == Int32.MaxValue)
                {
                    time = "Longer: ";
                }
                else
                {
                    time = "<= " + key + "s: ";
                }
                text.Add(time + secondsToCount[key]);
            }

            // The result is "Finished.", a blank line, then one CRLF-separated line per entry.
            return "Finished.\r\n\r\n" + String.Join("\r\n", text.ToArray());
        }
    }
}
