/*
 * Represents one logged device action as a row for a protocol export: a device configuration
 * snapshot plus settings captured as strings and enums, with read-only properties that turn device
 * values into display text. Each device-derived property checks for a missing device first and
 * returns an empty string (0 for the firmware version), and it puts localized placeholders such as
 * "(invalid)" or "(no battery)" in place of unusable values. The three To...ProtocolString methods
 * join fixed column lists with a caller-chosen separator, one layout per device family, and the
 * event args class carries a finished entry to listeners.
 */
using System;
using System.Linq;

using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
    internal sealed class DeviceProtocolContent
    {
        private GaldavioDevice _deviceConfiguration;

        public int Id = 0;
        public GaldaVio.ConfigPlus.ProtocolAction Action;

        public string RealTimeClock;
        public string Autosend;
        public string SprintMode;
        public string StopIfBckFull;
        public string Card6Star;
        public string LegacyProtocol;
        public string AcousticFeedback;
        public string OpticalFeedback;
        public string OpticalFeedback2;
        /// <summary>
        /// Both the enum and a preformatted string are kept for the AirPlus settings; only the
        /// string variants go into ToBsProtocolString.
        /// </summary>
        public BeaconTimingMode AirPlusTimingMode;
        public string AirPlusTimingModeString;
        public AirPlusRadioMode AirPlusRadioMode;
        public string AirPlusRadioModeString;
        public string CodeNumber;
        public TargetDevice TargetDevice;
        public OperatingMode OperatingMode;

        public String Handshake;
        public String Telegram;
        public String Channel;
        public String ModD3;

        /// <summary>
        /// Starts at DateTime.MinValue until a caller sets the time of the logged action;
        /// LogDateString and LogTimeString format it.
        /// </summary>
        public DateTime LogDateTime = DateTime.MinValue;

        /// <summary>
        /// Accepts null; every device-derived property below checks for it before reading.
        /// </summary>
        public GaldavioDevice DeviceConfiguration
        {
            get
            {
                return _deviceConfiguration;
            }
            set
            {
                _deviceConfiguration = value;
            }
        }

        public string LogDateString
        {
            get
            {
                // Hands the date to Program.GetShortDateString together with a parenthesized,
                // localized "invalid" text from the FormMain resources, with "invalid" as the
                // default.
                return Program.GetShortDateString(LogDateTime, true, String.Format("({0})", Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid")));
            }
        }
        public string LogTimeString
        {
            get
            {
                // 24-hour time with seconds, e.g. 14:05:09; the MinValue default prints 00:00:00.
                return LogDateTime.ToString("HH:mm:ss");
            }
        }
        public string ProductionDateString
        {
            get
            {
                // The type pattern fails on null, so a missing device yields an empty string.
                if (DeviceConfiguration is GaldavioDevice device)
                {
                    return Program.GetShortDateString(device.ProductionDate, true,
                        String.Format("({0})", Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid")));
                }

                return String.Empty;
            }
        }
        public string BatteryDateString
        {
            get
            {
                if (DeviceConfiguration is GaldavioDevice device)
                {
                    // A device without a battery shows "(no battery)" instead of a date.
                    if (!device.HasBattery)
                        return String.Format("({0})", Program.Localization.LoadStringResource("FormMain", "msgNoBattery", "no battery"));
                    else
                        return Program.GetShortDateString(DeviceConfiguration.BatteryDate, true,
                            String.Format("({0})", Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid")));
                }

                return String.Empty;
            }
        }
        public string BatteryCapacityString
        {
            get
            {
                if (DeviceConfiguration is GaldavioDevice device && device.HasBattery)
                {
                    // The negated comparison sends zero, negatives and anything else not greater
                    // than zero to "(invalid)"; a valid 1234.6 rounds to "1235".
                    if (!(device.BatteryCapacity > 0.0))
                        return String.Format("({0})", Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid"));
                    else
                        return String.Format("{0:#}", device.BatteryCapacity);
                }

                return String.Empty;
            }
        }
        public string BatteryUsageString
        {
            get
            {
                if (DeviceConfiguration is GaldavioDevice device && device.HasBattery)
                {
                    // Accepts 0 to 200 inclusive, and anything outside shows "(invalid)"; 45.67
                    // formats as "45.7 %" and 0 as "0.0 %".
                    if (!(device.BatteryUsedPercent >= 0) || !(device.BatteryUsedPercent <= 200))
                        return String.Format("({0})", Program.Localization.LoadStringResource("FormMain", "msgInvalid", "invalid"));
                    else
                        return String.Format("{0:##0.0} %", device.BatteryUsedPercent);
                }

                return String.Empty;
            }
        }        
        
        public string BatteryRemainingString
        {
            get
            {
                if (DeviceConfiguration is GaldavioDevice device && device.HasBattery)
                {
                    // Unlike the usage string, no range check is applied here.
                    return String.Format("{0:##0.0} %", device.BatteryRemainingPercent);
                }

                return String.Empty;
            }
        }
        
        public string BatteryVoltageString
        {
            get
            {
                // Readings below 2.5 give an empty cell even without a battery; from 2.5 up, a
                // battery-less device shows "(no battery)", and otherwise 3.456 prints as "3.46".
                if (DeviceConfiguration is GaldavioDevice device && !(device.BatteryVoltage < 2.5))
                {
                    if (!device.HasBattery)
                        return String.Format("({0})", Program.Localization.LoadStringResource("FormMain", "msgNoBattery", "no battery"));
                    else
                        return String.Format("{0:#,##0.00}", device.BatteryVoltage);
                }

                return String.Empty;
            }
        }
        public string MemorySizeString
        {
            get
            {
                if (DeviceConfiguration is GaldavioDevice device)
                {
                    // 2048 prints as "2,048 K"; a size of zero or less shows the localized "N/A".
                    if (device.BackupMemorySize > 0)
                        return String.Format("{0:#,###} K", device.BackupMemorySize);
                    else
                        return Program.Localization.LoadStringResource("FormMain", "msgNA", "N/A");
                }

                return String.Empty;
            }
        }
        
        public string SerialNumber
        {
            get
            {
                if (DeviceConfiguration == null)
                    return String.Empty;

                return DeviceConfiguration.SerialNumber;
            }
        }
        public string ProductName
        {
            get
            {
                if (DeviceConfiguration == null)
                    return String.Empty;

                return DeviceConfiguration.Product.ProductString;
            }
        }
        public int FirmwareVersion
        {
            get
            {
                // Numeric property, so its null fallback is 0 rather than an empty string.
                if (DeviceConfiguration == null)
                    return 0;

                return DeviceConfiguration.FirmwareVersionValue;
            }
        }
        public string OperatingTimeString
        {
            get
            {
                if (DeviceConfiguration == null)
                    return String.Empty;

                // Whole hours come from the floored TotalHours, so days roll into hours: 1 day 2 h
                // 5 min gives " 26:05:00". The seconds are always written as 00, and the text
                // starts with a space.
                return String.Format(" {0:00}:{1:00}:00", Math.Floor(DeviceConfiguration.OperatingTime.TotalHours), DeviceConfiguration.OperatingTime.Minutes);
            }
        }
        public string ModemEnabled
        {
            get
            {
                if (DeviceConfiguration == null)
                    return String.Empty;

                // Maps the modem flag to the fixed, unlocalized words "off" and "on".
                if (!DeviceConfiguration.GsmDnModemEnabled)
                    return "off";
                else
                    return "on";
            }
        }
        public string GsmSimPin
        {
            get
            {
                if (DeviceConfiguration == null)
                    return String.Empty;

                return DeviceConfiguration.GsmDnSimPin;
            }
        }
        public string GsmProviderApn
        {
            get
            {
                if (DeviceConfiguration == null)
                    return String.Empty;

                return DeviceConfiguration.GsmDnProviderApn;
            }
        }
        public string GsmUserName
        {
            get
            {
                if (DeviceConfiguration == null)
                    return String.Empty;

                return DeviceConfiguration.GsmDnProviderApnUserName;
            }
        }
        public string GsmPassword
        {
            get
            {
                if (DeviceConfiguration == null)
                    return String.Empty;

                return DeviceConfiguration.GsmDnProviderApnPassword;
            }
        }

        /// <summary>
        /// Column order defines the row layout. String.Join calls ToString on each value, so enums
        /// appear by name and null strings as empty cells, and a fixed "N/A" fills the column
        /// before Action.
        /// </summary>
        public String ToBsProtocolString(string separator)
        {
            return String.Join(separator, LogDateString, LogTimeString, SerialNumber, ProductName, ProductionDateString, FirmwareVersion, MemorySizeString, TargetDevice, BatteryDateString, 
                BatteryCapacityString, BatteryUsageString, BatteryVoltageString, CodeNumber, OperatingMode, OperatingTimeString, RealTimeClock, Autosend, LegacyProtocol, SprintMode, 
                Card6Star, StopIfBckFull, AirPlusTimingModeString, AirPlusRadioModeString, AcousticFeedback, OpticalFeedback, OpticalFeedback2, "N/A", Action);
        }

        /// <summary>
        /// Keeps the same six leading columns, then adds channel, ModD3, handshake, telegram and
        /// Action.
        /// </summary>
        public String ToSrrProtocolString(string separator)
        {
            return String.Join(separator, LogDateString, LogTimeString, SerialNumber, ProductName, ProductionDateString, FirmwareVersion,
                Channel, ModD3, Handshake, Telegram, Action);
        }

        public String ToGsmDnProtocolString(string separator)
        {
            // After the GSM settings, sixteen "N/A" placeholders pad the row so that Action comes
            // last.
            return String.Join(separator, LogDateString, LogTimeString, SerialNumber, ProductName, ProductionDateString, FirmwareVersion, MemorySizeString, OperatingTimeString, 
                ModemEnabled, Handshake, GsmSimPin, GsmProviderApn, GsmUserName, GsmPassword, 
                "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", Action);
        }
    }

    /// <summary>
    /// Carries the entry that was just written; Protocol is set once in the constructor and cannot
    /// be replaced.
    /// </summary>
    internal sealed class DeviceProtocolWrittenEventArgs : EventArgs
    {
        public DeviceProtocolContent Protocol { get; }

        public DeviceProtocolWrittenEventArgs(DeviceProtocolContent protocol)
        {
            this.Protocol = protocol;
        }
    }
}
