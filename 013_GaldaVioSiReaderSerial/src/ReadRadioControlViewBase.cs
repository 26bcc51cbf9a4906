/*
 * Collects live punches sent by a station in autosend mode, or by radio when isRadio is set. Each
 * punch is saved and then logged to a window limited to 50 messages. CheckMasterCorrect applies
 * the course-aware autosend check to station configs and the plain one to other configs. The port
 * opens in autosend mode for ordinary punches.
 */
using GaldaVio.SiReader;
using GaldaVio.WinBase;

namespace GaldaVio.SiReaderSerial
{
	public abstract class ReadRadioControlViewBase<T> : SerialPortReaderView<T>
		where T : WinApplication
	{
		private bool isRadio;
		private LogWindow logWindow;

		protected abstract void SavePunch(PunchData punchData);
		protected abstract StationConfigCourse[] GetAllowedStationConfig();

		public ReadRadioControlViewBase(T application, View parentView, bool isRadio)
			: base(application, parentView, false, isRadio, false, null, "Stop collecting data?")
		{
			this.isRadio = isRadio;
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			this.logWindow = new LogWindow(this, false);
			this.logWindow.MaxMessagesToDisplay = 50;
		}

		public override string GetName()
		{
			if (this.isRadio)
			{
				return "Read Radio Control";
			}
			else
			{
				return "Read AutoSend/SRR Dongle";
			}
		}

		protected override void CheckForData()
		{
			PunchData punch = this.Reader.GetNextPunch();
			if (punch != null)
			{
				// Saved before logging, so an exception in SavePunch skips the log line.
				this.SavePunch(punch);
				this.LogMessage(punch);
			}
		}

		private void LogMessage(PunchData punch)
		{
			string message = "";
			// A missing mode is logged like a control station. Example: control 31 and card 2001,
			// with no time or voltage, log as "31 2001".
			if (punch.PunchStationMode == null || punch.PunchStationMode.Value == StationMode.ControlStation)
			{
				message += punch.ControlCode.ToString();
			}
			else
			{
				message += punch.PunchStationMode.Value.ToString();
			}
			if (punch.PunchDateTime != null)
			{
				message = message + " " + punch.PunchDateTime.ToString();
			}
			message = message + " " + punch.CardNumber.ToString();
			if (punch.SiacVoltage != null)
			{
				message = message + " " + punch.SiacVoltage.Value.ToString() + "V";
			}
			this.logWindow.LogMessage(message);
		}
		protected override SerialPortReaderView<T>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			StationConfigBase stationConfig = masterConfig as StationConfigBase;
			if (stationConfig != null)
			{
				return SerialPortReaderView<T>.HardwareIncorrect.AutoSendCheck(stationConfig, GetAllowedStationConfig());
			}
			else
			{
				return SerialPortReaderView<T>.HardwareIncorrect.AutoSendCheck(masterConfig);
			}
		}

		protected override bool TimeCheckAccurate
		{
			get { return true; }
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			// Passes None, whereas DongleDownloadViewBase passes DongleDownloadPunch.
			this.Reader.WaitForAutosend(SiacStatusPunches.None);
		}
	}
}
