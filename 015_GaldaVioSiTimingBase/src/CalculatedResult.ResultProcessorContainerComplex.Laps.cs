/*
 * Scores lap-based and task-based course rules for one result, with splits fed in one at a time.
 * The lap processor keeps state for each lap-settings number, either per punching competitor or
 * once for the whole entry depending on PerCard. A start control records a time, course controls
 * are gathered as a distinct set, and a finish control judges the lap as incomplete, blocked or
 * counted. Counted laps drive lap-count limits, lap bonuses, the fastest lap and a one-off
 * estimate bonus. AfterAllPunches then adds adjustment splits from that accumulated state, and
 * ExportColumns reads the same state back out as columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
#region


#endregion

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {

        private static partial class ResultProcessorContainerComplex
        {
            #region Lap Result Processor

            private partial class LapResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Routes one split through the lap rules. An invalid split is skipped entirely, so
                /// it can neither start, extend nor finish a lap. The estimate control and the lap
                /// control are checked independently, so one split can feed both. Any forced course
                /// is stored before the Start/Course/Finish switch runs. A Finish branch reaches
                /// FinishLap, which sets the stored course back to null on every path past its two
                /// early returns, so a course forced at a finish control does not carry into the
                /// next lap.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // The estimate component collects the competitor's estimate here.
                        // FinishLap compares its Estimate value with the lap total, and
                        // ExportColumns exports it.
                        if (split.CourseControl.ComplexScoringConfig.ElectronicEstimateControl != null)
                        {
                            estimateComponent.ProcessPunch(split, split.CourseControl.ComplexScoringConfig.ElectronicEstimateControl);
                        }

                        if (split.CourseControl.ComplexScoringConfig.LapControl != null)
                        {
                            // Linear search of the course's lap settings for the number named by
                            // this control, where the first match wins. When no settings carry
                            // that number, the lap control is ignored and nothing below runs.
                            ComplexScoringConfig.LapSettings lapSettings = null;
                            foreach (ComplexScoringConfig.LapSettings ls in Result.CourseVariant.Course.ComplexScoringConfig.LapSettings)
                            {
                                if (ls.LapSettingsNumber == split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber)
                                {
                                    lapSettings = ls;
                                    break;
                                }
                            }

                            if (lapSettings != null)
                            {

                                // A forced course number replaces the current lap course. For
                                // PerCard settings it is stored for each competitor who punched in
                                // this split, otherwise once for the entry.
                                if (split.CourseControl.ComplexScoringConfig.LapControl.ForceToCourseNumber != null)
                                {
                                    if (lapSettings.PerCard)
                                    {
                                        foreach (PunchCompetitor comp in split.PunchCompetitors)
                                        {
                                            compToCurrentCourse[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber][comp] = split.CourseControl.ComplexScoringConfig.LapControl.ForceToCourseNumber.Value;
                                        }
                                    }
                                    else
                                    {
                                        entryCurrentCourse[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber] = split.CourseControl.ComplexScoringConfig.LapControl.ForceToCourseNumber.Value;
                                    }
                                }

                                // Start records a time, Course adds to the set of controls visited
                                // in this lap, and Finish closes the lap. The switch has no
                                // default branch, so any other type is ignored.
                                switch (split.CourseControl.ComplexScoringConfig.LapControl.Type)
                                {
                                    case ComplexScoringConfig.LapControlType.Start:

                                        // Each start punch overwrites the stored time, so a
                                        // repeated start control restarts the lap clock from the
                                        // latest visit. Per card, each competitor stores its own
                                        // earliest punch time in the split. For the entry, the
                                        // earliest punch across the whole split is stored.
                                        if (lapSettings.PerCard)
                                        {
                                            foreach (PunchCompetitor comp in split.PunchCompetitors)
                                            {
                                                compStartTimes[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber][comp] = split.PunchTime(MinOrMax.Min, comp);
                                            }
                                        }
                                        else
                                        {
                                            entryStartTimes[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber] = split.PunchTime(MinOrMax.Min);
                                        }

                                        break;

                                    case ComplexScoringConfig.LapControlType.Course:

                                        // Per card, a competitor with no start time only gets a
                                        // note and the loop carries on with the others. A started
                                        // competitor has the control added once, so punching the
                                        // same control twice in one lap does not raise the count
                                        // that FinishLap checks.
                                        if (lapSettings.PerCard)
                                        {
                                            foreach (PunchCompetitor comp in split.PunchCompetitors)
                                            {
                                                if (compStartTimes[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber][comp] == null)
                                                {
                                                    split.AddNote("Not started " + comp.Representation);
                                                    //must have started
                                                }
                                                else if (!compToCurrentLapCourseControls[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber][comp].Contains(split.CourseControl))
                                                {
                                                    compToCurrentLapCourseControls[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber][comp].Add(split.CourseControl);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // For the entry, a missing start time adds a note, and
                                            // break leaves the whole switch, so this control is
                                            // not recorded for the lap.
                                            if (entryStartTimes[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber] == null)
                                            {
                                                split.AddNote("Not started");
                                                break;
                                                //must have started

                                            }
                                            if (!entryCurrentLapCourseControls[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber].Contains(split.CourseControl))
                                            {
                                                entryCurrentLapCourseControls[split.CourseControl.ComplexScoringConfig.LapControl.LapSettingsNumber].Add(split.CourseControl);
                                            }
                                        }
                                        break;
                                    case ComplexScoringConfig.LapControlType.Finish:

                                        // A per-card finish uses each competitor's earliest punch.
                                        // An entry finish uses the latest punch in the split,
                                        // while its start used the earliest. For example, start
                                        // punches at 10:00:05 and 10:00:12 give a start of
                                        // 10:00:05. Finish punches at 10:20:01 and 10:20:09 then
                                        // give a finish of 10:20:09, so the lap takes 20:04.
                                        if (lapSettings.PerCard)
                                        {
                                            foreach (PunchCompetitor comp in split.PunchCompetitors)
                                            {
                                                FinishLap(split, lapSettings, split.CourseControl, split.PunchTime(MinOrMax.Min, comp).Value, comp);
                                            }
                                        }
                                        else
                                        {
                                            FinishLap(split, lapSettings, split.CourseControl, split.PunchTime(MinOrMax.Max), null);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Closes one lap, either for a competitor (PerCard) or for the entry, in which
                /// case comp is null. It needs both a start time and a finish time. It then
                /// compares the distinct controls visited with the course's required number, and
                /// either penalises an incomplete lap or decides whether the lap counts. Finally it
                /// resets the lap state so the next lap starts empty.
                /// </summary>
                void FinishLap(SplitWorking split, ComplexScoringConfig.LapSettings lapSettings, CourseControl finishControl, TimeSpan? finishTime, PunchCompetitor comp)
                {
                    TimeSpan? startTime;
                    if (lapSettings.PerCard)
                    {
                        startTime = compStartTimes[lapSettings.LapSettingsNumber][comp];
                    }
                    else
                    {
                        startTime = entryStartTimes[lapSettings.LapSettingsNumber];
                    }
                    // With no start time the lap cannot be judged. Returning here skips the reset
                    // at the end of the method, so any stored forced course stays in place.
                    if (startTime == null)
                    {
                        if (lapSettings.PerCard)
                        {
                            split.AddNote("Not started " + comp.Representation);
                        }
                        else
                        {
                            split.AddNote("Not started");

                        }
                        return; //must have started
                    }
                    // A missing finish time also returns before the reset. It is noted per
                    // competitor or for the entry, matching the PerCard mode.
                    if (finishTime == null)
                    {
                        if (lapSettings.PerCard)
                        {
                            split.AddNote("Null finish time " + comp.Representation);
                        }
                        else
                        {
                            split.AddNote("Null finish time");
                        }
                        return; //must have finished
                    }

                    //get course
                    ComplexScoringConfig.LapCourse currentCourse = CurrentCourse(lapSettings, comp);

                    // When no course can be determined, the lap is neither counted nor penalised.
                    // Control still falls through to the reset at the end, so the visited controls
                    // and the start (for EveryLap) are discarded.
                    if (currentCourse == null)
                    {
                        split.AddNote("Cannot determine course");
                    }
                    else
                    {

                        int numLapControlsProcessed;
                        if (lapSettings.PerCard)
                        {
                            numLapControlsProcessed = compToCurrentLapCourseControls[lapSettings.LapSettingsNumber][comp].Count;
                        }
                        else
                        {
                            numLapControlsProcessed = entryCurrentLapCourseControls[lapSettings.LapSettingsNumber].Count;
                        }

                        // This counts distinct controls, not punches. For example, a course
                        // needing 4 controls where the competitor punched 3 distinct ones, one of
                        // them twice, gives 3 < 4, so the lap is incomplete. The incomplete tally
                        // is kept per settings and course, not per competitor. The
                        // started-but-not-complete and finished-but-not-complete penalties both
                        // apply when both are configured.
                        if (numLapControlsProcessed < currentCourse.NumCourseControls)
                        {
                            split.AddNote("Not done whole " + currentCourse.LapName);
                            incompleteLaps[lapSettings.LapSettingsNumber][currentCourse.CourseNumber]++;

                            if (currentCourse.LapStartedButNotComplete != null && currentCourse.LapStartedButNotComplete.BonusPenaltyTimeOrPoints != null)
                            {
                                incompleteLapPenaltyComponent.ProcessPunch(split, null, currentCourse.LapStartedButNotComplete.BonusPenaltyTimeOrPoints);
                            }
                            if (currentCourse.LapFinishedButNotComplete != null && currentCourse.LapFinishedButNotComplete.BonusPenaltyTimeOrPoints != null)
                            {
                                incompleteLapPenaltyComponent.ProcessPunch(split, null, currentCourse.LapFinishedButNotComplete.BonusPenaltyTimeOrPoints);
                            }
                        }
                        else
                        {
                            bool countLap = true;
                            // This rule is checked only in PerCard mode. For example, with lap
                            // counts A=1, B=0, C=0 on this course, A finishing again is blocked
                            // because not everyone has a lap and A already has one. B finishing is
                            // allowed because B has none yet.
                            if (currentCourse.LapMustDoOneEachBeforeSecondLaps != null && lapSettings.PerCard)
                            {
                                bool allDone = true; ;
                                // allDone becomes false as soon as any competitor key held in
                                // compToLapCount for this course has zero counted laps. With no
                                // keys it stays true.
                                foreach (PunchCompetitor comps in compToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber].Keys)
                                {
                                    allDone = allDone && compToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber][comps] > 0;
                                }
                                // A blocked lap is tallied in numberOfLapsDoneBeforeAllDoneOne. It
                                // takes the configured time penalty, the points penalty or both,
                                // and is not counted, but it still reaches the reset at the end.
                                if (!allDone && compToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber][comp] > 0)
                                {
                                    numberOfLapsDoneBeforeAllDoneOne[lapSettings.LapSettingsNumber][currentCourse.CourseNumber]++;
                                    split.AddNote("Not all done a " + currentCourse.LapName);
                                    if (currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty != null)
                                    {
                                        if (currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty.TimeControl != null)
                                        {
                                            timeControlComponent.ProcessPunch(split, null, currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty.TimeControl);
                                        }
                                        if (currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty.PointsControl != null)
                                        {
                                            pointsControlComponent.ProcessPunch(split, currentCourse.LapMustDoOneEachBeforeSecondLaps.Penalty.PointsControl);
                                        }
                                    }
                                    countLap = false;
                                }
                            }

                            // Only maximum entries are checked here, and they use the count before
                            // this lap is added. For example, with a maximum of 5 and 5 laps
                            // already counted, the sixth finish is rejected. Each maximum entry is
                            // checked in turn, so the penalty of every exceeded entry is applied.
                            // Minimum entries are left to CheckMinLaps.
                            if (currentCourse.LapCount != null)
                            {
                                foreach (ComplexScoringConfig.LapCount lapCount in currentCourse.LapCount)
                                {
                                    if (lapCount.IsMax)
                                    {
                                        int numLaps;
                                        if (lapSettings.PerCard)
                                        {
                                            numLaps = compToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber][comp];
                                        }
                                        else
                                        {
                                            numLaps = entryLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber];
                                        }
                                        if (numLaps >= lapCount.NumLaps)
                                        {
                                            split.AddNote("Too many " + currentCourse.LapsName);
                                            if (lapCount.BonusPenaltyTimeOrPoints != null)
                                            {
                                                minMaxLapsPenaltyComponent.ProcessPunch(split, finishControl, lapCount.BonusPenaltyTimeOrPoints);
                                            }
                                            countLap = false;
                                        }
                                    }
                                }
                            }
                            // Only a counted lap raises the tally, per competitor or for the
                            // entry. Rejected laps leave it unchanged.
                            if (countLap)
                            {
                                if (lapSettings.PerCard)
                                {
                                    compToLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber][comp]++;
                                }
                                else
                                {
                                    entryLapCount[lapSettings.LapSettingsNumber][currentCourse.CourseNumber]++;
                                }
                                int numLaps = TotalLaps(lapSettings, currentCourse.CourseNumber);
                                // The note uses the singular lap name when the total from
                                // TotalLaps is 1 or less, and the plural name otherwise. For
                                // example, a total of 3 gives "3" followed by the plural name.
                                split.AddNote(numLaps.ToString() + " " + (numLaps > 1 ? currentCourse.LapsName : currentCourse.LapName));
                                if (currentCourse.LapComplete != null && currentCourse.LapComplete.BonusPenaltyTimeOrPoints != null)
                                {
                                    completeLapBonusComponent.ProcessPunch(split, null, currentCourse.LapComplete.BonusPenaltyTimeOrPoints);
                                }
                                // A lap time is taken only for EveryLap, because only then is the
                                // start time cleared after each lap and re-recorded at the next
                                // start control. With other start types the start survives across
                                // laps, so finish minus start would not be a single lap. The
                                // strict < keeps the earlier lap when two lap times are equal.
                                if (lapSettings.StartType == ComplexScoringConfig.LapStartType.EveryLap)
                                {
                                    TimeSpan lapTime = finishTime.Value - startTime.Value;
                                    if (lapSettings.DisplayLapTime)
                                    {
                                        split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, lapTime));
                                    }
                                    if (lapTime < fastestLap[lapSettings.LapSettingsNumber][currentCourse.CourseNumber])
                                    {
                                        fastestLap[lapSettings.LapSettingsNumber][currentCourse.CourseNumber] = lapTime;
                                    }
                                }
                                // The estimate bonus is paid once per settings and course, the
                                // first time the lap total reaches the estimate. For example, an
                                // estimate of 8, MinLapsBeforeBonus of 3 and BonusPerLap of 30 s
                                // give 5 × 30 = 150 s of bonus time. If the minimum is 8 or more,
                                // no bonus is added, but the flag is still set, so the bonus is
                                // never paid later.
                                if (currentCourse.LapEstimateSettings != null && !estimateBonusAwarded[lapSettings.LapSettingsNumber][currentCourse.CourseNumber] && TotalLaps(lapSettings, currentCourse.CourseNumber) >= estimateComponent.Estimate)
                                {
                                    split.AddNote("Estimate complete");
                                    int lapsCounted = estimateComponent.Estimate;
                                    if (currentCourse.LapEstimateSettings.MinLapsBeforeBonus != null)
                                    {
                                        lapsCounted -= currentCourse.LapEstimateSettings.MinLapsBeforeBonus.Value;
                                    }
                                    if (lapsCounted > 0)
                                    {
                                        new ResultDetail(split).AddBonusTime(TimeSpan.FromSeconds(lapsCounted * currentCourse.LapEstimateSettings.BonusPerLap.TotalSeconds));

                                    }
                                    estimateBonusAwarded[lapSettings.LapSettingsNumber][currentCourse.CourseNumber] = true;
                                }

                            }
                        }
                    }

                    // This reset runs on every path past the two early returns, including
                    // incomplete, blocked and undetermined laps. It empties the visited controls
                    // and clears the forced course. The start time is cleared only for EveryLap,
                    // so other start types keep timing from the first start.
                    if (lapSettings.PerCard)
                    {
                        compToCurrentLapCourseControls[lapSettings.LapSettingsNumber][comp].Clear();
                        compToCurrentCourse[lapSettings.LapSettingsNumber][comp] = null;
                        if (lapSettings.StartType == ComplexScoringConfig.LapStartType.EveryLap)
                        {
                            compStartTimes[lapSettings.LapSettingsNumber][comp] = null;
                        }
                    }
                    else
                    {

                        entryCurrentLapCourseControls[lapSettings.LapSettingsNumber].Clear();
                        entryCurrentCourse[lapSettings.LapSettingsNumber] = null;
                        if (lapSettings.StartType == ComplexScoringConfig.LapStartType.EveryLap)
                        {
                            entryStartTimes[lapSettings.LapSettingsNumber] = null;
                        }
                    }
                }

                /// <summary>
                /// Runs once after every split has been processed and turns the leftover lap state
                /// into adjustment splits. For each lap course it checks for an unfinished lap,
                /// checks minimum lap counts, registers the fastest lap for ranking and awards the
                /// all-completed-one-lap bonus. Each adjustment is raised through
                /// createSplitForAdjustment with a callback that fills in the split's notes and
                /// penalties.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    //for incomplete laps and min count
                    foreach (ComplexScoringConfig.LapSettings lapSettings in Result.CourseVariant.Course.ComplexScoringConfig.LapSettings)
                    {
                        foreach (ComplexScoringConfig.LapCourse lapCourse in lapSettings.LapCourse)
                        {
                            if (lapCourse.LapStartedButNotComplete != null)
                            {

                                // Per card, every punching competitor of the result is checked
                                // separately. Otherwise a single check with a null competitor
                                // covers the entry.
                                if (lapSettings.PerCard)
                                {
                                    foreach (PunchCompetitor comp in Result.PunchCompetitors)
                                    {
                                        CheckNoIncompleteLaps(createSplitForAdjustment, lapSettings, lapCourse, comp);
                                    }
                                }
                                else
                                {

                                    CheckNoIncompleteLaps(createSplitForAdjustment, lapSettings, lapCourse, null);
                                }
                            }

                            if (lapCourse.LapCount != null)
                            {
                                if (!lapSettings.PerCard)
                                {

                                    // The entry-level total is kept so ExportColumns can list the
                                    // minimum-count penalties later.
                                    minLapsPenalties[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] = CheckMinLaps(createSplitForAdjustment, lapSettings, lapCourse, null);
                                }
                                else
                                {
                                    // Per card, each competitor's minimum-lap total is gathered
                                    // and wrapped into one combined total for this settings and
                                    // course.
                                    List<ResultDetailTotal> minLapsPenaltiesForEachPunchComp = new List<ResultDetailTotal>();
                                    foreach (PunchCompetitor comp in Result.PunchCompetitors)
                                    {
                                        minLapsPenaltiesForEachPunchComp.Add(CheckMinLaps(createSplitForAdjustment, lapSettings, lapCourse, comp));
                                    }
                                    minLapsPenalties[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] = new ResultDetailTotal(Result, minLapsPenaltiesForEachPunchComp.ToArray());
                                }
                            }

                            // Ranking runs only when at least one lap was counted, since
                            // fastestLap otherwise holds no lap time. The component returned by
                            // the ranking coordinator is stored so ExportColumns can read its
                            // Bonus. The adjustment split only shows the time with a "Ranked
                            // later" note, and adds no bonus itself.
                            if (lapCourse.LapFastestLapRanking != null && TotalLaps(lapSettings, lapCourse.CourseNumber) > 0)
                            {
                                rankingTimeComponent[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] = RankingTimeResultComponent.AddToRankingCoordinator(Result, "Fastest Lap", lapCourse.LapFastestLapRanking.RankingTime, fastestLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber]);
                                createSplitForAdjustment(Result, "Fastest " + lapCourse.LapName, false, delegate(SplitWorking split)
                                {
                                    split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, fastestLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber]));
                                    split.AddNote("Ranked later");
                                });
                            }

                            if (lapCourse.LapAllCompleteOneLap != null && lapSettings.PerCard)
                            {
                                bool allDoneOneLap = false;
                                // The flag can only be true when this result holds as many
                                // punching competitors as the entry has. Only the lengths are
                                // compared. Each of those competitors must then have at least one
                                // counted lap on this course, and the loop stops at the first one
                                // with none.
                                if (Result.PunchCompetitors.Length == Result.Entry.PunchCompetitors.Length)
                                {
                                    allDoneOneLap = true;
                                    foreach (PunchCompetitor comp in Result.PunchCompetitors)
                                    {
                                        if (compToLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber][comp] == 0)
                                        {
                                            allDoneOneLap = false;
                                            break;
                                        }
                                    }
                                }
                                if (allDoneOneLap)
                                {
                                    // The flag is kept for export, and the bonus is applied
                                    // through the time control component, the points control
                                    // component or both.
                                    allCompletedOneLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] = true;
                                    createSplitForAdjustment(Result, "All completed a " + lapCourse.LapName, false, delegate(SplitWorking split)
                                    {
                                        if (lapCourse.LapAllCompleteOneLap.Bonus.TimeControl != null)
                                        {
                                            timeControlComponent.ProcessPunch(split, null, lapCourse.LapAllCompleteOneLap.Bonus.TimeControl);
                                        }
                                        if (lapCourse.LapAllCompleteOneLap.Bonus.PointsControl != null)
                                        {
                                            pointsControlComponent.ProcessPunch(split, lapCourse.LapAllCompleteOneLap.Bonus.PointsControl);
                                        }

                                    });
                                }
                            }

                        }

                    }
                }

                /// <summary>
                /// Raises an "Incomplete" adjustment for a lap that was started but never closed by
                /// a finish. Despite its name, numLaps holds the number of distinct controls
                /// recorded since the last reset, so any value above zero means controls were
                /// punched after the last finish. For example, 2 controls visited on course 1 with
                /// no further finish add one to incompleteLaps for course 1, provided the current
                /// course is course 1.
                /// </summary>
                void CheckNoIncompleteLaps(CreateSplitForAdjustmentDelegate createSplitForAdjustment, ComplexScoringConfig.LapSettings lapSettings, ComplexScoringConfig.LapCourse lapCourse, PunchCompetitor comp)
                {
                    int numLaps;
                    if (lapSettings.PerCard)
                    {
                        numLaps = compToCurrentLapCourseControls[lapSettings.LapSettingsNumber][comp].Count;
                    }
                    else
                    {
                        numLaps = entryCurrentLapCourseControls[lapSettings.LapSettingsNumber].Count;
                    }
                    if (numLaps > 0)
                    {
                        ComplexScoringConfig.LapCourse currentCourse = CurrentCourse(lapSettings, comp);
                        // The adjustment is charged only against the lap course currently in
                        // progress, so the same unfinished lap is not counted again under other
                        // courses of the same settings.
                        if (currentCourse != null && currentCourse.CourseNumber == lapCourse.CourseNumber)
                        {
                            incompleteLaps[lapSettings.LapSettingsNumber][lapCourse.CourseNumber]++;
                            createSplitForAdjustment(Result, "Incomplete " + lapCourse.LapName, false, delegate(SplitWorking split)
                            {
                                if (lapCourse.LapStartedButNotComplete.BonusPenaltyTimeOrPoints != null)
                                {
                                    incompleteLapPenaltyComponent.ProcessPunch(split, null, lapCourse.LapStartedButNotComplete.BonusPenaltyTimeOrPoints);
                                }
                            });
                        }
                    }
                }

                /// <summary>
                /// Checks every minimum (non-max) lap count against the laps counted for the
                /// competitor, or for the entry when comp is null. For example, a minimum of 3 with
                /// 1 counted lap raises an "Insufficient" split noted "Only 1". Penalties returned
                /// by the callback are gathered in pens and wrapped in the returned total. With no
                /// shortfall the total is built from an empty array.
                /// </summary>
                ResultDetailTotal CheckMinLaps(CreateSplitForAdjustmentDelegate createSplitForAdjustment, ComplexScoringConfig.LapSettings lapSettings, ComplexScoringConfig.LapCourse lapCourse, PunchCompetitor comp)
                {
                    List<ResultDetailBase> pens = new List<ResultDetailBase>();
                    foreach (ComplexScoringConfig.LapCount lapCount in lapCourse.LapCount)
                    {
                        if (!lapCount.IsMax)
                        {
                            int numLaps;
                            if (lapSettings.PerCard)
                            {
                                numLaps = compToLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber][comp];
                            }
                            else
                            {
                                numLaps = entryLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber];
                            }

                            if (numLaps < lapCount.NumLaps)
                            {

                                createSplitForAdjustment(Result, "Insufficient " + lapCourse.LapsName, false, delegate(SplitWorking split)
                                {
                                    if (lapSettings.PerCard)
                                    {
                                        split.AddNote(comp.Representation + " only " + numLaps);
                                    }
                                    else
                                    {

                                        split.AddNote("Only " + numLaps);
                                    }
                                    if (lapCount.BonusPenaltyTimeOrPoints != null)
                                    {
                                        pens.Add(minMaxLapsPenaltyComponent.ProcessPunch(split, null, lapCount.BonusPenaltyTimeOrPoints));
                                    }
                                });
                            }
                        }

                    }
                    return new ResultDetailTotal(Result, pens.ToArray());
                }

                /// <summary>
                /// Builds the export columns on top of the base columns. For each lap settings and
                /// course, it adds columns for the estimate, completed laps, incomplete laps, lap
                /// counts, minimum-count penalties, the fastest lap and its ranking, blocked laps
                /// and the all-done flag. Headers start with the lap settings number, so several
                /// lap settings on one course stay apart.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> retval = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (ComplexScoringConfig.LapSettings lapSettings in Result.CourseVariant.Course.ComplexScoringConfig.LapSettings)
                    {
                        foreach (ComplexScoringConfig.LapCourse lapCourse in lapSettings.LapCourse)
                        {
                            if (lapCourse.LapEstimateSettings != null)
                            {
                                retval.Add(new ExportColumnInt(entry, estimateComponent.Estimate, (lapSettings.LapSettingsNumber).ToString() + " " + lapCourse.LapsName + " Estimated"));
                            }
                            // The completed-lap column is always present for each lap course,
                            // whatever else is configured.
                            retval.Add(new ExportColumnInt(entry, TotalLaps(lapSettings, lapCourse.CourseNumber), (lapSettings.LapSettingsNumber).ToString() + " " + lapCourse.LapsName + " Complete"));
                            if (lapCourse.LapStartedButNotComplete != null)
                            {
                                retval.Add(new ExportColumnInt(entry, incompleteLaps[lapSettings.LapSettingsNumber][lapCourse.CourseNumber], (lapSettings.LapSettingsNumber).ToString() + " " + lapCourse.LapsName + " Incomplete"));
                            }
                            if (lapCourse.LapFinishedButNotComplete != null)
                            {
                                retval.Add(new ExportColumnInt(entry, incompleteLaps[lapSettings.LapSettingsNumber][lapCourse.CourseNumber], (lapSettings.LapSettingsNumber).ToString() + " " + lapCourse.LapsName + " Incomplete"));
                            }

                            if (!lapSettings.PerCard)
                            {
                                // For the entry, the lap count is a single integer.
                                retval.Add(new ExportColumnInt(entry, entryLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber], (lapSettings.LapSettingsNumber).ToString() + " " + lapCourse.LapsName));

                            }
                            else
                            {
                                // Per card, the counts are joined with "/" in the order of the
                                // result's punching competitors. For example, counts of 2, 0 and 3
                                // export as "2/0/3".
                                List<string> lapCounts = new List<string>();
                                foreach (PunchCompetitor comp in Result.PunchCompetitors)
                                {
                                    lapCounts.Add(compToLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber][comp].ToString());
                                }
                                retval.Add(new ExportColumnString(entry, string.Join("/", lapCounts.ToArray()), (lapSettings.LapSettingsNumber).ToString() + " " + lapCourse.LapsName + " Per Competitor"));
                            }

                            if (lapCourse.LapCount != null)
                            {
                                retval.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, minLapsPenalties[lapSettings.LapSettingsNumber][lapCourse.CourseNumber], (lapSettings.LapSettingsNumber).ToString() + " " + lapCourse.LapsName + " Min Count Pens", false));
                            }

                            if (lapCourse.LapFastestLapRanking != null)
                            {
                                // With no counted lap the fastest-lap column holds null instead of
                                // the unset fastestLap value.
                                retval.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, TotalLaps(lapSettings, lapCourse.CourseNumber) > 0 ? fastestLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber] : (TimeSpan?)null, (lapSettings.LapSettingsNumber).ToString() + " Fastest " + lapCourse.LapName));
                                // The outer rankingTimeComponent entry is checked for null. The
                                // inner entry for the course is only assigned in AfterAllPunches
                                // when laps were counted, so it is only read in that case.
                                retval.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, rankingTimeComponent[lapSettings.LapSettingsNumber] != null && TotalLaps(lapSettings, lapCourse.CourseNumber) > 0 ? rankingTimeComponent[lapSettings.LapSettingsNumber][lapCourse.CourseNumber].Bonus : null, (lapSettings.LapSettingsNumber).ToString() + lapCourse.LapsName + " Ranking", false));
                            }

                            if (lapCourse.LapMustDoOneEachBeforeSecondLaps != null)
                            {
                                // Counts the laps that were blocked because they were repeated
                                // before every competitor had done one.
                                retval.Add(new ExportColumnInt(entry, numberOfLapsDoneBeforeAllDoneOne[lapSettings.LapSettingsNumber][lapCourse.CourseNumber], (lapSettings.LapSettingsNumber).ToString() + " Num " + lapCourse.LapsName + " Before All Done One"));
                            }

                            if (lapCourse.LapAllCompleteOneLap != null)
                            {
                                // Exported as the flag's text form, False when the bonus was not
                                // awarded.
                                retval.Add(new ExportColumnString(entry, allCompletedOneLap[lapSettings.LapSettingsNumber][lapCourse.CourseNumber].ToString(), (lapSettings.LapSettingsNumber).ToString() + " All Done One " + lapCourse.LapName));
                            }
                        }

                    }


                    return retval.ToArray();
                }
            }

            #endregion

            #region Task Result Processor

            private partial class TaskResultProcessor : ResultProcessorBase
            {

                /// <summary>
                /// Takes the result being scored and hands it to the base processor. Storage is set
                /// up separately in InitaliseStorage.
                /// </summary>
                public TaskResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor runs only when the course has task settings. InitaliseStorage and
                /// GetTaskPoint both read TaskSettings.TaskPoint, so they rely on this check.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings != null;
                    }
                }

                /// <summary>
                /// The three maps are keyed by task point number and hold a visit count, a
                /// completed flag and the task controls visited for each task point.
                /// </summary>
                Dictionary<int, int> taskPointVisitedCount;
                Dictionary<int, bool> tasksCompleted;
                Dictionary<int, List<ComplexScoringConfig.TaskIPControl>> taskIPsVisited;

                /// <summary>
                /// Seeds every task point with a zero count, a false completed flag and an empty
                /// visited list. Dictionary.Add throws an ArgumentException if two task points
                /// share a number.
                /// </summary>
                public override void InitaliseStorage()
                {
                    taskPointVisitedCount = new Dictionary<int, int>();
                    tasksCompleted = new Dictionary<int, bool>();
                    taskIPsVisited = new Dictionary<int, List<ComplexScoringConfig.TaskIPControl>>();
                    foreach (ComplexScoringConfig.TaskPoint taskPoint in Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.TaskPoint)
                    {
                        taskPointVisitedCount.Add(taskPoint.Number, 0);
                        tasksCompleted.Add(taskPoint.Number, false);
                        taskIPsVisited.Add(taskPoint.Number, new List<ComplexScoringConfig.TaskIPControl>());
                    }
                }

                /// <summary>
                /// A linear search returns the first task point with the given number. Null means
                /// no task point carries that number.
                /// </summary>
                ComplexScoringConfig.TaskPoint GetTaskPoint(int pointNo)
                {
                    foreach (ComplexScoringConfig.TaskPoint taskPoint in Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.TaskPoint)
                    {
                        if (taskPoint.Number == pointNo)
                        {
                            return taskPoint;
                        }
                    }
                    return null;
                }

                /// <summary>
                /// This processor never marks a split invalid, so task rules cannot make a split be
                /// skipped by the other processors' invalid checks.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }
            }

            #endregion
        }
    }
}
