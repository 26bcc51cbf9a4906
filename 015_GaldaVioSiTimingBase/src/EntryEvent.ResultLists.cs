/*
 * Builds ranked result lists for a course class. GetResults takes the class's entries, or an array
 * the caller passes in, and narrows them by category, handicap, eligibility, commentary time or
 * interim settings. It then runs a chain of sort-and-position passes over derived objects (leg
 * times, split totals, stages, activities, time limits, laps, combined disciplines, export
 * columns) before the main ranking and top-N cut. Those passes share state held on each
 * EntryEvent, such as legTimesLinear, splitTotalTimes and lapsForPositions, and clear and refill
 * it when they run. The three other methods rank an existing array by one activity or stage, or
 * rank laps instead of entries.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.GPS;

using OfficeOpenXml;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// A distillation/summarisation of an entry, for a particular event.
    /// Used for e.g. class lists, providing a constant source of truth for elements like card number, data about leg results, etc.
    /// </summary>
    public partial class EntryEvent : ManualValueTable, IResultWithTimeBehind<EntryEvent.EntryEventResultsOptions>, IResultWithTopN<EntryEvent.EntryEventResultsOptions>, IResult<EntryEvent.EntryEventResultsOptions>, IGotEntry, IEntryEventForCalculatedResult
    {
        /// <summary>
        /// Gets results for an overall class.
        /// </summary>
        /// <param name="entriesWholeCourseClass">Optional. If set, specifies a value to pass to the implementation of <see cref="CourseClass.GetEntries(Dictionary{Guid, StoredResultCacheItem})"/> for this course class; do not pass different values from with the same course class.</param>
        public static EntryEventResults GetResults(ICourseClass courseClass, CategoryResultsCategories categories = null, EligibilityFieldResult eligibility = null, int? topN = null, bool isHandicap = false, bool includeCategoryResults = false, bool includeHandicapResults = false, InterimResultSettings interimResultSettings = null, CalcLegPositions calcLegPositions = CalcLegPositions.No, bool calcSplitTotalPositions = false, bool includeActivities = false, GetStageTimeKeys getStageTimeKeys = null, bool doTimeLimitPositions = false, bool doLapPositions = false, string[] disciplinesToTotal = null, bool complexScoringExportColumns = false, Dictionary<Guid, StoredResultCacheItem> storedResultCache = null, CommentaryData.TickingTime? commentaryTickingTime = null, CompetitiveFlags competitiveFlag = CompetitiveFlags.Results, EntryEvent[] entriesWholeCourseClass = null)
        {
            // A category-filtered list and category sub-results, or a handicap list and handicap
            // sub-results, cannot be asked for together; either pairing throws ArgumentException
            // before any entry is loaded.
            if (categories != null)
            {
                if (includeCategoryResults) { throw new ArgumentException("You cannot include category results when producing category results!"); }
            }
            if (isHandicap)
            {
                if (includeHandicapResults) { throw new ArgumentException("You cannot include handicap results when producing handicap results!"); }
            }

            EntryEvent[] entries;
            // Only GetEntries uses the stored result cache, so when the caller supplies entries a
            // non-null cache is rejected at the next check.
            if (entriesWholeCourseClass == null)
            {
                entries = courseClass.GetEntries(storedResultCache);
            }
            else
            {
                entries = entriesWholeCourseClass;
                if (storedResultCache != null) { throw new ArgumentException("You cannot pass a stored result cache and pass entries!"); }
            }

            if (complexScoringExportColumns)
            {
                // Export columns are computed once per entry set: if any supplied entry already
                // has complexScoringResultExportColumns, none are recomputed. Entries freshly
                // loaded through GetEntries always get them computed.
                bool needToGetColumns = true;

                if (entriesWholeCourseClass != null)
                {
                    foreach (EntryEvent e in entriesWholeCourseClass)
                    {
                        if (e.complexScoringResultExportColumns != null)
                        {
                            needToGetColumns = false;
                            break;
                        }
                    }
                }

                // Runs on the full entry set, before the category, handicap and eligibility
                // filters below remove anything.
                if (needToGetColumns) { CalculatedResult.GetExportColumns(entries); }
            }

            // Filter by category if required, based on them
            entries = Entry.FilterCategories<EntryEvent>(entries, categories);

            // If it's a handicap only event, do isHandicap filtering
            bool useHandicap = isHandicap || HandicapTypeHelper.HandicapResultsApply(courseClass) == HandicapTypeHelper.HandicapResultType.HandicapOnly;
            // useHandicap is true when the caller asks for handicap results or the class is
            // handicap-only, and the same value is passed to every results-options object below.
            if (useHandicap)
            {
                entries = Entry.FilterHandicapOnly<EntryEvent>(entries);
            }

            // Filter by eligibility if required
            if (eligibility != null)
            {
                // When IncludeNonEligibleAsNonComp is set, non-eligible entries stay in the list,
                // and the eligibility result is still handed to each ranking pass.
                if (!eligibility.IncludeNonEligibleAsNonComp)
                {
                    entries = EntryEvent.FilterEntriesForNonEligible(entries, eligibility.Field);
                }
            }

            // Do interim if a setting's been provided (could come from commentary)
            InterimResultSettings resolvedInterimResultSettings = InterimResultSettings.ResolveLatest(interimResultSettings, courseClass, entries);

            // Empty by default, so the stage-position loop further down does nothing unless keys
            // are fetched here.
            StageTimeKey[] stageTimeKeys = new StageTimeKey[0];
            if (getStageTimeKeys != null && courseClass.CourseDetails.UseStages)
            {
                stageTimeKeys = getStageTimeKeys.Invoke(resolvedInterimResultSettings);
            }

            string[] activitiesInUse = new string[0];
            // Activity times are loaded on every remaining entry before any activity ranking, and
            // activitiesInUse stays empty unless the caller asks for activities and the event
            // enables activity reporting.
            if (includeActivities && courseClass.Event.GetActivityOption(ActivityOptions.UseActivityReporting))
            {
                foreach (EntryEvent e in entries) { e.LazyLoadActivityTimes(); }
                activitiesInUse = courseClass.CourseDetails.Activities(resolvedInterimResultSettings);
            }

            // Check for calc errors only if this is a complex scoring event
            if (courseClass.CourseDetails.ComplexScoring)
            {
                // The whole call aborts at the first entry that has a calculation error, and the
                // message names only that entry's error type.
                foreach (EntryEvent e in entries)
                {
                    if (e.ResultCalculationError != ResultCalculationErrorType.None)
                    {
                        throw new InvalidOperationException("One or more results have calculation errors:\r\n" + EntryEvent.ResultCalculationErrorTypeToString(e.ResultCalculationError));
                    }
                }
            }

            // Messages are gathered from every entry that passed the filters so far, including
            // ones later dropped for having no result, and are returned with the results.
            List<string> RCEMs = new List<string>();
            foreach (EntryEvent e in entries) { RCEMs.AddRange(e.ResultCalculationErrorMessages); }

            // Apply commentary filtering to entries
            if (commentaryTickingTime.HasValue)
            {
                // In commentary mode an entry is kept only if TickingResult gives a non-null
                // result at the ticking time. This replaces both the has-result filter and the
                // interim filter below.
                List<EntryEvent> entriesList = new List<EntryEvent>();

                foreach (EntryEvent entry in entries)
                {
                    if (CommentaryData.TickingResult(entry, commentaryTickingTime, resolvedInterimResultSettings, useHandicap) != null)
                    {
                        entriesList.Add(entry);
                    }
                }

                entries = entriesList.ToArray();
            }
            else
            {
                // Filter those with a result
                entries = FilterThoseWithResult(entries, resolvedInterimResultSettings != null, null);
            }

            // Kept for the stage-position pass, which ranks stages against this list rather than
            // the interim-filtered one.
            EntryEvent[] entriesBeforeInterimFilter = entries;

            // If we're doing interim, filter those that was a) without a result at that time, and (optionally) b) those who haven't reached the control we're doing interim at.
            if (resolvedInterimResultSettings != null && !commentaryTickingTime.HasValue)
            {
                // Interim filtering runs only outside commentary mode. It keeps entries with
                // interim split results, and when ExcludeThoseNotReached is set, only those that
                // reached the interim control.
                List<EntryEvent> entriesList = new List<EntryEvent>();
                foreach (EntryEvent e in entries)
                {
                    if (e.Result.LastSplitInterimResults != null)
                    {
                        if (!resolvedInterimResultSettings.ExcludeThoseNotReached || e.ReachedInterim(resolvedInterimResultSettings.ControlMasterInterimResultVisit))
                        {
                            entriesList.Add(e);
                        }
                    }
                }
                entries = entriesList.ToArray();
            }

            // Buckets gather one object per entry for ranking. Linear legs and split totals are
            // keyed by course control number, and free-order legs by a Leg built from two
            // published codes.
            Dictionary<int, List<LegTimeHelper.LegTimeBase>> legsForPositioning = new Dictionary<int, List<LegTimeHelper.LegTimeBase>>();
            Dictionary<LegTimeHelper.Leg, List<LegTimeHelper.LegTime>> freeStartLegsForPositioning = new Dictionary<LegTimeHelper.Leg, List<LegTimeHelper.LegTime>>();
            Dictionary<int, List<SplitTotalTime>> stTimesForPositioning = new Dictionary<int, List<SplitTotalTime>>();
            if (calcLegPositions != CalcLegPositions.No || calcSplitTotalPositions)
            {
                // A bucket is made for each reporting control. An empty legsForPositioning then
                // means the course has no reporting controls, and legs are built from code pairs
                // instead.
                foreach (CourseControl cc in courseClass.CourseDetails.SplitsReportingCourse(resolvedInterimResultSettings, false))
                {
                    if (calcLegPositions != CalcLegPositions.No) { legsForPositioning.Add(cc.Number, new List<LegTimeHelper.LegTimeBase>()); }
                    if (calcSplitTotalPositions) { stTimesForPositioning.Add(cc.Number, new List<SplitTotalTime>()); }
                }
                foreach (EntryEvent entry in entries)
                {
                    // Clear the legTimes, because if we're (e.g.) doing interim results, we might be recalculating some times for the same entries, and we don't want to have multiple lists
                    entry.legTimesLinear.Clear();
                    entry.legTimesFreeOrder.Clear();
                    entry.splitTotalTimes.Clear();

                    string lastPublishedCode = null;
                    List<LegTimeHelper.Leg> freeStartLegsForEntry = new List<LegTimeHelper.Leg>();

                    // addToNextTime accumulates every ExcludedTime seen so far, including the
                    // current split's, and is subtracted from elapsed times. Example: 30s excluded
                    // at control 3 and an elapsed time of 10:30 at control 5 give a split total of
                    // 10:00.
                    TimeSpan addToNextTime = TimeSpan.Zero;
                    bool excludeInStats = false;

                    foreach (StoredSplit s in entry.Result.Splits)
                    {
                        // excludeInStats goes by ref so the call can set it. The loop never resets
                        // it, and its value after each call goes into that split's SplitTotalTime.
                        StoredResultHelper.StoredSplitResultDisq(entry, interimResultSettings, s, ref excludeInStats);

                        // Splits with no course control number, or a published sequence of "*",
                        // are skipped entirely. They add no excluded time and do not become the
                        // previous code for the next leg.
                        if (s.CourseControlNumber != null && s.PublishedSequence != "*")
                        {
                            if (s.ExcludedTime.HasValue)
                            {
                                addToNextTime += s.ExcludedTime.Value;
                            }

                            if (calcLegPositions != CalcLegPositions.No)
                            {
                                if (s.Leg != null)
                                {
                                    // With reporting buckets, a leg is ranked under its control
                                    // number, and splits whose control has no bucket get no leg.
                                    // Without buckets, a leg runs from the previous published code
                                    // to this one.
                                    if (legsForPositioning.Count > 0)
                                    {
                                        if (legsForPositioning.ContainsKey(s.CourseControlNumber.Value))
                                        {
                                            LegTimeHelper.LegTimeBase lt = new LegTimeHelper.LegTimeBase(entry, s.Leg.Value);

                                            entry.legTimesLinear.Add(s, lt);

                                            legsForPositioning[s.CourseControlNumber.Value].Add(lt);
                                        }
                                    }
                                    else if (!String.IsNullOrEmpty(lastPublishedCode))
                                    {
                                        // The first counted split has no previous code, so it
                                        // makes no leg. A code pair repeated within one entry is
                                        // stored once, so GetLegTimes runs once per pair below.
                                        LegTimeHelper.Leg leg = new LegTimeHelper.Leg(lastPublishedCode, s.PublishedCode);

                                        if (!freeStartLegsForEntry.Contains(leg))
                                        {
                                            freeStartLegsForEntry.Add(leg);
                                        }
                                    }
                                }
                            }

                            if (calcSplitTotalPositions)
                            {
                                // A SplitTotalTime is created only for controls the course accepts
                                // for split reporting. It joins a ranking bucket only if that
                                // control is also a reporting control.
                                if (Course.SplitsReportingIncludeControlNumber(s.CourseControlNumber.Value))
                                {
                                    TimeSpan? timeToUse = null;
                                    if (s.Elapsed.HasValue)
                                    {
                                        // A split with no elapsed time still gets a
                                        // SplitTotalTime, with a null time.
                                        timeToUse = s.Elapsed - addToNextTime;
                                    }

                                    SplitTotalTime stt = new SplitTotalTime(entry, s.CourseControlNumber.Value, timeToUse, excludeInStats);

                                    entry.splitTotalTimes.Add(s, stt);

                                    if (stTimesForPositioning.ContainsKey(s.CourseControlNumber.Value))
                                    {
                                        stTimesForPositioning[s.CourseControlNumber.Value].Add(stt);
                                    }
                                }
                            }

                            // Updated for every counted split, even when no leg was built, so the
                            // next free-order leg starts from this code.
                            lastPublishedCode = s.PublishedCode;
                        }
                    }

                    // Each distinct free-order leg can give several LegTime objects for one entry.
                    // Every one joins the shared bucket and is also stored on the entry under its
                    // own split.
                    foreach (LegTimeHelper.Leg leg in freeStartLegsForEntry)
                    {
                        if (!freeStartLegsForPositioning.ContainsKey(leg))
                        {
                            freeStartLegsForPositioning.Add(leg, new List<LegTimeHelper.LegTime>());
                        }

                        foreach (LegTimeHelper.LegTime lt in LegTimeHelper.GetLegTimes(entry, leg))
                        {
                            freeStartLegsForPositioning[leg].Add(lt);
                            entry.legTimesFreeOrder.Add(lt.Split, lt);
                        }
                    }
                }
            }

            // With a non-competitive sort order set, entries are only sorted. Every positioning
            // pass and the top-N cut below are skipped, so the leg and split buckets built above
            // stay unranked.
            if (courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder != null)
            {
                Array.Sort(entries, new EntryEvent.EntryEventNonCompSorter(courseClass.Event));
            }
            else
            {
                // If it's a combined event, create category results, do positions
                if (includeCategoryResults)
                {
                    // Each category found among the entries is filtered and ranked on its own, so
                    // an entry that matches several categories is positioned in each.
                    if (courseClass.Event.CombinedEvent.CategoryResultsType != null)
                    {
                        foreach (CategoryResultsCategories newCat in CategoryResultsCategories.GetCategories(courseClass.Event, entries))
                        {
                            EntryEvent[] entriesInCat = Entry.FilterCategories<EntryEvent>(entries, newCat);

                            ResultHelper<EntryEvent, EntryEventResultsOptions> rh = new ResultHelper<EntryEvent, EntryEventResultsOptions>(EntryEvent.CompareByPosition, new EntryEvent.EntryEventResultsOptions(competitiveFlag, useHandicap, eligibility, resolvedInterimResultSettings, true));

                            rh.SortAndSetPositions(entriesInCat);
                        }
                    }
                }

                // If it's a combined event, create handicap results, do positions
                if (includeHandicapResults)
                {
                    // Handicap sub-results rank only handicap entries, with the options' handicap
                    // flag forced to true whatever useHandicap is.
                    EntryEvent[] entriesInHandicap = Entry.FilterHandicapOnly<EntryEvent>(entries);

                    ResultHelper<EntryEvent, EntryEventResultsOptions> rh = new ResultHelper<EntryEvent, EntryEventResultsOptions>(EntryEvent.CompareByPosition, new EntryEvent.EntryEventResultsOptions(competitiveFlag, true, eligibility, resolvedInterimResultSettings, false, true));

                    rh.SortAndSetPositions(entriesInHandicap);
                }

                // Do leg positions and splitTotal positions
                if (calcLegPositions != CalcLegPositions.No || calcSplitTotalPositions)
                {
                    // Each control's leg times are ranked on their own with times behind, and
                    // likewise each free-order code pair in the next loop.
                    foreach (int i in legsForPositioning.Keys)
                    {
                        ResultHelperWithTimeBehind<LegTimeHelper.LegTimeBase, LegTimeHelper.LegTimeResultsOptions> rh = new ResultHelperWithTimeBehind<LegTimeHelper.LegTimeBase, LegTimeHelper.LegTimeResultsOptions>(LegTimeHelper.LegTimeBase.CompareLegTimes, new LegTimeHelper.LegTimeResultsOptions());

                        LegTimeHelper.LegTimeBase[] legs = legsForPositioning[i].ToArray();
                        rh.SortAndSetPositionsAndTimeBehind(legs);
                    }
                    foreach (LegTimeHelper.Leg key in freeStartLegsForPositioning.Keys)
                    {
                        ResultHelperWithTimeBehind<LegTimeHelper.LegTime, LegTimeHelper.LegTimeResultsOptions> rh = new ResultHelperWithTimeBehind<LegTimeHelper.LegTime, LegTimeHelper.LegTimeResultsOptions>(LegTimeHelper.LegTimeBase.CompareLegTimes, new LegTimeHelper.LegTimeResultsOptions());

                        LegTimeHelper.LegTime[] legs = freeStartLegsForPositioning[key].ToArray();
                        rh.SortAndSetPositionsAndTimeBehind(legs);
                    }
                    // Time losses are worked out only after both leg ranking loops have finished,
                    // over each entry's linear and free-order legs together.
                    if (calcLegPositions == CalcLegPositions.LegPositionsAndTimeLoss)
                    {
                        foreach (EntryEvent entry in entries)
                        {
                            List<LegTimeHelper.LegTimeBase> legs = new List<LegTimeHelper.LegTimeBase>();
                            foreach (LegTimeHelper.LegTimeBase leg in entry.legTimesLinear.Values) { legs.Add(leg); }
                            foreach (LegTimeHelper.LegTimeBase leg in entry.legTimesFreeOrder.Values) { legs.Add(leg); }

                            LegTimeHelper.LegTimeBase.SetTimeLosses(courseClass.Event, legs.ToArray());
                        }
                    }
                    // Split totals are ranked per control with times behind, in the same way as
                    // legs.
                    foreach (int i in stTimesForPositioning.Keys)
                    {
                        ResultHelperWithTimeBehind<SplitTotalTime, SplitTotalTimeResultsOptions> rh = new ResultHelperWithTimeBehind<SplitTotalTime, SplitTotalTimeResultsOptions>(SplitTotalTime.Compare, new SplitTotalTimeResultsOptions());

                        SplitTotalTime[] stTimes = stTimesForPositioning[i].ToArray();
                        rh.SortAndSetPositionsAndTimeBehind(stTimes);
                    }
                }

                // Do stage positions
                foreach (StageTimeKey stageTimeKey in stageTimeKeys)
                {
                    if (stageTimeKey.ShowPositions)
                    {
                        List<EntryEvent> entriesWithDiscipline = new List<EntryEvent>();
                        // Stage positions use the list from before interim filtering and pass null
                        // interim settings. An entry is included when its stage times say that
                        // stage belongs in the results.
                        foreach (EntryEvent entry in entriesBeforeInterimFilter)
                        {
                            if (entry.StageTimes.IncludeInResults(stageTimeKey))
                            {
                                entriesWithDiscipline.Add(entry);
                            }
                        }

                        ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions> rh = new ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions>(EntryEvent.CompareByPosition, new EntryEvent.EntryEventResultsOptions(competitiveFlag, useHandicap, eligibility, null, false, false, null, new EntryEvent.EntryEventResultsOptions.StageResultsOptions(stageTimeKey, false)));

                        // The stage key chooses between positions with times behind and plain
                        // positions.
                        if (stageTimeKey.ShowTimeBehind)
                        {
                            rh.SortAndSetPositionsAndTimeBehind(entriesWithDiscipline.ToArray());
                        }
                        else
                        {
                            rh.SortAndSetPositions(entriesWithDiscipline.ToArray());
                        }
                    }
                }

                // Deal with activities
                foreach (string activity in activitiesInUse)
                {
                    // Each activity in use ranks all remaining entries once, and positions are
                    // stored for that activity through its options.
                    ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions> rh = new ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions>(EntryEvent.CompareByPosition, new EntryEvent.EntryEventResultsOptions(competitiveFlag, useHandicap, eligibility, null, false, false, new EntryEvent.EntryEventResultsOptions.ActivityResultsOptions(activity, false)));

                    rh.SortAndSetPositionsAndTimeBehind(entries);
                }

                // Do time limit positions
                if (doTimeLimitPositions)
                {
                    // For each time-limit control, one TimeLimitStats per entry is built and
                    // ranked by CompareTimeLimitStats.
                    foreach (CourseControl cc in courseClass.CourseDetails.TimeLimitControls)
                    {
                        List<TimeLimitStats> tlsList = new List<TimeLimitStats>();
                        foreach (EntryEvent entry in entries)
                        {
                            tlsList.Add(entry.GetTimeLimitStats(cc.Number));
                        }

                        TimeLimitStatsResultsOptions opts = new TimeLimitStatsResultsOptions(cc);

                        TimeLimitStats[] tlsArray = tlsList.ToArray();
                        ResultHelper<TimeLimitStats, TimeLimitStatsResultsOptions> rh = new ResultHelper<TimeLimitStats, TimeLimitStatsResultsOptions>(EntryEvent.CompareTimeLimitStats, opts);
                        rh.SortAndSetPositions(tlsArray);
                    }
                }

                // Lap buckets are keyed by lap section name, with a null name mapped to the empty
                // string.
                Dictionary<string, List<Lap>> lapsForPositioning = new Dictionary<string, List<Lap>>();
                if (doLapPositions)
                {
                    foreach (EntryEvent entry in entries)
                    {
                        entry.lapsForPositions.Clear();

                        // Every split with laps gets a Lap stored on the entry, but only laps
                        // marked LapCanBeFastest join the ranking bucket. A section with none
                        // still gets a bucket, which is ranked empty.
                        if (entry.GotResultData)
                        {
                            foreach (StoredSplit s in entry.Result.Splits)
                            {
                                if (s.Laps != null)
                                {
                                    Lap lapForPos = new Lap(entry, s);
                                    entry.lapsForPositions.Add(s, lapForPos);
                                    string name = s.LapSectionName == null ? String.Empty : s.LapSectionName;
                                    if (!lapsForPositioning.ContainsKey(name)) { lapsForPositioning.Add(name, new List<Lap>()); }
                                    if (s.LapCanBeFastest)
                                    {
                                        lapsForPositioning[name].Add(lapForPos);
                                    }
                                }
                            }
                        }
                    }

                    foreach (string s in lapsForPositioning.Keys)
                    {
                        // Each lap section is ranked separately, using only the eligibility
                        // settings.
                        new ResultHelper<Lap, LapResultsOptions>(CompareLaps, new LapResultsOptions(eligibility)).SortAndSetPositions(lapsForPositioning[s].ToArray());
                    }
                }

                // Do combined discipline positions
                if (disciplinesToTotal != null)
                {
                    // Each named discipline makes one ranking pass over the same entries array,
                    // passing the discipline name in the options. The main ranking below runs
                    // after all of them.
                    foreach (string s in disciplinesToTotal)
                    {
                        new ResultHelper<EntryEvent, EntryEvent.EntryEventResultsOptions>(EntryEvent.CompareByPosition, new EntryEvent.EntryEventResultsOptions(competitiveFlag, useHandicap, eligibility, null, false, false, null, null, s)).SortAndSetPositions(entries);
                    }
                }

                // Do complex scoring export column positions
                if (complexScoringExportColumns)
                {
                    // Columns are grouped by their index across entries, and only those with a
                    // RankLegend are ranked. Example: if column 1 has a legend for entries A and
                    // B, their two column-1 values are ranked against each other.
                    Dictionary<int, List<ExportColumn>> complexScoreExportColumns = new Dictionary<int, List<ExportColumn>>();
                    foreach (EntryEvent e in entries)
                    {
                        if (e.complexScoringResultExportColumns != null)
                        {
                            for (int i = 0; i < e.complexScoringResultExportColumns.Length; i++)
                            {
                                if (e.complexScoringResultExportColumns[i].RankLegend != null)
                                {
                                    if (!complexScoreExportColumns.ContainsKey(i))
                                    {
                                        complexScoreExportColumns.Add(i, new List<ExportColumn>());
                                    }
                                    complexScoreExportColumns[i].Add(e.complexScoringResultExportColumns[i]);
                                }
                            }
                        }
                    }

                    if (complexScoreExportColumns.Count > 0)
                    {
                        // One helper serves all column indices, and each index is ranked as its
                        // own list.
                        ResultHelper<ExportColumn, ExportColumnResultsOptions> rh = new ResultHelper<ExportColumn, ExportColumnResultsOptions>(ExportColumn.Compare, new ExportColumnResultsOptions(competitiveFlag));
                        foreach (int i in complexScoreExportColumns.Keys)
                        {
                            rh.SortAndSetPositions(complexScoreExportColumns[i].ToArray());
                        }
                    }
                }

                // Do main positions
                ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions> rhs = new ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions>(EntryEvent.CompareByPosition, new EntryEvent.EntryEventResultsOptions(competitiveFlag, useHandicap, eligibility, resolvedInterimResultSettings, false, false, null, null, null, commentaryTickingTime));
                // The main ranking carries the interim settings and the commentary ticking time.
                // Whether times behind are set depends on the course and on whether interim
                // results apply.
                if (courseClass.CourseDetails.CanDoTimeBehind(resolvedInterimResultSettings != null))
                {
                    rhs.SortAndSetPositionsAndTimeBehind(entries);
                }
                else
                {
                    rhs.SortAndSetPositions(entries);
                }

                // Return the top N
                entries = rhs.ReturnTopN(entries, topN);
            }

            // Return an EntryEventResult
            return new EntryEventResults(entries, RCEMs.ToArray(), resolvedInterimResultSettings, stageTimeKeys, activitiesInUse);
        }

        /// <summary>
        /// Ranks a caller-supplied array by one activity with no category or eligibility filtering.
        /// Only entries with result data and a non-null total time for that activity are ranked,
        /// then the top-N cut is applied.
        /// </summary>
        public static EntryEvent[] GetResultsForIndividualActivity(EntryEvent[] entries, bool isHandicap, EligibilityFieldResult eligibility, int? topN, string activity)
        {
            List<EntryEvent> entriesWithActivity = new List<EntryEvent>();
            foreach (EntryEvent entry in entries)
            {
                if (entry.GotResultData)
                {
                    if (entry.GetActivityTime(activity).TotalTime != null)
                    {
                        entriesWithActivity.Add(entry);
                    }
                }
            }
            
            ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions> rh = new ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions>(EntryEvent.CompareByPosition, new EntryEvent.EntryEventResultsOptions(CompetitiveFlags.Results, isHandicap, eligibility, null, false, false, new EntryEvent.EntryEventResultsOptions.ActivityResultsOptions(activity, true)));
            EntryEvent[] entriesArray = entriesWithActivity.ToArray();
            rh.SortAndSetPositionsAndTimeBehind(entriesArray);
            return rh.ReturnTopN(entriesArray, topN);
        }

        /// <summary>
        /// Ranks a caller-supplied array by one stage in the same way: only entries with result
        /// data and a non-null time for the stage key are kept, ranked with times behind, then cut
        /// to top N.
        /// </summary>
        public static EntryEvent[] GetResultsForIndividualStage(EntryEvent[] entries, bool isHandicap, EligibilityFieldResult eligibility, int? topN, StageTimeKey key)
        {
            List<EntryEvent> entriesWithStage = new List<EntryEvent>();
            foreach (EntryEvent entry in entries)
            {
                if (entry.GotResultData)
                {
                    if (entry.StageTimes.TimeTaken(key) != null)
                    {
                        entriesWithStage.Add(entry);
                    }
                }
            }
            
            ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions> rh = new ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions>(EntryEvent.CompareByPosition, new EntryEvent.EntryEventResultsOptions(CompetitiveFlags.Results, isHandicap, eligibility, null, false, false, null, new EntryEvent.EntryEventResultsOptions.StageResultsOptions(key, true)));
            EntryEvent[] entriesArray = entriesWithStage.ToArray();
            rh.SortAndSetPositionsAndTimeBehind(entriesArray);
            return rh.ReturnTopN(entriesArray, topN);
        }

        /// <summary>
        /// Ranks laps rather than entries for one lap section. The filters follow GetResults, but
        /// the handicap filter applies only when isHandicap is passed, and GetEntries gets no
        /// stored cache.
        /// </summary>
        public static Lap[] GetFastestLaps(ICourseClass courseClass, int lapSectionPtr, FastestLapsType fastestLapsType, CategoryResultsCategories categories = null, bool isHandicap = false, EligibilityFieldResult eligibility = null, int? topN = null, EntryEvent[] entriesWholeCourseClass = null)
        {
            bool onePerEntry = fastestLapsType == FastestLapsType.OnePerCompetitor;
            string lapSectionNameToPass = courseClass.CourseDetails.OnlyVariant.LapSectionNameForReporting(lapSectionPtr);

            EntryEvent[] entries;
            if (entriesWholeCourseClass != null)
            {
                entries = entriesWholeCourseClass;
            }
            else
            {
                entries = courseClass.GetEntries(null);
            }

            entries = Entry.FilterCategories<EntryEvent>(entries, categories);

            if (isHandicap) { entries = Entry.FilterHandicapOnly<EntryEvent>(entries); }
            if (eligibility != null)
            {
                if (!eligibility.IncludeNonEligibleAsNonComp) { entries = EntryEvent.FilterEntriesForNonEligible(entries, eligibility.Field); }
            }

            List<Lap> lapsList = new List<Lap>();

            foreach (EntryEvent e in entries)
            {
                if (e.GotResultData)
                {
                    // Entries without result data contribute no laps. For the others, the helper
                    // returns the fastest laps for the section, limited to one per entry when the
                    // OnePerCompetitor type is chosen.
                    lapsList.AddRange(LapSectionHelper.GetFastestLaps(e, e.Result, lapSectionNameToPass, onePerEntry));
                }
            }

            Lap[] laps = lapsList.ToArray();
            // All laps from all entries form one list that is ranked, then cut to the top N.
            ResultHelperWithTopN<Lap, LapResultsOptions> rh = new ResultHelperWithTopN<Lap, LapResultsOptions>(CompareLaps, new LapResultsOptions(eligibility));
            rh.SortAndSetPositions(laps);

            // do topN
            return rh.ReturnTopN(laps, topN);
        }
    }
}
