using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GaldaVioTests.OnlineServices;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// The update checks (006 UpdateCheck) of ConfigPlus and ReaderUI against the online services
    /// stand-in's update service, reached through the local update files the programs read from their
    /// current folder (ConfigPlus.update, GaldaVio.Firmware.update, ReaderUI.update).
    /// </summary>
    internal sealed class UpdateServer : IDisposable
    {
        /// <summary>
        /// A new folder each time, so runs never see update files left by another test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Taken before the constructor changes it, because the current directory is shared by the
        /// whole process.
        /// </summary>
        private readonly string _currentDirectory = Environment.CurrentDirectory;
        private readonly StandIn _server = new StandIn();

        /// <summary>Starts the stand-in and makes a new folder the current one, the update files in it.</summary>
        public UpdateServer()
        {
            Directory.CreateDirectory(_folder);
            // The programs look for their update files in the current folder.
            Environment.CurrentDirectory = _folder;
        }

        public WebServices.State State => _server.State;

        /// <summary>Holds a release in the channel folder "release" of a product path, and names it in the program's update file.</summary>
        public void Release(string updateFile, string productPath, string releaseText)
        {
            // The release text goes under update/<productPath>/release, the folder that
            // "%channel%" resolves to for the release channel.
            State.Write(releaseText, "update", productPath, "release", "release.txt");
            // %channel% is written literally, for the program to replace with its own channel.
            File.WriteAllText(updateFile, "<update><url>" + _server.Url + productPath + "/%channel%/update.xml</url></update>");
        }

        public void Dispose()
        {
            // Restored before the folder is deleted, so the process is never left inside a removed
            // folder.
            Environment.CurrentDirectory = _currentDirectory;
            _server.Dispose();
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// Tests in one xUnit collection run one after another, so the host and the current directory
    /// are not shared at once.
    /// </summary>
    [Collection("ConfigPlus")]
    public class ConfigPlusUpdateCheckTests : IClassFixture<ConfigPlusHost>
    {
        private readonly ConfigPlusHost _host;

        public ConfigPlusUpdateCheckTests(ConfigPlusHost host)
        {
            _host = host;
        }

        [Fact]
        public void TheProgramCheckOffersTheNewerVersion()
        {
            using (var server = new UpdateServer())
            {
                server.Release("ConfigPlus.update", "configplus", "product=ConfigPlus\nversion=1.1.0.0\ndate=2026-12-01\nvalid=*\ndownload=setup.exe\n");
                // The download named in the release text must exist beside it.
                server.State.Write("setup", "update", "configplus", "release", "setup.exe");

                string dialog = _host.Driver.AnswerNextDialog("_updateCheckProgramInit", DialogResult.Cancel);
                _host.WaitIdle();

                Assert.Contains("A new program version has been found.", dialog);
                Assert.Contains("1.1.0.0", dialog);
            }
        }

        [Fact]
        public void TheFirmwareCheckUnpacksTheNewerPackageIntoTheFirmwareFolder()
        {
            using (var server = new UpdateServer())
            {
                server.Release("GaldaVio.Firmware.update", "fwupdate/firmware", "product=GaldaVio.Firmware\nversion=2026.12.1.0\ndate=2026-12-01\nvalid=*\ndownload=package.zip\n");
                const string versions = "<update><firmware productType=\"PointUnit\" productIdentifier=\"0x8198\"><version>615</version></firmware></update>";
                server.State.Write(versions, "update", "fwupdate", "firmware", "release", "package", "firmware_update.xml");

                // OK accepts the package, and the checks below expect it unpacked under the data
                // folder's updates.
                string dialog = _host.Driver.AnswerNextDialog("_updateCheckFirmwareInit", DialogResult.OK);
                _host.WaitIdle();

                Assert.Contains("Found the following firmware update information", dialog);
                Assert.Contains("(0x8198): FW615", dialog);
                string updates = Path.Combine(_host.DataFolder, "updates");
                Assert.Equal(versions, File.ReadAllText(Path.Combine(updates, "firmware", "firmware_update.xml")));
                // The major version comes from the first part of the release version 2026.12.1.0.
                Assert.Contains("major=\"2026\"", File.ReadAllText(Path.Combine(updates, "update.xml")));
            }
        }
    }

    public class ReaderUiUpdateCheckTests
    {
        [Fact]
        public void TheStartUpCheckIsRecordedAsSuccessful()
        {
            string root = Path.Combine(Path.GetTempPath(), "readerui-update-" + Guid.NewGuid().ToString("N"));
            // Saved so the finally block can restore it for the rest of the process.
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            try
            {
                using (var server = new UpdateServer())
                {
                    // ReaderUI 1.1 updates 1.0 installations only: this one (0.0.0.0) has no newer version.
                    server.Release("ReaderUI.update", "reader", "product=ReaderUI\nversion=1.1.0.0\ndate=2026-12-01\nvalid=1.0.*\ndownload=setup.exe\n");

                    // A first start that checks daily.
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
                    string settingsFile = Path.Combine(root, "GaldaVio", "ReaderUI", "ReaderUI.settings.xml");
                    Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
                    // Written before ReaderUI starts, so its first start already checks daily on
                    // the release channel.
                    ReaderUI.ApplicationSettings.Serialize(settingsFile, new ReaderUI.ApplicationSettings { UpdateCheckFreqDays = 1, UpdateChannel = "release" });

                    var setup = AppDomain.CurrentDomain.SetupInformation;
                    // Off, so the new domain loads ReaderUI and this assembly from their own
                    // folder.
                    setup.ShadowCopyFiles = "false";
                    var domain = AppDomain.CreateDomain("ReaderUI", null, setup);
                    // Created inside ReaderUI's domain, so its reads see that domain's static
                    // settings.
                    var driver = (ReaderUiDriver)domain.CreateInstanceAndUnwrap(typeof(ReaderUiDriver).Assembly.FullName, typeof(ReaderUiDriver).FullName);
                    // ExecuteAssembly returns only when ReaderUI exits, so it runs on a background
                    // thread. That thread is STA for Windows Forms.
                    var thread = new Thread(() => domain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReaderUI.exe"))) { IsBackground = true };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();

                    // Polls for up to 90 s. If the check never records today, the loop still ends,
                    // and the assertions below fail after closing.
                    var end = DateTime.Now.AddSeconds(90);
                    while (driver.LastCheck != DateTime.Today && DateTime.Now < end)
                        Thread.Sleep(200);
                    driver.Close();
                    Assert.True(thread.Join(30000), "ReaderUI did not close");

                    // Read back from the file, so the test proves the result was saved and not
                    // only held in memory.
                    ReaderUI.ApplicationSettings.Deserialize(settingsFile, out var saved);
                    Assert.Equal(DateTime.Today, saved.UpdateLastCheck);
                    Assert.False(saved.UpdateNewVersionAvailable);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }

    /// <summary>Lives in ReaderUI's application domain and reads its Program's settings, and closes its main window.</summary>
    public sealed class ReaderUiDriver : MarshalByRefObject
    {
        /// <summary>
        /// A null lease keeps the proxy alive through the long polling waits.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// Null until ReaderUI's assembly is loaded in this domain.
        /// </summary>
        private static Type Program => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "ReaderUI")?.GetType("ReaderUI.Program");

        public DateTime LastCheck
        {
            get
            {
                var settings = Program?.GetField("Settings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) as ReaderUI.ApplicationSettings;
                // Gives DateTime.MinValue before Program or its Settings exist, so polling keeps
                // going.
                return settings?.UpdateLastCheck ?? DateTime.MinValue;
            }
        }

        public void Close()
        {
            var end = DateTime.Now.AddSeconds(60);
            Form form;
            // Waits up to 60 s for the main form with a handle, because Invoke needs one.
            while ((form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName == "ReaderUI.FormMain" && f.IsHandleCreated)) == null && DateTime.Now < end)
                Thread.Sleep(200);
            // Close runs on the UI thread. If no form appeared, nothing is closed and the Join
            // above times out.
            form?.Invoke(new Action(form.Close));
        }
    }
}
