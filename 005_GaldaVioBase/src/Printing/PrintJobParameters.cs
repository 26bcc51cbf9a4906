using System.IO;

namespace GaldaVio.Base
{
    /// <summary>
    /// What a print job needs to know about its output: the printer connection string (or a
    /// stream to write a PDF into), the job name, orientation, copies and the font scale.
    /// </summary>
    public class PrintJobParameters
    {
        public PrintJobParameters(ConnectionString printer, string jobName, PrintOrientation printOrientation, int copies = 1, int percentageFontSize = 100, bool requiresColor = false)
        {
            Printer = printer;
            JobName = jobName;
            PrintOrientation = printOrientation;
            Copies = copies;
            PercentageFontSize = percentageFontSize;
            RequiresColor = requiresColor;
        }

        /// <summary>
        /// The job writes one PDF document into pdfStream and leaves the stream open.
        /// </summary>
        public static PrintJobParameters CreateForPdfStream(Application application, Stream pdfStream, bool landscape, int percentageFontSize = 100)
        {
            PrintJobParameters parameters = new PrintJobParameters(null, application.Name, landscape ? PrintOrientation.Landscape : PrintOrientation.Portrait, 1, percentageFontSize);
            parameters.PdfStream = pdfStream;
            return parameters;
        }

        public ConnectionString Printer { get; private set; }
        public string JobName { get; private set; }
        public PrintOrientation PrintOrientation { get; private set; }
        public int Copies { get; private set; }
        public int PercentageFontSize { get; private set; }
        public bool RequiresColor { get; private set; }
        public Stream PdfStream { get; private set; }
    }
}
