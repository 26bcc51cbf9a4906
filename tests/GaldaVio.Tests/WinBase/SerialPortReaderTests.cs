using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GaldaVio.Base;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// The serial port reader view of WinBase, run inside its own application window: the test
    /// opens a pseudo-terminal pair, saves its program end as the application's COMPort setting,
    /// connects the radio reader view with its Connect button and then sends station bytes on the
    /// other end. The view's 25 ms poll reads them from the port, frames them and saves each punch.
    /// A second test connects to the station stand-in (stubs/StationSimulator) in auto-send mode,
    /// so the view reads and checks the station's settings before it saves the punches.
    /// Runs under Xvfb; Mono opens a pseudo-terminal as a serial port only with the MONO_CONFIG of
    /// stubs/StationSimulator (see its README).
    /// </summary>
    [Collection("AppDataEnvironment")]
    public class SerialPortReaderTests : IDisposable
    {
        private class SerialTestApplication : WinApplication
        {
            public RadioReaderView Reader;
            public override string Name { get { return "Serial Reader Test"; } }
            public override View StartView { get { return Reader; } }
            public void Run() { InitialiseApplication(); }
        }

        private class RadioReaderView : ReadRadioControlViewBase<SerialTestApplication>
        {
            public readonly List<PunchData> Saved = new List<PunchData>();
            private readonly StationConfigCourse[] allowed;

            public RadioReaderView(SerialTestApplication application, bool isRadio = true, params StationConfigCourse[] allowed)
                : base(application, null, isRadio)
            {
                this.allowed = allowed;
            }

            protected override void SavePunch(PunchData punchData)
            {
                lock (Saved) { Saved.Add(punchData); }
            }

            protected override StationConfigCourse[] GetAllowedStationConfig() { return allowed; }

            public bool Connected { get { return PortsOpen(); } }

            /// <summary>Set once the station has passed the checks on connect.</summary>
            public volatile ConfigBase Station;

            protected override void PortOpened(ConfigBase masterConfig)
            {
                base.PortOpened(masterConfig);
                Station = masterConfig;
            }

            public void Disconnect() { ClosePorts(); }

            /// <summary>Changes a station at the wrong speed without asking.</summary>
            public bool ForceSpeedChange;
            protected override bool SpeedChangeForce { get { return ForceSpeedChange; } }
        }

        /// <summary>An auto-send punch frame: STX D3 len code SI3-SI0 td th tl tss 3-byte address CRC ETX.</summary>
        private static byte[] PunchFrame(int code, int card, int secondsInHalfDay, bool pm)
        {
            return CommTestPty.Frame(0xD3, (byte)(code >> 8), (byte)code,
                (byte)(card >> 24), (byte)(card >> 16), (byte)(card >> 8), (byte)card,
                (byte)(0x1A | (pm ? 1 : 0)), (byte)(secondsInHalfDay >> 8), (byte)secondsInHalfDay, 0, 0, 0x01, 0x08);
        }

        private readonly string appData;
        private readonly string oldAppData;
        private readonly string oldLocalAppData;

        public SerialPortReaderTests()
        {
            appData = Path.Combine(Path.GetTempPath(), "winbase-serial-" + Guid.NewGuid().ToString("N"));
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

        private static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > deadline) return false;
                Thread.Sleep(25);
            }
            return true;
        }

        private static void OnWindow(Action action)
        {
            System.Windows.Forms.Form form = System.Windows.Forms.Application.OpenForms[0];
            form.Invoke(action);
        }

        private static System.Windows.Forms.Button FindButton(System.Windows.Forms.Control parent, string text)
        {
            foreach (System.Windows.Forms.Control control in parent.Controls)
            {
                if (control is System.Windows.Forms.Button && control.Text.Trim() == text && control.Visible) return (System.Windows.Forms.Button)control;
                System.Windows.Forms.Button inner = FindButton(control, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>
        /// Starts the application window with the reader view on the window thread, with the
        /// port saved in its settings, clicks Connect, runs the check and closes the window.
        /// </summary>
        private void RunReader(string portName, Func<SerialTestApplication, RadioReaderView> createView, Action<SerialTestApplication> check)
        {
            string folder = Path.Combine(appData, "GaldaVio", "SerialReaderTest");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "SerialReaderTest.ini"), "COMPort=" + portName + "\r\nBaudRate=HighSpeed");

            SerialTestApplication application = new SerialTestApplication();
            application.Reader = createView(application);
            Exception failure = null;
            ManualResetEvent closed = new ManualResetEvent(false);
            WindowThread.Post(() => { try { application.Run(); } catch (Exception e) { failure = e; } finally { closed.Set(); } });
            bool opened = false;
            try
            {
                opened = WaitFor(() => application.CurrentOpenView == application.Reader && System.Windows.Forms.Application.OpenForms.Count > 0, 20000);
                Assert.True(opened, "the reader view did not open: " + failure);

                // The saved port is offered although the system does not list pseudo-terminals.
                OnWindow(() => FindButton(System.Windows.Forms.Application.OpenForms[0], "Connect").PerformClick());
                Assert.True(WaitFor(() => application.Reader.Connected, 10000), "the port did not open: " + File.ReadAllText(application.LogFile));

                check(application);
            }
            finally
            {
                if (System.Windows.Forms.Application.OpenForms.Count > 0)
                {
                    OnWindow(() => { if (opened) { application.Reader.Disconnect(); } System.Windows.Forms.Application.Exit(); });
                }
                closed.WaitOne(10000);
            }
            Assert.Null(failure);
            Assert.False(application.Reader.Connected);
        }

        private static PunchData[] WaitForPunches(SerialTestApplication application, int count)
        {
            RadioReaderView reader = application.Reader;
            Assert.True(WaitFor(() => { lock (reader.Saved) { return reader.Saved.Count >= count; } }, 5000), "the punches were not saved: " + File.ReadAllText(application.LogFile));
            Thread.Sleep(200);
            lock (reader.Saved) { return reader.Saved.ToArray(); }
        }

        [Fact]
        public void PunchesSentByAStationOnTheSavedPortAreReadFramedAndSaved()
        {
            using (CommTestPty pty = new CommTestPty())
            {
                RunReader(pty.PortName, application => new RadioReaderView(application), application =>
                {

                    // One punch arrives in two pieces across polls, then two in one piece.
                    byte[] first = PunchFrame(31, 8001234, 3600, true);
                    pty.Write(first.Take(6).ToArray());
                    Thread.Sleep(200);
                    pty.Write(first.Skip(6).ToArray());
                    pty.Write(PunchFrame(32, 8001234, 3725, true).Concat(PunchFrame(100, 2000123, 7200, false)).ToArray());

                    PunchData[] saved = WaitForPunches(application, 3);
                    Assert.Equal(3, saved.Length);
                    Assert.Equal(new int[] { 8001234, 8001234, 2000123 }, saved.Select(p => (int)p.CardNumber).ToArray());
                    Assert.Equal(new int?[] { 31, 32, 100 }, saved.Select(p => (int?)p.ControlCode).ToArray());
                    Assert.Equal(new TimeSpan(13, 0, 0), saved[0].PunchDateTime.TimeOfDay);
                    Assert.Equal(new TimeSpan(13, 2, 5), saved[1].PunchDateTime.TimeOfDay);
                    Assert.Equal(new TimeSpan(2, 0, 0), saved[2].PunchDateTime.TimeOfDay);
                });
            }
        }

        [Fact]
        public void AnAutoSendStationIsCheckedOnConnectAndItsPunchesAreSaved()
        {
            using (StationSimulator.Station station = new StationSimulator.Station())
            {
                station.Apply("mode", "Control");
                station.Apply("code", "31");
                station.Apply("autosend", "true");
                station.Start();

                RunReader(station.PortName, application => new RadioReaderView(application, false, new StationConfigCourse(StationMode.Control, 31)), application =>
                {
                    Assert.True(WaitFor(() => application.Reader.Station != null, 10000), "the station was not accepted: " + File.ReadAllText(application.LogFile));
                    BS789Config config = Assert.IsType<BS789Config>(application.Reader.Station);
                    Assert.Equal(31, config.ControlCode);
                    Assert.True(config.AutoSend);

                    DateTime at = DateTime.Today.AddHours(14).AddMinutes(3).AddSeconds(9);
                    station.PunchCard(StationSimulator.Card.Parse("8001234"), at);
                    station.PunchCard(StationSimulator.Card.Parse("2000123"), at.AddSeconds(4));
                    PunchData[] saved = WaitForPunches(application, 2);
                    Assert.Equal(new int[] { 8001234, 2000123 }, saved.Select(p => (int)p.CardNumber).ToArray());
                    Assert.Equal(new int?[] { 31, 31 }, saved.Select(p => (int?)p.ControlCode).ToArray());
                    Assert.Equal(at.TimeOfDay, saved[0].PunchDateTime.TimeOfDay);
                    Assert.Equal(at.AddSeconds(4).TimeOfDay, saved[1].PunchDateTime.TimeOfDay);
                });
            }
        }
        [Fact]
        public void AStationAtTheOtherSpeedIsSetToTheConnectSpeedAndThenAccepted()
        {
            using (StationSimulator.Station station = new StationSimulator.Station())
            {
                station.Apply("mode", "Control");
                station.Apply("code", "31");
                station.Apply("autosend", "true");
                // The station reports 4800 baud (system data byte 76, bit 2 clear) and reports the
                // speed it is set to from then on.
                byte[] sys = (byte[])typeof(StationSimulator.Station).GetField("_sys", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(station);
                sys[76] &= 0xFB;
                List<string> speeds = new List<string>();
                station.Log += line =>
                {
                    if (!line.StartsWith("baud rate")) return;
                    lock (speeds) { speeds.Add(line); }
                    sys[76] = (byte)(line == "baud rate 38400" ? sys[76] | 0x04 : sys[76] & 0xFB);
                };
                station.Start();

                RunReader(station.PortName, application => new RadioReaderView(application, false, new StationConfigCourse(StationMode.Control, 31)) { ForceSpeedChange = true }, application =>
                {
                    // Connected at high speed (the saved BaudRate): the station is set to it once and accepted.
                    Assert.True(WaitFor(() => application.Reader.Station != null, 15000), "the station was not accepted: " + speeds.Count + " speed changes, " + string.Join(", ", speeds.Distinct()));
                    Assert.Equal(HardwareReader.BaudRate.HighSpeed, application.Reader.Station.ConnectionType);
                    lock (speeds) { Assert.Equal(new[] { "baud rate 38400" }, speeds); }
                });
            }
        }
    }
}
