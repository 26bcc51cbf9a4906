namespace GaldaVio.ConfigPlus
{
    public partial class FormMain
    {
        private void InitializeComponentPart5()
        {
            //
            // hdrRdoEmail
            //
            this.hdrRdoEmail.DisplayIndex = 33;
            this.hdrRdoEmail.IsVisible = false;
            this.hdrRdoEmail.Text = "Email";

            //
            // hdrRdoMobile
            //
            this.hdrRdoMobile.AspectName = "PersonalData.Mobile";
            this.hdrRdoMobile.DisplayIndex = 34;
            this.hdrRdoMobile.IsVisible = false;
            this.hdrRdoMobile.Text = "Mobile";

            //
            // hdrRdoPhone
            //
            this.hdrRdoPhone.AspectName = "PersonalData.Phone";
            this.hdrRdoPhone.DisplayIndex = 35;
            this.hdrRdoPhone.IsVisible = false;
            this.hdrRdoPhone.Text = "Phone";

            //
            // hdrRdoSex
            //
            this.hdrRdoSex.AspectName = "PersonalData.Sex";
            this.hdrRdoSex.DisplayIndex = 36;
            this.hdrRdoSex.IsVisible = false;
            this.hdrRdoSex.Text = "Sex";

            //
            // hdrRdoStartNo
            //
            this.hdrRdoStartNo.AspectName = "PersonalData.StartNo";
            this.hdrRdoStartNo.DisplayIndex = 37;
            this.hdrRdoStartNo.IsVisible = false;
            this.hdrRdoStartNo.Text = "Start no.";

            //
            // hdrRdoStreet
            //
            this.hdrRdoStreet.AspectName = "PersonalData.Street";
            this.hdrRdoStreet.DisplayIndex = 38;
            this.hdrRdoStreet.IsVisible = false;
            this.hdrRdoStreet.Text = "Street";

            //
            // hdrRdoZipCode
            //
            this.hdrRdoZipCode.AspectName = "PersonalData.ZipCode";
            this.hdrRdoZipCode.DisplayIndex = 39;
            this.hdrRdoZipCode.IsVisible = false;
            this.hdrRdoZipCode.Text = "Zip code";

            //
            // hdrRdoHardwareVersion
            //
            this.hdrRdoHardwareVersion.AspectName = "HardwareVersion";
            this.hdrRdoHardwareVersion.DisplayIndex = 40;
            this.hdrRdoHardwareVersion.IsVisible = false;
            this.hdrRdoHardwareVersion.Text = "Hardware version";

            //
            // hdrRdoSoftwareVersion
            //
            this.hdrRdoSoftwareVersion.AspectName = "SoftwareVersion";
            this.hdrRdoSoftwareVersion.DisplayIndex = 41;
            this.hdrRdoSoftwareVersion.IsVisible = false;
            this.hdrRdoSoftwareVersion.Text = "Software version";

            //
            // hdrRdoProductionDate
            //
            this.hdrRdoProductionDate.AspectName = "ProductionDate";
            this.hdrRdoProductionDate.DisplayIndex = 42;
            this.hdrRdoProductionDate.IsVisible = false;
            this.hdrRdoProductionDate.Text = "Production date";

            //
            // hdrRdoSiacPartnerSiid
            //
            this.hdrRdoSiacPartnerSiid.AspectName = "SiacPartnerSiid";
            this.hdrRdoSiacPartnerSiid.DisplayIndex = 43;
            this.hdrRdoSiacPartnerSiid.IsVisible = false;
            this.hdrRdoSiacPartnerSiid.Text = "SIAC Partner SIID";

            //
            // hdrRdoFeedbackSel
            //
            this.hdrRdoFeedbackSel.AspectName = "FeedbackSel";
            this.hdrRdoFeedbackSel.DisplayIndex = 44;
            this.hdrRdoFeedbackSel.IsVisible = false;
            this.hdrRdoFeedbackSel.Text = "Feedback signal";

            //
            // hdrRdoSiacBatteryLow
            //
            this.hdrRdoSiacBatteryLow.AspectName = "SiacIsLowBattery";
            this.hdrRdoSiacBatteryLow.DisplayIndex = 45;
            this.hdrRdoSiacBatteryLow.IsVisible = false;
            this.hdrRdoSiacBatteryLow.Text = "Is battery low";

            //
            // hdrRdoClearCounter
            //
            this.hdrRdoClearCounter.AspectName = "ClearCounter";
            this.hdrRdoClearCounter.DisplayIndex = 46;
            this.hdrRdoClearCounter.IsVisible = false;
            this.hdrRdoClearCounter.Text = "Clear count";

            //
            // hdrRdoBattLowThreshold
            //
            this.hdrRdoBattLowThreshold.AspectName = "BatteryLowThreshold";
            this.hdrRdoBattLowThreshold.DisplayIndex = 7;
            this.hdrRdoBattLowThreshold.IsVisible = false;
            this.hdrRdoBattLowThreshold.Text = "Bat Low Threshold";

            //
            // mnuReadCards
            //
            this.mnuReadCards.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.mnuReadCards.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.mnuReadCardsDeleteCard,
                    this.toolStripSeparator24,
                    this.mnuReadCardsExportToFile,
                    this.mnuReadCardsEmptyList,
                    this.toolStripSeparator22,
                    this.mnuReadCardsPrintCardList,
                    this.mnuReadCardsPrintCardDetails,
                    this.toolStripSeparator25,
                    this.mnuReadCardsLoadView,
                    this.mnuReadCardsSaveView,
                    this.mnuReadCardsDeleteView,
                    this.toolStripSeparator30,
                    this.mnuReadCardFollowLastEntry});
            this.mnuReadCards.Name = "mnuReadCards";
            this.mnuReadCards.Size = new System.Drawing.Size(213, 226);

            //
            // mnuReadCardsDeleteCard
            //
            this.mnuReadCardsDeleteCard.Name = "mnuReadCardsDeleteCard";
            this.mnuReadCardsDeleteCard.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.mnuReadCardsDeleteCard.Size = new System.Drawing.Size(212, 22);
            this.mnuReadCardsDeleteCard.Text = "Delete card";
            this.mnuReadCardsDeleteCard.Click += new System.EventHandler(this.mnuReadCardsDeleteCard_Click);

            //
            // toolStripSeparator24
            //
            this.toolStripSeparator24.Name = "toolStripSeparator24";
            this.toolStripSeparator24.Size = new System.Drawing.Size(209, 6);

            //
            // mnuReadCardsExportToFile
            //
            this.mnuReadCardsExportToFile.Name = "mnuReadCardsExportToFile";
            this.mnuReadCardsExportToFile.ShortcutKeys = System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control;
            this.mnuReadCardsExportToFile.Size = new System.Drawing.Size(212, 22);
            this.mnuReadCardsExportToFile.Text = "Export to file...";
            this.mnuReadCardsExportToFile.Click += new System.EventHandler(this.mnuConfigReadCardsExport_Click);

            //
            // mnuReadCardsEmptyList
            //
            this.mnuReadCardsEmptyList.Name = "mnuReadCardsEmptyList";
            this.mnuReadCardsEmptyList.ShortcutKeys = System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control;
            this.mnuReadCardsEmptyList.Size = new System.Drawing.Size(212, 22);
            this.mnuReadCardsEmptyList.Text = "Empty list";
            this.mnuReadCardsEmptyList.Click += new System.EventHandler(this.btnConfigReadCardsClear_Click);

            //
            // toolStripSeparator22
            //
            this.toolStripSeparator22.Name = "toolStripSeparator22";
            this.toolStripSeparator22.Size = new System.Drawing.Size(209, 6);

            //
            // mnuReadCardsPrintCardList
            //
            this.mnuReadCardsPrintCardList.Name = "mnuReadCardsPrintCardList";
            this.mnuReadCardsPrintCardList.ShortcutKeys = System.Windows.Forms.Keys.P | System.Windows.Forms.Keys.Control;
            this.mnuReadCardsPrintCardList.Size = new System.Drawing.Size(212, 22);
            this.mnuReadCardsPrintCardList.Text = "Print card list...";
            this.mnuReadCardsPrintCardList.Click += new System.EventHandler(this.mnuConfigCardReadPrintList_Click);

            //
            // mnuReadCardsPrintCardDetails
            //
            this.mnuReadCardsPrintCardDetails.Name = "mnuReadCardsPrintCardDetails";
            this.mnuReadCardsPrintCardDetails.Size = new System.Drawing.Size(212, 22);
            this.mnuReadCardsPrintCardDetails.Text = "Print current card details...";
            this.mnuReadCardsPrintCardDetails.Click += new System.EventHandler(this.mnuConfigCardReadPrintDetails_Click);

            //
            // toolStripSeparator25
            //
            this.toolStripSeparator25.Name = "toolStripSeparator25";
            this.toolStripSeparator25.Size = new System.Drawing.Size(209, 6);

            //
            // mnuReadCardsLoadView
            //
            this.mnuReadCardsLoadView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.mnuListViewCards,
                    this.mnuReadCardsLoadViewSep});
            this.mnuReadCardsLoadView.Name = "mnuReadCardsLoadView";
            this.mnuReadCardsLoadView.Size = new System.Drawing.Size(212, 22);
            this.mnuReadCardsLoadView.Text = "Load view";

            //
            // mnuListViewCards
            //
            this.mnuListViewCards.Name = "mnuListViewCards";
            this.mnuListViewCards.Size = new System.Drawing.Size(139, 22);
            this.mnuListViewCards.Text = "Default view";
            this.mnuListViewCards.Click += new System.EventHandler(this._readCardsLoadViewMenuItemClick);

            //
            // mnuReadCardsLoadViewSep
            //
            this.mnuReadCardsLoadViewSep.Name = "mnuReadCardsLoadViewSep";
            this.mnuReadCardsLoadViewSep.Size = new System.Drawing.Size(136, 6);

            //
            // mnuReadCardsSaveView
            //
            this.mnuReadCardsSaveView.Name = "mnuReadCardsSaveView";
            this.mnuReadCardsSaveView.Size = new System.Drawing.Size(212, 22);
            this.mnuReadCardsSaveView.Text = "Save view";
            this.mnuReadCardsSaveView.Click += new System.EventHandler(this.mnuReadCardsSaveView_Click);

            //
            // mnuReadCardsDeleteView
            //
            this.mnuReadCardsDeleteView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.mnuReadCardsDeleteAllViews,
                    this.mnuReadCardsDeleteViewSep});
            this.mnuReadCardsDeleteView.Name = "mnuReadCardsDeleteView";
            this.mnuReadCardsDeleteView.Size = new System.Drawing.Size(212, 22);
            this.mnuReadCardsDeleteView.Text = "Delete view";

            //
            // mnuReadCardsDeleteAllViews
            //
            this.mnuReadCardsDeleteAllViews.Name = "mnuReadCardsDeleteAllViews";
            this.mnuReadCardsDeleteAllViews.Size = new System.Drawing.Size(154, 22);
            this.mnuReadCardsDeleteAllViews.Text = "Delete all views";
            this.mnuReadCardsDeleteAllViews.Click += new System.EventHandler(this.mnuReadCardsDeleteAllViews_Click);

            //
            // mnuReadCardsDeleteViewSep
            //
            this.mnuReadCardsDeleteViewSep.Name = "mnuReadCardsDeleteViewSep";
            this.mnuReadCardsDeleteViewSep.Size = new System.Drawing.Size(151, 6);

            //
            // toolStripSeparator30
            //
            this.toolStripSeparator30.Name = "toolStripSeparator30";
            this.toolStripSeparator30.Size = new System.Drawing.Size(209, 6);

            //
            // mnuReadCardFollowLastEntry
            //
            this.mnuReadCardFollowLastEntry.Checked = true;
            this.mnuReadCardFollowLastEntry.CheckOnClick = true;
            this.mnuReadCardFollowLastEntry.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mnuReadCardFollowLastEntry.Name = "mnuReadCardFollowLastEntry";
            this.mnuReadCardFollowLastEntry.Size = new System.Drawing.Size(212, 22);
            this.mnuReadCardFollowLastEntry.Text = "Follow last entry";

            //
            // rtfConfigReadCardsDetail
            //
            this.rtfConfigReadCardsDetail.BackColor = System.Drawing.Color.White;
            this.rtfConfigReadCardsDetail.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtfConfigReadCardsDetail.ContextMenuStrip = this.mnuReadCards;
            this.rtfConfigReadCardsDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtfConfigReadCardsDetail.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtfConfigReadCardsDetail.ForeColor = System.Drawing.SystemColors.WindowText;
            this.rtfConfigReadCardsDetail.Location = new System.Drawing.Point(0, 606);
            this.rtfConfigReadCardsDetail.Name = "rtfConfigReadCardsDetail";
            this.rtfConfigReadCardsDetail.ReadOnly = true;
            this.rtfConfigReadCardsDetail.Size = new System.Drawing.Size(539, 0);
            this.rtfConfigReadCardsDetail.TabIndex = 1;
            this.rtfConfigReadCardsDetail.Tag = "no_translate";
            this.rtfConfigReadCardsDetail.Text = "";
            this.rtfConfigReadCardsDetail.WordWrap = false;

            //
            // pnlConfigCardsBattery
            //
            this.pnlConfigCardsBattery.Controls.Add(this.txtSiacBatteryOldDate);
            this.pnlConfigCardsBattery.Controls.Add(this.dtSiacBatteryNewDate);
            this.pnlConfigCardsBattery.Controls.Add(this.btnSiacBatterySet);
            this.pnlConfigCardsBattery.Controls.Add(this.lblSiacBatteryTitle);
            this.pnlConfigCardsBattery.Controls.Add(this.lblBatteryOldDate);
            this.pnlConfigCardsBattery.Controls.Add(this.lblBatteryNewDate);
            this.pnlConfigCardsBattery.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlConfigCardsBattery.Location = new System.Drawing.Point(0, 454);
            this.pnlConfigCardsBattery.Name = "pnlConfigCardsBattery";
            this.pnlConfigCardsBattery.Size = new System.Drawing.Size(539, 152);
            this.pnlConfigCardsBattery.TabIndex = 3;
            this.pnlConfigCardsBattery.Visible = false;

            //
            // txtSiacBatteryOldDate
            //
            this.txtSiacBatteryOldDate.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtSiacBatteryOldDate.Location = new System.Drawing.Point(158, 42);
            this.txtSiacBatteryOldDate.Name = "txtSiacBatteryOldDate";
            this.txtSiacBatteryOldDate.ReadOnly = true;
            this.txtSiacBatteryOldDate.Size = new System.Drawing.Size(117, 27);
            this.txtSiacBatteryOldDate.TabIndex = 93;
            this.txtSiacBatteryOldDate.Tag = "no_translate";

            //
            // dtSiacBatteryNewDate
            //
            this.dtSiacBatteryNewDate.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.dtSiacBatteryNewDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtSiacBatteryNewDate.Location = new System.Drawing.Point(158, 76);
            this.dtSiacBatteryNewDate.Name = "dtSiacBatteryNewDate";
            this.dtSiacBatteryNewDate.Size = new System.Drawing.Size(117, 27);
            this.dtSiacBatteryNewDate.TabIndex = 95;
            this.dtSiacBatteryNewDate.Tag = "no_translate";

            //
            // btnSiacBatterySet
            //
            this.btnSiacBatterySet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSiacBatterySet.Enabled = false;
            this.btnSiacBatterySet.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.btnSiacBatterySet.Location = new System.Drawing.Point(430, 114);
            this.btnSiacBatterySet.Name = "btnSiacBatterySet";
            this.btnSiacBatterySet.Size = new System.Drawing.Size(100, 30);
            this.btnSiacBatterySet.TabIndex = 91;
            this.btnSiacBatterySet.Text = "Apply";
            this.btnSiacBatterySet.UseVisualStyleBackColor = true;
            this.btnSiacBatterySet.Click += new System.EventHandler(this.btnSiacBatterySet_Click);

            //
            // lblSiacBatteryTitle
            //
            this.lblSiacBatteryTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSiacBatteryTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblSiacBatteryTitle.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblSiacBatteryTitle.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblSiacBatteryTitle.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblSiacBatteryTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblSiacBatteryTitle.Location = new System.Drawing.Point(8, 8);
            this.lblSiacBatteryTitle.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
            this.lblSiacBatteryTitle.Name = "lblSiacBatteryTitle";
            this.lblSiacBatteryTitle.Size = new System.Drawing.Size(522, 21);
            this.lblSiacBatteryTitle.TabIndex = 90;
            this.lblSiacBatteryTitle.Text = "Battery install date:";
            this.lblSiacBatteryTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // lblBatteryOldDate
            //
            this.lblBatteryOldDate.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblBatteryOldDate.Location = new System.Drawing.Point(28, 41);
            this.lblBatteryOldDate.Name = "lblBatteryOldDate";
            this.lblBatteryOldDate.Size = new System.Drawing.Size(247, 28);
            this.lblBatteryOldDate.TabIndex = 96;
            this.lblBatteryOldDate.Text = "Current date:";
            this.lblBatteryOldDate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // lblBatteryNewDate
            //
            this.lblBatteryNewDate.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblBatteryNewDate.Location = new System.Drawing.Point(28, 76);
            this.lblBatteryNewDate.Name = "lblBatteryNewDate";
            this.lblBatteryNewDate.Size = new System.Drawing.Size(247, 28);
            this.lblBatteryNewDate.TabIndex = 97;
            this.lblBatteryNewDate.Text = "Set new date:";
            this.lblBatteryNewDate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // pnlConfigCards
            //
            this.pnlConfigCards.Controls.Add(this.lblConfigCardFirstNameInfo);
            this.pnlConfigCards.Controls.Add(this.btnConfigCardRead);
            this.pnlConfigCards.Controls.Add(this.btnConfigCardApply);
            this.pnlConfigCards.Controls.Add(this.pnlConfigCardEdit);
            this.pnlConfigCards.Controls.Add(this.tableLayoutConfigCard);
            this.pnlConfigCards.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlConfigCards.Location = new System.Drawing.Point(0, 3);
            this.pnlConfigCards.Name = "pnlConfigCards";
            this.pnlConfigCards.Size = new System.Drawing.Size(539, 451);
            this.pnlConfigCards.TabIndex = 0;
            this.pnlConfigCards.Visible = false;

            //
            // lblConfigCardFirstNameInfo
            //
            this.lblConfigCardFirstNameInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConfigCardFirstNameInfo.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardFirstNameInfo.Location = new System.Drawing.Point(12, 417);
            this.lblConfigCardFirstNameInfo.Name = "lblConfigCardFirstNameInfo";
            this.lblConfigCardFirstNameInfo.Size = new System.Drawing.Size(237, 25);
            this.lblConfigCardFirstNameInfo.TabIndex = 1;
            this.lblConfigCardFirstNameInfo.Text = "# characters left";
            this.lblConfigCardFirstNameInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardFirstNameInfo.Visible = false;

            //
            // btnConfigCardRead
            //
            this.btnConfigCardRead.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConfigCardRead.Enabled = false;
            this.btnConfigCardRead.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.btnConfigCardRead.Location = new System.Drawing.Point(320, 414);
            this.btnConfigCardRead.Name = "btnConfigCardRead";
            this.btnConfigCardRead.Size = new System.Drawing.Size(100, 30);
            this.btnConfigCardRead.TabIndex = 2;
            this.btnConfigCardRead.Text = "Read";
            this.btnConfigCardRead.UseVisualStyleBackColor = true;
            this.btnConfigCardRead.Click += new System.EventHandler(this.btnConfigCardsRead_Click);

            //
            // btnConfigCardApply
            //
            this.btnConfigCardApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConfigCardApply.Enabled = false;
            this.btnConfigCardApply.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.btnConfigCardApply.Location = new System.Drawing.Point(426, 414);
            this.btnConfigCardApply.Name = "btnConfigCardApply";
            this.btnConfigCardApply.Size = new System.Drawing.Size(100, 30);
            this.btnConfigCardApply.TabIndex = 3;
            this.btnConfigCardApply.Text = "Apply";
            this.btnConfigCardApply.UseVisualStyleBackColor = true;
            this.btnConfigCardApply.Click += new System.EventHandler(this.btnConfigCardsApply_Click);

            //
            // pnlConfigCardEdit
            //
            this.pnlConfigCardEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlConfigCardEdit.Controls.Add(this.cmbConfigCardFeedback);
            this.pnlConfigCardEdit.Controls.Add(this.cmbConfigCardsCharset);
            this.pnlConfigCardEdit.Controls.Add(this.chkConfigCardFeedback);
            this.pnlConfigCardEdit.Controls.Add(this.chkConfigCardPersonalData);
            this.pnlConfigCardEdit.Controls.Add(this.pnlFeedbackNotSupported);
            this.pnlConfigCardEdit.Controls.Add(this.pnlConfigCardPersonalData);
            this.pnlConfigCardEdit.Location = new System.Drawing.Point(2, 38);
            this.pnlConfigCardEdit.Name = "pnlConfigCardEdit";
            this.pnlConfigCardEdit.Size = new System.Drawing.Size(528, 370);
            this.pnlConfigCardEdit.TabIndex = 1;

            //
            // cmbConfigCardFeedback
            //
            this.cmbConfigCardFeedback.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbConfigCardFeedback.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbConfigCardFeedback.Enabled = false;
            this.cmbConfigCardFeedback.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.cmbConfigCardFeedback.FormattingEnabled = true;
            this.cmbConfigCardFeedback.Items.AddRange(new object[] {
                    "Short",
                    "Default",
                    "Long",
                    "Blink only"});
            this.cmbConfigCardFeedback.Location = new System.Drawing.Point(284, 4);
            this.cmbConfigCardFeedback.Name = "cmbConfigCardFeedback";
            this.cmbConfigCardFeedback.Size = new System.Drawing.Size(242, 28);
            this.cmbConfigCardFeedback.TabIndex = 1;

            //
            // cmbConfigCardsCharset
            //
            this.cmbConfigCardsCharset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbConfigCardsCharset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbConfigCardsCharset.Enabled = false;
            this.cmbConfigCardsCharset.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.cmbConfigCardsCharset.FormattingEnabled = true;
            this.cmbConfigCardsCharset.Items.AddRange(new object[] {
                    "MCP7830 compatible (default)",
                    "Chinese Traditional"});
            this.cmbConfigCardsCharset.Location = new System.Drawing.Point(284, 39);
            this.cmbConfigCardsCharset.Name = "cmbConfigCardsCharset";
            this.cmbConfigCardsCharset.Size = new System.Drawing.Size(242, 28);
            this.cmbConfigCardsCharset.TabIndex = 3;
            this.cmbConfigCardsCharset.SelectedIndexChanged += new System.EventHandler(this.cmbConfigCardsCharset_SelectedIndexChanged);

            //
            // chkConfigCardFeedback
            //
            this.chkConfigCardFeedback.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.chkConfigCardFeedback.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.chkConfigCardFeedback.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkConfigCardFeedback.Location = new System.Drawing.Point(10, 6);
            this.chkConfigCardFeedback.Name = "chkConfigCardFeedback";
            this.chkConfigCardFeedback.Size = new System.Drawing.Size(289, 24);
            this.chkConfigCardFeedback.TabIndex = 0;
            this.chkConfigCardFeedback.Text = "Edit feedback signal:";
            this.chkConfigCardFeedback.UseVisualStyleBackColor = true;
            this.chkConfigCardFeedback.CheckedChanged += new System.EventHandler(this.chkConfigCardFeedback_CheckedChanged);

            //
            // chkConfigCardPersonalData
            //
            this.chkConfigCardPersonalData.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.chkConfigCardPersonalData.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.chkConfigCardPersonalData.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkConfigCardPersonalData.Location = new System.Drawing.Point(10, 41);
            this.chkConfigCardPersonalData.Name = "chkConfigCardPersonalData";
            this.chkConfigCardPersonalData.Size = new System.Drawing.Size(289, 24);
            this.chkConfigCardPersonalData.TabIndex = 2;
            this.chkConfigCardPersonalData.Text = "Edit card personal data:";
            this.chkConfigCardPersonalData.UseVisualStyleBackColor = true;
            this.chkConfigCardPersonalData.CheckedChanged += new System.EventHandler(this.chkConfigCardPersonalData_CheckedChanged);

            //
            // pnlFeedbackNotSupported
            //
            this.pnlFeedbackNotSupported.Controls.Add(this.label2);
            this.pnlFeedbackNotSupported.Location = new System.Drawing.Point(304, 4);
            this.pnlFeedbackNotSupported.Name = "pnlFeedbackNotSupported";
            this.pnlFeedbackNotSupported.Size = new System.Drawing.Size(222, 29);
            this.pnlFeedbackNotSupported.TabIndex = 117;
            this.pnlFeedbackNotSupported.Visible = false;

            //
            // label2
            //
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(222, 29);
            this.label2.TabIndex = 0;
            this.label2.Text = "not available";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            //
            // pnlConfigCardPersonalData
            //
            this.pnlConfigCardPersonalData.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlConfigCardPersonalData.Controls.Add(this.chkConfigCardFirstNameIsSiid);
            this.pnlConfigCardPersonalData.Controls.Add(this.lnkLblConfigCardClearFields);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardFirstName);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardClub);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardAddress);
            this.pnlConfigCardPersonalData.Controls.Add(this.tableLayoutPanel3);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardLastName);
            this.pnlConfigCardPersonalData.Controls.Add(this.tableLayoutPanel4);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardMail);
            this.pnlConfigCardPersonalData.Controls.Add(this.tableLayoutPanel2);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardAddressNs);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardMailNs);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardClubNs);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardLastNameNs);
            this.pnlConfigCardPersonalData.Controls.Add(this.lblConfigCardFirstNameNs);
            this.pnlConfigCardPersonalData.Controls.Add(this.txtConfigCardAddress);
            this.pnlConfigCardPersonalData.Controls.Add(this.txtConfigCardFirstName);
            this.pnlConfigCardPersonalData.Controls.Add(this.txtConfigCardLastName);
            this.pnlConfigCardPersonalData.Controls.Add(this.txtConfigCardClub);
            this.pnlConfigCardPersonalData.Controls.Add(this.txtConfigCardMail);
            this.pnlConfigCardPersonalData.Enabled = false;
            this.pnlConfigCardPersonalData.Location = new System.Drawing.Point(10, 73);
            this.pnlConfigCardPersonalData.Name = "pnlConfigCardPersonalData";
            this.pnlConfigCardPersonalData.Size = new System.Drawing.Size(518, 297);
            this.pnlConfigCardPersonalData.TabIndex = 0;

            //
            // chkConfigCardFirstNameIsSiid
            //
            this.chkConfigCardFirstNameIsSiid.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.chkConfigCardFirstNameIsSiid.Location = new System.Drawing.Point(141, 5);
            this.chkConfigCardFirstNameIsSiid.Name = "chkConfigCardFirstNameIsSiid";
            this.chkConfigCardFirstNameIsSiid.Size = new System.Drawing.Size(180, 24);
            this.chkConfigCardFirstNameIsSiid.TabIndex = 0;
            this.chkConfigCardFirstNameIsSiid.Text = "First name = SIID";
            this.chkConfigCardFirstNameIsSiid.UseVisualStyleBackColor = true;
            this.chkConfigCardFirstNameIsSiid.CheckedChanged += new System.EventHandler(this.chkConfigCardFirstNameIsSiid_CheckedChanged);

            //
            // lnkLblConfigCardClearFields
            //
            this.lnkLblConfigCardClearFields.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkLblConfigCardClearFields.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lnkLblConfigCardClearFields.Location = new System.Drawing.Point(337, 5);
            this.lnkLblConfigCardClearFields.Name = "lnkLblConfigCardClearFields";
            this.lnkLblConfigCardClearFields.Size = new System.Drawing.Size(178, 20);
            this.lnkLblConfigCardClearFields.TabIndex = 2;
            this.lnkLblConfigCardClearFields.TabStop = true;
            this.lnkLblConfigCardClearFields.Text = "Clear all fields";
            this.lnkLblConfigCardClearFields.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lnkLblConfigCardClearFields.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLblConfigCardClearFields_LinkClicked);

            //
            // lblConfigCardFirstName
            //
            this.lblConfigCardFirstName.AutoEllipsis = true;
            this.lblConfigCardFirstName.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardFirstName.Location = new System.Drawing.Point(5, 28);
            this.lblConfigCardFirstName.Name = "lblConfigCardFirstName";
            this.lblConfigCardFirstName.Size = new System.Drawing.Size(130, 28);
            this.lblConfigCardFirstName.TabIndex = 96;
            this.lblConfigCardFirstName.Text = "First name:";
            this.lblConfigCardFirstName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // lblConfigCardClub
            //
            this.lblConfigCardClub.AutoEllipsis = true;
            this.lblConfigCardClub.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardClub.Location = new System.Drawing.Point(5, 95);
            this.lblConfigCardClub.Name = "lblConfigCardClub";
            this.lblConfigCardClub.Size = new System.Drawing.Size(130, 28);
            this.lblConfigCardClub.TabIndex = 99;
            this.lblConfigCardClub.Text = "Club:";
            this.lblConfigCardClub.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // lblConfigCardAddress
            //
            this.lblConfigCardAddress.AutoEllipsis = true;
            this.lblConfigCardAddress.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardAddress.Location = new System.Drawing.Point(5, 198);
            this.lblConfigCardAddress.Name = "lblConfigCardAddress";
            this.lblConfigCardAddress.Size = new System.Drawing.Size(130, 28);
            this.lblConfigCardAddress.TabIndex = 104;
            this.lblConfigCardAddress.Text = "Address:";
            this.lblConfigCardAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // tableLayoutPanel3
            //
            this.tableLayoutPanel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel3.ColumnCount = 4;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 136F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65F));
            this.tableLayoutPanel3.Controls.Add(this.panel7, 3, 0);
            this.tableLayoutPanel3.Controls.Add(this.lblConfigCardZipCode, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.lblConfigCardCity, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.panel6, 1, 0);
            this.tableLayoutPanel3.Location = new System.Drawing.Point(5, 232);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(513, 28);
            this.tableLayoutPanel3.TabIndex = 8;

            //
            // panel7
            //
            this.panel7.Controls.Add(this.lblConfigCardCityNs);
            this.panel7.Controls.Add(this.txtConfigCardCity);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel7.Location = new System.Drawing.Point(332, 0);
            this.panel7.Margin = new System.Windows.Forms.Padding(0);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(181, 28);
            this.panel7.TabIndex = 104;

            //
            // lblConfigCardCityNs
            //
            this.lblConfigCardCityNs.AutoEllipsis = true;
            this.lblConfigCardCityNs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardCityNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardCityNs.Location = new System.Drawing.Point(0, 0);
            this.lblConfigCardCityNs.Name = "lblConfigCardCityNs";
            this.lblConfigCardCityNs.Size = new System.Drawing.Size(181, 28);
            this.lblConfigCardCityNs.TabIndex = 120;
            this.lblConfigCardCityNs.Text = "(not supported)";
            this.lblConfigCardCityNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardCityNs.Visible = false;

            //
            // txtConfigCardCity
            //
            this.txtConfigCardCity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtConfigCardCity.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardCity.Location = new System.Drawing.Point(0, 0);
            this.txtConfigCardCity.Margin = new System.Windows.Forms.Padding(0);
            this.txtConfigCardCity.MaxLength = 128;
            this.txtConfigCardCity.Name = "txtConfigCardCity";
            this.txtConfigCardCity.Size = new System.Drawing.Size(181, 27);
            this.txtConfigCardCity.TabIndex = 0;
            this.txtConfigCardCity.Tag = "no_translate";

            //
            // lblConfigCardZipCode
            //
            this.lblConfigCardZipCode.AutoEllipsis = true;
            this.lblConfigCardZipCode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardZipCode.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardZipCode.Location = new System.Drawing.Point(0, 0);
            this.lblConfigCardZipCode.Margin = new System.Windows.Forms.Padding(0);
            this.lblConfigCardZipCode.Name = "lblConfigCardZipCode";
            this.lblConfigCardZipCode.Size = new System.Drawing.Size(136, 28);
            this.lblConfigCardZipCode.TabIndex = 0;
            this.lblConfigCardZipCode.Text = "ZIP code:";
            this.lblConfigCardZipCode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // lblConfigCardCity
            //
            this.lblConfigCardCity.AutoEllipsis = true;
            this.lblConfigCardCity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardCity.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardCity.Location = new System.Drawing.Point(232, 0);
            this.lblConfigCardCity.Margin = new System.Windows.Forms.Padding(0);
            this.lblConfigCardCity.Name = "lblConfigCardCity";
            this.lblConfigCardCity.Size = new System.Drawing.Size(100, 28);
            this.lblConfigCardCity.TabIndex = 1;
            this.lblConfigCardCity.Text = "City:";
            this.lblConfigCardCity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // panel6
            //
            this.panel6.Controls.Add(this.lblConfigCardZipCodeNs);
            this.panel6.Controls.Add(this.txtConfigCardZipCode);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(136, 0);
            this.panel6.Margin = new System.Windows.Forms.Padding(0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(96, 28);
            this.panel6.TabIndex = 103;

            //
            // lblConfigCardZipCodeNs
            //
            this.lblConfigCardZipCodeNs.AutoEllipsis = true;
            this.lblConfigCardZipCodeNs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardZipCodeNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardZipCodeNs.Location = new System.Drawing.Point(0, 0);
            this.lblConfigCardZipCodeNs.Name = "lblConfigCardZipCodeNs";
            this.lblConfigCardZipCodeNs.Size = new System.Drawing.Size(96, 28);
            this.lblConfigCardZipCodeNs.TabIndex = 120;
            this.lblConfigCardZipCodeNs.Text = "(not supported)";
            this.lblConfigCardZipCodeNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardZipCodeNs.Visible = false;

            //
            // txtConfigCardZipCode
            //
            this.txtConfigCardZipCode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtConfigCardZipCode.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardZipCode.Location = new System.Drawing.Point(0, 0);
            this.txtConfigCardZipCode.Margin = new System.Windows.Forms.Padding(0);
            this.txtConfigCardZipCode.MaxLength = 8;
            this.txtConfigCardZipCode.Name = "txtConfigCardZipCode";
            this.txtConfigCardZipCode.Size = new System.Drawing.Size(96, 27);
            this.txtConfigCardZipCode.TabIndex = 0;
            this.txtConfigCardZipCode.Tag = "no_translate";

            //
            // lblConfigCardLastName
            //
            this.lblConfigCardLastName.AutoEllipsis = true;
            this.lblConfigCardLastName.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardLastName.Location = new System.Drawing.Point(5, 61);
            this.lblConfigCardLastName.Name = "lblConfigCardLastName";
            this.lblConfigCardLastName.Size = new System.Drawing.Size(130, 28);
            this.lblConfigCardLastName.TabIndex = 97;
            this.lblConfigCardLastName.Text = "Last name:";
            this.lblConfigCardLastName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // tableLayoutPanel4
            //
            this.tableLayoutPanel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel4.ColumnCount = 4;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 136F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65F));
            this.tableLayoutPanel4.Controls.Add(this.panel9, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.lblConfigCardNat, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.lblConfigCardPhone, 2, 0);
            this.tableLayoutPanel4.Controls.Add(this.panel8, 3, 0);
            this.tableLayoutPanel4.Location = new System.Drawing.Point(5, 266);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(513, 28);
            this.tableLayoutPanel4.TabIndex = 9;

            //
            // panel9
            //
            this.panel9.Controls.Add(this.lblConfigCardNatNs);
            this.panel9.Controls.Add(this.txtConfigCardNat);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel9.Location = new System.Drawing.Point(136, 0);
            this.panel9.Margin = new System.Windows.Forms.Padding(0);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(96, 28);
            this.panel9.TabIndex = 106;

            //
            // lblConfigCardNatNs
            //
            this.lblConfigCardNatNs.AutoEllipsis = true;
            this.lblConfigCardNatNs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardNatNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardNatNs.Location = new System.Drawing.Point(0, 0);
            this.lblConfigCardNatNs.Name = "lblConfigCardNatNs";
            this.lblConfigCardNatNs.Size = new System.Drawing.Size(96, 28);
            this.lblConfigCardNatNs.TabIndex = 120;
            this.lblConfigCardNatNs.Text = "(not supported)";
            this.lblConfigCardNatNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardNatNs.Visible = false;

            //
            // txtConfigCardNat
            //
            this.txtConfigCardNat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtConfigCardNat.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardNat.Location = new System.Drawing.Point(0, 0);
            this.txtConfigCardNat.Margin = new System.Windows.Forms.Padding(0);
            this.txtConfigCardNat.MaxLength = 10;
            this.txtConfigCardNat.Name = "txtConfigCardNat";
            this.txtConfigCardNat.Size = new System.Drawing.Size(96, 27);
            this.txtConfigCardNat.TabIndex = 0;
            this.txtConfigCardNat.Tag = "no_translate";

            //
            // lblConfigCardNat
            //
            this.lblConfigCardNat.AutoEllipsis = true;
            this.lblConfigCardNat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardNat.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardNat.Location = new System.Drawing.Point(0, 0);
            this.lblConfigCardNat.Margin = new System.Windows.Forms.Padding(0);
            this.lblConfigCardNat.Name = "lblConfigCardNat";
            this.lblConfigCardNat.Size = new System.Drawing.Size(136, 28);
            this.lblConfigCardNat.TabIndex = 0;
            this.lblConfigCardNat.Text = "Nationality:";
            this.lblConfigCardNat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // lblConfigCardPhone
            //
            this.lblConfigCardPhone.AutoEllipsis = true;
            this.lblConfigCardPhone.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardPhone.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardPhone.Location = new System.Drawing.Point(232, 0);
            this.lblConfigCardPhone.Margin = new System.Windows.Forms.Padding(0);
            this.lblConfigCardPhone.Name = "lblConfigCardPhone";
            this.lblConfigCardPhone.Size = new System.Drawing.Size(100, 28);
            this.lblConfigCardPhone.TabIndex = 1;
            this.lblConfigCardPhone.Text = "Phone:";
            this.lblConfigCardPhone.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // panel8
            //
            this.panel8.Controls.Add(this.lblConfigCardPhoneNs);
            this.panel8.Controls.Add(this.txtConfigCardPhone);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel8.Location = new System.Drawing.Point(332, 0);
            this.panel8.Margin = new System.Windows.Forms.Padding(0);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(181, 28);
            this.panel8.TabIndex = 104;

            //
            // lblConfigCardPhoneNs
            //
            this.lblConfigCardPhoneNs.AutoEllipsis = true;
            this.lblConfigCardPhoneNs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardPhoneNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardPhoneNs.Location = new System.Drawing.Point(0, 0);
            this.lblConfigCardPhoneNs.Name = "lblConfigCardPhoneNs";
            this.lblConfigCardPhoneNs.Size = new System.Drawing.Size(181, 28);
            this.lblConfigCardPhoneNs.TabIndex = 0;
            this.lblConfigCardPhoneNs.Text = "(not supported)";
            this.lblConfigCardPhoneNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardPhoneNs.Visible = false;

            //
            // txtConfigCardPhone
            //
            this.txtConfigCardPhone.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtConfigCardPhone.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardPhone.Location = new System.Drawing.Point(0, 0);
            this.txtConfigCardPhone.Margin = new System.Windows.Forms.Padding(0);
            this.txtConfigCardPhone.MaxLength = 128;
            this.txtConfigCardPhone.Name = "txtConfigCardPhone";
            this.txtConfigCardPhone.Size = new System.Drawing.Size(181, 27);
            this.txtConfigCardPhone.TabIndex = 0;
            this.txtConfigCardPhone.Tag = "no_translate";

            //
            // lblConfigCardMail
            //
            this.lblConfigCardMail.AutoEllipsis = true;
            this.lblConfigCardMail.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardMail.Location = new System.Drawing.Point(5, 164);
            this.lblConfigCardMail.Name = "lblConfigCardMail";
            this.lblConfigCardMail.Size = new System.Drawing.Size(130, 28);
            this.lblConfigCardMail.TabIndex = 102;
            this.lblConfigCardMail.Text = "E-Mail:";
            this.lblConfigCardMail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // tableLayoutPanel2
            //
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 136F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayoutPanel2.Controls.Add(this.lblConfigCardDob, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.lblConfigCardSex, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel4, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel5, 3, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(5, 130);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(513, 28);
            this.tableLayoutPanel2.TabIndex = 5;

            //
            // lblConfigCardDob
            //
            this.lblConfigCardDob.AutoEllipsis = true;
            this.lblConfigCardDob.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardDob.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardDob.Location = new System.Drawing.Point(0, 0);
            this.lblConfigCardDob.Margin = new System.Windows.Forms.Padding(0);
            this.lblConfigCardDob.Name = "lblConfigCardDob";
            this.lblConfigCardDob.Size = new System.Drawing.Size(136, 28);
            this.lblConfigCardDob.TabIndex = 0;
            this.lblConfigCardDob.Text = "Date of birth:";
            this.lblConfigCardDob.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // lblConfigCardSex
            //
            this.lblConfigCardSex.AutoEllipsis = true;
            this.lblConfigCardSex.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardSex.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardSex.Location = new System.Drawing.Point(316, 0);
            this.lblConfigCardSex.Margin = new System.Windows.Forms.Padding(0);
            this.lblConfigCardSex.Name = "lblConfigCardSex";
            this.lblConfigCardSex.Size = new System.Drawing.Size(100, 28);
            this.lblConfigCardSex.TabIndex = 1;
            this.lblConfigCardSex.Text = "Sex:";
            this.lblConfigCardSex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // panel4
            //
            this.panel4.Controls.Add(this.lblConfigCardDobNs);
            this.panel4.Controls.Add(this.txtConfigCardDoB);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(136, 0);
            this.panel4.Margin = new System.Windows.Forms.Padding(0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(180, 28);
            this.panel4.TabIndex = 103;

            //
            // lblConfigCardDobNs
            //
            this.lblConfigCardDobNs.AutoEllipsis = true;
            this.lblConfigCardDobNs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardDobNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardDobNs.Location = new System.Drawing.Point(0, 0);
            this.lblConfigCardDobNs.Name = "lblConfigCardDobNs";
            this.lblConfigCardDobNs.Size = new System.Drawing.Size(180, 28);
            this.lblConfigCardDobNs.TabIndex = 115;
            this.lblConfigCardDobNs.Text = "(not supported)";
            this.lblConfigCardDobNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardDobNs.Visible = false;

            //
            // txtConfigCardDoB
            //
            this.txtConfigCardDoB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtConfigCardDoB.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardDoB.Location = new System.Drawing.Point(0, 0);
            this.txtConfigCardDoB.Margin = new System.Windows.Forms.Padding(0);
            this.txtConfigCardDoB.MaxLength = 12;
            this.txtConfigCardDoB.Name = "txtConfigCardDoB";
            this.txtConfigCardDoB.Size = new System.Drawing.Size(180, 27);
            this.txtConfigCardDoB.TabIndex = 0;
            this.txtConfigCardDoB.Tag = "no_translate";

            //
            // panel5
            //
            this.panel5.Controls.Add(this.lblConfigCardSexNs);
            this.panel5.Controls.Add(this.txtConfigCardSex);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(416, 0);
            this.panel5.Margin = new System.Windows.Forms.Padding(0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(97, 28);
            this.panel5.TabIndex = 104;

            //
            // lblConfigCardSexNs
            //
            this.lblConfigCardSexNs.AutoEllipsis = true;
            this.lblConfigCardSexNs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardSexNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardSexNs.Location = new System.Drawing.Point(0, 0);
            this.lblConfigCardSexNs.Name = "lblConfigCardSexNs";
            this.lblConfigCardSexNs.Size = new System.Drawing.Size(97, 28);
            this.lblConfigCardSexNs.TabIndex = 119;
            this.lblConfigCardSexNs.Text = "(not supported)";
            this.lblConfigCardSexNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardSexNs.Visible = false;

            //
            // txtConfigCardSex
            //
            this.txtConfigCardSex.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtConfigCardSex.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardSex.Location = new System.Drawing.Point(0, 0);
            this.txtConfigCardSex.Margin = new System.Windows.Forms.Padding(0);
            this.txtConfigCardSex.MaxLength = 4;
            this.txtConfigCardSex.Name = "txtConfigCardSex";
            this.txtConfigCardSex.Size = new System.Drawing.Size(97, 27);
            this.txtConfigCardSex.TabIndex = 0;
            this.txtConfigCardSex.Tag = "no_translate";

            //
            // lblConfigCardAddressNs
            //
            this.lblConfigCardAddressNs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConfigCardAddressNs.AutoEllipsis = true;
            this.lblConfigCardAddressNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardAddressNs.Location = new System.Drawing.Point(141, 198);
            this.lblConfigCardAddressNs.Name = "lblConfigCardAddressNs";
            this.lblConfigCardAddressNs.Size = new System.Drawing.Size(377, 28);
            this.lblConfigCardAddressNs.TabIndex = 116;
            this.lblConfigCardAddressNs.Text = "(not supported)";
            this.lblConfigCardAddressNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardAddressNs.Visible = false;

            //
            // lblConfigCardMailNs
            //
            this.lblConfigCardMailNs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConfigCardMailNs.AutoEllipsis = true;
            this.lblConfigCardMailNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardMailNs.Location = new System.Drawing.Point(141, 164);
            this.lblConfigCardMailNs.Name = "lblConfigCardMailNs";
            this.lblConfigCardMailNs.Size = new System.Drawing.Size(377, 28);
            this.lblConfigCardMailNs.TabIndex = 115;
            this.lblConfigCardMailNs.Text = "(not supported)";
            this.lblConfigCardMailNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardMailNs.Visible = false;

            //
            // lblConfigCardClubNs
            //
            this.lblConfigCardClubNs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConfigCardClubNs.AutoEllipsis = true;
            this.lblConfigCardClubNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardClubNs.Location = new System.Drawing.Point(141, 95);
            this.lblConfigCardClubNs.Name = "lblConfigCardClubNs";
            this.lblConfigCardClubNs.Size = new System.Drawing.Size(377, 28);
            this.lblConfigCardClubNs.TabIndex = 114;
            this.lblConfigCardClubNs.Text = "(not supported)";
            this.lblConfigCardClubNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardClubNs.Visible = false;

            //
            // lblConfigCardLastNameNs
            //
            this.lblConfigCardLastNameNs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConfigCardLastNameNs.AutoEllipsis = true;
            this.lblConfigCardLastNameNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardLastNameNs.Location = new System.Drawing.Point(141, 61);
            this.lblConfigCardLastNameNs.Name = "lblConfigCardLastNameNs";
            this.lblConfigCardLastNameNs.Size = new System.Drawing.Size(377, 28);
            this.lblConfigCardLastNameNs.TabIndex = 113;
            this.lblConfigCardLastNameNs.Text = "(not supported)";
            this.lblConfigCardLastNameNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardLastNameNs.Visible = false;

            //
            // lblConfigCardFirstNameNs
            //
            this.lblConfigCardFirstNameNs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConfigCardFirstNameNs.AutoEllipsis = true;
            this.lblConfigCardFirstNameNs.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardFirstNameNs.Location = new System.Drawing.Point(141, 28);
            this.lblConfigCardFirstNameNs.Name = "lblConfigCardFirstNameNs";
            this.lblConfigCardFirstNameNs.Size = new System.Drawing.Size(377, 28);
            this.lblConfigCardFirstNameNs.TabIndex = 112;
            this.lblConfigCardFirstNameNs.Text = "(not supported)";
            this.lblConfigCardFirstNameNs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigCardFirstNameNs.Visible = false;

            //
            // txtConfigCardAddress
            //
            this.txtConfigCardAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtConfigCardAddress.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardAddress.Location = new System.Drawing.Point(141, 199);
            this.txtConfigCardAddress.MaxLength = 128;
            this.txtConfigCardAddress.Name = "txtConfigCardAddress";
            this.txtConfigCardAddress.Size = new System.Drawing.Size(377, 27);
            this.txtConfigCardAddress.TabIndex = 7;
            this.txtConfigCardAddress.Tag = "no_translate";

            //
            // txtConfigCardFirstName
            //
            this.txtConfigCardFirstName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtConfigCardFirstName.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardFirstName.Location = new System.Drawing.Point(141, 29);
            this.txtConfigCardFirstName.MaxLength = 128;
            this.txtConfigCardFirstName.Name = "txtConfigCardFirstName";
            this.txtConfigCardFirstName.Size = new System.Drawing.Size(377, 27);
            this.txtConfigCardFirstName.TabIndex = 2;
            this.txtConfigCardFirstName.Tag = "no_translate";

            //
            // txtConfigCardLastName
            //
            this.txtConfigCardLastName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtConfigCardLastName.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardLastName.Location = new System.Drawing.Point(141, 62);
            this.txtConfigCardLastName.MaxLength = 128;
            this.txtConfigCardLastName.Name = "txtConfigCardLastName";
            this.txtConfigCardLastName.Size = new System.Drawing.Size(377, 27);
            this.txtConfigCardLastName.TabIndex = 3;
            this.txtConfigCardLastName.Tag = "no_translate";

            //
            // txtConfigCardClub
            //
            this.txtConfigCardClub.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtConfigCardClub.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardClub.Location = new System.Drawing.Point(141, 96);
            this.txtConfigCardClub.MaxLength = 128;
            this.txtConfigCardClub.Name = "txtConfigCardClub";
            this.txtConfigCardClub.Size = new System.Drawing.Size(377, 27);
            this.txtConfigCardClub.TabIndex = 4;
            this.txtConfigCardClub.Tag = "no_translate";

            //
            // txtConfigCardMail
            //
            this.txtConfigCardMail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtConfigCardMail.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.txtConfigCardMail.Location = new System.Drawing.Point(141, 165);
            this.txtConfigCardMail.MaxLength = 128;
            this.txtConfigCardMail.Name = "txtConfigCardMail";
            this.txtConfigCardMail.Size = new System.Drawing.Size(377, 27);
            this.txtConfigCardMail.TabIndex = 6;
            this.txtConfigCardMail.Tag = "no_translate";

            //
            // tableLayoutConfigCard
            //
            this.tableLayoutConfigCard.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutConfigCard.ColumnCount = 3;
            this.tableLayoutConfigCard.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45F));
            this.tableLayoutConfigCard.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.5F));
            this.tableLayoutConfigCard.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.5F));
            this.tableLayoutConfigCard.Controls.Add(this.lblConfigCardSiid, 0, 0);
            this.tableLayoutConfigCard.Controls.Add(this.chkConfigCardAutoApply, 2, 0);
            this.tableLayoutConfigCard.Controls.Add(this.chkConfigCardAutoRead, 1, 0);
            this.tableLayoutConfigCard.Location = new System.Drawing.Point(1, 5);
            this.tableLayoutConfigCard.Name = "tableLayoutConfigCard";
            this.tableLayoutConfigCard.RowCount = 1;
            this.tableLayoutConfigCard.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutConfigCard.Size = new System.Drawing.Size(529, 32);
            this.tableLayoutConfigCard.TabIndex = 0;

            //
            // lblConfigCardSiid
            //
            this.lblConfigCardSiid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConfigCardSiid.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblConfigCardSiid.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblConfigCardSiid.Location = new System.Drawing.Point(3, 0);
            this.lblConfigCardSiid.Name = "lblConfigCardSiid";
            this.lblConfigCardSiid.Size = new System.Drawing.Size(232, 32);
            this.lblConfigCardSiid.TabIndex = 0;
            this.lblConfigCardSiid.Text = "Configure card #:";
            this.lblConfigCardSiid.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            //
            // chkConfigCardAutoApply
            //
            this.chkConfigCardAutoApply.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkConfigCardAutoApply.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.chkConfigCardAutoApply.Location = new System.Drawing.Point(386, 3);
            this.chkConfigCardAutoApply.Name = "chkConfigCardAutoApply";
            this.chkConfigCardAutoApply.Size = new System.Drawing.Size(140, 26);
            this.chkConfigCardAutoApply.TabIndex = 2;
            this.chkConfigCardAutoApply.Text = "Auto apply";
            this.chkConfigCardAutoApply.UseVisualStyleBackColor = true;
            this.chkConfigCardAutoApply.CheckedChanged += new System.EventHandler(this.chkConfigCardAutoApply_CheckedChanged);

            //
            // chkConfigCardAutoRead
            //
            this.chkConfigCardAutoRead.Checked = true;
            this.chkConfigCardAutoRead.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkConfigCardAutoRead.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkConfigCardAutoRead.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.chkConfigCardAutoRead.Location = new System.Drawing.Point(241, 3);
            this.chkConfigCardAutoRead.Name = "chkConfigCardAutoRead";
            this.chkConfigCardAutoRead.Size = new System.Drawing.Size(139, 26);
            this.chkConfigCardAutoRead.TabIndex = 1;
            this.chkConfigCardAutoRead.Text = "Auto read";
            this.chkConfigCardAutoRead.UseVisualStyleBackColor = true;
            this.chkConfigCardAutoRead.CheckedChanged += new System.EventHandler(this.chkConfigCardAutoRead_CheckedChanged);

            //
            // toolBarConfigReadCards
            //
            this.toolBarConfigReadCards.AutoSize = false;
            this.toolBarConfigReadCards.BackColor = System.Drawing.SystemColors.Window;
        }
    }
}
