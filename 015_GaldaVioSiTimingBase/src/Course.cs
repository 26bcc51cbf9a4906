/*
 * Represents one course of an event as a database row. Static queries load courses by id, by name
 * or by control. Instance fields map columns and XML blobs, and properties derive scoring and
 * display rules from the result method, the complex-scoring flag and the stage flag. Variants load
 * lazily into a private list that grows through AddVariant, and most per-control queries walk
 * every variant, treating the course as uniform only when all variants agree. The save hooks
 * ConvertOldFieldsPreSave, EnforceFieldValues and SaveValidate fill derived values, prune
 * unmatched options and reject invalid rows. The nested RetiredFields class keeps retired columns
 * defined so patches can move their values before dropping them, and it repairs courses after a
 * restore.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.Base.Measurements;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.CourseConfig;
using GaldaVio.SiTimingBase.CourseControlConfig;

namespace GaldaVio.SiTimingBase
{
    public class Course : DataTable<SiTimingDatabase>, ICourseClass, ISortIndex, INamedItem
    {
        /// <summary>
        /// Number of the points set used when no set is named; the fallback PointsSettingsBasic in
        /// PointsSettings also takes this number.
        /// </summary>
        public const int MainPointSetNumber = 0;

        /// <summary>
        /// Keys under which distance and climb sit in the Measurements XML; Distance, Climb and
        /// SetMeasurements must use the same names to find each other's entries.
        /// </summary>
        private const string DistanceMeasurementName = "Distance";
        private const string ClimbMeasurementName = "Climb";

        /// <summary>
        /// Column length for the joined class list written by the UKOLClasses setter, and the
        /// separator placed between names.
        /// </summary>
        private const int UKOLClassesFieldSize = 150;
        private const string UKOLClassesFieldDelimiter = ";";

        public static readonly int[] ControlNumbersForWorkflowCheck = new int[] { CourseControl.StartControlNumber, CourseControl.FinishControlNumber };

        /// <summary>
        /// Loads the row with the given id; the delegate builds each row object bound to eventObj
        /// so the result knows its parent event.
        /// </summary>
        public static Course GetById(Event eventObj, Guid id)
        {
            return GetRowById(eventObj.Database, id, delegate { return new Course(eventObj); }, null);
        }

        /// <summary>
        /// Matches the name exactly within the given event; zero matches and more than one match
        /// both give null, so callers cannot tell the two apart.
        /// </summary>
        public static Course GetByName(Event eventObj, string name)
        {
            SqlBuilder sql = new SqlBuilder();
            Course selectHelper = new Course(eventObj);
            sql.AddSimpleSelect(selectHelper);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(selectHelper.eventId, eventObj.ID);
            sql.Append(" AND ");
            sql.AddWhereEquals(selectHelper.name, name);

            Course[] results = GetDataSet<Course>(eventObj.Database, sql, delegate { return new Course(eventObj); });

            if (results.Length == 1)
                return results[0];
            else
                return null;
        }

        /// <summary>
        /// Normalises a name for loose matching: it trims whitespace, lower-cases, then strips
        /// every leading '0'. Example: " 007B " becomes "7b", and "000" becomes an empty string.
        /// </summary>
        private static string TrimLeadingZeros(string input)
        {
            string trimmed = input.Trim().ToLower();
            while (trimmed.StartsWith("0")) trimmed = trimmed.Substring(1);
            return trimmed;
        }

        /// <summary>
        /// Compares normalised names in memory rather than in SQL, so every course of the event is
        /// loaded and the first match in GetCoursesForEvent's sort order wins. Example: a search
        /// for "7" finds a course named "07".
        /// </summary>
        public static Course GetByNameAllowLeadingZeros(Event eventObj, string name)
        {
            string trimmedName = TrimLeadingZeros(name);

            foreach (Course course in GetCoursesForEvent(eventObj))
            {
                if (TrimLeadingZeros(course.Name) == trimmedName)
                    return course;
            }

            return null;
        }

        /// <summary>
        /// Counts the event's courses in SQL without loading any rows.
        /// </summary>
        public static int CourseCount(Event eventObj)
        {
            SqlBuilder sql = new SqlBuilder();
            Course selectHelper = new Course(eventObj);
            sql.AddCount(selectHelper);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(selectHelper.eventId, eventObj.ID);
            return CountQuery(eventObj.Database, sql);
        }

        /// <summary>
        /// Cached result of ClassCount, filled on first read and kept for the life of this object,
        /// so later class changes are not reflected.
        /// </summary>
        private int? classCount = null;

        /// <summary>
        /// Loads all courses of the event and sorts them with CourseClassSortHelper.CompareCourses;
        /// GetByNameAllowLeadingZeros and GetCombinedEventCourseNumbers follow this order.
        /// </summary>
        public static Course[] GetCoursesForEvent(Event eventObj)
        {
            SqlBuilder sql = new SqlBuilder();
            Course selectHelper = new Course(eventObj);
            sql.AddSimpleSelect(selectHelper);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(selectHelper.eventId, eventObj.ID);
            Course[] courses = GetDataSet<Course>(eventObj.Database, sql, delegate { return new Course(eventObj); });
            Array.Sort(courses, CourseClassSortHelper.CompareCourses);
            return courses;
        }

        /// <summary>
        /// Finds courses that use the control by joining Course to its variants and their controls,
        /// filtering on both the event and the control master id. The prototype helpers only supply
        /// table names, join conditions and column names for the SQL.
        /// </summary>
        public static Course[] GetCoursesWithControl(ControlMaster controlMaster)
        {
            SqlBuilder sql = new SqlBuilder();
            Course courseHelper = new Course(controlMaster.Event);
            CourseVariant.CourseVariantPrototype variantHelper = new CourseVariant.CourseVariantPrototype(courseHelper);
            CourseControl.CourseControlPrototype controlHelper = new CourseControl.CourseControlPrototype(variantHelper.Prototype);

            sql.AddSimpleSelect(courseHelper);
            // Variant rows join on their course id, and control rows join on their variant id, so
            // each course row is reached through its controls.
            sql.Append(" INNER JOIN " + variantHelper.Prototype.TableName + " ON " + variantHelper.CourseId.SqlJoinOn);
            sql.Append(" INNER JOIN " + controlHelper.Prototype.TableName + " ON " + controlHelper.CourseVariantId.SqlJoinOn);

            sql.Append(" WHERE ");
            sql.AddWhereEquals(courseHelper.eventId, controlMaster.Event.ID);
            sql.Append(" AND ");
            sql.AddWhereEquals(controlHelper.ControlMasterId, controlMaster.ID);

            return GetDataSet<Course>(controlMaster.Database, sql, delegate { return new Course(controlMaster.Event); });
        }

        /// <summary>
        /// Builds a table with a leading course column plus one column per event of the combined
        /// event. For each course of eventObj, each event column holds the total entries, summed
        /// over all classes, of that event's course with the same name. The cell is left unset when
        /// that event has no such course. Example: with two events, a course "Blue" whose classes
        /// in the second event hold 12 and 8 entries gives "20" in that column.
        /// </summary>
        public static CSV GetCombinedEventCourseNumbers(Event eventObj)
        {
            CSV ret = new CSV(eventObj.CombinedEvent.Events.Length + 1);
            string[] templateCourse = ret.CreateLineTemplate();
            templateCourse[0] = "Course";
            for (int i = 0; i < eventObj.CombinedEvent.Events.Length; i++)
                templateCourse[i + 1] = eventObj.CombinedEvent.Events[i].Name;
            ret.Titles = templateCourse;

            foreach (Course course in GetCoursesForEvent(eventObj))
            {
                string[] line = ret.CreateLineTemplate();
                line[0] = course.Name;

                for (int i = 0; i < eventObj.CombinedEvent.Events.Length; i++)
                {
                    // GetByName runs one query per course and event and matches names exactly, not
                    // with the leading-zero rule.
                    Course correspondingCourse = GetByName(eventObj.CombinedEvent.Events[i], course.Name);

                    if (correspondingCourse != null)
                    {
                        int total = 0;

                        foreach (Class classObj in Class.GetClassesForCourse(correspondingCourse))
                            total += EntryEvent.EntryCount(eventObj.CombinedEvent.Events[i], classObj, ResultLevel.NoData);

                        line[i + 1] = total.ToString();
                    }
                }

                ret.AddLine(line);
            }

            return ret;
        }

        /// <summary>
        /// True for control numbers above the start number up to and including the finish number,
        /// so splits leave out the start and keep the finish.
        /// </summary>
        public static bool SplitsReportingIncludeControlNumber(int number)
        {
            return number > CourseControl.StartControlNumber && number <= CourseControl.FinishControlNumber;
        }

        /// <summary>
        /// Defines each column as a field object on this row. PatchNumberCreated and SetOldName tie
        /// a field to the patch numbers that GetPatches uses to create or rename its column.
        /// </summary>
        public Course(Event eventObj)
            : base(eventObj.Database, "Course", true)
        {
            this.eventObj = eventObj;

            // Builds the holder for retired columns, which registers them against this row as
            // well.
            retiredFields = new RetiredFields(this);

            eventId = new DataFieldGuid(this, "EventID", eventObj);
            eventId.SetOldName("StageID", 159);
            // Presets the owning event, so new rows and the select helpers built in the static
            // queries carry it.
            eventId.Value = eventObj.ID;

            name = new DataFieldString(this, "Name", 30, false);
            resultMethod = new DataFieldInt(this, "ResultMethod", null, false);
            measurements = new DataFieldXml<GaldaVio.Base.Measurements.Measurements>(this, "Measurements", "Measurements.xsd");
            complexScoringConfig = new DataFieldXml<GaldaVio.SiTimingBase.ComplexScoringConfig.CourseSettings>(
                this, "ComplexScoringConfig", "ComplexScoringConfig.xsd", ComplexScoringConfigPreDeserialise);
            complexScoringConfig.SetOldName("TRSConfig", 235);

            complexScoring = new DataFieldBoolean(this, "ComplexScoring", null, false);
            complexScoring.SetOldName("TRS", 236);

            useStages = new DataFieldBoolean(this, "UseStages", false, false);

            colourCourseTypeOverride = new DataFieldIntNullable(this, "ColourCourseTypeOverride", false);
            colourCourseTypeOverride.PatchNumberCreated = 247;

            sortIndex = new DataFieldInt(this, "SortIndex", 0, false);
            sortIndex.PatchNumberCreated = 251;

            ukolClasses = new DataFieldStringNullable(this, "UKOLClasses", UKOLClassesFieldSize, false);
            ukolClasses.PatchNumberCreated = 274;

            courseConfig = new DataFieldXml<CourseConfig.CourseConfig>(this, "CourseConfig", "CourseConfig.xsd");
            courseConfig.PatchNumberCreated = 400;

            // Index 1 covers the event and name pair, the same pair the duplicate-name check in
            // SaveValidate looks up.
            index1 = new DataIndex(this, 1, true, eventId, name);
        }

        /// <summary>
        /// Rewrites raw complex-scoring XML text before it is deserialised, replacing Stage-based
        /// element and attribute names with the names beside them. Attribute patterns end with ="
        /// and the Fail patterns start with &lt; or &lt;/, so those match only in that position.
        /// The other patterns match anywhere in the text. Null or empty text is returned unchanged.
        /// </summary>
        private string ComplexScoringConfigPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw))
            {
                if (configRaw.Contains("StageLengthSettings"))
                    configRaw = configRaw.Replace("StageLengthSettings", "CourseTimeLimitSettings");

                if (configRaw.Contains("StageLength=\""))
                    configRaw = configRaw.Replace("StageLength=\"", "TimeLimit=\"");

                if (configRaw.Contains("RalriTroStageSettings"))
                    configRaw = configRaw.Replace("RalriTroStageSettings", "RalriTroSettings");

                if (configRaw.Contains("StageMode=\""))
                    configRaw = configRaw.Replace("StageMode=\"", "Mode=\"");

                if (configRaw.Contains("StageClose=\""))
                    configRaw = configRaw.Replace("StageClose=\"", "Close=\"");

                if (configRaw.Contains("StageMax=\""))
                    configRaw = configRaw.Replace("StageMax=\"", "Max=\"");

                if (configRaw.Contains("StageTimeCap=\""))
                    configRaw = configRaw.Replace("StageTimeCap=\"", "ResultTimeCap=\"");

                if (configRaw.Contains("StageTimeBonusPenalty"))
                    configRaw = configRaw.Replace("StageTimeBonusPenalty", "ResultTimeBonusPenalty");

                if (configRaw.Contains("<FailStage"))
                    configRaw = configRaw.Replace("<FailStage", "<Fail");

                if (configRaw.Contains("</FailStage"))
                    configRaw = configRaw.Replace("</FailStage", "</Fail");

                // Each summary mode becomes a space-separated list of time parts. Only the prefix
                // of the value is replaced, so the closing quote stays. Example:
                // StageSummaryMode="Full" becomes TimeSummaryMode="FinishTime BonusTime
                // PenaltyTime ResultTime", and "None" becomes an empty list.
                if (configRaw.Contains("StageSummaryMode=\""))
                {
                    configRaw = configRaw.Replace("StageSummaryMode=\"None", "TimeSummaryMode=\"");
                    configRaw = configRaw.Replace("StageSummaryMode=\"Full", "TimeSummaryMode=\"FinishTime BonusTime PenaltyTime ResultTime");
                    configRaw = configRaw.Replace("StageSummaryMode=\"FinishOnly", "TimeSummaryMode=\"FinishTime");
                    configRaw = configRaw.Replace("StageSummaryMode=\"NoBonus", "TimeSummaryMode=\"FinishTime PenaltyTime ResultTime");
                    configRaw = configRaw.Replace("StageSummaryMode=\"NoPenalty", "TimeSummaryMode=\"FinishTime BonusTime ResultTime");
                    configRaw = configRaw.Replace("StageSummaryMode=\"PenaltyOnly", "TimeSummaryMode=\"PenaltyTime");
                    configRaw = configRaw.Replace("StageSummaryMode=\"StageTimeOnly", "TimeSummaryMode=\"ResultTime");
                }
            }

            return configRaw;
        }

        #region Fields

        #region RetiredFields
        /// <summary>
        /// Holder for columns marked retired. They stay defined so the patches can drop them and so
        /// their stored values can be moved into CourseConfig or onto variants.
        /// </summary>
        private RetiredFields retiredFields;
        private sealed class RetiredFields
        {
            private Course course;

            private DataFieldText courseCheckingConfig;

            private DataFieldInt stageOptions;
            private DataFieldInt pointsDrawResolution;

            public RetiredFields(Course course)
            {
                this.course = course;

                courseCheckingConfig = new DataFieldText(this.course, "CourseCheckingConfig");
                courseCheckingConfig.PatchNumberRetired = 269;

                stageOptions = new DataFieldInt(this.course, "StageOptions", null, false);
                stageOptions.PatchNumberRetired = 402;

                pointsDrawResolution = new DataFieldInt(this.course, "PointsDrawResolution", null, false);
                pointsDrawResolution.PatchNumberRetired = 403;
            }

            /// <summary>
            /// Copies the retired stage and points values into CourseConfig, but only once the
            /// database has reached patch 400, where that column is created. Values are copied only
            /// when the retired field was read and the course currently uses stages or points.
            /// </summary>
            public void ConvertOldFieldsPreSave()
            {
                if (course.Database.DatabasePatchNumber >= 400)
                {
                    if (stageOptions.IsInitialised && course.UseStages)
                    {
                        // Bit-style mapping of the retired value: 1 turns on reverse-order draw
                        // resolution, 2 turns on journey time, and 3 turns on both.
                        course.StageOptions.ResolveDrawsStagesReverseOrder = stageOptions.Value == 1 || stageOptions.Value == 3;
                        course.StageOptions.ShowJourneyTime = stageOptions.Value == 2 || stageOptions.Value == 3;
                    }

                    if (pointsDrawResolution.IsInitialised && course.ResultMethod == ResultMethod.Points)
                    {
                        // The stored int is cast straight to the enum, so the retired numbers must
                        // line up with PointsDrawResolution's values.
                        course.PointsOptions.DrawResolution = (PointsDrawResolution) pointsDrawResolution.Value;
                    }
                }
            }

            /// <summary>
            /// Repairs a restored course in up to three separate transactions. A course using
            /// TimeCheckpointPointsFromTime becomes a staged time course. A course with no variants
            /// gets one empty-named variant. A non-empty retired course-checking config is copied
            /// onto every variant.
            /// </summary>
            public void AfterRestoredCollectionsRestore(Database.TransactionFailDelegate transactionFail)
            {
                if (course.resultMethod.Value == (int) ResultMethod.TimeCheckpointPointsFromTime)
                {
                    course.Database.RunTransaction(delegate(DataTransaction transaction)
                    {
                        // Sets Time, with complex scoring off and stages on; the loop below then
                        // marks the stage boundaries on the controls.
                        course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Time, false, true);
                        int stageNameCount = 0;

                        foreach (CourseVariant variant in course.Variants)
                        {
                            CourseControl[] controls = variant.Controls;

                            for (int i = 0; i < controls.Length; i++)
                            {
                                // A control that is both Optional and Segment ends a stage. It
                                // takes the control master's short description as its stage name,
                                // or a generated Autostage1, Autostage2 and so on, numbered across
                                // all variants of the course.
                                if ((controls[i].ControlType & ControlType.Optional) > 0 && (controls[i].ControlType & ControlType.Segment) > 0)
                                {
                                    string stageName = controls[i].ControlMaster.ShortDescription;

                                    if (string.IsNullOrEmpty(stageName))
                                    {
                                        stageNameCount++;
                                        stageName = "Autostage" + stageNameCount.ToString();
                                    }

                                    controls[i].StageName = stageName;
                                    // Both flags were checked above, so XOR here always clears
                                    // Segment and keeps the other flags.
                                    controls[i].ControlType = controls[i].ControlType ^ ControlType.Segment;

                                    // The control just before the stage finish joins the same
                                    // stage. Unless it is already FreeOrder, its flags are
                                    // replaced outright with Optional and FreeOrder.
                                    if (i > 0)
                                    {
                                        controls[i - 1].StageName = stageName;

                                        if ((controls[i - 1].ControlType & ControlType.FreeOrder) == 0)
                                        {
                                            controls[i - 1].ControlType = ControlType.Optional | ControlType.FreeOrder;
                                        }
                                    }
                                }
                            }
                        }

                        // Writes the course, its variants and their controls in the same
                        // transaction as the control changes.
                        course.SaveAndVariants(transaction);

                        // Switches the event's naming model from long-and-short descriptions to
                        // description-only, inside the same transaction.
                        if (course.Event.ControlNamingModel.ControlNamingModelValue == ControlNamingModel.ControlNamingModelEnum.LongAndShortDescriptions)
                        {
                            course.Event.ControlNamingModel = ControlNamingModel.GetControlNamingModel(ControlNamingModel.ControlNamingModelEnum.DescriptionOnly);
                            course.Event.Save(transaction, false, false);
                        }
                    }, null, transactionFail);
                }

                // This step comes before the config copy below, so a variant created here can
                // receive the config too.
                if (course.Variants.Length == 0)
                {
                    course.Database.RunTransaction(delegate(DataTransaction transaction)
                    {
                        // An empty VariantName gives the single default variant.
                        new CourseVariant(course, false) { VariantName = string.Empty }.Save(transaction, false, false);
                    }, null, transactionFail);
                }

                // Every variant receives the same raw text.
                if (!string.IsNullOrEmpty(courseCheckingConfig.Value))
                {
                    course.Database.RunTransaction(delegate(DataTransaction transaction)
                    {
                        foreach (CourseVariant variant in course.Variants)
                        {
                            variant.CourseVariantConfigRaw = courseCheckingConfig.Value;
                            variant.Save(transaction, false, false);
                        }
                    }, null, transactionFail);
                }
            }

            /// <summary>
            /// Patch 401 resaves every course after CourseConfig exists at 400 and before the stage
            /// and points columns are dropped at 402 and 403. This order gives
            /// ConvertOldFieldsPreSave a chance to move the old values before they go.
            /// </summary>
            public Database.Patch[] GetPatches()
            {
                return new List<Database.Patch> {
                    course.CreatePatch(269, courseCheckingConfig.DropField), 
                    course.CreatePatch(401, ResaveAll), 
                    course.CreatePatch(402, stageOptions.DropField), 
                    course.CreatePatch(403, pointsDrawResolution.DropField)
                }.ToArray();
            }

            /// <summary>
            /// Saves every course of every event in every combined event, not only the course this
            /// holder belongs to.
            /// </summary>
            private void ResaveAll(DataTransaction transaction)
            {
                foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(course.Database))
                {
                    foreach (Event eventObj in combinedEvent.Events)
                    {
                        foreach (Course otherCourse in Course.GetCoursesForEvent(eventObj))
                        {
                            otherCourse.Save(transaction, false, false);
                        }
                    }
                }
            }
        }
        #endregion

        private DataFieldGuid eventId;
        private DataFieldString name;
        private DataFieldInt resultMethod;
        private DataFieldXml<GaldaVio.Base.Measurements.Measurements> measurements;
        /// <summary>
        /// Stored as XML; its raw text passes through ComplexScoringConfigPreDeserialise before
        /// parsing.
        /// </summary>
        private DataFieldXml<GaldaVio.SiTimingBase.ComplexScoringConfig.CourseSettings> complexScoringConfig;
        private DataFieldBoolean complexScoring;
        private DataFieldBoolean useStages;
        private DataFieldIntNullable colourCourseTypeOverride;
        private DataFieldInt sortIndex;
        private DataFieldStringNullable ukolClasses;
        /// <summary>
        /// Holds the time, points and stage options; EnforceFieldValues keeps only the block
        /// matching the result method and the stage flag.
        /// </summary>
        private DataFieldXml<GaldaVio.SiTimingBase.CourseConfig.CourseConfig> courseConfig;

        private DataIndex index1;

        #endregion
        #region Properties

        /// <summary>
        /// Parent event, set in the constructor and returned by both ParentObject and Event.
        /// </summary>
        private Event eventObj;

        /// <summary>
        /// Child collections for backup and restore. Each entry pairs a factory for a blank child,
        /// the current children and a lookup by id. The course-control entry lists no current items
        /// and finds nothing by id, and its factory is
        /// CourseControl.CreateWithCourseForRestoreOldBackup.
        /// </summary>
        public override DataCollection[] Collections
        {
            get
            {
                return new DataCollection[]
                {
                    new DataCollection(delegate { return new CourseVariant(this, true); }, 
                        () => Variants, delegate(Guid id)
                        { foreach (CourseVariant variant in Variants) if (variant.ID == id) return variant; return null; }),
                    new DataCollection(delegate { return CourseControl.CreateWithCourseForRestoreOldBackup(this); }, () => new DataTable[0], delegate(Guid id) { return null; }),
                    new DataCollection(delegate { return new AwardLevel(this); }, () => AwardLevel.GetAwardLevelsForCourse(this),
                        delegate(Guid id) { return AwardLevel.GetById(this, id); })
                };
            }
        }

        /// <summary>
        /// Runs the base restore steps first, then the retired-field repairs, which read the
        /// restored variants.
        /// </summary>
        protected override void AfterRestoredCollectionsRestore(Database.TransactionFailDelegate transactionFail, string action)
        {
            base.AfterRestoredCollectionsRestore(transactionFail, action);

            retiredFields.AfterRestoredCollectionsRestore(transactionFail);
        }

        protected override DataTable ParentObject
        {
            get { return eventObj; }
        }

        public Event Event
        {
            get { return eventObj; }
        }

        public override string RecordRepresentation
        {
            get { return Name; }
        }

        #region Public members implementing ICourseClass

        /// <summary>
        /// In the ICourseClass view, a course serves as its own course details.
        /// </summary>
        public Course CourseDetails
        {
            get { return this; }
        }

        /// <summary>
        /// An entry belongs to this course through its class, so entries without a class never
        /// match.
        /// </summary>
        public bool MatchesEntry(EntryEvent entry)
        {
            return entry.Class != null && entry.Class.Course == this;
        }

        public EntryEvent[] GetEntries(Dictionary<Guid, StoredResultCacheItem> storedResultCache = null)
        {
            return EntryEvent.GetEntriesByCourse(this, storedResultCache);
        }

        /// <summary>
        /// Gathers distinct categories over all classes on this course, in first-seen order.
        /// </summary>
        public string[] GetCategories()
        {
            List<string> categories = new List<string>();

            foreach (Class classObj in Class.GetClassesForCourse(this))
            {
                foreach (string category in EntryEvent.GetCategories(classObj))
                {
                    if (!categories.Contains(category))
                        categories.Add(category);
                }
            }

            return categories.ToArray();
        }

        #endregion

        public string Name
        {
            get { return name.Value; }
            set { name.Value = value; }
        }

        public ResultMethod ResultMethod
        {
            get { return (ResultMethod) resultMethod.Value; }
        }

        public bool ComplexScoring
        {
            get { return complexScoring.Value; }
        }

        /// <summary>
        /// Applies only when complex scoring is on. The config's override wins when set; otherwise
        /// the event's LazyPunching flag decides. Example: an override of null and LazyPunching
        /// true give true.
        /// </summary>
        public bool TeamResultSheetApplies
        {
            get
            {
                return ComplexScoring &&
                    (ComplexScoringConfig.TeamResultSheetAppliesOverride ?? Event.LazyPunching);
            }
        }

        public bool UseStages
        {
            get { return useStages.Value; }
        }

        /// <summary>
        /// The getter builds a new object on each call, so changing the returned object stores
        /// nothing. To change the three fields together, assign a whole ResultMethodExtraOptions.
        /// </summary>
        public ResultMethodExtraOptions ResultMethodExtraOptions
        {
            get { return new ResultMethodExtraOptions(ResultMethod, ComplexScoring, UseStages); }
            set
            {
                resultMethod.Value = (int) value.Method;
                complexScoring.Value = value.ComplexScoring;
                useStages.Value = value.UseStages;
            }
        }

        /// <summary>
        /// Joins labels of the active options with commas. Example: a staged course with both
        /// options set gives "Resolve Draws Stages Reverse Order, Show Journey Time". Other result
        /// methods give an empty string.
        /// </summary>
        public string OptionsSummary
        {
            get
            {
                List<string> items = new List<string>();

                if (UseStages)
                {
                    if (StageOptions.ResolveDrawsStagesReverseOrder)
                        items.Add("Resolve Draws Stages Reverse Order");

                    if (StageOptions.ShowJourneyTime)
                        items.Add("Show Journey Time");
                }
                else
                {
                    switch (ResultMethod)
                    {
                        case ResultMethod.Time:
                            if (TimeOptions.SortDNFByControlReached)
                                items.Add("Sort DNF By Control Reached");
                            break;

                        case ResultMethod.Points:
                            items.Add("Draw Resolution: " + CommonFunctions.FormatEnumName(PointsOptions.DrawResolution.ToString()));
                            break;
                    }
                }

                return string.Join(", ", items.ToArray());
            }
        }

        /// <summary>
        /// Null unless the course is timed without stages. Otherwise it creates CourseConfig and
        /// TimeOptions on the stored value when absent, so reading this property can change the
        /// field, and the object returned is the stored one.
        /// </summary>
        public TimeOptions TimeOptions
        {
            get
            {
                if (ResultMethod != ResultMethod.Time || UseStages)
                    return null;

                if (courseConfig.Value == null)
                    courseConfig.Value = new CourseConfig.CourseConfig();

                if (courseConfig.Value.TimeOptions == null)
                    courseConfig.Value.TimeOptions = new TimeOptions();

                return courseConfig.Value.TimeOptions;
            }
        }

        /// <summary>
        /// Null unless the result method is Points. The stage flag is not checked here, though
        /// EnforceFieldValues clears PointsOptions for staged courses. Absent objects are created
        /// on the stored value, as in TimeOptions.
        /// </summary>
        public PointsOptions PointsOptions
        {
            get
            {
                if (ResultMethod != ResultMethod.Points)
                    return null;

                if (courseConfig.Value == null)
                    courseConfig.Value = new CourseConfig.CourseConfig();

                if (courseConfig.Value.PointsOptions == null)
                    courseConfig.Value.PointsOptions = new PointsOptions();

                return courseConfig.Value.PointsOptions;
            }
        }

        /// <summary>
        /// Null without stages; otherwise returns the stored StageOptions, creating it and
        /// CourseConfig when absent.
        /// </summary>
        public StageOptions StageOptions
        {
            get
            {
                if (!UseStages)
                    return null;

                if (courseConfig.Value == null)
                    courseConfig.Value = new CourseConfig.CourseConfig();

                if (courseConfig.Value.StageOptions == null)
                    courseConfig.Value.StageOptions = new StageOptions();

                return courseConfig.Value.StageOptions;
            }
        }

        /// <summary>
        /// Stored as a nullable int column; null means no override.
        /// </summary>
        public ColourCalcHelper.CourseClassType? ColourCourseClassTypeOverride
        {
            get { return colourCourseTypeOverride.Value == null ? null : (ColourCalcHelper.CourseClassType?) colourCourseTypeOverride.Value.Value; }
            set
            {
                if (value.HasValue)
                    colourCourseTypeOverride.Value = (int) value.Value;
                else
                    colourCourseTypeOverride.Value = null;
            }
        }

        public int SortIndex
        {
            get { return sortIndex.Value; }
            set { sortIndex.Value = value; }
        }

        /// <summary>
        /// Write-only: joins the names with ';' into a single column of at most 150 characters.
        /// </summary>
        public string[] UKOLClasses
		{
			set { ukolClasses.Value = string.Join(UKOLClassesFieldDelimiter, value); }
		}

		/// <summary>
		/// Tests the joined text as a substring search; a null or empty column gives false.
		/// </summary>
		public bool ContainsUKOLClass(string className)
		{
			return !string.IsNullOrEmpty(ukolClasses.Value) && ukolClasses.Value.Contains(className);
		}

        /// <summary>
        /// Timed courses allow ticking only without lap controls, points courses always allow it,
        /// and other methods never do.
        /// </summary>
        public bool CanDoCommentaryTicking
        {
            get
            {
                switch (ResultMethod)
                {
                    case ResultMethod.Time:
                        return !GotLapControls;

                    case ResultMethod.Points:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Looks up the entry named by DistanceMeasurementName in the stored XML through
        /// MeasurementsHelper.
        /// </summary>
        public Measurement Distance
        {
            get { return MeasurementsHelper.GetMeasurement(DistanceMeasurementName, measurements.Value); }
        }

        public Measurement Climb
        {
            get { return MeasurementsHelper.GetMeasurement(ClimbMeasurementName, measurements.Value); }
        }

        /// <summary>
        /// Replaces the whole measurement list with just distance and climb. A null argument leaves
        /// that measurement out, and any other stored measurements are dropped.
        /// </summary>
        public void SetMeasurements(Measurement distanceMeasurement, Measurement climbMeasurement)
        {
            if (measurements.Value == null)
                measurements.Value = new Measurements();

            List<MeasurementName> measurementNames = new List<MeasurementName>();

            if (distanceMeasurement != null)
                measurementNames.Add(MeasurementsHelper.CreateMeasurementName(DistanceMeasurementName, distanceMeasurement));

            if (climbMeasurement != null)
                measurementNames.Add(MeasurementsHelper.CreateMeasurementName(ClimbMeasurementName, climbMeasurement));

            measurements.Value.MeasurementName = measurementNames.ToArray();
        }

        public string ComplexScoringConfigRaw
        {
            get { return complexScoringConfig.RawValue; }
            set { complexScoringConfig.RawValue = value; }
        }

        /// <summary>
        /// Returns the stored settings. When none are stored and complex scoring is on, it returns
        /// a fresh default marked CreatedByDefault, with TimeSettings and, for points courses, one
        /// PointsSettings. That default is not written back, so edits to it are lost unless
        /// assigned through the setter. Returns null when nothing is stored and complex scoring is
        /// off.
        /// </summary>
        public CourseSettings ComplexScoringConfig
        {
            get
            {
                CourseSettings courseSettings = complexScoringConfig.Value;

                if (courseSettings == null && ComplexScoring)
                {
                    courseSettings = new CourseSettings();
                    courseSettings.CreatedByDefault = new CreatedByDefault();
                    courseSettings.TimeSettings = new TimeSettings();

                    if (ResultMethod == ResultMethod.Points)
                        courseSettings.PointsSettings = new PointsSettings[] { new PointsSettings() };
                }

                return courseSettings;
            }
            set { complexScoringConfig.Value = value; }
        }

        public string[] ComplexScoringConfigErrors
        {
            get { return complexScoringConfig.DeserialiseErrors; }
        }

        /// <summary>
        /// Returns null when the result has no complex-scoring columns. For each configured
        /// publishing group, it takes the result's columns whose export types include type, in
        /// config order, and skips all-blank ones flagged DropIfAllBlank. Groups left empty are
        /// omitted, and a configured title absent from the result throws InvalidOperationException.
        /// </summary>
        public ExportColumnForPublishing[] GetComplexScoringResultExportColumnsForPublishing(ExportTypes type, EntryEvent result)
        {
            if (result.GetComplexScoringResultExportColumns() == null)
                return null;

            List<ExportColumnForPublishing> exportColumnsForPublishing = new List<ExportColumnForPublishing>();

            if (ComplexScoringConfig.ExportColumnForPublishing != null)
            {
                foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.ExportColumnForPublishing exportColumnConfig in ComplexScoringConfig.ExportColumnForPublishing)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>();

                    foreach (ExportColumnForPublishingExportColumn exportColumnToUse in exportColumnConfig.ExportColumn)
                    {
                        if (ExportColumnForPublishing.IncludeColumnExportType(exportColumnToUse, type))
                        {
                            ExportColumn resultExportColumn = result.GetComplexScoringResultExportColumn(exportColumnToUse.Title);

                            if (resultExportColumn == null)
                                throw new InvalidOperationException("Cannot find column " + exportColumnToUse.Title);

                            if (!exportColumnToUse.DropIfAllBlank || !resultExportColumn.AreAllBlank)
                                exportColumns.Add(resultExportColumn);
                        }
                    }

                    if (exportColumns.Count > 0)
                        exportColumnsForPublishing.Add(new ExportColumnForPublishing(exportColumnConfig, exportColumns.ToArray()));
                }
            }

            return exportColumnsForPublishing.ToArray();
        }

        /// <summary>
        /// Fallback settings for a set number with no configuration: no currency, no number format,
        /// and the highest points win.
        /// </summary>
        private class PointsSettingsBasic : IPointsSettings
        {
            public PointsSettingsBasic(int pointsSetNumber)
            {
                PointsSetNumber = pointsSetNumber;
            }

            public int PointsSetNumber { get; private set; }

            public string Currency
            {
                get { return null; }
            }

            public string MoneyFormat
            {
                get { return null; }
            }

            public bool LowestWins
            {
                get { return false; }
            }
        }

        /// <summary>
        /// Returns the configured sets when complex scoring provides them; otherwise a single basic
        /// set numbered MainPointSetNumber.
        /// </summary>
        public IPointsSettings[] PointsSettings
        {
            get
            {
                if (ComplexScoring && ComplexScoringConfig.PointsSettings != null)
                    return ComplexScoringConfig.PointsSettings;
                else
                    return new IPointsSettings[] { new PointsSettingsBasic(MainPointSetNumber) };
            }
        }

        /// <summary>
        /// Looks the number up in PointsSettings. An unknown number yields basic settings carrying
        /// that number, so the result is never null.
        /// </summary>
        public IPointsSettings GetPointsSettings(int pointsSetNumber)
        {
            foreach (IPointsSettings pointsSettings in PointsSettings)
            {
                if (pointsSettings.PointsSetNumber == pointsSetNumber)
                    return pointsSettings;
            }

            return new PointsSettingsBasic(pointsSetNumber);
        }

        public string FormatPoints(decimal points, bool addCurrencyIfApplicable = true)
        {
            return FormatPoints(points, addCurrencyIfApplicable, GetPointsSettings(MainPointSetNumber));
        }

        public string FormatPoints(decimal points, bool addCurrencyIfApplicable, int pointsSetNumber)
        {
            return FormatPoints(points, addCurrencyIfApplicable, GetPointsSettings(pointsSetNumber));
        }

        /// <summary>
        /// Adds the currency prefix only when asked and set, then applies MoneyFormat if there is
        /// one. Example: currency "$" and format "0.00" turn 12.5 into "$12.50". With neither set,
        /// the decimal's own ToString is used.
        /// </summary>
        public string FormatPoints(decimal points, bool addCurrencyIfApplicable, IPointsSettings pointsSettings)
        {
            string prefix = "";

            if (addCurrencyIfApplicable && !string.IsNullOrEmpty(pointsSettings.Currency))
                prefix += pointsSettings.Currency;

            if (!string.IsNullOrEmpty(pointsSettings.MoneyFormat))
                return prefix + points.ToString(pointsSettings.MoneyFormat);
            else
                return prefix + points.ToString();
        }

        /// <summary>
        /// Unknown set numbers fall back to basic settings, which report false.
        /// </summary>
        public bool LowestPointsWins(int pointsSetNumber = MainPointSetNumber)
        {
            return GetPointsSettings(pointsSetNumber).LowestWins;
        }

        public string FormatLaps(decimal lapsScore)
        {
            return lapsScore.ToString();
        }

        /// <summary>
        /// Variants need the event to allow them and a plain course: no complex scoring, no laps or
        /// points method, no lap controls and no stages. SaveValidate enforces this once more than
        /// one variant exists.
        /// </summary>
        public bool VariantsAllowed
        {
            get { return Event.VariantsAllowed && !ComplexScoring && ResultMethod != ResultMethod.Laps && ResultMethod != ResultMethod.Points && !GotLapControls && !UseStages; }
        }

        /// <summary>
        /// Null until first use, when LazyLoadVariants creates it; the list is private and grows
        /// only through AddVariant.
        /// </summary>
        private List<CourseVariant> variants;
        /// <summary>
        /// Sets the list before calling the loader, so any AddVariant or RemoveVariant reached
        /// during the load sees a list and does not start another load.
        /// </summary>
        private void LazyLoadVariants()
        {
            if (variants == null)
            {
                variants = new List<CourseVariant>();
                CourseVariant.GetVariantsForCourse(this);
            }
        }

        internal void AddVariant(CourseVariant variant)
        {
            LazyLoadVariants();
            variants.Add(variant);
        }

        internal void RemoveVariant(CourseVariant variant)
        {
            LazyLoadVariants();
            variants.Remove(variant);
        }

        /// <summary>
        /// Deletes each variant's controls before the variant itself, within the caller's
        /// transaction; the course row is left alone.
        /// </summary>
        public void DeleteAllVariants(DataTransaction transaction)
        {
            foreach (CourseVariant variant in Variants)
            {
                foreach (CourseControl control in variant.Controls)
                    control.Delete(transaction, false);

                variant.Delete(transaction, false);
            }
        }

        /// <summary>
        /// Returns a sorted copy ordered by VariantName with string.CompareTo, so an empty name
        /// comes first. Changing the array does not change the cached list.
        /// </summary>
        public CourseVariant[] Variants
        {
            get
            {
                LazyLoadVariants();
                CourseVariant[] toReturn = variants.ToArray();
                Array.Sort(toReturn, (x, y) => x.VariantName.CompareTo(y.VariantName));
                return toReturn;
            }
        }

        /// <summary>
        /// Throws ApplicationException unless there is exactly one variant, including when there
        /// are none; the stage and time-limit members below depend on this.
        /// </summary>
        public CourseVariant OnlyVariant
        {
            get
            {
                CourseVariant[] variants = Variants;

                if (variants.Length != 1)
                    throw new ApplicationException("This course has more than one variant.");
                else
                    return variants[0];
            }
        }

        /// <summary>
        /// Throws when the course has no variants.
        /// </summary>
        public CourseVariant FirstVariant
        {
            get { return Variants[0]; }
        }

        /// <summary>
        /// Returns the controls that splits are reported on, or an empty array when variants
        /// differ. Every variant must be free of Optional and Lap controls. Its controls numbered
        /// after the start up to the finish must also match the first variant's in count and in
        /// ControlMaster order. The first variant's list is then filtered, as traced below.
        /// </summary>
        public CourseControl[] SplitsReportingCourse(InterimResultSettings interimResultSettings, bool excludeHidden = false)
        {
            bool goodVariant = true;
            CourseControl[] splitsReportingCourseControls = null;

            foreach (CourseVariant variant in Variants)
            {
                List<CourseControl> thisSplitsReportingCourseControls = new List<CourseControl>();

                foreach (CourseControl control in variant.Controls)
                {
                    if ((control.ControlType & (ControlType.Optional | ControlType.Lap)) > 0)
                        goodVariant = false;
                    
                    if (SplitsReportingIncludeControlNumber(control.Number))
                        thisSplitsReportingCourseControls.Add(control);
                }

                // The first variant sets the reference list; later variants are compared against
                // it position by position.
                if (splitsReportingCourseControls == null)
                    splitsReportingCourseControls = thisSplitsReportingCourseControls.ToArray();
                else if (thisSplitsReportingCourseControls.Count != splitsReportingCourseControls.Length)
                    goodVariant = false;
                else
                {
                    for (int i = 0; i < splitsReportingCourseControls.Length; i++)
                    {
                        if (thisSplitsReportingCourseControls[i].ControlMaster != splitsReportingCourseControls[i].ControlMaster)
                            goodVariant = false;
                    }
                }
            }

            // Any mismatch or forbidden flag, in any variant, gives no splits at all.
            if (!goodVariant)
                return new CourseControl[0];

            List<CourseControl> includedControls = new List<CourseControl>();

            foreach (CourseControl control in splitsReportingCourseControls)
            {
                if (!excludeHidden || !control.HideControlResults)
                    includedControls.Add(control);

                // For a non-latest interim, the list ends at the control whose visit matches. The
                // break comes after the add, so that control itself stays unless it is hidden.
                // Example: controls A, B, C and finish, with the interim at B, give A and B.
                if (interimResultSettings != null && !interimResultSettings.IsLatest &&
                    control.ControlMasterInterimResultVisit == interimResultSettings.ControlMasterInterimResultVisit)
                    break;
            }

            return includedControls.ToArray();
        }

        /// <summary>
        /// True if any control in any variant has the Lap flag.
        /// </summary>
        public bool GotLapControls
        {
            get
            {
                foreach (CourseVariant variant in Variants)
                    foreach (CourseControl control in variant.Controls)
                        if ((control.ControlType & ControlType.Lap) > 0)
                            return true;

                return false;
            }
        }

		/// <summary>
		/// Collects distinct activities over all variants in first-seen order. Within each variant,
		/// activities on controls after the interim control go to a second list. Every activity in
		/// that list is then removed from the result, even one that also appeared earlier. Example:
		/// Run, then Swim at the interim control, then Run and Bike gives just Swim. Without
		/// interim settings nothing is removed.
		/// </summary>
		public string[] Activities(InterimResultSettings interimResultSettings)
		{
			List<string> activities = new List<string>();
			List<string> activitiesOnlyBeforeInterim = new List<string>();

			foreach (CourseVariant variant in Variants)
            {
                bool passedForInterim = false;

                foreach (CourseControl control in variant.Controls)
                {
                    foreach (string activity in control.ActivitiesExcludeBlanks)
                    {
                        if (!activities.Contains(activity))
                            activities.Add(activity);

                        if (passedForInterim && !activitiesOnlyBeforeInterim.Contains(activity))
                            activitiesOnlyBeforeInterim.Add(activity);
                    }

                    // Set only after this control's own activities are handled, so the interim
                    // control's activities count as before the interim; the flag resets for each
                    // variant.
                    if (interimResultSettings != null && interimResultSettings.ControlMasterInterimResultVisit == control.ControlMasterInterimResultVisit)
                        passedForInterim = true;
                }
            }

            foreach (string activity in activitiesOnlyBeforeInterim)
                activities.Remove(activity);

            string[] ret = activities.ToArray();

            if (eventObj.GetActivityOption(ActivityOptions.SortActivitiesAlphabetically))
                Array.Sort(ret);

            return ret;
		}

        /// <summary>
        /// Stage finish names in control order from the single variant; empty without stages.
        /// </summary>
        public string[] StageNames
        {
            get
            {
                if (!UseStages)
                    return new string[0];

                List<string> stageNames = new List<string>();

                foreach (CourseControl control in OnlyVariant.Controls)
                    if (control.IsStageFinish)
                        stageNames.Add(control.StageName);

                return stageNames.ToArray();
            }
        }

        /// <summary>
        /// A StageMaximumRuns of int.MaxValue counts as unlimited runs.
        /// </summary>
        public bool GotStageWithUnlimitedRuns
        {
            get
            {
                if (!UseStages)
                    return false;

                foreach (CourseControl control in OnlyVariant.Controls)
                    if (control.IsStageFinish && control.StageMaximumRuns == int.MaxValue)
                        return true;

                return false;
            }
        }

        public bool GotStageSectorControls
        {
            get
            {
                if (!UseStages)
                    return false;

                foreach (CourseControl control in OnlyVariant.Controls)
                    if (control.StageSectorLeg != null)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Returns cumulative interim settings for the named stage's finish when that finish has an
        /// interim visit. If several finishes share the name, the last one wins. The result is null
        /// without stages or when no finish matches.
        /// </summary>
        public InterimResultSettings InterimResultSettingsForStageCumulative(string stageName)
        {
            InterimResultSettings ret = null;

            if (UseStages)
            {
                bool passedOptionalStage = false;

                foreach (CourseControl control in OnlyVariant.Controls)
                {
                    if (control.IsStageFinish)
                    {
                        if ((control.ControlType & ControlType.Optional) > 0)
                            passedOptionalStage = true;

                        if (control.StageName == stageName && control.ControlMasterInterimResultVisit != null)
                            ret = new InterimResultSettings(control.ControlMasterInterimResultVisit, true);
                    }
                }

                // Any Optional stage finish anywhere on the course, before or after the named one,
                // cancels the result.
                if (passedOptionalStage)
                    ret = null;
            }

            return ret;
        }

        /// <summary>
        /// For points courses only: returns controls from the single variant that have a time-limit
        /// config and are neither Optional nor Possible.
        /// </summary>
        public CourseControl[] TimeLimitControls
        {
            get
            {
                if (ResultMethod != ResultMethod.Points)
                    return new CourseControl[0];

                List<CourseControl> retList = new List<CourseControl>();

                foreach (CourseControl control in OnlyVariant.Controls)
                {
                    if (control.TimeLimitConfig != null && (control.ControlType & (ControlType.Optional | ControlType.Possible)) == 0)
                        retList.Add(control);
                }

                // Fewer than two such controls count as none.
                if (retList.Count < 2)
                    return new CourseControl[0];

                return retList.ToArray();
            }
        }

        /// <summary>
        /// Not possible in a non-competitive sort order or for result methods that
        /// ResultMethodHelper rejects. For interim results it is also not possible when the course
        /// has lap controls.
        /// </summary>
        public bool CanDoTimeBehind(bool isInterim)
        {
            return !Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue && ResultMethodHelper.CanDoTimeBehind(ResultMethod) &&
                (!isInterim || !GotLapControls);
        }

        public bool CanDoSplits
        {
            get { return ResultMethod != ResultMethod.Laps && !UseStages; }
        }

        protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
        {
            base.ConvertOldFieldsPreSave(transaction);

            // When the flag was never set, it is derived from whether raw config text exists.
            if (!complexScoring.IsInitialised)
                complexScoring.Value = !string.IsNullOrEmpty(complexScoringConfig.RawValue);

            retiredFields.ConvertOldFieldsPreSave();
        }

        /// <summary>
        /// Keeps only the options block that fits: StageOptions with stages, TimeOptions for Time,
        /// PointsOptions for Points, and none for other methods. This prunes whatever the lazy
        /// option getters may have created.
        /// </summary>
        protected override void EnforceFieldValues()
        {
            base.EnforceFieldValues();

            // Turning complex scoring off discards its stored config on save.
            if (!ComplexScoring)
                ComplexScoringConfigRaw = null;

            if (courseConfig.Value != null)
            {
                if (UseStages)
                {
                    courseConfig.Value.TimeOptions = null;
                    courseConfig.Value.PointsOptions = null;
                }
                else
                {
                    switch (ResultMethod)
                    {
                        case ResultMethod.Time:
                            courseConfig.Value.PointsOptions = null;
                            courseConfig.Value.StageOptions = null;
                            break;

                        case ResultMethod.Points:
                            courseConfig.Value.TimeOptions = null;
                            courseConfig.Value.StageOptions = null;
                            break;

                        default:
                            courseConfig.Value.TimeOptions = null;
                            courseConfig.Value.PointsOptions = null;
                            courseConfig.Value.StageOptions = null;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Rejects extra variants when they are not allowed, a name that already belongs to another
        /// course of the event, and non-time courses in a relay event outside a restore.
        /// </summary>
        protected override void SaveValidate()
        {
            base.SaveValidate();

            if (!VariantsAllowed && Variants.Length > 1)
                throw new InvalidOperationException("Cannot have variants on this course.");

            // The comparison ignores case, so a change in letter case alone skips the lookup.
            if (IsNewRecord || Name.ToLower() != name.OldValue.ToLower()) //only complain if the name has changed or it's new
            {
                Course otherCourse = GetByName(Event, Name); 
                
                if (otherCourse != null && otherCourse != this)
                    throw new InvalidOperationException("Cannot have duplicate course names!");
            }

            // Restores skip the relay rule so restored data can still be written.
            if (!IsRestoring && Event.IsRelay && ResultMethod != ResultMethod.Time)
                throw new InvalidOperationException("Relay must only have time based courses.");
        }

        /// <summary>
        /// Saves the course row first, then each variant followed by its controls, so parents are
        /// written before children.
        /// </summary>
        public void SaveAndVariants(DataTransaction transaction)
        {
            base.Save(transaction, false, false);

            foreach (CourseVariant variant in Variants)
            {
                variant.Save(transaction, false, false);

                foreach (CourseControl control in variant.Controls)
                    control.Save(transaction, false, false);
            }
        }

        /// <summary>
        /// Deletes children first: controls, then variants, then the course.
        /// </summary>
        public void DeleteAndVariants(DataTransaction transaction)
        {
            DeleteAllVariants(transaction);
            Delete(transaction, false);
        }

        #endregion
        #region ICourseClass Members

        Guid ICourseClass.ID { get { return ID; } }
        Database ICourseClass.Database { get { return Database; } }

        #endregion

        #region Audit
        /// <summary>
        /// Recalculates through each class that uses this course.
        /// </summary>
        public void Recalc(Database.TransactionFailDelegate failDelegate)
        {
            foreach (Class classObj in Class.GetClassesForCourse(this))
                classObj.Recalc(failDelegate);
        }
        #endregion

        /// <summary>
        /// Returns the interim visits shared by all variants. Returns an empty array as soon as any
        /// variant differs, and null when there are no variants.
        /// </summary>
        public ControlMasterInterimResultVisit[] ControlMasterInterimResultVisits(bool forLatest)
        {
            ControlMasterInterimResultVisit[] toReturn = null;

            foreach (CourseVariant variant in Variants)
            {
                ControlMasterInterimResultVisit[] variantVisits = variant.ControlMasterInterimResultVisits(forLatest);

                if (toReturn == null)
                    toReturn = variantVisits;
                else if (!ControlMasterInterimResultVisit.ArraysEqual(toReturn, variantVisits))
                    return new ControlMasterInterimResultVisit[0];
            }

            return toReturn;
        }

        /// <summary>
        /// Queries award levels on each read; nothing is cached.
        /// </summary>
        public bool GotAwards
        {
            get { return AwardLevel.GetAwardLevelsForCourse(this).Length > 0; }
        }

        /// <summary>
        /// Looks for a control with an excluded limit whose exclusion kind matches the request:
        /// plain exclusion when liaisonLimits is false, liaison-with-limit when it is true.
        /// </summary>
        public bool GotExcludedLimits(bool liaisonLimits)
        {
            foreach (CourseVariant variant in Variants)
            {
                foreach (CourseControl control in variant.Controls)
                {
                    if (control.ExcludedLimit != null)
                    {
                        if ((control.ExcludeFromTime == CourseControl.LegTimeExcluded.Excluded && !liaisonLimits) ||
                            (control.ExcludeFromTime == CourseControl.LegTimeExcluded.LiaisonWithLimit && liaisonLimits))
                            return true;
                    }
                }
            }

            return false;
        }

        public bool GotETAs
        {
            get
            {
                foreach (CourseVariant variant in Variants)
                    foreach (CourseControl control in variant.Controls)
                        if (control.ETAConfig != null)
                            return true;

                return false;
            }
        }

        /// <summary>
        /// Counts classes once per object; see classCount.
        /// </summary>
        public int ClassCount
        {
            get
            {
                if (!classCount.HasValue)
                    classCount = Class.ClassCount(this);

                return classCount.Value;
            }
        }

        /// <summary>
        /// Describes the start time precedence shared by variants, skipping variants without a
        /// start control. With no start anywhere the text is "No start control", adding an s for
        /// more than one variant. Any mismatch among the rest gives "Variants start controls
        /// differ".
        /// </summary>
        public string StartPrecedenceForDisplay
        {
            get
            {
                CourseControlTimePrecedence[] precedences = null;

                bool different = false;
                CourseVariant[] variants = Variants;

                foreach (CourseVariant variant in variants)
                {
                    CourseControl startControl = variant.StartControl;

                    if (startControl != null)
                    {
                        // The first start control found sets the reference; each later one is
                        // compared with it.
                        if (precedences == null)
                            precedences = startControl.TimePrecedence;
                        else if (!TimePrecedenceHelper.PrecedencesEqual(precedences, startControl.TimePrecedence))
                            different = true;
                    }
                }

                if (precedences == null)
                {
                    string ret = "No start control";

                    if(variants.Length > 1)
                        ret += "s";

                    return ret;
                }
                else if (different)
                    return "Variants start controls differ";
                else
                    return TimePrecedenceHelper.ToString(Event, precedences);
            }
        }

        /// <summary>
        /// Returns the start control master common to every variant. Returns null when any variant
        /// lacks a start, when two starts differ, or when there are no variants.
        /// </summary>
        public ControlMaster CommonStartControlAllVariants
        {
            get
            {
                ControlMaster controlMaster = null;

                foreach (CourseVariant variant in Variants)
                {
                    CourseControl startControl = variant.StartControl;

                    // A variant without a start ends the search at once, even after earlier
                    // variants agreed.
                    if (startControl == null || (controlMaster != null && startControl.ControlMaster != controlMaster))
                        return null;

                    controlMaster = startControl.ControlMaster;
                }

                return controlMaster;
            }
        }

        public bool ContainsControl(ControlMaster control)
        {
            foreach (CourseVariant variant in Variants)
                foreach (CourseControl courseControl in variant.Controls)
                    if (courseControl.ControlMaster == control)
                        return true;

            return false;
        }

        /// <summary>
        /// True if any variant's start precedence includes the source; variants without a start are
        /// skipped.
        /// </summary>
        public bool StartContainsPrecedence(TimePrecedence sourceToFind)
        {
            foreach (CourseVariant variant in Variants)
            {
                CourseControl startControl = variant.StartControl;

                if (startControl != null && TimePrecedenceHelper.ContainsSource(startControl.TimePrecedence, sourceToFind))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True if any single variant's start uses only that source, even when other variants use
        /// more.
        /// </summary>
        public bool StartOnlyContainsPrecedence(TimePrecedence sourceToFind)
        {
            foreach (CourseVariant variant in Variants)
            {
                CourseControl startControl = variant.StartControl;

                if (startControl != null && TimePrecedenceHelper.OnlyContainsSource(startControl.TimePrecedence, sourceToFind))
                    return true;
            }

            return false;
        }

        public bool StartContainsMiniMassWithWaveNames()
        {
            foreach (CourseVariant variant in Variants)
            {
                CourseControl startControl = variant.StartControl;

                if (startControl != null && TimePrecedenceHelper.ContainsMiniMassWithWaveNames(startControl.TimePrecedence))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Requires allocated start times on the event, then true when some start control has an
        /// allocated precedence flagged unique.
        /// </summary>
        public bool GotStartControlWithAllocatedUnique
        {
            get
            {
                if (!Event.UseAllocatedStartTimes)
                    return false;

                foreach (CourseVariant variant in Variants)
                {
                    CourseControl startControl = variant.StartControl;

                    if (startControl != null)
                        foreach (CourseControlTimePrecedence timePrecedence in startControl.TimePrecedence)
                            if (timePrecedence.Source == TimePrecedence.Allocated && timePrecedence.AllocatedTimesUnique)
                                return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Adds this table's patches to the base list: the retired-field patches, the renames at
        /// 235 and 236, and column creation at 247, 251, 274 and 400, matching the numbers set in
        /// the constructor.
        /// </summary>
        protected override Database.Patch[] GetPatches()
        {
            List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());

            patches.AddRange(retiredFields.GetPatches());

            patches.Add(CreatePatch(235, complexScoringConfig.RenameSql));
            patches.Add(CreatePatch(236, complexScoring.RenameSql));
            patches.Add(CreatePatch(247, colourCourseTypeOverride.CreateField));
            patches.Add(CreatePatch(251, sortIndex.CreateField));
            patches.Add(CreatePatch(274, ukolClasses.CreateField));
            patches.Add(CreatePatch(400, courseConfig.CreateField));

            return patches.ToArray();
        }
    }
}
