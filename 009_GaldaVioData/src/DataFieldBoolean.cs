using System;

namespace GaldaVio.Data
{
    // Field wrapper for SQL bit field
    public class DataFieldBoolean : DataField
    {
        // Boolean for database, Nullable for XML reads.
        private Boolean? value;
        private Boolean? oldValue;
        private Boolean hasBeenSet = false;
        private Boolean? defaultValue = null;

        /// <summary>
        /// A null default leaves the field uninitialised until read or set.
        /// </summary>
        public DataFieldBoolean(DataTable table, String name, Boolean? defaultValue = null, Boolean calculatedField = false)
            : base(table, name, "bit", false, calculatedField, null, false)
        {
            this.defaultValue = defaultValue;

            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public Boolean IsInitialised { get { return this.value.HasValue; } }
        /// <summary>
        /// True only once Value or SetFieldValue has stored a non-null value; defaults do not set
        /// it.
        /// </summary>
        public Boolean HasBeenSet { get { return this.hasBeenSet; } }
        public Boolean Value
        {
            // Throws InvalidOperationException when no value is held.
            get { return (Boolean)value; }
            set { this.value = value; this.hasBeenSet = true; }
        }
        public Boolean OldValue { get { return (Boolean)(this.oldValue); } }

        // Reset the field.
        internal override bool GotDefaultValue()
        {
            return defaultValue.HasValue;
        }

        internal override void ApplyDefaultValue()
        {
            // Only do on this type if not disabled! Otherwise conversions from the old system cannot be made.
            if (!Retired)
            {
                this.value = defaultValue;
                this.oldValue = defaultValue;
            }
        }

        internal override void SetFieldValue(object value)
        {
            if (value == null)
            {
                this.value = null;
                return;
            }

            this.value = (Boolean)value;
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
            // Throws when the value is null.
            return (this.value.Value);
        }

        // Field to XML string.
        internal override string XmlValue
        {
            // Written as "True" or "False", which Boolean.Parse accepts on read.
            get { return Value.ToString(); }
            set
            {
                int intValue;
                // Numeric text is handled first: any value above zero is true, so "1" gives true
                // and "0" or "-1" give false.
                if (Int32.TryParse(value, out intValue))
                {
                    // Was written as an int instead, so must be manually updated!
                    this.Value = (intValue > 0);
                    return;
                }
                // Text that is neither a number nor "True"/"False" throws FormatException.
                this.Value = Boolean.Parse(value);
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
