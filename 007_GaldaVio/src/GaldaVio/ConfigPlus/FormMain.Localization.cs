/*
 * Re-applies the current UI language to the main form whenever the language-changed handler runs.
 * Most strings come from Program.Localization.LoadStringResource using a section name, a key and
 * English text for that key. First the language selector and the MsgBoxEx button captions are
 * refreshed. Then a generic pass localizes the form's controls. After that, explicit assignments
 * set the texts that pass does not cover: list-view header menus, column headers, menu items,
 * tool-strip tool tips, ToolTip components and combo box item lists. Because these assignments run
 * after the generic pass, they decide the final text wherever both touch the same property. A few
 * texts also mix in live values from Program.SiComm, Program.Settings, Program.ProductName and the
 * form's _currentTargetDevice field.
 */
using System;
using System.Threading;
using System.Resources;
using System.Diagnostics;
using System.Windows.Forms;
using YAXLib;
using BrightIdeasSoftware;
using System.CodeDom.Compiler;
using Microsoft.Win32;
using ListViewPrinter;
using GaldaVio.Communication;
using GaldaVio.Localization;
using GaldaVio.ConfigPlus.Resources;
using System.Linq;
using Microsoft.WindowsAPICodePack.Dialogs;
using Ionic.Zip;

namespace GaldaVio.ConfigPlus
{
	/// <summary>
	///   The main form for the GaldaVio ConfigPlus software
	/// </summary>
	public partial class FormMain : Form
    {
        #region FormMain Events

        #region GaldaVio.Localization.Localization

