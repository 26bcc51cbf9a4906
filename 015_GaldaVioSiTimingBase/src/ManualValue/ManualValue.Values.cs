using System;
using System.Globalization;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase.ManualValue
{
    // What a manual value does: shown and typed in the event's time formats, folded into another
    // value of its kind, and treated as blank when it holds its "null equivalent" (zero, empty).

    public interface IManualValue
    {
        string Name { get; set; }
        string Description { get; set; }
        bool ValueIsNullEquivalent { get; }
        string StringValue(TimeFormatType timeFormatType, Event eventObj, bool forCsv = false);
        string StringValue(Event eventObj, bool forCsv = false);
        bool TrySetStringValue(Event eventObj, string value, bool forCsv);
        void Add(IManualValue other);
    }

    public abstract partial class ManualValueBase : IManualValue
    {
        public abstract bool ValueIsNullEquivalent { get; }

        public abstract string StringValue(TimeFormatType timeFormatType, Event eventObj, bool forCsv = false);

        public string StringValue(Event eventObj, bool forCsv = false)
        {
            return StringValue(TimeFormatType.Display, eventObj, forCsv);
        }

        public abstract bool TrySetStringValue(Event eventObj, string value, bool forCsv);

        /// <summary>
        /// Folds another value of the same name into this one; kinds that can't be summed keep
        /// this value.
        /// </summary>
        public virtual void Add(IManualValue other)
        {
        }
    }

    public partial class ManualValueBoolean
    {
        public override bool ValueIsNullEquivalent
        {
            get { return !Value; }
        }

        public override string StringValue(TimeFormatType timeFormatType, Event eventObj, bool forCsv = false)
        {
            return Value ? "Yes" : "No";
        }

        public override bool TrySetStringValue(Event eventObj, string value, bool forCsv)
        {
            // Null reads as empty, which matches no case and returns false with Value unchanged.
            // Matching ignores case and surrounding spaces.
            switch ((value ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "YES": case "Y": case "TRUE": case "1":
                    Value = true;
                    return true;
                case "NO": case "N": case "FALSE": case "0":
                    Value = false;
                    return true;
            }
            return false;
        }

        public override void Add(IManualValue other)
        {
            ManualValueBoolean otherValue = other as ManualValueBoolean;
            // Logical OR, so the sum is Yes if either side is Yes. A value of another kind is
            // ignored.
            if (otherValue != null) Value = Value || otherValue.Value;
        }
    }

    public partial class ManualValueDecimal
    {
        public override bool ValueIsNullEquivalent
        {
            get { return Value == 0; }
        }

        public override string StringValue(TimeFormatType timeFormatType, Event eventObj, bool forCsv = false)
        {
            return Value.ToString(CultureInfo.CurrentCulture);
        }

        public override bool TrySetStringValue(Event eventObj, string value, bool forCsv)
        {
            decimal result;
            // Read and written in the current culture, so text written under one culture may not
            // read back under another. NumberStyles.Number allows group separators but no
            // exponent, and out-of-range input returns false.
            if (!decimal.TryParse((value ?? string.Empty).Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out result)) return false;
            Value = result;
            return true;
        }

        public override void Add(IManualValue other)
        {
            ManualValueDecimal otherValue = other as ManualValueDecimal;
            // Decimal addition throws OverflowException when the sum goes past the decimal range.
            if (otherValue != null) Value += otherValue.Value;
        }
    }

    public partial class ManualValueInteger
    {
        public override bool ValueIsNullEquivalent
        {
            get { return Value == 0; }
        }

        public override string StringValue(TimeFormatType timeFormatType, Event eventObj, bool forCsv = false)
        {
            return Value.ToString(CultureInfo.CurrentCulture);
        }

        public override bool TrySetStringValue(Event eventObj, string value, bool forCsv)
        {
            int result;
            // NumberStyles.Integer rejects group separators and fractions, so "1,000" and "1.5"
            // fail. Out-of-range input also returns false.
            if (!int.TryParse((value ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out result)) return false;
            Value = result;
            return true;
        }

        public override void Add(IManualValue other)
        {
            ManualValueInteger otherValue = other as ManualValueInteger;
            if (otherValue != null) Value += otherValue.Value;
        }
    }

    public partial class ManualValueSeconds
    {
        public static readonly TimeSpan NullEquivalentValue = TimeSpan.Zero;

        public TimeSpan ValueAsTimeSpan
        {
            // Value holds seconds as a decimal, and this rounds it to the nearest tick with
            // midpoints going to even. 1.5 gives 15,000,000 ticks, and anything under half a tick
            // gives zero.
            get { return new TimeSpan((long)Math.Round(Value * TimeSpan.TicksPerSecond)); }
            set { Value = (decimal)value.Ticks / TimeSpan.TicksPerSecond; }
        }

        public override bool ValueIsNullEquivalent
        {
            // Compared after tick rounding, so a Value of 0.00000004 seconds (0.4 of a tick) also
            // counts as blank.
            get { return ValueAsTimeSpan == NullEquivalentValue; }
        }

        public override string StringValue(TimeFormatType timeFormatType, Event eventObj, bool forCsv = false)
        {
            return forCsv
                ? eventObj.CombinedEvent.FormatTimespanElapsedForCSV(timeFormatType, ValueAsTimeSpan)
                : eventObj.CombinedEvent.FormatTimespanElapsed(timeFormatType, ValueAsTimeSpan);
        }

        /// <summary>
        /// Reads a time in the event's display format, or with hours as CSV files have it.
        /// </summary>
        public override bool TrySetStringValue(Event eventObj, string value, bool forCsv)
        {
            // The display format is tried first, and the time-of-day format only if that fails;
            // forCsv is not consulted. On failure Value stays unchanged.
            TimeSpan? result = TimeFunctions.ParseTimeSpan(value, eventObj.CombinedEvent.TimeFormat(TimeFormatType.Display))
                ?? TimeFunctions.ParseTimeSpan(value, eventObj.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display));
            if (result == null) return false;
            ValueAsTimeSpan = result.Value;
            return true;
        }

        public override void Add(IManualValue other)
        {
            ManualValueSeconds otherValue = other as ManualValueSeconds;
            // Sums the decimal seconds rather than the rounded TimeSpans, so parts smaller than a
            // tick carry over.
            if (otherValue != null) Value += otherValue.Value;
        }
    }

    public partial class ManualValueString
    {
        public override bool ValueIsNullEquivalent
        {
            get { return string.IsNullOrEmpty(Value); }
        }

        public override string StringValue(TimeFormatType timeFormatType, Event eventObj, bool forCsv = false)
        {
            return Value ?? string.Empty;
        }

        public override bool TrySetStringValue(Event eventObj, string value, bool forCsv)
        {
            // Always succeeds and keeps the text as given, untrimmed and possibly null. Only null
            // or empty counts as blank, so a value of spaces does not.
            Value = value;
            return true;
        }
    }

    public partial class ManualValueTimeOfDay
    {
        public static readonly TimeSpan NullEquivalentValue = TimeSpan.Zero;

        public override bool ValueIsNullEquivalent
        {
            // Zero is midnight, so a time of exactly 00:00:00 cannot be told apart from no value.
            get { return Value == NullEquivalentValue; }
        }

        public override string StringValue(TimeFormatType timeFormatType, Event eventObj, bool forCsv = false)
        {
            return eventObj.FormatTimespanTimeOfDay(timeFormatType, Value, forCsv);
        }

        /// <summary>
        /// Reads a time of day in the event's display format, or as HH:MM:SS.
        /// </summary>
        public override bool TrySetStringValue(Event eventObj, string value, bool forCsv)
        {
            // The event's time-of-day format comes before the fixed HH:MM:SS pattern; forCsv is
            // not consulted.
            TimeSpan? result = TimeFunctions.ParseTimeSpan(value, eventObj.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display))
                ?? TimeFunctions.ParseTimeSpan(value, "HH:MM:SS");
            if (result == null) return false;
            Value = result.Value;
            return true;
        }
    }
}
