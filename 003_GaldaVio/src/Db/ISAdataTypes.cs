/*
 * Models a three-state database flag (unset, false, true) held in one signed byte, and uses it for
 * the three card status fields attached to a punch. The comparison and negation operators carry
 * the unset state through, so any comparison involving an unset value is itself unset.
 * DbCardParameters.ToString writes only the fields that are set.
 */
using System;
using System.Text;

namespace GaldaVio.Db
{
    /// <summary>
    /// Booleans can be true, false or unset, so we
    /// use -1, 0, or 1.
    /// </summary>
    public struct DbBool
    {
        /// <summary>
        /// The constructor is private, so these three are the only values code can build;
        /// default(DbBool) has _value 0 and therefore acts as False.
        /// </summary>
        public static readonly DbBool Null = new DbBool(-1);
        public static readonly DbBool False = new DbBool(0);
        public static readonly DbBool True = new DbBool(1);

        readonly sbyte _value;

        DbBool(int value)
        {
            _value = (sbyte)value;
        }

        public bool IsNull
        {
            get { return _value < 0; }
        }

        public bool IsFalse
        {
            get { return (_value == 0); }
        }

        public bool IsTrue
        {
            get { return (_value > 0); }
        }

        public static implicit operator DbBool(bool x)
        {
            return x ? True : False;
        }

        public static explicit operator bool(DbBool x)
        {
            if (x._value == -1)
                // casting an unset value as a bool is an error 
                throw new InvalidOperationException();

            return x._value > 0;
        }

        /// <summary>
        /// Returns a DbBool rather than a bool, so Null == Null yields Null; used in an if,
        /// operator true then reports false and the else branch runs.
        /// </summary>
        public static DbBool operator ==(DbBool x, DbBool y)
        {
            if (x._value == -1 || y._value == -1)
                return Null;

            if (x._value != y._value)
                return False;
            else
                return True;
        }

        public static DbBool operator !=(DbBool x, DbBool y)
        {
            if (x._value == -1 || y._value == -1)
                return Null;

            if (x._value == y._value)
                return False;
            else
                return True;
        }

        public static DbBool operator !(DbBool x)
        {
            if (x._value < 0)
                return Null;
            return x._value == 0 ? True : False;
        }

        /// <summary>
        /// Both operator true and operator false return false for Null, so an unset value tested in
        /// a condition counts as neither.
        /// </summary>
        public static bool operator true(DbBool x)
        {
            return (x._value > 0);
        }

        public static bool operator false(DbBool x)
        {
            return (x._value == 0);
        }

        /// <summary>
        /// Unlike ==, this compares the raw values, so Null.Equals(Null) is true; that keeps Equals
        /// consistent with GetHashCode for use as a key.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DbBool))
                return false;

            DbBool constantStyleObj = (DbBool)obj;
            return _value == constantStyleObj._value;
        }

        public override int GetHashCode()
        {
            return _value;
        }

        /// <summary>
        /// Set values print as 1 or 0 and the unset value as null.
        /// </summary>
        public override string ToString()
        {
            return _value > 0 ? @"1" : _value == 0 ? @"0" : @"null";
        }
    }

    /// <summary>
    /// Holds Card Parameters associated with a particular punch.
    /// </summary>
    public class DbCardParameters
    {
        const string DELIMITER = "|";

        /// <summary>
        /// Every field starts unset, so ToString emits nothing until a value is assigned.
        /// </summary>
        public DbCardParameters()
        {
            CardBatteryLow = DbBool.Null;
            CardFull = DbBool.Null;
            CardReadComplete = DbBool.Null;
        }

        public DbBool CardReadComplete { get; set; }

        public DbBool CardFull { get; set; }

        public DbBool CardBatteryLow { get; set; }

        /// <summary>
        /// Each set field is written as key=value followed by the delimiter, in a fixed order. For
        /// example, with CardFull True and the others Null the result is card_full=1| with a
        /// trailing delimiter, and with all three Null it is an empty string.
        /// </summary>
        public override string ToString()
        {
            var value = new StringBuilder(string.Empty);
            if (!CardReadComplete.IsNull)
                value.AppendFormat(@"card_complete={0}{1}", CardReadComplete, DELIMITER);

            if (!CardFull.IsNull)
                value.AppendFormat(@"card_full={0}{1}", CardFull, DELIMITER);

            if (!CardBatteryLow.IsNull)
                value.AppendFormat(@"card_battery_low={0}{1}", CardBatteryLow, DELIMITER);
            return value.ToString();
        }
    }
}
