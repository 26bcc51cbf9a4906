/*
 * Hosts the main form's setup and device handling: the constructor wires USB attach/remove
 * notifications, communication events, printing and progress events, then adjusts the card list
 * overlay and the print preview toolbar. USB notifications do not refresh directly; they restart
 * tmrRefreshList, which debounces bursts of hardware changes. _refreshDeviceList rebuilds the
 * device list box and the index-keyed _deviceInfoList together, and closes the connection when the
 * last used device disappears or the device set changes in ways it can't follow. Panel switching
 * always goes through _hideConfigProductPanels first, which also tears down the big clock timer
 * that only the set-time panel recreates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Xml;
using BrightIdeasSoftware;
using Microsoft.WindowsAPICodePack.Taskbar;
using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.Communication.UsbDevice;
using USBClassLibrary;
using YAXLib;

namespace GaldaVio.ConfigPlus
{
    public partial class FormMain : Form
    {
        #region Constructor

        public FormMain()
        {
            this.InitializeComponent();

            // Captures the card list's column layout right after designer initialisation, before
            // any user change, so _cardReadDefaultView holds the default view.
            this._cardReadDefaultView = this.lstVwConfigReadCards.SaveState();

            this._usbPort = new UsbClass();
            this._usbDeviceProperties = new List<UsbClass.DeviceProperties>();

            // Attach USB device changed event
            this._usbPort.UsbDeviceAttached += this._usbPort_UsbDeviceAttached;
            this._usbPort.UsbDeviceRemoved += this._usbPort_UsbDeviceRemoved;

            // Register for any USB device attach/remove change
            _usbPort.RegisterForDeviceChange(true, this.Handle);

            // Trigger connecting to the initial USB device
            this._usbPortTryConnection(0x10C4u, 0x89C6u);

            // SiComm events
            Program.SiComm.DeviceStateChanged += this._siComm_DeviceStateChanged;
            // These subscriptions dereference Program.SiComm directly, so it must already exist
            // when the form is constructed, or the constructor throws.
            Program.SiComm.StationConfigRead += this._siComm_StationConfigRead;
            Program.SiComm.StationConfigFailed += this._siComm_StationConfigFailed;
            Program.SiComm.StationConfigWritten += this._siComm_StationConfigWritten;
            Program.SiComm.ProgressCompleted += this._siComm_ProgressCompleted;
            Program.SiComm.CommunicationFailed += this._siComm_CommunicationFailed;
            Program.SiComm.CommunicationRetried += this._siComm_CommunicationRetried;
            Program.SiComm.BackupMemoryReadCompleted += this._siComm_BackupReadCompleted;
            Program.SiComm.BackupMemoryPartReceived += this._siComm_BackupMemoryPartReceived;
            Program.SiComm.SiCardReadProgressChanged += this._siComm_SiCardReadProgressChanged;
            Program.SiComm.SiCardWriteProgressChanged += this._siComm_SiCardWriteProgressChanged;
            Program.SiComm.SiCardWriteCompleted += this._siComm_SiCardWriteCompleted;
            Program.SiComm.SiCardReadCompleted += this._siComm_SiCardReadCompleted;
            Program.SiComm.DeviceTimeSet += this._siComm_DeviceTimeSet;
            Program.SiComm.TriggerPunchReceived += this._siComm_TriggerPunchReceived;
            Program.SiComm.BootProgressChanged += this._siComm_BootProgressChanged;
            Program.SiComm.BootProgressCompleted += this._siComm_BootProgressCompleted;
            Program.SiComm.BootProgressFailed += this._siComm_BootProgressFailed;
            Program.SiComm.SiCardIn += this._siComm_SiCardIn;
            Program.SiComm.SiCardOut += this._siComm_SiCardOut;

            // Printing events
            this.rtfPrintDocument.PrintPage += this._rtfPrintDocument_PrintPage;

            // Program events
            Program.ProgressUserCancelled += this._program_ProgressUserCancelled;
            Program.ProgressUserResumed += this._program_ProgressUserResumed;
            Program.ProgressFormLocationCanged += this._program_ProgressFormLocationCanged;

            // Change default empty list text overlay settings (BrightIdeasSoftware ObjectListView)
            TextOverlay emptyListMsgOverlay = (TextOverlay)this.lstVwConfigReadCards.EmptyListMsgOverlay;
            emptyListMsgOverlay.TextColor = Color.Black;
            emptyListMsgOverlay.BackColor = Color.Transparent;
            emptyListMsgOverlay.BorderWidth = 0f;
            emptyListMsgOverlay.Rotation = 0;
            this.lstVwConfigReadCards.EmptyListMsgOverlay = emptyListMsgOverlay;

            // Get the original dialog and replace it with the custom options
            this.rtfPrintPreviewDlg = new PrintPreviewSelectPrinterDialog
            {
                Document = null,
                ShowIcon = false,
                UseAntiAlias = true,
            };

            // New settings button added to the print preview dialog
            ToolStripButton printerSettingsDialog = new ToolStripButton
            {
                Image = Properties.Resources.page_setup_32px,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
            };
            printerSettingsDialog.Click += this.printerSettingsDialog_PrintClick;
            printerSettingsDialog.ToolTipText = "Settings...";

            // Insert a new settings button in the dialog
            ((ToolStrip)this.rtfPrintPreviewDlg.Controls[1]).Items.Insert(1, printerSettingsDialog);
        }

        #endregion // Constructor

        /// <summary>
        /// The _disposed flag makes repeated calls no-ops, so components and the base form are
        /// disposed only once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                this.components?.Dispose();
            }

            this._disposed = true;
            base.Dispose(disposing);
        }

        private void _refreshDeviceList()
        {
            Program.OnLogEvent("Searching for available devices.", LogLevel.Debug);

            // Counts SiBsMobile entries from the previous refresh so the count can be compared
            // with the new list below; zero on the first refresh when no list exists yet.
            var oldDeviceCount = 0;
            if (this._deviceInfoList != null)
            {
                oldDeviceCount =
                    this._deviceInfoList.Count(element => element.Value.DeviceType == DeviceType.SiBsMobile);
            }

            // The dictionary and list box are rebuilt together; a dictionary key equals the list
            // box index of the same entry, so a selected index maps straight to its DeviceInfo.
            this._deviceInfoList =
                new Dictionary<int, GaldaVio.Communication.UsbDevice.DeviceInfo>();

            this.lstDevices.Items.Clear();

            // The current and target devices are kept so the last used device can regain its
            // details and target after the list is rebuilt.
            var oldDevice = this._currentDevice;
            var oldTargetDevice = this._currentTargetDevice;
            List<GaldaVio.Communication.UsbDevice.DeviceInfo> deviceInfoList =
                GaldaVio.Communication.UsbDevice.DeviceInfo.GetAvailableDeviceList();

            Program.OnLogEvent(
                string.Format("DeviceInfo.GetAvailableDeviceList completed, found {0} device(s)", deviceInfoList.Count),
                LogLevel.Debug);

            // With no devices at all, the connection is closed and nothing is listed.
            if (deviceInfoList.Count <= 0)
            {
                this._setCurrentDevice(null);
                this._closeSiComm();

                return;
            }

            var counter = 0;
            var found = false;

            // Galdavio-type devices without a device family are hidden unless
            // ShowAllAvailableDevices is set. Every other device type is always listed.
            foreach (GaldaVio.Communication.UsbDevice.DeviceInfo deviceInfo in
                deviceInfoList.Where(
                    deviceInfo =>
                    deviceInfo.DeviceType != DeviceType.Galdavio ||
                    !string.IsNullOrEmpty(deviceInfo.DeviceFamily) || Program.Settings.ShowAllAvailableDevices))
            {
                var comboBoxDeviceInfo = deviceInfo;

                // For the last used device while the connection is open, description, family and
                // serial come from the previously connected device, keeping details that the fresh
                // scan may not report.
                if (deviceInfo.DeviceName == Program.Settings.LastDeviceName && Program.SiComm != null &&
                    Program.SiComm.IsOpen)
                {
                    comboBoxDeviceInfo.DeviceDescription = oldDevice.DeviceDescription;
                    comboBoxDeviceInfo.DeviceFamily = oldDevice.DeviceFamily;
                    comboBoxDeviceInfo.DeviceSerial = oldDevice.DeviceSerial;
                }

                var friendlyDeviceDescription = string.Empty;
                // With a family the text reads like "BSM8 #123 - COM3"; without one it is
                // description and name, e.g. "USB Serial - COM4", or " - COM4" when the
                // description is empty too.
                if (!string.IsNullOrEmpty(deviceInfo.DeviceFamily))
                {
                    friendlyDeviceDescription = string.Format(
                        "{0} #{1} - {2}",
                        deviceInfo.DeviceFamily,
                        deviceInfo.DeviceSerial,
                        deviceInfo.DeviceName);
                }
                else
                {
                    friendlyDeviceDescription = string.Format(
                        "{0} - {1}",
                        string.IsNullOrEmpty(deviceInfo.DeviceFamily)
                            ? (string.IsNullOrEmpty(deviceInfo.DeviceDescription)
                                   ? string.Empty
                                   : deviceInfo.DeviceDescription)
                            : deviceInfo.DeviceFamily,
                        deviceInfo.DeviceName);
                }

                this.lstDevices.Items.Add(
                    new ListBoxWithToolTip.ListBoxItem(friendlyDeviceDescription, friendlyDeviceDescription));

                // Selects the last used device; it becomes current only if no device is current
                // yet, and the previous target device is reapplied to it.
                if (deviceInfo.DeviceName == Program.Settings.LastDeviceName)
                {
                    this.lstDevices.SelectedIndex = counter;

                    if (this._currentDevice == null)
                    {
                        this._setCurrentDevice(comboBoxDeviceInfo);
                        this._setCurrentTargetDevice(oldTargetDevice, true);
                    }

                    found = true;
                }

                // counter advances only for listed devices, keeping keys aligned with list box
                // indices.
                this._deviceInfoList.Add(counter++, comboBoxDeviceInfo);
            }

            var newDeviceCount =
                this._deviceInfoList.Count(element => element.Value.DeviceType == DeviceType.SiBsMobile);

            // When the current SiBsMobile device is connected and the SiBsMobile count changed
            // while nonzero both before and after (e.g. 2 then 1), the connection is dropped and
            // the refresh timer restarted so the list is rebuilt after the change settles.
            if (this._currentDevice != null &&
                this._currentDevice.DeviceType == DeviceType.SiBsMobile &&
                oldDeviceCount != newDeviceCount &&
                newDeviceCount > 0 && oldDeviceCount > 0)
            {
                this._setCurrentDevice(null);
                this._closeSiComm();

                this.tmrRefreshList.Stop();
                this.tmrRefreshList.Start();

                this._showConfigHomePanel();

                return;
            }

            // A connection to either of these two product types is always closed on refresh and
            // the home panel shown.
            if (Program.SiComm?.Device?.Product.ProductType == ProductType.SiGalneRa ||
                Program.SiComm?.Device?.Product.ProductType == ProductType.GalneraDn)
            {
                this._setCurrentDevice(null);
                this._closeSiComm();
                this._showConfigHomePanel();

                return;
            }

            // The last used device is still present, so the connection is kept; otherwise it is
            // cleared and closed below.
            if (found)
            {
                return;
            }

            this._setCurrentDevice(null);
            this._closeSiComm();
        }

        /// <summary>
        /// This method can be called by the Windows user to select an XML file that will
        /// be converted to enable the GaldaVio Printer to use it.
        /// </summary>
        /// <param name="fileName">The file name of the xml file to update.</param>
        private static void _updatePrintLayoutFromXmlFile(string fileName)
        {
            // Each failure path shows a localized error and returns before the file is written;
            // the file is saved only once all checks pass.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource(
                        "FormMain",
                        "msgErrorFileNotFound",
                        "ERROR: Invalid file name given or the file could not be found."),
                    Program.AssemblyName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                return;
            }

            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(fileName);
            }
            catch (Exception exception)
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource(
                        "FormMain",
                        "msgErrorXmlFileLoadFailed",
                        "ERROR: Failed to load the specified XML file. The error message is:") + "\n\n" + exception.Message,
                    Program.AssemblyName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                return;
            }

            // The root element must be siconf; any other document is rejected as invalid content.
            var siconfNode = xmlDoc.SelectSingleNode("/siconf");
            if (siconfNode == null)
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource(
                        "FormMain",
                        "msgErrorXmlFileNotValid",
                        "ERROR: The file is corrupt or consists of invalid content."),
                    Program.AssemblyName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                return;
            }

            // A missing head element is created empty, so the prefix below becomes its whole
            // content.
            var headNode = siconfNode.SelectSingleNode("head")
                           ?? siconfNode.AppendChild(xmlDoc.CreateNode(XmlNodeType.Element, "head", string.Empty));

            var head = headNode.InnerText;
            // Matches a head that already starts with "%@", any mix of newlines or spaces, then
            // "%M1", so running the update twice does not add the prefix again.
            var re = new Regex("^(%@)(\n|\r|\r\n| )*(%M1)");
            if (re.IsMatch(head))
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource(
                        "FormMain",
                        "msgPrinterLayoutAlreadyUpdated",
                        "The printer layout file is already updated for the GaldaVio Printer."),
                    Program.AssemblyName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return;
            }

            // The prefix adds 7 characters; a 250-character head becomes 257 long and triggers the
            // truncation prompt below.
            head = "%@\n%M1\n" + head;
            if (head.Length > 256)
            {
                // Cancel is the default button, so confirming truncation needs an explicit OK; on
                // cancel the file stays untouched.
                if (
                    MessageBox.Show(
                        Program.Localization.LoadStringResource(
                            "FormMain",
                            "msgPrinterHeadTruncateWarning",
                            "After the printer layout update, the header will exceed the maximum length of 256 characters.\n\nIf you continue now, the header will be truncated at the end to 256 characters.\n\nDo you want to continue?"),
                        Program.AssemblyName,
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                {
                    return;
                }

                // Truncation keeps the first 256 characters, so the prefix survives and the end of
                // the original header is lost.
                head = head.Substring(0, 256);
            }

            headNode.InnerText = head;

            try
            {
                xmlDoc.Save(fileName);
            }
            catch (Exception exception)
            {
                MessageBox.Show(
                    Program.Localization.LoadStringResource(
                        "FormMain",
                        "msgErrorXmlFileSaveFailed",
                        "ERROR: Failed to save the specified XML file. The error message is:") + "\n\n" + exception.Message,
                    Program.AssemblyName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                return;
            }

            MessageBox.Show(
                Program.Localization.LoadStringResource(
                    "FormMain",
                    "msgPrinterLayoutUpdated",
                    "The printer layout file has successfully been updated for the GaldaVio Printer.\n\nPlease load the layout file to the printout station using SI-Print."),
                Program.AssemblyName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }


        private void _program_ProgressFormLocationCanged(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // Moves this form to wherever the progress form was moved, keeping both windows in the
            // same place.
            this.Location = ((Form)sender).Location;
        }

        /// <summary>
        /// All text starts at a fixed x of 95 while lines end at the right margin; the footer sits
        /// 20 units above the bottom margin. HasMorePages is never set, so each print job ends
        /// after this single page.
        /// </summary>
        private void _rtfPrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Card details (title) on the page
            e.Graphics.DrawString(
                Program.Localization.LoadStringResource("FormMain", "msgCardDetails", "Card details"),
                new Font("Tahoma", 14),
                Brushes.Black,
                95,
                65);

            // Top line
            e.Graphics.DrawLine(Pens.Black, 95, 90, e.MarginBounds.Right, 90);

            // Bottom line
            e.Graphics.DrawLine(Pens.Black, 95, e.MarginBounds.Bottom - 20, e.MarginBounds.Right, e.MarginBounds.Bottom - 20);

            // GaldaVio ConfigPlus and its version number on the left
            e.Graphics.DrawString(
                string.Format("{0} v{1}", Program.ProductName, Program.ProductVersion),
                new Font("Tahoma", 8),
                Brushes.Black,
                95,
                e.MarginBounds.Bottom - 20);

            // Generated Date and Time in the middle
            e.Graphics.DrawString(
                string.Format(
                    "{2} {0} {1:HH:mm:ss}",
                    DateTime.Now.ToShortDateString(),
                    DateTime.Now,
                    Program.Localization.LoadStringResource("FormMain", "msgGenerated", "Generated")),
                new Font("Tahoma", 8),
                Brushes.Black,
                (e.MarginBounds.Right - e.MarginBounds.Left) / 2 + 20,
                e.MarginBounds.Bottom - 20);

            // Page number at the right
            e.Graphics.DrawString(
                string.Format("{1} {0}", this._currentPageNumber++, Program.Localization.LoadStringResource("FormMain", "msgPage", "Page")),
                new Font("Tahoma", 8),
                Brushes.Black,
                e.MarginBounds.Right - 40,
                e.MarginBounds.Bottom - 20);
        }


        private void _createBigClockUpdateTimer()
        {
            // Cleared first so the field stays null if creating the timer fails; any exception is
            // swallowed and the clock simply does not refresh.
            this._bigClockTimer = null;
            try
            {
                var timerCallback = new TimerCallback(this._bigClockUpdateTimerTick);
                // Fires every 50 ms after a 50 ms delay, so the clock panel is repainted about 20
                // times a second.
                this._bigClockTimer = new System.Threading.Timer(timerCallback, null, 50, 50);
            }
            catch (Exception)
            {
            }
        }

        private void _destroyBigClockUpdateTimer()
        {
            if (this._bigClockTimer == null)
            {
                return;
            }

            this._bigClockTimer.Dispose();
            this._bigClockTimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread and only invalidates the clock panel; the repaint itself
        /// happens in the panel's paint handling.
        /// </summary>
        private void _bigClockUpdateTimerTick(object stateInfo)
        {
            this.pnlBigClock.Invalidate();
        }

        private void _program_ProgressUserResumed(object sender, EventArgs e)
        {
            if (Program.SiComm == null)
            {
                return;
            }

            // Resuming requires reopening the connection to the current device and target; if that
            // fails, nothing is resumed.
            if (!this._openSiComm(this._currentDevice, this._currentTargetDevice, false))
            {
                return;
            }

            // The progress dialog is shown before resuming so progress events from the resumed
            // action have a dialog to update.
            Program.ProgressShowDialog(this, "");
            Program.SiComm.ResumeAction();
        }

        private void _program_ProgressUserCancelled(object sender, EventArgs e)
        {
            // Stopping the timer and resetting _followUpAction keeps a queued follow-up step from
            // running after the cancel.
            this.tmrFollowUpAction.Stop();
            this._followUpAction = Action.NotSet;

            if (Program.SiComm != null && Program.SiComm.IsOpen)
            {
                Program.SiComm.Cancel();
                // Clearing the resume action after cancelling prevents a later resume from
                // restarting the cancelled work.
                Program.SiComm.ClearResumeAction();
            }

            if (Program.UpdateCheck != null && Program.UpdateCheck.IsRunning)
            {
                Program.UpdateCheck.Cancel();
            }
        }

        private void _usbPortTryConnection(uint vid, uint pid)
        {
            UsbClass.GetUsbDevice(vid, pid, ref this._usbDeviceProperties);
        }

        // Callback for a USB device removed notification
        private void _usbPort_UsbDeviceRemoved(object sender, UsbClass.UsbDeviceEventArgs e)
        {
            // The notification may arrive off the UI thread; Invoke re-enters this handler
            // synchronously on the UI thread, and the off-thread call returns.
            if (this.InvokeRequired)
            {
                this.Invoke(
                    new UsbClass.UsbDeviceEventHandler(this._usbPort_UsbDeviceRemoved), new object[] { sender, e });

                return;
            }

            // Without listed devices there is nothing to check against, and the refresh timer is
            // not restarted.
            if (this._deviceInfoList.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<int, GaldaVio.Communication.UsbDevice.DeviceInfo> deviceEntry in this._deviceInfoList)
            {
                // Each listed device is looked up by its VID and PID; a missing one restarts the
                // refresh timer.
                if (!UsbClass.GetUsbDevice(
                    deviceEntry.Value.DeviceInstancePath.Vid,
                    deviceEntry.Value.DeviceInstancePath.Pid,
                    ref this._usbDeviceProperties))
                {
                    this.tmrRefreshList.Stop();
                    this.tmrRefreshList.Start();
                }
            }

            // The timer is restarted in every case that gets here, so the list is rebuilt after
            // any removal; Stop then Start resets the interval, coalescing several notifications
            // into one refresh.
            this.tmrRefreshList.Stop();
            this.tmrRefreshList.Start();
        }

        // Callback for a USB device attached notification
        private void _usbPort_UsbDeviceAttached(object sender, UsbClass.UsbDeviceEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    new UsbClass.UsbDeviceEventHandler(this._usbPort_UsbDeviceAttached), new[] { sender, e });

                return;
            }

            // Blocks the UI thread for 300 ms before scheduling the refresh, giving the new device
            // time before the list is rebuilt.
            Thread.Sleep(300);
            this.tmrRefreshList.Stop();
            this.tmrRefreshList.Start();
        }

        /// <summary>
        /// Removes the current device connection information from the UI.
        /// </summary>
        private void _clearCurrentDeviceInfo()
        {
            // Device commands are disabled along with blanking the fields, so no command can
            // target the device whose details were removed.
            this._deviceCommandsEnabled = false;

            this.txtSerialNo.Text = string.Empty;
            this.txtProductionDate.Text = string.Empty;
            this.txtHardware.Text = string.Empty;
            this.txtMemory.Text = string.Empty;
            this.txtSoftwareVersion.Text = string.Empty;

            this.txtTemperature.Visible = false;
            this.lblTemperature.Visible = false;

            this.picProduct.Image = null;
            this.picFirmwareUpdate.Visible = false;
        }

        /// <summary>
        /// Open the configuration home panel.
        /// </summary>
        private void _showConfigHomePanel()
        {
            // Hiding sets _deviceCommandsEnabled to true, so it must run before the line below,
            // which disables commands for the home panel.
            this._hideConfigProductPanels();

            this._deviceCommandsEnabled = false;

            // The home panel is no longer part of the productConfigPanels array
            // so it's OK not to set the Visible property to FALSE in the method above.
            this.pnlConfigStartup.Visible = true;
            this.pnlConfigStartup.BringToFront();
        }

        /// <summary>
        /// Open the configuration set time panel.
        /// </summary>
        private void _showConfigSetTimePanel()
        {
            // Hiding first destroys any running clock timer, so the timer created below never
            // leaves an earlier one running.
            this._hideConfigProductPanels();

            this.pnlConfigSetTime.Visible = true;
            this.pnlConfigSetTime.BringToFront();

            this.btnViewClock.Checked = true;

            // Create and init big clock timer...
            this._createBigClockUpdateTimer();
        }

        /// <summary>
        /// Hides all product related panels inside the configuration view.
        /// </summary>
        private void _hideConfigProductPanels()
        {
            // Any panel change stops the big clock refresh; only the set-time panel starts it
            // again.
            this._destroyBigClockUpdateTimer();

            this.pnlConfigContentTop.Visible = false;

            this.pnlConfigStartup.Visible = false;
            this.pnlConfigSetTime.Visible = false;
            this.pnlConfigBsx7.Visible = false;
            this.pnlConfigFirmware.Visible = false;
            this.pnlConfigGsmDn.Visible = false;
            this.pnlConfigGalnera.Visible = false;
            this.pnlConfigSrrDongle.Visible = false;
            this.pnlConfigMemoryPunches.Visible = false;
            this.pnlConfigReadCards.Visible = false;
            this.pnlConfigViewPunch.Visible = false;

            // Hiding panels re-enables the toolbar, device list and view menu, and turns device
            // commands on; callers that need them off must set that after this call.
            this.toolBarMain.Enabled = true;
            this.lstDevices.Enabled = true;
            this.mnuView.Enabled = true;

            this._deviceCommandsEnabled = true;

            this.btnViewSettings.Checked = false;
            this.btnViewBackup.Checked = false;
            this.btnViewClock.Checked = false;
            this.btnViewFirmware.Checked = false;
            this.btnViewPunches.Checked = false;
            this.btnViewReadCards.Checked = false;
            this.btnViewConfigCards.Checked = false;
            this.btnViewConfigCards.Checked = false;
        }
    }
}
