/*
 * Loads a georeferenced map image. The world file beside the image, chosen by the image's
 * extension, supplies the pixel size and the upper-left coordinate, and the NW, NE and SW corners
 * are computed from these. OS grid corners are then converted, so every loaded map has its corners
 * in Web Mercator metres. Any failure along the way yields null instead of an exception.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.IO;

namespace GaldaVio.GPS
{
	public class MapFromFile : IMap
	{
		public enum WorldFileUnits
		{
			WebMercator,
			OSGridRef
		};

		Image image;
		PointDouble nwCorner;
		PointDouble neCorner;
		PointDouble swCorner;
        public static MapFromFile LoadMap(string filename, WorldFileUnits units)
        {
            MapFromFile result;
            try
            {
                var image = Image.FromFile(filename);
                string ext;
                // The extension match is exact and case-sensitive. A ".JPG" file therefore raises
                // NotSupportedException, which the catch below turns into null.
                switch (Path.GetExtension(filename))
                {
                    case ".jpg":
                        ext = ".jgw";
                        break;
                    case ".png":
                        ext = ".pgw";
                        break;
                    case ".gif":
                        ext = ".gfw";
                        break;
                    default:
                        throw new NotSupportedException("Unsupported image type.");
                }
                double top, left, pixelWidth;
                using (var worldFile = new StreamReader(Path.ChangeExtension(filename, ext)))
                {
                    // Reading in world-file line order: the pixel width first, then a check that
                    // the second (rotation) line is zero, then lines three and four are skipped,
                    // then the x and y of the upper-left pixel. The skipped fourth line is the
                    // pixel height, so pixels are taken as square and sized by the width.
                    pixelWidth = double.Parse(worldFile.ReadLine(), CultureInfo.InvariantCulture);
                    var colRotation = double.Parse(worldFile.ReadLine(), CultureInfo.InvariantCulture);
                    if (colRotation != 0) throw new NotSupportedException("Map must not be rotated!");
                    worldFile.ReadLine();
                    worldFile.ReadLine();
                    left = double.Parse(worldFile.ReadLine(), CultureInfo.InvariantCulture);
                    top = double.Parse(worldFile.ReadLine(), CultureInfo.InvariantCulture);
                }
                PointDouble nwCorner = new PointDouble(left, top);
                // Example: left 400000, top 300000, a 1000 by 800 image and pixel width 2 give NE
                // (402000, 300000) and SW (400000, 298400). Y decreases going down the image.
                PointDouble neCorner = new PointDouble(left + image.Width * pixelWidth, top);
                PointDouble swCorner = new PointDouble(left, top - image.Height * pixelWidth);

                switch (units)
                {
                    case WorldFileUnits.OSGridRef:
                        // Each corner goes from OS easting/northing to WGS84 lon/lat, then to Web
                        // Mercator metres.
                        nwCorner = LonLatConversions.LonLatToWebMercator(LonLatConversions.ConvertOSToLonLat(nwCorner.X, nwCorner.Y));
                        neCorner = LonLatConversions.LonLatToWebMercator(LonLatConversions.ConvertOSToLonLat(neCorner.X, neCorner.Y));
                        swCorner = LonLatConversions.LonLatToWebMercator(LonLatConversions.ConvertOSToLonLat(swCorner.X, swCorner.Y));
                        break;
                    case WorldFileUnits.WebMercator:    // do nothing
                    default:
                        break;
                }
                result = new MapFromFile(image, nwCorner, neCorner, swCorner);
            }
            catch (Exception)
            {
                // Missing files, unparsable lines, unsupported types and rotated maps all end up
                // here, so callers must check for null.
                result = null;
            }

			return result;
		}
		private MapFromFile(Image image, PointDouble nwCorner, PointDouble neCorner, PointDouble swCorner)
		{
			this.image = image;
			this.nwCorner = nwCorner;
			this.neCorner = neCorner;
			this.swCorner = swCorner;
		}

		public Image Image { get { return image; } }
		public PointDouble NWCorner { get { return nwCorner; } }
		public PointDouble NECorner { get { return neCorner; } }
		public PointDouble SWCorner { get { return swCorner; } }
	}
}
