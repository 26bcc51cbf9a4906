using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace GaldaVio.Base
{
    /// <summary>
    /// A report whose groups are grids: each group numbers its columns (Column objects on its
    /// columns list), says which apply and gives their titles, alignment and fonts, and each row
    /// gives the cell values. Columns are as wide as their widest title or value (a value may
    /// hold several lines), and are laid out on one or more lines per row: a column that does
    /// not fit on the current line goes on the next (LineToAddTo), and groups may move columns,
    /// add spacers and change widths while the layout is made.
    /// </summary>
    public abstract class StandardFormatPrintJob : PrintReportBase
    {
        private static readonly Color AltRowColour = Color.FromArgb(235, 235, 235);

        protected StandardFormatPrintJob(Application application, PrintJobParameters printJobParameters)
            : base(application, printJobParameters)
        {
        }

        /// <summary>
        /// Counts the rows of a group, so every other row can be shaded.
        /// </summary>
        public class AltRow
        {
            private bool shaded;

            /// <summary>
            /// The first call returns false, so rows 1, 3, 5… are plain and rows 2, 4… are shaded.
            /// </summary>
            internal bool Next()
            {
                bool result = shaded;
                shaded = !shaded;
                return result;
            }
        }

        /// <summary>
        /// Called with the lines of each row before it is added; shades every second row.
        /// </summary>
        protected virtual void FormatRowForAdding(Item[][] input, AltRow altRow)
        {
            // Next is called for every row, shaded or not, to keep the alternation.
            if (!altRow.Next())
                return;
            foreach (Item[] line in input)
                foreach (Item item in line)
                    if (item != null)
                        item.BackColour = AltRowColour;
        }

        internal void FormatRow(Item[][] input, AltRow altRow)
        {
            FormatRowForAdding(input, altRow);
        }

        public abstract class StandardFormatGroup<T> : Group<T> where T : StandardFormatPrintJob
        {
            /// <summary>
            /// ColumnNo -1 marks a spacer with its own Width. A column slot reads its width from
            /// the widths map, so later width changes reach it.
            /// </summary>
            private class Slot
            {
                public int ColumnNo = -1;
                public int Width;
            }

            protected List<Column> columns = new List<Column>();

            private bool laidOut;
            private GroupRow[] rows;
            private Dictionary<GroupRow, Dictionary<int, string>> values = new Dictionary<GroupRow, Dictionary<int, string>>();
            private List<int> applicable = new List<int>();
            private Dictionary<int, int> widths = new Dictionary<int, int>();
            private Dictionary<int, int> lineOf = new Dictionary<int, int>();
            private List<List<Slot>> lines = new List<List<Slot>>();
            private int lastLine;
            private Item[][] columnTitles;
            private Dictionary<string, Image> images = new Dictionary<string, Image>();

            protected StandardFormatGroup(T printJob)
                : this(printJob, null)
            {
            }

            protected StandardFormatGroup(T printJob, string title)
                : base(printJob, title)
            {
            }

            protected abstract GroupRow[] Rows { get; }

            protected virtual bool ColumnApplies(int columnNo)
            {
                return true;
            }

            protected virtual string ColumnTitle(int columnNo)
            {
                return string.Empty;
            }

            protected virtual Alignment ColumnAlign(int columnNo)
            {
                return Alignment.Left;
            }

            protected virtual Font ColumnFontCell(int columnNo)
            {
                return PrintJob.GridFont;
            }

            protected virtual Borders ColumnBordersCell(int columnNo)
            {
                return null;
            }

            protected virtual Borders ColumnBordersTitle(int columnNo)
            {
                return Borders.BottomOnly;
            }

            /// <summary>
            /// A width here makes the column an image column: its values are image file names.
            /// </summary>
            protected virtual int? ColumnImageWidth(int columnNo)
            {
                return null;
            }

            protected virtual int? ColumnMinWidth(int columnNo)
            {
                return null;
            }

            /// <summary>
            /// Longer values wrap onto more lines within the cell.
            /// </summary>
            protected virtual int? ColumnMaxWidth(int columnNo)
            {
                return null;
            }

            /// <summary>
            /// The column that takes up the room left on its line.
            /// </summary>
            protected virtual int? ColumnFillRow { get { return null; } }

            /// <summary>
            /// Sets of column numbers that all get the width of the widest.
            /// </summary>
            protected virtual int[][] ColumnWidthGroupings { get { return new int[0][]; } }

            /// <summary>
            /// Rows above the column titles.
            /// </summary>
            protected virtual Item[][] ExtraGridTitles { get { return new Item[0][]; } }

            /// <summary>
            /// The line of the previous column, or the next line if it does not fit there.
            /// </summary>
            protected virtual int LineToAddTo(int columnNo)
            {
                int lineNo = lastLine;
                // The search starts at the previous column's line, so a column never goes above an
                // earlier one. An empty line always takes the column, which ends the loop. For
                // example, with PageWidth 800 and 600 already used, a 250-wide column moves to the
                // next line.
                while (LineWidth(lineNo) > 0 && LineWidth(lineNo) + GetColumnWidthLayout(columnNo) > PrintJob.PageWidth)
                    ++lineNo;
                return lineNo;
            }

            protected int LineWidth(int lineNo)
            {
                int width = 0;
                // A line number past the last line has width 0.
                if (lineNo >= 0 && lineNo < lines.Count)
                    foreach (Slot slot in lines[lineNo])
                        width += slot.ColumnNo < 0 ? slot.Width : GetColumnWidthLayout(slot.ColumnNo);
                return width;
            }

            protected int GetColumnWidthLayout(int columnNo)
            {
                int width;
                return widths.TryGetValue(columnNo, out width) ? width : 0;
            }

            protected void AdjustColumnWidthLayout(int columnNo, int width)
            {
                widths[columnNo] = width;
            }

            protected void AddSpacer(int lineNo, int width)
            {
                Line(lineNo).Add(new Slot { Width = width });
            }

            /// <summary>
            /// The sum of the widths of the columns that apply, whatever their lines.
            /// </summary>
            protected int TotalWidth
            {
                get
                {
                    int total = 0;
                    foreach (int columnNo in applicable)
                        total += GetColumnWidthLayout(columnNo);
                    return total;
                }
            }

            /// <summary>
            /// The line a column is printed on, -1 for a column that does not apply.
            /// </summary>
            public int GetColumnLineNo(int columnNo)
            {
                Layout();
                int lineNo;
                return lineOf.TryGetValue(columnNo, out lineNo) ? lineNo : -1;
            }

            public int NumberOfLines
            {
                get
                {
                    Layout();
                    return lines.Count;
                }
            }

            internal override Borders CellBorders(int columnNo)
            {
                // Per-row borders and fonts default to these group-level members, through
                // GroupRow.ColumnBordersCell and GroupRow.CellFont.
                return ColumnBordersCell(columnNo);
            }

            internal override Font CellFont(int columnNo)
            {
                return ColumnFontCell(columnNo);
            }

            private List<Slot> Line(int lineNo)
            {
                while (lines.Count <= lineNo)
                    lines.Add(new List<Slot>());
                return lines[lineNo];
            }

            private string Value(GroupRow row, int columnNo)
            {
                Dictionary<int, string> rowValues;
                // Each row's ColumnValue is asked once per column and cached, so measuring and
                // printing see the same text. Null becomes empty.
                if (!values.TryGetValue(row, out rowValues))
                    values.Add(row, rowValues = new Dictionary<int, string>());
                string value;
                if (!rowValues.TryGetValue(columnNo, out value))
                    rowValues.Add(columnNo, value = row.ColumnValue(columnNo) ?? string.Empty);
                return value;
            }

            private int NaturalWidth(int columnNo)
            {
                // An image column takes its width from ColumnImageWidth alone. Its file names are
                // not measured.
                int? imageWidth = ColumnImageWidth(columnNo);
                int width;
                if (imageWidth.HasValue)
                    width = imageWidth.Value;
                else
                {
                    width = PrintJob.TextWidth(PrintJob.GridTitleFont, ColumnTitle(columnNo));
                    foreach (GroupRow row in rows)
                        width = Math.Max(width, PrintJob.TextWidth(row.CellFont(columnNo), Value(row, columnNo)));
                }
                // Padding is added to both sides, rounded up. Padding 3.5 adds 7. Then the minimum
                // is applied and then the maximum, so the maximum wins when the two conflict. No
                // column is wider than the page.
                width += (int)Math.Ceiling(2 * PrintJob.Destination.Padding);
                int? minWidth = ColumnMinWidth(columnNo), maxWidth = ColumnMaxWidth(columnNo);
                if (minWidth.HasValue)
                    width = Math.Max(width, minWidth.Value);
                if (maxWidth.HasValue)
                    width = Math.Min(width, maxWidth.Value);
                return Math.Min(width, PrintJob.PageWidth);
            }

            private void Layout()
            {
                // The layout is made once per group. Later changes to Rows, columns or column
                // settings are not seen. Every public reader calls Layout first.
                if (laidOut)
                    return;
                laidOut = true;
                rows = Rows ?? new GroupRow[0];
                foreach (Column column in columns)
                    if (ColumnApplies(column.Number))
                        applicable.Add(column.Number);
                foreach (int columnNo in applicable)
                    widths[columnNo] = NaturalWidth(columnNo);
                // Groupings are applied before any column is placed, so line placement sees the
                // final widths. Columns that do not apply are ignored. A grouping where no column
                // applies changes nothing.
                foreach (int[] grouping in ColumnWidthGroupings ?? new int[0][])
                {
                    int width = 0;
                    foreach (int columnNo in grouping)
                        if (applicable.Contains(columnNo))
                            width = Math.Max(width, widths[columnNo]);
                    foreach (int columnNo in grouping)
                        if (applicable.Contains(columnNo))
                            widths[columnNo] = width;
                }
                foreach (int columnNo in applicable)
                {
                    // Columns are added in the order of the columns list. Math.Max guards against
                    // a negative line from an override of LineToAddTo.
                    int lineNo = Math.Max(0, LineToAddTo(columnNo));
                    Line(lineNo).Add(new Slot { ColumnNo = columnNo });
                    lineOf[columnNo] = lineNo;
                    lastLine = lineNo;
                }
                // The fill column is widened only after every column is placed, by the room left
                // on its own line. For example, with PageWidth 800 and 650 used, it grows by 150.
                // A fill column that does not apply is ignored.
                int? fill = ColumnFillRow;
                if (fill.HasValue && lineOf.ContainsKey(fill.Value))
                {
                    int spare = PrintJob.PageWidth - LineWidth(lineOf[fill.Value]);
                    if (spare > 0)
                        widths[fill.Value] += spare;
                }
            }

            private Image LoadImage(string fileName)
            {
                Image image;
                if (string.IsNullOrEmpty(fileName))
                    return null;
                // A missing file is cached as null, so the error is reported once per name. An
                // empty name gives no image and no error.
                if (!images.TryGetValue(fileName, out image))
                {
                    if (File.Exists(fileName))
                        image = Image.FromFile(fileName);
                    else
                        PrintJob.AddError("Image not found: " + fileName);
                    images.Add(fileName, image);
                }
                return image;
            }

            private Item[][] CreateColumnTitles()
            {
                List<Item[]> result = new List<Item[]>(ExtraGridTitles ?? new Item[0][]);
                foreach (List<Slot> line in lines)
                {
                    bool anyTitle = false;
                    List<Item> items = new List<Item>();
                    foreach (Slot slot in line)
                    {
                        if (slot.ColumnNo < 0)
                        {
                            items.Add(Item.CreateWidthSpacer(slot.Width));
                            continue;
                        }
                        string title = ColumnTitle(slot.ColumnNo) ?? string.Empty;
                        anyTitle |= title.Length > 0;
                        items.Add(Item.CreateText(PrintJob.GridTitleFont, title, ColumnAlign(slot.ColumnNo), GetColumnWidthLayout(slot.ColumnNo), false, ColumnBordersTitle(slot.ColumnNo)));
                    }
                    // A title line whose columns all have empty titles is left out. Spacers alone
                    // do not keep it.
                    if (anyTitle)
                        result.Add(items.ToArray());
                }
                return result.ToArray();
            }

            private Item[][] CreateRow(GroupRow row)
            {
                List<Item[]> result = new List<Item[]>();
                foreach (List<Slot> line in lines)
                {
                    // A line that was created but given no slot is skipped, so it prints as no
                    // row.
                    if (line.Count == 0)
                        continue;
                    List<Item> items = new List<Item>();
                    foreach (Slot slot in line)
                    {
                        int columnNo = slot.ColumnNo;
                        if (columnNo < 0)
                        {
                            items.Add(Item.CreateWidthSpacer(slot.Width));
                            continue;
                        }
                        int? imageWidth = ColumnImageWidth(columnNo);
                        if (imageWidth.HasValue)
                            items.Add(Item.CreateImage(LoadImage(Value(row, columnNo)), ColumnAlign(columnNo), GetColumnWidthLayout(columnNo), imageWidth, row.ColumnBordersCell(columnNo)));
                        else
                            items.Add(Item.CreateText(row.CellFont(columnNo), Value(row, columnNo), ColumnAlign(columnNo), GetColumnWidthLayout(columnNo), false, row.ColumnBordersCell(columnNo)));
                    }
                    result.Add(items.ToArray());
                }
                return result.ToArray();
            }

            internal override List<Item[][]> CreateBlocks()
            {
                Layout();
                // The column titles, with ExtraGridTitles, are kept for ContinuationTitles and
                // repeated after each page break. Before CreateBlocks they are empty.
                columnTitles = CreateColumnTitles();
                List<Item[]> first = new List<Item[]>(Titles ?? new Item[0][]);
                first.AddRange(columnTitles);
                List<Item[][]> blocks = new List<Item[][]>();
                // A new counter for each group, so every group starts with an unshaded row.
                AltRow altRow = new AltRow();
                for (int i = 0; i < rows.Length; i++)
                {
                    Item[][] row = CreateRow(rows[i]);
                    PrintJob.FormatRow(row, altRow);
                    // The first row joins the titles in one block, so the titles never end a page
                    // alone. With no rows, the first block is the titles only.
                    if (i == 0)
                        first.AddRange(row);
                    else
                        blocks.Add(row);
                }
                blocks.Insert(0, first.ToArray());
                return blocks;
            }

            internal override Item[][] ContinuationTitles { get { return columnTitles ?? new Item[0][]; } }
        }
    }
}
