/*
 * Works out which SI cards are still outstanding at one control master and which are due next
 * there. For each class to check and each of its entries with result data, the variant named by
 * the result is chosen, and for each card not flagged ReturnedOrLostBroken the last punched split
 * with a course control number is found. Walking that variant's controls up to the master then
 * sets both flags. Matching visits build up in two private lists of one instance: the count
 * properties read them as they are, while Outstanding returns a sorted copy using the sortByETA
 * choice made at creation.
 */
using GaldaVio.Constants;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public class OutstandingAndDueNext
    {
        /// <summary>
        /// Passes null to GetEntriesByClass as ControlDataSummary does, and discards the due-next
        /// list.
        /// </summary>
        public static LiveEventMonitoringParticipantVisit[] OutstandingAtControl(ControlMaster master,
                                                                                 Class[] classesToCheck,
                                                                                 bool sortByETA = false)
        {
            var entries = new List<EntryEvent>();
            foreach (var course in classesToCheck)
            {
                entries.AddRange(EntryEvent.GetEntriesByClass(course, null));
            }

            return OutstandingAndDueNextAtControl(master, classesToCheck, entries.ToArray(), sortByETA).Outstanding;
        }

        public static OutstandingAndDueNext OutstandingAndDueNextAtControl(ControlMaster master,
                                                                           Class[] classesToCheck,
                                                                           EntryEvent[] entries,
                                                                           bool sortByETA = false)
        {
            var outstandingAndDueNext = new OutstandingAndDueNext(master, sortByETA);

            // Go through each entry in each class, checking the course variant that matches the entry's result.
            foreach (var course in classesToCheck)
            {
                foreach (var entry in entries)
                {
                    // Every entry is tested against every class, so the cost grows with classes
                    // times entries; an entry whose Class is another object or that lacks result
                    // data is skipped.
                    if (entry.Class == course && entry.GotResultData)
                    {
                        foreach (var courseVariant in course.Course.Variants)
                        {
                            // Only the variant named in the result counts; if no variant name
                            // matches, the entry adds nothing.
                            if (entry.Result.VariantName == courseVariant.VariantName)
                            {
                                foreach (var siCard in entry.SiCards)
                                {
                                    if (!siCard.ReturnedOrLostBroken)
                                    {
                                        var outstanding = false;
                                        var dueNext = false;
                                        StoredSplit? take = null;

                                        // Find the last course control punched by this card.
                                        foreach (var split in entry.Result.Splits)
                                        {
                                            if (split.CourseControlNumber != null &&
                                                split.CardNumbersPunched != null &&
                                                Array.Exists(split.CardNumbersPunched, delegate(int findCardNumber)
                                                                                       {
                                                                                           return findCardNumber == siCard.CardNumber;
                                                                                       }))
                                            {
                                                take = split;
                                            }
                                        }

                                        // With no punched course control both flags start true;
                                        // otherwise both start false and only a match in the walk
                                        // below can set them.
                                        if (take == null)
                                        {
                                            outstanding = true;
                                            dueNext = true;
                                        }

                                        var useMaster = false;
                                        // Controls are walked in variant order and the walk stops
                                        // at the master. Each earlier control whose time
                                        // precedence needs a punch clears dueNext, and if it is
                                        // the card's last punched control it sets both flags.
                                        // Example with controls 1, 2, M all needing punches: last
                                        // punch at 2 gives outstanding and due; last at 1 or no
                                        // punch gives only outstanding; a last punch at M or later
                                        // matches nothing before M and leaves the card off both
                                        // lists.
                                        foreach (var control in courseVariant.Controls)
                                        {
                                            var countPrecedence = TimePrecedenceHelper.ContainsSourceRequiringPunch(control.TimePrecedence);

                                            if (control.ControlMaster == master)
                                            {
                                                useMaster = true;

                                                // A master whose precedence needs a punch ends the
                                                // walk with the flags as they stand; one that needs
                                                // none clears both, so no card is ever listed at it.
                                                if (countPrecedence)
                                                {
                                                    break;
                                                }

                                                outstanding = false;
                                                dueNext = false;
                                                break;
                                            }

                                            if (countPrecedence)
                                            {
                                                dueNext = false;
                                                if (take != null &&
                                                    take.Value.CourseControlNumber != null &&
                                                    take.Value.CourseControlNumber == control.Number)
                                                {
                                                    outstanding = true;
                                                    dueNext = true;
                                                }
                                            }
                                        }

                                        // Nothing is added for a variant without the master, and
                                        // one visit object may go into both lists.
                                        if (useMaster)
                                        {
                                            var visit = new LiveEventMonitoringParticipantVisit(siCard, take);
                                            if (outstanding)
                                            {
                                                outstandingAndDueNext.outstanding.Add(visit);
                                            }

                                            if (dueNext)
                                            {
                                                outstandingAndDueNext.due.Add(visit);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return outstandingAndDueNext;
        }

        private OutstandingAndDueNext(ControlMaster master, bool sortByETA)
        {
            this.master = master;
            this.sortByETA = sortByETA;
        }

        public int OutstandingCount
        {
            get
            {
                return this.outstanding.Count;
            }
        }

        public int DueCount
        {
            get
            {
                return this.due.Count;
            }
        }

        /// <summary>
        /// Visits whose split has a course control number sort first; those without, such as cards
        /// with no punch, sort after and compare equal among themselves, so Array.Sort may leave
        /// them in any order.
        /// </summary>
        private int CompareOutstanding(LiveEventMonitoringParticipantVisit x, LiveEventMonitoringParticipantVisit y)
        {
            int result = 0;

            var xRelevant = x.Split != null && x.Split.Value.CourseControlNumber != null;
            var yRelevant = y.Split != null && y.Split.Value.CourseControlNumber != null;
            if (!xRelevant && !yRelevant)
            {
                result = 0;
            }
            else if (xRelevant && !yRelevant)
            {
                result = -1;
            }
            else if (!xRelevant && yRelevant)
            {
                result = 1;
            }
            else
            {
                // Among relevant visits the order is the reverse of
                // ControlMaster.ComparePublishedCodes on the last punched code.
                result = -ControlMaster.ComparePublishedCodes(x.Split.Value.PublishedCode, y.Split.Value.PublishedCode);

                // With sortByETA, ties fall to the upper bound of each entry's next ETA, null when
                // the result has none, compared through CommonFunctions.CompareTimes.
                if (result == 0 && this.sortByETA)
                {
                    TimeSpan? xUpper = default(TimeSpan?);

                    if (x.SiCard.EntryEvent.Result.NextETA != null)
                    {
                        xUpper = x.SiCard.EntryEvent.Result.NextETA.Value.ETAUpper;
                    }

                    TimeSpan? yUpper = default(TimeSpan?);

                    if (y.SiCard.EntryEvent.Result.NextETA != null)
                    {
                        yUpper = y.SiCard.EntryEvent.Result.NextETA.Value.ETAUpper;
                    }

                    result = Base.CommonFunctions.CompareTimes(xUpper, yUpper, false);
                }

                // Remaining ties are broken by the time of day of the last punch.
                if (result == 0)
                {
                    result = Base.CommonFunctions.CompareTimes(x.Split.Value.TimeOfDay, y.Split.Value.TimeOfDay, false);
                }
            }

            return result;
        }

        /// <summary>
        /// Each read sorts a fresh copy, so the list itself stays in insertion order and repeated
        /// reads repeat the sort.
        /// </summary>
        public LiveEventMonitoringParticipantVisit[] Outstanding
        {
            get
            {
                var array = this.outstanding.ToArray();
                Array.Sort(array, CompareOutstanding);

                return array;
            }
        }

        // Vists which are outstanding.
        List<LiveEventMonitoringParticipantVisit> outstanding = new List<LiveEventMonitoringParticipantVisit>();

        // Visits which are due next.
        List<LiveEventMonitoringParticipantVisit> due = new List<LiveEventMonitoringParticipantVisit>();

        private ControlMaster master;
        /// <summary>
        /// Read only by CompareOutstanding.
        /// </summary>
        private bool sortByETA;
    }
}
