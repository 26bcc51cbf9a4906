using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using GaldaVio.Common;

namespace GaldaVio
{
    /// <summary>
    /// Data of an read out GaldaVio punches.
    /// </summary>
    [Serializable]
    [DefaultProperty("PunchDateTime")]
    [DataContract]
    public class CardPunchData
    {
        /// <summary>
        /// Initializes a new instance of the CardPunchData class.
        /// </summary>
        public CardPunchData()
        {
            _punchDateTime = DateTime.MinValue;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;
        }

        /// <summary>
        /// Initializes a new instance of the CardPunchData class.
        /// </summary>
        /// <param name="CodeNumber">control code - if precent, zero</param>
        /// <param name="operatingMode">the operating mode of this punch</param>
        /// <param name="siid">The siid of the card</param>
        /// <param name="TimeSi">The value of the SI-time</param>
        public CardPunchData(uint CodeNumber, OperatingMode operatingMode, string siid, uint TimeSi)
        {
            _punchDateTime = DateTime.MinValue;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;

            this._codeNumber = CodeNumber;
            this._operatingMode = operatingMode;
            this._siid = siid;
            this._timeSi = new GaldavioTime(TimeSi);
            _punchDateTime = _timeSi.ToDateTime();
            // The cast through byte relies on the custom DayOfWeek sharing System.DayOfWeek's
            // numbering, Sunday = 0 to Saturday = 6, which the string lookups below depend on.
            _dayOfWeek = (DayOfWeek) (byte) _punchDateTime.DayOfWeek;
        }

        /// <summary>
        /// Initializes a new instance of the CardPunchData class.
        /// </summary>
        /// <param name="CodeNumber">control code - if precent, zero</param>
        /// <param name="operatingMode">the operating mode of this punch</param>
        /// <param name="siid">The siid of the card</param>
        /// <param name="TimeSi">The value of the SI-time</param>
        /// <param name="EventEnd">End of the event - to calculate the right day</param>
        public CardPunchData(uint CodeNumber, OperatingMode operatingMode, string siid, uint TimeSi, DateTime EventEnd)
        {
            _punchDateTime = DateTime.MinValue;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;

            this._codeNumber = CodeNumber;
            this._operatingMode = operatingMode;
            this._siid = siid;
            _timeSi = new GaldavioTime(TimeSi);
            // EventEnd is passed so the conversion can place the punch time on the right day; the
            // two-argument constructor has no such reference.
            _punchDateTime = _timeSi.ToDateTime(EventEnd);
            _dayOfWeek = (DayOfWeek) (byte) _punchDateTime.DayOfWeek;
        }

        /// <summary>
        /// Initializes a new instance of the CardPunchData class.
        /// </summary>
        /// <param name="CodeNumber">control code - if zero, finish</param>
        /// <param name="operatingMode">the operating mode of this punch, online, backup or readout</param>
        /// <param name="siid">The siid of the card</param>
        /// <param name="PunchDateTime">The date/time object</param>
        public CardPunchData(uint CodeNumber, OperatingMode operatingMode, string siid, DateTime PunchDateTime)
        {
            _codeNumber = CodeNumber;
            _operatingMode = operatingMode;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;
            _siid = siid;
            _punchDateTime = DateTime.MinValue;
            // The caller's value replaces the MinValue set just above, and the card time is then
            // derived from it, the reverse of the other constructors.
            _punchDateTime = PunchDateTime;
            _dayOfWeek = (DayOfWeek) (byte) _punchDateTime.DayOfWeek;
            GaldavioTime t = GaldavioTime.FromDateTime(_punchDateTime);
            _timeSi = t;
        }

        /// <summary>
        /// Gets a three character code of the beacon timing mode.
        /// </summary>
        /// <param name="timingMode">The timing mode.</param>
        /// <returns>PUN, TIM or UKN</returns>
        public static string Get3CharBeaconMode(BeaconTimingMode timingMode)
        {
            switch (timingMode)
            {
                case BeaconTimingMode.PunchingMode:
                    return "PUN";
                case BeaconTimingMode.TimingMode:
                    return "TIM";
                default:
                    return "UKN";
            }
        }

