using System;
using System.Collections.Generic;

namespace GaldaVio.Base
{
    /// <summary>
    /// A block of consecutive columns, one per repeat (e.g. one per custom field). With no
    /// repeats it takes no columns and contains no column number.
    /// </summary>
    public class RepeatingColumn
    {
        public RepeatingColumn(List<Column> columns, int numberRepeats)
        {
            this.Columns = new Column[numberRepeats];
            for (int repeatPtr = 0; repeatPtr < numberRepeats; repeatPtr++)
            {
                this.Columns[repeatPtr] = new Column(columns);
            }
        }

        public Column[] Columns { get; private set; }

        public int NumberRepeats { get { return this.Columns.Length; } }

        public Column GetColumn(int repeatPtr)
        {
            return this.Columns[repeatPtr];
        }

        public bool ContainsColumnNo(int columnNo)
        {
            return this.Columns.Length > 0 && columnNo >= this.Columns[0].Number && columnNo <= this.Columns[this.Columns.Length - 1].Number;
        }

        public int GetRepeatPtrFromColumnNumber(int columnNo)
        {
            if (!ContainsColumnNo(columnNo))
            {
                throw new ArgumentOutOfRangeException("columnNo", columnNo, "Column is not one of the repeating columns.");
            }
            return columnNo - this.Columns[0].Number;
        }
    }
}
