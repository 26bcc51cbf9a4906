/*
 * Defines what DrawImage draws over the background: overlay images placed by three corners, course
 * features drawn as symbols by kind, and track points with a colour and a label. MapFeature and
 * MapTrackpoint only hold the values given to their constructors.
 */
using System.Drawing;

namespace GaldaVio.GPS
{
    /// <summary>
    /// A north-up map image placed by the Web Mercator positions of three of its corners.
    /// </summary>
    public interface IMap
    {
        Image Image { get; }
        PointDouble NWCorner { get; }
        PointDouble NECorner { get; }
        PointDouble SWCorner { get; }
    }

    /// <summary>
    /// Selects the symbol DrawImage draws: a triangle, a circle or a double circle.
    /// </summary>
    public enum MapFeatureType
    {
        Start,
        Control,
        Finish,
    }

    /// <summary>
    /// A course feature to draw: its position (null when not placed), kind and label.
    /// </summary>
    public interface IMapFeature
    {
        PointDouble LonLat { get; }
        MapFeatureType MapFeatureType { get; }
        string MapLabel { get; }
    }

    public class MapFeature : IMapFeature
    {
        private PointDouble lonLat;
        private MapFeatureType type;
        private string label;

        public MapFeature(PointDouble lonLat, MapFeatureType type, string label)
        {
            this.lonLat = lonLat;
            this.type = type;
            this.label = label;
        }

        public PointDouble LonLat
        {
            get
            {
                return lonLat;
            }
        }

        public MapFeatureType MapFeatureType
        {
            get
            {
                return type;
            }
        }

        public string MapLabel
        {
            get
            {
                return label;
            }
        }
    }

    /// <summary>
    /// One point of a drawn track, or a standalone track feature; consecutive track points that
    /// share colour and label are drawn as one stroke.
    /// </summary>
    public class MapTrackpoint
    {
        private PointDouble lonLat;
        private Color colour;
        private string label;

        public MapTrackpoint(PointDouble lonLat, Color colour, string label)
        {
            this.lonLat = lonLat;
            this.colour = colour;
            this.label = label;
        }

        public PointDouble LonLat
        {
            get
            {
                return lonLat;
            }
        }

        public Color Colour
        {
            get
            {
                return colour;
            }
        }

        public string Label
        {
            get
            {
                return label;
            }
        }

        /// <summary>
        /// Compares only colour and label, not position. System.Drawing.Color equality also
        /// compares how the colour was made, so a named colour and the same ARGB value from
        /// FromArgb are not equal.
        /// </summary>
        public bool SameDisplay(MapTrackpoint other) 
        {
            return ((Colour == other.Colour) && (Label == other.Label));
        }
    }
}
