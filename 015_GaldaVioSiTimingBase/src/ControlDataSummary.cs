/*
 * Builds one summary per control master that has at least one station: how many entry cards
 * punched it, how many are outstanding and due next there, the latest punch time seen there, and
 * how many distinct unidentified card numbers punched one of its stations. GetControlDataSummaries
 * loads courses, classes and each class's entries once. For each master it finds the classes whose
 * course variants include it and hands their entries to OutstandingAndDueNext for the two counts.
 * ControlVisitsControlMaster scans all entries for the visit count and a first latest time, which
 * matching unidentified punches may then raise.
 */
using GaldaVio.Constants;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public class ControlDataSummary
    {
        /// <summary>
        /// Summaries come out in the order of eventObj.ControlMasters, with masters that have no
        /// stations left out, so the array can be shorter than that collection.
        /// </summary>
        public static ControlDataSummary[] GetControlDataSummaries(Event eventObj)
        {
            var allCourses = Course.GetCoursesForEvent(eventObj);
            var allClasses = Class.GetClassesForEventFast(eventObj, allCourses);

            // Keeps each class's entries so the per-master loop can gather them without another
            // query, while entries collects all of them for the visit scan; a class appearing
            // twice in allClasses would make Add throw.
            var entriesToClass = new Dictionary<Class, EntryEvent[]>();
            var entries = new List<EntryEvent>();
            foreach (var classObj in allClasses)
            {
                var classEntries = EntryEvent.GetEntriesByClass(classObj, null);
                entries.AddRange(classEntries);
                entriesToClass.Add(classObj, classEntries);
            }

            var entriesArray = entries.ToArray();
            var unIdentifiedPunches = NonDownloadPunch.GetUnidentified(eventObj, false, false);
            var summaries = new List<ControlDataSummary>();
            foreach (var controlMaster in eventObj.ControlMasters)
            {
                if (controlMaster.Stations.Length > 0)
                {
                    // Both counts stay null, not zero, when no class's course uses this master,
                    // which lets a reader tell an unused control from one with nobody outstanding.
                    int? outstanding = null;
                    int? due = null;
                    var classesThatUseMaster = new List<Class>();
                    // A class qualifies if any control in any variant of its course refers to this
                    // master; the inner loops do not stop at the first match, and a class is added
                    // once however many controls match.
                    foreach (var course in allClasses)
                    {
                        var containsControl = false;
                        foreach (var variant in course.Course.Variants)
                        {
                            foreach (var control in variant.Controls)
                            {
                                if (control.ControlMaster == controlMaster)
                                {
                                    containsControl = true;
                                }
                            }
                        }

                        if (containsControl)
                        {
                            classesThatUseMaster.Add(course);
                        }
                    }

                    if (classesThatUseMaster.Count > 0)
                    {
                        var entriesUsingMaster = new List<EntryEvent>();
                        foreach (var course in classesThatUseMaster)
                        {
                            entriesUsingMaster.AddRange(entriesToClass[course]);
                        }

                        var outstandingAndDueNext = OutstandingAndDueNext.OutstandingAndDueNextAtControl(
                                                                                    controlMaster,
                                                                                    classesThatUseMaster.ToArray(),
                                                                                    entriesUsingMaster.ToArray(),
                                                                                    false);
                        outstanding = outstandingAndDueNext.OutstandingCount;
                        due = outstandingAndDueNext.DueCount;
                    }

                    // Visits are scanned over every entry in the event, not only the classes found
                    // above, since matching is by published code; false skips sorting, as only the
                    // visitor count and latest time are read.
                    var visits = new ControlVisitsControlMaster(controlMaster, entriesArray, false);
                    var lastPunchTime = visits.LastPunchTime;
                    var unallocatedCardNumbers = new List<int>();
                    // Each unidentified punch whose station configuration matches this master adds
                    // its card number once, and may move the latest punch time later.
                    foreach (var punch in unIdentifiedPunches)
                    {
                        var stationConfig = punch.StationConfig;
                        if (stationConfig != null && controlMaster.ContainsStationCourseMatch(stationConfig))
                        {
                            if (!unallocatedCardNumbers.Contains(punch.CardNumber))
                            {
                                unallocatedCardNumbers.Add(punch.CardNumber);
                            }

                            // A known time is replaced only by a later non-null one: with 10:15
                            // held, a punch at 10:20 gives 10:20, while one at 10:05 or with no
                            // time is skipped. While the time is still null, any matching punch's
                            // time is taken, even a null one.
                            if (lastPunchTime != null &&
                                (punch.CalculatedTimeOfDay == null ||
                                 lastPunchTime.Value >= punch.CalculatedTimeOfDay.Value))
                            {
                                continue;
                            }

                            lastPunchTime = punch.CalculatedTimeOfDay;
                        }
                    }

                    // Visited counts (entry, card) pairs, so an entry with two cards that both
                    // punched the control counts twice.
                    summaries.Add(new ControlDataSummary(controlMaster, visits.Visitors.Length, outstanding, due, lastPunchTime, unallocatedCardNumbers.Count));
                }
            }

            return summaries.ToArray();
        }

        public ControlDataSummary(ControlMaster master, int visited, int? outstanding, int? due, TimeSpan? lastPunchTime,
                                  int unallocatedCardCount)
        {
            this.master = master;
            this.visited = visited;
            this.outstanding = outstanding;
            this.due = due;
            this.lastPunchTime = lastPunchTime;
            this.unallocatedCardCount = unallocatedCardCount;
        }

        public ControlMaster Master
        {
            get
            {
                return this.master;
            }
        }

        public int Visited
        {
            get
            {
                return this.visited;
            }
        }

        public int? Outstanding
        {
            get
            {
                return this.outstanding;
            }
        }

        public int? Due
        {
            get
            {
                return this.due;
            }
        }

        public TimeSpan? LastPunchTime
        {
            get
            {
                return this.lastPunchTime;
            }
        }

        public int UnallocatedCardCount
        {
            get
            {
                return this.unallocatedCardCount;
            }
        }

        private ControlMaster master;
        private int visited;
        private int? outstanding;
        private int? due;
        private TimeSpan? lastPunchTime;
        private int unallocatedCardCount;
    }
}
