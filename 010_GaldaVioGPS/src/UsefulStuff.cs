/*
 * Point types and static geodesy helpers: great-circle distance, Ordnance Survey grid to WGS84
 * longitude/latitude, slippy-map tile, quadkey and Web Mercator conversions, and forward and
 * inverse UTM projections. Throughout, a PointDouble carries longitude or easting in X and
 * latitude or northing in Y. The conversions share the two ReferenceEllipsoid constants and the
 * UTM scale factor, and ConvertOSToLonLat relies on OSGB36ToWGS84 for its datum shift.
 */
using System;
using System.Linq;
using System.Text;

namespace GaldaVio.GPS
{
	/// <summary>
	/// An immutable pair. What X and Y mean (degrees, metres or tile units) depends on the method
	/// that produced it.
	/// </summary>
	public class PointDouble
	{
		double x;
		double y;
		public PointDouble(double x, double y)
		{
			this.x = x;
			this.y = y;
		}
		public double X { get { return x; } }
		public double Y { get { return y; } }
		public override string ToString()
		{
			return "X=" + x.ToString() + " Y=" + y.ToString();
		}
	}

	/// <summary>
	/// A UTM coordinate: X is easting and Y is northing in metres, within the zone given by number
	/// and letter. ZoneString joins the two, for example 30U.
	/// </summary>
	public class UTM : PointDouble
	{
		int zoneNumber;
		char zoneLetter;

		public UTM(double x, double y, int zoneNumber, char zoneLetter) : base(x, y)
		{
			this.zoneNumber = zoneNumber;
			this.zoneLetter = zoneLetter;
		}

		public int ZoneNumber { get { return zoneNumber; } }
		public char ZoneLetter { get { return zoneLetter; } }
		public string ZoneString { get { return ZoneNumber.ToString() + ZoneLetter.ToString(); } }
	}

	public static class LonLatConversions
	{
		/// <summary>
		/// Ellipsoid constants, derived once from the semi-major and semi-minor axes in metres.
		/// </summary>
		class ReferenceEllipsoid
		{
			double major;
			double minor;
			double eccSquared;
			double equatorialDiameter;

			public ReferenceEllipsoid(double major, double minor)
			{
				this.major = major;
				this.minor = minor;
				// First eccentricity squared, (a² − b²)/a², which is about 0.00669 for WGS84.
				this.eccSquared = ((major * major) - (minor * minor)) / (major * major);
				// Holds 2πa, the length of the equator, about 40,075,017 m for WGS84.
				this.equatorialDiameter = major * 2 * Math.PI;
			}

			public double Major { get { return major; } }
			public double Minor { get { return minor; } }
			public double EccSquared { get { return eccSquared; } }
			public double EquatorialDiameter { get { return equatorialDiameter; } }
		}

		static readonly ReferenceEllipsoid WGS84 = new ReferenceEllipsoid(6378137, 6356752.314245);
		static readonly ReferenceEllipsoid Airy1830 = new ReferenceEllipsoid(6377563.396, 6356256.909);
		/// <summary>
		/// Central-meridian scale factor, used by both UTM directions.
		/// </summary>
		static double UTMScaleFactor = 0.9996;

		static double Deg2Rad(double deg) { return deg * (Math.PI / 180.0); }
		static double Rad2Deg(double rad) { return rad * (180.0 / Math.PI); }
		static double SinSquared(double x) { return Math.Sin(x) * Math.Sin(x); }
		static double TanSquared(double x) { return Math.Tan(x) * Math.Tan(x); }
		static double Sec(double x) { return 1.0 / Math.Cos(x); }

		public static double DistanceMetres(PointDouble lonLatFrom, PointDouble lonLatTo)
		{
			// Spherical law of cosines on a sphere with the WGS84 semi-major radius. One degree of
			// latitude along a meridian gives about 111,319 m.
			double distance = WGS84.Major * Math.Acos(Math.Sin(Deg2Rad(lonLatFrom.Y)) * Math.Sin(Deg2Rad(lonLatTo.Y)) + Math.Cos(Deg2Rad(lonLatFrom.Y)) * Math.Cos(Deg2Rad(lonLatTo.Y)) * Math.Cos(Deg2Rad(lonLatFrom.X - lonLatTo.X)));
			// For identical or very close points, rounding can push the cosine argument just past
			// 1 and make Acos return NaN; that case is reported as 0.
			if (!double.IsNaN(distance))
			{
				return distance;
			}
			return 0;
		}