        /// <summary>
        /// Gets a three character code of the stamp source.
        /// </summary>
        /// <param name="Source">The source.</param>
        /// <returns>ONL, BCK, RRD or RDO</returns>
        public static string Get3CharStampSource(StampSource Source)
        {
            switch (Source)
            {
                case StampSource.Online:
                    return "ONL";
                case StampSource.Backup:
                    return "BCK";
                case StampSource.RadioReadout:
                    return "RRD";
                default:
                    // Every source not listed above, including Readout, falls through to RDO.
                    return "RDO";
            }
        }

        /// <summary>
        /// Gets a three character code of the operating mode.
        /// </summary>
        /// <param name="OperationMode">The operating mode.</param>
        /// <returns>the three character code, UKN if unknown</returns>
        public static string Get3CharOperationMode(OperatingMode OperationMode)
        {
            switch (OperationMode)
            {
                case OperatingMode.DControl:
                case OperatingMode.Control:
                case OperatingMode.BcDControl:
                case OperatingMode.BcControl:
                    // The leading space keeps this label three characters wide like the others.
                    return " CN";
                case OperatingMode.Start:
                case OperatingMode.BcStart:
                case OperatingMode.BcLineMasSta:
                    return "STA";
                case OperatingMode.Finish:
                case OperatingMode.BcFinish:
                case OperatingMode.BcLineMasFin:
                    return "FIN";
                case OperatingMode.Readout:
                    return "RDO";
                case OperatingMode.Clear:
                    return "CLR";
                case OperatingMode.Check:
                    return "CHK";
                case OperatingMode.Printout:
                    return "PRT";
                case OperatingMode.StartWithTime:
                    return "STT";
                case OperatingMode.FinishWithTime:
                    return "FIT";
                default:
                    return "UKN";
            }
        }

         /// <summary>
         /// Id
         /// </summary>
        [DataMember(IsRequired = false)]
        public int Id { get; set; }
     
