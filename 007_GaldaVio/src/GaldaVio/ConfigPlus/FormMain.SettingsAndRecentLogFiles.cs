/*
 * Applies stored program settings to the main form's controls and maintains the recent device log
 * file list with its drop-down menu. _settingsChanged pushes settings into the UI: window
 * placement, toggles, the saved read-card column layout and the UI language. It also derives the
 * current device log path and registers it through _addRecentDeviceLogFile, which reorders the
 * list and rebuilds the menu via _showRecentDeviceLogFiles. _setUnsetTestMode shows or hides debug
 * controls and adjusts file log verbosity, while _changeConfigAdvancedFlagState expands or
 * collapses the advanced flags panel and writes the choice back to settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Ionic.Zip;
using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.ConfigPlus.Properties;

namespace GaldaVio.ConfigPlus
{
	public partial class FormMain : Form
	{
		/// <summary>
		/// Expanding sizes the outer panel to the inner panel's height. Collapsing shrinks it to
		/// the label's bottom edge, which hides the inner content; Tag records the state as "1" or
		/// "0".
		/// </summary>
		private void _changeConfigAdvancedFlagState(bool expand)
		{
			Program.Settings.ShowAdvancedSettings = expand;
			if (expand)
			{
				pnlConfigAdvancedFlags.Height = pnlConfigAdvancedFlagsInner.Height;
				pnlConfigAdvancedFlags.Tag = "1";
				pnlConfigAdvancedFlagsInner.Visible = true;
				lblConfigAdvancedFlags.Image = Resources.icon_expanded;
			}
			else
			{
				// Bottom edge of the label, e.g. Top 4 and Height 20 give a collapsed height of
				// 24.
				pnlConfigAdvancedFlags.Height = lblConfigAdvancedFlags.Height + lblConfigAdvancedFlags.Top;
				pnlConfigAdvancedFlags.Tag = "0";
				pnlConfigAdvancedFlagsInner.Visible = false;
				lblConfigAdvancedFlags.Image = Resources.icon_collapsed;
			}
		}

		private void _setUnsetTestMode()
		{
			if (Program.TestMode)
			{
				Program.OnLogEvent("Test mode enabled", LogLevel.Always);
			}
			mnuDebug.Visible = false;
			mnuDebugMode.Visible = Program.TestMode;
			btnShowHexLog.Visible = Program.TestMode;
			// In test mode the file log level is set to LogLevel.Unknown instead of the configured
			// level.
			Program.FileLog.Level = Program.TestMode ? LogLevel.Unknown : Program.Settings.LogLevel;
			// Firmware information is only re-rendered when its panel is currently visible.
			if (pnlConfigFirmware.Visible)
			{
				_showFirmwareUpdateInformation();
			}
		}

		private void _settingsChanged(object sender, EventArgs e)
		{
			// apply changed settings to ui
			if (Helper.IsValidScreenLocation(Program.Settings.MainLocation))
			{
				// If the stored location fails this check, the form keeps its current location.
				Location = Program.Settings.MainLocation;
			}

			btnConfigSwitchOff.Checked = Program.Settings.SwitchDeviceOffAfterWrite;
			mnuShowAllAvailableDevices.Checked = Program.Settings.ShowAllAvailableDevices;
			MessageMask.Value = Program.Settings.MessageMask;
			// restore last used column layout
			byte[] view = null;
			// The layout is stored as Base64 of the list view state. A malformed string or a
			// failed restore is logged, and the current column layout stays.
			try
			{
				if (!String.IsNullOrEmpty(Program.Settings.CardReadLastView))
				{
					view = Convert.FromBase64String(Program.Settings.CardReadLastView);
					lstVwConfigReadCards.RestoreState(view);
				}
			}
			catch (Exception ex)
			{
				Program.OnLogEvent("Failed to convert stored view 'lastView' from settings.", ex);
			}
			// Expert mode overrides the stored flag before the panel state is applied below.
			if (Program.ExpertMode)
			{
				Program.Settings.ShowAdvancedSettings = true;
			}
			chkConfigIncrementCodeNumber.Checked = Program.Settings.IncrementAfterWrite;
			_changeConfigAdvancedFlagState(Program.Settings.ShowAdvancedSettings);
			btnConfigReadCardsDetailPanel.Checked = Program.Settings.CardReadShowDetailsPanel;
			btnConfigReadAllowDuplicates.Checked = Program.Settings.CardReadAllowDuplicates;
			btnConfigReadAllowSubSeconds.Checked = Program.Settings.CardReadAllowSubseconds;
			mnuShowApplyAsDefault.Checked = Program.Settings.ShowDefaultSettingsCommands;
			// Invokes the click handler directly so the restored check state takes effect as if
			// the user had clicked.
			mnuShowApplyAsDefault_Click(this, new EventArgs());
			mnuHelpShowQuickTips.Checked = toolTipDefault.Active = Program.Settings.ShowQuickTips;
			// An empty stored size keeps the form's current size.
			Size = Program.Settings.MainWindowSize.IsEmpty ? Size : Program.Settings.MainWindowSize;
			WindowState = Program.Settings.MainIsFullScreen ? FormWindowState.Maximized : FormWindowState.Normal;
			// Falls back to the default language when the stored code is empty or not available.
			if (!String.IsNullOrEmpty(Program.Settings.UiLanguageCode) &&
			    Program.Localization.HasLanguage(Program.Settings.UiLanguageCode))
			{
				Program.SetUiLanguage(Program.Settings.UiLanguageCode, true);
			}
			else
			{
				Program.SetUiLanguage(Program.Localization.DefaultLanguageCode, true);
			}
			if (!String.IsNullOrEmpty(Program.Settings.DeviceLogFilePath))
			{
				// Without a manual path, today's date is prefixed to the file name, e.g.
				// C:\logs\device.log becomes C:\logs\yyyy-MM-dd_device.log with the current date.
				Program.Settings.CurrentDeviceLogFilePath = Program.Settings.DeviceLogManualPath
					? Program.Settings.DeviceLogFilePath
					: Path.Combine(Path.GetDirectoryName(Program.Settings.DeviceLogFilePath),
						String.Format("{0:yyyy-MM-dd}_{1}", DateTime.Now, Path.GetFileName(Program.Settings.DeviceLogFilePath)));
				_addRecentDeviceLogFile(Program.Settings.CurrentDeviceLogFilePath);
			}
			lblProtocolFile.Text = Program.Localization.LoadStringResource("FormMain", "msgDeviceLogFile", "Device log file") + ": " +
			                       Program.Settings.CurrentDeviceLogFilePath;
			// Values outside 0 to 30 days are reset to 7.
			if (Program.Settings.UpdateCheckFreqDays > 30 || Program.Settings.UpdateCheckFreqDays < 0)
			{
				Program.Settings.UpdateCheckFreqDays = 7;
			}
		}

		/// <summary>
		/// Tag holds the full path. If the file is missing, the user may open the directory of the
		/// current device log instead of the clicked entry's, with "No" as the default button.
		/// </summary>
		private static void mnuRecentDeviceLogFile_Click(object sender, EventArgs e)
		{
			if (sender == null)
			{
				return;
			}
			ToolStripMenuItem mnu = (ToolStripMenuItem) sender;
			if (mnu.Tag == null || !File.Exists(mnu.Tag.ToString()))
			{
				if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errDeviceLogNotFound",
						"The device log file could not be found.\nDo you want to open the log directory instead?"), Program.ProductName,
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					Helper.ShellExecuteEx(Path.GetDirectoryName(Program.Settings.CurrentDeviceLogFilePath), "");
				}
				return;
			}
			Helper.ShellExecuteEx(mnu.Tag.ToString(), "");
		}


		/// <summary>
		/// Keeps the list most-recent-first with no duplicate of the added path, capped at five
		/// entries.
		/// </summary>
		private void _addRecentDeviceLogFile(string file)
		{
			if (Program.Settings.RecentDeviceLogFiles == null)
			{
				Program.Settings.RecentDeviceLogFiles = new List<string>();
			}
			if (Program.Settings.RecentDeviceLogFiles.Contains(file))
			{
				Program.Settings.RecentDeviceLogFiles.Remove(file);
			}
			Program.Settings.RecentDeviceLogFiles.Insert(0, file);
			if (Program.Settings.RecentDeviceLogFiles.Count > 5)
			{
				// n is captured before removing, and index 5 is removed repeatedly; e.g. 7 entries
				// give two removals, leaving five.
				for (int n = Program.Settings.RecentDeviceLogFiles.Count, i = 5; i < n; i++)
				{
					Program.Settings.RecentDeviceLogFiles.RemoveAt(5);
				}
			}
			_showRecentDeviceLogFiles();
		}

		private void _showRecentDeviceLogFiles()
		{
			// remove all items
			foreach (ToolStripItem menuItem in mnuRecentLogFiles.DropDownItems)
			{
				menuItem.Click -= mnuSelectDeviceLog_Click;
			}
			// The menu is rebuilt from scratch on every call, so it mirrors the settings list.
			mnuRecentLogFiles.DropDownItems.Clear();
			//  and add every file
			if (Program.Settings.RecentDeviceLogFiles == null
			    || Program.Settings.RecentDeviceLogFiles.Count == 0)
			{
				return;
			}
			foreach (string file in Program.Settings.RecentDeviceLogFiles)
			{
				// Only the displayed text is shortened to 350 units in the menu font; Tag keeps
				// the full path for the click handler.
				var mnu = new ToolStripMenuItem { Tag = file, Text = Helper.CompactString(file, 350, mnuRecentLogFiles.Font) };
				mnu.Click += mnuRecentDeviceLogFile_Click;
				mnuRecentLogFiles.DropDownItems.Add(mnu);
			}
		}

		private void _uiLanguageShowInComboBox()
		{
			// Detached so setting SelectedIndex here does not trigger a language change; it is
			// reattached at the end.
			cmbLanguage.SelectedIndexChanged -= cmbLanguage_SelectedIndexChanged;
			// show in combobox
			for (int i = 0; i < Program.Localization.AvailableLanguages.Count; i++)
			{
				// find index by language code, because by index value may differ from ImageComboBox
				if (Program.Localization.AvailableLanguages[i].Code == Program.Settings.UiLanguageCode)
				{
					// If no code matches or the combo box has fewer items, the selection stays
					// unchanged.
					if (i < cmbLanguage.Items.Count)
					{
						cmbLanguage.SelectedIndex = i;
					}
					break;
				}
			}
			cmbLanguage.SelectedIndexChanged += cmbLanguage_SelectedIndexChanged;
		}
	}
}
