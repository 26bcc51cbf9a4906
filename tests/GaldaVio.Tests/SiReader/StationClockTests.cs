using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GaldaVio.WinBase;
using GaldaVioTests.SiTimingViews;
using Xunit;
using SiTimingApplication = GaldaVio.SiTiming.SiTiming;
using Forms = System.Windows.Forms;

namespace GaldaVio.Tests
{
    /// <summary>
    /// The station's clock through 012's HardwareReader as SiTiming uses it: Station
    /// Health Check (Master), opened from GaldaVio Utilities on the start view (it needs no database
    /// and no licence), reads and sets the clock of the station stand-in (stubs/StationSimulator) on
    /// the port saved in the program's settings. Runs under Xvfb with the stand-in's MONO_CONFIG.
    /// </summary>
    [Collection("AppDataEnvironment")]
    public class StationClockTests : IDisposable
    {
        private readonly string appData;
        private readonly string oldAppData;
        private readonly string oldLocalAppData;

        /// <summary>
        /// APPDATA and LOCALAPPDATA point at a fresh temp folder, so the settings file this test
        /// writes is the one the application reads. Dispose restores the old values.
        /// </summary>
        public StationClockTests()
        {
            appData = Path.Combine(Path.GetTempPath(), "station-clock-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appData);
            oldAppData = Environment.GetEnvironmentVariable("APPDATA");
            oldLocalAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            Environment.SetEnvironmentVariable("APPDATA", appData);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(appData, "local"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("APPDATA", oldAppData);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", oldLocalAppData);
            // A delete failing with IOException is ignored, so cleanup cannot hide the test's own
            // result.
            try { Directory.Delete(appData, true); } catch (IOException) { }
        }

        /// <summary>
        /// Controls may only be touched on the thread that created them. Invoke runs the function
        /// there and waits, so the result is set before it is returned. This throws if no form is
        /// open.
        /// </summary>
        private static T OnWindow<T>(Func<T> function)
        {
            T result = default(T);
            Forms.Application.OpenForms[0].Invoke((Action)(() => { result = function(); }));
            return result;
        }

        private static bool Click(string text)
        {
            return OnWindow(() =>
            {
                // Only a visible, enabled button counts, so false means it is not usable yet.
                // Callers retry through WaitFor.
                Forms.Button button = SiTimingViewHarness.AllControls(Forms.Application.OpenForms[0]).OfType<Forms.Button>().FirstOrDefault(b => b.Visible && b.Enabled && SiTimingViewHarness.FullText(b) == text);
                if (button == null) return false;
                button.PerformClick();
                return true;
            });
        }

        /// <summary>The text of the shown label that starts with this.</summary>
        private static string Shown(string start)
        {
            return OnWindow(() => SiTimingViewHarness.AllControls(Forms.Application.OpenForms[0]).OfType<Forms.Label>().Where(l => l.Visible && l.Text.StartsWith(start)).Select(l => l.Text).FirstOrDefault());
        }

        [Fact]
        public void HealthCheckReadsTheClockWithItsFractionAndSetClockSucceeds()
        {
            using (StationSimulator.Station station = new StationSimulator.Station())
            {
                // The station's clock runs 0.4 s ahead of the PC's.
                station.Apply("clock-offset", "0.4");
                station.Start();
                string folder = Path.Combine(appData, "GaldaVio", "SiTiming");
                Directory.CreateDirectory(folder);
                // The program reads its saved port from SiTiming.ini in this folder under APPDATA,
                // so Health Check connects to the simulator's port.
                File.WriteAllText(Path.Combine(folder, "SiTiming.ini"), "COMPort=" + station.PortName + "\r\n");

                // The constructor is not public, hence nonPublic true. InitialiseApplication is a
                // non-public instance method of WinApplication, reached by reflection.
                SiTimingApplication application = (SiTimingApplication)Activator.CreateInstance(typeof(SiTimingApplication), true);
                MethodInfo initialise = typeof(WinApplication).GetMethod("InitialiseApplication", BindingFlags.Instance | BindingFlags.NonPublic);
                Exception failure = null;
                ManualResetEvent closed = new ManualResetEvent(false);
                // Initialisation runs on the window thread. An exception is kept for the assert
                // after shutdown, and closed is set in finally so the wait below always ends.
                WindowThread.Post(() => { try { initialise.Invoke(application, null); } catch (Exception e) { failure = e; } finally { closed.Set(); } });
                try
                {
                    // Any start-up exception goes into the message, so a crash shows instead of a
                    // bare timeout.
                    Assert.True(CommTestPty.WaitFor(() => Forms.Application.OpenForms.Count > 0 && application.CurrentOpenView is GaldaVio.SiTiming.StartView, 30000), "the start view did not open: " + failure);
                    Assert.True(Click("GaldaVio Utilities"));
                    Assert.True(CommTestPty.WaitFor(() => Click("Station Health Check (Master)"), 10000), "no Station Health Check (Master) on the menu");
                    Assert.True(CommTestPty.WaitFor(() => application.CurrentOpenView is GaldaVio.SiTiming.StationHealthCheckView, 10000));

                    // The checks Clock Accuracy and Set Clock, on the saved port.
                    OnWindow(() =>
                    {
                        foreach (Forms.CheckBox check in SiTimingViewHarness.AllControls(Forms.Application.OpenForms[0]).OfType<Forms.CheckBox>())
                        {
                            if (check.Text == "Clock Accuracy" || check.Text == "Set Clock") check.Checked = true;
                        }
                        // OnWindow needs a result; this 0 is discarded.
                        return 0;
                    });
                    Assert.True(Click("Connect"));
                    // On timeout the application's log is put in the message.
                    Assert.True(CommTestPty.WaitFor(() => Shown("Set Clock: ") != null, 30000), "the checks did not finish: " + File.ReadAllText(application.LogFile));

                    // Read before the set: the 0.4 s ahead, to within the 1/256 s steps the stand-in keeps.
                    string accuracy = Shown("Clock Accuracy: ");
                    // A leading + is trimmed before parsing. The 0.05 s tolerance is far wider
                    // than one 1/256 s step (about 0.004 s).
                    TimeSpan ahead = TimeSpan.Parse(accuracy.Substring("Clock Accuracy: ".Length).TrimStart('+'), CultureInfo.InvariantCulture);
                    Assert.True(Math.Abs(ahead.TotalSeconds - 0.4) < 0.05, accuracy);
                    Assert.Equal("Set Clock: Success", Shown("Set Clock: "));
                    // After Set Clock the simulator's clock must be within 0.1 s of the PC's, so
                    // the 0.4 s offset is gone.
                    Assert.True(Math.Abs((station.Clock - DateTime.Now).TotalSeconds) < 0.1, "the station's clock is " + (station.Clock - DateTime.Now) + " off");
                }
                finally
                {
                    // Exit is raised on the window thread. The posted initialisation can then
                    // return and set closed, which is waited for up to 20 s.
                    if (Forms.Application.OpenForms.Count > 0) OnWindow(() => { Forms.Application.Exit(); return 0; });
                    closed.WaitOne(20000);
                }
                // Checked after shutdown, so an exception on the window thread fails the test even
                // when every assert above passed.
                Assert.Null(failure);
            }
        }
    }
}
