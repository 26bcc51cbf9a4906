using System.Collections.Generic;

namespace GaldaVio.Base
{
    /// <summary>
    /// One column of a CSV file, spreadsheet or grid. Its number is fixed when it is created: it
    /// takes the next free position in the list it is added to.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// Numbering starts at 0, or at 1 when the list belongs to a one-based ColumnsBase
        /// (Excel cells).
        /// </summary>
        public Column(List<Column> columns)
        {
            ColumnsBase.ColumnList list = columns as ColumnsBase.ColumnList;
            this.Number = columns.Count + (list != null ? list.FirstNumber : 0);
            columns.Add(this);
        }

        public Column(ColumnsBase columns)
            : this(columns.columns)
        {
        }

        public int Number { get; private set; }
    }
}
