/*
 * Programs a station with a configuration chosen by a subclass. In master mode it programs the
 * attached station as soon as the port opens, and in slave mode it programs the slave station
 * handed in through SlaveFunction. StartReprogram chains three Reader callbacks: program the
 * station, set its time, then turn it off. A failed step ends early through ProgramFinished, which
 * finishes the slave function in slave mode and closes the ports otherwise.
 */
using GaldaVio.Base;
using System;
using System.Drawing;

namespace GaldaVio.WinBase
{
	public abstract class ProgramStationViewBase<T1, T2> : SerialPortReaderView<T1, T2> where T1 : WinApplication where T2 : View.DataTableCacheGetBase
	{
		private static readonly SlaveFunctionDetails SlaveDetails = new SlaveFunctionDetails("Program (Slave)", "Write.gif");

		private bool slave;

		protected bool Slave
		{
			get
			{
				return slave;
			}
		}

		public ProgramStationViewBase(T1 application, View parentView, bool slave)
			: base(application, parentView, false, false, false, slave ? SlaveDetails : null, "Stop programming?")
		{
			this.slave = slave;
		}

		protected override void DelayedBuild()
		{
			Label label = new Label(this);
			label.SetFont(Label.FontType.Title, Color.Red);
			label.Text = "Please check your PC has the correct time before proceeding!";
			base.DelayedBuild();
		}

		protected override SerialPortReaderViewBase<T1, T2>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			return SerialPortReaderViewBase<T1, T2>.HardwareIncorrect.MasterStationCheck(masterConfig, !slave);
		}

		protected override bool CheckTimeOnConnect
		{
			get
			{
				// The time is checked on connect only when programming a slave.
				return slave && base.CheckTimeOnConnect;
			}
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			if (!slave)
			{
				StartReprogram(masterConfig as StationConfigBase);
			}
		}

		protected override bool SlaveFunction(BS789Config slaveConfig)
		{
			base.SlaveFunction(slaveConfig);
			StartReprogram(slaveConfig);
			return true;
		}

		protected abstract StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig);

		private void StartReprogram(StationConfigBase existingConfig)
		{
			StationConfigBase stationConfig = ConfigurationToProgram(existingConfig);
			if (stationConfig == null)
			{
				// A null configuration means there is nothing to program, so the session ends
				// without writing to the station.
				ProgramFinished();
				return;
			}
			base.Reader.ProgramStation(stationConfig, delegate(bool successProgram)
			{
				if (!successProgram)
				{
					ProgramFinished();
				}
				else
				{
					// Sets the clock after programming, and a null difference ends the session as
					// a failure.
					Reader.SetTime(TimeSpan.Zero, delegate(TimeSpan? difference)
					{
						if (!difference.HasValue)
						{
							ProgramFinished();
						}
						else
						{
							Reader.TurnOffStation(delegate
							{
								Application.ShowMessage("Station programmed.");
								// ProgramSuccess runs only after the whole chain succeeds, and
								// after ProgramFinished has ended the session.
								ProgramFinished();
								ProgramSuccess();
							});
						}
					});
				}
			});
		}

		private void ProgramFinished()
		{
			if (slave)
			{
				SlaveFunctionFinish();
			}
			else
			{
				ClosePorts();
			}
		}

		protected virtual void ProgramSuccess()
		{
		}
	}
}
