using System;
using System.IO;
using System.Reflection;
using System.Threading;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.WinBase;
using GaldaVioTests.SiTimingViews;
using Xunit;
using Forms = System.Windows.Forms;

namespace GaldaVio.Tests
{
    /// <summary>
    /// WinBase views, each the first view of an application window of its own under Xvfb.
    /// </summary>
    [Collection("AppDataEnvironment")]
    public class WinBaseViewsTests : IDisposable
    {
        private class ViewsApplication : WinApplication
        {
            public View First;
            public override string Name { get { return "WinBase Views Test"; } }
            public override View StartView { get { return First; } }
            public void Run() { InitialiseApplication(); }
        }

        private class HomeView : View, IHomeView
        {
            public HomeView(ViewsApplication application) : base(application, null) { }
            public string HomeName { get { return "Test"; } }
            public override string GetName() { return "Test Home"; }
            protected override void DelayedBuild() { }
        }

        private class AmountView : View
        {
            /// <summary>
            /// Set on the window thread in DelayedBuild and polled from the test thread through the
            /// built check in Run.
            /// </summary>
            public volatile TextBoxDecimal Amount;
            public AmountView(ViewsApplication application) : base(application, null) { }
            public override string GetName() { return "Amount"; }
            protected override void DelayedBuild()
            {
                TextBoxDecimal amount = new TextBoxDecimal(this);
                amount.Label = "Amount";
                // Assigned last, so a non-null Amount means the label is already set.
                Amount = amount;
            }
        }

        private class RadioView : ReadRadioControlViewBase<ViewsApplication>
        {
            public RadioView(ViewsApplication application) : base(application, null, true) { }
            protected override void SavePunch(PunchData punchData) { }
            protected override StationConfigCourse[] GetAllowedStationConfig() { return new StationConfigCourse[0]; }
            public bool Connected { get { return PortsOpen(); } }
            public void Disconnect() { ClosePorts(); }
        }

        private readonly string appData;
        private readonly string oldAppData;
        private readonly string oldLocalAppData;

        public WinBaseViewsTests()
        {
            appData = Path.Combine(Path.GetTempPath(), "winbase-views-" + Guid.NewGuid().ToString("N"));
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
            try { Directory.Delete(appData, true); } catch (IOException) { }
        }

        /// <summary>
        /// The result is written on the window thread before Invoke returns, so it can be read here
        /// without a lock.
        /// </summary>
        private static T OnWindow<T>(Func<T> function)
        {
            T result = default(T);
            Forms.Application.OpenForms[0].Invoke((Action)(() => { result = function(); }));
            return result;
        }

        /// <summary>
        /// Walks up the base types, because DeclaredOnly with NonPublic finds private fields only
        /// on the type that declares them. Throws MissingFieldException if no type has the field.
        /// </summary>
        private static object Field(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) return field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        private static Forms.Button FindButton(Forms.Control parent, string text)
        {
            foreach (Forms.Control control in parent.Controls)
            {
                if (control is Forms.Button && control.Text.Trim() == text && control.Visible) return (Forms.Button)control;
                Forms.Button inner = FindButton(control, text);
                if (inner != null) return inner;
            }
            return null;
        }

        [Fact]
        public void HomeOnTheHomeViewLeavesItOpen()
        {
            Run(application => new HomeView(application), view => true, (application, home) =>
            {
                // OnWindow takes a Func, so actions without a value return 0.
                OnWindow(() => { application.DoAction(WinAction.Home); return 0; });
                Assert.Same(home, OnWindow(() => application.CurrentOpenView));
            });
        }

        [Fact]
        public void ANumberTooLargeForADecimalFailsValidationWithItsMessage()
        {
            Run(application => new AmountView(application), view => view.Amount != null, (application, view) =>
            {
                Forms.TextBox text = (Forms.TextBox)Field(view.Amount, "textBoxControl");
                // 30 digits, about 1.23e29, is above decimal's maximum of about 7.9e28.
                OnWindow(() => { text.Text = "123456789012345678901234567890"; return 0; });
                Assert.False(OnWindow(() => view.ValidateView()));
                Assert.Equal("Please enter a valid decimal number.", view.Amount.ValidationError);
            });
        }

