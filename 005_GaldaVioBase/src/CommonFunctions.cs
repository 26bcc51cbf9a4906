using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml;

namespace GaldaVio.Base
{
    /// <summary>
    /// Small helpers shared by every part: text formatting, joins, time comparison, file names,
    /// XML dates and web responses.
    /// </summary>
    public static class CommonFunctions
    {
        public delegate string GenericJoinDelegate<T>(T item);

        /// <summary>
        /// Turns an enum member name into display text: underscores become spaces and words are
        /// split where case or letters and digits change, so "DidNotFinish" gives "Did Not
        /// Finish", "BS_CX_Data_Readout" gives "BS CX Data Readout" and "SiCard10" gives "Si Card 10".
        /// </summary>
        public static string FormatEnumName(this string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '_')
                {
                    c = ' ';
                }
                else if (i > 0 && sb.Length > 0 && sb[sb.Length - 1] != ' ')
                {
                    char previous = name[i - 1];
                    bool nextIsLower = i + 1 < name.Length && char.IsLower(name[i + 1]);
                    if ((char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && nextIsLower)))
                        || (char.IsDigit(c) && char.IsLetter(previous)))
                    {
                        sb.Append(' ');
                    }
                }
                if (c != ' ' || (sb.Length > 0 && sb[sb.Length - 1] != ' '))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString().Trim();
        }

        public static string GenericJoin<T>(string separator, IEnumerable<T> items, GenericJoinDelegate<T> toString)
        {
            List<string> strings = new List<string>();
            foreach (T item in items)
            {
                strings.Add(toString(item));
            }
            return string.Join(separator, strings.ToArray());
        }

        public static string GenericJoin<T>(this IEnumerable<T> items, string separator, GenericJoinDelegate<T> toString)
        {
            return GenericJoin(separator, items, toString);
        }

        public static string IntJoin(string separator, int[] items)
        {
            return string.Join(separator, Array.ConvertAll(items, item => item.ToString(CultureInfo.InvariantCulture)));
        }

        public static string ObjectJoin(string separator, object[] items)
        {
            return string.Join(separator, Array.ConvertAll(items, item => item == null ? string.Empty : item.ToString()));
        }

        /// <summary>
        /// Orders two times, earlier first. A null time sorts after every time, or before every
        /// time when nullIsLowest is set; two nulls are equal.
        /// </summary>
        public static int CompareTimes(TimeSpan? x, TimeSpan? y, bool nullIsLowest = false)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return nullIsLowest ? -1 : 1;
            }
            if (y == null)
            {
                return nullIsLowest ? 1 : -1;
            }
            return x.Value.CompareTo(y.Value);
        }

        public static string FullDeleteQuestion(string question)
        {
            return question + " The data will be permanently deleted and this cannot be undone.";
        }

        /// <summary>
        /// A number as a place: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st, 102nd.
        /// </summary>
        public static string SmartPosition(this int number)
        {
            int lastTwo = Math.Abs(number) % 100;
            string suffix;
            if (lastTwo >= 11 && lastTwo <= 13)
            {
                suffix = "th";
            }
            else
            {
                switch (lastTwo % 10)
                {
                    case 1: suffix = "st"; break;
                    case 2: suffix = "nd"; break;
                    case 3: suffix = "rd"; break;
                    default: suffix = "th"; break;
                }
            }
            return number.ToString(CultureInfo.InvariantCulture) + suffix;
        }

        public static string NumberCompetitorsSmart(int numberCompetitors)
        {
            return numberCompetitors == 1 ? "1 Competitor" : numberCompetitors + " Competitors";
        }

        public static bool IsInt32(this string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public static bool IsDouble(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        public static string StripNonNumericChars(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if (char.IsDigit(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits text at characters of the given categories (which are dropped) and where letters
        /// and digits meet, so "A-12" and "A12" both give "A" and "12".
        /// </summary>
        public static string[] StringSplitByCharacterType(string text, UnicodeCategory[] splitCategories)
        {
            List<string> segments = new List<string>();
            StringBuilder current = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if (Array.IndexOf(splitCategories, char.GetUnicodeCategory(c)) >= 0)
                {
                    if (current.Length > 0)
                    {
                        segments.Add(current.ToString());
                    }
                    current.Clear();
                    continue;
                }
                if (current.Length > 0 && char.IsDigit(c) != char.IsDigit(current[current.Length - 1]))
                {
                    segments.Add(current.ToString());
                    current.Clear();
                }
                current.Append(c);
            }
            if (current.Length > 0)
            {
                segments.Add(current.ToString());
            }
            return segments.ToArray();
        }

        /// <summary>
        /// Bytes as hexadecimal pairs, for example "02 F0 03".
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            return BitConverter.ToString(bytes).Replace("-", " ");
        }

        public static int Factorial(int number)
        {
            int result = 1;
            for (int i = 2; i <= number; i++)
            {
                result *= i;
            }
            return result;
        }

        /// <summary>
        /// Rounds to a multiple of precision. The rounding type is an enum whose member names say
        /// the direction: Up or Ceiling, Down or Floor, Round or Nearest.
        /// </summary>
        public static decimal ApplyRounding(decimal amount, Enum roundingType, decimal precision)
        {
            if (precision <= 0)
            {
                return amount;
            }
            decimal steps = amount / precision;
            switch (roundingType.ToString())
            {
                case "Up":
                case "Ceiling":
                    steps = Math.Ceiling(steps);
                    break;
                case "Down":
                case "Floor":
                    steps = Math.Floor(steps);
                    break;
                case "Round":
                case "Nearest":
                    steps = Math.Round(steps, MidpointRounding.AwayFromZero);
                    break;
                default:
                    throw new ArgumentException("Unknown rounding type: " + roundingType);
            }
            return steps * precision;
        }

        public static void AddToListIfNotNull<T>(List<T> list, T item)
        {
            if (item != null)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Every value of an enum, as the element type asked for (which may be the nullable enum).
        /// </summary>
        public static T[] GetEnumData<T>(Type enumType)
        {
            List<T> result = new List<T>();
            foreach (object value in Enum.GetValues(enumType))
            {
                result.Add((T)value);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Makes a name safe as a file name (no extension): characters a file name cannot hold
        /// become '_'. For the web, spaces and anything but letters, digits, '-' and '_' do too.
        /// </summary>
        public static string MakeFilenameNoExtension(string name, bool forWeb = false)
        {
            StringBuilder sb = new StringBuilder();
            char[] invalid = Path.GetInvalidFileNameChars();
            foreach (char c in name ?? string.Empty)
            {
                bool bad = Array.IndexOf(invalid, c) >= 0 || c == '\\' || c == '/' || c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|';
                if (forWeb && !(char.IsLetterOrDigit(c) || c == '-' || c == '_'))
                {
                    bad = true;
                }
                sb.Append(bad ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A folder name for the web server: letters, digits, '-' and '_' only.
        /// </summary>
        public static bool ValidateFolderNameHasNoPath(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return false;
            }
            foreach (char c in folderName)
            {
                if (!(char.IsLetterOrDigit(c) || c == '-' || c == '_'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The name for a copy, for example "Copy of X" or "Copy 2 of X", cut to maxLength.
        /// </summary>
        public static string CopyName(string name, int copyNumber, int maxLength)
        {
            string result = "Copy " + (copyNumber > 1 ? copyNumber + " " : string.Empty) + "of " + name;
            return result.Length > maxLength ? result.Substring(0, maxLength) : result;
        }

        /// <summary>
        /// XML date-time text, with sub-seconds only when withFraction is set. The kind is kept:
        /// a UTC time ends in 'Z'.
        /// </summary>
        public static string DateTimeToXmlString(DateTime dateTime, bool withFraction)
        {
            string format = withFraction ? "yyyy-MM-ddTHH:mm:ss.fffffff" : "yyyy-MM-ddTHH:mm:ss";
            if (dateTime.Kind == DateTimeKind.Utc)
            {
                format += "Z";
            }
            return dateTime.ToString(format, CultureInfo.InvariantCulture);
        }

        public static DateTime DateTimeFromXmlString(this string text)
        {
            try
            {
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            }
            catch (FormatException)
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
        }

        /// <summary>
        /// The URL with the parameters appended as an escaped query string.
        /// </summary>
        public static string CreateFullUrl(string url, KeyValuePair<string, string>[] parameters)
        {
            StringBuilder sb = new StringBuilder(url);
            char separator = url.Contains("?") ? '&' : '?';
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                sb.Append(separator);
                sb.Append(Uri.EscapeDataString(parameter.Key));
                sb.Append('=');
                sb.Append(Uri.EscapeDataString(parameter.Value ?? string.Empty));
                separator = '&';
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the response even when the server answers with an error status. When a status is
        /// expected and another comes back, a WebException carries the status and the body.
        /// </summary>
        public static HttpWebResponse GetWebResponse(HttpWebRequest request, HttpStatusCode? expectedStatus = null)
        {
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
            }
            if (expectedStatus != null && response.StatusCode != expectedStatus.Value)
            {
                using (response)
                using (StreamReader reader = new StreamReader(ReadWebResponseAllowForGzip(response)))
                {
                    throw new WebException("Unexpected response " + (int)response.StatusCode + " " + response.StatusDescription + " from " + request.RequestUri + ": " + reader.ReadToEnd(),
                        WebExceptionStatus.ProtocolError);
                }
            }
            return response;
        }

        /// <summary>
        /// The body stream, unzipped when the server sent it gzip-compressed.
        /// </summary>
        public static Stream ReadWebResponseAllowForGzip(HttpWebResponse response)
        {
            Stream stream = response.GetResponseStream();
            if (!string.IsNullOrEmpty(response.ContentEncoding) && response.ContentEncoding.ToLowerInvariant().Contains("gzip"))
            {
                return new GZipStream(stream, CompressionMode.Decompress);
            }
            return stream;
        }
    }
}
