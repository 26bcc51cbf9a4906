/*
 * Turns loosely typed values, such as database fields, into strings, numbers, dates and flags, and
 * never reports failure: each method returns a default (empty string, zero, false or
 * DateTime.MinValue) for a null item or text that does not parse. Every numeric and date
 * conversion first formats the item with Convert.ToString and then parses that text, so a boxed
 * number and its text behave alike.
 */
using System;
using System.Globalization;
using System.Linq;

namespace GaldaVio.Common
{
    /// <summary>
    /// Type convert helpers
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <param name="item">The item.</param>
        public static string ToString(object item)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return string.Empty;

            // Surrounding whitespace is trimmed, so "  12 " becomes "12".
            return item.ToString().Trim();
        }
        
        /// <summary>
        /// Converts to float.
        /// </summary>
        /// <param name="item">The item.</param>
        public static float ToFloat(object item)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return 0;

            string toConvert = Convert.ToString(item);

            // Every dot becomes a comma, so the German culture below reads it as the decimal
            // separator: "3.5" becomes "3,5" and parses as 3.5.
            if (toConvert.Contains("."))
                toConvert = toConvert.Replace(".", ",");

            CultureInfo culture = CultureInfo.CreateSpecificCulture("de-DE");
            float result;
            // AllowDecimalPoint alone permits no sign, whitespace or thousands separator, so
            // "-1,5" and "1.234,5" (which becomes "1,234,5") both return 0.
            if (!float.TryParse(toConvert, NumberStyles.AllowDecimalPoint, culture, out result))
                return 0;

            return result;
        }

        /// <summary>
        /// Converts to integer.
        /// </summary>
        /// <param name="item">The item.</param>
        public static int ToInteger(object item)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return 0;

            int result;
            // Text that is not an integer or lies outside the int range, such as "2.5" or
            // "3000000000", returns 0.
            if (!int.TryParse(Convert.ToString(item), out result))
                return 0;

            return result;
        }

        /// <summary>
        /// Converts to byte.
        /// </summary>
        /// <param name="item">The item.</param>
        public static byte ToByte(object item)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return 0;

            byte result;
            // Values outside 0 to 255, such as "300", fail to parse and return 0.
            if (!byte.TryParse(Convert.ToString(item), out result))
                return 0;

            return result;
        }

        /// <summary>
        /// Converts to UInt.
        /// </summary>
        /// <param name="item">The item.</param>
        public static uint ToUInt(object item)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return 0;

            uint result;
            if (!uint.TryParse(Convert.ToString(item), out result))
                return 0;

            return result;
        }

        /// <summary>
        /// Converts to UInt16.
        /// </summary>
        /// <param name="item">The item.</param>
        public static ushort ToUInt16(object item)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return 0;

            ushort result;
            if (!ushort.TryParse(Convert.ToString(item), out result))
                return 0;

            return result;
        }

        /// <summary>
        /// Converts to DateTime.
        /// </summary>
        /// <param name="item">The item.</param>
        public static DateTime ToDateTime(object item)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return DateTime.MinValue;

            DateTime result;
            if (!DateTime.TryParse(Convert.ToString(item), out result))
                return DateTime.MinValue;
           
            return  result;
        }


        /// <summary>
        /// Converts to DateTime.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="milliSeconds">The milliseconds.</param>
        public static DateTime ToDateTime(object item, object milliSeconds)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return DateTime.MinValue;

            DateTime result;
            if (!DateTime.TryParse(Convert.ToString(item), out result))
                return DateTime.MinValue;

            int ms = 0;
            // Milliseconds that do not parse fall back to 0.
            if (!int.TryParse(Convert.ToString(milliSeconds), out ms))
                ms = 0;

            // Any fraction of a second in the parsed date is replaced by ms; a value outside 0 to
            // 999 makes this constructor throw ArgumentOutOfRangeException, and the result has
            // DateTimeKind.Unspecified.
            return new DateTime(result.Year, result.Month, result.Day, result.Hour, result.Minute, result.Second, ms);
        }

        /// <summary>
        /// Converts to Boolean.
        /// </summary>
        /// <param name="item">The item.</param>
        public static bool ToBoolean(object item)
        {
            if (item == null || Equals(item, typeof(DBNull)))
                return false;

            int result;
            if (!int.TryParse(Convert.ToString(item), out result))
                return false;

            // Only the integer 1 is true: "0", "2" and the text "true" all give false.
            return result == 1;
        }
    }
}
