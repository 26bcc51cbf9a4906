using System;
using System.Globalization;
using System.Text;

namespace GaldaVio.Base
{
    /// <summary>
    /// Time spans as the suite shows and reads them. A time format is built from the letters H, M
    /// and S joined by ':', with an optional '.' and one F per sub-second digit, for example
    /// "HH:MM:SS.FFF", "MMM:SS" or "SSS.F". The first unit holds the whole total (no wrap at 60 or
    /// 24); a two-letter first unit is padded to two digits, a three-letter one is not. Sub-second digits are truncated, never rounded up.
    /// </summary>
    public static class TimeFunctions
    {
        private static readonly long[] UnitTicks = { TimeSpan.TicksPerHour, TimeSpan.TicksPerMinute, TimeSpan.TicksPerSecond };

        /// <summary>
        /// Parses a format into its units (0 hours, 1 minutes, 2 seconds), the letter count of the
        /// first unit and the number of sub-second digits.
        /// </summary>
        private static int[] FormatUnits(string format, out int firstWidth, out int decimals)
        {
            decimals = NumberDecimalPlacesMilliseconds(format);
            string main = format.Split('.')[0];
            string[] parts = main.Split(':');
            int[] units = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                units[i] = parts[i].Contains("H") ? 0 : parts[i].Contains("M") ? 1 : 2;
            }
            firstWidth = parts[0].Length;
            return units;
        }

        /// <summary>
        /// Ticks of the smallest unit the format shows.
        /// </summary>
        private static long PrecisionTicks(string format)
        {
            int firstWidth, decimals;
            int[] units = FormatUnits(format ?? string.Empty, out firstWidth, out decimals);
            long ticks = UnitTicks[units[units.Length - 1]];
            if (units[units.Length - 1] == 2)
            {
                for (int i = 0; i < decimals && ticks > 1; i++)
                {
                    ticks /= 10;
                }
            }
            return ticks;
        }

        /// <summary>
        /// Formats a time with the format; null gives an empty string. A time that is not zero
        /// once truncated gets '-' when negative, and '+' when positive and showPositiveSign is set.
        /// </summary>
        public static string TimeSpanToTime(this TimeSpan? timeSpan, string format, bool showPositiveSign = false)
        {
            if (timeSpan == null)
            {
                return string.Empty;
            }
            format = format ?? string.Empty;
            int firstWidth, decimals;
            int[] units = FormatUnits(format, out firstWidth, out decimals);
            long ticks = Math.Abs(timeSpan.Value.Ticks);
            ticks -= ticks % PrecisionTicks(format);
            StringBuilder sb = new StringBuilder();
            if (ticks > 0 && timeSpan.Value.Ticks < 0)
            {
                sb.Append('-');
            }
            else if (ticks > 0 && showPositiveSign)
            {
                sb.Append('+');
            }
            for (int i = 0; i < units.Length; i++)
            {
                long value = ticks / UnitTicks[units[i]];
                ticks -= value * UnitTicks[units[i]];
                if (i > 0)
                {
                    sb.Append(':');
                }
                sb.Append(value.ToString(i == 0 && firstWidth != 2 ? "0" : "00", CultureInfo.InvariantCulture));
            }
            if (decimals > 0 && units[units.Length - 1] == 2)
            {
                sb.Append('.');
                sb.Append(ticks.ToString("0000000", CultureInfo.InvariantCulture).Substring(0, Math.Min(decimals, 7)));
            }
            return sb.ToString();
        }

        public static string TimeSpanToTimeHHMMSS(TimeSpan timeSpan)
        {
            return TimeSpanToTime(timeSpan, "HH:MM:SS", false);
        }

