/*
 * Carries one entry's time, score and penalty at a course control for results ranking through
 * IResult, together with an options type that names the control. The values are fixed at
 * construction, and only the position changes, through SetPosition.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public class TimeLimitStatsResultsOptions : IResultsOptions
	{
		private CourseControl courseControl;

		public TimeLimitStatsResultsOptions(CourseControl courseControl)
		{
			this.courseControl = courseControl;
		}

		public CourseControl CourseControl
		{
			get
			{
				return this.courseControl;
			}
		}
	}

	public class TimeLimitStats : IResult<TimeLimitStatsResultsOptions>
	{
		private EntryEvent entryEvent;
		private Int32 courseControlNumber;
		private TimeSpan? timeTaken;
		private Decimal score;
		private Decimal penalty;
		private Position position;

		public TimeLimitStats(EntryEvent entryEvent, Int32 courseControlNumber, TimeSpan? timeTaken, Decimal score, Decimal penalty)
		{
			this.entryEvent = entryEvent;
			this.courseControlNumber = courseControlNumber;
			this.timeTaken = timeTaken;
			this.score = score;
			this.penalty = penalty;
		}

		public TimeSpan? TimeTaken
		{
			get
			{
				return this.timeTaken;
			}
		}

		public Decimal Score
		{
			get
			{
				return this.score;
			}
		}

		public Decimal Penalty
		{
			get
			{
				return this.penalty;
			}
		}

		/// <summary>
		/// The options argument is ignored, and the position is stored exactly as given.
		/// </summary>
		public void SetPosition(Position position, TimeLimitStatsResultsOptions resultsOptions)
		{
			this.position = position;
		}

		/// <summary>
		/// The entry is non-competitive here when it is not competitive for results.
		/// </summary>
		public Boolean AreNonCompetitive(TimeLimitStatsResultsOptions resultsOptions)
		{
			return !this.entryEvent.GetCompetitive(CompetitiveFlags.Results);
		}

		/// <summary>
		/// An entry with no time has no result, whatever its score or penalty.
		/// </summary>
		public Boolean NoResult(TimeLimitStatsResultsOptions resultsOptions)
		{
			return TimeTaken == null;
		}

		public Position Position
		{
			get
			{
				return this.position;
			}
		}
	}
}
