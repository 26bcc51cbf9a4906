/*
 * Converts loosely typed values, such as database cell contents, to simple types without throwing.
 * Each number method formats the value as text and parses it, and anything that fails to parse
 * yields 0 or false. Parsing uses the current culture.
 */
using System;

namespace GaldaVio
{
    internal static class TypeHelper
    {
        public static long ToLong(object item)
        {
            if (item == null || object.Equals(item, typeof(System.DBNull)))
            {
                return 0;
            }
            
            // A fractional value such as 3.5 fails long parsing, so it yields 0 rather than being
            // rounded. The integer methods below behave the same way.
            if (!long.TryParse(Convert.ToString(item), out long value))
            {
                return 0;
            }

            return value;
        }

        public static string ToString(object item)
        {
            if (item == null || object.Equals(item, typeof(System.DBNull)))
            {
                return string.Empty;
            }

            // The text is trimmed, so "  A1 " becomes "A1".
            return item.ToString().Trim();
        }

        public static int ToInteger(object item)
        {
            if (item == null || object.Equals(item, typeof(System.DBNull)))
            {
                return 0;
            }

            if (!int.TryParse(Convert.ToString(item), out int value))
            {
                return 0;
            }

            return value;
        }

        public static byte ToByte(object item)
        {
            if (item == null || object.Equals(item, typeof(System.DBNull)))
            {
                return 0;
            }

            // Values outside 0–255, such as 300 or -1, fail to parse and give 0.
            if (!byte.TryParse(Convert.ToString(item), out byte value))
            {
                return 0;
            }

            return value;
        }

        public static uint ToUInt(object item)
        {
            if (item == null || object.Equals(item, typeof(System.DBNull)))
            {
                return 0;
            }

            if (!uint.TryParse(Convert.ToString(item), out uint value))
            {
                return 0;
            }

            return value;
        }

        public static ushort ToUInt16(object item)
        {
            if (item == null || object.Equals(item, typeof(System.DBNull)))
            {
                return 0;
            }

            if (!ushort.TryParse(Convert.ToString(item), out ushort value))
            {
                return 0;
            }

            return value;
        }

        public static DateTime ToDateTime(object item)
        {
            // Null or DBNull yields DateTime.MinValue, but unparseable text yields the current
            // local time. These two fallbacks differ.
            if (item == null || item is System.DBNull)
            {
                return DateTime.MinValue;
            }

            if (!DateTime.TryParse(Convert.ToString(item), out DateTime value))
            {
                return DateTime.Now;
            }

            return value;
        }

        public static bool ToBoolean(object item)
        {
            if (item == null || object.Equals(item, typeof(System.DBNull)))
            {
                return false;
            }

            // Only the integer 1 counts as true. "2", "0" and text such as "true" (which fails int
            // parsing) all give false.
            if (!int.TryParse(Convert.ToString(item), out int value))
            {
                return false;
            }

            return (value == 1);
        }
    }
}
