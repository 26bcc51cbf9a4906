// The schemas and IOF sample files that the code loads by name. The Schema buttons of the XML
// editors and the sample-file actions of the IOF views (SiTiming.IofXmlSchemaActions) write them through
// SaveEmbeddedResource, and DataFieldXml validates the stored settings against them. The database tests run on the
// SQL Server stand-in (PostgreSQL, role galdavio/galdavio as .ci/start-servers makes it); the event row is a save the
// licence check guards, so LicenceCheckedRows writes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVioTests;
using Xunit;

namespace GaldaVio.Tests.SiTimingBase
{
    [Collection("Database")]
    public class SchemaResourceTests : IDisposable
    {
        private class TestApplication : GaldaVio.Base.Application
        {
            public override string Name { get { return "SiTiming"; } }
            protected override void LogException(Exception e, bool vocal) { throw e; }
        }

        // Each name an XmlEditor's Schema button, a DataFieldXml or an IofXmlSchemaActions action asks for.
        private static readonly string[] Names =
        {
            "BibNumberTypeConfig.xsd", "CategoryTypeConfig.xsd", "CertificateLayout.xsd", "ClassGroupConfig.xsd",
            "ClassRequirementsConfig.xsd", "ClubTypeConfig.xsd", "CombinedEventClassConfig.xsd",
            "CombinedEventStartCalculatorConfig.xsd", "ComplexScoringConfig.xsd", "ControlMasterConfig.xsd", "CourseConfig.xsd",
            "CourseControlConfig.xsd", "CourseVariantConfig.xsd", "CustomFieldsConfig.xsd", "DisqReasonConfig.xsd",
            "EligibilityConfig.xsd", "EventConfig.xsd", "HandicapTypeConfig.xsd", "HTMLExportConfig.xsd", "InterClubConfig.xsd",
            "ManualValue.xsd", "Measurements.xsd", "MembershipTypeConfig.xsd", "NameStyleConfig.xsd", "RelayClassConfig.xsd",
            "Replication.xsd", "SeriesResultCalculatorConfig.xsd", "SiData.xsd", "SkinLinks.xsd", "SocialMedia.xsd",
            "StartTimeAllocatorConfig.xsd", "TimeOffsetConfig.xsd",
            "IOF.xsd", "IOFdata.dtd", "IOFData.xsd", "IOFdata_OCAD.dtd"
        };

        private readonly string folder = Path.Combine(Path.GetTempPath(), "SchemaResourceTests_" + Guid.NewGuid().ToString("N"));
        private readonly string databaseName = "SiTimingTest_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private ConnectionString connectionString;
        private SiTimingDatabase database;

        public SchemaResourceTests()
        {
            Directory.CreateDirectory(folder);
            // The resources are looked up in the loaded assemblies: those of the model and the data layer.
            Assert.NotNull(typeof(CombinedEvent).Assembly);
            Assert.NotNull(typeof(ReplicationQueue).Assembly);
        }

        public void Dispose()
        {
            if (database != null)
            {
                if (database.IsOpen)
                    database.Close();
                Database.DropDatabase(connectionString);
            }
            Directory.Delete(folder, true);
        }

        private void OpenNewDatabase()
        {
            connectionString = new ConnectionString("server=127.0.0.1,5432;database=" + databaseName + ";uid=galdavio;pwd=galdavio");
            database = new SiTimingDatabase(false);
            database.Open(connectionString);
            Assert.Null(Database.CreateDatabase(connectionString));
            Assert.True(database.Open(connectionString).HasOpened);
            Exception failure = null;
            database.RunTransaction(database.MakeDatabaseUpToDate, null, e => failure = e);
            Assert.Null(failure);
        }

        /// <summary>The add-event job's combined event of this template, with no days (an event row is licence-checked).</summary>
        private CombinedEvent CreateCombinedEvent(EventTemplateHelper.EventType eventType, string countryCode)
        {
            CombinedEvent created = null;
            Exception failure = null;
            EventTemplateHelper.CreateCombinedEvent(database, eventType.ToString(), false, new EventTemplateHelper.EventDetails[0],
                new EventTemplateHelper.TemplateDetails(eventType, EventTemplateHelper.CardTypesAllowed.All, 0, countryCode: countryCode),
                (combinedEvent, messages) => created = combinedEvent, e => failure = e);
            Assert.Null(failure);
            return created;
        }

        private string Save(string name)
        {
            string file = Path.Combine(folder, name);
            Application.SaveEmbeddedResource(name, file);
            return file;
        }

