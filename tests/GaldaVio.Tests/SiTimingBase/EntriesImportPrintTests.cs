using System;
using System.IO;
using System.Linq;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace GaldaVioTests
{
    /// <summary>
    /// SiTiming's entry jobs on an event written into the stand-in database (stubs/SqlServer on the PostgreSQL
    /// server that .ci/start-servers starts): the CSV entries import (ImportCsvEntriesView's job), the CSV
    /// entries export (ExportCsvEntriesView's job) and the entries list printed to a PDF (PrintEntriesView's
    /// job). Saving an event goes through the licence check (CheckDateForSave), so the event's row is written
    /// directly; the combined event, courses and classes are saved through the model, as the views do.
    /// </summary>
    [Collection("Database")]
    public class EntriesImportPrintTests : IDisposable
    {
        /// <summary>
        /// LogException rethrows, so an error an import would only log fails the test instead.
        /// </summary>
        private class TestApplication : GaldaVio.Base.Application
        {
            public override string Name { get { return "SiTimingTest"; } }
            protected override void LogException(Exception e, bool vocal) { throw e; }
        }

        /// <summary>
        /// A random name gives each test instance its own database, which Dispose drops.
        /// </summary>
        private readonly string databaseName = "GaldaVioTest_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly ConnectionString connectionString;
        private readonly SiTimingDatabase database = new SiTimingDatabase(false);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sitiming_" + Guid.NewGuid().ToString("N"));
        private readonly CombinedEvent combinedEvent;
        private readonly Event eventObj;

        public EntriesImportPrintTests()
        {
            connectionString = new ConnectionString("server=127.0.0.1,5432;database=" + databaseName + ";uid=galdavio;pwd=galdavio");
            Directory.CreateDirectory(folder);
            Assert.Null(Database.CreateDatabase(connectionString));
            Assert.True(database.Open(connectionString).HasOpened);
            Run(database.MakeDatabaseUpToDate);

            // An orienteering event as the event templates make one: names from forename and surname, one card
            // per competitor, numeric bib numbers, age classes as categories, clubs.
            CombinedEvent created = null;
            Run(t =>
            {
                created = new CombinedEvent(database);
                created.IsSingleEvent = true;
                created.Name = "Spring Cup";
                var nameStyle = new GaldaVio.SiTimingBase.NameStyleConfig.NameStyleConfig();
                nameStyle.UseCompetitorNames = new GaldaVio.SiTimingBase.NameStyleConfig.NameStyleConfigUseCompetitorNames();
                nameStyle.UseCompetitorNames.CompetitorNameStyle = NameStyleType.CompetitorNameStyleStandard;
                nameStyle.UseCompetitorNames.EntryNameStyle = new[] { new GaldaVio.SiTimingBase.NameStyleConfig.EntryNameStyle { Type = GaldaVio.SiTimingBase.NameStyleConfig.EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames, Separator = "/" } };
                created.NameStyleConfig = nameStyle;
                created.ClubType = ClubTypeConfigHelper.CreateClubTypeConfig("Club", false, null, true);
                created.CategoryTypeConfig = CategoryTypeConfigHelper.CreateOrienteeringConfig(false, true);
                created.SetTimeFormats("HH:MM:SS", "HH:MM:SS");
                created.MaxNumberCompetitors = 1;
                // Unlike the course import tests' event, this allocation is OneOnly: one card per
                // competitor.
                created.CardAllocation = CardAllocation.GetApplicable(1).Single(a => a.SpecificCompetitor && a.OneOnly);
                var bibNumberType = new GaldaVio.SiTimingBase.BibNumberTypeConfig.BibNumberTypeConfig();
                bibNumberType.Label = "Bib Number";
                bibNumberType.ShortLabel = "Bib";
                bibNumberType.Numeric = true;
                created.BibNumberTypeEntry = bibNumberType;
                created.Save(t);
            });

            LicenceCheckedRows.InsertEvent(databaseName, created.ID, "Spring Cup", new DateTime(2025, 4, 5), 0);
            // Reloaded after the direct insert, so Events includes the event row.
            combinedEvent = CombinedEvent.GetById(database, created.ID);
            eventObj = combinedEvent.Events.Single();

            Run(t =>
            {
                foreach (string name in new[] { "Long", "Short" })
                {
                    Course course = new Course(eventObj);
                    course.Name = name;
                    course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Time, false, false);
                    new CourseVariant(course, false);
                    course.SaveAndVariants(t);
                    // Each course gets a default class. The CSV Class column values Long and Short
                    // are expected to come out as these classes.
                    Class.CreateDefaultClass(course).Save(t);
                }
            });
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

        private ProcessingResultWithCount Import(EntriesImportMode mode, params string[] rows)
        {
            string file = Path.Combine(folder, "entries.csv");
            // The header names 23 columns in the New order. The empty 17th name keeps Handicap and
            // the columns after it in place. Each row must also have 23 fields.
            File.WriteAllLines(file, new[] { "Bib,Competitors,Cards,Membership,Forenames,Surnames,Name,Category,Club,Country,Class,Start,Preference,Envelope,NonCompetitive,Seeded,,Handicap,Notes,EntrySystemIDs,Eligibility,SocialMedia,GenderDOB" }.Concat(rows));
            return ImportExportCSVEntries.ImportEntries(new TestApplication(), new EntryEventKey(eventObj, 1), ImportExportCSVEntries.ColumnOrder.New,
                new EntriesImportModeExtended(mode, true), CSV.CsvOrExcelDetails.CreateCsvDetails(file, CSV.DefaultFileDetails));
        }

        private EntryEvent EntryByBib(string bib)
        {
            // The bib must match exactly one entry, with exactly one entry on this event.
            return EntryEvent.GetForEntryMaster(Entry.GetByBibNumber(combinedEvent, bib).Single(), eventObj).Single();
        }

        [Fact]
        public void CsvEntriesAreImportedCheckedUpdatedByBibAndExportedAgain()
        {
            ProcessingResultWithCount result = Import(EntriesImportMode.AddMissingOnly,
                "101,,2001234,,Anna,Berg,,W21,OK Nord,,Long,,,,,,,,,,,,",
                "102,,2005678,,Carl,Dahl,,M21,SK Syd,,Short,,,,,,,,,,,,",
                "103,,2009999,,Eva,Falk,,W35,OK Nord,,Long,,,,,,,,,x,,,");

            // The third row's entry system ID is not a number: that row alone is refused and reported.
            Assert.Equal(new[] { "Row 4 (103, ): Non-numeric Entry System ID!" }, result.Errors);
            Assert.Contains("Added: 2", result.Report());
            Assert.Contains("Error: 1", result.Report());
            // The refused row adds no entry.
            Assert.Equal(2, Entry.GetAllEntriesOnCombinedEvent(combinedEvent).Length);

            EntryEvent anna = EntryByBib("101");
            Assert.Equal("Anna Berg", anna.Entry.NameForDisplay);
            Assert.Equal("OK Nord", anna.Entry.Club);
            Assert.Equal("W21", anna.Entry.Category);
            Assert.Equal("Long", anna.Class.Name);
            Assert.Equal(2001234, anna.SiCards.Single().CardNumber);
            EntryEvent carl = EntryByBib("102");
            Assert.Equal("Carl Dahl", carl.Entry.NameForDisplay);
            Assert.Equal("Short", carl.Class.Name);
            Assert.Equal(2005678, carl.SiCards.Single().CardNumber);

            // Imported again with updates: the entry is found by its bib number and changed, not added twice.
            result = Import(EntriesImportMode.UpdateExistingAndAddMissing, "101,,2001234,,Anna,Berg,,W21,SK Syd,,Short,,,,,,,,,,,,");
            Assert.Empty(result.Errors);
            Assert.Equal(2, Entry.GetAllEntriesOnCombinedEvent(combinedEvent).Length);
            anna = EntryByBib("101");
            Assert.Equal("SK Syd", anna.Entry.Club);
            Assert.Equal("Short", anna.Class.Name);

            // The entries export writes each entry in the columns the import reads.
            string exported = Path.Combine(folder, "exported.csv");
            ImportExportCSVEntries.ExportEntries(eventObj).Save(exported, CSV.DefaultFileDetails);
            string[] lines = File.ReadAllLines(exported);
            // The header plus the two entries.
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("\"BibNumber\",\"NumberCompetitors\",\"CardNumbers\"", lines[0]);
            // Club and class show the update. The Name column holds the name generated from
            // forename and surname.
            Assert.Contains("\"101\",\"1\",\"2001234\",\"\",\"Anna\",\"Berg\",\"Anna Berg\",\"W21\",\"SK Syd\",\"\",\"Short\"", lines.Skip(1).Single(l => l.StartsWith("\"101\"")));
            Assert.Contains("\"102\",\"1\",\"2005678\",\"\",\"Carl\",\"Dahl\",\"Carl Dahl\",\"M21\",\"SK Syd\",\"\",\"Short\"", lines.Skip(1).Single(l => l.StartsWith("\"102\"")));
        }

        [Fact]
        public void EntriesListIsPrintedToPdfWithEachEntrysDetails()
        {
            Assert.Empty(Import(EntriesImportMode.AddMissingOnly,
                "101,,2001234,,Anna,Berg,,W21,OK Nord,,Long,,,,,,,,,,,,",
                "102,,,,Carl,Dahl,,M21,SK Syd,,Short,,,,,,,,,,,,").Errors);

            string text;
            using (MemoryStream pdf = new MemoryStream())
            {
                // Printed to a PDF stream instead of a printer. Sorting by name fixes the row
                // order checked below.
                PrintEntries job = new PrintEntries(new TestApplication(), PrintJobParameters.CreateForPdfStream(new TestApplication(), pdf, false), eventObj, false, EntryEvent.SortOrder.Name);
                job.Print();
                Assert.Empty(job.Errors);
                // Rewound, so the reader starts at the beginning of the written PDF.
                pdf.Position = 0;
                StringBuilder content = new StringBuilder();
                using (PdfDocument document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(1, document.PageCount);
                    foreach (PdfPage page in document.Pages)
                        for (int i = 0; i < page.Contents.Elements.Count; i++)
                            content.Append(Encoding.ASCII.GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue));
                }
                text = content.ToString();
            }

            // Titles, column headings, then one row per entry in name order: bib, name, club, age class, card, course.
            foreach (string shown in new[] { "Spring Cup", "Entries", "Bib", "Name", "Club", "Age Class", "SI-Card", "Course" })
                Assert.Contains("(" + shown + ")", text);
            // The entry imported without a card shows Hire in the card column.
            string[] cells = new[] { "101", "Anna Berg", "OK Nord", "W21", "2001234", "Long", "102", "Carl Dahl", "SK Syd", "M21", "Hire", "Short" };
            // The search starts at the last heading, so a title or heading cannot match a cell.
            int at = text.IndexOf("(Course)");
            foreach (string cell in cells)
            {
                // Each cell must come after the one before it, which checks both the column order
                // and the name order of the rows.
                int next = text.IndexOf("(" + cell + ")", at);
                Assert.True(next > at, cell + " is printed after the cells before it");
                at = next;
            }
        }
    }
}
