/*
 * Scores several course-specific game formats. Each format has a processor that receives a
 * competitor's splits one at a time through ProcessPunch and keeps its running state in fields
 * that InitaliseStorage resets. Task scoring opens a task on the first start-control punch and
 * collects intermediate dips. It judges the dip pattern on the second start punch, and after all
 * punches it adds a time penalty when too few tasks were completed. The points-drain, super-power
 * and chain processors add or subtract points or bonus time through ResultDetail objects made for
 * the current split, and add notes when they refuse a punch. Each ExportColumns appends its own
 * columns after the base class columns, using the state gathered while punching.
 */
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
        #region Task

        private partial class TaskResultProcessor : ResultProcessorBase
        {
            /// <summary>
            /// Splits arrive in punch order. A task start punch counts visits per task number, and
            /// an intermediate (IP) punch is recorded only while that count is exactly one. The
            /// task is therefore open between the first and second start punches.
            /// </summary>
            public override void ProcessPunch(SplitWorking split)
            {
                // An invalid split changes no task state at all.
                if (!split.Invalid)
                {
                    if (split.CourseControl.ComplexScoringConfig.TaskStartControl != null)
                    {
                        // The pre-increment makes the stored count include this punch. A count of
                        // 1 opens the task with no note, 2 closes and judges it, and 3 or more is
                        // refused.
                        int numTimes = ++taskPointVisitedCount[split.CourseControl.ComplexScoringConfig.TaskStartControl.TaskNumber];

                        if (numTimes > 2)
                            split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.TaskName + " already attempted");
                        else if (numTimes == 2)
                        {
                            ComplexScoringConfig.TaskPoint point = GetTaskPoint(split.CourseControl.ComplexScoringConfig.TaskStartControl.TaskNumber);

                            bool taskCompleted;
                            // With fewer recorded dips than LastNDips, the required pattern can
                            // never match.
                            if (taskIPsVisited[split.CourseControl.ComplexScoringConfig.TaskStartControl.TaskNumber].Count < point.LastNDips)
                                taskCompleted = false;
                            else
                            {
                                taskCompleted = true;

                                // Only the final LastNDips dips are checked, so extra earlier dips
                                // are allowed. Example with LastNDips 3 and four recorded dips: i
                                // = 1, 2, 3 give indices 1, 2, 3, and those dips must carry
                                // final-dip order 1, 2 and 3 (or the alternative order) in turn.
                                for (int i = 1; i <= point.LastNDips; i++)
                                {
                                    int dipsIndex = taskIPsVisited[split.CourseControl.ComplexScoringConfig.TaskStartControl.TaskNumber].Count - point.LastNDips + i - 1;
                                    ComplexScoringConfig.TaskIPControl ip = taskIPsVisited[split.CourseControl.ComplexScoringConfig.TaskStartControl.TaskNumber][dipsIndex];
                                    // Either the primary or the alternative order may match
                                    // position i. A dip with neither set fails.
                                    bool ok = (ip.OrderForFinalDip != null && ip.OrderForFinalDip.Value == i)
                                        || (ip.AltOrderForFinalDip != null && ip.AltOrderForFinalDip.Value == i);
                                    if (!ok)
                                    {
                                        taskCompleted = false;
                                        break;
                                    }
                                }
                            }

                            if (!taskCompleted)
                                split.AddNote("Incorrect dip pattern");
                            else
                            {
                                split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.TaskName + " completed");

                                // The count reaches exactly 2 only once per task number, so each
                                // task is marked complete at most once.
                                tasksCompleted[split.CourseControl.ComplexScoringConfig.TaskStartControl.TaskNumber] = true;

                                // The all-tasks points go to the split on which, after this task
                                // is marked, every entry in tasksCompleted is true.
                                if (AllTasksAchieved)
                                    new ResultDetail(split).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.PointsSetNumber, Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.PointsForAllTasks);
                            }

                        }
                    }

                    // This runs after the start check on the same split, so the count it reads
                    // already includes any start visit made by this punch.
                    if (split.CourseControl.ComplexScoringConfig.TaskIPControl != null)
                    {
                        // A count of 0 means the task was never opened, and above 1 means it was
                        // already closed. In both cases the dip gets a note and is not recorded.
                        if (taskPointVisitedCount[split.CourseControl.ComplexScoringConfig.TaskIPControl.TaskNumber] == 0)
                            split.AddNote("Not started " + Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.TaskName);
                        else if (taskPointVisitedCount[split.CourseControl.ComplexScoringConfig.TaskIPControl.TaskNumber] > 1)
                            split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.TaskName + " already attempted");
                        else
                            taskIPsVisited[split.CourseControl.ComplexScoringConfig.TaskIPControl.TaskNumber].Add(split.CourseControl.ComplexScoringConfig.TaskIPControl);
                    }
                }
            }

            /// <summary>
            /// An empty tasksCompleted yields true.
            /// </summary>
            private bool AllTasksAchieved
            {
                get
                {
                    foreach (int taskNumber in tasksCompleted.Keys)
                        if (tasksCompleted[taskNumber] == false)
                            return false;

                    return true;
                }
            }

            /// <summary>
            /// Counts the entries marked true. It is read both for the adjustment note and for the
            /// penalty loop.
            /// </summary>
            private int NumTasksAchieved
            {
                get
                {
                    int ret = 0;
                    foreach (int taskNumber in tasksCompleted.Keys)
                        if (tasksCompleted[taskNumber])
                            ret++;

                    return ret;
                }
            }

            public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
            {
                // Base processing runs first. The shortfall check then uses the completion flags
                // left by all ProcessPunch calls.
                base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                if (NumTasksAchieved < Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.MinTasks)
                {
                    // A separate adjustment split carries the shortfall note and the penalty,
                    // rather than any punched split.
                    createSplitForAdjustment(
                        Result,
                        "Completed " + NumTasksAchieved.ToString() + " of " + Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.MinTasks + " " + Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.TaskName + "s",
                        false,
                        delegate(SplitWorking split)
                        {
                            // One PenaltyPerTaskShort is added per missing task. Example: MinTasks
                            // 5 with 3 achieved and 2 minutes each runs the loop for i = 3 and 4,
                            // giving 4 minutes of penalty time.
                            TimeSpan penalty = TimeSpan.Zero;
                            for (int i = NumTasksAchieved; i < Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.MinTasks; i++)
                                penalty += Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.PenaltyPerTaskShort;

                            new ResultDetail(split).AddPenaltyTime(penalty);
                        });
                }
            }

            public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
            {
                List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                // Adds one column per configured task point, holding the bool text True or False
                // and headed by the task name plus number. Each configured number must be a key in
                // tasksCompleted.
                foreach (ComplexScoringConfig.TaskPoint taskPoint in Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.TaskPoint)
                    list.Add(new ExportColumnString(entry, tasksCompleted[taskPoint.Number].ToString(), Result.CourseVariant.Course.ComplexScoringConfig.TaskSettings.TaskName + taskPoint.Number.ToString()));
                return list.ToArray();
            }
        }

        #endregion

        #region PointsDrain

        /// <summary>
        /// Points-drain scoring. A question point must be visited before its matching stop point.
        /// Stopping converts an accumulated balance into points, which shrink with each whole
        /// minute elapsed.
        /// </summary>
        private class PointsDrainResultProcessor : ResultProcessorBase
        {
            /// <summary>
            /// PointNo values of question points punched so far, in punch order; duplicates are
            /// possible.
            /// </summary>
            List<int> pointsDrainQuestionPointsVisited;
            /// <summary>
            /// PointNo values already stopped. This list is kept in step with
            /// pointsDrainPointsGained, so the Add on that dictionary never meets a duplicate key.
            /// </summary>
            List<int> pointsDrainNumbersStopped;
            /// <summary>
            /// Points credited per stopped PointNo, read by ExportColumns. The value is zero when
            /// the stop had no punch time.
            /// </summary>
            Dictionary<int, decimal> pointsDrainPointsGained;

            public PointsDrainResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

            /// <summary>
            /// Only courses with points-drain settings run this processor.
            /// </summary>
            public override bool ProcessorApplies { get { return Result.CourseVariant.Course.ComplexScoringConfig.PointsDrainSettings != null; } }

            public override void InitaliseStorage()
            {
                pointsDrainQuestionPointsVisited = new List<int>();
                pointsDrainNumbersStopped = new List<int>();
                pointsDrainPointsGained = new Dictionary<int, decimal>();
            }

            /// <summary>
            /// Linear search over the configured items. The first item with a matching PointNo
            /// wins, and null is returned when none match.
            /// </summary>
            private ComplexScoringConfig.PointsDrainItem GetPointsDrainItem(int pointNo)
            {
                foreach (ComplexScoringConfig.PointsDrainItem item in Result.CourseVariant.Course.ComplexScoringConfig.PointsDrainSettings.PointsDrainItem)
                    if (item.PointNo == pointNo)
                        return item;

                return null;
            }

            /// <summary>
            /// Never marks a split invalid on its own grounds.
            /// </summary>
            public override bool IsInvalid(SplitWorking split)
            {
                return false;
            }

            public override void ProcessPunch(SplitWorking split)
            {
                if (!split.Invalid)
                {
                    if (split.CourseControl.ComplexScoringConfig.PointsDrainControl != null)
                    {
                        if (split.CourseControl.ComplexScoringConfig.PointsDrainControl.IsQuestion)
                            pointsDrainQuestionPointsVisited.Add(split.CourseControl.ComplexScoringConfig.PointsDrainControl.PointNo);
                        else
                        {
                            // A stop without its question is refused before the already-stopped
                            // test. Neither refusal records the point.
                            if (!pointsDrainQuestionPointsVisited.Contains(split.CourseControl.ComplexScoringConfig.PointsDrainControl.PointNo))
                                split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.PointsDrainSettings.QuestionName + " not visited");
                            else if (pointsDrainNumbersStopped.Contains(split.CourseControl.ComplexScoringConfig.PointsDrainControl.PointNo))
                                split.AddNote("Already stopped");
                            else
                            {
                                TimeSpan? time = split.PunchTime(null, null);
                                decimal points = 0;

                                // With no punch time the point is still marked stopped with 0
                                // points, but no ResultDetail is added.
                                if (time != null)
                                {
                                    ComplexScoringConfig.PointsDrainItem item = GetPointsDrainItem(split.CourseControl.ComplexScoringConfig.PointsDrainControl.PointNo);

                                    // Points are the initial balance plus every deposit due at or
                                    // before the punch time, divided by the exchange rate, minus
                                    // the drain per whole minute. Example: 100 initial, deposits
                                    // of 50 at 10 min and 20 at 30 min, punch at 25 min 40 s, rate
                                    // 5, drain 0.5 gives (100+50)/5 = 30, minus 0.5×25, so 17.5
                                    // points.
                                    decimal raiseAmount = item.InitialBalance;
                                    foreach (ComplexScoringConfig.PointsDeposit deposit in item.PointsDeposit)
                                        if (deposit.Time <= time.Value)
                                            raiseAmount += deposit.Amount;

                                    points = raiseAmount / item.ExchangeRate;

                                    // Math.Floor counts only whole minutes, so 25 min 59 s drains
                                    // the same as 25 min. No lower bound is applied, so a long
                                    // time can give negative points.
                                    points -= Result.CourseVariant.Course.ComplexScoringConfig.PointsDrainSettings.DrainAmountPerWholeMinute * (decimal)Math.Floor(time.Value.TotalMinutes);

                                    new ResultDetail(split).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.PointsDrainSettings.PointsSetNumber, points);
                                }

                                // The point is recorded even when time is null, so a later punch
                                // at the same stop point is refused as already stopped.
                                pointsDrainNumbersStopped.Add(split.CourseControl.ComplexScoringConfig.PointsDrainControl.PointNo);
                                pointsDrainPointsGained.Add(split.CourseControl.ComplexScoringConfig.PointsDrainControl.PointNo, points);
                            }
                        }
                    }
                }
            }

            public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
            {
                List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                // Adds one points column per configured item, in configuration order.
                foreach (ComplexScoringConfig.PointsDrainItem item in Result.CourseVariant.Course.ComplexScoringConfig.PointsDrainSettings.PointsDrainItem)
                {
                    // The label is the short name of the first course control carrying this
                    // PointNo, or empty text if no control does.
                    string code = "";
                    foreach (CourseControl control in Result.CourseVariant.Controls)
                        if (control.ComplexScoringConfig.PointsDrainControl != null && control.ComplexScoringConfig.PointsDrainControl.PointNo == item.PointNo)
                        {
                            code = Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(control);
                            break;
                        }

                    // The value is null rather than zero when the point was never stopped, so an
                    // unvisited point differs from one that scored 0.
                    list.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, Result.CourseVariant.Course.ComplexScoringConfig.PointsDrainSettings.PointsSetNumber, pointsDrainPointsGained.ContainsKey(item.PointNo) ? pointsDrainPointsGained[item.PointNo] : (decimal?)null, code));
                }

                return list.ToArray();
            }
        }

        #endregion

        #region SuperPower

        /// <summary>
        /// Each control is scored once. Mission locations add a bonus when a mission completes,
        /// code purchases subtract an escalating penalty, and a late finish against the
        /// RalriTro close costs points per minute.
        /// </summary>
        private class SuperPowerResultProcessor : ResultProcessorBase
        {
            /// <summary>
            /// Records scored controls, so each super-power control scores only on its first valid
            /// punch.
            /// </summary>
            VisitedBeforeComponent visitedBeforeComponent;
            /// <summary>
            /// The last late-finish penalty, exported as the finish penalty column.
            /// </summary>
            int finishPenalty = 0;
            /// <summary>
            /// The number of code purchases so far; its value selects the penalty step.
            /// </summary>
            int codePurchaseCount = 0;

            /// <summary>
            /// One tracker per configured mission, in configuration order, which is also the export
            /// column order.
            /// </summary>
            List<SuperPowerResultMission> missionPunches;
            /// <summary>
            /// One entry per course control that is a code purchase point, holding the penalty
            /// charged there.
            /// </summary>
            List<SuperPowerResultCodePurchase> codePurchases;

            public SuperPowerResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

            public override bool ProcessorApplies
            {
                get { return Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings != null; }
            }

            /// <summary>
            /// All counters and lists are rebuilt, so counts, penalties and mission punches never
            /// carry over from an earlier run.
            /// </summary>
            public override void InitaliseStorage()
            {
                visitedBeforeComponent = new VisitedBeforeComponent();
                finishPenalty = 0;
                codePurchaseCount = 0;

                missionPunches = new List<SuperPowerResultMission>();
                codePurchases = new List<SuperPowerResultCodePurchase>();
                foreach (ComplexScoringConfig.SuperPowerMission mission in Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings.SuperPowerMission)
                    missionPunches.Add(new SuperPowerResultMission(this, mission));

                foreach (CourseControl control in Result.CourseVariant.Controls)
                    if (control.ComplexScoringConfig.SuperPowerControl != null && control.ComplexScoringConfig.SuperPowerControl.SuperPowerCodePurchase != null)
                        codePurchases.Add(new SuperPowerResultCodePurchase(this, control));
            }

            public override bool IsInvalid(SplitWorking split)
            {
                return false;
            }

            public override void ProcessPunch(SplitWorking split)
            {
                if (!split.Invalid)
                {
                    if (split.CourseControl.ComplexScoringConfig.SuperPowerControl != null)
                    {
                        // A repeat punch gets a note and no mission, purchase or points handling.
                        // The finish check below still runs for it.
                        if (visitedBeforeComponent.VisitedBefore(split.CourseControl))
                            split.AddNote("Visited before");
                        else
                        {
                            visitedBeforeComponent.AddControlVisit(split.CourseControl);

                            if (split.CourseControl.ComplexScoringConfig.SuperPowerControl.SuperPowerMissionLocation != null)
                            {
                                // Only the first mission with the matching number receives the
                                // punch.
                                foreach (SuperPowerResultMission mission in missionPunches)
                                    if (split.CourseControl.ComplexScoringConfig.SuperPowerControl.SuperPowerMissionLocation.MissionNumber == mission.Mission.MissionNumber)
                                    {
                                        // Captured before AddPunch so that a change to complete
                                        // can be told apart from staying complete. When the punch
                                        // leaves the mission incomplete, the note is the failure
                                        // message, which is empty text unless a time window was
                                        // exceeded.
                                        bool wasComplete = mission.MissionComplete;
                                        mission.AddPunch(split.CourseControl.ComplexScoringConfig.SuperPowerControl.SuperPowerMissionLocation.MissionLocationOrdinal, split.PunchTime(null, null));

                                        // Completion is re-evaluated on every location punch. If
                                        // the mission was already complete, a later punch does not
                                        // add the bonus again.
                                        if (mission.MissionComplete)
                                        {
                                            if (!wasComplete)
                                                new ResultDetail(split).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber, mission.Mission.Bonus);
                                        }
                                        else
                                            split.AddNote(mission.MissionFailureMessage);

                                        break;
                                    }
                            }

                            if (split.CourseControl.ComplexScoringConfig.SuperPowerControl.SuperPowerCodePurchase != null)
                            {
                                // The count is raised before the lookup, so the first purchase
                                // uses the penalty entry numbered 1.
                                codePurchaseCount++;

                                // When no entry matches the current count, the penalty stays 0 and
                                // zero points are still subtracted. Example: with entries 1→10 and
                                // 2→20, the third purchase costs 0.
                                int penalty = 0;
                                if (Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings.SuperPowerCodePenalty != null)
                                    foreach (ComplexScoringConfig.SuperPowerCodePenalty item in Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings.SuperPowerCodePenalty)
                                        if (item.Number == codePurchaseCount)
                                        {
                                            penalty = item.Penalty;
                                            break;
                                        }

                                new ResultDetail(split).SubtractPoints(Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber, penalty);

                                // Stores the charge against the matching purchase control for
                                // export, where it is shown only when above 0.
                                foreach (SuperPowerResultCodePurchase resultCode in codePurchases)
                                    if (resultCode.Control == split.CourseControl)
                                    {
                                        resultCode.Penalty = penalty;
                                        break;
                                    }
                            }
                        }

                    }

                    // Applies to any finish-control split, whether or not it is a super-power
                    // control. It runs only when the course has RalriTro settings and the split
                    // has a finish time.
                    if (split.CourseControl.ComplexScoringConfig.FinishControl != null && Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings != null)
                        if (split.FinishTime != null)
                            if (split.FinishTime.Value > RalriTroResultComponent.CloseTime(Result, Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Close))
                            {
                                // Lateness rounds up to whole minutes. Finishing 2 min 10 s after
                                // close counts as 3 minutes, so with LateFinishPerMinute 5 the
                                // penalty is 15.
                                int minutesLate = (int)Math.Ceiling((split.FinishTime.Value - RalriTroResultComponent.CloseTime(Result, Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Close)).TotalMinutes);
                                int penalty = minutesLate * Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings.LateFinishPerMinute;
                                // The field is overwritten rather than added to, so the export
                                // shows the penalty of the last late finish split.
                                finishPenalty = penalty;
                                new ResultDetail(split).SubtractPoints(Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber, penalty);

                                if (Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Max != null)
                                {
                                    // The late penalty has already been subtracted at this point.
                                    // Past the max time, this points set's bonus points are also
                                    // taken back and all bonus is dropped.
                                    if (split.FinishTime.Value > RalriTroResultComponent.MaxTime(Result, Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Max))
                                    {
                                        ResultDetail rd = new ResultDetail(split);
                                        // GetPointsBonus reads the totals on this split; null
                                        // means there is nothing to subtract.
                                        decimal? pointsBonus = split.ResultDetailTotals.GetPointsBonus(Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber);
                                        if (pointsBonus != null)
                                        {
                                            rd.SubtractPoints(Result.CourseVariant.Course.ComplexScoringConfig.SuperPowerSettings.PointsSetNumber, pointsBonus.Value);
                                        }
                                        rd.LoseAllBonus();
                                        split.AddNote("Over Max");
                                        // Returning here skips the Over Close note, so only one of
                                        // the two notes is added.
                                        return;
                                    }
                                }

                                split.AddNote("Over Close");
                            }
                }
            }

            public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
            {
                // After the base columns come the finish penalty and a blank spacer. Then one
                // bonus column per mission (empty unless complete), another spacer, and one
                // penalty column per purchase control (empty when 0) named by the control's short
                // name.
                List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                list.Add(new ExportColumnString(entry, this.finishPenalty.ToString(), "Finish Penalty"));
                list.Add(new ExportColumnString(entry, string.Empty, string.Empty));
                foreach (SuperPowerResultMission mission in missionPunches)
                    list.Add(new ExportColumnString(entry, mission.MissionComplete ? mission.Mission.Bonus.ToString() : string.Empty, "Mission " + mission.Mission.MissionNumber.ToString()));
                list.Add(new ExportColumnString(entry, string.Empty, string.Empty));
                foreach (SuperPowerResultCodePurchase resultCode in codePurchases)
                    list.Add(new ExportColumnString(entry, resultCode.Penalty > 0 ? resultCode.Penalty.ToString() : string.Empty, Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(resultCode.Control)));
                return list.ToArray();
            }

            #region Classes

            /// <summary>
            /// Tracks up to three location punch times for one mission and recomputes completion
            /// from them after each punch.
            /// </summary>
            class SuperPowerResultMission
            {
                SuperPowerResultProcessor ResultProcessor;
                ComplexScoringConfig.SuperPowerMission mission;

                bool missionComplete = false;
                public ComplexScoringConfig.SuperPowerMission Mission { get { return this.mission; } }

                /// <summary>
                /// Slot n-1 holds the time for location ordinal n, so ordinals run from 1 to 3.
                /// Null means the location is not yet punched, or was punched with no time.
                /// </summary>
                TimeSpan?[] punches = new TimeSpan?[3];

                string missionFailureMessage = "";
                public string MissionFailureMessage { get { return this.missionFailureMessage; } }

                public SuperPowerResultMission(SuperPowerResultProcessor ResultProcessor,  ComplexScoringConfig.SuperPowerMission mission)
                {
                    this.ResultProcessor = ResultProcessor;
                    this.mission = mission;
                }

                public void AddPunch(int locationOrdinal, TimeSpan? punchTime)
                {
                    // A later punch at the same ordinal overwrites the earlier time.
                    punches[locationOrdinal - 1] = punchTime;
                    CheckMissionComplete();
                }

                private void CheckMissionComplete()
                {
                    // Completion is derived afresh from all slots, so it can go from true to false
                    // when a slot is overwritten.
                    bool complete = true;
                    string failureMessage = "";

                    // The first location is always needed; the second only for missions of more
                    // than one control.
                    if (punches[0] == null)
                        complete = false;
                    else if (mission.NumberControls > 1 && punches[1] == null)
                        complete = false;
                    else
                    {
                        TimeSpan punch0;

                        // Time window first two
                        if (mission.TimeWindowFirstTwo != null)
                        {
                            TimeSpan timeDiff;
                            // Uses the absolute difference, so the first two locations may be
                            // punched in either order. Example: 10:00 and 10:04 pass a 5-minute
                            // window but fail a 3-minute window as too late.
                            if (punches[0].Value > punches[1].Value)
                                timeDiff = punches[0].Value - punches[1].Value;
                            else
                                timeDiff = punches[1].Value - punches[0].Value;

                            if (timeDiff.TotalMinutes > mission.TimeWindowFirstTwo.Value)
                            {
                                complete = false;
                                failureMessage = "Too late";
                            }
                        }

                        // Time window three
                        if (complete && mission.NumberControls == 3)
                        {
                            // The third location is checked only when the first two passed, and
                            // only missions of three controls need it.
                            if (punches[2] == null)
                                complete = false;
                            else if (mission.TimeWindowThree != null)
                            {
                                // The third punch is measured from the later of the first two.
                                // Example: first two at 10:00 and 10:04, third at 10:12,
                                // TimeWindowThree 6: 8 minutes past 10:04 exceeds 6, so it is too
                                // late.
                                punch0 = punches[0].Value;
                                if (punches[1].Value > punch0)
                                    punch0 = punches[1].Value;

                                // A third punch earlier than the later of the first two leaves the
                                // mission incomplete with an empty message.
                                if (punches[2].Value < punch0)
                                    complete = false;
                                else
                                {
                                    TimeSpan timeDiff = punches[2].Value - punch0;
                                    if (timeDiff.TotalMinutes > mission.TimeWindowThree.Value)
                                    {
                                        complete = false;
                                        failureMessage = "Too late";
                                    }
                                }
                            }
                        }
                    }

                    this.missionComplete = complete;
                    this.missionFailureMessage = failureMessage;
                }

                public bool MissionComplete { get { return this.missionComplete; } }
            }

            /// <summary>
            /// Pairs a code purchase control with the penalty charged when it was punched. Penalty
            /// stays 0 if the control is never punched.
            /// </summary>
            class SuperPowerResultCodePurchase
            {
                SuperPowerResultProcessor ResultProcessor;
                CourseControl control;
                public int Penalty;

                public CourseControl Control { get { return this.control; } }

                public SuperPowerResultCodePurchase(SuperPowerResultProcessor ResultProcessor, CourseControl control)
                {
                    this.ResultProcessor = ResultProcessor;
                    this.control = control;
                }
            }

            #endregion
        }

        #endregion

        #region CPChainBP

        /// <summary>
        /// Chain scoring. Chain controls in each group must be punched in order from 1 upwards, and
        /// each new control in sequence earns its bonus time once. Bonuses are kept per group for
        /// export.
        /// </summary>
        private class CPChainBPResultProcessor : ResultProcessorBase
        {
            VisitedBeforeComponent visitedBeforeComponent;
            /// <summary>
            /// The last chain control accepted in sequence. Null means only an Order 1 control is
            /// accepted next.
            /// </summary>
            ComplexScoringConfig.ChainControl lastChainControl;

            /// <summary>
            /// Bonus details per chain group number, read by ExportColumns.
            /// </summary>
            Dictionary<int, List<ResultDetail>> bonusesPerGroup;

            public CPChainBPResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

            public override bool ProcessorApplies
            {
                // Applies whenever any course control is a chain control.
                get { return this.GroupNumbers.Length > 0; }
            }

            public override void InitaliseStorage()
            {
                this.visitedBeforeComponent = new VisitedBeforeComponent();
                this.lastChainControl = null;

                this.bonusesPerGroup = new Dictionary<int, List<ResultDetail>>();
                // Keys come from the same GroupNumbers that ProcessPunch lookups rely on, so every
                // chain control's group has a list.
                foreach (int group in GroupNumbers)
                    this.bonusesPerGroup.Add(group, new List<ResultDetail>());
            }

            /// <summary>
            /// Distinct group numbers in course-control order, recomputed on each read.
            /// </summary>
            private int[] GroupNumbers
            {
                get
                {
                    List<int> groups = new List<int>();
                    foreach (CourseControl control in Result.CourseVariant.Controls)
                        if (control.ComplexScoringConfig.ChainControl != null)
                            if (!groups.Contains(control.ComplexScoringConfig.ChainControl.Group))
                                groups.Add(control.ComplexScoringConfig.ChainControl.Group);
                    return groups.ToArray();
                }
            }

            public override bool IsInvalid(SplitWorking split)
            {
                return false;
            }

            public override void ProcessPunch(SplitWorking split)
            {
                if (!split.Invalid)
                {
                    // A dummy control breaks any chain in progress. It is checked before the chain
                    // test, so a chain punch after it needs Order 1.
                    if (split.CourseControl.ComplexScoringConfig.ChainControlDummy != null)
                        lastChainControl = null;

                    if (split.CourseControl.ComplexScoringConfig.ChainControl != null)
                    {
                        bool correctSequenceNumber = true;
                        // Order 1 always starts a chain, whatever came before. Any other order
                        // must follow the previously accepted control of the same group by exactly
                        // one.
                        if (split.CourseControl.ComplexScoringConfig.ChainControl.Order != 1)
                        {
                            if (lastChainControl == null)
                                correctSequenceNumber = false;
                            else if (split.CourseControl.ComplexScoringConfig.ChainControl.Group != lastChainControl.Group)
                                correctSequenceNumber = false;
                            else if (split.CourseControl.ComplexScoringConfig.ChainControl.Order != lastChainControl.Order + 1)
                                correctSequenceNumber = false;
                        }

                        // A refused punch leaves lastChainControl unchanged. Example: in group 2,
                        // punching orders 1 then 3 refuses 3, and 2 is still accepted next.
                        if (!correctSequenceNumber)
                            split.AddNote("Incorrect sequence");
                        else
                        {
                            // The chain advances even when the control was visited before. A
                            // repeat punch can therefore carry the sequence on without earning a
                            // second bonus.
                            this.lastChainControl = split.CourseControl.ComplexScoringConfig.ChainControl;

                            if (visitedBeforeComponent.VisitedBefore(split.CourseControl))
                                split.AddNote("Visited before");
                            else
                            {
                                ResultDetail rd = new ResultDetail(split);
                                rd.AddBonusTime(split.CourseControl.ComplexScoringConfig.ChainControl.Bonus);
                                this.bonusesPerGroup[split.CourseControl.ComplexScoringConfig.ChainControl.Group].Add(rd);

                                visitedBeforeComponent.AddControlVisit(split.CourseControl);
                            }
                        }
                    }
                }
            }

            public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
            {
                List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                // Adds one set of columns per group, built from that group's bonus details and
                // labelled with the group number.
                foreach (int group in this.GroupNumbers)
                    list.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, bonusesPerGroup[group].ToArray()), group.ToString(), false));

                return list.ToArray();
            }
        }

        #endregion

        #region EstimateRace

        private partial class EstimateRaceResultProcessor : ResultProcessorBase
        {
            /// <summary>
            /// Cleared by InitaliseStorage for each run.
            /// </summary>
            bool hadIncorrectDiscipline;
            /// <summary>
            /// Race state per configured race number.
            /// </summary>
            Dictionary<int, EstimateRacesResultRace> races;

            /// <summary>
            /// The discipline each competitor has declared, null until the first declaration.
            /// </summary>
            Dictionary<PunchCompetitor, ComplexScoringConfig.Discipline> disciplinesPerComp;
            /// <summary>
            /// The race each competitor is currently on, null at the start.
            /// </summary>
            Dictionary<PunchCompetitor, int?> currentRacePerComp;

            public EstimateRaceResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

            public override bool ProcessorApplies { get { return Result.CourseVariant.Course.ComplexScoringConfig.EstimateRaceSettings != null; } }

            public override void InitaliseStorage()
            {
                this.hadIncorrectDiscipline = false;

                races = new Dictionary<int, EstimateRacesResultRace>();
                disciplinesPerComp = new Dictionary<PunchCompetitor, ComplexScoringConfig.Discipline>();
                currentRacePerComp = new Dictionary<PunchCompetitor, int?>();

                // Every competitor on the result gets a key, so later indexing by competitor finds
                // an entry.
                foreach (PunchCompetitor comp in Result.PunchCompetitors)
                {
                    this.disciplinesPerComp.Add(comp, null);
                    this.currentRacePerComp.Add(comp, null);
                }

                GaldaVio.SiTimingBase.ManualValue.ManualValueString mv;

                foreach (ComplexScoringConfig.EstimateRace settingsRace in Result.CourseVariant.Course.ComplexScoringConfig.EstimateRaceSettings.EstimateRace)
                {
                    // Fetches the manual value keyed by the race number text. The as cast gives
                    // null when the value is missing or is not a string value.
                    mv = Result.Entry.GetManualValue(settingsRace.Number.ToString()) as GaldaVio.SiTimingBase.ManualValue.ManualValueString;

                    // Race numbers must be unique, because Dictionary.Add throws on a repeated
                    // key.
                    races.Add(settingsRace.Number, new EstimateRacesResultRace(settingsRace, mv));
                }
            }

            /// <summary>
            /// Only competitors with no discipline yet take the new one; an earlier declaration is
            /// kept.
            /// </summary>
            private void DeclareDiscipline(PunchCompetitor[] comps, ComplexScoringConfig.Discipline discipline)
            {
                foreach (PunchCompetitor comp in comps)
                    if (this.disciplinesPerComp[comp] == null)
                        this.disciplinesPerComp[comp] = discipline;
            }

            /// <summary>
            /// Returns true only when every listed competitor has declared a discipline with the
            /// same Name. An empty array gives true.
            /// </summary>
            private bool CheckDiscipline(PunchCompetitor[] comps, ComplexScoringConfig.Discipline discipline)
            {
                foreach (PunchCompetitor comp in comps)
                    if (this.disciplinesPerComp[comp] == null || this.disciplinesPerComp[comp].Name != discipline.Name)
                        return false;

                return true;
            }
        }

        #endregion
        }
    }
}
