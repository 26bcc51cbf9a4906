/*
 * Programs an RS232 station as an autosend control station with a four-hour working time, using
 * the control code typed by the user. It runs the inherited program, set-time and turn-off
 * sequence without slave mode. CheckMasterCorrect rejects any station whose connection type is not
 * Slow.
 */
using System;
using System.Collections.Generic;

using GaldaVio.WinBase;
using GaldaVio.SiReader;
using GaldaVio.Base;

namespace GaldaVio.SiReaderSerial
{
	public class ProgramOspreyView<T> : ProgramStationViewBase<T>, INoDatabaseConnectionRequiredView
		where T : WinApplication
	{
		/// <summary>
		/// Written into every configuration this view programs.
		/// </summary>
		static readonly TimeSpan WorkingTime = TimeSpan.FromHours(4.0);

		private TextBoxInteger code;

		public ProgramOspreyView(T application, View parentView)
			: base(application, parentView, false)
		{
		}

		protected override ConnectionControl[] CreateExtraConnectControls()
		{
			List<ConnectionControl> ret = new List<ConnectionControl>(base.CreateExtraConnectControls());

			this.code = new TextBoxInteger(this);
			this.code.Label = "Control Code";
			this.code.SetMinValue(0);
			// The box limits the code to 0 through 255.
			this.code.SetMaxValue(255);
			this.code.Required = true;
			ret.Add(new ConnectionControl(this.code, SerialPortReaderView<T>.ConnectionControlEnabledType.DisableOnConnect, null));

			return ret.ToArray();
		}

		public override string GetName()
		{
			return "Program Osprey Station";
		}

		protected override SerialPortReaderView<T>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			SerialPortReaderView<T>.HardwareIncorrect ret = SerialPortReaderView<T>.HardwareIncorrect.MasterStationCheck(masterConfig, false);
			// A Slow connection type is what this check accepts as RS232, per its error text.
			if (ret == null && masterConfig.ConnectionType != HardwareReader.BaudRate.Slow)
			{
				ret = new SerialPortReaderView<T>.HardwareIncorrect("Station is not RS232.", null);
			}
			return ret;
		}

		protected override bool SpeedChangeForce { get { return true; } }

		protected override StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig)
		{
			// The existing config is ignored; a new one is built from scratch each time.
			BS789Config bs789config = new BS789Config();

			bs789config.StationMode = new StationModeAndBeacon(StationMode.ControlStation, false, false, BackChannelRadio.Off);
			bs789config.ExtendedProtocol = false;
			bs789config.AutoSend = true;
			bs789config.WorkingTime = WorkingTime;
			// The code box is required, so it holds a value here.
			bs789config.ControlCode = this.code.Value.Value;

			return bs789config;
		}
	}
}
