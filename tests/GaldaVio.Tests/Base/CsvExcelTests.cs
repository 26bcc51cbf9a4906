using System;
using System.IO;
using GaldaVio.Base;
using Xunit;

namespace GaldaVioTests
{
    public class CsvExcelTests
    {
        /// <summary>
        /// Columns are numbered in the order they are built: Key 0, Fields 1 and 2, an unused
        /// spacer 3 and Name 4, five in all.
        /// </summary>
        private class EntryColumns : ColumnsBase
        {
            public EntryColumns(int numFields)
                : base(false)
            {
                Key = new Column(columns);
                Fields = new RepeatingColumn(columns, numFields);
                // The spacer still takes a position and the title "Not Used". Without it Name
                // would move to 3.
                new NotUsedColumn(columns);
                Name = new Column(columns);
            }

            public Column Key { get; private set; }
            public RepeatingColumn Fields { get; private set; }
            public Column Name { get; private set; }
        }

        private class LegColumns : ColumnsBase
        {
            public LegColumns(int numLegs)
                : base(false)
            {
                Team = new Column(columns);
                // This is two repeats of a two-column pattern at columns 1 to 4, so
                // GetColumn(repeat, pattern) is 1 + repeat * 2 + pattern. For example, (1, 0) is
                // 3, column 4 is repeat 1, pattern 1, and Total is 5.
                Legs = new RepeatingColumnPattern(columns, numLegs, 2);
                Total = new Column(columns);
            }

            public Column Team { get; private set; }
            public RepeatingColumnPattern Legs { get; private set; }
            public Column Total { get; private set; }
        }

        [Fact]
        public void CsvRoundTripKeepsColumnPositionsAndQuotedCells()
        {
            var columns = new EntryColumns(2);
            Assert.Equal(5, columns.NumberColumns);
            Assert.Equal(new[] { 1, 2 }, new[] { columns.Fields.GetColumn(0).Number, columns.Fields.GetColumn(1).Number });
            Assert.Equal(4, columns.Name.Number);
            Assert.Equal(new[] { "Key", "Fields1", "Fields2", "Not Used", "Name" }, columns.Titles);

            var csv = new CSV(columns.NumberColumns);
            csv.Titles = columns.Titles;
            string[] line = csv.CreateLineTemplate();
            line[columns.Key.Number] = "101";
            // The cell holds the separator, a quote, a comma and a line break, so Save must quote
            // it for Read to return it whole.
            line[columns.Fields.GetColumn(1).Number] = "say \"hi\"; then, go\r\nnext";
            line[columns.Name.Number] = "Smith, Ann";
            csv.AddLine(line);
            // A part line gives only the leading cells. It reads back as a row with just its key
            // set, which does not count as empty.
            csv.AddPartLine("102");
            // A full line must have exactly NumberColumns cells, and two is short of five.
            Assert.Throws<ArgumentException>(() => csv.AddLine("too", "short"));

            string file = Path.GetTempFileName();
            try
            {
                var details = new CSV.FileDetails(";", "\"");
                csv.Save(file, details);
                // The last argument lists the key columns that Row.ToString shows. Row numbers
                // count the title line, so the first data row is row 2.
                CSV read = CSV.Read(file, columns.NumberColumns, true, details, new[] { columns.Key.Number });

                Assert.Equal(columns.Titles, read.Titles);
                Assert.Equal(2, read.Rows.Length);
                CSV.Row row = read.Rows[0];
                Assert.Equal("101", row.Contents[columns.Key.Number]);
                Assert.Equal(string.Empty, row.Contents[columns.Fields.GetColumn(0).Number]);
                Assert.Equal("say \"hi\"; then, go\r\nnext", row.Contents[columns.Fields.GetColumn(1).Number]);
                Assert.Equal("Smith, Ann", row.Contents[columns.Name.Number]);
                Assert.Equal(2, row.RowNumber);
                Assert.Equal("Row 2 (101)", row.ToString());
                Assert.Equal(1, columns.Fields.GetRepeatPtrFromColumnNumber(columns.Fields.GetColumn(1).Number));
                Assert.False(CSV.IsLineEmpty(read.Rows[1]));
                // Blank, whitespace-only and null cells all count as empty.
                Assert.True(CSV.IsLineEmpty(new[] { "", " ", null }));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ExcelRoundTripKeepsRepeatingPatternPositions()
        {
            var columns = new LegColumns(2);
            Assert.Equal(6, columns.NumberColumns);
            Assert.Equal(3, columns.Legs.GetColumn(1, 0).Number);
            RepeatingColumnPattern.Pointers pointers = columns.Legs.GetPointersFromColumnNumber(4);
            Assert.Equal(1, pointers.RepeatPtr);
            Assert.Equal(1, pointers.PatternPtr);
            Assert.False(columns.Legs.ContainsColumnNo(columns.Total.Number));

            var sheet = new CSVPlus("Results", columns.NumberColumns);
            // The title row is added as an ordinary first line, and Read takes it back as Titles.
            sheet.AddLine((object[])columns.Titles);
            var cells = new CSVPlus.Cell[columns.NumberColumns];
            cells[columns.Team.Number] = new CSVPlus.Cell("Red, \"A\"");
            cells[columns.Legs.GetColumn(0, 0).Number] = new CSVPlus.Cell(31);
            // The format string sets the text read back: a span of 1h 2m 3s becomes "01:02:03".
            cells[columns.Legs.GetColumn(1, 1).Number] = new CSVPlus.Cell(new TimeSpan(1, 2, 3), "hh:mm:ss");
            // Cells left null in the array read back as empty strings.
            cells[columns.Total.Number] = new CSVPlus.Cell("Done", true, false, null, null, null);
            sheet.AddLine(cells);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xlsx");
            try
            {
                // Sheets are written in the order given, as the names read back show.
                CSVPlus.SaveExcelFile(file, sheet, new CSVPlus("Other", 1));
                using (var stream = File.OpenRead(file))
                    Assert.Equal(new[] { "Results", "Other" }, CSVPlus.GetExcelSheetNames(stream));

                CSV read = CSV.Read(CSV.CsvOrExcelDetails.CreateExcelDetails(file, "Results"), columns.NumberColumns);
                Assert.Equal(columns.Titles, read.Titles);
                Assert.Single(read.Rows);
                string[] contents = read.Rows[0].Contents;
                Assert.Equal("Red, \"A\"", contents[columns.Team.Number]);
                Assert.Equal("31", contents[columns.Legs.GetColumn(0, 0).Number]);
                Assert.Equal(string.Empty, contents[columns.Legs.GetColumn(0, 1).Number]);
                Assert.Equal("01:02:03", contents[columns.Legs.GetColumn(1, 1).Number]);
                Assert.Equal("Done", contents[columns.Total.Number]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
