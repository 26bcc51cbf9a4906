using System;

namespace GaldaVio.Data
{
    // Field wrapper for SQL datetime field
    public class DataFieldDateTimeNullable : DataField
    {
        // DateTime for database, Nullable for XML reads.
        private DateTime? value;
        private DateTime? oldValue;

        /// <summary>
        /// Starts with both values null, since there is no default for this type.
        /// </summary>
        public DataFieldDateTimeNullable(DataTable table, String name)
            : base(table, name, "datetime", true, false, null, false)
        {
            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public DateTime? Value
        {
            get { return (value); }
            set { this.value = value; }
        }
        public DateTime? OldValue { get { return (this.oldValue); } }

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

            this.value = (DateTime)value;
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
                return GaldaVio.Base.CommonFunctions.DateTimeToXmlString(Value.Value, true);
            }
            set
            {
                // An empty string reads as null, matching the getter's null output.
                if (String.IsNullOrEmpty(value))
                {
                    this.Value = null;
                    return;
                }

                this.Value = GaldaVio.Base.CommonFunctions.DateTimeFromXmlString(value);
            }
        }
    }
}
