namespace GaldaVio.SiTiming
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	using Base;
	using SiTimingBase;
	using WinBase;

	public class RelayClassesView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>
	{
		private RelayClassView relayClassView;
		private Grid<RelayClass> relayClasses;

		public RelayClassesView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
			this.relayClassView = new RelayClassView(application, this);

			this.AddToNavigationPanel(new AddRelayClassView(application, this));
			this.AddToNavigationPanel(new RelayClassSortView(application, this));
		}

		protected override void DelayedBuild()
		{
			this.relayClasses = new Grid<RelayClass>(this, 4);
			this.relayClasses.setColumnRightAlign(1, true);
			this.relayClasses.setColumnRightAlign(2, true);
			this.relayClasses.setColumnRightAlign(3, true);
			this.relayClasses.SetTitles("Class", "Legs", "Start Time", "Teams");
			this.relayClasses.setColumnWidths(200, 50, 70, 50);
			this.relayClasses.DrillDownDelegate = DrillDown;
		}

		public override string GetName()
		{
			return "Relay Classes";
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();
			if (!this.DataTableCacheGet.Event.IsRelay)
			{
				canShow = false;
			}
			return canShow;
		}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		protected override bool OpenViewFromChildReshowData
		{
			get
			{
				return true;
			}
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			List<Grid<RelayClass>.GridRow> gridRows = new List<Grid<RelayClass>.GridRow>();
			foreach (RelayClass ec in RelayClass.GetClassesForEvent(this.DataTableCacheGet.Event))
			{
				string[] values = new string[this.relayClasses.getColumnCount()];
				values[0] = ec.Name;
				values[1] = ec.NumLegs.ToString();
				if (ec.MassStartTime != null)
				{
					values[2] = ec.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, ec.MassStartTime, false);
				}
				values[3] = RelayTeam.TeamCount(ec.Event, ec).ToString();
				gridRows.Add(new Grid<RelayClass>.GridRow(values, ec));
			}
			this.relayClasses.SetData(gridRows.ToArray());
		}

		private void DrillDown(RelayClass relayClass)
		{
			new DataTableCacheSetRelayClass(this, relayClass);
			this.Application.OpenView(this.relayClassView);
		}
	}
}
