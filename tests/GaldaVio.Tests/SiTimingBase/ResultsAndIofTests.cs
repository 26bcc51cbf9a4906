// 015 SiTimingBase: the result jobs on a real SiTiming database (SQL Server stand-in -> PostgreSQL,
// role galdavio/galdavio as .ci/start-servers makes it): courses and classes imported from IOF XML 3.0 course data,
// entries imported from an IOF XML 3.0 entry list, card readouts stored and allocated as the download job does,
// then each course's result (time, score, laps), class positions with ties and time behind, the IOF XML 3.0
// result list, and the result of a readout that has no entry.
// The event row and the punch rows are saves that the licence check guards; the test writes them with
// LicenceCheckedRows, loads them back through the model, and does everything else through the code's own jobs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.NameStyleConfig;
using GaldaVioTests;
using Xunit;

namespace GaldaVio.Tests.SiTimingBase
{
    [Collection("Database")]
    public class ResultsAndIofTests : IDisposable
    {
        private class TestApplication : GaldaVio.Base.Application
        {
            public override string Name { get { return "SiTiming"; } }
            protected override void LogException(Exception e, bool vocal) { throw e; }
        }

        private const string CourseDataXml =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<CourseData xmlns=\"http://www.orienteering.org/datastandard/3.0\" iofVersion=\"3.0\" creator=\"test\">" +
            "<Event><Name>Club Night</Name></Event><RaceCourseData>" +
            "<Control type=\"Start\"><Id>S1</Id></Control><Control><Id>31</Id></Control><Control><Id>32</Id></Control>" +
            "<Control><Id>33</Id></Control><Control type=\"Finish\"><Id>F1</Id></Control>" +
            "<Course><Name>Short</Name><Length>2500</Length><Climb>40</Climb>" +
            "<CourseControl type=\"Start\"><Control>S1</Control></CourseControl>" +
            "<CourseControl type=\"Control\"><Control>31</Control></CourseControl>" +
            "<CourseControl type=\"Control\"><Control>32</Control></CourseControl>" +
            "<CourseControl type=\"Control\"><Control>33</Control></CourseControl>" +
            "<CourseControl type=\"Finish\"><Control>F1</Control></CourseControl></Course>" +
            "<Course><Name>Score</Name>" +
            "<CourseControl type=\"Start\"><Control>S1</Control></CourseControl>" +
            "<CourseControl type=\"Control\"><Control>31</Control><Score>10</Score></CourseControl>" +
            "<CourseControl type=\"Control\"><Control>32</Control><Score>20</Score></CourseControl>" +
            "<CourseControl type=\"Control\"><Control>33</Control><Score>30</Score></CourseControl>" +
            "<CourseControl type=\"Finish\"><Control>F1</Control></CourseControl></Course>" +
            "<ClassCourseAssignment><ClassName>M21</ClassName><CourseName>Short</CourseName></ClassCourseAssignment>" +
            "<ClassCourseAssignment><ClassName>Score</ClassName><CourseName>Score</CourseName></ClassCourseAssignment>" +
            "</RaceCourseData></CourseData>";

        private static string PersonEntry(string family, string given, string club, int card, string className)
        {
            return "<PersonEntry><Person sex=\"M\"><Name><Family>" + family + "</Family><Given>" + given + "</Given></Name></Person>" +
                (club == null ? "" : "<Organisation><Name>" + club + "</Name></Organisation>") +
                "<ControlCard punchingSystem=\"SI\">" + card + "</ControlCard><Class><Name>" + className + "</Name></Class></PersonEntry>";
        }

        private static readonly string EntryListXml =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<EntryList xmlns=\"http://www.orienteering.org/datastandard/3.0\" iofVersion=\"3.0\" creator=\"test\">" +
            "<Event><Name>Club Night</Name></Event>" +
            PersonEntry("Smith", "Adam", "FR", 2001001, "M21") +
            PersonEntry("Jones", "Bob", "FR", 2001002, "M21") +
            PersonEntry("Brown", "Carl", "SY", 2001003, "M21") +
            PersonEntry("Green", "Dan", "SY", 2001004, "M21") +
            PersonEntry("White", "Eve", null, 2001005, "Score") +
            PersonEntry("Black", "Fay", null, 2001006, "Score") +
            PersonEntry("Grey", "Gil", null, 2001007, "Laps") +
            PersonEntry("Blue", "Hal", null, 2001008, "Laps") +
            "</EntryList>";

