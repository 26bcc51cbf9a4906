namespace GaldaVio.ConfigPlus
{
	partial class FormNewBattery
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlBox = new System.Windows.Forms.Panel();
			this.lblCurrentUsage = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.chkUpdateDeviceTime = new System.Windows.Forms.CheckBox();
			this.lblDeviceTime = new System.Windows.Forms.Label();
			this.txtOldDate = new System.Windows.Forms.TextBox();
			this.dtNewDate = new System.Windows.Forms.DateTimePicker();
			this.lblBatteryDate = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.udUsage = new System.Windows.Forms.NumericUpDown();
			this.lblUsage = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.udCapacity = new System.Windows.Forms.NumericUpDown();
			this.lblCapacity = new System.Windows.Forms.Label();
			this.trackUsage = new System.Windows.Forms.TrackBar();
			this.picIcon = new System.Windows.Forms.PictureBox();
			this.rdoKeepDate = new System.Windows.Forms.RadioButton();
			this.rdoNewDate = new System.Windows.Forms.RadioButton();
			this.lblBatteryTitle = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnOk = new System.Windows.Forms.Button();
			this.tmrAutoClose = new System.Windows.Forms.Timer(this.components);
			this.pnlBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udUsage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udCapacity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackUsage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(397, 6);
			this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 6);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(105, 27);
			this.btnCancel.TabIndex = 9;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// pnlBox
			// 
			this.pnlBox.BackColor = System.Drawing.SystemColors.Window;
			this.pnlBox.Controls.Add(this.lblCurrentUsage);
			this.pnlBox.Controls.Add(this.label9);
			this.pnlBox.Controls.Add(this.label8);
			this.pnlBox.Controls.Add(this.label7);
			this.pnlBox.Controls.Add(this.label23);
			this.pnlBox.Controls.Add(this.chkUpdateDeviceTime);
			this.pnlBox.Controls.Add(this.lblDeviceTime);
			this.pnlBox.Controls.Add(this.txtOldDate);
			this.pnlBox.Controls.Add(this.dtNewDate);
			this.pnlBox.Controls.Add(this.lblBatteryDate);
			this.pnlBox.Controls.Add(this.label4);
			this.pnlBox.Controls.Add(this.udUsage);
			this.pnlBox.Controls.Add(this.lblUsage);
			this.pnlBox.Controls.Add(this.label2);
			this.pnlBox.Controls.Add(this.udCapacity);
			this.pnlBox.Controls.Add(this.lblCapacity);
			this.pnlBox.Controls.Add(this.trackUsage);
			this.pnlBox.Controls.Add(this.picIcon);
			this.pnlBox.Controls.Add(this.rdoKeepDate);
			this.pnlBox.Controls.Add(this.rdoNewDate);
			this.pnlBox.Controls.Add(this.lblBatteryTitle);
			this.pnlBox.Controls.Add(this.panel1);
			this.pnlBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBox.Location = new System.Drawing.Point(0, 0);
			this.pnlBox.Name = "pnlBox";
			this.pnlBox.Size = new System.Drawing.Size(516, 295);
			this.pnlBox.TabIndex = 6;
			this.pnlBox.Tag = "no_translate";
			// 
			// lblCurrentUsage
			// 
			this.lblCurrentUsage.BackColor = System.Drawing.SystemColors.Window;
			this.lblCurrentUsage.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblCurrentUsage.Location = new System.Drawing.Point(194, 118);
			this.lblCurrentUsage.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblCurrentUsage.Name = "lblCurrentUsage";
			this.lblCurrentUsage.Size = new System.Drawing.Size(296, 21);
			this.lblCurrentUsage.TabIndex = 86;
			this.lblCurrentUsage.Tag = "no_translate";
			this.lblCurrentUsage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label9
			// 
			this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.label9.BackColor = System.Drawing.SystemColors.ScrollBar;
			this.label9.Location = new System.Drawing.Point(64, 28);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(438, 1);
			this.label9.TabIndex = 84;
			// 
			// label8
			// 
			this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.label8.BackColor = System.Drawing.SystemColors.ScrollBar;
			this.label8.Location = new System.Drawing.Point(89, 216);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(413, 1);
			this.label8.TabIndex = 83;
			// 
			// label7
			// 
			this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.label7.BackColor = System.Drawing.SystemColors.ScrollBar;
			this.label7.Location = new System.Drawing.Point(89, 143);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(413, 1);
			this.label7.TabIndex = 82;
			// 
			// label23
			// 
			this.label23.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.label23.BackColor = System.Drawing.SystemColors.ScrollBar;
			this.label23.Location = new System.Drawing.Point(89, 69);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(413, 1);
			this.label23.TabIndex = 81;
			// 
			// chkUpdateDeviceTime
			// 
			this.chkUpdateDeviceTime.Location = new System.Drawing.Point(197, 224);
			this.chkUpdateDeviceTime.Name = "chkUpdateDeviceTime";
			this.chkUpdateDeviceTime.Size = new System.Drawing.Size(305, 20);
			this.chkUpdateDeviceTime.TabIndex = 7;
			this.chkUpdateDeviceTime.Text = "Sync device time with computer";
			this.chkUpdateDeviceTime.UseVisualStyleBackColor = true;
			this.chkUpdateDeviceTime.CheckedChanged += new System.EventHandler(this.chkUpdateDeviceTime_CheckedChanged);
			// 
			// lblDeviceTime
			// 
			this.lblDeviceTime.BackColor = System.Drawing.SystemColors.Window;
			this.lblDeviceTime.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblDeviceTime.Location = new System.Drawing.Point(12, 223);
			this.lblDeviceTime.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblDeviceTime.Name = "lblDeviceTime";
			this.lblDeviceTime.Size = new System.Drawing.Size(163, 21);
			this.lblDeviceTime.TabIndex = 80;
			this.lblDeviceTime.Text = "Device time:";
			this.lblDeviceTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtOldDate
			// 
			this.txtOldDate.Location = new System.Drawing.Point(385, 148);
			this.txtOldDate.Name = "txtOldDate";
			this.txtOldDate.ReadOnly = true;
			this.txtOldDate.Size = new System.Drawing.Size(105, 25);
			this.txtOldDate.TabIndex = 4;
			this.txtOldDate.Tag = "no_translate";
			// 
			// dtNewDate
			// 
			this.dtNewDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtNewDate.Location = new System.Drawing.Point(385, 182);
			this.dtNewDate.Name = "dtNewDate";
			this.dtNewDate.Size = new System.Drawing.Size(105, 25);
			this.dtNewDate.TabIndex = 6;
			this.dtNewDate.Tag = "no_translate";
			// 
			// lblBatteryDate
			// 
			this.lblBatteryDate.BackColor = System.Drawing.SystemColors.Window;
			this.lblBatteryDate.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblBatteryDate.Location = new System.Drawing.Point(15, 149);
			this.lblBatteryDate.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblBatteryDate.Name = "lblBatteryDate";
			this.lblBatteryDate.Size = new System.Drawing.Size(160, 58);
			this.lblBatteryDate.TabIndex = 75;
			this.lblBatteryDate.Text = "Battery date:";
			this.lblBatteryDate.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.SystemColors.Window;
			this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label4.Location = new System.Drawing.Point(470, 75);
			this.label4.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(37, 21);
			this.label4.TabIndex = 74;
			this.label4.Tag = "no_translate";
			this.label4.Text = "%";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// udUsage
			// 
			this.udUsage.Location = new System.Drawing.Point(407, 75);
			this.udUsage.Maximum = new decimal(new int[] {
			200,
			0,
			0,
			0});
			this.udUsage.Name = "udUsage";
			this.udUsage.Size = new System.Drawing.Size(57, 25);
			this.udUsage.TabIndex = 2;
			this.udUsage.Tag = "no_translate";
			this.udUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.udUsage.ThousandsSeparator = true;
			this.udUsage.ValueChanged += new System.EventHandler(this.udUsage_ValueChanged);
			// 
			// lblUsage
			// 
			this.lblUsage.BackColor = System.Drawing.SystemColors.Window;
			this.lblUsage.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblUsage.Location = new System.Drawing.Point(18, 74);
			this.lblUsage.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblUsage.Name = "lblUsage";
			this.lblUsage.Size = new System.Drawing.Size(157, 65);
			this.lblUsage.TabIndex = 72;
			this.lblUsage.Text = "Usage:";
			this.lblUsage.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.SystemColors.Window;
			this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label2.Location = new System.Drawing.Point(307, 39);
			this.label2.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(65, 21);
			this.label2.TabIndex = 71;
			this.label2.Tag = "no_translate";
			this.label2.Text = "[mAh]";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// udCapacity
			// 
			this.udCapacity.Location = new System.Drawing.Point(197, 39);
			this.udCapacity.Maximum = new decimal(new int[] {
			999999,
			0,
			0,
			0});
			this.udCapacity.Name = "udCapacity";
			this.udCapacity.Size = new System.Drawing.Size(100, 25);
			this.udCapacity.TabIndex = 0;
			this.udCapacity.Tag = "no_translate";
			this.udCapacity.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.udCapacity.ThousandsSeparator = true;
			this.udCapacity.Value = new decimal(new int[] {
			2000,
			0,
			0,
			0});
			// 
			// lblCapacity
			// 
			this.lblCapacity.BackColor = System.Drawing.SystemColors.Window;
			this.lblCapacity.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblCapacity.Location = new System.Drawing.Point(69, 39);
			this.lblCapacity.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblCapacity.Name = "lblCapacity";
			this.lblCapacity.Size = new System.Drawing.Size(106, 21);
			this.lblCapacity.TabIndex = 67;
			this.lblCapacity.Text = "Capacity:";
			this.lblCapacity.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// trackUsage
			// 
			this.trackUsage.LargeChange = 10;
			this.trackUsage.Location = new System.Drawing.Point(193, 75);
			this.trackUsage.Maximum = 100;
			this.trackUsage.Name = "trackUsage";
			this.trackUsage.Size = new System.Drawing.Size(167, 45);
			this.trackUsage.SmallChange = 5;
			this.trackUsage.TabIndex = 1;
			this.trackUsage.TickFrequency = 10;
			this.trackUsage.Scroll += new System.EventHandler(this.trackUsage_Scroll);
			// 
			// picIcon
			// 
			this.picIcon.BackColor = System.Drawing.SystemColors.Window;
			this.picIcon.Image = global::GaldaVio.ConfigPlus.Properties.Resources.new_battery_48px;
			this.picIcon.Location = new System.Drawing.Point(7, 9);
			this.picIcon.Name = "picIcon";
			this.picIcon.Size = new System.Drawing.Size(48, 48);
			this.picIcon.TabIndex = 6;
			this.picIcon.TabStop = false;
			// 
			// rdoKeepDate
			// 
			this.rdoKeepDate.Location = new System.Drawing.Point(197, 147);
			this.rdoKeepDate.Name = "rdoKeepDate";
			this.rdoKeepDate.Size = new System.Drawing.Size(293, 28);
			this.rdoKeepDate.TabIndex = 3;
			this.rdoKeepDate.Text = "Keep old date:";
			this.rdoKeepDate.UseVisualStyleBackColor = true;
			this.rdoKeepDate.CheckedChanged += new System.EventHandler(this.rdoKeepDate_CheckedChanged);
			// 
			// rdoNewDate
			// 
			this.rdoNewDate.Checked = true;
			this.rdoNewDate.Location = new System.Drawing.Point(197, 181);
			this.rdoNewDate.Name = "rdoNewDate";
			this.rdoNewDate.Size = new System.Drawing.Size(293, 28);
			this.rdoNewDate.TabIndex = 5;
			this.rdoNewDate.TabStop = true;
			this.rdoNewDate.Text = "Set new date:";
			this.rdoNewDate.UseVisualStyleBackColor = true;
			this.rdoNewDate.CheckedChanged += new System.EventHandler(this.rdoKeepDate_CheckedChanged);
			// 
			// lblBatteryTitle
			// 
			this.lblBatteryTitle.BackColor = System.Drawing.Color.Transparent;
			this.lblBatteryTitle.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblBatteryTitle.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblBatteryTitle.Location = new System.Drawing.Point(69, 9);
			this.lblBatteryTitle.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
			this.lblBatteryTitle.Name = "lblBatteryTitle";
			this.lblBatteryTitle.Size = new System.Drawing.Size(390, 21);
			this.lblBatteryTitle.TabIndex = 69;
			this.lblBatteryTitle.Text = "Please specify new battery parameters:";
			this.lblBatteryTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.btnOk);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 256);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(516, 39);
			this.panel1.TabIndex = 85;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnOk.Location = new System.Drawing.Point(286, 6);
			this.btnOk.Margin = new System.Windows.Forms.Padding(3, 3, 3, 6);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(105, 27);
			this.btnOk.TabIndex = 8;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// tmrAutoClose
			// 
			this.tmrAutoClose.Interval = 200;
			// 
			// FormNewBattery
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(516, 295);
			this.ControlBox = false;
			this.Controls.Add(this.pnlBox);
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("Segoe UI", 9.75F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FormNewBattery";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Tag = "no_translate";
			this.Text = "FormProgress";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormNewBattery_FormClosing);
			this.Load += new System.EventHandler(this.FormNewBattery_Load);
			this.pnlBox.ResumeLayout(false);
			this.pnlBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.udUsage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udCapacity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackUsage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Panel pnlBox;
		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.Timer tmrAutoClose;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.TrackBar trackUsage;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown udCapacity;
		private System.Windows.Forms.Label lblBatteryTitle;
		private System.Windows.Forms.Label lblCapacity;
		private System.Windows.Forms.Label lblUsage;
		private System.Windows.Forms.TextBox txtOldDate;
		private System.Windows.Forms.DateTimePicker dtNewDate;
		private System.Windows.Forms.Label lblBatteryDate;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown udUsage;
		private System.Windows.Forms.RadioButton rdoKeepDate;
		private System.Windows.Forms.RadioButton rdoNewDate;
		private System.Windows.Forms.CheckBox chkUpdateDeviceTime;
		private System.Windows.Forms.Label lblDeviceTime;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label lblCurrentUsage;
	}
}
