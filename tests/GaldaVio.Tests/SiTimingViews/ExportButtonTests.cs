// 016 WinBase Button: the export views whose buttons carry Up (back) or Save / Print for their file write
// open, the Up button goes back, and the write button (shown as Write File) writes the file from the event the test
// writes into the stand-in database; Create Card List lists the card read out on the station stand-in
// (stubs/StationSimulator, run with its MONO_CONFIG). Uses Harness.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.RelayClassConfig;
using GaldaVio.WinBase;
using Xunit;
using Forms = System.Windows.Forms;
using View = GaldaVio.WinBase.View;

namespace GaldaVioTests.SiTimingViews
{
    [Collection("Database")]
    public class SiTimingViews_ExportButtonTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sitimingviews_" + Guid.NewGuid().ToString("N"));

        public SiTimingViews_ExportButtonTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            h.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExportViewsGoBackWithUpAndWriteTheirFileWithTheirWriteButton()
        {
            // Create Card List names the licensed club as the cards' owner.
            h.WriteLicence("Test Club");
            // Ann (bib 101) has been read out at the stop control; Bob (bib 102) has punched control 31 but not finished.
            Event eventObj = h.CreateEvent("Spring Cup", configure: c => c.BibNumberTypeEntry =
                new GaldaVio.SiTimingBase.BibNumberTypeConfig.BibNumberTypeConfig { Label = "Bib Number", ShortLabel = "Bib", Numeric = true });
            Class blue = h.AddCourse(eventObj, "Blue");
            h.AddDownloadControl(eventObj);
            EntryEvent ann = h.AddEntry(eventObj, blue, "Ann", "Lee", 1001);
            EntryEvent bob = h.AddEntry(eventObj, blue, "Bob", "Hay", 1002);
            h.Run(t => { ann.Entry.BibNumberAndColour = new BibNumberAndColour("101", null); ann.Entry.Save(t); });
            h.Run(t => { bob.Entry.BibNumberAndColour = new BibNumberAndColour("102", null); bob.Entry.Save(t); });
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 10, StationMode.RDO, 10, 30));
            h.AddReadout(bob, SiTimingViewHarness.Punch(1002, 31, StationMode.Control, 10, 5));
            Event relay = h.CreateEvent("Relay", isRelay: true);
            AddRelayTeam(relay, h.AddCourse(relay, "Gaffle A"));
            CourseVariant variant = Course.GetById(eventObj, blue.Course.ID).Variants[0];

            // Each opens; an Up button goes back to the view that opened it, the others write.
            var views = new Func<View>[]
            {
                () => new ExportCsvEntriesView(h.App, h.EventHost(eventObj)), () => new ExportLapsView(h.App, h.EventHost(eventObj)),
                () => new ExportMapView(h.App, h.CourseVariantHost(variant)), () => new ExportFinishLynxEntriesView(h.App, h.EventHost(eventObj)),
                () => new ExportCSVRelayResultsView(h.App, h.EventHost(relay)), () => new ExportCSVCombinedEventResultsView(h.App, h.EventHost(eventObj)),
                () => new CreateCardListView(h.App, h.SingletonHost()), () => new CreateCardListRadioTestView(h.App, h.SingletonHost()),
                () => new ExportSafetyCheckOutstandingView(h.App, h.EventHost(eventObj)), () => new ETADumpView(h.App, h.EventHost(eventObj)),
                () => new RelayTeamSetupExportView(h.App, h.EventHost(relay)),
            };
            foreach (Func<View> create in views)
            {
                View view = h.Make(create);
                h.Open(view);
                if (Click(view, "Up")) Assert.Same(view.ParentView, h.App.CurrentOpenView);
                else Assert.Contains("Write File", Buttons(view).Select(SiTimingViewHarness.FullText));
            }

            // Export CSV Entries writes with the application's Write File (Alt+W): the entries.
            string entries = Write(h.Make(() => new ExportCsvEntriesView(h.App, h.EventHost(eventObj))), "csvControl", null);
            Assert.Contains("Ann", entries);
            Assert.Contains("Hay", entries);

            // Export FinishLynx Event File writes with Write File (Alt+W): each entry line (",bib,,surname,...") carries its own bib.
            string lynx = Write(h.Make(() => new ExportFinishLynxEntriesView(h.App, h.EventHost(eventObj))), "filename", null);
            Assert.DoesNotContain("BibNumberAndColour", lynx);
            Assert.Equal(new[] { "101 Lee", "102 Hay" }, lynx.Split('\n').Where(l => l.StartsWith(","))
                .Select(l => l.Split(',')).Select(c => c[1] + " " + c[3]).OrderBy(l => l));

            // Export Outstanding Participants (its button set Save): who has not finished.
            string outstanding = Write(h.Make(() => new ExportSafetyCheckOutstandingView(h.App, h.EventHost(eventObj))), "filename", "Write File");
            Assert.Contains("Bob", outstanding);
            Assert.DoesNotContain("Ann", outstanding);

            // Relay Team Set-up Export (its button set Print): a heading, then one line for the team with its legs.
            string[] teams = Write(h.Make(() => new RelayTeamSetupExportView(h.App, h.EventHost(relay))), "exportFile", "Write File").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, teams.Length);
            Assert.True(new[] { "Men", "Team 7", "Ann Lee", "Bob Hay", "Gaffle A", "5005", "5006" }.All(teams[1].Contains), teams[1]);

            // Create Card List (its button set Save): the card read out on the station.
            using (StationSimulator.Station station = new StationSimulator.Station())
            {
                station.Apply("mode", "ReadSiCards");
                station.Start();
                h.Ui(() => h.App.WriteIniSetting("COMPort", station.PortName));
                var cards = h.Make(() => new CreateCardListView(h.App, h.SingletonHost()));
                h.Open(cards);
                Assert.True(Click(cards, "Connect"));
                // Hide is enabled once the station has been checked and connected.
                h.WaitForText(() => string.Join("|", Buttons(cards).Select(SiTimingViewHarness.FullText)), "Hide");
                station.InsertCard("2001234 S,10:00:00;31,10:05:00;F,10:20:00");
                h.WaitForText(() => string.Join("|", Labels(cards)), "Count: 1");
                Assert.Contains("2001234", Write(cards, "filename", "Write File"));
            }
        }

        /// <summary>Opens the view (if not open), names the file of its CSV control (or file box), writes with the button (or Alt+W) and returns the file.</summary>
        private string Write(View view, string csvControl, string button)
        {
            if (h.App.CurrentOpenView != view) h.Open(view);
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".csv");
            // The file box gives the name its own extension when it lacks one (FinishLynx: .evt).
            file = h.Ui(() =>
            {
                object control = SiTimingViewHarness.Field(view, csvControl);
                TextBoxBrowseFile box = control as TextBoxBrowseFile ?? (TextBoxBrowseFile)SiTimingViewHarness.Field(control, "filename");
                box.Value = file;
                return box.Value;
            });
            if (button == null) h.Ui(() => h.App.DoAction(WinAction.WriteFile));
            else Assert.True(Click(view, button));
            h.WaitForBackground();
            Assert.True(File.Exists(file), string.Join("|", h.Messages()));
            return File.ReadAllText(file);
        }

        /// <summary>Relay class "Men" of two legs; team 7 with Ann Lee (5005) and Bob Hay (5006) on the gaffle given.</summary>
        private void AddRelayTeam(Event eventObj, Class gaffle)
        {
            h.Run(t =>
            {
                RelayClass relayClass = new RelayClass(eventObj);
                relayClass.Name = "Men";
                relayClass.SetLegsConfig(new[] { new RelayLegConfig { LegNumber = 1, Parallel = 1 }, new RelayLegConfig { LegNumber = 2, Parallel = 1 } });
                relayClass.Save(t, false, false);
                RelayTeam team = new RelayTeam(relayClass);
                team.TeamNumber = 7;
                team.TeamName = "Team 7";
                team.NonCompetitive = false;
                team.Save(t);
                team.CreateOrRemoveEntriesForNumLegs(t);
                string[][] names = { new[] { "Ann", "Lee" }, new[] { "Bob", "Hay" } };
                for (int leg = 1; leg <= 2; leg++)
                {
                    EntryEvent runner = team.GetEntryEvent(new RelayClass.LegAndParallelNumber(leg, 1));
                    runner.Class = gaffle;
                    runner.Save(t);
                    runner.Entry.Competitors[0].ForenameSurname = new ForenameSurname(names[leg - 1][0], names[leg - 1][1]);
                    runner.Entry.Competitors[0].Save(t);
                    SiCard siCard = new SiCard(runner, 5004 + leg);
                    siCard.Competitor = runner.Entry.Competitors[0];
                    siCard.Save(t);
                }
            });
        }

        private List<Forms.Button> Buttons(View view)
        {
            return h.Ui(() => SiTimingViewHarness.AllControls((Forms.Control)SiTimingViewHarness.Field(view, "viewPanel")).OfType<Forms.Button>().Where(b => b.Visible && b.Enabled).ToList());
        }

        private List<string> Labels(View view)
        {
            return h.Ui(() => SiTimingViewHarness.AllControls((Forms.Control)SiTimingViewHarness.Field(view, "viewPanel")).OfType<Forms.Label>().Select(l => l.Text).ToList());
        }

        /// <summary>As the user clicks the shown button with this text; false when there is none.</summary>
        private bool Click(View view, string text)
        {
            Forms.Button button = Buttons(view).FirstOrDefault(b => SiTimingViewHarness.FullText(b) == text);
            if (button != null) h.Ui(() => button.PerformClick());
            return button != null;
        }
    }
}
