namespace GaldaVio.WinBase
{
    using System;
    using GaldaVio.Base;
    using GaldaVio.Constants;
    using GaldaVio.Data;

    /// <summary>
    /// The view used to read punches from the station and to store a download in the database.
    /// </summary>
    /// <typeparam name="T1">A type derived from <see cref="WinApplication"/>.</typeparam>
    /// <typeparam name="T2">A type derived from <see cref="View.DataTableCacheGetBase"/> for use with the <see cref="WinApplication"/>.</typeparam>
    public abstract class DownloadStationViewBase<T1, T2> : SerialPortReaderView<T1, T2>
        where T1 : WinApplication
        where T2 : View.DataTableCacheGetBase
    {
        /// <summary>
        /// Static so every instance shares the same slave button details.
        /// </summary>
        private static readonly SerialPortReaderViewBase<T1, T2>.SlaveFunctionDetails SlaveDetails = new SerialPortReaderViewBase<T1, T2>.SlaveFunctionDetails("Read Station Memory", "Read.gif");

        private bool slave;
        private ConfigBase stationConfig;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadStationViewBase{T1, T2}" /> class.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="parentView">The parent view.</param>
        /// <param name="slave">True if this view is displayed from the hardware diagnostic view.</param>
        public DownloadStationViewBase(T1 application, View parentView, bool slave)
            : base(application, parentView, true, false, false, slave ? DownloadStationViewBase<T1, T2>.SlaveDetails : null, null)
        {
            this.slave = slave;
        }

        /// <summary>
        /// Gets a value indicating whether this view is being run from the diagnostic view.
        /// </summary>
        protected bool Slave
        {
            get
            {
                return this.slave;
            }
        }

        /// <summary>
        /// Checks whether the configuration connected to the computer on the master port is correct.
        /// </summary>
        /// <param name="masterConfig">The configuration on the master port, or null if there is none.</param>
        /// <returns>An error if the master configuration is incorrect, can be unpicked in <see cref="SerialPortReaderViewBase{T1, T2}.HardwareIncorrect.UnpickRepair"/>, or null if it is correct.</returns>
        protected override SerialPortReaderViewBase<T1, T2>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            SerialPortReaderViewBase<T1, T2>.HardwareIncorrect answer = SerialPortReaderViewBase<T1, T2>.HardwareIncorrect.MasterStationCheck(masterConfig, false);
            // In slave mode the config is checked later in SlaveFunction for the station actually
            // attached.
            if (answer == null && !this.slave)
            {
                string error = SerialPortReaderViewBase<T1, T2>.CheckStationConfigCourse(masterConfig as BS789Config, this.GetAllowedStationConfig());
                if (!string.IsNullOrEmpty(error))
                {
                    answer = new SerialPortReaderViewBase<T1, T2>.HardwareIncorrect(error); 
                }
            }

            return answer;
        }

        /// <summary>
        /// Called after the reader has opened the port. This method should start communicating through it if there is
        /// something it needs to say.
        /// </summary>
        /// <param name="masterConfig">The configuration on the master port, or null if there is none.</param>
        protected override void PortOpened(ConfigBase masterConfig)
        {
            if (!this.slave)
            {
                // Kept so SaveDownloads receives the config of the station read; in slave mode it
                // is set in SlaveFunction.
                this.stationConfig = masterConfig;
                this.Reader.ReadDownloadDataBackup();
            }
        }

        /// <summary>
        /// Run a function to access a slave port (same port as the master).
        /// </summary>
        /// <param name="slaveConfig">The station configuration, or null if garbage.</param>
        /// <returns>Whether this view needs to be aborted.</returns>
        protected override bool SlaveFunction(BS789Config slaveConfig)
        {
            bool answer = base.SlaveFunction(slaveConfig);

            // The base result is kept on a config error; on success the read starts and true is
            // returned.
            string error = SerialPortReaderViewBase<T1, T2>.CheckStationConfigCourse(slaveConfig, this.GetAllowedStationConfig());
            if (!string.IsNullOrEmpty(error))
            {
                this.Application.ShowError(error);
            }
            else
            {
                this.stationConfig = slaveConfig;
                this.Reader.ReadDownloadDataBackup();
                answer = true;
            }

            return answer;
        }

        /// <summary>
        /// Checks the reader for some kind of data and then processes it.
        /// </summary>
        protected override void CheckForData()
        {
            DownloadData[] downloads = this.Reader.GetBackupDownloadData();
            if (downloads != null)
            {
                // A null result means the read has not finished; an empty array means it finished
                // with nothing stored.
                if (downloads.Length == 0)
                {
                    this.Application.ShowMessage("Station memory empty.");
                }
                else
                {
                    this.SaveDownloads(this.stationConfig as BS789Config, this.Reader.GetMassStartTime(), downloads);
                }

                // Slave mode hands control back to the diagnostic view; otherwise the ports close
                // after a single read.
                if (this.slave)
                {
                    this.SlaveFunctionFinish();
                }
                else
                {
                    this.ClosePorts();
                }
            }
        }

        /// <summary>
        /// Saves the downloaded data.
        /// </summary>
        /// <param name="stationConfig">The configuration of the station the downloads are from.</param>
        /// <param name="massStartTime">The mass start time set on the station.</param>
        /// <param name="downloads">The downloaded cards.</param>
        protected abstract void SaveDownloads(BS789Config stationConfig, PunchDateTime massStartTime, DownloadData[] downloads);

        /// <summary>
        /// Gets the station configurations allowed for the download.
        /// </summary>
        protected virtual StationConfigCourse[] GetAllowedStationConfig()
        {
            return SerialPortReaderViewBase<T1, T2>.GetAllowedDownloadConfig(true);
        }
    }
}