        private static readonly Date Day = new Date(2025, 5, 10);

        private readonly string databaseName = "SiTimingTest_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly ConnectionString connectionString;
        private readonly SiTimingDatabase database = new SiTimingDatabase(false);
        private readonly string file = Path.GetTempFileName();
        private readonly Event eventObj;

        public ResultsAndIofTests()
        {
            connectionString = new ConnectionString("server=127.0.0.1,5432;database=" + databaseName + ";uid=galdavio;pwd=galdavio");
            database.Open(connectionString);
            Assert.Null(Database.CreateDatabase(connectionString));
            Assert.True(database.Open(connectionString).HasOpened);
            Exception failure = null;
            database.RunTransaction(database.MakeDatabaseUpToDate, null, e => failure = e);
            Assert.Null(failure);

            // An orienteering event with the settings the add-event job's template gives it: the combined event
            // through the model, the event row (its save is licence-checked) written directly, then loaded back.
            CombinedEvent combinedEvent = new CombinedEvent(database);
            combinedEvent.IsSingleEvent = true;
            combinedEvent.Name = "Club Night";
            combinedEvent.SetTimeFormats("MMM:SS", "MMM:SS");
            combinedEvent.NameStyleConfig = new NameStyleConfig { UseCompetitorNames = new NameStyleConfigUseCompetitorNames {
                CompetitorNameStyle = NameStyleType.CompetitorNameStyleStandard,
                EntryNameStyle = new[] { new EntryNameStyle { Type = EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames, Separator = "/" } } } };
            combinedEvent.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("Club", true, 7, true);
            combinedEvent.CardAllocation = CardAllocation.GetApplicable(1).First(allocation => allocation.OneOnly); // one card per competitor
            database.RunTransaction(transaction => combinedEvent.Save(transaction), null, e => failure = e);
            Assert.Null(failure);
            LicenceCheckedRows.Insert(databaseName, "Event", "ID", Guid.NewGuid(), "CombinedEventID", combinedEvent.ID, "CombinedEventOrder", 1, "Name", "Club Night",
                "Date", Day.ToDateTime(), "FinalForResults", 0, "ControlNamingModel", (int)ControlNamingModel.ControlNamingModelEnum.CodeOnly,
                "LazyPunching", 0, "AutoDownloadCourseMatch", 1, "AutoDownloadCardMatch", (int)CardMatchMode.Archive, "IsRelay", 0,
                "RelayResultsSortOrder", (int)RelayTeam.ResultsSort.TotalTimeOnly, "UseAllocatedStartTimes", 0, "MaxDuration", (int)MaxDuration._12h,
                "ActivityOptions", 0, "SplitsPrintOptions", (int)SplitsPrintOptions.None, "EnableForceValidResult", 0,
                "NumberDownloads", (int)NumberDownloads.One, "UseNonDownloadData", (int)UseNonDownloadData.No, "AllowCardReuse", 1,
                "ClosedOnline", 0, "IgnorePunchesNotFromThisEvent", 0, "ExternalSourceTimes", 0, "LiveEventSms", 0, "PunchWindow", 1000,
                "MaximumCoursesPerEntry", 1, "CardTypesAllowed", LicenceCheckedRows.AllCardTypes,
                "ResultsInclude", (int)ResultsInclude.ThosePresentAtAnyCourseControl, "EarliestPunchTime", 6 * 3600000);
            eventObj = CombinedEvent.GetById(database, combinedEvent.ID).Events.Single();

            // Courses, controls and classes from IOF XML 3.0 course data.
            File.WriteAllText(file, CourseDataXml);
            ProcessingResult courses = IofXmlImportExport.ImportCourseData(new TestApplication(), eventObj, file,
                IofXmlImportExport.ClassesImport.ImportFromFile, IofXmlImportExport.CoursePlanningSoftware.PurplePen,
                new[] { TimePrecedenceHelper.CreatePunchingPrecedence() });
            Assert.Empty(courses.Errors);

            // A laps course: start, control 31 run as often as the competitor likes, finish.
            database.RunTransaction(transaction =>
            {
                Course laps = new Course(eventObj);
                laps.Name = "Laps";
                laps.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Laps, false, false);
                CourseVariant variant = new CourseVariant(laps, false);
                CourseControl start = new CourseControl(variant, false);
                start.Number = 0;
                start.ControlMaster = Master("S1");
                start.TimePrecedence = new[] { TimePrecedenceHelper.CreatePunchingPrecedence() };
                CourseControl lap = new CourseControl(variant, false);
                lap.Number = 1;
                lap.ControlMaster = Master("31");
                lap.ControlType = ControlType.Optional | ControlType.Lap;
                CourseControl finish = new CourseControl(variant, false);
                finish.Number = 1000;
                finish.ControlMaster = Master("F1");
                laps.SaveAndVariants(transaction);
                Class lapsClass = new Class(eventObj);
                lapsClass.Course = laps;
                lapsClass.Name = "Laps";
                lapsClass.Save(transaction);
            }, null, e => failure = e);
            Assert.Null(failure);

