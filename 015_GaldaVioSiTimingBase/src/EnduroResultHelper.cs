/*
 * Builds a JSON results document for an event, with one item per entry and optionally one per
 * inter-club team, each holding athlete details, an overall section and one section per stage time
 * key. Callers add data with AddCourseResults and AddInterClubResults, which both append to the
 * shared resultItems list and record result ids in resultIdsThisRun. WriteToStream then wraps
 * every accumulated item with race metadata and serializes it through DataContractJsonSerializer.
 * AddCourseResults first creates default items through CreateResultItem, then runs
 * SetResultsPositions once per class and once for the whole course, and both passes fill the same
 * section objects. GotNewResults and ResultIDs compare or export the ids gathered during the run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public class EnduroResultHelper
    {
        /// <summary>
        /// Event whose combined settings decide which athlete fields are filled, the bib id rule,
        /// the status logic, and the race metadata written by WriteToStream.
        /// </summary>
        private Event eventObj;
        /// <summary>
        /// When null, no membership numbers are looked up.
        /// </summary>
        private MembershipTypeConfig.MembershipTypeConfig membershipType;

        /// <summary>
        /// Every item added by any Add call on this instance, in the order added; WriteToStream
        /// serializes all of them, so one instance gathers a whole document.
        /// </summary>
        private List<ResultItem> resultItems = new List<ResultItem>();

        /// <summary>
        /// Result ids seen during this run, kept free of duplicates by the Contains check before
        /// each Add; GotNewResults relies on that when it compares counts.
        /// </summary>
        private List<Guid> resultIdsThisRun = new List<Guid>();

        public EnduroResultHelper(Event eventObj, MembershipTypeConfig.MembershipTypeConfig membershipType)
        {
            this.eventObj = eventObj;
            this.membershipType = membershipType;
        }

        /// <summary>
        /// Per-course lookup built once in AddCourseResults and shared by every CreateResultItem
        /// call for that course: the stage time keys that give each item its stages array, plus the
        /// start and finish control of each named stage.
        /// </summary>
        public class CourseInformationCache
        {
            private StageTimeKey[] keys;
            private Dictionary<string, CourseControl> stageStartControls = new Dictionary<string, CourseControl>();
            private Dictionary<string, CourseControl> stageFinishControls = new Dictionary<string, CourseControl>();

            public CourseInformationCache(Course course)
            {
                // The order of these keys fixes the order and names of every item's stages array,
                // and SetResultsPositions matches sections to keys by name.
                keys = StageTimeKey.GetKeysSpecialResultsFormats(course, null, false, true);

                // Dictionary.Add throws if two controls mark the start, or two mark the finish, of
                // the same stage name, so each stage name may have at most one of each.
                foreach (CourseControl cc in course.OnlyVariant.Controls)
                {
                    if (cc.IsStageStart)
                    {
                        stageStartControls.Add(cc.StageName, cc);
                    }

                    if (cc.IsStageFinish)
                    {
                        stageFinishControls.Add(cc.StageName, cc);
                    }
                }
            }

            public StageTimeKey[] Keys
            {
                get { return keys; }
            }

            /// <summary>
            /// Returns null for a stage with no start control, and callers check for null before
            /// comparing control numbers.
            /// </summary>
            public CourseControl StageStartControl(string stage)
            {
                if (stageStartControls.ContainsKey(stage))
                {
                    return stageStartControls[stage];
                }

                return null;
            }

            public CourseControl StageFinishControl(string stage)
            {
                if (stageFinishControls.ContainsKey(stage))
                {
                    return stageFinishControls[stage];
                }

                return null;
            }
        }

        /// <summary>
        /// Must run before WriteToStream for this course's entries to appear. Calling it twice for
        /// the same course appends a second set of items.
        /// </summary>
        public void AddCourseResults(Course course, InterimResultSettings irs)
        {
            CourseInformationCache courseInformationCache = new CourseInformationCache(course);

            // GET ALL CLASSES STARTING ON THIS COURSE                
            Class[] classesThisCourse = Class.GetClassesForCourse(course);

            // Keyed by Class, so Add throws if GetClassesForCourse returns the same class twice.
            Dictionary<Class, EntryEvent[]> classEntries = new Dictionary<Class, EntryEvent[]>();
            List<EntryEvent> allEntries = new List<EntryEvent>();

            foreach (Class cls in classesThisCourse)
            {
                // RETRIEVE ENTRIES AND RESULTS FOR WHOLE CLASS
                EntryEvent[] results = EntryEvent.GetEntriesByClass(cls, null);
                // Entries are kept per class for the class ranking pass and also merged into
                // allEntries for the course-wide ranking pass.
                classEntries.Add(cls, results);
                allEntries.AddRange(results);
            }

            // PUT ALL RESULTS FOR WHOLE COURSE INTO ONE BIG LIST

            Dictionary<EntryEvent, ResultItem> entryToResultItem = new Dictionary<EntryEvent, ResultItem>();

            List<ResultItem> resultItemsThisCourse = new List<ResultItem>();

            // RETRIEVE GENERAL INFO
            foreach (EntryEvent entry in allEntries)
            {
                // Entries without a result id still get an item; only their id is left out of the
                // run's id list.
                Guid? id = entry.ResultId;
                if (id != null)
                {
                    if (!resultIdsThisRun.Contains(entry.ResultId.Value))
                    {
                        resultIdsThisRun.Add(entry.ResultId.Value);
                    }
                }

                // RESULT ITEM
                ResultItem resultItem = CreateResultItem(courseInformationCache, entry);
                entryToResultItem.Add(entry, resultItem);
                resultItemsThisCourse.Add(resultItem);
                resultItems.Add(resultItem);
            }

            // per class
            foreach (Class cls in classEntries.Keys)
            {
                // Class pass: FillInSectionResult writes the class-relative fields
                // (position._class, behind._class, sortIndex._class) of each section.
                SetResultsPositions(cls, classEntries[cls], irs, entryToResultItem);
            }

            // for whole course
            SetResultsPositions(course, allEntries.ToArray(), irs, entryToResultItem);
        }

        /// <summary>
        /// Turns inter-club trophy standings into extra result items, one per team. Only trophies
        /// whose classes are all stages are used, and each of those classes becomes a stage section
        /// holding the team's score for that class.
        /// </summary>
        public void AddInterClubResults(InterClubCalculator calculator)
        {
            // Standings are recalculated before being read.
            calculator.RefreshResults(null);

            foreach (InterClubCalculator.InterClubTrophyResult result in calculator.Results)
            {
                if (InterClubCalculator.ClassesAreAllStages(result.Classes))
                {
                    foreach (InterClubCalculator.InterClubTrophyResult.InterClubTeam team in result.Results(null))
                    {
                        // Team items carry no athlete id, bib or names. The team name goes in
                        // team, and the trophy name stands in for the class.
                        ResultItem resultItem = new ResultItem();
                        resultItem.athlete = new Athlete();
                        resultItem.athlete.team = team.Name;
                        resultItem.athlete._class = result.Name;

                        resultItem.overall = new Section();
                        resultItem.overall.result = new SectionResult();
                        resultItem.overall.result.time = ToTimeInterval(team.ScoreAsTime);

                        // A team without a position keeps only its time, and its position, behind
                        // and sortIndex stay null in the JSON.
                        if (team.Position != null)
                        {
                            resultItem.overall.result.position = new Position();
                            // Passing false for disq means ToPosition gives the ordinal, or null
                            // when the position has no result.
                            resultItem.overall.result.position._class = ToPosition(team.Position, false);

                            resultItem.overall.result.behind = new Behind();
                            resultItem.overall.result.behind._class = ToTimeInterval(team.TimeBehind);

                            resultItem.overall.result.sortIndex = new SortIndex();
                            resultItem.overall.result.sortIndex._class = team.Position.SortIndex;
                        }

                        List<Section> stages = new List<Section>();
                        foreach (InterClubConfig.InterClubClass interClubClass in result.Classes)
                        {
                            Section stage = new Section();
                            stage.name = interClubClass.Name;

                            stage.result = new SectionResult();
                            stage.result.time = ToTimeInterval(team.GetScorePerClassAsTime(interClubClass));

                            stages.Add(stage);
                        }
                        resultItem.stages = stages.ToArray();

                        resultItems.Add(resultItem);

                        // Team result ids join the run's id list, so a change in team membership
                        // also makes GotNewResults return true.
                        foreach (Guid guid in team.ResultIdsForTeam)
                        {
                            if (!resultIdsThisRun.Contains(guid))
                            {
                                resultIdsThisRun.Add(guid);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the string used as a section name and as the only link between sections and stage
        /// time keys. Total and cumulative keys give the bare stage name, while sector keys add a
        /// space and the subtitle, e.g. stage "S1" with subtitle "A" gives "S1 A". Keys that give
        /// the same string match the same sections.
        /// </summary>
        private string StageTimeKeyToName(StageTimeKey key)
        {
            string value = key.StageName;
            if (key.KeyType == StageTimeKeyType.Sector)
            {
                value += " " + key.SubTitle;
            }

            return value;
        }

        /// <summary>
        /// Root JSON object. Each DataMember field is written under its own name, and null fields
        /// appear as JSON null.
        /// </summary>
        [DataContract]
        private class EnduroResult
        {
            [DataMember()]
            public string creationDateTime;

            [DataMember()]
            public string resultStatus;

            [DataMember()]
            public ResultItem[] results;

            [DataMember()]
            public RaceInfo raceInfo;

            [DataMember()]
            public string referenceDateTime;

            [DataMember()]
            public int timePrecision;

            [DataMember()]
            public int? revision;
        }

        [DataContract()]
        private class RaceInfo
        {
            [DataMember()]
            public string guid;

            [DataMember()]
            public string name;

            [DataMember()]
            public string location;

            [DataMember()]
            public string geo;

            [DataMember()]
            public string startDate;

            [DataMember()]
            public string endDate;

            [DataMember()]
            public string website;
        }

        /// <summary>
        /// One competitor or team in the output. The stages array follows the order of the course's
        /// stage time keys.
        /// </summary>
        [DataContract()]
        private class ResultItem
        {
            [DataMember()]
            public Athlete athlete;

            [DataMember()]
            public Section overall;

            [DataMember()]
            public Section[] stages;
        }

        [DataContract()]
        private class Athlete
        {
            [DataMember()]
            public int id;

            [DataMember()]
            public string bib;

            [DataMember()]
            public string membershipNumber;

            [DataMember()]
            public string firstname;

            [DataMember()]
            public string lastname;

            [DataMember()]
            public string club;

            [DataMember()]
            public string team;

            [DataMember()]
            public string course;

            /// <summary>
            /// Name = "class" puts the keyword-clashing field out as "class" in the JSON.
            /// </summary>
            [DataMember(Name = "class")]
            public string _class;

            [DataMember()]
            public string country;
        }

        /// <summary>
        /// A section is either the overall result or one stage. Times are offset strings from
        /// ToTimeInterval and clock times go through the same formatter.
        /// </summary>
        [DataContract()]
        private class Section
        {
            [DataMember()]
            public string name;

            [DataMember()]
            public string scheduledStartTime;

            [DataMember()]
            public string actualStartTime;

            [DataMember()]
            public string actualFinishTime;

            [DataMember()]
            public SectionResult result;

            [DataMember()]
            public SectionResult cumulativeResult;

            [DataMember()]
            public Penalty penalty;

            [DataMember()]
            public string status;

            /// <summary>
            /// True when the stage key has a void word. It is set in CreateResultItem and not
            /// changed later.
            /// </summary>
            [DataMember()]
            public bool excluded;
        }

        /// <summary>
        /// Filled by FillInSectionResult, whose class pass and course pass each write their half of
        /// position, behind and sortIndex.
        /// </summary>
        [DataContract()]
        private class SectionResult
        {
            [DataMember()]
            public string time;

            [DataMember()]
            public Position position;

            [DataMember()]
            public Behind behind;

            [DataMember()]
            public SortIndex sortIndex;
        }


        /// <summary>
        /// Nullable so that a place without a result comes out as null, while a disqualified one
        /// comes out as 0.
        /// </summary>
        [DataContract()]
        private class Position
        {
            [DataMember(Name = "class")]
            public int? _class;

            [DataMember()]
            public int? course;
        }

        [DataContract()]
        private class Behind
        {
            [DataMember(Name = "class")]
            public string _class;

            [DataMember()]
            public string course;
        }

        /// <summary>
        /// Non-nullable, so a side that is never filled serializes as 0.
        /// </summary>
        [DataContract()]
        private class SortIndex
        {
            [DataMember(Name = "class")]
            public int _class;

            [DataMember()]
            public int course;
        }

        [DataContract()]
        private class Penalty
        {
            [DataMember()]
            public string time;

            [DataMember()]
            public string description;
        }


        /// <summary>
        /// CREATE DEFAULT RESULT OBJECT WITH DEFAULT VALUES
        /// </summary>
        private ResultItem CreateResultItem(CourseInformationCache courseInformationCache, EntryEvent entry)
        {
            // Builds the item with athlete data, overall scheduled and actual times, empty stage
            // sections and a status. Times, positions and penalties are added later by
            // SetResultsPositions.
            ResultItem resultItem = new ResultItem();

            resultItem.athlete = new Athlete();

            int value;
            // id is only set when the bib type is numeric and the bib text parses as an int;
            // otherwise it keeps its default of 0.
            if (entry.Event.CombinedEvent.BibNumberTypeEntry != null && entry.Event.CombinedEvent.BibNumberTypeEntry.Numeric && !string.IsNullOrEmpty(entry.Entry.BibNumberAndColour.Number)
                && int.TryParse(entry.Entry.BibNumberAndColour.Number, out value))
            {
                // Note, the id MUST be a number. Specify the type in 'Competitor type and commentary'
                resultItem.athlete.id = value;
            }

            resultItem.athlete.bib = entry.BibNumberForDisplay(true).Number; // document should handle split bibs

            // Membership number and names come from the first competitor only, and both are
            // skipped when the entry has no competitors.
            if (membershipType != null && entry.Entry.Competitors.Length > 0)
            {
                // WE WILL GET THE MEMBERSHIP NUMBER OF THE MAIN COMPETITOR (SINGLE COMPETITOR OR TEAM OWNER)
                resultItem.athlete.membershipNumber = entry.Entry.Competitors[0].GetMembershipNumber(membershipType);
            }

            if (entry.Entry.CombinedEvent.NameStyleType.UseCompetitorNames && entry.Entry.Competitors.Length > 0)
            {
                resultItem.athlete.lastname = entry.Entry.Competitors[0].ForenameSurname.Surname;
                resultItem.athlete.firstname = entry.Entry.Competitors[0].ForenameSurname.Forename;
            }

            if (eventObj.CombinedEvent.ClubType != null)
            {
                resultItem.athlete.club = entry.Entry.Club;
            }

            resultItem.athlete.team = null;
            // Entries with no class get no course or class name.
            if (entry.Class != null)
            {
                resultItem.athlete.course = entry.Class.Course.Name;
                resultItem.athlete._class = entry.Class.Name;
            }

            if (eventObj.CombinedEvent.UseCountry)
            {
                resultItem.athlete.country = entry.Entry.Country;
            }
            resultItem.overall = new Section();
            // Raw allocated start time, passed through the same interval formatter as durations.
            resultItem.overall.scheduledStartTime = ToTimeInterval(entry.AllocatedStartTime);

            // Every item on the course gets one section per cache key, whether or not it has
            // result data, so all stages arrays have the same length.
            resultItem.stages = new Section[courseInformationCache.Keys.Length];

            for (int i = 0; i < courseInformationCache.Keys.Length; i++)
            {
                resultItem.stages[i] = new Section();
                resultItem.stages[i].name = StageTimeKeyToName(courseInformationCache.Keys[i]);
                // Only set excluded to true if there is a void word
                resultItem.stages[i].excluded = !string.IsNullOrEmpty(courseInformationCache.Keys[i].StageVoidWord);
            }

            // Each split at the overall start or finish control sets the overall clock times. A
            // split tagged with a stage name is then checked against that stage's start and finish
            // controls, and only the section named after the stage's Total key is updated.
            if (entry.GotResultData)
            {
                // fill in stage and overall start/finish information
                foreach (StoredSplit split in entry.Result.Splits)
                {
                    if (split.CourseControlNumber != null)
                    {
                        // If several splits match, the last one in the list wins.
                        if (split.CourseControlNumber.Value == CourseControl.StartControlNumber)
                        {
                            resultItem.overall.actualStartTime = ToTimeInterval(split.TimeOfDay);
                        }
                        if (split.CourseControlNumber.Value == CourseControl.FinishControlNumber)
                        {
                            resultItem.overall.actualFinishTime = ToTimeInterval(split.TimeOfDay);
                        }

                        if (!string.IsNullOrEmpty(split.StageName))
                        {
                            // look through to find the total (ie the whole stage)
                            foreach (StageTimeKey key in courseInformationCache.Keys)
                            {
                                // Only Total keys are used here, so sector and cumulative sections
                                // never get start or finish clock times.
                                if (key.StageName == split.StageName && key.KeyType == StageTimeKeyType.Total)
                                {
                                    foreach (Section section in resultItem.stages)
                                    {
                                        if (StageTimeKeyToName(key) == section.name)
                                        {
                                            // test for start control
                                            CourseControl cc = courseInformationCache.StageStartControl(split.StageName);
                                            if (cc != null && split.CourseControlNumber.Value == cc.Number)
                                            {
                                                section.actualStartTime = ToTimeInterval(split.TimeOfDay);
                                            }

                                            // test for finish control
                                            cc = courseInformationCache.StageFinishControl(split.StageName);

                                            if (cc != null && split.CourseControlNumber.Value == cc.Number)
                                            {
                                                section.actualFinishTime = ToTimeInterval(split.TimeOfDay);
                                            }
                                        }
                                    }
                                }


                            }
                        }
                    }

                }
            }

            // The first matching condition wins. For example, an entry that is both
            // non-competitive and manually disqualified gets "NPL", not "DSQ".
            if (!entry.GetCompetitive(CompetitiveFlags.Results))
            {
                resultItem.overall.status = "NPL";
            }
            else if (entry.DisqManual)
            {
                resultItem.overall.status = "DSQ";
            }
            else if (!entry.GotResultData)
            {
                resultItem.overall.status = "DNS";
            }
            else if (!entry.AllReturnedOrLostBroken && !eventObj.FinalForResults)
            {
                resultItem.overall.status = "ACT";
            }
            else if (entry.Result.Disq)
            {
                resultItem.overall.status = "DNF";
            }
            else
            {
                resultItem.overall.status = "OK";
            }
            return resultItem;
        }

        /// <summary>
        /// Writes everything accumulated so far. Call it after the Add methods, since items added
        /// later are not included.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
            EnduroResult result = new EnduroResult();

            // FILL IN CREATION DATE
            result.creationDateTime = ToDateTime(DateTime.Now);

            // The status string follows the event's FinalForResults flag, the same flag that stops
            // "ACT" statuses in CreateResultItem.
            result.resultStatus = eventObj.FinalForResults ? "final" : "provisional";

            // Marking the date as Local makes the zzz specifier in ToDateTime give the local UTC
            // offset.
            DateTime dtEventDate = DateTime.SpecifyKind(eventObj.Date.ToDateTime(), DateTimeKind.Local);
            result.referenceDateTime = ToDateTime(dtEventDate);
                        
            // Number of decimal places of milliseconds in the event's display time format.
            result.timePrecision = TimeFunctions.NumberDecimalPlacesMilliseconds(eventObj.CombinedEvent.TimeFormat(TimeFormatType.Display));
            result.revision = null;


            result.raceInfo = new RaceInfo();
            result.raceInfo.guid = eventObj.CombinedEvent.ID.ToString();
            result.raceInfo.name = eventObj.Name;
            result.raceInfo.location = null;
            result.raceInfo.geo = null;      // n/a
            // Date only, in yyyy-MM-dd form, unlike the timestamp fields above.
            result.raceInfo.startDate = eventObj.Date.ToString("yyyy-MM-dd");
            result.raceInfo.endDate = null;
            result.raceInfo.website = null; // n/a

            result.results = resultItems.ToArray();

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(EnduroResult));
            serializer.WriteObject(stream, result);
        }

        /// <summary>
        /// Local date and time to the second, followed by the UTC offset from zzz, such as +01:00.
        /// </summary>
        private string ToDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        /// <summary>
        /// Gives 0 for a disqualified result even when a position exists, the ordinal when the
        /// position has a result, and null otherwise, including for a null position.
        /// </summary>
        private int? ToPosition(GaldaVio.Base.Position position, bool disq)
        {
            if (disq)
            {
                return 0;
            }

            if (position != null && position.GotResult)
            {
                return position.PositionOrdinal;
            }


            return null;
        }

        /// <summary>
        /// Uses the exact time-behind value, so no rounding setting is applied before formatting.
        /// </summary>
        private string ToTimeInterval(TimeBehind timeBehind)
        {
            if (timeBehind == null)
            {
                return null;
            }

            return ToTimeInterval(timeBehind.Time(TimeBehindSettings.Exact));
        }

        /// <summary>
        /// Formats as sign, days, hours, minutes, seconds and milliseconds, e.g. 1h 2m 3.045s gives
        /// "+00:01:02:03.045" and minus 90s gives "-00:00:01:30.000". Zero counts as positive. Null
        /// input gives null.
        /// </summary>
        private string ToTimeInterval(TimeSpan? time)
        {
            if (!time.HasValue)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder();

            if (time >= TimeSpan.Zero)
            {
                builder.Append("+");
            }
            else
            {
                builder.Append("-");
            }
            // PadLeft only pads, so 100 days or more prints three digits.
            builder.Append(Math.Abs(time.Value.Days).ToString().PadLeft(2, '0'));
            builder.Append(":");

            builder.Append(Math.Abs(time.Value.Hours).ToString().PadLeft(2, '0'));
            builder.Append(":");

            builder.Append(Math.Abs(time.Value.Minutes).ToString().PadLeft(2, '0'));
            builder.Append(":");

            builder.Append(Math.Abs(time.Value.Seconds).ToString().PadLeft(2, '0'));
            builder.Append(".");

            builder.Append(Math.Abs(time.Value.Milliseconds).ToString().PadLeft(3, '0'));

            return builder.ToString();
        }

        /// <summary>
        /// True when the id sets differ in size or any earlier id is missing now. Because
        /// resultIdsThisRun has no duplicates, equal counts plus full containment means the sets
        /// match. Call it after the Add methods.
        /// </summary>
        public bool GotNewResults(Guid[] resultIdsLastRun)
        {
            if (resultIdsLastRun.Length != resultIdsThisRun.Count)
            {
                return true;
            }
            else
            {
                foreach (Guid resultId in resultIdsLastRun)
                {
                    if (!resultIdsThisRun.Contains(resultId))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Copy of the run's ids, suitable for passing back as resultIdsLastRun on the next run.
        /// </summary>
        public Guid[] ResultIDs => resultIdsThisRun.ToArray();


        /// <summary>
        /// Ranks the given entries for one class or for the whole course, then writes overall and
        /// per-stage results into the items made by CreateResultItem. The courseBased flag decides
        /// whether class fields or course fields get filled.
        /// </summary>
        private void SetResultsPositions(ICourseClass courseClass, EntryEvent[] entriesWholeCourseClass, InterimResultSettings interimResultSettings, 
                Dictionary<EntryEvent, ResultItem> entriesToResultItem)
        {
            bool courseBased = courseClass is Course;

            // Only the entries passed in are ranked, and only those that count for results. The
            // callback supplies the stage keys for the interim settings that GetResults resolves.
            EntryEventResults results = EntryEvent.GetResults(courseClass, null, null, null, false, false, false, interimResultSettings,
                        CalcLegPositions.No, false, false, (InterimResultSettings resolvedInterimResultSettings) =>
                        {
                            return StageTimeKey.GetKeysSpecialResultsFormats(courseClass, resolvedInterimResultSettings, true, true);
                        }, false, false, null, false, null, null, CompetitiveFlags.Results, entriesWholeCourseClass);

            foreach (EntryEvent result in results.ReturnValue)
            {
                // The dictionary indexer throws if GetResults returns an entry that
                // AddCourseResults did not register.
                ResultItem resultItem = entriesToResultItem[result];

                FillInOverallResult(result, resultItem, results.InterimResultSettings, courseBased);

                foreach (Section section in resultItem.stages)
                {
                    // Stage sections carry no scheduled start.
                    section.scheduledStartTime = null;

                    // Penalties are found through the section name. Only values of the seconds
                    // type are used, and any other kind is ignored.
                    ManualValue.ManualValueSeconds penalty = result.GetManualValue(ManualValuePrototype.StagePenaltyName(section.name)) as ManualValue.ManualValueSeconds;

                    if (penalty != null)
                    {
                        section.penalty = new Penalty();
                        section.penalty.time = ToTimeInterval(penalty.ValueAsTimeSpan);
                        section.penalty.description = penalty.Description;
                    }


                    // Keys are matched to sections by their name string, and only keys for which
                    // this entry has a position are filled in.
                    foreach (StageTimeKey key in results.StageTimeKeys)
                    {
                        if (StageTimeKeyToName(key) == section.name
                            && result.StageTimes.GetPosition(key) != null)
                        {

                            SectionResult sectionResult = null;
                            switch (key.KeyType)
                            {
                                // Sector and total keys fill the section's own result, while
                                // cumulative keys fill cumulativeResult. Other key types are
                                // skipped because sectionResult stays null.
                                case StageTimeKeyType.Sector:
                                case StageTimeKeyType.Total:
                                {
                                    // The null checks let the class pass and the course pass share
                                    // one SectionResult, each filling its own half.
                                    if (section.result == null)
                                    {
                                        section.result = new SectionResult();
                                    }

                                    sectionResult = section.result;
                                }

                                    break;

                                case StageTimeKeyType.Cumulative:
                                {
                                    if (section.cumulativeResult == null)
                                    {
                                        section.cumulativeResult = new SectionResult();
                                    }

                                    sectionResult = section.cumulativeResult;
                                }

                                    break;

                            }

                            if (sectionResult != null)
                            {
                                FillInSectionResult(sectionResult, courseBased, result.StageTimes.TimeTaken(key),
                                    result.StageTimes.GetPosition(key), result.StageTimes.GetTimeBehind(key),
                                    result.StageTimes.Disq(key));
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Uses the same interim settings that GetResults resolved, so the overall time and
        /// disqualification match the ranking just done.
        /// </summary>
        private void FillInOverallResult(EntryEvent result, ResultItem resultItem, InterimResultSettings irs, bool courseBased)
        {
            StoredResultAt storedResultAt = result.GetResultAt(irs);

            ResultTime resultTime = result.ResultTime(irs, storedResultAt);

            if (resultItem.overall.result == null)
            {
                resultItem.overall.result = new SectionResult();
            }

            // The disqualification flag comes from the result time. When it is set, both the class
            // position and the course position are written as 0.
            FillInSectionResult(resultItem.overall.result, courseBased, resultTime.Time, result.Position, result.TimeBehind, resultTime.Disq);

            // Only a non-zero total penalty is written. The penalty == null check makes the first
            // pass (the class pass) set it and the course pass leave it alone.
            if (storedResultAt.TotalTimePenalty != TimeSpan.Zero && resultItem.overall.penalty == null)
            {
                resultItem.overall.penalty = new Penalty();
                resultItem.overall.penalty.time = ToTimeInterval(storedResultAt.TotalTimePenalty);
            }
        }

        /// <summary>
        /// Overwrites time on each call. Creates the position, behind and sortIndex objects on
        /// first use, and then fills only the class side or only the course side. Each sortIndex is
        /// left untouched when position is null.
        /// </summary>
        private void FillInSectionResult(SectionResult result, bool courseBased, TimeSpan? time, GaldaVio.Base.Position position, TimeBehind timeBehind, bool disq)
        {
            result.time = ToTimeInterval(time);

            if (result.position == null)
            {
                result.position = new Position();
            }

            if (result.behind == null)
            {
                result.behind = new Behind();
            }

            if (result.sortIndex == null)
            {
                result.sortIndex = new SortIndex();
            }

            int? ordinalPosition = ToPosition(position, disq);
            string timeInterval = ToTimeInterval(timeBehind);

            if (courseBased)
            {
                result.position.course = ordinalPosition;
                result.behind.course = timeInterval;

                if (position != null)
                {
                    result.sortIndex.course = position.SortIndex;
                }
            }
            else
            {
                result.position._class = ordinalPosition;
                result.behind._class = timeInterval;

                if (position != null)
                {
                    result.sortIndex._class = position.SortIndex;
                }
            }
        }
    }

}
