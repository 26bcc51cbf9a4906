/*
 * Scores one entry on a complex-scoring course by passing each split through a set of result
 * processors, keeping one result line per split, and then turning the totals into export columns,
 * CSV rows and a printed team result sheet. The constructor reads the course configuration and
 * builds the processors by reflection. It needs to run before anything else, because the
 * processors and the shared dictionaries it fills are used by every later call. Callers then feed
 * splits through ProcessPunch, call AfterAllPunches, and then call Finalise. The static
 * GetExportColumns scores every entry class by class, and ExportCSV reads the columns that it
 * stores on each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Constants;
using GaldaVio.Base;
using GaldaVio.Data;
using System.Reflection;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
	{
        /// <summary>
        /// Used through the interface when manual values are looked up in ExportColumns.
        /// </summary>
        private IEntryEventForCalculatedResult entry;
        /// <summary>
        /// This is the same object as entry, cast with as, so it is null when entry is not an
        /// EntryEvent. Export columns, the print sheet and TestingDataDump read this field.
        /// </summary>
        private EntryEvent entryConcrete;
        private Course course;
        /// <summary>
        /// Its Length sets how many card-time columns the print group repeats, and a length of 1
        /// suppresses the extra card-times title row.
        /// </summary>
        private CardNumber[] cardNumbers;
        /// <summary>
        /// This is never null after construction, because the constructor puts in a new
        /// ResultCoordinator when null is passed. NeedsCoordination reads it.
        /// </summary>
        private ResultCoordinator coordinator;

        /// <summary>
        /// Set true in the constructor once any control of the course's only variant has a
        /// FinishControl configuration.
        /// </summary>
        private bool gotFinishControl;
        /// <summary>
        /// Holds the time of day of the last processed split whose course control is numbered 0. It
        /// stays null when no such split arrives.
        /// </summary>
        private TimeSpan? startTime;
        /// <summary>
        /// Exposed through FinishTime and exported as the "Finish Time" elapsed-time column.
        /// </summary>
        private TimeSpan? finishTime;
        private TimeSpan? timeResult;
        private TimeSpan totalTimeout = TimeSpan.Zero;

        /// <summary>
        /// Holds one list per configured group name, created empty in the constructor.
        /// ExportColumns looks each name up here and totals its list. A duplicate group name in the
        /// configuration makes Dictionary.Add throw during construction.
        /// </summary>
        private Dictionary<string, List<ResultDetailBase>> customOutputGroups = new Dictionary<string, List<ResultDetailBase>>();

        /// <summary>
        /// Holds one ResultLine per processed split, in call order. ResultDetailTotals combines all
        /// of them on every access.
        /// </summary>
        private List<ResultLine> lines = new List<ResultLine>();

        /// <summary>
        /// Holds only the processors whose ProcessorApplies was true at construction. Every pass
        /// over processors uses this list order.
        /// </summary>
        private List<ResultProcessorBase> processors = new List<ResultProcessorBase>();
        /// <summary>
        /// Keyed by PointsSetNumber for the points sets that have HighlightOverdrawn. Each value
        /// starts false and AddLine latches it true the first time the running total drops below
        /// zero. Nothing here sets it back to false.
        /// </summary>
        private Dictionary<int, bool> overdrawn = new Dictionary<int, bool>();

        /// <summary>
        /// Groups the entries by class and runs the coordinated complex scoring for each class. It
        /// stores the resulting column array on each entry, then sets two cross-entry flags on the
        /// columns by their position: NegativeTimeTotalAll and AreAllBlank. The flags are applied
        /// by index across every class, so every processed array has to share the same column order
        /// and length.
        /// </summary>
        public static void GetExportColumns(EntryEvent[] entries)
        {
            // Grouping relies on the equality of the Class objects themselves, so entries only
            // share a group when they reference an equal Class.
            Dictionary<Class, List<EntryEvent>> classes = new Dictionary<Class, List<EntryEvent>>();

            // split entries into classes
            foreach (EntryEvent entry in entries)
            {
                if (!classes.ContainsKey(entry.Class))
                {
                    classes.Add(entry.Class, new List<EntryEvent>());
                }
                classes[entry.Class].Add(entry);
            }

            List<ExportColumn[]> processed = new List<ExportColumn[]>();
            Dictionary<int, bool> totalTimeNeg = new Dictionary<int, bool>();

            // do a full scoring process on each class
            foreach (Class clz in classes.Keys)
            {
                // Maps each entry of the class to its coordinated result. A null value means no
                // result, and that entry is handled in the branch below.
                var results = clz.CalculateComplexScoringCoordinatedResults(classes[clz].ToArray());
                foreach (EntryEvent entry in results.Keys)
                {
                    // you never know, something might have gone wrong...
                    ExportColumn[] columns = null;
                    // When the result is null, columns stays null and null is stored on the entry.
                    // ExportCSV then writes only the fixed fields for that entry.
                    if (results[entry] != null)
                    {
                        columns = results[entry].ComplexScoringResult.ExportColumns();
                        processed.Add(columns);

                        for (int i = 0; i < columns.Length; i++)
                        {
                            if (columns[i] is ExportColumnResultDetail)
                            {
                                ExportColumnResultDetail erd = columns[i] as ExportColumnResultDetail;
                                // Only non-null totals take part. A column index where every total
                                // is null never gets a key, so its NegativeTimeTotalAll is left
                                // untouched.
                                if (erd.TimeTotal != null)
                                {
                                    if (!totalTimeNeg.ContainsKey(i))
                                    {
                                        totalTimeNeg.Add(i, true);	// assume all negative
                                    }
                                    // Example: if column 4 has totals of -2:00 and +1:00, the key
                                    // is added as true and then cleared by the +1:00. A total of
                                    // exactly zero does not clear the flag, because the test is
                                    // strictly greater than zero.
                                    if (erd.TimeTotal.Value > TimeSpan.Zero)
                                    {
                                        totalTimeNeg[i] = false;	// confirmed that at least one entry is not negative
                                    }
                                }
                            }
                        }
                    }
                    entry.SetComplexScoringResultExportColumns(columns);
                }
            }

            // tell those columns that they are part of a negative total time set
            foreach (int colKey in totalTimeNeg.Keys)
            {
                // The flag found for an index goes onto that index in every processed array,
                // including arrays from other classes.
                foreach (ExportColumn[] columns in processed)
                {
                    if (columns[colKey] is ExportColumnResultDetail)
                    {
                        (columns[colKey] as ExportColumnResultDetail).NegativeTimeTotalAll = totalTimeNeg[colKey];
                    }
                }
            }

            // work out columns in which all entries are blank, accumulating across classes
            List<int> allBlanks = new List<int>();

            // Despite its name, this list ends up holding the indices where at least one entry, in
            // any class, has a non-empty value.
            foreach (ExportColumn[] columns in processed)
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    // Blankness is judged with Value(false), while the CSV export writes
                    // Value(true).
                    if (!String.IsNullOrEmpty(columns[i].Value(false)))
                    {
                        if (!allBlanks.Contains(i))
                        {
                            allBlanks.Add(i);
                        }
                    }
                }
            }

            // flag each column whose index allBlanks doesn't have as empty
            foreach (ExportColumn[] columns in processed)
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    // Example: if index 7 is empty for every entry, 7 never enters the list, so
                    // AreAllBlank is true for that column in all arrays.
                    columns[i].AreAllBlank = !(allBlanks.Contains(i));
                }
            }
        }

        /// <summary>
        /// Builds one row per entry in the course class and takes the header row from the first
        /// entry that has export columns. With includePositions, entries come from
        /// EntryEvent.GetResults and each row starts with a position. Without it, all entries are
        /// sorted and GetExportColumns is run first, so each entry carries its columns. Returns
        /// null when no entry had columns, including when there are no entries.
        /// </summary>
        public static CSV ExportCSV(ICourseClass courseClass, bool includePositions)
        {
            string[] titles = null;
            List<string[]> output = new List<string[]>();

            EntryEvent[] entries;

            if (includePositions)
            {
                entries = EntryEvent.GetResults(
                    courseClass, null, null, null, false, false, false, null, false, false, courseClass.CourseDetails.Activities, null, false, false, null, true, null, null, CompetitiveFlags.Results, null);
            }
            else
            {
                entries = courseClass.GetEntries(null);
                // The sorter gets a one-element sort-order array whose element is the type's
                // default value.
                Array.Sort(entries, new EntryEvent.EntryEventSorter(courseClass.Event, new EntryEvent.SortOrder[1]));
                // This stores export columns on every entry, which
                // GetComplexScoringResultExportColumns reads back below.
                GetExportColumns(entries);
            }

            foreach (EntryEvent entry in entries)
            {
                List<string> result = new List<string>();

                if (includePositions)
                {
                    // Added first so that it lines up under the "Pos" title.
                    result.Add(ExportColumnPosition.FormatPosition(entry.Position, true));
                }
                result.Add(entry.RaceNumberForDisplay);
                result.Add(entry.Entry.Name);
                // Each optional field here uses the same condition, in the same order, as the
                // title block below. Changing one without the other shifts values under the wrong
                // headings.
                if (courseClass.Event.CombinedEvent.NameStyleType.UseCompetitorNames == NameStyleType.CompetitorNamesType.ShowAlways)
                {
                    result.Add(string.Join("/", entry.Entry.CompetitorNames));
                }
                result.Add(entry.Class.Name);
                if (courseClass.Event.CombinedEvent.CategoryType != null)
                {
                    result.Add(entry.Entry.Category);
                }
                if (courseClass.Event.CombinedEvent.ClubType != null)
                {
                    result.Add(entry.Entry.Club);
                }
                if (courseClass.Event.CombinedEvent.UseCountry)
                {
                    result.Add(entry.Entry.Country);
                }
                // Dashes are stripped from the eligibility string before export.
                result.Add(entry.Entry.EligibilityString.Replace("-",""));
                foreach (CustomFieldsConfig.CustomFieldEvent cf in courseClass.Event.CombinedEvent.CustomFields)
                {
                    result.Add(entry.Entry.GetManualValueAsString(cf));
                }

                ExportColumn[] columns = entry.GetComplexScoringResultExportColumns();

                // Entries without columns still get a row, but it holds only the fixed fields.
                if (columns != null)
                {
                    // this first time make titles out of the first entry's columns (order of which should stay consistent across entries)
                    if (titles == null)
                    {
                        // Titles come from the first entry that has columns. Later rows are
                        // written in their own column order, so that order needs to match across
                        // entries.
                        List<string> titlesList = new List<string>();
                        if (includePositions)
                        {
                            titlesList.Add("Pos");
                        }
                        titlesList.Add("Team No");
                        titlesList.Add("Team Name");
                        if (courseClass.Event.CombinedEvent.NameStyleType.UseCompetitorNames == NameStyleType.CompetitorNamesType.ShowAlways)
                        {
                            titlesList.Add("Competitor Names");
                        }
                        titlesList.Add("Class");
                        if (courseClass.Event.CombinedEvent.CategoryType != null)
                        {
                            titlesList.Add(courseClass.Event.CombinedEvent.CategoryType.Label);
                        }
                        if (courseClass.Event.CombinedEvent.ClubType != null)
                        {
                            titlesList.Add(courseClass.Event.CombinedEvent.ClubType.Label);
                        }
                        if (courseClass.Event.CombinedEvent.UseCountry)
                        {
                            titlesList.Add("Country");
                        }
                        titlesList.Add("Eligibility");
                        foreach (CustomFieldsConfig.CustomFieldEvent cf in courseClass.Event.CombinedEvent.CustomFields)
                        {
                            titlesList.Add(cf.CustomFieldName);
                        }
                        foreach (ExportColumn column in columns)
                        {
                            titlesList.Add(column.Title(true));
                            // A rank title is added only when the column has a RankLegend and
                            // positions are included. For example, a column titled "Leg1" with a
                            // legend gives "Leg1" followed by "Leg1 Pos". The value loop below
                            // uses the same test, so titles and values stay aligned.
                            if (!string.IsNullOrEmpty(column.RankLegend) & includePositions)
                            {
                                titlesList.Add(column.Title(true) + " Pos");
                            }
                        }
                        titles = titlesList.ToArray();
                    }
                    foreach (ExportColumn column in columns)
                    {
                        result.Add(column.Value(true));
                        if (!string.IsNullOrEmpty(column.RankLegend) & includePositions)
                        {
                            result.Add(ExportColumnPosition.FormatPosition(column.Position, true));
                        }
                    }
                }
                output.Add(result.ToArray());
            }

            // Reached when no entry produced columns, so no header exists.
            if (titles == null) return null;

            // The width comes from the title count. Rows can be shorter, for example for entries
            // without columns, so they are added with AddPartLine.
            CSV csv = new CSV(titles.Length);
            csv.AddLine(titles);
            foreach (string[] line in output)
            {
                csv.AddPartLine(line);
            }

            return csv;
        }

        /// <summary>
        /// Order matters here. The coordinator, finish flag, overdrawn seeds and output groups are
        /// set up before any processor is created, so each processor that is handed this object
        /// sees them already filled.
        /// </summary>
        public ComplexScoringResult(IEntryEventForCalculatedResult entry, Course course, CardNumber[] cardNumbers, ResultCoordinator coordinator)
		{
            this.entry = entry;
            this.entryConcrete = entry as EntryEvent;
            this.course = course;
            this.cardNumbers = cardNumbers;
            this.coordinator = coordinator;
            if (this.coordinator == null)
            {
                this.coordinator = new ResultCoordinator();
            }

            this.gotFinishControl = false;
            // Only the course's single variant is inspected. The loop stops at the first control
            // that has a FinishControl setting.
            foreach (CourseControl cc in course.OnlyVariant.Controls)
            {
                if (cc.ComplexScoringConfig.FinishControl != null)
                {
                    gotFinishControl = true;
                    break;
                }
            }

            // Seeds an overdrawn flag of false for each highlighted set. A repeated
            // PointsSetNumber would make Add throw.
            if (course.ComplexScoringConfig.PointsSettings != null)
            {
                foreach (ComplexScoringConfig.PointsSettings settings in course.ComplexScoringConfig.PointsSettings)
                {
                    if (settings.HighlightOverdrawn)
                    {
                        overdrawn.Add(settings.PointsSetNumber, false);
                    }
                }
            }

            if (course.ComplexScoringConfig.CustomOutputGroup != null)
            {
                foreach (ComplexScoringConfig.CustomOutputGroup group in course.ComplexScoringConfig.CustomOutputGroup)
                {
                    customOutputGroups.Add(group.GroupName, new List<ResultDetailBase>());
                }
            }

            // Every non-abstract, non-public nested type of ResultProcessorContainer that derives
            // from ResultProcessorBase is a candidate. Processor order follows the order in which
            // reflection returns those types.
            foreach (Type typ in (typeof(ResultProcessorContainer).GetNestedTypes(BindingFlags.NonPublic)))
            {
                if (!typ.IsAbstract && typ.IsSubclassOf(typeof(ResultProcessorBase)))
                {
                    // Each processor type needs a constructor that takes a single
                    // ComplexScoringResult, otherwise Activator.CreateInstance throws. Storage is
                    // initialised only for the processors that are kept.
                    var processor = (ResultProcessorBase)Activator.CreateInstance(typ, new object[] { this });
                    if (processor.ProcessorApplies)
                    {
                        processor.InitaliseStorage();
                        processors.Add(processor);
                    }
                }
            }
        }

        /// <summary>
        /// This is called when all data has been added, so that processors can do any processing that can't be completed without all the data.
        /// </summary>
        public void AfterAllPunches()
        {
            // Every processor finishes AfterAllPunches before any PreCalcFinalResult runs, so a
            // pre-calculation can rely on all after-punch work being done.
            foreach (ResultProcessorBase processor in processors)
            {
                processor.AfterAllPunches();
            }
            foreach (ResultProcessorBase processor in processors)
            {
                processor.PreCalcFinalResult();
            }
        }

        /// <summary>
        /// This is called when everything has been done, and it's time for the results to be finalised.
        /// </summary>
        public void Finalise()
        {
            // Runs CalcFinalResult on each processor in list order.
            foreach (ResultProcessorBase processor in processors)
            {
                processor.CalcFinalResult();
            }
        }

        public bool NeedsCoordination
        {
            // True when the coordinator holds any items.
            get { return coordinator.HasItems; }
        }

        /// <summary>
        /// Returns null for splits without a course control and records nothing for them. Otherwise
        /// it builds a line, runs the validation pass and then the calculation pass, appends the
        /// line, and notifies the processors. It returns the time bonus and penalty and the
        /// overall-set points bonus and penalty of this line only, with the line's notes.
        /// </summary>
        internal ProcessPunchResult ProcessPunch(CalculatedResult.Split split)
        {
            if (split.CourseControl == null)
            {
                // isn't real
                return null;
            }

            // Control number 0 is treated as the start, and each such split overwrites any earlier
            // start time.
            if (split.CourseControl.Number == 0)
            {
                startTime = split.TimeOfDay();
            }

            TeamPunch teamSplit = new TeamPunch(this, split);

            ResultLine newLine = new ResultLine(this, teamSplit, false);

            // Note the errors etc. for print and debugging. 
            if (split.Error.Error)
            {
                foreach (string msg in split.Error.Messages)
                {
                    newLine.AddNote(msg);
                }
            }

            foreach (string note in split.BonusPenaltyNotes)
            {
                newLine.AddNote(note);
            }

            // Starts from the split's own flag. The passes below can set it to true but never
            // clear it.
            bool punchingIssue = split.PunchingIssue;

            // All validation runs before any calculation, so every calculating processor gets the
            // invalid flag from all validators.
            foreach (ResultProcessorBase processor in processors)
            {
                // Validation = overdrawn, maximum time, max/min legs, must visit - returns if leg is invalid
                if (processor is ResultProcessorBaseNew && (processor as ResultProcessorBaseNew).IsInvalid(newLine, teamSplit))
                {
                    punchingIssue = true;
                }
            }

            foreach (ResultProcessorBase processor in processors)
            {
                // Calculate - can be anything
                if (processor is ResultProcessorBaseOld && split.Punch != null && split.Punch.PunchTime(CombinedPunchMinMax.CreateMinMax(split.CourseControl)).Time != null)
                {
                    if ((processor as ResultProcessorBaseOld).ProcessPunch(newLine, teamSplit, punchingIssue))
                    {
                        punchingIssue = true;
                    }
                }
                // New-style processors always run, with the flag as it stands at their turn.
                if (processor is ResultProcessorBaseNew)
                {
                    (processor as ResultProcessorBaseNew).ProcessPunch(newLine, teamSplit, punchingIssue);
                }
            }

            // The line is appended before AfterPunchAdded, so processors see it in lines and in
            // the totals.
            AddLine(newLine);

            // Some processors need to know when any line has been added (for the automatic version!)
            foreach (ResultProcessorBase processor in processors)
            {
                processor.AfterPunchAdded(teamSplit.Control, newLine);
            }

            // This is the detail of the new line alone, not the running total.
            ResultDetailTotal detailSoFar = newLine.ResultDetail;

            decimal? bonusOverall = null;
            decimal? penaltyOverall = null;
            // Without overall points settings, both overall values stay null.
            if (course.ComplexScoringOverallPointsSettings != null)
            {
                bonusOverall = detailSoFar.GetPointsBonus(course.ComplexScoringOverallPointsSettings.PointsSetNumber);
                penaltyOverall = detailSoFar.GetPointsPenalty(course.ComplexScoringOverallPointsSettings.PointsSetNumber);
            }

            return new ProcessPunchResult(detailSoFar.TimeBonus, detailSoFar.TimePenalty, bonusOverall, penaltyOverall, newLine.Notes);
        }

		/// <summary>
		/// Sets the line's relative time and adds bonus, penalty and points notes according to the
		/// course settings. It updates the overdrawn flags, then appends the line.
		/// </summary>
		private void AddLine(ResultLine line)
        {
            line.SetRelativeTime();

            ResultDetailTotal totalDetail = line.ResultDetail;

            // Time bonus and penalty notes are only written when there are no time settings or
            // their mode is Off.
            if (course.ComplexScoringConfig.TimeSettings == null || course.ComplexScoringConfig.TimeSettings.BonusPenaltyMode == ComplexScoringConfig.TimeSettings.BonusPenaltyModeType.Off)
            {
                // default is to show time only, as long as there's no time settings
                if (totalDetail.TimeBonus != null)
                {
                    line.AddNote("Bonus " + course.Event.CombinedEvent.FormatTimespanElapsed(totalDetail.TimeBonus));
                }
                if (totalDetail.TimePenalty != null)
                {
                    line.AddNote("Penalty " + course.Event.CombinedEvent.FormatTimespanElapsed(totalDetail.TimePenalty));
                }
            }
            if (course.ComplexScoringConfig.PointsSettings != null)
            {
	            foreach (ComplexScoringConfig.PointsSettings points in course.ComplexScoringConfig.PointsSettings)
	            {
                    if (points.HighlightOverdrawn)
                    {
                        // This line is not yet in lines, so the total covers earlier lines only.
                        // For example, if earlier lines sum to 5 and this line adds -10, the flag
                        // is not set on this call. A null total makes the comparison false.
                        decimal? total = ResultDetailTotals.GetPointsTotal(points.PointsSetNumber);
                        if (total < 0)
                        {
                            overdrawn[points.PointsSetNumber] = true;
                        }
                    }
                    // A note needs a non-null change for the set, no suppression on the line, and
                    // a hidden change column.
                    if (totalDetail.GetPointsTotal(points.PointsSetNumber) != null
                        && !line.GetPointsSuppressNote(points.PointsSetNumber)
                        && points.HideChangeColumn)
	                {
                        // show points in the notes as long as there's a change, the note isn't suppressed and the change column is hidden
                        line.AddNote(course.FormatPoints((decimal)totalDetail.GetPointsTotal(points.PointsSetNumber), true, points.PointsSetNumber));
	                }
	            }
            }

			lines.Add(line);
        }

        public TimeSpan? StartTime
        {
            get { return startTime; }
        }

        public TimeSpan? FinishTime
        {
            get { return finishTime; }
        }

        /// <summary>
        /// Rebuilt from every line on each access, so each read walks all lines.
        /// </summary>
        private ResultDetailTotal ResultDetailTotals
        {
            get
            {
                List<ResultDetailTotal> totals = new List<ResultDetailTotal>();
                foreach (ResultLine line in lines)
                {
                    totals.Add(line.ResultDetail);
                }
                return new ResultDetailTotal(this, totals.ToArray());
            }
        }

        public string[] DisqReasons
        {
            get { return ResultDetailTotals.DisqualifyReasons; }
        }

		public bool Disqualified
		{
            // True when the combined totals carry at least one disqualify reason.
            get { return DisqReasons.Length > 0; }
		}

		public TimeSpan? TimeResult
		{
            get { return timeResult; }
		}

        public decimal? PointsBonusOverallPointsSet
        {
            // Requires ComplexScoringOverallPointsSettings to be non-null, and the same holds for
            // the penalty property below.
            get { return ResultDetailTotals.GetPointsBonus(course.ComplexScoringOverallPointsSettings.PointsSetNumber); }
        }

        public decimal? PointsPenaltyOverallPointsSet
        {
            get { return ResultDetailTotals.GetPointsPenalty(course.ComplexScoringOverallPointsSettings.PointsSetNumber); }
        }

        /// <summary>
        /// Builds, in order: the time penalty, the time bonus, one points column per configured
        /// set, the joined disqualify reasons, and "Fail" or an empty string. With a prefix of
        /// "Leg1", titles run "Leg1 TimePenalty", "Leg1 TimeBonus", "Leg1 Points1" and so on, up to
        /// "Leg1 Fail".
        /// </summary>
        private ExportColumn[] CreateExpandedExportColumnsForResultDetail(ResultDetailBase resultDetail, string titlePrefix)
        {
            // produce a full output line (deal with multi-line JAR output elsewhere)
            List<ExportColumn> columns = new List<ExportColumn>
                {
                    new ExportColumnElapsedTime(course, entryConcrete, resultDetail.TimePenalty, titlePrefix + " TimePenalty"),
                    new ExportColumnElapsedTime(course, entryConcrete, resultDetail.TimeBonus, titlePrefix + " TimeBonus")
            	};

            if (course.ComplexScoringConfig.PointsSettings != null)
            {
                foreach (ComplexScoringConfig.PointsSettings settings in course.ComplexScoringConfig.PointsSettings)
                {
                    columns.Add(new ExportColumnPoints(course, entryConcrete, settings.PointsSetNumber, resultDetail.GetPointsTotal(settings.PointsSetNumber), titlePrefix+" Points" + settings.PointsSetNumber));

                }
            }

            columns.Add(new ExportColumnString(entryConcrete, string.Join(" ", resultDetail.DisqualifyReasons), titlePrefix + " Disq"));
            columns.Add(new ExportColumnString(entryConcrete, resultDetail.Failed ? "Fail" : string.Empty, titlePrefix + " Fail"));

            return columns.ToArray();
        }

        /// <summary>
        /// Column order is start and finish, then activity columns, manual values, processor
        /// columns, overdrawn flags and custom group totals. GetExportColumns flags columns by
        /// index across entries, so this order must come out the same for every entry.
        /// </summary>
        private ExportColumn[] ExportColumns()
		{
			List<ExportColumn>columns=new List<ExportColumn>();

            // Please note! You can rearrange these, but please don't delete or rename.

            columns.Add(new ExportColumnTimeOfDay(course, entryConcrete, startTime, "Start Time"));
            columns.Add(new ExportColumnElapsedTime(course, entryConcrete, finishTime, "Finish Time"));
            if (course.Event.GetActivityOption(ActivityOptions.UseActivityReporting))
            {
                // Each activity adds five columns: time taken, bonus, penalty, total and position.
                foreach (string activityCode in course.Activities)
                {
                    ActivityTime actTimes = entryConcrete.GetActivityTime(activityCode);
                    columns.Add(new ExportColumnElapsedTime(course, entryConcrete, actTimes.TimeTaken, activityCode + " Time Taken"));
                    columns.Add(new ExportColumnElapsedTime(course, entryConcrete, actTimes.TotalBonus, activityCode + " Bonus"));
                    columns.Add(new ExportColumnElapsedTime(course, entryConcrete, actTimes.TotalPenalty, activityCode + " Penalty"));
                    columns.Add(new ExportColumnElapsedTime(course, entryConcrete, actTimes.TotalTime, activityCode + " Total"));
                    columns.Add(new ExportColumnPosition(entryConcrete, actTimes.Position, activityCode + " Position"));
                }
            }

            foreach (ManualValuePrototype mvp in ManualValueHelper.GetManualValuePrototypes(course))
            {
                ManualValue.IManualValue val = entry.GetManualValue(mvp.Name);
                columns.Add(new ExportColumnManualValue(course.Event, entryConcrete, val, mvp.DisplayNameToUse, mvp.MathematicsPossible()));
            }


            // processor columns

            foreach (ResultProcessorBase processor in processors)
            {
                columns.AddRange(processor.ExportColumns);
            }

            // Each highlighted points set exports its flag as the text of bool.ToString, titled
            // "Overdrawn" plus the set number.
            foreach (int settingsNumber in overdrawn.Keys)
            {
                columns.Add(new ExportColumnString(entryConcrete, overdrawn[settingsNumber].ToString(), "Overdrawn" + settingsNumber));
            }

            if (course.ComplexScoringConfig.CustomOutputGroup != null)
            {
                foreach (ComplexScoringConfig.CustomOutputGroup customOutputGroup in course.ComplexScoringConfig.CustomOutputGroup)
                {
                    // Looked up by group name, and the key exists because the constructor created
                    // one list per configured group.
                    ResultDetailTotal t = new ResultDetailTotal(this, customOutputGroups[customOutputGroup.GroupName].ToArray());
                    columns.Add(new ExportColumnResultDetail(course, entryConcrete, t, customOutputGroup.GroupName, false));
                }
            }

            return columns.ToArray();
        }

        /// <summary>
        /// Saves one CSV per processor that returns data, named after the processor type and the
        /// entry's display race number, into the given folder. Returns how many files were saved.
        /// </summary>
        public int TestingDataDump(string folder)
        {
            int count = 0;
            foreach (ResultProcessorBase processor in processors)
            {
                CSV csv = processor.TestingDataDump();
                if (csv != null)
                {
                    csv.Save(folder + System.IO.Path.DirectorySeparatorChar + processor.GetType().Name + " " + entryConcrete.RaceNumberForDisplay + ".csv", CSV.DefaultFileDetails);
                    count++;
                }
            }
            return count;
        }

        #region print

        public partial class TeamResultSheet : PrintSplitsEntryBase
        {
            /// <summary>
            /// The scoring result being printed. Being nested, this class reads its private fields
            /// directly.
            /// </summary>
            private ComplexScoringResult result;

            /// <summary>
            /// The base class gets the concrete entry and null for its last two arguments.
            /// </summary>
            public TeamResultSheet(Base.Application application, Base.PrintJobParameters printJobParameters, ComplexScoringResult result)
                : base(application, printJobParameters, result.entryConcrete, null, null)
            {
                this.result = result;
            }

            protected override string VariantName
            {
                get
                {
                    return string.Empty;
                }
            }

            protected override PrintJobBase.Item[][] Header
            {
                get
                {
                    // Starts from a copy of the base header and appends one line per manual value
                    // field marked PrintOnHeader.
                    List<PrintJobBase.Item[]> result = new List<PrintJobBase.Item[]>(base.Header);

                    if (this.result.course.ComplexScoringConfig.ManualValueField != null)
                    {
                        foreach (ComplexScoringConfig.ManualValueField mv in this.result.course.ComplexScoringConfig.ManualValueField)
                        {
                            if (mv.PrintOnHeader)
                            {
                                string val = string.Empty;
                                // Takes the first manual value whose name matches. If none
                                // matches, the header shows the label with an empty value.
                                foreach (ManualValue.IManualValue valFind in this.result.entryConcrete.ManualValues)
                                {
                                    if (valFind.Name == mv.Name)
                                    {
                                        val = valFind.StringValue(this.result.course.Event, false);
                                        break;
                                    }
                                }
                                result.Add(PrintJobBase.Item.CreateFullWidthText(GridFont, CommonFunctions.FormatEnumName(mv.Name) + ": " + val, PrintJobBase.Align.Left, true));
                            }
                        }
                    }

                    return result.ToArray();
                }
            }

            protected override Base.PrintReportBase.Group[] Groups
            {
                get
                {
                    return new Base.PrintReportBase.Group[]{new TeamResultSheetGroup(this)};
                }
            }

            protected override PrintJobBase.Item[][] Footer
            {
                get
                {
                    List<PrintJobBase.Item[]> result = new List<PrintJobBase.Item[]>();
                    List<string[]> toPrint = new List<string[]>();
                    // Lines are collected from processors whose ProcessorApplies is read again at
                    // print time.
                    foreach (ResultProcessorBase resultProcessor in this.result.processors)
                    {
                        if (resultProcessor.ProcessorApplies)
                        {
                            toPrint.AddRange(resultProcessor.PrintFooter);
                        }
                    }
                    if (toPrint.Count > 0)
                    {
                        // A gap is added before the processor lines only when there are any. The
                        // base footer always follows.
                        AddFooterGap(result);
                        foreach (string[] line in toPrint)
                        {
                            // An empty array prints a gap, and one element prints full width. Two
                            // or more elements print as a label with a colon, right-aligned in
                            // width 130, then a value right-aligned in width 100, then an optional
                            // third element left-aligned in the remaining PageWidth - 230.
                            // Elements past the third are not printed.
                            if (line.Length == 0)
                            {
                                result.Add(Gap);
                            }
                            else if (line.Length == 1)
                            {
                                result.Add(PrintJobBase.Item.CreateFullWidthText(GridFont, line[0], PrintJobBase.Align.Left, true));
                            }
                            else
                            {
                                List<PrintJobBase.Item> fullLine = new List<PrintJobBase.Item>();
                                fullLine.Add(PrintJobBase.Item.CreateText(GridFont, line[0] + ":", PrintJobBase.Align.Right, 130));
                                fullLine.Add(PrintJobBase.Item.CreateText(GridFont, line[1], PrintJobBase.Align.Right, 100));
                                if (line.Length > 2)
                                {
                                    fullLine.Add(PrintJobBase.Item.CreateText(GridFont, line[2], PrintJobBase.Align.Left, PageWidth - 230));
                                }
                                result.Add(fullLine.ToArray());
                            }
                        }
                    }
                    result.AddRange(base.Footer);
                    return result.ToArray();
                }
            }

            private partial class TeamResultSheetGroup : StandardFormatPrintJob.StandardFormatGroup<TeamResultSheet>
            {
                private bool? cardNumbersSecondRow;
                private Column Description { get; set; }
                private RepeatingColumn CardTimes { get; set; }
                private Column Notes { get; set; }
                private RepeatingColumnPattern Points { get; set; }
                private Column TimeBonus { get; set; }
                private Column TimePenalty { get; set; }

                public TeamResultSheetGroup(TeamResultSheet printJob)
                    : base(printJob, null)
                {
                    // Columns are created on this.columns in this order. CardTimes repeats once
                    // per card number, and Points repeats per points set, with zero sets when none
                    // are configured.
                    Description = new Column(this.columns);
                    CardTimes = new RepeatingColumn(this.columns, printJob.result.cardNumbers.Length);
                    Notes = new Column(this.columns);
                    
                    Points = new RepeatingColumnPattern(this.columns, (printJob.result.course.ComplexScoringConfig.PointsSettings != null) ? printJob.result.course.ComplexScoringConfig.PointsSettings.Length : 0, 2);
                    TimeBonus = new Column(this.columns);
                    TimePenalty = new Column(this.columns);
                }

                protected override PrintJobBase.Item[][] ExtraGridTitles
                {
                    get
                    {
                        // The extra title row is skipped with one card, on narrow paper, or when
                        // the event does not use non-download data and has no downloads.
                        if (PrintJob.result.cardNumbers.Length == 1 || PrintJob.NarrowPaper || (PrintJob.result.course.Event.UseNonDownloadData == UseNonDownloadDataType.DontUse && PrintJob.result.course.Event.NumberDownloads == 0))
                        {
                            // don't bother with [with] SEN data entered only once OR [without] download data
                            return base.ExtraGridTitles;
                        }
                        else
                        {
                            // Sums the widths of the applicable first-line columns into three
                            // bands. A non-card column counts as "after" once any card column has
                            // been seen. Example: Description 200, two card columns of 60 and
                            // Notes 150 give 200, 120 and 150.
                            int widthBefore = 0;
                            int widthCard = 0;
                            int widthAfter = 0;

                            bool foundCard = false;
                            foreach (Column column in this.columns)
                            {
                                if (ColumnApplies(column.Number) && GetColumnLineNo(column.Number) == 0)
                                {
                                    int width = GetColumnWidthLayout(column.Number);
                                    if (CardTimes.ContainsColumnNo(column.Number))
                                    {
                                        foundCard = true;
                                        widthCard += width;
                                    }
                                    else
                                    {
                                        if (!foundCard)
                                        {
                                            widthBefore += width;
                                        }
                                        else
                                        {
                                            widthAfter += width;
                                        }
                                    }
                                }
                            }
                            if (!foundCard)
                            {
                                // there are no card columns, skip header row
                                return base.ExtraGridTitles;
                            }
                            else
                            {
                                List<PrintJobBase.Item> result = new List<PrintJobBase.Item>();
                                result.Add(PrintJobBase.Item.CreateWidthSpacer(widthBefore));
                                // The title spans exactly the combined card-column width, between
                                // spacers for the other two bands.
                                result.Add(PrintJobBase.Item.CreateText(PrintJob.GridTitleFont, "SI-Card Times", PrintJobBase.Align.Centre, widthCard, false, PrintJobBase.Borders.All));
                                result.Add(PrintJobBase.Item.CreateWidthSpacer(widthAfter));
                                return new PrintJobBase.Item[][] { result.ToArray() };
                            }
                        }
                    }
                }
            }
        }

        #endregion
	}

}