        /// <summary>
        /// Language-change handler that rebuilds every localized text on this form in one
        /// synchronous pass. sender and e are never read, so the handler can be called directly
        /// with null arguments and behaves the same. All work touches WinForms controls, so it must
        /// run on the form's UI thread.
        /// </summary>
        private void _uiLanguageChanged (Object sender, EventArgs e)
        {
            // The language selector is refreshed before any text is reloaded, so the selector
            // already reflects the new language when the rest of the form changes.
            _uiLanguageShowInComboBox ();

            // MsgBoxEx captions are static, so they affect every message box shown afterwards, not
            // just this form's. The '&' marks the following letter as the keyboard access key in
            // WinForms, so "&OK" underlines O and Alt+O presses the button. Translations should
            // keep one '&' in front of their own access letter.
            MsgBoxEx.ButtonTextOk = Program.Localization.LoadStringResource ("FormMain", "msgOk", "&OK");
            // The Cancel caption is read from the "FormExportFile" section, key "btnCancel", and
            // not from "FormMain". Editing the FormMain translations will not change this caption.
            // Only the FormExportFile entry does.
            MsgBoxEx.ButtonTextCancel = Program.Localization.LoadStringResource ("FormExportFile", "btnCancel", "&Cancel");
            MsgBoxEx.ButtonTextYes = Program.Localization.LoadStringResource ("FormMain", "msgYes", "&Yes");
            MsgBoxEx.ButtonTextNo = Program.Localization.LoadStringResource ("FormMain", "msgNo", "&No");
            MsgBoxEx.ButtonTextAbort = Program.Localization.LoadStringResource ("FormMain", "msgAbort", "&Abort");
            MsgBoxEx.ButtonTextRetry = Program.Localization.LoadStringResource ("FormMain", "msgRetry", "&Retry");
            MsgBoxEx.ButtonTextIgnore = Program.Localization.LoadStringResource ("FormMain", "msgIgnore", "&Ignore");

            // Generic pass that applies the loaded language to this form's controls. It runs
            // before the explicit assignments below, so any property set both here and below ends
            // up with the value from below.
            GaldaVio.Localization.Localization.GetLocalizationToControl (Program.Localization, this);

            // The localized word is joined to ": {0}" before String.Format runs, and the current
            // baud rate from Program.SiComm then fills {0}. For example, "Baudrate" and a rate of
            // 38400 give "Baudrate: 38400". Because the translation becomes part of the format
            // string, a translation containing '{' or '}' would make String.Format throw a
            // FormatException. The rate is read only at the moment this handler runs.
            lblBaudrate.Text = String.Format (Program.Localization.LoadStringResource ("FormMain", "msgBaudrate", "Baudrate") + ": {0}", Program.SiComm.CurrentBaudRate);
            // Each chained assignment copies one string into all three list views: memory, read
            // cards and view punch. Their header context menus are therefore always labelled the
            // same. The "'{0}'" in these texts is not formatted here. It is stored as is, and the
            // ObjectListView control fills {0} with the column title when it builds its header
            // menu. Translations must keep the {0} placeholder.
            lstVwConfigMemory.MenuLabelSortAscending = lstVwConfigReadCards.MenuLabelSortAscending = lstVwViewPunch.MenuLabelSortAscending = Program.Localization.LoadStringResource ("FormMain", "menuLabelSortAscending", "Sort ascending by '{0}'");
            lstVwConfigMemory.MenuLabelSortDescending = lstVwConfigReadCards.MenuLabelSortDescending = lstVwViewPunch.MenuLabelSortDescending = Program.Localization.LoadStringResource ("FormMain", "menuLabelSortDescending", "Sort descending by '{0}'");
            lstVwConfigMemory.MenuLabelGroupBy = lstVwConfigReadCards.MenuLabelGroupBy = lstVwViewPunch.MenuLabelGroupBy = Program.Localization.LoadStringResource ("FormMain", "menuLabelGroupBy", "Group by '{0}'");
            lstVwConfigMemory.MenuLabelLockGroupingOn = lstVwConfigReadCards.MenuLabelLockGroupingOn = lstVwViewPunch.MenuLabelLockGroupingOn = Program.Localization.LoadStringResource ("FormMain", "menuLabelLockGroupingOn", "Lock grouping on '{0}'");
            lstVwConfigMemory.MenuLabelUnlockGroupingOn = lstVwConfigReadCards.MenuLabelUnlockGroupingOn = lstVwViewPunch.MenuLabelUnlockGroupingOn = Program.Localization.LoadStringResource ("FormMain", "menuLabelUnlockGroupingOn", "Unlock grouping from '{0}'");
            // Labels without a placeholder, such as "Turn off groups" and "Unsort", are shown as
            // is in the header menu of all three lists.
            lstVwConfigMemory.MenuLabelTurnOffGroups = lstVwConfigReadCards.MenuLabelTurnOffGroups = lstVwViewPunch.MenuLabelTurnOffGroups = Program.Localization.LoadStringResource ("FormMain", "menuLabelTurnOffGroups", "Turn off groups");
            lstVwConfigMemory.MenuLabelUnsort = lstVwConfigReadCards.MenuLabelUnsort = lstVwViewPunch.MenuLabelUnsort = Program.Localization.LoadStringResource ("FormMain", "menuLabelUnsort", "Unsort");
            lstVwConfigMemory.MenuLabelColumns = lstVwConfigReadCards.MenuLabelColumns = lstVwViewPunch.MenuLabelColumns = Program.Localization.LoadStringResource ("FormMain", "menuLabelColumns", "Columns");
            // From here through the column-selection title, the strings label the column chooser
            // of the three lists: the menu entry, move and show/hide actions, OK/Cancel, and the
            // dialog title and prompt.
            lstVwConfigMemory.MenuLabelSelectColumns = lstVwConfigReadCards.MenuLabelSelectColumns = lstVwViewPunch.MenuLabelSelectColumns = Program.Localization.LoadStringResource ("FormMain", "menuLabelSelectColumns", "Select columns...");
            lstVwConfigMemory.MenuLabelMoveUp = lstVwConfigReadCards.MenuLabelMoveUp = lstVwViewPunch.MenuLabelMoveUp = Program.Localization.LoadStringResource ("FormMain", "menuLabelMoveUp", "Move up");
            lstVwConfigMemory.MenuLabelMoveDown = lstVwConfigReadCards.MenuLabelMoveDown = lstVwViewPunch.MenuLabelMoveDown = Program.Localization.LoadStringResource ("FormMain", "menuLabelMoveDown", "Move down");
            lstVwConfigMemory.MenuLabelShow = lstVwConfigReadCards.MenuLabelShow = lstVwViewPunch.MenuLabelShow = Program.Localization.LoadStringResource ("FormMain", "menuLabelShow", "Show");
            lstVwConfigMemory.MenuLabelHide = lstVwConfigReadCards.MenuLabelHide = lstVwViewPunch.MenuLabelHide = Program.Localization.LoadStringResource ("FormMain", "menuLabelHide", "Hide");
            // These OK/Cancel texts come from keys "menuLabelOk" and "menuLabelCancel". They are
            // separate from the MsgBoxEx captions set at the top, so message boxes and the column
            // chooser can be translated differently.
            lstVwConfigMemory.MenuLabelOk = lstVwConfigReadCards.MenuLabelOk = lstVwViewPunch.MenuLabelOk = Program.Localization.LoadStringResource ("FormMain", "menuLabelOk", "OK");
            lstVwConfigMemory.MenuLabelCancel = lstVwConfigReadCards.MenuLabelCancel = lstVwViewPunch.MenuLabelCancel = Program.Localization.LoadStringResource ("FormMain", "menuLabelCancel", "Cancel");
            lstVwConfigMemory.MenuLabelColumnSelection = lstVwConfigReadCards.MenuLabelColumnSelection = lstVwViewPunch.MenuLabelColumnSelection = Program.Localization.LoadStringResource ("FormMain", "menuLabelColumnSelection", "Column selection");
            lstVwConfigMemory.MenuLabelColumnSelectionTitle = lstVwConfigReadCards.MenuLabelColumnSelectionTitle = lstVwViewPunch.MenuLabelColumnSelectionTitle = Program.Localization.LoadStringResource ("FormMain", "menuLabelColumnSelectionTitle", "Choose the columns you want to see in this list.");
            // Column headers of the memory punch list (hdrMemPun*) come first, followed by the
            // card readout columns (hdrRdo*). Each hdrRdo* header has its own key.
            hdrMemPunBatteryVoltage.Text = Program.Localization.LoadStringResource ("FormMain", "hdrMemPunBatteryVoltage", "Battery voltage");
            hdrMemPunControlTime.Text = Program.Localization.LoadStringResource ("FormMain", "hdrMemPunControlTime", "Control time");
            hdrMemPunSerialNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrMemPunSerialNo", "Serial no");
            // hdrMemPunSiid and hdrRdoSiid both default to "SIID" but use different keys, so each
            // list's SIID column is translated on its own.
            hdrMemPunSiid.Text = Program.Localization.LoadStringResource ("FormMain", "hdrMemPunSiid", "SIID");
            hdrRdoBatteryDate.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoBatteryDate", "Battery date");
            // hdrMemPunBatteryVoltage is assigned a second time here. Its final text therefore
            // comes from key "hdrRdoBatteryVoltage" (default "Voltage"), and the
            // "hdrMemPunBatteryVoltage" value loaded a few statements above is overwritten. Both
            // headers end up with the same text.
            hdrMemPunBatteryVoltage.Text = hdrRdoBatteryVoltage.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoBatteryVoltage", "Voltage");
            hdrRdoBattLowThreshold.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoBattLowThreshold", "Bat Low Threshold");
            hdrRdoCardType.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoCardType", "Card type");
            hdrRdoCharacterSet.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoCharacterSet", "Character set");
            // The "CN" and "DOW" headers come in one pair per record kind: check, clear, finish,
            // finish_r, start and start_r. Each pair has its own key, so a translator can
            // abbreviate them differently.
            hdrRdoCheckCodeNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoCheckCodeNo", "Check CN");
            hdrRdoCheckDow.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoCheckDow", "Check DOW");
            hdrRdoCheckTime.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoCheckTime", "Check time");
            hdrRdoCity.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoCity", "City");
            hdrRdoClass.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoClass", "Class");
            hdrRdoClearCodeNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoClearCodeNo", "Clear CN");
            hdrRdoClearCounter.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoClearCounter", "Clear count");
            hdrRdoClearDow.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoClearDow", "Clear DOW");
            hdrRdoClearTime.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoClearTime", "Clear time");
            hdrRdoClub.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoClub", "Club");
            hdrRdoCountry.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoCountry", "Country");
            hdrRdoDateOfBirth.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoDateOfBirth", "Date of birth");
            hdrRdoEmail.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoEmail", "Email");
            hdrRdoFeedbackSel.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoFeedbackSel", "Feedback signal");
            hdrRdoFinishCodeNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoFinishCodeNo", "Finish CN");
            hdrRdoFinishDow.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoFinishDow", "Finish DOW");
            // The key names "hdrRdoFinishrCodeNo", "hdrRdoFinishrDow" and "hdrRdoFinishrTime" are
            // used exactly as spelled. A resource entry must match this spelling to be found.
            hdrRdoFinishrCodeNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoFinishrCodeNo", "Finish_r CN");
            hdrRdoFinishrDow.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoFinishrDow", "Finish_r DOW");
            hdrRdoFinishrTime.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoFinishrTime", "Finish_r time");
            hdrRdoFinishTime.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoFinishTime", "Finish time");
            // Personal-data columns from first name through zip code are plain one-to-one key
            // lookups with no formatting.
            hdrRdoFirstName.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoFirstName", "First name");
            hdrRdoHardwareVersion.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoHardwareVersion", "Hardware version");
            hdrRdoMobile.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoMobile", "Mobile");
            hdrRdoPhone.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoPhone", "Phone");
            hdrRdoProductionDate.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoProductionDate", "Production date");
            hdrRdoReadDt.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoReadDt", "Read at");
            hdrRdoRecordsCount.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoRecordsCount", "Records");
            hdrRdoSex.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoSex", "Sex");
            // Both SIAC headers (battery-low flag and partner SIID) are plain lookups in the same
            // way.
            hdrRdoSiacBatteryLow.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoSiacBatteryLow", "Is battery low");
            hdrRdoSiacPartnerSiid.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoSiacPartnerSiid", "SIAC Partner SIID");
            hdrRdoSiid.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoSiid", "SIID");
            hdrRdoSoftwareVersion.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoSoftwareVersion", "Software version");
            hdrRdoStartCodeNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoStartCodeNo", "Start CN");
            hdrRdoStartDow.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoStartDow", "Start DOW");
            hdrRdoStartNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoStartNo", "Start no");
            // The start_r headers mirror the finish_r headers above, using the "Startr" key
            // spelling.
            hdrRdoStartrCodeNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoStartrCodeNo", "Start_r CN");
            hdrRdoStartrDow.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoStartrDow", "Start_r DOW");
            hdrRdoStartrTime.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoStartrTime", "Start_r time");
            hdrRdoStartTime.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoStartTime", "Start time");
            hdrRdoStreet.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoStreet", "Street");
            hdrRdoSurName.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoSurName", "Sur name");
            hdrRdoZipCode.Text = Program.Localization.LoadStringResource ("FormMain", "hdrRdoZipCode", "Zip code");

            // From here, each statement gives a memory punch header and a view punch header one
            // shared string from a "hdrViewPunch*" key. For these columns, the "hdrMemPun*" names
            // never have keys of their own.
            hdrMemPunBattLow.Text = hdrViewPunchBattLow.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchBattLow", "Battery");
            hdrMemPunBeaconMode.Text = hdrViewPunchBeaconMode.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchBeaconMode", "Beacon mode");
            hdrMemPunCardFull.Text = hdrViewPunchCardFull.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchCardFull", "SI-Card");
            // "CN" is the shared code number column title for both punch lists.
            hdrMemPunCodeNo.Text = hdrViewPunchCodeNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchCodeNo", "CN");
            // Read at below is set only on the view-punch list.
            hdrMemPunDateTime.Text = hdrViewPunchDateTime.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchDateTime", "Punch time");
            // The day-of-week, gate, mode and radio columns follow the same shared-key pattern as
            // the battery and beacon columns above.
            hdrMemPunDow.Text = hdrViewPunchDow.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchDow", "DOW");
            hdrMemPunGateMode.Text = hdrViewPunchGateMode.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchGateMode", "Gate");
            hdrMemPunOpMode.Text = hdrViewPunchOpMode.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchOpMode", "Mode");
            hdrMemPunRadio.Text = hdrViewPunchRadio.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchRadio", "Radio");
            // Only the view punch list gets a read-at header in this block.
            hdrViewPunchReadAt.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchReadAt", "Read at");
            // The SIAC count and number columns are shared between both punch lists, using keys
            // "hdrViewPunchSiacCount" and "hdrViewPunchSiacNo".
            hdrMemPunSiacCount.Text = hdrViewPunchSiacCount.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchSiacCount", "Count");
            hdrMemPunSiacNo.Text = hdrViewPunchSiacNo.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchSiacNo", "No");
            // The SIID and RSSI headers are set only on the view punch list. The memory list's
            // SIID column already took its text from "hdrMemPunSiid" above.
            hdrViewPunchSiid.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchSiid", "SIID");
            hdrViewPunchRssi.Text = Program.Localization.LoadStringResource ("FormMain", "hdrViewPunchRssi", "RSSI Information");
            // Menu item texts are set directly on the menu items. A trailing "..." in the English
            // text is part of the resource string, so translations must include it themselves if
            // wanted.
            mnuMemoryExportRaw.Text = Program.Localization.LoadStringResource ("FormMain", "mnuMemoryExportRaw", "Export raw backup data...");
            mnuMemoryExportView.Text = Program.Localization.LoadStringResource ("FormMain", "mnuMemoryExportView", "Export current view...");
            mnuConfigCardReadExportCurrentRaw.Text = Program.Localization.LoadStringResource ("FormMain", "mnuConfigCardReadExportCurrentRaw", "Export current card raw memory...");
            mnuConfigExportRaw.Text = Program.Localization.LoadStringResource ("FormMain", "mnuConfigExportRaw", "Export raw system memory...");
            // mnuListViewCards has the same English text as mnuMemoryExportView but reads its own
            // key. The two menus can therefore differ once translated.
            mnuListViewCards.Text = Program.Localization.LoadStringResource ("FormMain", "mnuListViewCards", "Export current view...");
            mnuConfigCardReadExportCurrentView.Text = Program.Localization.LoadStringResource ("FormMain", "mnuConfigCardReadExportCurrentView", "Export current view");
            mnuConfigCardReadExportFullList.Text = Program.Localization.LoadStringResource ("FormMain", "mnuConfigCardReadExportFullList", "Export full detail list");
            mnuConfigCardReadPrintDetails.Text = Program.Localization.LoadStringResource ("FormMain", "mnuConfigCardReadPrintDetails", "Print current card details");
            mnuConfigCardReadPrintList.Text = Program.Localization.LoadStringResource ("FormMain", "mnuConfigCardReadPrintList", "Print card list");
            // Items for the read-cards context menu follow, from "Follow last entry" through "Save
            // view", each with its own key.
            mnuReadCardFollowLastEntry.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardFollowLastEntry", "Follow last entry");
            mnuReadCardsDeleteCard.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardsDeleteCard", "Delete card");
            mnuReadCardsDeleteView.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardsDeleteView", "Delete view");
            mnuReadCardsDeleteAllViews.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardsDeleteAllViews", "Delete all views");
            mnuReadCardsEmptyList.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardsEmptyList", "Empty list");
            mnuReadCardsExportToFile.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardsExportToFile", "Export to file");
            mnuReadCardsLoadView.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardsLoadView", "Load view");
            mnuReadCardsPrintCardDetails.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardsPrintCardDetails", "Print current card details");
            mnuReadCardsPrintCardList.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardsPrintCardList", "Print card list");
            mnuReadCardsSaveView.Text = Program.Localization.LoadStringResource ("FormMain", "mnuReadCardsSaveView", "Save view");
            // Mode markers are upper-cased and wrapped in "·: " and " :·". For example, "Test
            // mode" becomes "·: TEST MODE :·". String.ToUpper() with no arguments uses the current
            // thread culture, so the casing of the result depends on that culture.
            mnuDebugMode.Text = "·: " + Program.Localization.LoadStringResource ("FormMain", "msgTestMode", "Test mode").ToUpper () + " :·";
            mnuExpertMode.Text = "·: " + Program.Localization.LoadStringResource ("FormMain", "msgExpert", "Expert").ToUpper () + " :·";
            // The English text here is lower-case "portable", which still shows as "·: PORTABLE
            // :·" because of ToUpper().
            mnuPortableMode.Text = "·: " + Program.Localization.LoadStringResource ("FormMain", "msgPortable", "portable").ToUpper () + " :·";
            // The printer menu items for updating the XML print layout and resetting to factory
            // defaults are plain lookups.
            mnuUpdatePrintoutXmlFile.Text = Program.Localization.LoadStringResource ("FormMain", "mnuUpdatePrintoutXmlFile", "Update print layout in XML file...");
            mnuResetPrinterToFactoryDefaults.Text = Program.Localization.LoadStringResource ("FormMain", "mnuResetPrinterToFactoryDefaults", "Reset printer to factory defaults");
            // Tool strip items are given their hints through ToolTipText, not through a ToolTip
            // component. The key names end in "ToolTip" or "Tt", and some tool tips list their
            // keyboard shortcut in brackets inside the text itself.
            btnConfigApply.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigApplyToolTip", "Apply settings to the device [Enter]");
            btnConfigApplyNoTime.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigApplyNoTimeTt", "Apply settings to the device without setting the time for the device.");
            btnConfigExport.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigExportToolTip", "Export...");
            // A "\n" in the English text is a real newline, so this tool tip shows on two lines.
            // Translations can break lines the same way.
            btnConfigApplyDefault.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigApplyDefaultToolTip", "Apply settings to the device and make these settings the default settings\nthat can be recovered with standard master mode of SI-BS8 master station");
            btnConfigFirmwareCheckUpdate.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigFirmwareCheckUpdateToolTip", "Check for firmware updates");
            btnConfigFirmwareStart.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigFirmwareStartToolTip", "Start firmware update process");
            btnConfigReadAllowDuplicates.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigReadAllowDuplicatesToolTip", "Check for firmware updates on the internet");
            btnConfigReadAllowSubSeconds.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigReadAllowSubSecondsToolTip", "Read SIAC sub seconds from memory (where available)");
            btnConfigReadCardsClear.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigReadCardsClearToolTip", "Empty list");
            btnConfigReadCardsDetailPanel.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigReadCardsDetailPanelToolTip", "Show/hide card detail panel");
            // btnConfigReadCardsReRead and btnMemoryRefresh share the English text "Re-read
            // backup" but use separate keys.
            btnConfigReadCardsReRead.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigReadCardsReReadToolTip", "Re-read backup");
            btnConfigRefresh.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigRefreshToolTip", "Re-read settings [F5]");
            btnConfigRevert.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigRevertToolTip", "Revert to the current device settings");
            btnConfigRevertDefault.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigRevertDefaultToolTip", "Restore the device default settings that have been stored in advance");
            btnConfigSwitchOff.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnConfigSwitchOffToolTip", "Switch off device after write");
            btnDevicesRefresh.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnDevicesRefreshToolTip", "Refresh device list");
            btnMemoryRefresh.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnMemoryRefreshToolTip", "Re-read backup");
            // Tool tips for the navigation buttons follow, from Home through card configuration.
            // Each has its own key.
            btnHomeScreen.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnHomeScreenToolTip", "Home");
            btnViewSettings.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnViewSettingsToolTip", "Manage device settings");
            btnViewBackup.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnViewBackupToolTip", "Read device backup");
            btnViewClock.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnViewClockToolTip", "Check and set device time");
            btnViewFirmware.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnViewFirmwareToolTip", "Update device firmware");
            btnViewPunches.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnViewPunchesToolTip", "View punches");
            btnViewReadCards.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnViewReadCardsToolTip", "Read SI-Cards");
            btnViewConfigCards.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "btnViewConfigCardsToolTip", "Configure Si-Card settings");
            // The label shows the localized prefix, ": " and the device log path from
            // Program.Settings. The path is read only when this handler runs. For example, "Device
            // log file" with a path of C:\log.txt gives "Device log file: C:\log.txt".
            lblProtocolFile.Text = Program.Localization.LoadStringResource ("FormMain", "msgDeviceLogFile", "Device log file") + ": " + Program.Settings.CurrentDeviceLogFilePath;
            lblProtocolFile.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "lblProtocolFileToolTip", "Current device log file - Double click to navigate to the file");
            pgrBarFirmwareUpdate.ToolTipText = Program.Localization.LoadStringResource ("FormMain", "pgrBarFirmwareUpdateToolTip", "Downloading firmware update");
            // ToolTipTitle sets the heading shown above every tip of that ToolTip component.
            // toolTipDefault serves the control hints below, and toolTipDisabled has its own
            // heading.
            toolTipDefault.ToolTipTitle = Program.Localization.LoadStringResource ("FormMain", "toolTipDefaultToolTip", "Quick help");
            toolTipDisabled.ToolTipTitle = Program.Localization.LoadStringResource ("FormMain", "toolTipDisabledToolTip", "Setting not available");


