/*
 * Opens an empty relay class form with three active legs, and saves it as a new relay class of the
 * current event.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class AddRelayClassView : AddModifyRelayClassViewBase<DataTableCacheGetEvent>, ISaveView
	{
		const int DefaultNumLegs = 3;

		public AddRelayClassView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		public override string GetName()
		{
			return "Add Relay Class";
		}

		protected override void OpenViewShowData()
		{
			// Leg panels persist between openings, so they are only created when missing. Legs
			// past the default three are deactivated, and base.OpenViewShowData then runs
			// Configure.
			for (int i = 1; i <= DefaultNumLegs; i++)
			{
				if (legControls.Count < i)
					new LegControl(this);
				legControls[i - 1].Active = true;
			}

			for (int i = DefaultNumLegs; i < legControls.Count; i++)
				legControls[i].Active = false;

			base.OpenViewShowData();
		}

		public void Save()
		{
			RunTransactionShowError(
				delegate(DataTransaction transaction)
				{
					UpdateRelayClass(transaction, new RelayClass(DataTableCacheGet.Event));
				},
				delegate
				{
					// The view stays open after saving and is cleared for another class.
					ClearView();
				});
		}
	}
}
