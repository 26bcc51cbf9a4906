/*
 * Nullable fixed-size string column. Only the length check applies, so empty values pass.
 */
using System;

namespace GaldaVio.Data
{
    public class DataFieldStringNullable : DataFieldStringBase
    {
        public DataFieldStringNullable(DataTable table, String name, int size, bool calculatedField = false)
            : base(table, name, size, true, calculatedField)
        {
        }
    }
}
