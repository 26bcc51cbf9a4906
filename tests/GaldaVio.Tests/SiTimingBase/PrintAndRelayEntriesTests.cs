// 015 SiTimingBase: jobs of the 015 model that were put right, on a database set up as the
// views' harness does (SiTimingViews/Harness.cs): a certificate of an entry with no class, the recent marks of a
// control with no stations, the entries of a relay team whose class mixes shared and own legs, the IOF XML 3.0
// relay entry list import.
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

        /// <summary>
        /// A team added to a relay class whose legs 1 and 2 share entry 1 and whose leg 3 has no entry number:
        /// the class counts two entries, and each entry the team is given runs the legs the class lists for it.
        /// </summary>
        [Fact]
        public void ATeamOfAClassMixingSharedAndOwnLegsGetsOneEntryForEachEntryTheClassLists()
        {
            Event eventObj = h.CreateEvent("Relay", isRelay: true);
            RelayClass relayClass = new RelayClass(eventObj);
            h.Run(t =>
            {
                relayClass.Name = "Mixed";
                relayClass.SetLegsConfig(new[] { new RelayLegConfig { LegNumber = 1, EntryNumber = 1 }, new RelayLegConfig { LegNumber = 2, EntryNumber = 1 },
                    new RelayLegConfig { LegNumber = 3 } });
                relayClass.Save(t, false, false);
            });
            RelayTeam team = new RelayTeam(relayClass);
            h.Run(t =>
            {
                team.TeamNumber = 1;
                team.Save(t, false, false);
                team.CreateOrRemoveEntriesForNumLegs(t);
            });

            RelayClass loadedClass = RelayClass.GetById(eventObj, relayClass.ID);
            RelayTeam loaded = RelayTeam.GetTeamByClassAndTeamNumber(loadedClass, 1);
            Func<RelayClass.LegAndParallelNumber[], string> legs = slots => string.Join(" ", slots.Select(slot => slot.LegNumber + "." + slot.ParallelNumber));
            Assert.Equal(2, loadedClass.NumEntryMasters);
            Assert.Equal(new[] { "1.1 2.1", "3.1" }, Enumerable.Range(1, 2).Select(entry => legs(loadedClass.LegAndParallelNumbersForEntryMaster(entry))).ToArray());
            Assert.Equal(new[] { "1.1 2.1", "3.1" }, Enumerable.Range(1, 2).Select(entry => legs(loaded.AllEntryEvents
                .Where(entryEvent => entryEvent.Entry.ID == loaded.GetEntryMaster(entry).ID).Select(entryEvent => entryEvent.RelayLegAndParallelNumber).ToArray())).ToArray());
        }

        /// <summary>
        /// An IOF XML 3.0 relay entry list (IofXmlImportEntryListRelayView's job) with one team of two runners, each
        /// with a card, on an event with one team of two legs: the team takes the file's name and club, and each leg
        /// its runner's name and card.
        /// </summary>
        [Fact]
        public void AnIof30RelayTeamEntryGivesItsNameClubRunnersAndCardsToTheTeam()
        {
            Event eventObj = h.CreateEvent("Relay", isRelay: true, configure: combinedEvent => combinedEvent.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("Club", false, null, true));
            RelayClass relayClass = new RelayClass(eventObj);
            h.Run(t =>
            {
                relayClass.Name = "Open";
                relayClass.SetLegsConfig(new[] { new RelayLegConfig { LegNumber = 1 }, new RelayLegConfig { LegNumber = 2 } });
                relayClass.Save(t, false, false);
            });
            RelayTeam team = new RelayTeam(relayClass);
            h.Run(t =>
            {
                team.TeamNumber = 1;
                team.Save(t, false, false);
                team.CreateOrRemoveEntriesForNumLegs(t);
            });
            string file = Path.Combine(Path.GetTempPath(), "relay_entries_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<EntryList xmlns=\"http://www.orienteering.org/datastandard/3.0\" iofVersion=\"3.0\" creator=\"test\"><Event><Name>Relay</Name></Event>" +
                "<TeamEntry><Name>Falcons 1</Name><Organisation><Name>FAL</Name></Organisation>" +
                "<TeamEntryPerson><Person><Name><Family>Lee</Family><Given>Ann</Given></Name></Person><Leg>1</Leg><ControlCard punchingSystem=\"SI\">2001001</ControlCard></TeamEntryPerson>" +
                "<TeamEntryPerson><Person><Name><Family>Shaw</Family><Given>Bob</Given></Name></Person><Leg>2</Leg><ControlCard punchingSystem=\"SI\">2001002</ControlCard></TeamEntryPerson>" +
                "<Class><Name>Open</Name></Class></TeamEntry></EntryList>");
            ProcessingResultWithCount result;
            try
            {
                result = IofXmlImportExport.ImportEntryListRelay(new TestApplication(), eventObj, file);
            }
            finally
            {
                File.Delete(file);
            }

            Assert.Empty(result.Errors);
            RelayTeam loaded = RelayTeam.GetTeamByClassAndTeamNumber(RelayClass.GetById(eventObj, relayClass.ID), 1);
            Assert.Equal("Falcons 1", loaded.TeamName);
            Assert.Equal("FAL", loaded.Club);
            Assert.Equal(new[] { "Ann Lee", "Bob Shaw" }, loaded.AllEntryEvents.Select(entryEvent => entryEvent.Entry.NameForDisplay).ToArray());
            Assert.Equal(new[] { 2001001, 2001002 }, loaded.AllEntryEvents.Select(entryEvent => entryEvent.SiCards.Single().CardNumber).ToArray());
        }
    }
}
