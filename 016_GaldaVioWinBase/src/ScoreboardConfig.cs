/*
 * Serializable snapshot of the scoreboard settings, written by ScoreboardControl.UiToConfig and
 * applied by ConfigToUi. Panels holds one entry per open panel window, and Columns one per chooser
 * column.
 */
using System;
using System.Drawing;

namespace GaldaVio.WinBase
{
    [Serializable]
    public class ScoreboardConfig
    {
        public Boolean ShowLogo;
        public Int32 FontSize;
        public Int32 ScrollSpeed;
        public Int32 PodiumPlaces;
        /// <summary>
        /// Nullable; copied from the top-N control's value.
        /// </summary>
        public Int32? TopN;
        public ScoreboardPanelConfig[] Panels;
        public ScoreboardColumnConfig[] Columns;
        public Decimal? RefreshInterval;
        /// <summary>
        /// Left null when the scoreboard has no result highlight settings.
        /// </summary>
        public ScoreboardResultHighlightConfig ResultHighlight;
        public Object Extension;
    }

    [Serializable]
    public class ScoreboardResultHighlightConfig
    {
        public Rectangle ResultHighlightLocation;

        public Rectangle ScoreboardLocation;

        /// <summary>
        /// One font size per highlight row, in row order.
        /// </summary>
        public Int32[] FontSizes;
    }

    [Serializable]
    public class ScoreboardPanelConfig
    {
        public Rectangle Bounds;
        public Int32 RepeatsOfColumns;
    }

    [Serializable]
    public class ScoreboardColumnConfig
    {
        public Boolean Selected;
        public Int32 Width;
    }
}
