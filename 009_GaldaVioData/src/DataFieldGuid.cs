using System;

namespace GaldaVio.Data
{
    // Field wrapper for SQL uniqueidentifier field
    public class DataFieldGuid : DataField
    {
        private Boolean autoAllocate;

        // Guid for database, Nullable for XML reads.
        private Guid? value;
        private Guid? oldValue;

        /// <summary>
        /// With autoAllocate, every construction and every default reset takes a new Guid.
        /// </summary>
        public DataFieldGuid(DataTable table, String name, Boolean autoAllocate = false)
            : base(table, name, "uniqueidentifier", false, false, null, false)
        {
            this.autoAllocate = autoAllocate;

            // Apply the default value.
            ApplyDefaultValue();
        }

        /// <summary>
        /// Never auto-allocates; the value stays null until read or set.
        /// </summary>
        public DataFieldGuid(DataTable table, String name, DataTable refTable)
            : base(table, name, "uniqueidentifier", false, false, refTable, false)
        {
            // Apply the default value.
            ApplyDefaultValue();
        }

        // Value
        public Boolean IsInitialised { get { return this.value.HasValue; } }
        public Guid Value
        {
            // Throws InvalidOperationException when no value is held.
            get { return (Guid)value; }
            set { this.value = value; }
        }
        public Guid OldValue { get { return (Guid)(this.oldValue); } }

        // Reset the field.
        internal override bool GotDefaultValue()
        {
            // Only auto-allocating fields report a default.
            return autoAllocate;
        }

        internal override void ApplyDefaultValue()
        {
            if (autoAllocate)
            {
                this.value = Guid.NewGuid();
                // Old value matches the new Guid so a fresh record does not show as Changed.
                this.oldValue = this.value;
            }
            else
            {
                this.value = null;
                this.oldValue = null;
            }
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
            // Throws when the value is null.
            return (this.value.Value);
        }

        // Field to XML string.
        internal override string XmlValue
        {
            get { return Value.ToString(); }
            // Throws FormatException on text that is not a Guid.
            set { this.Value = new Guid(value); }
        }

        // Check if data is valid.
        public override void Validate()
        {
            base.Validate();

            if (this.value == null) throw new ApplicationException(this.Name + " cannot be null.");
        }
    }
}
