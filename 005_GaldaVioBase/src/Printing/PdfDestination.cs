using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace GaldaVio.Base
{
    /// <summary>
    /// Draws a print job onto A4 PDF pages with PDFsharp, into the given stream (left open) or as
    /// a new file in a folder (the temporary folder when none is set), which is then opened when
    /// the application launches PDFs automatically.
    /// </summary>
    internal class PdfDestination : PrintDestination
    {
        /// <summary>
        /// The A4 size in points. The margin is 28.35 points, which is one centimetre.
        /// </summary>
        private const double A4WidthPoints = 595.28, A4HeightPoints = 841.89, MarginPoints = 28.35;

        private static readonly object fontLock = new object();

        private Application application;
        private PrintJobParameters parameters;
        private double scale;
        private Stream stream;
        private string folder;
        private double widthPoints, heightPoints;
        private XGraphics measure;
        private XGraphics graphics;
        private Dictionary<Font, XFont> fonts = new Dictionary<Font, XFont>();
        private Dictionary<Image, XImage> images = new Dictionary<Image, XImage>();

        internal PdfDestination(Application application, PrintJobParameters parameters, double percentage, Stream stream, string folder)
        {
            // The font resolver is global to PDFsharp. The lock stops two destinations from
            // installing it at the same time, and one set elsewhere is left as it is.
            lock (fontLock)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new PdfFontResolver();
            }
            this.application = application;
            this.parameters = parameters;
            this.scale = percentage / 100;
            this.stream = stream;
            this.folder = folder;
            bool landscape = parameters.PrintOrientation == PrintOrientation.Landscape;
            widthPoints = landscape ? A4HeightPoints : A4WidthPoints;
            heightPoints = landscape ? A4WidthPoints : A4HeightPoints;
            // One unit is 0.72 point (a hundredth of an inch) times the scale.
            PageWidth = (int)((widthPoints - 2 * MarginPoints) / (0.72 * scale));
            PageHeight = (int)((heightPoints - 2 * MarginPoints) / (0.72 * scale));
            measure = XGraphics.CreateMeasureContext(new XSize(widthPoints, heightPoints), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        private XFont GetFont(Font font)
        {
            XFont xFont;
            // Fonts are converted once per Font for this destination.
            if (!fonts.TryGetValue(font, out xFont))
            {
                // The size is divided by 0.72 so that, under the page's 0.72 scale, text comes out
                // at the font's point size. Measured unscaled in the point-based context, the
                // widths are then in units. For example, a 10 point font is made at 13.89.
                xFont = new XFont(font.FontFamily.Name, font.SizeInPoints / 0.72, (XFontStyleEx)(int)font.Style);
                fonts.Add(font, xFont);
            }
            return xFont;
        }

        internal override float TextWidth(Font font, string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : (float)measure.MeasureString(text, GetFont(font)).Width;
        }

        internal override float LineHeight(Font font)
        {
            return (float)GetFont(font).GetHeight();
        }

        internal override void DrawText(Font font, string text, float x, float y, float clipWidth)
        {
            if (string.IsNullOrEmpty(text))
                return;
            XFont xFont = GetFont(font);
            bool clip = TextWidth(font, text) > clipWidth;
            if (clip)
            {
                // IntersectClip can only narrow the clip, so Save and Restore are what remove it
                // again.
                graphics.Save();
                graphics.IntersectClip(new XRect(x, y, Math.Max(0, clipWidth), xFont.GetHeight()));
            }
            graphics.DrawString(text, xFont, XBrushes.Black, new XPoint(x, y), XStringFormats.TopLeft);
            if (clip)
                graphics.Restore();
        }

        internal override void DrawLine(float x1, float y1, float x2, float y2)
        {
            // The width is one unit, so the line ends up 0.72 × scale points wide on the page.
            graphics.DrawLine(new XPen(XColors.Black, 1), x1, y1, x2, y2);
        }

        internal override void FillRectangle(Color colour, float x, float y, float width, float height)
        {
            graphics.DrawRectangle(new XSolidBrush(XColor.FromArgb(colour.A, colour.R, colour.G, colour.B)), x, y, width, height);
        }

        internal override void DrawImage(Image image, float x, float y, float width, float height)
        {
            XImage xImage;
            if (!images.TryGetValue(image, out xImage))
            {
                // Each Image is converted to PNG only once per destination, then reused on later
                // pages.
                MemoryStream png = new MemoryStream();
                image.Save(png, ImageFormat.Png);
                png.Position = 0;
                xImage = XImage.FromStream(png);
                images.Add(image, xImage);
            }
            graphics.DrawImage(xImage, x, y, width, height);
        }

        internal override void Output(PrintJobBase job, PrintJobBase.Item[][][] pages)
        {
            PdfDocument document = new PdfDocument();
            document.Info.Title = parameters.JobName ?? string.Empty;
            if (application != null)
                document.Info.Creator = application.Name;
            // A PDF needs a page, so a job with nothing to print gives one blank page.
            for (int i = 0; i < Math.Max(1, pages.Length); i++)
            {
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(widthPoints);
                page.Height = XUnit.FromPoint(heightPoints);
                // A page is added before this break, so an empty job still gets its one blank
                // page.
                if (i >= pages.Length)
                    break;
                using (graphics = XGraphics.FromPdfPage(page))
                {
                    // Translating before scaling keeps the margin in points, whatever the scale.
                    graphics.TranslateTransform(MarginPoints, MarginPoints);
                    graphics.ScaleTransform(0.72 * scale);
                    job.DrawPage(pages[i]);
                }
                graphics = null;
            }

            if (stream != null)
            {
                // The false leaves the caller's stream open.
                document.Save(stream, false);
                return;
            }

            string directory = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
            string name = parameters.JobName ?? "Print";
            // Characters a file name cannot hold, such as a slash in the job name, become
            // underscores.
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            // The timestamp goes down to the second, so later prints of the same job do not
            // overwrite earlier files.
            string fileName = Path.Combine(directory, name + " " + DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".pdf");
            document.Save(fileName);
            if (application != null && application.AutoLaunchPDF)
            {
                try
                {
                    // Opens the file with whatever program is associated with PDFs. A failure is
                    // recorded on the job, not thrown, since the file has already been saved.
                    Process.Start(fileName);
                }
                catch (Exception e)
                {
                    job.AddError("Could not open " + fileName + ": " + e.Message);
                }
            }
        }
    }
}
