/*
 * Scores three kinds of complex-scoring rules: deals, speed controls and laps. Each rule has a
 * processor whose ProcessPunch is called once per team punch, with a flag saying whether the punch
 * is already invalid. Each processor keeps state across those calls (visited controls, group punch
 * lists, reset flags, lap start times and counts), so the outcome depends on the order in which
 * punches arrive. Results go onto the result line as notes and as point details.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            partial class DealResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Wraps one accepted deal-control punch with the deal value of its control and a
                /// flag that marks it as spent once it has counted towards a deal.
                /// </summary>
                class DealPunch
                {
                    DealResultProcessor processor;
                    TeamPunch punch;
                    decimal value;
                    /// <summary>
                    /// Starts false and is only set by UsedIt, so a punch can join at most one
                    /// successful deal.
                    /// </summary>
                    bool used = false;

                    public DealPunch(DealResultProcessor processor, TeamPunch punch, decimal value)
                    {
                        this.processor = processor;
                        this.punch = punch;
                        this.value = value;
                    }

                    /// <summary>
                    /// Both times come from the owning processor, so a punch by several cards spans
                    /// from the earliest to the latest card time that the processor reports.
                    /// </summary>
                    public TimeSpan MinTime
                    {
                        get { return processor.MinPunchTime(punch); }
                    }

                    public TimeSpan MaxTime
                    {
                        get { return processor.MaxPunchTime(punch); }
                    }

                    public decimal Value
                    {
                        get { return value; }
                    }

                    /// <summary>
                    /// Returns true as soon as any card that punched this control also appears
                    /// among the cards of any of the given punches. It returns false if either side
                    /// has no cards or the array is empty.
                    /// </summary>
                    public bool ContainsCardNumbers(DealPunch[] otherPunches)
                    {
                        foreach (CardNumber number in punch.CardNumbersPunched)
                        {
                            foreach (DealPunch otherPunch in otherPunches)
                            {
                                foreach (CardNumber otherNumber in otherPunch.punch.CardNumbersPunched)
                                {
                                    if (number == otherNumber)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }

                        return false;
                    }

                    public bool Used
                    {
                        get { return used; }
                    }

                    public void UsedIt()
                    {
                        used = true;
                    }
                }

                /// <summary>
                /// Considers only valid punches at deal controls. Each accepted punch is added to
                /// its group's history, and the method then tries to build a deal ending at this
                /// punch under the same-group or different-group rule. If the deal qualifies,
                /// points are awarded and the punches involved are marked used. The method returns
                /// false on every path.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        if (punch.Control.ComplexScoringConfig.DealControl != null)
                        {
                            // When revisits are not allowed, a repeat visit only gets a note: it
                            // is not recorded, not added to the group, and cannot start a deal.
                            if (!Result.course.ComplexScoringConfig.DealSettings.AllowRevisitDealControls && visitedBeforeComponent.VisitedBefore(punch.Control))
                            {
                                line.AddNote("Visited before");
                            }
                            else
                            {
                                // Registered before the deal is built, so a later punch of this
                                // control counts as a revisit whether or not a deal results.
                                visitedBeforeComponent.AddControlVisit(punch.Control);

                                DealPunch dealPunch = new DealPunch(this, punch, punch.Control.ComplexScoringConfig.DealControl.Value);
                                // The new punch is appended to its group's history before any
                                // search, so it is the last entry of that list.
                                punchesPerGroup[punch.Control.ComplexScoringConfig.DealControl.GroupName].Add(dealPunch);

                                // The candidate deal always begins with the current punch. Other
                                // punches are then added, most recent first.
                                List<DealPunch> punches = new List<DealPunch>();
                                punches.Add(dealPunch);

                                bool enough = false;

                                if (Result.course.ComplexScoringConfig.DealSettings.Item is ComplexScoringConfig.DealSettingsSameGroup)
                                {
                                    DealSettingsSameGroup item = Result.course.ComplexScoringConfig.DealSettings.Item as DealSettingsSameGroup;
                                    // Works on a copy so that filtering out older punches does not
                                    // change the stored group history.
                                    List<DealPunch> tmpList = new List<DealPunch>(punchesPerGroup[punch.Control.ComplexScoringConfig.DealControl.GroupName]);

                                    // For both options, only same-group punches whose MinTime is
                                    // not earlier than the latest MinTime seen in any other group
                                    // stay candidates. For example, with other-group punches at
                                    // 10:00 and 12:00, same-group punches before 12:00 are
                                    // dropped. If no other group has punches, maxTime stays zero
                                    // and nothing is dropped.
                                    if (item.OneDealAtATime || item.ProhibitSameGroupDealTwiceInARow)
                                    {
                                        // Check whether another control we have punched in another group is more recent
                                        TimeSpan maxTime = TimeSpan.Zero;
                                        foreach (string groupName in punchesPerGroup.Keys)
                                        {
                                            if (groupName != punch.Control.ComplexScoringConfig.DealControl.GroupName)
                                            {
                                                foreach (DealPunch tmpDealPunch in punchesPerGroup[groupName])
                                                {
                                                    if (tmpDealPunch.MinTime > maxTime)
                                                    {
                                                        maxTime = tmpDealPunch.MinTime;
                                                    }
                                                }
                                            }
                                        }

                                        // Remove those punches that are before the one from another group if this dealsetting is active
                                        foreach (DealPunch tmpDealPunch in tmpList.ToArray())
                                        {
                                            if (tmpDealPunch.MinTime < maxTime)
                                            {
                                                tmpList.Remove(tmpDealPunch);
                                            }
                                        }
                                    }

                                    // With ProhibitSameGroupDealTwiceInARow, no deal is tried once
                                    // more same-group punches remain since the last other-group
                                    // punch than NumberForDeal. For example, with NumberForDeal 2
                                    // and three punches left, enough stays false.
                                    if (!item.ProhibitSameGroupDealTwiceInARow || (tmpList.Count <= item.NumberForDeal))
                                    {
                                        // Starting at Count - 2 skips the last entry, which is the
                                        // punch just appended unless filtering removed it. Walking
                                        // backwards prefers the most recent unused punches.
                                        for (int i = tmpList.Count - 2; i >= 0; i--)
                                        {
                                            if (!tmpList[i].Used)
                                            {
                                                // Unless SamePairDeal is set, a punch is skipped if
                                                // any of its cards already appears in a chosen
                                                // punch, so each card contributes at most once.
                                                if ((Result.course.ComplexScoringConfig.DealSettings.SamePairDeal)
                                                    || (!tmpList[i].ContainsCardNumbers(punches.ToArray())))
                                                {
                                                    punches.Add(tmpList[i]);

                                                    if (punches.Count == item.NumberForDeal)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // For example, with NumberForDeal 3 and a group history [A
                                        // used, B, C, new], the candidates are new, C and B, so
                                        // enough is true. If only one earlier unused punch exists,
                                        // enough is false and nothing is marked.
                                        enough = punches.Count == item.NumberForDeal;
                                    }
                                }
                                else if (Result.course.ComplexScoringConfig.DealSettings.Item is ComplexScoringConfig.DealSettingsDifferentGroup)
                                {
                                    // Takes at most one punch from each other group: the most
                                    // recent unused one that passes the card check. Groups with no
                                    // eligible punch contribute nothing.
                                    foreach (string groupName in punchesPerGroup.Keys)
                                    {
                                        if (groupName != punch.Control.ComplexScoringConfig.DealControl.GroupName)
                                        {
                                            for (int i = punchesPerGroup[groupName].Count - 1; i >= 0; i--)
                                            {
                                                if (!punchesPerGroup[groupName][i].Used)
                                                {
                                                    if ((Result.course.ComplexScoringConfig.DealSettings.SamePairDeal)
                                                        || (!punchesPerGroup[groupName][i].ContainsCardNumbers(punches.ToArray())))
                                                    {
                                                        punches.Add(punchesPerGroup[groupName][i]);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The candidates must number exactly the groups with recorded
                                    // punches, the current group included. For example, with
                                    // groups G1, G2 and G3 and the current punch in G1, unused
                                    // punches from both G2 and G3 are needed.
                                    enough = punches.Count == punchesPerGroup.Count;
                                }
                                else
                                {
                                    // Any deal settings item other than the two handled kinds
                                    // stops processing with an exception.
                                    throw new ApplicationException("Unknown deal settings item.");
                                }

                                if (enough)
                                {
                                    // The sentinels start at the opposite extremes, so the first
                                    // candidate sets both bounds.
                                    TimeSpan maxTimes = TimeSpan.MinValue;
                                    TimeSpan minTimes = TimeSpan.MaxValue;
                                    decimal pointsTotal = 0;

                                    foreach (DealPunch punchInsert in punches)
                                    {
                                        if (punchInsert.MinTime < minTimes)
                                        {
                                            minTimes = punchInsert.MinTime;
                                        }

                                        if (punchInsert.MaxTime > maxTimes)
                                        {
                                            maxTimes = punchInsert.MaxTime;
                                        }

                                        pointsTotal += punchInsert.Value;
                                    }

                                    // A total below MinValue only gets a note showing the points
                                    // reached. The punches stay unused and can still join a later
                                    // deal.
                                    if (pointsTotal < Result.course.ComplexScoringConfig.DealSettings.MinValue)
                                    {
                                        line.AddNote("Only " + Result.course.FormatPoints(pointsTotal, true, Result.course.ComplexScoringConfig.DealSettings.PointsSetNumber));
                                    }
                                    else
                                    {
                                        // The time the deal took, from the earliest MinTime to the
                                        // latest MaxTime among the candidates.
                                        TimeSpan timeDifference = maxTimes - minTimes;

                                        foreach (DealBand band in Result.course.ComplexScoringConfig.DealSettings.DealBand)
                                        {
                                            // Both band ends are inclusive and the first matching
                                            // band wins. If no band matches, no note or points are
                                            // added and the punches stay unused.
                                            if ((band.From <= timeDifference) && (band.To >= timeDifference))
                                            {
                                                line.AddNote(Result.course.ComplexScoringConfig.DealSettings.DealWord);

                                                // The band percentage scales the summed values. For
                                                // example, a total of 30 with a 50 percent band
                                                // gives 15.
                                                decimal dealValue = (pointsTotal * band.Percentage) / 100;

                                                ResultDetail detail = new ResultDetail(Result, line);

                                                detail.AddPoints(Result.course.ComplexScoringConfig.DealSettings.PointsSetNumber, dealValue);

                                                // Kept in award order so that ExportColumns can list
                                                // each deal's value.
                                                listDealValues.Add(dealValue);

                                                // Marking only happens after points are awarded, so
                                                // failed attempts leave their punches available.
                                                foreach (DealPunch punchInsert in punches)
                                                {
                                                    punchInsert.UsedIt();
                                                }

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Adds MaxNumDealsExport columns after the base columns, named DealWord plus a
                /// 1-based index, holding the value of each deal in award order. For example, with
                /// three columns and two deals, the third column is empty. Deals beyond the column
                /// count are not exported.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);

                        for (int i = 0; i < Result.course.ComplexScoringConfig.DealSettings.MaxNumDealsExport; i++)
                        {
                            list.Add(new ExportColumnString(Result.entryConcrete, listDealValues.Count>i ? listDealValues[i].ToString() : string.Empty, Result.course.ComplexScoringConfig.DealSettings.DealWord + (i + 1).ToString()));
                        }

                        return list.ToArray();
                    }
                }
            }

            /// <summary>
            /// Scores speed controls, which can each be scored once and need a reset control
            /// between scorings. Scoring itself is handled by the number-punched bonus/penalty
            /// component.
            /// </summary>
            class SpeedResultProcessor : ResultProcessorBaseOld
            {
                VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();
                NumberPunchedBonusPenaltyResultComponent numberPunchedBonusPenaltyResultComponent = new NumberPunchedBonusPenaltyResultComponent();
                /// <summary>
                /// Starts true, so the first speed control needs no reset beforehand.
                /// </summary>
                bool isReset = true;

                public SpeedResultProcessor(ComplexScoringResult result) : base(result) 
                {
                }

                /// <summary>
                /// Applies only when some control in the course's OnlyVariant carries a speed
                /// control configuration.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get 
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.SpeedControl != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        // Checked before the speed test, so a control configured as both reset and
                        // speed control re-arms itself and can then score.
                        if (punch.Control.ComplexScoringConfig.SpeedResetControl != null)
                        {
                            isReset = true;
                        }

                        if (punch.Control.ComplexScoringConfig.SpeedControl != null)
                        {
                            // A repeat visit is rejected even after a reset.
                            if (visitedBeforeComponent.VisitedBefore(punch.Control))
                            {
                                line.AddNote("Already visited");
                            }
                            else if (!isReset)
                            {
                                // A punch rejected for a missing reset is not recorded as visited,
                                // so the same control can still score after a later reset.
                                line.AddNote("Not reset");
                            }
                            else
                            {
                                // The punch count and the control's own bonus/penalty
                                // configuration decide what this component adds.
                                numberPunchedBonusPenaltyResultComponent.ProcessPunch(Result, line, punch.Control, punch.PunchCount,
                                    punch.Control.ComplexScoringConfig.SpeedControl.NumberPunchedBonusPenalty);

                                isReset = false; // Once somebody punch a speed control then a speed reset is required
                                // A control is recorded only when it scores, and the flag is
                                // cleared, so the next speed control must be preceded by a reset
                                // punch.
                                visitedBeforeComponent.AddControlVisit(punch.Control);
                            }
                        }
                    }

                    return false;
                }
            }

            partial class LapResultProcessor : ResultProcessorBaseOld
            {
                ElectronicEstimateResultComponent estimateComponent = new ElectronicEstimateResultComponent();
                TimeControlResultComponent timeControlComponent = new TimeControlResultComponent();
                PointsControlResultComponent pointsControlComponent = new PointsControlResultComponent();

                /// <summary>
                /// Three separate instances, one each for bonuses on complete laps, penalties on
                /// incomplete laps and penalties on the lap count limits.
                /// </summary>
                BonusPenaltyTimeOrPointsResultComponent completeLapBonusComponent = new BonusPenaltyTimeOrPointsResultComponent();
                BonusPenaltyTimeOrPointsResultComponent incompleteLapPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();
                BonusPenaltyTimeOrPointsResultComponent minMaxLapsPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();

                /// <summary>
                /// The per-card tables are keyed by LapSettingsNumber, then by card (and, for lap
                /// counts, by course number in between). A null start time means that card has not
                /// started its lap.
                /// </summary>
                Dictionary<int, Dictionary<CardNumber, TimeSpan?>> cardNumbersStartTimes = new Dictionary<int, Dictionary<CardNumber, TimeSpan?>>();
                Dictionary<int, Dictionary<CardNumber, List<CourseControl>>> cardNumbersToCurrentLapCourseControls = new Dictionary<int, Dictionary<CardNumber, List<CourseControl>>>();
                Dictionary<int, Dictionary<CardNumber, int?>> cardNumbersToCurrentCourse = new Dictionary<int, Dictionary<CardNumber, int?>>();
                Dictionary<int, Dictionary<int, Dictionary<CardNumber, int>>> cardNumbersToLapCount = new Dictionary<int, Dictionary<int, Dictionary<CardNumber, int>>>();
                /// <summary>
                /// The team-wide equivalents of the per-card tables, used when a lap setting is not
                /// per card, with one start time, control list, current course and lap count per
                /// setting.
                /// </summary>
                Dictionary<int, TimeSpan?> teamStartTimes = new Dictionary<int, TimeSpan?>();
                Dictionary<int, List<CourseControl>> teamCurrentLapCourseControls = new Dictionary<int, List<CourseControl>>();
                Dictionary<int, int?> teamCurrentCourse = new Dictionary<int, int?>();
                Dictionary<int, Dictionary<int, int>> teamLapCount = new Dictionary<int, Dictionary<int, int>>();

                /// <summary>
                /// These tables are keyed by LapSettingsNumber and then course number. Every lap
                /// setting fills them, whichever mode it uses.
                /// </summary>
                Dictionary<int, Dictionary<int, RankingTimeResultComponent>> rankingTimeComponent = new Dictionary<int, Dictionary<int, RankingTimeResultComponent>>();
                Dictionary<int, Dictionary<int, bool>> estimateBonusAwarded = new Dictionary<int, Dictionary<int, bool>>();

                /// <summary>
                /// fastestLap starts at TimeSpan.MaxValue, so any real lap time is smaller.
                /// </summary>
                Dictionary<int, Dictionary<int, TimeSpan>> fastestLap = new Dictionary<int, Dictionary<int, TimeSpan>>();
                Dictionary<int, Dictionary<int, int>> numberOfLapsDoneBeforeAllDoneOne = new Dictionary<int, Dictionary<int, int>>();
                Dictionary<int, Dictionary<int, bool>> allCompletedOneLap = new Dictionary<int, Dictionary<int, bool>>();
                Dictionary<int, Dictionary<int, int>> incompleteLaps = new Dictionary<int, Dictionary<int, int>>();
                Dictionary<int, Dictionary<int, ResultDetailTotal>> minLapsPenalties = new Dictionary<int, Dictionary<int, ResultDetailTotal>>();

                /// <summary>
                /// Builds an entry for every lap setting, card and course before any punch is
                /// processed, so later lookups find their keys. Duplicate setting numbers, course
                /// numbers within a setting, or cards make Dictionary.Add throw.
                /// </summary>
                public LapResultProcessor(ComplexScoringResult result) : base(result) 
                {
                    // When no lap settings exist, every table stays empty. ProcessPunch then finds
                    // no matching setting, so only electronic estimate controls are handled.
                    if (ProcessorApplies)
                    {
                        foreach (LapSettings lapSettings in Result.course.ComplexScoringConfig.LapSettings)
                        {
                            if (lapSettings.PerCard)
                            {
                                cardNumbersStartTimes.Add(lapSettings.LapSettingsNumber, new Dictionary<CardNumber, TimeSpan?>());
                                cardNumbersToCurrentLapCourseControls.Add(lapSettings.LapSettingsNumber, new Dictionary<CardNumber, List<CourseControl>>());
                                cardNumbersToCurrentCourse.Add(lapSettings.LapSettingsNumber, new Dictionary<CardNumber, int?>());
                                cardNumbersToLapCount.Add(lapSettings.LapSettingsNumber, new Dictionary<int, Dictionary<CardNumber, int>>());

                                // Each card starts with no start time, an empty control list and
                                // no current course.
                                foreach (CardNumber cardNumber in result.cardNumbers)
                                {
                                    cardNumbersToCurrentLapCourseControls[lapSettings.LapSettingsNumber].Add(cardNumber, new List<CourseControl>());
                                    cardNumbersStartTimes[lapSettings.LapSettingsNumber].Add(cardNumber, null);
                                    cardNumbersToCurrentCourse[lapSettings.LapSettingsNumber].Add(cardNumber, null);

                                    // No start time defined...assume the time is 00:00 for start control
                                    if (lapSettings.StartType == LapStartControlType.ZeroTime)
                                    {
                                        cardNumbersStartTimes[lapSettings.LapSettingsNumber][cardNumber] = TimeSpan.Zero;
                                    }
                                }
                            }
                            else
                            {
                                teamStartTimes.Add(lapSettings.LapSettingsNumber, null);
                                teamCurrentLapCourseControls.Add(lapSettings.LapSettingsNumber, new List<CourseControl>());
                                teamCurrentCourse.Add(lapSettings.LapSettingsNumber, null);
                                teamLapCount.Add(lapSettings.LapSettingsNumber, new Dictionary<int, int>());

                                // No start time defined...assume the time is 00:00 for start control
                                if (lapSettings.StartType == LapStartControlType.ZeroTime)
                                {
                                    teamStartTimes[lapSettings.LapSettingsNumber] = TimeSpan.Zero;
                                }
                            }

                            // Lap counts start at 0, ranking components and minimum-lap penalties
                            // start as null, and the remaining per-course flags start false.
                            rankingTimeComponent.Add(lapSettings.LapSettingsNumber, new Dictionary<int, RankingTimeResultComponent>());
                            estimateBonusAwarded.Add(lapSettings.LapSettingsNumber, new Dictionary<int, bool>());
                            fastestLap.Add(lapSettings.LapSettingsNumber, new Dictionary<int, TimeSpan>());
                            numberOfLapsDoneBeforeAllDoneOne.Add(lapSettings.LapSettingsNumber, new Dictionary<int, int>());
                            allCompletedOneLap.Add(lapSettings.LapSettingsNumber, new Dictionary<int, bool>());
                            incompleteLaps.Add(lapSettings.LapSettingsNumber, new Dictionary<int, int>());
                            minLapsPenalties.Add(lapSettings.LapSettingsNumber, new Dictionary<int, ResultDetailTotal>());

                            foreach (LapCourse lapCourse in lapSettings.LapCourse)
                            {
                                if (lapSettings.PerCard)
                                {
                                    cardNumbersToLapCount[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, new Dictionary<CardNumber, int>());

                                    foreach (CardNumber cardNumber in result.cardNumbers)
                                    {
                                        cardNumbersToLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber].Add(cardNumber, 0);
                                    }
                                }
                                else
                                {
                                    teamLapCount[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, 0);
                                }
                                rankingTimeComponent[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, null);
                                estimateBonusAwarded[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, false);
                                fastestLap[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, TimeSpan.MaxValue);
                                numberOfLapsDoneBeforeAllDoneOne[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, 0);
                                allCompletedOneLap[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, false);
                                incompleteLaps[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, 0);

                                minLapsPenalties[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, null);
                            }
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get 
                    {
                        return ((Result.course.ComplexScoringConfig.LapSettings != null) && (Result.course.ComplexScoringConfig.LapSettings.Length > 0));
                    }
                }

                /// <summary>
                /// In per-card mode, returns the laps of all the result's cards added together, for
                /// example 3 + 2 = 5 for two cards. Team mode returns the single team counter.
                /// </summary>
                int TotalLaps(LapSettings lapSettings, int lapCourseNumber)
                {
                    if (lapSettings.PerCard)
                    {
                        int numberLaps = 0;
                        foreach (CardNumber cardNumber in Result.cardNumbers)
                        {
                            numberLaps += cardNumbersToLapCount[lapSettings.LapSettingsNumber][lapCourseNumber][cardNumber];
                        }

                        return numberLaps;
                    }
                    else
                    {
                        return teamLapCount[lapSettings.LapSettingsNumber][lapCourseNumber];
                    }
                }

                /// <summary>
                /// Resolves the course currently set for the card (per-card mode) or the team.
                /// cardNumber is ignored in team mode.
                /// </summary>
                LapCourse CurrentCourse(LapSettings lapSettings, CardNumber cardNumber)
                {
                    LapCourse lapCourse = null;

                    int? courseNumber; 
                    courseNumber = null;

                    if (lapSettings.PerCard)
                    {
                        courseNumber = cardNumbersToCurrentCourse[lapSettings.LapSettingsNumber][cardNumber];
                    }
                    else
                    {
                        courseNumber = teamCurrentCourse[lapSettings.LapSettingsNumber];
                    }

                    if (courseNumber != null)
                    {
                        foreach (LapCourse course in lapSettings.LapCourse)
                        {
                            if (course.CourseNumber == courseNumber.Value)
                            {
                                lapCourse = course;
                                break;
                            }
                        }
                    }

                    // When no course is set or the set number matches no course, a setting with
                    // exactly one course falls back to it. With several courses the result stays
                    // null.
                    if ((lapCourse == null) && (lapSettings.LapCourse.Length == 1))
                    {
                        lapCourse = lapSettings.LapCourse[0];
                    }

                    return lapCourse;
                }

                /// <summary>
                /// Handles electronic estimate controls, then lap controls of the lap setting named
                /// by the control. Lap controls are optionally switched to a forced course and then
                /// treated as start, course or finish. The method returns false on every path.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        // The estimate is handled independently, so a control can be both an
                        // estimate control and a lap control.
                        if (punch.Control.ComplexScoringConfig.ElectronicEstimateControl != null)
                        {
                            estimateComponent.ProcessPunch(line, punch.Control, punch.Control.ComplexScoringConfig.ElectronicEstimateControl);
                        }

                        if (punch.Control.ComplexScoringConfig.LapControl != null)
                        {
                            LapSettings lapSettings = null;

                            foreach (LapSettings setting in Result.course.ComplexScoringConfig.LapSettings)
                            {
                                if (setting.LapSettingsNumber == punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber)
                                {
                                    lapSettings = setting;
                                    break;
                                }
                            }

                            // A lap control whose setting number matches no configured lap setting
                            // is ignored for lap scoring.
                            if (lapSettings != null)
                            {
                                // The forced course is stored before the control type is handled,
                                // so the course switch takes effect on this same punch.
                                if (punch.Control.ComplexScoringConfig.LapControl.ForceToCourseNumber != null)
                                {
                                    if (lapSettings.PerCard)
                                    {
                                        foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                                        {
                                            cardNumbersToCurrentCourse[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber][cardNumber] = punch.Control.ComplexScoringConfig.LapControl.ForceToCourseNumber;
                                        }
                                    }
                                    else
                                    {
                                        teamCurrentCourse[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber] = punch.Control.ComplexScoringConfig.LapControl.ForceToCourseNumber;
                                    }
                                }

                                switch (punch.Control.ComplexScoringConfig.LapControl.Type)
                                {
                                    case LapControlType.Start:
                                        // In per-card mode, each card gets its own punch time.
                                        // Every punched card must be one of the result's cards, or
                                        // the dictionary lookup throws.
                                        if (lapSettings.PerCard)
                                        {
                                            foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                                            {
                                                cardNumbersStartTimes[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber][cardNumber] = punch.PunchTimeForCard(cardNumber);
                                            }
                                        }
                                        else
                                        {
                                            // In team mode the lap starts at the earliest card's
                                            // time.
                                            teamStartTimes[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber] = MinPunchTime(punch);
                                        }
                                        break;
                                    case LapControlType.Course:
                                        // A course control is remembered at most once per lap. A
                                        // punch before any start time, which ZeroTime start
                                        // settings avoid, only gets a note.
                                        if (lapSettings.PerCard)
                                        {
                                            foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                                            {
                                                if (cardNumbersStartTimes[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber][cardNumber] == null)
                                                {
                                                    line.AddNote("Not started " + cardNumber.ToString());
                                                }
                                                else if (!cardNumbersToCurrentLapCourseControls[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber][cardNumber].Contains(punch.Control))
                                                {
                                                    cardNumbersToCurrentLapCourseControls[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber][cardNumber].Add(punch.Control);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (teamStartTimes[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber] == null)
                                            {
                                                line.AddNote("Not started");
                                            }
                                            else if (!teamCurrentLapCourseControls[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber].Contains(punch.Control))
                                            {
                                                teamCurrentLapCourseControls[punch.Control.ComplexScoringConfig.LapControl.LapSettingsNumber].Add(punch.Control);
                                            }
                                        }
                                        break;
                                    case LapControlType.Finish:
                                        if (lapSettings.PerCard)
                                        {
                                            foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                                            {
                                                // Each card finishes separately at its own punch
                                                // time, which must have a value.
                                                FinishLap(line, lapSettings, punch.Control, punch.PunchTimeForCard(cardNumber).Value, cardNumber);
                                            }
                                        }
                                        else
                                        {
                                            // In team mode the lap finishes at the latest card's
                                            // time. Together with the earliest-card start, this
                                            // measures the team's lap from its first starter to
                                            // its last finisher.
                                            FinishLap(line, lapSettings, punch.Control, MaxPunchTime(punch), null);
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    return false;
                }
            }
        }
    }
}
