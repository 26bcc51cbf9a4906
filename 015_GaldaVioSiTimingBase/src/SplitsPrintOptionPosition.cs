/*
 * Represents each position-printing choice in SplitsPrintOptions as four flags: course, category,
 * combined event and handicap. It converts between those flags and enum members named
 * IncludePosition_ followed by four lowercase true/false parts. StandardOrder lists all sixteen
 * flag combinations, and FromSplitsPrintOptions extracts the ones set in a flags value. ToString
 * builds the question text for a choice and reads the category label from the event. Equality and
 * hashing look only at the four flags, never at the event.
 */
using GaldaVio.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GaldaVio.SiTimingBase
{
    public class SplitsPrintOptionPosition
    {
        /// <summary>
        /// ReferenceEquals and the object casts avoid calling this operator recursively. Two nulls
        /// are equal; one null and one instance are not.
        /// </summary>
        public static bool operator ==(SplitsPrintOptionPosition x, SplitsPrintOptionPosition y)
        {
            if (Object.ReferenceEquals(x, y))
                return true;
            if (((object)x == null) || ((object)y == null))
                return false;
            return x.Equals(y);
        }

        public static bool operator !=(SplitsPrintOptionPosition x, SplitsPrintOptionPosition y)
        {
            return !(x == y);
        }

        private const string EnumStartsWith = "IncludePosition_";
        
        public static SplitsPrintOptionPosition FromSplitsPrintOption(Event eventObj, SplitsPrintOptions option)
        {
            string optionStr = option.ToString();
            // Options whose names lack the prefix, such as PrintLogo, return null so callers can
            // tell them apart from position options.
            if (!optionStr.StartsWith(EnumStartsWith))
                return null;

            string[] parts = optionStr.Substring(EnumStartsWith.Length).Split("_".ToCharArray());
            // Parts are read in the order course, category, combined event, handicap, which is the
            // order ToSplitsPrintOption writes them. Example: a name ending in
            // _false_true_false_false yields a position that is category-only.
            return new SplitsPrintOptionPosition(eventObj, bool.Parse(parts[0]), bool.Parse(parts[1]), bool.Parse(parts[2]), bool.Parse(parts[3]));
        }

        public static SplitsPrintOptionPosition[] StandardOrder(Event eventObj)
        {
            List<SplitsPrintOptionPosition> retVal = new List<SplitsPrintOptionPosition>();

            // Combined event is the outermost loop and handicap the innermost, in sixteen entries.
            // So the first four are non-combined, non-course positions: plain, handicap, category,
            // then category with handicap.
            for (int isCombinedEvent = 0; isCombinedEvent <= 1; isCombinedEvent++)
                for (int isCourse = 0; isCourse <= 1; isCourse++)
                    for (int isCategory = 0; isCategory <= 1; isCategory++)
                        for (int isHandicap = 0; isHandicap <= 1; isHandicap++)
                            retVal.Add(new SplitsPrintOptionPosition(eventObj, isCourse != 0, isCategory != 0, isCombinedEvent != 0, isHandicap != 0));

            return retVal.ToArray();
        }

        public static SplitsPrintOptionPosition[] FromSplitsPrintOptions(Event eventObj, SplitsPrintOptions options)
        {
            List<SplitsPrintOptionPosition> retVal = new List<SplitsPrintOptionPosition>();

            foreach (SplitsPrintOptions possibleOption in Enum.GetValues(typeof(SplitsPrintOptions)))
            {
                // This is a bitwise test, so an enum value of zero never matches. Results follow
                // the order of Enum.GetValues, not StandardOrder.
                if ((options & possibleOption) > 0)
                {
                    SplitsPrintOptionPosition position = FromSplitsPrintOption(eventObj, possibleOption);
                    if (position != null)
                        retVal.Add(position);
                }
            }

            return retVal.ToArray();
        }

        private Event eventObj;
        private bool isCourse, isCategory, isCombinedEvent, isHandicap;
        
        public SplitsPrintOptionPosition(Event eventObj, bool isCourse, bool isCategory, bool isCombinedEvent, bool isHandicap)
        {
            this.eventObj = eventObj;
            this.isCourse = isCourse;
            this.isCategory = isCategory;
            this.isCombinedEvent = isCombinedEvent;
            this.isHandicap = isHandicap;
        }

        public bool IsCourse { get { return this.isCourse; } }
        public bool IsCategory { get { return this.isCategory; } }
        public bool IsCombinedEvent { get { return this.isCombinedEvent; } }
        public bool IsHandicap { get { return this.isHandicap; } }
        
        public SplitsPrintOptions ToSplitsPrintOption()
        {
            // String.Join renders the bools as True/False, and ToLower turns True_False_False_True
            // into true_false_false_true. Enum.Parse is case-sensitive here, so a combination with
            // no member of exactly that name throws.
            return (SplitsPrintOptions)Enum.Parse(typeof(SplitsPrintOptions), EnumStartsWith +
                                                    String.Join("_", new bool[]{ this.IsCourse, this.IsCategory, this.IsCombinedEvent, this.IsHandicap }).ToLower());
        }

        public override string ToString()
        {
            StringBuilder strRetVal = new StringBuilder();
            strRetVal.Append("Show ");
            
            if (this.IsCombinedEvent)
                strRetVal.Append("Overall ");

            if (this.IsHandicap)
                strRetVal.Append("Handicap ");
            
            strRetVal.Append("Position ");
            if (this.IsCategory)
            {
                strRetVal.Append("in ");
                // The category branch needs eventObj and its CombinedEvent to be non-null.
                // Example: with no category label set, a combined, handicap, category and course
                // position reads Show Overall Handicap Position in Category within Course?
                if (this.eventObj.CombinedEvent.CategoryType != null)
                    strRetVal.Append(this.eventObj.CombinedEvent.CategoryType.Label);
                else
                    strRetVal.Append("Category");
                strRetVal.Append(" within ");
                if (this.IsCourse)
                    strRetVal.Append("Course");
                else
                    strRetVal.Append("Class");
            }
            else if (this.IsCourse)
                strRetVal.Append("on Course");
            else
                strRetVal.Append("in Class");

            strRetVal.Append("?");

            return strRetVal.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj is SplitsPrintOptionPosition)
                return this.Equals((SplitsPrintOptionPosition)obj);

            return base.Equals(obj);
        }

        /// <summary>
        /// Ignores eventObj, so positions from different events with the same four flags compare
        /// equal.
        /// </summary>
        public bool Equals(SplitsPrintOptionPosition other)
        {
            return (this.isCourse == other.isCourse &&
                    this.isCategory == other.isCategory &&
                    this.isCombinedEvent == other.isCombinedEvent &&
                    this.isHandicap == other.isHandicap);
        }

        public override int GetHashCode()
        {
            // Each bool hashes to 0 or 1, so the XOR is the parity of the true flags. Equal
            // positions therefore always get equal hashes.
            return this.isCourse.GetHashCode() ^ this.isCategory.GetHashCode() ^ this.isCombinedEvent.GetHashCode() ^ this.isHandicap.GetHashCode();
        }
    }
}
