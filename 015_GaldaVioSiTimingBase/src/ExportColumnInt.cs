/*
 * Export column for an optional whole number. It prints with ToString, is left empty and counts as
 * no result when missing, and is aligned right.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnInt : ExportColumn
    {
        private int? value;

        public ExportColumnInt(EntryEvent entry, int? value, string title)
            : base(entry, title)
        {
            this.value = value;
        }

        public override string Value(TimeFormatType timeFormatType, bool forCsv)
        {
            if (value == null)
                return String.Empty;
            return value.Value.ToString();
        }

        /// <summary>
        /// Lower numbers first; a missing number after any number.
        /// </summary>
        protected override int CompareTo(ExportColumn other)
        {
            int? otherValue = (other as ExportColumnInt).value;
            // If either value is null, comparing the two null flags puts the missing one last. For
            // example, null against 5 gives true.CompareTo(false) = 1, and two nulls give 0.
            if (value == null || otherValue == null)
                return (value == null).CompareTo(otherValue == null);
            return value.Value.CompareTo(otherValue.Value);
        }

        public override bool NoResult(ExportColumnResultsOptions resultsOptions)
        {
            return value == null;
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
