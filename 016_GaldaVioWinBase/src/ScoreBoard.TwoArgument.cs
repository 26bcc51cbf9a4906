/*
 * Builds a scoreboard view: a footer holding a refresh controller and two buttons, plus a
 * ScoreboardControl that receives the subclass's column callbacks. Results come from the abstract
 * RefreshResults inside a background process and are pushed into the control. A manual refresh
 * also forces the panels to change. DelayedBuild creates the controller and the control, so
 * OpenViewShowData, CloseView, Redimension and the configuration methods all need it to have run
 * first. Subclasses supply the columns, widths, alignment, results and saving, and the refresh
 * interval is stored in ScoreboardConfig alongside the control's own settings.
 */
using System;
using System.Windows.Forms;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public abstract class ScoreBoard<T1, T2> : View<T1, T2>
        where T1 : WinApplication
        where T2 : View.DataTableCacheGetBase
    {
        /// <summary>
        /// Column count passed to the constructor and handed to the control when it is built;
        /// Redimension keeps it in step afterwards.
        /// </summary>
        private int numberColumns;
        private AutoRefreshController resultsRefresh;
        private Button forceChangePanels;
        private ScoreboardControl scoreboardControl;

        protected int PanelCount => scoreboardControl.PanelCount;

        protected int 
            NumberColumns => numberColumns;

        public ScoreBoard(T1 application, View parentView, int numberColumns) : base(application, parentView)
        {
            this.numberColumns = numberColumns;
        }

        /// <summary>
        /// Updates the stored count and the live control together, so NumberColumns matches what
        /// the control shows; scoreboardControl must already exist, which means DelayedBuild has
        /// run.
        /// </summary>
        protected void Redimension(int numberColumns)
        {
            this.numberColumns = numberColumns;
            scoreboardControl.Redimension(numberColumns);
        }

        protected override void DelayedBuild()
        {
            LayoutPanel resultFooterPanel = new LayoutPanel(this, true);

            resultsRefresh = new AutoRefreshController(resultFooterPanel, false, false);
            resultsRefresh.Text = "Results Data Pool";
            resultsRefresh.StartStopName = "Data Timer";
            resultsRefresh.RefreshName = "Refresh & Restart";
            resultsRefresh.Refresh = Refresh;

            forceChangePanels = new Button(resultFooterPanel);
            forceChangePanels.Text = "Restart Panels";
            // Konfiguration speichern
            Button saveConfigurationButton = new Button(resultFooterPanel);
            saveConfigurationButton.Text = "Save Configuration";
            saveConfigurationButton.ClickDelegate = SaveConfiguration;

            scoreboardControl = new ScoreboardControl(
                this,
                numberColumns,
                CreateSelectionControls,
                ChangedPanelCount,
                ColumnSelectedByDefault,
                GetDefaultWidth,
                EnabledColumns,
                GetColumnNameForColumnSelector,
                GetRightAlign);

            // Bound only after the control exists, because binding the method group on a null
            // scoreboardControl would throw.
            forceChangePanels.ClickDelegate = scoreboardControl.ForceChange;

        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Starts the refresh interval at DefaultRefreshSeconds, which is 120 unless
            // overridden, with the fixed values 1, 900 and 1.
            resultsRefresh.SetRange(DefaultRefreshSeconds, 1, 900, 1);
            scoreboardControl.OpenControl(GetParameters);
        }

        protected override void CloseView()
        {
            scoreboardControl.CloseControl();
            base.CloseView();
        }

        /// <summary>
        /// While a refresh is running and a panel holds focus, focus stays where it is; in every
        /// other case it moves to the first control.
        /// </summary>
        internal override void SetFocusFirstControl()
        {
            if (!resultsRefresh.IsRefreshing)
            {
                base.SetFocusFirstControl();
                return;
            }

            if (!scoreboardControl.AnyPanelGotFocus)
            {
                // kein Panel hat den Fokus, also den MasterSetzen um NumericUpDown nicht dowm zu setzen.
                base.SetFocusFirstControl();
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
        /// fromTimer comes from the refresh controller's callback, and only a manual refresh
        /// (false) forces the panels to change once new results are set. The exception delegate
        /// logs the error and also calls EndAsyncronousRefresh, so the refresh is ended whether or
        /// not RefreshResults throws. The method returns true every time.
        /// </summary>
        private bool Refresh(bool fromTimer)
        {
            
            Application.BackgroundProcess(
            "Refreshing", 
            delegate()
            {
                // Blocking operations only!
                scoreboardControl.SetResults(RefreshResults(scoreboardControl.TopN));
            },
            delegate()
            {
                // changed result
                resultsRefresh.EndAsyncronousRefresh();
                if (fromTimer == false)
                {
                    scoreboardControl.ForceChange();
                }
            },
            delegate(Exception e)
            {
                Application.LogException(e);
                resultsRefresh.EndAsyncronousRefresh();
            } );
            return true;
        }

        /// <summary>
        /// Configuration
        /// </summary>
        protected virtual ScoreboardConfig UiToConfig()
        {
            // Takes the control's settings first and then adds the refresh interval.
            ScoreboardConfig config = scoreboardControl.UiToConfig();
            config.RefreshInterval = resultsRefresh.Value;
            return config;
        }

        protected virtual void ConfigToUi(ScoreboardConfig config)
        {
            scoreboardControl.ConfigToUi(config);
            // RefreshInterval must have a value here, because reading Value of an empty nullable
            // throws InvalidOperationException.
            resultsRefresh.Value = config.RefreshInterval.Value;
        }

        protected virtual ScoreboardParameters GetParameters => new ScoreboardParameters();

        protected virtual int DefaultRefreshSeconds => 120;

        /// <summary>
        /// overwritteable delegates
        /// </summary>
        protected virtual void ChangedPanelCount()
        {
        }

        /// <summary>
        /// By default every column starts selected.
        /// </summary>
        protected virtual bool ColumnSelectedByDefault(int columnNo)
        {
            return true;
        }

        protected abstract int GetDefaultWidth(int columnNo);
        protected abstract Label[] CreateSelectionControls(ScoreboardControl control);
        protected abstract int[] EnabledColumns();
        protected abstract string GetColumnNameForColumnSelector(int columnNo);
        protected abstract bool GetRightAlign(int columnNo);
        protected abstract ScoreboardResultsSetsTransfer RefreshResults(int? topN);
        protected abstract void SaveConfiguration();
    }
}
