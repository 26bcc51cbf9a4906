namespace GaldaVio.ConfigPlus
{
	public partial class FormMain : System.Windows.Forms.Form
	{
#pragma warning disable IDE1006 // Naming Styles

		#region Windows Form Designer generated code

		private void InitializeComponentPart3()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.lblConfigBcTimingMode.Size = new System.Drawing.Size(166, 21);
			this.lblConfigBcTimingMode.TabIndex = 42;
			this.lblConfigBcTimingMode.Text = "Beacon:";
			this.lblConfigBcTimingMode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cmbConfigBeaconMode
			// 
			this.cmbConfigBeaconMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbConfigBeaconMode.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.cmbConfigBeaconMode.FormattingEnabled = true;
			this.cmbConfigBeaconMode.Items.AddRange(new object[] {
            "Punching mode",
            "Timing mode"});
			this.cmbConfigBeaconMode.Location = new System.Drawing.Point(203, 6);
			this.cmbConfigBeaconMode.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.cmbConfigBeaconMode.Name = "cmbConfigBeaconMode";
			this.cmbConfigBeaconMode.Size = new System.Drawing.Size(223, 28);
			this.cmbConfigBeaconMode.TabIndex = 41;
			this.cmbConfigBeaconMode.Tag = "no_translate";
			this.toolTipDefault.SetToolTip(this.cmbConfigBeaconMode, resources.GetString("cmbConfigBeaconMode.ToolTip"));
			// 
			// cmbConfigBcRadioMode
			// 
			this.cmbConfigBcRadioMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbConfigBcRadioMode.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.cmbConfigBcRadioMode.FormattingEnabled = true;
			this.cmbConfigBcRadioMode.Items.AddRange(new object[] {
            "No radio",
            "Send last record",
            "Send all unsent records",
            "Send all card contents"});
			this.cmbConfigBcRadioMode.Location = new System.Drawing.Point(203, 39);
			this.cmbConfigBcRadioMode.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.cmbConfigBcRadioMode.Name = "cmbConfigBcRadioMode";
			this.cmbConfigBcRadioMode.Size = new System.Drawing.Size(223, 28);
			this.cmbConfigBcRadioMode.TabIndex = 36;
			this.cmbConfigBcRadioMode.Tag = "no_translate";
			this.toolTipDefault.SetToolTip(this.cmbConfigBcRadioMode, resources.GetString("cmbConfigBcRadioMode.ToolTip"));
			// 
			// lblConfigBcRadioMode
			// 
			this.lblConfigBcRadioMode.BackColor = System.Drawing.SystemColors.Window;
			this.lblConfigBcRadioMode.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lblConfigBcRadioMode.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblConfigBcRadioMode.Location = new System.Drawing.Point(3, 42);
			this.lblConfigBcRadioMode.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblConfigBcRadioMode.Name = "lblConfigBcRadioMode";
			this.lblConfigBcRadioMode.Size = new System.Drawing.Size(166, 21);
			this.lblConfigBcRadioMode.TabIndex = 38;
			this.lblConfigBcRadioMode.Text = "Radio:";
			this.lblConfigBcRadioMode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblConfigBcFlagsHint
			// 
			this.lblConfigBcFlagsHint.BackColor = System.Drawing.SystemColors.Info;
			this.lblConfigBcFlagsHint.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblConfigBcFlagsHint.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblConfigBcFlagsHint.Location = new System.Drawing.Point(178, 5);
			this.lblConfigBcFlagsHint.Name = "lblConfigBcFlagsHint";
			this.lblConfigBcFlagsHint.Size = new System.Drawing.Size(248, 63);
			this.lblConfigBcFlagsHint.TabIndex = 0;
			this.lblConfigBcFlagsHint.Text = "This feature is available \r\nwith firmware 585 or later.";
			this.lblConfigBcFlagsHint.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblConfigBcFlagsHint.Visible = false;
			//
			// pnlConfigGalnera
			//
			this.pnlConfigGalnera.AutoScroll = true;
			this.pnlConfigGalnera.Controls.Add(this.label14);
			this.pnlConfigGalnera.Controls.Add(this.lstVwGalneraCourseInfo);
			this.pnlConfigGalnera.Controls.Add(this.label13);
			this.pnlConfigGalnera.Controls.Add(this.lnkLblGalneraReadCourse);
			this.pnlConfigGalnera.Controls.Add(this.label11);
			this.pnlConfigGalnera.Controls.Add(this.lnkLblGalneraWriteCourse);
			this.pnlConfigGalnera.Controls.Add(this.label7);
			this.pnlConfigGalnera.Controls.Add(this.lstVwGolfValues);
			this.pnlConfigGalnera.Controls.Add(this.pnlGalneraBattRemaining);
			this.pnlConfigGalnera.Controls.Add(this.lblGalneraBatteryDate);
			this.pnlConfigGalnera.Controls.Add(this.txtGalneraBattRemaining);
			this.pnlConfigGalnera.Controls.Add(this.txtGalneraBattVoltage);
			this.pnlConfigGalnera.Controls.Add(this.label12);
			this.pnlConfigGalnera.Controls.Add(this.label8);
			this.pnlConfigGalnera.Controls.Add(this.txtGalneraUsername);
			this.pnlConfigGalnera.Controls.Add(this.txtGalneraPassword);
			this.pnlConfigGalnera.Controls.Add(this.chkGalneraModemEnabled);
			this.pnlConfigGalnera.Controls.Add(this.txtGalneraProviderApn);
			this.pnlConfigGalnera.Controls.Add(this.label27);
			this.pnlConfigGalnera.Controls.Add(this.txtGalneraSimPin);
			this.pnlConfigGalnera.Controls.Add(this.label28);
			this.pnlConfigGalnera.Controls.Add(this.label29);
			this.pnlConfigGalnera.Controls.Add(this.label30);
			this.pnlConfigGalnera.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlConfigGalnera.Location = new System.Drawing.Point(0, 62);
			this.pnlConfigGalnera.Name = "pnlConfigGalnera";
			this.pnlConfigGalnera.Size = new System.Drawing.Size(1049, 566);
			this.pnlConfigGalnera.TabIndex = 52;
			// 
			// label14
			// 
			this.label14.BackColor = System.Drawing.Color.Transparent;
			this.label14.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label14.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label14.Location = new System.Drawing.Point(1, 304);
			this.label14.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(170, 21);
			this.label14.TabIndex = 105;
			this.label14.Text = "Device course info:";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTipDefault.SetToolTip(this.label14, "Battery details for the device");
			// 
			// lstVwGalneraCourseInfo
			//
			this.lstVwGalneraCourseInfo.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right;
			this.lstVwGalneraCourseInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.hdrGalneraCourseKey,
            this.hdrGalneraCourse1,
            this.hdrGalneraCourse2,
            this.hdrGalneraCourse3,
            this.hdrGalneraCourse4,
            this.hdrGalneraCourse5,
            this.hdrGalneraCourse6,
            this.hdrGalneraCourse7,
            this.hdrGalneraCourse8,
            this.hdrGalneraCourse9,
            this.hdrGalneraCourse10,
            this.hdrGalneraCourse11,
            this.hdrGalneraCourse12,
            this.hdrGalneraCourse13,
            this.hdrGalneraCourse14,
            this.hdrGalneraCourse15,
            this.hdrGalneraCourse16,
            this.hdrGalneraCourse17,
            this.hdrGalneraCourse18,
            this.hdrGalneraCourse19,
            this.hdrGalneraCourse20,
            this.hdrGalneraCourse21,
            this.hdrGalneraCourse22,
            this.hdrGalneraCourse23,
            this.hdrGalneraCourse24,
            this.hdrGalneraCourse25,
            this.hdrGalneraCourse26,
            this.hdrGalneraCourse27});
			this.lstVwGalneraCourseInfo.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lstVwGalneraCourseInfo.FullRowSelect = true;
			this.lstVwGalneraCourseInfo.GridLines = true;
			this.lstVwGalneraCourseInfo.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstVwGalneraCourseInfo.HideSelection = false;
			this.lstVwGalneraCourseInfo.Location = new System.Drawing.Point(209, 304);
			this.lstVwGalneraCourseInfo.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.lstVwGalneraCourseInfo.MultiSelect = false;
			this.lstVwGalneraCourseInfo.Name = "lstVwGalneraCourseInfo";
			this.lstVwGalneraCourseInfo.Size = new System.Drawing.Size(824, 246);
			this.lstVwGalneraCourseInfo.TabIndex = 104;
			this.lstVwGalneraCourseInfo.UseCompatibleStateImageBehavior = false;
			this.lstVwGalneraCourseInfo.View = System.Windows.Forms.View.Details;
			// 
			// hdrGalneraCourseKey
			// 
			this.hdrGalneraCourseKey.Text = "Key";
			this.hdrGalneraCourseKey.Width = 156;
			// 
			// hdrGalneraCourse1
			// 
			this.hdrGalneraCourse1.Text = "1";
			this.hdrGalneraCourse1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse1.Width = 40;
			// 
			// hdrGalneraCourse2
			// 
			this.hdrGalneraCourse2.Text = "2";
			this.hdrGalneraCourse2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse2.Width = 40;
			// 
			// hdrGalneraCourse3
			// 
			this.hdrGalneraCourse3.Text = "3";
			this.hdrGalneraCourse3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse3.Width = 40;
			// 
			// hdrGalneraCourse4
			// 
			this.hdrGalneraCourse4.Text = "4";
			this.hdrGalneraCourse4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse4.Width = 40;
			// 
			// hdrGalneraCourse5
			// 
			this.hdrGalneraCourse5.Text = "5";
			this.hdrGalneraCourse5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse5.Width = 40;
			// 
			// hdrGalneraCourse6
			// 
			this.hdrGalneraCourse6.Text = "6";
			this.hdrGalneraCourse6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse6.Width = 40;
			// 
			// hdrGalneraCourse7
			// 
			this.hdrGalneraCourse7.Text = "7";
			this.hdrGalneraCourse7.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse7.Width = 40;
			// 
			// hdrGalneraCourse8
			// 
			this.hdrGalneraCourse8.Text = "8";
			this.hdrGalneraCourse8.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse8.Width = 40;
			// 
			// hdrGalneraCourse9
			// 
			this.hdrGalneraCourse9.Text = "9";
			this.hdrGalneraCourse9.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse9.Width = 40;
			// 
			// hdrGalneraCourse10
			// 
			this.hdrGalneraCourse10.Text = "10";
			this.hdrGalneraCourse10.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse10.Width = 40;
			// 
			// hdrGalneraCourse11
			// 
			this.hdrGalneraCourse11.Text = "11";
			this.hdrGalneraCourse11.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse11.Width = 40;
			// 
			// hdrGalneraCourse12
			// 
			this.hdrGalneraCourse12.Text = "12";
			this.hdrGalneraCourse12.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse12.Width = 40;
			// 
			// hdrGalneraCourse13
			// 
			this.hdrGalneraCourse13.Text = "13";
			this.hdrGalneraCourse13.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse13.Width = 40;
			// 
			// hdrGalneraCourse14
			// 
			this.hdrGalneraCourse14.Text = "14";
			this.hdrGalneraCourse14.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse14.Width = 40;
			// 
			// hdrGalneraCourse15
			// 
			this.hdrGalneraCourse15.Text = "15";
			this.hdrGalneraCourse15.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse15.Width = 40;
			// 
			// hdrGalneraCourse16
			// 
			this.hdrGalneraCourse16.Text = "16";
			this.hdrGalneraCourse16.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse16.Width = 40;
			// 
			// hdrGalneraCourse17
			// 
			this.hdrGalneraCourse17.Text = "17";
			this.hdrGalneraCourse17.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse17.Width = 40;
			// 
			// hdrGalneraCourse18
			// 
			this.hdrGalneraCourse18.Text = "18";
			this.hdrGalneraCourse18.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse18.Width = 40;
			// 
			// hdrGalneraCourse19
			// 
			this.hdrGalneraCourse19.Text = "19";
			this.hdrGalneraCourse19.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse19.Width = 40;
			// 
			// hdrGalneraCourse20
			// 
			this.hdrGalneraCourse20.Text = "20";
			this.hdrGalneraCourse20.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse20.Width = 40;
			// 
			// hdrGalneraCourse21
			// 
			this.hdrGalneraCourse21.Text = "21";
			this.hdrGalneraCourse21.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse21.Width = 40;
			// 
			// hdrGalneraCourse22
			// 
			this.hdrGalneraCourse22.Text = "22";
			this.hdrGalneraCourse22.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse22.Width = 40;
			// 
			// hdrGalneraCourse23
			// 
			this.hdrGalneraCourse23.Text = "23";
			this.hdrGalneraCourse23.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse23.Width = 40;
			// 
			// hdrGalneraCourse24
			// 
			this.hdrGalneraCourse24.Text = "24";
			this.hdrGalneraCourse24.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse24.Width = 40;
			// 
			// hdrGalneraCourse25
			// 
			this.hdrGalneraCourse25.Text = "25";
			this.hdrGalneraCourse25.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse25.Width = 40;
			// 
			// hdrGalneraCourse26
			// 
			this.hdrGalneraCourse26.Text = "26";
			this.hdrGalneraCourse26.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse26.Width = 40;
			// 
			// hdrGalneraCourse27
			// 
			this.hdrGalneraCourse27.Text = "27";
			this.hdrGalneraCourse27.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.hdrGalneraCourse27.Width = 40;
			// 
			// label13
			// 
			this.label13.BackColor = System.Drawing.Color.Transparent;
			this.label13.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label13.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label13.Location = new System.Drawing.Point(1, 273);
			this.label13.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(170, 21);
			this.label13.TabIndex = 103;
			this.label13.Text = "Read course:";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTipDefault.SetToolTip(this.label13, "Battery details for the device");
			// 
			// lnkLblGalneraReadCourse
			// 
			this.lnkLblGalneraReadCourse.AutoSize = true;
			this.lnkLblGalneraReadCourse.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lnkLblGalneraReadCourse.Location = new System.Drawing.Point(205, 274);
			this.lnkLblGalneraReadCourse.Name = "lnkLblGalneraReadCourse";
			this.lnkLblGalneraReadCourse.Size = new System.Drawing.Size(182, 20);
			this.lnkLblGalneraReadCourse.TabIndex = 102;
			this.lnkLblGalneraReadCourse.TabStop = true;
			this.lnkLblGalneraReadCourse.Text = "Read course from device...";
			this.lnkLblGalneraReadCourse.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLblGalneraReadCourse_LinkClicked);
			// 
			// label11
			// 
			this.label11.BackColor = System.Drawing.Color.Transparent;
			this.label11.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label11.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label11.Location = new System.Drawing.Point(1, 242);
			this.label11.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(170, 21);
			this.label11.TabIndex = 101;
			this.label11.Text = "Write course:";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTipDefault.SetToolTip(this.label11, "Battery details for the device");
			// 
			// lnkLblGalneraWriteCourse
			// 
			this.lnkLblGalneraWriteCourse.AutoSize = true;
			this.lnkLblGalneraWriteCourse.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lnkLblGalneraWriteCourse.Location = new System.Drawing.Point(206, 243);
			this.lnkLblGalneraWriteCourse.Name = "lnkLblGalneraWriteCourse";
			this.lnkLblGalneraWriteCourse.Size = new System.Drawing.Size(227, 20);
			this.lnkLblGalneraWriteCourse.TabIndex = 100;
			this.lnkLblGalneraWriteCourse.TabStop = true;
			this.lnkLblGalneraWriteCourse.Text = "Write course from file to device...";
			this.lnkLblGalneraWriteCourse.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLblCourseLoader_LinkClicked);
			// 
			// label7
			// 
			this.label7.BackColor = System.Drawing.Color.Transparent;
			this.label7.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label7.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label7.Location = new System.Drawing.Point(576, 17);
			this.label7.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(170, 21);
			this.label7.TabIndex = 99;
			this.label7.Text = "Additional values:";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTipDefault.SetToolTip(this.label7, "Battery details for the device");
			// 
			// lstVwGolfValues
			// 
			this.lstVwGolfValues.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lstVwGolfValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2
			});
			this.lstVwGolfValues.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lstVwGolfValues.FullRowSelect = true;
			this.lstVwGolfValues.GridLines = true;
			this.lstVwGolfValues.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstVwGolfValues.HideSelection = false;
			this.lstVwGolfValues.Location = new System.Drawing.Point(580, 43);
			this.lstVwGolfValues.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.lstVwGolfValues.MultiSelect = false;
			this.lstVwGolfValues.Name = "lstVwGolfValues";
			this.lstVwGolfValues.Size = new System.Drawing.Size(452, 244);
			this.lstVwGolfValues.TabIndex = 98;
			this.lstVwGolfValues.UseCompatibleStateImageBehavior = false;
			this.lstVwGolfValues.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Key";
			this.columnHeader1.Width = 156;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Value";
			this.columnHeader2.Width = 181;
			// 
			// pnlGalneraBattRemaining
			// 
			this.pnlGalneraBattRemaining.Location = new System.Drawing.Point(210, 217);
			this.pnlGalneraBattRemaining.Name = "pnlGalneraBattRemaining";
			this.pnlGalneraBattRemaining.Size = new System.Drawing.Size(361, 16);
			this.pnlGalneraBattRemaining.TabIndex = 95;
			this.pnlGalneraBattRemaining.Tag = "no_translate";
			this.toolTipDefault.SetToolTip(this.pnlGalneraBattRemaining, "Estimated remaining battery life (percentage) as measured by the device.");
			this.pnlGalneraBattRemaining.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlGalneraBattRemaining_Paint);
			// 
			// lblGalneraBatteryDate
			// 
			this.lblGalneraBatteryDate.BackColor = System.Drawing.Color.Transparent;
			this.lblGalneraBatteryDate.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lblGalneraBatteryDate.Location = new System.Drawing.Point(478, 193);
			this.lblGalneraBatteryDate.Name = "lblGalneraBatteryDate";
			this.lblGalneraBatteryDate.Size = new System.Drawing.Size(93, 21);
			this.lblGalneraBatteryDate.TabIndex = 97;
			this.lblGalneraBatteryDate.Tag = "no_translate";
			this.lblGalneraBatteryDate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTipDefault.SetToolTip(this.lblGalneraBatteryDate, "This is the date when the device battery has been installed.");
			// 
			// txtGalneraBattRemaining
			// 
			this.txtGalneraBattRemaining.BackColor = System.Drawing.SystemColors.Window;
			this.txtGalneraBattRemaining.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtGalneraBattRemaining.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtGalneraBattRemaining.Location = new System.Drawing.Point(286, 194);
			this.txtGalneraBattRemaining.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtGalneraBattRemaining.Name = "txtGalneraBattRemaining";
			this.txtGalneraBattRemaining.ReadOnly = true;
			this.txtGalneraBattRemaining.Size = new System.Drawing.Size(186, 20);
			this.txtGalneraBattRemaining.TabIndex = 94;
			this.txtGalneraBattRemaining.Tag = "no_translate";
			this.txtGalneraBattRemaining.Text = "29 % remaining";
			this.toolTipDefault.SetToolTip(this.txtGalneraBattRemaining, "Estimated remaining battery life (percentage) as measured by the device.");
			// 
			// txtGalneraBattVoltage
			// 
			this.txtGalneraBattVoltage.BackColor = System.Drawing.SystemColors.Window;
			this.txtGalneraBattVoltage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtGalneraBattVoltage.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtGalneraBattVoltage.Location = new System.Drawing.Point(210, 194);
			this.txtGalneraBattVoltage.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtGalneraBattVoltage.Name = "txtGalneraBattVoltage";
			this.txtGalneraBattVoltage.ReadOnly = true;
			this.txtGalneraBattVoltage.Size = new System.Drawing.Size(70, 20);
			this.txtGalneraBattVoltage.TabIndex = 93;
			this.txtGalneraBattVoltage.Tag = "no_translate";
			this.txtGalneraBattVoltage.Text = "3,32 V";
			this.txtGalneraBattVoltage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.toolTipDefault.SetToolTip(this.txtGalneraBattVoltage, "Voltage as measured by the device");
			// 
			// label12
			// 
			this.label12.BackColor = System.Drawing.Color.Transparent;
			this.label12.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label12.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label12.Location = new System.Drawing.Point(1, 193);
			this.label12.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(170, 21);
			this.label12.TabIndex = 92;
			this.label12.Text = "Battery:";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTipDefault.SetToolTip(this.label12, "Battery details for the device");
			// 
			// label8
			// 
			this.label8.BackColor = System.Drawing.SystemColors.Window;
			this.label8.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label8.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label8.Location = new System.Drawing.Point(0, 161);
			this.label8.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(170, 21);
			this.label8.TabIndex = 67;
			this.label8.Text = "GSM modem:";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtGalneraUsername
			// 
			this.txtGalneraUsername.BackColor = System.Drawing.SystemColors.Window;
			this.txtGalneraUsername.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtGalneraUsername.Location = new System.Drawing.Point(210, 84);
			this.txtGalneraUsername.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtGalneraUsername.MaxLength = 45;
			this.txtGalneraUsername.Name = "txtGalneraUsername";
			this.txtGalneraUsername.Size = new System.Drawing.Size(257, 27);
			this.txtGalneraUsername.TabIndex = 4;
			this.txtGalneraUsername.Tag = "no_translate";
			// 
			// txtGalneraPassword
			// 
			this.txtGalneraPassword.BackColor = System.Drawing.SystemColors.Window;
			this.txtGalneraPassword.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtGalneraPassword.Location = new System.Drawing.Point(210, 122);
			this.txtGalneraPassword.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtGalneraPassword.MaxLength = 45;
			this.txtGalneraPassword.Name = "txtGalneraPassword";
			this.txtGalneraPassword.Size = new System.Drawing.Size(257, 27);
			this.txtGalneraPassword.TabIndex = 5;
			this.txtGalneraPassword.Tag = "no_translate";
			// 
			// chkGalneraModemEnabled
			// 
			this.chkGalneraModemEnabled.AutoSize = true;
			this.chkGalneraModemEnabled.Checked = true;
			this.chkGalneraModemEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkGalneraModemEnabled.Font = new System.Drawing.Font("Segoe UI", 11.25f);
			this.chkGalneraModemEnabled.Location = new System.Drawing.Point(209, 160);
			this.chkGalneraModemEnabled.Name = "chkGalneraModemEnabled";
			this.chkGalneraModemEnabled.Size = new System.Drawing.Size(138, 24);
			this.chkGalneraModemEnabled.TabIndex = 0;
			this.chkGalneraModemEnabled.Text = "Modem enabled";
			this.chkGalneraModemEnabled.UseVisualStyleBackColor = true;
			this.chkGalneraModemEnabled.CheckedChanged += new System.EventHandler(this.chkGalneraModemEnabled_CheckedChanged);
			// 
			// txtGalneraProviderApn
			// 
			this.txtGalneraProviderApn.BackColor = System.Drawing.SystemColors.Window;
			this.txtGalneraProviderApn.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtGalneraProviderApn.Location = new System.Drawing.Point(210, 47);
			this.txtGalneraProviderApn.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtGalneraProviderApn.MaxLength = 45;
			this.txtGalneraProviderApn.Name = "txtGalneraProviderApn";
			this.txtGalneraProviderApn.Size = new System.Drawing.Size(257, 27);
			this.txtGalneraProviderApn.TabIndex = 3;
			this.txtGalneraProviderApn.Tag = "no_translate";
			// 
			// label27
			// 
			this.label27.BackColor = System.Drawing.SystemColors.Window;
			this.label27.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label27.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label27.Location = new System.Drawing.Point(1, 125);
			this.label27.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label27.Name = "label27";
			this.label27.Size = new System.Drawing.Size(170, 21);
			this.label27.TabIndex = 45;
			this.label27.Text = "Password:";
			this.label27.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtGalneraSimPin
			// 
			this.txtGalneraSimPin.BackColor = System.Drawing.SystemColors.Window;
			this.txtGalneraSimPin.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtGalneraSimPin.Location = new System.Drawing.Point(210, 10);
			this.txtGalneraSimPin.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtGalneraSimPin.MaxLength = 4;
			this.txtGalneraSimPin.Name = "txtGalneraSimPin";
			this.txtGalneraSimPin.Size = new System.Drawing.Size(77, 27);
			this.txtGalneraSimPin.TabIndex = 0;
			this.txtGalneraSimPin.Tag = "no_translate";
			this.txtGalneraSimPin.Text = "0000";
			this.txtGalneraSimPin.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// label28
			// 
			this.label28.BackColor = System.Drawing.SystemColors.Window;
			this.label28.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label28.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label28.Location = new System.Drawing.Point(1, 13);
			this.label28.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label28.Name = "label28";
			this.label28.Size = new System.Drawing.Size(170, 21);
			this.label28.TabIndex = 7;
			this.label28.Text = "SIM PIN:";
			this.label28.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label29
			// 
			this.label29.BackColor = System.Drawing.SystemColors.Window;
			this.label29.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label29.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label29.Location = new System.Drawing.Point(1, 50);
			this.label29.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(170, 21);
			this.label29.TabIndex = 25;
			this.label29.Text = "Provider APN:";
			this.label29.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label30
			// 
			this.label30.BackColor = System.Drawing.SystemColors.Window;
			this.label30.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label30.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label30.Location = new System.Drawing.Point(1, 87);
			this.label30.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(170, 21);
			this.label30.TabIndex = 27;
			this.label30.Text = "Username:";
			this.label30.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// pnlConfigGsmDn
			//
			this.pnlConfigGsmDn.AutoScroll = true;
			this.pnlConfigGsmDn.Controls.Add(this.txtConfigGsmDnBattRemain);
			this.pnlConfigGsmDn.Controls.Add(this.txtConfigGsmDnBattVoltage);
			this.pnlConfigGsmDn.Controls.Add(this.label16);
			this.pnlConfigGsmDn.Controls.Add(this.picConfigGsmDnHandshake);
			this.pnlConfigGsmDn.Controls.Add(this.lnkLblConfigGsmDnOpTimeDefault);
			this.pnlConfigGsmDn.Controls.Add(this.picConfigGsmDnModemEnabled);
			this.pnlConfigGsmDn.Controls.Add(this.lblConfigGsmDnOperatingTime);
			this.pnlConfigGsmDn.Controls.Add(this.lblConfigGsmDnModemMode);
			this.pnlConfigGsmDn.Controls.Add(this.cmbConfigGsmDnHandshake);
			this.pnlConfigGsmDn.Controls.Add(this.txtConfigGsmDnProviderUser);
			this.pnlConfigGsmDn.Controls.Add(this.lblConfigGsmDnHandshake);
			this.pnlConfigGsmDn.Controls.Add(this.txtConfigGsmDnProviderPassword);
			this.pnlConfigGsmDn.Controls.Add(this.chkConfigGsmDnModemEnabled);
			this.pnlConfigGsmDn.Controls.Add(this.pnlConfigGsmDnExpert);
			this.pnlConfigGsmDn.Controls.Add(this.txtConfigGsmDnProviderApn);
			this.pnlConfigGsmDn.Controls.Add(this.lblConfigGsmDnProviderPassword);
			this.pnlConfigGsmDn.Controls.Add(this.txtConfigGsmDnSimPin);
			this.pnlConfigGsmDn.Controls.Add(this.lblConfigGsmDnSimPin);
			this.pnlConfigGsmDn.Controls.Add(this.lblConfigGsmDnProviderApn);
			this.pnlConfigGsmDn.Controls.Add(this.lblConfigGsmDnProviderUser);
			this.pnlConfigGsmDn.Controls.Add(this.txtConfigGsmDnOperatingTime);
			this.pnlConfigGsmDn.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlConfigGsmDn.Location = new System.Drawing.Point(0, 62);
			this.pnlConfigGsmDn.Name = "pnlConfigGsmDn";
			this.pnlConfigGsmDn.Size = new System.Drawing.Size(1049, 566);
			this.pnlConfigGsmDn.TabIndex = 0;
			// 
			// txtConfigGsmDnBattRemain
			// 
			this.txtConfigGsmDnBattRemain.BackColor = System.Drawing.SystemColors.Window;
			this.txtConfigGsmDnBattRemain.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtConfigGsmDnBattRemain.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtConfigGsmDnBattRemain.Location = new System.Drawing.Point(285, 157);
			this.txtConfigGsmDnBattRemain.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtConfigGsmDnBattRemain.Name = "txtConfigGsmDnBattRemain";
			this.txtConfigGsmDnBattRemain.ReadOnly = true;
			this.txtConfigGsmDnBattRemain.Size = new System.Drawing.Size(119, 20);
			this.txtConfigGsmDnBattRemain.TabIndex = 100;
			this.txtConfigGsmDnBattRemain.Tag = "no_translate";
			// 
			// txtConfigGsmDnBattVoltage
			// 
			this.txtConfigGsmDnBattVoltage.BackColor = System.Drawing.SystemColors.Window;
			this.txtConfigGsmDnBattVoltage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtConfigGsmDnBattVoltage.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtConfigGsmDnBattVoltage.Location = new System.Drawing.Point(209, 157);
			this.txtConfigGsmDnBattVoltage.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtConfigGsmDnBattVoltage.Name = "txtConfigGsmDnBattVoltage";
			this.txtConfigGsmDnBattVoltage.ReadOnly = true;
			this.txtConfigGsmDnBattVoltage.Size = new System.Drawing.Size(70, 20);
			this.txtConfigGsmDnBattVoltage.TabIndex = 99;
			this.txtConfigGsmDnBattVoltage.Tag = "no_translate";
			this.txtConfigGsmDnBattVoltage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// label16
			// 
			this.label16.BackColor = System.Drawing.Color.Transparent;
			this.label16.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.label16.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label16.Location = new System.Drawing.Point(0, 156);
			this.label16.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(170, 21);
			this.label16.TabIndex = 98;
			this.label16.Text = "Battery:";
			this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTipDefault.SetToolTip(this.label16, "Battery details for the device");
			// 
			// picConfigGsmDnHandshake
			// 
			this.picConfigGsmDnHandshake.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnHandshake.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square;
			this.picConfigGsmDnHandshake.Location = new System.Drawing.Point(649, 119);
			this.picConfigGsmDnHandshake.Name = "picConfigGsmDnHandshake";
			this.picConfigGsmDnHandshake.Size = new System.Drawing.Size(282, 28);
			this.picConfigGsmDnHandshake.TabIndex = 1;
			this.picConfigGsmDnHandshake.Tag = "no_translate";
			this.picConfigGsmDnHandshake.Visible = false;
			// 
			// lnkLblConfigGsmDnOpTimeDefault
			// 
			this.lnkLblConfigGsmDnOpTimeDefault.Enabled = false;
			this.lnkLblConfigGsmDnOpTimeDefault.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lnkLblConfigGsmDnOpTimeDefault.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lnkLblConfigGsmDnOpTimeDefault.LinkColor = System.Drawing.Color.SteelBlue;
			this.lnkLblConfigGsmDnOpTimeDefault.Location = new System.Drawing.Point(765, 14);
			this.lnkLblConfigGsmDnOpTimeDefault.Name = "lnkLblConfigGsmDnOpTimeDefault";
			this.lnkLblConfigGsmDnOpTimeDefault.Size = new System.Drawing.Size(174, 21);
			this.lnkLblConfigGsmDnOpTimeDefault.TabIndex = 2;
			this.lnkLblConfigGsmDnOpTimeDefault.TabStop = true;
			this.lnkLblConfigGsmDnOpTimeDefault.Text = "Use default.";
			this.lnkLblConfigGsmDnOpTimeDefault.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTipDefault.SetToolTip(this.lnkLblConfigGsmDnOpTimeDefault, "Set default operating time for the current device.");
			this.lnkLblConfigGsmDnOpTimeDefault.Visible = false;
			this.lnkLblConfigGsmDnOpTimeDefault.VisitedLinkColor = System.Drawing.Color.SteelBlue;
			this.lnkLblConfigGsmDnOpTimeDefault.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLblConfigGsmDnOpTimeDefault_LinkClicked);
			// 
			// picConfigGsmDnModemEnabled
			// 
			this.picConfigGsmDnModemEnabled.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnModemEnabled.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square_whiteback;
			this.picConfigGsmDnModemEnabled.Location = new System.Drawing.Point(210, 119);
			this.picConfigGsmDnModemEnabled.Name = "picConfigGsmDnModemEnabled";
			this.picConfigGsmDnModemEnabled.Size = new System.Drawing.Size(257, 28);
			this.picConfigGsmDnModemEnabled.TabIndex = 0;
			this.picConfigGsmDnModemEnabled.Tag = "no_translate";
			this.picConfigGsmDnModemEnabled.Visible = false;
			//
			// lblConfigGsmDnOperatingTime
			//
			this.lblConfigGsmDnOperatingTime.BackColor = System.Drawing.Color.Transparent;
			this.lblConfigGsmDnOperatingTime.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lblConfigGsmDnOperatingTime.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblConfigGsmDnOperatingTime.Location = new System.Drawing.Point(473, 14);
			this.lblConfigGsmDnOperatingTime.Margin = new System.Windows.Forms.Padding(0);
			this.lblConfigGsmDnOperatingTime.Name = "lblConfigGsmDnOperatingTime";
			this.lblConfigGsmDnOperatingTime.Size = new System.Drawing.Size(170, 21);
			this.lblConfigGsmDnOperatingTime.TabIndex = 49;
			this.lblConfigGsmDnOperatingTime.Text = "Operating time:";
			this.lblConfigGsmDnOperatingTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblConfigGsmDnModemMode
			// 
			this.lblConfigGsmDnModemMode.BackColor = System.Drawing.SystemColors.Window;
			this.lblConfigGsmDnModemMode.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lblConfigGsmDnModemMode.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblConfigGsmDnModemMode.Location = new System.Drawing.Point(1, 122);
			this.lblConfigGsmDnModemMode.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblConfigGsmDnModemMode.Name = "lblConfigGsmDnModemMode";
			this.lblConfigGsmDnModemMode.Size = new System.Drawing.Size(170, 21);
			this.lblConfigGsmDnModemMode.TabIndex = 67;
			this.lblConfigGsmDnModemMode.Text = "GSM modem:";
			this.lblConfigGsmDnModemMode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cmbConfigGsmDnHandshake
			// 
			this.cmbConfigGsmDnHandshake.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbConfigGsmDnHandshake.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.cmbConfigGsmDnHandshake.FormattingEnabled = true;
			this.cmbConfigGsmDnHandshake.Items.AddRange(new object[] {
            "Handshake - Software flow control",
            "Autosend (default)"});
			this.cmbConfigGsmDnHandshake.Location = new System.Drawing.Point(674, 119);
			this.cmbConfigGsmDnHandshake.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.cmbConfigGsmDnHandshake.Name = "cmbConfigGsmDnHandshake";
			this.cmbConfigGsmDnHandshake.Size = new System.Drawing.Size(257, 28);
			this.cmbConfigGsmDnHandshake.TabIndex = 1;
			this.cmbConfigGsmDnHandshake.Tag = "no_translate";
			// 
			// txtConfigGsmDnProviderUser
			// 
			this.txtConfigGsmDnProviderUser.BackColor = System.Drawing.SystemColors.Window;
			this.txtConfigGsmDnProviderUser.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtConfigGsmDnProviderUser.Location = new System.Drawing.Point(210, 84);
			this.txtConfigGsmDnProviderUser.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtConfigGsmDnProviderUser.MaxLength = 45;
			this.txtConfigGsmDnProviderUser.Name = "txtConfigGsmDnProviderUser";
			this.txtConfigGsmDnProviderUser.Size = new System.Drawing.Size(257, 27);
			this.txtConfigGsmDnProviderUser.TabIndex = 4;
			this.txtConfigGsmDnProviderUser.Tag = "no_translate";
			// 
			// lblConfigGsmDnHandshake
			// 
			this.lblConfigGsmDnHandshake.BackColor = System.Drawing.SystemColors.Window;
			this.lblConfigGsmDnHandshake.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lblConfigGsmDnHandshake.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblConfigGsmDnHandshake.Location = new System.Drawing.Point(473, 122);
			this.lblConfigGsmDnHandshake.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblConfigGsmDnHandshake.Name = "lblConfigGsmDnHandshake";
			this.lblConfigGsmDnHandshake.Size = new System.Drawing.Size(170, 21);
			this.lblConfigGsmDnHandshake.TabIndex = 72;
			this.lblConfigGsmDnHandshake.Text = "Handshake mode:";
			this.lblConfigGsmDnHandshake.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtConfigGsmDnProviderPassword
			// 
			this.txtConfigGsmDnProviderPassword.BackColor = System.Drawing.SystemColors.Window;
			this.txtConfigGsmDnProviderPassword.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtConfigGsmDnProviderPassword.Location = new System.Drawing.Point(674, 84);
			this.txtConfigGsmDnProviderPassword.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtConfigGsmDnProviderPassword.MaxLength = 45;
			this.txtConfigGsmDnProviderPassword.Name = "txtConfigGsmDnProviderPassword";
			this.txtConfigGsmDnProviderPassword.Size = new System.Drawing.Size(257, 27);
			this.txtConfigGsmDnProviderPassword.TabIndex = 5;
			this.txtConfigGsmDnProviderPassword.Tag = "no_translate";
			// 
			// chkConfigGsmDnModemEnabled
			// 
			this.chkConfigGsmDnModemEnabled.AutoSize = true;
			this.chkConfigGsmDnModemEnabled.Checked = true;
			this.chkConfigGsmDnModemEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkConfigGsmDnModemEnabled.Font = new System.Drawing.Font("Segoe UI", 11.25f);
			this.chkConfigGsmDnModemEnabled.Location = new System.Drawing.Point(213, 121);
			this.chkConfigGsmDnModemEnabled.Name = "chkConfigGsmDnModemEnabled";
			this.chkConfigGsmDnModemEnabled.Size = new System.Drawing.Size(138, 24);
			this.chkConfigGsmDnModemEnabled.TabIndex = 0;
			this.chkConfigGsmDnModemEnabled.Text = "Modem enabled";
			this.chkConfigGsmDnModemEnabled.UseVisualStyleBackColor = true;
			//
			// pnlConfigGsmDnExpert
			//
			this.pnlConfigGsmDnExpert.Controls.Add(this.grpConfigGsmModules);
			this.pnlConfigGsmDnExpert.Location = new System.Drawing.Point(0, 186);
			this.pnlConfigGsmDnExpert.Name = "pnlConfigGsmDnExpert";
			this.pnlConfigGsmDnExpert.Size = new System.Drawing.Size(944, 115);
			this.pnlConfigGsmDnExpert.TabIndex = 6;
			// 
			// grpConfigGsmModules
			// 
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnMod0Na);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnMod1Na);
			this.grpConfigGsmModules.Controls.Add(this.picConfigGsmDnMod1Radio);
			this.grpConfigGsmModules.Controls.Add(this.picConfigGsmDnMod1Protocol);
			this.grpConfigGsmModules.Controls.Add(this.picConfigGsmDnMod1Telegram);
			this.grpConfigGsmModules.Controls.Add(this.picConfigGsmDnMod1Handshake);
			this.grpConfigGsmModules.Controls.Add(this.picConfigGsmDnMod0Radio);
			this.grpConfigGsmModules.Controls.Add(this.picConfigGsmDnMod0Protocol);
			this.grpConfigGsmModules.Controls.Add(this.picConfigGsmDnMod0Telegram);
			this.grpConfigGsmModules.Controls.Add(this.picConfigGsmDnMod0Handshake);
			this.grpConfigGsmModules.Controls.Add(this.txtConfigGsmDnMod1Serial);
			this.grpConfigGsmModules.Controls.Add(this.txtConfigGsmDnMod1Produced);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnMod1Name);
			this.grpConfigGsmModules.Controls.Add(this.txtConfigGsmDnMod1Firmware);
			this.grpConfigGsmModules.Controls.Add(this.label5);
			this.grpConfigGsmModules.Controls.Add(this.cmbConfigGsmDnMod1Protocol);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnMod0Name);
			this.grpConfigGsmModules.Controls.Add(this.cmbConfigGsmDnMod1Telegram);
			this.grpConfigGsmModules.Controls.Add(this.txtConfigGsmDnMod0Serial);
			this.grpConfigGsmModules.Controls.Add(this.cmbConfigGsmDnMod1Radio);
			this.grpConfigGsmModules.Controls.Add(this.txtConfigGsmDnMod0Produced);
			this.grpConfigGsmModules.Controls.Add(this.cmbConfigGsmDnMod1Handshake);
			this.grpConfigGsmModules.Controls.Add(this.txtConfigGsmDnMod0Firmware);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnModSetting);
			this.grpConfigGsmModules.Controls.Add(this.label10);
			this.grpConfigGsmModules.Controls.Add(this.label9);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnModSerial);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnModFirmware);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnModProduced);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnModRadio);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnModProtocol);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnModHandshake);
			this.grpConfigGsmModules.Controls.Add(this.cmbConfigGsmDnMod0Protocol);
			this.grpConfigGsmModules.Controls.Add(this.lblConfigGsmDnModTelegram);
			this.grpConfigGsmModules.Controls.Add(this.cmbConfigGsmDnMod0Telegram);
			this.grpConfigGsmModules.Controls.Add(this.cmbConfigGsmDnMod0Radio);
			this.grpConfigGsmModules.Controls.Add(this.cmbConfigGsmDnMod0Handshake);
			this.grpConfigGsmModules.Font = new System.Drawing.Font("Segoe UI", 11.25f);
			this.grpConfigGsmModules.ForeColor = System.Drawing.SystemColors.Highlight;
			this.grpConfigGsmModules.Location = new System.Drawing.Point(0, 54);
			this.grpConfigGsmModules.Name = "grpConfigGsmModules";
			this.grpConfigGsmModules.Size = new System.Drawing.Size(931, 321);
			this.grpConfigGsmModules.TabIndex = 80;
			this.grpConfigGsmModules.TabStop = false;
			this.grpConfigGsmModules.Text = "Installed modules";
			this.grpConfigGsmModules.Visible = false;
			// 
			// lblConfigGsmDnMod0Na
			// 
			this.lblConfigGsmDnMod0Na.BackColor = System.Drawing.SystemColors.Info;
			this.lblConfigGsmDnMod0Na.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblConfigGsmDnMod0Na.Location = new System.Drawing.Point(184, 54);
			this.lblConfigGsmDnMod0Na.Name = "lblConfigGsmDnMod0Na";
			this.lblConfigGsmDnMod0Na.Size = new System.Drawing.Size(365, 258);
			this.lblConfigGsmDnMod0Na.TabIndex = 111;
			this.lblConfigGsmDnMod0Na.Text = "Module settings not available";
			this.lblConfigGsmDnMod0Na.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblConfigGsmDnMod1Na
			// 
			this.lblConfigGsmDnMod1Na.BackColor = System.Drawing.SystemColors.Info;
			this.lblConfigGsmDnMod1Na.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblConfigGsmDnMod1Na.Location = new System.Drawing.Point(560, 54);
			this.lblConfigGsmDnMod1Na.Name = "lblConfigGsmDnMod1Na";
			this.lblConfigGsmDnMod1Na.Size = new System.Drawing.Size(365, 258);
			this.lblConfigGsmDnMod1Na.TabIndex = 111;
			this.lblConfigGsmDnMod1Na.Text = "Module settings not available";
			this.lblConfigGsmDnMod1Na.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// picConfigGsmDnMod1Radio
			// 
			this.picConfigGsmDnMod1Radio.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnMod1Radio.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square;
			this.picConfigGsmDnMod1Radio.Location = new System.Drawing.Point(560, 170);
			this.picConfigGsmDnMod1Radio.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.picConfigGsmDnMod1Radio.Name = "picConfigGsmDnMod1Radio";
			this.picConfigGsmDnMod1Radio.Size = new System.Drawing.Size(365, 28);
			this.picConfigGsmDnMod1Radio.TabIndex = 107;
			this.picConfigGsmDnMod1Radio.Tag = "no_translate";
			this.picConfigGsmDnMod1Radio.Visible = false;
			// 
			// picConfigGsmDnMod1Protocol
			// 
			this.picConfigGsmDnMod1Protocol.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnMod1Protocol.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square;
			this.picConfigGsmDnMod1Protocol.Location = new System.Drawing.Point(560, 208);
			this.picConfigGsmDnMod1Protocol.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.picConfigGsmDnMod1Protocol.Name = "picConfigGsmDnMod1Protocol";
			this.picConfigGsmDnMod1Protocol.Size = new System.Drawing.Size(365, 28);
			this.picConfigGsmDnMod1Protocol.TabIndex = 106;
			this.picConfigGsmDnMod1Protocol.Tag = "no_translate";
			this.picConfigGsmDnMod1Protocol.Visible = false;
			// 
			// picConfigGsmDnMod1Telegram
			// 
			this.picConfigGsmDnMod1Telegram.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnMod1Telegram.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square;
			this.picConfigGsmDnMod1Telegram.Location = new System.Drawing.Point(560, 284);
			this.picConfigGsmDnMod1Telegram.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.picConfigGsmDnMod1Telegram.Name = "picConfigGsmDnMod1Telegram";
			this.picConfigGsmDnMod1Telegram.Size = new System.Drawing.Size(365, 28);
			this.picConfigGsmDnMod1Telegram.TabIndex = 103;
			this.picConfigGsmDnMod1Telegram.Tag = "no_translate";
			this.picConfigGsmDnMod1Telegram.Visible = false;
			// 
			// picConfigGsmDnMod1Handshake
			// 
			this.picConfigGsmDnMod1Handshake.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnMod1Handshake.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square;
			this.picConfigGsmDnMod1Handshake.Location = new System.Drawing.Point(560, 246);
			this.picConfigGsmDnMod1Handshake.Name = "picConfigGsmDnMod1Handshake";
			this.picConfigGsmDnMod1Handshake.Size = new System.Drawing.Size(365, 28);
			this.picConfigGsmDnMod1Handshake.TabIndex = 101;
			this.picConfigGsmDnMod1Handshake.Tag = "no_translate";
			this.picConfigGsmDnMod1Handshake.Visible = false;
			// 
			// picConfigGsmDnMod0Radio
			// 
			this.picConfigGsmDnMod0Radio.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnMod0Radio.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square;
			this.picConfigGsmDnMod0Radio.Location = new System.Drawing.Point(184, 170);
			this.picConfigGsmDnMod0Radio.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.picConfigGsmDnMod0Radio.Name = "picConfigGsmDnMod0Radio";
			this.picConfigGsmDnMod0Radio.Size = new System.Drawing.Size(365, 28);
			this.picConfigGsmDnMod0Radio.TabIndex = 79;
			this.picConfigGsmDnMod0Radio.Tag = "no_translate";
			this.picConfigGsmDnMod0Radio.Visible = false;
			// 
			// picConfigGsmDnMod0Protocol
			// 
			this.picConfigGsmDnMod0Protocol.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnMod0Protocol.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square;
			this.picConfigGsmDnMod0Protocol.Location = new System.Drawing.Point(184, 208);
			this.picConfigGsmDnMod0Protocol.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.picConfigGsmDnMod0Protocol.Name = "picConfigGsmDnMod0Protocol";
			this.picConfigGsmDnMod0Protocol.Size = new System.Drawing.Size(365, 28);
			this.picConfigGsmDnMod0Protocol.TabIndex = 78;
			this.picConfigGsmDnMod0Protocol.Tag = "no_translate";
			this.picConfigGsmDnMod0Protocol.Visible = false;
			// 
			// picConfigGsmDnMod0Telegram
			// 
			this.picConfigGsmDnMod0Telegram.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnMod0Telegram.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square;
			this.picConfigGsmDnMod0Telegram.Location = new System.Drawing.Point(184, 284);
			this.picConfigGsmDnMod0Telegram.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.picConfigGsmDnMod0Telegram.Name = "picConfigGsmDnMod0Telegram";
			this.picConfigGsmDnMod0Telegram.Size = new System.Drawing.Size(365, 28);
			this.picConfigGsmDnMod0Telegram.TabIndex = 71;
			this.picConfigGsmDnMod0Telegram.Tag = "no_translate";
			this.picConfigGsmDnMod0Telegram.Visible = false;
			// 
			// picConfigGsmDnMod0Handshake
			// 
			this.picConfigGsmDnMod0Handshake.BackColor = System.Drawing.Color.Transparent;
			this.picConfigGsmDnMod0Handshake.BackgroundImage = global::GaldaVio.ConfigPlus.Properties.Resources.disabled_square;
			this.picConfigGsmDnMod0Handshake.Location = new System.Drawing.Point(184, 246);
			this.picConfigGsmDnMod0Handshake.Name = "picConfigGsmDnMod0Handshake";
			this.picConfigGsmDnMod0Handshake.Size = new System.Drawing.Size(365, 28);
			this.picConfigGsmDnMod0Handshake.TabIndex = 69;
			this.picConfigGsmDnMod0Handshake.Tag = "no_translate";
			this.picConfigGsmDnMod0Handshake.Visible = false;
			// 
			// txtConfigGsmDnMod1Serial
			// 
			this.txtConfigGsmDnMod1Serial.BackColor = System.Drawing.SystemColors.Window;
			this.txtConfigGsmDnMod1Serial.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtConfigGsmDnMod1Serial.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtConfigGsmDnMod1Serial.Location = new System.Drawing.Point(585, 57);
			this.txtConfigGsmDnMod1Serial.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtConfigGsmDnMod1Serial.MaxLength = 45;
			this.txtConfigGsmDnMod1Serial.Name = "txtConfigGsmDnMod1Serial";
			this.txtConfigGsmDnMod1Serial.ReadOnly = true;
			this.txtConfigGsmDnMod1Serial.Size = new System.Drawing.Size(340, 20);
			this.txtConfigGsmDnMod1Serial.TabIndex = 110;
			this.txtConfigGsmDnMod1Serial.Tag = "no_translate";
			// 
			// txtConfigGsmDnMod1Produced
			// 
			this.txtConfigGsmDnMod1Produced.BackColor = System.Drawing.SystemColors.Window;
			this.txtConfigGsmDnMod1Produced.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtConfigGsmDnMod1Produced.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtConfigGsmDnMod1Produced.Location = new System.Drawing.Point(585, 95);
			this.txtConfigGsmDnMod1Produced.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtConfigGsmDnMod1Produced.MaxLength = 45;
			this.txtConfigGsmDnMod1Produced.Name = "txtConfigGsmDnMod1Produced";
			this.txtConfigGsmDnMod1Produced.ReadOnly = true;
			this.txtConfigGsmDnMod1Produced.Size = new System.Drawing.Size(340, 20);
			this.txtConfigGsmDnMod1Produced.TabIndex = 109;
			this.txtConfigGsmDnMod1Produced.Tag = "no_translate";
			// 
			// lblConfigGsmDnMod1Name
			// 
			this.lblConfigGsmDnMod1Name.BackColor = System.Drawing.SystemColors.Window;
			this.lblConfigGsmDnMod1Name.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lblConfigGsmDnMod1Name.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblConfigGsmDnMod1Name.Location = new System.Drawing.Point(561, 26);
			this.lblConfigGsmDnMod1Name.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblConfigGsmDnMod1Name.Name = "lblConfigGsmDnMod1Name";
			this.lblConfigGsmDnMod1Name.Size = new System.Drawing.Size(364, 21);
			this.lblConfigGsmDnMod1Name.TabIndex = 103;
			this.lblConfigGsmDnMod1Name.Text = "Module #2";
			this.lblConfigGsmDnMod1Name.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// txtConfigGsmDnMod1Firmware
			// 
			this.txtConfigGsmDnMod1Firmware.BackColor = System.Drawing.SystemColors.Window;
			this.txtConfigGsmDnMod1Firmware.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtConfigGsmDnMod1Firmware.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.txtConfigGsmDnMod1Firmware.Location = new System.Drawing.Point(585, 133);
			this.txtConfigGsmDnMod1Firmware.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.txtConfigGsmDnMod1Firmware.MaxLength = 45;
			this.txtConfigGsmDnMod1Firmware.Name = "txtConfigGsmDnMod1Firmware";
			this.txtConfigGsmDnMod1Firmware.ReadOnly = true;
			this.txtConfigGsmDnMod1Firmware.Size = new System.Drawing.Size(340, 20);
			this.txtConfigGsmDnMod1Firmware.TabIndex = 108;
			this.txtConfigGsmDnMod1Firmware.Tag = "no_translate";
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.SystemColors.ControlDark;
			this.label5.Location = new System.Drawing.Point(554, 25);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(1, 290);
			this.label5.TabIndex = 102;
			this.label5.Tag = "no_translate";
			// 
			// cmbConfigGsmDnMod1Protocol
			// 
			this.cmbConfigGsmDnMod1Protocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbConfigGsmDnMod1Protocol.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.cmbConfigGsmDnMod1Protocol.FormattingEnabled = true;
			this.cmbConfigGsmDnMod1Protocol.Items.AddRange(new object[] {
            "Basic protocol (compatible mode)",
            "Air+ protocol (enhanced mode)"});
			this.cmbConfigGsmDnMod1Protocol.Location = new System.Drawing.Point(585, 208);
			this.cmbConfigGsmDnMod1Protocol.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.cmbConfigGsmDnMod1Protocol.Name = "cmbConfigGsmDnMod1Protocol";
			this.cmbConfigGsmDnMod1Protocol.Size = new System.Drawing.Size(340, 28);
			this.cmbConfigGsmDnMod1Protocol.TabIndex = 104;
			this.cmbConfigGsmDnMod1Protocol.Tag = "no_translate";
			// 
			// lblConfigGsmDnMod0Name
			// 
			this.lblConfigGsmDnMod0Name.BackColor = System.Drawing.SystemColors.Window;
			this.lblConfigGsmDnMod0Name.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.lblConfigGsmDnMod0Name.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblConfigGsmDnMod0Name.Location = new System.Drawing.Point(185, 26);
			this.lblConfigGsmDnMod0Name.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblConfigGsmDnMod0Name.Name = "lblConfigGsmDnMod0Name";
			this.lblConfigGsmDnMod0Name.Size = new System.Drawing.Size(364, 21);
			this.lblConfigGsmDnMod0Name.TabIndex = 101;
			this.lblConfigGsmDnMod0Name.Text = "Module #1";
			this.lblConfigGsmDnMod0Name.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cmbConfigGsmDnMod1Telegram
			// 
			this.cmbConfigGsmDnMod1Telegram.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbConfigGsmDnMod1Telegram.Font = new System.Drawing.Font("Segoe UI", 11.25F);
			this.cmbConfigGsmDnMod1Telegram.FormattingEnabled = true;
			this.cmbConfigGsmDnMod1Telegram.Items.AddRange(new object[] {
            "Send no acknowledge",
            "Send acknowledge (default)"});
			this.cmbConfigGsmDnMod1Telegram.Location = new System.Drawing.Point(585, 284);
			this.cmbConfigGsmDnMod1Telegram.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
			this.cmbConfigGsmDnMod1Telegram.Name = "cmbConfigGsmDnMod1Telegram";
			this.cmbConfigGsmDnMod1Telegram.Size = new System.Drawing.Size(340, 28);
			this.cmbConfigGsmDnMod1Telegram.TabIndex = 102;
			this.cmbConfigGsmDnMod1Telegram.Tag = "no_translate";
			// 
			// txtConfigGsmDnMod0Serial
			// 
			this.txtConfigGsmDnMod0Serial.BackColor = System.Drawing.SystemColors.Window;
		}
		#endregion
#pragma warning restore IDE1006 // Naming Styles
	}
}
