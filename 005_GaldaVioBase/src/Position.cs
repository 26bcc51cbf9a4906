using System;

namespace GaldaVio.Base
{
    /// <summary>
    /// A result's place in a ranked list, as ResultHelper sets it. Only a competitive result has
    /// a place (GotResult); tied results share the ordinal and the next place skips (1, =2, =2,
    /// 4). SortIndex is the 1-based place in the sorted list, counting every result.
    /// </summary>
    public class Position
    {
        private Position(int positionOrdinal, bool equal, int sortIndex, int classifiedCount, bool gotResult, bool nonCompetitive)
        {
            this.PositionOrdinal = positionOrdinal;
            this.Equal = equal;
            this.SortIndex = sortIndex;
            this.ClassifiedCount = classifiedCount;
            this.GotResult = gotResult;
            this.NonCompetitive = nonCompetitive;
        }

        /// <summary>
        /// A place: the ordinal, whether it is shared with another result, the place in the sorted
        /// list and how many results have a place.
        /// </summary>
        public static Position ActualPosition(int positionOrdinal, bool equal, int sortIndex, int classifiedCount)
        {
            return new Position(positionOrdinal, equal, sortIndex, classifiedCount, true, false);
        }

        /// <summary>
        /// A result with no place: non-competitive, or with no result.
        /// </summary>
        public static Position NoPosition(bool nonCompetitive, int sortIndex, int classifiedCount)
        {
            return new Position(0, false, sortIndex, classifiedCount, false, nonCompetitive);
        }

        public bool GotResult { get; private set; }
        public bool NonCompetitive { get; private set; }
        public int PositionOrdinal { get; private set; }
        public bool Equal { get; private set; }
        public int SortIndex { get; private set; }
        public int ClassifiedCount { get; private set; }

        /// <summary>
        /// The plain place, e.g. "3" or "=3"; "n/c" for a non-competitive result, empty when
        /// there is no result.
        /// </summary>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// simple gives "3" or "=3", otherwise "3rd" or "=3rd".
        /// </summary>
        public string ToString(bool simple)
        {
            if (!this.GotResult)
            {
                return this.NonCompetitive ? "n/c" : String.Empty;
            }
            return (this.Equal ? "=" : String.Empty) + (simple ? this.PositionOrdinal.ToString() : this.PositionOrdinal.SmartPosition());
        }
    }
}
