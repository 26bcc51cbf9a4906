/*
 * Steps through entries in ascending bib-number order and opens each one in turn for editing.
 * Search takes a starting number and looks for the entry with that number in the current event. If
 * exactly one entry matches, it is placed in the cache and the child edit view opens. Each return
 * from the child view adds one to the number and looks again. The chain stops when no entry or
 * several entries match, or when the child view calls Abort. The view is offered only when the
 * combined event uses bib numbers.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;

namespace GaldaVio.SiTiming
{
	public class ModifyEntrySequenceView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISearchView,
		EntryViewBase<DataTableCacheGetEntryEvent>.IAborter
	{
		/// <summary>
		/// Next bib number to look up; int.MinValue is the stop marker checked on return from the
		/// child view.
		/// </summary>
		private int nextBibNumberNumeric;
		private ModifyEntryWithAbortView modifyView;
		private TextBoxInteger bibNumberNumeric;

		public ModifyEntrySequenceView(SiTiming application, View parentView)
			: base(application, parentView)
		{
			// Passes this view as the aborter, so the child view's abort action calls Abort here.
			modifyView = new ModifyEntryWithAbortView(application, this, this);
		}

		protected override void DelayedBuild()
		{
			bibNumberNumeric = new TextBoxInteger(this);

			Button buttonSearch = new Button(this);
			buttonSearch.SetAction(WinAction.Search);
		}

		public override string GetName()
		{
			return "Modify Entry Sequence";
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();
			if (!DataTableCacheGet.Event.CombinedEvent.BibNumberApplies(false))
			{
				canShow = false;
			}
			return canShow;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			bibNumberNumeric.Label = EntryEvent.BibNumberTypeLabel(DataTableCacheGet.Event, false);
		}

		protected override void OpenViewFromChildShowData()
		{
			base.OpenViewFromChildShowData();
			// After Abort the number is int.MinValue, so returning from the child view does not
			// move to the next entry.
			if (nextBibNumberNumeric != Int32.MinValue)
			{
				nextBibNumberNumeric++;
				ProcessNext(false);
			}
		}

		public void Search()
		{
			if (ValidateView())
			{
				nextBibNumberNumeric = bibNumberNumeric.Value.Value;
				ProcessNext(true);
			}
		}

		private void ProcessNext(bool isFirst)
		{
			Event eventToUse = DataTableCacheGet.Event;
			// The number is searched as text; for example 41 becomes "41", and the next pass looks
			// for "42".
			EntryEvent[] entries = EntryEvent.FindByBibNumber(eventToUse, nextBibNumberNumeric.ToString());
			if (entries.Length == 1)
			{
				DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(this, entries[0]);
				Application.OpenView(modifyView);
			}
			else if (entries.Length == 0)
			{
				// isFirst chooses the wording. A missing starting number is an error, while a
				// missing later number is the normal end of the sequence and resets the view.
				if (isFirst)
				{
					Application.ShowError("Cannot find entry with that " + EntryEvent.BibNumberTypeLabel(eventToUse, false) + ".");
				}
				else
				{
					Application.ShowMessage("No more entries with this sequence of " + EntryEvent.BibNumberTypeLabel(eventToUse, false) + ".");
					ClearView();
				}
			}
			else
			{
				if (isFirst)
				{
					Application.ShowError("Multiple entries with that " + EntryEvent.BibNumberTypeLabel(eventToUse, false) + ".");
				}
				else
				{
					Application.ShowError("Multiple entries with the next " + EntryEvent.BibNumberTypeLabel(eventToUse, false) + " in the sequence.");
					ClearView();
				}
			}
		}

		public void Abort()
		{
			// The stop marker is set before the view closes, so any return to this view does not
			// advance the sequence.
			nextBibNumberNumeric = int.MinValue;
			ClearView();
			Application.CloseView();
		}

		public string AbortLabel
		{
			get { return "Stop Modifying Entries"; }
		}
	}
}
