// ReSharper disable InconsistentNaming

using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {

        #region Nested Types

        private static partial class ResultProcessorContainerComplex
        {
            private partial class PointsBasedResultProcessor : ResultProcessorBase
            {
                #region Processing Steps

                /// <summary>
                /// Takes the current total of one points set and, for each points-to-points option
                /// configured on it, adds its own adjustment split through
                /// createSplitForAdjustment. The maths, estimate, estimate2 and pro-rata options
                /// are checked one after another rather than as alternatives, so several can fire
                /// in the same call. The score is read once here and captured by the callbacks
                /// below.
                /// </summary>
                private void DoPointsToPoints(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment, PointsSettings pointsSettings)
                {
                    var pointsThisSet = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber);

                    // With no total recorded for this set, no adjustment split is created for any
                    // of the options.
                    if (pointsThisSet == null) return;

                    if (pointsSettings.PointsToPoints.PointsToPointsMaths != null)
                    {
                        createSplitForAdjustment(Result, pointsSettings.PointsToPoints.Label, false, split =>
                        {
                            // The base multiplier is scaled in turn by the control multiplier and
                            // then by another set's total. For example, base 2, control multiplier
                            // 1.5, other-set total 4 and ExtraMultiplier 0.5 give 2 × 1.5 = 3,
                            // then 3 × 4 × 0.5 = 6.
                            var multiplier = pointsSettings.PointsToPoints.PointsToPointsMaths.Multiplier;

                            if (pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierNumber != null)
                            {
                                multiplierControlComponent.ReportMultiplier(split, pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierNumber.Value);

                                var m = multiplierControlComponent.GetMultiplier(pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierNumber.Value);
                                multiplier *= m;
                            }

                            if (pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierFromOtherPointsSet != null)
                            {
                                // This total is read when the callback runs. If the other set has
                                // no total, no note is added and the multiplier is left as it was.
                                var multiplierSource = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierFromOtherPointsSet.PointsSetNumber);

                                if (multiplierSource != null)
                                {
                                    split.AddNote(Result.CourseVariant.Course.FormatPoints(multiplierSource.Value, 
                                        true, pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierFromOtherPointsSet.PointsSetNumber));

                                    multiplier = multiplier * multiplierSource.Value * pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierFromOtherPointsSet.ExtraMultiplier;
                                }
                            }

                            var pointsToSend = 0M;
                            // && binds tighter than ||, so the score is converted when there is no
                            // minimum level, or when the score is non-null and at least the
                            // minimum. Otherwise 0 is sent and a note is added.
                            if (pointsSettings.PointsToPoints.PointsToPointsMaths.MinLevel == null || pointsThisSet >= pointsSettings.PointsToPoints.PointsToPointsMaths.MinLevel && pointsThisSet != null)
                            {
                                // AwayFromZero rounds midpoints outward. For example, 5 points ×
                                // 0.5 = 2.5 with 0 decimal places gives 3, where the default
                                // banker's rounding would give 2.
                                pointsToSend = Math.Round(pointsThisSet.Value*multiplier, pointsSettings.PointsToPoints.PointsToPointsMaths.ResultingDecimalPlaces, MidpointRounding.AwayFromZero);
                            }
                            else
                            {
                                split.AddNote("Less than " + Result.CourseVariant.Course.FormatPoints(pointsSettings.PointsToPoints.PointsToPointsMaths.MinLevel.Value, true, pointsSettings));
                            }
                            // The destination set gets a detail even when pointsToSend is 0, so an
                            // entry below the minimum still records a zero there.
                            var resultDetail = new ResultDetail(split);
                            resultDetail.AddPoints(pointsSettings.PointsToPoints.PointsToPointsMaths.DestinationPointsSetNumber, pointsToSend);
                        });
                    }
                    if (pointsSettings.PointsToPoints.PointsToPointsEstimate != null)
                    {
                        createSplitForAdjustment(Result, pointsSettings.PointsToPoints.Label, false, split =>
                        {
                            var estimate = electronicEstimateResultComponent.Estimate;
                            // A score below the electronic estimate earns nothing from the range,
                            // and the stored estimate bonus for this set is left untouched.
                            if (pointsThisSet < estimate)
                            {
                                split.AddNote("Below estimate");
                                return;
                            }

                            // The range detail is keyed by the source set number; ExportColumns
                            // reads it back for the "Estimate Bonus" column.
                            pointsToPointsEstimateBonus[pointsSettings.PointsSetNumber] = bonusPenaltyRangeComponent.AddRangeResultToCurrentSplit(split, pointsSettings.PointsToPoints.PointsToPointsEstimate.BonusPenaltyRange, estimate);
                        });
                    }
                    if (pointsSettings.PointsToPoints.PointsToPointsEstimate2 != null)
                    {
                        createSplitForAdjustment(Result, pointsSettings.PointsToPoints.Label, false, split =>
                        {
                            // The `as` cast means a missing value and a value of any other manual
                            // type are both handled as "Estimate missing".
                            var manualValue = Result.Entry.GetManualValue(pointsSettings.PointsToPoints.PointsToPointsEstimate2.EstimateFieldName) as ManualValueDecimal;
                            if (manualValue == null)
                            {
                                split.AddNote("Estimate missing");
                                return;
                            }

                            split.AddNote("Estimate " + Result.CourseVariant.Course.FormatPoints(manualValue.Value, true, pointsSettings));
                            split.AddNote("Actual " + Result.CourseVariant.Course.FormatPoints(pointsThisSet.Value, true, pointsSettings));

                            // Taking the absolute value makes over- and under-estimating by the
                            // same amount score alike. For example, an estimate of 50 against an
                            // actual of 47, or of 53, both give a difference of 3.
                            var difference = Math.Abs(pointsThisSet.Value - manualValue.Value);

                            bonusPenaltyRangeComponent.AddRangeResultToCurrentSplit(split, pointsSettings.PointsToPoints.PointsToPointsEstimate2.BonusPenaltyRange, difference);

                            // Once the totals show all bonus lost, nothing is sent on and the
                            // stored estimate bonus for this set is not replaced.
                            if (!getSplitTotal().ResultDetailTotals.LostAllBonus)
                            {
                                // The score is sent on together with whatever points the range
                                // lookup just added to this split for the source set. For example,
                                // 47 + (−5) = 42; with IgnoreNegativeResults, 47 + (−60) = −13 is
                                // sent as 0.
                                var pointsToSend = pointsThisSet.Value + (split.ResultDetail.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0);
                                if (pointsSettings.PointsToPoints.PointsToPointsEstimate2.IgnoreNegativeResults && pointsToSend < 0)
                                {
                                    pointsToSend = 0;
                                }
                                var resultDetail = new ResultDetail(split);
                                resultDetail.AddPoints(pointsSettings.PointsToPoints.PointsToPointsEstimate2.DestinationPointsSetNumber, pointsToSend);

                                pointsToPointsEstimateBonus[pointsSettings.PointsSetNumber] = resultDetail;
                            }
                        });
                    }
         
                    // Pro-rata distribution runs in two steps: first the points to send are worked
                    // out, then they are registered with the shared pro-rata calculator. The
                    // returned instance is kept per source set so that export can read its Bonus.
                    if (pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus != null)
                    {
                        // first do all the calculations
                        TimeSpan? maxPostage = null;
                        // Without LoseAllAt, a null limit is passed to the calculation.
                        if (pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus.LoseAllAt != null)
                        {
                            maxPostage = pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus.LoseAllAt.Value;
                        }

                        var pointsToSend = ProRataPointsDistributeBonusResultComponent.CalculatePointsToSend(Result, getSplitTotal, createSplitForAdjustment, pointsSettings.PointsToPoints.Label, pointsSettings.PointsSetNumber, maxPostage);

                        // create the detail in the aggregator
                        var instance = ProRataPointsToPointsDistributeBonusResultComponent.AddToProRataCalculator(Result, pointsSettings.PointsToPoints.Label, pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus, pointsToSend);
                        proRataPointsToPointsDistributeBonusResultComponent[pointsSettings.PointsSetNumber] = instance;
                    }

                }

                /// <summary>
                /// If a set's total has ended below zero, adds a "Reset to zero" split that adds
                /// back the shortfall, so −12 gets +12 and finishes at 0. That detail is also
                /// marked as losing all bonus. A null or non-negative total adds nothing.
                /// </summary>
                private void DoZeroOverdrawnEnd(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment, PointsSettings pointsSettings)
                {
                    // if negative then work out by how much and wind the total back up
                    var finalScore = getSplitTotal().ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber);

                    if (finalScore != null && finalScore <0)
                    {
                        createSplitForAdjustment(Result, "Reset to zero", false, split =>
                        {
                            var resultDetail = new ResultDetail(split);
                            resultDetail.AddPoints(pointsSettings.PointsSetNumber, -finalScore.Value);
                            resultDetail.LoseAllBonus();
                        });
                    }
                }

                /// <summary>
                /// After the base handling, each set already tracked in overdrawn is checked
                /// against the new running total. Flags are only ever set to true here, so a set
                /// that dips below zero once stays flagged for later splits.
                /// </summary>
                public override void AfterSplitAdded(SplitFinal splitFinal, TimeSpan? total)
                {
                    base.AfterSplitAdded(splitFinal, total);
                    // The keys are copied first so that writing values into the dictionary inside
                    // the loop does not change the collection being enumerated. Sets with no key
                    // in overdrawn are never checked.
                    foreach (var pointsSettingsNumber in overdrawn.Keys.ToList())
                    {
                        var finalScore = splitFinal.ResultDetailTotals.GetPointsTotal(pointsSettingsNumber);

                        if (finalScore != null && finalScore < 0)
                        {
                            overdrawn[pointsSettingsNumber] = true;
                        }
                    }
                }

                #endregion

                #region Exporting and Printing

                /// <summary>
                /// Starts from the base columns and appends, for each points set in configuration
                /// order, score, bonus and penalty columns. Extra columns follow in a fixed order
                /// for each option the set has configured, so the column layout depends on the
                /// course configuration.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    var exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    var resultDetailTotal = splitTotal.ResultDetailTotals;

                    foreach (var pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        //Export points only total columns
                        exportColumns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, pointsSettings.PointsSetNumber, resultDetailTotal.GetPointsTotal(pointsSettings.PointsSetNumber), "Score " + pointsSettings.PointsSetNumber));
                        exportColumns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, pointsSettings.PointsSetNumber, resultDetailTotal.GetPointsBonus(pointsSettings.PointsSetNumber), "Total Bonus " + pointsSettings.PointsSetNumber));
                        exportColumns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, pointsSettings.PointsSetNumber, resultDetailTotal.GetPointsPenalty(pointsSettings.PointsSetNumber), "Total Penalty " + pointsSettings.PointsSetNumber));

                        if (pointsSettings.PointsToTime != null)
                        {
                            // Builds a temporary total from the conversion details recorded for
                            // this set, only to split them into time bonus and time penalty.
                            var bonusPenaltyTotal = new ResultDetailTotal(Result, pointsToTimeConversionBonusPenalty[pointsSettings.PointsSetNumber].ToArray());

                            exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, bonusPenaltyTotal.TimeBonus, "Convert to Time Bonus " + pointsSettings.PointsSetNumber));
                            exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, bonusPenaltyTotal.TimePenalty, "Convert to Time Penalty " + pointsSettings.PointsSetNumber));


                            if (pointsSettings.PointsToTime.PointsToTimeRanking != null)
                            {
                                // A ranking component that was never created produces columns with
                                // no detail rather than being skipped.
                                exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, pointsToTimeRankingComponent[pointsSettings.PointsSetNumber] == null ? null : pointsToTimeRankingComponent[pointsSettings.PointsSetNumber].Bonus, "Convert to Time Ranking " + pointsSettings.PointsSetNumber));
                            }

                            if (pointsSettings.PointsToTime.ProRataPointsToTime != null)
                            {
                                // The null check keeps the column present with an empty time when
                                // no pro-rata component exists for this set.
                                exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, proRataPointsToTimeResultComponent[pointsSettings.PointsSetNumber]==null ? null : (TimeSpan?)proRataPointsToTimeResultComponent[pointsSettings.PointsSetNumber].Bonus, "Convert to Time Pro-Rata " + pointsSettings.PointsSetNumber));
                            }
                            
                            if (pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus != null)
                            {
                                exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, proRataPointsToTimeDistributeBonusResultComponent[pointsSettings.PointsSetNumber] == null ? null : (TimeSpan?)proRataPointsToTimeDistributeBonusResultComponent[pointsSettings.PointsSetNumber].Bonus, "Convert to Time Pro-Rata " + pointsSettings.PointsSetNumber));
                            }
                        }

                        if (pointsSettings.PointsEstimate != null)
                        {
                            // The adjustment stored for this set is passed as it stands to build
                            // the estimate adjustment columns.
                            exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, estimateAdjustments[pointsSettings.PointsSetNumber], "Estimate Adjustment " + pointsSettings.PointsSetNumber));
                        }
                        if (pointsSettings.PointsToPoints != null)
                        {
                            // Either estimate variant writes to the same
                            // pointsToPointsEstimateBonus entry, so both share one "Estimate
                            // Bonus" column.
                            if (pointsSettings.PointsToPoints.PointsToPointsEstimate != null || pointsSettings.PointsToPoints.PointsToPointsEstimate2 != null)
                            {
                                exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, pointsToPointsEstimateBonus[pointsSettings.PointsSetNumber], "Estimate Bonus " + pointsSettings.PointsSetNumber));
                            }
                            if (pointsSettings.PointsToPoints.PointsToPointsMaths != null)
                            {
                                if (pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierNumber != null)
                                {
                                    // Shows the control multiplier as plain text using decimal
                                    // ToString formatting, not course points formatting.
                                    exportColumns.Add(new ExportColumnString(entry, multiplierControlComponent.GetMultiplier(pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierNumber.Value).ToString(), "Multiplier " + pointsSettings.PointsSetNumber));
                                }
                            }

                            if (pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus != null)
                            {
                                // The value is formatted against the destination set, not the
                                // source set, because that is where the pro-rata points go.
                                exportColumns.Add(new ExportColumnPoints(Result.CourseVariant.Course, entry, pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus.DestinationPointsSetNumber, proRataPointsToPointsDistributeBonusResultComponent[pointsSettings.PointsSetNumber] == null ? null : (decimal?)proRataPointsToPointsDistributeBonusResultComponent[pointsSettings.PointsSetNumber].Bonus, "Convert to Points Pro-Rata " + pointsSettings.PointsSetNumber));
                            }
                        }

                        if (pointsSettings.PointsToTimeMultiplierForOtherPointsSet != null)
                        {
                            // An empty cell is written when no multiplier was stored for this set.
                            exportColumns.Add(new ExportColumnString(entry, pointsToTimeMultiplier[pointsSettings.PointsSetNumber].HasValue ? pointsToTimeMultiplier[pointsSettings.PointsSetNumber].Value.ToString() : String.Empty, "Multiplier " + pointsSettings.PointsSetNumber));

                            if (pointsSettings.PointsToTimeMultiplierForOtherPointsSet.AllianceAverage != null)
                            {
                                // When no alliance average exists, the column is still emitted
                                // with an empty value.
                                exportColumns.Add(new ExportColumnString(entry, pointsToTimeMultiplierAllianceAverage[pointsSettings.PointsSetNumber] == null ? string.Empty : pointsToTimeMultiplierAllianceAverage[pointsSettings.PointsSetNumber].Average.ToString(), "Alliance Multiplier " + pointsSettings.PointsSetNumber));
                            }
                        }

                        if (pointsSettings.HighlightOverdrawn)
                        {
                            // The value is written as bool.ToString(), "True" or "False", and the
                            // header has no space before the set number, as in "Overdrawn1".
                            exportColumns.Add(new ExportColumnString(entry, overdrawn[pointsSettings.PointsSetNumber].ToString(), "Overdrawn" + pointsSettings.PointsSetNumber));
                        }
                    }
                    return exportColumns.ToArray();
                }

                /// <summary>
                /// Adds a "Closing Balance" footer line for each points set with OutputTotalLine
                /// set, after the base footer lines. The totals are fetched once, on the first set
                /// that needs them, and a set with no total prints as 0.
                /// </summary>
                public override FooterLine[] PrintFooter(SplitTotal splitTotal)
                {
                    var print = new List<FooterLine>(base.PrintFooter(splitTotal));

                    ResultDetailTotal resultDetail = null;
                    foreach (var pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        //Only show if set to in config 
                        if (pointsSettings.OutputTotalLine)
                        {
                            if (resultDetail == null)
                            {
                                resultDetail = splitTotal.ResultDetailTotals;
                            }

                            //Closing balance of points
                            print.Add(FooterLine.TitleAndValue("Closing Balance", Result.CourseVariant.Course.FormatPoints(resultDetail.GetPointsTotal(pointsSettings.PointsSetNumber) ?? 0, true, pointsSettings)));
                        }
                    }
                    return print.ToArray();
                }
            }

            #endregion
        }

        #endregion Nested Types
    }
}
