using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace GaldaVio.Base
{
    /// <summary>
    /// The lines of one Excel worksheet: like CSV, but each cell keeps its value's type (numbers,
    /// times and dates stay numbers in Excel) and its format.
    /// </summary>
    public class CSVPlus
    {
        /// <summary>
        /// A cell's value and how it is shown. A TimeSpan or DateTime takes the number format
        /// timeFormat (in Excel's notation, e.g. "[h]:mm:ss" or "yyyy-mm-dd").
        /// </summary>
        public class Cell
        {
            public Cell(object value, bool bold = false, bool italic = false, string timeFormat = null, Color? fontColour = null, Color? backColour = null)
            {
                this.Value = value;
                this.Bold = bold;
                this.Italic = italic;
                this.TimeFormat = timeFormat;
                this.FontColour = fontColour;
                this.BackColour = backColour;
            }

            public Cell(object value, string timeFormat)
                : this(value, false, false, timeFormat)
            {
            }

            public object Value { get; private set; }
            public bool Bold { get; private set; }
            public bool Italic { get; private set; }
            public string TimeFormat { get; private set; }
            public Color? FontColour { get; private set; }
            public Color? BackColour { get; private set; }
        }

        private List<Cell[]> lines = new List<Cell[]>();

        public CSVPlus(string sheetName, int columnCount)
        {
            this.SheetName = sheetName;
            this.ColumnCount = columnCount;
        }

        public string SheetName { get; private set; }

        public int ColumnCount { get; private set; }

        /// <summary>
        /// A line of exactly ColumnCount cells: each a Cell, a plain value, or null for an empty
        /// cell.
        /// </summary>
        public void AddLine(params object[] line)
        {
            if (line.Length != this.ColumnCount)
            {
                throw new ArgumentException("Line has " + line.Length.ToString() + " cells where " + this.ColumnCount.ToString() + " are expected.");
            }
            Cell[] cells = new Cell[line.Length];
            for (int i = 0; i < line.Length; i++)
            {
                cells[i] = line[i] == null ? null : (line[i] as Cell ?? new Cell(line[i]));
            }
            this.lines.Add(cells);
        }

        /// <summary>
        /// Writes a new workbook (replacing any file of that name) with one worksheet per CSVPlus,
        /// in order, from cell A1.
        /// </summary>
        public static void SaveExcelFile(string filename, params CSVPlus[] sheets)
        {
            using (ExcelPackage package = ExcelHelper.CreateExcelFile(filename))
            {
                foreach (CSVPlus csvPlus in sheets)
                {
                    ExcelWorksheet sheet = package.Workbook.Worksheets.Add(csvPlus.SheetName);
                    for (int rowNo = 0; rowNo < csvPlus.lines.Count; rowNo++)
                    {
                        for (int columnNo = 0; columnNo < csvPlus.lines[rowNo].Length; columnNo++)
                        {
                            Cell cell = csvPlus.lines[rowNo][columnNo];
                            if (cell != null)
                                WriteCell(sheet.Cells[rowNo + 1, columnNo + 1], cell);
                        }
                    }
                }
                package.Save();
            }
        }

        private static void WriteCell(ExcelRange range, Cell cell)
        {
            if (cell.Value is TimeSpan)
            {
                range.Value = ((TimeSpan)cell.Value).TotalDays;
                range.Style.Numberformat.Format = cell.TimeFormat ?? "[h]:mm:ss";
            }
            else if (cell.Value is DateTime)
            {
                range.Value = cell.Value;
                range.Style.Numberformat.Format = cell.TimeFormat ?? "yyyy-mm-dd hh:mm:ss";
            }
            else
            {
                range.Value = cell.Value;
                if (cell.TimeFormat != null)
                    range.Style.Numberformat.Format = cell.TimeFormat;
            }
            if (cell.Bold)
                range.Style.Font.Bold = true;
            if (cell.Italic)
                range.Style.Font.Italic = true;
            if (cell.FontColour != null)
                range.Style.Font.Color.SetColor(cell.FontColour.Value);
            if (cell.BackColour != null)
            {
                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(cell.BackColour.Value);
            }
        }

        /// <summary>
        /// The workbook's worksheet names, in order.
        /// </summary>
        public static string[] GetExcelSheetNames(Stream stream)
        {
            List<string> names = new List<string>();
            using (ExcelPackage package = new ExcelPackage(stream))
            {
                foreach (ExcelWorksheet sheet in package.Workbook.Worksheets)
                    names.Add(sheet.Name);
            }
            return names.ToArray();
        }
    }
}
