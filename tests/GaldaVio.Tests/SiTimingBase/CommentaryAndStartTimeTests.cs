// 015 SiTimingBase: the recent passes at radio controls, as the live monitor lists them,
// and unique allocated start times, on events the test writes into the stand-in database. Uses
// SiTimingViews/Harness.cs.
using System;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.CourseControlConfig;
using GaldaVioTests.SiTimingViews;
using Xunit;

namespace GaldaVioTests
{
    [Collection("Database")]
    public class SiTimingBase_CommentaryAndStartTimeTests : IDisposable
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

        /// <summary>
        /// Unique allocated start times: a start time that a competitor still out holds stays taken, though
        /// another competitor at that time has read out and gone home.
        /// </summary>
        [Fact]
        public void AStartTimeHeldByACompetitorStillOutStaysTakenBesideOneWhoHasReturned()
        {
            Event eventObj = h.CreateEvent("Starts", useAllocatedStartTimes: true);
            Class classObj = h.AddCourse(eventObj, "Blue");
            h.AddDownloadControl(eventObj);
            CourseControl start = h.AddCourseControl(Course.GetById(eventObj, classObj.Course.ID).Variants[0], h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            h.Run(t =>
            {
                CourseControlTimePrecedence allocated = TimePrecedenceHelper.CreatePrecedence(TimePrecedence.Allocated);
                allocated.AllocatedTimesUnique = true;
                start.TimePrecedence = new[] { allocated };
                start.Save(t);
            });
            classObj = Class.GetById(eventObj, classObj.ID);
            TimeSpan ten = new TimeSpan(10, 0, 0);
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 1001);
            h.Run(t => { ann.AllocatedStartTime = ten; ann.Save(t); });
            h.AddReadout(EntryEvent.GetById(eventObj, ann.ID), SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 11, 0));
            EntryEvent bob = h.AddEntry(eventObj, classObj, "Bob", "Hay", 1002);
            h.Run(t => { bob.AllocatedStartTime = ten; bob.Save(t); });

            Assert.True(EntryEvent.GetById(eventObj, ann.ID).AllReturnedOrLostBroken);
            Assert.False(EntryEvent.ValidateStartTimeUniqueCourse(classObj, ten, null));
        }
    }
}
