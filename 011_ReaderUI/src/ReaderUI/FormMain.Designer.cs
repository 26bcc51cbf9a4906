using System.Drawing;
using System.Windows.Forms;
using LanmeVo.Controls.DropDownPanel;
using Resources = GaldaVio.Properties.Resources;

namespace ReaderUI
{
    public partial class FormMain
    {
        /// <summary>
        /// The main window: a header bar (event id, open/close, input and output state, counters),
        /// and below it the settings tabs (devices, languages, maintenance, plug-ins), which the
        /// header's Settings link shows and hides.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            // Timers, lists and helpers
            tmrOnStartupConnect = new System.Windows.Forms.Timer(components) { Interval = 500 };
            tmrRunningTime = new System.Windows.Forms.Timer(components) { Interval = 1000, Enabled = true };
            tmrWallTime = new System.Windows.Forms.Timer(components) { Interval = 250 };
            tmrTransferAnimation = new System.Windows.Forms.Timer(components) { Interval = 150 };
            tmrOrWare = new System.Windows.Forms.Timer(components) { Interval = 1000 };
            toolTipNormal = new ToolTip(components);
            localizationHelper = new HelpProvider();
            imageListTab = new ImageList(components) { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            imageListTab.Images.AddRange(new Image[] { Resources.settings_16px, Resources.globe_48px, Resources.monitor_48px, Resources.plugin_48px });
            imgLstLanguage = new ImageList(components) { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            imgLstLanguage.Images.Add(Resources.globe_48px);
            imgLstPlugins = new ImageList(components) { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            imgLstPlugins.Images.Add(Resources.plugin_48px);
            mnuClearHistory = new ToolStripMenuItem { Name = "mnuClearHistory", Text = "Clear history" };
            contextMenuOptions = new ContextMenuStrip(components) { Name = "contextMenuOptions" };
            contextMenuOptions.Items.Add(mnuClearHistory);

            // Header bar
            pnlTop = new Panel { Name = "pnlTop", Location = new Point(0, 0), Size = new Size(760, 120), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            picLogo = new PictureBox { Name = "picLogo", Location = new Point(8, 8), Size = new Size(64, 64), SizeMode = PictureBoxSizeMode.Zoom, Image = Resources.reader_logo_128px, Cursor = Cursors.Hand, BackColor = Color.Transparent };
            lblEventCaption = new Label { Name = "lblEventCaption", Text = "Event id:", Location = new Point(80, 11), AutoSize = true, BackColor = Color.Transparent };
            txtEventId = new TextBox { Name = "txtEventId", Location = new Point(140, 8), Size = new Size(80, 20) };
            lnkLblOpenClose = new LinkLabel { Name = "lnkLblOpenClose", Text = "Open / close connection", Location = new Point(236, 11), AutoSize = true, BackColor = Color.Transparent };
            lnkLblActivityForm = new LinkLabel { Name = "lnkLblActivityForm", Text = "Activity", Location = new Point(620, 11), AutoSize = true, BackColor = Color.Transparent, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            lnkLblShowSettings = new LinkLabel { Name = "lnkLblShowSettings", Text = "Settings", Location = new Point(690, 11), AutoSize = true, BackColor = Color.Transparent, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            lnkLblTail = new LinkLabel { Name = "lnkLblTail", Text = "Tail log", Location = new Point(560, 11), AutoSize = true, Visible = false };
            panel1 = new Panel { Name = "panel1", Location = new Point(80, 36), Size = new Size(670, 30), BackColor = Color.Transparent };
            picInputDevice = new PictureBox { Name = "picInputDevice", Location = new Point(0, 3), Size = new Size(24, 24), Image = Resources.disconnect_24px, Visible = false };
            lblInputInfo = new Label { Name = "lblInputInfo", Location = new Point(28, 8), Size = new Size(280, 16), AutoEllipsis = true };
            pictureBox7 = new PictureBox { Name = "pictureBox7", Location = new Point(312, 3), Size = new Size(24, 24), Image = Resources.arrow_blue_24px };
            picOutputDevice = new PictureBox { Name = "picOutputDevice", Location = new Point(340, 3), Size = new Size(24, 24), Image = Resources.disconnect_24px, Visible = false };
            lblOutputInfo = new Label { Name = "lblOutputInfo", Location = new Point(368, 8), Size = new Size(298, 16), AutoEllipsis = true };
            panel1.Controls.AddRange(new Control[] { picInputDevice, lblInputInfo, pictureBox7, picOutputDevice, lblOutputInfo });
            lblCaptCardsRead = new Label { Name = "lblCaptCardsRead", Text = "Cards:", Location = new Point(80, 74), AutoSize = true, BackColor = Color.Transparent };
            lblCardsRead = new Label { Name = "lblCardsRead", Text = "0", Location = new Point(124, 74), Size = new Size(60, 16), Font = new Font(Font, FontStyle.Bold), BackColor = Color.Transparent };
            lblCaptStampsRead = new Label { Name = "lblCaptStampsRead", Text = "Punches:", Location = new Point(190, 74), AutoSize = true, BackColor = Color.Transparent };
            lblStampsRead = new Label { Name = "lblStampsRead", Text = "0", Location = new Point(246, 74), Size = new Size(60, 16), Font = new Font(Font, FontStyle.Bold), BackColor = Color.Transparent };
            lblCaptWallTime = new Label { Name = "lblCaptWallTime", Text = "Time:", Location = new Point(312, 74), AutoSize = true, BackColor = Color.Transparent };
            lblWallTime = new Label { Name = "lblWallTime", Text = "0:00:00", Location = new Point(350, 74), Size = new Size(60, 16), Font = new Font(Font, FontStyle.Bold), BackColor = Color.Transparent };
            picResetWallTime = new PictureBox { Name = "picResetWallTime", Location = new Point(412, 73), Size = new Size(16, 16), Image = Resources.reset_16px, Cursor = Cursors.Hand, BackColor = Color.Transparent };
            lblCaptCardNo = new Label { Name = "lblCaptCardNo", Text = "Last card:", Location = new Point(440, 74), AutoSize = true, BackColor = Color.Transparent };
            lblCardNo = new Label { Name = "lblCardNo", Location = new Point(500, 74), Size = new Size(120, 16), Font = new Font(Font, FontStyle.Bold), BackColor = Color.Transparent };
            txtStationConfig = new TextBox { Name = "txtStationConfig", Location = new Point(80, 96), Size = new Size(670, 16), ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = SystemColors.Window, TabStop = false };
            pnlTop.Controls.AddRange(new Control[] { picLogo, lblEventCaption, txtEventId, lnkLblOpenClose, lnkLblTail, lnkLblActivityForm, lnkLblShowSettings, panel1, lblCaptCardsRead, lblCardsRead, lblCaptStampsRead, lblStampsRead, lblCaptWallTime, lblWallTime, picResetWallTime, lblCaptCardNo, lblCardNo, txtStationConfig });
            panel2 = new Panel { Name = "panel2", Location = new Point(0, 120), Size = new Size(760, 3), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };

            // Settings tabs
            tabMain = new TabControl { Name = "tabMain", Location = new Point(8, 132), Size = new Size(744, 330), ImageList = imageListTab };
            tabGeneral = new TabPage { Name = "tabGeneral", Text = "Device settings", ImageIndex = 0 };
            tabLanguages = new TabPage { Name = "tabLanguages", Text = "Languages", ImageIndex = 1 };
            tabMaintenance = new TabPage { Name = "tabMaintenance", Text = "Maintenance", ImageIndex = 2 };
            tabPlugins = new TabPage { Name = "tabPlugins", Text = "Plug-ins", ImageIndex = 3 };
            tabMain.TabPages.AddRange(new[] { tabGeneral, tabLanguages, tabMaintenance, tabPlugins });

            // Device settings: input
            pnlInputDevice = new Panel { Name = "pnlInputDevice", Location = new Point(6, 6), Size = new Size(360, 290) };
            pnlInputHeader = new Panel { Name = "pnlInputHeader", Location = new Point(1, 1), Size = new Size(358, 22), BackColor = SystemColors.ControlDark };
            lblInputHeader = new Label { Name = "lblInputHeader", Text = "Input", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.White, Font = new Font(Font, FontStyle.Bold) };
            pnlInputHeader.Controls.Add(lblInputHeader);
            rdoInputSiDevice = new RadioButton { Name = "rdoInputSiDevice", Text = "Station (USB / RS-232)", Location = new Point(8, 30), AutoSize = true };
            rdoInputSiLive = new RadioButton { Name = "rdoInputSiLive", Text = "SI Live download", Location = new Point(8, 52), AutoSize = true };
            pnlInputSiDevice = new Panel { Name = "pnlInputSiDevice", Location = new Point(8, 78), Size = new Size(344, 180) };
            picSerialPort = new PictureBox { Name = "picSerialPort", Location = new Point(0, 0), Size = new Size(48, 48), Image = Resources.serialport_48px };
            lblCaptionSerialPort = new Label { Name = "lblCaptionSerialPort", Text = "Serial port:", Location = new Point(56, 4), AutoSize = true };
            cmbSerialPort = new ComboBox { Name = "cmbSerialPort", Location = new Point(56, 22), Size = new Size(280, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            lnkLblRefreshSerialPorts = new LinkLabel { Name = "lnkLblRefreshSerialPorts", Text = "Refresh list", Location = new Point(56, 50), AutoSize = true };
            pnlInputSiDevice.Controls.AddRange(new Control[] { picSerialPort, lblCaptionSerialPort, cmbSerialPort, lnkLblRefreshSerialPorts });
            pnlInputSiLive = new Panel { Name = "pnlInputSiLive", Location = new Point(8, 78), Size = new Size(344, 180), Visible = false };
            pictureBox2 = new PictureBox { Name = "pictureBox2", Location = new Point(0, 0), Size = new Size(48, 48), Image = Resources.globe_48px };
            lblSiLiveApiKey = new Label { Name = "lblSiLiveApiKey", Text = "API key:", Location = new Point(56, 3), AutoSize = true };
            txtInputSoapApiKey = new TextBox { Name = "txtInputSoapApiKey", Location = new Point(140, 0), Size = new Size(200, 20) };
            lblSiLiveEventId = new Label { Name = "lblSiLiveEventId", Text = "Event id:", Location = new Point(56, 29), AutoSize = true };
            txtInputSoapEventId = new TextBox { Name = "txtInputSoapEventId", Location = new Point(140, 26), Size = new Size(100, 20) };
            lblSiLiveFilterDate = new Label { Name = "lblSiLiveFilterDate", Text = "Filter date:", Location = new Point(56, 55), AutoSize = true };
            txtInputSoapFilterDate = new TextBox { Name = "txtInputSoapFilterDate", Location = new Point(140, 52), Size = new Size(170, 20) };
            btnInputSoapFilterDate = new Button { Name = "btnInputSoapFilterDate", Text = "...", Location = new Point(314, 51), Size = new Size(26, 22) };
            lblSiLiveFilterCn = new Label { Name = "lblSiLiveFilterCn", Text = "Code number:", Location = new Point(56, 81), AutoSize = true };
            udInputSoapFilterCn = new NumericUpDown { Name = "udInputSoapFilterCn", Location = new Point(140, 78), Size = new Size(70, 20), Maximum = 511 };
            lblSiLiveOffset = new Label { Name = "lblSiLiveOffset", Text = "Offset:", Location = new Point(56, 107), AutoSize = true };
            udInputSoapOffset = new NumericUpDown { Name = "udInputSoapOffset", Location = new Point(140, 104), Size = new Size(70, 20), Maximum = 99999 };
            lblInputSiLiveLastPoll = new Label { Name = "lblInputSiLiveLastPoll", Location = new Point(56, 132), Size = new Size(284, 34) };
            pnlInputSiLive.Controls.AddRange(new Control[] { pictureBox2, lblSiLiveApiKey, txtInputSoapApiKey, lblSiLiveEventId, txtInputSoapEventId, lblSiLiveFilterDate, txtInputSoapFilterDate, btnInputSoapFilterDate, lblSiLiveFilterCn, udInputSoapFilterCn, lblSiLiveOffset, udInputSoapOffset, lblInputSiLiveLastPoll });
            lnkLblInputApply = new LinkLabel { Name = "lnkLblInputApply", Text = "Apply", Location = new Point(316, 266), AutoSize = true, Enabled = false };
            pnlInputDevice.Controls.AddRange(new Control[] { pnlInputHeader, rdoInputSiDevice, rdoInputSiLive, pnlInputSiDevice, pnlInputSiLive, lnkLblInputApply });

            // Device settings: output
            pnlOutputDevice = new Panel { Name = "pnlOutputDevice", Location = new Point(372, 6), Size = new Size(360, 290) };
            pnlOutputHeader = new Panel { Name = "pnlOutputHeader", Location = new Point(1, 1), Size = new Size(358, 22), BackColor = SystemColors.ControlDark };
            lblOutputHeader = new Label { Name = "lblOutputHeader", Text = "Output", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.White, Font = new Font(Font, FontStyle.Bold) };
            pnlOutputHeader.Controls.Add(lblOutputHeader);
            rdoOutputNone = new RadioButton { Name = "rdoOutputNone", Text = "None / plug-in", Location = new Point(8, 30), AutoSize = true };
            rdoOutputTextFile = new RadioButton { Name = "rdoOutputTextFile", Text = "Text file", Location = new Point(8, 52), AutoSize = true };
            rdoOutputDatabase = new RadioButton { Name = "rdoOutputDatabase", Text = "Database", Location = new Point(180, 30), AutoSize = true };
            rdoOutputSiLive = new RadioButton { Name = "rdoOutputSiLive", Text = "SI Live upload", Location = new Point(180, 52), AutoSize = true };
            pnlOutputNone = new Panel { Name = "pnlOutputNone", Location = new Point(8, 78), Size = new Size(344, 180), Visible = false };
            pictureBox4 = new PictureBox { Name = "pictureBox4", Location = new Point(0, 0), Size = new Size(48, 48), Image = Resources.plugin_48px };
            lblCaptionPlugin = new Label { Name = "lblCaptionPlugin", Text = "Plug-in:", Location = new Point(56, 4), AutoSize = true };
            cmbOutputPlugins = new ComboBox { Name = "cmbOutputPlugins", Location = new Point(56, 22), Size = new Size(280, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            lnkLblRefreshPlugins = new LinkLabel { Name = "lnkLblRefreshPlugins", Text = "Refresh list", Location = new Point(56, 50), AutoSize = true };
            lnkLblPluginConfigure2 = new LinkLabel { Name = "lnkLblPluginConfigure2", Text = "Configure...", Location = new Point(150, 50), AutoSize = true, Enabled = false };
            pnlOutputNone.Controls.AddRange(new Control[] { pictureBox4, lblCaptionPlugin, cmbOutputPlugins, lnkLblRefreshPlugins, lnkLblPluginConfigure2 });
            pnlOutputTextFile = new Panel { Name = "pnlOutputTextFile", Location = new Point(8, 78), Size = new Size(344, 180), Visible = false };
            pictureBox1 = new PictureBox { Name = "pictureBox1", Location = new Point(0, 0), Size = new Size(48, 48), Image = Resources.csv_48px };
            lblCaptionTextFile = new Label { Name = "lblCaptionTextFile", Text = "Text file:", Location = new Point(56, 4), AutoSize = true };
            txtOutputTextFile = new TextBox { Name = "txtOutputTextFile", Location = new Point(56, 22), Size = new Size(250, 20) };
            btnOutputTextFile = new Button { Name = "btnOutputTextFile", Text = "...", Location = new Point(310, 21), Size = new Size(26, 22) };
            lblOutputFileFormat = new Label { Name = "lblOutputFileFormat", Text = "Format:", Location = new Point(56, 52), AutoSize = true };
            cmbOutputFileFormat = new ComboBox { Name = "cmbOutputFileFormat", Location = new Point(56, 70), Size = new Size(280, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            // In the order of ListFormat: the selected index is the format's value.
            cmbOutputFileFormat.Items.AddRange(new object[] { "SI Reader (one punch a line)", "Config+ read-out (one card a line)", "Config+ control punches", "SiTiming (one card a line)", "SI Receive" });
            pnlOutputTextFile.Controls.AddRange(new Control[] { pictureBox1, lblCaptionTextFile, txtOutputTextFile, btnOutputTextFile, lblOutputFileFormat, cmbOutputFileFormat });
            pnlOutputDatabase = new Panel { Name = "pnlOutputDatabase", Location = new Point(8, 78), Size = new Size(344, 180), Visible = false };
            pictureBox5 = new PictureBox { Name = "pictureBox5", Location = new Point(0, 0), Size = new Size(48, 48), Image = Resources.database_48px };
            lblCaptionDatabase = new Label { Name = "lblCaptionDatabase", Text = "Database:", Location = new Point(56, 4), AutoSize = true };
            picOutputDatabase = new PictureBox { Name = "picOutputDatabase", Location = new Point(320, 4), Size = new Size(16, 16), Image = Resources.settings_16px, Cursor = Cursors.Hand, ContextMenuStrip = contextMenuOptions };
            label1 = new Label { Name = "label1", Text = "Type:", Location = new Point(56, 27), AutoSize = true };
            cmbDatabaseType = new ComboBox { Name = "cmbDatabaseType", Location = new Point(130, 24), Size = new Size(206, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            // In the order _setOutputDevice reads the selected index.
            cmbDatabaseType.Items.AddRange(new object[] { "MySQL / MariaDB", "Microsoft SQL Server", "SQLite", "Microsoft Access" });
            label2 = new Label { Name = "label2", Text = "Host / file:", Location = new Point(56, 55), AutoSize = true };
            cmbOutputDatabase = new ComboBox { Name = "cmbOutputDatabase", Location = new Point(130, 52), Size = new Size(176, 21) };
            btnOutputSQLite = new Button { Name = "btnOutputSQLite", Text = "...", Location = new Point(310, 51), Size = new Size(26, 22) };
            txtCustomConnectionString = new TextBox { Name = "txtCustomConnectionString", Location = new Point(130, 52), Size = new Size(206, 20), ReadOnly = true, Visible = false };
            pnlOutputDatabase.Controls.AddRange(new Control[] { pictureBox5, lblCaptionDatabase, picOutputDatabase, label1, cmbDatabaseType, label2, cmbOutputDatabase, btnOutputSQLite, txtCustomConnectionString });
            pnlOutputSiLive = new Panel { Name = "pnlOutputSiLive", Location = new Point(8, 78), Size = new Size(344, 180), Visible = false };
            pictureBox3 = new PictureBox { Name = "pictureBox3", Location = new Point(0, 0), Size = new Size(48, 48), Image = Resources.globe_48px };
            lblLiveApiKey = new Label { Name = "lblLiveApiKey", Text = "API key:", Location = new Point(56, 3), AutoSize = true };
            txtOutputSoapApiKey = new TextBox { Name = "txtOutputSoapApiKey", Location = new Point(130, 0), Size = new Size(210, 20) };
            lblLiveEventId = new Label { Name = "lblLiveEventId", Text = "Event id:", Location = new Point(56, 29), AutoSize = true };
            txtOutputSoapEventId = new TextBox { Name = "txtOutputSoapEventId", Location = new Point(130, 26), Size = new Size(100, 20) };
            pnlOutputSiLive.Controls.AddRange(new Control[] { pictureBox3, lblLiveApiKey, txtOutputSoapApiKey, lblLiveEventId, txtOutputSoapEventId });
            lnkLblOutputApply = new LinkLabel { Name = "lnkLblOutputApply", Text = "Apply", Location = new Point(316, 266), AutoSize = true, Enabled = false };
            pnlOutputDevice.Controls.AddRange(new Control[] { pnlOutputHeader, rdoOutputNone, rdoOutputTextFile, rdoOutputDatabase, rdoOutputSiLive, pnlOutputNone, pnlOutputTextFile, pnlOutputDatabase, pnlOutputSiLive, lnkLblOutputApply });
            tabGeneral.Controls.AddRange(new Control[] { pnlInputDevice, pnlOutputDevice });

            // Languages
            label4 = new Label { Name = "label4", Text = "Language of the user interface:", Location = new Point(8, 8), AutoSize = true };
            hdrName = new ColumnHeader { Text = "Name", Width = 300 };
            hdrVersion = new ColumnHeader { Text = "Version", Width = 100 };
            hdrTranslator = new ColumnHeader { Text = "Translator", Width = 280 };
            lstVwLanguages = new ListView { Name = "lstVwLanguages", Location = new Point(8, 28), Size = new Size(720, 230), View = View.Details, CheckBoxes = true, FullRowSelect = true, SmallImageList = imgLstLanguage };
            lstVwLanguages.Columns.AddRange(new[] { hdrName, hdrVersion, hdrTranslator });
            pnlMissingElements = new Panel { Name = "pnlMissingElements", Location = new Point(8, 264), Size = new Size(720, 24), Visible = false };
            pictureBox9 = new PictureBox { Name = "pictureBox9", Location = new Point(0, 4), Size = new Size(16, 16), Image = Resources.warning_16px };
            lnkLblMissingElements = new LinkLabel { Name = "lnkLblMissingElements", Text = "Some elements of the user interface are not translated.", Location = new Point(20, 5), AutoSize = true };
            pnlMissingElements.Controls.AddRange(new Control[] { pictureBox9, lnkLblMissingElements });
            tabLanguages.Controls.AddRange(new Control[] { label4, lstVwLanguages, pnlMissingElements });

            // Maintenance
            dropMaintenance = new DropDownContainer { Name = "dropMaintenance", Dock = DockStyle.Fill };
            pnlDirectoryInfo = new DropDownPanel { Name = "pnlDirectoryInfo", Text = "Directories", Size = new Size(720, 150) };
            lblCaptAppPath = new Label { Name = "lblCaptAppPath", Text = "Application:", Location = new Point(8, 26), AutoSize = true };
            lnklblAppPath = new LinkLabel { Name = "lnklblAppPath", Location = new Point(120, 26), Size = new Size(580, 16) };
            lblCaptSettingsPath = new Label { Name = "lblCaptSettingsPath", Text = "Settings:", Location = new Point(8, 46), AutoSize = true };
            lnklblSettingsPath = new LinkLabel { Name = "lnklblSettingsPath", Location = new Point(120, 46), Size = new Size(580, 16) };
            lblCaptLogPath = new Label { Name = "lblCaptLogPath", Text = "Log files:", Location = new Point(8, 66), AutoSize = true };
            lnklblLogPath = new LinkLabel { Name = "lnklblLogPath", Location = new Point(120, 66), Size = new Size(580, 16) };
            lblCaptBackupPath = new Label { Name = "lblCaptBackupPath", Text = "Backup files:", Location = new Point(8, 86), AutoSize = true };
            lnklblBackupPath = new LinkLabel { Name = "lnklblBackupPath", Location = new Point(120, 86), Size = new Size(580, 16) };
            lblCaptPluginPath = new Label { Name = "lblCaptPluginPath", Text = "Plug-ins:", Location = new Point(8, 106), AutoSize = true };
            lnkLblPluginPath = new LinkLabel { Name = "lnkLblPluginPath", Location = new Point(120, 106), Size = new Size(580, 16) };
            lnkLblCopyDirInfo = new LinkLabel { Name = "lnkLblCopyDirInfo", Text = "Copy to clipboard", Location = new Point(8, 128), AutoSize = true };
            pnlDirectoryInfo.Controls.AddRange(new Control[] { lblCaptAppPath, lnklblAppPath, lblCaptSettingsPath, lnklblSettingsPath, lblCaptLogPath, lnklblLogPath, lblCaptBackupPath, lnklblBackupPath, lblCaptPluginPath, lnkLblPluginPath, lnkLblCopyDirInfo });
            pnlComputerInfo = new DropDownPanel { Name = "pnlComputerInfo", Text = "Computer", Size = new Size(720, 150) };
            lblCaptUserName = new Label { Name = "lblCaptUserName", Text = "User:", Location = new Point(8, 26), AutoSize = true };
            lblClientname = new Label { Name = "lblClientname", Location = new Point(120, 26), Size = new Size(580, 16) };
            lblCaptIpAddress = new Label { Name = "lblCaptIpAddress", Text = "IP addresses:", Location = new Point(8, 46), AutoSize = true };
            lblIPAddressCl = new Label { Name = "lblIPAddressCl", Location = new Point(120, 46), Size = new Size(580, 16), AutoEllipsis = true };
            lblCaptRunningTime = new Label { Name = "lblCaptRunningTime", Text = "Running since:", Location = new Point(8, 66), AutoSize = true };
            lblRunningTime = new Label { Name = "lblRunningTime", Location = new Point(120, 66), Size = new Size(580, 16) };
            lblCaptComputer = new Label { Name = "lblCaptComputer", Text = "Computer:", Location = new Point(8, 86), AutoSize = true };
            lblMachineDetails = new Label { Name = "lblMachineDetails", Location = new Point(120, 86), Size = new Size(580, 40) };
            lnkLblCopyMachineInfo = new LinkLabel { Name = "lnkLblCopyMachineInfo", Text = "Copy to clipboard", Location = new Point(8, 128), AutoSize = true };
            pnlComputerInfo.Controls.AddRange(new Control[] { lblCaptUserName, lblClientname, lblCaptIpAddress, lblIPAddressCl, lblCaptRunningTime, lblRunningTime, lblCaptComputer, lblMachineDetails, lnkLblCopyMachineInfo });
            pnlDatabaseInfo = new DropDownPanel { Name = "pnlDatabaseInfo", Text = "Database", Size = new Size(720, 150) };
            lblCaptDbType = new Label { Name = "lblCaptDbType", Text = "Type:", Location = new Point(8, 26), AutoSize = true };
            lblDbType = new Label { Name = "lblDbType", Location = new Point(120, 26), Size = new Size(220, 16) };
            lblCaptDbHostName = new Label { Name = "lblCaptDbHostName", Text = "Host:", Location = new Point(8, 46), AutoSize = true };
            lblDbHostName = new Label { Name = "lblDbHostName", Location = new Point(120, 46), Size = new Size(220, 16), AutoEllipsis = true };
            lblCaptDbSchemaName = new Label { Name = "lblCaptDbSchemaName", Text = "Schema:", Location = new Point(8, 66), AutoSize = true };
            lblDbSchemaName = new Label { Name = "lblDbSchemaName", Location = new Point(120, 66), Size = new Size(220, 16) };
            lblCaptDbUserName = new Label { Name = "lblCaptDbUserName", Text = "User:", Location = new Point(8, 86), AutoSize = true };
            lblDbUserName = new Label { Name = "lblDbUserName", Location = new Point(120, 86), Size = new Size(220, 16) };
            lblCaptDbUserPassword = new Label { Name = "lblCaptDbUserPassword", Text = "Password:", Location = new Point(8, 106), AutoSize = true };
            lblDbPassword = new Label { Name = "lblDbPassword", Location = new Point(120, 106), Size = new Size(220, 16) };
            lblCaptDbManagement = new Label { Name = "lblCaptDbManagement", Text = "Management:", Location = new Point(360, 26), AutoSize = true };
            lnkLblDbCheckStructure = new LinkLabel { Name = "lnkLblDbCheckStructure", Text = "Check structure", Location = new Point(460, 26), AutoSize = true };
            lnkLblCopyDbInfo = new LinkLabel { Name = "lnkLblCopyDbInfo", Text = "Copy to clipboard", Location = new Point(8, 128), AutoSize = true };
            pnlDatabaseInfo.Controls.AddRange(new Control[] { lblCaptDbType, lblDbType, lblCaptDbHostName, lblDbHostName, lblCaptDbSchemaName, lblDbSchemaName, lblCaptDbUserName, lblDbUserName, lblCaptDbUserPassword, lblDbPassword, lblCaptDbManagement, lnkLblDbCheckStructure, lnkLblCopyDbInfo });
            dropMaintenance.Controls.AddRange(new Control[] { pnlDirectoryInfo, pnlComputerInfo, pnlDatabaseInfo });
            tabMaintenance.Controls.Add(dropMaintenance);

            // Plug-ins
            pnlPlugins = new Panel { Name = "pnlPlugins", Location = new Point(6, 6), Size = new Size(240, 290) };
            lblPlugins = new Label { Name = "lblPlugins", Text = "Plug-ins:", Location = new Point(0, 0), AutoSize = true };
            tvwPlugins = new TreeView { Name = "tvwPlugins", Location = new Point(0, 18), Size = new Size(240, 248), ImageList = imgLstPlugins, HideSelection = false };
            lnkLblPluginRefresh = new LinkLabel { Name = "lnkLblPluginRefresh", Text = "Refresh list", Location = new Point(0, 272), AutoSize = true };
            pnlPlugins.Controls.AddRange(new Control[] { lblPlugins, tvwPlugins, lnkLblPluginRefresh });
            pnlPluginConfiguration = new Panel { Name = "pnlPluginConfiguration", Location = new Point(252, 6), Size = new Size(480, 290) };
            grpPluginConfiguration = new GroupBox { Name = "grpPluginConfiguration", Text = "Details", Dock = DockStyle.Fill };
            lblCaptPluginName = new Label { Name = "lblCaptPluginName", Text = "Name:", Location = new Point(10, 22), AutoSize = true };
            lblPluginName = new Label { Name = "lblPluginName", Location = new Point(130, 22), Size = new Size(340, 16), AutoEllipsis = true };
            lblCaptPluginDescription = new Label { Name = "lblCaptPluginDescription", Text = "Description:", Location = new Point(10, 44), AutoSize = true };
            lblPluginDescription = new Label { Name = "lblPluginDescription", Location = new Point(130, 44), Size = new Size(340, 46) };
            lblCaptPluginVersion = new Label { Name = "lblCaptPluginVersion", Text = "Version:", Location = new Point(10, 94), AutoSize = true };
            lblPluginVersion = new Label { Name = "lblPluginVersion", Location = new Point(130, 94), Size = new Size(340, 16) };
            lblCaptPluginCompatibleVersion = new Label { Name = "lblCaptPluginCompatibleVersion", Text = "Compatible with:", Location = new Point(10, 116), AutoSize = true };
            lblPluginCompatibleVersion = new Label { Name = "lblPluginCompatibleVersion", Location = new Point(130, 116), Size = new Size(340, 16) };
            lblCaptPluginAuthor = new Label { Name = "lblCaptPluginAuthor", Text = "Author:", Location = new Point(10, 138), AutoSize = true };
            lblPluginAuthor = new Label { Name = "lblPluginAuthor", Location = new Point(130, 138), Size = new Size(340, 16) };
            lblCaptPluginConfiguration = new Label { Name = "lblCaptPluginConfiguration", Text = "Configuration:", Location = new Point(10, 160), AutoSize = true };
            txtPluginConfiguration = new TextBox { Name = "txtPluginConfiguration", Location = new Point(130, 160), Size = new Size(340, 80), Multiline = true, ReadOnly = true };
            lnkLblPluginConfigure = new LinkLabel { Name = "lnkLblPluginConfigure", Text = "Configure...", Location = new Point(130, 250), AutoSize = true, Enabled = false };
            grpPluginConfiguration.Controls.AddRange(new Control[] { lblCaptPluginName, lblPluginName, lblCaptPluginDescription, lblPluginDescription, lblCaptPluginVersion, lblPluginVersion, lblCaptPluginCompatibleVersion, lblPluginCompatibleVersion, lblCaptPluginAuthor, lblPluginAuthor, lblCaptPluginConfiguration, txtPluginConfiguration, lnkLblPluginConfigure });
            pnlPluginConfiguration.Controls.Add(grpPluginConfiguration);
            tabPlugins.Controls.AddRange(new Control[] { pnlPlugins, pnlPluginConfiguration });

            // Event wiring
            Load += FormMain_Load;
            Shown += FormMain_Shown;
            FormClosing += FormMain_FormClosing;
            tmrOnStartupConnect.Tick += tmrOnStartupConnect_Tick;
            tmrRunningTime.Tick += tmrRunningTime_Tick;
            tmrWallTime.Tick += tmrWallTime_Tick;
            tmrTransferAnimation.Tick += tmrTransferAnimation_Tick;
            tmrOrWare.Tick += tmrOrWare_Tick;
            pnlTop.Paint += pnlHeader_Paint;
            panel2.Paint += pnlLine_Paint;
            pnlInputDevice.Paint += pnlContent_Paint;
            pnlOutputDevice.Paint += pnlContent_Paint;
            foreach (Control control in new Control[] { pnlTop, panel1, lblCaptCardsRead, lblCaptStampsRead, lblCaptWallTime, lblCaptCardNo, lblEventCaption })
            {
                control.MouseMove += OnControlMouseMove;
            }
            picLogo.Click += picLogo_Click;
            picResetWallTime.Click += picResetWallTime_Click;
            lnkLblOpenClose.LinkClicked += lnkLblOpenClose_LinkClicked;
            lnkLblShowSettings.LinkClicked += lnkLblShowSettings_LinkClicked;
            lnkLblActivityForm.LinkClicked += lnkLblActivityForm_LinkClicked;
            lnkLblTail.LinkClicked += lnkLblTail_LinkClicked;
            rdoInputSiDevice.CheckedChanged += rdoInputSiDevice_CheckedChanged;
            rdoInputSiLive.CheckedChanged += rdoInputSiLive_CheckedChanged;
            lnkLblRefreshSerialPorts.LinkClicked += _refreshList_LinkClicked;
            btnInputSoapFilterDate.Click += btnInputSoapFilterDate_Click;
            foreach (Control control in new Control[] { txtInputSoapApiKey, txtInputSoapEventId, txtInputSoapFilterDate })
            {
                control.TextChanged += InputSettings_Changed;
            }
            cmbSerialPort.SelectedIndexChanged += InputSettings_Changed;
            udInputSoapFilterCn.ValueChanged += InputSettings_Changed;
            udInputSoapOffset.ValueChanged += InputSettings_Changed;
            lnkLblInputApply.LinkClicked += lnkLblInputApply_LinkClicked;
            rdoOutputNone.CheckedChanged += rdoOutputNone_CheckedChanged;
            rdoOutputTextFile.CheckedChanged += rdoOutputTextFile_CheckedChanged;
            rdoOutputDatabase.CheckedChanged += rdoOutputDatabase_CheckedChanged;
            rdoOutputSiLive.CheckedChanged += rdoOutputSiLive_CheckedChanged;
            cmbOutputPlugins.SelectedIndexChanged += OutputSettings_Changed;
            lnkLblRefreshPlugins.LinkClicked += lnkLblPluginRefresh_LinkClicked;
            lnkLblPluginConfigure2.LinkClicked += lnkLblPluginConfigure2_LinkClicked;
            btnOutputTextFile.Click += btnOutputTextFile_Click;
            btnOutputSQLite.Click += btnOutputSQLite_Click;
            picOutputDatabase.MouseUp += picOutputDatabase_MouseUp;
            mnuClearHistory.Click += mnuClearHistory_Click;
            lnkLblOutputApply.LinkClicked += lnkLblOutputApply_LinkClicked;
            lstVwLanguages.ItemChecked += lstVwLanguages_ItemChecked;
            lnkLblMissingElements.LinkClicked += lnkLblMissingElements_LinkClicked;
            pnlDirectoryInfo.PanelCollapsed += panel_panelCollapsed;
            pnlComputerInfo.PanelCollapsed += panel_panelCollapsed;
            pnlDatabaseInfo.PanelCollapsed += panel_panelCollapsed;
            foreach (LinkLabel link in new[] { lnklblAppPath, lnklblSettingsPath, lnklblLogPath, lnklblBackupPath, lnkLblPluginPath })
            {
                link.LinkClicked += linkLabelPath_LinkClicked;
            }
            lnkLblCopyDirInfo.LinkClicked += lnkLblCopyDirInfo_LinkClicked;
            lnkLblCopyMachineInfo.LinkClicked += lnkLblCopyMachineInfo_LinkClicked;
            lnkLblCopyDbInfo.LinkClicked += lnkLblCopyMySqlInfo_LinkClicked;
            tvwPlugins.AfterSelect += tvwPlugins_AfterSelect;
            tvwPlugins.Click += tvwPlugins_Click;
            lnkLblPluginRefresh.LinkClicked += lnkLblPluginRefresh_LinkClicked;
            lnkLblPluginConfigure.LinkClicked += lnkLblPluginConfigure_LinkClicked;

            // Form
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(760, 470);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.Manual;
            Name = "FormMain";
            Text = "ReaderUI";
            Controls.AddRange(new Control[] { pnlTop, panel2, tabMain });
            ResumeLayout(false);
        }
    }
}
