using System.IO;

namespace GaldaVio.GPS
{
    /// <summary>
    /// Abstract base class for all route data readers
    /// </summary>
    public abstract class RouteDataReaderBase
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileExtension">The file extension this reader reads</param>
        public RouteDataReaderBase(string fileExtension)
        {
            // Stored unchecked; the extension alone decides the name and equality.
            this.fileExtension = fileExtension;
        }
        #endregion

        #region Fields

        private string fileExtension;

        
        #endregion

        #region Properties

        /// <summary>
        /// The file extension this reader reads
        /// </summary>
        public string FileExtension
        {
            get { return fileExtension; }
        }

        /// <summary>
        /// The name of this reader
        /// </summary>
        public string Name
        {
            // Assumes the extension starts with a dot, which is dropped; ".gpx" becomes "GPX". An
            // empty extension throws here, and the upper-casing follows the current culture.
            get { return fileExtension.Substring(1).ToUpper(); }
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Reads route data from a stream
        /// </summary>
        /// <param name="stream">The input stream</param>
        /// <returns>The route data</returns>
        public abstract RouteData ReadData(Stream stream);

        #endregion

        #region Operators

        /// <summary>
        /// Check for equality of both readers
        /// </summary>
        /// <param name="x">The first reader</param>
        /// <param name="y">The second reader</param>
        /// <returns>True if both are the same or have equal file extensions, false otherwise</returns>
        public static bool operator ==(RouteDataReaderBase x, RouteDataReaderBase y)
        {
            if (ReferenceEquals(x, y))
                return true;
            // Only one side can be null here, since two nulls returned above; this keeps Equals
            // from running on a null reader.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;
            return x.Equals(y);
        }

        /// <summary>
        /// Check for inequality of both readers
        /// </summary>
        /// <param name="x">The first reader</param>
        /// <param name="y">The second reader</param>
        /// <returns>True if the readers are not equal, false otherwise</returns>
        public static bool operator !=(RouteDataReaderBase x, RouteDataReaderBase y)
        {
            return !(x == y);
        }

        #endregion

        #region Standard Methods

        /// <summary>
        /// Compute the string representation of this reader
        /// </summary>
        /// <returns>The string representation of this reader</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Check for equality of both objects
        /// </summary>
        /// <param name="obj">The other object</param>
        /// <returns>True if both readers have equal file extensions, false otherwise</returns>
        public override bool Equals(object obj)
        {
            if (obj is RouteDataReaderBase)
                return Equals(obj as RouteDataReaderBase);
            return base.Equals(obj);
        }

        /// <summary>
        /// Check for equality of both readers
        /// </summary>
        /// <param name="other">The other reader</param>
        /// <returns>True if the file extensions are equal, false otherwise</returns>
        public bool Equals(RouteDataReaderBase other)
        {
            // Ordinal, case-sensitive comparison, so readers for ".gpx" and ".GPX" count as
            // different.
            return fileExtension == other.fileExtension;
        }

        /// <summary>
        /// Compute the hashcode of this reader
        /// </summary>
        /// <returns>The hashcode</returns>
        public override int GetHashCode()
        {
            // Built from the same field Equals compares, so equal readers share a hash code, as
            // dictionaries and sets require.
            return fileExtension.GetHashCode();
        }

        #endregion
    }
}
