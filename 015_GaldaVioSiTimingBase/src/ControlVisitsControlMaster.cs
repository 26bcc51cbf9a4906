/*
 * For one control master, lists each card of each entry with result data that punched a split
 * carrying the master's published code, paired with that split, and keeps the latest time of day
 * among those splits. All the work happens in the constructor; the properties only return its
 * results, sorted by punch time when asked.
 */
using GaldaVio.Base;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public class ControlVisitsControlMaster
    {
        public ControlVisitsControlMaster(ControlMaster master, EntryEvent[] entries, bool sortVisitorsByTime)
        {
            this.lastPunchTime = default(TimeSpan?);

            this.master = master;

            var visitors = new List<LiveEventMonitoringParticipantVisit>();
            foreach (var entry in entries)
            {
                if (entry.GotResultData)
                {
                    foreach (var siCard in entry.SiCards)
                    {
                        // If several splits match, the last one in Splits order is kept, as the
                        // loop never breaks.
                        StoredSplit? take = null;

                        // Look for control punch for this card with the relevant code.
                        foreach (var split in entry.Result.Splits)
                        {
                            // A split matches only when its published code is non-empty, equals
                            // the master's, and the card's number is among those recorded as
                            // punching it; an empty code never matches, even against an empty
                            // master code.
                            if (!string.IsNullOrEmpty(split.PublishedCode) &&
                                split.PublishedCode == master.PublishedCode &&
                                split.CardNumbersPunched != null &&
                                Array.Exists(split.CardNumbersPunched, delegate(int findCardNumber)
                                                                       {
                                                                           return findCardNumber == siCard.CardNumber;
                                                                       }))
                            {
                                take = split;
                            }
                        }

                        if (take != null)
                        {
                            // One visit per matching card, so an entry with two cards can appear
                            // twice.
                            visitors.Add(new LiveEventMonitoringParticipantVisit(siCard, take.Value));

                            // Keep the latest punch time at this control.
                            var lastPunch = take.Value.TimeOfDay;
                            // A split with no time of day still adds a visitor but leaves the
                            // latest time alone.
                            if (lastPunch != null)
                            {
                                if (this.lastPunchTime == null || lastPunch.Value > this.lastPunchTime.Value)
                                {
                                    this.lastPunchTime = lastPunch;
                                }
                            }
                        }
                    }
                }
            }

            this.visitors = visitors.ToArray();
            if (sortVisitorsByTime)
            {
                // Sorting runs after the latest time is settled, so it changes only the order of
                // Visitors.
                Array.Sort(this.visitors, this.CompareVisitors);
            }
        }

        /// <summary>
        /// Split.Value cannot throw here because every visit is built from take.Value, never from
        /// null.
        /// </summary>
        private int CompareVisitors(LiveEventMonitoringParticipantVisit x, LiveEventMonitoringParticipantVisit y)
        {
            // Sort by time order punched at control.
            return Base.CommonFunctions.CompareTimes(x.Split.Value.TimeOfDay, y.Split.Value.TimeOfDay, false);
        }

        public ControlMaster Master
        {
            get
            {
                return this.master;
            }
        }

        public LiveEventMonitoringParticipantVisit[] Visitors
        {
            get
            {
                return this.visitors;
            }
        }

        public TimeSpan? LastPunchTime
        {
            get
            {
                return this.lastPunchTime;
            }
        }

        private ControlMaster master;
        private LiveEventMonitoringParticipantVisit[] visitors;
        private TimeSpan? lastPunchTime;
    }
}
