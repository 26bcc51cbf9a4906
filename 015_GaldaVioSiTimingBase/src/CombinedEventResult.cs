using GaldaVio.Base;
using GaldaVio.Constants;
using System;
using System.Collections.Generic;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Represents the overall result for an entry through a combined event.
    /// </summary>
    public class CombinedEventResult : IResultWithTimeBehind<CombinedEventResultOptions>, IGotEntry
    {
        /// <summary>
        /// The combined event class this result is for.
        /// </summary>
        private CombinedEventClass classObj;

        /// <summary>
        /// Coordinates calls that may effect the results, in particular regarding interim results settings or commentary.
        /// </summary>
        private CombinedEventResultCoordinator coordinator;

        /// <summary>
        /// The entry this result is about.
        /// </summary>
        private Entry entryMaster;

        /// <summary>
        /// The results of each event.
        /// </summary>
        private EntryEvent[] eventResults;

        /// <summary>
        /// The overall position for this entry.
        /// </summary>
        private Position position;

        /// <summary>
        /// The overall time behind for this entry.
        /// </summary>
        private TimeBehind timeBehind;

        /// <summary>
        /// The category position for this entry, if applicable.
        /// </summary>
        private Position categoryPosition;

        /// <summary>
        /// The handicap position for this entry, if applicable.
        /// </summary>
        private Position handicapPosition;

        /// <summary>
        /// The positions for this entry ignoring results after the event at the given index, if applicable.
        /// </summary>
        private Position[] eventPositions;

        /// <summary>
        /// The position in the position improvement calculation, if applicable.
        /// </summary>
        private Position positionImprovementPosition;

        private class CombinedEventResultNonCompSorter : IComparer<CombinedEventResult>
        {
            Entry.EntrySorter entrySorter;

            public CombinedEventResultNonCompSorter(CombinedEvent combinedEvent)
            {
                // Only name and bib sort orders assign a sorter. Any other value leaves
                // entrySorter null.
                switch ((NonCompetitiveEventSortOrder)combinedEvent.NonCompetitiveEventSortOrder)
                {
                    case NonCompetitiveEventSortOrder.Name:
                        entrySorter = new Entry.EntrySorter(combinedEvent, Entry.SortOrder.Name);
                        break;
                    case NonCompetitiveEventSortOrder.BibNumber:
                        entrySorter = new Entry.EntrySorter(combinedEvent, Entry.SortOrder.BibNumber);
                        break;
                }
            }

            public int Compare(CombinedEventResult x, CombinedEventResult y)
            {
                return entrySorter.Compare(x.Entry, y.Entry);
            }
        }

        private class CombinedEventEventResultSorter : IComparer<ResultForCombination>
        {
            private CombinedEventClass classObj;

            public CombinedEventEventResultSorter(CombinedEventClass classObj)
            {
                this.classObj = classObj;
            }

            public int Compare(ResultForCombination x, ResultForCombination y)
            {
                return CompareCombinedEventResultForCombination(x, y, classObj);
            }
        }

        private class CombinedEventResultCoordinator
        {
            private CombinedEventClass classObj;
            private InterimResultSettings interimResultSettings;
            private CommentaryData.TickingTime? commentaryTickingTime;
            private List<double>[] placedTimes;

            public CombinedEventResultCoordinator(CombinedEventClass classObj, InterimResultSettings interimResultSettings, CommentaryData.TickingTime? commentaryTickingTime)
            {
                this.classObj = classObj;
                this.interimResultSettings = interimResultSettings;
                this.commentaryTickingTime = commentaryTickingTime;
                placedTimes = new List<double>[classObj.EventDetails.Length];
                for (int eventPtr = 0; eventPtr < classObj.EventDetails.Length; eventPtr++)
                {
                    placedTimes[eventPtr] = new List<double>();
                }
            }

            /// <summary>
            /// Interim settings apply only to the final event, since earlier events are treated as
            /// complete. A non-null setting for any other event is a contract violation.
            /// </summary>
            public void UpdateInterimResultSettings(int eventPtr, InterimResultSettings interimResultSettings)
            {
                if (eventPtr == classObj.EventDetails.Length - 1)
                {
                    this.interimResultSettings = interimResultSettings;
                }
                else
                {
                    if (interimResultSettings != null)
                    {
                        throw new InvalidOperationException("Can only set interim results on the current event!");
                    }
                }
            }

            public InterimResultSettings GetInterimResultSettings(int eventPtr)
            {
                if (eventPtr == classObj.EventDetails.Length - 1)
                {
                    return interimResultSettings;
                }
                return null;
            }

            /// <summary>
            /// A commentary ticking time likewise applies only to the final event. Earlier events
            /// always read as having none.
            /// </summary>
            public CommentaryData.TickingTime? GetCommentaryTickingTime(int eventPtr)
            {
                if (eventPtr == classObj.EventDetails.Length - 1)
                {
                    return commentaryTickingTime;
                }
                return null;
            }

            public void ProcessResult(int eventPtr, EntryEvent result)
            {
                // Only results that carry a placed position add to the field's times, so that
                // unplaced or disqualified runs do not distort the mean and deviation.
                if (result.Position != null && result.Position.GotResult)
                {
                    StoredResultAt resultAt = result.GetResultAt(GetInterimResultSettings(eventPtr));
                    if (resultAt.TotalTime.HasValue)
                    {
                        placedTimes[eventPtr].Add(resultAt.TotalTime.Value.TotalSeconds);
                    }
                }
            }

            public StandardDeviation GetStandardDeviationSeconds(CombinedEventClassConfig.OverallClassStandardDeviation stdDev, int eventPtr)
            {
                // Only the fastest share of placed finishers feeds the mean and deviation. For
                // example, 7 finishers at 50% gives ceiling(3.5) = 4 of the sorted times. A
                // percentage of 0 includes nobody, and the Ceiling means any positive percentage
                // includes at least one finisher when there are any.
                int numIncluded = (int)Math.Ceiling(placedTimes[eventPtr].Count * stdDev.PercentageFinishersIncludedInMean / (double)100);
                StandardDeviationCalculator calc = new StandardDeviationCalculator(false);
                var arr = placedTimes[eventPtr].ToArray();
                // The times are sorted ascending so that the first numIncluded values are the
                // fastest.
                Array.Sort(arr);
                for (int pos = 0; pos < numIncluded; pos++)
                {
                    calc.AddValue(arr[pos]);
                }
                return calc.ToStdDev();
            }
        }

        /// <summary>
        /// Produces the combined event's results for the given class.
        /// </summary>
        /// <param name="classObj">The combined event class to produce the results for.</param>
        /// <param name="categories">The categories to apply to the results of each event (e.g. SubJuniorFemale).</param>
        /// <param name="competitiveFlags">Whether to include non-competitive results.</param>
        /// <param name="eligibility">Any eligibility to apply to the results of each event.</param>
        /// <param name="onlyCompetedAllEvents">Whether we should return no result if the competitor did not compete for every event in the class.</param>
        /// <param name="handicapResults">Whether we should only include entries who would receive a handicap in any event.</param>
        /// <param name="topN">The number of results to return, or null if all.</param>
        /// <param name="interimResultSettings">If we are taking interim results, then the settings that apply for the final event on the class.</param>
        /// <param name="commentaryTickingTime">If producing interim results, then the commentary time for the competitors if no update from control yet.</param>
        /// <param name="entriesWholeCourseClassPerEvent">If provided, the entries for each Class for each event to use.  If not provided, we take the entries for those Classes.</param>
        /// <param name="sortEqualByStartTime">If provided, then equal competitors will then be compared by their start times in the last event.</param>
        public static ReturnValueWithErrors<CombinedEventResult> CalcResults(CombinedEventClass classObj, CategoryResultsCategories categories, EligibilityFieldResult eligibility, bool onlyCompetedAllEvents, bool handicapResults, int? topN, bool includeCategoryResults = false, bool includeHandicapResults = false, InterimResultSettings interimResultSettings = null, CommentaryData.TickingTime? commentaryTickingTime = null, CompetitiveFlags competitiveFlags = CompetitiveFlags.Results, EntryEvent[][] entriesWholeCourseClassPerEvent = null, bool sortEqualByStartTime = false)
        {
            if (!classObj.ForResults)
            {
                throw new ApplicationException("Cannot produce results for a Combined Event class which is not \"ForResults\" - contact support.");
            }
            if (categories != null)
            {
                if (includeCategoryResults)
                {
                    throw new ArgumentException("You cannot include category results when producing category results!");
                }
            }
            else
            {
                if (handicapResults)
                {
                    if (includeHandicapResults)
                    {
                        throw new ArgumentException("You cannot include handicap results when producing handicap results!");
                    }
                }
            }
            if (entriesWholeCourseClassPerEvent != null && entriesWholeCourseClassPerEvent.Length != classObj.EventDetails.Length)
            {
                throw new ArgumentException("Incorrect number of set of entries passed in!");
            }

            List<string> errors = new List<string>();
            bool useOnlyHandicap = handicapResults;
            // Classes whose handicap results are handicap-only always drop entries without a
            // handicap, whatever the caller asked for.
            if (HandicapTypeHelper.HandicapResultsApply(classObj) == HandicapTypeHelper.HandicapResultType.HandicapOnly)
            {
                useOnlyHandicap = true;
            }
            CombinedEventResultCoordinator coordinator = new CombinedEventResultCoordinator(classObj, interimResultSettings, commentaryTickingTime);
            Dictionary<Entry, CombinedEventResult> entryToResult = new Dictionary<Entry, CombinedEventResult>();
            for (int eventPtr = 0; eventPtr < classObj.EventDetails.Length; eventPtr++)
            {
                if (classObj.EventDetails[eventPtr].CourseClass != null)
                {
                    EntryEvent[] entriesForClass = null;
                    if (entriesWholeCourseClassPerEvent != null)
                    {
                        entriesForClass = entriesWholeCourseClassPerEvent[eventPtr];
                    }
                    EntryEventResults results = EntryEvent.GetResults(classObj.EventDetails[eventPtr].CourseClass, categories, eligibility, null, false, false, false, coordinator.GetInterimResultSettings(eventPtr), CalcLegPositions.No, false, false, null, false, false, null, (classObj.SpecialScoringMethod as CombinedEventClassConfig.OverallClassComplexScoringTotal) != null, null, coordinator.GetCommentaryTickingTime(eventPtr), competitiveFlags, entriesForClass);
                    errors.AddRange(results.Errors);
                    // Interim settings returned by the event results replace the coordinator's.
                    // Only the last event may carry them, and any other event throws if it returns
                    // settings.
                    coordinator.UpdateInterimResultSettings(eventPtr, results.InterimResultSettings);
                    foreach (EntryEvent result in results.ReturnValue)
                    {
                        coordinator.ProcessResult(eventPtr, result);
                        // The coordinator still sees results without a handicap, so the field
                        // statistics cover everyone, even when only handicapped entries go into
                        // the standings.
                        if (useOnlyHandicap && result.Entry.Handicap == null)
                        {
                            continue;
                        }

                        CombinedEventResult combResult;
                        if (entryToResult.ContainsKey(result.Entry))
                        {
                            combResult = entryToResult[result.Entry];
                        }
                        else
                        {
                            combResult = new CombinedEventResult(classObj, coordinator, result.Entry);
                            entryToResult.Add(result.Entry, combResult);
                        }
                        // An entry can appear more than once in one event's results. The lowest
                        // EntryOrder is kept, so the choice does not depend on the order the
                        // results arrive in.
                        if (combResult.eventResults[eventPtr] == null || result.EntryOrder < combResult.eventResults[eventPtr].EntryOrder)
                        {
                            combResult.eventResults[eventPtr] = result;
                        }
                    }
                    // When every result on the course is processed, runners in other classes on
                    // the same course also feed the field statistics. This widens the field used
                    // by the deviation scoring without adding those runners to the combined
                    // standings.
                    if (classObj.ProcessAllResultsOnCourse && classObj.EventDetails[eventPtr].CourseClass as Class != null)
                    {
                        // want to include everyone who might have run the event (not just the entires for the class)
                        foreach (Class otherClass in Class.GetClassesForCourse((classObj.EventDetails[eventPtr].CourseClass as Class).CourseDetails))
                        {
                            if (otherClass.ID != classObj.EventDetails[eventPtr].CourseClass.ID)
                            {
                                // do it again for other classes on the same course
                                ReturnValueWithErrors<EntryEvent> resultsOtherClass = EntryEvent.GetResults(otherClass, null, null, null, false, false, false, coordinator.GetInterimResultSettings(eventPtr), CalcLegPositions.No, false, false, null, false, false, null, false, null, coordinator.GetCommentaryTickingTime(eventPtr), CompetitiveFlags.Results);
                                errors.AddRange(resultsOtherClass.Errors);
                                foreach (EntryEvent result in resultsOtherClass.ReturnValue)
                                {
                                    coordinator.ProcessResult(eventPtr, result);
                                    // do not add to entryToResult (we only want results for the combined event)
                                }
                            }
                        }
                    }
                }
            }

            // Remove those who didn't compete in all events, if necessary
            List<CombinedEventResult> tempResults = new List<CombinedEventResult>();
            foreach (var result in entryToResult.Values)
            {
                bool remove = false;
                for (int eventPtr = 0; eventPtr < classObj.EventDetails.Length; eventPtr++)
                {
                    if (result.eventResults[eventPtr] == null)
                    {
                        if (classObj.EventDetails[eventPtr].ExcludeIfNotCompeted)
                        {
                            remove = true;
                        }
                        // An entry missing any event is removed only if the caller asked for
                        // all-events-competed results and the class also requires them.
                        if (onlyCompetedAllEvents && classObj.NoOverallResultIfNotCompetedAnyEvent)
                        {
                            remove = true;
                        }
                    }
                    // When commentary ticking is requested but the class cannot tick, an entry is
                    // kept only if it has a valid split at the interim control in the last event.
                    // This assumes the interim settings for the last event are not null here.
                    if (commentaryTickingTime != null && !classObj.CanDoCommentaryTicking)
                    {
                        if (eventPtr == classObj.EventDetails.Length - 1)
                        {
                            if (result.eventResults[eventPtr] == null || CommentaryData.GetValidSplitAt(result.eventResults[eventPtr], coordinator.GetInterimResultSettings(eventPtr).ControlMasterInterimResultVisit) == null)
                            {
                                remove = true;
                            }
                        }
                    }
                    if (remove)
                    {
                        break;
                    }
                }
                if (!remove)
                {
                    tempResults.Add(result);
                }
            }

            CombinedEventResult[] sortableResults = tempResults.ToArray();

            // Now sort them & work out the positions
            if (classObj.CombinedEvent.NonCompetitiveEventSortOrder != null)
            {
                Array.Sort(sortableResults, new CombinedEventResultNonCompSorter(classObj.CombinedEvent));

                return new ReturnValueWithErrors<CombinedEventResult>(sortableResults, errors.ToArray());
            }
            else
            {
                if (includeCategoryResults)
                {
                    if (classObj.CombinedEvent.CategoryResultsType != null)
                    {
                        foreach (CategoryResultsCategories category in CategoryResultsCategories.GetCategories(classObj))
                        {
                            CombinedEventResult[] sortableResultsCategory = Entry.FilterCategories(sortableResults, category);
                            ResultHelper<CombinedEventResult, CombinedEventResultOptions> combinedResultHelper = new ResultHelper<CombinedEventResult, CombinedEventResultOptions>(CompareResults, new CombinedEventResultOptions(classObj, useOnlyHandicap, competitiveFlags, eligibility, sortEqualByStartTime, true, false, null, false));
                            combinedResultHelper.SortAndSetPositions(sortableResultsCategory);
                        }
                    }
                }
                if (includeHandicapResults)
                {
                    CombinedEventResult[] sortableResultsHandicapOnly = Entry.FilterHandicapOnly(sortableResults);
                    ResultHelper<CombinedEventResult, CombinedEventResultOptions> combinedResultHelper = new ResultHelper<CombinedEventResult, CombinedEventResultOptions>(CompareResults, new CombinedEventResultOptions(classObj, true, competitiveFlags, eligibility, sortEqualByStartTime, false, true, null, false));
                    combinedResultHelper.SortAndSetPositions(sortableResultsHandicapOnly);
                }
                // Per-stage positions must be set before position improvement is sorted, because
                // improvement reads them. Stage ptr stores its position at index ptr-1.
                if (classObj.IncludeCombinedAfterEveryEvent || classObj.ShowPositionImprovementFromEventPtr != null)
                {
                    for (int ptr = 1; ptr <= classObj.EventDetails.Length; ptr++)
                    {
                        ResultHelper<CombinedEventResult, CombinedEventResultOptions> resultForStages = new ResultHelper<CombinedEventResult, CombinedEventResultOptions>(CompareResults, new CombinedEventResultOptions(classObj, useOnlyHandicap, competitiveFlags, eligibility, sortEqualByStartTime, false, false, ptr, false));
                        resultForStages.SortAndSetPositions(sortableResults);
                    }
                }
                if (classObj.ShowPositionImprovementFromEventPtr != null)
                {
                    ResultHelper<CombinedEventResult, CombinedEventResultOptions> positionImprovementHelper = new ResultHelper<CombinedEventResult, CombinedEventResultOptions>(CompareForPositionImprovement, new CombinedEventResultOptions(classObj, useOnlyHandicap, competitiveFlags, eligibility, sortEqualByStartTime, false, false, null, true));
                    positionImprovementHelper.SortAndSetPositions(sortableResults);
                }

                // The overall sort runs last, so that the final array order is the overall ranking
                // that ReturnTopN works from.
                ResultHelperWithTimeBehind<CombinedEventResult, CombinedEventResultOptions> overallResultHelper = new ResultHelperWithTimeBehind<CombinedEventResult, CombinedEventResultOptions>(CompareResults, new CombinedEventResultOptions(classObj, useOnlyHandicap, competitiveFlags, eligibility, sortEqualByStartTime, false, false, null, false));
                if (classObj.CanDoTimeBehind)
                {
                    overallResultHelper.SortAndSetPositionsAndTimeBehind(sortableResults);
                }
                else
                {
                    overallResultHelper.SortAndSetPositions(sortableResults);
                }

                return new ReturnValueWithErrors<CombinedEventResult>(overallResultHelper.ReturnTopN(sortableResults, topN), errors.ToArray());
            }
        }

        /// <summary>
        /// When the class gives no overall result for entries who competed in no event, the
        /// comparison only looks as far as the latest event where either entry has a result. An
        /// entry with a result at that event ranks ahead of one without.
        /// </summary>
        private static int CompareResults(CombinedEventResult x, CombinedEventResult y, CombinedEventResultOptions resultsOptions, bool compareForEquals)
        {
            if (!resultsOptions.Class.NoOverallResultIfNotCompetedAnyEvent)
            {
                return CompareResults(x, y, resultsOptions, compareForEquals, resultsOptions.NumberEventsToUse);
            }
            else
            {
                // decrement how many events we use until had at least one result
                for (int eventPtr = resultsOptions.NumberEventsToUse; eventPtr > 0; eventPtr--)
                {
                    if (x.eventResults[eventPtr - 1] != null || y.eventResults[eventPtr - 1] != null)
                    {
                        if (x.eventResults[eventPtr - 1] != null && y.eventResults[eventPtr - 1] == null)
                        {
                            return -1;
                        }
                        if (x.eventResults[eventPtr - 1] == null && y.eventResults[eventPtr - 1] != null)
                        {
                            return 1;
                        }
                        return CompareResults(x, y, resultsOptions, compareForEquals, eventPtr);
                    }
                }
                return 0;
            }
        }

        private static int CompareResults(CombinedEventResult x, CombinedEventResult y, CombinedEventResultOptions resultsOptions, bool compareForEquals, int numEvents)
        {
            int comp = 0;
            // Entries that have missed more events than may be dropped always sort after valid
            // ones, and two invalid entries compare equal.
            if (!x.OKOverall(numEvents) && !y.OKOverall(numEvents))
            {
                comp = 0;
            }
            else if (x.OKOverall(numEvents) && !y.OKOverall(numEvents))
            {
                comp = -1;
            }
            else if (!x.OKOverall(numEvents) && y.OKOverall(numEvents))
            {
                comp = 1;
            }
            else
            {
                ResultForCombination xRes = x.OverallResultInternal(resultsOptions.Handicap, numEvents);
                ResultForCombination yRes = y.OverallResultInternal(resultsOptions.Handicap, numEvents);
                comp = CompareCombinedEventResultForCombination(xRes, yRes, resultsOptions.Class);
                // Ties on summed placings are broken by comparing each entry's counting placings
                // from best upward. For example, counting placings 1 and 5 beat 2 and 4. If the
                // lengths differ, only the shorter length is compared.
                if (comp == 0 && resultsOptions.Class.SpecialScoringMethod is CombinedEventClassConfig.OverallClassTotalPosition)
                {
                    int[] xPtrs = x.CountingEventPointers(resultsOptions.Handicap, numEvents);
                    int[] yPtrs = y.CountingEventPointers(resultsOptions.Handicap, numEvents);
                    decimal[] xRankingScores = new decimal[xPtrs.Length];
                    decimal[] yRankingScores = new decimal[yPtrs.Length];
                    for (int pos = 0; pos < xRankingScores.Length; pos++)
                    {
                        xRankingScores[pos] = x.EventResultInternal(resultsOptions.Handicap, xPtrs[pos]).RankingScore.Value;
                    }
                    for (int pos = 0; pos < yRankingScores.Length; pos++)
                    {
                        yRankingScores[pos] = y.EventResultInternal(resultsOptions.Handicap, yPtrs[pos]).RankingScore.Value;
                    }
                    Array.Sort(xRankingScores);
                    Array.Sort(yRankingScores);
                    for (int pos = 0; pos < Math.Min(xRankingScores.Length, yRankingScores.Length); pos++)
                    {
                        comp = xRankingScores[pos].CompareTo(yRankingScores[pos]);
                        if (comp != 0)
                        {
                            break;
                        }
                    }
                }
                // If still equal, finally sort by the start times in the last event
                if (comp == 0 && !compareForEquals && resultsOptions.SortEqualByStartTime && x.eventResults[numEvents - 1] != null && y.eventResults[numEvents - 1] != null)
                {
                    comp = CommonFunctions.CompareTimes(x.eventResults[numEvents - 1].AllocatedStartTime, y.eventResults[numEvents - 1].AllocatedStartTime,false);
                }
            }
            return comp;
        }

        /// <summary>
        /// Summed placings rank lowest first, deviation scores rank highest first, and the points
        /// method follows its LowestWins flag. Any other scoring type throws.
        /// </summary>
        private static int CompareCombinedEventResultForCombination(ResultForCombination x, ResultForCombination y, CombinedEventClass classObj)
        {
            if (classObj.SpecialScoringMethod == null)
            {
                return ResultForCombination.CompareByStandardResult(x, y, classObj.CourseForRepresentation);
            }
            else if (classObj.SpecialScoringMethod is CombinedEventClassConfig.OverallClassTotalPosition)
            {
                return ResultForCombination.CompareByRankingScore(x, y, true);
            }
            else if (classObj.SpecialScoringMethod is CombinedEventClassConfig.OverallClassStandardDeviation)
            {
                return ResultForCombination.CompareByRankingScore(x, y, false);
            }
            else if (classObj.SpecialScoringMethod is CombinedEventClassConfig.OverallClassComplexScoringTotal)
            {
                return ResultForCombination.CompareByRankingScore(x, y, (classObj.SpecialScoringMethod as CombinedEventClassConfig.OverallClassComplexScoringTotal).LowestWins);
            }
            else
            {
                throw new InvalidOperationException("Unknown scoring method.");
            }
        }

        /// <summary>
        /// This comparer is only valid with options built for position improvement. Entries without
        /// an improvement sort last.
        /// </summary>
        private static int CompareForPositionImprovement(CombinedEventResult x, CombinedEventResult y, CombinedEventResultOptions resultsOptions, bool compareForEquals)
        {
            if (!resultsOptions.ForPositionImprovement)
            {
                throw new ArgumentException();
            }

            if (x.PositionImprovement == null && y.PositionImprovement == null)
            {
                return 0;
            }
            else if (x.PositionImprovement != null && y.PositionImprovement == null)
            {
                return -1;
            }
            else if (x.PositionImprovement == null && y.PositionImprovement != null)
            {
                return 1;
            }
            else
            {
                return x.PositionImprovement.Value.CompareTo(y.PositionImprovement.Value);
            }
        }

        /// <summary>
        /// Instantiates the object to hold a combined event's overall result for an entry.
        /// </summary>
        /// <param name="classObj">The combined event class passed in.</param>
        /// <param name="coordinator">The coordinator for all combined event results passed in.</param>
        /// <param name="entryMaster">The entry being considered.</param>
        private CombinedEventResult(CombinedEventClass classObj, CombinedEventResultCoordinator coordinator, Entry entryMaster)
        {
            this.classObj = classObj;
            this.coordinator = coordinator;
            this.entryMaster = entryMaster;
            this.eventResults = new EntryEvent[classObj.EventDetails.Length];
            this.eventPositions = new Position[classObj.EventDetails.Length];
        }

        /// <summary>
        /// Sets the overall position for this entry.
        /// </summary>
        /// <param name="position">The position to set.</param>
        public void SetPosition(Position position, CombinedEventResultOptions resultsOptions)
        {
            if (resultsOptions.CategoryIncluded)
            {
                this.categoryPosition = position;
            }
            else if (resultsOptions.HandicapIncluded)
            {
                this.handicapPosition = position;
            }
            else if (resultsOptions.AfterNumberEvents != null)
            {
                // Per-stage positions are stored at AfterNumberEvents - 1, so a value of 1 means
                // after the first event.
                this.eventPositions[resultsOptions.AfterNumberEvents.Value - 1] = position;
            }
            else if (resultsOptions.ForPositionImprovement)
            {
                this.positionImprovementPosition = position;
            }
            else
            {
                this.position = position;
            }
        }

        /// <summary>
        /// Gets the overall position for this entry.
        /// </summary>
        /// <returns>The overall position for this entry.</returns>
        public Position GetPosition(CombinedEventResultOptions resultsOptions)
        {
            if (resultsOptions.CategoryIncluded)
            {
                return this.categoryPosition;
            }
            else if (resultsOptions.HandicapIncluded)
            {
                return this.handicapPosition;
            }
            else if (resultsOptions.AfterNumberEvents != null)
            {
                return this.eventPositions[resultsOptions.AfterNumberEvents.Value - 1];
            }
            else if (resultsOptions.ForPositionImprovement)
            {
                return this.positionImprovementPosition;
            }
            else
            {
                return this.position;
            }
        }

        /// <summary>
        /// Gets the result time for this entry.
        /// </summary>
        public TimeSpan? GetResultTime(CombinedEventResultOptions resultsOptions)
        {
            var overallEventResult = this.OverallResultInternal(resultsOptions.Handicap, resultsOptions.NumberEventsToUse);
            if (overallEventResult != null)
            {
                return overallEventResult.TotalTime;
            }
            return null;
        }

        /// <summary>
        /// Sets the time behind for this entry vs the winner.
        /// </summary>
        /// <param name="timeBehind">The time behind to set for this entry.</param>
        public void SetTimeBehind(TimeBehind timeBehind, CombinedEventResultOptions resultsOptions)
        {
            this.timeBehind = timeBehind;
        }

        /// <summary>
        /// The overall position for this entry.
        /// </summary>
        public Position Position
        {
            get
            {
                return this.position;
            }
        }

        /// <summary>
        /// The overall time behind for this entry vs the winner.
        /// </summary>
        public TimeBehind TimeBehind
        {
            get
            {
                return timeBehind;
            }
        }

        /// <summary>
        /// The category position for this entry, if applicable.
        /// </summary>
        public Position CategoryPosition
        {
            get
            {
                return categoryPosition;
            }
        }

        /// <summary>
        /// The handicap position for this entry, if applicable.
        /// </summary>
        public Position HandicapPosition
        {
            get
            {
                return handicapPosition;
            }
        }

        /// <summary>
        /// The combined event class this result is for.
        /// </summary>
        public CombinedEventClass CombinedEventClass
        {
            get
            {
                return classObj;
            }
        }

        /// <summary>
        /// The entry this result is about.
        /// </summary>
        public Entry Entry
        {
            get
            {
                return entryMaster;
            }
        }

        /// <summary>
        /// Gets the entry event at the specified index.
        /// </summary>
        /// <param name="eventPtr">The event index.</param>
        public EntryEvent EventResult(int eventPtr)
        {
            return eventResults[eventPtr];
        }

        /// <summary>
        /// Whether the result for the given event was discarded.
        /// </summary>
        /// <param name="eventPtr">The event index.</param>
        /// <returns>True if discarded, otherwise false.</returns>
        public bool Discarded(int eventPtr)
        {
            // Results can only be discarded when the class allows drops. Counting is judged over
            // all events without handicap, so the handicap standings could count differently.
            if (classObj.EventsCanDrop > 0)
            {
                List<int> countingPtrs = new List<int>(this.CountingEventPointers(false, classObj.EventDetails.Length));
                return !countingPtrs.Contains(eventPtr);
            }
            return false;
        }

        /// <summary>
        /// Whether the entry has a valid result for the given event - i.e. a time and not disqualified.
        /// </summary>
        /// <param name="eventPtr">The event index.</param>
        public bool GotResultAndNotDisq(int eventPtr)
        {
            if (eventResults[eventPtr] == null)
            {
                return false;
            }
            else if (coordinator.GetCommentaryTickingTime(eventPtr) != null)
            {
                return true;
            }
            else if (!eventResults[eventPtr].GotResultData || eventResults[eventPtr].GetResultAt(coordinator.GetInterimResultSettings(eventPtr)).Disq)
            {
                return false;
            }
            else
            {
                bool result = true;
                CombinedEventClassConfig.OverallClassComplexScoringTotal complexScoringConfig = classObj.SpecialScoringMethod as CombinedEventClassConfig.OverallClassComplexScoringTotal;
                if (complexScoringConfig != null)
                {
                    // For the points method, an optional boolean column can mark an event as
                    // having no result even when timing data exists.
                    if (!string.IsNullOrEmpty(complexScoringConfig.ColumnTitleNoResult))
                    {
                        result = !GetComplexScoringColumn<ExportColumnBoolean>(eventPtr, complexScoringConfig.ColumnTitleNoResult).ValueBool;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Whether the entry is "OK" for the overall due to attending appropriate number of events.
        /// </summary>
        /// <param name="numEventsToInc">The number of events to include, discarding any from the bottom.</param>
        /// <returns>True if OK for the events included.</returns>
        private bool OKOverall(int numEventsToInc)
        {
            if (classObj.OKOverallAlways)
            {
                return true;
            }
            else
            {
                int missed = 0;
                for (int eventPtr = 0; eventPtr < numEventsToInc; eventPtr++)
                {
                    if (!this.GotResultAndNotDisq(eventPtr))
                    {
                        missed++;
                    }
                }
                // Missed or disqualified events are allowed up to EventsCanDrop. For example, with
                // 2 drops allowed, an entry missing 2 of 5 events is still OK.
                return missed <= classObj.EventsCanDrop;
            }
        }

        /// <summary>
        /// Whether this entry attended any of the events.
        /// </summary>
        public bool AttendedAnyEvent
        {
            get
            {
                foreach (EntryEvent eventRes in eventResults)
                {
                    if (eventRes != null && eventRes.AnyData)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Whether were "OK" to compete in the overall.
        /// </summary>
        public bool OKOverallAllEvents
        {
            get
            {
                return this.OKOverall(classObj.EventDetails.Length);
            }
        }

        /// <summary>
        /// Gets whether this entry has no result for the combined event.
        /// </summary>
        public bool NoResult(CombinedEventResultOptions resultsOptions)
        {
            if (resultsOptions.ForPositionImprovement)
            {
                return this.PositionImprovement == null;
            }

            // return false if they don't need to attend any events
            if (classObj.OKOverallAlways)
            {
                return false;
            }
            else if (resultsOptions.AfterNumberEvents == null && coordinator.GetCommentaryTickingTime(classObj.EventDetails.Length - 1) != null)
            {
                if (!this.OKOverall(classObj.EventDetails.Length - 1))
                {
                    return true;
                }
                else if (this.eventResults[classObj.EventDetails.Length - 1] == null)
                {
                    return true;
                }
                else
                {
                    return (!this.eventResults[classObj.EventDetails.Length - 1].GotResultData || this.eventResults[classObj.EventDetails.Length - 1].GetResultAt(coordinator.GetInterimResultSettings(classObj.EventDetails.Length - 1)).Disq);
                }
            }
            else
            {
                // return true if OK for the events
                return !this.OKOverall(resultsOptions.NumberEventsToUse);
            }
        }

        /// <summary>
        /// Gets whether this entry is considered "competitive" for the purposes of results.
        /// </summary>
        /// <param name="flag">The flags captured, when considering the results.</param>
        public bool GetCompetitive(CompetitiveFlags flag)
        {
            int notCompetitive = 0;
            for (int eventPtr = 0; eventPtr < classObj.EventDetails.Length; eventPtr++)
            {
                if (this.eventResults[eventPtr] != null && !this.eventResults[eventPtr].GetCompetitive(flag))
                {
                    notCompetitive++;
                }
            }
            // An entry stays competitive if the events where it is non-competitive number no more
            // than EventsCanDrop. Events without a result are not counted here.
            return notCompetitive <= classObj.EventsCanDrop;
        }

        /// <summary>
        /// Whether this entry is non-competitive, for the purposes of results.
        /// </summary>
        public bool AreNonCompetitive(CombinedEventResultOptions resultsOptions)
        {
            // Check we are eligible
            if (resultsOptions.Eligibility != null)
            {
                if (!entryMaster.GetEligibility(resultsOptions.Eligibility.Field))
                {
                    return true;
                }
            }

            // Check we are competitive
            if (!this.GetCompetitive(resultsOptions.CompetitiveFlags))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calculates the total time of the combined event result for this entry.
        /// </summary>
        /// <returns>The total time, or null if there is no total time.</returns>
        public TimeSpan? TotalTime()
        {
            ResultForCombination combResult = this.OverallResultInternal(false, classObj.EventDetails.Length);
            return combResult != null ? combResult.TotalTime : null;
        }

        /// <summary>
        /// Given the configuration and a number of events to consider, returns the indexes of the individual results that count toward this entry's overall result.
        /// </summary>
        /// <param name="handicap">Whether to use only handicap to determine the overall.</param>
        /// <param name="numEventsToInc">The num events to include, discarding any from the bottom.</param>
        /// <returns>The indexes of the results being counted, or an empty array if no results are considered.</returns>
        private int[] CountingEventPointers(bool handicap, int numEventsToInc)
        {
            // One slot is kept per event up to numEventsToInc, and null marks an event that has no
            // usable result.
            ResultForCombination[] allResults = new ResultForCombination[numEventsToInc];
            for (int event_pos = 0; event_pos < numEventsToInc; event_pos++)
            {
                allResults[event_pos] = this.EventResultInternal(handicap, event_pos);
            }

            ResultForCombination[] countingResults = new ResultForCombination[numEventsToInc];
            Array.Copy(allResults, countingResults, numEventsToInc);

            // The sort puts the best results first, so that resizing to EventsToCount drops the
            // worst ones. How null results order is left to the comparer.
            Array.Sort(countingResults, new CombinedEventEventResultSorter(classObj));

            // When EventsToCount is not below the number of events included, every event is kept
            // and nothing is dropped.
            if (classObj.EventsToCount < numEventsToInc)
            {
                // we discard the worst result (the array will be sorted)
                Array.Resize(ref countingResults, classObj.EventsToCount);
            }

            List<int> countingPtrs = new List<int>();
            foreach (var result in countingResults)
            {
                if (result != null)
                {
                    // Results are mapped back to event indexes by reference. When two events share
                    // the same result object the earliest index wins, and each counting result
                    // adds at most one index.
                    for (int eventPos = 0; eventPos < classObj.EventDetails.Length; eventPos++)
                    {
                        // if there is a tie, it will add from the earliest events preferentially
                        if (allResults[eventPos] == result)
                        {
                            countingPtrs.Add(eventPos);
                            break;
                        }
                    }
                }
            }

            return countingPtrs.ToArray();
        }

        /// <summary>
        /// Calculates the overall result for this entry.
        /// </summary>
        /// <param name="handicap">Whether to use only handicap to determine the overall.</param>
        /// <param name="numEventsToInc">The num events to include, discarding any from the bottom.</param>
        internal ResultForCombination OverallResultInternal(bool handicap, int numEventsToInc)
        {
            if (!this.OKOverall(numEventsToInc))
            {
                return null;
            }

            int[] countingPtrs = this.CountingEventPointers(handicap, numEventsToInc);

            // No counting results means no overall result, rather than a zero total.
            if (countingPtrs.Length == 0)
            {            
                return null;
            }

            List<ResultForCombination> countingResults = new List<ResultForCombination>();
            foreach (int countingEventPointer in countingPtrs)
            {
                countingResults.Add(this.EventResultInternal(handicap, countingEventPointer));
            }

            ResultForCombination total = ResultForCombination.Total(countingResults.ToArray(), classObj.CourseForRepresentation);
            // Total is only re-expressed through the format when it carries a ranking score. Time
            // totals keep their own representation.
            if (total.RankingScore == null || string.IsNullOrEmpty(classObj.ComplexScoringTotalFormat))
            {
                return total;
            }
            else
            {
                return new ResultForCombination(total.RankingScore.Value, total.RankingScore.Value.ToString(classObj.ComplexScoringTotalFormat));
            }
        }

        /// <summary>
        /// Gets the event result for the specified event index.
        /// </summary>
        /// <param name="handicap">Whether to use only handicap times.</param>
        /// <param name="eventPtr">The event index.</param>
        /// <returns>The event result, or null if there is none.</returns>
        private ResultForCombination EventResultInternal(bool handicap, int eventPtr)
        {
            if (classObj.SpecialScoringMethod == null)
            {
                if (eventResults[eventPtr] == null)
                {
                    return null;
                }
                CommentaryData.TickingTime? tickingTime = coordinator.GetCommentaryTickingTime(eventPtr);
                if (tickingTime == null)
                {
                    return eventResults[eventPtr].ResultForCombination(handicap, coordinator.GetInterimResultSettings(eventPtr));
                }
                else
                {
                    return CommentaryData.TickingResult(eventResults[eventPtr], tickingTime, coordinator.GetInterimResultSettings(eventPtr), handicap);
                }
            }
            else if (classObj.SpecialScoringMethod is CombinedEventClassConfig.OverallClassTotalPosition)
            {
                var forClassSpecialScoring = classObj.SpecialScoringMethod as CombinedEventClassConfig.OverallClassTotalPosition;

                // Special scoring methods have no handicap form, so a handicap request yields no
                // result.
                if (handicap)
                {
                    return null;
                }
                else if (eventResults[eventPtr] != null && eventResults[eventPtr].Position != null && eventResults[eventPtr].Position.GotResult)
                {
                    // Summed placings use the event's ordinal position. A missing or unplaced
                    // result counts as the configured PositionForNoResult, and it is shown with a
                    // leading asterisk.
                    return new ResultForCombination(eventResults[eventPtr].Position.PositionOrdinal, null);
                }
                else
                {
                    return new ResultForCombination(forClassSpecialScoring.PositionForNoResult, string.Format("*{0}", forClassSpecialScoring.PositionForNoResult));
                }
            }
            else if (classObj.SpecialScoringMethod is CombinedEventClassConfig.OverallClassStandardDeviation)
            {
                var forClassSpecialScoring = classObj.SpecialScoringMethod as CombinedEventClassConfig.OverallClassStandardDeviation;

                if (handicap)
                {
                    return null;
                }
                else if (eventResults[eventPtr] == null || eventResults[eventPtr].Position == null || !eventResults[eventPtr].Position.GotResult)
                {
                    return null;
                }

                StoredResultAt resultExisting = eventResults[eventPtr].GetResultAt(coordinator.GetInterimResultSettings(eventPtr));
                if (!resultExisting.TotalTime.HasValue)
                {
                    return null;
                }
                StandardDeviation stdDev = coordinator.GetStandardDeviationSeconds(forClassSpecialScoring, eventPtr);

                // The mean and deviation are floored to the displayed time precision before
                // scoring, so that scores can be reproduced from the times as printed.
                TimeSpan avg = TimeFunctions.FloorToLevelRequired(TimeSpan.FromSeconds(stdDev.Mean), classObj.CombinedEvent.TimeFormat(TimeFormatType.Display));
                TimeSpan stdDevForScoring = double.IsNaN(stdDev.StdDev) ? TimeSpan.Zero : TimeFunctions.FloorToLevelRequired(TimeSpan.FromSeconds(stdDev.StdDev), classObj.CombinedEvent.TimeFormat(TimeFormatType.Display));
                // Score is MeanScore plus StandardDeviationScore for each standard deviation
                // faster than the field's mean, floored to an int. For example, with MeanScore
                // 1000, StandardDeviationScore 100, a mean of 3600s, a deviation of 300s and a
                // time of 3300s, the score is 1000 + 100 * 300 / 300 = 1100. A time at the mean
                // scores exactly MeanScore, and slower times score less.
                // With no spread in the field, every time scores MeanScore.
                int score = stdDevForScoring.TotalSeconds > 0
                    ? (int)Math.Floor(forClassSpecialScoring.MeanScore + forClassSpecialScoring.StandardDeviationScore * (avg - resultExisting.TotalTime.Value).TotalSeconds / stdDevForScoring.TotalSeconds)
                    : (int)Math.Floor((double)forClassSpecialScoring.MeanScore);
                // A very slow time could give a negative score, so the score is clamped at zero.
                if (score < 0)
                {
                    score = 0;
                }
                return new ResultForCombination(score, null);
            }
            else if (classObj.SpecialScoringMethod is CombinedEventClassConfig.OverallClassComplexScoringTotal)
            {
                var forClassSpecialScoring = classObj.SpecialScoringMethod as CombinedEventClassConfig.OverallClassComplexScoringTotal;

                if (handicap)
                {
                    return null;
                }
                else if (eventResults[eventPtr] == null)
                {
                    return null;
                }
                decimal? points = GetComplexScoringColumn<ExportColumnPoints>(eventPtr, forClassSpecialScoring.ColumnTitlePoints).Points;
                if (points == null)
                {
                    return null;
                }
                string representation = null;
                if (!string.IsNullOrEmpty(classObj.ComplexScoringTotalFormat))
                {
                    representation = points.Value.ToString(classObj.ComplexScoringTotalFormat);
                }
                return new ResultForCombination(points.Value, representation);
            }
            throw new InvalidOperationException("Unknown scoring method.");
        }

        /// <summary>
        /// Gets a complex scoring value from the specified event.
        /// </summary>
        /// <typeparam name="T">The column type.</typeparam>
        /// <param name="eventPtr">The event index.</param>
        /// <param name="columnName">The column name.</param>
        private T GetComplexScoringColumn<T>(int eventPtr, string columnName) where T : ExportColumn
        {
            ExportColumn column = eventResults[eventPtr].GetComplexScoringResultExportColumn(columnName);
            if (column == null)
            {
                throw new InvalidOperationException(string.Format("Cannot find complex column {0}.", columnName));
            }
            // The column's type must exactly match T. A subclass of T is rejected.
            if (column.GetType() != typeof(T))
            {
                throw new InvalidOperationException(string.Format("Complex column {0} is not the correct type.", columnName));
            }
            return column as T;
        }

        /// <summary>
        /// Gets the event result for the specified event index.
        /// </summary>
        /// <param name="handicap">Whether to use only handicap times.</param>
        /// <param name="eventPtr">The event index.</param>
        /// <returns>The event result, or a hyphen if none.</returns>
        public string EventResultDisplay(bool handicap, int eventPtr)
        {
            ResultForCombination resInternal = EventResultInternal(handicap, eventPtr);
            if (resInternal != null)
            {
                return resInternal.Representation(false);
            }
            else
            {
                return "-";
            }
        }

        /// <summary>
        /// Gets the event position for the specified event index.
        /// </summary>
        /// <param name="eventPtr">The event index.</param>
        public Position EventPosition(int eventPtr)
        {
            if (eventResults[eventPtr] == null)
            {
                return null;
            }
            else
            {
                return eventResults[eventPtr].Position;
            }
        }

        /// <summary>
        /// Gets the overall result for this entry.
        /// </summary>
        /// <param name="handicap">Whether to only handicap times (and disregard otherwise).</param>
        /// <param name="eventPtr">The event, if included, to discard events after.</param>
        /// <returns>The overall best time, or a hyphen if none.</returns>
        public string OverallResultDisplay(bool handicap, int? eventPtr = null)
        {
            // eventPtr is an index, so one is added to give the count of events to include. For
            // example, index 2 includes the first three events.
            ResultForCombination result = this.OverallResultInternal(handicap, eventPtr != null ? eventPtr.Value + 1 : classObj.EventDetails.Length);
            if (result != null)
            {
                return result.Representation(false);
            }
            else
            {
                return "-";
            }
        }

        /// <summary>
        /// Gets the overall position for this entry ignoring the results after the given event index.
        /// </summary>
        /// <param name="eventPtr">The event index.</param>
        /// <returns>The overall position including only the results up to and including the event index provided.</returns>
        public Position OverallPosition(int eventPtr)
        {
            return eventPositions[eventPtr];
        }

        private int? PositionImprovement
        {
            get
            {
                if (classObj.ShowPositionImprovementFromEventPtr == null)
                {
                    return null;
                }
                Position startPosition = this.OverallPosition(classObj.ShowPositionImprovementFromEventPtr.Value);
                // Improvement is the final overall position minus the position after the chosen
                // event, so a negative value is a climb. For example, going from 8th to 3rd gives
                // -5.
                Position endPosition = this.OverallPosition(this.eventPositions.Length - 1);
                if (startPosition == null || !startPosition.GotResult || endPosition == null || !endPosition.GotResult)
                {
                    return null;
                }
                return endPosition.PositionOrdinal - startPosition.PositionOrdinal;
            }
        }

        public string PositionImprovementFormatted
        {
            get
            {
                int? improvement = PositionImprovement;
                if (improvement == null)
                {
                    return string.Empty;
                }
                else
                {
                    string imp = improvement.Value.ToString();
                    // Positive values gain a "+" sign. Negative values already carry their "-"
                    // sign, and zero shows as "0".
                    if (improvement.Value > 0)
                    {
                        imp = "+" + imp;
                    }
                    return imp;
                }
            }
        }

        public Position PositionImprovementPosition
        {
            get
            {
                return positionImprovementPosition;
            }
        }
    }
}
