/*
 * Scores a competitor's result from points instead of time alone. ProcessPunch runs per valid
 * split and, for each scoring rule on the punched control, passes the split to a helper component,
 * moves points between points sets, sets the alliance flag and counts level-up controls.
 * AfterAllPunches and then AfterAllPunches2 turn the point totals into adjustment splits in a
 * fixed order: estimates, points-to-points, minimum-score failures, multipliers, points-to-time
 * and overdrawn zeroing, each split by ApplyLater into the first or second pass. The per-set
 * dictionaries filled in one step are read by later steps, so that order matters.
 */
namespace GaldaVio.SiTimingBase
{
    using System;
    using System.Linq;
    using GaldaVio.SiTimingBase.ComplexScoringConfig;

    using GaldaVio.SiTimingBase.ManualValue;

    /// <summary>
    /// Calculates results based on the punches and the course.
    /// </summary>
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class PointsBasedResultProcessor : ResultProcessorBase
            {
                #region Public Methods and Operators

                /// <summary>
                /// Process a punch (basically calculate points and bonus/penalty for it).
                /// </summary>
                /// <param name="split">
                /// The split to which the punch belongs
                /// </param>
                public override void ProcessPunch(SplitWorking split)
                {
                    // Invalid splits add nothing, so none of the rules below see them and the
                    // level-up counter is not raised for them.
                    if (split.Invalid)
                    {
                        return;
                    }

                    // Calculate multipler    
                    this.multiplierControlComponent.ProcessPunch(split, split.PunchTime());

                    // Each scoring block below is optional and checked for null on its own, so one
                    // control can carry several kinds of rule at once.
                    if (split.CourseControl.ComplexScoringConfig.PrePointRegister != null)
                    {
                        foreach (PrePointRegister prePointRegister in split.CourseControl.ComplexScoringConfig.PrePointRegister)
                        {
                            // Every PrePointRegister entry is registered with the split's punch
                            // competitors and the earliest and latest punch times.
                            this.prePointResultComponent.RegsiterPrePoint(prePointRegister, split.PunchCompetitors, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max));
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.PointsControl != null)
                    {
                        foreach (PointsControl pointsControl in split.CourseControl.ComplexScoringConfig.PointsControl)
                        {
                            // Each PointsControl entry is processed separately, so a control
                            // listing several entries scores each of them.
                            pointsControlComponent.ProcessPunch(split, pointsControl);
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.ManualPointsControl != null)
                    {
                        // The whole ManualPointsControl setting goes to the component in one call;
                        // it is not looped over here.
                        this.manualPointsControlComponent.ProcessPunch(split, split.CourseControl.ComplexScoringConfig.ManualPointsControl);
                    }

                    // A points transfer moves the running total of one points set into another,
                    // reshaped by any matching ranges, a cap and an optional multiplier.
                    if (split.CourseControl.ComplexScoringConfig.PointsTransferControl != null)
                    {
                        // The total is read from the split's own ResultDetailTotals. If that set
                        // has no total yet, nothing is transferred.
                        decimal? totalPointsForSet = split.ResultDetailTotals.GetPointsTotal(split.CourseControl.ComplexScoringConfig.PointsTransferControl.PointsSetFrom);
                        if (totalPointsForSet.HasValue)
                        {
                            // Two amounts are tracked: pointsToTransfer is what leaves
                            // PointsSetFrom and adjustedPointsToTransfer is what reaches
                            // PointsSetTo. Both start as the full total.
                            decimal? pointsToTransfer = totalPointsForSet;
                            decimal? adjustedPointsToTransfer = totalPointsForSet;

                            if (split.CourseControl.ComplexScoringConfig.PointsTransferControl.Range != null)
                            {
                                // Every range whose bounds contain the total is applied, not only
                                // the first, so overlapping ranges can each cap and each add a
                                // bonus or penalty.
                                foreach (PointsTransferControlRange pointsTransferControlRange in split.CourseControl.ComplexScoringConfig.PointsTransferControl.Range)
                                {
                                    // Both bounds are inclusive. A total equal to PointsMin or
                                    // PointsMax still matches, and a missing bound is treated as
                                    // open.
                                    if (pointsTransferControlRange.PointsMin != null && pointsTransferControlRange.PointsMin.Value > totalPointsForSet.Value)
                                    {
                                        continue;
                                    }

                                    if (pointsTransferControlRange.PointsMax != null && pointsTransferControlRange.PointsMax.Value < totalPointsForSet.Value)
                                    {
                                        continue;
                                    }

                                    if (pointsTransferControlRange.Cap != null)
                                    {
                                        // The cap is compared with the original total, not with an
                                        // amount an earlier range has already capped.
                                        if (totalPointsForSet.Value > pointsTransferControlRange.Cap.CapPoints)
                                        {
                                            // Example: a total of 150 with CapPoints 120 sends
                                            // only 120 to the target set. Without KeepExcess all
                                            // 150 is still taken from the source set, so the 30
                                            // above the cap is lost.
                                            adjustedPointsToTransfer = pointsTransferControlRange.Cap.CapPoints;

                                            if (pointsTransferControlRange.Cap.KeepExcess)
                                            {
                                                // With KeepExcess only the capped 120 leaves the
                                                // source set, so the 30 over the cap stays in
                                                // PointsSetFrom.
                                                pointsToTransfer = adjustedPointsToTransfer;
                                            }
                                        }
                                    }

                                    if (pointsTransferControlRange.BonusPenaltyTimeOrPoints != null)
                                    {
                                        // A matching range can also award a time or points bonus
                                        // or penalty through the shared component. This happens
                                        // whether or not the cap applied.
                                        this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, pointsTransferControlRange.BonusPenaltyTimeOrPoints);
                                    }
                                }
                            }

                            // The source set is debited before the target is credited. Both go
                            // through details built on this same split.
                            if (pointsToTransfer.HasValue)
                            {
                                ResultDetail thisDetail = new ResultDetail(split);
                                thisDetail.SubtractPoints(split.CourseControl.ComplexScoringConfig.PointsTransferControl.PointsSetFrom, pointsToTransfer.Value);
                            }

                            if (adjustedPointsToTransfer.HasValue)
                            {
                                // The multiplier scales only what the target receives. Example:
                                // 120 capped points with multiplier 2 adds 240 to PointsSetTo,
                                // while the source still loses 120 or 150.
                                if (split.CourseControl.ComplexScoringConfig.PointsTransferControl.Multiplier != null)
                                {
                                    adjustedPointsToTransfer = adjustedPointsToTransfer.Value * split.CourseControl.ComplexScoringConfig.PointsTransferControl.Multiplier.Value;
                                }

                                ResultDetail thisDetail = new ResultDetail(split);
                                thisDetail.AddPoints(split.CourseControl.ComplexScoringConfig.PointsTransferControl.PointsSetTo, adjustedPointsToTransfer.Value);
                            }
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.ElectronicEstimateControl != null)
                    {
                        // Electronic estimate controls are handed to their own component with this
                        // control's configuration.
                        this.electronicEstimateResultComponent.ProcessPunch(split, split.CourseControl.ComplexScoringConfig.ElectronicEstimateControl);
                    }

                    if (split.CourseControl.ComplexScoringConfig.AllianceJoinControl != null)
                    {
                        // Punching any alliance-join control sets this flag. Nothing here clears
                        // it, and it decides later whether a points-to-time multiplier is sent for
                        // alliance averaging.
                        this.joinedAlliance = true;
                    }

                    if (split.CourseControl.ComplexScoringConfig.PointsSetMinScoreUpLevelControl != null)
                    {
                        // Counts the level-up controls punched for the named points set.
                        // AfterAllPunches compares this count with each MinScoreForSuccess
                        // LevelNumber to pick which minimum applies.
                        this.minScoreForSuccessLevel[split.CourseControl.ComplexScoringConfig.PointsSetMinScoreUpLevelControl.PointsSetNumber]++;
                    }
                }

                /// <summary>
                /// Run any processing required after all the punches have been given.
                /// </summary>
                /// <param name="getSplitTotal">
                /// Method to retrieve the total split working
                /// </param>
                /// <param name="createSplitForAdjustment">
                /// Method to create a new split, if required.
                /// </param>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    // The base class work runs before any of the points adjustments below.
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    // do estimates first
                    foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        // Only points sets with an estimate configured get an estimate split. Its
                        // adjustment is stored in estimateAdjustments under the set number.
                        if (pointsSettings.PointsEstimate != null)
                        {
                            createSplitForAdjustment(
                                Result, 
                                pointsSettings.PointsEstimate.Description, 
                                false, 
                                split =>
                                    {
                                        // The detail is created before the missing-estimate check,
                                        // so even a split with no estimate stores a detail, with
                                        // no points added.
                                        ResultDetail thisDetail = new ResultDetail(split);

                                        // The estimate is a manual value typed in for the entry.
                                        // Any value that is not a ManualValueDecimal counts as
                                        // missing.
                                        ManualValueDecimal estimateVal =
                                            Result.Entry.GetManualValue(pointsSettings.PointsEstimate.EstimateFieldName) as ManualValueDecimal;

                                        if (estimateVal == null)
                                        {
                                            split.AddNote("Estimate missing");
                                            this.estimateAdjustments[pointsSettings.PointsSetNumber] = thisDetail;
                                            return;
                                        }

                                        split.AddNote(Result.CourseVariant.Course.FormatPoints(estimateVal.Value, true, pointsSettings));

                                        // Actual points come from the overall total, not from this
                                        // new split. A set with no total counts as 0.
                                        decimal actualPoints = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0;

                                        // Percentage difference of estimate from actual. Example:
                                        // estimate 110, actual 100 gives 100 × (1.1 − 1) = 10.
                                        // With actual 0 the double division gives infinity or NaN
                                        // instead of throwing, so bands with finite limits do not
                                        // match.
                                        double percentDiff = 100 * ((double)estimateVal.Value / (double)actualPoints - 1);

                                        // Every band whose inclusive PercentFrom..PercentTo range
                                        // holds the difference is applied, so overlapping bands
                                        // stack their adjustments on the same detail.
                                        foreach (PointsEstimateBand estimateBand in pointsSettings.PointsEstimate.PointsEstimateBand)
                                        {
                                            if (percentDiff >= estimateBand.PercentFrom && percentDiff <= estimateBand.PercentTo)
                                            {
                                                switch (estimateBand.Action)
                                                {
                                                    case PointsEstimateAction.AddDifference:
                                                        // Adds the absolute gap whichever side the estimate
                                                        // falls. With 110 against 100, 10 points are added.
                                                        thisDetail.AddPoints(
                                                            pointsSettings.PointsSetNumber,
                                                            System.Math.Abs(
                                                                    estimateVal.Value
                                                                    - actualPoints));
                                                        break;
                                                        
                                                    case PointsEstimateAction.SubtractDifference:
                                                        // Takes off the absolute gap whichever side the
                                                        // estimate falls. With 110 against 100, 10 points
                                                        // are removed.
                                                        thisDetail.SubtractPoints(
                                                            pointsSettings.PointsSetNumber,
                                                            System.Math.Abs(
                                                                    estimateVal.Value
                                                                    - actualPoints));
                                                        break;
                                                        
                                                    // Moves the total onto the estimate. Actual 100 and
                                                    // estimate 110 adds 10, and actual 120 and estimate
                                                    // 110 subtracts 10, so the set ends equal to the
                                                    // estimate.
                                                    case PointsEstimateAction.EstimateBecomesActual:
                                                        if (actualPoints > estimateVal.Value)
                                                        {
                                                            thisDetail.SubtractPoints(pointsSettings.PointsSetNumber, System.Math.Abs(estimateVal.Value - actualPoints));
                                                        }
                                                        else
                                                        {
                                                            thisDetail.AddPoints(pointsSettings.PointsSetNumber, System.Math.Abs(estimateVal.Value - actualPoints));
                                                        }
                                                        ;break;
                                                }
                                            }
                                        }
                                        
                                        // Stored under the set number, replacing any earlier
                                        // detail for that set.
                                        this.estimateAdjustments[pointsSettings.PointsSetNumber] = thisDetail;
                                    });
                        }
                    }

                    foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        // Points-to-points marked ApplyLater is skipped here and runs in
                        // AfterAllPunches2 instead.
                        if(pointsSettings.PointsToPoints != null && !pointsSettings.PointsToPoints.ApplyLater)
                        {
                            DoPointsToPoints(getSplitTotal, createSplitForAdjustment, pointsSettings);
                        }

                    }

