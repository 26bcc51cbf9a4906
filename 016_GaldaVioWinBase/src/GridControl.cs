/*
 * Wraps a WinForms DataGridView as a read-only grid with optional headers, filled by passing an
 * array of GridControlRow values to Render. Render reuses and grows the underlying rows, hides
 * surplus ones and picks each cell's type: a button for a drill-down first column, an image, or
 * text. It also records drill-down image names per row and status colours per cell in arrays that
 * the CellPainting handler reads later to draw icons, status circles and clipped text by hand.
 * SetTitles sets column widths and header alignment, which Render copies into cell styles and
 * painting reads. Redimension, RowHeight, FontSize and DrillDownDelegate reach existing cells only
 * at the next Render.
 */
using System;
using System.Linq;

using Windows = System.Windows.Forms;
using Drawing = System.Drawing;

using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public class GridControl
    {
        /// <summary>
        /// One row of input for Render: the resource name of an optional drill-down image drawn in
        /// the first column, and one GridCell per column. Render throws on a row whose cell count
        /// differs from the column count.
        /// </summary>
        public class GridControlRow
        {
            private string drillDownImage;
            private GridCell[] cells;

            internal GridControlRow(string drillDownImage, params GridCell[] cells)
            {
                this.drillDownImage = drillDownImage;
                this.cells = cells;
            }

            public string DrillDownImage
            {
                get
                {
                    return drillDownImage;
                }
            }
            public GridCell[] Cells
            {
                get
                {
                    return cells;
                }
            }
        }

        /// <summary>
        /// Receives the zero-based index of the row whose drill-down button was clicked.
        /// </summary>
        public delegate void GridControlDrillDownDelegate(int rowNo);
        private int columnCount;
        private Windows.DataGridView _objGridControl;
        private int _nRowHeight = 25;
        private int _nLabelFontSize = 0;
        private GridControlDrillDownDelegate drillDownDelegate = null;
        /// <summary>
        /// Indexed by row; replaced on every Render and read by CellPainting to find the image to
        /// draw in column 0.
        /// </summary>
        private string[] drillDownImagesPerRow;
        /// <summary>
        /// One array per rendered row, each as long as the column count. Only text cells store a
        /// value here, so circles appear only in text columns.
        /// </summary>
        private Drawing.Color?[][] statusColoursPerCell;
        /// <summary>
        /// Flags which columns hold image cells; it needs an entry for every column, because
        /// RequiredCellType indexes it directly.
        /// </summary>
        private bool[] imageColumns = new bool[0];
        /// <summary>
        /// When true, tooltips are off and overlong text is cut to fit instead of ending in an
        /// ellipsis.
        /// </summary>
        private bool nonInteractive;
        /// <summary>
        /// When true, Render hides the scroll bars while it rebuilds rows and then restores them
        /// and the scroll position.
        /// </summary>
        private bool hideScrollBarsOnRefresh = true;

        /// <summary>
        /// Builds the grid read-only, with column and row headers, clipboard copy, adding rows and
        /// user resizing all turned off. It then adds the columns through Redimension, which starts
        /// counting from the field's initial zero.
        /// </summary>
        internal GridControl(int columnCount, bool[] imageColumns, bool nonInteractive)
        {
            this.nonInteractive = nonInteractive;

            _objGridControl = new Windows.DataGridView();
            _objGridControl.DefaultCellStyle.BackColor = WinApplication.BackColourEnabled;
            _objGridControl.BackgroundColor = WinApplication.BackColourEnabled;
            _objGridControl.ScrollBars = Windows.ScrollBars.Both;
            _objGridControl.BorderStyle = Windows.BorderStyle.FixedSingle;
            _objGridControl.CellBorderStyle = Windows.DataGridViewCellBorderStyle.None;
            _objGridControl.ClipboardCopyMode = Windows.DataGridViewClipboardCopyMode.Disable;
            _objGridControl.ColumnHeadersBorderStyle = Windows.DataGridViewHeaderBorderStyle.None;
            _objGridControl.ColumnHeadersHeightSizeMode = Windows.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            _objGridControl.ColumnHeadersVisible = false;
            _objGridControl.RowHeadersVisible = false;
            _objGridControl.AllowUserToAddRows = false;
            _objGridControl.AllowUserToResizeColumns = false;
            _objGridControl.AllowUserToResizeRows = false;
            _objGridControl.ReadOnly = true;
            _objGridControl.EnableHeadersVisualStyles = false;

            // Tooltips are shown only for interactive grids.
            _objGridControl.ShowCellToolTips = !nonInteractive;

            _objGridControl.CellClick += _objGridControl_CellClick;
            _objGridControl.DataError += _objGridControl_DataError;
            _objGridControl.CellPainting += _objGridControl_CellPainting;

            this.Redimension(columnCount, imageColumns);
        }

        /// <summary>
        /// Grey used for all text while the grid is disabled, overriding any cell colour.
        /// </summary>
        private static readonly Drawing.Color ForeColourDisabled = Drawing.Color.FromArgb(109, 109, 109);

        /// <summary>
        /// Appends text-box columns from the current count up to the new one, or removes columns
        /// from the end; for example, 3 to 5 adds two and 5 to 2 removes three. Existing row cells
        /// are converted to the new column types only at the next Render.
        /// </summary>
        internal void Redimension(int columnCount, bool[] imageColumns)
        {
            for (int colPtr = this.columnCount; colPtr < columnCount; colPtr++)
            {
                Windows.DataGridViewColumn dataGridViewColumn = new Windows.DataGridViewTextBoxColumn();
                // Sorting is off, so a header click cannot reorder rows that the painting arrays
                // index by position.
                dataGridViewColumn.FillWeight = 1.0f;
                dataGridViewColumn.SortMode = Windows.DataGridViewColumnSortMode.NotSortable;
                _objGridControl.Columns.Add(dataGridViewColumn);
            }

            while (_objGridControl.Columns.Count > columnCount)
            {
                _objGridControl.Columns.RemoveAt(_objGridControl.Columns.Count - 1);
            }

            this.columnCount = columnCount;
            this.imageColumns = imageColumns;
        }

        /// <summary>
        /// Calls the drill-down delegate with the row index only for clicks in column 0 of a data
        /// row (the header row reports -1) whose cell is a button. Render creates such buttons only
        /// while a delegate is set.
        /// </summary>
        void _objGridControl_CellClick(object sender, Windows.DataGridViewCellEventArgs e)
        {
            if ((e.ColumnIndex == 0) && (e.RowIndex >= 0))
            {
                if (_objGridControl.Rows[e.RowIndex].Cells[e.ColumnIndex] is Windows.DataGridViewButtonCell)
                {
                    if (drillDownDelegate != null)
                    {
                        drillDownDelegate(e.RowIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Rethrows the grid's data error, so it surfaces as an exception instead of being absorbed
        /// inside the grid.
        /// </summary>
        void _objGridControl_DataError(object sender, Windows.DataGridViewDataErrorEventArgs e)
        {
            throw e.Exception;
        }

        /// <summary>
        /// Lets the grid paint backgrounds, borders, focus and selection but not content, then
        /// draws the content itself from left to right: drill-down image, status circle, text.
        /// startXhere advances past each item. With RowHeight 25 and a 16 px image: 4 px padding
        /// plus 17 puts the circle at 23, the circle is 19 px wide, and the text starts at 44.
        /// </summary>
        void _objGridControl_CellPainting(object sender, Windows.DataGridViewCellPaintingEventArgs e)
        {
            e.Paint(e.ClipBounds, Windows.DataGridViewPaintParts.Background | Windows.DataGridViewPaintParts.Border |
                    Windows.DataGridViewPaintParts.ContentBackground | Windows.DataGridViewPaintParts.ErrorIcon | Windows.DataGridViewPaintParts.Focus |
                    Windows.DataGridViewPaintParts.SelectionBackground);

            Drawing.Color foreColour = e.CellStyle.ForeColor;

            int startXhere = 0;

            // draw the image, if exists

            if (drillDownDelegate != null && e.ColumnIndex == 0)
            {
                // Column 0 of a drill-down grid, including its header, gets 4 px of left padding
                // and the enabled text colour instead of the cell style's colour.
                startXhere += 4;
                foreColour = WinApplication.ForeColourEnabled;

                // Only data rows with a recorded image name draw an image; the header row and rows
                // without a name skip this step.
                if ((e.RowIndex >= 0) && (e.RowIndex < drillDownImagesPerRow.Length) && (string.IsNullOrEmpty(drillDownImagesPerRow[e.RowIndex]) == false))
                {
                    // Both are released once the image is drawn, so each repaint leaves none behind.
                    using System.IO.Stream resource = Application.GetResourceStream(drillDownImagesPerRow[e.RowIndex]);
                    using Drawing.Image image = Drawing.Image.FromStream(resource);

                    // Centres the image vertically: a 25 px cell and a 16 px image give 9, halved
                    // to 4 px down. If the image is taller than the cell, the negative excess is
                    // used without halving, so the image starts above the cell top.
                    int excessCellY = e.CellBounds.Height - image.Height;

                    if (excessCellY > 0)
                    {
                        excessCellY /= 2;
                    }

                    Drawing.Point point = new Drawing.Point(e.CellBounds.Left + startXhere, e.CellBounds.Top + excessCellY);

                    // A disabled grid draws the image greyed out.
                    if (_objGridControl.Enabled == true)
                    {
                        e.Graphics.DrawImage(image, point);
                    }
                    else
                    {
                        Windows.ControlPaint.DrawImageDisabled(e.Graphics, image, point.X, point.Y, Drawing.Color.Transparent);
                    }

                    startXhere += image.Width + 1;
                }
            }

            // Draws a circle only for data rows whose stored colours cover this column and hold a
            // value.
            if ((e.RowIndex >= 0) && (statusColoursPerCell[e.RowIndex].Length > e.ColumnIndex) && (statusColoursPerCell[e.RowIndex][e.ColumnIndex].HasValue))
            {
                startXhere += 2;
                // The diameter is RowHeight minus 6 and the circle sits 3 px below the cell top,
                // leaving 3 px above and below it at the row's own height.
                int cellSize = this.RowHeight - 6;
                WinApplication.DrawStatusCircle(e.Graphics,
                    new Drawing.Point(e.CellBounds.Left + startXhere, e.CellBounds.Top + 3), cellSize, statusColoursPerCell[e.RowIndex][e.ColumnIndex].Value);

                startXhere += cellSize + 2;
            }

            // then the text

            string formattedValue = e.FormattedValue as string;

            // Only string values are painted here. Other values, such as images, leave Handled
            // false so the grid paints its own content.
            if (formattedValue != null)
            {
                // TextRenderer treats a single ampersand as a mnemonic prefix, so doubling it
                // keeps it visible.
                formattedValue = formattedValue.Replace("&", "&&");

                Drawing.Rectangle rect = e.CellBounds;

                // The text area starts after the icons and is narrowed by the same amount.
                Drawing.Rectangle rectScaled = new Drawing.Rectangle(rect.X + startXhere, e.CellBounds.Y, e.CellBounds.Width - startXhere, e.CellBounds.Height);

                Windows.TextFormatFlags textFormatFlags = Windows.TextFormatFlags.Default;

                // Alignment is read from the column header style set by SetTitles, so header and
                // data text line up. Any alignment not listed keeps the default flags.
                switch (_objGridControl.Columns[e.ColumnIndex].HeaderCell.Style.Alignment)
                {
                    case Windows.DataGridViewContentAlignment.TopLeft:
                        textFormatFlags = Windows.TextFormatFlags.Default;
                        break;
                    case Windows.DataGridViewContentAlignment.TopCenter:
                        textFormatFlags |= Windows.TextFormatFlags.HorizontalCenter;
                        break;
                    case Windows.DataGridViewContentAlignment.TopRight:
                        textFormatFlags |= Windows.TextFormatFlags.Right;
                        break;
                    case Windows.DataGridViewContentAlignment.MiddleLeft:
                        textFormatFlags |= Windows.TextFormatFlags.VerticalCenter;
                        break;
                    case Windows.DataGridViewContentAlignment.MiddleCenter:
                        textFormatFlags = textFormatFlags | Windows.TextFormatFlags.VerticalCenter | Windows.TextFormatFlags.HorizontalCenter;
                        break;
                    case Windows.DataGridViewContentAlignment.MiddleRight:
                        textFormatFlags = textFormatFlags | Windows.TextFormatFlags.VerticalCenter | Windows.TextFormatFlags.Right;
                        break;
                    case Windows.DataGridViewContentAlignment.BottomLeft:
                        textFormatFlags |= Windows.TextFormatFlags.Bottom;
                        break;
                    case Windows.DataGridViewContentAlignment.BottomCenter:
                        textFormatFlags = textFormatFlags | Windows.TextFormatFlags.Bottom | Windows.TextFormatFlags.HorizontalCenter;
                        break;
                    case Windows.DataGridViewContentAlignment.BottomRight:
                        textFormatFlags = textFormatFlags | Windows.TextFormatFlags.Bottom | Windows.TextFormatFlags.Right;
                        break;
                }

                // can't use text ellipsis on DataGridView (static) because we need to clip the values left (Winform weirdo)

                if (_objGridControl.Enabled == false)
                {
                    foreColour = ForeColourDisabled;
                }

                // Interactive grids end overlong text with an ellipsis. Non-interactive ones
                // instead drop one character from the end per measurement until the text fits or
                // is empty, so the left part shows without an ellipsis.
                if (nonInteractive == false)
                {
                    textFormatFlags |= Windows.TextFormatFlags.EndEllipsis;
                }
                else
                {
                    while (formattedValue.Length > 0)
                    {
                        if (e.Graphics.MeasureString(formattedValue, e.CellStyle.Font).Width <= rectScaled.Width)
                        {
                            break;
                        }

                        formattedValue = formattedValue.Substring(0, formattedValue.Length - 1);
                    }
                }

                Windows.TextRenderer.DrawText(e.Graphics, formattedValue, e.CellStyle.Font, rectScaled, foreColour, textFormatFlags);

                // Stops the grid from painting its own content over the custom drawing.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only fonts created afterwards by SetTitles or Render use this size; zero keeps the
        /// shared default fonts.
        /// </summary>
        public int FontSize
        {
            set
            {
                _nLabelFontSize = value;
            }
        }

        /// <summary>
        /// With FontSize above zero, builds a new font of the default family at that size, using
        /// the given style, else bold italic for titles, else regular. Otherwise it applies a given
        /// style to the default font, and without a style it returns the shared title or default
        /// font.
        /// </summary>
        private Drawing.Font GetFont(bool isTitle, Drawing.FontStyle? fontStyle = null)
        {
            if (_nLabelFontSize > 0)
            {
                Drawing.FontStyle fontStyleToUse;

                if (fontStyle.HasValue)
                {
                    fontStyleToUse = fontStyle.Value;
                }
                else if (isTitle)
                {
                    fontStyleToUse = Drawing.FontStyle.Bold | Drawing.FontStyle.Italic;
                }
                else
                {
                    fontStyleToUse = Drawing.FontStyle.Regular;
                }

                return new Drawing.Font(Fonts.DefaultFontFamily, _nLabelFontSize, fontStyleToUse);
            }

            if (fontStyle != null)
            {
                return new Drawing.Font(Fonts.Default, fontStyle.Value);
            }

            if (isTitle)
            {
                return Fonts.GridTitle;
            }
            else
            {
                return Fonts.Default;
            }
        }

        /// <summary>
        /// Sets header text, width, alignment, colours, font and visibility for columns 0 to
        /// ColumnCount-1. So widths, rightAligns and hides, and titles and the colour arrays when
        /// given, need at least that many entries. Headers are shown only when titles is non-empty.
        /// </summary>
        public void SetTitles(string[] titles, int[] widths, bool[] rightAligns, bool[] hides, Drawing.Color?[] foreColours = null, Drawing.Color?[] backColours = null)
        {
            _objGridControl.ColumnHeadersVisible = titles != null && titles.Length > 0;

            for (int colPtr = 0; colPtr < this.columnCount; colPtr++)
            {
                if (titles != null && titles.Length > 0)
                {
                    _objGridControl.Columns[colPtr].HeaderText = titles[colPtr];
                }

                _objGridControl.Columns[colPtr].Width = widths[colPtr];
                _objGridControl.Columns[colPtr].HeaderCell.Style.Alignment = rightAligns[colPtr] ? Windows.DataGridViewContentAlignment.MiddleRight : Windows.DataGridViewContentAlignment.MiddleLeft;

                // A missing fore colour leaves the header's previous colour in place, while a
                // missing back colour resets it to the enabled background.
                if (foreColours != null && foreColours[colPtr].HasValue)
                {
                    _objGridControl.Columns[colPtr].HeaderCell.Style.ForeColor = foreColours[colPtr].Value;
                }

                if (backColours != null && backColours[colPtr].HasValue)
                {
                    _objGridControl.Columns[colPtr].HeaderCell.Style.BackColor = backColours[colPtr].Value;
                }
                else
                {
                    _objGridControl.Columns[colPtr].HeaderCell.Style.BackColor = WinApplication.BackColourEnabled;
                }
                _objGridControl.Columns[colPtr].HeaderCell.Style.Font = this.GetFont(true);
                _objGridControl.Columns[colPtr].Visible = !hides[colPtr];
            }
        }

        /// <summary>
        /// Estimates how many whole rows fit: the height, minus 20 when a horizontal bar may show,
        /// divided by the row height, minus one for a visible header, which RowHeight sizes the
        /// same as rows. For example, 200 px with both scroll bars and headers gives 180 / 25 = 7,
        /// then 6.
        /// </summary>
        public int RowsVisible()
        {
            int height = _objGridControl.Height;

            if (_objGridControl.ScrollBars == Windows.ScrollBars.Horizontal || _objGridControl.ScrollBars == Windows.ScrollBars.Both)
            {
                height -= 20;
            }

            int count = height / _nRowHeight;

            if (_objGridControl.ColumnHeadersVisible == true)
            {
                count--;
            }

            return count;
        }

        /// <summary>
        /// Disposable scope around Render that suspends layout. When hideScrollBarsOnRefresh is
        /// set, it also hides the scroll bars while rows change, then restores them and the first
        /// visible row.
        /// </summary>
        private class GridSuspendLayout : IDisposable
        {
            private GridControl grid;
            private int rowsToBeAdded;
            private Windows.ScrollBars oldScrollBars;
            private int oldScrollingRowIndex;

            public GridSuspendLayout(GridControl grid, int rowsToBeAdded)
            {
                this.grid = grid;
                this.rowsToBeAdded = rowsToBeAdded;

                if (this.grid.hideScrollBarsOnRefresh)
                {
                    this.oldScrollBars = grid._objGridControl.ScrollBars;
                    // These are saved only when hiding; Dispose checks the same flag before using
                    // them.
                    this.oldScrollingRowIndex = grid._objGridControl.FirstDisplayedScrollingRowIndex;
                }

                grid._objGridControl.SuspendLayout();

                if (this.grid.hideScrollBarsOnRefresh)
                {
                    grid._objGridControl.ScrollBars = Windows.ScrollBars.None;
                }
            }

            public void Dispose()
            {
                if (grid.hideScrollBarsOnRefresh)
                {
                    grid._objGridControl.ScrollBars = this.oldScrollBars;

                    // The old position is restored only if that row still exists among the new
                    // rows. A grid scrolled to row 10 that receives 8 rows is left for the grid to
                    // position.
                    if (this.oldScrollingRowIndex >= 0 && this.oldScrollingRowIndex < this.rowsToBeAdded)
                    {
                        grid._objGridControl.FirstDisplayedScrollingRowIndex = this.oldScrollingRowIndex;
                    }
                }

                grid._objGridControl.ResumeLayout();
            }
        }

        /// <summary>
        /// Grid rows grow to fit the input but are never removed; surplus rows are hidden. In each
        /// visible row, cells whose column type has changed are recreated, then the cells are
        /// styled from their GridCell data. The per-row image and status arrays are replaced with
        /// fresh ones sized to the input.
        /// </summary>
        public void Render(GridControlRow[] rows)
        {
            using (new GridSuspendLayout(this, rows.Length))
            {
                while (rows.Length > _objGridControl.Rows.Count)
                {
                    _objGridControl.Rows.Add(new Windows.DataGridViewRow());
                }

                drillDownImagesPerRow = new string[rows.Length];
                statusColoursPerCell = new Drawing.Color?[rows.Length][];

                for (int rowPtr = 0; rowPtr < _objGridControl.Rows.Count; rowPtr++)
                {
                    if (rows.Length <= rowPtr)
                    {
                        _objGridControl.Rows[rowPtr].Visible = false;
                        continue;
                    }

                    for (int colPtr = 0; colPtr < _objGridControl.ColumnCount; colPtr++)
                    {
                        // A row with fewer cells than columns gets the missing cell appended in
                        // order. A cell of the wrong type, for instance after DrillDownDelegate or
                        // imageColumns changed, is replaced.
                        if (colPtr == _objGridControl.Rows[rowPtr].Cells.Count)
                        {
                            _objGridControl.Rows[rowPtr].Cells.Add((Windows.DataGridViewCell)Activator.CreateInstance(RequiredCellType(colPtr)));
                        }

                        if (_objGridControl.Rows[rowPtr].Cells[colPtr].GetType() != RequiredCellType(colPtr))
                        {
                            _objGridControl.Rows[rowPtr].Cells[colPtr] = (Windows.DataGridViewCell)Activator.CreateInstance(RequiredCellType(colPtr));
                        }


                    }

                    // Checked after the cell types are fixed, so rows processed before the failing
                    // one keep their new contents.
                    if (rows[rowPtr].Cells.Length != this.columnCount)
                    {
                        throw new InvalidOperationException("Incorrect number of columns of data.");
                    }

                    drillDownImagesPerRow[rowPtr] = rows[rowPtr].DrillDownImage;

                    _objGridControl.Rows[rowPtr].Visible = true;
                    // The height is reapplied on every render, so a changed RowHeight reaches
                    // existing rows.
                    _objGridControl.Rows[rowPtr].Height = _nRowHeight;
                    statusColoursPerCell[rowPtr] = new Drawing.Color?[this.columnCount];

                    for (int colPtr = 0; colPtr < rows[rowPtr].Cells.Length; colPtr++)
                    {
                        // Drill-down buttons are flat and grey, with selection colours equal to
                        // the normal ones, so a selected button looks unchanged. The cell text
                        // becomes the button caption.
                        if (_objGridControl.Rows[rowPtr].Cells[colPtr] is Windows.DataGridViewButtonCell)
                        {
                            Windows.DataGridViewButtonCell button = _objGridControl.Rows[rowPtr].Cells[colPtr] as Windows.DataGridViewButtonCell;
                            button.FlatStyle = Windows.FlatStyle.Flat;
                            button.Style.Font = this.GetFont(false);
                            button.Style.Alignment = Windows.DataGridViewContentAlignment.MiddleLeft;
                            button.Style.ForeColor = Drawing.Color.LightGray;
                            button.Style.BackColor = WinApplication.BackColourDisabled;
                            button.Style.SelectionForeColor = button.Style.ForeColor;
                            button.Style.SelectionBackColor = button.Style.BackColor;
                            button.Value = rows[rowPtr].Cells[colPtr].Text;
                        }
                        else if (_objGridControl.Rows[rowPtr].Cells[colPtr] is Windows.DataGridViewImageCell)
                        {
                            Windows.DataGridViewImageCell imageCell = _objGridControl.Rows[rowPtr].Cells[colPtr] as Windows.DataGridViewImageCell;
                            // Image cells treat Text as a resource name, loaded through
                            // Application.GetResourceStream and zoomed to fit. Empty text shows no
                            // image, because NullValue is null.
                            imageCell.ImageLayout = Windows.DataGridViewImageCellLayout.Zoom;
                            imageCell.Style.Alignment = Windows.DataGridViewContentAlignment.MiddleCenter;

                            if (rows[rowPtr].Cells[colPtr].BackColour != null)
                            {
                                imageCell.Style.BackColor = rows[rowPtr].Cells[colPtr].BackColour.Value;
                            }
                            else
                            {
                                imageCell.Style.BackColor = WinApplication.BackColourEnabled;
                            }

                            imageCell.Style.SelectionBackColor = imageCell.Style.BackColor;

                            imageCell.Style.NullValue = null;

                            if (rows[rowPtr].Cells[colPtr] != null && string.IsNullOrEmpty(rows[rowPtr].Cells[colPtr].Text) == false)
                            {
                                imageCell.Value = Drawing.Image.FromStream(Application.GetResourceStream(rows[rowPtr].Cells[colPtr].Text));
                            }
                            else
                            {
                                imageCell.Value = null;
                            }
                        }
                        else
                        {
                            Windows.DataGridViewTextBoxCell textCell = _objGridControl.Rows[rowPtr].Cells[colPtr] as Windows.DataGridViewTextBoxCell;

                            // Null fore or back colours fall back to the enabled defaults. The
                            // selection colours copy them, so selection stays invisible.
                            if (rows[rowPtr].Cells[colPtr].ForeColour != null)
                            {
                                textCell.Style.ForeColor = rows[rowPtr].Cells[colPtr].ForeColour.Value;
                            }
                            else
                            {
                                textCell.Style.ForeColor = WinApplication.ForeColourEnabled;
                            }

                            if (rows[rowPtr].Cells[colPtr].BackColour != null)
                            {
                                textCell.Style.BackColor = rows[rowPtr].Cells[colPtr].BackColour.Value;
                            }
                            else
                            {
                                textCell.Style.BackColor = WinApplication.BackColourEnabled;
                            }

                            textCell.Style.SelectionForeColor = textCell.Style.ForeColor;
                            textCell.Style.SelectionBackColor = textCell.Style.BackColor;
                            textCell.Style.Font = this.GetFont(false, rows[rowPtr].Cells[colPtr].FontStyle);
                            // Copies the alignment from the header, as set by SetTitles.
                            textCell.Style.Alignment = _objGridControl.Columns[colPtr].HeaderCell.Style.Alignment;


                            if (rows[rowPtr].Cells[colPtr] != null)
                            {
                                textCell.Value = rows[rowPtr].Cells[colPtr].Text;
                            }
                            else
                            {
                                textCell.Value = string.Empty;
                            }

                            // Only text cells record a status colour, which CellPainting then
                            // draws as a circle.
                            statusColoursPerCell[rowPtr][colPtr] = rows[rowPtr].Cells[colPtr].StatusColour;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Column 0 is a button column whenever a drill-down delegate is set, overriding
        /// imageColumns; otherwise imageColumns picks image or text.
        /// </summary>
        private Type RequiredCellType(int colPtr)
        {
            // drill down assumes a column is either like a button / link
            // OR not.

            if (drillDownDelegate != null && colPtr == 0)
            {
                return typeof(Windows.DataGridViewButtonCell);
            }

            if (imageColumns[colPtr] == true)
            {
                return typeof(Windows.DataGridViewImageCell);
            }

            return typeof(Windows.DataGridViewTextBoxCell);
        }

        public int ColumnCount
        {
            get
            {
                return columnCount;
            }
        }

        /// <summary>
        /// Gives callers the wrapped DataGridView itself.
        /// </summary>
        public Windows.DataGridView InnerControl
        {
            get
            {
                return _objGridControl;
            }
        }

        /// <summary>
        /// Setting this also sizes the header row, which RowsVisible relies on. Rows take the new
        /// height at the next Render, and status circles scale with it at paint time.
        /// </summary>
        public int RowHeight
        {
            set
            {
                _nRowHeight = value;
                _objGridControl.ColumnHeadersHeight = value;
            }
            get
            {
                return _nRowHeight;
            }
        }

        /// <summary>
        /// Read at paint and click time, but column 0 turns into buttons only at the next Render.
        /// </summary>
        public GridControlDrillDownDelegate DrillDownDelegate
        {
            set
            {
                drillDownDelegate = value;
            }
        }

        public bool HideScrollBarsOnRefresh
        {
            set
            {
                hideScrollBarsOnRefresh = value;
            }
        }
    }
}
