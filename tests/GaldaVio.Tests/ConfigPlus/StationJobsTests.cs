using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ConfigPlus's station jobs, driven through its own Program (Main: data folder, settings, log,
    /// languages) and FormMain against the station stand-in (stubs/StationSimulator) on a
    /// pseudo-terminal: reading the settings, writing a new code number, the clock, the backup
    /// memory with its CSV export, a card read-out, the device protocol CSV, and a code number that
    /// the operating mode does not allow being refused.
    /// Program.Main runs once per process (it ends the process when its window closes), so all
    /// tests share one running ConfigPlus and one station. Under Mono the port opens only with
    /// MONO_CONFIG pointing at the stand-in's mono-pty.config; the tests need a display (xvfb-run).
    /// </summary>
    [Collection("ConfigPlus")]
    public class StationJobsTests : IClassFixture<ConfigPlusHost>
    {
        private readonly ConfigPlusHost _host;

        public StationJobsTests(ConfigPlusHost host)
        {
            _host = host;
        }

        [Fact]
        public void ReadingTheStationFillsTheSettingsPanelAndWritesAProtocolLine()
        {
            _host.Station.Apply("mode", "Control");
            _host.Station.Apply("code", "47");
            var linesBefore = _host.ProtocolLines().Count;

            _host.ReadSettings();

            Assert.Equal(47m, _host.Driver.Get("udConfigCodeNumber", "Value"));
            Assert.Equal("512345", _host.Driver.Get("txtSerialNo", "Text"));
            var lines = _host.ProtocolLines();
            Assert.True(lines.Count > linesBefore, "no protocol line for the read");
            Assert.Contains("512345", lines.Last());
            Assert.Contains("ConfigRead", lines.Last());
            // The mode column names the station's mode by its own name.
            Assert.Contains("Control", lines.Last().Split(CultureInfo.CurrentCulture.TextInfo.ListSeparator[0]));
        }

        [Fact]
        public void ApplyingANewCodeNumberWritesItToTheStation()
        {
            _host.Station.Apply("mode", "Control");
            _host.Station.Apply("code", "47");
            _host.ReadSettings();
            var linesBefore = _host.ProtocolLines().Count;

            _host.Driver.Set("udConfigCodeNumber", "Value", 52m);
            _host.RunAndWait("btnConfigApply_Click", () => _host.Station.CodeNumber == 52);

            Assert.Equal(52, _host.Station.CodeNumber);
            _host.WaitIdle();
            Assert.Contains(_host.ProtocolLines().Skip(linesBefore), line => line.Contains("ConfigWritten"));

            // A new read shows the written code number.
            _host.Driver.Set("udConfigCodeNumber", "Value", 40m);
            _host.ReadSettings();
            Assert.Equal(52m, _host.Driver.Get("udConfigCodeNumber", "Value"));
        }

        [Fact]
        public void ACodeNumberOutsideTheModesRangeIsRefused()
        {
            _host.Station.Apply("mode", "Control");
            _host.Station.Apply("code", "47");
            _host.ReadSettings();
            var linesBefore = _host.ProtocolLines().Count;

            // Control stations take code numbers 31 to 255: the program warns, and "No" keeps the
            // station as it is.
            _host.Driver.Set("udConfigCodeNumber", "Value", 10m);
            var warning = _host.Driver.AnswerNextDialog("btnConfigApply_Click", DialogResult.No);
            _host.WaitIdle();

            Assert.Contains("31", warning);
            Assert.Contains("255", warning);
            Thread.Sleep(1000);
            Assert.Equal(47, _host.Station.CodeNumber);
            Assert.DoesNotContain(_host.ProtocolLines().Skip(linesBefore), line => line.Contains("ConfigWritten"));
        }

        [Fact]
        public void TheClockIsReadAndSet()
        {
            _host.Station.Apply("clock-offset", "3600");
            _host.ReadSettings();

            _host.RunAndWait("btnClockGetTime_Click", () => _host.Driver.ProgressClosed);
            Assert.InRange(_host.Driver.StationToPcTimeDifferenceSeconds(), 3595, 3605);

            _host.RunAndWait("btnClockSetTime_Click",
                () => Math.Abs((_host.Station.Clock - DateTime.Now).TotalSeconds) < 3);
            Assert.InRange((_host.Station.Clock - DateTime.Now).TotalSeconds, -3, 3);
        }

        [Fact]
        public void TheBackupMemoryIsReadAndExportedToCsv()
        {
            _host.Station.Apply("mode", "Control");
            _host.Station.Apply("code", "47");
            _host.Station.Apply("backup", "8123456 10:15:20");
            _host.Station.Apply("backup", "2123457 10:16:30");
            _host.ReadSettings();

            _host.RunAndWait("_readMemory", () => _host.Driver.Rows("lstVwConfigMemory").Length >= 2);
            var rows = _host.Driver.Rows("lstVwConfigMemory");
            Assert.Contains(rows, row => row.Contains("8123456"));
            Assert.Contains(rows, row => row.Contains("2123457"));

            var csv = Path.Combine(_host.DataFolder, "backup_export.csv");
            _host.Driver.AnswerExportDialog("btnMemoryExport_Click", csv);
            _host.WaitFor(() => File.Exists(csv));
            _host.WaitIdle();
            Assert.True(File.Exists(csv), "no CSV file");
            var text = File.ReadAllText(csv);
            Assert.Contains("8123456", text);
            Assert.Contains("2123457", text);
            Assert.Contains("10:15:20", text);
        }

        [Fact]
        public void ACardReadOutShowsInTheCardList()
        {
            _host.Station.Apply("mode", "ReadSiCards");
            _host.ReadSettings();
            _host.RunAndWait("btnReadCards_Click", () => (bool)_host.Driver.Get("btnViewReadCards", "Checked") && _host.Driver.ProgressClosed);

            _host.Station.InsertCard("8654321 S,10:00;31,10:05;32,10:09:12;F,10:20");

            _host.WaitFor(() => _host.Driver.Rows("lstVwConfigReadCards").Length > 0, 20000);
            _host.WaitIdle();
            var row = _host.Driver.Rows("lstVwConfigReadCards").Last();
            Assert.Contains("8654321", row);
        }
    }

    [CollectionDefinition("ConfigPlus", DisableParallelization = true)]
    public class ConfigPlusCollection
    {
    }

    /// <summary>
    /// Starts the station stand-in and ConfigPlus (once per process) in an application domain of
    /// its own, where ConfigPlus.exe is the entry assembly as when it is started on its own; its
    /// data folder is a new temporary folder (XDG_CONFIG_HOME).
    /// </summary>
    public sealed class ConfigPlusHost : IDisposable
    {
        private static readonly Lazy<ConfigPlusHost> Running = new Lazy<ConfigPlusHost>(() => new ConfigPlusHost(true));

        public StationSimulator.Station Station { get; private set; }
        public string DataFolder { get; private set; }
        public string ProtocolFile { get; private set; }
        public ConfigPlusDriver Driver { get; private set; }

        public ConfigPlusHost()
        {
            var running = Running.Value;
            Station = running.Station;
            DataFolder = running.DataFolder;
            ProtocolFile = running.ProtocolFile;
            Driver = running.Driver;
        }

        private ConfigPlusHost(bool start)
        {
            Station = new StationSimulator.Station();
            Station.Apply("serial", "512345");
            Station.Apply("product", "BSF8");
            Station.Apply("mode", "Control");
            Station.Apply("code", "47");
            Station.Start();

            var root = Path.Combine(Path.GetTempPath(), "configplus-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            DataFolder = Path.Combine(root, "GaldaVio", "ConfigPlus");
            Directory.CreateDirectory(DataFolder);
            ProtocolFile = Path.Combine(DataFolder, "protocol.csv");

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigPlus.exe");
            // No shadow copy: ConfigPlus reads its languages folder beside ConfigPlus.exe.
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ShadowCopyFiles = "false";
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            var domain = AppDomain.CreateDomain("ConfigPlus", null, setup);
            Driver = (ConfigPlusDriver)domain.CreateInstanceAndUnwrap(typeof(ConfigPlusDriver).Assembly.FullName, typeof(ConfigPlusDriver).FullName);

            // The settings file names the station's port as the last device, so the device list
            // offers and selects it; the warnings that can be muted are muted, except the code
            // number range warning.
            Driver.WriteSettings(exe, Path.Combine(DataFolder, "ConfigPlus.settings"), Station.PortName, ProtocolFile);

            var thread = new Thread(() => domain.ExecuteAssembly(exe)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            WaitFor(() => Driver.IsReady, 60000);
            WaitIdle();
        }

        public void WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Waits until no progress dialog is open and the UI thread has handled its queue.
        /// </summary>
        public void WaitIdle()
        {
            WaitFor(() => Driver.ProgressClosed, 20000);
            Driver.DoEvents();
        }

        public void RunAndWait(string formMainMethod, Func<bool> done, int timeoutMs = 20000)
        {
            Driver.Call(formMainMethod);
            WaitFor(done, timeoutMs);
            WaitIdle();
        }

        public void ReadSettings()
        {
            // A prompt left open by an earlier test is closed first.
            Driver.CloseProgress();
            WaitIdle();
            var linesBefore = ProtocolLines().Count;
            RunAndWait("_readDevice", () => ProtocolLines().Count > linesBefore);
        }

        /// <summary>Clicks View punch from the home screen; true when the punch view opened within 10 s.</summary>
        public bool ViewPunchesOpens()
        {
            Driver.CloseProgress();
            WaitIdle();
            Driver.Call("btnHomeScreen_Click");
            WaitIdle();
            Driver.Call("btnViewPunches_Click");
            var end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end && !(bool)Driver.Get("btnViewPunches", "Checked"))
                Thread.Sleep(200);
            return (bool)Driver.Get("btnViewPunches", "Checked");
        }

        public List<string> ProtocolLines()
        {
            if (!File.Exists(ProtocolFile))
                return new List<string>();
            using (var stream = new FileStream(ProtocolFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(line => !line.StartsWith("Date" + CultureInfo.CurrentCulture.TextInfo.ListSeparator)).ToList();
        }

        public void Dispose()
        {
            // ConfigPlus keeps running until the test process ends (closing it ends the process).
        }
    }

    /// <summary>
    /// Lives in ConfigPlus's application domain and works FormMain on its UI thread, reaching
    /// ConfigPlus's Program and FormMain (internal and private members) by reflection.
    /// </summary>
    public sealed class ConfigPlusDriver : MarshalByRefObject
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public override object InitializeLifetimeService() => null;

        private static Assembly ConfigPlus => AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "ConfigPlus");
        private static Type Program => ConfigPlus.GetType("GaldaVio.ConfigPlus.Program");
        private static object StaticField(string name) => Program.GetField(name, Any).GetValue(null);
        private static Form MainForm => StaticField("MainForm") as Form;

        private static T Ui<T>(Func<T> func) => (T)MainForm.Invoke(func);

        private static object ControlOf(string name) => MainForm.GetType().GetField(name, Any).GetValue(MainForm);

        public void WriteSettings(string exe, string settingsFile, string lastDeviceName, string protocolFile)
        {
            var assembly = Assembly.LoadFrom(exe);
            var settingsType = assembly.GetType("GaldaVio.ConfigPlus.ApplicationSettings");
            var settings = Activator.CreateInstance(settingsType);
            settingsType.GetProperty("LastDeviceName").SetValue(settings, lastDeviceName);
            settingsType.GetProperty("DeviceLogFilePath").SetValue(settings, protocolFile);
            settingsType.GetProperty("DeviceLogManualPath").SetValue(settings, true);
            settingsType.GetProperty("ShowQuickTips").SetValue(settings, false);
            // Checked today: no update check goes to the network at the start.
            settingsType.GetProperty("UpdateLastCheck").SetValue(settings, DateTime.Today);
            settingsType.GetProperty("FwUpdateLastCheck").SetValue(settings, DateTime.Today);
            var mask = settingsType.GetProperty("MessageMask");
            mask.SetValue(settings, Enum.ToObject(mask.PropertyType, 0xFFFF & ~32));
            settingsType.GetMethod("Serialize").Invoke(null, new[] { settingsFile, settings });
        }

        public bool IsReady
        {
            get
            {
                try
                {
                    var form = MainForm;
                    return form != null && form.IsHandleCreated && Ui(() => form.Visible);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool ProgressClosed => StaticField("ProgressForm") == null;

        public void CloseProgress() => Ui(() => { Program.GetMethod("ProgressCloseDialog", Any).Invoke(null, null); return true; });

        public void DoEvents() => Ui(() => { Application.DoEvents(); return true; });

        /// <summary>
        /// Runs what FormMain does when its window closes (File > Exit, the close box) without
        /// closing it (ConfigPlus's closing ends the process), and tells whether the station's
        /// connection is still open afterwards.
        /// </summary>
        public bool DeviceOpenAfterClosing() => Ui(() =>
        {
            MainForm.GetType().GetMethod("FormMain_FormClosing", Any).Invoke(MainForm, new object[] { MainForm, new FormClosingEventArgs(CloseReason.UserClosing, false) });
            dynamic comm = StaticField("SiComm");
            return (bool)comm.IsOpen;
        });

        /// <summary>
        /// Starts a (private) FormMain method on the UI thread without waiting for it: a click
        /// handler, or a method that takes the current target device.
        /// </summary>
        public void Call(string method)
        {
            var info = MainForm.GetType().GetMethods(Any).First(m => m.Name == method);
            var parameters = info.GetParameters();
            MainForm.BeginInvoke(new System.Action(() =>
            {
                object[] args;
                if (parameters.Length == 2 && parameters[1].ParameterType == typeof(EventArgs))
                    args = new object[] { null, EventArgs.Empty };
                else
                    args = parameters.Select((p, i) => i == 0 ? MainForm.GetType().GetField("_currentTargetDevice", Any).GetValue(MainForm)
                        : p.HasDefaultValue ? p.DefaultValue : Activator.CreateInstance(p.ParameterType)).ToArray();
                info.Invoke(MainForm, args);
            }));
        }

        public object Get(string control, string property) =>
            Ui(() => { var c = ControlOf(control); return c.GetType().GetProperty(property).GetValue(c); });

        public void Set(string control, string property, object value) =>
            Ui(() => { var c = ControlOf(control); c.GetType().GetProperty(property).SetValue(c, value); return true; });

        /// <summary>
        /// Sets a control's property on the UI thread without waiting, for a change whose handler
        /// may open a modal dialog.
        /// </summary>
        public void SetLater(string control, string property, object value) =>
            MainForm.BeginInvoke(new System.Action(() => { var c = ControlOf(control); c.GetType().GetProperty(property).SetValue(c, value); }));

        public string[] Rows(string listView) => Ui(() => ((ListView)ControlOf(listView)).Items.Cast<ListViewItem>()
            .Select(item => string.Join(";", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray());

        public double StationToPcTimeDifferenceSeconds() => Ui(() =>
        {
            dynamic comm = StaticField("SiComm");
            TimeSpan difference = comm.Device.DeviceTime.StationToPcTimeDiff;
            return difference.TotalSeconds;
        });

        /// <summary>
        /// Starts a FormMain method that opens a modal message dialog, answers it and returns its
        /// texts.
        /// </summary>
        public string AnswerNextDialog(string method, DialogResult answer)
        {
            var before = Ui(() => Application.OpenForms.Cast<Form>().ToList());
            Call(method);
            Form dialog = null;
            var end = DateTime.Now.AddSeconds(15);
            while ((dialog = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f) && f.Modal && f.Visible
                       && f.GetType().Name != "FormProgress" && f.GetType().Name != "FormBackground"))) == null)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("no dialog");
                Thread.Sleep(100);
            }
            // Mono's MessageBox draws its text itself (MessageBoxForm.msgbox_text), not in a control.
            var text = Ui(() => string.Join("\n", AllControls(dialog).Select(c => c.Text)
                .Prepend(dialog.GetType().GetField("msgbox_text", Any)?.GetValue(dialog) as string)));
            Ui(() => dialog.DialogResult = answer);
            return text;
        }

        /// <summary>
        /// Starts a FormMain method that opens the export dialog, fills in the file name and
        /// confirms it.
        /// </summary>
        public void AnswerExportDialog(string method, string fileName)
        {
            Call(method);
            Form dialog = null;
            var end = DateTime.Now.AddSeconds(15);
            while ((dialog = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "FormExportFile" && f.Visible))) == null)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("no export dialog");
                Thread.Sleep(100);
            }
            Ui(() =>
            {
                AllControls(dialog).OfType<TextBox>().First(t => t.Name == "txtFileName").Text = fileName;
                AllControls(dialog).OfType<ComboBox>().First(c => c.Name == "cmbAfterAction").SelectedIndex = 0;
                AllControls(dialog).OfType<Button>().First(b => b.Name == "btnOk").PerformClick();
                return true;
            });
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in AllControls(child))
                    yield return grandChild;
            }
        }
    }
}
