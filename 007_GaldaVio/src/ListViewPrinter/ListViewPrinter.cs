using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace ListViewPrinter
{
    /// <summary>
    /// Prints the rows of a details list view as a table: a header line, the column titles and
    /// the cells, over as many pages as it takes, with page numbers at the bottom.
    /// </summary>
    public class ListViewPrinter : PrintDocument
    {
        private int _nextRow;
        private int _pageNumber;

        public ListView ListView { get; set; }

        /// <summary>
        /// The title printed at the top of each page.
        /// </summary>
        public string Header { get; set; }

        public Font HeaderFont { get; set; } = new Font("Arial", 12f, FontStyle.Bold);

        public Font CellFont { get; set; } = new Font("Arial", 8f);

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            // Reset for each print run, so a preview and a later print both start at row 0 and
            // page 1.
            _nextRow = 0;
            _pageNumber = 0;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            _pageNumber++;
            var bounds = e.MarginBounds;
            var g = e.Graphics;
            float y = bounds.Top;

            if (!string.IsNullOrEmpty(Header))
            {
                g.DrawString(Header, HeaderFont, Brushes.Black, bounds.Left, y);
                y += HeaderFont.GetHeight(g) * 1.5f;
            }

            // Columns are printed in their on-screen order (DisplayIndex), while cells are read by
            // Index, the position of the subitem.
            var columns = ListView?.Columns.Cast<ColumnHeader>().OrderBy(c => c.DisplayIndex).ToList();
            // Without columns, the page holds only the header and printing ends.
            if (columns == null || columns.Count == 0)
            {
                e.HasMorePages = false;
                return;
            }

            // The columns keep their on-screen width ratios across the printable width.
            var totalWidth = Math.Max(1, columns.Sum(c => Math.Max(1, c.Width)));
            // For example, column widths 100 and 300 on a 600-unit printable width print as 150
            // and 450. A column of width 0 counts as 1.
            var widths = columns.Select(c => (float)bounds.Width * Math.Max(1, c.Width) / totalWidth).ToArray();
            var lineHeight = CellFont.GetHeight(g) + 4;
            var format = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };

            using (var bold = new Font(CellFont, FontStyle.Bold))
            {
                _drawRow(g, bounds.Left, y, widths, lineHeight, columns.Select(c => c.Text).ToArray(), bold, format);
            }
            y += lineHeight;
            g.DrawLine(Pens.Black, bounds.Left, y, bounds.Right, y);

            // One line at the bottom is kept free for the page number.
            var footerTop = bounds.Bottom - lineHeight;
            while (_nextRow < ListView.Items.Count && y + lineHeight <= footerTop)
            {
                var item = ListView.Items[_nextRow++];
                // Rows with fewer subitems than the column's index get an empty cell.
                var cells = columns.Select(c => c.Index < item.SubItems.Count ? item.SubItems[c.Index].Text : string.Empty).ToArray();
                _drawRow(g, bounds.Left, y, widths, lineHeight, cells, CellFont, format);
                y += lineHeight;
            }

            g.DrawString(_pageNumber.ToString(), CellFont, Brushes.Black, bounds.Left + bounds.Width / 2f, footerTop);
            e.HasMorePages = _nextRow < ListView.Items.Count;
        }

        private static void _drawRow(Graphics g, float left, float top, float[] widths, float height, string[] cells, Font font, StringFormat format)
        {
            var x = left;
            for (var i = 0; i < widths.Length; i++)
            {
                // Each cell is 2 units narrower than its column, which leaves a gap before the
                // next one.
                g.DrawString(cells[i] ?? string.Empty, font, Brushes.Black, new RectangleF(x, top, widths[i] - 2, height), format);
                x += widths[i];
            }
        }
    }
}
