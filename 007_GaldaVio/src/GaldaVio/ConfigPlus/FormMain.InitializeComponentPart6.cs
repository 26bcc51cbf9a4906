/*
 * Sets layout, images and event handlers for the card-read toolbar and the firmware, clock,
 * punch-view and backup-memory panels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Ionic.Zip;
using GaldaVio.Communication;
using YAXLib;



namespace GaldaVio.ConfigPlus {
    public partial class FormMain : Form {
        /// <summary>
        /// Every control it touches must already be constructed, because it configures fields
        /// without creating them.
        /// </summary>
        private void InitializeComponentPart6() {
            this.toolBarConfigReadCards.GripStyle = ToolStripGripStyle.Hidden;
            this.toolBarConfigReadCards.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolBarConfigReadCards.Items.AddRange(new ToolStripItem[] {
            this.toolStripLabel9,
            this.btnConfigReadAllowDuplicates,
            this.btnConfigReadAllowDuplicatesSpacer,
            this.btnConfigReadAllowSubSeconds,
            this.btnConfigReadAllowSubSecondsSpacer,
            this.btnConfigReadCardsReRead,
            this.btnConfigReadCardsReReadSpacer,
            this.btnConfigReadCardsClearBackup,
            this.btnConfigReadCardsClearBackupSpacer,
            this.btnConfigReadCardsClear,
            this.btnConfigReadCardsClearSpacer,
            this.btnConfigReadCardsExport,
            this.toolStripLabel10,
            this.btnConfigReadCardsPrint,
            this.toolStripLabel15,
            this.btnConfigReadCardsDetailPanel});
            this.toolBarConfigReadCards.Location = new System.Drawing.Point(0, 0);
            this.toolBarConfigReadCards.Name = "toolBarConfigReadCards";
            this.toolBarConfigReadCards.RenderMode = ToolStripRenderMode.System;
            this.toolBarConfigReadCards.Size = new System.Drawing.Size(1049, 58);
            this.toolBarConfigReadCards.TabIndex = 1;
            this.toolBarConfigReadCards.Tag = "no_translate";
            // 
            // toolStripLabel9
            // 
            this.toolStripLabel9.AutoSize = false;
            this.toolStripLabel9.Name = "toolStripLabel9";
            this.toolStripLabel9.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel9.Tag = "no_translate";
            // 
            // btnConfigReadAllowDuplicates
            // 
            this.btnConfigReadAllowDuplicates.AutoSize = false;
            this.btnConfigReadAllowDuplicates.BackColor = System.Drawing.SystemColors.Window;
            this.btnConfigReadAllowDuplicates.CheckOnClick = true;
            this.btnConfigReadAllowDuplicates.Image = global::GaldaVio.ConfigPlus.Properties.Resources.card_duplicates0_32px;
            this.btnConfigReadAllowDuplicates.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigReadAllowDuplicates.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigReadAllowDuplicates.Name = "btnConfigReadAllowDuplicates";
            this.btnConfigReadAllowDuplicates.Size = new System.Drawing.Size(100, 55);
            this.btnConfigReadAllowDuplicates.Text = "Duplicates";
            this.btnConfigReadAllowDuplicates.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnConfigReadAllowDuplicates.ToolTipText = "Check for firmware updates on the internet";
            this.btnConfigReadAllowDuplicates.CheckedChanged += new EventHandler(this.chkCardReadAllowDuplicates_CheckedChanged);
            // 
            // btnConfigReadAllowDuplicatesSpacer
            // 
            this.btnConfigReadAllowDuplicatesSpacer.AutoSize = false;
            this.btnConfigReadAllowDuplicatesSpacer.Name = "btnConfigReadAllowDuplicatesSpacer";
            this.btnConfigReadAllowDuplicatesSpacer.Size = new System.Drawing.Size(6, 47);
            this.btnConfigReadAllowDuplicatesSpacer.Tag = "no_translate";
            // 
            // btnConfigReadAllowSubSeconds
            // 
            this.btnConfigReadAllowSubSeconds.AutoSize = false;
            this.btnConfigReadAllowSubSeconds.BackColor = System.Drawing.SystemColors.Window;
            this.btnConfigReadAllowSubSeconds.CheckOnClick = true;
            this.btnConfigReadAllowSubSeconds.Image = global::GaldaVio.ConfigPlus.Properties.Resources.stopwatch0_32px;
            this.btnConfigReadAllowSubSeconds.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigReadAllowSubSeconds.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigReadAllowSubSeconds.Name = "btnConfigReadAllowSubSeconds";
            this.btnConfigReadAllowSubSeconds.Size = new System.Drawing.Size(100, 55);
            this.btnConfigReadAllowSubSeconds.Text = "SIAC subsec.";
            this.btnConfigReadAllowSubSeconds.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnConfigReadAllowSubSeconds.ToolTipText = "Read SIAC sub seconds from memory (where available)";
            this.btnConfigReadAllowSubSeconds.CheckedChanged += new EventHandler(this.btnConfigReadAllowSubSeconds_CheckedChanged);
            // 
            // btnConfigReadAllowSubSecondsSpacer
            // 
            this.btnConfigReadAllowSubSecondsSpacer.AutoSize = false;
            this.btnConfigReadAllowSubSecondsSpacer.Name = "btnConfigReadAllowSubSecondsSpacer";
            this.btnConfigReadAllowSubSecondsSpacer.Size = new System.Drawing.Size(6, 47);
            this.btnConfigReadAllowSubSecondsSpacer.Tag = "no_translate";
            // 
            // btnConfigReadCardsReRead
            // 
            this.btnConfigReadCardsReRead.AutoSize = false;
            this.btnConfigReadCardsReRead.Image = global::GaldaVio.ConfigPlus.Properties.Resources.read_backup_32px;
            this.btnConfigReadCardsReRead.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigReadCardsReRead.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigReadCardsReRead.Name = "btnConfigReadCardsReRead";
            this.btnConfigReadCardsReRead.Size = new System.Drawing.Size(100, 55);
            this.btnConfigReadCardsReRead.Text = "Re-read";
            this.btnConfigReadCardsReRead.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnConfigReadCardsReRead.ToolTipText = "Re-read backup";
            this.btnConfigReadCardsReRead.Click += new EventHandler(this.btnConfigReadCardsReRead_Click);
            // 
            // btnConfigReadCardsReReadSpacer
            // 
            this.btnConfigReadCardsReReadSpacer.AutoSize = false;
            this.btnConfigReadCardsReReadSpacer.Name = "btnConfigReadCardsReReadSpacer";
            this.btnConfigReadCardsReReadSpacer.Size = new System.Drawing.Size(6, 47);
            this.btnConfigReadCardsReReadSpacer.Tag = "no_translate";
            // 
            // btnConfigReadCardsClearBackup
            // 
            this.btnConfigReadCardsClearBackup.AutoSize = false;
            this.btnConfigReadCardsClearBackup.Image = global::GaldaVio.ConfigPlus.Properties.Resources.clear_memory_32px;
            this.btnConfigReadCardsClearBackup.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigReadCardsClearBackup.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigReadCardsClearBackup.Name = "btnConfigReadCardsClearBackup";
            this.btnConfigReadCardsClearBackup.Size = new System.Drawing.Size(100, 55);
            this.btnConfigReadCardsClearBackup.Text = "Clear backup";
            this.btnConfigReadCardsClearBackup.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnConfigReadCardsClearBackup.Click += new EventHandler(this.mnuClearBackupMemory_Click);
            // 
            // btnConfigReadCardsClearBackupSpacer
            // 
            this.btnConfigReadCardsClearBackupSpacer.AutoSize = false;
            this.btnConfigReadCardsClearBackupSpacer.Name = "btnConfigReadCardsClearBackupSpacer";
            this.btnConfigReadCardsClearBackupSpacer.Size = new System.Drawing.Size(6, 47);
            this.btnConfigReadCardsClearBackupSpacer.Tag = "no_translate";
            // 
            // btnConfigReadCardsClear
            // 
            this.btnConfigReadCardsClear.AutoSize = false;
            this.btnConfigReadCardsClear.BackColor = System.Drawing.SystemColors.Window;
            this.btnConfigReadCardsClear.Image = global::GaldaVio.ConfigPlus.Properties.Resources.clear_32px;
            this.btnConfigReadCardsClear.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigReadCardsClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigReadCardsClear.Name = "btnConfigReadCardsClear";
            this.btnConfigReadCardsClear.Size = new System.Drawing.Size(100, 55);
            this.btnConfigReadCardsClear.Text = "Clear list";
            this.btnConfigReadCardsClear.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnConfigReadCardsClear.ToolTipText = "Empty list";
            this.btnConfigReadCardsClear.Click += new EventHandler(this.btnConfigReadCardsClear_Click);
            // 
            // btnConfigReadCardsClearSpacer
            // 
            this.btnConfigReadCardsClearSpacer.AutoSize = false;
            this.btnConfigReadCardsClearSpacer.Name = "btnConfigReadCardsClearSpacer";
            this.btnConfigReadCardsClearSpacer.Size = new System.Drawing.Size(6, 47);
            this.btnConfigReadCardsClearSpacer.Tag = "no_translate";
            // 
            // btnConfigReadCardsExport
            // 
            this.btnConfigReadCardsExport.AutoSize = false;
            this.btnConfigReadCardsExport.DropDownItems.AddRange(new ToolStripItem[] {
            this.mnuConfigCardReadExportCurrentView,
            this.mnuConfigCardReadExportFullList,
            this.toolStripSeparator13,
            this.mnuConfigCardReadExportCurrentRaw});
            this.btnConfigReadCardsExport.Image = global::GaldaVio.ConfigPlus.Properties.Resources.export_32px;
            this.btnConfigReadCardsExport.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigReadCardsExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigReadCardsExport.Name = "btnConfigReadCardsExport";
            this.btnConfigReadCardsExport.Size = new System.Drawing.Size(100, 55);
            this.btnConfigReadCardsExport.Text = "Export...";
            this.btnConfigReadCardsExport.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // mnuConfigCardReadExportCurrentView
            // 
            this.mnuConfigCardReadExportCurrentView.Name = "mnuConfigCardReadExportCurrentView";
            this.mnuConfigCardReadExportCurrentView.Size = new System.Drawing.Size(254, 22);
            this.mnuConfigCardReadExportCurrentView.Text = "Export current view...";
            this.mnuConfigCardReadExportCurrentView.Click += new EventHandler(this.mnuConfigReadCardsExport_Click);
            // 
            // mnuConfigCardReadExportFullList
            // 
            this.mnuConfigCardReadExportFullList.Name = "mnuConfigCardReadExportFullList";
            this.mnuConfigCardReadExportFullList.Size = new System.Drawing.Size(254, 22);
            this.mnuConfigCardReadExportFullList.Text = "Export full detail list...";
            this.mnuConfigCardReadExportFullList.Click += new EventHandler(this.mnuConfigCardReadExportFullList_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(251, 6);
            // 
            // mnuConfigCardReadExportCurrentRaw
            // 
            this.mnuConfigCardReadExportCurrentRaw.Name = "mnuConfigCardReadExportCurrentRaw";
            this.mnuConfigCardReadExportCurrentRaw.Size = new System.Drawing.Size(254, 22);
            this.mnuConfigCardReadExportCurrentRaw.Text = "Export current card raw memory...";
            this.mnuConfigCardReadExportCurrentRaw.Click += new EventHandler(this.mnuConfigCardReadExportCurrentRaw_Click);
            // 
            // toolStripLabel10
            // 
            this.toolStripLabel10.AutoSize = false;
            this.toolStripLabel10.Name = "toolStripLabel10";
            this.toolStripLabel10.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel10.Tag = "no_translate";
            // 
            // btnConfigReadCardsPrint
            // 
            this.btnConfigReadCardsPrint.AutoSize = false;
            this.btnConfigReadCardsPrint.DropDownItems.AddRange(new ToolStripItem[] {
            this.mnuConfigCardReadPrintList,
            this.mnuConfigCardReadPrintDetails});
            this.btnConfigReadCardsPrint.Image = global::GaldaVio.ConfigPlus.Properties.Resources.print_32px;
            this.btnConfigReadCardsPrint.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigReadCardsPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigReadCardsPrint.Name = "btnConfigReadCardsPrint";
            this.btnConfigReadCardsPrint.Size = new System.Drawing.Size(100, 55);
            this.btnConfigReadCardsPrint.Text = "Print...";
            this.btnConfigReadCardsPrint.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // mnuConfigCardReadPrintList
            // 
            this.mnuConfigCardReadPrintList.Name = "mnuConfigCardReadPrintList";
            this.mnuConfigCardReadPrintList.Size = new System.Drawing.Size(212, 22);
            this.mnuConfigCardReadPrintList.Text = "Print card list...";
            this.mnuConfigCardReadPrintList.Click += new EventHandler(this.mnuConfigCardReadPrintList_Click);
            // 
            // mnuConfigCardReadPrintDetails
            // 
            this.mnuConfigCardReadPrintDetails.Name = "mnuConfigCardReadPrintDetails";
            this.mnuConfigCardReadPrintDetails.Size = new System.Drawing.Size(212, 22);
            this.mnuConfigCardReadPrintDetails.Text = "Print current card details...";
            this.mnuConfigCardReadPrintDetails.Click += new EventHandler(this.mnuConfigCardReadPrintDetails_Click);
            // 
            // toolStripLabel15
            // 
            this.toolStripLabel15.AutoSize = false;
            this.toolStripLabel15.Name = "toolStripLabel15";
            this.toolStripLabel15.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel15.Tag = "no_translate";
            // 
            // btnConfigReadCardsDetailPanel
            // 
            this.btnConfigReadCardsDetailPanel.Alignment = ToolStripItemAlignment.Right;
            this.btnConfigReadCardsDetailPanel.AutoSize = false;
            this.btnConfigReadCardsDetailPanel.BackColor = System.Drawing.SystemColors.Window;
            this.btnConfigReadCardsDetailPanel.Checked = true;
            this.btnConfigReadCardsDetailPanel.CheckOnClick = true;
            this.btnConfigReadCardsDetailPanel.CheckState = CheckState.Checked;
            this.btnConfigReadCardsDetailPanel.Image = global::GaldaVio.ConfigPlus.Properties.Resources.card_detail_panel_32px;
            this.btnConfigReadCardsDetailPanel.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigReadCardsDetailPanel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigReadCardsDetailPanel.Name = "btnConfigReadCardsDetailPanel";
            this.btnConfigReadCardsDetailPanel.Size = new System.Drawing.Size(100, 55);
            this.btnConfigReadCardsDetailPanel.Text = "Detail panel";
            this.btnConfigReadCardsDetailPanel.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnConfigReadCardsDetailPanel.ToolTipText = "Show/hide card detail panel";
            this.btnConfigReadCardsDetailPanel.CheckStateChanged += new EventHandler(this.btnConfigReadCardsDetailPanel_CheckStateChanged);
            // 
            // pnlConfigFirmware
            // 
            this.pnlConfigFirmware.BackColor = System.Drawing.SystemColors.Window;
            this.pnlConfigFirmware.Controls.Add(this.pnlConfigFirmwareTop);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareSelectVersion);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareAvailability);
            this.pnlConfigFirmware.Controls.Add(this.lnkLblFirmwareDownload);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareAvail);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareRemoteDate);
            this.pnlConfigFirmware.Controls.Add(this.lnkLblFirmwareShowReleaseNotes);
            this.pnlConfigFirmware.Controls.Add(this.lnkLblFirmwareCheckUpdate);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareRemoteVersion);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareCurrentVersion);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareTitle);
            this.pnlConfigFirmware.Controls.Add(this.cmbFirmwareInstallVersion);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareReleased);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareLatestAvail);
            this.pnlConfigFirmware.Controls.Add(this.lblFirmwareCurrent);
            this.pnlConfigFirmware.Controls.Add(this.pnlFirmwareInstallFromDirectory);
            this.pnlConfigFirmware.Dock = DockStyle.Fill;
            this.pnlConfigFirmware.Location = new Point(0, 61);
            this.pnlConfigFirmware.Name = "pnlConfigFirmware";
            this.pnlConfigFirmware.Size = new Size(1049, 628);
            this.pnlConfigFirmware.TabIndex = 60;
            this.pnlConfigFirmware.Visible = false;
            // 
            // pnlConfigFirmwareTop
            // 
            this.pnlConfigFirmwareTop.BackColor = System.Drawing.SystemColors.Window;
            this.pnlConfigFirmwareTop.Controls.Add(this.toolBarConfigFirmware);
            this.pnlConfigFirmwareTop.Dock = DockStyle.Top;
            this.pnlConfigFirmwareTop.Location = new Point(0, 0);
            this.pnlConfigFirmwareTop.Margin = new Padding(0);
            this.pnlConfigFirmwareTop.Name = "pnlConfigFirmwareTop";
            this.pnlConfigFirmwareTop.Padding = new Padding(0, 2, 0, 0);
            this.pnlConfigFirmwareTop.Size = new Size(1049, 62);
            this.pnlConfigFirmwareTop.TabIndex = 85;
            // 
            // toolBarConfigFirmware
            // 
            this.toolBarConfigFirmware.BackColor = System.Drawing.SystemColors.Window;
            this.toolBarConfigFirmware.Dock = DockStyle.Fill;
            this.toolBarConfigFirmware.GripStyle = ToolStripGripStyle.Hidden;
            this.toolBarConfigFirmware.ImageScalingSize = new Size(20, 20);
            this.toolBarConfigFirmware.Items.AddRange(new ToolStripItem[] {
            this.toolStripLabel29,
            this.btnConfigFirmwareCheckUpdate,
            this.toolStripLabel27,
            this.btnConfigFirmwareStart});
            this.toolBarConfigFirmware.Location = new Point(0, 2);
            this.toolBarConfigFirmware.Name = "toolBarConfigFirmware";
            this.toolBarConfigFirmware.Padding = new Padding(0);
            this.toolBarConfigFirmware.RenderMode = ToolStripRenderMode.System;
            this.toolBarConfigFirmware.Size = new Size(1049, 60);
            this.toolBarConfigFirmware.TabIndex = 0;
            this.toolBarConfigFirmware.Tag = "no_translate";
            // 
            // toolStripLabel29
            // 
            this.toolStripLabel29.AutoSize = false;
            this.toolStripLabel29.Name = "toolStripLabel29";
            this.toolStripLabel29.Size = new Size(6, 47);
            this.toolStripLabel29.Tag = "no_translate";
            // 
            // btnConfigFirmwareCheckUpdate
            // 
            this.btnConfigFirmwareCheckUpdate.AutoSize = false;
            this.btnConfigFirmwareCheckUpdate.BackColor = System.Drawing.SystemColors.Window;
            this.btnConfigFirmwareCheckUpdate.Image = global::GaldaVio.ConfigPlus.Properties.Resources.check_firmware_update_32px;
            this.btnConfigFirmwareCheckUpdate.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigFirmwareCheckUpdate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigFirmwareCheckUpdate.Name = "btnConfigFirmwareCheckUpdate";
            this.btnConfigFirmwareCheckUpdate.Size = new Size(100, 55);
            this.btnConfigFirmwareCheckUpdate.Text = "Check";
            this.btnConfigFirmwareCheckUpdate.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnConfigFirmwareCheckUpdate.ToolTipText = "Check for firmware updates";
            this.btnConfigFirmwareCheckUpdate.Click += new EventHandler(this.mnuCheckUpdatesFw_Click);
            // 
            // toolStripLabel27
            // 
            this.toolStripLabel27.AutoSize = false;
            this.toolStripLabel27.Name = "toolStripLabel27";
            this.toolStripLabel27.Size = new Size(6, 47);
            this.toolStripLabel27.Tag = "no_translate";
            // 
            // btnConfigFirmwareStart
            // 
            this.btnConfigFirmwareStart.AutoSize = false;
            this.btnConfigFirmwareStart.BackColor = System.Drawing.SystemColors.Window;
            this.btnConfigFirmwareStart.Image = global::GaldaVio.ConfigPlus.Properties.Resources.firmware_startboot_32px;
            this.btnConfigFirmwareStart.ImageScaling = ToolStripItemImageScaling.None;
            this.btnConfigFirmwareStart.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConfigFirmwareStart.Name = "btnConfigFirmwareStart";
            this.btnConfigFirmwareStart.Size = new Size(100, 55);
            this.btnConfigFirmwareStart.Text = "Start update";
            this.btnConfigFirmwareStart.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnConfigFirmwareStart.ToolTipText = "Start firmware update process";
            this.btnConfigFirmwareStart.Click += new EventHandler(this.btnConfigFirmwareStart_Click);
            // 
            // lblFirmwareSelectVersion
            // 
            this.lblFirmwareSelectVersion.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareSelectVersion.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareSelectVersion.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblFirmwareSelectVersion.Location = new Point(9, 242);
            this.lblFirmwareSelectVersion.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareSelectVersion.Name = "lblFirmwareSelectVersion";
            this.lblFirmwareSelectVersion.Size = new Size(297, 21);
            this.lblFirmwareSelectVersion.TabIndex = 84;
            this.lblFirmwareSelectVersion.Text = "Select version to install:";
            this.lblFirmwareSelectVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblFirmwareAvailability
            // 
            this.lblFirmwareAvailability.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareAvailability.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareAvailability.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblFirmwareAvailability.Location = new Point(325, 205);
            this.lblFirmwareAvailability.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareAvailability.Name = "lblFirmwareAvailability";
            this.lblFirmwareAvailability.Size = new Size(180, 21);
            this.lblFirmwareAvailability.TabIndex = 83;
            this.lblFirmwareAvailability.Tag = "no_translate";
            this.lblFirmwareAvailability.Text = "Ready to install.";
            this.lblFirmwareAvailability.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lnkLblFirmwareDownload
            // 
            this.lnkLblFirmwareDownload.Enabled = false;
            this.lnkLblFirmwareDownload.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lnkLblFirmwareDownload.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lnkLblFirmwareDownload.LinkColor = System.Drawing.Color.SteelBlue;
            this.lnkLblFirmwareDownload.Location = new Point(510, 204);
            this.lnkLblFirmwareDownload.Name = "lnkLblFirmwareDownload";
            this.lnkLblFirmwareDownload.Size = new Size(230, 21);
            this.lnkLblFirmwareDownload.TabIndex = 82;
            this.lnkLblFirmwareDownload.TabStop = true;
            this.lnkLblFirmwareDownload.Text = "Download.";
            this.lnkLblFirmwareDownload.TextAlign = ContentAlignment.MiddleLeft;
            this.lnkLblFirmwareDownload.VisitedLinkColor = System.Drawing.Color.SteelBlue;
            this.lnkLblFirmwareDownload.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkLblFirmwareDownload_LinkClicked);
            // 
            // lblFirmwareAvail
            // 
            this.lblFirmwareAvail.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareAvail.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareAvail.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblFirmwareAvail.Location = new Point(9, 205);
            this.lblFirmwareAvail.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareAvail.Name = "lblFirmwareAvail";
            this.lblFirmwareAvail.Size = new Size(297, 21);
            this.lblFirmwareAvail.TabIndex = 81;
            this.lblFirmwareAvail.Text = "Availability:";
            this.lblFirmwareAvail.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblFirmwareRemoteDate
            // 
            this.lblFirmwareRemoteDate.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareRemoteDate.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareRemoteDate.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblFirmwareRemoteDate.Location = new Point(325, 175);
            this.lblFirmwareRemoteDate.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareRemoteDate.Name = "lblFirmwareRemoteDate";
            this.lblFirmwareRemoteDate.Size = new Size(180, 21);
            this.lblFirmwareRemoteDate.TabIndex = 80;
            this.lblFirmwareRemoteDate.Tag = "no_translate";
            this.lblFirmwareRemoteDate.Text = "2015-03-19";
            this.lblFirmwareRemoteDate.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lnkLblFirmwareShowReleaseNotes
            // 
            this.lnkLblFirmwareShowReleaseNotes.Enabled = false;
            this.lnkLblFirmwareShowReleaseNotes.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lnkLblFirmwareShowReleaseNotes.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lnkLblFirmwareShowReleaseNotes.LinkColor = System.Drawing.Color.SteelBlue;
            this.lnkLblFirmwareShowReleaseNotes.Location = new Point(510, 174);
            this.lnkLblFirmwareShowReleaseNotes.Name = "lnkLblFirmwareShowReleaseNotes";
            this.lnkLblFirmwareShowReleaseNotes.Size = new Size(230, 21);
            this.lnkLblFirmwareShowReleaseNotes.TabIndex = 79;
            this.lnkLblFirmwareShowReleaseNotes.TabStop = true;
            this.lnkLblFirmwareShowReleaseNotes.Text = "Show release notes.";
            this.lnkLblFirmwareShowReleaseNotes.TextAlign = ContentAlignment.MiddleLeft;
            this.lnkLblFirmwareShowReleaseNotes.VisitedLinkColor = System.Drawing.Color.SteelBlue;
            this.lnkLblFirmwareShowReleaseNotes.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkLblFirmwareShowReleaseNotes_LinkClicked);
            // 
            // lnkLblFirmwareCheckUpdate
            // 
            this.lnkLblFirmwareCheckUpdate.Enabled = false;
            this.lnkLblFirmwareCheckUpdate.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lnkLblFirmwareCheckUpdate.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lnkLblFirmwareCheckUpdate.LinkColor = System.Drawing.Color.SteelBlue;
            this.lnkLblFirmwareCheckUpdate.Location = new Point(510, 145);
            this.lnkLblFirmwareCheckUpdate.Name = "lnkLblFirmwareCheckUpdate";
            this.lnkLblFirmwareCheckUpdate.Size = new Size(230, 21);
            this.lnkLblFirmwareCheckUpdate.TabIndex = 78;
            this.lnkLblFirmwareCheckUpdate.TabStop = true;
            this.lnkLblFirmwareCheckUpdate.Text = "Check for update.";
            this.lnkLblFirmwareCheckUpdate.TextAlign = ContentAlignment.MiddleLeft;
            this.lnkLblFirmwareCheckUpdate.VisitedLinkColor = System.Drawing.Color.SteelBlue;
            this.lnkLblFirmwareCheckUpdate.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkLblFirmwareCheckUpdate_LinkClicked);
            // 
            // lblFirmwareRemoteVersion
            // 
            this.lblFirmwareRemoteVersion.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareRemoteVersion.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareRemoteVersion.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblFirmwareRemoteVersion.Location = new Point(325, 145);
            this.lblFirmwareRemoteVersion.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareRemoteVersion.Name = "lblFirmwareRemoteVersion";
            this.lblFirmwareRemoteVersion.Size = new Size(180, 21);
            this.lblFirmwareRemoteVersion.TabIndex = 76;
            this.lblFirmwareRemoteVersion.Tag = "no_translate";
            this.lblFirmwareRemoteVersion.Text = "617";
            this.lblFirmwareRemoteVersion.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblFirmwareCurrentVersion
            // 
            this.lblFirmwareCurrentVersion.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareCurrentVersion.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareCurrentVersion.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblFirmwareCurrentVersion.Location = new Point(325, 115);
            this.lblFirmwareCurrentVersion.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareCurrentVersion.Name = "lblFirmwareCurrentVersion";
            this.lblFirmwareCurrentVersion.Size = new Size(180, 21);
            this.lblFirmwareCurrentVersion.TabIndex = 75;
            this.lblFirmwareCurrentVersion.Tag = "no_translate";
            this.lblFirmwareCurrentVersion.Text = "580";
            this.lblFirmwareCurrentVersion.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblFirmwareTitle
            // 
            this.lblFirmwareTitle.AutoSize = true;
            this.lblFirmwareTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblFirmwareTitle.Font = new System.Drawing.Font("Segoe UI Light", 14F);
            this.lblFirmwareTitle.Location = new Point(16, 75);
            this.lblFirmwareTitle.Name = "lblFirmwareTitle";
            this.lblFirmwareTitle.Size = new Size(648, 25);
            this.lblFirmwareTitle.TabIndex = 74;
            this.lblFirmwareTitle.Text = "GaldaVio devices allow you to update their firmware to enhance functionality.";
            // 
            // cmbFirmwareInstallVersion
            // 
            this.cmbFirmwareInstallVersion.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbFirmwareInstallVersion.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.cmbFirmwareInstallVersion.FormattingEnabled = true;
            this.cmbFirmwareInstallVersion.Items.AddRange(new object[] {
            "(select firmware to install)"});
            this.cmbFirmwareInstallVersion.Location = new Point(329, 239);
            this.cmbFirmwareInstallVersion.Margin = new Padding(3, 7, 3, 3);
            this.cmbFirmwareInstallVersion.Name = "cmbFirmwareInstallVersion";
            this.cmbFirmwareInstallVersion.Size = new Size(333, 28);
            this.cmbFirmwareInstallVersion.TabIndex = 49;
            this.cmbFirmwareInstallVersion.Tag = "no_translate";
            // 
            // lblFirmwareReleased
            // 
            this.lblFirmwareReleased.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareReleased.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareReleased.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblFirmwareReleased.Location = new Point(9, 175);
            this.lblFirmwareReleased.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareReleased.Name = "lblFirmwareReleased";
            this.lblFirmwareReleased.Size = new Size(297, 21);
            this.lblFirmwareReleased.TabIndex = 7;
            this.lblFirmwareReleased.Text = "Released on:";
            this.lblFirmwareReleased.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblFirmwareLatestAvail
            // 
            this.lblFirmwareLatestAvail.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareLatestAvail.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareLatestAvail.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblFirmwareLatestAvail.Location = new Point(9, 145);
            this.lblFirmwareLatestAvail.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareLatestAvail.Name = "lblFirmwareLatestAvail";
            this.lblFirmwareLatestAvail.Size = new Size(297, 21);
            this.lblFirmwareLatestAvail.TabIndex = 7;
            this.lblFirmwareLatestAvail.Text = "Latest available device firmware:";
            this.lblFirmwareLatestAvail.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblFirmwareCurrent
            // 
            this.lblFirmwareCurrent.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareCurrent.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareCurrent.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblFirmwareCurrent.Location = new Point(9, 115);
            this.lblFirmwareCurrent.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareCurrent.Name = "lblFirmwareCurrent";
            this.lblFirmwareCurrent.Size = new Size(297, 21);
            this.lblFirmwareCurrent.TabIndex = 7;
            this.lblFirmwareCurrent.Text = "Your current device firmware:";
            this.lblFirmwareCurrent.TextAlign = ContentAlignment.MiddleRight;
            // 
            // pnlFirmwareInstallFromDirectory
            // 
            this.pnlFirmwareInstallFromDirectory.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.pnlFirmwareInstallFromDirectory.Controls.Add(this.lnkLblFirmwareBrowseDirectory);
            this.pnlFirmwareInstallFromDirectory.Controls.Add(this.chkFirmwareInstallFromDirectory);
            this.pnlFirmwareInstallFromDirectory.Controls.Add(this.lblFirmwareSourceDir);
            this.pnlFirmwareInstallFromDirectory.Controls.Add(this.txtFirmwareInstallDirectory);
            this.pnlFirmwareInstallFromDirectory.Location = new Point(9, 273);
            this.pnlFirmwareInstallFromDirectory.Name = "pnlFirmwareInstallFromDirectory";
            this.pnlFirmwareInstallFromDirectory.Size = new Size(1033, 89);
            this.pnlFirmwareInstallFromDirectory.TabIndex = 92;
            this.pnlFirmwareInstallFromDirectory.Visible = false;
            // 
            // lnkLblFirmwareBrowseDirectory
            // 
            this.lnkLblFirmwareBrowseDirectory.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lnkLblFirmwareBrowseDirectory.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lnkLblFirmwareBrowseDirectory.LinkColor = System.Drawing.Color.SteelBlue;
            this.lnkLblFirmwareBrowseDirectory.Location = new Point(513, 31);
            this.lnkLblFirmwareBrowseDirectory.Name = "lnkLblFirmwareBrowseDirectory";
            this.lnkLblFirmwareBrowseDirectory.Size = new Size(142, 21);
            this.lnkLblFirmwareBrowseDirectory.TabIndex = 91;
            this.lnkLblFirmwareBrowseDirectory.TabStop = true;
            this.lnkLblFirmwareBrowseDirectory.Text = "Browse.";
            this.lnkLblFirmwareBrowseDirectory.TextAlign = ContentAlignment.MiddleRight;
            this.lnkLblFirmwareBrowseDirectory.VisitedLinkColor = System.Drawing.Color.SteelBlue;
            this.lnkLblFirmwareBrowseDirectory.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkLblFirmwareBrowseDirectory_LinkClicked);
            // 
            // chkFirmwareInstallFromDirectory
            // 
            this.chkFirmwareInstallFromDirectory.AutoSize = true;
            this.chkFirmwareInstallFromDirectory.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.chkFirmwareInstallFromDirectory.Location = new Point(128, 30);
            this.chkFirmwareInstallFromDirectory.Name = "chkFirmwareInstallFromDirectory";
            this.chkFirmwareInstallFromDirectory.Size = new Size(169, 24);
            this.chkFirmwareInstallFromDirectory.TabIndex = 90;
            this.chkFirmwareInstallFromDirectory.Text = "Install from directory:";
            this.chkFirmwareInstallFromDirectory.UseVisualStyleBackColor = true;
            this.chkFirmwareInstallFromDirectory.Click += new EventHandler(this.chkFirmwareInstallFromDirectory_Click);
            // 
            // lblFirmwareSourceDir
            // 
            this.lblFirmwareSourceDir.BackColor = System.Drawing.SystemColors.Window;
            this.lblFirmwareSourceDir.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblFirmwareSourceDir.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblFirmwareSourceDir.Location = new Point(32, 4);
            this.lblFirmwareSourceDir.Margin = new Padding(3, 9, 3, 0);
            this.lblFirmwareSourceDir.Name = "lblFirmwareSourceDir";
            this.lblFirmwareSourceDir.Size = new Size(265, 21);
            this.lblFirmwareSourceDir.TabIndex = 87;
            this.lblFirmwareSourceDir.Text = "Select source directory to install:";
            this.lblFirmwareSourceDir.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtFirmwareInstallDirectory
            // 
            this.txtFirmwareInstallDirectory.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.txtFirmwareInstallDirectory.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtFirmwareInstallDirectory.Location = new Point(128, 56);
            this.txtFirmwareInstallDirectory.Name = "txtFirmwareInstallDirectory";
            this.txtFirmwareInstallDirectory.ReadOnly = true;
            this.txtFirmwareInstallDirectory.Size = new Size(768, 27);
            this.txtFirmwareInstallDirectory.TabIndex = 89;
            this.txtFirmwareInstallDirectory.Tag = "no_translate";
            // 
            // pnlConfigSetTime
            // 
            this.pnlConfigSetTime.AutoScroll = true;
            this.pnlConfigSetTime.BackColor = System.Drawing.SystemColors.Window;
            this.pnlConfigSetTime.Controls.Add(this.pnlBigClock);
            this.pnlConfigSetTime.Controls.Add(this.toolBarSetTime);
            this.pnlConfigSetTime.Controls.Add(this.tableLayoutPanel1);
            this.pnlConfigSetTime.Dock = DockStyle.Fill;
            this.pnlConfigSetTime.Location = new Point(0, 61);
            this.pnlConfigSetTime.Name = "pnlConfigSetTime";
            this.pnlConfigSetTime.Size = new Size(1049, 628);
            this.pnlConfigSetTime.TabIndex = 59;
            // 
            // pnlBigClock
            // 
            this.pnlBigClock.BackColor = System.Drawing.SystemColors.Window;
            this.pnlBigClock.Dock = DockStyle.Fill;
            this.pnlBigClock.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.pnlBigClock.Location = new Point(0, 58);
            this.pnlBigClock.Name = "pnlBigClock";
            this.pnlBigClock.Size = new Size(1049, 499);
            this.pnlBigClock.TabIndex = 30;
            this.pnlBigClock.Tag = "no_translate";
            this.pnlBigClock.Paint += new PaintEventHandler(this.pnlBigClock_Paint);
            // 
            // toolBarSetTime
            // 
            this.toolBarSetTime.AutoSize = false;
            this.toolBarSetTime.BackColor = System.Drawing.SystemColors.Window;
            this.toolBarSetTime.GripStyle = ToolStripGripStyle.Hidden;
            this.toolBarSetTime.ImageScalingSize = new Size(20, 20);
            this.toolBarSetTime.Items.AddRange(new ToolStripItem[] {
            this.toolStripLabel3,
            this.btnClockGetTime,
            this.toolStripLabel28,
            this.btnClockSetTime});
            this.toolBarSetTime.Location = new Point(0, 0);
            this.toolBarSetTime.Name = "toolBarSetTime";
            this.toolBarSetTime.RenderMode = ToolStripRenderMode.System;
            this.toolBarSetTime.Size = new Size(1049, 58);
            this.toolBarSetTime.TabIndex = 33;
            this.toolBarSetTime.Tag = "no_translate";
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.AutoSize = false;
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new Size(6, 47);
            this.toolStripLabel3.Tag = "no_translate";
            // 
            // btnClockGetTime
            // 
            this.btnClockGetTime.AutoSize = false;
            this.btnClockGetTime.BackColor = System.Drawing.SystemColors.Window;
            this.btnClockGetTime.Image = global::GaldaVio.ConfigPlus.Properties.Resources.get_time_32px;
            this.btnClockGetTime.ImageScaling = ToolStripItemImageScaling.None;
            this.btnClockGetTime.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClockGetTime.Name = "btnClockGetTime";
            this.btnClockGetTime.Size = new Size(100, 55);
            this.btnClockGetTime.Text = "Check time";
            this.btnClockGetTime.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnClockGetTime.Click += new EventHandler(this.btnClockGetTime_Click);
            // 
            // toolStripLabel28
            // 
            this.toolStripLabel28.AutoSize = false;
            this.toolStripLabel28.Name = "toolStripLabel28";
            this.toolStripLabel28.Size = new Size(6, 47);
            this.toolStripLabel28.Tag = "no_translate";
            // 
            // btnClockSetTime
            // 
            this.btnClockSetTime.AutoSize = false;
            this.btnClockSetTime.BackColor = System.Drawing.SystemColors.Window;
            this.btnClockSetTime.Image = global::GaldaVio.ConfigPlus.Properties.Resources.set_time_2_32px;
            this.btnClockSetTime.ImageScaling = ToolStripItemImageScaling.None;
            this.btnClockSetTime.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClockSetTime.Name = "btnClockSetTime";
            this.btnClockSetTime.Size = new Size(100, 55);
            this.btnClockSetTime.Text = "Set time";
            this.btnClockSetTime.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnClockSetTime.Click += new EventHandler(this.btnClockSetTime_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            this.tableLayoutPanel1.Controls.Add(this.lblSetTimeRtcDiffValue, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblSetTimeRtcValue, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Bottom;
            this.tableLayoutPanel1.Location = new Point(0, 557);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(1049, 71);
            this.tableLayoutPanel1.TabIndex = 32;
            this.tableLayoutPanel1.Tag = "no_translate";
            // 
            // lblSetTimeRtcDiffValue
            // 
            this.lblSetTimeRtcDiffValue.BackColor = System.Drawing.Color.White;
            this.lblSetTimeRtcDiffValue.Font = new System.Drawing.Font("Segoe UI", 32F);
            this.lblSetTimeRtcDiffValue.Location = new Point(639, 5);
            this.lblSetTimeRtcDiffValue.Margin = new Padding(10, 5, 20, 5);
            this.lblSetTimeRtcDiffValue.Name = "lblSetTimeRtcDiffValue";
            this.lblSetTimeRtcDiffValue.Size = new Size(294, 61);
            this.lblSetTimeRtcDiffValue.TabIndex = 74;
            this.lblSetTimeRtcDiffValue.Tag = "no_translate";
            this.lblSetTimeRtcDiffValue.TextAlign = ContentAlignment.MiddleLeft;
            this.toolTipDefault.SetToolTip(this.lblSetTimeRtcDiffValue, "Current difference between station and computer time");
            // 
            // lblSetTimeRtcValue
            // 
            this.lblSetTimeRtcValue.BackColor = System.Drawing.Color.White;
            this.lblSetTimeRtcValue.Dock = DockStyle.Fill;
            this.lblSetTimeRtcValue.Font = new System.Drawing.Font("Segoe UI", 32F);
            this.lblSetTimeRtcValue.Location = new Point(20, 5);
            this.lblSetTimeRtcValue.Margin = new Padding(20, 5, 10, 5);
            this.lblSetTimeRtcValue.Name = "lblSetTimeRtcValue";
            this.lblSetTimeRtcValue.Size = new Size(599, 61);
            this.lblSetTimeRtcValue.TabIndex = 72;
            this.lblSetTimeRtcValue.Tag = "no_translate";
            this.lblSetTimeRtcValue.TextAlign = ContentAlignment.MiddleRight;
            this.toolTipDefault.SetToolTip(this.lblSetTimeRtcValue, "This shows the current device time and the difference to the computer clock.");
            // 
            // pnlConfigViewPunch
            // 
            this.pnlConfigViewPunch.AutoScroll = true;
            this.pnlConfigViewPunch.Controls.Add(this.lstVwViewPunch);
            this.pnlConfigViewPunch.Controls.Add(this.toolStripViewPunch);
            this.pnlConfigViewPunch.Dock = DockStyle.Fill;
            this.pnlConfigViewPunch.Location = new Point(0, 61);
            this.pnlConfigViewPunch.Name = "pnlConfigViewPunch";
            this.pnlConfigViewPunch.Size = new Size(1049, 628);
            this.pnlConfigViewPunch.TabIndex = 54;
            this.pnlConfigViewPunch.Visible = false;
            // 
            // lstVwViewPunch
            // 
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchId);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchReadAt);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchSiid);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchCodeNo);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchDow);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchDateTime);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchOpMode);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchSiacNo);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchSiacCount);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchRadio);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchBattLow);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchCardFull);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchBeaconMode);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchGateMode);
            this.lstVwViewPunch.AllColumns.Add(this.hdrViewPunchRssi);
            this.lstVwViewPunch.AlternateRowBackColor = System.Drawing.Color.Gainsboro;
            this.lstVwViewPunch.AutoArrange = false;
            this.lstVwViewPunch.CellEditUseWholeCell = false;
            this.lstVwViewPunch.Columns.AddRange(new ColumnHeader[] {
            this.hdrViewPunchId,
            this.hdrViewPunchReadAt,
            this.hdrViewPunchSiid,
            this.hdrViewPunchCodeNo,
            this.hdrViewPunchDow,
            this.hdrViewPunchDateTime});
            this.lstVwViewPunch.Cursor = Cursors.Default;
            this.lstVwViewPunch.Dock = DockStyle.Fill;
            this.lstVwViewPunch.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstVwViewPunch.FullRowSelect = true;
            this.lstVwViewPunch.HideSelection = false;
            this.lstVwViewPunch.IncludeColumnHeadersInCopy = true;
            this.lstVwViewPunch.IsSearchOnSortColumn = false;
            this.lstVwViewPunch.Location = new Point(0, 58);
            this.lstVwViewPunch.Name = "lstVwViewPunch";
            this.lstVwViewPunch.ShowCommandMenuOnRightClick = true;
            this.lstVwViewPunch.ShowGroups = false;
            this.lstVwViewPunch.Size = new Size(1049, 570);
            this.lstVwViewPunch.TabIndex = 0;
            this.lstVwViewPunch.TintSortColumn = true;
            this.lstVwViewPunch.UseAlternatingBackColors = true;
            this.lstVwViewPunch.UseCellFormatEvents = true;
            this.lstVwViewPunch.UseCompatibleStateImageBehavior = false;
            this.lstVwViewPunch.UseExplorerTheme = true;
            this.lstVwViewPunch.UseFilterIndicator = true;
            this.lstVwViewPunch.UseFiltering = true;
            this.lstVwViewPunch.UseHotItem = true;
            this.lstVwViewPunch.UseTranslucentHotItem = true;
            this.lstVwViewPunch.UseTranslucentSelection = true;
            this.lstVwViewPunch.View = View.Details;
            this.lstVwViewPunch.FormatCell += new EventHandler<FormatCellEventArgs>(this.lstVwViewPunch_FormatCell);
            // 
            // hdrViewPunchId
            // 
            this.hdrViewPunchId.AspectName = "Id";
            this.hdrViewPunchId.HeaderTextAlign = HorizontalAlignment.Right;
            this.hdrViewPunchId.Tag = "no_translate";
            this.hdrViewPunchId.Text = "#";
            this.hdrViewPunchId.TextAlign = HorizontalAlignment.Right;
            // 
            // hdrViewPunchReadAt
            // 
            this.hdrViewPunchReadAt.AspectName = "ReadoutDateTime";
            this.hdrViewPunchReadAt.Text = "Read at";
            // 
            // hdrViewPunchSiid
            // 
            this.hdrViewPunchSiid.AspectName = "SiidValue";
            this.hdrViewPunchSiid.HeaderTextAlign = HorizontalAlignment.Right;
            this.hdrViewPunchSiid.Text = "SIID";
            this.hdrViewPunchSiid.TextAlign = HorizontalAlignment.Right;
            // 
            // hdrViewPunchCodeNo
            // 
            this.hdrViewPunchCodeNo.AspectName = "CodeNumber";
            this.hdrViewPunchCodeNo.Text = "CN";
            // 
            // hdrViewPunchDow
            // 
            this.hdrViewPunchDow.AspectName = "DayOfWeek";
            this.hdrViewPunchDow.Text = "DOW";
            // 
            // hdrViewPunchDateTime
            // 
            this.hdrViewPunchDateTime.AspectName = "PunchDateTime";
            this.hdrViewPunchDateTime.Text = "Punch time";
            this.hdrViewPunchDateTime.Width = 122;
            // 
            // hdrViewPunchOpMode
            // 
            this.hdrViewPunchOpMode.AspectName = "OperatingMode";
            this.hdrViewPunchOpMode.DisplayIndex = 6;
            this.hdrViewPunchOpMode.IsVisible = false;
            this.hdrViewPunchOpMode.Text = "Mode";
            // 
            // hdrViewPunchSiacNo
            // 
            this.hdrViewPunchSiacNo.AspectName = "SiacRecordNo";
            this.hdrViewPunchSiacNo.DisplayIndex = 7;
            this.hdrViewPunchSiacNo.IsVisible = false;
            this.hdrViewPunchSiacNo.Text = "No";
            // 
            // hdrViewPunchSiacCount
            // 
            this.hdrViewPunchSiacCount.AspectName = "SiacRecordCount";
            this.hdrViewPunchSiacCount.DisplayIndex = 8;
            this.hdrViewPunchSiacCount.IsVisible = false;
            this.hdrViewPunchSiacCount.Text = "Count";
            // 
            // hdrViewPunchRadio
            // 
            this.hdrViewPunchRadio.AspectName = "SrRadioFlags";
            this.hdrViewPunchRadio.DisplayIndex = 9;
            this.hdrViewPunchRadio.IsVisible = false;
            this.hdrViewPunchRadio.Text = "Radio";
            // 
            // hdrViewPunchBattLow
            // 
            this.hdrViewPunchBattLow.AspectName = "SiacIsLowBattery";
            this.hdrViewPunchBattLow.DisplayIndex = 10;
            this.hdrViewPunchBattLow.IsVisible = false;
            this.hdrViewPunchBattLow.Text = "Battery";
            // 
            // hdrViewPunchCardFull
            // 
            this.hdrViewPunchCardFull.AspectName = "SiacIsCardFull";
            this.hdrViewPunchCardFull.DisplayIndex = 11;
            this.hdrViewPunchCardFull.IsVisible = false;
            this.hdrViewPunchCardFull.Text = "Card";
            // 
            // hdrViewPunchBeaconMode
            // 
            this.hdrViewPunchBeaconMode.AspectName = "BeaconTimingMode";
            this.hdrViewPunchBeaconMode.DisplayIndex = 12;
            this.hdrViewPunchBeaconMode.IsVisible = false;
            this.hdrViewPunchBeaconMode.Text = "Timing mode";
            // 
            // hdrViewPunchGateMode
            // 
            this.hdrViewPunchGateMode.AspectName = "SiacIsGateMode";
            this.hdrViewPunchGateMode.DisplayIndex = 13;
            this.hdrViewPunchGateMode.IsVisible = false;
            this.hdrViewPunchGateMode.Text = "Gate";
            // 
            // hdrViewPunchRssi
            // 
            this.hdrViewPunchRssi.AspectName = "RssiInformation";
            this.hdrViewPunchRssi.DisplayIndex = 14;
            this.hdrViewPunchRssi.IsVisible = false;
            this.hdrViewPunchRssi.Text = "RSSI";
            // 
            // toolStripViewPunch
            // 
            this.toolStripViewPunch.AutoSize = false;
            this.toolStripViewPunch.BackColor = System.Drawing.SystemColors.Window;
            this.toolStripViewPunch.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStripViewPunch.ImageScalingSize = new Size(20, 20);
            this.toolStripViewPunch.Items.AddRange(new ToolStripItem[] {
            this.toolStripLabel25,
            this.btnViewPunchClear,
            this.toolStripLabel26,
            this.btnViewPunchExport,
            this.toolStripLabel11,
            this.btnViewPunchPrint,
            this.toolStripLabel24});
            this.toolStripViewPunch.Location = new Point(0, 0);
            this.toolStripViewPunch.Name = "toolStripViewPunch";
            this.toolStripViewPunch.RenderMode = ToolStripRenderMode.System;
            this.toolStripViewPunch.Size = new Size(1049, 58);
            this.toolStripViewPunch.TabIndex = 1;
            this.toolStripViewPunch.Tag = "no_translate";
            // 
            // toolStripLabel25
            // 
            this.toolStripLabel25.AutoSize = false;
            this.toolStripLabel25.Name = "toolStripLabel25";
            this.toolStripLabel25.Size = new Size(6, 47);
            this.toolStripLabel25.Tag = "no_translate";
            // 
            // btnViewPunchClear
            // 
            this.btnViewPunchClear.AutoSize = false;
            this.btnViewPunchClear.Image = global::GaldaVio.ConfigPlus.Properties.Resources.clear_32px;
            this.btnViewPunchClear.ImageScaling = ToolStripItemImageScaling.None;
            this.btnViewPunchClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnViewPunchClear.Name = "btnViewPunchClear";
            this.btnViewPunchClear.Size = new Size(100, 55);
            this.btnViewPunchClear.Text = "Clear list";
            this.btnViewPunchClear.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnViewPunchClear.Click += new EventHandler(this.btnViewPunchClear_Click);
            // 
            // toolStripLabel26
            // 
            this.toolStripLabel26.AutoSize = false;
            this.toolStripLabel26.Name = "toolStripLabel26";
            this.toolStripLabel26.Size = new Size(6, 47);
            this.toolStripLabel26.Tag = "no_translate";
            // 
            // btnViewPunchExport
            // 
            this.btnViewPunchExport.AutoSize = false;
            this.btnViewPunchExport.Image = global::GaldaVio.ConfigPlus.Properties.Resources.export_32px;
            this.btnViewPunchExport.ImageScaling = ToolStripItemImageScaling.None;
            this.btnViewPunchExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnViewPunchExport.Name = "btnViewPunchExport";
            this.btnViewPunchExport.Size = new Size(100, 55);
            this.btnViewPunchExport.Text = "Export...";
            this.btnViewPunchExport.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnViewPunchExport.Click += new EventHandler(this.btnViewPunchExport_Click);
            // 
            // toolStripLabel11
            // 
            this.toolStripLabel11.AutoSize = false;
            this.toolStripLabel11.Name = "toolStripLabel11";
            this.toolStripLabel11.Size = new Size(6, 47);
            this.toolStripLabel11.Tag = "no_translate";
            // 
            // btnViewPunchPrint
            // 
            this.btnViewPunchPrint.AutoSize = false;
            this.btnViewPunchPrint.Image = global::GaldaVio.ConfigPlus.Properties.Resources.print_32px;
            this.btnViewPunchPrint.ImageScaling = ToolStripItemImageScaling.None;
            this.btnViewPunchPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnViewPunchPrint.Name = "btnViewPunchPrint";
            this.btnViewPunchPrint.Size = new Size(100, 55);
            this.btnViewPunchPrint.Text = "Print...";
            this.btnViewPunchPrint.TextImageRelation = TextImageRelation.ImageAboveText;
            this.btnViewPunchPrint.Click += new EventHandler(this.btnViewPunchPrint_Click);
            // 
            // toolStripLabel24
            // 
            this.toolStripLabel24.AutoSize = false;
            this.toolStripLabel24.Name = "toolStripLabel24";
            this.toolStripLabel24.Size = new Size(6, 47);
            this.toolStripLabel24.Tag = "no_translate";
            // 
            // pnlConfigMemoryPunches
            // 
            this.pnlConfigMemoryPunches.AutoScroll = true;
            this.pnlConfigMemoryPunches.Controls.Add(this.lstVwConfigMemory);
            this.pnlConfigMemoryPunches.Controls.Add(this.toolBarBackupMemory);
            this.pnlConfigMemoryPunches.Dock = DockStyle.Fill;
            this.pnlConfigMemoryPunches.Location = new Point(0, 61);
            this.pnlConfigMemoryPunches.Name = "pnlConfigMemoryPunches";
            this.pnlConfigMemoryPunches.Size = new Size(1049, 628);
            this.pnlConfigMemoryPunches.TabIndex = 52;
            this.pnlConfigMemoryPunches.Visible = false;
            // 
            // lstVwConfigMemory
            // 
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunId);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunSiid);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunControlTime);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunBatteryVoltage);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunSerialNo);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunCodeNo);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunDow);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunDateTime);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunOpMode);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunSiacNo);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunSiacCount);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunRadio);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunBattLow);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunCardFull);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunBeaconMode);
            this.lstVwConfigMemory.AllColumns.Add(this.hdrMemPunGateMode);
            this.lstVwConfigMemory.AlternateRowBackColor = System.Drawing.Color.Gainsboro;
            this.lstVwConfigMemory.AutoArrange = false;
            this.lstVwConfigMemory.CellEditUseWholeCell = false;
            this.lstVwConfigMemory.Columns.AddRange(new ColumnHeader[] {
            this.hdrMemPunId,
            this.hdrMemPunSiid,
            this.hdrMemPunControlTime,
            this.hdrMemPunBatteryVoltage,
            this.hdrMemPunSerialNo,
            this.hdrMemPunCodeNo,
            this.hdrMemPunDow,
            this.hdrMemPunDateTime,
            this.hdrMemPunOpMode,
            this.hdrMemPunSiacNo,
            this.hdrMemPunSiacCount,
            this.hdrMemPunRadio,
            this.hdrMemPunBattLow,
            this.hdrMemPunCardFull,
            this.hdrMemPunBeaconMode,
            this.hdrMemPunGateMode});
            this.lstVwConfigMemory.Cursor = Cursors.Default;
            this.lstVwConfigMemory.Dock = DockStyle.Fill;
            this.lstVwConfigMemory.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.lstVwConfigMemory.FullRowSelect = true;
            this.lstVwConfigMemory.HideSelection = false;
            this.lstVwConfigMemory.IncludeColumnHeadersInCopy = true;
            this.lstVwConfigMemory.IsSearchOnSortColumn = false;
            this.lstVwConfigMemory.Location = new Point(0, 58);
            this.lstVwConfigMemory.Name = "lstVwConfigMemory";
            this.lstVwConfigMemory.ShowCommandMenuOnRightClick = true;
            this.lstVwConfigMemory.ShowGroups = false;
            this.lstVwConfigMemory.Size = new Size(1049, 570);
            this.lstVwConfigMemory.TabIndex = 0;
            this.lstVwConfigMemory.TintSortColumn = true;
            this.lstVwConfigMemory.UseAlternatingBackColors = true;
            this.lstVwConfigMemory.UseCellFormatEvents = true;
            this.lstVwConfigMemory.UseCompatibleStateImageBehavior = false;
            this.lstVwConfigMemory.UseExplorerTheme = true;
            this.lstVwConfigMemory.UseFilterIndicator = true;
            this.lstVwConfigMemory.UseFiltering = true;
            this.lstVwConfigMemory.UseHotItem = true;
            this.lstVwConfigMemory.UseTranslucentHotItem = true;
            this.lstVwConfigMemory.UseTranslucentSelection = true;
            this.lstVwConfigMemory.View = View.Details;
            this.lstVwConfigMemory.VirtualMode = true;
            this.lstVwConfigMemory.FormatCell += new EventHandler<FormatCellEventArgs>(this.lstVwConfigMemory_FormatCell);
            // 
            // hdrMemPunId
            // 
            this.hdrMemPunId.AspectName = "Id";
        }
    }
}
