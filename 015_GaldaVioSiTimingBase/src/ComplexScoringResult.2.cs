using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// ResultBase class. Subclass which deals with complex scoring (team aggregates etc.)
    /// </summary>
    public partial class ComplexScoringResult
    {

        /// <summary>
        /// Data class for a single punch (for team sheet).
        /// </summary>
        private class TeamPunch
        {

            /// <summary>
            /// Parent result.
            /// </summary>
            private ComplexScoringResult result;

            /// <summary>
            /// Standard calculated split.
            /// </summary>
            private CalculatedResult.Split split;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="result">Parent result</param>
            /// <param name="split">Standard calculated split</param>
            public TeamPunch(ComplexScoringResult result, CalculatedResult.Split split)
            {
                this.result = result;
                this.split = split;
            }

            /// <summary>
            /// Get course control.
            /// </summary>
            public CourseControl Control
            {
                get
                {
                    return split.CourseControl;
                }
            }

            /// <summary>
            /// Get original standard calculated split.
            /// </summary>
            public CalculatedResult.Split StandardSplit
            {
                get
                {
                    return split;
                }
            }


            /// <summary>
            /// Get combined punch time.
            /// </summary>
            /// <param name="minMax">CombinedPunchMinMax object</param>
            /// <returns>Combined punch time</returns>
            public CombinedPunchTime CombinedPunchTime(CombinedPunchMinMax minMax)
            {
                return split.Punch == null ? null : split.Punch.PunchTime(minMax);
            }

            /// <summary>
            /// Get punch time for a particular card.
            /// </summary>
            /// <param name="cardNumber">Card number</param>
            /// <returns>Punch time</returns>
            public TimeSpan? PunchTimeForCard(CardNumber cardNumber)
            {
                if (split.Punch == null)
                {
                    return null;
                }

                // Get punch time allowing min/max times swapped when all punches are within competitors
                CombinedPunchMinMax minMax = CombinedPunchMinMax.CreateMinMax(Control);
                // A fresh min/max is built from the control on every call, so each card lookup
                // sees the control's current settings.
                PunchBase punch = split.Punch.GetPunchForCard(cardNumber, minMax.MinTimesWithinCompetitors);
                return punch == null ? null as TimeSpan? : punch.CalculatedTimeOfDay;
            }

            /// <summary>
            /// Get punch count.
            /// </summary>
            public int PunchCount
            {
                get
                {
                    return split.Punch == null ? 0 : split.Punch.NumberPunched;
                }
            }

            /// <summary>
            /// Get card numbers punched.
            /// </summary>
            public CardNumber[] CardNumbersPunched
            {
                get
                {
                    // Card numbers keep the order of their first punch, and a card that punched
                    // more than once appears only once.
                    List<CardNumber> cardNumbersPunched = new List<CardNumber>();
                    if (split.Punch != null)
                    {
                        foreach (PunchBase punch in split.Punch.Punches)
                        {
                            if (!cardNumbersPunched.Contains(punch.CardNumber))
                            {
                                cardNumbersPunched.Add(punch.CardNumber);
                            }
                        }
                    }
                    return cardNumbersPunched.ToArray();
                }
            }

            /// <summary>
            /// Get flag to show if punched at same time as previous.
            /// </summary>
            public bool SameTimeAsPrevious
            {
                get
                {
                    // If this punch is null then return false, because it might be a null time but not real zero!
                    return split.Punch == null ? false : split.Punch.SameTimeAsPrevious;
                }
            }

            /// <summary>
            /// Get flag to show if punched at same time as next.
            /// </summary>
            public bool SameTimeAsNext
            {
                get
                {
                    // If this punch is null then return false, because it might be a null time but not real zero!
                    return split.Punch == null ? false : split.Punch.SameTimeAsNext;
                }
            }

            /// <summary>
            /// Get flag to show if any non-null punch times.
            /// </summary>
            public bool AnyNonNullPunchTimes
            {
                get
                {
                    return split.Punch == null ? false : split.Punch.AnyNonNullPunchTimes;
                }
            }
        }


        /// <summary>
        /// Result detail base class.
        /// </summary>
        private abstract class ResultDetailBase
        {

            /// <summary>
            /// Parent result.
            /// </summary>
            protected ComplexScoringResult result;

            /// <summary>
            /// Time bonus.
            /// </summary>
            private TimeSpan? timeBonus = null;

            /// <summary>
            /// Time penalty.
            /// </summary>
            private TimeSpan? timePenalty = null;

            /// <summary>
            /// Points totals bonus per point set.
            /// </summary>
            private Dictionary<int, decimal> pointsTotalBonus = new Dictionary<int, decimal>();

            /// <summary>
            /// Points totals penalty per point set.
            /// </summary>
            private Dictionary<int, decimal> pointsTotalPenalty = new Dictionary<int, decimal>();

            /// <summary>
            /// Failed flag.
            /// </summary>
            protected bool failed = false;

            /// <summary>
            /// Lost all bonus flag.
            /// </summary>
            protected bool lostAllBonus = false;

            /// <summary>
            /// List of strings denoting reasons disqualified
            /// </summary>
            protected List<string> disqualifyReasons = new List<string>();

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="result">Parent result</param>
            public ResultDetailBase(ComplexScoringResult result)
            {
                this.result = result;
            }

            /// <summary>
            /// Add bonus time for this line.
            /// </summary>
            /// <param name="bonus">Bonus</param>
            protected void AddBonusTimeInternal(TimeSpan bonus)
            {
                // The first add starts from zero, so "never added" (null) stays distinct from
                // "added zero".
                if (!timeBonus.HasValue)
                {
                    timeBonus = TimeSpan.Zero;
                }
                timeBonus += bonus;
            }

            /// <summary>
            /// Add penalty time for this line.
            /// </summary>
            /// <param name="penalty">Penalty</param>
            protected void AddPenaltyTimeInternal(TimeSpan penalty)
            {
                if (!timePenalty.HasValue)
                {
                    timePenalty = TimeSpan.Zero;
                }
                timePenalty += penalty;
            }

            /// <summary>
            /// Add bonus points for this line.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            /// <param name="points">Points</param>
            protected void AddBonusPointsInternal(int pointsSetNumber, decimal points)
            {
                // The point set entry is created on the first add, so GetPointsBonus returns null
                // only for point sets never touched on this detail.
                if (!pointsTotalBonus.ContainsKey(pointsSetNumber))
                {
                    pointsTotalBonus.Add(pointsSetNumber, decimal.Zero);
                }
                pointsTotalBonus[pointsSetNumber] += points;
            }

            /// <summary>
            /// Add penalty points for this line.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            /// <param name="points">Points</param>
            protected void AddPenaltyPointsInternal(int pointsSetNumber, decimal points)
            {
                if (!pointsTotalPenalty.ContainsKey(pointsSetNumber))
                {
                    pointsTotalPenalty.Add(pointsSetNumber, decimal.Zero);
                }
                pointsTotalPenalty[pointsSetNumber] += points;
            }

            /// <summary>
            /// Get total time.
            /// </summary>
            public TimeSpan? TimeTotal
            {
                get 
                {
                    // If both null then return null
                    if (timeBonus == null && timePenalty == null)
                    {
                        return null;
                    }
                    // Apply bonus/penalty
                    TimeSpan timeTotal = TimeSpan.Zero;
                    if (timeBonus != null)
                    {
                        timeTotal -= timeBonus.Value;
                    }
                    if (timePenalty != null)
                    {
                        timeTotal += timePenalty.Value;
                    }
                    return timeTotal;
                }
            }

            /// <summary>
            /// Get bonus time.
            /// </summary>
            public TimeSpan? TimeBonus
            {
                get
                {
                    return timeBonus;
                }
            }

            /// <summary>
            /// Get penalty time.
            /// </summary>
            public TimeSpan? TimePenalty
            {
                get
                {
                    return timePenalty;
                }
            }

            /// <summary>
            /// Get (net) points total for some point set.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            /// <returns>Points total</returns>
            public decimal? GetPointsTotal(int pointsSetNumber)
            {
                // If both null then return null
                decimal? pointsBonus = GetPointsBonus(pointsSetNumber);
                decimal? pointsPenalty = GetPointsPenalty(pointsSetNumber);
                if (pointsBonus == null && pointsPenalty == null)
                {
                    return null;
                }
                // Apply bonus/penalty (the 0 in the expressions below are to ensure that if one of them is null, the total
                // is still returned, with a zero added for the one which is missing)
                decimal pointsTotal = 0;
                // If "smaller is better" then points total is penalty - bonus
                if (this.result.course.LowestPointsWins(pointsSetNumber))
                {
                    if (pointsPenalty != null)
                    {
                        pointsTotal += pointsPenalty.Value;
                    }
                    if (pointsBonus != null)
                    {
                        pointsTotal -= pointsBonus.Value;
                    }
                }
                // Otherwise bonus - penalty
                else
                {
                    if (pointsBonus != null)
                    {
                        pointsTotal += pointsBonus.Value;
                    }
                    if (pointsPenalty != null)
                    {
                        pointsTotal -= pointsPenalty.Value;
                    }
                }
                return pointsTotal;
            }

            /// <summary>
            /// Get bonus points for some point set.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            /// <returns>Points total</returns>
            public decimal? GetPointsBonus(int pointsSetNumber)
            {
                if (!this.pointsTotalBonus.ContainsKey(pointsSetNumber))
                {
                    return null;
                }
                return this.pointsTotalBonus[pointsSetNumber];
            }

            /// <summary>
            /// Get penalty points for some point set.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            /// <returns>Points total</returns>
            public decimal? GetPointsPenalty(int pointsSetNumber)
            {
                if (!this.pointsTotalPenalty.ContainsKey(pointsSetNumber))
                {
                    return null;
                }
                return this.pointsTotalPenalty[pointsSetNumber];
            }

            /// <summary>
            /// Get disqualify reasons
            /// </summary>
            public string[] DisqualifyReasons
            {
                get
                {
                    return disqualifyReasons.ToArray();
                }
            }

            /// <summary>
            /// Get failed flag.
            /// </summary>
            public bool Failed
            {
                get
                {
                    return failed;
                }
            }

            /// <summary>
            /// Get lost all bonus flag.
            /// </summary>
            public bool LostAllBonus
            {
                get
                {
                    return lostAllBonus;
                }
            }
        }


        /// <summary>
        /// Result detail for individual line.
        /// </summary>
        private class ResultDetail : ResultDetailBase
        {

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="result">Parent result</param>
            /// <param name="line">Line we are adding the detail to</param>
            public ResultDetail(ComplexScoringResult result, ResultLine line) : base(result)
            {
                // Store the result detail - it is "added" by being constructed
                line.AddResultDetail(this);
            }

            /// <summary>
            /// Add time.
            /// </summary>
            /// <param name="bonusOrPenalty">Bonus or penalty</param>
            /// <param name="isPenalty">Bool to show if it is a penalty or bonus</param>
            public void AddTime(TimeSpan bonusOrPenalty, bool isPenalty)
            {
                // Add as either bonus or penalty
                if (isPenalty)
                {
                    this.AddPenaltyTime(bonusOrPenalty);
                }
                else
                {
                    this.AddBonusTime(bonusOrPenalty);
                }
            }

            /// <summary>
            /// Add bonus time for this line.
            /// </summary>
            /// <param name="bonus">Bonus</param>
            public void AddBonusTime(TimeSpan bonus)
            {
                this.AddBonusTimeInternal(bonus);
            }

            /// <summary>
            /// Add penalty time for this line.
            /// </summary>
            /// <param name="penalty">Penalty</param>
            public void AddPenaltyTime(TimeSpan penalty)
            {
                this.AddPenaltyTimeInternal(penalty);
            }

            /// <summary>
            /// Add points for this line.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            /// <param name="points">Points</param>
            public void AddPoints(int pointsSetNumber, decimal points)
            {
                // If "smaller is better" then positive points mean a penalty!
                // So add a bonus of a negative value, which is a penalty!
                if (this.result.course.LowestPointsWins(pointsSetNumber))
                {
                    if(points < 0)
                    {
                        this.AddBonusPoints(pointsSetNumber, -points);
                    }
                    else
                    {
                        this.AddPenaltyPoints(pointsSetNumber, points);
                    }
                }
                // Otherwise, positive is a bonus
                else
                {
                    if (points < 0)
                    {
                        // Add penalty of the negative which means positive number, i.e. not negative!
                        this.AddPenaltyPoints(pointsSetNumber, -points);
                    }
                    else
                    {
                        this.AddBonusPoints(pointsSetNumber, points);
                    }
                }
            }

            /// <summary>
            /// Subtract points for this line.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            /// <param name="points">Points</param>
            public void SubtractPoints(int pointsSetNumber, decimal points)
            {
                // Negating means a subtraction follows the same lowest-wins routing as AddPoints.
                // On a highest-wins set, SubtractPoints(n, 4) records a penalty of 4.
                this.AddPoints(pointsSetNumber, -points);
            }

            /// <summary>
            /// Add bonus points for this line.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            /// <param name="points">Points</param>
            public void AddBonusPoints(int pointsSetNumber, decimal points)
            {
                this.AddBonusPointsInternal(pointsSetNumber, points);
            }

            /// <summary>
            /// Add penalty points for this line.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            /// <param name="points">Points</param>
            public void AddPenaltyPoints(int pointsSetNumber, decimal points)
            {
                this.AddPenaltyPointsInternal(pointsSetNumber, points);
            }

            /// <summary>
            /// Add disqualification reason
            /// </summary>
            /// <param name="reason"></param>
            public void Disqualify(string reason)
            {
                disqualifyReasons.Add(reason);
            }

            /// <summary>
            /// Mark as failed for this line.
            /// </summary>
            public void Fail()
            {
                this.failed = true;
            }

            /// <summary>
            /// Mark as losing all bonus for this line.
            /// </summary>
            public void LoseAllBonus()
            {
                this.lostAllBonus = true;
            }
        }


        /// <summary>
        /// Result detail for sum of all lines.
        /// </summary>
        private class ResultDetailTotal : ResultDetailBase
        {

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="result">Parent result</param>
            /// <param name="resultDetails">List of result details to produce totals from</param>
            public ResultDetailTotal(ComplexScoringResult result, ResultDetailBase[] resultDetails) : base(result)
            {
                // Sum all times
                foreach(ResultDetailBase resultDetail in resultDetails)
                {
                    if (resultDetail.TimeBonus != null)
                    {
                        this.AddBonusTimeInternal(resultDetail.TimeBonus.Value);
                    }
                    if (resultDetail.TimePenalty != null)
                    {
                        this.AddPenaltyTimeInternal(resultDetail.TimePenalty.Value);
                    }
                    // Sum all points
                    if (this.result.course.ComplexScoringConfig.PointsSettings != null)
                    {
                        foreach (ComplexScoringConfig.PointsSettings pointsSettings in this.result.course.ComplexScoringConfig.PointsSettings)
                        {
                            // Each side is summed separately, so the total keeps bonus and penalty
                            // apart and GetPointsTotal applies the sign rule once over the sums.
                            if (resultDetail.GetPointsBonus(pointsSettings.PointsSetNumber) != null)
                            {
                                this.AddBonusPointsInternal(pointsSettings.PointsSetNumber, resultDetail.GetPointsBonus(pointsSettings.PointsSetNumber).Value);
                            }
                            if (resultDetail.GetPointsPenalty(pointsSettings.PointsSetNumber) != null)
                            {
                                this.AddPenaltyPointsInternal(pointsSettings.PointsSetNumber, resultDetail.GetPointsPenalty(pointsSettings.PointsSetNumber).Value);
                            }
                        }
                    }

                    // Disqualified for any line disqualifies
                    disqualifyReasons.AddRange(resultDetail.DisqualifyReasons);
                    // Failed for any line fails
                    if (resultDetail.Failed)
                    {
                        this.failed = true;
                    }
                    // Lost all bonus for any line is lost all bonus
                    if (resultDetail.LostAllBonus)
                    {
                        this.lostAllBonus = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Result class for whether or not we allocated a punch against a line in TimingDialogActualResults.
        /// </summary>
        internal class ProcessPunchResult
        {

            /// <summary>
            /// Time bonus.
            /// </summary>
            private TimeSpan? timeBonus = null;

            /// <summary>
            /// Time penalty.
            /// </summary>
            private TimeSpan? timePenalty = null;

            /// <summary>
            /// Points total for overall results point set.
            /// </summary>
            private decimal? pointsBonusOverallPointsSet = null;

            /// <summary>
            /// Points total for overall results point set.
            /// </summary>
            private decimal? pointsPenaltyOverallPointsSet = null;

            /// <summary>
            /// Notes.
            /// </summary>
            private string[] notes;
            
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="timeBonus">Time bonus</param>
            /// <param name="timePenalty">Time penalty</param>
            /// <param name="pointsBonusOverallPointsSet">Points bonus for overall points set</param>
            /// <param name="pointsPenaltyOverallPointsSet">Points penalty for overall points set</param>
            /// <param name="notes">Notes</param>
            public ProcessPunchResult(TimeSpan? timeBonus, TimeSpan? timePenalty, decimal? pointsBonusOverallPointsSet, decimal? pointsPenaltyOverallPointsSet, string[] notes)
            {
                this.timeBonus = timeBonus;
                this.timePenalty = timePenalty;
                this.pointsBonusOverallPointsSet = pointsBonusOverallPointsSet;
                this.pointsPenaltyOverallPointsSet = pointsPenaltyOverallPointsSet;
                this.notes = notes;
            }

            /// <summary>
            /// Get time bonus.
            /// </summary>
            public TimeSpan? TimeBonus
            {
                get
                {
                    return timeBonus;
                }
            }

            /// <summary>
            /// Get time penalty.
            /// </summary>
            public TimeSpan? TimePenalty
            {
                get
                {
                    return timePenalty;
                }
            }

            /// <summary>
            /// Get points bonus for overall points set.
            /// </summary>
            public decimal? PointsBonusOverallPointsSet
            {
                get
                {
                    return pointsBonusOverallPointsSet;
                }
            }

            /// <summary>
            /// Get points penalty for overall points set.
            /// </summary>
            public decimal? PointsPenaltyOverallPointsSet
            {
                get
                {
                    return pointsPenaltyOverallPointsSet;
                }
            }

            /// <summary>
            /// Get notes.
            /// </summary>
            public string[] Notes
            {
                get
                {
                    return notes;
                }
            }
        }


        /// <summary>
        /// Class to represent a result "line".
        /// </summary>
        private class ResultLine
        {

            /// <summary>
            /// Parent result.
            /// </summary>
            ComplexScoringResult result;

            /// <summary>
            /// Punch object.
            /// </summary>
            private TeamPunch teamPunch;

            /// <summary>
            /// Flag to show whether or not this is a line for printing.
            /// When doing a relative-to-course split tally in AllocatePunches, we create a ResultLine, then create the
            /// TeamSplits, then call 'ProcessResult', which for the split tally creates a new ResultLine, which could exist in this
            /// case as an unused TeamSplit, which we want the column indexes to be able to take into account!
            /// </summary>
            private bool nonPrintingLine;

            /// <summary>
            /// Result detail lines, which are summed to 'fill' the total.
            /// </summary>
            private List<ResultDetail> resultDetails = new List<ResultDetail>();

            /// <summary>
            /// Notes.
            /// </summary>
            private List<string> notes = new List<string>();

            /// <summary>
            /// Description of line when there is no corresponding punch.
            /// </summary>
            public string DescriptionForNoPunch = "";

            /// <summary>
            /// Relative time starting point (relative to course and not to competitor start).
            /// </summary>
            private TimeSpan relativeTime = TimeSpan.Zero;

            /// <summary>
            /// List of points totals per points set to suppress showing the note, i.e. when "force impunch" and punching
            /// overlaps a point which is meant to increment the points (e.g. on a course which allows non-direct routes,
            /// punching a point which is on the ideal route but not on the exact route taken)
            /// </summary>
            private List<int> pointsSetsSuppressNotes = new List<int>();

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="result">Parent result</param>
            /// <param name="teamPunch">TeamPunch object</param>
            /// <param name="nonPrintingLine">Flag to show it is a non-printing line (see related comment above for property)</param>
            public ResultLine(ComplexScoringResult result, TeamPunch teamPunch, bool nonPrintingLine = false)
            {
                this.result = result;
                this.teamPunch = teamPunch;
                this.nonPrintingLine = nonPrintingLine;
            }

            /// <summary>
            /// Get flag to show if it is a non-printing line
            /// </summary>
            public bool NonPrintingLine
            {
                get
                {
                    return nonPrintingLine;
                }
            }

            /// <summary>
            /// Get description (for printing).
            /// </summary>
            public string Description
            {
                get
                {
                    if (teamPunch == null)
                    {
                        // If the punch is null, i.e. this was a line for "not punched" control, return the "not punched" description
                        return DescriptionForNoPunch;
                    }
                    // Otherwise simply use the name of the control
                    return result.course.Event.ControlNamingModel.CourseControlNameLong(teamPunch.Control);
                }
            }

            /// <summary>
            /// Get card punch time allowing for relative time, for some card number (e.g. for individual competitors in competition)
            /// </summary>
            /// <param name="cardNumber">Card number</param>
            /// <returns>Punch time</returns>
            public TimeSpan? CardPunchTimeAllowForRelativeTime(CardNumber cardNumber)
            {
                TimeSpan? punchTime = null;
                if (teamPunch != null)
                {
                    punchTime = teamPunch.PunchTimeForCard(cardNumber);
                    // If there is a punch time for this punch and card number, "consume" the relative (here we subtract the relative time to
                    // get the punch time relative to competitor start).
                    if (punchTime != null)
                    {
                        // For example, a start of 10:00:00 with a totalTimeout of 0:10:00 gives an
                        // offset of 10:10:00, so a punch at 10:25:00 shows as 0:15:00. Before
                        // SetRelativeTime is called the offset is zero and the raw punch time is
                        // returned.
                        punchTime = punchTime - relativeTime;
                    }
                }
                return punchTime;
            }

            /// <summary>
            /// Set relative time for this line.
            /// </summary>
            public void SetRelativeTime()
            {
                // The offset is the result's totalTimeout plus its start time, if there is one.
                // This turns a time of day into time from the competitor's start.
                relativeTime = result.totalTimeout;
                if (result.startTime.HasValue)
                {
                    relativeTime += result.startTime.Value;
                }
            }

            /// <summary>
            /// Add result detail.
            /// </summary>
            public void AddResultDetail(ResultDetail resultDetail)
            {
                resultDetails.Add(resultDetail);
            }

            /// <summary>
            /// Get the result detail, "summed" together, for this line.
            /// </summary>
            public ResultDetailTotal ResultDetail
            {
                // A new total is built from all details on every read, so the Rows getter and each
                // point column rebuild it. Details added after a read show up on the next read.
                get
                {

                    // Fill result detail totals
                    return new ResultDetailTotal(this.result, resultDetails.ToArray());
                }
            }

            /// <summary>
            /// Add note.
            /// </summary>
            /// <param name="note">Note</param>
            public void AddNote(string note)
            {
                // Duplicate note text is ignored, so the same reason raised by several details
                // prints once.
                if (!notes.Contains(note))
                {
                    notes.Add(note);
                }
            }

            /// <summary>
            /// Get notes.
            /// </summary>
            public string[] Notes
            {
                get
                {
                    return notes.ToArray();
                }
            }

            /// <summary>
            /// Get flag to show if to suppress the note for a points set number.
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            public bool GetPointsSuppressNote(int pointsSetNumber)
            {
                return pointsSetsSuppressNotes.Contains(pointsSetNumber);
            }

            /// <summary>
            /// Set points suppress note flag (i.e. suppress note which would otherwise report points won't be updated!)
            /// </summary>
            /// <param name="pointsSetNumber">Points set number</param>
            public void SetPointsSuppressNote(int pointsSetNumber)
            {
                // Each point set is held at most once, so repeated calls have the same effect as
                // one call.
                if (!pointsSetsSuppressNotes.Contains(pointsSetNumber))
                {
                    pointsSetsSuppressNotes.Add(pointsSetNumber);
                }
            }
        }


        /// <summary>
        /// Export column result detail.
        /// </summary>
        private partial class ExportColumnResultDetail : ExportColumn
        {

            /// <summary>
            /// Course.
            /// </summary>
            Course course;

            /// <summary>
            /// Result detail to export.
            /// </summary>
            private ResultDetailBase resultDetail;

            /// <summary>
            /// Flag to force bonus time positive (used for award presentation export where group values are always > 0)
            /// </summary>
            private bool forceBonusTimePositive;

            /// <summary>
            /// Flag to show results have negative time totals overall.
            /// </summary>
            private bool? negativeTimeTotalAll = null;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="course">Course</param>
            /// <param name="entryConcrete">Entry concrete</param>
            /// <param name="resultDetail">Result detail</param>
            /// <param name="title">Title</param>
            /// <param name="forceBonusTimePositive">Flag to force bonus time positive (used for award presentation export where group values are always > 0</param>
            public ExportColumnResultDetail(Course course, EntryEvent entryConcrete, ResultDetailBase resultDetail, string title, bool forceBonusTimePositive = false)
                : base(entryConcrete, title)
            {
                this.course = course;
                this.resultDetail = resultDetail;
                this.forceBonusTimePositive = forceBonusTimePositive;
            }

            /// <summary>
            /// Get time total for results.
            /// </summary>
            public TimeSpan? TimeTotal
            {
                get
                {
                    if (resultDetail == null)
                    {
                        return null;
                    }
                    return resultDetail.TimeTotal;
                }
            }

            /// <summary>
            /// Set negative time total all.
            /// </summary>
            public bool NegativeTimeTotalAll
            {
                set
                {
                    negativeTimeTotalAll = value;
                }
            }

            /// <summary>
            /// Title suffix csv.
            /// </summary>
            public override string TitleSuffixCsv
            {
                get
                {
                    if (!negativeTimeTotalAll.HasValue)
                    {
                        return base.TitleSuffixCsv;
                    }
                    // The suffix is shown only after NegativeTimeTotalAll has been set. True gives
                    // " (Bonus+ve)" and false gives " (Bonus-ve)".
                    return " (Bonus" + (negativeTimeTotalAll.Value ? "+" : "-") + "ve)";
                }
            }
        }


        /// <summary>
        /// Team result sheet for print job.
        /// </summary>
        public partial class TeamResultSheet : PrintSplitsEntryBase
        {

            /// <summary>
            /// Internal group class. SUBCLASS OF Group.
            /// </summary>
            private partial class TeamResultSheetGroup : StandardFormatGroup<TeamResultSheet>
            {

                /// <summary>
                /// Subclass of GroupRow for this Group.
                /// </summary>
                private class TeamResultSheetGroupRow : GroupRow<TeamResultSheetGroup>
                {

                    /// <summary>
                    /// Result line for this group row.
                    /// </summary>
                    private ResultLine line;

                    /// <summary>
                    /// Total points per points set.
                    /// </summary>
                    private decimal?[] pointsTotalPerPointsSet;

                    /// <summary>
                    /// Constructor.
                    /// </summary>
                    /// <param name="group">Parent Group object</param>
                    /// <param name="line">ResultLine to represent this row</param>
                    /// <param name="pointsTotalPerPointsSet">Points total adding all lines above for each point set</param>
                    public TeamResultSheetGroupRow(TeamResultSheetGroup group, ResultLine line, decimal?[] pointsTotalPerPointsSet)
                        : base(group)
                    {
                        this.line = line;
                        this.pointsTotalPerPointsSet = pointsTotalPerPointsSet;
                    }


                    /// <summary>
                    /// Column value (overrides Group implementation).
                    /// </summary>
                    /// <param name="colNo">Column number</param>
                    /// <returns>Column value</returns>
                    public override string ColumnValue(int colNo)
                    {
                        // Code here has control of how to format the value

                        // Card elapsed time
                        if (Group.CardTimes.ContainsColumnNo(colNo))
                        {
                            // The repeat pointer of the card-times column indexes cardNumbers, so
                            // the column order follows cardNumbers.
                            CardNumber cardNumber = PrintJob.result.cardNumbers[Group.CardTimes.GetRepeatPtrFromColumnNumber(colNo)];
                            TimeSpan? punchTime = line.CardPunchTimeAllowForRelativeTime(cardNumber);
                            // Format using the format which we could use for 'entry based split times' as it is basically the same thing!
                            return punchTime == null ? String.Empty : PrintJob.result.course.Event.CombinedEvent.FormatTimespanElapsed(punchTime);
                        }
                        // Points value or change
                        else if (Group.Points.ContainsColumnNo(colNo))
                        {
                            RepeatingColumnPattern.Pointers pointers = Group.Points.GetPointersFromColumnNumber(colNo);
                            ComplexScoringConfig.PointsSettings pointsSettings = PrintJob.result.course.ComplexScoringConfig.PointsSettings[pointers.RepeatPtr];
                            switch(pointers.PatternPtr)
                            {
                                // Points value
                                case 0:
                                    decimal? points = line.ResultDetail.GetPointsTotal(pointsSettings.PointsSetNumber);
                                    return points == null ? String.Empty : PrintJob.result.course.FormatPoints(points.Value, false, pointsSettings.PointsSetNumber);
                                // Points total
                                case 1:
                                    // This is the running total given to the row, not this line's
                                    // change. Null prints blank.
                                    return pointsTotalPerPointsSet[pointers.RepeatPtr] == null ? String.Empty : PrintJob.result.course.FormatPoints((decimal)pointsTotalPerPointsSet[pointers.RepeatPtr], false, pointsSettings.PointsSetNumber);
                                default:
                                    return String.Empty;
                            }
                        }
                        // Description
                        else if (colNo == Group.Description.Number)
                        {
                            return line.Description;
                        }
                        // Notes
                        else if (colNo == Group.Notes.Number)
                        {
                            return String.Join("; ", line.Notes);
                        }
                        // Time points
                        else if (colNo == Group.TimeBonus.Number)
                        {
                            // If we are doing combined bonus/penalty then the column is just "bonus", and a penalty is represented by a negative!
                            // To do this we need to sum bonus as negative and penalty as positive, so the total time can be positive/negative, and bonus/penalty are
                            // then only kept separate for later analysis, e.g. included in a spreadsheet etc.
                            if (PrintJob.result.course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode == ComplexScoringConfig.BonusPenaltyMode.Both)
                            {
                                TimeSpan? timeTotal = line.ResultDetail.TimeBonus;
                                return timeTotal == null ? String.Empty : PrintJob.result.course.Event.CombinedEvent.FormatTimespanElapsed(timeTotal);
                            }
                            // If the bonus/penalty are separate we want to return bonus - penalty, which is the "total" here
                            else
                            {
                                TimeSpan? timeTotal = line.ResultDetail.TimeTotal;
                                return timeTotal == null ? String.Empty : PrintJob.result.course.Event.CombinedEvent.FormatTimespanElapsed(timeTotal);
                            }
                        }
                        // Time penalty
                        else if (colNo == Group.TimePenalty.Number)
                        {
                            TimeSpan? timeTotal = line.ResultDetail.TimePenalty;
                            return timeTotal == null ? String.Empty : PrintJob.result.course.Event.CombinedEvent.FormatTimespanElapsed(timeTotal);
                        }
                        else
                        {
                            return String.Empty;
                        }
                    }

                }


                /// <summary>
                /// Property to override to return the group rows in a line-centric (as opposed to column-centric) manner,
                /// which is usually more efficient to acquire and cache the data required (like the above rows object).
                /// </summary>
                protected override GroupRow[] Rows
                {
                    get {
                    
                        // Set up list of total points per points set in advance which we increment as we go (handle nulls here - treat them as 0
                        // and manually convert to null when we go to report if nothing has been encountered for that row!)
                        List<decimal?> pointsTotalPerPointsSet = new List<decimal?>();
                        for (int i = 0; i < Points.NumberRepeats; i++)
                        {
                            pointsTotalPerPointsSet.Add(null);
                        }
                    
                        List<TeamResultSheetGroupRow> rows = new List<TeamResultSheetGroupRow>();
				        foreach (ResultLine line in PrintJob.result.lines)
				        {
                            // Increment points totals
                            for (int i = 0; i < pointsTotalPerPointsSet.Count; i++)
                            {
                                // Index i walks point settings in config order, so it assumes
                                // Points.NumberRepeats equals the number of PointsSettings
                                // entries. Non-printing lines are still added into the running
                                // totals, so their points show in the next printed row's total.
                                decimal? points = line.ResultDetail.GetPointsTotal(PrintJob.result.course.ComplexScoringConfig.PointsSettings[i].PointsSetNumber);
                                if (points != null)
                                {
                                    // Start from zero only on the first non-null value, so a point
                                    // set that no line touches keeps a null total.
                                    if (pointsTotalPerPointsSet[i] == null)
                                    {
                                        pointsTotalPerPointsSet[i] = 0;
                                    }
                                    pointsTotalPerPointsSet[i] += points.Value;
                                }
                            }

                            // If printing line, add it to list of rows
                            if (!line.NonPrintingLine)
					        {
                                // ToArray takes a snapshot, so later lines' increments do not
                                // change the totals already given to earlier rows. Each row gets
                                // the running total up to and including its own line.
                                rows.Add(new TeamResultSheetGroupRow(this, line, pointsTotalPerPointsSet.ToArray()));
					        }
				        }
                        return rows.ToArray();
                    }
                }


                /// <summary>
                /// Whether column applies (and the other methods relating to the columns in this group will therefore be executed for this column)
                /// If false, the GetValue, GetWidth, GetAlign and GetTitle methods are NOT executed for this column.
                /// </summary>
                /// <param name="colNo">Column number</param>
                /// <returns>Whether column applies</returns>
                protected override bool ColumnApplies(int colNo)
                {
				    // Card times (time from start for each card)
				    if (CardTimes.ContainsColumnNo(colNo))
				    {
					    return true;
				    }
				    // Points values (with optional changes)
				    if (Points.ContainsColumnNo(colNo))
				    {
				        RepeatingColumnPattern.Pointers pointers = Points.GetPointersFromColumnNumber(colNo);
				        ComplexScoringConfig.PointsSettings pointsSettings = PrintJob.result.course.ComplexScoringConfig.PointsSettings[pointers.RepeatPtr];
					    switch (pointers.PatternPtr)
					    {
								
						    // SplitTeamGroup.PointsColumnsRepeat.ValueColumnNo
						    case 0:
							    // Pattern slot 0 is the per-line change and slot 1 is the running
							    // total. This must match the switch in ColumnValue and
							    // ColumnTitle.
							    return !pointsSettings.HideChangeColumn;
						    // SplitTeamGroup.PointsColumnsRepeat.TotalColumnNo
						    case 1:
							    return !pointsSettings.HideTotalColumn;
						    default:
							    return false;
					    }
				    }

				    // Description
				    if (colNo == Description.Number)
				    {
					    return true;
				    }

				    // Notes
				    if (colNo == Notes.Number)
				    {
					    return true;
				    }

				    // Time splits
				    if (colNo == TimeBonus.Number)
				    {
					    // A null TimeSettings hides both time columns. Because ColumnValue and
					    // ColumnTitle run only for applying columns, their unchecked use of
					    // TimeSettings depends on this check.
					    return (PrintJob.result.course.ComplexScoringConfig.TimeSettings != null && PrintJob.result.course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode != ComplexScoringConfig.BonusPenaltyMode.None);
				    }
				    if (colNo == TimePenalty.Number)
				    {
                        return (PrintJob.result.course.ComplexScoringConfig.TimeSettings != null && PrintJob.result.course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode == ComplexScoringConfig.BonusPenaltyMode.Both);
				    }

				    return false;
                }


                /// <summary>
                /// Column widths grouping (columns which should be padded to the same width as each other), where
                /// group arrays in returned array contain column numbers.
                /// </summary>
                protected override int[][] ColumnWidthGroupings
                {
                    get {
                        // Result array of groups
                        List<int[]> groups = new List<int[]>(base.ColumnWidthGroupings);
                        // Create a grouping for the "changes" and their corresponding "value" columns, i.e. mixing pointsets up
					    for (int i = 0; i < Points.NumberRepeats; i++)
					    {
                            // Result array of column numbers
                            int[] colNos = new int[Points.NumberInPattern];
                            // The change and total columns of one point set share a width.
                            // Different point sets are grouped separately.
                            for (int j = 0; j < Points.NumberInPattern; j++)
						    {
							    colNos[j] = Points.GetColumn(i, j).Number;
						    }
						    groups.Add(colNos);
					    }
                        
                        return groups.ToArray();
                    }
                }

                /// <summary>
                /// Get max column width.
                /// </summary>
                /// <param name="columnNo">Column number</param>
                /// <returns>Max column width</returns>
                protected override int? ColumnMaxWidth(int columnNo)
                {
                    // Limit description column width
				    if (columnNo == Description.Number)
				    {
					    return 140;
				    }
                    return base.ColumnMaxWidth(columnNo);
                }

                /// <summary>
                /// Column to fill rest of the row from (because the "Notes" column may be quite long).
                /// If no value, then do not fill rest of row.
                /// </summary>
                protected override int? ColumnFillRow
                {
                    get {
                        return Notes.Number;
                    }
                }

                /// <summary>
                /// Which line the column should add to (defaults to 0 = all columns are arranged horizontally).
                /// Overridden e.g. to have CardTimes column add to line 1 when in a 75mm paper layout.
                /// </summary>
                /// <param name="columnNo">Column number</param>
                /// <returns>Line to add to</returns>
                protected override int LineToAddTo(int columnNo)
                {
                    int lineToAddTo = base.LineToAddTo(columnNo);

                    if (this.PrintJob.NarrowPaper)
                    {
                        // Card times go on 2nd line
                        if (CardTimes.ContainsColumnNo(columnNo) && this.PrintJob.result.cardNumbers.Length > 2)
                        {
                            ++lineToAddTo;
                        }
                    }
                    else
                    {
                        // Do the width check as a one-off (cached for all columns after it has been calculated whether or not all columns fit onto the page),
                        // and for the card numbers row
                        if (CardTimes.ContainsColumnNo(columnNo))
                        {
                            // Set flag to use card numbers 2nd row if needed to first card number as used
                            if (cardNumbersSecondRow == null)
                            {
                                int widthTotal = 0;
                                foreach (Column column in CardTimes.Columns)
                                {
                                    if (ColumnApplies(column.Number))
                                    {
                                        widthTotal += GetColumnWidthLayout(column.Number);
                                    }
                                }

                                // Put it on a line after if the card numbers would overlap the point where the line starts
                                cardNumbersSecondRow = (widthTotal > this.PrintJob.PageWidth - this.LineWidth(lineToAddTo));
                            }
                            // Put card numbers times columns on next row if flag says
                            if ((bool)cardNumbersSecondRow)
                            {
                                ++lineToAddTo;
                            }
                        }
                        
                        // Do the width check for "Notes" as a one-off too
                        if (columnNo == Notes.Number)
                        {
                            // Put the notes on the next line if it will not fit.  This width check adds up each column width, which means that it will work - because
                            // we arrange columns horizontally by default and when we have 3 reasonably wide pointsets then the notes will not fit
                            int widthTotal = 0;
                            // This sums the widths of Notes and of every applying column numbered
                            // after it, which assumes those columns follow Notes on the same line.
                            for (int iCol = Notes.Number; iCol < columns.Count; iCol++)
                            {
                                if (ColumnApplies(iCol))
                                {
                                    widthTotal += GetColumnWidthLayout(iCol);
                                }
                            }

                            if (widthTotal > this.PrintJob.PageWidth - this.LineWidth(lineToAddTo))
                            {
                                ++lineToAddTo;
                            }
                        }
                    }

                    return lineToAddTo;
                }


                /// <summary>
                /// Column align dependent on the column number.
                /// </summary>
                /// <param name="colNo">Column number</param>
                /// <returns>Column alignment</returns>
                protected override PrintJobBase.Align ColumnAlign(int colNo)
                {
				    if (CardTimes.ContainsColumnNo(colNo) || colNo == TimeBonus.Number || colNo == TimePenalty.Number)
				    {
					    return PrintJobBase.Align.Centre;
				    }
				    if (Points.ContainsColumnNo(colNo))
				    {
                        ComplexScoringConfig.PointsSettings pointsSettings = PrintJob.result.course.ComplexScoringConfig.PointsSettings[Points.GetPointersFromColumnNumber(colNo).RepeatPtr];
                        // Point sets with a money format are right-aligned so their amounts line
                        // up. Plain points are centred.
                        if (String.IsNullOrEmpty(pointsSettings.MoneyFormat))
					    {
						    return PrintJobBase.Align.Centre;
					    }
					    else
					    {
						    return PrintJobBase.Align.Right;
					    }
				    }
				    return PrintJobBase.Align.Left;
                }

                /// <summary>
                /// Column title dependent on the column number.
                /// </summary>
                /// <param name="colNo">Column number</param>
                /// <returns>Column title</returns>
                protected override string ColumnTitle(int colNo)
                {
				    // Cards times
				    if (CardTimes.ContainsColumnNo(colNo))
				    {
                        // Individual competition (not team competition), so a card becomes the elapsed time!
                        if (PrintJob.result.entryConcrete.Entry.Competitors.Length == 1)
                        {
                            return "Elapsed";
                        }

					    int cardNoIndex = CardTimes.GetRepeatPtrFromColumnNumber(colNo);
					    string cardNumberString = PrintJob.result.cardNumbers[cardNoIndex].ToString();
                        // Retrieve the SI card object if this combined event is allocating cards to individual competitors
                        if (PrintJob.result.course.Event.CombinedEvent.AllocateCardsToSpecificCompetitors)
                        {
                            foreach (SiCard siCard in PrintJob.result.entryConcrete.SiCards)
                            {
                                // If the card is found, then append competitor to card number!
                                if (siCard.CardNumber == PrintJob.result.cardNumbers[cardNoIndex])
                                {
                                    if (siCard.Competitor != null && !String.IsNullOrEmpty(siCard.Competitor.RecordRepresentation))
                                    {
                                        cardNumberString = siCard.Competitor.RecordRepresentation;
                                    }
                                    break;
                                }
                            }
                        }
					    return cardNumberString;
				    }

				    // Points columns
				    if (Points.ContainsColumnNo(colNo))
				    {
                        RepeatingColumnPattern.Pointers pointers = Points.GetPointersFromColumnNumber(colNo);
					    string pointsCurrencyForHeader = String.Empty;
					    if (!String.IsNullOrEmpty(PrintJob.result.course.ComplexScoringConfig.PointsSettings[pointers.RepeatPtr].Currency))
					    {
						    pointsCurrencyForHeader = "\r\n(" + PrintJob.result.course.ComplexScoringConfig.PointsSettings[pointers.RepeatPtr].Currency + ")";
					    }
					    switch(pointers.PatternPtr)
					    {
						    case 0:
							    return "Change" + pointsCurrencyForHeader;
						    case 1:
							    return "Total" + pointsCurrencyForHeader;
						    default:
							    return String.Empty;
					    }
				    }

				    // Miscellaneous columns
				    if (colNo == Description.Number)
				    {
					    return "Description";
				    }
				    if (colNo == Notes.Number)
				    {
					    return "Notes";
				    }
				    if (colNo == TimeBonus.Number)
				    {
					    // These titles match ColumnValue: in Both mode this column holds the bonus
					    // only, and otherwise it holds the combined net.
					    if (PrintJob.result.course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode == ComplexScoringConfig.BonusPenaltyMode.Both)
					    {
						    return "Bonus";
					    }
					    else
					    {
						    return "Bonus/Penalty";
					    }
				    }
				    if (colNo == TimePenalty.Number)
				    {
					    return "Penalty";
				    }
                    return String.Empty;
                }

                /// <summary>
                /// Column borders for each cell in column.
                /// </summary>
                /// <param name="columnNo">Column number</param>
                /// <returns>Column borders</returns>
                protected override PrintJobBase.Borders ColumnBordersCell(int columnNo)
                {
                    return GetBorders();
                }

                /// <summary>
                /// Column borders for title.
                /// </summary>
                /// <param name="columnNo">Column number</param>
                /// <returns>Column borders</returns>
                protected override PrintJobBase.Borders ColumnBordersTitle(int columnNo)
                {
                    return GetBorders();
                }

                /// <summary>
                /// Borders used for cells and titles (none on narrow paper).
                /// </summary>
                /// <returns>Column borders</returns>
                private PrintJobBase.Borders GetBorders()
                {
                    if (PrintJob.NarrowPaper)
                    {
                        // Narrow paper prints without borders, for both cells and titles.
                        return null;
                    }

                    return PrintJobBase.Borders.All;
                }
            }
        }
    }
}
