using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GaldaVio.Base;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// The application's ini file (%APPDATA%\GaldaVio\&lt;Name&gt;\&lt;Name&gt;.ini, key=value lines) as
    /// WinApplication sets it up, reads and writes it, and the saved database connections that
    /// DatabaseConnectionParameters keeps in it.
    /// </summary>
    [Collection("AppDataEnvironment")]
    public class IniFileTests : IDisposable
    {
        private class IniTestApplication : WinApplication
        {
            public override string Name { get { return "Ini Test-App"; } }
            public override View StartView { get { return null; } }

            /// <summary>The private start step that finds or makes the user files.</summary>
            public void SetUpUserFiles()
            {
                // This reaches the private start step by its name, so renaming that method breaks
                // every test here.
                typeof(WinApplication).GetMethod("CheckUserFilesExist", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            }
        }

        private readonly string appData;
        private readonly string oldAppData;
        private readonly string oldLocalAppData;

        public IniFileTests()
        {
            appData = Path.Combine(Path.GetTempPath(), "winbase-ini-" + Guid.NewGuid().ToString("N"));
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
        /// The folder and file drop the space and hyphen of "Ini Test-App".
        /// </summary>
        private string IniFile { get { return Path.Combine(appData, "GaldaVio", "IniTestApp", "IniTestApp.ini"); } }

        private IniTestApplication NewApplication()
        {
            IniTestApplication application = new IniTestApplication();
            application.SetUpUserFiles();
            return application;
        }

        [Fact]
        public void StartMakesTheIniAndLogFilesUnderTheProgramsFolder()
        {
            IniTestApplication application = NewApplication();

            Assert.True(File.Exists(IniFile));
            Assert.Equal(Path.Combine(appData, "GaldaVio", "IniTestApp", "IniTestApp_log.csv"), application.LogFile);
            Assert.True(File.Exists(application.LogFile));
            // A key that is absent reads as "", not null.
            Assert.Equal("", application.GetIniSetting("COMPort"));
        }

        [Fact]
        public void WrittenSettingsReadBackAndSurviveARestart()
        {
            IniTestApplication application = NewApplication();
            application.WriteIniSetting("COMPort", "/dev/pts/7");
            application.WriteIniSetting("BaudRate", "HighSpeed");

            Assert.Equal("/dev/pts/7", application.GetIniSetting("COMPort"));
            Assert.Equal("HighSpeed", application.GetIniSetting("BaudRate"));

            // A second application reads the file again, which stands in for a restart.
            IniTestApplication restarted = NewApplication();
            Assert.Equal("/dev/pts/7", restarted.GetIniSetting("COMPort"));
            // One key=value line per setting, in the order the settings were first written.
            Assert.Equal(new[] { "COMPort=/dev/pts/7", "BaudRate=HighSpeed" }, File.ReadAllLines(IniFile));
        }

        [Fact]
        public void WritingASettingAgainReplacesItAndNullRemovesIt()
        {
            IniTestApplication application = NewApplication();
            application.WriteIniSetting("COMPort", "/dev/pts/7");
            application.WriteIniSetting("LastDirectory", "/tmp");
            application.WriteIniSetting("COMPort", "/dev/ttyUSB0");

            Assert.Equal("/dev/ttyUSB0", application.GetIniSetting("COMPort"));
            // Writing an existing key replaces its line and does not add another one.
            Assert.Single(File.ReadAllLines(IniFile), line => line.StartsWith("COMPort"));

            // Writing null removes the line altogether, and the key then reads as "".
            application.WriteIniSetting("COMPort", null);
            Assert.Equal("", application.GetIniSetting("COMPort"));
            Assert.Equal("/tmp", application.GetIniSetting("LastDirectory"));
            Assert.Equal(new[] { "LastDirectory=/tmp" }, File.ReadAllLines(IniFile));
        }

        [Fact]
        public void AnOldIniFileBesideTheFolderIsMovedIn()
        {
            // The value holds an '='. Only the first '=' splits key from value, so the value read
            // back is "printer=Office".
            File.WriteAllText(Path.Combine(appData, "IniTestApp.ini"), "DefaultPrinter=printer=Office");

            IniTestApplication application = NewApplication();

            // The old file beside the folder is moved, not copied.
            Assert.False(File.Exists(Path.Combine(appData, "IniTestApp.ini")));
            Assert.Equal("printer=Office", application.GetIniSetting("DefaultPrinter"));
        }

        [Fact]
        public void SavedDatabaseConnectionsAreKeptInNumberedSlots()
        {
            IniTestApplication application = NewApplication();
            // Eleven slots, 0 to 10, so the two-digit slot 10 is reached. Each time, the next free
            // number is the next slot.
            for (int slot = 0; slot < 11; slot++)
            {
                Assert.Equal(slot, DatabaseConnectionParameters.GetNextIniNumber(application));
                ConnectionString connection = new ConnectionString("server=127.0.0.1,5432;database=event" + slot + ";uid=timer;pwd=secret");
                DatabaseConnectionParameters.WriteToIniFile(application, new DatabaseConnectionParameters(slot, connection, "Event " + slot));
            }

            // Slot 10 is written with the suffix "A", so slot 1's keys stay apart from it.
            Assert.Equal("server=127.0.0.1,5432;database=event10;uid=timer;pwd=secret", application.GetIniSetting("DataClientConnectionStringA"));
            DatabaseConnectionParameters first = DatabaseConnectionParameters.GetFromIniFile(application, 1);
            Assert.Equal("Event 1", first.Description);
            Assert.Equal("event1", first.ConnectionString.GetValue("database"));

            DatabaseConnectionParameters.DeleteFromIniFile(application, 3);
            Assert.Null(DatabaseConnectionParameters.GetFromIniFile(application, 3));
            // Deleting slot 3 leaves a gap, and the lowest free number, 3, is offered again.
            Assert.Equal(3, DatabaseConnectionParameters.GetNextIniNumber(application));
            // 11 written minus 1 deleted leaves 10.
            Assert.Equal(10, DatabaseConnectionParameters.GetAll(application).Length);
            Assert.DoesNotContain(DatabaseConnectionParameters.GetAll(application), p => p.IniFileNumber == 3);
        }
    }

    /// <summary>
    /// These tests change the process-wide APPDATA and LOCALAPPDATA, so the collection never runs
    /// them in parallel with one another.
    /// </summary>
    [CollectionDefinition("AppDataEnvironment", DisableParallelization = true)]
    public class AppDataEnvironmentCollection
    {
    }
}
