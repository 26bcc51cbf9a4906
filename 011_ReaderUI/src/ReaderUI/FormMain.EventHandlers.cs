/*
 * Event handlers for the main reader window, wired to its links, radio buttons, timers, plugin
 * tree and output-database controls. Most handlers read or write the shared Program.Settings and
 * Program.Reader state and then refresh the labels and combo boxes that mirror it. Apply links
 * stay disabled until a settings control raises a change event, and they disable themselves again
 * after use. Two timers drive the UI: one advances a wall-clock display about once per second, the
 * other plays a short busy animation on the device icons and then restores their state images.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Management;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;
using ReaderUI.Plugin;
using GaldaVio;
using GaldaVio.Common;
using Resources = GaldaVio.Properties.Resources;

namespace ReaderUI
{
	public partial class FormMain : Form
	{
		#region Event handlers
		private void lnkLblCopyMySqlInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			// Copy connection info to the Windows clipboard...
			Clipboard.Clear();
			// The format string starts at placeholder 1, so the four label texts fill placeholders
			// 1 to 4 and the leading Environment.NewLine argument is not referenced.
			Clipboard.SetText(string.Format("MySQL host: {1}" + Environment.NewLine + "Schema name: {2}" + Environment.NewLine + "User name: {3}" + Environment.NewLine + "Using password: {4}", 
				Environment.NewLine, lblDbHostName.Text, lblDbSchemaName.Text, lblDbUserName.Text, lblDbPassword.Text));
		}

		private void linkLabelPath_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			// Opens the folder only when the link's Tag holds a path that exists as a directory;
			// otherwise the click does nothing.
			if ((sender as LinkLabel).Tag != null)
			{
				if (Directory.Exists((sender as LinkLabel).Tag.ToString()))
				{
					Program.ShellExecuteEx((sender as LinkLabel).Tag.ToString());
				}
			}
		}

		private void lnkLblInputApply_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			// Settings listeners are notified only when the device was applied; the link is
			// disabled either way until InputSettings_Changed enables it again.
			if (_setInputDevice(false))
				Program.OnSettingsChanged();
			(sender as Control).Enabled = false;
		}

		private void lnkLblOutputApply_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			if (_setOutputDevice(false))
				Program.OnSettingsChanged();
			(sender as Control).Enabled = false;
		}
		
		private void tmrWallTime_Tick(object sender, EventArgs e) 
		{
			// The timer may tick more often than once per second, so a tick counts only after a
			// full second has passed since _wallDtStart.
			if (_wallDtStart.AddSeconds(1.0) >= DateTime.Now)
				return;

			_wallTimeSeconds++;
			_wallDtStart = DateTime.Now;
			var ts = new TimeSpan(0, 0, _wallTimeSeconds);
			// Hours are not wrapped at 24 or padded; for example 3725 seconds shows as "1:02:05".
			lblWallTime.Text = $"{ts.Hours:##0}:{ts.Minutes:00}:{ts.Seconds:00}";
		}

		private void pnlLine_Paint(object sender, PaintEventArgs e) 
		{
			Rectangle rc;
			LinearGradientBrush lb;
			rc = new Rectangle(0, 0, (sender as Panel).Width, (sender as Panel).Height);
			lb = new LinearGradientBrush(rc, Color.Red, SystemColors.Control, LinearGradientMode.Horizontal);
			e.Graphics.FillRectangle(lb, rc);
			// The brush is disposed here because a new one is created on every paint.
			lb.Dispose();
		}
		
		private void lstVwLanguages_ItemChecked(object sender, ItemCheckedEventArgs e) 
		{
			if (e.Item == null)
				return;
			if (lstVwLanguages.Items.Count == 0)
				return;

			// Prevent recursive calls
			lstVwLanguages.ItemChecked -= lstVwLanguages_ItemChecked;
			
			if (!e.Item.Checked)
			{
				// Prevent unchecking the checked item
				if (!lstVwLanguages.Items.Cast<ListViewItem>().Any(item => item.Checked))
					e.Item.Checked = true;
				lstVwLanguages.ItemChecked += lstVwLanguages_ItemChecked;
				return;
			}

			var lang = Program.Localization.FindLanguageByCode(e.Item.Tag.ToString());
			if (lang != null && !lang.IsCompatible)
			{
				MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "Error_Language_Incompatible", "The language you selected is not compatible with the current version of the application.\n" + "Please replace the selected language with an updated version compatible with the product version."), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// An incompatible language is rejected by restoring the check marks to match the
				// current language code.
				foreach (ListViewItem item in lstVwLanguages.Items)
					item.Checked = item.Tag.ToString() == Program.Localization.CurrentLanguage.Code;
			}
			else
			{
				_setUiLanguage(e.Item.Tag.ToString());
			}

			// Removing before adding leaves exactly one subscription, since the handler was
			// detached on entry.
			lstVwLanguages.ItemChecked -= lstVwLanguages_ItemChecked;
			lstVwLanguages.ItemChecked += lstVwLanguages_ItemChecked;
		}

		private void picLogo_Click(object sender, EventArgs e) 
		{
			new AboutDialog().ShowDialog();
		}

		private void tmrTransferAnimation_Tick(object sender, EventArgs e) 
		{
			Image img = null;

			// Frames 0, 2 and 4 show busy_0 and frames 1 and 3 show busy_1, so one run shows five
			// frames before the default case ends it.
			switch (_transferAnimation)
			{
				case 0:
				case 2:
				case 4:
					img = Resources.busy_0_24px;
					break;

				case 1:
				case 3:
					img = Resources.busy_1_24px;
					break;

				default:
					// Restore state images
					_reader_OutputDeviceStateChanged(this, new ReaderDeviceStateChangedEventArgs(Program.Reader.OutputDevice, Program.Reader.OutputDeviceState, Program.Reader.OutputDeviceState));
					_reader_InputDeviceStateChanged(this, new ReaderDeviceStateChangedEventArgs(Program.Reader.InputDevice, Program.Reader.InputDeviceState, Program.Reader.InputDeviceState));
					_transferAnimation = 0;
					tmrTransferAnimation.Stop();
					return;
			}

			picInputDevice.Image = img;
			picOutputDevice.Image = img;
			_transferAnimation++;
		}

		private void lnkLblMissingElements_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			MessageBox.Show(_missingLangItems.ToString(), Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void InputSettings_Changed(object sender, EventArgs e) 
		{
			lnkLblInputApply.Enabled = true;
		}

		private void OutputSettings_Changed(object sender, EventArgs e) 
		{
			// The configure link is enabled only for entries after the first; index 0 and no
			// selection (-1) leave it disabled.
			lnkLblPluginConfigure2.Enabled = cmbOutputPlugins.SelectedIndex > 0;
			lnkLblOutputApply.Enabled = true;
		}
		
		private void btnOutputSQLite_Click(object sender, EventArgs e) 
		{
			SaveFileDialog sdlg = new SaveFileDialog();
			sdlg.Title = Program.Localization.LoadStringResource(string.Empty, "output_SaveDatabaseFileDlg_Title", "Please select location of database file...");
			sdlg.SupportMultiDottedExtensions = true;
			sdlg.ShowHelp = false;
			// Overwrite prompting is off, so an existing file can be picked without a warning.
			sdlg.OverwritePrompt = false;
			sdlg.RestoreDirectory = true;
			sdlg.Filter = "All files|*.*";
			if (sdlg.ShowDialog() == DialogResult.OK)
			{
				Program.Settings.AddDatabaseHost(sdlg.FileName);
				cmbOutputDatabase.Items.Clear();
				// The combo is rebuilt from the settings list and the first entry selected.
				cmbOutputDatabase.Items.AddRange(Program.Settings.DatabaseHosts.ToArray());
				cmbOutputDatabase.SelectedIndex = 0;
				lnkLblOutputApply.Enabled = true;
			}
		}
		
		private void panel_panelCollapsed(object sender, EventArgs e) 
		{
			dropMaintenance.Invalidate();
		}
		
		private void rdoOutputNone_CheckedChanged(object sender, EventArgs e) 
		{
			if (!(sender as RadioButton).Checked)
			{
				_outputActivatePanel(0);
			}
			else
			{
				_outputActivatePanel(1);
			}
		}
		
		private void picResetWallTime_Click(object sender, EventArgs e) 
		{
			_wallTimeSeconds = 0;
			lblWallTime.Text = "0:00:00";
			lblCardNo.Text = string.Empty;
			
			// After the reader counters are reset, the displayed counts are read back from the
			// reader rather than set to zero here.
			Program.Reader.ResetItemCounter(true, true);
			OnlineStampsRead = Program.Reader.PunchRecordCount;
			CardsRead = Program.Reader.CardReadCount;
		}
		
		private void tvwPlugins_AfterSelect(object sender, TreeViewEventArgs e) 
		{
			lnkLblPluginConfigure.Enabled = false;
			lnkLblPluginConfigure2.Enabled = false;
			// Both configure links stay disabled when there is no selection, no matching plugin,
			// or a live connection.
			if (tvwPlugins.SelectedNode == null)
				return;
			AvailablePlugin ap = Program.Plugins.AvailablePlugins.Find(tvwPlugins.SelectedNode.Text);
			if (ap == null)
				return;
			lblPluginName.Text = ap.Instance.Name;
			lblPluginDescription.Text = ap.Instance.Description;
			lblPluginVersion.Text = ap.Instance.Version;
			lblPluginAuthor.Text = ap.Instance.Author;
			lblPluginCompatibleVersion.Text = ap.Instance.CompatibleVersion;
			txtPluginConfiguration.Text = ap.Instance.ConfigurationString;
			
			if (this.IsConnected)
				return;
			lnkLblPluginConfigure.Enabled = true;
			lnkLblPluginConfigure2.Enabled = true;
		}
		
		private void picOutputDatabase_MouseUp(object sender, MouseEventArgs e) 
		{
			// The context menu opens at the mouse position, relative to the picture box, for any
			// mouse button.
			picOutputDatabase.ContextMenuStrip.Show(picOutputDatabase, e.Location);
		}
		
		private void lnkLblPluginConfigure_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			if (tvwPlugins.SelectedNode == null)
				return;
			AvailablePlugin ap = Program.Plugins.AvailablePlugins.Find(tvwPlugins.SelectedNode.Text);
			if (ap == null)
				return;
			
			if (this.IsConnected)
			{
				MessageBox.Show("Cannot configure the plugin when a connection is established.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			
			// The configuration text is refreshed from the plugin after its dialog closes, whether
			// or not anything changed.
			ap.Instance.ShowConfigDialog(this);
			txtPluginConfiguration.Text = ap.Instance.ConfigurationString;
		}
		
		private void lnkLblPluginRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			// The plugin list is reloaded first so that the tree is filled from the refreshed
			// list.
			Program.LoadPluginsList();
			_fillPluginsList();
		}
		
		private void mnuClearHistory_Click(object sender, EventArgs e) 
		{
			// History is cleared only while database output is selected.
			if (!rdoOutputDatabase.Checked)
				return;
			
			// Clear
			string currentHost = cmbOutputDatabase.Text;
			Program.Settings.DatabaseHosts = new List<string>();
			cmbOutputDatabase.Items.Clear();
			
			// Re-apply the currently selected output host to the settings
			if (string.IsNullOrEmpty(currentHost))
				return;
			Program.Settings.DatabaseHosts.Add(currentHost);
			cmbOutputDatabase.Items.Add(currentHost);
			cmbOutputDatabase.SelectedIndex = 0;
		}


		/// <summary>
		/// Calls to this method are removed by the compiler in builds without the DEBUG symbol.
		/// </summary>
		[Conditional("DEBUG")]
		private static void _tailCurrentLogFile() 
		{
			ProcessStartInfo psi = new ProcessStartInfo("cmd.exe");
			// The /k switch keeps the console window open after the tail command runs.
			psi.Arguments = "/k tail -f " + Program.FileLog.CurrentFullPath;
			
			try
			{
				Process.Start(psi);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Failed to tail the current log file: " + ex.Message + "\n\nThe command was\n" + psi.FileName + " " + psi.Arguments, Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private void lnkLblTail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
		}


		private void lnkLblActivityForm_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			// A visible activity form is reused; a hidden one is closed and replaced by a new
			// instance.
			if (Program.ActivityForm != null)
			{
				if (Program.ActivityForm.Visible)
				{
					Program.ActivityForm.BringToFront();
					return;
				}
				else
				{
					Program.ActivityForm.Close();
					Program.ActivityForm = null;
				}
			}
			
			Program.ActivityForm = new FormActivity();
			Program.ActivityForm.Show();
		}
		
		private void tvwPlugins_Click(object sender, EventArgs e) 
		{
			// AfterSelect does not fire when the selected node is clicked again, so Click re-runs
			// it to refresh the details; the null event args are never read there.
			this.tvwPlugins_AfterSelect(sender, null);
		}
		
		private void rdoInputSiDevice_CheckedChanged(object sender, EventArgs e) 
		{
			// When the button becomes unchecked, panel 0 is requested; when checked, panel 1.
			if (!(sender as RadioButton).Checked)
			{
				_inputActivatePanel(0);
			}
			else
			{
				_inputActivatePanel(1);
			}
		}
		
		private void rdoInputSiLive_CheckedChanged(object sender, EventArgs e) 
		{
			if (!(sender as RadioButton).Checked)
			{
				_inputActivatePanel(0);
			}
			else
			{
				_inputActivatePanel(2);
			}
		}

		private void btnInputSoapFilterDate_Click(object sender, EventArgs e) 
		{
			// Save transient data (such as global parameter changes) to settings
			_siLiveSoapValidateInputSettingsFromUi(false);
			
			FormSiSoapFilterDate f = new FormSiSoapFilterDate();
			f.StartDate = Program.Settings.SiLiveSoapFilterStartDate;
			f.EndDate = Program.Settings.SiLiveSoapFilterEndDate;
			// Cancelling leaves the stored dates unchanged; the label below is refreshed in both
			// cases.
			if (f.ShowDialog(this) == DialogResult.OK)
			{
				Program.Settings.SiLiveSoapFilterStartDate = f.StartDate;
				Program.Settings.SiLiveSoapFilterEndDate = f.EndDate;
			}
			
			// Update date filter label
			_siLiveSoapShowDateSpan();
		}
		
		private void lnkLblPluginConfigure2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			// Mirrors lnkLblPluginConfigure_LinkClicked, but looks up the plugin by the output
			// combo's text instead of the tree selection.
			if (cmbOutputPlugins.SelectedIndex < 0)
				return;
			AvailablePlugin ap = Program.Plugins.AvailablePlugins.Find(cmbOutputPlugins.Text);
			if (ap == null)
				return;
			
			if (this.IsConnected)
			{
				MessageBox.Show("Cannot configure the plugin when a connection is established.", Program.AssemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			
			ap.Instance.ShowConfigDialog(this);
			txtPluginConfiguration.Text = ap.Instance.ConfigurationString;
		}

		private void rdoOutputSiLive_CheckedChanged(object sender, EventArgs e) 
		{
			if (!(sender as RadioButton).Checked)
			{
				_outputActivatePanel(0);
			}
			else
			{
				_outputActivatePanel(4);
			}
		}
		
		private void tmrOrWare_Tick(object sender, EventArgs e) 
		{
			// Stopping first makes each timer start produce a single tick.
			tmrOrWare.Stop();
			
			// Stop immediately in case we're not OrWare-controlled
			if (!Program.IsOrWareControlled)
				return;
			
			// Answer the alive test
			_sendOrWareMessage(OrWareMessage.ALIVE_TEST_RESPONSE, this.Handle.ToInt32());
			// The short sleep runs on the UI thread, after the response is sent and before any
			// connect.
			Thread.Sleep(100);
			
			// Are we to connect right away?
			if (Program.OnStartupConnect)
			{
				_connectDisconnect(true);
			}
		}
		#endregion

		protected override void Dispose(bool disposing) 
		{
			// The designer's components container is disposed only on explicit disposal, not
			// during finalization.
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
	}
}
