/*
 * Edits or deletes one additional value of an entry, chosen by a prototype that must be assigned
 * through ManualValuePrototype before the view opens. The prototype's IsEntryEvent flag decides
 * whether the value lives on the entry event or on the entry. On opening, the control is
 * configured and filled with any existing value, with a warning when that value's type differs.
 * Save replaces any value with the same name by the control's value, and Delete removes it after
 * an extra confirmation. Both run in a transaction.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
	public class ModifyManualValueView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>, ISaveView, IDeleteView
	{
		private ManualValuePrototype manualValuePrototype;
		private ModifyManualValueControl<DataTableCacheGetEntryEvent> control;

		public ModifyManualValueView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			// Multi-row layout with required set, so the visible input must be filled.
			control = new ModifyManualValueControl<DataTableCacheGetEntryEvent>(this, this, false, true);
		}

		public override string GetName()
		{
			return "Modify Additional Value";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			control.Prototype = manualValuePrototype;
			IManualValue existingValue = ManualValueTableToUse.GetManualValue(manualValuePrototype.Name);
			if (existingValue != null)
			{
				// The value is passed to the control even on a type mismatch, in which case only
				// its description appears.
				control.ManualValue = existingValue;
				if (existingValue.GetType() != manualValuePrototype.ManualValueType)
				{
					base.Application.ShowError("Existing value is the wrong type. You can enter the new value but not edit it.");
				}
			}
		}

		public override MultipleQuestion[] DeleteQuestions
		{
			// Adds a confirmation to the inherited delete questions rather than replacing them.
			get { return new List<MultipleQuestion>(base.DeleteQuestions) { new MultipleQuestion("Remove this additional value from this participant?", true) }.ToArray(); }
		}

		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();
			if (!control.Validate())
			{
				valid = false;
			}
			return valid;
		}

		private ManualValueTable ManualValueTableToUse
		{
			get
			{
				if (manualValuePrototype.IsEntryEvent)
				{
					return DataTableCacheGet.EntryEvent;
				}
				else
				{
					return DataTableCacheGet.EntryEvent.Entry;
				}
			}
		}

		public ManualValuePrototype ManualValuePrototype
		{
			set { this.manualValuePrototype = value; }
		}

		public void Save()
		{
			RunTransactionShowErrorOrClose(SaveActionPerformed);
		}

		public void Delete()
		{
			RunTransactionShowErrorOrClose(DeleteActionPerformed);
		}

		public void SaveActionPerformed(DataTransaction transaction)
		{
			ManualValueTable manualValues = ManualValueTableToUse;
			IManualValue existingValue = manualValues.GetManualValue(manualValuePrototype.Name);
			if (existingValue != null)
			{
				// The old value is removed before the new one is added, so the table holds one
				// value per prototype name.
				manualValues.RemoveManualValue(existingValue);
			}
			manualValues.AddManualValue(control.ManualValue);
			manualValues.Save(transaction);
		}

		public void DeleteActionPerformed(DataTransaction transaction)
		{
			ManualValueTable manualValues = ManualValueTableToUse;
			manualValues.RemoveManualValue(manualValues.GetManualValue(manualValuePrototype.Name));
			manualValues.Save(transaction);
		}
	}
}
