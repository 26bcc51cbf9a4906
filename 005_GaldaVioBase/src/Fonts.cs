using System.Drawing;

namespace GaldaVio.Base
{
    /// <summary>
    /// The fonts the programs' windows, controls and map drawing share.
    /// </summary>
    public static class Fonts
    {
        public const string DefaultFontFamily = "Microsoft Sans Serif";

        /// <summary>
        /// These fonts are shared by all users, so callers must not dispose them. Sizes are in
        /// points.
        /// </summary>
        public static readonly Font Default = new Font(DefaultFontFamily, 9f);
        public static readonly Font Title = new Font(DefaultFontFamily, 9f, FontStyle.Bold);
        public static readonly Font GridTitle = new Font(DefaultFontFamily, 9f, FontStyle.Bold);
        public static readonly Font Copyright = new Font(DefaultFontFamily, 7f);
        public static readonly Font BigLabel = new Font(DefaultFontFamily, 14f);
        public static readonly Font VeryBigLabel = new Font(DefaultFontFamily, 24f);
    }
}