		/// <summary>
		/// Shifts an OSGB36 longitude/latitude (degrees, X/Y) to WGS84. The point is converted to
		/// Earth-centred Cartesian coordinates on the Airy 1830 ellipsoid at zero height, passed
		/// through a seven-parameter Helmert transform, and converted back to geodetic coordinates
		/// on WGS84.
		/// </summary>
		static PointDouble OSGB36ToWGS84(PointDouble osgb36)
		{
			//-- Convert lat/lon to radians  --//
			double lat = Deg2Rad(osgb36.Y);
			double lon = Deg2Rad(osgb36.X);

			//-- Convert to cartesian   --//

			var v = Airy1830.Major / Math.Sqrt(1 - Airy1830.EccSquared * SinSquared(lat)); // Prime vertical radius of curvature

			//-- Add OSGM02 geoid offset - no height, use 0m for H --//

			int H = 0;

			// easting
			var x = (v + H) * Math.Cos(lat) * Math.Cos(lon);

			// northing
			var y = (v + H) * Math.Cos(lat) * Math.Sin(lon); // -- on the Greenwich meridian, x is 0  and so this,xy,computes as 0 --//

			// polar height ...
			var z = ((1 - Airy1830.EccSquared) * v + H) * Math.Sin(lat);

			//-- Convert Cartesian to WGS84 --//

			// tx: x-shift to WGS84 in metres
			// ty: y-shift to WGS84 in metres
			// tz: z-shift to WGS84 in metres
			var tx = 446.448;
			var ty = -124.157;
			var tz = 542.060;

			// s: scale change in parts per million
			var s = -0.0000204894;

			// rx: x rotation in degrees
			var rxAs = 0.00004172222;

			// ry: y rotation in degrees
			var ryAS = 0.00006861111;

			// rz: z rotation in degrees
			var rzAS = 0.00023391666;

			// add radians for rotation params
			double rx = Deg2Rad(rxAs); // these are rads now ... in this declaration
			double ry = Deg2Rad(ryAS);
			double rz = Deg2Rad(rzAS);

			// x-coordinate in WGS-Ellipsoid - easting
			var xWGS = tx + (x * (1.0 + s)) + (-rz * y) + (ry * z);

			// y-coordinate in WGS-Ellipsoid - northing
			var yWGS = ty + (rz * x) + (y * (1.0 + s)) + (-rx * z);

			// z-coordinate in WGS-Ellipsoid - polar azis ...
			var zWGS = tz + (-ry * x) + (rx * y) + (z * (1.0 + s));

			//-- Convert cartesian back to lat/lon  --//

			var refLat = Rad2Deg(Math.Atan(yWGS / xWGS));
			// refLat above is the longitude, atan(y/x) in degrees. refLong is set to the latitude
			// once the iteration finishes.
			double refLong = 0;

			//  p distance from polar axis
			var p = Math.Sqrt(xWGS * xWGS + yWGS * yWGS);

			// lat is first a approx only ...
			var refLatRad = Math.Atan(zWGS / (p * (1 - WGS84.EccSquared)));

			//  Refine lat by iteration...
			for (var i = 1; i < 10; i++)
			{
				// Prime vertical radius of curvature
				v = WGS84.Major / Math.Sqrt(1 - (WGS84.EccSquared * SinSquared(refLatRad)));

				// Each of the nine passes uses v at the current latitude estimate. The pass count
				// is fixed, with no convergence test.
				var refLatRadBetter = Math.Atan((zWGS + (WGS84.EccSquared * v * Math.Sin(refLatRad))) / p);
				refLatRad = refLatRadBetter;
			}
			refLong = Rad2Deg(refLatRad);

			// Built as (refLat, refLong), so X is the longitude and Y the latitude, in WGS84
			// degrees.
			return new PointDouble(refLat, refLong); 
		}