            // Entries from an IOF XML 3.0 entry list.
            File.WriteAllText(file, EntryListXml);
            ProcessingResultWithCount entries = IofXmlImportExport.ImportEntryListIndividual(new TestApplication(), new EntryEventKey(eventObj, 1), file,
                new EntriesImportModeExtended(EntriesImportMode.AddAll, true));
            Assert.Empty(entries.Errors);

            // Card readouts (seconds after 10:00): start, controls, finish.
            const int T = 36000;
            Read(2001001, T, new[] { 31, 32, 33 }, new[] { T + 120, T + 300, T + 500 }, T + 600);      // 10:00
            Read(2001002, T + 60, new[] { 31, 32, 33 }, new[] { T + 200, T + 400, T + 560 }, T + 660); // 10:00, a tie
            Read(2001003, T + 120, new[] { 31, 32 }, new[] { T + 300, T + 700 }, T + 800);             // misses 33
            Read(2001004, T + 30, new[] { 31, 32, 33 }, new[] { T + 130, T + 330, T + 530 }, T + 700); // 11:10
            Read(2001005, T, new[] { 33, 31 }, new[] { T + 200, T + 400 }, T + 500);                   // 40 points
            Read(2001006, T, new[] { 32, 33, 31 }, new[] { T + 200, T + 400, T + 600 }, T + 700);      // 60 points
            Read(2001007, T, new[] { 31, 31, 31 }, new[] { T + 200, T + 400, T + 600 }, T + 700);      // 3 laps
            Read(2001008, T, new[] { 31, 31 }, new[] { T + 150, T + 300 }, T + 400);                   // 2 laps
        }

        public void Dispose()
        {
            if (database.IsOpen)
                database.Close();
            Database.DropDatabase(connectionString);
            File.Delete(file);
        }

        private ControlMaster Master(string publishedCode)
        {
            return eventObj.ControlMasters.Single(master => master.PublishedCode == publishedCode);
        }

        private static DownloadData Readout(int card, int start, int[] codes, int[] times, int finish)
        {
            DownloadData data = new DownloadData(card, PunchDataStatus.Electronic);
            data.AddPunch(Punch(card, null, StationMode.Start, start));
            for (int i = 0; i < codes.Length; i++)
                data.AddPunch(Punch(card, codes[i], StationMode.Control, times[i]));
            data.AddPunch(Punch(card, null, StationMode.Finish, finish));
            return data;
        }

        private static PunchData Punch(int card, int? code, StationMode mode, int secondsOfDay)
        {
            PunchData punch = new PunchData(card, new PunchDateTime(TimeSpan.FromSeconds(secondsOfDay), Day));
            punch.ControlCode = code;
            punch.PunchStationMode = mode;
            punch.PunchStatus = PunchDataStatus.Electronic;
            return punch;
        }

        /// <summary>
        /// As the download job stores a readout: the download, then its punches (licence-checked, so written
        /// directly with the values their save writes), then, on the download loaded back, the link to the
        /// entry's card, whose save recalculates the entry's result.
        /// </summary>
        private Download Read(int card, int start, int[] codes, int[] times, int finish)
        {
            Exception failure = null;
            Download read = new Download(eventObj, Readout(card, start, codes, times, finish));
            database.RunTransaction(transaction => read.Save(transaction), null, e => failure = e);
            Assert.Null(failure);
            LicenceCheckedRows.InsertPunches(databaseName, read);
            Download download = Download.GetById(eventObj, read.ID);
            database.RunTransaction(transaction =>
            {
                SiCard siCard = SiCardDownload.SiCardShouldBe(download);
                if (siCard != null)
                    new SiCardDownload(siCard, download).Save(transaction);
            }, null, e => failure = e);
            Assert.Null(failure);
            return download;
        }

