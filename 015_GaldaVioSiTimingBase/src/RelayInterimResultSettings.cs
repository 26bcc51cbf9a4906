/*
 * Holds the settings for one relay interim result: a leg number, a ControlMasterInterimResultVisit
 * and whether to exclude those not reached. It is an immutable value compared by all three.
 */
namespace GaldaVio.SiTimingBase
{
    public class RelayInterimResultSettings
    {
        /// <summary>
        /// The reference check covers both arguments being null; the object casts keep the null
        /// tests from calling this operator again.
        /// </summary>
        public static bool operator ==(RelayInterimResultSettings x, RelayInterimResultSettings y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            if ((object)x == null || (object)y == null)
            {
                return false;
            }

            return x.Equals(y);
        }

        public static bool operator !=(RelayInterimResultSettings x, RelayInterimResultSettings y)
        {
            return !(x == y);
        }

        public RelayInterimResultSettings(int legNumber, ControlMasterInterimResultVisit interim, bool excludeThoseNotReached)
        {
            LegNumber = legNumber;
            Interim = interim;
            ExcludeThoseNotReached = excludeThoseNotReached;
        }

        public int LegNumber { get; private set; }

        public ControlMasterInterimResultVisit Interim { get; private set; }

        public bool ExcludeThoseNotReached { get; private set; }

        /// <summary>
        /// Any other type falls back to base reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is RelayInterimResultSettings)
            {
                return this.Equals(obj as RelayInterimResultSettings);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Interim is compared with ==, so two settings match only when that comparison holds for
        /// their interims as well as for leg and flag.
        /// </summary>
        public bool Equals(RelayInterimResultSettings other)
        {
            return this.LegNumber == other.LegNumber && this.Interim == other.Interim && this.ExcludeThoseNotReached == other.ExcludeThoseNotReached;
        }

        public override int GetHashCode()
        {
            int hashCode = this.LegNumber.GetHashCode();

            // A null Interim is left out of the XOR, so it hashes like the leg and flag alone.
            if (this.Interim != null)
            {
                hashCode ^= this.Interim.GetHashCode();
            }

            hashCode ^= this.ExcludeThoseNotReached.GetHashCode();

            return hashCode;
        }
    }
}
