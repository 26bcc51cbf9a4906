/*
 * Nested result processors score one competitor's result under a course's complex scoring
 * configuration. Each processor reports through ProcessorApplies whether its settings exist.
 * Components are created in InitaliseStorage, and later calls use them, so that call must come
 * first. Punches then pass through IsInvalid and ProcessPunch with the invalid flag. Processors
 * add lines and details to the shared ComplexScoringResult, and the time processor turns them into
 * a final time in CalcFinalResult. ExportColumns and PrintFooter extend the base class's lists
 * rather than replacing them, so columns and footer rows from every layer are kept.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Constants;

#endregion

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {

        private static partial class ResultProcessorContainer
        {
            #region ExportControlsVisitedResultProcessor Helper

            private partial class ExportControlsVisitedResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Records the published code of a control only when the punch is valid, and the
                /// Contains check keeps each code out of the collection a second time. An invalid
                /// visit adds nothing, but a later valid visit to the same control is still
                /// recorded.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid && !controlsVisited.Contains(punch.Control.ControlMaster.PublishedCode))
                        controlsVisited.Add(punch.Control.ControlMaster.PublishedCode);
                }

                /// <summary>
                /// Adds one string column after the base columns, joining the collected codes with
                /// the course's configured delimiter. For example, visits to 31, 45 and 31 with
                /// delimiter ";" export the two codes once each, joined by ";".
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> retVal = new List<ExportColumn>(base.ExportColumns);
                        retVal.Add(new ExportColumnString(Result.entryConcrete, String.Join(Result.course.ComplexScoringConfig.ExportControlsVisited.Delimiter, controlsVisited.ToArray()),
                                                          "Controls Visited"));
                        return retVal.ToArray();
                    }
                }
            }

            #endregion

            #region CourseTimeLimitPenaltyResultProcessor Helper

            /// <summary>
            /// Applies the course-wide time-limit bonus or penalty when a finish control is
            /// punched, and keeps the resulting total so it can be exported as "Finish Penalty".
            /// </summary>
            private class CourseTimeLimitPenaltyResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Stays null until a qualifying finish punch is processed, so entries without one
                /// export the column with a null detail.
                /// </summary>
                ResultDetailTotal finishBonusOrPenalty;
                TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();

                public CourseTimeLimitPenaltyResultProcessor(ComplexScoringResult result) : base(result)
                { }

                /// <summary>
                /// Both the settings object and its bonus-or-penalty array must be present.
                /// ProcessPunch dereferences both without further checks, so it depends on this
                /// gate.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.CourseTimeLimitSettings != null &&
                                Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty != null; }
                }

                /// <summary>
                /// Acts only on valid punches at controls with a finish configuration, and returns
                /// false on every path.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid && punch.Control.ComplexScoringConfig.FinishControl != null)
                    {
                        ComplexScoringConfig.TimeLimitBonusOrPenalty[] penalties;

                        // With BonusForSuccessOnly set, the configured list is first passed
                        // through FilterBonusOrPenalties with false; otherwise the whole list is
                        // used.
                        if (Result.course.ComplexScoringConfig.CourseTimeLimitSettings.BonusForSuccessOnly)
                            penalties = timeLimitBonusOrPenaltyResultComponent.FilterBonusOrPenalties(Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty, false);
                        else
                            penalties = Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty;

                        // Needs at least one entry and a finish time. A later qualifying finish
                        // punch overwrites the stored total, so the last one processed is what
                        // gets exported.
                        if (penalties.Length > 0 && Result.finishTime.HasValue)
                            finishBonusOrPenalty = timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(Result, line, penalties, Result.finishTime.Value, Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit);
                    }

                    return false;
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> retVal = new List<ExportColumn>(base.ExportColumns);
                        // Exports the stored total under "Finish Penalty"; the final false
                        // argument is passed through unchanged.
                        retVal.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, finishBonusOrPenalty, "Finish Penalty", false));
                        return retVal.ToArray();
                    }
                }
            }
            #endregion

            #region FinishControlTimeLimitResultProcessor Helper

            /// <summary>
            /// Applies bonuses or penalties defined on an individual finish control, measured
            /// against a time limit chosen per punch, instead of the single course-wide list.
            /// </summary>
            private class FinishControlTimeLimitResultProcessor : ResultProcessorBaseNew
            {
                TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent;

                public FinishControlTimeLimitResultProcessor(ComplexScoringResult result) : base(result)
                { }

                /// <summary>
                /// Scans the controls of the course's only variant and returns true at the first
                /// one whose finish configuration carries a bonus-or-penalty list; with no such
                /// control it returns false.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl crc in Result.course.OnlyVariant.Controls)
                        {
                            if (crc.ComplexScoringConfig.FinishControl != null &&
                                crc.ComplexScoringConfig.FinishControl.TimeLimitBonusOrPenalty != null)
                                return true;
                        }

                        return false;
                    }
                }

                /// <summary>
                /// The component is created here rather than at declaration, so ProcessPunch
                /// depends on this running first.
                /// </summary>
                public override void InitaliseStorage()
                {
                    timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();
                }

                /// <summary>
                /// This processor never rejects a punch, so the invalid flag ProcessPunch receives
                /// comes from other processors or the base class.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }

                /// <summary>
                /// All four conditions must hold: a valid punch, a finish configuration on the
                /// punched control, a bonus-or-penalty list on it, and a finish time. Unlike the
                /// course-wide processor, the detail returned by ApplyBonusesOrPenalties is not
                /// kept here.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid && punch.Control.ComplexScoringConfig.FinishControl != null &&
                        punch.Control.ComplexScoringConfig.FinishControl.TimeLimitBonusOrPenalty != null && Result.finishTime.HasValue)
                    {
                        // The time limit is taken from the first of these that exists: the
                        // control's own limit in seconds, then the course time limit, then the
                        // RalriTro close time. With none of them set, no bonus or penalty is
                        // applied.
                        TimeSpan? timeLimit = null;

                        // The control's limit is stored in seconds and converted, for example 5400
                        // becomes 1:30:00. The course and close values are assigned directly as
                        // time values.
                        if (punch.Control.TimeLimitConfig != null && punch.Control.TimeLimitConfig != null)
                            timeLimit = TimeSpan.FromSeconds(punch.Control.TimeLimitConfig.TimeLimitSeconds);
                        else if (Result.course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                            timeLimit = Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
                        else if (Result.course.ComplexScoringConfig.RalriTroSettings != null)
                            timeLimit = Result.course.ComplexScoringConfig.RalriTroSettings.Close;

                        if (timeLimit != null)
                            timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(Result, line, punch.Control.ComplexScoringConfig.FinishControl.TimeLimitBonusOrPenalty, Result.finishTime.Value,
                                                                                           timeLimit.Value);
                    }
                }
            }

            #endregion

            #region TimeBasedResultProcessor Helper

            /// <summary>
            /// Produces a time-based score: the finish time, minus bonus time, plus penalty time. A
            /// fail time can replace that base, and result-time bands can add further bonus or
            /// penalty lines.
            /// </summary>
            private class TimeBasedResultProcessor : ResultProcessorBaseNew
            {
                TimeControlResultComponent timeControlComponent;
                ManualTimeControlResultComponent manualTimeControlResultComponent;
                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyComponent;
                /// <summary>
                /// Holds the controls that have already earned a standard split bonus, so IsInvalid
                /// can reject a repeat visit.
                /// </summary>
                VisitedBeforeComponent standardBonusVisitedBeforeComponent;

                /// <summary>
                /// Details for the two fixed manual fields, kept for export. Each is null when the
                /// entry has no such value or its value is zero.
                /// </summary>
                ResultDetail manualBonus, manualPenalty;

                public TimeBasedResultProcessor(ComplexScoringResult result) : base(result)
                { }

                /// <summary>
                /// Applies whenever TimeSettings exists. Later members read TimeSettings and its
                /// children without a null check on TimeSettings itself.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.TimeSettings != null;
                    }
                }

                /// <summary>
                /// Besides creating components, this adds the manual adjustment lines to the result
                /// at once. They are therefore in place before any punch is processed or any total
                /// is calculated.
                /// </summary>
                public override void InitaliseStorage()
                {
                    timeControlComponent = new TimeControlResultComponent();
                    manualTimeControlResultComponent = new ManualTimeControlResultComponent();
                    bonusPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    standardBonusVisitedBeforeComponent = new VisitedBeforeComponent();
                    // The "as" casts yield null when the named value is missing or is not a
                    // seconds value, and AddManualBonusPenalty then adds nothing.
                    manualBonus = AddManualBonusPenalty(false, Result.entry.GetManualValue("TimeBonusAdjust") as ManualValue.ManualValueSeconds, "Manual Bonus");
                    manualPenalty = AddManualBonusPenalty(true, Result.entry.GetManualValue("TimePenaltyAdjust") as ManualValue.ManualValueSeconds, "Manual Penalty");

                    // Initialise every ManualField that could be in use by any other than just the 2 defined above.
                    // that way we handle custom results as well.
                    if (Result.course.ComplexScoringConfig.TimeSettings.ManualBonusPenaltyField != null)
                    {
                        // Each configured field is looked up by its Value name. The line
                        // description is that name run through FormatEnumName, and IsPenalty
                        // decides whether the time counts as a bonus or a penalty.
                        foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSettingsManualBonusPenaltyField tsmbpf in Result.course.ComplexScoringConfig.TimeSettings.ManualBonusPenaltyField)
                        {
                            ComplexScoringResult.ResultDetail rd =
                                AddManualBonusPenalty(tsmbpf.IsPenalty,
                                                      Result.entry.GetManualValue(tsmbpf.Value) as ManualValue.ManualValueSeconds,
                                                      GaldaVio.Base.CommonFunctions.FormatEnumName(tsmbpf.Value));
                            // A detail is attached to a custom output group only when one was
                            // created and the field names a group; the group is then looked up by
                            // that name.
                            if (rd != null && !String.IsNullOrEmpty(tsmbpf.CustomOutputGroup))
                                Result.customOutputGroups[tsmbpf.CustomOutputGroup].Add(rd);
                        }
                    }
                }

                /// <summary>
                /// Builds a line with no punch, carrying the manual time as a bonus or a penalty
                /// according to isPenalty, with a note from the value's display description.
                /// Returns the detail, or null when the value is missing or zero, so a zero
                /// adjustment leaves no line.
                /// </summary>
                private ResultDetail AddManualBonusPenalty(bool isPenalty, ManualValue.ManualValueSeconds manValue, string lineDescription)
                {
                    ResultDetail retVal = null;
                    if (manValue != null && manValue.ValueAsTimeSpan != TimeSpan.Zero)
                    {
                        ResultLine manualLine = new ResultLine(Result, null, false);
                        manualLine.DescriptionForNoPunch = lineDescription;
                        retVal = new ResultDetail(Result, manualLine);
                        retVal.AddTime(manValue.ValueAsTimeSpan, isPenalty);
                        manualLine.AddNote(ManualValueHelper.DisplayDescription(manValue));
                        Result.AddLine(manualLine);
                    }
                    return retVal;
                }

                /// <summary>
                /// A punch is invalid only when its standard split carries a bonus and that control
                /// has already recorded a bonus visit. Punches with only a penalty are never
                /// rejected here.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool retVal = false;

                    if (punch.StandardSplit.Bonus != null && standardBonusVisitedBeforeComponent.VisitedBefore(punch.Control))
                    {
                        line.AddNote("Visited before");
                        retVal = true;
                    }

                    return retVal;
                }

                /// <summary>
                /// A standard split penalty is added before the invalid check, so it counts even on
                /// an invalid punch. Bonuses and time-control processing are applied only to valid
                /// punches.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (punch.StandardSplit.Penalty != null)
                        new ResultDetail(Result, line).AddPenaltyTime(punch.StandardSplit.Penalty.Value);

                    if (!invalid)
                    {
                        if (punch.StandardSplit.Bonus != null)
                        {
                            new ResultDetail(Result, line).AddBonusTime(punch.StandardSplit.Bonus.Value);
                            // The visit is recorded after the bonus is added, so the first visit
                            // earns it and the next one fails IsInvalid. For example, a control
                            // with a 2:00 bonus punched twice yields 2:00 once.
                            standardBonusVisitedBeforeComponent.AddControlVisit(punch.Control);
                        }

                        if (punch.Control.ComplexScoringConfig.TimeControl != null)
                            timeControlComponent.ProcessPunch(Result, line, punch.Control, punch.Control.ComplexScoringConfig.TimeControl);

                        if (punch.Control.ComplexScoringConfig.ManualTimeControl != null)
                            manualTimeControlResultComponent.ProcessPunch(Result, line, punch.Control, punch.Control.ComplexScoringConfig.ManualTimeControl);
                    }
                }

                /// <summary>
                /// Calculates the time once, then matches it against the configured result-time
                /// bands. Any band lines are added, and the time is calculated again so those lines
                /// are included.
                /// </summary>
                public override void CalcFinalResult()
                {
                    CalcResultInternal();

                    if (Result.TimeResult.HasValue && Result.course.ComplexScoringConfig.TimeSettings.ResultTimeBonusPenalty != null && Result.course.ComplexScoringConfig.TimeSettings.ResultTimeBonusPenalty.Length > 0)
                    {
                        foreach (ComplexScoringConfig.ResultTimeBonusPenalty rt in Result.course.ComplexScoringConfig.TimeSettings.ResultTimeBonusPenalty)
                        {
                            // Both ends of a band are inclusive, and a null TimeTo leaves the band
                            // open-ended. For example, a result of 45:00 matches 40:00–50:00 and
                            // 45:00–null, but not 46:00–50:00. The loop does not stop at a match,
                            // so every matching band adds its line.
                            if (Result.TimeResult.Value >= rt.TimeFrom && (rt.TimeTo == null || Result.TimeResult.Value <= rt.TimeTo.Value))
                            {
                                ResultLine resultLine = new ResultLine(Result, null, false);
                                resultLine.DescriptionForNoPunch = rt.Description;
                                // The punch and control arguments are null because a band line
                                // comes from the result time, not from a control visit.
                                bonusPenaltyComponent.ProcessPunch(Result, resultLine, null, rt.BonusPenaltyTimeOrPoints, null);
                                Result.AddLine(resultLine);
                            }
                        }

                        // Bands are chosen using only the first-pass time. If band lines shift the
                        // result across another band's range, that band is not applied.
                        CalcResultInternal();
                    }
                }

                /// <summary>
                /// Starts by clearing timeResult, so a second call recomputes from scratch instead
                /// of adding to the previous value.
                /// </summary>
                private void CalcResultInternal()
                {
                    Result.timeResult = null;

                    TimeSpan? finishTimeAdjusted = Result.finishTime;

                    // The substitute applies only when there is no finish time and no
                    // finish-control visit: the course time limit first, else the RalriTro close
                    // time, else zero. With a finish control but no finish time,
                    // finishTimeAdjusted stays null and timeResult stays null unless the fail rule
                    // sets it.
                    if (finishTimeAdjusted == null && !Result.gotFinishControl)
                    {
                        if (Result.course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                            finishTimeAdjusted = Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
                        else if (Result.course.ComplexScoringConfig.RalriTroSettings != null)
                            finishTimeAdjusted = Result.course.ComplexScoringConfig.RalriTroSettings.Close;
                        else
                            finishTimeAdjusted = TimeSpan.Zero;
                    }

                    // Totals are read fresh on every call, not cached in the processor.
                    ResultDetailTotal totals = Result.ResultDetailTotals;

                    // For example, a finish of 1:00:00 with 5:00 bonus and 2:00 penalty gives
                    // 0:57:00. When finishTimeAdjusted is null, timeResult stays null at this
                    // point.
                    if (finishTimeAdjusted != null)
                    {
                        Result.timeResult = finishTimeAdjusted.Value;

                        if (totals.TimeBonus != null)
                            Result.timeResult -= totals.TimeBonus.Value;
                        if (totals.TimePenalty != null)
                            Result.timeResult += totals.TimePenalty.Value;
                    }

                    // A failed result replaces the base time with the fail time. The exception is
                    // KeepFinishTimeIfGreater with an adjusted finish at or above the fail time,
                    // where that finish is kept. For example, fail time 2:00:00, finish 1:30:00,
                    // 10:00 penalty, and LoseAllBonus set gives 2:10:00.
                    if (totals.Failed && Result.course.ComplexScoringConfig.TimeSettings.FailTime != null)
                    {
                        if (Result.course.ComplexScoringConfig.TimeSettings.FailTime.KeepFinishTimeIfGreater &&
                            finishTimeAdjusted != null && finishTimeAdjusted.Value >= Result.course.ComplexScoringConfig.TimeSettings.FailTime.Time)
                            Result.timeResult = finishTimeAdjusted.Value;
                        else
                            Result.timeResult = Result.course.ComplexScoringConfig.TimeSettings.FailTime.Time;

                        // Bonus time is subtracted again only when LoseAllBonus is off. Penalty
                        // time is added in either case.
                        if (!Result.course.ComplexScoringConfig.TimeSettings.FailTime.LoseAllBonus && totals.TimeBonus != null)
                            Result.timeResult -= totals.TimeBonus.Value;

                        if (totals.TimePenalty != null)
                            Result.timeResult += totals.TimePenalty.Value;
                    }
                }

                /// <summary>
                /// Exports the result time, total bonus, total penalty and both manual details; the
                /// manual details may be null. A fail column is added only when FailTime is
                /// configured, holding the label for failed entries and an empty string otherwise.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> retVal = new List<ExportColumn>(base.ExportColumns);
                        retVal.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, Result.TimeResult, "Result Time"));

                        ResultDetailTotal totals = Result.ResultDetailTotals;
                        retVal.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, totals.TimeBonus, "Total Bonus"));
                        retVal.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, totals.TimePenalty, "Total Penalty"));

                        retVal.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, manualBonus, "Manual Bonus", false));
                        retVal.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, manualPenalty, "Manual Penalty", false));

                        if (Result.course.ComplexScoringConfig.TimeSettings.FailTime != null)
                            retVal.Add(new ExportColumnString(Result.entryConcrete, Result.ResultDetailTotals.Failed ? FailLabel : String.Empty, FailLabel));

                        return retVal.ToArray();
                    }
                }

                /// <summary>
                /// Each footer row is a string array, with a label followed by a value. Each
                /// TimeSummaryMode flag that is set adds its row, so any combination of flags
                /// selects the rows shown.
                /// </summary>
                public override string[][] PrintFooter
                {
                    get
                    {
                        List<string[]> retVal = new List<string[]>(base.PrintFooter);

                        // The flags are tested with a bitwise AND, so this row appears whenever
                        // the FinishTime bit is set, whatever other bits are also set.
                        if ((Result.course.ComplexScoringConfig.TimeSettings.TimeSummaryMode & ComplexScoringConfig.TimeSummaryMode.FinishTime) > 0)
                            retVal.Add(new string[] { "Finish Time", Result.course.Event.CombinedEvent.FormatTimespanElapsed(Result.finishTime) });

                        // A missing bonus total is printed as zero time rather than as an empty
                        // value; the penalty row below does the same.
                        if ((Result.course.ComplexScoringConfig.TimeSettings.TimeSummaryMode & ComplexScoringConfig.TimeSummaryMode.BonusTime) > 0)
                            retVal.Add(new string[] { "Bonus Time", Result.course.Event.CombinedEvent.FormatTimespanElapsed
                                (Result.ResultDetailTotals.TimeBonus != null ? Result.ResultDetailTotals.TimeBonus.Value : TimeSpan.Zero) });

                        if ((Result.course.ComplexScoringConfig.TimeSettings.TimeSummaryMode & ComplexScoringConfig.TimeSummaryMode.PenaltyTime) > 0)
                            retVal.Add(new string[] { "Penalty Time", Result.course.Event.CombinedEvent.FormatTimespanElapsed
                                (Result.ResultDetailTotals.TimePenalty != null ? Result.ResultDetailTotals.TimePenalty.Value : TimeSpan.Zero) });

                        if ((Result.course.ComplexScoringConfig.TimeSettings.TimeSummaryMode & ComplexScoringConfig.TimeSummaryMode.ResultTime) > 0)
                        {
                            List<string> strings = new List<string>();
                            strings.Add("Result Time");
                            strings.Add(Result.course.Event.CombinedEvent.FormatTimespanElapsed(Result.TimeResult));
                            // With PossibleManualBonusPenalty set, the result row gets a third
                            // cell warning that manual adjustments are not included.
                            if (Result.course.ComplexScoringConfig.TimeSettings.PossibleManualBonusPenalty)
                                strings.Add("(not including any manual bonuses/penalties)");

                            retVal.Add(strings.ToArray());
                        }

                        // This row shows the configured fail time itself, not the entry's own
                        // result.
                        if (Result.course.ComplexScoringConfig.TimeSettings.FailTime != null)
                            retVal.Add(new string[] { FailLabel, Result.course.Event.CombinedEvent.FormatTimespanElapsed(Result.course.ComplexScoringConfig.TimeSettings.FailTime.Time)});

                        return retVal.ToArray();
                    }
                }

                /// <summary>
                /// Returns the configured label, or "Fail Time" when it is null or empty. It reads
                /// FailTime.Label directly, and both callers check FailTime for null first.
                /// </summary>
                private string FailLabel
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.TimeSettings.FailTime.Label))
                            return Result.course.ComplexScoringConfig.TimeSettings.FailTime.Label;
                        else
                            return "Fail Time";
                    }
                }
            }

            #endregion

            #region PointsBasedResultProcessor Helper

            private partial class PointsBasedResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// The components below are created in InitaliseStorage, so they are null until
                /// that runs.
                /// </summary>
                PointsControlResultComponent pointsControlComponent;
                ManualPointsControlResultComponent manualPointsControlComponent;
                BonusPenaltyRangeResultComponent bonusPenaltyRangeComponent;
                ElectronicEstimateResultComponent electronicEstimateResultComponent;

                MultiplierControlComponent multiplierControlComponent;
                VisitedBeforeComponent standardPointsVisitedBeforeComponent;

                bool joinedAlliance;

                /// <summary>
                /// Each dictionary from here down is keyed by PointsSetNumber. InitaliseStorage
                /// gives each one an entry for every configured points set, mostly as null or empty
                /// placeholders.
                /// </summary>
                Dictionary<int, List<ResultDetailBase>> pointsToTimeConversionBonusPenalty;

                Dictionary<int, RankingPointsResultComponent> pointsToTimeRankingComponent;
                Dictionary<int, ProRataPointsToTimeResultComponent> proRataPointsToTimeResultComponent;
                Dictionary<int, ProRataPointsToTimeDistributeBonusResultComponent> proRataPointsToTimeDistributeBonusResultComponent;
                Dictionary<int, ProRataPointsToPointsDistributeBonusResultComponent> proRataPointsToPointsDistributeBonusResultComponent;

                Dictionary<int, Dictionary<string, RankingPointsResultComponent>> manualValueRankingPointsResultComponent;

                Dictionary<int, ResultDetail> estimateAdjustments;
                Dictionary<int, ResultDetailBase> pointsToPointsEstimateBonus;

                Dictionary<int, int> minScoreForSuccessLevel;

                Dictionary<int, decimal?> pointsToTimeMultiplier;
                Dictionary<int, AllianceAverageResultComponent> pointsToTimeMultiplierAllianceAverage;

                public PointsBasedResultProcessor(ComplexScoringResult result) : base(result)
                { }

                /// <summary>
                /// Requires a non-null, non-empty PointsSettings array.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.PointsSettings != null && Result.course.ComplexScoringConfig.PointsSettings.Length > 0;
                    }
                }

                /// <summary>
                /// Creates the components and then walks the points sets, seeding every per-set
                /// dictionary so that a lookup by any configured set number finds its key.
                /// Dictionary.Add throws if two sets share a PointsSetNumber.
                /// </summary>
                public override void InitaliseStorage()
                {
                    pointsControlComponent = new PointsControlResultComponent();
                    manualPointsControlComponent = new ManualPointsControlResultComponent();
                    bonusPenaltyRangeComponent = new BonusPenaltyRangeResultComponent();
                    electronicEstimateResultComponent = new ElectronicEstimateResultComponent();

                    multiplierControlComponent = new MultiplierControlComponent(Result);
                    standardPointsVisitedBeforeComponent = new VisitedBeforeComponent();

                    joinedAlliance = false;

                    pointsToTimeConversionBonusPenalty = new Dictionary<int, List<ResultDetailBase>>();

                    pointsToTimeRankingComponent = new Dictionary<int, RankingPointsResultComponent>();
                    proRataPointsToTimeResultComponent = new Dictionary<int, ProRataPointsToTimeResultComponent>();
                    proRataPointsToTimeDistributeBonusResultComponent = new Dictionary<int, ProRataPointsToTimeDistributeBonusResultComponent>();
                    proRataPointsToPointsDistributeBonusResultComponent = new Dictionary<int, ProRataPointsToPointsDistributeBonusResultComponent>();
                    manualValueRankingPointsResultComponent = new Dictionary<int, Dictionary<string, RankingPointsResultComponent>>();

                    estimateAdjustments = new Dictionary<int, ResultDetail>();
                    pointsToPointsEstimateBonus = new Dictionary<int, ResultDetailBase>();

                    minScoreForSuccessLevel = new Dictionary<int, int>();

                    pointsToTimeMultiplier = new Dictionary<int, decimal?>();
                    pointsToTimeMultiplierAllianceAverage = new Dictionary<int, AllianceAverageResultComponent>();

                    foreach (ComplexScoringConfig.PointsSettings pointsSetting in Result.course.ComplexScoringConfig.PointsSettings)
                    {
                        pointsToTimeConversionBonusPenalty.Add(pointsSetting.PointsSetNumber, new List<ResultDetailBase>());
                        pointsToTimeRankingComponent.Add(pointsSetting.PointsSetNumber, null);
                        proRataPointsToTimeResultComponent.Add(pointsSetting.PointsSetNumber, null);
                        proRataPointsToTimeDistributeBonusResultComponent.Add(pointsSetting.PointsSetNumber, null);
                        proRataPointsToPointsDistributeBonusResultComponent.Add(pointsSetting.PointsSetNumber, null);
                        manualValueRankingPointsResultComponent.Add(pointsSetting.PointsSetNumber, new Dictionary<string, RankingPointsResultComponent>());
                        estimateAdjustments.Add(pointsSetting.PointsSetNumber, null);
                        pointsToPointsEstimateBonus.Add(pointsSetting.PointsSetNumber, null);
                        // The minimum score for each set starts at 0.
                        minScoreForSuccessLevel.Add(pointsSetting.PointsSetNumber, 0);
                        pointsToTimeMultiplier.Add(pointsSetting.PointsSetNumber, null);
                        pointsToTimeMultiplierAllianceAverage.Add(pointsSetting.PointsSetNumber, null);

                        // An opening balance becomes a punchless line giving that set its starting
                        // points. The third argument is true only for a zero balance with no
                        // label: 0 with no label gives true, and 10 with no label gives false.
                        if (pointsSetting.OpeningBalance != null)
                        {
                            ResultLine line = new ResultLine(Result, null, (pointsSetting.OpeningBalance.Value == 0 && String.IsNullOrEmpty(pointsSetting.OpeningBalanceLabel)));
                            line.DescriptionForNoPunch = pointsSetting.OpeningBalanceLabel;
                            new ResultDetail(Result, line).AddPoints(pointsSetting.PointsSetNumber, pointsSetting.OpeningBalance.Value);
                            Result.AddLine(line);
                        }

                        // The per-set adjustment value is found under the name that
                        // ComplexScoringManualScoreAdjustName builds from the set number. Each
                        // extra configured field then adds its own line when it has a non-zero
                        // value.
                        AddManualBonusPenalty(pointsSetting.PointsSetNumber, Result.entry.GetManualValue(ManualValueHelper.ComplexScoringManualScoreAdjustName(pointsSetting.PointsSetNumber)) as ManualValue.ManualValueDecimal, "Manual Adjustment");
                        if (pointsSetting.ManualBonusPenaltyField != null)
                        {
                            foreach (String manBonusPen in pointsSetting.ManualBonusPenaltyField)
                            {
                                AddManualBonusPenalty(pointsSetting.PointsSetNumber, Result.entry.GetManualValue(manBonusPen) as ManualValue.ManualValueDecimal, GaldaVio.Base.CommonFunctions.FormatEnumName(manBonusPen));
                            }
                        }
                    }

                    // Registers manual values for ranking points. Each rule whose entry has a
                    // decimal value joins the ranking coordinator and gets a line noting the value
                    // and "Ranked later".
                    if (Result.course.ComplexScoringConfig.ManualValueRankingPoints != null && Result.course.ComplexScoringConfig.ManualValueRankingPoints.Length > 0)
                    {
                        foreach (ComplexScoringConfig.ManualValueRankingPoints rp in Result.course.ComplexScoringConfig.ManualValueRankingPoints)
                        {
                            ManualValue.ManualValueDecimal manualValueDecimal = Result.entry.GetManualValue(rp.ManualValueName) as ManualValue.ManualValueDecimal;
                            RankingPointsResultComponent rankingPointsResultComponent = null;

                            if (manualValueDecimal != null)
                            {
                                // The component returned by the coordinator is stored per set and
                                // per manual value name for later use.
                                rankingPointsResultComponent = RankingPointsResultComponent.AddToRankingCoordinator(Result, rp.ManualValueName, rp.RankingPoints, manualValueDecimal.Value);

                                ResultLine line = new ResultLine(Result, null, false);
                                line.DescriptionForNoPunch = GaldaVio.Base.CommonFunctions.FormatEnumName(rp.ManualValueName);
                                line.AddNote(manualValueDecimal.StringValue(Result.course.Event, false));
                                line.AddNote("Ranked later");
                                Result.AddLine(line);
                            }

                            // A null component is stored when the entry lacks the value. The
                            // indexer requires RankingPoints to name a configured points set, and
                            // Add throws if the same manual value name appears twice for one set.
                            manualValueRankingPointsResultComponent[rp.RankingPoints.PointsSetNumber].Add(rp.ManualValueName, rankingPointsResultComponent);
                        }
                    }
                }

                /// <summary>
                /// Adds a punchless points line for a non-null, non-zero value, with a note from
                /// the value's display description. Unlike the time version it returns nothing, so
                /// no caller keeps the detail.
                /// </summary>
                private void AddManualBonusPenalty(int pointsSet, ManualValue.ManualValueDecimal manValue, string lineDescription)
                {
                    if (manValue != null && manValue.Value != 0)
                    {
                        ResultLine manualLine = new ResultLine(Result, null, false);
                        manualLine.DescriptionForNoPunch = lineDescription;
                        new ResultDetail(Result, manualLine).AddPoints(pointsSet, manValue.Value);
                        manualLine.AddNote(ManualValueHelper.DisplayDescription(manValue));
                        Result.AddLine(manualLine);
                    }
                }
            }

            #endregion
        }
    }
}
