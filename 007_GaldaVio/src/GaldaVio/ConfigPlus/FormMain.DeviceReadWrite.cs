/*
 * Starts device operations from the main form: writing the configuration, reading the
 * configuration or backup memory, getting or setting the device time, clearing the mass start
 * time, and opening a kept-alive connection. Each entry method first requires a selected
 * connection in _currentDevice, then usually shows the progress dialog, opens the channel through
 * _openSiComm and issues one request on Program.SiComm. Before the request the methods record what
 * was asked for in the shared fields _writeDeviceConfig and _followUpAction. Writing builds a
 * GaldavioDevice from the UI, tests it for configuration issues, asks the user about each issue,
 * validates hardware flags per product type and then sends it.
 */
using System;
using System.Windows.Forms;
using ListViewPrinter;
using GaldaVio.Communication;
using YAXLib;
using System.Text.RegularExpressions;
using Microsoft.WindowsAPICodePack.Dialogs;
using Ionic.Zip;
using System.IO.Ports;
using GaldaVio.Common;

namespace GaldaVio.ConfigPlus
{
	public partial class FormMain : Form
	{
	  #region Write device configuration

	  /// <summary>
	  /// followUpAction is stored in _followUpAction, unless the baud rate prompt below replaces it
	  /// with ChangeBaudrate. setAsDefault and doNotSetDeviceTime are passed to SetSystemData, and
	  /// setAsDefault also sets EwdCounter for two product types.
	  /// </summary>
	  private void _writeDevice(Action followUpAction = Action.NotSet, bool setAsDefault = false, bool doNotSetDeviceTime=false)
		{
			if(_currentDevice == null)
			{
				MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// For the listed product types an operating mode must be chosen. The combo index is
			// looked up in _availableOpModes, and an index that is not a key there counts as
			// NotSet, which stops the write with a message.
			switch(Program.SiComm.Device.Product.ProductType)
			{
				case (ProductType)33160:
				case (ProductType)33168:
				case (ProductType)33175:
				case (ProductType)33176:
				case (ProductType)33182:
				case (ProductType)36249:
				case (ProductType)37271:
				case (ProductType)37272:
				case (ProductType)37279:
				case (ProductType)38295:
				case (ProductType)40346:
				case (ProductType)45463:
				case (ProductType)52635:
					OperatingConfiguration cp;
					if(_availableOpModes.ContainsKey(cmbConfigOpMode.SelectedIndex))
						cp = _availableOpModes[cmbConfigOpMode.SelectedIndex];
					else
						cp = new OperatingConfiguration { Mode = OperatingMode.NotSet };
					if(cp.Mode == OperatingMode.NotSet)
					{
						MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectValidOperatingMode", "Please select a valid operating mode."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return;
					}
					break;
			}

			// The question is asked only when no target device is selected and only for three
			// product types. A No answer closes the progress dialog and aborts.
			if(_currentTargetDevice == TargetDevice.None)
			{
				switch(Program.SiComm.Device.Product.ProductType)
				{
					case (ProductType)37271:
					case (ProductType)37272:
					case (ProductType)45463:
						if(!MessageMask.IsSet(MessageBoxMask.WriteMainStationQuestion))
						{
							bool showNextTime;
							if(MsgBoxEx.Show(this, out showNextTime, Program.Localization.LoadStringResource("FormMain", "msgChangeMainStationSettings", "Are you sure you want to change the settings of the main station?"), Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, true, Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again")) == System.Windows.Forms.DialogResult.No)
							{
								Program.ProgressCloseDialog();
								return;
							}
							// When showNextTime comes back true, the mask bit is set and this
							// question is skipped on later writes; every prompt below uses the
							// same pattern with its own mask bit.
							if(showNextTime)
								MessageMask.SetValue(MessageBoxMask.WriteMainStationQuestion);
						}
						break;
				}
			}


			// create the data block to be transferred to the device
			GaldavioDevice sid;
			// A false result aborts the write here without any further message.
			if(!_getUiToDeviceConfiguration(out sid)) return;

			// The issue flags depend on both the built configuration and the current target. Each
			// flag tested below can raise at most one prompt.
			sid.ConfigurationIssues = GaldaVio.Communication.Communication.TestConfigurationIssues(Program.SiComm, sid, _currentTargetDevice);

			if(FlagsHelper.IsSet(sid.ConfigurationIssues, ConfigurationIssues.BCFinishRecommended) && !MessageMask.IsSet(MessageBoxMask.StationIsBcFinish))
			{
				bool showNextTime;
				if
				(
					MsgBoxEx.Show
					(
						this,
						out showNextTime,
						Program.Localization.LoadStringResource("FormMain", "msgBcFinishWarning", "Warning: BC_Finish will switch off the AIR+ mode of the SIAC. Do you want to continue?"),
						Program.ProductName,
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button2,
						true,
						Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again")
					) == System.Windows.Forms.DialogResult.No
				)
				{
					Program.ProgressCloseDialog();
					return;
				}
				if(showNextTime)
					MessageMask.SetValue(MessageBoxMask.StationIsBcFinish);
			}
			if(FlagsHelper.IsSet(sid.ConfigurationIssues, ConfigurationIssues.AutosendNotRecommended) && !MessageMask.IsSet(MessageBoxMask.AutosendNotRecommended))
			{
				bool showNextTime;
				// Cancel aborts the whole write. No keeps the write but turns Autosend off in both
				// sid and the checkbox, so the UI matches what is sent. Yes leaves Autosend on.
				DialogResult result = MsgBoxEx.Show(this, out showNextTime, Program.Localization.LoadStringResource("FormMain", "msgReadoutAutosendEnable", "Do you really want to enable Autosend mode for your readout station?"), Program.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, true, Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again"));
				if(result == DialogResult.Cancel)
				{
					Program.ProgressCloseDialog();
					return;
				}
				else if(result == DialogResult.No)
				{
					sid.AutoSendMode = false;
					chkConfigAutosend.Checked = false;
				}
				if(showNextTime)
					MessageMask.SetValue(MessageBoxMask.AutosendNotRecommended);
			}

			// Both issue flags share a single mask bit, so choosing "do not ask again" silences
			// both cases.
			if(FlagsHelper.IsSet(sid.ConfigurationIssues, ConfigurationIssues.CodeNumberRangeRecommended) || FlagsHelper.IsSet(sid.ConfigurationIssues, ConfigurationIssues.CodeNumberRangeRequired))
			{
				if(!MessageMask.IsSet(MessageBoxMask.CodeNumberRangeRecommended))
				{
					// The range shown defaults to 31..255 for the Required case. If the
					// Recommended flag is set it becomes 1..30, and it also wins when both flags
					// are set; for example, only Required set gives a message naming 31 and 255.
					int min = 31, max = 255;
					if(FlagsHelper.IsSet(sid.ConfigurationIssues, ConfigurationIssues.CodeNumberRangeRecommended))
					{
						min = 1;
						max = 30;
					}

					// show the warning
					bool showNextTime;
					if
					(
						MsgBoxEx.Show
						(
							this,
							out showNextTime,
							Program.Localization.LoadStringResource("FormMain", "msgCodeNumberRangeWarning", "The code number for the chosen operating mode is out of the recommended number range.\nYou should choose a code number between {0} and {1}.\n\nAre you sure you want to continue?", min, max),
							Program.ProductName,
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button2,
							true,
							Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again")
						) == System.Windows.Forms.DialogResult.No
					)
					{
						Program.ProgressCloseDialog();
						return;
					}
					if(showNextTime)
						MessageMask.SetValue(MessageBoxMask.CodeNumberRangeRecommended);
				}
			}
			if(FlagsHelper.IsSet(sid.ConfigurationIssues, ConfigurationIssues.ClearStationIsNotCn1) && !MessageMask.IsSet(MessageBoxMask.ClearStationIsNotCn1))
			{
				// show the warning
				bool showNextTime;
				if
				(
					MsgBoxEx.Show
					(
						this,
						out showNextTime,
						Program.Localization.LoadStringResource("FormMain", "msgCodeNumberRangeWarning2", "The code number for the chosen operating mode 'CLEAR' is recommended to be 1.\n\nAre you sure you want to continue?"),
						Program.ProductName,
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button2,
						true,
						Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again")
					) == System.Windows.Forms.DialogResult.No
				)
				{
					Program.ProgressCloseDialog();
					return;
				}
				if(showNextTime)
					MessageMask.SetValue(MessageBoxMask.ClearStationIsNotCn1);
			}

			// This prompt appears only when the caller passed no follow-up action, so a requested
			// action is never overridden.
			if(FlagsHelper.IsSet(sid.ConfigurationIssues, ConfigurationIssues.WkPortActiveRecommended) && followUpAction == Action.NotSet && !MessageMask.IsSet(MessageBoxMask.PrintoutWrongBaudrate))
			{
				// show the warning and offer a solution
				bool showNextTime;
				DialogResult result = MsgBoxEx.Show(this, out showNextTime, Program.Localization.LoadStringResource("FormMain", "msgChangePrintoutBaudrate", "Running your printout station on 38400 baud will not allow you to use a thermal printer directly connected to the device.\nTherefore it is recommended to change the baudrate to 4800 baud.\n\nDo you want me to do this after I have applied the settings?"), Program.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, true, Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again"));
				if(result == DialogResult.Cancel)
				{
					Program.ProgressCloseDialog();
					return;
				}
				else if(result == DialogResult.Yes)
				{
					// Yes schedules the baud rate change as the follow-up action, which is stored
					// in _followUpAction below once all prompts are passed.
					followUpAction = Action.ChangeBaudrate;
				}
				if(showNextTime)
					MessageMask.SetValue(MessageBoxMask.PrintoutWrongBaudrate);
			}
			if(FlagsHelper.IsSet(sid.ConfigurationIssues, ConfigurationIssues.LegacyprotocolNotRecommended) && !MessageMask.IsSet(MessageBoxMask.LegacymodeNotRecommended))
			{
				// show the warning and offer a solution
				bool showNextTime;
				DialogResult result = MsgBoxEx.Show(this, out showNextTime, Program.Localization.LoadStringResource("FormMain", "msgDoNotUseLegacyProtocol", "Do you really want to enable legacy protocol mode?\n\nThis mode is intended only for backwards compatibility for use with software that is not aware of BSx7/8 devices."), Program.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, true, Program.Localization.LoadStringResource("FormMain", "msgDoNotAskAgain", "Do not ask again"));
				// Cancel returns here without calling ProgressCloseDialog.
				if(result == DialogResult.Cancel)
				{
					return;
				}
				else if(result == DialogResult.No)
				{
					// No keeps the write but clears legacy mode in both the checkbox and sid.
					chkConfigLegacyProtocol.Checked = false;
					sid.LegacyProtocolMode = false;
				}
				if(showNextTime)
					MessageMask.SetValue(MessageBoxMask.LegacymodeNotRecommended);
			}

			// The follow-up action is stored only after all prompts have passed, so any write
			// aborted above leaves the previous _followUpAction unchanged.
			_followUpAction = followUpAction;
			Program.ProgressShowDialog(this);

			// close old socket and start a new one now
			switch(Program.SiComm.Device.Product.ProductType)
			{
				// For each product type group the SiComm target is chosen and sid is passed by ref
				// through the hardware flag validity for that type and mode, which may change it
				// in place. When the matrix returns null, a default HwConfigFlagValidity is used
				// instead.
				case (ProductType)33160:
				case (ProductType)33168:
				case (ProductType)33175:
				case (ProductType)33176:
				case (ProductType)33182:
				case (ProductType)36249:
				case (ProductType)37271:
				case (ProductType)37272:
				case (ProductType)37279:
				case (ProductType)38295:
				case (ProductType)40346:
				case (ProductType)45463:
				case (ProductType)52635:
					// The user's chosen target is used, and validity is keyed on the mode being
					// written, sid.OperatingMode.
					Program.SiComm.TargetDevice = _currentTargetDevice;
					(HardwareConfigurationMatrix.Instance.GetHardwareConfigFlagsValidity(Program.SiComm.Device.Product.ProductType, sid.OperatingMode) ?? new HwConfigFlagValidity()).ValidateAndFixConfiguration(ref sid);
					break;
				// These types always address the connected device. Validity is keyed on the
				// device's current operating mode, not on sid's.
				case (ProductType)36978:
				case (ProductType)37105:
					Program.SiComm.TargetDevice = TargetDevice.None;
					// Writing as default sets EwdCounter to 65535.
					if(setAsDefault)
						sid.EwdCounter = 65535;
					(HardwareConfigurationMatrix.Instance.GetHardwareConfigFlagsValidity(Program.SiComm.Device.Product.ProductType, Program.SiComm.Device.OperatingMode) ?? new HwConfigFlagValidity()).ValidateAndFixConfiguration(ref sid);
					break;
				// These types have no operating mode, so the lookup uses OperatingMode.None.
				case (ProductType)7069:
				case (ProductType)33:
					Program.SiComm.TargetDevice = TargetDevice.None;
					(HardwareConfigurationMatrix.Instance.GetHardwareConfigFlagsValidity(Program.SiComm.Device.Product.ProductType, OperatingMode.None) ?? new HwConfigFlagValidity()).ValidateAndFixConfiguration(ref sid);
					break;
			}
			// The channel opens with Program.SiComm.TargetDevice as set above. For product types
			// not listed in the switch, the target keeps its previous value and sid goes out
			// without this validation.
			if(!_openSiComm(_currentDevice, Program.SiComm.TargetDevice, false)) return;

			// The flag is set to true only here; the read and time methods set it to false before
			// their requests.
			_writeDeviceConfig = true;
			// The switch-off request is sent only when the button is both enabled and checked.
			Program.SiComm.SetSystemData(sid, btnConfigSwitchOff.Enabled && btnConfigSwitchOff.Checked, setAsDefault, doNotSetDeviceTime);
		}
		/// <summary>
		/// Opens the connection with no target and true as the third argument. No progress dialog
		/// is shown and no request is issued here.
		/// </summary>
		private void _connectAndKeepAliveDevice()
		{
			if(_currentDevice == null)
			{
				MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// The backup memory display is cleared before connecting, as it is in _readMemory and
			// _readDevice.
			_clearBackupMemoryDisplay();
			_openSiComm(_currentDevice, TargetDevice.None, true);
		}
		/// <summary>
		/// Reads the backup memory of the given target. Before the connection opens, the progress
		/// form is told to ask for confirmation when the user cancels.
		/// </summary>
		private void _readMemory(TargetDevice targetDevice)
		{
			if(_currentDevice == null)
			{
				MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			_clearBackupMemoryDisplay();

			Program.ProgressShowDialog(this);
			Program.ProgressForm.CancelConfirmation = true;

			if(!_openSiComm(_currentDevice, targetDevice, false)) return;

			Program.SiComm.GetBackupMemory();
		}
		/// <summary>
		/// Unlike the write and read paths, the time and mass start methods do not clear the backup
		/// memory display. They set _writeDeviceConfig to false only after the channel has opened.
		/// </summary>
		private void _getDeviceTime(TargetDevice targetDevice)
		{
			if(_currentDevice == null)
			{
				MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			Program.ProgressShowDialog(this);
			if(!_openSiComm(_currentDevice, targetDevice, false)) return;

			_writeDeviceConfig = false;

			Program.SiComm.GetTime();
		}
		private void _clearMassStartTime(TargetDevice targetDevice)
		{
			if(_currentDevice == null)
			{
				MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			Program.ProgressShowDialog(this);
			if(!_openSiComm(_currentDevice, targetDevice, false)) return;

			_writeDeviceConfig = false;

			// The single request for this method is issued only after the channel has opened.
			Program.SiComm.ClearMassStartTime();
		}
		private void _setDeviceTime(TargetDevice targetDevice)
		{
			if(_currentDevice == null)
			{
				MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			Program.ProgressShowDialog(this);
			if(!_openSiComm(_currentDevice, targetDevice, false)) return;

			_writeDeviceConfig = false;

			Program.SiComm.SetTime();
		}
		/// <summary>
		/// _followUpAction is assigned before the null check, so even a read rejected for having no
		/// connection replaces the previous follow-up action.
		/// </summary>
		private void _readDevice(TargetDevice targetDevice, Action followUpAction = Action.NotSet)
		{
			_followUpAction = followUpAction;

			if(_currentDevice == null)
			{
				MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			_clearBackupMemoryDisplay();

			Program.ProgressShowDialog(this);
			// The current target is updated in the form before the channel opens with the same
			// target.
			_setCurrentTargetDevice(targetDevice, true);
			if(!_openSiComm(_currentDevice, targetDevice, false)) return;

			_writeDeviceConfig = false;

			Program.SiComm.GetSystemData();
		}

	  #endregion Write device configuration


		#region Event Handlers

		void cmbConfigOpMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			// An index that is not a key in _availableOpModes, such as no selection, maps to
			// NotSet.
			OperatingMode opMode = (_availableOpModes.ContainsKey(cmbConfigOpMode.SelectedIndex) ? _availableOpModes[cmbConfigOpMode.SelectedIndex].Mode : OperatingMode.NotSet);

			// if none was selected show the combo box dropdown list
			if(opMode == OperatingMode.NotSet)
			{
				// Instead of updating the UI, the dropdown is opened to prompt a choice, and the
				// enabled config items stay unchanged.
				cmbConfigOpMode.DroppedDown = true;
				return;
			}

			// The available config items are recomputed from the product type, the new mode and
			// the firmware version.
			_setAvailUiConfigItems(Program.SiComm.Device.Product.ProductType, opMode, Program.SiComm.Device.FirmwareVersionValue, false);
		}

		/// <summary>
		/// Parses a time string into hours and minutes, clamped to maxValue. TimeSpan.MinValue is
		/// returned as the failure marker for null, empty or badly formed input.
		/// </summary>
		TimeSpan _parseTimeSpanFromTimeString(string timeString, TimeSpan maxValue)
		{
			// check for valid string content
			if(string.IsNullOrEmpty(timeString))
				return TimeSpan.MinValue;

			// check for valid count of parts
			Regex r = new Regex(@"^(\d{2}):(\d{2}):(\d{2})$");
			// Dots are turned into colons first, so "08.30.00" is accepted like "08:30:00". Each
			// part must be exactly two digits.
			timeString = timeString.Replace(".", ":");
			Match m = r.Match(timeString);
			if(!m.Success || m.Groups.Count < 3)
				return TimeSpan.MinValue;

			// check for valid integer time parts
			int hours;
			if(!int.TryParse(m.Groups[1].Value, out hours))
				return TimeSpan.MinValue;
			int minutes;
			if(!int.TryParse(m.Groups[2].Value, out minutes))
				return TimeSpan.MinValue;

			// check for hours and minutes being in valid range
			if(hours > 100)
				hours = 100;
			// Out-of-range minutes are clamped rather than rejected. For example, "12.75.30" gives
			// hours 12 and minutes 75, clamped to 59, which yields 12:59:00.
			if(minutes > 59)
				minutes = 59;
			// The seconds group is matched but not used, so the value built here always has zero
			// seconds.
			TimeSpan ti = new TimeSpan(0, hours, minutes, 0, 0);

			// check for time span exceeding the maximal allowed value
			if(ti > maxValue)
				ti = maxValue;
			// The result is at most maxValue. For example, 12:59:00 with a maximum of 10:00:00
			// returns 10:00:00.
			return ti;
		}

		#endregion Event Handlers
	}
}
