/*
 * Export column for plain text, returned as stored for both display and CSV. A null or empty
 * string counts as no result, and sorting compares text in the current culture.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnString : ExportColumn
    {
        private string value;

        public ExportColumnString(EntryEvent entry, string value, string title)
            : base(entry, title)
        {
            this.value = value;
        }

        public override string Value(TimeFormatType timeFormatType, bool forCsv)
        {
            return value;
        }

        protected override int CompareTo(ExportColumn other)
        {
            // String.Compare orders null before any string, so missing text sorts first here,
            // unlike in the numeric columns.
            return string.Compare(value, (other as ExportColumnString).value, StringComparison.CurrentCulture);
        }

        public override bool NoResult(ExportColumnResultsOptions resultsOptions)
        {
            return String.IsNullOrEmpty(value);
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
