using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using OfficeOpenXml;

namespace GaldaVio.Base
{
    /// <summary>
    /// The lines of a CSV file (or of an Excel worksheet read as one), each with a fixed number of
    /// columns. Read files are padded with empty cells or cut to that number; an optional title
    /// line is kept apart from the rows.
    /// </summary>
    public class CSV
    {
        /// <summary>
        /// How a CSV file is delimited, quoted and encoded. Without an encoding, UTF-8 is used
        /// (a byte order mark on reading wins).
        /// </summary>
        public class FileDetails
        {
            public FileDetails(string delimiter, string quote, Encoding encoding = null)
            {
                this.Delimiter = delimiter;
                this.Quote = quote;
                this.Encoding = encoding ?? new UTF8Encoding(true);
            }

            public string Delimiter { get; private set; }
            public string Quote { get; private set; }
            public Encoding Encoding { get; private set; }
        }

        public static readonly FileDetails DefaultFileDetails = new FileDetails(",", "\"");

        /// <summary>
        /// A file to import that is either a CSV file or a worksheet of an Excel workbook (the
        /// first sheet when no sheet name is given).
        /// </summary>
        public class CsvOrExcelDetails
        {
            private CsvOrExcelDetails(string filename, FileDetails fileDetails, string sheetName, bool isExcel)
            {
                this.Filename = filename;
                this.FileDetails = fileDetails;
                this.SheetName = sheetName;
                this.IsExcel = isExcel;
            }

            public static CsvOrExcelDetails CreateCsvDetails(string filename, FileDetails fileDetails)
            {
                return new CsvOrExcelDetails(filename, fileDetails, null, false);
            }

            public static CsvOrExcelDetails CreateExcelDetails(string filename, string sheetName)
            {
                return new CsvOrExcelDetails(filename, null, sheetName, true);
            }

            public string Filename { get; private set; }
            public FileDetails FileDetails { get; private set; }
            public string SheetName { get; private set; }
            public bool IsExcel { get; private set; }
        }

        /// <summary>
        /// One read line. RowNumber counts the file's lines from 1, the title line included; the
        /// key columns name the row in error reports.
        /// </summary>
        public class Row
        {
            public Row(string[] contents, int rowNumber, int[] keyColumns)
            {
                this.Contents = contents;
                this.RowNumber = rowNumber;
                this.KeyColumns = keyColumns ?? new int[0];
            }

            public string[] Contents { get; private set; }
            public int RowNumber { get; private set; }
            public int[] KeyColumns { get; private set; }

            /// <summary>
            /// E.g. "Row 4 (Course A, 2)", or "Row 4" without key columns.
            /// </summary>
            public override string ToString()
            {
                List<string> keys = new List<string>();
                foreach (int keyColumn in this.KeyColumns)
                {
                    if (keyColumn >= 0 && keyColumn < this.Contents.Length)
                        keys.Add(this.Contents[keyColumn]);
                }
                return "Row " + this.RowNumber.ToString() + (keys.Count > 0 ? " (" + string.Join(", ", keys.ToArray()) + ")" : string.Empty);
            }
        }

        private List<Row> rows = new List<Row>();

        public CSV(int columnCount)
        {
            this.ColumnCount = columnCount;
        }

        public int ColumnCount { get; private set; }

        /// <summary>
        /// The title line: written before the lines on save, and filled on reading a file that has
        /// one. Null when there is none.
        /// </summary>
        public string[] Titles { get; set; }

        public Row[] Rows { get { return this.rows.ToArray(); } }

        public string[][] Lines
        {
            get
            {
                string[][] lines = new string[this.rows.Count][];
                for (int i = 0; i < lines.Length; i++)
                    lines[i] = this.rows[i].Contents;
                return lines;
            }
        }

        public string[] CreateLineTemplate()
        {
            return new string[this.ColumnCount];
        }

