/*
 * Hands out hire cards one entry at a time for the current combined event. When the port opens,
 * every entry is sorted by the chosen order, and each entry's competitor targets are queued.
 * NextAssign then takes the head of the queue as the assignment in progress and shows the rest in
 * the grid. Each further NextAssign call moves along the queue; once it is empty, the ports close
 * and a finished message is shown. Drilling down on a grid row lets the user skip forward to that
 * row.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class AllocateHireCardsView : RegistrationPunchAllocateViewBase
	{
		private Grid<CompetitorAssignTo> queue;
		private DropDownList<Entry.SortOrder> sortOrder;

		/// <summary>
		/// Holds the assignments still waiting. The one in progress has already been dequeued, so
		/// it is never in here or in the grid.
		/// </summary>
		private Queue<CompetitorAssignTo> entriesToAllocate = new Queue<CompetitorAssignTo>();

		public AllocateHireCardsView (SiTiming application, View parentView) : base (application, parentView, false, "Stop allocating hire cards?") {}

		protected override void DelayedBuild ()
		{
			base.DelayedBuild ();
			CreateAssignInProgressControls();
			queue = new Grid<CompetitorAssignTo>(this, 1);
			queue.setColumnWidths (new int[] {800});
			queue.DrillDownDelegate = JumpQueue;
		}

		protected override bool? WriteSafetyDataForceValue { get { return false; } }

		protected override SerialPortConnectionControl[] CreateExtraTopConnectionControls ()
		{
			sortOrder = new DropDownList<Entry.SortOrder>(this);
			sortOrder.Label = "Sort by";
			return new SerialPortConnectionControl[] 
			{
				new SerialPortConnectionControl (sortOrder, SerialPortConnectionControlEnabledType.AlwaysEnabled)
			};
		}

		protected override SerialPortConnectionControl[] CreateExtraCheckboxes ()
		{
			return new SerialPortConnectionControl[] {};
		}

		protected override string[] ExtraConnectionLegends
		{
			get
			{
				return new string[] {};
			}
		}

		protected override string ViewNameWithoutSiacRadioTest {
			get {
				return "Allocate Hire Cards";
			}
		}

		protected override void OpenViewShowData ()
		{
			base.OpenViewShowData ();
			var sortOrders = new List<Entry.SortOrder>();
			// Bib number is offered only when the event says bib numbers apply. Queue time is
			// always added, so the list is never empty.
			if (DataTableCacheGet.Event.BibNumberApplies (false))
			{
				sortOrders.Add (Entry.SortOrder.BibNumber);
			}
			sortOrders.Add (Entry.SortOrder.QueueTime);
			sortOrder.SetDataDirect (sortOrders.ToArray ());
			entriesToAllocate.Clear ();
		}

		protected override void PortOpened (ConfigBase[] masterConfigs)
		{
			base.PortOpened (masterConfigs);
			var evt = DataTableCacheGet.Event;
			// The queue is rebuilt from scratch on each port open, so nothing is left over from an
			// earlier run.
			entriesToAllocate.Clear ();
			var allEntriesOnCombinedEvent = Entry.GetAllEntriesOnCombinedEvent (evt.CombinedEvent);
			// Sorting happens before enqueueing, so the allocation order follows the sort order
			// that is selected when the port opens.
			System.Array.Sort (allEntriesOnCombinedEvent, new Entry.EntrySorter(evt.CombinedEvent, sortOrder.Value));
			foreach (var entry in allEntriesOnCombinedEvent)
			{
				foreach (var competitorAssignTo in CompetitorsAvailableToAddTo (entry).CompetitorAssignTo)
				{
					entriesToAllocate.Enqueue (competitorAssignTo);
				}
			}
			NextAssign ();
		}

		protected override bool AllocateAllCardsPossibleAtOnce { get { return true; } }
		protected override bool OnlyWantUnassignedCompetitors { get { return true; } }
		protected override bool BlockOnFutureEvents { get { return true; } }
		protected override bool OfferReplaceCards { get { return false; } }
		protected override bool ReassignExistingCardUses { get { return false; } }

		protected override bool CompetitorMeetsSearchCriteria (Competitor competitor)
		{
			return true;
		}
		
		protected override void NextAssign()
		{
			if (entriesToAllocate.Count > 0)
			{
				SetAssignInProgress (entriesToAllocate.Dequeue());
				var rows = new List<Grid<CompetitorAssignTo>.GridRow>();
				// The grid lists only the entries after the one just taken.
				foreach (var hireCard in entriesToAllocate)
				{
					rows.Add (new Grid<CompetitorAssignTo>.GridRow (hireCard, new GridCell (hireCard.EntryDetailsForDisplay, statusColour: hireCard.BibColour)));
				}
				queue.SetData (rows.ToArray());
			}
			else
			{
				// An empty queue ends the session and resets the progress display and the grid.
				ClosePorts ();
				SetAssignInProgress (null);
				queue.Clear ();
				Application.ShowMessage ("Finished allocating hire cards.");
			}
		}

		private void JumpQueue (CompetitorAssignTo jumpTo)
		{
			Application.ShowQuestion ("Jump forward to this entry discarding all entries in the queue ahead?", delegate
			{
				// Drops the head until jumpTo is at the front. For example, with A, B, C queued
				// and C chosen, A and B are dropped and NextAssign takes C. If jumpTo is no longer
				// queued, the whole queue empties and NextAssign finishes.
				while (entriesToAllocate.Count > 0 && !entriesToAllocate.Peek().Equals (jumpTo))
				{
					entriesToAllocate.Dequeue();
				}
				NextAssign ();
			}, null);
		}
	}
}
