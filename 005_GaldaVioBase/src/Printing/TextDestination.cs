using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace GaldaVio.Base
{
    /// <summary>
    /// Plain text output for slip printers: each page becomes lines of characters, sent to a
    /// serial port (42 characters a line, one endless page) or, for a fast Windows print, drawn
    /// line by line in a fixed-pitch font. Images, borders and shading are left out.
    /// </summary>
    internal class TextDestination : PrintDestination
    {
        private const int SerialColumns = 42, SerialLineFeedsAfterJob = 5, DripFeedDelayMilliseconds = 50;

        private bool serial, dripFeed;
        private string destination;
        private float charWidth, lineHeight;
        private Font printerFont;
        private PrinterSettings printerSettings;
        private PageSettings pageSettings;
        private string jobName;
        private List<StringBuilder> grid;

        internal TextDestination(PrintJobParameters parameters, string destination, bool serial, bool dripFeed)
        {
            this.serial = serial;
            this.dripFeed = dripFeed;
            this.destination = destination;
            jobName = parameters.JobName;
            if (serial)
            {
                if (string.IsNullOrEmpty(destination))
                    throw new ApplicationException("No serial port has been selected.");
                PageWidth = 280;
                charWidth = (float)PageWidth / SerialColumns;
                lineHeight = 16;
                // This is one effectively endless page. A quarter of int.MaxValue leaves room to
                // add row heights without overflow.
                PageHeight = int.MaxValue / 4;
                return;
            }
            printerSettings = GdiDestination.FindPrinter(destination);
            pageSettings = (PageSettings)printerSettings.DefaultPageSettings.Clone();
            if (parameters.PrintOrientation != PrintOrientation.Default)
                pageSettings.Landscape = parameters.PrintOrientation == PrintOrientation.Landscape;
            printerFont = new Font(FontFamily.GenericMonospace, 9);
            using (Bitmap bitmap = new Bitmap(1, 1))
            {
                // Measuring at 100 dpi gives sizes in hundredths of an inch. That matches
                // PageSettings bounds and the Display unit used when drawing.
                bitmap.SetResolution(100, 100);
                using (Graphics g = Graphics.FromImage(bitmap))
                    charWidth = g.MeasureString("MMMMMMMMMM", printerFont, PointF.Empty, StringFormat.GenericTypographic).Width / 10;
            }
            lineHeight = printerFont.GetHeight(100);
            // The width is rounded down to whole characters, so columns line up with the character
            // grid. With 800 usable and a character width of 7.5, the result is 106 characters, so
            // 795.
            PageWidth = (int)(Math.Floor((pageSettings.Bounds.Width - 2 * pageSettings.HardMarginX) / charWidth) * charWidth);
            PageHeight = (int)(pageSettings.Bounds.Height - 2 * pageSettings.HardMarginY);
        }

        /// <summary>
        /// Padding of half a character on each side makes one character of padding per column.
        /// </summary>
        internal override float Padding { get { return charWidth / 2; } }
        internal override float VerticalPadding { get { return 0; } }
        internal override bool TextOnly { get { return true; } }
        internal override bool Continuous { get { return serial; } }

        internal override float GapHeight(Font gridFont)
        {
            return lineHeight;
        }

        internal override float TextWidth(Font font, string text)
        {
            return (text ?? string.Empty).Length * charWidth;
        }

        internal override float LineHeight(Font font)
        {
            return lineHeight;
        }

        internal override void DrawText(Font font, string text, float x, float y, float clipWidth)
        {
            // Positions are rounded to the nearest character cell. Clipping keeps only whole
            // characters, with 0.01 to absorb float error. A clip of 30 at 7.5 per character gives
            // 4.
            int row = (int)Math.Floor(y / lineHeight + 0.5), column = Math.Max(0, (int)Math.Floor(x / charWidth + 0.5));
            int length = Math.Min(text.Length, (int)Math.Floor(clipWidth / charWidth + 0.01));
            while (grid.Count <= row)
                grid.Add(new StringBuilder());
            StringBuilder line = grid[row];
            if (line.Length < column + length)
                line.Append(' ', column + length - line.Length);
            for (int i = 0; i < length; i++)
                line[column + i] = text[i];
        }

        internal override void DrawLine(float x1, float y1, float x2, float y2)
        {
        }

        internal override void FillRectangle(Color colour, float x, float y, float width, float height)
        {
        }

        internal override void DrawImage(Image image, float x, float y, float width, float height)
        {
        }

        private List<string[]> Render(PrintJobBase job, PrintJobBase.Item[][][] pages)
        {
            List<string[]> result = new List<string[]>();
            foreach (PrintJobBase.Item[][] page in pages)
            {
                grid = new List<StringBuilder>();
                job.DrawPage(page);
                // Trailing spaces from padding and clipping are dropped from each line.
                result.Add(grid.ConvertAll(line => line.ToString().TrimEnd()).ToArray());
            }
            return result;
        }

        internal override void Output(PrintJobBase job, PrintJobBase.Item[][][] pages)
        {
            List<string[]> text = Render(job, pages);
            // An empty report sends nothing to a Windows printer. A serial printer still gets its
            // closing line feeds.
            if (serial)
                SendToSerialPort(text);
            else if (text.Count > 0)
                SendToPrinter(text);
        }

        private void SendToSerialPort(List<string[]> pages)
        {
            Encoding encoding;
            try
            {
                // This falls back to ASCII where the runtime does not provide code page 437.
                encoding = Encoding.GetEncoding(437);
            }
            catch (Exception)
            {
                encoding = Encoding.ASCII;
            }
            using (SerialPort port = new SerialPort(destination, 9600, Parity.None, 8, StopBits.One))
            {
                port.Encoding = encoding;
                port.Open();
                List<string> lines = new List<string>();
                foreach (string[] page in pages)
                    lines.AddRange(page);
                for (int i = 0; i < SerialLineFeedsAfterJob; i++)
                    lines.Add(string.Empty);
                foreach (string line in lines)
                {
                    port.Write(line + "\r\n");
                    // Drip feed hands the printer one line at a time so its buffer never overflows.
                    if (dripFeed)
                        Thread.Sleep(DripFeedDelayMilliseconds);
                }
                // This waits for the output to drain before the port is closed on dispose.
                while (port.BytesToWrite > 0)
                    Thread.Sleep(10);
            }
        }

        private void SendToPrinter(List<string[]> pages)
        {
            using (PrintDocument document = new PrintDocument())
            {
                document.PrinterSettings = printerSettings;
                document.DefaultPageSettings = pageSettings;
                document.DocumentName = jobName ?? string.Empty;
                document.PrintController = new StandardPrintController();
                int pageNo = 0;
                document.PrintPage += delegate (object sender, PrintPageEventArgs e)
                {
                    // The Display unit is hundredths of an inch on a printer, the units charWidth
                    // and lineHeight were measured in.
                    e.Graphics.PageUnit = GraphicsUnit.Display;
                    string[] lines = pages[pageNo++];
                    for (int i = 0; i < lines.Length; i++)
                        e.Graphics.DrawString(lines[i], printerFont, Brushes.Black, 0, i * lineHeight, StringFormat.GenericTypographic);
                    e.HasMorePages = pageNo < pages.Count;
                };
                document.Print();
            }
        }
    }
}
