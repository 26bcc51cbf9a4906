/*
 * Main window logic that mirrors the card reader's state in the UI and passes each read on to the
 * active output plugin, to the OrWare channel and to subscribers of DisplayActivity. Reader events
 * may be raised off the UI thread, so most handlers call Invoke on themselves first and then run
 * on the UI thread. Counters are copied from the reader's own totals rather than counted here. The
 * output plugin gets Stop on any non-Open output state, which sets _mustInitPlugin, and gets Start
 * on the next Open state, which clears it. The IsConnected setter is the single place that locks
 * the device panels and starts or stops the wall-time timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GaldaVio;
using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.Communication.UsbDevice;
using ReaderUI.Plugin;
using DeviceState = GaldaVio.DeviceState;

namespace ReaderUI
{
    public partial class FormMain : Form
    {
        private Dictionary<int, DeviceInfo> _deviceInfoList;

        // Runtime variables
        private DateTime _wallDtStart = DateTime.MinValue;
        /// <summary>
        /// Receives CardRead, OnlineStampRead, Start and Stop calls, but only while the output
        /// device type is Plugin; every call uses ?. so a null value skips it, though Instance
        /// itself is not checked.
        /// </summary>
        private AvailablePlugin _activePlugin;
        /// <summary>
        /// This is set when the output plugin is stopped on a non-Open state and cleared once
        /// Start has run on the next Open state.
        /// </summary>
        private bool _mustInitPlugin;
        private StringBuilder _missingLangItems = new StringBuilder(); 
        private bool _manualUpdateCheck;
        private bool _runSetupAfterDownload;

        // Defines the distance from the edge of the border, where the form snaps to the edge.
        private const int SNAP_OFFSET = 10;

        // Native Members
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        /// <summary>
        /// WM_APP (0x8000) is the start of the Win32 range for application-defined messages, so
        /// WM_APP_ORWARE is 0x8000 + 201 = 0x80C9.
        /// </summary>
        private const int WM_APP = 0x8000;
        private const int WM_APP_ORWARE = WM_APP + 201;
        /// <summary>
        /// Standard Win32 success code.
        /// </summary>
        private const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Standard Win32 message and hit-test codes: WM_NCLBUTTONDOWN is a left click outside the
        /// client area, WM_NCHITTEST asks which part of the window a point lies in, and HTCLIENT
        /// and HT_CAPTION are two possible answers.
        /// </summary>
        private const uint WM_NCLBUTTONDOWN = 0x00A1;
        private const int WM_NCHITTEST = 0x0084;
        private const int HTCLIENT = 1;
        private const int HT_CAPTION = 2;

        // Controls
        private IContainer components;
        internal PictureBox picLogo;
        private System.Windows.Forms.Timer tmrOnStartupConnect;
        internal TabControl tabMain;
        internal TabPage tabGeneral;
        internal TabPage tabLanguages;
        internal TabPage tabMaintenance;
        internal Label lblCaptSettingsPath;
        internal Label lblCaptLogPath;
        internal Label lblCaptAppPath;
        internal LinkLabel lnklblLogPath;
        internal LinkLabel lnklblSettingsPath;
        internal LinkLabel lnklblAppPath;
        internal LinkLabel lnkLblShowSettings;
        private Panel pnlOutputDevice;
        private Panel pnlOutputTextFile;
        private Button btnOutputTextFile;
        private TextBox txtOutputTextFile;
        internal PictureBox pictureBox1;
        internal Label lblCaptionTextFile;
        private Panel pnlOutputDatabase;
        internal PictureBox pictureBox5;
        internal Label lblCaptionDatabase;
        private RadioButton rdoOutputTextFile;
        private Panel pnlInputDevice;
        internal PictureBox picSerialPort;
        internal LinkLabel lnkLblRefreshSerialPorts;
        internal Label lblCaptionSerialPort;
        internal ComboBox cmbSerialPort;
        private RadioButton rdoOutputDatabase;
        private ImageList imageListTab;
        private ToolTip toolTipNormal;
        private ListView lstVwLanguages;
        internal Label lblCaptCardsRead;
        internal Label lblCardsRead;
        internal Label lblCaptWallTime;
        internal Label lblInputInfo;
        internal Label lblOutputInfo;
        private Panel panel1;
        private PictureBox picOutputDevice;
        private PictureBox picInputDevice;
        private PictureBox pictureBox7;
        internal Label lblWallTime;
        internal Label lblStampsRead;
        internal Label lblCaptStampsRead;
        internal Label lblCaptCardNo;
        internal Label lblCardNo;
        internal Label lblEventCaption;
        private Panel panel2;
        internal LinkLabel lnkLblOpenClose;
        private ImageList imgLstLanguage;
        private ColumnHeader hdrName;
        private ColumnHeader hdrVersion;
        private ColumnHeader hdrTranslator;
        internal Label lblDbHostName;
        internal Label lblCaptDbHostName;
        internal TabPage tabPlugins;
        internal Label lblDbUserName;
        internal Label lblDbPassword;
        internal Label lblDbSchemaName;
        internal Label lblCaptDbUserName;
        internal Label lblCaptDbUserPassword;
        internal Label lblCaptDbSchemaName;
        private System.Windows.Forms.Timer tmrRunningTime;
        internal LinkLabel lnkLblCopyDbInfo;
        internal LinkLabel lnkLblCopyMachineInfo;
        internal LinkLabel lnkLblCopyDirInfo;
        internal LinkLabel lnkLblOutputApply;
        private System.Windows.Forms.Timer tmrWallTime;
        private HelpProvider localizationHelper;
        private ComboBox cmbOutputDatabase;
        /// <summary>
        /// Restarted on each card or stamp read while connected; stopped when the input device
        /// reports an unhandled state or the output device leaves Open.
        /// </summary>
        private System.Windows.Forms.Timer tmrTransferAnimation;
        private Label label2;
        private Label label1;
        private Label label4;
        private Label label3;
        private Panel pnlMissingElements;
        private PictureBox pictureBox9;
        private LinkLabel lnkLblMissingElements;
        private Button btnOutputSQLite;
        private LanmeVo.Controls.DropDownPanel.DropDownContainer dropMaintenance;
        private LanmeVo.Controls.DropDownPanel.DropDownPanel pnlDirectoryInfo;
        private LanmeVo.Controls.DropDownPanel.DropDownPanel pnlComputerInfo;
        internal Label lblRunningTime;
        internal Label lblCaptRunningTime;
        internal Label lblMachineDetails;
        internal Label lblIPAddressCl;
        internal Label lblClientname;
        internal Label lblCaptComputer;
        internal Label lblCaptIpAddress;
        internal Label lblCaptUserName;
        private LanmeVo.Controls.DropDownPanel.DropDownPanel pnlDatabaseInfo;
        internal LinkLabel lnkLblDbCheckStructure;
        internal Label lblCaptDbManagement;
        private ComboBox cmbDatabaseType;
        internal Label lblCaptDbType;
        internal Label lblDbType;
        internal Label lblCaptBackupPath;
        internal LinkLabel lnklblBackupPath;
        private Panel pnlTop;
        private Label lblOutputFileFormat;
        private ComboBox cmbOutputFileFormat;
        private RadioButton rdoOutputNone;
        private Panel pnlOutputNone;
        internal PictureBox pictureBox4;
        private PictureBox picOutputDatabase;
        private ContextMenuStrip contextMenuOptions;
        private ToolStripMenuItem mnuClearHistory;
        internal Label lblCaptPluginPath;
        internal LinkLabel lnkLblPluginPath;
        private PictureBox picResetWallTime;
        private Panel pnlOutputHeader;
        private Label lblOutputHeader;
        private Panel pnlInputHeader;
        private Label lblInputHeader;
        private Panel pnlPluginConfiguration;
        private Label lblPlugins;
        private TreeView tvwPlugins;
        private GroupBox grpPluginConfiguration;
        private Label lblCaptPluginAuthor;
        private Label lblCaptPluginCompatibleVersion;
        private Label lblCaptPluginVersion;
        private Label lblCaptPluginDescription;
        private Label lblPluginAuthor;
        private Label lblPluginName;
        private Label lblPluginDescription;
        private Label lblPluginVersion;
        private Label lblPluginCompatibleVersion;
        private Label lblCaptPluginName;
        private Label lblCaptPluginConfiguration;
        internal LinkLabel lnkLblPluginConfigure;
        private TextBox txtPluginConfiguration;
        private ImageList imgLstPlugins;
        private Panel pnlPlugins;
        internal LinkLabel lnkLblPluginRefresh;
        internal LinkLabel lnkLblRefreshPlugins;
        internal Label lblCaptionPlugin;
        internal ComboBox cmbOutputPlugins;
        internal LinkLabel lnkLblTail;
        internal LinkLabel lnkLblActivityForm;
        private TextBox txtCustomConnectionString;
        private TextBox txtStationConfig;
        private RadioButton rdoInputSiLive;
        private RadioButton rdoInputSiDevice;
        private Panel pnlInputSiDevice;
        private Panel pnlInputSiLive;
        internal PictureBox pictureBox2;
        private TextBox txtInputSoapEventId;
        private Label lblSiLiveEventId;
        private TextBox txtInputSoapApiKey;
        private Label lblSiLiveApiKey;
        private Label lblSiLiveFilterCn;
        private TextBox txtInputSoapFilterDate;
        private Label lblSiLiveFilterDate;
        private Label lblSiLiveOffset;
        private Button btnInputSoapFilterDate;
        private NumericUpDown udInputSoapOffset;
        private NumericUpDown udInputSoapFilterCn;
        private Label lblInputSiLiveLastPoll;
        internal LinkLabel lnkLblInputApply;
        private TextBox txtEventId;
        internal LinkLabel lnkLblPluginConfigure2;
        private RadioButton rdoOutputSiLive;
        private Panel pnlOutputSiLive;
        internal PictureBox pictureBox3;
        private TextBox txtOutputSoapEventId;
        private Label lblLiveEventId;
        private TextBox txtOutputSoapApiKey;
        private Label lblLiveApiKey;
        private System.Windows.Forms.Timer tmrOrWare;
        
        public FormMain()
        {
            // Must run before any reader event arrives, since the handlers and the IsConnected
            // setter use the control fields directly.
            InitializeComponent();
        }

        #region Native finctions

        /// <summary>
        /// Declared with a bool return and SetLastError, so Marshal.GetLastWin32Error can be read
        /// after a call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern bool SendMessage(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        #endregion

        /// <summary>
        /// Backing field only; write through IsConnected so the panels, timer and wall-clock start
        /// change with it.
        /// </summary>
        private bool _isConnected;

        private int _wallTimeSeconds;
        private int _cardsRead;
        private int _onlineStampsRead;

        /// <summary>
        /// Reads Program.Reader on every access, so it always reflects the reader's current device
        /// and is never cached here.
        /// </summary>
        private static ReaderDeviceInfo CurrentInputDevice
        {
            get { return Program.Reader.InputDevice; }
        }
        /// <summary>
        /// Read-only here; a new output device is set through _setCurrentOutputDevice so the reader
        /// and the settings change together.
        /// </summary>
        private static ReaderDeviceInfo CurrentOutputDevice
        {
            get { return Program.Reader.OutputDevice; }
        }

        /// <summary>
        /// The reader is updated before the settings. A null value is caught at the type read, so
        /// the reader already holds it while the saved type and name are unchanged.
        /// </summary>
        private bool _setCurrentOutputDevice(ReaderDeviceInfo value)
        {
            try
            {
                Program.Reader.OutputDevice = value;
                Program.Settings.OutputDeviceType = value.ReaderDeviceType;
                Program.Settings.OutputDeviceName = value.DeviceName;
            }
            catch (Exception x)
            {
                MessageBox.Show(Program.Localization.LoadStringResource(Name,
                    "Error_Prepare_Device", "An exception occured preparing the device {0}: \n\n{1}.", CurrentOutputDevice, x.Message),
                    Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Callers get false after the dialog closes; any settings written before the throw
                // are not rolled back.
                return false;
            }

            return true;
        }

        private bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                // MinValue marks that no connected session is being timed.
                _wallDtStart = (value) ? DateTime.Now : DateTime.MinValue;
                // One assignment chain sets all four to !value, so while connected the event id
                // box, both device panels and the reset icon are disabled.
                txtEventId.Enabled =
                    pnlInputDevice.Enabled =
                    pnlOutputDevice.Enabled =
                    picResetWallTime.Enabled = !value;
                // The icon image is swapped to match its enabled state.
                picResetWallTime.Image = value ? GaldaVio.Properties.Resources.reset_disabled_16px :
                    GaldaVio.Properties.Resources.reset_16px;
                // Cleared on both connect and disconnect.
                txtStationConfig.Text = string.Empty;

                // Wall-time updates run only while connected.
                tmrWallTime.Enabled = value;
            }
        }

        private int CardsRead
        {
            get { return _cardsRead; }
            // The custom format uses the current culture's group separator, so 1234567 shows as
            // "1,234,567" in English cultures, and 0 shows as "0" because the last placeholder is
            // a 0.
            set { _cardsRead = value; lblCardsRead.Text = $"{value:###,###,##0}"; }
        }
        private int OnlineStampsRead
        {
            get { return _onlineStampsRead; }
            set { _onlineStampsRead = value; lblStampsRead.Text = $"{value:###,###,##0}"; }
        }

        private int _transferAnimation;

        internal event DataReadCompletedEventHandler DisplayActivity;
        private void OnDisplayActivity(object sender, GaldavioDataEventArgs e)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot cause a null reference.
            var handler = DisplayActivity;
            if (handler != null) handler(sender, e);
        }

        private void _reader_SiCardReadCompleted(object sender, GaldavioDataEventArgs e)
        {
            // Invoke runs this same method on the UI thread and blocks the reader's thread until
            // it finishes; the return stops the background pass from touching controls.
            if(InvokeRequired)
            {
                Invoke(new DataReadCompletedEventHandler(_reader_SiCardReadCompleted), sender, e);
                return;
            }

            // Taken from the reader's own total, so the label matches it even if some events were
            // not shown.
            CardsRead = Program.Reader.CardReadCount;
            // Needs at least one card in e.Cards; only the first card's number is shown.
            lblCardNo.Text = e.Cards[0].Siid;

            if (CurrentInputDevice.ReaderDeviceType == ReaderDeviceType.SiLiveSoapService)
            {
                // A chained assignment copies the reader's current SOAP offset into the settings
                // and then into the up-down control; the value must lie between that control's
                // Minimum and Maximum, as NumericUpDown.Value rejects anything outside that range.
                udInputSoapOffset.Value = Program.Settings.SiLiveSoapFilterOffset = Program.Reader.InputDevice.SiLiveSoapOffset;
            }

            if (IsConnected)
            {
                // Stop then Start restarts the interval, so the animation runs on from the most
                // recent read.
                tmrTransferAnimation.Stop();
                tmrTransferAnimation.Start();
            }

            if (CurrentOutputDevice.ReaderDeviceType == ReaderDeviceType.Plugin)
            {
                // Reached only after the UI update, and only when the output is a plugin.
                _activePlugin?.Instance.CardRead(sender, e);
            }

            if(Program.IsOrWareControlled) // Code 040
            {
                // The card number is cast to int to travel as the message's numeric argument.
                _sendOrWareMessage(OrWareMessage.READ_COMPLETED, (int)e.Cards[0].SiidValue);
            }

            // Inform the outside world
            OnDisplayActivity(sender, e);
        }

        /// <summary>
        /// Marshals to the UI thread like the read handlers, then shows the poll result; for
        /// example, three records with error code 0 at 14:05:09 read "Last poll: 14:05:09", a new
        /// line, then "Received 3 records (err 0)".
        /// </summary>
        private void _reader_SiLiveSoapQueryComplete(object sender, ReaderSiLiveSoapQueryCompleteEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new ReaderSiLiveSoapQueryCompleteEventHandler(_reader_SiLiveSoapQueryComplete), sender, e);
                return;
            }

            lblInputSiLiveLastPoll.Text =
                $"Last poll: {DateTime.Now:HH:mm:ss}{Environment.NewLine}Received {e.ResultCount} records (err {e.ErrorCode})";
            // The tooltip adds the text that Reader.GetSiLiveSoapErrorDescription returns for the
            // code.
            toolTipNormal.SetToolTip(lblInputSiLiveLastPoll, $"Last error: {e.ErrorCode} ({Reader.GetSiLiveSoapErrorDescription(e.ErrorCode)})");
        }

        private void _reader_OnlineStampRead(object sender, GaldavioDataEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new DataReadCompletedEventHandler(_reader_OnlineStampRead), sender, e);
                return;
            }

            // Events without punch data change nothing: no counter, no plugin call, no OrWare
            // message and no DisplayActivity.
            if (!e.HasPunchData) return;

            OnlineStampsRead = Program.Reader.PunchRecordCount;
            // Shows the last punch in the batch, so for several punches only the newest card
            // number stays visible.
            lblCardNo.Text = e.PunchData.Last().Siid;

            if (CurrentInputDevice.ReaderDeviceType == ReaderDeviceType.SiLiveSoapService)
            {
                udInputSoapOffset.Value = Program.Settings.SiLiveSoapFilterOffset = Program.Reader.InputDevice.SiLiveSoapOffset;
            }

            if (IsConnected)
            {
                tmrTransferAnimation.Stop();
                tmrTransferAnimation.Start();
            }

            if (CurrentOutputDevice.ReaderDeviceType == ReaderDeviceType.Plugin)
            {
                // Stamps go to the plugin's OnlineStampRead, not CardRead.
                _activePlugin?.Instance.OnlineStampRead(sender, e);
            }

            if (Program.IsOrWareControlled) // Code 040
            {
                _sendOrWareMessage(OrWareMessage.READ_COMPLETED, (int)e.PunchData.Last().SiidValue);
            }

            // Inform the outside world
            OnDisplayActivity(sender, e);
        }

        /// <summary>
        /// Static and without Invoke, so Program.OnLogEvent runs on whichever thread raised the log
        /// event.
        /// </summary>
        private static void _reader_LogEvent(object sender, FileLoggerEventArgs e)
        {
            Program.OnLogEvent(e);
        }

        private void _reader_InputDeviceStateChanged(object sender, ReaderDeviceStateChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new ReaderDeviceStateChangedEventHandler(_reader_InputDeviceStateChanged), sender, e);
                return;
            }

            // Open and Transfering set their own icons; Identified, NotFound and BootLoader leave
            // both the icon and the animation timer as they are; every other state stops the
            // animation and shows the disconnected icon.
            switch (e.CurrentState)
            {
                case DeviceState.Open:

                    picInputDevice.Image = GaldaVio.Properties.Resources.connect_24px;
                    break;

                case DeviceState.Transfering:

                    picInputDevice.Image = GaldaVio.Properties.Resources.busy_24px;
                    break;

                case DeviceState.Identified:
                    break;

                case DeviceState.NotFound:
                    break;

                case DeviceState.BootLoader:
                    break;

              default:

                  tmrTransferAnimation.Stop();
                  picInputDevice.Image = GaldaVio.Properties.Resources.disconnect_24px;
                  break;
            }

            // Sent for every state, including those the switch ignores, as the enum's int value.
            if (Program.IsOrWareControlled) // Code 070
            {
                _sendOrWareMessage(OrWareMessage.DEVICE_STATUS_RESPONSE, (int)e.CurrentState);
            }
        }

        private void _reader_OutputDeviceStateChanged(object sender, ReaderDeviceStateChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new ReaderDeviceStateChangedEventHandler(_reader_OutputDeviceStateChanged), sender, e);
                return;
            }

            switch (e.CurrentState)
            {
                case DeviceState.Open:

                    // Check if plugin requested start (disconnect before start)
                    if (CurrentOutputDevice.ReaderDeviceType == ReaderDeviceType.Plugin && _mustInitPlugin)
                    {
                        _activePlugin?.Instance.Start();
                        _mustInitPlugin = false;
                    }

                    picOutputDevice.Image = GaldaVio.Properties.Resources.connect_24px;
                    break;

                default:

                    // Stop plugin
                    if (CurrentOutputDevice.ReaderDeviceType == ReaderDeviceType.Plugin)
                    {
                        // This can run once for every non-Open state reported in a row, so
                        // the plugin may see repeated Stop calls.
                        _activePlugin?.Instance.Stop();
                        // Set on every non-Open state, so the next Open state calls Start again.
                        _mustInitPlugin = true;
                    }

                    tmrTransferAnimation.Stop();
                    picOutputDevice.Image = GaldaVio.Properties.Resources.disconnect_24px;
                    break;
            }
        }

        private void _reader_InputDeviceChanged(object sender, ReaderDeviceChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new ReaderDeviceChangedEventHandler(_reader_InputDeviceChanged), sender, e);
                return;
            }

            // The switch is on a nullable type, so a null device reaches the default case and the
            // label gets no text.
            switch (e.CurrentDevice?.ReaderDeviceType)
            {
                case ReaderDeviceType.SiDevice:

                    lblInputInfo.Text = DeviceInfo.GetPrettyDeviceName(e.CurrentDevice);
                    break;

                case ReaderDeviceType.SiLiveSoapService:

                    lblInputInfo.Text = "GaldaVio Live SOAP Service";
                    break;

                default:

                    lblInputInfo.Text = e.CurrentDevice?.ReaderDeviceType.ToString();
                    break;
            }

            // The tooltip repeats the label's text so a name too long for the label can still be
            // read.
            toolTipNormal.SetToolTip(lblInputInfo, lblInputInfo.Text);
        }

        private void _reader_OutputDeviceChanged(object sender, ReaderDeviceChangedEventArgs e)
        {
            string deviceInfo = String.Empty;
            string hintInfo = String.Empty;

            // e.CurrentDevice is used without a null check; types not listed here, such as
            // SiDevice, leave both strings empty.
            switch (e.CurrentDevice.ReaderDeviceType)
            {
                case ReaderDeviceType.SiLiveSoapService:

                    deviceInfo = "GaldaVio Live SOAP Service";
                    hintInfo = e.CurrentDevice.SiLiveSoapUrl;
                    break;

                case ReaderDeviceType.Textfile:

                    // CompactString shortens the text to fit the label's width in its font, while
                    // the tooltip keeps the full path.
                    deviceInfo = Program.CompactString(e.CurrentDevice.FilePath, lblOutputInfo.Width, lblOutputInfo.Font);
                    hintInfo = e.CurrentDevice.FilePath;
                    break;

                case ReaderDeviceType.Database:

                    // Argument 1 comes before argument 0, so a type T on host H shows as "T@H".
                    deviceInfo = Program.CompactString(string.Format("{1}@{0}", e.CurrentDevice.Hostname, e.CurrentDevice.DatabaseType), lblOutputInfo.Width, lblOutputInfo.Font);
                    hintInfo = string.Format("{1}@{0}", e.CurrentDevice.Hostname, e.CurrentDevice.DatabaseType);
                    break;

                case ReaderDeviceType.None:

                    deviceInfo = "None";
                    hintInfo = deviceInfo;
                    break;

                case ReaderDeviceType.Plugin:

                    deviceInfo = Program.CompactString("Plugin: " + e.CurrentDevice.DeviceName, lblOutputInfo.Width, lblOutputInfo.Font);
                    hintInfo = "Plugin: " + e.CurrentDevice.DeviceName;
                    break;
            }

            lblOutputInfo.Text = deviceInfo;
            toolTipNormal.SetToolTip(lblOutputInfo, hintInfo);
        }

        private void _reader_ErrorOccured(object sender, FileLoggerEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new FileLoggerEventHandler(_reader_ErrorOccured), sender, e);
                return;
            }

            Program.OnLogEvent(e);  // Log message

            // When the dialog is closed with OK, the method returns unless the exception's message
            // is exactly "Disconnected" and the form is connected; Cancel always goes on to close
            // the devices. For example, OK with no exception returns at once.
            if (MessageBox.Show(e.Message + "\n\n" + (e.ThrownException == null ? string.Empty : e.ThrownException.Message), Program.AssemblyName, MessageBoxButtons.OKCancel, MessageBoxIcon.Error) != DialogResult.Cancel)
            {
                if (e.ThrownException == null || e.ThrownException.Message != "Disconnected" || !IsConnected) return;
            }

            // Close all devices (put Reader object in safe mode)
            _closeDevices();
            // The UI thread pauses for 200 ms between closing the devices and rebuilding the
            // device list.
            Thread.Sleep(200);
            _refreshDeviceList();
        }

        /// <summary>
        /// Radio readouts only reach DisplayActivity: no counters, plugin calls or OrWare messages,
        /// and no Invoke, so subscribers run on the raising thread.
        /// </summary>
        private void _reader_RadioReadoutCardIncomplete(object sender, GaldavioDataEventArgs e)
        {
            OnDisplayActivity(sender, e);
        }

        /// <summary>
        /// Same forwarding as the incomplete readout; a completed radio readout does not change
        /// CardsRead here.
        /// </summary>
        private void _reader_RadioReadoutCardCompleted(object sender, GaldavioDataEventArgs e)
        {
            OnDisplayActivity(sender, e);
        }
    }
}
