// 014 SiTiming: the progress and result-checking views (Safety Check / entry list's
// Progress Summary, Result Checking Reports' Unclassified Splits on screen and printed), on entries and a
// download the test writes into the stand-in database. Uses Harness.cs.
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
    /// Classes in the same xUnit collection never run in parallel, so these tests take turns with
    /// the shared database.
    /// </summary>
    [Collection("Database")]
    public class SiTimingViews_ReportsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own harness, and
        /// Dispose releases it.
        /// </summary>
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void ProgressSummaryCountsEachCoursesEntriesAndThoseStillToFinish()
        {
            Event eventObj = h.CreateEvent("Progress");
            Class blue = h.AddCourse(eventObj, "Blue");
            Class green = h.AddCourse(eventObj, "Green");
            h.AddEntry(eventObj, blue, "Ann", "Lee", 1001);
            h.AddEntry(eventObj, blue, "Bob", "Hay", 1002);
            h.AddEntry(eventObj, green, "Cat", "Roe", 1003);
            var view = h.Make(() => new ProgressSummaryView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            List<string[]> rows = h.GridRows((GridNoData)SiTimingViewHarness.Field(view, "grid"));
            // Joining the cells with "|" makes the match depend on adjacent columns. Blue has 2
            // entries and no readouts, so 2 are still to finish.
            Assert.Contains(rows, row => string.Join("|", row).Contains("Blue|2|0|0|2"));
            Assert.Contains(rows, row => string.Join("|", row).Contains("Green|1|0|0|1"));
            // The total row sums the courses: 2 + 1 = 3 entries, and 2 + 1 = 3 still to finish.
            Assert.Contains(rows, row => string.Join("|", row).Contains("Total|3|0|0|3"));
        }

        [Fact]
        public void UnclassifiedSplitsListsTheMispunchersSplits()
        {
            Event eventObj = MispunchedEvent();
            var view = h.Make(() => new UnclassifiedSplitsView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            List<string[]> rows = h.GridRows((GridNoData)SiTimingViewHarness.Field(view, "grid"));
            Assert.Contains(rows, row => string.Join("|", row).Contains("Ann Lee"));
            // Bob has no readout, so he is not unclassified and must not be listed.
            Assert.DoesNotContain(rows, row => string.Join("|", row).Contains("Bob Hay"));
            // IndexOf needs a whole cell equal to "31", so a longer value that only contains 31
            // does not count.
            Assert.Contains(rows, row => Array.IndexOf(row, "31") >= 0);
        }

        [Fact]
        public void PrintUnclassifiedSplitsPrintsOneGroupPerMispuncher()
        {
            Event eventObj = MispunchedEvent();
            var view = h.Make(() => new PrintUnclassifiedSplitsView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            using (MemoryStream pdf = new MemoryStream())
            {
                // Print is called by reflection and writes the PDF into the memory stream.
                PrintJobBase job = (PrintJobBase)h.Call(view, "Print", PrintJobParameters.CreateForPdfStream(h.App, pdf, false));
                job.Print();
                Assert.Empty(job.Errors);
                // Groups is non-public and is read by reflection. Only Ann is unclassified, so
                // exactly one group is expected.
                Array groups = (Array)job.GetType().GetProperty("Groups", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(job);
                Assert.Equal(1, groups.Length);
                Assert.True(pdf.Length > 0);
            }
        }

        /// <summary>
        /// Ann's card was read out (at the stop control) with control 31 but not 32, so she is
        /// unclassified; Bob has not been read out.
        /// </summary>
        private Event MispunchedEvent()
        {
            Event eventObj = h.CreateEvent("Mispunch");
            Class classObj = h.AddCourse(eventObj, "Blue");
            CourseVariant variant = Course.GetById(eventObj, classObj.Course.ID).Variants[0];
            // The course needs controls 31 then 32, at positions 1 and 2.
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 31), 1);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 32), 2);
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 1001);
            h.AddEntry(eventObj, classObj, "Bob", "Hay", 1002);
            h.AddDownloadControl(eventObj);
            // Ann's card has the punch at 31 and the readout punch, but none at 32.
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5), SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 10, 30));
            return eventObj;
        }
    }
}
