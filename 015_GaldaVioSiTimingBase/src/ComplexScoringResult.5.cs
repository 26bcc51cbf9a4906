/*
 * Implements a set of course-scoring rules, each a processor nested in ComplexScoringResult's
 * processor container. Each processor reports through ProcessorApplies whether any course or
 * control configuration needs it. It then reacts to the team's punches one at a time, adding notes
 * and penalties to that punch's ResultLine. New-style processors judge a punch in IsInvalid and
 * update their state in ProcessPunch, which is told whether the punch was found invalid. Old-style
 * processors do both in one ProcessPunch that returns whether the punch is invalid. State carries
 * from one punch to the next, so results depend on the order in which punches are fed, and storage
 * made in InitaliseStorage must exist before the first punch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using System.Xml.Serialization;
using GaldaVio.Data;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            /// <summary>
            ///  Processes timeouts (both start and end) for each punched control. Also adds a line representing the total timeout, as and if required.
            /// </summary>
            private partial class TimeoutResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Each punch adds any time its standard split excludes to the result's shared
                /// running total. Only valid punches can then start or end timeouts, and starts are
                /// handled before ends for the same punch.
                /// </summary>
                public override void ProcessPunch(ComplexScoringResult.ResultLine line, TeamPunch punch, bool invalid)
                {
                    // This runs before the validity check, so time excluded by the split counts
                    // toward the total even when the punch was judged invalid.
                    if (punch.StandardSplit.ExcludedTime.HasValue)
                    {
                        this.Result.totalTimeout = this.Result.totalTimeout + punch.StandardSplit.ExcludedTime.Value;
                    }
                    // An invalid punch neither opens nor closes any timeout, so a timeout started
                    // at such a control stays unstarted.
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.TimeoutStartControl != null && punch.Control.ComplexScoringConfig.TimeoutStartControl.Length > 0)
                        {
                            foreach (ComplexScoringConfig.TimeoutStartControl tsc in punch.Control.ComplexScoringConfig.TimeoutStartControl)
                            {
                                // A timeout start uses the latest of the punch's times and, just
                                // below, an end uses the earliest, so the measured span is the
                                // shortest one the punched times allow.
                                timeoutComponent.ProcessTimeoutStart(tsc, this.MaxPunchTime(punch, false));
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.TimeoutEndControl != null && punch.Control.ComplexScoringConfig.TimeoutEndControl.Length > 0)
                        {
                            foreach (ComplexScoringConfig.TimeoutEndControl tec in punch.Control.ComplexScoringConfig.TimeoutEndControl)
                            {
                                // A value comes back only when this end closes a timeout that can
                                // be measured. Only then is the span noted on the line, added to
                                // the total and kept for export.
                                TimeSpan? tuu = timeoutComponent.ProcessTimeoutEnd(tec, this.MinPunchTime(punch, false));
                                if (tuu.HasValue)
                                {
                                    line.AddNote("Timeout: " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(tuu));
                                    this.Result.totalTimeout = this.Result.totalTimeout + tuu.Value;
                                    // Keyed by the configured timeout number, so a second end for
                                    // the same number replaces the earlier span in the export.
                                    // Both spans stay in the running total.
                                    timeoutTimes[tec.TimeoutNumber] = tuu;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// The base work runs first. A summary line for the total is added only when the
                /// course has total-timeout settings.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    // The line has no punch of its own and exists only to carry the total and any
                    // bonus or penalty measured against the configured limit.
                    if (this.Result.course.ComplexScoringConfig.TimeoutTotalSettings != null)
                    {
                        ResultLine totalTimeoutLine = new ResultLine(this.Result);
                        totalTimeoutLine.DescriptionForNoPunch = "Total Timeout";
                        totalTimeoutLine.AddNote(this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(this.Result.totalTimeout));
                        // The whole accumulated total, including excluded split time, is compared
                        // with the limit. Example: a total of 12:00 against a limit of 10:00 gives
                        // the bonus-or-penalty component 2:00 over the limit to work from.
                        this.timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(this.Result, totalTimeoutLine, this.Result.course.ComplexScoringConfig.TimeoutTotalSettings.TimeLimitBonusOrPenalty, this.Result.totalTimeout, this.Result.course.ComplexScoringConfig.TimeoutTotalSettings.Limit);
                        this.Result.AddLine(totalTimeoutLine);
                    }
                }

                /// <summary>
                /// Adds one elapsed-time column per recorded timeout number after the base columns.
                /// Example: recorded numbers 1 and 3 produce columns "Timeout1" and "Timeout3", and
                /// no column for number 2.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> allECs = new List<ExportColumn>(base.ExportColumns);
                        foreach (int num in timeoutTimes.Keys)
                        {
                            allECs.Add(new ExportColumnElapsedTime(Result.course, this.Result.entryConcrete, this.timeoutTimes[num], "Timeout" + num.ToString()));
                        }
                        return allECs.ToArray();
                    }
                }
            }


            /// <summary>
            /// Works out the team's finish time from finish controls, applying any minimum, manual
            /// adjustment and estimate rule, and keeps the latest result across all finish punches.
            /// </summary>
            private class FinishResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// The helper for the no-estimate bonus or penalty. It is created in
                /// InitaliseStorage, so that method must run before any punch is processed.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                public FinishResultProcessor(ComplexScoringResult result) : base(result) { }

                /// <summary>
                /// True as soon as one control in the course's only variant is configured as a
                /// finish control.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.course.OnlyVariant.Controls)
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
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                }

                /// <summary>
                /// A finish control never makes a punch invalid. It only feeds the finish time in
                /// ProcessPunch.
                /// </summary>
                public override bool IsInvalid(ComplexScoringResult.ResultLine line, TeamPunch punch)
                {
                    return false;
                }

                /// <summary>
                /// The finish time is built step by step: the latest punch time, then the MinTime
                /// floor, the manual adjustment, the no-estimate overrides, and finally the
                /// estimate comparison. The result raises Result.finishTime only if it is later
                /// than the value already held.
                /// </summary>
                public override void ProcessPunch(ComplexScoringResult.ResultLine line, TeamPunch punch, bool invalid)
                {
                    // AnyNonNullPunchTimes is checked before MaxPunchTime's value is read, and
                    // punches already judged invalid leave the finish time alone.
                    if (!invalid && punch.Control.ComplexScoringConfig.FinishControl != null && punch.AnyNonNullPunchTimes)
                    {
                        TimeSpan finishTime = this.MaxPunchTime(punch, false).Value;
                        // MinTime is a floor. Example: a punch at 42:00 with a MinTime of 45:00
                        // gives a finish of 45:00, and a punch at 50:00 is kept as it is.
                        if (punch.Control.ComplexScoringConfig.FinishControl.MinTime.HasValue)
                        {
                            if (finishTime < punch.Control.ComplexScoringConfig.FinishControl.MinTime.Value)
                            {
                                finishTime = punch.Control.ComplexScoringConfig.FinishControl.MinTime.Value;
                            }
                        }
                        // A manual "FinishTimeAdjust" value in seconds is added whenever it is not
                        // zero, and it is noted on the line. It is applied before the estimate
                        // comparison below, so the estimate is judged against the adjusted time.
                        GaldaVio.SiTimingBase.ManualValue.ManualValueSeconds ds = this.Result.entry.GetManualValue("FinishTimeAdjust") as GaldaVio.SiTimingBase.ManualValue.ManualValueSeconds;
                        if (ds != null && ds.ValueAsTimeSpan != TimeSpan.Zero)
                        {
                            line.AddNote("Adjust " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(ds.ValueAsTimeSpan));
                            finishTime += ds.ValueAsTimeSpan;
                        }
                        // The team's estimate is read from the manual value whose name the
                        // configuration gives. A value of any other type than seconds counts as no
                        // estimate.
                        if (punch.Control.ComplexScoringConfig.FinishControl.Estimate != null)
                        {
                            TimeSpan? estimate = new TimeSpan?();
                            GaldaVio.SiTimingBase.ManualValue.ManualValueSeconds ms = this.Result.entry.GetManualValue(punch.Control.ComplexScoringConfig.FinishControl.Estimate.ManualValueForEstimate) as GaldaVio.SiTimingBase.ManualValue.ManualValueSeconds;
                            if (ms != null)
                            {
                                estimate = new TimeSpan?(ms.ValueAsTimeSpan);
                            }
                            // With no estimate, the configuration may replace the finish time
                            // outright. That replacement drops the MinTime floor and the manual
                            // adjustment already applied. It may also supply a default estimate to
                            // compare against and a bonus or penalty for giving no estimate.
                            if (!estimate.HasValue)
                            {
                                line.AddNote("No estimate");
                                if (punch.Control.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.FinishTime.HasValue)
                                {
                                    finishTime = punch.Control.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.FinishTime.Value;
                                }
                                if (punch.Control.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.DefaultEstimate.HasValue)
                                {
                                    estimate = new TimeSpan?(punch.Control.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.DefaultEstimate.Value);
                                    line.AddNote("Default Estimate: " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(new TimeSpan?(punch.Control.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.DefaultEstimate.Value)));
                                }
                                if (punch.Control.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.BonusPenaltyTimeOrPoints != null)
                                {
                                    bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(this.Result, line, punch.Control, punch.Control.ComplexScoringConfig.FinishControl.Estimate.NoEstimate.BonusPenaltyTimeOrPoints, null);
                                }
                            }
                            // The comparison runs with either the team's estimate or the default
                            // one. With neither, the finish time is kept as it is.
                            if (estimate.HasValue)
                            {
                                if (estimate.Value == finishTime)
                                {
                                    line.AddNote("As estimated!");
                                }
                                else if (estimate.Value > finishTime)
                                {
                                    // Finishing earlier than estimated raises the finish time to
                                    // the estimate. Example: an estimate of 60:00 and a finish of
                                    // 55:00 adds 5:00, giving 60:00.
                                    line.AddNote("Under estimate");
                                    line.AddNote("Adding " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(estimate.Value - finishTime));
                                    finishTime = estimate.Value;
                                }
                                else
                                {
                                    line.AddNote("Over estimate");
                                    // Finishing later than estimated adds a percentage of the
                                    // overrun. Example: an estimate of 60:00, a finish of 65:00
                                    // and 50 percent gives 300 s × 50 / 100 = 150 s, so 2:30 is
                                    // added and the finish becomes 67:30.
                                    TimeSpan adjustment = TimeSpan.FromSeconds((finishTime - estimate.Value).TotalSeconds * punch.Control.ComplexScoringConfig.FinishControl.Estimate.PercentageOverEstimateAdded / 100.0);
                                    // The added time is floored to the precision the event's time
                                    // format shows, so the noted amount and the amount added
                                    // agree.
                                    adjustment = adjustment.FloorToLevelRequired(this.Result.course.Event.CombinedEvent.TimeFormat);
                                    line.AddNote("Adding " + this.Result.course.Event.CombinedEvent.FormatTimespanElapsed(adjustment));
                                    finishTime += adjustment;
                                }
                            }
                        }
                        // With several finish punches the latest computed finish wins, and an
                        // earlier result is never lowered.
                        if (!this.Result.finishTime.HasValue || this.Result.finishTime.Value < finishTime)
                        {
                            this.Result.finishTime = new TimeSpan?(finishTime);
                        }
                    }
                }
            }


            /// <summary>
            /// Stops a punch from counting when its control was last validly visited less than the
            /// configured time ago.
            /// </summary>
            private class NoRevisitTimeResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// The time of the last accepted visit per control. Controls enter only once
                /// visited, and invalid visits never update them.
                /// </summary>
                private Dictionary<CourseControl, TimeSpan> lastVisitTimes;

                public NoRevisitTimeResultProcessor(ComplexScoringResult result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.course.OnlyVariant.Controls)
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
                    this.lastVisitTimes = new Dictionary<CourseControl, TimeSpan>();
                }

                /// <summary>
                /// The check uses the earliest time of this punch, while ProcessPunch stores the
                /// latest. The gap is therefore measured from the end of the last accepted visit to
                /// the start of this one.
                /// </summary>
                public override bool IsInvalid(ComplexScoringResult.ResultLine line, TeamPunch punch)
                {
                    bool alreadyInvalid = false;
                    if (punch.Control.ComplexScoringConfig.NoRevisitForTime != null)
                    {
                        TimeSpan? time = this.MinPunchTime(punch, false);
                        // A punch with no time at a no-revisit control cannot be checked and is
                        // treated as invalid.
                        if (!time.HasValue)
                        {
                            line.AddNote("Null time!");
                            alreadyInvalid = true;
                        }
                        else if (this.lastVisitTimes.ContainsKey(punch.Control))
                        {
                            // Example: a window of 10:00 and a last visit at 30:00. A punch at
                            // 38:00 is "Revisit too soon", while one at exactly 40:00 is accepted
                            // because the comparison is strictly less than.
                            if (time.Value < lastVisitTimes[punch.Control] + punch.Control.ComplexScoringConfig.NoRevisitForTime.Time)
                            {
                                line.AddNote("Revisit too soon");
                                alreadyInvalid = true;
                            }
                        }
                    }
                    return alreadyInvalid;
                }

                public override void ProcessPunch(ComplexScoringResult.ResultLine line, TeamPunch punch, bool invalid)
                {
                    // Only valid visits restart the window, so a rejected early revisit does not
                    // push the allowed time further back.
                    if (!invalid && punch.Control.ComplexScoringConfig.NoRevisitForTime != null)
                    {
                        TimeSpan time = this.MaxPunchTime(punch, false).Value;
                        if (this.lastVisitTimes.ContainsKey(punch.Control))
                        {
                            this.lastVisitTimes[punch.Control] = time;
                        }
                        else
                        {
                            this.lastVisitTimes.Add(punch.Control, time);
                        }
                    }
                }
            }


            /// <summary>
            /// Rejects a visit to a control when an earlier visit there was punched by the same
            /// cards, or one of the two card sets contains the other.
            /// </summary>
            private class NoRevisitsSameCardCombinationResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Holds the card set of every visit so far, per configured control. Keys are added
                /// only in InitaliseStorage, so only controls configured for this rule may be
                /// looked up.
                /// </summary>
                private Dictionary<CourseControl, List<CardNumber[]>> visitsPerControl = new Dictionary<CourseControl, List<CardNumber[]>>();

                public NoRevisitsSameCardCombinationResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.course.OnlyVariant.Controls)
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
                    foreach (CourseControl cc in Result.course.OnlyVariant.Controls)
                    {
                        if (cc.ComplexScoringConfig.NoRevisitsSameCardCombinationControl != null)
                        {
                            visitsPerControl.Add(cc, new List<CardNumber[]>());
                        }
                    }
                }

                /// <summary>
                /// Compares this visit with every earlier visit to the control, and each earlier
                /// match adds its own "Revisit" note.
                /// </summary>
                public override bool IsInvalid(ComplexScoringResult.ResultLine line, TeamPunch punch)
                {
                    bool alreadyInvalid = false;
                    if (punch.Control.ComplexScoringConfig.NoRevisitsSameCardCombinationControl != null)
                    {
                        foreach (CardNumber[] cns in visitsPerControl[punch.Control])
                        {
                            List<CardNumber> allDifferentCardsPunched = new List<CardNumber>();
                            CardNumber[] cardsToTryAndFind;
                            // The longer card set becomes the pool and every card of the shorter
                            // set must appear in it. With equal lengths the earlier set is looked
                            // for in this punch. Example: earlier {A,B} and now {A,B,C} is a
                            // revisit, while earlier {A,B} and now {A,C} is not, since B is
                            // missing.
                            if (cns.Length > punch.CardNumbersPunched.Length)
                            {
                                allDifferentCardsPunched.AddRange(cns);
                                cardsToTryAndFind = punch.CardNumbersPunched;
                            }
                            else
                            {
                                allDifferentCardsPunched.AddRange(punch.CardNumbersPunched);
                                cardsToTryAndFind = cns;
                            }
                            // Starts true, so an empty shorter set always counts as found, and an
                            // earlier visit with no cards flags every later one.
                            bool allFound = true;
                            foreach (CardNumber cn in cardsToTryAndFind)
                            {
                                if (!allDifferentCardsPunched.Contains(cn))
                                {
                                    allFound = false;
                                    break;
                                }
                            }
                            if (allFound)
                            {
                                line.AddNote("Revisit");
                                alreadyInvalid = true;
                            }
                        }
                    }
                    return alreadyInvalid;
                }

                public override void ProcessPunch(ComplexScoringResult.ResultLine line, TeamPunch punch, bool invalid)
                {
                    // Records the visit whether or not it was found invalid, so rejected visits
                    // also block later card combinations.
                    if (punch.Control.ComplexScoringConfig.NoRevisitsSameCardCombinationControl != null)
                    {
                        this.visitsPerControl[punch.Control].Add(punch.CardNumbersPunched);
                    }
                }
            }


            /// <summary>
            /// Rejects a visit to a configured control when any of its cards also punched the
            /// previous visit to that same control.
            /// </summary>
            private class NoConsecutiveVisitsSameCardsResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// The card set of the latest visit per configured control, which starts as null.
                /// The constructor fills the keys, and a null value means the control has not yet
                /// been visited.
                /// </summary>
                private Dictionary<CourseControl, CardNumber[]> lastVisitorsPerControl = new Dictionary<CourseControl, GaldaVio.Base.CardNumber[]>();

                public NoConsecutiveVisitsSameCardsResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    foreach (CourseControl cc in Result.course.OnlyVariant.Controls)
                    {
                        if (cc.ComplexScoringConfig.NoConsecutiveVisitsSameCardsControl != null)
                        {
                            lastVisitorsPerControl.Add(cc, null);
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in Result.course.OnlyVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.NoConsecutiveVisitsSameCardsControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Punches already invalid are skipped entirely, so they neither get flagged here
                /// nor replace the stored last visitors.
                /// </summary>
                public override bool ProcessPunch(ComplexScoringResult.ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    bool retVal = false;
                    if (!alreadyInvalid)
                    {
                        if (punch.Control.ComplexScoringConfig.NoConsecutiveVisitsSameCardsControl != null)
                        {
                            CardNumber[] lastVisitors = lastVisitorsPerControl[punch.Control];
                            if (lastVisitors != null)
                            {
                                // Each card of this punch that also punched the previous visit
                                // adds its own note. Example: last visitors {A,B} and now {B,C}
                                // adds one "Consecutive visit" note and makes the punch invalid.
                                List<CardNumber> allLastVisitors = new List<CardNumber>(lastVisitors);
                                foreach (CardNumber cn in punch.CardNumbersPunched)
                                {
                                    if (allLastVisitors.Contains(cn))
                                    {
                                        line.AddNote("Consecutive visit");
                                        retVal = true;
                                    }
                                }
                            }
                            // The stored visitors are replaced even when this visit was just
                            // flagged, so the next visit is compared with this one.
                            lastVisitorsPerControl[punch.Control] = punch.CardNumbersPunched;
                        }
                    }
                    return retVal;
                }
            }


            /// <summary>
            /// Rejects a punch at a configured control when the team's immediately preceding punch
            /// was at the same control.
            /// </summary>
            private class NoConsecutiveVisitsTeamResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// The control of the most recent punch of any kind. It is null before the first
                /// punch.
                /// </summary>
                private CourseControl lastVisitedControl;

                public NoConsecutiveVisitsTeamResultProcessor(ComplexScoringResult result)
                    : base(result)
                {

                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (var cc in Result.course.OnlyVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.NoConsecutiveVisitsTeam != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Example: punches at X, Y, X pass, but X, X flags the second X if X is
                /// configured. Only the control being punched now needs the setting.
                /// </summary>
                public override bool ProcessPunch(ComplexScoringResult.ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    bool retVal = false;
                    if (!alreadyInvalid)
                    {
                        if (punch.Control.ComplexScoringConfig.NoConsecutiveVisitsTeam != null)
                        {
                            if (lastVisitedControl != null)
                            {
                                if (punch.Control == lastVisitedControl)
                                {
                                    line.AddNote("Consecutive visit");
                                    retVal = true;
                                }
                            }
                        }
                    }
                    // This is updated for every punch, including invalid ones and punches at
                    // unconfigured controls, so any punch in between breaks a consecutive pair.
                    lastVisitedControl = punch.Control;
                    return retVal;
                }
            }

            /// <summary>
            /// Tracks which course section the team is in and rejects section controls punched
            /// outside the current section, moving between sections by auto-change or explicit
            /// change controls.
            /// </summary>
            private class SectionResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Empty rather than null when no start section is configured, so it can be
                /// compared with section names.
                /// </summary>
                private string currentSection;
                /// <summary>
                /// Once set it stays true for the rest of the result and is exported as a column.
                /// </summary>
                private bool sectionError = false;
                /// <summary>
                /// Sections the team has left. Used by the each-section-only-once rule to refuse
                /// going back.
                /// </summary>
                private List<string> previousSections = new List<string>();

                /// <summary>
                /// The start section is read only when section settings exist, which is exactly
                /// what ProcessorApplies tests.
                /// </summary>
                public SectionResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    if (ProcessorApplies)
                    {
                        this.currentSection = Result.course.ComplexScoringConfig.SectionSettings.StartSection == null ? string.Empty : Result.course.ComplexScoringConfig.SectionSettings.StartSection;
                    }
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.SectionSettings != null;
                    }
                }

                /// <summary>
                /// Unlike the other old-style processors this ignores alreadyInvalid, so section
                /// state moves on even for invalid punches. A punch is checked against its section
                /// control first and then against any section-change rule, so one punch can do
                /// both.
                /// </summary>
                public override bool ProcessPunch(ComplexScoringResult.ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    bool retVal = false;
                    if (punch.Control.ComplexScoringConfig.SectionControl != null)
                    {
                        // A punch in the current section passes untouched. Only a different
                        // section triggers auto-change or an error.
                        if (punch.Control.ComplexScoringConfig.SectionControl.Section != currentSection)
                        {
                            // With auto-change the punch moves the team into the control's section
                            // instead of being rejected, unless that section was already left and
                            // sections may be done only once.
                            if (this.Result.course.ComplexScoringConfig.SectionSettings.AutoChangeSection)
                            {
                                if (this.Result.course.ComplexScoringConfig.SectionSettings.EachSectionOnlyOnce && previousSections.Contains(punch.Control.ComplexScoringConfig.SectionControl.Section))
                                {
                                    line.AddNote("Already finished " + punch.Control.ComplexScoringConfig.SectionControl.Section);
                                    this.sectionError = true;
                                    retVal = true;
                                }
                                else
                                {
                                    // The empty start section is never recorded as finished, so it
                                    // cannot block a later return.
                                    if (!string.IsNullOrEmpty(this.currentSection) && !previousSections.Contains(this.currentSection))
                                    {
                                        this.previousSections.Add(this.currentSection);
                                    }
                                    this.currentSection = punch.Control.ComplexScoringConfig.SectionControl.Section;
                                }
                            }
                            else
                            {
                                line.AddNote("Incorrect section");
                                this.sectionError = true;
                                retVal = true;
                            }
                        }
                    }
                    // A change control switches between its two sections. It moves from Section1
                    // to Section2, and back from Section2 to Section1 only when allowed. In any
                    // other section it does nothing.
                    if (punch.Control.ComplexScoringConfig.SectionChange != null)
                    {
                        string sectionToProbablyChangeTo = null;
                        if (this.currentSection == punch.Control.ComplexScoringConfig.SectionChange.Section1)
                        {
                            sectionToProbablyChangeTo = punch.Control.ComplexScoringConfig.SectionChange.Section2;
                        }
                        else if (punch.Control.ComplexScoringConfig.SectionChange.AllowBackToSection1 && this.currentSection == punch.Control.ComplexScoringConfig.SectionChange.Section2)
                        {
                            sectionToProbablyChangeTo = punch.Control.ComplexScoringConfig.SectionChange.Section1;
                        }
                        // Example: with only-once set, the team goes A to B at a change control
                        // and later punches a change control back to A. Since A is in the finished
                        // list, "Already finished A" is noted and the team stays in B.
                        if (!string.IsNullOrEmpty(sectionToProbablyChangeTo))
                        {
                            if (this.Result.course.ComplexScoringConfig.SectionSettings.EachSectionOnlyOnce && previousSections.Contains(sectionToProbablyChangeTo))
                            {
                                line.AddNote("Already finished " + sectionToProbablyChangeTo);
                                this.sectionError = true;
                                retVal = true;
                            }
                            else
                            {
                                // Here the current section is recorded as finished even when it is
                                // empty.
                                if (!previousSections.Contains(this.currentSection))
                                {
                                    this.previousSections.Add(this.currentSection);
                                }
                                this.currentSection = sectionToProbablyChangeTo;
                            }
                        }
                    }
                    return retVal;
                }

                /// <summary>
                /// Adds a "Section Error" column holding the flag as text, "True" or "False".
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> allECs = new List<ExportColumn>(base.ExportColumns);
                        allECs.Add(new ExportColumnString(this.Result.entryConcrete, this.sectionError.ToString(), "Section Error"));
                        return allECs.ToArray();
                    }
                }
            }


            /// <summary>
            /// Gives team members roles through role-selection controls and checks required and
            /// prohibited roles at other controls, with optional time bands, notes, invalidation
            /// and bonuses or penalties.
            /// </summary>
            private class RoleResultProcessor : ResultProcessorBaseNew
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private OpenBandResultComponent openBandResultComponent;
                /// <summary>
                /// The role held by each team card. Null means no role yet, and a card not in
                /// Result.cardNumbers has no entry, so its lookup throws.
                /// </summary>
                private Dictionary<CardNumber, string> roles;

                public RoleResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                /// <summary>
                /// Applies when the course fixes roles or any control selects, requires or
                /// prohibits a role.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        if (this.Result.course.ComplexScoringConfig.FixedRolesSettings != null)
                        {
                            return true;
                        }
                        foreach (CourseControl cc in Result.course.OnlyVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.RoleSelection != null || cc.ComplexScoringConfig.RoleRequired != null || cc.ComplexScoringConfig.RoleProhibited != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Every card of the result starts with no role. The two helper components are also
                /// created here, so this must run before any punch.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.openBandResultComponent = new OpenBandResultComponent();
                    this.roles = new Dictionary<CardNumber, string>();
                    foreach (CardNumber cn in this.Result.cardNumbers)
                    {
                        this.roles.Add(cn, null as string);
                    }
                }

                /// <summary>
                /// Requirement and prohibition problems add notes and bonuses or penalties whether
                /// or not they invalidate the punch. Invalidation happens only where PunchInvalid
                /// is set.
                /// </summary>
                public override bool IsInvalid(ComplexScoringResult.ResultLine line, TeamPunch punch)
                {
                    bool punchInvalid = false;
                    if (punch.Control.ComplexScoringConfig.RoleRequired != null && punch.Control.ComplexScoringConfig.RoleRequired.Length > 0)
                    {
                        foreach (var roleRequired in punch.Control.ComplexScoringConfig.RoleRequired)
                        {
                            bool allGood = true;
                            // With an open band, the requirement is enforced only while the band
                            // is open for this punch's time span. If either punch time is missing
                            // the band is not consulted and the requirement is enforced.
                            if (roleRequired.OpenBand != null)
                            {
                                TimeSpan? minPunchTime = this.MinPunchTime(punch, false);
                                TimeSpan? maxPunchTime = this.MaxPunchTime(punch, false);
                                if (minPunchTime != null && maxPunchTime != null)
                                {
                                    allGood = this.openBandResultComponent.IsOpen(roleRequired.OpenBand, minPunchTime.Value, maxPunchTime.Value);
                                }
                            }
                            if (allGood)
                            {
                                // Counts the punched cards whose role is one of the accepted
                                // roles, each card at most once.
                                int numberOfCorrectRolesPunched = 0;
                                foreach (CardNumber cn in punch.CardNumbersPunched)
                                {
                                    if (!string.IsNullOrEmpty(this.roles[cn]))
                                    {
                                        foreach (var role in roleRequired.Role)
                                        {
                                            if (role.Name == this.roles[cn])
                                            {
                                                ++numberOfCorrectRolesPunched;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The count needed is the requirement's own number, else the
                                // control's number to punch, else 1. Example: roles A=Navigator
                                // and B=Driver, requiring Navigator with NumberToPunch 2. A punch
                                // by A and B counts 1, which is below 2, so the rule fails.
                                int requiredNumber;
                                if (roleRequired.Number != null)
                                {
                                    requiredNumber = roleRequired.Number.Value;
                                }
                                else if (punch.Control.NumberToPunch != null)
                                {
                                    requiredNumber = punch.Control.NumberToPunch.Value;
                                }
                                else
                                {
                                    requiredNumber = 1;
                                }
                                if (numberOfCorrectRolesPunched < requiredNumber)
                                {
                                    if (roleRequired.PunchInvalid)
                                    {
                                        punchInvalid = true;
                                    }
                                    if (!string.IsNullOrEmpty(roleRequired.Error))
                                    {
                                        line.AddNote(roleRequired.Error);
                                    }
                                    else
                                    {
                                        // Without a custom error the note lists the accepted
                                        // roles, such as "Not X or Y!", with each name formatted
                                        // by FormatEnumName.
                                        line.AddNote("Not " + CommonFunctions.GenericJoin(" or ", roleRequired.Role, role => CommonFunctions.FormatEnumName(role.Name)) + "!");
                                    }
                                    if (roleRequired.BonusPenaltyTimeOrPoints != null)
                                    {
                                        this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, punch.Control, roleRequired.BonusPenaltyTimeOrPoints);
                                    }
                                }
                            }
                        }
                    }
                    // One punching card holding any listed role is enough to trigger the
                    // prohibition, and the search stops at the first one found.
                    if (punch.Control.ComplexScoringConfig.RoleProhibited != null)
                    {
                        bool prohibitedRolePunched = false;
                        foreach (ComplexScoringConfig.Role roleProh in punch.Control.ComplexScoringConfig.RoleProhibited.Role)
                        {
                            foreach (CardNumber cn in punch.CardNumbersPunched)
                            {
                                if (!string.IsNullOrEmpty(this.roles[cn]) && roleProh.Name == this.roles[cn])
                                {
                                    prohibitedRolePunched = true;
                                    break;
                                }
                            }
                            if (prohibitedRolePunched)
                            {
                                break;
                            }
                        }
                        if (prohibitedRolePunched)
                        {
                            if (punch.Control.ComplexScoringConfig.RoleProhibited.PunchInvalid)
                            {
                                punchInvalid = true;
                            }
                            if (!string.IsNullOrEmpty(punch.Control.ComplexScoringConfig.RoleProhibited.Error))
                            {
                                line.AddNote(punch.Control.ComplexScoringConfig.RoleProhibited.Error);
                            }
                            else
                            {
                                line.AddNote("Prohibited " + CommonFunctions.GenericJoin(" or ", punch.Control.ComplexScoringConfig.RoleProhibited.Role, role => CommonFunctions.FormatEnumName(role.Name)) + "!");
                            }
                            if (punch.Control.ComplexScoringConfig.RoleProhibited.BonusPenaltyTimeOrPoints != null)
                            {
                                this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, punch.Control, punch.Control.ComplexScoringConfig.RoleProhibited.BonusPenaltyTimeOrPoints);
                            }
                        }
                    }
                    return punchInvalid;
                }

                /// <summary>
                /// Role selection runs only for valid punches, and each punching card is handled in
                /// turn. Roles given to earlier cards in the same punch therefore count toward the
                /// limits for later ones.
                /// </summary>
                public override void ProcessPunch(ComplexScoringResult.ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid && punch.Control.ComplexScoringConfig.RoleSelection != null)
                    {
                        foreach (CardNumber cn in punch.CardNumbersPunched)
                        {
                            bool makeNull = false;
                            // Without fixed-role settings a later selection simply overwrites a
                            // card's role. With them, a card keeps its first role and the limits
                            // below apply.
                            if (Result.course.ComplexScoringConfig.FixedRolesSettings != null)
                            {
                                if (!string.IsNullOrEmpty(this.roles[cn]))
                                {
                                    if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.FixedRolesSettings.GotRoleAlreadyError))
                                    {
                                        line.AddNote(Result.course.ComplexScoringConfig.FixedRolesSettings.GotRoleAlreadyError);
                                    }
                                    makeNull = true;
                                }
                                // Only the first fixed-role entry whose name matches the selected
                                // role is used. With no maximum number for it, any number of cards
                                // may take that role.
                                if (Result.course.ComplexScoringConfig.FixedRolesSettings.FixedRole != null)
                                {
                                    foreach (var fixedRole in Result.course.ComplexScoringConfig.FixedRolesSettings.FixedRole)
                                    {
                                        if (fixedRole.Role.Name == punch.Control.ComplexScoringConfig.RoleSelection.Role.Name)
                                        {
                                            if (!fixedRole.MaxNumber.HasValue)
                                            {
                                                break;
                                            }
                                            // Counts cards across the whole team that already hold
                                            // this role. Example: with MaxNumber 1, cards A and B
                                            // selecting Driver together leaves A as Driver, while
                                            // B finds a count of 1, gets the error note and keeps
                                            // no role.
                                            int numberPref = 0;
                                            foreach (string roleName in this.roles.Values)
                                            {
                                                if (!string.IsNullOrEmpty(roleName))
                                                {
                                                    if (roleName == punch.Control.ComplexScoringConfig.RoleSelection.Role.Name)
                                                    {
                                                        ++numberPref;
                                                    }
                                                }
                                            }
                                            if (numberPref < fixedRole.MaxNumber.Value)
                                            {
                                                break;
                                            }
                                            if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.FixedRolesSettings.RoleAssignedToOtherError))
                                            {
                                                line.AddNote(Result.course.ComplexScoringConfig.FixedRolesSettings.RoleAssignedToOtherError);
                                            }
                                            makeNull = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // A blocked selection leaves the card's existing role, or lack of one,
                            // unchanged.
                            if (!makeNull)
                            {
                                this.roles[cn] = punch.Control.ComplexScoringConfig.RoleSelection.Role.Name;
                            }
                        }
                    }
                }
            }


            private partial class TeamCompositionCheckingResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// The value is the grouping, where null means the grouping isn't known.
                /// </summary>
                private Dictionary<CardNumber, Guid?> groupings;

                public TeamCompositionCheckingResultProcessor(ComplexScoringResult result) : base(result) { }

                /// <summary>
                /// Applies when any control either changes or checks team composition.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl cc in this.Result.course.OnlyVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.TeamCompositionChangeControl != null || cc.ComplexScoringConfig.TeamCompositionCheckControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    this.groupings = new Dictionary<CardNumber, Guid?>();
                    foreach (CardNumber cn in this.Result.cardNumbers)
                    {
                        this.groupings.Add(cn, null);
                    }
                }

                /// <summary>
                /// At a check control, every punching card with a known grouping must be
                /// accompanied by all other team cards in that grouping. Example: A and B share a
                /// grouping, so a punch by A alone gives "Not correct pair".
                /// </summary>
                public override bool IsInvalid(ComplexScoringResult.ResultLine line, TeamPunch punch)
                {
                    bool punchInvalid = false;
                    if (punch.Control.ComplexScoringConfig.TeamCompositionCheckControl != null)
                    {
                        foreach (CardNumber cn in punch.CardNumbersPunched)
                        {
                            if (this.groupings[cn].HasValue)
                            {
                                foreach (CardNumber cardNumber in this.Result.cardNumbers)
                                {
                                    if (this.groupings[cardNumber].HasValue)
                                    {
                                        if (this.groupings[cardNumber].Value == this.groupings[cn].Value)
                                        {
                                            // The break leaves only the inner loop. The next
                                            // punched card is still checked, so one punch can
                                            // collect several "Not correct pair" notes.
                                            if (!new List<CardNumber>(punch.CardNumbersPunched).Contains(cardNumber))
                                            {
                                                line.AddNote("Not correct pair");
                                                punchInvalid = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return punchInvalid;
                }
            }
        }
    }
}
