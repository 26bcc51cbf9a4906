/*
 * A base view for importing entries from a file into an event or into the events of a combined
 * event. DelayedBuild creates the controls. The view is hidden for relay events. OpenViewShowData
 * fills the mode list and the event checklist. ReadFile validates the view and then runs DoImport,
 * which calls the abstract ImportEvent once for each chosen event key. The report is then shown in
 * the log window.
 */
using System;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public abstract partial class ImportEntriesViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
	{
		/// <summary>
		/// Hidden when the event has a single event and a single course per entry; DoImport then
		/// treats the option as ticked.
		/// </summary>
		private CheckBox shouldUpdateEntryMasters;
		private DropDownList<EntriesImportMode> entriesImportMode;
		/// <summary>
		/// Lists the combined event's future events; it is hidden in the same single-event case as
		/// the checkbox above.
		/// </summary>
		private CheckBoxList<EntryEventKey> entryEventKeys;
		private LogWindowReportable logWindow;

		public ImportEntriesViewBase(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			shouldUpdateEntryMasters = new CheckBox(this);
			shouldUpdateEntryMasters.Text = "Update the Combined Event Entry Master details?";
			entriesImportMode = new DropDownList<EntriesImportMode>(this);
			entriesImportMode.Label = "Entries Import Mode";
			entryEventKeys = new CheckBoxList<EntryEventKey>(this, CheckBoxListStyle.SelectAllExpanded);
			entryEventKeys.Label = "Events to Import into";
			Button importButton = new Button(this);
			importButton.SetAction(WinAction.ReadFile);
			logWindow = new LogWindowReportable(this);
		}

		/// <summary>
		/// Hides the view for relay events, even when the base would allow it.
		/// </summary>
		protected override bool CanShowView()
		{
			bool result = base.CanShowView();
			if (DataTableCacheGet.Event.IsRelay)
			{
				result = false;
			}
			return result;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			Event e = DataTableCacheGet.Event;
			// Only the modes EntriesImportHelper.ValidModes allows for this event are offered.
			entriesImportMode.SetDataDirect(EntriesImportHelper.ValidModes(e));
			shouldUpdateEntryMasters.Value = true;
			shouldUpdateEntryMasters.Visible = !e.IsSingleEventAndSingleCoursePerEntry;
			entryEventKeys.SetDataDirect(GetKeys());
			entryEventKeys.Visible = !e.IsSingleEventAndSingleCoursePerEntry;
		}

		/// <summary>
		/// Builds keys from the combined event's future events; DoImport calls it again after a
		/// cache refresh, so the import works on current data rather than on the list shown when
		/// the view opened.
		/// </summary>
		private EntryEventKey[] GetKeys()
		{
			Event e = DataTableCacheGet.Event;
			return EntryEventKey.GetKeys(e.CombinedEvent.FutureEvents(e, true));
		}

		protected abstract ProcessingResultWithCount ImportEvent(EntryEventKey entryEventKey, EntriesImportModeExtended modeExtended);

		public void ReadFile()
		{
			if (ValidateView())
			{
				DoImport();
			}
		}

		private void DoImport()
		{
			ProcessingResult singleResult = null;
			MultipleProcessingResult multiResult = null;
			// Defaults to true so a hidden checkbox still means the masters are updated.
			bool updateEntryMasters = true;
			if (shouldUpdateEntryMasters.Visible)
			{
				updateEntryMasters = shouldUpdateEntryMasters.Value;
			}
            // The refresh must come before GetKeys so the keys reflect the database as it is at
            // import time.
            DataTableCacheRefresh();
			EntryEventKey[] keys = GetKeys();
			// With exactly one key, that key is imported whatever the checklist holds, because the
			// checklist may be hidden.
			if (keys.Length == 1)
			{
                singleResult = ImportEvent(keys[0], new EntriesImportModeExtended(entriesImportMode.Value, updateEntryMasters));
			}
			else
			{
				multiResult = new MultipleProcessingResult("Import Combined Event Entries");
				foreach (EntryEventKey key in keys)
				{
				    // Keys that are not ticked in the checklist are skipped.
				    if (Array.Exists(entryEventKeys.Value, findKey => findKey == key))
				    {
				        multiResult.AddResult(ImportEvent(key, new EntriesImportModeExtended(entriesImportMode.Value, updateEntryMasters)));
                        // Cleared after the first imported event, so the combined event's entry
                        // master details are updated at most once per run, by the first ticked
                        // event.
                        updateEntryMasters = false;
				    }
				}
			}
			// With zero keys the else branch still builds an empty multiple result, and that
			// result is what gets reported.
			if (multiResult != null)
			{
				logWindow.ShowReport(multiResult);
			}
			else if (singleResult != null)
			{
				logWindow.ShowReport(singleResult);
			}
		}
	}
}
