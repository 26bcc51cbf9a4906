/*
 * Lists other entries in the current entry's combined event whose entry name and competitor names
 * match the current entry exactly, and lets the user merge one of them into the current entry.
 * Drilling down on a grid row calls Combine. Combine checks competitor counts and per-event course
 * limits, then works out where each of the other entry's entry events will go in order. After the
 * user confirms, one transaction moves those entry events, then deletes the other entry's
 * competitors and finally the other entry. The nested Columns class sets out fixed columns plus
 * one repeating column per entry event key. The title, hide, width and value helpers all branch on
 * the same column numbers.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public partial class CombineEntriesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEventAndEntry>
	{

		/// <summary>
		/// Passed to the constructor; when false, CanShowView also needs a single entry event for
		/// this view.
		/// </summary>
		private bool isCombinedEventView;

		private TextBoxStatus thisBibNumber;
		private TextBoxText name;
		private Grid<Entry> otherEntries;

		public CombineEntriesView(SiTiming application, View parentView, bool isCombinedEventView) : base(application, parentView, false)
		{
			this.isCombinedEventView = isCombinedEventView;
		}

		protected override void DelayedBuild()
		{
			thisBibNumber = new TextBoxStatus(this);
			name = new TextBoxText(this);
			name.Label = "Name";
			name.Enabled = false;
			otherEntries = new Grid<Entry>(this, 1);
			otherEntries.DrillDownImage = "Reorder.gif";
			otherEntries.DrillDownDelegate = Combine;
		}

		public override string GetName()
		{
			return "Combine Entries";
		}

		/// <summary>
		/// Hides the view for relay events, when this is not a combined event view and no single
		/// entry event is found, and when the combined event has exactly one entry event key, which
		/// leaves nothing to merge across.
		/// </summary>
		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();
			Entry entry = DataTableCacheGet.Entry;
			if (entry.CombinedEvent.IsRelay) {
				canShow = false;
			}
			if (!isCombinedEventView && Application.GetEntryEventSingle<DataTableCacheGetEventAndEntry>(this) == null) {
				canShow = false;
			}
			if (EntryEventKey.GetKeys(entry.CombinedEvent.Events).Length == 1) {
				canShow = false;
			}
			return canShow;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			Entry entry = DataTableCacheGet.Entry;
			// Uses the same entry event keys that CanShowView counted, so the grid gets one
			// repeating column per key after the fixed columns.
			Columns columns = new Columns(EntryEventKey.GetKeys(entry.CombinedEvent.Events));
			// The grid is resized before titles, hides and widths are set, because those arrays
			// are all sized by columns.NumberColumns.
			otherEntries.Redimension(columns.NumberColumns);
			string[] titles = new string[columns.NumberColumns];
			bool[] hides = new bool[columns.NumberColumns];
			int[] widths = new int[columns.NumberColumns];
			for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++) {
				titles[columnNo] = ColumnTitle(columns, columnNo);
				// Bib, club, country and category columns are hidden when the combined event does
				// not use them, so their empty titles are not shown.
				hides[columnNo] = !ColumnApplies(columns, columnNo);
				widths[columnNo] = ColumnWidth(columns, columnNo);
			}
			otherEntries.Titles = titles;
			otherEntries.SetColumnHides(hides);
			otherEntries.setColumnWidths(widths);
			thisBibNumber.Visible = entry.CombinedEvent.BibNumberApplies(false);
			thisBibNumber.Label = Entry.BibNumberTypeLabel(entry.CombinedEvent, false);
			Application.TextBoxStatusDisplayBibNumber(thisBibNumber, entry.BibNumberForDisplay(false));
			name.Value = entry.NameForDisplay;
			List<Grid<Entry>.GridRow> rows = new List<Grid<Entry>.GridRow>();
			// The search can return the current entry, so the reference check below drops it from
			// the candidate list.
			foreach (Entry otherEntry in EntriesImportHelper.FindEntriesByNameExact(entry.CombinedEvent, entry.EntryName, Array.ConvertAll(entry.Competitors, competitor => competitor.ForenameSurname))) {
				if (otherEntry != entry) {
					GridCell[] cells = new GridCell[otherEntries.getColumnCount()];
					for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++) {
						cells[columnNo] = ColumnValue(otherEntry, columns, columnNo);
					}
					rows.Add(new Grid<Entry>.GridRow(otherEntry, cells));
				}
			}
			otherEntries.SetData(rows.ToArray());
		}

		/// <summary>
		/// Club and category titles come from the event's configured types and fall back to empty
		/// when no type is set; ColumnApplies hides those same columns in that case.
		/// </summary>
		private string ColumnTitle(Columns columns, int columnNo)
		{
			if (columns.IsEntryEventColumn(columnNo)) {
				return columns.GetEntryEventKey(columnNo).Title;
			}
			if (columnNo == columns.Name.Number) {
				return "Name";
			}
			if (columnNo == columns.BibNumber.Number) {
				return Entry.BibNumberTypeLabel(DataTableCacheGet.Entry.CombinedEvent, false);
			}
			if (columnNo == columns.Club.Number) {
				if (DataTableCacheGet.Entry.CombinedEvent.ClubType != null) {
					return DataTableCacheGet.Entry.CombinedEvent.ClubType.Label;
				}
				return string.Empty;
			}
			if (columnNo == columns.Country.Number) {
				return "Country";
			}
			if (columnNo == columns.Category.Number) {
				if (DataTableCacheGet.Entry.CombinedEvent.CategoryType != null) {
					return DataTableCacheGet.Entry.CombinedEvent.CategoryType.Label;
				}
				return string.Empty;
			}
			return string.Empty;
		}

		private bool ColumnApplies(Columns columns, int columnNo)
		{
			if (columns.IsEntryEventColumn(columnNo)) {
				return true;
			}
			if (columnNo == columns.Name.Number) {
				return true;
			}
			if (columnNo == columns.BibNumber.Number) {
				return DataTableCacheGet.Entry.CombinedEvent.BibNumberApplies(false);
			}
			if (columnNo == columns.Club.Number) {
				return DataTableCacheGet.Entry.CombinedEvent.ClubType != null;
			}
			if (columnNo == columns.Country.Number) {
				return DataTableCacheGet.Entry.CombinedEvent.UseCountry;
			}
			// Category is the last fixed column, so any column number not matched above ends up
			// here and is shown only when it is the category column and a category type exists.
			return columnNo == columns.Category.Number && DataTableCacheGet.Entry.CombinedEvent.CategoryType != null;
		}

		private int ColumnWidth(Columns columns, int columnNo)
		{
			if (columns.IsEntryEventColumn(columnNo)) {
				return 80;
			}
			if (columnNo == columns.Name.Number) {
				return 170;
			}
			if (columnNo == columns.BibNumber.Number) {
				return 80;
			}
			if (columnNo == columns.Club.Number) {
				return 80;
			}
			if (columnNo == columns.Country.Number) {
				return 50;
			}
			if (columnNo == columns.Category.Number) {
				return 80;
			}
			// A column number that matches no known column gets zero width.
			return 0;
		}

		private GridCell ColumnValue(Entry otherEntry, Columns columns, int columnNo)
		{
			// For an entry event column the cell shows the other entry's course in that event, so
			// the user can see which events would merge, e.g. course "Blue" with a class that
			// prints its name "M21" gives "Blue/M21".
			if (columns.IsEntryEventColumn(columnNo)) {
				string text = string.Empty;
				EntryEvent entryEvent = EntryEvent.GetForEntryMaster(otherEntry, columns.GetEntryEventKey(columnNo));
				if (entryEvent != null) {
					// An entry event with no class yet is shown as "[Entry]"; no entry event at
					// all leaves the cell blank.
					if (entryEvent.Class == null) {
						text = "[Entry]";
					} else {
						text = entryEvent.Class.Course.Name;
						if (entryEvent.Class.ShouldPrintClassName) {
							text = text + "/" + entryEvent.Class.Name;
						}
					}
				}
				return new GridCell(text, null, null, null, null);
			}
			if (columnNo == columns.Name.Number) {
				return new GridCell(otherEntry.NameForDisplay, null, null, null, null);
			}
			if (columnNo == columns.BibNumber.Number) {
				return Application.GridCellDisplayBibNumber(otherEntry.BibNumberForDisplay(false), null, null);
			}
			if (columnNo == columns.Club.Number) {
				return new GridCell(otherEntry.Club, null, null, null, null);
			}
			if (columnNo == columns.Country.Number) {
				return new GridCell(otherEntry.Country, null, null, null, null);
			}
			if (columnNo == columns.Category.Number) {
				return new GridCell(otherEntry.Category, null, null, null, null);
			}
			return GridCell.Empty;
		}

		/// <summary>
		/// Called by the grid drill-down with the chosen row's entry; it checks everything before
		/// asking the user, and changes no data itself.
		/// </summary>
		private void Combine(Entry otherEntry)
		{
			Application.ClearMessages();
			Entry entry = DataTableCacheGet.Entry;
			// The competitor counts must match because all of the other entry's competitors are
			// deleted, not merged one by one.
			if (otherEntry.Competitors.Length != entry.Competitors.Length) {
				Application.ShowError("Other entry has a differing number of competitors.");
				return;
			}
			bool error = false;
			Dictionary<EntryEvent, int> otherEntryEventsToNewEntryOrder = new Dictionary<EntryEvent, int>();
			// Every event is checked even after a failure, so ShowError is called once for each
			// event that breaks its limit.
			foreach (Event evt in entry.CombinedEvent.Events) {
				EntryEvent[] otherEntryEvents = EntryEvent.GetForEntryMaster(otherEntry, evt);
				if (otherEntryEvents.Length > 0) {
					int existingCount = EntryEvent.GetForEntryMaster(entry, evt).Length;
					// Example: maximum 2, one existing course and one from the other entry gives
					// 2, which is allowed; with maximum 1 and one on each side, 2 > 1 gives the
					// "Both have an entry" message.
					if (otherEntryEvents.Length + existingCount > evt.MaximumCoursesPerEntryToUse) {
						if (evt.MaximumCoursesPerEntryToUse > 1) {
							Application.ShowError("Too many courses for " + evt.Name + ".");
						} else {
							Application.ShowError("Both have an entry for " + evt.Name + ".");
						}
						error = true;
					} else {
						for (int i = 0; i < otherEntryEvents.Length; i++) {
							// New order numbers follow on from the existing ones: existing 1 plus
							// indices 0 and 1 give orders 2 and 3. Because they are worked out
							// here, CombineEntries does not depend on the dictionary's key order.
							otherEntryEventsToNewEntryOrder.Add(otherEntryEvents[i], existingCount + i + 1);
						}
					}
				}
			}
			if (!error) {
				// The merge is deferred to the delegate passed to ShowQuestion; it captures the
				// entry, the other entry and the precomputed order map.
				Application.ShowQuestion("Combine these entries?", delegate {
					ConfirmCombine(entry, otherEntry, otherEntryEventsToNewEntryOrder);
				}, null);
			}
		}

		private void ConfirmCombine(Entry entry, Entry otherEntry, Dictionary<EntryEvent, int> otherEntryEventsToNewEntryOrder)
		{
			// All changes run inside the single transaction supplied by
			// RunTransactionShowErrorOrClose.
			RunTransactionShowErrorOrClose(transaction => CombineEntries(transaction, entry, otherEntry, otherEntryEventsToNewEntryOrder));
		}

		private void CombineEntries(DataTransaction transaction, Entry entry, Entry otherEntry, Dictionary<EntryEvent, int> otherEntryEventsToNewEntryOrder)
		{
			// Entry events are moved onto the kept entry before anything is deleted, then the
			// other entry's competitors are deleted, and the other entry itself last.
			foreach (EntryEvent entryEvent in otherEntryEventsToNewEntryOrder.Keys) {
				entryEvent.CombineIntoEntry(transaction, entry, otherEntryEventsToNewEntryOrder[entryEvent]);
			}
			foreach (Competitor competitor in otherEntry.Competitors) {
				competitor.Delete(transaction, false);
			}
			otherEntry.Delete(transaction, false);
		}

		/// <summary>
		/// Fixed columns are created in the order Name, BibNumber, Club, Country, Category,
		/// followed by the repeating entry event block with one slot per key.
		/// </summary>
		private class Columns : ColumnsBase
		{

			private EntryEventKey[] entryEventKeys;
			private RepeatingColumn entryEvents;

			public Columns(EntryEventKey[] entryEventKeys) : base(false)
			{
				this.entryEventKeys = entryEventKeys;
				Name = new Column(columns);
				BibNumber = new Column(columns);
				Club = new Column(columns);
				Country = new Column(columns);
				Category = new Column(columns);
				entryEvents = new RepeatingColumn(columns, entryEventKeys.Length);
			}

			public Column Name { get; private set; }
			public Column BibNumber { get; private set; }
			public Column Club { get; private set; }
			public Column Country { get; private set; }
			public Column Category { get; private set; }

			public bool IsEntryEventColumn(int columnNo)
			{
				return entryEvents.ContainsColumnNo(columnNo);
			}

			public EntryEventKey GetEntryEventKey(int columnNo)
			{
				// Turns a grid column number into an index within the repeating block, then into
				// the matching entry event key; only valid for columns where IsEntryEventColumn is
				// true.
				return entryEventKeys[entryEvents.GetRepeatPtrFromColumnNumber(columnNo)];
			}

		}

	}

}