		/// <summary>
		/// Converts UK easting-northing to latitide/longitude (WGS84)
		/// </summary>
		public static PointDouble ConvertOSToLonLat(double easting, double northing)
		{
			// OS National Grid projection constants: the central scale factor, the false northing
			// in lat0 and false easting in lon0 (metres), and the true origin 49°N, 2°W in radians
			// in n and e.
			double F0 = 0.9996012717;
			double lat0 = -100000.0;
			double lon0 = 400000.0;
			double n = Deg2Rad(49.0);
			double e = Deg2Rad(-2.0);
			double f = 0;
			double g = 0;
			double h = easting;
			double i = northing;

			double n0 = (Airy1830.Major - Airy1830.Minor) / (Airy1830.Major + Airy1830.Minor);  // 4/36
			double overallM = 0;      // Tracking the overall M computes the full Northing value. ... 4/36
			double COG = (i - lat0) / (Airy1830.Major * F0) + n;				// 5/38

			// Starting from the guess above, each pass adds the remaining northing error, scaled
			// back to radians, to COG. The loop stops once that error drops below 1 mm.
			do
			{
				overallM = Airy1830.Minor * F0 * ((1 + n0 + (1.25 * n0 * n0) + (1.25 * n0 * n0 * n0)) * (COG - n) -
						(3 * n0 + 3 * n0 * n0 + 2.625 * n0 * n0 * n0) * Math.Sin(COG - n) * Math.Cos(COG + n) +
						(1.875 * n0 * n0 + 1.875 * n0 * n0 * n0) * Math.Sin(2 * (COG - n)) * Math.Cos(2 * (COG + n)) -
						1.4583333333333333 * n0 * n0 * n0 * Math.Sin(3 * (COG - n)) * Math.Cos(3 * (COG + n)));		// 8/39

				COG += ((i - lat0 - overallM) / (Airy1830.Major * F0));	//9/40
			}
			while (i - lat0 - overallM >= 0.001);

			// d4 v = nu is radius of curvature
			var v = Airy1830.Major * F0 * Math.Pow(1.0 - Airy1830.EccSquared * SinSquared(COG), -0.5);

			// ... r is Rho the radius of the meridian
			var r = Airy1830.Major * F0 * (1 - Airy1830.EccSquared) * Math.Pow(1 - Airy1830.EccSquared * SinSquared(COG), -1.5);

			// nu by rho ratio :
			var nuRhoRatio = v / r - 1;

			// tan lat by .... ?
			var tanLatBy = Math.Tan(COG) / (2 * r * v);

			// tan lat by .... ?
			var tanLatBy2 = Math.Tan(COG) / (24 * r * Math.Pow(v, 3)) * (5 + 3 * (TanSquared(COG)) + nuRhoRatio - 9 * TanSquared(COG) * nuRhoRatio);

			// tan lat by .... ?
			var tanLatBy3 = (Math.Tan(COG) / (720 * r * Math.Pow(v, 5))) * (61 + 90 * TanSquared(COG) + 45 * TanSquared(COG) * TanSquared(COG));

			// sec lat over
			var secLatOver = Sec(COG) / v; ;

			// sec lat by .... ?
			var secLatBy = Sec(COG) / (6 * v * v * v) * (v / r + 2 * TanSquared(COG));

			// sec lat by .. ?
			var secLatBy2 = Sec(COG) / (120 * Math.Pow(v, 5)) * (5 + 28 * TanSquared(COG) + 24 * TanSquared(COG) * TanSquared(COG));

			// sec lat by ... ?
			var secLatBy3 = Sec(COG) / (5040 * Math.Pow(v, 7)) * (61 + 662 * TanSquared(COG) + 1320 * TanSquared(COG) * TanSquared(COG) + 720 * TanSquared(COG) * TanSquared(COG) * TanSquared(COG));

			// f radians OSGB36
			f = COG - tanLatBy * Math.Pow(h - lon0, 2) + tanLatBy2 * Math.Pow(h - lon0, 4) - tanLatBy3 * Math.Pow(h - lon0, 6);

			// OSGB36 g radians
			g = e + secLatOver * (h - lon0) - secLatBy * Math.Pow(h - lon0, 3) + secLatBy2 * Math.Pow(h - lon0, 5) -
				secLatBy3 * Math.Pow(h - lon0, 7);

			// f and g are the OSGB36 latitude and longitude in radians. At easting 400000 every h
			// − lon0 term is zero, so g is exactly −2° before the datum shift to WGS84.
			return OSGB36ToWGS84(new PointDouble(Rad2Deg(g), Rad2Deg(f)));
		}

