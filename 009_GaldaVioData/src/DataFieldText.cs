/*
 * Nullable string column sized MAX, with no length limit and no calculated mode.
 */
using System;

namespace GaldaVio.Data
{
    public class DataFieldText : DataFieldStringOrTextBase
    {
        public DataFieldText(DataTable table, String name)
            : base(table, name, "MAX", true, false)
        {
        }
    }
}
