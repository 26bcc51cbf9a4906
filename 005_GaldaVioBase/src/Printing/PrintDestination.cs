using System;
using System.Drawing;

namespace GaldaVio.Base
{
    /// <summary>
    /// Where a print job's pages go, and how text is measured there. Units are hundredths of an
    /// inch at the job's font scale.
    /// </summary>
    internal abstract class PrintDestination
    {
        internal int PageWidth { get; set; }
        internal int PageHeight { get; set; }

        internal virtual float Padding { get { return 3; } }
        internal virtual float VerticalPadding { get { return 1; } }
        internal virtual bool TextOnly { get { return false; } }

        /// <summary>
        /// Paper off a roll: one endless page, with no page numbers.
        /// </summary>
        internal virtual bool Continuous { get { return false; } }

        internal virtual float GapHeight(Font gridFont)
        {
            return LineHeight(gridFont) / 2;
        }

        internal abstract float TextWidth(Font font, string text);
        internal abstract float LineHeight(Font font);

        /// <summary>
        /// One line of text, its top left at (x, y); anything beyond clipWidth is cut off.
        /// </summary>
        internal abstract void DrawText(Font font, string text, float x, float y, float clipWidth);
        internal abstract void DrawLine(float x1, float y1, float x2, float y2);
        internal abstract void FillRectangle(Color colour, float x, float y, float width, float height);
        internal abstract void DrawImage(Image image, float x, float y, float width, float height);

        /// <summary>
        /// Draws every page (through job.DrawPage) and hands the result on.
        /// </summary>
        internal abstract void Output(PrintJobBase job, PrintJobBase.Item[][][] pages);

        internal static PrintDestination Create(Application application, PrintJobParameters parameters)
        {
            if (parameters.PdfStream != null)
                return new PdfDestination(application, parameters, 100, parameters.PdfStream, null);
            ConnectionString printer = parameters.Printer;
            if (printer == null)
                throw new ApplicationException("No printer has been selected.");
            double percentage = PrinterConnectionStringConstants.GetPercentageFontSize(printer) * parameters.PercentageFontSize / 100;
            PrintType printType = PrinterConnectionStringConstants.GetPrintType(printer);
            string destination = PrinterConnectionStringConstants.GetDestination(printer, printType);
            switch (printType)
            {
                case PrintType.PDF:
                    return new PdfDestination(application, parameters, percentage, null, destination);
                case PrintType.Serial:
                    return new TextDestination(parameters, destination, true, PrinterConnectionStringConstants.GetDripFeed(printer));
                case PrintType.WindowsDirect:
                    return new TextDestination(parameters, destination, false, false);
                default:
                    return new GdiDestination(parameters, destination, percentage);
            }
        }
    }
}
