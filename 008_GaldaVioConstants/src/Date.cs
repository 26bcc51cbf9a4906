/*
 * Date is a date-only value that wraps a DateTime whose time of day is always midnight, because
 * both constructors drop or never set the time. Comparison, equality and hashing pass straight
 * through to that value, so they work by day. Adding a TimeSpan returns a full DateTime, and
 * subtracting one Date from another gives whole days.
 */
using System;

namespace GaldaVio.Constants
{
	public struct Date : IComparable<Date>
	{
		private DateTime value;

		public static bool operator == (Date x, Date y) { return x.value == y.value; }
		public static bool operator != (Date x, Date y) { return x.value != y.value; }
		public static bool operator > (Date x, Date y) { return x.value > y.value; }
        public static bool operator >= (Date x, Date y) { return x.value >= y.value; }
        public static bool operator < (Date x, Date y) { return x.value < y.value; }
        public static bool operator <= (Date x, Date y) { return x.value <= y.value; }
        public static DateTime operator + (Date date, TimeSpan time) { return date.value + time; }
        /// <summary>
        /// A DateTime minus a Date gives the time elapsed since that date's midnight.
        /// </summary>
        public static TimeSpan operator - (DateTime dateTime, Date date) { return dateTime - date.value; }
        /// <summary>
        /// Both values are at midnight, so the floor never changes the result: a Date three days
        /// after another gives 3.
        /// </summary>
        public static int operator - (Date x, Date y) { return (int)Math.Floor((x.value - y.value).TotalDays); }

        public static Date Today { get { return new Date(DateTime.Today); } }

        public static Date Parse(string dateString) { return new Date(DateTime.Parse(dateString)); } 
        public static bool TryParse(string dateString, out Date date)
        {
        	DateTime dateTime;
        	bool ret = DateTime.TryParse(dateString, out dateTime);
        	// When parsing fails, the out value is default(Date), which holds DateTime.MinValue.
        	date = ret ? new Date(dateTime) : default(Date);
        	return ret;
        }

        /// <summary>
        /// Dropping the time of day here keeps equality, hashing and ordering based on the day
        /// alone.
        /// </summary>
        public Date(DateTime dateTime) { this.value = dateTime.Date; }
        public Date(int year, int month, int day) { this.value = new DateTime(year, month, day); }

        public int Year { get { return this.value.Year; } }
        public int Month { get { return this.value.Month; } }
		public int Day { get { return this.value.Day; } }
		public DayOfWeek DayOfWeek { get { return this.value.DayOfWeek; } }
		
        public int CompareTo(Date other) { return this.value.CompareTo(other.value); }

		public DateTime ToDateTime() { return this.value; }
        public override string ToString() { return ToShortString(); }
        public string ToString(string format) { return this.value.ToString(format); }

        public string ToShortString() { return this.value.ToShortDateString(); }
        public string ToSmartString() { return ToString("dd-MMM-yyyy"); }

        /// <summary>
        /// Each result is wrapped again. AddMonths clamps to the end of a month, so the 31st plus
        /// one month in a 30-day month gives the 30th.
        /// </summary>
        public Date AddYears(int years) { return new Date(this.value.AddYears(years)); }
        public Date AddMonths(int months) { return new Date(this.value.AddMonths(months)); }
        public Date AddDays(int days) { return new Date(this.value.AddDays(days)); }
        
        public override int GetHashCode() { return this.value.GetHashCode(); }
        public override bool Equals(object obj)
        { return (obj is Date) ? Equals((Date)obj) : this.value.Equals(obj); }
        public bool Equals(Date other) { return this.value == other.value; }
	}
}
