using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GaldaVio.Common;

namespace GaldaVio {
    /// <summary>
    /// Class for card punch data
    /// </summary>
    [Serializable]
    [DefaultProperty("PunchDateTime")]
    [DataContract]
    public class CardPunchData {
        /// <summary>
        /// Start as "empty": IsMissingOrEmpty relies on these defaults, that is MinValue time, code
        /// 0, pointer 0 and an empty GaldavioTime.
        /// </summary>
        private string _siid = string.Empty;
        private uint _codeNumber = 0;
        private OperatingMode _operatingMode = OperatingMode.Control;
        private uint _memoryPointer = 0;
        private DayOfWeek _dayOfWeek;
        private StampSource _source;
        private BeaconTimingMode _beaconTimingMode = BeaconTimingMode.Unknown;
        private DateTime _punchDateTime = DateTime.MinValue;
        private byte[] _rawValue = default;
        private GaldavioTime _timeSi = new GaldavioTime();
        /// <summary>
        /// Defaults to 1 record, and battery voltage to -1, so these values differ from a zeroed
        /// field.
        /// </summary>
        private int _siacRecordCount = 1;
        private bool _siacIsCardFull = default;
        private bool _siacIsLowBattery = default;
        private double _siacBatteryVoltage = -1;
        private object _tag = default;

