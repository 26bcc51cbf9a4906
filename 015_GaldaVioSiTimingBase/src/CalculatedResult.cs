/*
 * Works out timing results for event entries. It splits a course into sections wherever a
 * control's optional or free-order status changes. It passes result calculation, printing,
 * export-column setup, processed-data output and multi-course matching to
 * SplitWorking.ResultWorking, and builds a complex-scoring CSV. It also finds a control's time
 * from the control's ordered time-precedence list: CalculateCommentaryStartTime calls
 * CalculatePrecedenceTime for the start control and turns each candidate into a StoredTimeSource.
 * NumberPunchedInvalid checks whether enough team members punched a split. The nested component
 * classes hold state across a sequence of punches: open timeouts and controls already visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.CourseControlConfig;
using GaldaVio.SiTimingBase.CustomFieldsConfig;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private const int MaxRevisitDecisionPoints = 12;

        /// <summary>
        /// Splits the course wherever a control moves into or out of the Optional flag or the
        /// FreeOrder flag. Other flag changes never split. Each section keeps the original control
        /// order. An empty input gives an empty array.
        /// </summary>
        public static CourseControl[][] SplitCourseIntoSections(CourseControl[] controls)
        {
            // sections collects finished sections; section is the one being built and is reused
            // after each break.
            List<CourseControl[]> sections = new List<CourseControl[]>();
            List<CourseControl> section = new List<CourseControl>();
            ControlType prevType = ControlType.None;

            foreach (CourseControl control in controls)
            {
                // A control whose Optional and FreeOrder bits match the previous control stays
                // in the current section. The first control is compared against None, so a leading
                // control with either bit set still starts section one.
                bool newSection = false;

                // Entering or leaving a variable control causes a section break
                if ((control.ControlType & ControlType.Optional) != (prevType & ControlType.Optional))
                    newSection = true;
                // Example: controls typed None, Optional, Optional|FreeOrder, None give four
                // sections of one control each. The Optional bit changes at the second control,
                // the FreeOrder bit at the third, and both bits at the fourth.
                if ((control.ControlType & ControlType.FreeOrder) != (prevType & ControlType.FreeOrder))
                    newSection = true;
                // The Count check stops an empty section being stored when the very first control
                // already differs from None.
                if (newSection && section.Count > 0)
                {
                    // ToArray copies the section before Clear, so stored sections are not changed
                    // when the list is reused.
                    sections.Add(section.ToArray());
                    section.Clear();
                }

                section.Add(control);
                prevType = control.ControlType;
            }

            // Stores the last open section. With no controls nothing is added and an empty array
            // is returned.
            if (section.Count > 0)
                sections.Add(section.ToArray());

            return sections.ToArray();
        }

        internal static void CalculateCoordinatedResults(SiTimingDatabase database, EntryEvent[] entriesSorted, Database.TransactionFailDelegate failDelegate)
        {
            SplitWorking.ResultWorking.CalculateCoordinatedResults(database, entriesSorted, failDelegate);
        }

        /// <summary>
        /// Calculate the detail for the passed entry and course of a non-part-of-complex event.
        /// </summary>
        public static ResultPublic CalculateResult(IEntryEventForCalculatedResult entry, Course course)
        {
            // A course passed directly is used with no forced variant.
            return SplitWorking.ResultWorking.CalculateResult(entry, course, null);
        }

        public static ResultPublic CalculateResult(EntryEvent entry, CourseVariant forceVariant = null)
        {
            // Uses the course of the entry's class, so entry.Class must be set.
            return SplitWorking.ResultWorking.CalculateResult(entry, entry.Class.Course, forceVariant);
        }

        public static void PrintTeamResultSheet(Application application, PrintJobParameters printJobParameters, EntryEvent entry)
        {
            SplitWorking.ResultWorking.PrintTeamResultSheet(application, printJobParameters, entry);
        }

        public static void GetExportColumns(EntryEvent[] entries)
        {
            SplitWorking.ResultWorking.GetExportColumns(entries);
        }

        /// <summary>
        /// Writes one CSV row per entry. The header is built from the first entry whose
        /// complex-scoring export columns are non-null. Rows for entries without such columns hold
        /// only the fixed fields.
        /// </summary>
        public static CSV ExportComplexScoringCsv(ICourseClass courseClass, TimeFormatType timeFormatType, bool includePositions)
        {

            string[] csvLabels = null;
            List<string[]> csvValues = new List<string[]>();

            EntryEvent[] entries;

            // With positions, entries come in result order with their positions. Otherwise they
            // are sorted by bib number, and their export columns are prepared here before being
            // read below.
            if (includePositions)
                entries = EntryEvent.GetResults(courseClass).ReturnValue;
            else
            {
                entries = courseClass.GetEntries();
                Array.Sort(entries, new EntryEvent.EntryEventSorter(courseClass.Event, new[] { EntryEvent.SortOrder.BibNumber }));

                GetExportColumns(entries);
            }

            // Decided once for the whole entry set, so every row and the header either all have
            // the competitor-names column or none do.
            bool showCompetitors = courseClass.Event.CombinedEvent.NameStyleType.ShowCompetitorNames(entries);

            foreach (EntryEvent entry in entries)
            {
                List<string> csv = new List<string>();

                // Each optional field below is added under the same condition as its label further
                // down, which keeps values and headings aligned.
                if (includePositions)
                    csv.Add(ExportColumnPosition.FormatPosition(entry.Position, true));

                csv.Add(entry.BibNumberForDisplay(true).Number);

                csv.Add(entry.Entry.NameForDisplay);

                if (showCompetitors)
                    csv.Add(String.Join("/", entry.Entry.CompetitorNamesForDisplay));

                csv.Add(entry.Class.Name);
                
                if (courseClass.Event.CombinedEvent.CategoryType != null)
                    csv.Add(entry.Entry.Category);

                if (courseClass.Event.CombinedEvent.ClubType != null)
                    csv.Add(entry.Entry.Club);

                if (courseClass.Event.CombinedEvent.UseCountry)
                    csv.Add(entry.Entry.Country);

                // Hyphens are removed from the eligibility text.
                csv.Add(entry.Entry.EligibilityString.Replace("-", ""));

                foreach (CustomFieldEvent customField in courseClass.Event.CombinedEvent.CustomFields)
                    csv.Add(entry.Entry.GetManualValueAsString(customField));

                ExportColumn[] ExportColumns = entry.GetComplexScoringResultExportColumns();

                if (ExportColumns != null)
                {
                    // Labels are built only once, from the first entry that has export columns.
                    // Later entries' column values are written under these labels in the order
                    // those entries return them.
                    if (csvLabels == null)
                    {
                        List<string> csvLabelsTemp = new List<string>();
                        if (includePositions) csvLabelsTemp.Add("Pos");
                        csvLabelsTemp.Add(EntryEvent.BibNumberTypeLabel(courseClass.Event, true));
                        csvLabelsTemp.Add("Name");

                        if (showCompetitors)
                            csvLabelsTemp.Add("Competitor Names");

                        csvLabelsTemp.Add("Class");
                        
                        if (courseClass.Event.CombinedEvent.CategoryType != null) csvLabelsTemp.Add(courseClass.Event.CombinedEvent.CategoryType.Label);
                        if (courseClass.Event.CombinedEvent.ClubType != null) csvLabelsTemp.Add(courseClass.Event.CombinedEvent.ClubType.Label);
                        if (courseClass.Event.CombinedEvent.UseCountry) csvLabelsTemp.Add("Country");
                        csvLabelsTemp.Add("Eligibility");
                        foreach (CustomFieldEvent customField in courseClass.Event.CombinedEvent.CustomFields)
                            csvLabelsTemp.Add(customField.CustomFieldName);

                        foreach (ExportColumn ec in ExportColumns)
                        {
                            csvLabelsTemp.Add(ec.Title(true));
                            // A position column follows a scored column only when that column has
                            // a RankLegend and positions are requested. The value loop below uses
                            // the same test.
                            if (ec.RankLegend != null)
                                if (includePositions) csvLabelsTemp.Add(ec.Title(true) + " Pos");
                        }

                        csvLabels = csvLabelsTemp.ToArray();
                    }

                    foreach (ExportColumn ec in ExportColumns)
                    {
                        csv.Add(ec.Value(timeFormatType, true));
                        if (ec.RankLegend != null)
                            if (includePositions) csv.Add(ExportColumnPosition.FormatPosition(ec.Position, true));
                    }
                }

                csvValues.Add(csv.ToArray());
            }

            // No entry produced export columns, which includes an empty class, so no CSV is
            // returned.
            if (csvLabels == null)
                return null;
            else
            {
                // The CSV width is the header's label count. Data rows are added after the header
                // line.
                CSV csv = new CSV(csvLabels.Length);
                csv.AddLine(csvLabels);
                foreach (string[] line in csvValues)
                    csv.AddPartLine(line);

                return csv;
            }
        }

        public static int ComplexScoringProcessedData(Class classObj, string folder)
        {
            return SplitWorking.ResultWorking.ComplexScoringProcessedData(classObj, folder);
        }

        /// <summary>
        /// No courses gives null, and a single course is returned without any matching. Only two or
        /// more courses go through entry matching.
        /// </summary>
        public static Course MatchCourse(Event eventObj, IEntryEventForCalculatedResult entry)
        {
            Course[] courses = Course.GetCoursesForEvent(eventObj);

            if (courses.Length == 0)
                return null;

            if (courses.Length == 1)
                return courses[0];

            return SplitWorking.ResultWorking.MatchCourse(courses, entry);
        }

        public static StoredTimeSource[] CalculateCommentaryStartTime(EntryEvent entryEvent)
        {
            // No class means no course to read a start control from, so an empty list is returned.
            if (entryEvent.Class == null) return new StoredTimeSource[0];

            CourseControl courseControl = entryEvent.Class.Course.FirstVariant.StartControl;
            if (courseControl == null) return new StoredTimeSource[0];

            CombinedPunch punch = null;
            // A combined punch is fetched only if the start control's precedence includes Punching
            // and the event uses non-download data. Otherwise punch stays null, and the Punching
            // source can only be met through a forced-valid competitor.
            if (TimePrecedenceHelper.ContainsSource(courseControl.TimePrecedence, TimePrecedence.Punching) && entryEvent.Event.UseNonDownloadData != UseNonDownloadData.No)
                punch = entryEvent.GetCombinedNonDownloadPunchAt(courseControl.ControlMaster);

            List<StoredTimeSource> list = new List<StoredTimeSource>();
            // repeatCount 0 selects the control's configured precedence list, and every candidate,
            // found or not, is returned.
            foreach (PrecedenceTimeSource calcSource in CalculatePrecedenceTime(entryEvent, courseControl, 0, punch).AllSources)
                list.Add(ToStoredTimeSource(entryEvent.Event.CombinedEvent, calcSource));
            return list.ToArray();
        }

        private static StoredTimeSource ToStoredTimeSource(CombinedEvent combinedEvent, PrecedenceTimeSource calcSource)
        {
            StoredTimeSource s = new StoredTimeSource();
            s.Source = calcSource.TimePrecedence.Source;
            // Times are floored to the display format. A source with no time keeps the default
            // Time of the new StoredTimeSource.
            if (calcSource.Time != null) s.Time = calcSource.Time.Value.FloorToLevelRequired(combinedEvent.TimeFormat(TimeFormatType.Display));
            s.WaveName = calcSource.WaveName;
            s.Found = calcSource.Found;
            return s;
        }

        /// <summary>
        /// Makes one candidate per precedence entry and tries to fill it from the source it names.
        /// It then moves some later sources ahead of the first found time according to their
        /// priority, and finally puts manual and external overrides at the front. When entry is not
        /// an EntryEvent, entryEvent is null and the sources that need it stay not found.
        /// </summary>
        private static PrecedenceTimeDetails CalculatePrecedenceTime(IEntryEventForCalculatedResult entry, CourseControl courseControl, int repeatCount, CombinedPunch punch)
        {
            EntryEvent entryEvent = entry as EntryEvent;
            List<PrecedenceTimeSource> precedenceTime = new List<PrecedenceTimeSource>();
            foreach (CourseControlTimePrecedence timePrecedence in GetTimePrecedence(courseControl, repeatCount))
            {
                PrecedenceTimeSource source = new PrecedenceTimeSource(timePrecedence);
                switch (timePrecedence.Source)
                {
                    case TimePrecedence.Punching:
                        if (punch != null)
                        {
                            // The punch counts only if its station matches this control. The time
                            // is then chosen by the control's min/max rule across the punches.
                            if (courseControl.ControlMaster.ContainsStationCourseMatch(punch.StationConfig))
                            {
                                CombinedPunchTime time = punch.PunchTime(CombinedPunchMinMax.CreateMinMax(courseControl));
                                source.FoundPrecedence(time.Time, null, time.MinMaxLegend);
                            }
                        }
                        else if (courseControl.Number > 0 && courseControl.Number < CourseControl.FinishControlNumber)
                        {
                            // With no punch at an intermediate control, which means a number above
                            // 0 and below the finish number, one ForceValidResult competitor is
                            // enough. It marks the source found without a time.
                            foreach (PunchCompetitor competitor in entry.PunchCompetitors)
                                if (competitor.ForceValidResult)
                                {
                                    source.FoundPrecedence(null, null);
                                    break;
                                }
                        }
                        break;

                    case TimePrecedence.Sprinter:
                        // Scans every non-download punch on every SI card of the entry at a
                        // matching station. It keeps the earliest sprinter time when the control
                        // takes minimum times and the latest otherwise. Example: 10:00:05 and
                        // 10:00:09 give 10:00:05 under the minimum rule.
                        if (entryEvent != null && courseControl.ControlMaster.SprinterStations.Length > 0)
                        {
                            TimeSpan? sprinterTime = null;
                            foreach (SiCard siCard in entryEvent.SiCards)
                                foreach (SiCardNonDownloadPunch siCardPunch in siCard.PunchesNonDownload(false))
                                    if (courseControl.ControlMaster.ContainsStationCourseMatch(siCardPunch.NonDownloadPunch.StationConfig))
                                        if (siCardPunch.NonDownloadPunch.SprinterCalculatedTimeOfDay != null && siCardPunch.NonDownloadPunch.SprinterCalculatedTimeOfDay != null)
                                        {
                                            bool newer = false;
                                            if (sprinterTime == null)
                                                newer = true;
                                            else if (CombinedPunchMinMax.CreateMinMax(courseControl).MinTimesAcrossCompetitors)
                                                newer = siCardPunch.NonDownloadPunch.SprinterCalculatedTimeOfDay.Value < sprinterTime;
                                            else
                                                newer = siCardPunch.NonDownloadPunch.SprinterCalculatedTimeOfDay.Value > sprinterTime;
                                            if (newer) sprinterTime = siCardPunch.NonDownloadPunch.SprinterCalculatedTimeOfDay;
                                        }
                            if (sprinterTime != null) source.FoundPrecedence(sprinterTime.Value);
                        }
                        break;

                    case TimePrecedence.Allocated:
                        // An allocated start applies only at the start control, floored to the
                        // calculation format.
                        if (courseControl.Number == CourseControl.StartControlNumber && entryEvent != null)
                            if (entryEvent.AllocatedStartTime != null)
                                source.FoundPrecedence(entryEvent.AllocatedStartTime.Value.FloorToLevelRequired(courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Calculation)));
                        break;

                    case TimePrecedence.Mass:
                        // The mass start time is stored on the precedence entry itself, so it
                        // applies at whatever control lists it.
                        if (timePrecedence.MassStartTime != null)
                            source.FoundPrecedence(timePrecedence.MassStartTime.Value.FloorToLevelRequired(courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Calculation)));
                        break;

                    case TimePrecedence.ClassMass:
                        if (entryEvent != null && entryEvent.Class != null)
                            if (entryEvent.Class.MassStartTime != null)
                                source.FoundPrecedence(entryEvent.Class.MassStartTime.Value.FloorToLevelRequired(courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Calculation)));
                        break;

                    case TimePrecedence.RelayMass:
                        // A relay mass start applies only to the leg 1 start control. Later legs
                        // use PriorLegFinish instead.
                        if (entryEvent != null && courseControl.Number == CourseControl.StartControlNumber && entryEvent.RelayLegAndParallelNumber.LegNumber == 1)
                            if (entryEvent.RelayTeam.RelayClass.MassStartTime != null)
                                source.FoundPrecedence(entryEvent.RelayTeam.RelayClass.MassStartTime.Value.FloorToLevelRequired(courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Calculation)));
                        break;

                    case TimePrecedence.MiniMass:
                        // Picks the mini-mass-start rule whose window contains a punch time,
                        // across all punches. A rule with neither bound set matches any punch,
                        // even one with no time. A rule with a bound set never matches a punch
                        // without a time. Rules without a mass start time are ignored.
                        if (punch != null && timePrecedence.MiniMassStart != null)
                        {
                            CourseControlTimePrecedenceMiniMassStart matchRule = null;

                            foreach (PunchBase matchPunch in punch.Punches)
                            {
                                foreach (CourseControlTimePrecedenceMiniMassStart testRule in timePrecedence.MiniMassStart)
                                    if (testRule.MassStartTime != null)
                                    {
                                        bool inWindow = false;
                                        if ((testRule.WindowFrom == null && testRule.WindowTo == null) ||
                                            matchPunch.CalculatedTimeOfDay != null)
                                        {
                                            inWindow = true;
                                            if (testRule.WindowFrom != null && matchPunch.CalculatedTimeOfDay.Value < testRule.WindowFrom.Value)
                                                inWindow = false;
                                            if (testRule.WindowTo != null && matchPunch.CalculatedTimeOfDay.Value > testRule.WindowTo.Value)
                                                inWindow = false;
                                        }

                                        if (inWindow)
                                        {
                                            // Among matching rules the earliest mass start wins,
                                            // and with <= a later rule of equal time replaces an
                                            // earlier one. Example: a punch at 10:03 matches rule
                                            // A (window 10:00–10:05, start 10:10) and rule B (no
                                            // window, start 10:20), so A is chosen.
                                            if (matchRule == null || testRule.MassStartTime.Value <= matchRule.MassStartTime.Value)
                                                matchRule = testRule;
                                        }
                                    }
                            }

                            if (matchRule != null)
                                source.FoundPrecedence(matchRule.MassStartTime.Value.FloorToLevelRequired(courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Calculation)), matchRule.WaveName);
                        }
                        break;

                    case TimePrecedence.PriorLegFinish:
                        // Applies only at the start control of a leg after the first. It takes a
                        // time from the finish splits of every entry on the previous leg, which
                        // covers parallel runners.
                        if (entryEvent != null)
                            if (courseControl.Number == CourseControl.StartControlNumber)
                                if (entryEvent.RelayLegAndParallelNumber.LegNumber > 1)
                                {
                                    TimeSpan? priorFinishTime = null;
                                    foreach (EntryEvent priorEntryEvent in entryEvent.RelayTeam.GetAllEntryEventsForLegNumber(entryEvent.RelayLegAndParallelNumber.LegNumber - 1))
                                        if (priorEntryEvent.GotResultData)
                                            foreach (StoredSplit split in priorEntryEvent.Result.Splits)
                                                if (split.CourseControlNumber != null)
                                                    if (split.CourseControlNumber == CourseControl.FinishControlNumber)
                                                    {
                                                        // Each break leaves the split loop for the current
                                                        // prior entry only, so at most the first finish
                                                        // split of each prior entry is looked at. A finish
                                                        // split without a time skips that entry.
                                                        if (split.TimeOfDayCalculationFormat == null)
                                                            break;
                                                        if (priorFinishTime == null)
                                                        {
                                                            priorFinishTime = split.TimeOfDayCalculationFormat.Value;
                                                            break;
                                                        }
                                                        // Uses the changeover rule of the prior entry's leg.
                                                        // First-finisher keeps the earliest finish,
                                                        // otherwise the latest is kept. Example: parallel
                                                        // finishes at 11:20 and 11:25 give 11:20 or 11:25
                                                        // respectively.
                                                        if (entryEvent.RelayTeam.RelayClass.GetLegConfig(priorEntryEvent.RelayLegAndParallelNumber.LegNumber).ChangeoverFirstFinisher)
                                                        {
                                                            if (split.TimeOfDayCalculationFormat.Value >= priorFinishTime.Value)
                                                                break;
                                                            priorFinishTime = split.TimeOfDayCalculationFormat.Value;
                                                            break;
                                                        }
                                                        if (split.TimeOfDayCalculationFormat.Value <= priorFinishTime.Value)
                                                            break;
                                                        priorFinishTime = split.TimeOfDayCalculationFormat.Value;
                                                        break;
                                                    }
                                    if (priorFinishTime != null) source.FoundPrecedence(priorFinishTime.Value);
                                }
                        break;

                    case TimePrecedence.BeaconMiniMassStart:
                        // Needs a beacon mini-mass-start window on the control, then takes the
                        // sprinter time of the first non-download punch in the combined punch that
                        // has one.
                        if (punch != null)
                            if (courseControl.ControlMaster.BeaconMiniMassStartWindow != null)
                                foreach (PunchBase matchPunch in punch.Punches)
                                {
                                    NonDownloadPunch nonDownloadPunch = matchPunch as NonDownloadPunch;
                                    if (nonDownloadPunch != null)
                                        if (nonDownloadPunch.SprinterCalculatedTimeOfDay != null)
                                        {
                                            source.FoundPrecedence(nonDownloadPunch.SprinterCalculatedTimeOfDay.Value);
                                            break;
                                        }
                                }
                        break;
                }
                // Every configured precedence adds a candidate, found or not, so callers see the
                // whole list in order.
                precedenceTime.Add(source);
            }

            // order source by time and priority
            if (precedenceTime.Count > 1)
            {
                // The first found and timed source, in list order, sets firstTime. A later source
                // moves ahead if it is WhenEarlier and earlier than that time, or WhenLater and
                // later. Every other source, and any source not found or without a time, keeps its
                // relative order behind them. Example: [Allocated 10:00, Punching WhenEarlier
                // 09:59] becomes [Punching, Allocated].
                List<PrecedenceTimeSource> preppend = new List<PrecedenceTimeSource>();
                List<PrecedenceTimeSource> append = new List<PrecedenceTimeSource>();
                TimeSpan? firstTime = null;

                foreach (PrecedenceTimeSource source in precedenceTime)
                {
                    bool pre = false;

                    if (source.Found && source.Time != null)
                    {
                        if (firstTime == null)
                            firstTime = source.Time.Value;

                        switch (source.TimePrecedence.Priority)
                        {
                            case TimePrecedencePriority.WhenEarlier:
                                if (source.Time.Value < firstTime.Value)
                                    pre = true;
                                break;
                            case TimePrecedencePriority.WhenLater:
                                if (source.Time.Value > firstTime.Value)
                                    pre = true;
                                break;
                        }
                    }

                    if (pre)
                        preppend.Add(source);
                    else
                        append.Add(source);
                }

                precedenceTime.Clear();
                precedenceTime.AddRange(preppend);
                precedenceTime.AddRange(append);
            }

            // A manual start time goes to index 0, ahead of every computed source at the start
            // control.
            if (courseControl.Number == CourseControl.StartControlNumber)
            {
                ManualValueTimeOfDay manaulStart = entry.GetManualValue("ManualStartTime") as ManualValueTimeOfDay;
                if (manaulStart != null)
                {
                    PrecedenceTimeSource source = new PrecedenceTimeSource(TimePrecedenceHelper.CreatePrecedence(TimePrecedence.Manual));
                    source.FoundPrecedence(manaulStart.Value.FloorToLevelRequired(courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Calculation)));
                    precedenceTime.Insert(0, source);
                }
            }

            // External is inserted first and Manual is then inserted at index 0, so at the finish
            // a manual finish time ends up ahead of an external one.
            if (courseControl.Number == CourseControl.FinishControlNumber)
            {
                ManualValueTimeOfDay extFinish = entry.GetManualValue("ExternalFinishTime") as ManualValueTimeOfDay;
                if (extFinish != null)
                {
                    PrecedenceTimeSource source = new PrecedenceTimeSource(TimePrecedenceHelper.CreatePrecedence(TimePrecedence.External));
                    source.FoundPrecedence(extFinish.Value.FloorToLevelRequired(courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Calculation)));
                    precedenceTime.Insert(0, source);
                }

                ManualValueTimeOfDay manaulStart = entry.GetManualValue("ManualFinishTime") as ManualValueTimeOfDay;
                if (manaulStart != null)
                {
                    PrecedenceTimeSource source = new PrecedenceTimeSource(TimePrecedenceHelper.CreatePrecedence(TimePrecedence.Manual));
                    source.FoundPrecedence(manaulStart.Value.FloorToLevelRequired(courseControl.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Calculation)));
                    precedenceTime.Insert(0, source);
                }
            }

            return new PrecedenceTimeDetails(precedenceTime.ToArray());
        }

        /// <summary>
        /// Only the first visit to a control (repeatCount 0) uses its configured precedence. Later
        /// visits use a single Punching source with Never priority, so reordering cannot move it.
        /// </summary>
        private static CourseControlTimePrecedence[] GetTimePrecedence(CourseControl courseControl, int repeatCount)
        {
            if (repeatCount == 0) return courseControl.TimePrecedence;
            return new[] { TimePrecedenceHelper.CreatePunchingPrecedence(TimePrecedencePriority.Never) };
        }

        /// <summary>
        /// A competitor counts as punched if forced valid at an intermediate control, or if they
        /// are in the result's competitor list and the split's punch has punches for them. When
        /// nobody punched, the method returns false and adds no notes. A number-to-punch override
        /// is capped at team size. Example: override 3 with a team of 2 gives 2, and one valid
        /// punch adds the note "2 to punch".
        /// </summary>
        private static bool NumberPunchedInvalid(CalculatedResult.SplitWorking split, int? numberToPunchOverride)
        {
            bool invalid = false;

            int totalPunchedValidly = 0;
            List<PunchCompetitor> invalidCompetitors = new List<PunchCompetitor>();

            foreach (PunchCompetitor competitor in split.Result.Entry.PunchCompetitors)
            {
                bool competitionPunchedValidly = false;
                if (split.CourseControl.Number > 0 && split.CourseControl.Number < CourseControl.FinishControlNumber && competitor.ForceValidResult)
                    competitionPunchedValidly = true;
                else if (Array.Exists(split.Result.PunchCompetitors, findComp => findComp == competitor) && (split.Punch != null && split.Punch.GetPunchesForCompetitor(competitor).Length > 0))
                    competitionPunchedValidly = true;

                if (competitionPunchedValidly)
                    totalPunchedValidly++;
                else
                    invalidCompetitors.Add(competitor);
            }

            if (totalPunchedValidly > 0)
            {
                if (numberToPunchOverride != null)
                {
                    int numberToPunch = numberToPunchOverride.Value;
                    if (numberToPunch > split.Result.Entry.PunchCompetitors.Length) numberToPunch = split.Result.Entry.PunchCompetitors.Length;

                    if (totalPunchedValidly < numberToPunch)
                    {
                        split.AddNote(numberToPunch + " to punch");
                        invalid = true;
                    }
                }
                else if (invalidCompetitors.Count > 0 && !split.Result.CourseVariant.Course.Event.LazyPunching)
                {
                    bool autoPenaltyPunch = false;
                    if (split.CourseControl.Number == CourseControl.StartControlNumber) autoPenaltyPunch = true;
                    if (split.CourseControl.Number == CourseControl.FinishControlNumber) autoPenaltyPunch = true;

                    if (!autoPenaltyPunch)
                        foreach (PunchCompetitor invalidCompetitor in invalidCompetitors)
                        {
                            split.AddNote(invalidCompetitor.Representation + " no punch");
                            invalid = true;
                        }
                }
            }

            return invalid;
        }

        /// <summary>
        /// Common base for the per-result components below. The protected constructor allows only
        /// derived types to create it.
        /// </summary>
        private abstract class ResultComponentBase
        {
            protected ResultComponentBase()
            { }
        }

        private static partial class ResultProcessorContainerComplex
        {
            private class TimeoutComponent : ResultComponentBase
            {
                /// <summary>
                /// Start times of the timeouts still open, keyed by TimeoutNumber.
                /// </summary>
                private Dictionary<int, TimeSpan> timeoutStartTimes = new Dictionary<int, TimeSpan>();

                /// <summary>
                /// A null time is ignored. A second start for the same timeout number overwrites
                /// the first.
                /// </summary>
                public void ProcessTimeoutStart(TimeoutStartControl startControl, TimeSpan? time)
                {
                    if (time != null)
                    {
                        if (!timeoutStartTimes.ContainsKey(startControl.TimeoutNumber))
                            timeoutStartTimes.Add(startControl.TimeoutNumber, time.Value);
                        else
                            timeoutStartTimes[startControl.TimeoutNumber] = time.Value;
                    }
                }

                /// <summary>
                /// The duration is end minus start, capped at TimeoutLimit. Example: start 10:00,
                /// end 10:07 and a 5-minute limit give 5:00. An end with no time, or with no open
                /// start, gives null.
                /// </summary>
                public TimeSpan? ProcessTimeoutEnd(TimeoutEndControl endControl, TimeSpan? time)
                {
                    if (time == null || !timeoutStartTimes.ContainsKey(endControl.TimeoutNumber))
                        return null;

                    TimeSpan timeoutDuration = time.Value - timeoutStartTimes[endControl.TimeoutNumber];
                    if (endControl.TimeoutLimit != null)
                        if (timeoutDuration > endControl.TimeoutLimit)
                            timeoutDuration = endControl.TimeoutLimit.Value;

                    // Removing the start closes the timeout, so a repeated end without a new start
                    // returns null.
                    timeoutStartTimes.Remove(endControl.TimeoutNumber);

                    return timeoutDuration;
                }
            }

            private class VisitedBeforeComponent : ResultComponentBase
            {
                /// <summary>
                /// Distinct controls already credited, in the order they were first added. Null
                /// controls are never stored.
                /// </summary>
                private List<CourseControl> controlsVisited = new List<CourseControl>();

                public bool VisitedBefore(CourseControl control)
                {
                    if (control == null) return false;
                    return controlsVisited.Contains(control);
                }

                public void AddControlVisit(CourseControl control)
                {
                    if (control != null)
                        if (!controlsVisited.Contains(control))
                            controlsVisited.Add(control);
                }

                public int NumControlsVisited
                {
                    get { return controlsVisited.Count; }
                }
            }

            private class TimeControlResultComponent : ResultComponentBase
            {
                private VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();

                /// <summary>
                /// A revisit of a control without AllowRevisit adds a note and returns a detail
                /// with no time. Otherwise the time is added if it is a penalty or bonus is not yet
                /// all lost.
                /// </summary>
                public ResultDetail ProcessPunch(SplitWorking split, CourseControl control, TimeControl timeControl)
                {
                    ResultDetail resultDetail = new ResultDetail(split, timeControl.CustomOutputGroup);

                    if (visitedBeforeComponent.VisitedBefore(control) && !timeControl.AllowRevisit)
                        split.AddNote("Visited before");
                    else if (timeControl.IsPenalty || !split.ResultDetailTotals.LostAllBonus)
                    {
                        resultDetail.AddTime(timeControl.Time, timeControl.IsPenalty);
                        // The control is recorded as visited only when its time was added. A bonus
                        // control skipped after all bonus was lost can therefore still score on a
                        // later visit.
                        visitedBeforeComponent.AddControlVisit(control);
                    }

                    return resultDetail;
                }
            }
        }
    }
}
