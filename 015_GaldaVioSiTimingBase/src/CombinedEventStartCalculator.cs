/*
 * Computes start times, and optionally bib numbers, for the entries of one event in a combined
 * event, driven by the event's CombinedEventStartTimeCalculatorConfig. Calculate builds one
 * calculator and walks the configured course/class items in order. It sends each item to the
 * ordered-start, chasing-start or finals routine and gathers the ProcessingResultWithCount each
 * returns. Ordered and chasing starts rank entries by their combined result from a previous event
 * using StartCalculatorUnit, while finals draw qualifiers from per-heat result queues. Times and
 * bibs are written to each EntryEvent and saved through the caller's DataTransaction. The first
 * and last start recorded per course/class are state shared across items, which later items can
 * start relative to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.Base;
using System.Xml.Serialization;
using System.Web.UI;
using System.Drawing;
using GaldaVio.SiTimingBase.CombinedEventStartCalculatorConfig;

namespace GaldaVio.SiTimingBase
{
    public class CombinedEventStartCalculator
    {
        /// <summary>
        /// Earliest start time allocated so far under each course/class name. AllocateTimesAndBibs
        /// writes it, and it is read when an IntervalTime is RelativeToCourseClass with IsBefore.
        /// Calculate uses one instance for all items, so a reference only resolves to a
        /// course/class allocated earlier in the same run.
        /// </summary>
        private Dictionary<string, TimeSpan> firstStartsCourseClass = new Dictionary<string, TimeSpan>();
        
        /// <summary>
        /// For each course/class name, the value of start after AllocateTimesAndBibs's loop, which
        /// is one interval past the last allocated slot. The larger value is kept if a name is
        /// allocated twice. It is read by RelativeToCourseClass items that start after another
        /// course/class.
        /// </summary>
        private Dictionary<string, TimeSpan> lastStartsCourseClass = new Dictionary<string, TimeSpan>();

        /// <summary>
        /// Private so that instances come only from Calculate, which gives each run fresh
        /// start-time dictionaries.
        /// </summary>
        private CombinedEventStartCalculator()
        {
        }

        /// <summary>
        /// Throws if the config is missing or an item's type is unknown. In the latter case, items
        /// processed before it have already saved their changes through the transaction.
        /// </summary>
        public static MultipleProcessingResult Calculate(Application application, DataTransaction transaction, Event eventObj)
        {
            if (eventObj.CombinedEventStartTimeCalculatorConfig == null)
            {
                throw new ApplicationException("Cannot calculate start times until event start time calculation config set.");
            }

            // A single instance serves every item so that relative start times can see the starts
            // recorded by earlier items.
            CombinedEventStartCalculator calculator = new CombinedEventStartCalculator();

            MultipleProcessingResult result = new MultipleProcessingResult("Combined Event Start Time Calculator");

            // Items run in config order, which matters: an item placed relative to another
            // course/class must come after it.
            foreach (CombinedEventStartCalculatorConfig.CourseClass courseClass in eventObj.CombinedEventStartTimeCalculatorConfig.CourseClass)
            {
                if (courseClass.Item is CombinedEventStartCalculatorConfig.OrderedStart)
                {
                    result.AddResult(calculator.CalculateOrderedStart(application, transaction, eventObj, courseClass.Description, (CombinedEventStartCalculatorConfig.OrderedStart) courseClass.Item));
                }
                else if (courseClass.Item is CombinedEventStartCalculatorConfig.ChasingStart)
                {
                    result.AddResult(calculator.CalculateChasingStart(application, transaction, eventObj, courseClass.Description, (CombinedEventStartCalculatorConfig.ChasingStart) courseClass.Item));
                }
                else if (courseClass.Item is CombinedEventStartCalculatorConfig.Finals)
                {
                    result.AddResult(calculator.CalculateFinals(application, transaction, eventObj, courseClass.Description, (CombinedEventStartCalculatorConfig.Finals) courseClass.Item));
                }
                else
                {
                    throw new ApplicationException("Unknown start time calculation type: " + courseClass.Item.GetType().ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the last element of the array PreviousEvents returns for this event; that event's
        /// combined results decide the ordering. Throws when the array is empty, so the first event
        /// of a combined event can't be calculated.
        /// </summary>
        private Event GetEventUpTo(Event eventForCalc)
        {
            Event[] eventsUpTo = eventForCalc.CombinedEvent.PreviousEvents(eventForCalc, false);

            if (eventsUpTo.Length == 0)
            {
                throw new ApplicationException("Cannot calculate Combined Event start times for the first event!");
            }

            return eventsUpTo[eventsUpTo.Length - 1];
        }

        /// <summary>
        /// Builds the result that collects errors and counts for one config item, titled from the
        /// item's description and any active filters. For example, description M21 with Category
        /// Open and Handicap set gives "Course/Class: M21 Cat: Open Handicap". Only the Processed
        /// count is tracked.
        /// </summary>
        private ProcessingResultWithCount CreateImportResult(Application application, string description, EntryFilter entryFilter = null)
        {
            List<string> filterDescr = new List<string>();

            filterDescr.Add("Course/Class: " + description);
            if (entryFilter != null)
            {
                if (!string.IsNullOrEmpty(entryFilter.Category))
                {
                    filterDescr.Add("Cat: " + entryFilter.Category);
                }
                if (entryFilter.Handicap)
                {
                    filterDescr.Add("Handicap");
                }
                if (!string.IsNullOrEmpty(entryFilter.EligibilityLetter))
                {
                    filterDescr.Add("Elig: " + entryFilter.EligibilityLetter);
                }
                if (entryFilter.ExcludeCombinedEventNonStarters)
                {
                    filterDescr.Add("Exclude Combined Event Non Starters");
                }
            }

            return new ProcessingResultWithCount(application, String.Join(" ", filterDescr.ToArray()), new ProcessingResultWithCount.CountType[] { ProcessingResultWithCount.CountType.Processed });
        }

        /// <summary>
        /// Pairs an entry in the event being calculated with its combined result from the previous
        /// event. For finals only, it also carries the entry's counted qualifying place and heat
        /// index, which Compare uses.
        /// </summary>
        private class StartCalculatorUnit
        {
            private EntryEvent entry;
            /// <summary>
            /// Null when the entry has no combined result; such units can still be allocated, after
            /// those with results.
            /// </summary>
            private CombinedEventResult priorResult;
            /// <summary>
            /// Set only by the finals constructor. Holds the qualifying place counted within the
            /// heat, or null for qualifiers that don't count toward the final's places.
            /// </summary>
            private int? positionForSort = null;
            private int? heat = null;

            /// <summary>
            /// Sort order: units with a prior result come before those without. Next, units with a
            /// counted place come before those without, in ascending place order; then ascending
            /// heat when both have one; then the prior result's Position.SortIndex. For finals,
            /// place 1 in heat 0, place 1 in heat 1 and place 2 in heat 0 sort as (1,0), (1,1),
            /// (2,0), interleaving heats. Ordered and chasing units set neither place nor heat, so
            /// they sort by SortIndex alone.
            /// </summary>
            public static int Compare(StartCalculatorUnit x, StartCalculatorUnit y)
            {
                int compareResult = 0;

                if (x.priorResult == null && y.priorResult == null)
                {
                    compareResult = 0;
                }
                else if (x.priorResult != null && y.priorResult == null)
                {
                    compareResult = -1;
                }
                else if (x.priorResult == null && y.priorResult != null)
                {
                    compareResult = 1;
                }
                else
                {
                    if (compareResult == 0)
                    {
                        if (x.positionForSort.HasValue || y.positionForSort.HasValue)
                        {
                            if (x.positionForSort.HasValue && !y.positionForSort.HasValue)
                            {
                                compareResult = -1;
                            }
                            else if (!x.positionForSort.HasValue && y.positionForSort.HasValue)
                            {
                                compareResult = 1;
                            }
                            else
                            {
                                int xPosition = x.positionForSort.Value;
                                compareResult = xPosition.CompareTo(y.positionForSort.Value);
                            }
                        }
                    }

                    // Heat only breaks ties when both units have one, which happens only for units
                    // built for a final.
                    if (compareResult == 0 && x.heat.HasValue && y.heat.HasValue)
                    {
                        int xHeat = x.heat.Value;
                        compareResult = xHeat.CompareTo(y.heat.Value);
                    }

                    if (compareResult == 0)
                    {
                        // Reached only when both units have a prior result, so neither dereference
                        // meets null.
                        compareResult = x.priorResult.Position.SortIndex.CompareTo(y.priorResult.Position.SortIndex);
                    }
                }

                return compareResult;
            }

            /// <summary>
            /// Used for ordered and chasing starts, leaving place and heat null.
            /// </summary>
            public StartCalculatorUnit(EntryEvent entry, CombinedEventResult priorResult)
            {
                this.entry = entry;
                this.priorResult = priorResult;
            }

            public StartCalculatorUnit(EntryEvent entry, CombinedEventResult priorResult, int? positionForSort, int heat)
            {
                this.entry = entry;
                this.priorResult = priorResult;
                this.positionForSort = positionForSort;
                this.heat = heat;
            }

            public EntryEvent Entry
            {
                get
                {
                    return entry;
                }
            }

            /// <summary>
            /// False both for a missing result and for one not OK over all events. Ordered starts
            /// with a limit, and chasing starts, send such units to the after-allocation group.
            /// </summary>
            public bool GotPriorResultWhichOK
            {
                get
                {
                    return priorResult != null && priorResult.OKOverallAllEvents;
                }
            }

            /// <summary>
            /// Combined total time over the events so far, or null unless the prior result is OK.
            /// Callers check GotPriorResultWhichOK before reading Value.
            /// </summary>
            public TimeSpan? TotalTimeSoFar
            {
                get
                {
                    if (GotPriorResultWhichOK)
                    {
                        return priorResult.TotalTime();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Collects and sorts the units for an ordered or chasing start. The name is tried as a
        /// class first, then as a course; if neither exists, the result is marked Failed and an
        /// empty array comes back. Entries are narrowed by the filter, and entries with a Manual
        /// start preference are dropped. Each remaining entry is matched to its combined result in
        /// the previous event.
        /// </summary>
        private StartCalculatorUnit[] GetStartCalculatorUnitsForOrderedOrChasingStarts(Event eventObj, CombinedEventStartCalculatorConfig.CourseClassName courseClassName, CombinedEventStartCalculatorConfig.EntryFilter entryFilter, ProcessingResultWithCount result)
        {
            List<StartCalculatorUnit> startCalculatorUnitsList = new List<StartCalculatorUnit>();

            ICourseClass courseClass = Class.GetByName(eventObj, courseClassName.Name);
            if (courseClass == null)
            {
                courseClass = Course.GetByName(eventObj, courseClassName.Name);
            }

            if (courseClass == null)
            {
                result.AddError("Cannot find course/class " + courseClassName + ".");
                result.Failed = true;
            }
            else
            {
                // Throws for the first event of the combined event, before any entry is looked at.
                Event eventToGetResults = GetEventUpTo(eventObj);
                EntryEvent[] entries = courseClass.GetEntries(null);

                bool handicap = false;

                if (entryFilter != null)
                {
                    if (!string.IsNullOrEmpty(entryFilter.Category))
                    {
                        entries = Entry.FilterCategories<EntryEvent>(entries, new CategoryResultsCategories(entryFilter.Category));
                    }

                    if (entryFilter.Handicap)
                    {
                        entries = Entry.FilterHandicapOnly<EntryEvent>(entries);
                        handicap = true;
                    }

                    // An eligibility letter that matches no field of the combined event yields no
                    // entries at all, and no error is reported.
                    if (!string.IsNullOrEmpty(entryFilter.EligibilityLetter))
                    {
                        EligibilityConfig.EligibilityField eligibilityLetterField = null;
                        foreach (EligibilityConfig.EligibilityField field in eventObj.CombinedEvent.Eligibility)
                        {
                            if (field.Letter == entryFilter.EligibilityLetter)
                            {
                                eligibilityLetterField = field;
                                break;
                            }
                        }

                        if (eligibilityLetterField == null)
                        {
                            entries = new EntryEvent[0];
                        }
                        else
                        {
                            entries = EntryEvent.FilterEntriesForNonEligible(entries, eligibilityLetterField);
                        }
                    }
                }

                // Combined results per combined-event class name, so CalcResults runs once per
                // class rather than once per entry.
                Dictionary<string, CombinedEventResult[]> cachedResults = new Dictionary<string, CombinedEventResult[]>();

                foreach (EntryEvent entryEvent in entries)
                {
                    // Entries with a manual start preference become no unit, so their start time
                    // and bib are never written or saved here.
                    if ((entryEvent.StartTimePref != null) && (entryEvent.StartTimePref.Value == StartTimePreference.Manual))
                    {
                        continue;
                    }

                    // calculate result for entry
                    CombinedEventResult priorResult = null;

                    // CombinedEventCourseClassNameOverride lets results be taken from a
                    // combined-event class whose name differs from the course/class being started.
                    string courseClassNameForEntry = courseClassName.Name;
                    if (!string.IsNullOrEmpty(courseClassName.CombinedEventCourseClassNameOverride))
                    {
                        courseClassNameForEntry = courseClassName.CombinedEventCourseClassNameOverride;
                    }

                    // The second argument tells PossibleClassesForResults whether the name
                    // resolved to a Course rather than a Class.
                    foreach (CombinedEventClass courseClassForCalc in entryEvent.Entry.PossibleClassesForResults(eventToGetResults, courseClass is Course))
                    {
                        if (courseClassForCalc.Name == courseClassNameForEntry)
                        {
                            // calculate results if not already done so
                            if (!cachedResults.ContainsKey(courseClassForCalc.Name))
                            {
                                // Results are computed for the whole combined-event class at once,
                                // and any errors from that calculation are copied into this item's
                                // result.
                                ReturnValueWithErrors<CombinedEventResult> combinedEventResults = CombinedEventResult.CalcResults(courseClassForCalc, null, null, false, handicap, null, false, false, null, null, CompetitiveFlags.Results, null, false);

                                foreach (string errorMessage in combinedEventResults.Errors)
                                {
                                    result.AddError(errorMessage);
                                }

                                cachedResults.Add(courseClassForCalc.Name, (combinedEventResults.ReturnValue));
                            }

                            // Linear scan for this entry's result; an entry absent from the list
                            // keeps priorResult null.
                            foreach (CombinedEventResult cachedResult in cachedResults[courseClassForCalc.Name])
                            {
                                if (cachedResult.Entry == entryEvent.Entry)
                                {
                                    priorResult = cachedResult;
                                    break;
                                }
                            }

                            // Only the first class whose name matches is used.
                            break;
                        }
                    }

                    // Entries without a result stay in unless the filter asks to exclude combined
                    // event non-starters. Kept ones are reported as errors and, via Compare, sort
                    // after all units with results.
                    if (priorResult != null || entryFilter == null || !entryFilter.ExcludeCombinedEventNonStarters)
                    {
                        if (priorResult == null)
                        {
                            result.AddError(entryEvent.Entry.RecordRepresentation + " does not have a result.");
                        }

                        startCalculatorUnitsList.Add(new StartCalculatorUnit(entryEvent, priorResult));
                    }
                }
            }

            StartCalculatorUnit[] startCalculatorUnits = startCalculatorUnitsList.ToArray();

            // Ascending order leaves the lowest SortIndex first; callers reverse the array for
            // leader-last orders.
            Array.Sort(startCalculatorUnits, StartCalculatorUnit.Compare);

            return startCalculatorUnits;
        }

        /// <summary>
        /// Allocates interval starts in ranking order. With an AllocationLimit, only that many OK
        /// units, counted from the leader's end, get interval times. The rest, plus every unit
        /// without an OK prior result, go to the limit's AfterAllocation option.
        /// </summary>
        private ProcessingResultWithCount CalculateOrderedStart(Application application, DataTransaction transaction, Event eventObj, string description, CombinedEventStartCalculatorConfig.OrderedStart config)
        {
            ProcessingResultWithCount result = CreateImportResult(application, description, config.EntryFilter);

            StartCalculatorUnit[] startCalculatorUnits = GetStartCalculatorUnitsForOrderedOrChasingStarts(eventObj, config.CourseClassName, config.EntryFilter, result);

            if (!result.Failed)
            {
                // Reversing puts the lowest SortIndex last and moves units without results to the
                // front.
                if (config.Order == Order.LeaderLast)
                {
                    Array.Reverse(startCalculatorUnits);
                }

                List<StartCalculatorUnit> startCalculatorUnitsForInterval = new List<StartCalculatorUnit>();
                List<StartCalculatorUnit> startCalculatorUnitsForAfterAllocation = new List<StartCalculatorUnit>();

                // With no limit, every unit, including those without an OK result, gets an
                // interval start in sorted order.
                if (config.AllocationLimit == null)
                {
                    startCalculatorUnitsForInterval.AddRange(startCalculatorUnits);
                }
                else
                {
                    // Example: with 10 units, Limit 3 and LeaderLast, only indexes 7, 8 and 9
                    // qualify; with the leader first, only indexes 0 to 2 do. A unit without an OK
                    // result never gets an interval time even inside that window, so fewer than
                    // Limit units may get one.
                    for (int i = 0; i < startCalculatorUnits.Length; i++)
                    {
                        bool useForInterval;

                        if (!startCalculatorUnits[i].GotPriorResultWhichOK)
                        {
                            useForInterval = false;
                        }
                        else if (config.Order == Order.LeaderLast)
                        {
                            useForInterval = (i >= (startCalculatorUnits.Length - config.AllocationLimit.Limit));
                        }
                        else
                        {
                            useForInterval = (i < config.AllocationLimit.Limit);
                        }

                        if (useForInterval)
                        {
                            startCalculatorUnitsForInterval.Add(startCalculatorUnits[i]);
                        }
                        else
                        {
                            startCalculatorUnitsForAfterAllocation.Add(startCalculatorUnits[i]);
                        }
                    }
                }

                // When bibs continue into the after-allocation group, numbering is planned over
                // all units. For example, LowestNumber 100 with LowestNumberLast and 10 units
                // starts at 109. Otherwise null makes AllocateTimesAndBibs size the range on the
                // interval group alone.
                int? firstBibNo = ((config.BibAllocation != null) && config.BibAllocation.ContinuesAfterAllocation) ? GetFirstBibNumber(config.BibAllocation, startCalculatorUnits.Length) : (int?)null;

                // The returned next unused bib number is handed to AfterAllocation so numbering
                // can continue there.
                int nextBibNo = AllocateTimesAndBibs(transaction, result, config.CourseClassName.Name, startCalculatorUnitsForInterval.ToArray(), config.IntervalTime, config.BibAllocation, firstBibNo);

                // This list is only filled when AllocationLimit is set, so AllocationLimit is
                // non-null inside this branch.
                if (startCalculatorUnitsForAfterAllocation.Count > 0)
                {
                    AfterAllocation(transaction, result, config.CourseClassName.Name, startCalculatorUnitsForAfterAllocation.ToArray(), config.AllocationLimit.AfterAllocation, config.BibAllocation, nextBibNo);
                }
            }

            return result;
        }

        /// <summary>
        /// Gives each OK unit a start offset by its combined total time, then saves it with an
        /// optional bib. Units without an OK result, and units whose chase start falls past the
        /// chasing window, go to AfterAllocation. AfterAllocation is called even when no such units
        /// remain.
        /// </summary>
        private ProcessingResultWithCount CalculateChasingStart(Application application, DataTransaction transaction, Event eventObj, string description, CombinedEventStartCalculatorConfig.ChasingStart config)
        {
            ProcessingResultWithCount result = CreateImportResult(application, description, config.EntryFilter);

            StartCalculatorUnit[] startCalculatorUnits = GetStartCalculatorUnitsForOrderedOrChasingStarts(eventObj, config.CourseClassName, config.EntryFilter, result);

            if (!result.Failed)
            {
                // Bib numbering always spans every unit and carries on into AfterAllocation; with
                // no BibAllocation this value is 0 and goes unused.
                int firstBibNo = GetFirstBibNumber(config.BibAllocation, startCalculatorUnits.Length);

                TimeSpan? firstTimeSoFar = null;
                TimeSpan timeOfStart = ((IChasingStartBaseOrStartTime)config.Item).Time;

                List<StartCalculatorUnit> startCalculatorUnitsForAfterAllocation = new List<StartCalculatorUnit>();

                foreach (StartCalculatorUnit unit in startCalculatorUnits)
                {
                    // Assigned from each unit until one yields a value. It ends up as the total of
                    // the first unit in sorted order with an OK prior result, the time the others
                    // chase.
                    if (!firstTimeSoFar.HasValue)
                    {
                        firstTimeSoFar = unit.TotalTimeSoFar;
                    }

                    // Leftovers keep their sorted order, so AfterAllocation handles them in
                    // ranking order.
                    if (!unit.GotPriorResultWhichOK)
                    {
                        startCalculatorUnitsForAfterAllocation.Add(unit);
                        continue;
                    }

                    TimeSpan chaseStart;

                    // Base-time mode adds the full total: base 09:00 plus a total of 47:30 gives
                    // 09:47:30. Otherwise Time is the first chaser's start, and each unit starts
                    // behind by its gap to that total: start 10:00, first total 45:00 and unit
                    // total 47:30 give 10:02:30.
                    if (config.Item is ChasingStartBaseTime)
                    {
                        chaseStart = ((IChasingStartBaseOrStartTime)config.Item).Time + unit.TotalTimeSoFar.Value;
                    }
                    else
                    {
                        chaseStart = ((IChasingStartBaseOrStartTime)config.Item).Time + unit.TotalTimeSoFar.Value - firstTimeSoFar.Value;
                    }

                    // The window is measured from the configured Time: with Time 10:00 and
                    // ChasingDuration 30 minutes, a chase start after 10:30 goes to the
                    // after-allocation group instead.
                    if (chaseStart > ((IChasingStartBaseOrStartTime)config.Item).Time + config.ChasingDuration)
                    {
                        startCalculatorUnitsForAfterAllocation.Add(unit);
                        continue;
                    }

                    // Chased starts are written here directly rather than through
                    // AllocateTimesAndBibs, so they are not recorded in the first or last start
                    // dictionaries.
                    unit.Entry.AllocatedStartTime = chaseStart;

                    if (config.BibAllocation != null)
                    {
                        SetBibNumber(result, unit, config.BibAllocation, firstBibNo);

                        // Counts down when the lowest number is to start last, so numbers fall
                        // toward LowestNumber across chased units and then after-allocation units.
                        if (config.BibAllocation.LowestNumberLast)
                        {
                            firstBibNo--;
                        }
                        else
                        {
                            firstBibNo++;
                        }
                    }

                    unit.Entry.Save(transaction);

                    result.AddProcessed(ProcessingResultWithCount.CountType.Processed);
                }

                // firstBibNo now holds the next unused number, so after-allocation bibs follow on
                // when ContinuesAfterAllocation is set.
                AfterAllocation(transaction, result, config.CourseClassName.Name, startCalculatorUnitsForAfterAllocation.ToArray(), config.AfterAllocation, config.BibAllocation, firstBibNo);
            }

            return result;
        }

        /// <summary>
        /// Builds finals from qualifying heats. Each heat's combined results become a queue in
        /// result order. Finals are filled in config order, each taking from the front of every
        /// heat up to NumberInFinal divided by the heat count, plus ties; the last final takes
        /// everything left. Validation errors set Failed, and entries already in a final class are
        /// cleared first.
        /// </summary>
        private ProcessingResultWithCount CalculateFinals(Application application, DataTransaction transaction, Event eventObj, string description, CombinedEventStartCalculatorConfig.Finals config)
        {
            ProcessingResultWithCount result = CreateImportResult(application, description);

            // Finals move each entry by setting its single Class, and events allowing more than
            // one course per entry are refused.
            if (eventObj.MaximumCoursesPerEntryToUse > 1)
            {
                result.AddError("Final Event must be setup to have a single Course per Entry only.");
                result.Failed = true;
            }
            else
            {
                EligibilityConfig.EligibilityField eligibilityLetterForNumberInFinalsEligibilityLetterField = null;
                // A letter that matches no field only adds an error. The field stays null, so
                // eligibility is then ignored when counting places.
                if (!string.IsNullOrEmpty(config.EligibilityLetterForNumberInFinals))
                {
                    foreach (EligibilityConfig.EligibilityField field in eventObj.CombinedEvent.Eligibility)
                    {
                        if (field.Letter == config.EligibilityLetterForNumberInFinals)
                        {
                            eligibilityLetterForNumberInFinalsEligibilityLetterField = field;
                            break;
                        }
                    }

                    if (eligibilityLetterForNumberInFinalsEligibilityLetterField == null)
                    {
                        result.AddError("Cannot find Eligibility Letter " + config.EligibilityLetterForNumberInFinals);
                    }
                }

                Dictionary<string, Queue<CombinedEventResult>> resultsPerHeat = new Dictionary<string, Queue<CombinedEventResult>>();

                // Heats are looked up among the combined-event classes of the previous event, in
                // the order QualifierCourseClass lists them; that order becomes the heat index.
                CombinedEventClass[] heatsToMerge = CombinedEventClass.GetCoursesClassesForResults(GetEventUpTo(eventObj), false).ReturnValue;
                foreach (string courseClassName in config.QualifierCourseClass)
                {
                    foreach (CombinedEventClass combinedEventClass in heatsToMerge)
                    {
                        if (combinedEventClass.Name == courseClassName)
                        {
                            ReturnValueWithErrors<CombinedEventResult> returnValue = CombinedEventResult.CalcResults(combinedEventClass, null, null, true, false, null, false, false, null, null, CompetitiveFlags.Results, null, true);

                            foreach (string error in returnValue.Errors)
                            {
                                result.AddError(error);
                            }

                            // Results are queued in the order CalcResults returns them, and places
                            // are consumed from the front across successive finals.
                            resultsPerHeat.Add(courseClassName, new Queue<CombinedEventResult>(returnValue.ReturnValue));
                            break;
                        }
                    }
                }

                // A qualifier name without a matching class leaves fewer queues than names, which
                // fails the item.
                if (resultsPerHeat.Count != config.QualifierCourseClass.Length)
                {
                    result.AddError("Couldn't find results for all the specified heats: " + string.Join(", ", config.QualifierCourseClass));
                    result.Failed = true;
                }
                else
                {
                    int maxHeatSize = 0;
                    foreach (string heat in resultsPerHeat.Keys)
                    {
                        maxHeatSize = Math.Max(maxHeatSize, resultsPerHeat[heat].Count);
                    }

                    // Upper bound on qualifiers to seat: for example, 3 heats with the largest
                    // holding 20 results gives 60.
                    int numberLeadingFromQualifierHeats = maxHeatSize * resultsPerHeat.Count;

                    int numberInFinals = 0;

                    // Example with 3 heats and 60 to seat: finals of 30 and 30 pass. A third final
                    // of 15 would only add a warning that it is unnecessary, while a final of 20
                    // fails because 20 is not a multiple of 3.
                    for (int finalCourseClassNo = 0; finalCourseClassNo < config.FinalCourseClass.Length; finalCourseClassNo++)
                    {
                        if (numberInFinals >= numberLeadingFromQualifierHeats)
                        {
                            // Only adds an error; the item does not fail and the final is still
                            // processed.
                            result.AddError("Final " + config.FinalCourseClass[finalCourseClassNo].Name + " is not necessary.");
                        }

                        if (config.FinalCourseClass[finalCourseClassNo].NumberInFinal % config.QualifierCourseClass.Length != 0)
                        {
                            result.AddError("Number in final " + config.FinalCourseClass[finalCourseClassNo].Name + " does not divide by the number of heats.");
                            result.Failed = true;
                        }

                        numberInFinals += config.FinalCourseClass[finalCourseClassNo].NumberInFinal;
                    }

                    // With 60 to seat, finals of 30 and 27 fail here.
                    if (numberLeadingFromQualifierHeats > numberInFinals)
                    {
                        result.AddError("There are fewer places in the finals than required.");
                        result.Failed = true;
                    }

                    if (!result.Failed)
                    {
                        for (int finalCourseClassNo = 0; finalCourseClassNo < config.FinalCourseClass.Length; finalCourseClassNo++)
                        {
                            CombinedEventStartCalculatorConfig.FinalCourseClass finalCourseClass = config.FinalCourseClass[finalCourseClassNo];

                            // The final must be a Class, not a Course. Once Failed is set, later
                            // finals still have their existing entries cleared but none are
                            // allocated.
                            Class finalClass = Class.GetByName(eventObj, finalCourseClass.Name);
                            if (finalClass == null)
                            {
                                result.AddError("Cannot find class " + finalCourseClass.Name + ".");
                                result.Failed = true;
                            }
                            else
                            {
                                // Entries already in the final have their class and start time
                                // cleared and are saved before qualifiers are added, so the final
                                // ends up holding only the qualifiers placed below. The number
                                // removed is reported through AddError.
                                EntryEvent[] existingEntries = EntryEvent.GetEntriesByClass(finalClass);

                                if (existingEntries.Length > 0)
                                {
                                    foreach (EntryEvent existingEntryEvent in existingEntries)
                                    {
                                        existingEntryEvent.AllocatedStartTime = null;
                                        existingEntryEvent.Class = null;
                                        existingEntryEvent.Save(transaction);
                                    }

                                    result.AddError("Final " + finalCourseClass.Name + " had " + existingEntries.Length + " existing entries which were removed and had their start times blanked.");
                                }
                            }

                            if (!result.Failed)
                            {
                                // do this for each final course class
                                List<StartCalculatorUnit> startCalculatorUnitsList = new List<StartCalculatorUnit>();

                                // Places per heat: NumberInFinal 30 over 3 heats gives 10.
                                int maxPerHeatInFinal = finalCourseClass.NumberInFinal / config.QualifierCourseClass.Length;

                                for (int heatCounter = 0; heatCounter < config.QualifierCourseClass.Length; heatCounter++)
                                {
                                    // Counts included qualifiers that are OK, competitive and,
                                    // when a letter is set, eligible. Others pass into the final
                                    // without using up a place.
                                    int positionForSort = 0;
                                    // Position ordinal of the last included result that had one,
                                    // used to let ties past the per-heat cap.
                                    int? lastPosition = null;

                                    bool continueHeat = true;

                                    while (continueHeat && (resultsPerHeat[config.QualifierCourseClass[heatCounter]].Count > 0))
                                    {
                                        CombinedEventResult nextResult = resultsPerHeat[config.QualifierCourseClass[heatCounter]].Peek();

                                        // The tests run in this order. First, the last final takes
                                        // every remaining result. Second, other finals stop a heat
                                        // at its first result not OK overall, leaving it and
                                        // everyone behind it for a later final, so such runners
                                        // end up in the last final. Third, below the cap the
                                        // result is taken. At the cap, a result is taken only when
                                        // its PositionOrdinal equals the last included one; for
                                        // example, with a cap of 10, a runner tied with tenth
                                        // place goes in as an eleventh.
                                        if (finalCourseClassNo == config.FinalCourseClass.Length - 1)
                                        {
                                            // last final
                                            continueHeat = true;
                                        }
                                        else if (!nextResult.OKOverallAllEvents)
                                        {
                                            continueHeat = false;
                                        }
                                        else if (positionForSort < maxPerHeatInFinal)
                                        {
                                            continueHeat = true;
                                        }
                                        else
                                        {
                                            continueHeat = lastPosition.HasValue && (nextResult.Position.GotResult && (lastPosition.Value == nextResult.Position.PositionOrdinal));
                                        }

                                        if (continueHeat)
                                        {
                                            // include it

                                            resultsPerHeat[config.QualifierCourseClass[heatCounter]].Dequeue();

                                            string entryName = string.Empty;

                                            string bibNumber = nextResult.Entry.BibNumberForDisplay(false).Number;

                                            if (!string.IsNullOrEmpty(bibNumber))
                                            {
                                                entryName += "No. " + bibNumber + " - ";
                                            }

                                            entryName += nextResult.Entry.NameForDisplay;

                                            // Only the first EntryEvent for the entry in this
                                            // event is used. With none, the result has already
                                            // been dequeued and is only reported, so it neither
                                            // takes a place nor sets lastPosition.
                                            EntryEvent[] entriesForEntryMaster = EntryEvent.GetForEntryMaster(nextResult.Entry, eventObj);

                                            if (entriesForEntryMaster.Length == 0)
                                            {
                                                result.AddError(entryName + " has no entry for the final.");
                                            }
                                            else
                                            {
                                                // Moving the entry into the final only sets its
                                                // class here; AllocateTimesAndBibs saves it later.
                                                EntryEvent entryEventForFinal = entriesForEntryMaster[0];

                                                entryEventForFinal.Class = finalClass;

                                                // set competitive flags appropriately
                                                if (nextResult.OKOverallAllEvents != entryEventForFinal.GetCompetitive(CompetitiveFlags.Results))
                                                {
                                                    CompetitiveFlags competitiveFlags = 0;
                                                    bool allCompetitiveFlagsOK = true;

                                                    CompetitiveFlags applicableFlags = CompetitiveHelper.ApplicableToEvent(eventObj);

                                                    foreach (CompetitiveFlags competitiveFlag in Enum.GetValues(typeof(CompetitiveFlags)))
                                                    {
                                                        if ((competitiveFlag & applicableFlags) > 0)
                                                        {
                                                            bool thisCompetitiveFlag = entryEventForFinal.GetCompetitive(competitiveFlag);

                                                            if (competitiveFlag == CompetitiveFlags.Results)
                                                            {
                                                                thisCompetitiveFlag = nextResult.OKOverallAllEvents;
                                                            }

                                                            if (thisCompetitiveFlag)
                                                            {
                                                                competitiveFlags |= competitiveFlag;
                                                            }
                                                            else
                                                            {
                                                                allCompetitiveFlagsOK = false;
                                                            }
                                                        }
                                                    }

                                                    // A non-OK qualifier gets the rebuilt flags with
                                                    // Results cleared. An OK one becomes fully
                                                    // competitive only when every other applicable flag
                                                    // is already set, and otherwise keeps its flags
                                                    // unchanged.
                                                    if (!nextResult.OKOverallAllEvents)
                                                    {
                                                        entryEventForFinal.Competitive = (ushort) competitiveFlags;
                                                    }
                                                    else if (allCompetitiveFlagsOK)
                                                    {
                                                        entryEventForFinal.Competitive = ushort.MaxValue;
                                                    }
                                                }

                                                // Non-competitive positions, and qualifiers failing
                                                // the eligibility letter, do not count toward the
                                                // final's places.
                                                bool forNumberInFinals = !nextResult.Position.NonCompetitive;

                                                if ((eligibilityLetterForNumberInFinalsEligibilityLetterField != null) && 
                                                    !nextResult.Entry.GetEligibility(eligibilityLetterForNumberInFinalsEligibilityLetterField))
                                                {
                                                    forNumberInFinals = false;
                                                }

                                                int? positionInHeatForNumberInFinals = null;

                                                if (forNumberInFinals)
                                                {
                                                    if (nextResult.OKOverallAllEvents)
                                                    {
                                                        // Pre-increment, so the first counted qualifier in a
                                                        // heat gets place 1.
                                                        positionInHeatForNumberInFinals = ++positionForSort;
                                                    }
                                                }

                                                // heatCounter is the index into
                                                // QualifierCourseClass, which Compare uses to
                                                // interleave heats.
                                                startCalculatorUnitsList.Add(new StartCalculatorUnit(entryEventForFinal, nextResult, positionInHeatForNumberInFinals, heatCounter));

                                                if (nextResult.Position.GotResult)
                                                {
                                                    lastPosition = nextResult.Position.PositionOrdinal;
                                                }
                                            }
                                        }
                                    }
                                }

                                StartCalculatorUnit[] startCalculatorUnits = startCalculatorUnitsList.ToArray();

                                // The ascending sort puts place 1 of every heat first, then place
                                // 2, with unplaced units last. Reversing makes unplaced units
                                // start first and heat 0's winner start last. With two heats, the
                                // final four starters are heat 1 place 2, heat 0 place 2, heat 1
                                // place 1, then heat 0 place 1.
                                Array.Sort(startCalculatorUnits, StartCalculatorUnit.Compare);
                                Array.Reverse(startCalculatorUnits);

                                // Passing null makes each final's bibs start afresh from its own
                                // BibAllocation; the returned bib number is not needed.
                                AllocateTimesAndBibs(transaction, result, config.FinalCourseClass[finalCourseClassNo].Name, startCalculatorUnits, finalCourseClass.IntervalTime, finalCourseClass.BibAllocation, null);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gives units consecutive start times Interval apart, from a start worked out from the
        /// config, skipping configured gap slots. It writes bibs when allowed, saves each entry and
        /// counts it. It records the course/class's first and last starts for later relative items.
        /// It returns bibNo as it stands after the last bib assigned, unchanged when none are
        /// assigned.
        /// </summary>
        private int AllocateTimesAndBibs(DataTransaction transaction, ProcessingResultWithCount result, string courseClassName, StartCalculatorUnit[] units, IntervalTime intervalTimeConfig, BibAllocation bibAllocationConfig, int? nextBibNoIfAlreadyUsedSome)
        {
            // Slot count, including gap slots that fall inside the run. With 5 units and gaps 3
            // and 6, gap 3 raises the count to 6, and then gap 6, now within range, raises it to
            // 7. Gaps are checked in ascending order so each one can extend the range for the
            // next.
            int numberIntervals = units.Length;

            if (intervalTimeConfig.Gaps != null)
            {
                List<int> gapsSoFar = new List<int>();

                foreach (IntervalTimeGapsGap gap in intervalTimeConfig.Gaps.Gap)
                {
                    // A duplicate gap number is reported and counted only once.
                    if (gapsSoFar.Contains(gap.OrderNumber))
                    {
                        result.AddError("Gap " + gap.OrderNumber.ToString() + " exists more than once.");
                    }
                    else
                    {
                        gapsSoFar.Add(gap.OrderNumber);
                    }
                }

                int[] allGaps = gapsSoFar.ToArray();
                Array.Sort(allGaps);

                foreach (int gap in allGaps)
                {
                    if (gap <= numberIntervals)
                    {
                        numberIntervals++;
                    }
                }
            }

            TimeSpan start;
            bool stop = false;

            if (intervalTimeConfig.Item is FirstOrLastStart)
            {
                start = ((FirstOrLastStart)intervalTimeConfig.Item).Time;
                // Last-start mode counts back from the configured time over all slots, gaps
                // included: last start 11:00, a 1 minute interval and 7 slots give a first start
                // of 10:54.
                if (((FirstOrLastStart)intervalTimeConfig.Item).IsLastStart)
                {
                    start -= TimeSpan.FromTicks(intervalTimeConfig.Interval.Ticks * (numberIntervals - 1));
                }
            }
            else if (intervalTimeConfig.Item is RelativeToCourseClass)
            {
                string firstOrLastStartCourseClassName = ((RelativeToCourseClass)intervalTimeConfig.Item).CourseClassName;
                TimeSpan firstOrLastStartCourseClassGap = ((RelativeToCourseClass)intervalTimeConfig.Item).Gap;

                // With no units the gap is dropped, so an empty group placed after another
                // course/class records that course/class's stored last start as its own first and
                // last start.
                if (units.Length == 0)
                {
                    firstOrLastStartCourseClassGap = TimeSpan.Zero;
                }

                if (((RelativeToCourseClass)intervalTimeConfig.Item).IsBefore)
                {
                    if (firstStartsCourseClass.ContainsKey(firstOrLastStartCourseClassName))
                    {
                        // Before mode sizes the block by units.Length, without gap slots. First
                        // start 10:00, gap 5 minutes, 1 minute interval and 4 units give 09:52, so
                        // the last of them starts at 09:55.
                        start = firstStartsCourseClass [firstOrLastStartCourseClassName] - firstOrLastStartCourseClassGap - TimeSpan.FromTicks(intervalTimeConfig.Interval.Ticks * (units.Length - 1));
                    }
                    else
                    {
                        start = TimeSpan.Zero;
                        result.AddError("Cannot find course/class " + firstOrLastStartCourseClassName + " for relative start time.");
                        result.Failed = true;
                        stop = true;
                    }
                }
                else
                {
                    if (lastStartsCourseClass.ContainsKey(firstOrLastStartCourseClassName))
                    {
                        // The stored value is already one interval past the referenced
                        // course/class's final slot. With its last runner at 10:02, a 1 minute
                        // interval and a 2 minute gap, this group starts at 10:05.
                        start = lastStartsCourseClass [firstOrLastStartCourseClassName] + firstOrLastStartCourseClassGap;
                    }
                    else
                    {
                        // An unresolved reference fails the item and skips all allocation, but the
                        // bib number below is still computed and returned.
                        start = TimeSpan.Zero;
                        result.AddError("Cannot find course/class " + firstOrLastStartCourseClassName + " for relative start time.");
                        result.Failed = true;
                        stop = true;
                    }
                }
            }
            else
            {
                throw new ApplicationException("Unknown start interval type: " + intervalTimeConfig.GetType().ToString());
            }

            int bibNo;

            // A supplied number continues earlier numbering; otherwise numbering is planned for
            // these units alone.
            if (nextBibNoIfAlreadyUsedSome == null)
            {
                bibNo = GetFirstBibNumber(bibAllocationConfig, units.Length);
            }
            else
            {
                bibNo = nextBibNoIfAlreadyUsedSome.Value;
            }

            if (!stop)
            {
                Predicate<IntervalTimeGapsGap> findGapPredicate = null;

                // Keeps the earliest first start if this name is allocated more than once, for
                // example by an IntervalTime after-allocation.
                if (!firstStartsCourseClass.ContainsKey(courseClassName))
                {
                    firstStartsCourseClass.Add(courseClassName, start);
                }
                else if (start < firstStartsCourseClass[courseClassName])
                {
                    firstStartsCourseClass[courseClassName] = start;
                }
                // intervalNo numbers the slot just used. The first unit takes slot 1 even if gap 1
                // is configured, because gaps are only tested after advancing.
                int intervalNo = 1;
                foreach (StartCalculatorUnit unit in units)
                {
                    unit.Entry.AllocatedStartTime = start;

                    // Advances to the next slot and keeps advancing while that slot's number is a
                    // gap. With no gaps, break leaves the loop before the while condition, so
                    // Gaps.Gap is never read.
                    do
                    {
                        start += intervalTimeConfig.Interval;

                        intervalNo++;

                        if (intervalTimeConfig.Gaps == null)
                        {
                            break;
                        }
                        else
                        {
                            if (findGapPredicate == null)
                            {
                                // Created once, but the anonymous method captures intervalNo
                                // itself, so each test sees its current value. With FromLastStart
                                // the slot number is counted from the end: with 7 slots, slot 2 is
                                // gap number 6.
                                findGapPredicate = delegate(IntervalTimeGapsGap findGap)
                                {
                                    return findGap.OrderNumber == ((intervalTimeConfig.Gaps.FromLastStart) ? (numberIntervals + 1) - intervalNo : intervalNo);
                                };
                            }
                        }
                    } while (Array.Exists(intervalTimeConfig.Gaps.Gap, findGapPredicate));

                    // Bibs are set for a fresh range, or for a continuing range only when
                    // ContinuesAfterAllocation is on, so after-allocation units get no bib unless
                    // numbering continues.
                    if ((bibAllocationConfig != null) && (bibAllocationConfig.ContinuesAfterAllocation || (nextBibNoIfAlreadyUsedSome == null)))
                    {
                        SetBibNumber(result, unit, bibAllocationConfig, bibNo);

                        if (bibAllocationConfig.LowestNumberLast)
                        {
                            bibNo--;
                        }
                        else
                        {
                            bibNo++;
                        }
                    }

                    unit.Entry.Save(transaction);

                    result.AddProcessed(ProcessingResultWithCount.CountType.Processed);
                }

                // start has already moved past the last unit and any trailing gap, so the recorded
                // last start is the next free slot: units at 10:00 to 10:02 with a 1 minute
                // interval record 10:03.
                if (!lastStartsCourseClass.ContainsKey(courseClassName))
                {
                    lastStartsCourseClass.Add(courseClassName, start);
                }
                else if (start > lastStartsCourseClass[courseClassName])
                {
                    lastStartsCourseClass[courseClassName] = start;
                }
            }

            return bibNo;
        }

        /// <summary>
        /// First number to hand out, or 0 without bib config. It counts down when LowestNumberLast
        /// is set, so LowestNumber 100 over 10 entries starts at 109 and ends at 100.
        /// </summary>
        private int GetFirstBibNumber(CombinedEventStartCalculatorConfig.BibAllocation bibAllocationConfig, int numEntries)
        {
            int firstBibNumber = 0;

            if (bibAllocationConfig != null)
            {
                firstBibNumber = bibAllocationConfig.LowestNumber;

                if (bibAllocationConfig.LowestNumberLast)
                {
                    firstBibNumber += (numEntries - 1);
                }
            }

            return firstBibNumber;
        }

        private void SetBibNumber(ProcessingResultWithCount result, StartCalculatorUnit unit, CombinedEventStartCalculatorConfig.BibAllocation bibAllocationConfig, int bibNumber)
        {
            // Without an event bib number type the bib is skipped with only an error, and
            // allocation of start times goes on.
            if (unit.Entry.Event.BibNumberTypeEntryEvent == null)
            {
                result.AddError("Bib Allocation config supplied but Event not set to use Event Bib Numbers.");
                return;
            }

            string number = bibNumber.ToString();
            // Pads with zeros and keeps the rightmost characters: 7 at length 3 gives 007, while
            // 1234 at length 3 gives 234.
            if (bibAllocationConfig.LeadingZerosToLength != null)
            {
                number = "00000000000000000000" + number;
                number = number.Substring(number.Length - bibAllocationConfig.LeadingZerosToLength.Value);
            }

            // The prefix goes in front after padding, so it doesn't count toward the length.
            if (bibAllocationConfig.Prefix != null)
            {
                number = bibAllocationConfig.Prefix + number;
            }

            Color? colour = null;

            // An unknown colour is reported, and the bib is still set, with no colour.
            if (!string.IsNullOrEmpty(bibAllocationConfig.Colour))
            {
                colour = BibNumberTable.GetBibNumberColourFromColourString(unit.Entry.Event.BibNumberTypeEntryEvent, bibAllocationConfig.Colour);

                if (!colour.HasValue)
                {
                    result.AddError("Unknown bib colour: " + bibAllocationConfig.Colour);
                }
            }

            unit.Entry.BibNumberAndColour = new BibNumberAndColour(number, colour);
        }

        /// <summary>
        /// Handles units left over by an ordered or chasing start. MassStart gives all of them the
        /// same time, and IntervalTime allocates them under the same course/class name with its own
        /// interval config. PunchStart sets their start time to null, and UseExistingAllocation
        /// leaves them untouched, unsaved and uncounted.
        /// </summary>
        private void AfterAllocation(DataTransaction transaction, ProcessingResultWithCount result, string courseClassName, StartCalculatorUnit[] unitsRemaining, AfterAllocation afterAllocationConfig, BibAllocation bibAllocationConfig, int nextBibNo)
        {
            switch (afterAllocationConfig.ItemElementName)
            {
                case ItemChoiceType.MassStart:
                    SetUniversalStartTime(transaction, result, unitsRemaining, ((AfterAllocationMassStart) afterAllocationConfig.Item).Time, bibAllocationConfig, nextBibNo);
                    break;
                case ItemChoiceType.IntervalTime:
                    // The returned bib number is dropped, since nothing numbers after this group.
                    AllocateTimesAndBibs(transaction, result, courseClassName, unitsRemaining, ((IntervalTime) afterAllocationConfig.Item), bibAllocationConfig, nextBibNo);
                    break;
                case ItemChoiceType.PunchStart:
                    SetUniversalStartTime(transaction, result, unitsRemaining, null, bibAllocationConfig, nextBibNo);
                    break;
                case ItemChoiceType.UseExistingAllocation:
                    // do nothing
                    break;
                default:
                    throw new ApplicationException("Unknown after allocation option: " + afterAllocationConfig.ItemElementName.ToString());
            }
        }

        /// <summary>
        /// Gives every unit the same start time, null for punch starts, with bibs following the
        /// same continue-or-fresh rule as AllocateTimesAndBibs. First and last starts are not
        /// recorded for these units.
        /// </summary>
        private void SetUniversalStartTime(DataTransaction transaction, ProcessingResultWithCount result, StartCalculatorUnit[] units, TimeSpan? startTime, BibAllocation bibAllocationConfig, int? nextBibNoIfAlreadyUsedSome)
        {
            int bibNo;

            if (nextBibNoIfAlreadyUsedSome == null)
            {
                bibNo = GetFirstBibNumber(bibAllocationConfig, units.Length);
            }
            else
            {
                bibNo = nextBibNoIfAlreadyUsedSome.Value;
            }

            foreach (StartCalculatorUnit unit in units)
            {
                unit.Entry.AllocatedStartTime = startTime;

                if ((bibAllocationConfig != null) && (bibAllocationConfig.ContinuesAfterAllocation || (nextBibNoIfAlreadyUsedSome == null)))
                {
                    SetBibNumber(result, unit, bibAllocationConfig, bibNo);

                    if (bibAllocationConfig.LowestNumberLast)
                    {
                        bibNo--;
                    }
                    else
                    {
                        bibNo++;
                    }

                }

                unit.Entry.Save(transaction);

                result.AddProcessed(ProcessingResultWithCount.CountType.Processed);
            }
        }
    }
}
