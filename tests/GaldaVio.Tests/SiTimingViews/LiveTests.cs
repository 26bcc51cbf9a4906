// 014 SiTiming: the commentary feeds (TV feed and Emma client export, individual and
// relay), the series and last finisher scoreboards, relay results and the series membership check, on events the test writes into the
// stand-in database. The TV feeds run in their test mode, which writes each row to a file instead of the
// TV server. Uses Harness.cs.
using System;
using System.Collections;
using System.IO;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.RelayClassConfig;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    [Collection("Database")]
    public class SiTimingViews_LiveTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sitimingviews_" + Guid.NewGuid().ToString("N"));

        public SiTimingViews_LiveTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            h.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>A course with a start (0) and radio control 31 (1), in a class of its name.</summary>
        private Class RadioCourse(Event eventObj, string name)
        {
            Class classObj = h.AddCourse(eventObj, name);
            CourseVariant variant = Course.GetById(eventObj, classObj.Course.ID).Variants[0];
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            ControlMaster radio = h.AddControlMaster(eventObj, 31);
            h.Run(t =>
            {
                radio.InterimResults = true;
                radio.Save(t);
            });
            h.AddCourseControl(variant, radio, 1);
            return Class.GetById(eventObj, classObj.ID);
        }

        /// <summary>Runs the feed in test mode for the poll cycles of one send pass.</summary>
        private string[] FeedRows<T>(TvFeedViewBase<T> view) where T : GaldaVio.Data.DataTable
        {
            h.Open(view);
            h.Ui(() => ((TextBoxBrowseDirectory)SiTimingViewHarness.Field(view, "folder")).Value = folder);
            h.Call(view, "StartStop");
            for (int cycle = 0; cycle < 10; cycle++)
            {
                h.Call(view, "PollForData");
            }
            string[] files = Directory.GetFiles(folder, "*.csv");
            Array.Sort(files);
            return Array.ConvertAll(files, File.ReadAllText);
        }

        [Fact]
        public void TvFeedSendsTheCompetitorsTimeAtTheRadioControlOnce()
        {
            Event eventObj = h.CreateEvent("TV");
            EntryEvent ann = h.AddEntry(eventObj, RadioCourse(eventObj, "Blue"), "Ann", "Lee", 1001);
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5));
            var view = h.Make(() => new TvFeedView(h.App, h.EventHost(eventObj), true));

            string[] rows = FeedRows(view);

            // bib (none in this event), no leg, control, time from the start, no position, status
            Assert.Single(rows);
            Assert.StartsWith(",,31,00:05:00", rows[0]);
            Assert.EndsWith(",OK\r\n", rows[0]);
        }

        [Fact]
        public void TvFeedRelaySendsTheTeamNumberAndLegOfEachRunner()
        {
            Event eventObj = h.CreateEvent("TV Relay", isRelay: true);
            Class gaffle = RadioCourse(eventObj, "Leg A");
            EntryEvent runner = AddRelayTeamRunner(eventObj, gaffle, 7, 5005);
            h.AddReadout(runner, SiTimingViewHarness.Punch(5005, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(5005, 31, StationMode.Control, 10, 7));
            var view = h.Make(() => new TvFeedRelayView(h.App, h.EventHost(eventObj), true));

            string[] rows = FeedRows(view);

            Assert.Single(rows);
            Assert.StartsWith("7,1,31,00:07:00", rows[0]);
        }

        /// <summary>
        /// The Emma client needs a finish among the radio controls, as every class result ends
        /// there: the finish (1000) is one here.
        /// </summary>
        [Fact]
        public void EmmaClientExportWritesTheClassResultsAndRefusesVersionTwo()
        {
            Event eventObj = h.CreateEvent("Emma");
            Class classObj = RadioCourse(eventObj, "Blue");
            ControlMaster finish = h.AddControlMaster(eventObj, 2, StationMode.Finish);
            h.Run(t =>
            {
                finish.InterimResults = true;
                finish.Save(t);
            });
            h.AddCourseControl(Course.GetById(eventObj, classObj.Course.ID).Variants[0], finish, 1000);
            EntryEvent ann = h.AddEntry(eventObj, Class.GetById(eventObj, classObj.ID), "Ann", "Lee", 1001);
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5),
                SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 20));
            var view = h.Make(() => new EmmaClientExportViewIndividual(h.App, h.EventHost(eventObj)));
            h.Open(view);

            var export = (IofXmlImportExport.XmlWithProcessingResult)h.Call(view, "Export", IofXmlImportExport.Version.ThreePointZero, false);
            Assert.NotNull(export.Xml);
            Assert.Contains("Blue", export.Xml.OuterXml);
            Assert.Contains("Lee", export.Xml.OuterXml);

            var version2 = (IofXmlImportExport.XmlWithProcessingResult)h.Call(view, "Export", IofXmlImportExport.Version.TwoPointZeroPointThree, false);
            Assert.Null(version2.Xml);
            Assert.Contains("Cannot do Emma Client version", version2.Result.Report());
        }

        [Fact]
        public void EmmaClientRelayExportNeedsRadioControlsOnEveryLeg()
        {
            Event eventObj = h.CreateEvent("Emma Relay", isRelay: true);
            Class plain = h.AddCourse(eventObj, "Leg A");
            AddRelayTeamRunner(eventObj, plain, 7, 5005);
            var view = h.Make(() => new EmmaClientExportViewRelay(h.App, h.EventHost(eventObj)));
            h.Open(view);

            InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() =>
                h.Call(view, "Export", IofXmlImportExport.Version.ThreePointZero, false));
            Assert.Equal("No radio controls found for Men Leg 1.", refused.Message);
        }

        /// <summary>
        /// A series of one event so far, with one series class scored by the event result: Ann,
        /// who finished, heads the class on the scoreboard.
        /// </summary>
        [Fact]
        public void SeriesScoreboardShowsTheStandingsOfTheChosenSeriesClass()
        {
            Event eventObj = h.CreateEvent("League 1", configure: combinedEvent =>
                combinedEvent.MembershipTypes = new[] { MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.BritishOrienteering) });
            Class blue = h.AddCourse(eventObj, "Blue");
            h.AddDownloadControl(eventObj);
            CourseVariant variant = Course.GetById(eventObj, blue.Course.ID).Variants[0];
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 31), 1);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 2, StationMode.Finish), 1000);
            EntryEvent ann = h.AddEntry(eventObj, Class.GetById(eventObj, blue.ID), "Ann", "Lee", 1001);
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5),
                SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 20), SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 10, 30));
            h.Sql("UPDATE Event SET SeriesName = 'League', SeriesConfig = '<SeriesResultCalculatorConfig MembershipType=\"British Orienteering\" NumEventsToCount=\"1\">"
                + "<SeriesResultCalculatorClass Name=\"Blue\" /><SeriesResultCalculatorScoreMethod><SeriesResultCalculatorUseResult /></SeriesResultCalculatorScoreMethod>"
                + "</SeriesResultCalculatorConfig>' WHERE ID = '" + eventObj.ID + "'");
            eventObj = CombinedEvent.GetById(h.Db, eventObj.CombinedEvent.ID).Events[0];
            var view = h.Make(() => new SeriesScoreboardView(h.App, h.EventHost(eventObj)));

            // As the application opens it: the series configuration is checked first.
            Assert.True(string.IsNullOrEmpty((string)h.Call(view, "CanOpenViewError")));
            h.Open(view);
            h.Ui(() => ((CheckBoxList<ISeriesResultCalculatorClass>)((IList)SiTimingViewHarness.Field(view, "seriesClasses"))[0]).SetAllValues(true));
            var transfer = (ScoreboardResultsSetsTransfer)h.Call(view, "RefreshResults", (int?)null);

            ScoreboardResultSet blueSet = Assert.Single(transfer.ResultsSets);
            Assert.Equal("Blue", blueSet.ClassName);
            ScoreboardResult[] first = Assert.Single(blueSet.Results);
            Assert.Equal("1", first[0].Text);
            Assert.Equal("Ann Lee", first[1].Text);
        }

        /// <summary>
        /// Stages S1 (controls 31, 32, 33) and S2 (34, 35, 36), each with two sectors: with Stage Times ticked
        /// and Sector Times not, the last finisher shows each stage's time and no sector.
        /// </summary>
        [Fact]
        public void LastFinisherShowsStageTimesWithoutSectorsWhenOnlyStageTimesIsTicked()
        {
            Event eventObj = h.CreateEvent("Enduro");
            Class blue = h.AddCourse(eventObj, "Blue");
            Course course = Course.GetById(eventObj, blue.Course.ID);
            h.Run(t =>
            {
                course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Time, false, true);
                course.SaveAndVariants(t);
            });
            for (int code = 31; code <= 36; code++)
            {
                CourseControl stageControl = h.AddCourseControl(course.Variants[0], h.AddControlMaster(eventObj, code), code - 30);
                h.Run(t =>
                {
                    stageControl.StageName = code < 34 ? "S1" : "S2";
                    stageControl.Save(t);
                });
            }
            EntryEvent ann = h.AddEntry(eventObj, Class.GetById(eventObj, blue.ID), "Ann", "Lee", 1001);
            var view = h.Make(() => new LastFinisherScoreboardView(h.App, h.EventHost(eventObj), true));
            h.Open(view);
            object control = SiTimingViewHarness.Field(view, "lastFinisherControl");
            h.Ui(() => ((CheckBoxList<LastFinisherControl.ShowFields>)SiTimingViewHarness.Field(control, "showFields")).ValueFlags = LastFinisherControl.ShowFields.StageTimes);

            string[] texts = (string[])h.Call(control, "GetLastFinisherTexts", ann, null);

            Assert.Equal(new[] { "S1 Stage: ", "S2 Stage: " }, texts[5].Split(new[] { "\r\n" }, StringSplitOptions.None));
        }

        /// <summary>With the event's one relay class, Relay Results shows that class's team that has run.</summary>
        [Fact]
        public void RelayResultsShowTheTeamsOfTheOnlyRelayClass()
        {
            Event eventObj = h.CreateEvent("Relay", isRelay: true);
            EntryEvent runner = AddRelayTeamRunner(eventObj, RadioCourse(eventObj, "Leg A"), 7, 5005);
            h.AddReadout(runner, SiTimingViewHarness.Punch(5005, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(5005, 31, StationMode.Control, 10, 7));
            var view = h.Make(() => new RelayResultsView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            Assert.Contains(h.GridRows((GridNoData)SiTimingViewHarness.Field(view, "results")), row => Array.IndexOf(row, "Team 7") >= 0);
        }

        [Fact]
        public void MembershipCheckSeriesFindsTheCompetitorByNumberInTheOtherSeriesEvent()
        {
            var bof = MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.BritishOrienteering);
            Event first = h.CreateEvent("League 1", configure: combinedEvent => combinedEvent.MembershipTypes = new[] { bof });
            Event second = h.CreateEvent("League 2", configure: combinedEvent => combinedEvent.MembershipTypes = new[] { bof });
            h.Sql("UPDATE Event SET SeriesName = 'League' WHERE ID IN ('" + first.ID + "', '" + second.ID + "')");
            AddMember(first, "Ann", "Lee", "123456");
            AddMember(second, "Ann", "Lee", "123456");
            second = CombinedEvent.GetById(h.Db, second.CombinedEvent.ID).Events[0];
            var view = h.Make(() => new MembershipCheckSeriesView(h.App, h.EventHost(second), false));
            h.Open(view);

            Assert.Equal("League 1", (string)h.Call(view, "FoundDetailsTitle", 0));
            object found = h.Call(view, "FindDetailsByNumber", 0, "123456");
            Assert.NotNull(found);
            Assert.Equal(new ForenameSurname("Ann", "Lee"), found.GetType().GetProperty("Name").GetValue(found));
        }

        private void AddMember(Event eventObj, string forename, string surname, string number)
        {
            Class classObj = h.AddCourse(eventObj, "Blue");
            h.Run(t =>
            {
                Entry entry = new Entry(eventObj.CombinedEvent);
                entry.Save(t);
                Competitor competitor = new Competitor(entry, 1);
                competitor.ForenameSurname = new ForenameSurname(forename, surname);
                competitor.SetMembershipNumber(eventObj.CombinedEvent.MembershipTypes[0], number);
                competitor.Save(t);
                EntryEvent entryEvent = new EntryEvent(entry, new EntryEventKey(eventObj, 1));
                entryEvent.Class = classObj;
                entryEvent.Save(t);
            });
        }

        /// <summary>Relay class "Men" of one leg; team of this number with its runner on the class given.</summary>
        private EntryEvent AddRelayTeamRunner(Event eventObj, Class legClass, int teamNumber, int cardNumber)
        {
            RelayTeam team = null;
            h.Run(t =>
            {
                RelayClass relayClass = new RelayClass(eventObj);
                relayClass.Name = "Men";
                relayClass.SetLegsConfig(new[] { new RelayLegConfig { LegNumber = 1, Parallel = 1 } });
                relayClass.Save(t, false, false);
                team = new RelayTeam(relayClass);
                team.TeamNumber = teamNumber;
                team.TeamName = "Team " + teamNumber;
                team.NonCompetitive = false;
                team.Save(t);
                team.CreateOrRemoveEntriesForNumLegs(t);
                EntryEvent runner = team.GetEntryEvent(new RelayClass.LegAndParallelNumber(1, 1));
                runner.Class = legClass;
                runner.Save(t);
                SiCard siCard = new SiCard(runner, cardNumber);
                siCard.Competitor = runner.Entry.Competitors[0];
                siCard.Save(t);
            });
            return EntryEvent.GetById(eventObj, team.GetEntryEvent(new RelayClass.LegAndParallelNumber(1, 1)).ID);
        }
    }
}
