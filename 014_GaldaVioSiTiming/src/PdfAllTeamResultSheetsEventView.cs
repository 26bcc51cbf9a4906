/*
 * Writes team result sheets for every eligible entry of the current event, in name order, into one
 * PDF at the filename the user picks. The button carries the WriteFile action, and the base
 * WriteFile runs PrintSheets in the background. Each entry that passes CanPrintTRS adds its pages
 * to the shared document.
 */
using PdfSharp.Pdf;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class PdfAllTeamResultSheetsEventView : PdfAllTeamResultSheetsViewBase
    {
        private TextBoxBrowseFile file;

        public PdfAllTeamResultSheetsEventView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            this.file = new TextBoxBrowseFile(this, false);
            this.file.Label = "Filename";
            this.file.SetFileExtension(new string[1] { ".pdf" });
            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "PDF All Team Sheets Event";
        }

        protected override void PrintSheets()
        {
            PdfDocument pdf = new PdfDocument();
            foreach (EntryEvent entry in this.GetEntriesThisEvent())
            {
                if (this.CanPrintTRS(entry))
                    this.AddEntryToPDF(pdf, entry);
            }
            // When no entry qualifies, one blank page is added so the document that is saved still
            // has a page.
            if (pdf.PageCount == 0)
                pdf.AddPage();
            pdf.Save(this.file.Value);
        }
    }

}
