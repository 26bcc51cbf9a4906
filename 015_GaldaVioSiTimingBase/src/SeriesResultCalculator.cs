/*
 * Builds series standings from a run of events, from the first event in the series up to a chosen
 * event. The constructor checks the series configuration and collects those events. It then runs a
 * validate-only pass of ResultsInternal. RefreshResults runs the full pass, which fetches each
 * event's class, course, combined-event or inter-club results and filters them for eligibility.
 * That pass matches entries across events by membership number through SeriesEntry, then scores
 * each event with the configured method and finalises the score with multiplier, rounding and
 * bonus. It then groups the scores by entry, club or inter-club team into SeriesResult rows, which
 * choose their counting events. CompareResults ranks the rows, and the sorted array is kept per
 * class for SeriesResults to return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Holds the configuration, the list of events and the per-class caches shared by every pass.
    /// Each call to ResultsInternal clears resultHelpers and classesToSortedResults and rebuilds
    /// them, so SeriesResults reflects the latest pass. The constructor runs a validate-only pass,
    /// and RefreshResults runs the full pass.
    /// </summary>
    public class SeriesResultCalculator
    {
        /// <summary>
        /// Answers for the last event calculated. Any configuration error gives false.
        /// </summary>
        public static bool UseCombinedEventResult(Base.Application application, Event eventObj)
        {
            // Passing true skips the validate-only results pass. Only the configuration checks
            // run, and useCombinedEventResults is filled from the per-event config.
            SeriesResultCalculator calc = new SeriesResultCalculator(application, eventObj, true);

            // The errors are checked first because, when eventObj has no series name or config,
            // useCombinedEventResults is never assigned and indexing it would throw.
            if (calc.ConfigErrors.Length > 0)
                return false;

            // The last slot belongs to eventObj itself, because event collection stops there.
            // Example: eventObj is the third event of the series, so this reads index 2.
            return calc.useCombinedEventResults[calc.useCombinedEventResults.Length - 1];
        }

        /// <summary>
        /// Gives the static comparison functions what they need for one series class: the
        /// calculator, the class config and the inter-club direction. ResultsInternal builds one
        /// per class and passes it to the result helper.
        /// </summary>
        public class SeriesResultsOptions : IResultsOptions
        {
            private SeriesResultCalculator calculator;
            private ISeriesResultCalculatorClass seriesClass;
            /// <summary>
            /// Null unless the class resolves draws by TotalRankingScore and a trophy supplied
            /// HighestWins. Comparisons read .Value, so they rely on it being set in that case.
            /// </summary>
            private bool? interClubHighestWins;

            public SeriesResultsOptions(SeriesResultCalculator calculator, ISeriesResultCalculatorClass seriesClass, bool? interClubHighestWins)
            {
                this.calculator = calculator;
                this.seriesClass = seriesClass;
                this.interClubHighestWins = interClubHighestWins;
            }

            public SeriesResultCalculator Calculator { get { return calculator; } }
            public ISeriesResultCalculatorClass SeriesClass { get { return seriesClass; } }
            public bool? InterClubHighestWins { get { return interClubHighestWins; } }
        }

        /// <summary>
        /// Orders series results best first. Entries that meet the eligibility rules (OKOverall)
        /// come first. Then, if configured, comes the number of events that can still count. Then
        /// the higher total score, then the inter-club ranking-score tie-break, and finally the
        /// configured draw resolution. The comparisons are negated so that larger values sort
        /// first.
        /// </summary>
        private static int CompareResults(SeriesResult x, SeriesResult y, SeriesResultsOptions resultsOptions, bool compareForEquals)
        {
            // Negated bool comparison puts OKOverall == true ahead of false.
            int ret = -x.OKOverall.CompareTo(y.OKOverall);

            // Applies only when RankByNumberCountingEvents is set. Example: an entry that can
            // still count 5 events ranks above one that can count 4, even with a lower total
            // score.
            if (ret == 0 && resultsOptions.Calculator.config.RankByNumberCountingEvents)
                ret = -x.NumberCountingEventsForRank.CompareTo(y.NumberCountingEventsForRank);

            // SeriesOverallScore sums only the counting events in BestEvents, bonuses included, so
            // events that were dropped never affect the total.
            if (ret == 0)
                ret = -x.SeriesOverallScore.CompareTo(y.SeriesOverallScore);

            // The inter-club tie-break runs before the global draw resolution, so for inter-club
            // classes it settles ties first.
            if (ret == 0 && resultsOptions.SeriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub)
            {
                // The cast holds because of the type check on the line above.
                SeriesResultCalculatorConfig.SeriesResultCalculatorDrawResolutionInterClub drawResolution = ((SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub)resultsOptions.SeriesClass).DrawResolution;

                // The comparison direction is flipped from HighestWins. InterClubHighestWins is
                // only set when TotalRankingScore is the draw resolution, and .Value requires it
                // to be non-null here.
                if (drawResolution == SeriesResultCalculatorConfig.SeriesResultCalculatorDrawResolutionInterClub.TotalRankingScore)
                    ret = ResultForCombination.CompareByRankingScore(x.TotalInterClubRankingScoreForBestEvents, y.TotalInterClubRankingScoreForBestEvents, !resultsOptions.InterClubHighestWins.Value);
            }

            // The global draw resolution applies to every class once all earlier keys are equal.
            // Without it, equal rows stay tied.
            if (ret == 0 && resultsOptions.Calculator.config.SeriesResultCalculatorDrawResolution != null)
            {
                // ItemElementName tells which choice element was configured. Each case reads only
                // the data that its rule needs.
                switch (resultsOptions.Calculator.config.SeriesResultCalculatorDrawResolution.ItemElementName)
                {
                    case SeriesResultCalculatorConfig.ItemChoiceType.BestEvent: {
                        SeriesResultEvent[] x_bestEvents = x.BestEvents;
                        SeriesResultEvent[] y_bestEvents = y.BestEvents;

                        // BestEvents is already ordered best first, so the first pair that differs
                        // decides the tie. This relies on both results having BestEvents of the
                        // same length.
                        for (int ptr = 0; ptr < x_bestEvents.Length && ret == 0; ptr++)
                            ret = resultsOptions.Calculator.CompareEventResults(x_bestEvents[ptr], y_bestEvents[ptr], resultsOptions);
                        }
                        break;

                    // AllEvents has one slot per calculated event, indexed by 0-based event
                    // pointer, so Events.Length - 1 is the latest event for both results.
                    case SeriesResultCalculatorConfig.ItemChoiceType.FinalEvent: {
                        // Starts at the most recent event in the calculation and works backwards
                        // through AllEvents, so the latest differing event result breaks the tie.
                        for (int ptr = resultsOptions.Calculator.Events.Length - 1; ptr >= 0 && ret == 0; ptr--)
                            ret = resultsOptions.Calculator.CompareEventResults(x.AllEvents[ptr], y.AllEvents[ptr], resultsOptions);
                        }
                        break;

                    case SeriesResultCalculatorConfig.ItemChoiceType.TotalTime: {
                        // Compares without negation, so a lower total time over the counting
                        // events ranks first.
                        ret = x.TotalTimeForBestEvents.CompareTo(y.TotalTimeForBestEvents);
                        }
                        break;

                    // Any other choice type aborts the comparison, and so the whole sort, with
                    // NotSupportedException.
                    default:
                        throw new NotSupportedException("Unknown draw resolution: " + resultsOptions.Calculator.config.SeriesResultCalculatorDrawResolution.ItemElementName);
                }
            }

            // A result of zero means the two rows tie on every configured key.
            return ret;
        }

        /// <summary>
        /// One row of a class's standings. It holds an entry, which can be a person, a team entry,
        /// a club or an inter-club team, with its per-event results in event order, the subset
        /// chosen to count, and the position set by the result helper.
        /// </summary>
        public class SeriesResult : IResultWithTopN<SeriesResultsOptions>
        {
            /// <summary>
            /// Builds the counting events for one entry. First, every event is sorted best score
            /// first. Then must-count events are moved to the front in event-number order. Then
            /// each grouping's best N are moved to the front. Finally the list is cut to
            /// numEventsToCount. Each later step reorders the result of the one before, so this
            /// order sets which events win a place.
            /// </summary>
            public SeriesResult(SeriesResultsOptions resultsOptions, SeriesEntry entry, SeriesResultEvent[] allEvents, int numEventsToCount)
            {
                // Keeps the calculator and class so that OKOverall, NumberCountingEventsForRank
                // and the totals can be worked out on demand after construction.
                calculator = resultsOptions.Calculator;
                seriesClass = resultsOptions.SeriesClass;
                this.entry = entry;
                this.allEvents = allEvents;
                bestEvents = new SeriesResultEvent[allEvents.Length];
                // A copy is sorted so AllEvents keeps event order for per-event display and for
                // lookup by index.
                Array.Copy(allEvents, bestEvents, allEvents.Length);
                // Uses the same event comparator as the draw resolution, so equal scores within
                // one entry are ordered by time or inter-club ranking when that is configured.
                Array.Sort(bestEvents, (x, y) => calculator.CompareEventResults(x, y, resultsOptions));
                // Collects the new priority order, with must-count events first, then everything
                // else best first.
                List<SeriesResultEvent> bestEventsList = new List<SeriesResultEvent>();

                // Must-count event numbers arrive sorted ascending, so those events go first in
                // event order. Numbers beyond the events calculated so far match nothing.
                foreach (int eventNo in calculator.GetEventNumbersMustCount(resultsOptions.SeriesClass))
                    foreach (SeriesResultEvent seriesResultEvent in bestEvents)
                        if (seriesResultEvent.EventPtr + 1 == eventNo)
                            bestEventsList.Add(seriesResultEvent);

                // Contains uses reference equality on SeriesResultEvent, so each event appears
                // once. The remaining events stay in best-score order.
                foreach (SeriesResultEvent seriesResultEvent in bestEvents)
                    if (!bestEventsList.Contains(seriesResultEvent))
                        bestEventsList.Add(seriesResultEvent);

                // bestEvents now has its full length again, with must-count events at the front
                // and the rest in score order.
                bestEvents = bestEventsList.ToArray();

                // Each grouping puts its own best members at the very front. As a result, the last
                // grouping configured ends up ahead of the earlier groupings and of the must-count
                // events.
                if (resultsOptions.SeriesClass.SeriesResultCalculatorEventGrouping != null)
                {
                    // Each pass starts from the bestEvents left by the pass before, so the
                    // groupings are applied in the order they are configured.
                    foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEventGrouping grouping in resultsOptions.SeriesClass.SeriesResultCalculatorEventGrouping)
                    {
                        // Holds the 1-based numbers of this grouping's events that have been held
                        // so far.
                        List<int> events = new List<int>();

                        // Event numbers greater than the number of calculated events are not held
                        // yet, so they are left out of this grouping's count.
                        foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEventGroupingEvent groupingEvent in grouping.Event)
                            if (groupingEvent.EventNumber <= calculator.events.Length)
                                events.Add(groupingEvent.EventNumber);

                        // Example: count 2 of a grouping that has 3 events, of which only 1 has
                        // been held, gives 1 here.
                        int numCountingEvents = Math.Min(events.Count, grouping.NumEventsToCount);

                        // Zero when none of the grouping's events has been held or when the
                        // grouping counts none. In that case the order stays as it was.
                        if (numCountingEvents > 0)
                        {
                            // The list is reused for this grouping. It is filled with the
                            // grouping's best members, and then the rest are appended in their
                            // current order.
                            bestEventsList.Clear();

                            foreach (SeriesResultEvent seriesResultEvent in bestEvents)
                            {
                                if (events.Contains(seriesResultEvent.EventPtr + 1))
                                {
                                    bestEventsList.Add(seriesResultEvent);

                                    // bestEvents is in priority order, so the first matches found
                                    // are the best members of the grouping.
                                    if (bestEventsList.Count == numCountingEvents)
                                        break;
                                }
                            }

                            // Contains compares references, so events already placed at the front
                            // are not added again and the array keeps its full length.
                            foreach (SeriesResultEvent seriesResultEvent in bestEvents)
                                if (!bestEventsList.Contains(seriesResultEvent))
                                    bestEventsList.Add(seriesResultEvent);

                            bestEvents = bestEventsList.ToArray();
                        }
                    }
                }

                // Cutting only the tail keeps the must-count and grouping events placed at the
                // front. With fewer events than the count, everything is kept.
                if (numEventsToCount < bestEvents.Length)
                    Array.Resize(ref bestEvents, numEventsToCount);
            }

            public SeriesEntry Entry { get { return entry; } }
            public SeriesResultEvent[] AllEvents { get { return allEvents; } }
            /// <summary>
            /// Returns the internal array, the same one that IsCountingEvent and the totals read.
            /// </summary>
            public SeriesResultEvent[] BestEvents { get { return bestEvents; } }

            /// <summary>
            /// Events that could still count for ranking: the smaller of the events that can still
            /// score across the whole season and the number of events to count.
            /// </summary>
            internal int NumberCountingEventsForRank
            {
                get
                {
                    // Example: 7 events still possible with 5 to count gives 5. Only 3 possible
                    // with 5 to count gives 3.
                    return Math.Min(NumEventScoresMaxPossibleWholeSeries, calculator.NumEventsToCount(seriesClass));
                }
            }

            /// <summary>
            /// Events with a score so far, plus the events not yet held when the season length is
            /// configured. Example: 3 scored out of 4 held in an 8-event season gives 3 + (8 - 4) =
            /// 7.
            /// </summary>
            private int NumEventScoresMaxPossibleWholeSeries
            {
                get
                {
                    // Absent and non-competitive events carry a null SeriesScore, so they are not
                    // counted. An attended event that scored 0 is counted.
                    int ret = 0;

                    foreach (SeriesResultEvent seriesResultEvent in AllEvents)
                        if (seriesResultEvent.SeriesScore.HasValue)
                            ret++;

                    // Null when neither the global nor the class event config lists any event
                    // number.
                    int? numEventsForWholeSeries = calculator.GetTotalNumEventsWholeSeries(seriesClass);

                    // Without a configured season length, only the events already scored are
                    // counted.
                    if (numEventsForWholeSeries.HasValue)
                        ret += numEventsForWholeSeries.Value - AllEvents.Length;

                    return ret;
                }
            }

            /// <summary>
            /// An entry is eligible only if it can still reach MinEvents, attended every compulsory
            /// event held so far, and stays within each grouping's limit on events lacking a score.
            /// </summary>
            public bool OKOverall
            {
                get
                {
                    // Every check runs and each can only clear ret, so one failure makes the entry
                    // ineligible whatever the other checks find.
                    bool ret = true;

                    // Uses the whole-season figure, so an entry early in the season stays eligible
                    // while the remaining events could still get it there. Example: MinEvents 4,
                    // with 1 scored of 3 held in an 8-event season, gives 1 + 5 = 6, which is
                    // eligible.
                    if (calculator.config.MinEvents != null)
                        if (NumEventScoresMaxPossibleWholeSeries < calculator.config.MinEvents.Value)
                            ret = false;

                    // Compulsory event numbers are 1-based, which is why they are matched against
                    // ptr + 1.
                    List<int> complusory = new List<int>(calculator.GetEventNumbersComplusory(seriesClass));

                    // AllEvents covers only the events held so far, so compulsory events later in
                    // the season are not checked yet.
                    for (int ptr = 0; ptr < AllEvents.Length; ptr++)
                        if (complusory.Contains(ptr + 1) && !AllEvents[ptr].Attended)
                            ret = false;

                    if (seriesClass.SeriesResultCalculatorEventGrouping != null)
                    {
                        foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEventGrouping grouping in seriesClass.SeriesResultCalculatorEventGrouping)
                        {
                            if (grouping.MinEvents != null)
                            {
                                // Example: a grouping of 5 events with MinEvents 3 allows at most
                                // 2 of its held events without a score.
                                int maxScorableEvents = grouping.Event.Length - grouping.MinEvents.Value;
                                // Despite its name, numScoredEvents counts the grouping's held
                                // events that have no score.
                                int numScoredEvents = 0;

                                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEventGroupingEvent eventGroupingEvent in grouping.Event)
                                {
                                    // Grouping events not yet held are left out here, so future
                                    // events never count against the entry.
                                    if (eventGroupingEvent.EventNumber <= AllEvents.Length)
                                    {
                                        // EventNumber is 1-based, so subtracting 1 gives the
                                        // AllEvents index.
                                        if (!(AllEvents[eventGroupingEvent.EventNumber - 1].SeriesScore.HasValue))
                                            numScoredEvents++;
                                    }
                                }

                                // Example: a limit of 2 with three held grouping events unscored
                                // makes the entry ineligible.
                                if (numScoredEvents > maxScorableEvents)
                                    ret = false;
                            }
                        }
                    }

                    return ret;
                }
            }

            /// <summary>
            /// Does a linear search of BestEvents by 0-based event pointer. It is true only for
            /// events that survived the must-count, grouping and count cut, which lets a caller
            /// tell whether the result at eventPtr adds to the total.
            /// </summary>
            public bool IsCountingEvent(int eventPtr)
            {
                foreach (SeriesResultEvent seriesResultEvent in BestEvents)
                    if (seriesResultEvent.EventPtr == eventPtr)
                        return true;

                return false;
            }

            /// <summary>
            /// The main ranking key in CompareResults after eligibility and the optional
            /// counting-events rule.
            /// </summary>
            internal decimal SeriesOverallScore
            {
                get
                {
                    decimal ret = 0.0m;

                    // Events without a score add nothing. The total covers only the counting
                    // events, with bonus adjustments already included.
                    foreach (SeriesResultEvent seriesResultEvent in BestEvents)
                    {
                        if (seriesResultEvent.SeriesScore != null)
                            ret += seriesResultEvent.SeriesScore.Value;
                    }

                    return ret;
                }
            }

            /// <summary>
            /// Formatted with the calculator's format string. Example: with 2 decimal places, 96
            /// shows as "96.00".
            /// </summary>
            public string SeriesOverallScoreString { get { return calculator.FormatDecimal(SeriesOverallScore); } }

            /// <summary>
            /// Used by the TotalTime draw resolution. Counting events that have no time add nothing
            /// to it.
            /// </summary>
            internal TimeSpan TotalTimeForBestEvents
            {
                get
                {
                    TimeSpan ret = TimeSpan.Zero;

                    foreach (SeriesResultEvent seriesResultEvent in BestEvents)
                    {
                        if (seriesResultEvent.TimeTaken != null)
                            ret += seriesResultEvent.TimeTaken.Value;
                    }

                    return ret;
                }
            }

            /// <summary>
            /// Used by the inter-club TotalRankingScore tie-break in CompareResults. It is built
            /// only from the counting events.
            /// </summary>
            internal ResultForCombination TotalInterClubRankingScoreForBestEvents
            {
                get
                {
                    List<ResultForCombination> list = new List<ResultForCombination>();

                    foreach (SeriesResultEvent seriesResultEvent in BestEvents)
                        if (seriesResultEvent.InterClubRankingScore != null)
                            list.Add(seriesResultEvent.InterClubRankingScore);

                    // The second argument to Total is passed as null. Events with no inter-club
                    // team are left out before totalling.
                    return ResultForCombination.Total(list.ToArray(), null);
                }
            }

            /// <summary>
            /// The result helper calls this while setting positions. There is one position per row,
            /// so the options are not needed.
            /// </summary>
            public void SetPosition(Position position, SeriesResultsOptions resultsOptions)
            {
                this.position = position;
            }

            /// <summary>
            /// Returns what SetPosition stored. This is null until the helper has ranked the class.
            /// </summary>
            public Position GetPosition(SeriesResultsOptions resultsOptions)
            {
                return position;
            }

            /// <summary>
            /// Series results are never non-competitive. Non-competitive entries are filtered out
            /// while series results are being built.
            /// </summary>
            public bool AreNonCompetitive(SeriesResultsOptions resultsOptions)
            {
                return false;
            }

            /// <summary>
            /// An ineligible entry reports no result, so the result helper treats it as unplaced.
            /// </summary>
            public bool NoResult(SeriesResultsOptions resultsOptions)
            {
                return !OKOverall;
            }

            /// <summary>
            /// The same value as GetPosition, offered without options for display code.
            /// </summary>
            public Position Position
            {
                get
                {
                    return position;
                }
            }

            private SeriesResultCalculator calculator;
            private ISeriesResultCalculatorClass seriesClass;
            private SeriesEntry entry;
            /// <summary>
            /// One element per calculated event, indexed by 0-based event pointer. Absent events
            /// hold placeholders, never null.
            /// </summary>
            SeriesResultEvent[] allEvents;
            /// <summary>
            /// After the constructor, the counting events in priority order, at most
            /// numEventsToCount long.
            /// </summary>
            SeriesResultEvent[] bestEvents;
            private Position position;
        }

        /// <summary>
        /// A read-only record of one entry at one event. All fields are set only in the
        /// constructor.
        /// </summary>
        public class SeriesResultEvent
        {
            /// <summary>
            /// One entry's outcome at one event. eventPtr is 0-based. seriesScore is null when
            /// nothing was scored, and such an event always sorts after scored events.
            /// </summary>
            internal SeriesResultEvent(int eventPtr,
                bool attended,
                Position eventPosition,
                string eventResult,
                TimeSpan? timeTaken,
                InterClubCalculator.InterClubTrophyResult.InterClubTeam interClubTeam,
                decimal? seriesScore,
                string seriesScoreString)
            {
                this.eventPtr = eventPtr;
                this.attended = attended;
                this.eventPosition = eventPosition;
                this.eventResult = eventResult;
                this.timeTaken = timeTaken;
                this.interClubTeam = interClubTeam;
                this.seriesScore = seriesScore;
                this.seriesScoreString = seriesScoreString;
            }

            public int EventPtr { get { return eventPtr; } }
            public bool Attended { get { return attended; } }
            public Position EventPosition { get { return eventPosition; } }
            public string EventResult { get { return eventResult; } }
            public TimeSpan? TimeTaken { get { return timeTaken; } }
            internal InterClubCalculator.InterClubTrophyResult.InterClubTeam InterClubTeam { get { return interClubTeam; } }

            /// <summary>
            /// Worked out on every access from the team, so nothing is cached.
            /// </summary>
            internal ResultForCombination InterClubRankingScore
            {
                get
                {
                    // Only inter-club series results carry a team, so the ranking score is null
                    // for other classes.
                    if (interClubTeam == null)
                        return null;

                    // The argument 0 is passed as shown. The result may be null if the team has
                    // none.
                    return interClubTeam.ScoreForNumScorers(0);
                }
            }

            /// <summary>
            /// When built by FinaliseSeriesScore, this already includes the event multiplier, the
            /// rounding and the bonus.
            /// </summary>
            public decimal? SeriesScore { get { return seriesScore; } }
            /// <summary>
            /// Shows the rounded base score and any bonus separately, for example "91+5". It is
            /// empty for absent and non-competitive events.
            /// </summary>
            public string SeriesScoreString { get { return seriesScoreString; } }

            /// <summary>
            /// A 0-based index into the calculator's Events array.
            /// </summary>
            private int eventPtr;
            private bool attended;
            private Position eventPosition;
            private string eventResult;
            private TimeSpan? timeTaken;
            private InterClubCalculator.InterClubTrophyResult.InterClubTeam interClubTeam;
            private decimal? seriesScore;
            private string seriesScoreString;
        }

        /// <summary>
        /// Has no members, because SeriesResultTemp ranking needs no settings. It only fills the
        /// options slot of the generic ResultHelper.
        /// </summary>
        private class SeriesResultTempResultsOptions : IResultsOptions
        {
        }

        /// <summary>
        /// Holds an event result for one competitor or entry before series scoring. Positions can
        /// be reallocated after eligibility filtering, while originalPosition keeps the event's own
        /// placing.
        /// </summary>
        private class SeriesResultTemp : IResult<SeriesResultTempResultsOptions>
        {
            /// <summary>
            /// Orders by the event's original position, with placed results before unplaced ones.
            /// It is used to re-rank the results left after filtering.
            /// </summary>
            public static int Compare(SeriesResultTemp x, SeriesResultTemp y, SeriesResultTempResultsOptions resultsOptions, bool compareForEquals)
            {
                // Two unplaced results are equal, so neither moves ahead of the other.
                if (!x.originalPosition.GotResult && !y.originalPosition.GotResult)
                    return 0;

                if (x.originalPosition.GotResult && !y.originalPosition.GotResult)
                    return -1;

                if (!x.originalPosition.GotResult && y.originalPosition.GotResult)
                    return 1;

                // A lower ordinal ranks first. Example: after one result is filtered out,
                // originals 1, 3 and 4 stay in that order for the helper to reallocate.
                return x.originalPosition.PositionOrdinal.CompareTo(y.originalPosition.PositionOrdinal);
            }

            /// <summary>
            /// Built for one entry's result in one class or course. courseClass records which class
            /// or course the entry was found under, and the course-class winner tracking uses it.
            /// </summary>
            public SeriesResultTemp(ICourseClass courseClass, EntryEvent eventResult, bool handicap)
            {
                this.courseClass = courseClass;
                entry = eventResult.Entry;
                // Competitiveness is taken with the Series flag, so an entry can be competitive in
                // the event yet non-competitive for the series.
                nonCompetitive = !eventResult.GetCompetitive(CompetitiveFlags.Series);
                // Kept untouched, even after reallocation, so that PositionForPositionTable can
                // still return the event's own placing.
                originalPosition = eventResult.Position;
                GetManualBonuses(eventResult);

                // A combination result is only taken when the entry was placed. Unplaced entries
                // keep a null one.
                if (eventResult.Position != null && eventResult.Position.GotResult)
                    resultForCombination = eventResult.ResultForCombination(handicap);

                // The course is used for the course winner, the course average and the
                // ResultMethod choice in ratio scoring.
                courseForRepresentation = eventResult.Class.Course;
            }

            /// <summary>
            /// Combined-event constructor. There is no course class here, and nonCompetitive stays
            /// false.
            /// </summary>
            public SeriesResultTemp(CombinedEventResult combinedEventResult, bool handicap)
            {
                // courseClass stays null for combined results, so they never feed the course-class
                // winners used by WinnerCourseClass.
                entry = combinedEventResult.Entry;
                originalPosition = combinedEventResult.Position;

                // Bonus adjustments are added up over every underlying event entry of the combined
                // event, not just one.
                foreach (Event ev in combinedEventResult.CombinedEventClass.CombinedEvent.Events)
                    foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(combinedEventResult.Entry, ev))
                        GetManualBonuses(entryEvent);

                // The second argument is the number of event details in the combined class, passed
                // as shown.
                resultForCombination = combinedEventResult.OverallResultInternal(handicap, combinedEventResult.CombinedEventClass.EventDetails.Length);
                // The combined class supplies the course used for representation, so course
                // winners and averages still work for combined results.
                courseForRepresentation = combinedEventResult.CombinedEventClass.CourseForRepresentation;
            }

            /// <summary>
            /// Adds to bonusScore instead of replacing it, so repeated calls for several underlying
            /// entries add up.
            /// </summary>
            private void GetManualBonuses(EntryEvent entryEvent)
            {
                // Only a decimal manual value counts. Any other value type under this key is
                // ignored.
                if (entryEvent.GetManualValue("SeriesScoreAdjust") is ManualValue.ManualValueDecimal bonus)
                    bonusScore += bonus.Value;
            }

            public Entry Entry { get { return entry; } }

            /// <summary>
            /// Set from the Series competitiveness flag in the per-event constructor. It stays
            /// false for combined results.
            /// </summary>
            public bool NonCompetitive { get { return nonCompetitive; } }

            /// <summary>
            /// Prefers the position reallocated after filtering, and falls back to the event
            /// position when none was set.
            /// </summary>
            public Position PositionForEventResult
            {
                get
                {
                    if (reallocatedPosition != null)
                        return reallocatedPosition;

                    return originalPosition;
                }
            }
            /// <summary>
            /// Position tables use the reallocated position only when asked for a position within
            /// the selection. Otherwise the event's own position applies.
            /// </summary>
            public Position PositionForPositionTable(PositionType positionType)
            {
                if (reallocatedPosition != null && positionType == PositionType.PositionWithinSelection)
                    return reallocatedPosition;

                return originalPosition;
            }

            public ResultForCombination ResultForCombination { get { return resultForCombination; } }
            public Course CourseForRepresentation { get { return courseForRepresentation; } }
            public ICourseClass CourseClass { get { return courseClass; } }

            /// <summary>
            /// The result helper calls this during re-ranking. Only reallocatedPosition changes,
            /// and originalPosition is kept.
            /// </summary>
            public void SetPosition(Position position, SeriesResultTempResultsOptions resultsOptions)
            {
                reallocatedPosition = position;
            }

            /// <summary>
            /// Lets the result helper leave non-competitive entries out of the reallocated
            /// positions.
            /// </summary>
            public bool AreNonCompetitive(SeriesResultTempResultsOptions resultsOptions)
            {
                return NonCompetitive;
            }

            /// <summary>
            /// A null or unplaced original position means no result, so the helper does not give it
            /// a reallocated place.
            /// </summary>
            public bool NoResult(SeriesResultTempResultsOptions resultsOptions)
            {
                return originalPosition == null || !originalPosition.GotResult;
            }

            /// <summary>
            /// The sum of every SeriesScoreAdjust value read for this result. It is 0 when none was
            /// found.
            /// </summary>
            public decimal BonusScore { get { return bonusScore; } }

            private Entry entry;
            private bool nonCompetitive;
            /// <summary>
            /// Can be null, which NoResult and the combined-result path both allow for.
            /// </summary>
            private Position originalPosition;
            /// <summary>
            /// Null unless eligibility filtering removed results and re-ranking ran.
            /// </summary>
            private Position reallocatedPosition;
            private ResultForCombination resultForCombination;
            private Course courseForRepresentation;
            private ICourseClass courseClass;
            private decimal bonusScore;
        }

        /// <summary>
        /// Tells a club which event it is being ranked for, since one SeriesResultTempClub holds
        /// its members' results and positions for every event.
        /// </summary>
        private class SeriesResultTempClubResultsOptions : IResultsOptions
        {
            public SeriesResultTempClubResultsOptions(int eventPtr, SeriesResultsOptions seriesResultsOptions)
            {
                EventPtr = eventPtr;
                SeriesResultsOptions = seriesResultsOptions;
            }

            public int EventPtr { get; private set; }
            public SeriesResultsOptions SeriesResultsOptions { get; private set; }
        }

        /// <summary>
        /// Club team score for each event, built from the member entries' event scores. There is
        /// one position per event, because clubs are re-ranked separately for each event.
        /// </summary>
        private class SeriesResultTempClub : IResult<SeriesResultTempClubResultsOptions>
        {
            /// <summary>
            /// Higher club score ranks first, whether it is a total or an average.
            /// </summary>
            public static int Compare(SeriesResultTempClub x, SeriesResultTempClub y, SeriesResultTempClubResultsOptions resultsOptions, bool compareForEquals)
            {
                // Each call works out the counting scores again from the members' results at
                // resultsOptions.EventPtr.
                return -x.Score(resultsOptions).CompareTo(y.Score(resultsOptions));
            }

            /// <summary>
            /// positions has one slot per calculated event, so SetPosition can index it directly by
            /// EventPtr.
            /// </summary>
            public SeriesResultTempClub(SeriesResultCalculator calculator, SeriesResultCalculatorConfig.SeriesResultCalculatorClub config, string clubName)
            {
                this.calculator = calculator;
                this.config = config;
                this.clubName = clubName;
                this.positions = new Position[calculator.Events.Length];
            }

            public string ClubName { get { return clubName; } }

            /// <summary>
            /// Takes one member entry's allEvents array, indexed by event pointer. A club keeps one
            /// array per member entry.
            /// </summary>
            public void AddResult(SeriesResultEvent[] allEvents)
            {
                results.Add(allEvents);
            }

            /// <summary>
            /// Stores the position in the slot for the event being ranked, so each event's ranking
            /// leaves the others alone.
            /// </summary>
            public void SetPosition(Position position, SeriesResultTempClubResultsOptions resultsOptions)
            {
                positions[resultsOptions.EventPtr] = position;
            }

            public Position GetPosition(SeriesResultTempClubResultsOptions resultsOptions)
            {
                return positions[resultsOptions.EventPtr];
            }

            /// <summary>
            /// Clubs are never non-competitive, so every club takes part in each event's ranking.
            /// </summary>
            public bool AreNonCompetitive(SeriesResultTempClubResultsOptions resultsOptions)
            {
                return false;
            }

            /// <summary>
            /// A club treated as not attending, for example an incomplete team, reports no result
            /// and is left unplaced for that event.
            /// </summary>
            public bool NoResult(SeriesResultTempClubResultsOptions resultsOptions)
            {
                return !Attended(resultsOptions);
            }

            /// <summary>
            /// Takes each member's result at this event, sorts it best first, and keeps scored
            /// results among the top BestN. An unscored result inside the top BestN uses up a slot,
            /// because the loop bound is BestN and not the number of scored results.
            /// </summary>
            private SeriesResultEvent[] CountingScores(SeriesResultTempClubResultsOptions resultsOptions)
            {
                // One slot per member entry, each holding that member's result at the event.
                SeriesResultEvent[] allScores = new SeriesResultEvent[results.Count];

                for (int ptr = 0; ptr < allScores.Length; ptr++)
                    allScores[ptr] = results[ptr][resultsOptions.EventPtr];

                // Sorted best first with the calculator's event comparator, so unscored members
                // fall to the end.
                Array.Sort(allScores, (x, y) => calculator.CompareEventResults(x, y, resultsOptions.SeriesResultsOptions));
                List<SeriesResultEvent> list = new List<SeriesResultEvent>();

                // Example: BestN 3 with member scores 80, 70 and none keeps 80 and 70, so only two
                // scores count.
                for (int ptr = 0; ptr < Math.Min(allScores.Length, config.BestN); ptr++)
                    if (allScores[ptr].SeriesScore != null)
                        list.Add(allScores[ptr]);

                return list.ToArray();
            }

            /// <summary>
            /// Example: BestN 3 with only two scoring members means that, with
            /// ExcludeIncompleteTeams, the club is treated as absent from that event.
            /// </summary>
            public bool Attended(SeriesResultTempClubResultsOptions resultsOptions)
            {
                // With ExcludeIncompleteTeams, a club that has fewer than BestN scoring members at
                // an event counts as not attending. Otherwise a club always attends.
                return !config.ExcludeIncompleteTeams || !(CountingScores(resultsOptions).Length < config.BestN);
            }

            public decimal Score(SeriesResultTempClubResultsOptions resultsOptions)
            {
                SeriesResultEvent[] scores = CountingScores(resultsOptions);
                decimal ret = 0.0m;

                // .Value is safe to read because CountingScores keeps only non-null scores.
                foreach (SeriesResultEvent score in scores)
                    ret += score.SeriesScore.Value;

                // ScoreType decides whether the summed counting scores are returned as they are or
                // averaged.
                switch (config.ScoreType)
                {
                    case SeriesResultCalculatorConfig.SeriesResultCalculatorClubScoreType.Total:
                        return ret;

                    case SeriesResultCalculatorConfig.SeriesResultCalculatorClubScoreType.Average:
                        // An average over no scores returns 0 so that it never divides by zero.
                        if (scores.Length == 0)
                            return 0.0m;

                        // Example: counting scores 80 and 70 give an average of 75.
                        return ret / scores.Length;

                    default:
                        // Any other enum value stops the calculation with
                        // InvalidOperationException.
                        throw new InvalidOperationException("Unknown score type: " + config.ScoreType.ToString());
                }
            }

            private SeriesResultCalculator calculator;
            private SeriesResultCalculatorConfig.SeriesResultCalculatorClub config;
            private string clubName;
            /// <summary>
            /// One allEvents array per member entry, added through AddResult while ResultsInternal
            /// walks the class's entries.
            /// </summary>
            private List<SeriesResultEvent[]> results = new List<SeriesResultEvent[]>();
            /// <summary>
            /// Filled per event by SetPosition while clubs are ranked event by event.
            /// </summary>
            private Position[] positions;
        }

        /// <summary>
        /// The identity used to link one competitor, team or club across events. It is matched by
        /// membership numbers and, for club classes, by club name.
        /// </summary>
        public class SeriesEntry
        {
            /// <summary>
            /// Handles null on either side before calling Equals, so comparing with null never
            /// dereferences.
            /// </summary>
            public static bool operator ==(SeriesEntry x, SeriesEntry y)
            {
                if (ReferenceEquals(x, y))
                    return true;

                // Casting to object makes these null checks compare references, so they do not
                // call this operator again.
                if (((object)x == null) || ((object)y == null))
                    return false;

                return x.Equals(y);
            }

            public static bool operator !=(SeriesEntry x, SeriesEntry y)
            {
                return !(x == y);
            }

            /// <summary>
            /// Initialised before the constructor body runs, so AddRange always has a list to fill.
            /// </summary>
            private List<CaseInsensitiveString> memberNos = new List<CaseInsensitiveString>();

            /// <summary>
            /// memberNos is a params array. Club and inter-club entries are created with none, so
            /// it is empty for them.
            /// </summary>
            public SeriesEntry(ISeriesResultCalculatorClass seriesClass, string nameForDisplay, string club, string country, string category, Gender? gender, Constants.Date? dob, params CaseInsensitiveString[] memberNos)
            {
                this.seriesClass = seriesClass;
                this.nameForDisplay = nameForDisplay;
                this.club = club;
                this.country = country;
                this.category = category;
                this.gender = gender;
                this.dob = dob;
                // AddRange copies the elements, so later changes to the caller's array do not
                // reach this entry.
                this.memberNos.AddRange(memberNos);
            }

            public string NameForDisplay { get { return nameForDisplay; } }
            public string Club { get { return club; } }
            public string Country { get { return country; } }
            public string Category { get { return category; } }
            public Gender? Gender { get { return gender; } }
            public Constants.Date? DateOfBirth { get { return dob; } }
            /// <summary>
            /// Returns a new array each time, so callers cannot change the entry's numbers.
            /// </summary>
            public CaseInsensitiveString[] MemberNos { get { return memberNos.ToArray(); } }

            /// <summary>
            /// An entry with no member numbers at all counts as all set, because the loop finds
            /// nothing blank.
            /// </summary>
            private bool MembershipNumbersAllSet
            {
                get
                {
                    // Checks each number's Value. One null or empty value is enough to make the
                    // entry match only by reference.
                    foreach (CaseInsensitiveString memberNo in MemberNos)
                        if (string.IsNullOrEmpty(memberNo.Value))
                            return false;

                    return true;
                }
            }

            /// <summary>
            /// True only for standard classes with club results. In those classes two entries with
            /// the same numbers but different clubs are different entries.
            /// </summary>
            private bool ClubMustMatch
            {
                get
                {
                    return (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorClass) &&
                        ((SeriesResultCalculatorConfig.SeriesResultCalculatorClass)seriesClass).SeriesResultCalculatorClub != null;
                }
            }

            /// <summary>
            /// For non-SeriesEntry objects this falls back to reference equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is SeriesEntry)
                    return Equals((SeriesEntry)obj);

                return base.Equals(obj);
            }

            /// <summary>
            /// When every membership number is set, two entries are equal if they hold the same set
            /// of numbers, in any order and case-insensitively. When any number is blank, an entry
            /// equals only itself. If the class has club results, the clubs must also match.
            /// </summary>
            public bool Equals(SeriesEntry other)
            {
                // Starts false, so entries whose blank-number state differs stay unequal.
                bool ret = false;

                // An entry with all numbers set never equals one with a blank number, even if the
                // numbers that are set agree.
                if (MembershipNumbersAllSet == other.MembershipNumbersAllSet)
                {
                    if (!MembershipNumbersAllSet)
                        ret = ReferenceEquals(this, other);
                    else if (other.memberNos.Count == memberNos.Count)
                    {
                        // Starts true and is cleared by the first number in other that this entry
                        // lacks. Contains relies on CaseInsensitiveString's own equality.
                        ret = true;

                        foreach (CaseInsensitiveString memberNo in other.memberNos)
                        {
                            if (!memberNos.Contains(memberNo))
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }

                // String != is ordinal and case-sensitive. Example: clubs "North" and "north" make
                // two otherwise equal entries differ.
                if (ClubMustMatch && Club != other.Club)
                    ret = false;

                return ret;
            }

            /// <summary>
            /// XOR of the member number hashes is independent of order, which matches the
            /// order-free comparison in Equals. Club is mixed in only when ClubMustMatch, so equal
            /// entries always hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                // Starts at 0, so an entry with no numbers and no club mixed in hashes to 0.
                int ret = 0;

                foreach (CaseInsensitiveString memberNo in memberNos)
                    ret ^= memberNo.GetHashCode();

                // A null or empty club adds nothing to the hash.
                if (ClubMustMatch && !string.IsNullOrEmpty(Club))
                    ret ^= Club.GetHashCode();

                return ret;
            }

            /// <summary>
            /// Used only by ClubMustMatch, to decide whether the club takes part in equality and
            /// hashing.
            /// </summary>
            private ISeriesResultCalculatorClass seriesClass;
            private string nameForDisplay;
            private string club;
            private string country;
            private string category;
            private Gender? gender;
            private Constants.Date? dob;
        }

        /// <summary>
        /// The public path runs full validation, including the validate-only results pass.
        /// </summary>
        public SeriesResultCalculator(Base.Application application, Event eventObj)
            : this(application, eventObj, false)
        {
        }

        /// <summary>
        /// Validates the configuration and builds the list of events from the start of the series
        /// up to and including eventObj. With basicValidationOnly the full results pass is skipped,
        /// which is used by UseCombinedEventResult.
        /// </summary>
        private SeriesResultCalculator(Base.Application application, Event eventObj, bool basicValidationOnly)
        {
            this.application = application;
            // The combined event of the focus event. Its category type, club type, country setting
            // and competitor limit apply across the whole calculation.
            combinedEventInFocus = eventObj.CombinedEvent;

            // Every check adds to this list instead of throwing, so one construction reports every
            // problem it finds.
            List<string> errors = new List<string>();

            // With no series name or raw config, nothing else is set, and only configErrors is
            // assigned below.
            if (string.IsNullOrEmpty(eventObj.SeriesName) || string.IsNullOrEmpty(eventObj.SeriesConfigRaw))
                errors.Add("Event is not in a series or does not have series config.");
            else
            {
                // Keeps the whole series, including events after eventObj, so EventName can label
                // events that are not calculated yet.
                wholeSeries = CombinedEvent.GetSeries(eventObj);
                List<Event> eventsList = new List<Event>();

                // Series events are taken in order and collection stops at eventObj, so later
                // events are never included.
                foreach (Event tryFind in wholeSeries)
                {
                    // The event is added before the comparison, so eventObj itself is included. If
                    // eventObj is not found, every series event is collected.
                    eventsList.Add(tryFind);

                    if (tryFind == eventObj)
                        break;
                }

                events = eventsList.ToArray();
                // Defaults to false for every event. It is overridden below by per-event config.
                useCombinedEventResults = new bool[events.Length];

                // Every collected event is checked, and each one that fails gets its own message.
                foreach (Event tryFind in events)
                {
                    if (!EntryEvent.ValidateResultSerialisation(tryFind))
                        errors.Add(tryFind.Name + " requires a recalculation because they were calculated in an older version of the software.");
                }

                // The configuration comes from the focus event, so the latest event's config
                // governs the whole calculation.
                config = eventObj.SeriesConfig;

                if (config == null)
                    errors.Add("Cannot deserialise series configuration.");
                else if (config.SeriesResultCalculatorClass == null && config.SeriesResultCalculatorInterClub == null)
                    errors.Add("Series configuration has no defined classes.");
                else
                {
                    // One check per calculated event, with errors labelled by the 1-based event
                    // number.
                    for (int ptr = 0; ptr < events.Length; ptr++)
                    {
                        // Every event must define the configured membership type identically,
                        // otherwise member numbers could not link one entry across events.
                        MembershipTypeConfig.MembershipTypeConfig find = Array.Find(events[ptr].CombinedEvent.MembershipTypes, findMembershipType => findMembershipType.Name == config.MembershipType);

                        // The first event that has the type becomes the reference, and each later
                        // event is compared against it.
                        if (find == null)
                            errors.Add("Membership type " + config.MembershipType + " does not exist in event " + (ptr + 1).ToString());
                        else if (membershipTypeToLink == null)
                            membershipTypeToLink = find;
                        else if (!MembershipTypeHelper.AreEqual(find, membershipTypeToLink))
                            errors.Add("Membership type " + config.MembershipType + " does not exactly match in event " + (ptr + 1).ToString());
                    }

                    // Builds a fixed-point format. Example: DecimalPlaces 2 gives "#0.00", so 3.5
                    // shows as "3.50".
                    formatString = "#0";

                    // With DecimalPlaces 0 the format stays "#0", so scores show as whole numbers.
                    if (config.DecimalPlaces > 0)
                    {
                        formatString += ".";

                        for (int ptr = 0; ptr < config.DecimalPlaces; ptr++)
                            formatString += "0";
                    }

                    // Classes builds a new array on each call, so it is taken once for this loop.
                    ISeriesResultCalculatorClass[] classes = Classes;

                    foreach (ISeriesResultCalculatorClass seriesClass in classes)
                    {
                        for (int eventPtr = 0; eventPtr < events.Length; eventPtr++)
                        {
                            // Follows the class-event, class, then series precedence of
                            // GetScoreMethod. Null here means no method is defined at any level.
                            SeriesResultCalculatorConfig.SeriesResultCalculatorScoreMethod scoreMethod = GetScoreMethod(seriesClass, eventPtr);

                            if (scoreMethod == null)
                                errors.Add("No score method defined for " + seriesClass.Name + " in event " + (eventPtr + 1).ToString());
                        }

                        // MinEvents is judged against the season length, so one must be configured
                        // through event numbers.
                        if (config.MinEvents != null)
                        {
                            int? totalNumEventsWholeSeries = GetTotalNumEventsWholeSeries(seriesClass);

                            // Example: a 5-event season with MinEvents 5 is rejected, while a
                            // 6-event season is accepted.
                            if (totalNumEventsWholeSeries == null)
                                errors.Add("Min events is defined but " + seriesClass.Name + " does not specify how many events there are.");
                            else if (totalNumEventsWholeSeries.Value <= config.MinEvents.Value)
                                errors.Add("Min events is " + config.MinEvents.Value.ToString() + " but " + seriesClass.Name + " only has " + totalNumEventsWholeSeries.Value.ToString() + " events.");
                        }

                        if (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorClass)
                        {
                            SeriesResultCalculatorConfig.SeriesResultCalculatorClass calcClass = seriesClass as SeriesResultCalculatorConfig.SeriesResultCalculatorClass;

                            // Club results group entries by club, so a Club Type is required. One
                            // message is added per calculated event.
                            if (calcClass.SeriesResultCalculatorClub != null)
                            {
                                for (int ptr = 0; ptr < events.Length; ptr++)
                                {
                                    if (eventObj.CombinedEvent.ClubType == null)
                                        errors.Add("Cannot do club results with no Club Type in event " + (ptr + 1).ToString());
                                }
                            }

                            // Competitor eligibility filters single competitors, so it is allowed
                            // only when entries are split per competitor.
                            if (calcClass.CompetitorEligibility != null && !calcClass.SplitEntry)
                                errors.Add("Cannot have competitor eligibility if not split entry!");
                        }

                        // Inter-club classes need a calculator for each event, built once even
                        // when there are several inter-club classes.
                        if (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub)
                        {
                            // Inter-club calculators are shared by every inter-club class and are
                            // built once, one per event.
                            if (interClubCalculators == null)
                            {
                                interClubCalculators = new InterClubCalculator[events.Length];

                                for (int ptr = 0; ptr < events.Length; ptr++)
                                {
                                    if (eventObj.CombinedEvent.ClubType == null)
                                        errors.Add("Cannot do club results with no Club Type in event " + (ptr + 1).ToString());

                                    // Each event gets its own InterClubCalculator, and its config
                                    // errors are prefixed with the 1-based event number.
                                    interClubCalculators[ptr] = new InterClubCalculator(events[ptr]);

                                    foreach (string error in interClubCalculators[ptr].ConfigErrors)
                                        errors.Add("Inter-Club config error in event " + (ptr + 1).ToString() + ": " + error);
                                }
                            }

                            // Each event's score method is checked, because a class-event entry
                            // can override the class default for that event.
                            for (int eventPtr = 0; eventPtr < events.Length; eventPtr++)
                            {
                                SeriesResultCalculatorConfig.SeriesResultCalculatorScoreMethod scoreMethod = GetScoreMethod(seriesClass, eventPtr);

                                if (scoreMethod != null && scoreMethod.Item is SeriesResultCalculatorConfig.SeriesResultCalculatorScoreRatio)
                                    errors.Add("Series Inter-Club does not support Score Ratio currently.");
                            }
                        }
                    }

                    // The global per-event config sets combined-event use here, and multipliers,
                    // labels and must-count flags elsewhere.
                    if (config.SeriesResultCalculatorEvent != null)
                    {
                        List<int> eventNos = new List<int>();

                        foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEvent seriesResultCalculatorEvent in config.SeriesResultCalculatorEvent)
                        {
                            // A repeated event number is reported, and the first entry's setting
                            // is kept.
                            if (eventNos.Contains(seriesResultCalculatorEvent.EventNumber))
                                errors.Add("Event number " + seriesResultCalculatorEvent.EventNumber.ToString() + " is specified more than once.");
                            else
                            {
                                eventNos.Add(seriesResultCalculatorEvent.EventNumber);

                                // EventNumber is 1-based, and the array is indexed from 0.
                                int ptr = seriesResultCalculatorEvent.EventNumber - 1;

                                // Event numbers past the events calculated so far are accepted but
                                // have no effect.
                                if (ptr < useCombinedEventResults.Length)
                                    useCombinedEventResults[ptr] = seriesResultCalculatorEvent.UseCombinedEventResult;
                            }
                        }
                    }

                    // In full mode a validate-only results pass runs, so lookup and consistency
                    // errors surface without computing scores.
                    if (!basicValidationOnly)
                        errors.AddRange(ResultsInternal(true));
                }
            }

            // Assigned on every path, so ConfigErrors is never null once construction finishes.
            configErrors = errors.ToArray();
        }

        /// <summary>
        /// Each call creates a new ProcessingResult and replaces the one before. Errors from the
        /// full pass go there, not into ConfigErrors.
        /// </summary>
        public void RefreshResults()
        {
            // The new ProcessingResult is bound to the application given to the constructor.
            processingResult = new Base.ProcessingResult(application, "Series Result Calculation");

            foreach(string error in ResultsInternal(false))
                processingResult.AddError(error);
        }

        /// <summary>
        /// One result helper per class. SeriesResults reuses it for ReturnTopN after a pass.
        /// </summary>
        Dictionary<ISeriesResultCalculatorClass, ResultHelperWithTopN<SeriesResult, SeriesResultsOptions>> resultHelpers = new Dictionary<ISeriesResultCalculatorClass, ResultHelperWithTopN<SeriesResult, SeriesResultsOptions>>();
        /// <summary>
        /// Reassigned on every pass. Only direct class and course lookups add to it.
        /// </summary>
        List<Class>[] classesInvolvedInSeriesPerEvent;

        /// <summary>
        /// Rebuilds every class's standings from scratch. It gathers per-event results per class,
        /// records winners, course averages and inter-club teams, scores each event, adds up
        /// counting events and ranks. With validateOnly, lookups and checks run but no event
        /// results are fetched.
        /// </summary>
        private string[] ResultsInternal(bool validateOnly)
        {
            // Collects errors from every class and event, so one pass reports everything it finds.
            List<string> errors = new List<string>();

            // Both caches are cleared first so that a validation pass never leaves stale standings
            // behind.
            resultHelpers.Clear();
            classesToSortedResults.Clear();

            // One list per calculated event, for ClassInvolvedInSeries.
            classesInvolvedInSeriesPerEvent = new List<Class>[events.Length];
            // Every class is seeded with null, so later indexer reads never miss a key.
            Dictionary<ISeriesResultCalculatorClass, bool?> interClubHighestWins = new Dictionary<ISeriesResultCalculatorClass, bool?>();

            foreach (ISeriesResultCalculatorClass seriesClass in Classes)
                interClubHighestWins.Add(seriesClass, null);

            // Get competition results per event
            Dictionary<ISeriesResultCalculatorClass, Dictionary<SeriesEntry, SeriesResultTemp>>[] eventResults = new Dictionary<ISeriesResultCalculatorClass, Dictionary<SeriesEntry, SeriesResultTemp>>[events.Length];
            // The best result per series class at each event. It stays null until a result with a
            // course is seen.
            Dictionary<ISeriesResultCalculatorClass, ResultForCombination>[] winnerClass = new Dictionary<ISeriesResultCalculatorClass, ResultForCombination>[events.Length];
            // The best result per course at each event, used by the WinnerCourse ratio.
            Dictionary<Course, ResultForCombination>[] winnerCourse = new Dictionary<Course, ResultForCombination>[events.Length];
            // The best result per course class at each event, used by the WinnerCourseClass
            // time-behind base.
            Dictionary<ICourseClass, ResultForCombination>[] winnerCourseClass = new Dictionary<ICourseClass, ResultForCombination>[events.Length];
            // Every result per course at each event, kept to build the AverageCourse base.
            Dictionary<Course, List<ResultForCombination>>[] participantsCourse = new Dictionary<Course, List<ResultForCombination>>[events.Length];
            // Inter-club teams per class at each event. A class has an entry only when that
            // event's calculator had results.
            Dictionary<ISeriesResultCalculatorClass, List<InterClubCalculator.InterClubTrophyResult.InterClubTeam>>[] interClubPerEvent = new Dictionary<ISeriesResultCalculatorClass, List<InterClubCalculator.InterClubTrophyResult.InterClubTeam>>[events.Length];

            // The per-event dictionaries are built fresh here, so nothing carries over between
            // passes.
            for (int eventPtr = 0; eventPtr < events.Length; eventPtr++)
            {
                classesInvolvedInSeriesPerEvent[eventPtr] = new List<Class>();
                eventResults[eventPtr] = new Dictionary<ISeriesResultCalculatorClass, Dictionary<SeriesEntry, SeriesResultTemp>>();
                winnerClass[eventPtr] = new Dictionary<ISeriesResultCalculatorClass, ResultForCombination>();
                winnerCourse[eventPtr] = new Dictionary<Course, ResultForCombination>();
                winnerCourseClass[eventPtr] = new Dictionary<ICourseClass, ResultForCombination>();
                participantsCourse[eventPtr] = new Dictionary<Course, List<ResultForCombination>>();
                interClubPerEvent[eventPtr] = new Dictionary<ISeriesResultCalculatorClass, List<InterClubCalculator.InterClubTrophyResult.InterClubTeam>>();

                foreach (ISeriesResultCalculatorClass seriesClass in Classes)
                {
                    // Every class gets a dictionary even when the event is excluded, so later
                    // reads by [eventPtr][seriesClass] always find one.
                    eventResults[eventPtr].Add(seriesClass, new Dictionary<SeriesEntry, SeriesResultTemp>());
                    winnerClass[eventPtr].Add(seriesClass, null);
                    List<string> classOrCourses = new List<string>();
                    // Events are included by default unless the class's event entry says
                    // otherwise.
                    bool includeEvent = true;
                    bool seenInConfig = false;

                    if (seriesClass.SeriesResultCalculatorClassEvent != null)
                    {
                        foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorClassEvent seriesResultCalculatorClassEvent in seriesClass.SeriesResultCalculatorClassEvent)
                        {
                            if (seriesResultCalculatorClassEvent.EventNumber == eventPtr + 1)
                            {
                                // Each event number may appear only once per class. Later
                                // duplicates are reported and ignored.
                                if (seenInConfig)
                                    errors.Add("Event number " + seriesResultCalculatorClassEvent.EventNumber + " is specified more than once within " + seriesClass.Name + ".");
                                else
                                {
                                    seenInConfig = true;
                                    // Only the first matching event entry sets inclusion and
                                    // names.
                                    includeEvent = seriesResultCalculatorClassEvent.IncludeEvent;

                                    // ClassName goes in first. Course-class names follow, and
                                    // duplicates among them are skipped.
                                    if (!string.IsNullOrEmpty(seriesResultCalculatorClassEvent.ClassName))
                                        classOrCourses.Add(seriesResultCalculatorClassEvent.ClassName);

                                    if (seriesResultCalculatorClassEvent.CourseClass != null)
                                    {
                                        foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorClassEventCourseClass toAdd in seriesResultCalculatorClassEvent.CourseClass)
                                        {
                                            if (!classOrCourses.Contains(toAdd.Name))
                                                classOrCourses.Add(toAdd.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // With no explicit class or course names, a class or course named like the
                    // series class is used.
                    if (classOrCourses.Count == 0)
                        classOrCourses.Add(seriesClass.Name);

                    // An excluded event leaves the class's result dictionary empty, so every entry
                    // counts as absent there.
                    if (includeEvent)
                    {
                        if (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorClass)
                        {
                            SeriesResultCalculatorConfig.SeriesResultCalculatorClass calcClass = seriesClass as SeriesResultCalculatorConfig.SeriesResultCalculatorClass;

                            // Stays null when the class has no eligibility letter or the letter is
                            // not found, so then no entry is filtered by it.
                            EligibilityConfig.EligibilityField entryEligibility = null;

                            if (calcClass.Eligibility != null)
                            {
                                // An eligibility filter needs eligibility fields defined on the
                                // event's combined event.
                                if (events[eventPtr].CombinedEvent.Eligibility.Length == 0)
                                    errors.Add("Cannot have eligibility filter without eligibility on the event.");
                                else
                                {
                                    // The first field whose letter matches is used.
                                    foreach (EligibilityConfig.EligibilityField entryFieldTry in events[eventPtr].CombinedEvent.Eligibility)
                                    {
                                        if (entryFieldTry.Letter == calcClass.Eligibility.Letter)
                                        {
                                            entryEligibility = entryFieldTry;
                                            break;
                                        }
                                    }

                                    if (entryEligibility == null)
                                        errors.Add("Invalid eligibility: " + calcClass.Eligibility.Letter);
                                }
                            }

                            // Results from every listed name are gathered into one list before
                            // filtering.
                            List<SeriesResultTemp> results = new List<SeriesResultTemp>();

                            // The per-event flag from the constructor decides between
                            // combined-event results and the event's own classes or courses.
                            if (useCombinedEventResults[eventPtr])
                            {
                                foreach(string res in classOrCourses)
                                {
                                    CombinedEventClass find = null;

                                    // First pass searches one set of combined-event courses and
                                    // classes, second pass the other. The second runs only when
                                    // the first finds nothing.
                                    for (int pass = 0; pass < 2 && find == null; pass++)
                                    {
                                        foreach (CombinedEventClass tryFind in CombinedEventClass.GetCoursesClassesForResults(events[eventPtr], pass > 0).ReturnValue)
                                        {
                                            // Names are matched exactly with string ==, which is
                                            // case-sensitive.
                                            if (tryFind.Name == res)
                                            {
                                                find = tryFind;
                                                break;
                                            }
                                        }
                                    }

                                    if (find == null)
                                        errors.Add("Cannot find Combined Event course/class " + res + " on " + events[eventPtr].Name + ".");
                                    else if (HandicapTypeHelper.HandicapResultsApply(find) == HandicapTypeHelper.HandicapResultType.HandicapOnly && !calcClass.HandicapResults)
                                        errors.Add(res + " on " + events[eventPtr].Name + " is Handicap Results Only but is not specified as HandicapResults in the series configuration.");
                                    else if (!validateOnly)
                                    {
                                        // Copied into a local before use.
                                        CombinedEventClass findLocal = find;
                                        // The arguments are passed as shown, and competitiveness
                                        // is judged with the Series flag.
                                        ReturnValueWithErrors<CombinedEventResult> combinedEventResults = CombinedEventResult.CalcResults(findLocal, null, null, false, calcClass.HandicapResults, null, false, false, null, null, CompetitiveFlags.Series);
                                        // Errors from the combined-event calculation are passed on
                                        // with the series errors.
                                        errors.AddRange(combinedEventResults.Errors);

                                        foreach (CombinedEventResult combinedEventResult in combinedEventResults.ReturnValue)
                                            results.Add(new SeriesResultTemp(combinedEventResult, calcClass.HandicapResults));
                                    }
                                }
                            }
                            else
                            {
                                // The direct path looks up each name as a class first, then as a
                                // course.
                                foreach (string res in classOrCourses)
                                {
                                    ICourseClass ccToAdd = null;

                                    // Try for: Class
                                    Class classTryFind = Class.GetByName(events[eventPtr], res);

                                    // A class takes priority over a course of the same name.
                                    if (classTryFind != null)
                                    {
                                        ccToAdd = classTryFind;

                                        // A class is recorded once per event, however many names
                                        // reach it.
                                        if (!classesInvolvedInSeriesPerEvent[eventPtr].Contains(classTryFind))
                                            classesInvolvedInSeriesPerEvent[eventPtr].Add(classTryFind);
                                    }

                                    // Try for: Course
                                    if (ccToAdd == null)
                                    {
                                        // The course lookup runs only when no class of that name
                                        // exists.
                                        Course courseTryFind = Course.GetByName(events[eventPtr], res);

                                        if (courseTryFind != null)
                                        {
                                            ccToAdd = courseTryFind;

                                            // Finding a course marks every class on it as
                                            // involved.
                                            foreach (Class classInvolvedTryFind in Class.GetClassesForCourse(courseTryFind))
                                            {
                                                if (!classesInvolvedInSeriesPerEvent[eventPtr].Contains(classInvolvedTryFind))
                                                    classesInvolvedInSeriesPerEvent[eventPtr].Add(classInvolvedTryFind);
                                            }
                                        }
                                    }

                                    // A name that matches neither a class nor a course is reported
                                    // and adds no results.
                                    if (ccToAdd == null)
                                        errors.Add("Cannot find course/class " + res + " on " + events[eventPtr].Name + ".");
                                    else if (HandicapTypeHelper.HandicapResultsApply(ccToAdd) == HandicapTypeHelper.HandicapResultType.HandicapOnly && !calcClass.HandicapResults)
                                        errors.Add(res + " on " + events[eventPtr].Name + " is Handicap Results Only but is not specified as HandicapResults in the series configuration.");
                                    else if (!validateOnly)
                                    {
                                        // The full entry list is passed to GetResults and also
                                        // copied, so that entries without a result can be found
                                        // afterwards.
                                        EntryEvent[] entryEventsAll = ccToAdd.GetEntries();
                                        List<EntryEvent> entryEvents = new List<EntryEvent>(entryEventsAll);
                                        ICourseClass ccToAddLocal = ccToAdd;
                                        // The arguments are passed as shown, and competitiveness
                                        // is judged with the Series flag.
                                        EntryEventResults entryEventResults = EntryEvent.GetResults(ccToAddLocal, null, null, null, calcClass.HandicapResults, false, false, null, CalcLegPositions.No, false, false, null, false, false, null, false, null, null, CompetitiveFlags.Series, entryEventsAll);
                                        errors.AddRange(entryEventResults.Errors);

                                        // Entries are removed as they get results, which leaves
                                        // those without a result in entryEvents.
                                        foreach (EntryEvent entryEvent in entryEventResults.ReturnValue)
                                        {
                                            // Every entry with a result is kept here, placed or
                                            // not. Eligibility is decided later.
                                            results.Add(new SeriesResultTemp(ccToAdd, entryEvent, calcClass.HandicapResults));
                                            entryEvents.Remove(entryEvent);
                                        }

                                        // Entries without a result are kept only when they carry a
                                        // nonzero bonus adjustment, so the bonus still reaches the
                                        // series.
                                        foreach (EntryEvent entryEvent in entryEvents)
                                        {
                                            // Entries with no result keep a null combination
                                            // result, so they never feed the winners or averages.
                                            SeriesResultTemp toAdd = new SeriesResultTemp(ccToAdd, entryEvent, calcClass.HandicapResults);

                                            // Example: an entry with no result but a
                                            // SeriesScoreAdjust of 5 is kept, so the bonus can
                                            // still be added.
                                            if (toAdd.BonusScore != 0.0m)
                                                results.Add(toAdd);
                                        }
                                    }
                                }
                            }

                            // Reset per class and event, so a duplicate in one event does not
                            // block the same entry in another.
                            List<SeriesEntry> entriesAdded = new List<SeriesEntry>();
                            // Remembers the count before eligibility filtering, to detect whether
                            // anyone was removed and positions need reallocating.
                            int numResultsWithoutEligiblityFiltering = results.Count;

                            // Iterates a copy because results is modified inside the loop.
                            foreach (SeriesResultTemp competitorResult in results.ToArray())
                            {
                                // The entry is reported but stays in results, so it still feeds
                                // the winner and course tracking below.
                                if (competitorResult.Entry.Competitors.Length == 0)
                                    errors.Add( competitorResult.Entry.NameForDisplay + " on " + events[eventPtr].Name + " does not have any competitors!");
                                else
                                {
                                    // Holds the series entries this result registers: one per
                                    // qualifying competitor when split, or one for the whole
                                    // entry.
                                    List<SeriesEntry> toAdd = new List<SeriesEntry>();

                                    // Entry eligibility uses a letter field on the event. Removing
                                    // the result lowers the count that triggers reallocation.
                                    if (entryEligibility != null && !competitorResult.Entry.GetEligibility(entryEligibility))
                                        results.Remove(competitorResult);

                                    else if (calcClass.EntryEligibility != null && !CheckEntryEligibility(calcClass, events[eventPtr], calcClass.EntryEligibility, errors, competitorResult.Entry))
                                        results.Remove(competitorResult);

                                    else
                                    {
                                        // With no CompetitorEligibility configured, every
                                        // competitor qualifies.
                                        List<Competitor> competitorsToSplitOnIfNecessary = new List<Competitor>();

                                        foreach (Competitor competitor in competitorResult.Entry.Competitors)
                                        {
                                            bool competitorDoesQualify = true;

                                            if (calcClass.CompetitorEligibility != null)
                                                competitorDoesQualify = CheckCompetitorEligibility(calcClass, events[eventPtr], calcClass.CompetitorEligibility, errors, competitor);

                                            if (competitorDoesQualify)
                                                competitorsToSplitOnIfNecessary.Add(competitor);
                                        }

                                        // The entry is dropped from results when no competitor
                                        // qualifies. toAdd stays empty, so nothing is registered.
                                        if (competitorsToSplitOnIfNecessary.Count == 0)
                                            results.Remove(competitorResult);

                                        // Filled only when entries are not split, so that the team
                                        // entry carries all of its qualifying members' numbers.
                                        List<CaseInsensitiveString> memberNumbersToUse = new List<CaseInsensitiveString>();

                                        foreach (Competitor competitor in competitorsToSplitOnIfNecessary)
                                        {
                                            // Numbers are read for the membership type linked in
                                            // the constructor and passed through the helper for
                                            // that type, so every event keys entries the same way.
                                            CaseInsensitiveString memberNo = new CaseInsensitiveString(MembershipTypeHelper.RemoveMembershipLevelFromMembershipNumber(membershipTypeToLink, competitor.GetMembershipNumber(membershipTypeToLink)));

                                            // A missing membership number is reported only for
                                            // competitive results.
                                            if (string.IsNullOrEmpty(memberNo.Value) && !competitorResult.PositionForEventResult.NonCompetitive)
                                                errors.Add(FormatErrorName(competitor, events[eventPtr]) + " does not have a membership number.");

                                            // Without splitting, numbers, blank ones included, go
                                            // into one team entry.
                                            if (!calcClass.SplitEntry)
                                                memberNumbersToUse.Add(memberNo);
                                            else
                                            {
                                                // With split entries, each qualifying competitor
                                                // becomes its own series entry. A blank number is
                                                // kept only when the result is competitive.
                                                if (!string.IsNullOrEmpty(memberNo.Value) || !competitorResult.PositionForEventResult.NonCompetitive)
                                                    toAdd.Add(new SeriesEntry(seriesClass, competitor.NameForDisplay, string.Empty, string.Empty, string.Empty, competitor.Gender, competitor.DateOfBirth, memberNo));
                                            }
                                        }

                                        // The team entry is built once, after all of its
                                        // competitors have been seen.
                                        if (!calcClass.SplitEntry)
                                        {
                                            bool allSet = true;

                                            // A blank number in any member marks the team entry as
                                            // not fully set.
                                            foreach (CaseInsensitiveString memberNoToCheck in memberNumbersToUse.ToArray())
                                            {
                                                if (string.IsNullOrEmpty(memberNoToCheck.Value))
                                                {
                                                    allSet = false;
                                                    break;
                                                }
                                            }

                                            // A team entry with a blank number is still kept when
                                            // the result is competitive. Because of the blank
                                            // number, it then equals only itself.
                                            if (allSet || !competitorResult.PositionForEventResult.NonCompetitive)
                                            {
                                                // Both stay null for team entries, which then get no
                                                // series category recalculation from them.
                                                Gender? gender = null;
                                                Constants.Date? dateOfBirth = null;

                                                // Gender and date of birth are only carried over for
                                                // single-competitor events, since a team has no
                                                // single value.
                                                if (combinedEventInFocus.MaxNumberCompetitors == 1 && competitorResult.Entry.Competitors.Length == 1)
                                                {
                                                    gender = competitorResult.Entry.Competitors[0].Gender;
                                                    dateOfBirth = competitorResult.Entry.Competitors[0].DateOfBirth;
                                                }

                                                // Example: a two-person entry with numbers A and B
                                                // matches an entry with B and A at another event,
                                                // since equality ignores order.
                                                toAdd.Add(new SeriesEntry(seriesClass, competitorResult.Entry.NameForDisplay, competitorResult.Entry.Club, competitorResult.Entry.Country, competitorResult.Entry.Category, gender, dateOfBirth, memberNumbersToUse.ToArray()));
                                            }
                                        }
                                    }

                                    // With split entries, each qualifying competitor is registered
                                    // separately under its own number.
                                    foreach (SeriesEntry competitor in toAdd)
                                    {
                                        // entriesAdded only holds entries already rejected as
                                        // duplicates in this event and class. They are skipped so
                                        // a third occurrence cannot be re-added.
                                        if (!entriesAdded.Contains(competitor))
                                        {
                                            // A second, distinct result for the same series entry
                                            // in one event drops both results and records the
                                            // entry in entriesAdded. Any later occurrence in this
                                            // event is then ignored, so nobody scores from a
                                            // duplicated membership number.
                                            if (eventResults[eventPtr][seriesClass].ContainsKey(competitor))
                                            {
                                                // Example: number 123 appears in two results. The
                                                // first is added, the second removes it and records
                                                // 123, and any third is skipped.
                                                eventResults[eventPtr][seriesClass].Remove(competitor);
                                                entriesAdded.Add(competitor);
                                                errors.Add("Multiple occurrences of membership number(s) " + string.Join("/", competitor.MemberNos.Select(memberNo => memberNo.ToString())) + " on event " + (eventPtr + 1).ToString());
                                            }
                                            else
                                                eventResults[eventPtr][seriesClass].Add(competitor, competitorResult);
                                        }
                                    }
                                }
                            }

                            // Only the results left after filtering take part in reallocation and
                            // winner tracking.
                            SeriesResultTemp[] resultsArr = results.ToArray();

                            //Do the filtered positions if necessary
                            if (numResultsWithoutEligiblityFiltering != resultsArr.Length && classOrCourses.Count == 1)
                            {
                                // With several class or course names, the ordinals come from
                                // different rankings, so no reallocation is done and each result
                                // keeps its event position.
                                ResultHelper<SeriesResultTemp, SeriesResultTempResultsOptions> unfilteredResultHelper = new ResultHelper<SeriesResultTemp, SeriesResultTempResultsOptions>(SeriesResultTemp.Compare, new SeriesResultTempResultsOptions());
                                // Each result's reallocated position is set through
                                // SeriesResultTemp.SetPosition.
                                unfilteredResultHelper.SortAndSetPositions(resultsArr);
                            }

                            foreach (SeriesResultTemp competitorResult in resultsArr)
                            {
                                // Only results with a combination result feed the winners and
                                // averages.
                                if (competitorResult.ResultForCombination != null)
                                {
                                    if (competitorResult.CourseForRepresentation != null)
                                    {
                                        // Tracks the best result for this series class, for each
                                        // course, and for each course class at this event. These
                                        // are the base values for ratio and time-behind scoring.
                                        if (winnerClass[eventPtr][seriesClass] == null || ResultForCombination.CompareByStandardResult(competitorResult.ResultForCombination, winnerClass[eventPtr][seriesClass], competitorResult.CourseForRepresentation) < 0)
                                            winnerClass[eventPtr][seriesClass] = competitorResult.ResultForCombination;

                                        // The first result seen on a course becomes its winner
                                        // until a better one replaces it.
                                        if (!winnerCourse[eventPtr].ContainsKey(competitorResult.CourseForRepresentation))
                                            winnerCourse[eventPtr].Add(competitorResult.CourseForRepresentation, competitorResult.ResultForCombination);
                                        else if (ResultForCombination.CompareByStandardResult(competitorResult.ResultForCombination, winnerCourse[eventPtr][competitorResult.CourseForRepresentation], competitorResult.CourseForRepresentation) < 0)
                                            winnerCourse[eventPtr][competitorResult.CourseForRepresentation] = competitorResult.ResultForCombination;

                                        if (!participantsCourse[eventPtr].ContainsKey(competitorResult.CourseForRepresentation))
                                            participantsCourse[eventPtr].Add(competitorResult.CourseForRepresentation, new List<ResultForCombination>());

                                        // All results on a course are collected to give the course
                                        // average for AverageCourse ratios.
                                        participantsCourse[eventPtr][competitorResult.CourseForRepresentation].Add(competitorResult.ResultForCombination);
                                    }

                                    // Course-class winners are compared against that course
                                    // class's own CourseDetails.
                                    if (competitorResult.CourseClass != null)
                                    {
                                        if (!winnerCourseClass[eventPtr].ContainsKey(competitorResult.CourseClass))
                                            winnerCourseClass[eventPtr].Add(competitorResult.CourseClass, competitorResult.ResultForCombination);
                                        else if (ResultForCombination.CompareByStandardResult(competitorResult.ResultForCombination, winnerCourseClass[eventPtr][competitorResult.CourseClass], competitorResult.CourseClass.CourseDetails) < 0)
                                            winnerCourseClass[eventPtr][competitorResult.CourseClass] = competitorResult.ResultForCombination;
                                    }
                                }
                            }
                        }

                        // The inter-club path runs for inter-club classes whether or not the
                        // standard path ran.
                        if (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub)
                        {
                            // With no results from the calculator, no teams are recorded for this
                            // class and event, so its entries count as absent there.
                            if (interClubCalculators[eventPtr].Results != null)
                            {
                                // Inter-club results are computed on demand, but never during
                                // validation.
                                if (!interClubCalculators[eventPtr].ResultsCalculated && !validateOnly)
                                    interClubCalculators[eventPtr].RefreshResults();

                                interClubPerEvent[eventPtr].Add(seriesClass, new List<InterClubCalculator.InterClubTrophyResult.InterClubTeam>());

                                // Each listed name must match a trophy by exact name, and its
                                // teams are added to the class's list.
                                foreach (string classOrCourse in classOrCourses)
                                {
                                    bool found = false;

                                    foreach (InterClubCalculator.InterClubTrophyResult interClubTrophyResult in interClubCalculators[eventPtr].Results)
                                    {
                                        if (interClubTrophyResult.Name == classOrCourse)
                                        {
                                            // Teams from several trophies under one class are
                                            // combined into one list.
                                            interClubPerEvent[eventPtr][seriesClass].AddRange(interClubTrophyResult.Results());

                                            SeriesResultCalculatorConfig.SeriesResultCalculatorDrawResolutionInterClub drawResolution = ((SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub)seriesClass).DrawResolution;

                                            if (drawResolution == SeriesResultCalculatorConfig.SeriesResultCalculatorDrawResolutionInterClub.TotalRankingScore)
                                            {
                                                // All trophies feeding a class must agree on
                                                // HighestWins, since the ranking-score tie-break
                                                // uses a single direction.
                                                if (interClubHighestWins[seriesClass] == null)
                                                    interClubHighestWins[seriesClass] = interClubTrophyResult.HighestWins;
                                                else if (interClubHighestWins[seriesClass].Value != interClubTrophyResult.HighestWins)
                                                    errors.Add(seriesClass.Name + " has inconsistent values for HighestWins and therefore is not suitable for draw resolution by TotalRankingScore.");
                                            }

                                            found = true;
                                            break;
                                        }
                                    }

                                    if (!found)
                                        errors.Add("Cannot find InterClub Trophy " + classOrCourse + " on " + events[eventPtr].Name + ".");
                                }
                            }
                        }
                    }
                }
            }
            
            // Calculate base scores for ratio
            Dictionary<Course, ResultForCombination>[] average = new Dictionary<Course, ResultForCombination>[Events.Length];

            // Averages are filled on first use in each event and shared by every class with the
            // same course.
            for (int ptr = 0; ptr < Events.Length; ptr++)
                average[ptr] = new Dictionary<Course, ResultForCombination>();

            foreach (ISeriesResultCalculatorClass seriesClass in Classes)
            {
                // Carries the HighestWins direction collected above, which is null unless
                // TotalRankingScore applies.
                SeriesResultsOptions seriesResultsOptions = new SeriesResultsOptions(this, seriesClass, interClubHighestWins[seriesClass]);
                // The helper is stored for this class so that SeriesResults can reuse it for
                // ReturnTopN.
                resultHelpers.Add(seriesClass, new ResultHelperWithTopN<SeriesResult, SeriesResultsOptions>(CompareResults, seriesResultsOptions));
                List<SeriesResult> list = new List<SeriesResult>();
                // Starts from the configured count. It is then reduced for must-count and grouping
                // events that have not been held yet.
                int numEventsToCount = NumEventsToCount(seriesClass);

                // Counts the must-count and grouping events already held, which is checked against
                // numEventsToCount below.
                int numEventsDefinedCompulsory = 0;

                // Example: count 5 with must-count events 2 and 9 after 6 events leaves a count of
                // 4 and 1 compulsory.
                foreach (int num in GetEventNumbersMustCount(seriesClass))
                {
                    // A must-count event not yet held takes a slot away from this partial-season
                    // count.
                    if (num > Events.Length)
                        numEventsToCount--;
                    else
                        numEventsDefinedCompulsory++;
                }

                if (seriesClass.SeriesResultCalculatorEventGrouping != null)
                {
                    // Inside this block the name events refers to this list, which builds up
                    // across all groupings to find events used twice. The calculated event count
                    // is read through Events.
                    List<int> events = new List<int>();

                    foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEventGrouping grouping in seriesClass.SeriesResultCalculatorEventGrouping)
                    {
                        // Uses >=, so a grouping must contain more events than it counts.
                        if (grouping.NumEventsToCount >= grouping.Event.Length)
                            errors.Add(seriesClass.Name + " defines an Event Grouping which has " + grouping.NumEventsToCount.ToString() + " to count but only " + grouping.Event.Length.ToString() + " events.");

                        // When MinEvents is null the lifted comparison is false, so no error is
                        // added. Example: 3 events with MinEvents 3 is rejected.
                        if (grouping.MinEvents >= grouping.Event.Length && grouping.MinEvents != null)
                            errors.Add(seriesClass.Name + " defines an Event Grouping which has " + grouping.MinEvents.Value.ToString() + " minimum but only " + grouping.Event.Length.ToString() + " events.");

                        int eventsInThisGrouping = 0;

                        foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEventGroupingEvent groupingEvent in grouping.Event)
                        {
                            if (events.Contains(groupingEvent.EventNumber))
                                errors.Add(seriesClass.Name + " has Event Grouping(s) which contain Event Number " + groupingEvent.EventNumber.ToString() + " more than once.");
                            else
                                events.Add(groupingEvent.EventNumber);

                            // Only held events count towards what this grouping can supply now.
                            if (groupingEvent.EventNumber <= Events.Length)
                                eventsInThisGrouping++;
                        }

                        // Example: count 2 from a grouping with 1 held event gives 1 compulsory
                        // now, and the count drops by 1.
                        int numEventsDefinedCompulsoryInThisGrouping = Math.Min(eventsInThisGrouping, grouping.NumEventsToCount);

                        numEventsDefinedCompulsory += numEventsDefinedCompulsoryInThisGrouping;
                        // Example: a grouping counting 2 with 1 held event adds 1 compulsory and
                        // lowers the count by 1.
                        numEventsToCount -= grouping.NumEventsToCount - numEventsDefinedCompulsoryInThisGrouping;
                    }
                }

                // Example: a count of 4 with 5 compulsory events is reported, because they cannot
                // all fit.
                if (numEventsDefinedCompulsory > numEventsToCount)
                    errors.Add(seriesClass.Name + " has " + numEventsToCount.ToString() + " events to count but " + numEventsDefinedCompulsory.ToString() + " that must count.");

                if (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorClass)
                {
                    SeriesResultCalculatorConfig.SeriesResultCalculatorClass calcClass = seriesClass as SeriesResultCalculatorConfig.SeriesResultCalculatorClass;

                    // Create list of entries
                    Dictionary<SeriesEntry, SeriesResultTemp[]> entries = new Dictionary<SeriesEntry, SeriesResultTemp[]>();

                    // Events are walked from last to first, so an entry's first sighting is in its
                    // latest event. Any category recalculated at that point becomes the key used
                    // for earlier events too. Walking forwards would key entries by the earliest
                    // event's details.
                    for (int ptr = events.Length - 1; ptr >= 0; ptr--) // Need to reverse the order because of duplicate membership numbers
                    {
                        // Every class has a dictionary at every event, so this read never misses.
                        foreach (SeriesEntry entry in eventResults[ptr][seriesClass].Keys)
                        {
                            // Stays the key from this event unless a new category forces a
                            // replacement entry.
                            SeriesEntry entryLocal = entry;

                            if (!entries.ContainsKey(entry))
                            {
                                // Set the series category?
                                if (calcClass.SeriesResultCalculatorCategory != null && combinedEventInFocus.CategoryType != null)
                                {
                                    // Current uses the event where the entry is first seen, which
                                    // is its latest event. First uses the first series event.
                                    Constants.Date eventDateToUse = GetEventDateToUse(calcClass.SeriesResultCalculatorCategory.EventDateType, events[ptr]);
                                    string newCategory = combinedEventInFocus.CategoryType.CategoryFromGenderDateOfBirth(eventDateToUse, entry.Gender, entry.DateOfBirth);

                                    // A SeriesEntry is immutable, so a changed category means
                                    // building a replacement entry that carries the same
                                    // membership numbers.
                                    if (!string.IsNullOrEmpty(newCategory) && newCategory != entry.Category)
                                    {
                                        // Have to create a new SeriesEntry
                                        entryLocal = new SeriesEntry(seriesClass, entry.NameForDisplay, entry.Club, entry.Country, newCategory, entry.Gender, entry.DateOfBirth, entry.MemberNos);
                                    }
                                }

                                // One slot per event. It stays null where the entry was absent.
                                entries.Add(entryLocal, new SeriesResultTemp[events.Length]);
                            }

                            // This indexes by entryLocal, which may be a new SeriesEntry with a
                            // different category. That still works because Equals and GetHashCode
                            // ignore category and compare membership numbers (and club where
                            // required).
                            entries[entryLocal][ptr] = eventResults[ptr][seriesClass][entry];
                        }
                    }

                    List<SeriesResultTempClub> clubs = new List<SeriesResultTempClub>();

                    // Each merged entry gets its per-event results built in event order.
                    foreach (SeriesEntry entry in entries.Keys)
                    {
                        // Each slot is filled in the loop below, so SeriesResult gets a full
                        // array.
                        SeriesResultEvent[] allEvents = new SeriesResultEvent[Events.Length];
                        // This becomes true once any event produced a non-null
                        // score. Only such entries are added for non-club classes.
                        bool anyScore = false;

                        for (int eventPtr = 0; eventPtr < Events.Length; eventPtr++)
                        {
                            // Null means the entry had no result at this event.
                            SeriesResultTemp result = entries[entry][eventPtr];

                            // An absence has Attended false and no score, so it counts against
                            // compulsory events.
                            if (result == null)
                                allEvents[eventPtr] = new SeriesResultEvent(eventPtr, false, null, string.Empty, null, null, null, string.Empty);
                            else if (result.NonCompetitive)
                                allEvents[eventPtr] = new SeriesResultEvent(eventPtr, false, result.PositionForEventResult, "n/c", null, null, null, string.Empty);
                            else
                            {
                                // Starts at 0, so an attended result with nothing matched still
                                // scores zero. PercentageTimeBehind can make it null.
                                decimal? seriesScoreBasic = 0.0m;
                                string eventResult = string.Empty;
                                // Chosen per event, so one class can score different events by
                                // different methods.
                                SeriesResultCalculatorConfig.SeriesResultCalculatorScoreMethod scoreMethod = GetScoreMethod(seriesClass, eventPtr);

                                if (scoreMethod.Item is SeriesResultCalculatorConfig.SeriesResultCalculatorScoreRatio)
                                {
                                    if (result.ResultForCombination != null)
                                    {
                                        // The representation is shown even when no base score is
                                        // found below.
                                        eventResult = result.ResultForCombination.Representation(false);

                                        if (result.ResultForCombination != null)
                                        {
                                            ResultForCombination baseScoreResult = null;

                                            switch ((scoreMethod.Item as SeriesResultCalculatorConfig.SeriesResultCalculatorScoreRatio).BaseScoreType)
                                            {
                                                // The best result on the same course at this event.
                                                case SeriesResultCalculatorConfig.SeriesResultCalculatorBaseScoreType.WinnerCourse:
                                                    if (result.CourseForRepresentation == null)
                                                        errors.Add("No course for representation therefore cannot do a score ratio.");
                                                    else if (winnerCourse[eventPtr].ContainsKey(result.CourseForRepresentation))
                                                        baseScoreResult = winnerCourse[eventPtr][result.CourseForRepresentation];

                                                    break;

                                                case SeriesResultCalculatorConfig.SeriesResultCalculatorBaseScoreType.WinnerClass:
                                                    // The best result for the series class at this
                                                    // event. It can be null if no result had a course.
                                                    baseScoreResult = winnerClass[eventPtr][seriesClass];
                                                    break;

                                                case SeriesResultCalculatorConfig.SeriesResultCalculatorBaseScoreType.AverageCourse:
                                                    if (result.CourseForRepresentation == null)
                                                        errors.Add("No course for representation therefore cannot do a score ratio.");
                                                    else if (participantsCourse[eventPtr].ContainsKey(result.CourseForRepresentation))
                                                    {
                                                        // The average is built once per course per event and
                                                        // then reused.
                                                        if (average[eventPtr].ContainsKey(result.CourseForRepresentation))
                                                            baseScoreResult = average[eventPtr][result.CourseForRepresentation];
                                                        else
                                                        {
                                                            baseScoreResult = ResultForCombination.Average(participantsCourse[eventPtr][result.CourseForRepresentation].ToArray(), result.CourseForRepresentation);
                                                            average[eventPtr].Add(result.CourseForRepresentation, baseScoreResult);
                                                        }
                                                    }

                                                    break;

                                                default:
                                                    throw new NotSupportedException("Unknown scoring method: " + (scoreMethod.Item as SeriesResultCalculatorConfig.SeriesResultCalculatorScoreRatio).BaseScoreType.ToString());
                                            }

                                            decimal? baseScore = null;

                                            // Without a base result or a course, baseScore stays
                                            // null and an error follows.
                                            if (baseScoreResult != null && result.CourseForRepresentation != null)
                                            {
                                                switch (result.CourseForRepresentation.ResultMethod)
                                                {
                                                    case ResultMethod.Time:
                                                        if (baseScoreResult.TotalTime != null &&
                                                            result.ResultForCombination.TotalTime != null)
                                                        {
                                                            // Time ratio is winner (or average) time over own
                                                            // time. Example: 3000 s over 3600 s gives 0.8333,
                                                            // times BaseScore 1000 gives 833.33.
                                                            baseScore = TimeFunctions.TotalSecondsAsDecimal(baseScoreResult.TotalTime.Value) / TimeFunctions.TotalSecondsAsDecimal(result.ResultForCombination.TotalTime.Value);
                                                        }
                                                        break;

                                                    // Example: with lowest points winning, winner 20 and
                                                    // own 25 give 0.8. With highest winning, own 40 and
                                                    // winner 50 give 0.8.
                                                    case ResultMethod.Points:
                                                        if (baseScoreResult.FinalScore != null && result.ResultForCombination.FinalScore != null)
                                                        {
                                                            // When both scores are 0, the ratio is 1 so that it
                                                            // never divides by zero.
                                                            if (baseScoreResult.FinalScore.Value == 0.0m && result.ResultForCombination.FinalScore.Value == 0.0m)
                                                                baseScore = 1.0m;
                                                            else if (result.CourseForRepresentation.LowestPointsWins())
                                                                baseScore = baseScoreResult.FinalScore.Value / result.ResultForCombination.FinalScore.Value;
                                                            else
                                                                baseScore = result.ResultForCombination.FinalScore.Value / baseScoreResult.FinalScore.Value;
                                                        }
                                                        break;

                                                    // Laps use own over winner. Example: 9 laps against
                                                    // the winner's 10 gives 0.9.
                                                    case ResultMethod.Laps:
                                                        if (baseScoreResult.LapsScore != null && result.ResultForCombination.LapsScore != null)
                                                            baseScore = result.ResultForCombination.LapsScore.Value / baseScoreResult.LapsScore.Value;
                                                        break;
                                                }
                                            }

                                            // The error is recorded, but seriesScoreBasic stays at
                                            // 0, so the event still scores 0.
                                            if (baseScore == null)
                                                errors.Add("No base score found!");
                                            else
                                                seriesScoreBasic = (scoreMethod.Item as SeriesResultCalculatorConfig.SeriesResultCalculatorScoreRatio).BaseScore * baseScore.Value;
                                        }
                                    }
                                }
                                else if (scoreMethod.Item is SeriesResultCalculatorConfig.SeriesResultCalculatorPositionTable)
                                {
                                    // Despite its name, scoreRatio holds the position table.
                                    SeriesResultCalculatorConfig.SeriesResultCalculatorPositionTable scoreRatio = scoreMethod.Item as SeriesResultCalculatorConfig.SeriesResultCalculatorPositionTable;
                                    // The position type decides whether the original or the
                                    // reallocated position is looked up.
                                    Position position = result.PositionForPositionTable(scoreRatio.PositionType);

                                    // A null position leaves the result text empty and the score
                                    // at 0.
                                    if (position != null)
                                    {
                                        eventResult = position.ToString();

                                        // Unplaced positions score 0 but still show their text.
                                        if (position.GotResult)
                                        {
                                            // The first table row whose position matches supplies
                                            // the score.
                                            foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorPositionTablePositionScore positionScore in scoreRatio.PositionScore)
                                            {
                                                // Positions missing from the table leave the score
                                                // at 0.
                                                if (positionScore.Position == position.PositionOrdinal)
                                                {
                                                    seriesScoreBasic = positionScore.Score;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (scoreMethod.Item is SeriesResultCalculatorConfig.SeriesResultCalculatorUseResult)
                                {
                                    // Only points courses supply a score here. Any other result
                                    // method leaves 0.
                                    if (result.CourseForRepresentation != null && result.CourseForRepresentation.ResultMethod == ResultMethod.Points && result.ResultForCombination != null)
                                    {
                                        if (result.ResultForCombination.FinalScore != null)
                                        {
                                            seriesScoreBasic = result.ResultForCombination.FinalScore.Value;
                                        }
                                    }
                                }
                                else if (scoreMethod.Item is SeriesResultCalculatorConfig.SeriesResultCalculatorPercentageTimeBehind)
                                {
                                    SeriesResultCalculatorConfig.SeriesResultCalculatorPercentageTimeBehind percTimeBehind = scoreMethod.Item as SeriesResultCalculatorConfig.SeriesResultCalculatorPercentageTimeBehind;

                                    // A null score means attending without finishing earns nothing
                                    // and does not count as a scored event.
                                    if ( percTimeBehind.MustFinishToCountAsAttended)
                                        seriesScoreBasic = null;

                                    // Needs a course that allows time behind, as checked with
                                    // CanDoTimeBehind(false), and a combination result.
                                    if (result.CourseForRepresentation != null && result.CourseForRepresentation.CanDoTimeBehind(false) && result.ResultForCombination != null)
                                    {
                                        if (result.ResultForCombination.TotalTime != null)
                                        {
                                            ResultForCombination baseScoreResult = null;

                                            switch(percTimeBehind.PercentageTimeBehindType)
                                            {
                                                // The best result for the series class at this
                                                // event.
                                                case SeriesResultCalculatorConfig.SeriesResultCalculatorPercentageTimeBehindType.WinnerSeriesClass:
                                                    baseScoreResult = winnerClass[eventPtr][seriesClass];
                                                    break;

                                                case SeriesResultCalculatorConfig.SeriesResultCalculatorPercentageTimeBehindType.WinnerCourseClass:
                                                    // A result with no course class, or with no winner
                                                    // recorded for it, gets no base, so the score stays
                                                    // as set above.
                                                    if (result.CourseClass == null || !winnerCourseClass[eventPtr].ContainsKey(result.CourseClass) )
                                                        baseScoreResult = null;
                                                    else
                                                        baseScoreResult = winnerCourseClass[eventPtr][result.CourseClass];

                                                    break;

                                                default:
                                                    throw new InvalidOperationException("Unknown PercentageTimeBehindType: " + percTimeBehind.PercentageTimeBehindType.ToString());
                                            }

                                            if (baseScoreResult != null )
                                            {
                                                if (baseScoreResult.TotalTime != null)
                                                {
                                                    // TotalSeconds is a double and is converted to
                                                    // decimal for the percentage sum.
                                                    decimal baseScore = Convert.ToDecimal(baseScoreResult.TotalTime.Value.TotalSeconds);
                                                    decimal resultScore = Convert.ToDecimal(result.ResultForCombination.TotalTime.Value.TotalSeconds);

                                                    // Example: winner 3000 s, own 3600 s gives (1 -
                                                    // 600/3000) × 100 = 80. Twice the winner's time
                                                    // gives 0, which is clamped unless AllowNegative.
                                                    seriesScoreBasic = (1.0m - ((resultScore - baseScore) / baseScore)) * 100.0m;

                                                    if (seriesScoreBasic < 0.0m && !percTimeBehind.AllowNegative)
                                                        seriesScoreBasic = 0.0m;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                    throw new NotSupportedException("Unknown score method: " + scoreMethod.Item.GetType().ToString());

                                TimeSpan? timeTaken = null;

                                if (result.ResultForCombination != null)
                                {
                                    if (result.ResultForCombination.TotalTime != null)
                                    {
                                        // Whenever a time exists, the displayed event result
                                        // becomes the time, overriding a position string.
                                        timeTaken = result.ResultForCombination.TotalTime;
                                        eventResult = result.ResultForCombination.Representation(false);
                                    }
                                }

                                // FinaliseSeriesScore marks the event as attended and applies the
                                // multiplier, rounding and bonus.
                                allEvents[eventPtr] = FinaliseSeriesScore(seriesClass, eventPtr, seriesScoreBasic, result.PositionForEventResult, eventResult, timeTaken, result.BonusScore);

                                // A null basic score, from the MustFinishToCountAsAttended path,
                                // does not make the entry listable.
                                if (seriesScoreBasic != null)
                                    anyScore = true;
                            }
                        }

                        if (calcClass.SeriesResultCalculatorClub == null)
                        {
                            // Example: an entry whose every event ended with a null score is left
                            // out of the standings.
                            if (anyScore)
                                list.Add(new SeriesResult(seriesResultsOptions, entry, allEvents, numEventsToCount));
                        }
                        else if (!string.IsNullOrEmpty(entry.Club))
                        {
                            SeriesResultTempClub club = clubs.Find(findClub => findClub.ClubName == entry.Club);

                            if (club == null)
                            {
                                club = new SeriesResultTempClub(this, calcClass.SeriesResultCalculatorClub, entry.Club);
                                clubs.Add(club);
                            }

                            // The member's per-event results feed the club's CountingScores at
                            // each event.
                            club.AddResult(allEvents);
                        }
                    }

                    if (calcClass.SeriesResultCalculatorClub != null)
                    {
                        SeriesResultTempClub[] clubResults = clubs.ToArray();
                        // One options object per event, so each event's ranking writes its own
                        // position slot.
                        SeriesResultTempClubResultsOptions[] clubResultsOptions = new SeriesResultTempClubResultsOptions[events.Length];

                        for (int eventPtr = 0; eventPtr < events.Length; eventPtr++)
                            clubResultsOptions[eventPtr] = new SeriesResultTempClubResultsOptions(eventPtr, seriesResultsOptions);

                        // Clubs are ranked separately for each event, and each position is stored
                        // in that event's slot.
                        for (int eventPtr = 0; eventPtr < events.Length; eventPtr++)
                        {
                            // A new helper per event ranks all clubs for that event only.
                            ResultHelper<SeriesResultTempClub, SeriesResultTempClubResultsOptions> resultHelper = new ResultHelper<SeriesResultTempClub, SeriesResultTempClubResultsOptions>(SeriesResultTempClub.Compare, clubResultsOptions[eventPtr]);
                            resultHelper.SortAndSetPositions(clubResults);
                        }

                        foreach (SeriesResultTempClub clubResult in clubResults)
                        {
                            bool anyAttended = false;
                            SeriesResultEvent[] allEvents = new SeriesResultEvent[events.Length];

                            for (int eventPtr = 0; eventPtr < events.Length; eventPtr++)
                            {
                                // A club that is not attending gets a placeholder with no score,
                                // like an absent entry.
                                if (!clubResult.Attended(clubResultsOptions[eventPtr]))
                                    allEvents[eventPtr] = new SeriesResultEvent(eventPtr, false, null, string.Empty, null, null, null, string.Empty);
                                else
                                {
                                    anyAttended = true;
                                    Position position = clubResult.GetPosition(clubResultsOptions[eventPtr]);
                                    // The club score is finalised like a single score, with the
                                    // multiplier and rounding applied and no bonus.
                                    allEvents[eventPtr] = FinaliseSeriesScore(seriesClass, eventPtr, clubResult.Score(clubResultsOptions[eventPtr]), position, position == null ? null : position.ToString(), null);
                                }
                            }

                            // A club appears in the standings only if it attended at least one
                            // event.
                            if (anyAttended)
                                list.Add(new SeriesResult(seriesResultsOptions, new SeriesEntry(seriesClass, clubResult.ClubName, null, null, null, null, null), allEvents, numEventsToCount));
                        }
                    }
                }

                // Inter-club rows come from the teams gathered per event, not from entries.
                if (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub)
                {
                    Dictionary<CaseInsensitiveString, InterClubCalculator.InterClubTrophyResult.InterClubTeam[]> interClubEntries = new Dictionary<CaseInsensitiveString, InterClubCalculator.InterClubTrophyResult.InterClubTeam[]>();

                    for (int eventPtr = 0; eventPtr < events.Length; eventPtr++)
                    {
                        if (interClubPerEvent[eventPtr].ContainsKey(seriesClass))
                        {
                            foreach (InterClubCalculator.InterClubTrophyResult.InterClubTeam team in interClubPerEvent[eventPtr][seriesClass])
                            {
                                // Teams are matched across events by name, case-insensitively.
                                CaseInsensitiveString teamName = new CaseInsensitiveString(team.Name);

                                // The first event in which a team appears creates its row of
                                // per-event slots.
                                if (!interClubEntries.ContainsKey(teamName))
                                    interClubEntries.Add(teamName, new InterClubCalculator.InterClubTrophyResult.InterClubTeam[events.Length]);

                                // A later team with the same name at the same event overwrites the
                                // earlier one.
                                interClubEntries[teamName][eventPtr] = team;
                            }
                        }
                    }

                    foreach (CaseInsensitiveString entry in interClubEntries.Keys)
                    {
                        // Stays null for a team that never carries a category.
                        string category = null;
                        SeriesResultEvent[] allEvents = new SeriesResultEvent[events.Length];

                        for (int eventPtr = 0; eventPtr < events.Length; eventPtr++)
                        {
                            InterClubCalculator.InterClubTrophyResult.InterClubTeam team = interClubEntries[entry][eventPtr];

                            // An event with no team is a placeholder with no score, so it never
                            // counts.
                            if (team == null)
                                allEvents[eventPtr] = new SeriesResultEvent(eventPtr, false, null, string.Empty, null, null, null, string.Empty);
                            else
                            {
                                // The score is a non-nullable decimal, so a team that took part
                                // always gets a score, at least 0.
                                decimal seriesScore = 0.0m;
                                string seriesScoreString = string.Empty;
                                SeriesResultCalculatorConfig.SeriesResultCalculatorScoreMethod scoreMethod = GetScoreMethod(seriesClass, eventPtr);

                                if (scoreMethod.Item is SeriesResultCalculatorConfig.SeriesResultCalculatorPositionTable)
                                {
                                    // A null or unplaced position leaves the score at 0 and the
                                    // text empty.
                                    if (team.Position != null)
                                    {
                                        if (team.Position.GotResult)
                                        {
                                            seriesScoreString = team.Position.ToString();

                                            // The first matching row supplies the score, as in the
                                            // standard path.
                                            foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorPositionTablePositionScore positionScore in (scoreMethod.Item as SeriesResultCalculatorConfig.SeriesResultCalculatorPositionTable).PositionScore)
                                            {
                                                if (positionScore.Position == team.Position.PositionOrdinal)
                                                {
                                                    seriesScore = positionScore.Score;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (scoreMethod.Item is SeriesResultCalculatorConfig.SeriesResultCalculatorUseResult)
                                {
                                    // The ranking score from ScoreForNumScorers(0) is used
                                    // directly as the series score.
                                    ResultForCombination scoreToUse = team.ScoreForNumScorers(0);

                                    if (scoreToUse != null)
                                    {
                                        if (scoreToUse.RankingScore != null)
                                        {
                                            seriesScore = scoreToUse.RankingScore.Value;
                                            seriesScoreString = FormatDecimal(scoreToUse.RankingScore.Value);
                                        }
                                    }
                                }
                                else
                                    throw new NotSupportedException("Unknown score method: " + scoreMethod.Item.GetType().ToString());

                                // Passing the team makes InterClubRankingScore available to the
                                // event comparator.
                                allEvents[eventPtr] = FinaliseSeriesScore(seriesClass, eventPtr, seriesScore, team.Position, seriesScoreString, null, 0.0m, team);

                                // The category comes from the latest event whose team has one.
                                if (!string.IsNullOrEmpty(team.Category))
                                    category = team.Category;
                            }
                        }

                        // Keys are added in event order, so the name shown is the spelling from
                        // the team's earliest event.
                        list.Add(new SeriesResult(seriesResultsOptions, new SeriesEntry(seriesClass, entry.Value, null, null, category, null, null), allEvents, numEventsToCount));
                    }
                }

                SeriesResult[] resultList = list.ToArray();
                // Positions are set using CompareResults with this class's options.
                resultHelpers[seriesClass].SortAndSetPositions(resultList);
                // The array passed to SortAndSetPositions is the one kept here and later handed to
                // ReturnTopN.
                classesToSortedResults.Add(seriesClass, resultList);
            }

            // Errors from every class and event are returned together. The caller decides where to
            // report them.
            return errors.ToArray();
        }

        /// <summary>
        /// A class setting overrides the series default.
        /// </summary>
        private int NumEventsToCount(ISeriesResultCalculatorClass seriesClass)
        {
            if (seriesClass.NumEventsToCount != null)
                return seriesClass.NumEventsToCount.Value;

            return config.NumEventsToCount;
        }

        /// <summary>
        /// Season length is the largest event number mentioned in the global or class event config,
        /// or null when neither lists any.
        /// </summary>
        private int? GetTotalNumEventsWholeSeries(ISeriesResultCalculatorClass seriesClass)
        {
            // Example: global event entries up to 6 and a class event entry for 8 give 8.
            int? ret = null;

            if (config.SeriesResultCalculatorEvent != null)
            {
                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEvent seriesResultCalculatorEvent in config.SeriesResultCalculatorEvent)
                    ret = Math.Max(ret ?? 0, seriesResultCalculatorEvent.EventNumber);
            }

            if (seriesClass.SeriesResultCalculatorClassEvent != null)
            {
                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorClassEvent seriesResultCalculatorClassEvent in seriesClass.SeriesResultCalculatorClassEvent)
                    ret = Math.Max(ret ?? 0, seriesResultCalculatorClassEvent.EventNumber);
            }

            return ret;
        }

        /// <summary>
        /// Must-count event numbers from global and class config, 1-based, without duplicates,
        /// sorted ascending. SeriesResult relies on this order.
        /// </summary>
        private int[] GetEventNumbersMustCount(ISeriesResultCalculatorClass seriesClass)
        {
            // Numbers come from both the global and the class event config, and each is added
            // once.
            List<int> ret = new List<int>();

            if (config.SeriesResultCalculatorEvent != null)
            {
                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEvent seriesResultCalculatorEvent in config.SeriesResultCalculatorEvent)
                {
                    // A number that appears in both lists is kept once.
                    if (seriesResultCalculatorEvent.EventMustCount && !ret.Contains(seriesResultCalculatorEvent.EventNumber))
                        ret.Add(seriesResultCalculatorEvent.EventNumber);
                }
            }

            if (seriesClass.SeriesResultCalculatorClassEvent != null)
            {
                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorClassEvent seriesResultCalculatorClassEvent in seriesClass.SeriesResultCalculatorClassEvent)
                {
                    if (seriesResultCalculatorClassEvent.EventMustCount && !ret.Contains(seriesResultCalculatorClassEvent.EventNumber))
                        ret.Add(seriesResultCalculatorClassEvent.EventNumber);
                }
            }

            int[] arrRet = ret.ToArray();
            // Sorted so that SeriesResult places the must-count events in event order.
            Array.Sort(arrRet);

            return arrRet;
        }

        /// <summary>
        /// Built the same way as the must-count list, but from the CompulsoryEvent flags.
        /// </summary>
        private int[] GetEventNumbersComplusory( ISeriesResultCalculatorClass seriesClass)
        {
            List<int> ret = new List<int>();

            if (config.SeriesResultCalculatorEvent != null)
            {
                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEvent seriesResultCalculatorEvent in config.SeriesResultCalculatorEvent)
                {
                    if (seriesResultCalculatorEvent.CompulsoryEvent && !ret.Contains(seriesResultCalculatorEvent.EventNumber))
                        ret.Add(seriesResultCalculatorEvent.EventNumber);
                }
            }

            if (seriesClass.SeriesResultCalculatorClassEvent != null)
            {
                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorClassEvent seriesResultCalculatorClassEvent in seriesClass.SeriesResultCalculatorClassEvent)
                {
                    if (seriesResultCalculatorClassEvent.CompulsoryEvent && !ret.Contains(seriesResultCalculatorClassEvent.EventNumber))
                        ret.Add(seriesResultCalculatorClassEvent.EventNumber);
                }
            }

            int[] arrRet = ret.ToArray();
            Array.Sort(arrRet);

            return arrRet;
        }

        /// <summary>
        /// Applies the event multiplier, rounds away from zero, then adds any bonus. The bonus is
        /// added after rounding, so it is shown separately. Example: 45.5 × 2 = 91, bonus 5 gives
        /// score 96 and text "91+5". A null score stays null and the multiplier and bonus are
        /// ignored.
        /// </summary>
        private SeriesResultEvent FinaliseSeriesScore(ISeriesResultCalculatorClass seriesClass,
            int eventPtr,
            decimal? seriesScoreBasic,
            Position position,
            string eventResult,
            TimeSpan? timeTaken = null,
            decimal bonusScore = 0.0m,
            InterClubCalculator.InterClubTrophyResult.InterClubTeam interClubTeam = null)
        {
            // Starts as the basic score. The multiplier and rounding apply only when it is
            // non-null.
            decimal? seriesScore = seriesScoreBasic;
            string seriesScoreString = string.Empty;

            if (seriesScore != null)
            {
                if (config.SeriesResultCalculatorEvent != null)
                {
                    // Looks up this event's multiplier by 1-based event number.
                    foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEvent scoreMultiply in config.SeriesResultCalculatorEvent)
                    {
                        if (scoreMultiply.EventNumber == eventPtr + 1)
                        {
                            // Only the first matching event entry supplies the multiplier.
                            seriesScore *= scoreMultiply.ScoreMultiplier;
                            break;
                        }
                    }
                }

                // Example: with 1 decimal place, 12.25 rounds to 12.3.
                seriesScore = Math.Round(seriesScore.Value, config.DecimalPlaces, MidpointRounding.AwayFromZero);
                // The text is taken before the bonus, so it shows the rounded base score.
                seriesScoreString = FormatDecimal(seriesScore.Value);

                if( bonusScore != 0.0m)
                {
                    seriesScore += bonusScore;

                    // A negative bonus gets its minus sign from the format. Example: a base of 91
                    // with a bonus of -3 shows "91-3".
                    if (bonusScore > 0)
                        seriesScoreString += '+';

                    seriesScoreString += FormatDecimal(bonusScore);
                }
            }

            // Always marks the event as attended. Callers use this method only for results that
            // took part.
            return new SeriesResultEvent(eventPtr, true, position, eventResult, timeTaken, interClubTeam, seriesScore, seriesScoreString);
        }

        /// <summary>
        /// Uses the format built in the constructor and the current culture's decimal separator.
        /// </summary>
        private string FormatDecimal( decimal input)
        {
            return input.ToString(formatString);
        }

        /// <summary>
        /// Orders event results best first. A higher score comes first and a missing score comes
        /// last. Under the TotalTime draw resolution, a shorter time comes next and a missing time
        /// last. Then come the inter-club ranking and team comparisons.
        /// </summary>
        private int CompareEventResults(SeriesResultEvent x, SeriesResultEvent y, SeriesResultsOptions resultsOptions)
        {
            // Ordered best first, so sorting with this comparator puts an entry's strongest events
            // at the front.
            int ret = 0;

            if (x.SeriesScore == null && y.SeriesScore == null)
                ret = 0;
            else if (x.SeriesScore == null && y.SeriesScore != null)
                ret = 1;
            else if (x.SeriesScore != null && y.SeriesScore == null)
                ret = -1;
            else
                ret = -x.SeriesScore.Value.CompareTo(y.SeriesScore.Value);

            // The time comparison applies only under the TotalTime draw resolution, so that the
            // event ordering matches the series tie-break.
            if (ret == 0 && config.SeriesResultCalculatorDrawResolution != null && config.SeriesResultCalculatorDrawResolution.ItemElementName == SeriesResultCalculatorConfig.ItemChoiceType.TotalTime)
            {
                if (x.TimeTaken == null && y.TimeTaken == null)
                    ret = 0;
                else if (x.TimeTaken == null && y.TimeTaken != null)
                    ret = 1;
                else if (x.TimeTaken != null && y.TimeTaken == null)
                    ret = -1;
                else
                    ret = x.TimeTaken.Value.CompareTo(y.TimeTaken.Value);
            }

            if (ret == 0 && resultsOptions.SeriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub &&
                ((SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub)resultsOptions.SeriesClass).DrawResolution == SeriesResultCalculatorConfig.SeriesResultCalculatorDrawResolutionInterClub.TotalRankingScore)
            {
                // The direction flag is inverted from HighestWins, as in CompareResults.
                ret = ResultForCombination.CompareByRankingScore(x.InterClubRankingScore, y.InterClubRankingScore, !resultsOptions.InterClubHighestWins.Value);
                
                if( ret == 0 )
                {
                    // An event with a team ranks ahead of one without. When both have teams, x's
                    // trophy compares them.
                    if (x.InterClubTeam == null && y.InterClubTeam == null)
                        ret = 0;
                    else if (x.InterClubTeam != null && y.InterClubTeam == null)
                        ret = -1;
                    else if (x.InterClubTeam == null && y.InterClubTeam != null)
                        ret = 1;
                    else
                        ret = x.InterClubTeam.Trophy.CompareTeams(x.InterClubTeam, y.InterClubTeam);
                }
            }

            return ret;
        }

        /// <summary>
        /// Only the events up to the focus event, not the whole series.
        /// </summary>
        public Event[] Events { get { return events; } }

        /// <summary>
        /// Labels events by 0-based pointer, so events beyond the known series still get a name.
        /// </summary>
        public string EventName(int eventPtr, bool shortVersion)
        {
            string ret;

            // Events beyond the known series get a generic label with a 1-based number.
            if (wholeSeries.Length <= eventPtr)
                ret = "R" + (eventPtr + 1);
            else if (shortVersion)
            {
                Date date = wholeSeries[eventPtr].Date;
                ret = date.ToString("dd-MMM");
            }
            else
                ret = wholeSeries[eventPtr].Name + " - " + wholeSeries[eventPtr].Date.ToSmartString();

            // A DisplayName in the event config replaces the label. A blank one stops the search
            // and keeps the default.
            if (config.SeriesResultCalculatorEvent != null)
            {
                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEvent seriesResultCalculatorEvent in config.SeriesResultCalculatorEvent)
                {
                    if (seriesResultCalculatorEvent.EventNumber == eventPtr + 1)
                    {
                        if (string.IsNullOrEmpty(seriesResultCalculatorEvent.DisplayName))
                            break;

                        return seriesResultCalculatorEvent.DisplayName;
                    }
                }
            }

            return ret;
        }

        public MembershipTypeConfig.MembershipTypeConfig MembershipType { get { return membershipTypeToLink; } }

        /// <summary>
        /// Standard classes come first, then inter-club classes. Per-class loops follow this order.
        /// </summary>
        public ISeriesResultCalculatorClass[] Classes
        {
            // Built fresh on every call from the config arrays.
            get
            {
                List<ISeriesResultCalculatorClass> ret = new List<ISeriesResultCalculatorClass>();

                if (config.SeriesResultCalculatorClass != null)
                    ret.AddRange(config.SeriesResultCalculatorClass);

                if (config.SeriesResultCalculatorInterClub != null)
                    ret.AddRange(config.SeriesResultCalculatorInterClub);

                return ret.ToArray();
            }
        }

        /// <summary>
        /// A configured legend replaces the generated one. Example: count 6, MinEvents 3 and a
        /// grouping named Sprints counting 2 give "6 events to count. Must attend at least 3
        /// events. At least two Sprints must count."
        /// </summary>
        public string ClassEventsToCountLegend( ISeriesResultCalculatorClass seriesClass)
        {
            if (!string.IsNullOrEmpty(config.EventsToCountLegend))
                return config.EventsToCountLegend;
            else
            {
                StringBuilder ret = new StringBuilder();

                ret.Append(NumEventsToCount(seriesClass).ToString());
                ret.Append(" events to count.");

                // The loop variable holds 1-based event numbers, so 1 is subtracted for EventName.
                foreach (int eventPtr in GetEventNumbersComplusory(seriesClass))
                {
                    ret.Append(" Must attend ");
                    ret.Append(EventName(eventPtr - 1, true));
                    ret.Append(".");
                }

                // A minimum of 1 is not mentioned in the legend.
                if (config.MinEvents != null && config.MinEvents > 1)
                    ret.Append(" Must attend at least " + config.MinEvents.ToString() + " events.");

                foreach (int eventPtr in GetEventNumbersMustCount(seriesClass))
                {
                    ret.Append(" ");
                    ret.Append(EventName(eventPtr - 1, true));
                    ret.Append(" must count.");
                }

                if(seriesClass.SeriesResultCalculatorEventGrouping != null)
                {
                    foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEventGrouping grouping in seriesClass.SeriesResultCalculatorEventGrouping)
                    {
                        if (grouping.NumEventsToCount > 0)
                        {
                            ret.Append(" At least ");

                            // Counts of 1 and 2 are written as words, and larger counts as digits.
                            switch( grouping.NumEventsToCount)
                            {
                                case 1: ret.Append("one"); break;
                                case 2: ret.Append("two"); break;

                                default:
                                    ret.Append(grouping.NumEventsToCount.ToString());
                                    break;
                            }

                            if (!string.IsNullOrEmpty(grouping.GroupName))
                            {
                                ret.Append(" ");
                                ret.Append(grouping.GroupName);
                            }
                            else
                            {
                                ret.Append(" of ");
                                // Without a group name, the grouping's events are listed by their
                                // short names.
                                ret.Append(CommonFunctions.GenericJoin(", ", grouping.Event, eventGroupingEvent => EventName(eventGroupingEvent.EventNumber - 1, true)));
                            }

                            ret.Append(" must count.");
                        }
                    }
                }


                if ( config.SeriesResultCalculatorEvent != null)
                {
                    foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEvent scoreRatio in config.SeriesResultCalculatorEvent)
                    {
                        // A multiplier of 1 is left out, 2 reads "double", and other values read
                        // like "x1.5 points".
                        if (scoreRatio.ScoreMultiplier != 1.0m)
                        {
                            ret.Append(" ");
                            ret.Append(EventName(scoreRatio.EventNumber - 1, true));
                            ret.Append(" offers ");

                            if (scoreRatio.ScoreMultiplier == 2.0m)
                                ret.Append("double");
                            else
                            {
                                ret.Append("x");
                                ret.Append(scoreRatio.ScoreMultiplier.ToString());
                            }

                            ret.Append(" points.");
                        }
                    }
                }

                if (config.SeriesResultCalculatorDrawResolution != null)
                {
                    ret.Append(" For ties use ");
                    // The configured draw-resolution choice is shown by its element name.
                    ret.Append(CommonFunctions.FormatEnumName(config.SeriesResultCalculatorDrawResolution.ItemElementName.ToString()));
                    ret.Append(".");
                }

                return ret.ToString();
            }
        }

        /// <summary>
        /// Needs a club type on the focus event and a standard class with whole, non-club rows.
        /// </summary>
        public bool ClubInfoAvailable( ISeriesResultCalculatorClass seriesClass)
        {
            if (combinedEventInFocus.ClubType == null)
                return false;
            
            if (!(seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorClass))
                return false;

            SeriesResultCalculatorConfig.SeriesResultCalculatorClass seriesResultCalculatorClass = seriesClass as SeriesResultCalculatorConfig.SeriesResultCalculatorClass;

            // Club info is only meaningful when entries are whole, non-club rows.
            return !seriesResultCalculatorClass.SplitEntry && seriesResultCalculatorClass.SeriesResultCalculatorClub == null;
        }

        /// <summary>
        /// Needs country use on the focus event, with the same class rules as club info.
        /// </summary>
        public bool CountryInfoAvailable(ISeriesResultCalculatorClass seriesClass)
        {
            if (!combinedEventInFocus.UseCountry)
                return false;

            if (!(seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorClass))
                return false;

            SeriesResultCalculatorConfig.SeriesResultCalculatorClass seriesResultCalculatorClass = seriesClass as SeriesResultCalculatorConfig.SeriesResultCalculatorClass;

            return !seriesResultCalculatorClass.SplitEntry && seriesResultCalculatorClass.SeriesResultCalculatorClub == null;
        }

        /// <summary>
        /// Standard classes follow the club-info rules. Inter-club classes defer to the last
        /// event's calculator.
        /// </summary>
        public bool CategoryInfoAvailable(ISeriesResultCalculatorClass seriesClass)
        {
            if (combinedEventInFocus.CategoryType == null)
                return false;

            if (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorClass)
            {
                SeriesResultCalculatorConfig.SeriesResultCalculatorClass seriesResultCalculatorClass = seriesClass as SeriesResultCalculatorConfig.SeriesResultCalculatorClass;
                return !seriesResultCalculatorClass.SplitEntry && seriesResultCalculatorClass.SeriesResultCalculatorClub == null;
            }
            else if (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub)
                return interClubCalculators[events.Length - 1].ShowCategory;
            else
                return false;
        }

        /// <summary>
        /// Position tables and club classes both show a position as the event result.
        /// </summary>
        public bool EventResultIsPostion( ISeriesResultCalculatorClass seriesClass, int eventPtr)
        {
            SeriesResultCalculatorConfig.SeriesResultCalculatorScoreMethod scoreMethod = GetScoreMethod(seriesClass, eventPtr);

            if (scoreMethod != null && scoreMethod.Item is SeriesResultCalculatorConfig.SeriesResultCalculatorPositionTable)
                return true;

            if (seriesClass is SeriesResultCalculatorConfig.SeriesResultCalculatorClass && (seriesClass as SeriesResultCalculatorConfig.SeriesResultCalculatorClass).SeriesResultCalculatorClub != null)
                return true;

            return false;
        }

        /// <summary>
        /// Returns an empty array before any results pass has run for the class.
        /// </summary>
        public SeriesResult[] SeriesResults(ISeriesResultCalculatorClass seriesClass, int? topN = null)
        {
            // The stored array is trimmed by the class's helper when topN is given.
            if (classesToSortedResults.ContainsKey(seriesClass))
                return resultHelpers[seriesClass].ReturnTopN(classesToSortedResults[seriesClass], topN);

            return new SeriesResult[0];
        }

        /// <summary>
        /// Score method precedence: class event entry first, then the class default, then the
        /// series default. Null only when none is set, which the constructor reports as an error.
        /// </summary>
        private SeriesResultCalculatorConfig.SeriesResultCalculatorScoreMethod GetScoreMethod(ISeriesResultCalculatorClass seriesClass, int eventPtr)
        {
            // Uses the first class-event entry for this event. A null method there falls back to
            // the class default.
            SeriesResultCalculatorConfig.SeriesResultCalculatorScoreMethod scoreMethod = null;

            if (seriesClass.SeriesResultCalculatorClassEvent != null)
            {
                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorClassEvent seriesResultCalculatorClassEvent in seriesClass.SeriesResultCalculatorClassEvent)
                {
                    if (seriesResultCalculatorClassEvent.EventNumber == eventPtr + 1)
                    {
                        scoreMethod = seriesResultCalculatorClassEvent.SeriesResultCalculatorScoreMethod;
                        break;
                    }
                }
            }

            if (scoreMethod == null)
                scoreMethod = seriesClass.SeriesResultCalculatorScoreMethod;

            if (scoreMethod == null)
                scoreMethod = config.SeriesResultCalculatorScoreMethod;

            return scoreMethod;
        }

        public string[] ConfigErrors { get { return configErrors; } }

        /// <summary>
        /// Errors are joined with CRLF line breaks under a fixed heading.
        /// </summary>
        public string ConfigErrorsMessage { get { return "The following errors prevented series result calculation:\r\n\r\n" + (string.Join("\r\n", ConfigErrors)); } }

        /// <summary>
        /// Null until RefreshResults runs.
        /// </summary>
        public Base.ProcessingResult ProcessingResult { get { return processingResult; } }

        /// <summary>
        /// Defaults to "Result". A non-blank Units value in the event config replaces it.
        /// </summary>
        public string EventScoreTitle(int eventPtr)
        {
            string ret = "Result";

            if (config.SeriesResultCalculatorEvent != null)
            {
                foreach (SeriesResultCalculatorConfig.SeriesResultCalculatorEvent seriesResultCalculatorEvent in config.SeriesResultCalculatorEvent)
                {
                    if (seriesResultCalculatorEvent.EventNumber == eventPtr + 1)
                    {
                        if (string.IsNullOrEmpty(seriesResultCalculatorEvent.Units))
                            break;

                        return seriesResultCalculatorEvent.Units;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The series-wide units label from config.
        /// </summary>
        public string SeriesScoreTitle { get { return config.Units; } }

        /// <summary>
        /// Checks every competitor without stopping at the first failure, so all missing-data
        /// errors are collected.
        /// </summary>
        private bool CheckEntryEligibility(SeriesResultCalculatorConfig.SeriesResultCalculatorClass seriesClass, Event eventObj, SeriesResultCalculatorConfig.SeriesResultCalculatorClassEligibility eligibility, List<string> errorsToAddTo, Entry entry)
        {
            bool ret = true;

            // Any competitors must fall within the eligibility.
            for (int pass = 0; pass < entry.Competitors.Length; pass++)
            {
                GenderDateOfBirth get;

                // Details come from the competitor record or from the entry's own list, depending
                // on the event's setting.
                if (eventObj.CombinedEvent.UseGenderDOB)
                    get = new GenderDateOfBirth(entry.Competitors[pass].Gender, entry.Competitors[pass].DateOfBirth);
                else
                    get = entry.CompetitorGenderDOBs[pass];

                if (!CheckEligibilityInternal(seriesClass, eventObj, eligibility, errorsToAddTo, FormatErrorName(entry.Competitors[pass], eventObj), get))
                    ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Always uses the competitor record's gender and date of birth.
        /// </summary>
        private bool CheckCompetitorEligibility(SeriesResultCalculatorConfig.SeriesResultCalculatorClass seriesClass, Event eventObj, SeriesResultCalculatorConfig.SeriesResultCalculatorClassEligibility eligibility, List<string> errorsToAddTo, Competitor competitor)
        {
            return CheckEligibilityInternal(seriesClass, eventObj, eligibility, errorsToAddTo, FormatErrorName(competitor, eventObj), new GenderDateOfBirth(competitor.Gender, competitor.DateOfBirth));
        }

        /// <summary>
        /// Example: a one-competitor entry gives "&lt;entry&gt; on &lt;event&gt;", while a team
        /// prefixes the competitor's representation and " in ".
        /// </summary>
        private static string FormatErrorName(Competitor comp, Event eventObj)
        {
            string errorName = string.Empty;

            if (comp.Entry.Competitors.Length > 1)
                errorName = comp.CompetitorRepresentation(false) + " in ";

            errorName += comp.Entry.NameForDisplay + " on " + eventObj.Name;

            return errorName;
        }

        /// <summary>
        /// Missing gender or date of birth, when the rule needs it, is recorded as an error and
        /// makes the result ineligible. Age limits are inclusive.
        /// </summary>
        private bool CheckEligibilityInternal(SeriesResultCalculatorConfig.SeriesResultCalculatorClass seriesClass, Event eventObj, SeriesResultCalculatorConfig.SeriesResultCalculatorClassEligibility eligibility, List<string> errorsToAddTo, string errorName, GenderDateOfBirth genderDOB)
        {
            // Each rule can only clear ret, so one failure is enough.
            bool ret = true;

            if (eligibility.Gender != null)
            {
                if (genderDOB.Gender == null)
                {
                    errorsToAddTo.Add(errorName + " does not have Gender information.");
                    ret = false;
                }
                else if (genderDOB.Gender.Value != eligibility.Gender.Value)
                    ret = false;
            }

            if (eligibility.MinAge != null || eligibility.MaxAge != null)
            {
                if (genderDOB.DateOfBirth == null)
                {
                    errorsToAddTo.Add(errorName + " does not have Date of Birth information.");
                    ret = false;
                }
                else
                {
                    Date eventDateToUse = GetEventDateToUse(eligibility.EventDateType, eventObj);
                    // The age is worked out at the chosen event date, following the AgeAt setting.
                    int age = AgeAtHelper.CalcAgeAt(eventDateToUse, eligibility.AgeAt, genderDOB.DateOfBirth.Value);

                    // Example: MinAge 18 with MaxAge 20 accepts age 20 and rejects 21.
                    if (eligibility.MinAge != null)
                    {
                        if (age < eligibility.MinAge.Value)
                            ret = false;
                    }

                    if (eligibility.MaxAge != null)
                    {
                        if (age > eligibility.MaxAge.Value)
                            ret = false;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Unknown date types fall back to the first event's date.
        /// </summary>
        private Date GetEventDateToUse(SeriesResultCalculatorConfig.SeriesResultCalculatorClassEventDateType eventDateType, Event eventObj)
        {
            // Current uses the given event's date. First uses the first calculated event's date.
            switch (eventDateType)
            {
                case SeriesResultCalculatorConfig.SeriesResultCalculatorClassEventDateType.Current:
                    return eventObj.Date;

                case SeriesResultCalculatorConfig.SeriesResultCalculatorClassEventDateType.First:
                default:
                    return events[0].Date;
            }
        }

        /// <summary>
        /// Only filled for classes looked up directly, not through combined events. It is valid
        /// only after a results pass.
        /// </summary>
        public bool ClassInvolvedInSeries(int eventPtr, Class classObj)
        {
            // The list for eventPtr is built during ResultsInternal.
            return classesInvolvedInSeriesPerEvent[eventPtr].Contains(classObj);
        }

        private Base.Application application;
        private CombinedEvent combinedEventInFocus;
        /// <summary>
        /// The series events from the first up to the focus event, in series order.
        /// </summary>
        private Event[] events;
        /// <summary>
        /// The full series, used only for event labels.
        /// </summary>
        private Event[] wholeSeries;
        private SeriesResultCalculatorConfig.SeriesResultCalculatorConfig config;
        /// <summary>
        /// One flag per calculated event, saying whether combined-event results replace class
        /// results.
        /// </summary>
        private bool[] useCombinedEventResults;
        /// <summary>
        /// Null unless an inter-club class exists. Then there is one calculator per event.
        /// </summary>
        private InterClubCalculator[] interClubCalculators;
        /// <summary>
        /// The membership type definition taken from the first event, which every other event must
        /// match.
        /// </summary>
        private MembershipTypeConfig.MembershipTypeConfig membershipTypeToLink;
        /// <summary>
        /// Sorted standings per class from the latest pass.
        /// </summary>
        private Dictionary<ISeriesResultCalculatorClass, SeriesResult[]> classesToSortedResults = new Dictionary<ISeriesResultCalculatorClass, SeriesResult[]>();
        /// <summary>
        /// The custom numeric format used for every score string.
        /// </summary>
        private string formatString;
        private string[] configErrors;
        private ProcessingResult processingResult;
    }
}
