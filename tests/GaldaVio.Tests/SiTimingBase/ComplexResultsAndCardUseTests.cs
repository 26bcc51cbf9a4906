// 015 SiTimingBase: a complex-scoring result, the card-use check of a relay card and the
// safety check's outstanding list, on events the test writes into the stand-in database. Uses
// SiTimingViews/Harness.cs.
using System;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.RelayClassConfig;
using GaldaVioTests.SiTimingViews;
using Xunit;

namespace GaldaVioTests
{
    [Collection("Database")]
    public class SiTimingBase_ComplexResultsAndCardUseTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        /// <summary>
        /// Settings are saved in a second transaction after the control exists. With null settings
        /// the control's complex-scoring config is left untouched.
        /// </summary>
        private CourseControl AddControl(CourseVariant variant, ControlMaster master, int number, ControlSettings settings = null)
        {
            CourseControl control = h.AddCourseControl(variant, master, number);
            if (settings != null)
                h.Run(t =>
                {
                    control.ComplexScoringConfig = settings;
                    control.Save(t);
                });
            return control;
        }

        /// <summary>
        /// Horse racing: a course that runs race 1 twice, with the horse chosen before each run. The readout
        /// is calculated, not stopped by the second run.
        /// </summary>
        [Fact]
        public void ARaceRunTwiceOnACourseStillGivesAResult()
        {
            Event eventObj = h.CreateEvent("Horses");
            Class classObj = h.AddCourse(eventObj, "Blue");
            Course course = Course.GetById(eventObj, classObj.Course.ID);
            h.Run(t =>
            {
                course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Time, true, false);
                course.ComplexScoringConfig = new CourseSettings
                {
                    HorseRacingSettings = new HorseRacingSettings
                    {
                        FormFormat = "0",
                        Horse = new[] { new HorseRacingSettingsHorse { Number = 1, Form = 10 } },
                        Race = new[] { new HorseRacingSettingsRace { Number = 1 } },
                    },
                };
                course.Save(t);
            });
            // Reloaded after the save, so the variant belongs to the saved course with its
            // options.
            CourseVariant variant = Course.GetById(eventObj, course.ID).Variants[0];
            ControlMaster stable = h.AddControlMaster(eventObj, 31), track = h.AddControlMaster(eventObj, 32);
            AddControl(variant, h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            // Run 0 adds orders 1 and 2, run 1 adds orders 3 and 4: stable then track twice, for
            // horse 1 and race 1 each time.
            for (int run = 0; run < 2; run++)
            {
                AddControl(variant, stable, 1 + 2 * run, new ControlSettings { HorseRacingHorseControl = new HorseRacingHorseControl { Number = 1 } });
                AddControl(variant, track, 2 + 2 * run, new ControlSettings { HorseRacingRaceControl = new HorseRacingRaceControl { Number = 1 } });
            }
            // The finish takes order 1000, so it sits after orders 1 to 4.
            AddControl(variant, h.AddControlMaster(eventObj, 2, StationMode.Finish), 1000);
            EntryEvent ann = h.AddEntry(eventObj, Class.GetById(eventObj, classObj.ID), "Ann", "Lee", 1001);

            // Punches run five minutes apart from 10:00 to 10:25. Start to finish is the 25
            // minutes asserted below, whatever the second run of race 1 does.
            h.AddReadout(ann,
                SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0),
                SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5),
                SiTimingViewHarness.Punch(1001, 32, StationMode.Control, 10, 10),
                SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 15),
                SiTimingViewHarness.Punch(1001, 32, StationMode.Control, 10, 20),
                SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 25));

            // Single() also requires the class to give exactly one result.
            EntryEvent result = EntryEvent.GetResults(Class.GetById(eventObj, classObj.ID)).ReturnValue.Single();
            Assert.Equal(TimeSpan.FromMinutes(25), result.Result.TotalTime);
        }

        /// <summary>
        /// A relay whose two legs are run by one runner (both legs on entry 1): the runner's card is given to
        /// the second leg as well, as the relay team views allow.
        /// </summary>
        [Fact]
        public void ARunnerOnTwoLegsOfATeamKeepsOneCardForBoth()
        {
            Event eventObj = h.CreateEvent("Relay", isRelay: true);
            Class legClass = h.AddCourse(eventObj, "Blue");
            RelayTeam team = null;
            h.Run(t =>
            {
                RelayClass relayClass = new RelayClass(eventObj);
                relayClass.Name = "Solo";
                relayClass.SetLegsConfig(new[]
                {
                    new RelayLegConfig { LegNumber = 1, Parallel = 1, EntryNumber = 1 },
                    new RelayLegConfig { LegNumber = 2, Parallel = 1, EntryNumber = 1 },
                });
                relayClass.Save(t, false, false);
                team = new RelayTeam(relayClass);
                team.TeamNumber = 7;
                team.TeamName = "Team 7";
                team.NonCompetitive = false;
                team.Save(t);
                // Both leg configs name entry 1, so both legs are created on one shared entry.
                team.CreateOrRemoveEntriesForNumLegs(t);
            });
            Func<int, EntryEvent> leg = number => EntryEvent.GetById(eventObj, team.GetEntryEvent(new RelayClass.LegAndParallelNumber(number, 1)).ID);
            // The card check below only means something if both legs resolve to the same entry.
            Assert.True(leg(1).Entry == leg(2).Entry);

            // Card 5005 is saved once per leg, for the same competitor. Leg 2 must end with
            // exactly that one card.
            foreach (int number in new[] { 1, 2 })
                h.Run(t =>
                {
                    EntryEvent runner = leg(number);
                    runner.Class = legClass;
                    runner.Save(t);
                    SiCard siCard = new SiCard(runner, 5005);
                    siCard.Competitor = runner.Entry.Competitors[0];
                    siCard.Save(t);
                });

            Assert.Equal(new[] { 5005 }, leg(2).SiCards.Select(card => card.CardNumber).ToArray());
        }

        /// <summary>
        /// Safety check: of two competitors out on the course, one has the readout of his card deleted, as
        /// Delete on the outstanding punch's details does. The outstanding list sorted by punch time still
        /// comes, with the other competitor only.
        /// </summary>
        [Fact]
        public void TheOutstandingListSortedByPunchTimeLeavesOutACardWhoseReadoutWasDeleted()
        {
            Event eventObj = h.CreateEvent("Safety");
            Class classObj = h.AddCourse(eventObj, "Blue");
            h.AddControlMaster(eventObj, 31);
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 1001);
            EntryEvent bob = h.AddEntry(eventObj, classObj, "Bob", "Hay", 1002);
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5));
            h.AddReadout(bob, SiTimingViewHarness.Punch(1002, 31, StationMode.Control, 10, 7));
            // Downloads(false)[0] takes the second competitor's only readout.
            Download read = EntryEvent.GetById(eventObj, bob.ID).SiCards[0].Downloads(false)[0].Download;
            h.Run(t =>
            {
                // The download is marked Deleted rather than removed, which is what the
                // outstanding punch's Delete does.
                read.DownloadStatus = PunchDataStatus.Deleted;
                read.Save(t);
            });

            // With false, cards whose readout was deleted are left out. The call with true below
            // counts both cards.
            SafetyCard[] outstanding = SafetyCard.GetOutstandingCards(eventObj, false, SafetyCard.SortOrder.PunchTime);

            Assert.Equal(new[] { 1001 }, outstanding.Select(card => card.CardNumber).ToArray());
            Assert.Equal(2, SafetyCard.GetOutstandingCards(eventObj, true, SafetyCard.SortOrder.PunchTime).Length);
        }
    }
}
