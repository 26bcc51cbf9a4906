using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Summary description for ExportCSVRelayResultsView.
	/// </summary>
	public class ExportCSVRelayResultsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
	{
		CsvControl filename;
		/// <summary>
		/// Only the ticked relay classes are passed to the export.
		/// </summary>
		CheckBoxList<RelayClass> relayClasses;
		CheckBox categoryResults;

		/// <summary>
		/// Initializes a new instance of ExportCSVRelayResultsView.
		/// </summary>
		/// <param name="application">The WinApplication that is ultimately responsible for this view.</param>
		/// <param name="parentView">The View that called this View.</param>
		public ExportCSVRelayResultsView(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}

		/// <summary>
		/// Called after the constructor to allow the view to initialise any expensive resources
		/// </summary>
		protected override void DelayedBuild()
		{
			filename = new CsvControl(this, false);
			filename.Label = Application.Name + " CSV File";
			relayClasses = new CheckBoxList<RelayClass>(this, CheckBoxListStyle.SelectAllCollapsed);
			relayClasses.Label = "Relay Classes";

			categoryResults = new CheckBox(this);

			Button back = new Button(this);
			back.SetAction(WinAction.Up);
		}

		/// <summary>
		/// Returns the short name describing this view that is displayed in view history.
		/// </summary>
		/// <returns>The short name describing this view that is displayed in view history.</returns>
		public override string GetName()
		{
			return "Processable Relay CSV Results";
		}

		/// <summary>
		/// Returns whether the view is in a state to be opened.
		/// </summary>
		/// <returns>Whether the view is in a state to be opened.</returns>
		protected override bool CanShowView()
		{
			bool result = base.CanShowView();

			// This view opens only for relay events, which is the opposite of the check in the
			// entries export.
			if (!DataTableCacheGet.Event.IsRelay)
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Called to allow the view to open after being preloaded.
		/// </summary>
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event eventHere = DataTableCacheGet.Event;

			List<CheckBoxList<RelayClass>.CheckBoxListData> items = new List<CheckBoxList<RelayClass>.CheckBoxListData>();

			foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventHere))
			{
				// Every class starts unticked, so the user has to choose at least one on purpose.
				items.Add(new CheckBoxList<RelayClass>.CheckBoxListData(relayClass.Name, relayClass, false));
			}

			relayClasses.Data = items.ToArray();

			// RelayCategoryType can be null, so the label is set only when a category type exists.
			if (eventHere.RelayCategoryType != null)
			{
				categoryResults.Text = eventHere.RelayCategoryType.Label + " Results";
			}

			categoryResults.Visible = CategoryResultsVisible();
		}

		private bool CategoryResultsVisible()
		{
			Event eventHere = DataTableCacheGet.Event;

			// Category results need both a category type and a category results type; the same
			// test guards visibility and the exported flag.
			return eventHere.RelayCategoryType != null && eventHere.RelayCategoryResultsType.HasValue;
		}

		/// <summary>
		/// CsvControl uses this to write data to the user's chosen file.
		/// </summary>
		public void WriteFile()
		{
			filename.WriteFile
			(
				GetName(),
				() => ImportExportCSVEntries.ExportRelayResults
				(
					DataTableCacheGet.Event,
					relayClasses.Value,
					CategoryResultsVisible() && categoryResults.Value
				)
			);
		}
	}
}
