/*
 * Reads the stored download records from a station's memory over a master station, either directly
 * or through a slave. The station's course configuration is validated in CheckMasterCorrect when
 * not in slave mode, or in SlaveFunction when in slave mode. Only after that check is the backup
 * read started. CheckForData waits for the complete array, hands it with the mass start time to
 * SaveDownloads, and then ends the session.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public abstract class DownloadStationViewBase<T> : SerialPortReaderView<T>
        where T : WinApplication
    {
        private bool slave;
        private ConfigBase stationConfig;

        /// <summary>
        /// Slave mode passes SlaveDetails to the base view. Otherwise no slave function is offered.
        /// </summary>
        public DownloadStationViewBase(T application, View parentView, bool slave)
            : base(application, parentView, true, false, false, slave ? SlaveDetails : null, null)
        {
            this.slave = slave;
        }

        protected bool Slave
        {
            get { return slave; }
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            HardwareIncorrect hardwareIncorrect = HardwareIncorrect.MasterStationCheck(masterConfig, false);
            // In slave mode the connected master is only a relay, so the course check is left to
            // SlaveFunction, which has the slave's config.
            if (hardwareIncorrect == null && !slave)
            {
                string downloadConfigCheck = CheckStationConfigCourse(
                    masterConfig as BS789Config,
                    GetAllowedStationConfig());
                if (!string.IsNullOrEmpty(downloadConfigCheck))
                {
                    hardwareIncorrect = new HardwareIncorrect(downloadConfigCheck, null);
                }
            }
            return hardwareIncorrect;
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            // In slave mode nothing is read yet, because the read starts only after SlaveFunction
            // accepts the slave's config.
            if (!slave)
            {
                stationConfig = masterConfig;
                Reader.ReadDownloadDataBackup();
            }
        }

        protected override bool SlaveFunction(BS789Config slaveConfig)
        {
            // On a failed course check the base result is returned unchanged. On a passing check
            // true is returned.
            bool success = base.SlaveFunction(slaveConfig);

            string stationConfigCoursCheck = CheckStationConfigCourse(
                slaveConfig,
                GetAllowedStationConfig());
            if (!string.IsNullOrEmpty(stationConfigCoursCheck))
            {
                Application.ShowError(stationConfigCoursCheck);
            }
            else
            {
                stationConfig = slaveConfig;
                Reader.ReadDownloadDataBackup();
                success = true;
            }

            return success;
        }

        protected override void CheckForData()
        {
            DownloadData[] punches = Reader.GetBackupDownloadData();
            // A null result means the data has not arrived yet. An empty array means the station
            // memory holds no records.
            if (punches != null)
            {
                if (punches.Length == 0)
                {
                    Application.ShowMessage("Station memory empty.");
                }
                else
                {
                    // Passes null as the config when the stored config is not a BS789Config.
                    SaveDownloads(stationConfig as BS789Config,
                                  Reader.GetMassStartTime(),
                                  punches);
                }
                // Every completed read ends the session, whether or not data was found: the ports
                // are closed directly, or the slave step is finished.
                if (!this.slave)
                {
                    ClosePorts();
                }
                else
                {
                    SlaveFunctionFinish();
                }
            }
        }

        /// <summary>
        /// Subclasses can override this to narrow the accepted configurations. By default it calls
        /// GetAllowedDownloadConfig with true.
        /// </summary>
        virtual protected StationConfigCourse[] GetAllowedStationConfig()
        {
            return GetAllowedDownloadConfig(true);
        }

        private static readonly SlaveFunctionDetails SlaveDetails =
            new SlaveFunctionDetails("Read Station Memory", "Read.gif");

        protected abstract void SaveDownloads(BS789Config stationConfig,
                                              PunchDateTime massStartTime,
                                              DownloadData[] downloads);
    }
}
