namespace GaldaVio.Communication
{
    using System;

    /// <summary>
    /// Describes a GaldaVio station or SRR module.
    /// </summary>
    [Serializable]
    public class GaldavioDevice
    {
        /// <summary>
        /// The GSM/DN modem "enabled" flag.
        /// </summary>
        public bool GsmDnModemEnabled { get; set; }

        /// <summary>
        /// The GSM/DN "handshake mode" value.
        /// </summary>
        public byte GsmDnHandshakeMode { get; set; }

        /// <summary>
        /// The GSM/DN "provider APN" value.
        /// </summary>
        public string GsmDnProviderApn { get; set; }

        /// <summary>
        /// The GSM/DN "destination port" value.
        /// </summary>
        public string GsmDnDestinationPort { get; set; }

        /// <summary>
        /// The GSM/DN "provider APN user-name" value.
        /// </summary>
        public string GsmDnProviderApnUserName { get; set; }

        /// <summary>
        /// The GSM/DN "provider APN password" value.
        /// </summary>
        public string GsmDnProviderApnPassword { get; set; }

        /// <summary>
        /// The GSM/DN "SIM pin" value.
        /// </summary>
        public string GsmDnSimPin { get; set; }

        /// <summary>
        /// The GSM/DN "SIM ID" value.
        /// </summary>
        public uint GsmDnSimId { get; set; }


        /// <summary>
        /// Gets or sets the data of the station's system area.
        /// </summary>
        /// <value>An array with more than 128 bytes.</value>
        public Byte[] CurrentSystemData { get; set; }

        /// <summary>
        /// Gets or sets the data of the station's backup memory.
        /// </summary>
        /// <value>A byte array that is <see cref="BackupMemorySize"/> bytes long.</value>
        public Byte[] CurrentBackupMemory { get; set; }

        /// <summary>
        /// Gets or sets the list of devices attached to the SRR module.
        /// </summary>
        public GaldavioDevice[] AttachedModules { get; set; }

        /// <summary>
        /// Gets or sets the error flags set by the station because of incorrect settings
        /// </summary>
        public ConfigurationIssues ConfigurationIssues { get; set; }

        /// <summary>
        /// Gets or sets the code number.
        /// </summary>
        public int CodeNumber { get; set; }

