/*
 * Wraps a yes/no value as an export column: true prints as "Y", and false prints as an empty cell
 * that also counts as no result. Sorting puts true ahead of false.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnBoolean : ExportColumn
    {
        private bool value;

        public ExportColumnBoolean(EntryEvent entry, bool value, string title)
            : base(entry, title)
        {
            this.value = value;
        }

        public bool ValueBool
        {
            get { return value; }
        }

        public override string Value(TimeFormatType timeFormatType, bool forCsv)
        {
            if (!value)
                return string.Empty;
            return "Y";
        }

        protected override int CompareTo(ExportColumn other)
        {
            // Comparing the other value to this one reverses the usual order, so true sorts before
            // false. The other column must also be an ExportColumnBoolean, or the cast yields
            // null.
            return (other as ExportColumnBoolean).value.CompareTo(value);
        }

        public override bool NoResult(ExportColumnResultsOptions resultsOptions)
        {
            return !value;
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
