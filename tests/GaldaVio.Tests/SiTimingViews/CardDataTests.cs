// 014 SiTiming: the views that put SI-Card data where it belongs: Import Allocated
// Start Times (Start Times), Unidentified Download Allocation (Downloads, entry list, workflow), Punch
// Deallocate SI-Cards (Registration) and Add Entry by Punch (entry list), on entries the test writes into the
// stand-in database. The station views get their punch as CheckForData hands it on. Needs
// SiTimingViews_Harness.cs.
using System;
using System.Collections.Generic;
using System.IO;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    /// <summary>
    /// Tests in the "Database" collection never run in parallel with each other, because they share
    /// one database.
    /// </summary>
    [Collection("Database")]
    public class SiTimingViews_CardDataTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sitimingviews_" + Guid.NewGuid().ToString("N"));

        public SiTimingViews_CardDataTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            h.Dispose();
            // The recursive delete removes the files a test wrote, along with the folder.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ImportAllocatedStartTimesSetsTheStartOfTheEntryWithThatCard()
        {
            // Allocated start times are switched on for this event, as the import below writes
            // them.
            Event eventObj = h.CreateEvent("Starts", useAllocatedStartTimes: true);
            Class classObj = h.AddCourse(eventObj, "Blue");
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 1001);
            EntryEvent bob = h.AddEntry(eventObj, classObj, "Bob", "Hay", 1002);
            string file = Path.Combine(folder, "starts.csv");
            // 1001 is Ann's card, 9999 belongs to no entry, and Bob's 1002 is not in the file at
            // all.
            File.WriteAllText(file, "SI-Card,Start\r\n1001,10:30:00\r\n9999,10:31:00\r\n");
            var view = h.Make(() => new ImportAllocatedStartTimesView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            // The import is called directly with CSV details built from the file and the default
            // file settings.
            var result = (ProcessingResultWithCount)h.Call(view, "ImportStartTimes", CSV.CsvOrExcelDetails.CreateCsvDetails(file, CSV.DefaultFileDetails));

            Assert.Equal(new TimeSpan(10, 30, 0), EntryEvent.GetById(eventObj, ann.ID).AllocatedStartTime);
            // An entry whose card is not in the file keeps a null start time.
            Assert.Null(EntryEvent.GetById(eventObj, bob.ID).AllocatedStartTime);
            // The unknown card is reported, not guessed.
            Assert.Contains("Cannot find entry: 9999", result.Report());
        }

        [Fact]
        public void UnidentifiedDownloadAllocationLinksTheDownloadToTheCardGivenOutAfterIt()
        {
            Event eventObj = h.CreateEvent("Downloads");
            Class classObj = h.AddCourse(eventObj, "Blue");
            Download download = null;
            // The download is saved before any entry holds card 2002, so it starts out
            // unidentified.
            h.Run(t =>
            {
                download = new Download(eventObj, new DownloadData(2002, PunchDataStatus.Electronic));
                download.SaveAndPunches(t);
            });
            Assert.Single(Download.GetUnidentified(eventObj));
            // The entry that owns card 2002 comes only after the download, which is the case the
            // view allocates.
            h.AddEntry(eventObj, classObj, "Ann", "Lee", 2002);
            var view = h.Make(() => new UnidentifiedDownloadAllocationView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            h.Call(view, "AllocateDownloads");

            Assert.Empty(Download.GetUnidentified(eventObj));
            // The download is re-read by ID, so the link checked is the one saved.
            Assert.Equal(2002, SiCardDownload.GetForDownload(Download.GetById(eventObj, download.ID)).SiCard.CardNumber);
        }

        [Fact]
        public void PunchDeallocateCardsTakesThePunchedCardOffItsEntry()
        {
            Event eventObj = h.CreateEvent("Registration");
            Class classObj = h.AddCourse(eventObj, "Blue");
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 3003);
            EntryEvent bob = h.AddEntry(eventObj, classObj, "Bob", "Hay", 3004);
            var view = h.Make(() => new PunchDeallocateCardsView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            // Only 3003 is punched; Bob's 3004 must stay on his entry.
            h.Call(view, "Deallocate", 3003);

            Assert.Empty(EntryEvent.GetById(eventObj, ann.ID).SiCards);
            Assert.Single(EntryEvent.GetById(eventObj, bob.ID).SiCards);
            List<string[]> rows = h.GridRows((GridNoData)SiTimingViewHarness.Field(view, "grid"));
            // The grid row for the card must show both its number and "Deallocated".
            Assert.Contains(rows, row => Array.IndexOf(row, "3003") >= 0 && Array.IndexOf(row, "Deallocated") >= 0);
        }

        /// <summary>
        /// A free card goes on to Add Entry; opening that view is the licence check's to allow, so
        /// the test checks the card it was handed.
        /// </summary>
        [Fact]
        public void AddEntryByPunchHandsAFreeCardToAddEntryAndRefusesATakenOne()
        {
            Event eventObj = h.CreateEvent("Entries");
            Class classObj = h.AddCourse(eventObj, "Blue");
            h.AddEntry(eventObj, classObj, "Ann", "Lee", 4001);
            var view = h.Make(() => new AddEntryByPunchView(h.App, h.EventHost(eventObj)));
            h.Open(view);
            // The Add Entry view is taken once, and the same instance is checked after each punch.
            var addEntryView = (AddEntryFromCardNumberView)SiTimingViewHarness.Field(view, "addEntryView");

            // Card 4001 is already Ann's, so nothing is handed on.
            h.Call(view, "AddEntry", new PunchData(4001, new PunchDateTime(new TimeSpan(9, 0, 0), DateTime.Today)));
            Assert.Null(SiTimingViewHarness.Field(addEntryView, "addEntryByPunch"));

            // Card 4002 belongs to no entry, so it is handed on.
            h.Call(view, "AddEntry", new PunchData(4002, new PunchDateTime(new TimeSpan(9, 1, 0), DateTime.Today)));
            Assert.Equal(4002, ((IPunchData)SiTimingViewHarness.Field(addEntryView, "addEntryByPunch")).CardNumber);
        }
    }
}
