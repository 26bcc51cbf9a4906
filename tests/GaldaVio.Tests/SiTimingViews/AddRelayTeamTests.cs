// 014 SiTiming: Add Relay Team on a relay event with a relay class, the user's path from
// opening the view to the team's details. Uses Harness.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.RelayClassConfig;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    /// <summary>
    /// Tests in the "Database" collection never run in parallel with each other, because they share
    /// one database.
    /// </summary>
    [Collection("Database")]
    public class SiTimingViews_AddRelayTeamTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        /// <summary>
        /// Members are found by their name as a string, so renaming a field in a view breaks these
        /// tests only when they run.
        /// </summary>
        private static object F(object owner, string name)
        {
            return SiTimingViewHarness.Field(owner, name);
        }

        /// <summary>
        /// The leg controls are built with the event's classes loaded: one per leg, each offering them;
        /// the team saved through the toolbar's Save is listed in Relay Team Details with a runner per leg.
        /// </summary>
        [Fact]
        public void AddRelayTeamShowsALegPerLegWithTheEventsClassesAndSavesTheTeam()
        {
            Event eventObj = h.CreateEvent("Relay", isRelay: true);
            Class[] classes = { h.AddCourse(eventObj, "Leg A"), h.AddCourse(eventObj, "Leg B") };
            RelayClass men = new RelayClass(eventObj);
            // The class and its two legs are saved before the view is made, so the view builds its
            // leg controls from two legs.
            h.Run(t =>
            {
                men.Name = "Men";
                men.SetLegsConfig(new[] { new RelayLegConfig { LegNumber = 1, Parallel = 1 }, new RelayLegConfig { LegNumber = 2, Parallel = 1 } });
                men.Save(t, false, false);
            });
            var view = h.Make(() => new AddRelayTeamView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            string[] runners = { "Ann", "Bob" };
            h.Ui(() =>
            {
                IList legs = (IList)F(view, "entryMasterControls");
                Assert.Equal(2, legs.Count);
                ((TextBoxInteger)F(view, "teamNumber")).Value = 7;
                ((TextBoxText)F(F(view, "addModifyRelayTeamControl"), "teamName")).Value = "Hares";
                for (int i = 0; i < legs.Count; i++)
                {
                    // Each leg has Parallel = 1, so the first entry control is the leg's only one.
                    var legClass = (DropDownList<Class>)F(((IList)F(legs[i], "entryEventControls"))[0], "classObj");
                    // Every leg offers both classes, in the order they were added.
                    Assert.Equal(new[] { "Leg A", "Leg B" }, Array.ConvertAll(legClass.Data, d => d.Text));
                    // Leg i gets classes[i], so leg 2 holds "Leg B", which the last assertion
                    // checks.
                    legClass.Value = classes[i];
                    var name = (ForenameSurnameControl)F(F(F(legs[i], "entryMasterControl"), "competitorControlSingle"), "name");
                    name.Value = new ForenameSurname(runners[i], "Lee");
                }
                // Save goes through the toolbar action, not view.Save, to follow the user's path.
                h.App.DoAction(WinAction.Save);
            });

            // The class is re-read by ID, and the team is found by number 7 in the database rather
            // than in the view.
            RelayTeam team = RelayTeam.GetTeamByClassAndTeamNumber(RelayClass.GetById(eventObj, men.ID), 7);
            Assert.True(team != null, string.Join(" | ", h.Messages()));
            Host<DataTableCacheGetEvent> host = h.EventHost(eventObj);
            var details = h.Make(() =>
            {
                // The details view reads its team from the host's cache, so the cache is set
                // before the view is constructed.
                new DataTableCacheSetRelayTeam<DataTableCacheGetEvent>(host, team);
                return new RelayTeamView(h.App, host);
            });
            h.Open(details);
            List<string[]> rows = h.GridRows((GridNoData)F(details, "grid"));
            // Only the first three columns of each row are compared.
            Assert.Equal(new[] { "Leg 1|Ann Lee|Hire", "Leg 2|Bob Lee|Hire" }, rows.ConvertAll(r => string.Join("|", r, 0, 3)));
            Assert.Equal("Leg B", team.GetEntryEvent(new RelayClass.LegAndParallelNumber(2, 1)).Class.Name);
        }
    }
}