		/// <summary>
		/// Returns fractional slippy-map tile coordinates at the given zoom; the integer part is
		/// the tile index. Example: lon 0, lat 0 at zoom 1 gives (1, 1), the corner shared by all
		/// four tiles.
		/// </summary>
		public static PointDouble WorldToTilePos(PointDouble lonLat, int zoom)
		{
			double x = (lonLat.X + 180) / 360 * (1 << zoom);
			double y = (1 - Math.Log(Math.Tan(Deg2Rad(lonLat.Y)) + 1 / Math.Cos(Deg2Rad(lonLat.Y))) / Math.PI) / 2 * (1 << zoom);

			return new PointDouble(x, y);
		}

		/// <summary>
		/// Inverse of WorldToTilePos. Integer tile coordinates give the tile's north-west corner,
		/// so tile (0, 0) at zoom 0 yields lon −180 and lat about 85.0511.
		/// </summary>
		public static PointDouble TileToWorldPos(PointDouble tile, int zoom)
		{
			double n = Math.PI - ((2.0 * Math.PI * tile.Y) / Math.Pow(2.0, zoom));
			double lat = Rad2Deg(Math.Atan(Math.Sinh(n)));
            double lon = tile.X / Math.Pow(2.0, zoom) * 360.0 - 180.0;

            return new PointDouble(lon, lat);
        }

        /// <summary>
        /// Width of one tile in metres on the Web Mercator plane: 2πa / 2^zoom, about 40,075,017 m
        /// at zoom 0.
        /// </summary>
        static double MercatorTileSizeMetres(int zoom)
        {
            return WGS84.EquatorialDiameter / (1 << zoom);
        }

        /// <summary>
        /// Tiles are 256 pixels wide, so zoom 0 gives about 156,543 m per pixel, and each zoom
        /// level halves that.
        /// </summary>
        public static double MercatorPixelSizeMetres(int zoom)
        {
            return MercatorTileSizeMetres(zoom) / 256.0;
        }

        public static PointDouble TileToMercator(double tileX, double tileY, int zoom)
        {
            double mercatorTileSize = MercatorTileSizeMetres(zoom);
            // Half the equator, about 20,037,508 m, which is the Mercator X and Y of the map's
            // top-left corner.
            double origin = WGS84.EquatorialDiameter / 2.0;

            // ASSUMPTION: using top-left corner
            double easting = tileX * mercatorTileSize - origin;
            // Tile Y counts downward from the north edge, so tile (0, 0) at any zoom maps to
            // (−20037508, 20037508).
            double northing = origin - tileY * mercatorTileSize;

            return new PointDouble(easting, northing);
        }

        public static PointDouble MercatorToTile(PointDouble mercator, int zoom)
        {
            double mercatorTileSize = MercatorTileSizeMetres(zoom);
            double origin = WGS84.EquatorialDiameter / 2.0;

            // ASSUMPTION: using top-left corner
            double tileX = (mercator.X + origin) / mercatorTileSize;
            // Exact inverse of TileToMercator; fractional results place the point inside a tile.
            double tileY = (origin - mercator.Y) / mercatorTileSize;

            return new PointDouble(tileX, tileY);
        }

		/// <summary>
		/// Interleaves the bits of X and Y, most significant first, as one base-4 digit per level,
		/// where digit = X bit + 2 × Y bit. Example: X 3, Y 5, level 3 gives 2, 1, 3, that is
		/// "213". Level 0 gives an empty string.
		/// </summary>
		public static string TileXYToQuadKey(int tileX, int tileY, int levelOfDetail)
		{
			StringBuilder quadKey = new StringBuilder();
			for (int i = levelOfDetail; i > 0; i--)
			{
				char digit = '0';
				int mask = 1 << (i - 1);
				if ((tileX & mask) != 0)
				{
					digit++;
				}
				if ((tileY & mask) != 0)
				{
					digit++;
					digit++;
				}
				quadKey.Append(digit);
			}
			return quadKey.ToString();
		}

