/*
 * Holds a snapshot of one device's settings, status and battery readings as plain fields and
 * properties, with no logic beyond construction. The default constructor sets the time-sync values
 * to DateTime.MinValue, TimeSpan.MinValue and zero, starts MassStartTime as an empty CardPunchData
 * and leaves AttachedModules null. The copy constructor takes values over one by one and rebuilds
 * the AttachedModules array by calling itself for each module, so a nested tree of modules is
 * copied to any depth. It does not chain to the default constructor, so every value a copy holds
 * comes from the source.
 */
using System;

namespace GaldaVio.Communication
{
    [Serializable]
    public class GaldavioDevice
    {
        /// <summary>
        /// Product, SignalMaskFlags and DeviceTime are public fields, not properties; the copy
        /// constructor assigns each one as a whole.
        /// </summary>
        public Product Product;
        public StationSignalMask SignalMaskFlags;
        public DeviceTime DeviceTime;

        /// <summary>
        /// Any use of these two properties raises a compiler warning because of Obsolete; both
        /// start true from their initializers, and the copy constructor does not assign them, so a
        /// copy keeps true whatever the source holds.
        /// </summary>
        [Obsolete]
        public bool HasRealTimeClock { get; set; } = true;
        [Obsolete]
        public bool RealTimeClockEnabled { get; set; } = true;

        /// <summary>
        /// The property initializers above run before this body, so HasRealTimeClock and
        /// RealTimeClockEnabled are already true here.
        /// </summary>
        public GaldavioDevice()
        {
            this.DeviceTime.PcGetTimeReceived = DateTime.MinValue;
            this.DeviceTime.PcGetTimeSend = DateTime.MinValue;
            this.DeviceTime.StationGetTimeReceived = DateTime.MinValue;
            this.DeviceTime.RoundTripTimeMs = 0;
            this.DeviceTime.StationToPcTimeDiff = TimeSpan.MinValue;
            // Gives a new device a non-null MassStartTime; a copy shares the source's object
            // instead.
            this.MassStartTime = new CardPunchData();
            // Null stands for no attached modules; the copy constructor checks for it before
            // copying.
            this.AttachedModules = null;
        }

        /// <summary>
        /// Copy constructor. Attached modules are deep-copied. The byte
        /// arrays, MassStartTime and the versions are also shared references, not copies.
        /// </summary>
        public GaldavioDevice(GaldavioDevice itemToClone)
        {                  
            // Value types and strings assigned here give the copy its own value; the enum and
            // numeric properties below work the same way.
            this.AllowedFunctionModes = itemToClone.AllowedFunctionModes;

            // A null or zero-length array skips the loop, so AttachedModules stays null until the
            // check further down takes over the source's reference.
            if (itemToClone.AttachedModules != null && itemToClone.AttachedModules.Length != 0)
            {
                this.AttachedModules = new GaldavioDevice[itemToClone.AttachedModules.Length];
                // Each module goes through this same constructor, so its own AttachedModules are
                // rebuilt in turn; e.g. a device with two modules, one of which has one module,
                // ends with three new device objects.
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

            this.CurrentBackupMemory = itemToClone.CurrentBackupMemory;
            this.CurrentSystemData = itemToClone.CurrentSystemData;

            this.ConfigurationIssues = itemToClone.ConfigurationIssues;

            this.EwdCounter = itemToClone.EwdCounter;
            this.FirmwareVersion = itemToClone.FirmwareVersion;
            this.FirmwareVersionValue = itemToClone.FirmwareVersionValue;
            this.FirmwareVersionStatus = itemToClone.FirmwareVersionStatus;
            this.HasBattery = itemToClone.HasBattery;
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

            // Keeps the deep copy made above; an empty or missing array is taken over as is.
            if (this.AttachedModules == null)
                this.AttachedModules = itemToClone.AttachedModules;
            this.Product = itemToClone.Product;
            this.SignalMaskFlags = itemToClone.SignalMaskFlags;
            // DeviceTime replaces nothing set earlier in this constructor, because the default
            // constructor's MinValue settings never run for a copy.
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
        }

        /// <summary>
        /// Raw byte buffers; a copy refers to the same arrays, so writing into one changes both.
        /// </summary>
        public byte[] CurrentSystemData { get; set; }
        public byte[] CurrentBackupMemory { get; set; }
        public GaldavioDevice[] AttachedModules { get; set; }
        public ConfigurationIssues ConfigurationIssues { get; set; }
        public int CodeNumber { get; set; }
        public int MasterMode { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// FirmwareVersion and FirmwareVersionValue are stored separately; nothing in this class
        /// derives one from the other or keeps them in step.
        /// </summary>
        public string FirmwareVersion { get; set; }
        public int FirmwareVersionValue { get; set; }
        public FirmwareVersionStatus FirmwareVersionStatus { get; set; }
        public string BootVersion { get; set; }
        public OperatingMode OperatingMode { get; set; }
        public AirPlusSpecialMode OperatingModeAirPlusSpecialMode { get; set; }
        public DateTime ProductionDate { get; set; }
        /// <summary>
        /// Obsolete and not assigned by the copy constructor, so a copy always holds false.
        /// </summary>
        [Obsolete]
        public bool AllowGateMode { get; set; }
        /// <summary>
        /// Copied as one ulong value; this class reads no single bit of it.
        /// </summary>
        public ulong AllowedFunctionModes { get; set; }
        public SimSrrFrequencyChannels SimSrrChannel { get; set; }
        public byte SimSrrUseModD3Protocol { get; set; }
        public byte SimSrrHandshakeMode { get; set; }
        public byte SimSrrTelegramMode { get; set; }
        public int BackupMemorySize { get; set; }
        public int BackupMemoryPointer { get; set; }
        public int EwdCounter { get; set; }
        public TimeSpan OperatingTime { get; set; }
        public AirPlusRadioMode SrRadioFlags { get; set; }
        public DateTime LastConfigModification { get; set; }
        public BeaconTimingMode BeaconModeFlags { get; set; }
        public int FirmwareMod { get; set; }
        /// <summary>
        /// HasBattery is not checked against the battery properties below; they can hold values
        /// whether it is true or false.
        /// </summary>
        public bool HasBattery { get; set; }
        public DateTime BatteryDate { get; set; }
        public double BatteryVoltage { get; set; }
        public double BatteryTemperature { get; set; }
        public double BatteryCapacity { get; set; }
        public double BatteryCapacityConsumed { get; set; }
        /// <summary>
        /// BatteryUsedPercent and BatteryRemainingPercent are set independently; no code here keeps
        /// them summing to any total.
        /// </summary>
        public double BatteryUsedPercent { get; set; }
        public double BatteryRemainingPercent { get; set; }
        public BatteryHealthStatus BatteryRemainingStatus { get; set; }
        public BatteryHealthStatus BatteryVoltageStatus { get; set; }
        public bool AttachedSrrModule { get; set; }
        public int BackupMemoryFull { get; set; }
        public bool Card6With192Records { get; set; }
        public bool AutoSendMode { get; set; }
        public bool CommunicationMode { get; set; }
        public bool LegacyProtocolMode { get; set; }
        public bool SprintMode { get; set; }
        public bool StopIfBackupFull { get; set; }
        public int FeedbackSignals { get; set; }
        public CardPunchData MassStartTime { get; set; }
    }
}
