using System;

namespace GaldaVio.Data
{
    // Field wrapper for SQL datetime field
    public class DataFieldDateTime : DataField
    {
        // DateTime for database, Nullable for XML reads.
        private DateTime? defaultValue = null;
        private DateTime? value;
        private DateTime? oldValue;

        /// <summary>
        /// A null default leaves the field uninitialised until read or set.
        /// </summary>
        public DataFieldDateTime(DataTable table, String name, DateTime? defaultValue = null)
            : base(table, name, "datetime", false, false, null, false)
        {
            this.defaultValue = defaultValue;

            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public Boolean IsInitialised { get { return this.value.HasValue; } }
        public DateTime Value
        {
            // Throws InvalidOperationException when no value is held.
            get { return (DateTime)value; }
            set { this.value = value; }
        }
        public DateTime OldValue { get { return (DateTime)(this.oldValue); } }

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
            // Compares the full DateTime, ticks included, so a change below one second still
            // counts.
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
            // Writing and reading both go through the shared date helpers so the text format
            // matches.
            get { return GaldaVio.Base.CommonFunctions.DateTimeToXmlString(Value, true); }
            set { this.Value = GaldaVio.Base.CommonFunctions.DateTimeFromXmlString(value); }
        }

        // Check if data is valid.
        public override void Validate()
        {
            base.Validate();

            if (this.value == null) throw new InvalidOperationException(this.Name + " cannot be null.");
        }
    }
}
