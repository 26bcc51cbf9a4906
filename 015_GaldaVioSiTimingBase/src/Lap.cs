/*
 * Builds the row objects that results reports rank and print. Lap pairs an entry with one stored
 * split to form a fastest-lap row, and SplitTotalTime holds an entry's total time to a control
 * with a disqualification flag. DisciplineTotal sums one discipline's points and time from an
 * entry's splits. NonStarter picks the name and card numbers to show for an entry or one of its
 * competitors. ResultTime holds either a time or a disqualification reason. ResultForCombination
 * sums, averages, compares and formats results from several races; the rankable types get their
 * position, and where present their time behind, from a caller through their interface setters.
 */
using GaldaVio.Base;
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// One lap of one entry, ranked in a fastest-laps table. The ranking code stores the position
	/// through SetPosition, and Position or GetPosition reads it back; it is null until then.
	/// </summary>
	public class Lap : IResultWithTopN<LapResultsOptions>, IGotEntry
	{
        private EntryEvent entryEvent;
        private StoredSplit lap;
        private Position position;

		/// <summary>
		/// Builds a title from up to three parts joined by " - ". For example, a class named "M21"
		/// that is not a Course, a lap section named "Tape 1", and OnePerCompetitor with cards not
		/// allocated per competitor and up to three competitors per entry gives "M21 - Tape 1 -
		/// Fastest Teams".
		/// </summary>
		public static string FastestLapsTitle(ICourseClass courseClass, bool moreThanOneCourseEvent, int lapSectionPtr, FastestLapsType fastestLapsType)
		{
            StringBuilder sb = new StringBuilder();

            //course name
            if (!(courseClass is Course) || moreThanOneCourseEvent)
            {
                sb.Append(courseClass.Name);
                sb.Append(" - ");
            }

            //tape
            string tapeString = courseClass.CourseDetails.OnlyVariant.LapSectionNameForReporting(lapSectionPtr);
            // An empty or null section name is skipped together with its separator, so the title
            // never has an empty " - " part.
            if (!string.IsNullOrEmpty(tapeString))
            {
                sb.Append(tapeString);
                sb.Append(" - ");
            }

            //append
            sb.Append("Fastest ");
            // Any other enum value appends nothing, which leaves "Fastest " with a trailing space.
            switch (fastestLapsType)
            {
                case FastestLapsType.All:
                    sb.Append("Laps");
                    break;

                case FastestLapsType.OnePerCompetitor:
                    // "Teams" is used only when cards belong to the entry rather than to a single
                    // competitor and an entry may have more than one competitor.
                    if (!courseClass.Event.CombinedEvent.CardAllocation.SpecificCompetitor && courseClass.Event.CombinedEvent.MaxNumberCompetitors > 1)
                    {
                        sb.Append("Teams");
                    }
                    else
                    {
                        sb.Append("Competitors");
                    }
                    break;
            }

            //return
            return sb.ToString();
		}

        #region Construction

        /// <summary>
        /// The position is not set here; it stays null until SetPosition is called.
        /// </summary>
        public Lap(EntryEvent entryEvent, StoredSplit lap)
        {
            this.entryEvent = entryEvent;
            this.lap = lap;
        }

        #endregion

        #region Public Properties

        public EntryEvent EntryEvent
		{
			get
			{
                return this.entryEvent;
			}
        }

        public Entry Entry
        {
            get
            {
                return this.entryEvent.Entry;
            }
		}

        public BibNumberAndColour BibNumberForDisplay(bool forPublic)
        {
            return this.entryEvent.BibNumberForDisplay(forPublic);
        }


        /// <summary>
        /// Reads the lap count's Value, so the stored split must carry a lap count or this getter
        /// fails.
        /// </summary>
        public int LapNumber
        {
			get
			{
                return this.lap.Laps.Value;
			}
        }

        public TimeSpan? LapTime
		{
            get
            {
                return this.lap.LapTime;
            }
        }

        public string CompetitorRepresentation
        {
            get
            {
                return this.lap.CompetitorRepresentation;
            }
        }

        #endregion

        #region IResultWithTopN Members

        /// <summary>
        /// The options argument is ignored: a lap has one position whatever options it is ranked
        /// under.
        /// </summary>
        public void SetPosition(Position position, LapResultsOptions resultsOptions)
        {
            this.position = position;
        }
        
        public Position GetPosition(LapResultsOptions resultsOptions)
        {
            return this.position;
        }

        /// <summary>
        /// A lap is non-competitive if an eligibility filter is set and the entry fails it on that
        /// field, or if the entry is marked non-competitive for results. A null Eligibility skips
        /// the first test.
        /// </summary>
        public bool AreNonCompetitive(LapResultsOptions resultsOptions)
        {
            if ((resultsOptions.Eligibility != null) && (!this.entryEvent.Entry.GetEligibility(resultsOptions.Eligibility.Field)))
            {
                return true;
            }
            if (!this.entryEvent.GetCompetitive(CompetitiveFlags.Results))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always false, so every lap counts as a result, even one whose LapTime is null.
        /// </summary>
        public bool NoResult(LapResultsOptions resultsOptions)
        {
            return false;
        }

        #endregion

        #region Position Members

        public Position Position 
        {
            get
            { 
                return position; 
            }
        }
        #endregion
	}

    /// <summary>
    /// Totals for one discipline across an entry's splits. The position is not computed here and is
    /// set by the caller.
    /// </summary>
    public class DisciplineTotal
    {
        private decimal totalPoints;
        private TimeSpan totalTime = TimeSpan.Zero;
        private Position position;

        public DisciplineTotal(EntryEvent entry, string discipline)
        {
            // Only splits whose current discipline equals the given string count. For example, two
            // matching splits with 10 points less a 2-point penalty and 5 points with no penalty
            // give 13. Times of 3:00 and null give 3:00. With no match both totals stay zero.
            foreach (StoredSplit split in entry.Result.Splits)
			{
                if (split.DisciplineCurrent == discipline)
				{
                    this.totalPoints += split.Points;
                    // The time-limit penalty is taken off for each matching split, so the total
                    // can drop below zero.
                    this.totalPoints -= split.DisciplineTimeLimitPenalty;
                    // Splits without a discipline time add no time but still add their points.
                    if (split.DisciplineTimeTaken != null)
                    {
                        this.totalTime += (TimeSpan)split.DisciplineTimeTaken;
                    }
				}
			}
        }

        public decimal TotalPoints
        {
            get
            {
                return totalPoints;
            }
        }

        public TimeSpan TotalTime
        {
            get
            {
                return totalTime;
            }
        }

        public Position Position
        {
            get
            {
                return position;
            }
            set
            {
                this.position = value;
            }
        }
    }

    /// <summary>
    /// Has no settings; it only gives the SplitTotalTime interfaces an options type.
    /// </summary>
    public class SplitTotalTimeResultsOptions : IResultsOptions
    {
        public SplitTotalTimeResultsOptions()
        {
        }
    }

    /// <summary>
    /// An entry's total time up to a control, ranked with positions and times behind. Both are
    /// stored from outside through SetPosition and SetTimeBehind.
    /// </summary>
    public class SplitTotalTime : IResultWithTimeBehind<SplitTotalTimeResultsOptions>, IResultWithTopN<SplitTotalTimeResultsOptions>
    {
        private EntryEvent entryEvent;
        private int controlNumber;
        private TimeSpan? totalTime;
        private bool disq;
        private Position position;


        /// <summary>
        /// Ranks by the disqualification flag first. Because false sorts before true, disqualified
        /// rows go after all others. Rows with the same flag are then ordered by
        /// CommonFunctions.CompareTimes on their total times.
        /// </summary>
        public static int Compare(SplitTotalTime x, SplitTotalTime y, SplitTotalTimeResultsOptions resultsOptions, bool compareForEquals)
        {
            int comparison = x.disq.CompareTo(y.disq);
            if (comparison == 0)
            {
                comparison = CommonFunctions.CompareTimes(x.TotalTime, y.TotalTime, false);
            }
            return comparison;
        }

        #region Construction

        public SplitTotalTime(EntryEvent entryEvent, int controlNumber, TimeSpan? totalTime, bool disq)
        {
            this.entryEvent = entryEvent;
            this.controlNumber = controlNumber;
            this.totalTime = totalTime;
            this.disq = disq;
        }
        #endregion

        #region IResultWithTopN Members

        public void SetPosition(Position position, SplitTotalTimeResultsOptions resultsOptions)
        {
            this.position = position;
        }

        /// <summary>
        /// Only the entry's results flag matters here; unlike Lap, no eligibility filter applies.
        /// </summary>
        public bool AreNonCompetitive(SplitTotalTimeResultsOptions resultsOptions)
        {
            return !this.entryEvent.GetCompetitive(CompetitiveFlags.Results);
        }

        /// <summary>
        /// A disqualified row has no result even if it has a time. A row that is not disqualified
        /// has a result only when its total time has a value.
        /// </summary>
        public bool NoResult(SplitTotalTimeResultsOptions resultsOptions)
        {
            if (this.disq)
            {
                return true;
            }

            return !totalTime.HasValue;
        }

        public Position GetPosition(SplitTotalTimeResultsOptions resultsOptions)
        {
            return this.position;
        }

        public TimeSpan? GetResultTime(SplitTotalTimeResultsOptions resultsOptions)
        {
            return this.totalTime;
        }

        /// <summary>
        /// The time behind is worked out by the caller and only stored here for the TimeBehind
        /// property.
        /// </summary>
        public void SetTimeBehind(TimeBehind timeBehind, SplitTotalTimeResultsOptions resultsOptions)
        {
            this.timeBehind = timeBehind;
        }
        #endregion

        #region Public Properties
        public TimeSpan? TotalTime
        {
            get
            {
                return this.totalTime;
            }
        }

        public Position Position
        {
            get
            {
                return position;
            }
        }

        #endregion

        #region ITimeBehind Members
        private TimeBehind timeBehind;
        public TimeBehind TimeBehind
        {
            get
            {
                return this.timeBehind;
            }
        }

        #endregion
    }

    /// <summary>
    /// Wraps an entry and an optional competitor for listing. A null competitor means the entry as
    /// a whole is shown.
    /// </summary>
    public class NonStarter
    {
        private EntryEvent entryEvent;
        private Competitor competitor;

        public NonStarter(EntryEvent entryEvent, Competitor competitor = null)
        {
            this.entryEvent = entryEvent;
            this.competitor = competitor;
        }

        #region Public Properties
        public EntryEvent EntryEvent
        {
            get
            {
                return this.entryEvent;
            }
        }

        public Competitor Competitor
        {
            get
            {
                return this.competitor;
            }
        }

        /// <summary>
        /// Works out the bib through SiCard's helper from this entry and competitor each time it is
        /// read.
        /// </summary>
        public BibNumberAndColour BibNumber
        {
            get
            {
                return SiCard.BibNumberForDisplay(EntryEvent, Competitor, false);
            }
        }

        /// <summary>
        /// The competitor's name is used only when a competitor is given and the event's name style
        /// uses competitor names; otherwise the entry's display name is used.
        /// </summary>
        public string Name
        {
            get
            {
                if ((competitor != null) && this.entryEvent.Event.CombinedEvent.NameStyleType.UseCompetitorNames)
                {
                    return this.competitor.NameForDisplay;
                }

                return this.entryEvent.Entry.NameForDisplay;
            }
        }

        /// <summary>
        /// Returns the entry's whole card list unless cards are allocated to specific competitors
        /// and a competitor is set. In that case only the entry's cards whose Competitor equals
        /// this one are listed. The result is an empty array if none match.
        /// </summary>
        public string[] CardNumbersForDisplay
        {
            get
            {
                if (!this.entryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor || (this.Competitor == null))
                {
                    return this.entryEvent.CardNumbersForDisplay;
                }
                else
                {
                    List<string> cardNumbersForDisplay = new List<string>();
                    foreach (SiCard siCard in this.entryEvent.SiCards)
                    {
                        if (siCard.Competitor == this.Competitor)
                        {
                            cardNumbersForDisplay.Add(siCard.CardNumber.ToString());
                        }
                    }
                    return cardNumbersForDisplay.ToArray();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Represents an elapsed time result or a disqualification.
    /// </summary>
    public class ResultTime
    {
        /// <summary>
        /// A null time is allowed; it yields a result that is not disqualified and whose
        /// FormatString is empty.
        /// </summary>
        public static ResultTime GetResult(Event eventObj, TimeSpan? time)
        {
            return new ResultTime(eventObj, false) { time = time };
        }

        /// <summary>
        /// The time is left null; FormatString returns the reason for a disqualified result, not a
        /// time.
        /// </summary>
        public static ResultTime GetDisq(Event eventObj, string disqReason)
        {
            return new ResultTime(eventObj, true) { disqReason = disqReason };
        }

        private Event eventObj;
        private TimeSpan? time = null;
        private bool disq;
        private string disqReason;

        /// <summary>
        /// Private, so a ResultTime can only be made through GetResult or GetDisq, which set either
        /// the time or the reason.
        /// </summary>
        private ResultTime(Event eventObj, bool disq)
        {
            this.eventObj = eventObj;
            this.disq = disq;
        }

        public bool Disq
        {
            get
            {
                return disq;
            }
        }

        public TimeSpan? Time
        {
            get
            {
                return time;
            }
        }

        public string DisqReason
        {
            get
            {
                return this.disqReason;
            }
        }

        /// <summary>
        /// Disqualification wins over any time. Otherwise a time is formatted for display by the
        /// event's combined-event formatter, and an empty string is returned when there is none.
        /// </summary>
        public string FormatString
        {
            get
            {
                if (this.Disq)
                {
                    return disqReason;
                }
                else if (this.time != null)
                {
                    return eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, time);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override string ToString()
        {
            return this.FormatString;
        }
    }

    /// <summary>
    /// Holds results for calculating a combined result. Standard combination uses totals, ranking may average or total (i.e. ignore time).
    /// </summary>
    internal class ResultForCombination
    {
        /// <summary>
        /// Orders two combined results for standard ranking, where a negative value puts x first.
        /// Null results go after non-null ones. After that, the course's result method chooses the
        /// rule. Any result method without a case leaves the result at 0.
        /// </summary>
        public static int CompareByStandardResult(ResultForCombination x, ResultForCombination y, Course course)
        {
            int c = 0;

            if ((x == null) && (y == null))
            {
                c = 0;
            }
            else if ((x == null) && (y != null))
            {
                c = 1;
            }
            else if ((x != null) && (y == null))
            {
                c = -1;
            }
            else
            {
                switch (course.ResultMethod)
                {
                    // Time: the faster time ranks first, using the same CompareTimes call as the
                    // other time tie-breaks.
                    case ResultMethod.Time:
                        c = CommonFunctions.CompareTimes(x.TotalTime, y.TotalTime, false);
                        break;

                    // Points: a null score ranks after any score. The ascending comparison is
                    // reversed when the highest score wins. For example, 30 against 25 gives 1,
                    // which becomes -1, so 30 ranks first.
                    case ResultMethod.Points:
                        //null values lose
                        if ((x.FinalScore == null) && (y.FinalScore == null))
                        {
                            c = 0;
                        }
                        else if ((x.FinalScore == null) && (y.FinalScore != null))
                        {
                            c = 1;
                        }
                        else if ((x.FinalScore != null) && (y.FinalScore == null))
                        {
                            c = -1;
                        }
                        else
                        {
                            c = ((decimal)x.FinalScore).CompareTo((decimal)y.FinalScore);
                            if (!course.LowestPointsWins(0))
                            {
                                c = -c;
                            }

                            //if draw and resoluation is time, resolve via time
                            if (c == 0)
                            {
                                switch (course.PointsOptions.DrawResolution)
                                {
                                    case CourseConfig.PointsDrawResolution.Time:
                                        c = CommonFunctions.CompareTimes(x.TotalTime, y.TotalTime, false);
                                        break;
                                }
                            }
                        }
                        break;

                    // Laps: more laps rank first because the comparison is negated. For example, 5
                    // laps against 4 gives 1, which becomes -1. Equal lap counts, and also two
                    // null counts, are then split by total time.
                    case ResultMethod.Laps:
                        //null values lose
                        if ((x.LapsScore == null) && (y.LapsScore == null))
                        {
                            c = 0;
                        }
                        else if ((x.LapsScore == null) && (y.LapsScore != null))
                        {
                            c = 1;
                        }
                        else if ((x.LapsScore != null) && (y.LapsScore == null))
                        {
                            c = -1;
                        }
                        else
                        {
                            c = -((decimal)x.LapsScore).CompareTo((decimal)y.LapsScore);
                        }

                        if (c == 0)
                        {
                            c = CommonFunctions.CompareTimes(x.TotalTime, y.TotalTime, false);
                        }
                        break;

                    // Live monitor: a higher last control number ranks first, and a missing one
                    // ranks last. Equal numbers are split by time. When both numbers are null the
                    // result is 0 with no time tie-break.
                    case ResultMethod.LiveEventMonitor:
                        //null values lose
                        if ((x.LastLocationControlNumber == null) && (y.LastLocationControlNumber == null))
                        {
                            c = 0;
                        }
                        else
                        {
                            if ((x.LastLocationControlNumber == null) && (y.LastLocationControlNumber != null))
                            {
                                c = 1;
                            }
                            else
                            {
                                if ((x.LastLocationControlNumber != null) && (y.LastLocationControlNumber == null))
                                {
                                    c = -1;
                                }
                                else
                                {
                                    c = -((int)x.LastLocationControlNumber).CompareTo((int)y.LastLocationControlNumber);
                                    if (c == 0)
                                    {
                                        c = CommonFunctions.CompareTimes(x.TotalTime, y.TotalTime, false);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            return c;
        }

        /// <summary>
        /// Orders by ranking score alone, with null results and null scores last. For example, with
        /// lowestWins false, 12 against 15 gives -1, which becomes 1, so 15 ranks first.
        /// </summary>
        public static int CompareByRankingScore(ResultForCombination x, ResultForCombination y, bool lowestWins)
        {
            int c = 0;

            if ((x == null) && (y == null))
            {
                c = 0;
            }
            else if ((x == null) && (y != null))
            {
                c = 1;
            }
            else if ((x != null) && (y == null))
            {
                c = -1;
            }
            else
            {
                //null values lose
                if ((x.RankingScore == null) && (y.RankingScore == null))
                {
                    c = 0;
                }
                else
                {
                    if ((x.RankingScore == null) && (y.RankingScore != null))
                    {
                        c = 1;
                    }
                    else
                    {
                        if ((x.RankingScore != null) && (y.RankingScore == null))
                        {
                            c = -1;
                        }
                        else
                        {
                            c = ((decimal)x.RankingScore).CompareTo((decimal)y.RankingScore);
                            if (!lowestWins)
                            {
                                c = -c;
                            }
                        }
                    }
                }
            }
            return c;
        }

        public static ResultForCombination Total(ResultForCombination[] resultsToTotal, Course courseForRepresentation)
        {
            return TotalOrAverageInternal(resultsToTotal, courseForRepresentation, false);
        }

        public static ResultForCombination Average(ResultForCombination[] resultsToTotal, Course courseForRepresentation)
        {
            return TotalOrAverageInternal(resultsToTotal, courseForRepresentation, true);
        }

        /// <summary>
        /// Combines several results field by field; a live-monitor course is rejected at once. A
        /// null entry anywhere makes the whole combination null. Each field becomes null as soon as
        /// one result lacks it, and stays null because lifted addition with null gives null.
        /// </summary>
        private static ResultForCombination TotalOrAverageInternal(ResultForCombination[] resultsToTotal, Course courseForRepresentation, bool isAverage)
        {
            if ((courseForRepresentation != null) && (courseForRepresentation.ResultMethod == ResultMethod.LiveEventMonitor))
            {
                throw new ApplicationException("Cannot " + (isAverage ? "average" : "total") + " with a " + CommonFunctions.FormatEnumName(ResultMethod.LiveEventMonitor.ToString()) + " course.");
            }

            TimeSpan? totalTime = TimeSpan.Zero;
            // Sums start at zero, so totalling an empty array gives zero sums.
            decimal? finalScore = 0, lapsScore = 0, rankingScore = 0;
            List<int> lastLocationControlNumbers = new List<int>();
            int? lastLocationControlNumber;

            foreach (ResultForCombination result in resultsToTotal)
            {
                if (result == null)
                {
                    return null;
                }
                else
                {
                    // For example, times of 10:00 and 12:00 sum to 22:00. If a third result had no
                    // time, the total time would end null.
                    totalTime = (result.TotalTime == null) ? null : totalTime + result.TotalTime;
                    finalScore = (result.FinalScore == null) ? null : finalScore + result.FinalScore;
                    lapsScore = (result.LapsScore == null) ? null : lapsScore + result.LapsScore;

                    //for totalling
                    rankingScore = (result.RankingScore == null) ? null : rankingScore + result.RankingScore;

                    if (result.LastLocationControlNumber != null)
                    {
                        lastLocationControlNumbers.Add((int)result.LastLocationControlNumber);
                    }
                }
            }

            // Averages divide by the full array length. This is correct because a null element has
            // already returned early, so every element contributed. For example, 22:00 over two
            // results gives 11:00.
            if (isAverage)
            {
                //for presentation
                if (totalTime != null)
                {
                    totalTime = TimeSpan.FromSeconds(((TimeSpan)totalTime).TotalSeconds / resultsToTotal.Length);
                }
                if (finalScore != null)
                {
                    finalScore = (decimal)finalScore / resultsToTotal.Length;
                }
                if (lapsScore != null)
                {
                    lapsScore = (decimal)lapsScore / resultsToTotal.Length;
                }

                //for total
                if (rankingScore != null)
                {
                    rankingScore = (decimal)rankingScore / resultsToTotal.Length;
                }
            }

            // With no course only the ranking score survives, giving a ranking-only result, or
            // null if any result lacked a ranking score.
            if (courseForRepresentation == null)
            {
                if (rankingScore == null)
                {
                    return null;
                }
                else
                {
                    return new ResultForCombination((decimal)rankingScore);
                }
            }
            else
            {
                // A last location is kept only when every result has one and they are all the same
                // control. If only some have one, or they differ, the whole combination is null.
                // If none have one, the location stays null and a result is still built.
                lastLocationControlNumber = null;
                if (lastLocationControlNumbers.Count > 0)
                {
                    lastLocationControlNumber = lastLocationControlNumbers[0];

                    if (lastLocationControlNumbers.Count != resultsToTotal.Length)
                    {
                        return null;
                    }
                    for (int i = 1; i < lastLocationControlNumbers.Count; i++)
                    {
                        if (lastLocationControlNumbers[i] != lastLocationControlNumbers[0])
                        {
                            return null;
                        }
                    }
                }

                // The summed ranking score is dropped on this path, because this constructor takes
                // none.
                return new ResultForCombination(courseForRepresentation, totalTime, finalScore, lapsScore, lastLocationControlNumber);
            }
        }

        /// <summary>
        /// Filled in only as a side effect of Representation for a live-monitor course; until then
        /// it is null.
        /// </summary>
        private Course courseForRepresentation;
        private TimeSpan? totalTime = null;
        private decimal? finalScore = null;
        private decimal? lapsScore = null;
        private string lastLocationName;
        private int? lastLocationControlNumber = null;
        /// <summary>
        /// When this is non-empty, Representation returns it in place of any formatted value.
        /// </summary>
        private string representationOverride;
        private decimal? rankingScore = null;

        public ResultForCombination(string representation)
        {
            representationOverride = representation;
        }

        public ResultForCombination(Course courseForRepresentation, TimeSpan? totalTime, decimal? finalScore, decimal? lapsScore, int? lastLocationControlNumber)
        {
            this.courseForRepresentation = courseForRepresentation;
            this.totalTime = totalTime;
            this.finalScore = finalScore;
            this.lapsScore = lapsScore;
            this.lastLocationControlNumber = lastLocationControlNumber;
        }

        /// <summary>
        /// An empty or null representation is ignored, so Representation falls back to the ranking
        /// score's own text.
        /// </summary>
        public ResultForCombination(decimal rankingScore, string representation = null)
        {
            this.rankingScore = rankingScore;
            if (!string.IsNullOrEmpty(representation))
            {
                representationOverride = representation;
            }
        }

        /// <summary>
        /// Chooses the text in a fixed order: the override first, then the ranking score, then the
        /// course's result method. forCsv picks the CSV time format, or the plain decimal text for
        /// points and laps, in place of the display formatters. A missing value, or no course at
        /// all, gives an empty string.
        /// </summary>
        public string Representation(bool forCsv = false)
        {
            if (!string.IsNullOrEmpty(representationOverride))
            {
                return representationOverride;
            }
            else if (rankingScore != null)
            {
                // Uses decimal's default ToString, so the text follows the current culture and
                // shows no points formatting.
                return ((decimal)rankingScore).ToString();
            }
            else if (courseForRepresentation != null)
            {
                switch (courseForRepresentation.ResultMethod)
                {
                    case ResultMethod.Time:
                        if (totalTime == null)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return !forCsv
                                ? (courseForRepresentation.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, totalTime))
                                : (courseForRepresentation.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, totalTime));
                        }

                    case ResultMethod.Points:
                        if (finalScore == null)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return !forCsv 
                                ? (courseForRepresentation.FormatPoints((decimal)finalScore, true))
                                : ((decimal)finalScore).ToString();
                        }

                    case ResultMethod.Laps:
                        if (lapsScore == null)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return !forCsv
                                ? (courseForRepresentation.FormatLaps((decimal)lapsScore))
                                : ((decimal)lapsScore).ToString();
                        }

                    // Formats the time, then prefixes the long name of the first control in the
                    // course's only variant whose number matches the last location. If no control
                    // matches, the time alone is returned.
                    case ResultMethod.LiveEventMonitor:
                        if (totalTime == null)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            string ans = courseForRepresentation.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, totalTime);

                            if (lastLocationControlNumber != null)
                            {
                                foreach (CourseControl cc in courseForRepresentation.OnlyVariant.Controls)
                                {
                                    if (cc.Number == lastLocationControlNumber)
                                    {
                                        // Also stores the name in lastLocationName, which is the
                                        // only place LastLocationName gets a value.
                                        lastLocationName = courseForRepresentation.Event.ControlNamingModel.CourseControlNameLong(cc);
                                        ans = lastLocationName + " " + ans;
                                        break;
                                    }
                                }
                            }

                            return ans;
                        }
                }
            }
            return string.Empty;
        }

        #region Public Properties
        public TimeSpan? TotalTime
        {
            get
            {
                return totalTime;
            }
        }

        public decimal? FinalScore
        {
            get
            {
                return finalScore;
            }
        }

        public decimal? LapsScore
        {
            get
            {
                return lapsScore;
            }
        }

        public int? LastLocationControlNumber
        {
            get
            {
                return lastLocationControlNumber;
            }
        }

        /// <summary>
        /// Stays null until Representation has run for a live-monitor course and found a matching
        /// control.
        /// </summary>
        public string LastLocationName
        {
            get
            {
                return this.lastLocationName;
            }
        }

        public decimal? RankingScore
        {
            get
            {
                return rankingScore;
            }
        }
        #endregion
    }
}
