/*
 * Lets the user move entries between allocated start slots on a course by cutting and pasting.
 * Drilling down on a slot that holds an entry cuts it: the entry is taken off the slot and
 * remembered in a CutTime. Drilling down on an empty slot then pastes the entry there, after a
 * confirmation if the start-time rules report errors. Cancel, a course change or reopening the
 * view clears the pending cut, and Cancel and a course change also put the entry back. Saving is
 * refused while a cut is pending. Otherwise the allocator's start times are written in one
 * transaction.
 */
using System;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;
using System.Drawing;

namespace GaldaVio.SiTiming
{
	public class AdjustStartTimesView
		: ViewStartTimesValidatedViewBase, ISaveView
	{
		//A little "cache"
		private CutTime cutTime;

		//Controls
		private TextBoxText cutTimeLabel;
		/// <summary>
		/// Enabled only while a cut is pending, so the entry can be returned to its original slot.
		/// </summary>
		private Button cancel;

		private static readonly Color CutHighlightColour = System.Drawing.Color.Bisque;

		public AdjustStartTimesView(SiTiming application, View parentView)
			: base(application, parentView)
		{ }

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			cutTimeLabel = new TextBoxText(extraControlsPanel);
			cutTimeLabel.Label = "Entry Pending Move";
			cutTimeLabel.Enabled = false;
			cutTimeLabel.Required = false;

			cancel = new Button(extraControlsPanel);
			cancel.Text = "Cancel";
			cancel.ClickDelegate = Cancel;
			
			startTimes.DrillDownDelegate = CutOrPaste;
		}

		public override string GetName()
		{
			return "Adjust Start Times";
		}

		protected override StartTimeAllocatorHelper.Mode AllocatorMode
		{ get { return StartTimeAllocatorHelper.Mode.Adjust; } }

		/// <summary>
		/// Two columns, so the time and entry share the first column and the rules take the second.
		/// </summary>
		protected override int ColumnCount
		{ get { return 2; } }

		protected override string EntryLegend(EntryEvent entryEvent)
		{
			// Adds the allocator's unit legend to the full entry details, so the user can see what
			// is being moved.
			return entryEvent.FormatForStartMatrix(StartMatrixDetailLevel.FullDetails) + " :: " + allocator.UnitLegend(entryEvent);
		}

		protected override void OpenViewShowData()
		{
			// Any pending cut is dropped before the base rebuilds the allocator, because the
			// stored slot belongs to the previous allocator.
			cutTime = null;
			base.OpenViewShowData();
		}

		protected override void ChangeCourse()
		{
			// Puts any cut entry back in its slot before the grid is rebuilt for the new course.
			DoCancel();
			base.ChangeCourse();
		}

		protected override void RefreshGrid()
		{
			//Extras
			cutTimeLabel.Value = null;
			cancel.Enabled = false;
			if (cutTime != null)
			{
				cutTimeLabel.Value = cutTime.ToString();
				cancel.Enabled = true;
			}
			// The drill-down icon shows what the next click does: copy (cut) when no cut is
			// pending, write (paste) when one is.
			startTimes.DrillDownImage = cutTime == null ? "Copy.gif" : "Write.gif";
		
			base.RefreshGrid();
		}

		protected override Color? RowColour(StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime)
		{
			// Highlights the slot the pending cut came from, instead of the normal alternating
			// colour.
			if (cutTime != null && cutTime.StartTime == startTime)
				return CutHighlightColour;

			return base.RowColour(startTime);
		}

		private void CutOrPaste(StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime)
		{
			if (cutTime == null)
			{
				//Do the cut if there's an entry here
				if (startTime.ConfirmedEntry != null)
				{
					cutTime = new CutTime(this, startTime);
					startTime.ConfirmedEntry = null;
					RefreshGrid();
				}
			}
			else
			{
				//Do the paste if there's not an entry here
				if (startTime.ConfirmedEntry == null)
				{
					//See if it's valid
					string[] errors = startTime.CheckStartTimeRules(cutTime.Entry);
					if (errors.Length == 0)
						DoPaste(startTime);
					else
						Application.ShowQuestion("This would produce the following errors. Continue?\r\n\r\n" + string.Join("\r\n", errors), delegate { DoPaste(startTime); });
				}
			}
		}

		private void DoPaste(StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime)
		{
			startTime.ConfirmedEntry = cutTime.Entry;
			// After the paste, the allocator is asked to make sure the current course still has an
			// available punching start.
			allocator.MakeSureOneAvailablePunchingStart(course.Value);
			cutTime = null;
			RefreshGrid();
		}

		private void Cancel()
		{
			DoCancel();
			RefreshGrid();
		}

		private void DoCancel()
		{
			if (cutTime != null)
			{
				cutTime.StartTime.ConfirmedEntry = cutTime.Entry;
				cutTime = null;
			}
		}

		protected override bool ExtraValidation()
		{
			bool isValid = base.ExtraValidation();

			if (cutTime != null)
			{
				// A pending cut leaves its entry unassigned, so saving now would lose it; the
				// error is shown on the cut label.
				cutTimeLabel.ValidationError = "You cannot save while there is a Entry \"cut\" in here.";
				isValid = false;
			}

			return isValid;
		}

		/// <summary>
		/// Remembers the slot an entry was cut from and the entry itself, so the entry can be
		/// pasted elsewhere or restored by Cancel.
		/// </summary>
		private class CutTime
		{
			private AdjustStartTimesView view;
			private StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime;
			private EntryEvent entry;

			public CutTime(AdjustStartTimesView view, StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase startTime)
			{
				this.view = view;
				this.startTime = startTime;
				// The entry is captured here, before CutOrPaste clears the slot.
				entry = startTime.ConfirmedEntry;
			}

			public StartTimeAllocatorHelper.StartTimeAllocatorStartTimeBase StartTime
			{ get { return startTime; } }

			public EntryEvent Entry
			{ get { return entry; } }

			public override string ToString()
			{
				return view.EntryLegend(entry);
			}
		}

		public void Save()
		{
			// The failure handler only records the exception, and it is rethrown after
			// RunTransaction returns, so callers see the error and the success message is skipped.
			Exception e = null;
			Application.Database.RunTransaction(delegate(DataTransaction transaction)
			{
				allocator.SaveStartTimes(transaction, true);
			},
			delegate() { RefreshAllocator(); RefreshGrid(); },
			delegate(Exception ex) { e = ex; });

			if (e != null)
				throw e;

			Application.ShowMessage("Start times saved.");
		}
	}
}