            // This overload takes a value after the English text. The "{0}" in the string is
            // filled with Program.ProductName, giving "Welcome to " followed by the product name.
            lblWelcomeTitle.Text = Program.Localization.LoadStringResource ("FormMain", "lblWelcomeTitle", "Welcome to {0}", Program.ProductName);
            // The string literal "585" fills the "{0}" in this hint. Translations must keep {0} so
            // the value still appears.
            lblConfigBcFlagsHint.Text = Program.Localization.LoadStringResource ("FormMain", "lblConfigBcFlagsHint", "This feature is available\nwith firmware {0} or later.", "585");

            // fast object list view
            lstVwConfigReadCards.EmptyListMsg = "- " + Program.Localization.LoadStringResource ("FormMain", "msgListViewConfigCardsEmpty", "Put a GaldaVio card in your device to read it") + " -";

            // button and labels
            btnTargetDevice.Text = (_currentTargetDevice == TargetDevice.RemoteDevice) ? " " + Program.Localization.LoadStringResource ("FormMain", "msgRemote", "Remote") : " " + Program.Localization.LoadStringResource ("FormMain", "msgDirect", "Direct");
            // A full stop is appended after the looked-up word in code, so the translation of
            // "msgOpModeClear" must not end with its own full stop, or two will appear.
            lnkLblClearMassStartTime.Text = Program.Localization.LoadStringResource ("FormMain", "msgOpModeClear", "Clear") + ".";