        [Fact]
        public void ARadioReaderIsConnectedOnceItsPortOpens()
        {
            using (CommTestPty pty = new CommTestPty())
            {
                string folder = Path.Combine(appData, "GaldaVio", "WinBaseViewsTest");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "WinBaseViewsTest.ini"), "COMPort=" + pty.PortName + "\r\nBaudRate=HighSpeed");

                Run(application => new RadioView(application), view => true, (application, view) =>
                {
                    // The Connect button is waited for, because the built check for this view is
                    // always true.
                    Assert.True(CommTestPty.WaitFor(() => OnWindow(() => FindButton(Forms.Application.OpenForms[0], "Connect") != null), 10000), "no Connect button");
                    OnWindow(() => { FindButton(Forms.Application.OpenForms[0], "Connect").PerformClick(); return 0; });
                    Assert.True(CommTestPty.WaitFor(() => OnWindow(() => view.Connected), 10000), "the port did not open: " + File.ReadAllText(application.LogFile));

                    // Connected, not still connecting: Hide can be used, Connect cannot.
                    Assert.True(OnWindow(() => ((Button)Field(view, "hide")).Enabled), "Hide is disabled");
                    Assert.False(OnWindow(() => ((Button)Field(view, "connect")).Enabled));
                    // Run's cleanup does not close ports, so the check disconnects before
                    // returning.
                    OnWindow(() => { view.Disconnect(); return 0; });
                });
            }
        }

        /// <summary>Starts the application window with the view as its first, runs the check and closes it.</summary>
        private static void Run<TView>(Func<ViewsApplication, TView> createView, Func<TView, bool> built, Action<ViewsApplication, TView> check) where TView : View
        {
            ViewsApplication application = new ViewsApplication();
            TView view = createView(application);
            application.First = view;
            Exception failure = null;
            ManualResetEvent closed = new ManualResetEvent(false);
            WindowThread.Post(() => { try { application.Run(); } catch (Exception e) { failure = e; } finally { closed.Set(); } });
            try
            {
                // built(view) holds the check back until DelayedBuild has made the view's
                // controls.
                Assert.True(CommTestPty.WaitFor(() => application.CurrentOpenView == view && built(view) && Forms.Application.OpenForms.Count > 0, 20000), "the view did not open: " + failure);
                check(application, view);
            }
            finally
            {
                if (Forms.Application.OpenForms.Count > 0)
                {
                    OnWindow(() =>
                    {
                        // The field is looked up on WinApplication itself, because GetField on the
                        // derived type does not return a private field of a base class.
                        typeof(WinApplication).GetField("justSaidYesToExitQuestion", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(application, true);
                        Forms.Application.Exit();
                        return 0;
                    });
                }
                // Bounded wait. A window that does not close in time surfaces only through the
                // failure assert or later tests.
                closed.WaitOne(10000);
            }
            Assert.Null(failure);
        }
    }

    /// <summary>
    /// SiTiming's SIRAP listener (on WinBase's SirapListenerViewBase) when its listener cannot be made.
    /// </summary>
    [Collection("Database")]
    public class WinBaseSirapListenerTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void AListenerThatCannotBeMadeOnAPortOutOfRangeIsLogged()
        {
            h.WriteLicence("Sirap Club");
            var view = h.Make(() => new SirapListenerView(h.App, h.EventHost(h.CreateEvent("Sirap"))));
            h.Open(view);
            h.Ui(() =>
            {
                ((TextBoxInteger)SiTimingViewHarness.Field(view, "port")).Value = 70000;
                ((DropDownList<string>)SiTimingViewHarness.Field(view, "ipAddress")).Value = "127.0.0.2";
            });

            // Start runs this step on a thread of its own, where an exception that escapes ends the
            // program (the test host only ends the thread): here it runs on the window thread, and
            // returns once the listener cannot be made.
            string log = h.LogWrittenBy(() =>
            {
                h.Call(view, "Listen");
                h.Call(view, "PollForData");
            });
            // Finding the exception type in the log shows it was logged rather than thrown out of
            // the calls.
            Assert.Contains("ArgumentOutOfRangeException", log);
        }
    }
}