        /// <summary>
        /// Returns a 3-char string which represents the BeaconTimingMode
        /// which is stored in FT_BEACON_MODE
        /// </summary>
        /// <param name="timingMode">The timing mode.</param>
        /// <returns></returns>
        public static string Get3CharBeaconMode(BeaconTimingMode timingMode) {
            // Any mode other than CpTiming or PunchingMode maps to "UKN".
            const string defaultValue = "UKN";

            switch (timingMode) {
                case BeaconTimingMode.CpTiming:
                    return "TIM";
                case BeaconTimingMode.PunchingMode:
                    return "PUN";
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// Returns a 3-char string which represents the current StampSource mode
        /// which is stored in FT_SOURCE
        /// </summary>
        /// <param name="Source">The source.</param>
        /// <returns></returns>
        public static string Get3CharStampSource(StampSource Source) {
            // Every source not listed below, including PunchingRadio, maps to "RDO", the same code
            // as the Readout operating mode.
            const string defaultValue = "RDO";

            switch (Source) {
                case StampSource.Online:
                    return "ONL";
                case StampSource.Backup:
                    return "BCK";
                case StampSource.RadioReadout:
                    return "RRD";
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// Returns a 3-char string which represents the current OperatingMode
        /// which is stored in FT_MODE
        /// </summary>
        /// <param name="OperationMode">The operation mode.</param>
        /// <returns></returns>
        public static string Get3CharOperationMode(OperatingMode OperationMode) {
            const string defaultValue = "UKN";
            switch (OperationMode) {
                case OperatingMode.DControl:
                case OperatingMode.Control:
                case OperatingMode.BcDControl:
                case OperatingMode.BcControl:
                    // Has a leading space so that every code stays exactly three characters wide.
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
                    return defaultValue;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardPunchData"/> class.
        /// </summary>
        public CardPunchData() {
            _punchDateTime = DateTime.MinValue;
            // NotSetOrInvalid makes the day-of-week strings return their "not available" text
            // until a time is set.
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;
        }

        /// <summary>
        /// Initializes a new instance of the CardPunchData class.
        /// </summary>
        /// <param name="itemToClone">The item to clone.</param>
        public CardPunchData(CardPunchData itemToClone) {
            // Copies each value shallowly: RawValue and Tag stay shared with the source, while
            // TimeSI is rebuilt from its value.
            BackupMemoryErrorCode = itemToClone.BackupMemoryErrorCode;
            BeaconTimingMode = itemToClone.BeaconTimingMode;
            CodeNumber = itemToClone.CodeNumber;
            DayOfWeek = itemToClone.DayOfWeek;
            Id = itemToClone.Id;
            MemoryPointer = itemToClone.MemoryPointer;
            OperatingMode = itemToClone.OperatingMode;
            PunchDateTime = itemToClone.PunchDateTime;
            PunchDateTimeValidMs = itemToClone.PunchDateTimeValidMs;
            RawValue = itemToClone.RawValue;
            ReadoutDateTime = itemToClone.ReadoutDateTime;
            SiacBatteryVoltage = itemToClone.SiacBatteryVoltage;
            SiacIsCardFull = itemToClone.SiacIsCardFull;
            SiacIsGateMode = itemToClone.SiacIsGateMode;
            SiacIsLowBattery = itemToClone.SiacIsLowBattery;
            SiacRecordCount = itemToClone.SiacRecordCount;
            SiacRecordNo = itemToClone.SiacRecordNo;
            Siid = itemToClone.Siid;
            Source = itemToClone.Source;
            SourceDevice = itemToClone.SourceDevice;
            SrRadioFlags = itemToClone.SrRadioFlags;
            StationSerial = itemToClone.StationSerial;
            Tag = itemToClone.Tag;
            // Throws if itemToClone.TimeSI is null.
            TimeSI = new GaldavioTime(itemToClone.TimeSI.Value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardPunchData"/> class.
        /// </summary>
        /// <param name="CodeNumber">The CodeNumber</param>
        /// <param name="operatingMode">The OperationMode</param>
        /// <param name="siid">The station card id</param>
        /// <param name="TimeSi">the backup time with card type highest n° bit set.</param>
        public CardPunchData(uint CodeNumber, OperatingMode operatingMode, string siid, uint TimeSi) {
            _punchDateTime = DateTime.MinValue;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;

            _codeNumber = CodeNumber;
            _operatingMode = operatingMode;
            _siid = siid;
            _timeSi = new GaldavioTime(TimeSi);

            // PunchDateTime
            _punchDateTime = _timeSi.ToDateTime();
            // The cast assumes the numbers of this DayOfWeek match System.DayOfWeek, that is
            // Sunday = 0 up to Saturday = 6.
            _dayOfWeek = (DayOfWeek)(byte)_punchDateTime.DayOfWeek;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardPunchData"/> class.
        /// </summary>
        /// <param name="CodeNumber">The CodeNumber</param>
        /// <param name="operatingMode">The OperationMode</param>
        /// <param name="siid">The station card id</param>
        /// <param name="TimeSi">the backup time with card type highest n° bit set.</param>
        /// <param name="EventEnd">end of the event where this punch data was created</param>
        public CardPunchData(uint CodeNumber, OperatingMode operatingMode, string siid, uint TimeSi, DateTime EventEnd) {
            _punchDateTime = DateTime.MinValue;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;

            _codeNumber = CodeNumber;
            _operatingMode = operatingMode;
            _siid = siid;
            _timeSi = new GaldavioTime(TimeSi);

            // PunchDateTime
            _punchDateTime = _timeSi.ToDateTime(EventEnd);
            _dayOfWeek = (DayOfWeek)(byte)_punchDateTime.DayOfWeek;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardPunchData"/> class.
        /// </summary>
        /// <param name="CodeNumber">The Code Number.</param>
        /// <param name="operatingMode">The OperationMode</param>
        /// <param name="siid">The station identifier.</param>
        /// <param name="PunchDateTime">The punch date time.</param>
        public CardPunchData(uint CodeNumber, OperatingMode operatingMode, string siid, DateTime PunchDateTime) {
            _codeNumber = CodeNumber;
            _operatingMode = operatingMode;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;
            _siid = siid;
            // The value assigned here is overwritten straight away by the next line.
            _punchDateTime = DateTime.MinValue;
            _punchDateTime = PunchDateTime;

            // DayOfWeek
            _dayOfWeek = (DayOfWeek)(byte)_punchDateTime.DayOfWeek;

            // TimeSi
            this._timeSi = GaldavioTime.FromDateTime(_punchDateTime);
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [DataMember(IsRequired = false)]
        public int Id { get; set; }

        /// <summary>
        /// holds the DS 2 timing mode for this punch
        /// </summary>
        /// <value>The beacon timing mode.</value>
        [DataMember(IsRequired = false)]
        public BeaconTimingMode BeaconTimingMode {
            get {
                return _beaconTimingMode;
            }
            set {
                _beaconTimingMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the BF mem error code.
        /// </summary>
        /// <value>
        /// The BF mem error code.
        /// </value>
        [DataMember(IsRequired = false)]
        public string BackupMemoryErrorCode {
            get; set;
        }

        /// <summary>
        /// Holds the RSSI value
        /// </summary>
        /// <value>
        /// The rssi information.
        /// </value>
        [DataMember(IsRequired = false)]
        public string RssiInformation {
            get; set;
        }

        /// <summary>
        /// Returns a value indicating whether all values of this instance have the minimal valid values.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is missing; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsMissingOrEmpty {
            get {
                // All four must be at their defaults; a punch with only a station number set still
                // counts as missing.
                return _punchDateTime == DateTime.MinValue &&
                    _codeNumber == 0 &&
                    _memoryPointer == 0 &&
                    _timeSi.IsMissingOrEmpty;
            }
        }

        /// <summary>
        /// Gets the name of the day of week.
        /// </summary>
        /// <value>The name of the day of week.</value>
        [XmlIgnore]
        internal string DayOfWeekString {
            get {
                if (_dayOfWeek != DayOfWeek.NotSetOrInvalid) {
                    // Indexes DayNames by the enum value, so Sunday must be 0; a value above 6
                    // throws.
                    return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DayNames[(byte)_dayOfWeek];
                }
                else {
                    return "invalid";
                }
            }
        }

        /// <summary>
        /// Gets the short name of the day of week.
        /// </summary>
        /// <value>The short name of the day of week.</value>
        [XmlIgnore]
        public string DayOfWeekShortString {
            get {
                if (_dayOfWeek != DayOfWeek.NotSetOrInvalid) {
                    // Takes the first two letters of the name in the current culture, so the
                    // result varies by machine.
                    return DayOfWeekString.Substring(0, 2);
                }
                else {
                    return "NA";
                }
            }
        }

        /// <summary>
        /// Gets the short name of the day of week in english
        /// </summary>
        /// <value>
        /// The day of week short string en.
        /// </value>
        [XmlIgnore]
        public string DayOfWeekShortStringEN {
            get {
                // if any machine has a different day-name en-GB, en-EN, en-US
                const string dayOfWeekNames = "SuMoTuWeThFrSa";
                if (_dayOfWeek != DayOfWeek.NotSetOrInvalid) {
                    return dayOfWeekNames.Substring((byte)_dayOfWeek * 2, 2);
                }
                else {
                    return "NA";
                }
            }
        }

        /// <summary>
        /// Gets the short name of the day of week in german.
        /// </summary>
        /// <value>The short name of the day of week.</value>
        [XmlIgnore]
        public string DayOfWeekShortStringDE {
            get {
                // Same layout as the English table: two letters per day, starting at Sunday.
                const string dayOfWeekNames = "SoMoDiMiDoFrSa";
                if (_dayOfWeek != DayOfWeek.NotSetOrInvalid) {
                    return dayOfWeekNames.Substring((byte)_dayOfWeek * 2, 2);
                }
                else {
                    return "NV";
                }
            }
        }

        /// <summary>
        /// Gets or sets the punch date time.
        /// </summary>
        /// <value>The punch date time.</value>
        [DataMember(IsRequired = false)]
        public DateTime PunchDateTime {
            get {
                return _punchDateTime;
            }
            set {
                _punchDateTime = value;
            }
        }

        /// <summary>
        /// Gets a value indicating if the milliseconds part of the PunchDateTime property is valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if PunchDateTimeValidMs; otherwise, <c>false</c>.
        /// </value>
        [DataMember(IsRequired = false)]
        public bool PunchDateTimeValidMs {
            get;set;
        }

        /// <summary>
        /// Gets a byte array with the full backup data.
        /// </summary>
        /// <value>The raw value.</value>
        [DataMember(IsRequired = false)]
        public byte[] RawValue {
            get {
                return _rawValue;
            }
            set {
                _rawValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the SIAC record no.
        /// </summary>
        /// <value>
        /// The SIAC record no.
        /// </value>
        [DataMember(IsRequired = false)]
        public int SiacRecordNo {
            get; set;
        }

        /// <summary>
        /// Gets or sets the SIAC record count.
        /// </summary>
        /// <value>
        /// The SIAC record count.
        /// </value>
        [DataMember(IsRequired = false)]
        public int SiacRecordCount {
            get {
                return _siacRecordCount;
            }
            set {
                _siacRecordCount = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [SIAC is card full].
        /// </summary>
        /// <value>
        /// <c>true</c> if [SIAC is card full]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(IsRequired = false)]
        public bool SiacIsCardFull {
            get {
                return _siacIsCardFull;
            }
            set {
                _siacIsCardFull = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [SIAC is low battery].
        /// </summary>
        /// <value>
        /// <c>true</c> if [SIAC is low battery]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(IsRequired = false)]
        public bool SiacIsLowBattery {
            get {
                return _siacIsLowBattery;
            }
            set {
                _siacIsLowBattery = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [SIAC is gate mode].
        /// </summary>
        /// <value>
        /// <c>true</c> if [SIAC is gate mode]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(IsRequired = false)]
        public bool SiacIsGateMode {
            get; set;
        }

        /// <summary>
        /// Gets or sets the sr radio flags.
        /// </summary>
        /// <value>
        /// The sr radio flags.
        /// </value>
        [DataMember(IsRequired = false)]
        public AirPlusRadioMode SrRadioFlags {
            get; set;
        }

        /// <summary>
        /// Gets or sets the readout date time.
        /// </summary>
        /// <value>The readout date time.</value>
        [DataMember(IsRequired = false)]
        public DateTime ReadoutDateTime {
            get; set;
        }

        /// <summary>
        /// Gets or sets the station serial.
        /// </summary>
        /// <value>The station serial.</value>
        [DataMember(IsRequired = false)]
        public int StationSerial {
            get; set;
        }

        /// <summary>
        /// Gets or sets the SIAC voltage
        /// </summary>
        [DataMember(IsRequired = false)]
        public double SiacBatteryVoltage {
            get {
                return _siacBatteryVoltage;
            }
            set {
                _siacBatteryVoltage = value;
            }
        }

        /// <summary>
        /// Gets or sets the day of week.
        /// </summary>
        /// <value>The day of week.</value>
        [DataMember(IsRequired = false)]
        public DayOfWeek DayOfWeek {
            get {
                return _dayOfWeek;
            }
            set {
                _dayOfWeek = value;
            }
        }

        /// <summary>
        /// Gets or sets the source device.
        /// </summary>
        /// <value>The source device.</value>
        [DataMember(IsRequired = false)]
        public string SourceDevice {
            get; set;
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        [DataMember(IsRequired = false)]
        public StampSource Source {
            get {
                return _source;
            }
            set {
                _source = value;
            }
        }

        /// <summary>
        /// Gets or sets the operating mode.
        /// </summary>
        /// <value>The operating mode.</value>
        [DataMember(IsRequired = false)]
        public OperatingMode OperatingMode {
            get {
                return _operatingMode;
            }
            set {
                _operatingMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the code number.
        /// </summary>
        /// <value>The code number.</value>
        [DataMember(IsRequired = false)]
        public uint CodeNumber {
            get {
                return _codeNumber;
            }
            set {
                _codeNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the siid.
        /// </summary>
        /// <value>The siid.</value>
        [DataMember(IsRequired = false)]
        public string Siid {
            get {
                return _siid;
            }
            set {
                _siid = value;
            }
        }

        /// <summary>
        /// Returns the numeric representation of the siid. The string representation is stored in this.Siid
        /// </summary>
        /// <value>
        /// The siid value.
        /// </value>
        public uint SiidValue {
            get {
                uint result;
                // A null, non-numeric or too-large Siid gives 0, the same as a real 0.
                if (uint.TryParse(this.Siid, out result)) {
                    return result;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>The tag.</value>
        [DataMember(IsRequired = false)]
        public object Tag {
            get {
                return _tag;
            }
            set {
                _tag = value;
            }
        }

        /// <summary>
        /// Gets or sets the time SI.
        /// </summary>
        /// <value>The time SI.</value>
        [XmlIgnore]
        public GaldavioTime TimeSI {
            get {
                return _timeSi;
            }
            set {
                _timeSi = value;
            }
        }

        /// <summary>
        /// Gets or sets the memory pointer.
        /// </summary>
        /// <value>The memory pointer.</value>
        [DataMember(IsRequired = false)]
        public uint MemoryPointer {
            get {
                return _memoryPointer;
            }
            set {
                this._memoryPointer = value;
            }
        }

        /// <summary>
        /// Converts the specified value to <see cref="CardPunchData">CardPunchData</see> object.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static CardPunchData Parse(object value) {
            // Throws InvalidCastException when value is not a CardPunchData; null returns null.
            return (CardPunchData)value;
        }

        /// <summary>
        /// Tries to parse the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="result">The result.</param>
        /// <returns><code>true</code>, if operation was successful. Otherwise, <code>false</code>.</returns>
        public static bool TryParse(object value, out CardPunchData result) {
            result = null;
            try {
                // A null value casts without error, so this returns true with a null result.
                result = (CardPunchData)value;
            }
            catch (Exception) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            if (IsMissingOrEmpty) {
                return "<missing/empty>";
            }

            // By default milliseconds are shown; only punches from a radio or from backup are cut
            // to whole seconds, according to the mode and the card type.
            string punchDateTimeFormat = "HH:mm:ss.fff";
            switch (Source) {
                case StampSource.PunchingRadio:
                case StampSource.Backup:
                    switch (OperatingMode) {
                        case OperatingMode.Control:
                            if (!this.PunchDateTimeValidMs) {
                                punchDateTimeFormat = "HH:mm:ss";
                            }
                            break;
                        case OperatingMode.Start:
                        case OperatingMode.Finish:
                        case OperatingMode.BcStart:
                        case OperatingMode.BcFinish:
                            // Card5 start and finish times are always shown without milliseconds.
                            if (Helper.GetCardTypeFromSiid(this.Siid) == CardType.Card5 || !this.PunchDateTimeValidMs) {
                                punchDateTimeFormat = "HH:mm:ss";
                            }
                            break;
                        default:
                            // For other modes only TCard keeps milliseconds, whatever
                            // PunchDateTimeValidMs says.
                            if (Helper.GetCardTypeFromSiid(this.Siid) != CardType.TCard) {
                                punchDateTimeFormat = "HH:mm:ss";
                            }
                            break;
                    }
                    break;
            }

            // Placeholder {5} is used twice, first as the short date and then as the time, and the
            // fields are separated by ';'.
            return string.Format("{0};{1};{2};{3};{4};{5:d};{5:" + punchDateTimeFormat + "}",
                this.Siid, this.CodeNumber, this.OperatingMode, this.Source, this.DayOfWeek, this.PunchDateTime);
        }
    }
}
