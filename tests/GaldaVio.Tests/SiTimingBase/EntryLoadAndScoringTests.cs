// 015 SiTimingBase (issue 34): result jobs of the 015 model that the mends put right, on a database set up as the
// views' harness does: complex-scoring time limits worked out when a card is read out.
using System;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVioTests.SiTimingViews;
using Xunit;

namespace GaldaVio.Tests.SiTimingBase
{
    [Collection("Database")]
    public class EntryLoadAndScoringTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        /// <summary>
        /// A complex-scoring time course, start 1, controls 31 to 34 with the given settings, finish 2, read out at 10.
        /// </summary>
        private Class ComplexCourse(Event eventObj, params ControlSettings[] controls)
        {
            Class classObj = h.AddCourse(eventObj, "Limits");
            h.Run(t =>
            {
                Course course = Course.GetById(eventObj, classObj.Course.ID);
                course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Time, true, false);
                course.Save(t);
            });
            h.AddDownloadControl(eventObj);
            CourseVariant variant = Course.GetById(eventObj, classObj.Course.ID).Variants[0];
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            for (int i = 0; i < controls.Length; i++)
            {
                CourseControl courseControl = h.AddCourseControl(variant, h.AddControlMaster(eventObj, 31 + i), i + 1);
                h.Run(t =>
                {
                    courseControl.ComplexScoringConfig = controls[i];
                    courseControl.Save(t);
                });
            }
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 2, StationMode.Finish), 1000);
            return Class.GetById(eventObj, classObj.ID);
        }

        /// <summary>
        /// The class's complex-scoring export (ComplexScoringExportCSVView's job), which works out the whole class in
        /// one pass as ranked time limits need: the one entry's row, each cell as "title=value".
        /// </summary>
        private static string[] ComplexScoringExport(Class classObj)
        {
            CSV csv = CalculatedResult.ExportComplexScoringCsv(classObj, TimeFormatType.Display, false);
            Assert.Equal(2, csv.Rows.Length);
            string[] titles = csv.Rows[0].Contents;
            return csv.Rows[1].Contents.Select((value, i) => titles[i] + "=" + value).ToArray();
        }

        private static ControlSettings StartLimit(bool repeatable)
        {
            return new ControlSettings { TimeLimitStartControl = new[] { new TimeLimitStartControl { TimeLimitNumber = 1, Repeatable = repeatable } } };
        }

        /// <summary>
        /// A ranked time limit started again (it is repeatable) after its first finish and finished a second time:
        /// the class's results are worked out and the limit ranked once, not refused for ranking it twice.
        /// </summary>
        [Fact]
        public void ARepeatableRankedTimeLimitFinishedTwiceIsRankedOnItsSecondRun()
        {
            Event eventObj = h.CreateEvent("Limits");
            var rankedFinish = new ControlSettings { TimeLimitFinishControl = new[] { new TimeLimitFinishControl {
                TimeLimitNumber = 1, Ranking = new TimeLimitFinishControlRanking { RankingTime = new RankingTime() } } } };
            Class classObj = ComplexCourse(eventObj, StartLimit(true), rankedFinish, StartLimit(true), rankedFinish);
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 1001);

            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 2),
                SiTimingViewHarness.Punch(1001, 32, StationMode.Control, 10, 5), SiTimingViewHarness.Punch(1001, 33, StationMode.Control, 10, 8),
                SiTimingViewHarness.Punch(1001, 34, StationMode.Control, 10, 15), SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 20),
                SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 10, 25));

            string[] cells = ComplexScoringExport(classObj);
            Assert.Contains("Name=Ann Lee", cells);
            Assert.Contains("Time Limit Ranking Pos 1=1", cells);
            Assert.Contains("Result Time=00:20:00", cells);
        }

        /// <summary>
        /// A started limit whose finish control (optional) is missed, with a not-finish time of 30 minutes and a
        /// not-finish penalty that would also give it the slowest time: the not-finish time finishes it, once.
        /// </summary>
        [Fact]
        public void AnUnfinishedLimitWithANotFinishTimeIsNotFinishedAgainByTheSlowestTime()
        {
            Event eventObj = h.CreateEvent("Limits");
            var finish = new ControlSettings { TimeLimitFinishControl = new[] { new TimeLimitFinishControl {
                TimeLimitNumber = 1, NotFinish = TimeLimitNotFinishType.SpecifiedTimeTaken, NotFinishSpecifiedTime = TimeSpan.FromMinutes(30),
                NotStartOrFinishPenalty = new TimeLimitFinishControlNotStartOrFinishPenalty {
                    AppliesTo = TimeLimitFinishControlNotStartOrFinishPenaltyAppliesTo.StartedNotFinished, UseSlowest = new object() } } } };
            Class classObj = ComplexCourse(eventObj, StartLimit(false), finish);
            h.Run(t =>
            {
                CourseControl limitFinish = Course.GetById(eventObj, classObj.Course.ID).Variants[0].Controls.Single(c => c.Number == 2);
                limitFinish.ControlType = ControlType.Optional;
                limitFinish.Save(t);
            });
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 1001);

            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 2),
                SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 20), SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 10, 25));

            string[] cells = ComplexScoringExport(classObj);
            Assert.Contains("Name=Ann Lee", cells);
            Assert.Contains("Time Limit 1=00:30:00", cells);
            Assert.Contains("Result Time=00:20:00", cells);
        }
    }
}
