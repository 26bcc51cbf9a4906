/*
 * Allocates, validates or adjusts the start times of every entry on one event, using the event's
 * start time allocator config. The constructor builds a one-minute grid of start slots for every
 * course. It then groups allocatable entries into units by envelope, by club or alone, each paired
 * with a start preference, and splits the overall start window into one block per preference.
 * Allocate walks the sorted units and runs AttemptsPerGroup independent trial placements for each
 * one, held as per-attempt provisional entries on the slots. It confirms the best trial and wipes
 * the rest. ValidateExistingTimes rechecks confirmed times against the same rules, and
 * SaveStartTimes writes confirmed slots back to entries inside the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
    public class StartTimeAllocatorHelper
    {
        /// <summary>
        /// Each preference block is sized as if its preference held at least this percentage of all
        /// preference-bearing entries, so a rarely chosen preference still gets a usable stretch of
        /// the window.
        /// </summary>
        private const int MinBlockSizePercent = 10;
        /// <summary>
        /// Serves both as the number of trial placements per unit and as the length of every slot's
        /// provisional-entry array, so any attempt index from AllocateUnit stays in range.
        /// </summary>
        private const int AttemptsPerGroup = 30;
        /// <summary>
        /// In StartTimeAllocatorUnit.Compare, unit size only decides order when at least one of the
        /// two units has more entries than this.
        /// </summary>
        private const int SmallGroupSize = 4;
        /// <summary>
        /// Base spread of start times allowed within one unit before its result counts as out of
        /// bounds; AcceptableSeparation adds to it per extra entry on the busiest course.
        /// </summary>
        private static readonly TimeSpan AcceptableStartDeviation = TimeSpan.FromMinutes(20);
        /// <summary>
        /// Slot granularity: every course grid, every outward search and every neighbour scan steps
        /// by this amount.
        /// </summary>
        private static readonly TimeSpan StartTimeAllocationInterval = TimeSpan.FromMinutes(1);
        private SiTimingDatabase database;
        private Event eventObj;
        /// <summary>
        /// Earliest start across the event limit and every configured range; slot keys on every
        /// course begin here.
        /// </summary>
        private TimeSpan firstStart;
        /// <summary>
        /// Latest start across the event limit and every configured range; slot keys on every
        /// course run up to here inclusive.
        /// </summary>
        private TimeSpan lastStart;
        /// <summary>
        /// Holds one grid per course, keyed by course name. The constructor fills it with
        /// Dictionary.Add, so two courses sharing a name would throw there.
        /// </summary>
        private Dictionary<string, StartTimeAllocatorCourse> courseNamestoAllocatorCourses = new Dictionary<string, StartTimeAllocatorCourse>();
        /// <summary>
        /// Holds one block per non-Any preference seen among unit entries, plus an Any block
        /// spanning the whole window. Allocate looks up every unit's preference here, so each unit
        /// preference has a key.
        /// </summary>
        private Dictionary<StartTimePreference, StartTimeBlock> startBlocks = new Dictionary<StartTimePreference, StartTimeBlock>();
        /// <summary>
        /// Memo for SameEntryOtherEvent checks. Results are keyed first by the other event and then
        /// by the entry, so repeated neighbour scans do not re-query.
        /// </summary>
        private Dictionary<Event, Dictionary<Entry, EntryEvent[]>> otherEventCache = new Dictionary<Event, Dictionary<Entry, EntryEvent[]>>();
        /// <summary>
        /// Static, so every helper instance draws from the same generator. Only getRandomStart uses
        /// it.
        /// </summary>
        private static Random random = new Random();
        /// <summary>
        /// Allocation units in the order Allocate processes them, sorted once at the end of the
        /// constructor.
        /// </summary>
        private StartTimeAllocatorUnit[] units;
        /// <summary>
        /// Allocate confirms only manual times already set, leaving other entries to be placed
        /// again. Validate and Adjust confirm every existing time and turn entries without one into
        /// punching starts. Adjust also leaves each course one free punching start.
        /// </summary>
        public enum Mode
        {
            Allocate,
            Validate,
            Adjust
        }
        /// <summary>
        /// Needs a parsed StartTimeAllocatorConfig on the event. The steps run in a set order:
        /// window bounds first, because course grids are built over them; then course grids,
        /// because entries are recorded onto them; then units and preference tallies; and finally
        /// the blocks, which depend on those tallies.
        /// </summary>
        public StartTimeAllocatorHelper(SiTimingDatabase database, Event eventObj, Mode mode)
        {
            this.database = database;
            this.eventObj = eventObj;
            // A null parsed config means there is nothing to allocate against. The message tells
            // apart config that was never entered from raw text that did not yield a config.
            if (eventObj.StartTimeAllocatorConfig == null)
            {
                if (string.IsNullOrEmpty(eventObj.StartTimeAllocatorConfigRaw))
                    throw new InvalidOperationException("Cannot allocate start times until start time allocation config set.");

                else
                    throw new InvalidOperationException("Cannot allocate start times because start time allocation config is not valid.");
            }
            // MaxValue and Zero are used when the event gives no limit, so the first configured
            // range replaces them through MinTime and MaxTime.
            firstStart = EntryEvent.GetStartTimeLimit(eventObj, true) ?? TimeSpan.MaxValue;
            lastStart = EntryEvent.GetStartTimeLimit(eventObj, false) ?? TimeSpan.Zero;
            // The window is the union of the event-wide ranges and every course override. This is
            // what lets every course grid share the same minute keys from firstStart to lastStart.
            UpdateFirstLastStartTime(eventObj.StartTimeAllocatorConfig.AllocationRules.StartTimeRange);
            if (eventObj.StartTimeAllocatorConfig.Course != null)
            {
                foreach (StartTimeAllocatorConfig.Course courseConfig in eventObj.StartTimeAllocatorConfig.Course)
                {
                    UpdateFirstLastStartTime(courseConfig.AllocationRules.StartTimeRange);
                }
            }
            // Course grids must exist before the entry loop below, because each entry is looked up
            // here by its class's course name.
            foreach (Course courseInQuestion in Course.GetCoursesForEvent(eventObj))
            {
                courseNamestoAllocatorCourses.Add(courseInQuestion.Name, new StartTimeAllocatorCourse(this, courseInQuestion));
            }
            // preferenceOrder records each non-Any preference the first time it appears.
            // entriesByPref counts entries per preference, and numberInEntriesByPref is their
            // total, later padded by the minimum-block rule.
            List<StartTimePreference> preferenceOrder = new List<StartTimePreference>();
            Dictionary<StartTimePreference, int> entriesByPref = new Dictionary<StartTimePreference, int>();
            int numberInEntriesByPref = 0;
            List<StartTimeAllocatorUnit> units = new List<StartTimeAllocatorUnit>();
            EntryEvent[] entriesOnEvent = EntryEvent.GetAllEntriesOnEvent(this.eventObj);
            // Entries are visited in the club sort order defined by EntryEventSorter, which sets
            // the order entries join units and the order units enter the list before sorting.
            Array.Sort(entriesOnEvent, new EntryEvent.EntryEventSorter(this.eventObj, EntryEvent.SortOrder.Club));
            foreach (EntryEvent entry in entriesOnEvent)
            {
                Predicate<StartTimeAllocatorUnit> findUnitPredicate = null;
                // Entries without a class are skipped entirely: they neither occupy a slot nor
                // join a unit.
                if (entry.Class != null)
                {
                    StartTimeAllocatorCourse course = courseNamestoAllocatorCourses[entry.Class.Course.Name];
                    // Every classed entry reaches the course whatever the course action is, so
                    // manual or existing times still occupy slots and constrain later placements.
                    course.AddEntry(entry, mode);
                    // Only courses whose action is Allocate produce units, and Punching or Manual
                    // entries are left out because the course grid or punching list already
                    // accounts for them.
                    if (course.Action == StartTimeAllocatorConfig.AllocationAction.Allocate && entry.StartTimePrefAssumed != StartTimePreference.Punching && entry.StartTimePrefAssumed != StartTimePreference.Manual)
                    {
                        StartTimeAllocatorUnit unit;
                        // Grouping precedence: a shared envelope number plus preference first,
                        // then a case-insensitive club plus preference, otherwise a unit of one.
                        // An enveloped entry never joins a club unit.
                        if (entry.Entry.EnvelopeNumber != null)
                        {
                            // envelopes will have a unit, unless all the people on it are punching (then no unit created because punching handled separately)
                            if (findUnitPredicate == null)
                                findUnitPredicate = findUnit => (findUnit.EnvelopeNumber != null && findUnit.EnvelopeNumber.Value == entry.Entry.EnvelopeNumber.Value) && findUnit.Preference == entry.StartTimePrefAssumed;
                            // A unit matches only when both the envelope number and the preference
                            // agree, so one envelope with two preferences yields two units.
                            unit = units.Find(findUnitPredicate);
                            if (unit == null)
                            {
                                unit = new StartTimeAllocatorUnit(this, entry.StartTimePrefAssumed, entry.Entry.EnvelopeNumber.Value);
                                units.Add(unit);
                            }
                        }
                        else if (!string.IsNullOrEmpty(entry.Entry.Club))
                        {
                            // CaseInsensitiveString lets club names differing only by letter case
                            // share a unit.
                            CaseInsensitiveString club = new CaseInsensitiveString(entry.Entry.Club);
                            unit = units.Find(findUnit => findUnit.Club != null && findUnit.Club == club && findUnit.Preference == entry.StartTimePrefAssumed);
                            if (unit == null)
                            {
                                unit = new StartTimeAllocatorUnit(this, entry.StartTimePrefAssumed, club);
                                units.Add(unit);
                            }
                        }
                        else
                        {
                            // Entries with neither envelope nor club always get a fresh
                            // single-entry unit.
                            unit = new StartTimeAllocatorUnit(this, entry.StartTimePrefAssumed);
                            units.Add(unit);
                        }
                        unit.AddEntry(entry);
                        // Any-preference entries are left out of the tallies because they use the
                        // full-window Any block instead of a sized one.
                        if (entry.StartTimePrefAssumed != StartTimePreference.Any)
                        {
                            if (!preferenceOrder.Contains(entry.StartTimePrefAssumed))
                            {
                                preferenceOrder.Add(entry.StartTimePrefAssumed);
                                entriesByPref.Add(entry.StartTimePrefAssumed, 0);
                            }
                            entriesByPref[entry.StartTimePrefAssumed]++;
                            numberInEntriesByPref++;
                        }
                    }
                }
            }
            // Adjust mode keeps one unused punching start on every course, removing other unused
            // ones, so one remains available after adjustment.
            if (mode == Mode.Adjust)
            {
                foreach (string courseName in courseNamestoAllocatorCourses.Keys)
                {
                    courseNamestoAllocatorCourses[courseName].MakeSureOneAvailablePunchingStart();
                }
            }
            // Blocks are laid out in the order StartTimePreferenceSorter.Compare gives. Padding
            // below also follows this order, and each pad raises the total that later checks
            // divide by.
            StartTimePreference[] prefsSortedByHeaviness = preferenceOrder.ToArray();
            Array.Sort(prefsSortedByHeaviness, StartTimePreferenceSorter.Compare);
            foreach (StartTimePreference pref in prefsSortedByHeaviness)
            {
                // numberInEntriesByPref is positive whenever this loop runs, because each listed
                // preference counted at least one entry. Example: 3 of 40 gives 300/40 = 7
                // (integer), which is below 10, so extra = 400/100 - 3 = 1; the preference becomes
                // 4 and the total 41.
                if ((100 * entriesByPref[pref]) / numberInEntriesByPref < MinBlockSizePercent)
                {
                    int extra = ((MinBlockSizePercent * numberInEntriesByPref) / 100) - entriesByPref[pref];
                    entriesByPref[pref] += extra;
                    numberInEntriesByPref += extra;
                }
            }
            TimeSpan nStartTimePointer = firstStart;
            foreach (StartTimePreference pref in prefsSortedByHeaviness)
            {
                // Each block gets minutes in proportion to its padded share, rounded to a whole
                // minute. Example: a 120-minute window with 20 of 60 entries gives
                // round(20*120/60) = 40 minutes, starting where the previous block ended.
                int prop = (int)Math.Round(entriesByPref[pref] * (lastStart - firstStart).TotalMinutes / numberInEntriesByPref);
                TimeSpan objStartBlockEnd = nStartTimePointer + TimeSpan.FromMinutes(prop);
                // Rounding can push the running pointer past the window, so each block end is
                // clamped to lastStart. A late block may therefore be shorter than its share, or
                // empty.
                if (objStartBlockEnd > lastStart)
                    objStartBlockEnd = lastStart;
                startBlocks.Add(pref, new StartTimeBlock(pref, nStartTimePointer, objStartBlockEnd));
                nStartTimePointer = objStartBlockEnd;
            }
            // Added after the loop, so the Any key is present even when no entry expressed a
            // preference; that case leaves only this block.
            startBlocks.Add(StartTimePreference.Any, new StartTimeBlock(StartTimePreference.Any, firstStart, lastStart));
            this.units = units.ToArray();
            // Sorting here fixes the order Allocate uses, so larger and more seeded units get
            // first pick of slots.
            Array.Sort(this.units, StartTimeAllocatorUnit.Compare);
        }
        /// <summary>
        /// Widens the window to cover every given range and never narrows it. A null array leaves
        /// the bounds unchanged.
        /// </summary>
        private void UpdateFirstLastStartTime(StartTimeAllocatorConfig.StartTimeRange[] ranges)
        {
            if (ranges != null)
            {
                foreach (StartTimeAllocatorConfig.StartTimeRange range in ranges)
                {
                    firstStart = TimeFunctions.MinTime(firstStart, range.FirstTime);
                    lastStart = TimeFunctions.MaxTime(lastStart, range.LastTime);
                }
            }
        }
        /// <summary>
        /// Units are processed in their sorted order, and each unit's confirmed slots constrain
        /// every later unit. The result is the concatenation of every unit's messages; nothing is
        /// persisted until SaveStartTimes is called.
        /// </summary>
        public string[] Allocate()
        {
            List<string> errors = new List<string>();
            foreach (StartTimeAllocatorUnit unit in units)
            {
                errors.AddRange(this.AllocateUnit(unit, startBlocks[unit.Preference]));
            }
            return errors.ToArray();
        }
        /// <summary>
        /// Runs in two passes. Course rules are checked for every confirmed slot on non-Ignore
        /// courses, then unit spreads are checked from the times entries already hold. Nothing is
        /// allocated or changed.
        /// </summary>
        public string[] ValidateExistingTimes()
        {
            List<string> errors = new List<string>();
            foreach (StartTimeAllocatorCourse course in courseNamestoAllocatorCourses.Values)
            {
                if (course.Action != StartTimeAllocatorConfig.AllocationAction.Ignore)
                {
                    errors.AddRange(course.ValidateConfirmedEntries());
                }
            }
            {
                List<StartTimeAllocatorResult> resultsOfAllocation = new List<StartTimeAllocatorResult>();
                foreach (StartTimeAllocatorUnit unit in units)
                {
                    List<StartTimeAllocatorStartTime> allocatedTimes = new List<StartTimeAllocatorStartTime>();
                    List<string> unitErrors = new List<string>();
                    foreach (EntryEvent entry in unit.Entries)
                    {
                        // An entry in a unit with no time is reported, and it adds nothing to the
                        // unit's spread.
                        if (entry.AllocatedStartTime == null)
                        {
                            unitErrors.Add(entry.Entry.NameForDisplay + " does not have a start time.");
                        }
                        else
                        {
                            // The entry's time is looked up in its course grid, and times that are
                            // not a slot key in that grid are reported rather than used in the
                            // spread.
                            StartTimeAllocatorStartTime startTimeObj = courseNamestoAllocatorCourses[entry.Class.Course.Name].GetStartTime(entry.AllocatedStartTime.Value);
                            if (startTimeObj == null)
                            {
                                unitErrors.Add(entry.Entry.NameForDisplay + " has a start time but it is not found in the range.");
                            }
                            else
                                allocatedTimes.Add(startTimeObj);
                        }
                    }
                    // The attempt number is never read on this path, because Validate uses only
                    // the stored times and errors.
                    resultsOfAllocation.Add(
                        new StartTimeAllocatorResult(
                            this,
                            unit,
                            int.MinValue,
                            allocatedTimes.ToArray(),
                            unitErrors.ToArray()
                        )
                    );
                }
                {
                    StartTimeAllocatorResult[] resultsOfAllocationArray = resultsOfAllocation.ToArray();
                    // Compare puts fewest errors and tightest spread first, so reversing lists the
                    // worst units' messages first.
                    Array.Sort(resultsOfAllocationArray, StartTimeAllocatorResult.Compare);
                    Array.Reverse(resultsOfAllocationArray);
                    foreach (StartTimeAllocatorResult allocationResult in resultsOfAllocationArray)
                    {
                        errors.AddRange(allocationResult.Validate());
                    }
                    return errors.ToArray();
                }
            }
        }
        /// <summary>
        /// Entries are placed independently AttemptsPerGroup times using provisional slot index i,
        /// so attempts never see each other's placements, although all see confirmed entries. The
        /// attempt with fewest errors, then the smallest ResultLevel, is confirmed, and every
        /// attempt's provisionals are then wiped.
        /// </summary>
        private string[] AllocateUnit(StartTimeAllocatorUnit unit, StartTimeBlock block)
        {
            // Entries returns a new array, so sorting it does not reorder the unit. Entries on
            // fuller courses are placed first, while their course has more room to search.
            EntryEvent[] entriesThisUnit = unit.Entries;
            Array.Sort(entriesThisUnit, CompareEntriesByCourseFullness);
            StartTimeAllocatorResult[] attempts = new StartTimeAllocatorResult[AttemptsPerGroup];
            for (int i = 0; i < AttemptsPerGroup; i++)
            {
                List<StartTimeAllocatorStartTime> allocatedTimes = new List<StartTimeAllocatorStartTime>();
                List<string> errors = new List<string>();
                for (int j = 0; j < entriesThisUnit.Length; j++)
                {
                    TimeSpan nStartNear;
                    // The first entry of an attempt anchors at a random minute of the unit's
                    // block, and later entries aim at the rounded mean of the times placed so far,
                    // pulling the unit together.
                    if (allocatedTimes.Count > 0)
                    {
                        nStartNear = GetAverageStartTime(allocatedTimes.ToArray());
                    }
                    else
                    {
                        nStartNear = getRandomStart(block);
                    }
                    // Passing i makes the course treat only attempt i's provisional entries, plus
                    // confirmed ones, as occupied.
                    StartTimeAllocatorStartTime foundStTime = courseNamestoAllocatorCourses[entriesThisUnit[j].Class.Course.Name].AllocateStartTime(entriesThisUnit[j], nStartNear, i);
                    // A null result means the outward search found no acceptable slot. The entry
                    // then stays unplaced in this attempt and is reported, which counts against
                    // the attempt in Compare.
                    if (foundStTime != null)
                    {
                        allocatedTimes.Add(foundStTime);
                    }
                    else
                        errors.Add("Course " + entriesThisUnit[j].Class.Course.Name + " has no start times left for " + entriesThisUnit[j].Entry.NameForDisplay + ".");
                }
                attempts[i] = new StartTimeAllocatorResult(
                    this,
                    unit,
                    i,
                    allocatedTimes.ToArray(),
                    errors.ToArray()
                );
            }
            // Array.Sort is not stable, so among attempts that tie on both keys the chosen one is
            // not fixed by attempt number.
            Array.Sort(attempts, StartTimeAllocatorResult.Compare);
            // ConfirmAllocation must run before the wipe, because it reads the winning attempt's
            // provisional entries to set ConfirmedEntry.
            string[] fails = attempts[0].ConfirmAllocation();
            // Every attempt's slots are wiped, including the winner's, so no provisional entry
            // carries into the next unit's attempts.
            foreach (StartTimeAllocatorResult attempt in attempts)
                attempt.WipeProvisionals();
            return fails;
        }
        /// <summary>
        /// Negated comparison, so the course with the higher PercentFull sorts first.
        /// </summary>
        private int CompareEntriesByCourseFullness(EntryEvent x, EntryEvent y)
        {
            return -courseNamestoAllocatorCourses[x.Class.Course.Name].PercentFull.CompareTo(courseNamestoAllocatorCourses[y.Class.Course.Name].PercentFull);
        }

        /// <summary>
        /// Returns the mean of the start times in minutes, rounded to a whole minute with
        /// Math.Round's default round-half-to-even. Example: 10:01 and 10:02 average 601.5 minutes,
        /// which rounds to 602 (10:02). Callers pass a non-empty array.
        /// </summary>
        private TimeSpan GetAverageStartTime(StartTimeAllocatorStartTime[] allocatedTimes)
        {
            double total = 0;
            foreach (StartTimeAllocatorStartTime sValue in allocatedTimes)
            {
                total += sValue.StartTime.TotalMinutes;
            }
            {
                int iTotalMinsHome = (int)Math.Round(total / allocatedTimes.Length);
                return TimeSpan.FromMinutes(iTotalMinsHome);
            }
        }
        /// <summary>
        /// Picks a whole minute from the block's start up to but excluding its end. A zero-length
        /// block yields its start, because Random.Next(0) returns 0.
        /// </summary>
        private TimeSpan getRandomStart(StartTimeBlock objStartBlock)
        {
            int iNumMins = (int)(objStartBlock.getEnd() - objStartBlock.getBeginning()).TotalMinutes;
            int iRandom = random.Next(iNumMins);

            return objStartBlock.getBeginning() + TimeSpan.FromMinutes(iRandom);
        }
        /// <summary>
        /// Returns false when either indexed entry lacks a time. Otherwise it returns true only if
        /// the absolute gap is strictly under minutesWithin; for example, 10:00 and 10:05 with 5
        /// gives false.
        /// </summary>
        private bool WithinTime(EntryEvent[] entriesThisCourseByStartTime, int startTimePointerX, int startTimePointerY, int minutesWithin)
        {
            TimeSpan l1, l2, difference;
            if (entriesThisCourseByStartTime[startTimePointerX].AllocatedStartTime == null || entriesThisCourseByStartTime[startTimePointerY].AllocatedStartTime == null)
                return false;
            l1 = entriesThisCourseByStartTime[startTimePointerX].AllocatedStartTime.Value;
            l2 = entriesThisCourseByStartTime[startTimePointerY].AllocatedStartTime.Value;
            if (l1 > l2)
                difference = l1 - l2;
            else
                difference = l2 - l1;
            return difference < TimeSpan.FromMinutes(minutesWithin);
        }
        /// <summary>
        /// Each course blanks and then rewrites its confirmed entries within the given transaction.
        /// With includingPunching set, entries on punching starts are also saved with no time.
        /// </summary>
        public void SaveStartTimes(DataTransaction transaction, bool includingPunching)
        {
            foreach (StartTimeAllocatorCourse course in courseNamestoAllocatorCourses.Values)
            {
                course.SaveStartTimes(database, transaction, includingPunching);
            }
        }
        /// <summary>
        /// The course name must match a course this helper was built for, or the dictionary lookup
        /// throws.
        /// </summary>
        public StartTimeAllocatorStartTimeBase[] GetStartTimesForCourse(Course course)
        {
            return courseNamestoAllocatorCourses[course.Name].GetStartTimes();
        }
        /// <summary>
        /// Returns entries confirmed at the same minute on the courses configured to allocate with
        /// this one.
        /// </summary>
        public EntryEvent[] GetEntriesForCoursesToAllocateWith(Course course, TimeSpan startTime)
        {
            return courseNamestoAllocatorCourses[course.Name].GetEntriesForCoursesToAllocateWith(startTime);
        }
        public void MakeSureOneAvailablePunchingStart(Course course)
        {
            courseNamestoAllocatorCourses[course.Name].MakeSureOneAvailablePunchingStart();
        }
        /// <summary>
        /// Fills the cache lazily on first request for each event and entry pair. Later calls
        /// return the same array without querying again.
        /// </summary>
        private EntryEvent[] GetEntriesOtherEvent(Event eventObj, Entry entry)
        {
            if (!otherEventCache.ContainsKey(eventObj))
            {
                otherEventCache.Add(eventObj, new Dictionary<Entry, EntryEvent[]>());
            }
            if (!otherEventCache[eventObj].ContainsKey(entry))
            {
                otherEventCache[eventObj].Add(entry, EntryEvent.GetForEntryMaster(entry, eventObj));
            }
            return otherEventCache[eventObj][entry];
        }
        /// <summary>
        /// Returns the legend of the first unit holding the entry, or an empty string for entries
        /// outside any unit, such as punching, manual or non-allocating-course entries.
        /// </summary>
        public string UnitLegend(EntryEvent entry)
        {
            foreach (StartTimeAllocatorUnit unit in units)
            {
                foreach (EntryEvent eEntry in unit.Entries)
                {
                    if (eEntry == entry)
                        return unit.Legend;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// A course's one-minute slot grid over the helper's window, with its resolved action,
        /// separation rules and punching starts. It performs the course-level search and rule
        /// checks used by allocation and validation.
        /// </summary>
        internal class StartTimeAllocatorCourse
        {
            private StartTimeAllocatorHelper startTimeAllocator;
            private Course course;
            private StartTimeAllocatorConfig.AllocationAction action;
            private StartTimeAllocatorConfig.Course courseConfig = null;
            /// <summary>
            /// The constructor adds one entry per minute from firstStart to lastStart inclusive, on
            /// every course. Rule checks rely on this to index any in-window minute on this or
            /// another course without a key check.
            /// </summary>
            private Dictionary<TimeSpan, StartTimeAllocatorStartTime> _objStartTimes = new Dictionary<TimeSpan, StartTimeAllocatorStartTime>();
            private List<StartTimeAllocatorConfig.MinimumSeparation> minSeparationRules = new List<StartTimeAllocatorConfig.MinimumSeparation>();
            /// <summary>
            /// Largest separation among this course's rules; it bounds how far the neighbour scan
            /// in CheckStartTimeRules walks. It stays Zero when there are no rules, so the scan
            /// does not run.
            /// </summary>
            private TimeSpan maxOfSeparationRules;
            /// <summary>
            /// Slots without a time: entries recorded by AddEntry in Validate or Adjust mode, plus
            /// the free one MakeSureOneAvailablePunchingStart adds.
            /// </summary>
            private List<StartTimeAllocatorPunchingStart> punchingStarts = new List<StartTimeAllocatorPunchingStart>();
            /// <summary>
            /// Resolves this course's config, then builds the grid. Minutes before each range are
            /// blocked, minutes inside a range follow that range's items, and minutes after the
            /// last range up to lastStart are blocked.
            /// </summary>
            public StartTimeAllocatorCourse(StartTimeAllocatorHelper startTimeAllocator, Course course)
            {
                this.startTimeAllocator = startTimeAllocator;
                this.course = course;
                // The first course config whose Name equals the course name is used, and later
                // duplicates are ignored.
                if (this.startTimeAllocator.eventObj.StartTimeAllocatorConfig.Course != null)
                {
                    foreach (StartTimeAllocatorConfig.Course tempCourseConfig in this.startTimeAllocator.eventObj.StartTimeAllocatorConfig.Course)
                    {
                        if (tempCourseConfig.Name == course.Name)
                        {
                            courseConfig = tempCourseConfig;
                            break;
                        }
                    }
                }
                // A course config overrides the event-wide action only when it has its own
                // AllocationRules.
                if (courseConfig != null && courseConfig.AllocationRules != null)
                {
                    action = courseConfig.AllocationRules.Action;
                }
                else
                {
                    action = this.startTimeAllocator.eventObj.StartTimeAllocatorConfig.AllocationRules.Action;
                }
                StartTimeAllocatorConfig.StartTimeRange[] styArrayRange;
                // Course ranges replace event ranges only when there is at least one. With
                // neither, every minute ends up blocked through the trailing loop.
                if (courseConfig != null && courseConfig.AllocationRules != null && courseConfig.AllocationRules.StartTimeRange != null && courseConfig.AllocationRules.StartTimeRange.Length > 0)
                {
                    styArrayRange = courseConfig.AllocationRules.StartTimeRange;
                }
                else if (this.startTimeAllocator.eventObj.StartTimeAllocatorConfig.AllocationRules.StartTimeRange != null)
                {
                    styArrayRange = this.startTimeAllocator.eventObj.StartTimeAllocatorConfig.AllocationRules.StartTimeRange;
                }
                else
                {
                    styArrayRange = new StartTimeAllocatorConfig.StartTimeRange[0];
                }
                // The pointer only moves forward, so a range starting before the pointer begins at
                // the pointer, and duplicate keys cannot arise.
                TimeSpan currentPointer = this.startTimeAllocator.firstStart;
                foreach (StartTimeAllocatorConfig.StartTimeRange sTRange in styArrayRange)
                {
                    while (currentPointer < sTRange.FirstTime)
                    {
                        // add non-allocatable beginning part
                        _objStartTimes.Add(currentPointer, new StartTimeAllocatorStartTime(this.startTimeAllocator, this, currentPointer, true, new string[0]));
                        currentPointer += StartTimeAllocationInterval;
                    }
                    // add allocatable part
                    int iPatternIndex = -1;
                    // Both ends are inclusive. Example: 10:00 to 10:04 creates five slots, after
                    // which the pointer sits at 10:05.
                    while (currentPointer <= sTRange.LastTime)
                    {
                        bool blocked = false;
                        List<string> allowedClasses = new List<string>();
                        if (sTRange.Items != null && sTRange.Items.Length > 0)
                        {
                            // When items are minute patterns they repeat cyclically, one item per
                            // minute. Example: [allocate, skip] alternates usable and blocked
                            // minutes, and the cycle restarts at each range because the index
                            // resets.
                            if (sTRange.Items[0] is StartTimeAllocatorConfig.MinutePatternRepeat)
                            {
                                iPatternIndex++;
                                if (iPatternIndex >= sTRange.Items.Length)
                                    iPatternIndex = 0;
                                StartTimeAllocatorConfig.MinutePatternRepeat allocMinPattern = sTRange.Items[iPatternIndex] as StartTimeAllocatorConfig.MinutePatternRepeat;
                                if (!allocMinPattern.Allocate)
                                {
                                    blocked = true;
                                }
                                if (allocMinPattern.Class != null)
                                {
                                    foreach (StartTimeAllocatorConfig.Class classObj in allocMinPattern.Class)
                                    {
                                        allowedClasses.Add(classObj.Name);
                                    }
                                }
                            }

                            // When items are classes, every minute of the range accepts only those
                            // classes. An empty allowed list means any class.
                            if (sTRange.Items[0] is StartTimeAllocatorConfig.Class)
                            {
                                foreach (StartTimeAllocatorConfig.Class classObj in sTRange.Items)
                                {
                                    allowedClasses.Add(classObj.Name);
                                }
                            }
                        }
                        _objStartTimes.Add(currentPointer, new StartTimeAllocatorStartTime(this.startTimeAllocator, this, currentPointer, blocked, allowedClasses.ToArray()));
                        currentPointer += StartTimeAllocationInterval;
                    }
                }
                // Fills the remaining minutes up to lastStart as blocked, so this grid has the
                // same keys as every other course's grid.
                while (currentPointer <= this.startTimeAllocator.lastStart)
                {
                    _objStartTimes.Add(currentPointer, new StartTimeAllocatorStartTime(this.startTimeAllocator, this, currentPointer, true, new string[0]));
                    currentPointer += StartTimeAllocationInterval;
                }
                // Course rules come before event-wide rules, and both lists apply together, so a
                // course rule adds to the event rules rather than replacing them.
                if (courseConfig != null && courseConfig.AllocationRules.MinimumSeparation != null)
                {
                    minSeparationRules.AddRange(courseConfig.AllocationRules.MinimumSeparation);
                }
                if (this.startTimeAllocator.eventObj.StartTimeAllocatorConfig.AllocationRules.MinimumSeparation != null)
                {
                    minSeparationRules.AddRange(this.startTimeAllocator.eventObj.StartTimeAllocatorConfig.AllocationRules.MinimumSeparation);
                }
                maxOfSeparationRules = TimeSpan.Zero;
                foreach (StartTimeAllocatorConfig.MinimumSeparation sep in minSeparationRules)
                {
                    maxOfSeparationRules = TimeFunctions.MaxTime(maxOfSeparationRules, sep.Separation);
                }
            }
            public StartTimeAllocatorConfig.AllocationAction Action
            {
                get
                {
                    return action;
                }
            }
            /// <summary>
            /// Records an existing time on the matching slot as confirmed. A time that does not
            /// equal any slot key is silently not recorded.
            /// </summary>
            public void AddEntry(EntryEvent entry, Mode mode)
            {
                switch (mode)
                {
                    case Mode.Allocate:
                        // In Allocate mode only Manual entries keep their time. Other existing
                        // times are ignored here, so their slots look free and those entries are
                        // placed again.
                        if (entry.StartTimePrefAssumed == StartTimePreference.Manual && entry.AllocatedStartTime != null)
                        {
                            if (_objStartTimes.ContainsKey(entry.AllocatedStartTime.Value))
                            {
                                _objStartTimes[entry.AllocatedStartTime.Value].ConfirmedEntry = entry;
                            }
                        }
                        break;
                    default:
                        // In Validate and Adjust modes an entry with no time becomes a punching
                        // start holding that entry, and is saved only when includingPunching is
                        // set.
                        if (entry.AllocatedStartTime == null)
                        {
                            punchingStarts.Add(new StartTimeAllocatorPunchingStart(this.startTimeAllocator, entry));
                            break;
                        }
                        if (_objStartTimes.ContainsKey(entry.AllocatedStartTime.Value))
                        {
                            _objStartTimes[entry.AllocatedStartTime.Value].ConfirmedEntry = entry;
                        }
                        break;
                }
            }
            /// <summary>
            /// Returns null when the time is not a slot key, including times off the one-minute
            /// grid or outside the window.
            /// </summary>
            public StartTimeAllocatorStartTime GetStartTime(TimeSpan time)
            {
                if (_objStartTimes.ContainsKey(time))
                {
                    return _objStartTimes[time];
                }
                return null;
            }
            /// <summary>
            /// Searches outward from nStartNear minute by minute, earlier before later at each
            /// distance. Example: near 10:30 it tries 10:30 (twice, at distance zero), 10:29,
            /// 10:31, 10:28 and so on. The first free, unblocked slot passing every rule gets this
            /// entry as its provisional for this attempt.
            /// </summary>
            public StartTimeAllocatorStartTime AllocateStartTime(EntryEvent entry, TimeSpan nStartNear, int attempt)
            {
                TimeSpan distance = TimeSpan.Zero;
                // The loop continues while either direction is still inside the window, so the
                // search covers the whole grid before returning null.
                while (nStartNear - distance >= startTimeAllocator.firstStart || nStartNear + distance <= startTimeAllocator.lastStart)
                {
                    for (int plusMinus = 1; plusMinus <= 2; plusMinus++)
                    {
                        TimeSpan proposedStartTime;
                        if (plusMinus == 1)
                        {
                            proposedStartTime = nStartNear - distance;
                        }
                        else
                        {
                            proposedStartTime = nStartNear + distance;
                        }
                        // ContainsKey screens out minutes beyond the window on one side while the
                        // other side is still being searched.
                        if (_objStartTimes.ContainsKey(proposedStartTime) && !_objStartTimes[proposedStartTime].Blocked
                            && _objStartTimes[proposedStartTime].ConfirmedOrProvisionalEntry(attempt) == null)
                        {
                            // check other rules
                            if (CheckStartTimeRules(proposedStartTime, entry, attempt).Length == 0)
                            {
                                // Only the provisional entry for this attempt is set. It becomes
                                // confirmed later only if this attempt wins in AllocateUnit.
                                _objStartTimes[proposedStartTime].SetProvisionalEntry(attempt, entry);
                                return _objStartTimes[proposedStartTime];
                            }
                        }
                    }
                    distance += StartTimeAllocationInterval;
                }
                return null;
            }
            /// <summary>
            /// Returns one message per violated rule; an empty array means the slot is acceptable.
            /// Occupancy means the confirmed entry, or else this attempt's provisional one.
            /// Validation passes 0, and that index is empty after each AllocateUnit wipe. Messages
            /// can repeat when several neighbours break the same rule.
            /// </summary>
            public string[] CheckStartTimeRules(TimeSpan proposedTime, EntryEvent entry, int attempt)
            {
                List<string> errors = new List<string>();
                if (_objStartTimes[proposedTime].Blocked)
                {
                    errors.Add("Blocked start time");
                }
                if (!_objStartTimes[proposedTime].ClassAllowed(entry.Class.Name))
                {
                    errors.Add("Class not allowed at this time");
                }
                // Counts occupied minutes directly adjacent on both sides, stopping at the first
                // gap. Example: with a maximum of 3 and 10:01, 10:02 and 10:04 occupied, proposing
                // 10:03 counts 3, which is refused because it would make a run of four.
                if (startTimeAllocator.eventObj.StartTimeAllocatorConfig.MaximumNumberConsecutiveStartersAnyCourse != null)
                {
                    int consecutiveStarters = 0;
                    for (int plusMinus = 1; plusMinus <= 2; plusMinus++)
                    {
                        TimeSpan minBit;
                        if (plusMinus == 1)
                        {
                            minBit = -StartTimeAllocationInterval;
                        }
                        else
                        {
                            minBit = StartTimeAllocationInterval;
                        }
                        TimeSpan checkTime = proposedTime + minBit;
                        // Bounds are checked before indexing, and the grid invariant guarantees
                        // every in-window minute is a key.
                        while (checkTime >= startTimeAllocator.firstStart && checkTime <= startTimeAllocator.lastStart
                            && _objStartTimes[checkTime].ConfirmedOrProvisionalEntry(attempt) != null)
                        {
                            consecutiveStarters++;
                            checkTime += minBit;
                        }
                    }
                    if (consecutiveStarters >= startTimeAllocator.eventObj.StartTimeAllocatorConfig.MaximumNumberConsecutiveStartersAnyCourse.Value)
                    {
                        errors.Add("Too many consecutive starters");
                    }
                }
                // Linked courses listed in this course's config that exist here are gathered for
                // the cross-course separation rules below, and any occupant at the very same
                // minute on one of them is a clash.
                List<StartTimeAllocatorCourse> courseToAllocateWithList = new List<StartTimeAllocatorCourse>();
                if (courseConfig != null && courseConfig.CourseToAllocateWith != null)
                {
                    foreach (StartTimeAllocatorConfig.CourseCourseToAllocateWith cW in courseConfig.CourseToAllocateWith)
                    {
                        if (startTimeAllocator.courseNamestoAllocatorCourses.ContainsKey(cW.Name))
                        {
                            StartTimeAllocatorCourse courseToAW = startTimeAllocator.courseNamestoAllocatorCourses[cW.Name];
                            courseToAllocateWithList.Add(courseToAW);
                            if (courseToAW._objStartTimes[proposedTime].ConfirmedOrProvisionalEntry(attempt) != null)
                            {
                                errors.Add("Starter on course " + courseToAW.course.Name + " at the same time");
                            }
                        }
                    }
                }
                // Applies a per-start-control cap. It uses the first configured Start whose Name
                // equals the published code of the control shared by every variant of this course.
                // Courses without a common control, or a matched Start without a maximum, skip the
                // cap.
                if (startTimeAllocator.eventObj.StartTimeAllocatorConfig.Start != null)
                {
                    ControlMaster courseStart = course.CommonStartControlAllVariants;
                    if (courseStart != null)
                    {
                        foreach (StartTimeAllocatorConfig.Start start in startTimeAllocator.eventObj.StartTimeAllocatorConfig.Start)
                        {
                            if (start.Name == courseStart.PublishedCode)
                            {
                                if (!start.MaximumNumberAtOnce.HasValue)
                                    break;

                                int courseconcurrentStarters = 0;
                                foreach (StartTimeAllocatorCourse otherCourse in startTimeAllocator.courseNamestoAllocatorCourses.Values)
                                {
                                    if (otherCourse != this)
                                    {
                                        ControlMaster otherStart = otherCourse.course.CommonStartControlAllVariants;
                                        // Only other courses sharing the same start control and
                                        // occupied at this exact minute count. Example: with a
                                        // maximum of 2, two such courses already starting makes a
                                        // third refused.
                                        if (otherStart != null && otherStart == courseStart && otherCourse._objStartTimes[proposedTime].ConfirmedOrProvisionalEntry(attempt) != null)
                                        {
                                            courseconcurrentStarters++;
                                        }
                                    }
                                }
                                if (courseconcurrentStarters >= start.MaximumNumberAtOnce.Value)
                                {
                                    errors.Add("Too many starting at " + start.Name + " at the same time");
                                }
                                break;
                            }
                        }
                    }
                }
                // Walks outward from the proposed minute on each side while the gap stays strictly
                // under the largest rule separation, then applies each rule at every occupied
                // neighbour inside that rule's own separation.
                for (int plusMinus = 1; plusMinus <= 2; plusMinus++)
                {
                    TimeSpan minBit;
                    if (plusMinus == 1)
                    {
                        minBit = -StartTimeAllocationInterval;
                    }
                    else
                    {
                        minBit = StartTimeAllocationInterval;
                    }
                    TimeSpan doneUpToThisTime = proposedTime + minBit;
                    while (doneUpToThisTime >= startTimeAllocator.firstStart && doneUpToThisTime <= startTimeAllocator.lastStart
                        && TimeFunctions.Abs(proposedTime - doneUpToThisTime) < maxOfSeparationRules
                    )
                    {
                        foreach (StartTimeAllocatorConfig.MinimumSeparation sep in minSeparationRules)
                        {
                            bool thisRule = true;
                            // A rule naming classes applies only to entries of one of those
                            // classes; a rule with no classes applies to all.
                            if (sep.Class != null && sep.Class.Length > 0)
                            {
                                thisRule = false;
                                foreach (StartTimeAllocatorConfig.Class sepClass in sep.Class)
                                {
                                    if (sepClass.Name == entry.Class.Name)
                                    {
                                        thisRule = true;
                                        break;
                                    }
                                }
                            }
                            if (thisRule)
                            {
                                List<StartTimeAllocatorCourse> crossList = new List<StartTimeAllocatorCourse>();
                                crossList.Add(this);
                                // Club/envelope and surname rules also look at courses allocated
                                // with this one, while the other rule types compare only within
                                // this course.
                                if (MinSeparationIsCrossCourse(sep.Type))
                                {
                                    crossList.AddRange(courseToAllocateWithList);
                                }
                                foreach (StartTimeAllocatorCourse otherCourse in crossList)
                                {
                                    EntryEvent otherEntry = otherCourse._objStartTimes[doneUpToThisTime].ConfirmedOrProvisionalEntry(attempt);
                                    // The occupant must be strictly closer than this rule's
                                    // separation. Example: a 3-minute rule flags a neighbour two
                                    // minutes away but not one three minutes away.
                                    if (otherEntry != null && TimeFunctions.Abs(proposedTime - doneUpToThisTime) < sep.Separation)
                                    {
                                        switch (sep.Type)
                                        {
                                            // Any occupant inside the separation is a clash,
                                            // whoever it is.
                                            case StartTimeAllocatorConfig.MinimumSeparationType.Anybody:
                                                errors.Add("Too near to another entry");
                                                break;
                                            // Flags the clash only when both the occupant and the
                                            // entry are seeded.
                                            case StartTimeAllocatorConfig.MinimumSeparationType.Seeded:
                                                if (otherEntry.Seeded && entry.Seeded)
                                                {
                                                    errors.Add("Too near another seed");
                                                }
                                                break;
                                            // Club names are compared upper-cased and only when
                                            // both are non-empty. Matching envelope numbers are a
                                            // separate clash, so one neighbour can add two
                                            // messages.
                                            case StartTimeAllocatorConfig.MinimumSeparationType.ClubEnvelope:
                                                if (!string.IsNullOrEmpty(otherEntry.Entry.Club) && !string.IsNullOrEmpty(entry.Entry.Club) && otherEntry.Entry.Club.ToUpper() == entry.Entry.Club.ToUpper())
                                                {
                                                    errors.Add("Too near a club mate");
                                                }
                                                if (entry.Entry.EnvelopeNumber != null && otherEntry.Entry.EnvelopeNumber != null && entry.Entry.EnvelopeNumber.Value == otherEntry.Entry.EnvelopeNumber.Value)
                                                {
                                                    errors.Add("Too near someone on the same envelope");
                                                }
                                                break;
                                            // Throws, rather than reporting, when the combined
                                            // event does not use competitor names. Otherwise any
                                            // pair of competitors across the two entries with
                                            // matching surnames is a clash.
                                            case StartTimeAllocatorConfig.MinimumSeparationType.Surname:
                                                if (!course.Event.CombinedEvent.NameStyleType.UseCompetitorNames)
                                                {
                                                    throw new InvalidOperationException("Competitor names must be turned on for Surname separation rule.");
                                                }
                                                bool surnameMatch = false;
                                                foreach (Competitor competitor in otherEntry.Entry.Competitors)
                                                {
                                                    foreach (Competitor entryCompetitor in entry.Entry.Competitors)
                                                    {
                                                        if (entryCompetitor.ForenameSurname.CompareSurnames(competitor.ForenameSurname) == 0)
                                                        {
                                                            surnameMatch = true;
                                                            break;
                                                        }
                                                    }
                                                    if (surnameMatch)
                                                        break;
                                                }
                                                if (surnameMatch)
                                                {
                                                    errors.Add("Too near someone with the same surname");
                                                }
                                                break;
                                            // Applies only to courses with more than one class. If
                                            // the entry's class is in a class grouping, each
                                            // grouping listing it is checked for the occupant's
                                            // class, and plain same-class checking is skipped.
                                            case StartTimeAllocatorConfig.MinimumSeparationType.Class:
                                                if (entry.Class.Course.ClassCount > 1)
                                                {
                                                    bool useEntryClassOnly = true;
                                                    if (courseConfig != null && courseConfig.ClassGrouping != null && courseConfig.ClassGrouping.Length > 0)
                                                    {
                                                        foreach (StartTimeAllocatorConfig.CourseClassGrouping cCGrouping in courseConfig.ClassGrouping)
                                                        {
                                                            foreach (StartTimeAllocatorConfig.Class eachCCC in cCGrouping.Class)
                                                            {
                                                                if (eachCCC.Name == entry.Class.Name)
                                                                {
                                                                    useEntryClassOnly = false;
                                                                    foreach (StartTimeAllocatorConfig.Class eachCCC2 in cCGrouping.Class)
                                                                    {
                                                                        if (eachCCC2.Name == otherEntry.Class.Name)
                                                                        {
                                                                            errors.Add("Too near somebody in the same class grouping");
                                                                        }
                                                                    }
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (useEntryClassOnly && otherEntry.Class == entry.Class)
                                                    {
                                                        errors.Add("Too near somebody in the same class");
                                                    }
                                                }
                                                break;
                                            // Looks up both entries' records on every other event
                                            // of the combined event. If both have times and share
                                            // a course there, and their times there differ by less
                                            // than this separation, the pair is flagged. Pairs who
                                            // started close elsewhere are therefore kept apart
                                            // here too.
                                            case StartTimeAllocatorConfig.MinimumSeparationType.SameEntryOtherEvent:
                                                foreach (Event otherEvent in course.Event.CombinedEvent.Events)
                                                {
                                                    if (otherEvent != course.Event)
                                                    {
                                                        foreach (EntryEvent thisOtherEvent in startTimeAllocator.GetEntriesOtherEvent(otherEvent, entry.Entry))
                                                        {
                                                            if (thisOtherEvent.AllocatedStartTime != null)
                                                            {
                                                                foreach (EntryEvent otherOtherEvent in startTimeAllocator.GetEntriesOtherEvent(otherEvent, otherEntry.Entry))
                                                                {
                                                                    if (otherOtherEvent.AllocatedStartTime != null && thisOtherEvent.Class != null && otherOtherEvent.Class != null && otherOtherEvent.Class.Course == thisOtherEvent.Class.Course)
                                                                    {
                                                                        var diff = TimeFunctions.Abs(thisOtherEvent.AllocatedStartTime.Value - otherOtherEvent.AllocatedStartTime.Value);
                                                                        if (diff < sep.Separation)
                                                                        {
                                                                            errors.Add("Too near " + otherOtherEvent.Entry.NameForDisplay + " on this event and event " + otherEvent.Name);
                                                                        }
                                                                    }

                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        doneUpToThisTime += minBit;
                    }
                }

                return errors.ToArray();
            }
            /// <summary>
            /// Only ClubEnvelope and Surname rules extend to courses allocated with this one.
            /// </summary>
            private bool MinSeparationIsCrossCourse(StartTimeAllocatorConfig.MinimumSeparationType type)
            {
                switch (type)
                {
                    case StartTimeAllocatorConfig.MinimumSeparationType.ClubEnvelope:
                    case StartTimeAllocatorConfig.MinimumSeparationType.Surname:
                        return true;
                    default:
                        return false;
                }
            }
            /// <summary>
            /// Runs two passes over every confirmed entry in this course: all are first saved with
            /// no time, then each is saved with its slot's time.
            /// </summary>
            public void SaveStartTimes(Database database, DataTransaction transaction, bool includingPunching)
            {
                BlankOrSaveTimes(database, transaction, includingPunching, true);
                BlankOrSaveTimes(database, transaction, includingPunching, false);
            }
            private void BlankOrSaveTimes(Database database, DataTransaction transaction, bool includingPunching, bool isBlank)
            {
                List<StartTimeAllocatorStartTimeBase> allStarts = new List<StartTimeAllocatorStartTimeBase>();
                allStarts.AddRange(_objStartTimes.Values);
                if (includingPunching)
                {
                    allStarts.AddRange(punchingStarts);
                }
                foreach (StartTimeAllocatorStartTimeBase sTime in allStarts)
                {
                    if (sTime.ConfirmedEntry != null)
                    {
                        // Each entry is reloaded by ID on the course's event before saving, and
                        // that reloaded object receives the time.
                        EntryEvent entry = EntryEvent.GetById(course.Event, sTime.ConfirmedEntry.ID);
                        if (isBlank)
                        {
                            entry.AllocatedStartTime = null;
                        }
                        else
                            entry.AllocatedStartTime = sTime.StartTimeIfNotPunching;
                        // A punching start gives a null StartTimeIfNotPunching, so its entry is
                        // saved with no time in both passes.
                        entry.Save(transaction, false, false);
                    }
                }
            }
            /// <summary>
            /// Integer percentage of unblocked slots holding a confirmed entry; provisional entries
            /// are not counted. Example: 12 of 48 gives 25.
            /// </summary>
            public int PercentFull
            {
                get
                {
                    int start = 0;
                    int total = 0;
                    foreach (StartTimeAllocatorStartTime sValue in _objStartTimes.Values)
                    {
                        if (!sValue.Blocked)
                        {
                            total++;
                            if (sValue.ConfirmedEntry != null)
                                start++;
                        }
                    }
                    return (100 * start) / total;
                }
            }
            public override string ToString()
            {
                return course.Name;
            }
            /// <summary>
            /// Rechecks each confirmed slot with the full rule set. Attempt index 0 is passed, so
            /// provisional entries are only seen if one is left at that index. Each failing slot
            /// yields a line in the shape time :: optional seed star, bib :: course/class :: name
            /// (club) :: reasons.
            /// </summary>
            public string[] ValidateConfirmedEntries()
            {
                List<string> errors = new List<string>();
                foreach (StartTimeAllocatorStartTime sValue in _objStartTimes.Values)
                {
                    if (sValue.ConfirmedEntry != null)
                    {
                        string[] failures = CheckStartTimeRules(sValue.StartTime, sValue.ConfirmedEntry, 0);
                        if (failures.Length > 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(course.Event.FormatTimespanTimeOfDay(TimeFormatType.Calculation, sValue.StartTime, false));
                            sb.Append(" :: ");
                            if (sValue.ConfirmedEntry.Seeded)
                                sb.Append("* ");
                            if (course.Event.BibNumberApplies(false))
                            {
                                string bibNo = sValue.ConfirmedEntry.BibNumberForDisplay(false).Number;
                                if (!string.IsNullOrEmpty(bibNo))
                                {
                                    sb.Append(bibNo);
                                    sb.Append(" :: ");
                                }
                            }
                            sb.Append(sValue.ConfirmedEntry.Class.Course.Name);
                            if (sValue.ConfirmedEntry.Class.ShouldPrintClassName)
                            {
                                sb.Append("/");
                                sb.Append(sValue.ConfirmedEntry.Class.Name);
                            }
                            sb.Append(" :: ");
                            sb.Append(sValue.ConfirmedEntry.Entry.NameForDisplay);
                            if (course.Event.CombinedEvent.ClubType != null)
                            {
                                sb.Append(" (");
                                sb.Append(sValue.ConfirmedEntry.Club);
                                sb.Append(")");
                            }
                            sb.Append(" :: ");
                            sb.Append(string.Join("; ", failures));
                            errors.Add(sb.ToString());
                        }
                    }
                }
                return errors.ToArray();
            }
            /// <summary>
            /// Returns the grid slots followed by the punching starts.
            /// </summary>
            internal StartTimeAllocatorStartTimeBase[] GetStartTimes()
            {
                List<StartTimeAllocatorStartTimeBase> startTimes = new List<StartTimeAllocatorStartTimeBase>();
                foreach (StartTimeAllocatorStartTime sValue in _objStartTimes.Values)
                {
                    startTimes.Add(sValue);
                }
                startTimes.AddRange(punchingStarts);
                return startTimes.ToArray();
            }
            /// <summary>
            /// Only confirmed entries count; provisional ones are ignored. Linked courses named in
            /// config but absent from this helper are skipped.
            /// </summary>
            internal EntryEvent[] GetEntriesForCoursesToAllocateWith(TimeSpan startTime)
            {
                List<EntryEvent> entriesToAllocateWith = new List<EntryEvent>();
                if (courseConfig != null && courseConfig.CourseToAllocateWith != null && courseConfig.CourseToAllocateWith.Length > 0)
                {
                    EntryEvent entryToAllocateWith;
                    foreach (StartTimeAllocatorConfig.CourseCourseToAllocateWith cW in courseConfig.CourseToAllocateWith)
                    {
                        if (startTimeAllocator.courseNamestoAllocatorCourses.ContainsKey(cW.Name))
                        {
                            StartTimeAllocatorCourse courseToAW = startTimeAllocator.courseNamestoAllocatorCourses[cW.Name];
                            entryToAllocateWith = courseToAW._objStartTimes[startTime].ConfirmedEntry;
                            if (entryToAllocateWith != null)
                                entriesToAllocateWith.Add(entryToAllocateWith);
                        }
                    }
                }
                return entriesToAllocateWith.ToArray();
            }
            /// <summary>
            /// Removes every punching start without an entry and adds one fresh empty one, so
            /// exactly one is free afterwards. Example: three starts, two of them empty, become the
            /// occupied one plus a new empty one.
            /// </summary>
            internal void MakeSureOneAvailablePunchingStart()
            {
                foreach (StartTimeAllocatorPunchingStart pS in punchingStarts.ToArray())
                {
                    if (pS.ConfirmedEntry == null)
                        punchingStarts.Remove(pS);
                }
                punchingStarts.Add(new StartTimeAllocatorPunchingStart(startTimeAllocator));
            }
        }
        /// <summary>
        /// A span of the start window for one preference; getRandomStart reads its bounds to anchor
        /// a unit's first entry.
        /// </summary>
        private class StartTimeBlock
        {
            private StartTimePreference pref;
            private TimeSpan _nFrom;
            private TimeSpan _nTo;
            public StartTimeBlock(StartTimePreference pref, TimeSpan nFrom, TimeSpan nTo)
            {
                this.pref = pref;
                this._nFrom = nFrom;
                this._nTo = nTo;
            }
            public TimeSpan getBeginning()
            {
                return _nFrom;
            }
            public TimeSpan getEnd()
            {
                return _nTo;
            }
        }
        /// <summary>
        /// Common shape of a grid slot and a punching start: an optional confirmed entry, blocking,
        /// an allowed-class list and a rule check.
        /// </summary>
        public abstract class StartTimeAllocatorStartTimeBase
        {
            private StartTimeAllocatorHelper startTimeAllocator;
            private EntryEvent confirmedEntry;
            public abstract TimeSpan? StartTimeIfNotPunching { get; }
            public abstract bool Blocked { get; }
            internal StartTimeAllocatorStartTimeBase(StartTimeAllocatorHelper startTimeAllocator)
            {
                this.startTimeAllocator = startTimeAllocator;
            }
            /// <summary>
            /// An empty allowed list means every class is allowed; otherwise the class name must
            /// match exactly.
            /// </summary>
            public bool ClassAllowed(string className)
            {
                if (ClassesAllowed.Length == 0)
                    return true;
                else
                    return Array.Exists(ClassesAllowed, (findClass) => findClass == className);
            }
            protected abstract string[] ClassesAllowed { get; }
            public abstract string[] CheckStartTimeRules(EntryEvent entry);
            /// <summary>
            /// Empty when all classes are allowed. Otherwise it reads, for example, "Only M21/W21".
            /// </summary>
            public string ClassesAllowedLegend
            {
                get
                {
                    if (ClassesAllowed.Length == 0)
                        return string.Empty;
                    else
                        return "Only " + string.Join("/", ClassesAllowed);
                }
            }
            public EntryEvent ConfirmedEntry
            {
                get
                {
                    return confirmedEntry;
                }
                set
                {
                    confirmedEntry = value;
                }
            }
        }
        /// <summary>
        /// A start slot with no time of day: it is never blocked, accepts any class and reports no
        /// rule failures.
        /// </summary>
        public class StartTimeAllocatorPunchingStart : StartTimeAllocatorStartTimeBase
        {
            internal StartTimeAllocatorPunchingStart(StartTimeAllocatorHelper startTimeAllocator, EntryEvent confirmedEntry = null)
                : base(startTimeAllocator)
            {
                if (confirmedEntry != null)
                    ConfirmedEntry = confirmedEntry;
            }
            public override TimeSpan? StartTimeIfNotPunching
            {
                get
                {
                    return null;
                }
            }
            public override bool Blocked
            {
                get
                {
                    return false;
                }
            }

            protected override string[] ClassesAllowed
            {
                get
                {
                    return new string[0];
                }
            }

            public override string[] CheckStartTimeRules(EntryEvent entry)
            {
                return new string[0];
            }

        }
        /// <summary>
        /// One minute of one course's grid. It holds a confirmed entry plus one provisional entry
        /// per allocation attempt, so trial placements for a unit can coexist on the same slot.
        /// </summary>
        public class StartTimeAllocatorStartTime : StartTimeAllocatorStartTimeBase
        {
            private StartTimeAllocatorCourse staCourse;
            private TimeSpan _nStartTime;
            private bool blocked;
            private string[] classesAllowed;
            internal StartTimeAllocatorStartTime(StartTimeAllocatorHelper startTimeAllocator, StartTimeAllocatorCourse staCourse, TimeSpan nStartTime, bool blocked, string[] classesAllowed)
                : base(startTimeAllocator)
            {
                this.staCourse = staCourse;
                this._nStartTime = nStartTime;
                this.blocked = blocked;
                this.classesAllowed = classesAllowed;
                // Field initializers run before this body, so the provisional array already exists
                // when it is cleared.
                WipeProvisionals();
            }

            public TimeSpan StartTime
            {
                get
                {
                    return _nStartTime;
                }
            }

            public override TimeSpan? StartTimeIfNotPunching
            {
                get
                {
                    return StartTime;
                }
            }
            public override bool Blocked
            {
                get
                {
                    return blocked;
                }
            }
            protected override string[] ClassesAllowed
            {
                get
                {
                    return classesAllowed;
                }
            }

            /// <summary>
            /// Indexed by attempt number from 0 to AttemptsPerGroup - 1. Entries are written by
            /// AllocateStartTime and read by ConfirmAllocation.
            /// </summary>
            private EntryEvent[] provisionalEntries = new EntryEvent[AttemptsPerGroup];
            internal void SetProvisionalEntry(int attempt, EntryEvent entry)
            {
                provisionalEntries[attempt] = entry;
            }
            internal EntryEvent GetProvisionalEntry(int attempt)
            {
                return provisionalEntries[attempt];
            }
            /// <summary>
            /// A confirmed entry takes precedence, so attempts treat slots confirmed for earlier
            /// units as taken.
            /// </summary>
            internal EntryEvent ConfirmedOrProvisionalEntry(int attempt)
            {
                return ConfirmedEntry ?? provisionalEntries[attempt];
            }
            internal void WipeProvisionals()
            {
                for (int attempt = 0; attempt < AttemptsPerGroup; attempt++)
                {
                    provisionalEntries[attempt] = null;
                }
            }
            /// <summary>
            /// Delegates to the course check with attempt 0 at this slot's own time.
            /// </summary>
            public override string[] CheckStartTimeRules(EntryEvent entry)
            {
                return staCourse.CheckStartTimeRules(_nStartTime, entry, 0);
            }
        }
        /// <summary>
        /// A group of entries placed together: entries sharing an envelope or club and preference,
        /// or a single entry. Its spread of allocated times is judged against AcceptableSeparation.
        /// </summary>
        private class StartTimeAllocatorUnit
        {
            private StartTimeAllocatorHelper startTimeAllocator;
            /// <summary>
            /// When either unit has more than SmallGroupSize entries, the larger sorts first.
            /// Otherwise, or on a tie, more seeds come first, then envelope units before others,
            /// then lower envelope numbers. Example: units of 6 and 3 order by size, while units of
            /// 3 and 2 fall through to seed count.
            /// </summary>
            public static int Compare(StartTimeAllocatorUnit x, StartTimeAllocatorUnit y)
            {
                int result = 0;
                if (x.Entries.Length > SmallGroupSize || y.Entries.Length > SmallGroupSize)
                {
                    int xEntriesCount = x.Entries.Length;
                    result = -xEntriesCount.CompareTo(y.Entries.Length);
                }
                if (result == 0)
                {
                    int xSeedCount = x.SeedCount;
                    result = -xSeedCount.CompareTo(y.SeedCount);
                }
                if (result == 0 && (x.envelopeNumber == null) != (y.envelopeNumber == null))
                    result = x.envelopeNumber == null ? 1 : -1;
                if (result == 0 && x.envelopeNumber != null && y.envelopeNumber != null)
                    result = x.envelopeNumber.Value.CompareTo(y.envelopeNumber.Value);
                return result;
            }
            private int? envelopeNumber = null;
            private CaseInsensitiveString club;
            private StartTimePreference pref;
            private List<EntryEvent> entries = new List<EntryEvent>();
            /// <summary>
            /// Counts this unit's entries per course name; MaxEntriesAnyCourse reads the largest
            /// count.
            /// </summary>
            private Dictionary<string, int> courseEntryCount = new Dictionary<string, int>();
            public StartTimeAllocatorUnit(StartTimeAllocatorHelper startTimeAllocator, StartTimePreference pref, int envelopeNumber)
                : this(startTimeAllocator, pref)
            {
                this.envelopeNumber = envelopeNumber;
            }
            public StartTimeAllocatorUnit(StartTimeAllocatorHelper startTimeAllocator, StartTimePreference pref, CaseInsensitiveString club)
                : this(startTimeAllocator, pref)
            {
                this.club = club;
            }
            public StartTimeAllocatorUnit(StartTimeAllocatorHelper startTimeAllocator, StartTimePreference pref)
            {
                this.startTimeAllocator = startTimeAllocator;
                this.pref = pref;
            }
            public int? EnvelopeNumber
            {
                get
                {
                    return envelopeNumber;
                }
            }
            public CaseInsensitiveString Club
            {
                get
                {
                    return club;
                }
            }
            /// <summary>
            /// Every entry must have a class, because its course name keys the count. The helper
            /// only adds classed entries.
            /// </summary>
            public void AddEntry(EntryEvent entry)
            {
                entries.Add(entry);
                if (courseEntryCount.ContainsKey(entry.Class.Course.Name))
                {
                    courseEntryCount[entry.Class.Course.Name] = courseEntryCount[entry.Class.Course.Name] + 1;
                }
                else
                    courseEntryCount.Add(entry.Class.Course.Name, 1);
            }
            public int MaxEntriesAnyCourse
            {
                get
                {
                    int iAnswer = 0;
                    foreach (string uname in courseEntryCount.Keys)
                    {
                        iAnswer = Math.Max(iAnswer, courseEntryCount[uname]);
                    }
                    return iAnswer;
                }
            }
            /// <summary>
            /// Allowed spread is 20 minutes plus one step per extra entry on the busiest course.
            /// The step is the separation of the first event-wide ClubEnvelope rule, or one minute
            /// when there is none; course-level rules are not consulted. Example: a 5-minute rule
            /// with 3 on one course gives 20 + 5 × 2 = 30 minutes.
            /// </summary>
            public TimeSpan AcceptableSeparation()
            {
                TimeSpan inner = StartTimeAllocationInterval;
                if (startTimeAllocator.eventObj.StartTimeAllocatorConfig.AllocationRules.MinimumSeparation != null)
                {
                    foreach (StartTimeAllocatorConfig.MinimumSeparation sep in startTimeAllocator.eventObj.StartTimeAllocatorConfig.AllocationRules.MinimumSeparation)
                    {
                        if (sep.Type == StartTimeAllocatorConfig.MinimumSeparationType.ClubEnvelope)
                        {
                            inner = sep.Separation;
                            break;
                        }
                    }
                }
                return AcceptableStartDeviation + TimeFunctions.Multiply(inner, MaxEntriesAnyCourse - 1);
            }
            public StartTimePreference Preference
            {
                get
                {
                    return pref;
                }
            }
            /// <summary>
            /// Returns a copy, so callers can sort or modify it without changing the unit.
            /// </summary>
            public EntryEvent[] Entries
            {
                get
                {
                    return entries.ToArray();
                }
            }
            /// <summary>
            /// Labels the unit by envelope, club, the sole entry's name, or "?", followed by the
            /// formatted preference and entry count. Example: Envelope 12, a preference, then 3.
            /// </summary>
            public string Legend
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (envelopeNumber != null)
                    {
                        sb.Append("Envelope ");
                        sb.Append(envelopeNumber.Value.ToString());
                    }
                    else if (club != null)
                    {
                        sb.Append("Club ");
                        sb.Append(club.Value);
                    }
                    else if (entries.Count == 1)
                    {
                        sb.Append(entries[0].Entry.NameForDisplay);
                    }
                    else
                    {
                        sb.Append("?");
                    }
                    sb.Append(" ");
                    sb.Append(CommonFunctions.FormatEnumName(pref.ToString()));
                    sb.Append(" ");
                    sb.Append(entries.Count.ToString());
                    return sb.ToString();
                }
            }
            public override string ToString()
            {
                return Legend;
            }
            public int SeedCount
            {
                get
                {
                    int iCount = 0;
                    foreach (EntryEvent eEntry in Entries)
                    {
                        if (eEntry.Seeded)
                        {
                            iCount++;
                        }
                    }
                    return iCount;
                }
            }
        }
        /// <summary>
        /// The outcome of one placement attempt, or of existing times during validation, for one
        /// unit. It compares attempts and turns the winner's provisional entries into confirmed
        /// ones.
        /// </summary>
        private class StartTimeAllocatorResult
        {
            private StartTimeAllocatorHelper startTimeAllocator;
            private StartTimeAllocatorUnit unit;
            private int attemptNo;
            private StartTimeAllocatorStartTime[] allocatedTimes;
            private string[] errors;
            /// <summary>
            /// Fewer errors wins first, then the smaller ResultLevel, which is the spread beyond
            /// what the unit may have.
            /// </summary>
            public static int Compare(StartTimeAllocatorResult x, StartTimeAllocatorResult y)
            {
                int result = 0;
                result = x.errors.Length.CompareTo(y.errors.Length);
                if (result == 0)
                {
                    result = x.ResultLevel().CompareTo(y.ResultLevel());
                }
                return result;
            }
            public StartTimeAllocatorResult(StartTimeAllocatorHelper startTimeAllocator, StartTimeAllocatorUnit unit, int attemptNo, StartTimeAllocatorStartTime[] allocatedTimes, string[] errors)
            {
                this.startTimeAllocator = startTimeAllocator;
                this.unit = unit;
                this.attemptNo = attemptNo;
                this.allocatedTimes = allocatedTimes;
                this.errors = errors;
            }
            /// <summary>
            /// Gap between the earliest and latest allocated time, or zero when nothing was
            /// allocated. Example: 10:02, 10:07 and 10:05 give 5 minutes.
            /// </summary>
            private TimeSpan Separation()
            {
                if (allocatedTimes.Length == 0)
                    return TimeSpan.Zero;
                TimeSpan nMin = TimeSpan.MaxValue;
                TimeSpan nMax = TimeSpan.Zero;
                foreach (StartTimeAllocatorStartTime sValue in allocatedTimes)
                {
                    nMin = TimeFunctions.MinTime(nMin, sValue.StartTime);
                    nMax = TimeFunctions.MaxTime(nMax, sValue.StartTime);
                }
                return nMax - nMin;
            }
            /// <summary>
            /// Positive when the spread exceeds the unit's allowance, and zero or negative when it
            /// is within it.
            /// </summary>
            private TimeSpan ResultLevel()
            {
                return Separation() - unit.AcceptableSeparation();
            }
            /// <summary>
            /// Copies this attempt's provisional entry into ConfirmedEntry on each allocated slot,
            /// then returns the validation messages for the result.
            /// </summary>
            public string[] ConfirmAllocation()
            {
                foreach (StartTimeAllocatorStartTime sValue in allocatedTimes)
                {
                    sValue.ConfirmedEntry = sValue.GetProvisionalEntry(attemptNo);
                }
                return Validate();
            }
            /// <summary>
            /// Returns the placement errors, plus one bounds message when the spread exceeds the
            /// allowance. The stored error array is left unchanged.
            /// </summary>
            public string[] Validate()
            {
                List<string> errors = new List<string>(this.errors);
                if (ResultLevel() > TimeSpan.Zero)
                {
                    errors.Add(unit.Legend + " has not had start times allocated within acceptable bounds: " + unit.Entries.Length.ToString() + " entries, " + unit.MaxEntriesAnyCourse.ToString() + " on one course, " + startTimeAllocator.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Calculation, Separation(), false) + " separation, preference: " + unit.Preference.ToString());
                }
                return errors.ToArray();
            }
            /// <summary>
            /// Clears all attempts on every slot this result used, not only its own attempt.
            /// </summary>
            public void WipeProvisionals()
            {
                foreach (StartTimeAllocatorStartTime sValue in allocatedTimes)
                {
                    sValue.WipeProvisionals();
                }
            }
        }
    }
}