        /// <summary>
        /// Reads a time typed in the format: the same number of ':' parts, every part after the
        /// first below 60, and sub-seconds allowed on a seconds part. Anything else gives null.
        /// </summary>
        public static TimeSpan? ParseTimeSpan(this string text, string format)
        {
            if (string.IsNullOrWhiteSpace(text) || string.IsNullOrEmpty(format))
            {
                return null;
            }
            int firstWidth, decimals;
            int[] units = FormatUnits(format, out firstWidth, out decimals);
            string value = text.Trim();
            bool negative = value.StartsWith("-");
            if (negative || value.StartsWith("+"))
            {
                value = value.Substring(1);
            }
            string[] parts = value.Split(':');
            if (parts.Length != units.Length)
            {
                return null;
            }
            long ticks = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                string whole = parts[i];
                string fraction = null;
                if (i == parts.Length - 1 && units[i] == 2 && whole.Contains("."))
                {
                    fraction = whole.Substring(whole.IndexOf('.') + 1);
                    whole = whole.Substring(0, whole.IndexOf('.'));
                    if (fraction.Length == 0 || fraction.Length > 7 || !IsDigits(fraction))
                    {
                        return null;
                    }
                }
                long number;
                if (!IsDigits(whole) || !long.TryParse(whole, NumberStyles.None, CultureInfo.InvariantCulture, out number))
                {
                    return null;
                }
                if (i > 0 && number >= 60)
                {
                    return null;
                }
                ticks += number * UnitTicks[units[i]];
                if (fraction != null)
                {
                    ticks += long.Parse(fraction.PadRight(7, '0'), CultureInfo.InvariantCulture);
                }
            }
            return new TimeSpan(negative ? -ticks : ticks);
        }

        private static bool IsDigits(string text)
        {
            if (text.Length == 0)
            {
                return false;
            }
            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The number of sub-second digits in a format: the F's after the '.'.
        /// </summary>
        public static int NumberDecimalPlacesMilliseconds(string format)
        {
            if (string.IsNullOrEmpty(format) || !format.Contains("."))
            {
                return 0;
            }
            return format.Substring(format.IndexOf('.') + 1).Split(':')[0].Length;
        }

        /// <summary>
        /// Floors a time to the smallest unit the format shows, so that calculations use the same
        /// value that is displayed.
        /// </summary>
        public static TimeSpan FloorToLevelRequired(this TimeSpan timeSpan, string format)
        {
            long precision = PrecisionTicks(format);
            long remainder = ((timeSpan.Ticks % precision) + precision) % precision;
            return new TimeSpan(timeSpan.Ticks - remainder);
        }

        /// <summary>
        /// Rounds milliseconds to the 1/300 second steps of a SQL Server datetime, giving whole
        /// milliseconds ending .000, .003 or .007 (1 ms gives 0, 2 ms gives 3, 5 ms gives 7).
        /// </summary>
        public static TimeSpan RoundSubsecondsSameAsSqlServer(float milliseconds)
        {
            int sqlTicks = (int)(milliseconds * 0.3 + 0.5);
            long wholeMilliseconds = (long)(sqlTicks / 0.3 + 0.5);
            return TimeSpan.FromTicks(wholeMilliseconds * TimeSpan.TicksPerMillisecond);
        }

        public static TimeSpan Abs(TimeSpan timeSpan)
        {
            return timeSpan.Ticks < 0 ? timeSpan.Negate() : timeSpan;
        }

        public static TimeSpan MaxTime(params TimeSpan[] times)
        {
            TimeSpan result = times[0];
            foreach (TimeSpan time in times)
            {
                if (time > result)
                {
                    result = time;
                }
            }
            return result;
        }

        public static TimeSpan MinTime(params TimeSpan[] times)
        {
            TimeSpan result = times[0];
            foreach (TimeSpan time in times)
            {
                if (time < result)
                {
                    result = time;
                }
            }
            return result;
        }

        public static TimeSpan Multiply(TimeSpan timeSpan, int factor)
        {
            return new TimeSpan(timeSpan.Ticks * factor);
        }

        /// <summary>
        /// Whole seconds, sub-seconds dropped.
        /// </summary>
        public static long TotalWholeSeconds(TimeSpan timeSpan)
        {
            return timeSpan.Ticks / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// Seconds with every tick kept, without the rounding a double brings.
        /// </summary>
        public static decimal TotalSecondsAsDecimal(TimeSpan timeSpan)
        {
            return (decimal)timeSpan.Ticks / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// A short hours-and-minutes text, for example "1h 30m", "2h" or "45m".
        /// </summary>
        public static string HoursMinutesDisplay(TimeSpan timeSpan)
        {
            long hours = (long)Math.Floor(timeSpan.TotalHours);
            int minutes = timeSpan.Minutes;
            if (hours == 0)
            {
                return minutes + "m";
            }
            return minutes == 0 ? hours + "h" : hours + "h " + minutes + "m";
        }
    }
}
