/*
 * Turns an event's handicap configuration into handicap adjustments for results and into display
 * text, and also checks and rewrites that configuration. Every lookup goes through
 * GetConfigForCourseClass, which picks the first configured entry whose result method matches the
 * course class and, when the entry lists classes, whose class name matches too. HandicapFactor
 * turns an entrant's integer handicap into a factor using an optional floor step and an ordered
 * list of add, multiply and reciprocal steps. CalculateHandicapResult then scales that factor by
 * hidden multiply and divide values and applies it to the time, points or laps result.
 * PreDeserialise rewrites attribute-style configuration text into element form, and
 * OldHandicapTypeConvert builds configuration objects for three HandicapTypeEnum values; the class
 * holds no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.HandicapTypeConfig;

namespace GaldaVio.SiTimingBase
{
    public static class HandicapTypeHelper
    {
        /// <summary>
        /// Returns a new adjusted result, or null when the class, the result, a matching config,
        /// the entrant's handicap or the base value for the course's result method is missing.
        /// Worked example with the MountainMarathonOld time entry and handicap 100: the factor is
        /// 6, the hidden divide by 60 gives 0.1, a total time of 3600 s gives an amount of 360
        /// before rounding, and the new time is 3240 s.
        /// </summary>
        internal static ResultForCombination CalculateHandicapResult(EntryEvent entryEvent, ResultForCombination result)
        {
            ResultForCombination ret = null;
            // Both the class and the incoming result are needed before any config lookup;
            // otherwise the method falls through and returns null.
            if (entryEvent.Class != null && result != null)
            {
                HandicapTypeConfig.HandicapTypeResultMethod configResultMethod = GetConfigForCourseClass(entryEvent.Class);
                if (configResultMethod != null)
                {
                    decimal? handicapFactor = HandicapFactor(configResultMethod, entryEvent.Entry.Handicap);
                    if (handicapFactor != null)
                    {
                        // The hidden multiply and divide are applied here and not in
                        // HandicapFactor, so HandicapFactorDisplay shows the unscaled factor (6 in
                        // the example above) while the calculation uses the scaled one (0.1).
                        if (configResultMethod.HiddenFinalMultiply != null)
                        { handicapFactor = handicapFactor * configResultMethod.HiddenFinalMultiply.Value; }
                        if (configResultMethod.HiddenFinalDivide != null)
                        { handicapFactor = handicapFactor / configResultMethod.HiddenFinalDivide.Value; }

                        decimal? baseValueDecimal = null;
                        // Picks the raw number that a Factor-type handicap scales: total seconds
                        // for Time, FinalScore for Points and LapsScore for Laps. Any other result
                        // method, or a missing value, leaves it null, and no result is produced.
                        switch (entryEvent.Class.Course.ResultMethod)
                        {
                            case ResultMethod.Time:
                                if (result.TotalTime != null)
                                {
                                    baseValueDecimal = Convert.ToDecimal(result.TotalTime.Value.TotalSeconds);
                                }
                                break;
                            case ResultMethod.Points:
                                if (result.FinalScore != null)
                                {
                                    baseValueDecimal = result.FinalScore.Value;
                                }
                                break;
                            case ResultMethod.Laps:
                                if (result.LapsScore != null)
                                {
                                    baseValueDecimal = result.LapsScore.Value;
                                }
                                break;
                        }

                        if (baseValueDecimal != null)
                        {
                            decimal handicapAmount;
                            // With Factor the amount grows with the result (0.1 × 3600 s = 360 s);
                            // with Flat the factor itself is the amount, whatever the result was.
                            // An unrecognised factor type throws instead of producing a silent
                            // zero.
                            switch (configResultMethod.FactorType)
                            {
                                case HandicapFactorType.Factor:
                                    handicapAmount = baseValueDecimal.Value * handicapFactor.Value;
                                    break;
                                case HandicapFactorType.Flat:
                                    handicapAmount = handicapFactor.Value;
                                    break;
                                default:
                                    throw new InvalidOperationException("Unknown handicap factor type!");
                            }
                            // Rounding uses the entry's own RoundingType and RoundingPrecision,
                            // and it is applied to the amount before the amount is clamped at zero
                            // and used.
                            handicapAmount = CommonFunctions.ApplyRounding(handicapAmount, configResultMethod.RoundingType, configResultMethod.RoundingPrecision);

                            // ensure no negative times
                            if (handicapAmount < 0)
                            { handicapAmount = 0; }

                            // The same result method as the first switch is used here, so each
                            // branch can read the value that was already checked for null there.
                            // Each branch builds a fresh ResultForCombination, and the incoming
                            // result object is not modified.
                            switch (entryEvent.Class.Course.ResultMethod)
                            {
                                case ResultMethod.Time:
                                    ret = new ResultForCombination(entryEvent.Class.Course, result.TotalTime.Value - TimeSpan.FromSeconds(Convert.ToDouble(handicapAmount)), null, null, null);
                                    break;
                                case ResultMethod.Points:
                                    decimal score = result.FinalScore.Value;
                                    // The direction depends on the course's LowestPointsWins(0)
                                    // answer: the amount is taken off when it returns true and
                                    // added otherwise. With the MountainMarathon2018 points entry,
                                    // handicap 55 gives 10 / 100 = 0.1, so a score of 200 becomes
                                    // 180 or 220.
                                    if (entryEvent.Class.Course.LowestPointsWins(0))
                                    { score -= handicapAmount; }
                                    else
                                    { score += handicapAmount; }
                                    // The points result keeps the original TotalTime alongside the
                                    // adjusted score.
                                    ret = new ResultForCombination(entryEvent.Class.Course, result.TotalTime, score, null, null);
                                    break;
                                case ResultMethod.Laps:
                                    // Laps amounts are always added, since no lowest-wins check is
                                    // made for laps, and the original TotalTime is carried
                                    // through.
                                    ret = new ResultForCombination(entryEvent.Class.Course, result.TotalTime, null, result.LapsScore.Value + handicapAmount, null);
                                    break;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Gives the factor as text for display, before the hidden multiply and divide are applied;
        /// it returns an empty string when there is no class, no matching config or no handicap.
        /// For example, MountainMarathon2018 with handicap 50 shows "5", not 0.05.
        /// </summary>
        public static string HandicapFactorDisplay(EntryEvent entryEvent)
        {
            string ret = string.Empty;
            if (entryEvent.Class != null)
            {
                HandicapTypeConfig.HandicapTypeResultMethod configResultMethod = GetConfigForCourseClass(entryEvent.Class);
                if (configResultMethod != null)
                {
                    decimal? handicapFactor = HandicapFactor(configResultMethod, entryEvent.Entry.Handicap);
                    if (handicapFactor != null)
                    {
                        // An empty or null FactorFormat falls back to the default decimal
                        // ToString; otherwise the format string is passed straight to
                        // decimal.ToString.
                        if (string.IsNullOrEmpty(configResultMethod.FactorFormat))
                        { ret = handicapFactor.Value.ToString(); }
                        else
                        { ret = handicapFactor.Value.ToString(configResultMethod.FactorFormat); }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns null only when the config or the handicap is null; otherwise it always yields a
        /// value, even when HandicapToFactor is null (then the factor is the handicap, possibly
        /// floored).
        /// </summary>
        private static decimal? HandicapFactor(HandicapTypeConfig.HandicapTypeResultMethod configResultMethod, int? handicap)
        {
            if (configResultMethod == null || handicap == null)
            { return null; }

            decimal ret = handicap.Value;
            // Rounds the handicap down to a multiple of the configured step by dividing, flooring
            // and multiplying back. With step 4, 170 becomes 168 and 57 becomes 56; because
            // Math.Floor rounds toward negative infinity, -5 becomes -8.
            if (configResultMethod.FloorHandicapNearestMultiple != null)
            {
                ret = ret / Convert.ToDecimal(configResultMethod.FloorHandicapNearestMultiple.Value);
                ret = Math.Floor(ret);
                ret = ret * Convert.ToDecimal(configResultMethod.FloorHandicapNearestMultiple.Value);
            }
            if (configResultMethod.HandicapToFactor != null)
            {
                // Steps are applied in array order, so the order changes the outcome. For example,
                // with the HighPeakMarathon entry, 168 + (-160) = 8 and then × 0.25 = 2. Objects
                // of any other type leave the running value unchanged.
                foreach (object conversionItem in configResultMethod.HandicapToFactor)
                {
                    if (conversionItem is HandicapTypeConfig.HandicapTypeResultMethodAdd)
                    { ret = ret + (conversionItem as HandicapTypeResultMethodAdd).Value; }
                    if (conversionItem is HandicapTypeConfig.HandicapTypeResultMethodMultiply)
                    { ret = ret * (conversionItem as HandicapTypeResultMethodMultiply).Value;}
                    // Replaces the running value with its reciprocal; a running value of zero
                    // makes the decimal division throw.
                    if (conversionItem is HandicapTypeConfig.HandicapTypeResultMethodReciprocal)
                    { ret = 1 / ret; }
                }
            }
            return ret;
        }

        /// <summary>
        /// Classifies a single course class: None when no config entry matches, HandicapOnly when
        /// the matching entry sets HandicapResultsOnly, and Standard otherwise.
        /// </summary>
        public static HandicapResultType HandicapResultsApply(ICourseClass courseClass)
        {
            HandicapTypeHelper.HandicapResultType ret;
            HandicapTypeConfig.HandicapTypeResultMethod configResultMethod = GetConfigForCourseClass(courseClass);
            if (configResultMethod == null)
            { ret = HandicapResultType.None; }
            else if (configResultMethod.HandicapResultsOnly)
            { ret = HandicapResultType.HandicapOnly; }
            else
            { ret = HandicapResultType.Standard; }
            return ret;
        }

        /// <summary>
        /// Starts from Standard and keeps the lowest classification across all event details, so
        /// one detail with None makes the combined class None. An empty EventDetails list yields
        /// Standard.
        /// </summary>
        public static HandicapResultType HandicapResultsApply(CombinedEventClass combinedEventClass)
        {
            HandicapResultType ret = HandicapResultType.Standard;
            HandicapResultType courseClassEnum;
            foreach (CombinedEventClass.CombinedEventClassEventDetail eventClass in combinedEventClass.EventDetails)
            {
                courseClassEnum = HandicapResultsApply(eventClass.CourseClass);
                // The comparison relies on the declaration order of HandicapResultType, where None
                // < HandicapOnly < Standard.
                if (courseClassEnum < ret)
                { ret = courseClassEnum; }
            }
            return ret;
        }

        public static string HandicapName(ICourseClass courseClass)
        {
            string ret = string.Empty;
            HandicapTypeConfig.HandicapTypeResultMethod configResultMethod = GetConfigForCourseClass(courseClass);
            if (configResultMethod != null)
            { ret = configResultMethod.HandicapName; }
            return ret;
        }

        /// <summary>
        /// Every event detail is checked, and the name from the last detail that has a config wins.
        /// The result is an empty string when the combined class is null or no detail matches.
        /// </summary>
        public static string HandicapName(CombinedEventClass combinedEventClass)
        {
            string ret = string.Empty;
            HandicapTypeConfig.HandicapTypeResultMethod configResultMethod;
            if (combinedEventClass != null)
            {
                foreach (CombinedEventClass.CombinedEventClassEventDetail eventDetail in combinedEventClass.EventDetails)
                {
                    configResultMethod = GetConfigForCourseClass(eventDetail.CourseClass);
                    if (configResultMethod != null)
                    { ret = configResultMethod.HandicapName; }
                }
            }
            return ret;
        }

        public static string HandicapFactorLabel(ICourseClass courseClass)
        {
            string ret = string.Empty;
            HandicapTypeConfig.HandicapTypeResultMethod configResultMethod = GetConfigForCourseClass(courseClass);
            if (configResultMethod != null)
            { ret = configResultMethod.FactorLabel; }
            return ret;
        }

        /// <summary>
        /// Returns null when the class is null or its event has no handicap config. Entries are
        /// checked in config order, and the first one that matches wins. Note that an entry with no
        /// class list matches every class with its result method, so it shadows any later entry
        /// that names specific classes.
        /// </summary>
        private static HandicapTypeConfig.HandicapTypeResultMethod GetConfigForCourseClass(ICourseClass courseClass)
        {
            HandicapTypeConfig.HandicapTypeResultMethod ret = null;
            if (courseClass != null && courseClass.Event.HandicapTypeConfig != null)
            {
                foreach (HandicapTypeConfig.HandicapTypeResultMethod configItem in courseClass.Event.HandicapTypeConfig.HandicapTypeResultMethod)
                {
                    if (configItem.ResultMethod == courseClass.CourseDetails.ResultMethod)
                    {
                        // Both a null array and a zero-length array count as "applies to all
                        // classes of this result method".
                        if ((configItem.CourseClass == null) || (configItem.CourseClass.Length == 0))
                        {
                            ret = configItem;
                            break;
                        }
                        else
                        {
                            foreach (HandicapTypeConfig.HandicapTypeResultMethodCourseClass allowedClasses in configItem.CourseClass)
                            {
                                if (allowedClasses.Name == courseClass.Name)
                                {
                                    ret = configItem;
                                    break;
                                }
                            }
                            // The inner break only leaves the class-name loop, so this check stops
                            // the outer loop at the first matching entry.
                            if (ret != null)
                            { break; }// if ret not null here we must have filled it above, so break
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Validate a proposed configuration
        /// </summary>
        /// <param name="config">the config being validated</param>
        /// <param name="allCoursesAndClasses">comprehensive list of courses and classes</param>
        /// <returns>array of strings of any issues found with the config</returns>
        public static string[] Validate(HandicapTypeConfig.HandicapTypeConfig config, ICourseClass[] allCoursesAndClasses)
        {
            // Issues are gathered as plain messages, and an empty array means none were found.
            // allreadyUsed records every course class that some definition has already claimed, so
            // that overlapping definitions can be reported.
            List<string> ret = new List<string>();
            List<ICourseClass> allreadyUsed = new List<ICourseClass>();
            List<ICourseClass> courseClassesForDefinition;
            foreach (HandicapTypeResultMethod definitition in config.HandicapTypeResultMethod)
            {
                courseClassesForDefinition = new List<ICourseClass>();
                // Only a null CourseClass means every class with the matching result method; an
                // empty array adds no classes.
                if (definitition.CourseClass == null)
                {
                    // add all matchin current courses to answer
                     foreach(ICourseClass courseClass in allCoursesAndClasses)
                    {
                        if (courseClass.CourseDetails.ResultMethod == definitition.ResultMethod)
                        { courseClassesForDefinition.Add(courseClass); }
                    }
                }
                else
                {
                    foreach (HandicapTypeResultMethodCourseClass coursename in definitition.CourseClass)
                    {
                        foreach (ICourseClass course in allCoursesAndClasses)
                        {
                            if (course.Name == coursename.Name)
                            {
                                // A named class whose result method differs is reported and not
                                // claimed. If several entries in allCoursesAndClasses share the
                                // name, each is checked on its own.
                                if (course.CourseDetails.ResultMethod != definitition.ResultMethod)
                                {
                                    ret.Add(coursename.Name + " has the wrong result method");
                                }
                                else
                                { courseClassesForDefinition.Add(course); }
                            }
                        }
                    }
                }
                foreach (ICourseClass courseClass in courseClassesForDefinition)
                {
                    // Each class claimed a second time adds one message, so a class claimed by
                    // three definitions is reported twice. Matching uses the list's default
                    // equality on ICourseClass.
                    if (allreadyUsed.Contains(courseClass))
                    { ret.Add(courseClass.Name + " has more than one configuration"); }
                    else
                    { allreadyUsed.Add(courseClass); }
                }
            }
            return ret.ToArray();
        }
        /// <summary>
        /// Null or empty text, and text without any of the three attribute forms, is returned
        /// unchanged. Otherwise the text is scanned opening tag by opening tag: the tag and
        /// everything before it are copied to the output, each listed attribute is cut out of the
        /// tag, and a matching child element is placed under a HandicapToFactor wrapper.
        /// </summary>
        internal static string PreDeserialise(string configRaw)
        {
            if (string.IsNullOrEmpty(configRaw) == false)
            {
                // Maps each attribute prefix to the element text that replaces it.
                // SubtractFromHandicap becomes an Add whose value gets a leading minus sign, so
                // "90" ends up as Add Value="-90".
                Dictionary<string, string> attributesToElements = new Dictionary<string, string>();
                attributesToElements.Add("AddAfterMultiplication=\"", "<Add Value=\"");
                attributesToElements.Add("MultiplyAfterSubtraction=\"", "<Multiply Value=\"");
                attributesToElements.Add("SubtractFromHandicap=\"", "<Add Value=\"-");

                // This is a quick check over the whole text, and the rewrite below runs only when
                // at least one attribute form appears somewhere.
                bool hasElements = false;
                foreach (string attribute in attributesToElements.Keys)
                {
                    if (configRaw.Contains(attribute))
                    { hasElements = true; }
                }
                if (hasElements)
                {
                    // load setting into memory as will be easier to chop and change
                    string newPropertyData = configRaw;
                    string newPropertyDefinition;

                    // create new string for updated data
                    configRaw = string.Empty;

                    string attributeName, attributeValue;

                    // loop for each HandicapTypeResultMethod
                    while (newPropertyData.Contains("<HandicapTypeResultMethod"))
                    {
                        // transfer leading data to the new return property
                        configRaw = configRaw + newPropertyData.Substring(0, newPropertyData.IndexOf("<HandicapTypeResultMethod") + "HandicapTypeResultMethod".Length + 1);
                        // After the copy, newPropertyData starts right after the tag name, so the
                        // attributes that follow are what gets searched next.
                        newPropertyData = newPropertyData.Substring(newPropertyData.IndexOf("<HandicapTypeResultMethod") + "HandicapTypeResultMethod".Length + 1);

                        // grab the xml between < and > - should be the primary config factors
                        newPropertyDefinition = newPropertyData.Substring(0, newPropertyData.IndexOf(">") + 1);
                        //then clip that opening off main string
                        newPropertyData = newPropertyData.Substring(newPropertyDefinition.Length);

                        // Tracks whether this tag has already been opened up and wrapped, so that
                        // the HandicapToFactor wrapper is added only once per element, however
                        // many attributes it has.
                        bool handicingConveriosnBegun = false;
                        foreach(string attribute in attributesToElements.Keys)
                        {
                            if (newPropertyDefinition.Contains(attribute))
                            {
                                // A self-closing tag is turned into an open tag, and its closing
                                // tag is put at the front of the remaining text. This keeps the
                                // new child elements inside the element, for example `... />`
                                // becomes
                                // `...><HandicapToFactor>…</HandicapToFactor></HandicapTypeResultMethod>`.
                                if (handicingConveriosnBegun == false)
                                {
                                    // if end of opening hendector has a slash, need to shorten
                                    if (newPropertyDefinition.EndsWith("/>"))
                                    { newPropertyDefinition = newPropertyDefinition.Substring(0, newPropertyDefinition.Length - 2) + ">"; newPropertyData = "</HandicapTypeResultMethod>" + newPropertyData; }

                                    // add handicap multipliers opening
                                    newPropertyDefinition = newPropertyDefinition + "<HandicapToFactor>";
                                    // The closing wrapper is prepended before any child elements,
                                    // so the children inserted later end up between the open and
                                    // close tags.
                                    newPropertyData = "</HandicapToFactor>" + newPropertyData;
                                    // never do this twice
                                    handicingConveriosnBegun = true;
                                }
                                // extract out any custom handicap mutiplier stuff from atribuates of HandicapTypeResultMethod.  NB xib not serialising these, so assuming they exist when importing from file
                                attributeValue = newPropertyDefinition.Substring(newPropertyDefinition.IndexOf(attribute) + attribute.Length);
                                // attributeName holds the attribute's value text (the characters
                                // up to the closing quote), not its name. attributeValue then
                                // becomes the rest of the tag after that quote.
                                attributeName = attributeValue.Substring(0, attributeValue.IndexOf("\""));
                                attributeValue = attributeValue.Substring(attributeName.Length + 1);

                                // Removes the attribute and its value from the tag text and keeps
                                // what comes before and after it; a space is left where the
                                // attribute was.
                                newPropertyDefinition =
                                    newPropertyDefinition.Substring(0, newPropertyDefinition.IndexOf(attribute))
                                    + attributeValue;
                                    // Each new element is prepended, so the elements come out in
                                    // the reverse of key enumeration order: the
                                    // SubtractFromHandicap Add first, then the Multiply, then the
                                    // AddAfterMultiplication Add. HandicapFactor applies them in
                                    // that same order.
                                    newPropertyData =
                                        attributesToElements[attribute]
                                        + attributeName
                                        + "\" />"
                                        + newPropertyData;
                            }
                        }
                        // clip off ending from the new property definition and add the updated data back to the config property
                        configRaw = configRaw + newPropertyDefinition;
                    }
                    // culmulative new definition to config property to add back the rest of the prineted config
                    configRaw = configRaw + newPropertyData;
                }
            }
            return configRaw;
        }

        /// <summary>
        /// Builds a fresh config object for a HandicapTypeEnum value passed as an int; any value
        /// other than the three handled here throws. AutoConvertedFrom records which enum value the
        /// config was built from.
        /// </summary>
        internal static HandicapTypeConfig.HandicapTypeConfig OldHandicapTypeConvert(int handicapType)
        {
            HandicapTypeConfig.HandicapTypeConfig ret = new HandicapTypeConfig.HandicapTypeConfig();
            switch (handicapType)
            {
                case (int)HandicapType.HandicapTypeEnum.MountainMarathonOld:
                    ret.AutoConvertedFrom = "MountainMarathonOld";
                    // Two entries, one for Time courses and one for Points courses, so Laps
                    // courses find no config and get no handicap. With handicap 100 the time entry
                    // gives (100 - 90) × 0.5 + 1 = 6, then 6 / 60 = 0.1. The points entry gives
                    // (100 - 90) × 0.15 = 1.5, then 1.5 / 100 = 0.015.
                    ret.HandicapTypeResultMethod = new HandicapTypeResultMethod[2];

                    ret.HandicapTypeResultMethod[0] = new HandicapTypeResultMethod();
                    ret.HandicapTypeResultMethod[0].HandicapName = "Vet";
                    ret.HandicapTypeResultMethod[0].ResultMethod = ResultMethod.Time;
                    ret.HandicapTypeResultMethod[0].FactorLabel = "Min/Hr";
                    ret.HandicapTypeResultMethod[0].FactorType = HandicapFactorType.Factor;
                    // A floor multiple of 1 truncates nothing for an integer handicap, so it
                    // leaves the value unchanged.
                    ret.HandicapTypeResultMethod[0].FloorHandicapNearestMultiple = 1;
                    ret.HandicapTypeResultMethod[0].HandicapToFactor = new object[3];
                    ret.HandicapTypeResultMethod[0].HandicapToFactor[0] = new HandicapTypeResultMethodAdd();
                    (ret.HandicapTypeResultMethod[0].HandicapToFactor[0] as HandicapTypeResultMethodAdd).Value = -90;
                    ret.HandicapTypeResultMethod[0].HandicapToFactor[1] = new HandicapTypeResultMethodMultiply();
                    (ret.HandicapTypeResultMethod[0].HandicapToFactor[1] as HandicapTypeResultMethodMultiply).Value = 0.5M;
                    ret.HandicapTypeResultMethod[0].HandicapToFactor[2] = new HandicapTypeResultMethodAdd();
                    (ret.HandicapTypeResultMethod[0].HandicapToFactor[2] as HandicapTypeResultMethodAdd).Value = 1;
                    ret.HandicapTypeResultMethod[0].HiddenFinalDivide = 60;

                    ret.HandicapTypeResultMethod[1] = new HandicapTypeResultMethod();
                    ret.HandicapTypeResultMethod[1].HandicapName = "Vet";
                    ret.HandicapTypeResultMethod[1].ResultMethod = ResultMethod.Points;
                    ret.HandicapTypeResultMethod[1].FactorLabel = "%";
                    ret.HandicapTypeResultMethod[1].FactorType = HandicapFactorType.Factor;
                    ret.HandicapTypeResultMethod[1].HandicapToFactor = new object[2];
                    ret.HandicapTypeResultMethod[1].HandicapToFactor[0] = new HandicapTypeResultMethodAdd();
                    (ret.HandicapTypeResultMethod[1].HandicapToFactor[0] as HandicapTypeResultMethodAdd).Value = -90;
                    ret.HandicapTypeResultMethod[1].HandicapToFactor[1] = new HandicapTypeResultMethodMultiply();
                    (ret.HandicapTypeResultMethod[1].HandicapToFactor[1] as HandicapTypeResultMethodMultiply).Value = 0.15M;
                    ret.HandicapTypeResultMethod[1].HiddenFinalDivide = 100;
                    break;
                // This is a single Time entry, so Points and Laps courses get no handicap.
                // Handicap 170 floors to 168; then 168 - 160 = 8, × 0.25 = 2, and the hidden
                // divide by 60 gives about 0.0333 before rounding.
                case (int)HandicapType.HandicapTypeEnum.HighPeakMarathon:
                    ret.AutoConvertedFrom = "HighPeakMarathon";
                    ret.HandicapTypeResultMethod = new HandicapTypeResultMethod[1];

                    ret.HandicapTypeResultMethod[0] = new HandicapTypeResultMethod();
                    ret.HandicapTypeResultMethod[0].HandicapName = "Veteran";
                    ret.HandicapTypeResultMethod[0].ResultMethod = ResultMethod.Time;
                    ret.HandicapTypeResultMethod[0].FactorLabel = "Min/Hr";
                    ret.HandicapTypeResultMethod[0].FactorType = HandicapFactorType.Factor;
                    ret.HandicapTypeResultMethod[0].FloorHandicapNearestMultiple = 4;
                    ret.HandicapTypeResultMethod[0].HandicapToFactor = new object[2];
                    ret.HandicapTypeResultMethod[0].HandicapToFactor[0] = new HandicapTypeResultMethodAdd();
                    (ret.HandicapTypeResultMethod[0].HandicapToFactor[0] as HandicapTypeResultMethodAdd).Value = -160;
                    ret.HandicapTypeResultMethod[0].HandicapToFactor[1] = new HandicapTypeResultMethodMultiply();
                    (ret.HandicapTypeResultMethod[0].HandicapToFactor[1] as HandicapTypeResultMethodMultiply).Value = 0.25M;
                    ret.HandicapTypeResultMethod[0].HiddenFinalDivide = 60;
                    break;
                case (int)HandicapType.HandicapTypeEnum.MountainMarathon2018:
                    ret.AutoConvertedFrom = "MountainMarathon2018";
                    ret.HandicapTypeResultMethod = new HandicapTypeResultMethod[2];

                    ret.HandicapTypeResultMethod[0] = new HandicapTypeResultMethod();
                    ret.HandicapTypeResultMethod[0].HandicapName = "Vet";
                    ret.HandicapTypeResultMethod[0].ResultMethod = ResultMethod.Time;
                    ret.HandicapTypeResultMethod[0].FactorLabel = "%";
                    ret.HandicapTypeResultMethod[0].FactorType = HandicapFactorType.Factor;
                    // There is one add step and no multiply, so handicap 50 gives 5, which the
                    // hidden divide by 100 turns into 0.05. The points entry below uses the same
                    // arithmetic.
                    ret.HandicapTypeResultMethod[0].HandicapToFactor = new object[1];
                    ret.HandicapTypeResultMethod[0].HandicapToFactor[0] = new HandicapTypeResultMethodAdd();
                    (ret.HandicapTypeResultMethod[0].HandicapToFactor[0] as HandicapTypeResultMethodAdd).Value = -45;
                    ret.HandicapTypeResultMethod[0].HiddenFinalDivide = 100;

                    ret.HandicapTypeResultMethod[1] = new HandicapTypeResultMethod();
                    ret.HandicapTypeResultMethod[1].HandicapName = "Vet";
                    ret.HandicapTypeResultMethod[1].ResultMethod = ResultMethod.Points;
                    ret.HandicapTypeResultMethod[1].FactorLabel = "%";
                    ret.HandicapTypeResultMethod[1].FactorType = HandicapFactorType.Factor;
                    ret.HandicapTypeResultMethod[1].HandicapToFactor = new object[1];
                    ret.HandicapTypeResultMethod[1].HandicapToFactor[0] = new HandicapTypeResultMethodAdd();
                    (ret.HandicapTypeResultMethod[1].HandicapToFactor[0] as HandicapTypeResultMethodAdd).Value = -45;
                    ret.HandicapTypeResultMethod[1].HiddenFinalDivide = 100;
                    break;
                // Throwing here keeps an unrecognised code from quietly producing an empty config.
                default:
                    throw new InvalidOperationException("Cannot convert Handicap Type config for type: " + handicapType.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Members are compared with "&lt;" when combining event classes, so this declaration order
        /// (None lowest, Standard highest) decides the combined result; reordering the members
        /// would change it.
        /// </summary>
        public enum HandicapResultType
        {
            None,
            HandicapOnly,
            Standard,
        }
    }
}
