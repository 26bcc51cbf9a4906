using System.Collections.Generic;

namespace GaldaVio.Base
{
    /// <summary>
    /// A column that only holds its place in a file layout. Its title is "Not Used" and nothing is
    /// written to or read from it.
    /// </summary>
    public class NotUsedColumn : Column
    {
        public const string Title = "Not Used";

        public NotUsedColumn(List<Column> columns)
            : base(columns)
        {
        }
    }
}
