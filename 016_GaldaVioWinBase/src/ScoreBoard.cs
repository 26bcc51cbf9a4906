/*
 * Abstract base for a view that shows scoreboard panels fed by a results pool that refreshes on a
 * timer. DelayedBuild creates the refresh controller, the restart and save buttons and a
 * ScoreboardControl wired to the subclass's column and selection callbacks. OpenViewShowData then
 * sets the refresh range and opens that control, and CloseView closes it before the base view
 * closes. Each refresh runs RefreshResults in the background with the control's TopN and hands the
 * results to the control.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.WinBase
{
    // A scoreboard shows a number of panels and a main results area
    public abstract class ScoreBoard<T1, T2, T3> : View<T1, T2, T3>
        where T1 : WinDataApplication<T2>
        where T2 : Database
        where T3 : View.DataTableCacheGetBase
    {
        private int numberColumns; // of columns displaying results
        private AutoRefreshController resultsRefresh;
        private Button forceChangePanels;
        private ScoreboardControl scoreboardControl;

        public ScoreBoard(T1 application, View parentView, int numberColumns)
            : base(application, parentView, false)
        {
            this.numberColumns = numberColumns;
        }

        protected abstract int GetDefaultWidth(int columnNo);

        protected abstract Label[] CreateSelectionControls(ScoreboardControl control);

        protected abstract int[] EnabledColumns();

        protected abstract string GetColumnNameForColumnSelector(int columnNo);

        protected abstract bool GetRightAlign(int columnNo);

        /// <summary>
        /// Needs DelayedBuild to have run, since it forwards to the scoreboard control; it keeps
        /// the stored count in step with the control.
        /// </summary>
        protected void Redimension(int numberColumns)
        {
            this.numberColumns = numberColumns;
            scoreboardControl.Redimension(numberColumns);
        }

        /// <summary>
        /// Called by Refresh inside Application.BackgroundProcess, with the scoreboard control's
        /// TopN.
        /// </summary>
        protected abstract ScoreboardResultsSetsTransfer RefreshResults(int? topN);

        protected override void DelayedBuild()
        {
            LayoutPanel layoutResultsPool = new LayoutPanel(this, true);
            resultsRefresh = new AutoRefreshController(layoutResultsPool, false, false);
            resultsRefresh.Text = "Results Data Pool";
            resultsRefresh.StartStopName = "Data Timer";
            resultsRefresh.RefreshName = "Refresh & Restart";
            // Refresh is called back with a flag; when that flag is false, the panels are also
            // restarted once results arrive.
            resultsRefresh.Refresh = Refresh;

            forceChangePanels = new Button(layoutResultsPool);
            forceChangePanels.Text = "Restart Panels";

            Button saveConfiguration = new Button(layoutResultsPool);
            saveConfiguration.Text = "Save Configuration";
            saveConfiguration.ClickDelegate = SaveConfiguration;

            scoreboardControl = new ScoreboardControl(this, numberColumns, CreateSelectionControls, ChangedPanelCount,
                ColumnSelectedByDefault, GetDefaultWidth, EnabledColumns, GetColumnNameForColumnSelector, GetRightAlign);

            // Restart Panels calls ForceChange directly, without fetching new results.
            forceChangePanels.ClickDelegate = scoreboardControl.ForceChange;
        }

        protected abstract void SaveConfiguration();

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Runs on every open, after the base has shown data and before the control opens with
            // the subclass's parameters.
            resultsRefresh.SetRange(DefaultRefreshSeconds, 1, 900, 1);

            scoreboardControl.OpenControl(GetParameters);
        }

        protected override void CloseView()
        {
            scoreboardControl.CloseControl();

            base.CloseView();
        }

        protected int PanelCount
        {
            get
            {
                return scoreboardControl.PanelCount;
            }
        }

        protected int NumberColumns
        {
            get
            {
                return numberColumns;
            }
        }

        /// <summary>
        /// While a refresh is running, focus moves to the first control only if no panel has it, so
        /// a refresh does not pull focus away from a panel.
        /// </summary>
        internal override void SetFocusFirstControl()
        {
            // let the user pick the ones that aren't grid, but if we're still on the grid, set focus
            if (resultsRefresh.IsRefreshing == false)
            {
                base.SetFocusFirstControl();
            }
            else
            {
                if (!scoreboardControl.AnyPanelGotFocus)
                {
                    base.SetFocusFirstControl();
                }
            }
        }

        protected void AdjustDisabledColumns()
        {
            scoreboardControl.AdjustDisabledColumns();
        }

        protected bool ColumnOnScoreboard(int columnNo)
        {
            return scoreboardControl.ColumnSelected(columnNo);
        }

        /// <summary>
        /// Starts the work and returns true at once, before results arrive. On success the refresh
        /// is ended and, unless the call came from the timer, the panels are forced to change. On
        /// failure the exception is logged and the refresh is still ended.
        /// </summary>
        private bool Refresh(bool fromTimer)
        {
            Application.BackgroundProcess("Refreshing",
                delegate ()
                {
                    scoreboardControl.SetResults(RefreshResults(scoreboardControl.TopN));
                },
                delegate ()
                {
                    resultsRefresh.EndAsyncronousRefresh();

                    if (fromTimer == false)
                    {
                        scoreboardControl.ForceChange();
                    }
                },
                delegate (Exception e)
                {
                    Application.LogException(e);
                    resultsRefresh.EndAsyncronousRefresh();
                }
            );
            return true;
        }

        /// <summary>
        /// Adds the refresh interval to the control's configuration.
        /// </summary>
        protected virtual ScoreboardConfig UiToConfig()
        {
            ScoreboardConfig config = scoreboardControl.UiToConfig();
            config.RefreshInterval = resultsRefresh.Value;
            return config;
        }

        /// <summary>
        /// config.RefreshInterval must hold a value, since reading Value on an empty nullable
        /// throws.
        /// </summary>
        protected virtual void ConfigToUi(ScoreboardConfig config)
        {
            scoreboardControl.ConfigToUi(config);
            resultsRefresh.Value = config.RefreshInterval.Value;
        }

        protected virtual ScoreboardParameters GetParameters
        {
            get
            {
                return new ScoreboardParameters();
            }
        }

        protected virtual int DefaultRefreshSeconds
        {
            get
            {
                // Two minutes between automatic refreshes unless a subclass overrides it.
                return 120;
            }
        }

        protected virtual void ChangedPanelCount()
        {
            // do nothing here
        }

        /// <summary>
        /// Every column starts on the scoreboard unless a subclass overrides this.
        /// </summary>
        protected virtual bool ColumnSelectedByDefault(int columnNo)
        {
            return true;
        }
    }
}
