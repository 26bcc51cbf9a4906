/*
 * Renders a map view onto a Graphics surface in layers. The frame is given in fractional tile
 * coordinates at one zoom level, where each tile unit becomes 256 pixels measured from the view's
 * north-west corner. DrawImage paints, in order, background tiles, overlay map images, course
 * symbols, the track and track feature markers, so each later layer covers the earlier ones. A
 * BackgroundLayer supplies a download URL and a cache file name for each tile. GetBackgroundImage
 * downloads a tile only when its file is missing under the cache folder given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.IO;
using System.Net;
using GaldaVio.Base;

namespace GaldaVio.GPS
{
    public class MapDrawHelper
    {
        /// <summary>
        /// Root of the tile cache. The constructor creates it if it is absent, and
        /// GetBackgroundImage adds one subfolder per layer.
        /// </summary>
        private string mapImageCacheFolder;

        /// <summary>
        /// Returns the selectable layers in a fixed order. The first keyed layer is added first,
        /// and only when its licence value is non-empty. The three styles that follow share one
        /// licence value and are always added, because their URLs omit the key when it is empty.
        /// The last two layers need no licence value.
        /// </summary>
        public static BackgroundLayer[] GetBackgroundLayers (ConnectionString licences)
        {
            List<BackgroundLayer> backgroundLayers = new List<BackgroundLayer> ();

            if (!string.IsNullOrEmpty(licences.GetValue(TracestackTopoBackgroundLayer.ConnectionStringName)))
            {
                backgroundLayers.Add (new TracestackTopoBackgroundLayer (licences.GetValue(TracestackTopoBackgroundLayer.ConnectionStringName)));
            }
            backgroundLayers.Add(new ThunderforestCycleBackgroundLayer(licences.GetValue(ThunderforestBackgroundLayer.ConnectionStringName)));
            backgroundLayers.Add(new ThunderforestOutdoorsBackgroundLayer(licences.GetValue(ThunderforestBackgroundLayer.ConnectionStringName)));
            backgroundLayers.Add(new ThunderforestLandscapeBackgroundLayer(licences.GetValue(ThunderforestBackgroundLayer.ConnectionStringName)));                          
            backgroundLayers.Add(new BingOrdnanceSurveyBackgroundLayer());
            backgroundLayers.Add(new BingAerialBackgroundLayer());
            

            return backgroundLayers.ToArray ();
        }

        /// <summary>
        /// Callback that DrawImage invokes with the pixel position and text of each labelled track
        /// point or track feature, leaving label placement to the caller.
        /// </summary>
        public delegate void AddLabel(Point point, string label);
        /// <summary>
        /// Describes one tile source: a display name, attribution text, and, for each tile (x, y at
        /// a zoom), the URL to download and the file name to cache it under. CacheFileName must
        /// differ for every tile within a layer, because a cached file is reused without its
        /// contents being checked.
        /// </summary>
        public abstract class BackgroundLayer
        {
            /// <summary>
            /// Formatting a layer as a string yields its display name.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }

            public abstract string Name { get; }
            public abstract string CacheFileName (Point tile, int zoom);
            public abstract string ImageUrl (Point tile, int zoom);
            public abstract string BackgroundLayerAttribution { get; }
        }

        abstract class SlippyMapBackgroundLayer : BackgroundLayer
        {
            private const string Extension = ".png";

            /// <summary>
            /// Builds a flat cache name from the zoom/x/y tile scheme. For zoom 12 and tile (2047,
            /// 1362) this gives 12_2047_1362.png, while SlippyImagePath gives the URL path
            /// 12/2047/1362.png.
            /// </summary>
            public override string CacheFileName(Point tile, int zoom)
            {
                return zoom.ToString() + "_" + tile.X.ToString() + "_" + tile.Y.ToString() + Extension;
            }

            protected string SlippyImagePath(Point tile, int zoom)
            {
                return zoom.ToString() + "/" + tile.X.ToString() + "/" + tile.Y.ToString() + Extension;
            }
        }

        /// <summary>
        /// Builds its URL from a style segment, the tile path and the key as a query parameter.
        /// ConnectionStringName is the entry GetBackgroundLayers reads the key from.
        /// </summary>
        abstract class TracestackBackgroundLayer : SlippyMapBackgroundLayer
        {
            public const string ConnectionStringName = "Tracestack";
            private string key;

            public TracestackBackgroundLayer(string key)
            {
                this.key = key;
            }

            protected abstract string TracestackStyle { get; }
            public override string BackgroundLayerAttribution
            {
                get
                {
                    return "© OpenStreetMap contributors. Tiles courtesy of Tracestrack.";
                }
            }
            public override string ImageUrl(Point tile, int zoom)
            {
                return "https://tile.tracestrack.com/" + TracestackStyle + "/" + SlippyImagePath(tile, zoom) + "?key=" + key;
            }
        }

        class TracestackTopoBackgroundLayer : TracestackBackgroundLayer
        {
            public TracestackTopoBackgroundLayer(string key) : base(key)
            {
            }

            public override string Name => "Tracestack Topo";

            protected override string TracestackStyle => "topo__";
        }

        abstract class ThunderforestBackgroundLayer : SlippyMapBackgroundLayer
        {
            public const string ConnectionStringName = "Thunderforest";
            private string key;

            public ThunderforestBackgroundLayer(string key)
            {
                this.key = key;
            }

            protected abstract string ThunderforestStyle { get; }
            public override string ImageUrl(Point tile, int zoom)
            {
                string keyPart = string.Empty;
                // Appends the key only when one was given, so an empty or null licence value still
                // yields a URL, just without a query string.
                if (!string.IsNullOrEmpty(key))
                {
                    keyPart = "?apikey=" + key;
                }
                return "http://a.tile.thunderforest.com/" + ThunderforestStyle + "/" + SlippyImagePath(tile, zoom) + keyPart;                
            }
            public override string BackgroundLayerAttribution
            {
                get
                {
                    return "Maps © Thunderforest, Data © OpenStreetMap contributors";
                }
            }
        }

        class ThunderforestCycleBackgroundLayer : ThunderforestBackgroundLayer
        {
            public ThunderforestCycleBackgroundLayer(string key) : base(key)
            {
            }

            public override string Name => "Thunderforest Cycle";

            protected override string ThunderforestStyle => "cycle";
        }
        class ThunderforestOutdoorsBackgroundLayer : ThunderforestBackgroundLayer
        {
            public ThunderforestOutdoorsBackgroundLayer(string key) : base(key)
            {
            }
            public override string Name => "Thunderforest Outdoors";

            protected override string ThunderforestStyle => "outdoors";
        }
        class ThunderforestLandscapeBackgroundLayer : ThunderforestBackgroundLayer
        {
            public ThunderforestLandscapeBackgroundLayer(string key) : base(key)
            {
            }

            public override string Name => "Thunderforest Landscape";

            protected override string ThunderforestStyle => "landscape";
        }

        /// <summary>
        /// Caches each tile under the string LonLatConversions.TileXYToQuadKey returns for it, plus
        /// a .jpeg extension; both subclasses put the same string into their URLs.
        /// </summary>
        abstract class BingBackgroundLayer : BackgroundLayer
        {
            protected const string Extension = ".jpeg";
            public override string CacheFileName(Point tile, int zoom)
            {
                return LonLatConversions.TileXYToQuadKey(tile.X, tile.Y, zoom) + Extension;
            }
            public override string BackgroundLayerAttribution
            {
                get
                {
                    return "Image courtesy of Ordnance Survey";
                }
            }
        }

        class BingOrdnanceSurveyBackgroundLayer : BingBackgroundLayer
        {
            public override string Name => "Bing Ordnance Survey";
            public override string ImageUrl(Point tile, int zoom)
            {
                return "https://t.ssl.ak.dynamic.tiles.virtualearth.net/comp/ch/" 
                    + LonLatConversions.TileXYToQuadKey(tile.X, tile.Y, zoom) 
                    + "?mkt=en-GB&it=G,OS,BX,RL&shading=hill&n=z&og=1124&key=YOUR_BING_MAPS_KEY&c4w=1&cstl=vb&src=t";
            }
        }

        class BingAerialBackgroundLayer : BingBackgroundLayer
        {
            public override string Name => "Bing Aerial";
            public override string ImageUrl(Point tile, int zoom)
            {
                return "https://t.ssl.ak.tiles.virtualearth.net/tiles/a"
                    + LonLatConversions.TileXYToQuadKey(tile.X, tile.Y, zoom) + Extension + "?g=9311&n=z&c4w=1&src=t";
            }
        }

        /// <summary>
        /// Draws into graphics with its origin taken as tileNWCorner. Both corners are fractional
        /// tile coordinates at zoom, so a corner at X 10.25 lies a quarter of the way into tile
        /// column 10. Each optional argument left null skips its layer.
        /// </summary>
        public void DrawImage(Graphics graphics, PointDouble tileNWCorner, PointDouble tileSECorner, int zoom, BackgroundLayer backgroundLayer = null, string key = null, IMap[] maps = null, float mapOpacity = 1f, IMapFeature[] course = null, MapTrackpoint[] track = null, MapTrackpoint[] trackFeatures = null, AddLabel addLabel = null)
        {
            // background
            if (backgroundLayer != null)
            {
                // Finds the whole tile that holds the NW corner, and how far in pixels the corner
                // lies inside it. The first tile is drawn shifted left and up by that margin: X
                // 10.25 gives tile 10 and a margin of 64.
                int nwTileX = (int)Math.Floor(tileNWCorner.X);
                int nwTileY = (int)Math.Floor(tileNWCorner.Y);
                int nwTileMarginX = (int)Math.Round((tileNWCorner.X - nwTileX) * 256, MidpointRounding.AwayFromZero);
                int nwTileMarginY = (int)Math.Round((tileNWCorner.Y - nwTileY) * 256, MidpointRounding.AwayFromZero);
                // Counts the tiles needed to reach the SE corner, rounding its partial tile up. An
                // SE X of 12.5 with NW tile 10 gives 3 columns, drawn at -64, 192 and 448 across a
                // view 576 pixels wide.
                int tileWidth = (int)Math.Ceiling(tileSECorner.X) - nwTileX;
                int tileHeight = (int)Math.Ceiling(tileSECorner.Y) - nwTileY;
                for (int y = 0; y < tileHeight; y++)
                {
                    for (int x = 0; x < tileWidth; x++)
                    {
                        Image img;
                        img = GetBackgroundImage(backgroundLayer, new Point(nwTileX + x, nwTileY + y), zoom);
                        if (img != null)
                        {
                            graphics.DrawImage(img, x * 256 - nwTileMarginX, y * 256 - nwTileMarginY, 256, 256);
                            // Each tile is disposed as soon as it is drawn, because Image.FromFile
                            // keeps the cache file locked until the image is disposed.
                            img.Dispose();
                        }
                    }
                }

                string layerAttribution = backgroundLayer.BackgroundLayerAttribution;
                if (!string.IsNullOrEmpty(layerAttribution))
                {
                    Font font = Fonts.Copyright;
                    SizeF textSize = graphics.MeasureString(layerAttribution, font);
                    Brush brush = new SolidBrush(Color.FromArgb(127, Color.Black));
                    // Places the attribution in half-transparent black at the bottom-right of the
                    // view; the view's pixel size is the corner difference times 256.
                    graphics.DrawString(layerAttribution, font, brush, (float)(tileSECorner.X - tileNWCorner.X) * 256f - textSize.Width, (float)(tileSECorner.Y - tileNWCorner.Y) * 256f - textSize.Height);
                }
            }

            // maps
            if (maps != null)
            {
                // Bound used to cull overlays: the view size rounded up to whole tiles, so a width
                // of 2.25 tiles counts as 768 pixels.
                Rectangle backgroundSize = new Rectangle(0, 0, (int)Math.Ceiling(tileSECorner.X - tileNWCorner.X) * 256, (int)Math.Ceiling(tileSECorner.Y - tileNWCorner.Y) * 256);
                foreach (IMap map in maps)
                {
                    // Holds upper-left, upper-right and lower-left destination points, the order
                    // the Graphics.DrawImage parallelogram overload takes. The image is stretched
                    // so its corners land on the map's NW, NE and SW positions.
                    Point[] destinationPoints = new Point[3];
                    for (int i = 0; i < destinationPoints.Length; i++)
                    {
                        PointDouble lonLat;
                        switch (i)
                        {
                            case 0:
                                lonLat = map.NWCorner;
                                break;
                            case 1:
                                lonLat = map.NECorner;
                                break;
                            case 2:
                                lonLat = map.SWCorner;
                                break;
                            default:
                                throw new InvalidOperationException("Should only be 3 points!");
                        }
                        // Corner positions go through MercatorToTile, not the WorldToTilePos used
                        // for the later layers.
                        PointDouble tilePos = LonLatConversions.MercatorToTile(lonLat, zoom);
                        destinationPoints[i] = new Point((int)Math.Round((tilePos.X - tileNWCorner.X) * 256), (int)Math.Round((tilePos.Y - tileNWCorner.Y) * 256));
                    }
                    // Draws the map only when a box overlaps the view. The box starts at the NW
                    // corner, is NE.X minus NW.X wide and SW.Y minus NW.Y tall.
                    // Rectangle.Intersect returns Rectangle.Empty when the two do not meet.
                    if (Rectangle.Intersect(new Rectangle(destinationPoints[0].X, destinationPoints[0].Y, destinationPoints[1].X - destinationPoints[0].X, destinationPoints[2].Y - destinationPoints[0].Y), backgroundSize) != Rectangle.Empty)
                    {
                        ImageAttributes imageAttributes = new ImageAttributes();
                        ColorMatrix colorMatrix = new ColorMatrix();
                        // Matrix33 scales every pixel's alpha, so an opacity of 0.5 halves each
                        // pixel's opacity and 1 leaves the image as it is.
                        colorMatrix.Matrix33 = mapOpacity; // make whole image semi transparent
                        imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                        graphics.DrawImage(map.Image, destinationPoints, new Rectangle(0, 0, map.Image.Width, map.Image.Height), GraphicsUnit.Pixel, imageAttributes);
                    }
                }
            }

            // course
            if (course != null)
            {
                Pen coursePen = new Pen(Color.FromArgb(0x7f, Color.Magenta), 3);
                Brush textBrush = new SolidBrush(Color.Magenta);
                foreach (IMapFeature mapFeature in course)
                {
                    PointDouble mapPos = LonLatConversions.WorldToTilePos(mapFeature.LonLat, zoom);
                    Point point = new Point((int)Math.Round((mapPos.X - tileNWCorner.X) * 256), (int)Math.Round((mapPos.Y - tileNWCorner.Y) * 256));
                    // Start is a triangle 30 pixels wide, with its apex 15 pixels above the point
                    // and its base 15 below. A control is a circle 30 pixels across. A finish adds
                    // a 15-pixel circle inside a 30-pixel one.
                    switch (mapFeature.MapFeatureType)
                    {
                        case MapFeatureType.Start:
                            graphics.DrawPolygon(coursePen, new Point[] { new Point(point.X, point.Y - 15), new Point(point.X + 15, point.Y + 15), new Point(point.X - 15, point.Y + 15) });
                            break;
                        case MapFeatureType.Control:
                            graphics.DrawEllipse(coursePen, new Rectangle(point.X - 15, point.Y - 15, 30, 30));
                            break;
                        case MapFeatureType.Finish:
                            graphics.DrawEllipse(coursePen, new Rectangle(point.X - 7, point.Y - 7, 15, 15));
                            graphics.DrawEllipse(coursePen, new Rectangle(point.X - 15, point.Y - 15, 30, 30));
                            break;
                    }
                    if (!string.IsNullOrEmpty(mapFeature.MapLabel))
                    {
                        // The label starts 15 pixels right of and 30 above the point, clear of the
                        // symbol.
                        graphics.DrawString(mapFeature.MapLabel, Fonts.BigLabel, textBrush, new Point(point.X + 15, point.Y - 30));
                    }
                }
            }

            // Requiring at least two points means every DrawLines call below gets two or more
            // points. The list always holds the previous point before the current one is added.
            if (track != null && track.Length > 1)
            {
                List<Point> pointList = new List<Point>();
                for (int i = 0; i < track.Length; i++)
                {
                    PointDouble mapPos = LonLatConversions.WorldToTilePos(track[i].LonLat, zoom);
                    Point point = new Point((int)Math.Round((mapPos.X - tileNWCorner.X) * 256), (int)Math.Round((mapPos.Y - tileNWCorner.Y) * 256));                       
                    pointList.Add(point);
                    // Labels go to the callback as soon as each labelled point's pixel position is
                    // known, rather than being drawn here.
                    if (addLabel != null && !string.IsNullOrEmpty(track[i].Label))
                    {
                        addLabel.Invoke(point, track[i].Label);
                    }
                    // Draws a run of points with the same colour and label as one polyline when
                    // the display changes or the track ends. With colours A, A, B, B: at i 2,
                    // points 0 to 2 are drawn in A and the list restarts at point 2; at i 3,
                    // points 2 and 3 are drawn in B. Each run therefore shares its end point with
                    // the next, and the segment into a changed point keeps the earlier colour.
                    if (((i > 0) && (!track[i].SameDisplay(track[i - 1]))) || (i == (track.Length - 1)))
                    {
                        MapTrackpoint previousMapTrackpoint;
                        // At the last point the run takes that point's own colour, so with A, A, B
                        // the single final draw covers points 0 to 2 in B.
                        if (i == (track.Length - 1))
                        {
                            previousMapTrackpoint = track[i];
                        }
                        else
                        {
                            previousMapTrackpoint = track[i - 1];
                        }
                        Color trackColour = Color.FromArgb(0x7f, previousMapTrackpoint.Colour);
                        Pen trackPen = new Pen(trackColour, 5);
                        graphics.DrawLines(trackPen, pointList.ToArray());
                        // The list is restarted only before the last point, which carries the
                        // shared boundary point into the next run.
                        if (i < track.Length - 1)
                        {
                            pointList.Clear();
                            pointList.Add(point);
                        }
                    }
                }
            }
            if (trackFeatures != null)
            {
                foreach (MapTrackpoint trackpoint in trackFeatures)
                {
                    Pen pen = new Pen(trackpoint.Colour, 5);
                    PointDouble mapPos = LonLatConversions.WorldToTilePos(trackpoint.LonLat, zoom);
                    Point point = new Point((int)Math.Round((mapPos.X - tileNWCorner.X) * 256), (int)Math.Round((mapPos.Y - tileNWCorner.Y) * 256));
                    // Each feature is a circle 5 pixels across stroked with a 5-pixel pen in its
                    // own colour, so it shows as a dot.
                    graphics.DrawEllipse(pen, new Rectangle(point.X - 2, point.Y - 2, 5, 5));
                    if (addLabel != null && !string.IsNullOrEmpty(trackpoint.Label))
                    {
                        addLabel.Invoke(point, trackpoint.Label);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the cache root if it is missing; an existing folder and the tiles already in it
        /// are reused.
        /// </summary>
        public MapDrawHelper(string mapImageCacheFolder)
        {
            this.mapImageCacheFolder = mapImageCacheFolder;

            if (!Directory.Exists(this.mapImageCacheFolder))
            {
                Directory.CreateDirectory(this.mapImageCacheFolder);
            }
        }

        /// <summary>
        /// Returns a tile image from the cache, downloading the tile first when its file does not
        /// exist. The caller owns the returned image and must dispose it, as DrawImage does.
        /// </summary>
        private Image GetBackgroundImage (BackgroundLayer backgroundLayer, Point tile, int zoom)
        {
            // Each layer gets its own subfolder, named from its display name through
            // MakeFilenameNoExtension, so layers that share a file naming scheme do not overwrite
            // each other's tiles.
            string folder = mapImageCacheFolder + Path.DirectorySeparatorChar + CommonFunctions.MakeFilenameNoExtension(backgroundLayer.Name);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            string file = folder + Path.DirectorySeparatorChar + backgroundLayer.CacheFileName(tile, zoom);
            // Only the file's existence is checked, so a cached tile is never downloaded again.
            if (!File.Exists(file))
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(backgroundLayer.ImageUrl (tile, zoom), file);
                }
            }
            return Image.FromFile(file);
        }
    }
}
