/*
 * Scoring processors that each inspect the course's complex scoring configuration and add lines,
 * bonuses, export columns or print footer rows to the enclosing result. The larger processors are
 * tested through ProcessorApplies and then fed each punch. The older base type takes a single
 * ProcessPunch call that returns a flag, while the newer one splits each punch into IsInvalid and
 * then ProcessPunch. State that later calls read is held in fields: per-points-set stores filled
 * during processing and read by ExportColumns, band offsets, and compulsory-control visits that
 * are recorded per punch and checked in AfterAllPunches. Export columns and footers are always
 * built by copying the base list and appending to it.
 */
using GaldaVio.Base;
using GaldaVio.NorvoLor.ComplexScoringConfig;
using GaldaVio.NorvoLor.ManualValue;
using System;
using System.Collections.Generic;

namespace GaldaVio.NorvoLor
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class PointsBasedResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Converts the total of one points set into further lines. Up to four independent
                /// conversions run, in this order: maths, estimate, second estimate and pro-rata
                /// distribution. Each runs only when its setting is non-null. PointsToPoints itself
                /// is dereferenced without a check, so callers must pass settings whose
                /// PointsToPoints is set.
                /// </summary>
                private void DoPointsToPoints(PointsSettings pointsSettings)
                {
                    // A null total means the set has no recorded points, and then no conversion
                    // line is added at all. A total of zero still goes through every configured
                    // conversion.
                    decimal? pointsTotal = Result.ResultDetailTotals.GetPointsTotal(pointsSettings.PointsSetNumber);

                    if (!pointsTotal.HasValue)
                        return;

                    if (pointsSettings.PointsToPoints.PointsToPointsMaths != null)
                    {
                        var maths = pointsSettings.PointsToPoints.PointsToPointsMaths;

                        // The line is not tied to a punch, so its printed description comes from
                        // the PointsToPoints label set below.
                        ResultLine line = new ResultLine(Result, null, false);
                        line.DescriptionForNoPunch = pointsSettings.PointsToPoints.Label;

                        decimal multiplier = maths.Multiplier;

                        // When a multiplier number is configured, the shared multiplier is
                        // reported on the line and scaled into the configured factor. For example,
                        // Multiplier 2 with a shared value of 1.5 gives 3.
                        if (maths.MultiplierNumber.HasValue)
                        {
                            multiplierControlComponent.ReportMultiplier(line, maths.MultiplierNumber.Value);
                            multiplier *= multiplierControlComponent.GetMultiplier(maths.MultiplierNumber.Value);
                        }

                        decimal points = 0m;

                        // A total below MinLevel leaves points at 0, and the zero is still written
                        // to the destination set below. A total equal to MinLevel is converted.
                        // For example, with MinLevel 50, a total of 40 only gets the note.
                        if (maths.MinLevel.HasValue && pointsTotal.Value < maths.MinLevel.Value)
                        {
                            line.AddNote("Less than " + Result.course.FormatPoints(maths.MinLevel.Value, true, pointsSettings.PointsSetNumber));
                        }
                        else
                        {
                            // Example: a total of 37 times 1.25 is 46.25, which becomes 46 at 0
                            // decimal places. A total giving 46.5 becomes 47, because midpoints
                            // round away from zero.
                            points = Math.Round(pointsTotal.Value * multiplier, maths.ResultingDecimalPlaces, MidpointRounding.AwayFromZero);
                        }

                        // The converted value goes into DestinationPointsSetNumber, which can
                        // differ from the source set being read.
                        new ResultDetail(Result, line).AddPoints(maths.DestinationPointsSetNumber, points);
                        Result.AddLine(line);
                    }

                    if (pointsSettings.PointsToPoints.PointsToPointsEstimate != null)
                    {
                        ResultLine line = new ResultLine(Result, null, false);
                        line.DescriptionForNoPunch = pointsSettings.PointsToPoints.Label;

                        // The estimate is an int compared with the decimal total. Below it, the
                        // line only gets a note and nothing is stored for this set. Otherwise the
                        // range result, looked up with the estimate value, is kept per set for the
                        // "Estimate Bonus" export column.
                        int estimate = electronicEstimateResultComponent.Estimate;

                        if (pointsTotal.Value < estimate)
                        {
                            line.AddNote("Below estimate");
                        }
                        else
                        {
                            pointsToPointsEstimateBonus[pointsSettings.PointsSetNumber] = bonusPenaltyRangeComponent.AddRangeResultToCurrentLine(Result, line, pointsSettings.PointsToPoints.PointsToPointsEstimate.BonusPenaltyRange, estimate);
                        }

                        Result.AddLine(line);
                    }

                    if (pointsSettings.PointsToPoints.PointsToPointsEstimate2 != null)
                    {
                        var estimateSettings = pointsSettings.PointsToPoints.PointsToPointsEstimate2;

                        ResultLine line = new ResultLine(Result, null, false);
                        line.DescriptionForNoPunch = pointsSettings.PointsToPoints.Label;

                        // The estimate comes from the entry's manual value named in the config.
                        // The as cast yields null both when the value is absent and when it is not
                        // a decimal value, and both cases are reported as "Estimate missing".
                        ManualValueDecimal estimateValue = Result.entry.GetManualValue(estimateSettings.EstimateFieldName) as ManualValueDecimal;

                        if (estimateValue == null)
                        {
                            line.AddNote("Estimate missing");
                        }
                        else
                        {
                            line.AddNote("Estimate " + Result.course.FormatPoints(estimateValue.Value, true, pointsSettings.PointsSetNumber));
                            line.AddNote("Actual " + Result.course.FormatPoints(pointsTotal.Value, true, pointsSettings.PointsSetNumber));

                            // Taking the absolute difference scores over- and under-estimates
                            // alike. For example, an estimate of 120 against an actual 100 gives
                            // 20, which is then looked up in the bonus/penalty range and added to
                            // the line.
                            decimal difference = Math.Abs(pointsTotal.Value - estimateValue.Value);
                            bonusPenaltyRangeComponent.AddRangeResultToCurrentLine(Result, line, estimateSettings.BonusPenaltyRange, difference);

                            // When the totals report that all bonus is lost, no destination points
                            // are written and the per-set estimate entry is left as it was.
                            if (!Result.ResultDetailTotals.LostAllBonus)
                            {
                                // The new value is the actual total plus whatever the range put on
                                // this line for the same set, or 0 if it put nothing. For example,
                                // 100 with a range penalty of -15 gives 85. With
                                // IgnoreNegativeResults set, a result of -5 becomes 0.
                                decimal newPoints = pointsTotal.Value + line.ResultDetail.GetPointsTotal(pointsSettings.PointsSetNumber).GetValueOrDefault();

                                if (estimateSettings.IgnoreNegativeResults && newPoints < 0m)
                                    newPoints = 0m;

                                // Unlike the first estimate branch, this one stores the detail
                                // holding the summed points, not the range result. Both branches
                                // write the same per-set key, so when both are configured and this
                                // point is reached, this detail replaces the earlier one.
                                ResultDetail detail = new ResultDetail(Result, line);
                                detail.AddPoints(estimateSettings.DestinationPointsSetNumber, newPoints);
                                pointsToPointsEstimateBonus[pointsSettings.PointsSetNumber] = detail;
                            }
                        }

                        Result.AddLine(line);
                    }

                    if (pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus != null)
                    {
                        var distributeBonus = pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus;

                        // A missing LoseAllAt stays null, so the calculation gets no lose-all
                        // time.
                        TimeSpan? loseAllAt = null;

                        if (distributeBonus.LoseAllAt.HasValue)
                            loseAllAt = distributeBonus.LoseAllAt.Value;

                        // Two steps: first work out how many points this result sends, then
                        // register them with the pro-rata calculator. The returned component is
                        // kept per set so ExportColumns can show its Bonus as "Convert to Points
                        // Pro-Rata".
                        decimal pointsToSend = ProRataPointsDistributeBonusResultComponent.CalculatePointsToSend(Result, pointsSettings.PointsToPoints.Label, pointsSettings.PointsSetNumber, loseAllAt);
                        proRataPointsToPointsDistributeBonusResultComponent[pointsSettings.PointsSetNumber] = ProRataPointsToPointsDistributeBonusResultComponent.AddToProRataCalculator(Result, pointsSettings.PointsToPoints.Label, distributeBonus, pointsToSend);
                    }
                }

                /// <summary>
                /// Columns are appended per points set in configuration order, and the optional
                /// ones depend on the settings. The column count and order therefore vary with the
                /// course config. Each column reads the per-set stores filled while the result was
                /// processed.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        // The totals are fetched once and reused for the score, bonus and penalty
                        // columns of every set.
                        ResultDetailTotal totals = Result.ResultDetailTotals;

                        foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                        {
                            int setNumber = pointsSettings.PointsSetNumber;

                            columns.Add(new ExportColumnPoints(Result.course, Result.entryConcrete, setNumber, totals.GetPointsTotal(setNumber), "Score " + setNumber));
                            columns.Add(new ExportColumnPoints(Result.course, Result.entryConcrete, setNumber, totals.GetPointsBonus(setNumber), "Total Bonus " + setNumber));
                            columns.Add(new ExportColumnPoints(Result.course, Result.entryConcrete, setNumber, totals.GetPointsPenalty(setNumber), "Total Penalty " + setNumber));

                            if (pointsSettings.PointsToTime != null)
                            {
                                // The totals are built only from the details recorded for this
                                // set's points-to-time conversion. The time bonus and penalty
                                // columns therefore show the conversion alone, not the whole
                                // result.
                                ResultDetailTotal conversionTotals = new ResultDetailTotal(Result, pointsToTimeConversionBonusPenalty[setNumber].ToArray());
                                columns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, conversionTotals.TimeBonus, "Convert to Time Bonus", null));
                                columns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, conversionTotals.TimePenalty, "Convert to Time Penalty", null));

                                if (pointsSettings.PointsToTime.RankingPoints != null)
                                {
                                    RankingPointsResultComponent ranking = pointsToTimeRankingComponent[setNumber];
                                    // When no ranking component was stored for the set, the column
                                    // value is null.
                                    columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, ranking != null ? ranking.Bonus : null, "Convert to Time Ranking", false));
                                }

                                if (pointsSettings.PointsToTime.ProRataPointsToTime != null)
                                {
                                    ProRataPointsToTimeResultComponent proRata = proRataPointsToTimeResultComponent[setNumber];
                                    // The cast to TimeSpan? gives both branches of the conditional
                                    // a common type, so a missing component yields null.
                                    columns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, proRata != null ? (TimeSpan?)proRata.Bonus : null, "Convert to Time Pro-Rata", null));
                                }

                                if (pointsSettings.PointsToTime.ProRataPointsToTimeDistributeBonus != null)
                                {
                                    ProRataPointsToTimeDistributeBonusResultComponent proRataDistribute = proRataPointsToTimeDistributeBonusResultComponent[setNumber];
                                    columns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, proRataDistribute != null ? (TimeSpan?)proRataDistribute.Bonus : null, "Convert to Time Pro-Rata", null));
                                }
                            }

                            // One position column and one bonus column are added for every
                            // manual-value field ranked in this set, with the field name used as
                            // the header prefix.
                            foreach (string fieldName in manualValueRankingPointsResultComponent[setNumber].Keys)
                            {
                                RankingPointsResultComponent ranking = manualValueRankingPointsResultComponent[setNumber][fieldName];
                                columns.Add(new ExportColumnPosition(Result.entryConcrete, ranking != null ? ranking.Position : null, fieldName + " Pos"));
                                columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, ranking != null ? ranking.Bonus : null, fieldName + " Bonus", false));
                            }

                            if (pointsSettings.PointsEstimate != null)
                            {
                                columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, estimateAdjustments[setNumber], "Estimate Adjustment", false));
                            }

                            if (pointsSettings.PointsToPoints != null)
                            {
                                // A single "Estimate Bonus" column covers either estimate kind,
                                // because both write the same per-set entry.
                                if (pointsSettings.PointsToPoints.PointsToPointsEstimate != null || pointsSettings.PointsToPoints.PointsToPointsEstimate2 != null)
                                {
                                    columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, pointsToPointsEstimateBonus[setNumber], "Estimate Bonus", false));
                                }

                                if (pointsSettings.PointsToPoints.PointsToPointsMaths != null && pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierNumber.HasValue)
                                {
                                    // Only the shared multiplier selected by MultiplierNumber is
                                    // exported, as text. The configured Multiplier factor is not
                                    // included in it.
                                    columns.Add(new ExportColumnString(Result.entryConcrete, multiplierControlComponent.GetMultiplier(pointsSettings.PointsToPoints.PointsToPointsMaths.MultiplierNumber.Value).ToString(), "Multiplier"));
                                }

                                if (pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus != null)
                                {
                                    ProRataPointsToPointsDistributeBonusResultComponent proRataPoints = proRataPointsToPointsDistributeBonusResultComponent[setNumber];
                                    // The value is formatted for the destination points set, not
                                    // the source set being iterated.
                                    columns.Add(new ExportColumnPoints(Result.course, Result.entryConcrete, pointsSettings.PointsToPoints.ProRataPointsToPointsDistributeBonus.DestinationPointsSetNumber, proRataPoints != null ? (decimal?)proRataPoints.Bonus : null, "Convert to Points Pro-Rata"));
                                }
                            }

                            if (pointsSettings.PointsToTimeMultiplierForOtherPointsSet != null)
                            {
                                // An absent multiplier for the set is exported as an empty string.
                                decimal? multiplier = pointsToTimeMultiplier[setNumber];
                                columns.Add(new ExportColumnString(Result.entryConcrete, multiplier.HasValue ? multiplier.Value.ToString() : string.Empty, "Multiplier"));

                                if (pointsSettings.PointsToTimeMultiplierForOtherPointsSet.AllianceAverage != null)
                                {
                                    AllianceAverageResultComponent allianceAverage = pointsToTimeMultiplierAllianceAverage[setNumber];
                                    columns.Add(new ExportColumnString(Result.entryConcrete, allianceAverage != null ? allianceAverage.Average.ToString() : string.Empty, "Alliance Multiplier"));
                                }
                            }
                        }

                        return columns.ToArray();
                    }
                }

                /// <summary>
                /// Adds a "Closing Balance" row for each points set with OutputTotalLine. The
                /// totals are fetched only when the first such set is found, and a null set total
                /// prints as 0.
                /// </summary>
                public override string[][] PrintFooter
                {
                    get
                    {
                        List<string[]> footer = new List<string[]>(base.PrintFooter);
                        ResultDetailTotal totals = null;

                        foreach (PointsSettings pointsSettings in Result.course.ComplexScoringConfig.PointsSettings)
                        {
                            if (pointsSettings.OutputTotalLine)
                            {
                                if (totals == null)
                                    totals = Result.ResultDetailTotals;

                                footer.Add(new string[] { "Closing Balance", Result.course.FormatPoints(totals.GetPointsTotal(pointsSettings.PointsSetNumber).GetValueOrDefault(), true, pointsSettings.PointsSetNumber) });
                            }
                        }

                        return footer.ToArray();
                    }
                }
            }

            /// <summary>
            /// Applies when any control on the only variant has a time band setting. Each valid
            /// punch may move the band offset and then be scored against that control's bands. The
            /// component is created with the processor, so its state lasts as long as the processor
            /// does.
            /// </summary>
            private class TimeBandControlResultProcessor : ResultProcessorBaseOld
            {
                private TimeBandControlResultCompenent timeBandComponent = new TimeBandControlResultCompenent();

                public TimeBandControlResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.TimeBandControl != null)
                                return true;
                        }

                        return false;
                    }
                }

                /// <summary>
                /// SetOffset is called before the band is processed for the same punch, so a
                /// control carrying both settings hands its own time to the component as offset
                /// first. The return value is false on every path, whatever the punch did.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        if (punch.Control.ComplexScoringConfig.OpenBandOffsetControl != null)
                            timeBandComponent.SetOffset(MinPunchTime(punch, false));

                        // An empty band array is skipped, just as a null one is.
                        if (punch.Control.ComplexScoringConfig.TimeBandControl != null && punch.Control.ComplexScoringConfig.TimeBandControl.Length != 0)
                            timeBandComponent.ProcessPunch(Result, line, MinPunchTime(punch, false), punch.Control.ComplexScoringConfig.TimeBandControl);
                    }

                    return false;
                }
            }

            /// <summary>
            /// Applies whenever the course defines at least one points setting. Punches are first
            /// tested against points bands in IsInvalid, and only the ones not marked invalid are
            /// scored in ProcessPunch.
            /// </summary>
            private class PointsBandControlResultProcessor : ResultProcessorBaseNew
            {
                private PointsBandControlResultComponent pointsBandComponent;

                public PointsBandControlResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.PointsSettings != null && Result.course.ComplexScoringConfig.PointsSettings.Length != 0;
                    }
                }

                public override void InitaliseStorage()
                {
                    // A fresh component is created on each storage initialisation, so no offset or
                    // band state carries over from an earlier run.
                    pointsBandComponent = new PointsBandControlResultComponent();
                }

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;

                    // A punch is marked invalid only if its control has points bands, a punch time
                    // exists and the component rejects it. A missing time is not treated as
                    // invalid here, but ProcessPunch then notes it.
                    if (punch.Control.ComplexScoringConfig.PointsBandControls != null && MinPunchTime(punch, false).HasValue)
                    {
                        if (pointsBandComponent.IsInvalid(line, MinPunchTime(punch, false).Value, punch.Control.ComplexScoringConfig.PointsBandControls))
                            invalid = true;
                    }

                    return invalid;
                }

                /// <summary>
                /// For a control with both an offset and points bands but no time, two "Null punch
                /// time" notes are added. Band scoring is then skipped by the early return.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (invalid)
                        return;

                    if (punch.Control.ComplexScoringConfig.OpenBandOffsetControl != null)
                    {
                        if (!MinPunchTime(punch, false).HasValue)
                            line.AddNote("Null punch time");
                        else
                            pointsBandComponent.SetOffSet(MinPunchTime(punch, false).Value);
                    }

                    if (punch.Control.ComplexScoringConfig.PointsBandControls != null)
                    {
                        if (!MinPunchTime(punch, false).HasValue)
                        {
                            line.AddNote("Null punch time");
                            return;
                        }

                        pointsBandComponent.ProcessPunch(Result, line, MinPunchTime(punch, false).Value, punch.Control.ComplexScoringConfig.PointsBandControls);
                    }
                }
            }

            /// <summary>
            /// Applies when elapsed-time settings exist. It does nothing per punch and only adds
            /// elapsed-time rows to the print footer.
            /// </summary>
            private class ElapsedTimeResultProcessor : ResultProcessorBaseOld
            {
                public ElapsedTimeResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.ElapsedTimeSettings != null;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    return false;
                }

                public override string[][] PrintFooter
                {
                    get
                    {
                        List<string[]> footer = new List<string[]>(base.PrintFooter);

                        // Rows appear only when a finish time exists. Example: a finish time of
                        // 1:10:00 with 0:05:00 timeout prints Elapsed 1:15:00, Total Timeout
                        // 0:05:00 and Adjusted 1:10:00. With zero timeout, only the Elapsed row is
                        // printed.
                        if (Result.finishTime.HasValue)
                        {
                            footer.Add(new string[] { "Elapsed Time", Result.course.Event.CombinedEvent.FormatTimespanElapsed(Result.finishTime.Value + Result.totalTimeout) });

                            if (Result.totalTimeout != TimeSpan.Zero)
                            {
                                footer.Add(new string[] { "Total Timeout", Result.course.Event.CombinedEvent.FormatTimespanElapsed(Result.totalTimeout) });
                                footer.Add(new string[] { "Adjusted Time", Result.course.Event.CombinedEvent.FormatTimespanElapsed(Result.finishTime) });
                            }
                        }

                        return footer.ToArray();
                    }
                }
            }

            /// <summary>
            /// Applies when any control has a non-empty punch-count bonus/penalty list. For every
            /// valid punch at such a control, it passes the punch's PunchCount and that list to the
            /// component.
            /// </summary>
            private class NumberPunchedBonusPenaltyResultProcessor : ResultProcessorBaseOld
            {
                private NumberPunchedBonusPenaltyResultComponent numberPunchedBonusPenaltyResultComponent = new NumberPunchedBonusPenaltyResultComponent();

                public NumberPunchedBonusPenaltyResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.NumberPunchedBonusPenalty != null && control.ComplexScoringConfig.NumberPunchedBonusPenalty.Length != 0)
                                return true;
                        }

                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid && punch.Control.ComplexScoringConfig.NumberPunchedBonusPenalty != null && punch.Control.ComplexScoringConfig.NumberPunchedBonusPenalty.Length != 0)
                        numberPunchedBonusPenaltyResultComponent.ProcessPunch(Result, line, punch.Control, punch.PunchCount, punch.Control.ComplexScoringConfig.NumberPunchedBonusPenalty);

                    return false;
                }
            }

            /// <summary>
            /// Records visits to compulsory controls while punches are processed, and only judges
            /// them once all punches are in. It exports one bonus/penalty column per compulsory
            /// control, headed by the control's short name.
            /// </summary>
            private class CompulsoryControlResultProcessor : ResultProcessorBaseOld
            {
                private CompulsoryControlComponent compulsoryControlComponent = new CompulsoryControlComponent();

                public CompulsoryControlResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.CompulsoryControl != null)
                                return true;
                        }

                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    // Only valid punches count as visits. An invalid punch at a compulsory control
                    // leaves it unvisited for the check in AfterAllPunches.
                    if (!alreadyInvalid && punch.Control.ComplexScoringConfig.CompulsoryControl != null)
                        compulsoryControlComponent.AddControlVisit(punch.Control);

                    return false;
                }

                /// <summary>
                /// Must run after every ProcessPunch call. It walks the course's controls rather
                /// than the punches, so compulsory controls that were never punched are still
                /// checked.
                /// </summary>
                public override void AfterAllPunches()
                {
                    foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.CompulsoryControl != null)
                            compulsoryControlComponent.CheckVisited(Result, control, control.ComplexScoringConfig.CompulsoryControl);
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);

                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.CompulsoryControl != null)
                                columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, compulsoryControlComponent.GetBonusPenaltyForControl(control), Result.course.Event.ControlNamingModel.CourseControlNameShort(control), false));
                        }

                        return columns.ToArray();
                    }
                }
            }

            private partial class ControlGroupNumberVisitsResultProcessor : ResultProcessorBaseNew
            {
                private const int MaxCardNumbersExport = 10;

                /// <summary>
                /// State keyed by group name, covering only groups that have a number-of-visits
                /// setting. It is rebuilt by InitaliseStorage.
                /// </summary>
                private NumberOfVisitsResultComponent numberOfVisitsResultComponent;
                private Dictionary<string, ControlGroupNumberOfVisits> controlGroupNumberVisitsLookup;
                private Dictionary<string, bool> activeGroups;
                /// <summary>
                /// Starts at each group's opening count, or 0 when there is none.
                /// </summary>
                private Dictionary<string, int> visitsCarriedForward;
                /// <summary>
                /// A group lives in exactly one of these two maps: the team-wide map when PerCard
                /// is false, or the per-card map otherwise.
                /// </summary>
                private Dictionary<string, List<CourseControl>> controlsVisitedPerGroupTeam;
                private Dictionary<string, Dictionary<CardNumber, List<CourseControl>>> controlsVisitedPerGroupCard;
                /// <summary>
                /// The last group visited, held team-wide and per card. Both start as null, meaning
                /// no group has been visited yet.
                /// </summary>
                private string lastControlGroupVisitedTeam;
                private Dictionary<CardNumber, string> lastControlGroupVisitedCard;
                private Dictionary<string, List<ResultDetailTotal>> groupToBonusPenalties;

                public ControlGroupNumberVisitsResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                /// <summary>
                /// True when at least one control group has a number-of-visits setting.
                /// InitaliseStorage relies on this check, because it iterates ControlGroup without
                /// testing for null.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        if (Result.course.ComplexScoringConfig.ControlGroup != null)
                        {
                            foreach (ControlGroup group in Result.course.ComplexScoringConfig.ControlGroup)
                            {
                                if (group.ControlGroupNumberOfVisits != null)
                                    return true;
                            }
                        }

                        return false;
                    }
                }

                /// <summary>
                /// Groups without a number-of-visits setting are skipped. A duplicate GroupName
                /// makes Dictionary.Add throw an ArgumentException.
                /// </summary>
                public override void InitaliseStorage()
                {
                    numberOfVisitsResultComponent = new NumberOfVisitsResultComponent();
                    controlGroupNumberVisitsLookup = new Dictionary<string, ControlGroupNumberOfVisits>();
                    activeGroups = new Dictionary<string, bool>();
                    visitsCarriedForward = new Dictionary<string, int>();
                    controlsVisitedPerGroupTeam = new Dictionary<string, List<CourseControl>>();
                    controlsVisitedPerGroupCard = new Dictionary<string, Dictionary<CardNumber, List<CourseControl>>>();
                    lastControlGroupVisitedTeam = null;
                    lastControlGroupVisitedCard = new Dictionary<CardNumber, string>();
                    groupToBonusPenalties = new Dictionary<string, List<ResultDetailTotal>>();

                    foreach (ControlGroup group in Result.course.ComplexScoringConfig.ControlGroup)
                    {
                        if (group.ControlGroupNumberOfVisits == null)
                            continue;

                        controlGroupNumberVisitsLookup.Add(group.GroupName, group.ControlGroupNumberOfVisits);

                        // Groups are active by default. Having a ControlGroupActive setting flips
                        // the default to inactive, unless the group is AlwaysActive or its name
                        // appears in the entry's manual string. The test is a substring match, so
                        // a value of "North,East" activates a group named "East".
                        bool active = true;

                        if (group.ControlGroupActive != null)
                        {
                            active = false;

                            if (group.ControlGroupActive.AlwaysActive)
                            {
                                active = true;
                            }
                            else if (!string.IsNullOrEmpty(group.ControlGroupActive.ManualValueFieldName))
                            {
                                ManualValueString activeGroupsValue = Result.entry.GetManualValue(group.ControlGroupActive.ManualValueFieldName) as ManualValueString;

                                if (activeGroupsValue != null && activeGroupsValue.Value.Contains(group.GroupName))
                                    active = true;
                            }
                        }

                        // The opening count stays 0 unless the named manual value exists and is an
                        // integer.
                        int openingCount = 0;

                        if (!string.IsNullOrEmpty(group.ControlGroupNumberOfVisits.ManualValueFieldForOpeningCount))
                        {
                            ManualValueInteger openingCountValue = Result.entry.GetManualValue(group.ControlGroupNumberOfVisits.ManualValueFieldForOpeningCount) as ManualValueInteger;

                            if (openingCountValue != null)
                            {
                                openingCount = openingCountValue.Value;

                                ResultLine line = new ResultLine(Result, null, false);
                                line.DescriptionForNoPunch = group.ControlGroupNumberOfVisits.ManualValueFieldForOpeningCount;
                                line.AddNote(openingCountValue.StringValue(Result.course.Event, false));
                            }
                        }

                        activeGroups.Add(group.GroupName, active);
                        visitsCarriedForward.Add(group.GroupName, openingCount);

                        // Per-card groups get an empty visit list for every card number the result
                        // holds at this point.
                        if (!group.ControlGroupNumberOfVisits.PerCard)
                        {
                            controlsVisitedPerGroupTeam.Add(group.GroupName, new List<CourseControl>());
                        }
                        else
                        {
                            controlsVisitedPerGroupCard.Add(group.GroupName, new Dictionary<CardNumber, List<CourseControl>>());

                            foreach (CardNumber cardNumber in Result.cardNumbers)
                                controlsVisitedPerGroupCard[group.GroupName].Add(cardNumber, new List<CourseControl>());
                        }

                        groupToBonusPenalties.Add(group.GroupName, new List<ResultDetailTotal>());
                    }

                    // Every card starts with a null last-group entry, so later lookups by card
                    // always find a key.
                    foreach (CardNumber cardNumber in Result.cardNumbers)
                        lastControlGroupVisitedCard.Add(cardNumber, null);
                }

                /// <summary>
                /// Never marks a punch invalid for this processor.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }
            }
        }
    }
}
