/*
 * Pairs an eligibility field with a flag saying whether ineligible entries count as
 * non-competitive, and gives that pair value semantics. Two results are equal when their field
 * names match and their flags match, and the hash code is built from the same two values, so equal
 * results hash alike. Legend and ToString render the pair as the field name followed by a
 * bracketed note: a field named X with the flag set shows as "X (including ineligible as n/c)".
 */
using System;

namespace GaldaVio.SiTimingBase
{
    public class EligibilityFieldResult
    {
        public const string IncludeNonEligibleText = "including ineligible as n/c";
        private const string DontIncludeNonEligibleText = "excluding ineligible";

        private EligibilityConfig.EligibilityField field;
        public EligibilityConfig.EligibilityField Field
        {
            get
            {
                return field;
            }
        }
        private bool includeNonEligibleAsNonComp;
        public bool IncludeNonEligibleAsNonComp
        {
            get
            {
                return includeNonEligibleAsNonComp;
            }
        }

        /// <summary>
        /// Any EligibilityFieldResult goes to the typed overload; any other object falls back to
        /// object's reference equality, which gives false for it.
        /// </summary>
        public override bool Equals(object obj) { 
            if (obj is EligibilityFieldResult) {
                return Equals(obj as EligibilityFieldResult);
            }
            else {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Compares fields by Name only, not by reference, so two distinct field objects with the
        /// same name count as equal. other is dereferenced, so it must not be null; the == operator
        /// screens null before calling here.
        /// </summary>
        public bool Equals(EligibilityFieldResult other)
        {
            return this.field.Name == other.field.Name && this.includeNonEligibleAsNonComp == other.includeNonEligibleAsNonComp;
        }

        public static bool operator==(EligibilityFieldResult x, EligibilityFieldResult y)
        {
            // The casts to object force reference comparison instead of recursing into this
            // operator; the same reference, including both null, is equal.
            if ((object)x == (object)y)
            {
                return true;
            }

            if ((object)x == null || (object)y == null)
            {
                return false;
            }

            return x.Equals(y);
        }

        public static bool operator !=(EligibilityFieldResult x, EligibilityFieldResult y)
        {
            return !(x == y);
        }

        public override int GetHashCode() {
            // XOR of the name hash and the flag hash uses exactly the values Equals compares.
            return this.field.Name.GetHashCode() ^ this.includeNonEligibleAsNonComp.GetHashCode();
        }

        public EligibilityFieldResult(EligibilityConfig.EligibilityField field, bool includeNonEligibleAsNonComp)
        {
            this.field = field;
            this.includeNonEligibleAsNonComp = includeNonEligibleAsNonComp;
        }

        public string Legend
        {
            get
            {
                return field.Name + " (" + (includeNonEligibleAsNonComp ? IncludeNonEligibleText : DontIncludeNonEligibleText) + ")";
            }
        }

        public override string ToString()
        {
            return Legend;
        }
    }
}
