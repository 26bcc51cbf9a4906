/*
 * Collects punches that a station sends live, for the radio or the autosend and dongle variant
 * chosen by isRadio. PortOpened puts the reader into waiting for autosend. Each CheckForData call
 * takes at most one punch, saves it through the subclass and logs it.
 */
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
	public abstract class ReadRadioControlViewBase<T1, T2> : SerialPortReaderView<T1, T2> where T1 : WinApplication where T2 : View.DataTableCacheGetBase
	{
		private bool isRadio;

		private LogWindow logWindow;

		public ReadRadioControlViewBase(T1 application, View parentView, bool isRadio)
			: base(application, parentView, false, isRadio, false, null, "Stop collecting data?")
		{
			this.isRadio = isRadio;
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
			logWindow = new LogWindow(this);
			// Only the latest 50 messages are kept on display.
			logWindow.MaxMessagesToDisplay = 50;
		}

		public override string GetName()
		{
			if (isRadio)
			{
				return "Read Radio Control";
			}
			return "Read AutoSend/SRR Dongle";
		}

		protected abstract void SavePunch(PunchData punchData);

		protected override void CheckForData()
		{
			PunchData nextPunch = base.Reader.GetNextPunch();
			if (nextPunch != null)
			{
				// The punch is saved before it is logged, so it shows in the window only after
				// SavePunch returns.
				SavePunch(nextPunch);
				LogMessage(nextPunch);
			}
		}

		private void LogMessage(PunchData punch)
		{
			logWindow.LogMessage(PunchDataHelper.ToString(punch));
		}

		protected abstract StationConfigCourse[] GetAllowedStationConfig();

		protected override SerialPortReaderViewBase<T1, T2>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			if (masterConfig is StationConfigBase)
			{
				// A station configuration is also checked against the allowed list, while other
				// config types use the single-argument check.
				return SerialPortReaderViewBase<T1, T2>.HardwareIncorrect.AutoSendCheck(masterConfig as StationConfigBase, GetAllowedStationConfig());
			}
			return SerialPortReaderViewBase<T1, T2>.HardwareIncorrect.AutoSendCheck(masterConfig);
		}

		protected override bool TimeCheckAccurate
		{
			get
			{
				return true;
			}
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			base.Reader.WaitForAutosend(SiacStatusPunches.None);
		}
	}
}
