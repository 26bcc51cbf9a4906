/*
 * Export column for an optional time of day, formatted by the course's event with a flag for CSV
 * output. A null time prints empty and counts as no result, and sorting defers to
 * CommonFunctions.CompareTimes as in the elapsed-time column.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnTimeOfDay : ExportColumn
    {
        private Course course;
        private TimeSpan? time;

        public ExportColumnTimeOfDay(Course course, EntryEvent entry, TimeSpan? time, string title)
            : base(entry, title)
        {
            this.course = course;
            this.time = time;
        }

        public override string Value(TimeFormatType timeFormatType, bool forCsv)
        {
            if (time == null)
                return String.Empty;
            return course.Event.FormatTimespanTimeOfDay(timeFormatType, time, forCsv);
        }

        protected override int CompareTo(ExportColumn other)
        {
            // The other column must also be a time-of-day column, or the cast yields null.
            return CommonFunctions.CompareTimes(time, (other as ExportColumnTimeOfDay).time, false);
        }

        public override bool NoResult(ExportColumnResultsOptions resultsOptions)
        {
            return time == null;
        }

        public override Alignment Alignment
        {
            get
            {
                return Alignment.Right;
            }
        }
    }
}
