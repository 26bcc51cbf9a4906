/*
 * Runs a result's punches through per-result processors that each keep their own state from
 * InitaliseStorage onward and are fed every split in course order through ProcessPunch. The
 * discipline processor tags splits with a discipline, times each one between start or segment
 * controls, and after all punches disqualifies on too few attempts or controls. The stage
 * processor times stages, sums fixed stages, collects free-order stage runs per section and scores
 * them at SectionEnd, then adds liaison excess in CalculateTotal. The other two processors defer
 * missed-control disqualifications and estimate arrival windows from pace so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        /// <summary>
        /// A processor calls this to get an extra split on the result, with a description and a
        /// suppress flag; the adjustment callback then puts notes, penalties or disqualifications
        /// on that split.
        /// </summary>
        private delegate void CreateSplitForAdjustmentDelegate(SplitWorking.ResultWorking result, string description, bool suppressSplit, SplitWorking.AdjustmentDelegate adjustment);
        private delegate SplitTotal GetSplitTotalDelegate();

        private static partial class ResultProcessorContainerStandard
        {
            private partial class DisciplineResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Tally for one discipline: how often it was entered and how many of its controls
                /// were punched, checked against its minimums in AfterAllPunches.
                /// </summary>
                private struct DisciplineChecker
                {
                    public CourseVariantConfig.MultiDisciplineScoreConfigDiscipline Discipline;
                    public int AttemptCount;
                    public int ControlCount;
                }

                /// <summary>
                /// For a valid split, a non-transition control naming a discipline opens that
                /// discipline when none is open, a segment control closes the open one and may open
                /// the next, and start or segment controls restart the discipline clock; an invalid
                /// split changes no state and gets null details.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    string newDisciplineName = null;
                    TimeSpan? totalDisciplineTime = null;
                    decimal disciplineTimeLimitPenalty = 0;
                    bool attemptCounted = false;
                    if (!split.Invalid)
                    {
                        // Transition controls never count toward or open a discipline, and only
                        // the first checker whose name matches is used.
                        if ((split.CourseControl.ControlType & ControlType.Transition) == 0 && !string.IsNullOrEmpty(split.CourseControl.Discipline))
                        {
                            for (int c = 0; c < checkers.Length; c++)
                            {
                                if (checkers[c].Discipline.Name == split.CourseControl.Discipline)
                                {
                                    // An attempt counts only when this control opens the
                                    // discipline; while any discipline is open, later matching
                                    // controls only raise ControlCount, so three controls in a row
                                    // of one discipline give AttemptCount 1 and ControlCount 3.
                                    if (currentDisciplinePointer == null)
                                    {
                                        checkers[c].AttemptCount++;
                                        currentDisciplinePointer = c;
                                        attemptCounted = true;
                                    }
                                    checkers[c].ControlCount++;
                                    break;
                                }
                            }
                        }
                        // This uses the discipline open before the segment handling below,
                        // including one opened just above on this split.
                        if (currentDisciplinePointer != null)
                        {
                            newDisciplineName = checkers[currentDisciplinePointer.Value].Discipline.Name;
                            // Excluded time builds up over the discipline and is subtracted from
                            // its elapsed time when it ends.
                            if (split.ExcludedTime != null)
                            {
                                currentDisciplineTotalExcluded += split.ExcludedTime.Value;
                            }
                            // The discipline is timed only where it ends, at the finish or at a
                            // segment control.
                            if (split.CourseControl.Number == CourseControl.FinishControlNumber ||
                                ((split.CourseControl.ControlType & ControlType.Segment) > 0))
                            {
                                if (split.TimeOfDay != null && currentDisciplineStartTime != null)
                                {
                                    // E.g. clock started 10:00:00, punch 10:40:00 and 2 minutes
                                    // excluded give 38 minutes; above the discipline's time limit,
                                    // its penalty points go on this split.
                                    totalDisciplineTime = split.TimeOfDay.Value - currentDisciplineStartTime.Value - currentDisciplineTotalExcluded;
                                    if (checkers[currentDisciplinePointer.Value].Discipline.TimeLimit != null &&
                                        totalDisciplineTime > checkers[currentDisciplinePointer.Value].Discipline.TimeLimit.Time)
                                    {
                                        disciplineTimeLimitPenalty = checkers[currentDisciplinePointer.Value].Discipline.TimeLimit.Penalty;
                                        new ResultDetail(split).AddPenaltyPoints(0, disciplineTimeLimitPenalty);
                                    }
                                }
                            }
                        }
                        if ((split.CourseControl.ControlType & ControlType.Segment) > 0)
                        {   // Looking forward now - the rest applies to the FOLLOWING discipline, not the current one.
                            // Cleared first, so a segment control that names no following
                            // discipline leaves none open.
                            currentDisciplinePointer = null;
                            if (!string.IsNullOrEmpty(split.CourseControl.Discipline))
                            {
                                for (int c = 0; c < checkers.Length; c++)
                                {
                                    if (checkers[c].Discipline.Name == split.CourseControl.Discipline)
                                    {
                                        // A discipline opened here counts one attempt, unless
                                        // the counting branch above already opened it on this
                                        // split; that branch has also given the control count.
                                        if (!attemptCounted)
                                        {
                                            checkers[c].AttemptCount++;
                                        }
                                        currentDisciplinePointer = c;
                                        break;
                                    }
                                }
                            }
                        }
                        // Because this comes after the time was taken above, one segment punch
                        // both ends the previous discipline's clock and starts the next one's from
                        // the same time of day.
                        if (split.CourseControl.Number == CourseControl.StartControlNumber ||
                            (split.CourseControl.ControlType & ControlType.Segment) > 0)
                        {
                            currentDisciplineStartTime = split.TimeOfDay;
                            currentDisciplineTotalExcluded = TimeSpan.Zero;
                        }
                    }
                    // Every split, invalid ones included, gets a discipline name, a time that
                    // stays null unless this split ended a timed discipline, and a penalty that
                    // stays zero unless a limit was broken.
                    split.SetDisciplineDetails(newDisciplineName, totalDisciplineTime, disciplineTimeLimitPenalty);
                }

                /// <summary>
                /// Each discipline that fell short gets its own adjustment split with a note and a
                /// disqualification; attempts are checked before controls, so a discipline short of
                /// both reports only the attempt shortfall.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    foreach (DisciplineChecker checker in checkers)
                    {
                        if (checker.AttemptCount < checker.Discipline.MinAttempts)
                        {
                            createSplitForAdjustment(Result, checker.Discipline.Name, false, delegate(SplitWorking split)
                                {
                                    // E.g. MinAttempts 2 with one attempt on a discipline named
                                    // Swim gives "only 1 Swim"; MinAttempts 1 with none gives "no
                                    // Swim".
                                    string reason = (checker.Discipline.MinAttempts > 1 ? "only " + checker.AttemptCount : "no");
                                    reason += " " + checker.Discipline.Name;
                                    split.AddNote(reason);
                                    new ResultDetail(split).Disqualify(DisqReason.OtherReason(true, reason));
                                });
                        }
                        else if (checker.ControlCount < checker.Discipline.MinControls)
                        {
                            createSplitForAdjustment(Result, checker.Discipline.Name, false, delegate(SplitWorking split)
                                {
                                    // E.g. MinControls 3 with 2 controls punched gives "only 2
                                    // Swim controls".
                                    string reason = (checker.Discipline.MinControls > 1 ? "only " + checker.ControlCount : "no");
                                    reason += " " + checker.Discipline.Name + " controls";
                                    split.AddNote(reason);
                                    new ResultDetail(split).Disqualify(DisqReason.OtherReason(true, reason));
                                });
                        }
                    }
                }
            }

            private class StageBasedResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// One timed run of a free-order stage: its service time, any disqualification
                /// description and the splits punched during it, so that SectionEnd can flag those
                /// splits as non-counting or short of runs.
                /// </summary>
                private class FreeOrderStageRun
                {
                    private TimeSpan runTime;
                    private string runDisqReason;
                    private IFreeOrderStageRunSplit[] splits;

                    public FreeOrderStageRun(TimeSpan runTime, string runDisqReason, IFreeOrderStageRunSplit[] splits)
                    {
                        this.runTime = runTime;
                        this.runDisqReason = runDisqReason;
                        this.splits = splits;
                    }

                    public TimeSpan RunTime
                    {
                        get { return runTime; }
                    }

                    public string RunDisqReason
                    {
                        get { return runDisqReason; }
                    }

                    public void SetRunIsNonCounter()
                    {
                        foreach (IFreeOrderStageRunSplit split in splits)
                        {
                            split.SetRunIsNonCounter();
                        }
                    }

                    public void SetNotEnoughRuns()
                    {
                        foreach (IFreeOrderStageRunSplit split in splits)
                        {
                            split.SetNotEnoughRuns();
                        }
                    }
                }

                /// <summary>
                /// Sum of the fixed-stage times; it becomes null once a counted stage has no time
                /// or stage disqualifications are applied, and stays null for the rest of the
                /// result.
                /// </summary>
                private TimeSpan? totalStageTime;
                /// <summary>
                /// Liaison excess from splits outside stages and at stage starts, added to the
                /// stage total in CalculateTotal.
                /// </summary>
                private TimeSpan totalLiaisonExcess;
                /// <summary>
                /// Runs stored for each free-order stage finish in the current section;
                /// SectionStart creates the keys, and IsInvalid and ProcessPunch index it directly
                /// by the finish control.
                /// </summary>
                private Dictionary<CourseControl, List<FreeOrderStageRun>> freeOrderStageRuns;
                private string currentStageName;
                private TimeSpan? currentStageStart;
                private TimeSpan currentStageTotalExcluded;
                /// <summary>
                /// Each control between the open stage's first and last control, mapped to whether
                /// a valid punch there has been seen.
                /// </summary>
                private Dictionary<CourseControl, bool> currentStageMidPointsVisited;
                /// <summary>
                /// Splits after the stage start of the open stage, copied into a FreeOrderStageRun
                /// when the stage finishes.
                /// </summary>
                private List<IFreeOrderStageRunSplit> freeOrderStageRunSplits;

                public StageBasedResultProcessor(SplitWorking.ResultWorking result) 
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.UseStages; }
                }


                /// <summary>
                /// Must run before a result's punches, because CurrentStageReset clears the
                /// collections created here.
                /// </summary>
                public override void InitaliseStorage()
                {
                    totalStageTime = TimeSpan.Zero;
                    totalLiaisonExcess = TimeSpan.Zero;
                    freeOrderStageRuns = new Dictionary<CourseControl, List<FreeOrderStageRun>>();
                    currentStageMidPointsVisited = new Dictionary<CourseControl, bool>();
                    freeOrderStageRunSplits = new List<IFreeOrderStageRunSplit>();
                    CurrentStageReset();
                }

                /// <summary>
                /// Closes the open stage by clearing the shared collections in place; stored runs
                /// keep their own array copy of the splits.
                /// </summary>
                private void CurrentStageReset()
                {
                    currentStageName = null;
                    currentStageStart = null;
                    currentStageTotalExcluded = TimeSpan.Zero;
                    currentStageMidPointsVisited.Clear();
                    freeOrderStageRunSplits.Clear();
                }

                /// <summary>
                /// Only free-order stage finishes in this section get a run list, so in a section
                /// without any the dictionary stays empty and SectionEnd adds no split.
                /// </summary>
                public override void SectionStart(CourseControl[] sectionControls)
                {
                    base.SectionStart(sectionControls);
                    freeOrderStageRuns.Clear();
                    foreach (CourseControl control in sectionControls)
                    {
                        if (control.IsStageFinish && (control.ControlType & ControlType.FreeOrder) > 0)
                        {
                            freeOrderStageRuns.Add(control, new List<FreeOrderStageRun>());
                        }
                    }
                }

                /// <summary>
                /// With free-order stages present, one adjustment split titled Finished Stages
                /// scores them: failed runs become non-counting; a stage with fewer good runs than
                /// StageRunsToCount flags every run as not enough and, unless voided, gets a
                /// disqualification reason; otherwise the first StageRunsToCount sorted runs are
                /// summed and the rest marked non-counting.
                /// </summary>
                public override void SectionEnd(CourseControl[] sectionControls, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.SectionEnd(sectionControls, createSplitForAdjustment);
                    if (freeOrderStageRuns.Count > 0)
                    {   // The event actually uses stages, rather than sections (stages are a subset of sections).
                        // Find the finish related to the best freeOrderStageRuns (i.e. earliest in the race) and give concession.
                        createSplitForAdjustment(Result, "Finished Stages", true, delegate(SplitWorking split)
                            {
                                TimeSpan fastestTimes = TimeSpan.Zero;
                                List<DisqReason> stageDisqReasons = new List<DisqReason>();
                                foreach (CourseControl finish in freeOrderStageRuns.Keys)
                                {
                                    // A stage with a void word still flags its runs, but adds no
                                    // time, penalty or disqualification.
                                    bool ignoreDsqs = (!string.IsNullOrEmpty(finish.StageConfig.StageVoidWord));
                                    List<FreeOrderStageRun> runsDone = new List<FreeOrderStageRun>();
                                    foreach (FreeOrderStageRun run in freeOrderStageRuns[finish])
                                    {
                                        if (string.IsNullOrEmpty(run.RunDisqReason))
                                        {
                                            runsDone.Add(run);
                                        }
                                        else
                                        {
                                            run.SetRunIsNonCounter();
                                        }
                                    }
                                    // Runs with a disqualification description do not count toward
                                    // the required number.
                                    if (runsDone.Count < finish.StageRunsToCount)
                                    {
                                        foreach (FreeOrderStageRun run in freeOrderStageRuns[finish])
                                        {
                                            run.SetNotEnoughRuns();
                                        }
                                        if (!ignoreDsqs)
                                        {
                                            string reason;
                                            if (runsDone.Count == 0)
                                            {
                                                reason = "No runs";
                                            }
                                            else
                                            {
                                                // E.g. StageRunsToCount 3 with 2 good runs on stage
                                                // S1 gives "Only 2 runs S1"; with 1 good run it
                                                // gives "Only 1 run S1".
                                                reason = "Only " + runsDone.Count + " run";
                                                if (runsDone.Count > 1)
                                                {
                                                    reason += "s";
                                                }
                                            }
                                            reason += " " + finish.StageName;
                                            stageDisqReasons.Add(DisqReason.OtherReason(true, reason));
                                        }
                                    }
                                    else
                                    {
                                        FreeOrderStageRun[] sortable = runsDone.ToArray();
                                        // Runs are ordered by CommonFunctions.CompareTimes on
                                        // their run time; with three runs and two to count,
                                        // entries 0 and 1 are added to fastestTimes and entry 2 is
                                        // marked non-counting.
                                        Array.Sort<FreeOrderStageRun>(sortable, delegate(FreeOrderStageRun x, FreeOrderStageRun y) { return CommonFunctions.CompareTimes(x.RunTime, y.RunTime, false); });
                                        for (int i = 0; i < sortable.Length; i++)
                                        {
                                            if (i < finish.StageRunsToCount)
                                            {
                                                if (!ignoreDsqs)
                                                {
                                                    fastestTimes += sortable[i].RunTime;
                                                }
                                            }
                                            else
                                            {
                                                sortable[i].SetRunIsNonCounter();
                                            }
                                        }                                        
                                    }
                                    if (!ignoreDsqs)
                                    {
                                        // A manual stage penalty on the entry is applied as
                                        // penalty time on the adjustment split only when it is a
                                        // seconds value.
                                        ManualValue.ManualValueSeconds penalty = Result.Entry.GetManualValue(ManualValuePrototype.StagePenaltyName(finish.StageName)) as ManualValue.ManualValueSeconds;
                                        if (penalty != null)
                                        {
                                            new ResultDetail(split).AddPenaltyTime(penalty.ValueAsTimeSpan);
                                        }
                                    }
                                }
                                // Stage disqualifications and the summed run time are applied only
                                // while totalStageTime still holds a value.
                                if (totalStageTime != null)
                                {   // So far, still eligible for online results, so calculate result using the current total stage time plus fastest freeorder stage runs.
                                    if (stageDisqReasons.Count > 0)
                                    {   // Stage disqualifications apply, so there is no online result.
                                        // Nulling the total here means CalculateTotal passes no
                                        // stage time on.
                                        totalStageTime = null;
                                        foreach (DisqReason reason in stageDisqReasons)
                                        {
                                            new ResultDetail(split).Disqualify(reason);
                                            split.AddNote(reason.ReasonString);
                                        }
                                    }
                                    else
                                    {
                                        totalStageTime += fastestTimes;
                                        // The note shows the summed free-order run time in display
                                        // format.
                                        split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, fastestTimes));
                                    }
                                }
                            });
                    }
                }

                /// <summary>
                /// Marks a free-order stage split invalid, with a note, once the stage finish
                /// already holds StageMaximumRuns stored runs; the finish is the last control the
                /// variant lists for the stage. E.g. a maximum of 2 with two runs stored gives
                /// "Already completed 2 runs on" and the stage name.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                    if (!string.IsNullOrEmpty(split.CourseControl.StageName) && (split.CourseControl.ControlType & ControlType.FreeOrder) > 0)
                    {   // Don't allow more competition runs than has been configured
                        CourseControl[] controls = Result.CourseVariant.ControlsForStage(split.CourseControl.StageName);
                        CourseControl stageFinish = controls[controls.Length-1];
                        // Only runs that got a service time are stored, so untimed attempts do not
                        // use up the maximum.
                        if (freeOrderStageRuns[stageFinish].Count == stageFinish.StageMaximumRuns)
                        {
                            string reason = "Already completed ";
                            if (stageFinish.StageMaximumRuns > 1)
                            {
                                reason += stageFinish.StageMaximumRuns + " runs on ";
                            }
                            reason += split.CourseControl.StageName;
                            split.AddNote(reason);
                            invalid = true;
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// Handles the open stage first (mid-controls, then finish scoring), then lets a
                /// valid stage start open a new stage, and adds liaison excess last; a start punch
                /// of the stage that is already open is not taken as a mid-control, and instead
                /// reopens the stage below.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!string.IsNullOrEmpty(currentStageName))
                    {   // We're in a stage
                        // A punch from another stage drops the open stage without timing it.
                        if (currentStageName != split.CourseControl.StageName)
                        {
                            CurrentStageReset(); // This shouldn't happen.
                        }
                        else if (!split.CourseControl.IsStageStart)
                        {
                            freeOrderStageRunSplits.Add(split);

                            if (!split.CourseControl.IsStageFinish)
                            {   // Mid-control
                                // Only the first valid punch at a mid-control counts, so its
                                // excluded time is never added twice.
                                if (!split.Invalid && !currentStageMidPointsVisited[split.CourseControl])
                                {
                                    currentStageMidPointsVisited[split.CourseControl] = true;
                                    if (split.ExcludedTime != null)
                                    {   // Stage had a liaison excess on it, so needs to add this to stage time.
                                        currentStageTotalExcluded += split.ExcludedTime.Value;
                                    }
                                }
                            }
                            else
                            {   // Stage finish
                                TimeSpan? serviceTime = null;
                                string disqDescription = null;
                                if (currentStageStart != null )
                                {
                                    if (split.TimeOfDay != null && !split.Invalid)
                                    {   // I.e. valid
                                        // Any unvisited mid-control that is not optional leaves
                                        // serviceTime null, so the stage gets no time.
                                        bool anyMissed = false;
                                        foreach (CourseControl control in currentStageMidPointsVisited.Keys)
                                        {
                                            if ((control.ControlType & ControlType.Optional) == 0 && !currentStageMidPointsVisited[control])
                                            {
                                                anyMissed = true;
                                            }
                                        }
                                        if (!anyMissed)
                                        {
                                            // E.g. start 11:00:00, finish 11:12:30, 30 s excluded
                                            // at mid-controls and 20 s excluded on the finish
                                            // split give 12:30 − 0:30 − 0:20 = 11:40.
                                            serviceTime = split.TimeOfDay.Value - currentStageStart.Value - currentStageTotalExcluded;
                                            if (split.ExcludedTime != null)
                                            {   // Part of "economy" stage required that route was deviated from for a while.
                                                // However, liaison excess may have run past the finish, in which case we don't need to deduct
                                                // for whichever part of the excess is already built in to the punch time (i.e. was elapsed on the course)...
                                                serviceTime -= split.ExcludedTime;
                                            }

                                            int stageNumber;
                                            if ((split.CourseControl.ControlType & ControlType.FreeOrder) == 0)
                                            {
                                                stageNumber = 1;
                                            }
                                            else
                                            {
                                                // The manual disqualification is looked up by run
                                                // number: a fixed stage is always run 1, and a
                                                // free-order stage's next run is one more than the
                                                // runs already stored.
                                                stageNumber = freeOrderStageRuns[split.CourseControl].Count + 1;
                                            }
                                            ManualValue.ManualValueBoolean stageDsq = Result.Entry.GetManualValue(ManualValuePrototype.StageRunDisqName(split.CourseControl.StageName, stageNumber)) as ManualValue.ManualValueBoolean;
                                            if (stageDsq != null && stageDsq.Value)
                                            {
                                                if (!string.IsNullOrEmpty(stageDsq.Description))
                                                {
                                                    disqDescription = stageDsq.Description;
                                                }
                                                else
                                                {
                                                    disqDescription = "DSQ";
                                                }
                                            }
                                        }
                                    }
                                }
                                // Every stage finish records a time and description; the time is
                                // null when the stage had no start time, the split was invalid or
                                // untimed, or a control was missed.
                                split.SetStageTime(serviceTime, disqDescription);

                                if ((split.CourseControl.ControlType & ControlType.FreeOrder) > 0)
                                {
                                    if (serviceTime != null)
                                    {
                                        // Free-order runs are stored along with any
                                        // disqualification description, which SectionEnd treats as
                                        // a failed run.
                                        freeOrderStageRuns[split.CourseControl].Add(new FreeOrderStageRun(serviceTime.Value, disqDescription, freeOrderStageRunSplits.ToArray()));
                                    }
                                }
                                else
                                {   // Free-order stages eventually deal with their own rules - deal with these at end of section...
                                    if (string.IsNullOrEmpty(split.CourseControl.StageConfig.StageVoidWord))
                                    {   // This is a non-voided stage finish, so needs to be added to total stage time, and a penalty given if there's a manual value for it.
                                        // First deal with normal results, as opposed to lap times.                                        
                                        if (totalStageTime != null)
                                        {
                                            // One untimed fixed stage nulls the total for the rest
                                            // of the result.
                                            if (serviceTime == null)
                                            {   // No stage time... which means that we don't want to give a valid elapsed time.
                                                totalStageTime = null;
                                            }
                                            else
                                            {
                                                totalStageTime += serviceTime;
                                            }
                                        }
                                        ManualValue.ManualValueSeconds penalty = Result.Entry.GetManualValue(ManualValuePrototype.StagePenaltyName(split.CourseControl.StageName)) as ManualValue.ManualValueSeconds;
                                        if (penalty != null)
                                        {
                                            new ResultDetail(split).AddPenaltyTime(penalty.ValueAsTimeSpan);
                                        }
                                        if (!string.IsNullOrEmpty(disqDescription))
                                        {
                                            // The disqualification text is the stage name followed
                                            // by the manual description, or "DSQ" when the
                                            // description is empty.
                                            new ResultDetail(split).Disqualify(DisqReason.OtherReason(true, split.CourseControl.StageName + " " + disqDescription));
                                        }
                                    }
                                }
                                // The finish closes the stage whether or not it was timed.
                                CurrentStageReset();
                            }
                        }
                    }
                    // An invalid stage start opens nothing; a stage needs at least two controls to
                    // open, and the controls between the first and last become the mid-controls to
                    // visit.
                    if (split.CourseControl.IsStageStart)
                    {
                        if (!split.Invalid) // Pretty sure that this should be checked, as otherwise you'll have the previous stage name (which you hopefully'll handle next) and the new stage start time.
                        {
                            CurrentStageReset(); // See above
                            CourseControl[] controls = Result.CourseVariant.ControlsForStage(split.CourseControl.StageName);
                            if (controls.Length >= 2)
                            {
                                currentStageName = split.CourseControl.StageName;
                                currentStageStart = split.TimeOfDay;
                                for (int i = 1; i < controls.Length - 1; i++)
                                {
                                    currentStageMidPointsVisited.Add(controls[i], false);
                                }
                            }
                        }
                    }
                    // Liaison excess is counted outside stages and at stage starts; mid-controls
                    // and finishes inside a stage add none here, and their excluded time adjusts
                    // the service time instead.
                    if (string.IsNullOrEmpty(split.CourseControl.StageName) || split.CourseControl.IsStageStart)
                    {   // Non-economy stage always counts liaison excess (including stage start here, but including stage end but skipping stage mid-points elsewhere)
                        totalLiaisonExcess += split.LiaisonExcess;
                    }
                }

                /// <summary>
                /// Builds the total from the stage-time sum plus liaison excess rather than the
                /// split's elapsed time, then passes it, null when a stage went untimed, through
                /// CalculateTotalBasic.
                /// </summary>
                public override ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    TimeSpan? total = totalStageTime; // Use this, not currently held results, so we don't skip stages
                    if (total!=null)
                    {
                        total += totalLiaisonExcess;
                    }
                    total = splitFinal.CalculateTotalBasic(total);
                    return new ModifyTime(total);
                }
            }

            /// <summary>
            /// Holds back missed-control disqualifications until the next valid punch and keeps the
            /// last total seen at an interim-result control.
            /// </summary>
            private class LiveEventMonitorResultProcessor : ResultProcessorBase
            {
                private List<CourseControl> missedControls;
                private TimeSpan? previousTotal;

                public LiveEventMonitorResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return (Result.CourseVariant.Course.ResultMethod == ResultMethod.LiveEventMonitor); }
                }

                public override void InitaliseStorage()
                {
                    missedControls = new List<CourseControl>();
                    previousTotal = null;
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Invalid splits queue their control; the next valid split gets one missed-control
                /// disqualification per queued control that is not optional. E.g. invalid at 3
                /// (required) and 4 (optional), then valid at 5, disqualifies split 5 for control 3
                /// only; misses with no later valid split are not reported here.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (split.Invalid)
                    {
                        missedControls.Add(split.CourseControl);
                    }
                    else
                    {
                        if (missedControls.Count > 0)
                        {
                            foreach (CourseControl control in missedControls)
                            {
                                if ((control.ControlType & ControlType.Optional) == 0)
                                {
                                    new ResultDetail(split).Disqualify(DisqReason.MissedControl(control));
                                }
                            }
                            missedControls.Clear();
                        }
                    }
                }

                /// <summary>
                /// The total updates only on valid splits at controls with interim results or
                /// numbered zero or below; otherwise the last such total is repeated, and it is
                /// null before the first.
                /// </summary>
                public override ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    if (!(splitFinal.Invalid) && splitFinal.CourseControl != null)
                    {
                        if (splitFinal.CourseControl.ControlMaster.InterimResults || splitFinal.CourseControl.Number <= 0)
                        {
                            previousTotal = splitFinal.CalculateTotalBasic(splitFinal.ElapsedAllowForExcluded);
                        }
                    }
                    return new ModifyTime(previousTotal);
                }
            }

            private class EtaResultProcessor : ResultProcessorBase
            {
                private TimeSpan? timeOfDayAtPrevious;
                private TimeSpan? timeTakenToGetToPrevious;
                private double distanceToPrevious;

                public EtaResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// Applies when any control of the variant has ETA configuration.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get 
                    {
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                        {
                            if (control.ETAConfig != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    timeOfDayAtPrevious = null;
                    timeTakenToGetToPrevious = null;
                    distanceToPrevious = 0;
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Gives an ETA control an early and a late arrival time, using the pace from the
                /// start to the last reference punch, then makes an ETA or start split the new
                /// reference.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {   // First create ETA - this indicates the two boundaries for runners who've only just reached previous control.
                    // Distance grows only at ETA controls, so the first ETA control after the
                    // start gets no estimate and only supplies distance for later ones.
                    if (split.CourseControl.ETAConfig!=null && 
                        timeOfDayAtPrevious != null && 
                        timeTakenToGetToPrevious != null && 
                        distanceToPrevious > 0)
                    {   // Work out minutes / km
                        double timeTakenMinutes = timeTakenToGetToPrevious.Value.TotalMinutes;
                        // E.g. 30 minutes over 5 km gives 6 min/km.
                        double minutesPerKm = timeTakenMinutes / distanceToPrevious;
                        if (minutesPerKm>0 && (split.CourseControl.ETAConfig.SlowSpeedMinKm - split.CourseControl.ETAConfig.FastSpeedMinKm) > 0)
                        {
                            // ratio places the pace between the fast (0) and slow (1) configured
                            // paces, and can fall outside that range; e.g. fast 4, slow 8 and pace
                            // 6 give 0.5, so fast and slow spreads of 0.5 and 1.5 give 1.0, plus
                            // the leg's own spread.
                            double ratio = (minutesPerKm - split.CourseControl.ETAConfig.FastSpeedMinKm) / (split.CourseControl.ETAConfig.SlowSpeedMinKm - split.CourseControl.ETAConfig.FastSpeedMinKm);
                            double stdDeviation = ratio * (split.CourseControl.ETAConfig.SlowStdDevMinKm - split.CourseControl.ETAConfig.FastStdDevMinKm) + split.CourseControl.ETAConfig.FastStdDevMinKm;
                            double stdDeviationWithinLeg = stdDeviation + split.CourseControl.ETAConfig.StdDevMinKm;
                            TimeSpan[] newEtas = new TimeSpan[2];
                            for (int i = 0; i <= 1; i++)
                            {
                                double probablePace = minutesPerKm;
                                // Index 0 is the early bound (pace minus spread) and index 1 the
                                // late bound; both are floored at MinimumMinKm.
                                if (i == 0)
                                {
                                    probablePace -= stdDeviationWithinLeg;
                                }
                                else
                                {
                                    probablePace += stdDeviationWithinLeg;
                                }
                                if (probablePace < split.CourseControl.ETAConfig.MinimumMinKm)
                                {
                                    probablePace = split.CourseControl.ETAConfig.MinimumMinKm;
                                }
                                // E.g. a pace of 6 less a spread of 1.2 gives 4.8 min/km, and over
                                // 2 factored km the early ETA is 9.6 minutes after the previous
                                // punch.
                                newEtas[i] = timeOfDayAtPrevious.Value + TimeSpan.FromMinutes(probablePace * split.CourseControl.ETAConfig.FactoredDistanceKm);
                            }
                            split.SetEta(newEtas[0], newEtas[1]);
                        }
                    }
                    // Second set previous starting time and distance, for future use in ETAs - if there is a distance!
                    if (split.CourseControl.ETAConfig != null || split.CourseControl.Number == CourseControl.StartControlNumber)
                    {   // Reset countdown at start, and for every control.
                        // Start time of zero is used for people visiting a zero control - it is controls immediately after this that then need to know the start time.
                        timeOfDayAtPrevious = split.TimeOfDay;
                        // Elapsed time from the start and the distance summed since
                        // InitaliseStorage give the pace over the whole course so far, not just
                        // the last leg.
                        timeTakenToGetToPrevious = split.ElapsedAllowForExcluded;
                        if (split.CourseControl.ETAConfig != null)
                        {
                            distanceToPrevious += split.CourseControl.ETAConfig.FactoredDistanceKm;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Implemented by the splits so that a FreeOrderStageRun can flag all of its splits when
        /// the section is scored.
        /// </summary>
        private interface IFreeOrderStageRunSplit
        {
            void SetRunIsNonCounter();
            void SetNotEnoughRuns();
        }

        private enum MinOrMax
        {
            Min,
            Max
        }
    }
}
