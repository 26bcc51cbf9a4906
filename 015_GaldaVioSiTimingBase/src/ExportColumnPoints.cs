/*
 * Export column for an optional points score from one points set of a course. CSV output writes
 * the raw decimal, while display output is formatted by the course for that points set. The sort
 * direction depends on whether the course says lowest points win in that set.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnPoints : ExportColumn
    {
        private Course course;
        private int pointsSetNumber;
        private decimal? points;

        public ExportColumnPoints(Course course, EntryEvent entry, int pointsSetNumber, decimal? points, string title)
            : base(entry, title)
        {
            this.course = course;
            this.pointsSetNumber = pointsSetNumber;
            this.points = points;
        }

        public decimal? Points
        {
            get { return points; }
        }

        public override string Value(TimeFormatType timeFormatType, bool forCsv)
        {
            if (points == null)
                return String.Empty;
            else if (forCsv)
                return points.Value.ToString();
            else
                return course.FormatPoints(points.Value, false, pointsSetNumber);
        }

        /// <summary>
        /// Best first: highest points, or lowest where the points set says the lowest wins; a
        /// missing score after any score.
        /// </summary>
        protected override int CompareTo(ExportColumn other)
        {
            decimal? otherPoints = (other as ExportColumnPoints).points;
            if (points == null || otherPoints == null)
                return (points == null).CompareTo(otherPoints == null);
            if (course.LowestPointsWins(pointsSetNumber))
                return points.Value.CompareTo(otherPoints.Value);
            // The reversed operands put higher points first: 12 against 8 gives -1.
            return otherPoints.Value.CompareTo(points.Value);
        }

        public override bool NoResult(ExportColumnResultsOptions resultsOptions)
        {
            return points == null;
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
