// 015 SiTimingBase (issue 34): jobs of the 015 model that the mends put right, on a database set up as the
// views' harness does (SiTimingViews/Harness.cs): a certificate of an entry with no class, the recent marks of a
// control with no stations, the entries of a relay team whose class mixes shared and own legs.
using System;
using System.IO;
using System.Linq;
using System.Text;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.RelayClassConfig;
using GaldaVioTests.SiTimingViews;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace GaldaVio.Tests.SiTimingBase
{
    [Collection("Database")]
    public class PrintAndRelayEntriesTests : IDisposable
    {
        private class TestApplication : GaldaVio.Base.Application
        {
            public override string Name { get { return "SiTimingTest"; } }
            protected override void LogException(Exception e, bool vocal) { throw e; }
        }

        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        /// <summary>A runner of a timed course with card 1001, read out after 30 minutes.</summary>
        private EntryEvent RunnerWithResult(Event eventObj)
        {
            h.AddDownloadControl(eventObj);
            ControlMaster[] masters = { h.AddControlMaster(eventObj, 1, StationMode.Start), h.AddControlMaster(eventObj, 31), h.AddControlMaster(eventObj, 2, StationMode.Finish) };
            Class classObj = h.AddCourse(eventObj, "Short");
            CourseVariant variant = Course.GetById(eventObj, classObj.Course.ID).Variants[0];
            h.AddCourseControl(variant, masters[0], 0);
            h.AddCourseControl(variant, masters[1], 1);
            h.AddCourseControl(variant, masters[2], 1000);
            EntryEvent runner = h.AddEntry(eventObj, Class.GetById(eventObj, classObj.ID), "Ann", "Lee", 1001);
            h.AddReadout(runner, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 10),
                SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 30), SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 10, 40));
            return EntryEvent.GetById(eventObj, runner.ID);
        }

        /// <summary>
        /// A certificate with a name and a time item for an entry that has result data but no class (PDF, as the
        /// entry's Print Certificate does): it is printed with the name, and the time, which only a timed course
        /// shows, is left out.
        /// </summary>
        [Fact]
        public void ACertificateOfAnEntryWithResultDataButNoClassIsPrintedWithoutTheTime()
        {
            Event eventObj = h.CreateEvent("Certificates");
            EntryEvent entry = RunnerWithResult(eventObj);
            Assert.True(entry.GotResultData);
            Assert.Equal(TimeSpan.FromMinutes(30), entry.Result.TotalTime);
            entry.Event.CertificateLayoutRaw = "<CertificateLayout>" +
                "<CertificateItem X=\"20\" Y=\"20\" Font=\"Arial\" Size=\"20\"><CertificateItemName /></CertificateItem>" +
                "<CertificateItem X=\"20\" Y=\"40\" Font=\"Arial\" Size=\"20\"><CertificateItemTime /></CertificateItem>" +
                "</CertificateLayout>";
            entry.Class = null;

            StringBuilder content = new StringBuilder();
            using (MemoryStream pdf = new MemoryStream())
            {
                PrintCertificateEvent.PDF(new TestApplication(), pdf, entry);
                pdf.Position = 0;
                using (PdfDocument document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(1, document.PageCount);
                    PdfPage page = document.Pages[0];
                    for (int i = 0; i < page.Contents.Elements.Count; i++)
                        content.Append(Encoding.ASCII.GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue));
                }
            }
            Assert.Contains("(Ann Lee)", content.ToString());
            Assert.DoesNotContain("(00:30:00)", content.ToString());
        }

        /// <summary>
        /// The recent marks of a control whose station list is empty (the recent punches scoreboard's query),
        /// on an event with a read-out card: none belongs to it.
        /// </summary>
        [Fact]
        public void AControlWithNoStationsHasNoRecentMarks()
        {
            Event eventObj = h.CreateEvent("Marks");
            RunnerWithResult(eventObj);
            ControlMaster noStations = null;
            h.Run(t =>
            {
                noStations = new ControlMaster(eventObj, false);
                noStations.PublishedCode = "50";
                noStations.Save(t);
            });

            Assert.Empty(PunchBase.GetTimeBandRecent(noStations, TimeSpan.Zero, true));
        }
    }
}