        /// <summary>
        /// A whole line: it must have exactly ColumnCount cells.
        /// </summary>
        public void AddLine(params string[] line)
        {
            if (line.Length != this.ColumnCount)
            {
                throw new ArgumentException("Line has " + line.Length.ToString() + " cells where " + this.ColumnCount.ToString() + " are expected.");
            }
            AddRow(line);
        }

        /// <summary>
        /// A line of up to ColumnCount cells; the rest are left empty.
        /// </summary>
        public void AddPartLine(params string[] line)
        {
            if (line.Length > this.ColumnCount)
            {
                throw new ArgumentException("Line has " + line.Length.ToString() + " cells where at most " + this.ColumnCount.ToString() + " are expected.");
            }
            string[] fullLine = CreateLineTemplate();
            Array.Copy(line, fullLine, line.Length);
            AddRow(fullLine);
        }

        private void AddRow(string[] line)
        {
            this.rows.Add(new Row(line, this.rows.Count + (this.Titles != null ? 2 : 1), null));
        }

        public static bool IsLineEmpty(Row row)
        {
            return IsLineEmpty(row.Contents);
        }

        /// <summary>
        /// True when every cell is null, empty or white space.
        /// </summary>
        public static bool IsLineEmpty(string[] line)
        {
            foreach (string cell in line)
            {
                if (!string.IsNullOrWhiteSpace(cell))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the title line (when set) and the lines. Every cell is put in quotes, with quotes
        /// inside it doubled; a null cell is written empty.
        /// </summary>
        public void Save(string filename, FileDetails fileDetails)
        {
            fileDetails = fileDetails ?? DefaultFileDetails;
            using (StreamWriter writer = new StreamWriter(filename, false, fileDetails.Encoding))
            {
                if (this.Titles != null)
                    WriteLine(writer, this.Titles, fileDetails);
                foreach (Row row in this.rows)
                    WriteLine(writer, row.Contents, fileDetails);
            }
        }

        private static void WriteLine(TextWriter writer, string[] line, FileDetails fileDetails)
        {
            string quote = fileDetails.Quote ?? string.Empty;
            for (int i = 0; i < line.Length; i++)
            {
                if (i > 0)
                    writer.Write(fileDetails.Delimiter);
                string cell = line[i] ?? string.Empty;
                if (quote.Length > 0)
                    cell = quote + cell.Replace(quote, quote + quote) + quote;
                writer.Write(cell);
            }
            writer.Write("\r\n");
        }

        public static CSV Read(string filename, int columns, bool gotTitleRow, int[] keyColumns = null)
        {
            return Read(filename, columns, gotTitleRow, DefaultFileDetails, keyColumns);
        }

        public static CSV Read(string filename, int columns, bool gotTitleRow, FileDetails fileDetails, int[] keyColumns = null)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return Read(stream, columns, gotTitleRow, fileDetails, keyColumns);
            }
        }

        public static CSV Read(Stream stream, int columns, bool gotTitleRow, FileDetails fileDetails, int[] keyColumns = null)
        {
            fileDetails = fileDetails ?? DefaultFileDetails;
            using (StreamReader reader = new StreamReader(stream, fileDetails.Encoding, true))
            {
                return FromLines(ParseLines(reader.ReadToEnd(), fileDetails), columns, gotTitleRow, keyColumns);
            }
        }

        public static CSV Read(CsvOrExcelDetails details, int columns, bool gotTitleRow = true, int[] keyColumns = null)
        {
            if (details.IsExcel)
                return ReadExcel(details.Filename, details.SheetName, columns, gotTitleRow, keyColumns);
            return Read(details.Filename, columns, gotTitleRow, details.FileDetails, keyColumns);
        }

