/*
 * Handles the main window's UI events for configuring a connected device: formatting the cells of
 * the punch list, toolbar and menu buttons that switch the target or the view, a timer tick that
 * runs a pending action, device log file selection and painting a large clock. Most view buttons
 * return at once when their view is already checked, close the open device connection through
 * _closeSiComm, and then either show a panel or start a device read tagged with an Action value.
 * The tick handler takes the action held in _followUpAction and checks the device state in
 * Program.SiComm.Device before it opens card, punch, clock, firmware or battery screens. Missing
 * connections, unsuitable operating modes and settings are reported through message boxes or the
 * shared progress dialog.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Microsoft.WindowsAPICodePack.Taskbar;
using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
    public partial class FormMain : Form
    {
            #region Form event handlers

        /// <summary>
        /// Called once per cell of the punch list; it rewrites the cell text and sometimes its
        /// background, based on the row's CardPunchData and on which column header the cell index
        /// matches. Columns that match none of the branches keep their default text.
        /// </summary>
        private void lstVwViewPunch_FormatCell(object sender, FormatCellEventArgs e)
        {
            var row = e.Model as CardPunchData;
            // Rows that are not CardPunchData are left exactly as the list drew them.
            if (row == null)
                return;

            if (e.ColumnIndex == hdrViewPunchDow.Index)
            {
                // A day value of 7 lies outside the DayOfWeek range 0 to 6, so it is shown as an
                // empty cell, just like a missing record.
                if (row.IsMissingOrEmpty || row.DayOfWeek == ((DayOfWeek)7))
                    e.SubItem.Text = string.Empty;
                else
                    e.SubItem.Text = row.DayOfWeekShortStringEN;
            }
            else if (e.ColumnIndex == hdrViewPunchCodeNo.Index)
            {
                // A code number of 0 is shown blank rather than as "0".
                if (row.IsMissingOrEmpty || row.CodeNumber == 0)
                    e.SubItem.Text = string.Empty;
                else
                    e.SubItem.Text = row.CodeNumber.ToString();
            }
            else if (e.ColumnIndex == hdrViewPunchDateTime.Index)
            {
                if (row.IsMissingOrEmpty)
                    e.SubItem.Text = string.Empty;
                else
                {
                    // For SiDummy rows the time column shows the span between a fixed reference
                    // time and the punch time, prefixed "ON: ", instead of a clock time. For
                    // example, a punch 3 hours, 4 minutes and 5 seconds after that reference
                    // produces a span of 03:04:05, which the helper formats with '.' as separator.
                    if (row.OperatingMode == OperatingMode.SiDummy)
                    {
                        var ts = row.PunchDateTime.Subtract(new DateTime(2000, 1, 1));
                        e.SubItem.Text = "ON: " + Common.Helper.GetFormattedTimeSpan(ts, '.', false, false, false);
                    }
                    else
                    {
                        // Milliseconds are shown only when the row marks them valid; for example,
                        // a time of 14:05:09.250 shows as "14:05:09.250" with the flag set and
                        // "14:05:09" without it.
                        e.SubItem.Text = string.Format(row.PunchDateTimeValidMs ? "{0:HH:mm:ss.fff}" : "{0:HH:mm:ss}", row.PunchDateTime);
                    }
                }
            }
            else if (e.ColumnIndex == hdrViewPunchBeaconMode.Index)
            {
                // For modes whose byte value is below 0x10, and for SiDummy, the beacon column is
                // blanked; for other modes the column's default text is kept.
                if ((byte)row.OperatingMode < 0x10 || row.OperatingMode == OperatingMode.SiDummy)
                    e.SubItem.Text = string.Empty;
            }
            else if (e.ColumnIndex == hdrViewPunchRadio.Index)
            {
                // Same mode rule as the beacon column: blank below 0x10 and for SiDummy, default
                // text otherwise.
                if ((byte)row.OperatingMode < 0x10 || row.OperatingMode == OperatingMode.SiDummy)
                    e.SubItem.Text = string.Empty;
            }
            else if (e.ColumnIndex == hdrViewPunchBattLow.Index)
            {
                if ((byte)row.OperatingMode < 0x10 || row.OperatingMode == OperatingMode.SiDummy)
                {
                    // Among modes below 0x10 and SiDummy, only the SIAC battery test (DControl with
                    // code number 123) shows a voltage. Up to 2.44 V is red, above that up to 2.71 V is light yellow, and
                    // above 2.71 V is light green. A voltage of 0 or below leaves the cell empty
                    // and uncoloured. Example: 2.60 V shows "2.60 V" on light yellow.
                    if (row.OperatingMode == OperatingMode.DControl && row.CodeNumber == 123)
                    {
                        e.SubItem.Text = row.SiacBatteryVoltage > 0 ? string.Format("{0:0.00} V", row.SiacBatteryVoltage) : string.Empty;
                        if (row.SiacBatteryVoltage > 0 && row.SiacBatteryVoltage <= 2.44) e.SubItem.BackColor = Common.Colors.HighlightRed;
                        else if (row.SiacBatteryVoltage > 2.44 && row.SiacBatteryVoltage <= 2.71) e.SubItem.BackColor = Common.Colors.HighlightYellowLight;
                        else if (row.SiacBatteryVoltage > 2.71) e.SubItem.BackColor = Common.Colors.HighlightGreenLight;
                    }
                    else e.SubItem.Text = string.Empty;
                }
                else
                {
                    // For the remaining modes the SIAC low-battery flag is shown as localized
                    // "Warning" or "OK". Any '&' in the resource text is stripped, since it would
                    // otherwise show up in the cell as a literal character.
                    e.SubItem.Text = row.SiacIsLowBattery ? Program.Localization.LoadStringResource("FormMain", "msgWarning", "Warning").Replace("&", "") : Program.Localization.LoadStringResource("FormMain", "msgOk", "OK").Replace("&", "");
                    e.SubItem.BackColor = row.SiacIsLowBattery ? Common.Colors.HighlightRedLight : Common.Colors.HighlightGreenLight;
                }
            }
            else if (e.ColumnIndex == hdrViewPunchCardFull.Index)
            {
                // Card-full state follows the same mode rule: blank below 0x10 and for SiDummy,
                // otherwise a localized "Full" on light red or "OK" on light green.
                if ((byte)row.OperatingMode < 0x10 || row.OperatingMode == OperatingMode.SiDummy)
                    e.SubItem.Text = string.Empty;
                else
                {
                    e.SubItem.Text = row.SiacIsCardFull ? Program.Localization.LoadStringResource("FormMain", "msgFull", "Full").Replace("&", "") : Program.Localization.LoadStringResource("FormMain", "msgOk", "OK").Replace("&", "");
                    e.SubItem.BackColor = row.SiacIsCardFull ? Common.Colors.HighlightRedLight : Common.Colors.HighlightGreenLight;
                }
            }
            else if (e.ColumnIndex == hdrViewPunchGateMode.Index)
            {
                // Gate mode is blank under the same mode rule; otherwise it shows a localized Yes
                // or No, with no background colour.
                if ((byte)row.OperatingMode < 0x10 || row.OperatingMode == OperatingMode.SiDummy)
                    e.SubItem.Text = string.Empty;
                else
                    e.SubItem.Text = row.SiacIsGateMode ? Program.Localization.LoadStringResource("FormMain", "msgYes", "Yes").Replace("&", "") : Program.Localization.LoadStringResource("FormMain", "msgNo", "No").Replace("&", "");
            }
        }

        /// <summary>
        /// Drops the device connection before going back to the home panel, so no session stays
        /// open behind it.
        /// </summary>
        private void btnHomeScreen_Click(object sender, EventArgs e)
        {
            _closeSiComm();
            _showConfigHomePanel();
        }

        private void btnTargetDevice_Click(object sender, EventArgs e)
        {
            // Toggles between Local and Remote. The connection is closed and the cached device
            // info cleared because they belong to the previous target; the user then starts from
            // the home panel.
            _currentTargetDevice = _currentTargetDevice == TargetDevice.Local ? TargetDevice.Remote : TargetDevice.Local;
            _closeSiComm();
            _setCurrentTargetDevice(_currentTargetDevice, true);
            _clearCurrentDeviceInfo();
            _showConfigHomePanel();
        }

        private void btnReadSettings_Click(object sender, EventArgs e)
        {
            // Clicking the button of the view that is already shown does nothing. This avoids a
            // second read of the device.
            if (btnViewSettings.Checked) return;
            _closeSiComm();
            _readDevice(_currentTargetDevice, Action.NotSet);
        }

        private void btnReadBackup_Click(object sender, EventArgs e)
        {
            if (btnViewBackup.Checked) return;
            _closeSiComm();
            // The backup memory is read from the device only once; while _currentDeviceStorageRead
            // is set, the panel is shown again without reading (the false argument is passed to
            // it).
            if (_currentDeviceStorageRead)
            {
                _showBackupMemoryPanel(false);
            }
            else
            {
                _readMemory(_currentTargetDevice);
            }
        }

        private void btnReadCards_Click(object sender, EventArgs e)
        {
            if (btnViewReadCards.Checked) return;
            _closeSiComm();
            // Card reading always works against the local device, whatever target was chosen
            // before.
            _currentTargetDevice = TargetDevice.Local;
            _readDevice(_currentTargetDevice, Action.ReadCards);
        }

        private void btnShowHexLog_Click(object sender, EventArgs e)
        {
            Program.HexViewForm.Show();
            Program.HexViewForm.BringToFront();
            // Subscribe is called every time the hex view is shown; the form is brought to the
            // front so that a hidden or covered window becomes visible.
            Program.HexViewForm.Subscribe();
        }

        private void btnViewPunches_Click(object sender, EventArgs e)
        {
            if (btnViewPunches.Checked) return;
            _closeSiComm();
            // Like card reading, viewing punches forces the Local target before the read, and
            // Action.ViewPunch is passed so that the tick handler can check the device afterwards.
            _currentTargetDevice = TargetDevice.Local;
            _readDevice(_currentTargetDevice, Action.ViewPunch);
        }

        private void mnuShowAllAvailableDevices_Click(object sender, EventArgs e)
        {
            // Copies the menu item's checked state into the settings before the device list is
            // rebuilt, so the refresh uses the new filter.
            Program.Settings.ShowAllAvailableDevices = mnuShowAllAvailableDevices.Checked;
            _refreshDeviceList();
        }

        private void mnuOpenLogDir_Click(object sender, EventArgs e)
        {
            Common.Helper.ShellExecuteEx(Program.FileLog.Path, "");
        }

        /// <summary>
        /// Runs the pending action once. The timer is stopped first so it does not fire again, and
        /// the action is copied and reset to NotSet before the switch. Any new value stored in
        /// _followUpAction while a branch runs is therefore kept for the next tick.
        /// </summary>
        private void tmrFollowUpAction_Tick(object sender, EventArgs e)
        {
            tmrFollowUpAction.Stop();
            var currentAction = _followUpAction;
            _followUpAction = Action.NotSet;
            switch (currentAction)
            {
                case Action.NotSet: break;

                case Action.ChangeBaudrate:
                    Program.ProgressCloseDialog();
                    // Toggles the baud rate: 38400 becomes 4800, and any other current rate, 4800
                    // included, becomes 38400. The progress dialog is closed and shown again
                    // around this step, and the connection is reopened on the Local target before
                    // the new rate is sent.
                    var targetBaud = Program.SiComm.CurrentBaudRate == 38400 ? 4800 : 38400;
                    Program.ProgressShowDialog(this);
                    if (!_openSiComm(_currentDevice, TargetDevice.Local, false)) return;
                    Program.SiComm.SetBaudrate(targetBaud);
                    break;

                case Action.StartBootFirmware:
                    Program.ProgressCloseDialog();
                    if (_currentDevice == null)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // The firmware source directory, the device connection and a selected firmware
                    // entry are all checked before any prompt; each failure shows a warning and
                    // ends the action.
                    if (!Directory.Exists(Program.Settings.FwUpdateSourceDirectory))
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errFirmwareDirectoryNotFound", "The firmware source directory could not be found."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // Entry 0 of the firmware combo box is not a firmware, so choosing it reopens
                    // the drop-down to force a real choice.
                    if (cmbFirmwareInstallVersion.SelectedIndex == 0)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errFirmwareNotSelected", "Please select a firmware to be loaded."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        cmbFirmwareInstallVersion.DroppedDown = true;
                        return;
                    }

                    var selectedVersion = 0;
                    string selectedBuildDate = null;
                    // Combo entries are offset by one from the keys of _firmwareIndexToVersion
                    // because of that first entry. Each value has the form version:build, split on
                    // ':'. For example, index 3 looks up key 2, and a value "612:b" gives version
                    // 612 and build "b". If the key, the colon or a parsable number is missing,
                    // the version stays 0 and the build date stays null.
                    if (_firmwareIndexToVersion != null && _firmwareIndexToVersion.ContainsKey(cmbFirmwareInstallVersion.SelectedIndex - 1))
                    {
                        string versionAndDate = _firmwareIndexToVersion[cmbFirmwareInstallVersion.SelectedIndex - 1];
                        if (!string.IsNullOrEmpty(versionAndDate) && versionAndDate.Contains(":"))
                        {
                            string[] split = versionAndDate.Split(new[] {":"}, StringSplitOptions.None);
                            if (split.Length >= 2)
                            {
                                selectedBuildDate = split[1];
                                Int32.TryParse(split[0], out selectedVersion);
                            }                                
                        }
                    }
                    // Loading the version the device already runs always asks for confirmation,
                    // with No as default. A different version asks only until the user ticks "Do
                    // not ask again", which sets the BootFirmwareStartHint mask bit.
                    if (selectedVersion == Program.SiComm.Device.FirmwareVersionValue)
                    {
                        if (MsgBoxEx.Show(this, out _, Program.Localization.LoadStringResource("FormMain", "msgFirmwareAskReloadVersion", "The device (serial no {0}) already runs firmware version {1}.\n\nDo you want to continue and load the same version again?", Program.SiComm.Device.SerialNumber, Program.SiComm.Device.FirmwareVersionValue), Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, false, "") == DialogResult.No)
                            return;
                    }
                    else if (!MessageMask.IsSet(MessageBoxMask.BootFirmwareStartHint))
                    {
                        if (MsgBoxEx.Show(this, out bool doNotShowAgain, Program.Localization.LoadStringResource("FormMain", "msgFirmwareConfirmLoad", "This will change the firmware of the device (serial no {0}) from firmware version {1} to {2}.\n\nThe backup memory of the device will be erased during this operation!\n\nDo you want to continue?", Program.SiComm.Device.SerialNumber, Program.SiComm.Device.FirmwareVersionValue, selectedVersion), Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, true, Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again")) == DialogResult.No)
                            return;
                        if (doNotShowAgain) MessageMask.SetValue(MessageBoxMask.BootFirmwareStartHint);
                    }

                    // Warns when the battery reads above 0 and at most 3 V, for a remote target or
                    // for a local device whose product interface is Remote; && binds tighter than
                    // ||, so the Local check is paired only with the interface check. For example,
                    // 2.95 V on a remote target triggers the prompt, while 0 V does not.
                    if (Program.SiComm.Device.HasBattery && Program.SiComm.Device.BatteryVoltage > 0 && Program.SiComm.Device.BatteryVoltage <= 3 &&
                        (Program.SiComm.TargetDevice == TargetDevice.Remote || Program.SiComm.TargetDevice == TargetDevice.Local && Program.SiComm.Device.Product.ProductInterface == ProductInterface.Remote))
                    {
                        if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgFirmwareBatteryLowWarning", "The battery voltage of the device (serial no {0}) is {1} V which is below the warning threshold.\n\nDo you want to continue and load the firmware anyways?", Program.SiComm.Device.SerialNumber, string.Format("{0:#,##0.00}", Program.SiComm.Device.BatteryVoltage)), Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
                            return;                            
                    }

                    // The connection is opened on the current target only after all prompts are
                    // answered. The detailed progress is reset to 0 before the boot starts, so the
                    // bar starts empty.
                    if (!_openSiComm(_currentDevice, _currentTargetDevice, false)) return;
                    Program.ProgressShowDialog(this);
                    Program.ProgressForm.SetDetailedProgress(0);
                    Program.SiComm.BootDeviceFirmware(Program.Settings.FwUpdateSourceDirectory, selectedVersion, selectedBuildDate);
                    break;

                case Action.FirmwareUpdate:
                    // Only the progress dialog is closed before the firmware panel is shown; this
                    // step makes no device call.
                    Program.ProgressCloseDialog();
                    _showFirmwarePanel();
                    break;

                case Action.Clock:
                    Program.ProgressCloseDialog();
                    _showConfigSetTimePanel();
                    break;

                case Action.NewDeviceBattery:
                    // Without a battery the progress dialog is not closed; it is used to show the
                    // warning and to wait for the user to close it.
                    if (!Program.SiComm.Device.HasBattery)
                    {
                        Program.ProgressForm.SetNormal(100);
                        Program.ProgressForm.PromptClose("\n" + Program.Localization.LoadStringResource("FormMain", "msgDeviceHasNoBattery", "This device does not have a battery") + ".", MessageBoxIcon.Warning);
                        return;
                    }
                    if (_currentDevice == null)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // The battery dialog is pre-filled with the capacity, consumed capacity and
                    // battery date reported by the device, with time sync switched on. If the user
                    // confirms, the parameters returned by the dialog replace those settings and
                    // are sent to the device, and _newBatterySet records that the change was
                    // started.
                    _clearBackupMemoryDisplay();
                    Program.Settings.BatteryParameters = new NewBatteryParameters()
                    {
                        BatteryCapacity = Program.SiComm.Device.BatteryCapacity,
                        BatteryCapacityConsumed = Program.SiComm.Device.BatteryCapacityConsumed,
                        BatteryDate = Program.SiComm.Device.BatteryDate,
                        SyncDeviceTime = true
                    };
                    if (Program.NewBatteryShowDialog(this, Program.Settings.BatteryParameters))
                    {
                        Program.ProgressShowDialog(this);
                        // The progress dialog is shown before the connection attempt, so a failed
                        // open leaves it visible for reporting.
                        if (!_openSiComm(_currentDevice, _currentTargetDevice, false)) return;
                        _newBatterySet = true;
                        Program.Settings.BatteryParameters = Program.NewBatteryForm.NewBatteryParameters;
                        Program.SiComm.SetNewDeviceBattery(Program.NewBatteryForm.NewBatteryParameters);
                    }
                    break;

                // All three card actions share the checks for connection and mode; they differ
                // only in the read mode and the panel shown. Only the SiAc operating mode allows
                // them.
                case Action.NewSiacBattery:
                case Action.ReadCards:
                case Action.ConfigCards:
                    if (_currentDevice == null)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (Program.SiComm.Device.OperatingMode != OperatingMode.SiAc)
                    {
                        Program.ProgressForm.SetError(100);
                        Program.ProgressForm.PromptClose("\n" + Program.Localization.LoadStringResource("FormMain", "errOpModeCannotReadCards", "The operating mode of the device does not allow to read cards") + ".", MessageBoxIcon.Warning);
                        _showConfigHomePanel();
                        return;
                    }
                    Program.ProgressCloseDialog();
                    // With autosend or legacy protocol on, the card panel is not opened. If the
                    // user does not cancel, both checkboxes are cleared and the configuration is
                    // written, with the same action passed on. Cancel ends the action with no
                    // change.
                    if (Program.SiComm.Device.AutoSendMode || Program.SiComm.Device.LegacyProtocolMode)
                    {
                        if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgNotConfiguredReadCard", "Your device is not configured optimally to read cards.\n\nI will fix this for you:\nDisable autosend flag - and - disable legacy protocol.\n\nBe aware that this will clear the backup memory of your device."), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.Cancel)
                        {
                            chkConfigAutosend.Checked = false;
                            chkConfigLegacyProtocol.Checked = false;
                            _writeDevice(currentAction, false);
                        }
                    }
                    else
                    {
                        // The device connection is kept open while the card panel is used.
                        _connectAndKeepAliveDevice();

                        // Read modes per action: NewSiacBattery reads the first page, leaves sleep
                        // mode when a card is in the slot, and beeps once; ConfigCards always
                        // leaves sleep mode, reads the first page only when auto-read or
                        // auto-apply is ticked, and beeps only without auto-apply; ReadCards only
                        // reads the first page and leaves the beep flag as it was.
                        if (currentAction == Action.NewSiacBattery)
                        {
                            Program.SiComm.DoSingleBeepWhenCardConfigReadComplete = true;
                            Program.SiComm.CardsReadMode = CardsReadMode.ReadFirstPage | CardsReadMode.QuitSleepModeWhenCardInSlot;
                        }
                        else if (currentAction == Action.ConfigCards)
                        {
                            Program.SiComm.DoSingleBeepWhenCardConfigReadComplete = !chkConfigCardAutoApply.Checked;
                            Program.SiComm.CardsReadMode = (chkConfigCardAutoRead.Checked || chkConfigCardAutoApply.Checked) ? CardsReadMode.ReadFirstPage | CardsReadMode.QuitSleepModeWhenCardInSlot : CardsReadMode.QuitSleepModeWhenCardInSlot;
                        }
                        else
                            Program.SiComm.CardsReadMode = CardsReadMode.ReadFirstPage;
                        // The SIAC battery is measured on every card read, whatever the action.
                        Program.SiComm.SiacMeasureBatteryOnRead = true;
                        switch (currentAction)
                        {
                            case Action.ReadCards:
                                _showCardReadPanel(ReadCardViewMode.ReadCard);
                                break;
                            case Action.ConfigCards:
                                _showCardReadPanel(ReadCardViewMode.ConfigCard);
                                break;
                            case Action.NewSiacBattery:
                                _showCardReadPanel(ReadCardViewMode.NewSiacBattery);
                                break;
                        }
                    }
                    break;

                case Action.ViewPunch:
                    if (_currentDevice == null)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    Program.ProgressCloseDialog();

                    // Stays false unless a product family branch below proves the device and its
                    // settings fit; families with no case here, and the interface-type families,
                    // fall through to the error message.
                    var canViewPunches = false;
                    switch (Program.SiComm.Device.Product.ProductFamily)
                    {
                        case ProductFamily.SiGsmDn:
                            // From firmware 100 on, an SiGsmDn needs handshake mode 1. Unless the
                            // user cancels, the combo box is set to that entry and the
                            // configuration is written, and this run ends without opening the
                            // punch view.
                            if (Program.SiComm.Device.FirmwareVersionValue >= 100 && Program.SiComm.Device.GsmDnHandshakeMode != 1)
                            {
                                if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgNotConfiguredSiGsmDn", "Your device is not configured optimally to view punches.\n\nI will fix this for you and:\nSet handshake mode to 'autosend'.\n\nDo you want to continue?"), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;
                                cmbConfigGsmDnHandshake.SelectedIndex = 1;
                                _writeDevice(Action.ViewPunch, false);
                                return;
                            }
                            else
                            {
                                canViewPunches = true;
                            }
                            break;

                        case ProductFamily.SiSrr:
                            // An SRR dongle is adjusted when firmware 402 or later has a handshake
                            // mode other than 1, or firmware 312 or later does not use the ModD3
                            // protocol. For example, firmware 350 with ModD3 off is adjusted,
                            // while firmware 300 never is. Only the protocol combo box is changed
                            // before the write.
                            if (Program.SiComm.Device.FirmwareVersionValue >= 402 && Program.SiComm.Device.SimSrrHandshakeMode != 1 ||
                                Program.SiComm.Device.FirmwareVersionValue >= 312 && Program.SiComm.Device.SimSrrUseModD3Protocol != 1)
                            {
                                if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgNotConfiguredSrrDongle", "Your SRR dongle is not configured optimally to view punches.\n\nI will fix this for you and:\nSet handshake mode to 'autosend' - and - enabled Air+ protocol.\n\nDo you want to continue?"), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;
                                cmbConfigSrrProtocol.SelectedIndex = 1;
                                _writeDevice(Action.ViewPunch, false);
                                return;
                            }
                            else
                            {
                                canViewPunches = true;
                            }
                            break;

                        case ProductFamily.SIM1:
                        case ProductFamily.SIM5:
                        case ProductFamily.SIM6:
                        case ProductFamily.SIM7:
                        case ProductFamily.SIM8:
                        case ProductFamily.SIM9:
                        // the families the communication library reports for the base stations
                        case ProductFamily.Bsx7:
                        case ProductFamily.Bsx8:
                        case ProductFamily.Bs8SiMaster:
                        case ProductFamily.Bsx8Ostarter:
                        case ProductFamily.Bsf9:
                        case ProductFamily.Bsm9:
                        case ProductFamily.Bs11LoopAntenna:
                        case ProductFamily.Bs11Large:
                        case ProductFamily.Bs11Small:
                        {
                            // Stations can view punches only in the listed modes, and any other
                            // mode keeps canViewPunches false. They also need autosend on and the
                            // legacy protocol off; otherwise, unless the user cancels, those
                            // checkboxes are set and the configuration is written.
                            switch (Program.SiComm.Device.OperatingMode)
                            {
                                case OperatingMode.DControl:
                                case OperatingMode.Start:
                                case OperatingMode.Finish:
                                case OperatingMode.Read:
                                case OperatingMode.Clear:
                                case OperatingMode.Check:
                                case OperatingMode.SpmReport:
                                case OperatingMode.SpmDataLogging:
                                case OperatingMode.BeaconControl:
                                case OperatingMode.BeaconStart:
                                case OperatingMode.BeaconFinish:
                                case OperatingMode.BeaconSlave:
                                    // BeaconControl is only accepted with code number 124, and
                                    // DControl (the SIAC special functions) only with code numbers
                                    // 123 to 127. The break inside the DControl check leaves the
                                    // mode switch with canViewPunches still false.
                                    if (Program.SiComm.Device.OperatingMode == OperatingMode.BeaconControl && Program.SiComm.Device.CodeNumber != 124)
                                    {
                                        canViewPunches = false;
                                    }
                                    else
                                    {
                                        if (Program.SiComm.Device.OperatingMode == OperatingMode.DControl)
                                        {
                                            if (Program.SiComm.Device.CodeNumber < 123 || Program.SiComm.Device.CodeNumber > 127)
                                            {
                                                canViewPunches = false;
                                                break;
                                            }
                                        }
                                        if (!Program.SiComm.Device.AutoSendMode || Program.SiComm.Device.LegacyProtocolMode)
                                        {
                                            if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgNotConfiguredViewPunch", "Your device is not configured optimally to view punches.\n\nI will fix this for you and:\nEnable autosend flag - and - disable legacy protocol.\n\nBe aware that this will clear the backup memory of your device."), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;
                                            chkConfigAutosend.Checked = true;
                                            chkConfigLegacyProtocol.Checked = false;
                                            _writeDevice(Action.ViewPunch, false);
                                            return;
                                        }
                                        else
                                        {
                                            canViewPunches = true;
                                        }
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }
                            break;

                        case ProductFamily.SIM2:
                        case ProductFamily.SIM3:
                        case ProductFamily.SIM4:
                            // SIM2 to SIM4 accept a smaller set of modes, with no DControl and no
                            // beacon modes, and have the same autosend and legacy-protocol rule.
                            switch (Program.SiComm.Device.OperatingMode)
                            {
                                case OperatingMode.Start:
                                case OperatingMode.Finish:
                                case OperatingMode.Read:
                                case OperatingMode.Clear:
                                case OperatingMode.Check:
                                case OperatingMode.SpmReport:
                                case OperatingMode.SpmDataLogging:
                                    if (!Program.SiComm.Device.AutoSendMode || Program.SiComm.Device.LegacyProtocolMode)
                                    {
                                        if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgNotConfiguredViewPunch", "Your device is not configured optimally to view punches.\n\nI will fix this for you and:\nEnable autosend flag - and - disable legacy protocol.\n\nBe aware that this will clear the backup memory of your device."), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;
                                        chkConfigAutosend.Checked = true;
                                        chkConfigLegacyProtocol.Checked = false;
                                        _writeDevice(Action.ViewPunch, false);
                                        return;
                                    }
                                    else
                                    {
                                        canViewPunches = true;
                                    }
                                    break;

                                default:
                                    break;
                            }
                            break;

                        case ProductFamily.SIMC:
                        case ProductFamily.SIMComm:
                        case ProductFamily.SIMG:
                        case ProductFamily.SIMult:
                        case ProductFamily.SInterface:
                        case ProductFamily.SIReceiver:
                            break;
                    }

                    // The progress dialog is opened here only to show the error and wait for it to
                    // be closed, and then the home panel is shown.
                    if (!canViewPunches)
                    {
                        Program.ProgressShowDialog(this);
                        Program.ProgressForm.SetError(100);
                        Program.ProgressForm.PromptClose("\n" + Program.Localization.LoadStringResource("FormMain", "errOpModeCannotViewPunch", "This device or its configuration\ndo not allow to view punches"), MessageBoxIcon.Warning);
                        _showConfigHomePanel();
                        break;
                    }

                    // The connection is kept open so that punches can keep arriving while the view
                    // panel is shown.
                    _connectAndKeepAliveDevice();
                    _showViewPunchPanel();
                    break;
            }
        }

        /// <summary>
        /// Lets the user choose the device log CSV file. The loop asks again only when deleting an
        /// existing file fails and the user chooses OK; an empty result or any Cancel returns and
        /// keeps the old path.
        /// </summary>
        private void mnuSelectDeviceLog_Click(object sender, EventArgs e)
        {
            string filePathName;
            while (true)
            {
                filePathName = Program.GetSaveFileName(Program.Localization.LoadStringResource("FormMain", "msgSelectLogFile", "Select new or existing device log file"), "CSV files|*.csv|All files|*.*", Program.Settings.DeviceLogFilePath);
                if (string.IsNullOrEmpty(filePathName)) return;
                // For an existing file, Yes appends to it, No backs it up and deletes it so a new
                // file can start, and Cancel returns. A failed backup still allows the user to go
                // on, while a failed delete sends the user back to the file dialog.
                if (File.Exists(filePathName))
                {
                    var rsp = MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgAppendLogFile", "The selected device log file already exists. I will append new log entries at the end of the file.\n\n• Click Yes to confirm and append to the existing file\n• Click No to backup the old file and create a new file\n• Click Cancel to cancel the device log file selection and keep the old file path."), Program.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    switch (rsp)
                    {
                        case DialogResult.Cancel:
                            return;

                        case DialogResult.No:
                            try
                            {
                                Common.Helper.BackupFile(filePathName, Path.GetDirectoryName(filePathName), true, true, true, true, true);
                            }
                            catch (Exception ex)
                            {
                                if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errLogBackupFailed", "Failed to create a backup copy of the existing file, the reason was probably {0}.\nYou can now backup the old file manually before I will overwrite it with new contents.\nClick OK to continue on or CANCEL to cancel and keep the old file path.", ex.Message), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                                    return;
                            }
                            try
                            {
                                File.Delete(filePathName);
                            }
                            catch (Exception ex)
                            {
                                if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errLogBackupFailed2", "Failed to delete the existing file, the reason was probably {0}.\nClick OK if you want to try a different file location or CANCEL to cancel and keep the old file path.", ex.Message), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                                    return;
                                continue;
                            }
                            break;
                    }
                }

                // Reached after a new path, after Yes, or after a successful backup and delete;
                // the chosen path is applied below.
                break;
            }
                
            // Settings are applied and saved first; the manual-path flag and the new path are then
            // set, and _settingsChanged is raised with the original sender and arguments.
            _applySettingsToFile();
            Program.SaveSettings();
            Program.Settings.DeviceLogManualPath = true;
            Program.Settings.DeviceLogFilePath = filePathName;
            _settingsChanged(sender, e);
        }

        /// <summary>
        /// Draws the current time with tenths of a second, centered in the panel. Nothing is drawn
        /// while the window is minimized.
        /// </summary>
        private void pnlBigClock_Paint(object sender, PaintEventArgs e)
        {
            if (WindowState == FormWindowState.Minimized) return;
            var text = DateTime.Now.ToString("HH:mm:ss.f");
            // Fitting a font is done only on the first paint or after a resize sets
            // _bigClockMustRecalc. Later paints reuse the cached font and position, which fit the
            // width of the fixed-format text.
            if (_bigClockDrawFont == null | _bigClockMustRecalc)
            {
                _bigClockDrawFont = Program.GetAppropriateFont(e.Graphics, pnlBigClock, text, out _bigClockDrawSize);
                // The text is centered in both axes and then moved down by a tenth of its height.
                // For example, a 400x100 panel with a 300x80 text size gives x = 50 and y = 10 + 8
                // = 18.
                _bigClockDrawPosition = new PointF((pnlBigClock.Width - _bigClockDrawSize.Width) / 2f, ((pnlBigClock.Height - _bigClockDrawSize.Height) / 2f) + (_bigClockDrawSize.Height / 10f));
                _bigClockMustRecalc = false;
            }
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            e.Graphics.DrawString(text, _bigClockDrawFont, new SolidBrush(Color.Black), _bigClockDrawPosition);
        }

        private void btnSetTime_Click(object sender, EventArgs e)
        {
            // Like the other view buttons, this does nothing when the clock view is already
            // checked; otherwise it closes the connection before showing the set-time panel.
            if (btnViewClock.Checked) return;
            _closeSiComm();
            _showConfigSetTimePanel();
        }

        /// <summary>
        /// Centers the welcome panel inside the startup panel; for example, widths of 800 and 500
        /// give Left = 150. Nothing is moved while the window is minimized.
        /// </summary>
        private void _centerOverlays()
        {
            if (WindowState == FormWindowState.Minimized) return;

            pnlWelcomeScreen.Left = (pnlConfigStartup.Width - pnlWelcomeScreen.Width) / 2;
            pnlWelcomeScreen.Top = (pnlConfigStartup.Height - pnlWelcomeScreen.Height) / 2;
        }

        private void FormMain_ResizeEnd(object sender, EventArgs e)
        {
            // Marks the big clock so that the next paint fits its font to the new panel size, and
            // makes the card detail text redraw.
            _bigClockMustRecalc = true;
            rtfConfigReadCardsDetail.Invalidate();
        }

        /// <summary>
        /// Unlike btnReadSettings, this neither checks the view state nor closes the connection
        /// before reading the current target again.
        /// </summary>
        private void btnConfigRefresh_Click(object sender, EventArgs e)
        {
            _readDevice(_currentTargetDevice, Action.NotSet);
        }

        #endregion

    }
}
