/*
 * Gathers statistics across all visits in a result for each control of the course's only variant
 * that carries CustomOutputControl entries. These are the largest punch count of one visit, the
 * earliest and latest punch times both as elapsed time and as time of day, the visits' result
 * details, the counts of all and of valid visits, and the distinct cards punched on valid visits.
 * InitaliseStorage must run before the other members: it creates one entry per such control in
 * each map, and ProcessPunch and ExportColumns index those entries directly. ExportColumns then
 * turns the gathered values into the columns each configured entry asks for.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private class CustomOutputControlResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// All nine maps are keyed by the same configured controls and filled together by
                /// InitaliseStorage; a null time means the control has not been visited yet.
                /// </summary>
                private Dictionary<CourseControl, int> controlToPunchCount;
                private Dictionary<CourseControl, TimeSpan?> controlToMinTime;
                private Dictionary<CourseControl, TimeSpan?> controlToMaxTime;
                /// <summary>
                /// Result details of every visit, valid or not, later combined into one
                /// ResultDetailTotal for the bonus, penalty and points columns.
                /// </summary>
                private Dictionary<CourseControl, List<ResultDetailTotal>> controlTotals;
                private Dictionary<CourseControl, int> controlToVisitCount;
                private Dictionary<CourseControl, int> controlToVisitValidCount;
                private Dictionary<CourseControl, TimeSpan?> controlToMinTimeOfDay;
                private Dictionary<CourseControl, TimeSpan?> controlToMaxTimeOfDay;
                /// <summary>
                /// Distinct card numbers seen on valid visits; Contains checks before each Add keep
                /// every card in the list once.
                /// </summary>
                private Dictionary<CourseControl, List<CardNumber>> controlToValidCardsPunched;

                public CustomOutputControlResultProcessor(ComplexScoringResult result) : base(result) { }

                /// <summary>
                /// Applies when at least one control of the only variant has CustomOutputControl
                /// configured.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.CustomOutputControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    this.controlToPunchCount = new Dictionary<CourseControl, int>();
                    this.controlToMinTime = new Dictionary<CourseControl, TimeSpan?>();
                    this.controlToMaxTime = new Dictionary<CourseControl, TimeSpan?>();
                    this.controlTotals = new Dictionary<CourseControl, List<ResultDetailTotal>>();
                    this.controlToVisitCount = new Dictionary<CourseControl, int>();
                    this.controlToVisitValidCount = new Dictionary<CourseControl, int>();
                    this.controlToMinTimeOfDay = new Dictionary<CourseControl, TimeSpan?>();
                    this.controlToMaxTimeOfDay = new Dictionary<CourseControl, TimeSpan?>();
                    this.controlToValidCardsPunched = new Dictionary<CourseControl, List<CardNumber>>();
                    // Only controls with CustomOutputControl get entries; ProcessPunch touches the
                    // maps only behind that same check.
                    foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.CustomOutputControl != null)
                        {
                            this.controlToPunchCount.Add(control, 0);
                            this.controlToMinTime.Add(control, null);
                            this.controlToMaxTime.Add(control, null);
                            this.controlTotals.Add(control, new List<ResultDetailTotal>());
                            this.controlToVisitCount.Add(control, 0);
                            this.controlToVisitValidCount.Add(control, 0);
                            this.controlToMinTimeOfDay.Add(control, null);
                            this.controlToMaxTimeOfDay.Add(control, null);
                            this.controlToValidCardsPunched.Add(control, new List<CardNumber>());
                        }
                    }
                }

                /// <summary>
                /// Never flags a punch invalid itself; validity reaches this processor through
                /// ProcessPunch's invalid argument.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (punch.Control.ComplexScoringConfig.CustomOutputControl != null)
                    {
                        // Keeps the largest PunchCount of any single visit rather than a sum;
                        // visits with 2, 3 and 1 punches leave 3.
                        if (punch.PunchCount > this.controlToPunchCount[punch.Control])
                        {
                            this.controlToPunchCount[punch.Control] = punch.PunchCount;
                        }
                        // The null test stores the first visit's time. A lifted comparison with a
                        // null TimeSpan? is always false, so without this test the first value
                        // would never be recorded. The false argument gives the values exported
                        // later as elapsed times.
                        if (this.controlToMinTime[punch.Control] == null || MinPunchTime(punch, false) < this.controlToMinTime[punch.Control])
                        {
                            this.controlToMinTime[punch.Control] = MinPunchTime(punch, false);
                        }
                        if (this.controlToMaxTime[punch.Control] == null || MaxPunchTime(punch, false) > this.controlToMaxTime[punch.Control])
                        {
                            this.controlToMaxTime[punch.Control] = MaxPunchTime(punch, false);
                        }
                        // Every visit counts here and in the total visit count, whether or not it
                        // was judged invalid; only the valid-visit count depends on the flag.
                        this.controlTotals[punch.Control].Add(line.ResultDetail);
                        this.controlToVisitCount[punch.Control]++;
                        if (!invalid)
                        {
                            this.controlToVisitValidCount[punch.Control]++;
                        }
                        // The true argument gives the values exported as times of day; they follow
                        // the same first-visit and min/max rules as the elapsed times.
                        if (this.controlToMinTimeOfDay[punch.Control] == null || MinPunchTime(punch, true) < this.controlToMinTimeOfDay[punch.Control])
                        {
                            this.controlToMinTimeOfDay[punch.Control] = MinPunchTime(punch, true);
                        }
                        if (this.controlToMaxTimeOfDay[punch.Control] == null || MaxPunchTime(punch, true) > this.controlToMaxTimeOfDay[punch.Control])
                        {
                            this.controlToMaxTimeOfDay[punch.Control] = MaxPunchTime(punch, true);
                        }
                        if (!invalid)
                        {
                            // Cards from all valid visits are merged; valid visits punched by
                            // cards {1,2} and then {2,3} leave three distinct cards.
                            foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                if (!this.controlToValidCardsPunched[punch.Control].Contains(cardNumber))
                                {
                                    this.controlToValidCardsPunched[punch.Control].Add(cardNumber);
                                }
                            }
                        }
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get {
                        List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
                        // Columns follow the control order on the variant, then the order of each
                        // control's entries, then a fixed order of outputs, so enabling one more
                        // flag shifts every later column.
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.CustomOutputControl != null)
                            {
                                // Bonus, penalty and points come from one total over all collected
                                // visit details, invalid visits included; it is built once per
                                // control and shared by every entry of that control.
                                ResultDetailTotal controlTotal = new ResultDetailTotal(Result, this.controlTotals[control].ToArray());
                                foreach (ComplexScoringConfig.CustomOutputControl customOutputControl in control.ComplexScoringConfig.CustomOutputControl)
                                {
                                    // An unvisited control exports 0 for its counts and passes a
                                    // null time to its time columns.
                                    if (customOutputControl.NumPunched)
                                    {
                                        list.Add(new ExportColumnInt(Result.entryConcrete, this.controlToPunchCount[control], ExportColumnTitle(control, customOutputControl, "Num Punched")));
                                    }
                                    if (customOutputControl.MinTime)
                                    {
                                        list.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, controlToMinTime[control], ExportColumnTitle(control, customOutputControl, "Min Time")));
                                    }
                                    if (customOutputControl.MaxTime)
                                    {
                                        list.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, controlToMaxTime[control], ExportColumnTitle(control, customOutputControl, "Max Time")));
                                    }
                                    if (customOutputControl.TotalBonus)
                                    {
                                        list.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, controlTotal.TimeBonus, ExportColumnTitle(control, customOutputControl, "Total Bonus")));
                                    }
                                    if (customOutputControl.TotalPenalty)
                                    {
                                        list.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, controlTotal.TimePenalty, ExportColumnTitle(control, customOutputControl, "Total Penalty")));
                                    }
                                    if (customOutputControl.Points)
                                    {
                                        // Points yield one column per points set in the course's
                                        // PointsSettings, titled with the set number; with no
                                        // PointsSettings this flag adds nothing.
                                        if (Result.course.ComplexScoringConfig.PointsSettings != null)
                                        {
                                            foreach (ComplexScoringConfig.PointsSettings pointsConfig in Result.course.ComplexScoringConfig.PointsSettings)
                                            {
                                                list.Add(new ExportColumnPoints(Result.course, Result.entryConcrete, pointsConfig.PointsSetNumber, controlTotal.GetPointsTotal(pointsConfig.PointsSetNumber), ExportColumnTitle(control, customOutputControl, "Points " + pointsConfig.PointsSetNumber)));
                                            }
                                        }
                                    }
                                    if (customOutputControl.NumTotalVisits)
                                    {
                                        list.Add(new ExportColumnInt(Result.entryConcrete, this.controlToVisitCount[control], ExportColumnTitle(control, customOutputControl, "Num Total Visits")));
                                    }
                                    if (customOutputControl.NumValidVisits)
                                    {
                                        list.Add(new ExportColumnInt(Result.entryConcrete, this.controlToVisitValidCount[control], ExportColumnTitle(control, customOutputControl, "Num Valid Visits")));
                                    }
                                    if (customOutputControl.MinTimeOfDay)
                                    {
                                        list.Add(new ExportColumnTimeOfDay(Result.course, Result.entryConcrete, controlToMinTimeOfDay[control], ExportColumnTitle(control, customOutputControl, "Min Time of Day")));
                                    }
                                    if (customOutputControl.MaxTimeOfDay)
                                    {
                                        list.Add(new ExportColumnTimeOfDay(Result.course, Result.entryConcrete, controlToMaxTimeOfDay[control], ExportColumnTitle(control, customOutputControl, "Max Time of Day")));
                                    }
                                    // Counts distinct cards, not visits.
                                    if (customOutputControl.NumValidDiscreteCards)
                                    {
                                        list.Add(new ExportColumnInt(Result.entryConcrete, this.controlToValidCardsPunched[control].Count, ExportColumnTitle(control, customOutputControl, "Num Valid SI-Cards")));
                                    }
                                }
                            }
                        }
                        return list.ToArray();
                    }
                }

                /// <summary>
                /// A non-empty Label replaces the whole title, so every column that one labelled
                /// entry enables carries that same label. Without a label, the title is the
                /// output's default name, a space and the control's short name from the event's
                /// naming model, e.g. "Min Time " followed by that name.
                /// </summary>
                private string ExportColumnTitle(CourseControl control, ComplexScoringConfig.CustomOutputControl customOutputControl, string defaultPrefix)
                {
                    if (!string.IsNullOrEmpty(customOutputControl.Label))
                    {
                        return customOutputControl.Label;
                    }
                    return defaultPrefix + " " + Result.course.Event.ControlNamingModel.CourseControlNameShort(control);
                }
            }
        }
    }
}
