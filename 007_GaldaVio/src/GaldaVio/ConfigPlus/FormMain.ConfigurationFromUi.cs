/*
 * Turns the configuration panel of the main form into a device configuration and handles that
 * panel's buttons, links, timers and menu commands. _getUiToDeviceConfiguration starts from
 * GenericSerializer.Clone of the device held by Program.SiComm and overwrites fields from the
 * controls according to the product type. It validates input and asks the user before accepting
 * unusual values. It returns false when the user cancels or input is rejected, and the out
 * parameter then holds a partly updated object. The event handlers hand most work to other
 * FormMain members such as _writeDevice, _readDevice, _openSiComm and _showDeviceConfiguration,
 * and several of them read Program.SiComm.Device, so they rely on a device having been read first.
 * "Do not ask again" choices are stored through MessageMask, so later calls skip the same
 * question.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BrightIdeasSoftware;
using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.Communication.UsbDevice;
using System.Collections.Generic;

namespace GaldaVio.ConfigPlus
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Builds the configuration to write from the panel's controls. Fields that no control in
        /// the chosen branch touches keep whatever the cloned object carries. Returns true when the
        /// object may be used. Returns false after a rejected or cancelled dialog, and also
        /// silently when the selected operating mode cannot be resolved.
        /// </summary>
        private bool _getUiToDeviceConfiguration(out GaldavioDevice configuration)
        {
            // Update device configuration with all UI fields
            configuration = GenericSerializer.Clone(Program.SiComm.Device);

            // Switches on ProductType, not ProductFamily. A type matching no case skips all UI
            // reading and falls through to return true with the unchanged clone.
            switch (Program.SiComm.Device.Product.ProductType)
            {
                // All of these types share one panel: operating mode, code number, operating time,
                // feature flags, radio mode and beacon mode.
                case ProductType.Bs8SiMaster:
                case ProductType.Bsf8Ostarter:
                case ProductType.Bsf7:
                case ProductType.Bsf8:
                case ProductType.Bsf9:
                case ProductType.Bs11LoopAntenna:
                case ProductType.Bsm7:
                case ProductType.Bsm8:
                case ProductType.Bsm9:
                case ProductType.Bs7S:
                case ProductType.Bs11Large:
                case ProductType.Bs7P:
                case ProductType.Bs11Small:

                    // _availableOpModes is looked up by the combo's SelectedIndex. An index with
                    // no entry, such as -1 when nothing is selected, aborts without any message to
                    // the user.
                    if (!_availableOpModes.ContainsKey(cmbConfigOpMode.SelectedIndex))
                        return false; // no entry found...
                    var currentMode = _availableOpModes[cmbConfigOpMode.SelectedIndex];
                    if(currentMode.Mode == OperatingMode.NotSet)
                        return false; // mode not found

                    // The code number is taken from the numeric control first. The Air+, SrrModeC
                    // and GolfSrr branches below may replace it.
                    configuration.CodeNumber = (int)udConfigCodeNumber.Value;

                    // operatingTime is formatted as string "nn:nn"
                    var operatingTime = TimeSpan.MinValue;
                    // If the masked text box has no provider, operatingTime stays
                    // TimeSpan.MinValue. That value is below any default, so the short-time
                    // warning below appears unless it has been masked.
                    if(txtConfigOperatingTime.MaskedTextProvider != null)
                        operatingTime =
                            _parseTimeSpanFromTimeString(txtConfigOperatingTime.MaskedTextProvider.ToDisplayString(),
                                new TimeSpan(95, 59, 0));
                    configuration.OperatingTime = operatingTime;

                    // The recommended time depends on the selected mode. For example, if
                    // GetDefaultOperatingSeconds returned 7200, defaultOpTime is 2:00:00, and an
                    // entered 01:30 would trigger the warning.
                    var defaultOpTime = new TimeSpan(0, 0, Communication.Communication.GetDefaultOperatingSeconds(currentMode.Mode));
                    if (defaultOpTime > operatingTime && !MessageMask.IsSet(MessageBoxMask.SmallerOperatingTime))
                    {
                        // Math.Floor(TotalHours) is used rather than Hours so that spans of 24
                        // hours or more keep their full hour count. For example, 30 h 15 min gives
                        // "30:15:00" and not "06:15:00".
                        var defaultOpTimeFormatted = string.Format("{0:00}:{1:00}:00", Math.Floor(defaultOpTime.TotalHours), defaultOpTime.Minutes);
                        bool checkBoxChecked;
                        // MsgBoxEx reports the "Do not ask again" checkbox through the out
                        // parameter. Cancel aborts the whole conversion, and OK carries on with
                        // the shorter time.
                        if (MsgBoxEx.Show(this, out checkBoxChecked,
                            Program.Localization.LoadStringResource("FormMain", "msgOperatingTimeTooShort", "The chosen operating time is shorter than the recommended value of '{0}'.\nDo you really want to continue?", defaultOpTimeFormatted),
                            Program.ProductName,
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, true,
                            Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain",
                                "Do not ask again")) == DialogResult.Cancel)
                            return false;
                        // The suppression is stored only when the user chose OK, because Cancel
                        // has already returned.
                        if (checkBoxChecked)
                            MessageMask.SetValue(MessageBoxMask.SmallerOperatingTime);
                    }

                    // Select operating mode and special function if necessary
                    configuration.OperatingMode = currentMode.Mode;
                    // Reset to 0 first so that a special mode carried in the cloned object does
                    // not survive when an ordinary mode is selected.
                    configuration.OperatingModeAirPlusSpecialMode = 0;
                    switch(currentMode.Mode)
                    {
                        case OperatingMode.AirPlus: // Air+ special functions
                            // The CodeNo of the selected mode entry picks the special function.
                            // The code number is forced to that same value, overriding
                            // udConfigCodeNumber. Any other CodeNo shows a warning and aborts.
                            switch (currentMode.CodeNo)
                            {
                                case 123 :
                                    configuration.OperatingModeAirPlusSpecialMode = AirPlusSpecialMode.AirPlusServerBackup;
                                    configuration.CodeNumber = 123;
                                    break;
                                case 124 : 
                                    configuration.OperatingModeAirPlusSpecialMode = AirPlusSpecialMode.AirPlusFullMemoryBackup;
                                    configuration.CodeNumber = 124;
                                    break;
                                case 125 : 
                                    configuration.OperatingModeAirPlusSpecialMode = AirPlusSpecialMode.AirPlusClearAirPlusServer;
                                    configuration.CodeNumber = 125;
                                    break;
                                case 127 : 
                                    configuration.OperatingModeAirPlusSpecialMode = AirPlusSpecialMode.AirPlusStopFullBackup;
                                    configuration.CodeNumber = 127;
                                    break;
                                default :
                                    MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgSelectAirPlusFunctionFlag", "Please select a Air+ special function flag."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return false;
                            }
                            break;
                        case OperatingMode.SrrModeC :
                            // SrrModeC is accepted only with CodeNo 124, which also forces code
                            // number 124. Any other entry warns and aborts.
                            if (currentMode.CodeNo == 124)
                            {
                                configuration.OperatingModeAirPlusSpecialMode = AirPlusSpecialMode.SrrFullMemoryBackup;
                                configuration.CodeNumber = 124;
                            }
                            else
                            {
                                MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgSelectAirPlusFunctionFlag", "Please select a Air+ special function flag."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return false;
                            }
                            break;
                        // GolfSrr always writes code number 300, whatever the numeric control
                        // holds.
                        case OperatingMode.GolfSrr :
                            configuration.CodeNumber = 300;
                            break;
                    }

                    // Each flag is true only when its checkbox is both enabled and checked. A
                    // disabled checkbox writes false even if it shows a tick.
                    configuration.LegacyProtocolMode = chkConfigLegacyProtocol.Enabled && chkConfigLegacyProtocol.Checked;
                    configuration.AutoSendMode = chkConfigAutosend.Enabled && chkConfigAutosend.Checked;
                    configuration.Card6With192Records = chkConfigCard6Ext.Enabled && chkConfigCard6Ext.Checked;
                    configuration.SprintMode = chkConfigSprint.Enabled && chkConfigSprint.Checked;
                    configuration.StopIfBackupFull = chkConfigStopFullBck.Enabled && chkConfigStopFullBck.Checked;

                    configuration.SignalMaskFlags.OpticalSignal = chkConfigOpticalFeedback.Enabled && chkConfigOpticalFeedback.Checked;
                    configuration.SignalMaskFlags.FlipDisplay = chkConfigFlipDisplay.Enabled && chkConfigFlipDisplay.Checked;
                    configuration.SignalMaskFlags.AcousticSignal = chkConfigAcousticalFeedback.Enabled && chkConfigAcousticalFeedback.Checked;

                    // Defaults to RadioNotUsed. That value stays when the combo is disabled or
                    // when its index is 0 or any value outside 1 to 3. Index 2 combines both
                    // flags.
                    configuration.SrRadioFlags = AirPlusRadioMode.RadioNotUsed;
                    if (cmbConfigBcRadioMode.Enabled)
                    {
                        switch (cmbConfigBcRadioMode.SelectedIndex)
                        {
                            case 1:
                                configuration.SrRadioFlags = AirPlusRadioMode.RadioEnabled;
                                break;
                            case 2:
                                configuration.SrRadioFlags = AirPlusRadioMode.JunctionBoxEnabled | AirPlusRadioMode.RadioEnabled;
                                break;
                            case 3:
                                configuration.SrRadioFlags = AirPlusRadioMode.JunctionBoxEnabled;
                                break;
                        }
                    }
                    // Index 0 selects waveform timing. Every other index, including -1, selects
                    // pulses.
                    configuration.BeaconModeFlags = cmbConfigBeaconMode.SelectedIndex == 0 ? BeaconTimingMode.BeaconWaveform : BeaconTimingMode.BeaconPulses;
                    break;

                // The anchored pattern accepts one to four digits only. For example, "0000" and
                // "7" pass, while "", "12345" and "12a" are rejected with an error.
                case (ProductType) 0x1B9D:
                    if(!Regex.IsMatch(txtConfigGsmDnSimPin.Text, @"^[0-9]{1,4}$")) {
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgGsmDnSimPinInvalid", "The SIM PIN is invalid. Only numbers with 1 up to 4 digits are allowed."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    configuration.GsmDnSimPin = txtConfigGsmDnSimPin.Text;

                    // operatingTime for GSM (tracking/logger mode) is formatted as string "nn:nn"
                    operatingTime = TimeSpan.MinValue;
                    if(txtConfigGsmDnOperatingTime.MaskedTextProvider != null)
                        operatingTime =
                            _parseTimeSpanFromTimeString(txtConfigGsmDnOperatingTime.MaskedTextProvider.ToDisplayString(),
                                new TimeSpan(96, 0, 0));
                    configuration.OperatingTime = operatingTime;

                    // Unlike the first branch, the recommendation here is a fixed 96 hours and
                    // does not depend on the operating mode.
                    defaultOpTime = new TimeSpan(96, 0, 0);
                    if (defaultOpTime > operatingTime && !MessageMask.IsSet(MessageBoxMask.SmallerOperatingTime))
                    {
                        var defaultOpTimeFormatted = string.Format("{0:00}:{1:00}:00", Math.Floor(defaultOpTime.TotalHours), defaultOpTime.Minutes);
                        bool checkBoxChecked;
                        if (MsgBoxEx.Show(this, out checkBoxChecked,
                            Program.Localization.LoadStringResource("FormMain", "msgOperatingTimeTooShort", "The chosen operating time is shorter than the recommended value of '{0}'.\nDo you really want to continue?", defaultOpTimeFormatted),
                            Program.ProductName,
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, true,
                            Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain",
                                "Do not ask again")) == DialogResult.Cancel)
                            return false;
                        if (checkBoxChecked)
                            MessageMask.SetValue(MessageBoxMask.SmallerOperatingTime);
                    }

                    // The trimmed text is written back into the control, so the user sees the same
                    // value that is validated and stored.
                    txtConfigGsmDnProviderApn.Text = txtConfigGsmDnProviderApn.Text.Trim();
                    // An empty APN, or one with characters other than letters, digits, '-' and
                    // '.', only raises a Yes/No question with No as the default. Answering Yes
                    // keeps the APN as entered.
                    if(string.IsNullOrEmpty(txtConfigGsmDnProviderApn.Text) || !Regex.IsMatch(txtConfigGsmDnProviderApn.Text, @"^[a-zA-Z0-9\-\.]+$"))
                    {
                        if(MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgGsmDnProviderSettingsWarn", "The provider APN settings are probably wrong. Do you want to really want to continue with these settings?"), Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                        {
                            return false;
                        }
                    }
                    // User name and password are trimmed before the combined length check, so
                    // surrounding spaces do not count toward the limit.
                    txtConfigGsmDnProviderUser.Text = txtConfigGsmDnProviderUser.Text.Trim();
                    txtConfigGsmDnProviderPassword.Text = txtConfigGsmDnProviderPassword.Text.Trim();

                    // Validate length of GSM provider settings
                    if(txtConfigGsmDnProviderApn.Text.Length + txtConfigGsmDnProviderUser.Text.Length +
                      txtConfigGsmDnProviderPassword.Text.Length > 41) {
                        // Reached when the three trimmed lengths add up to more than 41. For
                        // example, 20 + 10 + 11 = 41 is accepted, while 20 + 10 + 12 = 42 aborts.
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgGsmDnProviderSettingsTooLong", "Sorry, the combination of Provider APN, user name and password is too long to store in the device (max. 41 characters allowed)."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    configuration.GsmDnProviderApn = txtConfigGsmDnProviderApn.Text;
                    configuration.GsmDnProviderApnUserName = txtConfigGsmDnProviderUser.Text;
                    configuration.GsmDnProviderApnPassword = txtConfigGsmDnProviderPassword.Text;

                    // A disabled modem checkbox means the modem stays enabled. This is the
                    // opposite of the feature flags above, where a disabled checkbox writes false.
                    configuration.GsmDnModemEnabled = true;
                    if(chkConfigGsmDnModemEnabled.Enabled)
                        configuration.GsmDnModemEnabled = chkConfigGsmDnModemEnabled.Checked;

                    // Handshake mode 1 is kept when the combo is disabled. Otherwise the combo's
                    // index is stored as a byte.
                    configuration.GsmDnHandshakeMode = 1; // default handshake mode
                    if(!cmbConfigGsmDnHandshake.Enabled)
                        break;
                    configuration.GsmDnHandshakeMode = (byte)cmbConfigGsmDnHandshake.SelectedIndex;
                    break;

                case (ProductType) 0x9072:
                case (ProductType) 0x90F1:

                    // Creates the nested object when the clone has none, so the assignments below
                    // can set its properties directly.
                    if (configuration.GalneraConfiguration == null)
                        configuration.GalneraConfiguration = new GalneraConfiguration();

                    // Uses the same PIN rules as the GSM branch. This branch reads no operating
                    // time and no handshake mode.
                    if (!Regex.IsMatch(txtGalneraSimPin.Text, @"^[0-9]{1,4}$"))
                    {
                        MessageBox.Show(
                            Program.Localization.LoadStringResource("FormMain", "msgGsmDnSimPinInvalid",
                                "The SIM PIN is invalid. Only numbers with 1 up to 4 digits are allowed."),
                            Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    configuration.GalneraConfiguration.SimPin = txtGalneraSimPin.Text;

                    // Trimmed and checked like the GSM APN. Only an explicit No aborts.
                    txtGalneraProviderApn.Text = txtGalneraProviderApn.Text.Trim();
                    if (string.IsNullOrEmpty(txtGalneraProviderApn.Text) ||
                        !Regex.IsMatch(txtGalneraProviderApn.Text, @"^[a-zA-Z0-9\-\.]+$"))
                    {
                        if (MessageBox.Show(
                                Program.Localization.LoadStringResource("FormMain", "msgGsmDnProviderSettingsWarn",
                                    "The provider APN settings are probably wrong. Do you want to really want to continue with these settings?"),
                                Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button2) == DialogResult.No)
                        {
                            return false;
                        }
                    }

                    txtGalneraUsername.Text = txtGalneraUsername.Text.Trim();
                    txtGalneraPassword.Text = txtGalneraPassword.Text.Trim();

                    // Validate length of provider settings
                    if (txtGalneraProviderApn.Text.Length + txtGalneraUsername.Text.Length +
                        txtGalneraPassword.Text.Length > 41)
                    {
                        // Uses the same 41-character combined limit as the GSM branch, applied to
                        // the trimmed APN, user name and password.
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain",
                                "msgGsmDnProviderSettingsTooLong",
                                "Sorry, the combination of Provider APN, user name and password is too long to store in the device (max. 41 characters allowed)."),
                            Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    configuration.GalneraConfiguration.ProviderApn = txtGalneraProviderApn.Text;
                    configuration.GalneraConfiguration.ProviderApnUserName = txtGalneraUsername.Text;
                    configuration.GalneraConfiguration.ProviderApnPassword = txtGalneraPassword.Text;

                    // As in the GSM branch, a disabled checkbox leaves the modem enabled.
                    configuration.GalneraConfiguration.ModemEnabled = true;
                    if (!chkGalneraModemEnabled.Enabled)
                        break;
                    configuration.GalneraConfiguration.ModemEnabled = chkGalneraModemEnabled.Checked;
                    break;

                case (ProductType) 0x21:
                    // Index 1 selects the 610 MHz channel. Any other index, including -1, falls
                    // back to 287 MHz.
                    if(cmbConfigSrrChannel.SelectedIndex == 1)
                        configuration.SimSrrChannel = SimSrrFrequencyChannels.Frequency610_255_MHz;
                    else
                        configuration.SimSrrChannel = SimSrrFrequencyChannels.Frequency287_930_MHz;

                    // Telegram mode defaults to 1 and is replaced by the combo index only when the
                    // combo is enabled.
                    configuration.SimSrrTelegramMode = 1; // default telegram mode
                    if(cmbConfigSrrTelegram.Enabled)
                        configuration.SimSrrTelegramMode = (byte)cmbConfigSrrTelegram.SelectedIndex;

                    // Handshake mode is always 1 in this branch because no control is read for it.
                    // The protocol field falls back to 0xFF rather than 1 when its combo is
                    // disabled.
                    configuration.SimSrrHandshakeMode = 1; // default handshake mode
                    configuration.SimSrrUseModD3Protocol = 0xFF;
                    if(cmbConfigSrrProtocol.Enabled)
                        configuration.SimSrrUseModD3Protocol = (byte)cmbConfigSrrProtocol.SelectedIndex;
                    break;
            }
            // Also reached for product types that matched no case above.
            return true;
        }

        private void btnConfigApply_Click(object sender, EventArgs e)
        {
            // Apply only delegates to _writeDevice; this handler itself does not check the panel.
            _writeDevice(Action.NotSet, false, false);
        }

        /// <summary>
        /// Clamps the typed time when the field loses focus. Anything under 2 minutes becomes
        /// 00:02:00 and anything over 95:59 becomes 95:59:00. For example, "00:01" becomes
        /// "00:02:00" and "99:00" becomes "95:59:00".
        /// </summary>
        private void txtConfigOperatingTime_Leave(object sender, EventArgs e)
        {
            if(txtConfigOperatingTime.MaskedTextProvider == null) return;
            var opTime = _parseTimeSpanFromTimeString(txtConfigOperatingTime.MaskedTextProvider.ToDisplayString(),
                new TimeSpan(95, 59, 0));

            // Check boundaries
            if (opTime.TotalMinutes < 2) 
                opTime = new TimeSpan(0, 2, 0);
            if (opTime > new TimeSpan(95, 59, 0))
                opTime = new TimeSpan(95, 59, 0);

            // Seconds are always written as 00, so any seconds in the parsed value are dropped
            // from the displayed text.
            txtConfigOperatingTime.Text = string.Format("{0:00}:{1:00}:00", Math.Floor(opTime.TotalHours), opTime.Minutes);
        }

        private void tmrCloseProgressOverlay_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before acting, so each Start leads to one close of the progress
            // dialog.
            tmrCloseProgressOverlay.Stop();
            Program.ProgressCloseDialog();
        }

        private void btnConfigRevert_Click(object sender, EventArgs e)
        {
            // Reverting needs a selected connection and an OK confirmation. The panel is then
            // refilled through _showDeviceConfiguration, which discards unsaved edits.
            if (_currentDevice == null)
            {
                MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgDiscardChanges", "This will discard your changes and revert to the current device settings."), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            {
                return;
            }

            // revert to current device settings
            _showDeviceConfiguration(ProtocolAction.NotSet, false);
        }

        private void lnkLblConfigSyncRtc_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Sets the clock of the current target device through _setDeviceTime.
            _setDeviceTime(_currentTargetDevice);
        }

        private void tmrRefreshList_Tick(object sender, EventArgs e)
        {
            // The timer is used as a one-shot delay. It is stopped before the list refresh so that
            // the refresh does not repeat on every tick.
            tmrRefreshList.Stop();
            _refreshDeviceList();
        }

        private void lnkLblConfigOpTimeDefault_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Returns silently when no device has been read, since the default depends on its
            // product family.
            if(Program.SiComm == null || Program.SiComm.Device == null)
                return;
            var defaultOpTime = new TimeSpan();
            // Switches on ProductFamily. The listed families take a mode-dependent default, 0x9D
            // takes a fixed 96 hours like the matching branch in _getUiToDeviceConfiguration, and
            // every other family takes 6 hours.
            switch (Program.SiComm.Device.Product.ProductFamily)
            {
                case (ProductFamily) 0x88:
                case (ProductFamily) 0x90:
                case (ProductFamily) 0x97:
                case (ProductFamily) 0x98:
                case (ProductFamily) 0x99:
                case (ProductFamily) 0x9A:
                case (ProductFamily) 0x9B:
                case (ProductFamily) 0x9E:
                case (ProductFamily) 0x9F:
                    // If no mode entry matches the combo index, OperatingMode.NotSet is passed to
                    // GetDefaultOperatingSeconds.
                    var currentMode = _availableOpModes.ContainsKey(cmbConfigOpMode.SelectedIndex) ? _availableOpModes[cmbConfigOpMode.SelectedIndex].Mode : OperatingMode.NotSet;
                    defaultOpTime = new TimeSpan(0, 0, Communication.Communication.GetDefaultOperatingSeconds(currentMode));
                break;
                case (ProductFamily) 0x9D:
                    defaultOpTime = new TimeSpan(96, 0, 0);
                break;
                default:
                    defaultOpTime = new TimeSpan(6, 0, 0);
                break;
            }
            // Formats the default like the other time fields. For example, 96 hours gives
            // "96:00:00" and 6 hours gives "06:00:00".
            var defaultOpTimeFormatted = string.Format("{0:00}:{1:00}:00", Math.Floor(defaultOpTime.TotalHours), defaultOpTime.Minutes);

            // Once suppressed, the question is skipped and the default is applied at once.
            // Otherwise No leaves the field unchanged, and Yes applies the default and may store
            // the suppression.
            if (!MessageMask.IsSet(MessageBoxMask.SetDefaultOpTimeQuestion))
            {
                bool checkBoxChecked;
                if (MsgBoxEx.Show(this, out checkBoxChecked,
                        Program.Localization.LoadStringResource("FormMain", "msgUseDefaultOperatingTime",
                            "Default operating time for this device is {0}.\nDo you want to use this value?",
                            defaultOpTimeFormatted),
                        Program.ProductName,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, true,
                        Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again")) ==
                    DialogResult.No)
                    return;
                if (checkBoxChecked)
                    MessageMask.SetValue(MessageBoxMask.SetDefaultOpTimeQuestion);
            }
            // The text is set directly. The clamping in txtConfigOperatingTime_Leave runs only
            // when the field later loses focus.
            txtConfigOperatingTime.Text = defaultOpTimeFormatted;
        }

        private void mnuDeviceSetBaudrate_Click(object sender, EventArgs e)
        {
            // oldBaudrate stays 0 unless the supported-family branch reads the current rate.
            var oldBaudrate = 0;
            if (_currentDevice == null)
            {
                MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Changing the rate needs a read device and enabled device commands. Otherwise a
            // warning is shown and nothing is sent.
            if (Program.SiComm == null || Program.SiComm.Device == null || !_deviceCommandsEnabled)
            {
                MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errCannotSetBaudrate", "Cannot set the baudrate. Please read the device before you try setting the baudrate."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Only these families offer the rate change. Every other family gets a warning.
            switch (Program.SiComm.Device.Product.ProductFamily)
            {
                case (ProductFamily) 0x88:
                case (ProductFamily) 0x90:
                case (ProductFamily) 0x97:
                case (ProductFamily) 0x98:
                case (ProductFamily) 0x9E:
                case (ProductFamily) 0x9F:
                    if (Program.SiComm != null) oldBaudrate = Program.SiComm.CurrentBaudRate;
                    // Toggles between two rates. 38400 becomes 4800, and any other current value,
                    // including 4800 or 0, becomes 38400.
                    var newBaudrate = oldBaudrate == 38400 ? 4800 : 38400;
                    if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgSetBaudrate", "Current communication speed is '{0}' baud, new communication speed will be '{1}' baud. Continue?", oldBaudrate, newBaudrate), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                        return;
                    // The progress dialog is shown before the connection is opened. The connection
                    // is opened with target 0 before SetBaudrate is sent.
                    Program.ProgressShowDialog(this, "");
                    if (!_openSiComm(_currentDevice, 0, false))
                        return;
                    Program.SiComm.SetBaudrate(newBaudrate);
                    break;
                default:
                    MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgBaudrateChangeNotAllowed", "The device does not allow to change its communication speed."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }
        }


        private void mnuTailLog_Click(object sender, EventArgs e)
        {
            Program.TailCurrentLogFile();
        }

        private void mnuShowDeviceLog_Click(object sender, EventArgs e)
        {
            // A missing device log offers to open its directory instead, with No as the default
            // answer.
            if (!File.Exists(Program.Settings.CurrentDeviceLogFilePath))
            {
                if(MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errDeviceLogNotFound", "The device log file could not be found.\nDo you want to open the log directory instead?"), Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    Helper.ShellExecuteEx(Path.GetDirectoryName(Program.Settings.CurrentDeviceLogFilePath), "");
                return;
            }
            Helper.ShellExecuteEx(Program.Settings.CurrentDeviceLogFilePath, "");
        }

        private void mnuShowAppLog_Click(object sender, EventArgs e)
        {
            // Follows the same pattern for the application log, using Program.FileLog.Path as the
            // fallback directory.
            if (!File.Exists(Program.FileLog.CurrentFullPath))
            {
                if(MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errApplicationLogNotFound", "The application log file could not be found.\nDo you want to open the log directory instead?"), Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    Helper.ShellExecuteEx(Program.FileLog.Path, "");
                return;
            }
            Helper.ShellExecuteEx(Program.FileLog.CurrentFullPath, "");
        }

        private void lstDevices_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking a device in the list starts a read with the same arguments each
            // time.
            _readDevice(0, Action.NotSet);
        }

        /// <summary>
        /// Draws a bar for a percentage stored as text in the panel's Tag.
        /// </summary>
        private void pnlBatteryUsage_Paint(object sender, PaintEventArgs e)
        {
            var pnl = (Panel) sender;
            if (!pnl.Visible || pnl.Tag == null) return;

            double capacity;
            // If TryParse fails, capacity is 0, so only the border is drawn.
            double.TryParse(pnl.Tag.ToString(), out capacity);

            // Values outside 0 to 100 return before drawing anything, border included.
            if(capacity < 0 | capacity > 100)
                return;

            // The bar sits 1 px inside the border, and its width scales with the rounded capacity.
            // For example, a panel 82 px wide with capacity 33.4 gives 80 * 33 / 100 = 26.4, which
            // truncates to 26 px.
            var rect = new Rectangle(1, 1, (int)((pnl.Width-2) * Math.Round(capacity) / 100), pnl.Height-2);
            var pen = new Pen(SystemColors.ControlDark);
            var color = Colors.HighlightGreen;

            // The color follows the device's battery status rather than the percentage. Statuses
            // not listed keep the green default.
            switch (Program.SiComm.Device.BatteryRemainingStatus)
            {
                case BatteryHealthStatus.RemainingCapacity_33_percent_OK:
                    color = Colors.HighlightYellow;
                    break;

                case BatteryHealthStatus.RemainingCapacity_10_percent_needs_changing:
                    color = Colors.HighlightOrange;
                    break;
                
                case BatteryHealthStatus.RemainingCapacity_5_percent_critical:
                    color = Colors.HighlightRed;
                    break;
            }

            var brush = new System.Drawing.SolidBrush(color);
            // The border covers the whole panel minus 1 px, so its right and bottom edges stay
            // visible.
            e.Graphics.DrawRectangle(pen,0, 0, (pnl.Width - 1), (pnl.Height - 1));
            e.Graphics.FillRectangle(brush, rect);
        }

        private void mnuClearBackupMemory_Click(object sender, EventArgs e)
        {
            // Continues when the card backup view is shown or device commands are enabled, and
            // returns silently when neither holds.
            if(_readCardViewMode != ReadCardViewMode.ShowCardBackup && !_deviceCommandsEnabled) return;

            if (Program.SiComm == null || Program.SiComm.Device == null)
            {
                MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errCannotClearBackupMemory", "Please read the device settings before you try to clear the backup memory."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Unlike the baud-rate menu, this list also includes families 0x99, 0x9A, 0x9B and
            // 0x9D.
            switch (Program.SiComm.Device.Product.ProductFamily)
            {
                case (ProductFamily) 0x88:
                case (ProductFamily) 0x90:
                case (ProductFamily) 0x97:
                case (ProductFamily) 0x98:
                case (ProductFamily) 0x99:
                case (ProductFamily) 0x9A:
                case (ProductFamily) 0x9B:
                case (ProductFamily) 0x9D:
                case (ProductFamily) 0x9E:
                case (ProductFamily) 0x9F:
                    var serialNumber = Program.SiComm.Device.SerialNumber;
                    if(MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgClearBackupMemory", "This will clear the backup memory of the {0} device.\n Do you really want to continue?", serialNumber), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                        return;
                    Program.ProgressShowDialog(this, "");
                    // Opens the connection with the current target device, whereas the baud-rate
                    // change opens it with target 0.
                    if (!_openSiComm(_currentDevice, _currentTargetDevice, false))
                        return;
                    Program.SiComm.ClearBackupMemory();
                    // The storage-read flag is cleared and the cached punches and cards are
                    // replaced with empty lists, so later views do not show the erased data.
                    _currentDeviceStorageRead = false;

                    _backupMemoryPunches = new List<CardPunchData>();
                    _backupMemoryCards = new List<GaldavioCard>();
                    // Only the list that is currently visible is cleared. The card detail area is
                    // reset by passing null to _showCardDetails.
                    if (pnlConfigReadCards.Visible)
                    {
                        lstVwConfigReadCards.ClearObjects();
                        _showCardDetails(null, false);
                    }
                    else
                        lstVwConfigMemory.ClearObjects();
                    break;
                default:
                    MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgNoBackupMemoryAvailable", "The device does not have a backup memory or does not allow to clear its backup memory."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }
        }
    }
}
