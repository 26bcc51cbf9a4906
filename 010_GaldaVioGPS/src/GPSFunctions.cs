/*
 * Holds recorded activity points and compares two recordings of a route. GenericTrackpoint carries
 * a time plus an optional position and sensor readings, and RouteData pairs an array of such
 * points with split times. FilterGPSTrackpoints drops points that have no position. FilterByTime
 * keeps the points inside a half-open time window. SameRoute first applies FilterGPSTrackpoints to
 * both inputs and then matches positions using LonLatConversions.DistanceMetres. Every method only
 * reads its input and returns a new array or a bool.
 */
using System;
using GaldaVio.Base;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GaldaVio.GPS
{
    /// <summary>
    /// Keeps the two arrays it is given by reference, without copying or checking them.
    /// </summary>
    public class RouteData
    {
        private GenericTrackpoint[] trackpoints;
        private DateTime[] splitTimes;

        public RouteData(GenericTrackpoint[] trackpoints, DateTime[] splitTimes)
        {
            this.trackpoints = trackpoints;
            this.splitTimes = splitTimes;
        }

        public GenericTrackpoint[] Trackpoints 
        {
            get
            {
                return trackpoints;
            }
        }
        public DateTime[] SplitTimes
        {
            get
            {
                return splitTimes;
            }
        }

    }

    public class GenericTrackpoint
    {
        private DateTime dateTime;
        /// <summary>
        /// Null when the point has no position; FilterGPSTrackpoints drops such points.
        /// </summary>
        private PointDouble lonLat;
        /// <summary>
        /// The readings are nullable so that a missing value stays distinct from zero.
        /// </summary>
        private double? distance;
        protected double? altitude;
        protected int? heartRate;
        protected int? cadence;
        protected int? temperature;

        public GenericTrackpoint(DateTime dateTime, PointDouble lonLat = null, double? distance = null, double? altitude = null, int? heartRate = null, int? cadence = null, int? temperature = null)
        {
            this.dateTime = dateTime;
            this.lonLat = lonLat;
            this.distance = distance;
            this.altitude = altitude;
            this.heartRate = heartRate;
            this.cadence = cadence;
            this.temperature = temperature;
        }

        public DateTime DateTime
        {
            get 
            { 
                return dateTime; 
            }
        }

        public PointDouble LonLat
        {
            get 
            { 
                return lonLat; 
            }
        }

        public double? Distance
        {
            get 
            { 
                return distance; 
            }
        }
        public double? Altitude
        {
            get 
            { 
                return altitude; 
            }
        }
        public int? HeartRate
        {
            get 
            { 
                return heartRate; 
            }
        }
        public int? Cadence
        {
            get 
            { 
                return cadence; 
            }
        }
        public int? Temperature
        {
            get 
            { 
                return temperature; 
            }
        }
    }
    public static class GPSFunctions
    {
        /// <summary>
        /// SameRoute thresholds: the starts must be at most 500 metres apart, each point counts as
        /// matched within 50 metres, and at most 3 percent of points may go unmatched.
        /// </summary>
        private const double SameSessionMaxMetresAwayForStart = 500;
        private const double SameSessionMaxMetresAwayForMatchTrackpoint = 50;
        private const double SameSessionMaxPercentageTrackpointsNotFound = 3;

        /// <summary>
        /// Keeps only the points whose LonLat is set, in their original order; an empty input gives
        /// an empty array.
        /// </summary>
        public static GenericTrackpoint[] FilterGPSTrackpoints(GenericTrackpoint[] input)
        {
            List<GenericTrackpoint> validTrackpoints = new List<GenericTrackpoint>();
            foreach (GenericTrackpoint trackPoint in input)
            {
                if (trackPoint.LonLat != null)
                {
                    validTrackpoints.Add(trackPoint);
                }
            }
            return validTrackpoints.ToArray();
        }

        public static GenericTrackpoint[] FilterByTime(GenericTrackpoint[] input, DateTime from, DateTime to)
        {
            List<GenericTrackpoint> filteredTrackpoints = new List<GenericTrackpoint>();
            foreach (GenericTrackpoint trackPoint in input)
            {
                // The window is open at from and closed at to. With from 10:00 and to 10:05, a
                // point at 10:00 is left out and one at 10:05 is kept, so two consecutive windows
                // that share a boundary never both take the same point.
                if ((trackPoint.DateTime > from) && (trackPoint.DateTime <= to))
                {
                    filteredTrackpoints.Add(trackPoint);
                }
            }
            return filteredTrackpoints.ToArray();
        }

        /// <summary>
        /// The check is one-way: only x's points must lie near some point of y. A shorter x lying
        /// along y can therefore pass while SameRoute(y, x) fails.
        /// </summary>
        public static bool SameRoute(GenericTrackpoint[] x, GenericTrackpoint[] y)
        {
            GenericTrackpoint[] xFiltered = FilterGPSTrackpoints(x);
            GenericTrackpoint[] yFiltered = FilterGPSTrackpoints(y);
            // A recording with no positioned point never matches; this also keeps the division
            // below from using a zero length.
            if ((xFiltered.Length == 0) || (yFiltered.Length == 0))
            {
                return false;
            }
            // The first positioned points must be within 500 metres of each other before any
            // point-by-point matching is done.
            if (LonLatConversions.DistanceMetres(xFiltered[0].LonLat, yFiltered[0].LonLat) > SameSessionMaxMetresAwayForStart)
            {
                return false;
            }
            int problemFound = 0;
            // Each x point is compared with the y points until one lies within 50 metres, so the
            // cost grows with the product of the two lengths.
            foreach (GenericTrackpoint xTrackpoint in xFiltered)
            {
                bool matchFound = false;
                foreach (GenericTrackpoint yTrackpoint in yFiltered)
                {
                    if (LonLatConversions.DistanceMetres(xTrackpoint.LonLat, yTrackpoint.LonLat) <= SameSessionMaxMetresAwayForMatchTrackpoint)
                    { 
                        matchFound = true;
                        break;
                    }
                }
                if (!matchFound)
                {
                    problemFound += 1;
                }
            }
            // Compares the unmatched share of x points against the 3 percent limit. With 200
            // points, 6 misses give exactly 3 and pass, while 7 give 3.5 and fail.
            return ((((double)100.0 * problemFound) / (xFiltered.Length)) <= SameSessionMaxPercentageTrackpointsNotFound);
        }
    }
}
