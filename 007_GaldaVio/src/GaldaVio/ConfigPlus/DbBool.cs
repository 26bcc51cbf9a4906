/*
 * Three-valued boolean, like a nullable database column, stored in one signed byte: -1 is false, 0
 * is null and +1 is true. The logical operators work on that ordering, so & returns the smaller
 * operand and | the larger, and null carries through unless the other side already decides the
 * result. The true/false operator overloads let values drive if statements and short-circuit &&
 * and ||.
 */
using System;

namespace GaldaVio.ConfigPlus
{
    public struct DbBool
    {
        public readonly static DbBool Null = new DbBool(0);
        public readonly static DbBool False = new DbBool(-1);
        public readonly static DbBool True = new DbBool(+1);

        private readonly sbyte _value;

        private DbBool(int value)
        {
            _value = (sbyte)value;
        }

        public bool IsNull => _value == 0;
        public bool IsFalse => _value < 0;
        public bool IsTrue => _value > 0;

        public static implicit operator DbBool(bool x)
        {
            return x ? True : False;
        }
        /// <summary>
        /// Converting Null throws InvalidOperationException; only True maps to true.
        /// </summary>
        public static explicit operator bool(DbBool x)
        {
            if (x._value == 0)
                throw new InvalidOperationException();
            return x._value > 0;
        }

        /// <summary>
        /// Returns a DbBool, not a bool, so Null == Null gives Null, while Equals below compares
        /// raw values and reports true.
        /// </summary>
        public static DbBool operator ==(DbBool x, DbBool y)
        {
            if ((x._value == 0) || (y._value == 0))
                return Null;
            if (x._value != y._value)
                return False;
            return True;
        }
        public static DbBool operator !=(DbBool x, DbBool y)
        {
            if ((x._value == 0) || (y._value == 0))
                return Null;
            if (x._value == y._value)
                return False;
            return True;
        }
        public static DbBool operator !(DbBool x)
        {
            // Negation flips the sign, so True and False swap and Null (0) stays Null.
            return new DbBool(-x._value);
        }

        public static DbBool operator &(DbBool x, DbBool y)
        {
            // Example: True & Null gives min(1, 0) = 0, which is Null; False & Null gives -1,
            // which is False.
            return new DbBool((x._value < y._value) ? x._value : y._value);
        }
        public static DbBool operator |(DbBool x, DbBool y)
        {
            return new DbBool((x._value > y._value) ? x._value : y._value);
        }

        public static bool operator true(DbBool x)
        {
            return x._value > 0;
        }
        /// <summary>
        /// Null is neither true nor false here, so an if skips it and &amp;&amp; or || goes on to
        /// evaluate the right side.
        /// </summary>
        public static bool operator false(DbBool x)
        {
            return x._value < 0;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DbBool))
                return false;
            return _value == ((DbBool)obj)._value;
        }
        public override int GetHashCode()
        {
            return _value;
        }
        public override string ToString()
        {
            if (_value > 0)
                return "true";
            if (_value < 0)
                return "false";
            return "null";
        }
    }
}