        private EntryEvent[] Results(string className)
        {
            EntryEventResults results = EntryEvent.GetResults(Class.GetByName(eventObj, className));
            Assert.Empty(results.Errors);
            return results.ReturnValue;
        }

        private static EntryEvent Named(EntryEvent[] entries, string name)
        {
            return entries.Single(entry => entry.Entry.NameForDisplay == name);
        }

        [Fact]
        public void EachCourseIsCalculatedByItsResultMethod()
        {
            // Time: start to finish; a missed control disqualifies and names the control.
            EntryEvent[] m21 = Results("M21");
            Assert.Equal(TimeSpan.FromMinutes(10), Named(m21, "Adam Smith").Result.TotalTime);
            Assert.Equal(TimeSpan.FromSeconds(670), Named(m21, "Dan Green").Result.TotalTime);
            Assert.False(Named(m21, "Dan Green").Result.Disq);
            Assert.True(Named(m21, "Carl Brown").Result.Disq);
            Assert.Equal("m3", Named(m21, "Carl Brown").Result.DisqReason);

            // Score: the points of the controls visited, in any order; more points rank first.
            EntryEvent[] score = Results("Score");
            Assert.Equal(new[] { "Fay Black", "Eve White" }, score.Select(entry => entry.Entry.NameForDisplay).ToArray());
            Assert.Equal(60m, score[0].Result.FinalScore);
            Assert.Equal(40m, score[1].Result.FinalScore);
            Assert.False(score[1].Result.Disq);

            // Laps: each visit to the lap control is a lap; more laps rank first even when slower.
            EntryEvent[] laps = Results("Laps");
            Assert.Equal(new[] { "Gil Grey", "Hal Blue" }, laps.Select(entry => entry.Entry.NameForDisplay).ToArray());
            Assert.Equal(3m, laps[0].Result.LapsScore);
            Assert.Equal(2m, laps[1].Result.LapsScore);
            Assert.Equal(TimeSpan.FromMinutes(10), laps[0].Result.TotalTime);
        }

        [Fact]
        public void EqualTimesShareAPlaceTheNextIsPlacedAfterThemAndTimeBehindIsFromTheWinner()
        {
            EntryEvent[] m21 = Results("M21");

            Assert.Equal(new[] { "Adam Smith", "Bob Jones" }, m21.Take(2).Select(entry => entry.Entry.NameForDisplay).OrderBy(name => name).ToArray());
            Assert.Equal("=1", Named(m21, "Adam Smith").Position.ToString());
            Assert.Equal("=1", Named(m21, "Bob Jones").Position.ToString());
            Assert.Equal("Dan Green", m21[2].Entry.NameForDisplay);
            Assert.Equal("3", m21[2].Position.ToString());
            Assert.Equal(TimeSpan.Zero, Named(m21, "Bob Jones").TimeBehind.Time());
            Assert.Equal(TimeSpan.FromSeconds(70), m21[2].TimeBehind.Time());

            // A disqualified runner comes last, with no place and no time behind.
            Assert.Equal("Carl Brown", m21[3].Entry.NameForDisplay);
            Assert.Equal("", m21[3].Position == null ? "" : m21[3].Position.ToString());
            Assert.Null(m21[3].TimeBehind);
        }

