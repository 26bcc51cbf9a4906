/*
 * Shows a borderless progress dialog with an overall bar, an optional detail panel with a second
 * bar, and a final message state with icon, Retry and Close buttons. On Load it subscribes to
 * Program-level events, SiComm progress events and UpdateCheck download events. FormClosing sets
 * IsClosing and unsubscribes that same set of handlers. Event handlers raised on other threads
 * re-enter themselves on the UI thread through Invoke, then route into SetProgress,
 * SetDetailedProgress or SetDetailedBootProgress, which clamp values, update the percent labels,
 * mirror progress on the taskbar and pump messages with Application.DoEvents. PromptClose moves
 * the dialog into its finished state and can start a timer that closes it through
 * Program.ProgressCloseDialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using Microsoft.WindowsAPICodePack.Taskbar;

using GaldaVio.Localization;
using GaldaVio.Common;
using GaldaVio.UpdateCheck;
using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
	public class FormProgress : Form
	{
		public FormProgress()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// The detail panel spans y 74–123 and covers progressBar at y 102, so hiding it and
		/// sending it back uncovers the overall bar; SetPaused and SetProgress also use its
		/// visibility to choose which bar the taskbar mirrors.
		/// </summary>
		public void HideDetailedProgress()
		{
			this.pnlDetailedProgress.Visible = false;
			this.pnlDetailedProgress.SendToBack();
		}

		/// <summary>
		/// A value of -1 keeps both bars where they are; any other value is written to both bars
		/// before they turn to the paused colour via PBM_SETSTATE. Native or taskbar failures are
		/// swallowed.
		/// </summary>
		public void SetPaused(int value = -1)
		{
			if (value != -1)
			{
				this.SetProgress(value);
				// The cast picks between the two SetDetailedProgress overloads, since a bare null
				// would be ambiguous; null clears the detail text.
				this.SetDetailedProgress(value, (MemoryProgressEventArgs)null);
			}

			this.lblProgress.Visible = true;
			this.lblDetailedPercent.Visible = true;

			try
			{
				// pause >> change colour to paused
				Program.SendMessage(this.progressBar.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_PAUSED, 0);
				Program.SendMessage(this.progressBarDetailed.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_PAUSED, 0);
				// The taskbar follows the detailed bar while the detail panel is visible,
				// otherwise the overall bar.
				TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Paused,
					this.pnlDetailedProgress.Visible ? this.progressBarDetailed.Value : this.progressBar.Value,
					this.pnlDetailedProgress.Visible ? this.progressBarDetailed.Maximum : this.progressBar.Maximum);
				Application.DoEvents();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Same flow as SetPaused, but the percent labels are hidden and the taskbar always takes
		/// its value from the overall bar.
		/// </summary>
		public void SetError(int value = -1)
		{
			if (value != -1)
			{
				this.SetProgress(value);
				this.SetDetailedProgress(value, (MemoryProgressEventArgs)null);
			}

			this.lblProgress.Visible = false;
			this.lblDetailedPercent.Visible = false;

			try
			{
				// change colour to error
				Program.SendMessage(this.progressBar.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_ERROR, 0);
				Program.SendMessage(this.progressBarDetailed.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_ERROR, 0);
				TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Error, this.progressBar.Value, this.progressBar.Maximum);
				Application.DoEvents();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Same flow as SetPaused, returning both bars and the taskbar to the normal state with the
		/// labels visible.
		/// </summary>
		public void SetNormal(int value = -1)
		{
			if (value != -1)
			{
				this.SetProgress(value);
				this.SetDetailedProgress(value, (MemoryProgressEventArgs)null);
			}

			this.lblProgress.Visible = true;
			this.lblDetailedPercent.Visible = true;

			try
			{
				// change colour to normal
				Program.SendMessage(this.progressBar.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_NORMAL, 0);
				Program.SendMessage(this.progressBarDetailed.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_NORMAL, 0);
				TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Normal, this.progressBar.Value, this.progressBar.Maximum);
				Application.DoEvents();
			}
			catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// The timer is stopped first so a countdown from an earlier prompt cannot close this one.
		/// </summary>
		public void PromptClose(string message, MessageBoxIcon icon, bool allowRetry = false, int autoClose = 0)
		{
			this.tmrAutoClose.Stop();

			// && binds tighter than ||, so this returns while closing, or when an auto-closing
			// prompt would replace a prompt that was shown to stay open (autoClose 0).
			if (this.IsClosing || autoClose > 0 && this.IsPersistentOpen)
			{
				return;
			}

			// The Cancel button becomes Close; its text comes from the FormTestView resource
			// section.
			this.btnCancel.Text = Program.Localization.LoadStringResource("FormTestView", "btnClose", "&Close");

			this.lblProgressInfo.Text = message;
			this.lblDetailedText.Text = string.Empty;
			this.lblAutoClose.Text = string.Empty;
			this.CancelButton = this.btnCancel;
			// Cleared so that pressing Close no longer asks for confirmation.
			this.CancelConfirmation = false;
			this.Focus();

			// Exclamation is the same enum value as Warning, Hand as Error and Stop, Asterisk as
			// Information; any other icon hides the picture and leaves the bar colours unchanged.
			switch (icon)
			{
				case MessageBoxIcon.Exclamation:
					this.picIcon.Visible = true;
					this.picIcon.Image = Properties.Resources.warning_48px;
					this.SetPaused();
					break;
				case MessageBoxIcon.Hand:
					this.picIcon.Visible = true;
					this.picIcon.Image = Properties.Resources.error_48px;
					this.SetError();
					break;
				case MessageBoxIcon.Asterisk:
					this.picIcon.Visible = true;
					this.picIcon.Image = Properties.Resources.ok_48px;
					this.SetNormal();
					break;			
				default:
					this.picIcon.Visible = false;
					break;
			}

			if (allowRetry)
			{
				this.btnRetry.Enabled = true;
				this.btnRetry.Visible = true;
				this.btnRetry.Focus();
			}
			else
			{
				this.btnRetry.Enabled = false;
				this.btnRetry.Visible = false;
			}

			// Zero means the prompt stays until the user acts, and marks the form so later
			// auto-closing prompts are ignored.
			this.IsPersistentOpen = autoClose == 0;
			if (autoClose == 0)
			{
				return;
			}

			// Caps the countdown, e.g. autoClose 90 becomes a deadline 60 seconds from now,
			// checked every 200 ms by tmrAutoClose.
			if (autoClose > 60)
			{
				autoClose = 60;
			}

			this._autoCloseDt = DateTime.Now.AddSeconds(autoClose);
			this.tmrAutoClose.Start();
		}

		/// <summary>
		/// DateTime.MinValue means no deadline; tmrAutoClose_Tick stops itself when it sees it.
		/// </summary>
		private DateTime _autoCloseDt = DateTime.MinValue;
        public bool IsPersistentOpen;
        /// <summary>
        /// When true, btnCancel_Click asks a yes/no question before cancelling.
        /// </summary>
        public bool CancelConfirmation;

        /// <summary>
        /// Only the upper end is clamped: with the default Maximum of 100, a value of 130 is shown
        /// as 100. The detail text shows position, file size and speed formatted by
        /// Helper.FormatByteSize.
        /// </summary>
        public void SetDetailedProgress(int value, UpdateCheck.DownloadProgressEventArgs detailedProgress)
		{
			if (this.IsClosing)
			{
				return;
			}

			this.progressBarDetailed.Value = value <= this.progressBarDetailed.Maximum ? value : this.progressBarDetailed.Maximum;

			this.lblDetailedText.Text = string.Empty;
			if (detailedProgress != null)
			{
				this.lblDetailedText.Text = Program.Localization.LoadStringResource("FormMain", "msgDownloadProgress", "{0} of {1} @ {2}/s", Helper.FormatByteSize(detailedProgress.CurrentPosition), Helper.FormatByteSize(detailedProgress.FileSize), Helper.FormatByteSize((long)detailedProgress.BytesPerSecond));
			}

			this.lblDetailedPercent.Text = string.Format("{0} %", this.progressBarDetailed.Value);

			// Any update resets both bars to the normal colour, so a paused or error colour lasts
			// only until the next progress event; these calls are not wrapped in try.
			Program.SendMessage(this.progressBar.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_NORMAL, 0);
			Program.SendMessage(this.progressBarDetailed.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_NORMAL, 0);
			TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Normal, this.progressBarDetailed.Value, this.progressBarDetailed.Maximum);
			Application.DoEvents();
		}

		/// <summary>
		/// Same flow as the download overload, but the detail text shows the current and maximum
		/// block numbers.
		/// </summary>
		public void SetDetailedProgress(int value, MemoryProgressEventArgs detailedProgress = null)
		{
			if (this.IsClosing)
			{
				return;
			}

			this.progressBarDetailed.Value = value <= this.progressBarDetailed.Maximum ? value : this.progressBarDetailed.Maximum;

			this.lblDetailedText.Text = string.Empty;
			if (detailedProgress != null)
			{
				this.lblDetailedText.Text = Program.Localization.LoadStringResource("FormMain", "msgReadingBlock", "Reading block {0} of {1}", detailedProgress.CurrentBlock, detailedProgress.MaxBlock);
			}

			this.lblDetailedPercent.Text = string.Format("{0} %", this.progressBarDetailed.Value);

			Program.SendMessage(this.progressBar.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_NORMAL, 0);
			Program.SendMessage(this.progressBarDetailed.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_NORMAL, 0);
			TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Normal, this.progressBarDetailed.Value, this.progressBarDetailed.Maximum);
			Application.DoEvents();
		}

		/// <summary>
		/// Shows firmware update progress; null arguments mean the image is still loading, so only
		/// a generic text is shown and the quality icon is cleared.
		/// </summary>
		public void SetDetailedBootProgress(int value, BootProgressEventArgs eventArgs)
		{
			if (this.IsClosing)
			{
				return;
			}

			this.progressBarDetailed.Value = value <= this.progressBarDetailed.Maximum ? value : this.progressBarDetailed.Maximum;

			if (eventArgs == null)
			{
				this.lblDetailedText.Text = Program.Localization.LoadStringResource("FormMain", "msgWritingFirmwareImage", "Loading firmware image...");
				this.picIcon.Image = null;
			}
			else
			{
				// Quality picks the icon: below 0 none, 0–50 poor, above 50 and below 90 fair,
				// anything else good; e.g. 75 shows the fair image.
				if (eventArgs.QualityPercentage < 0)
				{
					this.picIcon.Image = null;
				}
				else if (eventArgs.QualityPercentage >= 0 && eventArgs.QualityPercentage <= 50)
				{
					this.picIcon.Image = Properties.Resources.quality_poor;
				}
				else if (eventArgs.QualityPercentage > 50 && eventArgs.QualityPercentage < 90)
				{
					this.picIcon.Image = Properties.Resources.quality_fair;
				}
				else
				{
					this.picIcon.Image = Properties.Resources.quality_good;
				}

				string operationDescription = eventArgs.CurrentOperationDescription;
				// Only these two operation keys are localized; any other description is shown as
				// it arrives.
				switch (operationDescription)
				{
					case "WritingFirmwareImage":
						operationDescription = Program.Localization.LoadStringResource("FormMain", "msgFirmwareWritingImage", "Writing firmware image...");
						break;
					case "DeviceBootsNewFirmware":
						operationDescription = Program.Localization.LoadStringResource("FormMain", "msgFirmwareDeviceBoots", "Device boots new firmware...");
						break;
				}

				this.lblDetailedText.Text = operationDescription;

                // The headline is rewritten on every update with the device serial and old and new
                // firmware versions.
                this.lblProgressInfo.Text = Program.Localization.LoadStringResource("FormMain", "msgUpdatingFirmwareInProgress",
                    "Updating device (serial no {0})\nfirmware from {1} to {2}", eventArgs.DeviceSerial, eventArgs.OldFirmwareVersion, eventArgs.NewFirmwareVersion);
			}

			this.lblDetailedPercent.Text = string.Format("{0} %", this.progressBarDetailed.Value);

			try
			{
				Program.SendMessage(this.progressBar.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_NORMAL, 0);
				Program.SendMessage(this.progressBarDetailed.Handle, (int)Wcmds.WM_USER + (int)ProgressBarMessages.PBM_SETSTATE, (int)ProgressBarSTATES.PBST_NORMAL, 0);
				TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Normal, this.progressBarDetailed.Value, this.progressBarDetailed.Maximum);
				Application.DoEvents();
			}
			catch (Exception)
			{
			}
		}

        /// <summary>
        /// Clamps like the detail methods, but the taskbar is updated only while the detail panel
        /// is hidden, because otherwise it follows the detailed bar. The bar colour state is left
        /// unchanged.
        /// </summary>
        public void SetProgress(int value)
		{
			if (this.IsClosing)
			{
				return;
			}

			this.progressBar.Value = value <= this.progressBar.Maximum ? value : this.progressBar.Maximum;

			this.lblProgress.Text = string.Format("{0} %", this.progressBar.Value);

			if (!this.pnlDetailedProgress.Visible)
			{
				TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Normal, this.progressBar.Value, this.progressBar.Maximum);
			}

			Application.DoEvents();
		}

		/// <summary>
		/// Reads and writes the headline label, which PromptClose, SetDetailedBootProgress and
		/// _uiLanguageChanged also overwrite.
		/// </summary>
		public string Title
		{
			get
			{
				return this.lblProgressInfo.Text;
			}
			set
			{
				this.lblProgressInfo.Text = value;
			}
		}

		/// <summary>
		/// An empty or null message keeps the designer text.
		/// </summary>
		public FormProgress(string customMessage = "")
			: this()
		{
			if (!string.IsNullOrEmpty(customMessage))
			{
				this.lblProgressInfo.Text = customMessage;
			}
		}

		/// <summary>
		/// Null stands for indeterminate progress: reading returns null while the bar is in marquee
		/// style.
		/// </summary>
		public int? Progress
		{
			get
			{
				if (this.progressBar.Style == ProgressBarStyle.Marquee)
				{
					return null;
				}

				return this.progressBar.Value;
			}
			set
			{
				if (value == null)
				{
					this.progressBar.Style = ProgressBarStyle.Marquee;
					this.progressBar.Value = 100; // marquee appears on full bar
					this.lblProgress.Visible = false;
				}
				else
				{
					this.progressBar.Style = ProgressBarStyle.Continuous;
					// Unlike SetProgress, this value is not clamped to Maximum before it is
					// assigned.
					this.progressBar.Value = value.Value;
					this.lblProgress.Text = string.Format("{0} %", value);
					this.lblProgress.Visible = true;
					TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Normal, this.progressBar.Value, this.progressBar.Maximum);
				}
			}
		}

		/// <summary>
		/// Sets the caption from product name and version, wires the shared events and applies the
		/// current language at once; UpdateCheck is wired last because of the early return when it
		/// is null.
		/// </summary>
		private void FormProgress_Load(object sender, EventArgs e)
		{
			this.Text = Program.ProductName + " v" + Program.ProductVersionString;

			Program.UiLanguageChanged += this._uiLanguageChanged;
			Program.ProgressFormLocationCanged += this._program_ProgressFormLocationCanged;

			if (Program.SiComm != null)
			{
				Program.SiComm.ProgressChanged += this._siComm_ProgressChanged;
				Program.SiComm.ProgressCompleted += this._siComm_ProgressCompleted;
				Program.SiComm.BackupReadProgressChanged += this._siComm_BackupReadProgressChanged;
				Program.SiComm.SiCardReadProgressChanged += this._siComm_SiCardReadProgressChanged;
				Program.SiComm.BootProgressChanged += this._siComm_BootProgressChanged;
				Program.SiComm.SiCardWriteProgressChanged += this._siComm_SiCardWriteProgressChanged;
			}

			this._uiLanguageChanged(this, new EventArgs());

			if (Program.UpdateCheck == null)
			{
				return;
			}

			Program.UpdateCheck.DownloadProgressChanged += this._updateCheck_DownloadProgressChanged;
			Program.UpdateCheck.DownloadProgressCompleted += this._updateCheck_DownloadProgressCompleted;
			Program.UpdateCheck.DownloadProgressFailed += this._updateCheck_DownloadProgressFailed;
		}

		/// <summary>
		/// Like every event handler here, it re-invokes itself synchronously on the UI thread when
		/// called from another thread; the IsClosing check then runs again there.
		/// </summary>
		private void _siComm_SiCardWriteProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (this.IsClosing)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressChangedEventHandler(this._siComm_SiCardWriteProgressChanged), new object[] { sender, e });
			}
			else
			{
				this.pnlDetailedProgress.Visible = true;
				this.pnlDetailedProgress.BringToFront();
				this.SetDetailedProgress(e.ProgressPercentage, (MemoryProgressEventArgs)null);
			}
		}
		
		/// <summary>
		/// Centres this form over the sender, e.g. sender Left 100 and Width 800 with this Width
		/// 400 gives Left 100 + (800 − 400) / 2 = 300.
		/// </summary>
		internal void _program_ProgressFormLocationCanged(object sender, EventArgs e)
		{
			if (sender == null)
			{
				return;
			}

			Form f = (Form)sender;
			this.Left = f.Left + ((f.Width - this.Width) / 2);
			this.Top = f.Top + ((f.Height - this.Height) / 2);
		}

		/// <summary>
		/// Applies localized texts to all controls, then resets the headline and Cancel label,
		/// which replaces a Close label or message left by PromptClose.
		/// </summary>
		internal void _uiLanguageChanged(object sender, EventArgs e)
		{
			GaldaVio.Localization.Localization.GetLocalizationToControl(Program.Localization, this);
            this.lblProgressInfo.Text = Program.Localization.LoadStringResource("FormMain", "msgPleaseWait", "Please wait...");
			this.btnCancel.Text = Program.Localization.LoadStringResource("FormProgress", "btnCancel", "&Cancel");
		}

        private void FormProgress_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Set before unsubscribing so callbacks already queued through Invoke return without
			// touching controls being torn down.
			this.IsClosing = true;
			
			Program.UiLanguageChanged -= this._uiLanguageChanged;
			Program.ProgressFormLocationCanged -= this._program_ProgressFormLocationCanged;
			if (Program.SiComm != null)
			{
				Program.SiComm.ProgressChanged -= this._siComm_ProgressChanged;
				Program.SiComm.ProgressCompleted -= this._siComm_ProgressCompleted;
				Program.SiComm.BackupReadProgressChanged -= this._siComm_BackupReadProgressChanged;
				Program.SiComm.SiCardReadProgressChanged -= this._siComm_SiCardReadProgressChanged;
				Program.SiComm.BootProgressChanged -= this._siComm_BootProgressChanged;
				Program.SiComm.SiCardWriteProgressChanged -= this._siComm_SiCardWriteProgressChanged;
			}

			if (Program.UpdateCheck == null)
			{
				return;
			}

			Program.UpdateCheck.DownloadProgressChanged -= this._updateCheck_DownloadProgressChanged;
			Program.UpdateCheck.DownloadProgressCompleted -= this._updateCheck_DownloadProgressCompleted;
			Program.UpdateCheck.DownloadProgressFailed -= this._updateCheck_DownloadProgressFailed;
		}
		
		internal void _updateCheck_DownloadProgressFailed(object sender, Exception e)
		{
			if (this.IsClosing)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new ErrorOccuredEventHandler(this._updateCheck_DownloadProgressFailed), new object[] { sender, e});
			}
			else
			{
				// MessageBoxIcon.Error equals Hand, so the prompt shows the error icon and error
				// colour.
				this.PromptClose(Program.Localization.LoadStringResource("FormMain", "msgDownloadFailed", "Download failed") + ":\n" + e.Message, MessageBoxIcon.Error);
			}
		}

		internal void _updateCheck_DownloadProgressCompleted(object sender, ProgressChangedEventArgs e)
		{
			if (this.IsClosing)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressChangedEventHandler(this._updateCheck_DownloadProgressCompleted), new object[] { sender, e});
			}
			else
			{
				// Completion fills the overall bar directly, without the clamping and IsClosing
				// check in SetProgress.
				this.progressBar.Value = this.progressBar.Maximum;
				this.lblProgress.Text = string.Format("{0} %", this.progressBar.Value);
				TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Normal, this.progressBar.Value, this.progressBar.Maximum);
				Application.DoEvents();
			}
		}

		internal void _updateCheck_DownloadProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (this.IsClosing)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressChangedEventHandler(this._updateCheck_DownloadProgressChanged), new object[] { sender, e});
			}
			else
			{
				DownloadProgressEventArgs detailedProgress = null;
				if (e.UserState != null)
				{
					// UserState must be a DownloadProgressEventArgs or null; any other type makes
					// the cast throw.
					detailedProgress = (DownloadProgressEventArgs)e.UserState;
				}
				this.pnlDetailedProgress.Visible = true;
				this.pnlDetailedProgress.BringToFront();
				this.SetDetailedProgress(e.ProgressPercentage, detailedProgress);
			}
		}

		internal void _siComm_BootProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (this.IsClosing)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressChangedEventHandler(this._siComm_BootProgressChanged), new object[] { sender, e});
			}
			else
			{
				// Negative percentages are dropped before the detail panel is shown.
				if (e.ProgressPercentage < 0)
				{
					return;
				}

				BootProgressEventArgs detailedProgress = null;
				if (e.UserState != null)
				{
					detailedProgress = (BootProgressEventArgs)e.UserState;
				}
				this.pnlDetailedProgress.Visible = true;
				this.pnlDetailedProgress.BringToFront();
				this.SetDetailedBootProgress(e.ProgressPercentage, detailedProgress);
			}
		}

		internal void _siComm_BackupReadProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (this.IsClosing)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressChangedEventHandler(this._siComm_BackupReadProgressChanged), new object[] { sender, e});
			}
			else
			{
				MemoryProgressEventArgs detailedProgress = null;
				if (e.UserState != null)
				{
					detailedProgress = (MemoryProgressEventArgs)e.UserState;
				}
				this.pnlDetailedProgress.Visible = true;
				this.pnlDetailedProgress.BringToFront();
				this.SetDetailedProgress(e.ProgressPercentage, detailedProgress);
			}
		}

		internal void _siComm_SiCardReadProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (this.IsClosing)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressChangedEventHandler(this._siComm_SiCardReadProgressChanged), new object[] { sender, e});
			}
			else
			{
				MemoryProgressEventArgs detailedProgress = null;
				if (e.UserState != null)
				{
					detailedProgress = (MemoryProgressEventArgs)e.UserState;
				}
				this.pnlDetailedProgress.Visible = true;
				this.pnlDetailedProgress.BringToFront();
				this.SetDetailedProgress(e.ProgressPercentage, detailedProgress);
			}
		}

		internal void _siComm_ProgressCompleted(object sender, ProgressChangedEventArgs e)
		{
			if (this.IsClosing)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressChangedEventHandler(this._siComm_ProgressCompleted), new object[] { sender, e});
			}
			else
			{
				// IgnoreProgress suppresses only the general SiComm progress and completion;
				// detailed and download handlers still update the form.
				if (this.IgnoreProgress)
				{
					return;
				}

				this.progressBar.Value = this.progressBar.Maximum;
				this.lblProgress.Text = string.Format("{0} %", this.progressBar.Value);
				TaskbarProgress.SetStateAndValue(TaskbarProgressBarState.Normal, this.progressBar.Value, this.progressBar.Maximum);
				Application.DoEvents();
			}
		}

		internal void _siComm_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (this.IsClosing)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressChangedEventHandler(this._siComm_ProgressChanged), new object[] { sender, e });
			}
			else
			{
				if (this.IgnoreProgress)
				{
					return;
				}
				
				this.SetProgress(e.ProgressPercentage);

				Application.DoEvents();
			}
		}

		/// <summary>
		/// IgnoreProgress lets a caller keep the overall bar still while SiComm reports progress;
		/// IsClosing is set once in FormClosing and never cleared.
		/// </summary>
		public bool IgnoreProgress;
		internal bool IsClosing;

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// The confirmation defaults to No (Button2); answering No keeps the operation running
			// and the dialog open.
			if (this.CancelConfirmation && MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgCancelOperationConfirmation", "Do you really want to cancel the current operation?"), Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
			{
				return;
			}

			// Program is notified of the cancel before the dialog is closed.
			Program.OnProgressUserCancelled(this);
			Program.ProgressCloseDialog();
		}

		private void tmrAutoClose_Tick(object sender, EventArgs e)
		{
			if (this._autoCloseDt == DateTime.MinValue)
			{
				this.tmrAutoClose.Stop();
				return;
			}

			// Once the deadline passes the timer stops and the dialog is closed through Program,
			// yet the label below is still updated in this tick.
			if (this._autoCloseDt <= DateTime.Now)
			{
				this.tmrAutoClose.Stop();
				Program.ProgressCloseDialog();
			}

			TimeSpan diff = this._autoCloseDt.Subtract(DateTime.Now);
			// Remaining time is rounded up, e.g. 2.3 seconds left shows "3...".
			this.lblAutoClose.Text = string.Format("{0:0}...", Math.Ceiling(diff.TotalSeconds));
		}

		private void btnRetry_Click(object sender, EventArgs e)
		{
			// Retry only notifies Program; the form itself keeps its current state.
			Program.OnProgressUserResumed(this);
		}

		private IContainer components;
		private ProgressBar progressBar;
		private Button btnCancel;
		private Panel pnlBox;
		internal Label lblProgressInfo;
		private PictureBox picIcon;
		private Label lblAutoClose;
		private System.Windows.Forms.Timer tmrAutoClose;
		private Button btnRetry;
		private Panel pnlDetailedProgress;
		private Label lblDetailedText;
		private ProgressBar progressBarDetailed;
		private Label lblDetailedPercent;
		private Label lblProgress;
		private ToolTip toolTipQuality;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The main bar keeps the default Maximum of 100, which the clamping above relies on; the
		/// form has no border, control box or taskbar button, and tmrAutoClose ticks every 200 ms.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.progressBar = new ProgressBar();
			this.btnCancel = new Button();
			this.pnlBox = new Panel();
			this.pnlDetailedProgress = new Panel();
			this.lblDetailedText = new Label();
			this.progressBarDetailed = new ProgressBar();
			this.lblDetailedPercent = new Label();
			this.btnRetry = new Button();
			this.lblAutoClose = new Label();
			this.picIcon = new PictureBox();
			this.lblProgress = new Label();
			this.lblProgressInfo = new Label();
			this.tmrAutoClose = new System.Windows.Forms.Timer(this.components);
			this.toolTipQuality = new ToolTip(this.components);
			this.pnlBox.SuspendLayout();
			this.pnlDetailedProgress.SuspendLayout();
			((ISupportInitialize)this.picIcon).BeginInit();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new Point(7, 102);
			this.progressBar.Margin = new Padding(7, 3, 7, 3);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(386, 19);
			this.progressBar.TabIndex = 1;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(268, 130);
			this.btnCancel.Margin = new Padding(3, 3, 3, 6);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(120, 35);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// pnlBox
			// 
			this.pnlBox.BackColor = SystemColors.Window;
			this.pnlBox.Controls.Add(this.pnlDetailedProgress);
			this.pnlBox.Controls.Add(this.btnRetry);
			this.pnlBox.Controls.Add(this.lblAutoClose);
			this.pnlBox.Controls.Add(this.picIcon);
			this.pnlBox.Controls.Add(this.btnCancel);
			this.pnlBox.Controls.Add(this.progressBar);
			this.pnlBox.Controls.Add(this.lblProgress);
			this.pnlBox.Controls.Add(this.lblProgressInfo);
			this.pnlBox.Cursor = Cursors.Default;
			this.pnlBox.Dock = DockStyle.Fill;
			this.pnlBox.Location = new Point(0, 0);
			this.pnlBox.Name = "pnlBox";
			this.pnlBox.Size = new Size(400, 173);
			this.pnlBox.TabIndex = 6;
			// 
			// pnlDetailedProgress
			// 
			this.pnlDetailedProgress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlDetailedProgress.BackColor = SystemColors.Window;
			this.pnlDetailedProgress.Controls.Add(this.lblDetailedText);
			this.pnlDetailedProgress.Controls.Add(this.progressBarDetailed);
			this.pnlDetailedProgress.Controls.Add(this.lblDetailedPercent);
			this.pnlDetailedProgress.Location = new Point(0, 74);
			this.pnlDetailedProgress.Name = "pnlDetailedProgress";
			this.pnlDetailedProgress.Size = new Size(400, 49);
			this.pnlDetailedProgress.TabIndex = 7;
			this.pnlDetailedProgress.Visible = false;
			// 
			// lblDetailedText
			// 
			this.lblDetailedText.Location = new Point(7, 5);
			this.lblDetailedText.Name = "lblDetailedText";
			this.lblDetailedText.Size = new Size(224, 17);
			this.lblDetailedText.TabIndex = 5;
			this.lblDetailedText.TextAlign = ContentAlignment.MiddleRight;
			// 
			// progressBarDetailed
			// 
			this.progressBarDetailed.Location = new Point(7, 26);
			this.progressBarDetailed.Margin = new Padding(7, 3, 7, 3);
			this.progressBarDetailed.Name = "progressBarDetailed";
			this.progressBarDetailed.Size = new Size(386, 19);
			this.progressBarDetailed.TabIndex = 1;
			// 
			// lblDetailedPercent
			// 
			this.lblDetailedPercent.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lblDetailedPercent.Location = new Point(306, 5);
			this.lblDetailedPercent.Name = "lblDetailedPercent";
			this.lblDetailedPercent.Size = new Size(87, 17);
			this.lblDetailedPercent.TabIndex = 4;
			this.lblDetailedPercent.TextAlign = ContentAlignment.MiddleRight;
			// 
			// btnRetry
			// 
			this.btnRetry.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnRetry.DialogResult = DialogResult.Cancel;
			this.btnRetry.Location = new Point(142, 130);
			this.btnRetry.Margin = new Padding(3, 3, 3, 6);
			this.btnRetry.Name = "btnRetry";
			this.btnRetry.Size = new Size(120, 35);
			this.btnRetry.TabIndex = 8;
			this.btnRetry.Text = "&Retry";
			this.btnRetry.UseVisualStyleBackColor = true;
			this.btnRetry.Visible = false;
			this.btnRetry.Click += new EventHandler(this.btnRetry_Click);
			// 
			// lblAutoClose
			// 
			this.lblAutoClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lblAutoClose.Location = new Point(3, 140);
			this.lblAutoClose.Name = "lblAutoClose";
			this.lblAutoClose.Size = new Size(72, 27);
			this.lblAutoClose.TabIndex = 7;
			this.lblAutoClose.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// picIcon
			// 
			this.picIcon.BackColor = SystemColors.Window;
			this.picIcon.Location = new Point(7, 8);
			this.picIcon.Name = "picIcon";
			this.picIcon.Size = new Size(48, 48);
			this.picIcon.TabIndex = 6;
			this.picIcon.TabStop = false;
			// 
			// lblProgress
			// 
			this.lblProgress.Location = new Point(5, 81);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new Size(389, 16);
			this.lblProgress.TabIndex = 4;
			this.lblProgress.TextAlign = ContentAlignment.MiddleRight;
			// 
			// lblProgressInfo
			// 
			this.lblProgressInfo.BackColor = Color.Transparent;
			this.lblProgressInfo.Location = new Point(61, 9);
			this.lblProgressInfo.Name = "lblProgressInfo";
			this.lblProgressInfo.Size = new Size(332, 114);
			this.lblProgressInfo.TabIndex = 5;
			this.lblProgressInfo.Text = "Please wait...";
			this.lblProgressInfo.TextAlign = ContentAlignment.TopCenter;
			// 
			// tmrAutoClose
			// 
			this.tmrAutoClose.Interval = 200;
			this.tmrAutoClose.Tick += new EventHandler(this.tmrAutoClose_Tick);
			// 
			// FormProgress
			// 
			this.AutoScaleDimensions = new SizeF(7F, 17F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.White;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(400, 173);
			this.ControlBox = false;
			this.Controls.Add(this.pnlBox);
			this.Cursor = Cursors.SizeAll;
			this.DoubleBuffered = true;
			this.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "FormProgress";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "FormProgress";
			this.FormClosing += new FormClosingEventHandler(this.FormProgress_FormClosing);
			this.Load += new EventHandler(this.FormProgress_Load);
			this.pnlBox.ResumeLayout(false);
			this.pnlDetailedProgress.ResumeLayout(false);
			((ISupportInitialize)this.picIcon).EndInit();
			this.ResumeLayout(false);
		}
	}
}
