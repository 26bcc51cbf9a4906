/*
 * Writes exported data to the file named in the shared ExportSettings, either as CSV built from
 * card readouts, punch records or an ObjectListView, or as raw text written unchanged. Each public
 * entry point stores its input in static fields and then calls _prepareExport. That method makes
 * sure the target directory exists, backs up any existing file, truncates the file and then picks
 * a writer by Settings.Format. The card and punch writers open the file in append mode, so they
 * rely on that earlier truncation, while the list view writer creates the file again itself.
 * Because all state is static, one export must finish before the next starts, and every writer
 * reads the Settings stored by the last entry point called. After a successful write, the file or
 * its folder can be opened, as Settings.Action says.
 */
using BrightIdeasSoftware;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GaldaVio.Common;
using GaldaVio.Communication;
using System.Linq;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Controls exporting to CSV file.
    /// </summary>
    public static class ExportController
    {
        /// <summary>
        /// Read by every helper for the file name, separator, delimiter, format and follow-up
        /// action; each public entry point replaces it before calling _prepareExport.
        /// </summary>
        public static ExportSettings Settings { get; set; }

        /// <summary>
        /// Source for the list view export. Each ExportToFile overload sets exactly one of
        /// _listView, _cardsList and _punchesList and nulls the other two, and the CSV branch of
        /// _prepareExport writes whichever is non-null.
        /// </summary>
        private static ObjectListView _listView;
        private static List<GaldavioCard> _cardsList;
        private static List<CardPunchData> _punchesList;
        /// <summary>
        /// Text for the raw formats, set only by ExportToRawFile and written as it is by
        /// _exportRawContentsToFile.
        /// </summary>
        private static string _fileContents;
        /// <summary>
        /// Kept in semicolon form; every semicolon is swapped for Settings.FieldSeparator at write
        /// time. Its 45 names must stay in the same order as the 45 _addField calls per card in
        /// _exportCardsListToCsvFile, where the last call puts ControlPunchPointer under No. of
        /// records.
        /// </summary>
        private const string CARD_LIST_HEADER = "No;Read on;SIID;Start no;Clear CN;Clear DOW;Clear time;Clear_r CN;Clear_r DOW;Clear_r time;Check CN;Check DOW;Check time;Start CN;Start DOW;Start time;Start_r CN;Start_r DOW;Start_r time;Finish CN;Finish DOW;Finish time;Finish_r CN;Finish_r DOW;Finish_r time;Class;First name;Last name;Club;Country;Email;Date of birth;Sex;Phone;Street;ZIP;City;Hardware version;Software version;Battery date;Battery voltage;Clear count;Character set;SEL_FEEDBACK;No. of records;";
        /// <summary>
        /// Its 17 names match, in order, the 17 _addField calls per punch in
        /// _exportPunchesToCsvFile, so adding a column means changing both places.
        /// </summary>
        private const string PUNCH_LIST_HEADER = "No;Read on;SIID;Control time;Battery voltage;Serial number;Code number;DayOfWeek;Punch DateTime;Operating mode;SIAC number;SIAC Count;SIAC radio mode;SIAC is battery low;SIAC is card full;SIAC beacon mode;SIAC is gate mode;";
        /// <summary>
        /// Repeated 192 times after the card header with {0} set to 1 through 192, giving three
        /// columns per control punch record, for example Record 3 CN, Record 3 DOW, Record 3 time.
        /// </summary>
        private const string RECORDS_HEADER = "Record {0} CN;Record {0} DOW;Record {0} time;";

        /// <summary>
        /// Dumps the contents of the string to the file as it is.
        /// </summary>
        /// <returns></returns>
        private static bool _exportRawContentsToFile()
        {
            try
            {
                // Replaces any file contents in one call. No separator replacement or quoting is
                // applied, and it uses the same Encoding.Default as the CSV writers.
                File.WriteAllText(Settings.FileName, _fileContents, Encoding.Default);
            }
            catch (Exception ex)
            {
                // The error is logged and shown to the user, and false makes _prepareExport stop
                // before the follow-up action runs.
                Program.OnLogEvent("Failed to write to the export file.", ex);
                MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed1", "Failed to write to the export file: {0}\n\nMake sure you have write access to the selected directory and file.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exports the contents of the given listview to file as a CSV table.
        /// </summary>
        /// <returns></returns>
        private static bool _exportListViewToCsvFile()
        {
            // The header row comes from the column captions, each followed by the separator, so it
            // ends in a trailing separator. It is not written yet; it goes to disk together with
            // the first item's row.
            StringBuilder sbLine = new StringBuilder();
            foreach (OLVColumn column in _listView.Columns)
                sbLine.AppendFormat("{0}{1}", column.Text, Settings.FieldSeparator);
            sbLine.AppendLine();

            FileStream fs = null;
            try
            {
                // FileMode.Create truncates the file again, so the list view contents replace
                // whatever the file held before.
                fs = new FileStream(Settings.FileName, FileMode.Create);
            }
            catch (Exception ex)
            {
                Program.OnLogEvent("Failed to write to the export file.", ex);
                MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed1", "Failed to write to the export file: {0}\n\nMake sure you have write access to the selected directory and file.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Each item becomes one row that is encoded and written at once, and then the builder
            // is replaced, so only one row is held in memory. With no items this loop never runs
            // and the header is never written.
            for (int i = 0; i < _listView.Items.Count; i++)
            {
                foreach (OLVListSubItem subItem in _listView.Items[i].SubItems)
                {
                    // Cells that parse as a number under the current culture are written bare;
                    // others are wrapped in FieldDelimiter. With delimiter " and separator ; the
                    // cells 12.5 and Smith become 12.5; and "Smith";.
                    if (double.TryParse(subItem.Text, out _))
                        sbLine.AppendFormat("{0}{1}", subItem.Text, Settings.FieldSeparator);
                    else
                        sbLine.AppendFormat("{0}{1}{0}{2}", Settings.FieldDelimiter, subItem.Text, Settings.FieldSeparator);
                }
                sbLine.AppendLine();
                var data = Encoding.Default.GetBytes(sbLine.ToString());
                fs.Write(data, 0, data.Length);
                sbLine = new StringBuilder();
            }
            // Reached only when every row was written; a write error inside the loop is not caught
            // here and propagates out of the export.
            fs.Flush();
            fs.Close();
            return true;
        }

        /// <summary>
        /// Copies each entry of list into a 256-slot array with the CardPunchData copy constructor
        /// and leaves the slots past list.Count null. Returns null for a null or empty list. The
        /// array never grows, so the list must hold at most 256 entries.
        /// </summary>
        private static CardPunchData[] _getControlPunchArray(IList<CardPunchData> list)
        {
            CardPunchData[] ret = new CardPunchData[256];
            if (list == null || list.Count < 1)
                return null;
            for (int e = 0; e < list.Count; e++)
            {
                ret[e] = new CardPunchData(list[e]);
            }
            return ret;
        }

        /// <summary>
        /// Exports the contents of the Punches report to file as a CSV table.
        /// </summary>
        /// <returns></returns>
        private static bool _exportPunchesToCsvFile()
        {
            FileStream fs = null;
            try
            {
                // Append mode keeps the file that _prepareExport has just truncated, so the header
                // below lands at its start.
                fs = new FileStream(Settings.FileName, FileMode.Append);
            }
            catch (Exception ex)
            {
                Program.OnLogEvent("Failed to write to the export file.", ex);
                MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed1", "Failed to write to the export file: {0}\n\nMake sure you have write access to the selected directory and file.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            var headerStringBuilder = new StringBuilder(PUNCH_LIST_HEADER);
            // StringBuilder.Replace swaps every semicolon, so with a tab separator the header
            // becomes tab-separated too. Header names are not wrapped in FieldDelimiter, unlike
            // the data fields.
            headerStringBuilder = headerStringBuilder.Replace(";", Settings.FieldSeparator);
            headerStringBuilder.AppendLine();

            try
            {
                var data = Encoding.Default.GetBytes(headerStringBuilder.ToString());
                fs.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Program.OnLogEvent("Failed to write to the export file.", ex);
                MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed1", "Failed to write to the export file: {0}\n\nMake sure you have write access to the selected directory and file.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The stream is closed before returning false, so the file handle is released even
                // though the export stops.
                fs.Close();
                return false;
            }

            // Each punch becomes one row: its columns are first computed into local strings, then
            // added in header order.
            foreach (CardPunchData punch in _punchesList)
            {
                // dow fills the Control time column, and the checks below run in order with the
                // first match winning. When no error, marker or missing-date case applies, a full
                // date and time is used, with milliseconds when PunchDateTimeValidMs is set. The
                // exception is a device in legacy protocol mode whose product family is not
                // Card11Plus, Card10Plus or Card9Plus, which gets weekday and time. A null Device
                // counts as not legacy.
                string dow = string.Empty;
                // A backup memory error code comes first. In legacy protocol mode the weekday
                // short name is shown before the code, otherwise the short date, and three spaces
                // separate either one from the code. Next, an 8-byte raw value with 0xEE in bytes
                // 5 and 6 shows only the date.
                if (!string.IsNullOrEmpty(punch.BackupMemoryErrorCode))
                    dow = Program.SiComm.Device?.LegacyProtocolMode == true ? punch.DayOfWeekShortStringEN + "   " + punch.BackupMemoryErrorCode : string.Format("{0:d}   {1}", punch.PunchDateTime, punch.BackupMemoryErrorCode);
                else if (punch.RawValue?.Length == 8 && punch.RawValue[5] == 0xEE && punch.RawValue[6] == 0xEE) //Change date
                    dow = string.Format("{0:d}", punch.PunchDateTime);
                else if (punch.PunchDateTime == DateTime.MinValue)
                {
                    // A missing date splits again. A 6-byte raw value with 0xEE in bytes 2 and 3
                    // shows only its weekday. Anything else shows invalid followed by the raw
                    // bytes as hyphen-separated hex, for example invalid 01-02-0A, or nothing
                    // after the word when RawValue is null.
                    if (punch.RawValue?.Length == 6 && punch.RawValue[2] == 0xEE && punch.RawValue[3] == 0xEE)
                        dow = punch.DayOfWeekShortStringEN ?? "";
                    else
                        dow = "invalid " + (punch.RawValue != null ? BitConverter.ToString(punch.RawValue) : string.Empty);
                }
                else if (Program.SiComm.Device?.LegacyProtocolMode != true || Program.SiComm.Device.Product.ProductFamily == ProductFamily.Card11Plus || Program.SiComm.Device.Product.ProductFamily == ProductFamily.Card10Plus || Program.SiComm.Device.Product.ProductFamily == ProductFamily.Card9Plus)
                    dow = string.Format(punch.PunchDateTimeValidMs ? "{0:d}   {0:HH:mm:ss.fff}" : "{0:d}   {0:HH:mm:ss}", punch.PunchDateTime);
                else
                    dow = string.Format("{0}   {1:HH:mm:ss}", punch.DayOfWeekShortStringEN, punch.PunchDateTime);

                // Voltage appears only on rows without an error code and with a positive reading,
                // with two decimals and a unit, so 2.8 becomes 2.80 V.
                string batteryVoltage = string.IsNullOrEmpty(punch.BackupMemoryErrorCode) && punch.SiacBatteryVoltage > 0 ? $"{punch.SiacBatteryVoltage:0.00} V" : string.Empty;

                string dt = string.Empty;
                // Missing or empty punches leave the Punch DateTime column blank.
                if (!punch.IsMissingOrEmpty)
                {
                    if (punch.OperatingMode == OperatingMode.TimeSettings)
                    {
                        // In TimeSettings mode the value is the span since 2000-01-01, prefixed
                        // with ON:, not a time of day. A PunchDateTime of 2000-01-03 06:00 gives a
                        // span of 2 days 6 hours, laid out by Helper.GetFormattedTimeSpan.
                        var ts = punch.PunchDateTime.Subtract(new DateTime(2000, 1, 1));
                        dt = "ON: " + Common.Helper.GetFormattedTimeSpan(ts, '.', false, false, false);
                    }
                    else
                        dt = string.Format(punch.PunchDateTimeValidMs ? "{0:HH:mm:ss.fff}" : "{0:HH:mm:ss}", punch.PunchDateTime);
                }

                string waitMode = string.Empty;
                // Battery status is derived only for a ReadOut punch with code number 123 that
                // also passes the outer mode check. Readings up to 2.44 give LOW, up to 2.71 give
                // WARN and higher ones give OK, so 2.60 gives WARN; a zero or negative reading
                // leaves the column blank.
                if (punch.OperatingMode < OperatingMode.Sleep || punch.OperatingMode == OperatingMode.TimeSettings)
                {
                    if (punch.OperatingMode == OperatingMode.ReadOut && punch.CodeNumber == 123)
                    {
                        if (punch.SiacBatteryVoltage > 0 && punch.SiacBatteryVoltage <= 2.44)
                            waitMode = "LOW";
                        else if (punch.SiacBatteryVoltage > 2.44 && punch.SiacBatteryVoltage <= 2.71)
                            waitMode = "WARN";
                        else if (punch.SiacBatteryVoltage > 2.71)
                            waitMode = "OK";
                    }
                }

                // Every field goes through _addField, so every cell in this row is wrapped in
                // FieldDelimiter, numbers included.
                StringBuilder sbLine = new StringBuilder();

                _addField(ref sbLine, punch.Id.ToString()); //Card number
                _addField(ref sbLine, punch.ReadoutDateTime.ToString("yyyy-MM-dd HH:mm:ss")); //Readout date and time
                _addField(ref sbLine, punch.Siid); //SIID
                _addField(ref sbLine, dow); //Control time
                _addField(ref sbLine, batteryVoltage); //Battery voltage
                // The Serial number column holds TimeSync: and the station serial only when one is
                // set, for example TimeSync: 1234.
                _addField(ref sbLine, punch.StationSerial > 0 ? $"TimeSync: {punch.StationSerial}" : string.Empty); //Serial number
                _addField(ref sbLine, punch.IsMissingOrEmpty || punch.CodeNumber == 0 ? string.Empty : punch.CodeNumber.ToString()); //Control CN
                _addField(ref sbLine, punch.IsMissingOrEmpty || punch.DayOfWeek == DayOfWeek.None ? string.Empty : punch.DayOfWeekShortStringEN); //Control DOW
                _addField(ref sbLine, dt); //Punch time
                _addField(ref sbLine, $"{punch.OperatingMode}"); //Operating mode
                _addField(ref sbLine, $"{punch.SiacRecordNo}"); //SIAC no
                _addField(ref sbLine, $"{punch.SiacRecordCount}"); //SIAC count
                // These four SIAC columns stay blank for modes below Sleep and for TimeSettings,
                // the same test that gates the battery status, so they are filled only for the
                // other modes.
                _addField(ref sbLine, punch.OperatingMode < OperatingMode.Sleep || punch.OperatingMode == OperatingMode.TimeSettings ? string.Empty : $"{punch.SrRadioFlags}"); //SIAC radio
                _addField(ref sbLine, waitMode); //SIAC battery
                _addField(ref sbLine, punch.OperatingMode < OperatingMode.Sleep || punch.OperatingMode == OperatingMode.TimeSettings ? string.Empty : $"{punch.SiacIsCardFull}"); //SIAC full
                _addField(ref sbLine, punch.OperatingMode < OperatingMode.Sleep || punch.OperatingMode == OperatingMode.TimeSettings ? string.Empty : $"{punch.BeaconTimingMode}"); //SIAC beacon
                _addField(ref sbLine, punch.OperatingMode < OperatingMode.Sleep || punch.OperatingMode == OperatingMode.TimeSettings ? string.Empty : $"{punch.SiacIsGateMode}"); //SIAC gate
                sbLine.AppendLine();
                // The row is written as soon as it is built. On failure the stream is closed and
                // false stops the export, leaving the rows already written in the file.
                try
                {
                    var data = Encoding.Default.GetBytes(sbLine.ToString());
                    fs.Write(data, 0, data.Length);
                }
                catch (Exception ex)
                {
                    Program.OnLogEvent("Failed to write to the export file.", ex);
                    MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed1", "Failed to write to the export file: {0}\n\nMake sure you have write access to the selected directory and file.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    fs.Close();
                    return false;
                }
            }
            fs.Flush();
            fs.Close();
            return true;
        }

        /// <summary>
        /// Writes one row per card. The row holds identifying data, the seven fixed punches as
        /// code, weekday and time triples, personal data, and device data for configuration-type
        /// cards, followed by one triple per control punch.
        /// </summary>
        private static bool _exportCardsListToCsvFile()
        {
            FileStream fs = null;
            try
            {
                // Appends after the truncation done by _prepareExport, like the punch writer.
                fs = new FileStream(Settings.FileName, FileMode.Append);
            }
            catch (Exception ex)
            {
                Program.OnLogEvent("Failed to write to the export file.", ex);
                MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed1", "Failed to write to the export file: {0}\n\nMake sure you have write access to the selected directory and file.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            var headerStringBuilder = new StringBuilder(CARD_LIST_HEADER);
            headerStringBuilder = headerStringBuilder.Replace(";", Settings.FieldSeparator);
            // The header always lists 192 record triples, 576 columns, whatever the cards hold; a
            // card with fewer control punches simply gives a shorter row.
            for (int i = 0; i < 192; i++)
                headerStringBuilder.AppendFormat(RECORDS_HEADER.Replace(";", Settings.FieldSeparator), i + 1);
            headerStringBuilder.AppendLine();

            try
            {
                var data = Encoding.Default.GetBytes(headerStringBuilder.ToString());
                fs.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Program.OnLogEvent("Failed to write to the export file.", ex);
                MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed1", "Failed to write to the export file: {0}\n\nMake sure you have write access to the selected directory and file.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                fs.Close();
                return false;
            }

            foreach (GaldavioCard card in _cardsList)
            {
                // Each fixed punch yields three strings: the code number unless the punch is
                // missing or the code is zero, the weekday unless missing or None, and the time
                // with a leading space, with milliseconds when valid. The same pattern repeats for
                // the reserve, check, start and finish punches below.
                string timeClrCn = !card.ClearPunch.IsMissingOrEmpty && card.ClearPunch.CodeNumber != 0 ? string.Format("{0}", card.ClearPunch.CodeNumber) : string.Empty;
                string timeClrDt = card.ClearPunch.IsMissingOrEmpty || card.ClearPunch.DayOfWeek == DayOfWeek.None ? string.Empty : card.ClearPunch.DayOfWeekShortStringEN;
                string timeClr = card.ClearPunch.IsMissingOrEmpty ? string.Empty : string.Format(card.ClearPunch.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", card.ClearPunch.PunchDateTime);

                string timeClrReserveCn = !card.ClearPunchReserve.IsMissingOrEmpty && card.ClearPunchReserve.CodeNumber != 0 ? string.Format("{0}", card.ClearPunchReserve.CodeNumber) : string.Empty;
                string timeClrReserveDt = card.ClearPunchReserve.IsMissingOrEmpty || card.ClearPunchReserve.DayOfWeek == DayOfWeek.None ? string.Empty : card.ClearPunchReserve.DayOfWeekShortStringEN;
                string timeClrReserve = card.ClearPunchReserve.IsMissingOrEmpty ? string.Empty : string.Format(card.ClearPunchReserve.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", card.ClearPunchReserve.PunchDateTime);

                string timeCheckCn = !card.CheckPunch.IsMissingOrEmpty && card.CheckPunch.CodeNumber != 0 ? string.Format("{0}", card.CheckPunch.CodeNumber) : string.Empty;
                string timeCheckDt = card.CheckPunch.IsMissingOrEmpty || card.CheckPunch.DayOfWeek == DayOfWeek.None ? string.Empty : card.CheckPunch.DayOfWeekShortStringEN;
                string timeCheck = card.CheckPunch.IsMissingOrEmpty ? string.Empty : string.Format(card.CheckPunch.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", card.CheckPunch.PunchDateTime);

                string timeStartCn = !card.StartPunch.IsMissingOrEmpty && card.StartPunch.CodeNumber != 0 ? string.Format("{0}", card.StartPunch.CodeNumber) : string.Empty;
                string timeStartDt = card.StartPunch.IsMissingOrEmpty || card.StartPunch.DayOfWeek == DayOfWeek.None ? string.Empty : card.StartPunch.DayOfWeekShortStringEN;
                string timeStart = card.StartPunch.IsMissingOrEmpty ? string.Empty : string.Format(card.StartPunch.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", card.StartPunch.PunchDateTime);

                // When the card has no start punch, the mass start time from the settings fills
                // the three Start columns instead. Its code number shows only when above zero, and
                // its time never includes milliseconds.
                if (card.StartPunch.IsMissingOrEmpty && Settings.PrintoutMassStartTime != null && !Settings.PrintoutMassStartTime.IsMissingOrEmpty)
                {
                    timeStartCn = Settings.PrintoutMassStartTime.CodeNumber > 0 ? $"{Settings.PrintoutMassStartTime.CodeNumber}" : string.Empty;
                    timeStartDt = Settings.PrintoutMassStartTime.DayOfWeek == DayOfWeek.None ? string.Empty : Settings.PrintoutMassStartTime.DayOfWeekShortStringEN;
                    timeStart = $" {Settings.PrintoutMassStartTime.PunchDateTime:HH:mm:ss}";
                }

                string timeStartReserveCn = !card.StartPunchReserve.IsMissingOrEmpty && card.StartPunchReserve.CodeNumber != 0 ? string.Format("{0}", card.StartPunchReserve.CodeNumber) : string.Empty;
                string timeStartReserveDt = card.StartPunchReserve.IsMissingOrEmpty || card.StartPunchReserve.DayOfWeek == DayOfWeek.None ? string.Empty : card.StartPunchReserve.DayOfWeekShortStringEN;
                string timeStartReserve = card.StartPunchReserve.IsMissingOrEmpty ? string.Empty : string.Format(card.StartPunchReserve.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", card.StartPunchReserve.PunchDateTime);

                string timeFinishCn = !card.FinishPunch.IsMissingOrEmpty && card.FinishPunch.CodeNumber != 0 ? string.Format("{0}", card.FinishPunch.CodeNumber) : string.Empty;
                string timeFinishDt = card.FinishPunch.IsMissingOrEmpty || card.FinishPunch.DayOfWeek == DayOfWeek.None ? string.Empty : card.FinishPunch.DayOfWeekShortStringEN;
                string timeFinish = card.FinishPunch.IsMissingOrEmpty ? string.Empty : string.Format(card.FinishPunch.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", card.FinishPunch.PunchDateTime);

                string timeFinishReserveCn = !card.FinishPunchReserve.IsMissingOrEmpty && card.FinishPunchReserve.CodeNumber != 0 ? string.Format("{0}", card.FinishPunchReserve.CodeNumber) : string.Empty;
                string timeFinishReserveDt = card.FinishPunchReserve.IsMissingOrEmpty || card.FinishPunchReserve.DayOfWeek == DayOfWeek.None ? string.Empty : card.FinishPunchReserve.DayOfWeekShortStringEN;
                string timeFinishReserve = card.FinishPunchReserve.IsMissingOrEmpty ? string.Empty : string.Format(card.FinishPunchReserve.PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", card.FinishPunchReserve.PunchDateTime);

                // The device fields stay empty unless the card type check below fills them, so
                // other card types get blank cells in those columns.
                string hardwareVersion = string.Empty;
                string softwareVersion = string.Empty;
                string batteryDate = string.Empty;
                string batteryVoltage = string.Empty;
                string clearCounter = string.Empty;
                string charSet = string.Empty;
                string selFeedback = string.Empty;

                // Only ConfigCard, ReadCard and PersonalCard get version, battery, counter,
                // character set and feedback values.
                if (card.CardType == CardType.ConfigCard || card.CardType == CardType.ReadCard || card.CardType == CardType.PersonalCard)
                {
                    // A null version still produces a lone dot, since a null value interpolates as
                    // an empty string.
                    hardwareVersion = $"{card.HardwareVersion?.Major}.{card.HardwareVersion?.Minor}";
                    softwareVersion = $"{card.SoftwareVersion?.Major}.{card.SoftwareVersion?.Minor}";
                    // Dates up to 2000-01-01 and voltages up to 1 are treated as unset and left
                    // blank; a voltage of 3.1 is written as 3.10.
                    batteryDate = card.BatteryDate > new DateTime(2000, 1, 1) ? card.BatteryDate.ToShortDateString() : string.Empty;
                    batteryVoltage = card.BatteryVoltage > 1 ? $"{card.BatteryVoltage:0.00}" : string.Empty;
                    clearCounter = $"{card.ClearCounter}";
                    charSet = $"{card.CharacterSet}";
                    // FeedbackSel is tested against four patterns from Communication in order, and
                    // the first equal one gives its name. Any other value is written as
                    // hyphen-separated hex.
                    if (card.FeedbackSel == null)
                        selFeedback = string.Empty;
                    else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackShortSiac))
                        selFeedback = "short";
                    else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackLongSiac))
                        selFeedback = "long";
                    else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackDefaultSiac))
                        selFeedback = "default";
                    else if (Common.Helper.ArraysEqual(card.FeedbackSel, Communication.Communication.FeedbackBlinkOnlySiac))
                        selFeedback = "blink";
                    else
                        selFeedback = BitConverter.ToString(card.FeedbackSel);
                }

                // Collects the control punch triples. They are appended after the fixed columns
                // and, unlike those, are written bare without FieldDelimiter.
                StringBuilder sbLine = new StringBuilder();

                // The loop bound comes from the card's own list and the copies are indexed in
                // step, so a null or empty list produces no triples.
                var controlPunches = _getControlPunchArray(card.ControlPunchList);
                for (int i = 0; i < (card.ControlPunchList?.Count ?? 0); i++)
                {
                    // Stops on the null returned for an empty list or on an unfilled slot.
                    if (controlPunches?[i] == null)
                        break;
                    // Code numbers below 1 are blanked.
                    string cn = controlPunches[i].CodeNumber >= 1 ? string.Format("{0}", controlPunches[i].CodeNumber) : string.Empty;
                    string dt = controlPunches[i].DayOfWeek == DayOfWeek.None ? string.Empty : controlPunches[i].DayOfWeekShortStringEN;
                    // Clear-mode punches on an SiTag card carry more detail. The station serial
                    // goes in parentheses after the code, as in 31 (1234), and the weekday is
                    // followed by the short date.
                    if (card.CardType == CardType.SiTag && controlPunches[i].OperatingMode == OperatingMode.Clear)
                    {
                        if (controlPunches[i].StationSerial != 0)
                            cn += $" ({controlPunches[i].StationSerial})";
                        if (!controlPunches[i].IsMissingOrEmpty)
                            dt = string.Format("{0:ddd} ({1})", controlPunches[i].PunchDateTime, controlPunches[i].PunchDateTime.ToShortDateString());
                    }
                    string tm = controlPunches[i].IsMissingOrEmpty ? string.Empty : string.Format(controlPunches[i].PunchDateTimeValidMs ? " {0:HH:mm:ss.fff}" : " {0:HH:mm:ss}", controlPunches[i].PunchDateTime);
                    // From the 31st control punch on, index 30, RemoteControl cards get an empty
                    // time cell, while the code and weekday are still written.
                    if (card.CardType == CardType.RemoteControl && i >= 30) //Readout mode doesn't support 128-card on RControl so no further handling needed
                        tm = string.Empty;
                    // Each triple is code, weekday and time, each followed by the separator.
                    sbLine.AppendFormat("{0}{3}{1}{3}{2}{3}", cn, dt, tm, Settings.FieldSeparator);
                }

                // logText holds the delimited fixed columns in header order, and its 45 calls must
                // stay aligned with CARD_LIST_HEADER.
                StringBuilder logText = new StringBuilder();

                _addField(ref logText, $"{card.Id}"); //Card number
                _addField(ref logText, card.ReadoutDateTime.ToString("yyyy-MM-dd HH:mm:ss")); //Readout date and time
                _addField(ref logText, card.Siid); //SIID
                // A card without PersonalData gets empty cells here and in the personal columns,
                // since the null-conditional yields null and _addField turns that into an empty
                // field.
                _addField(ref logText, $"{card.PersonalData?.StartNo}"); //Start number
                _addField(ref logText, timeClrCn); //Clr CN
                _addField(ref logText, timeClrDt); //Clr DOW
                _addField(ref logText, timeClr); //Clr time
                _addField(ref logText, timeClrReserveCn); //Clr reserve CN
                _addField(ref logText, timeClrReserveDt); //Clr reserve DOW
                _addField(ref logText, timeClrReserve); //Clr reserve time
                _addField(ref logText, timeCheckCn); //Check CN
                _addField(ref logText, timeCheckDt); //Check DOW
                _addField(ref logText, timeCheck); //Check time
                _addField(ref logText, timeStartCn); //Start CN
                _addField(ref logText, timeStartDt); //Start DOW
                _addField(ref logText, timeStart); //Start time
                _addField(ref logText, timeStartReserveCn); //Start reserve CN
                _addField(ref logText, timeStartReserveDt); //Start reserve DOW
                _addField(ref logText, timeStartReserve); //Start reserve time
                _addField(ref logText, timeFinishCn); //Finish CN
                _addField(ref logText, timeFinishDt); //Finish DOW
                _addField(ref logText, timeFinish); //Finish time
                _addField(ref logText, timeFinishReserveCn); //Finish reserve CN
                _addField(ref logText, timeFinishReserveDt); //Finish reserve DOW
                _addField(ref logText, timeFinishReserve); //Finish reserve time
                _addField(ref logText, card.PersonalData?.Class); //Class
                _addField(ref logText, card.PersonalData?.FirstName); //First name
                _addField(ref logText, card.PersonalData?.LastName); //Last name
                _addField(ref logText, card.PersonalData?.Club); //Club
                _addField(ref logText, card.PersonalData?.Country); //Country
                _addField(ref logText, card.PersonalData?.Email); //E-mail
                _addField(ref logText, card.PersonalData?.DateOfBirth); //DoB
                _addField(ref logText, card.PersonalData?.Sex); //Sex
                _addField(ref logText, card.PersonalData?.Phone); //Phone
                _addField(ref logText, card.PersonalData?.Street); //Street
                _addField(ref logText, card.PersonalData?.ZipCode); //ZipCode
                _addField(ref logText, card.PersonalData?.City); //City
                _addField(ref logText, hardwareVersion); //Hardware version
                _addField(ref logText, softwareVersion); //Software version
                _addField(ref logText, batteryDate); //Battery change date
                _addField(ref logText, batteryVoltage); //Battery voltage
                _addField(ref logText, clearCounter); //Clear counter
                _addField(ref logText, charSet); //Character set
                _addField(ref logText, selFeedback); //Feedback selection
                _addField(ref logText, $"{card.ControlPunchPointer}"); //Control punch pointer
                // The control punch triples follow the last fixed column, so Record 1 lines up
                // with the first column after No. of records.
                logText.Append(sbLine);
                logText.AppendLine();
                try
                {
                    var data = Encoding.Default.GetBytes(logText.ToString());
                    fs.Write(data, 0, data.Length);
                }
                catch (Exception ex)
                {
                    Program.OnLogEvent("Failed to write to the export file.", ex);
                    MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed1", "Failed to write to the export file: {0}\n\nMake sure you have write access to the selected directory and file.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    fs?.Close();
                    return false;
                }
            }

            fs.Flush();
            fs.Close();
            return true;
        }

        /// <summary>
        /// Appends one field as delimiter, content, delimiter, separator. With delimiter " and
        /// separator ; the value ABC becomes "ABC"; and null becomes "";. The builder is passed by
        /// ref so that a null one can be replaced by a new builder that the caller then sees.
        /// </summary>
        private static void _addField(ref StringBuilder logText, string fieldContent)
        {
            if (logText == null)
                logText = new StringBuilder();
            if (string.IsNullOrEmpty(fieldContent))
                fieldContent = string.Empty;
            logText.Append(Settings.FieldDelimiter + fieldContent + Settings.FieldDelimiter + Settings.FieldSeparator);
        }

        /// <summary>
        /// Performs the actual task according to the settings supplied.
        /// </summary>
        /// <returns></returns>
        private static bool _prepareExport()
        {
            // Returns false without a message when no settings or no file name are set.
            if (string.IsNullOrEmpty(Settings?.FileName))
                return false;
            var path = Path.GetDirectoryName(Settings.FileName);
            // The target folder is created when missing; if that fails, the user sees the reason
            // and nothing is written.
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    Program.OnLogEvent("Failed to create target directory to export to file.", ex);
                    MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed2", "Failed to create target directory: {0}\n\nMake sure your path is valid and you have write access to the selected directory.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            if (File.Exists(Settings.FileName))
            {
                try
                {
                    // An existing file is handed to Helper.BackupFile before it is replaced.
                    Common.Helper.BackupFile(Settings.FileName, path, true, true, true, true, true);
                }
                catch (Exception ex)
                {
                    // If the backup fails, the user decides: Cancel aborts with the old file
                    // untouched, while OK goes on and overwrites it.
                    if (MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed3", "Failed to create a backup copy of the existing file, the reason was probably {0}.\nYou can now backup the old file manually before I will overwrite it with new contents.\nClick OK to continue on or CANCEL to cancel and keep the old file path.", ex.Message), Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                        return false;
                }
            }

            try
            {
                // Creating and closing the file truncates it to zero length. The append-mode card
                // and punch writers depend on this to start from an empty file, and it also checks
                // write access before any formatting work.
                var fs = new FileStream(Settings.FileName, FileMode.Create);
                fs.Close();
            }
            catch (Exception ex)
            {
                Program.OnLogEvent("Failed to write to the export file.", ex);
                MessageBox.Show(Program.Localization.LoadStringResource(string.Empty, "errExportFailed1", "Failed to write to the export file: {0}\n\nMake sure you have write access to the selected directory and file.", ex.Message), Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            switch (Settings.Format)
            {
                case ExportFormat.Csv:
                    // For CSV the writers run in the order cards, punches, list view, each only
                    // when its source is non-null; after an ExportToFile call only one of them is
                    // set.
                    if (_cardsList != null && !_exportCardsListToCsvFile())
                        return false;
                    if (_punchesList != null && !_exportPunchesToCsvFile())
                        return false;
                    // The list view writer recreates the file, so it would replace anything the
                    // two writers before it had written.
                    if (_listView != null && !_exportListViewToCsvFile())
                        return false;
                    break;

                // The settings and raw memory formats are written as the stored text, whatever it
                // contains.
                case ExportFormat.RawSysMem:
                // All six raw formats share one path and write _fileContents as stored.
                case ExportFormat.RawBackupMem:
                case ExportFormat.RawCardMem:
                case ExportFormat.CpSettings:
                case ExportFormat.CmpSettings:
                case ExportFormat.DmpSettings:
                    if (!_exportRawContentsToFile())
                        return false;
                    break;

                default:
                    // An unknown format returns false after the file has already been emptied
                    // above.
                    return false;
            }

            // The follow-up action runs only after a successful write. OpenFile hands the file to
            // Helper.ShellExecuteEx, and OpenPath passes it to Helper.FindTarget.
            switch (Settings.Action)
            {
                case ExportAfterAction.None:
                    break;

                case ExportAfterAction.OpenFile:
                    Common.Helper.ShellExecuteEx(Settings.FileName, "");
                    break;

                case ExportAfterAction.OpenPath:
                    Common.Helper.FindTarget(Settings.FileName);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Overloaded function to export raw data like the content of an existing .cp file.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="contents"></param>
        public static bool ExportToRawFile(ExportSettings settings, string contents)
        {
            if (settings == null)
                return false;
            // Empty contents are refused before _prepareExport, so the existing file is left as it
            // is.
            if (string.IsNullOrEmpty(contents))
                return false;
            // Only Settings and _fileContents are set here; the list fields keep their earlier
            // values, and the raw format cases do not read them.
            Settings = settings;
            _fileContents = contents;
            return _prepareExport();
        }

        /// <summary>
        /// Overloaded function to export the specified punches to file.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="punches"></param>
        public static bool ExportToFile(ExportSettings settings, List<CardPunchData> punches)
        {
            if (settings == null)
                return false;
            // An empty punch list is refused before any file is touched.
            if (punches == null || punches.Count == 0)
                return false;
            Settings = settings;
            // The other two sources are cleared so that the CSV branch writes only these punches.
            _listView = null;
            _cardsList = null;
            _punchesList = punches;
            return _prepareExport();
        }

        /// <summary>
        /// Overloaded function to export the specified data to file.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="cards"></param>
        public static bool ExportToFile(ExportSettings settings, List<GaldavioCard> cards)
        {
            if (settings == null)
                return false;
            if (cards == null || cards.Count == 0)
                return false;
            Settings = settings;
            // Clearing the list view and punch sources makes the CSV branch write only the card
            // rows.
            _listView = null;
            _punchesList = null;
            _cardsList = cards;
            return _prepareExport();
        }

        /// <summary>
        /// Overloaded function to export the listview contents to file.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="listView"></param>
        public static bool ExportToFile(ExportSettings settings, ObjectListView listView)
        {
            if (settings == null)
                return false;
            if (listView == null)
                return false;
            Settings = settings;
            // Both list sources are cleared, so the CSV branch writes only this list view; its
            // writer recreates the file itself.
            _listView = listView;
            _cardsList = null;
            _punchesList = null;
            return _prepareExport();
        }
    }
}
