/*
 * Shows the times recorded for a single chosen leg. DelayedBuild creates a leg-selection control,
 * a Refresh button and a nine-column grid. OpenViewShowData titles the columns, hides those the
 * event does not use, then fills the grid without validating. A button press validates the view,
 * which includes the leg control's own check, before listing one row per LegTime returned by
 * GetLegTimes for the selected leg. With no leg selected, the grid is emptied.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using static GaldaVio.SiTimingBase.LegTimeHelper;

namespace GaldaVio.SiTiming
{

	public class SingleLegTimesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
	{
		private SingleLegTimeControl singleLegTimeControl;
		private GridNoData grid;

		public SingleLegTimesView(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			singleLegTimeControl = new SingleLegTimeControl(this, false);
			Button b;
			b = new Button(this);
			b.SetImage("Refresh.gif");
			b.Text = "Refresh";
			b.ClickDelegate = Refresh;
			// The widths array and the title array in OpenViewShowData must keep this nine-column
			// count and order.
			grid = new GridNoData(this, 9);
			grid.setColumnWidths(new int[] { 80, 80, 150, 100, 100, 80, 80, 100, 80 });
		}

		public override string GetName()
		{
			return "Single Leg Times";
		}
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			Event e = DataTableCacheGet.Event;
			// The club and category titles start empty and are filled only when the combined event
			// defines those types; otherwise columns 4 and 6 are hidden below.
			string[] strings = { "Pos.", EntryEvent.BibNumberTypeLabel(e, true), "Name", "Competitor", string.Empty, "Country", string.Empty, "Course/Class", "Time" };
			if (e.CombinedEvent.ClubType != null)
			{
				strings[4] = e.CombinedEvent.ClubType.Label;
			}
			if (e.CombinedEvent.CategoryType != null)
			{
				strings[6] = e.CombinedEvent.CategoryType.Label;
			}
			grid.SetTitles(strings);
			grid.setColumnHide(1, !e.BibNumberApplies(true));
			grid.setColumnHide(3, !e.CanShowCompetitorRepresentationOnSplit);
			grid.setColumnHide(4, e.CombinedEvent.ClubType == null);
			grid.setColumnHide(5, !e.CombinedEvent.UseCountry);
			grid.setColumnHide(6, e.CombinedEvent.CategoryType == null);
			// Passing false lets opening the view fill the grid without running validation.
			Refresh(false);
		}

		protected override bool ExtraValidation()
		{
			bool b = base.ExtraValidation();
			// Both checks always run, and either one failing makes the result false.
			if (!singleLegTimeControl.ExtraValidation())
			{
				b = false;
			}
			return b;
		}
		public void Refresh()
		{
			Refresh(true);
		}
		private void Refresh(bool userInitiated)
		{
			// A failed validation returns early, so the grid keeps its previous rows.
			if (userInitiated && (!ValidateView()))
			{
				return;
			}
			List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
			Leg leg = singleLegTimeControl.Leg;
			if (leg != null)
			{
				Event e = DataTableCacheGet.Event;
				foreach (LegTime legTime in GetLegTimes(singleLegTimeControl.Leg, e, singleLegTimeControl.ExcludeUnclassified))
				{
					string[] strings = new string[grid.getColumnCount()];
					strings[0] = legTime.Position.ToString();
					strings[1] = legTime.EntryEvent.BibNumberForDisplay(true).Number;
					strings[2] = legTime.EntryEvent.Entry.NameForDisplay;
					strings[3] = legTime.Split.CompetitorRepresentation;
					strings[4] = legTime.EntryEvent.Club;
					strings[5] = legTime.EntryEvent.Country;
					strings[6] = legTime.EntryEvent.Entry.Category;
					strings[7] = legTime.EntryEvent.Class.Name;
					// The split's leg time is formatted with the combined event's display format.
					strings[8] = e.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, legTime.Split.Leg);
					rows.Add(new GridNoData.GridNoDataRow(strings));
				}
			}
			grid.SetData(rows.ToArray());
		}
	}
}