        /// <summary>
        /// Gets or sets the master mode.
        /// </summary>
        public int MasterMode { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        /// <value>Either D.DD or hex-encoded uint32 value.</value>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the firmware version as a numeric value.
        /// </summary>
        public int FirmwareVersionValue { get; set; }

        /// <summary>
        /// Gets or sets the firmware version status.
        /// </summary>
        public FirmwareVersionStatus FirmwareVersionStatus { get; set; }

        /// <summary>
        /// Gets or sets the boot-loader version.
        /// </summary>
        public string BootVersion { get; set; }

        /// <summary>
        /// Gets or sets the operating mode.
        /// </summary>
        public OperatingMode OperatingMode { get; set; }

        /// <summary>
        /// Gets or sets the operating mode detail set when the operating mode is AirPlusSpecial.
        /// </summary>
        public AirPlusSpecialMode OperatingModeAirPlusSpecialMode { get; set; }

        /// <summary>
        /// Gets or sets the station product.
        /// </summary>
        public Product Product;

        /// <summary>
        /// Gets or sets the production date.
        /// </summary>
        public DateTime ProductionDate { get; set; }

        /// <summary>
        /// Gets or sets the signal mask flags.
        /// </summary>
        public StationSignalMask SignalMaskFlags;

        /// <summary>
        /// Gets or sets a value indicating allowing of the gate mode.
        /// </summary>
        /// <remarks>OBSOLETE</remarks>
        [Obsolete]
        public bool AllowGateMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating flags of the station's allowed functions modes
        /// </summary>
        public UInt64 AllowedFunctionModes { get; set; }

        /// <summary>
        /// Gets or sets the srr-simulator channel.
        /// </summary>
        public SimSrrFrequencyChannels SimSrrChannel { get; set; }

        /// <summary>
        /// Gets or sets the state of the "SRR simulator use MoD3 protocol" flag.
        /// </summary>
        public Byte SimSrrUseModD3Protocol { get; set; }

        /// <summary>
        /// Gets or sets the srr-simulator "handshake mode".
        /// </summary>
        public Byte SimSrrHandshakeMode { get; set; }

        /// <summary>
        /// Gets or sets the srr-simulator "telegram mode".
        /// </summary>
        public Byte SimSrrTelegramMode { get; set; }

        /// <summary>
        /// Gets or sets the backup memory size.
        /// </summary>
        public int BackupMemorySize { get; set; }

        /// <summary>
        /// Gets or sets the backup memory pointer position.
        /// </summary>
        public int BackupMemoryPointer { get; set; }

        /// <summary>
        /// Gets or sets the value of the EWD counter.
        /// </summary>
        public int EwdCounter { get; set; }

        /// <summary>
        /// Gets or sets the operation time.
        /// </summary>
        public TimeSpan OperatingTime { get; set; }

        /// <summary>
        /// Gets or sets the SRR radio flags.
        /// </summary>
        public AirPlusRadioMode SrRadioFlags { get; set; }

        /// <summary>
        /// Gets or sets the local point in time, when the device configuration was modified.
        /// </summary>
        public DateTime LastConfigModification { get; set; }

        /// <summary>
        /// Gets or sets the beacon mode flags.
        /// </summary>
        public BeaconTimingMode BeaconModeFlags { get; set; }

        /// <summary>
        /// Gets or sets the firmware mod state.
        /// </summary>
        public int FirmwareMod { get; set; }

        /// <summary>
        /// Gets or sets the battery-available flag.
        /// </summary>
        public Boolean HasBattery { get; set; }

        /// <summary>
        /// Gets or sets the device time.
        /// </summary>
        public DeviceTime DeviceTime;

        /// <summary>
        /// Gets or sets the point in time when the battery has been attached to the station.
        /// </summary>
        public DateTime BatteryDate { get; set; }

        /// <summary>
        /// Gets or sets the battery voltage in Volts [V].
        /// </summary>
        public double BatteryVoltage { get; set; }

        /// <summary>
        /// Gets or sets the battery temperature in Degree Celsius [°C].
        /// </summary>
        public double BatteryTemperature { get; set; }

        /// <summary>
        /// Gets or sets the battery capacity in Ampere/Hour [Ah].
        /// </summary>
        public double BatteryCapacity { get; set; }

        /// <summary>
        /// Gets or sets the battery capacity consumed in Ampere/Hour [Ah] since the last recharge.
        /// </summary>
        public double BatteryCapacityConsumed { get; set; }

        /// <summary>
        /// Gets or sets the battery used in percent [%].
        /// </summary>
        public double BatteryUsedPercent { get; set; }

        /// <summary>
        /// Gets or sets the remaining battery capacity in percent [%].
        /// </summary>
        public double BatteryRemainingPercent { get; set; }

        /// <summary>
        /// Gets or sets the battery remaining status.
        /// </summary>
        public BatteryHealthStatus BatteryRemainingStatus { get; set; }

        /// <summary>
        /// Gets or sets the battery health status.
        /// </summary>
        public BatteryHealthStatus BatteryVoltageStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is a SRR module attached to this station.
        /// </summary>
        public bool AttachedSrrModule { get; set; }

        /// <summary>
        /// Gets or sets a value with the current memory used in bytes
        /// </summary>
        public int BackupMemoryFull { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the station is working with 192 records in memory.
        /// </summary>
        public bool Card6With192Records { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the automatic data sending mode is active.
        /// </summary>
        public bool AutoSendMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the station is working in communication mode.
        /// </summary>
        public bool CommunicationMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the station is working with the legacy protocol.
        /// Only valid for the following BS stations:
        /// BS10/BS11
        /// BS7/BS8
        /// </summary>
        public bool LegacyProtocolMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the station is working in mass start mode.
        /// </summary>
        public bool SprintMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the station will not store more records if the backup memory becomes full.
        /// </summary>
        public bool StopIfBackupFull { get; set; }

        /// <summary>
        /// Gets or sets the feedback signal flags.
        /// </summary>
        public int FeedbackSignals { get; set; }

        /// <summary>
        /// Gets or sets the galnera config.
        /// </summary>
        public GalneraConfiguration GalneraConfiguration { get; set; } = new GalneraConfiguration();

        /// <summary>
        /// Gets or sets the time of the card mass/staggered start.
        /// </summary>
        public CardPunchData MassStartTime { get; set; }

        /// <summary>
        /// Data not obtainable directly from the station.
        /// </summary>
        [Obsolete]
        public bool HasRealTimeClock { get; set; } = true;

        [Obsolete]
        public bool RealTimeClockEnabled { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="GaldavioDevice"/> class.
        /// </summary>
        public GaldavioDevice()
        {
            //Data not obtainable directly from the station
            DeviceTime.PcGetTimeReceived = DateTime.MinValue;
            DeviceTime.PcGetTimeSend = DateTime.MinValue;
            DeviceTime.StationGetTimeReceived = DateTime.MinValue;
            DeviceTime.RoundTripTimeMs = 0;
            DeviceTime.StationToPcTimeDiff = TimeSpan.MinValue;

            // Starting with an empty CardPunchData means MassStartTime is never null on a new
            // instance.
            MassStartTime = new CardPunchData();
            // Null means no attached modules. Callers must test for null before reading the
            // length.
            AttachedModules = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GaldavioDevice"/> class.
        /// </summary>
        public GaldavioDevice(GaldavioDevice itemToClone)
        {
            // Values are copied member by member. Reference members share their objects with the
            // source, as listed below.
            this.AllowedFunctionModes = itemToClone.AllowedFunctionModes;
            // An empty or null module array is not deep-copied; the new instance keeps null at
            // this point.
            if (itemToClone.AttachedModules != null && itemToClone.AttachedModules.Length >= 1)
            {
                // Each attached module is cloned recursively, so nested modules are copied too.
                this.AttachedModules = new GaldavioDevice[itemToClone.AttachedModules.Length];
                for (int i = 0; i < itemToClone.AttachedModules.Length; i++)
                    this.AttachedModules[i] = new GaldavioDevice(itemToClone.AttachedModules[i]);
            }
            this.AttachedSrrModule = itemToClone.AttachedSrrModule;
            this.BackupMemoryFull = itemToClone.BackupMemoryFull;
            this.BackupMemoryPointer = itemToClone.BackupMemoryPointer;
            this.BackupMemorySize = itemToClone.BackupMemorySize;
            this.BatteryCapacity = itemToClone.BatteryCapacity;
            this.BatteryCapacityConsumed = itemToClone.BatteryCapacityConsumed;
            this.BatteryDate = itemToClone.BatteryDate;
            this.BatteryTemperature = itemToClone.BatteryTemperature;
            this.BatteryVoltage = itemToClone.BatteryVoltage;
            this.BatteryUsedPercent = itemToClone.BatteryUsedPercent;
            this.BatteryRemainingPercent = itemToClone.BatteryRemainingPercent;
            this.BatteryRemainingStatus = itemToClone.BatteryRemainingStatus;
            this.BatteryVoltageStatus = itemToClone.BatteryVoltageStatus;
            this.BootVersion = itemToClone.BootVersion;
            this.Card6With192Records = itemToClone.Card6With192Records;
            this.CodeNumber = itemToClone.CodeNumber;
            // The backup memory and system data arrays are shared with the source, not copied.
            // Writing into one instance's bytes changes both.
            this.CurrentBackupMemory = itemToClone.CurrentBackupMemory;
            this.CurrentSystemData = itemToClone.CurrentSystemData;
            this.ConfigurationIssues = itemToClone.ConfigurationIssues;
            this.EwdCounter = itemToClone.EwdCounter;
            this.FirmwareVersion = itemToClone.FirmwareVersion;
            this.FirmwareVersionValue = itemToClone.FirmwareVersionValue;
            this.FirmwareVersionStatus = itemToClone.FirmwareVersionStatus;
            this.HasBattery = itemToClone.HasBattery;
            // MassStartTime and GalneraConfiguration are assigned by reference, so the clone and
            // the source point at the same objects.
            this.MassStartTime = itemToClone.MassStartTime;
            this.MasterMode = itemToClone.MasterMode;
            this.OperatingMode = itemToClone.OperatingMode;
            this.OperatingModeAirPlusSpecialMode = itemToClone.OperatingModeAirPlusSpecialMode;
            this.OperatingTime = itemToClone.OperatingTime;
            this.ProductionDate = itemToClone.ProductionDate;
            this.SerialNumber = itemToClone.SerialNumber;
            this.SimSrrChannel = itemToClone.SimSrrChannel;
            this.SimSrrHandshakeMode = itemToClone.SimSrrHandshakeMode;
            this.SimSrrTelegramMode = itemToClone.SimSrrTelegramMode;
            this.SimSrrUseModD3Protocol = itemToClone.SimSrrUseModD3Protocol;
            if (this.AttachedModules == null)
                this.AttachedModules = itemToClone.AttachedModules;
            this.Product = itemToClone.Product;
            this.SignalMaskFlags = itemToClone.SignalMaskFlags;
            // DeviceTime is a field assigned as a whole, so all its timing members come over in
            // one step.
            this.DeviceTime = itemToClone.DeviceTime;
            this.SrRadioFlags = itemToClone.SrRadioFlags;
            this.LastConfigModification = itemToClone.LastConfigModification;
            this.BeaconModeFlags = itemToClone.BeaconModeFlags;
            this.FirmwareMod = itemToClone.FirmwareMod;
            this.AutoSendMode = itemToClone.AutoSendMode;
            this.CommunicationMode = itemToClone.CommunicationMode;
            this.LegacyProtocolMode = itemToClone.LegacyProtocolMode;
            this.SprintMode = itemToClone.SprintMode;
            this.StopIfBackupFull = itemToClone.StopIfBackupFull;
            this.FeedbackSignals = itemToClone.FeedbackSignals;
            // Replaces the default GalneraConfiguration created by the initializer with the
            // source's object.
            this.GalneraConfiguration = itemToClone.GalneraConfiguration;
            this.GsmDnDestinationPort = itemToClone.GsmDnDestinationPort;
            this.GsmDnHandshakeMode = itemToClone.GsmDnHandshakeMode;
            this.GsmDnModemEnabled = itemToClone.GsmDnModemEnabled;
            this.GsmDnProviderApn = itemToClone.GsmDnProviderApn;
            this.GsmDnProviderApnPassword = itemToClone.GsmDnProviderApnPassword;
            this.GsmDnProviderApnUserName = itemToClone.GsmDnProviderApnUserName;
            this.GsmDnSimId = itemToClone.GsmDnSimId;
            // The obsolete clock flags are not copied and keep their initializer value, true.
            this.GsmDnSimPin = itemToClone.GsmDnSimPin;
        }
    }
}
