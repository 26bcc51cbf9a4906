/*
 * Scores laps on a complex-scoring course. FinishLap decides whether a lap that reaches a finish
 * control counts. AfterAllPunches adds closing lines for laps left open, minimum lap counts,
 * fastest laps and the all-did-one bonus. ExportColumns reports the collected numbers. Every tally
 * sits in processor collections indexed first by LapSettingsNumber and then by CourseNumber; a
 * PerCard settings block adds a card-number level, while team settings keep one shared value.
 * FinishLap changes these tallies as finishes arrive, and AfterAllPunches and ExportColumns read
 * what it has built up.
 */
using GaldaVio.Base;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class LapResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Judges one lap ending at finishControl at finishTime. It checks that a start
                /// exists and that every control of the current course was punched. It then checks
                /// that the one-each and maximum-lap rules allow the lap, and if so counts it and
                /// applies bonuses. Once the start check passes, the per-lap state is cleared at
                /// the end whatever the outcome, so the next punch begins a fresh lap. cardNumber
                /// is used only when lapSettings.PerCard is set, as the key into the per-card
                /// tallies.
                /// </summary>
                private void FinishLap(ResultLine line, ComplexScoringConfig.LapSettings lapSettings, CourseControl finishControl, TimeSpan finishTime,
                    CardNumber cardNumber = null)
                {
                    // Started?
                    TimeSpan? startTime;
                    // Per-card settings keep a start time for each card; team settings share one
                    // start time per settings block.
                    if (lapSettings.PerCard)
                    {
                        startTime = cardNumbersStartTimes[lapSettings.LapSettingsNumber][cardNumber];
                    }
                    else
                    {
                        startTime = teamStartTimes[lapSettings.LapSettingsNumber];
                    }
                    // A lap with no recorded start is only noted. Returning here also skips the
                    // reset at the end, so the controls gathered for this lap stay in place.
                    if (!startTime.HasValue)
                    {
                        if (lapSettings.PerCard)
                        {
                            line.AddNote("Not started " + cardNumber);
                        }
                        else
                        {
                            line.AddNote("Not started");
                        }
                        return;
                    }

                    // Complete lap?
                    ComplexScoringConfig.LapCourse currentCourse = CurrentCourse(lapSettings, cardNumber);
                    // With no course resolved the lap can't be judged and nothing is counted, but
                    // control still falls through to the reset below.
                    if (currentCourse == null)
                    {
                        line.AddNote("Cannot determine course");
                    }
                    else
                    {
                        // Are we done all the checkpoints on the course?
                        int cur;
                        // cur is how many controls were punched in the lap now ending; it is
                        // compared with the number of controls on the course.
                        if (lapSettings.PerCard)
                        {
                            cur = cardNumbersToCurrentLapCourseControls[lapSettings.LapSettingsNumber][cardNumber].Count;
                        }
                        else
                        {
                            cur = teamCurrentLapCourseControls[lapSettings.LapSettingsNumber].Count;
                        }
                        // Fewer punched controls than the course has, e.g. 4 of 6, makes the lap
                        // incomplete. It is tallied in incompleteLaps for the export and is not
                        // counted as a lap.
                        if (cur < currentCourse.NumCourseControls)
                        {
                            line.AddNote("Not done whole " + currentCourse.LapName);
                            incompleteLaps[lapSettings.LapSettingsNumber][currentCourse.CourseNumber]++;

                            // Both the started-but-not-complete and the finished-but-not-complete
                            // adjustments are applied to the same line when each is configured.
                            if (currentCourse.LapStartedButNotComplete != null && currentCourse.LapStartedButNotComplete.BonusPenaltyTimeOrPoints != null)
                            {
                                incompleteLapPenaltyComponent.ProcessPunch(Result, line, null, currentCourse.LapStartedButNotComplete.BonusPenaltyTimeOrPoints);
                            }
                            if (currentCourse.LapFinishedButNotComplete != null && currentCourse.LapFinishedButNotComplete.BonusPenaltyTimeOrPoints != null)
                            {
                                incompleteLapPenaltyComponent.ProcessPunch(Result, line, null, currentCourse.LapFinishedButNotComplete.BonusPenaltyTimeOrPoints);
                            }
                        }
                        else
                        {
                            // Completed lap ok
                            bool okToCountCompletedLap = true;

                            // Check if all other people have done one, if we need them to
                            if (currentCourse.LapMustDoOneEachBeforeSecondLaps != null && lapSettings.PerCard)
                            {
                                // completedOneEach turns false as soon as any card listed for this
                                // course has a lap count of zero, and stays false.
                                bool completedOneEach = true;
                                foreach (CardNumber cn2 in cardNumbersToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber].Keys)
                                {
                                    completedOneEach = completedOneEach &&
                                        cardNumbersToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber][cn2] > 0;
                                }
                                // Only a card that already has a lap is held back. With card A at
                                // 1 lap and card B at 0, A's second lap is refused and counted in
                                // numberOfLapsDoneBeforeAllDoneOne, while B's first lap still
                                // counts.
                                if (!completedOneEach && cardNumbersToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber][cardNumber] > 0)
                                {
                                    // If we haven't completed one each, this lap doesnt count
                                    numberOfLapsDoneBeforeAllDoneOne[lapSettings.LapSettingsNumber][currentCourse.CourseNumber]++;
                                    line.AddNote("Not all done a " + currentCourse.LapName);
                                    // The time and points penalties are independent; either or
                                    // both may be applied to the same line.
                                    if (currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty != null)
                                    {
                                        // Do penalties.
                                        if (currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty.TimeControl != null)
                                        {
                                            timeControlComponent.ProcessPunch(
                                                Result, line, null, currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty.TimeControl);
                                        }
                                        if (currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty.PointsControl != null)
                                        {
                                            pointsControlComponent.ProcessPunch(
                                                Result, line, currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty.PointsControl, null, false);
                                        }
                                    }
                                    okToCountCompletedLap = false;
                                }
                            }

                            // see if we've already done more than the max lap count.  This is an error
                            if (currentCourse.LapCount != null)
                            {
                                // Each IsMax entry is checked against the count before this lap is
                                // added. With NumLaps 3 and 3 laps already done, 3 >= 3 refuses
                                // the fourth lap and may apply a penalty.
                                foreach (ComplexScoringConfig.LapCount lc in currentCourse.LapCount)
                                {
                                    if (lc.IsMax)
                                    {
                                        int done;
                                        if (lapSettings.PerCard)
                                        {
                                            done = cardNumbersToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber][cardNumber];
                                        }
                                        else
                                        {
                                            done = teamLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber];
                                        }
                                        if (done >= lc.NumLaps)
                                        {
                                            line.AddNote("Too many " + currentCourse.LapsName);
                                            if (lc.BonusPenaltyTimeOrPoints != null)
                                            {
                                                minMaxLapsPenaltyComponent.ProcessPunch(Result, line, finishControl, lc.BonusPenaltyTimeOrPoints);
                                            }
                                            okToCountCompletedLap = false;
                                        }
                                    }
                                }
                            }

                            // A lap refused by the one-each or maximum rule leaves the lap
                            // counters, completion bonus, fastest lap and estimate untouched.
                            if (okToCountCompletedLap)
                            {
                                // Count up the number of laps done for this course
                                if (lapSettings.PerCard)
                                {
                                    cardNumbersToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber][cardNumber]++;
                                }
                                else
                                {
                                    teamLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber]++;
                                }
                                // The note shows the running total from TotalLaps, using the lap
                                // name for one lap and the plural name above one.
                                int done2 = TotalLaps(lapSettings, currentCourse.CourseNumber);
                                line.AddNote(done2.ToString() + " " + (done2 > 1 ? currentCourse.LapsName : currentCourse.LapName));

                                // The completion bonus is applied for every counted lap, not once
                                // per course.
                                if (currentCourse.LapComplete != null && currentCourse.LapComplete.BonusPenaltyTimeOrPoints != null)
                                {
                                    completeLapBonusComponent.ProcessPunch(Result, line, null, currentCourse.LapComplete.BonusPenaltyTimeOrPoints);
                                }

                                // See how quick this lap was
                                if (lapSettings.StartType == ComplexScoringConfig.LapStartType.EveryLap)
                                {
                                    // A lap time is only taken for EveryLap starts, because only
                                    // then is the start time cleared after each lap. Otherwise
                                    // startTime stays at the first start, and the difference would
                                    // span several laps.
                                    TimeSpan lapTime = finishTime - startTime.Value;
                                    if (lapSettings.DisplayLapTime)
                                    {
                                        line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(lapTime));
                                    }
                                    // Keeps the shortest lap for this settings block and course;
                                    // AfterAllPunches ranks this value and ExportColumns reports
                                    // it.
                                    if (lapTime < fastestLap[lapSettings.LapSettingsNumber][currentCourse.CourseNumber])
                                    {
                                        fastestLap[lapSettings.LapSettingsNumber][currentCourse.CourseNumber] = lapTime;
                                    }
                                }

                                //See if this gives us any estimate bonus
                                if (currentCourse.LapEstimateSettings != null
                                    && !estimateBonusAwarded[lapSettings.LapSettingsNumber][currentCourse.CourseNumber]
                                    && TotalLaps(lapSettings, currentCourse.CourseNumber) >= estimateComponent.Estimate)
                                {
                                    line.AddNote("Estimate complete");
                                    // The bonus covers laps beyond MinLapsBeforeBonus. With
                                    // Estimate 8, MinLapsBeforeBonus 5 and BonusPerLap 30 seconds,
                                    // 3 laps give 90 seconds of bonus time.
                                    int bonusLaps = estimateComponent.Estimate;
                                    if (currentCourse.LapEstimateSettings.MinLapsBeforeBonus.HasValue)
                                    {
                                        bonusLaps -= currentCourse.LapEstimateSettings.MinLapsBeforeBonus.Value;
                                    }
                                    // If the minimum is at or above the estimate, no time is
                                    // added, yet the flag below is still set, so the estimate is
                                    // settled only once.
                                    if (bonusLaps > 0)
                                    {
                                        new ResultDetail(Result, line).AddBonusTime(
                                            TimeSpan.FromSeconds(bonusLaps * currentCourse.LapEstimateSettings.BonusPerLap.TotalSeconds));
                                    }
                                    estimateBonusAwarded[lapSettings.LapSettingsNumber][currentCourse.CourseNumber] = true;
                                }
                            }
                        }
                    }

                    // Reset for a new lap
                    if (lapSettings.PerCard)
                    {
                        // Clearing the collected controls and the current course makes the next
                        // punch start a new lap. The start time is dropped only for EveryLap, so a
                        // new start is needed before another lap can count.
                        cardNumbersToCurrentLapCourseControls[lapSettings.LapSettingsNumber][cardNumber].Clear();
                        cardNumbersToCurrentCourse[lapSettings.LapSettingsNumber][cardNumber] = null;
                        if (lapSettings.StartType == ComplexScoringConfig.LapStartType.EveryLap)
                        {
                            cardNumbersStartTimes[lapSettings.LapSettingsNumber][cardNumber] = null;
                        }
                    }
                    else
                    {
                        // Team-wide counterpart of the per-card reset above, acting on the single
                        // shared set for this settings block.
                        teamCurrentLapCourseControls[lapSettings.LapSettingsNumber].Clear();
                        teamCurrentCourse[lapSettings.LapSettingsNumber] = null;
                        if (lapSettings.StartType == ComplexScoringConfig.LapStartType.EveryLap)
                        {
                            teamStartTimes[lapSettings.LapSettingsNumber] = null;
                        }
                    }
                }

                /// <summary>
                /// Runs the closing checks for every lap course of every settings block. It adds
                /// result lines for open laps, minimum-count shortfalls, the fastest lap and the
                /// all-completed-one bonus. It also stores the min-lap penalties and ranking
                /// components that ExportColumns reads.
                /// </summary>
                public override void AfterAllPunches()
                {
                    foreach (ComplexScoringConfig.LapSettings lapSettings in Result.course.ComplexScoringConfig.LapSettings)
                    {
                        foreach (ComplexScoringConfig.LapCourse lapCourse in lapSettings.LapCourse)
                        {
                            // Check if uncompleted laps
                            if (lapCourse.LapStartedButNotComplete != null)
                            {
                                // Per-card settings are checked card by card, since each card can
                                // hold its own open lap.
                                if (lapSettings.PerCard)
                                {
                                    foreach (CardNumber cn in Result.cardNumbers)
                                    {
                                        CheckNoIncompleteLaps(lapSettings, lapCourse, cn);
                                    }
                                }
                                else
                                {
                                    CheckNoIncompleteLaps(lapSettings, lapCourse);
                                }
                            }

                            // Check if minimum number of laps done
                            if (lapCourse.LapCount != null)
                            {
                                // The team case stores its penalty total directly; the per-card
                                // case gathers each card's total into one ResultDetailTotal for
                                // the export.
                                if (!lapSettings.PerCard)
                                {
                                    minLapsPenalties[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] = CheckMinLaps(lapSettings, lapCourse);
                                }
                                else
                                {
                                    List<ResultDetailTotal> minLaps = new List<ResultDetailTotal>();
                                    foreach (CardNumber cn in Result.cardNumbers)
                                    {
                                        minLaps.Add(CheckMinLaps(lapSettings, lapCourse, cn));
                                    }
                                    minLapsPenalties[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] =
                                        new ResultDetailTotal(Result, minLaps.ToArray());
                                }
                            }

                            // Fastest laps
                            if (lapCourse.LapFastestLapRanking != null && TotalLaps(lapSettings, lapCourse.CourseNumber) > 0)
                            {
                                // Only courses with at least one counted lap reach here, so
                                // fastestLap holds a real lap time. The extra line shows that time
                                // and notes that the ranking is applied later.
                                rankingTimeComponent[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] = RankingTimeResultComponent.AddToRankingCoordinator(
                                    Result, "Fastest Lap", lapCourse.LapFastestLapRanking.RankingTime,
                                    fastestLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber]);
                                ResultLine rl = new ResultLine(Result, null, false);
                                rl.DescriptionForNoPunch = "Fastest " + lapCourse.LapName;
                                rl.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(fastestLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber]));
                                rl.AddNote("Ranked later");
                                Result.AddLine(rl);
                            }

                            // All Complete One Lap
                            if (lapCourse.LapAllCompleteOneLap != null && lapSettings.PerCard)
                            {
                                bool completedOneLap = false;
                                // The bonus needs as many cards in the result as the entry holds,
                                // and then at least one lap on each. For example, 3 of 3 cards
                                // with counts 2, 1 and 0 earn nothing.
                                if (Result.cardNumbers.Length == Result.entry.AllCardNumbers.Length)
                                {
                                    completedOneLap = true;
                                    foreach (CardNumber cn in Result.cardNumbers)
                                    {
                                        if (cardNumbersToLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber][cn] == 0)
                                        {
                                            completedOneLap = false;
                                            break;
                                        }
                                    }
                                }
                                if (completedOneLap)
                                {
                                    // The flag feeds the export column; a separate line then
                                    // carries the time bonus, the points bonus or both.
                                    allCompletedOneLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] = true;
                                    ResultLine rl = new ResultLine(Result, null, false);
                                    rl.DescriptionForNoPunch = "All completed a " + lapCourse.LapName;
                                    if (lapCourse.LapAllCompleteOneLap.Bonus.TimeControl != null)
                                    {
                                        timeControlComponent.ProcessPunch(Result, rl, null, lapCourse.LapAllCompleteOneLap.Bonus.TimeControl);
                                    }
                                    if (lapCourse.LapAllCompleteOneLap.Bonus.PointsControl != null)
                                    {
                                        pointsControlComponent.ProcessPunch(Result, rl, lapCourse.LapAllCompleteOneLap.Bonus.PointsControl, null, false);
                                    }
                                    Result.AddLine(rl);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Adds an "Incomplete" line when a lap was begun (at least one control punched)
                /// but never finished. It is only called for courses whose LapStartedButNotComplete
                /// is set, which the penalty lookup below relies on.
                /// </summary>
                private void CheckNoIncompleteLaps(ComplexScoringConfig.LapSettings lapSettings, ComplexScoringConfig.LapCourse lapCourse, CardNumber cardNumber = null)
                {
                    int done;
                    if (lapSettings.PerCard)
                    {
                        done = cardNumbersToCurrentLapCourseControls[lapSettings.LapSettingsNumber][cardNumber].Count;
                    }
                    else
                    {
                        done = teamCurrentLapCourseControls[lapSettings.LapSettingsNumber].Count;
                    }
                    if (done > 0)
                    {
                        ComplexScoringConfig.LapCourse currentCourse = CurrentCourse(lapSettings, cardNumber);
                        // The check runs for every lap course of the settings, but the open lap
                        // belongs to one course; matching CourseNumber stops it being counted once
                        // per course.
                        if (currentCourse != null && currentCourse.CourseNumber == lapCourse.CourseNumber)
                        {
                            incompleteLaps[lapSettings.LapSettingsNumber][lapCourse.CourseNumber]++;
                            ResultLine rl = new ResultLine(Result, null, false);
                            rl.DescriptionForNoPunch = "Incomplete " + lapCourse.LapName;
                            if (lapCourse.LapStartedButNotComplete.BonusPenaltyTimeOrPoints != null)
                            {
                                incompleteLapPenaltyComponent.ProcessPunch(Result, rl, null, lapCourse.LapStartedButNotComplete.BonusPenaltyTimeOrPoints);
                            }
                            Result.AddLine(rl);
                        }
                    }
                }

                /// <summary>
                /// For each minimum (non-IsMax) LapCount, compares the laps counted with NumLaps.
                /// When short, it adds an "Insufficient" line, e.g. "Only 1" for NumLaps 3, and
                /// applies its penalty if set. It returns a total of the penalties applied, which
                /// has no entries when every minimum is met.
                /// </summary>
                private ResultDetailTotal CheckMinLaps(ComplexScoringConfig.LapSettings lapSettings, ComplexScoringConfig.LapCourse lapCourse, CardNumber cardNumber = null)
                {
                    List<ResultDetailBase> penaltiesList = new List<ResultDetailBase>();
                    foreach (ComplexScoringConfig.LapCount lc in lapCourse.LapCount)
                    {
                        if (!lc.IsMax)
                        {
                            int lapsForCourse;
                            if (lapSettings.PerCard)
                            {
                                lapsForCourse = cardNumbersToLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber][cardNumber];
                            }
                            else
                            {
                                lapsForCourse = teamLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber];
                            }
                            if (lapsForCourse < lc.NumLaps)
                            {
                                ResultLine rl = new ResultLine(Result, null, false);
                                rl.DescriptionForNoPunch = "Insufficient " + lapCourse.LapsName;
                                if (lapSettings.PerCard)
                                {
                                    rl.AddNote(cardNumber.ToString() + " only " + lapsForCourse.ToString());
                                }
                                else
                                {
                                    rl.AddNote("Only " + lapsForCourse.ToString());
                                }
                                if (lc.BonusPenaltyTimeOrPoints != null)
                                {
                                    penaltiesList.Add(minMaxLapsPenaltyComponent.ProcessPunch(Result, rl, null, lc.BonusPenaltyTimeOrPoints));
                                }
                                Result.AddLine(rl);
                            }
                        }
                    }
                    return new ResultDetailTotal(Result, penaltiesList.ToArray());
                }

                /// <summary>
                /// Extends the base columns, for each settings block and lap course, with headings
                /// prefixed by LapSettingsNumber. Which columns appear depends on the lap options
                /// the course configures, so the set can differ between courses.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColBase = new List<ExportColumn>(base.ExportColumns);
                        foreach (ComplexScoringConfig.LapSettings lapSettings in Result.course.ComplexScoringConfig.LapSettings)
                        {
                            foreach (ComplexScoringConfig.LapCourse lapCourse in lapSettings.LapCourse)
                            {
                                if (lapCourse.LapEstimateSettings != null)
                                {
                                    exportColBase.Add(new ExportColumnInt(Result.entryConcrete, estimateComponent.Estimate,
                                        lapSettings.LapSettingsNumber.ToString() + " " + lapCourse.LapsName + " Estimated"));
                                }
                                exportColBase.Add(new ExportColumnInt(Result.entryConcrete, TotalLaps(lapSettings, lapCourse.CourseNumber),
                                    lapSettings.LapSettingsNumber.ToString() + " " + lapCourse.LapsName + " Complete"));
                                if (lapCourse.LapStartedButNotComplete != null)
                                {
                                    exportColBase.Add(new ExportColumnInt(Result.entryConcrete, incompleteLaps[lapSettings.LapSettingsNumber][lapCourse.CourseNumber],
                                        lapSettings.LapSettingsNumber.ToString() + " " + lapCourse.LapsName + " Incomplete"));
                                }
                                if (lapCourse.LapFinishedButNotComplete != null)
                                {
                                    exportColBase.Add(new ExportColumnInt(Result.entryConcrete, incompleteLaps[lapSettings.LapSettingsNumber][lapCourse.CourseNumber],
                                        lapSettings.LapSettingsNumber.ToString() + " " + lapCourse.LapsName + " Incomplete"));
                                }
                                if (!lapSettings.PerCard)
                                {
                                    exportColBase.Add(new ExportColumnInt(Result.entryConcrete, teamLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber],
                                        lapSettings.LapSettingsNumber.ToString() + " " + lapCourse.LapsName));
                                }
                                else
                                {
                                    // Per-card counts are joined with "/" in Result.cardNumbers
                                    // order, e.g. "2/0/1" for three cards.
                                    List<string> laps = new List<string>();
                                    foreach (CardNumber cn in Result.cardNumbers)
                                    {
                                        laps.Add(cardNumbersToLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber][cn].ToString());
                                    }
                                    exportColBase.Add(new ExportColumnString(Result.entryConcrete, string.Join("/", laps.ToArray()),
                                        lapSettings.LapSettingsNumber.ToString() + " " + lapCourse.LapsName + " Per Card"));
                                }
                                // The penalty total exported here is the value AfterAllPunches
                                // stored for this settings block and course.
                                if (lapCourse.LapCount != null)
                                {
                                    exportColBase.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete,
                                        minLapsPenalties[lapSettings.LapSettingsNumber][lapCourse.CourseNumber],
                                        lapSettings.LapSettingsNumber.ToString() + " " + lapCourse.LapsName + " Min Count Pens", false));
                                }
                                if (lapCourse.LapFastestLapRanking != null)
                                {
                                    // With no counted lap, the elapsed-time column gets null
                                    // instead of the stored fastestLap value.
                                    exportColBase.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete,
                                        TotalLaps(lapSettings, lapCourse.CourseNumber) > 0 ? (TimeSpan?)fastestLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] : null,
                                        lapSettings.LapSettingsNumber.ToString() + " Fastest " + lapCourse.LapName, null));
                                    // Indexed by settings number alone first. A course whose
                                    // ranking was never made in AfterAllPunches (zero laps) gives
                                    // a null element, which exports no ranking detail.
                                    exportColBase.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete,
                                        rankingTimeComponent[lapSettings.LapSettingsNumber] != null
                                            && rankingTimeComponent[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] != null
                                            ? rankingTimeComponent[lapSettings.LapSettingsNumber][lapCourse.CourseNumber].Bonus : null,
                                        lapSettings.LapSettingsNumber.ToString() + lapCourse.LapsName + " Ranking", false));
                                }
                                // Exports how many finished laps the one-each rule refused.
                                if (lapCourse.LapMustDoOneEachBeforeSecondLaps != null)
                                {
                                    exportColBase.Add(new ExportColumnInt(Result.entryConcrete,
                                        numberOfLapsDoneBeforeAllDoneOne[lapSettings.LapSettingsNumber][lapCourse.CourseNumber],
                                        lapSettings.LapSettingsNumber.ToString() + " Num " + lapCourse.LapsName + " Before All Done One"));
                                }
                                // Exported as the text "True" or "False" from the flag set in
                                // AfterAllPunches.
                                if (lapCourse.LapAllCompleteOneLap != null)
                                {
                                    exportColBase.Add(new ExportColumnString(Result.entryConcrete,
                                        allCompletedOneLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] ? "True" : "False",
                                        lapSettings.LapSettingsNumber.ToString() + " All Done One " + lapCourse.LapName));
                                }
                            }
                        }
                        return exportColBase.ToArray();
                    }
                }
            }
        }
    }
}
