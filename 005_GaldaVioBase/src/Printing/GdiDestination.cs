using System;
using System.Drawing;
using System.Drawing.Printing;

namespace GaldaVio.Base
{
    /// <summary>
    /// Draws a print job through the printer driver (System.Drawing.Printing). Text is measured
    /// on a 100 dpi bitmap, so a pixel there is a unit here.
    /// </summary>
    internal class GdiDestination : PrintDestination
    {
        /// <summary>
        /// A quarter inch, since PageSettings gives its margins and bounds in hundredths of an
        /// inch.
        /// </summary>
        private const int MinimumMargin = 25;

        private PrinterSettings printerSettings;
        private PageSettings pageSettings;
        private string jobName;
        private float scale, offsetX, offsetY;
        private Graphics measure;
        private Graphics graphics;

        internal GdiDestination(PrintJobParameters parameters, string printerName, double percentage)
        {
            jobName = parameters.JobName;
            printerSettings = FindPrinter(printerName);
            // A copy count of zero or less still prints one copy.
            printerSettings.Copies = (short)Math.Max(1, parameters.Copies);
            // A clone, so changing the orientation or colour for this job leaves the printer's
            // default page settings untouched.
            pageSettings = (PageSettings)printerSettings.DefaultPageSettings.Clone();
            if (parameters.PrintOrientation != PrintOrientation.Default)
                pageSettings.Landscape = parameters.PrintOrientation == PrintOrientation.Landscape;
            if (parameters.RequiresColor && printerSettings.SupportsColor)
                pageSettings.Color = true;

            // The drawing origin is the corner of the printable area; keep at least a small margin.
            scale = (float)(percentage / 100);
            // The printer's origin is at its hard margin, so only the shortfall up to
            // MinimumMargin is added. For example, a hard margin of 17 gives an offset of 8.
            offsetX = Math.Max(0, MinimumMargin - pageSettings.HardMarginX);
            offsetY = Math.Max(0, MinimumMargin - pageSettings.HardMarginY);
            float marginX = Math.Max(pageSettings.HardMarginX, MinimumMargin), marginY = Math.Max(pageSettings.HardMarginY, MinimumMargin);
            // The logical page is the printable area divided by the scale. For example, bounds 827
            // wide with margins of 25 at 125% give (827 - 50) / 1.25 = 621.
            PageWidth = (int)((pageSettings.Bounds.Width - 2 * marginX) / scale);
            PageHeight = (int)((pageSettings.Bounds.Height - 2 * marginY) / scale);

            // At 100 dpi one bitmap pixel is a hundredth of an inch, the same unit the printer
            // graphics use under GraphicsUnit.Display.
            Bitmap bitmap = new Bitmap(1, 1);
            bitmap.SetResolution(100, 100);
            measure = Graphics.FromImage(bitmap);
            measure.PageUnit = GraphicsUnit.Pixel;
        }

        /// <summary>
        /// The named printer, or the default one when no name is given.
        /// </summary>
        internal static PrinterSettings FindPrinter(string printerName)
        {
            // An empty or null name keeps the default printer. A name that is not installed, or no
            // valid default printer, throws.
            bool installed = false;
            foreach (string name in PrinterSettings.InstalledPrinters)
                installed |= name == printerName;
            PrinterSettings printerSettings = new PrinterSettings();
            if (!string.IsNullOrEmpty(printerName) && installed)
                printerSettings.PrinterName = printerName;
            if ((!string.IsNullOrEmpty(printerName) && !installed) || !printerSettings.IsValid)
                throw new ApplicationException("Printer not found: " + printerName);
            return printerSettings;
        }

        internal override float TextWidth(Font font, string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : measure.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic).Width;
        }

        internal override float LineHeight(Font font)
        {
            // This matches the 100 dpi measuring bitmap, so line heights are in the same units as
            // text widths.
            return font.GetHeight(100);
        }

        internal override void DrawText(Font font, string text, float x, float y, float clipWidth)
        {
            // Clipping is set only when the text overflows. ResetClip afterwards keeps the clip
            // from carrying over to later drawing.
            bool clip = TextWidth(font, text) > clipWidth;
            if (clip)
                graphics.SetClip(new RectangleF(x, y, Math.Max(0, clipWidth), LineHeight(font)));
            graphics.DrawString(text, font, Brushes.Black, x, y, StringFormat.GenericTypographic);
            if (clip)
                graphics.ResetClip();
        }

        internal override void DrawLine(float x1, float y1, float x2, float y2)
        {
            graphics.DrawLine(Pens.Black, x1, y1, x2, y2);
        }

        internal override void FillRectangle(Color colour, float x, float y, float width, float height)
        {
            using (SolidBrush brush = new SolidBrush(colour))
                graphics.FillRectangle(brush, x, y, width, height);
        }

        internal override void DrawImage(Image image, float x, float y, float width, float height)
        {
            graphics.DrawImage(image, x, y, width, height);
        }

        internal override void Output(PrintJobBase job, PrintJobBase.Item[][][] pages)
        {
            // With no pages, nothing is sent to the printer at all.
            if (pages.Length == 0)
                return;
            using (PrintDocument document = new PrintDocument())
            {
                document.PrinterSettings = printerSettings;
                document.DefaultPageSettings = pageSettings;
                document.DocumentName = jobName ?? string.Empty;
                // The standard controller prints without the progress dialog the default
                // controller shows.
                document.PrintController = new StandardPrintController();
                int pageNo = 0;
                document.PrintPage += delegate (object sender, PrintPageEventArgs e)
                {
                    graphics = e.Graphics;
                    graphics.PageUnit = GraphicsUnit.Display;
                    // Translating before scaling keeps the margin offset unscaled.
                    graphics.TranslateTransform(offsetX, offsetY);
                    graphics.ScaleTransform(scale, scale);
                    job.DrawPage(pages[pageNo++]);
                    // pageNo is shared across PrintPage calls, so each call draws the next page.
                    e.HasMorePages = pageNo < pages.Length;
                };
                document.Print();
            }
        }
    }
}