        /// <summary>
        /// Reads a worksheet (the first when sheetName is empty) as CSV lines, each cell as the
        /// text Excel shows for it.
        /// </summary>
        public static CSV ReadExcel(string filename, string sheetName, int columns, bool gotTitleRow, int[] keyColumns)
        {
            List<string[]> lines = new List<string[]>();
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (ExcelPackage package = new ExcelPackage(stream))
            {
                ExcelWorksheet sheet = string.IsNullOrEmpty(sheetName) ? package.Workbook.Worksheets[1] : package.Workbook.Worksheets[sheetName];
                if (sheet == null)
                {
                    throw new InvalidOperationException("Worksheet '" + sheetName + "' not found.");
                }
                if (sheet.Dimension != null)
                {
                    for (int rowNo = 1; rowNo <= sheet.Dimension.End.Row; rowNo++)
                    {
                        string[] line = new string[columns];
                        for (int columnNo = 1; columnNo <= columns; columnNo++)
                        {
                            ExcelRange cell = sheet.Cells[rowNo, columnNo];
                            line[columnNo - 1] = cell.Value == null ? string.Empty : (cell.Text ?? cell.Value.ToString());
                        }
                        lines.Add(line);
                    }
                }
            }
            return FromLines(lines, columns, gotTitleRow, keyColumns);
        }

        private static CSV FromLines(List<string[]> lines, int columns, bool gotTitleRow, int[] keyColumns)
        {
            CSV csv = new CSV(columns);
            for (int lineNo = 0; lineNo < lines.Count; lineNo++)
            {
                string[] line = new string[columns];
                for (int i = 0; i < columns; i++)
                    line[i] = i < lines[lineNo].Length ? lines[lineNo][i] : string.Empty;
                if (gotTitleRow && lineNo == 0)
                    csv.Titles = line;
                else
                    csv.rows.Add(new Row(line, lineNo + 1, keyColumns));
            }
            return csv;
        }

        /// <summary>
        /// Splits text into lines of cells. A quoted cell may hold delimiters, line breaks and
        /// doubled quotes; a line ends at CR, LF or CR LF. A final line break adds no empty line.
        /// </summary>
        private static List<string[]> ParseLines(string text, FileDetails fileDetails)
        {
            string delimiter = fileDetails.Delimiter;
            string quote = fileDetails.Quote ?? string.Empty;
            List<string[]> lines = new List<string[]>();
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool inQuotes = false;
            bool cellStart = true;
            int pos = 0;
            while (pos < text.Length)
            {
                if (inQuotes)
                {
                    if (string.CompareOrdinal(text, pos, quote, 0, quote.Length) == 0)
                    {
                        if (string.CompareOrdinal(text, pos + quote.Length, quote, 0, quote.Length) == 0)
                        {
                            cell.Append(quote);
                            pos += 2 * quote.Length;
                        }
                        else
                        {
                            inQuotes = false;
                            pos += quote.Length;
                        }
                    }
                    else
                    {
                        cell.Append(text[pos++]);
                    }
                }
                else if (cellStart && quote.Length > 0 && string.CompareOrdinal(text, pos, quote, 0, quote.Length) == 0)
                {
                    inQuotes = true;
                    cellStart = false;
                    pos += quote.Length;
                }
                else if (string.CompareOrdinal(text, pos, delimiter, 0, delimiter.Length) == 0)
                {
                    cells.Add(cell.ToString());
                    cell.Length = 0;
                    cellStart = true;
                    pos += delimiter.Length;
                }
                else if (text[pos] == '\r' || text[pos] == '\n')
                {
                    cells.Add(cell.ToString());
                    lines.Add(cells.ToArray());
                    cells.Clear();
                    cell.Length = 0;
                    cellStart = true;
                    pos += (text[pos] == '\r' && pos + 1 < text.Length && text[pos + 1] == '\n') ? 2 : 1;
                }
                else
                {
                    cell.Append(text[pos++]);
                    cellStart = false;
                }
            }
            if (cells.Count > 0 || cell.Length > 0 || !cellStart)
            {
                cells.Add(cell.ToString());
                lines.Add(cells.ToArray());
            }
            return lines;
        }
    }
}
