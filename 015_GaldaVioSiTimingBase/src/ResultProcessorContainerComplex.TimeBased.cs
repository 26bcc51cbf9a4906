/*
 * Works out complex-scoring results for one competitor through result processors, each overriding
 * some stages of a shared pipeline: storage set-up, BeforeAllPunches, per-split IsInvalid and
 * ProcessPunch, AfterAllPunches, AfterAllPunches2, CalculateTotal, export columns and footer
 * lines. Each processor keeps per-result state in fields that InitaliseStorage creates, so that
 * call must come before the other hooks. Adjustments that do not come from a punch are added as
 * extra splits: manual bonuses, opening balances, result-time bands and a missing finish. Each one
 * goes through the createSplitForAdjustment callback, whose lambda fills in the new split. The
 * finish-control processor compares a split's finish time with a close time, and the time and
 * points processors apply only when their course settings are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {


            #region FinishControlTimeLimitResultProcessor
		    private partial class FinishControlTimeLimitResultProcessor : ResultProcessorBase
		    {
			    /// <summary>
			    /// Creates the component that ProcessPunch passes the finish time and close time
			    /// to, so storage must be initialised before any punch is processed.
			    /// </summary>
			    public override void InitaliseStorage()
			    {
                    timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();
			    }

                /// <summary>
                /// This processor never marks a split invalid; it only adds a bonus or penalty to
                /// splits that other processors left valid.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Acts only when every nested condition holds: the split is valid, its control is
                /// set up as a finish control, that finish control has a time-limit bonus or
                /// penalty, and the split has a finish time.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.FinishControl != null)
                        {
                            if (split.CourseControl.ComplexScoringConfig.FinishControl.TimeLimitBonusOrPenalty != null)
                            {
                                // With no finish time there is nothing to compare with the close
                                // time, so the split is left unchanged.
                                if (split.FinishTime != null)
                                {
                                    // Nullable so that "no limit configured" can be told apart
                                    // from a zero time limit; a configured zero still reaches the
                                    // component.
                                    TimeSpan? close = null;
                                    // A time limit on the finish control itself takes precedence
                                    // over the course time limit, which in turn takes precedence
                                    // over the ralritro close time. If none is
                                    // configured, close stays null and no time-limit bonus or
                                    // penalty is applied.
                                    if (split.CourseControl.TimeLimitConfig != null)
                                    {
                                        if (split.CourseControl.TimeLimitConfig != null)
                                        {
                                            close = split.CourseControl.TimeLimitConfig.TimeLimit;
                                        }
                                    }
                                    else if (Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                                    {
                                        close = Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
                                    }
                                    else if (Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings != null)
                                    {
                                        // The close time comes from the result together with the
                                        // course's RalriTro close setting rather than from a fixed
                                        // value.
                                        close = RalriTroResultComponent.CloseTime(Result, Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Close);
                                    }

                                    // The finish time and the chosen close time are both handed to
                                    // the component, which does the comparison; the last argument
                                    // is passed as null here.
                                    if (close != null)
                                    {
                                        timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(split, split.CourseControl.ComplexScoringConfig.FinishControl.TimeLimitBonusOrPenalty, split.FinishTime.Value, close.Value, null);
                                    }
                                }
                            }
                        }
                    }
                }
		    }
		    #endregion

            #region TimeBasedResultProcessor
		    /// <summary>
		    /// Scores a course by elapsed time: time controls are applied per split, manual and
		    /// banded bonuses or penalties become adjustment splits, a finish time is supplied when
		    /// the course has no finish control, and a failed result has its total replaced by a
		    /// fail time.
		    /// </summary>
		    private class TimeBasedResultProcessor : ResultProcessorBase
		    {
                private TimeControlResultComponent timeControlComponent;
                private ManualTimeControlResultComponent manualTimeControlResultComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyComponent;
                /// <summary>
                /// Unlike the other components this one is not created in InitaliseStorage; it is
                /// set in AfterAllPunches2 only when a time bonus exists and a bonus-time ranking
                /// is configured, so it can still be null when ExportColumns runs.
                /// </summary>
                private RankingTimeResultComponent rankingTimeResultComponent;

                public TimeBasedResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// The other members read TimeSettings without a null check, so they depend on the
                /// processor being used only when this returns true.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings != null; }
                }

			    /// <summary>
			    /// Each call replaces the components, so state from an earlier result does not
			    /// carry over.
			    /// </summary>
			    public override void InitaliseStorage()
			    {
                    timeControlComponent = new TimeControlResultComponent();
                    manualTimeControlResultComponent = new ManualTimeControlResultComponent();
                    bonusPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();
			    }

                /// <summary>
                /// For each configured manual bonus/penalty field, reads the entry's manual value
                /// and, when it is a non-zero seconds value, adds an adjustment split named after
                /// the field that records the time as a bonus or a penalty, plus a descriptive
                /// note.
                /// </summary>
                public override void BeforeAllPunches(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    // Base set-up runs first so any adjustments it creates come before the manual
                    // ones.
                    base.BeforeAllPunches(createSplitForAdjustment);

                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.ManualBonusPenaltyField != null)
                    {
                        foreach (var field in Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.ManualBonusPenaltyField)
                        {
                            // The as cast gives null both when no value is stored and when the
                            // stored value is not a seconds value, so either case is skipped.
                            var manValue = Result.Entry.GetManualValue(field.Value) as ManualValueSeconds;
                            if (manValue != null)
                            {
                                // A zero value would add an adjustment split with no effect, so
                                // none is created.
                                if (manValue.ValueAsTimeSpan != TimeSpan.Zero)
                                {
                                    // The lambda captures field and manValue; each foreach
                                    // iteration has its own variables, so every split gets its own
                                    // field's value and penalty flag.
                                    createSplitForAdjustment(Result, CommonFunctions.FormatEnumName(field.Value), false, 
                                        (SplitWorking split) => 
                                            {
                                                new ResultDetail(split, field.CustomOutputGroup).AddTime(manValue.ValueAsTimeSpan, field.IsPenalty);
                                                split.AddNote(ManualValuePrototype.DisplayDescription(manValue));
                                            });
                                }
                            }
                        }

                    }
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// A control can carry both a time control and a manual time control configuration;
                /// both are processed, the time control first, and invalid splits get neither.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.TimeControl != null)
                        {
                            timeControlComponent.ProcessPunch(split, split.CourseControl, split.CourseControl.ComplexScoringConfig.TimeControl);
                        }

                        if (split.CourseControl.ComplexScoringConfig.ManualTimeControl != null)
                        {
                            manualTimeControlResultComponent.ProcessPunch(split, split.CourseControl.ComplexScoringConfig.ManualTimeControl);
                        }
                    }
                }

                /// <summary>
                /// When the running total has no finish time, searches the course variant's
                /// controls for one configured as a finish control. Only if none exists is a "No
                /// Finish Control" split added that sets the finish time. For example, with no
                /// finish control and a course time limit of 90:00, the split gets
                /// FinishTimeAdjust(90:00). A course that has a finish control which was not
                /// punched keeps its null finish time.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    if (getSplitTotal().FinishTime == null)
                    {
                        bool finishControlFound = false;
                        // The search stops at the first finish control found; only whether one
                        // exists matters.
                        foreach (var control in Result.CourseVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.FinishControl != null)
                            {
                                finishControlFound = true;
                                break;
                            }
                        }
                        // With no finish control on the course, the finish time is set from the
                        // course time limit, then the ralritro close time, and otherwise
                        // zero. The split is created with the flag set to true, the same value the
                        // points opening balance passes when it has a zero value and no label.
                        if (!finishControlFound)
                        {
                            // Every branch below assigns this, and the lambda captures the final
                            // value.
                            TimeSpan finishTime;
                            if (Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                            {
                                finishTime = Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
                            }
                            else if (Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings != null)
                            {
                                finishTime = RalriTroResultComponent.CloseTime(Result, Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Close);
                            }
                            else
                            {
                                finishTime = TimeSpan.Zero;
                            }

                            createSplitForAdjustment(Result, "No Finish Control", true,
                                (SplitWorking split) =>
                                    {
                                        split.FinishTimeAdjust(finishTime);
                                    });
                        }
                    }
                }

                /// <summary>
                /// When the total exists, adds one adjustment split for every result-time band that
                /// contains it. Then, if a time bonus was earned and a bonus-time ranking is
                /// configured, registers that bonus with the ranking coordinator and adds a split
                /// noting that it is ranked later.
                /// </summary>
                public override void AfterAllPunches2(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches2(getSplitTotal, createSplitForAdjustment);

                    var total = getSplitTotal().Total;
                    if (total != null)
                    {
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.ResultTimeBonusPenalty != null)
                        {
                            foreach (var resultTimeBonusPenalty in Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.ResultTimeBonusPenalty)
                            {
                                // Each band covers TimeFrom to TimeTo with both ends included, and
                                // a null TimeTo leaves it open above. Bands can overlap: with
                                // bands 0:00–60:00 and 60:00–open, a total of exactly 60:00 passes
                                // both checks and gets both adjustments.
                                if (getSplitTotal().Total.Value >= resultTimeBonusPenalty.TimeFrom)
                                {
                                    if (resultTimeBonusPenalty.TimeTo != null)
                                    {
                                        if (getSplitTotal().Total.Value > resultTimeBonusPenalty.TimeTo.Value)
                                        {
                                            continue;
                                        }
                                    }

                                    createSplitForAdjustment(Result, resultTimeBonusPenalty.Description, false,
                                            (SplitWorking split) =>
                                            {
                                                // No course control is passed, because the
                                                // adjustment comes from the band and not from a
                                                // punch.
                                                bonusPenaltyComponent.ProcessPunch(split, null, resultTimeBonusPenalty.BonusPenaltyTimeOrPoints);
                                            });
                                }
                            }
                        }
                    }
                    // This check runs even when the total is null, so a bonus can be ranked for a
                    // result that has no total.
                    var bonus = getSplitTotal().ResultDetailTotals.TimeBonus;
                    if (bonus != null)
                    {
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.BonusTimeRanking != null)
                        {
                            // The returned component is kept so that ExportColumns can later
                            // output its Bonus; the same description is used for the note split.
                            rankingTimeResultComponent = RankingTimeResultComponent.AddToRankingCoordinator(Result, Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.BonusTimeRanking.Description, Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.BonusTimeRanking.RankingTime, getSplitTotal().ResultDetailTotals.TimeBonus.Value);
                            createSplitForAdjustment(Result, Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.BonusTimeRanking.Description, false,
                                    (SplitWorking split) =>
                                    {
                                        split.AddNote("Ranked later");
                                    });
                        }
                    }
                }

                /// <summary>
                /// Starts from the base total and changes it only for a failed result when a fail
                /// time is configured. Worked example: fail time 120:00 with
                /// KeepFinishTimeIfGreater, finish 130:00, bonus 5:00, penalty 2:00 and
                /// LoseAllBonus false gives 130:00 − 5:00 + 2:00 = 127:00. With a finish of 110:00
                /// the base becomes 120:00, giving 117:00.
                /// </summary>
                public override ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    var retval = base.CalculateTotal(splitFinal);

                    var resultDetailTotals = splitFinal.ResultDetailTotals;
                    if (resultDetailTotals.Failed)
                    {
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.FailTime != null)
                        {
                            // The finish time replaces the fail time only when the flag is set, a
                            // finish time exists and it is at least the fail time; at exact
                            // equality both choices give the same value.
                            var failtime =
                                (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.FailTime
                                         .KeepFinishTimeIfGreater && splitFinal.FinishTime != null &&
                                 splitFinal.FinishTime.Value >=
                                 Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.FailTime.Time) ?
                                    splitFinal.FinishTime.Value :
                                    Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.FailTime.Time;

                            // With LoseAllBonus the earned time bonus is ignored, but penalties
                            // below are always added, so a failed result can only gain time from
                            // penalties.
                            if (!Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.FailTime.LoseAllBonus)
                            {
                                if (resultDetailTotals.TimeBonus != null)
                                {
                                    failtime -= resultDetailTotals.TimeBonus.Value;
                                }
                            }
                            if (resultDetailTotals.TimePenalty != null)
                            {
                                failtime += resultDetailTotals.TimePenalty.Value;
                            }

                            retval = new ModifyTime(failtime);
                        }
                    }

                    return retval;
                }

                /// <summary>
                /// Appends result time, total bonus and total penalty columns. The fail and ranking
                /// columns depend only on the course configuration, not on the entry, so every
                /// entry on the course gets the same column layout; an entry with no ranking
                /// component passes a null bonus.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    var retval = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    retval.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, splitTotal.Total, "Result Time"));
                    retval.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, splitTotal.ResultDetailTotals.TimeBonus, "Total Bonus"));
                    retval.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, splitTotal.ResultDetailTotals.TimePenalty, "Total Penalty"));

                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.FailTime != null)
                    {
                        // Failed entries show the label and others show an empty string; the label
                        // is also the column heading.
                        retval.Add(new ExportColumnString(entry, splitTotal.ResultDetailTotals.Failed ? FailLabel : string.Empty, FailLabel));
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.BonusTimeRanking != null)
                    {
                        retval.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, rankingTimeResultComponent != null ? rankingTimeResultComponent.Bonus : null, Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.BonusTimeRanking.Description, false));
                    }

                    return retval.ToArray();
                }

                public override FooterLine[] PrintFooter(SplitTotal splitTotal)
                {
                    var retval = new List<FooterLine>(base.PrintFooter(splitTotal));
                    // TimeSummaryMode is a flags enum, so each footer line is chosen
                    // independently and any combination can be printed.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.TimeSummaryMode.HasFlag(TimeSummaryMode.FinishTime))
                    {
                        retval.Add(FooterLine.TitleAndValue("Finish Time", Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, splitTotal.FinishTime)));
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.TimeSummaryMode.HasFlag(TimeSummaryMode.BonusTime))
                    {
                        // A missing bonus or penalty is printed as zero, whereas the result time
                        // below is passed as it stands, even when null.
                        retval.Add(FooterLine.TitleAndValue("Bonus Time", Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, splitTotal.ResultDetailTotals.TimeBonus ?? TimeSpan.Zero)));
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.TimeSummaryMode.HasFlag(TimeSummaryMode.PenaltyTime))
                    {
                        retval.Add(FooterLine.TitleAndValue("Penalty Time", Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, splitTotal.ResultDetailTotals.TimePenalty ?? TimeSpan.Zero)));
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.TimeSummaryMode.HasFlag(TimeSummaryMode.ResultTime))
                    {
                        string extra = null;
                        // The note is added only when manual bonuses or penalties are possible,
                        // because those are left out of the printed result time.
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.PossibleManualBonusPenalty)
                        {
                            extra = "(not including any manual bonuses/penalties)";
                        }
                        retval.Add(FooterLine.TitleAndValue("Result Time", Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, splitTotal.Total), extra));
                    }

                    return retval.ToArray();
                }

                /// <summary>
                /// Uses the configured fail label, or "Fail Time" when it is null or empty. It
                /// reads FailTime directly, so callers must first check that FailTime is
                /// configured, as ExportColumns does.
                /// </summary>
                private string FailLabel
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.FailTime.Label))
                        {
                            return Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings.FailTime.Label;
                        }
                        return "Fail Time";
                    }
                }
            }
		    #endregion

            #region PointsBasedResultProcessor
		    private partial class PointsBasedResultProcessor : ResultProcessorBase
		    {
                private PointsControlResultComponent pointsControlComponent;
                private ManualPointsControlResultComponent manualPointsControlComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeComponent;
                private ElectronicEstimateResultComponent electronicEstimateResultComponent;
                private MultiplierControlComponent multiplierControlComponent;
                private PrePointResultComponent prePointResultComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Reset to false in InitaliseStorage so a new result starts with no alliance
                /// joined.
                /// </summary>
                private bool joinedAlliance;
                /// <summary>
                /// This and the dictionaries below hold per-points-set state keyed by
                /// PointsSetNumber; InitaliseStorage gives each of them a key for every configured
                /// set.
                /// </summary>
                private Dictionary<int, List<ResultDetailBase>> pointsToTimeConversionBonusPenalty;
                private Dictionary<int, RankingPointsToTimeResultComponent> pointsToTimeRankingComponent;
                private Dictionary<int, ProRataPointsToTimeResultComponent> proRataPointsToTimeResultComponent;
                private Dictionary<int, ProRataPointsToTimeDistributeBonusResultComponent> proRataPointsToTimeDistributeBonusResultComponent;
                private Dictionary<int, ProRataPointsToPointsDistributeBonusResultComponent> proRataPointsToPointsDistributeBonusResultComponent;
                private Dictionary<int, ResultDetail> estimateAdjustments;
                private Dictionary<int, ResultDetailBase> pointsToPointsEstimateBonus;
                private Dictionary<int, int> minScoreForSuccessLevel;
                private Dictionary<int, decimal?> pointsToTimeMultiplier;
                private Dictionary<int, AllianceAverageResultComponent> pointsToTimeMultiplierAllianceAverage;
                /// <summary>
                /// Unlike the other dictionaries, this one only has keys for points sets with
                /// HighlightOverdrawn, and each starts at false.
                /// </summary>
                private Dictionary<int, bool> overdrawn;

                public PointsBasedResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// Applies only when at least one points set is configured; a null array and an
                /// empty array both turn the processor off.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings.Length > 0; }
                }

                /// <summary>
                /// Creates fresh components, two of which take the result or its punch competitors,
                /// and clears the alliance flag. It then pre-seeds every per-set dictionary with an
                /// empty list, null or 0 so later code can index by set number. Two sets with the
                /// same PointsSetNumber would make Dictionary.Add throw.
                /// </summary>
                public override void InitaliseStorage()
                {
                    pointsControlComponent = new PointsControlResultComponent();
                    manualPointsControlComponent = new ManualPointsControlResultComponent();
                    bonusPenaltyRangeComponent = new BonusPenaltyRangeResultComponent();
                    electronicEstimateResultComponent = new ElectronicEstimateResultComponent();
                    multiplierControlComponent = new MultiplierControlComponent(Result);
                    prePointResultComponent = new PrePointResultComponent(Result.PunchCompetitors);
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                    joinedAlliance = false;

                    pointsToTimeConversionBonusPenalty = new Dictionary<int, List<ResultDetailBase>>();
                    pointsToTimeRankingComponent = new Dictionary<int, RankingPointsToTimeResultComponent>();
                    proRataPointsToTimeResultComponent = new Dictionary<int, ProRataPointsToTimeResultComponent>();
                    proRataPointsToTimeDistributeBonusResultComponent = new Dictionary<int, ProRataPointsToTimeDistributeBonusResultComponent>();
                    proRataPointsToPointsDistributeBonusResultComponent = new Dictionary<int, ProRataPointsToPointsDistributeBonusResultComponent>();
                    estimateAdjustments = new Dictionary<int, ResultDetail>();
                    pointsToPointsEstimateBonus = new Dictionary<int, ResultDetailBase>();
                    minScoreForSuccessLevel = new Dictionary<int, int>();
                    pointsToTimeMultiplier = new Dictionary<int, decimal?>();
                    pointsToTimeMultiplierAllianceAverage = new Dictionary<int, AllianceAverageResultComponent>();
                    overdrawn = new Dictionary<int, bool>();

                    // Example: sets 1 and 2 with HighlightOverdrawn only on set 2 give keys 1 and
                    // 2 in every dictionary, but only key 2, mapped to false, in overdrawn.
                    foreach (var points in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        pointsToTimeConversionBonusPenalty.Add(points.PointsSetNumber, new List<ResultDetailBase>());
                        pointsToTimeRankingComponent.Add(points.PointsSetNumber, null);
                        proRataPointsToTimeResultComponent.Add(points.PointsSetNumber, null);
                        proRataPointsToTimeDistributeBonusResultComponent.Add(points.PointsSetNumber, null);
                        proRataPointsToPointsDistributeBonusResultComponent.Add(points.PointsSetNumber, null);
                        estimateAdjustments.Add(points.PointsSetNumber, null);
                        pointsToPointsEstimateBonus.Add(points.PointsSetNumber, null);
                        minScoreForSuccessLevel.Add(points.PointsSetNumber, 0);
                        pointsToTimeMultiplier.Add(points.PointsSetNumber, null);
                        pointsToTimeMultiplierAllianceAverage.Add(points.PointsSetNumber, null);
                        if (points.HighlightOverdrawn)
                        {
                            overdrawn.Add(points.PointsSetNumber, false);
                        }
                    }
                }
		
                /// <summary>
                /// For each points set, first adds an opening-balance split if one is configured,
                /// then one split per non-zero manual bonus/penalty field. The result is that
                /// adjustments are grouped set by set, in the configured order.
                /// </summary>
                public override void BeforeAllPunches(CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.BeforeAllPunches(createSplitForAdjustment);

                    foreach (var pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings)
                    {
                        if (pointsSettings.OpeningBalance != null)
                        {
                            // The third argument is true only for a zero balance with no label:
                            // balance 0 with a null label gives true, while balance 0 labelled
                            // "Start" or balance 10 gives false.
                            createSplitForAdjustment(Result, pointsSettings.OpeningBalanceLabel, pointsSettings.OpeningBalance.Value == 0 && string.IsNullOrEmpty(pointsSettings.OpeningBalanceLabel), (SplitWorking openingBalance) =>
                            {
                                // The opening balance is added as plain points to its own set,
                                // with no custom output group.
                                new ResultDetail(openingBalance, null).AddPoints(pointsSettings.PointsSetNumber, pointsSettings.OpeningBalance.Value);
                            });
                        }

                        if (pointsSettings.ManualBonusPenaltyField != null)
                        {
                            foreach (var field in pointsSettings.ManualBonusPenaltyField)
                            {
                                // Only decimal manual values count here; a missing value or one of
                                // another type gives null and is skipped.
                                var manValue = Result.Entry.GetManualValue(field.Value) as ManualValueDecimal;
                                if (manValue != null)
                                {
                                    // Zero values are skipped so that no empty adjustment split is
                                    // created.
                                    if (manValue.Value != 0)
                                    {
                                        createSplitForAdjustment(Result, CommonFunctions.FormatEnumName(field.Value), false, (SplitWorking split) =>
                                        {

                                            // The value goes to this points set as penalty or
                                            // bonus points according to the field's IsPenalty
                                            // flag.
                                            if (field.IsPenalty)
                                            {
                                                new ResultDetail(split, field.CustomOutputGroup).AddPenaltyPoints(pointsSettings.PointsSetNumber, manValue.Value);
                                            }
                                            else
                                            {
                                                new ResultDetail(split, field.CustomOutputGroup).AddBonusPoints(pointsSettings.PointsSetNumber, manValue.Value);
                                            }
                                            split.AddNote(ManualValuePrototype.DisplayDescription(manValue));
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// A split is invalid if any points-control configuration on its control reports it
                /// invalid. The loop does not stop at the first one, so IsInvalid is called on the
                /// component for every configuration.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    var isInvalid = false;

                    if (split.CourseControl.ComplexScoringConfig.PointsControl != null)
                    {
                        foreach (var pointsControl in split.CourseControl.ComplexScoringConfig.PointsControl)
                        {
                            if (pointsControlComponent.IsInvalid(split, pointsControl))
                            {
                                isInvalid = true;
                            }
                        }
                    }

                    return isInvalid;
                }
		    }
		    #endregion
        }

    }
}
