/*
 * Renders card readouts in the form and keeps the form's lists of read cards, trigger punches and
 * backup-memory cards. _addCardReadout filters and numbers incoming cards into _readCards, then
 * hands them to _showReadCards, which pushes them into the shared lstVwConfigReadCards list view.
 * _showCardDetails writes one card's punches, personal data and hardware data into the rich text
 * box and, in config-card view, into the edit fields. _showTriggerPunch buffers punches and
 * restarts a refresh timer, while _showBackupMemoryCards reuses the same list view for
 * _backupMemoryCards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GaldaVio.Communication;
using GaldaVio.Common;
using BrightIdeasSoftware;

namespace GaldaVio.ConfigPlus
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Builds the detail text for one card by clearing the rich text box and appending
        /// label/value lines through _appendCardDetailLine, with labels taken from localization
        /// resources and their English fallbacks. A null card leaves the box empty. The box is made
        /// writable while lines are appended and read-only again at the end. With configCardView
        /// true, the punch record list is skipped and the config-card edit controls are filled
        /// instead. For Card11, SIAC and ActiveCard, hardware, battery, character set and feedback
        /// lines are added.
        /// </summary>
        private void _showCardDetails(GaldavioCard card, bool configCardView = false)
        {
            rtfConfigReadCardsDetail.Clear();

            if (card != null)
            {
                rtfConfigReadCardsDetail.ReadOnly = false;

                rtfConfigReadCardsDetail.AppendText(Environment.NewLine);
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgNumber", "No"), card.Id.ToString(), false);
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgReadAt", "Read at"), card.ReadoutDateTime.ToShortDateString() + " " + card.ReadoutDateTime.ToLongTimeString(), false);
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "hdrMemPunSiid", "SIID"), card.Siid);

                // The clear and check block depends on the card type, so each type only lists the
                // registers it has.
                switch (card.CardType)
                {
                    case CardType.Card10:
                    case CardType.Card11:
                    case CardType.SIAC:
                        // If any of clear, clear reserve or check is missing, all three raw
                        // registers are listed, because no single clear time can be chosen.
                        if (card.ClearPunch.IsMissingOrEmpty || card.ClearPunchReserve.IsMissingOrEmpty || card.CheckPunch.IsMissingOrEmpty) // unknown clear time: display register as clear and check
                        {
                            _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgClear", "Clear"), _getRecordString(card.ClearPunch));
                            _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgClearReserve", "Clear reserve"), _getRecordString(card.ClearPunchReserve));
                            _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgCheck", "Check"), _getRecordString(card.CheckPunch));
                        }
                        else if (card.ClearPunchReserve.PunchDateTime == card.ClearPunch.PunchDateTime)
                        {
                            _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgClear", "Clear"), _getRecordString(card.ClearPunch));
                            _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgCheck", "Check"), _getRecordString(new CardPunchData()));
                        }
                        else
                        {
                            _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgClearReserve", "Clear reserve"), _getRecordString(card.ClearPunchReserve));
                            _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgCheck", "Check"), _getRecordString(card.CheckPunch));
                        }
                        break;

                    // For the remaining types, clear is listed unless the card is Card5, and check
                    // is always listed.
                    default:
                        if (card.CardType != CardType.Card5)
                        {
                            _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgClear", "Clear"), _getRecordString(card.ClearPunch));
                        }

                        if (card.CardType == CardType.Card11)
                        {
                            _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgClearReserve", "Clear reserve"), _getRecordString(card.ClearPunchReserve));
                        }

                        _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgCheck", "Check"), _getRecordString(card.CheckPunch));
                        break;
                }

                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgStart", "Start"), _getRecordString(card.StartPunch));
                // Start and finish reserves are only listed for SIAC, Card11 and Card10.
                if (card.CardType == CardType.SIAC || card.CardType == CardType.Card11 || card.CardType == CardType.Card10)
                {
                    _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgStartReserve", "Start reserve"), _getRecordString(card.StartPunchReserve));
                }
                // The mass start time comes from the connected device, not the card, and is shown
                // only when an SRR_Dongle product runs in SRRDL mode. SiComm is null-checked
                // before its Device is read.
                if (Program.SiComm != null && Program.SiComm.Device.Product.ProductType == ProductType.SRR_Dongle & Program.SiComm.Device.OperatingMode == OperatingMode.SRRDL)
                {
                    _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgMassStartTime", "Mass start time"), _getRecordString(Program.SiComm.Device.MassStartTime));
                }

                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgFinish", "Finish"), _getRecordString(card.FinishPunch));
                if (card.CardType == CardType.SIAC || card.CardType == CardType.Card11 || card.CardType == CardType.Card10)
                {
                    _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgFinishReserve", "Finish reserve"), _getRecordString(card.FinishPunchReserve));
                }
                rtfConfigReadCardsDetail.AppendText(Environment.NewLine);

                // ControlPunchPointer is printed as the record count.
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgNoOfRecords", "No. of records"), card.ControlPunchPointer.ToString(), false);

                if (card.CardType == CardType.SIAC && card.SiidValue != 8000000)
                {
                    if (card.ClearCounter == 0 || card.ClearCounter > 1000)
                    {
                        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgWarningClearCounter", "Warning: The clear counter of this SIAC seems to be corrupted!\n\nMaintenance for this card is recommended."), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                // Records are numbered from 1 in list order. The record list is left out of the
                // config-card view.
                if (!configCardView)
                {
                    var LoopCounter = 0;
                    foreach (CardPunchData cardControlPunch in card.ControlPunchList)
                    {
                        LoopCounter++;
                        string record;
                        // On Card5, records 1 to 30 are formatted as full records, and from the
                        // 31st on only the code number is printed. For example, the 31st punch
                        // shows just its code.
                        record = (card.CardType != CardType.Card5 || LoopCounter < 31) ? _getRecordString(cardControlPunch)
                           : cardControlPunch.CodeNumber.ToString();
                        _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgRecord", "Record") + " " + LoopCounter, record);
                    }

                    // For Card5 the method ends after the record list, so no personal, hardware or
                    // feedback lines are shown for it.
                    if (card.CardType == CardType.Card5) return;
                }

                rtfConfigReadCardsDetail.AppendText(Environment.NewLine);

                // Each personal field shows its value only if CardPersonalData.FieldIsSupported
                // allows it for this card type. Otherwise the localized "(not supported)" text is
                // shown.
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgFirstName", "First name"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.FirstName) ? card.PersonalData.FirstName : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgLastName", "Last name"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.LastName) ? card.PersonalData.LastName : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgClub", "Club"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Club) ? card.PersonalData.Club : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgCountry", "Country"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Country) ? card.PersonalData.Country : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgEmail", "Email"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Email) ? card.PersonalData.Email : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgDateOfBirth", "Date of birth"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.DateOfBirth) ? card.PersonalData.DateOfBirth : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgSex", "Sex"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Sex) ? card.PersonalData.Sex : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgPhone", "Phone"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Phone) ? card.PersonalData.Phone : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgStreet", "Street"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Street) ? card.PersonalData.Street : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgZip", "Postcode"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.ZipCode) ? card.PersonalData.ZipCode : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));
                _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgCity", "City"), CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.City) ? card.PersonalData.City : Program.Localization.LoadStringResource("FormMain", "msgPersonalFieldNotSupported", "(not supported)"));

                rtfConfigReadCardsDetail.AppendText(Environment.NewLine);

                // In config-card view each edit box is enabled only for supported fields, and the
                // matching "Ns" label is shown otherwise. Text is loaded only for supported
                // fields, so unsupported boxes keep whatever they held before.
                if (configCardView)
                {
                    if (cmbConfigCardsCharset.SelectedIndex < 0) cmbConfigCardsCharset.SelectedIndex = 0;

                    bool supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.FirstName);
                    txtConfigCardFirstName.Enabled = supported;
                    lblConfigCardFirstNameNs.Visible = !supported;
                    if (supported)
                    {
                        chkConfigCardFirstNameIsSiid.Enabled = true;
                        txtConfigCardFirstName.Text = card.PersonalData.FirstName;
                    }
                    else
                    {
                        // An unsupported first name also disables and unchecks the "first name is
                        // SIID" box, so the override below cannot apply.
                        chkConfigCardFirstNameIsSiid.Enabled = false;
                        chkConfigCardFirstNameIsSiid.CheckState = CheckState.Unchecked;
                    }
                    // When the override box is checked, the first-name box is locked and filled
                    // with the SIID, replacing the name loaded just above.
                    if (supported && chkConfigCardFirstNameIsSiid.Checked)
                    {
                        txtConfigCardFirstName.Enabled = false;
                        txtConfigCardFirstName.Text = card.Siid;
                    }

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.LastName);
                    txtConfigCardLastName.Enabled = supported;
                    lblConfigCardLastNameNs.Visible = !supported;
                    if (supported) txtConfigCardLastName.Text = card.PersonalData.LastName;

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Club);
                    txtConfigCardClub.Enabled = supported;
                    lblConfigCardClubNs.Visible = !supported;
                    if (supported) txtConfigCardClub.Text = card.PersonalData.Club;

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.DateOfBirth);
                    txtConfigCardDoB.Enabled = supported;
                    lblConfigCardDobNs.Visible = !supported;
                    // Date of birth is loaded in its locale form (DateOfBirthLocale), while the
                    // detail text above uses DateOfBirth.
                    if (supported) txtConfigCardDoB.Text = card.PersonalData.DateOfBirthLocale;

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Sex);
                    txtConfigCardSex.Enabled = supported;
                    lblConfigCardSexNs.Visible = !supported;
                    if (supported) txtConfigCardSex.Text = card.PersonalData.Sex;

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Email);
                    txtConfigCardMail.Enabled = supported;
                    lblConfigCardMailNs.Visible = !supported;
                    if (supported) txtConfigCardMail.Text = card.PersonalData.Email;

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Street);
                    txtConfigCardAddress.Enabled = supported;
                    lblConfigCardAddressNs.Visible = !supported;
                    if (supported) txtConfigCardAddress.Text = card.PersonalData.Street;

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.ZipCode);
                    txtConfigCardZipCode.Enabled = supported;
                    lblConfigCardZipCodeNs.Visible = !supported;
                    if (supported) txtConfigCardZipCode.Text = card.PersonalData.ZipCode;

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.City);
                    txtConfigCardCity.Enabled = supported;
                    lblConfigCardCityNs.Visible = !supported;
                    if (supported) txtConfigCardCity.Text = card.PersonalData.City;

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Country);
                    txtConfigCardNat.Enabled = supported;
                    lblConfigCardNatNs.Visible = !supported;
                    if (supported) txtConfigCardNat.Text = card.PersonalData.Country;

                    supported = CardPersonalData.FieldIsSupported(card.CardType, PersonalDataField.Phone);
                    txtConfigCardPhone.Enabled = supported;
                    lblConfigCardPhoneNs.Visible = !supported;
                    if (supported) txtConfigCardPhone.Text = card.PersonalData.Phone;
                }

                if (card.CardType == CardType.Card11 || card.CardType == CardType.SIAC || card.CardType == CardType.ActiveCard)
                {
                    // A version equal to 1.0 is shown as blank. Any other version is shown as
                    // major.minor, so 2.3 prints "2.3".
                    string version = card.SoftwareVersion == new Version(1, 0) ? string.Empty : string.Format("{0}.{1}", card.SoftwareVersion.Major, card.SoftwareVersion.Minor);
                    string hardwareVersion = card.HardwareVersion == new Version(1, 0) ? string.Empty : string.Format("{0}.{1}", card.HardwareVersion.Major, card.HardwareVersion.Minor);

                    // Production and battery dates are shown only when later than 2000-01-01.
                    // Otherwise the value is blank.
                    _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgProductionDate", "Production date"), card.ProductionDate > new DateTime(2000, 1, 1) ? card.ProductionDate.ToShortDateString() : string.Empty);
                    _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgHardwareVersion", "Hardware version"), hardwareVersion);
                    _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgSoftwareVersion", "Software version"), version);
                    _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgBatteryDate", "Battery date"), card.BatteryDate > new DateTime(2000, 1, 1) ? card.BatteryDate.ToShortDateString() : string.Empty);

                    if (card.CardType == CardType.ActiveCard || card.CardType == CardType.SIAC)
                    {
                        // A voltage of 1 or less is blank, and higher values are formatted with
                        // two decimals. For example, 3.05 prints "3.05 V".
                        _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgBatteryVoltage", "Battery voltage"), card.BatteryVoltage <= 1 ? string.Empty : string.Format("{0:0.00} V", card.BatteryVoltage));
                        _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgBatLowThreshold", "Bat low threshold"), card.BatteryLowThreshold <= 1 ? string.Empty : string.Format("{0:0.00} V", card.BatteryLowThreshold));

                        Color clearCountColor = Color.Empty;
                        if (card.CardType == CardType.SIAC && card.SiidValue != 8000000)
                        {
                            if (card.ClearCounter == 0 || card.ClearCounter > 1000)
                            {
                                clearCountColor = Common.Colors.HighlightRed;
                            }
                        }
                        _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgClearCount", "Clear count"), card.ClearCounter >= 0 ? card.ClearCounter.ToString() : string.Empty, false, Color.Empty, clearCountColor);
                    }

                    _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgCharacterSet", "Character set"), card.CharacterSet.ToString());

                    // Unless auto-apply is checked, the feedback combo is cleared here and then
                    // set by the preset matched below. With auto-apply checked, the user's
                    // selection is kept.
                    if (!chkConfigCardAutoApply.Checked) cmbConfigCardFeedback.SelectedIndex = -1;

                    // The old battery date box shows the date, or "(invalid)" in localized form as
                    // the fallback passed to Program.GetShortDateString.
                    txtSiacBatteryOldDate.Text = Program.GetShortDateString(card.BatteryDate, false, "(" + Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid") + ")");

                    // A CharacterSet value not defined in SiCardCharacterSet is treated as
                    // Unknown. Latin9 selects combo item 1 and everything else selects item 0. The
                    // Items.Count checks avoid setting an index the combo does not have.
                    switch (!Enum.IsDefined(typeof(SiCardCharacterSet), (int)card.CharacterSet) ? SiCardCharacterSet.Unknown : (SiCardCharacterSet)card.CharacterSet)
                    {
                        case SiCardCharacterSet.Latin9:
                            if (cmbConfigCardsCharset.Items.Count >= 2) cmbConfigCardsCharset.SelectedIndex = 1;
                            break;

                        default:
                            if (cmbConfigCardsCharset.Items.Count >= 1) cmbConfigCardsCharset.SelectedIndex = 0;
                            break;
                    }

                    // Feedback is matched against the known byte patterns with
                    // Common.Helper.ArraysEqual. SIAC and ActiveCard share one set, which includes
                    // blink. Card11 has its own set without blink. A null pattern gives a blank
                    // value.
                    string feedback = string.Empty;
                    switch (card.CardType)
                    {
                        case CardType.SIAC:
                        case CardType.ActiveCard:
                            if (card.FeedbackSel == null)
                            {
                                feedback = string.Empty;
                            }
                            else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackShortSiac))
                            {
                                feedback = Program.Localization.LoadStringResource("FormMain", "msgShort", "short");
                                if (!chkConfigCardAutoApply.Checked) cmbConfigCardFeedback.SelectedIndex = 0;
                            }
                            else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackDefaultSiac))
                            {
                                feedback = Program.Localization.LoadStringResource("FormMain", "msgDefault", "default");
                                if (!chkConfigCardAutoApply.Checked) cmbConfigCardFeedback.SelectedIndex = 1;
                            }
                            else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackLongSiac))
                            {
                                feedback = Program.Localization.LoadStringResource("FormMain", "msgLong", "long");
                                if (!chkConfigCardAutoApply.Checked) cmbConfigCardFeedback.SelectedIndex = 2;
                            }
                            else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackBlinkOnlySiac))
                            {
                                feedback = Program.Localization.LoadStringResource("FormMain", "msgBlink", "blink");
                                if (!chkConfigCardAutoApply.Checked) cmbConfigCardFeedback.SelectedIndex = 3;
                            }
                            else
                            {
                                // An unrecognised pattern is printed as hex pairs separated by
                                // dashes, for example "01-0A-FF", and leaves the combo untouched.
                                feedback = BitConverter.ToString(card.FeedbackSel);
                            }
                            break;

                        case CardType.Card11:
                            if (card.FeedbackSel == null)
                            {
                                feedback = string.Empty;
                            }
                            else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackShortCard11))
                            {
                                feedback = Program.Localization.LoadStringResource("FormMain", "msgShort", "short");
                                if (!chkConfigCardAutoApply.Checked) cmbConfigCardFeedback.SelectedIndex = 0;
                            }
                            else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackDefaultCard11))
                            {
                                feedback = Program.Localization.LoadStringResource("FormMain", "msgDefault", "default");
                                if (!chkConfigCardAutoApply.Checked) cmbConfigCardFeedback.SelectedIndex = 1;
                            }
                            else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackLongCard11))
                            {
                                feedback = Program.Localization.LoadStringResource("FormMain", "msgLong", "long");
                                if (!chkConfigCardAutoApply.Checked) cmbConfigCardFeedback.SelectedIndex = 2;
                            }
                            else
                            {
                                feedback = BitConverter.ToString(card.FeedbackSel);
                            }
                            break;
                    }

                    _appendCardDetailLine(Program.Localization.LoadStringResource("FormMain", "msgFeedbackSignal", "Feedback signal"), feedback);
                }
                else
                {
                    // For card types without hardware data, the charset combo falls back to its
                    // first entry.
                    cmbConfigCardsCharset.SelectedIndex = 0;
                }

                rtfConfigReadCardsDetail.ReadOnly = true;
            }
        }

        /// <summary>
        /// Appends a trigger punch to _triggerPunches and schedules a list refresh. Calling it with
        /// null only reschedules the refresh. _triggerPunches is created on first use.
        /// </summary>
        private void _showTriggerPunch(CardPunchData punch = null)
        {
            if (_triggerPunches == null) _triggerPunches = new List<CardPunchData>();
            if (punch != null)
            {
                // check for code 255 which is special: Alarm status of SIAC
                if (punch.CodeNumber == 255 && punch.OperatingMode == OperatingMode.BC)
                {
                    // Bytes 8 and 7 are passed in swapped order, so on a little-endian host the
                    // result is RawValue[7] * 256 + RawValue[8]. For example, bytes 0x01 and 0x2C
                    // give 300.
                    ushort sleepTime = BitConverter.ToUInt16(new byte[] { punch.RawValue[8], punch.RawValue[7] }, 0);
                    byte alfStatus = punch.RawValue[9];
                    // Any status byte other than 0, 1 or 2 keeps the localized "(unknown)" text.
                    string alfStatusString = "(" + Program.Localization.LoadStringResource("FormMain", "msgUnknown", "unknown")+ ")";
                    switch (alfStatus)
                    {
                        case 0:
                            alfStatusString = "ALFWAITOFF";
                            break;
                        case 1:
                            alfStatusString = "ALFWAITON";
                            break;
                        case 2:
                            alfStatusString = "ALFON";
                            break;
                    }
                    // The tick count is converted to minutes, so 300 ticks give 600 minutes.
                    TimeSpan ts = new TimeSpan(0, sleepTime * 2, 0); // 2 minutes per tick
                    // Hours are printed as total hours, so times past one day do not wrap. For
                    // example, 900 ticks print 30:00:00. Seconds are always 00, because the span
                    // is built from whole minutes.
                    Program.OnLogEvent($"SIAC service record received: ALF_STATUS: # {alfStatusString} # Active time # {(int)ts.TotalHours:00}:{ts.Minutes:00}:{ts.Seconds:00}", LogLevel.Information);
                    return;
                }

                // Ids run 1, 2, 3 in arrival order, based on the list size before the add.
                punch.Id = _triggerPunches.Count + 1;
                _triggerPunches.Add(punch);
            }
            // Stopping and restarting the timer resets its interval, so a burst of punches
            // triggers one refresh after the arrivals pause.
            tmrRefreshViewPunchList.Stop();
            tmrRefreshViewPunchList.Start();
        }

        /// <summary>
        /// Updates lstVwConfigReadCards from _readCards. With a card given, only that object is
        /// added to the view. Without one, the view is reloaded from the whole list. BeginUpdate
        /// and EndUpdate keep the view from redrawing in between.
        /// </summary>
        private void _showReadCards(GaldavioCard newCard = null)
        {
            if (_readCards == null) _readCards = new List<GaldavioCard>();
            this.lstVwConfigReadCards.BeginUpdate();
            if (newCard != null)
            {
                this.lstVwConfigReadCards.AddObject(newCard);
            }
            else
            {
                this.lstVwConfigReadCards.SetObjects(_readCards);
            }

            // The battery voltage column is switched on once _readCards holds any ActiveCard,
            // Card11 or SIAC, and this method never hides it again. _addCardReadout adds the card
            // to _readCards before calling here, so the new card counts in this check.
            if (!this.hdrRdoBatteryVoltage.IsVisible)
            {
                if (_readCards.Any(item => item.CardType == CardType.ActiveCard || item.CardType == CardType.Card11 || item.CardType == CardType.SIAC))
                {
                    hdrRdoBatteryVoltage.IsVisible = true;
                    lstVwConfigReadCards.RebuildColumns();
                }
            }

            this.lstVwConfigReadCards.EndUpdate();
            // When "follow last entry" is checked and the view has items, the last item is
            // selected and scrolled into view.
            if (!mnuReadCardFollowLastEntry.Checked || lstVwConfigReadCards.Items.Count == 0) return;
            lstVwConfigReadCards.BringToFront();
            lstVwConfigReadCards.SelectedIndex = lstVwConfigReadCards.Items.Count - 1;
            lstVwConfigReadCards.SelectedItem.EnsureVisible();
        }

        /// <summary>
        /// Accepts a read card into _readCards, numbers it and shows it. A null card only reloads
        /// the whole view.
        /// </summary>
        private void _addCardReadout(GaldavioCard card, bool configCardView = false)
        {
            if (_readCards == null) _readCards = new List<GaldavioCard>();
            if (card != null)
            {
                // In normal reading with duplicates not allowed, a card whose SIID is already
                // listed is dropped without any view update.
                if (!configCardView && !btnConfigReadAllowDuplicates.Checked)
                {
                    if (_readCards.Any(item => item.Siid == card.Siid))
                    {
                        return;
                    }
                }
                // In config-card view without auto-apply, a card whose incoming Id matches a
                // listed card is not added again. The view is reloaded and its details are shown
                // in config mode instead.
                if (configCardView && chkConfigCardAutoApply.Checked == false) // just monitor the card once to display card data
                {
                    if (_readCards.Any(item => item.Id == card.Id))
                    {
                        _showReadCards(null);
                        _showCardDetails(card, true);
                        return;
                    }
                }

                // The new Id is one more than the largest existing Id, not the count, so Ids stay
                // unique after removals. For example, Ids 1, 2 and 5 give 6, and an empty list
                // gives 1.
                card.Id = _readCards.Count < 1 ? 1 : _readCards.Max(x => x.Id) + 1;
                _readCards.Add(card);
            }
            _showReadCards(card);
        }

        /// <summary>
        /// Switches the card panel to backup mode and shows _backupMemoryCards in the same list
        /// view used for read cards. The list is created empty on first use.
        /// </summary>
        private void _showBackupMemoryCards()
        {
            _showCardReadPanel(ReadCardViewMode.ShowCardBackup);
            if (_backupMemoryCards == null) _backupMemoryCards = new List<GaldavioCard>();
            this.lstVwConfigReadCards.BeginUpdate();
            this.lstVwConfigReadCards.SetObjects(_backupMemoryCards);
            // The columns are rebuilt after the panel switch so the view picks up any column
            // changes made by _showCardReadPanel.
            this.lstVwConfigReadCards.RebuildColumns();
            this.lstVwConfigReadCards.EndUpdate();
            // The view follows the last entry the same way as _showReadCards, selecting the last
            // backup card and scrolling it into view.
            if (!mnuReadCardFollowLastEntry.Checked || lstVwConfigReadCards.Items.Count == 0) return;
            lstVwConfigReadCards.BringToFront();
            lstVwConfigReadCards.SelectedIndex = lstVwConfigReadCards.Items.Count - 1;
            lstVwConfigReadCards.SelectedItem.EnsureVisible();
        }
    }
}
