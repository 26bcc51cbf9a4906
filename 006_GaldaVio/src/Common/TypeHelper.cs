/*
 * Static helpers turn loosely typed objects, such as field values, into typed values. None throws
 * on unparsable text; each returns a default instead: an empty string, zero, DateTime.MinValue or
 * false. Each one first returns that default for null, then formats the item as text and parses
 * it.
 */
using System;
using System.Globalization;

namespace GaldaVio.Common
{
    public static class TypeHelper
    {
        public static string ToString(object item)
        {
            return item == null || Equals(item, typeof(DBNull)) ? String.Empty : item.ToString().Trim();
        }

        /// <summary>
        /// Dots become commas and the text is parsed with German culture, so "3.5" becomes "3,5"
        /// and yields 3.5. Only a decimal point is allowed, so a sign, spaces or a second
        /// separator, as in "1,234.5", give 0.
        /// </summary>
        public static float ToFloat(object item)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return 0;

            var result = Convert.ToString(item);

            if (result.Contains("."))
                result = result.Replace(".", ",");

            var ci = CultureInfo.CreateSpecificCulture("de-DE");

            return float.TryParse(result, NumberStyles.AllowDecimalPoint, ci, out var number) ? number : 0;
        }

        public static int ToInteger(object item)
        {
            return item == null || Equals(item, typeof(DBNull))
                ? 0
                : int.TryParse(Convert.ToString(item), out var number)
                    ? number
                    : 0;
        }

        /// <summary>
        /// An out-of-range value such as "300" fails TryParse for a byte and returns 0, the same as
        /// text that is not a number.
        /// </summary>
        public static byte ToByte(object item)
        {
            return item == null || Equals(item, typeof(DBNull))
                ? (byte)0
                : byte.TryParse(Convert.ToString(item), out var number)
                    ? number
                    : (byte)0;
        }

        public static UInt32 ToUInt(object item)
        {
            return item == null || Equals(item, typeof(DBNull))
                ? 0
                : UInt32.TryParse(Convert.ToString(item), out var number)
                    ? number
                    : 0;
        }

        public static UInt16 ToUInt16(object item)
        {
            return item == null || Equals(item, typeof(DBNull))
                ? (UInt16)0
                : UInt16.TryParse(Convert.ToString(item), out var number)
                    ? number
                    : (UInt16)0;
        }

        public static DateTime ToDateTime(object item)
        {
            return item == null || Equals(item, typeof(DBNull))
                ? DateTime.MinValue
                : DateTime.TryParse(Convert.ToString(item), out var date)
                    ? date
                    : DateTime.MinValue;
        }

        /// <summary>
        /// The date and time down to whole seconds come from the parsed item; any fraction it had
        /// is dropped and replaced by the milliseconds argument, which becomes 0 when it cannot be
        /// parsed. Values outside 0 to 999 make the DateTime constructor throw.
        /// </summary>
        public static DateTime ToDateTime(object item, object milliSeconds)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return DateTime.MinValue;
            if (!DateTime.TryParse(Convert.ToString(item), out var dt))
                return DateTime.MinValue;
            int.TryParse(Convert.ToString(milliSeconds), out var nMilliSeconds);
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, nMilliSeconds);
        }

        /// <summary>
        /// True only for text that parses to the integer 1, so "true" gives false.
        /// </summary>
        public static bool ToBoolean(object item)
        {
            return item != null && !Equals(item, typeof(DBNull))
                   && (int.TryParse(Convert.ToString(item), out var nValue))
                   && (nValue == 1);
        }
    }
}
