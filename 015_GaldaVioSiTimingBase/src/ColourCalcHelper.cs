using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase {
    public static class ColourCalcHelper {
        #region Fast check for an event

        /// <summary>
        /// Check whether an event applies for colour calculation versus times
        /// </summary>
        /// <param name="eventObj">Event to check</param>
        /// <returns>True if applies</returns>
        public static bool EventApplies(Event eventObj)
        {
            // Only events with a British Orienteering standard membership type qualify, and relays
            // are always excluded.
            return eventObj.CombinedEvent.GetStandardMembershipType(MembershipTypeHelper.Standard.BritishOrienteering) != null && !eventObj.IsRelay;
        }

        #endregion

        #region Course Class Type Stuff

        /// <summary>
        /// Decide whether a course class is colour related, and if so, if it's a white course based on the name.  This
        /// is in addition to the user-specified setting, so return not colour whenever possible.
        /// </summary>
        /// <param name="courseClass">Course class to check</param>
        /// <returns>
        /// <see cref="CourseClassType.Colour"/> if the name starts with a colour, <see cref="CourseClassType.White"/> for
        /// white, and <see cref="CourseClassType.NotColour"/> if not colour at all
        /// </returns>
        public static CourseClassType CourseClassTypeDefault(ICourseClass courseClass)
        {
            if (!CourseClassSortHelper.IsOrienteeringColourCoded(courseClass.Name))
            {
                return CourseClassType.NotColour;
            }
            // The comparison upper-cases the whole name, so only a name that is exactly "white" in
            // any case counts as White. A name that merely starts with white is treated as an
            // ordinary colour.
            if (courseClass.Name.ToUpper() == "WHITE")
            {
                return CourseClassType.White;
            }
            return CourseClassType.Colour;
        }

        /// <summary>
        /// Decide what course type to use, combining <see cref="CourseClassTypeDefault"/>
        /// with the user overridden setting in the <see cref="ICourseClass"/>.
        /// </summary>
        /// <param name="courseClass">Course class</param>
        /// <returns>
        /// User-set option if present, otherwise default based on the name
        /// </returns>
        public static CourseClassType CourseClassTypeToUse(ICourseClass courseClass)
        {
            // A user override always wins, even over a name that is not colour coded.
            if (courseClass.ColourCourseClassTypeOverride != null)
            {
                return courseClass.ColourCourseClassTypeOverride.Value;
            }
            return CourseClassTypeDefault(courseClass);
        }

        #endregion

        #region Results

        /// <summary>
        /// Class to hold the time(s) for different standards per course
        /// </summary>
        public class ColourStandard {
            private string course;
            private Dictionary<StandardType, TimeSpan> times = new Dictionary<StandardType, TimeSpan>();

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="course">Course name</param>
            public ColourStandard(string course)
            {
                this.course = course;
            }

            /// <summary>
            /// Course name
            /// </summary>
            public string Course { get { return course; } }

            /// <summary>
            /// Add a time to the list for this course.  If the time is null, no result will be returned.
            /// </summary>
            /// <param name="type">Type of course e.g. overall, male/female</param>
            /// <param name="time">Winning or equivalent time, or null if none applicable</param>
            public void AddTime(StandardType type, TimeSpan? time)
            {
                if (time != null)
                {
                    // Dictionary.Add throws if the same StandardType is added twice to one course.
                    times.Add(type, (TimeSpan)time);
                }
            }

            /// <summary>
            /// Get the time for a standard type on this course
            /// </summary>
            /// <param name="type">Type of course e.g. overall, male/female</param>
            /// <returns>Time, or null if none</returns>
            public TimeSpan? GetTime(StandardType type)
            {
                if (times.ContainsKey(type))
                {
                    return times[type];
                }
                return null;
            }

            /// <summary>
            /// Get a readable name to display to the user, combining the non-standard type
            /// name such as male, with the result
            /// </summary>
            /// <param name="type">Standard type</param>
            /// <returns>Formatted name</returns>
            public string Name(StandardType type)
            {
                string joined = " standard";
                switch (type)
                {
                    case StandardType.Colour:
                        return Course + joined;
                    default:
                        // For example, Men gives the enum name formatted by FormatEnumName, then
                        // "'s standard".
                        return Base.CommonFunctions.FormatEnumName(type.ToString()) + "'s" + joined;
                }
            }
        }

        #region Eligibility check m/w

        /// <summary>
        /// Check a category is eligible for the colour standard type
        /// </summary>
        /// <param name="type">Standard type to check</param>
        /// <param name="category">Competitor's course</param>
        /// <returns>True if eligible</returns>
        public static bool CategoryCheck(StandardType type, string category)
        {
            switch (type)
            {
                case StandardType.Colour:
                    return true;
                case StandardType.Men:
                    // The match is case-sensitive on the first letter. A null category is never
                    // eligible for the Men or Women standards.
                    return category != null && category.StartsWith("M");
                case StandardType.Women:
                    return category != null && category.StartsWith("W");
                default:
                    return false;
            }
        }

        #endregion

        /// <summary>
        /// Type to combine <see cref="ColourStandard"/> with <see cref="EntryEvent"/> results, to extend <see cref="ColourStandard.Course"/>
        /// with the <see cref="StandardType"/>.
        /// </summary>
        /// <returns>Standard defining the time to use for the course, or null if none due to no relevant results</returns>
        public static ColourStandard GetStandardCourse(ICourseClass courseClass, bool mensAndWomens, EntryEvent[] results)
        {
            switch(CourseClassTypeToUse(courseClass)){
                case CourseClassType.NotColour:
                    return null;
                case CourseClassType.White:
                    ColourStandard white = new ColourStandard(courseClass.Name);
                    // White courses share one time across all types. With men and women split,
                    // both get the same time because no category filter is applied.
                    TimeSpan? arbitraryTimeWhite = CalcTimeAllFinishers(results);
                    if (!mensAndWomens)
                    {
                        white.AddTime(StandardType.Colour, arbitraryTimeWhite);
                    }
                    else
                    {
                        white.AddTime(StandardType.Men, arbitraryTimeWhite);
                        white.AddTime(StandardType.Women, arbitraryTimeWhite);
                    }
                    return white;
                case CourseClassType.Colour:
                    ColourStandard colour = new ColourStandard(courseClass.Name);
                    if (!mensAndWomens)
                    {
                        // A type whose results give null adds no entry, so GetTime returns null
                        // for it.
                        colour.AddTime(StandardType.Colour, CalcTimeHalfOr150Percent(results, StandardType.Colour));
                    }
                    else
                    {
                        colour.AddTime(StandardType.Men, CalcTimeHalfOr150Percent(results, StandardType.Men));
                        colour.AddTime(StandardType.Women, CalcTimeHalfOr150Percent(results, StandardType.Women));
                    }
                    return colour;
            }

            //shouldn't get here
            return null;
        }

        #endregion
        #region Time is competitive or not
        /// <summary>
        /// Check whether a result is competitive for colour calculation purposes, by delegating
        /// to <see cref="EntryEvent.GetCompetitive(CompetitiveFlags)"/> with the appropriate flags.
        /// </summary>
        /// <seealso cref="Competitive"/>
        /// <param name="result">Result for a given entry</param>
        /// <returns>True unless any failure appropriate for colour calculation</returns>
        public static bool IsCompetitiveForColourCalc(EntryEvent result)
        {
            // CompetitiveFlags.Results decides which failures exclude an entry. Disqualification
            // is checked separately by the callers.
            return result.GetCompetitive(CompetitiveFlags.Results);
        }
        #endregion


        #region Colour Calc Time functions


        /// <summary>
        /// For white courses, just get the last non-disq
        /// </summary>
        /// <param name="results">Results, in any order</param>
        /// <returns>Timespan of a completed non-disq result, or null</returns>
        private static TimeSpan? CalcTimeAllFinishers(EntryEvent[] results)
        { //return the last non-disq result, or null if none
            // Walks from the end, so the last competitive, non-disqualified result in the array is
            // returned.
            for (int i = results.Length - 1; i >= 0; i--)
            {
                if (!results[i].Result.Disq && IsCompetitiveForColourCalc(results[i]) && results[i].Result.TotalTime != null)
                {
                    var time = results[i].Result.TotalTime;
                    return (TimeSpan)time;
                }
            }
            return null;
        }


        /// <summary>
        /// Rules for colour coded courses
        /// </summary>
        /// <param name="results"></param>
        /// <param name="type">Standard type of result to pick the category to filter from</param>
        /// <returns>Null if no results, otherwise the median result or 150% of the winning time, whichever is longest</returns>
        private static TimeSpan? CalcTimeHalfOr150Percent(EntryEvent[] results, StandardType type)
        {
            List<TimeSpan?> allCompetitors = new List<TimeSpan?>();
            // This is overwritten on every finisher, so after the loop it holds the last
            // finisher's time in array order, not the first.
            TimeSpan winningTimeFirst = TimeSpan.Zero;
            foreach (var e in results)
            {
                // Non-competitive entries are skipped entirely. Competitive ones without a valid
                // time still count as a null entry, so they lengthen the list used for the median.
                if (IsCompetitiveForColourCalc(e) && CategoryCheck(type, e.Entry.Category))
                {
                    if (!e.Result.Disq && e.Result.TotalTime != null)
                    {
                        allCompetitors.Add(e.Result.TotalTime);
                        winningTimeFirst = (TimeSpan)e.Result.TotalTime;
                    }
                    else
                    {
                        allCompetitors.Add(null);
                    }
                }
            }

            // Index 0 is taken as the winner, so results are expected fastest first. A null first
            // entry means nobody in the category finished, and no standard is set.
            if (allCompetitors.Count == 0 || allCompetitors[0] == null)
            {
                //no results, no colours
                return null;
            }

            //the time of the winning competitor, rounded to nearest second, multiplied by 1.5
            TimeSpan timefiftypc = TimeSpan.FromSeconds((int)Math.Round(allCompetitors[0].Value.TotalSeconds * 1.5, MidpointRounding.AwayFromZero));

            //“...If this time is longer than ... or equal to the median (or lower of the two median times in the case of an even number of competitors in the class), the longer of the two times is used as the class winners' time.”
            //The median time if the first is non-null
            TimeSpan timeMedian = TimeSpan.Zero;
            if (allCompetitors.Count >= 2)
            {
                // This gives the 1-based median position, rounded up. For example, a count of 5
                // gives 3 (the middle one), and a count of 4 gives 2 (the lower of the two middle
                // times).
                int medianPos = allCompetitors.Count / 2;
                if (medianPos * 2 < allCompetitors.Count)
                {
                    medianPos++;
                }
                // When the median slot holds a non-finisher, this uses winningTimeFirst, which is
                // the last finishing time collected.
                if (allCompetitors[medianPos - 1] != null)
                {
                    timeMedian = (TimeSpan)allCompetitors[medianPos - 1];
                }
                else
                {
                    timeMedian = winningTimeFirst;
                }
            }

            // A tie returns the 150% time. For example, a 1234.4 s winner gives 1234.4 × 1.5 =
            // 1851.6, rounded to 1852 s; a median of 1900 s would be returned instead.
            if (timeMedian > timefiftypc)
            {
                return timeMedian;
            }
            return timefiftypc;
        }
        #endregion

        #region Options for colour calculation
        /// <summary>
        /// NotColour gives no standard. White uses a finisher's time, and Colour uses the median or
        /// 150% rule.
        /// </summary>
        public enum CourseClassType
        {
            NotColour, White, Colour
        }

        /// <summary>
        /// E.g. the best result in each category.  M and W only applicable if both male and female courses used.
        /// </summary>
        public enum StandardType { Colour, Men, Women }



        #endregion
    }
}
