/*
 * Event handlers for the main form's configuration panels. Each handler checks its preconditions,
 * such as a selected device connection, an existing Program.SiComm with a read Device, or
 * _deviceCommandsEnabled. It then either updates form controls and Program.Settings or passes work
 * to shared form methods like _readDevice, _writeDevice, _readMemory, _openSiComm and
 * _closeSiComm. The handlers share form state: _currentDevice and _currentTargetDevice choose the
 * connection, _triggerPunches feeds the punch list that a timer redraws, and _readCards holds the
 * read cards. Card configuration runs from the UI text boxes through _getSiCardPersonalDataFromUi,
 * which fills and validates a CardPersonalData, into _siCardConfigure, which either only stores
 * _currentCardSettings or also sends it through Program.SiComm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Timers;
using System.Globalization;
using Ionic.Zip;
using YAXLib;
using BrightIdeasSoftware;
using Microsoft.WindowsAPICodePack.Taskbar;
using GaldaVio.ConfigPlus.Properties;
using GaldaVio.Common;
using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
    public partial class FormMain : Form
    {
        #region FWI
        /// <summary>
        /// Event handling for factory reset button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuDeviceFactoryReset_Click(object sender, EventArgs e)
        {
            // The selected device connection is checked first, so a missing selection gets its own
            // warning before the check for a read device.
            if (_currentDevice == null)
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."),
                    Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The device must already have been read. Program.SiComm.Device supplies the product
            // family that the switch below branches on, and _deviceCommandsEnabled gates every
            // device command. If any of the three is missing, the same warning is shown and
            // nothing is sent.
            if (Program.SiComm == null || Program.SiComm.Device == null || !_deviceCommandsEnabled)
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource("FormMain", "msgCannotResetDevice", "Cannot reset the device. Please read the device before you try to reset it."),
                    Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // All three supported reset paths show this same confirmation text. The default
            // branch, which refuses the reset, never asks.
            string strQuestion = Program.Localization.LoadStringResource("FormMain", "msgFactoryResetConfirmation", "This will reset the device to the factory default and CLEAR the backup memory. Continue?");
            // Three reset paths exist. FWI families get a device-side factory reset command, the
            // BASE4G and GALNERA families are reset by filling form fields and writing the
            // configuration, and every other family is refused.
            switch (Program.SiComm.Device.Product.ProductFamily)
            {
                // FW Bolt, BCW, BSM7, BSM8, BSF8, BSM9
                case ProductFamily.FWI_Bolt:
                case ProductFamily.FWI_BCW:
                case ProductFamily.FWI_BSF8:
                case ProductFamily.FWI_BSM7:
                case ProductFamily.FWI_BSM8:
                case ProductFamily.FWI_BSM8_BLA:
                case ProductFamily.FWI_BSM9:
                case ProductFamily.FWI_BSM9_UNS:
                case ProductFamily.FWI_BSFG:
                    // Answering No leaves the device untouched. Only Yes goes on to the progress
                    // dialog and the reset command.
                    if (MessageBox.Show(strQuestion, Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return;
                    }
                    // The progress dialog is shown before _openSiComm runs, so it is visible while
                    // the connection opens. If opening fails, the handler returns before the reset
                    // command.
                    Program.ProgressShowDialog(this, "");
                    if (_openSiComm(_currentDevice, _currentTargetDevice) == false)
                    {
                        return;
                    }
                    // The reset is one command on Program.SiComm. Its result is not checked in
                    // this handler.
                    Program.SiComm.SetFactoryDefaults();
                    break;

                case ProductFamily.GaldaVio_BASE4G:
                    if (MessageBox.Show(strQuestion, Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return;
                    }
                    // Here the reset means filling the BASE4G fields with default values. They
                    // only reach the device through the _writeDevice call that follows, so the
                    // fields must be set before the write. The operating time matches the default
                    // offered by lnkLblConfigGsmDnOpTimeDefault_LinkClicked.
                    txtConfigGsmDnSimPin.Text = "0000";
                    txtConfigGsmDnOperatingTime.Text = "96:00:00";
                    txtConfigGsmDnProviderApn.Text = "eseye.com";
                    txtConfigGsmDnProviderUser.Text = "USER";
                    txtConfigGsmDnProviderPassword.Text = "PASS";
                    chkConfigGsmDnModemEnabled.Checked = true;
                    cmbConfigGsmDnHandshake.SelectedIndex = 1;      // mode 'auto'
                    // This path uses the parameterless _writeDevice. The GALNERA path passes
                    // Action.NotSet and true instead.
                    _writeDevice();
                    break;

                case ProductFamily.GaldaVio_BASE_GALNERA:
                case ProductFamily.GaldaVio_BASE_GALNERA_UNS:
                    if (MessageBox.Show(strQuestion, Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return;
                    }
                    // The GALNERA reset sets APN and SIM PIN and clears username and password to
                    // empty strings before writing.
                    txtGalneraProviderApn.Text = "internet.telia.iot";
                    txtGalneraSimPin.Text = "0000";
                    txtGalneraUsername.Text = "";
                    txtGalneraPassword.Text = "";
                    // The GALNERA fields are written with Action.NotSet and true. What the second
                    // argument changes is decided inside _writeDevice.
                    _writeDevice(Action.NotSet, true);
                    break;

                // Any product family not listed above only gets a warning. Nothing is sent and no
                // fields are changed.
                default:
                    MessageBox.Show(
                        Program.Localization.LoadStringResource("FormMain", "msgFactoryResetNotAllowed", "The device does not allow to be reset to factory settings."),
                        Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }
        }
        #endregion

        #region VIEW PUNCHES
        /// <summary>
        /// Event handling for click on punch listview clear button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewPunchClear_Click(object sender, EventArgs e)
        {
            // The default button is No (Button2), so pressing Enter on the prompt keeps the list.
            if (MessageBox.Show(
                Program.Localization.LoadStringResource("FormMain", "msgClearListQuestion", "Do you really want to clear the list?"),
                Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return;
            }

            // The field gets a new empty list rather than being cleared in place.
            // _showTriggerPunch is then called so the display is refreshed against it.
            _triggerPunches = new List<CardPunchData>();
            _showTriggerPunch();
        }

        /// <summary>
        /// Event handling for click on punch listview export button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewPunchExport_Click(object sender, EventArgs e)
        {
            // Without a read device the serial part is empty, and the proposed file name becomes
            // control_.csv.
            string strSerialNumber = (Program.SiComm.Device != null) ? Program.SiComm.Device.SerialNumber : string.Empty;

            // The Downloads folder is only the fallback. A non-empty ExportLastPath from settings
            // takes its place. Example: with ExportLastPath D:\Exports and serial 123456, the
            // proposed file is D:\Exports\control_123456.csv.
            string strPath = KnownFolders.GetPath(KnownFolder.Downloads, false);
            if (!string.IsNullOrEmpty(Program.Settings.ExportLastPath))
            {
                strPath = Program.Settings.ExportLastPath;
            }
            strPath = Path.Combine(strPath, "control_" + strSerialNumber + ".csv");

            // _exportToCsvFile receives the proposed path together with the punch list view whose
            // rows it exports.
            _exportToCsvFile(strPath, lstVwViewPunch);
        }

        /// <summary>
        /// Event handling for click on punch listview print button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewPunchPrint_Click(object sender, EventArgs e)
        {
            // With a read device, the title is built from _currentDevice's family and serial, such
            // as "View punch of {family} #{serial}". Otherwise the plain "View punch" text is
            // used.
            string strTitle = (Program.SiComm.Device != null) 
                ? Program.Localization.LoadStringResource("FormMain", "msgViewPunchDialog", @"View punch of {0} #{1}", _currentDevice.DeviceFamily, _currentDevice.DeviceSerial)
                : Program.Localization.LoadStringResource("FormMain", "btnViewPunches", "View punch");
            // The print form receives the punch list view itself and is shown modally, so the main
            // form waits until it closes.
            FormPrintListView frmPrint = new FormPrintListView(this.lstVwViewPunch, strTitle);
            frmPrint.ShowDialog();
        }
        #endregion

        #region READ CARDS
        /// <summary>
        /// Event handling for clicking on 'Card read detail panel' button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfigReadCardsDetailPanel_CheckStateChanged(object sender, EventArgs e)
        {
            // The detail pane is collapsed whenever the button is unchecked, and the same state is
            // saved to Program.Settings.CardReadShowDetailsPanel.
            splitConfigReadCard.Panel2Collapsed = !btnConfigReadCardsDetailPanel.Checked;
            Program.Settings.CardReadShowDetailsPanel = btnConfigReadCardsDetailPanel.Checked;
        }

        /// <summary>
        /// The menu check state is saved to settings and immediately switches the default tooltip
        /// component on or off.
        /// </summary>
        private void mnuHelpShowQuickTips_Click(object sender, EventArgs e)
        {
            Program.Settings.ShowQuickTips = mnuHelpShowQuickTips.Checked;
            toolTipDefault.Active = Program.Settings.ShowQuickTips;
        }

        /// <summary>
        /// Remove a single selected card from list.
        /// </summary>
        private void mnuReadCardsDeleteCard_Click(object sender, EventArgs e)
        {
            // Cards shown from the device's card backup cannot be deleted from the list. Deletion
            // only works in the other view modes.
            if (_readCardViewMode == ReadCardViewMode.ShowCardBackup)
            {
                return;
            }

            // Both a selected index and a selected object are required. The cast below expects the
            // selected object to be a GaldavioCard.
            if ((lstVwConfigReadCards.SelectedIndex < 0) || (lstVwConfigReadCards.SelectedObject == null))
            {
                return;
            }
            GaldavioCard card = (GaldavioCard) lstVwConfigReadCards.SelectedObject;

            // The prompt shows the card's Siid and defaults to No.
            if (MessageBox.Show(
                    Program.Localization.LoadStringResource("FormMain", "msgDeleteCardFromList", @"Do you want to delete card #{0} from the list?", card.Siid),
                    Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return;
            }
            // The card is removed from _readCards. _addCardReadout is then called with a null card
            // and false, which is how this handler updates the view after the removal.
            _readCards.Remove(card);
            _addCardReadout(null, false);
        }

        /// <summary>
        /// Event handling for double click on the control log file path label.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblProtocolFile_DoubleClick(object sender, EventArgs e)
        {
            // Helper.FindTarget receives the device log file path stored in settings, not the
            // label's text.
            Helper.FindTarget(Program.Settings.CurrentDeviceLogFilePath);
        }

        /// <summary>
        /// Event handling for switching display sub-seconds of card backup / card times.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfigReadAllowSubSeconds_CheckedChanged(object sender, EventArgs e)
        {
            // Without a communication object the toggle is forced back to unchecked with the off
            // icon, and nothing is stored. Setting CheckState raises CheckedChanged again. That
            // second call lands in this same branch and ends there, because the state is already
            // unchecked.
            if (Program.SiComm == null)
            {
                btnConfigReadAllowSubSeconds.CheckState = CheckState.Unchecked;
                btnConfigReadAllowSubSeconds.Image = Resources.stopwatch0_32px;
                return;
            }

            // The flag goes to the live connection and to the settings together, and the stopwatch
            // icon follows the checked state.
            Program.SiComm.AllowCardReadSubSeconds = btnConfigReadAllowSubSeconds.Checked;
            Program.Settings.CardReadAllowSubseconds = btnConfigReadAllowSubSeconds.Checked;
            btnConfigReadAllowSubSeconds.Image = (btnConfigReadAllowSubSeconds.Checked) ? Resources.stopwatch1_32px : Resources.stopwatch0_32px;
        }
        #endregion

        #region CONFIG FIRMWARE
        /// <summary>
        /// Event handling for clicking on firmware update button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFirmware_Click(object sender, EventArgs e)
        {
            // The click is ignored while the firmware view is already active. Otherwise the
            // connection is closed before _readDevice starts with the FirmwareUpdate action.
            if (btnViewFirmware.Checked)
            {
                return;
            }
            _closeSiComm();
            _readDevice(_currentTargetDevice, Action.FirmwareUpdate);
        }

        /// <summary>
        /// Trigger firmware release check.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lnkLblFirmwareCheckUpdate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Runs the same handler as the firmware update menu item, with this form as sender.
            // lnkLblFirmwareDownload_LinkClicked does the same.
            mnuCheckUpdatesFw_Click(this, new EventArgs());
        }

        /// <summary>
        /// Event handling for clicking on show release notes link.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lnkLblFirmwareShowReleaseNotes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The URL stays empty when no firmware information is loaded. A missing FirmwareInfo
            // and an empty RecentChangeLogUrl therefore lead to the same warning.
            string strUrl = string.Empty;
            if (Program.FirmwareInfo != null)
            {
                strUrl = Program.FirmwareInfo.RecentChangeLogUrl;
            }

            if (string.IsNullOrEmpty(strUrl))
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource("FormMain", "msgNoReleaseNotesAvailable", "Sorry, there is no release notes available for the selected firmware version."),
                    Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Helper.ShellExecuteEx(strUrl);
        }
        #endregion

        #region TIMERS
        /// <summary>
        /// The timer stops itself first, so each start gives exactly one refresh. The refresh
        /// rebinds the whole punch list, switches on extra columns when the newest punch has a
        /// known operating mode, and scrolls to the last row.
        /// </summary>
        private void tmrRefreshViewPunchList_Tick(object sender, EventArgs e)
        {
            tmrRefreshViewPunchList.Stop();
            if (_triggerPunches == null)
            {
                return;
            }

            // For an empty list, lastTrigger is a new CardPunchData. Otherwise it is the last
            // element in list order. lastTrigger can only be null if that element itself is null.
            CardPunchData lastTrigger = new CardPunchData();
            if (_triggerPunches.Count > 0)
            {
                lastTrigger = _triggerPunches[_triggerPunches.Count - 1];
            }

            // BeginUpdate and EndUpdate wrap the rebind and the column changes, so the list view
            // redraws once per tick.
            lstVwViewPunch.BeginUpdate();
            lstVwViewPunch.SetObjects(_triggerPunches);

            // We change available columns depending on last trigger's operating mode
            if ((lastTrigger != null) && (lastTrigger.OperatingMode != OperatingMode.Unknown))
            {
                // This handler only ever switches these columns on and never hides them. Once a
                // punch with a known mode has been shown, later refreshes keep the extra columns.
                hdrViewPunchBattLow.IsVisible = true;
                hdrViewPunchBeaconMode.IsVisible = true;
                hdrViewPunchCardFull.IsVisible = true;
                hdrViewPunchGateMode.IsVisible = true;
                hdrViewPunchOpMode.IsVisible = true;
                hdrViewPunchRadio.IsVisible = true;
                hdrViewPunchSiacCount.IsVisible = true;
                hdrViewPunchSiacNo.IsVisible = true;
                hdrViewPunchRssi.IsVisible = true;
                // RebuildColumns applies the IsVisible changes to the ObjectListView. Without it,
                // the new visibility would not appear.
                lstVwViewPunch.RebuildColumns();
                lstVwViewPunch.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            }
            
            // Columns are also resized to header width when the row count modulo 100 equals 1,
            // that is at 1, 101, 201 rows. Widths are refreshed as the list grows without resizing
            // on every tick.
            if ((lstVwViewPunch.Items.Count % 100) == 1)
            {
                lstVwViewPunch.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            }
            lstVwViewPunch.EndUpdate();

            if ((lastTrigger == null) || (lstVwViewPunch.Items.Count == 0))
            {
                return;
            }

            // The last row is selected and scrolled into view, so after each refresh that gets
            // this far the newest punch is visible.
            lstVwViewPunch.SelectedIndex = lstVwViewPunch.Items.Count - 1;
            lstVwViewPunch.SelectedItem.EnsureVisible();
        }
        #endregion

        #region Firmware
        /// <summary>
        /// Event handling for clicking firmware install start.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfigFirmwareStart_Click(object sender, EventArgs e)
        {
            // Index 0 of the version combo counts as no firmware chosen. The combo is dropped open
            // to point at the missing choice.
            if (cmbFirmwareInstallVersion.SelectedIndex == 0)
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource("FormMain", "msgSelectFirmwareToLoad", "Please select a firmware to be loaded."),
                    Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbFirmwareInstallVersion.DroppedDown = true;
                return;
            }
            // Unlike btnFirmware_Click, no connection is closed here. _readDevice runs directly
            // with the current target and StartBootFirmware.
            _readDevice(_currentTargetDevice, Action.StartBootFirmware);
        }

        /// <summary>
        /// Event handling for clicking install source folder browse link.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lnkLblFirmwareBrowseDirectory_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The folder dialog starts at the path currently in the text box. Any result that is
            // not an existing directory ends the handler with nothing changed.
            string strPath = Program.BrowseForFolderPath(
                Program.Localization.LoadStringResource("FormMain", "msgFirmwareSourceDirectory", "Select root of your desired firmware directory."),
                txtFirmwareInstallDirectory.Text);
            
            if (!Directory.Exists(strPath))
            {
                return;
            }

            // Correct path if folder was selected
            for (int i = 0; i < 10; i++)    // failsafe used with max. 10 superfolders
            {
                // While the last path segment is "0x" followed by exactly four hex digits, the
                // path moves up to its parent, for at most ten steps. Example: C:\fw\0x1A2B
                // becomes C:\fw, and C:\fw\0x1A2B\0x0003 also becomes C:\fw after two steps.
                if (!Regex.IsMatch(Path.GetFileNameWithoutExtension(strPath), "^0x[0-9A-Fa-f]{4}$"))
                {
                    break;
                }
                strPath = Path.GetDirectoryName(strPath);
            }

            // Choosing a folder also switches installation to directory mode and saves the folder
            // to settings before the firmware information is refreshed.
            chkFirmwareInstallFromDirectory.Checked = true;
            txtFirmwareInstallDirectory.Text = strPath;
            Program.Settings.FwUpdateSourceDirectory = strPath;

            _showFirmwareUpdateInformation();
        }

        /// <summary>
        /// The overlays are re-centred on every size change of the main form.
        /// </summary>
        private void FormMain_SizeChanged(object sender, EventArgs e)
        {
            _centerOverlays();
        }

        /// <summary>
        /// Event handling for link "Update or download this firmware".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lnkLblFirmwareDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            mnuCheckUpdatesFw_Click(this, new EventArgs());
        }
        #endregion

        #region CONFIG ADVANCED
        /// <summary>
        /// Event handling for clicking the clear memory flag label.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblConfigAdvancedFlags_Click(object sender, EventArgs e)
        {
            // The panel's Tag holds the current flag state as text, and a missing or unparsable
            // Tag counts as 0. The click toggles the value: 1 becomes 0 and any other value
            // becomes 1. Example: Tag "1" passes false, while a null Tag or "2" passes true to
            // _changeConfigAdvancedFlagState.
            int iFlags = 0;

            if (pnlConfigAdvancedFlags.Tag != null)
            {
                int.TryParse(pnlConfigAdvancedFlags.Tag.ToString(), out iFlags);
            }

            iFlags = (iFlags == 1) ? 0 : 1;
            _changeConfigAdvancedFlagState(iFlags == 1);
        }
        #endregion

        #region FW UPDATER ACTION
        /// <summary>
        /// Event handling for clicking on 'use firmware source directory' option.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkFirmwareInstallFromDirectory_Click(object sender, EventArgs e)
        {
            // The check state is not saved here, unlike the browse link, which also stores
            // FwUpdateSourceDirectory. The firmware information is only refreshed.
            _showFirmwareUpdateInformation();
        }
        #endregion

        #region CONFIG CARD CONFIG
        /// <summary>
        /// Event handling for changing checked state of the auto card config button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkConfigCardAutoApply_CheckedChanged(object sender, EventArgs e)
        {
            // Auto apply needs something to apply. With neither feedback nor personal data
            // checked, it is unchecked again. That assignment raises this handler again with auto
            // apply off before the current call continues.
            if ((chkConfigCardFeedback.Checked == false) && (chkConfigCardPersonalData.Checked == false))
            {
                chkConfigCardAutoApply.Checked = false;
            }

            // If auto config is enabled we cannot config manually
            if (chkConfigCardAutoApply.Checked)
            {
                chkConfigCardAutoRead.Checked = false;
            }

            // The checkbox rules above run even without a connection. Panel states and SiComm
            // settings below need Program.SiComm.
            if (Program.SiComm == null)
            {
                return;
            }

            pnlConfigCardEdit.Enabled = !chkConfigCardAutoApply.Checked;
            btnConfigCardRead.Enabled = !chkConfigCardAutoApply.Checked;
            // Manual apply is possible only while a card is present and auto apply is off.
            btnConfigCardApply.Enabled = ( Program.SiComm.IsSiCardPresent && !chkConfigCardAutoApply.Checked );

            if (chkConfigCardAutoApply.Checked)
            {
                _siCardConfigure(true, false);       // check all enable states hard - do not trust button enable status
                // _siCardConfigure(true, false) only builds _currentCardSettings. That same object
                // becomes SiComm's CardConfigSettings, and AutoApplyOnCardIn is set on it. If
                // validation fails, the object has Unknown feedback and no personal data.
                Program.SiComm.CardConfigSettings = _currentCardSettings;
                Program.SiComm.CardConfigSettings.AutoApplyOnCardIn = true;
            }
            else
            {
                // Turning auto apply off keeps the existing card settings and only clears the
                // flag. A settings object is created first if none exists.
                if (Program.SiComm.CardConfigSettings == null)
                {
                    Program.SiComm.CardConfigSettings = new CardConfigSettings();
                }
                Program.SiComm.CardConfigSettings.AutoApplyOnCardIn = false;
            }
            // The single beep after a complete config read is used only in manual mode. The read
            // mode is basic card data when auto read or auto apply is on, and the full card backup
            // otherwise.
            Program.SiComm.DoSingleBeepWhenCardConfigReadComplete = !chkConfigCardAutoApply.Checked;
            Program.SiComm.CardsReadMode = (chkConfigCardAutoRead.Checked || chkConfigCardAutoApply.Checked) ? CardsReadMode.OnlyBasicCardData : CardsReadMode.OnlyFullCardBackup;
        }

        /// <summary>
        /// Read personal data from UI fields, check content
        /// </summary>
        private PersonalDataValidationResult _getSiCardPersonalDataFromUi(CardType cardType, out CardPersonalData personalData, out SiCardCharacterSet characterSet)
        {
            personalData = new CardPersonalData();
            characterSet = SiCardCharacterSet.Unknown;
            PersonalDataValidationResult retVal = PersonalDataValidationResult.Ok;

            // Each field is copied, trimmed, only when CardPersonalData.FieldIsSupported reports
            // it for the card type. Unsupported fields keep whatever the new CardPersonalData
            // holds.
            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.City))
            {
                personalData.City = txtConfigCardCity.Text.Trim();
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Club))
            {
                personalData.Club = txtConfigCardClub.Text.Trim();
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Country))
            {
                personalData.Country = txtConfigCardNat.Text.Trim();
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.DateOfBirth))
            {
                personalData.DateOfBirth = txtConfigCardDoB.Text.Trim();
                DateTime parsedDate;
                // The date of birth is parsed with the current UI culture. On success it is
                // rewritten as yyyyMMdd, so 3/7/1990 under en-US becomes 19900307. Text that does
                // not parse goes to ValidatePersonalData as typed.
                if (DateTime.TryParse(personalData.DateOfBirth, CultureInfo.CurrentUICulture, DateTimeStyles.None, out parsedDate))
                {
                    personalData.DateOfBirth = $"{parsedDate.Year:0000}{parsedDate.Month:00}{parsedDate.Day:00}";
                }
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Email))
            {
                personalData.Email = txtConfigCardMail.Text.Trim();
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.FirstName))
            {
                // With the first-name-is-Siid option, the literal text %%<siid>%% is stored
                // instead of the typed first name.
                personalData.FirstName = (chkConfigCardFirstNameIsSiid.Checked) ? "%%<siid>%%" : txtConfigCardFirstName.Text.Trim();
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.LastName))
            {
                personalData.LastName = txtConfigCardLastName.Text.Trim();
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Sex))
            {
                personalData.Sex = txtConfigCardSex.Text.Trim();
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Street))
            {
                personalData.Street = txtConfigCardAddress.Text.Trim();
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.TelephoneNo))
            {
                personalData.Phone = txtConfigCardPhone.Text.Trim();
            }

            if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.ZipCode))
            {
                personalData.ZipCode = txtConfigCardZipCode.Text.Trim();
            }

            // Validate
            txtConfigCardCity.BackColor = System.Drawing.SystemColors.Window;
            // All eleven text boxes are reset to the window colour before validation, so a
            // highlight from an earlier run does not remain.
            txtConfigCardClub.BackColor = System.Drawing.SystemColors.Window;
            txtConfigCardNat.BackColor = System.Drawing.SystemColors.Window;
            txtConfigCardDoB.BackColor = System.Drawing.SystemColors.Window;
            txtConfigCardMail.BackColor = System.Drawing.SystemColors.Window;
            txtConfigCardFirstName.BackColor = System.Drawing.SystemColors.Window;
            txtConfigCardLastName.BackColor = System.Drawing.SystemColors.Window;
            txtConfigCardSex.BackColor = System.Drawing.SystemColors.Window;
            txtConfigCardAddress.BackColor = System.Drawing.SystemColors.Window;
            txtConfigCardPhone.BackColor = System.Drawing.SystemColors.Window;
            txtConfigCardZipCode.BackColor = System.Drawing.SystemColors.Window;

            // Charset index 1 selects UTF-8. Any other index, including no selection, gives
            // extended ASCII, so characterSet is never Unknown after this point.
            if (cmbConfigCardsCharset.SelectedIndex == 1)
            {
                characterSet = SiCardCharacterSet.Utf8;
            }
            else
            {
                characterSet = SiCardCharacterSet.ExtAscii;
            }

            // ValidatePersonalData returns one result and also reports the encoded byte length and
            // the card's maximum. Both numbers are used only in the capacity message.
            retVal = CardPersonalData.ValidatePersonalData(cardType, personalData, characterSet, out int byteLength, out int maxByteLength);

            // bXorError marks the per-field limit results, which share one message after the
            // switch. The two card-wide results show their own message directly. Because the
            // validator returns a single result, at most one text box is highlighted per call.
            bool bXorError = false;
            switch (retVal)
            {
                case PersonalDataValidationResult.CardTypeNotSupported:
                    MessageBox.Show(
                        Program.Localization.LoadStringResource("FormMain", "msgCardTypeDoesNotSupportPersonalData", "The card type does not support personal data."),
                        Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                case PersonalDataValidationResult.ExceedPageOrCardCapacity:
                    // The message ends with the used and allowed bytes, for example "(130 / 128)".
                    MessageBox.Show($"{Program.Localization.LoadStringResource("FormMain", "msgPersonalDataTooLong", "The personal data exceeds the maximum length for the current card.")} ({byteLength} / {maxByteLength})",
                        Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                case PersonalDataValidationResult.LimitCityExceeded:
                    txtConfigCardCity.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitClubExceeded:
                    txtConfigCardClub.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitCountryExceeded:
                    txtConfigCardNat.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitDateOfBirthExceeded:
                    txtConfigCardDoB.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitEmailExceeded:
                    txtConfigCardMail.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitFirstNameExceeded:
                    txtConfigCardFirstName.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitLastNameExceeded:
                    txtConfigCardLastName.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitSexExceeded:
                    txtConfigCardSex.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitStreetExceeded:
                    txtConfigCardAddress.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitTelephoneExceeded:
                    txtConfigCardPhone.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;

                case PersonalDataValidationResult.LimitZipCodeExceeded:
                    txtConfigCardZipCode.BackColor = Colors.HighlightRedLight;
                    bXorError = true;
                    break;
            }
            if (bXorError)
            {
                MessageBox.Show(
                       Program.Localization.LoadStringResource("FormMain", "msgPersonalDataTooLongTextBoxes", "The personal data exceeds the maximum length for the current card.\nPlease check the highlighted text boxes."),
                       Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // The result is returned in every case, after any message has already been shown here.
            // _siCardConfigure stops on anything other than Ok.
            return retVal;
        }

        /// <summary>
        /// Get data from UI. Check content of texts
        /// <param name="dontCheckEnableStatus">Normally button click checks if function is enabled. A timer needs to check all data anyway</param>
        /// <param name="doExecute">true=execute settings, false=just store them to _currentCardSettings</param>
        /// </summary>
        private void _siCardConfigure(bool dontCheckEnableStatus = false, bool doExecute = true)
        {
            // Without a communication object, nothing is built and _currentCardSettings keeps its
            // previous value.
            if (Program.SiComm == null)
            {
                return;
            }
            // A new settings object replaces the old one at once, with Unknown feedback, no
            // personal data and Unknown charset. Any section that is disabled, unchecked or fails
            // validation leaves those defaults in _currentCardSettings.
            _currentCardSettings = new CardConfigSettings()
            {
                FeedbackSignal = FeedbackSignal.Unknown,
                PersonalData = null,
                CharacterSet = SiCardCharacterSet.Unknown
            };

            // Normally the checkbox must be enabled. dontCheckEnableStatus skips that test, so the
            // checked state is used even while the checkbox reports disabled.
            if (chkConfigCardPersonalData.Enabled || dontCheckEnableStatus)
            {
                if (chkConfigCardPersonalData.Checked)
                {
                    CardPersonalData personalData = null;
                    SiCardCharacterSet characterSet = SiCardCharacterSet.Unknown;
                    if (chkConfigCardAutoApply.Checked)     // assume SIMain
                    {
                        if (_getSiCardPersonalDataFromUi(CardType.SiMain, out personalData, out characterSet) != PersonalDataValidationResult.Ok)
                        {
                            // A validation failure ends the whole configuration. Feedback is not
                            // evaluated and nothing is sent, even when doExecute is true.
                            return;
                        }
                    }
                    else
                    {
                        // In manual mode, the card type comes from the Siid of the card currently
                        // known to Program.SiComm.
                        if (_getSiCardPersonalDataFromUi(Helper.GetCardTypeFromSiid(Program.SiComm.CurrentSiid), out personalData, out characterSet) != PersonalDataValidationResult.Ok)
                        {
                            return;
                        }
                    }

                    _currentCardSettings.PersonalData = personalData;
                    _currentCardSettings.CharacterSet = characterSet;
                }
            }

            if (chkConfigCardFeedback.Enabled || dontCheckEnableStatus)
            {
                if (chkConfigCardFeedback.Checked)
                {
                    // Feedback setting
                    switch (cmbConfigCardFeedback.SelectedIndex)
                    {
                        // The combo order is 0 long beep, 1 short beep, 2 vibration, 3 disable
                        // all. Index 1, no selection (-1) or any other value falls to the default,
                        // which also forces the combo to index 1.
                        case 0:
                            _currentCardSettings.FeedbackSignal = FeedbackSignal.LongBeep;
                            break;
                        case 2:
                            _currentCardSettings.FeedbackSignal = FeedbackSignal.Vibration;
                            break;
                        case 3:
                            _currentCardSettings.FeedbackSignal = FeedbackSignal.DisableAll;
                            break;
                        default:
                            cmbConfigCardFeedback.SelectedIndex = 1;
                            _currentCardSettings.FeedbackSignal = FeedbackSignal.ShortBeep;
                            break;
                    }
                }
            }

            // Only generate, do not execute
            if (!doExecute)
            {
                return;
            }

            // The apply button is disabled and _manualApplyCardConfig is set before the settings
            // are sent. This method does not re-enable the button.
            btnConfigCardApply.Enabled = false;
            _manualApplyCardConfig = true;
            Program.SiComm.SetSiCardPersonalDataAndFeedback(_currentCardSettings);
        }

        /// <summary>
        /// Event handling for clicking on card configuration apply.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfigCardsApply_Click(object sender, EventArgs e)
        {
            _siCardConfigure();
        }
        #endregion

        #region CLOCK TAB
        /// <summary>
        /// Event handling for clock tab read button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClockGetTime_Click(object sender, EventArgs e)
        {
            // _followUpAction is set before the call, so it is already Action.Clock when
            // _getDeviceTime runs. The set button below does the same.
            _followUpAction = Action.Clock;
            _getDeviceTime(_currentTargetDevice);
        }

        /// <summary>
        /// Event handling for clock tab set button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClockSetTime_Click(object sender, EventArgs e)
        {
            _followUpAction = Action.Clock;
            _setDeviceTime(_currentTargetDevice);
        }
        #endregion

        #region CONFIG DEVICE
        /// <summary>
        /// Event handling for device tab context menu click to request battery info.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuDeviceNewBattery_Click(object sender, EventArgs e)
        {
            // Battery commands exist only in service mode. Otherwise the click does nothing and
            // shows no message.
            if (!Program.ServiceMode)       // No Service mode, no new battery status
            {
                return;
            }
            _readDevice(_currentTargetDevice, Action.NewDeviceBattery);
        }

        /// <summary>
        /// Event handling for menu line "Query SIAC battery"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuSiacNewBattery_Click(object sender, EventArgs e)
        {
            if (!Program.ServiceMode)       // No Service mode, no new battery status
            {
                return;
            }
            // Ignored while the card configuration view is active. Otherwise the connection is
            // closed and _currentTargetDevice is set to AutoDetect before the read, and it stays
            // AutoDetect afterwards.
            if (btnViewConfigCards.Checked)
            {
                return;
            }
            _closeSiComm();
            _currentTargetDevice = TargetDevice.AutoDetect;
            _readDevice(_currentTargetDevice, Action.NewSiacBattery);
        }

        /// <summary>
        /// Event handling for clicking on SIAC battery change date button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSiacBatterySet_Click(object sender, EventArgs e)
        {
            if (Program.SiComm == null)
            {
                return;
            }

            // The button is disabled before the date is sent, and this handler does not re-enable
            // it.
            btnSiacBatterySet.Enabled = false;
            Program.SiComm.SetNewCardBatteryDate(dtSiacBatteryNewDate.Value);
        }

        /// <summary>
        /// Switch off device context menu event handling.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuSwitchOffDevice_Click(object sender, EventArgs e)
        {
            // This is the same precondition as the factory reset: the device must have been read
            // and device commands must be enabled.
            if (Program.SiComm == null || Program.SiComm.Device == null || !_deviceCommandsEnabled)
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource("FormMain", "msgCannotSwitchOffDevice", "Cannot switch off the device. Please read the device before you try to switch it off."),
                    Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The progress dialog appears first and the connection opens next. A failed open
            // returns without the switch-off command.
            Program.ProgressShowDialog(this, "");
            if (_openSiComm(_currentDevice, _currentTargetDevice) == false)
            {
                return;
            }
            Program.SiComm.SwitchOffDevice();
        }

        /// <summary>
        /// Event handling for control station settings "switch off" toggle button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfigSwitchOff_CheckStateChanged(object sender, EventArgs e)
        {
            // The toggle only records the setting and swaps the icon. Nothing is sent to the
            // device here.
            Program.Settings.SwitchDeviceOffAfterWrite = btnConfigSwitchOff.Checked;
            btnConfigSwitchOff.Image = (btnConfigSwitchOff.Checked) ? Resources.station_switchoff1_32px : Resources.station_switchoff0_32px;
        }

        #endregion

        #region CONFIG
        /// <summary>
        /// Event handling for clicking on "Re-read card backup" button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfigReadCardsReRead_Click(object sender, EventArgs e)
        {
            // The re-read goes straight to _readMemory with the current target, without closing
            // the connection first.
            _readMemory(_currentTargetDevice);
        }
        #endregion

        // Everything else
        #region EVERYTHING ELSE
        /// <summary>
        /// reset dialog preferences for all dialogs
        /// </summary>
        private void mnuShowAllQueryDialogs_Click(object sender, EventArgs e)
        {
            // The question uses OK and Cancel, and Cancel leaves all preferences as they are.
            if( MessageBox.Show(
                Program.Localization.LoadStringResource("FormMain", "msgResetAllDialogPreferences", "This will reset all dialog preferences. Do you want to continue?"),
                Program.ProductName,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
            {
                return;
            }

            // Both the in-memory MessageMask and the stored settings mask are set to zero. This
            // clears every stored "do not ask again" bit, so suppressed questions such as the
            // default operating time prompt are asked again.
            ApplicationSettings settings = Program.Settings;
            int newValue = 0;
            MessageMask.Value = (MessageBoxMask)newValue;
            settings.MessageMask = (MessageBoxMask)newValue;
        }

        private void mnuCardReadPerformance_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Not available.", Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnConfigCards_Click(object sender, EventArgs e)
        {
            // This follows the same pattern as the SIAC battery handler. The click is ignored when
            // the card view is already active. Otherwise the connection is closed, the target is
            // set to AutoDetect, and the device is read with ConfigCards.
            if (btnViewConfigCards.Checked)
            {
                return;
            }
            _closeSiComm();
            _currentTargetDevice = TargetDevice.AutoDetect;
            _readDevice(_currentTargetDevice, Action.ConfigCards);
        }

        #endregion

        /// <summary>
        /// Requires a read device. The offered default is fixed at 96:00:00 here for every device
        /// family.
        /// </summary>
        private void lnkLblConfigGsmDnOpTimeDefault_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (Program.SiComm == null || Program.SiComm.Device == null)
            {
                return;
            }
            string strOperatingTime = "96:00:00";

            // When the SetDefaultOpTimeQuestion bit is set in MessageMask, the question is skipped
            // and the default is applied directly.
            if( !MessageMask.IsSet(MessageBoxMask.SetDefaultOpTimeQuestion) )
            {
                if(
                    MsgBoxEx.Show(
                        this,
                        out bool boolCancelled,
                        Program.Localization.LoadStringResource("FormMain", "msgUseDefaultOperatingTime", "Default operating time for this device is {0}.\nDo you want to use this value?", strOperatingTime),
                        Program.ProductName,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1,
                        true,
                        Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again")
                ) == DialogResult.No)
                {
                    return;
                }

                // boolCancelled comes back from MsgBoxEx, which was given the "Do not ask again"
                // text. When it is true, the SetDefaultOpTimeQuestion bit is set. Because No
                // returns earlier, the bit is only ever stored together with a Yes.
                if (boolCancelled) 
                {
                    MessageMask.SetValue(MessageBoxMask.SetDefaultOpTimeQuestion);
                }
            }

            txtConfigGsmDnOperatingTime.Text = strOperatingTime;
        }

        private void txtConfigGsmDnOperatingTime_Leave(object sender, EventArgs e)
        {
            // Without a masked text provider there is no display string to normalise, and the text
            // is left unchanged.
            if (txtConfigGsmDnOperatingTime.MaskedTextProvider == null)
            {
                return;
            }
            // The mask's display string is parsed by _parseTimeSpanFromTimeString, with 96 hours
            // passed as the fallback value.
            TimeSpan timeValue = this._parseTimeSpanFromTimeString(txtConfigGsmDnOperatingTime.MaskedTextProvider.ToDisplayString(), new TimeSpan(96, 0, 0));
            // Hours come from TotalHours rather than Hours, so values over 24 survive. Seconds are
            // always written as 00. Example: a parsed 100:30:15 is 4 days 4:30:15, TotalHours is
            // about 100.5, which floors to 100, so the text becomes 100:30:00.
            txtConfigGsmDnOperatingTime.Text = string.Format("{0:00}:{1:00}:00", Math.Floor(timeValue.TotalHours), timeValue.Minutes);
        }
    }
}
