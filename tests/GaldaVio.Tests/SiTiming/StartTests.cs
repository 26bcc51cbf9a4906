// 014 SiTiming: the program's start, run in its own window as a user runs it. The saved
// connection points at a database that does not exist yet on the SQL Server stand-in (stubs/SqlServer ->
// PostgreSQL, role galdavio/galdavio as .ci/start-servers makes it). Connect on the start view asks
// whether to create it; Yes creates it, builds its tables and opens the event list, and the toolbar
// warns that the database is not licensed. On the licensing view a club and a key are refused, as
// there is no valid licence key, and no licence is saved.
// Needs 014 out of NotYetCompiling (and the 016 / 015 members its report asks for). Runs under Xvfb.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using Xunit;
using SiTimingApplication = GaldaVio.SiTiming.SiTiming;
using Forms = System.Windows.Forms;

namespace GaldaVio.Tests.SiTiming
{
    /// <summary>
    /// SiTimingDatabase sets ReplicationQueue's static table information and the test changes
    /// APPDATA, so it runs with the other database tests and the ones that change APPDATA.
    /// </summary>
    [Collection("Database")]
    public class StartTests : IDisposable
    {
        private readonly string databaseName = "SiTimingStart_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string appData;
        private readonly string oldAppData;
        private readonly string oldLocalAppData;

        public StartTests()
        {
            appData = Path.Combine(Path.GetTempPath(), "sitiming-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appData);
            oldAppData = Environment.GetEnvironmentVariable("APPDATA");
            oldLocalAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            Environment.SetEnvironmentVariable("APPDATA", appData);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(appData, "local"));
        }

        private ConnectionString ConnectionString
        {
            get { return new ConnectionString("server=127.0.0.1,5432;database=" + databaseName + ";uid=galdavio;pwd=galdavio"); }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("APPDATA", oldAppData);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", oldLocalAppData);
            try { Database.DropDatabase(ConnectionString); } catch (Exception) { }
            try { Directory.Delete(appData, true); } catch (IOException) { }
        }

        private static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > deadline) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        private static void OnWindow(Action action)
        {
            Forms.Application.OpenForms[0].Invoke(action);
        }

        private static T OnWindow<T>(Func<T> function)
        {
            T result = default(T);
            OnWindow(() => { result = function(); });
            return result;
        }

        private static IEnumerable<Forms.Control> AllControls(Forms.Control parent)
        {
            foreach (Forms.Control control in parent.Controls)
            {
                yield return control;
                foreach (Forms.Control inner in AllControls(control)) yield return inner;
            }
        }

        private static Forms.Control MainForm { get { return Forms.Application.OpenForms[0]; } }

        private static bool Click(string text)
        {
            return OnWindow(() =>
            {
                Forms.Button button = AllControls(MainForm).OfType<Forms.Button>().FirstOrDefault(b => b.Visible && b.Enabled && b.Text.Trim() == text);
                if (button == null) return false;
                button.PerformClick();
                return true;
            });
        }

        private static bool Shows(string text)
        {
            return OnWindow(() => AllControls(MainForm).Any(c => c.Visible && !(c is Forms.TextBoxBase) && c.Text.Trim() == text));
        }

        [Fact]
        public void ConnectCreatesTheMissingDatabaseOpensTheEventListAndALicenceKeyIsRefused()
        {
            // The connection the start view offers, as "Add Database Connection" saves it.
            string folder = Path.Combine(appData, "GaldaVio", "SiTiming");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "SiTiming.ini"),
                "DataClientConnectionString0=" + ConnectionString + "\r\nDataClientDescription0=Start test\r\n");

            SiTimingApplication application = (SiTimingApplication)Activator.CreateInstance(typeof(SiTimingApplication), true);
            MethodInfo initialise = typeof(WinApplication).GetMethod("InitialiseApplication", BindingFlags.Instance | BindingFlags.NonPublic);
            Exception failure = null;
            ManualResetEvent closed = new ManualResetEvent(false);
            WindowThread.Post(() => { try { initialise.Invoke(application, null); } catch (Exception e) { failure = e; } finally { closed.Set(); } });
            try
            {
                Assert.True(WaitFor(() => Forms.Application.OpenForms.Count > 0 && application.CurrentOpenView is GaldaVio.SiTiming.StartView, 30000), "the start view did not open: " + failure);

                // Connect: the database is missing, so the program asks whether to create it.
                Assert.True(WaitFor(() => Click("Connect"), 10000), "no Connect button on the start view");
                Assert.True(WaitFor(() => Shows("Cannot find database 127.0.0.1\\" + databaseName + ". Do you want to create it?"), 20000), "the program did not ask to create the database");
                Assert.True(Click("&Yes"));

                // Created, its tables built, and the event list opened, with no events yet.
                Assert.True(WaitFor(() => application.CurrentOpenView is GaldaVio.SiTiming.EventListView, 60000), "the event list did not open: " + File.ReadAllText(application.LogFile));
                // On the program's thread: the event list reads through the same connection.
                OnWindow(() =>
                {
                    Assert.True(application.Database.IsOpen);
                    Assert.False(application.Database.DatabaseNeedsUpdating());
                    Assert.Empty(GaldaVio.SiTimingBase.CombinedEvent.GetAll(application.Database));
                });
                Assert.True(WaitFor(() => Shows("Database not licensed yet!"), 5000), "no licence warning");

                // Database Settings > Licensing: a club and a key; the key is refused.
                Assert.True(Click("Database Settings"));
                Assert.True(WaitFor(() => application.CurrentOpenView is GaldaVio.SiTiming.DatabaseSettingsView, 10000));
                Assert.True(Click("Licensing"));
                Assert.True(WaitFor(() => application.CurrentOpenView is GaldaVio.SiTiming.LicenceView, 10000));
                OnWindow(() =>
                {
                    // The club and key boxes are the two editable boxes at the top of the view.
                    Forms.TextBox[] boxes = AllControls(MainForm).OfType<Forms.TextBox>()
                        .Where(t => t.Visible && t.Enabled && !t.ReadOnly)
                        .OrderBy(t => t.PointToScreen(System.Drawing.Point.Empty).Y).ToArray();
                    boxes[0].Text = "Test Orienteering Club";
                    boxes[1].Text = "ABCD-1234-EFGH-5678";
                });
                Assert.True(Click("Save"));
                Assert.True(WaitFor(() => Shows("Invalid licence key."), 10000), "the key was not refused: " + File.ReadAllText(application.LogFile));
                Assert.True(application.CurrentOpenView is GaldaVio.SiTiming.LicenceView);
                Assert.Null(application.Database.ActiveLicence);
                Assert.True(Shows("Database not licensed yet!"));
            }
            finally
            {
                if (Forms.Application.OpenForms.Count > 0)
                {
                    OnWindow(() => Forms.Application.Exit());
                }
                closed.WaitOne(20000);
                if (application.Database.IsOpen) application.Database.Close();
            }
            Assert.Null(failure);
        }
    }
}
