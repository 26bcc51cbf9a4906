/*
 * Builds the parts of the individual event results page that are specific to events: picking which
 * stored splits of a result are shown, a page listing the fastest laps on a course, and the column
 * layouts for both tables. Each column set builds its Column and RepeatingColumn objects against
 * the shared `columns` allocator, so the constructor order fixes every column's number. A table
 * then uses those numbers to index a ColumnInformation array, where a null entry means the column
 * is not described. In HTMLFileFastestLaps, AddTable fetches the laps, sizes the eligibility and
 * custom-field columns to the fields those laps actually use, describes the columns, and then
 * writes one row per lap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.CustomFieldsConfig;
using GaldaVio.SiTimingBase.EligibilityConfig;
using GaldaVio.SiTimingBase.HTMLExportConfig;
namespace GaldaVio.SiTimingBase
{
    public partial class HTMLExport
    {
        /// <summary>
        /// HTML file for individual event results.
        /// </summary>
        private partial class HTMLFileEventResults : HTMLFileIndividualResults
        {
            /// <summary>
            /// Filter the splits from a result by only displaying the fixed splits from a course.
            /// </summary>
            /// <param name="course"></param>
            /// <param name="resultAt"></param>
            /// <returns></returns>
            private StoredSplit[] FilterSplitsNotFixedSplitsCourse(Course course, StoredResultAt resultAt)
            {
                // Find controls that need hiding in this variant
                List<StoredSplit> splits = new List<StoredSplit>();
                // Control numbers from the result's own variant (matched by VariantName) whose
                // results are flagged hidden. If no variant matches, this list stays empty and
                // hiding falls only to the later checks. If several variants share the name, all
                // of them contribute.
                List<int> iofSplitControlNumbersToHide = new List<int>();
                foreach (CourseVariant variant in course.Variants)
                {
                    if (variant.VariantName == resultAt.VariantName)
                    {
                        foreach (var controlInVariant in variant.Controls)
                        {
                            if (controlInVariant.HideControlResults)
                            {
                                iofSplitControlNumbersToHide.Add(controlInVariant.Number);
                            }
                        }
                    }
                }
                // A split is kept only if it passes four checks in turn: it has a course control
                // number, the course-level reporting check accepts that number, it is not
                // suppressed, and its control is not hidden in this variant. Example: splits at
                // controls 31, 32, (none) and 33, with 32 hidden in the variant, give 31 and 33,
                // as long as both pass the other checks. Input order is preserved.
                foreach (StoredSplit split in resultAt.Splits)
                {
                    if (split.CourseControlNumber != null)
                    {
                        // The static course-level check runs before the variant rules, so a
                        // control it rejects is dropped whatever the variant says.
                        if (Course.SplitsReportingIncludeControlNumber(split.CourseControlNumber.Value))
                        {
                            if (!split.SuppressSplit)
                            {
                                if (!iofSplitControlNumbersToHide.Contains(split.CourseControlNumber.Value))
                                {
                                    splits.Add(split);
                                }
                            }
                        }
                    }
                }
                // Returns a new array, which is empty when no split passes.
                return splits.ToArray();
            }


            /// <summary>
            /// HTML results pages for fastest laps on a course.
            /// </summary>
            private class HTMLFileFastestLaps : HTMLFileSingleLegBase
            {
                /// <summary>
                /// Columns in the results output, including column numbers.
                /// For use in the <see cref="HTMLFileFastestLaps" /> class.
                /// Uses the column numbers from the <see cref="HTMLFileSingleLegBaseColumns" /> class
                /// and adds more columns with new column numbers that will follow on.
                /// </summary>
                private class HTMLFileFastestLapsColumns : HTMLFileSingleLegBaseColumns
                {
                    /// <summary>
                    /// Position column.
                    /// </summary>
                    public Column Position { get; private set; }

                    /// <summary>
                    /// Class name column.
                    /// </summary>
                    public Column Class { get; protected set; }

                    /// <summary>
                    /// Lap time column.
                    /// </summary>
                    public Column LapTime { get; private set; }

                    /// <summary>
                    /// Lap number column.
                    /// </summary>
                    public Column LapNo { get; private set; }


                    // Constructor
                    public HTMLFileFastestLapsColumns(int numEligibilityFields, int numCustomFields)
                    {
                        // Each constructor call takes the next number(s) from `columns`, so this
                        // order decides each column's index. Eligibility and CustomField reserve
                        // one number per field. For example, with 2 eligibility fields and 1
                        // custom field, Class comes three numbers after Category. Reordering these
                        // lines renumbers every later column.
                        Position = new Column(columns);
                        BibNumber = new Column(columns);
                        Name = new Column(columns);
                        CompetitorNames = new Column(columns);
                        Club = new Column(columns);
                        Country = new Column(columns);
                        Category = new Column(columns);
                        Eligibility = new RepeatingColumn(columns, numEligibilityFields);
                        CustomField = new RepeatingColumn(columns, numCustomFields);
                        Class = new Column(columns);
                        LapTime = new Column(columns);
                        Competitor = new Column(columns);
                        LapNo = new Column(columns);
                    }
                }


                /// <summary>
                /// Kept from construction for AddTable. The lap section and the list type choose
                /// which laps GetFastestLaps returns, and they also fed the page title built in the
                /// base constructor call.
                /// </summary>
                private CourseClassHelperEvent courseClassHelper;
                private int lapSectionPtr;
                private FastestLapsType fastestLapsType;


                /// <summary>
                /// Create an HTML fastest laps page.
                /// </summary>
                /// <param name="coordinator">Coordinating <see cref="HTMLExport" /> object.</param>
                /// <param name="course">Course.</param>
                /// <param name="filenameNoPath">Filename without the path.</param>
                /// <param name="backToPage">What the "back to" link goes to.</param>
                /// <param name="courseClassHelper">Course/Class helper</param>
                /// <param name="lapSectionPtr">Pointer to the lap section to which the laps correspond.</param>
                /// <param name="fastestLapsType">Type of fastest lap list.</param>
                public HTMLFileFastestLaps(HTMLExport coordinator, Course course, string filenameNoPath,
                    HTMLExportConfig.HTMLExportLinkTo backToPage, HTMLFileIndividual.CourseClassHelperEvent courseClassHelper,
                    int lapSectionPtr, FastestLapsType fastestLapsType) : base(coordinator, course.Event, filenameNoPath, backToPage,
                    HtmlPageTitleCreator.Create(Lap.FastestLapsTitle(course, courseClassHelper.MoreThanOneCourse, lapSectionPtr, fastestLapsType), course.Event))
                {
                    this.courseClassHelper = courseClassHelper;
                    this.lapSectionPtr = lapSectionPtr;
                    this.fastestLapsType = fastestLapsType;
                }


                /// <summary>
                /// Adds one table to the page per call. The caller picks the variant (main,
                /// category, eligibility or handicap) through the arguments, which are passed on
                /// unchanged to GetFastestLaps and to the title helper.
                /// </summary>
                public void AddTable(ICourseClass courseClass, EntryEvent[] entriesWholeCourseClass, bool mainResults,
                    CategoryResultsCategories categories, EligibilityFieldResult eligibility, bool isHandicap,
                    HTMLExportCourseClassSettings courseClassSettings)
                {
                    // Rows are written in the order this call returns the laps; this method does
                    // no sorting of its own.
                    Lap[] allLaps = EntryEvent.GetFastestLaps(
                        courseClass, lapSectionPtr, fastestLapsType, categories, isHandicap, eligibility, null, entriesWholeCourseClass);

                    // Column names
                    EligibilityField[] eligibilityFieldList = GetEligibilityFieldsInUse(allLaps);
                    // The field lists come from the laps in this table, so the repeating columns
                    // hold only fields in use. Their lengths size the column set, so the lists
                    // passed to FillIndividualDetails below must be these same arrays, or values
                    // would land in the wrong repeating columns.
                    CustomFieldEvent[] customFieldList = GetCustomFieldsInUse(allLaps);
                    HTMLFileFastestLapsColumns columns = new HTMLFileFastestLapsColumns(eligibilityFieldList.Length, customFieldList.Length);

                    // Fills in the shared individual columns. The entries set after this describe
                    // the columns specific to fastest laps, and any entry left null marks a column
                    // that is not shown.
                    ColumnInformation[] columnList = CreateColumnInformation(columns,
                        EntryEvent.BibNumberTypeLabel(eventObj, true),
                        eventObj.CombinedEvent.NameStyleType.ShowCompetitorNames(allLaps),
                        eligibilityFieldList, customFieldList);


                    // Sorting uses the key "Position"; each row supplies a sortable value for it
                    // through AddSortablePositionContent.
                    columnList[columns.Position.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Pos"),
                        sortInfo: new[] { new SortInfo("Position", null) });

                    // The Class column is only described for a course table whose course has at
                    // least one true class; otherwise its entry stays null.
                    if (courseClass is Course && Class.AreAnyTrueClasses(Class.GetClassesForCourse(courseClass.CourseDetails)))
                    {
                        columnList[columns.Class.Number] = new ColumnInformation(Alignment.Centre, new TitleInfo("Class"), DetailsSetGeneral);
                    }
                    columnList[columns.LapTime.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Lap Time"));
                    columnList[columns.LapNo.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Lap"));

                    // The title gets a handicap name only for handicap tables. Course details are
                    // appended through CourseInfo.
                    HTMLFileTable table = new HTMLFileTable(this,
                        courseClassHelper.GetTitle(courseClass.Name, courseClass is Course, mainResults, categories,
                            isHandicap ? HandicapTypeHelper.HandicapName(courseClass) : null, eligibility, courseClassSettings),
                        columnList, CourseInfo(courseClass.CourseDetails));


                    // Add results
                    foreach (Lap lap in allLaps)
                    {
                        HTMLFileTable.HTMLFileTableRow row = new HTMLFileTable.HTMLFileTableRow(table);
                        // Fills the shared person columns from the lap's entry, using the same
                        // field lists that sized the repeating columns.
                        FillIndividualDetails(columns, row, eligibilityFieldList, customFieldList, lap.EntryEvent.Entry);
                        // Only writes the bib when CreateColumnInformation described a bib column;
                        // a null entry means the event shows none.
                        if (columnList[columns.BibNumber.Number] != null)
                        {
                            row.AddBibNumberContent(columns.BibNumber.Number, lap.BibNumberForDisplay(true));
                        }
                        row.AddSortablePositionContent(columns.Position.Number, lap.Position);
                        row.AddContent(columns.Class.Number, lap.EntryEvent.Class.Name);
                        // Lap times use the combined event's display format, so they match the
                        // time formatting on other pages.
                        row.AddContent(columns.LapTime.Number, eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, lap.LapTime));
                        row.AddContent(columns.Competitor.Number, lap.CompetitorRepresentation);
                        // The lap number goes through CommonFunctions.SmartPosition before " lap"
                        // is appended.
                        row.AddContent(columns.LapNo.Number, CommonFunctions.SmartPosition(lap.LapNumber) + " lap");
                    }
                }
            }


            /// <summary>
            /// Columns in the event results output.
            /// </summary>
            private class HTMLFileEventResultsColumns : HTMLFileIndividualResultsColumns
            {
                /// <summary>
                /// Relay team column.
                /// </summary>
                public Column RelayTeam { get; private set; }

                /// <summary>
                /// Relay class column.
                /// </summary>
                public Column RelayClass { get; private set; }

                /// <summary>
                /// Relay category column.
                /// </summary>
                public Column RelayCategory { get; private set; }

                /// <summary>
                /// Class name column.
                /// </summary>
                public Column Class { get; private set; }

                /// <summary>
                /// Score column.
                /// </summary>
                public Column Score { get; private set; }

                /// <summary>
                /// Laps column.
                /// </summary>
                public Column Laps { get; private set; }

                /// <summary>
                /// Last location column.
                /// </summary>
                public Column LastLocation { get; private set; }

                /// <summary>
                /// Time column.
                /// </summary>
                public Column Time { get; private set; }

                /// <summary>
                /// Behind column.
                /// </summary>
                public Column Behind { get; private set; }

                /// <summary>
                /// Award column.
                /// </summary>
                public Column Award { get; private set; }

                /// <summary>
                /// Points column.
                /// </summary>
                public Column Points { get; private set; }

                /// <summary>
                /// Penalty points column.
                /// </summary>
                public Column PenaltyPoints { get; private set; }

                /// <summary>
                /// Manual points bonus adjust column.
                /// </summary>
                public Column ManualPointsBonusAdjust { get; private set; }

                /// <summary>
                /// Manual points penalty adjust column.
                /// </summary>
                public Column ManualPointsPenaltyAdjust { get; private set; }

                /// <summary>
                /// Start wave column.
                /// </summary>
                public Column StartWave { get; private set; }

                /// <summary>
                /// Last data time column.
                /// </summary>
                public Column LastDataTime { get; private set; }

                /// <summary>
                /// Next ETA message column.
                /// </summary>
                public Column NextETAMessage { get; private set; }

                /// <summary>
                /// Handicap column.
                /// </summary>
                public Column Handicap { get; private set; }

                /// <summary>
                /// Handicap factor column.
                /// </summary>
                public Column HandicapFactor { get; private set; }

                /// <summary>
                /// Handicap result column.
                /// </summary>
                public Column HandicapResult { get; private set; }

                /// <summary>
                /// Stage keys columns.
                /// </summary>
                public RepeatingColumnPattern Stages { get; private set; }

                /// <summary>
                /// Activities columns.
                /// </summary>
                public RepeatingColumnPattern Activity { get; private set; }

                /// <summary>
                /// Time limit columns.
                /// </summary>
                public RepeatingColumnPattern TimeLimits { get; private set; }

                /// <summary>
                /// Lap time columns.
                /// </summary>
                public RepeatingColumnPattern LapTimes { get; private set; }

                /// <summary>
                /// Points matrix columns.
                /// </summary>
                public RepeatingColumn PointsMatrix { get; private set; }

                /// <summary>
                /// Points matrix discipline columns .
                /// </summary>
                public RepeatingColumnPattern PointsMatrixDisciplines { get; private set; }

                /// <summary>
                /// Journey Time column.
                /// </summary>
                public Column JourneyTime { get; private set; }

                /// <summary>
                /// Excluded Excess column.
                /// </summary>
                public Column ExcludedExcess { get; private set; }

                /// <summary>
                /// Liaison Excess column.
                /// </summary>
                public Column LiaisonExcess { get; private set; }

                /// <summary>
                /// Penalty Time column.
                /// </summary>
                public Column PenaltyTime { get; private set; }

                /// <summary>
                /// Bonus Time column.
                /// </summary>
                public Column BonusTime { get; private set; }

                /// <summary>
                /// Stage Penalties column.
                /// </summary>
                public Column StagePenalties { get; private set; }

                /// <summary>
                /// Complex scoring columns.
                /// </summary>
                public RepeatingColumn ComplexScoringColumns { get; private set; }

                /// <summary>
                /// Start time column.
                /// </summary>
                public Column StartTime { get; private set; }

                /// <summary>
                /// Split columns.
                /// </summary>
                public RepeatingColumnPattern Splits { get; private set; }


                // Constructor
                public HTMLFileEventResultsColumns(int numEligibilityFields, int numCustomFields, int numStageKeys, int numActivities, int numTimeLimits,
                    int numLaps, int numberPointsControls, int numberPointsDisciplines, int numSplits, int numComplexScoringColumns)
                {
                    // Construction order sets the column numbers. A RepeatingColumnPattern
                    // reserves, for each item, a block as wide as its third argument: Stages,
                    // Activity and PointsMatrixDisciplines take 3 per item, LapTimes 2 per lap,
                    // Splits 4 per split, and TimeLimits one per TimeLimitColumns value. For
                    // example, numLaps = 5 reserves 10 consecutive numbers, and every column built
                    // after LapTimes moves along by that many.
                    Certificate = new Column(columns);
                    Photos = new Column(columns);
                    Position = new Column(columns);
                    BibNumber = new Column(columns);
                    Name = new Column(columns);
                    CompetitorNames = new Column(columns);
                    RelayTeam = new Column(columns);
                    Club = new Column(columns);
                    Country = new Column(columns);
                    RelayClass = new Column(columns);
                    RelayCategory = new Column(columns);
                    Category = new Column(columns);
                    Class = new Column(columns);
                    Score = new Column(columns);
                    Laps = new Column(columns);
                    LastLocation = new Column(columns);
                    Time = new Column(columns);
                    Behind = new Column(columns);
                    Award = new Column(columns);
                    Points = new Column(columns);
                    PenaltyPoints = new Column(columns);
                    ManualPointsBonusAdjust = new Column(columns);
                    ManualPointsPenaltyAdjust = new Column(columns);
                    StartWave = new Column(columns);
                    LastDataTime = new Column(columns);
                    NextETAMessage = new Column(columns);
                    Eligibility = new RepeatingColumn(columns, numEligibilityFields);
                    CustomField = new RepeatingColumn(columns, numCustomFields);
                    Handicap = new Column(columns);
                    HandicapFactor = new Column(columns);
                    HandicapResult = new Column(columns);
                    Stages = new RepeatingColumnPattern(columns, numStageKeys, 3);
                    Activity = new RepeatingColumnPattern(columns, numActivities, 3);
                    // The block width is the count of TimeLimitColumns values (four now), so
                    // adding a value to that enum widens every time-limit block and renumbers all
                    // later columns.
                    TimeLimits = new RepeatingColumnPattern(columns, numTimeLimits, Enum.GetValues(typeof(TimeLimitColumns)).Length);
                    LapTimes = new RepeatingColumnPattern(columns, numLaps, 2);
                    PointsMatrix = new RepeatingColumn(columns, numberPointsControls);
                    PointsMatrixDisciplines = new RepeatingColumnPattern(columns, numberPointsDisciplines, 3);
                    JourneyTime = new Column(columns);
                    ExcludedExcess = new Column(columns);
                    LiaisonExcess = new Column(columns);
                    PenaltyTime = new Column(columns);
                    BonusTime = new Column(columns);
                    StagePenalties = new Column(columns);
                    ComplexScoringColumns = new RepeatingColumn(columns, numComplexScoringColumns);
                    StartTime = new Column(columns);
                    // Built last, so the number of splits never shifts the number of any other
                    // column.
                    Splits = new RepeatingColumnPattern(columns, numSplits, 4);
                }
            }


            /// <summary>
            /// Columns shown for each time limit.
            /// </summary>
            private enum TimeLimitColumns { Time, Points, Penalty, Position }
        }
    }
}
