using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace GaldaVio.GPS
{
	/// <summary>
	/// Reads a Training Center XML (.tcx) file: every Trackpoint of every Lap in document order,
	/// and one split time per lap, its start time plus its total time in seconds.
	/// </summary>
	public class TCXReader : IRouteDataReader
	{
		public TCXReader()
		{ }

		public RouteData ReadData(Stream stream)
		{
			var trackpoints = new List<GenericTrackpoint>();
			var splitTimes = new List<DateTime>();
			var document = new XmlDocument();
			document.Load(stream);

			// Elements are matched by local name, so any namespace prefix is accepted.
			foreach (XmlElement lap in document.GetElementsByTagName("Lap", "*"))
			{
				foreach (XmlElement trkpt in lap.GetElementsByTagName("Trackpoint", "*"))
				{
					// Points without a time are skipped, as in GPXReader.
					string time = ChildText(trkpt, "Time");
					if (time == null)
					{
						continue;
					}
					PointDouble lonLat = null;
					XmlElement position = Child(trkpt, "Position");
					if (position != null)
					{
						double? lat = ChildDouble(position, "LatitudeDegrees");
						double? lon = ChildDouble(position, "LongitudeDegrees");
						if (lat != null && lon != null)
						{
							lonLat = new PointDouble(lon.Value, lat.Value);
						}
					}
					int? hr = null;
					XmlElement heartRate = Child(trkpt, "HeartRateBpm");
					if (heartRate != null)
					{
						hr = (int?)ChildDouble(heartRate, "Value");
					}
					trackpoints.Add(new GenericTrackpoint(ParseTime(time), lonLat, ChildDouble(trkpt, "DistanceMeters"), ChildDouble(trkpt, "AltitudeMeters"), hr, (int?)ChildDouble(trkpt, "Cadence"), null));
				}

				// As in FITReader, a split is kept only if it is later than the last one kept.
				string startTime = lap.GetAttribute("StartTime");
				double? seconds = ChildDouble(lap, "TotalTimeSeconds");
				if (!string.IsNullOrEmpty(startTime) && seconds != null)
				{
					DateTime splitTime = ParseTime(startTime) + TimeSpan.FromSeconds(seconds.Value);
					if (splitTimes.Count == 0 || splitTime > splitTimes[splitTimes.Count - 1])
					{
						splitTimes.Add(splitTime);
					}
				}
			}
			return new RouteData(trackpoints.ToArray(), splitTimes.ToArray());
		}

		/// <summary>
		/// TCX times are ISO 8601, normally in UTC; the result is in UTC like FITReader's.
		/// </summary>
		private static DateTime ParseTime(string text)
		{
			return XmlConvert.ToDateTime(text.Trim(), XmlDateTimeSerializationMode.Utc);
		}

		private static XmlElement Child(XmlElement parent, string localName)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement && node.LocalName == localName)
				{
					return (XmlElement)node;
				}
			}
			return null;
		}

		private static string ChildText(XmlElement parent, string localName)
		{
			XmlElement child = Child(parent, localName);
			return child == null ? null : child.InnerText;
		}

		private static double? ChildDouble(XmlElement parent, string localName)
		{
			string text = ChildText(parent, localName);
			if (text == null)
			{
				return null;
			}
			return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}
	}
}