        [Fact]
        public void ImportedEntriesComeBackInTheIofResultListWithTheirResults()
        {
            EntryEvent smith = Named(Results("M21"), "Adam Smith");
            Assert.Equal("FR", smith.Entry.Club);
            Assert.Equal(new[] { 2001001 }, smith.SiCards.Select(card => card.CardNumber).ToArray());

            eventObj.FinalForResults = true;
            IofXmlImportExport.XmlWithProcessingResult export = IofXmlImportExport.ExportResultList(new TestApplication(), eventObj,
                IofXmlImportExport.Version.ThreePointZero, eventObj.CombinedEvent.MembershipTypes, CompetitiveFlags.Results,
                Class.GetClassesForEvent(eventObj), new RelayClass[0], false, false, false, false);
            Assert.Empty(export.Result.Errors);

            // What the export writes reads back through the IOF 3.0 classes and schema.
            var read = XmlSerialisationHelper.DeserialiseWithErrors<GaldaVio.SiTimingBase.IOF.ResultList>(export.Xml.OuterXml, "IOF.xsd");
            Assert.Empty(read.Errors);

            XmlNamespaceManager ns = new XmlNamespaceManager(export.Xml.NameTable);
            ns.AddNamespace("i", "http://www.orienteering.org/datastandard/3.0");
            XmlNode m21 = export.Xml.SelectSingleNode("/i:ResultList/i:ClassResult[i:Class/i:Name='M21']", ns);
            Assert.Equal("Short", m21.SelectSingleNode("i:Course/i:Name", ns).InnerText);
            Assert.Equal("2500", m21.SelectSingleNode("i:Course/i:Length", ns).InnerText);
            XmlNodeList people = m21.SelectNodes("i:PersonResult", ns);
            Assert.Equal(4, people.Count);

            XmlNode adam = m21.SelectSingleNode("i:PersonResult[i:Person/i:Name/i:Given='Adam']", ns);
            Assert.Equal("Smith", adam.SelectSingleNode("i:Person/i:Name/i:Family", ns).InnerText);
            Assert.Equal("FR", adam.SelectSingleNode("i:Organisation/i:Name", ns).InnerText);
            Assert.Equal("2001001", adam.SelectSingleNode("i:Result/i:ControlCard", ns).InnerText);
            Assert.Equal("600", adam.SelectSingleNode("i:Result/i:Time", ns).InnerText);
            Assert.Equal("1", adam.SelectSingleNode("i:Result/i:Position", ns).InnerText);
            Assert.Equal("OK", adam.SelectSingleNode("i:Result/i:Status", ns).InnerText);
            Assert.Equal(new[] { "31", "32", "33" }, adam.SelectNodes("i:Result/i:SplitTime/i:ControlCode", ns).Cast<XmlNode>().Select(n => n.InnerText).ToArray());
            Assert.Equal("300", adam.SelectSingleNode("i:Result/i:SplitTime[i:ControlCode='32']/i:Time", ns).InnerText);

            XmlNode dan = m21.SelectSingleNode("i:PersonResult[i:Person/i:Name/i:Given='Dan']", ns);
            Assert.Equal("3", dan.SelectSingleNode("i:Result/i:Position", ns).InnerText);
            Assert.Equal("70", dan.SelectSingleNode("i:Result/i:TimeBehind", ns).InnerText);

            XmlNode carl = m21.SelectSingleNode("i:PersonResult[i:Person/i:Name/i:Given='Carl']", ns);
            Assert.Equal("MissingPunch", carl.SelectSingleNode("i:Result/i:Status", ns).InnerText);
            Assert.Null(carl.SelectSingleNode("i:Result/i:Position", ns));
            Assert.Equal("Missing", carl.SelectSingleNode("i:Result/i:SplitTime[i:ControlCode='33']/@status", ns).Value);
        }

        [Fact]
        public void AReadoutWithNoEntryIsMatchedToTheCourseItRanAndCalculated()
        {
            // A card no entry has: the stored readout is shown against the course its punches fit
            // best. Two visits to 31 fit the laps course fully and the others only by a third.
            const int T = 43200;
            Download download = Read(2009999, T, new[] { 31, 31 }, new[] { T + 100, T + 250 }, T + 480);
            Assert.Null(SiCardDownload.SiCardShouldBe(download));
            PendingEntryEvent pending = new PendingEntryEvent(download);

            Course course = CalculatedResult.MatchCourse(eventObj, pending);
            Assert.Equal("Laps", course.Name);

            CalculatedResult.ResultPublic result = CalculatedResult.CalculateResult(pending, course);
            Assert.Equal(100, result.MatchPercent);
            Assert.Equal(TimeSpan.FromSeconds(T), result.StartTime);
            Assert.Equal(new TimeSpan?[] { TimeSpan.FromSeconds(100), TimeSpan.FromSeconds(150) },
                result.StoredResult.Splits.Where(split => split.CourseControlNumber == 1).Select(split => split.Leg).ToArray());
            // On a laps course the total stops at the last lap, not at the finish.
            Assert.Equal(TimeSpan.FromSeconds(250), result.StoredResult.Splits.Single(split => split.CourseControlNumber == 1000).Total);
        }
    }
}
