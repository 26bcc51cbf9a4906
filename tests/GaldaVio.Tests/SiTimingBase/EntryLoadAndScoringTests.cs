// 015 SiTimingBase: result jobs of the 015 model that were put right, on a database set up as the
// views' harness does: complex-scoring time limits worked out for the complex-scoring export, pre point requirements
// at a control, and the HTML relay results' eligibility table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.EligibilityConfig;
using GaldaVio.SiTimingBase.HTMLExportConfig;
using GaldaVio.SiTimingBase.RelayClassConfig;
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

        /// <summary>
        /// Control 31 requires pre point A, which makes the punch invalid when missing, and then pre point B, which
        /// does not; neither was registered. The punch at 31 is invalid, so the course is incomplete and the result
        /// disqualified, whatever the order of the two requirements.
        /// </summary>
        [Fact]
        public void AnUnmetPunchInvalidPrePointRequirementIsNotUndoneByALaterOne()
        {
            Event eventObj = h.CreateEvent("Pre points");
            Func<string, bool, PrePointRequired> required = (name, punchInvalid) => new PrePointRequired {
                PrePointSet = new[] { new PrePointSet { PrePointControl = new[] { new PrePointControl { PrePointName = name } } } }, PunchInvalid = punchInvalid };
            Class classObj = ComplexCourse(eventObj, new ControlSettings { PrePointRequired = new[] { required("A", true), required("B", false) } });
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 1001);

            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5),
                SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 20), SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 10, 25));

            EntryEventResults results = EntryEvent.GetResults(classObj);
            Assert.Empty(results.Errors);
            Assert.True(results.ReturnValue.Single().Result.Disq);
            Assert.Equal("m31", results.ReturnValue.Single().Result.DisqReason);
        }

        /// <summary>
        /// The HTML results of a relay event, set to add a Junior eligibility table for the relay class: the Hares'
        /// two runners are both Junior, the Owls' second runner is not. The eligibility table lists the Hares only, the
        /// main table both teams.
        /// </summary>
        [Fact]
        public void TheRelayEligibilityTableListsOnlyTeamsWhoseRunnersAreAllEligible()
        {
            EligibilityField junior = new EligibilityField { Number = 1, Name = "Junior", Letter = "J" };
            Event eventObj = h.CreateEvent("Relay", isRelay: true, configure: combinedEvent => combinedEvent.Eligibility = new[] { junior });
            Class leg = h.AddCourse(eventObj, "Leg");
            h.AddDownloadControl(eventObj);
            CourseVariant variant = Course.GetById(eventObj, leg.Course.ID).Variants[0];
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 31), 1);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 2, StationMode.Finish), 1000);
            leg = Class.GetById(eventObj, leg.ID);
            RelayClass men = new RelayClass(eventObj);
            h.Run(t =>
            {
                men.Name = "Men";
                men.SetLegsConfig(new[] { new RelayLegConfig { LegNumber = 1, Parallel = 1 }, new RelayLegConfig { LegNumber = 2, Parallel = 1 } });
                men.Save(t, false, false);
            });
            List<Guid> runners = new List<Guid>();
            foreach (var (number, name, eligible) in new[] { (7, "Hares", new[] { true, true }), (8, "Owls", new[] { true, false }) })
            {
                h.Run(t =>
                {
                    RelayTeam team = new RelayTeam(RelayClass.GetById(eventObj, men.ID));
                    team.TeamNumber = number;
                    team.TeamName = name;
                    team.Save(t, false, false);
                    team.CreateOrRemoveEntriesForNumLegs(t);
                    for (int l = 1; l <= 2; l++)
                    {
                        EntryEvent runner = team.GetEntryEvent(new RelayClass.LegAndParallelNumber(l, 1));
                        runner.Class = leg;
                        runner.Save(t);
                        runner.Entry.SetEligibility(junior, eligible[l - 1]);
                        runner.Entry.Save(t);
                        SiCard card = new SiCard(runner, number * 100 + l);
                        card.Competitor = runner.Entry.Competitors[0];
                        card.Save(t);
                        runners.Add(runner.ID);
                    }
                });
            }
            // Each runner's read-out: the Hares' legs in 20 minutes each, the Owls' in 25.
            foreach (Guid id in runners)
            {
                EntryEvent runner = EntryEvent.GetById(eventObj, id);
                int card = runner.SiCards[0].CardNumber, minutes = card / 100 == 7 ? 20 : 25, start = card % 100 == 1 ? 0 : minutes;
                h.AddReadout(runner, SiTimingViewHarness.Punch(card, 1, StationMode.Start, 10, start), SiTimingViewHarness.Punch(card, 31, StationMode.Control, 10, start + 5),
                    SiTimingViewHarness.Punch(card, 2, StationMode.Finish, 10, start + minutes), SiTimingViewHarness.Punch(card, 10, StationMode.RDO, 11, 0));
            }

            var config = new HTMLExportConfig { Settings = new HTMLExportConfigSettings(), HTMLExportEvent = new[] { new HTMLExportEvent {
                RelayClasses = new[] { new HTMLExportNamedItem { Name = "Men" } },
                Settings = new HTMLExportEventSettings { RelayClassSettings = new HTMLExportEventSettingsRelayClassSettings {
                    HTMLExportCourseClassSettings = new HTMLExportCourseClassSettings { HTMLExportEligibilitySettings = new HTMLExportEligibilitySettings {
                        HTMLExportNamedItem = new[] { new HTMLExportNamedItem { Name = "Junior" } } } } } } } } };
            List<string> log = new List<string>();
            IHTMLFile[] files = HTMLExport.CreateEventFiles(h.App, false, null, eventObj, "index.html", log.Add, config);
            Assert.Empty(log);
            string page = files.Select(file =>
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    file.Render(stream);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }).Single(text => text.Contains("Hares"));
            // The page's title for the eligibility table, and its two tables' rows in page order: the main table, then
            // the Junior table.
            Assert.Contains("<h3>Junior</h3>", page);
            string[] tables = Regex.Matches(page, @"\[\[.*?\]\]").Cast<Match>().Select(match => match.Value).ToArray();
            Assert.Equal(2, tables.Length);
            Assert.Contains("\"7\",\"Hares\"", tables[0]);
            Assert.Contains("\"8\",\"Owls\"", tables[0]);
            Assert.Contains("[\"1\",\"1\",\"00:40:00\",\"7\",\"Hares\"", tables[1]);
            Assert.DoesNotContain("Owls", tables[1]);
        }
    }
}
