/*
 * One class's results for one panel: the class name shown as the panel title, optional column
 * titles, rows of cells, and optional lines for the highlight area. PanelNo decides which panel
 * window shows the set.
 */
using System;

namespace GaldaVio.WinBase
{
    public class ScoreboardResultSet
    {
        private Int32 panelNo;
        private String className;
        /// <summary>
        /// When not null, it is indexed by column number and used instead of the chooser's titles,
        /// so it needs at least as many entries as the scoreboard has columns.
        /// </summary>
        private String[] titles;
        /// <summary>
        /// Rows may differ in length; panels pad short rows with empty cells.
        /// </summary>
        private ScoreboardResult[][] results;
        private String[] resultHighlightData;

        public ScoreboardResultSet(
            Int32 panelNo,
            String className,
            String[] titles,
            ScoreboardResult[][] results,
            String[] resultHighlightData = null)
        {
            this.panelNo = panelNo;
            this.className = className;
            this.titles = titles;
            this.results = results;
            this.resultHighlightData = resultHighlightData;
        }

        /// <summary>
        /// Convenience form taking plain strings: each becomes a ScoreboardResult with no style,
        /// colours or ticking time, keeping the row shape.
        /// </summary>
        public ScoreboardResultSet(
            Int32 panelNo,
            String className,
            String[] titles,
            String[][] results,
            String[] resultHighlightData = null)
        {
            this.panelNo = panelNo;
            this.className = className;
            this.titles = titles;
            this.resultHighlightData = resultHighlightData;

            this.results = new ScoreboardResult[results.Length][];
            for (int y = 0; y < results.Length; y++)
            {
                this.results[y] = new ScoreboardResult[results[y].Length];
                for (int x = 0; x < results[y].Length; x++)
                {
                    this.results[y][x] = new ScoreboardResult(results[y][x]);
                }
            }
        }

        public Int32 PanelNo
        {
            get
            {
                return panelNo;
            }
        }

        public String ClassName
        {
            get
            {
                return className;
            }
        }

        public String[] Titles
        {
            get
            {
                return titles;
            }
        }

        public ScoreboardResult[][] Results
        {
            get
            {
                return results;
            }
        }

        public String[] ResultHighlightData
        {
            get
            {
                return resultHighlightData;
            }
        }
    }
}
