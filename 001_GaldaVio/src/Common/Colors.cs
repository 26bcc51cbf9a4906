/*
 * Defines a fixed palette of opaque highlight colors as static read-only fields, built once from
 * red, green and blue parts through Color.FromArgb, which sets alpha to 255. Most hues come as a
 * pair of a base shade and a Light shade. In every pair no channel of the Light shade is lower
 * than the base, so the Light one is always the paler. Nothing here changes at run time.
 */
using System.Drawing;

namespace GaldaVio.Common
{
    public static class Colors
    {
        // Highlighting
        public static readonly Color HighlightRed = Color.FromArgb(255, 127, 127);
        public static readonly Color HighlightRedLight = Color.FromArgb(255, 179, 179);

        public static readonly Color HighlightBlue = Color.FromArgb(146, 191, 254);
        public static readonly Color HighlightBlueLight = Color.FromArgb(193, 218, 254);

        public static readonly Color HighlightOrange = Color.FromArgb(252, 182, 111);
        public static readonly Color HighlightOrangeLight = Color.FromArgb(255, 216, 158);

        public static readonly Color HighlightGreen = Color.FromArgb(137, 201, 128);
        public static readonly Color HighlightGreenLight = Color.FromArgb(196, 230, 191);

        public static readonly Color HighlightViolet = Color.FromArgb(155, 76, 235);
        public static readonly Color HighlightVioletLight = Color.FromArgb(215, 135, 255);

        public static readonly Color HighlightCyan = Color.FromArgb(153, 204, 204);
        public static readonly Color HighlightCyanLight = Color.FromArgb(153, 255, 255);

        public static readonly Color HighlightYellow = Color.FromArgb(204, 204, 51);
        public static readonly Color HighlightYellowLight = Color.FromArgb(255, 255, 153);

        /// <summary>
        /// Gold, silver and bronze stand alone, with no Light partner.
        /// </summary>
        public static readonly Color HighlightGold = Color.FromArgb(203, 202, 83);
        public static readonly Color HighlightSilver = Color.FromArgb(186, 186, 186);
        public static readonly Color HighlightBronze = Color.FromArgb(210, 156, 120);
    }
}
