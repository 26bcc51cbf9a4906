using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Prints the text of a rich text box page by page.
    /// </summary>
    internal static class RichTextBoxPrinter
    {
        /// <summary>
        /// Prints as much of the text from charFrom on as fits the page's margins, moves charFrom
        /// past it, and returns whether text is left for another page.
        /// </summary>
        public static bool Print(RichTextBox richTextBox, ref int charFrom, PrintPageEventArgs e)
        {
            var text = richTextBox.Text ?? string.Empty;
            if (charFrom < 0)
                charFrom = 0;
            if (charFrom >= text.Length)
                return false;

            var remaining = text.Substring(charFrom);
            var bounds = new RectangleF(e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, e.MarginBounds.Height);
            using (var format = new StringFormat(StringFormat.GenericTypographic) { Trimming = StringTrimming.Word })
            {
                format.FormatFlags |= StringFormatFlags.LineLimit;
                e.Graphics.MeasureString(remaining, richTextBox.Font, bounds.Size, format, out var charsFitted, out _);
                // At least one character goes on each page, so printing always ends.
                charsFitted = System.Math.Max(1, charsFitted);
                e.Graphics.DrawString(remaining.Substring(0, charsFitted), richTextBox.Font, Brushes.Black, bounds, format);
                charFrom += charsFitted;
            }
            return charFrom < text.Length;
        }
    }
}
