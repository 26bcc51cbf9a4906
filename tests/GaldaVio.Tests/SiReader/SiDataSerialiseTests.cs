using System;
using System.IO;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Base.SiData;
using GaldaVio.Constants;
using Xunit;

namespace GaldaVioTests
{
    /// <summary>
    /// Downloads and punches written as SI data XML (download log, serialise/deserialise views,
    /// printout station backups) and read back, checked against the shipped SiData.xsd.
    /// </summary>
    public class SiDataSerialiseTests
    {
        /// <summary>
        /// Three punches, each carrying a different shape the XML must hold. The start punch has a
        /// weekday and week counter. The control punch has a sub-second time and a visited order.
        /// The read punch has a calendar date plus SIAC voltage, battery date and serial number.
        /// </summary>
        private static DownloadData SampleDownload()
        {
            var download = new DownloadData(8001234, PunchDataStatus.Electronic);
            download.AddPunch(new PunchData(8001234, new PunchDateTime(new TimeSpan(10, 0, 0), System.DayOfWeek.Friday, 1), StationMode.Start));
            // TimeSpan(0, 10, 10, 0, 500) is 10:10:00.500. The 500 ms fraction is checked after
            // the round trip, so the writer must keep milliseconds.
            download.AddPunch(new PunchData(8001234, new PunchDateTime(new TimeSpan(0, 10, 10, 0, 500), System.DayOfWeek.Friday, 1), 31, StationMode.Control, 1));
            var read = new PunchData(8001234, new PunchDateTime(new TimeSpan(10, 30, 0), new Date(2024, 5, 17)), 2, StationMode.ReadSiCards);
            read.SiacVoltage = 3.01;
            read.SiacBatteryDate = new Date(2022, 1, 31);
            read.SerialNumber = 1000000;
            download.AddPunch(read);
            return download;
        }

        [Fact]
        public void ADownloadRoundTripsThroughXmlAndMatchesTheSchema()
        {
            string xml = XDownloadData.SerialiseDownload(SampleDownload());
            // Modes and statuses are written under their own names, whatever other names share
            // their values.
            Assert.Contains("XPunchStationMode=\"Control\"", xml);
            Assert.Contains("XPunchStationMode=\"ReadSiCards\"", xml);
            Assert.Contains("XDownloadStatus=\"Electronic\"", xml);

            // Errors must be empty, so the XML the writer emits has to pass SiData.xsd as written.
            var result = XmlSerialisationHelper.DeserialiseWithErrors<XDownloadData>(xml, "SiData.xsd");
            Assert.Empty(result.Errors);
            XDownloadData back = result.Config;
            Assert.Equal(8001234, back.CardNumber);
            Assert.Equal(PunchDataStatus.Electronic, back.DownloadStatus);

            IPunchData[] punches = back.AllPunches;
            Assert.Equal(3, punches.Length);
            Assert.Equal(StationMode.Start, punches[0].PunchStationMode);
            Assert.Equal(System.DayOfWeek.Friday, punches[0].PunchDateTime.Day);
            Assert.Equal(1, punches[0].PunchDateTime.WeekCounter);
            Assert.Equal(31, punches[1].ControlCode);
            Assert.Equal(new TimeSpan(0, 10, 10, 0, 500), punches[1].PunchDateTime.TimeOfDay);
            Assert.Equal(1, punches[1].VisitedOrder);
            Assert.Equal(new Date(2024, 5, 17), punches[2].PunchDateTime.Date);
            Assert.Equal(3.01, punches[2].SiacVoltage);
            Assert.Equal(new Date(2022, 1, 31), punches[2].SiacBatteryDate);
            Assert.Equal(1000000, punches[2].SerialNumber);
            // Every punch read back must refer to the download it was read into, not to the object
            // SampleDownload built.
            Assert.All(punches, p => Assert.Same(back, p.DownloadData));
        }

        [Fact]
        public void DownloadsAndLoosePunchesRoundTripTogether()
        {
            var loose = new PunchData(4660, new PunchDateTime(new TimeSpan(11, 0, 0)), 45, StationMode.Control);
            loose.PunchStatus = PunchDataStatus.Manual;
            var writer = new StringWriter();
            XDownloadData.SerialiseData(writer, new IDownloadData[] { SampleDownload() }, new IPunchData[] { loose });

            XDownloadData[] downloads;
            XPunchData[] punches;
            XDownloadData.DeserialiseData(new StringReader(writer.ToString()), out downloads, out punches);

            Assert.Single(downloads);
            Assert.Equal(3, downloads[0].AllPunches.Length);
            XPunchData punch = Assert.Single(punches);
            Assert.Equal(4660, punch.CardNumber);
            Assert.Equal(45, punch.ControlCode);
            Assert.Equal(PunchDataStatus.Manual, punch.PunchStatus);
            // This punch was built from a time of day only, with no weekday or date, and it comes
            // back at twelve-hour resolution.
            Assert.Equal(GaldaVio.SiReader.PunchDataResolution.TwelveHr, punch.PunchDateTime.Resolution);
            // The combined file of downloads and loose punches is checked as an XSiData document,
            // not as XDownloadData.
            Assert.Empty(XmlSerialisationHelper.DeserialiseWithErrors<XSiData>(writer.ToString(), "SiData.xsd").Errors);
        }

        [Fact]
        public void PrintoutStationBackupKeepsItsMassStartTime()
        {
            var writer = new StringWriter();
            var massStart = new PunchDateTime(new TimeSpan(9, 30, 0), System.DayOfWeek.Sunday, 2);
            XDownloadData.SerialisePrintoutStationBackup(writer, massStart, new IDownloadData[] { SampleDownload() });

            PunchDateTime readMassStart = null;
            XDownloadData[] downloads = null;
            // Both ref arguments start null and must be filled by the reader.
            XDownloadData.DeserialisePrintoutStationBackup(new StringReader(writer.ToString()), ref readMassStart, ref downloads);

            // The mass start keeps its weekday and its week counter of 2, not only its time.
            Assert.Equal(massStart, readMassStart);
            Assert.Equal(2, readMassStart.WeekCounter);
            Assert.Single(downloads);
            Assert.Equal(8001234, downloads[0].CardNumber);
        }
    }
}
