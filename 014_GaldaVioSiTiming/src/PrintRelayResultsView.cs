/*
 * Shows the print options for relay results. The view is offered only for relay events. Opening
 * loads the landscape and percentage scale from the event config and builds the class and leg
 * checklists from the event's relay classes. The leg checklist is visible only in Interim mode,
 * and Print passes legs only in that mode. Reading PercentageFontSizeAdditional saves the scale
 * and landscape back to the config.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class PrintRelayResultsView : PrintResultsViewBase
	{
		public PrintRelayResultsView(SiTiming application, View parentView)
			: base(application, parentView, "Relay Results") { }

		private TextBoxInteger percentageFontSize;
		private DropDownList<RelayMode> relayMode;
		private CheckBoxList<int> legNumbers;
		private CheckBoxList<RelayClass> relayClasses;
		private CheckBox relayCategoryResults;

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			percentageFontSize = new TextBoxInteger(this);
			percentageFontSize.Label = "Results Percentage Scale (Relay)";

			relayMode = new DropDownList<RelayMode>(this);
			relayMode.Label = "Results Type";
			relayMode.ChangeDelegate = ChangeRelayMode;
			// The dropdown offers every RelayMode value. Changing the selection re-runs
			// ConfigureLegs.
			relayMode.SetDataDirect((RelayMode[])Enum.GetValues(typeof(RelayMode)));

			legNumbers = new CheckBoxList<int>(this, CheckBoxListStyle.Vertical);
			legNumbers.Label = "Leg(s)";

			relayClasses = new CheckBoxList<RelayClass>(this, CheckBoxListStyle.Vertical);
			relayClasses.Label = "Select Relay Classes";
			relayClasses.MaxHeight = 250;

			// Its text is set on open from the event's relay category label.
			relayCategoryResults = new CheckBox(this);
		}

		protected override bool CanShowView()
		{
			var result = base.CanShowView();

			if (!DataTableCacheGet.Event.IsRelay)
			{
				result = false;
			}

			return result;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event thisEvent = DataTableCacheGet.Event;

			Landscape = thisEvent.Config.PrintRelayResultsLandscape;
			percentageFontSize.Value = thisEvent.Config.PrintRelayResultsPercentageFontSize;

			if (thisEvent.RelayCategoryType != null)
			{
				// For example, a category label of "Age" gives the text "Age Results".
				relayCategoryResults.Text = $"{thisEvent.RelayCategoryType.Label} Results";
			}

			// The box is shown only when the event has both a relay category type and a category
			// results type. Print applies the same check.
			relayCategoryResults.Visible = RelayCategoryResultsVisible();

			RefreshClassesAndLegs();

			ConfigureLegs();
		}

		private bool RelayCategoryResultsVisible()
		{
			var evnt = DataTableCacheGet.Event;

			if (evnt.RelayCategoryType == null)
			{
				return false;
			}

			return evnt.RelayCategoryResultsType != null;
		}

		private void ChangeRelayMode()
		{
			ConfigureLegs();
		}

		private void RefreshClassesAndLegs()
		{
			// The leg list covers the largest leg count of any class. For example, classes with 3
			// and 4 legs give "Leg 1" to "Leg 4". With no classes, both lists are empty.
			int maximumNumberLegs = 0;

			RelayClass[] availableClasses = RelayClass.GetClassesForEvent(DataTableCacheGet.Event);

			foreach (RelayClass thisClass in availableClasses)
			{
				maximumNumberLegs = Math.Max(maximumNumberLegs, thisClass.NumLegs);
			}

			List<CheckBoxList<int>.CheckBoxListData> newLegData = new List<CheckBoxList<int>.CheckBoxListData>();

			for (int i=1; i<=maximumNumberLegs; i++)
			{
				// Leg boxes start unticked.
				newLegData.Add(new CheckBoxList<int>.CheckBoxListData(string.Concat("Leg ", i), i, false));
			}

			legNumbers.Data = newLegData.ToArray();

			//Relay classes picker
			List<CheckBoxList<RelayClass>.CheckBoxListData> newData = new List<CheckBoxList<RelayClass>.CheckBoxListData>();

			foreach (RelayClass thisClass in availableClasses)
			{
				newData.Add(new CheckBoxList<RelayClass>.CheckBoxListData(thisClass.Name, thisClass, false));
			}

			relayClasses.Data = newData.ToArray();

			// Relay classes start all ticked.
			relayClasses.SetAllValues(true);
		}

		private void ConfigureLegs()
		{
			// The legs are hidden when no mode is selected or Final is selected.
			legNumbers.Visible = relayMode.ValueSelected && relayMode.Value == RelayMode.Interim;
		}

		protected override int PercentageFontSizeAdditional
		{
			get
			{
				// Saves the scale and landscape to the event config in a transaction, with errors
				// shown, before returning the scale.
				RunTransactionShowError(transaction =>
				{
					Event thisEvent = DataTableCacheGet.Event;

					thisEvent.Config.PrintRelayResultsPercentageFontSize = percentageFontSize.Value.Value;
					thisEvent.Config.PrintRelayResultsLandscape = Landscape;

					thisEvent.Save(transaction);
				}, null);

				return percentageFontSize.Value.Value;
			}
		}

		protected override PrintJobBase Print(PrintJobParameters printJobParameters)
		{
			// Legs stay null unless the mode is Interim, so Final passes no leg filter.
			int[] legs = null;

			if (relayMode.Value == RelayMode.Interim)
			{
				legs = legNumbers.Value;
			}

			return new PrintRelayResults
			(
				Application,
				printJobParameters,
				DataTableCacheGet.Event,
				PrintFlags,
				newPagePerCourse.Value,
				TopN,
				legs,
				relayClasses.Value,
				RelayCategoryResultsVisible() ? relayCategoryResults.Value : false
			);
		}

		/// <summary>
		/// The enum order sets the order of the dropdown entries.
		/// </summary>
		private enum RelayMode
		{
			Interim,
			Final
		}
	}
}
