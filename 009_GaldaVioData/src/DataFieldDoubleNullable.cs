using System;
using System.Runtime.CompilerServices;

namespace GaldaVio.Data
{
    // Field wrapper for SQL float field
    public class DataFieldDoubleNullable : DataField
    {
        // Double for database, Nullable for XML reads.
        private Double? value;
        private Double? oldValue;

        /// <summary>
        /// Starts with both values null, since there is no default for this type.
        /// </summary>
        public DataFieldDoubleNullable(DataTable table, String strName, Boolean calculatedField = false)
            : base(table, strName, "float", true, calculatedField, null, false)
        {
            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public Double? Value
        {
            get { return (value); }
            set { this.value = value; }
        }
        public Double? OldValue { get { return (this.oldValue); } }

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

            // Unboxing requires a boxed Double; other numeric boxes throw InvalidCastException.
            this.value = (Double)value;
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
            // Null is passed as is; turning it into a database null is left to the caller.
            return (this.value);
        }

        // Field to XML string.
        internal override string XmlValue
        {
            get
            {
                if (Value == null) return null;
                return Value.Value.ToString(DataField.NumberFormatForXml);
            }
            set
            {
                // An empty string reads as null, so null and empty round-trip to the same state.
                if (String.IsNullOrEmpty(value))
                {
                    this.Value = null;
                    return;
                }

                // Parsing uses the shared XML number format, matching the getter.
                this.Value = Double.Parse(value, DataField.NumberFormatForXml);
            }
        }
    }
}
