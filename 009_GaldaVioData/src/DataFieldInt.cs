/*
 * Holds a non-nullable SQL int column value with its original copy and a default that is applied
 * at construction and on reset. HasBeenSet records whether the value came from a caller or a
 * database read rather than only from the default. Boolean input, whether boxed or as XML text, is
 * stored as 1 or 0.
 */
using System;

namespace GaldaVio.Data
{
    // Field wrapper for SQL int field
    public class DataFieldInt : DataField
    {
        // Int for database, Nullable for XML reads.
        private Int32? value;
        private Int32? oldValue;
        /// <summary>
        /// Stays false while only the default has been applied, so a default of 0 can be told apart
        /// from an explicit 0.
        /// </summary>
        private Boolean hasBeenSet = false;
        private Int32? defaultValue = null;

        public DataFieldInt(DataTable table, String name, Int32? defaultValue = null, Boolean calculatedField = false)
            : base(table, name, "int", false, calculatedField, null, false)
        {
            this.defaultValue = defaultValue;

            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public Boolean IsInitialised { get { return this.value.HasValue; } }
        public Boolean HasBeenSet { get { return this.hasBeenSet; } }
        public Int32 Value
        {
            // Casting a null Nullable throws InvalidOperationException, so check IsInitialised
            // first when there is no default and nothing has been loaded.
            get { return (Int32)value; }
            set { this.value = value; this.hasBeenSet = true; }
        }
        public Int32 OldValue { get { return (Int32)(this.oldValue); } }

        // Reset the field.
        internal override bool GotDefaultValue()
        {
            return defaultValue.HasValue;
        }

        internal override void ApplyDefaultValue()
        {
            this.value = defaultValue;
            this.oldValue = defaultValue;
        }

        internal override void SetFieldValue(object value)
        {
            // A null clears the value but leaves hasBeenSet as it was. A boxed bool becomes 1 for
            // true and 0 for false. Any type other than Int32 or bool throws InvalidCastException
            // in the unboxing cast.
            if (value == null)
            {
                this.value = null;
                return;
            }
            else if (value is bool)
            {
                this.value = (Boolean)value ? 1 : 0;
            }
            else
            {
                this.value = (Int32)value;
            }
            this.hasBeenSet = true;
        }

        // Write back done. The new values is the old values now.
        internal override void SetOldValue()
        {
            this.oldValue = this.value;
        }

        public override bool Changed
        {
            get { return (this.value != this.oldValue); }
        }

        // Fields to objects for Sql.
        internal override object SqlValue()
        {
            return (this.value.Value);
        }

        // Field to XML string.
        internal override string XmlValue
        {
            get { return Value.ToString(); }
            set
            {
                // Matches "true" and "false" in any letter case, so "TRUE" gives 1. Any other text
                // goes to Int32.Parse, which throws on input such as "1.5".
                if (value.ToLower() == bool.TrueString.ToLower())
                {
                    this.Value = 1;
                }
                else if (value.ToLower() == bool.FalseString.ToLower())
                {
                    this.Value = 0;
                }
                else
                {
                    this.Value = Int32.Parse(value);
                }
            }
        }

        // Check if data is valid.
        public override void Validate()
        {
            base.Validate();

            if (this.value == null) throw new ApplicationException(this.Name + " cannot be null.");
        }
    }
}
