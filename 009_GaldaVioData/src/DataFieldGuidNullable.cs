using System;

namespace GaldaVio.Data
{
    // Field wrapper for SQL uniqueidentifier field
    public class DataFieldGuidNullable : DataField
    {
        // Guid for database, Nullable for XML reads.
        private Guid? value;
        private Guid? oldValue;

        /// <summary>
        /// Starts with both values null; refTable is passed to the base for the reference.
        /// </summary>
        public DataFieldGuidNullable(DataTable table, String name, DataTable refTable, Boolean calculatedField = false)
            : base(table, name, "uniqueidentifier", true, calculatedField, refTable, false)
        {
            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public Guid? Value
        {
            get { return (value); }
            set { this.value = value; }
        }
        public Guid? OldValue { get { return (this.oldValue); } }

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

            this.value = (Guid)value;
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
                this.Value = new Guid(value);
            }
        }
    }
}
