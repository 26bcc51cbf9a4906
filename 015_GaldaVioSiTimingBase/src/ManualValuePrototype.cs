/*
 * Builds the list of manual value kinds that a combined event, course, relay leg or entry can
 * carry. Each kind is a prototype holding a concrete value type, a fixed name, an optional display
 * name, a value label and optional fixed choices. The private GetManualValuePrototypes overload
 * reads the course's result method, points sets, variants, stages, the relay leg and event flags
 * to decide which prototypes apply, and a helper keeps only the first prototype for each name.
 * Callers turn a prototype into an empty value through CreateManualValue. Static conversion
 * methods rename and reshape values from older stored formats, and ConvertOldManualValue checks
 * the new names against the prototype list for the entry.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.CustomFieldsConfig;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Equality and hashing use only the entry-event flag, the value type and the name, so display
    /// name, label and choices never make two prototypes differ.
    /// </summary>
    public class ManualValuePrototype
    {
        /// <summary>
        /// These names are stored as the Name of a manual value and matched by plain string
        /// comparison, for example by ConvertOldManualValue and StagePenalty, so changing the text
        /// stops existing values from being found.
        /// </summary>
        public const String FixedNameRegistrationNotes = "RegistrationNotes";
        public const String FixedNameSeriesScoreAdjust = "SeriesScoreAdjust";
        
        public const String FixedNameFinishTimeAdjust = "FinishTimeAdjust";
        public const String FixedNameTimeBonusAdjust = "TimeBonusAdjust";
        public const String FixedNameTimePenaltyAdjust = "TimePenaltyAdjust";
        
        /// <summary>
        /// These are prefixes only; the stored name appends the points set number, so set 2 gives
        /// PointsBonusAdjust2. Outside code builds the full names through
        /// FixedNamePointsBonusAdjust and FixedNamePointsPenaltyAdjust.
        /// </summary>
        private const String FixedNamePointsBonusAdjustPrefix = "PointsBonusAdjust";
        private const String FixedNamePointsPenaltyAdjustPrefix = "PointsPenaltyAdjust";

        public const String FixedNameManualStartTime = "ManualStartTime";
        public const String FixedNameManualFinishTime = "ManualFinishTime";

        public const String FixedNameExternalFinishTime = "ExternalFinishTime";
        public const String FixedNameExternalFinishPosition = "ExternalFinishPosition";

        public const String FixedNameLapsAdjust = "LapsAdjust";

        /// <summary>
        /// These descriptions are written by the conversion methods. ConvertOldMiniMassStart reads
        /// them back to decide whether an existing manual start time may be replaced.
        /// </summary>
        private const String ManualStartTimeConvertedFromAllocated = "Converted from old Allocated Start Time";
        private const String ManualStartTimeConvertedFromOldMiniMass = "Converted from old Mini-Mass Start";

        //Extract from Custom Fields: <CustomFieldEntry>\n\t\t\t\t\t<CustomFieldName>Membership</CustomFieldName>\n\t\t\t\t\t<CustomFieldValue>3</CustomFieldValue>\n\t\t\t\t</CustomFieldEntry>
        private static readonly Regex CustomFieldRegex = new Regex(@"<CustomFieldEntry>(\s*)<CustomFieldName>([^<]+)</CustomFieldName>(\s*)<CustomFieldValue>([^<]+)</CustomFieldValue>(\s*)</CustomFieldEntry>");

        /// <summary>
        /// True when the prototype was built with an event. Prototypes from the combined-event
        /// overload pass null and report false.
        /// </summary>
        private Boolean isEntryEvent;
        private Type manualValueType;
        private String name;
        private String displayName;
        private String valueLabel;
        /// <summary>
        /// Stays null unless fixed choices were supplied by a custom field's values or by
        /// complex-scoring choices.
        /// </summary>
        private ManualValueChoice[] choiceValues;

        /// <summary>
        /// Only spaces are stripped, so "Club Name" becomes "CustomFieldClubName". Two field names
        /// that differ only by spaces map to the same name, and the helper then keeps the first.
        /// </summary>
        public static String CustomFieldName(String customFieldName)
        {
            return "CustomField" + customFieldName.Replace(" ", "");
        }

        public static String StagePenaltyName(String stageName)
        {
            return "StagePenalty" + stageName.Replace(" ", "");
        }

        /// <summary>
        /// For example, stage "Hill Climb" and run 3 give "StageDisqualifyHillClimbRun3".
        /// </summary>
        public static String StageRunDisqName(String stageName, int runNumber)
        {
            return "StageDisqualify" + stageName.Replace(" ", "") + "Run" + runNumber;
        }

        /// <summary>
        /// The name depends only on PointsSetNumber and matches the names built in the private
        /// prototype overload.
        /// </summary>
        public static String FixedNamePointsBonusAdjust(IPointsSettings pointsSettings)
        {
            return FixedNamePointsBonusAdjustPrefix + pointsSettings.PointsSetNumber;
        }

        public static String FixedNamePointsPenaltyAdjust(IPointsSettings pointsSettings)
        {
            return FixedNamePointsPenaltyAdjustPrefix + pointsSettings.PointsSetNumber;
        }

        /// <summary>
        /// Pairs the raw text of a choice with a manual value that already carries that value, so
        /// picking a choice hands over a ready value object.
        /// </summary>
        public class ManualValueChoice
        {
            public ManualValueChoice(String valueString, IManualValue valueManualValue)
            {
                ValueString = valueString;
                ValueManualValue = valueManualValue;
            }

            public String ValueString { get; private set; }
            public IManualValue ValueManualValue { get; private set; }

            public override String ToString()
            {
                return ValueString;
            }
        }

        /// <summary>
        /// The reference check handles both operands being null. The object casts compare against
        /// null without recursing into this operator.
        /// </summary>
        public static Boolean operator ==(ManualValuePrototype x, ManualValuePrototype y)
        {
            if (ReferenceEquals(x, y)) return true;
            if ((object)x == null || (object)y == null) return false;
            return x.Equals(y);
        }

        public static Boolean operator !=(ManualValuePrototype x, ManualValuePrototype y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Registration notes is added first, then one string prototype per custom field. When a
        /// field lists allowed values, each value becomes a choice whose ManualValueString already
        /// has the field's name and that value. The event is passed as null, so all of these report
        /// IsEntryEvent false.
        /// </summary>
        public static ManualValuePrototype[] GetManualValuePrototypes(CombinedEvent combinedEvent)
        {
            ManualValuePrototypeReturnHelper protoHelper = new ManualValuePrototypeReturnHelper();

            protoHelper.Add(new ManualValuePrototype(null,
                                                    typeof(ManualValueString),
                                                    FixedNameRegistrationNotes,
                                                    null,
                                                    "Value"));

            foreach (CustomFieldEvent cfe in combinedEvent.CustomFields)
            {
                ManualValuePrototype cfPrototype = new ManualValuePrototype(
                    null,
                    typeof(ManualValueString),
                    CustomFieldName(cfe.CustomFieldName),
                    cfe.CustomFieldName,
                    "Value");

                if (cfe.CustomFieldValue != null)
                {
                    List<ManualValueChoice> choices = new List<ManualValueChoice>();
                    foreach (String val in cfe.CustomFieldValue)
                    {
                        ManualValueString mvs = new ManualValueString();
                        mvs.Name = CustomFieldName(cfe.CustomFieldName);
                        mvs.Value = val;
                        choices.Add(new ManualValueChoice(val, mvs));
                    }
                    cfPrototype.choiceValues = choices.ToArray();
                }

                protoHelper.Add(cfPrototype);
            }

            return protoHelper.Prototypes;
        }

        /// <summary>
        /// With no course or relay, external finish prototypes are skipped because
        /// gotSoleManualFinishTime stays false. That leaves only the series score adjust, and only
        /// when the event supports series results.
        /// </summary>
        public static ManualValuePrototype[] GetManualValuePrototypes(Event eventObj)
        {
            return GetManualValuePrototypes(eventObj, null, null, null);
        }

        public static ManualValuePrototype[] GetManualValuePrototypes(Course course)
        {
            return GetManualValuePrototypes(course.Event, course, null, null);
        }

        /// <summary>
        /// No course is passed, so only the last-leg rule, external source times and series results
        /// can add prototypes.
        /// </summary>
        public static ManualValuePrototype[] GetManualValuePrototypes(RelayClass relayClass, int legNumber)
        {
            return GetManualValuePrototypes(relayClass.Event, null, relayClass, legNumber);
        }

        /// <summary>
        /// The course comes from the entry's class when there is one. For relay events the team's
        /// class and leg number are added so the last-leg rule can apply.
        /// </summary>
        public static ManualValuePrototype[] GetManualValuePrototypes(EntryEvent entryEvent)
        {
            Course course = null;
            RelayClass relayClass = null;
            Int32? legNumber = null;

            if (entryEvent.Class != null)
            {
                course = entryEvent.Class.Course;
            }

            if (entryEvent.Event.IsRelay)
            {
                relayClass = entryEvent.RelayTeam.RelayClass;
                legNumber = entryEvent.RelayLegAndParallelNumber.LegNumber;
            }

            return GetManualValuePrototypes(entryEvent.Event, course,
                relayClass, legNumber);
        }

        /// <summary>
        /// The order of additions sets the order of the returned array. Because the helper drops
        /// later duplicates, an earlier fixed prototype wins over a complex-scoring field with the
        /// same name.
        /// </summary>
        private static ManualValuePrototype[] GetManualValuePrototypes(
            Event eventObj, Course course, RelayClass relayClass, Int32? legNumber)
        {
            ManualValuePrototypeReturnHelper protoHelper = new ManualValuePrototypeReturnHelper();

            #region Time Course Stuff

            // Time and laps courses both get a time bonus and a time penalty in seconds.
            if (course != null && (course.ResultMethod == ResultMethod.Time || course.ResultMethod == ResultMethod.Laps))
            {
                protoHelper.Add(new ManualValuePrototype(
                    eventObj, typeof(ManualValueSeconds),
                    FixedNameTimeBonusAdjust, null, "Value"));
                protoHelper.Add(new ManualValuePrototype(
                    eventObj, typeof(ManualValueSeconds),
                    FixedNameTimePenaltyAdjust, null, "Value"));
            }
            #endregion

            #region Points Course Stuff

            // Points adjustments apply to points courses and to complex-scoring courses whose
            // config has points settings. The sets iterated come from course.PointsSettings.
            if (course != null && (course.ResultMethod == ResultMethod.Points ||
                (course.ComplexScoring && course.ComplexScoringConfig.PointsSettings != null)))
            {
                IPointsSettings[] pointsSets = course.PointsSettings;

                foreach (IPointsSettings ps in pointsSets)
                {
                    // Each set gets a bonus prototype and then a penalty prototype.
                    String[] prefixes = {FixedNamePointsBonusAdjustPrefix, FixedNamePointsPenaltyAdjustPrefix};

                    foreach (String prefix in prefixes)
                    {
                        String psName = prefix + ps.PointsSetNumber;

                        String displayName;
                        // With a single set the display name omits the number, so one set shows
                        // the formatted prefix, while several sets show names such as
                        // PointsBonusAdjust1. The stored name always keeps the number.
                        if (pointsSets.Length == 1)
                        {
                            displayName = prefix;
                        }
                        else
                        {
                            displayName = psName;
                        }

                        displayName = CommonFunctions.FormatEnumName(displayName);
                        // When a currency is set, it is appended to the display name only, never
                        // to the stored name.
                        if (!String.IsNullOrEmpty(ps.Currency))
                        {
                            displayName = displayName + " " + ps.Currency;
                        }

                        protoHelper.Add(new ManualValuePrototype(
                            eventObj, typeof(ManualValueDecimal),
                            psName, displayName, "Value"));
                    }
                }
            }

            // Laps courses also get a decimal laps adjustment, on top of the time adjustments
            // added above.
            if (course != null && (course.ResultMethod == ResultMethod.Laps))
            {
                protoHelper.Add(new ManualValuePrototype(
                    eventObj, typeof(ManualValueDecimal),
                    FixedNameLapsAdjust, null, "Value"));
            }

            #endregion

            #region Misc Stuff

            // To catch series events
            Boolean gotSoleManualFinishTime = false;
            if (course != null)      // There will be no Course on a Series Event
            {
                // Start and finish time prototypes are offered if at least one variant has the
                // matching control.
                bool anyStartEntries = false;
                bool anyFinishEntries = false;
                foreach (var variant in course.Variants)
                {
                    if (variant.StartControl != null)
                        anyStartEntries = true;
                    if (variant.FinishControl != null)
                        anyFinishEntries = true;
                }

                if (anyStartEntries)
                    protoHelper.Add(new ManualValuePrototype(
                        eventObj, typeof(ManualValueTimeOfDay),
                        FixedNameManualStartTime, null, "Value"));

                // A finish control adds a manual finish time and a finish adjustment in seconds,
                // and marks that this entry records its own finish.
                if (anyFinishEntries)
                {
                    protoHelper.Add(new ManualValuePrototype(
                        eventObj, typeof(ManualValueTimeOfDay),
                        FixedNameManualFinishTime, null, "Value"));
                    protoHelper.Add(new ManualValuePrototype(
                        eventObj, typeof(ManualValueSeconds),
                        FixedNameFinishTimeAdjust, null, "Value"));
                    gotSoleManualFinishTime = true;
                }
            }

            // On a relay only the final leg, whose leg number equals NumLegs, counts as owning the
            // finish. For example, leg 3 of 3 qualifies and leg 2 of 3 does not.
            if (relayClass != null && legNumber != null && legNumber == relayClass.NumLegs)
            {
                gotSoleManualFinishTime = true;
            }

            // External finish time and position are offered only when the event takes times from
            // an external source and one of the two rules above set the flag.
            if (gotSoleManualFinishTime && eventObj.ExternalSourceTimes)
            {
                protoHelper.Add(new ManualValuePrototype(
                    eventObj, typeof(ManualValueTimeOfDay),
                    FixedNameExternalFinishTime, null, "Value"));
                protoHelper.Add(new ManualValuePrototype(
                    eventObj, typeof(ManualValueInteger),
                    FixedNameExternalFinishPosition, null, "Value"));
            }

            // Stage courses read the controls of the only variant, and each stage finish gets a
            // penalty in seconds.
            if (course != null && course.UseStages)
            {
                foreach (CourseControl cc in course.OnlyVariant.Controls)
                {
                    if (cc.IsStageFinish)
                    {
                        protoHelper.Add(new ManualValuePrototype(
                            eventObj, typeof(ManualValueSeconds),
                            StagePenaltyName(cc.StageName), null, "Value"));

                        // Int32.MaxValue means unlimited runs, so no per-run prototypes are made
                        // in that case. Otherwise runs 1 to StageMaximumRuns each get a boolean; a
                        // maximum of 2 gives Run1 and Run2.
                        if (cc.StageMaximumRuns < Int32.MaxValue)
                        {
                            for (Int32 runNumber = 1; runNumber <= cc.StageMaximumRuns; runNumber++)
                            {
                                protoHelper.Add(new ManualValuePrototype(
                                    eventObj, typeof(ManualValueBoolean),
                                    StageRunDisqName(cc.StageName, runNumber), null, "Manually Disqualify this Run?"));
                            }
                        }
                    }
                }
            }

            if (eventObj.CanDoSeriesResults)
            {
                protoHelper.Add(new ManualValuePrototype(
                    eventObj, typeof(ManualValueDecimal),
                    FixedNameSeriesScoreAdjust, null, "Value"));
            }

            #endregion

            // Complex-scoring fields are added last. A field whose choices fail to parse comes
            // back as null and is skipped.
            if (course != null && course.ComplexScoring && course.ComplexScoringConfig.ManualValueField != null)
            {
                foreach (ManualValueField mvf in course.ComplexScoringConfig.ManualValueField)
                {
                    ManualValuePrototype proto = GetPrototypeForComplexScoringManualValueField(eventObj, mvf);

                    if (proto != null)
                    {
                        protoHelper.Add(proto);
                    }
                }
            }


            return protoHelper.Prototypes;
        }

        /// <summary>
        /// Maps the field's validation kind to a value type. An unknown kind throws
        /// ApplicationException rather than returning null.
        /// </summary>
        private static ManualValuePrototype GetPrototypeForComplexScoringManualValueField(
            Event eventObj, ManualValueField field)
        {
            Type type;

            switch (field.Validation)
            {
                case ManualValueValidation.Time:
                    type = typeof(ManualValueSeconds);
                    break;
                case ManualValueValidation.Decimal:
                    type = typeof(ManualValueDecimal);
                    break;
                case ManualValueValidation.String:
                    type = typeof(ManualValueString);
                    break;
                case ManualValueValidation.Integer:
                    type = typeof(ManualValueInteger);
                    break;
                case ManualValueValidation.Boolean:
                    type = typeof(ManualValueBoolean);
                    break;
                default:
                    throw new ApplicationException("Unknown Complex Scoring manual value validation.");
            }

            ManualValuePrototype ret = new ManualValuePrototype(eventObj, type, field.Name, null, "Value");

            // Starts true and is cleared when any listed choice fails to parse, so true means "no
            // parse failures"; a field with one bad choice yields no prototype at
            // all (null).
            Boolean noProblems = true;

            if (field.ManualValueChoice != null)
            {
                List<ManualValueChoice> choices = new List<ManualValueChoice>();
                foreach (String val in field.ManualValueChoice)
                {
                    // Each choice is parsed by a fresh value made from this prototype, so every
                    // choice carries its own value object named after the field.
                    IManualValue mvGenerated = ret.CreateManualValue();

                    if (!mvGenerated.TrySetStringValue(eventObj, val, false))
                    {
                        noProblems = false;
                    }
                    else
                    {
                        choices.Add(new ManualValueChoice(val, mvGenerated));
                    }
                }

                ret.choiceValues = choices.ToArray();
            }

            if (noProblems)
            {
                return ret;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Maps legacy names onto current fixed names, then looks for the new name among the
        /// prototypes valid for this entry. If a match is found and the value parses, the typed
        /// value is returned. Every other case keeps the original name and text as a string value,
        /// so the old data is not dropped.
        /// </summary>
        internal static IManualValue ConvertOldManualValue(EntryEvent entryEvent,
            String name, String value)
        {
            String proposedName = name;
            String proposedValue = value;

            // Event 32 only
            if (name == "ManualPenalty")
            {
                proposedName = FixedNameTimePenaltyAdjust;
            }
            else if (name == "ManualBonus")
            {
                proposedName = FixedNameTimeBonusAdjust;
            }
            else if (name == "ReduceFinishTime")
            {
                proposedName = FixedNameFinishTimeAdjust;
                // A reduction becomes a negative adjustment, so "30" becomes "-30" and "-30"
                // becomes "30".
                proposedValue = NegateStringValue(value);
            }
            else if (name == "IncreaseFinishTime")
            {
                proposedName = FixedNameFinishTimeAdjust;
            }
            // End Event 32 only

            else if (name == "ManualPoints")
            {
                // Old manual points map to the bonus for points set number 0.
                proposedName = FixedNamePointsBonusAdjustPrefix + 0;
            }

            foreach (ManualValuePrototype mvp in GetManualValuePrototypes(entryEvent))
            {
                // Names in the list are unique, so only the first match is tried. A failed parse
                // breaks out to the string fallback below.
                if (mvp.Name == proposedName)
                {
                    IManualValue mv = mvp.CreateManualValue();

                    if (mv == null || !mv.TrySetStringValue(entryEvent.Event, proposedValue, false))
                    {
                        break;
                    }
                    else
                    {
                        return mv;
                    }
                }
            }

            return new ManualValueString { Name = name, Value = value };
        }

        /// <summary>
        /// The description marks this value, so a later mini-mass conversion is allowed to
        /// overwrite it.
        /// </summary>
        internal static IManualValue ConvertAllocatedStartToManual(TimeSpan startTime)
        {
            return new ManualValueTimeOfDay
                       {
                           Name = FixedNameManualStartTime,
                           Value = startTime,
                           Description = ManualStartTimeConvertedFromAllocated
                       };
        }

        /// <summary>
        /// Writes a manual start time taken from an old mini-mass start unless the entry already
        /// has one that must be kept. An existing value is replaced only if it came from an
        /// allocated start, or from an earlier mini-mass conversion with an earlier time. For
        /// example, an existing converted 10:05 with a new 10:10 is replaced, while a new 10:00 is
        /// not. Any other existing manual start time is left alone and nothing is saved.
        /// </summary>
        internal static void ConvertOldMiniMassStart(DataTransaction transaction, EntryEvent entryEvent,
            TimeSpan miniMassStartTime, String waveName, Boolean dontRecalcAfterSave)
        {
            ManualValueTimeOfDay existing =
                entryEvent.GetManualValue(FixedNameManualStartTime) as ManualValueTimeOfDay;

            Boolean save = true;

            if (existing != null)
            {
                save = false;

                if (existing.Description == ManualStartTimeConvertedFromAllocated)
                {
                    save = true;
                }
                else if (existing.Description != null
                    && existing.Description.StartsWith(ManualStartTimeConvertedFromOldMiniMass)
                    && miniMassStartTime > existing.Value)
                {
                    save = true;
                }

                if (save)
                {
                    // The existing value is removed before its replacement is added below.
                    entryEvent.RemoveManualValue(existing);
                }
            }

            if (save)
            {
                ManualValueTimeOfDay newMv = new ManualValueTimeOfDay();
                newMv.Name = FixedNameManualStartTime;
                newMv.Value = miniMassStartTime;
                newMv.Description = ManualStartTimeConvertedFromOldMiniMass;
                if (!String.IsNullOrEmpty(waveName))
                {
                    // The wave name is appended after the marker text, which is why the check
                    // above uses StartsWith rather than equality.
                    newMv.Description += " - Wave Name: " + waveName;
                }
                entryEvent.AddManualValue(newMv);

                // The entry is saved only when a value was written, inside the caller's
                // transaction.
                entryEvent.Save(transaction, dontRecalcAfterSave, dontRecalcAfterSave);
            }
        }

        /// <summary>
        /// Toggles a leading minus sign on the text without parsing it as a number.
        /// </summary>
        private static String NegateStringValue(String valueIn)
        {
            if (valueIn.StartsWith("-"))
            {
                return valueIn.Substring(1);
            }
            else
            {
                return "-" + valueIn;
            }
        }

        /// <summary>
        /// Removes newlines, then takes each name and value pair from the old text with the regex,
        /// where group 2 is the name and group 4 is the value. Each kept pair becomes a string
        /// value named through CustomFieldName.
        /// </summary>
        internal static IManualValue[] ConvertOldCustomFieldValues(String customFieldValues)
        {
            List<IManualValue> ret = new List<IManualValue>();

            foreach (Match m in CustomFieldRegex.Matches(customFieldValues.Replace("\n", String.Empty)))
            {
                String customFieldName = m.Groups[2].Value;
                String customFieldValue = m.Groups[4].Value;

                if (!String.IsNullOrEmpty(customFieldName) && !String.IsNullOrEmpty(customFieldValue))
                {
                    String proposedName = CustomFieldName(customFieldName);
                    ManualValueString mvs = new ManualValueString();
                    mvs.Name = proposedName;
                    mvs.Value = customFieldValue;
                    ret.Add(mvs);
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Rewrites legacy Name attributes in raw config text before it is deserialised, and the
        /// order matters. Both score-adjust prefixes first become PointsBonusAdjust, and any exact
        /// Name="PointsBonusAdjust" left without a set number is then given number 0. For example,
        /// Name="ManualScoreAdjust" ends as PointsBonusAdjust0, while Name="ManualScoreAdjust2"
        /// ends as PointsBonusAdjust2.
        /// </summary>
        internal static String PreDeserialiseOldManualValueNames(String configRaw)
        {
            if (configRaw.Contains("Name=\"ManualTimeAdjust\""))
            {
                configRaw = configRaw.Replace("Name=\"ManualTimeAdjust\"", "Name=\"TimePenaltyAdjust\"");
            }

            if (configRaw.Contains("Name=\"TRSManualScoreAdjust"))
            {
                configRaw = configRaw.Replace("Name=\"TRSManualScoreAdjust",
                    "Name=\"" + FixedNamePointsBonusAdjustPrefix);
            }
            if (configRaw.Contains("Name=\"ManualScoreAdjust"))
            {
                configRaw = configRaw.Replace("Name=\"ManualScoreAdjust",
                    "Name=\"PointsBonusAdjust");
            }
            if (configRaw.Contains("Name=\"" + FixedNamePointsBonusAdjustPrefix + "\""))
            {
                configRaw = configRaw.Replace("Name=\"" + FixedNamePointsBonusAdjustPrefix + "\"",
                    "Name=\"" + FixedNamePointsBonusAdjustPrefix + 0 + "\"");
            }

            return configRaw;
        }

        /// <summary>
        /// Prefers the stored description and falls back to the formatted name when the description
        /// is null or empty.
        /// </summary>
        public static String DisplayDescription(IManualValue manualValue)
        {
            if (!String.IsNullOrEmpty(manualValue.Description))
            {
                return manualValue.Description;
            }
            else
            {
                return CommonFunctions.FormatEnumName(manualValue.Name);
            }
        }

        /// <summary>
        /// Passing an event only sets IsEntryEvent; the event itself is not kept.
        /// </summary>
        private ManualValuePrototype(Event eventObj, Type manualValueType,
            String name, String displayName = null, String valueLabel = "Value")
        {
            isEntryEvent = eventObj != null;
            this.manualValueType = manualValueType;
            this.name = name;
            this.displayName = displayName;
            this.valueLabel = valueLabel;
        }

        public Boolean IsEntryEvent
        {
            get { return isEntryEvent; }
        }

        public Type ManualValueType
        {
            get { return manualValueType; }
        }

        public String Name
        {
            get { return name; }
        }

        /// <summary>
        /// Descriptions are used only for prototypes that were built with an event.
        /// </summary>
        public Boolean UseDescription
        {
            get { return IsEntryEvent; }
        }

        /// <summary>
        /// Uses the explicit display name when one was given, otherwise the formatted fixed name.
        /// </summary>
        public String DisplayNameToUse
        {
            get
            {
                if (String.IsNullOrEmpty(displayName))
                {
                    return CommonFunctions.FormatEnumName(Name);
                }
                else
                {
                    return displayName;
                }
            }
        }

        public String ValueLabel
        {
            get { return valueLabel; }
        }

        public ManualValueChoice[] ChoiceValues
        {
            get { return choiceValues; }
        }

        /// <summary>
        /// False both when the array is null and when it is empty.
        /// </summary>
        public Boolean GotChoices
        {
            get { return choiceValues != null && choiceValues.Length > 0; }
        }

        public override String ToString()
        {
            return DisplayNameToUse;
        }

        /// <summary>
        /// True for seconds, decimal, integer and time-of-day values; string and boolean types
        /// return false.
        /// </summary>
        public Boolean MathematicsPossible()
        {
            return manualValueType == typeof (ManualValueSeconds) ||
                   manualValueType == typeof (ManualValueDecimal) ||
                   manualValueType == typeof (ManualValueInteger) ||
                   manualValueType == typeof (ManualValueTimeOfDay);
        }

        /// <summary>
        /// Creates the concrete type through its parameterless constructor and sets only the name.
        /// The value is left for the caller or for TrySetStringValue.
        /// </summary>
        public IManualValue CreateManualValue()
        {
            IManualValue ret = (IManualValue) Activator.CreateInstance(manualValueType);
            ret.Name = name;
            return ret;
        }

        /// <summary>
        /// Objects that are not prototypes fall back to object's reference equality.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            if (obj is ManualValuePrototype)
            {
                return Equals((ManualValuePrototype) obj);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public Boolean Equals(ManualValuePrototype other)
        {
            return IsEntryEvent == other.IsEntryEvent && ManualValueType == other.ManualValueType
                   && Name == other.Name;
        }

        /// <summary>
        /// Combines the same three fields as Equals, so equal prototypes get equal hashes.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return IsEntryEvent.GetHashCode() ^ ManualValueType.GetHashCode() ^ Name.GetHashCode();
        }

        /// <summary>
        /// Collects prototypes in insertion order and ignores any prototype whose name was already
        /// added. The first prototype for a name therefore wins, whatever its value type.
        /// </summary>
        private class ManualValuePrototypeReturnHelper
        {
            private List<String> duplicateNameCheck = new List<String>();
            private List<ManualValuePrototype> protos = new List<ManualValuePrototype>();

            public void Add(ManualValuePrototype prototype)
            {
                if (!duplicateNameCheck.Contains(prototype.Name))
                {
                    protos.Add(prototype);
                    duplicateNameCheck.Add(prototype.Name);
                }
            }

            /// <summary>
            /// Each read returns a new array copy.
            /// </summary>
            public ManualValuePrototype[] Prototypes
            {
                get { return protos.ToArray(); }
            }
        }
    }
}
