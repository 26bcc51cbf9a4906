/*
 * Startup and shared state for a Windows Forms tool that configures connected devices. Main reads
 * command-line switches, picks the data folder, takes a single-instance lock file, sets up file
 * logging and localization, creates the communication object, loads settings and firmware
 * information, runs the main form, and on exit saves settings and releases the lock. Other code
 * reaches the shared forms, logger, settings and communication object through static members, and
 * raises log, settings, language and progress events through the On* helpers. WriteDeviceProtocol
 * formats the connected device's configuration as a CSV line, adds a header when needed, appends
 * it to a file and raises DeviceProtocolWritten, whose handler numbers the entry and keeps it in
 * DeviceProtocolList. Modal child dialogs sit on a FormBackground overlay sized to the owner,
 * which ProgressCloseDialog removes again.
 */
using FolderSelect;
using Ionic.Zip;
using Microsoft.WindowsAPICodePack.Taskbar;
using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.Localization;
using GaldaVio.UpdateCheck;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Das ist die Hauptanwendungsklasse.
    /// </summary>
    public static class Program
    {
        #region -------- Header fields --------

        /// <summary>
        /// Set by the --verbose switch; LoadSettings then sets the file logger to LogLevel.All
        /// whatever level the settings hold.
        /// </summary>
        internal static bool TestMode = false;
        /// <summary>
        /// Set by --noexpert. It stops a later --expert argument and the SiCOM environment switch
        /// from turning on expert and service mode.
        /// </summary>
        internal static bool ForceNoExpertMode = false;
        /// <summary>
        /// Only ever set together with ServiceMode, by --expert or by the SiCOM environment
        /// variable.
        /// </summary>
        internal static bool ExpertMode = false;
        /// <summary>
        /// Set alone by --service, or together with ExpertMode.
        /// </summary>
        internal static bool ServiceMode = false;
        /// <summary>
        /// Set by --portable; Main then keeps settings, logs and the lock file in the executable's
        /// folder instead of the per-user folder.
        /// </summary>
        internal static bool PortableMode = false;
        #endregion

        #region -------- CSV size reports --------

        // List of protocols to write
        internal static List<DeviceProtocolContent> DeviceProtocolList = new List<DeviceProtocolContent>();
        /// <summary>
        /// Product type of the last entry WriteDeviceProtocol wrote. It picks whether the next
        /// entry needs a header line. It is reset to the default value whenever the protocol file
        /// does not exist, so a new file always gets a header.
        /// </summary>
        private static ProductType _lastLogProductType;

        /// <summary>
        /// Column names joined by semicolons. The trailing semicolon makes Split produce an empty
        /// last element, so the localized header also ends with a separator. For example, with a
        /// comma list separator "Date;Time;...;Action;" becomes "Date,Time,...,Action,".
        /// </summary>
        private const string DEVICE_PROTOCOL_HEADER = @"Date;Time;SerialNo;Hardware;ProductionDate;Software;MemorySize;TargetDevice;BatteryDate;Capacity;BattUsage;Voltage;CodeNo;Mode;OpTime;Rtc;Autosend;LegacyProtocol;Sprint_4ms;Card6with192punches;StopIfBackupFull;AirPlusBeaconMode;AirPlusRadioMode;AcousticSignal;OpticalSignal;FlipDisplay;AllowGateMode;Action;";
        private const string GSM_DN_PROTOCOL_HEADER = @"Date;Time;SerialNo;Hardware;ProductionDate;Software;MemorySize;OpTime;ModemEnable;HandshakeMode;SimPin;ProviderApn;UserName;Password;#1SerialNo;#1Hardware;#1ProductionDate;#1Software;#1SrrChannel;#1UseModD3;#1HandshakeMode;#1TelegramMode;#2SerialNo;#2Hardware;#2ProductionDate;#2Software;#2SrrChannel;#2UseModD3;#2HandshakeMode;#2TelegramMode;Action;";
        private const string SRR_PROTOCOL_HEADER = @"Date;Time;SerialNo;Hardware;ProductionDate;Software;SrrChannel;UseModD3;HandshakeMode;TelegramMode;Action;";

        /// <summary>
        /// Rebuilt on each read from the current culture's list separator, the same separator the
        /// Get*DeviceProtocolEntry methods pass to the entry formatters, so header and rows use one
        /// delimiter.
        /// </summary>
        internal static string DeviceProtocolHeader
        {
            get
            {
                // csv seperator in the user's region
                return string.Join(
                    CultureInfo.CurrentCulture.TextInfo.ListSeparator,
                    DEVICE_PROTOCOL_HEADER.Split(new[] { ';' })
                    );
            }
        }

        /// <summary>
        /// Header for GSM/Data Node entries, built the same way as DeviceProtocolHeader; the #1 and
        /// #2 prefixed columns hold a second set of SRR-style fields.
        /// </summary>
        internal static string GsmDnProtocolHeader
        {
            get
            {
                // csv seperator in the user's region
                return string.Join(
                    CultureInfo.CurrentCulture.TextInfo.ListSeparator,
                    GSM_DN_PROTOCOL_HEADER.Split(new[] { ';' })
                    );
            }
        }

        /// <summary>
        /// Header for SRR dongle entries; its columns follow the fields GetSrrDeviceProtocolEntry
        /// fills in.
        /// </summary>
        internal static string SrrProtocolHeader
        {
            get
            {
                // csv seperator in the user's region
                return string.Join(
                    CultureInfo.CurrentCulture.TextInfo.ListSeparator,
                    SRR_PROTOCOL_HEADER.Split(new[] { ';' })
                    );
            }
        }

        #endregion

        #region -------- Application wide object instances --------

        /// <summary>
        /// Created in Main before the first OnLogEvent call. _logEvent skips writing while it is
        /// null, but ExceptionLogger and TailCurrentLogFile read it directly.
        /// </summary>
        internal static FileLogger FileLog;
        /// <summary>
        /// Created in Main after logging starts; the file dialogs, WriteDeviceProtocol's error
        /// prompt and SetUiLanguage all call into it.
        /// </summary>
        internal static GaldaVio.Localization.Localization Localization;

        /// <summary>
        /// Assigned only when the OS version is 6.1 or later, otherwise it stays null.
        /// </summary>
        internal static TaskbarManager WindowsTaskbar;

        // Application lock file (prevents running multiple instances)
        private static FileStream _appLockStream;
        /// <summary>
        /// Path of the hidden lock file inside AppDataPath. It is set in Main before the lock is
        /// taken and deleted again at shutdown.
        /// </summary>
        private static string _appLockFileName;

        /// <summary>
        /// Assigned just before Application.Run. ProgressCloseDialog gives it focus again once
        /// overlays are gone.
        /// </summary>
        internal static FormMain MainForm;
        /// <summary>
        /// Set by ProgressShowDialog and set back to null by ProgressCloseDialog.
        /// </summary>
        internal static FormProgress ProgressForm;
        /// <summary>
        /// Created in Main and unsubscribed and closed after the main form exits.
        /// </summary>
        internal static FormTestView HexViewForm;
        /// <summary>
        /// Each of these child form fields holds at most one instance. Its ShowDialog helper closes
        /// and drops any earlier instance before it creates a new one.
        /// </summary>
        internal static FormFirmwareUpdateInfo FirmwareUpdateForm;
        internal static FormNewBattery NewBatteryForm;
        internal static FormGalneraCourseLoader GalneraCourseForm;
        internal static FormExportFile ExportFileForm;
        /// <summary>
        /// Created in Main together with HexViewForm and cleaned up the same way at shutdown.
        /// </summary>
        internal static FormSessionLog SessionLogForm;
        /// <summary>
        /// One overlay shared by every child dialog and the progress form. Each helper disposes the
        /// previous overlay before it creates a new one, and ProgressCloseDialog closes and
        /// disposes it.
        /// </summary>
        internal static FormBackground BackgroundForm { get; set; }

        /// <summary>Last communication exception set in case of an error in SiComm</summary>
        internal static Exception LastCommException;

        /// <summary>
        /// WriteDeviceProtocol returns before doing anything when this or its Device is null. The
        /// Get*DeviceProtocolEntry methods read SiComm.Device without checks and rely on that
        /// guard.
        /// </summary>
        internal static GaldaVio.Communication.Communication SiComm;
        internal static GaldaVio.UpdateCheck.UpdateCheck UpdateCheck;
        internal static GaldaVio.UpdateCheck.UpdateCheck UpdateCheckFw;
        #endregion

        #region -------- Event handling --------

        /// <summary>
        /// Main subscribes _deviceProtocolWritten, which adds every written entry to
        /// DeviceProtocolList.
        /// </summary>
        internal static event DeviceProtocolWrittenEventHandler DeviceProtocolWritten;
        internal delegate void DeviceProtocolWrittenEventHandler(object sender, DeviceProtocolWrittenEventArgs e);

        /// <summary>
        /// Raised by OnSettingsChanged only after the settings file has been written.
        /// </summary>
        public static event EventHandler SettingsChanged;
        public static event EventHandler UiLanguageChanged;
        /// <summary>
        /// Raised through OnProgressUserCancelled and OnProgressUserResumed; the sender passed in
        /// is forwarded unchanged.
        /// </summary>
        public static event EventHandler ProgressUserCancelled;
        public static event EventHandler ProgressUserResumed;

        /// <summary>
        /// Raised with a null sender; handlers get the entry through the event args.
        /// </summary>
        internal static void OnDeviceProtocolWritten(DeviceProtocolContent protocol)
        {
            DeviceProtocolWritten?.Invoke(null, new DeviceProtocolWrittenEventArgs(protocol));
        }

        public static void OnProgressUserResumed(object sender)
        {
            ProgressUserResumed?.Invoke(sender, new EventArgs());
        }

        public static void OnProgressUserCancelled(object sender)
        {
            ProgressUserCancelled?.Invoke(sender, new EventArgs());
        }

        /// <summary>
        /// Private, so only SetUiLanguage raises it, after the new language has loaded.
        /// </summary>
        private static void OnUiLanguageChanged()
        {
            UiLanguageChanged?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Saves first, so handlers that read the settings file see the new values. SaveSettings
        /// logs its own failures rather than throwing, so the event is raised either way.
        /// </summary>
        public static void OnSettingsChanged()
        {
            SaveSettings();
            SettingsChanged?.Invoke(null, new EventArgs());
        }

        #region WinAPI

        /// <summary>
        /// Win32 message for a mouse press outside the client area. Sent with HT_CAPTION after
        /// ReleaseCapture, it makes Windows move the window as if its title bar were being dragged.
        /// </summary>
        internal const int WM_NCLBUTTONDOWN = 0xA1;
        internal const int HT_CAPTION = 0x2;

        /// <summary>
        /// Win32 SendMessage; the return value depends on the message sent.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Releases mouse capture so the window can take the non-client drag message that follows.
        /// </summary>
        [DllImportAttribute("user32.dll")]
        internal static extern bool ReleaseCapture();

        #endregion

        #endregion

        #region Event handling for program internal actions

        /// <summary>
        /// Handles unhandled exceptions of the AppDomain (non-GUI).
        /// </summary>
        /// <param name="sender">The object, from where the exception was thrown.</param>
        /// <param name="e">The arguments concerning the exception.</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The AppDomain handler gets the exception as an object, so it is cast before it goes
            // to the same crash reporter the UI thread uses.
            ExceptionLogger((Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Handles unhandled exceptions in the GUI of the application and its forms.
        /// </summary>
        /// <param name="sender">The object, from where the exception was thrown.</param>
        /// <param name="e">The arguments concerning the exception.</param>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // UI-thread exceptions arrive here instead of the default dialog because Main sets
            // UnhandledExceptionMode.CatchException.
            ExceptionLogger(e.Exception);
        }

        /// <summary>
        /// Missing translation items are neither logged nor reported.
        /// </summary>
        private static void _Localization_ItemMissing(object sender, ItemMissingEventArgs e)
        {
        }

        /// <summary>
        /// Localization errors go straight to the file logger and skip LogProgramEvent, so other
        /// subscribers of that event do not see them.
        /// </summary>
        private static void _Localization_ErrorOccured(object sender, GaldaVio.Common.FileLoggerEventArgs e)
        {
            FileLog.WriteEntry(e);
        }

        #endregion

        #region Event handling for logging

        /// <summary>
        /// Every OnLogEvent call and every log line from the communication library flows through
        /// this event. Main subscribes _logEvent, which writes to the file logger.
        /// </summary>
        internal static event FileLoggerEventHandler LogProgramEvent;
        internal static event EventHandler ProgressFormLocationCanged;

        /// <summary>
        /// Does nothing until FileLog exists.
        /// </summary>
        private static void _logEvent(object sender, GaldaVio.Common.FileLoggerEventArgs e)
        {
            FileLog?.WriteEntry(e);
        }

        /// <summary>
        /// Forwards communication library log entries and keeps the library's own sender.
        /// </summary>
        private static void _siComm_LogOutput(object sender, GaldaVio.Common.FileLoggerEventArgs e)
        {
            LogProgramEvent?.Invoke(sender, e);
        }

        internal static void OnProgressFormLocationChanged(object sender)
        {
            ProgressFormLocationCanged?.Invoke(sender, new EventArgs());
        }

        /// <summary>
        /// Log entry with text and a level; the sender is null.
        /// </summary>
        internal static void OnLogEvent(string text, LogLevel level)
        {
            LogProgramEvent?.Invoke(null, new FileLoggerEventArgs(text, level));
        }

        /// <summary>
        /// Log entry carrying an exception; the level is left to FileLoggerEventArgs.
        /// </summary>
        internal static void OnLogEvent(string text, Exception ex)
        {
            LogProgramEvent?.Invoke(null, new FileLoggerEventArgs(text, ex));
        }
        #endregion

        #region Exception reporter

        private static void ExceptionLogger(Exception ex)
        {
            // Write a crash report to AppData folder
            string crashReportPath = Path.Combine(AppDataPath, "CrashReports");
            // One crash report file per crash, named from the local time down to the second plus
            // the assembly name, in the pattern "yyyy-MM-dd_HH-mm-ss_<AssemblyName>.txt" inside
            // AppDataPath\CrashReports.
            string crashReportFile = Path.Combine(crashReportPath,
                string.Format("{0:yyyy-MM-dd_HH-mm-ss}_{1}.txt", DateTime.Now, AssemblyName));

            // Paths of the settings file and the current log file are handed to the reporter with
            // labels so they can go with the report.
            var relatedFiles = new Dictionary<string, string>
            {
                { "Settings file", _settingsFileName },
                { "Current log file", FileLog.CurrentFullPath },
            };

            var reporter = new CrashReporter(ex, crashReportFile, relatedFiles);
            // Modal; the handler does not return until the user closes the report dialog.
            reporter.ShowDialog();
        }

        #endregion

        #region Application settings load/save

        /// <summary>
        /// This property access the device protocol settings and helps saving settings possible.
        /// </summary>
        public static ApplicationSettings Settings
        {
            // Reads and writes the backing field directly; it is null until LoadSettings runs.
            get => _appSettings;
            set => _appSettings = value;
        }

        /// <summary>
        /// Needs FileLog and Localization to exist, so Main calls it only after both are created.
        /// The order is: read or default the settings, apply the log level, make sure the protocol
        /// folder exists, apply log retention, then apply the UI language.
        /// </summary>
        internal static void LoadSettings()
        {
            OnLogEvent("Loading and applying settings from file " + _settingsFileName, LogLevel.Information);
            // A missing file is not an error: defaults are used and written on the next save.
            if (!File.Exists(_settingsFileName))
            {
                OnLogEvent("Settings file not found at " + _settingsFileName, LogLevel.Warning);
                Settings = new ApplicationSettings();
            }
            else
            {
                try
                {
                    _appSettings = null;
                    ApplicationSettings.Deserialize(_settingsFileName, out _appSettings);
                }
                catch (Exception ex)
                {
                    OnLogEvent("Failed to load settings file", ex);
                    // An unreadable file falls back to defaults. The file on disk stays as it is
                    // until the next SaveSettings overwrites it.
                    _appSettings = new ApplicationSettings();
                }
            }

            // The last device's port is offered even when the system does not list it (e.g. a
            // pseudo-terminal), so the device list can show and select it again.
            if (!string.IsNullOrEmpty(Settings.LastDeviceName))
            {
                GaldaVio.Communication.UsbDevice.DeviceInfo.AdditionalSerialPortNames.Add(Settings.LastDeviceName);
            }

            // Start logging
            if (Settings.LogLevel == LogLevel.None)
            {
                // LogLevel.None is replaced with Debug, so the settings file cannot switch logging
                // off. The new value is saved with the next save.
                Settings.LogLevel = LogLevel.Debug;
            }

            // The --verbose override only changes the logger. Settings.LogLevel keeps the stored
            // value, so the override is never saved.
            FileLog.Level = TestMode ? LogLevel.All : Settings.LogLevel;
            OnLogEvent("Log level set to " + Settings.LogLevel, LogLevel.Debug);

            if (string.IsNullOrEmpty(Settings.DeviceLogFilePath))
            {
                // Default protocol file is log\protocol.csv under AppDataPath.
                Settings.DeviceLogFilePath = Path.Combine(Path.Combine(AppDataPath, "log"), "protocol.csv");
            }
            string directoryName = Path.GetDirectoryName(Settings.DeviceLogFilePath);
            if (!Directory.Exists(directoryName))
            {
                try
                {
                    Directory.CreateDirectory(directoryName);
                }
                catch (Exception)
                {
                    // If the configured folder cannot be created, the protocol moves to
                    // protocol.csv directly in AppDataPath, which Main has already created.
                    Settings.DeviceLogFilePath = Path.Combine(AppDataPath, "protocol.csv");
                }
            }

            if (Settings.LogFileRetentionPolicyEnabled)
            {
                // With the policy on, old logs are kept for 30 days. Otherwise the value stays at
                // 0, as Main set it.
                FileLog.MinimumRetentionDays = 30;
            }

            if (Directory.Exists(FileLog.Path))
            {
                // Old log cleanup runs only when the log folder exists.
                FileLog.ForceRemoveOldFiles();
            }

            if (string.IsNullOrEmpty(Settings.UiLanguageCode))
            {
                // No stored language: the default code is recorded without calling SetUiLanguage,
                // since Main already selected the default language.
                Settings.UiLanguageCode = Localization.DefaultLanguageCode;
            }
            else
            {
                // force is true because the code always equals Settings.UiLanguageCode here, and
                // without it SetUiLanguage would return true without loading anything. If loading
                // fails, the default code is stored instead.
                if (!SetUiLanguage(Settings.UiLanguageCode, true))
                {
                    Settings.UiLanguageCode = Localization.DefaultLanguageCode;
                }
            }
        }

        internal static void SaveSettings()
        {
            try
            {
                // Errors are logged and not thrown, so callers such as OnSettingsChanged and
                // Main's shutdown go on.
                ApplicationSettings.Serialize(_settingsFileName, _appSettings);
            }
            catch (Exception ex)
            {
                OnLogEvent("Failed to save settings file", ex);
            }

            OnLogEvent("Application settings saved to file.", LogLevel.Debug);
        }

        #endregion

        #region Firmware update

        /// <summary>
        /// This property access the firmware update information.
        /// </summary>
        public static ProductUpdate FirmwareInfo { get; set; }

        /// <summary>
        /// Load firmware update information.
        /// </summary>
        public static void LoadFirmwareInfos()
        {
            // The two loads are independent: each logs its own failure, and a failure in the first
            // does not stop the second.
            LoadFirmwareInfoFile();
            LoadFirmwareVersionsFile();
        }

        public static void SaveFirmwareInfos(ProductUpdate firmwareInfo)
        {
            // Always writes to the per-user updates folder. FirmwarePathForReading checks that
            // folder first, but only once it also holds the firmware versions file.
            string firmwareInfoFileName = Path.Combine(FirmwarePathForWriting, "update.xml");
            // A null argument writes nothing. A missing updates folder makes the StreamWriter
            // throw, and the catch below logs it.
            if (firmwareInfo != null)
            {
                try
                {
                    var fileWriter = new StreamWriter(firmwareInfoFileName);
                    var serializer = new XmlSerializer(typeof(ProductUpdate));
                    serializer.Serialize(fileWriter, firmwareInfo);
                    fileWriter.Close();
                }
                catch (Exception ex)
                {
                    OnLogEvent("Failed to save firmware info file.", ex);
                }
            }
        }

        private static void LoadFirmwareInfoFile()
        {
            // When no candidate folder has both files, FirmwarePathForReading returns an empty
            // string and the name resolves as plain "update.xml" against the current directory.
            string fwUpdateFileName = Path.Combine(FirmwarePathForReading, "update.xml");
            try
            {
                var fileReader = new FileStream(fwUpdateFileName, FileMode.Open, FileAccess.Read);
                var serializer = new XmlSerializer(typeof(ProductUpdate));

                FirmwareInfo = serializer.Deserialize(fileReader) as ProductUpdate;

                fileReader.Close();
            }
            catch (Exception)
            {
                // Only the file name is logged, not the exception. FirmwareInfo keeps whatever
                // value it had before.
                OnLogEvent("Failed to read firmware info file '" + fwUpdateFileName + "'", LogLevel.Error);
            }
        }

        /// <summary>
        /// This property access the firmware versions available.
        /// </summary>
        public static List<ProductTypeVersionsItem> FirmwareVersions { get; set; } = new List<ProductTypeVersionsItem>();

        private static void LoadFirmwareVersionsFile()
        {
            // Starts from an empty list. Early returns leave it empty, and an exception in the
            // loop leaves only the entries added before it.
            FirmwareVersions = new List<ProductTypeVersionsItem>();
            string xmlContent = string.Empty;
            string fwUpdateVersionsFileName = Path.Combine(FirmwarePathForReading, "firmware", "firmware_update.xml");
            try
            {
                xmlContent = File.ReadAllText(fwUpdateVersionsFileName);
            }
            catch (Exception)
            {
                OnLogEvent("Failed to read firmware versions file '" + fwUpdateVersionsFileName + "'", LogLevel.Error);
                return;
            }

            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(xmlContent);
            }
            catch (Exception ex)
            {
                OnLogEvent("Failed to parse the contents of the firmware versions file " +
                          fwUpdateVersionsFileName, ex);
                return;
            }

            try
            {
                // Expected layout: an <update> root with <firmware> children, each carrying
                // productType and productIdentifier attributes and <version> child elements. A
                // missing root or no firmware elements returns silently with an empty list.
                var fwUpdateNode = xmlDoc.SelectSingleNode("/update");
                if (fwUpdateNode == null)
                {
                    return;
                }
                var firmwareNodes = fwUpdateNode.SelectNodes("firmware");
                if (firmwareNodes == null || firmwareNodes.Count == 0)
                {
                    return;
                }

                foreach (XmlNode firmwareNode in firmwareNodes)
                {
                    if (firmwareNode.Attributes != null)
                    {
                        var productType = default(ProductType);
                        if (!string.IsNullOrEmpty(firmwareNode.Attributes["productType"]?.InnerText))
                        {
                            // Only an exact enum member name passes IsDefined. Any other text
                            // leaves the default value, which the check below rejects.
                            productType = Enum.IsDefined(typeof(ProductType), firmwareNode.Attributes["productType"].InnerText)
                                        ? (ProductType)Enum.Parse(typeof(ProductType), firmwareNode.Attributes["productType"].InnerText, true)
                                        : default(ProductType);
                        }

                        int productIdentifier = 0;
                        if (!string.IsNullOrEmpty(firmwareNode.Attributes["productIdentifier"]?.InnerText))
                        {
                            // Parsed as hexadecimal after any "0x" is removed, for example "0x1A"
                            // becomes 26. Text that is not hex throws, and the outer catch then
                            // ends the whole parse.
                            productIdentifier = Convert.ToInt32(
                                        firmwareNode.Attributes["productIdentifier"].InnerText.Replace("0x", ""), 16);
                        }

                        // An element is used only when both attributes agree, that is, the
                        // identifier equals the enum member's numeric value. The default enum
                        // value is always rejected.
                        if (productType != default(ProductType) && productIdentifier == (int)productType)
                        {
                            var versionNodes = firmwareNode.SelectNodes("version");
                            if (versionNodes != null && versionNodes.Count > 0)
                            {
                                var newProduct = new ProductTypeVersionsItem
                                {
                                    ProductType = productType,
                                    ProductIdentifier = productIdentifier
                                };

                                foreach (var versionNode in versionNodes.Cast<XmlNode>()
                                                                     .Where(versionItem => !string.IsNullOrEmpty(versionItem.InnerText)))
                                {
                                    // A failed parse leaves 0. Versions outside 1 to 999 are set
                                    // to 0 and skipped, so "450" is kept while "1200" and "abc"
                                    // are dropped.
                                    int.TryParse(versionNode.InnerText, out var version);
                                    if (version < 0 || version >= 1000)
                                    {
                                        version = 0;
                                    }
                                    if (version != 0)
                                    {
                                        // Only the version number is stored; the image name is
                                        // empty.
                                        newProduct.VersionsImages.Add(new VersionImageItem(version, string.Empty));
                                    }
                                }

                                // Added even when every version was dropped, so an entry's version
                                // list can be empty.
                                FirmwareVersions.Add(newProduct);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnLogEvent("Failed to parse the contents of the firmware versions file " +
                          fwUpdateVersionsFileName, ex);
                return;
            }

            OnLogEvent("Found the following firmware versions information ", LogLevel.Information);
            foreach (ProductTypeVersionsItem info in FirmwareVersions)
            {
                // An entry without versions prints an empty version. A logged line reads like
                // "<ProductType> (0x001A) - FW450".
                string firmwareVersionString = info.GetLatestVersion() != null ? info.GetLatestVersion().Version.ToString() : string.Empty;
                OnLogEvent(string.Format("{0} (0x{1:X4}) - FW{2}", info.ProductType, info.ProductIdentifier, firmwareVersionString),
                    LogLevel.Information);
            }
        }

        /// <summary>
        /// Get the first update path that contains the update information files.
        /// </summary>
        public static string FirmwarePathForReading
        {
            get
            {
                // Candidates in order: the per-user updates folder, then the updates folder next
                // to the executable. A folder counts only when it holds both update.xml and
                // firmware\firmware_update.xml, and the first match wins.
                var nonEmptyPaths = (new List<string>
                {
                    Path.Combine(AppDataPath, "updates"),
                    Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "updates"),
                }).Where(d =>
                    File.Exists(Path.Combine(d, "update.xml"))
                    && File.Exists(Path.Combine(d, "firmware", "firmware_update.xml"))).ToList();

                // Empty string when neither folder qualifies; the loaders then work with relative
                // file names.
                return nonEmptyPaths.Count > 0 ? nonEmptyPaths.First() : "";
            }
        }

        /// <summary>
        /// Get the path where updates are stored in the local user's application data path.
        /// </summary>
        public static string FirmwarePathForWriting => Path.Combine(AppDataPath, "updates");


        #endregion

        #region Product and assembly properties

        /// <summary>
        /// Get the application version.
        ///
        /// This is the version of the assembly file and differs from the linker version.
        /// </summary>
        internal static Version ProductVersion { get; private set; }

        /// <summary>
        /// Get a string describing the application version.
        /// </summary>
        internal static string ProductVersionString { get; private set; }

        /// <summary>
        /// Get the application name as defined in the assembly file.
        /// </summary>
        internal static string ProductName { get; private set; }

        /// <summary>
        /// Get the subsystem process id.
        /// </summary>
        public static int ProcessId => Process.GetCurrentProcess().Id;

        /// <summary>
        /// Get the application assembly name.
        ///
        /// This value is extracted from the assembly. Do not change the code but rather the assembly, if this value should
        /// be changed.
        ///
        /// Otherwise the application and log files might not work as expected.
        /// </summary>
        internal static string AssemblyName { get; private set; }

        /// <summary>
        /// Get the assembly version number.
        ///
        /// This version number is found in the assembly file and differs from the product version.
        /// </summary>
        internal static Version AssemblyVersion { get; private set; }

        /// <summary>
        /// Get the assembly version number as string.
        ///
        /// This version number is found in the assembly file and differs from the product version.
        /// </summary>
        internal static string AssemblyVersionString { get; private set; }

        /// <summary>
        /// Gets the local user's application data path.
        /// </summary>
        internal static string AppDataPath { get; private set; }

        /// <summary>
        /// The full path and name of the settings file.
        /// </summary>
        private static string _settingsFileName;
        /// <summary>
        /// Backing field for Settings; LoadSettings always leaves it non-null.
        /// </summary>
        private static ApplicationSettings _appSettings;

        #endregion

        #region Custom serializer

        /// <summary>
        /// Get the SRR protocol entry as with local windows separators.
        /// </summary>
        /// <returns></returns>
        internal static string GetSrrDeviceProtocolEntry(ref DeviceProtocolContent content)
        {
            // Fills the SRR-specific fields of content from the connected device. content is
            // passed by ref so these values reach the caller's variable, which WriteDeviceProtocol
            // then hands to OnDeviceProtocolWritten.
            content.Channel = SiComm.Device.SimSrrChannel.ToString();
            // A UseModD3 value of 1 is shown as "Air+"; any other value is shown as "Compatible".
            string result = (SiComm.Device.SimSrrUseModD3Protocol == 1) ? "Air+" : "Compatible";
            content.ModD3 = result;

            result = "N/A";
            // Handshake mode is reported only for firmware value 402 or higher. At 401 the column
            // reads "N/A"; at 402, mode 0 gives "Handshake" and any other mode gives "Autosend".
            if (SiComm.Device.FirmwareVersionValue >= 402)
            {
                result = (SiComm.Device.SimSrrHandshakeMode == 0) ? "Handshake" : "Autosend";
            }
            content.Handshake = result;
            result = "N/A";
            // Telegram mode follows the same pattern from firmware value 450: mode 0 is "NoACK",
            // anything else "SendACK", and "N/A" below 450.
            if (SiComm.Device.FirmwareVersionValue >= 450)
            {
                result = (SiComm.Device.SimSrrTelegramMode == 0) ? "NoACK" : "SendACK";
            }
            content.Telegram = result;

            // DateTime.MinValue marks "no timestamp given"; a timestamp the caller set is kept.
            if (content.LogDateTime == DateTime.MinValue)
            {
                // use current date if not preset
                content.LogDateTime = DateTime.Now;
            }

            // Uses the same culture list separator as the headers.
            string csvSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            return content.ToSrrProtocolString(csvSeparator);
        }

        /// <summary>
        /// Get the GSM/Data Node protocol entry as with local windows separators.
        /// </summary>
        /// <returns></returns>
        internal static string GetGsmDnDeviceProtocolEntry(ref DeviceProtocolContent content)
        {
            // Only Handshake is derived here: mode 0 is "Handshake", any other value "Autosend".
            // The other columns come from what content already holds.
            string result = (SiComm.Device.GsmDnHandshakeMode == 0) ? "Handshake" : "Autosend";
            content.Handshake = result;

            if (content.LogDateTime == DateTime.MinValue)
            {
                // use current date if not preset
                content.LogDateTime = DateTime.Now;
            }

            string csvSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            return content.ToGsmDnProtocolString(csvSeparator);
        }

        /// <summary>
        /// Get the BS protocol entry as with local windows separators.
        /// </summary>
        /// <returns></returns>
        internal static string GetBsDeviceProtocolEntry(ref DeviceProtocolContent content)
        {
            // Looks up which configuration flags the product type and operating mode allow,
            // require or forbid. If the matrix has no entry, a fresh HwConfigFlagValidity is used,
            // so the switches below read its default values.
            HwConfigFlagValidity mod = HardwareConfigurationMatrix.Instance.GetHardwareConfigFlagsValidity(
                SiComm.Device.Product.ProductType, SiComm.Device.OperatingMode) ?? new HwConfigFlagValidity();
            string result = "N/A";
            // The real-time clock column is always "N/A".
            content.RealTimeClock = result;
            result = "N/A";
            // Pattern for each flag: CanBeModified shows the flag name or " -" from the device's
            // actual value, MustBeSet shows the name with "!", and MustNotBeSet shows " -!". Any
            // other validity keeps "N/A". For example, AutoSend modifiable with the device flag
            // off gives " -".
            switch (mod.AutoSend)
            {
                case FlagValues.CanBeModified:
                    result = SiComm.Device.AutoSendMode ? "AutoSend" : " -"; break;
                case FlagValues.MustBeSet:
                    result = "AutoSend!"; break;
                case FlagValues.MustNotBeSet:
                    result = " -!"; break;
            }
            content.Autosend = result;
            result = "N/A";
            switch (mod.SprintMode)
            {
                case FlagValues.CanBeModified:
                    result = SiComm.Device.SprintMode ? "SprintMode" : " -"; break;
                case FlagValues.MustBeSet:
                    result = "SprintMode!"; break;
                case FlagValues.MustNotBeSet:
                    result = " -!"; break;
            }
            content.SprintMode = result;
            result = "N/A";
            switch (mod.StopIfBackupFull)
            {
                case FlagValues.CanBeModified:
                    result = SiComm.Device.StopIfBackupFull ? "StopIfBackupFull" : " -"; break;
                case FlagValues.MustBeSet:
                    result = "StopIfBackupFull!"; break;
                case FlagValues.MustNotBeSet:
                    result = " -!"; break;
            }
            content.StopIfBckFull = result;
            result = "N/A";
            switch (mod.Card6With192Records)
            {
                case FlagValues.CanBeModified:
                    result = SiComm.Device.Card6With192Records ? "Card6With192Records" : " -"; break;
                case FlagValues.MustBeSet:
                    result = "Card6With192Records!"; break;
                case FlagValues.MustNotBeSet:
                    result = " -!"; break;
            }
            content.Card6Star = result;
            result = "N/A";
            // The mapping is reversed compared with the other flags, because the column reports
            // legacy mode: a required extended protocol shows " -!", and a forbidden one shows
            // "LegacyProtocol!".
            switch (mod.ExtendedProtocol)
            {
                case FlagValues.CanBeModified:
                    result = SiComm.Device.LegacyProtocolMode ? "LegacyProtocol" : " -"; break;
                case FlagValues.MustBeSet:
                    result = " -!"; break;
                case FlagValues.MustNotBeSet:
                    result = "LegacyProtocol!"; break;
            }
            content.LegacyProtocol = result;
            result = "N/A";
            switch (mod.AcousticFeedback)
            {
                case FlagValues.CanBeModified:
                    result = SiComm.Device.SignalMaskFlags.AcousticSignal ? "AcousticSignal" : " -"; break;
                case FlagValues.MustBeSet:
                    result = "AcousticSignal!"; break;
                case FlagValues.MustNotBeSet:
                    result = " -!"; break;
            }
            content.AcousticFeedback = result;
            result = "N/A";
            switch (mod.OpticalFeedback1)
            {
                case FlagValues.CanBeModified:
                    result = SiComm.Device.SignalMaskFlags.OpticalSignal ? "OpticalSignal" : " -"; break;
                case FlagValues.MustBeSet:
                    result = "OpticalSignal!"; break;
                case FlagValues.MustNotBeSet:
                    result = " -!"; break;
            }
            content.OpticalFeedback = result;
            result = "N/A";
            // The flip-display result goes into OpticalFeedback2, next to the optical signal
            // column.
            switch (mod.FlipDisplay)
            {
                case FlagValues.CanBeModified:
                    result = SiComm.Device.SignalMaskFlags.FlipDisplay ? "FlipDisplay" : " -"; break;
                case FlagValues.MustBeSet:
                    result = "FlipDisplay!"; break;
                case FlagValues.MustNotBeSet:
                    result = " -!"; break;
            }
            content.OpticalFeedback2 = result;
            result = "N/A";
            // Besides the display string, the enum field is set as well. Forced values get a
            // "forced " prefix, for example "forced Yes". With any other validity the string stays
            // "N/A" and the enum field is left unchanged.
            switch (mod.AirPlusTimingMode)
            {
                case FlagValues.CanBeModified:
                    result = SiComm.Device.BeaconModeFlags.ToString();
                    content.AirPlusTimingMode = SiComm.Device.BeaconModeFlags;
                    break;
                case FlagValues.MustBeSet:
                    result = "forced " + BeaconTimingMode.Yes.ToString();
                    content.AirPlusTimingMode = BeaconTimingMode.Yes;
                    break;
                case FlagValues.MustNotBeSet:
                    result = "forced " + BeaconTimingMode.No.ToString();
                    content.AirPlusTimingMode = BeaconTimingMode.No;
                    break;
            }
            content.AirPlusTimingModeString = result;
            result = "N/A";
            // Radio mode is reported only when all three radio send flags are modifiable.
            // Otherwise the column reads "N/A" and AirPlusRadioMode is left unchanged.
            if (mod.SrRadioSendAll == FlagValues.CanBeModified && mod.SrRadioSendUnsent == FlagValues.CanBeModified
                && mod.SrRadioSendLast == FlagValues.CanBeModified)
            {
                result = SiComm.Device.SrRadioFlags.ToString();
                content.AirPlusRadioMode = SiComm.Device.SrRadioFlags;
            }
            content.AirPlusRadioModeString = result;

            // The code number column shows the plain number by default. In SR6 mode, the four
            // special code numbers are shown by their AirPlusSpecialMode names instead. In
            // SiacMini mode, only the EnableSrrRadioAll code is renamed, to SiacSrrRxMode1. Every
            // other mode keeps the number.
            int codeNo = SiComm.Device.CodeNumber;
            result = codeNo.ToString();
            switch (SiComm.Device.OperatingMode)
            {
                case OperatingMode.SR6:
                    codeNo = SiComm.Device.CodeNumber;
                    switch (codeNo)
                    {
                        case (int)AirPlusSpecialMode.EnableSrrRadioUnsent:
                            result = AirPlusSpecialMode.EnableSrrRadioUnsent.ToString(); break;
                        case (int)AirPlusSpecialMode.EnableSrrRadioAll:
                            result = AirPlusSpecialMode.EnableSrrRadioAll.ToString(); break;
                        case (int)AirPlusSpecialMode.EnableSrrRadioLast:
                            result = AirPlusSpecialMode.EnableSrrRadioLast.ToString(); break;
                        case (int)AirPlusSpecialMode.DisableSrrRadio:
                            result = AirPlusSpecialMode.DisableSrrRadio.ToString(); break;
                    }
                    break;
                case OperatingMode.SiacMini:
                    if (SiComm.Device.CodeNumber == (int)AirPlusSpecialMode.EnableSrrRadioAll)
                    {
                        result = AirPlusSpecialMode.SiacSrrRxMode1.ToString();
                    }
                    break;
            }

            content.CodeNumber = result;

            if (content.LogDateTime == DateTime.MinValue)
            {
                // use current date if not preset
                content.LogDateTime = DateTime.Now;
            }

            // Target device and operating mode are copied last, just before formatting.
            content.TargetDevice = SiComm.TargetDevice;
            content.OperatingMode = SiComm.Device.OperatingMode;

            string csvSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            return content.ToBsProtocolString(csvSeparator);
        }

        /// <summary>
        /// Write one or more lines to the device protocol file.
        ///
        /// </summary>
        /// <param name="fileName">File to write to.</param>
        /// <param name="content">Content to write.</param>
        /// <param name="requireHeader"></param>
        internal static void WriteDeviceProtocol(string fileName, DeviceProtocolContent content, bool requireHeader = false)
        {
            // Without a connected device nothing is written and no DeviceProtocolWritten event is
            // raised.
            if (SiComm?.Device == null)
            {
                // no device found yet
                return;
            }

            string directoryName = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(directoryName))
            {
                try
                {
                    // If the folder cannot be created, the failure is logged and the method
                    // returns before any event or write.
                    Directory.CreateDirectory(directoryName);
                }
                catch (Exception ex)
                {
                    OnLogEvent($"Failed to create device protocol path {directoryName}", ex);
                    return;
                }
            }

            var result = string.Empty;

            // A missing file resets the last product type, which makes the switch below emit a
            // header line.
            if (!File.Exists(fileName))
            {
                _lastLogProductType = default(ProductType);
            }

            // Stores a GaldavioDevice built from the current device on the entry before any fields
            // are formatted.
            content.DeviceConfiguration = new GaldavioDevice(SiComm.Device);

            // Picks the header and the formatter by product family. SRR and GSM/Data Node entries
            // get a header when requireHeader is set or when the last logged type differs from the
            // type named in their case. Every other product goes through the default branch.
            switch (SiComm.Device.Product.ProductType)
            {
                #region SRR
                case ProductType.SRR_Dongle:
                    if (requireHeader || _lastLogProductType != ProductType.SRR_Dongle)
                    {
                        result = $"{Environment.NewLine}{SrrProtocolHeader}{Environment.NewLine}" +
                                 $"{GetSrrDeviceProtocolEntry(ref content)}";
                    }
                    else
                    {
                        result = GetSrrDeviceProtocolEntry(ref content);
                    }
                    break;
                #endregion SRR
                #region GSM/Data Node
                case ProductType.GsmDn:
                case ProductType.GsmDn_Appliance:
                case ProductType.GsmDn_CT:
                    // All three GSM/Data Node product types are compared with ProductType.GsmDn.
                    // _lastLogProductType stores the device's own type.
                    if (requireHeader || _lastLogProductType != ProductType.GsmDn)
                    {
                        result = $"{Environment.NewLine}{GsmDnProtocolHeader}{Environment.NewLine}" +
                                 $"{GetGsmDnDeviceProtocolEntry(ref content)}";
                    }
                    else
                    {
                        result = GetGsmDnDeviceProtocolEntry(ref content);
                    }
                    break;
                #endregion GSM/Data Node

                default:
                    // This branch decides on the previously logged type, not the current one.
                    // After one of the listed types, a header is added only when requireHeader is
                    // set. After anything else, including an SRR or GSM entry or the reset
                    // default, a header is always added. For example, BS8 after BS8 gets no
                    // header, while BS8 after an SRR entry does.
                    switch (_lastLogProductType)
                    {
                        case ProductType.Unit:
                        case ProductType.BSF7:
                        case ProductType.Bsf8:
                        case ProductType.BSF_PS:
                        case ProductType.BC:
                        case ProductType.BS7:
                        case ProductType.BS8:
                        case ProductType.BS_PS:
                        case ProductType.BSM:
                        case ProductType.BS11_Loop:
                        case ProductType.BS7_Sprint:
                        case ProductType.BS11_Large:
                            if (requireHeader)
                            {
                                result = $"{Environment.NewLine}{DeviceProtocolHeader}{Environment.NewLine}" +
                                         $"{GetBsDeviceProtocolEntry(ref content)}";
                            }
                            else
                            {
                                result = GetBsDeviceProtocolEntry(ref content);
                            }
                            break;
                        default:
                            result = $"{Environment.NewLine}{DeviceProtocolHeader}{Environment.NewLine}" +
                                     $"{GetBsDeviceProtocolEntry(ref content)}";
                            break;
                    }
                    break;
            }

            // The event fires before the file is written, so DeviceProtocolList gains the entry
            // even if the user later gives up retrying the write.
            OnDeviceProtocolWritten(content);

            // Every header variant starts with a newline to separate it from earlier rows. A new
            // file does not need that, so leading CR and LF characters are trimmed.
            if (!File.Exists(fileName))
            {
                // if the file does not exist remove the leading empty line
                result = result.TrimStart(Environment.NewLine.ToCharArray());
            }

            // Recorded before writing, so the next call's header decision uses this device's type
            // whether or not the append succeeds.
            _lastLogProductType = SiComm.Device.Product.ProductType;

            // Write to the file until either you get rid of the message box or it is written successfully
            bool isProtocolWritten = true;
            // Retries until the append succeeds or the user answers No. On No, the entry goes to
            // the application log at Debug level instead.
            while (isProtocolWritten)
            {
                try
                {
                    // AppendAllText creates the file when it is missing; each entry ends with a
                    // newline.
                    File.AppendAllText(fileName, result + Environment.NewLine);
                    isProtocolWritten = false;
                }
                catch (Exception ex)
                {
                    if (MessageBox.Show(Localization.LoadStringResource(nameof(FormMain), "errWriteDeviceProtocolFile",
                            "Failed to write to the device protocol file. Retry for the file?\n\nFile name: \n{0}\n\n{1}",
                            Settings.CurrentDeviceLogFilePath, ex.Message),
                            ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
                    {
                        isProtocolWritten = false;
                        OnLogEvent("Failed to write device protocol header. Will write log output to " +
                                  "application log file.", ex);
                        OnLogEvent(result, LogLevel.Debug);
                    }
                }
            }
        }

        #endregion Custom serializer

        #region Dialog helpers

        /// <summary>
        /// Provide a folder browser dialog.
        /// </summary>
        /// <param name="title">String to display above the folder selection pane.</param>
        /// <param name="initDir">The folder initially highlighted in the folder selection pane.</param>
        /// <returns></returns>
        public static string BrowseForFolderPath(string title, string initDir)
        {
            // Cancelling the folder dialog returns an empty string.
            var selectFolder = new FolderSelectDialog
            {
                Title = title,
                InitialDirectory = initDir,
            };

            return !selectFolder.ShowDialog() ? string.Empty : selectFolder.FileName;
        }

        /// <summary>
        /// Initiate a Save-As-File-Dialog.
        /// </summary>
        /// <returns></returns>
        public static string GetSaveFileName(string title, string filter, string initDir = "")
        {
            if (string.IsNullOrEmpty(title))
            {
                // Missing title or filter falls back to localized defaults.
                title = Localization.LoadStringResource(string.Empty, "msgChooseFileName", "Please choose a file name...");
            }

            if (string.IsNullOrEmpty(filter))
            {
                // The default filter text with "|*" put in gives a display part and a pattern
                // part, for example "All files|*".
                filter = Localization.LoadStringResource(string.Empty, "filterAllFiles", "All files{0}", new object[] { "|*" });
            }

            string filterFileName = string.Empty;

            // An initDir with an extension is treated as a file path and split, so
            // "C:\data\protocol.csv" gives the file name "protocol.csv" and the folder "C:\data".
            // A folder whose name contains a dot is split the same way.
            if (!string.IsNullOrEmpty(initDir))
            {
                if (Path.HasExtension(initDir))
                {
                    filterFileName = Path.GetFileName(initDir);
                    initDir = Path.GetDirectoryName(initDir);
                }
            }

            using (var openFileDialog = new SaveFileDialog())
            {
                openFileDialog.FileName = filterFileName;
                openFileDialog.CheckPathExists = true;
                // An existing file can be chosen with no overwrite prompt, and a file that does
                // not exist yet is accepted as well.
                openFileDialog.CheckFileExists = false;
                openFileDialog.OverwritePrompt = false;
                openFileDialog.Filter = filter;
                openFileDialog.RestoreDirectory = true;
                openFileDialog.ShowHelp = false;
                openFileDialog.Title = title;
                openFileDialog.InitialDirectory = initDir;

                // Empty string when the user cancels.
                return openFileDialog.ShowDialog() == DialogResult.OK ? openFileDialog.FileName : string.Empty;
            }
        }

        /// <summary>
        /// Initiate an Open-A-File-Dialog.
        /// </summary>
        /// <returns></returns>
        public static string GetOpenFileName(string title, string filter, string initDir = "")
        {
            if (string.IsNullOrEmpty(title))
            {
                title = Localization.LoadStringResource(string.Empty, "msgChooseFileName", "Please choose a file name...");
            }

            if (string.IsNullOrEmpty(filter))
            {
                filter = Localization.LoadStringResource(string.Empty, "filterAllFiles", "All files{0}", new object[] { "|*" });
            }

            // Unlike GetSaveFileName, initDir is passed unchanged, and the chosen file must
            // already exist.
            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Filter = filter;
                openFileDialog.Multiselect = false;
                openFileDialog.RestoreDirectory = true;
                openFileDialog.ShowHelp = false;
                openFileDialog.ShowReadOnly = false;
                openFileDialog.Title = title;
                openFileDialog.InitialDirectory = initDir;

                return openFileDialog.ShowDialog() == DialogResult.OK ? openFileDialog.FileName : string.Empty;
            }
        }

        #endregion

        #region Form and control visuals

        /// <summary>
        /// Scales the control's font so the text fits both the control's width and height. With a
        /// 100x20 control and text measuring 50x10 at 8 pt, both ratios are 2 and the new size is
        /// 16 pt. The result is clamped to 6..400 pt, and extent is measured again with the new
        /// font. The caller gets a new Font object.
        /// </summary>
        internal static Font GetAppropriateFont(Graphics g, Control control, string s, out SizeF extent)
        {
            Font font = control.Font;
            extent = g.MeasureString(s, font);

            float hRatio = control.Height / extent.Height;
            float wRatio = control.Width / extent.Width;

            // The smaller ratio wins, so the text fits in both directions.
            float ratio = hRatio < wRatio ? hRatio : wRatio;

            float newSize = font.Size * ratio;

            if (newSize < 6)
            {
                newSize = 6;
            }
            else if (newSize > 400)
            {
                newSize = 400;
            }

            font = new Font(font.FontFamily, newSize, font.Style);

            // Adjust because of enlarging artifacts
            extent = g.MeasureString(s, font);
            return font;
        }

        /// <summary>
        /// Get a short string describing the date value using the local culture.
        /// </summary>
        /// <param name="value">The date value to describe.</param>
        /// <param name="getIsoDate">Describe the date as YYYY-MM-DD.</param>
        /// <param name="invalidText">The text to describe the date value as if it is invalid.</param>
        /// <returns></returns>
        internal static string GetShortDateString(DateTime value, bool getIsoDate = false,
                                                string invalidText = "(invalid)")
        {
            // DateTime.MinValue and any year before 1990 count as invalid and return invalidText,
            // so 1989-12-31 gives "(invalid)". Valid dates use ISO yyyy-MM-dd or the culture's
            // short date format.
            return value != DateTime.MinValue && value.Year >= 1990
                    ? (getIsoDate
                        ? $"{value:yyyy-MM-dd}"
                        : value.ToShortDateString())
                    : invalidText;
        }

        #endregion

        #region Child forms handling

        /// <summary>
        /// Shows the export dialog modally over a fresh overlay that covers the owner. It returns
        /// true only on DialogResult.OK, and it always removes the overlay afterwards.
        /// </summary>
        internal static bool ExportFileShowDialog(Form owner, ExportSettings exportSettings)
        {
            // Kill remaining child forms
            if (ExportFileForm != null)
            {
                // A leftover dialog is closed if it is still visible, then dropped.
                if (ExportFileForm.Visible)
                {
                    ExportFileForm.Close();
                }
                ExportFileForm = null;
            }
            if (BackgroundForm != null)
            {
                BackgroundForm.Dispose();
                BackgroundForm = null;
            }

            // The overlay takes the owner's size and is moved onto the owner's position after
            // Show.
            BackgroundForm = new FormBackground
            {
                Size = owner.Size
            };

            BackgroundForm.Show(owner);
            BackgroundForm.Location = owner.Location;

            ExportFileForm = new FormExportFile
            {
                ExportSettings = exportSettings,
            };

            // Center on owner
            ExportFileForm.Left = BackgroundForm.Left + (BackgroundForm.Width - ExportFileForm.Width) / 2;
            ExportFileForm.Top = BackgroundForm.Top + (BackgroundForm.Height - ExportFileForm.Height) / 2;

            bool result = false;
            // The overlay owns the dialog, which keeps the dialog above it.
            if (ExportFileForm.ShowDialog(BackgroundForm) == DialogResult.OK)
            {
                result = true;
            }

            // ProgressCloseDialog also removes the overlay, resets taskbar progress and refocuses
            // the main form.
            ProgressCloseDialog();

            return result;
        }

        /// <summary>
        /// Same overlay and centering sequence as ExportFileShowDialog; the header text goes to the
        /// dialog's constructor.
        /// </summary>
        internal static bool FirmwareUpdateShowDialog(Form owner, string headerText)
        {
            // Kill remaining child forms
            if (FirmwareUpdateForm != null)
            {
                if (FirmwareUpdateForm.Visible)
                {
                    FirmwareUpdateForm.Close();
                }
                FirmwareUpdateForm = null;
            }
            if (BackgroundForm != null)
            {
                BackgroundForm.Dispose();
                BackgroundForm = null;
            }

            BackgroundForm = new FormBackground
            {
                Size = owner.Size
            };

            BackgroundForm.Show(owner);
            BackgroundForm.Location = owner.Location;

            FirmwareUpdateForm = new FormFirmwareUpdateInfo(headerText)
            {
                StartPosition = FormStartPosition.CenterParent
            };

            // Center on owner
            FirmwareUpdateForm.Left = BackgroundForm.Left + (BackgroundForm.Width - FirmwareUpdateForm.Width) / 2;
            FirmwareUpdateForm.Top = BackgroundForm.Top + (BackgroundForm.Height - FirmwareUpdateForm.Height) / 2;

            bool result = false;
            // True only when the firmware update dialog closes with OK.
            if (FirmwareUpdateForm.ShowDialog(BackgroundForm) == DialogResult.OK)
            {
                result = true;
            }

            ProgressCloseDialog();

            return result;
        }

        /// <summary>
        /// Same overlay sequence, for the course loader dialog.
        /// </summary>
        internal static bool GalneraCourseFileShowDialog(Form owner)
        {
            // Kill remaining child forms
            if (GalneraCourseForm != null)
            {
                if (GalneraCourseForm.Visible)
                {
                    GalneraCourseForm.Close();
                }
                GalneraCourseForm = null;
            }
            if (BackgroundForm != null)
            {
                BackgroundForm.Dispose();
                BackgroundForm = null;
            }

            BackgroundForm = new FormBackground
            {
                Size = owner.Size
            };

            BackgroundForm.Show(owner);
            BackgroundForm.Location = owner.Location;

            GalneraCourseForm = new FormGalneraCourseLoader
            {
                StartPosition = FormStartPosition.CenterParent
            };

            // Center on owner
            GalneraCourseForm.Left = BackgroundForm.Left + (BackgroundForm.Width - GalneraCourseForm.Width) / 2;
            GalneraCourseForm.Top = BackgroundForm.Top + (BackgroundForm.Height - GalneraCourseForm.Height) / 2;

            bool result = false;
            if (GalneraCourseForm.ShowDialog(BackgroundForm) == DialogResult.OK)
            {
                result = true;
            }

            ProgressCloseDialog();

            return result;
        }

        /// <summary>
        /// Same overlay sequence; the battery parameters object is handed to the dialog before it
        /// is shown.
        /// </summary>
        internal static bool NewBatteryShowDialog(Form owner, NewBatteryParameters newBatteryParameters)
        {
            // Kill remaining child forms
            if (NewBatteryForm != null)
            {
                if (NewBatteryForm.Visible)
                {
                    NewBatteryForm.Close();
                }
                NewBatteryForm = null;
            }
            if (BackgroundForm != null)
            {
                BackgroundForm.Dispose();
                BackgroundForm = null;
            }

            BackgroundForm = new FormBackground
            {
                Size = owner.Size
            };

            BackgroundForm.Show(owner);
            BackgroundForm.Location = owner.Location;

            NewBatteryForm = new FormNewBattery
            {
                NewBatteryParameters = newBatteryParameters,
                StartPosition = FormStartPosition.CenterParent
            };

            // Center on owner
            NewBatteryForm.Left = BackgroundForm.Left + (BackgroundForm.Width - NewBatteryForm.Width) / 2;
            NewBatteryForm.Top = BackgroundForm.Top + (BackgroundForm.Height - NewBatteryForm.Height) / 2;

            bool result = false;
            // True only on OK.
            if (NewBatteryForm.ShowDialog(BackgroundForm) == DialogResult.OK)
            {
                result = true;
            }

            ProgressCloseDialog();

            return result;
        }

        /// <summary>
        /// Unlike the dialog helpers, this one shows the progress form without blocking and returns
        /// at once. The caller must call ProgressCloseDialog to remove it. Any earlier progress
        /// form and overlay are removed first.
        /// </summary>
        internal static void ProgressShowDialog(Form owner, string customMessage = "")
        {
            ProgressCloseDialog();
            // Blocks the calling thread for 100 ms between removing the old overlay and building
            // the new one.
            System.Threading.Thread.Sleep(100);

            BackgroundForm = new FormBackground
            {
                Size = owner.Size
            };

            BackgroundForm.Show(owner);
            BackgroundForm.Location = owner.Location;

            ProgressForm = new FormProgress(customMessage);

            // The overlay owns the progress form, which keeps it above the overlay.
            ProgressForm.Show(BackgroundForm);

            // Center this form over the background form, which is top level
            ProgressForm.Left = BackgroundForm.Left + (BackgroundForm.Width - ProgressForm.Width) / 2;
            ProgressForm.Top = BackgroundForm.Top + (BackgroundForm.Height - ProgressForm.Height) / 2;
        }

        internal static void ProgressCloseDialog()
        {
            // Taskbar progress is cleared on every call, even when no progress form is open.
            TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.NoProgress, 0, 0);

            if (ProgressForm != null)
            {
                // The flag is set before Close, and DoEvents lets the close be processed before
                // the reference is dropped.
                ProgressForm.IsClosing = true;
                if (ProgressForm.Visible)
                {
                    ProgressForm.Close();
                }

                Application.DoEvents();

                ProgressForm = null;
            }

            if (BackgroundForm != null)
            {
                if (BackgroundForm.Visible)
                {
                    BackgroundForm.Close();
                }

                Application.DoEvents();

                // Closed first, then disposed, so a later helper never reuses a closed overlay.
                BackgroundForm.Dispose();
                BackgroundForm = null;
            }

            // Focus goes back to the main window only when it exists and is visible.
            if (MainForm != null && MainForm.Visible)
            {
                MainForm.Focus();
            }
        }

        #endregion

        #region File loading and storing

        /// <summary>
        /// Start of the application. Determines portable mode, single instance, and cmdline command test single instance
        /// by creating a hidden file in the startup folder.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Limits ServicePointManager-based network connections to TLS 1.2 and 1.3.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += Application_ThreadException;
            // CatchException sends UI-thread exceptions to Application_ThreadException; the
            // AppDomain handler covers other threads.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyName = assembly.GetName().Name;
            AssemblyVersionString = assembly.GetName().Version.ToString();

            // Two version values come from different parts of the file version resource.
            // ProductVersion uses all four file version parts, while ProductVersionString uses
            // only the product major, minor and build parts, giving something like "3.2.1".
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            ProductVersion = new Version(fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart,
                fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);
            ProductVersionString = string.Format("{0}.{1}.{2}", fileVersionInfo.ProductMajorPart,
                fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductBuildPart);
            ProductName = "GaldaVio Config+";

            // Arguments are read in order and case-insensitively. The first element is the
            // executable path, which matches no case, and unknown arguments are ignored. Order
            // matters: "--noexpert --expert" leaves expert mode off, but "--expert --noexpert"
            // turns it on before the block is set.
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                switch (arg.ToLower())
                {
                    case "--portable":
                        PortableMode = true; continue;
                    case "--noexpert":
                        ForceNoExpertMode = true; continue;
                    case "--expert":
                        if (!ForceNoExpertMode)
                        {
                            ExpertMode = ServiceMode = true;
                        }
                        continue;
                    case "--service":
                        ServiceMode = true; continue;
                    case "--verbose":
                        TestMode = true; continue;
                }
            }

            // Determine the folder to save settings to
            if (PortableMode)
            {
                // Portable mode keeps all data next to the executable.
                AppDataPath = Path.GetDirectoryName(assembly.Location);
            }
            else
            {
                // Otherwise data lives in a per-user folder under the roaming ApplicationData
                // folder.
                AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                           "GaldaVio", "ConfigPlus");
            }

            // Create the program data folder, if it does not exist
            if (!Directory.Exists(AppDataPath))
            {
                try
                {
                    Directory.CreateDirectory(AppDataPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format(
                        "Failed to create application settings path. Quitting!\n\n" + ex.Message),
                        ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Exits before the lock file or logging exist.
                    return;
                }
            }

            // Prepare (invisible) locking file (prevent running multiple instances)
            _appLockFileName = Path.Combine(AppDataPath, "~" + AssemblyName + ".applock");
            // A lock file already there is either a leftover of a crashed run, which deletes fine,
            // or held open by a running instance. In that case the delete throws IOException and
            // the process exits with code 1; the portable-mode warning is shown first. Any other
            // failure exits with code 2.
            if (File.Exists(_appLockFileName))
            {
                // This may just be the leftover of a crashed run

                // Try to delete remaining file
                try
                {
                    File.Delete(_appLockFileName);
                }
                catch (IOException)
                {
                    // Unable to kill existing file
                    if (PortableMode)
                    {
                        MessageBox.Show(AssemblyName + " does not have write access to its application directory. " +
                            "Please make sure the application is able to write to the following directory:\n\n" +
                            AppDataPath + ".", AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    Environment.Exit(1);
                }
                catch (Exception)
                {
                    Environment.Exit(2);
                }
            }

            try
            {
                // CreateNew fails if the file appeared again since the delete, which gives exit
                // code 3. The stream stays open until shutdown, which closes it and removes the
                // file.
                _appLockStream = File.Open(_appLockFileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
                // The lock file is hidden so it does not show up in the data folder.
                File.SetAttributes(_appLockFileName, FileAttributes.Hidden);
            }
            catch (Exception)
            {
                MessageBox.Show(AssemblyName + " does not seem to have write access to its application directory.\n\n" +
                    "Please make sure the application is able to write to the following directory:\n" +
                    AppDataPath + ".", AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Exit code 3 marks a lock file that could not be created.
                Environment.Exit(3);
            }

            // Prepare filename for settings (which is determined by local user + current assembly name)
            _settingsFileName = Path.Combine(AppDataPath, AssemblyName + ".settings");

            // Register the application with the Windows taskbar
            if (Environment.OSVersion.Version >= new Version(6, 1))
            {
                // The taskbar is used only on OS version 6.1 or later. Setting ApplicationId to
                // the assembly name groups the app's windows under one taskbar entry.
                WindowsTaskbar = TaskbarManager.Instance;
                WindowsTaskbar.ApplicationId = AssemblyName;
            }

            // Configure and activate logging
            LogProgramEvent += _logEvent;

            // Log file names start with the start time. Level Debug and retention 0 hold only
            // until LoadSettings applies the stored values, and a new file starts each day.
            FileLog = new FileLogger
            {
                FileName = string.Format("{0:HH-mm-ss}_{1}.log", DateTime.Now, AssemblyName),
                CompressLogFiles = Environment.OSVersion.Platform == PlatformID.Win32NT, // NTFS compression exists on Windows only
                EnableRaisingEvents = false,
                Level = LogLevel.Debug,
                MaximumKilobytes = 0,
                MinimumRetentionDays = 0,
                Path = Path.Combine(AppDataPath, "log"),
                SplitMode = SplitMode.Daily,
                WriteLogFailuresToSystemEventLog = false,
                ZipOldLogFiles = false,
            };

            OnLogEvent(AssemblyName + " " + AssemblyVersionString + " started", LogLevel.Debug);

            // The exact value "AESonly" in SiCOM turns on expert and service mode. Arguments are
            // already parsed, so --noexpert anywhere on the command line blocks it.
            string siCom = Environment.GetEnvironmentVariable("SiCOM");
            if (!string.IsNullOrEmpty(siCom))
            {
                // Enable AES service by environment variable
                if (siCom == "AESonly" && !ForceNoExpertMode)
                {
                    OnLogEvent("AESonly!", LogLevel.Warning);
                    ExpertMode = ServiceMode = true;
                }
            }

            OnLogEvent("Application execution path: " + Environment.CurrentDirectory, LogLevel.Debug);
            OnLogEvent("Application settings path: " + Path.GetDirectoryName(_settingsFileName), LogLevel.Debug);
            OnLogEvent("Application log path: " + Path.GetDirectoryName(FileLog.CurrentFullPath), LogLevel.Debug);
            // Evaluated at this point; it may log an empty path when no updates folder qualifies.
            OnLogEvent("Firmware update path: " + FirmwarePathForReading, LogLevel.Debug);

            foreach (var assemblyName in Assembly.GetEntryAssembly().GetReferencedAssemblies())
            {
                OnLogEvent($"External reference created to {assemblyName}", LogLevel.Debug);
            }

            // Set up localization library
            OnLogEvent("Initializing localization library.", LogLevel.Debug);
            // Language files are read from the languages folder next to the executable. With
            // ThrowExceptions off, errors arrive through ErrorOccured instead.
            Localization = new GaldaVio.Localization.Localization(Path.Combine(Path.GetDirectoryName(assembly.Location), @"languages"),
                                            ProductVersionString)
            {
                ThrowExceptions = false
            };

            Localization.ErrorOccured += _Localization_ErrorOccured;
            Localization.ItemMissing += _Localization_ItemMissing;

            Localization.GetAvailableLanguages();

            // With no language installed the app shows an error and leaves Main. The lock file is
            // not deleted on this path, and the next start removes it as a leftover.
            if (Localization.AvailableLanguages.Count == 0)
            {
                OnLogEvent("No installed language found! Please repair this installation using " +
                          "setup. Exiting...", LogLevel.Error);
                MessageBox.Show("No installed language found!\nPlease repair this installation using " +
                    "setup.\n\nExiting...", AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Selects the default language first; LoadSettings may replace it with the stored one.
            Localization.SetDefaultLanguage();

            OnLogEvent("Loading settings.", LogLevel.Debug);

            // Start and configure the communication library
            SiComm = new GaldaVio.Communication.Communication();
            // Communication log output is forwarded into LogProgramEvent.
            SiComm.LogOutput += _siComm_LogOutput;

            // Subscribed before any protocol can be written, so DeviceProtocolList sees every
            // entry.
            DeviceProtocolWritten += _deviceProtocolWritten;

            // Must come after FileLog and Localization are created. Firmware information loads
            // after it, so those log lines use the configured level.
            LoadSettings();
            LoadFirmwareInfos();

            OnLogEvent("Startup complete, loading main user interface.", LogLevel.Debug);

            // Create form instances
            HexViewForm = new FormTestView();
            SessionLogForm = new FormSessionLog();
            MainForm = new FormMain();

            // Start the application
            Application.Run(MainForm);

            // Clean up
            if (HexViewForm != null)
            {
                // Each helper form is unsubscribed before it is closed.
                HexViewForm.Unsubscribe();
                HexViewForm.Close();
            }

            if (SessionLogForm != null)
            {
                SessionLogForm.Unsubscribe();
                SessionLogForm.Close();
            }

            // Store probably changed settings
            SaveSettings();

            // Clean up application lock
            try
            {
                // The lock stream was opened with FileShare.None, so it must be closed before the
                // file can be deleted.
                _appLockStream?.Close();
                File.Delete(_appLockFileName);
            }
            catch (Exception ex)
            {
                OnLogEvent("Failed to remove application lock, could not delete lock file...", ex);
            }

            // Clean up
            OnLogEvent("Shutdown complete. Thank you and good bye.", LogLevel.Debug);
            // Ends the process with code 0 even if other foreground threads are still running.
            Environment.Exit(0);
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// Numbers each entry from 1 in arrival order, so the third entry written gets Id 3. The
        /// list is recreated if something set it to null.
        /// </summary>
        private static void _deviceProtocolWritten(object sender, DeviceProtocolWrittenEventArgs e)
        {
            if (DeviceProtocolList == null)
            {
                DeviceProtocolList = new List<DeviceProtocolContent>();
            }

            var protocol = e.Protocol;
            protocol.Id = DeviceProtocolList.Count + 1;
            DeviceProtocolList.Add(protocol);
        }

        /// <summary>
        /// Tail the current log file.
        /// </summary>
        public static void TailCurrentLogFile()
        {
            // Opens a command prompt that runs tail -f on the current log file; /k keeps the
            // window open afterwards. Only a failure to start the prompt shows the message box; a
            // missing tail command shows its error inside the console.
            var processStartInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/k tail -f \"" + FileLog.CurrentFullPath + "\"",
            };
            try
            {
                Process.Start(processStartInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to tail the current log file: " + ex.Message + "\n\nThe command was\n" +
                    processStartInfo.FileName + " " + processStartInfo.Arguments,
                    ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Set the user interface language
        /// </summary>
        /// <param name="code">Language code to set.</param>
        /// <param name="force">Set the user language selection even if it already is set.</param>
        /// <returns></returns>
        internal static bool SetUiLanguage(string code, bool force = false)
        {
            // Returns true without touching Localization when the code is unchanged and force is
            // false.
            if (!force && code == Settings.UiLanguageCode)
            {
                return true;
            }

            // Attempt to load the language file containing all resources
            if (!Localization.SetLanguage(code))
            {
                // On failure, Settings.UiLanguageCode keeps its old value and false is returned.
                OnLogEvent("Could not select language " + code, LogLevel.Warning);
                return false;
            }

            // The new code is stored in memory only; it reaches the settings file with the next
            // SaveSettings, at the latest on shutdown. UiLanguageChanged is raised after the code
            // is stored.
            Settings.UiLanguageCode = code;
            OnUiLanguageChanged();

            OnLogEvent("Switched language to " + Localization.CurrentLanguage.Name + ", " +
                      Localization.CurrentLanguage.FilePath + " ", LogLevel.Information);
            return true;
        }

        #endregion
    }
}
