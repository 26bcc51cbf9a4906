/*
 * Handles part of the main window's behaviour: the firmware update prompt, keyboard shortcuts,
 * device default-setting commands, exports, the read-card list with its saved layouts, and
 * printing. Every export follows the same path: seed an ExportSettings, show
 * Program.ExportFileShowDialog, read the edited settings back from Program.ExportFileForm, then
 * call ExportController and remember the folder and after-action in Program.Settings. Saved
 * layouts of lstVwConfigReadCards are ObjectListView state bytes kept as Base64 strings in
 * Program.Settings.CardReadViews. Each save or delete rebuilds the load and delete menus from that
 * dictionary. _readCardViewMode chooses the card collection to export and the title to print.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Taskbar;
using BrightIdeasSoftware;
using Ionic.Zip;
using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.Communication.UsbDevice;
using YAXLib;

namespace GaldaVio.ConfigPlus
{
  public partial class FormMain : Form
  {
    #region *** Verify for updates ***

    /// <summary>
    /// Asks before starting a firmware update check and names how long ago the last one ran.
    /// DateTime.MinValue means no earlier check, so only the question is shown. The day count is
    /// the absolute gap truncated to whole days: 30 hours gives 1 and the "yesterday" text, 5.7
    /// days gives 5 and the dated text.
    /// </summary>
    private void mnuCheckUpdatesFw_Click(object sender, EventArgs e)
    {
      
      string textYesterdayOrLastChecked = string.Empty;

      if (Program.Settings.FwUpdateLastCheck != DateTime.MinValue)
      {
        TimeSpan diff = Program.Settings.FwUpdateLastCheck.Subtract(DateTime.Now).Duration();
        switch ((int)diff.TotalDays)
        {
          case 0:
            textYesterdayOrLastChecked = Program.Localization.LoadStringResource("FormMain", "msgUpdateCheckToday", "Your last update check was today") + ".\n\n";
            break;
          case 1:
            textYesterdayOrLastChecked = Program.Localization.LoadStringResource("FormMain", "msgUpdateCheckYesterday", "Your last update check was yesterday") + ".\n\n";
            break;
          default:
            textYesterdayOrLastChecked = Program.Localization.LoadStringResource("FormMain", "msgUpdateCheckYesterday", "Your last update check was on {0:d} ({1:0} day(s) ago)", Program.Settings.FwUpdateLastCheck, (int)diff.TotalDays) + ".\n\n";
            break;
        }
      }

      if (MessageBox.Show(
            textYesterdayOrLastChecked + Program.Localization.LoadStringResource("FormMain", "msgCheckForUpdatesNow", "Check for updates now?"),
            Program.ProductName,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question)
          == DialogResult.No)
        return;

      // Set before the check starts, so the check runs with the manual flag already true.
      this._manualFwUpdateCheck = true;
      this._updateCheckFirmwareInit();
    }
    #endregion
    #region Key Handling

    /// <summary>
    /// While the device config panel is shown, holding Alt reveals btnConfigApplyNoTime and
    /// FormMain_KeyUp hides it again. Each Ctrl+Alt+D press raises _debugKeyStroke. Test mode flips
    /// only while the counter equals exactly 2: two presses toggle it, and a third press moves the
    /// counter to 3 and stops any further toggling.
    /// </summary>
    private void FormMain_KeyDown(object sender, KeyEventArgs e)
    {
      if (this.pnlConfigBsx7.Visible)
      {
        this.btnConfigApplyNoTime.Visible = ((ModifierKeys & Keys.Alt) != 0);
      }

      if (e.Control && e.Alt && e.KeyCode == Keys.D)
      {
        _debugKeyStroke++;
      }

      // Any KeyDown while the counter sits at 2 flips test mode again, not only the D press that
      // reached 2.
      if (_debugKeyStroke != 2)
        return;

      Program.TestMode = !Program.TestMode;
      this._setUnsetTestMode();
    }
    /// <summary>
    /// Enter runs the default action of the visible panel: apply on the config panel, or start on
    /// the firmware panel when btnViewFirmware is enabled. Nothing happens while
    /// Program.BackgroundForm is visible.
    /// </summary>
    private void FormMain_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (e.KeyChar == '\r')
      {
        if (Program.BackgroundForm != null && Program.BackgroundForm.Visible)
          return;

        if (this.pnlConfigBsx7.Visible && this.btnConfigApply.Enabled)
        {
          btnConfigApply_Click(this, new EventArgs());
          e.Handled = true;
        }
        else if (this.pnlConfigFirmware.Visible && this.btnViewFirmware.Enabled)
        {
          btnConfigFirmwareStart_Click(this, new EventArgs());
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Releasing a key re-syncs the Alt-only apply button, and a release that reports neither Ctrl
    /// nor Alt and is not D resets the debug counter. F5 triggers the refresh of whichever panel is
    /// visible. The three checks are independent, so every visible panel with an enabled refresh
    /// button is refreshed.
    /// </summary>
    private void FormMain_KeyUp(object sender, KeyEventArgs e)
    {
      if (this.pnlConfigBsx7.Visible)
      {
        this.btnConfigApplyNoTime.Visible = ((ModifierKeys & Keys.Alt) != 0);
      }

      // Releasing Ctrl, Alt or D does not clear the count, so the two D presses can be separate
      // releases while the modifiers stay down.
      if (!e.Control && !e.Alt && e.KeyCode != Keys.D)
      {
        _debugKeyStroke = 0;
      }

      if (e.KeyCode == Keys.F5)
      {
        if (this.btnConfigRefresh.Enabled && (this.pnlConfigBsx7.Visible || this.pnlConfigGalnera.Visible || this.pnlConfigGsmDn.Visible || this.pnlConfigSrrDongle.Visible))
        {
          this.btnConfigRefresh_Click(this, new EventArgs());
          e.SuppressKeyPress = true;
          e.Handled = true;
        }
        if (this.pnlConfigMemoryPunches.Visible && this.btnMemoryRefresh.Enabled)
        {
          btnMemoryRefresh_Click(this, new EventArgs());
          e.SuppressKeyPress = true;
          e.Handled = true;
        }
        if (this.pnlConfigReadCards.Visible && this.btnConfigReadCardsReRead.Enabled)
        {
          btnConfigReadCardsReRead_Click(this, new EventArgs());
          e.SuppressKeyPress = true;
          e.Handled = true;
        }

      }
    }
    #endregion

    #region *** Apply device configs to default ***

    /// <summary>
    /// Writes the current configuration through _writeDevice, passing true as the second argument,
    /// which this default-settings button relies on.
    /// </summary>
    private void btnConfigApplyDefault_Click(object sender, EventArgs e)
    {
      this._writeDevice(Action.NotSet, true, false);
    }
    /// <summary>
    /// Needs a selected connection and a confirmation first. The progress dialog is shown before
    /// the connection opens. If _openSiComm fails the method returns with no restore sent.
    /// </summary>
    private void btnConfigRevertDefault_Click(object sender, EventArgs e)
    {
      if (this._currentDevice == null)
      {
        MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."),
            Program.ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning);
        return;
      }

      if (MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "msgRestoreCurrentDefaultSettings", "Restore the current default settings in the device?"),
            Program.ProductName,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning) == DialogResult.No)
        return;

      Program.ProgressShowDialog(this, string.Empty);

      if (!this._openSiComm(this._currentDevice, this._currentTargetDevice, false))
        return;

      Program.SiComm.RestoreDefaultSettings();
    }

    /// <summary>
    /// Keeps both default-setting buttons in step with the menu check and saves the choice to
    /// settings.
    /// </summary>
    private void mnuShowApplyAsDefault_Click(object sender, EventArgs e)
    {
      this.btnConfigApplyDefault.Visible = this.mnuShowApplyAsDefault.Checked;
      this.btnConfigRevertDefault.Visible = this.mnuShowApplyAsDefault.Checked;
      Program.Settings.ShowDefaultSettingsCommands = this.mnuShowApplyAsDefault.Checked;
    }
    #endregion
    #region *** Export Raw [PRIVATE] ***

    /// <summary>
    /// Builds a text hex dump, one line per bytesPerLines bytes: an 8-digit hex offset, the hex
    /// bytes, then an ASCII column. Bytes below 32 show as '.'. Null or empty data returns an empty
    /// string. bytesPerLines must be positive, because zero makes the modulo throw
    /// DivideByZeroException. Example with 20 bytes and 16 per line: i=15 emits the line at offset
    /// 00000000h, dataPos becomes 16, and the last 4 bytes go out after the loop.
    /// </summary>
    private static string _getHexDumpString(IList<byte> data, int bytesPerLines)
    {
      if (data == null || data.Count < 1)
        return String.Empty;

      int dataPos = 0;
      var hexoutput = new StringBuilder();
      var ascoutput = new StringBuilder();
      var retvalue = new StringBuilder();
      for (int i = 0; i < data.Count; i++)
      {
        hexoutput.AppendFormat("{0:X2} ", data[i]);
        ascoutput.Append(data[i] >= 32 ? (char)data[i] : (char)46);

        // The i >= 1 guard stops a line ending at index 0. With bytesPerLines 1 the first line
        // therefore holds bytes 0 and 1.
        if (i >= 1 && ((i + 1) % bytesPerLines) == 0)
        {
          retvalue.AppendFormat("{0:X8}h: {1} ; {2}{3}", dataPos, hexoutput.ToString().Trim(), ascoutput, Environment.NewLine);
          // The ASCII builder holds one character per byte, so its length is the number of bytes
          // just written and moves the offset forward.
          dataPos = dataPos + ascoutput.Length;
          hexoutput = new StringBuilder();
          ascoutput = new StringBuilder();
        }
      }

      // Writes the leftover partial line only when the count is not a whole multiple of
      // bytesPerLines. The hex part is padded to bytesPerLines*3-1 characters, 47 for 16, so the
      // ';' lines up with full lines.
      if (dataPos < data.Count)
      {
        retvalue.AppendFormat("{0:X8}h: {1} ; {2}{3}", dataPos, hexoutput.ToString().Trim().PadRight((bytesPerLines * 3) - 1, ' '), ascoutput, Environment.NewLine);
      }

      return retvalue.ToString();
    }

    /// <summary>
    /// Writes a prepared raw text (contents) to a file in the RawCardMem format. Cancelling the
    /// dialog leaves the settings untouched. The last export folder and after-action are saved only
    /// on success.
    /// </summary>
    private void _exportRawDataToFile(string targetFileName, string contents)
    {
      var exportSettings = new ExportSettings
      {
        FileName = targetFileName,
        Action = Program.Settings.ExportLastAfterAction,
        FieldSeparator = ";",
        FieldDelimiter = string.Empty,
        Format = ExportFormat.RawCardMem
      };

      // Show the save file dialog
      if (!Program.ExportFileShowDialog(this, exportSettings))
        return;

      // The dialog holds the settings the user edited, so these replace the seeded object before
      // the export.
      exportSettings = Program.ExportFileForm.ExportSettings;

      if (ExportController.ExportToRawFile(exportSettings, contents))
      {
        // The success message appears only when the chosen after-action is AskWhatToDo.
        if (Program.ExportFileForm.ExportSettings.Action == ExportAfterAction.AskWhatToDo)
        {
          MessageBox.Show(
              Program.Localization.LoadStringResource("FormMain", "msgExportSuccessful", "Export to file successful."),
              Program.ProductName,
              MessageBoxButtons.OK,
              MessageBoxIcon.Information);
        }

        Program.Settings.ExportLastPath = Path.GetDirectoryName(Program.ExportFileForm.ExportSettings.FileName);
        Program.Settings.ExportLastAfterAction = Program.ExportFileForm.ExportSettings.Action;
      }
      else
      {
        MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "errExportFailed", "Export to file failed."),
            Program.ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
      }
    }
    #endregion
    #region *** Export cards to CSV ***

    /// <summary>
    /// Exports card data objects, not list rows. In the backup view the device's backup memory
    /// cards are exported, otherwise the session's read cards.
    /// </summary>
    private void _exportCardsToCsvFile(string targetFileName)
    {
      var exportSettings = new ExportSettings
      {
        FileName = targetFileName,
        Action = Program.Settings.ExportLastAfterAction,
        FieldSeparator = ";",
        FieldDelimiter = string.Empty,
        Format = ExportFormat.Csv
      };

      // Show the save file dialog
      if (!Program.ExportFileShowDialog(this, exportSettings))
        return;

      exportSettings = Program.ExportFileForm.ExportSettings;
      // A connected print station in printout mode supplies its mass start time to the export. Any
      // other case passes an empty CardPunchData.
      exportSettings.PrintoutMassStartTime = Program.SiComm.Device != null && Program.SiComm.Device.Product.ProductType == PrototypeProductType.PrintStation && Program.SiComm.Device.OperatingMode == OperatingMode.Printout
        ? Program.SiComm.Device.MassStartTime
        : new CardPunchData();

      if (ExportController.ExportToFile(exportSettings, _readCardViewMode == ReadCardViewMode.ShowCardBackup ? _backupMemoryCards : _readCards))
      {
        if (Program.ExportFileForm.ExportSettings.Action == ExportAfterAction.AskWhatToDo)
        {
          MessageBox.Show(
              Program.Localization.LoadStringResource("FormMain", "msgExportSuccessful", "Export to file successful."),
              Program.ProductName,
              MessageBoxButtons.OK,
              MessageBoxIcon.Information);
        }

        Program.Settings.ExportLastPath = Path.GetDirectoryName(Program.ExportFileForm.ExportSettings.FileName);
        Program.Settings.ExportLastAfterAction = Program.ExportFileForm.ExportSettings.Action;
      }
      else
      {
        MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "errExportFailed", "Export to file failed."),
            Program.ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
      }
    }
    #endregion
    #region *** Export punches to csv ***

    /// <summary>
    /// Same flow as the card export, with _backupMemoryPunches as the data. The mass start time is
    /// chosen by the same print-station rule.
    /// </summary>
    private void _exportPunchesToCsvFile(string targetFileName)
    {
      var exportSettings = new ExportSettings
      {
        FileName = targetFileName,
        Action = Program.Settings.ExportLastAfterAction,
        FieldSeparator = ";",
        FieldDelimiter = string.Empty,
        Format = ExportFormat.Csv
      };

      if (!Program.ExportFileShowDialog(this, exportSettings))
        return;

      exportSettings = Program.ExportFileForm.ExportSettings;
      exportSettings.PrintoutMassStartTime = Program.SiComm.Device != null && Program.SiComm.Device.Product.ProductType == PrototypeProductType.PrintStation && Program.SiComm.Device.OperatingMode == OperatingMode.Printout
        ? Program.SiComm.Device.MassStartTime
        : new CardPunchData();

      if (ExportController.ExportToFile(exportSettings, _backupMemoryPunches))
      {
        if (Program.ExportFileForm.ExportSettings.Action == ExportAfterAction.AskWhatToDo)
        {
          MessageBox.Show(
              Program.Localization.LoadStringResource("FormMain", "msgExportSuccessful", "Export to file successful."),
              Program.ProductName,
              MessageBoxButtons.OK,
              MessageBoxIcon.Information);
        }

        Program.Settings.ExportLastPath = Path.GetDirectoryName(Program.ExportFileForm.ExportSettings.FileName);
        Program.Settings.ExportLastAfterAction = Program.ExportFileForm.ExportSettings.Action;
      }
      else
      {
        MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "errExportFailed", "Export to file failed."),
            Program.ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
      }
    }
    #endregion

    #region *** Export ListView entries to CSV ***

    /// <summary>
    /// Exports the given ObjectListView itself, so the file follows the list's current rows and
    /// columns rather than the underlying collection.
    /// </summary>
    private void _exportToCsvFile(string targetFileName, ObjectListView listViewToExport)
    {
      var exportSettings = new ExportSettings
      {
        FileName = targetFileName,
        Action = Program.Settings.ExportLastAfterAction,
        FieldSeparator = ";",
        FieldDelimiter = string.Empty,
        Format = ExportFormat.Csv
      };

      if (!Program.ExportFileShowDialog(this, exportSettings))
        return;

      exportSettings = Program.ExportFileForm.ExportSettings;

      if (ExportController.ExportToFile(exportSettings, listViewToExport))
      {
        if (Program.ExportFileForm.ExportSettings.Action == ExportAfterAction.AskWhatToDo)
        {
          MessageBox.Show(
              Program.Localization.LoadStringResource("FormMain", "msgExportSuccessful", "Export to file successful."),
              Program.ProductName,
              MessageBoxButtons.OK,
              MessageBoxIcon.Information);
        }

        Program.Settings.ExportLastPath = Path.GetDirectoryName(Program.ExportFileForm.ExportSettings.FileName);
        Program.Settings.ExportLastAfterAction = Program.ExportFileForm.ExportSettings.Action;
      }
      else
      {
        MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "errExportFailed", "Export to file failed."),
            Program.ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
      }
    }
    #endregion

    #region *** MemReadForm -> btnMemoryExport_Click ***
    /// <summary>
    /// The default file name uses the last export folder, or Documents when none is stored, plus
    /// "control_" and the device serial. With no device the name becomes "control_.csv".
    /// </summary>
    private void btnMemoryExport_Click(object sender, EventArgs e)
    {
      var deviceName = (Program.SiComm.Device != null) ? Program.SiComm.Device.SerialNumber : string.Empty;
      var targetFileName = KnownFolders.GetPath(KnownFolder.Documents, false);

      if (!string.IsNullOrEmpty(Program.Settings.ExportLastPath))
        targetFileName = Program.Settings.ExportLastPath;

      targetFileName = Path.Combine(targetFileName, "control_" + deviceName + ".csv");
      this._exportPunchesToCsvFile(targetFileName);
    }
    #endregion

    #region *** Config -> Read Cards -> btnConfigReadCardsClear_Click ***

    /// <summary>
    /// Clearing is ignored in the backup view, and the confirmation defaults to No. The device-side
    /// read list in SiComm is cleared first when SiComm exists. Then the local list is replaced,
    /// _addCardReadout runs with null, and the card UI resets.
    /// </summary>
    private void btnConfigReadCardsClear_Click(object sender, EventArgs e)
    {
      if (_readCardViewMode == ReadCardViewMode.ShowCardBackup)
      {
        return;
      }

      if (
          MessageBox.Show(
              Program.Localization.LoadStringResource("FormMain", "msgClearListQuestion", "Do you really want to clear the list?"),
              Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
          == DialogResult.No)
        return;

      if (Program.SiComm != null)
        Program.SiComm.ClearCardReadList();

      this._readCards = new List<GaldavioCard>();
      this._addCardReadout(null, false);
      this._siCardResetConfigUi();
    }
    #endregion

    #region *** Config -> Read Cards -> mnuConfigReadCardsExport_Click ***

    /// <summary>
    /// Exports what lstVwConfigReadCards shows (see _exportToCsvFile), under a
    /// "readcard_&lt;serial&gt;.csv" default name.
    /// </summary>
    private void mnuConfigReadCardsExport_Click(object sender, EventArgs e)
    {
      var deviceName = (Program.SiComm.Device != null) ? Program.SiComm.Device.SerialNumber : string.Empty;
      var targetFileName = KnownFolders.GetPath(KnownFolder.Documents, false);

      if (!string.IsNullOrEmpty(Program.Settings.ExportLastPath))
        targetFileName = Program.Settings.ExportLastPath;

      targetFileName = Path.Combine(targetFileName, "readcard_" + deviceName + ".csv");
      this._exportToCsvFile(targetFileName, lstVwConfigReadCards);
    }
    #endregion
    #region *** Config -> Read Cards -> mnuConfigCardReadExportFullList_Click ***

    /// <summary>
    /// Same default name as the list export, but exports the full card collection through
    /// _exportCardsToCsvFile.
    /// </summary>
    private void mnuConfigCardReadExportFullList_Click(object sender, EventArgs e)
    {
      var deviceName = (Program.SiComm.Device != null) ? Program.SiComm.Device.SerialNumber : string.Empty;
      var targetFileName = KnownFolders.GetPath(KnownFolder.Documents, false);

      if (!string.IsNullOrEmpty(Program.Settings.ExportLastPath))
        targetFileName = Program.Settings.ExportLastPath;

      targetFileName = Path.Combine(targetFileName, "readcard_" + deviceName + ".csv");
      this._exportCardsToCsvFile(targetFileName);
    }
    #endregion

    #region *** Config -> Read Cards -> lstVwConfigReadCards_SelectedIndexChanged  ***

    /// <summary>
    /// Shows the selected card's details. The second argument is true only when btnViewConfigCards
    /// is both visible and checked.
    /// </summary>
    private void lstVwConfigReadCards_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (lstVwConfigReadCards.SelectedItem == null)
        return;

      var card = (GaldavioCard)lstVwConfigReadCards.SelectedObject;
      this._showCardDetails(card, btnViewConfigCards.Visible && btnViewConfigCards.Checked);
    }
    #endregion

    #region *** Duplicate read cards ***

    /// <summary>
    /// Without a SiComm the toggle is forced off and gets the off icon, so it cannot show an
    /// unapplied state. Otherwise the flag goes to SiComm and settings, and the icon follows it.
    /// </summary>
    private void chkCardReadAllowDuplicates_CheckedChanged(object sender, EventArgs e)
    {
      if (Program.SiComm == null)
      {
        this.btnConfigReadAllowDuplicates.CheckState = CheckState.Unchecked;
        this.btnConfigReadAllowDuplicates.Image = Properties.Resources.card_duplicates0_32px;
        return;
      }

      Program.SiComm.AllowCardReadDuplicates = this.btnConfigReadAllowDuplicates.Checked;
      Program.Settings.CardReadAllowDuplicates = this.btnConfigReadAllowDuplicates.Checked;
      this.btnConfigReadAllowDuplicates.Image = (this.btnConfigReadAllowDuplicates.Checked)
        ? Properties.Resources.card_duplicates1_32px
        : Properties.Resources.card_duplicates0_32px;
    }
    #endregion

    #region *** Config -> Read Cards Details -> Views ***

    /// <summary>
    /// Rebuilds both view menus from Program.Settings.CardReadViews. Old items are unhooked before
    /// Clear, so discarded items keep no handler references. The fixed entry and the designer
    /// separator are re-added first each time. Only keys that are non-empty and at most 200
    /// characters get menu items.
    /// </summary>
    private void _cardReadBuildViewsMenu()
    {
      foreach (ToolStripItem item in this.mnuReadCardsLoadView.DropDownItems)
        item.Click -= _readCardsLoadViewMenuItemClick;
      foreach (ToolStripItem item in this.mnuReadCardsDeleteView.DropDownItems)
        item.Click -= _readCardsDeleteViewMenuItemClick;

      this.mnuReadCardsLoadView.DropDownItems.Clear();
      this.mnuReadCardsDeleteView.DropDownItems.Clear();

      ToolStripMenuItem defaultViewItem = new ToolStripMenuItem
      {
        Name = "mnuReadCardsLoadDefaultView",
        Size = this.mnuReadCardsLoadView.Size,
        Text = Program.Localization.LoadStringResource("FormMain", "msgDefaultView", "Default view")
      };
      defaultViewItem.Click += _readCardsLoadDefaultViewMenuItemClick;
      this.mnuReadCardsLoadView.DropDownItems.Add(defaultViewItem);
      this.mnuReadCardsLoadView.DropDownItems.Add(this.mnuReadCardsLoadViewSep);

      defaultViewItem = new ToolStripMenuItem
      {
        Name = "mnuReadCardsDeleteAllViews",
        Size = this.mnuReadCardsLoadView.Size,
        Text = Program.Localization.LoadStringResource("FormMain", "msgDeleteAllViews", "Delete all views")
      };
      defaultViewItem.Click += this.mnuReadCardsDeleteAllViews_Click;
      this.mnuReadCardsDeleteView.DropDownItems.Add(defaultViewItem);
      this.mnuReadCardsDeleteView.DropDownItems.Add(this.mnuReadCardsDeleteViewSep);

      if (Program.Settings.CardReadViews == null || Program.Settings.CardReadViews.Count == 0)
        return;

      foreach (var item in Program.Settings.CardReadViews.Where(item => !string.IsNullOrEmpty(item.Key) && item.Key.Length <= 200))
      {
        // The name prefixes are what the click handlers test. The item Text holds the raw
        // dictionary key they look up.
        var subItem = new ToolStripMenuItem { Name = "cardReadViewKey" + item.Key, Size = this.mnuReadCardsLoadView.Size, Text = item.Key };
        subItem.Click += _readCardsLoadViewMenuItemClick;
        this.mnuReadCardsLoadView.DropDownItems.Add(subItem);

        subItem = new ToolStripMenuItem { Name = "cardDeleteViewKey" + item.Key, Size = this.mnuReadCardsLoadView.Size, Text = item.Key };
        subItem.Click += _readCardsDeleteViewMenuItemClick;
        this.mnuReadCardsDeleteView.DropDownItems.Add(subItem);
      }
    }

    /// <summary>
    /// Stores the list's SaveState bytes as Base64 under key, overwriting an existing entry with
    /// the same key.
    /// </summary>
    private void _cardReadSaveView(string key)
    {
      if (Program.Settings.CardReadViews == null)
        Program.Settings.CardReadViews = new Dictionary<string, string>();

      string valueToSave = Convert.ToBase64String(this.lstVwConfigReadCards.SaveState());
      if (Program.Settings.CardReadViews.ContainsKey(key))
        Program.Settings.CardReadViews[key] = valueToSave;
      else
        Program.Settings.CardReadViews.Add(key, valueToSave);
    }

    /// <summary>
    /// Loads a named view. A missing key or empty value does nothing. A value that is not valid
    /// Base64 is logged and skipped, and no error box is shown. Valid bytes go to the byte[]
    /// overload.
    /// </summary>
    private void _cardReadLoadView(string settingsKey)
    {
      if (Program.Settings.CardReadViews == null || !Program.Settings.CardReadViews.ContainsKey(settingsKey))
        return;

      if (string.IsNullOrEmpty(Program.Settings.CardReadViews[settingsKey]))
        return;

      byte[] valueToLoad = null;
      try
      {
        valueToLoad = Convert.FromBase64String(Program.Settings.CardReadViews[settingsKey]);
      }
      catch (Exception ex)
      {
        Program.OnLogEvent("Failed to convert stored view '" + settingsKey + "' from settings.", ex);
        return;
      }

      _cardReadLoadView(valueToLoad);
    }

    /// <summary>
    /// Removes a saved view. A missing dictionary or key is a no-op.
    /// </summary>
    private static void _cardReadDeleteView(string settingsKey)
    {
      if (Program.Settings.CardReadViews == null || !Program.Settings.CardReadViews.ContainsKey(settingsKey))
        return;

      Program.Settings.CardReadViews.Remove(settingsKey);
    }

    /// <summary>
    /// Applies saved state bytes to the list, and null does nothing. If RestoreState returns false,
    /// the bytes are logged as hex at ComDebug level and an error box is shown.
    /// </summary>
    private void _cardReadLoadView(byte[] restoreValue)
    {
      if (restoreValue == null)
        return;

      if (!this.lstVwConfigReadCards.RestoreState(restoreValue))
      {
        Program.OnLogEvent("Failed to restore the state of the card read list view, the setting to be restored should have been: " + BitConverter.ToString(restoreValue), LogLevel.ComDebug);
        MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "errRestoreViewFailed", "Failed to restore the view."),
            Program.ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Asks for a view name until it can be saved. Cancel or an empty name aborts. A new name goes
    /// straight to saving. For an existing name, Yes overwrites, Cancel aborts, and No asks again
    /// with the typed name still filled in through the ref argument. A name longer than 200
    /// characters is saved but not listed by _cardReadBuildViewsMenu.
    /// </summary>
    private void mnuReadCardsSaveView_Click(object sender, EventArgs e)
    {
      string viewName = string.Empty;
      do
      {
        if (
            Helper.InputBox(this, Program.Localization.LoadStringResource("FormMain", "msgEnterViewSaveName", "Enter a save name for the current view:"), Program.ProductName + " - " +
                 Program.Localization.LoadStringResource("FormMain", "msgViewSaveAs", "Save view as..."), MessageBoxIcon.Question, ref viewName)
            == DialogResult.Cancel)
          return;

        if (string.IsNullOrEmpty(viewName))
          return;

        if (Program.Settings.CardReadViews == null || !Program.Settings.CardReadViews.ContainsKey(viewName))
          break;

        DialogResult overwritedialogResult = MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "msgOverwriteExistingView", "A view called '{0}' has already been created.\nDo you want to overwrite?", viewName),
            Program.ProductName,
            MessageBoxButtons.YesNoCancel,
            MessageBoxIcon.Warning);

        if (overwritedialogResult == DialogResult.Cancel)
          return;
        if (overwritedialogResult == DialogResult.Yes)
          break;
      } while (true);

      // The menu is rebuilt after saving so the new name shows up right away.
      _cardReadSaveView(viewName);
      _cardReadBuildViewsMenu();
    }

    /// <summary>
    /// After confirmation, restores the layout bytes held in _cardReadDefaultView. If they are
    /// null, _cardReadLoadView leaves the list unchanged.
    /// </summary>
    private void _readCardsLoadDefaultViewMenuItemClick(object sender, EventArgs e)
    {
      if (MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "msgResetDefaultView", "This will reset to the default view for this table. All unsaved changes to the table layout will be discarded.\n\nDo you want to continue?"),
            Program.ProductName,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning) == DialogResult.No)
        return;

      this._cardReadLoadView(this._cardReadDefaultView);
    }

    /// <summary>
    /// The sender must be a ToolStripMenuItem. The name prefix limits this to items built by
    /// _cardReadBuildViewsMenu, and the item text is the key removed from settings.
    /// </summary>
    private void _readCardsDeleteViewMenuItemClick(object sender, EventArgs e)
    {
      var menuItem = (ToolStripMenuItem)sender;

      if (!menuItem.Name.StartsWith("cardDeleteViewKey")) return;

      if (MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "msgDeleteView", "Are you sure you want to delete the view '{0}'?", menuItem.Text),
            Program.ProductName,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning) == DialogResult.No)
        return;

      _cardReadDeleteView(menuItem.Text);
      this._cardReadBuildViewsMenu();
    }

    /// <summary>
    /// Loads the view whose key is the clicked item's text, only for items carrying the load
    /// prefix.
    /// </summary>
    private void _readCardsLoadViewMenuItemClick(object sender, EventArgs e)
    {
      var menuItem = (ToolStripMenuItem)sender;

      if (!menuItem.Name.StartsWith("cardReadViewKey"))
        return;

      this._cardReadLoadView(menuItem.Text);
    }

    /// <summary>
    /// Needs a selected card with non-empty detail text. The preview opens at half the form's
    /// client width and full height, and prints rtfPrintDocument.
    /// </summary>
    private void mnuConfigCardReadPrintDetails_Click(object sender, EventArgs e)
    {
      if (this.lstVwConfigReadCards.SelectedIndex < 0 || string.IsNullOrEmpty(rtfConfigReadCardsDetail.Text))
      {
        MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "msgPleaseSelectCard", "Please select a card."),
            Program.ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning);
        return;
      }

      this.rtfPrintPreviewDlg.Document = this.rtfPrintDocument;
      this.rtfPrintPreviewDlg.ClientSize = new Size(this.ClientSize.Width / 2, ClientSize.Height);
      this.rtfPrintPreviewDlg.ShowDialog(this);
    }
    /// <summary>
    /// Applies the page setup to the previewed document, then invalidates the preview so it is
    /// redrawn with the new printer and page settings.
    /// </summary>
    private void printerSettingsDialog_PrintClick(object sender, EventArgs e)
    {
      if (this.rtfPrintPreviewDlg.Document == null)
        return;

      var printSetupDlg = new PageSetupDialog
      {
        PrinterSettings = this.rtfPrintPreviewDlg.Document.PrinterSettings,
        EnableMetric = true,
        PageSettings = this.rtfPrintPreviewDlg.Document.DefaultPageSettings
      };

      if (printSetupDlg.ShowDialog() != DialogResult.OK)
        return;

      this.rtfPrintPreviewDlg.Document.PrinterSettings = printSetupDlg.PrinterSettings;
      this.rtfPrintPreviewDlg.Document.DefaultPageSettings = printSetupDlg.PageSettings;
      this.rtfPrintPreviewDlg.PrintPreviewControl.InvalidatePreview();
      return;
    }

    /// <summary>
    /// Resets the page counter and the character start before every print or preview pass. Without
    /// this, a second pass would continue from where the last one stopped.
    /// </summary>
    private void rtfPrintDocument_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
    {
      this._currentPageNumber = 1;
      this._rtfPrintCharFrom = 0;
    }
    /// <summary>
    /// RichTextBoxPrinter.Print advances _rtfPrintCharFrom by reference, and its return value
    /// decides whether another page is requested. An exception shows the message and cancels the
    /// print job.
    /// </summary>
    private void rtfPrintDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
    {
      try
      {
        e.HasMorePages = RichTextBoxPrinter.Print(this.rtfConfigReadCardsDetail, ref _rtfPrintCharFrom, e);
      }
      catch (Exception ex)
      {
        MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "errPrintoutFailed", "Printout error occured") + ": " + ex.Message,
            Program.ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
        e.Cancel = true;
      }
    }

    /// <summary>
    /// An empty list is refused. The print title follows the view mode, and the backup title
    /// includes the connected device's serial number.
    /// </summary>
    private void mnuConfigCardReadPrintList_Click(object sender, EventArgs e)
    {
      if (this.lstVwConfigReadCards.Items.Count == 0)
      {
        MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "errCardListEmpty", "The card list is empty."),
            Program.ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning);
        return;
      }

      var readListTitle = Program.Localization.LoadStringResource("FormMain", "msgReadCards", "Read cards");
      switch (this._readCardViewMode)
      {
        case ReadCardViewMode.ConfigCard:
          readListTitle = Program.Localization.LoadStringResource("FormMain", "msgConfigureCards", "Configured cards");
          break;

        case ReadCardViewMode.NewSiacBattery:
          readListTitle = Program.Localization.LoadStringResource("FormMain", "msgNewBatteryCards", "New cards battery");
          break;

        case ReadCardViewMode.ShowCardBackup:
          readListTitle = Program.Localization.LoadStringResource("FormMain", "msgBackupMemoryContents", "Backup memory contents of device #{0}", Program.SiComm.Device.SerialNumber);
          break;

      }

      var printer = new FormPrintListView(this.lstVwConfigReadCards, readListTitle);
      printer.ShowDialog();
    }

    #endregion
    #region *** Config -> Read Cards Details -> Views [Delete Views] ***

    /// <summary>
    /// After confirmation, replaces all saved views with an empty dictionary and rebuilds both
    /// menus so only the fixed entries remain.
    /// </summary>
    private void mnuReadCardsDeleteAllViews_Click(object sender, EventArgs e)
    {
      if (MessageBox.Show(
            Program.Localization.LoadStringResource("FormMain", "msgDeleteViewConfirmation", "Are you sure you want to delete all custom views?"),
            Program.ProductName,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning) == DialogResult.No)
        return;

      Program.Settings.CardReadViews = new Dictionary<string, string>();
      this._cardReadBuildViewsMenu();
    }

    #endregion

    #region *** Memory dump punches list view to printer ***
    /// <summary>
    /// Prints the memory punch list, titled with the connected device's serial number.
    /// </summary>
    private void btnMemoryPrint_Click(object sender, EventArgs e)
    {
      var printer = new FormPrintListView(this.lstVwConfigMemory,
          Program.Localization.LoadStringResource("FormMain", "msgBackupMemoryContents", "Backup memory contents of device #{0}", Program.SiComm.Device.SerialNumber));
      printer.ShowDialog();
    }
    #endregion
  }
}
