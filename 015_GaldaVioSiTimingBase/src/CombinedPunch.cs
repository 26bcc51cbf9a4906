/*
 * Groups raw SI punches that belong to one visit to a control into CombinedPunch objects, then
 * reads a single time or punch back out of each group. Combine first decides whether card order
 * can be trusted. It sorts the punches by card, by download sequence or by time, then walks that
 * order greedily: each unplaced punch opens a group and pulls in later unplaced punches at the
 * same control within the punch window. Each group keeps its punches both as a flat list and keyed
 * by competitor, and AddPunch keeps the two in step. PunchTime and GetPunch then reduce a group
 * using the min/max choices from CombinedPunchMinMax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    public class CombinedPunch
    {

        /// <summary>
        /// Every punch in the group, in the order added. PunchStationMode reads the first one, and
        /// Status and ControlCode scan in this order.
        /// </summary>
        private List<PunchBase> punches = new List<PunchBase>();
        /// <summary>
        /// The same punches keyed by competitor. Punches with no SiCard appear only in the flat
        /// list, so NumberPunched and PunchTime ignore them.
        /// </summary>
        private Dictionary<PunchCompetitor, List<PunchBase>> punchesPerCompetitor = new Dictionary<PunchCompetitor, List<PunchBase>>();
        /// <summary>
        /// Kept so the group sort can look up control masters for a group without being handed the
        /// event.
        /// </summary>
        private Event eventObj;
 
        /// <summary>
        /// Private, so groups are only built by Combine or CreateForDownloadPendingEntry, which
        /// fill both collections through AddPunch or directly.
        /// </summary>
        private CombinedPunch(Event eventObj)
        {
            this.eventObj = eventObj;
        }

        /// <summary>
        /// Maps the min flag to the word used in legends: true gives "First" and false gives
        /// "Last".
        /// </summary>
        public static string MinMaxText(bool min)
        {
            if (min)
            {
                return "First";
            }
            else
            {
                return "Last";
            }
        }


        public static CombinedPunch[] FilterByEvent(Event eventObj, CombinedPunch[] input)
        {
            List<CombinedPunch> combinedPunches = new List<CombinedPunch>();
            foreach(CombinedPunch combinedPunch in input)
            {
                // A group is kept when at least one of the event's control masters matches its
                // derived StationConfig. Input order is preserved.
                if (Array.Exists(eventObj.ControlMasters, controlMaster => controlMaster.ContainsStationCourseMatch(combinedPunch.StationConfig)))
                {
                    combinedPunches.Add(combinedPunch);
                }
            }
            return combinedPunches.ToArray();
        }

        /// <summary>
        /// Builds one single-punch group per punch of the download, all attributed to the given
        /// competitor. Nothing is combined, and the danger flag is false.
        /// </summary>
        public static PunchCombinationResult CreateForDownloadPendingEntry(Download download, PunchCompetitor punchCompetitor)
        {
            List<CombinedPunch> combinedPunches = new List<CombinedPunch>();
            CombinedPunch combinedPunch;
            foreach (DownloadPunch downloadPunch in download.AllPunchesAsPunch)
            {
                combinedPunch = new CombinedPunch(download.Event);
                combinedPunch.punches.Add(downloadPunch);
                // Each group is fresh, so this Add never meets an existing key.
                combinedPunch.punchesPerCompetitor.Add(punchCompetitor, new List<PunchBase>());
                combinedPunch.punchesPerCompetitor[punchCompetitor].Add(downloadPunch);
                combinedPunches.Add(combinedPunch);
            }
            return new PunchCombinationResult(
                new PunchCompetitor[] { punchCompetitor }, 
                false, 
                combinedPunches.ToArray());
        }

        /// <summary>
        /// forceNoActualCombination sets the default window to zero, so punches stay apart unless a
        /// control master supplies its own window (see InTime).
        /// </summary>
        public static PunchCombinationResult Combine(
            Event eventObj,
            PunchBaseToSiCard[] punches,
            bool forceNoActualCombination = false)
        {
            if (punches.Length == 0)
            {
                // Empty input returns an empty result before the event is checked, so an infinite
                // event does not throw here.
                return new PunchCombinationResult(new PunchCompetitor[0], false, new CombinedPunch[0]);
            }

            // Set when any punch did not come from a download.
            bool nonDownloadPunch = false;
            // Distinct card numbers across all punches.
            List<int> allCards = new List<int>();
            // Filled only under specific-competitor allocation. It holds the distinct cards seen
            // per competitor and is used to detect one competitor using several cards.
            Dictionary<Competitor, List<int>> cardsPerCompetitor = new Dictionary<Competitor, List<int>>();
            bool specificCompetitorMultiple = false; // False, if only one card number per competitor.
            List<PunchCompetitor> allCompetitors = new List<PunchCompetitor>();
            PunchCompetitor tempCompetitor;
            foreach (PunchBaseToSiCard punch in punches)
            {
                if (punch.Punch.DownloadData == null)
                {
                    nonDownloadPunch = true;
                }

                if (!allCards.Contains(punch.Punch.CardNumber))
                {
                    allCards.Add(punch.Punch.CardNumber);
                }

                if (punch.SiCard != null)
                {
                    if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor) // Competitor has a specific nominated card.
                    {
                        if (!cardsPerCompetitor.ContainsKey(punch.SiCard.Competitor))
                        {
                            cardsPerCompetitor.Add(punch.SiCard.Competitor, new List<int>());
                        }
                        if (!cardsPerCompetitor[punch.SiCard.Competitor].Contains(punch.Punch.CardNumber))
                        {
                            cardsPerCompetitor[punch.SiCard.Competitor].Add(punch.Punch.CardNumber);
                            // A second distinct card for the same competitor, e.g. cards 101 and
                            // 202 both nominated to one person, means card order no longer maps
                            // one-to-one to people.
                            if (cardsPerCompetitor[punch.SiCard.Competitor].Count > 1)
                            {
                                specificCompetitorMultiple = true;
                            }
                        }
                    }

                    // A new PunchCompetitor is built for each punch, so this Contains check relies
                    // on PunchCompetitor's own equality to avoid duplicates.
                    tempCompetitor = GetPunchCompetitor(punch.SiCard);
                    if (!allCompetitors.Contains(tempCompetitor))
                    {
                        allCompetitors.Add(tempCompetitor);
                    }
                }
            }

            // Card order is untrusted if any punch is not from a download. It is also untrusted if
            // more than one card is involved and either some competitor has several cards or the
            // event allows lazy punching.
            bool dangerOfWrongPunchCombination = nonDownloadPunch;
            if (allCards.Count > 1)
            {
                if (specificCompetitorMultiple || eventObj.LazyPunching)
                {
                    dangerOfWrongPunchCombination = true;
                }
            }

            // The event-wide punch window is the default; InTime may replace it for a given
            // control.
            TimeSpan maxSeparation = eventObj.PunchWindow;
            if (forceNoActualCombination)
            {
                maxSeparation = TimeSpan.Zero;
            }

            // Checked only after the scan, so an infinite event is rejected for any non-empty
            // input whatever the punches hold.
            if (eventObj.MaxDuration == MaxDuration.Infinity)
            {
                throw new ApplicationException("Can't combine punches on an infinite event.");
            }

            PunchBaseToSiCard[] punchesByStart;
            if (dangerOfWrongPunchCombination)
            {
                // punchesByStart is the same reference as punches, so this sorts the caller's
                // array in place, purely by punch time.
                punchesByStart = punches;
                Array.Sort(punchesByStart, (x, y) => { return PunchBase.CompareTimeOrder(x.Punch, y.Punch); });
            }
            else
            {
                switch (eventObj.NumberDownloads)
                {
                    case NumberDownloads.One:
                        // Same in-place sort, but by card order with time as the tie-break.
                        punchesByStart = punches;
                        Array.Sort(punchesByStart, CompareCardOrderForCombination);
                        break;
                    case NumberDownloads.Multiple:
                        List<MultipleDownloadPunch> multipleDownloadPunches = new List<MultipleDownloadPunch>();
                        // Distinct downloads seen so far for each card, in input order.
                        Dictionary<int, List<Download>> numberDownloadsPerCard = new Dictionary<int, List<Download>>();
                        foreach (PunchBaseToSiCard punch in punches)
                        {
                            if (!numberDownloadsPerCard.ContainsKey(punch.Punch.CardNumber))
                            {
                                numberDownloadsPerCard.Add(punch.Punch.CardNumber, new List<Download>());
                            }
                            DownloadPunch downloadPunch = punch.Punch as DownloadPunch;
                            if (!numberDownloadsPerCard[punch.Punch.CardNumber].Contains(downloadPunch.Download))
                            {
                                numberDownloadsPerCard[punch.Punch.CardNumber].Add(downloadPunch.Download);
                            }
                            // The download number is how many distinct downloads of this card had
                            // been seen when this punch was reached. For example, a card's punches
                            // from downloads A, A, B get 1, 1, 2, so the input order of downloads
                            // matters.
                            multipleDownloadPunches.Add(new MultipleDownloadPunch(punch, numberDownloadsPerCard[punch.Punch.CardNumber].Count));
                        }
                        MultipleDownloadPunch[] multipleDownloadPunchesArray = multipleDownloadPunches.ToArray();
                        // Puts every card's first-download punches ahead of second-download
                        // punches, with card order deciding within the same number.
                        Array.Sort(multipleDownloadPunchesArray, CompareMultipleDownloadPunch);
                        List<PunchBaseToSiCard> multipleDownloadSortedPunches = new List<PunchBaseToSiCard>();
                        foreach(MultipleDownloadPunch multipleDownloadPunch in multipleDownloadPunchesArray)
                        {
                            multipleDownloadSortedPunches.Add(multipleDownloadPunch.Punch);
                        }
                        punchesByStart = multipleDownloadSortedPunches.ToArray();
                        break;
                    case NumberDownloads.Zero:
                        // Downloads are expected at this point, so Zero is treated as an error.
                        throw new ApplicationException("Should not have any downloads.");
                    default:
                        throw new ApplicationException("Unknown number of downloads.");
                }
            }

            PunchCompetitor[] allPunchCompetitors = allCompetitors.ToArray();
            List<PunchBaseToSiCard> resultPunches = new List<PunchBaseToSiCard>();
            List<CombinedPunch> combinedPunches = new List<CombinedPunch>();
            List<PunchBaseToSiCard> townedDownPunches = new List<PunchBaseToSiCard>();
            // Greedy grouping: each unplaced punch opens a group, and later unplaced punches join
            // when they match that opening punch, not each other. With a 30 s window, punches at
            // 10:00:00, 10:00:25 and 10:00:50 give one group of the first two, and the third opens
            // its own.
            for (int outer = 0; outer < punchesByStart.Length; outer++)
            {
                // resultPunches holds every punch already placed, so no punch is placed twice.
                if (!resultPunches.Contains(punchesByStart[outer]))
                {
                    CombinedPunch combinedPunch = new CombinedPunch(eventObj);
                    combinedPunch.AddPunch(punchesByStart[outer]);
                    combinedPunches.Add(combinedPunch);

                    resultPunches.Add(punchesByStart[outer]);
                    townedDownPunches.Clear();
                    for (int inner = outer + 1; inner < punchesByStart.Length; inner++)
                    {
                        if (!resultPunches.Contains(punchesByStart[inner]) &&
                            SameControl(eventObj, punchesByStart[outer], punchesByStart[inner]) &&
                            InTime(eventObj, punchesByStart[outer], punchesByStart[inner], maxSeparation))
                        {
                            // If we are here then the inner punch passed all the combining tests. However, when auto-combining we don't want to have two
                            // punches for the same competitor with one on there and one off there. So now we test for this condition and only add the 
                            // inner punch if it isn't the case.
                            bool nullCreditExists = false;
                            // Punches without an SiCard have no competitor and skip this test.
                            // Otherwise the group's existing punches for the same competitor are
                            // fetched.
                            PunchBase[] nullCreditTestPunches = punchesByStart[inner].SiCard == null ? new PunchBase[0] : combinedPunch.GetPunchesForCompetitor(GetPunchCompetitor(punchesByStart[inner].SiCard));
                            // This only matters when this competitor already has a punch in the
                            // group; a competitor's first punch in the group is always added.
                            if (nullCreditTestPunches.Length > 0)
                            {
                                if (punchesByStart[inner].Punch.PunchStatus == PunchDataStatus.Present && punchesByStart[inner].Punch.PunchDateTime == null)
                                {
                                    nullCreditExists = true; // the inner punch is a non-timed punch present.
                                }
                                else
                                {
                                    foreach(PunchBase punch in nullCreditTestPunches)
                                    {
                                        if (punch.PunchStatus == PunchDataStatus.Present && punch.PunchDateTime == null)
                                        {
                                            nullCreditExists = true; // there is already a non-timed punch present for this competitor.
                                            break;
                                        }
                                    }
                                }
                            }
                            // A rejected inner punch stays unplaced and can still open or join a
                            // later group.
                            if (!nullCreditExists)
                            {
                                combinedPunch.AddPunch(punchesByStart[inner]);
                                resultPunches.Add(punchesByStart[inner]);
                            }
                        }
                    }
                }
            }

            CombinedPunch[] sortedCombinedPunches = combinedPunches.ToArray();
            // Groups are re-sorted by time only when card order was untrusted. Otherwise they keep
            // the card or download order in which they were opened.
            if (dangerOfWrongPunchCombination)
            {
                Array.Sort(sortedCombinedPunches, CombinedPunchComparisonByTime);
            }
            return new PunchCombinationResult(allPunchCompetitors, dangerOfWrongPunchCombination, sortedCombinedPunches);
        }

        private static int CompareMultipleDownloadPunch(MultipleDownloadPunch x, MultipleDownloadPunch y)
        {
            // Download number first, then card order with time as the tie-break.
            int comparison = x.DownloadNumber.CompareTo(y.DownloadNumber);
            if (comparison == 0)
            {
                comparison = CompareCardOrderForCombination(x.Punch, y.Punch);
            }
            return comparison;
        }

        // If we get the same punch hanging around for different competitors then just compare so that the same ordering result is obtained.
        private static int CompareCardOrderForCombination(PunchBaseToSiCard x, PunchBaseToSiCard y)
        {
            // Card order decides; equal cards fall back to time order, so the same punch reached
            // for different competitors always sorts the same way.
            int comparison = PunchDataHelper.CompareCardOrder(x.Punch, y.Punch);
            if (comparison == 0)
            {
                comparison = PunchBase.CompareTimeOrder(x.Punch, y.Punch);
            }
            return comparison;
        }

        private static bool SameControl(Event eventObj, PunchBaseToSiCard x, PunchBaseToSiCard y)
        {
            StationConfigCourse xStationConfig = PunchDataHelper.GetStationConfigCourse(x.Punch);
            StationConfigCourse yStationConfig = PunchDataHelper.GetStationConfigCourse(y.Punch);

            // Equality by ==, which also covers both being null.
            if (xStationConfig == yStationConfig)
            {
                return true;
            }

            // A station config on only one side can't match the other side.
            if (xStationConfig == null || yStationConfig == null)
            {
                return false;
            }

            // The match is tried from each side because either station may be the one that
            // resolves to a control master.
            ControlMaster xControlMaster = eventObj.GetControlMasterForStation(xStationConfig);
            if (xControlMaster != null && xControlMaster.ContainsStationCourseMatch(yStationConfig))            
            {
                return true;
            }

            ControlMaster yControlMaster = eventObj.GetControlMasterForStation(yStationConfig);
            if (yControlMaster != null && yControlMaster.ContainsStationCourseMatch(xStationConfig))
            {
                return true;
            }

            return false;
        }

        private static bool InTime(Event eventObj, PunchBaseToSiCard x, PunchBaseToSiCard y, TimeSpan defaultMaxSeparation)
        {
            bool testResult = false;

            TimeSpan? maxSeparation = defaultMaxSeparation;

            // The first punch's control master wins; the second punch's is used only when the
            // first has none.
            ControlMaster controlMaster = eventObj.GetControlMasterForStation(x.Punch.StationConfig);

            if (controlMaster == null)
            {
                controlMaster = eventObj.GetControlMasterForStation(y.Punch.StationConfig);
            }

            if (controlMaster != null)
            {
                if (controlMaster.PunchWindow != null)
                {
                    // A control master's own window replaces the passed-in one, including a zero
                    // forced by forceNoActualCombination.
                    maxSeparation = controlMaster.PunchWindow;
                }
            }

            // A zero or negative window means the pair never counts as in time.
            if (maxSeparation > TimeSpan.Zero)
            {
                TimeSpan? timeSeparation = null;
                TimeSpan? xTime = x.Punch.CalculatedTimeOfDay;
                TimeSpan? yTime = y.Punch.CalculatedTimeOfDay;
                // Absolute difference; e.g. 10:00:05 and 10:00:30 are 25 s apart and pass a 30 s
                // window.
                if (yTime != null && xTime != null)
                {
                    if (yTime > xTime)
                    {
                        timeSeparation = yTime.Value.Subtract(xTime.Value);
                    }
                    else
                    {
                        timeSeparation = xTime.Value.Subtract(yTime.Value);
                    }
                }

                // If either punch has no calculated time, the pair counts as in time.
                if (timeSeparation == null || timeSeparation <= maxSeparation)
                {
                    testResult = true;
                }
            }

            return testResult;
        }

        private static int CombinedPunchComparisonByTime(CombinedPunch x, CombinedPunch y)
        {
            int comparison = 0;
            // Compares the groups punch by punch in time order. When all compared punches tie and
            // one group runs out first, the shorter group sorts first.
            int longestCombinedPunchesLength = Math.Max(x.Punches.Length, y.Punches.Length);
            for (int j = 0; comparison == 0 && j < longestCombinedPunchesLength; j++)
            {
                if (j < (x.Punches.Length) && j >= (y.Punches.Length))
                {
                    comparison = 1;
                }
                else if (j >= (x.Punches.Length) && j < (y.Punches.Length))
                {
                    comparison = -1;
                }
                else
                {
                    comparison = PunchBase.CompareTimeOrder(x.Punches[j], y.Punches[j]);
                }
            }

            // On a full tie, groups with a control master sort before those without, and two
            // control masters are ordered by ControlMaster.Compare.
            if (comparison == 0)
            {
                ControlMaster controlMasterX = x.eventObj.GetControlMasterForStation(x.StationConfig);
                ControlMaster controlMasterY = y.eventObj.GetControlMasterForStation(y.StationConfig);
                if (controlMasterX == null && controlMasterY == null)
                {
                    comparison = 0;
                }
                else if (controlMasterX != null && controlMasterY == null)
                {
                    comparison = -1;
                }
                else if (controlMasterX == null && controlMasterY != null)
                {
                    comparison = 1;
                }
                else
                {
                    comparison = ControlMaster.Compare(controlMasterX, controlMasterY);
                }
            }

            return comparison;
        }

        private static PunchCompetitor GetPunchCompetitor(SiCard siCard)
        {
            // Under specific-competitor allocation the key is built from entry plus competitor, so
            // all of a person's cards map to one competitor. Otherwise it is built from the card
            // itself.
            if (siCard.EntryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor) // Competitor has a specific nominated card.
            {
                return new PunchCompetitor(siCard.EntryEvent, siCard.Competitor);
            }
            return new PunchCompetitor(siCard);
        }

        private void AddPunch(PunchBaseToSiCard punch)
        {
            // Every punch goes into the flat list; only punches with an SiCard are also filed
            // under their competitor.
            this.punches.Add(punch.Punch);
            if (punch.SiCard == null)
            {
                return;
            }
            PunchCompetitor punchCompetitor = GetPunchCompetitor(punch.SiCard);
            if (!this.punchesPerCompetitor.ContainsKey(punchCompetitor))
            {
                this.punchesPerCompetitor.Add(punchCompetitor, new List<PunchBase>());
            }
            this.punchesPerCompetitor[punchCompetitor].Add(punch.Punch);
        }

        public CombinedPunchTime PunchTime(CombinedPunchMinMax minMax)
        {
            // Each competitor's timed punches are reduced to one time, min or max per
            // MinTimesWithinCompetitors. Those per-competitor times are then reduced per
            // MinTimesAcrossCompetitors. Untimed punches are skipped, and a competitor with no
            // timed punch contributes nothing.
            List<TimeSpan> allTimeSpans = new List<TimeSpan>();
            bool mixedPunches = false;
            string tempCompetitorTitle = String.Empty;
            foreach (PunchCompetitor punchCompetitor in this.punchesPerCompetitor.Keys)
            {
                // Only the last competitor's title survives the loop, and it appears in the
                // two-step legend.
                tempCompetitorTitle = punchCompetitor.Title;
                List<TimeSpan> timeSpanForPunchCompetitor = new List<TimeSpan>();
                foreach (PunchBase punch in this.punchesPerCompetitor[punchCompetitor])
                {
                    TimeSpan? punchTime = punch.CalculatedTimeOfDay;
                    if (punchTime != null)
                    {
                        timeSpanForPunchCompetitor.Add(punchTime.Value);
                    }
                }
                if (timeSpanForPunchCompetitor.Count > 0)
                {
                    TimeSpan[] timeSpansForPunchCompetitor = timeSpanForPunchCompetitor.ToArray();
                    allTimeSpans.Add(minMax.MinTimesWithinCompetitors ? 
                        TimeFunctions.MinTime(timeSpansForPunchCompetitor) :
                        TimeFunctions.MaxTime(timeSpansForPunchCompetitor));
                    // Records that some competitor had more than one timed punch, so the
                    // within-competitor choice mattered.
                    if (timeSpansForPunchCompetitor.Length > 1)
                    {
                        mixedPunches = true;
                    }
                }                
            }
            
            TimeSpan? overallTime;
            if (allTimeSpans.Count == 0)
            {
                // No timed punch anywhere gives a null time.
                overallTime = null;
            }
            else if (minMax.MinTimesAcrossCompetitors)
            {
                overallTime = TimeFunctions.MinTime(allTimeSpans.ToArray());
            }
            else
            {
                overallTime = TimeFunctions.MaxTime(allTimeSpans.ToArray());
            }

            // Determine the text that will be used to describe whether mins or maxes are being combined.
            string minMaxLegend;
            if (allTimeSpans.Count <= 1 && !mixedPunches) // Only a single punch so min/max isn't any interest.
            {
                minMaxLegend = String.Empty;
            }
            else
            {
                // Calculate whether the answer is min or max based of the fact that when we combine across people, we take the 
                // opposite to the people.
                bool? minimum = null;
                // Both choices agree, so a single word describes the result.
                if (minMax.MinTimesAcrossCompetitors == minMax.MinTimesWithinCompetitors)
                {
                    minimum = minMax.MinTimesAcrossCompetitors;
                }
                else if (!mixedPunches)
                {
                    // Choosing the details if they are all from the same "person", based on the over-ride, since otherwise we are always being min/max based on person
                    // and not based on "event".
                    minimum = minMax.MinTimesAcrossCompetitors;
                }
                else if (allTimeSpans.Count <= 1)
                {
                    // Only one competitor gave a time but it had several punches, so only the
                    // within choice mattered.
                    minimum = minMax.MinTimesWithinCompetitors;
                }
                // minimum stays null only when the choices differ, some competitor had several
                // timed punches and more than one competitor gave a time. For example, min within
                // and max across reads "First for each <title> then Last of those".
                if (minimum != null)
                {
                    minMaxLegend = MinMaxText(minimum.Value);
                }
                else
                {
                    minMaxLegend = MinMaxText(minMax.MinTimesWithinCompetitors) + " for each " + tempCompetitorTitle + " then " + MinMaxText(minMax.MinTimesAcrossCompetitors) + " of those";
                }
            }

            return new CombinedPunchTime(overallTime, minMaxLegend);
        }

        public StationMode? PunchStationMode
        {
            get
            {
                // Taken from the first punch added; an empty group gives null.
                if (this.punches.Count > 0)
                {
                    return this.punches[0].PunchStationMode;
                }
                else
                {
                    return null;
                }
            }
        }

        public PunchBase[] Punches
        {
            get
            {
                // ToArray returns a new array each call, so callers can't change the group's list
                // through it.
                return this.punches.ToArray();
            }
        }

        public int NumberPunched
        {
            get
            {
                // Counts distinct competitors, not punches; punches without an SiCard are not
                // counted.
                return this.punchesPerCompetitor.Count;
            }
        }

        public PunchCompetitor[] PunchCompetitors
        {
            get 
            {
                List<PunchCompetitor> allPunchCompetitors = new List<PunchCompetitor>();
                foreach (PunchCompetitor punchCompetitor in this.punchesPerCompetitor.Keys)
                {
                    allPunchCompetitors.Add(punchCompetitor);
                }
                return allPunchCompetitors.ToArray(); 
            }
        }

        public PunchBase[] GetPunchesForCompetitor(PunchCompetitor punchCompetitor)
        {
            // Returns an empty array, not null, for a competitor with no punch in the group.
            if (this.punchesPerCompetitor.ContainsKey(punchCompetitor))
            {
                return this.punchesPerCompetitor[punchCompetitor].ToArray();
            }
            else
            {
                return new PunchBase[0];
            }
        }

        public PunchBase GetPunchForCompetitor(PunchCompetitor punchCompetitor, bool useMinTimesWithinCompetitor)
        {
            return GetPunch(GetPunchesForCompetitor(punchCompetitor), useMinTimesWithinCompetitor);
        }

        /// <summary>
        /// Matches punches by card number, including those without an SiCard, then picks one as
        /// GetPunch does.
        /// </summary>
        public PunchBase GetPunchForCard(int cardNumber, bool useMinTimesWithinCompetitor)
        {
            List<PunchBase> punchesForCard = new List<PunchBase>();
            foreach (PunchBase punch in this.Punches)
            {
                if (punch.CardNumber == cardNumber)
                {
                    punchesForCard.Add(punch);
                }
            }

            return GetPunch(punchesForCard.ToArray(), useMinTimesWithinCompetitor);
        }

        private PunchBase GetPunch(PunchBase[] allPunches, bool useMinTimesWithinCompetitor)
        {
            // Empty gives null, and a single punch is returned as is, timed or not. Otherwise
            // untimed punches are held only until a timed one appears, then the earliest or latest
            // timed punch wins; e.g. untimed, 10:02, 10:01 with min picks 10:01.
            if (allPunches.Length == 0)
            {
                return null;
            }
            else if (allPunches.Length == 1)
            {
                return allPunches[0];
            }
            else
            {
                PunchBase result = null;
                foreach (PunchBase punch in allPunches)
                {
                    if (result == null || result.CalculatedTimeOfDay == null)
                    {
                        result = punch; // Code below won't work without a timed result.
                        continue;
                    }
                    if (punch.CalculatedTimeOfDay != null)
                    {
                        if (useMinTimesWithinCompetitor)
                        {
                            if (punch.CalculatedTimeOfDay.Value < result.CalculatedTimeOfDay.Value)
                            {
                                result = punch;
                            }
                        }
                        else
                        {
                            if (punch.CalculatedTimeOfDay.Value > result.CalculatedTimeOfDay.Value)
                            {
                                result = punch;
                            }
                        }
                    }
                }
                return result;
            }
        }

        public bool IsNullCredit
        {
            get
            {
                // True when every punch is present but untimed, and also for a group with no
                // punches.
                foreach (PunchBase punch in this.Punches)
                {
                    if (punch.PunchStatus != PunchDataStatus.Present || punch.PunchDateTime != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool AnyNonNullPunchTimes
        {
            get
            {
                foreach (PunchBase punch in this.Punches)
                {
                    if (punch.PunchDateTime != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public int? ControlCode
        {
            get 
            {
                // The first non-null control code in punch order.
                foreach (PunchBase punch in this.Punches)
                {
                    if (punch.ControlCode != null)
                    {
                        return punch.ControlCode.Value;
                    }
                }
                return null;
            }
        }

        public StationConfigCourse StationConfig
        {
            get
            {
                // Built from the first punch's station mode and the first known control code; it
                // is null when neither is known.
                StationMode? stationMode = this.PunchStationMode;
                int? controlCode = this.ControlCode;
                if (stationMode != null && controlCode != null)
                {
                    return new StationConfigCourse(stationMode.Value, controlCode.Value);
                }
                else if (stationMode != null)
                {
                    return new StationConfigCourse(stationMode.Value);
                }
                else if (controlCode != null)
                {
                    return new StationConfigCourse(controlCode.Value);
                }
                return null;
            }
        }

        public PunchDataStatus Status
        {
            get
            {
                // The first punch that is Present or Missing decides, so order matters: Missing
                // then Present gives Missing. Registered is returned only when no punch is either.
                foreach (PunchBase punch in this.Punches)
                {
                    if (punch.PunchStatus == PunchDataStatus.Present)
                    {
                        return PunchDataStatus.Present;
                    }
                    else if (punch.PunchStatus == PunchDataStatus.Missing)
                    {
                        return PunchDataStatus.Missing;
                    }
                }
                return PunchDataStatus.Registered;
            }
        }

        /// <summary>
        /// Pairs a punch with its per-card download number so the Multiple branch of Combine can
        /// sort on both.
        /// </summary>
        private class MultipleDownloadPunch
        {
            private PunchBaseToSiCard punch;
            private int downloadNumber;
            public MultipleDownloadPunch(PunchBaseToSiCard punch, int downloadNumber)
            {
                this.punch = punch;
                this.downloadNumber = downloadNumber;
            }

            public PunchBaseToSiCard Punch
            {
                get
                {
                    return this.punch;
                }
            }

            public int DownloadNumber
            {
                get
                {
                    return this.downloadNumber;
                }
            }

        }
    }
}
