namespace GaldaVio.ConfigPlus {
    partial class FormMain {
        private void InitializeComponentPart7() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.hdrMemPunId.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.hdrMemPunId.Tag = "no_translate";
            this.hdrMemPunId.Text = "#";
            this.hdrMemPunId.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // hdrMemPunSiid
            // 
            this.hdrMemPunSiid.AspectName = "SiidValue";
            this.hdrMemPunSiid.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.hdrMemPunSiid.Text = "SIID";
            this.hdrMemPunSiid.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.hdrMemPunSiid.Width = 105;
            // 
            // hdrMemPunControlTime
            // 
            this.hdrMemPunControlTime.AspectName = "PunchDateTime";
            this.hdrMemPunControlTime.Text = "Control time";
            this.hdrMemPunControlTime.Width = 164;
            // 
            // hdrMemPunBatteryVoltage
            // 
            this.hdrMemPunBatteryVoltage.AspectName = "SiacBatteryVoltage";
            this.hdrMemPunBatteryVoltage.Text = "Battery voltage";
            this.hdrMemPunBatteryVoltage.Width = 146;
            // 
            // hdrMemPunSerialNo
            // 
            this.hdrMemPunSerialNo.AspectName = "StationSerial";
            this.hdrMemPunSerialNo.Text = "Serial no.";
            this.hdrMemPunSerialNo.Width = 140;
            // 
            // hdrMemPunCodeNo
            // 
            this.hdrMemPunCodeNo.AspectName = "CodeNumber";
            this.hdrMemPunCodeNo.Text = "CN";
            // 
            // hdrMemPunDow
            // 
            this.hdrMemPunDow.AspectName = "DayOfWeek";
            this.hdrMemPunDow.Text = "DOW";
            // 
            // hdrMemPunDateTime
            // 
            this.hdrMemPunDateTime.AspectName = "PunchDateTime";
            this.hdrMemPunDateTime.Text = "Punch time";
            this.hdrMemPunDateTime.Width = 120;
            // 
            // hdrMemPunOpMode
            // 
            this.hdrMemPunOpMode.AspectName = "OperatingMode";
            this.hdrMemPunOpMode.Text = "Mode";
            this.hdrMemPunOpMode.Width = 120;
            // 
            // hdrMemPunSiacNo
            // 
            this.hdrMemPunSiacNo.AspectName = "SiacRecordNo";
            this.hdrMemPunSiacNo.Text = "No";
            // 
            // hdrMemPunSiacCount
            // 
            this.hdrMemPunSiacCount.AspectName = "SiacRecordCount";
            this.hdrMemPunSiacCount.Text = "Count";
            // 
            // hdrMemPunRadio
            // 
            this.hdrMemPunRadio.AspectName = "SrRadioFlags";
            this.hdrMemPunRadio.Text = "Radio";
            this.hdrMemPunRadio.Width = 120;
            // 
            // hdrMemPunBattLow
            // 
            this.hdrMemPunBattLow.AspectName = "SiacIsLowBattery";
            this.hdrMemPunBattLow.Text = "Battery";
            // 
            // hdrMemPunCardFull
            // 
            this.hdrMemPunCardFull.AspectName = "SiacIsCardFull";
            this.hdrMemPunCardFull.Text = "Card";
            // 
            // hdrMemPunBeaconMode
            // 
            this.hdrMemPunBeaconMode.AspectName = "BeaconTimingMode";
            this.hdrMemPunBeaconMode.Text = "Timing mode";
            this.hdrMemPunBeaconMode.Width = 120;
            // 
            // hdrMemPunGateMode
            // 
            this.hdrMemPunGateMode.AspectName = "SiacIsGateMode";
            this.hdrMemPunGateMode.Text = "Gate";
            // 
            // toolBarBackupMemory
            // 
            this.toolBarBackupMemory.AutoSize = false;
            this.toolBarBackupMemory.BackColor = System.Drawing.SystemColors.Window;
            this.toolBarBackupMemory.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolBarBackupMemory.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolBarBackupMemory.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel33,
            this.btnMemoryRefresh,
            this.toolStripLabel32,
            this.btnMemoryClear,
            this.toolStripLabel34,
            this.btnMemoryExport,
            this.toolStripLabel7,
            this.btnMemoryPrint});
            this.toolBarBackupMemory.Location = new System.Drawing.Point(0, 0);
            this.toolBarBackupMemory.Name = "toolBarBackupMemory";
            this.toolBarBackupMemory.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolBarBackupMemory.Size = new System.Drawing.Size(1049, 58);
            this.toolBarBackupMemory.TabIndex = 1;
            this.toolBarBackupMemory.Tag = "no_translate";
            // 
            // toolStripLabel33
            // 
            this.toolStripLabel33.AutoSize = false;
            this.toolStripLabel33.Name = "toolStripLabel33";
            this.toolStripLabel33.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel33.Tag = "no_translate";
            // 
            // btnMemoryRefresh
            // 
            this.btnMemoryRefresh.AutoSize = false;
            this.btnMemoryRefresh.Image = global::GaldaVio.ConfigPlus.Properties.Resources.read_backup_32px;
            this.btnMemoryRefresh.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnMemoryRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMemoryRefresh.Name = "btnMemoryRefresh";
            this.btnMemoryRefresh.Size = new System.Drawing.Size(100, 55);
            this.btnMemoryRefresh.Text = "Re-read";
            this.btnMemoryRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnMemoryRefresh.ToolTipText = "Re-read backup";
            this.btnMemoryRefresh.Click += new System.EventHandler(this.btnMemoryRefresh_Click);
            // 
            // toolStripLabel32
            // 
            this.toolStripLabel32.AutoSize = false;
            this.toolStripLabel32.Name = "toolStripLabel32";
            this.toolStripLabel32.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel32.Tag = "no_translate";
            // 
            // btnMemoryClear
            // 
            this.btnMemoryClear.AutoSize = false;
            this.btnMemoryClear.Image = global::GaldaVio.ConfigPlus.Properties.Resources.clear_memory_32px;
            this.btnMemoryClear.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnMemoryClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMemoryClear.Name = "btnMemoryClear";
            this.btnMemoryClear.Size = new System.Drawing.Size(100, 55);
            this.btnMemoryClear.Text = "Clear backup";
            this.btnMemoryClear.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnMemoryClear.Click += new System.EventHandler(this.mnuClearBackupMemory_Click);
            // 
            // toolStripLabel34
            // 
            this.toolStripLabel34.AutoSize = false;
            this.toolStripLabel34.Name = "toolStripLabel34";
            this.toolStripLabel34.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel34.Tag = "no_translate";
            // 
            // btnMemoryExport
            // 
            this.btnMemoryExport.AutoSize = false;
            this.btnMemoryExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuMemoryExportView,
            this.toolStripSeparator12,
            this.mnuMemoryExportRaw});
            this.btnMemoryExport.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.btnMemoryExport.Image = global::GaldaVio.ConfigPlus.Properties.Resources.export_32px;
            this.btnMemoryExport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnMemoryExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMemoryExport.Name = "btnMemoryExport";
            this.btnMemoryExport.Size = new System.Drawing.Size(100, 55);
            this.btnMemoryExport.Text = "Export...";
            this.btnMemoryExport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // mnuMemoryExportView
            // 
            this.mnuMemoryExportView.Name = "mnuMemoryExportView";
            this.mnuMemoryExportView.Size = new System.Drawing.Size(207, 22);
            this.mnuMemoryExportView.Text = "Export current view...";
            this.mnuMemoryExportView.Click += new System.EventHandler(this.btnMemoryExport_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(204, 6);
            // 
            // mnuMemoryExportRaw
            // 
            this.mnuMemoryExportRaw.Name = "mnuMemoryExportRaw";
            this.mnuMemoryExportRaw.Size = new System.Drawing.Size(207, 22);
            this.mnuMemoryExportRaw.Text = "Export raw backup data...";
            this.mnuMemoryExportRaw.Click += new System.EventHandler(this.btnMemoryExportRaw_Click);
            // 
            // toolStripLabel7
            // 
            this.toolStripLabel7.AutoSize = false;
            this.toolStripLabel7.Name = "toolStripLabel7";
            this.toolStripLabel7.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel7.Tag = "no_translate";
            // 
            // btnMemoryPrint
            // 
            this.btnMemoryPrint.AutoSize = false;
            this.btnMemoryPrint.Image = global::GaldaVio.ConfigPlus.Properties.Resources.print_32px;
            this.btnMemoryPrint.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnMemoryPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMemoryPrint.Name = "btnMemoryPrint";
            this.btnMemoryPrint.Size = new System.Drawing.Size(100, 55);
            this.btnMemoryPrint.Text = "Print...";
            this.btnMemoryPrint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnMemoryPrint.Click += new System.EventHandler(this.btnMemoryPrint_Click);
            // 
            // pnlConfigStartup
            // 
            this.pnlConfigStartup.AutoScroll = true;
            this.pnlConfigStartup.BackColor = System.Drawing.SystemColors.Window;
            this.pnlConfigStartup.Controls.Add(this.pnlWelcomeScreen);
            this.pnlConfigStartup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlConfigStartup.Location = new System.Drawing.Point(0, 61);
            this.pnlConfigStartup.Name = "pnlConfigStartup";
            this.pnlConfigStartup.Size = new System.Drawing.Size(1049, 628);
            this.pnlConfigStartup.TabIndex = 57;
            // 
            // pnlWelcomeScreen
            // 
            this.pnlWelcomeScreen.Controls.Add(this.pnlUsbDriverWarning);
            this.pnlWelcomeScreen.Controls.Add(this.lblWelcomeDescription);
            this.pnlWelcomeScreen.Controls.Add(this.lblWelcomeTitle);
            this.pnlWelcomeScreen.Controls.Add(this.lblWelcomeGetStarted);
            this.pnlWelcomeScreen.Controls.Add(this.picWelcomeScreen);
            this.pnlWelcomeScreen.Location = new System.Drawing.Point(6, 6);
            this.pnlWelcomeScreen.Name = "pnlWelcomeScreen";
            this.pnlWelcomeScreen.Size = new System.Drawing.Size(748, 514);
            this.pnlWelcomeScreen.TabIndex = 4;
            // 
            // lblWelcomeDescription
            // 
            this.lblWelcomeDescription.Font = new System.Drawing.Font("Segoe UI Light", 12F);
            this.lblWelcomeDescription.Location = new System.Drawing.Point(288, 182);
            this.lblWelcomeDescription.Name = "lblWelcomeDescription";
            this.lblWelcomeDescription.Size = new System.Drawing.Size(452, 330);
            this.lblWelcomeDescription.TabIndex = 3;
            this.lblWelcomeDescription.Text = resources.GetString("lblWelcomeDescription.Text");
            // 
            // lblWelcomeTitle
            // 
            this.lblWelcomeTitle.AutoSize = true;
            this.lblWelcomeTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblWelcomeTitle.Font = new System.Drawing.Font("Segoe UI Light", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWelcomeTitle.Location = new System.Drawing.Point(12, 76);
            this.lblWelcomeTitle.Name = "lblWelcomeTitle";
            this.lblWelcomeTitle.Size = new System.Drawing.Size(541, 50);
            this.lblWelcomeTitle.TabIndex = 0;
            this.lblWelcomeTitle.Tag = "no_translate";
            this.lblWelcomeTitle.Text = "Welcome to GaldaVio Config+";
            // 
            // lblWelcomeGetStarted
            // 
            this.lblWelcomeGetStarted.AutoSize = true;
            this.lblWelcomeGetStarted.Font = new System.Drawing.Font("Segoe UI Light", 18F);
            this.lblWelcomeGetStarted.Location = new System.Drawing.Point(282, 143);
            this.lblWelcomeGetStarted.Name = "lblWelcomeGetStarted";
            this.lblWelcomeGetStarted.Size = new System.Drawing.Size(156, 32);
            this.lblWelcomeGetStarted.TabIndex = 2;
            this.lblWelcomeGetStarted.Text = "To get started:";
            // 
            // picWelcomeScreen
            // 
            this.picWelcomeScreen.Image = global::GaldaVio.ConfigPlus.Properties.Resources.startscreen;
            this.picWelcomeScreen.Location = new System.Drawing.Point(9, 146);
            this.picWelcomeScreen.Name = "picWelcomeScreen";
            this.picWelcomeScreen.Size = new System.Drawing.Size(267, 243);
            this.picWelcomeScreen.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picWelcomeScreen.TabIndex = 1;
            this.picWelcomeScreen.TabStop = false;
            this.picWelcomeScreen.Tag = "no_translate";
            // 
            // pnlUsbDriverWarning
            // 
            this.pnlUsbDriverWarning.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(252)))), ((int)(((byte)(234)))), ((int)(((byte)(197)))));
            this.pnlUsbDriverWarning.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.pnlUsbDriverWarning.Controls.Add(this.lnkLblUsbDriverWarningDownload);
            this.pnlUsbDriverWarning.Controls.Add(this.lblUsbDriverWarningMessage);
            this.pnlUsbDriverWarning.Location = new System.Drawing.Point(12, 6);
            this.pnlUsbDriverWarning.Name = "pnlUsbDriverWarning";
            this.pnlUsbDriverWarning.Size = new System.Drawing.Size(724, 64);
            this.pnlUsbDriverWarning.TabIndex = 5;
            this.pnlUsbDriverWarning.Tag = "no_translate";
            this.pnlUsbDriverWarning.Visible = false;
            // 
            // lblUsbDriverWarningMessage
            // 
            this.lblUsbDriverWarningMessage.AutoSize = false;
            this.lblUsbDriverWarningMessage.Location = new System.Drawing.Point(8, 8);
            this.lblUsbDriverWarningMessage.Name = "lblUsbDriverWarningMessage";
            this.lblUsbDriverWarningMessage.Size = new System.Drawing.Size(706, 20);
            this.lblUsbDriverWarningMessage.TabIndex = 0;
            this.lblUsbDriverWarningMessage.Tag = "no_translate";
            // 
            // lnkLblUsbDriverWarningDownload
            // 
            this.lnkLblUsbDriverWarningDownload.AutoSize = true;
            this.lnkLblUsbDriverWarningDownload.Location = new System.Drawing.Point(8, 36);
            this.lnkLblUsbDriverWarningDownload.Name = "lnkLblUsbDriverWarningDownload";
            this.lnkLblUsbDriverWarningDownload.TabIndex = 1;
            this.lnkLblUsbDriverWarningDownload.TabStop = true;
            this.lnkLblUsbDriverWarningDownload.Text = "Download GaldaVio USB driver";
            this.lnkLblUsbDriverWarningDownload.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLblUsbDriverWarningDownload_LinkClicked);
            // 
            // toolBarMain
            // 
            this.toolBarMain.BackColor = System.Drawing.SystemColors.Window;
            this.toolBarMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolBarMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolBarMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel30,
            this.btnHomeScreen,
            this.btnShowHexLog,
            this.toolStripLabel22,
            this.btnViewSettings,
            this.toolStripLabel4,
            this.btnViewBackup,
            this.toolStripLabel5,
            this.btnViewClock,
            this.toolStripLabel23,
            this.btnViewFirmware,
            this.toolStripLabel12,
            this.btnViewPunches,
            this.toolStripLabel8,
            this.btnViewReadCards,
            this.toolStripLabel14,
            this.btnViewConfigCards});
            this.toolBarMain.Location = new System.Drawing.Point(0, 0);
            this.toolBarMain.Name = "toolBarMain";
            this.toolBarMain.Padding = new System.Windows.Forms.Padding(0);
            this.toolBarMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolBarMain.Size = new System.Drawing.Size(1049, 61);
            this.toolBarMain.TabIndex = 54;
            this.toolBarMain.Tag = "no_translate";
            // 
            // toolStripLabel30
            // 
            this.toolStripLabel30.AutoSize = false;
            this.toolStripLabel30.Name = "toolStripLabel30";
            this.toolStripLabel30.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel30.Tag = "no_translate";
            // 
            // btnHomeScreen
            // 
            this.btnHomeScreen.AutoSize = false;
            this.btnHomeScreen.Image = global::GaldaVio.ConfigPlus.Properties.Resources.home_white_32px;
            this.btnHomeScreen.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnHomeScreen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHomeScreen.Name = "btnHomeScreen";
            this.btnHomeScreen.Size = new System.Drawing.Size(100, 58);
            this.btnHomeScreen.Text = "Home";
            this.btnHomeScreen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnHomeScreen.Click += new System.EventHandler(this.btnHomeScreen_Click);
            // 
            // btnShowHexLog
            // 
            this.btnShowHexLog.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnShowHexLog.AutoSize = false;
            this.btnShowHexLog.Image = global::GaldaVio.ConfigPlus.Properties.Resources.hexdata_white_32px;
            this.btnShowHexLog.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnShowHexLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShowHexLog.Name = "btnShowHexLog";
            this.btnShowHexLog.Size = new System.Drawing.Size(100, 58);
            this.btnShowHexLog.Text = "Test view";
            this.btnShowHexLog.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnShowHexLog.Visible = false;
            this.btnShowHexLog.Click += new System.EventHandler(this.btnShowHexLog_Click);
            // 
            // toolStripLabel22
            // 
            this.toolStripLabel22.AutoSize = false;
            this.toolStripLabel22.Name = "toolStripLabel22";
            this.toolStripLabel22.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel22.Tag = "no_translate";
            // 
            // btnViewSettings
            // 
            this.btnViewSettings.AutoSize = false;
            this.btnViewSettings.Enabled = false;
            this.btnViewSettings.Image = global::GaldaVio.ConfigPlus.Properties.Resources.read_settings_white_32px;
            this.btnViewSettings.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnViewSettings.Name = "btnViewSettings";
            this.btnViewSettings.Size = new System.Drawing.Size(100, 58);
            this.btnViewSettings.Text = "Settings";
            this.btnViewSettings.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnViewSettings.ToolTipText = "Manage device settings...";
            this.btnViewSettings.Click += new System.EventHandler(this.btnReadSettings_Click);
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.AutoSize = false;
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel4.Tag = "no_translate";
            // 
            // btnViewBackup
            // 
            this.btnViewBackup.AutoSize = false;
            this.btnViewBackup.Enabled = false;
            this.btnViewBackup.Image = global::GaldaVio.ConfigPlus.Properties.Resources.read_backup_white_32px;
            this.btnViewBackup.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnViewBackup.Name = "btnViewBackup";
            this.btnViewBackup.Size = new System.Drawing.Size(100, 58);
            this.btnViewBackup.Text = "Backup";
            this.btnViewBackup.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnViewBackup.ToolTipText = "Read device backup...";
            this.btnViewBackup.Click += new System.EventHandler(this.btnReadBackup_Click);
            // 
            // toolStripLabel5
            // 
            this.toolStripLabel5.AutoSize = false;
            this.toolStripLabel5.Name = "toolStripLabel5";
            this.toolStripLabel5.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel5.Tag = "no_translate";
            // 
            // btnViewClock
            // 
            this.btnViewClock.AutoSize = false;
            this.btnViewClock.Image = global::GaldaVio.ConfigPlus.Properties.Resources.settime_white_32px;
            this.btnViewClock.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnViewClock.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnViewClock.Name = "btnViewClock";
            this.btnViewClock.Size = new System.Drawing.Size(100, 58);
            this.btnViewClock.Text = "Clock";
            this.btnViewClock.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnViewClock.ToolTipText = "Check and set device time";
            this.btnViewClock.Click += new System.EventHandler(this.btnSetTime_Click);
            // 
            // toolStripLabel23
            // 
            this.toolStripLabel23.AutoSize = false;
            this.toolStripLabel23.Name = "toolStripLabel23";
            this.toolStripLabel23.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel23.Tag = "no_translate";
            // 
            // btnViewFirmware
            // 
            this.btnViewFirmware.AutoSize = false;
            this.btnViewFirmware.Enabled = false;
            this.btnViewFirmware.Image = global::GaldaVio.ConfigPlus.Properties.Resources.firmware_white_32px;
            this.btnViewFirmware.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnViewFirmware.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnViewFirmware.Name = "btnViewFirmware";
            this.btnViewFirmware.Size = new System.Drawing.Size(100, 58);
            this.btnViewFirmware.Text = "Firmware";
            this.btnViewFirmware.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnViewFirmware.ToolTipText = "Update device firmware";
            this.btnViewFirmware.Click += new System.EventHandler(this.btnFirmware_Click);
            // 
            // toolStripLabel12
            // 
            this.toolStripLabel12.AutoSize = false;
            this.toolStripLabel12.Name = "toolStripLabel12";
            this.toolStripLabel12.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel12.Tag = "no_translate";
            // 
            // btnViewPunches
            // 
            this.btnViewPunches.AutoSize = false;
            this.btnViewPunches.Enabled = false;
            this.btnViewPunches.Image = global::GaldaVio.ConfigPlus.Properties.Resources.view_punch_white_32px;
            this.btnViewPunches.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnViewPunches.Name = "btnViewPunches";
            this.btnViewPunches.Size = new System.Drawing.Size(100, 58);
            this.btnViewPunches.Text = "View punch";
            this.btnViewPunches.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnViewPunches.Click += new System.EventHandler(this.btnViewPunches_Click);
            // 
            // toolStripLabel8
            // 
            this.toolStripLabel8.AutoSize = false;
            this.toolStripLabel8.Name = "toolStripLabel8";
            this.toolStripLabel8.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel8.Tag = "no_translate";
            // 
            // btnViewReadCards
            // 
            this.btnViewReadCards.AutoSize = false;
            this.btnViewReadCards.Enabled = false;
            this.btnViewReadCards.Image = global::GaldaVio.ConfigPlus.Properties.Resources.read_cards_white_32px;
            this.btnViewReadCards.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnViewReadCards.Name = "btnViewReadCards";
            this.btnViewReadCards.Size = new System.Drawing.Size(100, 58);
            this.btnViewReadCards.Text = "Read cards";
            this.btnViewReadCards.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnViewReadCards.Click += new System.EventHandler(this.btnReadCards_Click);
            // 
            // toolStripLabel14
            // 
            this.toolStripLabel14.AutoSize = false;
            this.toolStripLabel14.Name = "toolStripLabel14";
            this.toolStripLabel14.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel14.Tag = "no_translate";
            // 
            // btnViewConfigCards
            // 
            this.btnViewConfigCards.AutoSize = false;
            this.btnViewConfigCards.Enabled = false;
            this.btnViewConfigCards.Image = global::GaldaVio.ConfigPlus.Properties.Resources.config_card_white_32px;
            this.btnViewConfigCards.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnViewConfigCards.Name = "btnViewConfigCards";
            this.btnViewConfigCards.Size = new System.Drawing.Size(100, 58);
            this.btnViewConfigCards.Text = "Config cards";
            this.btnViewConfigCards.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnViewConfigCards.Click += new System.EventHandler(this.btnConfigCards_Click);
            // 
            // toolTipDefault
            // 
            this.toolTipDefault.AutoPopDelay = 5000;
            this.toolTipDefault.InitialDelay = 1000;
            this.toolTipDefault.IsBalloon = true;
            this.toolTipDefault.ReshowDelay = 100;
            this.toolTipDefault.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTipDefault.ToolTipTitle = "Quick help";
            // 
            // menuStripMain
            // 
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuCommands,
            this.mnuService,
            this.mnuView,
            this.mnuHelp,
            this.mnuPortableMode,
            this.mnuDebugMode,
            this.mnuExpertMode,
            this.mnuNewVersionAvail});
            this.menuStripMain.Location = new System.Drawing.Point(0, 0);
            this.menuStripMain.Name = "menuStripMain";
            this.menuStripMain.Padding = new System.Windows.Forms.Padding(7, 2, 0, 2);
            this.menuStripMain.Size = new System.Drawing.Size(1287, 24);
            this.menuStripMain.TabIndex = 26;
            this.menuStripMain.Tag = "no_translate";
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuShowDeviceLog,
            this.mnuShowAppLog,
            this.toolStripSeparator10,
            this.mnuRecentLogFiles,
            this.toolStripSeparator5,
            this.mnuSelectDeviceLog,
            this.mnuUseDefaultLog,
            this.toolStripSeparator3,
            this.mnuOpenLogDir,
            this.toolStripSeparator23,
            this.mnuExit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Size = new System.Drawing.Size(37, 20);
            this.mnuFile.Text = "&File";
            // 
            // mnuShowDeviceLog
            // 
            this.mnuShowDeviceLog.Name = "mnuShowDeviceLog";
            this.mnuShowDeviceLog.Size = new System.Drawing.Size(241, 22);
            this.mnuShowDeviceLog.Text = "Open device log file...";
            this.mnuShowDeviceLog.Click += new System.EventHandler(this.mnuShowDeviceLog_Click);
            // 
            // mnuShowAppLog
            // 
            this.mnuShowAppLog.Name = "mnuShowAppLog";
            this.mnuShowAppLog.Size = new System.Drawing.Size(241, 22);
            this.mnuShowAppLog.Text = "Open application log...";
            this.mnuShowAppLog.Click += new System.EventHandler(this.mnuShowAppLog_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(238, 6);
            // 
            // mnuRecentLogFiles
            // 
            this.mnuRecentLogFiles.Name = "mnuRecentLogFiles";
            this.mnuRecentLogFiles.Size = new System.Drawing.Size(241, 22);
            this.mnuRecentLogFiles.Text = "Recent device log files";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(238, 6);
            // 
            // mnuSelectDeviceLog
            // 
            this.mnuSelectDeviceLog.Name = "mnuSelectDeviceLog";
            this.mnuSelectDeviceLog.Size = new System.Drawing.Size(241, 22);
            this.mnuSelectDeviceLog.Text = "Manually select device log file...";
            this.mnuSelectDeviceLog.Click += new System.EventHandler(this.mnuSelectDeviceLog_Click);
            // 
            // mnuUseDefaultLog
            // 
            this.mnuUseDefaultLog.Name = "mnuUseDefaultLog";
            this.mnuUseDefaultLog.Size = new System.Drawing.Size(241, 22);
            this.mnuUseDefaultLog.Text = "Use default log file location";
            this.mnuUseDefaultLog.Click += new System.EventHandler(this.mnuUseDefaultLog_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(238, 6);
            // 
            // mnuOpenLogDir
            // 
            this.mnuOpenLogDir.Name = "mnuOpenLogDir";
            this.mnuOpenLogDir.Size = new System.Drawing.Size(241, 22);
            this.mnuOpenLogDir.Text = "Open log directory...";
            this.mnuOpenLogDir.Click += new System.EventHandler(this.mnuOpenLogDir_Click);
            // 
            // toolStripSeparator23
            // 
            this.toolStripSeparator23.Name = "toolStripSeparator23";
            this.toolStripSeparator23.Size = new System.Drawing.Size(238, 6);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt)));
            this.mnuExit.Size = new System.Drawing.Size(241, 22);
            this.mnuExit.Text = "&Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // mnuCommands
            // 
            this.mnuCommands.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuDeviceSetBaudrate,
            this.mnuClearBackupMemory,
            this.mnuSwitchOffDevice,
            this.mnuDeviceFactoryReset,
            this.mnuGaldavioPrinter});
            this.mnuCommands.Name = "mnuCommands";
            this.mnuCommands.Size = new System.Drawing.Size(81, 20);
            this.mnuCommands.Text = "&Commands";
            // 
            // mnuDeviceSetBaudrate
            // 
            this.mnuDeviceSetBaudrate.Name = "mnuDeviceSetBaudrate";
            this.mnuDeviceSetBaudrate.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.mnuDeviceSetBaudrate.Size = new System.Drawing.Size(257, 22);
            this.mnuDeviceSetBaudrate.Text = "Change device baudrate...";
            this.mnuDeviceSetBaudrate.Click += new System.EventHandler(this.mnuDeviceSetBaudrate_Click);
            // 
            // mnuClearBackupMemory
            // 
            this.mnuClearBackupMemory.Name = "mnuClearBackupMemory";
            this.mnuClearBackupMemory.ShortcutKeys = System.Windows.Forms.Keys.F4;
            this.mnuClearBackupMemory.Size = new System.Drawing.Size(257, 22);
            this.mnuClearBackupMemory.Text = "Clear device backup memory";
            this.mnuClearBackupMemory.Click += new System.EventHandler(this.mnuClearBackupMemory_Click);
            // 
            // mnuSwitchOffDevice
            // 
            this.mnuSwitchOffDevice.Name = "mnuSwitchOffDevice";
            this.mnuSwitchOffDevice.ShortcutKeys = System.Windows.Forms.Keys.F6;
            this.mnuSwitchOffDevice.Size = new System.Drawing.Size(257, 22);
            this.mnuSwitchOffDevice.Text = "Switch off device";
            this.mnuSwitchOffDevice.Click += new System.EventHandler(this.mnuSwitchOffDevice_Click);
            // 
            // mnuDeviceFactoryReset
            // 
            this.mnuDeviceFactoryReset.Name = "mnuDeviceFactoryReset";
            this.mnuDeviceFactoryReset.ShortcutKeys = System.Windows.Forms.Keys.F9;
            this.mnuDeviceFactoryReset.Size = new System.Drawing.Size(257, 22);
            this.mnuDeviceFactoryReset.Text = "Reset device to factory defaults";
            this.mnuDeviceFactoryReset.Click += new System.EventHandler(this.mnuDeviceFactoryReset_Click);
            // 
            // mnuGaldavioPrinter
            // 
            this.mnuGaldavioPrinter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuUpdatePrintoutXmlFile,
            this.mnuResetPrinterToFactoryDefaults});
            this.mnuGaldavioPrinter.Name = "mnuGaldavioPrinter";
            this.mnuGaldavioPrinter.Size = new System.Drawing.Size(257, 22);
            this.mnuGaldavioPrinter.Tag = "no_translate";
            this.mnuGaldavioPrinter.Text = "GaldaVio Printer";
            // 
            // mnuUpdatePrintoutXmlFile
            // 
            this.mnuUpdatePrintoutXmlFile.Name = "mnuUpdatePrintoutXmlFile";
            this.mnuUpdatePrintoutXmlFile.Size = new System.Drawing.Size(244, 22);
            this.mnuUpdatePrintoutXmlFile.Text = "Update print layout in XML file...";
            this.mnuUpdatePrintoutXmlFile.Click += new System.EventHandler(this.mnuUpdatePrintoutXmlFile_Click);
            // 
            // mnuResetPrinterToFactoryDefaults
            // 
            this.mnuResetPrinterToFactoryDefaults.Name = "mnuResetPrinterToFactoryDefaults";
            this.mnuResetPrinterToFactoryDefaults.Size = new System.Drawing.Size(244, 22);
            this.mnuResetPrinterToFactoryDefaults.Text = "Reset printer to factory defaults";
            this.mnuResetPrinterToFactoryDefaults.Click += new System.EventHandler(this.mnuResetPrinterToFactoryDefaults_Click);
            // 
            // mnuService
            // 
            this.mnuService.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuDeviceNewBattery,
            this.toolStripSeparator36,
            this.mnuSiacNewBattery});
            this.mnuService.Name = "mnuService";
            this.mnuService.Size = new System.Drawing.Size(56, 20);
            this.mnuService.Text = "Service";
            // 
            // mnuDeviceNewBattery
            // 
            this.mnuDeviceNewBattery.Name = "mnuDeviceNewBattery";
            this.mnuDeviceNewBattery.ShortcutKeys = System.Windows.Forms.Keys.F7;
            this.mnuDeviceNewBattery.Size = new System.Drawing.Size(203, 22);
            this.mnuDeviceNewBattery.Text = "New device b&attery...";
            this.mnuDeviceNewBattery.Click += new System.EventHandler(this.mnuDeviceNewBattery_Click);
            // 
            // toolStripSeparator36
            // 
            this.toolStripSeparator36.Name = "toolStripSeparator36";
            this.toolStripSeparator36.Size = new System.Drawing.Size(200, 6);
            // 
            // mnuSiacNewBattery
            // 
            this.mnuSiacNewBattery.Name = "mnuSiacNewBattery";
            this.mnuSiacNewBattery.ShortcutKeys = System.Windows.Forms.Keys.F8;
            this.mnuSiacNewBattery.Size = new System.Drawing.Size(203, 22);
            this.mnuSiacNewBattery.Text = "New SIAC battery...";
            this.mnuSiacNewBattery.Click += new System.EventHandler(this.mnuSiacNewBattery_Click);
            // 
            // mnuView
            // 
            this.mnuView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuViewSettings,
            this.mnuViewBackup,
            this.mnuViewClock,
            this.toolStripSeparator9,
            this.mnuViewFirmware,
            this.mnuViewPunch,
            this.mnuViewReadCards,
            this.mnuViewConfigCards,
            this.toolStripSeparator11,
            this.mnuShowAllAvailableDevices,
            this.mnuShowApplyAsDefault});
            this.mnuView.Name = "mnuView";
            this.mnuView.Size = new System.Drawing.Size(44, 20);
            this.mnuView.Text = "&View";
            // 
            // mnuViewSettings
            // 
            this.mnuViewSettings.Name = "mnuViewSettings";
            this.mnuViewSettings.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.ShiftKey) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
            this.mnuViewSettings.Size = new System.Drawing.Size(239, 22);
            this.mnuViewSettings.Text = "Settings";
            this.mnuViewSettings.Click += new System.EventHandler(this.btnReadSettings_Click);
            // 
            // mnuViewBackup
            // 
            this.mnuViewBackup.Name = "mnuViewBackup";
            this.mnuViewBackup.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.ShiftKey) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
            this.mnuViewBackup.Size = new System.Drawing.Size(239, 22);
            this.mnuViewBackup.Text = "Backup";
            this.mnuViewBackup.Click += new System.EventHandler(this.btnReadBackup_Click);
            // 
            // mnuViewClock
            // 
            this.mnuViewClock.Name = "mnuViewClock";
            this.mnuViewClock.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton) 
            | System.Windows.Forms.Keys.ShiftKey) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
            this.mnuViewClock.Size = new System.Drawing.Size(239, 22);
            this.mnuViewClock.Text = "Clock";
            this.mnuViewClock.Click += new System.EventHandler(this.btnSetTime_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(236, 6);
            // 
            // mnuViewFirmware
            // 
            this.mnuViewFirmware.Name = "mnuViewFirmware";
            this.mnuViewFirmware.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.ShiftKey) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
            this.mnuViewFirmware.Size = new System.Drawing.Size(239, 22);
            this.mnuViewFirmware.Text = "Firmware";
            this.mnuViewFirmware.Click += new System.EventHandler(this.btnFirmware_Click);
            // 
            // mnuViewPunch
            // 
            this.mnuViewPunch.Name = "mnuViewPunch";
            this.mnuViewPunch.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.ShiftKey) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
            this.mnuViewPunch.Size = new System.Drawing.Size(239, 22);
            this.mnuViewPunch.Text = "View punch";
            this.mnuViewPunch.Click += new System.EventHandler(this.btnViewPunches_Click);
            // 
            // mnuViewReadCards
            // 
            this.mnuViewReadCards.Name = "mnuViewReadCards";
            this.mnuViewReadCards.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.ShiftKey) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
            this.mnuViewReadCards.Size = new System.Drawing.Size(239, 22);
            this.mnuViewReadCards.Text = "Read cards";
            this.mnuViewReadCards.Click += new System.EventHandler(this.btnReadCards_Click);
            // 
            // mnuViewConfigCards
            // 
            this.mnuViewConfigCards.Name = "mnuViewConfigCards";
            this.mnuViewConfigCards.ShortcutKeys = ((System.Windows.Forms.Keys)((((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton) 
            | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.ShiftKey) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
            this.mnuViewConfigCards.Size = new System.Drawing.Size(239, 22);
            this.mnuViewConfigCards.Text = "Config cards";
            this.mnuViewConfigCards.Click += new System.EventHandler(this.btnConfigCards_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(236, 6);
            // 
            // mnuShowAllAvailableDevices
            // 
            this.mnuShowAllAvailableDevices.CheckOnClick = true;
            this.mnuShowAllAvailableDevices.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mnuShowAllAvailableDevices.Name = "mnuShowAllAvailableDevices";
            this.mnuShowAllAvailableDevices.Size = new System.Drawing.Size(239, 22);
            this.mnuShowAllAvailableDevices.Text = "Show all available devices";
            this.mnuShowAllAvailableDevices.Click += new System.EventHandler(this.mnuShowAllAvailableDevices_Click);
            // 
            // mnuShowApplyAsDefault
            // 
            this.mnuShowApplyAsDefault.CheckOnClick = true;
            this.mnuShowApplyAsDefault.Name = "mnuShowApplyAsDefault";
            this.mnuShowApplyAsDefault.Size = new System.Drawing.Size(239, 22);
            this.mnuShowApplyAsDefault.Text = "Show \'apply as default\' buttons";
            this.mnuShowApplyAsDefault.Click += new System.EventHandler(this.mnuShowApplyAsDefault_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuShowHelp,
            this.mnuHelpShowQuickTips,
            this.mnuShowAllQueryDialogs,
            this.toolStripSeparator7,
            this.mnuCheckUpdates,
            this.mnuCheckUpdatesFw,
            this.mnuDownloadUsbDriver,
            this.toolStripSeparator2,
            this.mnuDebug,
            this.mnuAbout});
            this.mnuHelp.Name = "mnuHelp";
            this.mnuHelp.Size = new System.Drawing.Size(44, 20);
            this.mnuHelp.Text = "&Help";
            // 
            // mnuShowHelp
            // 
            this.mnuShowHelp.Name = "mnuShowHelp";
            this.mnuShowHelp.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.mnuShowHelp.Size = new System.Drawing.Size(229, 22);
            this.mnuShowHelp.Text = "Open help";
            this.mnuShowHelp.Click += new System.EventHandler(this.mnuShowHelp_Click);
            // 
            // mnuHelpShowQuickTips
            // 
            this.mnuHelpShowQuickTips.CheckOnClick = true;
            this.mnuHelpShowQuickTips.Name = "mnuHelpShowQuickTips";
            this.mnuHelpShowQuickTips.Size = new System.Drawing.Size(229, 22);
            this.mnuHelpShowQuickTips.Text = "Show quick help";
            this.mnuHelpShowQuickTips.Click += new System.EventHandler(this.mnuHelpShowQuickTips_Click);
            // 
            // mnuShowAllQueryDialogs
            // 
            this.mnuShowAllQueryDialogs.Name = "mnuShowAllQueryDialogs";
            this.mnuShowAllQueryDialogs.Size = new System.Drawing.Size(229, 22);
            this.mnuShowAllQueryDialogs.Text = "Show all query dialogs";
            this.mnuShowAllQueryDialogs.Click += new System.EventHandler(this.mnuShowAllQueryDialogs_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(226, 6);
            // 
            // mnuCheckUpdates
            // 
            this.mnuCheckUpdates.Name = "mnuCheckUpdates";
            this.mnuCheckUpdates.Size = new System.Drawing.Size(229, 22);
            this.mnuCheckUpdates.Text = "Check for updates...";
            this.mnuCheckUpdates.Click += new System.EventHandler(this.mnuCheckUpdates_Click);
            // 
            // mnuCheckUpdatesFw
            // 
            this.mnuCheckUpdatesFw.Name = "mnuCheckUpdatesFw";
            this.mnuCheckUpdatesFw.Size = new System.Drawing.Size(229, 22);
            this.mnuCheckUpdatesFw.Text = "Check for firmware updates...";
            this.mnuCheckUpdatesFw.Click += new System.EventHandler(this.mnuCheckUpdatesFw_Click);
            // 
            // mnuDownloadUsbDriver
            // 
            this.mnuDownloadUsbDriver.Name = "mnuDownloadUsbDriver";
            this.mnuDownloadUsbDriver.Size = new System.Drawing.Size(229, 22);
            this.mnuDownloadUsbDriver.Text = "Download GaldaVio USB driver";
            this.mnuDownloadUsbDriver.Click += new System.EventHandler(this.MnuDownloadUsbDriver_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(226, 6);
            // 
            // mnuDebug
            // 
            this.mnuDebug.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuTailLog,
            this.mnuCardReadPerformance});
            this.mnuDebug.Name = "mnuDebug";
            this.mnuDebug.Size = new System.Drawing.Size(229, 22);
            this.mnuDebug.Tag = "no_translate";
            this.mnuDebug.Text = "Debug";
            // 
            // mnuTailLog
            // 
            this.mnuTailLog.Name = "mnuTailLog";
            this.mnuTailLog.Size = new System.Drawing.Size(196, 22);
            this.mnuTailLog.Tag = "no_translate";
            this.mnuTailLog.Text = "tail -f";
            this.mnuTailLog.Click += new System.EventHandler(this.mnuTailLog_Click);
            // 
            // mnuCardReadPerformance
            // 
            this.mnuCardReadPerformance.Name = "mnuCardReadPerformance";
            this.mnuCardReadPerformance.Size = new System.Drawing.Size(196, 22);
            this.mnuCardReadPerformance.Text = "Card read performance";
            this.mnuCardReadPerformance.Click += new System.EventHandler(this.mnuCardReadPerformance_Click);
            // 
            // mnuAbout
            // 
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Size = new System.Drawing.Size(229, 22);
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // mnuPortableMode
            // 
            this.mnuPortableMode.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.mnuPortableMode.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mnuPortableMode.Name = "mnuPortableMode";
            this.mnuPortableMode.Size = new System.Drawing.Size(95, 20);
            this.mnuPortableMode.Tag = "no_translate";
            this.mnuPortableMode.Text = "·: PORTABLE :·";
            this.mnuPortableMode.Visible = false;
            // 
            // mnuDebugMode
            // 
            this.mnuDebugMode.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.mnuDebugMode.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mnuDebugMode.Name = "mnuDebugMode";
            this.mnuDebugMode.Size = new System.Drawing.Size(102, 20);
            this.mnuDebugMode.Tag = "no_translate";
            this.mnuDebugMode.Text = "·: TEST MODE :·";
            this.mnuDebugMode.Visible = false;
            // 
            // mnuExpertMode
            // 
            this.mnuExpertMode.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.mnuExpertMode.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mnuExpertMode.Name = "mnuExpertMode";
            this.mnuExpertMode.Size = new System.Drawing.Size(79, 20);
            this.mnuExpertMode.Tag = "no_translate";
            this.mnuExpertMode.Text = "·: EXPERT :·";
            this.mnuExpertMode.Visible = false;
            // 
            // mnuNewVersionAvail
            // 
            this.mnuNewVersionAvail.Name = "mnuNewVersionAvail";
            this.mnuNewVersionAvail.Size = new System.Drawing.Size(178, 20);
            this.mnuNewVersionAvail.Text = "A NEW VERSION IS AVAILABLE";
            this.mnuNewVersionAvail.Visible = false;
            this.mnuNewVersionAvail.Click += new System.EventHandler(this.mnuNewVersionAvail_Click);
            // 
            // statusStripMain
            // 
            this.statusStripMain.BackColor = System.Drawing.SystemColors.Control;
            this.statusStripMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblProtocolFile,
            this.pgrBarFirmwareUpdate});
            this.statusStripMain.Location = new System.Drawing.Point(0, 713);
            this.statusStripMain.Name = "statusStripMain";
            this.statusStripMain.Padding = new System.Windows.Forms.Padding(1, 0, 16, 0);
            this.statusStripMain.Size = new System.Drawing.Size(1287, 22);
            this.statusStripMain.TabIndex = 28;
            this.statusStripMain.Tag = "no_translate";
            this.statusStripMain.Text = "statusStrip1";
            // 
            // lblProtocolFile
            // 
            this.lblProtocolFile.Name = "lblProtocolFile";
            this.lblProtocolFile.Size = new System.Drawing.Size(1270, 17);
            this.lblProtocolFile.Spring = true;
            this.lblProtocolFile.Tag = "no_translate";
            this.lblProtocolFile.Text = "Ready";
            this.lblProtocolFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblProtocolFile.ToolTipText = "Current device log file - Double click to navigate to the file";
            this.lblProtocolFile.DoubleClick += new System.EventHandler(this.lblProtocolFile_DoubleClick);
            // 
            // pgrBarFirmwareUpdate
            // 
            this.pgrBarFirmwareUpdate.Name = "pgrBarFirmwareUpdate";
            this.pgrBarFirmwareUpdate.Size = new System.Drawing.Size(100, 19);
            this.pgrBarFirmwareUpdate.Tag = "no_translate";
            this.pgrBarFirmwareUpdate.ToolTipText = "Downloading firmware update...";
            this.pgrBarFirmwareUpdate.Visible = false;
            // 
            // pnlSpacer
            // 
            this.pnlSpacer.BackColor = System.Drawing.SystemColors.Control;
            this.pnlSpacer.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlSpacer.Location = new System.Drawing.Point(235, 24);
            this.pnlSpacer.Name = "pnlSpacer";
            this.pnlSpacer.Size = new System.Drawing.Size(3, 689);
            this.pnlSpacer.TabIndex = 29;
            // 
            // tmrOverlayHint
            // 
            this.tmrOverlayHint.Interval = 3000;
            // 
            // tmrRtc
            // 
            this.tmrRtc.Enabled = true;
            this.tmrRtc.Tick += new System.EventHandler(this.tmrRtc_Tick);
            // 
            // toolTipDisabled
            // 
            this.toolTipDisabled.AutoPopDelay = 5000;
            this.toolTipDisabled.InitialDelay = 1000;
            this.toolTipDisabled.IsBalloon = true;
            this.toolTipDisabled.ReshowDelay = 100;
            this.toolTipDisabled.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
            this.toolTipDisabled.ToolTipTitle = "Setting not available";
            // 
            // tmrCloseProgressOverlay
            // 
            this.tmrCloseProgressOverlay.Interval = 500;
            this.tmrCloseProgressOverlay.Tick += new System.EventHandler(this.tmrCloseProgressOverlay_Tick);
            // 
            // tmrRefreshList
            // 
            this.tmrRefreshList.Interval = 50;
            this.tmrRefreshList.Tick += new System.EventHandler(this.tmrRefreshList_Tick);
            // 
            // tmrFollowUpAction
            // 
            this.tmrFollowUpAction.Interval = 300;
            this.tmrFollowUpAction.Tick += new System.EventHandler(this.tmrFollowUpAction_Tick);
            // 
            // rtfPrintPreviewDlg
            // 
            this.rtfPrintPreviewDlg.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.rtfPrintPreviewDlg.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.rtfPrintPreviewDlg.ClientSize = new System.Drawing.Size(400, 300);
            this.rtfPrintPreviewDlg.Document = this.rtfPrintDocument;
            this.rtfPrintPreviewDlg.Enabled = true;
            this.rtfPrintPreviewDlg.Icon = ((System.Drawing.Icon)(resources.GetObject("rtfPrintPreviewDlg.Icon")));
            this.rtfPrintPreviewDlg.Name = "rtfPrintPreviewDlg";
            this.rtfPrintPreviewDlg.ShowIcon = false;
            this.rtfPrintPreviewDlg.UseAntiAlias = true;
            this.rtfPrintPreviewDlg.Visible = false;
            // 
            // rtfPrintDocument
            // 
            this.rtfPrintDocument.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.rtfPrintDocument_BeginPrint);
            this.rtfPrintDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.rtfPrintDocument_PrintPage);
            // 
            // tmrRefreshViewPunchList
            // 
            this.tmrRefreshViewPunchList.Interval = 50;
            this.tmrRefreshViewPunchList.Tick += new System.EventHandler(this.tmrRefreshViewPunchList_Tick);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(1287, 735);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.pnlSpacer);
            this.Controls.Add(this.pnlLeft);
            this.Controls.Add(this.statusStripMain);
            this.Controls.Add(this.menuStripMain);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStripMain;
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "FormMain";
            this.Tag = "no_translate";
            this.Text = " ";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.ResizeEnd += new System.EventHandler(this.FormMain_ResizeEnd);
            this.SizeChanged += new System.EventHandler(this.FormMain_SizeChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormMain_KeyPress);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyUp);
            this.pnlLeft.ResumeLayout(false);
            this.pnlLeft.PerformLayout();
            this.pnlDeviceInformation.ResumeLayout(false);
            this.pnlDeviceInformation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picDeviceState)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picProduct)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picFirmwareUpdate)).EndInit();
            this.pnlLanguage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picBanner)).EndInit();
            this.toolStripDevices.ResumeLayout(false);
            this.toolStripDevices.PerformLayout();
            this.pnlMain.ResumeLayout(false);
            this.pnlConfig.ResumeLayout(false);
            this.pnlConfig.PerformLayout();
            this.pnlConfigContent.ResumeLayout(false);
            this.pnlConfigBsx7.ResumeLayout(false);
            this.pnlConfigBsx7Top.ResumeLayout(false);
            this.pnlConfigBsx7Top.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udConfigCodeNumber)).EndInit();
            this.pnlConfigAdvancedFlags.ResumeLayout(false);
            this.pnlConfigAdvancedFlagsInner.ResumeLayout(false);
            this.pnlConfigBsPrintoutStation.ResumeLayout(false);
            this.pnlConfigBcFlags.ResumeLayout(false);
            this.pnlConfigBcFlags.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picConfigAirPlus)).EndInit();
            this.pnlConfigGalnera.ResumeLayout(false);
            this.pnlConfigGalnera.PerformLayout();
            this.pnlConfigGsmDn.ResumeLayout(false);
            this.pnlConfigGsmDn.PerformLayout();
            this.pnlConfigGsmDnExpert.ResumeLayout(false);
            this.grpConfigGsmModules.ResumeLayout(false);
            this.grpConfigGsmModules.PerformLayout();
            this.pnlConfigSrrDongle.ResumeLayout(false);
            this.pnlConfigSimSrrExpert.ResumeLayout(false);
            this.pnlConfigContentTop.ResumeLayout(false);
            this.pnlConfigContentTop.PerformLayout();
            this.toolBarConfig.ResumeLayout(false);
            this.toolBarConfig.PerformLayout();
            this.pnlConfigReadCards.ResumeLayout(false);
            this.splitConfigReadCard.Panel1.ResumeLayout(false);
            this.splitConfigReadCard.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitConfigReadCard)).EndInit();
            this.splitConfigReadCard.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lstVwConfigReadCards)).EndInit();
            this.mnuReadCards.ResumeLayout(false);
            this.pnlConfigCardsBattery.ResumeLayout(false);
            this.pnlConfigCardsBattery.PerformLayout();
            this.pnlConfigCards.ResumeLayout(false);
            this.pnlConfigCardEdit.ResumeLayout(false);
            this.pnlFeedbackNotSupported.ResumeLayout(false);
            this.pnlConfigCardPersonalData.ResumeLayout(false);
            this.pnlConfigCardPersonalData.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            this.panel9.PerformLayout();
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.tableLayoutConfigCard.ResumeLayout(false);
            this.toolBarConfigReadCards.ResumeLayout(false);
            this.toolBarConfigReadCards.PerformLayout();
            this.pnlConfigFirmware.ResumeLayout(false);
            this.pnlConfigFirmware.PerformLayout();
            this.pnlConfigFirmwareTop.ResumeLayout(false);
            this.pnlConfigFirmwareTop.PerformLayout();
            this.toolBarConfigFirmware.ResumeLayout(false);
            this.toolBarConfigFirmware.PerformLayout();
            this.pnlFirmwareInstallFromDirectory.ResumeLayout(false);
            this.pnlFirmwareInstallFromDirectory.PerformLayout();
            this.pnlConfigSetTime.ResumeLayout(false);
            this.toolBarSetTime.ResumeLayout(false);
            this.toolBarSetTime.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.pnlConfigViewPunch.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lstVwViewPunch)).EndInit();
            this.toolStripViewPunch.ResumeLayout(false);
            this.toolStripViewPunch.PerformLayout();
            this.pnlConfigMemoryPunches.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lstVwConfigMemory)).EndInit();
            this.toolBarBackupMemory.ResumeLayout(false);
            this.toolBarBackupMemory.PerformLayout();
            this.pnlConfigStartup.ResumeLayout(false);
            this.pnlWelcomeScreen.ResumeLayout(false);
            this.pnlUsbDriverWarning.ResumeLayout(false);
            this.pnlUsbDriverWarning.PerformLayout();
            this.pnlWelcomeScreen.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picWelcomeScreen)).EndInit();
            this.toolBarMain.ResumeLayout(false);
            this.toolBarMain.PerformLayout();
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.statusStripMain.ResumeLayout(false);
            this.statusStripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
