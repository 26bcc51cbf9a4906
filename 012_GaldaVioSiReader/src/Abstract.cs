using System;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiReader;

namespace GaldaVio.Base
{
    /// <summary>
    /// All Station Configurations will derive from this
    /// </summary>
    public abstract class ConfigBase
    {
        /// <summary>
        /// The serial number of the SI Station
        /// </summary>
        public int SerialNumber { get; internal set; }

        /// <summary>
        /// The software version that is currently installed on this SI Station
        /// </summary>
        public int SoftwareVersion { get; internal set; }

        /// <summary>
        /// The mode of communication used to talking to this SI Station
        /// </summary>
        public HardwareReader.BaudRate ConnectionType { get; internal set; }

        /// <summary>
        /// The type of SI Station
        /// </summary>
        public StationType StationType { get; internal set;  }

        /// <summary>
        /// A nicer text message that should be displayed on the user interface
        /// </summary>
        public virtual string Legend(bool alwaysShowCode)
        {
            return Base.CommonFunctions.FormatEnumName(StationType.ToString());
        }
    }

    /// <summary>
    /// Station configuration classes with memory will derive from this
    /// </summary>
    public abstract class MemoryConfigBase : ConfigBase
    {
        /// <summary>
        /// Whether the backup memory has overflowed
        /// </summary>
        public abstract bool MemoryOverflow { get; }

        /// <summary>
        /// The current position of the backup memory pointer
        /// </summary>
        public int BackupMemoryPointer { get; internal set; }

        /// <summary>
        /// How many locations are in the backup memory
        /// </summary>
        public abstract int BackupMemorySize { get; }

        /// <summary>
        /// The memory slot where backup memory starts
        /// </summary>
        public abstract int FirstBackupMemoryAt { get; }
    }

    public abstract class StationConfigBase : MemoryConfigBase
    {
        /// <summary>
        /// The highest control code a station can have
        /// </summary>
        public const int MaxControlCode = 511;

        /// <summary>
        /// If the station is not a control, this should define the control code.  Control codes must
        /// be between 1 and 511
        /// </summary>
        public int ControlCode;

        /// <summary>
        /// StationModeAndBeacon is a structure that defines which mode the station is in, along with the config
        /// for the beacon mode if the station is a beacon
        /// </summary>
        public StationModeAndBeacon StationMode;

        /// <summary>
        /// The current battery voltage of the battery
        /// </summary>
        public double BatteryVoltage { get; internal set; }

        /// <summary>
        /// This date can be set to say when the battery needs to be replaced
        /// </summary>
        public Date BatteryDate { get; internal set; }

        /// <summary>
        /// The date and time the station was last modified
        /// </summary>
        public DateTime LastModifyDateTime { get; internal set; }

        /// <summary>
        /// A nicer text message that should be displayed on the user interface
        /// </summary>
        public override string Legend(bool alwaysShowCode)
        {
            // Siac stations show the code as a SiacFunctionCodes name, Control stations always
            // show the number, and other modes show it only when alwaysShowCode is true.
            string result = Base.CommonFunctions.FormatEnumName(StationModeConstants.GetStationModeName(StationMode.StationMode));
            if (StationMode.StationMode == Base.StationMode.Siac)
                result += " (" + ((SiacFunctionCodes)ControlCode).ToString() + ")";
            else if (StationMode.StationMode == Base.StationMode.Control || alwaysShowCode)
                result += " (" + ControlCode.ToString() + ")";

            // The beacon suffix is added after the code, and a Fixed radio is left out so only
            // non-default back channels show.
            if (StationMode.IsBeacon)
            {
                result += " (Beacon";
                if (StationMode.TimingMode)
                    result += " TimingMode";
                if (StationMode.Radio != BackChannelRadio.Fixed)
                    result += " " + StationMode.Radio.ToString();
                result += ")";
            }

            return result;
        }

        /// <summary>
        /// Only the mode and control code are carried over, so beacon, timing mode and radio
        /// settings are dropped.
        /// </summary>
        public StationConfigCourse ToStationConfigCourse()
        {
            return new StationConfigCourse(StationMode.StationMode, ControlCode);
        }

