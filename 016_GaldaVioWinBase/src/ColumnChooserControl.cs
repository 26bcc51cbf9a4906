/*
 * Lets the user pick which of a fixed number of table columns to show and how wide each one is,
 * with one checkbox and spin box row per column. Titles, defaults and which columns are available
 * at all come from the four delegates given to the constructor. Rows mean nothing until
 * OpenControl (defaults) and AdjustDisabledColumns (titles and availability) have run. Rows are
 * only ever added, never removed; rows beyond the current column count are hidden instead of
 * discarded. The chosen state leaves and enters as ScoreboardColumnConfig arrays through
 * UiToConfig and ConfigToUi.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
    public class ColumnChooserControl : LayoutPanel
    {
        /// <summary>
        /// One row of the chooser: the checkbox carries the column title and show flag, and the
        /// spin box the width. The enabled flag is the outer control's verdict on whether the
        /// column exists at all, and it overrides both.
        /// </summary>
        private class ColumnControl
        {
            private ColumnChooserControl columnChooserControl;
            private Boolean enabled;

            private CheckBox show;
            /// <summary>
            /// Widths are clamped to 3..50, both by the spin box range and again in
            /// SetShowAndWidth.
            /// </summary>
            private const Int32 MinWidth = 3;
            private const Int32 MaxWidth = 50;
            private SpinBox width;

            public ColumnControl(ColumnChooserControl columnChooserControl)
            {
                this.columnChooserControl = columnChooserControl;
                LayoutPanel layoutPanel = new LayoutPanel(columnChooserControl, true);
                show = new CheckBox(layoutPanel);
                show.ChangeDelegate = ChangeShow;
                width = new SpinBox(layoutPanel);
                // Default width 5, step 1.
                width.SetRange(5, MinWidth, MaxWidth, 1);
            }

            /// <summary>
            /// The width box is only editable when the column is both available and ticked;
            /// ChangeShow is also registered as the checkbox's change delegate.
            /// </summary>
            private void ChangeShow()
            {
                width.Enabled = enabled && show.Value;
            }

            public String Title
            {
                get
                {
                    return show.Text;
                }
            }

            public Boolean Show
            {
                get
                {
                    return show.Value;
                }
            }

            public Int32 Width
            {
                get
                {
                    return width.Value;
                }
            }


            /// <summary>
            /// Clamps the width into MinWidth..MaxWidth before handing it to the spin box, so 1
            /// becomes 3 and 80 becomes 50. The width box's enabled state is not refreshed here;
            /// OpenControl relies on AdjustDisabledColumns, which calls ChangeShow, running
            /// afterwards.
            /// </summary>
            public void SetShowAndWidth(
                Boolean show,
                Int32 width)
            {
                this.show.Value = show;

                Int32 setWidth = width;
                if (setWidth < MinWidth)
                {
                    setWidth = MinWidth;
                }
                if (setWidth > MaxWidth)
                {
                    setWidth = MaxWidth;
                }
                this.width.Value = setWidth;
            }

            /// <summary>
            /// Both controls are hidden when the column is unavailable or when the whole chooser
            /// was made invisible through Visible, which is why the Visible setter re-runs
            /// AdjustDisabledColumns.
            /// </summary>
            public void SetTitleAndEnabled(
                String title,
                Boolean enabled)
            {
                show.Text = title;
                this.enabled = enabled;

                show.Visible = this.enabled && columnChooserControl.visible;
                width.Visible = this.enabled && columnChooserControl.visible;
                ChangeShow();
            }

            /// <summary>
            /// Unlike Show, a ticked but unavailable column counts as not selected.
            /// </summary>
            public Boolean Selected
            {
                get
                {
                    return enabled && show.Value;
                }
            }
        }
        
        /// <summary>
        /// Per column number, these delegates supply the default show flag, the default width and
        /// the title; the fourth returns the list of currently available column numbers.
        /// </summary>
        public delegate Boolean GetDefaultShowDelegate(Int32 columnNo);
        private GetDefaultShowDelegate getDefaultShow;
        public delegate Int32 GetDefaultWidthDelegate(Int32 columnNo);
        private GetDefaultWidthDelegate getDefaultWidth;
        public delegate Int32[] GetEnabledColumnsDelegate();
        private GetEnabledColumnsDelegate getEnabledColumns;
        public delegate String GetColumnNameDelegate(Int32 columnNo);
        private GetColumnNameDelegate getColumnName;

        /// <summary>
        /// Columns in use; after a shrink this can be less than columns.Count.
        /// </summary>
        private Int32 numberColumns;

        private List<ColumnControl> columns;

        public ColumnChooserControl(
            LayoutBase layoutBase,
            Int32 numberColumns,
            GetDefaultShowDelegate getDefaultShow,
            GetDefaultWidthDelegate getDefaultWidth,
            GetEnabledColumnsDelegate getEnabledColumns,
            GetColumnNameDelegate getColumnName)
            : base(layoutBase,
            false)
        {
            this.getDefaultShow = getDefaultShow;
            this.getDefaultWidth = getDefaultWidth;
            this.getEnabledColumns = getEnabledColumns;
            this.getColumnName = getColumnName;

            this.columns = new List<ColumnControl>();
            Redimension(numberColumns);
        }

        /// <summary>
        /// Only grows the row list; shrinking just lowers numberColumns. With 6 rows,
        /// Redimension(4) keeps rows 4 and 5, and the next AdjustDisabledColumns hides them.
        /// </summary>
        public void Redimension(Int32 numberColumns)
        {
            this.numberColumns = numberColumns;
            while (columns.Count < numberColumns)
            {
                columns.Add(new ColumnControl(this));
            }
        }

        /// <summary>
        /// Resets each in-use row to the delegate defaults, then re-applies titles and
        /// availability.
        /// </summary>
        public void OpenControl()
        {
            for (int x = 0; x < numberColumns; x++)
            {
                columns[x].SetShowAndWidth(
                     getDefaultShow(x),
                     getDefaultWidth(x));
            }

            AdjustDisabledColumns();
        }

        /// <summary>
        /// Queries getEnabledColumns once per call and tests membership for each column. Surplus
        /// rows beyond numberColumns get an empty title and are disabled, which hides them.
        /// </summary>
        public void AdjustDisabledColumns()
        {
            // now take the config and apply
            List<Int32> enabledColumns = new List<Int32>(getEnabledColumns());
            for (int x = 0; x < numberColumns; x++)
            {
                columns[x].SetTitleAndEnabled(
                    getColumnName(x),
                    enabledColumns.Contains(x));
            }

            for (int x = numberColumns; x < columns.Count; x++)
            {
                columns[x].SetTitleAndEnabled(String.Empty, false);
            }
        }

        public String GetTitle(Int32 columnNo)
        {
            return columns[columnNo].Title;
        }

        public Int32 GetWidth(Int32 columnNo)
        {
            return columns[columnNo].Width;
        }

        public Boolean ColumnSelected(Int32 columnNo)
        {
            return columns[columnNo].Selected;
        }

        // UI, config
        public ScoreboardColumnConfig[] UiToConfig()
        {
            // Each entry stores Selected rather than the raw checkbox, so an unavailable column
            // round-trips as hidden even if it was ticked.
            ScoreboardColumnConfig[] config = new ScoreboardColumnConfig[numberColumns];
            for (int x = 0; x < numberColumns; x++)
            {
                config[x] = new ScoreboardColumnConfig();
                config[x].Selected = ColumnSelected(x);
                config[x].Width = columns[x].Width;
            }

            return config;
        }

        public void ConfigToUi(ScoreboardColumnConfig[] config)
        {
            // Applies only the overlap of the two lengths: extra config entries are ignored, and
            // columns without an entry keep their current values.
            for (int x = 0; x < Math.Min(numberColumns, config.Length); x++)
            {
                columns[x].SetShowAndWidth(
                    config[x].Selected,
                    config[x].Width);
            }
        }

        /// <summary>
        /// Read by every ColumnControl when it decides its own visibility.
        /// </summary>
        private Boolean visible = true;
        public Boolean Visible
        {
            set
            {
                visible = value;
                AdjustDisabledColumns();
            }
        }
    }
}
