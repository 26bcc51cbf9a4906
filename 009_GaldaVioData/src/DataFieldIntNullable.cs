/*
 * Holds a nullable SQL int column value and its original copy. Both start as null and reset to
 * null, since this field has no default. Changed treats null as equal to null and unequal to any
 * number. SqlValue passes null through, and XmlValue maps null to null and empty text back to
 * null.
 */
using System;

namespace GaldaVio.Data
{
    // Field wrapper for SQL int field
    public class DataFieldIntNullable : DataField
    {
        // Int for database, Nullable for XML reads.
        private Int32? value;
        private Int32? oldValue;

        public DataFieldIntNullable(DataTable table, String strName, Boolean calculatedField = false)
            : base(table, strName, "int", true, calculatedField, null, false)
        {
            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public Int32? Value 
        {
            get { return (value); }
            set { this.value = value; }
        }
        public Int32? OldValue { get { return (this.oldValue); } }

        // Reset the field.
        internal override bool GotDefaultValue()
        {
            return false;
        }

        internal override void ApplyDefaultValue()
        {
            this.value = null;
            this.oldValue = null;
        }

        internal override void SetFieldValue(object value)
        {
            if (value == null)
            {
                this.value = null;
                return;
            }

            // Only a boxed Int32 unboxes here. A boxed bool or any other type throws
            // InvalidCastException, unlike DataFieldInt.
            this.value = (Int32)value;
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
            return (this.value);
        }

        // Field to XML string.
        internal override string XmlValue
        {
            get 
            {
                if (Value == null) return null;
                return Value.Value.ToString(); 
            }
            set 
            {
                if (String.IsNullOrEmpty(value))
                {
                    this.Value = null;
                    return;
                }

                // Uses the same text rules as DataFieldInt: "true" and "false" in any case give 1
                // and 0. Other text is parsed as an integer and throws if it is not one.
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
    }
}
