using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ReaderUI's text file output: a card read out at the station stand-in is counted (the header's
    /// card counter shows Reader.CardReadCount) and written to the CSV file, one line per card in the
    /// Config+ read-out layout under its header line. Closing the devices with no input device set
    /// still closes the file output.
    /// </summary>
    public class TextFileOutputTests
    {
        [Fact]
        public void ACardReadOutIsCountedAndWrittenToTheCsvFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "readerui-" + Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                var output = new ReaderDeviceInfo(ReaderDeviceType.Textfile, string.Empty) { FilePath = file, ListFormat = ListFormat.SiConfigReadout };

                Reader reader = ReaderUiStationRun.ReadOneCard(output, 7);

                Assert.Equal(1, reader.CardReadCount);
                string[] lines = File.ReadAllLines(file).Where(line => line.Length > 0).ToArray();
                Assert.Equal(2, lines.Length);
                Assert.StartsWith("No;Read on;SIID;Start no;", lines[0].TrimStart('\uFEFF'));
                string[] fields = lines[1].Split(';');
                Assert.Equal("\"1\"", fields[0]);
                Assert.Equal("\"2001234\"", fields[2]);
                Assert.Equal("\" 10:00:00\"", fields[15]);   // start time
                Assert.Equal("\" 10:20:00\"", fields[21]);   // finish time
                // the number of control punches, then code number, day and time of each
                Assert.Equal("\"2\"", fields[44]);
                Assert.Equal(new[] { "31", "32" }, new[] { fields[45], fields[48] });
                Assert.Equal(" 10:09:12", fields[50]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ClosingWithNoInputDeviceStillClosesTheOutput()
        {
            string file = Path.Combine(Path.GetTempPath(), "readerui-" + Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                var reader = new Reader { OutputDevice = new ReaderDeviceInfo(ReaderDeviceType.Textfile, string.Empty) { FilePath = file, ListFormat = ListFormat.SiConfigReadout } };
                Assert.True(reader.OpenOutputDevice());

                Assert.False(reader.CloseDevices(true));
                Assert.False(reader.OutputDeviceIsOpen);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
