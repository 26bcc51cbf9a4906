/*
 * Turns a GPX document into RouteData. XmlSerializer deserializes it into the gpxType classes, and
 * every track and segment is flattened into one trackpoint list in document order. Points without
 * a time are dropped. Heart rate, cadence and temperature come from TrackPointExtension children
 * when present, and distance is always null. The only split time is the time of the last kept
 * point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using GaldaVio.GPS.GPX;

namespace GaldaVio.GPS
{
	public class GPXReader : IRouteDataReader
	{
		/// <summary>
		/// Built once per reader and reused by every ReadData call on that reader.
		/// </summary>
		XmlSerializer gpxSerialiser = new XmlSerializer(typeof(gpxType));
		public GPXReader()
		{ }

		public RouteData ReadData(Stream stream)
		{
			var trackpoints = new List<GenericTrackpoint>();
			var splitTimes = new List<DateTime>();
            var gpx = (gpxType)gpxSerialiser.Deserialize(stream);

			// Absent trk, trkseg or trkpt elements leave these arrays null, so each level is
			// checked before it is looped over.
			if (gpx.trk != null)
			foreach (var gpxTrack in gpx.trk)
			{
				if (gpxTrack.trkseg == null) continue;
				foreach (var gpxTrackSegment in gpxTrack.trkseg)
				{
					if (gpxTrackSegment.trkpt == null) continue;
					foreach (var trkpt in gpxTrackSegment.trkpt)
					{
                        // A point without a time is skipped entirely, position included.
                        if (trkpt.timeSpecified)
                        {
                            // try look for HR extension
                            int? hr = null;
                            int? cad = null;
                            int? temp = null;
                            if (trkpt.extensions != null)
                            {
                                foreach (var extension in trkpt.extensions.Any)
                                {
                                    // Matching is on the qualified name, so the extension is found
                                    // only when the file uses the gpxtpx prefix.
                                    if (extension.Name == "gpxtpx:TrackPointExtension")
                                    {
                                        foreach (XmlElement elem in extension.ChildNodes)
                                        {
                                            if (elem.Name == "gpxtpx:hr")
                                            {
                                                // int.Parse throws on text that is not a whole
                                                // number, and that ends the whole read.
                                                hr = int.Parse(elem.InnerText);
                                            }
                                            if (elem.Name == "gpxtpx:cad")
                                            {
                                                cad = int.Parse(elem.InnerText);
                                            }
                                            if (elem.Name == "gpxtpx:atemp")
                                            {
                                                // Temperature may be fractional. It is parsed with
                                                // the invariant culture and floored, so 21.7 becomes
                                                // 21 and -0.5 becomes -1.
                                                temp = (int)Math.Floor(decimal.Parse(elem.InnerText, CultureInfo.InvariantCulture));
                                            }
                                        }
                                    }
                                }
                            }
                            // Longitude becomes X and latitude Y. Elevation is passed only when
                            // the file gave one.
                            trackpoints.Add(new GenericTrackpoint(trkpt.time, new PointDouble((double)trkpt.lon, (double)trkpt.lat), null, (trkpt.eleSpecified ? (double?)trkpt.ele : null), hr, cad, temp));
                        }
					}
				}
			}
            // ASSUMPTION: use end time of track as split time
            if (trackpoints.Count > 0)
                splitTimes.Add(trackpoints[trackpoints.Count - 1].DateTime);
			// When there are no timed points, both arrays are empty.
			return new RouteData(trackpoints.ToArray(), splitTimes.ToArray());
		}
    }
}
