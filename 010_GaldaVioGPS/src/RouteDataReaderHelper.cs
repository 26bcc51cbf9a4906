/*
 * Maps a file extension to the reader that parses it; FileExtensions lists the three accepted
 * extensions.
 */
using System;

namespace GaldaVio.GPS
{
    static public class RouteDataReaderHelper
	{
		static public readonly string[] FileExtensions = new string[] { ".fit", ".gpx", ".tcx" };

		static public IRouteDataReader GetRouteDataReader(string fileExtension)
		{
			// Matching is exact and case-sensitive, including the dot. Any other value throws
			// InvalidOperationException.
			switch (fileExtension)
			{
				case ".fit": return new FITReader();
				case ".gpx": return new GPXReader();
				case ".tcx": return new TCXReader();
				default: throw new InvalidOperationException("Unknown file extension: " + fileExtension);
			}
		}
	}
}
