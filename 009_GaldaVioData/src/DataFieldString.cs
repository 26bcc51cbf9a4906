/*
 * Non-nullable string column of fixed size. Validate also requires a non-empty value, since a
 * stored null reads back as an empty string.
 */
using System;

namespace GaldaVio.Data
{
    public class DataFieldString : DataFieldStringBase
    {
        public DataFieldString(DataTable table, String name, int size, bool calculatedField = false)
            : base(table, name, size, false, calculatedField)
        {
        }

        // Check if data is valid.
        public override void Validate()
        {
            base.Validate();

            if (String.IsNullOrEmpty(this.Value)) throw new InvalidOperationException(this.Name + " cannot be null.");
        }
    }
}