                    foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.MinScoreForSuccess != null)
                        {
                            // The total is read once, before the loop, and captured by the
                            // adjustment lambda below. The note shows the score that was checked.
                            decimal pointsThisSet = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0;

                            foreach (PointsSettingsMinScoreForSuccess minScoreForSuccess in pointsSettings.MinScoreForSuccess)
                            {
                                // Only the minimum whose LevelNumber equals the number of level-up
                                // controls punched for this set is checked. Example: one level-up
                                // punch selects LevelNumber 1.
                                if(minScoreForSuccess.LevelNumber != this.minScoreForSuccessLevel[pointsSettings.PointsSetNumber])
                                {
                                    continue;
                                }

                                // Reaching the score exactly is a pass. Example: score 50 with 50
                                // points passes, and 49 points adds a failing split.
                                if(pointsThisSet >= minScoreForSuccess.Score)
                                {
                                    continue;
                                }

                                // The split description is "Minimum", plus the set's currency when
                                // one is configured.
                                string description = "Minimum";
                                if (!string.IsNullOrEmpty(pointsSettings.Currency))
                                {
                                    description += " " + pointsSettings.Currency;
                                }

                                createSplitForAdjustment(
                                    Result,
                                    description,
                                    false,
                                    split =>
                                    {
                                        split.AddNote(Result.CourseVariant.Course.FormatPoints(pointsThisSet, true, pointsSettings));
                                        // Failed to reach minimum score, so add a fail
                                        split.AddNote(!string.IsNullOrEmpty(minScoreForSuccess.Label) ? minScoreForSuccess.Label : "Failed");
                                        ResultDetail thisDetail = new ResultDetail(split);
                                        // Marks the result as failed. AfterAllPunches2 reads the
                                        // failed state to zero sets that have ZeroIfFail.
                                        thisDetail.Fail();
                                    });
                            }
                        }
                    }


                    foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.PointsToTimeMultiplierForOtherPointsSet != null)
                        {
                            const string Description = "Multiplier";

                            // The multiplier comes from this set's final total. A set with no
                            // total gets no multiplier split.
                            decimal? finalScore = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber);
                            if (finalScore.HasValue)
                            {
                                string description = Description;
                                if (!string.IsNullOrEmpty(pointsSettings.Currency))
                                {
                                    description += " " + pointsSettings.Currency;
                                }

                                createSplitForAdjustment(
                                    Result,
                                    description,
                                    false,
                                    split =>
                                        {
                                            // The multiplier is looked up from the configured
                                            // count ranges using the captured final score.
                                            decimal multiplier = ResultProcessorContainerComplex.MultiplierControlComponent.GetMultiplierFromRange(
                                                pointsSettings.PointsToTimeMultiplierForOtherPointsSet.MultiplierCountRange, finalScore.Value);
                                            
                                            // Stored under this settings' own set number.
                                            // DoPointsToTime later reads it under the number of
                                            // the settings being converted, and an alliance
                                            // average can replace it there.
                                            this.pointsToTimeMultiplier[pointsSettings.PointsSetNumber] = multiplier;
                                            split.AddNote("Multiplier " + multiplier);

                                            // Alliance averaging happens only when it is
                                            // configured and the competitor punched an
                                            // alliance-join control during ProcessPunch.
                                            if (pointsSettings.PointsToTimeMultiplierForOtherPointsSet.AllianceAverage != null && joinedAlliance)
                                            {
                                                AllianceAverageResultComponent allianceAverageComponent = AllianceAverageResultComponent.AddToAverageCoordinator(
                                                    Result, pointsSettings.PointsToTimeMultiplierForOtherPointsSet.AllianceAverage, multiplier);
                                                
                                                // With no coordinator returned, the note is added
                                                // and no component is stored, so DoPointsToTime
                                                // keeps the plain multiplier.
                                                if (allianceAverageComponent == null)
                                                {
                                                    split.AddNote("No alliance!");
                                                    return;
                                                }

                                                split.AddNote("Alliance averaged later");

                                                // The component is kept so DoPointsToTime can
                                                // replace the multiplier with the alliance average
                                                // once it is known.
                                                this.pointsToTimeMultiplierAllianceAverage[pointsSettings.PointsSetNumber] = allianceAverageComponent;
                                            }
                                        });
                            }
                        }                        
                    }

                    foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        // Conversions without ApplyLater run here, after the estimate,
                        // minimum-score and multiplier steps above have settled the totals they
                        // read.
                        if (pointsSettings.PointsToTime != null && !pointsSettings.PointsToTime.ApplyLater)
                        {
                            this.DoPointsToTime(getSplitTotal, createSplitForAdjustment, pointsSettings);
                        }
                    }


                    // do zero overdrawn after all other time conversion, as no point converting them if will zero out
                    foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        // Zero-overdrawn without ApplyLater runs last in this pass, after the time
                        // conversions.
                        if(pointsSettings.ZeroOverdrawnEnd != null && !pointsSettings.ZeroOverdrawnEnd.ApplyLater)
                        {
                            this.DoZeroOverdrawnEnd(getSplitTotal, createSplitForAdjustment, pointsSettings);
                        }
                    }
                }

                /// <summary>
                /// Second pass, run after AfterAllPunches. It applies failure zeroing and then
                /// every ApplyLater step: points-to-points, then zero-overdrawn, then
                /// points-to-time.
                /// </summary>
                public override void AfterAllPunches2(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches2(getSplitTotal, createSplitForAdjustment);

                    // The failed state here includes failures added by the minimum-score splits in
                    // AfterAllPunches.
                    if (getSplitTotal().ResultDetailTotals.Failed)
                    {
                        // set all points to zero if failed and no bonus, so that do not get any more bonus conversion
                        foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                        {
                            if (pointsSettings.ZeroIfFail)
                            {
                                createSplitForAdjustment(Result, "Fail - zero", false,
                                    split =>
                                    {
                                        ResultDetail thisDetail = new ResultDetail(split);

                                        // Adds the negative of the current total, bringing the set
                                        // to zero. Example: 75 points adds −75, and a missing
                                        // total adds 0.
                                        thisDetail.AddPoints(pointsSettings.PointsSetNumber,
                                            -1 * (getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0));

                                        // Losing all bonus also stops the points-per-bonus-minute
                                        // conversion in DoPointsToTime, which checks LostAllBonus.
                                        thisDetail.LoseAllBonus();
                                    });
                            }
                        }
                    }


                    // do points to points last as it has to be the result of all the other points
                    // do zero overdrawn last so that points adjust may cause it go negative
                    foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        // Deferred points-to-points runs before the deferred zeroing and time
                        // conversion, so those steps see its changes.
                        if (pointsSettings.PointsToPoints != null && pointsSettings.PointsToPoints.ApplyLater)
                        {
                            this.DoPointsToPoints(getSplitTotal, createSplitForAdjustment, pointsSettings);
                        }
                    }

                    // do zero overdrawn first
                    foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.ZeroOverdrawnEnd != null && pointsSettings.ZeroOverdrawnEnd.ApplyLater)
                        {
                            this.DoZeroOverdrawnEnd(getSplitTotal, createSplitForAdjustment, pointsSettings);
                        }
                    }

                    // do time adjust
                    foreach (PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        // Deferred time conversion runs last, after zeroing, so a zeroed set
                        // converts to no time.
                        if (pointsSettings.PointsToTime != null && pointsSettings.PointsToTime.ApplyLater)
                        {
                            this.DoPointsToTime(getSplitTotal, createSplitForAdjustment, pointsSettings);
                        }
                    }
                }

                /// <summary>
                /// Applies each configured points-to-time method for one set. The methods are
                /// independent ifs, so several can add splits for the same set. Some register with
                /// coordinators that finish the work after all results are in.
                /// </summary>
                private void DoPointsToTime(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment, PointsSettings pointsSettings)
                {
                    // Per-minute bonus is skipped entirely once the result has lost all bonus, for
                    // example after ZeroIfFail.
                    if (pointsSettings.PointsToTime.PointsToTimePointsPerBonusMinute != null && !getSplitTotal().ResultDetailTotals.LostAllBonus)
                    {
                        decimal? finalScore = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber);

                        if (finalScore.HasValue)
                        {
                            // Every band whose inclusive PointsFrom..PointsTo range holds the
                            // total adds its own bonus split. A missing bound is open.
                            foreach (PointsToTimePointsPerBonusMinute pointsToTimePointsPerBonusMinute in pointsSettings.PointsToTime.PointsToTimePointsPerBonusMinute)
                            {
                                bool include = true;
                                // The "is decimal" test is true only when the nullable bound has a
                                // value.
                                if (pointsToTimePointsPerBonusMinute.PointsFrom is decimal)
                                {
                                    decimal points = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber).Value;
                                    if (points < pointsToTimePointsPerBonusMinute.PointsFrom.Value)
                                    {
                                        include = false;
                                    }
                                }

                                if (pointsToTimePointsPerBonusMinute.PointsTo is decimal)
                                {
                                    decimal points = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber).Value;
                                    if (points > pointsToTimePointsPerBonusMinute.PointsTo.Value)
                                    {
                                        include = false;
                                    }
                                }

                                if (include)
                                {
                                    createSplitForAdjustment(
                                        Result,
                                        pointsSettings.PointsToTime.Label,
                                        false,
                                        delegate(SplitWorking split)
                                        {
                                            // The note is shown, and no multiplier is passed, so
                                            // the raw set total is converted at this band's rate.
                                            PointsToTimePointsPerBonusMinute(
                                                split,
                                                pointsToTimePointsPerBonusMinute,
                                                pointsSettings,
                                                true);
                                        });
                                }
                            }
                        }
                    }

                    // The range component may or may not create a split. Whatever it returns is
                    // added to this set's list of conversion bonuses and penalties.
                    if (pointsSettings.PointsToTime.BonusPenaltyRange != null && pointsSettings.PointsToTime.BonusPenaltyRange.Length > 0)
                    {
                        this.pointsToTimeConversionBonusPenalty[pointsSettings.PointsSetNumber].Add(
                            bonusPenaltyRangeComponent.AddRangeCreateSplitIfNeeded(
                                Result,
                                createSplitForAdjustment,
                                pointsSettings.PointsToTime.BonusPenaltyRange,
                                getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0,
                                pointsSettings.PointsToTime.Label));
                    }

                    // Ranking needs every result, so only a placeholder split is added now. The
                    // total, RankingNo, LowestWins and bonus time go to the ranking coordinator.
                    if (pointsSettings.PointsToTime.PointsToTimeRanking != null)
                    {
                        createSplitForAdjustment(Result, pointsSettings.PointsToTime.Label, false, split => split.AddNote("Ranked later"));
                        this.pointsToTimeRankingComponent[pointsSettings.PointsSetNumber] = RankingPointsToTimeResultComponent.AddToRankingCoordinator(
                            Result,
                            pointsSettings.PointsToTime.Label,
                            pointsSettings.PointsToTime.PointsToTimeRanking.RankingNo,
                            pointsSettings.LowestWins,
                            pointsSettings.PointsToTime.PointsToTimeRanking.RankingBonusTime,
                            getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0);
                    }

                    if (pointsSettings.PointsToTime.ProRataPointsToTime != null)
                    {
                        // Pro-rata decides penalties or joins the calculator inside the new
                        // split's delegate.
                        createSplitForAdjustment(
                            Result,
                            pointsSettings.PointsToTime.Label,
                            false,
                            split => this.DoProrataCalculation(split, getSplitTotal, pointsSettings));
                    }

                    if (pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus != null)
                    {
                        // LoseAllAt stays null unless the setting has a value.
                        TimeSpan? loseAllAt = null;
                        if (pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus.LoseAllAt is TimeSpan)
                        {
                            loseAllAt = pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus.LoseAllAt.Value;
                        }

                        // The points to send are worked out first. They are then registered with
                        // the distribute-bonus calculator along with whether this result has
                        // already lost all bonus.
                        decimal pointsToSend = ProRataPointsDistributeBonusResultComponent.CalculatePointsToSend(
                            Result, getSplitTotal, createSplitForAdjustment, pointsSettings.PointsToTime.Label, pointsSettings.PointsSetNumber, loseAllAt);
                        this.proRataPointsToTimeDistributeBonusResultComponent[pointsSettings.PointsSetNumber] = ProRataPointsToTimeDistributeBonusResultComponent.AddToProRataCalculator(
                            Result,
                            pointsSettings.PointsToTime.Label,
                            pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus,
                            pointsToSend,
                            getSplitTotal().ResultDetailTotals.LostAllBonus);
                    }

                    if (pointsSettings.PointsToTime.PointsToTimeWithMultiplierFromOtherPointsSet != null)
                    {
                        // Only sets with a total get a multiplied conversion split.
                        decimal? total = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber);

                        if (total.HasValue)
                        {
                            createSplitForAdjustment(
                                Result,
                                pointsSettings.PointsToTime.Label,
                                false,
                                delegate(SplitWorking split)
                                    {
                                        // When an alliance average was registered for this set, it
                                        // replaces the stored multiplier.
                                        if (this.pointsToTimeMultiplierAllianceAverage.ContainsKey(pointsSettings.PointsSetNumber))
                                        {
                                            AllianceAverageResultComponent allianceAverageComponent =
                                                pointsToTimeMultiplierAllianceAverage[pointsSettings.PointsSetNumber];
                                            // Without an average the note is added and no time is
                                            // converted for this set.
                                            if (!allianceAverageComponent.Average.HasValue)
                                            {
                                                split.AddNote("No alliance!");
                                                return;
                                            }

                                            this.pointsToTimeMultiplier[pointsSettings.PointsSetNumber] = allianceAverageComponent.Average.Value;
                                        }

                                        // The multiplier must be present and non-null. Otherwise
                                        // only a note is added and no time is converted.
                                        if (this.pointsToTimeMultiplier.ContainsKey(pointsSettings.PointsSetNumber) && this.pointsToTimeMultiplier[
                                            pointsSettings.PointsSetNumber].HasValue)
                                        {
                                            // Uses the multiplier's own PointsPerBonusMinute band.
                                            // Example: 40 points, multiplier 1.5 and 10 points per
                                            // minute give 60 × 60 / 10 = 360 seconds.
                                            this.PointsToTimePointsPerBonusMinute(
                                                split, 
                                                pointsSettings.PointsToTime.PointsToTimeWithMultiplierFromOtherPointsSet.PointsToTimePointsPerBonusMinute,
                                                pointsSettings,
                                                true,
                                                this.pointsToTimeMultiplier[pointsSettings.PointsSetNumber]);
                                        }
                                        else
                                        {
                                            split.AddNote("Multiplier not set");
                                        }
                                    });
                        }
                    }
                }

                /// <summary>
                /// Finishing past the maximum time, or scoring nothing, gives the fixed penalty;
                /// otherwise the points join the pro-rata calculation, which the coordinator does
                /// once every result is in.
                /// </summary>
                private void DoProrataCalculation(SplitWorking split, GetSplitTotalDelegate getSplitTotal, PointsSettings pointsSettings)
                {
                    // Reads the current total, with a missing total counted as 0.
                    ProRataPointsToTime proRata = pointsSettings.PointsToTime.ProRataPointsToTime;
                    RalriTroSettings ralriTroSettings = Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings;
                    decimal points = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0;

                    // The over-max check comes first. A finish after the maximum time gets
                    // OverMaxPenalty even when points were scored, and the no-points penalty is
                    // then not applied.
                    if (proRata.OverMaxPenalty != null && ralriTroSettings != null && ralriTroSettings.Max != null &&
                        getSplitTotal().FinishTime.HasValue && getSplitTotal().FinishTime.Value > RalriTroResultComponent.MaxTime(Result, ralriTroSettings.Max))
                    {
                        new ResultDetail(split).AddPenaltyTime(proRata.OverMaxPenalty.Value);
                        split.AddNote("Over max");
                    }
                    else if (proRata.NoPointsPenalty != null && points <= 0)
                    {
                        new ResultDetail(split).AddPenaltyTime(proRata.NoPointsPenalty.Value);
                        split.AddNote("Nothing scored");
                    }
                    else
                    {
                        // Positive points, and results with no applicable penalty configured, join
                        // the pro-rata calculator under this label.
                        ProRataPointsToTimeResultComponent.AddToProRataCalculator(Result, pointsSettings.PointsToTime.Label, proRata, points);
                        split.AddNote("Pro-rata done later");
                    }
                }

                /// <summary>
                /// Converts a set's points into bonus time on the given split. An optional
                /// multiplier scales the points first. The detail is recorded in this set's
                /// conversion list.
                /// </summary>
                private void PointsToTimePointsPerBonusMinute(SplitWorking split, PointsToTimePointsPerBonusMinute pointsToTimePointsPerBonusMinute, PointsSettings pointsSettings, bool showNote, decimal? multiplier = null)
                {
                    // Reads the total from the split being filled, not from the overall total. A
                    // set with no total makes Value throw.
                    decimal total = split.ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber).Value;

                    if (multiplier != null)
                    {
                        // Example: 45 points with multiplier 0.5 become 22.5 before conversion.
                        total *= multiplier.Value;
                    }

                    if (showNote)
                    {
                        split.AddNote(this.Result.CourseVariant.Course.FormatPoints(total, true, pointsSettings));
                    }

                    // Seconds = 60 × points / PointsPerBonusMinute, rounded half away from zero.
                    // Example: 45 points at 10 per minute gives 270 s, and 7 at 8 gives 52.5,
                    // rounded to 53. A zero rate throws DivideByZeroException.
                    int secondsBonus =
                        (int)
                        System.Math.Round(
                            ((60M * total) / pointsToTimePointsPerBonusMinute.PointsPerBonusMinute), MidpointRounding.AwayFromZero);

                    TimeSpan bonus = TimeSpan.FromSeconds(secondsBonus);

                    ResultDetail detail = new ResultDetail(split);
                    detail.AddBonusTime(bonus);
                    // Kept so the bonus/penalty range logic can find this conversion detail later
                    // for the same set.
                    this.pointsToTimeConversionBonusPenalty[pointsSettings.PointsSetNumber].Add(detail);
                }

                #endregion
            }
        }
    }
}
