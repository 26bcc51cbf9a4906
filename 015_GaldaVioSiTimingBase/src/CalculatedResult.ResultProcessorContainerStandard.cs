/*
 * Applies the standard per-control result rules to one competitor's splits. These cover excluded
 * (timeout) legs, time limits with score penalties, segment order, lap counting and lap times,
 * minimum leg times, optional free-order section quotas and discipline checks. Each processor
 * reports through ProcessorApplies whether the course variant needs it, and resets its per-result
 * fields in InitaliseStorage. Per split, IsInvalid can reject a punch, and ProcessPunch reads
 * split.Invalid while updating running state. Section hooks let the lap and free-order processors
 * judge a whole section and, through createSplitForAdjustment, add an adjustment split. Every
 * effect on the result is recorded by building a ResultDetail on a split and disqualifying it or
 * adding bonus or penalty time or points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.GPS;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {

        #region SetResultProcessors
        private static partial class ResultProcessorContainerStandard
        {
            private partial class TimeoutResultProcessor: ResultProcessorBase
            {
                public TimeoutResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {


                }

                /// <summary>
                /// A control takes part in excluded-time handling when its ExcludeFromTime is
                /// anything but No and it is not a Rejoin control. Excluded Rejoin controls are
                /// handled instead by the time-locked lap logic in LapResultProcessor.ProcessPunch.
                /// </summary>
                private bool ControlApplies(CourseControl control)
                {
                    return ((control.ExcludeFromTime != CourseControl.LegTimeExcluded.No)
                         && ((control.ControlType & ControlType.Rejoin) == 0));
                }

                /// <summary>
                /// Returns false for a variant with no controls or with no qualifying control, and
                /// true as soon as one qualifying control is found.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        //we may not have consecutive controls blocked so we have to check them all
                        foreach (CourseControl c in Result.CourseVariant.Controls)
                        {
                            if (ControlApplies(c))
                                return true;
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    // Cleared so that the first excluded control of a new result has no earlier
                    // time to measure from and adds no excluded time.
                    previousTimeOfDay = null;
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Non-excluded controls only record their time of day as the start of a possible
                /// excluded leg. An excluded control with a time excludes the whole gap since that
                /// recorded time and splits off any part beyond the control's ExcludedLimit as
                /// excess.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    // A missing time of day (null) also overwrites the stored value, so the leg
                    // into the next excluded control is not excluded.
                    if (!ControlApplies(split.CourseControl))
                        previousTimeOfDay = split.TimeOfDay;
                    else
                    {
                        if (split.TimeOfDay != null)
                        {

                            // An invalid excluded split adds nothing, but its time still becomes
                            // the new reference point below.
                            if ((previousTimeOfDay != null) && (!split.Invalid))
                            {
                                // Example: previous punch at 10:05:00 and this one at 10:17:00
                                // give an excluded time of 12 minutes.
                                TimeSpan excludedTime = (TimeSpan)split.TimeOfDay - (TimeSpan)previousTimeOfDay;
                                TimeSpan excess = TimeSpan.Zero;
                                // With an ExcludedLimit of 10 minutes, the 12 minute leg yields an
                                // excess of 2 minutes. A leg at or under the limit keeps an excess
                                // of zero.
                                if ((split.CourseControl.ExcludedLimit != null)
                                    && ((TimeSpan)split.CourseControl.ExcludedLimit < excludedTime))
                                    excess = excludedTime - (TimeSpan)split.CourseControl.ExcludedLimit;
                                TimeSpan? bonusTime = null;
                                // For LiaisonWithLimit controls the bonus stays null, so only the
                                // excess is passed on. Otherwise, in the example above, the bonus
                                // is 12 − 2 = 10 minutes.
                                if (split.CourseControl.ExcludeFromTime != CourseControl.LegTimeExcluded.LiaisonWithLimit)
                                    bonusTime = excludedTime - excess;

                                split.AddExcludedTime(bonusTime, excess);
                            }
                            // Updating here chains consecutive excluded controls, so each one
                            // measures from the previous excluded punch rather than from the last
                            // normal control.
                            previousTimeOfDay = split.TimeOfDay;
                        }
                    }
                }
            }

            /// <summary>
            /// Enforces per-control time limits, either a time of day or an elapsed time allowing
            /// for excluded time. It also converts lateness into score penalty points on points set
            /// 0 through the control's CalculateTimeLimitPenalty.
            /// </summary>
            private class TimeLimitResultProcessor: ResultProcessorBase
            {
                /// <summary>
                /// Elapsed time, allowing for excluded time, at the last valid time-limited
                /// control. Used to measure since-last limits.
                /// </summary>
                private TimeSpan? lastTimeLimitFinish;
                /// <summary>
                /// Points total of set 0 taken at that same control. It is subtracted for
                /// since-last limits so that only points gained since then count.
                /// </summary>
                private decimal? lastTimeLimitTotalPoints;



                public TimeLimitResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {


                }



                /// <summary>
                /// True when at least one control on the variant carries a TimeLimitConfig.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        //we may not have consecutive controls blocked so we have to check them all
                        foreach (CourseControl c in Result.CourseVariant.Controls)
                        {
                            if (c.TimeLimitConfig != null)
                                return true;
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Both reset to null, so the first since-last limit of a result measures from the
                /// start with the full points total.
                /// </summary>
                public override void InitaliseStorage()
                {
                    lastTimeLimitFinish = null;
                    lastTimeLimitTotalPoints = null;
                }

                /// <summary>
                /// A null time of day or null elapsed time is never treated as outside the limit.
                /// What happens to a late split depends on the course ResultMethod.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool result = false;
                    if (split.CourseControl.TimeLimitConfig != null)
                    {
                        //test
                        bool outsideLimit = false;
                        // Time-of-day limits compare the punch clock time; otherwise the limit is
                        // compared with elapsed time that allows for excluded legs.
                        if (split.CourseControl.TimeLimitConfig.TimeLimitIsTimeOfDay)
                        {
                            if ((split.TimeOfDay != null) && (split.TimeOfDay > split.CourseControl.TimeLimitConfig.TimeLimit))
                                outsideLimit = true;
                        }
                        else
                        {
                            if ((split.ElapsedAllowForExcluded != null)
                                && ((TimeSpan)split.ElapsedAllowForExcluded > split.CourseControl.TimeLimitConfig.TimeLimit))
                                outsideLimit = true;
                        }

                        //action
                        if (outsideLimit)
                            switch (split.CourseControl.CourseVariant.Course.ResultMethod)
                            {
                                // Time courses disqualify with the standard TimedOut reason, but
                                // result stays false, so the split itself is not marked invalid.
                                case ResultMethod.Time:
                                    new ResultDetail(split, null).Disqualify(CalculatedResult.DisqReason.ForStandardCode(DisqReasonConfig.StandardCode.TimedOut));
                                    break;
                                // Lap courses keep the competitor in but reject this punch, with a
                                // note, by returning true.
                                case ResultMethod.Laps:
                                    split.AddNote("Outside time limit");
                                    result = true;
                                    break;
                                // Any other result method ignores the breach here.
                                default:
                                    break;
                            }
                    }
                    return result;
                }

                /// <summary>
                /// Runs only for valid splits at time-limited controls. The penalty part needs
                /// CourseControlScorePenalty, but the since-last reference fields are updated for
                /// every such split.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid && (split.CourseControl.TimeLimitConfig != null))
                    {
                        if (split.CourseControl.TimeLimitConfig.CourseControlScorePenalty != null)
                        {
                            // At the finish control the finish time replaces the elapsed time. If
                            // neither is known, no penalty is calculated.
                            TimeSpan? time = split.ElapsedAllowForExcluded;
                            //elapsed time at finish
                            if (split.CourseControl.Number == CourseControl.FinishControlNumber)
                                time = split.FinishTime;

                            // Missing points totals count as 0. Example for a since-last limit:
                            // previous limit at 30:00 with 40 points and this control at 55:00
                            // with 70 points gives time 25:00 and totalPoints 30.
                            if (time != null)
                            {

                                //get total so we can see the effect of this control we just added
                                decimal totalPoints = split.ResultDetailTotals.GetPointsTotal(0) ?? 0;

                                //if applies since last, remove the props from the last time limit
                                if (split.CourseControl.TimeLimitConfig.TimeLimitIsSinceLast)
                                {
                                    if (lastTimeLimitFinish != null)
                                        time = (TimeSpan)time - (TimeSpan)lastTimeLimitFinish;

                                    if (lastTimeLimitTotalPoints != null)
                                        totalPoints -= (decimal)lastTimeLimitTotalPoints;

                                }

                                //calculate what points we had for the controls thus far
                                decimal maximumPointsAvailable = 0;
                                // Sums ScorePoints in course order up to and including this
                                // control. Example: controls worth 0, 10, 20, 30 with the limit on
                                // the third gives 30. If the limited control is FreeOrder the loop
                                // never breaks and the whole course, 60, is summed.
                                foreach (CourseControl control in Result.CourseVariant.Controls)
                                {
                                    maximumPointsAvailable += control.ScorePoints;
                                    if (((split.CourseControl.ControlType & ControlType.FreeOrder) == 0) && (control == split.CourseControl))
                                        //we're looking at punches from the start of the course
                                        //we can stop when we come to this control
                                        //unless it is a free order control
                                        break;
                                }

                                //calculate the effect of the penalty
                                CourseControl.PenaltyPointsWithLoseAll penalty = split.CourseControl.CalculateTimeLimitPenalty(
                                    (TimeSpan)time, totalPoints, maximumPointsAvailable);
                                //add the amount

                                ResultDetail resultDetail = new ResultDetail(split, null);

                                // Penalty points go to points set 0, the same set the totals above
                                // were read from.
                                resultDetail.AddPenaltyPoints(0, penalty.PenaltyPoints);

                                //may also have to lose bonus
                                if (penalty.LoseAll)
                                    resultDetail.LoseAllBonus();
                            }
                        }
                        // Taken even when time was null or no score penalty is configured. At the
                        // finish it stores elapsed time, not FinishTime.
                        lastTimeLimitFinish = split.ElapsedAllowForExcluded;
                        lastTimeLimitTotalPoints = split.ResultDetailTotals.GetPointsTotal(0);
                    }
                }

            }

            /// <summary>
            /// Accepts a Segment control only when the control directly before it in course order
            /// was the last control punched validly, so a segment must be entered from its
            /// preceding leg.
            /// </summary>
            private class SegmentResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Updated only by valid punches, so invalid or skipped controls do not count as
                /// visited.
                /// </summary>
                private CourseControl lastValidControlVisited;


                public SegmentResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {
                }

                /// <summary>
                /// True when any control has the Segment flag.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        //we may not have consecutive controls blocked so we have to check them all
                        foreach (CourseControl c in Result.CourseVariant.Controls)
                        {
                            if ((c.ControlType & ControlType.Segment) > 0)
                                return true;
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    // Null at start, so a Segment control that is first on the course, or is
                    // reached before any valid punch, is invalid.
                    lastValidControlVisited = null;
                }

                /// <summary>
                /// Walks the course in order, tracking the previous control, until it reaches the
                /// first occurrence of the split's control. Example: with course A, B, C where C is
                /// a Segment, valid punches A then B pass at C, but if B was missed the last valid
                /// control is A and C is rejected. A control not found in the list is accepted.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool result = false;
                    if ((split.CourseControl.ControlType & ControlType.Segment) > 0)
                    {
                        //find the previous control
                        CourseControl prevControl = null;
                        foreach (CourseControl control in Result.CourseVariant.Controls)
                        {
                            if (control == split.CourseControl)
                            {
                                if ((lastValidControlVisited != null) && (lastValidControlVisited == prevControl))
                                    break; //match;
                                else
                                {
                                    result = true;
                                    break; //all we need to know
                                }
                            }
                            prevControl = control;
                        }
                    }
                    return result;
                }
                /// <summary>
                /// Every valid split advances the reference, whatever its control type.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        lastValidControlVisited = split.CourseControl;
                    }
                }
            }

            /// <summary>
            /// Counts completed laps in each lap section and checks minimum lap time. It backs out
            /// bonuses and penalties from invalid laps and excludes time at time-locked Rejoin
            /// controls. It also enforces the configured number of laps and supplies totals for
            /// courses scored by Laps.
            /// </summary>
            private class LapResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Index of the current lap section, passed to GetLapConfig. It advances only when
                /// a lap section ends.
                /// </summary>
                private int lapSectionPtr;
                /// <summary>
                /// Laps completed in the current section. It is reset at each section start.
                /// </summary>
                private int lapCount;
                /// <summary>
                /// Last total computed for a Laps-scored course, reused for splits that carry no
                /// lap data.
                /// </summary>
                private TimeSpan? previousTotal;
                /// <summary>
                /// Last control of the current section when that section is a lap section;
                /// otherwise null. A null value switches off most lap handling.
                /// </summary>
                private CourseControl lapEndControl;
                /// <summary>
                /// Elapsed time, allowing for excluded time, at which the current lap began.
                /// </summary>
                private TimeSpan? lapStart;
                /// <summary>
                /// Set when a non-optional control on the current lap is invalid. The lap is then
                /// not counted.
                /// </summary>
                private bool lapInvalid;
                /// <summary>
                /// Time of day at the last lap finish, or at the last control before a lap section.
                /// Time-locked Rejoin controls measure their excluded gap from here.
                /// </summary>
                private TimeSpan? previousLapFinishTimeOfDay;
                /// <summary>
                /// ResultDetail of each split added during the current lap, kept so that an invalid
                /// lap can have its bonuses and penalties reversed.
                /// </summary>
                private List<ResultDetailTotal> bonusPenaltiesAccruedOnLap;

                public LapResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {
                }

                /// <summary>
                /// Decided by the course rather than by scanning controls.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.GotLapControls;
                    }

                }

                /// <summary>
                /// Fresh list per result, so details from another result are never backed out.
                /// </summary>
                public override void InitaliseStorage()
                {
                    lapSectionPtr = 0;
                    lapCount = 0;
                    previousTotal = null;
                    lapEndControl = null;
                    lapStart = null;
                    lapInvalid = false;
                    previousLapFinishTimeOfDay = null;
                    bonusPenaltiesAccruedOnLap = new List<ResultDetailTotal>();
                }

                /// <summary>
                /// For courses scored by Laps, a decimal "LapsAdjust" manual value on the entry
                /// adds a "Manual Adjust" split. That split sets the manual lap score and notes the
                /// value in display format.
                /// </summary>
                public override void BeforeAllPunches(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.BeforeAllPunches(createSplitForAdjustment);

                    //manual additions for lap courses
                    if (Result.CourseVariant.Course.ResultMethod == ResultMethod.Laps)
                    {
                        SplitWorking.AdjustmentDelegate adj = null;
                        {
                            //manual adjustment
                            if (Result.Entry.GetManualValue("LapsAdjust") is ManualValueDecimal manValue)
                                createSplitForAdjustment.Invoke(Result, "Manual Adjust", false,adj ??= delegate (SplitWorking split)
                                 {
                                     split.SetLapScoreManual(manValue.Value);
                                     split.AddNote($"{ManualValuePrototype.DisplayDescription(manValue)} {manValue.StringValue(TimeFormatType.Display,Result.CourseVariant.Course.Event,false)}");
                                 });
                        }
                    }
                }

                /// <summary>
                /// A section is a lap section when its first control has the Lap flag; its last
                /// control then marks the end of each lap. Expects a non-empty section array.
                /// </summary>
                public override void SectionStart(CourseControl[] sectionControls)
                {
                    base.SectionStart(sectionControls);

                    //setup up for lap start
                    lapCount = 0;
                    lapEndControl = null;
                    lapInvalid = false;
                    if ((sectionControls[0].ControlType & ControlType.Lap) > 0)
                        //start or finish to end section
                        lapEndControl = sectionControls[sectionControls.Length - 1];
                }

                /// <summary>
                /// On courses not scored by Laps, the repeats of a lap section stop once lapCount
                /// reaches the configured NumberLaps. Example: NumberLaps 3 returns true after the
                /// third counted lap. Otherwise the base decision stands.
                /// </summary>
                public override bool SectionRepeatEnd(CourseControl[] sectionControls, int repeatCount)
                {
                    bool result = base.SectionRepeatEnd(sectionControls, repeatCount);
                    if ((lapEndControl != null) && (Result.CourseVariant.Course.ResultMethod != ResultMethod.Laps))
                    {
                        CourseVariantConfig.LapConfig lapConfig = Result.CourseVariant.GetLapConfig(lapSectionPtr);
                        if (lapConfig.NumberLaps != null)
                        {
                            if (lapCount >= (int)lapConfig.NumberLaps)
                                result = true;
                        }
                    }
                    return result;
                }

                /// <summary>
                /// On courses not scored by Laps, finishing a lap section with fewer laps than
                /// NumberLaps adds an adjustment split that notes and disqualifies. Example: 1 lap
                /// in a section reported as "Loop" gives "only 1 Loop lap"; 0 laps gives "no Loop
                /// laps".
                /// </summary>
                public override void SectionEnd(CourseControl[] sectionControls, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.SectionEnd(sectionControls, createSplitForAdjustment);

                    if ((sectionControls[0].ControlType & ControlType.Lap) > 0)
                    {
                        if (Result.CourseVariant.Course.ResultMethod != ResultMethod.Laps)
                        {
                            CourseVariantConfig.LapConfig lapConfig = Result.CourseVariant.GetLapConfig(lapSectionPtr);
                            if (lapConfig.NumberLaps != null)
                            {
                                if (lapConfig.NumberLaps > lapCount)
                                {
                                    SplitWorking.AdjustmentDelegate adj = null;
                                    createSplitForAdjustment(Result, lapConfig.LapSectionName, false, adj ??= delegate (SplitWorking split)
                                            {
                                                List<string> words = new List<string>();
                                                if (lapCount == 0)
                                                    words.Add("no");
                                                else
                                                {
                                                    words.Add("only");
                                                    words.Add(lapCount.ToString());
                                                }
                                                //only add section name if we have more than one lap course/section
                                                string sectionName = Result.CourseVariant.LapSectionNameForReporting(lapSectionPtr);
                                                // An empty reporting name leaves the section name
                                                // out of the note.
                                                if (!string.IsNullOrEmpty(sectionName))
                                                    words.Add(sectionName);

                                                if (lapCount == 1)
                                                    words.Add("lap");
                                                else
                                                    words.Add("laps");

                                                string comment = string.Join(" ", words.ToArray());

                                                split.AddNote(comment);


                                                new ResultDetail(split, null).Disqualify(
                                                   CalculatedResult.DisqReason.OtherReason(true, comment));
                                            });
                                }
                            }
                        }

                        // Advanced for every lap section, whatever the result method, so later
                        // GetLapConfig calls match the section order.
                        lapSectionPtr++;
                    }
                }

                /// <summary>
                /// Example: a lap started at 10:00 elapsed and a split at 24:30 elapsed gives
                /// 14:30. The result is null if either value is unknown.
                /// </summary>
                private TimeSpan? LapTime(SplitWorking split)
                {
                    if (lapStart != null)
                    {
                        if (split.ElapsedAllowForExcluded != null)
                        {
                            return (TimeSpan)split.ElapsedAllowForExcluded - (TimeSpan)lapStart;
                        }
                    }
                    return null;
                }

                #region MutableMethods
                /// <summary>
                /// Only the lap end control is checked. A lap shorter than MinLapTime is rejected
                /// with a "Too quick" note, and an unknown lap time passes.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool result = false;
                    //check lap time
                    if ((lapEndControl != null) && (split.CourseControl == lapEndControl))
                    {
                        CourseVariantConfig.LapConfig lapConfig = Result.CourseVariant.GetLapConfig(lapSectionPtr);

                        if (lapConfig.MinLapTime != null)
                        {
                            TimeSpan? lapTime = LapTime(split);
                            if (lapTime != null)
                            {
                                if ((TimeSpan)lapTime < lapConfig.MinLapTime)
                                {
                                    split.AddNote("Too quick");
                                    result = true;
                                }
                            }
                        }
                    }
                    return result;
                }

                /// <summary>
                /// Outside a lap section, every punch's time of day is stored as the reference for
                /// time-locked laps. At the end of the method, lapStart restarts at the lap end
                /// control, at any Rejoin control and at any non-Lap control.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (lapEndControl == null)
                        previousLapFinishTimeOfDay = split.TimeOfDay;
                    else
                    {
                        //time locked lap courses
                        if ((split.CourseControl.ExcludeFromTime != CourseControl.LegTimeExcluded.No)
                            && ((split.CourseControl.ControlType & ControlType.Rejoin) > 0))
                        {
                            if ((split.TimeOfDay != null) && (previousLapFinishTimeOfDay != null))
                            {
                                // Example: a lap finished at 10:15:00 and the Rejoin punched at
                                // 10:20:00 excludes 5 minutes with no excess, then moves the
                                // reference to 10:20:00.
                                split.AddExcludedTime(split.TimeOfDay - previousLapFinishTimeOfDay, TimeSpan.Zero);
                                previousLapFinishTimeOfDay = split.TimeOfDay;
                            }
                        }


                        // Invalid optional controls do not spoil the lap.
                        if (((split.CourseControl.ControlType & ControlType.Optional) == 0) && (split.Invalid))
                            lapInvalid = true;

                        //see if we reached the end of the lap section
                        if (split.CourseControl == lapEndControl)
                        {
                            // An invalid lap is not counted. Instead, negated totals of the
                            // bonuses and penalties gathered on the lap are added at the lap end
                            // split, so they cancel out.
                            if (lapInvalid)
                            {
                                //want to subtract any bonus/penalities that accrued on the lap

                                ResultDetailTotal bonusPenalityBackOut = new ResultDetailTotal(Result, bonusPenaltiesAccruedOnLap.ToArray());
                                if (bonusPenalityBackOut.TimePenalty != null)
                                    new ResultDetail(split, null).AddPenaltyTime(-bonusPenalityBackOut.TimePenalty ?? TimeSpan.Zero);
                                if (bonusPenalityBackOut.TimeBonus != null)
                                    new ResultDetail(split, null).AddBonusTime(-bonusPenalityBackOut.TimeBonus ?? TimeSpan.Zero);
                                // Repeats the reversal for every points set that had bonus or
                                // penalty points on the lap.
                                foreach (int processorNo in bonusPenalityBackOut.AllPointsSetNumbers)
                                {
                                    if (bonusPenalityBackOut.GetPointsPenalty(processorNo) != null)
                                        new ResultDetail(split, null).AddPenaltyPoints(processorNo, -(bonusPenalityBackOut.GetPointsPenalty(processorNo) ?? 0));
                                    if (bonusPenalityBackOut.GetPointsBonus(processorNo) != null)
                                        new ResultDetail(split, null).AddBonusPoints(processorNo, -(bonusPenalityBackOut.GetPointsBonus(processorNo) ?? 0));
                                }
                            }
                            else
                            {
                                lapCount++;

                                CourseVariantConfig.LapConfig lapConfig = Result.CourseVariant.GetLapConfig(lapSectionPtr);
                                // The fourth argument is false only for the first lap when
                                // FastestLapsDontIncludeFirst is set.
                                split.SetLapDetails(lapCount, lapConfig.LapScore, LapTime(split), !((lapCount == 1) && lapConfig.FastestLapsDontIncludeFirst), Result.CourseVariant.LapSectionNameForReporting(lapSectionPtr));

                                //record the finish time of the controls crossed
                                previousLapFinishTimeOfDay = split.TimeOfDay;
                            }

                            // Reset at each lap end, whether the lap counted or not, so the next
                            // lap starts clean.
                            lapInvalid = false;
                            bonusPenaltiesAccruedOnLap.Clear();
                        }
                    }

                    //note start of lap
                    if ((split.CourseControl == lapEndControl) || ((split.CourseControl.ControlType & ControlType.Rejoin) > 0)
                        || ((split.CourseControl.ControlType & ControlType.Lap) == 0))
                        lapStart = split.ElapsedAllowForExcluded;

                }
                #endregion

                /// <summary>
                /// For Laps-scored courses the total is recomputed only on splits with lap data.
                /// Other splits repeat the last total, which is null before the first lap.
                /// </summary>
                public override ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    ResultMethod resultMethod = Result.CourseVariant.Course.ResultMethod;
                    if (resultMethod == ResultMethod.Laps)
                    {
                        if (splitFinal.Laps != null)
                            previousTotal = splitFinal.CalculateTotalBasic(splitFinal.ElapsedAllowForExcluded);
                        return new ModifyTime(previousTotal);
                    }
                    else
                        return base.CalculateTotal(splitFinal);
                }
                /// <summary>
                /// Only splits inside a lap section are collected, for possible reversal at the lap
                /// end.
                /// </summary>
                public override void AfterSplitAdded(SplitFinal splitFinal, TimeSpan? total)
                {
                    base.AfterSplitAdded(splitFinal, total);
                    if (lapEndControl != null)
                        bonusPenaltiesAccruedOnLap.Add(splitFinal.ResultDetail);

                }
            }

            /// <summary>
            /// Rejects a punch whose leg time is below the control's MinLegTime and adds a "Too
            /// quick" note. It keeps no state between splits.
            /// </summary>
            private class MinLegTimeProcessor : ResultProcessorBase
            {
                public MinLegTimeProcessor(SplitWorking.ResultWorking result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        //we may not have consecutive controls blocked so we have to check them all
                        foreach (CourseControl c in Result.CourseVariant.Controls)
                        {
                            if (c.MinLegTime != null)
                                return true;
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {

                }

                public override bool IsInvalid(SplitWorking split)
                {
                    bool result= false;
                    // An unknown leg time always passes.
                    if ((split.CourseControl.MinLegTime != null) && (split.Leg != null))
                    {
                        if (split.Leg < split.CourseControl.MinLegTime)
                        {
                            split.AddNote("Too quick");
                            result = true;
                        }
                    }
                    return result;
                }

                public override void ProcessPunch(SplitWorking split)
                {

                }
            }

            /// <summary>
            /// Checks that each free-order section of a linear course has enough optional controls
            /// punched validly. It disqualifies or adds time penalties per missing control, and
            /// gives a time bonus for each control beyond the minimum.
            /// </summary>
            private class LinearWithFreeOrderSectionResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Valid optional free-order punches in the current section, reset at each section
                /// start.
                /// </summary>
                int optionalFreeOrderCount;
                /// <summary>
                /// Index into LinearWithFreeOrderSectionsConfig. It advances only at the end of
                /// sections that contain a FreeOrder control.
                /// </summary>
                int freeOrderSectionCount;
                public LinearWithFreeOrderSectionResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {

                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return (Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig != null);
                    }
                }

                public override void InitaliseStorage()
                {
                    optionalFreeOrderCount = 0;
                    freeOrderSectionCount = 0;
                }

                public override void SectionStart(CourseControl[] sectionControls)
                {
                    base.SectionStart(sectionControls);
                    optionalFreeOrderCount = 0;
                }

                /// <summary>
                /// totalOptional counts the section's optional controls and is used only in the
                /// note. Sections beyond the configured array length are not checked, but they
                /// still advance the index.
                /// </summary>
                public override void SectionEnd(CourseControl[] sectionControls, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.SectionEnd(sectionControls, createSplitForAdjustment);

                    bool freeOrderDetected = false;
                    int totalOptional = 0;
                    foreach (CourseControl c in sectionControls)
                    {
                        if ((c.ControlType & ControlType.FreeOrder) > 0)
                            freeOrderDetected = true;
                        if ((c.ControlType & ControlType.Optional) > 0)
                            totalOptional++;
                    }
                    if (freeOrderDetected)
                    {
                        if ((Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig.Length > freeOrderSectionCount) &&
                            (optionalFreeOrderCount < Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].MinimumOptionalControls))
                        {
                            SplitWorking.AdjustmentDelegate adj = null;
                            createSplitForAdjustment(Result, Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].SectionName, false, adj ??= delegate (SplitWorking split)
                             {
                                 string reason;
                                 if (optionalFreeOrderCount == 0)
                                     reason = "None in " + Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].SectionName;
                                 else
                                     reason = "Only " + optionalFreeOrderCount.ToString() + "/" + totalOptional.ToString()
                                       + " from " + Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].SectionName;
                                 split.AddNote(reason);

                                 // Example: minimum 3, 1 visited and a penalty of 2 minutes runs
                                 // the loop for 1 and 2, adding 4 minutes. Without a penalty
                                 // configured the competitor is disqualified.
                                 if (Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].PenaltyPerMissing == null)
                                 {
                                     new ResultDetail(split, null).Disqualify(CalculatedResult.DisqReason.OtherReason(true, reason));
                                 }
                                 else
                                 {
                                     for (int missingOptionalFreeOrderCount = optionalFreeOrderCount;
                                          missingOptionalFreeOrderCount < Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].MinimumOptionalControls;
                                          missingOptionalFreeOrderCount++)
                                     {
                                         new ResultDetail(split, null).AddPenaltyTime((TimeSpan)Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].PenaltyPerMissing);
                                     }
                                 }
                             });
                        }
                        freeOrderSectionCount++;
                    }

                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Each valid optional free-order punch is counted. Once the count exceeds the
                /// minimum, each further punch earns BonusPerExtra; with a minimum of 3, the 4th
                /// and 5th punches each get the bonus.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid
                        && ((split.CourseControl.ControlType & ControlType.Optional) > 0)
                        && ((split.CourseControl.ControlType & ControlType.FreeOrder) > 0))
                    {
                        optionalFreeOrderCount++;
                        if ((Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig.Length > freeOrderSectionCount)
                            && (optionalFreeOrderCount > Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].MinimumOptionalControls))
                        {
                            if (Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].BonusPerExtra != null)
                                new ResultDetail(split, null).AddBonusTime(
                                    (TimeSpan)Result.CourseVariant.CourseVariantConfig.LinearWithFreeOrderSectionsConfig[freeOrderSectionCount].BonusPerExtra);
                        }

                    }
                }
            }

            private partial class DisciplineResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// One checker per configured discipline, in configuration order.
                /// </summary>
                DisciplineChecker[] checkers;
                /// <summary>
                /// Index of the discipline currently in progress, or null when none.
                /// </summary>
                int? currentDisciplinePointer;
                TimeSpan? currentDisciplineStartTime;
                TimeSpan currentDisciplineTotalExcluded;





                public DisciplineResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {

                }



                /// <summary>
                /// True only when the variant has a multi-discipline score configuration.
                /// InitaliseStorage reads that configuration directly.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null;
                    }
                }
                /// <summary>
                /// Each discipline starts with zero attempts and zero controls.
                /// </summary>
                public override void InitaliseStorage()
                {
                    checkers = new DisciplineChecker[Result.CourseVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline.Length];
                    for (int ptr = 0; ptr < checkers.Length; ptr++)
                    {
                        checkers[ptr].Discipline = Result.CourseVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline[ptr];
                        checkers[ptr].AttemptCount = 0;
                        checkers[ptr].ControlCount = 0;
                    }

                    currentDisciplinePointer = null;
                    currentDisciplineStartTime = null;
                    currentDisciplineTotalExcluded = TimeSpan.Zero;
                }

                /// <summary>
                /// Transition controls and controls with no discipline are never rejected here.
                /// While a discipline is in progress, a control of another discipline is rejected.
                /// When no discipline is in progress, the first checker with a matching name
                /// decides: it passes while AttemptCount is below MaxAttempts.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool result = false;
                    if (((split.CourseControl.ControlType & ControlType.Transition) == 0)
                        && (!string.IsNullOrEmpty(split.CourseControl.Discipline)))
                    {
                        //we are in a specific discipline when this is configured
                        if (currentDisciplinePointer != null)
                        {
                            if (checkers[(int)currentDisciplinePointer].Discipline.Name != split.CourseControl.Discipline)
                            {
                                split.AddNote("Not " + checkers[(int)currentDisciplinePointer].Discipline.Name + " control");
                                result = true;
                            }
                        }
                        else
                        {
                            //configured control, search for appropriate discipline
                            foreach (DisciplineChecker checker in checkers)
                                if (checker.Discipline.Name == split.CourseControl.Discipline)
                                {
                                    if (checker.AttemptCount < checker.Discipline.MaxAttempts)
                                    {
                                        //fine to use this discipline
                                        break;
                                    }
                                    else
                                    {
                                        // Example: AttemptCount 2 with MaxAttempts 2 rejects the
                                        // punch, noting SmartPosition(3) followed by the
                                        // discipline name.
                                        split.AddNote(CommonFunctions.SmartPosition((checker.AttemptCount) + 1) + " " + checker.Discipline.Name);
                                        result = true;
                                        break;
                                    }
                                }

                        }
                    }
                    return result;
                }
            }
        }
        #endregion
    }
}