		/// <summary>
		/// Reverses TileXYToQuadKey. The key's length is the level, and each digit sets the X and Y
		/// bits at its position. An empty key gives 0, 0, 0, and any character other than 0 to 3
		/// throws ArgumentException.
		/// </summary>
		public static void QuadKeyToTileXY(string quadKey, out int tileX, out int tileY, out int levelOfDetail)
		{
			tileX = tileY = 0;
			levelOfDetail = quadKey.Length;
			for (int i = levelOfDetail; i > 0; i--)
			{
				int mask = 1 << (i - 1);
				switch (quadKey[levelOfDetail - i])
				{
					case '0':
						break;

					case '1':
						tileX |= mask;
						break;

					case '2':
						tileY |= mask;
						break;

					case '3':
						tileX |= mask;
						tileY |= mask;
						break;

					default:
						throw new ArgumentException("Invalid QuadKey digit sequence.");
				}
			}
		}

		public static UTM LonLatToUtm(PointDouble lonLat)
		{
			// extract and normalise Longitude
			var longitude = lonLat.X + 180.0 - (Math.Floor((lonLat.X + 180.0) / 360.0) * 360.0) - 180.0;

			// The longitude above is first wrapped into [−180, 180), so 190 becomes −170. Zones
			// are 6° wide starting at −180, so longitude −3 gives floor(177/6) + 1 = 30.
			int utmZone = (int)Math.Floor((longitude + 180.0) / 6.0) + 1;

			// Special zone for Norway
			if (lonLat.Y >= 56.0 && lonLat.Y < 64.0 && longitude >= 3.0 && longitude < 12.0) utmZone = 32;

			// Special zones for Svalbard
			if (lonLat.Y >= 72.0 && lonLat.Y < 84.0)
			{
				// The Norway and Svalbard exceptions override the regular zone only inside their
				// own latitude bands.
				if (longitude >= 0.0 && longitude < 9.0)
					utmZone = 31;
				else if (longitude >= 9.0 && longitude < 21.0)
					utmZone = 33;
				else if (longitude >= 21.0 && longitude < 33.0)
					utmZone = 35;
				else if (longitude >= 33.0 && longitude < 42.0) utmZone = 37;
			}

			// Central meridian of the zone: zone 30 gives 29·6 − 180 + 3 = −3°.
			var longOrigin = (utmZone - 1) * 6 - 180 + 3; //+3 puts origin in middle of zone

			var longOriginRad = Deg2Rad(longOrigin);

			char utmZoneLetter;

			// Latitude bands are 8° wide starting at −80, except X, which spans 72 to 84
			// inclusive. Outside −80 to 84 the letter is 'Z', and the projection below is still
			// computed.
			if (84.0 >= lonLat.Y && lonLat.Y >= 72.0) utmZoneLetter = 'X';
			else if (72.0 > lonLat.Y && lonLat.Y >= 64.0) utmZoneLetter = 'W';
			else if (64.0 > lonLat.Y && lonLat.Y >= 56.0) utmZoneLetter = 'V';
			else if (56.0 > lonLat.Y && lonLat.Y >= 48.0) utmZoneLetter = 'U';
			else if (48.0 > lonLat.Y && lonLat.Y >= 40.0) utmZoneLetter = 'T';
			else if (40.0 > lonLat.Y && lonLat.Y >= 32.0) utmZoneLetter = 'S';
			else if (32.0 > lonLat.Y && lonLat.Y >= 24.0) utmZoneLetter = 'R';
			else if (24.0 > lonLat.Y && lonLat.Y >= 16.0) utmZoneLetter = 'Q';
			else if (16.0 > lonLat.Y && lonLat.Y >= 8.0) utmZoneLetter = 'P';
			else if (8.0 > lonLat.Y && lonLat.Y >= 0.0) utmZoneLetter = 'N';
			else if (0 > lonLat.Y && lonLat.Y >= -8.0) utmZoneLetter = 'M';
			else if (-8.0 > lonLat.Y && lonLat.Y >= -16.0) utmZoneLetter = 'L';
			else if (-16.0 > lonLat.Y && lonLat.Y >= -24.0) utmZoneLetter = 'K';
			else if (-24.0 > lonLat.Y && lonLat.Y >= -32.0) utmZoneLetter = 'J';
			else if (-32.0 > lonLat.Y && lonLat.Y >= -40.0) utmZoneLetter = 'H';
			else if (-40.0 > lonLat.Y && lonLat.Y >= -48.0) utmZoneLetter = 'G';
			else if (-48.0 > lonLat.Y && lonLat.Y >= -56.0) utmZoneLetter = 'F';
			else if (-56.0 > lonLat.Y && lonLat.Y >= -64.0) utmZoneLetter = 'E';
			else if (-64.0 > lonLat.Y && lonLat.Y >= -72.0) utmZoneLetter = 'D';
			else if (-72.0 > lonLat.Y && lonLat.Y >= -80.0) utmZoneLetter = 'C';
			else utmZoneLetter = 'Z'; //'Z' is an error flag, the Latitude is outside the UTM limits

			var latrad = Deg2Rad(lonLat.Y);
			var longrad = Deg2Rad(longitude);

			// Transverse Mercator series terms: n is the prime vertical radius, t is tan² of the
			// latitude, c is the second-eccentricity term, a is the longitude offset from the
			// central meridian scaled by cos(lat), and m is the meridional arc length from the
			// equator.
			var eccPrimeSquared = (WGS84.EccSquared) / (1 - WGS84.EccSquared);
			var n = WGS84.Major / Math.Sqrt(1 - WGS84.EccSquared * Math.Sin(latrad) * Math.Sin(latrad));
			var t = Math.Tan(latrad) * Math.Tan(latrad);
			var c = eccPrimeSquared * Math.Cos(latrad) * Math.Cos(latrad);
			var a = Math.Cos(latrad) * (longrad - longOriginRad);
			var m = WGS84.Major *
				((1 - WGS84.EccSquared / 4.0 - 3 * WGS84.EccSquared * WGS84.EccSquared / 64.0 -
					5 * WGS84.EccSquared * WGS84.EccSquared * WGS84.EccSquared / 256.0) * latrad -
				(3 * WGS84.EccSquared / 8.0 + 3 * WGS84.EccSquared * WGS84.EccSquared / 32.0 +
					45 * WGS84.EccSquared * WGS84.EccSquared * WGS84.EccSquared / 1024.0) * Math.Sin(2 * latrad) +
				(15 * WGS84.EccSquared * WGS84.EccSquared / 256.0 +
					45 * WGS84.EccSquared * WGS84.EccSquared * WGS84.EccSquared / 1024.0) * Math.Sin(4 * latrad) -
				(35 * WGS84.EccSquared * WGS84.EccSquared * WGS84.EccSquared / 3072.0) * Math.Sin(6 * latrad));

			// Easting is measured from the central meridian plus 500,000 m, so a point on the
			// meridian gets exactly 500000.
			const double FALSE_EASTING = 500000;
			var result_x = UTMScaleFactor * n * (a + (1 - t + c) * a * a * a / 6.0 +
				(5 - 18 * t + t * t + 72 * c - 58 * eccPrimeSquared) * a * a * a * a * a / 120.0) +
				FALSE_EASTING;

			var result_y = UTMScaleFactor * (m + n * Math.Tan(latrad) * (a * a / 2.0 +
				(5 - t + 9 * c + 4 * c * c) * a * a * a * a / 24.0 +
				(61 - 58 * t + t * t + 600 * c - 330 * eccPrimeSquared) * a * a * a * a * a * a / 720.0));
			const double FALSE_NORTHING = 10000000;
			// Southern points get 10,000,000 m added so northings stay positive. UtmToLonLat
			// removes this offset based on the zone letter.
			if (lonLat.Y < 0)
				result_y += FALSE_NORTHING;  //The UTM Y value for points in the Southern hemisphere has 10,0000,000 meters subtracted from it.  Adding it back in here

			return new UTM(result_x, result_y, utmZone, utmZoneLetter);
		}

