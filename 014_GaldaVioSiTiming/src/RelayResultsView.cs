/*
 * Shows relay results for the current event in a grid, for one relay class and either the final
 * standings or one leg. The class, leg and category controls each rebuild the choices that depend
 * on them and then call Refresh. Refresh rebuilds the column layout from the selected class's leg
 * count and fetches ranked teams from RelayTeam.GetResults. It then fills each cell through
 * ColumnTitle, ColumnWidth, ColumnRightAlign, ColumnApplies and ColumnValue, all of which decode
 * the same shared columns object. The settingLegsOnRefresh flag stops the leg list from triggering
 * its own refresh while it is being repopulated.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
namespace GaldaVio.SiTiming {
	public class RelayResultsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView {
		/// <summary>
		/// Rebuilt on every Refresh, because the number of leg columns depends on the selected
		/// class; every Column* helper reads it.
		/// </summary>
		private RelayResultsColums columns;
		private DropDownList<RelayClass> relayClass;
		private DropDownList<int?> legNumber;
		private ResultsSelectionSingleControl resultsSelectionSingleControl;
		private GridNoData results;
		/// <summary>
		/// True only while RefreshLegs assigns new leg data, so ChangeLegNumber skips its Refresh
		/// and the caller's single Refresh does the work.
		/// </summary>
		private bool settingLegsOnRefresh;
		public RelayResultsView(SiTiming application, View parentView)
			: base(application, parentView, false) { }
		protected override void DelayedBuild() {
			this.relayClass = new DropDownList<RelayClass>(this);
			this.relayClass.Label = "Class";
			this.relayClass.ChangeDelegate = this.ChangeClass;
			this.legNumber = new DropDownList<int?>(this);
			this.legNumber.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.legNumber.Label = "Leg Number";
			this.legNumber.ChangeDelegate = this.ChangeLegNumber;
			this.resultsSelectionSingleControl = new ResultsSelectionSingleControl(this);
			this.resultsSelectionSingleControl.ChangeSelection = this.ChangeSelection;
			this.results = new GridNoData(this, 1);
		}
		/// <summary>
		/// Categories and legs both depend on the class, so they are rebuilt before the grid is
		/// refreshed.
		/// </summary>
		private void ChangeClass() {
			this.RefreshCategories();
			this.RefreshLegs();
			this.Refresh();
		}
		private void ChangeSelection() {
			this.Refresh();
		}
		private void ChangeLegNumber() {
			if (!this.settingLegsOnRefresh)
				this.Refresh();
		}
		public override string GetName() {
			return "Relay Results";
		}
		protected override bool CanShowView() {
			bool result = base.CanShowView();
			if (!this.DataTableCacheGet.Event.IsRelay)
				result = false;
			return result;
		}
		/// <summary>
		/// Classes must be loaded first, because RefreshCategories and RefreshLegs read
		/// relayClass.Value.
		/// </summary>
		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			this.RefreshRelayClasses();
			this.resultsSelectionSingleControl.ConfigureRelay();
			this.RefreshCategories();
			this.RefreshLegs();
			this.Refresh();
		}
		private void RefreshRelayClasses() {
			List<DropDownList<RelayClass>.DropDownListData> data = new List<DropDownList<RelayClass>.DropDownListData>();
			foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(this.DataTableCacheGet.Event))
				data.Add(new DropDownList<RelayClass>.DropDownListData(relayClass.Name, relayClass));
			// With exactly one class the list is hidden and uses PickFirstOnClear instead of a
			// blank option. With zero or several classes it stays visible with a blank entry.
			this.relayClass.Visible = data.Count != 1;
			this.relayClass.BlankMode = data.Count != 1 ? DropDownListBlankMode.AddBlankOption : DropDownListBlankMode.PickFirstOnClear;
			this.relayClass.Data = data.ToArray();
		}
		private void RefreshCategories() {
			// Without a relay category results type, or with no class chosen, the selection
			// control gets an empty category list.
			if (this.DataTableCacheGet.Event.RelayCategoryResultsType != null && this.relayClass.Value != null)
				this.resultsSelectionSingleControl.RefreshCategories(CategoryResultsCategories.GetCategories(this.relayClass.Value));
			else
				this.resultsSelectionSingleControl.RefreshCategories(new CategoryResultsCategories[0]);
			this.resultsSelectionSingleControl.SetVisible(true);
		}
		private void RefreshLegs() {
			this.settingLegsOnRefresh = true;
			List<DropDownList<int?>.DropDownListData> data = new List<DropDownList<int?>.DropDownListData>();
			// The null entry means final results. For example, a class with 3 legs gives four
			// entries: Final Results, Leg 1, Leg 2 and Leg 3. With no class the list is empty.
			if (this.relayClass.Value != null) {
				data.Add(new DropDownList<int?>.DropDownListData("Final Results", null));
				for (int legNumber = 1; legNumber <= this.relayClass.Value.NumLegs; legNumber++)
					data.Add(new DropDownList<int?>.DropDownListData("Leg " + legNumber.ToString(), legNumber));
			}
			this.legNumber.Data = data.ToArray();
			this.settingLegsOnRefresh = false;
		}
		public void Refresh() {
			// With no class selected, 0 legs gives a layout with only the fixed columns.
			this.columns = new RelayResultsColums(this.relayClass.Value != null ? this.relayClass.Value.NumLegs : 0);
			this.results.Redimension(this.columns.NumberColumns);
			string[] titles = new string[this.columns.NumberColumns];
			int[] widths = new int[this.columns.NumberColumns];
			bool[] rightAligns = new bool[this.columns.NumberColumns];
			bool[] hides = new bool[this.columns.NumberColumns];
			for (int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++) {
				titles[columnNo] = this.ColumnTitle(columnNo);
				widths[columnNo] = this.ColumnWidth(columnNo);
				rightAligns[columnNo] = this.ColumnRightAlign(columnNo);
				// Columns are hidden rather than removed, so column numbers stay aligned with the
				// RelayResultsColums layout.
				hides[columnNo] = !this.ColumnApplies(this.relayClass.Value, this.legNumber.Value, columnNo);
			}
			this.results.SetTitles(titles);
			this.results.setColumnWidths(widths);
			this.results.SetColumnRightAligns(rightAligns);
			this.results.SetColumnHides(hides);
			// With no class, only titles and layout are updated and SetData is not called.
			if (this.relayClass.Value != null) {
				try {
					List<GridNoData.GridNoDataRow> resultRows = new List<GridNoData.GridNoDataRow>();
					RelayInterimResultSettings interimResultSettings = null;
					// A null interimResultSettings asks GetResults for final standings; otherwise
					// results are taken up to the chosen leg.
					if (this.legNumber.Value != null)
						interimResultSettings = new RelayInterimResultSettings(this.legNumber.Value.Value, null, true);
					foreach (RelayTeam team in RelayTeam.GetResults(this.relayClass.Value, this.resultsSelectionSingleControl.Categories, null, interimResultSettings, true, false).ReturnValue) {
						string[] resultRow = new string[this.columns.NumberColumns];
						for (int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++)
							resultRow[columnNo] = this.ColumnValue(team, interimResultSettings, columnNo);
						resultRows.Add(new GridNoData.GridNoDataRow(resultRow));
					}
					this.results.SetData(resultRows.ToArray());
				}
				catch (Exception exception) {
					this.Application.LogException(exception);
				}
			}
		}
		private string ColumnTitle(int columnNo) {
			// Leg columns repeat in groups of three. RepeatPtr is the zero-based leg and
			// PatternPtr the field; for example, RepeatPtr 1 with PatternPtr 2 gives "Leg 2 Pos.".
			if (this.columns.Legs.ContainsColumnNo(columnNo)) {
				Base.RepeatingColumnPattern.Pointers pointers = this.columns.Legs.GetPointersFromColumnNumber(columnNo);
				string titlePrefix = "Leg " + (pointers.RepeatPtr + 1).ToString() + " ";
				switch (pointers.PatternPtr) {
					case 0:
						return titlePrefix + "Name";
					case 1:
						return titlePrefix + "Time";
					case 2:
						return titlePrefix + "Pos.";
					default:
						return string.Empty;
				}
			}
			else if (columnNo == this.columns.Position.Number)
				return "Pos.";
			else if (columnNo == this.columns.Result.Number)
				return "Overall";
			else if (columnNo == this.columns.TeamNumber.Number)
				return "Team No.";
			else if (columnNo == this.columns.TeamName.Number)
				return "Team Name";
			else if (columnNo == this.columns.Names.Number)
				return "Team Member Names";
			else if (columnNo == this.columns.Category.Number) {
				// The category and club titles come from the event's configured types and are
				// blank when the type is absent; ColumnApplies hides those columns then.
				if (this.DataTableCacheGet.Event.RelayCategoryType != null)
					return this.DataTableCacheGet.Event.RelayCategoryType.Label;
				return string.Empty;
			}
			else if (columnNo == this.columns.Club.Number) {
				if (this.DataTableCacheGet.Event.CombinedEvent.ClubType == null)
					return string.Empty;
				return this.DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
			}
			else if (columnNo == this.columns.Country.Number)
				return "Country";
			else if (columnNo == this.columns.Courses.Number)
				return "Courses";
			return string.Empty;
		}
		private int ColumnWidth(int columnNo) {
			// Leg column widths follow the same three-field pattern: name 100, time 80, position
			// 50.
			if (this.columns.Legs.ContainsColumnNo(columnNo)) {
				switch (this.columns.Legs.GetPointersFromColumnNumber(columnNo).PatternPtr) {
					case 0:
						return 100;
					case 1:
						return 80;
					case 2:
						return 50;
					default:
						return 0;
				}
			}
			else if (columnNo == this.columns.Position.Number)
				return 50;
			else if (columnNo == this.columns.Result.Number)
				return 80;
			else if (columnNo == this.columns.TeamNumber.Number)
				return 50;
			else if (columnNo == this.columns.TeamName.Number)
				return 150;
			else if (columnNo == this.columns.Names.Number)
				return 150;
			else if (columnNo == this.columns.Category.Number)
				return 150;
			else if (columnNo == this.columns.Club.Number)
				return 100;
			else if (columnNo == this.columns.Country.Number)
				return 50;
			else if (columnNo == this.columns.Courses.Number)
				return 100;
			return 0;
		}
		private bool ColumnRightAlign(int columnNo) {
			// Only leg time columns (pattern field 1) are right-aligned; every other column is
			// left-aligned.
			if (this.columns.Legs.ContainsColumnNo(columnNo)) {
				if (this.columns.Legs.GetPointersFromColumnNumber(columnNo).PatternPtr == 1)
					return true;
				else
					return false;
			}
			else
				return false;
		}
		private bool ColumnApplies(RelayClass relayClass, int? legNumber, int columnNo) {
			// When a leg is chosen, only that leg's three columns show. For final results, each
			// leg's time and position columns show but its name column does not.
			if (this.columns.Legs.ContainsColumnNo(columnNo)) {
				if (relayClass == null)
					return false;
				Base.RepeatingColumnPattern.Pointers pointers = this.columns.Legs.GetPointersFromColumnNumber(columnNo);
				int legToShow = pointers.RepeatPtr + 1;
				if (legNumber != null)
					return legToShow == legNumber.Value;
				else {
					if (pointers.PatternPtr == 0) // multi-leg name NOT on main results
						return false;
					else
						return true;
				}
			}
			else if (columnNo == this.columns.Position.Number)
				return true;
			else if (columnNo == this.columns.Result.Number)
				return true;
			else if (columnNo == this.columns.TeamNumber.Number)
				return true;
			else if (columnNo == this.columns.TeamName.Number)
				return true;
			else if (columnNo == this.columns.Names.Number)
				return legNumber == null;
			else if (columnNo == this.columns.Category.Number) {
				if (this.DataTableCacheGet.Event.RelayCategoryType == null)
					return false;
				return true;
			}
			else if (columnNo == this.columns.Club.Number) {
				if (this.DataTableCacheGet.Event.CombinedEvent.ClubType == null)
					return false;
				return true;
			}
			else if (columnNo == this.columns.Country.Number)
				return this.DataTableCacheGet.Event.CombinedEvent.UseCountry;
			else if (columnNo == this.columns.Courses.Number) {
				// Courses are listed only on final results.
				if (legNumber != null)
					return false;
				return true;
			}
			return false;
		}
		private string ColumnValue(RelayTeam teamResult, RelayInterimResultSettings interimResultSettings, int columnNo) {
			if (this.columns.Legs.ContainsColumnNo(columnNo)) {
				Base.RepeatingColumnPattern.Pointers pointers = this.columns.Legs.GetPointersFromColumnNumber(columnNo);
				int legNumber = pointers.RepeatPtr + 1;
				// The team's entry for this column's leg supplies the runner's name, time and
				// position.
				EntryEvent result = teamResult.GetResultForLegNumber(legNumber);
				switch (pointers.PatternPtr) {
					case 0:
						return result.Entry.NameForDisplay;
					case 1:
						// A leg with no result data shows a blank time; a disqualified leg shows
						// the disqualification reason instead of a time.
						if (!result.GotResultData)
							return string.Empty;
						if (!result.Result.Disq)
							return teamResult.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, result.Result.TotalTime);
						else
							return result.Result.DisqReason;
					case 2:
						if (result.Position != null)
							return result.Position.ToString();
						return string.Empty;
					default:
						return string.Empty;
				}
			}
			else if (columnNo == this.columns.Position.Number)
				return teamResult.Position.ToString(false);
			else if (columnNo == this.columns.Result.Number) {
				// A team whose status is not ok shows the status name in place of a time; an ok
				// team with no result time shows blank.
				if (teamResult.GetTeamStatus(interimResultSettings) != RelayTeam.Status.ok)
					return teamResult.GetTeamStatus(interimResultSettings).ToString();
				if (teamResult.GetResultTime(interimResultSettings) != null)
					return teamResult.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, teamResult.GetResultTime(interimResultSettings));
				return string.Empty;
			}
			else if (columnNo == this.columns.TeamNumber.Number)
				return teamResult.TeamNumber.ToString();
			else if (columnNo == this.columns.TeamName.Number)
				return teamResult.TeamName;
			else if (columnNo == this.columns.Names.Number)
				return string.Join("/", teamResult.EntryMasterNames);
			else if (columnNo == this.columns.Category.Number)
				return teamResult.Category;
			else if (columnNo == this.columns.Club.Number)
				return teamResult.Club;
			else if (columnNo == this.columns.Country.Number)
				return teamResult.Country;
			else if (columnNo == this.columns.Courses.Number)
				return teamResult.GaffleNames;
			return string.Empty;
		}
		private class RelayResultsColums : Base.ColumnsBase {
			/// <summary>
			/// Columns are created in display order: the fixed team columns, then maxLegs groups of
			/// three leg columns, then Courses.
			/// </summary>
			public RelayResultsColums(int maxLegs)
				: base(false) {
				this.Position = new Base.Column(this.columns);
				this.Result = new Base.Column(this.columns);
				this.TeamNumber = new Base.Column(this.columns);
				this.TeamName = new Base.Column(this.columns);
				this.Names = new Base.Column(this.columns);
				this.Category = new Base.Column(this.columns);
				this.Club = new Base.Column(this.columns);
				this.Country = new Base.Column(this.columns);
				this.Legs = new Base.RepeatingColumnPattern(this.columns, maxLegs, 3);
				this.Courses = new Base.Column(this.columns);
			}
			public Base.Column Position { get; private set; }
			public Base.Column Result { get; private set; }
			public Base.Column TeamNumber { get; private set; }
			public Base.Column TeamName { get; private set; }
			public Base.Column Names { get; private set; }
			public Base.Column Category { get; private set; }
			public Base.Column Club { get; private set; }
			public Base.Column Country { get; private set; }
			public Base.RepeatingColumnPattern Legs { get; private set; }
			public Base.Column Courses { get; private set; }
		}
	}
}
