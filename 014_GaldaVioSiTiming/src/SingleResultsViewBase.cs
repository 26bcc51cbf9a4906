/*
 * Generic base for views that rank entries for one selected item of type T, chosen from a
 * drop-down filled by the subclass through GetResultsThings. The scope is one selected course or
 * class, or all courses. A course or class change makes RefreshResultsThings rebuild the
 * drop-down. Refresh then gathers and filters entries and hands them to the subclass's GetResults,
 * with GetResultTime supplying the time column. The column layout depends on the event's visible
 * custom fields, so OpenViewShowData rebuilds columns and must run before Refresh. The
 * settingResultThingOnRefresh flag keeps the drop-down's change handler quiet while the list is
 * being rebuilt in code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
	public abstract class SingleResultsViewBase<T> : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
	{
		/// <summary>
		/// Stays null until OpenViewShowData builds it for the current event. Refresh and the
		/// column lookup methods read it.
		/// </summary>
		private Columns columns;

		private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
		private CourseClassResultsSelectionControl courseClassSelector;
		private DropDownList<T> resultThing;
		private GridNoData results;
		/// <summary>
		/// True only while RefreshResultsThings is resetting the drop-down, so that
		/// ChangeResultThing ignores those changes.
		/// </summary>
		private bool settingResultThingOnRefresh;


		public SingleResultsViewBase(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
			courseClassSelector = new CourseClassResultsSelectionControl(this, courseClassSelectionHelper, true);
			courseClassSelector.ChangeCourseClass = ChangeCourseClass;
			courseClassSelector.Selections.ChangeSelection = ChangeSelection;

			resultThing = new DropDownList<T>(this);
			resultThing.Label = ResultsName;
			resultThing.ChangeDelegate = ChangeResultThing;

			// Subclass hook, called after the drop-down exists and before the grid is created.
			CreateExtraSelectionControls();

			// The grid is first built with the column count for zero custom fields.
			// OpenViewShowData resizes it with Redimension once the real count is known.
			results = new GridNoData(this, new Columns(0).NumberColumns);
		}

		protected abstract string ResultsName { get; }

		public override string GetName()
		{
			return "Single " + ResultsName + " Results";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			// The custom field count decides how many columns the repeating CustomFields block
			// takes. For example, two visible custom fields give two custom columns, each titled
			// with its field's name.
			columns = new Columns(base.DataTableCacheGet.Event.CombinedEvent.VisibleCustomFields.Length);
			results.Redimension(columns.NumberColumns);

			int[] colWidths = new int[columns.NumberColumns];
			for (int i = 0; i < columns.NumberColumns; i++)
			{
				colWidths[i] = ColumnWidth(i);
			}
			results.setColumnWidths(colWidths);

			// Courses must be loaded before Configure and RefreshResultsThings, both of which use
			// the helper's course data.
			courseClassSelectionHelper.GetCourses();
			courseClassSelector.Configure();

			RefreshResultsThings();
			Refresh();
		}

		private void ChangeCourseClass(ICourseClass courseClass)
		{
			// A new course or class can change which items are valid, so the drop-down is rebuilt
			// before the grid is refreshed.
			RefreshResultsThings();
			Refresh();
		}

		private void ChangeSelection()
		{
			Refresh();
		}

		private void ChangeResultThing()
		{
			// Changes reported while RefreshResultsThings is rebuilding the drop-down are ignored.
			// That method calls RefreshExtraSelectionControls itself once the value is settled.
			if (!settingResultThingOnRefresh)
			{
				RefreshExtraSelectionControls(courseClassSelector.CourseClass, resultThing.Value);
				Refresh();
			}
		}

		private void RefreshResultsThings()
		{
			settingResultThingOnRefresh = true;
			bool selected = resultThing.ValueSelected;
			// The previous choice is remembered so it can be re-selected if the new scope still
			// offers it.
			T prevResultThing = resultThing.ValueSelected ? resultThing.Value : default(T);

			List<T> validResultsThings = new List<T>();
			bool valueFound = false;

			Course[] courses;
			// With a course or class selected only its course is scanned; otherwise all courses
			// are.
			if (courseClassSelector.CourseClass != null)
				courses = new Course[] { courseClassSelector.CourseClass.CourseDetails };
			else
				courses = courseClassSelectionHelper.AllCourses;

			foreach (Course course in courses)
			{
				foreach (T resultsThing in GetResultsThings(course))
				{
					// Contains uses Equals, so an item offered by several courses appears only
					// once.
					if (!validResultsThings.Contains(resultsThing))
						validResultsThings.Add(resultsThing);
					if (selected && resultsThing.Equals(prevResultThing))
						valueFound = true;
				}
			}

			T[] results = validResultsThings.ToArray();
			// The subclass is told whether items from more than one course are being mixed.
			SortResultsThings(results, courses.Length > 1);
			resultThing.SetDataDirect(results);

			// The previous selection is restored only if a scanned course still offers it;
			// otherwise the value is set to default(T).
			if (!valueFound)
				resultThing.Value = default(T);
			else
				resultThing.Value = prevResultThing;

			// The flag is cleared first, so later user changes to the drop-down are handled
			// normally.
			settingResultThingOnRefresh = false;
			RefreshExtraSelectionControls(courseClassSelector.CourseClass, resultThing.Value);
		}
		
		protected abstract T[] GetResultsThings(Course course);

		protected abstract void SortResultsThings(T[] resultsThings, bool multipleCourses);


		public void Refresh()
		{
			List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();

			// With no item selected, an empty row set is passed to SetData, which clears the grid.
			if (resultThing.ValueSelected)
			{
				Event eventObj = base.DataTableCacheGet.Event;

				string[] titles = new string[columns.NumberColumns];
				bool[] hides = new bool[columns.NumberColumns];
				for (int i = 0; i < columns.NumberColumns; i++)
				{
					titles[i] = ColumnTitle(eventObj, i);
					// Columns that do not apply to this event or selection are hidden rather than
					// removed, so column numbers stay fixed.
					hides[i] = !ColumnApplies(eventObj, i);
				}
				results.SetTitles(titles);
				results.SetColumnHides(hides);

				EntryEvent[] entries;
				if (courseClassSelector.CourseClass != null)
				{
					entries = courseClassSelector.CourseClass.GetEntries(null);
				}
				else
				{
					List<EntryEvent> allEntries = new List<EntryEvent>();
					foreach (Course course in courseClassSelectionHelper.AllCourses)
					{
						// Across all courses, only entries from courses that offer the selected
						// item are included.
						if (new List<T>(GetResultsThings(course)).Contains(resultThing.Value))
							allEntries.AddRange(course.GetEntries(null));
					}
					entries = allEntries.ToArray();
				}

				// Filters run in order: categories first, then handicap-only when selected, then
				// non-eligible entries removed unless they are to be shown as non-competitive.
				entries = Entry.FilterCategories(entries, courseClassSelector.Selections.Categories);
				if (courseClassSelector.Selections.Handicap)
					entries = Entry.FilterHandicapOnly(entries);
				if (courseClassSelector.Selections.Eligibility != null && !courseClassSelector.Selections.Eligibility.IncludeNonEligibleAsNonComp)
					entries = EntryEvent.FilterEntriesForNonEligible(entries, courseClassSelector.Selections.Eligibility.Field);

				// The subclass decides which of the filtered entries become results and in what
				// order they appear.
				foreach (EntryEvent entryEvent in GetResults(entries, courseClassSelector.Selections.Handicap, courseClassSelector.Selections.Eligibility, resultThing.Value))
				{
					// The row array is sized from the grid's column count, and each column defined
					// in columns is filled.
					string[] values = new string[results.getColumnCount()];
					for (int i = 0; i < columns.NumberColumns; i++)
					{
						values[i] = ColumnValue(entryEvent, i);
					}
					rows.Add(new GridNoData.GridNoDataRow(values));
				}
			}

			results.SetData(rows.ToArray());
		}

		private string ColumnTitle(Event eventObj, int columnNo)
		{
			// For a custom field column, the column number is converted to an index into
			// VisibleCustomFields, and that field's name is the title.
			if (columns.CustomFields.ContainsColumnNo(columnNo))
				return eventObj.CombinedEvent.VisibleCustomFields[columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)].CustomFieldName;

			if (columnNo == columns.Position.Number)
				return "Pos.";
			if (columnNo == columns.BibNumber.Number)
				return EntryEvent.BibNumberTypeLabel(eventObj, true);
			if (columnNo == columns.Name.Number)
				return "Name";
			if (columnNo == columns.Club.Number)
			{
				if (eventObj.CombinedEvent.ClubType != null)
					return eventObj.CombinedEvent.ClubType.Label;
				return string.Empty;
			}
			if (columnNo == columns.Country.Number)
				return "Country";
			if (columnNo == columns.Course.Number)
				return "Course";
			if (columnNo == columns.Class.Number)
				return "Class";
			if (columnNo == columns.Category.Number)
			{
				if (eventObj.CombinedEvent.CategoryType != null)
					return eventObj.CombinedEvent.CategoryType.Label;
				return string.Empty;
			}
			if (columnNo == columns.Time.Number)
				return "Time";
			if (columnNo == columns.TimeBehind.Number)
				return "Behind";

			return string.Empty;
		}

		private bool ColumnApplies(Event eventObj, int columnNo)
		{
			if (columns.CustomFields.ContainsColumnNo(columnNo))
				return true;

			if (columnNo == columns.Position.Number)
				return true;
			if (columnNo == columns.BibNumber.Number)
				return eventObj.BibNumberApplies(true);
			if (columnNo == columns.Name.Number)
				return true;
			if (columnNo == columns.Club.Number)
				return eventObj.CombinedEvent.ClubType != null;
			if (columnNo == columns.Country.Number)
				return eventObj.CombinedEvent.UseCountry;
			// The Course column only appears when all courses are shown and there is more than one
			// course.
			if (columnNo == columns.Course.Number)
				return courseClassSelector.CourseClass == null && courseClassSelectionHelper.AllCourses.Length > 1;
			if (columnNo == columns.Class.Number)
			{
				// Across all courses, the Class column appears when any true classes exist. For a
				// single selection, the selector decides.
				if (courseClassSelector.CourseClass == null)
					return Class.AreAnyTrueClasses(courseClassSelectionHelper.AllClasses);
				else
					return courseClassSelector.ShowClassName;
			}
			if (columnNo == columns.Category.Number)
				return eventObj.CombinedEvent.CategoryType != null;
			if (columnNo == columns.Time.Number)
				return true;
			if (columnNo == columns.TimeBehind.Number)
				return true;

			return false;
		}

		private int ColumnWidth(int columnNo)
		{
			if (columns.CustomFields.ContainsColumnNo(columnNo))
				return 150;

			if (columnNo == columns.Position.Number)
				return 50;
			if (columnNo == columns.BibNumber.Number)
				return 60;
			if (columnNo == columns.Name.Number)
				return 150;
			if (columnNo == columns.Club.Number)
				return 150;
			if (columnNo == columns.Country.Number)
				return 50;
			if (columnNo == columns.Course.Number)
				return 60;
			if (columnNo == columns.Class.Number)
				return 60;
			if (columnNo == columns.Category.Number)
				return 60;
			if (columnNo == columns.Time.Number)
				return 100;
			if (columnNo == columns.TimeBehind.Number)
				return 100;

			return 0;
		}

		private string ColumnValue(EntryEvent result, int columnNo)
		{
			if (columns.CustomFields.ContainsColumnNo(columnNo))
				return result.Entry.GetManualValueAsString(result.Event.CombinedEvent.VisibleCustomFields[columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)]);

			if (columnNo == columns.Position.Number)
			{
				if (result.Position != null)
					return result.Position.ToString();
				else
					return string.Empty;
			}
			if (columnNo == columns.BibNumber.Number)
				return result.BibNumberForDisplay(true).Number;
			if (columnNo == columns.Name.Number)
				return result.Entry.NameForDisplay;
			if (columnNo == columns.Club.Number)
				return result.Club;
			if (columnNo == columns.Country.Number)
				return result.Country;
			if (columnNo == columns.Course.Number)
				return result.Class.Course.Name;
			if (columnNo == columns.Class.Number)
				return result.Class.Name;
			if (columnNo == columns.Category.Number)
				return result.Entry.Category;
			// The time depends on the selected item and is formatted by the subclass.
			if (columnNo == columns.Time.Number)
				return GetResultTime(result, resultThing.Value);
			// The time behind is always formatted as a time.
			if (columnNo == columns.TimeBehind.Number)
				return result.Event.CombinedEvent.FormatTimeBehind(result.TimeBehind, TimeBehindSettings.AsTime);

			return string.Empty;
		}

		protected abstract EntryEvent[] GetResults(EntryEvent[] results, bool isHandicap, EligibilityFieldResult eligibility, T resultThing);

		protected abstract string GetResultTime(EntryEvent result, T resultThing);


		/// <summary>
		/// Optional hooks. CreateExtraSelectionControls runs during DelayedBuild.
		/// RefreshExtraSelectionControls runs whenever the drop-down value is settled or changed by
		/// the user.
		/// </summary>
		protected virtual void CreateExtraSelectionControls()
		{
		}

		protected virtual void RefreshExtraSelectionControls(ICourseClass selectedCourseClass, T selectedResultsThing)
		{
		}


		/// <summary>
		/// Column layout in which the repeating CustomFields block sits between Country and Course.
		/// The lookup methods match on Number or on the repeating range.
		/// </summary>
		private class Columns : ColumnsBase
		{
			public Columns(int numCustomFields)
				: base(false)
			{
				Position = new Column(columns);
				BibNumber = new Column(columns);
				Name = new Column(columns);
				Club = new Column(columns);
				Country = new Column(columns);
				CustomFields = new RepeatingColumn(columns, numCustomFields);
				Course = new Column(columns);
				Class = new Column(columns);
				Category = new Column(columns);
				Time = new Column(columns);
				TimeBehind = new Column(columns);
			}

			public Column Position { get; private set; }

			public Column BibNumber { get; private set; }

			public Column Name { get; private set; }

			public Column Club { get; private set; }

			public Column Country { get; private set; }

			public RepeatingColumn CustomFields { get; private set; }

			public Column Course { get; private set; }

			public Column Class { get; private set; }

			public Column Category { get; private set; }

			public Column Time { get; private set; }

			public Column TimeBehind { get; private set; }
		}
	}
}
