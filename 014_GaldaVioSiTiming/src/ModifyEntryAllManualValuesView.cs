/*
 * Lets the user edit every additional value of one entry in one event on a single screen. On
 * opening, it collects prototypes for the event's combined event and then for the entry event, and
 * gives each one a single-row control from a pool that grows as needed. Controls left over are
 * hidden by clearing their prototype. Validation and saving look only at controls that hold a
 * prototype. Saving clears all values from both the entry and the entry event, adds back each
 * filled-in control's value to the table its prototype targets, and saves both in the same
 * transaction.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
	public class ModifyEntryAllManualValuesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>, ISaveView
	{
		/// <summary>
		/// Pool of controls that only grows; when fewer prototypes are shown, the extra controls
		/// stay in the list with a null prototype.
		/// </summary>
		private List<ModifyManualValueControl<DataTableCacheGetEntryEvent>> controls = new List<ModifyManualValueControl<DataTableCacheGetEntryEvent>>();

		public ModifyEntryAllManualValuesView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			CreateControl();
		}

		public override string GetName()
		{
			return "Modify All Additional Values";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			EntryEvent entryEvent = DataTableCacheGet.EntryEvent;
			List<ManualValuePrototype> prototypes = new List<ManualValuePrototype>();
			prototypes.AddRange(ManualValuePrototype.GetManualValuePrototypes(entryEvent.Event.CombinedEvent));
			prototypes.AddRange(ManualValuePrototype.GetManualValuePrototypes(entryEvent));

			for (int count = 0; count < prototypes.Count; count++)
			{
				// The pool grows one control at a time in index order, so it is exactly one short
				// whenever count reaches it. For example, 3 prototypes and 1 existing control
				// create new controls at counts 1 and 2.
				if (controls.Count == count)
				{
					CreateControl();
				}
				controls[count].Prototype = prototypes[count];
				// IsEntryEvent decides whether the stored value is read from the entry event or
				// from the entry itself.
				if (controls[count].Prototype.IsEntryEvent)
				{
					controls[count].ManualValue = entryEvent.GetManualValue(controls[count].Prototype.Name);
				}
				else
				{
					controls[count].ManualValue = entryEvent.Entry.GetManualValue(controls[count].Prototype.Name);
				}
			}
			for (int count = prototypes.Count; count < controls.Count; count++)
			{
				// A null prototype hides every input of the control and excludes it from
				// validation and saving.
				controls[count].Prototype = null;
			}
		}

		private void CreateControl()
		{
			controls.Add(new ModifyManualValueControl<DataTableCacheGetEntryEvent>(this, this, true, false));
		}

		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();
			foreach (ModifyManualValueControl<DataTableCacheGetEntryEvent> control in controls)
			{
				if (control.Prototype != null)
				{
					if (!control.Validate())
					{
						valid = false;
					}
				}
			}
			return valid;
		}

		public void Save()
		{
			RunTransactionShowErrorOrClose(SaveActionPerformed);
		}

		public void SaveActionPerformed(DataTransaction transaction)
		{
			EntryEvent entryEvent = DataTableCacheGet.EntryEvent;
			// Both tables are emptied first, so any value whose control was left blank (getter
			// returns null) is deleted rather than kept.
			foreach (IManualValue value in entryEvent.Entry.ManualValues)
			{
				entryEvent.Entry.RemoveManualValue(value);
			}
			foreach (IManualValue value in entryEvent.ManualValues)
			{
				entryEvent.RemoveManualValue(value);
			}
			foreach (ModifyManualValueControl<DataTableCacheGetEntryEvent> manualValueControl in controls)
			{
				if (manualValueControl.Prototype != null)
				{
					IManualValue value = manualValueControl.ManualValue;
					if (value != null)
					{
						if (manualValueControl.Prototype.IsEntryEvent)
						{
							entryEvent.AddManualValue(value);
						}
						else
						{
							entryEvent.Entry.AddManualValue(value);
						}
					}
				}
			}
			// The entry and the entry event are saved in the same transaction.
			entryEvent.Entry.Save(transaction);
			entryEvent.Save(transaction);
		}
	}
}
