/*
 * Writes one PDF per entry of the current event's combined event, filled with that entry's sheets
 * from the events `PreviousEvents` returns, into a user-chosen folder. `DelayedBuild` creates the
 * folder box that `PrintSheets` later reads for the output path.
 */
using PdfSharp.Pdf;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using System;
using System.IO;

namespace GaldaVio.SiTiming
{
	public class PrintAllTeamResultSheetsTeamsView : PrintAllTeamResultSheetsViewBase
	{
		private TextBoxBrowseDirectory folder;

		public PrintAllTeamResultSheetsTeamsView(SiTiming application, View parentView)
		: base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			folder = new TextBoxBrowseDirectory(this);
			folder.Label = "Folder";
			GaldaVio.WinBase.Button export = new GaldaVio.WinBase.Button(this);
			// The button only triggers the secondary update action.
			export.SetAction(WinAction.UpdateSecondary);
		}

		public override string GetName()
		{
			return "Print All Team Sheets Teams";
		}

		protected override void PrintSheets()
		{
			Event e = DataTableCacheGet<Event>();

			Entry[] entries = Entry.GetAllEntriesOnCombinedEvent(e.CombinedEvent);
			Array.Sort(entries, new Entry.EntrySorter(e.CombinedEvent, new Entry.SortOrder[1]));

			foreach (Entry entry in entries)
			{
				PdfDocument document = new PdfDocument();
				foreach (Event childEvent in e.CombinedEvent.PreviousEvents(e, true))
					foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(entry, childEvent))
						AddEntryToPDF(document, entryEvent);
				// An entry with no sheets gets no file, because its empty document is never saved.
				if (document.PageCount > 0)
				{
					// The path is the folder value, a separator, then the display bib number made
					// filename-safe, plus ".pdf".
					string fileNameWithPath = $"{folder.Value}{Path.DirectorySeparatorChar}{CommonFunctions.MakeFilenameNoExtension(entry.BibNumberForDisplay(true).Number, false)}.pdf";
					document.Save(fileNameWithPath);
				}
			}
		}
	}
}
