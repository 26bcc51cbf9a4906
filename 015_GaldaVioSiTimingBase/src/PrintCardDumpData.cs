/*
 * Turns one downloaded card's punches into an ordered array of Split records in a single pass
 * inside the constructor. Each kept punch gets one record with the punch, its control master when
 * an event is supplied, a running control number and leg and elapsed times. Counters and times
 * carry from punch to punch, so the results depend on the order of download.AllPunches. The card
 * dump, unidentified and training set print jobs all build this class; they differ in whether
 * check and clear punches are dropped and whether an event is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    internal class PrintCardDumpData
    {
        private IDownloadData download;
        public IDownloadData Download
        {
            get
            {
                return download;
            }
        }
        /// <summary>
        /// Set once a Start punch that has a time is seen. The print jobs use it to choose between
        /// the time-of-day column and the leg and elapsed columns.
        /// </summary>
        private bool gotStartTime;
        public bool GotStartTime
        {
            get
            {
                return gotStartTime;
            }
        }
        public class Split
        {
            private IPunchData punch;
            public IPunchData Punch
            {
                get
                {
                    return punch;
                }
            }
            private ControlMaster master;
            public ControlMaster Master
            {
                get
                {
                    return master;
                }
            }
            /// <summary>
            /// 1-based count of kept Control punches so far; null for a punch of any other mode or
            /// with no mode.
            /// </summary>
            private int? controlNumber;
            public int? ControlNumber
            {
                get
                {
                    return controlNumber;
                }
            }
            /// <summary>
            /// Time since the previous timed punch; null for the first timed punch and for any
            /// untimed punch.
            /// </summary>
            private TimeSpan? leg;
            public TimeSpan? Leg
            {
                get
                {
                    return leg;
                }
            }
            /// <summary>
            /// Time since the latest timed Start punch; null before one is seen and for untimed
            /// punches.
            /// </summary>
            private TimeSpan? elapsed;
            public TimeSpan? Elapsed
            {
                get
                {
                    return elapsed;
                }
            }

            public Split(IPunchData punch, ControlMaster master, int? controlNumber, TimeSpan? leg, TimeSpan? elapsed)
            {
                this.punch = punch;
                this.master = master;
                this.controlNumber = controlNumber;
                this.leg = leg;
                this.elapsed = elapsed;
            }
        }
        private Split[] splits;
        public Split[] Splits
        {
            get
            {
                return splits;
            }
        }

        /// <summary>
        /// Modes dropped when suppression is requested: Check and the two clear modes.
        /// </summary>
        private static List<StationMode> SuppressModes = new List<StationMode>(new StationMode[] { StationMode.Check, StationMode.ClearPermanent, StationMode.ClearRentalCard });

        public PrintCardDumpData(IDownloadData download, Event eventObj, bool suppressNonCourseModes)
        {
            this.download = download;
            // These carry across the loop: controlNumber counts only kept Control punches,
            // lastTime holds the last timed punch and startTime the latest timed Start.
            int controlNumber = 0;
            TimeSpan? startTime = null;
            TimeSpan? lastTime = null;
            List<Split> splits = new List<Split>();
            foreach (IPunchData punch in download.AllPunches)
            {
                if (suppressNonCourseModes)
                {
                    if (punch.PunchStationMode != null)
                    {
                        // Suppressed punches are skipped before any counter or time is updated, so
                        // they affect neither numbering nor legs.
                        if (SuppressModes.Contains(punch.PunchStationMode.Value))
                        {
                            continue;
                        }
                    }
                }

                // Get Control Master
                ControlMaster controlMaster = null;
                // Without an event, as in the training set print, Master stays null for every
                // split.
                if (eventObj != null) controlMaster = eventObj.GetControlMasterForStation(PunchDataHelper.GetStationConfigCourse(punch));

                int? currentControlNumber = null;
                if (punch.PunchStationMode != null)
                {
                    if (punch.PunchStationMode.Value == StationMode.Start && punch.PunchDateTime != null)
                    {
                        // Set before leg and elapsed are computed, so the Start punch itself gets
                        // an elapsed time of zero.
                        startTime = punch.PunchDateTime.TimeOfDay;
                        gotStartTime = true;
                    }
                    if (punch.PunchStationMode.Value == StationMode.Control)
                    {
                        // Pre-increment makes the first control number 1.
                        currentControlNumber = ++controlNumber;
                    }
                }

                TimeSpan? leg = null;
                TimeSpan? elapsed = null;

                if (punch.PunchDateTime != null)
                {
                    if (lastTime != null)
                    {
                        leg = punch.PunchDateTime.TimeOfDay - lastTime.Value;
                        // A negative difference is treated as the clock wrapping, and 12 hours are
                        // added until it is non-negative. A punch at 01:00:10 after one at
                        // 12:59:50 gives -11:59:40, and adding 12 hours gives 00:00:20.
                        while (leg.Value < TimeSpan.Zero)
                        {
                            leg = leg.Value + TimeSpan.FromHours(12);
                        }
                    }
                    if (startTime != null)
                    {
                        elapsed = punch.PunchDateTime.TimeOfDay - startTime.Value;
                        while (elapsed.Value < TimeSpan.Zero)
                        {
                            elapsed = elapsed.Value + TimeSpan.FromHours(12);
                        }
                    }

                    // Untimed punches leave lastTime unchanged, so the next leg reaches back to
                    // the previous timed punch.
                    lastTime = punch.PunchDateTime.TimeOfDay;
                }

                splits.Add(new Split(punch, controlMaster, currentControlNumber, leg, elapsed));
            }
            this.splits = splits.ToArray();
        }
    }
}
