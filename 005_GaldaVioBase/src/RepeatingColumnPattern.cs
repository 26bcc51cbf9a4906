using System;
using System.Collections.Generic;

namespace GaldaVio.Base
{
    /// <summary>
    /// A pattern of columns repeated a number of times, laid out repeat by repeat: with a pattern
    /// of 2 (e.g. time, position) and 3 repeats the columns are time1, pos1, time2, pos2, time3,
    /// pos3.
    /// </summary>
    public class RepeatingColumnPattern
    {
        private Column[,] columnsByRepeat;

        public RepeatingColumnPattern(List<Column> columns, int numberRepeats, int patternItemsBefore)
        {
            this.columnsByRepeat = new Column[numberRepeats, patternItemsBefore];
            for (int repeatPtr = 0; repeatPtr < numberRepeats; repeatPtr++)
            {
                for (int patternPtr = 0; patternPtr < patternItemsBefore; patternPtr++)
                {
                    this.columnsByRepeat[repeatPtr, patternPtr] = new Column(columns);
                }
            }
        }

        /// <summary>
        /// Where a column sits in the pattern: which repeat, and which item within that repeat.
        /// </summary>
        public class Pointers
        {
            public Pointers(int repeatPtr, int patternPtr)
            {
                this.RepeatPtr = repeatPtr;
                this.PatternPtr = patternPtr;
            }

            public int RepeatPtr { get; private set; }
            public int PatternPtr { get; private set; }
        }

        public int NumberRepeats { get { return this.columnsByRepeat.GetLength(0); } }

        public int NumberInPattern { get { return this.columnsByRepeat.GetLength(1); } }

        public Column GetColumn(int repeatPtr, int patternPtr)
        {
            return this.columnsByRepeat[repeatPtr, patternPtr];
        }

        /// <summary>
        /// The first item of the repeat's pattern.
        /// </summary>
        public Column GetColumn(int repeatPtr)
        {
            return GetColumn(repeatPtr, 0);
        }

        /// <summary>
        /// The second item of the repeat's pattern when secondItem is set (e.g. a value's
        /// description), else the first.
        /// </summary>
        public Column GetColumn(int repeatPtr, bool secondItem)
        {
            return GetColumn(repeatPtr, secondItem ? 1 : 0);
        }

        public bool ContainsColumnNo(int columnNo)
        {
            return this.columnsByRepeat.Length > 0 && columnNo >= GetColumn(0, 0).Number &&
                columnNo <= GetColumn(this.NumberRepeats - 1, this.NumberInPattern - 1).Number;
        }

        public Pointers GetPointersFromColumnNumber(int columnNo)
        {
            if (!ContainsColumnNo(columnNo))
            {
                throw new ArgumentOutOfRangeException("columnNo", columnNo, "Column is not one of the repeating columns.");
            }
            int offset = columnNo - GetColumn(0, 0).Number;
            return new Pointers(offset / this.NumberInPattern, offset % this.NumberInPattern);
        }

        public int GetRepeatPtrFromColumnNumber(int columnNo)
        {
            return GetPointersFromColumnNumber(columnNo).RepeatPtr;
        }
    }
}