		public static PointDouble UtmToLonLat(UTM utm)
		{
			//converts UTM coords to lat/long.  Equations from USGS Bulletin 1532 
			//East Longitudes are positive, West longitudes are negative. 
			//North latitudes are positive, South latitudes are negative
			//Lat and Long are in decimal degrees

			var k0 = UTMScaleFactor;
			var e = (1 - Math.Sqrt(1 - WGS84.EccSquared)) / (1 + Math.Sqrt(1 - WGS84.EccSquared));

			var x = utm.X - 500000.0; //remove 500,000 meter offset 
			var y = utm.Y;
			// Band letters before 'N' are the southern ones, so the offset is removed for C
			// through M. 'Z' sorts after 'N' and is therefore treated as northern.
			if (utm.ZoneLetter - 'N' < 0)
				y -= 10000000.0;  //remove 10,000,000 meter offset used for southern hemisphere

			var lonOriginDeg = (utm.ZoneNumber - 1) * 6 - 180 + 3;  //+3 puts origin in middle of zone
			double eccPrimeSquared = (WGS84.EccSquared) / (1 - WGS84.EccSquared);

			// m is the meridional arc of the unscaled northing, and mu turns it into an angle.
			// phi1Rad then corrects mu with series in e to get the footpoint latitude.
			var m = y / k0;
			var mu = m / (WGS84.Major * (1 - WGS84.EccSquared / 4 - 3 * WGS84.EccSquared * WGS84.EccSquared / 64 -
				5 * WGS84.EccSquared * WGS84.EccSquared * WGS84.EccSquared / 256));

			var phi1Rad = mu + (3 * e / 2 - 27 * e * e * e / 32) * Math.Sin(2 * mu) + (21 * e * e / 16 - 55 * e * e * e * e / 32) * Math.Sin(4 * mu)
				+ 151 * e * e * e / 96 * Math.Sin(6 * mu);

			var N1 = WGS84.Major / Math.Sqrt(1 - WGS84.EccSquared * Math.Sin(phi1Rad) * Math.Sin(phi1Rad));
			var T1 = Math.Tan(phi1Rad) * Math.Tan(phi1Rad);
			var C1 = eccPrimeSquared * Math.Cos(phi1Rad) * Math.Cos(phi1Rad);
			var R1 = WGS84.Major * (1 - WGS84.EccSquared) / Math.Pow(1 - WGS84.EccSquared * Math.Sin(phi1Rad) * Math.Sin(phi1Rad), 1.5);
			// D is the scaled distance from the central meridian. Latitude and longitude below are
			// series corrections in D around the footpoint latitude.
			var D = x / (N1 * k0);

			var latitude = phi1Rad - (N1 * Math.Tan(phi1Rad) / R1) * (D * D / 2 - (5 + 3 * T1 + 10 * C1 - 4 * C1 * C1 - 9 * eccPrimeSquared) * D * D * D * D / 24
				+ (61 + 90 * T1 + 298 * C1 + 45 * T1 * T1 - 252 * eccPrimeSquared - 3 * C1 * C1) * D * D * D * D * D * D / 720);
			latitude = Rad2Deg(latitude);

			var longitude = (D - (1 + 2 * T1 + C1) * D * D * D / 6 + (5 - 2 * C1 + 28 * T1 - 3 * C1 * C1 + 8 * eccPrimeSquared + 24 * T1 * T1)
				* D * D * D * D * D / 120) / Math.Cos(phi1Rad);
			longitude = lonOriginDeg + Rad2Deg(longitude);

			return new PointDouble(longitude, latitude);
		}