        private static string[] ValidateAgainstSchema(string xml, string schemaFile)
        {
            List<string> errors = new List<string>();
            XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add(null, schemaFile);
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationEventHandler += (sender, e) => errors.Add(e.Message);
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                while (reader.Read()) { }
            return errors.ToArray();
        }

        private static string[] ValidateAgainstDtd(XmlDocument document, string dtdFile)
        {
            List<string> errors = new List<string>();
            string xml = "<!DOCTYPE " + document.DocumentElement.Name + " SYSTEM \"" + new Uri(dtdFile).AbsoluteUri + "\">" + document.DocumentElement.OuterXml;
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, ValidationType = ValidationType.DTD, XmlResolver = new XmlUrlResolver() };
            settings.ValidationEventHandler += (sender, e) => errors.Add(e.Message);
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                while (reader.Read()) { }
            return errors.ToArray();
        }

        [Fact]
        public void EachSchemaAndSampleFileTheActionsOfferIsWrittenAndReadsAsASchemaOrDtd()
        {
            foreach (string name in Names)
            {
                string file = Save(name);
                Assert.True(new FileInfo(file).Length > 0, name);
                if (name.EndsWith(".xsd"))
                {
                    XmlSchemaSet set = new XmlSchemaSet();
                    set.Add(null, file);
                    set.Compile();
                    Assert.NotEmpty(set.GlobalElements.Names.Cast<XmlQualifiedName>());
                }
                else
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml("<CourseData />");
                    Assert.Empty(ValidateAgainstDtd(document, file));
                }
            }
        }

        [Fact]
        public void SettingsTheAddEventJobSavesReadBackThroughTheirSchemasAndOthersAreRefused()
        {
            OpenNewDatabase();
            foreach (EventTemplateHelper.EventType eventType in Enum.GetValues(typeof(EventTemplateHelper.EventType)))
            {
                CombinedEvent saved = CreateCombinedEvent(eventType, "SCO");
                CombinedEvent read = CombinedEvent.GetById(database, saved.ID);
                // A setting that fails its schema is read as null (DataFieldXml keeps only its text).
                Assert.Equal(XmlSerialisationHelper.Serialise(saved.NameStyleConfig), XmlSerialisationHelper.Serialise(read.NameStyleConfig));
                Assert.NotNull(read.NameStyleConfig);
                Assert.Equal(XmlSerialisationHelper.Serialise(saved.ClubType), XmlSerialisationHelper.Serialise(read.ClubType));
                Assert.Equal(XmlSerialisationHelper.Serialise(saved.BibNumberTypeEntry), XmlSerialisationHelper.Serialise(read.BibNumberTypeEntry));
                Assert.Equal(saved.MembershipTypes.Select(XmlSerialisationHelper.Serialise), read.MembershipTypes.Select(XmlSerialisationHelper.Serialise));
                Assert.Equal(saved.CategoryTypeConfigRaw, read.CategoryTypeConfigRaw);
                Assert.Equal(saved.CategoryType == null, read.CategoryType == null);
            }
            CombinedEvent orienteering = CombinedEvent.GetAll(database).Single(combinedEvent => combinedEvent.Name == "Orienteering");
            Assert.NotNull(orienteering.ClubType);
            Assert.NotNull(orienteering.CategoryType);
            Assert.Equal(2, orienteering.MembershipTypes.Length);

            // Validation happens: an attribute the classes don't have is ignored by the serialiser but refused by the schema.
            orienteering.ClassConfigRaw = "<CombinedEventClassConfig><Events><Event EventNumber=\"1\" TitleOverride=\"Day 1\" /></Events></CombinedEventClassConfig>";
            Assert.Empty(orienteering.ClassConfigErrors);
            Assert.Equal("Day 1", orienteering.ClassConfig.Events.Event.Single().TitleOverride);
            orienteering.ClassConfigRaw = "<CombinedEventClassConfig><Events><Event EventNumber=\"1\" Colour=\"red\" /></Events></CombinedEventClassConfig>";
            Assert.NotEmpty(orienteering.ClassConfigErrors);
            Assert.Null(orienteering.ClassConfig);
        }

        private const string CourseData203 =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CourseData><IOFVersion version=\"2.0.3\" />" +
            "<StartPoint><StartPointCode>S1</StartPointCode></StartPoint>" +
            "<Control><ControlCode>31</ControlCode><TextDescription>Knoll</TextDescription><MapPosition x=\"10.5\" y=\"20.5\" /></Control>" +
            "<Control><ControlCode>32</ControlCode></Control>" +
            "<FinishPoint><FinishPointCode>F1</FinishPointCode></FinishPoint>" +
            "<Course><CourseName>Short</CourseName><CourseId>1</CourseId><ClassShortName>M21</ClassShortName>" +
            "<CourseVariation><CourseVariationId>0</CourseVariationId><CourseLength unit=\"Metres\">2500</CourseLength>" +
            "<CourseClimb>40</CourseClimb><StartPointCode>S1</StartPointCode>" +
            "<CourseControl><ControlCode>31</ControlCode></CourseControl><CourseControl><ControlCode>32</ControlCode></CourseControl>" +
            "<FinishPointCode>F1</FinishPointCode></CourseVariation></Course></CourseData>";

        private const string EntryList203 =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EntryList><IOFVersion version=\"2.0.3\" />" +
            "<ClubEntry><Club><ClubId /><ShortName>FR</ShortName><CountryId value=\"GBR\" /></Club>" +
            "<Entry nonCompetitor=\"N\"><Person sex=\"M\"><PersonName><Family>Smith</Family><Given>Adam</Given></PersonName>" +
            "<BirthDate><Date>1980-05-06</Date></BirthDate></Person>" +
            "<CCard><CCardId>2001001</CCardId><PunchingUnitType value=\"SI\" /></CCard>" +
            "<EntryClass><ClassShortName>M21</ClassShortName></EntryClass><EntryDate><Date /></EntryDate></Entry>" +
            "</ClubEntry></EntryList>";

        [Fact]
        public void TheIof203FilesHoldWhatTheImportReadsAndTheExportWrites()
        {
            OpenNewDatabase();
            CombinedEvent combinedEvent = CreateCombinedEvent(EventTemplateHelper.EventType.Orienteering, "ENG");
            LicenceCheckedRows.InsertEvent(databaseName, combinedEvent.ID, "Club Night", new DateTime(2025, 5, 10), MaxDuration._12h);
            Event eventObj = CombinedEvent.GetById(database, combinedEvent.ID).Events.Single();

            string schema = Save("IOFData.xsd"), dtd = Save("IOFdata.dtd"), ocadDtd = Save("IOFdata_OCAD.dtd");
            string file = Path.Combine(folder, "import.xml");
            foreach (string xml in new[] { CourseData203, EntryList203 })
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(xml);
                Assert.Empty(ValidateAgainstSchema(xml, schema));
                Assert.Empty(ValidateAgainstDtd(document, dtd));
            }

            File.WriteAllText(file, CourseData203);
            Assert.Empty(IofXmlImportExport.ImportCourseData(new TestApplication(), eventObj, file, IofXmlImportExport.ClassesImport.ImportFromFile,
                IofXmlImportExport.CoursePlanningSoftware.PurplePen, new[] { TimePrecedenceHelper.CreatePunchingPrecedence() }).Errors);
            File.WriteAllText(file, EntryList203);
            Assert.Empty(IofXmlImportExport.ImportEntryListIndividual(new TestApplication(), new EntryEventKey(eventObj, 1), file,
                new EntriesImportModeExtended(EntriesImportMode.AddAll, true)).Errors);

            IofXmlImportExport.XmlWithProcessingResult export = IofXmlImportExport.ExportEntryList(new TestApplication(), eventObj,
                IofXmlImportExport.Version.TwoPointZeroPointThree, eventObj.CombinedEvent.MembershipTypes, Class.GetClassesForEvent(eventObj),
                new RelayClass[0], false, false, false);
            Assert.Empty(export.Result.Errors);
            Assert.Equal("IOFData.xsd", export.Xml.DocumentElement.GetAttribute("noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));
            Assert.Equal("Smith", export.Xml.SelectSingleNode("/EntryList/ClubEntry[Club/ShortName='FR']/Entry/Person/PersonName/Family").InnerText);
            Assert.Equal("2001001", export.Xml.SelectSingleNode("//Entry/CCard/CCardId").InnerText);
            Assert.Empty(ValidateAgainstSchema(export.Xml.OuterXml, schema));
            Assert.Empty(ValidateAgainstDtd(export.Xml, dtd));

            // The schema is no empty shell: an element the 2.0.3 files don't have is refused.
            Assert.NotEmpty(ValidateAgainstSchema(EntryList203.Replace("<EntryDate>", "<EntryFee /><EntryDate>"), schema));
            // OCAD's course data adds a course control's score settings.
            XmlDocument ocad = new XmlDocument();
            ocad.LoadXml(CourseData203.Replace("<CourseControl>", "<CourseControl scorePoints=\"10\"><ScoreOPoints>10</ScoreOPoints>"));
            Assert.NotEmpty(ValidateAgainstDtd(ocad, dtd));
            Assert.Empty(ValidateAgainstDtd(ocad, ocadDtd));
        }
    }
}
