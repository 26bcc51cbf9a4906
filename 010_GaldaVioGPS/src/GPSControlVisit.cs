/*
 * Finds when a track passed each control. For every control that has a position, the trackpoints
 * are walked in order, and each unbroken run of points inside the geofence radius yields one visit
 * at the point nearest the control. Leaving the circle closes a visit, and a visit still open at
 * the end of the track is kept as well. Visits are listed per control in control order, then in
 * track order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.GPS
{
	public class GPSControlVisit
	{
		public const double DefaultGeofenceRadius = 15.0;

		IMapFeature control;
		DateTime timeOfVisit;
		double metresAway;

		public static GPSControlVisit[] GetControlVisits(IMapFeature[] controls, GenericTrackpoint[] trackPoints, double geofenceRadius)
		{
			var controlVisits = new List<GPSControlVisit>();

			foreach (var control in controls)
			{
				if (control.LonLat != null)
				{
					GPSControlVisit closestVisit = null;
					foreach (var pair in trackPoints)
					{
						if (pair.LonLat != null)
						{
							double difference = LonLatConversions.DistanceMetres(pair.LonLat, control.LonLat);
							// Points without a position are skipped and neither open nor close a
							// run. Example with radius 15: distances 20, 12, 8, 10, 30, 9 give two
							// visits, at 8 m and at 9 m. Because the test is strictly less, an
							// equal later distance keeps the earlier time.
							if (difference <= geofenceRadius)
							{
								if (closestVisit == null || difference < closestVisit.metresAway)
								{
									closestVisit = new GPSControlVisit(control, pair.DateTime, difference);
								}
							}
							else if (closestVisit != null)
							{
                                controlVisits.Add(closestVisit);
								closestVisit = null;
							}
						}
					}
					if (closestVisit != null)
					{
						controlVisits.Add(closestVisit);
					}
				}
			}
			return controlVisits.ToArray();
		}

		private GPSControlVisit(IMapFeature control, DateTime timeOfVisit, double metresAway)
		{
			this.control = control;
			this.timeOfVisit = timeOfVisit;
			this.metresAway = metresAway;
		}

		public IMapFeature Control { get { return control; } }

		public DateTime TimeOfVisitGPSTime { get { return timeOfVisit; } }
		/// <summary>
		/// The stored time is converted on every read, using the machine's current time-zone rules.
		/// </summary>
		public DateTime TimeOfVisitLocalTime { get { return TimeZone.CurrentTimeZone.ToLocalTime(timeOfVisit); } }

		public double MetresAway { get { return metresAway; } }
	}
}
