/*
 * Builds a live commentary view of one stage for a course or class. Each entry's stored splits are
 * cut into runs of that stage, and each run turns its punches into elapsed times from the stage's
 * first control and notes which leg is still under way. GetData sorts the runs, picks a leader and
 * collects recently started runs newest first. For each run it returns, it also fills in that
 * entry's best run and its class and course positions from stage results.
 * GetMaxNumberOfTimesPerStage gives the largest NumberOfTimes any staged course can produce.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Result of GetData: Leader is null and Recent is empty when no runs could be built from the
    /// splits.
    /// </summary>
    public class CommentaryStageRunReturn
    {
        public CommentaryStageRunReturn(CommentaryStageRun leader, CommentaryStageRun[] recent)
        {
            Leader = leader;
            Recent = recent;
        }

        public CommentaryStageRun Leader { get; private set; }
        public CommentaryStageRun[] Recent { get; private set; }
    }

    public class CommentaryStageRun
    {
        private EntryEvent entryEvent = null;
        private TimeSpan? startTime = null;
        private TimeSpan?[] timeTakenAts = null;
        private int? tickingPtr = null;
        private TimeSpan mostRecentTimeOfDay = TimeSpan.Zero;
        private CommentaryStageRun leader = null;
        private CommentaryStageRun best = null;
        private Base.Position classPosition = null;
        private Base.Position coursePosition = null;

        /// <summary>
        /// Each stage's first control is the start, so a stage with 5 controls gives 4 timed legs.
        /// Courses without stages are skipped, and the result is 0 when none use stages.
        /// </summary>
        public static int GetMaxNumberOfTimesPerStage(Course[] allCourses)
        {
            int maxNumberOfTimesPerStage = 0;

            foreach (Course course in allCourses)
            {
                if (course.UseStages)
                {
                    foreach (string stageName in course.StageNames)
                    {
                        maxNumberOfTimesPerStage = Math.Max(maxNumberOfTimesPerStage,
                            course.OnlyVariant.ControlsForStage(stageName).Length - 1);
                    }
                }
            }

            return maxNumberOfTimesPerStage;
        }

        /// <summary>
        /// Only the leader and the recent runs get their leader, best and position links set, so
        /// read those members only on runs returned here.
        /// </summary>
        public static CommentaryStageRunReturn GetData(TimeSpan refreshTime, TimeSpan recentIsAfter,
            Dictionary<Guid, StoredResultCacheItem> storedResultCache, ICourseClass courseClass, string stageName, bool doCourseAndClassResults)
        {
            CourseControl[] controlsForStage = courseClass.CourseDetails.OnlyVariant.ControlsForStage(stageName);

            EntryEvent[] entries = GetEntries(storedResultCache, courseClass);
            List<CommentaryStageRun> stageRuns = new List<CommentaryStageRun>();
            foreach (EntryEvent entryEvent in entries)
            {
                if (entryEvent.GotResultData)
                {
                    // Collects the splits of the run currently being read for this entry.
                    List<StoredSplit> splits = new List<StoredSplit>();

                    foreach (StoredSplit storedSplit in entryEvent.Result.Splits)
                    {
                        if (storedSplit.CourseControlNumber != null)
                        {
                            // A split with no stage name or another stage's name ends the current
                            // run, and the partial run is dropped.
                            if (string.IsNullOrEmpty(storedSplit.StageName) || storedSplit.StageName != stageName)
                            {
                                splits.Clear();
                                continue;
                            }

                            // Punching the stage's first control starts a new run and discards any
                            // earlier partial one, so a repeated start keeps only the latest
                            // attempt.
                            if (storedSplit.CourseControlNumber == controlsForStage[0].Number)
                            {
                                splits.Clear();
                            }

                            splits.Add(storedSplit);

                            // A split carrying a StageTime closes a completed run.
                            if (storedSplit.StageTime != null)
                            {
                                stageRuns.Add(new CommentaryStageRun(refreshTime, controlsForStage, entryEvent, splits.ToArray()));
                                splits.Clear();
                            }

                            // Reaching the last control without a StageTime clears the splits, so
                            // no run is kept for that attempt.
                            if (storedSplit.CourseControlNumber == controlsForStage[controlsForStage.Length - 1].Number)
                            {
                                splits.Clear();
                            }
                        }
                    }

                    // Splits left over after the loop form a run still in progress.
                    if (splits.Count > 0)
                    {
                        stageRuns.Add(new CommentaryStageRun(refreshTime, controlsForStage, entryEvent, splits.ToArray()));
                    }
                }
            }

            CommentaryStageRun[] allStageRuns = stageRuns.ToArray();
            if (allStageRuns.Length == 0)
            {
                return new CommentaryStageRunReturn(null, new CommentaryStageRun[0]);
            }

            // Compare orders runs by FullRunTimeNoTick, so unfinished or ticking runs compare on a
            // null time.
            Array.Sort<CommentaryStageRun>(allStageRuns, Compare);

            // The leader is the first run in that order whose entry is competitive for results,
            // not manually disqualified, and has a full time.
            CommentaryStageRun overallBest = null;
            foreach (var stageRun in allStageRuns)
            {
                if (stageRun.EntryEvent.GetCompetitive(CompetitiveFlags.Results) &&
                    !stageRun.EntryEvent.DisqManual &&
                    stageRun.FullRunTimeNoTick != null)
                {
                    overallBest = stageRun;
                    break;
                }
            }

            List<CommentaryStageRun> recent = new List<CommentaryStageRun>();
            foreach (var stageRun in allStageRuns)
            {
                // Runs with no accepted start punch are never counted as recent.
                if (stageRun.StartTime != null && stageRun.StartTime > recentIsAfter)
                {
                    recent.Add(stageRun);
                }
            }

            CommentaryStageRun[] recentStageRuns = recent.ToArray();
            // The comparison is negated, so recent runs come out in the reverse of CompareTimes'
            // start-time order.
            Array.Sort<CommentaryStageRun>(recentStageRuns, (x, y) => -Base.CommonFunctions.CompareTimes(x.StartTime, y.StartTime, true));

            // Maps each group (course or class) to every entry's position in that group's stage
            // results, so positions can be looked up per group below.
            Dictionary<ICourseClass, Dictionary<EntryEvent, Base.Position>> groupAndStageToResultPosition = new Dictionary<ICourseClass, Dictionary<EntryEvent, Base.Position>>();
            groupAndStageToResultPosition.Add(courseClass, GetStageResults(courseClass, stageName, entries));
                       
            if (doCourseAndClassResults)
            {
                // When the requested group is a course, its entries are split by class and each
                // class gets its own stage results.
                if (courseClass is Course)
                {
                    Dictionary<Class, List<EntryEvent>> classToEntries = new Dictionary<Class, List<EntryEvent>>();
                    foreach(var entryEvent in entries)
                    {
                        if (!classToEntries.ContainsKey(entryEvent.Class))
                        {
                            classToEntries.Add(entryEvent.Class, new List<EntryEvent>());
                        }
                        classToEntries[entryEvent.Class].Add(entryEvent);
                    }
                    foreach(var @class in classToEntries.Keys)
                    {
                        groupAndStageToResultPosition.Add(@class, GetStageResults(@class, stageName, classToEntries[@class].ToArray()));
                    }
                }
                else
                {
                    // When the requested group is a class, course results need the entries of
                    // every class on that course. The requested class reuses the entries already
                    // fetched.
                    List<EntryEvent> courseEntriesList = new List<EntryEvent>();

                    foreach (Class @class in Class.GetClassesForCourse(courseClass.CourseDetails))
                    {
                        if (@class.Course == courseClass.CourseDetails)
                        {
                            if (@class.ID == courseClass.ID)
                            {
                                courseEntriesList.AddRange(entries);
                            }
                            else
                            {
                                // add entry events
                                courseEntriesList.AddRange(GetEntries(storedResultCache, @class));
                            }
                        }
                    }

                    groupAndStageToResultPosition.Add(courseClass.CourseDetails, GetStageResults(courseClass.CourseDetails, stageName, courseEntriesList.ToArray()));
                }
            }

            // The leader is added even if it did not start recently, so its own links are set as
            // well.
            List<CommentaryStageRun> recentAndBest = new List<CommentaryStageRun>();
            recentAndBest.AddRange(recentStageRuns);
            if (overallBest != null && !recentAndBest.Contains(overallBest))
            {
                recentAndBest.Add(overallBest);
            }

            foreach (CommentaryStageRun stageRun in recentAndBest)
            {
                // All processed runs share one leader object, so leader times are compared leg by
                // leg against the same run.
                stageRun.leader = overallBest;  // overall and leader is the same thing

                // The entry's best run is the first of its own runs in Compare order, and is kept
                // only if it has a full time.
                CommentaryStageRun[] bestStageRuns = Array.FindAll<CommentaryStageRun>(allStageRuns, findStageRun => findStageRun.EntryEvent == stageRun.EntryEvent);
                Array.Sort<CommentaryStageRun>(bestStageRuns, Compare);
                if (bestStageRuns[0].FullRunTimeNoTick != null)
                {
                    stageRun.best = bestStageRuns[0];
                }

                // Positions are given only to runs with a full time. The ContainsKey checks cover
                // groups absent when doCourseAndClassResults is false, and entries not in a
                // group's results.
                if (stageRun.FullRunTimeNoTick != null)
                {
                    if (groupAndStageToResultPosition.ContainsKey(stageRun.EntryEvent.Class) &&
                        groupAndStageToResultPosition[stageRun.EntryEvent.Class].ContainsKey(stageRun.EntryEvent))
                    {
                        stageRun.classPosition = groupAndStageToResultPosition[stageRun.EntryEvent.Class][stageRun.EntryEvent];
                    }
                    if (groupAndStageToResultPosition.ContainsKey(stageRun.EntryEvent.Class.Course) &&
                        groupAndStageToResultPosition[stageRun.EntryEvent.Class.Course].ContainsKey(stageRun.EntryEvent))
                    {
                        stageRun.coursePosition = groupAndStageToResultPosition[stageRun.EntryEvent.Class.Course][stageRun.EntryEvent];
                    }
                }
            }
            
            return new CommentaryStageRunReturn(overallBest, recentStageRuns);
        }

        private static EntryEvent[] GetEntries(Dictionary<Guid, StoredResultCacheItem> storedResultCache, ICourseClass courseClass)
        {
            return courseClass.GetEntries(storedResultCache);
        }

        /// <summary>
        /// Maps each entry returned by the single-stage results for this group to its Position.
        /// Entries not returned get no key, which the lookups in GetData allow for.
        /// </summary>
        private static Dictionary<EntryEvent, Base.Position> GetStageResults(ICourseClass courseClass, string stageName, EntryEvent[] entries)
    {
            Dictionary<EntryEvent, Base.Position> results = new Dictionary<EntryEvent, Base.Position>();
            foreach (EntryEvent entryEvent in EntryEvent.GetResultsForIndividualStage(entries,
                false, null, null, StageTimeKey.GetSingleStageKey(courseClass, stageName, true)))
            {
                results.Add(entryEvent, entryEvent.Position);
            }
            return results;
        }

        private static int Compare(CommentaryStageRun x, CommentaryStageRun y)
        {
            return Base.CommonFunctions.CompareTimes(x.FullRunTimeNoTick, y.FullRunTimeNoTick, false);
        }

        /// <summary>
        /// Fills timeTakenAts with one slot per control after the first, each the elapsed time from
        /// the start punch.
        /// </summary>
        private CommentaryStageRun(TimeSpan refreshTime, CourseControl[] controlsForStage, EntryEvent entryEvent, StoredSplit[] splits)
        {
            this.entryEvent = entryEvent;
            this.timeTakenAts = new TimeSpan?[controlsForStage.Length - 1];

            for (int i = 0; i < controlsForStage.Length; i++)
            {
                TimeSpan? timeAtControl = null;
                foreach (StoredSplit split in splits)
                {
                    // Only the first split matching each control is used.
                    if (split.CourseControlNumber != null && split.CourseControlNumber == controlsForStage[i].Number)
                    {
                        timeAtControl = split.TimeOfDay;

                        // A punch must be strictly later than the last accepted one, starting from
                        // zero. Otherwise it counts as missing, which keeps accepted times
                        // increasing along the course.
                        if (timeAtControl == null || timeAtControl <= mostRecentTimeOfDay)
                        {
                            timeAtControl = null;
                            break;
                        }

                        mostRecentTimeOfDay = (TimeSpan)timeAtControl;
                        break;
                    }
                }

                if (i == 0)
                {
                    this.startTime = timeAtControl;
                    continue;
                }

                // Example with controls S,1,2,F punched at 10:00:00, 10:02:00, none, none: times
                // are [0:02:00, null, null]. At control 2 the previous leg is timed, so tickingPtr
                // becomes 1. At F the previous leg is null, so tickingPtr stays 1.
                TimeSpan? timeTakenAt = null;
                if (startTime != null)
                {
                    if (timeAtControl != null)
                    {
                        // A later punch means the runner has passed any earlier gap, so a missing
                        // middle punch is not shown as ticking.
                        this.tickingPtr = null;
                        if (timeAtControl != null)
                        {
                            timeTakenAt = (TimeSpan)(timeAtControl - startTime);
                        }
                    }
                    else if (i == 1 || timeTakenAts[i-2] != null)
                    {
                        // Only the leg right after the last timed control is marked as under way.
                        // A leg after a gap does not move the mark.
                        this.tickingPtr = i - 1;
                    }
                }

                // Without a start punch every slot stays null and no leg ticks.
                this.timeTakenAts[i - 1] = timeTakenAt;
            }
        }

        public EntryEvent EntryEvent
        {
            get { return entryEvent; }
        }

        public TimeSpan? StartTime
        {
            get { return startTime; }
        }

        /// <summary>
        /// Legs are counted between consecutive stage controls, matching
        /// GetMaxNumberOfTimesPerStage for this stage.
        /// </summary>
        public int NumberOfTimes
        {
            get { return timeTakenAts.Length; }
        }

        public TimeSpan? TimeTakenAt(int timePtr)
        {
            return timeTakenAts[timePtr];
        }

        /// <summary>
        /// True only for the one leg the runner is currently on.
        /// </summary>
        public bool Ticking(int timePtr)
        {
            return tickingPtr != null && tickingPtr == timePtr;
        }

        /// <summary>
        /// Latest accepted punch time of this run, or zero when no punch was accepted.
        /// </summary>
        public TimeSpan MostRecentTimeOfDay
        {
            get { return mostRecentTimeOfDay; }
        }

        /// <summary>
        /// Elapsed time at the last control, given only when no leg is ticking.
        /// </summary>
        public TimeSpan? FullRunTimeNoTick
        {
            get { return tickingPtr == null ? timeTakenAts[timeTakenAts.Length - 1] : (TimeSpan?)null; }
        }

        public TimeSpan? BestTime(int timePtr)
        {
            return best == null ? (TimeSpan?)null : best.TimeTakenAt(timePtr);
        }

        /// <summary>
        /// Difference against this entry's best run at the same leg. It is null when either time is
        /// missing or the leg is still ticking.
        /// </summary>
        public Base.TimeBehind TimeBehindBest(int timePtr)
        {
            if (BestTime(timePtr) == null || TimeTakenAt(timePtr) == null || Ticking(timePtr))
            {
                return null;
            }

            return new Base.TimeBehind((TimeSpan)(TimeTakenAt(timePtr) - BestTime(timePtr)), false);
        }

        public TimeSpan? LeaderTime(int timePtr)
        {
            return leader == null ? (TimeSpan?)null : leader.TimeTakenAt(timePtr);
        }

        /// <summary>
        /// Same as TimeBehindBest, but measured against the shared leader run.
        /// </summary>
        public Base.TimeBehind TimeBehindLeader(int timePtr)
        {
            if (LeaderTime(timePtr) == null || TimeTakenAt(timePtr) == null || Ticking(timePtr))
            {
                return null;
            }

            return new Base.TimeBehind((TimeSpan)(TimeTakenAt(timePtr) - LeaderTime(timePtr)), false);
        }

        public Base.Position ClassPosition
        {
            get { return classPosition; }
        }
        public Base.Position CoursePosition
        {
            get { return coursePosition; }
        }

        /// <summary>
        /// True for every run that is not its entry's best, including runs whose best was never set
        /// because neither they nor their best run has a full time.
        /// </summary>
        public bool Discard
        {
            get { return best != this; }
        }
    }
}
