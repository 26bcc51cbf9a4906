using System;

namespace GaldaVio.Data
{
    // Field wrapper for SQL bit field
    public class DataFieldBooleanNullable : DataField
    {
        // Boolean for database, Nullable for XML reads.
        private Boolean? value;
        private Boolean? oldValue;

        /// <summary>
        /// Starts with both values null, since there is no default for this type.
        /// </summary>
        public DataFieldBooleanNullable(DataTable table, String strName, Boolean calculatedField = false)
            : base(table, strName, "bit", true, calculatedField, null, false)
        {
            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public Boolean? Value
        {
            get { return (value); }
            set { this.value = value; }
        }
        public Boolean? OldValue { get { return (this.oldValue); } }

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

            this.value = (Boolean)value;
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
                // An empty string reads as null, matching the getter's null output.
                if (String.IsNullOrEmpty(value))
                {
                    this.Value = null;
                    return;
                }
                int intValue;
                // Numeric text maps to true only above zero, so "2" gives true and "-1" gives
                // false.
                if (Int32.TryParse(value, out intValue))
                {
                    // Was written as an int instead, so must be manually updated!
                    this.Value = (intValue > 0);
                    return;
                }
                // Throws FormatException for any other text.
                this.Value = Boolean.Parse(value);
            }
        }
    }
}
