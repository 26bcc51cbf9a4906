/*
 * Works out how long an entry spent on one named activity from the entry's split records, and
 * exposes that time together with summed bonuses and penalties. The constructor walks the splits
 * once and treats each unbroken stretch of splits that list the activity as a block. A block is
 * timed from the split before it to its last split. Position and TimeBehind hold whatever outside
 * code sets after ranking.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public class ActivityTime
	{
		private EntryEvent entryEvent;
		private string activity;
		private TimeSpan? activityTime = null;
		private TimeSpan totalBonus = TimeSpan.Zero;
		private TimeSpan totalPenalty = TimeSpan.Zero;
		private bool disq;
		private Position position;
		private TimeBehind timeBehind;

		public ActivityTime(EntryEvent entryEvent, string activity)
		{
			this.entryEvent = entryEvent;
			this.activity = activity;

			var totalTime = TimeSpan.Zero;
			var activityFound = false;
			var incompleteActivity = false;
			var disq = false;
			TimeSpan? activityStartTime = null;
			TimeSpan? activityFinishTime = null;
			var nonCounter = false;
			// Time of day of the last split that had an activity list. Splits whose list is null
			// are skipped entirely and never move it.
			TimeSpan? lastTimeOfDay = null;

			foreach (var split in entryEvent.Result.Splits)
			{
				if (split.Activities != null)
				{
					if (Array.Exists<string>(split.Activities, findActivity => findActivity == activity))
					{
						activityFound = true;
						// A block starts at the preceding split's time, so a block that opens the
						// split list has no start and marks the result incomplete.
						if (!activityStartTime.HasValue)
						{
							if (lastTimeOfDay.HasValue)
							{
								activityStartTime = lastTimeOfDay;
							}
							else
							{
								incompleteActivity = true;
							}
						}
						activityFinishTime = split.TimeOfDay;
						nonCounter = split.RunIsNonCounter;
						if (split.NotEnoughRuns)
						{
							incompleteActivity = true;
						}
						if (split.Disq)
						{
							disq = true;
						}
						if (split.Bonus.HasValue)
						{
							totalBonus += split.Bonus.Value;
						}
						if (split.Penalty.HasValue)
						{
							totalPenalty += split.Penalty.Value;
						}
					}
					else
					{
						// The first split after a block closes it. For example, a split at 10:00,
						// then activity splits at 10:05 and 10:12, then a split at 10:20 add 10:12
						// − 10:00 = 12 minutes.
						if (activityStartTime.HasValue)
						{
							if (activityFinishTime.HasValue)
							{
								if (!nonCounter)
								{
									totalTime += activityFinishTime.Value - activityStartTime.Value;
								}
							}
							else
							{
								incompleteActivity = true;
							}
						}
						activityStartTime = null;
						activityFinishTime = null;
					}
					lastTimeOfDay = split.TimeOfDay;
				}
			}

			// Closes a block that is still open when the splits run out.
			if (activityStartTime.HasValue)
			{
				if (activityFinishTime.HasValue)
				{
					if (!nonCounter)
					{
						totalTime += activityFinishTime.Value - activityStartTime.Value;
					}
				}
				else
				{
					incompleteActivity = true;
				}
			}
			if (activityFound && !incompleteActivity)
			{
				this.activityTime = totalTime;
			}

			this.disq = disq;
		}

		public string Activity
		{
			get
			{
				return this.activity;
			}
		}

		public TimeSpan? TimeTaken
		{
			get
			{
				// Disqualification hides the time even when every block was complete.
				if (this.disq)
				{
					return null;
				}
				return this.activityTime;
			}
		}

		public TimeSpan TotalBonus
		{
			get
			{
				return this.totalBonus;
			}
		}

		public TimeSpan TotalPenalty
		{
			get
			{
				return this.totalPenalty;
			}
		}

		public TimeSpan? TotalTime
		{
			get
			{
				var timeTaken = this.TimeTaken;
				if (!timeTaken.HasValue)
				{
					return null;
				}
				// Bonuses cut the time and penalties add to it, so 12:00 with a 0:30 bonus and a
				// 1:00 penalty gives 12:30. Both are summed over every matched split, including
				// splits in non-counter blocks.
				return timeTaken.Value - this.TotalBonus + this.TotalPenalty;
			}
		}

		public Position Position
		{
			get { return this.position; }
			set { this.position = value; }
		}

		public TimeBehind TimeBehind
		{
			get { return this.timeBehind; }
			set { this.timeBehind = value; }
		}
	}
}
