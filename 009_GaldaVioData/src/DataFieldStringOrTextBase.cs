/*
 * Stores string-like column values with an original copy for change detection, treating null and
 * empty text as the same stored null. Value reads that null back as an empty string, while
 * SqlValue and XmlValue hand out the raw null.
 */
using System;

namespace GaldaVio.Data
{
    public abstract class DataFieldStringOrTextBase : DataFieldStringOrTextOrXmlBase
    {
        private String value;
        private String oldValue;

        public DataFieldStringOrTextBase(DataTable table, String name, String size, Boolean nullable, Boolean calculatedField)
            : base(table, name, size, nullable, calculatedField)
        {
        }

        internal override void ApplyDefaultValue()
        {
            this.value = null;
            this.oldValue = null;
        }

        // Value
        public String Value 
        {
            get 
            { 
                if (String.IsNullOrEmpty(value)) return String.Empty;
                return value; 
            }
            set 
            {
                // Turning "" into null here keeps Changed false when a field loaded as null is set
                // to "".
                if (String.IsNullOrEmpty(value))
                {
                    this.value = null;
                    return;
                }
                this.value = value; 
            }
        }

        public String OldValue 
        {
            get 
            { 
                if (String.IsNullOrEmpty(oldValue)) return String.Empty;
                return oldValue; 
            }
        }

        internal override void SetFieldValue(object value)
        {
            if (value == null)
            {
                this.Value = null;
                return;
            }

            // Goes through the Value setter so database text follows the same empty-to-null rule.
            // A non-string object throws InvalidCastException.
            this.Value = (String)value;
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
            // Returns the stored value, which is null rather than "" when the field is empty.
            get { return this.value; }
            set { this.Value = value; }
        }
    }
}
