/*
 * Export column for an elapsed time that may be missing. Formatting goes through the course's
 * event's combined event, which has a separate CSV form. A null time gives an empty cell and
 * counts as no result, and sorting uses CommonFunctions.CompareTimes.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnElapsedTime : ExportColumn
    {
        private Course course;
        private TimeSpan? time;

        public ExportColumnElapsedTime(Course course, EntryEvent entry, TimeSpan? time, string title, string rankLegend = null)
            : base(entry, title, rankLegend)
        {
            this.course = course;
            this.time = time;
        }

        public override string Value(TimeFormatType timeFormatType, bool forCsv)
        {
            if (time == null)
                return String.Empty;
            else if (forCsv)
                return course.Event.CombinedEvent.FormatTimespanElapsedForCSV(timeFormatType, time);
            else
                return course.Event.CombinedEvent.FormatTimespanElapsed(timeFormatType, time);
        }

        protected override int CompareTo(ExportColumn other)
        {
            // The other column must also be an elapsed-time column. How null times fall in the
            // sort order is left to CompareTimes.
            return CommonFunctions.CompareTimes(time, (other as ExportColumnElapsedTime).time, false);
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
