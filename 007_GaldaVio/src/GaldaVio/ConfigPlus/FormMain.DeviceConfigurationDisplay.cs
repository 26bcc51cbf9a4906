/*
 * Fills the device configuration screens of the main form from the device in
 * Program.SiComm.Device. It covers the Galnera course list, the backup memory punch columns, the
 * firmware update panel, the BS, SIM-SRR and GSM-DN device panels, and the product picture. Every
 * method reads the same shared device object, so it must be called only after that device has been
 * read. The firmware method also writes back the device's FirmwareVersionStatus and
 * Settings.FwUpdateSourceDirectory. The three device panel methods follow one order: switch the
 * panel (unless doNotSwitchPanels), fill the controls, log the protocol action if one is set, and
 * finally call _setAvailUiConfigItems.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Ionic.Zip;
using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.ConfigPlus.Properties;
using GaldaVio.UpdateCheck;
using Timer = System.Timers.Timer;


namespace GaldaVio.ConfigPlus
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Rebuilds the Galnera course list view. A "General" group holds a Par row and a Time row,
        /// and each value becomes its own subitem column. Each course then gets its own group with
        /// Holes, Index and RS rows. For example, CoursePar [3, 4, 5] gives the row "Par | 3 | 4 |
        /// 5", and a course with Id 2 gets the group "Course 2".
        /// </summary>
        private void _showGalneraCourseData()
        {
            // Items and groups are cleared before the null check, so a device without a Galnera
            // configuration shows an empty list instead of the previous device's rows.
            lstVwGalneraCourseInfo.Items.Clear();
            lstVwGalneraCourseInfo.Groups.Clear();
            
            // Without a Galnera configuration, the list stays empty.
            if (Program.SiComm.Device.GalneraConfiguration == null) return;

            var group = new ListViewGroup("General");
            lstVwGalneraCourseInfo.Groups.Add(group);

            // One item variable is reused for every row; each new ListViewItem is bound to the
            // group current at that moment.
            ListViewItem item;
            if (Program.SiComm.Device.GalneraConfiguration.CoursePar != null)
            {
                item = new ListViewItem(group);
                item.Text = $@"Par";
                foreach (var par in Program.SiComm.Device.GalneraConfiguration.CoursePar)
                {
                    item.SubItems.Add($@"{par}");
                }

                lstVwGalneraCourseInfo.Items.Add(item);
            }

            if (Program.SiComm.Device.GalneraConfiguration.CourseTime != null)
            {
                item = new ListViewItem(group);
                item.Text = $@"Time";
                foreach (var time in Program.SiComm.Device.GalneraConfiguration.CourseTime)
                {
                    item.SubItems.Add($@"{time}");
                }

                lstVwGalneraCourseInfo.Items.Add(item);
            }

            // With no courses, the method ends here, and the General group with its Par and Time
            // rows stays visible.
            if (Program.SiComm.Device.GalneraConfiguration.Courses == null || Program.SiComm.Device.GalneraConfiguration.Courses.Count < 1) return;


            foreach (var course in Program.SiComm.Device.GalneraConfiguration.Courses)
            {
                // The group variable is reassigned, so the rows below land in this course's group
                // and not in General.
                group = new ListViewGroup($@"Course {course.Id}");
                lstVwGalneraCourseInfo.Groups.Add(group);

                item = new ListViewItem(group);
                item.Text = $@"Holes";
                // The Holes row is added even when Holes is null, showing only its label; the
                // Index and RS rows below behave the same way.
                if (course.Holes != null)
                {
                    foreach (var hole in course.Holes)
                    {
                        item.SubItems.Add($@"{hole}");
                    }
                }
                lstVwGalneraCourseInfo.Items.Add(item);

                item = new ListViewItem(group);
                item.Text = $@"Index";
                if (course.Indexes != null)
                {
                    foreach (var index in course.Indexes)
                    {
                        item.SubItems.Add($@"{index}");
                    }
                }
                lstVwGalneraCourseInfo.Items.Add(item);

                item = new ListViewItem(group);
                item.Text = $@"RS";
                if (course.Rs != null)
                {
                    foreach (var rs in course.Rs)
                    {
                        item.SubItems.Add($@"{rs}");
                    }
                }
                lstVwGalneraCourseInfo.Items.Add(item);
            }
        }


        /// <summary>
        /// Binds _backupMemoryPunches to the ObjectListView and sets which columns are visible for
        /// the connected product. BeginUpdate and EndUpdate bracket the changes so the list is not
        /// redrawn column by column.
        /// </summary>
        private void _showBackupMemoryPunches()
        {
            _showBackupMemoryPanel(false);

            lstVwConfigMemory.BeginUpdate();
            lstVwConfigMemory.SetObjects(_backupMemoryPunches);
            // This column and the ten below it are shown only for the SIRAP product family and
            // hidden for every other family.
            hdrMemPunBattLow.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            hdrMemPunBeaconMode.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;            
            hdrMemPunDateTime.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            hdrMemPunCardFull.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            hdrMemPunCodeNo.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            hdrMemPunDow.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            hdrMemPunGateMode.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            hdrMemPunOpMode.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            hdrMemPunRadio.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            hdrMemPunSiacCount.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            hdrMemPunSiacNo.IsVisible = Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP;
            // For SIRAP, the control time, battery voltage and serial number columns are hidden.
            // For other families the control time column's visibility is not touched here and
            // keeps its previous state.
            if (Program.SiComm.Device.Product.ProductFamily == ProductFamily.SIRAP)
            {
                hdrMemPunControlTime.IsVisible = false;
                hdrMemPunBatteryVoltage.IsVisible = false;
                hdrMemPunSerialNo.IsVisible = false;
            }
            else
            {
                // The battery voltage column needs all three conditions. For example, firmware 582
                // in Air mode with code number 123 shows it, while firmware 581, or any other mode
                // or code number, hides it.
                if (Program.SiComm.Device.FirmwareVersionValue > 581 && Program.SiComm.Device.OperatingMode == OperatingMode.Air && Program.SiComm.Device.CodeNumber == 123)
                {
                    hdrMemPunBatteryVoltage.IsVisible = true;
                }
                else
                {
                    hdrMemPunBatteryVoltage.IsVisible = false;
                }
                // The serial number column appears only for BSS devices.
                hdrMemPunSerialNo.IsVisible = Program.SiComm.Device.Product.ProductType == ProductType.BSS;
            }

            // ObjectListView applies IsVisible changes only when the columns are rebuilt, so
            // without this call the toggles above would have no effect.
            lstVwConfigMemory.RebuildColumns();
            lstVwConfigMemory.EndUpdate();
        }

        /// <summary>
        /// Resets the firmware panel and then fills it in three stages. First it compares the
        /// device firmware with the latest remote version. Then it scans the source directory for
        /// matching .pupd files and lists them in the install combo. Finally it picks a combo
        /// selection. _firmwareIndexToVersion and _firmwareIndexFilePath are rebuilt here and are
        /// keyed in the same order as the combo's file entries.
        /// </summary>
        private void _showFirmwareUpdateInformation()
        {
            lblFirmwareCurrentVersion.Text = $"({Program.Localization.LoadStringResource("FormMain", "msgUnknown", "unknown")})";
            lblFirmwareRemoteVersion.Text = $"({Program.Localization.LoadStringResource("FormMain", "msgUnknown", "unknown")})";
            lblFirmwareRemoteDate.Text = $"({Program.Localization.LoadStringResource("FormMain", "msgUnknown", "unknown")})";
            lblFirmwareAvailability.Text = $"({Program.Localization.LoadStringResource("FormMain", "msgUnknown", "unknown")})";
            _firmwareIndexToVersion = new Dictionary<int, string>();
            _firmwareIndexFilePath = new Dictionary<int, string>();

            lnkLblFirmwareCheckUpdate.Enabled = false;
            lnkLblFirmwareShowReleaseNotes.Enabled = false;
            lnkLblFirmwareDownload.Enabled = false;

            // The previous combo text is saved before the combo is cleared, so the user's earlier
            // choice can be selected again near the end.
            var oldInstallVersionValue = cmbFirmwareInstallVersion.Text;
            cmbFirmwareInstallVersion.Items.Clear();
            cmbFirmwareInstallVersion.Items.Add($"({Program.Localization.LoadStringResource("FormMain", "msgSelectFirmwareToInstall", "select firmware to install")})");
            cmbFirmwareInstallVersion.Enabled = false;
            // The start button starts out enabled and is disabled only when no installable file is
            // found.
            btnConfigFirmwareStart.Enabled = true;

            picFirmwareUpdate.Image = null;
            picFirmwareUpdate.Visible = false;

            // Without a device, the panel stays in its reset state: "(unknown)" labels, disabled
            // links, and a disabled combo holding only the placeholder.
            if (Program.SiComm == null || Program.SiComm.Device == null) return;

            lblFirmwareCurrentVersion.Text = Program.SiComm.Device.FirmwareVersion;
            // The check-update link follows whether the matching menu item is enabled.
            lnkLblFirmwareCheckUpdate.Enabled = mnuCheckUpdatesFw.Enabled;

            // The result stays at UpdateCouldNotBeChecked when there is no remote info, no entry
            // for this product, or no latest version. In that case the switch below hides the
            // status picture.
            var updateResult = UpdateCheckResult.UpdateCouldNotBeChecked;

            var fwInstallDir = Path.Combine(Program.FirmwarePathForReading, "firmware");

            // Only test mode lets the checkbox point to a custom directory. The chosen path is
            // saved to settings and shown again in the text box below.
            if (Program.TestMode)
            {
                pnlFirmwareInstallFromDirectory.Visible = true;
                Program.Settings.FwUpdateSourceDirectory = chkFirmwareInstallFromDirectory.Checked ? txtFirmwareInstallDirectory.Text : fwInstallDir;
            }
            else
            {
                Program.Settings.FwUpdateSourceDirectory = fwInstallDir;
                pnlFirmwareInstallFromDirectory.Visible = false;
            }
            txtFirmwareInstallDirectory.Text = Program.Settings.FwUpdateSourceDirectory;

            if (Program.FirmwareInfo != null && Program.FirmwareVersions != null)
            {
                // The remote entry is matched on the numeric product configuration of the
                // connected device.
                var remoteVersion = Program.FirmwareVersions.FirstOrDefault(x=>x.ProductIdentifier == Program.SiComm.Device.Product.ProductConfiguration);

                VersionImageItem remoteVersionImageItem = null;

                if (remoteVersion != null)
                {
                    remoteVersionImageItem = remoteVersion.GetLatestVersion();
                    // An update counts as available only when the remote version is strictly
                    // greater. For example, remote 654 with device 650 gives UpdateAvailable,
                    // while remote 650 with device 650 or 654 gives NoUpdateNecessary.
                    if (remoteVersionImageItem != null) updateResult = remoteVersionImageItem.Version > Program.SiComm.Device.FirmwareVersionValue ? UpdateCheckResult.UpdateAvailable : UpdateCheckResult.NoUpdateNecessary;
                }

                lnkLblFirmwareShowReleaseNotes.Enabled = Program.FirmwareInfo != null && (!string.IsNullOrEmpty(Program.FirmwareInfo.RecentChangeLog) || !string.IsNullOrEmpty(Program.FirmwareInfo.RecentChangeLogUrl));

                switch (updateResult)
                {
                    case UpdateCheckResult.NoUpdateNecessary:
                        lblFirmwareRemoteVersion.Text = remoteVersionImageItem?.Version.ToString() ?? lblFirmwareCurrentVersion.Text;
                        lblFirmwareRemoteDate.Text = Program.FirmwareInfo.ReleaseDate.ToShortDateString();
                        lblFirmwareAvailability.Text = Program.Localization.LoadStringResource("FormMain", "msgAlreadyInstalled", "Already installed.");
                        picFirmwareUpdate.Visible = true;
                        picFirmwareUpdate.Image = Resources.ok_24px;
                        // A device running a version above the latest remote one gets the
                        // experimental icon and the NewerThanRemoteVersion status; an equal
                        // version gets UpToDate.
                        if (remoteVersionImageItem != null && remoteVersionImageItem.Version < Program.SiComm.Device.FirmwareVersionValue)
                        {
                            picFirmwareUpdate.Image = Resources.experimental_24px;
                            Program.SiComm.Device.FirmwareVersionStatus = FirmwareVersionStatus.NewerThanRemoteVersion;
                        }
                        else
                        {
                            Program.SiComm.Device.FirmwareVersionStatus = FirmwareVersionStatus.UpToDate;
                        }
                        // The tooltip date is the last update check from settings, not the release
                        // date shown in the label.
                        toolTipDefault.SetToolTip(picFirmwareUpdate, Program.Localization.LoadStringResource("FormMain", "msgFirmwareUpToDate", "Your firmware is up to date at {0}", Program.Settings.FwUpdateLastCheck.ToShortDateString()));
                        break;
                    case UpdateCheckResult.UpdateAvailable:
                        // This label text is compared further down with each file's version digits
                        // to find the file that matches the available update.
                        lblFirmwareRemoteVersion.Text = remoteVersionImageItem?.Version.ToString() ?? lblFirmwareRemoteVersion.Text;
                        lblFirmwareRemoteDate.Text = Program.FirmwareInfo.ReleaseDate.ToShortDateString();
                        lblFirmwareAvailability.Text = Program.Localization.LoadStringResource("FormMain", "msgDownloadRequired", "Download required.");
                        lnkLblFirmwareDownload.Enabled = true;
                        picFirmwareUpdate.Visible = true;
                        picFirmwareUpdate.Image = Resources.warn_24px;
                        Program.SiComm.Device.FirmwareVersionStatus = FirmwareVersionStatus.OutdatedComparedToRemoteVersion;
                        toolTipDefault.SetToolTip(picFirmwareUpdate, Program.Localization.LoadStringResource("FormMain", "msgFirmwareNewVersionAvailSince", "An firmware update is available for your device since {0}", Program.Settings.FwUpdateLastCheck.ToShortDateString()));
                        break;
                    default:
                        picFirmwareUpdate.Visible = false;
                        break;
                }
            }

            // Without an existing source directory the method stops here. The combo then keeps
            // only the placeholder and stays disabled, and the "Service required" handling below
            // is not reached.
            if (string.IsNullOrEmpty(Program.Settings.FwUpdateSourceDirectory) || !Directory.Exists(Program.Settings.FwUpdateSourceDirectory)) return;

            // Files are searched recursively, so firmware in subfolders of the source directory is
            // found too.
            var fwFiles = Directory.GetFiles(Program.Settings.FwUpdateSourceDirectory, "*.pupd", SearchOption.AllDirectories);

            var fwFileCounter = 0;
            // The product configuration is written as four uppercase hex digits, for example 140
            // becomes "0x008C". Because the regex match is case-sensitive, file names must use
            // that same spelling.
            var productTypeString = $"0x{Program.SiComm.Device.Product.ProductConfiguration:X4}";
            foreach (var fwFile in fwFiles)
            {
                int fwVersion;
                var fwFileNameWithoutExtension = Path.GetFileNameWithoutExtension(fwFile);
                if (string.IsNullOrEmpty(fwFileNameWithoutExtension)) continue;
                // A name must have the form prefix_NNN_digits_0x008C_NNNNNNNN, for example
                // "bs11_654_3_0x008C_12345678", where the prefix comes from the fixed list. Its
                // underscore-separated parts are the prefix, the three-digit version, a number,
                // the product code and an eight-digit build field.
                var name = new Regex("^(BSM7|bs78|rfid125bs|bs11|sigsmdn|galnera)_[0-9]{3}_[0-9]+_" + productTypeString + "_[0-9]{8}$");
                if (!name.IsMatch(fwFileNameWithoutExtension)) continue;

                var fwFileSplit = fwFileNameWithoutExtension.Split('_');
                if (fwFileSplit.Length != 5) continue;

                // The regex already guarantees three digits, so the parsed value is the version,
                // for example "654" becomes 654; the return value is not checked.
                int.TryParse(fwFileSplit[1], out fwVersion);

                // The eighth-digit build field is shown after the version only in test mode.
                var sTestMode = " - build " + fwFileSplit[4];

                if (productTypeString != fwFileSplit[3]) continue;
                if (Program.FirmwareVersions != null)
                {
                    var remoteVersion = Program.FirmwareVersions.FirstOrDefault(x => x.ProductIdentifier == Program.SiComm.Device.Product.ProductConfiguration);

                    // Outside test mode, a file is skipped when its version is not among the
                    // remote product's version images. If there is no remote entry for the
                    // product, every matching file is kept.
                    if (!Program.TestMode && remoteVersion != null && remoteVersion.VersionsImages.All(x => x.Version != fwVersion)) continue;
                }

                // The keys count from 0, but combo item 0 is the placeholder, so key n belongs to
                // combo index n + 1. The value joins version and build, for example
                // "654:12345678", and the second map points to release_notes.htm in the same
                // folder as the file.
                _firmwareIndexToVersion.Add(fwFileCounter, $"{fwVersion}:{fwFileSplit[4]}");
                _firmwareIndexFilePath.Add(fwFileCounter, Path.Combine(Path.GetDirectoryName(fwFile), "release_notes.htm"));
                fwFileCounter++;

                // The entry reads, for example, "FW654", or "FW654 - build 12345678" in test mode.
                cmbFirmwareInstallVersion.Items.Add("FW" + fwFileSplit[1] + (Program.TestMode ? sTestMode : string.Empty));

                // A file counts as ready only when an update is available and its version digits
                // equal the remote version label. It is then selected, and the download link is
                // disabled; if several files match, the last one scanned stays selected.
                if (updateResult != UpdateCheckResult.UpdateAvailable || fwFileSplit[1] != lblFirmwareRemoteVersion.Text) continue;
                lblFirmwareAvailability.Text = Program.Localization.LoadStringResource("FormMain", "msgReadyToInstall", "Ready to install.");
                lnkLblFirmwareDownload.Enabled = false;
                cmbFirmwareInstallVersion.SelectedIndex = cmbFirmwareInstallVersion.Items.Count - 1;
            }

            // If only the placeholder is left, no usable file was found. Installing is blocked,
            // and a message item is added and selected at index 1 while the combo stays disabled.
            if (cmbFirmwareInstallVersion.Items.Count <= 1)
            {
                lblFirmwareAvailability.Text = Program.Localization.LoadStringResource("FormMain", "msgServiceRequired", "Service required.");
                btnConfigFirmwareStart.Enabled = false;
                lnkLblFirmwareDownload.Enabled = false;
                cmbFirmwareInstallVersion.Items.Add($"({Program.Localization.LoadStringResource("FormMain", "msgNoUpdateInfoAvail", "no update info for this device is available")})");
                cmbFirmwareInstallVersion.SelectedIndex = 1;
            }
            else if (cmbFirmwareInstallVersion.Items.Count >= 2)
            {
                cmbFirmwareInstallVersion.Enabled = true;
                // Restoring the earlier text overrides the "ready to install" selection made in
                // the loop. FindStringExact returns -1 when that text is no longer in the list.
                if (!string.IsNullOrEmpty(oldInstallVersionValue))
                {
                    cmbFirmwareInstallVersion.SelectedIndex = cmbFirmwareInstallVersion.FindStringExact(oldInstallVersionValue);
                }

                // If nothing is selected, the last file found is chosen.
                if (cmbFirmwareInstallVersion.SelectedIndex == -1)
                {
                    cmbFirmwareInstallVersion.SelectedIndex = cmbFirmwareInstallVersion.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Fills the BS configuration panel (panel 1) with battery, memory, modification time and
        /// temperature. It then sets the default buttons, builds the operating mode configuration
        /// for the mode combo, and updates the print station panel.
        /// </summary>
        private void _showBsDeviceConfiguration(ProtocolAction action, bool doNotSwitchPanels = false)
        {
            if (!doNotSwitchPanels) _showConfigProductPanel(1);

            // battery
            var batteryDate = $@"({Program.Localization.LoadStringResource("FormMain", "msgNoBattery", "no battery")})";
            var sBatteryUsage = string.Empty;
            var sBatteryCapacity = string.Empty;
            var batteryVoltage = Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A");
            var batteryVoltageFormattedRaw = Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A");
            // These defaults stay in place for any value the device does not report; for example,
            // the voltage and the raw voltage both read "N/A".
            var batteryBackground = SystemColors.Info;

            double batteryConsumed;
            // A value of -1 means no usage data and is passed on like that to _setBsBatteryUsage.
            double batteryRemaining = -1;
            pnlConfigBsBatteryUsage.Visible = false;

            if (Program.SiComm.Device.HasBattery)
            {
                lblNoBattery.Visible = false;
                batteryDate = Program.GetShortDateString(Program.SiComm.Device.BatteryDate, false, $"({Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid")})");

                // A voltage is shown only when one was reported, and never for a BSmicro on USB
                // reached as the BS target; those cases fall to the "N/A" branch below.
                if (Program.SiComm.Device.BatteryVoltage > 0 &&
                    !(Program.SiComm.TargetDevice == TargetDevice.Bs && Program.SiComm.Device.Product.ProductType == ProductType.BSmicro && Program.SiComm.Device.Product.ProductInterface == ProductInterface.Usb))
                {
                    // Only readings strictly between 2.5 V and 4.7 V are shown as voltages. For
                    // example, 3.05 shows "3.05 V", while 4.8 shows "(invalid)".
                    batteryVoltage = (Program.SiComm.Device.BatteryVoltage > 2.5 && Program.SiComm.Device.BatteryVoltage < 4.7) ? $@"{Program.SiComm.Device.BatteryVoltage:#,##0.00} V" : $@"({Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid")})";
                    if (Program.SiComm.Device.BatteryVoltage >= 0) batteryVoltageFormattedRaw = $@"{Program.SiComm.Device.BatteryVoltage:#,##0.00}";
                    // The background turns red for the two critical levels and yellow for the
                    // warning level; any other status keeps the Info color.
                    switch (Program.SiComm.Device.BatteryVoltageStatus)
                    {
                        case BatteryHealthStatus.CriticalBeforeBatteryLevel:
                        case BatteryHealthStatus.CriticalLowBatteryLevel:
                            batteryBackground = Colors.HighlightRed;
                            break;
                        case BatteryHealthStatus.WarningLowBatteryLevel:
                            batteryBackground = Colors.HighlightYellow;
                            break;
                    }
                    lblConfigBsVoltage.Text = batteryVoltage;

                    // The raw value, which is shown even when the label says invalid, appears as a
                    // tooltip only in test or expert mode.
                    if (Program.TestMode || Program.ExpertMode)
                    {
                        toolTipDefault.SetToolTip(lblConfigBsVoltage, "Plain voltage reported from device: " + batteryVoltageFormattedRaw + @" V");
                    }
                }
                else
                {
                    lblConfigBsVoltage.Text = batteryVoltage;
                }
                
                // Usage needs a known capacity and a non-negative consumed value; otherwise the
                // usage panel stays hidden and the remaining value stays at -1.
                if (Program.SiComm.Device.BatteryCapacity > 0 && Program.SiComm.Device.BatteryCapacityConsumed >= 0)
                {                    
                    batteryRemaining = Program.SiComm.Device.BatteryRemainingPercent;
                    batteryConsumed = Program.SiComm.Device.BatteryUsedPercent;
                    // Consumption up to 200 % is shown with one decimal, for example 37.5 gives
                    // "37.5 %"; anything higher shows "(invalid)".
                    sBatteryUsage = batteryConsumed <= 200 ? $@"{batteryConsumed:##0.0} %" : $@"({Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid")})";
                    sBatteryCapacity = $@"{batteryRemaining:##0.0} % {Program.Localization.LoadStringResource("FormMain", "msgRemaining", "remaining")}";
                    pnlConfigBsBatteryUsage.Visible = true;
                }
                // When usage is unknown, the tooltip still appears, but with nothing after the
                // colon.
                toolTipDefault.SetToolTip(lblConfigBsUsage, $@"{Program.Localization.LoadStringResource("FormMain", "msgConsumed", "Consumed battery capacity")}: {sBatteryUsage}"); 

                _setBsBatteryUsage(batteryRemaining);
                lblConfigBsBatteryDate.Text = batteryDate;
                lblConfigBsVoltage.BackColor = batteryBackground;
                lblConfigBsUsage.Text = sBatteryCapacity;
            }
            else
            {
                lblNoBattery.Visible = true;
            }

            // protocol
            if (action != ProtocolAction.NotSet) Program.WriteDeviceProtocol(Program.Settings.CurrentDeviceLogFilePath, new DeviceProtocolContent {Action = action}, false);

            // A size of 0 shows "N/A"; otherwise the size is shown in K, for example 128 gives
            // "128 K".
            txtMemory.Text = Program.SiComm.Device.BackupMemorySize == 0 ? Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A") : $@"{Program.SiComm.Device.BackupMemorySize:#,###} K";

            // The nested choice gives "(no battery)" when there is no battery, "N/A" when the
            // capacity is below 1, and otherwise the capacity in mAh.
            lblConfigBsCapacity.Text = Program.SiComm.Device.HasBattery ? Program.SiComm.Device.BatteryCapacity < 1 ? Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A") : $@"{Program.SiComm.Device.BatteryCapacity:#,###} mAh" : $@"({Program.Localization.LoadStringResource("FormMain", "msgNoBattery", "no battery")})";
            // DateTime.MinValue stands for a modification time that was never set, which shows
            // "(unknown)"; otherwise the date and the HH:mm:ss time are shown together.
            lblConfigLastModification.Text = Program.SiComm.Device.LastConfigModification == DateTime.MinValue ? $@"({Program.Localization.LoadStringResource("FormMain", "msgUnknown", "unknown")})" : $@"{Program.GetShortDateString(Program.SiComm.Device.LastConfigModification, false, $"({Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid")})")} {Program.SiComm.Device.LastConfigModification:HH:mm:ss}";
            lblConfigRtcValue.Text = string.Empty;
            lblConfigRtcDiffValue.Text = string.Empty;
            lnkLblConfigOpTimeDefault.Enabled = true;
            btnConfigSwitchOff.Enabled = true;

            // The temperature is shown only from firmware 700 up. A reading of 0 or below shows
            // "N/A".
            if (Program.SiComm.Device.FirmwareVersionValue >= 700)
            {
                lblTemperature.Visible = txtTemperature.Visible = true;

                txtTemperature.Text = Program.SiComm.Device.BatteryTemperature > 0 ? $@"{Program.SiComm.Device.BatteryTemperature:#0.0} °C": Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A");

            }
            else
            {
                lblTemperature.Visible = txtTemperature.Visible = false;
            }

            // The SIRAP_MD, SIRAP_DN and SIRAP_PRO families cannot apply or revert defaults; all
            // other families can.
            switch (Program.SiComm.Device.Product.ProductFamily)
            {
                case ProductFamily.SIRAP_MD:
                case ProductFamily.SIRAP_DN:
                case ProductFamily.SIRAP_PRO:
                    btnConfigApplyDefault.Enabled = btnConfigRevertDefault.Enabled = false;
                    break;
                default:
                    btnConfigApplyDefault.Enabled = btnConfigRevertDefault.Enabled = true;
                    break;
            }

            // CodeNo depends on the mode. Air uses the special mode cast to int, ReadoutPrimary
            // uses 124, Beacon uses the device code number, and every other mode keeps 0.
            var operatingConfiguration = new OperatingConfiguration
            {
                Mode = Program.SiComm.Device.OperatingMode,
                CodeNo = 0
            };

            switch (Program.SiComm.Device.OperatingMode)
            {
                case OperatingMode.Air:
                    operatingConfiguration.CodeNo = (int)Program.SiComm.Device.OperatingModeAirPlusSpecialMode;
                    break;
                case OperatingMode.ReadoutPrimary:
                    operatingConfiguration.CodeNo = 124;
                    break;
                case OperatingMode.Beacon:
                    operatingConfiguration.CodeNo = Program.SiComm.Device.CodeNumber;
                    break;
            }

            // Print Station configuration
            if (Program.SiComm.Device.Product.ProductType == ProductType.BSM_Perf)
            {
                if (Program.SiComm.Device.OperatingMode == OperatingMode.PrintStation)
                {
                    pnlConfigBsPrintoutStation.Visible = true;

                    // A missing or empty mass start time shows "(empty)"; otherwise the English
                    // short day name is followed by the time.
                    lblConfigBsMassStartTimeValue.Text = Program.SiComm.Device.MassStartTime == null || Program.SiComm.Device.MassStartTime.IsMissingOrEmpty ? $@"({Program.Localization.LoadStringResource("FormMain", "msgEmpty", "empty")})" : $@"{Program.SiComm.Device.MassStartTime.DayOfWeekShortStringEN} {Program.SiComm.Device.MassStartTime.PunchDateTime:HH:mm:ss}";
                }
            }
            else
            {
                pnlConfigBsPrintoutStation.Visible = false;
            }
            // The mode combo must be filled before _setAvailUiConfigItems, which decides what can
            // be used for this product type, mode and firmware.
            _fillOperatingModeCombo(Program.SiComm.Device.Product.ProductType, operatingConfiguration, Program.SiComm.Device.FirmwareVersionValue);
            _setAvailUiConfigItems(Program.SiComm.Device.Product.ProductType, Program.SiComm.Device.OperatingMode, Program.SiComm.Device.FirmwareVersionValue, true);
            if (!doNotSwitchPanels) cmbConfigOpMode.Focus();
        }

        /// <summary>
        /// Shows a 48 px picture for the connected product type. The picture is cleared first, so a
        /// missing device or a type not listed below leaves it empty.
        /// </summary>
        private void _showDeviceProductImage()
        {
            picProduct.Image = null;

            if (Program.SiComm == null || Program.SiComm.Device == null) return;

            switch (Program.SiComm.Device.Product.ProductType)
            {
                case ProductType.BSS_M1L: picProduct.Image = Resources.bs11_bl_48px; break;
                case ProductType.BSS_M1: picProduct.Image = Resources.bs11_la_48px; break;
                case ProductType.BSS_M2: picProduct.Image = Resources.bs11_bs_48px; break;
                case ProductType.BSM_Perf: picProduct.Image = Resources.bs7_p_48px; break;
                case ProductType.BSS: picProduct.Image = Resources.bs8_master_48px; break;
                case ProductType.BSF7: picProduct.Image = Resources.bsf7_48px; break;
                // A BSF8 gets a different picture when an SRR module is attached.
                case ProductType.Bsf8: picProduct.Image = Program.SiComm.Device.AttachedSrrModule ? Resources.bsf8_srr_48px : Resources.bsf8_48px; break;
                case ProductType.BSF89: picProduct.Image = Resources.bsf9_48px; break;
                case ProductType.BSF8oStartStorage: picProduct.Image = Resources.bsf8_o_starter_48px; break;
                case ProductType.BSM: picProduct.Image = Resources.bs7_s_48px; break;
                case ProductType.BSmicro: picProduct.Image = Resources.bsm7_48px; break;
                case ProductType.BSM8:
                case ProductType.BSM9: picProduct.Image = Resources.bsm8_48px; break;
                case ProductType.BS12: picProduct.Image = Resources.bs12_gsm_dn_48px; break;
                case ProductType.PC_SRR_Dongle: picProduct.Image = Resources.srr_dongle_48px; break;
                case ProductType.GalneRa:
                case ProductType.GalneRa_small: picProduct.Image = Resources.galnera_48px; break;

            }
        }

        /// <summary>
        /// Shows the SIM-SRR panel (panel 3), which offers no configuration. The expert section
        /// appears only in expert mode, and OperatingMode.Unknown is passed so that availability
        /// does not depend on a mode.
        /// </summary>
        private void _showSimSrrDeviceConfiguration(ProtocolAction action, bool doNotSwitchPanels = false)
        {

            if (!doNotSwitchPanels) _showConfigProductPanel(3);

            pnlConfigSimSrrExpert.Visible = Program.ExpertMode;

            // protocol
            if (action != ProtocolAction.NotSet) Program.WriteDeviceProtocol(Program.Settings.CurrentDeviceLogFilePath, new DeviceProtocolContent { Action = action }, false);

            // no configuration possible -> switch real controls off
            btnConfigApplyDefault.Enabled = btnConfigRevertDefault.Enabled = false;

            _setAvailUiConfigItems(Program.SiComm.Device.Product.ProductType, OperatingMode.Unknown, Program.SiComm.Device.FirmwareVersionValue, true);
        }

        /// <summary>
        /// Shows information about a connected SIGSMD-N device
        /// </summary>
        private void _showGsmDnDeviceConfiguration(ProtocolAction action, bool doNotSwitchPanels = false)
        {
            // Fills the GSM-DN panel (panel 2). Unlike the BS panel, nothing here checks
            // HasBattery or the firmware version, so voltage, capacity and temperature are always
            // written. The status text is the fixed English word "Critical", "Warning" or "OK",
            // and both battery boxes get the same color. The voltage uses the same 2.5–4.7 V
            // window as the BS panel, and txtMemory and lblConfigBsCapacity are labels shared with
            // that panel.
            if (!doNotSwitchPanels) _showConfigProductPanel(2);

            var batteryVoltage = Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A");
            var batteryBackground = SystemColors.Window;

            switch (Program.SiComm.Device.BatteryVoltageStatus)
            {
                case BatteryHealthStatus.CriticalBeforeBatteryLevel:
                case BatteryHealthStatus.CriticalLowBatteryLevel:
                    txtConfigGsmDnBattRemain.Text = "Critical";
                    batteryBackground = Colors.HighlightRed;
                    break;
                case BatteryHealthStatus.WarningLowBatteryLevel:
                    txtConfigGsmDnBattRemain.Text = "Warning";
                    batteryBackground = Colors.HighlightYellow;
                    break;
                default:
                    txtConfigGsmDnBattRemain.Text = "OK";
                    break;
            }
            batteryVoltage = (Program.SiComm.Device.BatteryVoltage > 2.5 && Program.SiComm.Device.BatteryVoltage < 4.7) ? $@"{Program.SiComm.Device.BatteryVoltage:#,##0.00} V" : $@"({Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid")})";
            txtConfigGsmDnBattVoltage.Text = batteryVoltage;
            txtConfigGsmDnBattVoltage.BackColor = txtConfigGsmDnBattRemain.BackColor = batteryBackground;

            // protocol
            if (action != ProtocolAction.NotSet) Program.WriteDeviceProtocol(Program.Settings.CurrentDeviceLogFilePath, new DeviceProtocolContent { Action = action }, false);

            lnkLblConfigGsmDnOpTimeDefault.Enabled = true;

            txtMemory.Text = Program.SiComm.Device.BackupMemorySize == 0 ? Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A") : $@"{Program.SiComm.Device.BackupMemorySize:#,###} K";

            lblConfigBsCapacity.Text = Program.SiComm.Device.BatteryCapacity < 1 ? Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A") : $@"{Program.SiComm.Device.BatteryCapacity:#,###} mAh";
            txtTemperature.Text = Program.SiComm.Device.BatteryTemperature > 0 ? $@"{Program.SiComm.Device.BatteryTemperature:#0.0} °C" : Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A");

            btnConfigSwitchOff.Enabled = true;
            btnConfigApplyDefault.Enabled = btnConfigRevertDefault.Enabled = false;

            _setAvailUiConfigItems(Program.SiComm.Device.Product.ProductType, Program.SiComm.Device.OperatingMode, Program.SiComm.Device.FirmwareVersionValue, true);
        }
    }
}
