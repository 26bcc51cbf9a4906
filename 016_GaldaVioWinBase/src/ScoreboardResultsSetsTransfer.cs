/*
 * Carries a complete set of results to ScoreboardControl.SetResults, which stores the sets, the
 * show-class-name flag and the per-panel subtitles together.
 */
using System;

namespace GaldaVio.WinBase
{
    public class ScoreboardResultsSetsTransfer
    {
        private ScoreboardResultSet[] resultsSets;
        private Boolean showClassName;
        /// <summary>
        /// Indexed by panel number; panels beyond the array's length show no subtitle.
        /// </summary>
        private String[] panelSubtitles;
        /// <summary>
        /// When true, SetResults makes every panel drop its pause and restart at its first set on
        /// the next tick.
        /// </summary>
        private Boolean forcePanelChange;

        public ScoreboardResultsSetsTransfer(
            ScoreboardResultSet[] resultsSets,
            Boolean showClassName,
            String[] panelSubtitles,
            Boolean forcePanelChange = false)
        {
            this.resultsSets = resultsSets;
            this.showClassName = showClassName;
            this.panelSubtitles = panelSubtitles;
            this.forcePanelChange = forcePanelChange;
        }

        public ScoreboardResultSet[] ResultsSets
        {
            get
            {
                return resultsSets;
            }
        }

        public Boolean ShowClassName
        {
            get
            {
                return showClassName;
            }
        }

        public String[] PanelSubtitles
        {
            get
            {
                return panelSubtitles;
            }
        }

        public Boolean ForcePanelChange
        {
            get
            {
                return forcePanelChange;
            }
        }
    }
}
