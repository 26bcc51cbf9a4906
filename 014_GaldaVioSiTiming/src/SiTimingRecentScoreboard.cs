/*
 * Base for scoreboards that list results from a recent time window; subclasses supply the rows and
 * the board title. The user sets the window in minutes and a maximum number of rows. On each
 * refresh, the event's current time of day and the window give a cut-off time, and the subclass
 * returns rows for it. The rows are then cut to the maximum and packed as a single result set with
 * column titles. Multi-panel, podium and top-N are switched off, and the board refreshes every
 * five seconds by default.
 */
using System;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Label = GaldaVio.WinBase.Label;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    public abstract class SiTimingRecentScoreboard : SiTimingScoreboard
    {
        protected bool testing;

        private TextBoxInteger minutes;
        private SpinBox maxNumberToDisplay;
        
        protected abstract string ScoreboardTitle { get; }

        /// <summary>
        /// Carries the rows from the subclass, one array per row, with optional highlight strings
        /// alongside.
        /// </summary>
        protected class RecentScoreboardResultsTransfer
        {
            public RecentScoreboardResultsTransfer(ScoreboardResult[][] results, string[] resultHighlightData = null)
            {
                this.Results = results;
                this.ResultHighlightData = resultHighlightData;
            }

            public ScoreboardResult[][] Results { get; private set; }
            public string[] ResultHighlightData { get; private set; }
        }

        protected abstract RecentScoreboardResultsTransfer GetResults(TimeSpan refreshTime, TimeSpan recentIsAfter);

        public SiTimingRecentScoreboard(SiTiming application, View parentView, int numberColumns, bool testing)
            : base(application, parentView, numberColumns)
        {
            this.testing = testing;
        }

        protected override Label[] CreateSelectionControls(ScoreboardControl scoreboardControl)
        {
            this.minutes = new TextBoxInteger(this);
            this.minutes.Label = "Time to show (mins)";
            this.minutes.ClearValue = 20;

            this.maxNumberToDisplay = new SpinBox(this);
            this.maxNumberToDisplay.Text = "Maximum number to display";
            this.maxNumberToDisplay.SetRange(20, 5, 200, 1);

            // No selection labels are returned for these two controls.
            return new Label[] { };
        }

        protected override ScoreboardParameters GetParameters
        {
            get
            {
                // The base settings are read first, including the podium and top-N flags set by
                // SiTimingScoreboard, and are then overridden here.
                var p = base.GetParameters;

                p.AllowMultiPanel = false;

                p.DefaultPodiumPlaces = 0;
                p.PodiumApplies = false;

                p.TopNApplies = false;

                p.DefaultScrollSpeed = 10;

                return p;
            }
        }

        protected override int DefaultRefreshSeconds { get { return 5; } }

        protected override bool CanShowView()
        {
            var b = base.CanShowView();

            // Test boards also need the TimingSimulator licence.
            if(this.testing)
            {
                if (!this.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.TimingSimulator))
                    b = false;
            }

            return b;
        }

        protected override ScoreboardResultsSetsTransfer RefreshResults(int? topN)
        {
            ScoreboardResult[][] results = new ScoreboardResult[0][];
            string[] resultHighlightData = null;

            // When no minutes value is entered, no rows are fetched, but a titled empty set is
            // still returned.
            if (this.minutes.Value != null)
            {
                // TimeNowTimeOfDay() is better for non-testing, as it adjusts to the EVENT time zone.
                TimeSpan refreshTime = this.DataTableCacheGet.Event.TimeNowTimeOfDay(this.testing);

                TimeSpan recentIsAfter = CommentaryData.RecentIsAfter(refreshTime, this.minutes.Value.Value);

                var res = this.GetResults(refreshTime, recentIsAfter);

                results = res.Results;

                // Rows beyond the maximum are dropped and the first ones are kept; for example, 35
                // rows with a maximum of 20 leave rows 0 to 19.
                if(results.Length >= this.maxNumberToDisplay.Value)
                    Array.Resize<ScoreboardResult[]>(ref results, this.maxNumberToDisplay.Value);

                resultHighlightData = res.ResultHighlightData;
            }

            // Column titles come from Title, which by default reuses the names shown in the column
            // selector.
            string[] titles = new string[this.NumberColumns];
            for (int i = 0; i < this.NumberColumns; i++)
            {
                titles[i] = this.Title(i);
            }

            ScoreboardResultSet[] sets = new ScoreboardResultSet[]
            {
                new ScoreboardResultSet(0, this.ScoreboardTitle, titles, results, resultHighlightData)
            };

            return new ScoreboardResultsSetsTransfer(sets, true, new string[0], false);
        }

        protected virtual string Title(int columnNo)
        {
            return this.GetColumnNameForColumnSelector(columnNo);
        }
    }
}
