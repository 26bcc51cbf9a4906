/*
 * Handles the events raised by the card-reader communication object Program.SiComm, plus the
 * window message loop, and turns each event into changes to the main form, the shared progress
 * dialog and the next read mode. Most handlers first re-invoke themselves on the UI thread, then
 * work on controls. A card moves through card-in, read-progress and read-completed (or write)
 * events and then card-out, and each step uses _readCardViewMode and the auto-read and auto-apply
 * check boxes to choose what SiComm reads next. Fields shared with the rest of the form, such as
 * _manualApplyCardConfig, _followUpAction, _newBatterySet and _writeDeviceConfig, carry state
 * between these handlers. Device-level events (backup reads, configuration, boot and firmware
 * progress, failures, state changes) report results through Program.ProgressForm and
 * _showDeviceConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.Communication.UsbDevice;

using BrightIdeasSoftware;

using YAXLib;

 // ReSharper disable CyclomaticComplexity
// ReSharper disable CheckNamespace
namespace GaldaVio.ConfigPlus
{
    partial class FormMain
    {
        #region 'siComm' members

        /// <summary>
        /// Sets _bigClockMustRecalc on restore or maximize system commands, then passes every
        /// message to _usbPort.ProcessWindowsMessage before the default processing. base.WndProc
        /// runs whatever the port writes into handled.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Win32 WM_SYSCOMMAND; the two constants on the next line are the restore and maximize
            // system command codes.
            const int wmSysCommand = 0x0112;
            const int scRestore = 0xF120, scMaximize = 0xF030;

            // WParam is compared for exact equality, so only these two commands set the flag.
            // Minimizing, moving or any other system command leaves it unchanged.
            if (m.Msg == wmSysCommand && (m.WParam == new IntPtr(scRestore) || m.WParam == new IntPtr(scMaximize)))
            {
                // trigger clock reload when the window is restored or maximized
                _bigClockMustRecalc = true;
            }

            bool handled = false;
            // Runs for every message, including the system commands above, before the base class
            // handles it.
            _usbPort.ProcessWindowsMessage(m.Msg, m.WParam, m.LParam, ref handled);

            base.WndProc(ref m);
        }

        /// <summary>
        /// Resets the card-related controls to their no-card state, then uses _readCardViewMode to
        /// choose the SiComm read mode for the next card.
        /// </summary>
        private void _siComm_SiCardOut(object sender, SiCardEventArgs e)
        {
            // SiComm can raise this event off the UI thread. Invoke runs this same handler
            // synchronously on the UI thread, and the return stops the body from also running on
            // the calling thread. The handlers below use the same pattern.
            if (this.InvokeRequired)
            {
                this.Invoke(new SiCardEventHandler(_siComm_SiCardOut), sender, e);
                return;
            }

            // Closes any progress dialog still open from reading or writing this card.
            Program.ProgressCloseDialog();

            // Restores the generic titles, replacing the SIID-specific texts that _siComm_SiCardIn
            // put in these labels.
            lblConfigCardSiid.Text = Program.Localization.LoadStringResource("FormMain", "lblConfigCardSiid", "Configure card:");
            lblSiacBatteryTitle.Text = Program.Localization.LoadStringResource("FormMain", "lblSiacBatteryTitle", "Battery install date:");

            // No card is present, so Apply, Set and Read are disabled. The two check boxes are
            // re-enabled because _siComm_SiCardIn may have disabled them for an unsupported card
            // type.
            txtSiacBatteryOldDate.Text = string.Empty;
            btnConfigCardApply.Enabled = false;
            btnSiacBatterySet.Enabled = false;
            btnConfigCardRead.Enabled = false;
            chkConfigCardFeedback.Enabled = true;
            chkConfigCardPersonalData.Enabled = true;

            // Any view mode not listed falls to default and leaves the SiComm read mode as it is.
            switch (_readCardViewMode)
            {
                default:
                    return;

                case ReadCardViewMode.NewSiacBattery:
                    // The battery view always reads both output and full card data and beeps once
                    // the configuration read is complete.
                    Program.SiComm.DoSingleBeepWhenCardConfigReadComplete = true;
                    Program.SiComm.CardsReadMode = CardsReadMode.ReadOutput | CardsReadMode.ReadCard;
                    return;

                case ReadCardViewMode.ConfigCard:
                    // The beep is suppressed only under auto-apply. Example: AutoRead on and
                    // AutoApply off gives ReadOutput | ReadCard with the beep; both off gives
                    // ReadOutput alone with the beep; AutoApply on gives ReadOutput | ReadCard
                    // without it.
                    Program.SiComm.DoSingleBeepWhenCardConfigReadComplete = !chkConfigCardAutoApply.Checked;
                    Program.SiComm.CardsReadMode = (chkConfigCardAutoRead.Checked || chkConfigCardAutoApply.Checked)
                        ? CardsReadMode.ReadOutput | CardsReadMode.ReadCard
                        : CardsReadMode.ReadOutput;

                    // Under auto-apply the shown card details and the list selection are kept, so
                    // the next card can be given the same configuration. Only the personal-data
                    // inputs are re-enabled.
                    if (chkConfigCardAutoApply.Checked)
                    {
                        _siCardResetConfigUi();
                        return;
                    }

                    // reset card details and unselect card, i.e. discard card
                    _showCardDetails(null, false);
                    _siCardResetConfigUi();
                    lstVwConfigReadCards.SelectedIndex = -1;
                    
                    return;

                // Only a full card read is requested in this view.
                case ReadCardViewMode.ReadCard:
                    // There's no way to disable card beep. The devices do beep uncontrollably!
                    Program.SiComm.CardsReadMode = CardsReadMode.ReadCard;
                    return;

                case ReadCardViewMode.ShowCardBackup:
                    // do not change CardReadMode, so we can continuue reading the card backup we came from
                    return;
            }
        }

        /// <summary>
        /// Re-enables each personal-data input that _siComm_SiCardIn disabled for an unsupported
        /// field and hides that field's Ns label. Inputs that are already enabled are left alone,
        /// along with their labels.
        /// </summary>
        private void _siCardResetConfigUi()
        {
            //config card UI changes

            //enable/disable personal data (config card)
            if (!txtConfigCardFirstName.Enabled)
            {
                // First name stays disabled while chkConfigCardFirstNameIsSiid is checked, because
                // in that case _siComm_SiCardIn fills it with the SIID instead of user input.
                txtConfigCardFirstName.Enabled = !chkConfigCardFirstNameIsSiid.Checked;

                lblConfigCardFirstNameNs.Visible = false;
            }
            if (!txtConfigCardLastName.Enabled)
            {
                txtConfigCardLastName.Enabled = true;
                lblConfigCardLastNameNs.Visible = false;
            }
            if (!txtConfigCardClub.Enabled)
            {
                txtConfigCardClub.Enabled = true;
                lblConfigCardClubNs.Visible = false;
            }
            if (!txtConfigCardDoB.Enabled)
            {
                txtConfigCardDoB.Enabled = true;
                lblConfigCardDobNs.Visible = false;
            }
            if (!txtConfigCardSex.Enabled)
            {
                txtConfigCardSex.Enabled = true;
                lblConfigCardSexNs.Visible = false;
            }
            if (!txtConfigCardMail.Enabled)
            {
                txtConfigCardMail.Enabled = true;
                lblConfigCardMailNs.Visible = false;
            }
            if (!txtConfigCardAddress.Enabled)
            {
                txtConfigCardAddress.Enabled = true;
                lblConfigCardAddressNs.Visible = false;
            }
            if (!txtConfigCardZipCode.Enabled)
            {
                txtConfigCardZipCode.Enabled = true;
                lblConfigCardZipCodeNs.Visible = false;
            }
            if (!txtConfigCardCity.Enabled)
            {
                txtConfigCardCity.Enabled = true;
                lblConfigCardCityNs.Visible = false;
            }
            if (!txtConfigCardNat.Enabled)
            {
                txtConfigCardNat.Enabled = true;
                lblConfigCardNatNs.Visible = false;
            }
            if (!txtConfigCardPhone.Enabled)
            {
                txtConfigCardPhone.Enabled = true;
                lblConfigCardPhoneNs.Visible = false;
            }
        }

        /// <summary>
        /// Puts the card's SIID into the titles, sets the Read and Apply buttons from the auto
        /// options, limits the Feedback and PersonalData options by card type, and enables each
        /// personal-data input only if CardPersonalData supports that field for the card type.
        /// </summary>
        private void _siComm_SiCardIn(object sender, SiCardEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SiCardEventHandler(_siComm_SiCardIn), sender, e);
                return;
            }

            lblConfigCardSiid.Text = Program.Localization.LoadStringResource("FormMain", "msgConfigCardTitle", "Feedback signal for SIID #{0}:", e.Card.Siid);
            lblSiacBatteryTitle.Text = Program.Localization.LoadStringResource("FormMain", "msgSiacBatteryTitle", "Battery install date for SIID #{0}:", e.Card.Siid);

            // With ReadOutput alone, the progress dialog is closed when the card is detected. In
            // modes that include ReadCard it stays open until _siComm_SiCardReadCompleted closes
            // it.
            if (Program.SiComm.CardsReadMode == CardsReadMode.ReadOutput)
            {
                Program.ProgressCloseDialog();
            }

            // Manual Read is offered only when auto-read is off.
            btnConfigCardRead.Enabled = !chkConfigCardAutoRead.Checked;
            // Apply needs at least one of Feedback or PersonalData selected, and is manual only
            // when auto-apply is off. Example: Feedback checked and AutoApply unchecked enables
            // Apply; with neither option checked it stays disabled whatever AutoApply says.
            if ((chkConfigCardFeedback.Checked || chkConfigCardPersonalData.Checked))
            {
                btnConfigCardApply.Enabled = !chkConfigCardAutoApply.Checked;
            }
            else
            {
                btnConfigCardApply.Enabled = false;
            }

            //config card UI changes
            if (!chkConfigCardAutoApply.Checked)
            {
                switch (e.Card.CardType)
                {
                    case CardType.pCard:
                    case CardType.pCard12:
                        chkConfigCardFeedback.Enabled = true;
                        break;

                    default:
                        chkConfigCardFeedback.Checked = false;
                        chkConfigCardFeedback.Enabled = false;
                        break;
                }

                if (e.Card.CardType == CardType.SiAC)
                {
                    chkConfigCardPersonalData.Checked = false;
                    chkConfigCardPersonalData.Enabled = false;
                }
                else
                {
                    chkConfigCardPersonalData.Enabled = true;
                }
            }

            //enable/disable personal data (config card)
            var pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.FirstName);
            txtConfigCardFirstName.Enabled = pdFieldSupp;
            lblConfigCardFirstNameNs.Visible = !pdFieldSupp;
            // When first name is supported and the SIID option is checked, the input is locked and
            // filled with the card's SIID. For a card type without first-name support the option
            // has no effect here.
            if (pdFieldSupp && chkConfigCardFirstNameIsSiid.Checked)
            {
                txtConfigCardFirstName.Enabled = false;
                txtConfigCardFirstName.Text = e.Card.Siid;
            }

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.FamilyName);
            txtConfigCardLastName.Enabled = pdFieldSupp;
            lblConfigCardLastNameNs.Visible = !pdFieldSupp;

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.Club);
            txtConfigCardClub.Enabled = pdFieldSupp;
            lblConfigCardClubNs.Visible = !pdFieldSupp;

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.Dob);
            txtConfigCardDoB.Enabled = pdFieldSupp;
            lblConfigCardDobNs.Visible = !pdFieldSupp;

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.Gender);
            txtConfigCardSex.Enabled = pdFieldSupp;
            lblConfigCardSexNs.Visible = !pdFieldSupp;

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.Email);
            txtConfigCardMail.Enabled = pdFieldSupp;
            lblConfigCardMailNs.Visible = !pdFieldSupp;

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.Street);
            txtConfigCardAddress.Enabled = pdFieldSupp;
            lblConfigCardAddressNs.Visible = !pdFieldSupp;

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.PostalCode);
            txtConfigCardZipCode.Enabled = pdFieldSupp;
            lblConfigCardZipCodeNs.Visible = !pdFieldSupp;

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.City);
            txtConfigCardCity.Enabled = pdFieldSupp;
            lblConfigCardCityNs.Visible = !pdFieldSupp;

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.CountryCode);
            txtConfigCardNat.Enabled = pdFieldSupp;
            lblConfigCardNatNs.Visible = !pdFieldSupp;

            pdFieldSupp = CardPersonalData.FieldIsSupported(e.Card.CardType, PersonalDataField.PhoneNumber);
            txtConfigCardPhone.Enabled = pdFieldSupp;
            lblConfigCardPhoneNs.Visible = !pdFieldSupp;
        }

        /// <summary>
        /// Handles a finished card read: reports a failure when no card came back, otherwise
        /// re-arms the read mode for the current view, adds the first card to the readouts, closes
        /// the progress dialog and flashes the window.
        /// </summary>
        private void _siComm_SiCardReadCompleted(object sender, GaldavioDataEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DataReadCompletedEventHandler(_siComm_SiCardReadCompleted), sender, e);
                return;
            }

            Console.WriteLine(@"_siComm_SiCardReadCompleted IN");

            // A result without cards is reported as a failed forwarding, both in the log and in
            // the progress dialog. Returning here also guards the e.Cards[0] accesses below.
            if (!e.HasCards)
            {
                Program.OnLogEvent("Could not read the card, forwarding failed.", LogLevel.Error);

                // The leading newline spaces the message inside the progress dialog's prompt.
                var s = "\n" + Program.Localization.LoadStringResource("FormMain", "errCardForwardingFailed", "Could not read the card, forwarding failed.");
                Program.ProgressForm.SetNormal(100);
                Program.ProgressForm.PromptClose(s, MessageBoxIcon.Error);
                return;
            }

            Console.WriteLine(@"_siComm_SiCardReadCompleted OUT");

            switch (_readCardViewMode)
            {
                case ReadCardViewMode.ConfigCard:
                    // Same read-mode selection as in _siComm_SiCardOut, so the next card is read
                    // the same way.
                    Program.SiComm.DoSingleBeepWhenCardConfigReadComplete = !chkConfigCardAutoApply.Checked;
                    Program.SiComm.CardsReadMode = (chkConfigCardAutoRead.Checked || chkConfigCardAutoApply.Checked)
                        ? CardsReadMode.ReadOutput | CardsReadMode.ReadCard
                        : CardsReadMode.ReadOutput;

                    // Auto-apply returns before the readout is added. For non-SiAC cards this
                    // handler does not close the progress dialog either; for SiAC cards it closes
                    // the dialog and asks SiComm to beep if the card is ready.
                    if (chkConfigCardAutoApply.Checked)
                    {
                        if (e.Cards[0].CardType != CardType.SiAC)
                            return;

                        Program.ProgressCloseDialog();
                        Program.SiComm.BeepIfCardIsReady();
                        return;
                    }
                    // Apply is enabled only while SiComm still reports a card in the station, and
                    // it gets the focus.
                    btnConfigCardApply.Enabled = Program.SiComm.IsSiCardPresent;
                    btnConfigCardApply.Focus();
                    break;

                case ReadCardViewMode.NewSiacBattery:
                    Program.SiComm.DoSingleBeepWhenCardConfigReadComplete = true;
                    Program.SiComm.CardsReadMode = CardsReadMode.ReadOutput | CardsReadMode.ReadCard;
                    // Set follows the same card-present rule as Apply in the config view.
                    btnSiacBatterySet.Enabled = Program.SiComm.IsSiCardPresent;
                    btnSiacBatterySet.Focus();
                    break;

                case ReadCardViewMode.ReadCard:
                    // There's no way to disable card beep. The devices do beep uncontrollably!
                    Program.SiComm.CardsReadMode = CardsReadMode.ReadCard;
                    break;
            }

            // Only the first returned card is added. The second argument is true only in the
            // config-card view.
            _addCardReadout(e.Cards[0], _readCardViewMode == ReadCardViewMode.ConfigCard);

            Program.ProgressCloseDialog();
            Helper.FlashWindow(this);
        }

        /// <summary>
        /// Uses the CurrentBlock of the MemoryProgressEventArgs in UserState as a signal. Two
        /// special block numbers mean card removed and card detected, and any other block is
        /// ignored. The explicit cast throws if UserState is some other type.
        /// </summary>
        private void _siComm_SiCardReadProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.ComponentModel.ProgressChangedEventHandler(_siComm_SiCardReadProgressChanged), sender, e);
                return;
            }

            // Block values used as card removed and card detected markers, not as memory block
            // numbers.
            const int cardRemovedBlock = 0xE7, cardDetectedBlock = 0xE8;

            MemoryProgressEventArgs progress = null;
            if (e.UserState != null)
                progress = (MemoryProgressEventArgs)e.UserState;

            if (progress == null) return;

            switch (progress.CurrentBlock)
            {
                // On removal the dialog is closed and the one-shot manual-apply flag is cleared.
                case cardRemovedBlock:
                    Program.ProgressCloseDialog();
                    _manualApplyCardConfig = false;
                    break;

                case cardDetectedBlock:
                    // The message includes SiComm.CurrentSiid when SiComm exists, otherwise it
                    // falls back to a generic wait text.
                    var reading = Program.SiComm != null
                        ? Program.Localization.LoadStringResource("FormMain", "msgReadingSiCard", "Reading SI-Card #{0}", Program.SiComm.CurrentSiid)
                        : Program.Localization.LoadStringResource("FormMain", "msgPleaseWait", "Please wait...");

                    // The dialog is shown for a manual apply, or whenever the read mode is
                    // anything other than ReadOutput alone. Example: ReadOutput | ReadCard shows
                    // it; ReadOutput alone without a manual apply does not, matching the early
                    // close in _siComm_SiCardIn.
                    if (_manualApplyCardConfig || Program.SiComm.CardsReadMode != CardsReadMode.ReadOutput)
                        Program.ProgressShowDialog(this, reading);

                    // Cleared after one card is detected, so a manual apply forces the dialog for
                    // one card only.
                    _manualApplyCardConfig = false;
                    break;
            }
        }

        /// <summary>
        /// After a write, the card returned by SiComm is added as a readout with the same true flag
        /// as in the config view.
        /// </summary>
        private void _siComm_SiCardWriteCompleted(object sender, SiCardEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SiCardEventHandler(_siComm_SiCardWriteCompleted), sender, e);
                return;
            }

            Program.ProgressCloseDialog();
            _addCardReadout(e.Card, true);
            Helper.FlashWindow(this);
        }

        private void _siComm_SiCardWriteProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.ComponentModel.ProgressChangedEventHandler(_siComm_SiCardWriteProgressChanged), sender, e);
                return;
            }

            Console.WriteLine(@"_siComm_SiCardWriteProgressChanged");

            // Only the -1 value opens the dialog; all other percentages are ignored.
            if (e.ProgressPercentage == -1)
            {
                // SI6 write process. Can take some time.
                Program.ProgressShowDialog(this, Program.Localization.LoadStringResource("FormMain", "msgPleaseWait", "Please wait..."));
            }
        }

        /// <summary>
        /// Only the first punch of a trigger event is shown; events without punch data are ignored.
        /// </summary>
        private void _siComm_TriggerPunchReceived(object sender, GaldavioDataEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DataReadCompletedEventHandler(_siComm_TriggerPunchReceived), sender, e);
                return;
            }

            if (!e.HasPunchData)
            {
                return;
            }

            _showTriggerPunch(e.PunchData[0]);
        }

        /// <summary>
        /// Shows what was read from a device's backup memory. GalneRa types get their course view,
        /// and other devices get their punches or cards stored in the form's lists.
        /// </summary>
        private void _siComm_BackupReadCompleted(object sender, GaldavioDataEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DataReadCompletedEventHandler(_siComm_BackupReadCompleted), sender, e);
                return;
            }

            // GalneRa devices show course data, and the punch and card handling below is skipped
            // for them.
            switch (Program.SiComm.Device.Product.ProductType)
            {
                case ProductType.GalneRa:
                case ProductType.GalneRaRx:
                    _showGalneraCourseData();
                    return;
            }

            // For an empty backup the dialog is forced to 100% and shows a warning. Execution
            // continues, neither branch below runs, and the window still flashes.
            if (!e.HasPunchData && !e.HasCards)
            {
                Program.ProgressForm.IgnoreProgress = true;
                Program.ProgressForm.SetProgress(100);
                Program.ProgressForm.PromptClose("\n" + Program.Localization.LoadStringResource("FormMain", "msgBackupMemoryIsEmpty", "The backup memory of the device is empty."), MessageBoxIcon.Warning);
            }

            // Punches take precedence: if a result holds both punches and cards, only the punches
            // are stored and shown. Each branch copies the event's data into a new list and marks
            // the device storage as read.
            if (e.HasPunchData)
            {
                _currentDeviceStorageRead = true;
                _backupMemoryPunches = new List<CardPunchData>(e.PunchData);
                _showBackupMemoryPunches();
            }
            else if (e.HasCards)
            {
                _currentDeviceStorageRead = true;
                _backupMemoryCards = new List<GaldavioCard>(e.Cards);
                _showBackupMemoryCards();
            }

            Helper.FlashWindow(this);
        }

        /// <summary>
        /// Has no body, so partial backup data sent through this event is not shown.
        /// </summary>
        private void _siComm_BackupMemoryPartReceived(object sender, GaldavioDataEventArgs e)
        {
        }

        /// <summary>
        /// Marks the progress dialog as paused on each retried instruction, provided the dialog
        /// still exists and is not closing.
        /// </summary>
        private void _siComm_CommunicationRetried(object sender, InstructionEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new InstructionEventHandler(_siComm_CommunicationRetried), sender, e);
                return;
            }

            if (Program.ProgressForm == null || Program.ProgressForm.IsClosing) return;

            Program.ProgressForm.SetPaused(-1);

            // added DoEvents() to get redraw event of UI (because thread is busy)
            Application.DoEvents();
        }

        /// <summary>
        /// Shows a communication failure in the progress dialog, with retry offered when the failed
        /// action allows resuming. In expert mode it first offers to open the view-punch panel if
        /// that was the pending follow-up.
        /// </summary>
        private void _siComm_CommunicationFailed(object sender, InstructionEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new InstructionEventHandler(_siComm_CommunicationFailed), sender, e);
                return;
            }

            var allowRetry = false;
            // e.Source is cast to ActionItem; a non-null source of another type would throw here.
            if (e.Source != null && (((ActionItem)e.Source).AllowResume))
                allowRetry = true;

            // Nothing is shown when the dialog is already gone, so the expert-mode question below
            // is also skipped.
            if (Program.ProgressForm == null || Program.ProgressForm.IsClosing) return;

            // Answering Yes closes the progress dialog, keeps the device connected and opens the
            // view-punch panel. No, or any other case, falls through to the normal error prompt.
            if (Program.ExpertMode && _followUpAction == Action.ViewPunch)
            {
                if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgWarnNoResponseViewPunch", "The device did not respond to the standard communication protocol.\nDo you want to open the view punch dialog anyways?"),
                    Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    Program.ProgressCloseDialog();
                    _connectAndKeepAliveDevice();
                    _showViewPunchPanel();
                    return;
                }
            }

            // Default detail text; only an instruction with command byte 0xEF replaces it, with a
            // card-read failure that names the current SIID.
            var extended = Program.Localization.LoadStringResource("FormMain", "errDeviceDidNotSucceed", "Device did not reply or too many errors.");
            if (e.Instruction != null && Program.SiComm != null)
            {
                switch (e.Instruction.CommandByte)
                {
                    case 0xEF:
                        {
                            extended = Program.Localization.LoadStringResource("FormMain", "errFailedToReadCard", "Failed to read SI-Card #{0}", Program.SiComm.CurrentSiid);
                            break;
                        }
                }
            }

            var s = Program.Localization.LoadStringResource("FormMain", "errCommunicationFailed", "Communication failed") + "\n\n" + extended;

            // allowRetry decides whether the prompt offers a retry; the final argument is 0.
            Program.ProgressForm.PromptClose(s, MessageBoxIcon.Error, allowRetry, 0);
        }

        /// <summary>
        /// Turns a station configuration result into a localized reason and shows it in the
        /// progress dialog inside the generic operation-failed text. Results without their own text
        /// show their enum name.
        /// </summary>
        private void _siComm_StationConfigFailed(object sender, StationConfigurationEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new StationConfigurationEventHandler(_siComm_StationConfigFailed), sender, e);
                return;
            }

            if (Program.ProgressForm == null || Program.ProgressForm.IsClosing) return; // too late, progress dialog has been killed...

            var message = Program.Localization.LoadStringResource("FormMain", "msgNoResultSpecified", "no result specified");

            switch (e.Result)
            {
                case StationConfigurationResult.OperatingModeNotSupported:
                    message = Program.Localization.LoadStringResource("FormMain", "msgOperatingModeNotSupported", "The selected operating mode is not supported on the current device.");
                    break;
                case StationConfigurationResult.DeviceHasNoBackup:
                    message = Program.Localization.LoadStringResource("FormMain", "msgDeviceDoesNotHaveBackup", "The device does not have a backup memory storage.");
                    break;
                case StationConfigurationResult.SiMasterReadBackupOnlyOnFw595:
                    // The firmware number is passed as a format argument into the localized text
                    // rather than written into it.
                    message = Program.Localization.LoadStringResource("FormMain", "msgReadoutMasterBackupNotSupported", "Reading the backup of SI-Master with firmware < FW{0} is not supported.", "595");
                    break;
                case StationConfigurationResult.DeviceNotSupported:
                    message = Program.Localization.LoadStringResource("FormMain", "msgDeviceNotSupported2", "The firmware of this device is not supported. Please update Config+!");
                    break;
                default:
                    message = e.Result.ToString();
                    break;
            }

            var msg = Program.Localization.LoadStringResource("FormMain", "errOperationFailed", "The operation failed.\n\n{0}", message);
            Program.ProgressForm.PromptClose(msg, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Refreshes the configuration view after a read, marking whether the device returned its
        /// default configuration.
        /// </summary>
        private void _siComm_StationConfigRead(object sender, StationConfigurationEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new StationConfigurationEventHandler(_siComm_StationConfigRead), sender, e);
                return;
            }

            _showDeviceConfiguration(e.IsDefaultConfiguration ? ProtocolAction.ConfigReadAsDefault : ProtocolAction.ConfigRead, false);
        }

        /// <summary>
        /// Shows the boot-error state in the configuration view, then explains the firmware update
        /// failure in the progress dialog. The view update comes before the dialog check, so it
        /// happens even when the dialog is already gone.
        /// </summary>
        private void _siComm_BootProgressFailed(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.ComponentModel.ProgressChangedEventHandler(_siComm_BootProgressFailed), sender, e);
                return;
            }

            _showDeviceConfiguration(ProtocolAction.FirmwareBootError, true);

            if (Program.ProgressForm == null || Program.ProgressForm.IsClosing) return; // too late, progress dialog has been killed...

            // Details come from the BootProgressEventArgs in UserState. Without them the message
            // stays at no result specified.
            BootProgressEventArgs bpe = null;
            if (e.UserState != null)
                bpe = (BootProgressEventArgs)e.UserState;

            var message = Program.Localization.LoadStringResource("FormMain", "msgNoResultSpecified", "no result specified");

            if (bpe != null)
            {
                switch (bpe.Result)
                {
                    case BootProgressResult.FirmwareUpdateDirectoryNotFound:
                        // File-related failures append the path or file name involved on a new
                        // line below the localized reason.
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareDirectoryNotFound", "The firmware directory could not be found:") + "\n" + bpe.FirmwareUpdatePath;
                        break;
                    case BootProgressResult.ImageFileNotFound:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareImageFileNotFound", "The firmware image file could not be found:") + "\n" + bpe.FirmwareUpdateImageFile;
                        break;
                    case BootProgressResult.ImageFileFileNameInvalid:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareImageFileNameInvalid", "The firmware image file could not be found:") + "\n" + bpe.FirmwareUpdateImageFile;
                        break;
                    case BootProgressResult.ImageFileFileReadFailed:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareImageFileReadFailed", "The firmware image file could not be read:") + "\n" + bpe.FirmwareUpdateImageFile;
                        break;
                    case BootProgressResult.ImageFileInvalid:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareImageFileInvalid", "The firmware image file is not valid:") + "\n" + bpe.FirmwareUpdateImageFile;
                        break;
                    case BootProgressResult.KeyFileNotFound:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareImageKeyFileNotFound", "The firmware image key file could not be found:") + "\n" + bpe.FirmwareUpdateKeyFile;
                        break;
                    case BootProgressResult.KeyFileFileReadFailed:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareKeyFileReadFailed", "The firmware image key file could not be read:") + "\n" + bpe.FirmwareUpdateKeyFile;
                        break;
                    case BootProgressResult.KeyFileInvalid:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareImageKeyFileInvalid", "The firmware image key file is not valid:") + "\n" + bpe.FirmwareUpdateKeyFile;
                        break;
                    case BootProgressResult.FirmwareBootFailed:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareBootFailed", "The device failed to boot the firmware.");
                        break;
                    case BootProgressResult.FirmwareDeviceNotSupported:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareDeviceNotSupported", "Firmware update for this device is not supported.");
                        break;
                    case BootProgressResult.FirmwareBootNotSupported:
                        message = Program.Localization.LoadStringResource("FormMain", "msgFirmwareBootNotSupported", "The current firmware of the device is not capable of being upgraded.");
                        break;
                    default:
                        // Unlisted results show the enum name followed by a no-details note, for
                        // example a result name then (no details available).
                        message = string.Format("{0} ({1})", bpe.Result, Program.Localization.LoadStringResource("FormMain", "msgNoDetailsAvailable", "no details available"));
                        break;
                }
            }

            var msg = Program.Localization.LoadStringResource("FormMain", "errOperationFailed", "The operation failed.\n\n{0}", message);
            Program.ProgressForm.PromptClose(msg, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Reacts only to retry messages during a firmware update. Percentages of 0 or more return
        /// at once.
        /// </summary>
        private void _siComm_BootProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.ComponentModel.ProgressChangedEventHandler(_siComm_BootProgressChanged), sender, e);
                return;
            }

            //e.ProgressPercentage
            //0-99 ==> firmware image upload progress
            //-1   ==> communication retried

            if (e.ProgressPercentage >= 0) return; // we only need the -1 (message) events

            _showDeviceConfiguration(ProtocolAction.NotSet, true); // reset UI to remove boot-problem warning labels

            // The dialog is closed and a new one opened; DoEvents lets the close finish before the
            // new dialog is shown. The new dialog asks before cancelling and starts its detailed
            // progress at 0.
            Program.ProgressCloseDialog();
            Application.DoEvents();
            Program.ProgressShowDialog(this);
            Program.ProgressForm.CancelConfirmation = true;
            Program.ProgressForm.SetDetailedProgress(0);
        }

        /// <summary>
        /// Reports a successful firmware update with the device serial and old and new firmware
        /// versions when UserState carries them. It then shows the boot-ok state and flashes the
        /// window. If the dialog is already gone it returns before the configuration view is
        /// updated.
        /// </summary>
        private void _siComm_BootProgressCompleted(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.ComponentModel.ProgressChangedEventHandler(_siComm_BootProgressCompleted), sender, e);
                return;
            }

            if (Program.ProgressForm == null || Program.ProgressForm.IsClosing) return; // too late, progress dialog has been killed...

            Program.ProgressForm.HideDetailedProgress();

            BootProgressEventArgs bpe = null;
            if (e.UserState != null)
                bpe = (BootProgressEventArgs)e.UserState;

            // successfully completed command
            Program.ProgressForm.SetNormal(100);
            // Without BootProgressEventArgs the shorter success text without device details is
            // shown.
            Program.ProgressForm.PromptClose(bpe != null
                ? Program.Localization.LoadStringResource("FormMain", "msgFirmwareUpdateSuccessfulDetailed", "Firmware update was successful for\ndevice (no {0}) from {1} to {2}.\n\nPlease check device settings and time.", bpe.DeviceSerial, bpe.OldFirmwareVersion, bpe.NewFirmwareVersion)
                : Program.Localization.LoadStringResource("FormMain", "msgFirmwareUpdateSuccessful", "Firmware update was successful\n\nPlease check device settings and time."),
                MessageBoxIcon.Information);

            _showDeviceConfiguration(ProtocolAction.FirmwareBootOk, true);
            Helper.FlashWindow(this);
        }

        /// <summary>
        /// Shows a short success prompt that closes by itself, then starts the pending follow-up
        /// action after the timer interval.
        /// </summary>
        private void _siComm_ProgressCompleted(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.ComponentModel.ProgressChangedEventHandler(_siComm_ProgressCompleted), sender, e);
                return;
            }

            if (Program.ProgressForm == null || Program.ProgressForm.IsClosing) return; // too late, progress dialog has been killed...

            // successfully completed command
            Program.ProgressForm.PromptClose(Program.Localization.LoadStringResource("FormMain", "msgSuccessful", "Successful") + ".", MessageBoxIcon.Information, autoClose: 1);

            // With no pending follow-up action the timer is not touched.
            if (_followUpAction == Action.NotSet) return; // nothing to do

            // start delayed follow-up
            tmrFollowUpAction.Stop();
            tmrFollowUpAction.Start();
        }

        /// <summary>
        /// Refreshes the configuration view after a write, choosing which action to record, and
        /// then optionally moves the code number to the next value.
        /// </summary>
        private void _siComm_StationConfigWritten(object sender, StationConfigurationEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new StationConfigurationEventHandler(_siComm_StationConfigWritten), sender, e);
                return;
            }

            var action = ProtocolAction.ConfigWritten;

            // Battery service takes precedence over a default configuration write. The flag is
            // cleared so it applies to this one write only.
            if (_newBatterySet) // set by btnSiacBatterySet
            {
                action = ProtocolAction.BatteryService;
                _newBatterySet = false;
            }
            else if (e.IsDefaultConfiguration)
                action = ProtocolAction.ConfigWrittenAsDefault;

            _showDeviceConfiguration(action, false);

            // Increments only when the field is enabled, the option is checked and the new value
            // stays within Maximum. Example: with Maximum 255, a value of 31 becomes 32, and 255
            // stays 255.
            if (udConfigCodeNumber.Enabled && chkConfigIncrementCodeNumber.Checked && udConfigCodeNumber.Value + decimal.One <= udConfigCodeNumber.Maximum)
                udConfigCodeNumber.Value += decimal.One;
        }

        /// <summary>
        /// Refreshes the configuration view after the device clock is set, unless a configuration
        /// write is in progress.
        /// </summary>
        private void _siComm_DeviceTimeSet(object sender, DeviceTimeEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DeviceTimeEventHandler(_siComm_DeviceTimeSet), sender, e);
                return;
            }

            if (_writeDeviceConfig) return; // we update the UI when the device configuration is written

            _showDeviceConfiguration(ProtocolAction.SetDeviceTime, true);
        }

        /// <summary>
        /// Logs the new device state, shows the current baud rate, and sets the state icon and
        /// tooltip. Connected and Busy get their own icon; every other state, and any state while
        /// the port is not open, shows as disconnected.
        /// </summary>
        private void _siComm_DeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DeviceStateChangedEventHandler(_siComm_DeviceStateChanged), sender, e);
                return;
            }

            Program.OnLogEvent(string.Format("Device state changed to: {0}", e.CurrentState), LogLevel.NormalSuccess);

            lblBaudrate.Text = string.Format(Program.Localization.LoadStringResource("FormMain", "msgBaudrate", "Baudrate") + ": {0}", Program.SiComm.CurrentBaudRate);
            var state = e.CurrentState;
            // A closed port overrides whatever state the event reports.
            if (!Program.SiComm.IsOpen)
                state = DeviceState.Disconnected;
            switch (state)
            {
                case DeviceState.Connected:
                    picDeviceState.Image = Properties.Resources.connect_32px;
                    toolTipDefault.SetToolTip(picDeviceState,
                        string.Format("{0}: {1} @ {2} {3}",
                            Program.Localization.LoadStringResource("FormMain", "msgDeviceState", "Current device state"),
                            Program.Localization.LoadStringResource("FormMain", "msgConnected", "Connected"),
                            Program.SiComm.CurrentBaudRate,
                            Program.Localization.LoadStringResource("FormMain", "msgBaud", "Baud")
                        )
                    );
                    break;

                case DeviceState.Busy:
                    picDeviceState.Image = Properties.Resources.busy_32px;
                    toolTipDefault.SetToolTip(picDeviceState,
                        string.Format("{0}: {1} @ {2} {3}",
                            Program.Localization.LoadStringResource("FormMain", "msgDeviceState", "Current device state"),
                            Program.Localization.LoadStringResource("FormMain", "msgBusy", "Busy"),
                            Program.SiComm.CurrentBaudRate,
                            Program.Localization.LoadStringResource("FormMain", "msgBaud", "Baud")
                        )
                    );
                    break;

                default:
                    picDeviceState.Image = Properties.Resources.disconnect_32px;
                    // When Program.SiComm is null, the tooltip falls back to a fixed English text
                    // without the baud rate.
                    toolTipDefault.SetToolTip(picDeviceState, Program.SiComm != null
                        ? string.Format("{0}: {1} @ {2} {3}",
                            Program.Localization.LoadStringResource("FormMain", "msgDeviceState", "Current device state"),
                            Program.Localization.LoadStringResource("FormMain", "msgDisconnected", "Disconnected"),
                            Program.SiComm.CurrentBaudRate,
                            Program.Localization.LoadStringResource("FormMain", "msgBaud", "Baud")
                        )
                        : @"Current device state: Disconnected");
                    break;
            }
        }
        #endregion
    }
}
