/*
 * Immutable description of one grid cell: its text plus optional fore, back and status colours and
 * font style, where null means the grid's default. GridControl.Render reads these values to style
 * each cell.
 */
using System.Drawing;

namespace GaldaVio.WinBase
{
    public class GridCell
    {
        /// <summary>
        /// One instance can be shared, because every property has a private setter and is set only
        /// in the constructor.
        /// </summary>
        public static readonly GridCell Empty = new GridCell(string.Empty);

        public GridCell(string text, Color? foreColour = null, Color? backColour = null, FontStyle? fontStyle = null, Color? statusColour = null)
        {
            Text = text;
            ForeColour = foreColour;
            BackColour = backColour;
            FontStyle = fontStyle;
            StatusColour = statusColour;
        }

        public string Text
        {
            get;
            private set;
        }

        public Color? ForeColour
        {
            get;
            private set;
        }

        public Color? BackColour
        {
            get;
            private set;
        }

        public FontStyle? FontStyle
        {
            get;
            private set;
        }

        public Color? StatusColour
        {
            get;
            private set;
        }
    }
}