		public static PointDouble LonLatToWebMercator(PointDouble lonLat)
		{
			// Holds πa, half the equator in metres, so longitude 180 maps to about 20,037,508 m.
			var metersPerDegree = WGS84.EquatorialDiameter / 2.0;
			var easting = lonLat.X * metersPerDegree / 180.0;
			// The Mercator northing is first computed in degrees as ln(tan(45° + lat/2)). Latitude
			// 0 gives 0, and ±90 gives infinity.
			var northing = Math.Log(Math.Tan(((90.0 + lonLat.Y) * Math.PI) / 360.0)) / (Math.PI / 180.0);
            northing = northing * metersPerDegree / 180.0;

			return new PointDouble(easting, northing);
		}

		public static PointDouble WebMercatorToLonLat(PointDouble webMercator)
		{
            // invert the operations on LonLatToWebMercator
            var degreesPerMeter = 180.0 / (WGS84.EquatorialDiameter / 2.0);
			var lon = webMercator.X * degreesPerMeter;
			// Northing is turned back into Mercator degrees, and then 2·atan(exp(y)) − 90° undoes
			// the tan/log step. Northing 20037508.34 gives about 85.0511°.
			var lat = webMercator.Y * degreesPerMeter;
			var lat2 = (180 / Math.PI) * (2 * Math.Atan(Math.Exp((lat) * Math.PI / 180.0)) - (Math.PI / 2));

			return new PointDouble(lon, lat2);
		}
	}
}
