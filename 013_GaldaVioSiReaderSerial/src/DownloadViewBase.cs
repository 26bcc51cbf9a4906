/*
 * Waits on a master station for SI-card downloads and passes each one to SaveDownload. An extra
 * checkbox, disabled once connected, adds a confirmation question before connecting. Its value and
 * acknowledgeImmediate go to WaitForDownload when the port opens. Each CheckForData takes at most
 * one download, shows its battery status, logs the serialised download, and then saves it. The
 * battery label is cleared on a fresh open.
 */
using System.Collections.Generic;

using GaldaVio.WinBase;
using GaldaVio.SiReader;

namespace GaldaVio.SiReaderSerial
{
	public abstract class DownloadViewBase<T> : SerialPortReaderView<T>
		where T : WinApplication
	{
		private bool acknowledgeImmediate;
		private CheckBox2 switchOffSiac;
		private DataLabel batteryLevel;

		protected abstract void SaveDownload(DownloadData downloadData);
		protected virtual bool BatteryMessageForParticipant
		{
			get { return false; }
		}

		public DownloadViewBase(T application, View parentView, bool acknowledgeImmediate, bool autoHide = false)
			: base(application, parentView, true, false, autoHide, null, "Stop downloading SI-Cards?")
		{
			this.acknowledgeImmediate = acknowledgeImmediate;
		}

		protected override ConnectionControl[] CreateExtraConnectControls()
		{
			List<ConnectionControl> ret = new List<ConnectionControl>(base.CreateExtraConnectControls());

			this.switchOffSiac = new CheckBox2(this);
			this.switchOffSiac.Label = "Ensure SIAC Switch Off?";
			// Disabled on connect so the value passed to WaitForDownload cannot change while
			// downloading.
			ret.Add(new ConnectionControl(this.switchOffSiac, SerialPortReaderView<T>.ConnectionControlEnabledType.DisableOnConnect, null));

			return ret.ToArray();
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			this.batteryLevel = new DataLabel(this);
			this.batteryLevel.SetFont(Label.FontType.Info);
		}
		protected override void OpenView(bool closingChildView)
		{
			base.OpenView (closingChildView);

			if (!closingChildView)
			{
				this.batteryLevel.Clear();
			}
		}

		protected override MultipleQuestion[] ConnectQuestions
		{
			get
			{
				List<MultipleQuestion> ret = new List<MultipleQuestion>(base.ConnectQuestions);

				// Reads the checkbox, so CreateExtraConnectControls must already have created it.
				if (this.switchOffSiac.Value)
				{
					ret.Add(new MultipleQuestion("Are you sure you want to switch off all SIACs?", true, null, null));
				}

				return ret.ToArray();
			}
		}

		protected override SerialPortReaderView<T>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			SerialPortReaderView<T>.HardwareIncorrect ret = SerialPortReaderView<T>.HardwareIncorrect.MasterStationCheck(masterConfig, false);
			if (ret == null)
			{
				// The download check runs only when the master check passes; the cast yields null
				// for configs that are not BS789Config.
				ret = SerialPortReaderView<T>.HardwareIncorrect.DownloadCheck(masterConfig as BS789Config, GetAllowedStationConfig(), false);
			}
			return ret;
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			this.Reader.WaitForDownload(this.acknowledgeImmediate, this.switchOffSiac.Value);
		}

		protected override void CheckForData()
		{
			DownloadData downloadData = this.Reader.GetNextDownload();
			if (downloadData != null)
			{
				this.Application.ClearMessages();
				// A null status clears the label, so the previous card's battery message does not
				// stay on screen.
				CardBatteryLevel.BatteryStatus? batteryStatus = CardBatteryLevel.GetBatteryStatus(downloadData, null);
				if (batteryStatus == null)
				{
					this.batteryLevel.Clear();
				}
				else
				{
					this.batteryLevel.SetText(CardBatteryLevel.BatteryMessage(downloadData.CardNumber.ToString(), batteryStatus, this.BatteryMessageForParticipant), CardBatteryLevel.BatteryStatusColour(batteryStatus));
				}
				// Logged before SaveDownload, so the download reaches the log even if saving
				// throws.
				this.Application.LogDownload(XDownloadData.SerialiseDownload(downloadData));
				this.SaveDownload(downloadData);
			}
		}

		/// <summary>
		/// Lets subclasses set the checkbox that feeds both the confirmation question and
		/// WaitForDownload.
		/// </summary>
		protected void SetSwitchOffSiac(bool value)
		{
			this.switchOffSiac.Value = value;
		}

		protected virtual StationConfigCourse[] GetAllowedStationConfig()
		{
			return GetAllowedDownloadConfig(false);
		}
	}
}
