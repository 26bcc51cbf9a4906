/*
 * Reprograms a printout station to PrintoutClear mode with extended protocol, autosend, a
 * ten-minute working time and control code 1. It uses the inherited program, set-time and turn-off
 * sequence. CheckMasterCorrect rejects a BS789 station whose type is not printout.
 */
using System;
using GaldaVio.SiReader;
using GaldaVio.WinBase;

namespace GaldaVio.SiReaderSerial
{
	public class ResetPrintoutStationView<T> : ProgramStationViewBase<T>, INoDatabaseConnectionRequiredView
		where T : WinApplication
	{
		public ResetPrintoutStationView(T application, View parentView)
			: base(application, parentView, false)
		{
		}

		public override string GetName()
		{
			return "Reset Printout Station";
		}

		protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			HardwareIncorrect ret = HardwareIncorrect.MasterStationCheck(masterConfig, false);
			if (ret == null)
			{
				BS789Config stationConfig = masterConfig as BS789Config;
				// A config that is not a BS789Config passes this check unchanged.
				if (stationConfig != null && stationConfig.StationType != StationClass.Printout)
				{
					ret = new HardwareIncorrect("Station is not a printout station.", null);
				}
			}
			return ret;
		}

		protected override bool SpeedChangeForce { get { return true; } }

		protected override StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig)
		{
			// Built from scratch; the existing config is ignored.
			BS789Config bs789config = new BS789Config();

			bs789config.StationMode = new StationModeAndBeacon(StationMode.PrintoutClear, false, false, BackChannelRadio.Off);
			bs789config.ExtendedProtocol = true;
			bs789config.AutoSend = true;
			bs789config.WorkingTime = TimeSpan.FromMinutes(10.0);
			bs789config.ControlCode = 1;

			return bs789config;
		}
	}
}
