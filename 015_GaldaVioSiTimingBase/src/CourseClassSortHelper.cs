/*
 * Orders courses and classes for display using a chain of tie-breakers. A class or course's
 * explicit SortIndex comes first, then optionally its course, then name rules recognised by
 * CompareOrienteering, then a natural alphanumeric comparison. CompareOrienteering tries each name
 * pattern in turn: gender plus age (with suffix and trailing number), gender plus a UKULAge name,
 * then colour names with an optional prefix. Whether the course step and the name rules apply is
 * read from the CourseClassSortOptions flags on the event's CombinedEvent.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static class CourseClassSortHelper
    {
        /// <summary>
        /// CompareOrienteering compares these values by their declared order, so moving a member
        /// changes the sort order.
        /// </summary>
        public enum UKULAge
        {
            YJ,
            J,
            O,
            V,
            SV,
            UV,
            HV
        }

        public class UKUL
        {
            public UKUL(Gender gender, UKULAge age)
            {
                this.Gender = gender;
                this.Age = age;
            }

            public Gender Gender { get; private set; }

            public UKULAge Age { get; private set; }
        }

        /// <summary>
        /// A flags enum, so both options can be set at once and each is tested with HasFlag.
        /// </summary>
        [Flags]
        public enum CourseClassSortOptions
        {
            None = 0,
            SortClassesByCourseFirst = 1,
            SortOrienteeringAutomatic = 2
        }

        /// <summary>
        /// Suffixes listed here sort in this order. Any suffix not listed sorts after all of them.
        /// </summary>
        private static readonly string[] AgeBasedSuffixOrder = new[] { "E", "A", "L", "S", "B", "V", "C", "N" };
        /// <summary>
        /// Colour names in sort order. GetColourIndex takes the first entry found in a name, so the
        /// order also decides matches when a name contains more than one colour.
        /// </summary>
        private static readonly string[] Colours = new[] { "BLACK", "BROWN", "BLUE", "GREEN", "RED", "ORANGE", "YELLOW", "WHITE" };
        /// <summary>
        /// Text allowed before a colour, in sort order. The empty entry is a bare colour, so "Long
        /// Blue" sorts before "Blue", which sorts before "Short Blue".
        /// </summary>
        private static readonly string[] ColourPrefixOrder = new[] { "LONG", "", "SHORT", "VERY SHORT", "LIGHT" };

        /// <summary>
        /// IComparer used to sort classes. Courses are compared before names when the option is set
        /// or when anyTrueClasses is false.
        /// </summary>
        internal class ClassSorter : IComparer<Class>
        {
            private Event eventObj;
            private bool anyTrueClasses;

            public ClassSorter(Event eventObj, bool anyTrueClasses)
            {
                this.eventObj = eventObj;
                this.anyTrueClasses = anyTrueClasses;
            }

            public int Compare(Class x, Class y)
            {
                // The options are read from x's event only, so both classes are assumed to share
                // one CombinedEvent.
                return CourseClassSortHelper.Compare(x, y, x.Event.CombinedEvent.CourseClassSortOptions.HasFlag(CourseClassSortOptions.SortClassesByCourseFirst) || !anyTrueClasses);
            }
        }

        internal static int CompareCourses(Course x, Course y)
        {
            // Courses are never compared by their own course details, which would recurse.
            return Compare(x, y, false);
        }

        /// <summary>
        /// Each step runs only while all earlier steps tie, so SortIndex always has the final say.
        /// Names tie only when they are equal or split into the same parts.
        /// </summary>
        private static int Compare(ICourseClass x, ICourseClass y, bool doCourseSort)
        {
            int r = x.SortIndex.CompareTo(y.SortIndex);

            if (r == 0)
            {
                if (doCourseSort)
                {
                    r = CompareCourses(x.CourseDetails, y.CourseDetails);
                }
            }

            if (r == 0)
            {
                // The flag is taken from x alone. When CompareOrienteering finds no pattern it
                // returns 0, which passes the decision to the alphanumeric step.
                if (x.Event.CombinedEvent.CourseClassSortOptions.HasFlag(CourseClassSortOptions.SortOrienteeringAutomatic))
                {
                    r = CompareOrienteering(x.Name, y.Name);
                }
            }

            if (r == 0)
            {
                r = CompareAlphanumeric(x.Name, y.Name);
            }

            return r;
        }

        /// <summary>
        /// Compares part by part. Parts that both parse as integers compare numerically, and all
        /// others compare as upper-cased strings. For "M10" and "M9", the parts ["M","10"] and
        /// ["M","9"] tie on "M", then 10 &gt; 9, so "M9" comes first. When every shared part ties,
        /// the name with fewer parts sorts first.
        /// </summary>
        private static int CompareAlphanumeric(string x, string y)
        {
            if (x == y)
            {
                return 0;
            }

            int r = 0;
            string[] px = SplitParts(x);
            string[] py = SplitParts(y);

            for (int i = 0; i < Math.Min(px.Length, py.Length); i++)
            {
                string ox = px[i];
                string oy = py[i];
                int oix, oiy;
                if (int.TryParse(ox, out oix) && int.TryParse(oy, out oiy))
                {
                    r = oix.CompareTo(oiy);
                }
                else
                {
                    r = ox.ToUpper().CompareTo(oy.ToUpper());
                }

                if (r != 0)
                {
                    break;
                }
            }

            if (r == 0)
            {
                r = px.Length.CompareTo(py.Length);
            }

            return r;
        }

        /// <summary>
        /// Splits a name into runs of decimal digits and runs of other characters. Space separators
        /// end a run and are dropped. For "Men 21A" the space ends "Men", the digits form "21", and
        /// the letter "A" closes that digit run, giving ["Men","21","A"].
        /// </summary>
        private static string[] SplitParts(string input)
        {
            List<string> l = new List<string>();
            bool digit = false;
            List<char> c = new List<char>();
            foreach (char ch in input.ToCharArray())
            {
                switch (char.GetUnicodeCategory(ch))
                {
                    case System.Globalization.UnicodeCategory.DecimalDigitNumber:
                        // Only a switch from letters to digits closes a run. Consecutive digits
                        // keep building the same part.
                        if (c.Count > 0 && !digit)
                        {
                            l.Add(new string(c.ToArray()));
                            c.Clear();
                        }
                        c.Add(ch);
                        digit = true;
                        break;

                    case System.Globalization.UnicodeCategory.SpaceSeparator:
                        if (c.Count > 0)
                        {
                            l.Add(new string(c.ToArray()));
                            c.Clear();
                        }
                        break;

                    default:
                        if (c.Count > 0)
                        {
                            // A run that was collecting digits is closed before a non-digit
                            // starts. A letter run keeps growing.
                            if (digit)
                            {
                                l.Add(new string(c.ToArray()));
                                c.Clear();
                            }
                        }
                        c.Add(ch);
                        digit = false;
                        break;
                }
            }

            // Adds the last run, which no following character closed. An empty or all-space input
            // gives an empty array.
            if (c.Count > 0)
            {
                l.Add(new string(c.ToArray()));
            }

            return l.ToArray();
        }

        /// <summary>
        /// Returns 0 when neither name fits a pattern, or when every applicable field ties.
        /// </summary>
        private static int CompareOrienteering(string x, string y)
        {
            if (x == y)
            {
                return 0;
            }

            int r = 0;
            var ox = AgeBased.GetOrienteeringAgeBased(x);
            var oy = AgeBased.GetOrienteeringAgeBased(y);

            // A name that fits the age pattern always sorts before one that does not. The UKUL and
            // colour patterns are tried only when neither name fits.
            if (ox != null && oy == null)
            {
                r = -1;
            }
            else if (ox == null && oy != null)
            {
                r = 1;
            }
            else if (ox != null && oy != null)
            {
                r = ox.Gender.CompareTo(oy.Gender);
                if (r == 0)
                {
                    // A name with no age (the OPEN form) sorts as age 22, so "M21" comes before
                    // "MOpen", and "MOpen" before "M35".
                    int px = ox.Age.HasValue ? ox.Age.Value : 22;
                    int py = oy.Age.HasValue ? oy.Age.Value : 22;
                    r = px.CompareTo(py);
                }
                if (r == 0)
                {
                    // A name with a suffix comes before the same name without one. For example,
                    // "M21A" sorts before "M21".
                    if (!string.IsNullOrEmpty(ox.Suffix) && string.IsNullOrEmpty(oy.Suffix))
                    {
                        r = -1;
                    }
                    else if (string.IsNullOrEmpty(ox.Suffix) && !string.IsNullOrEmpty(oy.Suffix))
                    {
                        r = 1;
                    }
                    else if (!string.IsNullOrEmpty(ox.Suffix) && !string.IsNullOrEmpty(oy.Suffix))
                    {
                        int? pos1 = GetAgeBasedSuffixIndex(ox.Suffix);
                        int? pos2 = GetAgeBasedSuffixIndex(oy.Suffix);

                        if (pos1 == null && pos2 == null)
                        {
                            // Used only when neither suffix is listed in AgeBasedSuffixOrder.
                            r = ox.Suffix.CompareTo(oy.Suffix);
                        }
                        else if (pos1 != null && pos2 == null)
                        {
                            r = -1;
                        }
                        else if (pos1 == null && pos2 != null)
                        {
                            r = 1;
                        }
                        else
                        {
                            r = pos1.Value.CompareTo(pos2.Value);
                        }
                    }
                }
                if (r == 0)
                {
                    // Having no trailing number sorts first, so "W21A" comes before "W21A2".
                    if (ox.Number == null && oy.Number == null)
                    {
                        r = 0;
                    }
                    else if (ox.Number != null && oy.Number == null)
                    {
                        r = 1;
                    }
                    else if (ox.Number == null && oy.Number != null)
                    {
                        r = -1;
                    }
                    else
                    {
                        r = ox.Number.Value.CompareTo(oy.Number.Value);
                    }
                }
            }
            else
            {
                // Reached only when neither name fits the age pattern.
                var uox = GetOrienteeringUKUL(x);
                var uoy = GetOrienteeringUKUL(y);

                if (uox != null && uoy == null)
                {
                    r = -1;
                }
                else if (uox == null && uoy != null)
                {
                    r = 1;
                }
                else if (uox != null && uoy != null)
                {
                    // Age in enum order is compared before gender, the reverse of the priority
                    // used for the age pattern.
                    r = uox.Age.CompareTo(uoy.Age);
                    if (r == 0)
                    {
                        r = uox.Gender.CompareTo(uoy.Gender);
                    }
                }
                else
                {
                    // Reached only when neither name fits the age or UKUL pattern. Colour names
                    // come before others, then follow the Colours order, then the prefix order. A
                    // prefix that is not listed sorts after all listed ones.
                    int? px = GetColourIndex(x);
                    int? py = GetColourIndex(y);

                    if (px != null && py == null)
                    {
                        r = -1;
                    }
                    else if (px == null && py != null)
                    {
                        r = 1;
                    }
                    else if (px != null && py != null)
                    {
                        r = px.Value.CompareTo(py.Value);
                        if (r == 0)
                        {
                            int? opx = GetColourPrefixIndex(x, px.Value);
                            int? opy = GetColourPrefixIndex(y, py.Value);

                            if (opx != null && opy == null)
                            {
                                r = -1;
                            }
                            else if (opx == null && opy != null)
                            {
                                r = 1;
                            }
                            else if (opx != null && opy != null)
                            {
                                r = opx.Value.CompareTo(opy.Value);
                            }
                        }
                    }
                }
            }
            return r;
        }

        private static int? GetAgeBasedSuffixIndex(string suffix)
        {
            for (int i = 0; i < AgeBasedSuffixOrder.Length; i++)
            {
                if (AgeBasedSuffixOrder[i] == suffix)
                {
                    return i;
                }
            }
            return null;
        }

        internal class AgeBased
        {
            /// <summary>
            /// Returns null for names shorter than three characters, names with no leading gender
            /// letter, and names whose next two characters do not parse as an integer. For example,
            /// "H35B1" gives Male, age 35, suffix "B" and number 1.
            /// </summary>
            public static AgeBased GetOrienteeringAgeBased(string name)
            {
                if (name.Length < 3)
                {
                    return null;
                }

                Gender? gender = null;

                string gc = name.Substring(0, 1).ToUpper();
                if (gc == "M" || gc == "H")
                {
                    gender = Gender.Male;
                }
                if (gc == "W" || gc == "D")
                {
                    gender = Gender.Female;
                }

                if (gender == null)
                {
                    return null;
                }

                // "OPEN" is matched case-insensitively right after the gender letter, and the age
                // is left null.
                if (name.Length >= 5 && name.Substring(1, 4).ToUpper() == "OPEN")
                {
                    return SplitSuffixAndNumber(gender.Value, null, name.Substring(5));
                }
                else
                {
                    int age;
                    if (!int.TryParse(name.Substring(1, 2), out age))
                    {
                        return null;
                    }
                    return SplitSuffixAndNumber(gender.Value, age, name.Substring(3));
                }
            }

            /// <summary>
            /// Moves characters from the end of remainingString into the number while
            /// CommonFunctions.IsInt32 accepts them. The characters left over become the suffix,
            /// which may be empty.
            /// </summary>
            private static AgeBased SplitSuffixAndNumber(Gender gender, int? age, string remainingString)
            {
                string suffix = remainingString;
                string n = string.Empty;
                while (suffix.Length > 0 && CommonFunctions.IsInt32(suffix.Substring(suffix.Length - 1, 1)))
                {
                    n = suffix.Substring(suffix.Length - 1, 1) + n;
                    suffix = suffix.Substring(0, suffix.Length - 1);
                }
                int? number = null;
                if (!string.IsNullOrEmpty(n))
                {
                    number = int.Parse(n);
                }
                return new AgeBased(gender, age, suffix, number);
            }

            private AgeBased(Gender gender, int? age, string suffix, int? number)
            {
                this.Gender = gender;
                this.Age = age;
                this.Suffix = suffix;
                this.Number = number;
            }

            public Gender Gender { get; private set; }

            public int? Age { get; private set; }

            public string Suffix { get; private set; }

            public int? Number { get; private set; }
        }

        /// <summary>
        /// Returns a UKUL only when the first letter is M or W and all the remaining text parses
        /// case-insensitively as a UKULAge member name. Otherwise it returns null.
        /// </summary>
        public static CourseClassSortHelper.UKUL GetOrienteeringUKUL(string name)
        {
            if (name.Length < 2)
            {
                return null;
            }

            Gender? gender = null;

            string gc = name.Substring(0, 1).ToUpper();
            if (gc == "M")
            {
                gender = Gender.Male;
            }
            if (gc == "W")
            {
                gender = Gender.Female;
            }

            if (gender == null)
            {
                return null;
            }

            UKULAge age;
            if (!Enum.TryParse(name.Substring(1), true, out age))
            {
                return null;
            }

            return new UKUL(gender.Value, age);
        }

        /// <summary>
        /// True only when the whole name, with spaces removed and upper-cased, is exactly a listed
        /// prefix followed by the colour. "Very Short Green" matches, but "Green 2" does not.
        /// </summary>
        internal static bool IsOrienteeringColourCoded(string name)
        {
            int? index = GetColourIndex(name);

            if (index == null)
            {
                return false;
            }

            int? prefixIndex = GetColourPrefixIndex(name, index.Value);
            if (prefixIndex == null)
            {
                return false;
            }

            string matchedName = (ColourPrefixOrder[prefixIndex.Value] + Colours[index.Value]).Replace(" ", string.Empty);

            return (matchedName == name.Replace(" ", string.Empty).ToUpper());
        }

        /// <summary>
        /// Matching is a case-insensitive substring test, so the colour may appear anywhere in the
        /// name.
        /// </summary>
        private static int? GetColourIndex(string name)
        {
            for (int i = 0; i < Colours.Length; i++)
            {
                if (name.ToUpper().Contains(Colours[i]))
                {
                    return i;
                }
            }
            return null;
        }

        private static int? GetColourPrefixIndex(string name, int colourIndex)
        {
            // Takes the text before the first occurrence of the colour and trims it before
            // comparing it with the list. This needs a colourIndex that GetColourIndex found in
            // this same name. Otherwise IndexOf returns -1 and Substring throws.
            string p = name.ToUpper().Substring(0, name.ToUpper().IndexOf(Colours[colourIndex])).Trim();
            for (int i = 0; i < ColourPrefixOrder.Length; i++)
            {
                if (ColourPrefixOrder[i] == p)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps integer values 0 to 7 onto option flags. Values 1 to 3 give
        /// SortOrienteeringAutomatic, 6 gives SortClassesByCourseFirst, and every other value,
        /// including values outside 0 to 7, gives None.
        /// </summary>
        internal static CourseClassSortOptions ConvertOldCourseClassSortType(CombinedEvent combinedEvent, int oldValue)
        {
            switch (oldValue)
            {
                case 0:
                    return CourseClassSortOptions.None;
                case 1:
                    return CourseClassSortOptions.SortOrienteeringAutomatic;
                case 2:
                    return CourseClassSortOptions.SortOrienteeringAutomatic;
                case 3:
                    return CourseClassSortOptions.SortOrienteeringAutomatic;
                case 4:
                    return CourseClassSortOptions.None;
                case 5:
                    return CourseClassSortOptions.None;
                case 6:
                    return CourseClassSortOptions.SortClassesByCourseFirst;
                case 7:
                    return CourseClassSortOptions.None;
                default:
                    return CourseClassSortOptions.None;
            }
        }
    }
}
