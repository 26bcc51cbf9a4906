// 014 SiTiming: the result loaders that post to an online service, run against the online services
// stand-in (stubs/WebServices) started in-process on 127.0.0.1, each view pointed at it by its own setting: the SI
// Center orienteering results loader (its Service URL) and the Enduro results loader (its Service URL box). The
// views are opened behind the licence check (SiTimingViews/Harness.cs).
using System;
using System.Collections;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVioTests.SiTimingViews;
using Xunit;

namespace GaldaVioTests.OnlineServices
{
    [Collection("Database")]
    public class OnlineServices_ResultLoaderServicesTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly StandIn web = new StandIn();

        public void Dispose()
        {
            web.Dispose();
            h.Dispose();
        }

        /// <summary>
        /// The results of the chosen classes go up as gzipped IOF XML; the service accepts them with a task id, and
        /// polling the task reports it completed with what the service stored.
        /// </summary>
        [Fact]
        public void SiCenterLoaderUploadsTheResultListAndReportsTheTaskCompletedWithWhatWasStored()
        {
            Event eventObj = h.CreateEvent("Night Race");
            Class blue = h.AddCourse(eventObj, "Blue");
            h.AddDownloadControl(eventObj);
            CourseVariant variant = Course.GetById(eventObj, blue.Course.ID).Variants[0];
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 31), 1);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 2, StationMode.Finish), 1000);
            EntryEvent ann = h.AddEntry(eventObj, Class.GetById(eventObj, blue.ID), "Ann", "Lee", 1001);
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5),
                SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 20), SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 10, 30));
            web.State.Write("TOKEN-1\n", "sicenter", "tokens.txt");
            h.App.WriteIniSetting("SiCenterOrienteeringServiceUrl", web.Server.Url + "api/rest/v1");
            h.App.WriteIniSetting("SiCenterToken", "TOKEN-1");
            var view = h.Make(() => new SiCenterOrienteeringLoaderViewResultsTime(h.App, h.EventHost(eventObj)));
            h.Open(view);
            var log = (LogWindow)SiTimingViewHarness.Field(view, "logWindow");
            h.Ui(() =>
            {
                ((TextBoxInteger)SiTimingViewHarness.Field(view, "eventId")).Value = 77;
                ((CheckBoxList<ICourseClass>)((IList)SiTimingViewHarness.Field(SiTimingViewHarness.Field(view, "coursesClasses"), "courseClasses"))[0]).SetAllValues(true);
            });

            h.Call(view, "WriteFile", false);

            string shown = h.WaitForText(() => log.Value, "Results upload completed - Stored 1 classes and 1 person results for event 77.");
            Assert.Contains("File accepted.", shown);
            string stored = web.State.Read("sicenter", "events", "77", "results.xml");
            Assert.Contains("<Family>Lee</Family>", stored);
            Assert.Contains("<Time>1200</Time>", stored);
        }

        /// <summary>
        /// The results of the chosen stage course are posted as JSON to the Service URL typed in the view, and the
        /// service stores them under the race and answers what it stored; written again unchanged, nothing is posted.
        /// </summary>
        [Fact]
        public void EnduroLoaderPostsTheStageCourseResultsThatTheServiceStores()
        {
            Event eventObj = h.CreateEvent("Enduro Day");
            Course course = null;
            h.Run(t =>
            {
                course = new Course(eventObj);
                new CourseVariant(course, false);
                course.Name = "Stages";
                course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Time, false, true);
                course.SaveAndVariants(t);
                Class.CreateDefaultClass(course).Save(t, false, false);
            });
            course = Course.GetById(eventObj, course.ID);
            h.AddEntry(eventObj, Class.GetClassesForCourse(course)[0], "Ann", "Lee", 1001);
            h.AddEntry(eventObj, Class.GetClassesForCourse(course)[0], "Bob", "Hay", 1002);
            var view = h.Make(() => new EnduroResultLoaderView(h.App, h.EventHost(eventObj)));
            h.Open(view);
            var log = (LogWindow)SiTimingViewHarness.Field(view, "logWindow");
            h.Ui(() =>
            {
                ((TextBoxText)SiTimingViewHarness.Field(view, "serviceURL")).Value = web.Server.Url + "enduro/results";
                ((CheckBoxList<Course>)SiTimingViewHarness.Field(view, "courses")).SetAllValues(true);
            });

            h.Call(view, "Export", false);

            h.WaitForText(() => log.Value, "HTTP Status Code: OK Stored 2 results (provisional) for Enduro Day.");
            string stored = web.State.Read("enduro", eventObj.CombinedEvent.ID + ".json");
            Assert.Contains("\"lastname\":\"Lee\"", stored);
            Assert.Contains("\"lastname\":\"Hay\"", stored);

            // Written again with no result changed since: nothing is posted.
            h.Call(view, "Export", false);
            h.WaitForText(() => log.Value, "No new results");
            Assert.Single(web.Requests);
        }
    }
}
