/*
 * Pairs a parameter name with a value for a database call. The public constructors limit values to
 * strings, int, Guid, DateTime, double, bool, enums and the nullable forms among these. Each one
 * forwards the boxed value to the internal constructor, which any type can reach from inside the
 * assembly.
 */
using System;

namespace GaldaVio.Data
{
    public class DataParameter
    {
        private String name;
        private Object value;

        internal DataParameter(String name, Object value)
        {
            this.name = name;
            this.value = value;
        }

        public DataParameter(String name, String value)
            : this(name, (Object)value)
        {
        }

        public DataParameter(String name, int value)
            : this(name, (Object)value)
        {
        }

        /// <summary>
        /// A null int? boxes to a null reference, so the stored Value is null rather than an empty
        /// Nullable. The same holds for the other nullable overloads.
        /// </summary>
        public DataParameter(String name, int? value)
            : this(name, (Object)value)
        {
        }

        public DataParameter(String name, Enum value)
            : this(name, (Object)value)
        {
        }

        public DataParameter(String name, Guid value)
            : this(name, (Object)value)
        {
        }

        public DataParameter(String name, Guid? value)
            : this(name, (Object)value)
        {
        }

        public DataParameter(String name, DateTime value)
            : this(name, (Object)value)
        {
        }

        public DataParameter(String name, DateTime? value)
            : this(name, (Object)value)
        {
        }

        public DataParameter(String name, double value)
            : this(name, (Object)value)
        {
        }

        public DataParameter(String name, double? value)
            : this(name, (Object)value)
        {
        }

        public DataParameter(String name, Boolean value)
            : this(name, (Object)value)
        {
        }

        public String Name { get { return name; } }
        internal Object Value { get { return this.value; } }
    }
}
