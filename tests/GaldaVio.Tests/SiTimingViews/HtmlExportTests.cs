// 014 SiTiming: HTML Results written to a local folder, for an event whose results the program
// computes from the read-outs the test writes into the stand-in database. The view reads the active licence's
// club when it opens, so the licence row is written directly with a key that LicenceDetails refuses; the view is
// opened behind the licence check. Uses Harness.cs.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    [Collection("Database")]
    public class SiTimingViews_HtmlExportTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sitimingviews_" + Guid.NewGuid().ToString("N"));

        public SiTimingViews_HtmlExportTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            h.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void HtmlResultsWrittenToAFolderHoldTheCoursesPositionsAndTimes()
        {
            Event eventObj = h.CreateEvent("Spring Cup");
            Class blue = h.AddCourse(eventObj, "Blue");
            h.AddDownloadControl(eventObj);
            CourseVariant variant = Course.GetById(eventObj, blue.Course.ID).Variants[0];
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 31), 1);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 2, StationMode.Finish), 1000);
            blue = Class.GetById(eventObj, blue.ID);
            EntryEvent bob = h.AddEntry(eventObj, blue, "Bob", "Hay", 1002);
            EntryEvent ann = h.AddEntry(eventObj, blue, "Ann", "Lee", 1001);
            h.AddReadout(bob, SiTimingViewHarness.Punch(1002, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1002, 31, StationMode.Control, 10, 9),
                SiTimingViewHarness.Punch(1002, 2, StationMode.Finish, 10, 25), SiTimingViewHarness.Punch(1002, 10, StationMode.RDO, 10, 30));
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 2), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 7),
                SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 22), SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 10, 30));
            h.WriteLicence("Test Club");
            eventObj = CombinedEvent.GetById(h.Db, eventObj.CombinedEvent.ID).Events[0];
            var view = h.Make(() => new HTMLExportView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            // As the user sets it: Create Local into a folder, the event's results for all its courses.
            h.Ui(() =>
            {
                object uploadType = SiTimingViewHarness.Field(view, "uploadType");
                Type uploadTypes = uploadType.GetType().GetGenericArguments()[0];
                uploadType.GetType().GetProperty("Value").SetValue(uploadType, Enum.Parse(uploadTypes, "CreateLocal"));
                ((TextBoxBrowseDirectory)SiTimingViewHarness.Field(view, "folder")).Value = folder;
                object eventControl = ((IList)SiTimingViewHarness.Field(view, "eventControls"))[0];
                ((CheckBox)SiTimingViewHarness.Field(eventControl, "simpleResults")).Value = true;
                ((CheckBoxList<Course>)SiTimingViewHarness.Field(eventControl, "courses")).SetAllValues(true);
            });
            h.Call(view, "DoExport");

            // The results page: the course's table (titled All, as the only course) with its rows as the page's data.
            string[] pages = Directory.GetFiles(folder, "*.html").Select(File.ReadAllText).ToArray();
            string results = Assert.Single(pages, page => page.Contains("Ann Lee"));
            Assert.Contains("<h1 id=\"first-title\">Spring Cup</h1>", results);
            // Position, name, time, time behind: Ann first in 20:00, Bob second in 25:00, 5:00 behind.
            Assert.Contains("[\"1\",\"1\",\"Ann Lee\",\"00:20:00\",\"00:00:00\"],[\"2\",\"2\",\"Bob Hay\",\"00:25:00\",\"+00:05:00\"]", results);
            Assert.Contains("Licensed to: Test Club", results);
        }
    }
}
