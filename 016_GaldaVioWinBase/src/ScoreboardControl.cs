/*
 * Drives a scoreboard: a settings area on a View plus one floating window per panel that cycles
 * through result sets and scrolls them. ScoreboardControl owns the settings controls and a
 * self-rescheduling timer, and each tick asks every ScoreboardPanel to advance and redraw. Results
 * arrive wholesale through SetResults, which swaps the shared ScoreboardResultsSetsStorage that
 * panels read on each tick. ResultHighlightSettings, if used, has to be set before OpenControl
 * creates any panel, and OpenControl has to run before ticking starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.WinBase
{
    public class ScoreboardControl
    {
        #region Classes

        /// <summary>
        /// Holds one batch of results, grouped by panel number in the order received; a panel reads
        /// it afresh each time it picks a class.
        /// </summary>
        private class ScoreboardResultsSetsStorage
        {
            private Dictionary<int, List<ScoreboardResultSet>> resultsPerPanel = new Dictionary<int, List<ScoreboardResultSet>>();
            private bool showClassName;
            private string[] panelSubtitles;

            public ScoreboardResultsSetsStorage(ScoreboardResultSet[] resultsSets, bool showClassName, string[] panelSubtitles)
            {
                foreach (ScoreboardResultSet resultsSet in resultsSets)
                {
                    if (!resultsPerPanel.ContainsKey(resultsSet.PanelNo))
                    {
                        resultsPerPanel.Add(resultsSet.PanelNo, new List<ScoreboardResultSet>());
                    }
                    resultsPerPanel[resultsSet.PanelNo].Add(resultsSet);
                }
                this.showClassName = showClassName;
                this.panelSubtitles = panelSubtitles;
            }
            
            /// <summary>
            /// Returns a fresh array; a panel with no sets gets an empty array, never null.
            /// </summary>
            public ScoreboardResultSet[] GetResultsForPanel(int panelNo)
            {
                if (resultsPerPanel.ContainsKey(panelNo))
                {
                    return resultsPerPanel[panelNo].ToArray();
                }
                else
                {
                    return new ScoreboardResultSet[] { };
                }
            }

            public bool ShowClassName
            {
                get
                {
                    return showClassName;
                }
            }

            public string[] PanelSubtitles
            {
                get
                {
                    return panelSubtitles;
                }
            }
        }

        /// <summary>
        /// One floating scoreboard window. Tick either counts down a pause, scrolls the non-podium
        /// rows by one, or picks the next class. It then lays out the logo, title, subtitle, grid
        /// and highlight rows and renders the visible rows.
        /// </summary>
        private class ScoreboardPanel
        {
            private ScoreboardControl scoreboard;
            private int panelNo;
            private int repeatsOfColumns;
            private Form form;
            private PictureBox image;
            private System.Windows.Forms.Label title;
            private System.Windows.Forms.Label subTitle;
            private GridControl gridControl;
            private ContainerControl resultHighlightContainer;
            private System.Windows.Forms.Label[] resultHighlightRows;
            private ScoreboardResultSet resultsSet;
            /// <summary>
            /// Index into this panel's result sets of the class on show; starts at -1 so the first
            /// increment gives 0.
            /// </summary>
            private int classPtr;
            /// <summary>
            /// Result index shown in the first scrolling row below the podium; reset to the podium
            /// count on each new class.
            /// </summary>
            private int topOfNonPodiumPtr;
            /// <summary>
            /// Ticks left before scrolling resumes.
            /// </summary>
            private int pauseTickCount;
            /// <summary>
            /// Set when the current class has been scrolled to its end or none is on show, so the
            /// next unpaused tick selects a class.
            /// </summary>
            private bool needNewClass;
            private bool isClosing;
            /// <summary>
            /// Makes the next tick skip any pause and restart from the first class.
            /// </summary>
            private bool forceChange;

            public ScoreboardPanel(ScoreboardControl scoreboard,  int panelNo, int repeatsOfColumns)
            {
                this.scoreboard = scoreboard;
                this.panelNo = panelNo;
                this.resultsSet = null;
                this.classPtr = -1;
                this.pauseTickCount = 0;
                this.needNewClass = true;

                form = new Form();
                form.ControlBox = false;                
                form.Bounds = DefaultBounds;
                form.Icon = scoreboard.view.Application.Icon;
                form.FormBorderStyle = FormBorderStyle.Sizable;
                // Closing is vetoed by form_FormClosing unless ClosePanel was used or the
                // application is exiting.
                form.FormClosing += form_FormClosing;
                // Mouse-down on the form and on each child starts a window drag, so the panel can
                // be moved by grabbing it anywhere.
                form.MouseDown += MouseDown;

                image = new PictureBox();
                form.Controls.Add(image);
                image.Left = 0;
                if (scoreboard.parameters.CustomLogo == null)
                {
                    image.Image = DefaultImage;
                }
                else
                {
                    image.Image = scoreboard.parameters.CustomLogo;
                }
                image.BackColor = Color.Transparent;
                image.MouseDown += MouseDown;

                title = new System.Windows.Forms.Label();
                form.Controls.Add(title);
                title.Left = 0;
                title.AutoSize = true;
                title.MouseDown += MouseDown;

                subTitle = new System.Windows.Forms.Label();
                form.Controls.Add(subTitle);
                subTitle.Left = 0;
                subTitle.AutoSize = true;
                subTitle.MouseDown += MouseDown;

                // Tick relies on the grid, and Redimension creates it on first use.
                Redimension(repeatsOfColumns);

                // With result highlighting, the form gets a white, zoomed background image and a
                // container holding one centred label per highlight row.
                if (scoreboard.resultHighlightSettings != null)
                {
                    form.BackColor = Color.White;
                    form.BackgroundImage = scoreboard.resultHighlightSettings.GetBackgroundImage();
                    form.BackgroundImageLayout = ImageLayout.Zoom;

                    resultHighlightContainer = new ContainerControl();
                    form.Controls.Add(resultHighlightContainer);
                    resultHighlightContainer.BackColor = Color.White;

                    resultHighlightRows = new System.Windows.Forms.Label[scoreboard.resultHighlightSettings.NumberRows];
                    for (int rowPtr = 0; rowPtr < scoreboard.resultHighlightSettings.NumberRows; rowPtr++)
                    {
                        resultHighlightRows[rowPtr] = new System.Windows.Forms.Label();
                        resultHighlightRows[rowPtr].ForeColor = Color.Black;
                        resultHighlightRows[rowPtr].TextAlign = ContentAlignment.MiddleCenter;
                        resultHighlightRows[rowPtr].AutoSize = false;
                        resultHighlightRows[rowPtr].AutoEllipsis = true;
                        resultHighlightContainer.Controls.Add(resultHighlightRows[rowPtr]);
                    }
                }

                form.Show();
            }

            /// <summary>
            /// Each repeat of the columns is followed by a divider column except the last, so the
            /// total is n*r + r - 1: 4 columns repeated 3 times gives 14. Image column x in repeat
            /// rep lands at rep*(n+1)+x, so column 1 of repeat 2 is grid column 11.
            /// </summary>
            public void Redimension(int repeatsOfColumns)
            {
                this.repeatsOfColumns = repeatsOfColumns;
                int totalColumnCount = scoreboard.numberColumns * this.repeatsOfColumns + this.repeatsOfColumns - 1;
                bool[] imageColumns = new bool[totalColumnCount];
                for (int rep = 0; rep < repeatsOfColumns; rep++)
                {
                    foreach (int x in scoreboard.parameters.ImageColumns)
                    {
                        int column = rep * (scoreboard.numberColumns + 1) + x;
                        imageColumns[column] = true;
                    }
                }

                // Later calls reshape the existing grid instead of adding a second one.
                if (gridControl != null)
                {
                    gridControl.Redimension(totalColumnCount, imageColumns);
                    return;
                }

                gridControl = new GridControl(totalColumnCount, imageColumns, true);
                form.Controls.Add(gridControl.InnerControl);
                gridControl.InnerControl.MouseDown += MouseDown;
                gridControl.InnerControl.Left = 0;
                gridControl.InnerControl.ScrollBars = ScrollBars.None;

            }

            /// <summary>
            /// Cancels user-initiated closing so panels stay open; ClosePanel sets isClosing first
            /// so its own Close goes through.
            /// </summary>
            void form_FormClosing(object sender, FormClosingEventArgs e)
            {
                if (!isClosing && !scoreboard.view.Application.IsExiting() && !scoreboard.view.Application.IsHavingTerminalException())
                {
                    e.Cancel = true;
                }
            }

            void MouseDown(object sender, MouseEventArgs e)
            {
                WinApplication.Drag(form.Handle);
            }

            public int RepeatsOfColumns
            {
                get
                {
                    return repeatsOfColumns;
                }
            }

            public void Find()
            {
                form.BringToFront();
            }

            public bool HasFocus()
            {
                return form.ContainsFocus;
            }

            public void ClosePanel()
            {
                isClosing = true;
                form.Close();
            }

            public void ForceChange()
            {
                forceChange = true;
            }

            public void Tick()
            {
                // Set when a class is freshly chosen or its end has been reached; it restarts the
                // pause counter near the end of the tick.
                bool isPaused = false;
                // A forced change overrides both a running pause and ongoing scrolling.
                if (pauseTickCount > 0 && !forceChange)
                {
                    pauseTickCount--;
                }
                else if (!needNewClass && !forceChange)
                {
                    topOfNonPodiumPtr++;
                }
                else
                {
                    // Class selection: advance to the next set and reset scrolling to just below
                    // the podium.
                    resultsSet = null;
                    classPtr++;
                    topOfNonPodiumPtr = scoreboard.PodiumPlacesToUse;

                    try
                    {
                        ScoreboardResultSet[] resultsSetsForThisPanel = scoreboard.resultsSets.GetResultsForPanel(panelNo);
                        if (resultsSetsForThisPanel.Length > 0)
                        {

                            // Wraps to the first set when past the end, or on a forced change.
                            if (forceChange || classPtr >= resultsSetsForThisPanel.Length)
                            {
                                classPtr = 0;
                            }
                            // Searches cyclically from classPtr for the first set with results,
                            // skipping empty classes; a panel with a single set shows it even when
                            // empty. With 3 sets, classPtr wrapped to 0, an empty set 0 and a
                            // filled set 1, classPtr ends at 1. If every set is empty, resultsSet
                            // stays null and needNewClass stays true, so the search repeats next
                            // tick.
                            int nextPtr = 0;
                            do
                            {
                                int runningPtr = classPtr + nextPtr;
                                if (runningPtr >= resultsSetsForThisPanel.Length)
                                {
                                    runningPtr -= resultsSetsForThisPanel.Length;
                                }
                                ScoreboardResultSet resultsSet = resultsSetsForThisPanel[runningPtr];
                                nextPtr++;
                                if (resultsSet.Results.Length > 0 || resultsSetsForThisPanel.Length == 1)
                                {
                                    this.resultsSet = resultsSet;
                                    classPtr = runningPtr;
                                    needNewClass = false;
                                    isPaused = true;
                                    break;
                                }
                            }
                            while (nextPtr < resultsSetsForThisPanel.Length);
                        }

                        // The forced change is only cleared here, after a selection attempt.
                        forceChange = false;
                        // The subtitle is looked up by panel number; a missing entry gives an
                        // empty subtitle, which hides it below.
                        string[] subtitle = this.scoreboard.resultsSets.PanelSubtitles;
                        if (subtitle != null && subtitle.Length > panelNo)
                        {
                            this.subTitle.Text = subtitle[panelNo];
                        }
                        else
                        {
                            this.subTitle.Text = String.Empty;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Header items stack from the top with 5-pixel gaps; hidden items take no space.
                image.Visible = scoreboard.showLogo.Value;
                image.Height = image.Image.Height;
                image.Width = image.Image.Width;
                int formTop = 0;
                if (image.Visible) formTop = image.Bottom + 5;

                // Fonts follow the font size spin box on every tick; the title is bold and 1.5
                // times larger.
                title.Font = new Font(Fonts.DefaultFontFamily, (float)(scoreboard.fontSize.Value * 1.5), FontStyle.Bold);
                subTitle.Font = new Font(Fonts.DefaultFontFamily, scoreboard.fontSize.Value);

                // Set up title - may be displayed even if no results are currently being sent
                title.Text = resultsSet == null ? String.Empty : resultsSet.ClassName;
                title.Visible = scoreboard.resultsSets.ShowClassName;
                if (title.Visible)
                {
                    title.Top = formTop;
                    formTop = title.Bottom + 5;
                }

                // Set up subtitle

                subTitle.Visible = !String.IsNullOrEmpty(subTitle.Text);
                if (subTitle.Visible)
                {
                    subTitle.Top = formTop;
                    formTop = subTitle.Bottom + 5;
                }

                // Set up results highlighting squeeze, if necessary
                if (scoreboard.resultHighlightSettings != null)
                {
                    // With highlighting, the grid goes to the scoreboard locator's fixed bounds
                    // instead of below the header.
                    gridControl.InnerControl.Bounds = scoreboard.scoreboardLocator.Bounds;
                }
                else
                {
                    // Otherwise the grid fills the rest of the form, leaving 18 pixels at the
                    // right and bottom.
                    gridControl.InnerControl.Left = 0;
                    gridControl.InnerControl.Top = formTop;
                    gridControl.InnerControl.Height = form.Height - gridControl.InnerControl.Top - 18;
                    gridControl.InnerControl.Width = form.Width - 18;
                }
                // Integer maths: font size 9 gives rows 22 pixels high.
                gridControl.RowHeight = scoreboard.fontSize.Value * 5 / 2;
                gridControl.FontSize = scoreboard.fontSize.Value;

                // Build title row
                List<String> titles = new List<String>();
                List<int> widths = new List<int>();
                List<bool> rightAlign = new List<bool>();
                List<bool> displayImages = new List<bool>();
                List<Color?> backColours = new List<Color?>();
                // Each repeat adds one entry per column. The title comes from the result set when
                // it carries titles, otherwise from the chooser. Widths scale the chooser width by
                // the font size, so width 10 at size 9 gives 90.
                for (int rep = 0; rep < repeatsOfColumns; rep++)
                {
                    for (int columnNo = 0; columnNo < scoreboard.numberColumns; columnNo++)
                    {
                        if (resultsSet != null && resultsSet.Titles != null)
                        {
                            titles.Add(resultsSet.Titles[columnNo]);
                        }
                        else
                        {
                            titles.Add(scoreboard.columnChooserControl.GetTitle(columnNo));
                        }
                        widths.Add(scoreboard.columnChooserControl.GetWidth(columnNo) * scoreboard.fontSize.Value);
                        rightAlign.Add(scoreboard.columnRightAlign(columnNo));
                        // The display-images flag passed to the grid is the inverse of the
                        // chooser's selection for that column.
                        displayImages.Add(!scoreboard.columnChooserControl.ColumnSelected(columnNo));
                        backColours.Add(null);
                    }
                    // A black divider column, DividerWidth font sizes wide, separates consecutive
                    // repeats.
                    if (rep < repeatsOfColumns - 1)
                    {
                        titles.Add(String.Empty);
                        widths.Add(DividerWidth * scoreboard.fontSize.Value);
                        rightAlign.Add(false);
                        displayImages.Add(false);
                        backColours.Add(DividerColour);
                    }
                }
                gridControl.SetTitles(titles.ToArray(), widths.ToArray(), rightAlign.ToArray(), displayImages.ToArray(), null, backColours.ToArray());

                // Result Highlighting
                if (scoreboard.resultHighlightSettings != null)
                {
                    // Highlight rows stack top to bottom inside the locator's bounds; a hidden row
                    // gets height 0, so the next row moves up into its place.
                    resultHighlightContainer.Bounds = scoreboard.resultHighlightLocator.Bounds;
                    int resultHighlightRowsTop = 0;
                    for (int rowPtr = 0; rowPtr < scoreboard.resultHighlightSettings.NumberRows; rowPtr++)
                    {
                        // Rows beyond the highlight data, or with no data at all, show empty text.
                        resultHighlightRows[rowPtr].Text = resultsSet != null && resultsSet.ResultHighlightData != null && resultsSet.ResultHighlightData.Length > rowPtr
                            ? resultsSet.ResultHighlightData[rowPtr] : String.Empty;
                        resultHighlightRows[rowPtr].Top = resultHighlightRowsTop;
                        resultHighlightRows[rowPtr].Left = 0;
                        resultHighlightRows[rowPtr].Font = new Font(Fonts.DefaultFontFamily, scoreboard.resultHighlightFontSizes[rowPtr].Value);
                        resultHighlightRows[rowPtr].Width = resultHighlightContainer.Width;
                        resultHighlightRows[rowPtr].Visible = scoreboard.resultHighlightSettings.RowVisible(rowPtr);
                        if (resultHighlightRows[rowPtr].Visible)
                        {
                            resultHighlightRows[rowPtr].Height = resultHighlightRows[rowPtr].PreferredHeight;
                        }
                        else
                        {
                            resultHighlightRows[rowPtr].Height = 0;
                        }
                        resultHighlightRowsTop = resultHighlightRows[rowPtr].Bottom;
                    }
                }

                // Results
                List<List<GridCell>> rowsSoFar = new List<List<GridCell>>();
                if (resultsSet != null)
                {
                    int rowPtr = 0;
                    int podiumRowNo = 0;
                    // Rows per repeat. Placings run on across repeats, so with 10 rows, repeat 1
                    // starts at placing 10.
                    int usableSpaceOnOneRow = gridControl.RowsVisible();
                    for (int currentColumnRepeat = 0; currentColumnRepeat < repeatsOfColumns; currentColumnRepeat++)
                    {
                        for (int currentRowNo = 0; currentRowNo < usableSpaceOnOneRow; currentRowNo++)
                        {
                            int placing = currentRowNo + (currentColumnRepeat * usableSpaceOnOneRow);
                            // The separator slot comes right after the podium; it happens at most
                            // once, and podiumRowNo then shifts every later slot back by one.
                            if (scoreboard.PodiumPlacesToUse > 0 && placing == scoreboard.PodiumPlacesToUse)
                            {
                                // Line to separate podium winners from the rest
                                AddRow(rowsSoFar, currentRowNo, scoreboard.blankRow, false);
                                podiumRowNo++;
                            }
                            else
                            {
                                // Podium slots always show results 0..podium-1, and later slots
                                // scroll. With podium 3, 10 visible rows and topOfNonPodiumPtr 3,
                                // slot 4 shows result 3+4-3-1 = 3 and slot 9 shows result 8. After
                                // one scroll tick, slot 4 shows result 4.
                                if (placing < scoreboard.PodiumPlacesToUse)
                                {
                                    rowPtr = placing;
                                }
                                else
                                {
                                    rowPtr = topOfNonPodiumPtr + placing - scoreboard.PodiumPlacesToUse - podiumRowNo;
                                }
                                if (rowPtr < resultsSet.Results.Length)
                                {
                                    // Shading alternates by result index, aligned to the podium
                                    // count: with podium 3, result 3 is plain and result 4 is
                                    // shaded.
                                    bool rowShaded = (rowPtr % 2 != scoreboard.PodiumPlacesToUse % 2);
                                    AddRow(rowsSoFar, currentRowNo, resultsSet.Results[rowPtr], rowShaded);
                                }
                                else
                                {
                                    // Slots past the last result get blank cells.
                                    AddRow(rowsSoFar, currentRowNo, scoreboard.blankRow, false);
                                }
                            }
                        }
                    }

                    // rowPtr is the result index of the last slot filled. Once it reaches the
                    // final result, the class is marked finished and the pause starts, so the last
                    // page stays up for PauseTicks before the next class.
                    if (!needNewClass && rowPtr >= resultsSet.Results.Length - 1)
                    {
                        needNewClass = true;
                        isPaused = true;
                    }
                }

                if (isPaused)
                {
                    pauseTickCount = PauseTicks;
                }

                // Pad results not 100% fitting a set
                List<GridControl.GridControlRow> rowsSoFar2 = new List<GridControl.GridControlRow>();
                // Rows with fewer cells than grid columns, such as short results, are padded with
                // empty cells.
                foreach (List<GridCell> row in rowsSoFar)
                {
                    while (row.Count < gridControl.ColumnCount)
                    {
                        row.Add(GridCell.Empty);
                    }
                    rowsSoFar2.Add(new GridControl.GridControlRow(null, row.ToArray()));
                }
                gridControl.Render(rowsSoFar2.ToArray());
            }

            /// <summary>
            /// Appends one repeat's cells to grid row rowPtr; the first repeat creates the row, and
            /// later ones first add a divider cell. Cell colours and style override the row shade,
            /// and a null cell renders empty. Text is read on each call, so ticking times refresh
            /// on every tick.
            /// </summary>
            private void AddRow(List<List<GridCell>> rows, int rowPtr, ScoreboardResult[] cells, bool rowShaded)
            {
                if (rows.Count <= rowPtr)
                {
                    rows.Add(new List<GridCell>());
                }
                else
                {
                    // Divider
                    rows[rowPtr].Add(new GridCell(String.Empty, null, DividerColour, null, null));
                }

                Color? backColour = null;
                if (rowShaded)
                {
                    backColour = WinApplication.BackColourDisabled;
                }

                foreach (ScoreboardResult cell in cells)
                {
                    string text = String.Empty;
                    Color? foreColour = null, backColourUsed = backColour;
                    FontStyle? fontStyle = null;
                    if (cell != null)
                    {
                        if (!string.IsNullOrEmpty(cell.Text))
                        {
                            text = cell.Text;
                        }
                        if (cell.ForeColour != null)
                        {
                            foreColour = cell.ForeColour.Value;
                        }
                        if (cell.BackColour != null)
                        {
                            backColourUsed = cell.BackColour;
                        }
                        if (cell.Style != null)
                        {
                            fontStyle = cell.Style.Value;
                        }
                    }
                    rows[rowPtr].Add(new GridCell(text, foreColour, backColourUsed, fontStyle, null));
                }
            }
            /// <summary>
            /// The window bounds are what UiToConfig saves and ConfigToUi restores.
            /// </summary>
            public Rectangle Bounds
            {
                get
                {
                    return form.Bounds;
                }
                set
                {
                    form.Bounds = value;
                }
            }
        }
        public delegate void ChangedPanelCountDelegate();
        public delegate Label[] CreateSelectionControlsDelegate(ScoreboardControl scoreboardControl);
        public delegate bool ColumnRightAlignDelegate(int columnNo);

        /// <summary>
        /// Four spin boxes for X, Y, width and height, each ranging 0..3000; defaults must supply
        /// at least four values, in that order.
        /// </summary>
        private class PixelLocator
        {
            private SpinBox[] spinBoxes = new SpinBox[4];

            public PixelLocator(LayoutBase layoutBase, string label, params int[] defaults)
            {
                LayoutPanel layoutPanel = new LayoutPanel(layoutBase, true);
                for (int spinBoxPtr = 0; spinBoxPtr < spinBoxes.Length; spinBoxPtr++)
                {
                    spinBoxes[spinBoxPtr] = new SpinBox(layoutPanel);
                    spinBoxes[spinBoxPtr].SetRange(defaults[spinBoxPtr], 0, 3000, 1);
                }
                spinBoxes[0].Label = label;
                spinBoxes[0].Text = "X";
                spinBoxes[1].Text = "Y";
                spinBoxes[2].Text = "Width";
                spinBoxes[3].Text = "Height";
            }

            public Rectangle Bounds {
                get
                {
                    return new Rectangle(spinBoxes[0].Value, spinBoxes[1].Value, spinBoxes[2].Value, spinBoxes[3].Value);
                }
                set
                {
                    spinBoxes[0].Value = value.X;
                    spinBoxes[1].Value = value.Y;
                    spinBoxes[2].Value = value.Width;
                    spinBoxes[3].Value = value.Height;
                }
            }
        }


        #endregion

        private static readonly Color DividerColour = Color.Black;
        /// <summary>
        /// Divider width in font-size units.
        /// </summary>
        private static int DividerWidth = 1;
        public const int MaxScrollSpeed = 10;
        /// <summary>
        /// Step of the tick interval; also used as the upper bound of the font size spin boxes.
        /// </summary>
        private const int ScrollSpeedInterval = 200;
        /// <summary>
        /// Ticks a panel holds still after choosing a class and again after reaching its end.
        /// </summary>
        private const int PauseTicks = 10;
        /// <summary>
        /// Logo used when the parameters give no custom logo; loaded once and shared by all panels.
        /// </summary>
        private static readonly System.Drawing.Image DefaultImage = System.Drawing.Image.FromStream(GaldaVio.Base.Application.GetResourceStream("si_logo.png"));
        /// <summary>
        /// Position for new panels and for saved positions that lie on no current screen.
        /// </summary>
        private static readonly Rectangle DefaultBounds = new Rectangle(50, 50, 400, 400);
        private View view;
        private int numberColumns;
        private const int MaxRepeatsOfColumns = 5;
        private int panelCount;
        /// <summary>
        /// Labels shown only when more than one panel exists, including those supplied by
        /// createSelectionControls.
        /// </summary>
        private List<Label> panelSpacerLabels = new List<Label>();
        private List<Label> panelTitles = new List<Label>();
        private CheckBox showLogo;
        private ScoreboardControl.ChangedPanelCountDelegate changedPanelCount;
        private ScoreboardControl.ColumnRightAlignDelegate columnRightAlign;
        private ScoreboardResultHighlightSettings resultHighlightSettings;
        private ScoreboardParameters parameters;
        private Button addPanel;
        private Button removePanel;
        private Button findPanels;
        private LayoutPanel panelTitlesRow;
        private LayoutPanel repeatsOfColumnsRow;
        private List<SpinBox> repeatsOfColumnsPerPanel = new List<SpinBox>();
        private SpinBox fontSize;
        private SpinBox scrollSpeed;
        private SpinBox podiumPlaces;
        private TopNControl topN;
        private LayoutPanel resultHighlightConfigurationLayoutPanel;
        private ScoreboardControl.PixelLocator resultHighlightLocator;
        private ScoreboardControl.PixelLocator scoreboardLocator;
        private SpinBox[] resultHighlightFontSizes;
        private List<ScoreboardPanel> panels = new List<ScoreboardPanel>();
        private ScoreboardResultsSetsStorage resultsSets;
        private ColumnChooserControl columnChooserControl;
        /// <summary>
        /// numberColumns empty results, used for the podium separator and for slots past the end of
        /// a class.
        /// </summary>
        private ScoreboardResult[] blankRow;

        public ScoreboardControl(View view, int numberColumns,
            ScoreboardControl.CreateSelectionControlsDelegate createSelectionControls, ScoreboardControl.ChangedPanelCountDelegate changedPanelCount,
            ColumnChooserControl.GetDefaultShowDelegate columnDefaultShow, ColumnChooserControl.GetDefaultWidthDelegate columnDefaultWidth, ColumnChooserControl.GetEnabledColumnsDelegate columnEnabled, ColumnChooserControl.GetColumnNameDelegate columnName, ScoreboardControl.ColumnRightAlignDelegate columnRightAlign)
        {
            this.view = view;
            this.changedPanelCount = changedPanelCount;
            this.columnRightAlign = columnRightAlign;
            // Runs before columnChooserControl exists, which is why Redimension checks it for
            // null; no panels exist yet either.
            Redimension(numberColumns);
            
            showLogo = new CheckBox(view);
            showLogo.Text = "Show logo?";

            LayoutPanel secondRow = new LayoutPanel(view, true);
            addPanel = new Button(secondRow);
            addPanel.Text = "Add Panel";
            addPanel.SetImage("Plus.gif");
            addPanel.ClickDelegate = AddPanel;
            removePanel = new Button(secondRow);
            removePanel.Text = "Remove Panel";
            removePanel.SetImage("Minus.gif");
            removePanel.ClickDelegate = RemovePanel;
            findPanels = new Button(secondRow);
            findPanels.SetImage("Find.gif");
            findPanels.ClickDelegate = FindPanels;

            panelTitlesRow = new LayoutPanel(view, true);
            panelSpacerLabels.Add(new Label(panelTitlesRow));
            repeatsOfColumnsRow = new LayoutPanel(view, true);
            panelSpacerLabels.Add(new Label(repeatsOfColumnsRow));

            fontSize = new SpinBox(view);
            fontSize.Text = "Font Size";
            // Font size defaults to the application's default font size, with a range of 6..200.
            fontSize.SetRange((int)Fonts.Default.SizeInPoints, 6, ScrollSpeedInterval, 1);
            scrollSpeed = new SpinBox(view);
            scrollSpeed.Text = "Scroll Speed";
            podiumPlaces = new SpinBox(view);
            podiumPlaces.Text = "Podium Places";
            topN = new TopNControl(view);

            resultHighlightConfigurationLayoutPanel = new LayoutPanel(view, false);

            // Selection controls built by the caller are placed on the view here and are shown or
            // hidden with the spacers.
            panelSpacerLabels.AddRange(createSelectionControls(this));

            columnChooserControl = new ColumnChooserControl(view, numberColumns, columnDefaultShow, columnDefaultWidth, columnEnabled, columnName);
        }

        /// <summary>
        /// Must be set before calling OpenControl
        /// </summary>
        public ScoreboardResultHighlightSettings ResultHighlightSettings
        {
            // Can only be set once. It builds the two locators, with default bounds 250,50,700,200
            // and 250,300,1000,400, and one font size spin box per row. At least one row is needed
            // because row 0 carries the group label. Panels created later read these settings in
            // their constructors.
            set
            {
                if (resultHighlightSettings != null)
                {
                    throw new InvalidOperationException("Cannot change result highlight settings!");
                }

                resultHighlightSettings = value;
                resultHighlightLocator = new PixelLocator(resultHighlightConfigurationLayoutPanel, resultHighlightSettings.Name,
                    new int[] { 250, 50, 700, 200 }
                );
                scoreboardLocator = new PixelLocator(resultHighlightConfigurationLayoutPanel, "Scoreboard",
                    new int[] { 250, 300, 1000, 400 }
                );

                // Result Highlighting Controls
                LayoutPanel resultHighlightFontSizeLayoutPanel = new LayoutPanel(resultHighlightConfigurationLayoutPanel, true);
                resultHighlightFontSizes = new SpinBox[resultHighlightSettings.NumberRows];
                for (int rowPtr = 0; rowPtr < resultHighlightSettings.NumberRows; rowPtr++)
                {
                    resultHighlightFontSizes[rowPtr] = new SpinBox(resultHighlightFontSizeLayoutPanel);
                    resultHighlightFontSizes[rowPtr].Text = resultHighlightSettings.RowDescriptor(rowPtr);
                    resultHighlightFontSizes[rowPtr].SetRange(resultHighlightSettings.DefaultFontSize(rowPtr), 6, ScrollSpeedInterval, 1);
                }
                resultHighlightFontSizes[0].Label = resultHighlightSettings.Name + " Font Sizes";
            }
        }

        /// <summary>
        /// Rebuilds blankRow for the new width and resizes every open panel's grid with its current
        /// repeat count.
        /// </summary>
        public void Redimension(int numberColumns)
        {
            this.numberColumns = numberColumns;
            blankRow = new ScoreboardResult[numberColumns];
            for (int columnPtr = 0; columnPtr < numberColumns; columnPtr++)
            {
                blankRow[columnPtr] = new ScoreboardResult(String.Empty, null, null, null, null);
            }
            foreach (ScoreboardPanel x in panels)
            {
                x.Redimension(x.RepeatsOfColumns);
            }
            //  May be null
            if (columnChooserControl != null)
            {
                columnChooserControl.Redimension(numberColumns);
            }
        }

        /// <summary>
        /// Resets to a single panel; SetRange only records defaults without changing values, hence
        /// each Clear. AdjustPanelCount reads parameters and creates the panel windows. The empty
        /// storage is assigned before the first Tick so panels find no sets rather than a null, and
        /// Tick then keeps rescheduling itself.
        /// </summary>
        public void OpenControl(ScoreboardParameters parameters)
        {
            this.parameters = parameters;
            this.panelCount = 1;

            this.topN.Visible = parameters.TopNApplies;
            this.podiumPlaces.SetRange(parameters.DefaultPodiumPlaces, 0, 10, 1);
            this.podiumPlaces.Visible = parameters.PodiumApplies;
            this.podiumPlaces.Clear();
            this.scrollSpeed.SetRange(parameters.DefaultScrollSpeed, 1, MaxScrollSpeed, 1);
            this.scrollSpeed.Clear();

            this.addPanel.Visible = parameters.AllowMultiPanel;
            this.removePanel.Visible = parameters.AllowMultiPanel;
            AdjustPanelCount();
            this.findPanels.Text = parameters.AllowMultiPanel ? "Find Panel(s)" : "Find Panel";

            this.showLogo.Value = parameters.DefaultShowLogo;
            this.topN.Value = parameters.DefaultTopN;

            columnChooserControl.OpenControl();

            if (resultHighlightSettings != null)
            {
                ResultHighlightConfigureFontSizes();
            }

            this.resultsSets = new ScoreboardResultsSetsStorage(new ScoreboardResultSet[] { }, false, null);

            Tick();
        }

        /// <summary>
        /// ClosePanel lifts each form's close veto; panelCount keeps its value.
        /// </summary>
        public void CloseControl()
        {
            foreach(ScoreboardPanel panel in panels)
            {
                panel.ClosePanel();
            }
            this.panels.Clear();
        }

        /// <summary>
        /// Zero when podiums don't apply, which turns off the separator row and podium rows in
        /// panel ticks.
        /// </summary>
        private int PodiumPlacesToUse
        {
            get
            {
                return parameters.PodiumApplies ? podiumPlaces.Value : 0;
            }
        }

        private void AddPanel()
        {
            panelCount++;
            AdjustPanelCount();
        }
        
        /// <summary>
        /// The remove button is disabled at one panel, so the UI keeps the count at least 1.
        /// </summary>
        private void RemovePanel()
        {
            panelCount--;
            AdjustPanelCount();
        }

        public int PanelCount
        {
            get
            {
                return panelCount;
            }
        }

        /// <summary>
        /// Brings the settings rows and panel windows in line with panelCount. Panel title labels
        /// and repeat spin boxes are created on demand and only hidden when surplus, so their
        /// values survive a remove followed by an add. Repeat spin boxes are handled before windows
        /// so a new panel can read its repeat count. Extra windows are closed from the highest
        /// number down.
        /// </summary>
        private void AdjustPanelCount()
        {
            removePanel.Enabled = panelCount > 1;
            foreach (Label spacerLabel in panelSpacerLabels)
            {
                spacerLabel.Visible = panelCount > 1;
            }
            
            for (int panelNo = 0; panelNo < panelCount; panelNo++)
            {
                if (panelTitles.Count == panelNo)
                {
                    Label title = new Label(panelTitlesRow);
                    title.Text = "Panel " + (panelNo + 1);
                    panelTitles.Add(title);
                }
                // Titles such as "Panel 2" only appear when there is more than one panel.
                panelTitles[panelNo].Visible = panelCount > 1;
            }
            for (int panelNo = panelCount; panelNo < panelTitles.Count; panelNo++)
            {
                panelTitles[panelNo].Visible = false;
            }

            int repeatsOfColumnsControls = 0;
            if (parameters.AllowRepeatsOfColumns)
            {
                repeatsOfColumnsControls = panelCount;
            }
            for (int repeatsOfColumnsControlsPtr = 0; repeatsOfColumnsControlsPtr < repeatsOfColumnsControls; repeatsOfColumnsControlsPtr++)
            {
                if (repeatsOfColumnsPerPanel.Count == repeatsOfColumnsControlsPtr)
                {
                    SpinBox repeats = new SpinBox(repeatsOfColumnsRow);
                    repeats.Text = "Repeat Columns";
                    // Repeat count ranges 1..MaxRepeatsOfColumns with default 1; a change reshapes
                    // the affected panel grids.
                    repeats.SetRange(1, 1, MaxRepeatsOfColumns, 1);
                    repeats.ChangeDelegate = ChangeRepeatsOfColumnsCount;
                    repeatsOfColumnsPerPanel.Add(repeats);
                }
                repeatsOfColumnsPerPanel[repeatsOfColumnsControlsPtr].Visible = true;
            }
            for (int repeatsOfColumnsControlsPtr = repeatsOfColumnsControls; repeatsOfColumnsControlsPtr < repeatsOfColumnsPerPanel.Count; repeatsOfColumnsControlsPtr++)
            {
                repeatsOfColumnsPerPanel[repeatsOfColumnsControlsPtr].Visible = false;
            }

            while (panels.Count < panelCount)
            {
                int panelNo = panels.Count;
                this.panels.Add(new ScoreboardPanel(this, panelNo, RepeatsOfColumnsToUse(panelNo)));
            }
            while (panels.Count > panelCount)
            {
                int panelNo = panels.Count - 1;
                this.panels[panelNo].ClosePanel();
                this.panels.RemoveAt(panelNo);
            }

            if (changedPanelCount != null)
            {
                changedPanelCount();
            }
        }
        
        /// <summary>
        /// 1 when repeats are not allowed, otherwise that panel's spin box value.
        /// </summary>
        private int RepeatsOfColumnsToUse(int panelNo)
        {
            int repeats = 1;
            if (parameters.AllowRepeatsOfColumns)
            {
                repeats = repeatsOfColumnsPerPanel[panelNo].Value;
            }
            return repeats;
        }

        private void ChangeRepeatsOfColumnsCount()
        {
            ConfigureRepeatsOfColumns();
        }

        /// <summary>
        /// Only panels whose repeat count differs from their spin box are reshaped.
        /// </summary>
        public void ConfigureRepeatsOfColumns()
        {
            for (int panelNo = 0; panelNo < panels.Count; panelNo++)
            {
                if (panels[panelNo].RepeatsOfColumns != RepeatsOfColumnsToUse(panelNo))
                {
                    panels[panelNo].Redimension(RepeatsOfColumnsToUse(panelNo));
                }
            }
        }

        /// <summary>
        /// On its next tick, each panel skips any pause and restarts from its first result set.
        /// </summary>
        public void ForceChange()
        {
            foreach (ScoreboardPanel x in panels)
            {
                x.ForceChange();
            }
        }

        private void FindPanels()
        {
            foreach (ScoreboardPanel x in panels)
            {
                x.Find();
            }
        }

        /// <summary>
        /// Re-arms itself after updating all panels, so the loop runs on from the first call.
        /// Interval = (11 - speed) * 200: speed 10 gives 200 and speed 1 gives 2000.
        /// </summary>
        private void Tick()
        {
            foreach (ScoreboardPanel x in panels)
            {
                x.Tick();
            }
            int interval = (MaxScrollSpeed + 1 - scrollSpeed.Value) * ScrollSpeedInterval;
            view.TimerExec(interval, Tick);
        }

        /// <summary>
        /// Replaces the storage wholesale. A panel keeps showing its current set object until it
        /// next selects a class, so new data appears at the next class change unless the transfer
        /// forces one.
        /// </summary>
        public void SetResults(ScoreboardResultsSetsTransfer resultsSets)
        {
            this.resultsSets = new ScoreboardResultsSetsStorage(resultsSets.ResultsSets, resultsSets.ShowClassName, resultsSets.PanelSubtitles);
            if (resultsSets.ForcePanelChange)
            {
                ForceChange();
            }
        }

        public bool AnyPanelGotFocus
        {
            get
            {
                foreach (ScoreboardPanel panel in panels)
                {
                    if (panel.HasFocus())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public int? TopN
        {
            get
            {
                // Null when top-N does not apply, whatever the control holds.
                return parameters.TopNApplies ? topN.Value : (int?)null;
            }
        }

        public void AdjustDisabledColumns()
        {
            columnChooserControl.AdjustDisabledColumns();
        }

        public bool ColumnSelected(int columnNo)
        {
            return columnChooserControl.ColumnSelected(columnNo);
        }

        /// <summary>
        /// Captures the window bounds of each open panel and one font size per highlight row;
        /// repeats are stored as 1 when not allowed.
        /// </summary>
        public ScoreboardConfig UiToConfig()
        {
            ScoreboardConfig config = new ScoreboardConfig();
            config.ShowLogo = showLogo.Value;
            config.FontSize = fontSize.Value;
            config.ScrollSpeed = scrollSpeed.Value;
            config.PodiumPlaces = podiumPlaces.Value;
            config.TopN = topN.Value;
            config.Panels = new ScoreboardPanelConfig[panelCount];
            for (int panelNo = 0; panelNo < panelCount; panelNo++)
            {
                config.Panels[panelNo] = new ScoreboardPanelConfig();
                config.Panels[panelNo].Bounds = panels[panelNo].Bounds;
                config.Panels[panelNo].RepeatsOfColumns = parameters.AllowRepeatsOfColumns ? repeatsOfColumnsPerPanel[panelNo].Value : 1;
            }
            config.Columns = columnChooserControl.UiToConfig();
            
            //  ResultHighlights
            if (resultHighlightSettings != null)
            {
                config.ResultHighlight = new ScoreboardResultHighlightConfig();
                config.ResultHighlight.ResultHighlightLocation = resultHighlightLocator.Bounds;
                config.ResultHighlight.ScoreboardLocation = scoreboardLocator.Bounds;
                config.ResultHighlight.FontSizes = new int[resultHighlightFontSizes.Length];
                for (int rowPtr = 0; rowPtr < resultHighlightFontSizes.Length; rowPtr++) {
                    config.ResultHighlight.FontSizes[rowPtr] = resultHighlightFontSizes[rowPtr].Value;
                }
            }

            return config;
        }

        public void ConfigToUi(ScoreboardConfig config)
        {
            showLogo.Value = config.ShowLogo;
            fontSize.Value = config.FontSize;
            scrollSpeed.Value = config.ScrollSpeed;
            podiumPlaces.Value = config.PodiumPlaces;
            topN.Value = config.TopN;

            // The panel count is applied first so that panels and repeat spin boxes exist for the
            // loop below.
            panelCount = config.Panels.Length;
            AdjustPanelCount();
            for (int panelNo = 0; panelNo < panelCount; panelNo++)
            {
                // Only restore bounds to same monitor or panel is lost off-screen
                bool intersects = false;
                foreach (Screen screen in Screen.AllScreens)
                {
                    // Rectangle.Intersect returns Rectangle.Empty when there is no overlap, so a
                    // panel saved on a screen that is now absent goes back to DefaultBounds.
                    if (Rectangle.Intersect(screen.Bounds, config.Panels[panelNo].Bounds) != Rectangle.Empty)
                    {
                        intersects = true;
                        break;
                    }
                }
                if (intersects)
                {
                    panels[panelNo].Bounds = config.Panels[panelNo].Bounds;
                }
                else
                {
                    panels[panelNo].Bounds = DefaultBounds;
                }

                if (parameters.AllowRepeatsOfColumns)
                {
                    repeatsOfColumnsPerPanel[panelNo].Value = config.Panels[panelNo].RepeatsOfColumns;
                }
            }

            // Reshapes any panel whose grid no longer matches its restored repeat count.
            if (parameters.AllowRepeatsOfColumns)
            {
                ConfigureRepeatsOfColumns();
            }

            columnChooserControl.ConfigToUi(config.Columns);

            //  ResultHighlights
            if (resultHighlightSettings != null && config.ResultHighlight != null)
            {
                resultHighlightLocator.Bounds = config.ResultHighlight.ResultHighlightLocation;
                scoreboardLocator.Bounds = config.ResultHighlight.ScoreboardLocation;
                // Only the overlap of saved and current row counts is applied.
                for (int rowPtr = 0; rowPtr < Math.Min(config.ResultHighlight.FontSizes.Length, resultHighlightFontSizes.Length); rowPtr++)
                {
                    resultHighlightFontSizes[rowPtr].Value = config.ResultHighlight.FontSizes[rowPtr];
                }
            }
        }

        /// <summary>
        /// Shows only the font size spin boxes for rows that the settings' delegate reports as
        /// visible.
        /// </summary>
        public void ResultHighlightConfigureFontSizes()
        {
            for (int rowPtr = 0; rowPtr < resultHighlightSettings.NumberRows; rowPtr++)
            {
                resultHighlightFontSizes[rowPtr].Visible = resultHighlightSettings.RowVisible(rowPtr);
            }
        }
    }
}
