/*
 * Sets up the main form's configuration controls for the connected device's product type and a
 * chosen operating mode. Each control is enabled, disabled or filled according to a flag matrix
 * looked up per product and mode, and according to the device's firmware version. The method first
 * branches on product type. GSM dongles, GSM units with Galnera, and SRR dongles get their own
 * control groups and return early. Station-type products go on to the shared code-number,
 * operating-time, signal, protocol and beacon settings. Device values are read from
 * Program.SiComm.Device, not from arguments, and the applySettingsToUi flag decides whether those
 * values overwrite what the user has in editable controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ionic.Zip;
using GaldaVio.Common;
using GaldaVio.Communication;
using Microsoft.WindowsAPICodePack.Dialogs;
namespace GaldaVio.ConfigPlus
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Besides the product and mode, this takes the firmware version used for the flip-display,
        /// switch-off and beacon-hint thresholds; the GSM and SRR gates read
        /// Device.FirmwareVersionValue instead. When applySettingsToUi is true, device values are
        /// copied into editable controls. When it is false, those controls keep the user's input,
        /// although disabled controls and several validity checks still read the device.
        /// </summary>
        private void _setAvailUiConfigItems(ProductType productType, OperatingMode modeToSelect, int firmwareVersion, bool applySettingsToUi = false)
        {
            // When the matrix lookup returns null, a default-constructed HwConfigFlagValidity is
            // used, so every later read of hwValidity works on an object.
            var hwValidity = HardwareConfigurationMatrix.Instance.GetHardwareConfigFlagsValidity(productType, modeToSelect) ?? new HwConfigFlagValidity();
            string _Msg = null;
            // Unknown mode skips this check. The prompt reports the failure, but the method does
            // not return, so the controls are still set up for the rejected mode.
            if (modeToSelect != OperatingMode.Unknown && hwValidity.ModeNotAllowed)
            {
                _Msg = Program.Localization.LoadStringResource("FormMain", "msgOperatingModeNotSupported", "The selected operating mode is not supported on the current device.");
                // The localized reason is inserted into the {0} placeholder of the
                // operation-failed text.
                Program.ProgressForm.PromptClose(Program.Localization.LoadStringResource("FormMain", "errOperationFailed", "The operation failed.\n\n{0}", _Msg), MessageBoxIcon.Hand, false);
            }

            // Switch-off starts disabled on every call, and only the product switch near the end
            // turns it back on, so any path that returns early leaves it disabled.
            btnConfigSwitchOff.Enabled = false;
            switch (productType)
            {
                // These station types need no product-specific controls and continue to the shared
                // setup after this switch.
                case ProductType.BasicStationV2:
                case ProductType.MediumStationV2UsbHid:
                case ProductType.ControlUnit:
                case ProductType.PointUnit:
                case ProductType.UplinkUnit:
                case ProductType.SIM:
                case ProductType.BeaconControlUnit:
                case ProductType.AirPlusAutoControlStation:
                case ProductType.ControlUnitPlus:
                case ProductType.SlimBCU:
                case ProductType.SIMplus:
                case ProductType.Air:
                case ProductType.GolfUnit:
                    {
                        break;
                    }

                // Each GSM dongle field is filled from the device, enabled only in expert mode and
                // compared with a fixed expected value. A mismatch turns the field red and clears
                // _gsmDnValid, which drives the warning at the end of this case; Apply is likewise
                // available only in expert mode.
                case ProductType.GsmDongle:
                    {
                        // special options, GSM Dongle only
                        btnConfigApply.Enabled = Program.ExpertMode;
                        // Starts true and is cleared by any of the six checks below; nothing sets
                        // it back to true.
                        bool _gsmDnValid = true;
                        // The PIN is cut to its first four characters before the check, so a
                        // device value of "00001" shows as "0000" and passes.
                        txtConfigGsmDnSimPin.Text = Program.SiComm.Device.GsmDnSimPin.Length <= 4 ? Program.SiComm.Device.GsmDnSimPin : Program.SiComm.Device.GsmDnSimPin.Substring(0, 4);
                        txtConfigGsmDnSimPin.Enabled = Program.ExpertMode;
                        if (txtConfigGsmDnSimPin.Text != @"0000")
                        {
                            _gsmDnValid = false;
                            txtConfigGsmDnSimPin.BackColor = Colors.HighlightRed;
                        }
                        else
                        {
                            txtConfigGsmDnSimPin.BackColor = SystemColors.Window;
                        }

                        // Hours are the floored total hours, so durations over a day do not wrap:
                        // 1 day 2 h 30 min gives TotalHours 26.5, shown as "26:30:00"; seconds are
                        // always written as 00.
                        if (applySettingsToUi)
                            txtConfigGsmDnOperatingTime.Text = string.Format("{0:00}:{1:00}:00", Math.Floor(Program.SiComm.Device.OperatingTime.TotalHours), Program.SiComm.Device.OperatingTime.Minutes);
                        txtConfigGsmDnOperatingTime.Enabled = Program.ExpertMode;
                        // The check uses the device's operating time, not the text box, so it
                        // still runs when applySettingsToUi is false and the text box holds older
                        // input; only exactly 96 hours passes.
                        if (Program.SiComm.Device.OperatingTime.TotalHours != 96d)
                        {
                            _gsmDnValid = false;
                            txtConfigGsmDnOperatingTime.BackColor = Colors.HighlightRed;
                        }
                        else
                        {
                            txtConfigGsmDnOperatingTime.BackColor = SystemColors.Window;
                        }

                        // Values of 43 characters or more keep only their first 43, and the
                        // comparison with the expected APN below runs on this truncated,
                        // lower-cased text.
                        txtConfigGsmDnProviderApn.Text = Program.SiComm.Device.GsmDnProviderApn.Length < 43 ? Program.SiComm.Device.GsmDnProviderApn : Program.SiComm.Device.GsmDnProviderApn.Substring(0, 43);
                        txtConfigGsmDnProviderApn.Enabled = Program.ExpertMode;
                        if (txtConfigGsmDnProviderApn.Text.ToLower() != "eseye.com")
                        {
                            _gsmDnValid = false;
                            txtConfigGsmDnProviderApn.BackColor = Colors.HighlightRed;
                        }
                        else
                        {
                            txtConfigGsmDnProviderApn.BackColor = SystemColors.Window;
                        }

                        txtConfigGsmDnProviderUser.Text = Program.SiComm.Device.GsmDnProviderApnUserName.Length < 43 ? Program.SiComm.Device.GsmDnProviderApnUserName : Program.SiComm.Device.GsmDnProviderApnUserName.Substring(0, 43);
                        txtConfigGsmDnProviderUser.Enabled = Program.ExpertMode;
                        // Lower-casing makes the user and password checks case-insensitive, so
                        // "User" or "PASS" also pass.
                        if (txtConfigGsmDnProviderUser.Text.ToLower() != "user")
                        {
                            _gsmDnValid = false;
                            txtConfigGsmDnProviderUser.BackColor = Colors.HighlightRed;
                        }
                        else
                        {
                            txtConfigGsmDnProviderUser.BackColor = SystemColors.Window;
                        }

                        txtConfigGsmDnProviderPassword.Text = Program.SiComm.Device.GsmDnProviderApnPassword.Length < 43 ? Program.SiComm.Device.GsmDnProviderApnPassword : Program.SiComm.Device.GsmDnProviderApnPassword.Substring(0, 43);
                        txtConfigGsmDnProviderPassword.Enabled = Program.ExpertMode;
                        if (txtConfigGsmDnProviderPassword.Text.ToLower() != "pass")
                        {
                            _gsmDnValid = false;
                            txtConfigGsmDnProviderPassword.BackColor = Colors.HighlightRed;
                        }
                        else
                        {
                            txtConfigGsmDnProviderPassword.BackColor = SystemColors.Window;
                        }

                        // Below firmware 98 the matrix flag is overridden to NotAllowed, which
                        // disables the checkbox whatever the matrix allows.
                        var _localFlagValidty = hwValidity.GsmDnModemEnable;
                        if (Program.SiComm.Device.FirmwareVersionValue < 98)
                        {
                            _localFlagValidty = FlagValues.NotAllowed;
                        }

                        switch (_localFlagValidty)
                        {
                            case FlagValues.CanBeModified:
                                {
                                    chkConfigGsmDnModemEnabled.Enabled = true;
                                    picConfigGsmDnModemEnabled.Visible = false;
                                    toolTipDisabled.SetToolTip(picConfigGsmDnModemEnabled, string.Empty);
                                    if (applySettingsToUi)
                                        chkConfigGsmDnModemEnabled.Checked = Program.SiComm.Device.GsmDnModemEnabled;
                                    break;
                                }

                            case FlagValues.NotAllowed:
                            case FlagValues.MustBeSet:
                            case FlagValues.MustNotBeSet:
                                {
                                    chkConfigGsmDnModemEnabled.Enabled = false;
                                    picConfigGsmDnModemEnabled.Visible = true;
                                    toolTipDisabled.SetToolTip(picConfigGsmDnModemEnabled, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                                    // The forced state comes from the matrix flag, not the
                                    // firmware-adjusted one, so on firmware below 98 a MustBeSet
                                    // flag still shows checked while disabled.
                                    chkConfigGsmDnModemEnabled.CheckState = hwValidity.GsmDnModemEnable == FlagValues.MustBeSet ? CheckState.Checked : CheckState.Unchecked;
                                    break;
                                }
                        }

                        // Enabling needs both the flag and expert mode. Applying this after the
                        // switch keeps the switch cases free of the mode check; for example,
                        // CanBeModified outside expert mode ends disabled, with the info picture
                        // hidden.
                        chkConfigGsmDnModemEnabled.Enabled = chkConfigGsmDnModemEnabled.Enabled && Program.ExpertMode;
                        // Validity is judged on the device's stored flag, not on the checkbox, so
                        // ticking the box does not clear the red highlight.
                        if (!Program.SiComm.Device.GsmDnModemEnabled)
                        {
                            _gsmDnValid = false;
                            chkConfigGsmDnModemEnabled.BackColor = Colors.HighlightRed;
                        }
                        else
                        {
                            chkConfigGsmDnModemEnabled.BackColor = SystemColors.Window;
                        }

                        // Same firmware gate at 98 as for the modem flag.
                        _localFlagValidty = hwValidity.GsmDnHandshakeMode;
                        if (Program.SiComm.Device.FirmwareVersionValue < 98)
                        {
                            _localFlagValidty = FlagValues.NotAllowed;
                        }

                        switch (_localFlagValidty)
                        {
                            case FlagValues.CanBeModified:
                                {
                                    cmbConfigGsmDnHandshake.Enabled = true;
                                    picConfigGsmDnHandshake.Visible = false;
                                    toolTipDisabled.SetToolTip(picConfigGsmDnHandshake, string.Empty);
                                    // Index 1 is used for handshake mode 1 and index 0 for any
                                    // other value; the item-count guard avoids an out-of-range
                                    // SelectedIndex when the list is not yet populated.
                                    if (applySettingsToUi && cmbConfigGsmDnHandshake.Items.Count >= 2)
                                    {
                                        cmbConfigGsmDnHandshake.SelectedIndex = Program.SiComm.Device.GsmDnHandshakeMode == 1 ? 1 : 0;
                                    }

                                    break;
                                }

                            case FlagValues.NotAllowed:
                            case FlagValues.MustBeSet:
                            case FlagValues.MustNotBeSet:
                                {
                                    cmbConfigGsmDnHandshake.Enabled = false;
                                    picConfigGsmDnHandshake.Visible = true;
                                    toolTipDisabled.SetToolTip(picConfigGsmDnHandshake, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                                    // Unlike the checkbox, the disabled combo still mirrors the
                                    // device value, and does so even when applySettingsToUi is
                                    // false.
                                    if (cmbConfigGsmDnHandshake.Items.Count >= 2)
                                        cmbConfigGsmDnHandshake.SelectedIndex = Program.SiComm.Device.GsmDnHandshakeMode == 1 ? 1 : 0;
                                    break;
                                }
                        }

                        cmbConfigGsmDnHandshake.Enabled = cmbConfigGsmDnHandshake.Enabled && Program.ExpertMode;
                        // Only handshake mode 1 counts as valid.
                        if (Program.SiComm.Device.GsmDnHandshakeMode != 1)
                        {
                            _gsmDnValid = false;
                            cmbConfigGsmDnHandshake.BackColor = Colors.HighlightRed;
                        }
                        else
                        {
                            cmbConfigGsmDnHandshake.BackColor = SystemColors.Window;
                        }

                        // The warning appears once per call when any checked field deviates, so
                        // every call for a custom-configured dongle shows it again.
                        if (!_gsmDnValid)
                            MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgWarnGsmDnCustomConfig", "Warning: This device uses a custom configuration. Please check the red highlighted items for correctness.\n\nIf you are unsure, use the factory reset feature to reset this device to its default values."), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        // Returning here skips the code-number, operating-time and general
                        // options, and leaves the switch-off button disabled from the start of the
                        // method.
                        return;
                    }

                // GSM units and Galnera share one control group. Apart from the modem flag, these
                // fields are not checked against expected values, and no enabling or expert-mode
                // gating is done.
                case ProductType.GsmUnit:
                case ProductType.Galnera:
                    {
                        // special options, GSM Unit and Galnera only
                        txtGalneraSimPin.Text = string.IsNullOrEmpty(Program.SiComm.Device.GalneraConfiguration.SimPin) ? string.Empty : Program.SiComm.Device.GalneraConfiguration.SimPin.Length <= 4 ? Program.SiComm.Device.GalneraConfiguration.SimPin : Program.SiComm.Device.GalneraConfiguration.SimPin.Substring(0, 4);
                        txtGalneraProviderApn.Text = string.IsNullOrEmpty(Program.SiComm.Device.GalneraConfiguration.ProviderApn) ? string.Empty : Program.SiComm.Device.GalneraConfiguration.ProviderApn.Length < 43 ? Program.SiComm.Device.GalneraConfiguration.ProviderApn : Program.SiComm.Device.GalneraConfiguration.ProviderApn.Substring(0, 43);
                        txtGalneraUsername.Text = string.IsNullOrEmpty(Program.SiComm.Device.GalneraConfiguration.ProviderApnUserName) ? string.Empty : Program.SiComm.Device.GalneraConfiguration.ProviderApnUserName.Length < 43 ? Program.SiComm.Device.GalneraConfiguration.ProviderApnUserName : Program.SiComm.Device.GalneraConfiguration.ProviderApnUserName.Substring(0, 43);
                        txtGalneraPassword.Text = string.IsNullOrEmpty(Program.SiComm.Device.GalneraConfiguration.ProviderApnPassword) ? string.Empty : Program.SiComm.Device.GalneraConfiguration.ProviderApnPassword.Length < 43 ? Program.SiComm.Device.GalneraConfiguration.ProviderApnPassword : Program.SiComm.Device.GalneraConfiguration.ProviderApnPassword.Substring(0, 43);
                        chkGalneraModemEnabled.Checked = Program.SiComm.Device.GalneraConfiguration.ModemEnabled;
                        // A disabled modem is highlighted red. These Galnera fields are always
                        // filled from the device, whatever applySettingsToUi says.
                        chkGalneraModemEnabled.BackColor = !Program.SiComm.Device.GalneraConfiguration.ModemEnabled ? Colors.HighlightRed : SystemColors.Window;
                        // This path sets neither Apply nor any flag-driven control, so their state
                        // is whatever an earlier call left.
                        return;
                    }

                // SRR dongles have three combos: channel, protocol and telegram mode. The channel
                // combo has no firmware gate; its index is 1 for the 2465 channel and 0 for every
                // other channel.
                case ProductType.SRR:
                    {
                        // special options, SRR only
                        switch (hwValidity.SimSrrRadioFrequency)
                        {
                            case FlagValues.CanBeModified:
                                {
                                    cmbConfigSrrChannel.Enabled = true;
                                    picConfigSrrChannel.Visible = false;
                                    toolTipDisabled.SetToolTip(picConfigSrrChannel, string.Empty);
                                    if (applySettingsToUi && cmbConfigSrrChannel.Items.Count >= 2)
                                        cmbConfigSrrChannel.SelectedIndex = Program.SiComm.Device.SimSrrChannel == SimSrrFrequencyChannels.Frequency2465 ? 1 : 0;
                                    break;
                                }

                            case FlagValues.NotAllowed:
                            case FlagValues.MustBeSet:
                            case FlagValues.MustNotBeSet:
                                {
                                    cmbConfigSrrChannel.Enabled = false;
                                    picConfigSrrChannel.Visible = true;
                                    toolTipDisabled.SetToolTip(picConfigSrrChannel, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                                    // In the disabled case the channel still mirrors the device,
                                    // whether or not applySettingsToUi is set.
                                    if (cmbConfigSrrChannel.Items.Count >= 2)
                                        cmbConfigSrrChannel.SelectedIndex = Program.SiComm.Device.SimSrrChannel == SimSrrFrequencyChannels.Frequency2465 ? 1 : 0;
                                    break;
                                }
                        }

                        var _localFlagValidty = hwValidity.SimSrrModifiedD3;
                        // Below firmware 312 the protocol option is forced to NotAllowed; the
                        // tooltip below passes 311 as the highest firmware without it.
                        if (Program.SiComm.Device.FirmwareVersionValue < 312)
                        {
                            _localFlagValidty = FlagValues.NotAllowed;
                        }

                        switch (_localFlagValidty)
                        {
                            case FlagValues.CanBeModified:
                                {
                                    cmbConfigSrrProtocol.Enabled = true;
                                    picConfigSrrProtocol.Visible = false;
                                    toolTipDisabled.SetToolTip(picConfigSrrProtocol, string.Empty);
                                    if (applySettingsToUi && cmbConfigSrrProtocol.Items.Count >= 2)
                                    {
                                        // Protocol value 1 maps to index 1, and anything else maps
                                        // to 0.
                                        cmbConfigSrrProtocol.SelectedIndex = Program.SiComm.Device.SimSrrUseModD3Protocol == 1 ? 1 : 0;
                                    }

                                    break;
                                }

                            case FlagValues.NotAllowed:
                            case FlagValues.MustBeSet:
                            case FlagValues.MustNotBeSet:
                                {
                                    cmbConfigSrrProtocol.Enabled = false;
                                    picConfigSrrProtocol.Visible = true;
                                    toolTipDisabled.SetToolTip(picConfigSrrProtocol, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicableMinFirmware", "This settings is not applicable or cannot be changed (requires firmware newer than {0}).", "311"));
                                    if (cmbConfigSrrProtocol.Items.Count >= 2)
                                        cmbConfigSrrProtocol.SelectedIndex = 1;
                                    break;
                                }
                        }

                        // Any handshake mode other than 1 triggers this warning on every call. The
                        // dialog text is fixed English, not loaded through the localization
                        // resources.
                        if (Program.SiComm.Device.SimSrrHandshakeMode != 1)
                        {
                            MessageBox.Show(@"The handshake mode of the SRR dongle is 'Handshake - Software flow control' which is no longer supported. The handshake mode will be set to default 'Autosend' mode when you apply changes.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        _localFlagValidty = hwValidity.SimSrrTelegramMode;
                        // Telegram mode is gated at firmware 450, with 449 shown in the tooltip as
                        // the last firmware without it; the disabled case again forces index 1.
                        if (Program.SiComm.Device.FirmwareVersionValue < 450)
                        {
                            _localFlagValidty = FlagValues.NotAllowed;
                        }

                        switch (_localFlagValidty)
                        {
                            case FlagValues.CanBeModified:
                                {
                                    cmbConfigSrrTelegram.Enabled = true;
                                    picConfigSrrTelegram.Visible = false;
                                    toolTipDisabled.SetToolTip(picConfigSrrTelegram, string.Empty);
                                    if (applySettingsToUi && cmbConfigSrrTelegram.Items.Count >= 2)
                                    {
                                        cmbConfigSrrTelegram.SelectedIndex = Program.SiComm.Device.SimSrrTelegramMode == 1 ? 1 : 0;
                                    }

                                    break;
                                }

                            case FlagValues.NotAllowed:
                            case FlagValues.MustBeSet:
                            case FlagValues.MustNotBeSet:
                                {
                                    cmbConfigSrrTelegram.Enabled = false;
                                    picConfigSrrTelegram.Visible = true;
                                    toolTipDisabled.SetToolTip(picConfigSrrTelegram, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicableMinFirmware", "This settings is not applicable or cannot be changed (requires firmware newer than {0}).", "449"));
                                    if (cmbConfigSrrTelegram.Items.Count >= 2)
                                        cmbConfigSrrTelegram.SelectedIndex = 1;
                                    break;
                                }
                        }

                        // SRR dongles also skip all shared station settings and leave Apply
                        // untouched.
                        return;
                    }

                // Any other product type returns with only the switch-off button disabled and, for
                // a rejected mode, the failure prompt shown.
                default:
                    {
                        return;
                    }
            }

            // Only the station types in the first case of the switch above reach this point. GSM,
            // Galnera and SRR devices have already returned.
            btnConfigApply.Enabled = true;
            // The range is set before the value so the device code number can be tested against
            // it. NumericUpDown pulls its current Value into a new range, so the shown value may
            // change here even when nothing is applied.
            udConfigCodeNumber.Minimum = hwValidity.MinimumCodeNumber;
            udConfigCodeNumber.Maximum = hwValidity.MaximumCodeNumber;
            // The device value is copied only when it lies inside the range and the mode is not a
            // SIAC one. Example: with a range of 1 to 255, a device code number of 300 is not
            // copied, and the control keeps its clamped value.
            if (applySettingsToUi && udConfigCodeNumber.Minimum <= Program.SiComm.Device.CodeNumber && udConfigCodeNumber.Maximum >= Program.SiComm.Device.CodeNumber && modeToSelect != OperatingMode.SiacFunctions && modeToSelect != OperatingMode.SiacSpecialFunction)
                udConfigCodeNumber.Value = Program.SiComm.Device.CodeNumber;
            switch (productType)
            {
                // This station's operating time is fixed at one hour and can be neither edited nor
                // reset to the default.
                case ProductType.AirPlusAutoControlStation:
                    {
                        this.txtConfigOperatingTime.Text = "01:00:00";
                        this.txtConfigOperatingTime.Enabled = false;
                        this.lnkLblConfigOpTimeDefault.Enabled = false;
                        break;
                    }

                default:
                    {
                        this.txtConfigOperatingTime.Enabled = true;
                        this.lnkLblConfigOpTimeDefault.Enabled = true;
                        if (applySettingsToUi)
                            this.txtConfigOperatingTime.Text = string.Format("{0:00}:{1:00}:00", Math.Floor(Program.SiComm.Device.OperatingTime.TotalHours), Program.SiComm.Device.OperatingTime.Minutes);
                        break;
                    }
            }

            // operating modes
            switch (modeToSelect)
            {
                // SIAC modes lock the code number and its increment option. The hint label is
                // brought to the front so it sits above the disabled control and carries the
                // tooltip.
                case OperatingMode.SiacSpecialFunction:
                case OperatingMode.SiacFunctions:
                    {
                        udConfigCodeNumber.Enabled = false;
                        chkConfigIncrementCodeNumber.Enabled = false;
                        lblConfigCodeNoHint.Visible = true;
                        lblConfigCodeNoHint.BringToFront();
                        toolTipDisabled.SetToolTip(lblConfigCodeNoHint, Program.Localization.LoadStringResource("FormMain", "msgNoCodeNoSiacSpecial", "The code number cannot be changed for SIAC special function operating modes."));
                        break;
                    }

                // Beacon slave modes pin the code number to 300. Maximum is assigned before Value
                // because NumericUpDown throws on a Value above its Maximum, and the range taken
                // from the matrix could end below 300.
                case OperatingMode.BeaconSlaveStationControl:
                    {
                        udConfigCodeNumber.Enabled = false;
                        lblConfigCodeNoHint.Visible = true;
                        lblConfigCodeNoHint.BringToFront();
                        udConfigCodeNumber.Maximum = 300;
                        udConfigCodeNumber.Value = 300;
                        toolTipDisabled.SetToolTip(lblConfigCodeNoHint, Program.Localization.LoadStringResource("FormMain", "msgNoCodeNoBeaconSlave", "The code number cannot be changed for beacon slave operating modes."));
                        break;
                    }

                // Every other mode unlocks the code number and its increment option, and hides
                // both the hint label and the info picture.
                default:
                    {
                        lblConfigCodeNoHint.Visible = false;
                        udConfigCodeNumber.Enabled = true;
                        chkConfigIncrementCodeNumber.Enabled = true;
                        picConfigCodeNumber.Visible = false;
                        toolTipDisabled.SetToolTip(picConfigCodeNumber, string.Empty);
                        break;
                    }
            }

            // general options
            chkConfigOpticalFeedback.Enabled = false;
            picConfigOpticalFeedback.Visible = true;
            toolTipDisabled.SetToolTip(picConfigOpticalFeedback, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
            // Flip display starts disabled with the not-applicable tooltip and stays that way
            // unless the firmware check below enables it.
            chkConfigFlipDisplay.Enabled = false;
            picConfigFlipDisplay.Visible = true;
            toolTipDisabled.SetToolTip(picConfigFlipDisplay, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
            chkConfigAcousticalFeedback.Enabled = false;
            picConfigAcousticalFeedback.Visible = true;
            toolTipDisabled.SetToolTip(picConfigAcousticalFeedback, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
            // Optical and acoustic feedback end up enabled for every product that reaches this
            // code, with the info pictures hidden and the tooltips cleared.
            chkConfigOpticalFeedback.Enabled = true;
            picConfigOpticalFeedback.Visible = false;
            toolTipDisabled.SetToolTip(picConfigOpticalFeedback, string.Empty);
            chkConfigAcousticalFeedback.Enabled = true;
            picConfigAcousticalFeedback.Visible = false;
            toolTipDisabled.SetToolTip(picConfigAcousticalFeedback, string.Empty);
            // These checkboxes take the device's signal mask whether or not applySettingsToUi is
            // set, so user edits to them are replaced on each call.
            chkConfigOpticalFeedback.Checked = Program.SiComm.Device.SignalMaskFlags.OpticalSignal;
            chkConfigAcousticalFeedback.Checked = Program.SiComm.Device.SignalMaskFlags.AcousticSignal;
            // This gate uses the firmwareVersion argument, while the GSM and SRR gates above read
            // the device's own firmware value. Below 700 the flip display stays disabled and keeps
            // its current check.
            if (firmwareVersion >= 700)
            {
                chkConfigFlipDisplay.Enabled = true;
                picConfigFlipDisplay.Visible = false;
                toolTipDisabled.SetToolTip(picConfigFlipDisplay, string.Empty);
                chkConfigFlipDisplay.Checked = Program.SiComm.Device.SignalMaskFlags.FlipDisplay;
            }

            // In the non-modifiable case the legacy-protocol box keeps its current check state,
            // unlike the flag groups below, which clear it.
            switch (hwValidity.ExtendedProtocol)
            {
                case FlagValues.CanBeModified:
                    {
                        chkConfigLegacyProtocol.Enabled = true;
                        picConfigLegacyProtocol.Visible = false;
                        toolTipDisabled.SetToolTip(picConfigLegacyProtocol, string.Empty);
                        if (applySettingsToUi)
                            chkConfigLegacyProtocol.Checked = Program.SiComm.Device.LegacyProtocolMode;
                        break;
                    }

                case FlagValues.NotAllowed:
                case FlagValues.MustBeSet:
                case FlagValues.MustNotBeSet:
                    {
                        chkConfigLegacyProtocol.Enabled = false;
                        picConfigLegacyProtocol.Visible = true;
                        toolTipDisabled.SetToolTip(picConfigLegacyProtocol, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                        break;
                    }
            }

            // All three non-modifiable values leave the autosend box unchecked. Only CanBeModified
            // combined with applySettingsToUi copies the device value.
            switch (hwValidity.AutoSend)
            {
                case FlagValues.CanBeModified:
                    {
                        chkConfigAutosend.Enabled = true;
                        picConfigAutosend.Visible = false;
                        toolTipDisabled.SetToolTip(picConfigAutosend, string.Empty);
                        if (applySettingsToUi)
                            chkConfigAutosend.Checked = Program.SiComm.Device.AutoSendMode;
                        break;
                    }

                case FlagValues.NotAllowed:
                case FlagValues.MustBeSet:
                case FlagValues.MustNotBeSet:
                    {
                        chkConfigAutosend.Enabled = false;
                        picConfigAutosend.Visible = true;
                        toolTipDisabled.SetToolTip(picConfigAutosend, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                        chkConfigAutosend.CheckState = CheckState.Unchecked;
                        break;
                    }
            }

            // Card 6 with 192 records follows the same pattern: enabled and filled when
            // modifiable, otherwise disabled and unchecked.
            switch (hwValidity.Card6With192Records)
            {
                case FlagValues.CanBeModified:
                    {
                        chkConfigCard6Ext.Enabled = true;
                        picConfigCard6Ext.Visible = false;
                        toolTipDisabled.SetToolTip(picConfigCard6Ext, string.Empty);
                        if (applySettingsToUi)
                            chkConfigCard6Ext.Checked = Program.SiComm.Device.Card6With192Records;
                        break;
                    }

                case FlagValues.NotAllowed:
                case FlagValues.MustBeSet:
                case FlagValues.MustNotBeSet:
                    {
                        chkConfigCard6Ext.Enabled = false;
                        picConfigCard6Ext.Visible = true;
                        toolTipDisabled.SetToolTip(picConfigCard6Ext, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                        chkConfigCard6Ext.CheckState = CheckState.Unchecked;
                        break;
                    }
            }

            // Sprint mode follows the same enable-or-clear pattern.
            switch (hwValidity.SprintMode)
            {
                case FlagValues.CanBeModified:
                    {
                        chkConfigSprint.Enabled = true;
                        picConfigSprint.Visible = false;
                        toolTipDisabled.SetToolTip(picConfigSprint, string.Empty);
                        if (applySettingsToUi)
                            chkConfigSprint.Checked = Program.SiComm.Device.SprintMode;
                        break;
                    }

                case FlagValues.NotAllowed:
                case FlagValues.MustBeSet:
                case FlagValues.MustNotBeSet:
                    {
                        chkConfigSprint.Enabled = false;
                        picConfigSprint.Visible = true;
                        toolTipDisabled.SetToolTip(picConfigSprint, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                        chkConfigSprint.CheckState = CheckState.Unchecked;
                        break;
                    }
            }

            // Stop-if-backup-full follows the same enable-or-clear pattern.
            switch (hwValidity.StopIfBackupFull)
            {
                case FlagValues.CanBeModified:
                    {
                        chkConfigStopFullBck.Enabled = true;
                        picConfigStopFullBck.Visible = false;
                        toolTipDisabled.SetToolTip(picConfigStopFullBck, string.Empty);
                        if (applySettingsToUi)
                            chkConfigStopFullBck.Checked = Program.SiComm.Device.StopIfBackupFull;
                        break;
                    }

                case FlagValues.NotAllowed:
                case FlagValues.MustBeSet:
                case FlagValues.MustNotBeSet:
                    {
                        chkConfigStopFullBck.Enabled = false;
                        picConfigStopFullBck.Visible = true;
                        toolTipDisabled.SetToolTip(picConfigStopFullBck, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                        chkConfigStopFullBck.CheckState = CheckState.Unchecked;
                        break;
                    }
            }

            // Decides whether the beacon radio and timing combos are evaluated; it stays true for
            // every product type not listed in the first case below.
            bool _useNotApplicableTooltip = true;
            switch (productType)
            {
                // For these stations switch-off is always enabled, and firmware below 585 turns
                // off the beacon flag handling. Example: firmware 580 shows the hint label
                // instead, while 600 evaluates the combos.
                case ProductType.BasicStationV2:
                case ProductType.MediumStationV2UsbHid:
                case ProductType.ControlUnit:
                case ProductType.PointUnit:
                case ProductType.UplinkUnit:
                case ProductType.BeaconControlUnit:
                case ProductType.AirPlusAutoControlStation:
                case ProductType.ControlUnitPlus:
                case ProductType.SlimBCU:
                case ProductType.Air:
                    {
                        btnConfigSwitchOff.Enabled = true;
                        _useNotApplicableTooltip = firmwareVersion >= 585;
                        break;
                    }

                // These types get switch-off only from firmware 700 on, and they always evaluate
                // the beacon combos.
                case ProductType.SIM:
                case ProductType.SIMplus:
                case ProductType.GolfUnit:
                    {
                        if (firmwareVersion >= 700)
                        {
                            btnConfigSwitchOff.Enabled = true;
                        }

                        break;
                    }

                case ProductType.GsmDongle:
                    {
                        btnConfigSwitchOff.Enabled = true;
                        break;
                    }
            }

            // When false, the radio and timing combos are not touched at all and keep whatever
            // state they had; the hint label is shown only when settings are being applied.
            if (!_useNotApplicableTooltip)
            {
                if (applySettingsToUi)
                {
                    lblConfigBcFlagsHint.Visible = true;
                    lblConfigBcFlagsHint.BringToFront();
                }
            }
            else
            {
                // The hint label is hidden only when applying settings; otherwise its visibility
                // is left as it was.
                if (applySettingsToUi)
                {
                    lblConfigBcFlagsHint.Visible = false;
                }

                // The radio mode combo changes only when all three send flags agree. All
                // NotAllowed disables it at index 0, and all CanBeModified enables it; any mix, or
                // MustBeSet and MustNotBeSet values, leaves the combo unchanged.
                switch (hwValidity.SrRadioSendAll)
                {
                    case FlagValues.NotAllowed:
                        {
                            if (hwValidity.SrRadioSendUnsent == FlagValues.NotAllowed && hwValidity.SrRadioSendLast == FlagValues.NotAllowed)
                            {
                                cmbConfigBcRadioMode.Enabled = false;
                                if (cmbConfigBcRadioMode.Items.Count >= 1)
                                    cmbConfigBcRadioMode.SelectedIndex = 0;
                                picConfigBcRadioMode.Visible = true;
                                toolTipDisabled.SetToolTip(picConfigBcRadioMode, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                            }

                            break;
                        }

                    case FlagValues.CanBeModified:
                        {
                            if (hwValidity.SrRadioSendUnsent == FlagValues.CanBeModified && hwValidity.SrRadioSendLast == FlagValues.CanBeModified)
                            {
                                cmbConfigBcRadioMode.Enabled = true;
                                picConfigBcRadioMode.Visible = false;
                                toolTipDisabled.SetToolTip(picConfigBcRadioMode, string.Empty);
                                // Four items are needed because the device mode maps to indexes 0
                                // to 3: All to 1, Last to 2, Unsent to 3 and anything else to 0.
                                if (applySettingsToUi && cmbConfigBcRadioMode.Items.Count >= 4)
                                {
                                    switch (Program.SiComm.Device.SrRadioFlags)
                                    {
                                        case AirPlusRadioMode.All:
                                            {
                                                cmbConfigBcRadioMode.SelectedIndex = 1;
                                                break;
                                            }

                                        case AirPlusRadioMode.Unsent:
                                            {
                                                cmbConfigBcRadioMode.SelectedIndex = 3;
                                                break;
                                            }

                                        case AirPlusRadioMode.Last:
                                            {
                                                cmbConfigBcRadioMode.SelectedIndex = 2;
                                                break;
                                            }

                                        default:
                                            {
                                                cmbConfigBcRadioMode.SelectedIndex = 0;
                                                break;
                                            }
                                    }
                                }
                            }

                            break;
                        }
                }

                // AirPlus30 selects index 0 and every other timing mode selects index 1; a
                // disabled combo is forced to index 0 whatever the device holds.
                switch (hwValidity.AirPlusTimingMode)
                {
                    case FlagValues.CanBeModified:
                        {
                            cmbConfigBeaconMode.Enabled = true;
                            picConfigBcTimingMode.Visible = false;
                            toolTipDisabled.SetToolTip(picConfigBcTimingMode, string.Empty);
                            if (applySettingsToUi && cmbConfigBeaconMode.Items.Count >= 2)
                            {
                                cmbConfigBeaconMode.SelectedIndex = Program.SiComm.Device.BeaconModeFlags == BeaconTimingMode.AirPlus30 ? 0 : 1;
                            }

                            break;
                        }

                    case FlagValues.NotAllowed:
                    case FlagValues.MustBeSet:
                    case FlagValues.MustNotBeSet:
                        {
                            cmbConfigBeaconMode.Enabled = false;
                            picConfigBcTimingMode.Visible = true;
                            toolTipDisabled.SetToolTip(picConfigBcTimingMode, Program.Localization.LoadStringResource("FormMain", "msgSettingNotApplicable", "This settings is not applicable or cannot be changed."));
                            if (cmbConfigBeaconMode.Items.Count >= 1)
                                cmbConfigBeaconMode.SelectedIndex = 0;
                            break;
                        }
                }
            }
        }
    }
}
