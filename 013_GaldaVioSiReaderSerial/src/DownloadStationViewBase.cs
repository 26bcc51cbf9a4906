/*
 * Reads the download-data backup from a station's memory and hands the result to SaveDownloads.
 * Without slave mode, CheckMasterCorrect validates the master and its course config, and
 * PortOpened requests the backup. In slave mode, SlaveFunction validates the slave's config and
 * requests the backup. CheckForData picks up the result, saves it or reports empty memory, and
 * then either finishes the slave function or closes the port.
 */
using System;

using GaldaVio.WinBase;
using GaldaVio.SiReader;

namespace GaldaVio.SiReaderSerial
{
	public abstract class DownloadStationViewBase<T> : SerialPortReaderView<T>
		where T : WinApplication
	{
		protected abstract void SaveDownloads(BS789Config stationConfig, PunchDateTime massStartTime, DownloadData[] downloads);

		private bool slave;
		protected bool Slave
		{
			get { return this.slave; }
		}

		public DownloadStationViewBase(T application, View parentView, bool slave)
			: base(application, parentView, true, false, false, slave ? "Read Station Memory" : null, null)
		{
			this.slave = slave;
		}

		protected override SerialPortReaderView<T>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			SerialPortReaderView<T>.HardwareIncorrect ret = SerialPortReaderView<T>.HardwareIncorrect.MasterStationCheck(masterConfig, false);
			// In slave mode the course check is made later against the slave's config in
			// SlaveFunction.
			if (ret == null && !this.slave)
			{
				string err = SerialPortReaderView<T>.CheckStationConfigCourse(masterConfig as BS789Config, GetAllowedStationConfig());
				if (!String.IsNullOrEmpty(err))
				{
					ret = new SerialPortReaderView<T>.HardwareIncorrect(err, null);
				}
			}
			return ret;
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			if (!this.slave)
			{
				this.Reader.ReadDownloadDataBackup(false);
			}
		}
		protected override bool SlaveFunction(BS789Config slaveConfig)
		{
			bool ret = base.SlaveFunction(slaveConfig);
			string err = SerialPortReaderView<T>.CheckStationConfigCourse(slaveConfig, GetAllowedStationConfig());
			if (!String.IsNullOrEmpty(err))
			{
				this.Application.ShowError(err);
			}
			else
			{
				this.Reader.ReadDownloadDataBackup(true);
				// Returns true only when a read was started; on a config error it keeps the base
				// result.
				ret = true;
			}
			return ret;
		}

		protected override void CheckForData()
		{
			DownloadData[] downloadData = this.Reader.GetBackupDownloadData();
			// Null means no result yet; an empty array means the read finished but memory held no
			// downloads.
			if (downloadData != null)
			{
				if (downloadData.Length == 0)
				{
					this.Application.ShowMessage("Station memory empty.");
				}
				else
				{
					this.SaveDownloads((this.Reader.StationConfiguration as BS789Config), this.Reader.MassStartTime, downloadData);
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

		protected virtual StationConfigCourse[] GetAllowedStationConfig()
		{
			// Passes true, whereas DownloadViewBase passes false.
			return GetAllowedDownloadConfig(true);
		}
	}
}
