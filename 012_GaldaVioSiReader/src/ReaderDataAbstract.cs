using System;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Diagnostics;
using GaldaVio.Constants;

namespace GaldaVio.Base
{
    /// <summary>
    /// A partial implementation of IPunchData is this class.  When serializing or deserializing
    /// a PunchData class using the XmlSerializer, this is the class you will use.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class XPunchData : IPunchData
    {
        [XmlAttributeAttribute]
        public string XCardNumber;                  // The SI punch card number

        [XmlAttributeAttribute()]
        public int XControlCode;                    // The control code or SIAC Function

        [XmlIgnore()]
        public bool XControlCodeSpecified;

        [XmlAttributeAttribute()]
        public string XTimeOfDay;                   // The time of day of the punch

        [XmlAttributeAttribute()]
        public string XDay;                         // Should be day of week, such as Friday - so that code can deterimine week counter

        [XmlAttributeAttribute()]
        public int XWeekCounter;                    // The week counter of the punch

        [XmlIgnore()]
        public bool XWeekCounterSpecified;

        [XmlAttributeAttribute(DataType = "date")]
        public DateTime XDate;                      // The date of the punch

        [XmlIgnore()]
        public bool XDateSpecified;

        [XmlAttributeAttribute()]
        public string XErrorCode;                   // If the punch encountered an error, it will be specified in here

        [XmlAttributeAttribute()]
        public int XSerialNumber;                   // Used so one can track the order to which the card was punched.

        [XmlIgnore()]
        public bool XSerialNumberSpecified;

        [XmlAttributeAttribute()]
        public int XVisitedOrder;                   // The order in which the control was visited (first control visited from readout, second control visited from readout, etc)

        [XmlIgnore()]
        public bool XVisitedOrderSpecified;

        [XmlAttributeAttribute()]
        public int XVisitedOrder2;                  // The order in which the control was visited against other controls possibly visiting simultaneously

        [XmlIgnore()]
        public bool XVisitedOrder2Specified;

        [XmlAttributeAttribute()]
        public string XPunchStationMode;            // The mode the station was in at the time of the punch

        [XmlAttributeAttribute()]
        public string XPunchStatus;                 // The status of the punch

        [XmlAttributeAttribute()]
        public int XMemorySlot;

        [XmlIgnore()]
        public bool XMemorySlotSpecified;

        [XmlAttributeAttribute()]
        public bool XReserve;                       // defaults to false

        /// <summary>
        /// Holds the voltage level of the SIAC battery (if this is a SIAC punch)
        /// </summary>
        [XmlAttributeAttribute()]
        public double XSiacVoltage;

        [XmlIgnore()]
        public bool XSiacVoltageSpecified;

        /// <summary>
        /// Holds whether the SIAC device shows low battery (if this is a SIAC punch)
        /// </summary>
        [XmlAttributeAttribute()]
        public bool XSiacLowBattery;

        /// <summary>
        /// Holds the Siac's hardware version (if this is a SIAC punch)
        /// </summary>
        [XmlAttributeAttribute()]
        public string XSiacHardwareVersion;

        /// <summary>
        /// Holds the Siac's software version (if this is a SIAC punch)
        /// </summary>
        [XmlAttributeAttribute()]
        public string XSiacSoftwareVersion;

        /// <summary>
        /// Holds battery replacement date (if this is a SIAC punch)
        /// </summary>
        [XmlAttributeAttribute(DataType = "date")]
        public DateTime XSiacBatteryDate;

        [XmlIgnore()]
        public bool XSiacBatteryDateSpecified;

        /// <summary>
        /// Holds the full-memory clear count (if this is a SIAC punch)
        /// </summary>
        [XmlAttributeAttribute()]
        public int XSiacClearCount;

        [XmlIgnore()]
        public bool XSiacClearCountSpecified;

        #region IPunchData Members

        [XmlIgnore()]
        public int CardNumber
        {
            get
            {
                return new CardNumber(XCardNumber).AsInt;
            }
            set
            {
                XCardNumber = new CardNumber(value).ToString();
            }
        }

        [XmlIgnore()]
        public int? ControlCode
        {
            get
            {
                if (!XControlCodeSpecified)
                    return null;
                return XControlCode;
            }
            set
            {
                XControlCodeSpecified = value.HasValue;
                if (value.HasValue)
                    XControlCode = value.Value;
            }
        }

        [XmlIgnore()]
        public PunchDateTime PunchDateTime
        {
            get
            {
                if (string.IsNullOrEmpty(XTimeOfDay))
                    return null;

                TimeSpan timeOfDay = TimeSpan.Parse(XTimeOfDay);
                if (XDateSpecified)
                    return new PunchDateTime(timeOfDay, XDate);
                else if (!string.IsNullOrEmpty(XDay))
                    return new PunchDateTime(timeOfDay, (DayOfWeek) Enum.Parse(typeof(DayOfWeek), XDay), XWeekCounter);
                else
                    return new PunchDateTime(timeOfDay);
            }
            set
            {
                if (value == null)
                {
                    XTimeOfDay = null;
                    XDay = null;
                    XWeekCounterSpecified = false;
                    XDateSpecified = false;
                    return;
                }

                XTimeOfDay = value.TimeOfDay.ToString();
                XDay = null;
                XWeekCounterSpecified = false;
                XDateSpecified = false;

                if (value.Day != null)
                {
                    XDay = value.Day.ToString();
                    XWeekCounter = value.WeekCounter.Value;
                    XWeekCounterSpecified = true;
                    XDateSpecified = false;
                }

                if (value.Date != null)
                {
                    XDate = value.Date.Value.ToDateTime();
                    XDateSpecified = true;
                    XDay = null;
                    XWeekCounterSpecified = false;
                }
            }
        }

        [XmlIgnore()]
        public string ErrorCode
        {
            get
            {
                return XErrorCode;
            }
            set
            {
                XErrorCode = value;
            }
        }

        [XmlIgnore()]
        public int? SerialNumber
        {
            get
            {
                if (!XSerialNumberSpecified)
                    return null;
                return XSerialNumber;
            }
            set
            {
                XSerialNumberSpecified = value.HasValue;
                if (value.HasValue)
                    XSerialNumber = value.Value;
            }
        }

        [XmlIgnore()]
        public int? VisitedOrder
        {
            get
            {
                if (!XVisitedOrderSpecified)
                    return null;
                return XVisitedOrder;
            }
            set
            {
                XVisitedOrderSpecified = value.HasValue;
                if (value.HasValue)
                    XVisitedOrder = value.Value;
            }
        }

        [XmlIgnore()]
        public int? VisitedOrder2
        {
            get
            {
                if (!XVisitedOrder2Specified)
                    return null;
                return XVisitedOrder2;
            }
            set
            {
                XVisitedOrder2Specified = value.HasValue;
                if (value.HasValue)
                    XVisitedOrder2 = value.Value;
            }
        }

        [XmlIgnore()]
        public StationMode? PunchStationMode
        {
            get
            {
                if (string.IsNullOrEmpty(XPunchStationMode))
                    return null;
                return (StationMode) Enum.Parse(typeof(StationMode), XPunchStationMode);
            }
            set
            {
                if (value.HasValue)
                    XPunchStationMode = StationModeConstants.GetStationModeName(value.Value);
            }
        }

        [XmlIgnore()]
        public PunchDataStatus PunchStatus
        {
            get
            {
                return (PunchDataStatus) Enum.Parse(typeof(PunchDataStatus), XPunchStatus);
            }
            set
            {
                XPunchStatus = PunchDataHelper.StatusName(value);
            }
        }

        [XmlIgnore()]
        public int? MemorySlot
        {
            get
            {
                if (!XMemorySlotSpecified)
                    return null;
                return XMemorySlot;
            }
            set
            {
                XMemorySlotSpecified = value.HasValue;
                if (value.HasValue)
                    XMemorySlot = value.Value;
            }
        }

        [XmlIgnore()]
        public bool Reserve
        {
            get
            {
                return XReserve;
            }
            set
            {
                XReserve = value;
            }
        }

        [XmlIgnore()]
        public double? SiacVoltage
        {
            get
            {
                if (!XSiacVoltageSpecified)
                    return null;
                return XSiacVoltage;
            }
            set
            {
                XSiacVoltageSpecified = value.HasValue;
                if (value.HasValue)
                    XSiacVoltage = value.Value;
            }
        }

        [XmlIgnore()]
        public bool SiacLowBattery
        {
            get
            {
                return XSiacLowBattery;
            }
            set
            {
                XSiacLowBattery = value;
            }
        }

        [XmlIgnore()]
        public string SiacHardwareVersion
        {
            get
            {
                return XSiacHardwareVersion;
            }
            set
            {
                XSiacHardwareVersion = value;
            }
        }

        [XmlIgnore()]
        public string SiacSoftwareVersion
        {
            get
            {
                return XSiacSoftwareVersion;
            }
            set
            {
                XSiacSoftwareVersion = value;
            }
        }

        [XmlIgnore()]
        public Date? SiacBatteryDate
        {
            get
            {
                if (!XSiacBatteryDateSpecified)
                    return null;
                return new Date(XSiacBatteryDate);
            }
            set
            {
                XSiacBatteryDateSpecified = value.HasValue;
                if (value.HasValue)
                    XSiacBatteryDate = value.Value.ToDateTime();
            }
        }

        [XmlIgnore()]
        public int? SiacClearCount
        {
            get
            {
                if (!XSiacClearCountSpecified)
                    return null;
                return XSiacClearCount;
            }
            set
            {
                XSiacClearCountSpecified = value.HasValue;
                if (value.HasValue)
                    XSiacClearCount = value.Value;
            }
        }

        private IDownloadData downloadData;
        /// <summary>
        /// This is used to store which IDownloadData instance is associated with this PunchData instance.
        /// </summary>
        [XmlIgnore()]
        public IDownloadData DownloadData
        {
            get
            {
                return downloadData;
            }
            set
            {
                downloadData = value;
            }
        }
        #endregion
    }

