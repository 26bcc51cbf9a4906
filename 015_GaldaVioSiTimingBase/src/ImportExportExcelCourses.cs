/*
 * Moves an event's courses, course variants, control masters and course controls between the event
 * and an Excel workbook laid out as one of several fixed sheet combinations. The nested Columns
 * class builds one column layout for a given mix of column sets, and both directions use it, so
 * export and import agree on where each field sits. Import picks the largest sheet combination
 * whose names all appear in the workbook and reads every sheet into rows. It then saves control
 * masters, and after that walks the course-control rows to rebuild courses and variants, one
 * database transaction per row. Export writes one table per sheet, holding the cells that sheet's
 * column sets cover.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using GaldaVio.Base.Measurements;
using GaldaVio.SiTimingBase.CourseConfig;
using GaldaVio.SiTimingBase.CourseVariantConfig;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Static entry points: Import reads a workbook back into an event and Export produces
    /// per-sheet tables. The private Import and Export helpers come in pairs, so most fields are
    /// read back in the same text form they were written in.
    /// </summary>
    public static class ImportExportExcelCourses
    {
        /// <summary>
        /// A named layout of worksheets, each sheet carrying one or more column sets. Instances
        /// come only from GetCombinations, because the constructor is private.
        /// </summary>
        public class SheetCombination
        {
            /// <summary>
            /// Lists the layouts in a fixed order: one, two and three sheets, optionally four, then
            /// control masters only. Import passes true so every layout can be recognised; the flag
            /// only decides whether the four-sheet layout, with variants on a sheet of their own,
            /// is offered. The order only matters to Import when two matching layouts have the same
            /// sheet count, in which case the earlier one is kept.
            /// </summary>
            public static SheetCombination[] GetCombinations(bool includeVariantsSeparately)
            {
                var combinations = new List<SheetCombination>();
                // Everything on one sheet: every course-control row also repeats the fields of its
                // course, its variant and its control master.
                combinations.Add(new SheetCombination("Single Sheet", new Sheet("CourseData", ColumnSets.Course | ColumnSets.CourseVariant | ColumnSets.ControlMaster | ColumnSets.CourseControl)));
                // Courses and variants share one sheet, and control master fields ride along on
                // each course-control row of the second sheet.
                combinations.Add(new SheetCombination("Two Sheets", new Sheet("Courses", ColumnSets.Course | ColumnSets.CourseVariant), new Sheet("Controls", ColumnSets.ControlMaster | ColumnSets.CourseControl)));
                // Control masters get a sheet of their own with one row each, so course-control
                // rows carry only the published code that links them to their master.
                combinations.Add(new SheetCombination("Three Sheets", new Sheet("Courses", ColumnSets.Course | ColumnSets.CourseVariant), new Sheet("ControlMasters", ColumnSets.ControlMaster), new Sheet("CourseControls", ColumnSets.CourseControl)));
                // Same as the three-sheet layout but with variants split off from courses, so each
                // course's own fields are held once on the Courses sheet.
                if (includeVariantsSeparately)
                    combinations.Add(new SheetCombination("Four Sheets", new Sheet("Courses", ColumnSets.Course), new Sheet("Variants", ColumnSets.CourseVariant), new Sheet("ControlMasters", ColumnSets.ControlMaster), new Sheet("CourseControls", ColumnSets.CourseControl)));
                // A lone ControlMasters sheet; Import recognises it like any other layout, but
                // only the control master pass finds anything to do.
                combinations.Add(new SheetCombination("Control Masters Only", new Sheet("ControlMasters", ColumnSets.ControlMaster)));
                return combinations.ToArray();
            }

            /// <summary>
            /// The sheets keep the order they are given in, and both Export and Import process them
            /// in that order.
            /// </summary>
            private SheetCombination(string name, params Sheet[] sheets)
            {
                Name = name;
                Sheets = sheets;
            }

            public string Name { get; private set; }
            public Sheet[] Sheets { get; private set; }

            public override string ToString()
            {
                // Gives the layout name followed by each sheet's display text in brackets,
                // separated by commas.
                return Name + " (" + String.Join<Sheet>(", ", Sheets) + ")";
            }
        }

        /// <summary>
        /// One worksheet: the name Import looks for and Export writes, plus the column sets that
        /// decide which columns it has.
        /// </summary>
        public class Sheet
        {
            public Sheet(string name, ColumnSets columnSets)
            {
                Name = name;
                ColumnSets = columnSets;
            }

            public string Name { get; private set; }
            public ColumnSets ColumnSets { get; private set; }

            public override string ToString()
            {
                // Display text goes through the shared name formatter; Import matches worksheets
                // against the raw Name, not against this text.
                return CommonFunctions.FormatEnumName(Name);
            }
        }

        /// <summary>
        /// What Import hands back: the processing result with its errors, and the courses that were
        /// saved with their course fields during this import.
        /// </summary>
        public class ReturnValue
        {
            public ReturnValue(ProcessingResult result, Course[] coursesImported)
            {
                Result = result;
                CoursesImported = coursesImported;
            }

            public ProcessingResult Result { get; private set; }
            public Course[] CoursesImported { get; private set; }
        }

        /// <summary>
        /// Public title of this data format.
        /// </summary>
        public const string Name = "SiTiming Course Data";
        /// <summary>
        /// Cell text for a true flag. Import upper-cases the cell before comparing, so a lower-case
        /// y also counts. Any other text reads as false for interim results, is ignored for
        /// identifier controls and is an error in the excluded column.
        /// </summary>
        private const string BooleanTrue = "Y";
        /// <summary>
        /// Each delimiter is turned into a char array for Split, so a multi-character value would
        /// split on any one of its characters rather than on the whole string.
        /// </summary>
        private const string MeasurementsDelimiter = "~";
        private const string StationsDelimiter = "~";
        private const string ActivitiesDelimiter = "~";

        /// <summary>
        /// Maps the override flag to cell text, true to First and false to Last. Import compares
        /// the upper-cased cell against both results, so the two strings must stay distinct.
        /// </summary>
        private static string PunchTimesOverrideToString(bool value)
        {
            return value == true ? "First" : "Last";
        }

        /// <summary>
        /// Bit flags, and a sheet may hold any union of them. Columns tests some of these unions
        /// through hex masks written out as literals from these values, so changing a value here
        /// would also change what those masks mean.
        /// </summary>
        [Flags]
        public enum ColumnSets
        {
            Course = 1,
            CourseVariant = 2,
            ControlMaster = 4,
            CourseControl = 8
        }

        /// <summary>
        /// Column layout for one mix of column sets. Import and Export both build it from the
        /// sheet's flags, so a sheet written by Export reads back with each value under the same
        /// column. Properties for sets that are not included stay null.
        /// </summary>
        private class Columns : ColumnsBase
        {
            /// <summary>
            /// The literal masks name unions of ColumnSets. 0x0B is Course, CourseVariant and
            /// CourseControl, so any of those sheets gets a course name key column. For example a
            /// ControlMaster-only sheet, value 4, gives 4 &amp; 0x0B = 0 and so has no course name.
            /// </summary>
            public Columns(ColumnSets columnSets)
                : base(false)
            {
                // Course
                if (((int)columnSets & 0x0B) > 0)
                    CourseName = new Column(columns);
                // 0x0A is CourseVariant plus CourseControl. The four-sheet Courses sheet, value 1,
                // therefore has no variant name column, while a Variants sheet or any
                // course-control sheet does.
                if (((int)columnSets & 0x0A) > 0)
                    VariantName = new Column(columns);
                // Only course-control rows carry a control number, which identifies the control
                // within its variant.
                if (columnSets.HasFlag(ColumnSets.CourseControl))
                    Number = new Column(columns);

                // Course fields in a fixed order. The unused placeholders are registered as well
                // and hold their positions, so removing or reordering any line here would move
                // every later column away from where files already written expect it.
                if (columnSets.HasFlag(ColumnSets.Course))
                {
                    // Course
                    ResultMethod = new Column(columns);
                    DrawResolution = new Column(columns);
                    Measurements = new Column(columns);
                    // Placeholder with no property: Import never reads its cell and Export leaves
                    // it empty.
                    new NotUsedColumn(columns);
                    ComplexScoringConfigCourseSettings = new Column(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                }

                // Variant fields; only the multi-discipline score config is read or written, and
                // the rest are placeholders.
                if (columnSets.HasFlag(ColumnSets.CourseVariant))
                {
                    // Course Variant
                    new NotUsedColumn(columns);
                    MultiDisciplineScoreConfig = new Column(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                }

                // Control Master
                if (((int)columnSets & 0x0C) > 0) // might need Course Control details
                    PublishedCode = new Column(columns);
                // The published code column comes from mask 0x0C, ControlMaster plus
                // CourseControl, because course-control rows need it to find their master even
                // when the master's own fields live on another sheet. The remaining control master
                // fields appear only where the ControlMaster set itself is present.
                if (columnSets.HasFlag(ColumnSets.ControlMaster))
                {
                    // A tilde-separated list of stations, parsed in Import and joined in
                    // ExportControlMasterColumns.
                    Stations = new Column(columns);
                    Description = new Column(columns);
                    ShortDescription = new Column(columns);
                    InterimResults = new Column(columns);
                    PunchingWindow = new Column(columns);
                    PunchTimeOverride = new Column(columns);
                    StopControl = new Column(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                }

                // Course Control
                if (columnSets.HasFlag(ColumnSets.CourseControl))
                {
                    // Course control fields, the widest block. Several of them are only read or
                    // written when the course or the event has the matching option turned on.
                    PublishedNumber = new Column(columns);
                    ControlType = new Column(columns);
                    Excluded = new Column(columns);
                    MissedPenalty = new Column(columns);
                    VisitedBonus = new Column(columns);
                    ScorePoints = new Column(columns);
                    Discipline = new Column(columns);
                    StageName = new Column(columns);
                    Activities = new Column(columns);
                    NumberToPunch = new Column(columns);
                    MinLegTime = new Column(columns);
                    BlockPunchesBefore = new Column(columns);
                    BlockPunchesAfter = new Column(columns);
                    CourseControlDescription = new Column(columns);
                    new NotUsedColumn(columns);
                    IdentifierControl = new Column(columns);
                    TimePrecendence = new Column(columns);
                    TimeLimitConfig = new Column(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    ComplexScoringConfigControlSettings = new Column(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                    new NotUsedColumn(columns);
                }
            }

            /// <summary>
            /// Each property stays null when its column set is absent, so code must only touch
            /// columns for the sets the sheet carries. Each column's Number is the index into a
            /// row's cells.
            /// </summary>
            public Column CourseName { get; private set; }
            public Column VariantName { get; private set; }
            public Column Number { get; private set; }
            public Column ResultMethod { get; private set; }
            public Column DrawResolution { get; private set; }
            public Column Measurements { get; private set; }
            public Column ComplexScoringConfigCourseSettings { get; private set; }
            public Column MultiDisciplineScoreConfig { get; private set; }
            public Column PublishedCode { get; private set; }
            public Column Stations { get; private set; }
            public Column Description { get; private set; }
            public Column ShortDescription { get; private set; }
            public Column InterimResults { get; private set; }
            public Column StopControl { get; private set; }
            public Column PunchingWindow { get; private set; }
            public Column PunchTimeOverride { get; private set; }
            public Column PublishedNumber { get; private set; }
            public Column ControlType { get; private set; }
            public Column Excluded { get; private set; }
            public Column MissedPenalty { get; private set; }
            public Column VisitedBonus { get; private set; }
            public Column ScorePoints { get; private set; }
            public Column Discipline { get; private set; }
            public Column StageName { get; private set; }
            public Column Activities { get; private set; }
            public Column NumberToPunch { get; private set; }
            public Column MinLegTime { get; private set; }
            public Column BlockPunchesBefore { get; private set; }
            public Column BlockPunchesAfter { get; private set; }
            public Column CourseControlDescription { get; private set; }
            public Column IdentifierControl { get; private set; }
            public Column TimePrecendence { get; private set; }
            public Column TimeLimitConfig { get; private set; }
            public Column ComplexScoringConfigControlSettings { get; private set; }

            /// <summary>
            /// Columns whose values identify a row in error messages; this is handed to
            /// CSV.ReadExcel. Course name, variant name and control number are used when present,
            /// so for example a course-control sheet gives all three.
            /// </summary>
            public int[] KeyColumnsForErrors
            {
                get
                {
                    var columnNumbers = new List<int>();
                    if (CourseName != null)
                        columnNumbers.Add(CourseName.Number);
                    if (VariantName != null)
                        columnNumbers.Add(VariantName.Number);
                    if (Number != null)
                        columnNumbers.Add(Number.Number);

                    // The published code is used only when there are no course keys, which with
                    // these masks means a sheet holding the ControlMaster set alone; there each
                    // row is identified by its code.
                    if (PublishedCode != null && columnNumbers.Count == 0)
                        columnNumbers.Add(PublishedCode.Number);

                    return columnNumbers.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads a workbook into the event in three stages: choose a sheet layout from the
        /// worksheet names, read every sheet of that layout into rows, then import them. Control
        /// masters are saved before any course-control row is handled, because each course control
        /// looks up its master by published code. Data problems are collected in the result rather
        /// than stopping the import, and a bad cell usually adds an error while the rest of its row
        /// still goes in.
        /// </summary>
        public static ReturnValue Import(Application application, Event eventObj, string filename)
        {
            var result = new ProcessingResult(application, "Import SiTiming Course Data");

            // Courses saved with their course fields in this run, each mapped to the row those
            // fields came from. Later rows of the same course are checked against that row, and
            // the keys become the returned list.
            var coursesImported = new Dictionary<Course, CSV.Row>();

            // Stays null until a layout matches; after that, its length is used to keep the
            // largest match.
            Sheet[] sheets = null;

            // Name of the only worksheet, kept as a fallback for a one-sheet workbook whose sheet
            // has a name no layout uses.
            string singleCourseSheet = null;
            // The workbook is opened here only to list worksheet names; the rows are read later by
            // CSV.ReadExcel from the same file.
            using (Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                using (var package = new ExcelPackage(stream))
                {
                    // Worksheets are indexed from 1 here, so this takes the workbook's single
                    // sheet.
                    if (package.Workbook.Worksheets.Count == 1)
                        singleCourseSheet = package.Workbook.Worksheets[1].Name;

                    // A layout matches when every one of its sheet names exists in the workbook,
                    // compared exactly and with case significant.
                    foreach (var combination in SheetCombination.GetCombinations(true))
                    {
                        bool allFound = true;
                        foreach (var sheet in combination.Sheets)
                        {
                            bool found = false;
                            foreach (var worksheet in package.Workbook.Worksheets)
                            {
                                if (worksheet.Name == sheet.Name)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (found == false)
                            {
                                allFound = false;
                                break;
                            }
                        }
                        if (allFound == true)
                        {
                            // Keeps the match with the most sheets. For example a workbook with
                            // Courses, Controls, ControlMasters and CourseControls matches both
                            // the two- and three-sheet layouts, and three wins. When counts are
                            // equal, the layout found first stays.
                            if (sheets == null || sheets.Length < combination.Sheets.Length)
                                sheets = combination.Sheets;
                        }
                    }
                }
            }

            // A one-sheet workbook that matched nothing is read as the single-sheet layout, under
            // whatever name the sheet has.
            if (sheets == null && String.IsNullOrEmpty(singleCourseSheet) == false)
                sheets = new Sheet[] { new Sheet(singleCourseSheet, ColumnSets.Course | ColumnSets.CourseVariant | ColumnSets.ControlMaster | ColumnSets.CourseControl) };

            // Nothing is imported and the returned course list is empty.
            if (sheets == null)
                result.AddError("Cannot find any compatible combination of worksheets!");
            else
            {
                // Both maps are keyed by the Sheet objects of the chosen layout, so the lookups in
                // both passes below stay in step.
                var sheetToColumns = new Dictionary<Sheet, Columns>();
                var csvs = new Dictionary<Sheet, CSV>();
                foreach (var sheet in sheets)
                {
                    sheetToColumns.Add(sheet, new Columns(sheet.ColumnSets));
                    // Each sheet is read as rows as wide as its layout, with the key columns
                    // passed in so that errors can name the row.
                    csvs.Add(sheet, CSV.ReadExcel(filename, sheet.Name, sheetToColumns[sheet].NumberColumns, true, sheetToColumns[sheet].KeyColumnsForErrors));
                }

                // Control master pass. A sheet takes part when it carries the ControlMaster set:
                // ControlMasters in three or four sheets, Controls in two sheets, and the single
                // sheet, where the same master may appear on many rows.
                foreach (var sheet in sheets)
                    if (sheet.ColumnSets.HasFlag(ColumnSets.ControlMaster))
                    {
                        // Masters created or rewritten by this pass, each mapped to its first row;
                        // a later row with the same code is only checked for consistency against
                        // it. The map is kept per sheet.
                        var controlMastersImported = new Dictionary<ControlMaster, CSV.Row>();
                        foreach (var row in csvs[sheet].Rows)
                        {
                            // Blank lines are skipped, as they also are in the course-control
                            // pass.
                            if (CSV.IsLineEmpty(row))
                                continue;

                            // Runs when a save transaction fails: it marks the whole result failed
                            // and records the error against this row.
                            Database.TransactionFailDelegate fail = null;
                            fail = (e) =>
                            {
                                result.Failed = true;
                                result.AddError(e, row);
                            };

                            // The published code is the key. A master already in the event is
                            // reused, and its fields are overwritten from this row.
                            ControlMaster controlMaster = eventObj.GetControlMasterByPublishedCode(row.Contents[sheetToColumns[sheet].PublishedCode.Number]);
                            var existing = controlMaster != null;

                            // existing ends up true only for a master saved earlier in this same
                            // pass. A master that was in the event before the import counts as not
                            // existing, so the first row for it rewrites its fields, and later
                            // rows with its code are then checked against that first row.
                            if (controlMaster == null)
                            {
                                controlMaster = new ControlMaster(eventObj, false);
                                controlMaster.PublishedCode = row.Contents[sheetToColumns[sheet].PublishedCode.Number];
                                existing = false;
                            }
                            else
                                existing = controlMastersImported.ContainsKey(controlMaster);

                            // Every field below follows one rule: for an existing master the cell
                            // is compared with the master's first row, otherwise it is parsed and
                            // assigned. An empty stations cell clears the stations.
                            if (existing)
                                ImportCheckField(result, sheetToColumns[sheet], controlMastersImported[controlMaster], row, sheetToColumns[sheet].Stations.Number);
                            else if (String.IsNullOrEmpty(row.Contents[sheetToColumns[sheet].Stations.Number]))
                                controlMaster.StationsConfig = null;
                            else
                            {
                                // Parses a tilde list. A piece that is a whole integer becomes a
                                // plain Station with that code. Otherwise it must begin with a
                                // station mode's name or short form, optionally followed by a
                                // number or, in SIAC function mode, a function code name. For
                                // example the cell 31~32 gives two stations with codes 31 and 32.
                                var stations = new List<ControlMasterConfig.Station>();
                                // Empty pieces are dropped, so doubled or trailing tildes add no
                                // stations.
                                var stationStrings = row.Contents[sheetToColumns[sheet].Stations.Number].Split(StationsDelimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                foreach (var stationString in stationStrings)
                                {
                                    var station = new ControlMasterConfig.Station();
                                    int electronicCode;
                                    if (Int32.TryParse(stationString, out electronicCode))
                                    {
                                        station.ElectronicCode = electronicCode;
                                        station.StationMode = StationMode.Station;
                                    }
                                    else
                                    {
                                        var found = false;
                                        // Modes are tried in enum order, and the first one whose
                                        // name or short form starts the piece wins.
                                        foreach (StationMode stationMode in Enum.GetValues(typeof(StationMode)))
                                        {
                                            string code = null;
                                            // The full mode name is compared case-insensitively;
                                            // the short form is compared against the upper-cased
                                            // piece exactly as it is returned.
                                            if (stationString.ToUpper().StartsWith(stationMode.ToString().ToUpper()))
                                                code = stationString.Substring(stationMode.ToString().Length);
                                            else if (stationString.ToUpper().StartsWith(StationModeConstants.GetStationModeShort(stationMode)))
                                                code = stationString.Substring(StationModeConstants.GetStationModeShort(stationMode).Length);
                                            if (code != null)
                                            {
                                                station.StationMode = stationMode;
                                                found = true;

                                                // The text after the mode is trimmed; if nothing is
                                                // left, the station has a mode and no code.
                                                code = code.Trim();
                                                if (String.IsNullOrEmpty(code))
                                                    break;

                                                // A number after the mode becomes the electronic
                                                // code.
                                                if (Int32.TryParse(code, out electronicCode))
                                                    station.ElectronicCode = electronicCode;
                                                else
                                                {
                                                    // Non-numeric text must be a SiacFunctionCodes name.
                                                    // It is accepted only with the SIAC function mode
                                                    // and is stored as its integer value.
                                                    SiacFunctionCodes siacFunctionCode;
                                                    if (Enum.TryParse(code, out siacFunctionCode))
                                                    {
                                                        if (stationMode != StationMode.SiACfunctions)
                                                            result.AddError("Found SIAC function code when station mode is not SIAC function!", row);
                                                        else
                                                            station.ElectronicCode = (int)siacFunctionCode;
                                                    }
                                                    else
                                                        result.AddError("Unrecognised text in station after the mode.", row);
                                                }

                                                // Stops at the first matching mode even when its
                                                // code was rejected, so later modes are not tried.
                                                break;
                                            }
                                        }
                                        // No mode prefix matched, so the station keeps neither a
                                        // code nor a mode and is dropped below.
                                        if (found == false)
                                            result.AddError("Unrecognised text in station.", row);
                                    }

                                    // Drops pieces that produced nothing, so an unreadable piece
                                    // adds an error but no empty station.
                                    if ((station.ElectronicCode == null) && (station.StationMode == null))
                                        continue;

                                    stations.Add(station);
                                }
                                controlMaster.StationsConfig = stations.ToArray();
                            }

                            if (existing)
                                ImportCheckField(result, sheetToColumns[sheet], controlMastersImported[controlMaster], row, sheetToColumns[sheet].Description.Number);
                            else
                                controlMaster.Description = row.Contents[sheetToColumns[sheet].Description.Number];

                            // Short descriptions are read only when the event's naming model
                            // allows them; otherwise the column is ignored.
                            if (eventObj.ControlNamingModel.AllowShortDescription)
                            {
                                if (existing)
                                    ImportCheckField(result, sheetToColumns[sheet], controlMastersImported[controlMaster], row, sheetToColumns[sheet].ShortDescription.Number);
                                else
                                    controlMaster.ShortDescription = row.Contents[sheetToColumns[sheet].ShortDescription.Number];
                            }

                            // Y in any case means true; anything else, an empty cell included,
                            // means false.
                            if (existing)
                                ImportCheckField(result, sheetToColumns[sheet], controlMastersImported[controlMaster], row, sheetToColumns[sheet].InterimResults.Number);
                            else
                                controlMaster.InterimResults = row.Contents[sheetToColumns[sheet].InterimResults.Number].ToUpper() == BooleanTrue;

                            // An empty cell means no window. Invalid text adds an error and also
                            // clears the window, because the null starting value is assigned
                            // either way.
                            if (existing)
                                ImportCheckField(result, sheetToColumns[sheet], controlMastersImported[controlMaster], row, sheetToColumns[sheet].PunchingWindow.Number);
                            else
                            {
                                TimeSpan? punchingWindow = null;
                                if (String.IsNullOrEmpty(row.Contents[sheetToColumns[sheet].PunchingWindow.Number]) == false)
                                {
                                    TimeSpan punchingWindowParsed;
                                    if (TimeSpan.TryParse(row.Contents[sheetToColumns[sheet].PunchingWindow.Number], out punchingWindowParsed) == false)
                                        result.AddError("Punching window not a valid time.", row);
                                    else
                                        punchingWindow = punchingWindowParsed;
                                }
                                controlMaster.PunchWindow = punchingWindow;
                            }

                            // An empty cell clears the override, Last stores false and First
                            // stores true, in any case. Other text adds an error and leaves the
                            // property as it was.
                            if (existing)
                                ImportCheckField(result, sheetToColumns[sheet], controlMastersImported[controlMaster], row, sheetToColumns[sheet].PunchTimeOverride.Number);
                            else
                            {
                                if (String.IsNullOrEmpty(row.Contents[sheetToColumns[sheet].PunchTimeOverride.Number]))
                                    controlMaster.UseMinTimesOverride = null;
                                else if (row.Contents[sheetToColumns[sheet].PunchTimeOverride.Number].ToUpper() == PunchTimesOverrideToString(false).ToUpper())
                                    controlMaster.UseMinTimesOverride = false;
                                else if (row.Contents[sheetToColumns[sheet].PunchTimeOverride.Number].ToUpper() == PunchTimesOverrideToString(true).ToUpper())
                                    controlMaster.UseMinTimesOverride = true;
                                else
                                    result.AddError("Punch Time Override invalid.", row);
                            }

                            // Saves only masters not yet imported in this pass. The success
                            // callback makes this row the reference for later rows with the same
                            // code, so a master whose save failed is not recorded.
                            if (existing == false)
                                eventObj.Database.RunTransaction((transaction) => { controlMaster.SaveAndCheckStopControl(transaction); }, () => { controlMastersImported.Add(controlMaster, row); }, fail);
                        }
                    }

                // Course-control pass. Each sheet with course-control rows is walked in row order,
                // and the course and variant for each row are found by name, either on the same
                // row or on the Courses and Variants sheets.
                foreach (var courseControlsSheet in sheets)
                    if (courseControlsSheet.ColumnSets.HasFlag(ColumnSets.CourseControl))
                    {
                        // Per-sheet state: the variants saved in this pass with their reference
                        // rows, and the variant of the previous row, which decides whether the
                        // next row starts a new course or a new variant.
                        var variantsImported = new Dictionary<CourseVariant, CSV.Row>();
                        CourseVariant lastVariant = null;
                        foreach (var courseControlRow in csvs[courseControlsSheet].Rows)
                        {
                            if (CSV.IsLineEmpty(courseControlRow))
                                continue;

                            Database.TransactionFailDelegate fail = null;
                            fail = (e) =>
                            {
                                result.Failed = true;
                                result.AddError(e, courseControlRow);
                            };

                            CSV.Row courseRow = null;
                            Columns courseColumns = null;
                            CSV.Row courseVariantRow = null;
                            Columns courseVariantColumns = null;

                            // In the single-sheet layout the row itself holds the course and
                            // variant fields.
                            if (courseControlsSheet.ColumnSets.HasFlag(ColumnSets.Course))
                            {
                                courseRow = courseControlRow;
                                courseColumns = sheetToColumns[courseControlsSheet];

                                if (courseControlsSheet.ColumnSets.HasFlag(ColumnSets.CourseVariant))
                                {
                                    courseVariantRow = courseControlRow;
                                    courseVariantColumns = sheetToColumns[courseControlsSheet];
                                }
                            }
                            else
                            {
                                // Otherwise the first sheet with the Course set is searched for a
                                // row with this course name. When that sheet also holds variants,
                                // the variant name must match too, and the one row serves for
                                // both. For example in three sheets, a course-control row for
                                // course A, variant 2 takes the Courses row with A and 2.
                                foreach (var sheet in sheets)
                                    if (sheet.ColumnSets.HasFlag(ColumnSets.Course))
                                    {
                                        courseColumns = sheetToColumns[sheet];
                                        if (sheet.ColumnSets.HasFlag(ColumnSets.CourseVariant))
                                            courseVariantColumns = sheetToColumns[sheet];
                                        foreach (var csvRow in csvs[sheet].Rows)
                                        {
                                            if (csvRow.Contents[courseColumns.CourseName.Number] != courseControlRow.Contents[sheetToColumns[courseControlsSheet].CourseName.Number])
                                                continue;
                                            if (sheet.ColumnSets.HasFlag(ColumnSets.CourseVariant) == false)
                                            {
                                                courseRow = csvRow;
                                                break;
                                            }
                                            else if (csvRow.Contents[courseColumns.VariantName.Number] == courseControlRow.Contents[sheetToColumns[courseControlsSheet].VariantName.Number])
                                            {
                                                courseRow = csvRow;
                                                courseVariantRow = csvRow;
                                                break;
                                            }
                                        }
                                        // Only the first sheet with the Course set is ever
                                        // searched.
                                        break;
                                    }
                                // Four sheets: the variant columns were not on the Courses sheet,
                                // so the Variants sheet is searched by course name and variant
                                // name.
                                if (courseVariantColumns == null)
                                {
                                    foreach (var sheet in sheets)
                                        if (sheet.ColumnSets.HasFlag(ColumnSets.CourseVariant))
                                        {
                                            courseVariantColumns = sheetToColumns[sheet];
                                            foreach (var csvRow in csvs[sheet].Rows)
                                            {
                                                if (csvRow.Contents[courseVariantColumns.CourseName.Number] != courseControlRow.Contents[sheetToColumns[courseControlsSheet].CourseName.Number])
                                                    continue;
                                                if (csvRow.Contents[courseVariantColumns.VariantName.Number] == courseControlRow.Contents[sheetToColumns[courseControlsSheet].VariantName.Number])
                                                {
                                                    courseVariantRow = csvRow;
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                }
                            }

                            // A row whose course or variant cannot be found adds an error and is
                            // skipped, without changing lastVariant.
                            if (courseRow == null)
                            {
                                result.AddError("Cannot find course " + courseControlRow.Contents[sheetToColumns[courseControlsSheet].CourseName.Number], courseControlRow);
                                continue;
                            }

                            if (courseVariantRow == null)
                            {
                                result.AddError("Cannot find course variant " + courseControlRow.Contents[sheetToColumns[courseControlsSheet].VariantName.Number], courseControlRow);
                                continue;
                            }

                            // Each course-control row runs in its own transaction with the fail
                            // delegate; no success callback is given, because the import helpers
                            // record their own rows.
                            eventObj.Database.RunTransaction((transaction) =>
                            {
                                CourseVariant variant;
                                bool updateCourse, updateVariant;
                                // A new course name, or the first row, starts the course afresh.
                                // Rows must therefore be grouped by course, then by variant: a
                                // course name that comes back after a different one goes through
                                // this branch again.
                                if (lastVariant == null || lastVariant.Course.Name != courseRow.Contents[courseColumns.CourseName.Number])
                                {
                                    var course = Course.GetByName(eventObj, courseRow.Contents[courseColumns.CourseName.Number]);
                                    // An existing course keeps its record but loses all its
                                    // variants, so the file's rows replace the variants of every
                                    // course the file names.
                                    if (course != null)
                                        course.DeleteAllVariants(transaction);
                                    else
                                    {
                                        // A course named in the file but absent from the event is
                                        // created.
                                        course = new Course(eventObj);
                                        course.Name = courseRow.Contents[courseColumns.CourseName.Number];
                                    }
                                    // A fresh variant for the first row of each course; both
                                    // course and variant fields are imported and saved.
                                    variant = new CourseVariant(course, false);
                                    variant.VariantName = courseVariantRow.Contents[courseVariantColumns.VariantName.Number];
                                    updateCourse = true;
                                    updateVariant = true;
                                }
                                else if (lastVariant.VariantName != courseVariantRow.Contents[courseVariantColumns.VariantName.Number])
                                {
                                    // Same course with a new variant name: only the variant fields
                                    // are imported and saved, and the course cells are compared
                                    // with the course's first row.
                                    variant = new CourseVariant(lastVariant.Course, false);
                                    variant.VariantName = courseVariantRow.Contents[courseVariantColumns.VariantName.Number];
                                    updateCourse = false;
                                    updateVariant = true;
                                }
                                else
                                {
                                    // Same course and variant as the previous row: only this row's
                                    // control is added, and the course and variant cells are
                                    // compared with their first rows.
                                    variant = lastVariant;
                                    updateCourse = false;
                                    updateVariant = false;
                                }
                                // Remembered for deciding the branch on the next row.
                                lastVariant = variant;

                                // The order of these calls matters. The course is saved before its
                                // variant, and the variant's multi-discipline config is set before
                                // the control reads it to check its discipline.
                                ImportCourseColumns(transaction, result, variant, courseColumns, courseRow, updateCourse, ref coursesImported);
                                ImportCourseVariantColumns(transaction, result, variant, courseVariantColumns, courseVariantRow, updateVariant, ref variantsImported);

                                ImportCourseControlColumns(transaction, result, variant, sheetToColumns[courseControlsSheet], courseControlRow);
                            }, null, fail);

                        }
                    }
            }

            // Only courses saved with course fields are returned; control masters are not.
            var courses = new List<Course>();
            foreach (var course in coursesImported.Keys)
                courses.Add(course);

            return new ReturnValue(result, courses.ToArray());
        }

        /// <summary>
        /// Adds an Inconsistent error naming the column's title when a cell on a later row differs
        /// from the same cell on the reference row. The comparison is exact string equality, so a
        /// difference in case or spacing also counts.
        /// </summary>
        private static void ImportCheckField(ProcessingResult result, Columns columns, CSV.Row rowReference, CSV.Row rowCheck, int columnNumber)
        {
            if (rowCheck.Contents[columnNumber] != rowReference.Contents[columnNumber])
                result.AddError("Inconsistent " + columns.Titles[columnNumber] + ".", rowCheck);
        }

        /// <summary>
        /// Reads course fields from a course row. With updateCourse false the course was already
        /// filled from an earlier row, so each cell is only compared with that row through
        /// coursesImported. With true the fields are assigned, and the course is saved and
        /// recorded.
        /// </summary>
        private static void ImportCourseColumns(DataTransaction transaction, ProcessingResult result, CourseVariant variant, Columns courseColumns, CSV.Row courseRow, bool updateCourse, ref Dictionary<Course, CSV.Row> coursesImported)
        {
            if (updateCourse == false)
                ImportCheckField(result, courseColumns, coursesImported[variant.Course], courseRow, courseColumns.ResultMethod.Number);
            else
            {
                var found = false;
                // The result method is matched by its legend, exactly as Export writes it, among
                // the options available for relay or non-relay events.
                foreach (var resultMethodExtraOption in ResultMethodExtraOptions.GetOptionsAvailable(variant.Course.Event.IsRelay))
                {
                    if (resultMethodExtraOption.Legend == courseRow.Contents[courseColumns.ResultMethod.Number])
                    {
                         variant.Course.ResultMethodExtraOptions = resultMethodExtraOption;
                         found = true;
                         break;
                    }
                }
                if (found == false)
                    result.AddError("Unknown result method.", courseRow);
            }

            // Only points courses read a draw resolution, which is parsed with Enum.TryParse.
            switch (variant.Course.ResultMethod)
            {
                case ResultMethod.Points:
                    {
                        if (updateCourse == false)
                            ImportCheckField(result, courseColumns, coursesImported[variant.Course], courseRow, courseColumns.DrawResolution.Number);
                        else
                        {
                            PointsDrawResolution drawResolution;
                            if (Enum.TryParse(courseRow.Contents[courseColumns.DrawResolution.Number], out drawResolution))
                                variant.Course.PointsOptions.DrawResolution = drawResolution;
                            else
                                result.AddError("Unknown draw resolution.", courseRow);
                        }
                    }
                    break;
            }

            // An empty measurements cell leaves the course's distance and climb as they were.
            if (updateCourse == false)
                ImportCheckField(result, courseColumns, coursesImported[variant.Course], courseRow, courseColumns.Measurements.Number);
            else if (String.IsNullOrEmpty(courseRow.Contents[courseColumns.Measurements.Number]) == false)
            {
                // The split keeps empty parts, so each part keeps its position. For example a~b
                // gives distance a and climb b, ~b gives a climb only, a alone gives a distance
                // only, and a~b~c is rejected.
                var parts = courseRow.Contents[courseColumns.Measurements.Number].Split(MeasurementsDelimiter.ToCharArray());
                if (parts.Length > 2)
                    result.AddError("Measurements need to be two parts maximum.", courseRow);
                else
                {
                    Measurement distance = null;
                    if (String.IsNullOrEmpty(parts[0]) == false)
                    {
                        // An unreadable part adds an error and is passed on as null.
                        distance = MeasurementsHelper.MeasurementFromString(parts[0]);
                        if (distance == null)
                            result.AddError("Distance is invalid format.", courseRow);
                    }

                    Measurement climb = null;
                    if (parts.Length > 1 && String.IsNullOrEmpty(parts[1]) == false)
                    {
                        climb = MeasurementsHelper.MeasurementFromString(parts[1]);
                        if (climb == null)
                            result.AddError("Climb is invalid format.", courseRow);
                    }

                    // Both values are set together, so a part left empty clears that measurement.
                    variant.Course.SetMeasurements(distance, climb);
                }
            }

            if (updateCourse == false)
                ImportCheckField(result, courseColumns, coursesImported[variant.Course], courseRow, courseColumns.ComplexScoringConfigCourseSettings.Number);
            else if (String.IsNullOrEmpty(courseRow.Contents[courseColumns.ComplexScoringConfigCourseSettings.Number]) == false)
            {
                // Course complex scoring settings are accepted only for complex scoring courses.
                if (variant.Course.ComplexScoring == false)
                    result.AddError("Cannot bring in Complex Scoring Config if not a Complex Scoring result method.", courseRow);
                else
                {
                    var serialisationResult = XmlSerialisationHelper.DeserialiseWithErrors<ComplexScoringConfig.CourseSettings>(courseRow.Contents[courseColumns.ComplexScoringConfigCourseSettings.Number]);
                    foreach (var error in serialisationResult.Errors)
                        result.AddError("Complex Scoring Config Course Settings Error: " + error, courseRow);
                    // A failed deserialisation, or a config whose CreatedByDefault is set, stores
                    // null instead of the parsed config.
                    if ((serialisationResult.Config == null) || (serialisationResult.Config.CreatedByDefault != null))
                        variant.Course.ComplexScoringConfig = null;
                    else
                        variant.Course.ComplexScoringConfig = serialisationResult.Config;
                }
            }

            if (updateCourse == true)
            {
                // Checked before the save, so it reflects whether the course existed before this
                // import; only new courses get a default class.
                var createDefaultClass = variant.Course.IsNewRecord;
                variant.Course.Save(transaction, false, false);
                // The course row becomes the reference for later rows of the same course.
                coursesImported.Add(variant.Course, courseRow);
                if (createDefaultClass)
                    Class.CreateDefaultClass(variant.Course).Save(transaction, false, false);
            }
        }

        /// <summary>
        /// Follows the course-field pattern for a variant: compare the cells when the variant was
        /// already saved, otherwise assign them and save.
        /// </summary>
        private static void ImportCourseVariantColumns(DataTransaction transaction, ProcessingResult result, CourseVariant variant, Columns columns, CSV.Row row, bool updateVariant, ref Dictionary<CourseVariant, CSV.Row> variantsImported)
        {
            // Only points courses carry a multi-discipline score config.
            switch (variant.Course.ResultMethod)
            {
                case ResultMethod.Points:
                    {
                        if (updateVariant == false)
                            ImportCheckField(result, columns, variantsImported[variant], row, columns.MultiDisciplineScoreConfig.Number);
                        else if (String.IsNullOrEmpty(row.Contents[columns.MultiDisciplineScoreConfig.Number]) == false)
                        {
                            // The cell must look like XML before it is deserialised.
                            // Deserialisation errors are recorded, and whatever config comes back
                            // is stored.
                            if (ImportExportCSVMiscellaneous.IsXml(row.Contents[columns.MultiDisciplineScoreConfig.Number]) == false)
                                result.AddError("Multi-Discipline Score Config is not XML.", row);
                            else
                            {
                                var serialisationResult = XmlSerialisationHelper.DeserialiseWithErrors<CourseVariantConfig.MultiDisciplineScoreConfig>(row.Contents[columns.MultiDisciplineScoreConfig.Number]);
                                foreach (var error in serialisationResult.Errors)
                                    result.AddError("Multi-Discipline Score Config Error: " + error, row);
                                variant.CourseVariantConfig.MultiDisciplineScoreConfig = serialisationResult.Config;
                            }
                        }
                    }
                    break;
            }

            // Saving makes this row the variant's reference for later rows.
            if (updateVariant == true)
            {
                variant.Save(transaction, false, false);
                variantsImported.Add(variant, row);
            }
        }

        /// <summary>
        /// Builds one course control from a row and saves it into the variant. It never updates an
        /// existing control: a number already in the variant is reported as a duplicate and the row
        /// is skipped.
        /// </summary>
        private static void ImportCourseControlColumns(DataTransaction transaction, ProcessingResult result, CourseVariant variant, Columns columns, CSV.Row row)
        {
            // The number is in presentation form, the same form Export writes when it differs from
            // the plain digits; a null result rejects the row.
            int? number = CourseControl.ConvertNumberFromPresentation(row.Contents[columns.Number.Number]);
            if (number == null)
            {
                result.AddError("Unknown control number.", row);
                return;
            }

            bool alreadyExists = false;
            foreach (var control in variant.Controls)
                if (control.Number == number.Value)
                {
                    result.AddError("Control number is duplicate.", row);
                    alreadyExists = true;
                    break;
                }

            if (alreadyExists == false)
            {
                // The master must already exist, found by published code, either from the control
                // master pass or from the event itself.
                var controlMaster = variant.Course.Event.GetControlMasterByPublishedCode(row.Contents[columns.PublishedCode.Number]);
                if (controlMaster == null)
                {
                    result.AddError("Cannot find Control Master: " + row.Contents[columns.PublishedCode.Number], row);
                    return;
                }

                var courseControl = new CourseControl(variant, false);

                courseControl.Number = number.Value;
                courseControl.ControlMaster = controlMaster;

                // Optional; a blank cell leaves the published number unset.
                if (String.IsNullOrEmpty(row.Contents[columns.PublishedNumber.Number]) == false)
                {
                    int publishedNumber;
                    if (Int32.TryParse(row.Contents[columns.PublishedNumber.Number], out publishedNumber))
                        courseControl.PublishedNumber = publishedNumber;
                    else
                        result.AddError("Published number not numeric.", row);
                }

                // The type text must match one of the types this variant allows, compared against
                // the same string Export writes.
                var found = false;
                foreach (ControlType controlType in variant.AllowedControlTypes)
                    if (ControlTypeHelper.ControlTypeToString(controlType) == row.Contents[columns.ControlType.Number])
                    {
                        courseControl.ControlType = controlType;
                        found = true;
                    }
                if (found == false)
                    result.AddError("Unknown or not allowed control type.", row);

                // A blank cell leaves the control included in the time.
                if (String.IsNullOrEmpty(row.Contents[columns.Excluded.Number]) == false)
                {
                    TimeSpan excludedLimit;
                    // A time value both excludes the leg and sets a limit. "Y" excludes the leg
                    // without a limit. This mirrors the
                    // export, which writes the limit when there is one and "Y" otherwise.
                    if (TimeSpan.TryParse(row.Contents[columns.Excluded.Number], out excludedLimit))
                    {
                        courseControl.ExcludeFromTime = CourseControl.LegTimeExcluded.Excluded;
                        courseControl.ExcludedLimit = excludedLimit;
                    }
                    else
                    {
                        if (row.Contents[columns.Excluded.Number].ToUpper() == BooleanTrue)
                            courseControl.ExcludeFromTime = CourseControl.LegTimeExcluded.Excluded;
                        else
                            result.AddError("Excluded unknown format.", row);
                    }
                }

                // Penalty and bonus cells are durations parsed with TimeSpan.TryParse; a blank
                // cell leaves them unset.
                if (String.IsNullOrEmpty(row.Contents[columns.MissedPenalty.Number]) == false)
                {
                    TimeSpan missedPenalty;
                    if (TimeSpan.TryParse(row.Contents[columns.MissedPenalty.Number], out missedPenalty) == false)
                        result.AddError("Missed Penalty not a valid time.", row);
                    else
                        courseControl.MissedPenalty = missedPenalty;
                }

                if (String.IsNullOrEmpty(row.Contents[columns.VisitedBonus.Number]) == false)
                {
                    TimeSpan visitiedBonus;
                    if (TimeSpan.TryParse(row.Contents[columns.VisitedBonus.Number], out visitiedBonus) == false)
                        result.AddError("Visited Bonus not a valid time.", row);
                    else
                        courseControl.VisitedBonus = visitiedBonus;
                }

                // Score points are read only for points courses, matching Export, which writes
                // them only there.
                if (variant.Course.ResultMethod == ResultMethod.Points)
                {
                    if (String.IsNullOrEmpty(row.Contents[columns.ScorePoints.Number]) == false)
                    {
                        int scorePoints;
                        if (Int32.TryParse(row.Contents[columns.ScorePoints.Number], out scorePoints))
                            courseControl.ScorePoints = scorePoints;
                        else
                            result.AddError("Score Points not numeric.", row);
                    }
                }

                // A discipline is read only when the variant has a multi-discipline config, which
                // ImportCourseVariantColumns has set by now, and the name must match one of that
                // config's disciplines.
                if ((variant.CourseVariantConfig.MultiDisciplineScoreConfig != null) && (String.IsNullOrEmpty(row.Contents[columns.Discipline.Number]) == false))
                {
                    found = false;
                    foreach (CourseVariantConfig.MultiDisciplineScoreConfigDiscipline discipline in variant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline)
                        if (discipline.Name == row.Contents[columns.Discipline.Number])
                        {
                            found = true;
                            break;
                        }

                    if (found == false)
                        result.AddError("Unknown discipline: " + row.Contents[columns.Discipline.Number], row);
                    else
                        courseControl.Discipline = row.Contents[columns.Discipline.Number];
                }

                // Stage names are copied as they are, empty ones included, when the course uses
                // stages.
                if (variant.Course.UseStages)
                {
                    courseControl.StageName = row.Contents[columns.StageName.Number];
                }

                // Activities are read only when activity reporting is on, and this split keeps
                // empty pieces.
                if (variant.Course.Event.GetActivityOption(ActivityOptions.UseActivityReporting))
                {
                    if (String.IsNullOrEmpty(row.Contents[columns.Activities.Number]) == false)
                        courseControl.Activities = row.Contents[columns.Activities.Number].Split(ActivitiesDelimiter.ToCharArray());
                }

                // Number to punch is accepted only when lazy punching is on for the event.
                if (String.IsNullOrEmpty(row.Contents[columns.NumberToPunch.Number]) == false)
                {
                    if (variant.Course.Event.LazyPunching == false)
                        result.AddError("Number to punch supplied but Lazy punching not enabled.");
                    else
                    {
                        int numberToPunch;
                        if (Int32.TryParse(row.Contents[columns.NumberToPunch.Number], out numberToPunch))
                            courseControl.NumberToPunch = numberToPunch;
                        else
                            result.AddError("Number to punch not numeric.", row);
                    }
                }

                if (String.IsNullOrEmpty(row.Contents[columns.MinLegTime.Number]) == false)
                {
                    TimeSpan minLegTime;
                    if (TimeSpan.TryParse(row.Contents[columns.MinLegTime.Number], out minLegTime) == false)
                        result.AddError("Min Leg Time not a valid time.", row);
                    else
                        courseControl.MinLegTime = minLegTime;
                }

                // Block times are times of day parsed against the event, unlike the plain
                // durations above.
                if (String.IsNullOrEmpty(row.Contents[columns.BlockPunchesBefore.Number]) == false)
                {
                    var blockPunchesBefore = ImportExportCSVMiscellaneous.ParseTimeOfDay(variant.Course.Event, row.Contents[columns.BlockPunchesBefore.Number]);
                    if (blockPunchesBefore == null)
                        result.AddError("Block Punches Before not a valid time.", row);
                    else
                        courseControl.BlockPunchesBefore = blockPunchesBefore;
                }

                if (String.IsNullOrEmpty(row.Contents[columns.BlockPunchesAfter.Number]) == false)
                {
                    var blockPunchesAfter = ImportExportCSVMiscellaneous.ParseTimeOfDay(variant.Course.Event, row.Contents[columns.BlockPunchesAfter.Number]);
                    if (blockPunchesAfter == null)
                        result.AddError("Block Punches After not a valid time.", row);
                    else
                        courseControl.BlockPunchesAfter = blockPunchesAfter;
                }

                // Course control descriptions are read only when the naming model allows them.
                if (variant.Course.Event.ControlNamingModel.AllowCourseControlDescription)
                {
                    if (String.IsNullOrEmpty(row.Contents[columns.CourseControlDescription.Number]) == false)
                        courseControl.Description = row.Contents[columns.CourseControlDescription.Number];
                }

                // Only Y sets the flag; any other text is ignored.
                if (String.IsNullOrEmpty(row.Contents[columns.IdentifierControl.Number]) == false)
                    if (row.Contents[columns.IdentifierControl.Number].ToUpper() == BooleanTrue)
                        courseControl.IdentifierControl = true;

                // Precedence comes in two forms, matching Export. A plain time of day becomes a
                // single Mass precedence starting at that time, and XML is deserialised into the
                // full list.
                if (String.IsNullOrEmpty(row.Contents[columns.TimePrecendence.Number]) == false)
                {
                    if (ImportExportCSVMiscellaneous.IsXml(row.Contents[columns.TimePrecendence.Number]) == false)
                    {
                        var time = ImportExportCSVMiscellaneous.ParseTimeOfDay(variant.Course.Event, row.Contents[columns.TimePrecendence.Number]);
                        if (time == null)
                            result.AddError("Time Precendence not a valid time or XML.", row);
                        else
                        {
                            // For example a cell holding just a time gives one Mass precedence
                            // whose MassStartTime is that time.
                            var source = TimePrecedenceHelper.CreatePrecedence(TimePrecedence.Mass);

                            source.MassStartTime = time;

                            courseControl.TimePrecedence = new CourseControlConfig.CourseControlTimePrecedence[] { source };
                        }
                    }
                    else
                    {
                        var serialisationResult = XmlSerialisationHelper.DeserialiseWithErrors<CourseControlConfig.CourseControlConfigCourseControlTimePrecedences>(row.Contents[columns.TimePrecendence.Number]);
                        foreach (var error in serialisationResult.Errors)
                            result.AddError("Time Precendence Error: " + error, row);
                        courseControl.TimePrecedence = serialisationResult.Config.CourseControlTimePrecedence;
                    }
                }

                // Time limit config is accepted only as XML.
                if (String.IsNullOrEmpty(row.Contents[columns.TimeLimitConfig.Number]) == false)
                {
                    if (ImportExportCSVMiscellaneous.IsXml(row.Contents[columns.TimeLimitConfig.Number]) == false)
                        result.AddError("Time Limit Config is not XML.", row);
                    else
                    {
                        var serialisationResult = XmlSerialisationHelper.DeserialiseWithErrors<CourseControlConfig.CourseControlTimeLimit>(row.Contents[columns.TimeLimitConfig.Number]);
                        foreach (var error in serialisationResult.Errors)
                            result.AddError("Time Limit Config Error: " + error, row);
                        courseControl.TimeLimitConfig = serialisationResult.Config;
                    }
                }

                // Control complex scoring settings follow the same rules as the course settings in
                // ImportCourseColumns.
                if (String.IsNullOrEmpty(row.Contents[columns.ComplexScoringConfigControlSettings.Number]) == false)
                {
                    if (variant.Course.ComplexScoring == false)
                        result.AddError("Cannot bring in Complex Scoring Config if not a Complex Scoring result method.", row);
                    else
                    {
                        var serialisationResult = XmlSerialisationHelper.DeserialiseWithErrors<ComplexScoringConfig.ControlSettings>(row.Contents[columns.ComplexScoringConfigControlSettings.Number]);
                        foreach (var error in serialisationResult.Errors)
                            result.AddError("Complex Scoring Config Control Settings Error: " + error, row);
                        if ((serialisationResult.Config == null) || (serialisationResult.Config.CreatedByDefault != null))
                            courseControl.ComplexScoringConfig = null;
                        else
                            courseControl.ComplexScoringConfig = serialisationResult.Config;
                    }
                }

                // Saved inside the row's transaction; errors recorded above do not stop the save.
                courseControl.Save(transaction, false, false);
            }
        }

        /// <summary>
        /// Builds one table per sheet of the chosen layout, each starting with the column titles. A
        /// sheet holding only the ControlMaster set gets one line per master, and a sheet with only
        /// the Course set one line per course. Sheets with variants but no course controls get one
        /// line per variant. Any sheet with course controls gets one line per control, also filling
        /// the other sets' cells when that sheet carries them.
        /// </summary>
        public static CSVPlus[] Export(Event eventObj, SheetCombination sheetCombination)
        {
            var csvPluses = new List<CSVPlus>();

            foreach (var sheet in sheetCombination.Sheets)
            {
                var columns = new Columns(sheet.ColumnSets);
                var csvPlus = new CSVPlus(sheet.Name, columns.NumberColumns);

                // The title line comes first; these titles are also what Import names in its
                // Inconsistent errors.
                csvPlus.AddLine((object[])columns.Titles);

                // Exact comparison: only a sheet holding the ControlMaster set alone takes this
                // branch, while the two-sheet Controls sheet also has CourseControl and goes
                // below.
                if (sheet.ColumnSets == ColumnSets.ControlMaster)
                {
                    foreach (var controlMaster in eventObj.ControlMasters)
                    {
                        // Masters flagged IncludingRdoMaster are left out unless some course uses
                        // them.
                        if ((controlMaster.IncludingRdoMaster == true) && (Course.GetCoursesWithControl(controlMaster).Length == 0))
                            continue;

                        var line = new CSVPlus.Cell[columns.NumberColumns];
                        // The published code is the key the import pass looks masters up by.
                        line[columns.PublishedCode.Number] = new CSVPlus.Cell(controlMaster.PublishedCode);

                        ExportControlMasterColumns(line, controlMaster, columns);

                        csvPlus.AddLine(line);
                    }
                }
                else
                {
                    foreach (var course in Course.GetCoursesForEvent(eventObj))
                    {
                        // Exact comparison again: only the four-sheet Courses sheet writes one
                        // line per course.
                        if (sheet.ColumnSets == ColumnSets.Course)
                        {
                            var line = new CSVPlus.Cell[columns.NumberColumns];
                            line[columns.CourseName.Number] = new CSVPlus.Cell(course.Name);

                            ExportCourseColumns(line, course, columns);

                            csvPlus.AddLine(line);
                        }
                        else
                        {
                            foreach (var courseVariant in course.Variants)
                            {
                                // Variant-level sheets: Courses in the two- and three-sheet
                                // layouts, and Variants in four sheets.
                                if (sheet.ColumnSets.HasFlag(ColumnSets.CourseControl) == false)
                                {
                                    var line = new CSVPlus.Cell[columns.NumberColumns];
                                    line[columns.CourseName.Number] = new CSVPlus.Cell(course.Name);
                                    line[columns.VariantName.Number] = new CSVPlus.Cell(courseVariant.VariantName);

                                    if (sheet.ColumnSets.HasFlag(ColumnSets.Course))
                                        ExportCourseColumns(line, course, columns);
                                    ExportCourseVariantColumns(line, courseVariant, columns);

                                    csvPlus.AddLine(line);
                                }
                                else
                                {
                                    // One line per control, nested inside course and variant,
                                    // which keeps rows grouped by course and variant as Import
                                    // requires.
                                    foreach (var courseControl in courseVariant.Controls)
                                    {
                                        var line = new CSVPlus.Cell[columns.NumberColumns];
                                        line[columns.CourseName.Number] = new CSVPlus.Cell(course.Name);
                                        line[columns.VariantName.Number] = new CSVPlus.Cell(courseVariant.VariantName);
                                        // When the presentation is just the digits, the number is
                                        // written as a number cell; otherwise the presentation
                                        // text is written, which Import turns back with
                                        // ConvertNumberFromPresentation.
                                        if (CourseControl.ConvertNumberForPresentation(courseControl.Number) == courseControl.Number.ToString())
                                            line[columns.Number.Number] = new CSVPlus.Cell(courseControl.Number);
                                        else
                                            line[columns.Number.Number] = new CSVPlus.Cell(CourseControl.ConvertNumberForPresentation(courseControl.Number));

                                        if (sheet.ColumnSets.HasFlag(ColumnSets.Course))
                                            ExportCourseColumns(line, course, columns);
                                        if (sheet.ColumnSets.HasFlag(ColumnSets.CourseVariant))
                                            ExportCourseVariantColumns(line, courseVariant, columns);

                                        // Always written, because every course-control sheet has
                                        // the published code column.
                                        line[columns.PublishedCode.Number] = new CSVPlus.Cell(courseControl.ControlMaster.PublishedCode);
                                        if (sheet.ColumnSets.HasFlag(ColumnSets.ControlMaster))
                                            ExportControlMasterColumns(line, courseControl.ControlMaster, columns);

                                        ExportCourseControlColumns(line, courseControl, columns);

                                        csvPlus.AddLine(line);
                                    }
                                }
                            }
                        }
                    }
                }
                csvPluses.Add(csvPlus);
            }

            return csvPluses.ToArray();
        }

        private static void ExportCourseColumns(CSVPlus.Cell[] line, Course course, Columns columns)
        {
            // The legend text is what Import matches against the available result method options.
            line[columns.ResultMethod.Number] = new CSVPlus.Cell(course.ResultMethodExtraOptions.Legend);

            switch (course.ResultMethod)
            {
                case ResultMethod.Points:
                    // The enum name, which Import reads back with Enum.TryParse.
                    line[columns.DrawResolution.Number] = new CSVPlus.Cell(course.PointsOptions.DrawResolution.ToString());
                    break;
            }

            var measurements = new List<string>();
            if (course.Distance != null)
                measurements.Add(MeasurementsHelper.MeasurementToString(course.Distance));
            else if (course.Climb != null)
                measurements.Add(String.Empty);
            if (course.Climb != null)
                measurements.Add(MeasurementsHelper.MeasurementToString(course.Climb));
            // The measurements are joined with "~" in the order import reads them. For example,
            // with both set the cell is "distance~climb", and a climb alone is "~climb".
            line[columns.Measurements.Number] = new CSVPlus.Cell(String.Join(MeasurementsDelimiter, measurements.ToArray()));

            if (course.ComplexScoring)
            {
                // Newlines are removed so the serialised XML sits on one line in the cell.
                line[columns.ComplexScoringConfigCourseSettings.Number] = new CSVPlus.Cell(XmlSerialisationHelper.Serialise(course.ComplexScoringConfig).Replace(Environment.NewLine, String.Empty));
            }
        }

        /// <summary>
        /// Only the multi-discipline config is written, as single-line XML.
        /// </summary>
        private static void ExportCourseVariantColumns(CSVPlus.Cell[] line, CourseVariant courseVariant, Columns columns)
        {
            if (courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null)
            {
                line[columns.MultiDisciplineScoreConfig.Number] = new CSVPlus.Cell(XmlSerialisationHelper.Serialise(courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig).Replace(Environment.NewLine, String.Empty));
            }
        }

        /// <summary>
        /// Writes control master fields in the forms Import parses: stations joined with tildes,
        /// flags as Y, the punching window in the event's calculation time format, and the override
        /// as First or Last. Unset values leave their cells empty.
        /// </summary>
        private static void ExportControlMasterColumns(CSVPlus.Cell[] line, ControlMaster controlMaster, Columns columns)
        {
            line[columns.Stations.Number] = new CSVPlus.Cell(CommonFunctions.GenericJoin(StationsDelimiter, controlMaster.Stations, (scc) => { return scc.ToString(false, true); }));
            line[columns.Description.Number] = new CSVPlus.Cell(controlMaster.Description);
            if (controlMaster.Event.ControlNamingModel.AllowShortDescription)
                line[columns.ShortDescription.Number] = new CSVPlus.Cell(controlMaster.ShortDescription);
            if (controlMaster.InterimResults)
                line[columns.InterimResults.Number] = new CSVPlus.Cell(BooleanTrue);
            if (controlMaster.StopControl)
                line[columns.StopControl.Number] = new CSVPlus.Cell(BooleanTrue);
            if (controlMaster.PunchWindow != null)
                line[columns.PunchingWindow.Number] = new CSVPlus.Cell(controlMaster.PunchWindow.Value, false, false, controlMaster.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));
            if (controlMaster.UseMinTimesOverride != null)
                line[columns.PunchTimeOverride.Number] = new CSVPlus.Cell(PunchTimesOverrideToString(controlMaster.UseMinTimesOverride.Value));
        }

        /// <summary>
        /// Writes course control fields, each guarded by a null check or option test. Unset values
        /// leave blank cells, which Import reads as unset.
        /// </summary>
        private static void ExportCourseControlColumns(CSVPlus.Cell[] line, CourseControl courseControl, Columns columns)
        {
            if (courseControl.PublishedNumber != null)
                line[columns.PublishedNumber.Number] = new CSVPlus.Cell(courseControl.PublishedNumber.Value);
            line[columns.ControlType.Number] = new CSVPlus.Cell(ControlTypeHelper.ControlTypeToString(courseControl.ControlType));

            // Any value other than No is written as excluded; on import both the time and the Y
            // form come back as Excluded.
            if (courseControl.ExcludeFromTime != CourseControl.LegTimeExcluded.No)
            {
                if (courseControl.ExcludedLimit != null)
                    line[columns.Excluded.Number] = new CSVPlus.Cell(courseControl.ExcludedLimit.Value, false, false, courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));
                else
                    line[columns.Excluded.Number] = new CSVPlus.Cell(BooleanTrue);
            }

            if (courseControl.MissedPenalty != null)
                line[columns.MissedPenalty.Number] = new CSVPlus.Cell(courseControl.MissedPenalty.Value, false, false, courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));
            if (courseControl.VisitedBonus != null)
                line[columns.VisitedBonus.Number] = new CSVPlus.Cell(courseControl.VisitedBonus.Value, false, false, courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));
            // Written for every control of a points course.
            if (courseControl.CourseVariant.Course.ResultMethod == ResultMethod.Points)
                line[columns.ScorePoints.Number] = new CSVPlus.Cell(courseControl.ScorePoints);
            if (courseControl.CourseVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null)
                line[columns.Discipline.Number] = new CSVPlus.Cell(courseControl.Discipline);
            if (courseControl.CourseVariant.Course.UseStages)
                line[columns.StageName.Number] = new CSVPlus.Cell(courseControl.StageName);
            // Activities are joined with tildes when activity reporting is on.
            if (courseControl.CourseVariant.Course.Event.GetActivityOption(ActivityOptions.UseActivityReporting))
                line[columns.Activities.Number] = new CSVPlus.Cell(String.Join(ActivitiesDelimiter, courseControl.Activities));

            if (courseControl.NumberToPunch != null)
                line[columns.NumberToPunch.Number] = new CSVPlus.Cell(courseControl.NumberToPunch.Value);
            if (courseControl.MinLegTime != null)
                line[columns.MinLegTime.Number] = new CSVPlus.Cell(courseControl.MinLegTime.Value, false, false, courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));
            if (courseControl.BlockPunchesBefore != null)
                line[columns.BlockPunchesBefore.Number] = new CSVPlus.Cell(courseControl.BlockPunchesBefore.Value, false, false, courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));
            if (courseControl.BlockPunchesAfter != null)
                line[columns.BlockPunchesAfter.Number] = new CSVPlus.Cell(courseControl.BlockPunchesAfter.Value, false, false, courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));

            if (courseControl.CourseVariant.Course.Event.ControlNamingModel.AllowCourseControlDescription)
                if (String.IsNullOrEmpty(courseControl.Description) == false)
                    line[columns.CourseControlDescription.Number] = new CSVPlus.Cell(courseControl.Description);

            if (courseControl.IdentifierControl)
                line[columns.IdentifierControl.Number] = new CSVPlus.Cell(BooleanTrue);

            // The usual case, a single Punching precedence, leaves the cell empty. A single Mass
            // precedence with a time is written as a time of day. Anything else is written as XML.
            if ((courseControl.TimePrecedence.Length != 1) || (courseControl.TimePrecedence[0].Source != TimePrecedence.Punching))
            {
                if ((courseControl.TimePrecedence.Length == 1) && (courseControl.TimePrecedence[0].Source == TimePrecedence.Mass) && (courseControl.TimePrecedence[0].MassStartTime != null))
                    line[columns.TimePrecendence.Number] = new CSVPlus.Cell(courseControl.TimePrecedence[0].MassStartTime.Value, false, false, courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Calculation));
                else
                {
                    var courseControlTimePrecedences = new CourseControlConfig.CourseControlConfigCourseControlTimePrecedences();
                    courseControlTimePrecedences.CourseControlTimePrecedence = courseControl.TimePrecedence;
                    line[columns.TimePrecendence.Number] = new CSVPlus.Cell(XmlSerialisationHelper.Serialise(courseControlTimePrecedences).Replace(Environment.NewLine, String.Empty));
                }
            }

            // Time limit config goes out as single-line XML, the only form Import accepts for it.
            if (courseControl.TimeLimitConfig != null)
                line[columns.TimeLimitConfig.Number] = new CSVPlus.Cell(XmlSerialisationHelper.Serialise(courseControl.TimeLimitConfig).Replace(Environment.NewLine, String.Empty));

            if (courseControl.CourseVariant.Course.ComplexScoring)
            {
                // Written in the same single-line XML form as the course settings.
                line[columns.ComplexScoringConfigControlSettings.Number] = new CSVPlus.Cell(XmlSerialisationHelper.Serialise(courseControl.ComplexScoringConfig).Replace(Environment.NewLine, String.Empty));
            }

        }
    }
}
