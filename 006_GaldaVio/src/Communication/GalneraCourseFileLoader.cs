/*
 * Parses a text course file of "-KEY=value" lines into a fresh GalneraConfiguration, whose
 * SerializeToByteArray later turns it into device bytes. Load stores the path and runs
 * _loadCourseFile, which resets CourseConfiguration and the key counts, then walks the lines. It
 * skips comments, turns each value into a list of numbers and stores it according to its key.
 * Every problem goes out through ErrorOccured, and warning-level reports also raise WarningsCount.
 * The method returns false only when the file is missing, empty or unreadable; bad lines produce
 * warnings and are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GaldaVio.Common;

namespace GaldaVio.Communication
{
    /// <summary>
    /// Reads a course file of "-KEY=value" lines into a GalneraConfiguration and reports problems
    /// through ErrorOccured.
    /// </summary>
    public class GalneraCourseFileLoader
    {
        /// <summary>
        /// Set by Load just before parsing; _loadCourseFile reads the file from this path.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Counts Warning-level reports only; nothing here resets it, so it keeps growing across
        /// repeated calls to Load.
        /// </summary>
        public int WarningsCount;

        /// <summary>
        /// Replaced at the start of every load, so after a failed load it holds an empty
        /// configuration with an empty Courses list rather than an earlier result.
        /// </summary>
        public GalneraConfiguration CourseConfiguration { get; private set; }

        public event FileLoggerEventHandler ErrorOccured;

        /// <summary>
        ///     Called to fire the event ErrorOccured.
        /// </summary>
        /// <param name="text">The error message.</param>
        /// <param name="level">The message log level.</param>
        private void OnErrorOccured(string text, LogLevel level)
        {
            // Severe reports and exception reports leave the counter unchanged.
            if (level == LogLevel.Warning)
                WarningsCount++;
            // The sender is always null, so handlers must get context from the event arguments.
            ErrorOccured?.Invoke(null, new FileLoggerEventArgs(text, level));
        }

        /// <summary>
        ///     Called to fire the event ErrorOccured.
        /// </summary>
        /// <param name="text">The error message.</param>
        /// <param name="ex">The exception associated to the error message.</param>
        private void OnErrorOccured(string text, Exception ex) =>
            ErrorOccured?.Invoke(null, new FileLoggerEventArgs(text, ex));

        /// <summary>
        /// Maps each parsed key to how many lines used it, including lines whose value is later
        /// rejected; read after the loop to warn about duplicates.
        /// </summary>
        private Dictionary<string, int> _keyOccurences;

        /// <summary>
        ///     Loads a C header file with original golfhat dongle firmware information.
        /// </summary>
        /// <returns>True if the file has been loaded successfully, otherwise false.</returns>
        private bool _loadCourseFile()
        {
            // Courses is created here because the DCn_ branches below call Count and Add on it.
            CourseConfiguration = new GalneraConfiguration()
            {
                Courses = new List<GalneraCourse>()
            };
            if (!File.Exists(FileName))
            {
                OnErrorOccured("File not found.", LogLevel.Severe);
                return false;
            }

            var fi = new FileInfo(FileName);
            if (fi.Length == 0)
            {
                OnErrorOccured("File seems to be empty.", LogLevel.Severe);
                return false;
            }

            string[] lines = null;

            try
            {
                // Encoding.Default matches the encoding SerializeToByteArray uses to turn names
                // back into bytes.
                lines = File.ReadAllLines(FileName, Encoding.Default);
            }
            catch (Exception ex)
            {
                OnErrorOccured("Error loading the file", ex);
                return false;
            }

            if (lines.Length == 0)
            {
                OnErrorOccured("File seems to be empty.", LogLevel.Severe);
                return false;
            }

            var commentMultiLine = false;
            var key = string.Empty;
            var value = string.Empty;

            _keyOccurences = new Dictionary<string, int>();
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim(' ', '\t');

                if (!string.IsNullOrEmpty(line) && line.StartsWith("/*"))
                    commentMultiLine = true;
                if (!string.IsNullOrEmpty(line) && line.StartsWith("*/"))
                    commentMultiLine = false;

                // Inside a block comment only lines starting with "* " are skipped; other text
                // there falls through and, lacking a leading "-", draws a warning.
                if (string.IsNullOrEmpty(line) || line.StartsWith("/*") || line.StartsWith("//") ||
                    line.StartsWith("*/") || (line.StartsWith("* ") & commentMultiLine))
                    continue;
                if (!line.StartsWith("-"))
                {
                    // i is the zero-based array index, so the reported number is one less than the
                    // line number in an editor.
                    OnErrorOccured(string.Format("Line {0} contains invalid data.", i), LogLevel.Warning);
                    continue;
                }

                // Cuts a trailing "//" comment so it does not break the value pattern below.
                if (line.Contains("//"))
                    line = line.Substring(0, line.IndexOf("//", StringComparison.Ordinal)).Trim(' ', '\t');

                var parsedHexValues = new List<ushort>();
                try
                {
                    // Group 1 is the key, made of uppercase letters, digits and underscores; group
                    // 2 is the raw value, limited to digits, hex-style letters, x, commas, spaces,
                    // braces and quotes.
                    var re = new Regex(@"^-([A-Z0-9_]+)=([A-f0-9x,\ \{\}""]+)$");
                    if (!re.IsMatch(line))
                    {
                        OnErrorOccured(string.Format("Line {0} contains invalid data.", i), LogLevel.Warning);
                        continue;
                    }

                    var match = re.Match(line);
                    key = match.Groups[1].Value.ToUpper();
                    value = match.Groups[2].Value;
                    // Spaces and quotes are removed so that "{1, 2}" and "{1,2}" parse the same
                    // way.
                    value = value.Replace(" ", "");
                    value = value.Replace("\"", "");
                    // A value that matches no branch leaves the list empty, and keys that read the
                    // first entry then warn and skip the line.
                    if (Regex.IsMatch(value, @"^[\{]([0-9]{1,3},)+[0-9]{1,3}[\}]$"))
                    {
                        // A braced decimal list needs two or more entries of up to three digits,
                        // so "{5}" matches no branch and leaves the list empty.
                        var args = value.Substring(1, value.Length - 2).Split(',');
                        parsedHexValues.AddRange(args.Select(ushort.Parse));
                    }
                    else if (Regex.IsMatch(value, @"^[\{](0x[A-f0-9]{2},)+0x[A-f0-9]{2}[\}]$"))
                    {
                        var args = value.Substring(1, value.Length - 2).Split(',');
                        // Each entry's "0x" prefix is dropped before base-16 conversion:
                        // "{0x0A,0xFF}" gives 10 and 255.
                        parsedHexValues.AddRange(args.Select(x => Convert.ToUInt16(x.Substring(2), 16)));
                    }
                    else if (Regex.IsMatch(value, @"^0x[A-f0-9]{2}$"))
                    {
                        parsedHexValues.Add(Convert.ToUInt16(value.Substring(2), 16));
                    }
                    else if (Regex.IsMatch(value, @"^[0-9]{1,3}$"))
                    {
                        // Up to three digits, so values from 0 to 999 are possible here.
                        parsedHexValues.Add(ushort.Parse(value));
                    }
                }
                catch (Exception ex)
                {
                    // A value such as "0xZZ" passes the [A-f] class, but Convert throws on it;
                    // this overload does not raise WarningsCount.
                    OnErrorOccured(string.Format("Failed to parse line {0}: {1}", i, lines[i]), ex);
                    continue;
                }

                // Counting happens before the empty-value check, so a rejected line still counts
                // toward duplicates.
                if (!_keyOccurences.ContainsKey(key))
                    _keyOccurences.Add(key, 0);
                _keyOccurences[key]++;

                // These keys read parsedHexValues[0], so an empty list is rejected here; other
                // keys accept it and store an empty array or string.
                if (parsedHexValues.Count == 0 &&
                    (key == "DCOURT_SIZE" || key == "DNUMBER_OF_TEES" || key == "DNUMBER_OF_COURSES" ||
                     Regex.IsMatch(key, @"^DTC[0-7]$")))
                {
                    OnErrorOccured(string.Format("Line {0} contains invalid data.", i), LogLevel.Warning);
                    continue;
                }

                switch (key)
                {
                    case "DGICN":
                        // Example: "{49,50,51,59}" decodes to "123;" and is stored as "123"; the
                        // serializer appends the ';' again.
                        CourseConfiguration.CourseNumber =
                            Encoding.Default.GetString(parsedHexValues.Select(x => (byte)x).ToArray(), 0,
                                parsedHexValues.Count);
                        CourseConfiguration.CourseNumber = CourseConfiguration.CourseNumber.TrimEnd(';');
                        break;
                    case "DCNAME":
                        CourseConfiguration.CourseName =
                            Encoding.Default.GetString(parsedHexValues.Select(x => (byte)x).ToArray(), 0,
                                parsedHexValues.Count);
                        CourseConfiguration.CourseName = CourseConfiguration.CourseName.TrimEnd(';');
                        break;
                    case "DCOURT_SIZE":
                        // The byte cast keeps only the low eight bits, so 300 is stored as 44.
                        CourseConfiguration.CourseSize = (byte)parsedHexValues[0];
                        break;
                    case "DCOURT_PAR":
                        // Any length is kept here; the serializer writes only the first 27 bytes.
                        CourseConfiguration.CoursePar = parsedHexValues.Select(x => (byte)x).ToArray();
                        break;
                    case "DCOURT_TIME":
                        CourseConfiguration.CourseTime = parsedHexValues.Select(x => (byte)x).ToArray();
                        break;
                    case "DNUMBER_OF_TEES":
                        CourseConfiguration.NumberOfTees = (byte)parsedHexValues[0];
                        break;
                    case "DNUMBER_OF_COURSES":
                        CourseConfiguration.NumberOfCourses = (byte)parsedHexValues[0];
                        break;
                    default:
                        if (Regex.IsMatch(key, @"^DTC[0-7]$"))
                        {
                            // The pattern allows only digits 0 to 7, so courseId always fits the
                            // eight-entry TeeColours array.
                            var courseId = int.Parse(Regex.Match(key, @"^DTC([0-7])$").Groups[1].Value);
                            if (courseId < 0 || courseId > 9)
                            {
                                OnErrorOccured(
                                    string.Format("Failed to parse line {0} (index out of bounds): {1}", i, lines[i]),
                                    LogLevel.Warning);
                                continue;
                            }

                            CourseConfiguration.TeeColours[courseId] = (byte)parsedHexValues[0];
                        }
                        else if (Regex.IsMatch(key, @"^DC[0-9]_HOLES$"))
                        {
                            // The greedy ".+" makes the group capture the last digit followed by
                            // at least one character, which for "DC3_HOLES" is 3.
                            var courseId = int.Parse(Regex.Match(key, @"^.+([0-9]).+$").Groups[1].Value);
                            if (courseId < 0 || courseId > 9)
                            {
                                OnErrorOccured(
                                    string.Format("Failed to parse line {0} (index out of bounds): {1}", i, lines[i]),
                                    LogLevel.Warning);
                                continue;
                            }

                            // Grows the list with empty courses up to courseId: on an empty list,
                            // "DC2_HOLES" adds Ids 0, 1 and 2, and courses 0 and 1 keep null
                            // arrays until their own lines appear.
                            if (CourseConfiguration.Courses.Count < courseId + 1)
                                for (var c = CourseConfiguration.Courses.Count; c <= courseId; c++)
                                {
                                    CourseConfiguration.Courses.Add(new GalneraCourse()
                                    {
                                        Id = c
                                    });
                                }
                            CourseConfiguration.Courses[courseId].Holes =
                                parsedHexValues.Select(x => (byte)x).ToArray();
                        }
                        else if (Regex.IsMatch(key, @"^DC[0-9]_INDEX$"))
                        {
                            var courseId = int.Parse(Regex.Match(key, @"^.+([0-9]).+$").Groups[1].Value);
                            if (courseId < 0 || courseId > 9)
                            {
                                OnErrorOccured(
                                    string.Format("Failed to parse line {0} (index out of bounds): {1}", i, lines[i]),
                                    LogLevel.Warning);
                                continue;
                            }

                            if (CourseConfiguration.Courses.Count < courseId + 1)
                                for (var c = CourseConfiguration.Courses.Count; c <= courseId; c++)
                                {
                                    CourseConfiguration.Courses.Add(new GalneraCourse()
                                    {
                                        Id = c
                                    });
                                }
                            CourseConfiguration.Courses[courseId].Indexes =
                                parsedHexValues.Select(x => (byte)x).ToArray();
                        }
                        else if (Regex.IsMatch(key, @"^DC[0-9]_RS$"))
                        {
                            var courseId = int.Parse(Regex.Match(key, @"^.+([0-9]).+$").Groups[1].Value);
                            if (courseId < 0 || courseId > 9)
                            {
                                OnErrorOccured(
                                    string.Format("Failed to parse line {0} (index out of bounds): {1}", i, lines[i]),
                                    LogLevel.Warning);
                                continue;
                            }

                            if (CourseConfiguration.Courses.Count < courseId + 1)
                                for (var c = CourseConfiguration.Courses.Count; c <= courseId; c++)
                                {
                                    CourseConfiguration.Courses.Add(new GalneraCourse()
                                    {
                                        Id = c
                                    });
                                }
                            // Rs keeps full ushort values; a decimal entry such as 500 survives
                            // here, and the serializer writes each value as two bytes.
                            CourseConfiguration.Courses[courseId].Rs = parsedHexValues.ToArray();
                        }
                        else
                        {
                            // An unknown key has already been counted, so it can also trigger the
                            // duplicate warning.
                            OnErrorOccured(
                                string.Format("Failed to parse line {0} (unknown key): {1}", i, lines[i]),
                                LogLevel.Warning);
                        }
                        break;
                }
            }

            // Each later line overwrites the earlier value, so the last declaration of a key wins;
            // this only warns about it.
            foreach (var kvp in _keyOccurences)
            {
                if (kvp.Value <= 1)
                    continue;
                OnErrorOccured(string.Format("Argument {0} is declared more than once ({1} times).", kvp.Key, kvp.Value),
                    LogLevel.Warning);
            }

            // True even when lines were skipped; callers can check WarningsCount to see whether
            // warnings were raised.
            return true;
        }

        /// <summary>
        ///     Loads the golf course configuration file.
        /// </summary>
        /// <param name="fileName">The full path and name to the course configuration file.</param>
        /// <returns>True if the file has been loaded successfully, otherwise false.</returns>
        public bool Load(string fileName)
        {
            FileName = fileName;
            return _loadCourseFile();
        }
    }
}
