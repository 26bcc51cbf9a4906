/*
 * Connects one input source (an SI device through a pair of communication instances, or a SOAP
 * downloader) to one output sink (a text file, a database or a SOAP uploader), and turns cards and
 * punches into semicolon-separated rows in five list layouts. Card reads and trigger punches
 * arrive as events from the input side. The trigger handlers number the records, bump the shared
 * counters, pass entries to the private backup-file event, write to the output sink, and then
 * raise the public read events. Device descriptors can be replaced only while the matching device
 * is not open, so the order is: assign InputDevice and OutputDevice, then open, then close. The
 * card handler reads _outputDevice directly, so an output descriptor has to be assigned before any
 * card arrives.
 */
using System;
using System.ComponentModel;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.Communication.UsbDevice;
using GaldaVio.Db;
using GaldaVio.SiCenter;

namespace GaldaVio
{
    /// <summary>
    /// Reader class for operation with Galdavio reader devices
    /// </summary>
    public sealed class Reader
    {
        #region Fields

        /// <summary>
        /// Written only through the InputDeviceState setter, which logs the change and raises
        /// InputDeviceStateChanged; _openSiComm reads this field directly to decide whether a
        /// previous connection must be closed first.
        /// </summary>
        private DeviceState _inputDeviceState = DeviceState.Closed;
        /// <summary>
        /// Written only through the OutputDeviceState setter; OpenOutputDevice refuses to run while
        /// this is Open, and CloseOutputDevice refuses unless it is Open.
        /// </summary>
        private DeviceState _outputDeviceState = DeviceState.Closed;

        /// <summary>
        /// The output descriptor. Its ReaderDeviceType selects the sink, ListFormat selects the row
        /// layout and file header, and FilePath is the text file that rows are appended to.
        /// </summary>
        private ReaderDeviceInfo    _outputDevice;
        /// <summary>
        /// The input descriptor. For the SOAP source, _soapDownloader_PunchRecordReceived writes
        /// the downloader's record offset back into it, so a later OpenInputDevice resumes from
        /// that offset.
        /// </summary>
        private ReaderDeviceInfo    _inputDevice;

        /// <summary>
        /// Written only as the first line of a newly created text file. Its ten columns line up
        /// with a SiReader punch row after _writePunchToOutputDevice prefixes the event id.
        /// </summary>
        private const string HDR_SI_READER              = "EventId;SI-Card;CN;Mode;Source;DayOfWeek;PunchDate;PunchTime;No;Cnt";
        /// <summary>
        /// Header for card rows built by _getCardDataAsString and for single punches built by
        /// _getPunchRecordAsCardReadoutString. The trailing "No. of records" column is followed in
        /// each card row by unquoted groups of three fields, one group per control punch.
        /// </summary>
        private const string HDR_SI_CONFIG_READOUT      = "No;Read on;SIID;Start no;Clear CN;Clear DOW;Clear time;Clear_r CN;Clear_r DOW;Clear_r time;Check CN;Check DOW;Check time;Start CN;Start DOW;Start time;Start_r CN;Start_r DOW;Start_r time;Finish CN;Finish DOW;Finish time;Finish_r CN;Finish_r DOW;Finish_r time;Class;First name;Last name;Club;Country;Email;Date of birth;Sex;Phone;Street;ZIP;City;Hardware version;Software version;Battery date;Battery voltage;Clear count;Character set;SEL_FEEDBACK;No. of records;";
        /// <summary>
        /// Its fourteen columns match, in order, the fields that the SiConfigControl branch of
        /// _getPunchDataAsString emits, from the running count through the gate flag.
        /// </summary>
        private const string HDR_SI_CONFIG_CONTROL      = "#;Read at;SIID;CN;DOW;Punch time;Mode;No;Count;Radio;Battery;Card;Timing mode;Gate;";

        /// <summary>
        /// Header for SiTiming card rows. It names five numbered punch groups, but a row carries
        /// one three-field group per control punch, so a card with more punches has more columns
        /// than the header names.
        /// </summary>
        private const string HDR_SI_TIMING              = "Stnr;SI-Karte;Gelesen um;Löschstempel;WTuCN;Prüfstempel;WTuCN;Startstempel;WTuCN;Zielstempel;WTuCN;Name;Vorname;Verein;Kategorie;Land;PP;Nr1;Stempel;WTuCN1;Nr2;Stempel;WTuCN2;Nr3;Stempel;WTuCN3;Nr4;Stempel;WTuCN4;Nr5;Stempel;WTuCN5;(und weitere)...";

        /// <summary>
        /// Header for SiReceive punch rows: a zero-padded code number, a constant 1, the SIID, a
        /// date and a time.
        /// </summary>
        private const string HDR_SI_RECEIVE = "  CN;No;SIID; PunchDate; PunchTime;";

        /// <summary>
        /// Always two entries once _initSiCommInstances has run. Only index 0 is opened, configured
        /// or queried by the methods here. Index 1 gets the same event handlers and is closed
        /// alongside index 0 in CloseInputDevice.
        /// </summary>
        private Communication.Communication [] _siComm;

        /// <summary>
        /// Replaced on every OpenOutputDevice call for a Database sink. The card path, the punch
        /// path and the touch-punch path all call it without a null check, so those paths depend on
        /// a successful database open.
        /// </summary>
        private DbClient                       _dbClient;

        /// <summary>
        /// Created by OpenInputDevice for the SOAP input type. Its punch records are routed into
        /// the same trigger-punch path as device punches.
        /// </summary>
        private SoapDownloader              _soapDownloader;
        /// <summary>
        /// Created by OpenOutputDevice for the SOAP output type. _writePunchToOutputDevice reaches
        /// it through a null-conditional call, so punches are dropped silently while it is null.
        /// </summary>
        private SoapUploader                _soapUploader;

        /// <summary>
        /// _addField puts this delimiter on both sides of every field and the separator after it,
        /// so a field value abc becomes "abc"; in the row.
        /// </summary>
        private const    string             FIELD_DELIMITER   = "\"";
        private const    string             FIELD_SEPARATOR   = ";";

        /// <summary>
        /// Backing value for SiDeviceUseSubSeconds. It is copied to the primary communication
        /// instance when the property is set and again on every _openSiComm.
        /// </summary>
        private          bool               _siDeviceUseSubSeconds  = true;
        /// <summary>
        /// Backing value for SiDeviceDetectCardOnly. _siComm_CardReadCompleted resets the primary
        /// instance to full reading without touching this field, so the field and the instance can
        /// disagree until the next set or open.
        /// </summary>
        private          bool               _siDeviceDetectCardOnly = false;
        /// <summary>
        /// Holds the most recently constructed Reader. Each constructor call overwrites it, and
        /// Instance creates one lazily when it is still null.
        /// </summary>
        private static Reader _instance;
        #endregion

        #region Private methods

