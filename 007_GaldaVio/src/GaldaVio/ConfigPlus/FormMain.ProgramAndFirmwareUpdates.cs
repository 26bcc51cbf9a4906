/*
 * Runs update checks for the program and for the device firmware package from the main form, and
 * also holds a memory-refresh button handler and the menu handler that starts a program update
 * check. Each init method builds a Product, collects URLs from an optional .update XML file (the
 * firmware check falls back to one built-in address), replaces the shared Program.UpdateCheck or
 * Program.UpdateCheckFw instance, attaches its handlers and starts an asynchronous check. The
 * completion handlers re-invoke themselves on the UI thread when needed, update settings and
 * dialogs, and start DownloadSetupAsync once a writable target path is settled. A finished program
 * setup download is either run or shown in its folder, while a finished firmware package is
 * unzipped and its info saved and reloaded. The _manualUpdateCheck and _manualFwUpdateCheck flags
 * decide whether quiet outcomes are shown to the user.
 */
using GaldaVio.Common;
using GaldaVio.ConfigPlus.Properties;
using GaldaVio.Communication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using Ionic.Zip;
using Microsoft.WindowsAPICodePack.Dialogs;
using GaldaVio.UpdateCheck;
using Product = GaldaVio.UpdateCheck.Product;
using Timer = System.Windows.Forms.Timer;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// provides the main UI
    /// </summary>
    public partial class FormMain : Form
    {
        /// <summary>
        /// Re-reads memory from whatever device _currentTargetDevice currently refers to.
        /// </summary>
        private void btnMemoryRefresh_Click(object sender, EventArgs e)
        {
            _readMemory(_currentTargetDevice);
        }

        #region Update Check

        /// <summary>
        /// Reads an XML list of update URLs and returns them with the channel filled in. Every
        /// failure path (missing file, read error, XML parse error, no /update root) logs where
        /// relevant and returns the empty list, so callers get an empty list rather than null or an
        /// exception.
        /// </summary>
        private static List<string> _updateCheckGetUriListFromFile(string fileName, string channel)
        {
            var uriList = new List<string>();
            if (!File.Exists(fileName)) return uriList;
            var xmlString = string.Empty;
            try
            {
                // Reading and parsing are in separate try blocks so the log line tells which stage
                // failed.
                xmlString = File.ReadAllText(fileName, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Program.OnLogEvent("Failed to load update uri list from file " + fileName, ex);
                return uriList;
            }

            var xmlUrls = new XmlDocument();
            try
            {
                xmlUrls.LoadXml(xmlString);
            }
            catch (Exception ex)
            {
                Program.OnLogEvent("Failed to parse XML from update uri file " + fileName, ex);
                return uriList;
            }
            // Only the existence of the /update root is validated; the url elements themselves are
            // not checked for position or content.
            if (xmlUrls.SelectSingleNode("/update") == null)
            {
                Program.OnLogEvent("Invalid update uri file, root tag not found", LogLevel.OperationFailed);
                return uriList;
            }

            // GetElementsByTagName finds url elements at any depth in the document, not only
            // direct children of /update.
            var elements = xmlUrls.GetElementsByTagName("url");
            if (elements.Count == 0) return uriList;
            // Each URL's %channel% placeholder is replaced with the lower-cased channel, e.g.
            // channel "Beta" turns ".../%channel%/update.xml" into ".../beta/update.xml". Empty
            // url elements are still added as empty strings.
            uriList.AddRange(elements.Cast<XmlNode>().Select(item => item.InnerText.Replace("%channel%", channel.ToLower())));
            return uriList;
        }

        /// <summary>
        /// Starts the asynchronous check for a newer program version. It only runs when an .update
        /// file next to the working directory yields at least one URL; otherwise it returns without
        /// checking.
        /// </summary>
        private void _updateCheckProgramInit()
        {
            // always check for updates
            if (string.IsNullOrEmpty(Program.Settings.UpdateChannel))
            {
                // An empty channel is replaced with "release" and written back to the settings, so
                // later dialogs and URL substitution always have a channel.
                Program.Settings.UpdateChannel = "release";
            }
            // The product is built from the running assembly's name and version; the release date
            // passed here is a fixed value, not read from the assembly.
            var product = new Product(Program.AssemblyName, Program.ProductVersion, DateTime.Parse("2001-01-01"));

            // use update check file if it exists
            var fileName = Path.Combine(Environment.CurrentDirectory, Program.AssemblyName + ".update");
            var uriList = new List<string>();
            if (File.Exists(fileName))
                uriList = _updateCheckGetUriListFromFile(fileName, Program.Settings.UpdateChannel);
            // Unlike the firmware check there is no built-in fallback address, so no usable URL
            // list means no program update check at all.
            if (uriList == null || uriList.Count < 1) return;

            // stop a running UpdateCheck and create a new instance
            if (Program.UpdateCheck != null && Program.UpdateCheck.IsRunning)
                Program.UpdateCheck.Cancel();
            // A check still in progress is cancelled first, then the shared Program.UpdateCheck is
            // replaced; handlers below attach to the new instance.
            Program.UpdateCheck = new UpdateCheck.UpdateCheck(product, uriList);

            // subscribe to events before calling CheckForUpdateAsync
            Program.OnLogEvent(
                "UpdateCheck :: Initialized update check, checking for updates on channel: " +
                Program.Settings.UpdateChannel.ToLower(), LogLevel.Information);
            // Each handler is removed before it is added, which keeps each handler attached at
            // most once to the instance.
            Program.UpdateCheck.DownloadProgressCompleted -= _updateCheck_DownloadProgressCompleted;
            Program.UpdateCheck.ErrorOccured -= _updateCheck_ErrorOccured;
            Program.UpdateCheck.UpdateCheckCompleted -= _updateCheck_UpdateCheckCompleted;
            Program.UpdateCheck.DownloadProgressCompleted += _updateCheck_DownloadProgressCompleted;
            Program.UpdateCheck.ErrorOccured += _updateCheck_ErrorOccured;
            Program.UpdateCheck.UpdateCheckCompleted += _updateCheck_UpdateCheckCompleted;
            Program.UpdateCheck.AutoDownloadRecentChangelog = true;
            // Versions the user chose to ignore earlier (added in the IgnoreVersion branch of the
            // completion handler) are passed on so they do not count as updates.
            Program.UpdateCheck.VersionsToIgnore = Program.Settings.UpdateIgnoreVersion;
            Program.UpdateCheck.ConnectionType = UpdateCheckConnectionType.InternetExplorer;
            // Results arrive later through UpdateCheckCompleted, so this method returns before the
            // check finishes.
            Program.UpdateCheck.CheckForUpdateAsync();
        }


        /// <summary>
        /// Starts the asynchronous check for a newer firmware package, comparing against the
        /// version of the currently stored firmware info.
        /// </summary>
        private void _updateCheckFirmwareInit()
        {
            // find current firmware version
            var version = new Version(2001, 1, 1);
            // With no firmware info loaded, a fixed default version is compared instead of a real
            // one.
            if (Program.FirmwareInfo != null)
                version = Program.FirmwareInfo.Version;

            // always check for updates
            if (string.IsNullOrEmpty(Program.Settings.FwUpdateChannel))
            {
                // Same default as the program channel: an empty firmware channel becomes "release"
                // and is saved to the settings.
                Program.Settings.FwUpdateChannel = "release";
            }
            // The firmware package is treated as its own product named "GaldaVio.Firmware",
            // separate from the program.
            var product = new Product("GaldaVio.Firmware", version, DateTime.Parse("2001-01-01"));

            // use update check file if it exists
            var fileName = Path.Combine(Environment.CurrentDirectory, "GaldaVio.Firmware.update");
            // Without a GaldaVio.Firmware.update file a single built-in URL with the channel
            // substituted is used; with the file, its URL list replaces that address completely,
            // even when the list comes back empty.
            var uriList = new List<string>();
            if (!File.Exists(fileName))
                uriList.Add("https://updates.vendor.example/fwupdate/firmware/%channel%/update.xml".Replace("%channel%",
                    Program.Settings.FwUpdateChannel.ToLower()));
            else
                uriList = _updateCheckGetUriListFromFile(fileName, Program.Settings.FwUpdateChannel);

            // stop a running UpdateCheck and create a new instance
            if (Program.UpdateCheckFw != null && Program.UpdateCheckFw.IsRunning)
                Program.UpdateCheckFw.Cancel();
            // As with the program check, a running firmware check is cancelled before
            // Program.UpdateCheckFw is replaced.
            Program.UpdateCheckFw = new UpdateCheck.UpdateCheck(product, uriList);

            // subscribe to events before calling CheckForUpdateAsync
            Program.OnLogEvent(
                "UpdateCheckFw :: Initialized update check, checking for firmware updates on channel: " +
                Program.Settings.FwUpdateChannel.ToLower(), LogLevel.Information);
            // The firmware check also listens for progress changes and download failures, which
            // drive pgrBarFirmwareUpdate.
            Program.UpdateCheckFw.DownloadProgressChanged -= _updateCheckFw_DownloadProgressChanged;
            Program.UpdateCheckFw.DownloadProgressCompleted -= _updateCheckFw_DownloadProgressCompleted;
            Program.UpdateCheckFw.DownloadProgressFailed -= _updateCheckFw_DownloadProgressFailed;
            Program.UpdateCheckFw.ErrorOccured -= _updateCheckFw_ErrorOccured;
            Program.UpdateCheckFw.UpdateCheckCompleted -= _updateCheckFw_UpdateCheckCompleted;
            Program.UpdateCheckFw.DownloadProgressChanged += _updateCheckFw_DownloadProgressChanged;
            Program.UpdateCheckFw.DownloadProgressCompleted += _updateCheckFw_DownloadProgressCompleted;
            Program.UpdateCheckFw.DownloadProgressFailed += _updateCheckFw_DownloadProgressFailed;
            Program.UpdateCheckFw.ErrorOccured += _updateCheckFw_ErrorOccured;
            Program.UpdateCheckFw.UpdateCheckCompleted += _updateCheckFw_UpdateCheckCompleted;
            Program.UpdateCheckFw.AutoDownloadRecentChangelog = true;
            Program.UpdateCheckFw.ConnectionType = UpdateCheckConnectionType.InternetExplorer;
            // Results arrive through _updateCheckFw_UpdateCheckCompleted.
            Program.UpdateCheckFw.CheckForUpdateAsync();
        }


        /// <summary>
        /// Handles the result of the program update check: logs it, updates the last-check settings
        /// and the "new version" menu item, and offers the update dialog and download.
        /// </summary>
        void _updateCheck_UpdateCheckCompleted(object sender, UpdateCheckCompletedEventArgs e)
        {
            // The event may be raised on a worker thread; Invoke re-runs the handler synchronously
            // on the UI thread before any control is touched.
            if (InvokeRequired) { Invoke(new UpdateCheckCompletedEventHandler(_updateCheck_UpdateCheckCompleted), sender, e); return; }
            Program.OnLogEvent(string.Format("UpdateCheck :: Check completed with the following result: {0}", e.Result),
                LogLevel.Information);
            UpdateDialogResult userChoice;
            switch (e.Result)
            {
                // All failure results share one branch that logs the exception when one is
                // available.
                case UpdateCheckResult.FailedErrorOnWeb:
                case UpdateCheckResult.FailedErrorParsingData:
                case UpdateCheckResult.FailedErrorProcessingData:
                case UpdateCheckResult.FailedNoDataFoundOnWeb:
                case UpdateCheckResult.FailedNoInternetConnection:
                case UpdateCheckResult.FailedNotDownloadAbleOnWeb:
                case UpdateCheckResult.FailedWinhttpLibraryFailed:
                    if (Program.UpdateCheck.LastException != null)
                        Program.OnLogEvent("UpdateCheck :: Failed to check for updates. The reason could be: " + e.Result,
                            Program.UpdateCheck.LastException);
                    else
                        Program.OnLogEvent("UpdateCheck :: Failed to check for updates. The reason could be: " + e.Result,
                            LogLevel.OperationFailed);
                    // The error box is shown only for a check started from the menu; an automatic
                    // check fails silently apart from the log.
                    if (_manualUpdateCheck)
                        MessageBox.Show(
                            Program.Localization.LoadStringResource("FormMain", "errUpdateCheckFailed",
                                "Could not check for product updates.\nThe return code was {0}.\n\nCheck if your computer is connected to the internet and retry.\nIf the update check fails again, contact technical support.",
                                e.Result), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case UpdateCheckResult.NoUpdateFound:
                    // Only successful checks record the date, so UpdateLastCheck stays at the last
                    // check that reached a result.
                    Program.Settings.UpdateLastCheck = DateTime.Today;
                    Program.Settings.UpdateNewVersionAvailable = false;
                    mnuNewVersionAvail.Visible = false;
                    // An automatic check that finds nothing returns without any dialog; only a
                    // manual check shows the "no update" dialog.
                    if (!_manualUpdateCheck)
                        return;

                    Program.OnLogEvent("UpdateCheck :: Showing update check dialog to the user", LogLevel.Information);
                    Program.UpdateCheck.ShowUpdateCheckResultDialog(this, e.Result, new UpdateDialogParameters()
                    {
                        TitleText = Program.ProductName,
                        UpdateChannel = Program.Settings.UpdateChannel,
                        ProgramLogo = Resources.configplus_logo
                    });
                    break;
                // A found update always shows the dialog, whether the check was manual or
                // automatic.
                case UpdateCheckResult.UpdateFound:
                    Program.Settings.UpdateLastCheck = DateTime.Today;
                    Program.Settings.UpdateNewVersionAvailable = true;
                    mnuNewVersionAvail.Visible = true;
                    Program.OnLogEvent("UpdateCheck :: Showing update check dialog to the user", LogLevel.Information);
                    // In portable mode AllowDownloadInstall is false, so the dialog does not offer
                    // download and install.
                    userChoice = Program.UpdateCheck.ShowUpdateCheckResultDialog(this, UpdateCheckResult.UpdateFound,
                        new UpdateDialogParameters()
                        {
                            TitleText = Program.ProductName,
                            UpdateChannel = Program.Settings.UpdateChannel,
                            AllowDownloadInstall = !Program.PortableMode,
                            ProgramLogo = Resources.configplus_logo
                        });
                    Program.OnLogEvent(string.Format("UpdateCheck :: After dialog user decided to do: {0}", userChoice),
                        LogLevel.Information);
                    switch (userChoice)
                    {
                        case UpdateDialogResult.IgnoreVersion:
                            // The ignore list is created on first use; its entries become
                            // VersionsToIgnore on the next _updateCheckProgramInit.
                            if (Program.Settings.UpdateIgnoreVersion == null)
                                Program.Settings.UpdateIgnoreVersion = new List<ValidVersion>();
                            Program.Settings.UpdateIgnoreVersion.Add(
                                ValidVersion.FromVersion(Program.UpdateCheck.RemoteProduct.Version));
                            break;

                        case UpdateDialogResult.VisitChangelog:
                            Helper.ShellExecuteEx(Program.UpdateCheck.RemoteProduct.CompleteHistoryUrl);
                            break;

                        case UpdateDialogResult.VisitDownloadsPage:
                        case UpdateDialogResult.DownloadInstall:
                            // Portable installs never download the setup; the products page is
                            // opened in the browser instead.
                            if (Program.PortableMode)
                            {
                                Helper.ShellExecuteEx("https://www.vendor.example/products.html#software");
                                break;
                            }
                            var pathToDownload = string.Empty;
                            pathToDownload =
                                KnownFolders.GetPath(
                                    KnownFolder.Downloads);
                            // Repeats until a setup file can be created in a folder or the user
                            // cancels the folder dialog, in which case the handler returns without
                            // downloading.
                            while (true)
                            {
                                // A missing downloads folder is created; if that fails, the user
                                // is asked for another folder right away.
                                if (!Directory.Exists(pathToDownload))
                                    try
                                    {
                                        Directory.CreateDirectory(pathToDownload);
                                    }
                                    catch (Exception)
                                    {
                                        // could not create files in the default downloads directory, ask user for another directory
                                        pathToDownload = Program.BrowseForFolderPath(
                                            Program.Localization.LoadStringResource("FormMain", "msgChooseSetupDestination",
                                                "Please choose the destination of the setup download..."),
                                            Program.FirmwarePathForWriting);
                                        if (string.IsNullOrEmpty(pathToDownload))
                                            return; // user did not choose a directory
                                    }
                                // file setup will be located in the download directory
                                var dl = Program.UpdateCheck.RemoteProduct;
                                // The file name is built from the remote version and download
                                // format, e.g. version 3.2.1 with Format "exe" gives
                                // galdavio_configplus_setup_3.2.1.exe in the chosen folder.
                                pathToDownload = Path.Combine(pathToDownload,
                                    string.Format("galdavio_configplus_setup_{0}.{1}.{2}.{3}", dl.Version.Major, dl.Version.Minor,
                                        dl.Version.Build, dl.DirectDownload.Format));
                                // Check if we can write to the file
                                try
                                {
                                    // Opening with FileMode.Create proves the location is writable
                                    // and leaves an empty file there, overwriting any earlier file
                                    // of that name.
                                    var f = new FileStream(pathToDownload, FileMode.Create);
                                    f.Close();
                                }
                                catch (Exception exwr)
                                {
                                    MessageBox.Show(
                                        Program.Localization.LoadStringResource("FormMain", "errSetupSavingFailed",
                                            "Failed to write to the directory: {0}\n\nMake sure you have write access to the selected directory or specify a different one.",
                                            exwr.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    pathToDownload = Program.BrowseForFolderPath(
                                        Program.Localization.LoadStringResource("FormMain", "msgChooseSetupDestination",
                                            "Please choose the destination of the setup download..."),
                                        Program.FirmwarePathForWriting);
                                    if (string.IsNullOrEmpty(pathToDownload))
                                        return; // user did not choose a directory
                                    // A newly chosen folder goes back through the loop so its file
                                    // name is rebuilt and its writability tested again.
                                    continue;
                                }
                                break;
                            }
                            // Read by _updateCheck_DownloadProgressCompleted to decide between
                            // running the setup and only showing its folder.
                            _runSetupAfterDownload = userChoice == UpdateDialogResult.DownloadInstall;
                            Program.UpdateCheck.SetupDownloadFileName = pathToDownload;
                            // show progress dialog
                            Program.OnLogEvent("UpdateCheck :: Downloading setup to hard disc.", LogLevel.Information);
                            Program.OnLogEvent(
                                string.Format("UpdateCheck :: Download source: {0}, Size: {1:###,###,##0} Bytes",
                                    Program.UpdateCheck.RemoteProduct.DirectDownload.Url,
                                    Program.UpdateCheck.RemoteProduct.DirectDownload.Size), LogLevel.Information);
                            Program.OnLogEvent("UpdateCheck :: Download destination: " + pathToDownload, LogLevel.Information);
                            // The progress dialog is opened before the asynchronous download
                            // starts so it is in place when progress arrives.
                            Program.ProgressShowDialog(this);
                            Program.UpdateCheck.DownloadSetupAsync();
                            break;
                    }
                    break;
            }
        }

        static void _updateCheck_ErrorOccured(object sender, Exception e)
        {
            Program.OnLogEvent("UpdateCheck :: An error occured, dump will follow next.", e);
        }


        /// <summary>
        /// Runs when the setup download ends. If the update is ready and the user asked to install,
        /// it runs the setup and closes the form; otherwise it closes the progress dialog and shows
        /// the file's folder.
        /// </summary>
        void _updateCheck_DownloadProgressCompleted(object sender, ProgressChangedEventArgs e)
        {
            if (InvokeRequired) { Invoke(new ProgressChangedEventHandler(_updateCheck_DownloadProgressCompleted), sender, e); return; }
            // A completed download that is not marked ready to install only logs a warning and
            // leaves the progress dialog as it is.
            if (!Program.UpdateCheck.SetupReadyToInstall)
            {
                Program.OnLogEvent("UpdateCheck :: The download is complete but says SetupReadyToInstall == false, there must be something wrong", LogLevel.Warning);
                return;
            }

            if (_runSetupAfterDownload)
            {
                // Cancelling this box falls through to the same path as VisitDownloadsPage, so the
                // setup stays downloaded and its folder is shown.
                if (MessageBox.Show(
                    Program.Localization.LoadStringResource("FormMain", "msgSetupReadyToRun",
                        "The new version is ready for installation. {0} will now close and run the setup.", Program.ProductName), Program.ProductName,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                {
                    Program.OnLogEvent("UpdateCheck :: SetupReadyToInstall == true, executing setup file " + Program.UpdateCheck.SetupDownloadFileName, LogLevel.Information);
                    // The current version and the UpdateInstalling flag are stored before
                    // launching, so the settings reflect that an installation was started from
                    // this version.
                    Program.Settings.ProgramVersion = Program.ProductVersion;
                    Program.Settings.UpdateInstalling = true;
                    // The setup is started with the /passive switch, then the form closes right
                    // away.
                    Helper.ShellExecuteEx(Program.UpdateCheck.SetupDownloadFileName, "/passive");
                    Close(); // immediately close app
                    return;
                }
                Program.OnLogEvent("UpdateCheck :: SetupReadyToInstall == true, user does not want to install right now.", LogLevel.Information);
            }

            // PromptClose closes the progress dialog with a success message; the trailing 3 is
            // passed on to PromptClose unchanged.
            Program.ProgressForm.PromptClose(
                Program.Localization.LoadStringResource("FormMain", "msgDownloadSuccessful", "Download successful."),
                MessageBoxIcon.Information, false, 3);
            Program.OnLogEvent("UpdateCheck :: SetupReadyToInstall == true, navigating to the setup file " + Program.UpdateCheck.SetupDownloadFileName, LogLevel.Information);
            // open the directory where the setup file lies
            Helper.FindTarget(Program.UpdateCheck.SetupDownloadFileName);
        }


        /// <summary>
        /// Prepares the target file for the firmware package and starts its download. Any old
        /// package of the same name is deleted, or moved aside by BackupFile, and a failed write
        /// test lets the user pick another folder.
        /// </summary>
        private void _updateCheckFw_InitFirmwarePackageDownload()
        {
            var pathToDownload = Program.FirmwarePathForWriting;
            // A folder that cannot be created ends the method with a log entry only; no message is
            // shown to the user.
            if (!Directory.Exists(pathToDownload))
                try
                {
                    Directory.CreateDirectory(pathToDownload);
                }
                catch (Exception ex)
                {
                    Program.OnLogEvent("UpdateCheckFw :: Failed to download firmware update. Cannot save to folder " + pathToDownload, ex);
                    return;
                }

            // file setup will be located in the download directory
            var dl = Program.UpdateCheckFw.RemoteProduct;
            // Same naming scheme as the program setup, e.g. version 2.4.0 with Format "zip" gives
            // galdavio_firmware_2.4.0.zip.
            var downloadFileName = string.Format("galdavio_firmware_{0}.{1}.{2}.{3}", dl.Version.Major, dl.Version.Minor, dl.Version.Build, dl.DirectDownload.Format);
            pathToDownload = Path.Combine(pathToDownload,
                downloadFileName);

            Program.OnLogEvent("UpdateCheckFw :: Download file name will be " + pathToDownload, LogLevel.Information);

            // Deleting first keeps the new download from mixing with an older package; if deletion
            // fails, a backup must succeed or the download is abandoned.
            if (File.Exists(pathToDownload))
                // Delete any existing file, if any
                try
                {
                    File.Delete(pathToDownload);
                }
                catch (Exception ex)
                {
                    Program.OnLogEvent("UpdateCheckFw :: Failed to delete old download file, trying to create a backup.", ex);
                    if (!Helper.BackupFile(pathToDownload, Program.FirmwarePathForWriting, true, false, true, true, false))
                    {
                        Program.OnLogEvent("UpdateCheckFw :: Failed to backup old download file, giving up.", ex);
                        return;
                    }
                }

            // Check if we can write to the file
            try
            {
                // FileMode.Create checks writability by creating an empty file at the target path.
                var f = new FileStream(pathToDownload, FileMode.Create);
                f.Close();
            }
            catch (Exception exwr)
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource("FormMain", "errSetupSavingFailed",
                        "Failed to write to the directory: {0}\n\nMake sure you have write access to the selected directory or specify a different one.",
                        exwr.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // After a failed write test the user may pick a folder once; the package name is
                // appended to that folder and the download starts there.
                pathToDownload = Program.BrowseForFolderPath(
                    Program.Localization.LoadStringResource("FormMain", "msgChooseSetupDestination",
                        "Please choose the destination of the setup download..."),
                    Program.FirmwarePathForWriting);
                if (string.IsNullOrEmpty(pathToDownload))
                    return; // user did not choose a directory
                pathToDownload = Path.Combine(pathToDownload,
                    downloadFileName);
            }

            // show progress dialog
            pgrBarFirmwareUpdate.Value = 0;
            // The progress bar is reset and shown here; _updateCheckFw_DownloadProgressChanged
            // fills it and the completion or failure handlers hide it.
            pgrBarFirmwareUpdate.Visible = true;
            Program.UpdateCheckFw.SetupDownloadFileName = pathToDownload;
            Program.OnLogEvent("UpdateCheckFw :: Downloading setup to hard disc.", LogLevel.Information);
            Program.OnLogEvent(
                string.Format("UpdateCheckFw :: Download source: {0}, Size: {1:###,###,##0} Bytes",
                    Program.UpdateCheckFw.RemoteProduct.DirectDownload.Url,
                    Program.UpdateCheckFw.RemoteProduct.DirectDownload.Size), LogLevel.Information);
            Program.OnLogEvent("UpdateCheckFw :: Download destination: " + pathToDownload, LogLevel.Information);
            Program.UpdateCheckFw.DownloadSetupAsync();
        }

        /// <summary>
        /// Handles the result of the firmware check. An update found is downloaded at once, a
        /// manual check with no update can still download the package again, and any other result
        /// is logged.
        /// </summary>
        void _updateCheckFw_UpdateCheckCompleted(object sender, UpdateCheckCompletedEventArgs e)
        {
            if (InvokeRequired) { Invoke(new UpdateCheckCompletedEventHandler(_updateCheckFw_UpdateCheckCompleted), sender, e); return; }
            Program.OnLogEvent(string.Format("UpdateCheckFw :: Check completed with the following result: {0}", e.Result),
                LogLevel.Information);
            // The firmware panel is refreshed before the result is handled, but only while it is
            // visible.
            if (pnlConfigFirmware.Visible)
                _showFirmwareUpdateInformation();
            switch (e.Result)
            {
                case UpdateCheckResult.NoUpdateFound:
                    Program.Settings.FwUpdateLastCheck = DateTime.Today;
                    // The last-check date is saved immediately, unlike the program check, which
                    // only changes the settings object.
                    Program.SaveSettings();
                    if (_manualFwUpdateCheck)
                    {
                        // Button2 makes "No" the default, so pressing Enter does not trigger a new
                        // download.
                        switch (MessageBox.Show(
                            Program.Localization.LoadStringResource("FormMain", "msgFirmwarePackageUpToDateReload",
                                "Your firmware package is up to date.\nDo you still want to download the firmware package again?"), Program.ProductName,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                        {
                            case DialogResult.Yes:
                                _updateCheckFw_InitFirmwarePackageDownload();
                                break;

                            case DialogResult.No:
                                Program.FirmwareUpdateShowDialog(this, Program.Localization.LoadStringResource("FormMain", "msgFirmwarePackageUpToDate",
                                    "Your firmware package is up to date."));
                                break;
                        }
                    }
                    break;

                case UpdateCheckResult.UpdateFound:
                    Program.Settings.FwUpdateLastCheck = DateTime.Today;
                    Program.SaveSettings();
                    // A found firmware update is downloaded without asking, even when the check
                    // was not started manually.
                    _updateCheckFw_InitFirmwarePackageDownload();
                    break;

                // Every other result, including any not listed above, is treated as a failed
                // check.
                default:
                    if (Program.UpdateCheckFw.LastException != null)
                        Program.OnLogEvent("UpdateCheckFw :: Failed to check for firmware updates. The reason could be: " + e.Result,
                            Program.UpdateCheckFw.LastException);
                    else
                        Program.OnLogEvent("UpdateCheckFw :: Failed to check for firmware updates. The reason could be: " + e.Result,
                            LogLevel.OperationFailed);
                    if (_manualFwUpdateCheck)
                        MessageBox.Show(
                            Program.Localization.LoadStringResource("FormMain", "errUpdateCheckFailed",
                                "Could not check for product updates.\nThe return code was {0}.\n\nCheck if your computer is connected to the internet and retry.\nIf the update check fails again, contact technical support.",
                                e.Result), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }

        static void _updateCheckFw_ErrorOccured(object sender, Exception e)
        {
            Program.OnLogEvent("UpdateCheckFw :: An error occured, dump will follow next.", e);
        }

        /// <summary>
        /// Runs when the firmware package download ends; a package marked ready is unpacked and
        /// parsed.
        /// </summary>
        void _updateCheckFw_DownloadProgressCompleted(object sender, ProgressChangedEventArgs e)
        {
            if (InvokeRequired) { Invoke(new ProgressChangedEventHandler(_updateCheckFw_DownloadProgressCompleted), sender, e); return; }
            if (!Program.UpdateCheckFw.SetupReadyToInstall)
            {
                Program.OnLogEvent("UpdateCheckFw :: The download is complete but says SetupReadyToInstall == false, there must be something wrong", LogLevel.Warning);
                return;
            }

            Program.OnLogEvent("UpdateCheckFw :: Extracting the package and parsing the firmware update info at " + Program.UpdateCheckFw.SetupDownloadFileName, LogLevel.Information);
            pgrBarFirmwareUpdate.Visible = false;
            _updateCheckFw_ExtractAndParseFirmwareUpdate(Program.UpdateCheckFw.SetupDownloadFileName);
        }

        void _updateCheckFw_DownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (InvokeRequired) { Invoke(new ProgressChangedEventHandler(_updateCheckFw_DownloadProgressChanged), sender, e); return; }
            // Percentages above the bar's Maximum are capped at Maximum so setting Value does not
            // throw for those values.
            pgrBarFirmwareUpdate.Value = (e.ProgressPercentage <= pgrBarFirmwareUpdate.Maximum) ? e.ProgressPercentage : pgrBarFirmwareUpdate.Maximum;
        }

        void _updateCheckFw_DownloadProgressFailed(object sender, Exception e)
        {
            // ErrorOccuredEventHandler is used for marshalling because this event passes an
            // Exception instead of progress data.
            if (InvokeRequired) { Invoke(new ErrorOccuredEventHandler(_updateCheckFw_DownloadProgressFailed), sender, e); return; }
            Program.OnLogEvent("UpdateCheckFw :: Firmware download failed.", e);
            pgrBarFirmwareUpdate.Visible = false;
        }

        /// <summary>
        /// Unzips a downloaded firmware package next to itself and records the remote product as
        /// the current firmware info. A missing or empty file name returns without doing anything.
        /// </summary>
        private void _updateCheckFw_ExtractAndParseFirmwareUpdate(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return;

            // The package is extracted into a "firmware" subfolder of the folder holding the zip,
            // e.g. C:\fw\galdavio_firmware_2.4.0.zip goes to C:\fw\firmware.
            var destination = Path.Combine(Path.GetDirectoryName(fileName), "firmware");

            Program.OnLogEvent("UpdateCheckFw :: Extracting firmware update to path " + destination, LogLevel.Information);
            using (var zip = new ZipFile(fileName))
            {
                try
                {
                    // Existing files in the target folder are overwritten without asking, so an
                    // earlier extracted package is replaced file by file.
                    zip.ExtractAll(destination, ExtractExistingFileAction.OverwriteSilently);
                }
                catch (Exception ex)
                {
                    Program.OnLogEvent("UpdateCheckFw :: Failed to extract to directory " + destination, ex);
                    // On an extraction error the firmware info is not saved, so the stored info
                    // keeps describing the previous package.
                    return;
                }
            }

            // The info is saved and then loaded back, so Program's firmware info is read from what
            // was just saved.
            Program.SaveFirmwareInfos(Program.UpdateCheckFw.RemoteProduct);
            Program.LoadFirmwareInfos();
            Program.FirmwareUpdateShowDialog(this, Program.Localization.LoadStringResource("FormMain", "msgFirmwareInformationFound",
                "Found the following firmware update information"));

            if (pnlConfigFirmware.Visible)
                _showFirmwareUpdateInformation();
        }

        /// <summary>
        /// Compares a device's firmware number with the latest versions known for its product
        /// configuration. FailedErrorProcessingData means no firmware list or no entry for that
        /// configuration.
        /// </summary>
        private static UpdateCheckResult _isDeviceFirmwareUpdateAvailable(int productConfiguration, int firmwareVersion)
        {
            if (Program.FirmwareVersions == null || Program.FirmwareVersions.Count == 0 ||
                Program.FirmwareVersions.All(x => (int)x.ProductType != productConfiguration))
                return UpdateCheckResult.FailedErrorProcessingData;

            // check if the device runs a higher version than the available one
            if (Program.FirmwareVersions.Where(x => (int)x.ProductType == productConfiguration)
                .Any(item => item.GetLatestVersion() != null && (item.GetLatestVersion().Version < firmwareVersion)))
                return UpdateCheckResult.InstalledVersionNewer;

            // check if there is a higher version available
            return
                    Program.FirmwareVersions.Where(x => (int)x.ProductType == productConfiguration)
                    .Any(item => item.GetLatestVersion() != null && (item.GetLatestVersion().Version > firmwareVersion))
                ? UpdateCheckResult.UpdateFound
                // there is no higher version available
                : UpdateCheckResult.NoUpdateFound;
        }

        #endregion
        /// <summary>
        /// Menu entry for a manual program update check. It tells the user when the last check
        /// happened, asks for confirmation and then starts the check with _manualUpdateCheck set.
        /// </summary>
        private void mnuCheckUpdates_Click(object sender, EventArgs e)
        {
            string msg = string.Empty;
            // Check when last update check was performed and inform user
            if (Program.Settings.UpdateLastCheck != DateTime.MinValue)
            {
                // Duration makes the difference positive, and the stored date is a day without
                // time, so TotalDays grows through the day. Example: checked yesterday, now 15:00
                // gives 1.625, truncated to 1, so "yesterday"; checked three days ago, now 10:00
                // gives 3.41, so the day count 3 is shown.
                TimeSpan span = Program.Settings.UpdateLastCheck.Subtract(DateTime.Now).Duration();
                switch ((int)span.TotalDays)
                {
                    case 0:
                        msg = Program.Localization.LoadStringResource("FormMain", "msgUpdateCheckToday", "Your last update check was today") + ".\n\n";
                        break;

                    case 1:
                        msg = Program.Localization.LoadStringResource("FormMain", "msgUpdateCheckYesterday", "Your last update check was yesterday") + ".\n\n";
                        break;

                    default:
                        msg = Program.Localization.LoadStringResource("FormMain", "msgUpdateCheckYesterday", "Your last update check was on {0:d} ({1:0} day(s) ago)", Program.Settings.UpdateLastCheck, (int)span.TotalDays) + ".\n\n";
                        break;
                }
            }

            // With no earlier check recorded, msg stays empty and only the question is shown.
            if (MessageBox.Show(msg + Program.Localization.LoadStringResource("FormMain", "msgCheckForUpdatesNow", "Check for updates now?"), Program.ProductName,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return;
            // The flag must be set before init so the completion handler shows dialogs for
            // failures and "no update" results too.
            _manualUpdateCheck = true;
            _updateCheckProgramInit();
        }
    }
}