        /// <summary>
        /// siac flags, byte del value
        /// </summary>
        [DataMember(IsRequired = false)]
        public BeaconTimingMode BeaconTimingMode
        {
            get { return _beaconTimingMode; } 
            set { _beaconTimingMode = value;}
        }

        
        [DataMember(IsRequired = false)]
        public string BackupMemoryErrorCode { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is missing or empty.
        /// </summary>
        /// <value>
        ///  <c>true</c> if this instance is missing or empty; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsMissingOrEmpty
        {
            // Non-short-circuit & means every part is evaluated, so _timeSi must never be null
            // here; the field initializer and all constructors ensure that unless TimeSI is set to
            // null.
            get { return (_punchDateTime == DateTime.MinValue) & (_codeNumber == 0) & (_memoryPointer == 0) & _timeSi.IsMissingOrEmpty; }
        }

        /// <summary>
        /// gets the day of week string of the _dayOfWeek
        /// </summary>
        /// <value>The day of week string.</value>
        [XmlIgnore]
        internal string DayOfWeekString
        {
            get
            {
                // DayNames follows the current culture, so the text and the two-letter short form
                // change with the user's language settings.
                return _dayOfWeek != DayOfWeek.NotSetOrInvalid ? DateTimeFormatInfo.CurrentInfo.DayNames[(byte) _dayOfWeek] : "invalid";
            }
        }

        /// <summary>
        /// Gets the day of week short string (first 2 letters).
        /// </summary>
        /// <value>The day of week short string.</value>
        [XmlIgnore]
        public string DayOfWeekShortString
        {
            get
            {
                 // Takes the first two letters of the culture's day name, which is not a fixed
                 // code; use the EN or DE properties when a stable label is needed.
                 if (_dayOfWeek != DayOfWeek.NotSetOrInvalid)
                     return DayOfWeekString.Substring(0, 2);

                return "NA";
            }
        }

        /// <summary>
        /// gets the short string in EN for the _dayOfWeek
        /// </summary>
        /// <value>The day of week short string EN.</value>
        [XmlIgnore]
        public string DayOfWeekShortStringEN
        {
            get
            {
                if (_dayOfWeek != DayOfWeek.NotSetOrInvalid)
                    return "SuMoTuWeThFrSa".Substring((byte)_dayOfWeek * 2, 2);

                return "NA";
            }
        }

        /// <summary>
        /// gets the short string in DE for the _dayOfWeek
        /// </summary>
        /// <value>The day of week short string DE.</value>
        [XmlIgnore]
        public string DayOfWeekShortStringDE
        {
            get
            {
                if (_dayOfWeek != DayOfWeek.NotSetOrInvalid)
                    return "SoMoDiMiDoFrSa".Substring((byte)_dayOfWeek * 2, 2);

                return "NV";
            }
        }

        /// <summary>
        /// The punching DateTime. Day, hour, minute, second. Computed from SiTime and OperatingMode.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime PunchDateTime
        {
            get { return _punchDateTime; }
            set { _punchDateTime = value;}
        }


        [DataMember(IsRequired = false)]
        public bool PunchDateTimeValidMs { get; set; }
       
        /// <summary>
        /// all raw data as read from card, used for additional validity checking
        /// </summary>
        [DataMember(IsRequired = false)]
        public byte[] RawValue
        {
            get { return _rawValue; } 
            set { _rawValue = value;}
        }

        [DataMember(IsRequired = false)]
        public int SiacRecordNo { get; set; }
   
        /// <summary>
        /// number of valid records
        /// </summary>
        [DataMember(IsRequired = false)]
        public int SiacRecordCount
        {
            get { return _siacRecordCount; } 
            set { _siacRecordCount = value;}
        }

        /// <summary>
        /// flag indicating that the card-memory is full
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool SiacIsCardFull
        {
            get { return _siacIsCardFull; } 
            set { _siacIsCardFull = value;}
        }

        /// <summary>
        /// flag indicating that the siac battery is low, warning
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool SiacIsLowBattery
        {
            get { return _siacIsLowBattery; } 
            set { _siacIsLowBattery = value;}
        }

        /// <summary>
        /// flag indicating that the siac is in gate mode
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool SiacIsGateMode { get; set; }


        [DataMember(IsRequired = false)]
        public AirPlusRadioMode SrRadioFlags { get; set; }


        [DataMember(IsRequired = false)]
        public DateTime ReadoutDateTime { get; set; }
   
        /// <summary>
        /// Station serial number
        /// </summary>
        [DataMember(IsRequired = false)]
        public int StationSerial { get; set; }


        [DataMember(IsRequired = false)]
        public double SiacBatteryVoltage
        {
            get { return _siacBatteryVoltage; } 
            set { _siacBatteryVoltage = value;}
        }


        /// <summary>
        /// day of the week of the stamp punch as enum (calculated from PunchDateTime)
        /// </summary>
        /// <value>The day of week.</value>
        [DataMember(IsRequired = false)]
        public DayOfWeek DayOfWeek
        {
            get { return _dayOfWeek; } 
            set { _dayOfWeek = value;}
        }

        [DataMember(IsRequired = false)]
        public string SourceDevice { get; set; }
        
        /// <summary>
        /// source of the stamp, online, backup or readout
        /// </summary>
        /// <value>The source.</value>
        [DataMember(IsRequired = false)]
        public StampSource Source
        {
            get { return _source; }
            set { _source = value; }
        }


        /// <summary>
        /// opearting mode as punched by card 
        /// </summary>
        [DataMember(IsRequired = false)]
        public OperatingMode OperatingMode
        {
            get { return _operatingMode; }
            set { _operatingMode = value;}
        }

       
        /// <summary>
        /// station code or competition id - if punched at finish = 0
        /// </summary>
        [DataMember(IsRequired = false)]
        public uint CodeNumber
        {
            get { return _codeNumber; } 
            set { _codeNumber = value;}
        }

        /// <summary>
        /// si number of the electronic stamp
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Siid
        {
            get { return _siid; } 
            set{ _siid = value;}
        }

        /// <summary>
        /// Siid as uint
        /// </summary>
        public uint SiidValue { 
            get
            {
                uint i;
                if (uint.TryParse(Siid, out i))
                    return i;

                return 0;
            }
        }

        /// <summary>
        /// here the user can attach something, e.g. a user interface to automatically update the
        /// gui if something changes.
        /// </summary>
        [DataMember(IsRequired = false)]
        public object Tag
        {
            get { return _tag; } 
            set { _tag = value;}
        }

        /// <summary>
        /// time at which the stamp was punched
        /// </summary>
        [XmlIgnore]
        public GaldavioTime TimeSI
        {
            get { return _timeSi; } 
            set { _timeSi = value; }
        }


        /// <summary>
        /// memory pointer - designates the address of the stamp
        /// 0 page 0 byte no pointer
        /// 0x08 (page 1 byte 0) start
        /// 0x07 (page127 byte 3) clear
        /// 0x0a (page 1 byte 2) SRR time of externel modem use
        /// 0x16 (page 1 byte 12) control 1
        /// 0x1e (page 1 byte 30) finish
        /// 0x20 (page 2 byte 32) control record 2
        /// 0x38 (page 3 byte 56) ...
        /// </summary>
        [DataMember(IsRequired = false)]
        public uint MemoryPointer
        {
            get { return _memoryPointer; } 
            set { _memoryPointer = value;}
        }

        /// <summary>
        /// Parses the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static CardPunchData Parse(object value)
        {
            CardPunchData result = null;
            // A direct cast: a null value gives null, and any other type throws
            // InvalidCastException.
            result = (CardPunchData)value;

            return result;
        }

        /// <summary>
        /// Tries the parse.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="result">The result.</param>
        public static bool TryParse(object value, out CardPunchData result)
        {
            result = null;

            try
            {
                // A null value casts successfully, so this returns true with a null result.
                result = (CardPunchData)value;
            }
            catch (Exception) 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Empty records print a fixed marker instead of the semicolon-separated line.
            if (IsMissingOrEmpty)
                return "<missing/empty>";

            
            // Milliseconds are shown by default; only readout and backup stamps may drop them
            // below.
            string format = "HH:mm:ss.fff";

            switch (Source)
            {
                case StampSource.Readout:
                case StampSource.Backup:
                    switch (OperatingMode)
                    {
                        case OperatingMode.Control:
                            if (!PunchDateTimeValidMs)
                                format = "HH:mm:ss";
                            break;
                        case OperatingMode.Start:
                        case OperatingMode.Finish:
                        case OperatingMode.StartWithTime:
                        case OperatingMode.FinishWithTime:
                            // Card5 is tested first; for those cards seconds are always the finest
                            // unit shown, whatever PunchDateTimeValidMs says.
                            if ((Common.Helper.GetCardTypeFromSiid(Siid) == CardType.Card5) |
                                (!PunchDateTimeValidMs))
                                format = "HH:mm:ss";
                            break;
                        default:
                            // For other modes only TCard keeps milliseconds.
                            if (Common.Helper.GetCardTypeFromSiid(Siid) != CardType.TCard)
                                format = "HH:mm:ss";
                            break;
                    }
                    break;
            }



            // Argument 5 is used twice, first as a short date and then with the chosen time
            // format, e.g. "…;Sunday;05/06/2022;10:15:30.250".
            return string .Format ( "{0};{1};{2};{3};{4};{5:d};{5:" + format +"}",  
                Siid, 
                CodeNumber, 
                OperatingMode, 
                Source, 
                DayOfWeek,
                PunchDateTime);
            
        }
        #region private fields
        private uint _codeNumber;                       // control or station code (competition id at finish, 0)
        private string _siid = string.Empty;            // siid of the electronik stamp
        private OperatingMode _operatingMode = OperatingMode.Control; // operating mode (start, control, ...)
        private uint _memoryPointer;                    // memory address of the punching
        private GaldavioTime _timeSi = new GaldavioTime();           // punching time as SirTime
        
        private DayOfWeek _dayOfWeek;               // day of week (calculated from PunchDateTime)
        private StampSource _source;                // source (online, backup, readout)
        private DateTime _punchDateTime;           // punch DateTime (cal. from _si_time)

        // SIAC special:
        private byte[] _rawValue;
        /// <summary>
        /// Defaults to one record so a single punch counts as one valid record.
        /// </summary>
        private int _siacRecordCount = 1;
        private BeaconTimingMode _beaconTimingMode = BeaconTimingMode.Unknown;
        private bool _siacIsCardFull;
        private bool _siacIsLowBattery;
        /// <summary>
        /// -1 marks that no voltage has been read, as a real reading is never negative.
        /// </summary>
        private double _siacBatteryVoltage = -1;
        private object _tag; // for user interface only


        #endregion
    }
}
