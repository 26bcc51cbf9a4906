/*
 * Scores time-limited legs of a course, each identified by a time limit number. When a leg's
 * finish is processed, FinishTimeLimit records the time taken in timesTaken, adds a display note
 * and applies any configured bonus or penalty, overrun penalty, pending ranking, time band or
 * comparison with another leg. AfterAllPunches runs after the punches and handles legs with no
 * recorded time. It builds deferred adjustment splits for not-finished, not-started and
 * slowest-time cases, then registers rankings and an optional total. ExportColumns reads the same
 * shared dictionaries to emit per-time-limit columns. The smaller processors add a status text,
 * the visited control codes, a course-wide finish bonus or penalty, and a check for finish-control
 * time limit bonuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ManualValue;


namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {

            private partial class TimeLimitResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Finish time for the Infinite not-finish type: int.MaxValue seconds is about
                /// 24,855 days. After the start time is subtracted, the leg time is still far over
                /// 10 days, so FinishTimeLimit adds no time note for it.
                /// </summary>
                private static readonly TimeSpan InfiniteTime = TimeSpan.FromSeconds(int.MaxValue);

                /// <summary>
                /// Shared by punch processing and by the adjustment delegates built in
                /// AfterAllPunches. It expects the time limit number to have entries in
                /// bonusAccruedDuringTimeLimit, penaltyAccruedDuringTimeLimit and
                /// timeLimitDuringControls whenever those branches run.
                /// </summary>
                private void FinishTimeLimit(SplitWorking split, ComplexScoringConfig.TimeLimitFinishControl timeLimitFinish, TimeSpan timeTaken)
                {
                    // The time is stored before any other step. A FasterThanOtherTimeLimit check
                    // made later for another leg can then read it, and AfterAllPunches treats the
                    // number as finished.
                    timesTaken.Add(timeLimitFinish.TimeLimitNumber, timeTaken);

                    // TimeSpan.Days is the whole-day part, so 9 days 23 hours still gets a note
                    // and exactly 10 days does not.
                    if (timeTaken.Days < 10)
                    {
                        if (!string.IsNullOrEmpty(timeLimitFinish.Label))
                        {
                            //only show if it is less than 10 days to fit on the form
                            split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeTaken) + " " + timeLimitFinish.Label);
                        }
                        else
                        {
                            //only show if it is less than 10 days to fit on the form
                            split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeTaken));
                        }
                    }

                    // Both the bonus or penalty table and the overrun penalty are measured against
                    // TimeLimit. Without a configured limit, neither is applied.
                    if (timeLimitFinish.TimeLimit.HasValue)
                    {

                        // A null or empty table is skipped. The returned detail is filed under the
                        // time limit number and appears later in the "Time Limit Bonus Penalty"
                        // export column.
                        if (timeLimitFinish.TimeLimitBonusOrPenalty != null && timeLimitFinish.TimeLimitBonusOrPenalty.Length > 0)
                        {
                            var timeLimitNumber = timeLimitFinish.TimeLimitNumber;
                            var pen = timeLimitPenaltyComponent;

                            AddBonusOrPenalty(timeLimitNumber,
                                pen.ApplyBonusesOrPenalties(split, timeLimitFinish.TimeLimitBonusOrPenalty, timeTaken, timeLimitFinish.TimeLimit.Value, new TimeLimitBonusOrPenaltyResultComponent.GetPointsAccruedDuringTimeLimitDelegate(
                                    delegate (int pointsSetNumber, bool bonusOnly)
                                    {
                                        // Both dictionaries must already hold this time limit
                                        // number and points set number, or the lookup fails when
                                        // the component calls back.
                                        var pts = bonusAccruedDuringTimeLimit[timeLimitFinish.TimeLimitNumber][pointsSetNumber];
                                        if (!bonusOnly)
                                            pts -= penaltyAccruedDuringTimeLimit[timeLimitFinish.TimeLimitNumber][pointsSetNumber];
                                        return pts;
                                    })));
                        }
                        if (timeLimitFinish.RalriTroPenalty != null)
                        {
                            // Only a strict overrun is penalised, so finishing exactly on the
                            // limit costs nothing.
                            if (timeTaken > timeLimitFinish.TimeLimit.Value)
                            {
                                // The penalty is the overrun scaled by PenaltyFactor. A 60:00
                                // limit, a 65:00 time and factor 2 give 300 s × 2 = 600 s, so
                                // 10:00 is added.
                                TimeSpan penalty = TimeSpan.FromSeconds((timeTaken - timeLimitFinish.TimeLimit.Value).TotalSeconds
                                    * timeLimitFinish.RalriTroPenalty.PenaltyFactor);
                                // The penalty time is recorded on this split through a new
                                // ResultDetail with no course control.
                                new ResultDetail(split, null).AddPenaltyTime(penalty);
                            }
                        }
                    }
                    if (timeLimitFinish.Ranking != null)
                    {
                        // A ranking is only queued when enough during-controls were counted for
                        // this time limit. A required count of 0 lets any leg qualify. Queued
                        // rankings are turned into ranking components at the end of
                        // AfterAllPunches.
                        if (timeLimitDuringControls[timeLimitFinish.TimeLimitNumber].Count >= timeLimitFinish.Ranking.NumberDuringControlsRequired)
                        {
                            rankingsPending.Add(timeLimitFinish.TimeLimitNumber, timeLimitFinish.Ranking);
                            // The position is not known yet, so the split only says it will be
                            // ranked later.
                            split.AddNote("Ranked later");
                        }
                    }
                    if(timeLimitFinish.TimeBandControl != null)
                    {
                        // The time band component judges the leg by its time taken. There is no
                        // course control for it.
                        timeBandControlResultCompenent.ProcessPunch(split, timeTaken, timeLimitFinish.TimeBandControl, null);
                    }
                    if(timeLimitFinish.FasterThanOtherTimeLimit != null)
                    {
                        // The comparison only happens if the other time limit already has a
                        // recorded time. If the other leg finishes after this one, nothing is
                        // noted or awarded.
                        if(timesTaken.ContainsKey(timeLimitFinish.FasterThanOtherTimeLimit.OtherTimeLimitNumber))
                        {

                            // otherBy is positive when this leg was quicker. For example, the
                            // other leg took 12:00 and this leg 10:30, so otherBy is 1:30, the
                            // note reads "1:30 faster" and the bonus applies. Equal times note a
                            // zero "faster" but give no bonus.
                            TimeSpan otherBy = timesTaken[timeLimitFinish.FasterThanOtherTimeLimit.OtherTimeLimitNumber] - timeTaken;
                            split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, TimeFunctions.Abs(otherBy))
                                + (otherBy < TimeSpan.Zero ? " slower" : " faster"));
                            if (otherBy > TimeSpan.Zero)
                            {
                                if (timeLimitFinish.FasterThanOtherTimeLimit.BonusPenaltyTimeOrPoints != null)
                                {
                                    bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, timeLimitFinish.FasterThanOtherTimeLimit.BonusPenaltyTimeOrPoints, null);
                                }
                            }
                        }
                    }
                }
                /// <summary>
                /// Builds one list per time limit, created on first use. Several bonus or penalty
                /// details for the same number accumulate and are totalled together at export.
                /// </summary>
                private void AddBonusOrPenalty(int timeLimitNumber, CalculatedResult.ResultDetailBase bonusOrPen)
                {
                    if (!timeLimitBonusOrPenalties.ContainsKey(timeLimitNumber))
                    {
                        timeLimitBonusOrPenalties.Add(timeLimitNumber, new List<ResultDetailBase>());
                    }
                    timeLimitBonusOrPenalties[timeLimitNumber].Add(bonusOrPen);
                }
                /// <summary>
                /// The not-finished handling here only sees legs missing from timesTaken after
                /// every punch has been processed. That is why it runs after the base call and not
                /// during punch processing.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {

                    base.AfterAllPunches(getSplitTotal,createSplitForAdjustment);

                    //for not finished or started controls
                    foreach (CourseControl control in Result.CourseVariant.Controls)
                    {

                        if (control.ComplexScoringConfig.TimeLimitFinishControl != null)
                        {
                            foreach (ComplexScoringConfig.TimeLimitFinishControl timeLimitFinishControl in control.ComplexScoringConfig.TimeLimitFinishControl)
                            {
                                // These start as null for each finish control. adjustmentDelegate
                                // stays null unless a not-finish time was scheduled, and the
                                // slowest-time branch below tests that.
                                SplitWorking.AdjustmentDelegate adjustmentDelegate = null;
                                SplitWorking.AdjustmentDelegate adjustmentDelegatePenalty = null;
                                SlowestResultComponent.ApplySlowest applySlowestDelegate = null;
                                // A leg that already has a recorded time needs none of the
                                // not-finished handling.
                                if (!timesTaken.ContainsKey(timeLimitFinishControl.TimeLimitNumber))
                                {
                                    // A not-finish time can only be turned into a leg time when a
                                    // start time exists to subtract it from.
                                    if (startTimes.ContainsKey(timeLimitFinishControl.TimeLimitNumber))
                                    {

                                        // Each loop iteration declares its own local and its own
                                        // foreach variable, so each deferred delegate sees the
                                        // values of its own finish control.
                                        TimeSpan? finishTimeToUse = null;
                                        switch (timeLimitFinishControl.NotFinish)
                                        {
                                            
                                            case ComplexScoringConfig.TimeLimitNotFinishType.FinishTime:
                                                // Uses the overall finish time of the whole result
                                                // as the leg's finish.
                                                finishTimeToUse = getSplitTotal().FinishTime;
                                                break;
                                            case ComplexScoringConfig.TimeLimitNotFinishType.CloseTime:
                                                // Ralritro close settings take priority
                                                // over the course time limit. If neither is set, no
                                                // time is used and the leg stays unfinished.
                                                if (Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings != null)
                                                {
                                                    finishTimeToUse = RalriTroResultComponent.CloseTime(Result, Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Close);
                                                }
                                                else if (Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                                                {
                                                    finishTimeToUse = Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
                                                }
                                                break;
                                            case ComplexScoringConfig.TimeLimitNotFinishType.Infinite:
                                                // Gives the leg a time so large that it ranks behind
                                                // every real time.
                                                finishTimeToUse = InfiniteTime;
                                                break;
                                            case ComplexScoringConfig.TimeLimitNotFinishType.SpecifiedTimeTaken:
                                                // The finish is placed the specified time after the
                                                // leg start, so the time taken equals
                                                // NotFinishSpecifiedTime. A start of 0:20:00 and a
                                                // specified 0:45:00 give a finish of 1:05:00 and a
                                                // time of 0:45:00.
                                                finishTimeToUse = startTimes[timeLimitFinishControl.TimeLimitNumber] + timeLimitFinishControl.NotFinishSpecifiedTime;
                                                break;
                                            // No time is used, so adjustmentDelegate stays null
                                            // and the slowest-time branch below may still apply.
                                            case ComplexScoringConfig.TimeLimitNotFinishType.None:
                                                break;

                                        }
                                        if(finishTimeToUse.HasValue)
                                        {
                                        
                                            // The split is named after the control's short name.
                                            // Inside it the leg is finished with the chosen time
                                            // less the leg start. For example, a finish of 2:00:00
                                            // and a start of 1:30:00 give 0:30:00.
                                            createSplitForAdjustment(Result, Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(control), false, 
                                                //occurs after arrange order by
                                                adjustmentDelegate = new SplitWorking.AdjustmentDelegate(delegate (SplitWorking split)
                                            {
                                                split.AddNote("Not finished");

                                                // FinishTimeLimit runs when the adjustment is
                                                // applied, not now, so the not-finished leg's time
                                                // reaches timesTaken only at that point.
                                                FinishTimeLimit(split, timeLimitFinishControl, finishTimeToUse.Value - startTimes[timeLimitFinishControl.TimeLimitNumber]);
                                            }));
                                        }
                                    }
                                    // This penalty is checked apart from the not-finish time
                                    // above. It can therefore apply to a leg that was never
                                    // started, which has no start time.
                                    if (timeLimitFinishControl.NotStartOrFinishPenalty != null)
                                    {
                                        bool applyNotStartOrFinish = false;
                                        // AppliesTo is a flags value, and each flag is tested with
                                        // a bitwise AND. Either flag that matches turns the
                                        // penalty on.
                                        if ((timeLimitFinishControl.NotStartOrFinishPenalty.AppliesTo & ComplexScoringConfig.TimeLimitFinishControlNotStartOrFinishPenaltyAppliesTo.NotStartedOrFinished) > 0)
                                            applyNotStartOrFinish = true;
                                        // This applies the StartedNotFinished flag only when a start
                                        // time exists, meaning the leg was started but not
                                        // finished. A leg never started is only caught by the
                                        // NotStartedOrFinished flag.
                                        if ((timeLimitFinishControl.NotStartOrFinishPenalty.AppliesTo & ComplexScoringConfig.TimeLimitFinishControlNotStartOrFinishPenaltyAppliesTo.StartedNotFinished) > 0
                                            && startTimes.ContainsKey(timeLimitFinishControl.TimeLimitNumber))
                                            applyNotStartOrFinish = true;
                                        if (applyNotStartOrFinish)
                                        {
                                            // The penalty split is only made when a bonus,
                                            // penalty, time or points entry is configured. The
                                            // slowest-time handling below does not depend on it.
                                            if (timeLimitFinishControl.NotStartOrFinishPenalty.BonusPenaltyTimeOrPoints != null)
                                            {
                                                //occurs after arrange order by
                                                createSplitForAdjustment(Result, Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(control), false, adjustmentDelegatePenalty = 
                                                    new SplitWorking.AdjustmentDelegate(delegate (SplitWorking split)
                                                    {
                                                        // An empty or null label falls back to the default
                                                        // "Not finished" note.
                                                        if (!string.IsNullOrEmpty( timeLimitFinishControl.NotStartOrFinishPenalty.Label))
                                                        {
                                                            split.AddNote(timeLimitFinishControl.NotStartOrFinishPenalty.Label);
                                                        }
                                                        else
                                                        {
                                                            split.AddNote("Not finished");
                                                        }
                                                        // Filed under the time limit number, so
                                                        // ExportColumns shows it in the bonus penalty
                                                        // columns. It adds that number whenever
                                                        // NotStartOrFinishPenalty is set.
                                                        AddBonusOrPenalty(timeLimitFinishControl.TimeLimitNumber,
                                                            bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, control, timeLimitFinishControl.NotStartOrFinishPenalty.BonusPenaltyTimeOrPoints, null)
                                                            );

                                                    }));
                                            }

                                            // The leg's time is set later from the slowest time
                                            // among the others in the same time limit. The split
                                            // added here only carries the note, and a second split
                                            // named "Slowest" is made when the slowest time is
                                            // known. A leg already given a not-finish time above
                                            // is finished by that time, not again by the slowest.
                                            if(timeLimitFinishControl.NotStartOrFinishPenalty.UseSlowest != null && adjustmentDelegate == null)
                                            {
                                                //occurs after arrange order by
                                                createSplitForAdjustment(Result, Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(control), false, new SplitWorking.AdjustmentDelegate(delegate (SplitWorking split)
                                                {
                                                        // This split carries only notes. The leg time comes
                                                        // from the "Slowest" split added when the
                                                        // coordinator supplies the slowest time.
                                                        split.AddNote("Not finished");
                                                        split.AddNote("Slowest ranked later");

                                                   }));

                                                // Registers this result with the slowest-time
                                                // coordinator for the time limit and keeps the
                                                // instance keyed by that number.
                                                var slowestResultComponentInstance = SlowestResultComponent.AddToSlowestCoordinator(Result, timeLimitFinishControl.TimeLimitNumber, null);
                                                slowestResultComponent.Add(timeLimitFinishControl.TimeLimitNumber, slowestResultComponentInstance);
                                                // When the coordinator reports the slowest time, a
                                                // "Slowest" split is created. It finishes the leg
                                                // with that time, so the leg gets the same notes,
                                                // bonuses and ranking as a real finish of that
                                                // length.
                                                slowestResultComponentInstance.AddApplySlowest(applySlowestDelegate = new SlowestResultComponent.ApplySlowest(delegate (TimeSpan slowest)
                                                {
                                                    //occurs after arrange order by
                                                    createSplitForAdjustment(Result, "Slowest", false,
                                                        new SplitWorking.AdjustmentDelegate(delegate (SplitWorking split)
                                                        {
                                                            FinishTimeLimit(split, timeLimitFinishControl, slowest);
                                                        }));

                                                }));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Every queued number was added by FinishTimeLimit right after it stored the
                    // time, so timesTaken holds each key read here.
                    foreach (int timeLimitNumber in rankingsPending.Keys)
                    {
                        // The ranking uses the adjusted time. For example, 40:00 with a 2:00
                        // penalty adjustment and a 0:30 bonus adjustment ranks as 41:30.
                        TimeSpan timeTaken = timesTaken[timeLimitNumber] + TotalAdjustments(timeLimitNumber);
                        //whether or not this times limit is closed has been checked previously so it is safe to add it to the list
                        rankingTimeResultComponents.Add(timeLimitNumber, RankingTimeResultComponent.AddToRankingCoordinator(Result, "Time Limit " + timeLimitNumber, rankingsPending[timeLimitNumber].RankingTime, timeTaken,null));
                    }

                    //add total ranking time
                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeLimitTotal != null)
                    {
                        // The total is only built when every listed time limit has a time. The
                        // first missing one ends the loop and drops the total.
                        bool addTotal = true;
                        TimeSpan total = TimeSpan.Zero;
                        foreach (int timeLimitNumber in Result.CourseVariant.Course.ComplexScoringConfig.TimeLimitTotal.TimeLimitNumber)
                        {
                            if (!timesTaken.ContainsKey(timeLimitNumber))
                            {
                                addTotal = false;
                                break;
                            }
                            // The total sums raw times without TotalAdjustments. For example,
                            // limits 1 and 3 with 10:00 and 12:30 give 22:30.
                            total += timesTaken[timeLimitNumber];
                        }
                        if (addTotal)
                        {
                            // The component is kept for the total export columns. If no total is
                            // added it stays null, and those columns get null values.
                            totalRankingTimeResultComponent = RankingTimeResultComponent.AddToRankingCoordinator(Result, Result.CourseVariant.Course.ComplexScoringConfig.TimeLimitTotal.Description, Result.CourseVariant.Course.ComplexScoringConfig.TimeLimitTotal.RankingTime, total,null);
                            //occurs after arrange order by
                            createSplitForAdjustment(Result, Result.CourseVariant.Course.ComplexScoringConfig.TimeLimitTotal.Description, false,
                                new SplitWorking.AdjustmentDelegate(delegate (SplitWorking split)
                                {
                                    split.AddNote("Ranked later");
                                }));
                        }
                    }
                }
                /// <summary>
                /// Sums the adjustment controls visited for one time limit: penalties add and
                /// bonuses subtract, so the result can be negative. With no matching controls it
                /// returns zero. For example, a 2:00 penalty and a 0:30 bonus give 1:30.
                /// </summary>
                private TimeSpan TotalAdjustments(int timeLimitNumber)
                {
                    TimeSpan total = TimeSpan.Zero;
                    foreach (ComplexScoringConfig.TimeLimitAdjustmentControl timeLimitAdjustmentControl in timeLimitAdjustmentsVisited)
                    {
                        if (timeLimitAdjustmentControl.TimeLimitNumber == timeLimitNumber)
                        {
                            if(timeLimitAdjustmentControl.TimeControl.IsPenalty)
                            {
                                total += timeLimitAdjustmentControl.TimeControl.Time;
                                
                            }
                            else
                            {
                                total -=timeLimitAdjustmentControl.TimeControl.Time;
                                
                            }
                        }
                    }
                    return total;
                }
                /// <summary>
                /// Column choice comes only from the course variant's configuration, not from what
                /// this competitor did. Every entry on the variant therefore gets the same columns,
                /// with null values where nothing was recorded.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    var result = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    // The lists are used as sets: each number is added once after a Contains
                    // check.
                    var timeLimitNumbersAll = new List<int>();
                    var timeLimitNumberRepeatabble = new List<int>();
                    var timeLimitNumberRanked = new List<int>();
                    var timeLimitNumberWithBonus = new List<int>();
                    var timeLimitNumberWithAdjustment = new List<int>();
                    foreach (CourseControl control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.TimeLimitStartControl != null)
                        {
                            foreach (ComplexScoringConfig.TimeLimitStartControl timeLimitStartControl in control.ComplexScoringConfig.TimeLimitStartControl)
                            {
                                if (!timeLimitNumbersAll.Contains(timeLimitStartControl.TimeLimitNumber))
                                {
                                    timeLimitNumbersAll.Add(timeLimitStartControl.TimeLimitNumber);
                                }
                                // Repeatable time limits get no elapsed-time or adjustment columns
                                // below. They can still get ranking and bonus columns.
                                if (timeLimitStartControl.Repeatable)
                                {
                                    if (!timeLimitNumberRepeatabble.Contains(timeLimitStartControl.TimeLimitNumber))
                                    {
                                        timeLimitNumberRepeatabble.Add(timeLimitStartControl.TimeLimitNumber);
                                    }
                                }
                            }
                        }
                        if (control.ComplexScoringConfig.TimeLimitFinishControl != null)
                        {
                            foreach (ComplexScoringConfig.TimeLimitFinishControl timeLimitFinishControl in control.ComplexScoringConfig.TimeLimitFinishControl)
                            {
                                if (!timeLimitNumbersAll.Contains(timeLimitFinishControl.TimeLimitNumber))
                                {
                                    timeLimitNumbersAll.Add(timeLimitFinishControl.TimeLimitNumber);
                                }
                                if (timeLimitFinishControl.Ranking != null)
                                {
                                    if (!timeLimitNumberRanked.Contains(timeLimitFinishControl.TimeLimitNumber))
                                    {
                                        timeLimitNumberRanked.Add(timeLimitFinishControl.TimeLimitNumber);
                                    }
                                }
                                // Only non-null is checked here, so an empty bonus table still
                                // yields bonus columns. They hold null because FinishTimeLimit
                                // filed nothing for it.
                                if (timeLimitFinishControl.TimeLimit.HasValue)
                                {
                                    if (timeLimitFinishControl.TimeLimitBonusOrPenalty != null)
                                    {
                                        if (!timeLimitNumberWithBonus.Contains(timeLimitFinishControl.TimeLimitNumber))
                                        {
                                            timeLimitNumberWithBonus.Add(timeLimitFinishControl.TimeLimitNumber);
                                        }
                                    }
                                }
                                if(timeLimitFinishControl.NotStartOrFinishPenalty != null)
                                {
                                    if (!timeLimitNumberWithBonus.Contains(timeLimitFinishControl.TimeLimitNumber))
                                    {
                                        timeLimitNumberWithBonus.Add(timeLimitFinishControl.TimeLimitNumber);
                                    }
                                }
                            }
                        }
                        // A course control holds at most one adjustment control, unlike the start
                        // and finish arrays.
                        if(control.ComplexScoringConfig.TimeLimitAdjustmentControl != null)
                        {
                            if(!timeLimitNumberWithAdjustment.Contains(control.ComplexScoringConfig.TimeLimitAdjustmentControl.TimeLimitNumber))
                                timeLimitNumberWithAdjustment.Add(control.ComplexScoringConfig.TimeLimitAdjustmentControl.TimeLimitNumber);
                        }
                    }
                    // Sorting puts columns in time limit number order, whatever order the controls
                    // appear in.
                    int[] timeLimitNumbers = timeLimitNumbersAll.ToArray();
                    Array.Sort(timeLimitNumbers);
                    foreach (int timeLimitNumber in timeLimitNumbers)
                    {
                        if (!timeLimitNumberRepeatabble.Contains(timeLimitNumber))
                        {
                            // A time limit with no recorded time exports a null elapsed time.
                            result.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, timesTaken.ContainsKey(timeLimitNumber) ? timesTaken[timeLimitNumber] : (TimeSpan?)null,
                                "Time Limit " + timeLimitNumber));
                            if(timeLimitNumberWithAdjustment.Contains(timeLimitNumber))
                            {
                                // Exports the adjustment total and the raw time plus that total.
                                // The adjusted time is null when there is no raw time.
                                result.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, TotalAdjustments(timeLimitNumber), 
                                    "Time Limit Adjustments" + timeLimitNumber));
                                result.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, timesTaken.ContainsKey(timeLimitNumber) ? timesTaken[timeLimitNumber] + TotalAdjustments(timeLimitNumber) : (TimeSpan?)null,
                                    "Time Limit Adjusted " + timeLimitNumber));
                            }
                        }
                        if (timeLimitNumberRanked.Contains(timeLimitNumber))
                        {
                            // Position and bonus come from the ranking component created in
                            // AfterAllPunches. They are null when the leg was not ranked.
                            result.Add(new ExportColumnPosition(entry, rankingTimeResultComponents.ContainsKey(timeLimitNumber) ? rankingTimeResultComponents[timeLimitNumber].Position : (Position)null,
                                "Time Limit Ranking Pos " + timeLimitNumber));
                            result.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry,
                                rankingTimeResultComponents.ContainsKey(timeLimitNumber) ? rankingTimeResultComponents[timeLimitNumber].Bonus : null, "Time Limit Ranking Bonus " + timeLimitNumber));

                        }
                        if (timeLimitNumberWithBonus.Contains(timeLimitNumber))
                        {
                            // All bonus or penalty details filed for the number are combined
                            // through ResultDetailTotal before export.
                            result.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, 
                                timeLimitBonusOrPenalties.ContainsKey(timeLimitNumber) ? new ResultDetailTotal(Result, timeLimitBonusOrPenalties[timeLimitNumber].ToArray()) : null
                                , "Time Limit Bonus Penalty " + timeLimitNumber));

                        }

                    }
                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeLimitTotal != null)
                    {
                        // The three total columns are added whenever TimeLimitTotal is configured.
                        // They are null when the total was dropped because a listed time limit had
                        // no time.
                        result.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry,
                            totalRankingTimeResultComponent == null ? (TimeSpan?)null : totalRankingTimeResultComponent.TimeTaken, "Time Limit Total Time"));
                        result.Add(new ExportColumnPosition(entry,
                            totalRankingTimeResultComponent == null ? (Position)null:totalRankingTimeResultComponent.Position, "Time Limit Total Position"));
                        result.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course,entry,
                                totalRankingTimeResultComponent == null ? null : totalRankingTimeResultComponent.Bonus, "Time Limit Total Bonus"));
                    }

                    return result.ToArray();
                }

            }


            /// <summary>
            /// Adds no scoring. It only reports a status, worked out at export and print time from
            /// the totals already calculated.
            /// </summary>
            private class ShowStatusResultProcessor : ResultProcessorBase
            {
                public ShowStatusResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Applies whenever ShowStatus is configured on the course, whatever its
                        // contents.
                        return Result.CourseVariant.Course.ComplexScoringConfig.ShowStatus != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    //nothing to store
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    //doesn't stop the split being used to calculate other invalidities
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    //nothing to do
                }
                /// <summary>
                /// Joins the reason strings of all disqualify reasons with single spaces, or
                /// returns "OK" when there are none.
                /// </summary>
                public string StatusToString(SplitTotal splitTotal)
                {
                    DisqReason[] disqualifyReasons = splitTotal.ResultDetailTotals.DisqualifyReasons;
                    if (disqualifyReasons.Length > 0)
                    {
                        return CommonFunctions.GenericJoin(" ", disqualifyReasons, (DisqReason disqReason) => disqReason.ReasonString);
                    }
                    return "OK";
                }
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    var result = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    result.Add(new ExportColumnString(entry, StatusToString(splitTotal), "Status"));
                    return result.ToArray();
                }
            public override FooterLine[] PrintFooter(SplitTotal splitTotal)
                {
                    var result = new List<FooterLine>(base.PrintFooter(splitTotal));
                    // Puts the same status text in the printed footer as in the export column.
                    result.Add(FooterLine.TitleAndValue("Status", StatusToString(splitTotal)));
                    return result.ToArray();
                }
            }
            /// <summary>
            /// Collects the published codes of validly punched controls, in first-visit order, for
            /// one export column.
            /// </summary>
            private class ExportControlsVisitedResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Created in InitaliseStorage, which must run before ProcessPunch or ExportColumns
                /// touches it.
                /// </summary>
                private List<string> controlsVisited;
                public ExportControlsVisitedResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.ExportControlsVisited != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    controlsVisited = new List<string>();
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    //doesn't stop the split being used to calculate other invalidities
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if(!split.Invalid)
                    {
                        // Only controls numbered above 0 and below FinishControlNumber are listed.
                        if (split.CourseControl.Number > 0 && split.CourseControl.Number < CourseControl.FinishControlNumber)
                        {
                            // A control punched more than once is listed once, at its first valid
                            // visit.
                            if (!controlsVisited.Contains(split.CourseControl.ControlMaster.PublishedCode))
                            {
                                controlsVisited.Add(split.CourseControl.ControlMaster.PublishedCode);
                            }
                        }
                    }
                }
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    var result = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    // Codes are joined with the delimiter set in ExportControlsVisited, which is
                    // known to be non-null here because ProcessorApplies required it.
                    result.Add(new ExportColumnString(entry, string.Join(Result.CourseVariant.Course.ComplexScoringConfig.ExportControlsVisited.Delimiter, controlsVisited.ToArray()), "Controls Visited"));
                    return result.ToArray();
                }
            }
            /// <summary>
            /// Applies the course-wide time limit bonus or penalty table once a valid
            /// finish-configured control is reached, measured with that split's finish time.
            /// </summary>
            private class CourseTimeLimitPenaltyResultProcessor : ResultProcessorBase
            {
                private TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent;
                /// <summary>
                /// Holds the last detail produced. It stays null when no qualifying finish was
                /// processed, which leaves the "Finish Penalty" columns empty.
                /// </summary>
                private ResultDetailTotal finishBonusOrPenalty;

                public CourseTimeLimitPenaltyResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Both checks are needed, since ProcessPunch dereferences the settings and
                        // the table without checking them again.
                        return Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings != null
                            && Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    //doesn't stop the split being used to calculate other invalidities
                    return false;
                }
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.FinishControl != null)
                        {
                            ComplexScoringConfig.TimeLimitBonusOrPenalty[] applyBonusPens;

                            // With BonusForSuccessOnly set, the table is filtered through the
                            // component's FilterBonusOrPenalties first. Otherwise the whole table
                            // is used.
                            if (Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.BonusForSuccessOnly)
                            {
                                applyBonusPens = timeLimitBonusOrPenaltyResultComponent.FilterBonusOrPenalties(Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty, false);
                            }
                            else
                            {
                                applyBonusPens = Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty;
                            }
                            // Nothing is applied if filtering left no entries or the split has no
                            // finish time.
                            if(applyBonusPens.Length > 0 && split.FinishTime.HasValue)
                            {
                                TimeSpan timeLimitToUse;
                                // With no manual value name, the course time limit is used.
                                // Otherwise the entry's own manual value of that name overrides
                                // it.
                                if (string.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.ManualValueTimeLimitOverride))
                                {
                                    timeLimitToUse = Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
                                }
                                else
                                {
                                    // The manual value must be a ManualValueSeconds. A missing
                                    // value or one of another type falls through to the zero-limit
                                    // branch.
                                    ManualValueSeconds manVal = Result.Entry.GetManualValue(Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.ManualValueTimeLimitOverride) as ManualValueSeconds;
                                    if (manVal != null)
                                    { 
                                        split.AddNote("Time Limit " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, manVal.ValueAsTimeSpan));
                                        timeLimitToUse = manVal.ValueAsTimeSpan;
                                    }
                                    else
                                    {
                                        // The competitor is then measured against a zero limit,
                                        // and the note makes that visible on the split.
                                        split.AddNote("No Time Limit found!");
                                        timeLimitToUse = TimeSpan.Zero;
                                    }

                                }
                                // The split's finish time is passed as the time taken, and no
                                // points callback is given. A later qualifying split would replace
                                // the stored detail.
                                finishBonusOrPenalty = timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(split, applyBonusPens, split.FinishTime.Value, timeLimitToUse, null);
                            }   
                        }
                    }
                }
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    var result = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    result.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, finishBonusOrPenalty, "Finish Penalty"));
                    return result.ToArray();
                }

            }

            private partial class FinishControlTimeLimitResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// The component is used by the class's other part, whose code is not in this file.
                /// </summary>
                private TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent;
                public FinishControlTimeLimitResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                /// <summary>
                /// Returns true at the first control whose finish configuration has a bonus or
                /// penalty table. A course with none returns false.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        //just have to find one
                        foreach(CourseControl control in Result.CourseVariant.Controls)
                        {
                            if(control.ComplexScoringConfig.FinishControl != null)
                            {
                                if (control.ComplexScoringConfig.FinishControl.TimeLimitBonusOrPenalty != null)
                                    return true;
                            }
                        }
                        return false;
                    }
                }
            }
        }
        
    }
}
