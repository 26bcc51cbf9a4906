/*
 * Programs a station in three chained steps: write the config from ConfigurationToProgram, set the
 * time, then turn the station off. Each step starts inside the callback of the previous one.
 * Without slave mode the chain starts when the port opens with the master's config; in slave mode
 * it starts in SlaveFunction with the slave's config. A failure or completion ends in
 * FinishedProgram, which finishes the slave function or closes the port.
 */
using System;

using GaldaVio.WinBase;
using GaldaVio.SiReader;

namespace GaldaVio.SiReaderSerial
{
	public abstract class ProgramStationViewBase<T> : SerialPortReaderView<T>
		where T : WinApplication
	{
		#region Program in Progress

		private bool slave;
		protected bool Slave
		{
			get { return this.slave; }
		}

		#endregion

		protected abstract StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig);

		public ProgramStationViewBase(T application, View parentView, bool slave)
			: base(application, parentView, false, false, false, slave ? "Program (Slave)" : null, null)
		{
			this.slave = slave;
		}

		protected override SerialPortReaderView<T>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			// The second argument is true only without slave mode.
			return SerialPortReaderView<T>.HardwareIncorrect.MasterStationCheck(masterConfig, !this.slave);
		}
		protected override bool CheckTimeOnConnect
		{
			get
			{
				// The time is checked on connect only in slave mode, and only when the base also
				// asks for it.
				return (this.slave && base.CheckTimeOnConnect);
			}
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			if (!this.slave)
			{
				this.StartReprogram(masterConfig as StationConfigBase);
			}
		}

		protected override bool SlaveFunction(BS789Config slaveConfig)
		{
			base.SlaveFunction(slaveConfig);

			this.StartReprogram(slaveConfig);

			// Returns true at once; completion is signalled later through FinishedProgram.
			return true;
		}
		private void StartReprogram(StationConfigBase existingConfig)
		{
			base.ProgramStation(this.slave, this.ConfigurationToProgram(existingConfig), delegate(bool successProgram)
			{
				if (!successProgram)
				{
					this.FinishedProgram();
				}
				else
				{
					base.SetTime(this.slave, TimeSpan.Zero, delegate(TimeSpan? difference)
					{
						// A null difference is treated as a failed time set and ends the chain
						// without turning the station off.
						if (difference == null)
						{
							this.FinishedProgram();
						}
						else
						{
							base.TurnOffStation(this.slave, delegate(bool successTurnOff)
							{
								// Shown whatever successTurnOff reports.
								this.Application.ShowMessage("Station programmed.");
								this.FinishedProgram();
							});
						}
					});
				}
			});
		}
		private void FinishedProgram()
		{
			if (this.slave)
			{
				this.SlaveFunctionFinish();
			}
			else
			{
				this.ClosePort();
			}
		}
	}
}
