/*
 * Switches the main form's configuration area between the punch, firmware, card-read and backup
 * panels, and writes formatted card and punch details. Each show method first calls
 * _hideConfigProductPanels, then makes its panel visible, enabled and frontmost, and checks the
 * matching toolbar button. _showCardReadPanel sets toolbar and menu states from a ReadCardViewMode
 * and writes the detail-panel and duplicate choices back into Program.Settings. The detail-line
 * helpers append caption/value pairs at the end of the rich text box, and _getRecordString turns
 * one punch into a separator-joined row string.
 */
using BrightIdeasSoftware;
using GaldaVio.Common;
using GaldaVio.Communication;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace GaldaVio.ConfigPlus
{
	public partial class FormMain : System.Windows.Forms.Form
	{

		#region Methods

		/// <summary>
		/// Clamps the value into 5..100 before storing it, so 2.3 becomes 5 and 140 becomes 100. A
		/// negative value returns early and leaves the panel's Tag and visibility unchanged.
		/// </summary>
		private void _setBsBatteryUsage(double remaining)
		{
			// Negative values are ignored
			if (remaining < 0) { return; }
			// Values above 100% are limited to 100%
			if (remaining > 100) { remaining = 100d; }
			// Min. value is 5%
			if (remaining < 5) { remaining = 5d; }
			// The value is kept in Tag as a boxed double, and Invalidate forces the panel to
			// repaint.
			pnlConfigBsBatteryUsage.Tag = remaining;
			pnlConfigBsBatteryUsage.Visible = true;
			pnlConfigBsBatteryUsage.Invalidate();
		}

		private void _showViewPunchPanel()
		{
			_hideConfigProductPanels();
			pnlConfigViewPunch.Visible = true;
			pnlConfigViewPunch.Enabled = true;
			pnlConfigViewPunch.BringToFront();
			// Device commands are turned off in the punch view, while _showFirmwarePanel leaves
			// this flag unchanged.
			_deviceCommandsEnabled = false;

			btnViewPunches.Checked = true;
		}
		private void _showFirmwarePanel()
		{
			_hideConfigProductPanels();
			pnlConfigFirmware.Visible = true;
			pnlConfigFirmware.Enabled = true;
			pnlConfigFirmware.BringToFront();
			btnViewFirmware.Checked = true;
		}

		private void _showCardReadPanel(ReadCardViewMode viewMode)
		{
			_hideConfigProductPanels();
			// NotSet falls back to ReadCard, so every later comparison sees a concrete mode.
			if (viewMode == ReadCardViewMode.NotSet)
			{
				viewMode = ReadCardViewMode.ReadCard;
			}

			_readCardViewMode = viewMode;

			// Show the read card panel instead of the memory panel
			pnlConfigReadCards.Visible = true;
			pnlConfigReadCards.Enabled = true;
			pnlConfigReadCards.BringToFront();
			_deviceCommandsEnabled = false;

			// Button checked states
			btnViewReadCards.Checked = viewMode == ReadCardViewMode.ReadCard;
			// ConfigCard and NewSiacBattery share the config-cards button.
			btnViewConfigCards.Checked = (viewMode == ReadCardViewMode.ConfigCard || viewMode == ReadCardViewMode.NewSiacBattery);
			btnViewBackup.Checked = (viewMode == ReadCardViewMode.ShowCardBackup);

			// Button visibility states
			btnConfigReadCardsReRead.Visible = (viewMode == ReadCardViewMode.ShowCardBackup);
			btnConfigReadCardsReReadSpacer.Visible = (viewMode == ReadCardViewMode.ShowCardBackup);
			btnConfigReadCardsClearBackup.Visible = (viewMode == ReadCardViewMode.ShowCardBackup);
			btnConfigReadCardsClearBackupSpacer.Visible = (viewMode == ReadCardViewMode.ShowCardBackup);

			// Fill and show ContextMenuStrip
			_cardReadBuildViewsMenu();

			// Clear view
			_addCardReadout(null, false);

			mnuReadCardsDeleteCard.Enabled = (viewMode != ReadCardViewMode.ShowCardBackup);
			mnuReadCardsEmptyList.Enabled = (viewMode != ReadCardViewMode.ShowCardBackup);
			btnConfigReadAllowSubSeconds.Visible = (viewMode == ReadCardViewMode.ReadCard);
			btnConfigReadAllowSubSecondsSpacer.Visible = (viewMode == ReadCardViewMode.ReadCard);
			btnConfigReadAllowDuplicates.Visible = (viewMode != ReadCardViewMode.ShowCardBackup);
			btnConfigReadAllowDuplicatesSpacer.Visible = (viewMode != ReadCardViewMode.ShowCardBackup);
			btnConfigReadCardsClear.Visible = (viewMode != ReadCardViewMode.ShowCardBackup);
			btnConfigReadCardsClearSpacer.Visible = (viewMode != ReadCardViewMode.ShowCardBackup);

			btnConfigReadCardsDetailPanel.Enabled = (viewMode == ReadCardViewMode.ReadCard || viewMode == ReadCardViewMode.ShowCardBackup);
			// In ConfigCard mode the detail panel is forced open. Because the next lines save the
			// checked state, opening that mode also stores true in CardReadShowDetailsPanel.
			btnConfigReadCardsDetailPanel.Checked = (viewMode == ReadCardViewMode.ConfigCard) || Program.Settings.CardReadShowDetailsPanel;
			chkConfigCardAutoApply.Checked = false;

			// Show or hide details of selected card
			splitConfigReadCard.Panel2Collapsed = !btnConfigReadCardsDetailPanel.Checked;
			Program.Settings.CardReadShowDetailsPanel = btnConfigReadCardsDetailPanel.Checked;
			// Allow duplicate card reads?
			Program.SiComm.AllowCardReadDuplicates = btnConfigReadAllowDuplicates.Checked;
			Program.Settings.CardReadAllowDuplicates = btnConfigReadAllowDuplicates.Checked;

			// Hide other config panels
			pnlConfigCards.Visible = false;
			pnlConfigCardsBattery.Visible = false;

			// Select card
			if (lstVwConfigReadCards.Items.Count > 0 && lstVwConfigReadCards.SelectedIndex >= 0)
			{
				var i = lstVwConfigReadCards.SelectedIndex;
				if (_readCards?.Count > i && _readCards[i] != null)
				{
					_showCardDetails(_readCards[i], viewMode != ReadCardViewMode.ReadCard);
				}
			}

			// Ensure column layout is correct
			switch (viewMode)
			{
				case ReadCardViewMode.ReadCard:
				case ReadCardViewMode.ShowCardBackup:
					// ReadCard and ShowCardBackup share one stored splitter position, and the
					// config modes share another. A position is applied only if it lies strictly
					// between 0 and the split width. With a width of 800, a stored 0 or 900 keeps
					// the current distance.
					if (Program.Settings.ReadCardSplitPanelPosition > 0 && Program.Settings.ReadCardSplitPanelPosition < splitConfigReadCard.Width)
					{
						splitConfigReadCard.SplitterDistance = Program.Settings.ReadCardSplitPanelPosition;
					}
					break;
				case ReadCardViewMode.ConfigCard:
				case ReadCardViewMode.NewSiacBattery:
					// Set width
					if (Program.Settings.ConfigCardSplitPanelPosition > 0 && Program.Settings.ConfigCardSplitPanelPosition < splitConfigReadCard.Width)
					{
						splitConfigReadCard.SplitterDistance = Program.Settings.ConfigCardSplitPanelPosition;
					}
					break;
			}

			switch (viewMode)
			{
				case ReadCardViewMode.ConfigCard:
					{
						_siCardResetConfigUi();
						pnlConfigCards.Visible = true;
						pnlConfigCardsBattery.Visible = false;
						// Defaults are filled only when nothing is selected. Feedback gets index
						// 1, but only if at least two items exist, and charset gets index 0.
						if (cmbConfigCardFeedback.SelectedIndex < 0 && cmbConfigCardFeedback.Items.Count >= 2)
						{
							cmbConfigCardFeedback.SelectedIndex = 1; 
						}
						if (cmbConfigCardsCharset.SelectedIndex < 0)
						{
							cmbConfigCardsCharset.SelectedIndex = 0;
						}
					}
					break;
				// Battery mode shows the battery panel and hides the card config panel.
				case ReadCardViewMode.NewSiacBattery:
					{
						pnlConfigCards.Visible = false;
						pnlConfigCardsBattery.Visible = true;
					}
					break;
			}
		}

		private void _showBackupMemoryPanel(bool backupContainsFullCards = false)
		{
			_hideConfigProductPanels();

			// Check if we are backing up punch memory, or full card memory, as e.g.
			// (old / clear text card) content is shown like a card content would show
			if (backupContainsFullCards || Program.SiComm.Device.OperatingMode == OperatingMode.ExtendedPermanent || Program.SiComm.Device.OperatingMode == OperatingMode.ReadOutPro)
			{
				// Show the read card panel instead of the memory panel
				_showBackupMemoryCards();
				return;
			}

			pnlConfigMemoryPunches.Visible = true;
			pnlConfigMemoryPunches.Enabled = true;
			pnlConfigMemoryPunches.BringToFront();

			btnViewBackup.Checked = true;
		}

		/// <summary>
		/// Clears the memory and read card list
		/// </summary>
		private void _clearBackupMemoryDisplay()
		{
			lstVwConfigMemory.ClearObjects();
			lstVwConfigReadCards.ClearObjects();
		}

		/// <summary>Appends a caption and value line in the detail box's own colours to the card details</summary>
		private void _appendCardDetailLine(string caption, string value, bool noNewLine = false)
		{
			_appendCardDetailLine(caption, value, noNewLine, rtfConfigReadCardsDetail.BackColor, rtfConfigReadCardsDetail.BackColor);
		}

		/// <summary>Appends a caption and value line with defined colors to the card details</summary>
		private void _appendCardDetailLine(string caption, string value, bool noNewLine, Color captionBackColor, Color valueBackColor)
		{
			// A null caption becomes empty, and a longer one is cut to 19 characters before the
			// colon is added. The result is padded to 20 so values line up, giving "Start:" 14
			// leading spaces. An empty caption yields 20 spaces with no colon.
			var nl = noNewLine ? string.Empty : Environment.NewLine;
			if (string.IsNullOrEmpty(caption)) { caption = string.Empty; }
			if (caption.Length > 19) { caption = caption.Substring(0, 19); }
			if (!string.IsNullOrEmpty(caption)) { caption += ":"; }

			// The caret is moved to the end first, so the Selection colour and font settings apply
			// to the text appended next.
			rtfConfigReadCardsDetail.SelectionLength = 0;
			rtfConfigReadCardsDetail.SelectionStart = rtfConfigReadCardsDetail.TextLength;

			rtfConfigReadCardsDetail.SelectionBackColor = captionBackColor;
			rtfConfigReadCardsDetail.SelectionColor = Color.Black;
			// Each segment gets a new Font derived from the current one. The caption is regular
			// black and the value bold blue.
			rtfConfigReadCardsDetail.SelectionFont = new Font(rtfConfigReadCardsDetail.SelectionFont, System.Drawing.FontStyle.Regular);
			rtfConfigReadCardsDetail.AppendText(caption.PadLeft(20, ' '));

			rtfConfigReadCardsDetail.SelectionColor = Color.Blue;
			rtfConfigReadCardsDetail.SelectionBackColor = valueBackColor;
			rtfConfigReadCardsDetail.SelectionFont = new Font(rtfConfigReadCardsDetail.SelectionFont, System.Drawing.FontStyle.Bold);
			// With noNewLine the caller can append more text on the same line.
			rtfConfigReadCardsDetail.AppendText("  " + value + nl);
			rtfConfigReadCardsDetail.SelectionStart = rtfConfigReadCardsDetail.TextLength;
		}

		/// <summary>Returns a string that can be used as row content e.g. in grid controls or lists</summary>
		private static string _getRecordString(CardPunchData item, char separator = '\t', bool emptyStringWhenEmpty = false)
		{
			// A null or missing punch returns the localized "empty" text in parentheses, or an
			// empty string when emptyStringWhenEmpty is set.
			if (item == null || item.IsMissingOrEmpty)
			{
				if (!emptyStringWhenEmpty) { return "(" + Program.Localization.LoadStringResource(nameof(FormMain), "msgEmpty", "empty") + ")"; }
				else { return string.Empty; }
			}

			// A code number below 1 leaves the column blank, and other numbers are right-aligned
			// to three characters, so 31 becomes " 31".
			string cn = item.CodeNumber < 1 ? string.Empty : item.CodeNumber.ToString().PadLeft(3, ' ');
			string wd = item.DayOfWeek == DayOfWeek.NotSetOrInvalid ? @"  " : item.DayOfWeekShortStringEN;
			// Milliseconds are shown only when marked valid, giving "14:05:09.123" instead of
			// "14:05:09".
			string datetime = item.PunchDateTimeValidMs ? string.Format("{0:HH:mm:ss.fff}", item.PunchDateTime) : string.Format("{0:HH:mm:ss}", item.PunchDateTime);
			if (Helper.GetCardTypeFromSiid(item.Siid) == CardType.SiCard11Or11C && item.OperatingMode == OperatingMode.PunchOnly)
			{
				// Dirty SI-Card 11/11C detection
				if (item.RawValue?.Length == 4 && item.RawValue?[2] == 0xEE && item.RawValue?[3] == 0xEE)
				{
					datetime = string.Empty;
				}
			}

			// Both branches use the same three-column layout and differ only in the cn and wd
			// contents.
			string s_punch;
			if (Helper.GetCardTypeFromSiid(item.Siid) == CardType.BSMedia && item.OperatingMode == OperatingMode.PunchOnly)
			{
				// BS/MS punch
				if (item.StationSerial == 0)
				{
					// The station serial is added in parentheses and padded to 10 characters. "
					// 31" with serial 1234 becomes " 31 (1234)   ", and serial 0 adds ten spaces
					// instead.
					cn += "  ".PadRight(10, ' ');
				}
				else
				{
					cn += $" ({item.StationSerial}) ".PadRight(10, ' ');
				}
				// For these punches the weekday column becomes the abbreviated day name followed
				// by the short date.
				wd = string.Format("{0:ddd} ({1})", item.PunchDateTime, item.PunchDateTime.ToShortDateString());

				s_punch = $"{cn}{separator}{wd}{separator}{datetime}";
			}
			else
			{
				s_punch = $"{cn}{separator}{wd}{separator}{datetime}";
			}
			return s_punch;
		}

		#endregion
	}
}
