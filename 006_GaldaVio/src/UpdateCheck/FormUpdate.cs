/*
 * Update notice dialog laid out entirely in InitializeComponent, with current and latest version
 * labels, a changelog browser and five buttons. Each button closes the dialog with its own
 * DialogResult, so a ShowDialog call returns which one was pressed: Yes, No, Retry, Ignore or
 * Cancel.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio.UpdateCheck
{
    internal class FormUpdate : Form
    {
        internal FormUpdate()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private IContainer components;
        internal Label lblUpdateCheckResult;
        internal Label Label2;
        internal Label Label3;
        internal Label lblNewVersion;
        internal Label lblCurrentVersion;
        /// <summary>
        /// Both update channel labels start hidden.
        /// </summary>
        internal Label lblUpdateChannelDesc;
        internal Label lblUpdateChannel;
        internal WebBrowser webChangeLog;
        internal Button btnDownloadInstall;
        internal Button btnDownload;
        internal Button btnRemindLater;
        internal Button btnSkipThisVersion;
        internal Button btnViewChangeLog;
        internal PictureBox picProgramLogo;

        private void InitializeComponent()
        {
            var componentResourceManager = new ComponentResourceManager(typeof(FormUpdate));
            btnDownloadInstall = new Button();
            webChangeLog = new WebBrowser();
            lblUpdateCheckResult = new Label();
            Label2 = new Label();
            Label3 = new Label();
            lblNewVersion = new Label();
            lblCurrentVersion = new Label();
            btnDownload = new Button();
            btnRemindLater = new Button();
            btnSkipThisVersion = new Button();
            btnViewChangeLog = new Button();
            picProgramLogo = new PictureBox();
            lblUpdateChannelDesc = new Label();
            lblUpdateChannel = new Label();
            ((ISupportInitialize)picProgramLogo).BeginInit();
            SuspendLayout();
            // 
            // btnDownloadInstall
            // 
            btnDownloadInstall.DialogResult = DialogResult.Yes;
            btnDownloadInstall.Location = new System.Drawing.Point(12, 135);
            btnDownloadInstall.Name = "btnDownloadInstall";
            btnDownloadInstall.Size = new System.Drawing.Size(173, 25);
            btnDownloadInstall.TabIndex = 0;
            btnDownloadInstall.Text = "Download and install";
            btnDownloadInstall.UseVisualStyleBackColor = true;
            // 
            // webChangeLog
            // 
            webChangeLog.AllowWebBrowserDrop = false;
            webChangeLog.IsWebBrowserContextMenuEnabled = false;
            webChangeLog.Location = new System.Drawing.Point(12, 166);
            webChangeLog.MinimumSize = new System.Drawing.Size(20, 20);
            webChangeLog.Name = "webChangeLog";
            webChangeLog.ScriptErrorsSuppressed = true;
            webChangeLog.Size = new System.Drawing.Size(577, 261);
            webChangeLog.TabIndex = 2;
            webChangeLog.WebBrowserShortcutsEnabled = false;
            // 
            // lblUpdateCheckResult
            // 
            lblUpdateCheckResult.Font = new System.Drawing.Font("Tahoma", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblUpdateCheckResult.Location = new System.Drawing.Point(9, 9);
            lblUpdateCheckResult.Name = "lblUpdateCheckResult";
            lblUpdateCheckResult.Size = new System.Drawing.Size(580, 36);
            lblUpdateCheckResult.TabIndex = 30;
            lblUpdateCheckResult.Text = "lblUpdateCheckResult";
            // 
            // Label2
            // 
            Label2.Font = new System.Drawing.Font("Tahoma", 8.25f);
            Label2.Location = new System.Drawing.Point(12, 75);
            Label2.Margin = new Padding(3);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(173, 13);
            Label2.TabIndex = 38;
            Label2.Text = "The latest version is:";
            Label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // Label3
            // 
            Label3.Font = new System.Drawing.Font("Tahoma", 8.25f);
            Label3.Location = new System.Drawing.Point(12, 56);
            Label3.Margin = new Padding(3);
            Label3.Name = "Label3";
            Label3.Size = new System.Drawing.Size(173, 13);
            Label3.TabIndex = 37;
            Label3.Text = "Your current version is:";
            Label3.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblNewVersion
            // 
            lblNewVersion.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblNewVersion.Location = new System.Drawing.Point(191, 75);
            lblNewVersion.Margin = new Padding(3);
            lblNewVersion.Name = "lblNewVersion";
            lblNewVersion.Size = new System.Drawing.Size(115, 13);
            lblNewVersion.TabIndex = 36;
            lblNewVersion.Text = "not available";
            lblNewVersion.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblCurrentVersion
            // 
            lblCurrentVersion.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblCurrentVersion.Location = new System.Drawing.Point(191, 56);
            lblCurrentVersion.Margin = new Padding(3);
            lblCurrentVersion.Name = "lblCurrentVersion";
            lblCurrentVersion.Size = new System.Drawing.Size(115, 13);
            lblCurrentVersion.TabIndex = 35;
            lblCurrentVersion.Text = "not available";
            lblCurrentVersion.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnDownload
            // 
            btnDownload.DialogResult = DialogResult.No;
            btnDownload.Location = new System.Drawing.Point(194, 135);
            btnDownload.Name = "btnDownload";
            btnDownload.Size = new System.Drawing.Size(173, 25);
            btnDownload.TabIndex = 1;
            btnDownload.Text = "Download only";
            btnDownload.UseVisualStyleBackColor = true;
            // 
            // btnRemindLater
            // 
            btnRemindLater.DialogResult = DialogResult.Cancel;
            btnRemindLater.Location = new System.Drawing.Point(416, 438);
            btnRemindLater.Name = "btnRemindLater";
            btnRemindLater.Size = new System.Drawing.Size(173, 25);
            btnRemindLater.TabIndex = 5;
            btnRemindLater.Text = "Remind me later";
            btnRemindLater.UseVisualStyleBackColor = true;
            // 
            // btnSkipThisVersion
            // 
            btnSkipThisVersion.DialogResult = DialogResult.Retry;
            btnSkipThisVersion.Location = new System.Drawing.Point(237, 438);
            btnSkipThisVersion.Name = "btnSkipThisVersion";
            btnSkipThisVersion.Size = new System.Drawing.Size(173, 25);
            btnSkipThisVersion.TabIndex = 4;
            btnSkipThisVersion.Text = "Skip this version";
            btnSkipThisVersion.UseVisualStyleBackColor = true;
            // 
            // btnViewChangeLog
            // 
            btnViewChangeLog.DialogResult = DialogResult.Ignore;
            btnViewChangeLog.Location = new System.Drawing.Point(58, 438);
            btnViewChangeLog.Name = "btnViewChangeLog";
            btnViewChangeLog.Size = new System.Drawing.Size(173, 25);
            btnViewChangeLog.TabIndex = 3;
            btnViewChangeLog.Text = "View changelog";
            btnViewChangeLog.UseVisualStyleBackColor = true;
            // 
            // picProgramLogo
            // 
            picProgramLogo.Image = (Image)componentResourceManager.GetObject("picProgramLogo.Image");
            picProgramLogo.Location = new System.Drawing.Point(437, 7);
            picProgramLogo.Name = "picProgramLogo";
            picProgramLogo.Size = new System.Drawing.Size(152, 152);
            picProgramLogo.SizeMode = PictureBoxSizeMode.Zoom;
            picProgramLogo.TabIndex = 43;
            picProgramLogo.TabStop = false;
            // 
            // lblUpdateChannelDesc
            // 
            lblUpdateChannelDesc.Font = new System.Drawing.Font("Tahoma", 8.25f);
            lblUpdateChannelDesc.Location = new System.Drawing.Point(12, 94);
            lblUpdateChannelDesc.Margin = new Padding(3);
            lblUpdateChannelDesc.Name = "lblUpdateChannelDesc";
            lblUpdateChannelDesc.Size = new System.Drawing.Size(173, 13);
            lblUpdateChannelDesc.TabIndex = 45;
            lblUpdateChannelDesc.Text = "Your update channel:";
            lblUpdateChannelDesc.TextAlign = ContentAlignment.MiddleRight;
            lblUpdateChannelDesc.Visible = false;
            // 
            // lblUpdateChannel
            // 
            lblUpdateChannel.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblUpdateChannel.Location = new System.Drawing.Point(191, 94);
            lblUpdateChannel.Margin = new Padding(3);
            lblUpdateChannel.Name = "lblUpdateChannel";
            lblUpdateChannel.Size = new System.Drawing.Size(115, 13);
            lblUpdateChannel.TabIndex = 44;
            lblUpdateChannel.Text = "not available";
            lblUpdateChannel.TextAlign = ContentAlignment.MiddleLeft;
            lblUpdateChannel.Visible = false;
            // 
            // FormUpdate
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(601, 473);
            Controls.Add(lblUpdateChannelDesc);
            Controls.Add(lblUpdateChannel);
            Controls.Add(picProgramLogo);
            Controls.Add(btnViewChangeLog);
            Controls.Add(btnSkipThisVersion);
            Controls.Add(btnRemindLater);
            Controls.Add(btnDownload);
            Controls.Add(Label2);
            Controls.Add(Label3);
            Controls.Add(lblNewVersion);
            Controls.Add(lblCurrentVersion);
            Controls.Add(lblUpdateCheckResult);
            Controls.Add(webChangeLog);
            Controls.Add(btnDownloadInstall);
            Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormUpdate";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "#";
            ((ISupportInitialize)picProgramLogo).EndInit();
            ResumeLayout(false);
        }
    }
}
