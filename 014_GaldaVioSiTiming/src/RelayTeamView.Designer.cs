#region GENERATED - DO NOT MODIFY
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public partial class RelayTeamView : View<SiTiming, SiTimingDatabase, DataTableCacheGetRelayTeam>, IDeleteSubView
	{
		private ViewEntryEventView viewEntryEventView;
		private DeleteRelayTeamView deleteView;
		private TextBoxText className;
		private TextBoxInteger teamNumber;
		private TextBoxText teamName;
		private TextBoxText category;
		private TextBoxText club;
		private TextBoxText country;
		private TextBoxInteger entrySystemId;
		private CheckBox nonComp;
		private Grid<EntryEvent> grid;

		public RelayTeamView(SiTiming application, View parentView) : base(application, parentView, false)
		{
			this.viewEntryEventView = new ViewEntryEventView(application, this);
			this.deleteView = new DeleteRelayTeamView(application, this);
			// Modify Relay Team 
			this.AddToNavigationPanel(new ModifyRelayTeamView(application, this));
		}

		protected override void DelayedBuild()
		{
			this.className = new TextBoxText(this) {Label = "Class", Enabled = false};
			this.teamNumber = new TextBoxInteger(this) {Label = "Team Number", Enabled = false};
			this.teamName = new TextBoxText(this) {Label = "Team Name", Enabled = false};
			this.category = new TextBoxText(this) {Enabled = false};
			this.club = new TextBoxText(this) {Enabled = false};
			this.country = new TextBoxText(this) {Label = "Country", Enabled = false};
			this.entrySystemId = new TextBoxInteger(this) {Label = "Entry System ID", Enabled = false, };
			this.nonComp = new CheckBox(this) {Text = "Non-Competitive?", Enabled = false};
			this.grid = new Grid<EntryEvent>(this, 4);
			this.grid.setColumnWidths(
						80,
						150,
						120,
						180
					);
			this.grid.SetTitles(
						"",
						"Name",
						"SI-Card",
						"Result"
					);
			this.grid.DrillDownDelegate = DrillDown;
		}

		public override String GetName()
		{
			return "Relay Team Details";
		}

		protected override Type OpenViewCheckDataNotDeletedType { get { return typeof(RelayTeam); } }

		protected override bool OpenViewFromChildReshowData { get { return true; } }

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			RelayTeam relayTeam = this.DataTableCacheGet.RelayTeam;

			this.category.Visible = relayTeam.Event.RelayCategoryType != null;
			if (relayTeam.Event.RelayCategoryType != null) {
				this.category.Label = relayTeam.Event.RelayCategoryType.Label;
			}

			this.club.Visible = relayTeam.Event.CombinedEvent.ClubType != null;
			if (relayTeam.Event.CombinedEvent.ClubType != null) {
				this.club.Label = relayTeam.Event.CombinedEvent.ClubType.Label;
			}

			this.country.Visible = relayTeam.Event.CombinedEvent.UseCountry;

			this.className.Value = relayTeam.RelayClass.Name;
			this.teamNumber.Value = relayTeam.TeamNumber;
			this.teamName.Value = relayTeam.TeamName;
			this.category.Value = relayTeam.Category;
			this.club.Value = relayTeam.Club;
			this.country.Value = relayTeam.Country;
			this.entrySystemId.Value = relayTeam.EntrySystemId;
			this.entrySystemId.Visible = relayTeam.EntrySystemId.HasValue;
			this.nonComp.Value = relayTeam.NonCompetitive;

			List<Grid<EntryEvent>.GridRow> rows = new List<Grid<EntryEvent>.GridRow>();
			foreach (EntryEvent entryEvent in relayTeam.AllEntryEvents)
			{
				String[] data = new String[this.grid.getColumnCount()];

				data[0] = "Leg " + entryEvent.RelayLegAndParallelNumber.Legend(relayTeam.RelayClass);

				if (String.IsNullOrEmpty(entryEvent.Entry.NameForDisplay))
				{
					data[1] = "No name specified";
				}
				else
				{
					data[1] = entryEvent.Entry.NameForDisplay;
				}

				if (entryEvent.SiCards.Length > 0)
				{
					data[2] = String.Join("/", entryEvent.CardNumbersForDisplay);
				}
				else
				{
					data[2] = "Hire";
				}

				if (entryEvent.GotResultData)
				{
					data[3] = entryEvent.ResultValue(true, null, true);
				}

				rows.Add(new Grid<EntryEvent>.GridRow(data, entryEvent));
			}

			this.grid.SetData(rows.ToArray());
		}

		public GaldaVio.WinBase.View DeleteView { get { return this.deleteView; } }
	}
}
#endregion
