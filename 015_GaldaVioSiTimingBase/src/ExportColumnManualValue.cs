/*
 * Export column for a manually entered value held behind IManualValue, formatted with the event
 * and the requested time format. Its alignment is whatever the caller passes in.
 */
using System;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnManualValue : ExportColumn
    {
        private Event eventObj;
        private IManualValue manualValue;
        private Alignment alignment;


        public ExportColumnManualValue(Event eventObj, EntryEvent entry, IManualValue manualValue, string title, Alignment alignment)
            : base(entry, title)
        {
            this.eventObj = eventObj;
            this.manualValue = manualValue;
            this.alignment = alignment;
        }

        public override string Value(TimeFormatType timeFormatType, bool forCsv)
        {
            if (manualValue == null)
                return String.Empty;
            else return manualValue.StringValue(timeFormatType, eventObj, forCsv);
        }

        protected override int CompareTo(ExportColumn other)
        {
            // Sorts by text rather than by the underlying value, using the calculation CSV form of
            // both sides in the current culture, so numbers compare as strings ("10" before "9").
            // The other column can be of any type.
            return string.Compare(Value(TimeFormatType.Calculation, true), other.Value(TimeFormatType.Calculation, true), StringComparison.CurrentCulture);
        }

        public override bool NoResult(ExportColumnResultsOptions resultsOptions)
        {
            return manualValue == null || manualValue.ValueIsNullEquivalent;
        }

        public override Alignment Alignment
        {
            get
            {
                return alignment;
            }
        }
    }
}
