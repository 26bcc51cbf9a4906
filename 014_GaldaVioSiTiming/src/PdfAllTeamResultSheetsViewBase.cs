/*
 * Provides the PDF variants of the team-sheet views with a shared PDF path. WriteFile starts the
 * background run of the subclass's PrintSheets. AddEntryToPDF renders one team result sheet as PDF
 * into a memory stream, reopens it, and copies its pages into the target document.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.IO;

namespace GaldaVio.SiTiming
{
    public abstract class PdfAllTeamResultSheetsViewBase : PrintAllTeamResultSheetsViewBase, IWriteFileView
    {
        public PdfAllTeamResultSheetsViewBase(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        public void WriteFile()
        {
            StartPrintSheets();
        }

        protected void AddEntryToPDF(PdfDocument pdf, EntryEvent entry)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                CalculatedResult.PrintTeamResultSheet(Application, PrintJobParameters.CreateForPdfStream(Application, memoryStream, false, 100), entry);

                // Import mode is what PdfSharp requires for pages to be added to another document.
                // The stream is disposed only after the pages have been copied.
                PdfDocument pdfIn = PdfReader.Open(memoryStream, PdfDocumentOpenMode.Import);
                foreach (PdfPage page in pdfIn.Pages)
                    pdf.AddPage(page);
            }
        }
    }
}
