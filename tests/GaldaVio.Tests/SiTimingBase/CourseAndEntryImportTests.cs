// SiTiming's course and entry file jobs on a real event database (SQL Server stand-in ->
// PostgreSQL, role galdavio/galdavio as .ci/start-servers makes it): the CSV course data export and import
// (ExportCsvCourseDataView's and ImportCsvCourseDataView's jobs), the card archive CSV import (ImportArchiveView's
// job) and the IOF XML 2.0.3 entry list import (IofXmlImportEntryListIndividualView's job). The event row is a
// save the licence check guards, so LicenceCheckedRows writes it; everything else goes through the model and the
// jobs' own code.
using System;
using System.IO;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.NameStyleConfig;
using GaldaVioTests;
using Xunit;

namespace GaldaVio.Tests.SiTimingBase
{
    [Collection("Database")]
    public class CourseAndEntryImportTests : IDisposable
    {
        private class TestApplication : GaldaVio.Base.Application
        {
            public override string Name { get { return "SiTiming"; } }
            protected override void LogException(Exception e, bool vocal) { throw e; }
        }

        // A course with a climb and no length, as course planning software writes one.
        private const string CourseDataXml =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<CourseData xmlns=\"http://www.orienteering.org/datastandard/3.0\" iofVersion=\"3.0\" creator=\"test\">" +
            "<Event><Name>Hill Race</Name></Event><RaceCourseData>" +
            "<Control type=\"Start\"><Id>S1</Id></Control><Control><Id>31</Id></Control><Control type=\"Finish\"><Id>F1</Id></Control>" +
            "<Course><Name>Hill</Name><Climb>120</Climb>" +
            "<CourseControl type=\"Start\"><Control>S1</Control></CourseControl>" +
            "<CourseControl type=\"Control\"><Control>31</Control></CourseControl>" +
            "<CourseControl type=\"Finish\"><Control>F1</Control></CourseControl></Course>" +
            "<ClassCourseAssignment><ClassName>Open</ClassName><CourseName>Hill</CourseName></ClassCourseAssignment>" +
            "</RaceCourseData></CourseData>";

        private readonly string databaseName = "SiTimingTest_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly ConnectionString connectionString;
        private readonly SiTimingDatabase database = new SiTimingDatabase(false);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CourseAndEntryImportTests_" + Guid.NewGuid().ToString("N"));
        private readonly Event eventObj;

        public CourseAndEntryImportTests()
        {
            connectionString = new ConnectionString("server=127.0.0.1,5432;database=" + databaseName + ";uid=galdavio;pwd=galdavio");
            Directory.CreateDirectory(folder);
            Assert.Null(Database.CreateDatabase(connectionString));
            Assert.True(database.Open(connectionString).HasOpened);
            Run(database.MakeDatabaseUpToDate);

            // An individual event whose competitors may each have several cards of their own.
            CombinedEvent combinedEvent = new CombinedEvent(database);
            combinedEvent.IsSingleEvent = true;
            combinedEvent.Name = "Hill Race";
            combinedEvent.SetTimeFormats("MMM:SS", "MMM:SS");
            combinedEvent.NameStyleConfig = new NameStyleConfig { UseCompetitorNames = new NameStyleConfigUseCompetitorNames {
                CompetitorNameStyle = NameStyleType.CompetitorNameStyleStandard,
                EntryNameStyle = new[] { new EntryNameStyle { Type = EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames, Separator = "/" } } } };
            combinedEvent.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("Club", false, null, true);
            combinedEvent.MaxNumberCompetitors = 1;
            combinedEvent.CardAllocation = CardAllocation.GetApplicable(1).Single(allocation => allocation.SpecificCompetitor && !allocation.OneOnly);
            Run(transaction => combinedEvent.Save(transaction));
            LicenceCheckedRows.InsertEvent(databaseName, combinedEvent.ID, "Hill Race", new DateTime(2025, 6, 7), MaxDuration._12h);
            eventObj = CombinedEvent.GetById(database, combinedEvent.ID).Events.Single();

            string file = Path.Combine(folder, "courses.xml");
            File.WriteAllText(file, CourseDataXml);
            Assert.Empty(IofXmlImportExport.ImportCourseData(new TestApplication(), eventObj, file,
                IofXmlImportExport.ClassesImport.ImportFromFile, IofXmlImportExport.CoursePlanningSoftware.PurplePen,
                new[] { TimePrecedenceHelper.CreatePunchingPrecedence() }).Errors);
        }

        public void Dispose()
        {
            if (database.IsOpen)
                database.Close();
            Database.DropDatabase(connectionString);
            Directory.Delete(folder, true);
        }

        private void Run(Database.TransactionDataChangesDelegate changes)
        {
            Exception failure = null;
            database.RunTransaction(changes, null, e => failure = e);
            Assert.Null(failure);
        }

        private string ExportCourses()
        {
            string file = Path.Combine(folder, "courses.csv");
            ImportExportCSVCourses.Export(eventObj).Save(file, CSV.DefaultFileDetails);
            return file;
        }

