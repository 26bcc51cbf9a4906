/*
 * Writes one PDF per entry of the combined event into a chosen folder, naming each file after the
 * entry's bib number. For each entry, PrintSheets collects its entry-events across the events from
 * PreviousEvents, which includes the current event, and adds pages only for those that pass
 * CanPrintTRS.
 */
using PdfSharp.Pdf;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class PdfAllTeamResultSheetsTeamsView : PdfAllTeamResultSheetsViewBase
    {
        private TextBoxBrowseDirectory folder;

        public PdfAllTeamResultSheetsTeamsView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            this.folder = new TextBoxBrowseDirectory(this);
            this.folder.Label = "Folder";
            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "PDF All Team Sheets Teams";
        }

        protected override void PrintSheets()
        {
            Entry[] allEntriesOnCombinedEvent = Entry.GetAllEntriesOnCombinedEvent(this.DataTableCacheGet.Event.CombinedEvent);
            System.Array.Sort<Entry>(allEntriesOnCombinedEvent, new Entry.EntrySorter(this.DataTableCacheGet.Event.CombinedEvent, new Entry.SortOrder[1]));
            foreach (Entry entry in allEntriesOnCombinedEvent)
            {
                // A new document is created for each entry, so each team's sheets from all events
                // end up in a file of their own.
                PdfDocument pdf = new PdfDocument();
                foreach (Event thisEvent in this.DataTableCacheGet.Event.CombinedEvent.PreviousEvents(this.DataTableCacheGet.Event, true))
                {
                    foreach (EntryEvent entry1 in EntryEvent.GetForEntryMaster(entry, thisEvent))
                    {
                        if (this.CanPrintTRS(entry1))
                            this.AddEntryToPDF(pdf, entry1);
                    }
                }
                // An entry with no printable sheets produces no file, rather than a blank one.
                if (pdf.PageCount > 0)
                {
                    // The path is the folder, a separator, the name made from the bib number, and
                    // ".pdf". For example, folder C:\out and a name of "12" give C:\out\12.pdf.
                    string filename = this.folder.Value + System.IO.Path.DirectorySeparatorChar + CommonFunctions.MakeFilenameNoExtension(entry.BibNumberForDisplay(true).Number, false) + ".pdf";
                    pdf.Save(filename);
                }
            }
        }
    }
}