            // tooltips
            toolTipDefault.SetToolTip (btnTargetDevice, Program.Localization.LoadStringResource ("FormMain", "btnTargetDeviceToolTip", "Select if the device should be connected 'direct' (main station itself)\nor 'remote' (base station on top of the main station)"));
            // From here, tool tips are attached to ordinary controls through
            // toolTipDefault.SetToolTip. Each call replaces any tip that component already held
            // for that control, so calling this handler again leaves one tip per control and not
            // duplicates.
            toolTipDefault.SetToolTip (lstDevices, Program.Localization.LoadStringResource ("FormMain", "lstDevicesToolTip", "Select the device you want to connect to.\nDouble click an item to read the device directly."));
            // The battery usage panel and its usage label both use key "txtConfigBsUsageTt", so
            // they always show the same tip.
            toolTipDefault.SetToolTip (pnlConfigBsBatteryUsage, Program.Localization.LoadStringResource ("FormMain", "txtConfigBsUsageTt", "Estimated remaining battery life (percentage) as measured by the device."));
            toolTipDefault.SetToolTip (lblConfigBsVoltage, Program.Localization.LoadStringResource ("FormMain", "txtConfigBsVoltageTt", "Voltage as measured by the device"));
            toolTipDefault.SetToolTip (lblConfigBsUsage, Program.Localization.LoadStringResource ("FormMain", "txtConfigBsUsageTt", "Estimated remaining battery life (percentage) as measured by the device."));
            toolTipDefault.SetToolTip (lblConfigBsBattery, Program.Localization.LoadStringResource ("FormMain", "lblConfigBsBatteryTt", "Battery details for the device"));
            // Key "lblConfigRtcValueTt" is reused for all five clock labels in this block, so one
            // translation covers all of them.
            toolTipDefault.SetToolTip (lblSetTimeRtcDiffValue, Program.Localization.LoadStringResource ("FormMain", "lblConfigRtcValueTt", "This shows the current device time and the difference to the computer clock."));
            toolTipDefault.SetToolTip (lblSetTimeRtcValue, Program.Localization.LoadStringResource ("FormMain", "lblConfigRtcValueTt", "This shows the current device time and the difference to the computer clock."));
            // The key is spelled "lnkLblConfigGsnDnOpTimeDefaultTt" while the control is named
            // Gsm. The resource entry must use the key spelling to be found.
            toolTipDefault.SetToolTip (lnkLblConfigGsmDnOpTimeDefault, Program.Localization.LoadStringResource ("FormMain", "lnkLblConfigGsnDnOpTimeDefaultTt", "Set default operating time for the current device."));
            toolTipDefault.SetToolTip (chkConfigFlipDisplay, Program.Localization.LoadStringResource ("FormMain", "chkConfigFlipDisplayTt", "If this setting is enabled the display will be flipped horizontally."));
            toolTipDefault.SetToolTip (chkConfigOpticalFeedback, Program.Localization.LoadStringResource ("FormMain", "chkConfigOpticalFeedbackTt", "If this setting is enabled the station will blink on action."));
            // This tool tip spans four lines through "\n". It is one resource entry, so a
            // translation replaces all of it at once.
            toolTipDefault.SetToolTip (chkConfigLegacyProtocol, Program.Localization.LoadStringResource ("FormMain", "chkConfigLegacyProtocolTt", "Use the legacy data protocol for BS4 and BS6.\nYou are recommended to not check this settings except for special reasons (for example old event software)\nThis protocol has various drawbacks compared to the extended (default) data protocol.\nNew device features and card types (Card10/11/SIAC) are not fully supported in this mode."));
            toolTipDefault.SetToolTip (chkConfigStopFullBck, Program.Localization.LoadStringResource ("FormMain", "chkConfigStopFullBckTt", "Enable this setting to let the station stop working when its backup memory is full."));
            // The English text covers two cases, plain stations and readout/printout stations. It
            // is still a single resource entry.
            toolTipDefault.SetToolTip (chkConfigAutosend, Program.Localization.LoadStringResource ("FormMain", "chkConfigAutosendTt", "Enable this setting to let the station automatically send the punch record it created to the computer.\nIf the stations operating mode is Readout or Printout, the card will automatically be read and send to the computer."));
            toolTipDefault.SetToolTip (chkConfigAcousticalFeedback, Program.Localization.LoadStringResource ("FormMain", "chkConfigAcousticalFeedbackTt", "If this setting is enabled the device will beep on action."));
            toolTipDefault.SetToolTip (chkConfigCard6Ext, Program.Localization.LoadStringResource ("FormMain", "chkConfigCard6ExtTt", "Use this settings to enable SI-Card6 to have 192 punches in its internal memory."));
            toolTipDefault.SetToolTip (chkConfigSprint, Program.Localization.LoadStringResource ("FormMain", "chkConfigSprintTt", "Use this settings to have fractions of a second resolution for Start and Finish records in your SI-Card."));
            // The beacon mode combo box and its label share key "cmbConfigBeaconModeTt". The same
            // holds for the radio mode pair right below.
            toolTipDefault.SetToolTip (cmbConfigBeaconMode, Program.Localization.LoadStringResource ("FormMain", "cmbConfigBeaconModeTt", "Change this setting to influence the time taking mechanism of the device for the GaldaVio ActiveCard.\nPunching mode will record the time as soon as the GaldaVio ActiveCard crosses the range.\nTiming mode will record the time at the highest detection point (like a virtual finish line)."));
            toolTipDefault.SetToolTip (lblConfigBcTimingMode, Program.Localization.LoadStringResource ("FormMain", "cmbConfigBeaconModeTt", "Change this setting to influence the time taking mechanism of the device for the GaldaVio ActiveCard.\nPunching mode will record the time as soon as the GaldaVio ActiveCard crosses the range.\nTiming mode will record the time at the highest detection point (like a virtual finish line)."));
            toolTipDefault.SetToolTip (cmbConfigBcRadioMode, Program.Localization.LoadStringResource ("FormMain", "cmbConfigBcRadioModeTt", "Enable radio send out for the GaldaVio ActiveCard.\nIf this setting is enabled, the device will instruct an incoming SIAC to send its data to a SRR receiving device (SRR dongle, BS12-GSMDN)."));
            toolTipDefault.SetToolTip (lblConfigBcRadioMode, Program.Localization.LoadStringResource ("FormMain", "cmbConfigBcRadioModeTt", "Enable radio send out for the GaldaVio ActiveCard.\nIf this setting is enabled, the device will instruct an incoming SIAC to send its data to a SRR receiving device (SRR dongle, BS12-GSMDN)."));
            toolTipDefault.SetToolTip (lblConfigBsBatteryDate, Program.Localization.LoadStringResource ("FormMain", "lblConfigBsBatteryDateTt", "This is the date when the device battery has been installed."));
            // The two last-modification labels share key "lblConfigBsLastModifTt".
            toolTipDefault.SetToolTip (lblConfigBsLastModif, Program.Localization.LoadStringResource ("FormMain", "lblConfigBsLastModifTt", "Shows the last modification date and time of the device settings"));
            toolTipDefault.SetToolTip (lblConfigLastModification, Program.Localization.LoadStringResource ("FormMain", "lblConfigBsLastModifTt", "Shows the last modification date and time of the device settings"));
            // The code number label and the code number up-down control share key
            // "udConfigCodeNumberTt". The number ranges in this text are only display text in this
            // method and are not applied to any control here.
            toolTipDefault.SetToolTip (lblConfigBsCodeNumber, Program.Localization.LoadStringResource ("FormMain", "udConfigCodeNumberTt", "Indicates the identifier number of the device that is written to the SI-Card\nto distinguish between the different check points.\n\nValid number range: 1 - 511\nRecommended values depending on operating mode:\nReadout -- 15\nPrintout -- 11\nControl -- 31 - 511\nStart, Finish, Clear, Check -- 1 - 30"));
            toolTipDefault.SetToolTip (lnkLblConfigSyncRtc, Program.Localization.LoadStringResource ("FormMain", "lnkLblConfigSyncRtcTt", "Sync the real time clock of the device now. This will not change the device settings or clear the backup memory."));
            toolTipDefault.SetToolTip (chkConfigIncrementCodeNumber, Program.Localization.LoadStringResource ("FormMain", "chkConfigIncrementCodeNumberTt", "Auto increment code number after settings have been written"));
            // The minimum, maximum and recommended operating times are only tool tip text here.
            // Nothing in this method sets or checks the value of txtConfigOperatingTime.
            toolTipDefault.SetToolTip (txtConfigOperatingTime, Program.Localization.LoadStringResource ("FormMain", "txtConfigOperatingTimeTt", "Min:  00:02:00 (2 minutes)\nMax: 95:59:00 (95 h 59 minutes)\n\nRecommended values:\nPrintout -- 2 minutes\nReadout -- 1 hour\nBC modes -- 12 hours\nStart, Finish, Clear, Check, Control and others -- 4 hours"));
            toolTipDefault.SetToolTip (udConfigCodeNumber, Program.Localization.LoadStringResource ("FormMain", "udConfigCodeNumberTt", "Indicates the identifier number of the device that is written to the SI-Card\nto distinguish between the different check points.\n\nValid number range: 1 - 511\nRecommended values depending on operating mode:\nReadout -- 15\nPrintout -- 11\nControl -- 31 - 511\nStart, Finish, Clear, Check -- 1 - 30"));
            toolTipDefault.SetToolTip (lblConfigRtcDiffValue, Program.Localization.LoadStringResource ("FormMain", "lblConfigRtcValueTt", "This shows the current device time and the difference to the computer clock."));
            toolTipDefault.SetToolTip (lnkLblConfigOpTimeDefault, Program.Localization.LoadStringResource ("FormMain", "lnkLblConfigOpTimeDefaultTt", "Set default operating time for the current device\n\nPrintout -- 2 minutes\nReadout -- 1 hour\nBC modes -- 12 hours\nStart, Finish, Clear, Check, Control and others -- 4 hours"));
            // This is the longest single tip. Its blank line "\n\n" separates paragraphs inside
            // the one tool tip.
            toolTipDefault.SetToolTip (lblConfigBsOperatingTime, Program.Localization.LoadStringResource ("FormMain", "lblConfigBsOperatingTimeTt", "Indicates the time after which the device switches to standby or off mode.\nBS7/8 can be woken up again with a direct punch.\nBS11 turns off and stays off when operating time is expired.\n\nFor direct punching the operating time is reset each time the station directly talks to a SI-Card.\n\nFor remote punching (AIR+ modes) the operating time does NOT reset when a GaldaVio ActiveCard passes by."));
            toolTipDefault.SetToolTip (lblConfigRtcValue, Program.Localization.LoadStringResource ("FormMain", "lblConfigRtcValueTt", "This shows the current device time and the difference to the computer clock."));
            toolTipDefault.SetToolTip (lblConfigBsRtc, Program.Localization.LoadStringResource ("FormMain", "lblConfigRtcValueTt", "This shows the current device time and the difference to the computer clock."));
            // The key "chkFeedbackAutoApplyTt" does not follow the control's name,
            // chkConfigCardAutoApply. The resource must use the key as written.
            toolTipDefault.SetToolTip (chkConfigCardAutoApply, Program.Localization.LoadStringResource ("FormMain", "chkFeedbackAutoApplyTt", "Automatically set the feedback signal when the card has been inserted."));