        /// <summary>
        /// Converts a punch record to a Galdavio card readout string
        /// </summary>
        /// <param name="punchData">punch record</param>
        /// <returns>punch record as a Galdavio card readout string</returns>
        private static string _getPunchRecordAsCardReadoutString(CardPunchData punchData)
        {
            // A null punch yields an empty string rather than a row. Otherwise the code number,
            // day and time are written into the column group chosen by the operating mode: Clear,
            // Check, Start or Finish. The other groups stay empty, and a trailing flag marks every
            // other mode as a control punch. Example: a Control punch with code 45 at 09:12:03 and
            // no valid milliseconds leaves all mode groups empty and ends with 1;45;, then the day
            // string, then " 09:12:03;".
            if (punchData == null)
                return string.Empty;

            // A code number of 0 and a DayOfWeek of Ignore both render as empty fields. The time
            // always carries a leading space and shows milliseconds only when PunchDateTimeValidMs
            // is set, for example " 09:12:03.250" against " 09:12:03".
            string tOwner   = punchData.CodeNumber == 0 ? string.Empty : punchData.CodeNumber.ToString();
            string tDay     = punchData.DayOfWeek == DayOfWeek.Ignore ? string.Empty : punchData.DayOfWeekShortStringEN;
            string tTime    = string.Format(punchData.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", punchData.PunchDateTime);

            System.Text.StringBuilder strbRow = new System.Text.StringBuilder();

            strbRow.AppendFormat("{0};", punchData.Id);
            // The readout time is written with a fixed pattern, independent of the punch's
            // millisecond flag.
            strbRow.AppendFormat("{0:" + "yyyy-MM-dd HH:mm:ss}" + ";", punchData.ReadoutDateTime);
            strbRow.AppendFormat("{0};", punchData.Siid);
            // An empty field holds the start-number position, because a single punch carries no
            // personal data.
            strbRow.AppendFormat("{0};", string.Empty);

            strbRow.AppendFormat("{0};", punchData.OperatingMode == OperatingMode.Clear       ? tOwner : string.Empty);
            strbRow.AppendFormat("{0};", punchData.OperatingMode == OperatingMode.Clear       ? tDay : string.Empty);
            strbRow.AppendFormat("{0};", punchData.OperatingMode == OperatingMode.Clear       ? tTime : string.Empty);

            strbRow.AppendFormat("{0};", punchData.OperatingMode == OperatingMode.Check       ? tOwner : string.Empty);
            strbRow.AppendFormat("{0};", punchData.OperatingMode == OperatingMode.Check       ? tDay : string.Empty);
            strbRow.AppendFormat("{0};",   punchData.OperatingMode == OperatingMode.Check       ? tTime : string.Empty);

            strbRow.AppendFormat("{0};",  punchData.OperatingMode == OperatingMode.Start       ? tOwner : string.Empty);
            strbRow.AppendFormat("{0};",  punchData.OperatingMode == OperatingMode.Start       ? tDay : string.Empty);
            // The extra separators after the start time add empty fields, which push the finish
            // group and the later columns further right in the row.
            strbRow.AppendFormat("{0};;;;", punchData.OperatingMode == OperatingMode.Start       ? tTime : string.Empty);

            strbRow.AppendFormat("{0};",  punchData.OperatingMode == OperatingMode.Finish       ? tOwner : string.Empty);
            strbRow.AppendFormat("{0};",  punchData.OperatingMode == OperatingMode.Finish       ? tDay : string.Empty);
            // The long run of separators after the finish time leaves the personal-data and
            // device-metadata columns empty, because a lone punch has none of them.
            strbRow.AppendFormat("{0};;;;;;;;;;;;;;;;;;;;;;;", punchData.OperatingMode == OperatingMode.Finish       ? tTime : string.Empty);

            // Starts as true so that any operating mode the switch does not list, including ones
            // not named here, is treated as a control punch.
            bool isControl = true;

            switch (punchData.OperatingMode)
            {
                case OperatingMode.Clear:
                case OperatingMode.Check:
                case OperatingMode.Finish:
                case OperatingMode.Start:
                    isControl = false;
                    break;
            }

            // The flag is 0 for the four special modes and 1 otherwise. Only control punches
            // repeat the code, day and time after it, because their values were not placed in any
            // mode group above.
            strbRow.Append( isControl ? "1" + ";" : "0" + ";");
            if (isControl)
            {
                strbRow.AppendFormat("{0};{1};{2};", tOwner, tDay, tTime);
            }

            return strbRow.ToString();
        }

        /// <summary>
        /// Converts a punch record to a string in specified format
        /// </summary>
        /// <param name="punchData">punch record</param>
        /// <param name="format">output format</param>
        /// <returns>punch record as a string in specified format</returns>
        private string _getPunchDataAsString(CardPunchData cardPunchData, ListFormat format = ListFormat.SiConfigControl)
        {
            // Milliseconds are shown only when the punch says they are valid; the SiReader and
            // SiConfigControl layouts use this pattern. The SiReceive layout always prints
            // milliseconds, and the readout layouts choose their own pattern.
            string pat = (cardPunchData.PunchDateTimeValidMs ? "HH:mm:ss.fff" : "HH:mm:ss");

            switch (format)
            {
                // Both card-oriented formats share the single-punch readout layout. This is how
                // _writePunchToOutputDevice turns one punch into a row shaped like the
                // SiConfigReadout columns.
                case ListFormat.SiConfigReadout:
                case ListFormat.SiTiming:
                    return _getPunchRecordAsCardReadoutString(cardPunchData);

                // Row shape: SIID;CN;mode;source;numeric day;date; time;record no;record count.
                // The numeric day is always written, but the date only when the day is not Ignore.
                // The row has no trailing separator, because the text-file writer appends one.
                // Example: SIID 500123, code 31, day value 2, 10:15:02 gives 500123;31; followed
                // by the three-letter mode and source, then ;2; and the date with a leading space.
                case ListFormat.SiReader:
                    return
                        cardPunchData.Siid + ";" + 
                        (cardPunchData.CodeNumber == 0 ? string.Empty : cardPunchData.CodeNumber.ToString(CultureInfo.InvariantCulture)) + ";" + 
                        CardPunchData.Get3CharOperationMode(cardPunchData.OperatingMode) + ";" + 
                        CardPunchData.Get3CharStampSource(cardPunchData.Source) + ";" +
                        string.Format("{0};{1};", (int) cardPunchData.DayOfWeek, (cardPunchData.DayOfWeek == DayOfWeek.Ignore ? string.Empty : cardPunchData.PunchDateTime.ToString(" yyyy-MM-dd"))) +
                        string.Format(" {0};{1};{2}", cardPunchData.PunchDateTime.ToString(pat), cardPunchData.SiacRecordNo, cardPunchData.SiacRecordCount);

                // The first column is the reader's current PunchRecordCount rather than a value
                // stored on the punch. Callers get a running number because
                // _writePunchToOutputDevice copies the same counter into punch Id just before
                // formatting.
                case ListFormat.SiConfigControl:
                    return
                        string.Format("{0};{1:yyyy-MM-dd HH:mm:ss};{2};", PunchRecordCount, cardPunchData.ReadoutDateTime, cardPunchData.Siid) +
                        (cardPunchData.CodeNumber == 0 ? string.Empty : cardPunchData.CodeNumber.ToString()) + ";" +
                        (cardPunchData.DayOfWeek == DayOfWeek.Ignore ? string.Empty : cardPunchData.DayOfWeekShortStringEN) + ";" +
                        cardPunchData.PunchDateTime.ToString(pat) + ";" +
                        (cardPunchData.OperatingMode == OperatingMode.SrdOnly ? string.Empty : cardPunchData.OperatingMode.ToString()) + ";" +
                        string.Format("{0};{1};", cardPunchData.SiacRecordNo, cardPunchData.SiacRecordCount) +
                        ((int) cardPunchData.OperatingMode < 16 || cardPunchData.OperatingMode == OperatingMode.SrdOnly ? string.Empty : cardPunchData.SrRadioFlags.ToString()) + ";" +
                        ((int) cardPunchData.OperatingMode < 16 || cardPunchData.OperatingMode == OperatingMode.SrdOnly ? string.Empty : cardPunchData.SiacIsLowBattery ? "Warning" : "Ok") + ";" +
                        ((int) cardPunchData.OperatingMode < 16 || cardPunchData.OperatingMode == OperatingMode.SrdOnly ? string.Empty : cardPunchData.SiacIsCardFull ? "Full" : "Ok") + ";" +
                        ((int) cardPunchData.OperatingMode < 16 || cardPunchData.OperatingMode == OperatingMode.SrdOnly ? string.Empty : cardPunchData.BeaconTimingMode.ToString()) + ";" +
                        ((int) cardPunchData.OperatingMode < 16 || cardPunchData.OperatingMode == OperatingMode.SrdOnly ? string.Empty : cardPunchData.SiacIsGateMode ? "Yes" : "No") + ";";

                // A code number of 0 becomes an empty string, which PadLeft turns into 0000, and
                // code 31 becomes 0031. The date column is today's local date when the row is
                // formatted, while the time column comes from the punch and always shows
                // milliseconds.
                case ListFormat.SiReceive:
                    return
                        (cardPunchData.CodeNumber == 0 ? string.Empty : cardPunchData.CodeNumber.ToString(CultureInfo.InvariantCulture)).PadLeft(4, '0') + ";1;" +
                        cardPunchData.Siid + ";" +
                        string.Format(" {0:yyyy-MM-dd};", DateTime.Today) +
                        string.Format(" {0:HH:mm:ss.fff}", cardPunchData.PunchDateTime);
                    
                default:
                    return ToString();
            }
        }

        /// <summary>
        /// The builder is passed by ref so that a null builder can be replaced by a new one the
        /// caller then keeps. A null fieldContent is formatted as nothing, so missing personal data
        /// becomes an empty quoted field "".
        /// </summary>
        private static void _addField(ref System.Text.StringBuilder logText, string fieldContent)
        {
            if (logText == null)
                logText = new System.Text.StringBuilder();

            logText.AppendFormat("{0}{2}{0}{1}", FIELD_DELIMITER, FIELD_SEPARATOR, fieldContent);
        }

        /// <summary>
        /// Converts SI card data to a string in specified format
        /// </summary>
        /// <param name="item">SI card data</param>
        /// <param name="format">output format</param>
        /// <returns>SI card data as a string in specified format</returns>
        private string _getCardDataAsString(GaldavioCard item, ListFormat format = ListFormat.SiConfigReadout)
        {
            // These device-metadata strings stay empty unless the SiConfigReadout branch below
            // recognises the card type, which keeps the same column count for every card.
            string tHardware = string.Empty;
            string tSoftware = string.Empty;
            string tBatt = string.Empty;
            string tBattLevel = string.Empty;
            string tClrCnt = string.Empty;
            string tCharacterSet = string.Empty;
            string tFeedback = string.Empty;

            System.Text.StringBuilder punchList;

            switch (format)
            {
                // The readout time column uses the local clock at formatting time, not the card's
                // ReadoutDateTime. Each of the four special punches becomes either the fixed
                // literal marker with an empty column, or HH:mm:ss followed by the German short
                // day, a # and the code number.
                case ListFormat.SiTiming:
                {
                    string tDateString = DateTime.Now.ToString("HH:mm:ss");

                    punchList = new System.Text.StringBuilder();
                    punchList.AppendFormat("{0};{1};{2};", item.PersonalData.StartNo, item.Siid, tDateString);

                    if (item.ClearPunch.IsMissingOrEmpty)
                        punchList.AppendFormat(  "{0};{1};", "fehlt!  ", string.Empty);
                    else
                        punchList.AppendFormat(  "{0:HH:mm:ss};{1}#{2};", item.ClearPunch.PunchDateTime, item.ClearPunch.DayOfWeekShortStringDE, item.ClearPunch.CodeNumber);

                    if (item.CheckPunch.IsMissingOrEmpty)
                        punchList.AppendFormat(  "{0};{1};", "fehlt!  ", string.Empty);
                    else
                        punchList.AppendFormat(  "{0:HH:mm:ss};{1}#{2};", item.CheckPunch.PunchDateTime, item.CheckPunch.DayOfWeekShortStringDE, item.CheckPunch.CodeNumber);

                    if (item.StartPunch.IsMissingOrEmpty)
                        punchList.AppendFormat(  "{0};{1};", "fehlt!  ", string.Empty);
                    else
                        punchList.AppendFormat(  "{0:HH:mm:ss};{1}#{2};", item.StartPunch.PunchDateTime, item.StartPunch.DayOfWeekShortStringDE, item.StartPunch.CodeNumber);

                    if (item.FinishPunch.IsMissingOrEmpty)
                        punchList.AppendFormat(  "{0};{1};", "fehlt!  ", string.Empty);
                    else
                        punchList.AppendFormat(  "{0:HH:mm:ss};{1}#{2};", item.FinishPunch.PunchDateTime, item.FinishPunch.DayOfWeekShortStringDE, item.FinishPunch.CodeNumber);                  

                    // The empty fourth argument fills the column between club and country. Unlike
                    // the readout layout, PersonalData is dereferenced directly here.
                    punchList.AppendFormat(      "{0};{1};{2};{3};{4};", item.PersonalData.LastName, item.PersonalData.FirstName, item.PersonalData.Club, string.Empty, item.PersonalData.Country);

                    // The control count comes before the groups, so a consumer can tell how many
                    // three-field groups follow.
                    punchList.AppendFormat(      "{0};", item.ControlPunchList.Count);

                    foreach (var punch in item.ControlPunchList)
                    {
                        // Argument 0 is used twice, so each group reads code;time;day#code. For
                        // example, code 45 at 09:12:03 gives 45;09:12:03;, then the day string,
                        // then #45;.
                        punchList.AppendFormat(  "{0};{1:HH:mm:ss};{2}#{0};", punch.CodeNumber, punch.PunchDateTime, punch.DayOfWeekShortStringDE);
                    }

                    return punchList.ToString();
                }

                case ListFormat.SiConfigReadout:
                {
                    // Every special punch and its reserve become three strings: code, day and
                    // time. All three are empty when the punch is missing, a code of 0 and a day
                    // of Ignore are blanked on their own, and the time keeps the leading space and
                    // the millisecond rule used for single punches.
                    string tConfigCard5_Id          = item.ClearPunch.IsMissingOrEmpty || item.ClearPunch.CodeNumber == 0
                        ? string.Empty
                        : item.ClearPunch.CodeNumber.ToString();
                    string tConfigCard5DayOfWeek    = item.ClearPunch.IsMissingOrEmpty || item.ClearPunch.DayOfWeek == DayOfWeek.Ignore 
                        ? string.Empty 
                        : item.ClearPunch.DayOfWeekShortStringEN;
                    string tConfigCard5Time         = item.ClearPunch.IsMissingOrEmpty 
                        ? string.Empty 
                        : string.Format(item.ClearPunch.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", item.ClearPunch.PunchDateTime);

                    string tConfigCard5r_Id         = item.ClearPunchReserve.IsMissingOrEmpty || item.ClearPunchReserve.CodeNumber == 0
                        ? string.Empty
                        : item.ClearPunchReserve.CodeNumber.ToString();
                    string tConfigCard5rDayOfWeek   = item.ClearPunchReserve.IsMissingOrEmpty || item.ClearPunchReserve.DayOfWeek == DayOfWeek.Ignore
                        ? string.Empty
                        : item.ClearPunchReserve.DayOfWeekShortStringEN;
                    string tConfigCard5rTime        = item.ClearPunchReserve.IsMissingOrEmpty 
                        ? string.Empty 
                        : string.Format(item.ClearPunchReserve.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", item.ClearPunchReserve.PunchDateTime);

                    string tConfigCard6_Id          = item.CheckPunch.IsMissingOrEmpty || item.CheckPunch.CodeNumber == 0
                        ? string.Empty
                        : item.CheckPunch.CodeNumber.ToString();
                    string tConfigCard6DayOfWeek    = item.CheckPunch.IsMissingOrEmpty || item.CheckPunch.DayOfWeek == DayOfWeek.Ignore
                        ? string.Empty
                        : item.CheckPunch.DayOfWeekShortStringEN;
                    string tConfigCard6Time         = item.CheckPunch.IsMissingOrEmpty 
                        ? string.Empty 
                        : string.Format(item.CheckPunch.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", item.CheckPunch.PunchDateTime);

                    string tConfigStart_Id          = item.StartPunch.IsMissingOrEmpty || item.StartPunch.CodeNumber == 0
                        ? string.Empty
                        : item.StartPunch.CodeNumber.ToString();
                    string tConfigStartDayOfWeek    = item.StartPunch.IsMissingOrEmpty || item.StartPunch.DayOfWeek == DayOfWeek.Ignore
                        ? string.Empty
                        : item.StartPunch.DayOfWeekShortStringEN;
                    string tConfigStartTime         = item.StartPunch.IsMissingOrEmpty 
                        ? string.Empty 
                        : string.Format(item.StartPunch.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", item.StartPunch.PunchDateTime);

                    string tConfigFinish_Id         = item.FinishPunch.IsMissingOrEmpty || item.FinishPunch.CodeNumber == 0
                        ? string.Empty
                        : item.FinishPunch.CodeNumber.ToString();
                    string tConfigFinishDayOfWeek   = item.FinishPunch.IsMissingOrEmpty || item.FinishPunch.DayOfWeek == DayOfWeek.Ignore
                        ? string.Empty
                        : item.FinishPunch.DayOfWeekShortStringEN;
                    string tConfigFinishTime        = item.FinishPunch.IsMissingOrEmpty 
                        ? string.Empty 
                        : string.Format(item.FinishPunch.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", item.FinishPunch.PunchDateTime);

                    string tConfigStartReserve_Id       = item.StartPunchReserve.IsMissingOrEmpty || item.StartPunchReserve.CodeNumber == 0
                        ? string.Empty
                        : item.StartPunchReserve.CodeNumber.ToString();
                    string tConfigStartReserveDayOfWeek = item.StartPunchReserve.IsMissingOrEmpty || item.StartPunchReserve.DayOfWeek == DayOfWeek.Ignore
                        ? string.Empty
                        : item.StartPunchReserve.DayOfWeekShortStringEN;
                    string tConfigStartReserveTime      = item.StartPunchReserve.IsMissingOrEmpty 
                        ? string.Empty 
                        : string.Format(item.StartPunchReserve.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", item.StartPunchReserve.PunchDateTime);

                    string tConfigFinishReserve_Id       = item.FinishPunchReserve.IsMissingOrEmpty || item.FinishPunchReserve.CodeNumber == 0
                        ? string.Empty
                        : item.FinishPunchReserve.CodeNumber.ToString();
                    string tConfigFinishReserveDayOfWeek = item.FinishPunchReserve.IsMissingOrEmpty || item.FinishPunchReserve.DayOfWeek == DayOfWeek.Ignore
                        ? string.Empty
                        : item.FinishPunchReserve.DayOfWeekShortStringEN;
                    string tConfigFinishReserveTime      = item.FinishPunchReserve.IsMissingOrEmpty 
                        ? string.Empty 
                        : string.Format(item.FinishPunchReserve.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", item.FinishPunchReserve.PunchDateTime);

                    // Only the three listed card types fill the hardware, software, battery,
                    // clear-count, character-set and feedback columns. Every other card type
                    // leaves the empty strings from the top of the method.
                    switch (item.CardType)
                    {
                        case CardType.pCard_6:
                        case CardType.pCard_6p:
                        case CardType.pCard_9:
                        {

                            tBatt = string.Empty;
                            tBattLevel = string.Empty;
                            tClrCnt = string.Empty;
                            tCharacterSet = string.Empty;
                            tFeedback = string.Empty;

                            // The null-conditional accesses mean a missing version object still
                            // renders as a single "." instead of throwing.
                            tHardware = $"{item.HardwareVersion?.Major}.{item.HardwareVersion?.Minor}";
                            tSoftware = $"{item.SoftwareVersion?.Major}.{item.SoftwareVersion?.Minor}";
                            // A battery date on or before 2000-01-01 counts as unset and gives an
                            // empty field; otherwise it uses the current culture's short date. A
                            // voltage of 1.0 or less is blanked, and 3.0 becomes "3.00", with the
                            // culture's decimal separator.
                            tBatt = item.BatteryDate <= new DateTime(2000, 1, 1) ? string.Empty : item.BatteryDate.ToShortDateString();
                            tBattLevel = item.BatteryVoltage <= 1.0 ? string.Empty : string.Format("{0:0.00}", item.BatteryVoltage);
                            tClrCnt = item.ClearCounter.ToString();
                            tCharacterSet = item.CharacterSet.ToString();


                            // The feedback selection bytes are compared against four byte patterns
                            // held by the communication class, and the first match gives its word.
                            // An unmatched array is written as hyphen-separated hex, so the bytes
                            // 0x01, 0x02 become "01-02".
                            if (item.FeedbackSel == null)
                            {
                                tFeedback = string.Empty;
                            }
                            else if (Common.Helper.ArraysEqual(item.FeedbackSel, Communication.Communication.FeedbackShortSiac))
                            {
                                tFeedback = "short";
                            }
                            else if (Common.Helper.ArraysEqual(item.FeedbackSel, Communication.Communication.FeedbackLongSiac))
                            {
                                tFeedback = "long";
                            }
                            else if (Common.Helper.ArraysEqual(item.FeedbackSel, Communication.Communication.FeedbackDefaultSiac))
                            {
                                tFeedback = "default";
                            }
                            else if (Common.Helper.ArraysEqual(item.FeedbackSel, Communication.Communication.FeedbackBlinkOnlySiac))
                            {
                                tFeedback = "blink";
                            }
                            else
                            {
                                tFeedback = BitConverter.ToString(item.FeedbackSel);
                            }

                            break;
                        }

                    }

                    punchList = new System.Text.StringBuilder();
                    
                    // Each control punch adds one unquoted three-field group. A code below 1 is
                    // blanked, and a DayOfWeek of Ignore blanks the day.
                    for (int i = 0; i < item.ControlPunchList.Count; i++)
                    {
                        string tId = item.ControlPunchList[i].CodeNumber >= 1 ? item.ControlPunchList[i].CodeNumber.ToString() : string.Empty;
                        string tDayOfWeek = item.ControlPunchList[i].DayOfWeek == DayOfWeek.Ignore ? string.Empty : item.ControlPunchList[i].DayOfWeekShortStringEN;

                        // For tCard control punches, the station serial is appended to the code in
                        // parentheses when it is non-zero. The day is replaced by the abbreviated
                        // day name with the short date in parentheses, both taken from the punch
                        // time.
                        if (item.CardType == CardType.tCard && item.ControlPunchList[i].OperatingMode == OperatingMode.Control) // ControlData of T8/9/10/11
                        {
                            if (item.ControlPunchList[i].StationSerial != 0)
                            {
                                tId += $" ({item.ControlPunchList[i].StationSerial})";
                            }

                            tDayOfWeek = $"{item.ControlPunchList[i].PunchDateTime:ddd} ({item.ControlPunchList[i].PunchDateTime.ToShortDateString()})";
                        }

                        string tTime = item.ControlPunchList[i].IsMissingOrEmpty ? string.Empty : string.Format(item.ControlPunchList[i].PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", item.ControlPunchList[i].PunchDateTime);

                        // On pCard_8 cards, groups from index 30 onward keep their code and day
                        // but get an empty time.
                        if (item.CardType == CardType.pCard_8 && i >= 30)
                        {
                            tTime = string.Empty;
                        }

                        punchList.AppendFormat("{0}{3}{1}{3}{2}{3}", tId, tDayOfWeek, tTime, FIELD_SEPARATOR);
                    }
                    
                    // The fields are added in exactly the column order of HDR_SI_CONFIG_READOUT,
                    // from the running card number through the feedback selection, so adding or
                    // moving a field means changing that header in step.
                    System.Text.StringBuilder csvFields = new System.Text.StringBuilder();

                    _addField(ref csvFields, item.Id.ToString());
                    _addField(ref csvFields, item.ReadoutDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    _addField(ref csvFields, item.Siid);
                    // PersonalData is reached through null-conditionals throughout this branch, so
                    // a card without personal data still produces every column, filled with empty
                    // quoted fields.
                    _addField(ref csvFields, item.PersonalData?.StartNo);

                    _addField(ref csvFields, tConfigCard5_Id);
                    _addField(ref csvFields, tConfigCard5DayOfWeek);
                    _addField(ref csvFields, tConfigCard5Time);
                    _addField(ref csvFields, tConfigCard5r_Id);
                    _addField(ref csvFields, tConfigCard5rDayOfWeek);
                    _addField(ref csvFields, tConfigCard5rTime);
                    _addField(ref csvFields, tConfigCard6_Id);
                    _addField(ref csvFields, tConfigCard6DayOfWeek);
                    _addField(ref csvFields, tConfigCard6Time);
                    _addField(ref csvFields, tConfigStart_Id);
                    _addField(ref csvFields, tConfigStartDayOfWeek);
                    _addField(ref csvFields, tConfigStartTime);
                    _addField(ref csvFields, tConfigStartReserve_Id);
                    _addField(ref csvFields, tConfigStartReserveDayOfWeek);
                    _addField(ref csvFields, tConfigStartReserveTime);
                    _addField(ref csvFields, tConfigFinish_Id);
                    _addField(ref csvFields, tConfigFinishDayOfWeek);
                    _addField(ref csvFields, tConfigFinishTime);
                    _addField(ref csvFields, tConfigFinishReserve_Id);
                    _addField(ref csvFields, tConfigFinishReserveDayOfWeek);
                    _addField(ref csvFields, tConfigFinishReserveTime);

                    _addField(ref csvFields, item.PersonalData?.Class);
                    _addField(ref csvFields, item.PersonalData?.FirstName);
                    _addField(ref csvFields, item.PersonalData?.LastName);
                    _addField(ref csvFields, item.PersonalData?.Club);
                    _addField(ref csvFields, item.PersonalData?.Country);
                    _addField(ref csvFields, item.PersonalData?.Email);
                    _addField(ref csvFields, item.PersonalData?.DateOfBirth);
                    _addField(ref csvFields, item.PersonalData?.Sex);
                    _addField(ref csvFields, item.PersonalData?.Phone);
                    _addField(ref csvFields, item.PersonalData?.Street);
                    _addField(ref csvFields, item.PersonalData?.ZipCode);
                    _addField(ref csvFields, item.PersonalData?.City);

                    _addField(ref csvFields, tHardware);
                    _addField(ref csvFields, tSoftware);
                    _addField(ref csvFields, tBatt);
                    _addField(ref csvFields, tBattLevel);
                    _addField(ref csvFields, tClrCnt);
                    _addField(ref csvFields, tCharacterSet);
                    _addField(ref csvFields, tFeedback);

                    // The control-punch pointer fills the "No. of records" column, and the
                    // unquoted punch groups follow it directly.
                    _addField(ref csvFields, item.ControlPunchPointer.ToString());
                    csvFields.Append(punchList);

                    return csvFields.ToString();
                }
                // The per-punch formats produce one line per present punch, each ended by
                // AppendLine, in the order clear, check, start reserve, start, the present control
                // punches, finish reserve, finish.
                case ListFormat.SiReader:
                case ListFormat.SiConfigControl:
                case ListFormat.SiReceive:
                    punchList = new System.Text.StringBuilder();

                    if (!item.ClearPunch.IsMissingOrEmpty)          punchList.AppendLine(_getPunchDataAsString(item.ClearPunch, format));
                    if (!item.CheckPunch.IsMissingOrEmpty)          punchList.AppendLine(_getPunchDataAsString(item.CheckPunch, format));
                    if (!item.StartPunchReserve.IsMissingOrEmpty)   punchList.AppendLine(_getPunchDataAsString(item.StartPunchReserve, format));
                    if (!item.StartPunch.IsMissingOrEmpty)          punchList.AppendLine(_getPunchDataAsString(item.StartPunch, format));

                    foreach (CardPunchData punchData in item.ControlPunchList)
                        if (!punchData.IsMissingOrEmpty)            punchList.AppendLine(_getPunchDataAsString(punchData, format));

                    if (!item.FinishPunchReserve.IsMissingOrEmpty)  punchList.AppendLine(_getPunchDataAsString(item.FinishPunchReserve, format));
                    if (!item.FinishPunch.IsMissingOrEmpty)         punchList.AppendLine(_getPunchDataAsString(item.FinishPunch, format));
                    return punchList.ToString();

                default:
                    return ToString();
            }
        }

        /// <summary>
        /// Routed to the sender-taking overload of OnLogEvent, so communication log lines can also
        /// reach the daily log file when WriteLogFile is set.
        /// </summary>
        private void _siComm_LogOutput(object sender, FileLoggerEventArgs e)
        {
            OnLogEvent(sender, e);
        }

        //--------------------------------------------------------------------------

        private void _appendTextToFile(string filePath, string text)
        {
            // Before appending, the target directory is created if needed, and a failure there
            // raises ErrorOccured and skips the write. A header line for the output ListFormat is
            // prepended only when the output device's file does not exist yet, so it appears once,
            // at the top of the file.
            string tDirectory = Path.GetDirectoryName(filePath);

            if (Directory.Exists(tDirectory) == false)
            {
                try
                {
                    Directory.CreateDirectory(tDirectory);
                }
                catch (Exception e)
                {
                    OnLogEvent("Failed to create backup directory.", LogLevel.LogEntryFatalError);
                    OnLogEvent(e.ToString(), LogLevel.LogEntryFatalError);

                    OnErrorOccured(this, new FileLoggerEventArgs("Failed to create destination directory.", e));
                    return;
                }
            }

            // The existence check uses the output descriptor's FilePath, so the header decision
            // follows the configured output file.
            if (File.Exists(_outputDevice.FilePath) == false)
            {
                try
                {
                    switch (_outputDevice.ListFormat)
                    {
                        case ListFormat.SiReader:
                            text = HDR_SI_READER + Environment.NewLine + text;
                            break;
                        case ListFormat.SiConfigReadout:
                            text = HDR_SI_CONFIG_READOUT + Environment.NewLine + text;
                            break;
                        case ListFormat.SiConfigControl:
                            text = HDR_SI_CONFIG_CONTROL + Environment.NewLine + text;
                            break;
                        case ListFormat.SiTiming:
                            text = HDR_SI_TIMING + Environment.NewLine + text;
                            break;
                        case ListFormat.SiReceive:
                            text = HDR_SI_RECEIVE + Environment.NewLine + text;
                            break;
                    }
                }
                catch (Exception e)
                {
                    OnLogEvent("Failed to write backup file.", LogLevel.LogEntryFatalError);
                    OnLogEvent(e.ToString(), LogLevel.LogEntryFatalError);

                    OnErrorOccured("Failed to open output text file.", e);
                    return;
                }
            }

            try
            {
                // AppendAllText creates the file when it is absent and writes with
                // TextFileEncoding. Any I/O failure is reported through both the log and
                // ErrorOccured, and is not rethrown.
                File.AppendAllText(filePath, text, TextFileEncoding);
            }
            catch (Exception e)
            {
                OnLogEvent("Failed to write backup file.", LogLevel.LogEntryFatalError);
                OnLogEvent(e.ToString(), LogLevel.LogEntryFatalError);

                OnErrorOccured(this, new FileLoggerEventArgs("Failed to write target text file.", e));
            }
        }
        
        //--------------------------------------------------------------------------

        private void _writeCardToTextFile(GaldavioCard card)
        {
            // won't be read if output device is not set to type text file
            if (_outputDevice.ReaderDeviceType != ReaderDeviceType.Textfile)
                return;

            // The whole card becomes one row in the output device's ListFormat; the caller routes
            // only the SiConfigReadout and SiTiming formats here.
            string cardDataString = _getCardDataAsString(card, _outputDevice.ListFormat);

            // create logger msg string
            OnLogEvent($"{OutputDevice.DeviceType} OUT: {cardDataString}", LogLevel.LogEntryVerbose);

            // This backup entry holds the row in the output format and is written only when
            // WriteBackupFile is set. It is tagged with the primary device's serial number, or
            // with an empty source when there is no primary instance.
            if (WriteBackupFile)    OnWriteToBackupFile(new FileLoggerEventArgs(cardDataString, LogLevel.LogFileOnly, _siComm[0] != null ? _siComm[0].Device.SerialNumber : string.Empty));

            // The count is the row's character count, not its encoded byte count, and it leaves
            // out the newline.
            OutputBytes += (ulong)cardDataString.Length;

            try
            {
                // append new file row to end of text file
                _appendTextToFile(_outputDevice.FilePath, cardDataString + Environment.NewLine);
            }
            catch (Exception e)
            {
                OnErrorOccured("Failed to save to output text file.", e);
            }
        }

        //--------------------------------------------------------------------------

        private void _writePunchToOutputDevice(CardPunchData punchData, DateTime readoutDateTime)
        {
            // A null punch is skipped entirely, with no counter change and no log entry.
            if (punchData == null)
                return;

            // The punch takes the current PunchRecordCount as its Id. On the trigger path the
            // counter has just been incremented, so the fifth accepted punch gets Id 5. On the
            // card path the counter does not change, so every punch of a card gets the same value.
            punchData.Id = PunchRecordCount;

            // data source content for backup file
            string dataSourceContent = $"({CurrentEventId}): {_getPunchDataAsString(punchData, ListFormat.SiConfigControl)}";

            OnLogEvent($"{OutputDevice.ReaderDeviceType} OUT: {dataSourceContent}", LogLevel.LogEntryVerbose);

            // write to backup file
            if (WriteBackupFile)    OnWriteToBackupFile(new FileLoggerEventArgs(dataSourceContent, LogLevel.LogFileOnly, punchData.SourceDevice));

            // won't be read if device is not open
            if (OutputDeviceIsOpen == false)
                return;

            // OutputBytes grows by the length of the backup text, not by the length of what the
            // sink actually receives.
            OutputBytes += (ulong) dataSourceContent.Length;

            switch (OutputDevice.ReaderDeviceType)
            {
                case ReaderDeviceType.Textfile:
                    // Only the SiReader layout gets the event id prefixed, which fills the EventId
                    // column of its header. The trailing separator and newline are added here for
                    // every layout.
                    dataSourceContent = _outputDevice.ListFormat == ListFormat.SiReader ? $"{CurrentEventId};{_getPunchDataAsString(punchData, _outputDevice.ListFormat)}" : _getPunchDataAsString(punchData, _outputDevice.ListFormat);
                    _appendTextToFile(_outputDevice.FilePath, $"{dataSourceContent};{Environment.NewLine}");
                    break;

                case ReaderDeviceType.Database:

                    long recordInsertCount;
                    // The database client receives the event id, the punch and the readout time of
                    // the whole read.
                    _dbClient.Insert_Stamp(CurrentEventId, punchData, readoutDateTime, out recordInsertCount);
                    break;
                
                case ReaderDeviceType.SiLiveSoapService:
                    // The uploader is given a one-element punch array through its OnlineStampRead
                    // method.
                    _soapUploader?.OnlineStampRead(this, new GaldavioDataEventArgs(new[] { punchData }, readoutDateTime, string.Empty));
                    break;

                // None and Plugin sinks accept the punch without writing it anywhere, but the byte
                // count has already grown.
                case ReaderDeviceType.None:
                case ReaderDeviceType.Plugin:
                    break;
            }
        }

        //--------------------------------------------------------------------------

        private void _writeBackupFileEx(string fileName, FileLoggerEventArgs e)
        {
            // Writes one line per entry in the shape "yyyy-MM-dd HH:mm:ss.ffff #      ALL #
            // message". "ALL" padded to eight characters has five leading spaces. Failures use the
            // string overload of OnLogEvent, which does not write to a file, so an error here
            // cannot lead back into this method.
            string tDirectory = Path.GetDirectoryName(fileName);

            if (Directory.Exists(tDirectory) == false)
            {
                try
                {
                    Directory.CreateDirectory(tDirectory);
                }
                catch (Exception exception)
                {
                    OnLogEvent("Failed to create backup directory.", LogLevel.LogEntryFatalError);
                    OnLogEvent(exception.ToString(), LogLevel.LogEntryFatalError);
                    return;
                }
            }

            try
            {
                File.AppendAllText(fileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff}", DateTime.Now) + " # " + "ALL".PadLeft(8) + " # " + e.Message + Environment.NewLine);
            }
            catch (Exception exception)
            {
                OnLogEvent("Failed to write backup file.", LogLevel.LogEntryFatalError);
                OnLogEvent(exception.ToString(), LogLevel.LogEntryFatalError);
            }
        }
        //--------------------------------------------------------------------------

        private void _reader_WriteToBackupFile(object sender, FileLoggerEventArgs e)
        {
            // Every OnWriteToBackupFile call ends here, because the constructor subscribes this
            // handler to the private event. An empty BackupFileName turns off all backup output,
            // including card readouts that are not gated by WriteBackupFile.
            if (string.IsNullOrEmpty(BackupFileName))
            {
                return;
            }

            string tDirectory = Path.GetDirectoryName(BackupFileName);
            // The event source is added to the file name. BackupFileName C:\bk\backup.txt with
            // source 500123 gives backup_500123.txt, and a null source gives backup_unknown.txt.
            string tName = string.Format("{0}_{1}", Path.GetFileNameWithoutExtension(BackupFileName), e.Source ?? "unknown") + Path.GetExtension(BackupFileName);

            // Characters that are not allowed in file names, for example the colon in a source
            // string, are replaced with spaces, so each device keeps one valid file.
            tName = Path.GetInvalidFileNameChars().Aggregate(tName, (current, cInvalid) => current.Replace(cInvalid, ' '));

            // A BackupFileName with no directory part yields an empty directory, and the entry is
            // then dropped without any message.
            if (string.IsNullOrEmpty(tDirectory) || string.IsNullOrEmpty(tName))
                return;

            _writeBackupFileEx(Path.Combine(tDirectory, tName), e);
        }

        //--------------------------------------------------------------------------

        private void _databaseClient_ConnectionError(object sender, DbConnectionErrorEventArgs e)
        {
            // Database failures reach subscribers as ErrorOccured with the client's exception
            // attached.
            OnErrorOccured("A database action failed.", e.Exception);
        }

        private void _databaseClient_LogEvent(object sender, FileLoggerEventArgs e)
        {
            // Database log entries are re-raised through the string overload, so they never reach
            // the daily log file.
            OnLogEvent(e.Message, e.Level);
        }

        private void _databaseClient_RadioReadoutCardIncomplete(object sender, GaldavioDataEventArgs e)
        {
            // The database client's radio-readout and integrity events are passed on with their
            // original sender unchanged.
            OnRadioReadoutCardIncomplete(sender, e);
        }

        private void _databaseClient_RadioReadoutCardCompleted(object sender, GaldavioDataEventArgs e)
        {
            OnRadioReadoutCardCompleted(sender, e);
        }

        private void _databaseClient_DatabaseIntegrityFailure(object sender, DatabaseIntegrityFailureEventArgs e)
        {
            OnDatabaseIntegrityFailure(sender, e);
        }

        /// <summary>
        /// Maps a numeric SOAP service result to fixed text. Codes 9, 11, 12, 13 and any value not
        /// listed fall through to the unknown-error text.
        /// </summary>
        public static string GetSiLiveSoapErrorDescription(int value)
        {
            switch (value)
            {
                case 0:
                    return "ERROR_SUCCESS: No error, successful.";
                case 1:
                    return "ERROR_INVALID_SETTINGS: One or more of the given settings or filter parameters are invalid.";
                case 2:
                    return "ERROR_INVALID_PARAMETER: One of the given parameters is invalid.";
                case 3:
                    return "ERROR_INVALID_FILTERS: The given combination of filter parameters is not allowed.";
                case 4:
                    return "ERROR_INVALID_EVENTID: The given event id is not valid or existing.";
                case 5:
                    return "ERROR_EMPTY_REPLY: The result count response of the server was 0, this should not happen."; // result count response shouldn't be 0
                case 6:
                    return "ERROR_OFFSET_OUT_OF_RANGE: Offset is larger than the count of items available.";
                case 7:
                    return "ERROR_INVALID_RETURN_VALUE: The return value is of no expected type or value";
                case 8:
                    return "ERROR_COUNT_OUT_OF_RANGE: Count is larger than the maximum possible value of 1000.";
                case 10:
                    return "ERROR_NOT_ENOUGH_RIGHTS: No read/write rights for this event.";
                case 14:
                    return "ERROR_INVALID_CARDID: The given card id has a invalid format.";
                case 15:
                    return "RROR_INVALID_CONTROL_CODE: The given control code has a invalid format.";
                case 16:
                    return "ERROR_INVALID_STAMP_TYPE: The given stamp type has a invalid format.";
                case 17:
                    return "ERROR_INVALID_READOUT_DATETIME: The given readout date time has a invalid format.";
                case 18:
                    return "ERROR_INVALID_PUNCH_DATETIME: The given punch date time has a invalid format.";
                case 19:
                    return "ERROR_DUPLICATE_PUNCH: The given punch is present in database.";
                default:
                    return "ERROR_UNKNOWN: Unknown error.";
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The public events carry device, read, log and error notifications. Every one is raised
        /// through a null-conditional invoke, so having no subscribers is harmless.
        /// </summary>
        public event ReaderSiLiveSoapQueryCompleteEventHandler        SiLiveSoapQueryComplete;
        public event ReaderDeviceChangedEventHandler                  InputDeviceChanged;
        public event ReaderDeviceChangedEventHandler                  OutputDeviceChanged;
        public event ReaderDeviceStateChangedEventHandler             InputDeviceStateChanged;
        public event ReaderDeviceStateChangedEventHandler             OutputDeviceStateChanged;
        public event FileLoggerEventHandler                           ErrorOccured;
        public event FileLoggerEventHandler                           LogEvent;
        public event DataReadCompletedEventHandler                    SiCardReadCompleted;
        public event ProgressChangedEventHandler                      SiCardReadProgressChanged;
        public event SiCardEventHandler                               SiCardIn;
        public event DataReadCompletedEventHandler                    OnlineStampRead;
        public event DeviceConfigurationReadEventHandler              DeviceConfigurationRead;
        public event DatabaseIntegrityFailureEventHandler             DatabaseIntegrityFailure;

        public event DataReadCompletedEventHandler RadioReadoutCardCompleted;
        public event DataReadCompletedEventHandler RadioReadoutCardIncomplete;


        /// <summary>
        /// Private, and subscribed only by the constructor to _reader_WriteToBackupFile. It
        /// separates building backup entries from the file-naming rules.
        /// </summary>
        private event FileLoggerEventHandler                          WriteToBackupFile;

        private void OnSiCardIn(SiCardEventArgs e)
        {
            SiCardIn?.Invoke(this, e);
        }

        private void OnSiCardReadProgressChanged(ProgressChangedEventArgs e)
        {
            SiCardReadProgressChanged?.Invoke(this, e);
        }
        
        private void OnSiLiveSoapQueryComplete(object sender, ReaderSiLiveSoapQueryCompleteEventArgs e)
        {
            SiLiveSoapQueryComplete?.Invoke(sender, e);
        }

        private void OnDatabaseIntegrityFailure(object sender, DatabaseIntegrityFailureEventArgs e)
        {
            DatabaseIntegrityFailure?.Invoke(sender, e);
        }

        private void OnDeviceConfigurationRead(StationConfigurationEventArgs e)
        {
            DeviceConfigurationRead?.Invoke(this, e);
        }

        /// <summary>
        /// The event id is formatted with the invariant culture, so subscribers get the same digits
        /// on every system locale.
        /// </summary>
        private void OnCardRead(GaldavioCard card, DateTime readoutDateTime)
        {
            SiCardReadCompleted?.Invoke(this, new GaldavioDataEventArgs(card, readoutDateTime, CurrentEventId.ToString(CultureInfo.InvariantCulture)));
        }

        private void OnOnlineStampRead(CardPunchData[] punchData, DateTime readoutDateTime)
        {
            OnlineStampRead?.Invoke(this, new GaldavioDataEventArgs(punchData, readoutDateTime, CurrentEventId.ToString(CultureInfo.InvariantCulture)));
        }

        internal void OnLogEvent(object sender, FileLoggerEventArgs e)
        {
            // Only this overload writes the daily log file; the string overload below only raises
            // LogEvent. The file is LogPath combined with the local date plus
            // _GaldaVio.Reader.log. LogPath must be set while WriteLogFile is true, because
            // Path.Combine throws on null.
            if (WriteLogFile)
            {
                string tName = Path.Combine(LogPath, string.Format("{0:yyyy-MM-dd}_GaldaVio.Reader.log", DateTime.Now));
                _writeBackupFileEx(tName, e);
            }
            LogEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// This overload passes a null sender and never writes the daily log file, so callers
        /// inside file-writing code can report errors without recursion.
        /// </summary>
        internal void OnLogEvent(string text, LogLevel level)
        {
            LogEvent?.Invoke(null, new FileLoggerEventArgs(text, level));
        }
               
        private void OnErrorOccured(object sender, FileLoggerEventArgs e)
        {
            ErrorOccured?.Invoke(sender, e);
        }

        /// <summary>
        /// Errors raised through this overload always use the reader as sender, while the other
        /// overload passes on whatever sender it receives, including strings.
        /// </summary>
        private void OnErrorOccured(string description, Exception e)
        {
            ErrorOccured?.Invoke(this, new FileLoggerEventArgs(description, e));
        }

        private void OnInputDeviceChanged(object sender, ReaderDeviceInfo oldDevice, ReaderDeviceInfo newDevice)
        {
            InputDeviceChanged?.Invoke(sender, new ReaderDeviceChangedEventArgs(oldDevice, newDevice));
        }

        private void OnOutputDeviceChanged(object sender, ReaderDeviceInfo oldDevice, ReaderDeviceInfo newDevice)
        {
            OutputDeviceChanged?.Invoke(sender, new ReaderDeviceChangedEventArgs(oldDevice, newDevice));
        }

        private void OnInputDeviceStateChanged(object sender, ReaderDeviceInfo currentDevice, DeviceState oldState, DeviceState newState)
        {
            InputDeviceStateChanged?.Invoke(sender, new ReaderDeviceStateChangedEventArgs(currentDevice, oldState, newState));
        }

        private void OnOutputDeviceStateChanged(object sender, ReaderDeviceInfo currentDevice, DeviceState oldState, DeviceState newState)
        {
            OutputDeviceStateChanged?.Invoke(sender, new ReaderDeviceStateChangedEventArgs(currentDevice, oldState, newState));
        }

        private void OnWriteToBackupFile(FileLoggerEventArgs e)
        {
            WriteToBackupFile?.Invoke(this, e);
        }

        private void OnRadioReadoutCardCompleted(object sender, GaldavioDataEventArgs e)
        {
            RadioReadoutCardCompleted?.Invoke(sender, e);
        }

        private void OnRadioReadoutCardIncomplete(object sender, GaldavioDataEventArgs e)
        {
            RadioReadoutCardIncomplete?.Invoke(sender, e);
        }

        #endregion

        #region Open / Close device methods

        public bool OpenInputDevice()
        {
            // A null or None input throws instead of returning false.
            if (InputDevice == null || InputDevice.ReaderDeviceType == ReaderDeviceType.None)
                throw new IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");

            // For an SI device, system data is requested from the primary instance only when the
            // connection opened. The state becomes OpenWaiting inside _openSiComm, and becomes
            // Open later through the device-state handler.
            switch (InputDevice.ReaderDeviceType)
            {
                case ReaderDeviceType.SiDevice:
                    if (_openSiComm())
                    {
                        _siComm[0].GetSystemData();
                    }
                    break;

                // A previous downloader is unhooked before it is replaced, so its late events
                // cannot reach the reader twice. The new one starts from the offset stored in the
                // input descriptor.
                case ReaderDeviceType.SiLiveSoapService:

                    if (_soapDownloader != null)
                    {
                        _soapDownloader.PunchRecordReceived -= _soapDownloader_PunchRecordReceived;
                        _soapDownloader.LogEvent            -= _soapDownloader_LogEvent;
                        _soapDownloader.ErrorOccured        -= _soapDownloader_ErrorOccured;
                        _soapDownloader.SiLiveSoapQueryComplete -= _soapDownloader_SiLiveSoapQueryComplete;
                    }

                    _soapDownloader = new SoapDownloader(InputDevice.SiLiveSoapApiKey, InputDevice.SiLiveSoapEventId, InputDevice.SiLiveSoapUrl, InputDevice.SiLiveSoapFilterStartDate, InputDevice.SiLiveSoapFilterEndDate, InputDevice.SiLiveSoapFilterCn)
                    {
                        RecordOffset = InputDevice.SiLiveSoapOffset
                    };
                    _soapDownloader.PunchRecordReceived += _soapDownloader_PunchRecordReceived;
                    _soapDownloader.LogEvent            += _soapDownloader_LogEvent;
                    _soapDownloader.ErrorOccured        += _soapDownloader_ErrorOccured;
                    _soapDownloader.SiLiveSoapQueryComplete += _soapDownloader_SiLiveSoapQueryComplete;

                    // If Start throws, the error is raised and false is returned with the input
                    // state unchanged.
                    try
                    {
                        _soapDownloader.Start();
                    }
                    catch (Exception e)
                    {
                        OnErrorOccured("Failed to open output database connection.", e);
                        return false;
                    }

                    // The SOAP source goes straight to Open, because no device handshake follows.
                    InputDeviceState = DeviceState.Open;
                    break;

                // Types other than SiDevice and SiLiveSoapService throw instead of returning
                // false.
                default:
                    throw new ArgumentOutOfRangeException("One or more of the properties for this instance are invalid. - ReaderDeviceType");
            }

            return true;
        }

        private void _soapDownloader_SiLiveSoapQueryComplete(object sender, ReaderSiLiveSoapQueryCompleteEventArgs e)
        {
            OnSiLiveSoapQueryComplete(sender, e);
        }

        private void _soapDownloader_ErrorOccured(object sender, FileLoggerEventArgs e)
        {
            OnErrorOccured(sender, e);
        }

        private void _soapDownloader_LogEvent(object sender, FileLoggerEventArgs e)
        {
            OnLogEvent(sender, e);
        }

        private void _soapDownloader_PunchRecordReceived(object sender, GaldavioDataEventArgs e)
        {
            // The downloader's current offset is copied into the input descriptor before the punch
            // is handled, so a reopen resumes after the last received record. The punch then
            // follows the same path as a device trigger punch.
            _inputDevice.SiLiveSoapOffset = _soapDownloader.RecordOffset;
            _siComm_TriggerPunchReceived(sender, e);
        }

        public bool OpenOutputDevice()
        {
            // A missing descriptor or an already open device throws; only an open that completes
            // returns true and sets the state.
            if (_outputDevice == null)
                throw new IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");

            if (_outputDeviceState == DeviceState.Open)
                throw new InvalidOperationException("The specified device is already open.");

            OnLogEvent("Output device opening: " + _outputDevice, LogLevel.LogEntryVerbose);

            switch (_outputDevice.ReaderDeviceType)
            {
                // A text file needs nothing to be opened: it is created with its header on the
                // first write, so this branch only logs the encoding.
                case ReaderDeviceType.Textfile:
                    OnLogEvent("Output text file encoding is set to " + TextFileEncoding, LogLevel.LogEntryVerbose);

                    break;

                case ReaderDeviceType.Database:

                    // The previous client's handlers are removed before the client is replaced, so
                    // events from an abandoned connection stop reaching the reader.
                    if (_dbClient != null)
                    {
                        _dbClient.ConnectionError               -= _databaseClient_ConnectionError;
                        _dbClient.LogEvent                      -= _databaseClient_LogEvent;
                        _dbClient.DatabaseIntegrityFailure      -= _databaseClient_DatabaseIntegrityFailure;

                        _dbClient.RadioReadoutCardCompleted     -= _databaseClient_RadioReadoutCardCompleted;
                        _dbClient.RadioReadoutCardIncomplete    -= _databaseClient_RadioReadoutCardIncomplete;
                    }

                    // Create new database client and set some options
                    _dbClient = new DbClient(OutputDevice.DatabaseType, OutputDevice.Hostname, OutputDevice.Port, OutputDevice.UserName, OutputDevice.Password, OutputDevice.SchemaName)
                    {
                        CheckIntegrity          = true,
                        CustomConnectionString  = DatabaseCustomConnectionString,
                    };

                    _dbClient.ConnectionError           += _databaseClient_ConnectionError;
                    _dbClient.LogEvent                  += _databaseClient_LogEvent;
                    _dbClient.DatabaseIntegrityFailure  += _databaseClient_DatabaseIntegrityFailure;

                    _dbClient.RadioReadoutCardCompleted += _databaseClient_RadioReadoutCardCompleted;
                    _dbClient.RadioReadoutCardIncomplete+= _databaseClient_RadioReadoutCardIncomplete;

                    try
                    {
                        // A false result from Connect returns false without raising ErrorOccured
                        // and leaves the output state Closed; only an exception is reported.
                        if (_dbClient.Connect() == false)
                            return false;
                    }
                    catch (Exception e)
                    {
                        OnErrorOccured("Failed to open output database connection.", e);
                        return false;
                    }
                    break;

                case ReaderDeviceType.SiLiveSoapService:
                    
                    // Same replace-and-rehook pattern as the database client, for the SOAP
                    // uploader.
                    if (_soapUploader != null)
                    {
                        _soapUploader.LogEvent      -= _soapUploader_LogEvent;
                        _soapUploader.ErrorOccured  -= _soapUploader_ErrorOccured;
                    }

                    _soapUploader = new SoapUploader(OutputDevice.SiLiveSoapApiKey, OutputDevice.SiLiveSoapEventId, OutputDevice.SiLiveSoapUrl);
                    _soapUploader.LogEvent      += _soapUploader_LogEvent;
                    _soapUploader.ErrorOccured  += _soapUploader_ErrorOccured;

                    try
                    {
                        _soapUploader.Start();
                    }
                    catch (Exception e)
                    {
                        OnErrorOccured("Failed to open output database connection.", e);
                        return false;
                    }
                    break;
                // Types not listed throw. None and Plugin are accepted and marked Open without any
                // resource.
                default:
                    throw new IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");

                case ReaderDeviceType.None:
                    break;
                case ReaderDeviceType.Plugin:
                    break;
            }

            OnLogEvent("Output device opened: " + _outputDevice, LogLevel.LogEntryMessage);
            // The Open state is reached only after the branch for the sink type finished without
            // returning false.
            OutputDeviceState = DeviceState.Open;

            return true;
        }

        private void _soapUploader_ErrorOccured(object sender, FileLoggerEventArgs e)
        {
            OnErrorOccured(sender, e);
        }

        private void _soapUploader_LogEvent(object sender, FileLoggerEventArgs e)
        {
            OnLogEvent(sender, e);
        }

        public void ResetItemCounter(bool resetPunchCounter, bool resetCardCounter)
        {
            // The two counters are reset independently; OutputBytes is never reset here.
            if (resetPunchCounter)
                PunchRecordCount = 0;

            if (resetCardCounter)
                CardReadCount = 0;
        }

        public bool CloseDevices(bool suppressErrorMessages = false)
        {
            // The non-short-circuit & makes the output device close even when closing the input
            // returns false. The result is true only when both succeed. An exception from
            // CloseInputDevice still stops CloseOutputDevice from running.
            return CloseInputDevice(suppressErrorMessages) & CloseOutputDevice(suppressErrorMessages);
        }

        public bool CloseInputDevice(bool suppressErrorMessages = false)
        {
            // The log entry is raised before the null check, so a null descriptor still produces a
            // "closing" message.
            OnLogEvent("Input device closing: " + InputDevice, LogLevel.LogEntryMessage);

            if (InputDevice == null)
            {
                if (!suppressErrorMessages)
                    throw new IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");
                
                return false;
            }

            // For an SI device, both communication instances are closed, but only when they exist
            // and report open.
            switch (InputDevice.ReaderDeviceType)
            {
                case ReaderDeviceType.SiDevice:
                    if (_siComm != null)
                    {
                        if (_siComm[0] != null && _siComm[0].IsOpen)
                        {
                            _siComm[0].Close();
                        }
                        if (_siComm[1] != null && _siComm[1].IsOpen)
                        {
                            _siComm[1].Close();
                        }
                    }
                    break;

                // The downloader's handlers are removed before Stop, so nothing it raises while
                // stopping reaches the reader.
                case ReaderDeviceType.SiLiveSoapService:
                    if (_soapDownloader != null)
                    {
                        _soapDownloader.PunchRecordReceived       -= _soapDownloader_PunchRecordReceived;
                        _soapDownloader.LogEvent                  -= _soapDownloader_LogEvent;
                        _soapDownloader.ErrorOccured              -= _soapDownloader_ErrorOccured;
                        _soapDownloader.SiLiveSoapQueryComplete   -= _soapDownloader_SiLiveSoapQueryComplete;
                    }
                    _soapDownloader?.Stop();
                    break;

                // Every other type, None included, throws even when suppressErrorMessages is true;
                // that flag covers only the null-descriptor case.
                default:
                    throw new ArgumentOutOfRangeException("One or more of the properties for this instance are invalid. - ReaderDeviceType");
            }

            // The state is set to Closed unconditionally, whatever the state was before.
            InputDeviceState = DeviceState.Closed;

            OnLogEvent("Input device closed: " + InputDevice, LogLevel.LogEntryMessage);
            return true;
        }

        public bool CloseOutputDevice(bool suppressErrorMessages = false)
        {
            if (_outputDevice == null)
            {
                if (!suppressErrorMessages)
                    throw new IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");
                
                return false;
            }

            // Closing an output that is not Open is an error, unless messages are suppressed, in
            // which case false is returned.
            if (_outputDeviceState != DeviceState.Open)
            {
                if (!suppressErrorMessages)
                    throw new InvalidOperationException("The specified device is not open.");
                
                return false;
            }

            OnLogEvent("Output device closing: " + _outputDevice, LogLevel.LogEntryMessage);
            // The state changes to Closed and its event fires before the database or uploader is
            // shut down, so subscribers see Closed while the sink is still being released.
            OutputDeviceState = DeviceState.Closed;

            switch (_outputDevice.ReaderDeviceType)
            {
                case ReaderDeviceType.Database:
                    // The database client is disconnected only if it exists and reports a
                    // connection; a text-file sink has nothing to release.
                    if (_dbClient?.IsConnected == true)
                        _dbClient.Disconnect();
                    break;

                case ReaderDeviceType.SiLiveSoapService:
                    if (_soapUploader != null)
                    {
                        _soapUploader.LogEvent      -= _soapUploader_LogEvent;
                        _soapUploader.ErrorOccured  -= _soapUploader_ErrorOccured;
                    }
                    _soapUploader?.Stop();
                    break;
            }

            OnLogEvent("Output device closed: " + _outputDevice, LogLevel.LogEntryMessage);

            return true;
        }

        #endregion
        
        #region Input / Output configuration properties

        /// <summary>
        /// Get or set text file encoding
        /// </summary>
        public Encoding         TextFileEncoding            { get; set; }

        /// <summary>
        /// Gates the backup entries written for text-file card rows, for single punches and for
        /// touch punches. The per-card readout backup in _siComm_CardReadCompletedThread is not
        /// gated by it.
        /// </summary>
        public bool             WriteBackupFile             { get; set; }

        /// <summary>
        /// When true, every log entry raised through the sender-taking OnLogEvent overload is also
        /// appended to a dated file under LogPath.
        /// </summary>
        public bool             WriteLogFile                { get; set; }

        /// <summary>
        /// Used as the parenthesised prefix of backup entries, as the SiReader EventId column, in
        /// every database insert and as the event-id string in the read events.
        /// </summary>
        public ulong            CurrentEventId              { get; set; }

        /// <summary>
        /// A full path whose directory and extension are reused for one backup file per source
        /// device. Leaving it empty turns backups off.
        /// </summary>
        public string           BackupFileName              { get; set; }

        public string           LogPath                     { get; set; }

        public string           DatabaseCustomConnectionString { get; set; }

        /// <summary>
        /// Incremented once for each trigger punch that is accepted, not for punches read from a
        /// card, and copied into each punch's Id as it is written out.
        /// </summary>
        public int              PunchRecordCount            { get; private set; }

        /// <summary>
        /// Incremented once per card before the card is numbered, so the third card read gets Id 3.
        /// </summary>
        public int              CardReadCount               { get; private set; }

        /// <summary>
        /// Grows by character counts from the text-file card path and from every punch written
        /// while the output is open.
        /// </summary>
        public ulong            OutputBytes                 { get; private set; }

        #endregion 
        
        #region Input Device Properties

        public ReaderDeviceInfo InputDevice
        {
            get { return _inputDevice; }

            // Replacing the descriptor is refused only when InputDeviceIsOpen is true.
            // InputDeviceChanged fires with a null sender on every assignment, even when the value
            // is the same.
            set
            {
                if (InputDeviceIsOpen)
                    throw new InvalidOperationException("The specified device is open.");

                ReaderDeviceInfo oldValue = InputDevice;

                _inputDevice = value;

                OnInputDeviceChanged(null, oldValue, _inputDevice);
            }
        }

        public DeviceState InputDeviceState
        {
            get { return _inputDeviceState; }

            // Every change is logged at verbose level and raised with the reader as sender, even
            // when the new state equals the old one.
            private set
            {
                DeviceState oldValue = _inputDeviceState;

                _inputDeviceState = value;

                OnLogEvent($"Device state changed from {oldValue} to {value}", LogLevel.LogEntryVerbose);

                OnInputDeviceStateChanged(this, InputDevice, oldValue, _inputDeviceState);
            }
        }

        public bool InputDeviceIsOpen
        {
            get
            {
                if (InputDevice == null)
                    return false;

                // Only the Open state counts, so OpenWaiting and Transfering report false and the
                // descriptor can still be replaced in those states.
                return _inputDeviceState == DeviceState.Open;
            }
        }
        #endregion

        #region Output Device Properties

        public ReaderDeviceInfo OutputDevice
        {
            get { return _outputDevice; }

            // The same rule as InputDevice: the descriptor can be replaced only while the output
            // is not Open, and OutputDeviceChanged fires with a null sender.
            set
            {
                if (OutputDeviceIsOpen) throw new InvalidOperationException("The specified device is open.");

                ReaderDeviceInfo oldValue = OutputDevice;

                _outputDevice = value;

                OnOutputDeviceChanged(null, oldValue, _outputDevice);
            }
        }

        public DeviceState OutputDeviceState
        {
            get
            {
                return _outputDeviceState;
            }

            // Unlike the input state, no log entry is written, and the event is raised with a null
            // sender.
            private set
            {
                DeviceState oldValue = _outputDeviceState;

                _outputDeviceState = value;
                OnOutputDeviceStateChanged(null, _outputDevice, oldValue, _outputDeviceState);
            }
        }

        public bool OutputDeviceIsOpen
        {
            get
            {
                // A missing descriptor reports not open, whatever the stored state.
                if (_outputDevice == null)
                    return false;

                return _outputDeviceState == DeviceState.Open;
            }
        }
        #endregion

        #region Galdavio communication Properties

        /// <summary>
        /// Enables or disables to get sub-second times from a SI-Device
        /// </summary>
        public bool SiDeviceUseSubSeconds
        {
            // Setting it takes effect immediately on an existing primary instance and is applied
            // again on every _openSiComm.
            get
            {
                return _siDeviceUseSubSeconds;
            }

            set
            {
                _siDeviceUseSubSeconds = value;

                // only the primary galdavio communication instance is able to pass this option through
                if (_siComm?[0] != null)
                    _siComm[0].AllowCardReadSubSeconds = value;
            }
        }

        /// <summary>
        /// Enables or disables the card detection only read mode of a SI-Device
        /// </summary>
        public bool SiDeviceDetectCardOnly
        {
            // Switches the primary instance between CardDetect and Full reading.
            // _siComm_CardReadCompleted puts the instance back to Full after each completed read.
            get
            {
                return _siDeviceDetectCardOnly;
            }
            set
            {
                _siDeviceDetectCardOnly = value;

                // only the primary galdavio communication instance is able to pass this option through
                if (_siComm?[0] != null)
                    _siComm[0].CardsReadMode = value ? CardsReadMode.CardDetect : CardsReadMode.Full;
            }
        }

        #endregion
        
        #region Galdavio communication trigger methods

        private void _siComm_CardReadCompleted(object sender, GaldavioDataEventArgs e)
        {
            // A completion without cards is logged as fatal and not forwarded: no counter change,
            // no output and no SiCardReadCompleted.
            if (e.HasCards == false)
            {
                OnLogEvent("Could not read the card, forwarding failed.", LogLevel.LogEntryFatalError);
                return;
            }

            // The primary instance returns to full card reading after every successful read,
            // whatever SiDeviceDetectCardOnly holds.
            _siComm[0].CardsReadMode = CardsReadMode.Full;
            _siComm_CardReadCompletedThread(e);
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. For each card it first renumbers every punch,
        /// then writes a backup entry, then sends the card either as a whole or punch by punch to
        /// the output, and finally raises SiCardReadCompleted.
        /// </summary>
        private void _siComm_CardReadCompletedThread(GaldavioDataEventArgs e)
        {
            foreach (GaldavioCard card in e.Cards)
            {
                // recalculate siac stamp number

                int siacRecordTotalCount = card.ControlPunchList.Count;

                if (!card.ClearPunchReserve.IsMissingOrEmpty)       siacRecordTotalCount++;
                if (!card.ClearPunch.IsMissingOrEmpty)              siacRecordTotalCount++;
                if (!card.CheckPunch.IsMissingOrEmpty)              siacRecordTotalCount++;
                if (!card.StartPunch.IsMissingOrEmpty)              siacRecordTotalCount++;
                if (!card.StartPunchReserve.IsMissingOrEmpty)       siacRecordTotalCount++;
                if (!card.FinishPunch.IsMissingOrEmpty)             siacRecordTotalCount++;
                if (!card.FinishPunchReserve.IsMissingOrEmpty)      siacRecordTotalCount++;

                // Numbers are given from 0 in the order clear reserve, clear, check, start, start
                // reserve, controls, finish, finish reserve. In the example above, clear gets 0,
                // start 1, the controls 2 to 4 and finish 5, each with a count of 6.
                int siacRecordCounter = 0;

                // The clear reserve's mode is forced to Clear, so the formatters put it in the
                // clear columns. Every numbered punch takes the card's readout time.
                if (!card.ClearPunchReserve.IsMissingOrEmpty)       { card.ClearPunchReserve.SiacRecordNo       = siacRecordCounter; card.ClearPunchReserve.SiacRecordCount     = siacRecordTotalCount; siacRecordCounter++; card.ClearPunchReserve.OperatingMode       = OperatingMode.Clear; card.ClearPunchReserve.ReadoutDateTime = card.ReadoutDateTime; }
                if (!card.ClearPunch.IsMissingOrEmpty)              { card.ClearPunch.SiacRecordNo              = siacRecordCounter; card.ClearPunch.SiacRecordCount            = siacRecordTotalCount; siacRecordCounter++; card.ClearPunch.ReadoutDateTime        = card.ReadoutDateTime; }
                if (!card.CheckPunch.IsMissingOrEmpty)              { card.CheckPunch.SiacRecordNo              = siacRecordCounter; card.CheckPunch.SiacRecordCount            = siacRecordTotalCount; siacRecordCounter++; card.CheckPunch.ReadoutDateTime        = card.ReadoutDateTime; }
                if (!card.StartPunch.IsMissingOrEmpty)              { card.StartPunch.SiacRecordNo              = siacRecordCounter; card.StartPunch.SiacRecordCount            = siacRecordTotalCount; siacRecordCounter++; card.StartPunch.ReadoutDateTime        = card.ReadoutDateTime; }
                if (!card.StartPunchReserve.IsMissingOrEmpty)       { card.StartPunchReserve.SiacRecordNo       = siacRecordCounter; card.StartPunchReserve.SiacRecordCount     = siacRecordTotalCount; siacRecordCounter++; card.StartPunchReserve.ReadoutDateTime = card.ReadoutDateTime; }

                // Control punches are numbered without an IsMissingOrEmpty check, which matches
                // how they are counted in the total above.
                for (short j = 0; j < card.ControlPunchList.Count; j++)
                {
                    card.ControlPunchList[j].SiacRecordNo = siacRecordCounter; card.ControlPunchList[j].SiacRecordCount = siacRecordTotalCount; siacRecordCounter++; card.ControlPunchList[j].ReadoutDateTime = card.ReadoutDateTime;
                }

                if (!card.FinishPunch.IsMissingOrEmpty)             { card.FinishPunch.SiacRecordNo             = siacRecordCounter; card.FinishPunch.SiacRecordCount           = siacRecordTotalCount; siacRecordCounter++; card.FinishPunch.ReadoutDateTime       = card.ReadoutDateTime; }
                if (!card.FinishPunchReserve.IsMissingOrEmpty)      { card.FinishPunchReserve.SiacRecordNo      = siacRecordCounter; card.FinishPunchReserve.SiacRecordCount    = siacRecordTotalCount; siacRecordCounter++; card.FinishPunchReserve.ReadoutDateTime = card.ReadoutDateTime; }

                // prepare backup file routine
                string backupDevice = string.Empty;

                // The backup source is the primary device's serial number when one is known, and
                // an empty string otherwise.
                if (_siComm?[0]?.Device != null) backupDevice = _siComm[0].Device.SerialNumber;

                // write card data to backup file
                CardReadCount++;
                card.Id = CardReadCount;

                // write card to backup file
                OnWriteToBackupFile(new FileLoggerEventArgs(_getCardDataAsString(card, ListFormat.SiConfigReadout), LogLevel.LogFileOnly, backupDevice));

                // write to text file
                switch (_outputDevice.ReaderDeviceType)
                {
                    case ReaderDeviceType.Textfile:
                        switch (_outputDevice.ListFormat)
                        {
                            case ListFormat.SiConfigReadout:
                            case ListFormat.SiTiming:
                                _writeCardToTextFile(card);
                                OnCardRead(card, e.ReadoutDateTime);
                                continue;
                        }
                        break;
                    case ReaderDeviceType.Database:
                        // insert data
                        bool cardInsertSuccessful = _dbClient.Insert_CardAndStamps(card, CurrentEventId, e.ReadoutDateTime, new DbCardParameters { CardReadComplete = true });

                        OnCardRead(card, e.ReadoutDateTime);
                        continue;
                }

                // Punches are sent in the order clear reserve, clear, check, start reserve, start,
                // controls, finish reserve, finish. Control punches are not filtered for missing
                // data here; _writePunchToOutputDevice skips only null entries.
                if (!card.ClearPunchReserve.IsMissingOrEmpty)       _writePunchToOutputDevice(card.ClearPunchReserve,       e.ReadoutDateTime);
                if (!card.ClearPunch.IsMissingOrEmpty)              _writePunchToOutputDevice(card.ClearPunch,              e.ReadoutDateTime);
                if (!card.CheckPunch.IsMissingOrEmpty)              _writePunchToOutputDevice(card.CheckPunch,              e.ReadoutDateTime);
                if (!card.StartPunchReserve.IsMissingOrEmpty)       _writePunchToOutputDevice(card.StartPunchReserve,       e.ReadoutDateTime);
                if (!card.StartPunch.IsMissingOrEmpty)              _writePunchToOutputDevice(card.StartPunch,              e.ReadoutDateTime);

                foreach (var punchData in card.ControlPunchList)
                {
                    _writePunchToOutputDevice(punchData, e.ReadoutDateTime);
                }

                if (!card.FinishPunchReserve.IsMissingOrEmpty)      _writePunchToOutputDevice(card.FinishPunchReserve,      e.ReadoutDateTime);
                if (!card.FinishPunch.IsMissingOrEmpty)             _writePunchToOutputDevice(card.FinishPunch,             e.ReadoutDateTime);

                // Raised only after every punch of this card has been written out.
                OnCardRead(card, e.ReadoutDateTime);
            }
        }

        private void _siComm_CardReadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OnSiCardReadProgressChanged(e);
        }

        private void _siComm_TriggerPunchReceived(object sender, GaldavioDataEventArgs e)
        {
            // An event without punch data is logged as an error and ignored.
            if (e.HasPunchData == false)
            {
                OnLogEvent("TriggerPunchReceived fired, but no punch data found.", LogLevel.LogEntryError);
                return;
            }

            _siComm_TriggerPunchReceivedThread(e);
        }

        private void _siComm_TriggerPunchReceivedThread(GaldavioDataEventArgs e)
        {
            // Each punch is handled on its own: counted, raised as an online stamp, and then
            // written out.
            foreach(CardPunchData punchData in e.PunchData)
            {
                // A punch is skipped only when both conditions hold: mode SiacCheck and code
                // number 255.
                if (punchData.OperatingMode != OperatingMode.SiacCheck || punchData.CodeNumber != 255)
                {
                    CardPunchData cd = punchData;
                    // A punch dated 1900-01-01 is moved forward by 100 years to 2000-01-01,
                    // keeping its time of day; other dates are left alone.
                    if (cd.PunchDateTime.Date == new DateTime(1900, 1, 1))
                        cd.PunchDateTime = cd.PunchDateTime.AddYears(100);

                    // The counter is incremented before the event, so the punch's Id and the
                    // SiConfigControl count column both show the new value. OnlineStampRead
                    // subscribers see the punch before it is written to any sink.
                    PunchRecordCount++;
                    OnOnlineStampRead(new[] {cd}, e.ReadoutDateTime);

                    // Touch punches going to a database are attached to their card record instead
                    // of being inserted as plain stamps. This branch skips
                    // _writePunchToOutputDevice, so the punch Id, the verbose log entry and the
                    // OutputBytes update do not happen here.
                    if (_outputDevice.ReaderDeviceType == ReaderDeviceType.Database && cd.Source == StampSource.Touch)
                    {
                        // data source content for backup file if needed
                        string dataSourceContent = $"({CurrentEventId}): {_getPunchDataAsString(cd, ListFormat.SiConfigControl)}";

                        if (WriteBackupFile) OnWriteToBackupFile(new FileLoggerEventArgs(dataSourceContent, LogLevel.LogFileOnly, cd.SourceDevice));

                        _dbClient.Insert_StampToCard(CurrentEventId, cd, e.ReadoutDateTime);
                    }
                    else
                    {
                        _writePunchToOutputDevice(cd, e.ReadoutDateTime);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed to the asynchronous instruction-complete event but does nothing.
        /// </summary>
        private static void _siComm_InstructionComplete(object sender, InstructionEventArgs e)
        {
        }

        /// <summary>
        /// A communication failure puts the input state back to Open, for example from OpenWaiting
        /// or Transfering, before the error is raised. The message includes the primary instance's
        /// current SIID only when the failed instruction's command byte is 0xEF.
        /// </summary>
        private void _siComm_CommunicationFailed(object sender, InstructionEventArgs e)
        {
            string siNumberString = "Device did not succeed.";

            InputDeviceState = DeviceState.Open;
            
            if (e.Instruction != null && _siComm[0] != null && e.Instruction.CommandByte == 0xEF)
            {
                siNumberString = "Failed to read SI-Card #" + _siComm[0].CurrentSiid;
            }

            // The fatal-level error text has the generic failure line, a blank line, and then
            // either the SIID sentence or the default text.
            OnErrorOccured(this, new FileLoggerEventArgs("Communication failed.\n\n" + siNumberString, LogLevel.LogEntryFatalError));
        }

        /// <summary>
        /// Failed and successful configuration reads both raise DeviceConfigurationRead, so
        /// subscribers must tell them apart from the event arguments.
        /// </summary>
        private void _siComm_StationConfigFailed(object sender, StationConfigurationEventArgs e)
        {
            OnDeviceConfigurationRead(e);
        }

        private void _siComm_StationConfigRead(object sender, StationConfigurationEventArgs e)
        {
            OnDeviceConfigurationRead(e);
        }

        /// <summary>
        /// Opens the primary communication instance for the current input descriptor. It creates
        /// the instances if needed, closes an earlier connection whose state is Open, opens, sets
        /// the state to OpenWaiting and pushes the reader's read options. An open failure raises
        /// ErrorOccured and returns false, leaving the state as it was.
        /// </summary>
        private bool _openSiComm()
        {
            if (_siComm == null) _initSiCommInstances();

            // Only the exact Open state triggers the quiet close. CloseInputDevice(true) also sets
            // the state to Closed and logs both closing messages.
            if (_inputDeviceState == DeviceState.Open)
            {
                // close already opened device
                CloseInputDevice(true);
            }

            OnLogEvent("Input device opening: " + InputDevice, LogLevel.LogEntryVerbose);

            if (_siComm?[0] == null)
            {
                _initSiCommInstances();
            }

            // If the primary instance is still missing after a second creation attempt, this
            // throws instead of returning false.
            if (_siComm?[0] == null)
            {
                throw new IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");
            }

            // The connection is built from the descriptor's device type and name, and is set on
            // the primary instance before Open.
            DeviceInfo deviceInfo = new DeviceInfo(InputDevice.DeviceType, InputDevice.DeviceName);

            _siComm[0].DeviceConnection = deviceInfo;
            _siComm[0].BaudRate         = -1;
            _siComm[0].TargetDevice     = TargetDevice.Base;
            try
            {
                _siComm[0].Open();
            }
            catch (Exception e)
            {
                OnErrorOccured("Failed to open device connection to " + InputDevice.DeviceName, e);
                return false;
            }
            
            OnLogEvent("Input device opened: " + InputDevice, LogLevel.LogEntryMessage);

            // OpenWaiting marks the point where the device is opened but not confirmed. Open is
            // set later, by the device-state handler on D0Online or by the communication-failure
            // handler.
            InputDeviceState    = DeviceState.OpenWaiting;

            // Repeated reads of the same card are allowed, and the sub-second and detect-only
            // options are re-applied because the reader's properties may have changed while the
            // device was closed.
            _siComm[0].AllowCardReadDuplicates = true;

            _siComm[0].AllowCardReadSubSeconds = SiDeviceUseSubSeconds;

            _siComm[0].CardsReadMode = SiDeviceDetectCardOnly ? CardsReadMode.CardDetect : CardsReadMode.Full;

            return true;
        }

        private void _siComm_ProgressCompleted(object sender, ProgressChangedEventArgs e)
        {
            // A completed progress reopens the primary connection when it is no longer open. The
            // communication layer reports a completed progress after every command, and an open
            // connection cannot be given its device again.
            if (_siComm[0] != null && !_siComm[0].IsOpen) { _openSiComm(); }
        }

        /// <summary>
        /// Subscribed to progress changes but does nothing; card-read progress reaches subscribers
        /// through _siComm_CardReadProgressChanged instead.
        /// </summary>
        private static void _siComm_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void _siComm_DeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            // The delegate's BeginInvoke runs the state mapping on a thread-pool thread, so
            // InputDeviceStateChanged and its log entry are raised off the communication
            // instance's thread, and subscribers must not assume a particular thread. Delegate
            // BeginInvoke is available on .NET Framework but not on .NET Core.
            new DeviceStateChangedEventHandler(_siComm_DeviceStateChangedThread).BeginInvoke(this, e, null, null);
        }

        private void _siComm_DeviceStateChangedThread(object sender, DeviceStateChangedEventArgs e)
        {
            // The communication layer reports USB states: on-line is Open, busy is Transfering, and
            // every other state (suspended, powered down, disconnected) is Closed.
            switch (e.CurrentState)
            {
                case Communication.UsbDevice.DeviceState.D0Online:
                    InputDeviceState = DeviceState.Open;
                    break;
                case Communication.UsbDevice.DeviceState.D5Busy:
                    InputDeviceState = DeviceState.Transfering;
                    break;
                default:
                    InputDeviceState = DeviceState.Closed;
                    break;
            }
        }

        /// <summary>
        /// Replaces the array with two new instances wired to the same handlers. Removing a handler
        /// that was never added does nothing, so each instance ends with exactly one subscription
        /// per handler.
        /// </summary>
        private void _initSiCommInstances()
        {
            _siComm = new Communication.Communication[2];

            _siComm[0] = new Communication.Communication();
            _siComm[0].LogOutput                -= _siComm_LogOutput;
            _siComm[0].LogOutput                += _siComm_LogOutput;

            _siComm[0].DeviceStateChanged       -= _siComm_DeviceStateChanged;
            _siComm[0].StationConfigRead        -= _siComm_StationConfigRead;
            _siComm[0].StationConfigFailed      -= _siComm_StationConfigFailed;
            _siComm[0].ProgressChanged          -= _siComm_ProgressChanged;
            _siComm[0].ProgressCompleted        -= _siComm_ProgressCompleted;
            _siComm[0].InstructionCompleteAsync -= _siComm_InstructionComplete;
            _siComm[0].CommunicationFailed      -= _siComm_CommunicationFailed;
            _siComm[0].SiCardIn                 -= _siComm_SiCardIn;
            _siComm[0].SiCardReadProgressChanged-= _siComm_CardReadProgressChanged;
            _siComm[0].SiCardReadCompleted      -= _siComm_CardReadCompleted;
            _siComm[0].TriggerPunchReceived     -= _siComm_TriggerPunchReceived;

            _siComm[0].DeviceStateChanged       += _siComm_DeviceStateChanged;
            _siComm[0].StationConfigRead        += _siComm_StationConfigRead;
            _siComm[0].StationConfigFailed      += _siComm_StationConfigFailed;
            _siComm[0].ProgressChanged          += _siComm_ProgressChanged;
            _siComm[0].ProgressCompleted        += _siComm_ProgressCompleted;
            _siComm[0].InstructionCompleteAsync += _siComm_InstructionComplete;
            _siComm[0].CommunicationFailed      += _siComm_CommunicationFailed;
            _siComm[0].SiCardIn                 += _siComm_SiCardIn;
            _siComm[0].SiCardReadProgressChanged+= _siComm_CardReadProgressChanged;
            _siComm[0].SiCardReadCompleted      += _siComm_CardReadCompleted;
            _siComm[0].TriggerPunchReceived     += _siComm_TriggerPunchReceived;

            // The second instance shares every handler with the first, so its card reads and
            // punches go through the same numbering and output paths, and its device-state changes
            // update the same InputDeviceState.
            _siComm[1] = new Communication.Communication();
            _siComm[1].LogOutput                -= _siComm_LogOutput;
            _siComm[1].LogOutput                += _siComm_LogOutput;
            
            _siComm[1].DeviceStateChanged       -= _siComm_DeviceStateChanged;
            _siComm[1].StationConfigRead        -= _siComm_StationConfigRead;
            _siComm[1].StationConfigFailed      -= _siComm_StationConfigFailed;
            _siComm[1].ProgressChanged          -= _siComm_ProgressChanged;
            _siComm[1].ProgressCompleted        -= _siComm_ProgressCompleted;
            _siComm[1].InstructionCompleteAsync -= _siComm_InstructionComplete;
            _siComm[1].CommunicationFailed      -= _siComm_CommunicationFailed;
            _siComm[1].SiCardIn                 -= _siComm_SiCardIn;
            _siComm[1].SiCardReadProgressChanged-= _siComm_CardReadProgressChanged;
            _siComm[1].SiCardReadCompleted      -= _siComm_CardReadCompleted;
            _siComm[1].TriggerPunchReceived     -= _siComm_TriggerPunchReceived;

            _siComm[1].DeviceStateChanged       += _siComm_DeviceStateChanged;
            _siComm[1].StationConfigRead        += _siComm_StationConfigRead;
            _siComm[1].StationConfigFailed      += _siComm_StationConfigFailed;
            _siComm[1].ProgressChanged          += _siComm_ProgressChanged;
            _siComm[1].ProgressCompleted        += _siComm_ProgressCompleted;
            _siComm[1].InstructionCompleteAsync += _siComm_InstructionComplete;
            _siComm[1].CommunicationFailed      += _siComm_CommunicationFailed;
            _siComm[1].SiCardIn                 += _siComm_SiCardIn;
            _siComm[1].SiCardReadProgressChanged+= _siComm_CardReadProgressChanged;
            _siComm[1].SiCardReadCompleted      += _siComm_CardReadCompleted;
            _siComm[1].TriggerPunchReceived     += _siComm_TriggerPunchReceived;
        }

        /// <summary>
        /// Card insertion is passed on to SiCardIn subscribers with the reader as sender.
        /// </summary>
        private void _siComm_SiCardIn(object sender, SiCardEventArgs e)
        {
            OnSiCardIn(e);
        }

        #endregion

        #region Constructor

        public Reader()
        {
            // Every construction replaces the shared instance, so Instance returns the most
            // recently created reader. The constructor sets UTF-8 as the text encoding, which
            // writes a byte-order mark when a new file is created, and hooks backup writing to
            // _reader_WriteToBackupFile.
            _instance = this;
            // variable initialization
            TextFileEncoding = Encoding.UTF8;
            
            // event hook
            WriteToBackupFile                  += _reader_WriteToBackupFile;

            // The communication instances are created here, so _siComm is never null after
            // construction and the option setters reach the primary instance straight away.
            _initSiCommInstances();
        }

        internal static Reader Instance
        {
            // Creates a reader on first use when none has been constructed; a later direct
            // construction then replaces it.
            get { return _instance ?? (_instance = new Reader()); }
        }

        #endregion

    }
}
