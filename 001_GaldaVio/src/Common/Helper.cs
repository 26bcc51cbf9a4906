using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace GaldaVio.Common
{
    public static class Helper
    {
        /// <summary>
        /// Formats a file size in bytes into human-readable values with one decimal place (i. e. '370 KB', '1.2 MB')
        /// </summary>
        /// <param name="fileSize">File size in bytes</param>
        /// <param name="buffer">StringBuilder buffer</param>
        /// <param name="bufferSize">Maximum buffer size</param>
        /// <returns></returns>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto)]
        static extern Int64 StrFormatByteSize(Int64 fileSize, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buffer, Int32 bufferSize);

        // Method to make a byte array out of a hex string
        private static byte[] _hexStringToByteArray(string hexString, string delimiter)
        {
            hexString = hexString.Trim();
            byte[] bytTmp;
            if (string.IsNullOrEmpty(delimiter))
            {
                // no delimiter, convert as whole
                if (hexString.Length % 2 != 0) return null;
                bytTmp = new byte[(hexString.Length / 2)];
                for (int x = 0; x < hexString.Length; x += 2)
                    bytTmp[x / 2] = Convert.ToByte(hexString.Substring(x, 2), 16);
            }
            else
            {
                // delimiter is present, convert as bytes
                string[] strAlpha = hexString.Trim().Split(new string[] { delimiter }, StringSplitOptions.None);
                bytTmp = new byte[strAlpha.GetUpperBound(0) + 1];
                for (int x = 0; x <= strAlpha.GetUpperBound(0); x++)
                    bytTmp[x] = Convert.ToByte(strAlpha[x], 16);
            }
            return bytTmp;
        }

        public static DialogResult InputBox(IWin32Window owner, string text, string caption, MessageBoxIcon icon, ref string value)
        {
            var formInputBoxEx = new InputBoxExForm(text, caption, icon) { TxtInputText = { Text = value } };
            var result = formInputBoxEx.ShowDialog(owner);
            // value is updated whatever button closed the dialog, so callers must check the result
            // before using it.
            value = formInputBoxEx.TxtInputText.Text;
            return result;
        }

        public static bool IsValidScreenLocation(Point locationToCheck)
        {
            // WorkingArea excludes the taskbar, so a point on the taskbar counts as off-screen.
            return Screen.AllScreens.Any(screen => screen.WorkingArea.Contains(locationToCheck));
        }   

        public static string FormatXml(string xml)
        {
            string strOut = xml;

            try
            {
                var xmlDoc = new XmlDocument();
                // Unparsable XML is returned unchanged instead of throwing.
                xmlDoc.LoadXml(xml);
                strOut = FormatXml(xmlDoc as XmlNode);
            }
            catch (Exception)
            {
            }

            return strOut;
        }

        public static string FormatXml(XmlNode node)
        {
            var strOut = new MemoryStream();

            // A null node or one with empty inner XML yields an empty string.
            if (node == null || String.IsNullOrEmpty(node.InnerXml))
                return "";

            // If writing fails, the unindented inner XML is returned instead.
            var sXml = node.InnerXml;

            try
            {
                var objXmlTextWriter = new XmlTextWriter(new StreamWriter(strOut))
                {
                    Formatting = Formatting.Indented,
                    Indentation = 3,
                    IndentChar = ' '
                };
                node.WriteTo(objXmlTextWriter);
                objXmlTextWriter.Close();
                strOut.Close();
                sXml = Encoding.UTF8.GetString(strOut.ToArray());
            }
            catch (Exception)
            {
            }
            // Tabs become three spaces to match the writer's indentation width.
            sXml = sXml.Replace("\t", "   ");

            return sXml;
        }

        /// <summary>
        /// Formats a file size in bytes into human-readable values with one decimal place (i. e. '370 KB', '1.2 MB')
        /// </summary>
        /// <param name="filesize">File size in bytes</param>
        /// <returns>String with human-readable value</returns>
        public static string FormatByteSize(Int64 filesize)
        {
            // The native call writes at most 11 characters including the terminator into this
            // buffer.
            var resultBuffer = new StringBuilder(11);
            StrFormatByteSize(filesize, resultBuffer, resultBuffer.Capacity);
            return resultBuffer.ToString();
        }

        /// <summary>
        /// Returns a value indicating whether the user has administrator rights
        /// </summary>
        /// <returns>True if user has administrator rights, else False.</returns>
        public static bool IsUserAdministrator()
        {
            // The cast requires the thread principal to be a WindowsPrincipal.
            var principal = (WindowsPrincipal)Thread.CurrentPrincipal;
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static string CompactString(string text, int width, Font font)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // ModifyString writes the truncated text into the string's own buffer. Working on a
            // copy keeps the caller's string and any interned literal intact.
            var result = string.Copy(text);

            TextRenderer.MeasureText(result, font,
                new Size(width, 0),
                TextFormatFlags.PathEllipsis // This will truncate and append as many dots '.' as mentioned in formatted
                                | TextFormatFlags.ModifyString); // This helps you to replace values with your desired text.

            // The modified buffer keeps its original length, so the shortened text is followed by
            // NUL characters that are cut off here.
            if (result.Contains('\x0'))
                result = result.Substring(0, result.IndexOf('\x0')); // Clear the string of Null characters;

            return result;
        }

        public static bool BackupFile(string sourceFile, string backupPath, bool appendDate, bool appendTime, bool moveFile, bool appendBackupExtension, bool throwExceptions)
        {
            if (!File.Exists(sourceFile))
                return false;

            var fn = Path.GetFileNameWithoutExtension(sourceFile);
            var fn1 = string.Empty;
            var fn2 = string.Empty;
            var ext = Path.GetExtension(sourceFile);
            var meta = string.Empty;
            var meta2 = string.Empty;

            // The ".backup" suffix is appended after the original extension, so "a.xml" becomes
            // "a.xml.backup".
            if (appendBackupExtension)
                ext = string.Format("{0}.backup", ext);
                
            if (appendDate)
                meta = "_" + DateTime.Now.ToString("yyyy-MM-dd");

            if (appendTime)
                meta2 = "_" + DateTime.Now.ToString("HHmmss");

            // Failures return false unless throwExceptions is set, in which case the original
            // exception is rethrown.
            if (!Directory.Exists(backupPath))
            {
                try
                {
                    Directory.CreateDirectory(backupPath);
                }
                catch (Exception)
                {
                    if (throwExceptions) throw;
                    return false;
                }
            }

            for (var i = 0; ; i++)
            {
                // The first candidate is name_date_time.ext. Later ones insert the counter after
                // the name, e.g. name_1_date_time.ext, until a free name is found.
                fn1 = i == 0 ? string.Format("{0}{1}{2}{3}", fn, meta, meta2, ext) : string.Format("{0}_{3}{1}{2}{4}", fn, meta, meta2, i, ext);
                fn2 = Path.Combine(backupPath, fn1);

                if (!File.Exists(fn2))
                    break;

                // The search stops at 1,000,000 taken names instead of looping forever.
                if (i == 1000000)
                {
                    if (throwExceptions) 
                        throw new OverflowException("Could not find a backup file name, reached 1,000,000 iterations.");

                    return false;
                }
            }

            if (moveFile)
            {
                try
                {
                    File.Move(sourceFile, fn2);
                }
                catch (Exception)
                {
                    if (throwExceptions) throw;
                    return false;
                }
            }
            else
            {
                try
                {
                    File.Copy(sourceFile, fn2);
                }
                catch (Exception)
                {
                    if (throwExceptions) throw;
                    return false;
                }
            }

            return true;
        }

        public static bool FlashWindow(Form form)
        {
            GaldaVio.Common.FlashWindow.Flash(form);
            return true;
        }

        public static bool FlashWindow(Form form, uint count)
        {
            GaldaVio.Common.FlashWindow.Flash(form, count);
            return true;
        }

        public static TimeSpan ParseTimeSpanFromTimeString(string timeString)
        {
            // TimeSpan.MinValue is the failure sentinel; the formatting methods below turn it into
            // an empty string.
            if (string.IsNullOrEmpty(timeString))
                return TimeSpan.MinValue;

            // The pattern fixes two-digit hours, minutes and seconds. Up to three fraction digits
            // are read as whole milliseconds, so "12:00:00.5" yields 5 ms.
            var rgx = new Regex("^(\\d{2}):(\\d{2}):(\\d{2})\\.?(\\d{0,3})$");

            var g = 0;
            var m = rgx.Match(timeString);
            // This pattern always yields five groups, so the count checks never reject a match on
            // their own.
            if (!m.Success || m.Groups.Count < 3)
                return TimeSpan.MinValue;
            
            if (!int.TryParse(m.Groups[1].Value, out var h))
                return TimeSpan.MinValue;

            if (!int.TryParse(m.Groups[2].Value, out var i))
                return TimeSpan.MinValue;

            if (!int.TryParse(m.Groups[3].Value, out var s))
                return TimeSpan.MinValue;

            if (m.Groups.Count >= 4 && !string.IsNullOrEmpty(m.Groups[4].Value) && !int.TryParse(m.Groups[4].Value, out g))
                return TimeSpan.MinValue;

            if (h > 99)
                return TimeSpan.MinValue;

            if (i > 59)
                return TimeSpan.MinValue;

            if (s > 59)
                return TimeSpan.MinValue;

            // Days are fixed to 0, so at most 99:59:59.999 can result.
            return new TimeSpan(0, h, i, s, g);
        }

        // https://blogs.msdn.microsoft.com/jpsanders/2016/09/06/invalid-unicode-characters-in-xml-and-how-to-handle-it/
        // https://en.wikipedia.org/wiki/Valid_characters_in_XML
        public static string RemoveInvalidXmlCharacters(string text)
        {
            // The surrogate range 0xD800-0xDFFF is excluded, so characters outside the Basic
            // Multilingual Plane are removed as well.
            return new string(text.Where(value => (value >= 0x0020 && value <= 0xD7FF) || (value >= 0xE000 && value <= 0xFFFD) || value == 0x0009 || value == 0x000A || value == 0x000D).ToArray());
        }

        public static bool ShellExecuteEx(string command, string args = "")
        {
            Process p;

            try
            {
                p = Process.Start(command, args);
            }
            catch (Exception)
            {
                return false;
            }
            // Process.Start can return null without throwing, which is also reported as failure.
            return (p != null);
        }

        public static bool FindTarget(string fileName)
        {
            Process p;

            try
            {
                // Quotes are stripped so the path cannot close the quoted /select argument early.
                p = Process.Start("explorer.exe", String.Format("/select,\"{0}\"", (fileName ?? string.Empty).Replace("\"", string.Empty)));
            }
            catch (Exception)
            {
                return false;
            }
            return (p != null);
        }

        public static bool ArraysEqual(byte[] bytFirstArray, byte[] bytSecondArray)
        {
            // Both arrays must be non-null.
            if (bytFirstArray.Length != bytSecondArray.Length) return false;
            for (int x = 0; x <= bytFirstArray.GetUpperBound(0); x++)
            {
                if (bytFirstArray[x] != bytSecondArray[x]) return false;
            }
            return true;
        }

        public static bool ValidateCrc(byte[] data, byte[] crcSum)
        {
            // crcSum needs at least two bytes and holds the high byte first, matching
            // CRC_GetAsByteArray.
            return Crc(data) == (crcSum[0] * 256 + crcSum[1]);
        }

        /// <summary>
        /// Gets a DateTime value from individual date and time strings.
        /// </summary>
        /// <param name="dateString">A string that represents a date/time (see example in remarks).</param>
        /// <param name="timeString">A string that represents a time (see example in remarks).</param>
        /// <returns>A DateTime value with combined information when all values could be parsed, DateTime.MinValue otherwise.</returns>
        /// <remarks>
        /// Both parsed values need to pass the TryParse method, examples for parsable values are:
        /// dateString: "2008-09-03" or "2008-09-03 10:44:49"
        /// timeString: "10:44:49"
        /// </remarks>
        public static DateTime GetDateTime(string dateString, string timeString)
        {
            var dtParsedDateTime = DateTime.MinValue;
            var tsParsedTime = new TimeSpan(0);

            if (!String.IsNullOrEmpty(dateString))
                DateTime.TryParse(dateString, out dtParsedDateTime);

            if (!String.IsNullOrEmpty(timeString))
                TimeSpan.TryParse(timeString, out tsParsedTime);

            return GetDateTime(dtParsedDateTime, tsParsedTime);
        }

        public static DateTime GetDateTime(DateTime date, string timeString)
        {
            var parsedTime = new TimeSpan(0);

            if (!String.IsNullOrEmpty(timeString))
                TimeSpan.TryParse(timeString, out parsedTime);

            return GetDateTime(date, parsedTime);
        }

        public static DateTime GetDateTime(string dateString, TimeSpan time)
        {
            var parsedDateTime = DateTime.MinValue;

            if (!String.IsNullOrEmpty(dateString))
                DateTime.TryParse(dateString, out parsedDateTime);

            return GetDateTime(parsedDateTime, time);
        }

        public static DateTime GetDateTime(DateTime date, TimeSpan time)
        {
            // Any time part of date is dropped before time is added. An unparsable date string
            // leaves DateTime.MinValue as the date.
            var dateTime = date.Date;
            dateTime = dateTime.Add(time);
            return dateTime;
        }

        // time stuff

        public static string GetFormattedDateTimeStamp(DateTime timestamp, bool showMilliSeconds, char msSeparator = ',')
        {
            return !showMilliSeconds ? string.Format("{0:d} {0:T}", timestamp) : string.Format("{0:d} {0:T}{1}{0:fff}", timestamp, msSeparator);
        }

        public static string GetFormattedTimeStamp(Int64 seconds, bool appendUnit, bool returnEmptyStringOnZero)
        {
            return GetFormattedTimeStamp(seconds, -1, ',', appendUnit, returnEmptyStringOnZero);
        }

        public static string GetFormattedTimeStamp(Int64 seconds, int milliSeconds = -1, char msSeparator = ',', bool appendUnit = false, bool returnEmptyStringOnZero = false)
        {
            // The empty result applies only when no positive milliseconds are given; otherwise
            // zero prints as "00:00:00".
            if (seconds == 0 && milliSeconds < 1)
                if (returnEmptyStringOnZero) return string.Empty;

            var negativeChangeIndicator = string.Empty;
            var unit = appendUnit ? " h" : string.Empty;

            if (seconds < 0)
                negativeChangeIndicator = "-";

            seconds = Math.Abs(seconds);

            // hours
            var hours = (int)(seconds / 3600);
            seconds -= hours * 3600;

            // minutes
            var minutes = (int)(seconds / 60);
            seconds -= minutes * 60;

            // -1 is the marker for omitting the milliseconds part.
            if (milliSeconds == -1)
                return string.Format("{0}{1:#00}:{2:00}:{3:00}{4}", negativeChangeIndicator, hours, minutes, seconds, unit);

            return string.Format("{0}{1:#00}:{2:00}:{3:00}{4}{5:000}{6}", negativeChangeIndicator, hours, minutes, seconds, msSeparator, milliSeconds, unit);
        }

        public static string GetFormattedTimeStamp(DateTime timestamp, bool showMilliSeconds, char msSeparator = ',')
        {
            return !showMilliSeconds ? string.Format("{0:T}", timestamp) : string.Format("{0:T}{1}{0:fff}", timestamp, msSeparator);
        }

        public static string GetFormattedTimeSpan(TimeSpan span, bool showDays, bool showMilliSeconds, char msSeparator)
        {
            if (span == TimeSpan.MinValue || span == TimeSpan.MaxValue)
                return string.Empty;

            string days = string.Empty;
            string ms = string.Empty;
            string changeIndicator = string.Empty;
            // The sign is prefixed once and the parts are printed from the absolute value, so -90
            // s gives "-00:01:30".
            if (span.TotalSeconds < 0)
            {
                span = span.Duration();
                changeIndicator = "-";
            }
            // Days appear only when showDays is set and non-zero; otherwise they are dropped from
            // the output.
            if (showDays && span.Days != 0) days = span.Days + " ";
            if (showMilliSeconds) ms = string.Format("{1}{0:000}", span.Milliseconds, msSeparator);

            return string.Format("{5}{0}{1:00}:{2:00}:{3:00}{4}", days, span.Hours, span.Minutes, span.Seconds, ms, changeIndicator);
        }

        public static string GetFormattedTimeSpan(TimeSpan span, char msSeparator, bool showMilliSeconds, bool appendUnit, bool returnEmptyStringOnZero)
        {
            if (span == TimeSpan.MinValue || span == TimeSpan.MaxValue)
                return string.Empty;

            if (span.Ticks == 0)
                if (returnEmptyStringOnZero) return string.Empty;

            var negativeChangeIndicator = string.Empty;

            if (span.TotalSeconds < 0)
            {
                negativeChangeIndicator = "-";
                span = span.Duration();
            }

            var unit = appendUnit ? " h" : string.Empty;

            // TotalHours folds days into hours, so 1 day 2 hours prints as "26:00:00". The other
            // overload prints days separately instead.
            var hours = (int)span.TotalHours;
            var minutes = span.Minutes;
            var seconds = span.Seconds;
            var milliSeconds = span.Milliseconds;

            if (!showMilliSeconds)
                return string.Format("{0}{1:#00}:{2:00}:{3:00}{4}", negativeChangeIndicator, hours, minutes, seconds, unit);

            return string.Format("{0}{1:#00}:{2:00}:{3:00}{4}{5:000}{6}", negativeChangeIndicator, hours, minutes, seconds, msSeparator, milliSeconds, unit);
        }

        public static string GetDayOfWeekStringByDate(DateTime dateValue)
        {
            // Two letters per day, indexed by DayOfWeek where Sunday is 0.
            return "SoMoDiMiDoFrSa".Substring(Convert.ToInt32(dateValue.DayOfWeek) * 2, 2);
        }

        /// <summary>
        /// Converts the system time that a punch makes into a DateTime value.
        /// </summary>
        /// <param name="punchData">An array of bytes that features at least four elements.</param>
        /// <param name="fractionType">The fraction type that is used to calculate the milliseconds.</param>
        /// <returns>A valid DateTime object with the corresponding system date and time.</returns>
        public static DateTime GetDateTimeFrom4BytePunchData(byte[] punchData, FractionType fractionType)
        {
            // get first part of DOW (Day Of Week)
            byte bytDOW = Convert.ToByte((punchData[0] & 0xE) / 0x2);

            // get part of seconds (two bytes)
            int iSeconds = punchData[1] * 256 + punchData[2];

            // get second fraction
            int iSecondFraction = punchData[3];

            // calculate 12h to 24h value
            bool is12H = (punchData[0] & 0x1) == 0x1;

            // Byte 0 holds the day of week in bits 1-3 and the PM flag in bit 0. Bytes 1-2 hold
            // big-endian seconds and byte 3 the fraction, e.g. 0x01 0x2C is 300 s, or 00:05:00.
            // 12-hour notation is always applied here.
            return GetDateTimeFromSiTime(iSeconds, iSecondFraction, bytDOW, (int)fractionType, true, is12H);
        }

        /// <summary>
        /// Returns a DateTime object that holdes the system date and time calculates from a SI time string.
        /// </summary>
        /// <param name="seconds">Seconds that have passed since midnight.</param>
        /// <param name="secondsFraction">Fractional part of the seconds value.</param>
        /// <param name="dayOfWeek">Day of week.</param>
        /// <param name="fractionsPerSecond"></param>
        /// <param name="use12HNotation"></param>
        /// <param name="isPostMeridiem"></param>
        /// <returns>A valid DateTime object with the corresponding system date and time.</returns>
        public static DateTime GetDateTimeFromSiTime(int seconds, int secondsFraction, byte dayOfWeek, int fractionsPerSecond, bool use12HNotation, bool isPostMeridiem)
        {
            double milliSeconds = 0;
            if (fractionsPerSecond != 0)
                milliSeconds = Convert.ToDouble(secondsFraction) / Convert.ToDouble(fractionsPerSecond);
            if (secondsFraction != 0) // only subtract if fraction is not zero to preserve a value without fraction
                milliSeconds -= 0.0005; // subtract 0.0005 to eliminate any convertion imprecisions 
            milliSeconds *= 1000;

            // determine date in this week that matches the day of Week given
            DateTime calcDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            // For a dayOfWeek of 0..7 the resulting date is always today or one of the six days
            // before it. The punch carries no week, so older punches land in the current week.
            int diff = (int)DateTime.Now.DayOfWeek - dayOfWeek;
            if (diff < 0) diff += 7; // just to make sure
            // Time is added after midnight of the matched day; the PM flag adds 12 hours before
            // the seconds are added.
            calcDate = calcDate.Subtract(new TimeSpan(diff, 0, 0, 0));

            // correct 12h to 24h value (last value in byte 0)
            if (use12HNotation)
                if (isPostMeridiem) // true if in the range 12:00-23:59
                    calcDate = calcDate.AddHours(12);

            // add time of day
            calcDate = calcDate.AddSeconds(seconds);
            calcDate = calcDate.AddMilliseconds(milliSeconds);

            return calcDate;
        }

        /// <summary>
        /// Returns the SI CRC of the given bytes.
        /// </summary>
        /// <param name="bytData">Array of bytes to calculate the checksum from.</param>
        /// <returns>The CRC-16 value.</returns>
        public static int Crc(byte[] bytData)
        {
            if (bytData.Length < 2) return 0;
            // Fewer than two bytes give 0; exactly two bytes are returned as their big-endian
            // value, e.g. {0x12, 0x34} gives 0x1234.
            int iPosData = 1;

            // init crc
            int iCrc = bytData[iPosData - 1];
            iCrc *= 0x100;
            iPosData++;
            iCrc += bytData[iPosData - 1];
            if (bytData.Length == 2) return iCrc;

            // calculate crc
            iPosData = 3;
            // Data is consumed as big-endian 16-bit words. The bound runs past the end so that
            // trailing zero words are fed through the register after the last data word.
            for (; iPosData <= bytData.Length + 2; iPosData++)
            {
                int iData;

                if (iPosData < bytData.Length)
                {
                    // get value
                    iData = bytData[iPosData - 1];
                    iData *= 0x100;
                    iPosData++;
                    iData += bytData[iPosData - 1];
                }
                else
                {
                    // An odd-length array ends on a single byte, which becomes the high byte of a
                    // word with a zero low byte.
                    if (iPosData == bytData.Length)
                    {
                        // get value
                        iData = bytData[iPosData - 1];
                        iData *= 0x100;
                    }
                    else
                    {
                        // Past the end of the data a zero word is shifted in.
                        iData = 0;
                    }
                    // This skip, together with the loop increment, advances past the padded word
                    // so the loop ends after it.
                    iPosData += 2;
                }

                // crc calculation
                for (int x = 0; x <= 15; x++)
                {
                    // Each word is shifted in most significant bit first over 16 steps. The
                    // register is kept to 16 bits by masking with 0xffff after every step.
                    if (Convert.ToBoolean(iCrc & 0x8000))
                    {
                        // highest crc bit is 1
                        iCrc = (iCrc + iCrc) & 0xffff;
                        if (Convert.ToBoolean(iData & 0x8000))
                        {
                            iCrc = Convert.ToInt32((iCrc + 1) & 0xffff);
                        }

                        iCrc = Convert.ToInt32((iCrc ^ 0x8005) & 0xffff);
                    }
                    else
                    {
                        // highest crc bit is 0
                        iCrc = Convert.ToInt32((iCrc + iCrc) & 0xffff);
                        if (Convert.ToBoolean(iData & 0x8000))
                        {
                            iCrc = Convert.ToInt32((iCrc + 1) & 0xffff);
                        }
                    }
                    iData = Convert.ToInt32((iData + iData) & 0xffff);
                }
            }

            // return
            return iCrc;
        }

        /// <summary>
        /// Returns an array of the given length with every byte set to the given value.
        /// </summary>
        public static byte[] CreateInitializedByteArray(int length, byte value)
        {
            var bytes = new byte[length];
            for (var i = 0; i < length; i++)
                bytes[i] = value;
            return bytes;
        }

        /// <summary>
        /// Converts an integer representing a CRC into a byte array.
        /// </summary>
        /// <param name="iCrc">The CRC value</param>
        /// <returns>Array of bytes containing the CRC's highbyte and lowbyte.</returns>
        public static byte[] CRC_GetAsByteArray(int iCrc)
        {
            // High byte first, e.g. 0x1234 gives {0x12, 0x34}. Only the low 16 bits are used.
            return new byte[]
                  {
                      Convert.ToByte((iCrc & 0xFF00) / 0x100),
                      Convert.ToByte(iCrc & 0xFF)
                  };
        }

        /// <summary>
        /// Returns a binary string converted from the specified hexadecimal string.
        /// Bytes must be delimited by a space character.
        /// </summary>
        /// <param name="hexString">The hexadecimal bytes that shall be converted into a string (must be space-delimited).</param>
        /// <returns>String, representing the hexadecimal bytes converted as chars.</returns>
        public static string HexStringToBinaryString(string hexString)
        {
            return HexStringToBinaryString(hexString, " ");
        }

        /// <summary>
        /// Returns a binary string converted from the specified hexadecimal string and an optional delimiter string.
        /// </summary>
        /// <param name="hexString">The hexadecimal bytes that shall be converted into a string (delimited by 'delimiter').</param>
        /// <param name="delimiter">The string that is used for delimiting the hex bytes or NULL to use no delimiter.</param>
        /// <returns>A binary string converted from the specified hexadecimal string.</returns>
        public static string HexStringToBinaryString(string hexString, string delimiter)
        {
            var bytes = _hexStringToByteArray(hexString, delimiter);
            return Encoding.Default.GetString(bytes);
        }

        /// <summary>
        /// Returns a byte array, converted from the specified hexadecimal string.
        /// Bytes must be delimited by a space character.
        /// </summary>
        /// <param name="hexString">The string of hexadecimal bytes that shall be converted into a byte array (must be space-delimited).</param>
        /// <returns>An array of bytes, representing the hexadecimal string.</returns>
        public static byte[] HexStringToByteArray(string hexString)
        {
            return _hexStringToByteArray(hexString, " ");
        }

        /// <summary>
        /// Returns a byte array, converted from the specified hexadecimal string and an optional delimiter string.
        /// </summary>
        /// <param name="hexString">The string of hexadecimal bytes that shall be converted into a byte array (delimited by 'delimiter').</param>
        /// <param name="delimiter">The string that is used for delimiting the hex bytes or NULL to use no delimiter.</param>
        /// <returns>An array of bytes, representing the specified hexadecimal string.</returns>
        public static byte[] HexStringToByteArray(string hexString, string delimiter)
        {
            return _hexStringToByteArray(hexString, delimiter);
        }



        /// <summary>
        /// Returns a space-delimited string of hexadecimal values from a specified array of bytes.
        /// <param name="binaryArray">Array of bytes to convert to hexadecimal representation.</param>
        /// <param name="delimiter">The string that is used for delimiting the many bytes.</param>
        /// <returns>A string representing the specified array of bytes as hexadecimal values (delimited by specified string).</returns>
        /// </summary>
        public static string BinaryToHexString(byte[] binaryArray, string delimiter = " ")
        {
            string result = "";
            for (int x = 0; x <= binaryArray.GetUpperBound(0); x++)
            {
                string strTemp = string.Format("{0:X2}", binaryArray[x]);
                // X2 already gives two digits, so the padding adds nothing here. Trim removes the
                // trailing delimiter only when it is whitespace.
                result += (new string('0', 2 - strTemp.Length) + strTemp + delimiter);
            }
            return result.Trim();
        }


        public static byte GetCardFamilyFromSiid(string siid)
        {
            if (!uint.TryParse(siid, out uint iSiid)) return 0;
            return GetCardFamilyFromSiid(iSiid);
        }

        public static byte GetCardFamilyFromSiid(uint siid)
        {

            // The ranges are disjoint, so check order does not change the result. Unknown numbers
            // also yield 0, the same as card 5 and card 6.
            if ((siid >= 1 & siid <= 65000) || // card 5 series
                (siid >= 200001 & siid <= 265000) || // card 5 series
                (siid >= 300001 & siid <= 365000) || // card 5 series
                (siid >= 400001 & siid <= 465000) || // card 5 series
                (siid >= 500000 & siid <= 999999) || // card 6 series
                (siid >= 3000000 & siid <= 3999999) || (siid >= 5373953 & siid <= 5438952) || (siid >= 5570561 & siid <= 5635560)) // card 5 series
                    return 0;

            if (siid >= 1000000 & siid <= 1999999) // card 9 series
                return 1;

            if ((siid >= 2000000 & siid <= 2799999) || // card 8 series
                (siid >= 2800000 & siid <= 2999999)) // comcard up series
                    return 2;

            if (siid >= 4000000 & siid <= 4999999) // pCard series
                return 4;

            if (siid >= 6000000 & siid <= 6999999) // tCard series
                    return 6;

            if ((siid >= 7000000 & siid <= 7999999) || // card 10 series
                (siid >= 8000000 & siid <= 8999999) || // active card series
                siid == 16777215 || // active card series
                (siid >= 9000000 & siid <= 9999999)) // card 11 series
                    return 15;

            if (siid >= 14000000 & siid <= 14999999) // fCard series
                return 14;

            return 0;
        }

        public static CardType GetCardTypeFromSiid(string siid)
        {
            if (!uint.TryParse(siid, out uint iSiid)) return CardType.NotSet;
            return GetCardTypeFromSiid(iSiid);
        }

        public static CardType GetCardTypeFromSiid(uint siid)
        {
            // Unparsable or unmatched numbers give NotSet. GetSiidBytesFromNumber relies on this
            // to reject a number.
            if (siid >= 1 & siid <= 65000) // card 5 series
                return CardType.Card5;

            else if (siid >= 200001 & siid <= 265000) // card 5 series
                return CardType.Card5;

            else if (siid >= 300001 & siid <= 365000) // card 5 series
                return CardType.Card5;

            else if (siid >= 400001 & siid <= 465000) // card 5 series
                return CardType.Card5;

            else if (siid >= 500000 & siid <= 999999)  // card 6 series
                return CardType.Card6;

            else if (siid >= 1000000 & siid <= 1999999) // card 9 series
                return CardType.Card9;

            else if (siid >= 2000000 & siid <= 2799999) // card 8 series
                return CardType.Card8;

            else if (siid >= 2800000 & siid <= 2999999) // comcard up series
                return CardType.ComCardUp;

            else if (siid >= 3000000 & siid <= 3999999)  // card 5 (& comcard & dongle) series
                return CardType.Card5;

            else if (siid >= 4000000 & siid <= 4999999) // pCard series
                return CardType.PCard;

            else if (siid >= 5373953 & siid <= 5438952) // card 5R series
                return CardType.Card_5R;

            else if (siid >= 5570561 & siid <= 5635560) // card 5U series
                return CardType.Card_5U;

            else if (siid >= 6000000 & siid <= 6999999) // tCard series
                return CardType.TCard;

            else if (siid >= 7000000 & siid <= 7999999) // card 10 series
                return CardType.Card10;

            else if ((siid >= 8000000 & siid <= 8999999) || siid == 16777215) // active card series
                return CardType.ActiveCard;

            else if (siid >= 9000000 & siid <= 9999999) // card 11 series
                return CardType.Card11;

            else if (siid >= 14000000 & siid <= 14999999) // fCard series
                return CardType.FCard;

            else
                return CardType.NotSet;
        }

        public static int GetSecondsFromTimeString(string timeString)
        {
            // Null or empty input gives 0, the same as "0".
            if (string.IsNullOrEmpty(timeString))
                return 0;

            int result = 0;
            var strAlpha = timeString.Split(new string[] { ":" }, StringSplitOptions.None);
            for (int x = 0; x < strAlpha.Length; x++)
            {
                if (!int.TryParse(strAlpha[x], out int iValue)) continue;
                // The last part is seconds and each earlier part is worth 60 times more, e.g.
                // "1:02:03" gives 3723. Non-numeric parts count as 0 but keep their position.
                result += iValue * (int)Math.Pow(60.0, (strAlpha.GetUpperBound(0) - x));
            }

            return result;
        }

        public static byte[] GetSiidBytesFromNumber(uint siid, bool requireFixedLength = true)
        {
            var cardType = GetCardTypeFromSiid(siid);
            // Numbers outside every known range return null instead of bytes.
            if (cardType == CardType.NotSet)
                return null;

            var checkCode = -1;
            var offsetSiid = siid;

            if (siid >= 1 && siid <= 65000)
            {
                checkCode = 0;
            }
            else if (siid >= 200001 && siid <= 265000)
            {
                checkCode = 2;
                offsetSiid = siid - 200000;
            }
            else if (siid >= 300001 && siid <= 365000)
            {
                checkCode = 3;
                offsetSiid = siid - 300000;
            }
            else if (siid >= 400001 && siid <= 465000)
            {
                checkCode = 4;
                offsetSiid = siid - 400000;
            }

            // This assumes a little-endian BitConverter; after the reverse the array is
            // big-endian. Byte 0 is then overwritten with the family.
            var b = BitConverter.GetBytes(offsetSiid); // Array.Reverse turns [0] ... [3] into [3] ... [0]
            Array.Reverse(b);
            b[0] = GetCardFamilyFromSiid(siid);

            // For the card 5 ranges, byte 1 carries the series digit and bytes 2-3 the remainder.
            // For example, 212345 becomes offset 12345 = 0x3039, giving {0, 2, 0x30, 0x39}.
            if (checkCode >= 0) b[1] = (byte)checkCode;

            if (requireFixedLength == false)
            {
                // The short form drops byte 0, e.g. {2, 0x30, 0x39}; only the card 5 ranges are
                // shortened.
                if ((siid >= 1 & siid <= 65000) | (siid >= 200001 & siid <= 265000) | // card 5 series 
                    (siid >= 300001 & siid <= 365000) | (siid >= 400001 & siid <= 465000))  // card 5 series
                    b = new byte[]
                        {
                            b[1],
                            b[2],
                            b[3]
                        };
            }

            return b;
        }

        public static string GetSiidFromBytes(byte[] cardData)
        {
            int result;
            byte h, m, l;

            switch (cardData.Length)
            {
                // Byte 0 of a four-byte array is ignored.
                case 4:
                    // SI siid is bytes 1-3, byte 0 is check code
                    h = cardData[3];
                    m = cardData[2];
                    l = cardData[1];
                    break;
                case 3:
                    // SI siid is byte 0-2
                    h = cardData[2];
                    m = cardData[1];
                    l = cardData[0];
                    break;
                // Any length other than 3 or 4 yields an empty string.
                default:
                    return string.Empty;
            }

            // l is the most significant of the three identifier bytes. Each branch below must stay
            // the inverse of GetSiidBytesFromNumber.
            if (l == 1)
            {// card 9 etc.
                // When l is 1 it is not added into the value; only m and h count.
                result = Convert.ToInt32(Math.Pow(2.0, 8) * m + h);
            }
            else if (l == 82 | l == 85)
            { // R/U card series
                // 82 and 85 are returned with l as a character prefix and five zero-padded digits.
                result = Convert.ToInt32(Math.Pow(2.0, 8) * m + h);
                // concatenate card family code (as string)
                return $"{Encoding.Default.GetString(new[] { l })}{result:00000}";
            }
            else if (l >= 7)
            {
                // card 5 series with 5th SIID digit
                result = Convert.ToInt32(Math.Pow(2.0, 16) * l + Math.Pow(2.0, 8) * m + h);
            }
            else
            {
                // card 5 series
                result = Convert.ToInt32(100000 * l + Math.Pow(2.0, 8) * m + h);
            }

            return result.ToString(CultureInfo.InvariantCulture);
        }

        public static string BinaryToHexString(string binaryString, string delimiter = " ")
        {
            // declarations
            int x;
            string strTemp;
            string result = "";

            // convert char to hex
            for (x = 0; x <= binaryString.Length - 1; x++)
            {
                strTemp = ((int)binaryString[x]).ToString("X");
                // Each character becomes its hex code, at least two digits, e.g. "A" gives "41".
                result += (strTemp.PadLeft(2, '0') + delimiter);
            }

            // return result
            return result.Trim();
        }

        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                // Existing destination files are not overwritten; CopyTo throws instead.
                file.CopyTo(tempPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                // Each subdirectory recurses with the same flag, so the whole tree is copied.
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }

        #region raw dump feature

        public static bool DumpRawDataToFile(byte[] byteDump, string fileName)
        {
            // Bytes are mapped to characters with the system ANSI code page before being written.
            return DumpRawDataToFile(Encoding.Default.GetString(byteDump), fileName);
        }

        public static bool DumpRawDataToFile(string textDump, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            var path = Path.GetDirectoryName(fileName);

            // A bare file name without a directory part returns false.
            if (string.IsNullOrEmpty(path))
                return false;

            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            try
            {
                // Each dump is appended as one line prefixed by a local timestamp with
                // milliseconds.
                File.AppendAllText(fileName, string.Format("{0:d} {0:T}.{0:fff} ### {1}\n", DateTime.Now, textDump));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region misc stuffs

        /// <summary>
        /// Formats seconds based on a format string
        /// </summary>
        /// <param name="seconds">Seconds to process</param>
        /// <param name="staticFormat">A format string that defines the number of digits for hours, minutes and seconds</param>
        /// <param name="appendUnit">If true, appends a unit such as h to the value</param>
        /// <param name="returnEmptyStringOnZero">If true, returns an empty string when seconds is 0</param>
        /// <returns>Formatted string with number of digits in this format: [#]#h:mm:ss[ h]</returns>
        public static string FormatTimeFromSeconds(int seconds, string staticFormat, bool appendUnit, bool returnEmptyStringOnZero)
        {
            if (seconds == 0)
                if (returnEmptyStringOnZero) return string.Empty;

            var sFormat = string.Empty;
            var sNegativ = string.Empty;

            if (seconds < 0) sNegativ = "-";

            seconds = Math.Abs(seconds);

            if (!string.IsNullOrEmpty(staticFormat))
            {
                staticFormat = staticFormat.ToLower();
                // The letter counts set the zero padding of each field, e.g. "hh:mm:ss" with 3723
                // gives "01:02:03". Every occurrence of the letter is counted, not only adjacent
                // ones.
                var hh = staticFormat.Split(new char[] { 'h' }).Length - 1; // hours
                var mm = staticFormat.Split(new char[] { 'm' }).Length - 1; // minutes
                var ss = staticFormat.Split(new char[] { 's' }).Length - 1; // seconds

                // protect the default replacements
                staticFormat = staticFormat.Replace("hhh", "h");
                staticFormat = staticFormat.Replace("hh", "h");
                staticFormat = staticFormat.Replace("mm", "m");
                staticFormat = staticFormat.Replace("ss", "s");

                sFormat = hh > 0 ? staticFormat.Replace("h", "{0:" + new string('0', hh) + "}") : staticFormat;
                // Minutes and seconds are replaced in sFormat, which starts from the format string
                // whether or not it contains 'h'.
                if (mm > 0) sFormat = sFormat.Replace("m", "{1:" + new string('0', mm) + "}");
                if (ss > 0) sFormat = sFormat.Replace("s", "{2:" + new string('0', ss) + "}");
                if (appendUnit) sFormat += " h";
            }
            else
            {
                // Without a format, hours have no padding and minutes and seconds have two digits.
                sFormat = "{0}:{1:00}:{2:00}" + (appendUnit ? " h" : string.Empty);
            }

            var hour = seconds / 3600;
            seconds -= hour * 3600;
            var minute = seconds / 60;
            seconds -= minute * 60;

            return sNegativ + string.Format(sFormat, hour, minute, seconds);
        }

        public static bool IsRunningOnBatteryPower()
        {
            var powerLineStatus = SystemInformation.PowerStatus.PowerLineStatus;
            // Unknown power status counts as not on battery.
            return powerLineStatus == PowerLineStatus.Offline;
        }

        #endregion
    }
}
