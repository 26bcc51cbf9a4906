/*
 * Applies the per-control and per-course rules of complex scoring to one result, as a set of
 * result processors that share the ResultProcessorBase shape: ProcessorApplies decides from the
 * course configuration whether a processor is used, InitaliseStorage resets its fields, IsInvalid
 * judges a split, and ProcessPunch records it. The rules cover timeouts between paired controls,
 * finish-time adjustments for a minimum time and an estimate, several ways to reject revisits,
 * sections, and competitor roles. Each processor keeps its running state in its own fields for the
 * result being calculated. IsInvalid reads that state as it stood before the current split, so it
 * has to run before ProcessPunch records that split. Several processors also add export columns or
 * an extra adjustment split after all punches.
 */
#region Using directives

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ManualValue;
using System;
using System.Collections.Generic;

#endregion

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class TimeoutResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// The processor is used once any control has at least one timeout start or timeout
                /// end entry. A null array and an empty array both count as no configuration.
                /// </summary>
                public override Boolean ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.CourseVariant.Controls)
                        {
                            if ((cc.ComplexScoringConfig.TimeoutStartControl != null) && (cc.ComplexScoringConfig.TimeoutStartControl.Length > 0))
                            {
                                return true;
                            }
                            if ((cc.ComplexScoringConfig.TimeoutEndControl != null) && (cc.ComplexScoringConfig.TimeoutEndControl.Length > 0))
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                /// <summary>
                /// Resets all timeout state for a new result. Every timeout number named by any end
                /// control is registered up front with a null time, so ExportColumns produces a
                /// column for it even when that timeout never completes.
                /// </summary>
                public override void InitaliseStorage()
                {
                    timeoutComponent = new TimeoutComponent();
                    timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();
                    totalTimeout = TimeSpan.Zero;

                    timeoutTimes = new Dictionary<int, TimeSpan?>();

                    foreach (CourseControl cc in Result.CourseVariant.Controls)
                    {
                        if (cc.ComplexScoringConfig.TimeoutEndControl != null)
                        {
                            foreach (ComplexScoringConfig.TimeoutEndControl tc in cc.ComplexScoringConfig.TimeoutEndControl)
                            {
                                // Several end controls can share a timeout number. The ContainsKey
                                // check keeps one key per number, because Dictionary.Add would
                                // throw on a duplicate.
                                if (!timeoutTimes.ContainsKey(tc.TimeoutNumber))
                                {
                                    timeoutTimes.Add(tc.TimeoutNumber, null);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Timeouts never reject a punch. They only remove time, so validity is left to the
                /// other processors.
                /// </summary>
                public override Boolean IsInvalid(SplitWorking split)
                {
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    // Invalid splits neither open nor close a timeout, so a rejected punch cannot
                    // start or stop the clock.
                    if (split.Invalid)
                    {
                        return;
                    }

                    if ((split.CourseControl.ComplexScoringConfig.TimeoutStartControl != null) && (split.CourseControl.ComplexScoringConfig.TimeoutStartControl.Length > 0))
                    {
                        // A start is registered with the split's MinOrMax.Max punch time and an
                        // end with its MinOrMax.Min time. When a split carries more than one punch
                        // time, the gap passed to the component runs from the later start to the
                        // earlier end.
                        foreach (ComplexScoringConfig.TimeoutStartControl item in split.CourseControl.ComplexScoringConfig.TimeoutStartControl)
                        {
                            timeoutComponent.ProcessTimeoutStart(item, split.PunchTime(MinOrMax.Max));
                        }
                    }

                    if ((split.CourseControl.ComplexScoringConfig.TimeoutEndControl != null) && (split.CourseControl.ComplexScoringConfig.TimeoutEndControl.Length > 0))
                    {
                        foreach (ComplexScoringConfig.TimeoutEndControl item in split.CourseControl.ComplexScoringConfig.TimeoutEndControl)
                        {
                            // A null result means the end produced no timeout here. The control
                            // then has no effect: no note, no excluded time, and its timeoutTimes
                            // entry keeps its earlier value.
                            TimeSpan? timeout = timeoutComponent.ProcessTimeoutEnd(item, split.PunchTime(MinOrMax.Min));

                            if (timeout != null)
                            {
                                split.AddNote("Timeout: " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeout));
                                // The timeout is taken out of the elapsed time on this split and
                                // also summed for the course-level total. If the same timeout
                                // number ends twice, totalTimeout counts both durations but
                                // timeoutTimes keeps only the later one. Example: timeouts of 3:00
                                // on number 1 and 2:00 on number 2 give totalTimeout 5:00.
                                split.AddExcludedTime(timeout, TimeSpan.Zero);
                                totalTimeout += timeout.Value;
                                timeoutTimes[item.TimeoutNumber] = timeout;
                            }
                        }
                    }
                }

                /// <summary>
                /// Runs once after every split has been processed, so totalTimeout is complete by
                /// now. The base work runs first. When the course has total-timeout settings, an
                /// extra adjustment split named "Total Timeout" is created. Its callback notes the
                /// total and hands it, with the configured limit, to the bonus-or-penalty
                /// component.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    if (Result.CourseVariant.Course.ComplexScoringConfig.TimeoutTotalSettings != null)
                    {
                        createSplitForAdjustment(
                            Result,
                            "Total Timeout",
                            false,
                            (SplitWorking split) =>
                            {
                                split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, totalTimeout));

                                timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(
                                    split,
                                    Result.CourseVariant.Course.ComplexScoringConfig.TimeoutTotalSettings.TimeLimitBonusOrPenalty,
                                    totalTimeout,
                                    Result.CourseVariant.Course.ComplexScoringConfig.TimeoutTotalSettings.Limit);
                            }
                        );
                    }
                }

                //extra columns for totals
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    // Starts from the base columns and appends one elapsed-time column per
                    // registered timeout number, titled "Timeout" plus the number (for example
                    // "Timeout2"). A timeout that never completed passes a null time.
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (Int32 t in timeoutTimes.Keys)
                    {
                        columns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, timeoutTimes[t], "Timeout" + t));
                    }

                    return columns.ToArray();
                }
            }

            /// <summary>
            /// Adjusts a finish split's time in two steps. A minimum time is applied first, then an
            /// optional comparison with the competitor's own estimate. The adjusted time is written
            /// back through FinishTimeAdjust.
            /// </summary>
            private class FinishResultProcessor : ResultProcessorBase
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                public FinishResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor is used as soon as any control of the variant carries a finish
                /// configuration.
                /// </summary>
                public override Boolean ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.CourseVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.FinishControl != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                }

                /// <summary>
                /// Finish adjustments only change time and never reject the split.
                /// </summary>
                public override Boolean IsInvalid(SplitWorking split)
                {
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if (split.Invalid)
                    {
                        return;
                    }

                    // Only controls configured as a finish are adjusted. Every other split passes
                    // through untouched.
                    if (split.CourseControl.ComplexScoringConfig.FinishControl == null)
                    {
                        return;
                    }

                    if (split.FinishTime != null)//else Mispunch
                    {
                        TimeSpan newFinishTime = split.FinishTime.Value;

                        // Raises a fast finish to the configured minimum. Example: a finish of
                        // 40:00 with MinTime 45:00 becomes 45:00. A finish at or above the minimum
                        // is left as it is.
                        if (split.CourseControl.ComplexScoringConfig.FinishControl.MinTime != null)
                        {
                            if (newFinishTime < split.CourseControl.ComplexScoringConfig.FinishControl.MinTime.Value)
                            {
                                newFinishTime = split.CourseControl.ComplexScoringConfig.FinishControl.MinTime.Value;
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.FinishControl.Estimate != null)
                        {
                            //Estimate
                            TimeSpan? competitorEstimate = null;
                            // The estimate is looked up as a manual value on the entry, using the
                            // name given in the configuration. A value that is missing or not a
                            // ManualValueSeconds is handled the same way as no estimate.
                            ManualValueSeconds manualValue = Result.Entry.GetManualValue(split.CourseControl.ComplexScoringConfig.FinishControl.Estimate.ManualValueForEstimate) as ManualValueSeconds;
                            if (manualValue != null)
                            {
                                competitorEstimate = manualValue.ValueAsTimeSpan;
                            }

                            if (competitorEstimate == null)
                            {
                                //No Estimate
                                split.AddNote("No estimate");
                                // With no estimate, a configured NoEstimate finish time replaces
                                // the finish outright, including any minimum applied above. A
                                // default estimate, if configured, stands in for the competitor's
                                // estimate so the comparison below still runs. A configured bonus
                                // or penalty is applied to the split.
                                if (split.CourseControl.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.FinishTime != null)
                                {
                                    newFinishTime = split.CourseControl.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.FinishTime.Value;
                                }
                                if (split.CourseControl.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.DefaultEstimate != null)
                                {
                                    competitorEstimate = split.CourseControl.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.DefaultEstimate.Value;
                                    split.AddNote("Default Estimate: " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.CourseControl.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.DefaultEstimate.Value));
                                }
                                if (split.CourseControl.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.BonusPenaltyTimeOrPoints != null)
                                {
                                    bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, split.CourseControl.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.BonusPenaltyTimeOrPoints, null);
                                }
                            }

                            // When an estimate is still missing at this point, the finish time is
                            // kept and no estimate rule applies.
                            if (competitorEstimate != null)
                            {
                                // Beating the estimate raises the finish to the estimate. Example:
                                // estimate 60:00 and finish 55:00 note "Adding 5:00" and give
                                // 60:00. Going over the estimate adds only a percentage of the
                                // excess.
                                if (competitorEstimate == newFinishTime)
                                {
                                    split.AddNote("As estimated!");
                                }
                                else if (competitorEstimate.Value > newFinishTime)
                                {
                                    split.AddNote("Under estimate");
                                    split.AddNote("Adding " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, competitorEstimate.Value - newFinishTime));
                                    newFinishTime = competitorEstimate.Value;
                                }
                                else
                                {
                                    split.AddNote("Over estimate");
                                    // The excess is scaled by PercentageOverEstimateAdded/100 in
                                    // seconds and then floored to the event's calculation
                                    // precision. Example: estimate 60:00, finish 64:00, 50% gives
                                    // 240 s × 0.5 = 120 s, so 2:00 is added and the finish becomes
                                    // 66:00.
                                    TimeSpan timeToAdd = TimeSpan.FromSeconds((newFinishTime - competitorEstimate.Value).TotalSeconds * split.CourseControl.ComplexScoringConfig.FinishControl.Estimate.PercentageOverEstimateAdded / 100);
                                    timeToAdd = TimeFunctions.FloorToLevelRequired(timeToAdd, Result.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Calculation));
                                    split.AddNote("Adding " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeToAdd));
                                    newFinishTime += timeToAdd;
                                }
                            }
                        }

                        // Called whenever a finish time exists, even when no rule changed it.
                        split.FinishTimeAdjust(newFinishTime);
                    }
                }
            }

            /// <summary>
            /// Rejects a punch at a configured control when it comes before the waiting time has
            /// passed since the previous valid visit to that same control.
            /// </summary>
            private class NoRevisitTimeResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Holds the latest valid punch time per control. A control with no entry has not
                /// been visited validly yet.
                /// </summary>
                private Dictionary<CourseControl, TimeSpan> lastVisitTimes;

                public NoRevisitTimeResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override Boolean ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.CourseVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.NoRevisitForTime != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    lastVisitTimes = new Dictionary<CourseControl, TimeSpan>();
                }

                /// <summary>
                /// The first visit to a control is always allowed. A later visit is invalid when
                /// its Min punch time is strictly earlier than the stored time plus
                /// NoRevisitForTime.Time. Example: last visit 10:00 with a window of 5:00 rejects
                /// 14:59 and accepts 15:00. A split with no Min time is rejected outright.
                /// </summary>
                public override Boolean IsInvalid(SplitWorking split)
                {
                    Boolean invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.NoRevisitForTime != null)
                    {
                        TimeSpan? punchTime = split.PunchTime(MinOrMax.Min);
                        if (!punchTime.HasValue)
                        {
                            invalid = true;
                            split.AddNote("Null time!");
                        }
                        else
                        {
                            if (lastVisitTimes.ContainsKey(split.CourseControl))
                            {
                                if (punchTime < lastVisitTimes[split.CourseControl] + split.CourseControl.ComplexScoringConfig.NoRevisitForTime.Time)
                                {
                                    invalid = true;
                                    split.AddNote("Revisit too soon");
                                }
                            }
                        }
                    }

                    return invalid;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if (split.Invalid)
                    {
                        return;
                    }

                    if (split.CourseControl.ComplexScoringConfig.NoRevisitForTime == null)
                    {
                        return;
                    }

                    // Stores the Max punch time, so the waiting window for the next visit counts
                    // from the latest time of this visit.
                    TimeSpan punchTime = split.PunchTime(MinOrMax.Max).Value;

                    // An existing key is overwritten, because Dictionary.Add would throw on a
                    // second visit to the same control.
                    if (lastVisitTimes.ContainsKey(split.CourseControl))
                    {
                        lastVisitTimes[split.CourseControl] = punchTime;
                        return;
                    }

                    lastVisitTimes.Add(split.CourseControl, punchTime);
                }
            }

            /// <summary>
            /// Rejects a visit to a configured control when its group of competitors matches an
            /// earlier visit's group, with one group contained in the other.
            /// </summary>
            private class NoRevisitsSameCompetitorCombinationResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Keeps, per configured control, the competitor array of every earlier visit,
                /// including invalid ones.
                /// </summary>
                private Dictionary<CourseControl, List<PunchCompetitor[]>> visitsPerControl;

                public NoRevisitsSameCompetitorCombinationResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override Boolean ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.CourseVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.NoRevisitsSameCardCombinationControl != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    // Creates one empty list per configured control so that IsInvalid and
                    // ProcessPunch can index these controls directly. Other controls have no key
                    // and are never indexed, because both methods check the configuration first.
                    visitsPerControl = new Dictionary<CourseControl, List<PunchCompetitor[]>>();
                    foreach (CourseControl cc in Result.CourseVariant.Controls)
                    {
                        if (cc.ComplexScoringConfig.NoRevisitsSameCardCombinationControl != null)
                        {
                            visitsPerControl.Add(cc, new List<PunchCompetitor[]>());
                        }
                    }
                }

                public override Boolean IsInvalid(SplitWorking split)
                {
                    Boolean invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.NoRevisitsSameCardCombinationControl != null)
                    {
                        // Compares the current split against every earlier visit to the control
                        // and adds a "Revisit" note for each match, so one split can collect
                        // several notes.
                        foreach (PunchCompetitor[] punchCompetitorsArray in visitsPerControl[split.CourseControl])
                        {
                            List<PunchCompetitor> punchCompetitorsSmaller = new List<PunchCompetitor>();
                            PunchCompetitor[] punchCompetitorsBigger;
                            // punchCompetitorsSmaller receives the longer of the two arrays and
                            // punchCompetitorsBigger the shorter; on equal lengths the current
                            // split goes into the list. The loop then asks whether every
                            // competitor of the shorter array appears in the longer one. Example:
                            // earlier {A,B,C} and now {A,B} is a revisit, while earlier {A,B} and
                            // now {A,C} is not. An empty shorter array always counts as included.
                            if (punchCompetitorsArray.Length > split.PunchCompetitors.Length)
                            {
                                punchCompetitorsSmaller.AddRange(punchCompetitorsArray);
                                punchCompetitorsBigger = split.PunchCompetitors;
                            }
                            else
                            {
                                punchCompetitorsSmaller.AddRange(split.PunchCompetitors);
                                punchCompetitorsBigger = punchCompetitorsArray;
                            }

                            Boolean allIncluded = true;
                            foreach (PunchCompetitor punchCompetitor in punchCompetitorsBigger)
                            {
                                if (!punchCompetitorsSmaller.Contains(punchCompetitor))
                                {
                                    allIncluded = false;
                                    break;
                                }
                            }

                            if (allIncluded)
                            {
                                invalid = true;
                                split.AddNote("Revisit");
                            }
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// There is no Invalid check here, so invalid visits are stored too and block later
                /// matching groups in the same way.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    //add after IsValid so that current punch doesn't matter
                    if (split.CourseControl.ComplexScoringConfig.NoRevisitsSameCardCombinationControl != null)
                    {
                        visitsPerControl[split.CourseControl].Add(split.PunchCompetitors);
                    }
                }
            }

            /// <summary>
            /// Rejects a visit to a configured control when any of its competitors also punched the
            /// previous visit to that control.
            /// </summary>
            private class NoConsecutiveVisitsSameCompetitorsResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Holds the competitors of the most recent visit per configured control. Null
                /// marks a control that has not been visited yet.
                /// </summary>
                private Dictionary<CourseControl, PunchCompetitor[]> lastVisitorsPerControl;

                public NoConsecutiveVisitsSameCompetitorsResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override Boolean ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.CourseVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.NoConsecutiveVisitsSameCardsControl != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    lastVisitorsPerControl = new Dictionary<CourseControl, PunchCompetitor[]>();
                    foreach (CourseControl cc in Result.CourseVariant.Controls)
                    {
                        if (cc.ComplexScoringConfig.NoConsecutiveVisitsSameCardsControl != null)
                        {
                            // Every configured control starts with null, so its first visit is
                            // never judged a consecutive visit.
                            lastVisitorsPerControl.Add(cc, null);
                        }
                    }
                }

                public override Boolean IsInvalid(SplitWorking split)
                {
                    Boolean invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.NoConsecutiveVisitsSameCardsControl != null)
                    {
                        PunchCompetitor[] lastVisitors = lastVisitorsPerControl[split.CourseControl];

                        if (lastVisitors != null)
                        {
                            List<PunchCompetitor> lastVisitorsList = new List<PunchCompetitor>(lastVisitors);
                            // Adds a note for each shared competitor. Example: last visitors {A,B}
                            // and current {B,C} give one "Consecutive visit" note and an invalid
                            // split.
                            foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                            {
                                if (lastVisitorsList.Contains(punchCompetitor))
                                {
                                    invalid = true;
                                    split.AddNote("Consecutive visit");
                                }
                            }
                        }
                    }

                    return invalid;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if (split.CourseControl.ComplexScoringConfig.NoConsecutiveVisitsSameCardsControl != null)
                    {
                        // The current visitors always replace the stored ones, whether the split
                        // was valid or not. The next visit is therefore compared only with this
                        // one.
                        lastVisitorsPerControl[split.CourseControl] = split.PunchCompetitors;
                    }
                }
            }

            /// <summary>
            /// Rejects a punch at a configured control when the entry's immediately previous split
            /// was at that same control. Punching A, B and then A is allowed; A then A is not.
            /// </summary>
            private class NoConsecutiveVisitsEntryResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Holds the control of the previous split, whatever its configuration or validity.
                /// Null before the first split.
                /// </summary>
                private CourseControl lastVisitedControl;

                public NoConsecutiveVisitsEntryResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override Boolean ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.CourseVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.NoConsecutiveVisitsTeam != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    lastVisitedControl = null;
                }

                public override Boolean IsInvalid(SplitWorking split)
                {
                    Boolean invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.NoConsecutiveVisitsTeam != null)
                    {
                        if (lastVisitedControl != null)
                        {
                            if (split.CourseControl == lastVisitedControl)
                            {
                                invalid = true;
                                split.AddNote("Consecutive visit");
                            }
                        }
                    }

                    return invalid;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    //use after IsValid so that current visit doesn't matter
                    lastVisitedControl = split.CourseControl;
                }
            }

            /// <summary>
            /// Tracks which section the entry is in and enforces section rules. Section controls
            /// may only be punched in the current section unless automatic switching is enabled.
            /// Section-change controls move between two sections. Optionally, a section that has
            /// been left cannot be re-entered.
            /// </summary>
            private class SectionResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Name of the current section. An empty string stands for no start section.
                /// </summary>
                private String currentSection;
                /// <summary>
                /// Sticky flag. Once any punch breaks a section rule it stays true for the result
                /// and is exported.
                /// </summary>
                private Boolean sectionError;
                /// <summary>
                /// Sections the entry has left, used by the EachSectionOnlyOnce checks.
                /// </summary>
                private List<String> previousSections;

                public SectionResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override Boolean ProcessorApplies
                {
                    get
                    {
                        return (Result.CourseVariant.Course.ComplexScoringConfig.SectionSettings != null);
                    }
                }

                public override void InitaliseStorage()
                {
                    // A null start section becomes an empty string, so comparisons with control
                    // sections and the IsNullOrEmpty checks handle "no start section" the same
                    // way.
                    currentSection = Result.CourseVariant.Course.ComplexScoringConfig.SectionSettings.StartSection ?? String.Empty;
                    sectionError = false;
                    previousSections = new List<String>();
                }

                /// <summary>
                /// Works out where a change control leads from the current section. It returns
                /// Section2 from Section1, and Section1 from Section2 only when AllowBackToSection1
                /// is set. In every other case it returns null, which means no change. Example:
                /// with Section1 "A" and Section2 "B", and AllowBackToSection1 off, a change
                /// control switches A to B but does nothing in B.
                /// </summary>
                private String SectionChangeNewSection(ComplexScoringConfig.SectionChange sectionChange)
                {
                    if (currentSection == sectionChange.Section1)
                    {
                        return sectionChange.Section2;
                    }

                    if (sectionChange.AllowBackToSection1)
                    {
                        if (currentSection == sectionChange.Section2)
                        {
                            return sectionChange.Section1;
                        }
                    }

                    return null;
                }

                public override Boolean IsInvalid(SplitWorking split)
                {
                    Boolean invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.SectionControl != null)
                    {
                        //Always check since if this punch was correct, it would change the section back to currentSection and a future punch
                        //may have the same value as the currentSection
                        if (split.CourseControl.ComplexScoringConfig.SectionControl.Section != currentSection)
                        {
                            // A mismatch is accepted when automatic switching is on, unless each
                            // section may be entered only once and this section has already been
                            // left. Without automatic switching, any mismatch is an error.
                            if (Result.CourseVariant.Course.ComplexScoringConfig.SectionSettings.AutoChangeSection)
                            {
                                //Change section but check not gone through sections already
                                if (Result.CourseVariant.Course.ComplexScoringConfig.SectionSettings.EachSectionOnlyOnce)
                                {
                                    if (previousSections.Contains(split.CourseControl.ComplexScoringConfig.SectionControl.Section))
                                    {
                                        split.AddNote("Already finished " + split.CourseControl.ComplexScoringConfig.SectionControl.Section);
                                        sectionError = true;
                                        invalid = true;
                                    }
                                }
                            }
                            else
                            {
                                //Not allowed to change setion so punch is invallid if wrong section
                                split.AddNote("Incorrect section");
                                sectionError = true;
                                invalid = true;
                            }
                        }
                    }

                    // The section-change check runs whether or not automatic switching is on. It
                    // rejects a move into a section that has already been left when
                    // EachSectionOnlyOnce is set.
                    if (split.CourseControl.ComplexScoringConfig.SectionChange != null)
                    {
                        String newSection = SectionChangeNewSection(split.CourseControl.ComplexScoringConfig.SectionChange);
                        if (!String.IsNullOrEmpty(newSection))
                        {
                            if (Result.CourseVariant.Course.ComplexScoringConfig.SectionSettings.EachSectionOnlyOnce)
                            {
                                if (previousSections.Contains(newSection))
                                {
                                    split.AddNote("Already finished " + newSection);
                                    sectionError = true;
                                    invalid = true;
                                }
                            }
                        }
                    }

                    return invalid;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    // Only valid splits move the entry between sections, so a rejected punch
                    // leaves currentSection and previousSections as they were.
                    if (split.Invalid)
                    {
                        return;
                    }

                    if (split.CourseControl.ComplexScoringConfig.SectionControl != null)
                    {
                        if (split.CourseControl.ComplexScoringConfig.SectionControl.Section != currentSection)
                        {
                            if (Result.CourseVariant.Course.ComplexScoringConfig.SectionSettings.AutoChangeSection)
                            {
                                // The section being left is recorded once. An empty current
                                // section is not recorded here. Example: starting in "A", a valid
                                // punch at a section-"B" control records A and moves to B. A later
                                // section-"A" control with EachSectionOnlyOnce then reports
                                // "Already finished A".
                                if (!String.IsNullOrEmpty(currentSection) && !previousSections.Contains(currentSection))
                                {
                                    previousSections.Add(currentSection);
                                }
                                currentSection = split.CourseControl.ComplexScoringConfig.SectionControl.Section;
                            }
                        }
                    }

                    // A split at a control with both settings is handled in order. The automatic
                    // switch above runs first, and the change target is then worked out from the
                    // updated currentSection.
                    if (split.CourseControl.ComplexScoringConfig.SectionChange != null)
                    {
                        String newSection = SectionChangeNewSection(split.CourseControl.ComplexScoringConfig.SectionChange);
                        if (!String.IsNullOrEmpty(newSection))
                        {
                            if (!previousSections.Contains(currentSection))
                            {
                                previousSections.Add(currentSection);
                            }
                            currentSection = newSection;
                        }
                    }
                }

                /// <summary>
                /// Appends one column headed "Section Error" that holds the sticky flag's Boolean
                /// text.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    return new List<ExportColumn>(base.ExportColumns(entry, splitTotal))
                            {
                                new ExportColumnString(entry, sectionError.ToString(), "Section Error")
                            }.ToArray();
                }
            }

            private partial class RoleResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Answers role questions for the competitors of this result. It is built from
                /// Result.PunchCompetitors in InitaliseStorage.
                /// </summary>
                private RoleResultComponent roleResultComponent;
                /// <summary>
                /// Applies the bonus or penalty configured on a failed required-role or
                /// prohibited-role rule.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Decides whether a required-role rule is active at the split's punch times.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent;

                public RoleResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor is used when the course has fixed-role settings, or when any
                /// control has a role selection, required-role or prohibited-role rule.
                /// </summary>
                public override Boolean ProcessorApplies
                {
                    get
                    {
                        if (Result.CourseVariant.Course.ComplexScoringConfig.FixedRolesSettings != null)
                        {
                            return true;
                        }

                        foreach (CourseControl cc in Result.CourseVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.RoleSelection != null || cc.ComplexScoringConfig.RoleRequired != null || cc.ComplexScoringConfig.RoleProhibited != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    roleResultComponent = new RoleResultComponent(Result.PunchCompetitors);
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    openBandResultComponent = new OpenBandResultComponent();
                }

                /// <summary>
                /// Besides returning validity, this method adds notes and applies bonuses or
                /// penalties as side effects. A rule whose PunchInvalid flag is off still notes and
                /// penalises the split without rejecting it.
                /// </summary>
                public override Boolean IsInvalid(SplitWorking split)
                {
                    Boolean isInvalid = false;

                    // Role-selection problems reject the split only when the control asks for
                    // that. Otherwise they do not affect validity here.
                    if (split.CourseControl.ComplexScoringConfig.RoleSelection != null && split.CourseControl.ComplexScoringConfig.RoleSelection.PunchInvalidIfRoleSelectionInvalid)
                    {
                        foreach (PunchCompetitor pc in split.PunchCompetitors)
                        {
                            if (roleResultComponent.InvalidRoleSelection(split, pc, split.CourseControl.ComplexScoringConfig.RoleSelection.Role))
                            {
                                isInvalid = true;
                            }
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.RoleRequired != null && split.CourseControl.ComplexScoringConfig.RoleRequired.Length > 0)
                    {
                        foreach (ComplexScoringConfig.RoleRequired item in split.CourseControl.ComplexScoringConfig.RoleRequired)
                        {
                            Boolean isOpen = true;

                            // An open band limits a required-role rule to certain times. The band
                            // is checked only when the split has both Min and Max punch times;
                            // without them the rule is treated as open.
                            if (item.OpenBand != null)
                            {
                                TimeSpan? beforeTime = split.PunchTime(MinOrMax.Min);
                                TimeSpan? afterTime = split.PunchTime(MinOrMax.Max);

                                if (beforeTime.HasValue && afterTime.HasValue)
                                {
                                    isOpen = openBandResultComponent.IsOpen(item.OpenBand, beforeTime, afterTime);
                                }
                            }

                            if (isOpen)
                            {
                                Int32 count = 0;
                                // Counts competitors who hold at least one of the listed roles.
                                // The break makes sure a competitor with several matching roles is
                                // counted once.
                                foreach (PunchCompetitor pc in split.PunchCompetitors)
                                {
                                    foreach (ComplexScoringConfig.Role role in item.Role)
                                    {
                                        if (roleResultComponent.CompetitorIsRole(pc, role))
                                        {
                                            count++;
                                            break;
                                        }
                                    }
                                }

                                // The required count falls back from the rule's Number to the
                                // control's NumberToPunch, and then to 1. Example: Number null and
                                // NumberToPunch 2, with one matching competitor, fails the rule.
                                Int32 requiredCount = item.Number ?? split.CourseControl.NumberToPunch ?? 1;

                                if (count < requiredCount)
                                {
                                    if (item.PunchInvalid)
                                    {
                                        isInvalid = true;
                                    }

                                    // A configured error text replaces the default note. The
                                    // default note joins the formatted role names with " or ", for
                                    // example "Not Leader or Navigator!".
                                    if (!String.IsNullOrEmpty(item.Error))
                                    {
                                        split.AddNote(item.Error);
                                    }
                                    else
                                    {
                                        split.AddNote("Not " + CommonFunctions.GenericJoin(" or ", item.Role,
                                                    delegate(ComplexScoringConfig.Role role)
                                                    {
                                                        return CommonFunctions.FormatEnumName(role.Name);
                                                    }
                                                    ) + "!");
                                    }

                                    if (item.BonusPenaltyTimeOrPoints != null)
                                    {
                                        bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, item.BonusPenaltyTimeOrPoints, null);
                                    }
                                }
                            }
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.RoleProhibited != null)
                    {
                        // Set once any competitor holds any prohibited role. The breaks leave both
                        // loops at the first match, so the rule fires at most once per split.
                        Boolean check = false;

                        foreach (ComplexScoringConfig.Role role in split.CourseControl.ComplexScoringConfig.RoleProhibited.Role)
                        {
                            foreach (PunchCompetitor pc in split.PunchCompetitors)
                            {
                                if (roleResultComponent.CompetitorIsRole(pc, role))
                                {
                                    check = true;
                                    break;
                                }
                            }

                            if (check)
                            {
                                break;
                            }
                        }

                        if (check)
                        {
                            // As with required roles, the rejection, the note and the bonus or
                            // penalty are each applied independently. The default note lists every
                            // prohibited role, not just the one found.
                            if (split.CourseControl.ComplexScoringConfig.RoleProhibited.PunchInvalid)
                            {
                                isInvalid = true;
                            }

                            if (!String.IsNullOrEmpty(split.CourseControl.ComplexScoringConfig.RoleProhibited.Error))
                            {
                                split.AddNote(split.CourseControl.ComplexScoringConfig.RoleProhibited.Error);
                            }
                            else
                            {
                                split.AddNote("Prohibited " + CommonFunctions.GenericJoin(" or ", split.CourseControl.ComplexScoringConfig.RoleProhibited.Role,
                                            delegate(ComplexScoringConfig.Role role)
                                            {
                                                return CommonFunctions.FormatEnumName(role.Name);
                                            }
                                            ) + "!");
                            }
                            if (split.CourseControl.ComplexScoringConfig.RoleProhibited.BonusPenaltyTimeOrPoints != null)
                            {
                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, split.CourseControl.ComplexScoringConfig.RoleProhibited.BonusPenaltyTimeOrPoints, null);
                            }
                        }
                    }

                    return isInvalid;
                }
            }
        }
    }
}
