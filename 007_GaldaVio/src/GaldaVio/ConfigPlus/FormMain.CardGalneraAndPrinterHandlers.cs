/*
 * Event handlers of the main window for the card configuration page, the Galnera course and
 * battery display, printout stations and a serial printer. The card handlers keep the auto-read,
 * auto-apply, feedback and personal-data checkboxes consistent with each other. They also push the
 * resulting read mode, beep flag and character set into Program.SiComm. Device commands check
 * their preconditions, ask for confirmation, open the connection through _openSiComm and show the
 * progress dialog before starting a Program.SiComm operation, and none of them closes that dialog
 * on success. The printer reset talks to the printer directly over a serial connection, probes two
 * baud rates with the user's help and checks each command by the response the printer echoes back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Common;
using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
  /// <summary>Main Window</summary>
  public partial class FormMain : Form
  {
    private void picBanner_Click(object sender, EventArgs e)
    {
      // Opens the banner's web address through the shell, with an empty argument string.
      Helper.ShellExecuteEx(@"https://www.vendor.example", "");
    }

    private void chkConfigCardAutoRead_CheckedChanged(object sender, EventArgs e)
    {
      // Checking auto-read clears auto-apply, so this handler never leaves both modes selected.
      if (chkConfigCardAutoRead.Checked) chkConfigCardAutoApply.Checked = false;
      // The beep on completed reads follows the auto-apply box, not the auto-read box, and is
      // requested only while auto-apply is off.
      Program.SiComm.DoSingleBeepWhenCardConfigReadComplete = !chkConfigCardAutoApply.Checked;
      // Either mode needs continuous card reading; with both boxes cleared the reader is set to
      // Never.
      Program.SiComm.CardsReadMode = (chkConfigCardAutoRead.Checked || chkConfigCardAutoApply.Checked) ? CardsReadMode.Continuous : CardsReadMode.Never;
    }

    private void chkConfigCardFeedback_CheckedChanged(object sender, EventArgs e)
    {
      // Feedback options can be edited only when feedback is checked and auto-apply is off.
      cmbConfigCardFeedback.Enabled = (!chkConfigCardAutoApply.Checked && chkConfigCardFeedback.Checked);

      // Apply is enabled only if at least one of feedback or personal data is checked, auto-apply
      // is off and a card is currently present. Example: feedback checked, auto-apply off and no
      // card gives a disabled button.
      if (chkConfigCardFeedback.Checked || chkConfigCardPersonalData.Checked)
        btnConfigCardApply.Enabled = (!chkConfigCardAutoApply.Checked && Program.SiComm.IsSiCardPresent);      
      else btnConfigCardApply.Enabled = false;
    }

    private void chkConfigCardPersonalData_CheckedChanged(object sender, EventArgs e)
    {
      // The personal-data panel and the charset combo are enabled together, under the same rule as
      // the feedback combo: personal data checked and auto-apply off.
      pnlConfigCardPersonalData.Enabled = cmbConfigCardsCharset.Enabled = (!chkConfigCardAutoApply.Checked && chkConfigCardPersonalData.Checked);

      // Same Apply-button rule as in chkConfigCardFeedback_CheckedChanged; the two copies must
      // stay identical or the button state will depend on which box changed last.
      if (chkConfigCardFeedback.Checked || chkConfigCardPersonalData.Checked)
        btnConfigCardApply.Enabled = (!chkConfigCardAutoApply.Checked && Program.SiComm.IsSiCardPresent);
      else btnConfigCardApply.Enabled = false;
    }

    private void btnConfigCardsRead_Click(object sender, EventArgs e)
    {
      // Without a selected connection nothing is read and only a warning is shown.
      if (_currentDevice == null)
      {
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."),
          Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      // The progress text names the SIID of the current card when Program.SiComm exists, otherwise
      // a generic wait text is used.
      string message = (Program.SiComm != null) ? Program.Localization.LoadStringResource("FormMain", "msgReadingSiCard",
        "Reading SI-Card #{0}", Program.SiComm.CurrentSiid) : Program.Localization.LoadStringResource("FormMain", "msgPleaseWait", "Please wait...");

      Program.ProgressShowDialog(this, message);

      try
      {
        // GetSiCardData(false) starts the read; on success this handler leaves the progress dialog
        // open.
        Program.SiComm.GetSiCardData(false);
      }
      catch (Exception ex)
      {
        // On failure the progress dialog is closed before the exception is logged and its message
        // shown.
        Program.ProgressCloseDialog();
        Program.OnLogEvent("SI-Card action failed.", ex);
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgReadingSiCard", "SI-Card action failed:") + " " + ex.Message,
          Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    private void chkConfigCardFirstNameIsSiid_CheckedChanged(object sender, EventArgs e)
    {
      // Ignored while the checkbox is disabled, so changes made to a disabled box leave the
      // first-name field alone.
      if (!chkConfigCardFirstNameIsSiid.Enabled) return;
      if (chkConfigCardFirstNameIsSiid.Checked)
      {
        // While checked, the first name mirrors the current card's SIID, or is emptied when no
        // card is present, and is locked against editing; unchecking only unlocks the field and
        // keeps its text.
        txtConfigCardFirstName.Text = (Program.SiComm.IsSiCardPresent) ? Program.SiComm.CurrentSiid : string.Empty;
        txtConfigCardFirstName.Enabled = false;
      }
      else txtConfigCardFirstName.Enabled = true;
    }

    private void lnkLblConfigCardClearFields_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // No is the default button, so pressing Enter keeps the fields.
      if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgClearPersonalDataFields", "Clear all personal data fields?"),
        Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No) return;
      // Clears the eleven personal-data text boxes; checkboxes and the charset choice are left
      // unchanged.
      txtConfigCardFirstName.Text = string.Empty;
      txtConfigCardLastName.Text = string.Empty;
      txtConfigCardClub.Text = string.Empty;
      txtConfigCardDoB.Text = string.Empty;
      txtConfigCardSex.Text = string.Empty;
      txtConfigCardMail.Text = string.Empty;
      txtConfigCardAddress.Text = string.Empty;
      txtConfigCardZipCode.Text = string.Empty;
      txtConfigCardCity.Text = string.Empty;
      txtConfigCardNat.Text = string.Empty;
      txtConfigCardPhone.Text = string.Empty;
    }

    private void cmbConfigCardsCharset_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (Program.SiComm == null) return;
      // Does nothing until a communication object exists. Index 1 selects Western and Cyrillic
      // combined as flags; any other index, including -1 for no selection, falls back to Western
      // only.
      if (cmbConfigCardsCharset.SelectedIndex == 1)
        Program.SiComm.DefaultSiCardCharacterSet = (SiCardCharacterSet.Western | SiCardCharacterSet.Cyrillic);
      else Program.SiComm.DefaultSiCardCharacterSet = SiCardCharacterSet.Western;
    }

    private void splitConfigReadCard_SplitterMoved(object sender, SplitterEventArgs e)
    {
      // The splitter is shared by the config-card and read-card views. Its distance is stored for
      // whichever view button is enabled and checked, with the config view taking precedence, and
      // nothing is stored if neither applies.
      if (btnViewConfigCards.Enabled && btnViewConfigCards.Checked)
        Program.Settings.ConfigCardSplitPanelPosition = splitConfigReadCard.SplitterDistance;
      else if (btnViewReadCards.Enabled && btnViewReadCards.Checked)
        Program.Settings.ReadCardSplitPanelPosition = splitConfigReadCard.SplitterDistance;      
    }

    private void lnkLblClearMassStartTime_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      _clearMassStartTime(_currentTargetDevice);
    }

    private void btnConfigApplyNoTime_Click(object sender, EventArgs e)
    {
      _writeDevice(Action.NotSet, false,true);
    }

    private void btnConfigShowSession_Click(object sender, EventArgs e)
    {
      Program.SessionLogForm.Show();
      Program.SessionLogForm.BringToFront();
      Program.SessionLogForm.Subscribe();
    }

    private void pnlGalneraBattRemaining_Paint(object sender, PaintEventArgs e)
    {
      // The panel's Tag holds the remaining battery percentage as text; a hidden panel or a
      // missing Tag paints nothing.
      Panel panel = (Panel)sender;
      if (!panel.Visible || panel.Tag == null) return;
      double value;
      // The parse result is not checked, so an unreadable Tag leaves value at 0, which draws the
      // border with an empty bar.
      double.TryParse(panel.Tag.ToString(), out value);
      // Values outside 0..100 leave the panel unpainted; otherwise value sets the filled width of
      // the bar.
      if (value < 0.0 | value > 100.0) return;
      // The 1-pixel inset keeps the fill inside the border. Example: width 102 and value 50 give
      // (100 * 50 / 100) = 50 pixels of fill, and value 100 fills the whole 100-pixel interior.
      Rectangle rect = new Rectangle(1, 1, (int)((panel.Width - 2) * value / 100.0), panel.Height - 2);
      Pen borderPen = new Pen(SystemColors.ControlDark);
      Color barColor = GaldaVio.Common.Colors.HighlightGreen;
      // The colour comes from the device's battery status, not from value: High gives yellow,
      // Medium orange and Low red, and any other status keeps the green default.
      switch (Program.SiComm.Device.BatteryRemainingStatus)
      {
        case BatteryHealthStatus.High:
          barColor = GaldaVio.Common.Colors.HighlightYellow;
          break;
        case BatteryHealthStatus.Medium:
          barColor = GaldaVio.Common.Colors.HighlightOrange;
          break;
        case BatteryHealthStatus.Low:
          barColor = GaldaVio.Common.Colors.HighlightRed;
          break;
      }
      SolidBrush fillBrush = new SolidBrush(barColor);
      // The border is drawn along the panel's outer edge and the bar is filled inside it.
      e.Graphics.DrawRectangle(borderPen, 0, 0, panel.Width - 1, panel.Height - 1);
      e.Graphics.FillRectangle(fillBrush, rect);
    }

    private void lnkLblCourseLoader_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Any progress dialog still open is closed before the course file dialog is shown; a
      // cancelled file dialog ends the handler.
      Program.ProgressCloseDialog();

      if (!Program.GalneraCourseFileShowDialog(this)) return;

      // The write replaces the device's system and course data; No is the default answer.
      if (MessageBox.Show("The selected course file will be loaded to the device.\nExisting system and course data will be overwritten!\n\nDo you want to continue?",
        Program.AssemblyName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No) return;

      // Stops if the connection cannot be opened, before any progress dialog is shown.
      if (!_openSiComm(_currentDevice, _currentTargetDevice, false)) return;

      // Progress starts at 0, and the write uses the file name that Program.GalneraCourseForm
      // holds after its dialog.
      Program.ProgressShowDialog(this, "");
      Program.ProgressForm.SetDetailedProgress(0);
      Program.SiComm.GalneraWriteCourseFile(Program.GalneraCourseForm.FileName);
    }

    private void lnkLblGalneraReadCourse_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      if (MessageBox.Show("This will read the course configuration from the device.\n\nDo you want to continue?",
        Program.AssemblyName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No) return;

      if (!_openSiComm(_currentDevice, _currentTargetDevice, false)) return;

      Program.ProgressShowDialog(this, "");
      Program.ProgressForm.SetDetailedProgress(0);
      Program.SiComm.GalneraReadCourseConfig();
    }

    private void chkGalneraModemEnabled_CheckedChanged(object sender, EventArgs e)
    {
      // A disabled modem is flagged with a red background; the enabled state uses the normal
      // window colour.
      chkGalneraModemEnabled.BackColor = (!chkGalneraModemEnabled.Checked) ? GaldaVio.Common.Colors.HighlightRed : SystemColors.Window;
    }

    private void mnuUpdatePrintoutXmlFile_Click(object sender, EventArgs e)
    {
      string xmlFile = Program.GetOpenFileName("Select print layout file to be updated...", "XML file|*.xml|All files|*.*", string.Empty);
      // Stops on an empty or null file name.
      if (string.IsNullOrEmpty(xmlFile)) return;
      _updatePrintLayoutFromXmlFile(xmlFile);
    }

    private void lnkLblClearPrintoutTemplate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Requires a communication object, a read device and enabled device commands; otherwise the
      // user is told to read the device first.
      if (Program.SiComm == null || Program.SiComm.Device == null || !_deviceCommandsEnabled)
      {
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgCannotClearPrintoutTemplate", "Cannot clear the printout template. " +
          "Please read the device before you try to clear the printout template."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      // Only devices of product type PrintStation are accepted.
      if (Program.SiComm.Device.Product.ProductType != PrototypeProductType.PrintStation)
      {
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgOnlyAvailableForPrintoutStation",
          "This can only be done with a printout station."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      // The OK/Cancel confirmation names the device serial number, and Cancel stops.
      if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgConfirmClearPrintoutTemplate", "This will delete the printout template of the device #{0}. Continue?",
        Program.SiComm.Device.SerialNumber), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;

      // Unlike the course handlers, the progress dialog is shown before _openSiComm is called.
      Program.ProgressShowDialog(this, "");
      if (!_openSiComm(_currentDevice, _currentTargetDevice, false)) return;
      Program.SiComm.ClearPrintoutTemplate();
    }

    private void lnkLblFixPrintoutTemplate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Unlike the clear handler, disabled commands or a missing device end this handler without
      // any message.
      if (!_deviceCommandsEnabled) return;

      if (Program.SiComm == null || Program.SiComm.Device == null) return;
      if (Program.SiComm.Device.Product.ProductType != PrototypeProductType.PrintStation)
      {
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgOnlyAvailableForPrintoutStation",
          "This can only be done with a printout station."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgConfirmUpdatePrintoutTemplate", "This will update the layout template of the device {0} to fit for the GaldaVio Printer. Continue?",
        Program.SiComm.Device.SerialNumber), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;

      Program.ProgressShowDialog(this, "");

      if (!_openSiComm(_currentDevice, _currentTargetDevice, false)) return;
      Program.SiComm.UpdatePrintLayout();
    }

    /// <summary>
    /// Resets the serial printer on the selected connection in stages. It finds a working baud rate
    /// with the user's help, then sends the password, formatting and factory-default commands at
    /// that rate. It asks for a power cycle, sends the baud-rate command at 115200 and optionally
    /// prints a self test page at 4800. A mismatched echo only warns and lets the user continue or
    /// cancel, while an exception ends the whole reset.
    /// </summary>
    private void mnuResetPrinterToFactoryDefaults_Click(object sender, EventArgs e)
    {
      // A selected connection is required because its DeviceName is passed to every SerialPrinter
      // created below.
      if (_currentDevice == null)
      {
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."),
          Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterReset1",
        "This will reset the GaldaVio Printer Bluetooth password and revert to factory defaults.\n\n" +
        "Please make sure the printer is connected at {0},\nswitched on and that you have a roll of paper inserted.\n\n" +
        "Click OK to continue or CANCEL to abort.", _currentDevice.DeviceName),
        Program.AssemblyName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return; ;

      Program.OnLogEvent("Starting GaldaVio printer reset via " + _currentDevice.DeviceName + ".", LogLevel.Info);

      // baudRate is the rate under test and factor records how far the probe has gone: 0 while
      // 4800 is tried, 1 while 115200 is tried.
      int baudRate = 4800;
      int factor = 0;

      // The probing loop ends only when the user confirms a printout or cancels. Example: 4800
      // answered No moves to factor 1 and 115200; 115200 answered No shows the failure prompt,
      // where OK restarts at 4800 with factor 0.
      while (true)
      {
        PrinterInit.Printing.SerialPrinter sPrinter = new PrinterInit.Printing.SerialPrinter(_currentDevice.DeviceName, baudRate);

        try
        {
          PrinterInit.Printing.GaldavioPrinter printer = new PrinterInit.Printing.GaldavioPrinter(sPrinter);
          byte[] buff = System.Text.Encoding.Default.GetBytes("\nConfig+ connection ok\n\n\n");
          // Prints a test line. Any exception while connecting or printing ends the reset at once
          // instead of trying the other rate.
          printer.Print(buff);
        }
        catch (Exception ex)
        {
          Program.OnLogEvent("Failed to establish communication to the GaldaVio Printer.", ex);
          MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterResetFailed1",
            "Failed to establish communication to the printer. Error:\n{0}\n\nIf this problem persists, please contact technical support.", ex.Message),
            Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }

        // Whether a rate works is judged only by the user seeing the test line on paper; Yes keeps
        // baudRate for the rest of the reset.
        if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterReset2", "Tried communication speed {0}. Did the printer print out?", baudRate)
          + ":\n\nConfig+ connection ok", Program.AssemblyName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) break;

        if (factor >= 1)
        {
          Program.OnLogEvent("All possible connection parameters have failed to establish communication to the printer.", LogLevel.Severe);
          if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterResetFailed2",
            "All possible connection parameters have failed to establish communication to the printer.\n\n" +
            "If this problem persists, please contact technical support.\nPlease make sure the printer is connected, switched on " +
            "and that you have a roll of paper inserted.\n\nClick OK to continue or CANCEL to abort."),
            Program.AssemblyName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            return;
          factor = 0;
          baudRate = 4800;
        }
        else
        {
          factor++;
          baudRate = 115200;
        }
      }

      // From here baudRate holds the rate the user confirmed.
      Program.OnLogEvent(string.Format("Connection to the printer established via {0} with {1} baud.", _currentDevice.DeviceName, baudRate), LogLevel.Debug);

      //Set BT pass to default 5349
      PrinterInit.Printing.GaldavioPrinter printerSetPass = new PrinterInit.Printing.GaldavioPrinter(new PrinterInit.Printing.SerialPrinter(_currentDevice.DeviceName, baudRate));
      // The password, formatting and factory-default commands go through one printer object at the
      // confirmed rate; the first two are preceded by a printed line and each is followed by an
      // echo check.
      try
      {
        byte[] buff = System.Text.Encoding.Default.GetBytes("Setting Bluetooth\npassword to 5349\n\n\n");
        printerSetPass.Print(buff);

        byte[] passCmd = new byte[] { 0x1f, 0x11, 0x09, 0x02, 0x04, 0x35, 0x33, 0x34, 0x39 };
        printerSetPass.Print(passCmd);
        // The printer is expected to echo the command bytes, so LastResponse is compared with what
        // was sent; a mismatch asks whether to continue.
        if (!Helper.ArraysEqual(printerSetPass.LastResponse, passCmd))
        {
          Program.OnLogEvent("The printer did not seem to reply on the last instruction (Set bluetooth password)", LogLevel.Warning);
          if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterResetFailed3",
            "The printer did not seem to reply on the last instruction ({0}).\n\n" +
            "If this problem persists, please contact technical support.\n\n" +
            "Please make sure the printer is connected, switched on and that you have a roll of paper inserted.\n\n" +
            "Click OK to continue or CANCEL to abort.", Program.Localization.LoadStringResource("FormMain", "msgPrinterSetBluetoothPassword", "Set Bluetooth password")),
            Program.AssemblyName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) 
            return;
        }

        // Pauses 500 ms before the formatting reset, and later 2000 ms before the factory-default
        // command.
        System.Threading.Thread.Sleep(500);

        //Reset formatting
        byte[] initCmd = System.Text.Encoding.Default.GetBytes("Resetting formatting.\n\n\n");
        printerSetPass.Print(initCmd);

        printerSetPass.Print(new byte[] { 0x1B, 0x40 });
        byte[] respOne = new byte[] { 0x1B, 0x40 };
        if (!Helper.ArraysEqual(printerSetPass.LastResponse, respOne))
        {
          Program.OnLogEvent("The printer did not seem to reply on the last instruction (Reset formatting)", LogLevel.Warning);
          if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterResetFailed3",
            "The printer did not seem to reply on the last instruction ({0}).\n\n" +
            "If this problem persists, please contact technical support.\n\n" +
            "Please make sure the printer is connected, switched on and that you have a roll of paper inserted.\n\n" +
            "Click OK to continue or CANCEL to abort.",
            Program.Localization.LoadStringResource("FormMain", "msgPrinterResetFormatting", "Reset formatting")),
            Program.AssemblyName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            return;
        }

        System.Threading.Thread.Sleep(2000);

        //Set factory defaults
        printerSetPass.Print(new byte[] { 0x1f, 0x1b, 0x19 });
        byte[] respTwo = new byte[] { 0x1f, 0x1b, 0x19 };
        if (!Helper.ArraysEqual(printerSetPass.LastResponse, respTwo))
        {
          Program.OnLogEvent("The printer did not seem to reply on the last instruction (Set factory defaults)", LogLevel.Warning);
          if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterResetFailed3",
            "The printer did not seem to reply on the last instruction ({0}).\n\n" +
            "If this problem persists, please contact technical support.\n\n" +
            "Please make sure the printer is connected, switched on and that you have a roll of paper inserted.\n\n" +
            "Click OK to continue or CANCEL to abort.",
            Program.Localization.LoadStringResource("FormMain", "msgPrinterSetFactoryDefaults", "Set factory defaults")),
            Program.AssemblyName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            return;
        }
      }
      catch (Exception ex)
      {
        // An exception in any of the three commands ends the reset before the power-cycle step.
        Program.OnLogEvent("Failed to establish communication to the GaldaVio Printer.", ex);
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterResetFailed1",
          "Failed to establish communication to the printer. Error:\n{0}\n\nIf this problem persists, please contact technical support.", ex.Message),
          Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // OK is the only button, so the reset always continues after this prompt, over a new
      // connection.
      MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterReset3", "Almost done.\nPlease turn off the printer and turn it on again.\n\nThen click OK to continue."),
          Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Information);

      try
      {
        //Set baudrate 115200
        printerSetPass = new PrinterInit.Printing.GaldavioPrinter(new PrinterInit.Printing.SerialPrinter(_currentDevice.DeviceName, 115200));
        // After the power cycle the printer is addressed at 115200 whatever rate the probe found,
        // and the baud-rate command gets the same echo check.
        printerSetPass.Print(new byte[] { 0x1f, 0x1b, 0x1f, 0xfd, 0x00 });
        byte[] respThree = new byte[] { 0x1f, 0x1b, 0x1f, 0xfd, 0x00 };
        if (!Helper.ArraysEqual(printerSetPass.LastResponse, respThree))
        {
          Program.OnLogEvent("The printer did not seem to reply on the last instruction (Set baudrate)", LogLevel.Warning);
          if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterResetFailed3",
            "The printer did not seem to reply on the last instruction ({0}).\n\n" +
            "If this problem persists, please contact technical support.\n\n" +
            "Please make sure the printer is connected, switched on and that you have a roll of paper inserted.\n\n" +
            "Click OK to continue or CANCEL to abort.",
            Program.Localization.LoadStringResource("FormMain", "msgPrinterSetBaudrate", "Set baudrate")),
            Program.AssemblyName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            return;
        }

        // Reached once the baud-rate step matches or the user continues past its warning.
        Program.OnLogEvent("GaldaVio Printer reset successful.", LogLevel.Info);
        if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterReset4",
          "The printer settings have been reset.\n\n" + "Do you want to print a self test page (optional)?"),
          Program.AssemblyName, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.No) return;

        //Baudrate is reset to 4800 after going to other modes => reset to 4800 first
        printerSetPass = new PrinterInit.Printing.GaldavioPrinter(new PrinterInit.Printing.SerialPrinter(_currentDevice.DeviceName, 4800));
        Program.OnLogEvent("GaldaVio Printer self test page printed.", LogLevel.Info);
        printerSetPass.PrintSelfTestPage();
      }
      catch (Exception ex)
      {
        // Errors in the baud-rate step or the self test are reported the same way as connection
        // failures.
        Program.OnLogEvent("Failed to establish communication to the GaldaVio Printer.", ex);
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPrinterResetFailed1",
          "Failed to establish communication to the printer. Error:\n{0}\n\nIf this problem persists, please contact technical support.", ex.Message),
          Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
    }

  }
}