        /// <summary>
        /// The working time of the station
        /// </summary>
        public System.TimeSpan WorkingTime;

        /// <summary>
        /// Overridden to call Legend(false) for a nicer display such as for the combo box
        /// </summary>
        public override string ToString()
        {
            return Legend(false);
        }

        /// <summary>
        /// Whether the backup memory has overflowed
        /// </summary>
        private bool memoryOverflow = false;
        /// <summary>
        /// Read-only to callers; within this assembly it changes only through SetMemoryOverflow.
        /// </summary>
        public override bool MemoryOverflow
        {
            get { return memoryOverflow; }
        }

        internal void SetMemoryOverflow(bool value)
        {
            memoryOverflow = value;
        }

        /// <summary>
        /// Returns the size of the backup memory.
        /// </summary>
        public override int BackupMemorySize
        {
            // 65536 * 2 = 131072 memory slots.
            get { return 65536 * 2; }
        }

        /// <summary>
        /// Returns the memory slot where the backup memory starts.
        /// </summary>
        public override int FirstBackupMemoryAt
        {
            // Backup memory starts at slot 256, so the slots below that are not counted as backup.
            get { return 256; }
        }
    }

    public class BS789Config : StationConfigBase
    {
        /// <summary>
        /// Is the station auto-sending punches?
        /// </summary>
        public bool AutoSend;

        /// <summary>
        /// Should we assume the extended protocol should be used?
        /// </summary>
        public bool ExtendedProtocol;

        /// <summary>
        /// Whether the station can hold 192 punches
        /// </summary>
        public bool Is192Punches;

        /// <summary>
        /// Whether the station uses the legacy protocol, i.e. not the extended one
        /// </summary>
        public bool LegacyProtocol
        {
            get { return !ExtendedProtocol; }
        }

        /// <summary>
        /// A nicer text message that should be displayed on the user interface
        /// </summary>
        public override string Legend(bool alwaysShowCode)
        {
            // Suffixes are added after the base legend, so auto-send and protocol notes always
            // come last.
            string result = base.Legend(alwaysShowCode);
            if (AutoSend)
                result += " (Auto-Send)";
            // The legacy note shows when ExtendedProtocol is false, not when it is true.
            if (!ExtendedProtocol)
                result += " (Legacy Protocol)";

            return result;
        }
    }

    public class BS11Config : StationConfigBase
    {
    }

    public class DongleConfig : ConfigBase
    {
        /// <summary>
        /// Is the station auto-sending readouts?
        /// </summary>
        public bool AutoSend;

        /// <summary>
        /// Should we assume the extended protocol should be used?
        /// </summary>
        public bool ExtendedProtocol;

        /// <summary>
        /// The extended protocol under the name the callers also use for it
        /// </summary>
        public bool EnhancedMode
        {
            get { return ExtendedProtocol; }
            set { ExtendedProtocol = value; }
        }

        /// <summary>
        /// The channel to use for communications
        /// </summary>
        public DongleChannel Channel { get; set; }
    }

    /// <summary>
    /// The current configuration of an SI-GSM Station
    /// </summary>
    public class SiGSMConfig : MemoryConfigBase
    {
        /// <summary>
        /// Is the memory a fixed size (131,072 readouts) or is it a rolling memory (76,800 readouts)
        /// </summary>
        public bool FixedMemory { get; internal set; }

        /// <summary>
        /// Always returns true as on SI-GSM stations, the memory pointer cannot go back to 0
        /// </summary>
        public override bool MemoryOverflow
        {
            // The SI-GSM pointer never wraps to 0, so overflow is always reported.
            get { return true; }
        }

        /// <summary>
        /// Gets the size of the backup memory depending on the fixed setting
        /// </summary>
        public override int BackupMemorySize
        {
            // Fixed memory gives 131072 slots, rolling memory gives 76800.
            get { return FixedMemory ? 131072 : 76800; }
        }

        /// <summary>
        /// Gets the position that the backup memory starts at.
        /// </summary>
        public override int FirstBackupMemoryAt
        {
            // Unlike StationConfigBase, which starts at 256, SI-GSM backup starts at slot 0.
            get { return 0; }
        }
    }

}
