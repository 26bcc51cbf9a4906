using System;
using System.Collections.Generic;

namespace GaldaVio {

    /// <summary>
    /// Implementation of IEqualityComparer&lt;CardPunchData&gt; which compares the CardPunchData objects on these public fields:
    /// Siid, CodeNumber, OperatingMode, PunchDateTime
    /// </summary>
    internal sealed class DistinctCardPunchDataComparer : IEqualityComparer<CardPunchData> {

        #region IEqualityComparer<CardPunchData> Members

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type CardPunchData to compare.</param>
        /// <param name="y">The second object of type CardPunchData to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(CardPunchData x, CardPunchData y) {
            // Check whether the objects are the same object. 
            if (Object.ReferenceEquals(x, y)) {
                return true;
            }

            // Check whether x or y is null... 
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null)) {
                return false;
            }

            // Two punches are equal when station, code, mode and time match; source, memory
            // pointer and raw bytes are ignored.
            return x.Siid == y.Siid && x.CodeNumber == y.CodeNumber && x.OperatingMode == y.OperatingMode &&
                x.PunchDateTime == y.PunchDateTime;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The Object for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        /// <exception cref="System.ArgumentNullException">The type of obj is a reference type and obj is null.</exception>
        public int GetHashCode(CardPunchData obj) {
            // Throws when Siid is null. XOR makes this hash consistent with Equals, since it uses
            // the same four fields.
            return obj.Siid.GetHashCode() ^ obj.CodeNumber.GetHashCode() ^ obj.OperatingMode.GetHashCode() ^ obj.PunchDateTime.GetHashCode();
        }

        #endregion IEqualityComparer<CardPunchData> Members
    }
}
