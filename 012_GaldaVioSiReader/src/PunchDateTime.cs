/*
 * Holds a punch time at one of three resolutions, chosen by the constructor: a bare time of day, a
 * time with a day of week and a week counter, or a time with a full date. ComparisonTime folds
 * whichever parts are set into one DateTime. Equality, hashing and the == operators all go through
 * ComparisonTime, so two values are equal when their folded times match, even if their resolutions
 * differ. ParseManualEntry turns a span of days and time into the day-of-week form, using the
 * config's duration mode.
 */
using System;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiReader;

namespace GaldaVio.Base
{
	public class PunchDateTime
	{
		public static bool operator ==(PunchDateTime x, PunchDateTime y)
		{
			// If both are null, or both are same instance, return true.
			if (object.ReferenceEquals(x, y))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)x == null) || ((object)y == null))
			{
				return false;
			}

			return x.Equals(y);
		}
		public static bool operator !=(PunchDateTime x, PunchDateTime y)
		{
			return !(x == y);
		}

		public const Int32 DefaultWeekCounter = 0;

		/// <summary>
		/// The whole days of the span pick the weekday and are then removed, so only the time of
		/// day remains. In rolling-week mode day 0 is Sunday, so 9 days 3 hours gives Tuesday at
		/// 03:00. Otherwise the days are counted forward from config.Date.
		/// </summary>
		public static PunchDateTime ParseManualEntry(TimeSpan fullTimeSpan, IPunchDataConfig config)
		{
			TimeSpan leftoverTimeSpan = fullTimeSpan;
			DayOfWeek foundDayOfWeek;
			if (config.MaxDuration == MaxDuration.RollingWeek)
			{
				foundDayOfWeek = (DayOfWeek)(leftoverTimeSpan.Days%7);
			}
			else
			{
				foundDayOfWeek = config.Date.AddDays(leftoverTimeSpan.Days).DayOfWeek;
			}
			leftoverTimeSpan -= TimeSpan.FromDays(leftoverTimeSpan.Days);
			return new PunchDateTime(leftoverTimeSpan, foundDayOfWeek, DefaultWeekCounter);
		}

		/// <summary>
		/// Only the time is kept, so Day, Date and WeekCounter stay null.
		/// </summary>
		public PunchDateTime(TimeSpan timeOfDay12hr)
		{
			this.timeOfDay = timeOfDay12hr;
			this.resolution = PunchDataResolution.TwelveHr;
		}

		public PunchDateTime(TimeSpan timeOfDay, DayOfWeek day, Int32 weekCounter = DefaultWeekCounter)
		{
			this.timeOfDay = timeOfDay;
			this.day = day;
			this.weekCounter = weekCounter;
			this.resolution = PunchDataResolution.FourWeek;
		}

		public PunchDateTime(TimeSpan timeOfDay, DateTime date) : this(timeOfDay, new Date(date))
		{
		}

		public PunchDateTime(TimeSpan timeOfDay, Date date)
		{
			this.timeOfDay = timeOfDay;
			this.date = date;
			this.resolution = PunchDataResolution.FullDate;
		}

		public override string ToString()
		{
			string value = TimeFunctions.TimeSpanToTime(timeOfDay, "HH:MM:SS.FFF", false);
			if (day.HasValue)
			{
				value = day.Value.ToString() + " " + value;
			}
			if (date.HasValue)
			{
				value = date.Value.ToShortString() + " " + value;
			}
			return value;
		}

		public PunchDataResolution Resolution
		{
			get
			{
				return this.resolution;
			}
		}

		public TimeSpan TimeOfDay
		{
			get
			{
				return this.timeOfDay;
			}
		}
		public DayOfWeek? Day
		{
			get
			{
				return this.day;
			}
		}
		public Int32? WeekCounter
		{
			get
			{
				return this.weekCounter;
			}			
		}
		public Date? Date
		{
			get
			{
				return this.date;
			}			
		}

		private TimeSpan timeOfDay;
		private DayOfWeek? day;
		private Date? date;
		private Int32? weekCounter;
		private PunchDataResolution resolution;

		public TimeSpan TimeOfDay12Hr
		{
			get
			{
				// Exactly 12:00 is not reduced, while 13:30 becomes 01:30.
				if (this.timeOfDay > TimeSpan.FromHours(12))
				{
					return this.timeOfDay - TimeSpan.FromHours(12);
				}
				else
				{
					return this.timeOfDay;
				}
			}
		}

		/// <summary>
		/// Unset parts add nothing. A Thursday (4) with week counter 1 at 10:00 lands 11 days and
		/// 10 hours after DateTime.MinValue, while a full date starts from that date instead.
		/// </summary>
		public DateTime ComparisonTime(bool ignoreMillis)
		{
			DateTime comparisonTime = DateTime.MinValue;
			if (this.date != null)
			{
				comparisonTime = this.date.Value.ToDateTime();
			}
			comparisonTime += this.timeOfDay;
			if (this.day != null)
			{
				comparisonTime += TimeSpan.FromDays((Int32)this.day.Value);
			}
			if (this.weekCounter != null)
			{
				comparisonTime += TimeSpan.FromDays(this.weekCounter.Value * 7);
			}
			if (ignoreMillis)
			{
				// Only the millisecond component of the stored time is removed, so seconds stay in
				// the comparison.
				comparisonTime -= TimeSpan.FromMilliseconds(this.timeOfDay.Milliseconds);
			}
			return comparisonTime;
		}

		public override Boolean Equals(Object obj)
		{
			if (obj is PunchDateTime)
			{
				return Equals((PunchDateTime)obj);
			}
			else
			{
				return base.Equals(obj);
			}
		}
		public Boolean Equals(PunchDateTime other)
		{
			return ( ComparisonTime(false) == other.ComparisonTime(false) );
		}

		public override Int32 GetHashCode()
		{
			return ComparisonTime(false).GetHashCode();
		}
	}
}
