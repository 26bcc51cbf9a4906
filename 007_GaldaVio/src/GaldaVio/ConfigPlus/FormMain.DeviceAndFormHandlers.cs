/*
 * Connects the form to a USB device through Program.SiComm, shows what the device reported in the
 * configuration view, and keeps toolbar and menu enablement in step with the selected device and
 * its target mode. Clicking a device in the list closes any open connection and records the device
 * through _setCurrentDevice, which picks Direct or Remote and passes it to
 * _setCurrentTargetDevice, then returns to the home panel. After a device read,
 * _showDeviceConfiguration fills the common fields and hands off by product family to a family
 * routine, such as the Galnera one here, which selects its panel with _showConfigProductPanel.
 * Form load, first show and closing handle settings, language, update checks and persistence, and
 * a timer keeps the device clock display running from the stored station-to-PC offset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Common;
using UsbDevice = GaldaVio.Communication.UsbDevice;
using GaldaVio.Communication;
using GaldaVio.Localization;
using GaldaVio.UpdateCheck;

namespace GaldaVio.ConfigPlus
{
	public partial class FormMain : Form
	{
        #region Galnera

        /// <summary>
        /// Display an object of the type type Galnera in the Device Configuration panel.
        /// </summary>
        /// <param name="action">The action which was performed on the device. For example: GetDeviceConfig, SetDeviceConfig, PrepareOnlineDownload.</param>
        /// <param name="doNotSwitchPanels">Is set to true when exact one listViewItem from the Device Configuration-panel was updated. Otherwise the whole panel is refreshed. </param>
        private void _showGalneraDeviceConfiguration(ProtocolAction action, bool doNotSwitchPanels = false)
        {
            // Index 4 selects the Galnera panel in _showConfigProductPanel.
            if (!doNotSwitchPanels)
            {
                // _showConfigProductPanel hides and disables every product panel before showing
                // the Galnera one, so skipping it leaves the current panel layout untouched during
                // a partial refresh.
                _showConfigProductPanel(4);
            }
            string dateStr = Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A");
            string dataconsumedHint = string.Empty;
            string remainingHint = string.Empty;
            Color backColor = SystemColors.Window;
            // -1 marks "no reading". It stays -1 when no battery capacity is known, so the tooltip
            // then gets an empty hint and the remaining value is clamped up to 5 further down.
            double dataConsumed = -1;
            double dataRemaining = -1;

            // The third argument is the bracketed localized "invalid" text that is handed to
            // GetShortDateString together with the battery date.
            dateStr = Program.GetShortDateString(Program.SiComm.Device.BatteryDate, false, "(" + Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid") + ")");

            // Warning gives a yellow "Warning". Critical and Empty share a red "Critical". Any
            // other status, including values not listed, falls to a green "OK".
            switch (Program.SiComm.Device.BatteryVoltageStatus)
            {
                case BatteryHealthStatus.Warning:
                    txtGalneraBattVoltage.Text = "Warning";
                    backColor = Colors.HighlightYellow;
                    break;

                case BatteryHealthStatus.Critical:
                case BatteryHealthStatus.Empty:
                    txtGalneraBattVoltage.Text = "Critical";
                    backColor = Colors.HighlightRed;
                    break;

                default:
                    txtGalneraBattVoltage.Text = "OK";
                    backColor = Colors.HighlightGreen;
                    break;
            }

            // Percentages are read only when a capacity above zero is known and the consumed
            // amount is not negative. Otherwise both hints stay empty and both values stay -1.
            if (Program.SiComm.Device.BatteryCapacity > 0 && Program.SiComm.Device.BatteryCapacityConsumed >= 0)
            {
                dataRemaining = Program.SiComm.Device.BatteryRemainingPercent;
                dataConsumed = Program.SiComm.Device.BatteryUsedPercent;

                // BatteryUsedPercent also carries status codes: 255 means unknown and 200 means
                // charging, 0 to 100 is a real percentage, and anything else is shown as invalid.
                // For example, 37.5 gives "37.5 %" for consumed and the remaining percentage
                // followed by "remaining".
                if (dataConsumed == 255)
                {
                    dataconsumedHint = remainingHint = "Unknown status.";
                }
                else if (dataConsumed == 200)
                {
                    dataconsumedHint = remainingHint = "Charging.";
                }
                else if (dataConsumed >= 0 && dataConsumed <= 100)
                {
                    // "##0.0" always prints one integer digit and one decimal, so 5 becomes "5.0
                    // %" and 100 becomes "100.0 %".
                    dataconsumedHint = string.Format("{0:##0.0} %", dataConsumed);
                    remainingHint = string.Format("{0:##0.0} % {1}", dataRemaining, Program.Localization.LoadStringResource("FormMain", "msgRemaining", "remaining"));
                }
                else
                {
                    dataconsumedHint = remainingHint = "(" + Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid") + ")";
                }
            }

            // Format places the label first, so a reading of 37.5 shows as "Consumed battery
            // capacity: 37.5 %" when hovering over the remaining-capacity box.
            toolTipDefault.SetToolTip(txtGalneraBattRemaining, string.Format("{1}: {0}", dataconsumedHint, Program.Localization.LoadStringResource("FormMain", "msgConsumed", "Consumed battery capacity")));

            // Values above 100 become 100. Anything below 5, including the -1 no-reading marker,
            // becomes 5, so the value stored in Tag always lies between 5 and 100.
            if (dataRemaining > 100)
            {
                dataRemaining = 100;
            }

            if (dataRemaining < 5)
            {
                dataRemaining = 5;
            }

            // Tag carries the clamped percentage to the code that paints this panel. Invalidate
            // forces a repaint so the new value appears.
            pnlGalneraBattRemaining.Tag = dataRemaining;
            pnlGalneraBattRemaining.Invalidate();

            lblGalneraBatteryDate.Text = dateStr;
            txtGalneraBattVoltage.BackColor = backColor;
            txtGalneraBattRemaining.Text = remainingHint;

            // write device protocol log
            if (action != ProtocolAction.NotSet)
            {
                // Nothing is logged for ProtocolAction.NotSet, which is the caller's way to refresh
                // the view without a log entry.
                Program.WriteDeviceProtocol(Program.Settings.CurrentDeviceLogFilePath, new DeviceProtocolContent { Action = action }, false);
            }

            // BackupMemorySize is handled as a count of K. Below 1024 it is printed with "K". From
            // 1024 up it is divided by 1024 with integer division and printed with "M", so 2048
            // gives "2 M" and 1536 gives "1 M". Zero shows N/A.
            int ramSize = Program.SiComm.Device.BackupMemorySize;
            if (ramSize == 0)
            {
                txtMemory.Text = Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A");
            }
            else if (ramSize > 0 && ramSize < 1024)
            {
                txtMemory.Text = string.Format("{0:#,###} K", Program.SiComm.Device.BackupMemorySize);
            }
            else if (ramSize >= 1024)
            {
                txtMemory.Text = string.Format("{0:#,###} M", Program.SiComm.Device.BackupMemorySize / 1024);
            }

            // Battery capacity:
            lblConfigBsCapacity.Text = Program.SiComm.Device.BatteryCapacity < 1 ? string.Format(Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A")) : string.Format("{0:#,###} mAh", Program.SiComm.Device.BatteryCapacity);

            // For Galnera the switch-off button is offered, while apply-default and revert-default
            // stay disabled.
            btnConfigSwitchOff.Enabled = true;
            btnConfigApplyDefault.Enabled = false;
            btnConfigRevertDefault.Enabled = false;

            // The list is emptied first so that repeated calls, one per device action, do not
            // stack duplicate rows.
            lstVwGolfValues.Items.Clear();

            // Appends a two-column row, with the key in the first column and the value as its
            // sub-item.
            void AddListViewItem(string key, string value)
            {
                var listViewItem = new ListViewItem(key);
                listViewItem.SubItems.Add(value);
                this.lstVwGolfValues.Items.Add(listViewItem);
            }

            // Turns a stored tee byte into text. 85 and 170 are separate markers from the colour
            // indices 0 to 3, and any other byte is shown as "Unknown (n)".
            string GetTeeColourString(byte value)
            {
                switch (value)
                {
                    case 85:
                        return "No tee colour";
                    case 170:
                        return "Tee colour exists";
                    case 0:
                        return "White";
                    case 1:
                        return "Yellow";
                    case 2:
                        return "Blue";
                    case 3:
                        return "Red";
                    default:
                        return $"Unknown ({value})";
                }
            }

            // Course data is filled by its own routine before the settings rows are added to
            // lstVwGolfValues.
            _showGalneraCourseData();

            // Settings tab
            AddListViewItem("Course number", $"{Program.SiComm.Device.GalneraConfiguration.CourseNumber}");
            AddListViewItem("Course name", $"{Program.SiComm.Device.GalneraConfiguration.CourseName}");
            AddListViewItem("Physical hole", string.Format($"{Program.SiComm.Device.GalneraConfiguration.PhysicalHole}"));
            AddListViewItem("Max score", $"{Program.SiComm.Device.GalneraConfiguration.MaxScore}");
            AddListViewItem("Course size", $"{Program.SiComm.Device.GalneraConfiguration.CourseSize}");
            AddListViewItem("Active long", $"{Program.SiComm.Device.GalneraConfiguration.ActiveLong}");
            AddListViewItem("Demo mode", $"{Program.SiComm.Device.GalneraConfiguration.DemoMode}");
            AddListViewItem("Extended start", $"{Program.SiComm.Device.GalneraConfiguration.ExtendedStart}");
            AddListViewItem("Active time", $"{Program.SiComm.Device.GalneraConfiguration.ActiveTime}");
            AddListViewItem("Active time long", $"{Program.SiComm.Device.GalneraConfiguration.ActiveTimeL}");
            AddListViewItem("GSM delay", $"{Program.SiComm.Device.GalneraConfiguration.GsmDelay}");
            AddListViewItem("Number of courses", $"{Program.SiComm.Device.GalneraConfiguration.NumberOfCourses}");
            AddListViewItem("Number of tees", $"{Program.SiComm.Device.GalneraConfiguration.NumberOfTees}");
            // Adds one row per tee, numbered from 0. A null array adds no tee rows.
            if (Program.SiComm.Device.GalneraConfiguration.TeeColours != null)
            {
                for (int i = 0; i < Program.SiComm.Device.GalneraConfiguration.TeeColours.Length; i++)
                {
                    AddListViewItem($"Tee #{i}", GetTeeColourString(Program.SiComm.Device.GalneraConfiguration.TeeColours[i]));
                }
            }

            // Runs last, after every value above has been written, and passes true as the final
            // argument.
            _setAvailUiConfigItems(Program.SiComm.Device.Product.ProductType, Program.SiComm.Device.OperatingMode,
                Program.SiComm.Device.FirmwareVersionValue, true);
        }

        #endregion

        /// <summary>
        /// Entry point after a device action. It clears old info, fills the fields every family
        /// shares, and then hands off to the routine for the device's product family. It returns
        /// early and leaves the view empty when no device is connected.
        /// </summary>
        private void _showDeviceConfiguration(ProtocolAction action, bool doNotSwitchPanels = false)
        {
            // Old device info is cleared before the null check, so a missing device leaves an
            // empty view and not another device's data.
            _clearCurrentDeviceInfo();

            if (Program.SiComm == null || Program.SiComm.Device == null)
            {
                return;
            }

            pnlConfig.Visible = true;
            pnlConfig.BringToFront();

            btnConfigApply.Enabled = true;
            btnConfigRevert.Enabled = true;

            // Set only once a device is confirmed present.
            _deviceCommandsEnabled = true;

            // workaround: in case the users attached the device while the action is waiting for the device,
            // switch between the views, and don't let the user mess things up... (see bug 3586823)
            if (!doNotSwitchPanels)
            {
                switch (_followUpAction)
                {
                    // For action StartBootFirmware and Clock the view won't be updated
                    // as they don't need any view related data
                    case Action.StartBootFirmware:
                    // Clock and StartBootFirmware also replace the incoming action with
                    // GetDeviceTime, so the family routine logs a time read whichever action was
                    // passed.
                    case Action.Clock:
                        doNotSwitchPanels = true;
                        action = ProtocolAction.GetDeviceTime;
                        break;

                    // These three follow-up actions keep the incoming action but stop panel
                    // switching, so the product panels are neither hidden nor re-selected.
                    case Action.ReadCards:
                    case Action.ViewPunch:
                    case Action.ConfigCards:
                        doNotSwitchPanels = true;
                        break;
                }
            }

            // allowRemote is true, so the target SiComm reports is applied unchanged, Remote
            // included.
            _setCurrentTargetDevice(Program.SiComm.TargetDevice, true);

            _showDeviceProductImage();
            _showFirmwareUpdateInformation();

            if (!doNotSwitchPanels)
            {
                // Product panels are hidden only when switching. A single-item refresh keeps the
                // visible panel.
                _hideConfigProductPanels();
            }

            txtSerialNo.Text = Program.SiComm.Device.SerialNumber;
            txtHardware.Text = Program.SiComm.Device.Product.ProductString;
            txtSoftwareVersion.Text = Program.SiComm.Device.FirmwareVersion;
            // Uses the same bracketed "invalid" fallback text as the battery date.
            txtProductionDate.Text = Program.GetShortDateString(Program.SiComm.Device.ProductionDate, false, "(" + Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid") + ")");

            // hardware string hint:
            toolTipDefault.SetToolTip(txtHardware, string.Format("{0} (0x{1:X4})", Program.SiComm.Device.Product.ProductString, Program.SiComm.Device.Product.ProductConfiguration));

            // data below will be set for each type of device:
            txtMemory.Text = Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A"); // memory
            // These three fields are reset to N/A so that a family routine that does not set one
            // of them shows N/A and not a previous device's value.
            lblConfigBsCapacity.Text = Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A"); // battery capacity
            txtTemperature.Text = Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A"); // temperature

            // Several BS families share one routine, and Galnera and GalneraSi share another. An
            // unlisted family pauses the progress form at 100, prompts "not supported", and
            // returns before the firmware-update icon is touched.
            switch (Program.SiComm.Device.Product.ProductFamily)
            {
                case ProductFamily.BsADX2:
                case ProductFamily.BsBCX2:
                case ProductFamily.Bc6:   // same as BC-8-*
                case ProductFamily.Bs7Sf: // same as BS-7273
                case ProductFamily.Bs11X: // BS-11-X
                case ProductFamily.Bs11P: // BS-11-P (Power - *498)
                case ProductFamily.Bs11PBt: // BS-11-P (Power/Bluetooth - *499)
                case ProductFamily.Bs11Lite: // BS-11-Lite (Light - *500)
                case ProductFamily.Siag:  // same as BS-7475-G
                    _showBsDeviceConfiguration(action, doNotSwitchPanels);
                    break;

                case ProductFamily.Gsm:
                    _showGsmDnDeviceConfiguration(action, doNotSwitchPanels);
                    break;

                case ProductFamily.Sim:
                    _showSimSrrDeviceConfiguration(action, doNotSwitchPanels);
                    break;

                case ProductFamily.Galnera:
                case ProductFamily.GalneraSi:
                    _showGalneraDeviceConfiguration(action, doNotSwitchPanels);
                    break;

                default:
                    Program.ProgressForm.SetPaused(100);
                    Program.ProgressForm.PromptClose("\n" + Program.Localization.LoadStringResource("FormMain", "msgDeviceNotSupported", "This device is not supported."), MessageBoxIcon.Error);
                    return;
            }

            // The icon and tooltip follow the update-check result: experimental, current (with the
            // last firmware check date filled in), or new version available. Any other result
            // hides the icon.
            switch (_isDeviceFirmwareUpdateAvailable(Program.SiComm.Device.Product.ProductConfiguration, Program.SiComm.Device.FirmwareVersionValue))
            {
                case UpdateCheckResult.Experimental:
                    picFirmwareUpdate.Visible = true;
                    picFirmwareUpdate.Image = Properties.Resources.experimental_24px;
                    toolTipDefault.SetToolTip(picFirmwareUpdate, Program.Localization.LoadStringResource("FormMain", "msgFirmwareExperimentalVersion", "Your firmware seems to be an experimental version."));
                    break;

                case UpdateCheckResult.Current:
                    picFirmwareUpdate.Visible = true;
                    picFirmwareUpdate.Image = Properties.Resources.ok_24px;
                    toolTipDefault.SetToolTip(picFirmwareUpdate, Program.Localization.LoadStringResource("FormMain", "msgFirmwareUpToDate", "Your firmware is up to date at {0}", Program.Settings.FwUpdateLastCheck.ToShortDateString()));
                    break;

                case UpdateCheckResult.NewAvailable:
                    picFirmwareUpdate.Visible = true;
                    picFirmwareUpdate.Image = Properties.Resources.warn_24px;
                    toolTipDefault.SetToolTip(picFirmwareUpdate, Program.Localization.LoadStringResource("FormMain", "msgFirmwareNewVersionAvail", "An firmware update is available for your device"));
                    break;

                default:
                    picFirmwareUpdate.Visible = false;
                    break;
            }
        }

        #region UI-/SIAC-event handlers

        /// <summary>
        /// Stores the target and resets the storage-read flag. It then sets enablement in two
        /// stages: first from the target alone, where read cards, config cards, punches, SIAC
        /// battery and baud rate need Direct, and then, when a current device exists, narrowing it
        /// by serial range and by VID/PID. The range checks only ever disable items.
        /// </summary>
        private void _setCurrentTargetDevice(TargetDevice target, bool allowRemote = true)
		{
			// With allowRemote false, a Remote request falls back to Direct.
			if (!allowRemote && target == TargetDevice.Remote)
			{
				target = TargetDevice.Direct;
			}

			_currentTargetDevice = target;
			// Any change of target marks the device storage as not yet read.
			_currentDeviceStorageRead = false;

            btnTargetDevice.Image = (target == TargetDevice.Remote) ? Properties.Resources.remote_48px : Properties.Resources.direct_48px;
            btnTargetDevice.Text = (target == TargetDevice.Remote) ? " " + Program.Localization.LoadStringResource("FormMain", "msgRemote", "Remote") : " " + Program.Localization.LoadStringResource("FormMain", "msgDirect", "Direct");
            btnViewSettings.Enabled = true;
            btnViewBackup.Enabled = mnuViewBackup.Enabled = true;
            btnViewReadCards.Enabled = mnuViewReadCards.Enabled = (target == TargetDevice.Direct);
            btnViewConfigCards.Enabled = mnuViewConfigCards.Enabled = (target == TargetDevice.Direct);
            mnuSiacNewBattery.Enabled = (target == TargetDevice.Direct);
            btnViewPunches.Enabled = mnuViewPunch.Enabled = (target == TargetDevice.Direct);
            mnuDeviceNewBattery.Enabled = true;
			btnViewFirmware.Enabled = true;

			// Without a current device only the target-based enablement applies, and the serial
			// and VID/PID checks are skipped.
			if (_currentDevice == null)
			{
				return;
			}

			int tmp;

			// A serial that does not parse leaves tmp at 0, which matches none of the ranges
			// below, so only the VID/PID check can still restrict items.
			int.TryParse(_currentDevice.DeviceSerial, out tmp);

			// These items start from their base state before the range checks. Baud rate is again
			// limited to Direct.
			mnuClearBackupMemory.Enabled = true;
			mnuDeviceSetBaudrate.Enabled = (target == TargetDevice.Direct);
			mnuDeviceFactoryReset.Enabled = true;
			mnuSwitchOffDevice.Enabled = true;
			btnTargetDevice.Enabled = true;

			// The ranges do not overlap. For example, serial "3500" falls here and disables the
			// target switch, backup, card views, both battery items, clear memory, factory reset,
			// baud rate and switch-off. Punch view and firmware stay as the target-based stage
			// left them.
			if (tmp >= 2000 && tmp <= 6999)
			{
				btnTargetDevice.Enabled = false;
				btnViewBackup.Enabled = mnuViewBackup.Enabled = false;
				btnViewReadCards.Enabled = mnuViewReadCards.Enabled = false;
				btnViewConfigCards.Enabled = mnuViewConfigCards.Enabled = false;
				mnuDeviceNewBattery.Enabled = false;
				mnuSiacNewBattery.Enabled = false;
				mnuClearBackupMemory.Enabled = false;
				mnuDeviceFactoryReset.Enabled = false;
				mnuDeviceSetBaudrate.Enabled = false;
				mnuSwitchOffDevice.Enabled = false;
			}

			if (tmp >= 400000 && tmp <= 409999)
			{
				// This range keeps the backup view, factory reset and switch-off, but turns off
				// the target switch, card views, both battery items, clear memory and baud rate.
				btnTargetDevice.Enabled = false;
				btnViewReadCards.Enabled = mnuViewReadCards.Enabled = false;
				btnViewConfigCards.Enabled = mnuViewConfigCards.Enabled = false;
				mnuDeviceNewBattery.Enabled = false;
				mnuSiacNewBattery.Enabled = false;
				mnuClearBackupMemory.Enabled = false;
				mnuDeviceSetBaudrate.Enabled = false;
			}

			if (tmp >= 300000 && tmp <= 399999)
			{
				// This range disables fewer items than the one above: device new battery, clear
				// backup memory, factory reset and switch-off stay available.
				btnTargetDevice.Enabled = false;
				btnViewReadCards.Enabled = mnuViewReadCards.Enabled = false;
				btnViewConfigCards.Enabled = mnuViewConfigCards.Enabled = false;
				mnuSiacNewBattery.Enabled = false;
				mnuDeviceSetBaudrate.Enabled = false;
			}

			if (tmp >= 20000 && tmp <= 69999)
			{
				// This range and the next one only lock the target-device button.
				btnTargetDevice.Enabled = false;
			}

			if (tmp >= 200000 && tmp <= 299999)
			{
				btnTargetDevice.Enabled = false;
			}

            // This is the same VID/PID pair that _setCurrentDevice treats as Galnera. Keep both
            // places in step.
            if (_currentDevice.DeviceInstancePath.Vid == 8263 &&
                _currentDevice.DeviceInstancePath.Pid == 770)
            {
                // The broadest lock: every view except settings and firmware, and every device
                // menu item this method manages, is turned off.
                btnTargetDevice.Enabled = false;
                btnViewReadCards.Enabled = mnuViewReadCards.Enabled = false;
                btnViewConfigCards.Enabled = mnuViewConfigCards.Enabled = false;
                btnViewBackup.Enabled = mnuViewBackup.Enabled = false;
                btnViewPunches.Enabled = mnuViewPunch.Enabled = false;
                mnuDeviceNewBattery.Enabled = false;
                mnuSiacNewBattery.Enabled = false;
                mnuClearBackupMemory.Enabled = false;
                mnuDeviceSetBaudrate.Enabled = false;
                mnuDeviceFactoryReset.Enabled = false;
                mnuSwitchOffDevice.Enabled = false;
            }
		}

		/// <summary>
		/// _currentDevice is assigned before _setCurrentTargetDevice runs, because that method
		/// reads it for the serial and VID/PID checks. A null device clears the port text and the
		/// storage flag and returns without changing the target or the settings.
		/// </summary>
		private void _setCurrentDevice(UsbDevice.DeviceInfo device)
		{
			_clearCurrentDeviceInfo();
			_currentDevice = device;

			if (device == null)
			{
				txtDevicePort.Text = string.Empty;
				_currentDeviceStorageRead = false;

				return;
			}

			int tmp;

			int.TryParse(device.DeviceSerial, out tmp);

			// A device matching any range or the VID/PID starts as Direct, and any other device as
			// Remote. For example, serial "250000" gives Direct, "150000" gives Remote, and an
			// unparsable serial without the VID/PID gives Remote.
			bool isTarget = ((tmp >= 2000 && tmp <= 6999) ||
							(tmp >= 400000 && tmp <= 409999) ||
							(tmp >= 300000 && tmp <= 399999) ||
							(tmp >= 20000 && tmp <= 69999) ||
							(tmp >= 200000 && tmp <= 299999) ||
                            (device.DeviceInstancePath.Vid == 8263 && device.DeviceInstancePath.Pid == 770)); // Galnera

			// The default allowRemote of true lets Remote pass through unchanged.
			_setCurrentTargetDevice(isTarget ? TargetDevice.Direct : TargetDevice.Remote);

			// The device name is saved at once and not only on closing.
			Program.Settings.LastDeviceName = device.DeviceName;
			Program.SaveSettings();

			txtDevicePort.Text = device.DeviceName;
		}

        /// <summary>
        /// Copies window and UI state into Program.Settings but does not write it.
        /// FormMain_FormClosing calls SaveSettings right after this.
        /// </summary>
        private void _applySettingsToFile()
        {
            // save window size/location/state:
            Program.Settings.MainIsFullScreen =
                WindowState == FormWindowState.Maximized;

            // Location and size are stored only in Normal state, so closing while maximized or
            // minimized keeps the last restored bounds.
            if (WindowState == FormWindowState.Normal)
            {
                Program.Settings.MainLocation = Location;
                Program.Settings.MainWindowSize = Size;
            }

            // message mask:
            Program.Settings.MessageMask = MessageMask.Value;

            // config station increment code number flag:
            Program.Settings.IncrementAfterWrite = chkConfigIncrementCodeNumber.Checked;

            // program version:
            Program.Settings.ProgramVersion = Program.ProductVersion;

            // position of backup-memory list columns:
            Program.Settings.CardReadLastView = Convert.ToBase64String(lstVwConfigReadCards.SaveState());

            // save hex view window size/location/state:
            if (Program.HexViewForm != null && Program.HexViewForm.Visible)
            {
                // Hex view bounds are saved only while that window exists and is visible, with the
                // same Normal-state rule as the main window.
                Program.Settings.DebugIsFullScreen =
                    Program.HexViewForm.WindowState == FormWindowState.Maximized;

                if (Program.HexViewForm.WindowState == FormWindowState.Normal)
                {
                    Program.Settings.DebugLocation = Program.HexViewForm.Location;
                    Program.Settings.DebugWindowSize = Program.HexViewForm.Size;
                }
            }

            // save session log window size/location/state:
            if (Program.SessionLogForm != null && Program.SessionLogForm.Visible)
            {
                // Session log bounds follow the same visible-only and Normal-state rules.
                Program.Settings.SessionLogIsFullScreen =
                    Program.SessionLogForm.WindowState == FormWindowState.Maximized;

                if (Program.SessionLogForm.WindowState == FormWindowState.Normal)
                {
                    Program.Settings.SessionLogLocation = Program.SessionLogForm.Location;
                    Program.Settings.SessionLogSize = Program.SessionLogForm.Size;
                }
            }
        }

		/// <summary>
		/// Adds one entry per available language in the same order, which
		/// cmbLanguage_SelectedIndexChanged depends on when it indexes AvailableLanguages by
		/// SelectedIndex.
		/// </summary>
		private void _initLanguageComboBox()
		{
			cmbLanguage.Items.Clear();

			// The country table is loaded before the flag lookups below use it.
			Countries.Load();

			foreach (Language l in Program.Localization.AvailableLanguages)
			{
				Country c = Countries.FindItemByIsoAlphaCode(l.IsoAlphaCode);
				Bitmap flag;

				if (c != null)
				{
					flag = (Bitmap)c.FlagSmall;
					// Each flag is set to 96 DPI before use. A language with no matching country
					// gets a text-only entry.
					flag.SetResolution(96, 96);
				}
				else
				{
					flag = null;
				}

				cmbLanguage.Items.Add(flag != null
										? new DropDownItem(l.Name, flag)
										: new DropDownItem(l.Name));
			}
		}

		#endregion

		#region List and view handlers

		private void FormMain_Load(object sender, EventArgs e)
		{
            // Border sizes are outer size minus client size. For example, Width 1000 with a client
            // width of 984 gives 16, which is added so the welcome screen and side panels fit in
            // the client area.
            int borderLeft = Width - ClientSize.Width;
            int borderBottom = Height - ClientSize.Height;

			MinimumSize = new Size(pnlWelcomeScreen.Width + pnlLeft.Width + pnlSpacer.Width + borderLeft,
									pnlWelcomeScreen.Height + toolBarMain.Height + menuStripMain.Height +
									statusStripMain.Height + borderBottom);
			Text = Program.ProductName + " v" + Program.ProductVersionString;

			_initLanguageComboBox();

			// register UI handler:
			Program.SettingsChanged += _settingsChanged;
			Program.UiLanguageChanged += _uiLanguageChanged;

			_clearCurrentDeviceInfo();

			Program.OnLogEvent("Settings and UI loading...", LogLevel.Normal);

			// init device list:
			_refreshDeviceList();
			// The operating-mode map is created fresh on every load.
			_availableOpModes = new Dictionary<int, OperatingConfiguration>();

			// load application settings:
			_settingsChanged(this, new EventArgs());

			// port mode:
			mnuPortableMode.Visible = Program.PortableMode;

			// service:
			mnuService.Visible = Program.ServiceMode;

			// expert:
			mnuExpertMode.Visible = Program.ExpertMode;

			// Runs after the mode menus are shown or hidden.
			_setUnsetTestMode();

			// show welcome- screen
			pnlConfigStartup.BringToFront();
		}

		/// <summary>
		/// Order: copy UI state into the settings, write them, then close the device connection.
		/// </summary>
		private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			_applySettingsToFile();
			Program.SaveSettings();
			_closeSiComm();
		}

		/// <summary>
		/// Returns early when the combo is empty, no localization or languages exist, or the index
		/// lies past the language list.
		/// </summary>
		private void cmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (cmbLanguage.Items.Count == 0)
			{
				return;
			}

			if (Program.Localization == null || Program.Localization.AvailableLanguages.Count == 0)
			{
				return;
			}

			if (cmbLanguage.SelectedIndex >= Program.Localization.AvailableLanguages.Count)
			{
				return;
			}

			if (Program.Localization.CurrentLanguage != null
				&& Program.Localization.CurrentLanguage.Code == Program.Localization.AvailableLanguages[cmbLanguage.SelectedIndex].Code)
			{
				// incident on MONO:
				// setting away from old selection will fire this event, although the new language was not
				// applied
				return;
			}

			// check if we"re inside a session:
			if (!pnlConfigStartup.Visible && MessageBox.Show(Program.Localization.LoadStringResource("FormMain",
				"msgChangeLanguage", "Changing the language will close the current view and " +
				"switch back to the home screen.\n\nContinue?"),
				Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.Cancel)
			{
				// On cancel, the combo is set back to show the language still in use.
				_uiLanguageShowInComboBox();
				return;
			}

			// The connection is closed and the home panel shown before the new language is
			// applied, as the prompt above announces.
			_closeSiComm();
			_showConfigHomePanel();

			// true is passed along with the chosen language code.
			Program.SetUiLanguage(Program.Localization.AvailableLanguages[cmbLanguage.SelectedIndex].Code, true);
		}

        #endregion

        #region Menu item handlers

        private void mnuExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		#region Real time clock

		/// <summary>
		/// TimeSpan.MinValue marks "no offset known", and nothing is drawn then. The device clock
		/// is shown as the PC time plus the stored offset.
		/// </summary>
		private void tmrRtc_Tick(object sender, EventArgs e)
		{
			if (Program.SiComm == null || Program.SiComm.Device == null || Program.SiComm.Device.DeviceTime.StationToPcTimeDiff == TimeSpan.MinValue)
			{
				return;
			}

			string t = string.Format("{0:d} {0:T}", DateTime.Now.Add(Program.SiComm.Device.DeviceTime.StationToPcTimeDiff));

			lblConfigRtcValue.Text = t;
			lblSetTimeRtcValue.Text = t;

			TimeSpan tspan = Program.SiComm.Device.DeviceTime.StationToPcTimeDiff;
			// The sign is taken before Duration makes the span positive. For example, an offset of
			// -90.5 s gives "-1:30.500".
			string sign = tspan.TotalMilliseconds < 0 ? "-" : "+";
			string diff = string.Empty;

			tspan = tspan.Duration();

			// Beyond 30 days only "> 30d" is shown, without a sign. Above one day the days are
			// shown, as in "+2d 03:04:05.006", and above one hour the hours are shown.
			if (tspan.TotalDays > 30)
			{
				diff = "> 30d";
			}
			else if (tspan.TotalDays > 1)
			{
				diff = string.Format("{0}{1}d {2:00}:{3:00}:{4:00}.{5:000}", sign, tspan.Days, tspan.Hours, tspan.Minutes, tspan.Seconds, tspan.Milliseconds);
			}
			else if (tspan.TotalHours > 1)
			{
				diff = string.Format("{0}{1}:{2:00}:{3:00}.{4:000}", sign, tspan.Hours, tspan.Minutes, tspan.Seconds, tspan.Milliseconds);
			}
			else
			{
				diff = string.Format("{0}{1:0}:{2:00}.{3:000}", sign, tspan.Minutes, tspan.Seconds, tspan.Milliseconds);
			}

			lblConfigRtcDiffValue.Text = diff;
			lblSetTimeRtcDiffValue.Text = diff;
		}

		#endregion

		#region GUI updates

		/// <summary>
		/// Every panel is first disabled and hidden, so exactly one stays visible: 2 is GSM/DN, 3
		/// is the SRR dongle, 4 is Galnera, and any other value is the Bsx7 panel.
		/// pnlConfigMemoryPunches stays hidden for every index.
		/// </summary>
		private void _showConfigProductPanel(int index)
		{
			pnlConfigContent.Visible = true;
			pnlConfigContent.BringToFront();
			pnlConfigContentTop.Visible = true;

			// The settings view button is marked as checked whenever a product panel is shown.
			btnViewSettings.Checked = true;

			pnlConfigBsx7.Enabled = false;
			pnlConfigBsx7.Visible = false;
			pnlConfigGalnera.Enabled = false;
			pnlConfigGalnera.Visible = false;
			pnlConfigGsmDn.Enabled = false;
			pnlConfigGsmDn.Visible = false;
			pnlConfigSrrDongle.Enabled = false;
			pnlConfigSrrDongle.Visible = false;
            pnlConfigMemoryPunches.Enabled = false;
            pnlConfigMemoryPunches.Visible = false;

            switch (index)
            {
                case 4:
                    {
                        pnlConfigGalnera.Enabled = true;
                        pnlConfigGalnera.Visible = true;
                        break;
                    }
                case 2:
                    {
                        pnlConfigGsmDn.Enabled = true;
                        pnlConfigGsmDn.Visible = true;
                        break;
                    }
                case 3:
                    {
                        pnlConfigSrrDongle.Enabled = true;
                        pnlConfigSrrDongle.Visible = true;
                        break;
                    }
                default:
                    {
                        pnlConfigBsx7.Enabled = true;
                        pnlConfigBsx7.Visible = true;
                        break;
                    }
            }
		}

		/// <summary>
		/// A frequency of zero or less turns automatic checks off. A last check of
		/// DateTime.MinValue means it has never run. Duration makes the gap absolute, so a stored
		/// date in the future also counts. For example, a frequency of 7 and a last check 8 days
		/// ago starts a check.
		/// </summary>
		private void _updateCheckStartupProgram()
		{
			bool checkUpdate = false;

			if (Program.Settings.UpdateCheckFreqDays <= 0)
			{
				// don't check
				return;
			}

			if (Program.Settings.UpdateLastCheck == DateTime.MinValue)
			{
				// first time
				checkUpdate = true;

			}
			else
			{
				TimeSpan s = Program.Settings.UpdateLastCheck.Subtract(DateTime.Now).Duration();

				if (s.TotalDays >= Program.Settings.UpdateCheckFreqDays)
				{
					checkUpdate = true;
				}
			}

			// The manual flag is cleared even when no check starts.
			_manualUpdateCheck = false;

			if (checkUpdate)
			{
				_updateCheckProgramInit();
			}
		}

		/// <summary>
		/// Uses the same rules as the program check, but with the firmware frequency and firmware
		/// last-check date.
		/// </summary>
		private void _updateCheckStartupFw()
		{
			bool checkUpdate = false;

			if (Program.Settings.FwUpdateCheckFreqDays <= 0)
			{
				// don't check
				return;
			}

			if (Program.Settings.FwUpdateLastCheck == DateTime.MinValue)
			{
				// first time
				checkUpdate = true;
			}
			else
			{
				TimeSpan s = Program.Settings.FwUpdateLastCheck.Subtract(DateTime.Now).Duration();

				if (s.TotalDays >= Program.Settings.FwUpdateCheckFreqDays)
				{
					checkUpdate = true;
				}
			}

			_manualUpdateCheck = false;

            if (checkUpdate)
                _updateCheckFirmwareInit();
		}

		/// <summary>
		/// Order on first show: home panel, overlays centred, the post-update notice, the program
		/// and firmware update checks, then the asynchronous USB driver scan.
		/// </summary>
		private void FormMain_Shown(object sender, EventArgs e)
		{
			_showConfigHomePanel();
			_centerOverlays();

			#region Did we update? ("silent" update)

			// UpdateInstalling is cleared whether or not a message follows. In portable mode no
			// message is shown and ProgramVersion is not updated here.
			if (Program.Settings.UpdateInstalling)
			{
				string s = Program.Localization.LoadStringResource("FormMain", "msgUpdateSuccessful", "The update was successful.");

				Program.Settings.UpdateInstalling = false;

				if (!Program.PortableMode)
				{
					// The welcome line is added only when the stored version is older than the
					// running one. The non-breaking spaces keep that sentence from wrapping inside
					// the message box.
					if (Program.Settings.ProgramVersion != null && Program.Settings.ProgramVersion < Program.ProductVersion)
					{
						s = Program.Localization.LoadStringResource("FormMain", "msgWelcomeNewVersion", "Welcome\u00A0to\u00A0{0}\u00A0version\u00A0{1}.",
							Program.ProductName, Program.ProductVersion) + "\n\n" + s;
					}

					Program.Settings.ProgramVersion = Program.ProductVersion;

					MessageBox.Show(s, Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}

			#endregion

			_updateCheckStartupProgram();
			_updateCheckStartupFw();

			StartUsbDriverScanAsync();
		}

		private void btnDevicesRefresh_Click(object sender, EventArgs e)
		{
			_refreshDeviceList();
		}

		#endregion

		#region Device selection

		/// <summary>
		/// _deviceInfoList is keyed by list index. Clicking the device that is already current does
		/// nothing, so an open connection stays open. Any other device closes the connection,
		/// becomes current, and returns the view to home.
		/// </summary>
		private void lstDevices_Click(object sender, EventArgs e)
		{
			if (lstDevices.SelectedItem == null)
			{
				return;
			}

			if (!_deviceInfoList.ContainsKey(lstDevices.SelectedIndex))
			{
				Program.OnLogEvent("Failed to select the device from the list. Try refreshing your device list.", LogLevel.Quiet);
				return;
			}

			if (_currentDevice != null && _currentDevice == _deviceInfoList[lstDevices.SelectedIndex])
			{
				return;
			}

			_closeSiComm();
			_setCurrentDevice(_deviceInfoList[lstDevices.SelectedIndex]);
			_showConfigHomePanel();
		}
		#endregion

		#region Menu and status bar handlers

		private void mnuAbout_Click(object sender, EventArgs e)
		{
			AboutDialog d = new AboutDialog();
			d.ShowDialog();
		}
		#endregion

		#region Utils

		/// <summary>
		/// Does nothing when no connection exists or it is not open. A failure while closing is
		/// logged and not rethrown.
		/// </summary>
		private void _closeSiComm()
		{
			if (Program.SiComm == null || !Program.SiComm.IsOpen)
			{
				return;
			}

			try
			{
				Program.SiComm.Close();
			}
			catch (Exception ex)
			{
				Program.OnLogEvent("Failed to close device connection.", ex);
			}
		}

		/// <summary>
		/// Order: close any open connection, save settings, assign the device, set the baud rate,
		/// target and card-read mode, clear queued actions, then open. Either failure stores
		/// LastCommException, logs it, shows an error on an open progress form, and returns false.
		/// </summary>
		private bool _openSiComm(UsbDevice.DeviceInfo device, TargetDevice target,
			bool keepCurrentBaudrate = false)
		{
			_closeSiComm();

			// just to be sure: store settings, maybe crashes...
			Program.SaveSettings();

			try
			{
				Program.SiComm.DeviceConnection = device;
			}
			catch (Exception ex)
			{
				Program.LastCommException = ex;

				Program.OnLogEvent(string.Format("Failed to set device to {0}", device), ex);

				if (Program.ProgressForm != null && !Program.ProgressForm.IsClosing)
				{
					Program.ProgressForm.SetError(100);
					Program.ProgressForm.PromptClose((Program.LastCommException != null)
						? (Program.Localization.LoadStringResource("FormMain", "errFailedToAssignDevice", "Failed to assign device") + ":\n\n" + Program.LastCommException.Message)
						: (Program.Localization.LoadStringResource("FormMain", "errFailedToAssignDevice", "Failed to assign device") + ":\n\n" + Program.Localization.LoadStringResource("FormMain", "msgUnknown", "unknown")), MessageBoxIcon.Error);
				}

				return false;
			}

			// just select the baudrate, ports are opened on demand
			Program.SiComm.BaudRate = (keepCurrentBaudrate ? Program.SiComm.CurrentBaudRate : -1);

			// old target:
			Program.SiComm.TargetDevice = target;

			// no reads, just config and device infos are enabled to allow normal communication:
			Program.SiComm.CardsReadMode = CardsReadMode.Off;
			// Queued actions are dropped so nothing left from an earlier connection runs on the
			// new one.
			Program.SiComm.ClearActionQueue();

			try
			{
				// Opened only after every connection property above has been set.
				Program.SiComm.Open();
			}
			catch (Exception ex)
			{
				Program.LastCommException = ex;

				Program.OnLogEvent(string.Format("Failed to open device connection to {0}", device), ex);

				if (Program.ProgressForm != null && !Program.ProgressForm.IsClosing)
				{
					Program.ProgressForm.SetError(100);
					Program.ProgressForm.PromptClose((Program.LastCommException != null)
						? (Program.Localization.LoadStringResource("FormMain", "errDeviceOpenFailed", "Failed to open device connection") + ":\n\n" + Program.LastCommException.Message)
						: (Program.Localization.LoadStringResource("FormMain", "errDeviceOpenFailed", "Failed to open device connection") + ":\n\n" + Program.Localization.LoadStringResource("FormMain", "msgUnknown", "unknown")), MessageBoxIcon.Error);
				}

				return false;
			}

			// everything is fine
			return true;
		}

		#endregion
    }
}
