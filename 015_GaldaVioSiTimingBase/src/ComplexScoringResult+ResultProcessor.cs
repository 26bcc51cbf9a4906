/*
 * Scores a team's entry on a points-based course and turns the points sets into time bonuses,
 * penalties and pass or fail outcomes. The work comes in three stages. Per punch, IsInvalid flags
 * repeat visits and ProcessPunch posts points, transfers, multipliers, alliance membership and
 * level counts to the result. After the last punch, AfterAllPunches applies estimates,
 * minimum-score checks, multiplier ranges and the immediate points-to-time conversions.
 * PreCalcFinalResult then zeroes failed sets and runs the conversions marked ApplyLater. The
 * stages share processor fields, so later stages read what earlier ones stored, and several
 * conversions hand their details to coordinators that finish across entries.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class PointsBasedResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Every check runs even after one has already failed, so each one can add its own
                /// note to the line; the result is true if any check failed.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;
                    // Only punches that carry standard points are checked for a repeat visit, and
                    // a control is recorded as visited only in ProcessPunch when it awarded
                    // points, so a zero-point control can be punched again freely.
                    if (punch.StandardSplit.Points != 0 && standardPointsVisitedBeforeComponent.VisitedBefore(punch.Control))
                    {
                        line.AddNote("Visited before");
                        invalid = true;
                    }

                    // Each points control on this control is tested in turn; the loop has no
                    // break, so a later control's notes still appear after an earlier one has
                    // invalidated the punch.
                    if (punch.Control.ComplexScoringConfig.PointsControl != null)
                    {
                        foreach (PointsControl pointsControl in punch.Control.ComplexScoringConfig.PointsControl)
                        {
                            if (pointsControlComponent.IsInvalid(line, pointsControl))
                            {
                                invalid = true;
                            }
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Posts everything a valid punch earns. The order matters because the
                /// points-transfer step reads the running totals, so it sees the points added by
                /// the overall, points-control and manual steps above it.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // An invalid punch contributes nothing at all, including no visit record, no
                    // multiplier and no level count.
                    if (invalid)
                    {
                        return;
                    }

                    // Standard split points and penalties are only booked when the course has
                    // overall points settings, and always into that settings' single points set.
                    if (Result.course.ComplexScoringOverallPointsSettings != null)
                    {
                        decimal points = punch.StandardSplit.Points;
                        CalculatedResult.PenaltyPointsWithLoseAll penaltyPointsWithLoseAll =
                            punch.StandardSplit.PenaltyPointsWithLoseAll;
                        // A detail is created only when at least one of the three values is
                        // nonzero, so a zero-value punch adds no empty detail to the line.
                        if (points != 0 || penaltyPointsWithLoseAll.PenaltyPoints != 0 ||
                            penaltyPointsWithLoseAll.LoseAll)
                        {
                            ResultDetail detail = new ResultDetail(Result, line);
                            if (points != 0)
                            {
                                detail.AddPoints(Result.course.ComplexScoringOverallPointsSettings.PointsSetNumber,
                                    points);
                                // Recording the visit here is what makes a later punch of the same
                                // control fail the "Visited before" check in IsInvalid.
                                standardPointsVisitedBeforeComponent.AddControlVisit(punch.Control);
                            }

                            if (penaltyPointsWithLoseAll.PenaltyPoints != 0)
                            {
                                // Penalty points go into the same points set as the split points,
                                // so a control worth 10 with a penalty of 3 nets 7 on that set.
                                detail.SubtractPoints(
                                    Result.course.ComplexScoringOverallPointsSettings.PointsSetNumber,
                                    penaltyPointsWithLoseAll.PenaltyPoints);
                            }

                            if (penaltyPointsWithLoseAll.LoseAll)
                            {
                                // Losing all bonus is a separate flag from the penalty value, so
                                // it can apply even when the penalty points are zero.
                                detail.LoseAllBonus();
                            }
                        }
                    }

                    // The multiplier component gets the earliest punch time that MinPunchTime
                    // yields for this punch, so time-dependent multipliers are judged from that
                    // moment.
                    multiplierControlComponent.ProcessPunch(line,
                        punch.Control,
                        MinPunchTime(punch, false));

                    if (punch.Control.ComplexScoringConfig.PointsControl != null)
                    {
                        foreach (PointsControl pointsControl in punch.Control.ComplexScoringConfig.PointsControl)
                        {
                            pointsControlComponent.ProcessPunch(Result,
                                line,
                                pointsControl,
                                null,
                                false);
                        }
                    }

                    // A manual points control is handled once per punch, unlike points controls,
                    // which are processed one per configured entry.
                    if (punch.Control.ComplexScoringConfig.ManualPointsControl != null)
                    {
                        manualPointsControlComponent.ProcessPunch(Result,
                            line,
                            punch.Control,
                            punch.Control.ComplexScoringConfig.ManualPointsControl);
                    }

                    // A transfer moves the whole current total of one set into another, so it
                    // reflects only the points booked before this punch.
                    if (punch.Control.ComplexScoringConfig.PointsTransferControl != null)
                    {
                        decimal? points =
                            Result.ResultDetailTotals.GetPointsTotal(punch.Control.ComplexScoringConfig
                                .PointsTransferControl.PointsSetFrom);
                        // A set that has no total yet gives null, and then nothing is moved.
                        if (points != null)
                        {
                            // The full amount is taken out of the source set before any cap is
                            // applied, so the source always ends at zero.
                            new ResultDetail(Result, line).SubtractPoints(punch.Control.ComplexScoringConfig.PointsTransferControl.PointsSetFrom, points.Value);

                            // When a cap is set and exceeded, only the capped amount reaches the
                            // target and the rest is lost. For example, a source total of 150 with
                            // a cap of 100 removes 150 and adds 100.
                            if (punch.Control.ComplexScoringConfig.PointsTransferControl.Cap != null && points.Value > punch.Control.ComplexScoringConfig.PointsTransferControl.Cap.Value)
                            {
                                points = punch.Control.ComplexScoringConfig.PointsTransferControl.Cap.Value;
                            }

                            // The removal and the addition are booked as two separate details on
                            // the same line.
                            new ResultDetail(Result, line).AddPoints(punch.Control.ComplexScoringConfig.PointsTransferControl.PointsSetTo, points.Value);
                        }
                    }

                    if (punch.Control.ComplexScoringConfig.ElectronicEstimateControl != null)
                    {
                        electronicEstimateResultComponent.ProcessPunch(line,
                            punch.Control,
                            punch.Control.ComplexScoringConfig.ElectronicEstimateControl);
                    }

                    if (punch.Control.ComplexScoringConfig.AllianceJoinControl != null)
                    {
                        // This flag is read in AfterAllPunches, where alliance averaging of a
                        // multiplier is only tried once a join control has been punched.
                        joinedAlliance = true;
                    }

                    if (punch.Control.ComplexScoringConfig.PointsSetMinScoreUpLevelControl != null)
                    {
                        // Each such punch raises that set's level by one. AfterAllPunches compares
                        // this count with each MinScoreForSuccess level number to choose which
                        // minimum score applies.
                        minScoreForSuccessLevel[punch.Control.ComplexScoringConfig.PointsSetMinScoreUpLevelControl.PointsSetNumber] +=
                            1;
                    }
                }

                /// <summary>
                /// Runs the post-punch adjustments in a fixed order, with each pass reading totals
                /// changed by the passes before it. The order is estimates, immediate
                /// points-to-points, minimum-score failures, multipliers, immediate points-to-time,
                /// then the overdrawn reset.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    // Estimates come first so that every later pass sees totals already corrected
                    // toward the team's estimate.
                    foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.PointsEstimate != null)
                        {
                            ResultLine line = new ResultLine(Result, null, false);
                            line.DescriptionForNoPunch = pointsSettings.PointsEstimate.Description;
                            ResultDetail detail = new ResultDetail(Result, line);
                            // The estimate is a manual value entered on the team's entry under the
                            // configured field name. Any value that is not a decimal manual value
                            // counts as missing.
                            SiTimingBase.ManualValue.ManualValueDecimal manualValue =
                                Result.entry.GetManualValue(pointsSettings.PointsEstimate.EstimateFieldName) as
                                    SiTimingBase.ManualValue.ManualValueDecimal;
                            // With no estimate, the line only carries a note and its detail stays
                            // empty, but the line and detail are still recorded below.
                            if (manualValue == null)
                            {
                                line.AddNote("Estimate missing");
                            }
                            else
                            {
                                line.AddNote(
                                    Result.course.FormatPoints(manualValue.Value, true, pointsSettings.PointsSetNumber));
                                // A set with no total is treated as zero here.
                                decimal total =
                                    Result.ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0;
                                // Percent is how far the estimate lies above or below the actual
                                // total. For example, an estimate of 110 against a total of 100
                                // gives 10, and an estimate of 90 gives -10.
                                double percent = 100.0 * ((double) manualValue.Value / (double) total - 1);
                                // Bands are inclusive at both ends and every band that matches is
                                // applied; the loop does not stop at the first match, so
                                // overlapping bands each make an adjustment.
                                foreach (PointsEstimateBand pointsEstimateBand in pointsSettings.PointsEstimate.PointsEstimateBand)
                                {
                                    if (percent >= pointsEstimateBand.PercentFrom && percent <= pointsEstimateBand.PercentTo)
                                    {
                                        switch (pointsEstimateBand.Action)
                                        {
                                            // Both difference actions use the absolute gap, so
                                            // with a total of 100 and an estimate of 90,
                                            // AddDifference adds 10 and SubtractDifference removes
                                            // 10, whichever side the estimate falls on.
                                            case PointsEstimateAction.AddDifference:
                                            detail.AddPoints(pointsSettings.PointsSetNumber, Math.Abs(manualValue.Value - total));
                                                break;
                                            case PointsEstimateAction.SubtractDifference:
                                                    detail.SubtractPoints(pointsSettings.PointsSetNumber, Math.Abs(manualValue.Value - total));
                                                break;
                                            // This moves the total onto the estimate. A total of
                                            // 100 with an estimate of 90 removes 10, leaving 90,
                                            // while an estimate of 110 adds 10.
                                            case PointsEstimateAction.EstimateBecomesActual:
                                                if (total > manualValue.Value)
                                                {
                                                    detail.SubtractPoints(pointsSettings.PointsSetNumber, Math.Abs(manualValue.Value - total));
                                                }
                                                else
                                                {
                                                    detail.AddPoints(pointsSettings.PointsSetNumber, Math.Abs(manualValue.Value - total));
                                                }

                                                break;
                                        }
                                    }
                                }
                            }

                            // The estimate detail is stored per points set, even when the estimate
                            // was missing and the detail is empty.
                            estimateAdjustments[pointsSettings.PointsSetNumber] = detail;
                            Result.AddLine(line);
                        }
                    }

                    foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                    {
                        // Only points-to-points conversions not marked ApplyLater run here; the
                        // rest run in PreCalcFinalResult.
                        if (pointsSettings.PointsToPoints != null && pointsSettings.PointsToPoints.ApplyLater == false)
                        {
                            DoPointsToPoints(pointsSettings);
                        }
                    }

                    foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.MinScoreForSuccess != null)
                        {
                            // The total is read once per set, so the checks below all use the same
                            // figure; a set with no total counts as zero.
                            decimal total =
                                Result.ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0;
                            foreach (PointsSettingsMinScoreForSuccess pointsSettingsMinScoreForSuccess in
                                pointsSettings.MinScoreForSuccess)
                            {
                                // A minimum only applies when its level number equals the count of
                                // level-up punches for this set. For example, with one level-up
                                // punch and a level-1 minimum of 50, a total of 40 fails and a
                                // total of 50 passes.
                                if (pointsSettingsMinScoreForSuccess.LevelNumber ==
                                    minScoreForSuccessLevel[pointsSettings.PointsSetNumber] &&
                                    total < pointsSettingsMinScoreForSuccess.Score)
                                {
                                    ResultLine line = new ResultLine(Result, null, false);
                                    line.DescriptionForNoPunch = "Minimum";
                                    if (!string.IsNullOrEmpty(pointsSettings.Currency))
                                    {
                                        line.DescriptionForNoPunch += " " + pointsSettings.Currency;
                                    }

                                    line.AddNote(Result.course.FormatPoints(total, true,
                                        pointsSettings.PointsSetNumber));
                                    if (!string.IsNullOrEmpty(pointsSettingsMinScoreForSuccess.Label))
                                    {
                                        line.AddNote(pointsSettingsMinScoreForSuccess.Label);
                                    }
                                    else
                                    {
                                        line.AddNote("Failed");
                                    }

                                    ResultDetail detail = new ResultDetail(Result, line);
                                    // Failing the detail marks the entry failed, which
                                    // PreCalcFinalResult later checks for zero-if-fail sets.
                                    detail.Fail();

                                    Result.AddLine(line);
                                }
                            }
                        }
                    }

                    // Multipliers are worked out before the immediate points-to-time pass below,
                    // because DoPointsToTime reads the stored multiplier for the other points set.
                    foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.PointsToTimeMultiplierForOtherPointsSet != null)
                        {
                            decimal? total = Result.ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber);
                            if (total != null)
                            {
                                ResultLine line = new ResultLine(Result, null, false);
                                line.DescriptionForNoPunch = "Multiplier";
                                if (!string.IsNullOrEmpty(pointsSettings.Currency))
                                {
                                    line.DescriptionForNoPunch += " " + pointsSettings.Currency;
                                }
                                // The multiplier is looked up from the configured count ranges
                                // using this set's points total.
                                decimal multiplier =
                                    ResultProcessorContainer.MultiplierControlComponent.GetMultiplierFromRange(
                                        pointsSettings.PointsToTimeMultiplierForOtherPointsSet.MultiplierCountRange,
                                        total.Value);
                                // The multiplier is stored under this set's number, which is the
                                // number that a PointsToTimeWithMultiplerFromOtherPointsSet
                                // setting gives as its OtherPointsSetNumber.
                                pointsToTimeMultiplier[pointsSettings.PointsSetNumber] = multiplier;
                                line.AddNote("Multiplier " + multiplier);

                                // Averaging is tried only if the config asks for it and the team
                                // punched an alliance join control during this result.
                                if (pointsSettings.PointsToTimeMultiplierForOtherPointsSet.AllianceAverage != null &&
                                    joinedAlliance)
                                {
                                    ResultProcessorContainer.AllianceAverageResultComponent
                                        allianceAverageResultComponent =
                                            ResultProcessorContainer.AllianceAverageResultComponent
                                                .AddToAverageCoordinator(Result,
                                                    pointsSettings.PointsToTimeMultiplierForOtherPointsSet
                                                        .AllianceAverage,
                                                    multiplier);
                                    // A null component means the coordinator could not place this
                                    // entry in an alliance, and the team keeps its own multiplier.
                                    if (allianceAverageResultComponent == null)
                                    {
                                        line.AddNote("No alliance!");
                                    }
                                    else
                                    {
                                        line.AddNote("Alliance averaged later");
                                        // When this component is stored, DoPointsToTime defers the
                                        // conversion to the average callback instead of converting
                                        // at once.
                                        pointsToTimeMultiplierAllianceAverage[
                                                pointsSettings.PointsSetNumber] =
                                            allianceAverageResultComponent;
                                    }
                                }

                                Result.AddLine(line);
                            }
                        }
                    }

                    foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                    {
                        // Only conversions not marked ApplyLater run here; the rest run in
                        // PreCalcFinalResult after the zero-if-fail step.
                        if (pointsSettings.PointsToTime != null && pointsSettings.PointsToTime.ApplyLater == false)
                        {
                            DoPointsToTime(pointsSettings);
                        }
                    }

                    // The reset runs after the points-to-time pass, so any conversion above has
                    // already used the negative total.
                    foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.ZeroOverdrawnEnd)
                        {
                            decimal? total = Result.ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber);
                            // Only a negative total is reset; a zero or missing total is left
                            // alone.
                            if (total.HasValue && total.Value < 0)
                            {
                                ResultLine line = new ResultLine(Result, null, false);
                                line.DescriptionForNoPunch = "Reset to zero";
                                ResultDetail detail = new ResultDetail(Result, line);
                                // Adding the negated total brings the set to exactly zero. For
                                // example, a total of -30 gets +30, and all bonus is also lost.
                                detail.AddPoints(pointsSettings.PointsSetNumber, -1 * total.Value);
                                detail.LoseAllBonus();

                                Result.AddLine(line);
                            }
                        }
                    }
                }

                /// <summary>
                /// Runs after AfterAllPunches: it zeroes failed sets first, so that the ApplyLater
                /// conversions that follow see zero for those sets.
                /// </summary>
                public override void PreCalcFinalResult()
                {
                    base.PreCalcFinalResult();
                    ResultDetailTotal total = Result.ResultDetailTotals;
                    // The failed state may come from a minimum-score failure booked in
                    // AfterAllPunches or from any other failed detail.
                    if (total.Failed)
                    {
                        foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                        {
                            if (pointsSettings.ZeroIfFail)
                            {
                                ResultLine line = new ResultLine(Result, null, false);
                                line.DescriptionForNoPunch = "Fail - zero";
                                ResultDetail detail = new ResultDetail(Result, line);
                                // The unary minus applies to the nullable total before the
                                // fallback, so a total of 75 gives -75 and brings the set to zero,
                                // while a missing total adds 0.
                                detail.AddPoints(pointsSettings.PointsSetNumber,
                                    -total.GetPointsTotal(pointsSettings.PointsSetNumber) ??
                                    0);
                                detail.LoseAllBonus();

                                Result.AddLine(line);
                            }
                        }
                    }

                    foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.PointsToPoints != null && pointsSettings.PointsToPoints.ApplyLater)
                        {
                            DoPointsToPoints(pointsSettings);
                        }
                    }

                    // ApplyLater points-to-time runs after ApplyLater points-to-points, so it
                    // converts the totals those conversions left behind.
                    foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.PointsToTime != null && pointsSettings.PointsToTime.ApplyLater)
                        {
                            DoPointsToTime(pointsSettings);
                        }
                    }
                }

                /// <summary>
                /// Runs each configured conversion of one set's points into time, in order, and
                /// several can apply to the same set. Bonus and penalty details go into that set's
                /// list in pointsToTimeConversionBonusPenalty, while ranking and pro-rata
                /// conversions are handed to coordinators that finish them later.
                /// </summary>
                private void DoPointsToTime(PointsSettings pointsSettings)
                {
                    ResultDetailTotal total = Result.ResultDetailTotals;
                    // The bonus-minute conversion is skipped entirely once all bonus has been
                    // lost, and so is a set with no total.
                    if (pointsSettings.PointsToTime.PointsToTimePointsPerBonusMinute != null &&
                        total.LostAllBonus == false)
                    {
                        decimal? points = total.GetPointsTotal(pointsSettings.PointsSetNumber);
                        if (points != null)
                        {
                            ResultLine line = new ResultLine(Result, null, false);
                            line.DescriptionForNoPunch = pointsSettings.PointsToTime.Label;

                            // The points total is shown as a note only when the set's total column
                            // is hidden.
                            PointsToTimePointsPerBonusMinute(line,
                                pointsSettings.PointsToTime.PointsToTimePointsPerBonusMinute,
                                pointsSettings.PointsSetNumber,
                                pointsSettings.HideTotalColumn);

                            Result.AddLine(line);
                        }
                    }

                    // Unlike the bonus conversion, the penalty conversion runs even after all
                    // bonus has been lost.
                    if (pointsSettings.PointsToTime.PointsToTimePointsPerPenaltyMinute != null)
                    {
                        decimal? points = total.GetPointsTotal(pointsSettings.PointsSetNumber);
                        if (points != null)
                        {
                            TimeSpan penalty = TimeSpan.FromSeconds(0);
                            TimeSpan bonus = TimeSpan.FromSeconds(0);
                            // The total is turned into seconds at the configured rate, rounding
                            // halves away from zero. For example, 25 points at 10 points per
                            // penalty minute gives 150 seconds.
                            var penaltySeconds =
                                (int)
                                    Math.Round(
                                        new decimal(60) * total.GetPointsTotal(pointsSettings.PointsSetNumber).Value /
                                        pointsSettings.PointsToTime.PointsToTimePointsPerPenaltyMinute
                                            .PointsPerPenaltyMinute,
                                        MidpointRounding.AwayFromZero);
                            // A positive total is always a penalty.
                            if (total.GetPointsTotal(pointsSettings.PointsSetNumber).Value > 0)
                            {
                                penalty = TimeSpan.FromSeconds(penaltySeconds);
                            }

                            if (total.GetPointsTotal(pointsSettings.PointsSetNumber).Value < 0)
                            {
                                // A negative total gives negative seconds, which are flipped to
                                // positive before the configured handling chooses penalty, bonus
                                // or nothing. For example, -15 points at 10 per minute gives 90
                                // seconds.
                                penaltySeconds *= -1;
                                switch (
                                    pointsSettings.PointsToTime.PointsToTimePointsPerPenaltyMinute
                                        .PointsPerPenaltyIfNegative)
                                {
                                    case PointsPerPenaltyIfNegativeType.None:
                                        break;
                                    case PointsPerPenaltyIfNegativeType.Penalty:
                                        penalty = TimeSpan.FromSeconds(penaltySeconds);
                                        break;
                                    case PointsPerPenaltyIfNegativeType.Bonus:
                                        bonus = TimeSpan.FromSeconds(penaltySeconds);
                                        break;
                                }
                            }

                            // A zero total leaves both times at zero, so no line is added.
                            if (penalty != TimeSpan.Zero)
                            {
                                ResultLine line = new ResultLine(Result, null, false);
                                line.DescriptionForNoPunch = pointsSettings.PointsToTime.Label;
                                ResultDetail detail = new ResultDetail(Result, line);
                                detail.AddPenaltyTime(penalty);

                                Result.AddLine(line);

                                // Each time detail is collected under its points set.
                                pointsToTimeConversionBonusPenalty[pointsSettings.PointsSetNumber
                                    ].Add(detail);
                            }

                            if (bonus != TimeSpan.Zero)
                            {
                                ResultLine line = new ResultLine(Result, null, false);
                                line.DescriptionForNoPunch = pointsSettings.PointsToTime.Label;
                                ResultDetail detail = new ResultDetail(Result, line);
                                detail.AddBonusTime(bonus);

                                Result.AddLine(line);

                                pointsToTimeConversionBonusPenalty[pointsSettings.PointsSetNumber
                                    ].Add(detail);
                            }
                        }
                    }

                    // The range component adds its own result lines for the set's total, treating
                    // a missing total as zero, and its detail joins the same per-set list.
                    if (pointsSettings.PointsToTime.BonusPenaltyRange != null && pointsSettings.PointsToTime.BonusPenaltyRange.Length > 0)
                    {
                        List<ResultDetailBase> bonusPenaltyRangeDetails =
                            pointsToTimeConversionBonusPenalty[pointsSettings.PointsSetNumber];

                        bonusPenaltyRangeDetails.Add(bonusPenaltyRangeComponent.AddRangeResultLines(Result, pointsSettings.PointsToTime.BonusPenaltyRange,
                                                                    total.GetPointsTotal(
                                                                        pointsSettings.PointsSetNumber) ?? 0,
                                                                    pointsSettings.PointsToTime.Label));
                    }

                    // Ranking needs every entry's total, so this only registers with the ranking
                    // coordinator and leaves a placeholder line.
                    if (pointsSettings.PointsToTime.RankingPoints != null)
                    {
                        ResultLine line = new ResultLine(Result, null, false);
                        line.DescriptionForNoPunch = pointsSettings.PointsToTime.Label;
                        line.AddNote("Ranked later");
                        Result.AddLine(line);
                        pointsToTimeRankingComponent[pointsSettings.PointsSetNumber ] =
                            RankingPointsResultComponent.AddToRankingCoordinator(Result,
                                pointsSettings.PointsToTime.Label,
                                pointsSettings.PointsToTime.RankingPoints,
                                total.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0);
                    }

                    if (pointsSettings.PointsToTime.ProRataPointsToTime != null)
                    {
                        ResultLine line = new ResultLine(Result, null, false);
                        line.DescriptionForNoPunch = pointsSettings.PointsToTime.Label;
                        // The over-max penalty applies only when it is configured, a maximum time
                        // is set, and the entry has a finish time later than that maximum. In
                        // every other case the pro-rata checks below are used.
                        if (pointsSettings.PointsToTime.ProRataPointsToTime.OverMaxPenalty != null &&
                            Result.course.ComplexScoringConfig.RalriTroSettings != null &&
                            Result.course.ComplexScoringConfig.RalriTroSettings.Max != null &&
                            Result.finishTime != null &&
                            Result.finishTime.Value >
                            Result.course.ComplexScoringConfig.RalriTroSettings.Max.Value)
                        {
                            ResultDetail detail = new ResultDetail(Result, line);
                            detail.AddPenaltyTime(pointsSettings.PointsToTime.ProRataPointsToTime.OverMaxPenalty.Value);
                            line.AddNote("Over max");
                        }
                        else
                        {
                            // A team that scored zero or less gets the fixed no-points penalty
                            // instead of a pro-rata share, but only when that penalty is
                            // configured.
                            if (pointsSettings.PointsToTime.ProRataPointsToTime.NoPointsPenalty != null &&
                                (total.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0) <= 0)
                            {
                                ResultDetail detail = new ResultDetail(Result, line);
                                detail.AddPenaltyTime(pointsSettings.PointsToTime.ProRataPointsToTime
                                    .NoPointsPenalty.Value);
                                line.AddNote("Nothing scored");
                            }
                            else
                            {

                                // The component that does the pro-rata calculation is stored per
                                // points set, and the actual time is worked out later across all
                                // entries.
                                proRataPointsToTimeResultComponent[pointsSettings.PointsSetNumber] =
                                    ResultProcessorContainer.ProRataPointsToTimeResultComponent.AddToProRataCalculator(Result,
                                        pointsSettings.PointsToTime.Label,
                                        pointsSettings.PointsToTime.ProRataPointsToTime,
                                        total.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0);

                                line.AddNote("Pro-rata done later");
                            }
                        }

                        // The line is added on all three paths, including the deferred one.
                        Result.AddLine(line);
                    }

                    if (pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus != null)
                    {
                        TimeSpan? loseAllAt = null;
                        // Without LoseAllAt, null is passed and no lose-all time applies.
                        if (pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus.LoseAllAt != null)
                        {
                            loseAllAt =
                                pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus
                                    .LoseAllAt.Value;
                        }

                        // The points to send are worked out first and then handed to the
                        // distribution calculator, which stores its component per points set.
                        decimal totalPoints =
                            ProRataPointsDistributeBonusResultComponent.CalculatePointsToSend(Result, 
                                pointsSettings.PointsToTime.Label,
                                pointsSettings.PointsSetNumber,
                                loseAllAt);

                        proRataPointsToTimeDistributeBonusResultComponent[
                                pointsSettings.PointsSetNumber
                                ] =
                            ProRataPointsToTimeDistributeBonusResultComponent.AddToProRataCalculator(Result,
                                pointsSettings.PointsToTime.Label,
                                pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus, totalPoints);
                    }

                    // This conversion scales the set's points by a multiplier taken from a
                    // different points set. It depends on the multiplier pass in AfterAllPunches,
                    // so it only finds a multiplier when that pass has stored one for the other
                    // set.
                    if (pointsSettings.PointsToTime.PointsToTimeWithMultiplerFromOtherPointsSet != null)
                    {
                        decimal? points = total.GetPointsTotal(pointsSettings.PointsSetNumber);
                        if (points != null)
                        {
                            ResultLine line = new ResultLine(Result, null, false);
                            line.DescriptionForNoPunch = pointsSettings.PointsToTime.Label;
                            line.AddNote(Result.course.FormatPoints(points.Value, true,
                                pointsSettings.PointsSetNumber));
                            decimal? multiplier =
                                pointsToTimeMultiplier[
                                    pointsSettings.PointsToTime.PointsToTimeWithMultiplerFromOtherPointsSet
                                        .OtherPointsSetNumber];
                            // With no stored multiplier the method ends here, and this line is not
                            // added to the result.
                            if (multiplier == null)
                            {
                                line.AddNote("No multipler");
                                return;
                            }
                            else
                            {
                                AllianceAverageResultComponent allianceAverageResultComponent = 
                                    pointsToTimeMultiplierAllianceAverage[
                                        pointsSettings.PointsToTime.PointsToTimeWithMultiplerFromOtherPointsSet
                                            .OtherPointsSetNumber];
                                // Without an alliance average the conversion happens now, with no
                                // further note, since the points note is already on the line.
                                if (allianceAverageResultComponent == null)
                                {
                                    PointsToTimePointsPerBonusMinute(line,
                                        pointsSettings.PointsToTime
                                            .PointsToTimeWithMultiplerFromOtherPointsSet
                                            .PointsToTimePointsPerBonusMinute,
                                        pointsSettings.PointsSetNumber,
                                        false,
                                        multiplier);
                                }
                                else
                                {
                                    // The callback runs when the alliance average is applied. It
                                    // writes a new line of its own and uses whichever is larger,
                                    // the team's multiplier or the average. For example, a
                                    // multiplier of 1.2 against an average of 1.5 uses 1.5.
                                    allianceAverageResultComponent.AddApplyAverage( average =>
                                    {
                                        ResultLine averageLine = new ResultLine(Result, null, false);
                                        decimal averageMultiplier = multiplier.Value;
                                        if (average > averageMultiplier)
                                        {
                                            averageMultiplier = average;
                                        }

                                        PointsToTimePointsPerBonusMinute(averageLine,
                                            pointsSettings.PointsToTime
                                                .PointsToTimeWithMultiplerFromOtherPointsSet
                                                .PointsToTimePointsPerBonusMinute,
                                            pointsSettings.PointsSetNumber,
                                            false,
                                            averageMultiplier);

                                        Result.AddLine(averageLine);
                                    });

                                }
                            }

                            // The line holding the points note is added whether the conversion
                            // happened now or was deferred.
                            Result.AddLine(line);
                        }
                    }
                }

                /// <summary>
                /// Converts a set's points total, optionally scaled, into bonus time on the given
                /// line and collects the detail under that set. The caller must make sure the set
                /// has a total, because the value is read without a null check.
                /// </summary>
                private void PointsToTimePointsPerBonusMinute(ResultLine line,
                    PointsToTimePointsPerBonusMinute pointsToTimePointsPerBonusMinute,
                    int pointsSetNumber,
                    bool showNote,
                    decimal? multiplier = null)
                {
                    decimal points = Result.ResultDetailTotals.GetPointsTotal(pointsSetNumber).Value;
                    if (multiplier != null)
                    {
                        // The multiplier scales the points before conversion, so 40 points with a
                        // multiplier of 1.5 convert as 60.
                        points *= multiplier.Value;
                    }

                    if (showNote)
                    {
                        line.AddNote(Result.course.FormatPoints(points, true, pointsSetNumber));
                    }

                    // Seconds are computed as 60 times the points divided by the rate, rounding
                    // halves away from zero. For example, 25 points at 10 per bonus minute gives
                    // 150 seconds, and a negative total gives a negative bonus.
                    var bonusSeconds =
                        (int)
                            Math.Round(
                                new decimal(60) * points /
                                pointsToTimePointsPerBonusMinute.PointsPerBonusMinute,
                                MidpointRounding.AwayFromZero);
                    TimeSpan bonus = TimeSpan.FromSeconds(bonusSeconds);
                    ResultDetail detail = new ResultDetail(Result, line);
                    detail.AddBonusTime(bonus);
                    // Every bonus from this method is added to the per-set detail list, the same
                    // one that holds the penalty and range details from DoPointsToTime.
                    pointsToTimeConversionBonusPenalty[pointsSetNumber].Add(
                        detail);
                }
            }
        }
    }
}
