/*
 * Export column for a finishing position, which may be absent or have no result. Display uses the
 * position's own text, while CSV writes only the ordinal and leaves positions without a result
 * empty. Both absent and resultless positions count as no result and sort last.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnPosition : ExportColumn
    {
        private Position position;

        /// <summary>
        /// Null gives an empty string in both modes. A position without a result still prints its
        /// ToString text for display, but is empty in CSV.
        /// </summary>
        public static string FormatPosition(Position position, bool forCsv)
        {
            if (position == null)
                return String.Empty;
            else if (!forCsv)
                return position.ToString();
            else //For csv
            {
                if (position.GotResult)
                    return position.PositionOrdinal.ToString();
                else
                    return String.Empty;
            }
        }

        public ExportColumnPosition(EntryEvent entry, Position position, string title)
            : base(entry, title)
        {
            this.position = position;
        }

        public override string Value(TimeFormatType timeFormatType, bool forCsv)
        {
            return FormatPosition(position, forCsv);
        }

        /// <summary>
        /// In position order; no position after any position.
        /// </summary>
        protected override int CompareTo(ExportColumn other)
        {
            Position otherPosition = (other as ExportColumnPosition).position;
            bool noResult = position == null || !position.GotResult;
            bool otherNoResult = otherPosition == null || !otherPosition.GotResult;
            if (noResult || otherNoResult)
                return noResult.CompareTo(otherNoResult);
            return position.PositionOrdinal.CompareTo(otherPosition.PositionOrdinal);
        }

        public override bool NoResult(ExportColumnResultsOptions resultsOptions)
        {
            return position == null || !position.GotResult;
        }

        public override Alignment Alignment
        {
            get
            {
                return Alignment.Left;
            }
        }
    }
}
