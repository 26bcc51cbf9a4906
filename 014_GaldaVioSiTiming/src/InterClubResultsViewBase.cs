/*
 * Shows inter-club trophy standings for the current event as a grid, with a drop-down to choose
 * which trophy to view. CanShowView hides the view unless the event has a club type and inter-club
 * configuration text. CanOpenViewError then builds the InterClubCalculator and blocks opening if
 * the configuration has errors. OpenViewShowData fills the drop-down from the calculator's results
 * and draws the grid. Refresh runs on open and on every trophy change, recalculating and
 * rebuilding the titles, hidden columns, widths, alignment and rows. Subclasses change behaviour
 * only through the ticking-time and row-colour hooks.
 */
namespace GaldaVio.SiTiming
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using GaldaVio.Base;
	using GaldaVio.Data;
	using GaldaVio.SiTimingBase;
	using GaldaVio.WinBase;

	public abstract class InterClubResultsViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
	{
		/// <summary>
		/// ColumnTitle, ColumnApplicable, ColumnWidth, ColumnRightAlign and ColumnValue all compare
		/// against each column's Number. A column with no branch in them gets an empty title, is
		/// hidden, has zero width and shows an empty value.
		/// </summary>
		private class Columns : ColumnsBase
		{
			public Column Position{ get; private set; }
			public Column Club{ get; private set; }
			public Column NumberScorers{ get; private set; }
			public Column Score{ get; private set; }
			public Column Time { get; private set; }
	
			public Columns() : base(false)
			{
				Position = new Column(columns);
				Club = new Column(columns);
				NumberScorers = new Column(columns);
				Score = new Column(columns);
				Time = new Column(columns);
			}
		}
		
		private	Columns							columns;
		/// <summary>
		/// This field is only assigned in CanOpenViewError, so OpenViewShowData and Refresh rely on
		/// that having run first.
		/// </summary>
		private	InterClubCalculator				calculator;
		private	DropDownList<string>	trophy;
		private	GridNoData						grid;
		
		public InterClubResultsViewBase(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}
		
		protected override void DelayedBuild()
		{
			trophy = new DropDownList<string>(this);
			trophy.Label = "Trophy";
			trophy.ChangeDelegate = ChangeTrophy;
	
			columns = new Columns();
			grid = new GridNoData(this, columns.NumberColumns);
	    }
		
		/// <summary>
		/// On top of the base checks, the view is offered only when the combined event has a club
		/// type and the event carries non-empty inter-club configuration text.
		/// </summary>
		protected override bool CanShowView()
		{
			var canShowView = base.CanShowView();
			var data = DataTableCacheGet;
			var theEvent = data.Event;
			if (theEvent.CombinedEvent.ClubType == null || string.IsNullOrEmpty(theEvent.InterClubConfigRaw))
			{
				canShowView = false;
			}
			
			return canShowView;
		}
  
		protected override string CanOpenViewError()
		{
			var canOpenViewError = base.CanOpenViewError();
			var data = DataTableCacheGet;
			var theEvent = data.Event;
			// The calculator is rebuilt every time opening is checked, replacing any earlier
			// instance. A configuration error message replaces any error returned by the base
			// class.
			calculator = new InterClubCalculator(theEvent);

			if (calculator.ConfigErrors.Length > 0)
			{
				canOpenViewError = calculator.ConfigErrorsMessage;
			} 

			return canOpenViewError;
		}
		
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			var trophyList = new List<string>();
			foreach (var interClubTrophyConfig in calculator.Results)
			{
				trophyList.Add(interClubTrophyConfig.Name);
			}
			
			// Trophy names are listed in the order of calculator.Results. Refresh finds the chosen
			// trophy by name with Array.Find, so two trophies with the same name would resolve to
			// the first.
			trophy.SetDataDirect(trophyList.ToArray());
			Refresh();
		}
		
		private void ChangeTrophy()
		{
			Refresh();
		}
		
		/// <summary>
		/// Rebuilds the whole grid from scratch. With no trophy selected, the calculator is not
		/// refreshed and the result stays null. The scorers and time columns are then hidden, the
		/// score column is titled Score and the grid is set to zero rows.
		/// </summary>
		public void Refresh()
		{
			InterClubCalculator.InterClubTrophyResult selectedTrophyResult = null;
			if (trophy.ValueSelected)
			{
				// Results are recalculated at the subclass's ticking time before the lookup; in
				// this class that time is null.
				calculator.RefreshResults(CommentaryTickingTime);
				selectedTrophyResult = Array.Find(calculator.Results, findTrophy => findTrophy.Name == trophy.Value);
			}
			
			var titles = new string[columns.NumberColumns];
			var hides = new bool[columns.NumberColumns];
			var widths = new int[columns.NumberColumns];
			var alignRight = new bool[columns.NumberColumns];
			for (var columnNo = 0; columnNo < columns.NumberColumns; columnNo++)
			{
				titles[columnNo] = ColumnTitle(selectedTrophyResult, columnNo);
				hides[columnNo] = !ColumnApplicable(selectedTrophyResult, columnNo);
				widths[columnNo] = ColumnWidth(columnNo);
				alignRight[columnNo] = ColumnRightAlign(columnNo);
			}

			grid.SetTitles(titles);
			grid.SetColumnHides(hides);
			grid.setColumnWidths(widths);
			grid.SetColumnRightAligns(alignRight);

			var rows = new List<GridNoData.GridNoDataRow>();
			if (selectedTrophyResult != null)
			{
				// One row is added per team, in the order Results() returns them, and every cell
				// in the row uses the colour ForeColour gives for that team.
				var teams = selectedTrophyResult.Results();
				foreach (var team in teams)
				{
					var foreColor = ForeColour(team);
					var cells = new GridCell[columns.NumberColumns];
					for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++)
					{
						cells[columnNo] = new GridCell(ColumnValue(team, columnNo), foreColor, null, null, null);
					}

					rows.Add(new GridNoData.GridNoDataRow(cells));
				}
			}

			grid.SetData(rows.ToArray());
		}

		private string ColumnTitle(InterClubCalculator.InterClubTrophyResult trophyResult, int columnNo)
		{
			if (columnNo == columns.Position.Number)
			{
				return "Position";
			}
			if (columnNo == columns.Club.Number)
			{
				return DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
			}
			if (columnNo == columns.NumberScorers.Number)
			{
				// The title comes from the trophy and is blank without one; ColumnApplicable hides
				// the column whenever this label is empty.
				return trophyResult == null ? String.Empty : trophyResult.NumberScorersLabel;
			}
			if (columnNo == columns.Score.Number)
			{
				// A time-scored trophy titles its score column Time; the separate Time column is
				// governed by ShouldShowTime instead.
				return (trophyResult != null && trophyResult.ScoreIsTime) ? "Time" : "Score";
			}
			if (columnNo == columns.Time.Number)
			{
				return "Time";
			}

			return String.Empty;
		}

		private bool ColumnApplicable(InterClubCalculator.InterClubTrophyResult trophyResult, int columnNo)
		{
			if (columnNo == columns.Position.Number)
			{
				return true;
			}
			if (columnNo == columns.Club.Number)
			{
				return true;
			}
			if (columnNo == columns.NumberScorers.Number)
			{
				return (trophyResult != null && !String.IsNullOrEmpty(trophyResult.NumberScorersLabel));
			}
			if (columnNo == columns.Score.Number)
			{
				return true;
			}
			if (columnNo == columns.Time.Number)
			{
				return (trophyResult != null && trophyResult.ShouldShowTime);
			}

			return false;
		}
		
		/// <summary>
		/// Fixed width per column; an unmatched column number gets 0.
		/// </summary>
		private int ColumnWidth(int columnNo)
		{			
			if (columnNo == columns.Position.Number)
			{
				return 50;
			}
			if (columnNo == columns.Club.Number)
			{
				return 150;
			}
			if (columnNo == columns.NumberScorers.Number)
			{
				return 50;
			}
			if (columnNo == columns.Score.Number)
			{
				return 100;
			}
			if (columnNo == columns.Time.Number)
			{
				return 100;
			}

			return 0;
		}
		
		/// <summary>
		/// Only the numeric columns (scorers, score and time) are right-aligned.
		/// </summary>
		private bool ColumnRightAlign(int columnNo)
		{
			if ((columnNo == columns.NumberScorers.Number) 
				|| (columnNo == columns.Score.Number) 
				|| (columnNo == columns.Time.Number))
			{
				return true;
			}
			
			return false;
		}
		
		private string ColumnValue(InterClubCalculator.InterClubTrophyResult.InterClubTeam team, int columnNo)
		{
			if (columnNo == columns.Position.Number)
			{
				// A null position is shown as an empty cell.
				return team.Position == null ? String.Empty : team.Position.ToString();
			}
			if (columnNo == columns.Club.Number)
			{
				return team.Name;
			}
			if (columnNo == columns.NumberScorers.Number)
			{
				// Shows the length of the team's scorers array, so a team with no scorers shows 0.
				return team.Scorers.Length.ToString();
			}
			if (columnNo == columns.Score.Number)
			{
				return team.ScoreForDisplay(false).Result;
			}
			if (columnNo == columns.Time.Number)
			{
				// The cell is blank when the display score has no time; otherwise the combined
				// event's elapsed-time formatter formats it.
				return team.ScoreForDisplay(false).Time == null ? String.Empty : DataTableCacheGet.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, team.ScoreForDisplay(false).Time);
			}
			
			return String.Empty;
		}

		/// <summary>
		/// Refresh reads this hook only when a trophy is selected. It is null here and overridden
		/// by the certainty view.
		/// </summary>
		protected virtual CommentaryData.TickingTime? CommentaryTickingTime
		{
			get { return null; }
		}

		/// <summary>
		/// Row colour hook; in this class it returns null for every team.
		/// </summary>
		protected virtual Color? ForeColour(InterClubCalculator.InterClubTrophyResult.InterClubTeam team)
		{
			return null;
		}
	}
	
	

	public class InterClubResultsView : InterClubResultsViewBase
	{
		public InterClubResultsView(SiTiming application, View parentView) : base(application, parentView)
		{
		}
		
		public override string GetName()
		{
			return "Inter-Club Results";
		}
	}
	
	public class InterClubPrizegivingCertaintyView : InterClubResultsViewBase
	{
		/// <summary>
		/// Passed to TimeNowTimeOfDay, and also selects the test view name and the extra licence
		/// requirement.
		/// </summary>
		private bool testing;
		private DataLabel lastRefreshTime;

		public InterClubPrizegivingCertaintyView(SiTiming application, View parentView, bool testing) : base(application, parentView)
		{
			this.testing = testing;
		}
      
		public override string GetName()
		{
			return testing ? "Inter-Club PG Certainty (Test)" : "Inter-Club Prizegiving Certainty";
		}

		/// <summary>
		/// The refresh label is constructed before the base controls are built.
		/// </summary>
		protected override void DelayedBuild()
		{
			lastRefreshTime = new DataLabel(this);
			base.DelayedBuild();
		}

		protected override bool CanShowView()
		{
			var canShowView = base.CanShowView();
			// The test variant also requires the licence to include the Venus product.
			if (testing && !Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Venus))
			{
				canShowView = false;
			}
			
			return canShowView;
		}
  
		protected override string CanOpenViewError()
		{
			// These checks run only when the base checks found no error, so inter-club
			// configuration errors take priority. Each course variant with no finish control adds
			// an error. The finish controls' masters are then collected, and every one not flagged
			// for interim results adds a further error. All errors are joined one per line.
			var canOpenViewError = base.CanOpenViewError();
			if (string.IsNullOrEmpty(canOpenViewError))
			{
				var errors = new List<string>();

				var controlMastersDone = new List<ControlMaster>();
				var data = DataTableCacheGet;
				var theEvent = data.Event;
				var courses = Course.GetCoursesForEvent(theEvent);
				foreach (var course in courses)
				{
					foreach (var variant in course.Variants)
					{
						var controlAssignment = variant.FinishControl;
						if (controlAssignment == null)
						{
							errors.Add(variant.VariantNameIncCourse + " has no finish.");
							continue;
						}

						var controlMaster = controlAssignment.ControlMaster;
						// A control master used as the finish of several variants is collected,
						// and so reported, only once.
						if (controlMastersDone.Contains(controlMaster))
						{
							continue;
						}

						controlMastersDone.Add(controlMaster);
					}
				}

				foreach (var controlMaster in controlMastersDone)
				{
					if (!controlMaster.InterimResults)
					{
						errors.Add(theEvent.ControlNamingModel.ControlMasterNameLong(controlMaster) + " is not flagged for Interim Results.");
					}
				}

				if (errors.Count > 0)
				{
					canOpenViewError = String.Join("\r\n", errors.ToArray());
				}
			}

			return canOpenViewError;
		}

		protected override CommentaryData.TickingTime? CommentaryTickingTime
		{
			get
			{
				// Reading this property has a side effect. It reads the current time of day,
				// passing the testing flag, and writes that time to the last-refreshed label
				// before returning it as a ticking time. Refresh reads it once per refresh with a
				// trophy selected, so the label tracks the last recalculation.
				var theEvent = DataTableCacheGet.Event;
				var recordTime = theEvent.TimeNowTimeOfDay(testing);
				lastRefreshTime.Text = "Last Refreshed: " + theEvent.FormatTimespanTimeOfDay(TimeFormatType.Display, recordTime, false);

				return new CommentaryData.TickingTime(recordTime, false);
			}
		}

		protected override Color? ForeColour(InterClubCalculator.InterClubTrophyResult.InterClubTeam team)
		{
			var foreColor = base.ForeColour(team);
			// Teams flagged AnyActive are drawn blue; all others keep the base colour.
			if (team.AnyActive)
			{
				foreColor = Color.Blue;
			}

			return foreColor;
		}
	}
}
