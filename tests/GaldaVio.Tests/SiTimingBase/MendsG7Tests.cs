// 015 SiTimingBase (issue 32): the recent passes at radio controls, as the live monitor lists
// them, on an event the test writes into the stand-in database. Uses SiTimingViews/Harness.cs.
using System;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVioTests.SiTimingViews;
using Xunit;

namespace GaldaVioTests
{
    [Collection("Database")]
    public class SiTimingBase_MendsG7Tests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        /// <summary>
        /// A course whose result method gives no result for combination (time with checkpoint points):
        /// the competitor who passed the radio control in the last minutes is listed with an empty result.
        /// </summary>
        [Fact]
        public void RecentCommentaryListsAPassOnACourseWithNoResultForCombination()
        {
            Event eventObj = h.CreateEvent("Commentary");
            Class classObj = h.AddCourse(eventObj, "Blue", ResultMethod.TimeCheckpointPointsFromTime);
            ControlMaster radio = h.AddControlMaster(eventObj, 31);
            h.Run(t =>
            {
                radio.InterimResults = true;
                radio.Save(t);
            });
            h.AddCourseControl(Course.GetById(eventObj, classObj.Course.ID).Variants[0], radio, 1);
            classObj = Class.GetById(eventObj, classObj.ID);
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 1001);
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5));
            Course course = Course.GetById(eventObj, classObj.Course.ID);

            CommentaryData[] data = CommentaryData.GetDataCourseClasses(new TimeSpan(10, 10, 0), new TimeSpan(10, 0, 0), null, new CommentaryData.CombinedEventHelper(eventObj),
                CommentaryData.CombinedEventOptions.None, course.ControlMasterInterimResultVisits(false), new ICourseClass[] { course }, false, false, null, null).ReturnValue;

            Assert.Single(data);
            Assert.Equal(string.Empty, data[0].ResultString);
            Assert.Equal(new TimeSpan(10, 5, 0), data[0].TimeOfDay);
        }
    }
}
