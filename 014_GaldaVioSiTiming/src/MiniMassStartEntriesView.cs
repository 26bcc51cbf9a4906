/*
 * Lists the entries recorded at a mini-mass start in a grid, with a choice of sort order, a delete
 * button on each row and a Delete All action. DelayedBuild creates the sort drop-down and the
 * grid. OpenViewShowData fills the sort choices from the current event and then calls Refresh,
 * which lays out the columns, fetches the starters, sorts them and loads the rows. The
 * MiniMassStart setter must be called before the view is shown, because Refresh and DeleteAll read
 * that field. Both delete paths run inside a database transaction and then call Refresh again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
	public class MiniMassStartEntriesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
	{
		#region Fields

		/// <summary>
		/// Static, so every instance of this view shares one set of column numbers; ColumnTitle,
		/// ColumnWidth, ColumnApplicable and ColumnValue all compare against these numbers.
		/// </summary>
		private static Columns columns = new Columns();

		/// <summary>
		/// Set only through the MiniMassStart property and null until then; Refresh and DeleteAll
		/// call GetStarters on it.
		/// </summary>
		private MiniMassStart miniMassStart;

		private DropDownList<EntryEvent.SortOrder> sortOrder;
		private Grid<MiniMassStartEntry>           punches;

		#endregion
		#region Constructors

		public MiniMassStartEntriesView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		#endregion
		#region Specialisation of Overrides

		protected override void DelayedBuild()
		{
			sortOrder        = new DropDownList<EntryEvent.SortOrder>(this);
			// ChangeSortOrder re-runs Refresh, so choosing a new sort order rebuilds the whole
			// grid.
			sortOrder.BlankMode     = DropDownListBlankMode.PickFirstOnClear;
			sortOrder.Label         = "Sort by";
			sortOrder.ChangeDelegate = ChangeSortOrder;

			punches = new Grid<MiniMassStartEntry>(this, columns.NumberColumns);
			// The drill-down acts as a per-row delete button: each GridRow carries its
			// MiniMassStartEntry, and that entry is passed to Delete.
			punches.DrillDownImage    = "Delete.gif";
			punches.DrillDownDelegate = Delete;
		}

		/// <summary>
		/// Copies the base actions and appends Delete All, so the inherited actions stay and come
		/// first.
		/// </summary>
		protected override View.Action[] Actions => (new List<View.Action>(base.Actions)
		{
			new View.Action("Delete All", "DeleteAll.gif", DeleteAll)
		}).ToArray();

		public override string GetName()
		{
			return "Mini-Mass Start Entries";
		}

		/// <summary>
		/// Only courses whose start includes the MiniMass time precedence are accepted.
		/// </summary>
		public bool CourseAllowed(Course course)
		{
			return course.StartContainsPrecedence(TimePrecedence.MiniMass);
		}

		#endregion

		#region Specialisation of View

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event e = DataTableCacheGet.Event;

			var choices = new List<DropDownList<EntryEvent.SortOrder>.DropDownListData>();

			// The bib-number choice is offered only when bib numbers apply, and Name is always
			// added, so the list has one or two entries.
			if(e.BibNumberApplies(false))
			{
				choices.Add(new DropDownList<EntryEvent.SortOrder>.DropDownListData(EntryEvent.BibNumberTypeLabel(e, false), EntryEvent.SortOrder.BibNumber));
			}
			choices.Add(new DropDownList<EntryEvent.SortOrder>.DropDownListData("Name", EntryEvent.SortOrder.Name));
			sortOrder.Data = choices.ToArray();

			// Refresh reads sortOrder.Value, so the choices must be set before this call.
			Refresh();
		}
		private void Refresh()
		{
			Event e = DataTableCacheGet.Event;

			// Each column gets a title, width and hide flag. Columns that do not apply are hidden
			// rather than removed, so column indexes stay the same as those ColumnValue uses.
			string[] titles      = new string[columns.NumberColumns];
			int[]    columnWidth = new int[columns.NumberColumns];
			bool[]   columnHide  = new bool[columns.NumberColumns];
			for(int i=0; i<columns.NumberColumns; i++)
			{
				titles[i]      = this.ColumnTitle(i);
				columnWidth[i] = this.ColumnWidth(i);
				columnHide[i]  = !this.ColumnApplicable(i);
			}
			punches.Titles = titles;
			punches.setColumnWidths(columnWidth);
			punches.SetColumnHides(columnHide);

			// Fetch data
			MiniMassStartEntry[] starters = miniMassStart.GetStarters();

			// The sorter uses a single key, the selected order, and compares the starters'
			// EntryEvents. Array.Sort is not stable, so starters with equal keys may come out in
			// any order.
			var entrySorter = new EntryEvent.EntryEventSorter(e, new EntryEvent.SortOrder[]{sortOrder.Value});
			Array.Sort(starters, (x, y) => entrySorter.Compare(x.EntryEvent, y.EntryEvent));

			var records = new List<Grid<MiniMassStartEntry>.GridRow>();
			foreach(MiniMassStartEntry starter in starters)
			{
				// One colour per starter, based on its punch status, applied to every cell in that
				// row.
				Color colourForeground = PunchDataHelper.StatusColour(starter.PunchStatus);
				var row = new GridCell[columns.NumberColumns];
				for(int i=0; i<columns.NumberColumns; i++)
				{
					row[i] = ColumnValue(starter, colourForeground, i);
				}
				records.Add(new Grid<MiniMassStartEntry>.GridRow(starter, row));
			}
			punches.SetData(records.ToArray());
		}
		private void ChangeSortOrder()
		{
			this.Refresh();
		}

		private string ColumnTitle(int columnNo)
		{
			if(columnNo == MiniMassStartEntriesView.columns.Name.Number)         return "Name";
			// Uses the same label as the bib-number choice in the sort drop-down.
			if(columnNo == MiniMassStartEntriesView.columns.BibNumber.Number)    return EntryEvent.BibNumberTypeLabel(DataTableCacheGet.Event, false);
			if(columnNo == MiniMassStartEntriesView.columns.RelayTeam.Number)    return "Relay Team";
			if(columnNo == MiniMassStartEntriesView.columns.Club.Number)
			{
				Event e = DataTableCacheGet.Event;
				// Gives an empty title when the combined event has no club type; ColumnApplicable
				// hides the column in that case.
				return (e.CombinedEvent.ClubType != null ? e.CombinedEvent.ClubType.Label : string.Empty);
			}
			if(columnNo == MiniMassStartEntriesView.columns.Country.Number)      return "Country";
			if(columnNo == MiniMassStartEntriesView.columns.CourseClass.Number)  return "Course/Class";
			if(columnNo == MiniMassStartEntriesView.columns.Result.Number)       return "Result";

			return string.Empty;
		}
		private int ColumnWidth(int columnNo)
		{
			if(columnNo == MiniMassStartEntriesView.columns.Name.Number)         return 200;
			if(columnNo == MiniMassStartEntriesView.columns.BibNumber.Number)    return  60;
			if(columnNo == MiniMassStartEntriesView.columns.RelayTeam.Number)    return 150;
			if(columnNo == MiniMassStartEntriesView.columns.Club.Number)         return 120;
			if(columnNo == MiniMassStartEntriesView.columns.Country.Number)      return  50;
			if(columnNo == MiniMassStartEntriesView.columns.CourseClass.Number)  return 200;
			if(columnNo == MiniMassStartEntriesView.columns.Result.Number)       return 180;
			// Unknown column numbers get width 0, a blank title and are hidden.
			return 0;
		}
		private bool ColumnApplicable(int columnNo)
		{
			if(columnNo == MiniMassStartEntriesView.columns.Name.Number)         return true;
			if(columnNo == MiniMassStartEntriesView.columns.BibNumber.Number)    return DataTableCacheGet.Event.BibNumberApplies(false);
			if(columnNo == MiniMassStartEntriesView.columns.RelayTeam.Number)    return DataTableCacheGet.Event.IsRelay;
			if(columnNo == MiniMassStartEntriesView.columns.Club.Number)         return (DataTableCacheGet.Event.CombinedEvent.ClubType != null);
			if(columnNo == MiniMassStartEntriesView.columns.Country.Number)      return DataTableCacheGet.Event.CombinedEvent.UseCountry;
			if(columnNo == MiniMassStartEntriesView.columns.CourseClass.Number)  return true;
			if(columnNo == MiniMassStartEntriesView.columns.Result.Number)       return true;
			return false;
		}
		private GridCell ColumnValue(MiniMassStartEntry starter, Color foreColour, int columnNo)
		{
			if(columnNo == MiniMassStartEntriesView.columns.Name.Number)         return new GridCell(starter.EntryEvent.Entry.NameForDisplay, foreColour);
			if(columnNo == MiniMassStartEntriesView.columns.BibNumber.Number)    return Application.GridCellDisplayBibNumber(starter.EntryEvent.BibNumberForDisplay(false), foreColour);
			// RelayTeam is read only for relay events; other events get an empty cell.
			if(columnNo == MiniMassStartEntriesView.columns.RelayTeam.Number)    return (DataTableCacheGet.Event.IsRelay ? new GridCell(starter.EntryEvent.RelayTeam.TeamName, foreColour) : GridCell.Empty);
			if(columnNo == MiniMassStartEntriesView.columns.Club.Number)         return new GridCell(starter.EntryEvent.Club, foreColour);
			if(columnNo == MiniMassStartEntriesView.columns.Country.Number)      return new GridCell(starter.EntryEvent.Country, foreColour);
			if(columnNo == MiniMassStartEntriesView.columns.CourseClass.Number)
			{
				// Builds the label from the course name, adding "/" and the class name when the
				// class should print its name. For example, course "Long" with class "M21" gives
				// "Long/M21". With no class the cell is empty.
				string courseClassLabel = string.Empty;
				if(starter.EntryEvent.Class != null)
				{
					courseClassLabel = starter.EntryEvent.Class.Course.Name;
					if(starter.EntryEvent.Class.ShouldPrintClassName) courseClassLabel = courseClassLabel + @"/" + starter.EntryEvent.Class.Name;
				}
				return new GridCell(courseClassLabel, foreColour);
			}
			// The result text is shown only when the entry has result data.
			if(columnNo == MiniMassStartEntriesView.columns.Result.Number)       return (starter.EntryEvent.GotResultData ? new GridCell(starter.EntryEvent.ResultValue(true, null, true), foreColour) : GridCell.Empty);
			return GridCell.Empty;
		}
		private void Delete(MiniMassStartEntry starter)
		{
			// Asks for confirmation first. The punches are deleted in a transaction, and Refresh
			// is passed as the follow-up delegate so the grid is reloaded.
			Application.ShowQuestion("Delete all the punches for this Entry from the Mini-Mass Start?",
			                         delegate
									 {
										 RunTransactionShowError(delegate(DataTransaction transaction)
			                                                     {
			                                                     	starter.DeletePunches(transaction);
			                                                     },
			                                                     Refresh);
									 });

		}
		private void DeleteAll()
		{
			// Fetches the starters again rather than using the grid rows. Any exception from the
			// transaction is captured instead of thrown, so Refresh still runs before the
			// exception is logged.
			Application.ShowSuperQuestion("Delete all the punches at the Mini-Mass Start Control for all Entries shown?", delegate
			{
			  Exception exception = null;
			  Application.Database.RunTransaction(delegate(DataTransaction transaction)
			  {
			    foreach(MiniMassStartEntry starter in miniMassStart.GetStarters())
			    {
			      starter.DeletePunches(transaction);
			    }
			  },
			  null,
			  delegate(Exception e)
			  {
			    exception = e;
			  });
			  Refresh();
			  if(exception != null)
			  {
			    Application.LogException(exception);
			  }
			});
		}

		#endregion
		#region Property Accessors

		/// <summary>
		/// Write-only; it must be set before the view opens.
		/// </summary>
		public MiniMassStart MiniMassStart
		{
			set { miniMassStart = value; }
		}
		/// <summary>
		/// Explicit interface implementation that exposes the inherited DataTableCacheGet to
		/// ICourseTypeRestrictedView callers.
		/// </summary>
		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
		{
			get { return DataTableCacheGet; }
		}

		#endregion

		#region Type 'Columns'

		/// <summary>
		/// Holds one Column per grid column; the base class supplies the numbering and
		/// NumberColumns.
		/// </summary>
		private class Columns : ColumnsBase
		{
			public Columns()
				: base(false)
			{
				Name        = new Column(columns);
				BibNumber   = new Column(columns);
				RelayTeam   = new Column(columns);
				Club        = new Column(columns);
				Country     = new Column(columns);
				CourseClass = new Column(columns);
				Result      = new Column(columns);
			}

			public Column Name        { get; private set; }
			public Column BibNumber   { get; private set; }
			public Column RelayTeam   { get; private set; }
			public Column Club        { get; private set; }
			public Column Country     { get; private set; }
			public Column CourseClass { get; private set; }
			public Column Result      { get; private set; }
		}

		#endregion
	}
}
