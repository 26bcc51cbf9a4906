/*
 * Reads a station's punch backup, shows it in a grid, and saves punches from a chosen first punch
 * onward. Without slave mode PortOpened stores the master config and requests the backup; in slave
 * mode SlaveFunction validates the slave config first. CheckForData picks up the result, suggests
 * the start of the last day as the first punch, and then finishes the slave function or closes the
 * port. Save filters punches from that point, skipping some error punches, and passes the skip
 * count to SavePunches. The config and punch array are reset on open, before connecting, before a
 * slave read and after saving.
 */
using System;
using System.Collections.Generic;

using GaldaVio.WinBase;
using GaldaVio.SiReader;

namespace GaldaVio.SiReaderSerial
{
	public abstract partial class ReadBackupDataViewBase<T> : SerialPortReaderView<T>
		where T : WinApplication
	{
		private bool slave;
		/// <summary>
		/// Kept so Save can check the station type and software version; it is null until a station
		/// is connected.
		/// </summary>
		private ConfigBase stationConfig;
		private PunchData[] punches;
		/// <summary>
		/// First punch to save; null means save all punches.
		/// </summary>
		private PunchData punchFrom;

		#region View Objects

		private Button save;
		private TextBoxText station;
		private Grid<PunchData> grid;

		#endregion

		protected abstract void SavePunches(PunchData[] punchData, int errAPunchesSkipped);
		protected abstract StationConfigCourse[] GetAllowedStationConfig();

		protected bool Slave
		{
			get { return this.slave; }
		}

		public ReadBackupDataViewBase(T application, View parentView, bool slave)
			: base(application, parentView, true, false, false, slave ? "Read Station Memory" : null, null)
		{
			this.slave = slave;
		}

		protected override void OpenView(bool closingChildView)
		{
			base.OpenView (closingChildView);

			this.stationConfig = null;
			this.punches = null;
			this.RedrawPunches();
		}

		private void SelectPunchFrom(PunchData punch)
		{
			this.punchFrom = punch;
			this.RedrawPunches();
		}

		protected override SerialPortReaderView<T>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			if (masterConfig is StationConfigBase)
			{
				if (this.slave)
				{
					if (masterConfig is BS11Config)
					{
						return new SerialPortReaderView<T>.HardwareIncorrect("Cannot read slave with BS11.", null);
					}
					else
					{
						return null;
					}
				}
				else
				{
					// Only the master is course-checked here; a slave is checked in SlaveFunction.
					string err = SerialPortReaderView<T>.CheckStationConfigCourse(masterConfig as StationConfigBase, GetAllowedStationConfig());
					if (!String.IsNullOrEmpty(err))
					{
						return new SerialPortReaderView<T>.HardwareIncorrect(err, null);
					}
					else
					{
						return null;
					}
				}
			}
			else
			{
				if (masterConfig is DongleConfig)
				{
					return new SerialPortReaderView<T>.HardwareIncorrect("Cannot read backup of SRR Dongle.", null);
				}
				else if (masterConfig is SiGSMConfig)
				{
					if (this.slave)
					{
						return new SerialPortReaderView<T>.HardwareIncorrect("Cannot read slave with SiGSM.", null);
					}
					else
					{
						return null;
					}
				}
			}
			// Reached for any config that is not a station config, an SRR dongle or SiGSM.
			return new SerialPortReaderView<T>.HardwareIncorrect("Unknown config class: " + masterConfig.GetType().ToString(), null);
		}

		protected override void PreConnect()
		{
			base.PreConnect();

			this.stationConfig = null;
			this.punches = null;
			this.RedrawPunches();
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			if (!this.slave)
			{
				this.stationConfig = masterConfig;
				this.RedrawPunches();
				this.Reader.ReadPunchDataBackup(false);
			}
		}

		protected override void CheckForData()
		{
			PunchData[] backup = this.Reader.GetBackupPunchData();
			if (backup != null)
			{
				if (backup.Length == 0)
				{
					this.Application.ShowMessage("Station memory empty.");
				}
				else
				{
					this.punches = backup;

					// Reset first, then set to each punch that breaks the day sequence, so a later
					// break overwrites an earlier one and the start of the last day wins.
					this.punchFrom = null;
					// If a punch is on another day, or earlier in the day, than the previous punch (multi day competition or competition rolled over midnight), suggest that punch as the first one to save.
					PunchDateTime previousPunchDateTime = null;
					foreach (PunchData punch in backup)
					{
						// Punches without a time are skipped and leave the previous time
						// unchanged.
						if (punch.PunchDateTime != null)
						{
							if (previousPunchDateTime != null)
							{
								// When the punch has a date, only dates are compared, so an
								// earlier time on the same date is not flagged. Without a date, a
								// different day wins; otherwise an earlier time wins. Example:
								// 09:00, 17:00, 08:30 on the same day selects 08:30.
								if (punch.PunchDateTime.Date != null)
								{
									if (punch.PunchDateTime.Date != previousPunchDateTime.Date)
									{
										this.punchFrom = punch;
									}
								}
								else if (punch.PunchDateTime.Day != previousPunchDateTime.Day)
								{
									this.punchFrom = punch;
								}
								else if (punch.PunchDateTime.TimeOfDay < previousPunchDateTime.TimeOfDay)
								{
									this.punchFrom = punch;
								}
							}
							previousPunchDateTime = punch.PunchDateTime;
						}
					}

					this.RedrawPunches();

					if (this.punchFrom != null)
					{
						this.Application.ShowMessage("There appears to be data from more than one day in this station. The punch at the start of what appears to be the last day has been suggested for you.");
					}
				}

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
		private void Save()
		{
			int skipped = 0;
			List<PunchData> uploaded = new List<PunchData>();
			bool foundFirst = false;
			// Punches before punchFrom are excluded, and foundFirst stays true once set. If
			// punchFrom is not one of these punches, nothing is uploaded.
			foreach (PunchData punch in this.punches)
			{
				if (this.IsFirst(punch))
				{
					foundFirst = true;
				}
				if (foundFirst)
				{
					// Example: a punch with error code "A" on a BS789 with software version 590 is
					// counted as skipped; on version 580 it is uploaded.
					if (!String.IsNullOrEmpty(punch.ErrorCode) && punch.ErrorCode == "A" && this.stationConfig != null && this.stationConfig is BS789Config && this.stationConfig.SoftwareVersion > 580)
					{
						skipped++;
					}
					else
					{
						uploaded.Add(punch);
					}
				}
			}
			this.SavePunches(uploaded.ToArray(), skipped);
			this.stationConfig = null;
			this.punches = null;
			this.RedrawPunches();
		}
		private bool IsFirst(PunchData punch)
		{
			// Compares references, so only that exact punch object starts the saved range.
			return (this.punchFrom == null || this.punchFrom == punch);
		}

		protected override void PreSlave()
		{
			base.PreSlave();
			this.stationConfig = null;
			this.punches = null;
			this.RedrawPunches();
		}
		protected override bool SlaveFunction(BS789Config slaveConfig)
		{
			// On a config error the base result is returned and no read is started.
			bool ret = base.SlaveFunction(slaveConfig);
			string err = SerialPortReaderView<T>.CheckStationConfigCourse(slaveConfig, GetAllowedStationConfig());
			if (!String.IsNullOrEmpty(err))
			{
				this.Application.ShowError(err);
			}
			else
			{
				this.stationConfig = slaveConfig;
				this.RedrawPunches();
				this.Reader.ReadPunchDataBackup(true);
				ret = true;
			}
			return ret;
		}
	}
}
