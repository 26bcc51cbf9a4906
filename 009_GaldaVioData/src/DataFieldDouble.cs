using System;

namespace GaldaVio.Data
{
    // Field wrapper for SQL float field
    public class DataFieldDouble : DataField
    {
        // Double for database, Nullable for XML reads.
        private Double? value;
        private Double? oldValue;
        private Double? defaultValue = null;

        public DataFieldDouble(DataTable table, String name, Double? defaultValue = null, Boolean calculatedField = false)
            : base(table, name, "float", false, calculatedField, null, false)
        {
            this.defaultValue = defaultValue;

            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public Boolean IsInitialised { get { return this.value.HasValue; } }
        /// <summary>
        /// Throws InvalidOperationException when no value is held, as when no default was given and
        /// nothing was read or set.
        /// </summary>
        public Double Value
        {
            get { return (Double)value; }
            set { this.value = value; }
        }
        public Double OldValue { get { return (Double)(this.oldValue); } }

        // Reset the field.
        internal override bool GotDefaultValue()
        {
            // A default counts only when one was passed to the constructor.
            return defaultValue.HasValue;
        }

        internal override void ApplyDefaultValue()
        {
            // Value and old value both take the default, so a fresh field does not report Changed.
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

            // Unboxing requires a boxed Double; a boxed float or decimal throws
            // InvalidCastException.
            this.value = (Double)value;
        }

        // Write back done. The new values is the old values now.
        internal override void SetOldValue()
        {
            this.oldValue = this.value;
        }

        public override bool Changed
        {
            // Nullable comparison: null against null is unchanged, null against a number is
            // changed.
            get { return (this.value != this.oldValue); }
        }

        // Fields to objects for Sql.
        internal override object SqlValue()
        {
            // Throws when the value is null, so Validate should run before SQL is built.
            return (this.value.Value);
        }

        // Field to XML string.
        internal override string XmlValue
        {
            // The same number format is used for both directions so written text parses back to
            // the same value.
            get { return Value.ToString(DataField.NumberFormatForXml); }
            set { this.Value = Double.Parse(value, DataField.NumberFormatForXml); }
        }

        // Check if data is valid.
        public override void Validate()
        {
            base.Validate();

            if (this.value == null) throw new ApplicationException(this.Name + " cannot be null.");
        }
    }
}
