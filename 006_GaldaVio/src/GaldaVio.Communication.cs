using System;
using System.Collections.Generic;
using System.Globalization;
using GaldaVio.Common;

namespace GaldaVio;

/// <summary>
///     <para>Provides the data from a punch card.</para>
/// </summary>
[Serializable]
[System.ComponentModel.DefaultProperty("PunchDateTime")]
[System.Runtime.Serialization.DataContract]
public class CardPunchData
{
    #region Methods
        /// <summary>
        /// Gets a 3 character string for the specified beacon timing mode.
        /// </summary>
        /// <param name="timingMode"></param>
        /// <returns></returns>
        /// <example>TIM</example>
        public static string Get3CharBeaconMode(BeaconTimingMode timingMode)
        {
            // Beacon modes other than automatic finish and punching, including Unknown, map to
            // "UKN".
            switch (timingMode)
            {
                case BeaconTimingMode.AutomaticFinishMode:
                    return "TIM";
                case BeaconTimingMode.PunchingMode:
                    return "PUN";
                default:
                    return "UKN";
            }
        }
        
        /// <summary>
        /// Gets a 3 character string for the specified stamp source.
        /// </summary>
        /// <param name="Source"></param>
        /// <example>ONL</example>
        public static string Get3CharStampSource(StampSource Source)
        {
            // Any source not listed below, including the enum default, is reported as "RDO", the
            // same code a readout operation mode gets.
            switch (Source)
            {
                case StampSource.Online:
                    return "ONL";
                case StampSource.Backup:
                    return "BCK";
                case StampSource.RadioReadout:
                    return "RRD";
                default:
                    return "RDO";
            }
        }
        /// <summary>
        /// Returns a 3 character string containing the operation mode.
        /// </summary>
        /// <param name="OperationMode"></param>
        /// <returns></returns>
        public static string Get3CharOperationMode(OperatingMode OperationMode)
        {
            // Every result is exactly three characters, so the control code is padded as " CN"
            // with a leading space. Beacon variants share the code of their plain counterpart.
            switch (OperationMode)
            {
                case OperatingMode.DControl:
                case OperatingMode.Control:
                case OperatingMode.BcDControl:
                case OperatingMode.BcControl:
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
        /// This is a plain cast, so a value of another type throws InvalidCastException.
        /// </summary>
        public static CardPunchData Parse(object value)
        {
            return (CardPunchData)value;
        }

        /// <summary>
        /// A null value casts without error, so it returns true with a null result. Only a value of
        /// another type gives false.
        /// </summary>
        public static bool TryParse(object value, out CardPunchData result)
        {
            result = null;

            try
            {
                result = (CardPunchData)value;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            // This matches only when time, code number, memory pointer and station time are all
            // unset. See IsMissingOrEmpty.
            if (IsMissingOrEmpty) return "<missing/empty>";

            var timeFormat = "HH:mm:ss.fff";
            // Milliseconds are dropped only for the default or backup source, and only when the
            // mode and card type say they are not meaningful. Other sources always print ".fff".
            if (Source == default(StampSource) || Source == StampSource.Backup)
            {
                switch (OperatingMode)
                {
                    case OperatingMode.Control:
                        if (!PunchDateTimeValidMs)
                            timeFormat = "HH:mm:ss";
                        break;
                    case OperatingMode.Start:
                    case OperatingMode.Finish:
                    case OperatingMode.StartWithTime:
                    case OperatingMode.FinishWithTime:
                        // Card5 punches on start or finish never show milliseconds, even if
                        // PunchDateTimeValidMs is set.
                        if (Common.Helper.GetCardTypeFromSiid(Siid) == CardType.Card5 || !PunchDateTimeValidMs)
                            timeFormat = "HH:mm:ss";
                        break;
                    default:
                        // For operation modes other than those above, only TCard punches keep
                        // milliseconds.
                        if (Common.Helper.GetCardTypeFromSiid(Siid) != CardType.TCard)
                            timeFormat = "HH:mm:ss";
                        break;
                }
            }

            // The output is semicolon separated: Siid;Code;Mode;Source;DayOfWeek;date;time.
            // Argument 5 is used twice, once as a short date and once with the chosen time format,
            // for example "...;Tuesday;<short date>;10:15:30.500".
            return string.Format("{0};{1};{2};{3};{4};{5:d};{5:" + timeFormat + "}",
                Siid, CodeNumber, OperatingMode, Source, DayOfWeek, PunchDateTime);
        }
        #endregion
        #region Fields
        private uint _codeNumber;
        private uint _memoryPointer;
        private string _siid = string.Empty;
        private OperatingMode _operatingMode = OperatingMode.Control;
        private DayOfWeek _dayOfWeek;
        private StampSource _source;
        private BeaconTimingMode _beaconTimingMode = BeaconTimingMode.Unknown;
        private GaldavioTime _timeSi = new GaldavioTime();
        private DateTime _punchDateTime;
        private byte[] _rawValue;
        private bool _siacIsCardFull;
        private bool _siacIsLowBattery;
        private int _siacRecordCount = 1;
        private double _siacBatteryVoltage = -1;
        private object _tag;
        #endregion
        #region Constructors
        /// <summary>
        ///     <para>Creates a new CardPunchData instance.</para>
        /// </summary>
        public CardPunchData()
        {
            // DateTime.MinValue together with a zero code, a zero pointer and an unset station
            // time is what IsMissingOrEmpty treats as empty.
            _punchDateTime = DateTime.MinValue;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;
        }

        /// <summary>
        /// Creates a new CardPunchData object, copying the data from another instance.
        /// </summary>
        /// <param name="itemToClone"></param>
        public CardPunchData(CardPunchData itemToClone)
        {
            BackupMemoryErrorCode = itemToClone.BackupMemoryErrorCode;
            BeaconTimingMode = itemToClone.BeaconTimingMode;
            CodeNumber = itemToClone.CodeNumber;
            DayOfWeek = itemToClone.DayOfWeek;
            Id = itemToClone.Id;
            MemoryPointer = itemToClone.MemoryPointer;
            OperatingMode = itemToClone.OperatingMode;
            PunchDateTime = itemToClone.PunchDateTime;
            PunchDateTimeValidMs = itemToClone.PunchDateTimeValidMs;
            // The array and Tag are assigned by reference, so the clone shares them with the
            // source object.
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
            // Station time is rebuilt from Value, so an unset source time gives INVALID_VALUE here
            // and stays unset in the clone.
            TimeSI = new GaldavioTime(itemToClone.TimeSI.Value);
        }

        /// <summary>
        ///     <para>Creates a new CardPunchData instance.</para>
        /// </summary>
        /// <param name="CodeNumber">The code number of the control station</param>
        /// <param name="operatingMode">The operating mode of the control stations</param>
        /// <param name="siid">The siid of the card</param>
        /// <param name="TimeSi">A GaldaVioTime-Value containing the punch time</param>
        public CardPunchData(uint CodeNumber, OperatingMode operatingMode, string siid, uint TimeSi)
        {
            _punchDateTime = DateTime.MinValue;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;
            _codeNumber = CodeNumber;
            _operatingMode = operatingMode;
            _siid = siid;
            _timeSi = new GaldavioTime(TimeSi);
            // The date is taken relative to the current day. It lands on the most recent day, in
            // the last seven days, that matches the stored weekday.
            _punchDateTime = _timeSi.ToDateTimeImpl();
            // The cast assumes this library's DayOfWeek numbers Sunday to Saturday as 0 to 6, like
            // System.DayOfWeek.
            _dayOfWeek = (DayOfWeek)((sbyte)_punchDateTime.DayOfWeek);
        }
        /// <summary>
        /// <para>Creates a new CardPunchData instance.</para>
        /// </summary>
        /// <param name="CodeNumber">The code number of the control station</param>
        /// <param name="operatingMode">The operating mode of the control stations</param>
        /// <param name="siid">The siid of the card</param>
        /// <param name="TimeSi">A GaldaVioTime-Value containing the punch time</param>
        /// <param name="EventEnd">The end time of the event. Only needed for older type 5 punch cards, otherwise use the previous constructor.</param>
        public CardPunchData(uint CodeNumber, OperatingMode operatingMode, string siid, uint TimeSi, DateTime EventEnd)
        {
            _punchDateTime = DateTime.MinValue;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;
            _codeNumber = CodeNumber;
            _operatingMode = operatingMode;
            _siid = siid;
            _timeSi = new GaldavioTime(TimeSi);
            // EventEnd is the base date, so the punch falls in the week that ends on the event's
            // end day.
            _punchDateTime = _timeSi.ToDateTimeImpl(EventEnd);
            _dayOfWeek = (DayOfWeek)((sbyte)_punchDateTime.DayOfWeek);
        }

        /// <summary>
        ///     <para>Creates a new CardPunchData instance.</para>
        /// </summary>
        /// <param name="CodeNumber">The code number of the control station</param>
        /// <param name="operatingMode">The operating mode of the control stations</param>
        /// <param name="siid">The siid of the card</param>
        /// <param name="PunchDateTime">A DateTime-Value containing the punch time</param>
        public CardPunchData(uint CodeNumber, OperatingMode operatingMode, string siid, DateTime PunchDateTime)
        {
            _codeNumber = CodeNumber;
            _operatingMode = operatingMode;
            _dayOfWeek = DayOfWeek.NotSetOrInvalid;
            _siid = siid;
            _punchDateTime = DateTime.MinValue;
            _punchDateTime = PunchDateTime;
            // Here the weekday comes from the given DateTime, which keeps it consistent with the
            // station time built on the next line.
            _dayOfWeek = (DayOfWeek)((sbyte)_punchDateTime.DayOfWeek);
            // Station time is derived after PunchDateTime is set, so both hold the same moment,
            // with milliseconds rounded to 1/256 s.
            _timeSi = GaldavioTime.FromDateTime(_punchDateTime);
        }
        #endregion
        #region Properties
        /// <summary>
        /// The database ID (if the value was loaded from a database)
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public int Id { get; set; }
        /// <summary>
        ///     <para>Provides the Timing-mode of a beacon station.</para>
        /// </summary>
        /// <remarks>
        /// <para>This value is only useful in beacon stations. For other station types you should always use BeaconTimingMode.Unknow.</para>
        /// </remarks>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public BeaconTimingMode BeaconTimingMode
        {
            get => _beaconTimingMode;
            set => _beaconTimingMode = value;
        }

        /// <summary>
        /// <para>Returns Get?()ErrorMessage</para>
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string BackupMemoryErrorCode { get; set; }

        /// <summary>
        ///     <para>In the RSSI transmission mode (Airplus or network) the station transmits the Rssi value(s).</para>
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string RssiInformation { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsMissingOrEmpty
        {
            get
            {
                // The non short-circuit & evaluates all four terms. The record is empty only when
                // every one of them is unset.
                return (PunchDateTime == DateTime.MinValue) & (CodeNumber == 0) & (MemoryPointer == 0) &
                       TimeSI.IsMissingOrEmpty;
            }
        }

        /// <summary>Short string for the day of week</summary>
        /// <returns>NA if day of the week is not available</returns>
        [System.Xml.Serialization.XmlIgnore]
        internal string DayOfWeekString
        {
            get
            {
                // Indexing DayNames needs a day value from 0 to 6. The culture decides the
                // language of the name.
                return _dayOfWeek != DayOfWeek.NotSetOrInvalid
                    ? CultureInfo.CurrentCulture.DateTimeFormat.DayNames[(sbyte)_dayOfWeek]
                    : "invalid";
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string DayOfWeekShortString => _dayOfWeek != DayOfWeek.NotSetOrInvalid ? DayOfWeekString.Substring(0, 2) : "NA";

        [System.Xml.Serialization.XmlIgnore]
        public string DayOfWeekShortStringEN => _dayOfWeek != DayOfWeek.NotSetOrInvalid
            ? "SuMoTuWeThFrSa".Substring((sbyte)_dayOfWeek * 2, 2)
            : "NA";

        [System.Xml.Serialization.XmlIgnore]
        public string DayOfWeekShortStringDE => _dayOfWeek != DayOfWeek.NotSetOrInvalid
            ? "SoMoDiMiDoFrSa".Substring((sbyte)_dayOfWeek * 2, 2)
            : "NV";

        /// <summary>Punchdatum &amp; Punchtime</summary>
        /// <returns>PunchDateTime-Value)</returns>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public DateTime PunchDateTime
        {
            get => _punchDateTime;
            set => _punchDateTime = value;
        }

        /// <summary>
        /// Set when the milliseconds are available as valid data.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool PunchDateTimeValidMs { get; set; }

        /// <summary>
        /// The raw value as read from the card. This could be useful when you need direct access to the data structures.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public byte[] RawValue
        {
            get => _rawValue;
            set => _rawValue = value;
        }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public int SiacRecordNo { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public int SiacRecordCount
        {
            // The default is 1, not 0.
            get => _siacRecordCount;
            set => _siacRecordCount = value;
        }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool SiacIsCardFull
        {
            get => _siacIsCardFull;
            set => _siacIsCardFull = value;
        }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool SiacIsLowBattery
        {
            get => _siacIsLowBattery;
            set => _siacIsLowBattery = value;
        }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool SiacIsGateMode { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public AirPlusRadioMode SrRadioFlags { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public DateTime ReadoutDateTime { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public int StationSerial { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public double SiacBatteryVoltage
        {
            // -1 means no voltage was reported.
            get => _siacBatteryVoltage;
            set => _siacBatteryVoltage = value;
        }

        /// <summary>Weekday of punching</summary>
        /// <returns>WeekDay-Value</returns>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public DayOfWeek DayOfWeek
        {
            get => _dayOfWeek;
            set => _dayOfWeek = value;
        }

        /// <summary>
        /// Used to set the source device for Network/AIRplus readout, so the readout clients know where the punch came from.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string SourceDevice { get; set; }

        /// <summary>The stamp source</summary>
        /// <returns>MemorySource-Value</returns>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public StampSource Source
        {
            get => _source;
            set => _source = value;
        }

        /// <summary>Operating mode at punch time</summary>
        /// <returns>Betriebsmode-Value</returns>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public OperatingMode OperatingMode
        {
            get => _operatingMode;
            set => _operatingMode = value;
        }

        /// <summary>The station code number for punching</summary>
        /// <returns>Codenumber-Value</returns>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public uint CodeNumber
        {
            get => _codeNumber;
            set => _codeNumber = value;
        }

        /// <summary>The SiId of punch card</summary>
        /// <returns>SiId</returns>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string Siid
        {
            get => _siid;
            set => _siid = value;
        }

        /// <summary>Like Siid but int (for internal use only)</summary>
        public uint SiidValue
        {
            get
            {
                // A Siid that is empty or not numeric, or too large for uint, gives 0.
                if (!uint.TryParse(Siid, out var ret))
                {
                    ret = 0;
                }

                return ret;
            }
        }

        /// <summary>
        /// An object that can be used to contain additional information about a punch
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public object Tag
        {
            get => _tag;
            set => _tag = value;
        }

        /// <summary>The punchtime of punch in GaldaVio-format</summary>
        /// <returns>TimeSI</returns>
        [System.Xml.Serialization.XmlIgnore]
        public GaldavioTime TimeSI
        {
            get => _timeSi;
            set => _timeSi = value;
        }

        /// <summary>
        /// The index of the punch in the punch card memory.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public uint MemoryPointer
        {
            get => _memoryPointer;
            set => _memoryPointer = value;
        }

        /// <summary>
        /// Gets the true punch date/time for this punch, using DateTime.Now as a base date.
        /// </summary>
        /// <returns>Returns the appropriate point date / time or empty Nullable if no punch date/time could be found.</returns>
        public DateTime? GetActualPunchDateTime()
        {
            // The result depends on the moment of the call, because the base date is the current
            // time.
            return GetActualPunchDateTime(DateTime.Now);
        }
        /// <summary>
        /// Gets the true punch date/time for this punch, using the specified base date.
        /// </summary>
        /// <param name="baseDateTime">Base date for calculations</param>
        /// <returns>Returns the appropriate point date / time of empty Nullable if no punch date/time could be found.</returns>
        public DateTime? GetActualPunchDateTime(DateTime baseDateTime)
        {
            return GetActualPunchDateTime(TimeSI, baseDateTime, Common.Helper.GetCardTypeFromSiid(Siid));
        }

        internal static DateTime? GetActualPunchDateTime(GaldavioTime timeSi, DateTime baseDateTime, CardType cardType)
        {
            if (timeSi == null) return null;
            // An unset station time gives null rather than a date.
            if (timeSi.IsMissingOrEmpty) return null;

            var ret = timeSi.ToDateTimeImpl(baseDateTime);
            if (cardType == CardType.Card5)
            {
                // Card5 is corrected further because its time can be off by a multiple of 12
                // hours.
                ret = FixCard5PunchDateTime(ret, baseDateTime);
            }

            return ret;
        }

        // Helper for fixing card 5 punch time, since that can be 12h off even with a known end time
        internal static DateTime FixCard5PunchDateTime(DateTime query, DateTime baseDateTime)
        {
            // This shifts the time in whole 12 hour steps so that it lands in the 12 hours up to
            // the base time. Base 22:00 and query 09:00 differ by 13 h, so floor(13/12)=1 and 12 h
            // are added, giving 21:00. Base 08:00 and query 09:00 the same day differ by -1 h, so
            // floor(-1/12)=-1 and 12 h are taken off, giving 21:00 the day before.
            var diff = 12.0 * Math.Floor((baseDateTime - query).TotalHours / 12.0);
            return query.AddHours(diff);
        }

        #endregion
}

/// <summary>
/// Two punches count as duplicates when card, code, mode and punch time all match. Source, pointer
/// and milliseconds flag are ignored.
/// </summary>
internal sealed class DistinctCardPunchDataComparer : IEqualityComparer<CardPunchData> {
    public bool Equals(CardPunchData x, CardPunchData y)
    {
        if (x == null && y == null) return true;
        if (x == null || y == null) return false;
        return x.Siid == y.Siid && x.CodeNumber == y.CodeNumber && x.OperatingMode == y.OperatingMode &&
               x.PunchDateTime == y.PunchDateTime;
    }

    /// <summary>
    /// The hash uses exactly the fields Equals compares, so equal punches always hash alike.
    /// </summary>
    public int GetHashCode(CardPunchData obj) => obj.Siid.GetHashCode() ^ obj.CodeNumber.GetHashCode() ^
                                                   obj.OperatingMode.GetHashCode() ^ obj.PunchDateTime.GetHashCode();
}