    public class FullResolutionPunchDataConfig : IPunchDataConfig
    {
        public FullResolutionPunchDataConfig(IPunchDataConfig originalConfig)
        {
            this.originalConfig = originalConfig;
        }

        private IPunchDataConfig originalConfig;

        #region IPunchDataConfig Members

        public MaxDuration MaxDuration
        {
            get { return originalConfig.MaxDuration; }
        }

        public Date Date
        {
            get { return originalConfig.Date; }
        }

        public TimeSpan EarliestPunch
        {
            get { return originalConfig.EarliestPunch; }
        }

        public string TimeFormatPunchData
        {
            get { return "HH:MM:SS.FFF"; }
        }

        public TimeSpan AdjustPunchTime(TimeSpan input, IPunchData punchData)
        {
            return originalConfig.AdjustPunchTime(input, punchData);
        }

        #endregion

    }

    public static class PunchDataConfigHelper
    {
        internal static TimeSpan EarliestPunchTimeCorrectedForDuration(IPunchDataConfig config, bool isDownloadPunch)
        {
            TimeSpan earliestPunch = config.EarliestPunch;

            switch (config.MaxDuration)
            {
                case MaxDuration.Rolling12:
                    if (isDownloadPunch)
                        return earliestPunch;
                    else
                        return TimeSpan.Zero;
                case MaxDuration.Hour12:
                case MaxDuration.Hour24:
                    return earliestPunch;
                case MaxDuration.Week:
                case MaxDuration.RollingWeek:
                case MaxDuration.Hour72:
                    return TimeSpan.Zero;
                case MaxDuration.Infinite:
                    throw new ApplicationException("Cannot get corrected earliest punch time for infinite events.");
                default:
                    throw new ApplicationException("Unknown max duration: " + config.MaxDuration.ToString());
            }
        }

        internal static TimeSpan FullDuration(IPunchDataConfig config)
        {
            switch (config.MaxDuration)
            {
                case MaxDuration.Hour12:
                    return TimeSpan.FromHours(12);
                case MaxDuration.Hour24:
                    return TimeSpan.FromHours(24);
                case MaxDuration.Hour72:
                    return TimeSpan.FromHours(72);
                case MaxDuration.Week:
                case MaxDuration.Rolling12:
                    return TimeSpan.FromDays(6);
                case MaxDuration.Infinite:
                case MaxDuration.RollingWeek:
                    return TimeSpan.FromDays(365);
            }

            throw new ApplicationException("Unknown max duration: " + config.MaxDuration.ToString());
        }

        public static DateTime StartOfWindow(IPunchDataConfig config, bool isDownloadPunch)
        {
            return config.Date + EarliestPunchTimeCorrectedForDuration(config, isDownloadPunch);
        }

        public static DateTime EndOfWindow(IPunchDataConfig config, bool isDownloadPunch)
        {
            return StartOfWindow(config, isDownloadPunch) + FullDuration(config);
        }
    }
}
