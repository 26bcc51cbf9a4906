/*
 * Base for live monitor views that show a regularly refreshed grid of recent event data;
 * subclasses supply the selection controls, the set of columns and the rows. The base builds the
 * shared controls around the subclass's selection controls and, on each open, sizes the column
 * chooser and the grid to the subclass's column count. On each auto-refresh it takes the event's
 * current time, derives the recent and highlight cut-off times, asks the subclass for rows, and
 * applies column visibility, widths, alignment and titles. In full screen the selection controls
 * are hidden and their labels appear on the refresh line instead. In test mode the view needs the
 * simulator licence and logs how long each refresh takes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public abstract class MonitorViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// Background colour that BackColour returns for rows the caller marks as recent.
        /// </summary>
        private static readonly Color RecentEventColour = Color.FromArgb(192, 192, 255);

        private Label nothingSelected;
        private DataLabel lastRefresh;
        private Label fullScreenHelpLabel;
        private SpinBox recentEventsToShow;
        private SpinBox highlightRecentEvents;
        private SpinBox textSize;
        private ColumnChooserControl columnChooserControl;
        private GridNoData grid;

        /// <summary>
        /// Test mode appends "(Test)" to the name, requires the TimingSimulator licence, and passes
        /// true to the event's clock calls.
        /// </summary>
        private bool testing;
        /// <summary>
        /// Created on each open, but only in test mode; it is also used only in test mode.
        /// </summary>
        private PerformanceLogger logger;

        /// <summary>
        /// Column count read from GetNumberColumns on each open. Every per-column array and loop in
        /// this class is sized by it.
        /// </summary>
        private int numberColumns;

        public MonitorViewBase(SiTiming application, View parentView, bool testing)
            : base(application, parentView, false)
        {
            this.testing = testing;
        }

        // Override these in implementations
        protected abstract void CreateSelectionControls();
        protected abstract string ViewName { get; }
        protected abstract int GetNumberColumns();

        protected abstract void InitialiseSelectionControls();
        protected abstract bool NothingSelected { get; }
        protected abstract string[] SelectionLabels { get; }

        protected abstract GridNoData.GridNoDataRow[] RefreshGridData(TimeSpan refreshTime, TimeSpan recentIsAfter, TimeSpan highlightIsAfter);

        // With these abstract methods, we can put the ColumnChooserControl in the base view class.

        protected abstract string ColumnTitle(int columnNo);  // This is shared with grid rendering also.
        protected abstract int ColumnWidth(int columnNo);  // Used by column chooser and grid.
        protected abstract bool ColumnApplies(int columnNo);
        protected abstract bool ColumnRightAlign(int columnNo);

        public static Color? BackColour(bool recentEvent)
        {
            if (recentEvent)
                return RecentEventColour;

            return null;
        }

        /// <summary>
        /// Maps a finishing position to a podium colour: 1 gives gold, 2 gives silver, 3 gives tan,
        /// and any other value, including 0 or a negative number, gives no colour.
        /// </summary>
        public static Color? PositionBackColour(int positionOrdinal)
        {
            switch (positionOrdinal)
            {
                case 1:
                    return Color.Gold;
                case 2:
                    return Color.Silver;
                case 3:
                    return Color.Tan;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Per-view cache for subclasses, keyed by Guid and emptied on every open.
        /// </summary>
        protected Dictionary<Guid, StoredResultCacheItem> storedResultCache = new Dictionary<Guid, StoredResultCacheItem>();

        protected sealed override void DelayedBuild()
        {
            this.nothingSelected = new Label(this);
            this.nothingSelected.SetFont(Label.FontType.Title, Color.Red);
            this.nothingSelected.Text = "NOTHING SELECTED!!!!!!";

            LayoutPanel panel = new LayoutPanel(this, true);
            this.lastRefresh = new DataLabel(panel);

            AutoRefreshController autoRefreshController = new AutoRefreshController(panel, false, false);
            autoRefreshController.SetRange(3, 1, 60, 1);
            autoRefreshController.StartStop = this.StartStop;
            autoRefreshController.Refresh = this.Refresh;

            this.fullScreenHelpLabel = new Label(this);
            this.fullScreenHelpLabel.SetFont(Label.FontType.Default, Color.Red);
            this.fullScreenHelpLabel.Text = "Enter \"Full\" Screen using the button above to hide the selection controls.";

            // The subclass's selection controls are created at this point, after the refresh panel
            // and the help label and before the shared spin boxes.
            this.CreateSelectionControls();

            this.recentEventsToShow = new SpinBox(this);
            this.recentEventsToShow.SetRange(5, 1, 300, 1);
            this.recentEventsToShow.Text = "Show Recent Events (mins)";

            this.highlightRecentEvents = new SpinBox(this);
            this.highlightRecentEvents.SetRange(1, 0, 300, 1);
            this.highlightRecentEvents.Text = "Highlight Recent Events (mins)";

            this.textSize = new SpinBox(this);
            this.textSize.SetRange(8, 2, 16, 1);
            this.textSize.Text = "Text Size";

            // Every column starts out shown. Default widths come from the subclass, and only the
            // columns that pass ColumnApplies are offered as enabled.
            this.columnChooserControl = new ColumnChooserControl(
                this, 
                1, 
                (int colNo) => // GetDefaultShowDelegate 
                { 
                    return true; 
                },
                ColumnWidth, // GetDefaultWidthDelegate 
                ColumnsApplicable, // GetEnabledColumnsDelegate 
                ColumnTitle); // GetColumnNameDelegate 

            this.grid = new GridNoData(this, 1);
        }

        public sealed override string GetName()
        {
            string name = this.ViewName;

            if (this.testing)
                name += " (Test)";

            return name;
        }

        protected override bool CanShowView()
        {
            var b = base.CanShowView();

            if (this.testing)
            {
                // A test monitor is available only with the TimingSimulator licence, even when the
                // base check allows it.
                if (!this.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.TimingSimulator))
                    b = false;
            }

            return b;
        }

        protected sealed override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The column count is read again here, so it can differ from one open to the next. The
            // chooser and the grid are redimensioned before OpenControl and before any refresh
            // reads them.
            this.numberColumns = this.GetNumberColumns();
            this.columnChooserControl.Redimension(this.numberColumns);
            this.grid.Redimension(this.numberColumns);
            this.storedResultCache.Clear();

            if (this.testing)
                this.logger = new PerformanceLogger();

            this.nothingSelected.Visible = false;

            // Subclass controls are initialised after the base state is reset, and before the
            // column chooser opens and the visibility of the selectors is set.
            this.InitialiseSelectionControls();

            this.columnChooserControl.OpenControl();

            this.ConfigureSelectors();
        }

        protected override void ChangeFullScreen()
        {
            base.ChangeFullScreen();

            this.ConfigureSelectors();
        }

        protected virtual void ConfigureSelectors()
        {
            this.fullScreenHelpLabel.Visible = !this.Application.IsFullScreen;
            // The recent-events spin box also stays hidden outside full screen when the subclass
            // reports that it does not apply.
            this.recentEventsToShow.Visible = !this.Application.IsFullScreen && this.RecentEventsToShowApplies;
            this.highlightRecentEvents.Visible = !this.Application.IsFullScreen;
            this.textSize.Visible = !this.Application.IsFullScreen;
            this.columnChooserControl.Visible = !this.Application.IsFullScreen;
        }

        /// <summary>
        /// Subclasses call this so the chooser rechecks which columns are disabled whenever the
        /// result of ColumnApplies may have changed.
        /// </summary>
        protected void RefreshColumnChooser()
        {
            this.columnChooserControl.AdjustDisabledColumns();
        }

        private void StartStop(bool nowRunning)
        {
            // Stopping auto-refresh in test mode shows the performance figures collected since the
            // view opened.
            if (!nowRunning && this.testing)
                this.Application.ShowMessage(this.logger.ShowPerformance());
        }

        private bool Refresh(bool fromTimer)
        {
            Event e = this.DataTableCacheGet.Event;

            // One time of day is taken per refresh and passed through the grid building and the
            // label, so every row is judged against the same moment.
            TimeSpan refreshTime = e.TimeNowTimeOfDay(this.testing);

            this.RefreshGrid(refreshTime);

            this.nothingSelected.Visible = this.NothingSelected;

            List<string> labels = new List<string>();

            labels.Add(
                "Last Refreshed: " + 
                e.FormatTimespanTimeOfDay(TimeFormatType.Display, refreshTime, false));

            // In full screen the selection controls are hidden, so their labels are added to the
            // refresh line instead, separated by five spaces.
            if (this.Application.IsFullScreen)
                labels.AddRange(this.SelectionLabels);

            this.lastRefresh.Text = String.Join("     ", labels.ToArray());

            if (this.testing)
            {
                // The time taken is measured on the same event clock, from the refresh time until
                // now, and then logged.
                var taken = e.TimeNowTimeOfDay(this.testing) - refreshTime;

                this.logger.LogPerformance(taken);
            }

            return false;
        }

        private void RefreshGrid(TimeSpan refreshTime)
        {
            this.grid.SetRowHeightForTextSize(this.textSize.Value);

            Event e = this.DataTableCacheGet.Event;

            string[] titles = new string[this.numberColumns];
            bool[] hides = new bool[this.numberColumns];
            int[] colWidths = new int[this.numberColumns];
            bool[] rightAligns = new bool[this.numberColumns];

            for(int i = 0; i < this.numberColumns; i++)
            {
                // A column is shown only when the user has selected it and it applies. Otherwise
                // it is hidden, with a null title and a width of zero.
                if (this.columnChooserControl.ColumnSelected(i) && this.ColumnApplies(i))
                {
                    titles[i] = this.ColumnTitle(i);
                    // Chooser widths scale with the text size; for example, a width of 10 at text
                    // size 8 becomes 80.
                    colWidths[i] = this.columnChooserControl.GetWidth(i) * this.textSize.Value;
                    rightAligns[i] = this.ColumnRightAlign(i);
                }
                else
                    hides[i] = true;
            }

            // Both cut-offs are derived from the single refresh time and the minute values of the
            // two spin boxes, and are then handed to the subclass.
            TimeSpan recentIsAfter = CommentaryData.RecentIsAfter(refreshTime, this.recentEventsToShow.Value);
            TimeSpan highlightIsAfter = CommentaryData.RecentIsAfter(refreshTime, this.highlightRecentEvents.Value);

            GridNoData.GridNoDataRow[] rows = this.RefreshGridData(refreshTime, recentIsAfter, highlightIsAfter);

            // The font and column settings are applied after the rows are built, and the data is
            // set last.
            this.grid.setLabelFontSize(this.textSize.Value);

            this.grid.SetColumnHides(hides);
            this.grid.setColumnWidths(colWidths);
            this.grid.SetColumnRightAligns(rightAligns);
            this.grid.SetTitles(titles);
            this.grid.SetData(rows);
        }

        /// <summary>
        /// Supplies the chooser's enabled columns: each index from 0 to numberColumns - 1 for which
        /// ColumnApplies returns true.
        /// </summary>
        private int[] ColumnsApplicable()
        {
            List<int> applicable = new List<int>();

            for (int i = 0; i < this.numberColumns; i++)
            {
                if (this.ColumnApplies(i))
                    applicable.Add(i);
            }

            return applicable.ToArray();
        }

        protected bool ColumnSelected(int columnNo)
        {
            return this.columnChooserControl.ColumnSelected(columnNo);
        }

        protected virtual bool RecentEventsToShowApplies { get { return true; } }
    }
}