        private ProcessingResultWithCount ImportCourses(string file)
        {
            return ImportExportCSVCourses.Import(new TestApplication(), eventObj, CSV.CsvOrExcelDetails.CreateCsvDetails(file, CSV.DefaultFileDetails));
        }

        [Fact]
        public void ACourseClimbWithoutADistanceComesBackAsTheClimbFromTheCsvCourseData()
        {
            Assert.Equal("120 m", MeasurementsHelper.MeasurementToString(Course.GetByName(eventObj, "Hill").Climb));

            ProcessingResultWithCount result = ImportCourses(ExportCourses());

            Assert.Empty(result.Errors);
            Course hill = Course.GetByName(eventObj, "Hill");
            Assert.Null(hill.Distance);
            Assert.Equal("120 m", MeasurementsHelper.MeasurementToString(hill.Climb));
        }

        [Fact]
        public void StationsWrittenWithTheirFullModeNamesInAnyCaseAreReadFromTheCsvCourseData()
        {
            string file = ExportCourses();
            string exported = File.ReadAllText(file);
            File.WriteAllText(file, exported.Replace("\"STA\"", "\"start\"").Replace("\"31\",\"31\"", "\"31\",\"Control 31\"").Replace("\"FIN\"", "\"Finish\""));

            ProcessingResultWithCount result = ImportCourses(file);

            Assert.Empty(result.Errors);
            Assert.Equal(exported, File.ReadAllText(ExportCourses()));
        }

        [Fact]
        public void AStopControlIsMarkedInItsOwnColumnOfTheCsvCourseData()
        {
            ControlMaster finish = eventObj.ControlMasters.Single(master => master.PublishedCode == "F1");
            finish.StopControl = true;
            Run(finish.SaveAndCheckStopControl);

            CSV csv = ImportExportCSVCourses.Export(eventObj);

            int stopControl = Array.IndexOf(csv.Titles, "StopControl");
            Assert.Equal(new[] { "", "", "Y" }, csv.Rows.Select(row => row.Contents[stopControl] ?? "").ToArray());
        }

        [Fact]
        public void AnArchiveRowWithANonNumericCardLabelIsReportedAndEveryRowIsImported()
        {
            string file = Path.Combine(folder, "archive.csv");
            File.WriteAllLines(file, new[]
            {
                "Card,Label,Status,Name,Gender,DOB,MemberNo,Club,Country,Forename,Surname",
                "2001001,11,,,M,1980,,,GBR,Adam,Smith",
                "2001002,B7,,,F,1985,,,GBR,Beth,Jones",
                "2001003,13,,,M,1990,,,GBR,Carl,Brown",
            });

            ProcessingResultWithCount result = ImportExportCSVArchive.ImportArchive(new TestApplication(), database, null, null, file, CSV.DefaultFileDetails);

            Assert.Equal(new[] { "Row 3: Card label not a valid number: B7" }, result.Errors);
            Assert.Equal(3, CardArchive.RecordsInArchive(database));
            Assert.Equal(11, CardArchive.FindByCardNumber(database, 2001001).CardLabel);
            Assert.Null(CardArchive.FindByCardNumber(database, 2001002).CardLabel);
            Assert.Equal("Jones", CardArchive.FindByCardNumber(database, 2001002).ForenameSurname.Surname);
            Assert.Equal(13, CardArchive.FindByCardNumber(database, 2001003).CardLabel);
        }

        [Fact]
        public void AnIof203EntryWithTwoCardsGivesBothToItsCompetitor()
        {
            string file = Path.Combine(folder, "entries.xml");
            File.WriteAllText(file,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EntryList><IOFVersion version=\"2.0.3\" />" +
                "<ClubEntry><Club><ClubId /><ShortName>FR</ShortName><CountryId value=\"GBR\" /></Club>" +
                "<Entry nonCompetitor=\"N\"><Person sex=\"M\"><PersonName><Family>Smith</Family><Given>Adam</Given></PersonName></Person>" +
                "<CCard><CCardId>2001001</CCardId><PunchingUnitType value=\"SI\" /></CCard>" +
                "<CCard><CCardId>2001002</CCardId><PunchingUnitType value=\"SI\" /></CCard>" +
                "<EntryClass><ClassShortName>Open</ClassShortName></EntryClass><EntryDate><Date /></EntryDate></Entry>" +
                "</ClubEntry></EntryList>");

            ProcessingResultWithCount result = IofXmlImportExport.ImportEntryListIndividual(new TestApplication(), new EntryEventKey(eventObj, 1), file,
                new EntriesImportModeExtended(EntriesImportMode.AddAll, true));

            Assert.Empty(result.Errors);
            EntryEvent smith = EntryEvent.GetForEntryMaster(Entry.GetAllEntriesOnCombinedEvent(eventObj.CombinedEvent).Single(), eventObj).Single();
            Assert.Equal("Adam Smith", smith.Entry.NameForDisplay);
            Assert.Equal(new[] { 2001001, 2001002 }, smith.SiCards.Select(card => card.CardNumber).OrderBy(number => number).ToArray());
            Assert.All(smith.SiCards, card => Assert.Equal(smith.Entry.Competitors.Single().ID, card.Competitor.ID));
        }
    }
}
