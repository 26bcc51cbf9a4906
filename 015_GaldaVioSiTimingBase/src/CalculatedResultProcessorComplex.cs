/*
 * Nested scoring components that turn punches, manual entries and time-limit outcomes into
 * ResultDetail and ResultDetailTotal records for complex scoring. Each component instance keeps
 * its own state, such as a visited list or a running estimate, so repeat handling depends on which
 * instance a call goes through. BonusPenaltyTimeOrPointsResultComponent is the shared worker: the
 * number-punched, time-limit, time-band and range components each pass a matched configuration
 * entry to it, and it fans out into time, points, disqualify and fail results. Details are
 * gathered into lists and wrapped in a ResultDetailTotal for the split's result, while notes are
 * written straight onto the split. Range components can defer their work into adjustment delegates
 * handed to a split-creating callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.Base;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            /// <summary>
            /// Scores points controls and remembers which PointsControl configuration entries have
            /// already paid out, so that revisit rules can be enforced across calls on the same
            /// instance.
            /// </summary>
            private class PointsControlResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Reads the visited list but never adds to it, so it must run before ProcessPunch
                /// for the same punch; called afterwards, the punch just scored would count as its
                /// own earlier visit.
                /// </summary>
                public bool IsInvalid(SplitWorking split, ComplexScoringConfig.PointsControl pointsControl)
                {
                    bool invalid = false;
                    // Records a note for a repeat visit whenever revisits are not allowed. Only
                    // NotAllowedInvalid makes the split invalid; other settings just leave the
                    // note.
                    if (visitedList.Contains(pointsControl) && pointsControl.Revisits != ComplexScoringConfig.RevisitType.Allowed)
                    {
                        split.AddNote("Visited before");
                        if (pointsControl.Revisits == ComplexScoringConfig.RevisitType.NotAllowedInvalid)
                            invalid = true;
                    }
                    return invalid;
                }

                /// <summary>
                /// Returns an empty ResultDetail when a repeat visit is not allowed or when
                /// positive points are held back. An instance owned by a bonus or penalty component
                /// that is called repeatedly for the same entry pays a non-Allowed control only
                /// once.
                /// </summary>
                public ResultDetail ProcessPunch(SplitWorking split, ComplexScoringConfig.PointsControl pointsControl, decimal? extraMultiplier = null, bool applyIfLostAllBonus = false, string customOutputGroup = null)
                {
                    // The detail carries the control's own output group, so points land in that
                    // group's totals.
                    ResultDetail resultDetail = new ResultDetail(split, pointsControl.CustomOutputGroup);
                    if (!visitedList.Contains(pointsControl) || pointsControl.Revisits == ComplexScoringConfig.RevisitType.Allowed)
                    {
                        // Base points times the control multiplier, then times any extra
                        // multiplier; for example 5 points, multiplier 2 and extra 1.5 give 15.
                        decimal points = PointsValue(pointsControl);
                        if (extraMultiplier != null)
                            points *= extraMultiplier.Value;
                        // Penalties (negative points) always apply, but positive points are
                        // dropped once the competitor has lost all bonus, unless the caller forces
                        // them with applyIfLostAllBonus.
                        if (points < 0 || !split.ResultDetailTotals.LostAllBonus || applyIfLostAllBonus)
                        {
                            resultDetail.AddPoints(pointsControl.PointsSetNumber, points);
                            // The control is marked visited only when points were actually added,
                            // so a punch suppressed by lost-all-bonus leaves it open for a later
                            // call; the Contains check keeps Allowed revisits from adding
                            // duplicates.
                            if (!visitedList.Contains(pointsControl))
                                visitedList.Add(pointsControl);
                        }
                    }
                    return resultDetail;
                }

                public decimal PointsValue(ComplexScoringConfig.PointsControl pointsControl)
                {
                    return pointsControl.Points * pointsControl.Multiplier;
                }
                /// <summary>
                /// Per instance, compared by the list's equality check on the configuration objects
                /// rather than on course controls.
                /// </summary>
                List<ComplexScoringConfig.PointsControl> visitedList = new List<ComplexScoringConfig.PointsControl>();
            }

            /// <summary>
            /// Adds a bonus time taken from a manual value entered for the competitor, once per
            /// course control unless revisits are allowed.
            /// </summary>
            private class ManualTimeControlResultComponent : ResultComponentBase
            {
                public ResultDetail ProcessPunch(SplitWorking split, ComplexScoringConfig.ManualTimeControl timeControl)
                {
                    ResultDetail result = new ResultDetail(split);
                    // Visits are keyed on the split's course control, not on the configuration
                    // entry, so two configs that share a control share one visit record.
                    if (visitedBeforeComponent.VisitedBefore(split.CourseControl) && !timeControl.AllowRevisit)
                        split.AddNote("Visited before");
                    else
                    {
                        // A missing or non-seconds manual value yields zero, yet the control is
                        // still recorded as visited below, so a later revisit gets only the note.
                        TimeSpan timeValue = TimeValue(split.Result, timeControl);
                        result.AddBonusTime(timeValue);
                        visitedBeforeComponent.AddControlVisit(split.CourseControl);
                    }
                    return result;
                }

                public TimeSpan TimeValue(SplitWorking.ResultWorking result, ComplexScoringConfig.ManualTimeControl timeControl)
                {
                    ManualValue.ManualValueSeconds mv;
                    // The "as" cast yields null both when no value is stored and when the field
                    // holds another kind of manual value; both cases give zero.
                    if ((mv = result.Entry.GetManualValue(timeControl.ManualValueFieldForTime) as ManualValue.ManualValueSeconds) != null)
                        return mv.ValueAsTimeSpan;
                    else
                        return TimeSpan.Zero;
                }

                /// <summary>
                /// Own instance, so visits seen here are independent of the points components.
                /// </summary>
                VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();
            }

            /// <summary>
            /// Same revisit handling as the manual time component, but the manual value becomes
            /// points in a points set.
            /// </summary>
            private class ManualPointsControlResultComponent : ResultComponentBase
            {
                public ResultDetail ProcessPunch(SplitWorking split, ComplexScoringConfig.ManualPointsControl pointsControl)
                {
                    ResultDetail result = new ResultDetail(split);
                    if (visitedBeforeComponent.VisitedBefore(split.CourseControl) && !pointsControl.AllowRevisit)
                        split.AddNote("Visited before");
                    else
                    {
                        // Computed before the visit is recorded; a zero value still consumes the
                        // visit.
                        decimal pointsValue = PointsValue(split.Result, pointsControl);
                        result.AddPoints(pointsControl.PointsSetNumber, pointsValue);
                        visitedBeforeComponent.AddControlVisit(split.CourseControl);
                    }
                    return result;
                }

                public decimal PointsValue(SplitWorking.ResultWorking result, ComplexScoringConfig.ManualPointsControl pointsControl)
                {
                    ManualValue.ManualValueDecimal md;
                    // Only decimal manual values count; the stored value is scaled by the control
                    // multiplier, for example 7.5 times 2 gives 15, and anything else gives 0.
                    if ((md = result.Entry.GetManualValue(pointsControl.ManualValueFieldForPoints) as ManualValue.ManualValueDecimal) != null)
                        return md.Value * pointsControl.Multiplier;
                    else
                        return 0;
                }

                VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();
            }

            /// <summary>
            /// Expands one bonus/penalty entry into its separate results; its points component
            /// keeps the visited list for every points control this instance handles.
            /// </summary>
            private class BonusPenaltyTimeOrPointsResultComponent : ResultComponentBase
            {
                /// <summary>
                /// The extra multiplier reaches only the points controls, never the time control.
                /// All parts that are set are applied together, in the order time, points,
                /// disqualify, fail.
                /// </summary>
                public ResultDetailTotal ProcessPunch(SplitWorking split, CourseControl control, ComplexScoringConfig.BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPoints, decimal? extraMultiplier = null)
                {
                    List<ResultDetailBase> result = new List<ResultDetailBase>();
                    if (bonusPenaltyTimeOrPoints.TimeControl != null)
                        result.Add(timeControlComponent.ProcessPunch(split, control, bonusPenaltyTimeOrPoints.TimeControl));
                    // Each points control goes through the shared points component, so its revisit
                    // rules apply across repeated calls on this instance.
                    if (bonusPenaltyTimeOrPoints.PointsControl != null)
                        foreach (var pc in bonusPenaltyTimeOrPoints.PointsControl)
                            result.Add(pointsControlComponent.ProcessPunch(split, pc, extraMultiplier: extraMultiplier));
                    {
                        string disqReason;
                        ResultDetail resultDetail;
                        if (bonusPenaltyTimeOrPoints.Disqualify != null)
                        {
                            disqReason = bonusPenaltyTimeOrPoints.Disqualify.Reason;
                            // An empty or null reason falls back to "Disq" so the disqualification
                            // always carries text.
                            if (String.IsNullOrEmpty(disqReason))
                                disqReason = "Disq";
                            resultDetail = new ResultDetail(split);
                            resultDetail.Disqualify(DisqReason.OtherReason(true, disqReason));
                            result.Add(resultDetail);
                        }
                        string failedReason;
                        ResultDetail resultDetail2;
                        if (bonusPenaltyTimeOrPoints.Fail != null)
                        {
                            // The fail note goes on the split at once, before the fail detail is
                            // built; an empty note falls back to "Failed".
                            failedReason = bonusPenaltyTimeOrPoints.Fail.Note;
                            if (String.IsNullOrEmpty(failedReason))
                                failedReason = "Failed";
                            split.AddNote(failedReason);
                            resultDetail2 = new ResultDetail(split);
                            resultDetail2.Fail();
                            result.Add(resultDetail2);
                        }
                        // Wraps whatever was collected; with no parts set this is an empty total.
                        return new ResultDetailTotal(split.Result, result.ToArray());
                    }
                }

                TimeControlResultComponent timeControlComponent = new TimeControlResultComponent();
                PointsControlResultComponent pointsControlComponent = new PointsControlResultComponent();
            }

            /// <summary>
            /// Applies bonus or penalty entries keyed on how many competitors punched this control,
            /// as counted on the split's punch.
            /// </summary>
            private class NumberPunchedBonusPenaltyResultComponent : ResultComponentBase
            {
                public ResultDetailBase ProcessPunch(SplitWorking split, ComplexScoringConfig.NumberPunchedBonusPenalty[] numberPunchedBonusPenalties)
                {
                    // No punch means nobody punched, so the count stays 0 and NumberNotPunched
                    // equals the full competitor count.
                    int numberPunched = 0;
                    if (split.Punch != null)
                        numberPunched = split.Punch.NumberPunched;

                    List<ResultDetailBase> result = new List<ResultDetailBase>();
                    foreach (ComplexScoringConfig.NumberPunchedBonusPenalty numberPunchedBonusPenalty in numberPunchedBonusPenalties)
                    {
                        bool apply = false;
                        switch (numberPunchedBonusPenalty.ItemElementName)
                        {
                            case ComplexScoringConfig.ItemChoiceType.NumberPunched:
                                if (numberPunched == numberPunchedBonusPenalty.Item)
                                    apply = true;
                                break;
                            case ComplexScoringConfig.ItemChoiceType.NumberNotPunched:
                                // Not-punched count is total competitors minus punched; for
                                // example 4 competitors with 3 punched gives 1, which matches an
                                // entry with Item 1.
                                if (split.Result.PunchCompetitors.Length - numberPunched == numberPunchedBonusPenalty.Item)
                                    apply = true;
                                break;
                        }
                        // Every matching entry applies, so several entries with the same count
                        // stack.
                        if (apply)
                            result.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, numberPunchedBonusPenalty.BonusPenaltyTimeOrPoints));
                    }
                    return new ResultDetailTotal(split.Result, result.ToArray());
                }

                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
            }

            private class TimeLimitBonusOrPenaltyResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Scores bonus or penalty bands by how far timeTaken is under or over timeLimit;
                /// bonuses apply only when under, penalties only when over, and nothing when
                /// exactly on the limit.
                /// </summary>
                public ResultDetailTotal ApplyBonusesOrPenalties(SplitWorking split, ComplexScoringConfig.TimeLimitBonusOrPenalty[] bonusesOrPens, TimeSpan timeTaken, TimeSpan timeLimit,
                    GetPointsAccruedDuringTimeLimitDelegate getPointsAccruedDuringTimeLimitDelegate = null)
                {
                    // The default measure reads the split's current totals, bonus-only or full
                    // total for the given points set, with missing totals counted as 0.
                    if (getPointsAccruedDuringTimeLimitDelegate == null)
                        getPointsAccruedDuringTimeLimitDelegate = new GetPointsAccruedDuringTimeLimitDelegate((pointsSetNumber, bonusOnly) =>
                        {
                            if (bonusOnly)
                                return split.ResultDetailTotals.GetPointsBonus(pointsSetNumber) ?? 0;
                            else
                                return split.ResultDetailTotals.GetPointsTotal(pointsSetNumber) ?? 0;
                        });

                    List<ResultDetailBase> result = new List<ResultDetailBase>();
                    // Whole seconds from the limit, rounded down; for example 61:30 taken against
                    // 60:00 gives 90.
                    int abs = (int)Math.Floor(Math.Abs((timeTaken - timeLimit).TotalSeconds));
                    foreach (ComplexScoringConfig.TimeLimitBonusOrPenalty bonusOrPen in bonusesOrPens)
                    {
                        bool use = false;
                        if (bonusOrPen.IsBonus)
                        {
                            if (timeTaken < timeLimit)
                                use = true;
                        }
                        else
                        {
                            if (timeTaken > timeLimit)
                                use = true;
                        }
                        // FromSeconds is an inclusive lower bound on the distance from the limit.
                        if (use && abs >= bonusOrPen.FromSeconds)
                        {
                            // The band ends at ToSeconds when that is set and smaller than the
                            // distance, otherwise at the distance itself.
                            int toSecondsInc = abs;
                            if (bonusOrPen.ToSeconds != null && bonusOrPen.ToSeconds < toSecondsInc)
                                toSecondsInc = bonusOrPen.ToSeconds.Value;
                            int repeatCount = 1;
                            // Without an interval the band applies once. With one, integer
                            // division counts whole intervals: 90 seconds over with FromSeconds 1
                            // and interval 60 gives (90-1)/60 = 1, plus 1 for a penalty, so 2; the
                            // same 90 seconds under gives a bonus count of 1.
                            if (bonusOrPen.IntervalSeconds != null)
                            {
                                repeatCount = ((toSecondsInc - bonusOrPen.FromSeconds) / bonusOrPen.IntervalSeconds.Value);
                                if (!bonusOrPen.IsBonus)
                                    repeatCount++;
                            }
                            // Every action in the band repeats once per counted interval. Lose
                            // all, zero points and percentage are therefore applied repeatCount times too,
                            // each time against totals as they stood before this call.
                            for (int i = 0; i < repeatCount; i++)
                            {
                                ResultDetail resultDetail;
                                // The bonus/penalty component here is this instance's own, so
                                // points controls that disallow revisits pay only on the first
                                // repetition.
                                if (bonusOrPen.BonusPenaltyTimeOrPoints != null)
                                    result.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, bonusOrPen.BonusPenaltyTimeOrPoints));
                                if (bonusOrPen.LoseAllBonusPoints != null)
                                {
                                    split.AddNote("Lose all");
                                    foreach (ComplexScoringConfig.LoseAllBonusPoints loseAllBonusPoint in bonusOrPen.LoseAllBonusPoints)
                                    {
                                        resultDetail = new ResultDetail(split);
                                        // Inside-time-limit-only removes just the bonus the
                                        // measure delegate reports and leaves the lost-all-bonus
                                        // flag unset; otherwise all bonus in the set is removed
                                        // and the flag is set.
                                        if (loseAllBonusPoint.LoseBonusFromInsideTimeLimitOnly)
                                            resultDetail.AddPoints(loseAllBonusPoint.PointsSetNumber, -getPointsAccruedDuringTimeLimitDelegate(loseAllBonusPoint.PointsSetNumber, true));
                                        else
                                        {
                                            // A null bonus total becomes zero points removed.
                                            resultDetail.AddPoints(loseAllBonusPoint.PointsSetNumber, -split.ResultDetailTotals.GetPointsBonus(loseAllBonusPoint.PointsSetNumber) ?? 0);
                                            resultDetail.LoseAllBonus();
                                        }
                                        result.Add(resultDetail);
                                    }
                                }
                                if (bonusOrPen.ZeroPoints != null)
                                {
                                    split.AddNote("Lose all");
                                    foreach (ComplexScoringConfig.ZeroPoints zeroPoint in bonusOrPen.ZeroPoints)
                                    {
                                        // Cancels the set's bonus from the split totals plus the
                                        // points already on the split's own detail; for example
                                        // bonus 20 and detail 5 give -25.
                                        decimal bonusPointsToRemove = -(split.ResultDetailTotals.GetPointsBonus(zeroPoint.PointsSetNumber) ?? 0) - (split.ResultDetail.GetPointsTotal(zeroPoint.PointsSetNumber) ?? 0);
                                        var pointsResult = new ResultDetail(split);
                                        // A zero adjustment adds no points, but the detail is
                                        // still added so SetLostAllBonus can take effect.
                                        if (bonusPointsToRemove != 0)
                                            pointsResult.AddPoints(zeroPoint.PointsSetNumber, bonusPointsToRemove);
                                        if (zeroPoint.SetLostAllBonus)
                                            pointsResult.LoseAllBonus();
                                        result.Add(pointsResult);
                                    }
                                }
                                if (bonusOrPen.PointsPercentage != null)
                                {
                                    foreach (ComplexScoringConfig.PointsPercentage pp in bonusOrPen.PointsPercentage)
                                    {
                                        // Uses the measure delegate, bonus-only or total per
                                        // entry, and rounds half away from zero, so 2.5 becomes 3
                                        // and -2.5 becomes -3.
                                        decimal pointsTPercToAdd = Math.Round(getPointsAccruedDuringTimeLimitDelegate(pp.PointsSetNumber, pp.BonusOnly) * (pp.Percentage / 100), MidpointRounding.AwayFromZero);
                                        ResultDetail pointsResult = new ResultDetail(split);
                                        pointsResult.AddPoints(pp.PointsSetNumber, pointsTPercToAdd);
                                        result.Add(pointsResult);
                                    }
                                }
                            }
                        }
                    }
                    return new ResultDetailTotal(split.Result, result.ToArray());
                }

                /// <summary>
                /// Keeps the entries whose IsBonus equals the requested flag, in their original
                /// order.
                /// </summary>
                public ComplexScoringConfig.TimeLimitBonusOrPenalty[] FilterBonusOrPenalties(ComplexScoringConfig.TimeLimitBonusOrPenalty[] bonusOrPenalties, bool bonuses)
                {
                    List<ComplexScoringConfig.TimeLimitBonusOrPenalty> result = new List<ComplexScoringConfig.TimeLimitBonusOrPenalty>();
                    foreach (ComplexScoringConfig.TimeLimitBonusOrPenalty tlbop in bonusOrPenalties)
                    {
                        if (tlbop.IsBonus == bonuses)
                            result.Add(tlbop);
                    }
                    return result.ToArray();
                }

                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                /// <summary>
                /// Returns the points counted against a time limit for one points set, bonus points
                /// only when bonusOnly is true.
                /// </summary>
                public delegate decimal GetPointsAccruedDuringTimeLimitDelegate(int pointsSetNumber, bool bonusOnly);
            }

            /// <summary>
            /// Tests whether a time window lies inside a configured band after subtracting an
            /// optional offset.
            /// </summary>
            private class OpenBandResultComponent : ResultComponentBase
            {
                public void SetOffset(TimeSpan offset)
                {
                    this.offset = offset;
                }

                public TimeSpan? Offset { get { return offset; } }

                /// <summary>
                /// Both bounds are inclusive and a null bound is open; with offset 10:00 and time
                /// 25:00 the adjusted 15:00 fits a band from 10:00 to 20:00.
                /// </summary>
                public bool IsOpen(ComplexScoringConfig.OpenBand band, TimeSpan? minTime, TimeSpan? maxTime)
                {
                    // Without both times the band cannot be judged and counts as closed.
                    if (minTime == null || maxTime == null)
                        return false;

                    // Until SetOffset is called no offset is subtracted.
                    TimeSpan useOffset = TimeSpan.Zero;
                    if (offset != null)
                        useOffset = offset.Value;
                    if ((band.From == null || band.From.Value <= (minTime - useOffset)) &&
                        (band.To == null || band.To.Value >= (maxTime - useOffset)))
                        return true;
                    return false;
                }

                TimeSpan? offset = null;
            }

            /// <summary>
            /// Applies every band whose window contains the punch time; SetOffset must be called
            /// first for bands measured from an offset.
            /// </summary>
            private class TimeBandControlResultCompenent : ResultComponentBase
            {
                public void SetOffset(TimeSpan offset)
                {
                    openBandComponent.SetOffset(offset);
                }

                public ResultDetailTotal ProcessPunch(SplitWorking split, TimeSpan time, ComplexScoringConfig.TimeBandControl[] timeBandControls, decimal? extraMultiplier = null)
                {
                    List<ResultDetailBase> result = new List<ResultDetailBase>();
                    foreach (ComplexScoringConfig.TimeBandControl timeBandControl in timeBandControls)
                    {
                        // The same time is passed as both minimum and maximum, so the band must
                        // contain that single moment; overlapping open bands all apply.
                        if (openBandComponent.IsOpen(timeBandControl.OpenBand, time, time))
                            if (timeBandControl.BonusPenaltyTimeOrPoints != null)
                                result.Add(bonusPenaltyComponent.ProcessPunch(split, null, timeBandControl.BonusPenaltyTimeOrPoints, extraMultiplier));
                    }
                    return new ResultDetailTotal(split.Result, result.ToArray());
                }

                OpenBandResultComponent openBandComponent = new OpenBandResultComponent();
                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();
            }

            /// <summary>
            /// Sums estimate values over electronic estimate controls, counting each course control
            /// once; read Estimate after all punches are processed.
            /// </summary>
            private class ElectronicEstimateResultComponent : ResultComponentBase
            {
                public void ProcessPunch(SplitWorking split, ComplexScoringConfig.ElectronicEstimateControl electronicEstimateControl)
                {
                    // Revisits leave a note and add nothing, whatever the control's settings.
                    if (visitedBeforeComponent.VisitedBefore(split.CourseControl))
                    {
                        split.AddNote("Already added to estimate");
                        return;
                    }
                    estimate += electronicEstimateControl.Value;
                    visitedBeforeComponent.AddControlVisit(split.CourseControl);
                }

                public int Estimate
                {
                    get { return estimate; }
                }

                VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();
                int estimate;
            }

            /// <summary>
            /// Turns a count achieved, compared against inclusive From/To ranges, into bonus or
            /// penalty results, either on new adjustment splits or on the current split.
            /// </summary>
            private class BonusPenaltyRangeResultComponent : ResultComponentBase
            {
                /// <summary>
                /// One adjustment split is requested for each achieved range, each with the same
                /// label.
                /// </summary>
                public ResultDetailTotal AddRangeSplits(SplitWorking.ResultWorking result, CreateSplitForAdjustmentDelegate createSplitForAdjustment, ComplexScoringConfig.BonusPenaltyRange[] ranges, decimal numAchieved, string label)
                {
                    List<ResultDetailBase> bonuses = new List<ResultDetailBase>();
                    foreach (ComplexScoringConfig.BonusPenaltyRange range in ranges)
                    {
                        SplitWorking.AdjustmentDelegate adjustmentDelegate = null;
                        // The lambda captures bonuses; only details added by delegates that ran
                        // before this method returns appear in the returned total, since ToArray
                        // copies the list at that point.
                        if (RangeAchieved(range, numAchieved))
                            createSplitForAdjustment(result, label, false, adjustmentDelegate = new SplitWorking.AdjustmentDelegate((split) =>
                                {
                                    split.AddNote(numAchieved.ToString());
                                    bonuses.AddRange(AddRange(split, range, numAchieved));
                                }));
                    }
                    return new ResultDetailTotal(result, bonuses.ToArray());
                }

                /// <summary>
                /// Requests at most one adjustment split, and only when some range is achieved; its
                /// delegate then applies every achieved range to that one split.
                /// </summary>
                public ResultDetailTotal AddRangeCreateSplitIfNeeded(SplitWorking.ResultWorking result, CreateSplitForAdjustmentDelegate createSplitForAdjustment, ComplexScoringConfig.BonusPenaltyRange[] ranges, decimal numAchieved, string label)
                {
                    bool applies = false;
                    SplitWorking.AdjustmentDelegate adjustmentDelegate = null;
                    foreach (ComplexScoringConfig.BonusPenaltyRange range in ranges)
                    {
                        if (RangeAchieved(range, numAchieved))
                        {
                            applies = true;
                            break;
                        }
                    }
                    List<ResultDetailBase> bonuses = new List<ResultDetailBase>();
                    // Like AddRangeSplits, the returned total holds only what the delegate added
                    // before the return.
                    if (applies)
                        createSplitForAdjustment(result, label, false, adjustmentDelegate = new SplitWorking.AdjustmentDelegate((split) =>
                        {
                            foreach (ComplexScoringConfig.BonusPenaltyRange r in ranges)
                            {
                                if (RangeAchieved(r, numAchieved))
                                {
                                    split.AddNote(numAchieved.ToString());
                                    bonuses.AddRange(AddRange(split, r, numAchieved));
                                }
                            }
                        }));
                    return new ResultDetailTotal(result, bonuses.ToArray());
                }

                /// <summary>
                /// Applies the achieved ranges directly to the given split without asking for new
                /// splits.
                /// </summary>
                public ResultDetailTotal AddRangeResultToCurrentSplit(SplitWorking split, ComplexScoringConfig.BonusPenaltyRange[] ranges, decimal numAchieved)
                {
                    List<ResultDetailBase> bonuses = new List<ResultDetailBase>();
                    foreach (ComplexScoringConfig.BonusPenaltyRange range in ranges)
                    {
                        if (RangeAchieved(range, numAchieved))
                            bonuses.AddRange(AddRange(split, range, numAchieved));
                    }
                    return new ResultDetailTotal(split.Result, bonuses.ToArray());
                }

                /// <summary>
                /// Writes the range description as a note even when the range has no bonus or
                /// penalty, then repeats the bonus or penalty by the chosen application mode.
                /// </summary>
                private ResultDetailTotal[] AddRange(SplitWorking split, ComplexScoringConfig.BonusPenaltyRange range, decimal numAchieved)
                {
                    List<ResultDetailTotal> result = new List<ResultDetailTotal>();
                    if (!String.IsNullOrEmpty(range.Description))
                        split.AddNote(range.Description);
                    if (range.BonusPenaltyTimeOrPoints != null)
                    {
                        decimal inc;
                        // Once gives 1. From upward counts points above From, so From 10 with 13
                        // achieved gives 3; To downward counts points below To, so To 20 with 17
                        // gives 3. At the bound itself both per-point modes give 0 and apply
                        // nothing.
                        switch (range.PerPoint)
                        {
                            case ComplexScoringConfig.BonusPenaltyRangeApplication.Once:
                            default:
                                inc = 1;
                                break;
                            case ComplexScoringConfig.BonusPenaltyRangeApplication.PerPointFromUpward:
                                inc = numAchieved - range.From;
                                break;
                            case ComplexScoringConfig.BonusPenaltyRangeApplication.PerPointToDownward:
                                inc = range.To - numAchieved;
                                break;
                        }
                        // The loop compares an int to a decimal, so a fractional count such as 2.5
                        // runs three times and a count of zero or less runs none.
                        for (int i = 0; i < inc; i++)
                            result.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, range.BonusPenaltyTimeOrPoints));
                    }
                    return result.ToArray();
                }

                /// <summary>
                /// Both bounds are inclusive: with From 10 and To 20, both 10 and 20 count as
                /// achieved.
                /// </summary>
                public bool RangeAchieved(ComplexScoringConfig.BonusPenaltyRange range, decimal numAchieved)
                {
                    return numAchieved >= range.From && numAchieved <= range.To;
                }

                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
            }

            /// <summary>
            /// Result options that only carry the callback used to create adjustment splits.
            /// </summary>
            private class ResultsOptionsRanking : IResultsOptions
            {
                private CreateSplitForAdjustmentDelegate createSplitForAdjustment;

                public ResultsOptionsRanking(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    this.createSplitForAdjustment = createSplitForAdjustment;
                }

                /// <summary>
                /// Returns the callback exactly as given to the constructor.
                /// </summary>
                public CreateSplitForAdjustmentDelegate CreateSplitForAdjustment { get { return createSplitForAdjustment; } }
            }

            private partial class RankingBonusTimeComponent<T> : ResultComponentBase where T : ResultProcessorContainerComplex.RankingBonusTimeComponent<T>.IRankingBonusTimeResult
            {
                private ComplexScoringConfig.RankingBonusTime rankingBonusTime;

                public RankingBonusTimeComponent(ComplexScoringConfig.RankingBonusTime rankingBonusTime)
                {
                    this.rankingBonusTime = rankingBonusTime;
                }
            }
        }
    }
}