            // combo boxes and labels
            lblConfigCardAddressNs.Text = lblConfigCardCityNs.Text = lblConfigCardClubNs.Text = lblConfigCardDobNs.Text = lblConfigCardFirstNameNs.Text = lblConfigCardLastNameNs.Text = lblConfigCardMailNs.Text = lblConfigCardNatNs.Text = lblConfigCardPhoneNs.Text = lblConfigCardSexNs.Text = lblConfigCardZipCodeNs.Text = Program.Localization.LoadStringResource ("FormMain", "msgPersonalFieldNotSupported", "(not supported)");
            // Combo box items are passed as one '|'-separated string. The localized list comes
            // second and the English list third, so the helper receives both versions item for
            // item. For example, "Red|Blue" describes a two-item list. The English list is written
            // twice: once as the text for the key and once as the third argument.
            GaldaVio.Localization.Localization.GetLocalizationToComboBox (cmbConfigBcRadioMode, Program.Localization.LoadStringResource ("FormMain", "cmbConfigBcRadioMode", "No radio|Send last record|Send all unsent records|Send all card contents"), "No radio|Send last record|Send all unsent records|Send all card contents");
            GaldaVio.Localization.Localization.GetLocalizationToComboBox (cmbConfigBeaconMode, Program.Localization.LoadStringResource ("FormMain", "cmbConfigBeaconMode", "Punching mode|Timing mode"), "Punching mode|Timing mode");
            GaldaVio.Localization.Localization.GetLocalizationToComboBox (cmbConfigGsmDnHandshake, Program.Localization.LoadStringResource ("FormMain", "cmbConfigGsmDnHandshake", "Handshake - Software flow control|Autosend (default)"), "Handshake - Software flow control|Autosend (default)");
            // The SRR channel combo box has exactly two items in its English list, Red and Blue.
            GaldaVio.Localization.Localization.GetLocalizationToComboBox (cmbConfigSrrChannel, Program.Localization.LoadStringResource ("FormMain", "cmbConfigSrrChannel", "Red|Blue"), "Red|Blue");
            GaldaVio.Localization.Localization.GetLocalizationToComboBox (cmbConfigSrrProtocol, Program.Localization.LoadStringResource ("FormMain", "cmbConfigSrrProtocol", "Basic protocol (compatible mode)|AIR+ protocol (enhanced mode)"), "Basic protocol (compatible mode)|AIR+ protocol (enhanced mode)");
            GaldaVio.Localization.Localization.GetLocalizationToComboBox (cmbConfigSrrTelegram, Program.Localization.LoadStringResource ("FormMain", "cmbConfigSrrTelegram", "Send no acknowledge|Send acknowledge (default)"), "Send no acknowledge|Send acknowledge (default)");
            // The card feedback combo box lists four entries in English: Short, Default, Long and
            // Blink only.
            GaldaVio.Localization.Localization.GetLocalizationToComboBox (cmbConfigCardFeedback, Program.Localization.LoadStringResource ("FormMain", "cmbConfigCardFeedback", "Short|Default|Long|Blink only"), "Short|Default|Long|Blink only");
            // The key "cmbConfigCardCharset" differs from the control name cmbConfigCardsCharset.
            // The resource must use the key spelling.
            GaldaVio.Localization.Localization.GetLocalizationToComboBox (cmbConfigCardsCharset, Program.Localization.LoadStringResource ("FormMain", "cmbConfigCardCharset", "MCP7830 compatible (default)|Chinese Traditional"), "MCP7830 compatible (default)|Chinese Traditional");
        }
        #endregion

        #endregion

    }
}
