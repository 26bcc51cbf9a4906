/*
 * Wires the main window's startup, the online update check, the opening and closing of reader
 * devices, and several small UI handlers. On Shown, the form logs environment details, sets the
 * devices, and may start an update check. It then applies command-line device overrides and starts
 * the timers that connect later. The update check runs asynchronously: _updateCheckProgramInit
 * builds the checker and subscribes handlers, and _updateCheck_UpdateCheckCompleted handles the
 * result. A chosen download then ends in _updateCheck_DownloadProgressCompleted, which reads the
 * _runSetupAfterDownload flag set earlier. Connection state lives in IsConnected, which
 * _connectDisconnect and _closeDevices toggle around Program.Reader's open and close calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using GaldaVio;
using GaldaVio.UpdateCheck;
using GaldaVio.Communication;
using GaldaVio.Common;
using GaldaVio.Communication.UsbDevice;

namespace ReaderUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Handles the end of an update check. Error results are logged and only shown to the user
        /// for a manual check. Successful means no update and only shows a dialog for a manual
        /// check. UpdateAvailable asks the user what to do and may start the setup download. Any
        /// other result leaves the settings untouched.
        /// </summary>
        private void _updateCheck_UpdateCheckCompleted(object sender, UpdateCheckCompletedEventArgs e)
        {
            // The checker raises this event off the UI thread, so the call is marshalled onto it
            // before any control or MessageBox is used.
            if (this.InvokeRequired)
            {
                Invoke(new UpdateCheckCompletedEventHandler(_updateCheck_UpdateCheckCompleted), new object[] { sender, e });
                return;
            }

            Program.OnLogEvent(String.Format("UpdateCheck :: Check completed with the following result: {0}", e.Result));

            #region Check failured

            // Error codes are ordered below Successful, so this one comparison catches every
            // failure result.
            if (e.Result < UpdateCheckResult.Successful)
            { //Check for error codes (< 0)
                // The exception is logged when the checker kept one; otherwise only the result
                // code is logged as an error.
                if (Program.UpdateCheck.LastException != null)
                {
                    Program.OnLogEvent("UpdateCheck :: Failed to check for updates. The reason could be: " + e.Result, Program.UpdateCheck.LastException);
                }
                else
                {
                    Program.OnLogEvent("UpdateCheck :: Failed to check for updates. The reason could be: " + e.Result, LogLevel.Error);
                }

                // Automatic checks at startup fail silently; only a check the user started gets an
                // error box.
                if (_manualUpdateCheck)
                {
                    MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errUpdateCheckFailed", "Could not check for product updates.\nThe return code was {0}.\n\nCheck if your computer is connected to the internet and retry.\nIf the update check fails again, contact technical support.", e.Result),
                        Program.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return; //End of update check! Network not available, invalid manifest-checksum, filehash or unknown error.
                }
                else
                {
                    return; //An automatic update failed.
                }
            }
            #endregion

            #region No Update found

            // Setting the last-check date here is what _updateCheckStartupProgram compares
            // against, so an automatic check waits the configured number of days before going
            // online again.
            if (e.Result == UpdateCheckResult.Successful)
            {
                /* Update of the last check date */
                Program.Settings.UpdateLastCheck = DateTime.Today;
                Program.Settings.UpdateNewVersionAvailable = false;

                // An automatic check with no update stops here after recording the date, without
                // showing anything.
                if (!_manualUpdateCheck)
                {
                    return;
                }

                Program.OnLogEvent("UpdateCheck :: Showing update check dialog to the user");

                /* Show official dialog */
                Program.UpdateCheck.ShowUpdateCheckResultDialog(this, e.Result, new UpdateDialogParameters()
                    {
                        TitleText = Program.ProductName,
                        UpdateChannel = Program.Settings.UpdateChannel,
                        ProgramLogo = GaldaVio.Properties.Resources.reader_logo_128px,
                    });

                return;
            }

            #endregion

            // Results that are neither errors, Successful nor UpdateAvailable fall out here
            // without touching the stored check date.
            if (e.Result != UpdateCheckResult.UpdateAvailable)
            {
                return;
            }

            /* Update of the last check date */
            Program.Settings.UpdateLastCheck = DateTime.Today;
            // The date is recorded before the dialog, so every choice, including closing the
            // dialog, counts as a completed check.
            Program.Settings.UpdateNewVersionAvailable = true;

            Program.OnLogEvent("UpdateCheck :: Showing update check dialog to the user");

            // Only this dialog gets AllowDownloadInstall, which offers the download and install
            // choices handled in the switch below.
            UpdateDialogResult diagResult = Program.UpdateCheck.ShowUpdateCheckResultDialog(this, UpdateCheckResult.UpdateAvailable, new UpdateDialogParameters()
            {
                TitleText = Program.ProductName,
                UpdateChannel = Program.Settings.UpdateChannel,
                AllowDownloadInstall = true,
                ProgramLogo = GaldaVio.Properties.Resources.reader_logo_128px
            });

            Program.OnLogEvent("UpdateCheck :: After dialog user decided to do: " + diagResult);

            switch (diagResult)
            {
                // The ignored version is added to the settings list, which _updateCheckProgramInit
                // hands to the checker as VersionsToIgnore on the next check. The list is created
                // first if it is still null.
                case UpdateDialogResult.Ignored:
                    if (Program.Settings.UpdateIgnoreVersion == null)
                    {
                        Program.Settings.UpdateIgnoreVersion = new List<ValidVersion>();
                    }
                    Program.Settings.UpdateIgnoreVersion.Add(ValidVersion.FromVersion(Program.UpdateCheck.RemoteProduct.Version));
                    return;

                // Nothing else is stored, so the update shows again once UpdateCheckFreqDays have
                // passed since the date set above.
                case UpdateDialogResult.Postponed:
                    //Remind in next startup (update_last_check is now set)
                    return;

                case UpdateDialogResult.VisitHistoryPage:
                    Helper.ShellExecuteEx(Program.UpdateCheck.RemoteProduct.CompleteHistoryUrl);
                    return;

                // Both choices download the setup; they differ only in _runSetupAfterDownload,
                // which decides after the download whether to run the setup or just show the file.
                case UpdateDialogResult.InstallNow:
                case UpdateDialogResult.DownloadComplete:
                    /* Get a working download directory */
                    string savelocation = string.Empty;

                    // The known updates folder is tried first; the user is asked for a folder only
                    // when it can't be created or written to.
                    savelocation = KnownFolders.GetPath(KnownFolder.GaldaVioUpdates);

                    /* Check if Updates Folder exits and the setup file can be written into it */
                    while (true)
                    {
                        if (!Directory.Exists(savelocation))
                        {
                            try
                            {
                                Directory.CreateDirectory(savelocation);
                                continue;
                            }
                            catch (Exception)
                            {
                                // If the directory can't be created, the user picks another
                                // folder. An empty result means the dialog was cancelled and the
                                // download is dropped.
                                savelocation = Program.BrowseForFolderPath(Program.Localization.LoadStringResource("FormMain", "msgChooseSetupDestination", "Please choose the destination of the setup download..."),
                                   Path.Combine(Program.AppSourcePath, "updates")
                                );
                                if (string.IsNullOrEmpty(savelocation))
                                    return;

                                continue;
                            }
                        }

                        // The file name follows "{assembly}_setup_v{version}.{format}". For an
                        // assembly named Reader, a version whose text is 2.1 and a format of msi,
                        // this gives Reader_setup_v2.1.msi.
                        savelocation = Path.Combine(savelocation, string.Format("{2}_setup_v{0}.{1}", Program.UpdateCheck.RemoteProduct.Version, Program.UpdateCheck.RemoteProduct.DirectDownload.Format, Program.AssemblyName));

                        try
                        {
                            // FileMode.Create makes or truncates the target as an empty file,
                            // which proves the path is writable before the download starts.
                            new FileStream(savelocation, FileMode.Create).Close();
                            break;
                        }
                        catch (Exception errWrite)
                        {
                            MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSetupSavingFailed", "Failed to write to the directory: {0}\n\nMake sure you have write access to the selected directory or specify a different one.", errWrite.Message),
                                Program.ProductName,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning
                            );
                            // After a write failure, savelocation becomes the chosen folder again,
                            // not a file. The next pass therefore re-checks the folder and appends
                            // the setup file name afresh.
                            savelocation = Program.BrowseForFolderPath(Program.Localization.LoadStringResource("FormMain", "msgChooseSetupDestination", "Please choose the destination of the setup download..."),
                                Path.Combine(Program.AppSourcePath, "updates")
                            );
                            if (string.IsNullOrEmpty(savelocation))
                                return;

                            continue;
                        }
                    }

                    // The flag is read later by _updateCheck_DownloadProgressCompleted when the
                    // asynchronous download finishes.
                    _runSetupAfterDownload = diagResult == UpdateDialogResult.InstallNow;
                    // The checker writes the download to this path, and the completion handler
                    // later runs or reveals the file from the same property.
                    Program.UpdateCheck.SetupDownloadFileName = savelocation;

                    Program.OnLogEvent("UpdateCheck :: Downloading setup to hard disc.");
                    Program.OnLogEvent(String.Format("UpdateCheck :: Download source: {0}, Size: {1:###,###,##0} Bytes", Program.UpdateCheck.RemoteProduct.DirectDownload.Url, Program.UpdateCheck.RemoteProduct.DirectDownload.Size));
                    Program.OnLogEvent("UpdateCheck :: Download destination: " + savelocation);

                    Program.UpdateCheck.DownloadSetupAsync();
                    break;
            }
        }

        /// <summary>
        /// Fills the database info labels from the settings and logs them. Any exception is
        /// swallowed, for example an empty host list, leaving the labels as they were.
        /// </summary>
        private void _updateDatabaseInfo()
        {
            try
            {
                // The type label is always set first, so database types not covered by the switch
                // show only their type.
                lblDbType.Text = Program.Settings.DatabaseType.ToString();
                switch (Program.Settings.DatabaseType)
                {
                    case DatabaseType.MySql:
                    case DatabaseType.MsSql:

                        // Only the first configured host is shown. The port number is formatted
                        // with the invariant culture so no group separators appear.
                        lblDbHostName.Text = Program.Settings.DatabaseHosts[0] + ":" + Program.Settings.DatabasePortMySql.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        lblDbSchemaName.Text = Program.Settings.DatabaseSchemaName;
                        lblDbUserName.Text = "'" + Program.Settings.DatabaseUserName + "'@'" + Program.Settings.DatabaseHosts[0] + "'";
                        // Only whether a password is set is displayed and logged, never the
                        // password itself.
                        lblDbPassword.Text = string.IsNullOrEmpty(Program.Settings.DatabaseUserPassword) ? "No" : "Yes";

                        Program.OnLogEvent(string.Format("Database connection information: {4} - {0}; {1}; {2}; {3}",
                            lblDbHostName.Text,
                            lblDbSchemaName.Text,
                            lblDbUserName.Text,
                            lblDbPassword.Text,
                            lblDbType.Text
                        ));

                        break;

                    // For this type the host field shows only the first entry of DatabaseHosts,
                    // and the other labels are cleared.
                    case DatabaseType.SqLite:

                        lblDbHostName.Text = Program.Settings.DatabaseHosts[0];
                        lblDbSchemaName.Text = string.Empty;
                        lblDbUserName.Text = string.Empty;
                        lblDbPassword.Text = string.Empty;

                        Program.OnLogEvent(string.Format("Database connection information: {1} - {0}",
                            lblDbHostName.Text,
                            lblDbType.Text
                        ));

                        break;
                }/* End of DatabaseType switch*/
            }
            catch (Exception)
            {
            }
        }

        #region OrWare Integration

        /// <summary>
        /// Applies device settings passed on the command line, then locks the settings panel when
        /// Program.IsOrWareControlled is set. Values that are missing or invalid leave the
        /// settings-file devices in place.
        /// </summary>
        private void _initOrWareIntegration()
        {
            #region Read CLI arguments

            String comPort = string.Empty;
            Boolean detectOnly = false;
            Boolean supportTimeSubsecond = false;
            String outputPath = string.Empty;
            String outputFile = string.Empty;

            // The input argument is a ';'-separated list such as "COM3;detect_only;tss". Its first
            // part is the port, and the later parts are flags matched case-insensitively.
            if (String.IsNullOrEmpty(Program.InputDeviceFromCli))
            {
                Program.OnLogEvent("No input device has been specified, using settings file configuration!", LogLevel.Warning);
            }
            else
            {
                string[] tmpInputArgs = Program.InputDeviceFromCli.Split(';');

                /* First argument is always the port */
                if (!Regex.IsMatch(tmpInputArgs[0].ToUpper(), @"^COM[0-9]+$"))
                {
                    // comPort stays empty on a bad pattern, so the device lookup below is skipped.
                    // Still, the flags in the later parts are parsed.
                    Program.OnLogEvent("Error: Input device does not match to pattern 'COM123'! Ignoring and using settings file configuration!", LogLevel.Error);
                }
                else
                {
                    comPort = tmpInputArgs[0].ToUpper();
                }

                // This warning does not stop parsing; the flag loop below still runs over whatever
                // parts exist.
                if (tmpInputArgs.Length < 3)
                {
                    Program.OnLogEvent("Not all input device parameters have been set (>= 3)! Ignoring and using settings file configuration!", LogLevel.Warning);
                }

                // Unknown flags are ignored. Starting at index 1 skips the port part.
                for (int i = 1; i < tmpInputArgs.Length; i++)
                {
                    switch (tmpInputArgs[i].ToLower())
                    {
                        case "detect_only":
                            detectOnly = true;
                            break;

                        case "tss":
                            supportTimeSubsecond = true;
                            break;
                    }
                }
            }

            /* Init input device */
            Program.OrWareInputDevice = null;
            // The subsecond and detect-only flags reach the reader only when a port was given,
            // even if that port is not found on the system.
            if (!string.IsNullOrEmpty(comPort))
            {
                // The port name is compared case-insensitively against the device names the system
                // reports; the first match is used.
                var tmpComPort = DeviceInfo.GetAvailableDeviceList(true, 1).FirstOrDefault(x => string.Compare(x.DeviceName, comPort, StringComparison.OrdinalIgnoreCase) == 0);
                if (tmpComPort == null)
                {
                    Program.OnLogEvent("The given input device port '" + comPort + "' could not be found on the system! Ignoring and using settings file configuration!", LogLevel.Error);
                }
                else
                {
                    Program.OrWareInputDevice = new ReaderDeviceInfo(tmpComPort, ReaderDeviceType.SiDevice);
                    Program.Reader.InputDevice = Program.OrWareInputDevice;
                }
                Program.Reader.SiDeviceUseSubSeconds = supportTimeSubsecond;
                Program.Reader.SiDeviceDetectCardOnly = detectOnly;
            }

            if (string.IsNullOrEmpty(Program.OutputDeviceFromCli))
            {
                Program.OnLogEvent("No output device has been specified, using settings file configuration!", LogLevel.Warning);
            }
            else
            {
                // The output argument also needs at least three ';'-separated parts. Part 0 is not
                // used, part 1 is the folder and part 2 the file name. For example
                // "x;C:\out;result.txt" writes to C:\out\result.txt.
                string[] tmpOutputArgs = Program.OutputDeviceFromCli.Split(';');

                if (tmpOutputArgs.Length < 3)
                {
                    Program.OnLogEvent("Not all output device parameters have been set (>= 3)! Ignoring and using settings file configuration!", LogLevel.Warning);
                }
                else
                {
                    outputPath = tmpOutputArgs[1];
                    outputFile = tmpOutputArgs[2];

                    // A command-line output always becomes a text file in the SiConfigReadout list
                    // format.
                    Program.OrWareOutputDevice = new ReaderDeviceInfo(ReaderDeviceType.Textfile, string.Empty)
                    {
                        ListFormat = ListFormat.SiConfigReadout,
                        FilePath = Path.Combine(outputPath, outputFile)
                    };

                    Program.Reader.OutputDevice = Program.OrWareOutputDevice;
                    Program.Reader.TextFileEncoding = Encoding.Default;
                }
            }
            #endregion

            #region Hide configuration settings if orware control

            // Under external control, the link that toggles settings is disabled. ShowSettings is
            // set to true before _showHideSettings is called.
            if (Program.IsOrWareControlled)
            {
                lnkLblShowSettings.Enabled = false;
                Program.Settings.ShowSettings = true;
                _showHideSettings();
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Runs once the main window is first shown. It starts the delayed connect timer, then logs
        /// system details and sets the devices. After that it may start the automatic update check,
        /// and it applies command-line overrides last so they win over the settings file.
        /// </summary>
        private void FormMain_Shown(object sender, EventArgs e)
        {
            // The connect timer is started before the slow logging below. Its tick handler stops
            // it, so it fires only once.
            tmrOnStartupConnect.Start();

            /* Write user and computer informations to log */
            try
            {
                /* Document some key detail on the system */
                /* Log some environment information */
                Program.OnLogEvent(new string('+', 150), LogLevel.SpecialEvent);
                // Everything inside this try is logging and labels, so a failure here is logged
                // and does not stop device setup or the update check below.
                Program.OnLogEvent("Application environment information:");

                // Each path label shows a shortened text that fits its width, while Tag keeps the
                // full path. lnkLblCopyDirInfo_LinkClicked copies the Tag values.
                lnklblAppPath.Text = Program.CompactString(Environment.CurrentDirectory, lnklblAppPath.Width, lnklblAppPath.Font);
                lnklblAppPath.Tag = Environment.CurrentDirectory;
                Program.OnLogEvent("Application execution path: " + Environment.CurrentDirectory);

                lnklblSettingsPath.Text = Program.CompactString(Path.GetDirectoryName(Program.SettingsFileName), lnklblSettingsPath.Width, lnklblSettingsPath.Font);
                lnklblSettingsPath.Tag = Path.GetDirectoryName(Program.SettingsFileName);
                Program.OnLogEvent("Application settings path: " + Path.GetDirectoryName(Program.SettingsFileName));

                lnklblLogPath.Text = Program.CompactString(Path.GetDirectoryName(Program.FileLog.FullPath), lnklblLogPath.Width, lnklblLogPath.Font);
                lnklblLogPath.Tag = Path.GetDirectoryName(Program.FileLog.FullPath);
                Program.OnLogEvent("Application log path: " + Path.GetDirectoryName(Program.FileLog.FullPath));

                lnklblBackupPath.Text = Program.CompactString(Path.GetDirectoryName(Program.BackupFileName), lnklblBackupPath.Width, lnklblBackupPath.Font);
                lnklblBackupPath.Tag = Path.GetDirectoryName(Program.BackupFileName);
                Program.OnLogEvent("Application backup path: " + Path.GetDirectoryName(Program.Reader.BackupFileName));

                lnkLblPluginPath.Text = Program.CompactString(Program.PluginsPath, lnkLblPluginPath.Width, lnkLblPluginPath.Font);
                lnkLblPluginPath.Tag = Program.PluginsPath;
                Program.OnLogEvent("Application plugins path: " + Program.PluginsPath);

                lblClientname.Text = Environment.UserDomainName + @"\" + Environment.UserName;
                lblIPAddressCl.Text = _getIpAddressList(Dns.GetHostEntry(Dns.GetHostName()).AddressList);
                lblMachineDetails.Text = _getMachineDetails();
                Program.OnLogEvent("Computer hardware information: " + lblMachineDetails.Text);

                /* Determine if the current user is running with higher permissions */
                Program.OnLogEvent(String.Format("Logged on user: {1}/{0}", Environment.UserName, Environment.MachineName));

                var windowsIdentity = WindowsIdentity.GetCurrent();
                var windowsPrincipal = new WindowsPrincipal(windowsIdentity);

                // The process counts as high privilege when the current Windows user is in the
                // built-in Administrators role.
                Program.OnLogEvent(windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator) ? "Application is running with high privileges." : "Application is running with low privileges.");
                
                // The handle is written as eight hex digits, for example 0x000A04F2.
                Program.OnLogEvent(string.Format("Main window handle is 0x{0:X8}.", Process.GetCurrentProcess().MainWindowHandle.ToInt32()));

                Program.OnLogEvent(new string('+', 150), LogLevel.SpecialEvent);
            }
            catch (Exception errSysInfo)
            {
                Program.OnLogEvent("Failed to gather computer system information", errSysInfo);
            }

            /* Set device information information */
            _setInputDevice(true);
            // Both devices are set from the settings before _initOrWareIntegration runs, so
            // command-line devices set there replace them.
            _setOutputDevice(true);

            _updateCheckStartupProgram();

            Program.OnLogEvent("Startup complete, runlevel is set to: Idle...", LogLevel.SpecialEvent);

            if (Program.IsOrWareControlled)
            {
                Program.OnLogEvent("ORware Integration is activated!", LogLevel.SpecialEvent);
                Program.OnLogEvent(String.Format("ORware controller reported to have the window handle 0x{0:X}!", ((IntPtr) Program.OrWareWindowHandle).ToInt32()), LogLevel.SpecialEvent);
            }

            // The OrWare timer is stopped and restarted, so its interval is counted from this
            // point.
            _initOrWareIntegration();
            tmrOrWare.Stop();
            tmrOrWare.Start();
        }

        /// <summary>
        /// Decides at startup whether to run an automatic update check. A frequency of zero or less
        /// turns the check off. A last-check date of DateTime.MinValue means no check has been
        /// recorded, so the check runs.
        /// </summary>
        private void _updateCheckStartupProgram()
        {
            Boolean doUpdatecheck = false;

            if (Program.Settings.UpdateCheckFreqDays <= 0)
            {
                return;
            }

            //Check if updatecheck frequency is less than the days since the last update
            if (Program.Settings.UpdateLastCheck == DateTime.MinValue)
            {
                doUpdatecheck = true;
            }
            else
            {
                // Duration makes the gap absolute, so a stored date in the future also counts.
                // Because the stored date is a midnight (DateTime.Today), a check saved yesterday
                // and compared today at 12:00 gives 1.5 days.
                TimeSpan dtDif = Program.Settings.UpdateLastCheck.Subtract(DateTime.Now).Duration();

                // For example, with a frequency of 7, a gap of 6.9 days skips the check and 7.0
                // days triggers it.
                if (dtDif.TotalDays >= Program.Settings.UpdateCheckFreqDays)
                { //Check two dates against each other, if update_last_check is still not reached do not go online
                    doUpdatecheck = true;
                }
            }

            // Marking the check automatic makes the completion handler stay silent on failure or
            // when no update is found.
            _manualUpdateCheck = false;
            if (doUpdatecheck)
            { //First start or freq reached, chek for new updates online 
                _updateCheckProgramInit();
            }
        }

        /// <summary>
        /// Reads the update source addresses from an XML file whose root must be &lt;update&gt;. It
        /// returns the text of every &lt;url&gt; element with %channel% replaced by the lower-case
        /// channel. Each failure returns an empty list, so the caller can fall back to its default
        /// address.
        /// </summary>
        private static List<string> _updateCheckGetUriListFromFile(string fileName, string channel)
        {
            List<string> retVal = new List<string>();
            if (!File.Exists(fileName))
            {
                return retVal;
            }

            string tmpContent = string.Empty;
            try
            {
                tmpContent = File.ReadAllText(fileName, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Program.OnLogEvent("Failed to load update uri list from file " + fileName, e);
                return retVal;
            }

            // Setting XmlResolver to null stops the parser from loading external resources such as
            // DTDs or entities referenced by the file.
            var xdoc = new XmlDocument { XmlResolver = null };

            try
            {
                xdoc.LoadXml(tmpContent);
            }
            catch (Exception e)
            {
                Program.OnLogEvent("Failed to parse XML from update uri file " + fileName, e);
                return retVal;
            }

            if (xdoc.SelectSingleNode("/update") == null)
            {
                Program.OnLogEvent("Invalid update uri file, root tag not found", LogLevel.Error);
                return retVal;
            }

            // GetElementsByTagName searches the whole document, so url elements nested at any
            // depth are included.
            XmlNodeList nodes = xdoc.GetElementsByTagName("url");
            if (nodes.Count == 0)
            {
                return retVal;                    
            }

            // With channel "Beta", an entry "a/%channel%/b" becomes "a/beta/b".
            retVal.AddRange(nodes.Cast<XmlNode>().Select(item => item.InnerText.Replace("%channel%", channel.ToLower())));
            return retVal;
        }

        /// <summary>
        /// Builds a new update checker and starts an asynchronous check.
        /// _updateCheck_UpdateCheckCompleted receives the result. Callers set _manualUpdateCheck
        /// before calling so that handler knows how loudly to report.
        /// </summary>
        private void _updateCheckProgramInit()
        {
            // An empty channel is filled with "release" and written back to the settings.
            if (String.IsNullOrEmpty(Program.Settings.UpdateChannel)) //OldSettings Version
            {
                Program.Settings.UpdateChannel = "release";
            }

            var productLocal = new GaldaVio.UpdateCheck.Product(Program.AssemblyName, Program.ProductVersion, DateTime.Parse("2001-01-01"));
            // A file named after the assembly with the .update extension in the current directory
            // can override the update addresses. If it is missing, unreadable or has no urls, the
            // built-in address is used.
            var localUpdateListFile = Path.Combine(Environment.CurrentDirectory, Program.AssemblyName + ".update");

            List<string> updateList = new List<string>();
            if (File.Exists(localUpdateListFile))
            {
                updateList = _updateCheckGetUriListFromFile(localUpdateListFile, Program.Settings.UpdateChannel);
            }

            if (updateList.Count == 0)
            {
                // The built-in address also gets the channel inserted in lower case, in the same
                // way as the file entries.
                updateList.Add("https://updates.example/reader/%channel%/update.xml".Replace("%channel%", Program.Settings.UpdateChannel.ToLower()));
            }

            //Init
            if (Program.UpdateCheck != null && Program.UpdateCheck.IsRunning)
            {
                // A running check is cancelled before the checker is replaced, so the old instance
                // doesn't keep working alongside the new one.
                Program.UpdateCheck.Cancel();
            }
            Program.UpdateCheck = new GaldaVio.UpdateCheck.UpdateCheck(productLocal, updateList);
            Program.OnLogEvent("UpdateCheck :: Initialized update check, checking for updates on channel: " + Program.Settings.UpdateChannel.ToLower());

            /* Check for updates */
            Program.UpdateCheck.DownloadProgressCompleted -= _updateCheck_DownloadProgressCompleted;
            // Removing before adding keeps each handler subscribed exactly once.
            Program.UpdateCheck.ErrorOccured -= _updateCheck_ErrorOccured;
            Program.UpdateCheck.UpdateCheckCompleted -= _updateCheck_UpdateCheckCompleted;

            Program.UpdateCheck.DownloadProgressCompleted += _updateCheck_DownloadProgressCompleted;
            Program.UpdateCheck.ErrorOccured += _updateCheck_ErrorOccured;
            Program.UpdateCheck.UpdateCheckCompleted += _updateCheck_UpdateCheckCompleted;

            Program.UpdateCheck.AutoDownloadRecentChangelog = true;
            // Versions the user chose to ignore in the completion dialog are passed in here, so
            // they are not offered again.
            Program.UpdateCheck.VersionsToIgnore = Program.Settings.UpdateIgnoreVersion;


            Program.UpdateCheck.ConnectionType = UpdateCheckConnectionType.SystemProxy; //Use system WebProxy

            Program.UpdateCheck.CheckForUpdateAsync(); //Go on the net and search for updates

        }

        /// <summary>
        /// Runs when the setup download ends. If the user chose install now and confirms, it starts
        /// the setup and closes the form. Otherwise it shows the downloaded file to the user.
        /// </summary>
        private void _updateCheck_DownloadProgressCompleted(object sender, ProgressChangedEventArgs e)
        {
            // The download completes off the UI thread, so the call is marshalled before showing a
            // MessageBox or closing the form.
            if (this.InvokeRequired)
            {
                Invoke(new ProgressChangedEventHandler(_updateCheck_DownloadProgressCompleted), new object[] { sender, e });
                return;
            }

            // A completed download that is not marked ready is only logged; the file is neither
            // run nor shown.
            if (!Program.UpdateCheck.SetupReadyToInstall)
            {
                Program.OnLogEvent("UpdateCheck :: The download is complete but says SetupReadyToInstall == false, there must be something wrong", LogLevel.Warning);
                return;
            }

            //Download complete
            if (_runSetupAfterDownload)
            {
                /*
                    * If the return result is ok, the normal process is to run the setup and 
                    * close this program so that the setup process
                    * can perform an update of the application. When the customer clicks on Cancel
                    * here it means that he does not want to install right now (and maybe he will do it manually later)
                    */

                if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgSetupReadyToRun", "The new version is ready for installation.\n{0} will now close and run the setup.", Program.ProductName), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                {
                    Program.OnLogEvent("UpdateCheck :: SetupReadyToInstall == true, executing setup file " + Program.UpdateCheck.SetupDownloadFileName);
                    // The setup starts with the /passive argument, and the form closes right after
                    // launching it.
                    Helper.ShellExecuteEx(Program.UpdateCheck.SetupDownloadFileName, "/passive");
                    Close();
                    return;
                }

                // After a Cancel, control falls through to show the file, so the user can install
                // it later by hand.
                Program.OnLogEvent("UpdateCheck :: SetupReadyToInstall == true, user does not want to install right now.");
            }

            Program.OnLogEvent("UpdateCheck :: SetupReadyToInstall == true, navigating to the setup file " + Program.UpdateCheck.SetupDownloadFileName);
            Helper.FindTarget(Program.UpdateCheck.SetupDownloadFileName);
        }

        /// <summary>
        /// One-shot startup connect. The timer stops itself on its first tick. Under external
        /// control, the connection is left for the controller to open.
        /// </summary>
        private void tmrOnStartupConnect_Tick(object sender, EventArgs e)
        {
            tmrOnStartupConnect.Stop();

            //If it is an OrWare application, we want to open the devices on the first trigger from ORWare
            if (!Program.IsOrWareControlled && Program.OnStartupConnect)
            {
                // Passing false makes _connectDisconnect set both devices from the UI before
                // opening them.
                _connectDisconnect(false);
            }
        }

        private void pnlHeader_Paint(object sender, PaintEventArgs e)
        {
            #region Header Panel with gradient

            // Width-1 and Height-1 keep the right and bottom border lines inside the panel, which
            // would otherwise be clipped.
            Rectangle recPanel = new Rectangle(0, 0, ((Panel)sender).Width - 1, ((Panel)sender).Height - 1);
            Pen pen = new Pen(SystemColors.ControlDark, 1);
            System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(recPanel, SystemColors.Window, SystemColors.Control, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);

            e.Graphics.FillRectangle(brush, recPanel);
            e.Graphics.DrawRectangle(pen, recPanel);

            #endregion
        }

        private void pnlContent_Paint(object sender, PaintEventArgs e)
        {
            #region Content Panel border

            Rectangle recPanel = new Rectangle(0, 0, ((Panel)sender).Width - 1, ((Panel)sender).Height - 1);
            Pen pen = new Pen(SystemColors.ControlDark, 1);

            e.Graphics.DrawRectangle(pen, recPanel);

            #endregion
        }

        /// <summary>
        /// Unchecking sets the output panel to Idle and checking shows the text file panel.
        /// Switching between output radio buttons raises both buttons' handlers.
        /// </summary>
        private void rdoOutputTextFile_CheckedChanged(object sender, EventArgs e)
        {
            if (!((RadioButton) sender).Checked)
            {
                _outputActivatePanel(OutputWorkingMode.Idle);
            }
            else
            {
                _outputActivatePanel(OutputWorkingMode.TextFile);
            }
        }

        private void rdoOutputDatabase_CheckedChanged(object sender, EventArgs e)
        {
            if (!((RadioButton) sender).Checked)
            {
                _outputActivatePanel(OutputWorkingMode.Idle);
            }
            else
            {
                _outputActivatePanel(OutputWorkingMode.Database);
            }
        }

        /// <summary>
        /// The same toggle is called by _initOrWareIntegration, which disables this link under
        /// external control.
        /// </summary>
        private void lnkLblShowSettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _showHideSettings();
        }

        private void _refreshList_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _refreshDeviceList();
        }

        /// <summary>
        /// Closes input and output device for connection
        /// </summary>
        private void _closeDevices()
        {
            tmrTransferAnimation.Stop();

            IsConnected = false;

            /* Close input device */
            if (Program.Reader.InputDeviceIsOpen)
            {
                Program.Reader.CloseInputDevice(suppressErrorMessages: false);
            }
            if (Program.Reader.InputDevice?.ReaderDeviceType == ReaderDeviceType.SiLiveSoapService)
            {
                udInputSoapOffset.Value = Program.Settings.SiLiveSoapFilterOffset = Program.Reader.InputDevice.SiLiveSoapOffset;
            }

            /* Close output device */
            if (Program.Reader.OutputDeviceIsOpen)
            {
                Program.Reader.CloseOutputDevice(suppressErrorMessages: false);

                //If this device was a plugin device, we have to call Stop() to free resources
                if (Program.Reader.OutputDevice.ReaderDeviceType == ReaderDeviceType.Plugin)
                {
                    if (_activePlugin != null)
                    {
                        _activePlugin.Instance.PluginExceptionOccured -= _plugin_PluginExceptionOccured;
                        _activePlugin.Instance.PluginWriteLogEntry -= _plugin_PluginWriteLogEntry;

                        _activePlugin.Instance.Stop();
                        _activePlugin = null;
                    }
                }
            }

            /* Update info images */
            picInputDevice.Image = GaldaVio.Properties.Resources.disconnect_24px;
            picOutputDevice.Image = GaldaVio.Properties.Resources.disconnect_24px;
        }/* End of _closeDevices() */

        /// <summary>
        /// Called from menu and lnkLblOpen click event
        /// </summary>
        /// <param name="dontSetDevices"></param>
        private void _connectDisconnect(Boolean dontSetDevices = false)
        {
            if (IsConnected)
            {
                _closeDevices();
            }
            else
            {
                UInt64 bufEventId = 0;

                // An empty event id field gives id 0.
                if (!String.IsNullOrEmpty(txtEventId.Text))
                {
                    // At most 19 digits always fits in UInt64, whose maximum has 20 digits, so the
                    // TryParse below always succeeds. For example, "9999999999999999999" parses
                    // without overflow.
                    if (!Regex.IsMatch(txtEventId.Text, @"^[0-9]{1,19}$"))
                    {
                        MessageBox.Show("The event id does not seem to be of correct format (numeric, max. 19 digits). Please check again.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    else
                    {
                        UInt64.TryParse(txtEventId.Text, out bufEventId);
                    }
                }

                Program.Reader.CurrentEventId = Program.Settings.EventId = bufEventId;


                // With dontSetDevices true, the devices already on Program.Reader are opened as
                // they are and the settings are not saved.
                if (!dontSetDevices)
                {
                    if (!_setInputDevice())
                    { //Can't change inputDevice, ==> Return!
                        return;
                    }

                    // If the output can't be set, _closeDevices runs so the devices are left
                    // closed and IsConnected is false.
                    if (!_setOutputDevice())
                    { //Can't set new output device, ==> Close opputDevice!
                        _closeDevices();
                        return;
                    }

                    // Settings are saved only after both devices were set successfully.
                    Program.OnSettingsChanged();
                }

                try
                {
                    Program.Reader.OpenInputDevice();
                }
                catch (Exception errInpDev)
                {
                    Program.OnLogEvent("Could not open the input device, please check device configuration.", errInpDev);
                    return;
                }

                // When the output fails to open, an input that did open is closed again, so a
                // half-open connection never stays behind with IsConnected false.
                try
                {
                    Program.Reader.OpenOutputDevice();
                }
                catch (Exception errOutDev)
                {
                    Program.OnLogEvent("Could not open the output device, please check device configuration.", errOutDev);

                    if (Program.Reader.InputDeviceIsOpen)
                    {
                        Program.Reader.CloseInputDevice(suppressErrorMessages: false);
                    }
                    return;
                }

                IsConnected = true;
            }

        }/* End of _connectDisconnect() */

        private void lnkLblOpenClose_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _connectDisconnect();
        }

        /// <summary>
        /// Lets the user pick the text output file. The path is stored in the settings right away,
        /// and the apply link is enabled so it can be put into effect.
        /// </summary>
        private void btnOutputTextFile_Click(object sender, EventArgs e)
        {
            #region Create a new Save file Dialog

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = Program.Localization.LoadStringResource(string.Empty, "output_SaveFileDlg_Title", "Please select location of text file...");
            sfd.SupportMultiDottedExtensions = true;
            sfd.ShowHelp = false;
            // An existing file can be chosen without an overwrite prompt.
            sfd.OverwritePrompt = false;
            sfd.RestoreDirectory = true;
            sfd.Filter = "Comma separated value|*.csv|All files|*.*";
            sfd.FileName = "event.csv";
            sfd.DefaultExt = "csv";

            if (sfd.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            txtOutputTextFile.Text = sfd.FileName;
            Program.Settings.TextFileLocation = sfd.FileName;

            lnkLblOutputApply.Enabled = true;

            #endregion
        }

        /// <summary>
        /// Shows the elapsed time of the high-resolution performance counter. The timestamp divided
        /// by the counter frequency gives seconds, for example 93784 seconds shown as "1d 02h 03m
        /// 04s".
        /// </summary>
        private void tmrRunningTime_Tick(object sender, EventArgs e)
        {
            String bufRunningTime = "N/A";

            try
            {
                TimeSpan dt = TimeSpan.FromSeconds((double) Stopwatch.GetTimestamp() / Stopwatch.Frequency);
                bufRunningTime = string.Format("{0}d {1:00}h {2:00}m {3:00}s", dt.Days, dt.Hours, dt.Minutes, dt.Seconds);
            }
            catch (Exception uptimeError)
            {
                // After a failure the timer is stopped for good. The finally block still writes
                // "N/A" to the label.
                Program.OnLogEvent("Performance counter for system up time failed and has been disabled", uptimeError);
                tmrRunningTime.Stop();
            }
            finally
            {
                lblRunningTime.Text = bufRunningTime;
            }
        }

        /// <summary>
        /// Copies the texts the labels show, one item per line, not freshly gathered values.
        /// </summary>
        private void lnkLblCopyMachineInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Clipboard.Clear();
            Clipboard.SetText(string.Format("User name: {1}{0}Running since: {2}{0}IP addresses: {3}{0}Computer: {4}", Environment.NewLine, lblClientname.Text, lblRunningTime.Text, lblIPAddressCl.Text, lblMachineDetails.Text));
        }

        /// <summary>
        /// Copies the full paths held in the label Tags set in FormMain_Shown. Clipboard errors are
        /// swallowed.
        /// </summary>
        private void lnkLblCopyDirInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Clipboard.Clear();
                Clipboard.SetText(string.Format("Application path: {1}{0}Settings path: {2}{0}Log path: {3}{0}Backup path: {4}{0}Plugins path: {5}", Environment.NewLine, lnklblAppPath.Tag, lnklblSettingsPath.Tag, lnklblLogPath.Tag, lnklblBackupPath.Tag, lnkLblPluginPath.Tag));
            }
            catch (Exception)
            {
            }
        }
    }
}
