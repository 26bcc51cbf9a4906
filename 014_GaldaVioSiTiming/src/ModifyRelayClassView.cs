/*
 * Loads an existing relay class into the shared relay form and saves edits. When the leg structure
 * changes, it creates or removes team entries, then rechecks the class.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using RelayClassConfig = GaldaVio.SiTimingBase.RelayClassConfig;

namespace GaldaVio.SiTiming
{
	public class ModifyRelayClassView : AddModifyRelayClassViewBase<DataTableCacheGetRelayClass>, ISaveView
	{
		public ModifyRelayClassView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		public override string GetName()
		{
			return "Modify Relay Class";
		}

		protected override void OpenViewShowData()
		{
			RelayClass relayClass = DataTableCacheGet.RelayClass;

			className.Value = relayClass.Name;
			massStartTime.Value = relayClass.MassStartTime;

			// The style is inferred from the stored legs: Parallel above 1 selects LegsInParallel,
			// and an entry number selects MultipleLegsPerEntry, which wins because it is set
			// later. If neither applies, this loop leaves the style unchanged.
			for (int i = 1; i <= relayClass.NumLegs; i++)
			{
				if (legControls.Count < i)
					new LegControl(this);

				RelayClassConfig.RelayLegConfig rlc = relayClass.GetLegConfig(i);

				legControls[i - 1].Active = true;
				// legControls[i - 1] has leg number i, so the setter's leg-number check passes.
				legControls[i - 1].Value = rlc;

				if (rlc.Parallel > 1)
					relayStyle.Value = RelayStyleType.LegsInParallel;

				if (rlc.EntryNumber != null)
					relayStyle.Value = RelayStyleType.MultipleLegsPerEntry;
			}

			for (int i = relayClass.NumLegs; i < legControls.Count; i++)
				legControls[i].Active = false;

			base.OpenViewShowData();
		}

		public void Save()
		{
			bool changeNumEntries = false;
			bool changeChangeover = false;
			bool changeStartTime = false;

			RunTransactionShowError(
				delegate(DataTransaction transaction)
				{
					RelayClass relayClass = DataTableCacheGet.RelayClass;

					// The time comparison must run before UpdateRelayClass overwrites the mass
					// start time.
					changeStartTime = CommonFunctions.CompareTimes(relayClass.MassStartTime, massStartTime.Value, false) != 0;

					RelayClassConfig.RelayLegConfig[] newLegConfigs = LegConfigs;

					// The old configs must be read before UpdateRelayClass replaces the legs. A
					// different leg count, entry number or parallel count requires rebuilding team
					// entries; a different changeover setting is only recorded.
					if (relayClass.NumLegs != newLegConfigs.Length)
						changeNumEntries = true;
					else
						for (int i = 1; i <= relayClass.NumLegs; i++)
						{
							if (relayClass.GetLegConfig(i).EntryNumber != newLegConfigs[i - 1].EntryNumber)
								changeNumEntries = true;

							if (relayClass.GetLegConfig(i).Parallel != newLegConfigs[i - 1].Parallel)
								changeNumEntries = true;

							if (relayClass.GetLegConfig(i).ChangeoverFirstFinisher != newLegConfigs[i - 1].ChangeoverFirstFinisher)
								changeChangeover = true;
						}

					UpdateRelayClass(transaction, relayClass);

					if (changeNumEntries)
						// remove/add team entries
						foreach (RelayTeam relayTeam in RelayTeam.GetTeamsInClass(relayClass))
							relayTeam.CreateOrRemoveEntriesForNumLegs(transaction);
				},
				delegate
				{
					if (changeNumEntries || changeChangeover || changeStartTime)
						Recalculator.RecalcCheckRelayClass(Application, DataTableCacheGet.RelayClass, true, null);
					else
						Recalculator.RecalcCheckRelayClass(Application, DataTableCacheGet.RelayClass, true, null);
				});
		}
	}
}
