/*
 * Adds a maximum length to string columns. The size is passed to the base as the column size text,
 * and Validate rejects values longer than it.
 */
using System;

namespace GaldaVio.Data
{
    public abstract class DataFieldStringBase : DataFieldStringOrTextBase
    {
        private int size;

        public DataFieldStringBase(DataTable table, String name, int size, Boolean nullable, Boolean calculatedField)
            : base(table, name, size.ToString(), nullable, calculatedField)
        {
            // Sizes above 255 are refused at construction, and the message points callers to a
            // text field.
            if (size > 255)
            {
                throw new InvalidOperationException(table.TableName + "." + name + " string field too large, use text.");
            }
            this.size = size;
        }

        // Check if data is valid.
        public override void Validate()
        {
            base.Validate();

            if (!String.IsNullOrEmpty(this.Value) && this.Value.Length > this.size) throw new InvalidOperationException(this.Name + " is larger than " + this.size.ToString() + ": " + this.Value);
        }
    }
}
