/*
 * Collects punches from a station reached through a serial port and hands each one to a subclass
 * for saving. Once the port is open, the reader is put into waiting-for-autosend mode. Each call
 * to CheckForData then takes at most one punch, saves it, and logs its text to a log window. The
 * log window is created in DelayedBuild and shows at most 50 messages. The isRadio flag is passed
 * to the base constructor and also picks the view title. Subclasses supply SavePunch and the
 * station course configurations that the hardware check accepts.
 */
using System.IO.Ports;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.Data.Replication;

namespace GaldaVio.WinBase
{
	public abstract class ReadRadioControlViewBase <T1, T2, T3> : SerialPortReaderView <T1, T2, T3>
		where T1 : WinDataApplication<T2>
		where T2 : Database
		where T3 : View.DataTableCacheGetBase
	{
		private bool isRadio;
		private LogWindow logWindow;

		public ReadRadioControlViewBase (T1 application, View parentView, bool isRadio)
			: base (application, parentView, false, isRadio, false, null, "Stop collecting data?")
		{
			this.isRadio = isRadio;
		}

		protected override void DelayedBuild ()
		{
			base.DelayedBuild ();

			logWindow = new LogWindow (this, false);
			logWindow.MaxMessagesToDisplay = 50;
		}

		public override string GetName ()
		{
			if (isRadio)
				return "Read Radio Control";
			else
				return "Read AutoSend/SRR Dongle";
		}

		protected override void CheckForData ()
		{
			PunchData punch = Reader.GetNextPunch ();

			// GetNextPunch yields null when nothing is waiting, so a poll with no data does
			// nothing; the punch is saved before it is logged.
			if (punch != null) {
				SavePunch (punch);
				LogMessage (punch);
			}
		}

		private void LogMessage (PunchData punch)
		{
			logWindow.LogMessage (PunchDataHelper.ToString(punch));
		}

		protected override HardwareIncorrect CheckMasterCorrect (ConfigBase masterConfig)
		{
			// Station configs are checked against the subclass's allowed course configurations,
			// while any other config type only gets the general autosend check.
			if (masterConfig is StationConfigBase)
				return HardwareIncorrect.AutoSendCheck ((StationConfigBase)masterConfig, GetAllowedStationConfig ());
			else
				return HardwareIncorrect.AutoSendCheck (masterConfig);
		}

		protected override bool TimeCheckAccurate {
			get { return true; }
		}

		protected override void PortOpened (ConfigBase masterConfig)
		{
			// The status value passed here is the one named ResponsibleForCardRemoved.
			Reader.WaitForAutosend (SiacStatusPunches.ResponsibleForCardRemoved);
		}

		protected abstract void SavePunch (PunchData punchData);

		protected abstract StationConfigCourse[] GetAllowedStationConfig ();
	}
}
