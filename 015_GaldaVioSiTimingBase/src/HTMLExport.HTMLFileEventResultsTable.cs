/*
 * Builds one HTML results table for a course or class and, when fastest laps are enabled, adds
 * matching tables to cached per-section fastest-laps files. It first works out from the export
 * settings and the course which optional data to ask for, then fetches ranked entries from
 * EntryEvent.GetResults. A first pass over those entries finds which optional columns any row
 * needs, and HTMLFileEventResultsColumns fixes every column number from the resulting counts.
 * Column headers are filled before an HTMLFileTable is created, and then one row per entry is
 * written into the same column numbers. The method relies on the settings, eventObj, coordinator,
 * irs, badgeStandardLookup and htmlFileFastestLaps members.
 */
using System.Collections.Generic;
using System;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.HTMLExportConfig;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// HTML output
    /// </summary>
    public partial class HTMLExport
    {
        private partial class HTMLFileEventResults : HTMLFileIndividualResults
        {
            /// <summary>
            /// Renders one table into this results file. mainResults marks the primary table, which
            /// is the only one that gets badge and colour standards and split time loss. categories
            /// and eligibility are passed to GetResults to narrow the entries. isHandicap switches
            /// off every position and time-behind column. The same arguments go unchanged to each
            /// fastest-laps file, so that file receives a table matching this one. Nothing is
            /// returned: the table and its rows are built through HTMLFileTable, which is given
            /// this file as its owner.
            /// </summary>
            private void AddTable(HTMLExportCourseClassSettings courseClassSettings, ICourseClass courseClass, EntryEvent[] entriesWholeCourseClass,
                bool mainResults = false, CategoryResultsCategories categories = null, EligibilityFieldResult eligibility = null, bool isHandicap = false)
            {
                // Fastest-laps files are created on demand and cached in htmlFileFastestLaps. The
                // cache is keyed by course details, then by lap section index, then by
                // FastestLapsType. Several classes or categories on one course therefore share one
                // file per section and type, and each call appends its own table to that shared
                // file.
                if (settings.FastestLaps)
                {
                    // Fastest laps apply to courses scored by laps, and to courses with other
                    // result methods that have lap controls. Any other course skips the whole
                    // block.
                    if (courseClass.CourseDetails.ResultMethod == ResultMethod.Laps || courseClass.CourseDetails.GotLapControls)
                    {
                        if (!htmlFileFastestLaps.ContainsKey(courseClass.CourseDetails))
                        {
                            htmlFileFastestLaps.Add(courseClass.CourseDetails, new Dictionary<int, Dictionary<FastestLapsType, HTMLFileFastestLaps>>());
                        }
                        // Lap sections are counted on OnlyVariant, so only that variant's section
                        // layout decides how many fastest-laps files exist per type.
                        for (var lapSection = 0; lapSection < courseClass.CourseDetails.OnlyVariant.NumberLapSections; lapSection++)
                        {
                            if (!htmlFileFastestLaps[courseClass.CourseDetails].ContainsKey(lapSection))
                            {
                                htmlFileFastestLaps[courseClass.CourseDetails].Add(lapSection, new Dictionary<FastestLapsType, HTMLFileFastestLaps>());
                            }
                            // Enum.GetValues returns every FastestLapsType value. Each lap section
                            // therefore gets one file per type, created the first time that
                            // combination is seen.
                            foreach (FastestLapsType fastestLapsType in Enum.GetValues(typeof(FastestLapsType)))
                            {
                                if (!htmlFileFastestLaps[courseClass.CourseDetails][lapSection].ContainsKey(fastestLapsType))
                                {
                                    // The file name is the results file stem, then the course
                                    // name, then the section name when there is one, then a suffix
                                    // for the type. For example, results file "res.html", course
                                    // "Long", section "A" and type All give
                                    // "res_Long_A_fastestlaps.html", provided
                                    // MakeFilenameNoExtension returns those words unchanged.
                                    string lapSectionOutputFile = Path.GetFileNameWithoutExtension(filenameNoPath) + "_" + CommonFunctions.MakeFilenameNoExtension(courseClass.CourseDetails.Name, true);
                                    string sectionName = courseClass.CourseDetails.OnlyVariant.LapSectionNameForReporting(lapSection);
                                    if (!string.IsNullOrEmpty(sectionName))
                                    {
                                        lapSectionOutputFile += "_" + CommonFunctions.MakeFilenameNoExtension(sectionName, true);
                                    }
                                    // The type suffix keeps the two files of one lap section
                                    // apart, and it also supplies the .html extension.
                                    switch (fastestLapsType)
                                    {
                                        case FastestLapsType.All:
                                            lapSectionOutputFile += "_fastestlaps.html";
                                            break;
                                        case FastestLapsType.OnePerCompetitor:
                                            lapSectionOutputFile += "_fastestlapsteam.html";
                                            break;
                                    }
                                    // The new file gets a "Results" link back to this file's name,
                                    // the shared courseClassHelper, and the section and type it
                                    // lists.
                                    var fileObj = new HTMLFileFastestLaps(coordinator, courseClass.CourseDetails, 
                                        lapSectionOutputFile, HTMLExport.CreateLink("Results", filenameNoPath), courseClassHelper,
                                        lapSection, fastestLapsType);
                                    // Registers the new file among this file's other results
                                    // links, titled by Lap.FastestLapsTitle. The title uses
                                    // MoreThanOneCourse, so it can name the course when several
                                    // courses are exported together.
                                    AddOtherResultsFileLink(fileObj, 
                                        Lap.FastestLapsTitle(courseClass.CourseDetails, courseClassHelper.MoreThanOneCourse, lapSection, fastestLapsType));
                                    htmlFileFastestLaps[courseClass.CourseDetails][lapSection].Add(fastestLapsType, fileObj);
                                }
                                // This call runs for every table, whether or not the file was just
                                // created. It forwards all of this table's arguments, so each
                                // class, category or handicap table processed here also adds a
                                // matching table to the shared fastest-laps file.
                                htmlFileFastestLaps[courseClass.CourseDetails][lapSection][fastestLapsType].AddTable(courseClass, entriesWholeCourseClass, mainResults, categories, eligibility, isHandicap, courseClassSettings); 
                            }
                        }
                    }
                }
                var isCourse = courseClass is Course;

                bool showPositions;
                {
                    var nonCompEvntSrtOrd = eventObj.CombinedEvent.NonCompetitiveEventSortOrder;
                    // This flag is true when the event has no non-competitive
                    // sort order and this is not a handicap table. Every position, "Pos" and
                    // time-behind sub-column below is gated on it, and the same test guards the
                    // Position column in the row loop.
                    showPositions = !nonCompEvntSrtOrd.HasValue && !isHandicap;
                }
                // GotExcludedLimits(false) and GotExcludedLimits(true) are course-level flags.
                // They decide whether the "Excl Excess" and "Liaison Excess" columns exist for the
                // whole table, and rows whose excess is zero get an empty cell.
                var gotExcluded = courseClass.CourseDetails.GotExcludedLimits(false);
                var gotLiaison = courseClass.CourseDetails.GotExcludedLimits(true);
                // Starts as an empty array rather than null, so timeLimitControls.Length can drive
                // the GetResults flag and the column count even when time limits are switched off
                // in the settings.
                CourseControl[] timeLimitControls = new CourseControl[0];
                if (settings.TimeLimits) timeLimitControls = courseClass.CourseDetails.TimeLimitControls;
                CalcLegPositions calcLegPositions = CalcLegPositions.No;
                // Splits need both an export setting other than None and a course that
                // CanDoSplits. This one flag later controls the Start Time column, the split
                // columns and the split cells in each row.
                var showSplits = settings.SplitTimes != HTMLExportSplits.None && courseClass.CourseDetails.CanDoSplits;
                if (showSplits)
                {
                    // If any control in any variant hides its results, leg positions are not
                    // requested at all and calcLegPositions stays No. In that case the split cells
                    // show totals only, with no leg line, and the "Leg" sort option is dropped
                    // from the split headers.
                    var timeLossMask = false;
                    foreach (var courseVariant in courseClass.CourseDetails.Variants)
                    {
                        foreach (var courseControl in courseVariant.Controls)
                        {
                            if (courseControl.HideControlResults)
                            {
                                timeLossMask = true;
                                // This break leaves only the inner loop over controls. The outer
                                // loop over variants carries on, but nothing in it can set the
                                // flag back to false.
                                break;
                            }
                        }
                    }
                    // Leg positions are the default level once no control hides results. Time loss
                    // is added on top only under the narrower test below.
                    if (!timeLossMask)
                    {
                        calcLegPositions = CalcLegPositions.LegPositions;
                        // Time loss needs three things: the main results table, a whole-course
                        // table rather than a class table, and no interim result settings (irs is
                        // null). Class tables, category tables and interim results get leg
                        // positions only, so they never have the fourth split sub-column.
                        if (settings.SplitTimes == HTMLExportSplits.SplitsAndTimeLoss)
                        {
                            if (mainResults && courseClass is Course && irs == null)
                            {
                                calcLegPositions = CalcLegPositions.LegPositionsAndTimeLoss;
                            }
                        }
                    }
                }
                // Lap positions are published only when showPositions is true. Lap times alone
                // can still show for lap-scored courses, or for courses with lap controls.
                bool publishLaps = settings.LapTimes && showPositions && (courseClass.CourseDetails.ResultMethod == ResultMethod.Laps || courseClass.CourseDetails.GotLapControls);

                // The stage keys are passed as a delegate because they depend on the interim
                // settings that GetResults resolves. The variable stays null when stage times are
                // not exported or the course has no stages, and GetResults then receives no key
                // function. The last argument also asks for sector keys when the setting is
                // StageTimesAndSectors.
                EntryEvent.GetStageTimeKeys matrixOrder = null;
                if (settings.StageTimes != HTMLExportStageTimes.None && courseClass.CourseDetails.UseStages)
                {
                    matrixOrder = resolvedInterimResultSettings => StageTimeKey.GetKeysDetail(courseClass, resolvedInterimResultSettings, entriesWholeCourseClass,
                        true, settings.StageTimes == HTMLExportStageTimes.StageTimesAndSectors);
                }
                // Discipline names come only from points courses whose single variant has a
                // multi-discipline score config, and only when points matrices are exported. In
                // every other case the array stays empty and no discipline columns or totals are
                // produced.
                var disciplines = new string[0];
                if (courseClass.CourseDetails.ResultMethod == ResultMethod.Points && settings.PointsMatrices && 
                    courseClass.CourseDetails.OnlyVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null)
                {
                    var disciplinesList = new List<string>();
                    foreach (var discipline in courseClass.CourseDetails.OnlyVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline)
                    {
                        disciplinesList.Add(discipline.Name);
                    }
                    disciplines = disciplinesList.ToArray();
                }

                // This is the central query. It returns the ranked entries in ReturnValue, the
                // resolved InterimResultSettings, the stage keys, the activity names and any
                // errors. Each flag asks it to compute one optional data set: leg positions,
                // splits, activity times, stage keys, time limits, lap positions, discipline
                // totals and complex scoring. The row loop later reads these data sets from the
                // entries. Activity times are requested only when the event enables activity
                // reporting and the export setting asks for them.
                var courseClassEntries = EntryEvent.GetResults
                (
                    courseClass, 
                    categories,
                    eligibility, 
                    null,
                    isHandicap,
                    false,
                    false,
                    irs,
                    calcLegPositions,
                    showSplits,
                    (courseClass.CourseDetails.Event.GetActivityOption(ActivityOptions.UseActivityReporting) && settings.ActivityTimes),
                    matrixOrder,
                    (timeLimitControls.Length > 0),
                    publishLaps,
                    disciplines,
                    courseClass.CourseDetails.ComplexScoring,
                    null,
                    null,
                    CompetitiveFlags.Results,
                    entriesWholeCourseClass
                );
                // Errors from GetResults are only logged through the coordinator. The table is
                // still built from whatever entries were returned.
                foreach (var error in courseClassEntries.Errors)
                {
                    coordinator.logMessage(error);
                }
                // When the course defines a fixed splits-reporting course, every row shares the
                // same split columns and headers titled with the control. When that array is
                // empty, each row lists its own punched controls, and the column count becomes the
                // largest per-entry count found in the scan below.
                var splitsReportingCourse = new CourseControl[0];
                if (showSplits)
                {
                    splitsReportingCourse = courseClass.CourseDetails.SplitsReportingCourse(courseClassEntries.InterimResultSettings, true);
                }
                var maxSplitNumberToShow = splitsReportingCourse.Length;
                // Maps each lap section's report name (an empty string when it has none) to the
                // largest lap count. For lap-scored courses every section starts at 0 and
                // CalcMaxLapsInEachSection raises it from each result. For lap-control courses the
                // counts are read from the configured NumberLaps further down.
                var maxNumberLapsInEachLapSection = new Dictionary<string, int>();
                if (settings.LapTimes && courseClass.CourseDetails.ResultMethod == ResultMethod.Laps)
                {
                    for (var lapSection = 0; lapSection < courseClass.CourseDetails.OnlyVariant.NumberLapSections; lapSection++)
                    {
                        maxNumberLapsInEachLapSection.Add(courseClass.CourseDetails.OnlyVariant.LapSectionNameForReporting(lapSection) ?? string.Empty, 0);
                    }
                }
                // These flags are gathered in one pass over all entries. Each optional column then
                // appears only when at least one row has a non-zero or present value for it.
                var anyNonCompleters = false;
                var anyPenalties = false;
                var anyBonuses = false;
                var anyStagePenalty = false;
                var anyManualBonuses = false;
                var anyManualPenalties = false;
                foreach (var entryEvent in courseClassEntries.ReturnValue)
                {
                    // Each result is read at the resolved interim settings, so interim tables
                    // measure the same result that the rows will later display.
                    var result = entryEvent.GetResultAt(courseClassEntries.InterimResultSettings);
                    if (showSplits && splitsReportingCourse.Length == 0)
                    {
                        // Without a fixed splits course, the split column count is the largest
                        // filtered split count of any entry. For example, entries with 5, 8 and 6
                        // splits give 8 split groups, and shorter rows leave their last groups
                        // empty.
                        maxSplitNumberToShow = Math.Max(maxSplitNumberToShow, FilterSplitsNotFixedSplitsCourse(courseClass.CourseDetails, result).Length);
                    }
                    if (settings.LapTimes && courseClass.CourseDetails.ResultMethod == ResultMethod.Laps)
                    {
                        LapSectionHelper.CalcMaxLapsInEachSection(maxNumberLapsInEachLapSection, result);
                    }
                    // A single entry that has not fully returned is enough to allow the "Last
                    // Seen" column, which is added later under further conditions.
                    if (!entryEvent.AllReturnedOrLostBroken) anyNonCompleters = true;
                    if (result.TotalTimePenalty != TimeSpan.Zero) anyPenalties = true;
                    if (result.TotalTimeBonus != TimeSpan.Zero) anyBonuses = true;
                    // Stage penalties are looked up only on courses that use stages. Any entry
                    // with at least one penalty turns on the "Penalty Details" column.
                    if (courseClass.CourseDetails.UseStages && StagePenalty.Get(entryEvent).Length > 0) anyStagePenalty = true;
                    if (courseClass.CourseDetails.ResultMethod == ResultMethod.Points)
                    {
                        // Manual bonus and penalty adjustments are read from the points settings
                        // at index 0. A value of 0 does not count as present, but in the row loop
                        // a stored 0 still prints as a formatted value in an existing column.
                        var bonus = entryEvent.GetManualValue(ManualValuePrototype.FixedNamePointsBonusAdjust(courseClass.CourseDetails.GetPointsSettings(0))) as ManualValueDecimal;
                        if (bonus != null && bonus.Value != 0m) anyManualBonuses = true;

                        var penalties = entryEvent.GetManualValue(ManualValuePrototype.FixedNamePointsPenaltyAdjust(courseClass.CourseDetails.GetPointsSettings(0))) as ManualValueDecimal;
                        if (penalties != null && penalties.Value != 0m) anyManualPenalties = true;
                    }
                }
                // For lap controls on a course not scored by laps, the lap columns come from
                // configuration rather than from results. A section whose NumberLaps is null adds
                // no columns. The ResultMethod tests here and above exclude each other, so this
                // code never adds to entries created by the lap-scored branch.
                if (settings.LapTimes && courseClass.CourseDetails.ResultMethod != ResultMethod.Laps && 
                    courseClass.CourseDetails.GotLapControls && courseClass.CourseDetails.OnlyVariant.CourseVariantConfig.LapConfig != null)
                {
                    for (var i = 0; i < courseClass.CourseDetails.OnlyVariant.CourseVariantConfig.LapConfig.Length; i++)
                    {
                        if (courseClass.CourseDetails.OnlyVariant.CourseVariantConfig.LapConfig[i].NumberLaps != null)
                        {
                            maxNumberLapsInEachLapSection.Add(
                                courseClass.CourseDetails.OnlyVariant.LapSectionNameForReporting(i) ?? string.Empty,
                                courseClass.CourseDetails.OnlyVariant.CourseVariantConfig.LapConfig[i].NumberLaps.Value);
                        }
                    }
                }

                // Sums the laps over all sections. For example, sections with 3 and 4 laps give 7
                // lap column groups. LapColumnTitle and GetLapSplit later receive the same
                // dictionary with a flat index from 0 to 6.
                int numberLapColumns = 0;
                foreach (int laps in maxNumberLapsInEachLapSection.Values)
                {
                    numberLapColumns += laps;
                }
                // Maps each non-cumulative stage key to its paired cumulative key, or to null when
                // it has none. The header loop and the row loop both iterate .Keys of this one
                // dictionary, so they see the keys in the same order and column indexes match.
                var stageTimeKeys = new Dictionary<StageTimeKey, StageTimeKey>();
                var anyDirect = false;
                if (courseClass.CourseDetails.UseStages && settings.StageTimes != HTMLExportStageTimes.None)
                {
                    // The first pass adds only non-cumulative keys, so every cumulative key
                    // already has its candidate Total keys in place when the second pass pairs it.
                    foreach (var stageTimeKey in courseClassEntries.StageTimeKeys)
                    {
                        if (stageTimeKey.KeyType != StageTimeKeyType.Cumulative)
                        {
                            stageTimeKeys.Add(stageTimeKey, null);
                        }
                    }
                    // Cumulative keys never get their own column. Each one becomes the second line
                    // of the first Total key with the same stage name.
                    foreach (var stageTimeKey in courseClassEntries.StageTimeKeys)
                    {
                        if (stageTimeKey.KeyType == StageTimeKeyType.Cumulative)
                        {
                            // anyDirect is set for any cumulative key, even one that finds no
                            // Total key to pair with. That switches every stage cell in every row
                            // to the multi-line layout.
                            anyDirect = true;
                            foreach (var stageStageTimeKey in stageTimeKeys.Keys)
                            {
                                if (stageStageTimeKey.StageName == stageTimeKey.StageName &&
                                    stageStageTimeKey.KeyType == StageTimeKeyType.Total)
                                {
                                    // This changes a value in the dictionary whose Keys are being
                                    // enumerated. The break right after it ends that enumeration
                                    // before it would resume, so the loop never continues after
                                    // the change.
                                    stageTimeKeys[stageStageTimeKey] = stageTimeKey;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Badge and colour standards stay null unless this is the main table and no
                // interim settings apply. The Award column and the per-row award lookup depend on
                // them being non-null.
                BadgeCalcHelper.BadgeStandardClass badgeStandard = null;
                ColourCalcHelper.ColourStandard colourStandard = null;
                var moreMeta = new List<string>();
                if (courseClassEntries.InterimResultSettings == null)
                {
                    if (mainResults)
                    {
                        // Badge standards exist only per class, looked up by class ID. Course
                        // tables and classes missing from badgeStandardLookup get none.
                        if (courseClass is Class && badgeStandardLookup.ContainsKey(((Class)courseClass).ID))
                        {
                            badgeStandard = badgeStandardLookup[((Class)courseClass).ID];
                            // Adds one metadata line for each badge standard that has a time, in
                            // enum order, shaped as "<formatted enum name>: <display time>".
                            foreach (BadgeCalcHelper.BadgeStandard badgeStandardEnum in Enum.GetValues(typeof(BadgeCalcHelper.BadgeStandard)))
                            {
                                var badgeTime = badgeStandard.GetBadgeTime(badgeStandardEnum);
                                if (badgeTime != null)
                                {
                                    moreMeta.Add(CommonFunctions.FormatEnumName(badgeStandardEnum.ToString()) + 
                                        ": " +
                                        eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, badgeTime));
                                }
                            }
                        }
                        // Colour standards are worked out from the entries of this table. The
                        // setting chooses whether men and women get separate standards. A null
                        // result means no colour lines and no colour awards.
                        if (settings.ColourStandards != ColourStandardsExport.None)
                        {
                            colourStandard = ColourCalcHelper.GetStandardCourse(courseClass,
                                settings.ColourStandards == ColourStandardsExport.SeparateMensAndWomensStandards,
                                courseClassEntries.ReturnValue);
                            if (colourStandard != null)
                            {
                                foreach (ColourCalcHelper.StandardType colourStandardEnum in Enum.GetValues(typeof(ColourCalcHelper.StandardType)))
                                {
                                    var colourTime = colourStandard.GetTime(colourStandardEnum);
                                    if (colourTime != null)
                                    {
                                        moreMeta.Add(colourStandard.Name(colourStandardEnum) + 
                                            ": " + 
                                            eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, colourTime));
                                    }
                                }
                            }
                        }
                    }
                }

                // Points matrix columns cover the controls of the single variant, in the order
                // that variant lists them.
                var pointsMatrixCourseControls = new List<CourseControl>();
                if (courseClass.CourseDetails.ResultMethod == ResultMethod.Points && settings.PointsMatrices)
                {
                    foreach (var courseControl in courseClass.CourseDetails.OnlyVariant.Controls)
                    {
                        // Only controls numbered strictly between the start and finish numbers are
                        // kept. Any control with the Transition bit set in ControlType is also
                        // skipped.
                        if (courseControl.Number > CourseControl.StartControlNumber && courseControl.Number < CourseControl.FinishControlNumber &&
                            (courseControl.ControlType & ControlType.Transition) == 0)
                        {
                            pointsMatrixCourseControls.Add(courseControl);
                        }
                    }
                }
                // The column count is taken from the first entry's export columns: one per column,
                // plus one more when that column has rank legends. For example, three columns
                // where one has legends give 4. The header and every row index
                // ComplexScoringColumns with a running counter, so each row's columns must have
                // the same shape.
                var complexScoringNumberColumns = 0;
                if (courseClassEntries.ReturnValue.Length > 0 && courseClass.CourseDetails.ComplexScoring)
                {
                    var first = courseClassEntries.ReturnValue[0];
                    var exportColumns = courseClass.CourseDetails.GetComplexScoringResultExportColumnsForPublishing(
                        ComplexScoringConfig.ExportTypes.Html, first);
                    if (exportColumns != null)
                    {
                        foreach (var exportColumn in exportColumns)
                        {
                            // Whenever complex scoring returns export columns, the Penalty and
                            // Bonus time columns are switched off, whatever the entries hold.
                            anyPenalties = false;
                            anyBonuses = false;
                            complexScoringNumberColumns++;
                            if (exportColumn.RankLegends.Length > 0)
                            {
                                complexScoringNumberColumns++;
                            }
                        }
                    }
                }

                // Lists the eligibility and custom fields that the returned entries use. Their
                // lengths size the column layout, and the arrays themselves are passed on so
                // headers and cells name the same fields.
                var eligibilityTotal = GetEligibilityFieldsInUse(courseClassEntries.ReturnValue);
                var customTotal = GetCustomFieldsInUse(courseClassEntries.ReturnValue);
                // Fixes every column number from these counts. Every later header and row write
                // addresses columns only through this object, so each count passed here must equal
                // the number of groups the loops below fill.
                var columns = new HTMLFileEventResultsColumns
                (
                    eligibilityTotal.Length,
                    customTotal.Length,
                    stageTimeKeys.Count,
                    courseClassEntries.Activities.Length,
                    timeLimitControls.Length,
                    numberLapColumns,
                    pointsMatrixCourseControls.Count,
                    disciplines.Length,
                    maxSplitNumberToShow,
                    complexScoringNumberColumns
                );
                // Returns the header array with the shared individual columns already filled. A
                // slot left null is a column that is not shown, which is why the row code tests
                // columnInformation[...] != null before filling several optional columns.
                var columnInformation = CreateColumnInformation
                (
                    columns,
                    EntryEvent.BibNumberTypeLabel(eventObj, true),
                    eventObj.CombinedEvent.NameStyleType.ShowCompetitorNames(courseClassEntries.ReturnValue),
                    eligibilityTotal,
                    customTotal,
                    mainResults
                );
                // Team is always shown for relays. Relay and category columns appear only when the
                // event has more than one relay class or defines a relay category type.
                if (eventObj.IsRelay)
                {
                    columnInformation[columns.RelayTeam.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Team"), DetailsSetGeneral, null, null, null);
                    if (RelayClass.GetClassesForEvent(eventObj).Length > 1)
                    {
                        columnInformation[columns.RelayClass.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Relay"), DetailsSetGeneral, null, null, null);
                    }
                    if (eventObj.RelayCategoryType != null)
                    {
                        columnInformation[columns.RelayCategory.Number] = new ColumnInformation(Alignment.Left, new TitleInfo(eventObj.RelayCategoryType.Label), DetailsSetGeneral, null, null, null);
                    }
                }
                // The Class column is shown only on course tables whose course has real classes,
                // because a class table would repeat one name on every row.
                if (courseClass is Course && Class.AreAnyTrueClasses(Class.GetClassesForCourse(courseClass.CourseDetails)))
                {
                    columnInformation[columns.Class.Number] = new ColumnInformation(Alignment.Centre, new TitleInfo("Class"), DetailsSetGeneral, null, null, null);
                }
                // Points courses always show Score, Points and Bonus/Penalty. The manual
                // adjustment columns appear only when the scan found a non-zero adjustment.
                if (courseClass.CourseDetails.ResultMethod == ResultMethod.Points)
                {
                    columnInformation[columns.Score.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Score"));
                    columnInformation[columns.Points.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Points"), DetailsSetGeneral, null, null, null);
                    columnInformation[columns.PenaltyPoints.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Bonus/Penalty"), DetailsSetGeneral, null, null, null);
                    if (anyManualBonuses) columnInformation[columns.ManualPointsBonusAdjust.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Manual Bonus"), DetailsSetGeneral, null, null, null);
                    if (anyManualPenalties) columnInformation[columns.ManualPointsPenaltyAdjust.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Manual Penalty"), DetailsSetGeneral, null, null, null);
                }
                // The Laps header appears for lap-scored courses, or for courses with lap controls
                // when interim settings apply. The row loop uses the same split: lap scores for
                // lap-scored courses, and the last interim lap otherwise.
                if (courseClass.CourseDetails.ResultMethod == ResultMethod.Laps || (courseClass.CourseDetails.GotLapControls && courseClassEntries.InterimResultSettings != null))
                {
                    columnInformation[columns.Laps.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Laps"));
                }
                // ShowLastLocation decides from the interim settings and result method. The row
                // loop calls it again with the same arguments, so the header and the cells agree.
                if (InterimResultSettings.ShowLastLocation(courseClassEntries.InterimResultSettings, courseClass.CourseDetails.ResultMethod))
                {
                    columnInformation[columns.LastLocation.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Last Location"));
                }
                // Time is the only result column always added here. CreateColumnInformation fills
                // the shared individual columns.
                columnInformation[columns.Time.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Time"));
                {
                    var nonCompEvntSrtOrd = eventObj.CombinedEvent.NonCompetitiveEventSortOrder;
                    // Behind uses the same no-sort-order and not-handicap test as showPositions,
                    // plus the course's own time-behind ability.
                    if (!nonCompEvntSrtOrd.HasValue && courseClass.CourseDetails.CanDoTimeBehind(courseClassEntries.InterimResultSettings != null) && !isHandicap)
                        columnInformation[columns.Behind.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Behind"), DetailsSetGeneral, null, null, null);
                }
                // Award is shown for courses with their own awards, or when badge or colour
                // standards were found for this main table.
                if (courseClass.CourseDetails.GotAwards || badgeStandard != null || colourStandard != null)
                {
                    columnInformation[columns.Award.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Award"), DetailsSetGeneral, null, null, null);
                }
                if (courseClass.CourseDetails.StartContainsMiniMassWithWaveNames())
                {
                    columnInformation[columns.StartWave.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Start Wave"), DetailsSetGeneral, null, null, null);
                }

                // "Last Seen" appears only when results are not final, no interim settings apply,
                // the event has no team result sheet number cards, and at least one entry has not
                // fully returned.
                if (!courseClass.Event.FinalForResults && courseClassEntries.InterimResultSettings == null)
                {
                    if (courseClass.Event.TeamResultSheetNumberCards == null)
                    {
                        if (anyNonCompleters)
                        {
                            columnInformation[columns.LastDataTime.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Last Seen"), DetailsSetGeneral, null, null, null);
                        }
                    }
                }

                // The "Next ETA" column is only for results that are not final on courses that
                // have ETAs. Each cell asks StoredResultHelper for its message.
                if (!courseClass.Event.FinalForResults && courseClass.CourseDetails.GotETAs)
                {
                    columnInformation[columns.NextETAMessage.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Next ETA"));
                }

                // Handicap results add three columns: the handicap value, its factor, and the
                // handicapped result titled with the handicap name and the result method title.
                if (HandicapTypeHelper.HandicapResultsApply(courseClass) != HandicapTypeHelper.HandicapResultType.None)
                {
                    columnInformation[columns.Handicap.Number] = new ColumnInformation(Alignment.Right, new TitleInfo(HandicapTypeHelper.HandicapName(courseClass)), DetailsSetGeneral, null, null, null);
                    columnInformation[columns.HandicapFactor.Number] = new ColumnInformation(Alignment.Right, new TitleInfo(HandicapTypeHelper.HandicapFactorLabel(courseClass)), DetailsSetGeneral, null, null, null);
                    columnInformation[columns.HandicapResult.Number] = new ColumnInformation(Alignment.Right, new TitleInfo(HandicapTypeHelper.HandicapName(courseClass) + " " + ResultMethodHelper.ResultTitle(courseClass.CourseDetails.ResultMethod)), DetailsSetGeneral, null, null, null);
                }

                // Stage headers first count the keys of each stage name. For example, stage "A"
                // with Total and Sector keys counts 2, and stage "B" with one key counts 1.
                if (settings.StageTimes != HTMLExportStageTimes.None && stageTimeKeys != null && stageTimeKeys.Count > 0)
                {
                    var stageTotals = new Dictionary<string, int>();
                    foreach (var stageTimeKey in stageTimeKeys.Keys)
                    {
                        if (!stageTotals.ContainsKey(stageTimeKey.StageName))
                        {
                            stageTotals.Add(stageTimeKey.StageName, 0);
                        }
                        stageTotals[stageTimeKey.StageName]++;
                    }
                    // previous and i follow the key order, so group boundaries and column indexes
                    // line up with the row loop further down.
                    StageTimeKey previous = null;
                    var i = 0;
                    foreach (var stageTimeKey in stageTimeKeys.Keys)
                    {
                        string stageTitle = stageTimeKey.StageName;
                        if (!string.IsNullOrEmpty(stageTimeKey.StageVoidWord))
                        {
                            stageTitle += " " + StageTimeKey.VoidLegend(stageTimeKey.StageVoidWord);
                        }
                        TitleInfo titleInfoGroup;
                        TitleInfo titleInfoSub;
                        // A stage with two or more keys shows each key's SubTitle under a group
                        // title spanning count × NumberInPattern cells. A stage with a single key
                        // uses the stage title as its own sub-title.
                        if (stageTotals[stageTimeKey.StageName] > 1)
                        {
                            // With only one distinct stage name, the group title is dropped
                            // because it would just label the whole block.
                            if (stageTotals.Count < 2)
                            {
                                titleInfoGroup = null;
                            }
                            else
                            {
                                titleInfoGroup = new TitleInfo(stageTitle, stageTotals[stageTimeKey.StageName] * columns.Stages.NumberInPattern, Alignment.Centre);
                            }
                            titleInfoSub = new TitleInfo(stageTimeKey.SubTitle, columns.Stages.NumberInPattern, Alignment.Centre);
                        }
                        else
                        {
                            titleInfoGroup = null;
                            titleInfoSub = new TitleInfo(stageTitle, columns.Stages.NumberInPattern, Alignment.Centre);
                        }
                        // A new visual group starts on the first key, when the stage name changes,
                        // or when the keys move between sector and non-sector within one stage.
                        var isStartOfGroup = previous == null || previous.StageName != stageTimeKey.StageName ||
                                             ((previous.KeyType == StageTimeKeyType.Sector) !=
                                              (stageTimeKey.KeyType == StageTimeKeyType.Sector));
                        // True only for the last key. The group-closing flag is put on whichever
                        // sub-column of that key comes last.
                        var isEndOfWholeGroup = i == stageTimeKeys.Count - 1;
                        // Position and time-behind sub-columns are added only when the key or its
                        // paired cumulative key shows positions. That also requires showPositions
                        // to be true.
                        var punchOrder = showPositions && (stageTimeKey.ShowPositions || stageTimeKeys[stageTimeKey] != null && stageTimeKeys[stageTimeKey].ShowPositions);
                        DetailsSetInfo detailsSet;
                        switch (stageTimeKey.KeyType)
                        {
                            case StageTimeKeyType.Sector:
                                detailsSet = DetailsSetSectors;
                                break;
                            default:
                                detailsSet = DetailsSetStages;
                                break;
                        }
                        // Sub-column 0 holds the time. It closes the whole group only when no
                        // position sub-column follows it.
                        columnInformation[columns.Stages.GetColumn(i, 0).Number] =
                            new ColumnInformation(Alignment.Right, titleInfoSub, detailsSet, titleInfoGroup,
                                null, null, isStartOfGroup, isEndOfWholeGroup && !punchOrder);
                        // Sub-column 1 holds the position and sub-column 2 the time behind. Keys
                        // without positions get neither column.
                        if (punchOrder)
                        {
                            string title = stageTimeKey.SubTitle;
                            if (string.IsNullOrEmpty(stageTimeKey.SubTitle)) title = "Stage";
                            // Sort options for the position cell. "S" and "O" short codes pick the
                            // stage or overall position when both exist. The "Stage" fallback
                            // title is used only in that two-option case, while a single stage
                            // option takes SubTitle as it stands.
                            SortInfo[] sortOrder;
                            if (stageTimeKey.ShowPositions)
                            {
                                if (stageTimeKeys[stageTimeKey] != null && stageTimeKeys[stageTimeKey].ShowPositions)
                                {
                                    sortOrder = new[]{new SortInfo(title, "S"), new SortInfo("Overall", "O")};
                                }
                                else
                                {
                                    sortOrder = new[] { new SortInfo(stageTimeKey.SubTitle) };
                                }
                            }
                            else
                            {
                                if (stageTimeKeys[stageTimeKey] != null && stageTimeKeys[stageTimeKey].ShowPositions)
                                {
                                    sortOrder = new[] { new SortInfo("Overall") };
                                }
                                else
                                {
                                    sortOrder = new SortInfo[0];
                                }
                            }
                            // Time behind is shown when the key or its paired cumulative key asks
                            // for it. When it is absent, the position sub-column closes the group
                            // instead.
                            var showTimeBehind = stageTimeKey.ShowTimeBehind || stageTimeKeys[stageTimeKey] != null &&
                                                 stageTimeKeys[stageTimeKey].ShowTimeBehind;
                            columnInformation[columns.Stages.GetColumn(i, 1).Number] =
                                new ColumnInformation(Alignment.Left, titleInfoSub, detailsSet, titleInfoGroup,
                                    null, sortOrder, false, isEndOfWholeGroup && !showTimeBehind);
                            if (showTimeBehind)
                            {
                                columnInformation[columns.Stages.GetColumn(i, 2).Number] =
                                    new ColumnInformation(Alignment.Right, titleInfoSub, detailsSet, titleInfoGroup,
                                        null, null, false, isEndOfWholeGroup);
                            }
                        }
                        previous = stageTimeKey;
                        i++;
                    }
                }
                // Each activity takes a pattern of time, position and behind. Only the time column
                // exists when showPositions is false, and the last activity's behind column closes
                // the group.
                if (settings.ActivityTimes && courseClassEntries.Activities.Length > 0)
                {
                    for (int i = 0; i < courseClassEntries.Activities.Length; i++)
                    {
                        var titleInfoGroup = new TitleInfo(courseClassEntries.Activities[i], columns.Activity.NumberInPattern, Alignment.Centre);

                        // The time column starts a group only when position columns follow it.
                        // Otherwise it stands without group borders.
                        columnInformation[columns.Activity.GetColumn(i, 0).Number] =
                            new ColumnInformation(Alignment.Right, titleInfoGroup, DetailsSetActivities, null,
                                null, null, showPositions, false);
                        if (showPositions)
                        {
                            columnInformation[columns.Activity.GetColumn(i, 1).Number] =
                                new ColumnInformation(Alignment.Left, titleInfoGroup, DetailsSetActivities, null,
                                    null, new[] { new SortInfo("Activity") }, false, false);
                            columnInformation[columns.Activity.GetColumn(i, 2).Number] =
                                new ColumnInformation(Alignment.Right, titleInfoGroup, DetailsSetActivities, null,
                                                      null, null, false, i == courseClassEntries.Activities.Length - 1);
                        }
                    }
                }
                if (settings.TimeLimits && timeLimitControls != null && timeLimitControls.Length > 0)
                {
                    for (int i = 0; i < timeLimitControls.Length; i++)
                    {
                        // The group title is the control's short name from the event's naming
                        // model, spanning the full TimeLimits pattern.
                        var titleInfoGroup = new TitleInfo(courseClass.Event.ControlNamingModel.CourseControlNameShort(timeLimitControls[i]),
                            columns.TimeLimits.NumberInPattern, Alignment.Centre);
                        // One sub-column per TimeLimitColumns value. Penalty closes the group when
                        // there are no positions. Position exists only when showPositions, and it
                        // then closes the group instead.
                        foreach (TimeLimitColumns subColumn in Enum.GetValues(typeof(TimeLimitColumns)))
                        {
                            string title = CommonFunctions.FormatEnumName(subColumn.ToString());
                            var alignment = Alignment.Right;
                            var sortOrder = new SortInfo[0];
                            var include = true;
                            var isEndOfGroup = false;
                            switch (subColumn)
                            {
                                case TimeLimitColumns.Penalty:
                                    title = "Bonus/Penalty";
                                    isEndOfGroup = !showPositions;
                                    break;
                                case TimeLimitColumns.Position:
                                    include = showPositions;
                                    alignment = Alignment.Left;
                                    sortOrder = new[] {new SortInfo("Section")};
                                    isEndOfGroup = true;
                                    break;
                            }
                            if (include)
                            {
                                // (int)subColumn is used as the sub-column index, so the
                                // TimeLimitColumns values must run from 0 upward in pattern order.
                                // The row loop writes indexes 0 to 3 directly: time, score,
                                // penalty and position. Only the Time sub-column starts a group.
                                columnInformation[columns.TimeLimits.GetColumn(i, (int) subColumn).Number] =
                                    new ColumnInformation(alignment, new TitleInfo(title),
                                        DetailsSetTimeLimits, titleInfoGroup, null, sortOrder, subColumn == TimeLimitColumns.Time,
                                        i == timeLimitControls.Length - 1 && isEndOfGroup);
                            }
                        }
                    }
                }
                // Lap column groups are titled by LapSectionHelper from the flat lap index. Lap
                // positions are added only when publishLaps is true.
                if (settings.LapTimes)
                {
                    for (int i = 0; i < numberLapColumns; i++)
                    {
                        var titleInfoGroup = new TitleInfo(LapSectionHelper.LapColumnTitle(maxNumberLapsInEachLapSection, i), 
                            columns.LapTimes.NumberInPattern, Alignment.Centre);
                        columnInformation[columns.LapTimes.GetColumn(i, 0).Number] = 
                            new ColumnInformation(Alignment.Right, titleInfoGroup, 
                                DetailsSetLaps, null, null, null,
                                publishLaps, false);
                        if (publishLaps)
                        {
                            // The position sub-column closes the group on the last repeat of the
                            // LapTimes pattern.
                            columnInformation[columns.LapTimes.GetColumn(i, 1).Number] =
                                new ColumnInformation(Alignment.Left, titleInfoGroup,
                                    DetailsSetLaps, null, null, null,
                                    false, i == columns.LapTimes.NumberRepeats - 1);
                        }
                    }
                }
                // Each points-matrix control gets one centred column titled with its published
                // code. The first column starts the group and the last one closes it.
                for (var i = 0; i < pointsMatrixCourseControls.Count; i++)
                {
                    columnInformation[columns.PointsMatrix.Columns[i].Number] =
                        new ColumnInformation(Alignment.Centre, new TitleInfo(pointsMatrixCourseControls[i].ControlMaster.PublishedCode),
                            DetailsSetPointsMatrix, null, null, null, true, i == pointsMatrixCourseControls.Count - 1);
                }
                for (var i = 0; i < disciplines.Length; i++)
                {
                    // The discipline name spans that discipline's whole sub-column pattern as a
                    // group title.
                    var titleInfoGroup = new TitleInfo(disciplines[i], columns.PointsMatrixDisciplines.NumberInPattern);
                    // Each discipline has Points, Time and, when showPositions, Pos. The last
                    // discipline's final present sub-column closes the group.
                    columnInformation[columns.PointsMatrixDisciplines.GetColumn(i, 0).Number] =
                        new ColumnInformation(Alignment.Centre, new TitleInfo("Points"),
                            DetailsSetPointsMatrix, titleInfoGroup, null, null, true, false);
                    columnInformation[columns.PointsMatrixDisciplines.GetColumn(i, 1).Number] =
                        new ColumnInformation(Alignment.Centre, new TitleInfo("Time"), DetailsSetPointsMatrix, titleInfoGroup,
                            null, null, false, !showPositions && i == disciplines.Length - 1);
                    if (showPositions)
                    {
                        columnInformation[columns.PointsMatrixDisciplines.GetColumn(i, 2).Number] =
                            new ColumnInformation(Alignment.Centre, new TitleInfo("Pos"), DetailsSetPointsMatrix, titleInfoGroup,
                                null, new[] {new SortInfo("Discipline")}, false, i == disciplines.Length - 1);
                    }
                }
                // "Journey Time" depends only on stage options, and the row loop tests the same
                // condition before writing it.
                if (courseClass.CourseDetails.UseStages && courseClass.CourseDetails.StageOptions.ShowJourneyTime)
                {
                    columnInformation[columns.JourneyTime.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Journey Time"), DetailsSetGeneral, null, null, null);
                }
                if (gotExcluded)
                {
                    columnInformation[columns.ExcludedExcess.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Excl Excess"), DetailsSetGeneral, null, null, null);
                }
                if (gotLiaison)
                {
                    columnInformation[columns.LiaisonExcess.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Liaison Excess"), DetailsSetGeneral, null, null, null);
                }
                if (anyPenalties)
                {
                    columnInformation[columns.PenaltyTime.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Penalty"), DetailsSetGeneral, null, null, null);
                }
                if (anyBonuses)
                {
                    columnInformation[columns.BonusTime.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Bonus"), DetailsSetGeneral, null, null, null);
                }
                if (anyStagePenalty)
                {
                    columnInformation[columns.StagePenalties.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Penalty Details"), DetailsSetGeneral, null, null, null);
                }
                // The header re-reads the first entry's export columns, the same source used to
                // count them, so the counter below stays within the columns that were reserved.
                if (complexScoringNumberColumns > 0)
                {
                    var first = courseClassEntries.ReturnValue[0];
                    var exportColumns = courseClass.CourseDetails.GetComplexScoringResultExportColumnsForPublishing(
                        ComplexScoringConfig.ExportTypes.Html, first);
                    var complexScoringColumnInc = 0;
                    foreach (var exportColumn in exportColumns)
                    {
                        var ranksLegends = new List<SortInfo>();
                        if (showPositions)
                        {
                            foreach (var rankLegend in exportColumn.RankLegends)
                            {
                                // An empty rank legend becomes a plain "Position" sort option,
                                // with no short code.
                                if (rankLegend == string.Empty)
                                {
                                    ranksLegends.Add(new SortInfo("Position"));
                                }
                                else
                                {
                                    // Any other legend uses its first character as the short code.
                                    // For example, "Overall" gives "O". Legends are taken only
                                    // when showPositions is true.
                                    ranksLegends.Add(new SortInfo(rankLegend, rankLegend.Substring(0, 1)));
                                }
                            }
                        }
                        TitleInfo titleInfoGroup;
                        // With no legends the title covers only the value column, and no position
                        // column follows it.
                        if (ranksLegends.Count == 0)
                        {
                            titleInfoGroup = new TitleInfo(exportColumn.Title);
                        }
                        else
                        {
                            // A title spans 2 columns when rank legends produce a position
                            // sub-column, and 1 otherwise. The rank legends are only used when
                            // showPositions, matching the row loop, which adds positions only
                            // then.
                            titleInfoGroup = new TitleInfo(exportColumn.Title, 2, Alignment.Centre);
                        }
                        columnInformation[columns.ComplexScoringColumns.Columns[complexScoringColumnInc].Number] =
                            new ColumnInformation(exportColumn.Alignment, titleInfoGroup, DetailsSetComplexScoring, null,
                                null, null, false, false);
                        complexScoringColumnInc++;
                        if (ranksLegends.Count > 0)
                        {
                            columnInformation[columns.ComplexScoringColumns.Columns[complexScoringColumnInc].Number] =
                                new ColumnInformation(Alignment.Left, titleInfoGroup, DetailsSetComplexScoring, null,
                                    null, ranksLegends.ToArray(), false, false);
                            complexScoringColumnInc++;
                        }
                    }
                }
                // Split headers begin with a "Start Time" column. It is shown when any variant has
                // a start control whose time precedence is not mass start alone.
                if (showSplits)
                {
                    foreach (var courseVariant in courseClass.CourseDetails.Variants)
                    {
                        if (courseVariant.StartControl != null && !TimePrecedenceHelper.OnlyContainsSource(courseVariant.StartControl.TimePrecedence, TimePrecedence.Mass))
                        {
                            columnInformation[columns.StartTime.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Start Time"), DetailsSetSplits, null, null, null);
                            break;
                        }
                    }
                    // Group titles exist only for a fixed splits course. Each title is the
                    // published number, when there is one, followed by the control's short name,
                    // joined by a space. For example, number 3 and name "101" give "3 101".
                    var showMatrixSplitsTitles = new List<string>();
                    if (splitsReportingCourse.Length > 0)
                    {
                        foreach (var control in splitsReportingCourse)
                        {
                            var subTitle = new List<string>();
                            if (control.PublishedNumber != null)
                            {
                                subTitle.Add(control.PublishedNumber.ToString());
                            }
                            subTitle.Add(courseClass.Event.ControlNamingModel.CourseControlNameShort(control));
                            showMatrixSplitsTitles.Add(string.Join(" ", subTitle.ToArray()));
                        }
                    }
                    // Each split group can have up to four sub-columns: time, position, behind,
                    // and time loss. Groups past the fixed titles, as with per-entry splits, get a
                    // null group title.
                    for (int printedSplitNumber = 0; printedSplitNumber < maxSplitNumberToShow; printedSplitNumber++)
                    {
                        string titleSplitsPrinted = null;
                        if (showMatrixSplitsTitles.Count > printedSplitNumber)
                        {
                            titleSplitsPrinted = showMatrixSplitsTitles[printedSplitNumber];
                        }
                        var titleInfoGroup = new TitleInfo(titleSplitsPrinted,
                            columns.Splits.NumberInPattern, Alignment.Centre);
                        // The time column starts a group only when position columns follow it.
                        columnInformation[columns.Splits.GetColumn(printedSplitNumber, 0).Number] =
                            new ColumnInformation(Alignment.Right, titleInfoGroup, DetailsSetSplits, null,
                                null, null, showPositions, false);
                        if (showPositions)
                        {
                            // "Leg" and "Total" sort options apply only to a fixed splits course.
                            // "Leg" also needs leg positions. Per-entry split columns carry no
                            // sort options.
                            var sortSplits = new List<SortInfo>();
                            if (splitsReportingCourse.Length > 0)
                            {
                                if (calcLegPositions != CalcLegPositions.No)
                                {
                                    sortSplits.Add(new SortInfo("Leg", "L"));
                                }
                                sortSplits.Add(new SortInfo("Total", "T"));
                            }
                            columnInformation[columns.Splits.GetColumn(printedSplitNumber, 1).Number] =
                                new ColumnInformation(Alignment.Left, titleInfoGroup, DetailsSetSplits, null,
                                    null, sortSplits.ToArray(), false, false);
                            // Sub-column 2 uses its own details set for time behind. It closes the
                            // last group unless a time-loss column follows.
                            columnInformation[columns.Splits.GetColumn(printedSplitNumber, 2).Number] =
                                new ColumnInformation(Alignment.Right, titleInfoGroup, DetailsSetSplitsTimeBehind, null,
                                    null, null, false, calcLegPositions != CalcLegPositions.LegPositionsAndTimeLoss && printedSplitNumber == maxSplitNumberToShow - 1);
                            // Time loss is the fourth sub-column and only exists in the
                            // LegPositionsAndTimeLoss mode. When present, it closes the last
                            // group.
                            if (calcLegPositions == CalcLegPositions.LegPositionsAndTimeLoss)
                            {
                                columnInformation[columns.Splits.GetColumn(printedSplitNumber, 3).Number] =
                                    new ColumnInformation(Alignment.Right, titleInfoGroup, DetailsSetSplitsTimeLoss, null,
                                        null, null, false, printedSplitNumber == maxSplitNumberToShow - 1);
                            }
                        }
                    }
                }
                // The title comes from courseClassHelper, with the handicap name added for
                // handicap tables. The badge and colour metadata collected earlier becomes extra
                // header lines.
                var tableObj = new HTMLFileTable(this,
                    courseClassHelper.GetTitle(courseClass.Name, courseClass is Course, mainResults, categories,
                        isHandicap ? HandicapTypeHelper.HandicapName(courseClass) : null, eligibility, courseClassSettings),
                    columnInformation, HTMLFileIndividual.CourseInfo(courseClass.CourseDetails), moreMeta.ToArray());
                // Rows follow the GetResults order. Each row must write only to the column numbers
                // from the same columns object that the headers used.
                foreach (var entry in courseClassEntries.ReturnValue)
                {
                    var newRow = new HTMLFileTable.HTMLFileTableRow(tableObj);
                    FillIndividualDetails(columns, newRow, eligibilityTotal, customTotal, entry.Entry);
                    var result = entry.GetResultAt(courseClassEntries.InterimResultSettings);
                    // The certificate link carries the entry event ID. It is left out for entries
                    // whose stored result is disqualified.
                    if (columnInformation[columns.Certificate.Number] != null && !entry.Result.Disq)
                    {
                        AddCertificateContent(newRow, columns.Certificate.Number, new []{new KeyValuePair<string, string>("entryeventid", entry.ID.ToString())});
                    }
                    if (columnInformation[columns.Photos.Number] != null)
                    {
                        AddPhotosContent(newRow, columns.Photos.Number, entry.BibNumberForDisplay(true).Number);
                    }
                    {
                        // The Position cell is filled for every entry whenever the event has no
                        // non-competitive sort order.
                        var nonCompEvntSrtOrd = eventObj.CombinedEvent.NonCompetitiveEventSortOrder;
                        if (!nonCompEvntSrtOrd.HasValue)
                        {
                            newRow.AddSortablePositionContent(columns.Position.Number, entry.Position);
                        }
                    }
                    if (columnInformation[columns.BibNumber.Number] != null)
                    {
                        newRow.AddBibNumberContent(columns.BibNumber.Number, entry.BibNumberForDisplay(true));
                    }
                    if (courseClass.Event.IsRelay)
                    {
                        newRow.AddContent(columns.RelayTeam.Number, entry.RelayTeam.TeamName);
                        newRow.AddContent(columns.RelayClass.Number, entry.RelayTeam.RelayClass.Name);
                        newRow.AddContent(columns.RelayCategory.Number, entry.RelayTeam.Category);
                    }
                    // Score shows the formatted final score and Points the raw score. A positive
                    // penalty prints with "-" and a negative one with "+". For example, a penalty
                    // of 5 gives "-5" and -3 gives "+3", both through FormatPoints, while 0 leaves
                    // the cell empty.
                    if (courseClass.CourseDetails.ResultMethod == ResultMethod.Points)
                    {
                        newRow.AddContent(columns.Score.Number, courseClass.CourseDetails.FormatPoints(result.FinalScore));
                        newRow.AddContent(columns.Points.Number, result.Score.ToString());
                        string penalty = null;
                        if (result.Penalty != 0m)
                        {
                            if (result.Penalty > 0m)
                            {
                                penalty = "-" + courseClass.CourseDetails.FormatPoints(result.Penalty);
                            }
                            else
                            {
                                penalty = "+" + courseClass.CourseDetails.FormatPoints(-result.Penalty);
                            }
                        }
                        newRow.AddContent(columns.PenaltyPoints.Number, penalty);
                        // These columns exist only when some entry had a non-zero adjustment. An
                        // entry with no stored adjustment gets an empty string.
                        if (anyManualBonuses)
                        {
                            var adjust = string.Empty;
                            var pointsSettings = courseClass.CourseDetails.GetPointsSettings(0);
                            var bonus = entry.GetManualValue(ManualValuePrototype.FixedNamePointsBonusAdjust(pointsSettings)) as ManualValueDecimal;
                            if (bonus != null)
                            {
                                adjust = courseClass.CourseDetails.FormatPoints(bonus.Value);
                            }
                            newRow.AddContent(columns.ManualPointsBonusAdjust.Number, adjust);
                        }
                        if (anyManualPenalties)
                        {
                            var adjust = string.Empty;
                            var pointsSettings = courseClass.CourseDetails.GetPointsSettings(0);
                            var penaltyAdjust = entry.GetManualValue(ManualValuePrototype.FixedNamePointsPenaltyAdjust(pointsSettings)) as ManualValueDecimal;
                            if (penaltyAdjust != null)
                            {
                                adjust = courseClass.CourseDetails.FormatPoints(penaltyAdjust.Value);
                            }
                            newRow.AddContent(columns.ManualPointsPenaltyAdjust.Number, adjust);
                        }
                    }
                    // Lap-scored courses always write their lap score. Otherwise the last interim
                    // lap is written only when an interim split reports a lap count.
                    if (courseClass.CourseDetails.ResultMethod == ResultMethod.Laps)
                    {
                        newRow.AddContent(columns.Laps.Number, courseClass.CourseDetails.FormatLaps(result.LapsScore));
                    }
                    else
                    {
                        // The interim lap text is the count, followed by the lap section name when
                        // one is set. For example, 4 laps in section "A" gives "4 A".
                        if (courseClass.CourseDetails.GotLapControls && courseClassEntries.InterimResultSettings != null && 
                            result.LastSplitInterimResults != null && result.LastSplitInterimResults.Value.Laps != null)
                        {
                            string lapString = result.LastSplitInterimResults.Value.Laps.Value.ToString();
                            if (!string.IsNullOrEmpty(result.LastSplitInterimResults.Value.LapSectionName))
                            {
                                lapString += " " + result.LastSplitInterimResults.Value.LapSectionName;
                            }
                            newRow.AddContent(columns.Laps.Number, lapString);
                        }
                    }
                    // A result with no last interim split gets an empty cell rather than no
                    // content.
                    if (InterimResultSettings.ShowLastLocation(courseClassEntries.InterimResultSettings, courseClass.CourseDetails.ResultMethod))
                    {
                        newRow.AddContent(columns.LastLocation.Number, result.LastSplitInterimResults != null ?
                            result.LastSplitInterimResults.Value.ControlNameShort : string.Empty);
                    }
                    // ResultTime works out the displayed time for the interim settings. The "disq"
                    // CSS class marks disqualified times.
                    var resultTime = entry.ResultTime(courseClassEntries.InterimResultSettings, result);
                    newRow.AddContent(columns.Time.Number, resultTime.FormatString, false, resultTime.Disq ? "disq" : string.Empty);
                    if (columnInformation[columns.Behind.Number] != null)
                    {
                        // Time behind is formatted with the Top50 setting. Split cells further
                        // down use Top25.
                        newRow.AddContent(columns.Behind.Number, eventObj.CombinedEvent.FormatTimeBehind(entry.TimeBehind, TimeBehindSettings.Top50));
                    }
                    if (columnInformation[columns.StartWave.Number] != null)
                    {
                        newRow.AddContent(columns.StartWave.Number, result.StartWaveName);
                    }
                    if (columnInformation[columns.LastDataTime.Number] != null)
                    {
                        var lastTime = string.Empty;
                        // Entries that have fully returned, or that have no last present split,
                        // get an empty cell. Otherwise the cell shows "<time of day> at
                        // <control>".
                        if (!entry.AllReturnedOrLostBroken && result.LastSplitPresentAt != null)
                        {
                            lastTime = courseClass.Event.FormatTimespanTimeOfDay(TimeFormatType.Display,
                                result.LastSplitPresentAt.Value.TimeOfDay) + " at " +
                                                  result.LastSplitPresentAt.Value.ControlNameShort;
                        }
                        newRow.AddContent(columns.LastDataTime.Number, lastTime);
                    }
                    if (columnInformation[columns.NextETAMessage.Number] != null)
                    {
                        newRow.AddContent(columns.NextETAMessage.Number, 
                            StoredResultHelper.NextETAMessage(courseClass.Event, entry.Result, true));
                    }
                    // Journey time shows only when the result has one. A null journey time leaves
                    // the cell empty.
                    if (courseClass.CourseDetails.UseStages && courseClass.CourseDetails.StageOptions.ShowJourneyTime)
                    {
                        newRow.AddContent(columns.JourneyTime.Number,
                            result.JourneyTime != null
                                ? courseClass.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display,
                                    result.JourneyTime)
                                : string.Empty);
                    }
                    // The excess, penalty and bonus cells all leave a zero TimeSpan empty, so only
                    // the non-zero values stand out.
                    if (gotExcluded)
                    {
                        newRow.AddContent(columns.ExcludedExcess.Number,
                            result.ExcludedExcess != TimeSpan.Zero
                                ? eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, result.ExcludedExcess)
                                : string.Empty);
                    }
                    if (gotLiaison)
                    {
                        newRow.AddContent(columns.LiaisonExcess.Number,
                            result.LiaisonExcess != TimeSpan.Zero
                                ? eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, result.LiaisonExcess)
                                : string.Empty);
                    }
                    if (anyPenalties)
                    {
                        newRow.AddContent(columns.PenaltyTime.Number,
                            result.TotalTimePenalty != TimeSpan.Zero
                                ? eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, result.TotalTimePenalty)
                                : string.Empty);
                    }
                    if (anyBonuses)
                    {
                        newRow.AddContent(columns.BonusTime.Number,
                            result.TotalTimeBonus != TimeSpan.Zero
                                ? eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, result.TotalTimeBonus)
                                : string.Empty);
                    }
                    if (anyStagePenalty)
                    {
                        newRow.AddContent(columns.StagePenalties.Number, 
                            CommonFunctions.GenericJoin("; ", StagePenalty.Get(entry), d => d.Description));
                    }
                    // Handicap cells are filled only for entries with a handicap value. The third
                    // cell is the combined handicap result, or empty when ResultForCombination
                    // returns null.
                    if (HandicapTypeHelper.HandicapResultsApply(courseClass) != HandicapTypeHelper.HandicapResultType.None)
                    {
                        if (entry.Entry.Handicap != null)
                        {
                            newRow.AddContent(columns.Handicap.Number, entry.Entry.Handicap.Value.ToString());
                            newRow.AddContent(columns.HandicapFactor.Number, HandicapTypeHelper.HandicapFactorDisplay(entry));
                            var handResults = entry.ResultForCombination(true, courseClassEntries.InterimResultSettings);
                            newRow.AddContent(columns.HandicapResult.Number, handResults != null ? handResults.Representation(false) : string.Empty);
                        }
                    }
                    if (columnInformation[columns.Class.Number] != null)
                    {
                        newRow.AddContent(columns.Class.Number, entry.Class.Name);
                    }
                    // Course-defined awards come first. Badge and colour awards are worked out
                    // only for results that have a total time and are not disqualified.
                    if (courseClass.CourseDetails.GotAwards)
                    {
                        newRow.AddContent(columns.Award.Number, AwardLevel.GetAwardLevel(entry));
                    }
                    else if (result.TotalTime != null && !result.Disq)
                    {
                        if (badgeStandard != null && BadgeCalcHelper.IsCompetitiveForBadgeCalc(entry))
                        {
                            // Badge standards are tried in enum order, and the first whose time is
                            // at least the entry's time wins. For example, with standards of 40:00
                            // then 50:00 and an entry time of 45:00, the first fails and the
                            // second is written.
                            foreach (BadgeCalcHelper.BadgeStandard badgeStandardEnum in Enum.GetValues(typeof(BadgeCalcHelper.BadgeStandard)))
                            {
                                var badgeTime = badgeStandard.GetBadgeTime(badgeStandardEnum);
                                if (badgeTime != null && (badgeTime.Value >= result.TotalTime.Value))
                                {
                                    newRow.AddContent(columns.Award.Number, CommonFunctions.FormatEnumName(badgeStandardEnum.ToString()));
                                    break;
                                }
                            }
                        }
                        if (colourStandard != null && ColourCalcHelper.IsCompetitiveForColourCalc(entry))
                        {
                            foreach (ColourCalcHelper.StandardType colourStandardEnum in Enum.GetValues(typeof(ColourCalcHelper.StandardType)))
                            {
                                var colourTime = colourStandard.GetTime(colourStandardEnum);
                                // Colour standards follow the same first-match rule in enum order.
                                // They also require CategoryCheck to accept the entry's category
                                // for that standard.
                                if (colourTime != null && (colourTime.Value >= result.TotalTime.Value) && ColourCalcHelper.CategoryCheck(colourStandardEnum, entry.Entry.Category))
                                {
                                    newRow.AddContent(columns.Award.Number, colourStandard.Name(colourStandardEnum));
                                    break;
                                }
                            }
                        }
                    }
                    // i has to advance in step with the header loop over the same keys, so that
                    // GetColumn(i, ...) reaches the columns whose headers were set for that key.
                    if (settings.StageTimes != HTMLExportStageTimes.None && stageTimeKeys != null && stageTimeKeys.Count > 0)
                    {
                        int i = 0;
                        foreach (var stageTimeKey in stageTimeKeys.Keys)
                        {
                            string stageTimeExtraClassOrderDirect = null;
                            Position stageTimePosition1 = null;
                            Position stageTimePositionOrderDirect = null;
                            var extraClasses = new List<string>();
                            string stageTimeString1 = null;
                            string stageTimeString2 = null;
                            string stageTimeBehindString1 = null;
                            string stageTimeBehindString2 = null;
                            // The first line is this key's own result. Position, "fastest" and
                            // time behind are added only when both the key and the table show
                            // positions.
                            stageTimeString1 = entry.StageTimes.ResultForDisplay(stageTimeKey);
                            if (stageTimeKey.ShowPositions)
                            {
                                if (showPositions)
                                {
                                    stageTimePosition1 = entry.StageTimes.GetPosition(stageTimeKey);
                                    if (stageTimePosition1 != null && stageTimePosition1.GotResult && stageTimePosition1.PositionOrdinal == 1)
                                    {
                                        extraClasses.Add("fastest");
                                    }
                                    if (stageTimeKey.ShowTimeBehind)
                                    {
                                        stageTimeBehindString1 =
                                            eventObj.CombinedEvent.FormatTimeBehind(entry.StageTimes.GetTimeBehind(stageTimeKey), TimeBehindSettings.Top50);
                                    }
                                }
                            }
                            // A run that does not count and is not disqualified gets the
                            // "discarded" class on its time, position and behind cells.
                            if (entry.StageTimes.RunIsNonCounter(stageTimeKey) && !entry.StageTimes.Disq(stageTimeKey)) extraClasses.Add("discarded");
                            if (stageTimeKeys[stageTimeKey] != null)
                            {
                                var stageTimeKeyDirect = stageTimeKeys[stageTimeKey];
                                stageTimeString2 = entry.StageTimes.ResultForDisplay(stageTimeKeyDirect);
                                if (showPositions)
                                {
                                    stageTimePositionOrderDirect = entry.StageTimes.GetPosition(stageTimeKeyDirect);
                                    if (stageTimePositionOrderDirect != null && stageTimePositionOrderDirect.GotResult && stageTimePositionOrderDirect.PositionOrdinal == 1)
                                    {
                                        stageTimeExtraClassOrderDirect = "fastest";
                                    }
                                    stageTimeBehindString2 = eventObj.CombinedEvent.FormatTimeBehind(entry.StageTimes.GetTimeBehind(stageTimeKeyDirect), TimeBehindSettings.Top50);
                                }
                            }
                            var extraClassString = string.Join(" ", extraClasses.ToArray());
                            // There are three layouts. With no cumulative keys at all, each cell
                            // is a single line. When cumulative keys exist but this key has no
                            // pair, each cell has two lines with an empty second line, so rows
                            // line up. When this key is paired, the second line holds the overall
                            // time, position and behind.
                            if (!anyDirect)
                            {
                                newRow.AddContent(columns.Stages.GetColumn(i, 0).Number, stageTimeString1, false, extraClassString);
                                if (stageTimeKey.ShowPositions && showPositions)
                                {
                                    newRow.AddSortablePositionContent(columns.Stages.GetColumn(i, 1).Number,
                                        stageTimePosition1, null, extraClassString);
                                    newRow.AddContent(columns.Stages.GetColumn(i, 2).Number, stageTimeBehindString1, false, 
                                        string.IsNullOrEmpty(stageTimeBehindString1) ? null : extraClassString);
                                }
                            }
                            else if (stageTimeKeys[stageTimeKey] == null)
                            {
                                newRow.AddMultiLineContent(columns.Stages.GetColumn(i, 0).Number, 
                                    new[] {stageTimeString1, null}, new[] { extraClassString, null });
                                if (showPositions)
                                {
                                    newRow.AddMultiLineSortablePositionContent(columns.Stages.GetColumn(i, 1).Number,
                                        new[] {stageTimePosition1, null}, new[] { extraClassString, null });
                                    newRow.AddMultiLineContent(columns.Stages.GetColumn(i, 2).Number, new[] { stageTimeBehindString1, null }, new[] { string.IsNullOrEmpty(stageTimeBehindString1) ? null : extraClassString, null });
                                }
                            }
                            else
                            {
                                newRow.AddMultiLineContent(columns.Stages.GetColumn(i, 0).Number,
                                    new[] {stageTimeString1, stageTimeString2},
                                    new[] {extraClassString, stageTimeExtraClassOrderDirect});
                                if (showPositions)
                                {
                                    newRow.AddMultiLineSortablePositionContent(columns.Stages.GetColumn(i, 1).Number,
                                        new[] {stageTimePosition1, stageTimePositionOrderDirect},
                                        new[] {extraClassString, stageTimeExtraClassOrderDirect});
                                    newRow.AddMultiLineContent(columns.Stages.GetColumn(i, 2).Number,
                                        new[] { stageTimeBehindString1, stageTimeBehindString2 },
                                        new[] { string.IsNullOrEmpty(stageTimeBehindString1) ? null : extraClassString, string.IsNullOrEmpty(stageTimeBehindString2) ? null : stageTimeExtraClassOrderDirect });
                                }
                            }
                            i++;
                        }
                    }
                    // Activity cells are written for each activity name returned by GetResults,
                    // whether or not the entry has a time for that activity.
                    if (settings.ActivityTimes)
                    {
                        for (int i = 0; i < courseClassEntries.Activities.Length; i++)
                        {
                            var activityTime = entry.GetActivityTime(courseClassEntries.Activities[i]);
                            string activityString = null;
                            Position activityPosition = null;
                            string behind = null;
                            string extraClass = null;
                            // A null activity time leaves all three cells empty. A null total time
                            // leaves only the time cell empty.
                            if (activityTime != null)
                            {
                                var totalTime = activityTime.TotalTime;
                                if (totalTime != null)
                                {
                                    activityString = eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, totalTime);
                                }
                                // Activity positions and behind times are filled only when
                                // showPositions is true, matching the header columns. An entry
                                // with no activity time gets empty cells.
                                if (showPositions)
                                {
                                    activityPosition = activityTime.Position;
                                    if (activityPosition != null && activityPosition.GotResult && activityPosition.PositionOrdinal == 1)
                                    {
                                        extraClass = "fastest";
                                    }
                                    behind = eventObj.CombinedEvent.FormatTimeBehind(activityTime.TimeBehind, TimeBehindSettings.Top50);
                                }
                            }
                            newRow.AddContent(columns.Activity.GetColumn(i, 0).Number, activityString, false, extraClass);
                            if (showPositions)
                            {
                                newRow.AddSortablePositionContent(columns.Activity.GetColumn(i, 1).Number, activityPosition, null, extraClass);
                                newRow.AddContent(columns.Activity.GetColumn(i, 2).Number, behind);
                            }
                        }
                    }
                    // The "fastest" class, earned by position 1, is put on the position, time and
                    // score cells alike. Without showPositions no class is set.
                    if (settings.TimeLimits && timeLimitControls != null && timeLimitControls.Length > 0)
                    {
                        for (var i = 0; i < timeLimitControls.Length; i++)
                        {
                            var timeLimitStats = entry.GetTimeLimitStats(timeLimitControls[i].Number);
                            string extraClass = null;
                            if (showPositions)
                            {
                                if (timeLimitStats.Position != null && timeLimitStats.Position.GotResult &&
                                    timeLimitStats.Position.PositionOrdinal == 1)
                                {
                                    extraClass = "fastest";
                                }
                                // Index 3 is the position sub-column, matching
                                // TimeLimitColumns.Position in the header, and it is written only
                                // when positions are shown.
                                newRow.AddSortablePositionContent(columns.TimeLimits.GetColumn(i, 3).Number, 
                                    timeLimitStats.Position, null, extraClass);
                            }
                            string timeString = null;
                            if (timeLimitStats.TimeTaken != null)
                            {
                                timeString = eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display,
                                    timeLimitStats.TimeTaken);
                            }
                            newRow.AddContent(columns.TimeLimits.GetColumn(i, 0).Number, timeString, false, extraClass);
                            newRow.AddContent(columns.TimeLimits.GetColumn(i, 1).Number, timeLimitStats.Score.ToString(), false, extraClass);
                            string penalty = null;
                            // The penalty sign is shown inverted. For example, a penalty of 2
                            // prints "-2" and -1.5 prints "+1.5". Zero leaves the cell empty.
                            if (timeLimitStats.Penalty != 0m)
                            {
                                if (timeLimitStats.Penalty > 0m)
                                {
                                    penalty = "-" + timeLimitStats.Penalty;
                                }
                                else
                                {
                                    penalty = "+" + -timeLimitStats.Penalty;
                                }
                            }
                            newRow.AddContent(columns.TimeLimits.GetColumn(i, 2).Number, penalty);
                        }
                    }
                    // Each lap column maps its flat index back to a section and lap through
                    // GetLapSplit. A null split leaves both the time and the position empty.
                    if (settings.LapTimes)
                    {
                        for (var i = 0; i < numberLapColumns; i++)
                        {
                            string lapTimeString = null;
                            string lapPositionString = null;
                            // The lap position comes from entry.LapPosition and is written as its
                            // string form. Position 1 gets the "fastest" class on both cells.
                            var laps = LapSectionHelper.GetLapSplit(maxNumberLapsInEachLapSection, result, i);
                            string lapClass = null;
                            if (laps != null)
                            {
                                lapTimeString = eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, 
                                    laps.Value.LapTime);
                                if (publishLaps)
                                {
                                    var position = entry.LapPosition(laps.Value);
                                    if (position != null)
                                    {
                                        lapPositionString = position.ToString();
                                        if (position.GotResult && position.PositionOrdinal == 1)
                                        {
                                            lapClass = "fastest";
                                        }
                                    }
                                }
                            }
                            newRow.AddContent(columns.LapTimes.GetColumn(i, 0).Number, lapTimeString, false, lapClass);
                            if (publishLaps)
                            {
                                newRow.AddContent(columns.LapTimes.GetColumn(i, 1).Number, lapPositionString, false, lapClass);
                            }
                        }
                    }
                    // Adds up the points of every split at that control, so repeated visits
                    // accumulate. For example, punches worth 10 and 5 show 15. A total of 0 shows
                    // an empty cell.
                    for (var i = 0; i < pointsMatrixCourseControls.Count; i++)
                    {
                        decimal points = 0m;
                        foreach (var thisSplit in result.Splits)
                        {
                            if (thisSplit.CourseControlNumber != null && pointsMatrixCourseControls[i].Number == thisSplit.CourseControlNumber.Value)
                            {
                                points += thisSplit.Points;
                            }
                        }
                        string pointsStr;
                        if (points != 0m)
                        {
                            pointsStr = courseClass.CourseDetails.FormatPoints(points);
                        }
                        else
                        {
                            pointsStr = string.Empty;
                        }
                        newRow.AddContent(columns.PointsMatrix.Columns[i].Number, pointsStr);
                    }
                    // Each discipline shows total points and total time, plus the position when
                    // showPositions is true. Position 1 puts "fastest" on all three cells.
                    for (var i = 0; i < disciplines.Length; i++)
                    {
                        var disUntie = entry.GetDisciplineTotal(disciplines[i]);
                        string extraClass = null;
                        if (showPositions)
                        {
                            if (disUntie.Position != null && disUntie.Position.GotResult && disUntie.Position.PositionOrdinal == 1)
                            {
                                extraClass = "fastest";
                            }
                            newRow.AddSortablePositionContent(columns.PointsMatrixDisciplines.GetColumn(i, 2).Number, 
                                disUntie.Position, null, extraClass);
                        }
                        newRow.AddContent(columns.PointsMatrixDisciplines.GetColumn(i, 0).Number,
                            disUntie.TotalPoints.ToString(), false, extraClass);
                        newRow.AddContent(columns.PointsMatrixDisciplines.GetColumn(i, 1).Number,
                            eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, disUntie.TotalTime), false, extraClass);
                    }
                    // Each row asks for its own export columns. The counter only stays in line
                    // with the header when this entry's columns match the first entry's columns in
                    // number and in having rank legends.
                    if (complexScoringNumberColumns > 0)
                    {
                        var exportColumns = courseClass.CourseDetails.GetComplexScoringResultExportColumnsForPublishing(
                            ComplexScoringConfig.ExportTypes.Html, entry);
                        if (exportColumns != null)
                        {
                            int complexScoringColumnInc = 0;
                            foreach (var exportColumn in exportColumns)
                            {
                                // Values can hold several lines. cellExtraClasses is sized to
                                // match, so each line can carry its own "fastest" class.
                                var cellStrings = exportColumn.Values;
                                var cellExtraClasses = new string[cellStrings.Length];
                                Position[] positions = null;
                                // Positions are read only when showPositions is true and the
                                // column has rank legends, the same condition the header used to
                                // reserve a position column.
                                if (showPositions && exportColumn.RankLegends.Length > 0)
                                {
                                    positions = exportColumn.Positions;
                                    for (var i = 0; i < positions.Length; i++)
                                    {
                                        if (positions[i] != null && positions[i].GotResult && positions[i].PositionOrdinal == 1)
                                        {
                                            cellExtraClasses[i] = "fastest";
                                        }
                                    }
                                }
                                // A single value gives plain cells. Several values give multi-line
                                // value and position cells with matching per-line classes.
                                if (cellStrings.Length == 1)
                                {
                                    newRow.AddContent(columns.ComplexScoringColumns.Columns[complexScoringColumnInc].Number, cellStrings[0], false, cellExtraClasses[0]);
                                    complexScoringColumnInc++;
                                    if (positions != null)
                                    {
                                        newRow.AddSortablePositionContent(columns.ComplexScoringColumns.Columns[complexScoringColumnInc].Number, positions[0], null, cellExtraClasses[0]);
                                        complexScoringColumnInc++;
                                    }
                                }
                                else
                                {
                                    newRow.AddMultiLineContent(columns.ComplexScoringColumns.Columns[complexScoringColumnInc].Number, cellStrings, cellExtraClasses);
                                    complexScoringColumnInc++;
                                    if (positions != null)
                                    {
                                        newRow.AddMultiLineSortablePositionContent(columns.ComplexScoringColumns.Columns[complexScoringColumnInc].Number, positions, cellExtraClasses);
                                        complexScoringColumnInc++;
                                    }
                                }
                            }
                        }
                    }
                    // Start Time is filled only when its header exists. It uses the last
                    // start-control split that has a time of day, or stays empty.
                    if (showSplits)
                    {
                        if (columnInformation[columns.StartTime.Number] != null)
                        {
                            var startTimeStr = string.Empty;
                            foreach (var split in result.Splits)
                            {
                                if (split.CourseControlNumber != null && split.CourseControlNumber.Value == CourseControl.StartControlNumber)
                                {
                                    if (split.TimeOfDay != null)
                                    {
                                        startTimeStr = eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay.Value, false);
                                    }
                                }
                            }
                            newRow.AddContent(columns.StartTime.Number, startTimeStr);
                        }
                        // Without a fixed splits course, each row filters its own splits once.
                        // Split i of the row goes into group i.
                        StoredSplit[] controlsToShow = null;
                        if (splitsReportingCourse.Length == 0)
                        {
                            controlsToShow = FilterSplitsNotFixedSplitsCourse(courseClass.CourseDetails, result);
                        }
                        for (int printedSplitNumber = 0; printedSplitNumber < maxSplitNumberToShow; printedSplitNumber++)
                        {
                            // With a fixed course, the split is looked up for each reporting
                            // control. Groups with no matching split add no content.
                            StoredSplit? splitToPrint = null;
                            if (splitsReportingCourse.Length == 0)
                            {
                                if (controlsToShow.Length > printedSplitNumber)
                                {
                                    splitToPrint = controlsToShow[printedSplitNumber];
                                }
                            }
                            else if (splitsReportingCourse.Length > printedSplitNumber)
                            {
                                splitToPrint = StoredResultHelper.FindSplitForSplitsReportingControl(result,
                                    splitsReportingCourse[printedSplitNumber]);
                            }
                            if (splitToPrint != null)
                            {
                                var legTime = entry.GetLegTime(splitToPrint.Value);
                                var splitString = splitToPrint.Value.ControlNameShort;
                                // On points courses the control label also shows the split's
                                // points in brackets. For example, "101 (10)".
                                if (courseClass.CourseDetails.ResultMethod == ResultMethod.Points)
                                {
                                    splitString += " (" + splitToPrint.Value.Points + ")";
                                }
                                string legTimeTakenString = null;
                                string legTimeExtraClass = null;
                                if (splitToPrint.Value.Leg != null)
                                {
                                    legTimeTakenString = eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, splitToPrint.Value.Leg);
                                    // A leg that includes excluded time is wrapped in square
                                    // brackets, so "5:12" becomes "[5:12]", and marked with
                                    // "excluded". That class also stops the leg getting "fastest"
                                    // further down.
                                    if (splitToPrint.Value.ExcludedTime != null)
                                    {
                                        legTimeTakenString = "[" + legTimeTakenString + "]";
                                        legTimeExtraClass = "excluded";
                                    }
                                }
                                string legLossString = null;
                                string legLossExtraClass = null;
                                // The time-loss line is filled only in LegPositionsAndTimeLoss
                                // mode. TimeLossHighlight adds the "timeloss" class.
                                if (calcLegPositions == CalcLegPositions.LegPositionsAndTimeLoss && legTime != null)
                                {
                                    if (legTime.TimeLoss != null)
                                    {
                                        legLossString = eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, legTime.TimeLoss.Value);
                                        if (legTime.TimeLossHighlight)
                                        {
                                            legLossExtraClass = "timeloss";
                                        }
                                    }
                                }
                                // GetSplitTotalTime gives the time from the start to this split. A
                                // null result or null TotalTime leaves the total line empty.
                                var timeToFinish = entry.GetSplitTotalTime(splitToPrint.Value);
                                string timeTakenTotalString = null;
                                if (timeToFinish != null )
                                {
                                    if (timeToFinish.TotalTime != null)
                                    {  
                                        timeTakenTotalString =  eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeToFinish.TotalTime);
                                    }
                                }
                                Position leg = null;
                                string legBehind = null;
                                {
                                    Position total = null;
                                    string totalBehind = null;
                                    string totalExtraClass = null;
                                    // Leg and total positions and behind times are gathered only
                                    // when showPositions is true. Otherwise only the time lines
                                    // are written.
                                    if (showPositions)
                                    {
                                        if (legTime != null)
                                        {
                                            leg = legTime.Position;
                                            legBehind = eventObj.CombinedEvent.FormatTimeBehind(legTime.TimeBehind, TimeBehindSettings.Top25);
                                        }
                                        if (timeToFinish != null)
                                        {
                                            total = timeToFinish.Position;
                                            totalBehind = eventObj.CombinedEvent.FormatTimeBehind(timeToFinish.TimeBehind, TimeBehindSettings.Top25);
                                        }
                                        if (string.IsNullOrEmpty(legTimeExtraClass) && leg != null && leg.GotResult && leg.PositionOrdinal == 1)
                                        {
                                            legTimeExtraClass = "fastest";
                                        }
                                        if (total != null && total.GotResult && total.PositionOrdinal == 1)
                                        {
                                            totalExtraClass = "fastest";
                                        }
                                    }
                                    // A fixed course has no control-name line, because the header
                                    // names the control. Without leg positions only totals appear.
                                    // Otherwise the leg line is shown above the total line.
                                    if (splitsReportingCourse.Length > 0)
                                    {
                                        // In this mode the time, position and behind cells are
                                        // single lines showing only the total.
                                        if (calcLegPositions == CalcLegPositions.No)
                                        {
                                            newRow.AddContent(columns.Splits.GetColumn(printedSplitNumber, 0).Number, 
                                                timeTakenTotalString, false, totalExtraClass);
                                            if (showPositions)
                                            {
                                                newRow.AddSortablePositionContent(columns.Splits.GetColumn(printedSplitNumber, 1).Number,
                                                    total, null, totalExtraClass);
                                                newRow.AddContent(columns.Splits.GetColumn(printedSplitNumber, 2).Number, totalBehind);
                                            }
                                        }
                                        else
                                        {
                                            newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 0).Number,
                                                new[] {legTimeTakenString, timeTakenTotalString},
                                                new[] {legTimeExtraClass, totalExtraClass});
                                            if (showPositions)
                                            {
                                                newRow.AddMultiLineSortablePositionContent(columns.Splits.GetColumn(printedSplitNumber, 1).Number,
                                                    new[] {leg, total}, 
                                                    new[] {legTimeExtraClass, totalExtraClass});
                                                newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 2).Number, 
                                                    new[] { legBehind, totalBehind });
                                                if (calcLegPositions == CalcLegPositions.LegPositionsAndTimeLoss)
                                                {
                                                    newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 3).Number, 
                                                        new[] { legLossString, null }, new[] { legLossExtraClass, null });
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Per-entry splits put the control name on the first line,
                                        // because the header has no control title. The position
                                        // and behind cells leave that line empty so their lines
                                        // stay aligned.
                                        if (calcLegPositions == CalcLegPositions.No)
                                        {
                                            newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 0).Number, 
                                                new[] {splitString, timeTakenTotalString}, new[] {null, totalExtraClass});
                                            if (showPositions)
                                            {
                                                string totalNumberString = null;
                                                if (total != null)
                                                {
                                                    totalNumberString = total.ToString();
                                                }
                                                newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 1).Number,
                                                    new[] {null, totalNumberString}, 
                                                    new[] {null, totalExtraClass});
                                                newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 2).Number, new[] { null, totalBehind });
                                            }
                                        }
                                        else
                                        {
                                            // With leg positions, each cell has three lines:
                                            // control name, leg, and total.
                                            newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 0).Number,
                                                new[] {splitString, legTimeTakenString, timeTakenTotalString},
                                                new[] {null, legTimeExtraClass, totalExtraClass});
                                            if (showPositions)
                                            {
                                                // The leg position text adds the number of
                                                // classified competitors in brackets after the
                                                // position when the leg has a result, for example
                                                // ending in "(17)".
                                                string legNumberString = null;
                                                if (leg != null)
                                                {
                                                    legNumberString = leg.ToString();
                                                    if (leg.GotResult)
                                                    {
                                                        legNumberString += " (" + leg.ClassifiedCount + ")";
                                                    }
                                                }
                                                string totalNumberString = null;
                                                if (total != null)
                                                {
                                                    totalNumberString = total.ToString();
                                                }
                                                newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 1).Number,
                                                    new[] {null, legNumberString, totalNumberString}, 
                                                    new[] {null, legTimeExtraClass, totalExtraClass});
                                                newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 2).Number, 
                                                    new[] { null, legBehind, totalBehind });
                                                if (calcLegPositions == CalcLegPositions.LegPositionsAndTimeLoss)
                                                {
                                                    newRow.AddMultiLineContent(columns.Splits.GetColumn(printedSplitNumber, 3).Number, 
                                                        new[] { null, legLossString, null }, new[] { null, legLossExtraClass, null });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
