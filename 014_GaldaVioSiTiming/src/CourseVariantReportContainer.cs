/*
 * Builds the variants report in two forms: an on-screen view with a course selector and a sort
 * drop-down, and a print job with one group for each course that has more than one variant. Both
 * forms share the static helpers. VariantReportColumns lays out fixed bib number, class, name,
 * club, country and result columns followed by a repeating variant column, and separate functions
 * give each column's visibility, title and cell text by comparing the column number. For each
 * entry, FindVariantPtr finds the course variant whose name equals the entry's result variant
 * name, and the cell under that variant shows "X". Both forms fill their sort drop-down from
 * GetStandardVariantReportSortOrderData.
 */
using System;
using System.Collections.Generic;
using WinBase = GaldaVio.WinBase;
using Base = GaldaVio.Base;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Views to show the entries on each course with variants, marking the variant each entry ran
	/// </summary>
	public static class CourseVariantReportContainer
	{
		/// <summary>
		/// Bib-number choices appear only when BibNumberApplies(false) is true, and class-first
		/// choices only when anyTrueClasses is set. With both true there are four choices (bib,
		/// Name, Class+bib, Class+Name); with neither there is only Name, so the list is never
		/// empty.
		/// </summary>
		private static WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData[] GetStandardVariantReportSortOrderData(SiTimingBase.Event eventObj, bool anyTrueClasses)
		{
			List<WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData> sortOrderData = new List<WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData>();
			if (eventObj.BibNumberApplies(false))
				sortOrderData.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData(SiTimingBase.EntryEvent.BibNumberTypeLabel(eventObj, false), new SiTimingBase.EntryEvent.SortOrder[] { SiTimingBase.EntryEvent.SortOrder.BibNumber }));
			sortOrderData.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData("Name", new SiTimingBase.EntryEvent.SortOrder[] { SiTimingBase.EntryEvent.SortOrder.Name }));
			if (anyTrueClasses)
			{
				if (eventObj.BibNumberApplies(false))
					sortOrderData.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData("Class, " + SiTimingBase.EntryEvent.BibNumberTypeLabel(eventObj, false), new SiTimingBase.EntryEvent.SortOrder[] { SiTimingBase.EntryEvent.SortOrder.Class, SiTimingBase.EntryEvent.SortOrder.BibNumber }));
				sortOrderData.Add(new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>.DropDownListData("Class, Name", new SiTimingBase.EntryEvent.SortOrder[] { SiTimingBase.EntryEvent.SortOrder.Class, SiTimingBase.EntryEvent.SortOrder.Name }));
			}
			return sortOrderData.ToArray();
		}

		public class CourseVariantReportView : WinBase.View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
		{
			private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
			private CourseClassSelectionControl courseClass;
			private WinBase.GridNoData grid;
			private WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]> sortOrder;

			public CourseVariantReportView(SiTiming application, WinBase.View parentView)
				: base(application, parentView, false)
			{
			}

			protected override void DelayedBuild()
			{
				courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
				// Limits the course selector to courses accepted by CourseAllowed.
				courseClassSelectionHelper.AppliesDelegate = CourseAllowed;
				courseClass = new CourseClassSelectionControl(this, courseClassSelectionHelper);
				courseClass.ChangeCourseClass = ChangeCourseClass;
				sortOrder = new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>(this);
				// Works with the Clear() call in OpenViewShowData to set the starting sort order.
				sortOrder.BlankMode = WinBase.DropDownListBlankMode.PickFirstOnClear;
				sortOrder.Label = "Sort by";
				sortOrder.ChangeDelegate = ChangeSortOrder;
				// Starts with one column; ShowVariants redimensions the grid each time it redraws.
				grid = new WinBase.GridNoData(this, 1);
			}

			public override string GetName()
			{
				return "Variants Report";
			}

			public bool CourseAllowed(SiTimingBase.Course course)
			{
				// Courses with zero or one variant are excluded, because there would be nothing to
				// tell apart.
				return course.Variants.Length > 1;
			}

			protected override void OpenViewShowData()
			{
				base.OpenViewShowData();
				courseClassSelectionHelper.GetCourses();
				courseClass.Configure();
				sortOrder.Data = GetStandardVariantReportSortOrderData(DataTableCacheGet.Event, SiTimingBase.Class.AreAnyTrueClasses(courseClassSelectionHelper.AllClasses));
				sortOrder.Clear();
				// Runs last, so the grid is built from the newly configured selector and sort
				// order.
				ShowVariants();
			}

			/// <summary>
			/// Any change of course or sort order rebuilds the whole grid; the argument is not
			/// used.
			/// </summary>
			private void ChangeCourseClass(SiTimingBase.ICourseClass courseClass)
			{
				ShowVariants();
			}

			private void ChangeSortOrder()
			{
				ShowVariants();
			}

			private void ShowVariants()
			{
				// With no course selected the variant list is empty, so only the fixed columns are
				// titled and no rows are added.
				SiTimingBase.CourseVariant[] variants = (courseClass.CourseClass == null) ? new SiTimingBase.CourseVariant[0] : courseClass.CourseClass.CourseDetails.Variants;

				VariantReportColumns vrc = new VariantReportColumns(new List<Base.Column>(), variants.Length);

				grid.Redimension(vrc.NumberColumns);
				SiTimingBase.Event eventObj = DataTableCacheGet.Event;
				string[] colTitles = new string[vrc.NumberColumns];
				int[] colWidths = new int[vrc.NumberColumns];
				bool[] colHidden = new bool[vrc.NumberColumns];
				bool[] colRightAlign = new bool[vrc.NumberColumns];
				for (int i = 0; i < vrc.NumberColumns; ++i)
				{
					colTitles[i] = VariantReportColumnTitle(eventObj, variants, vrc, i);
					colWidths[i] = ColumnWidth(vrc, i);
					// Columns that do not apply are hidden rather than left out, so every column
					// number stays the same for titles, widths and values.
					colHidden[i] = !VariantReportColumnApplies(eventObj, courseClass.ShowClassName, vrc, i);
					colRightAlign[i] = ColumnRightAlign(vrc, i);
				}
				grid.SetTitles(colTitles);
				grid.setColumnWidths(colWidths);
				grid.SetColumnHides(colHidden);
				grid.SetColumnRightAligns(colRightAlign);

				List<WinBase.GridNoData.GridNoDataRow> data = new List<WinBase.GridNoData.GridNoDataRow>();
				if (courseClass.CourseClass != null)
				{
					SiTimingBase.EntryEvent[] entries = SiTimingBase.EntryEvent.GetResults(courseClass.CourseClass,
						null, null, null,
						false, false, false, null, SiTimingBase.CalcLegPositions.No,
						false, false, null, false, false, null, false, null, null, SiTimingBase.CompetitiveFlags.Results,
						null).ReturnValue;
					// Sorts with the drop-down's current SortOrder array, applied through the
					// event's EntryEventSorter.
					Array.Sort(entries, new SiTimingBase.EntryEvent.EntryEventSorter(eventObj, sortOrder.Value));
					foreach (SiTimingBase.EntryEvent entry in entries)
					{
						string[] line = new string[grid.getColumnCount()];
						for (int i = 0; i < vrc.NumberColumns; ++i)
						{
							// An entry whose variant name matches none of the course's variants
							// gets -1, which leaves all its variant cells blank.
							line[i] = VariantReportColumnValue(entry, FindVariantPtr(entry, variants), vrc, i);
						}
						data.Add(new WinBase.GridNoData.GridNoDataRow(line));
					}
				}
				grid.SetData(data.ToArray());
			}

			private int ColumnWidth(VariantReportColumns columns, int columnNo)
			{
				// Variant columns are tested first and all take the same width; any unmatched
				// column gets width 0.
				if (columns.Variants.ContainsColumnNo(columnNo))
					return 40;
				else if (columnNo == columns.BibNumber.Number)
					return 100;
				else if (columnNo == columns.Class.Number)
					return 60;
				else if (columnNo == columns.Name.Number)
					return 150;
				else if (columnNo == columns.Club.Number)
					return 120;
				else if (columnNo == columns.Country.Number)
					return 50;
				else if (columnNo == columns.Result.Number)
					return 180;
				else
					return 0;
			}

			private bool ColumnRightAlign(VariantReportColumns columns, int columnNo)
			{
				// Only the result column is right-aligned.
				if (columnNo == columns.Result.Number)
					return true;
				else
					return false;
			}

			/// <summary>
			/// Explicit interface implementation that hands the view's own data cache to
			/// ICourseTypeRestrictedView callers.
			/// </summary>
			DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
			{
				get
				{
					return DataTableCacheGet;
				}
			}
		}

		/// <summary>
		/// The printed form has no course selector: it covers every course with more than one
		/// variant, and the user chooses only the sort order.
		/// </summary>
		public class PrintCourseVariantReportView : WinBase.PrintViewBase<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
		{
			private WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]> sortOrder;

			public PrintCourseVariantReportView(SiTiming application, WinBase.View parentView)
				: base(application, parentView, "Variants Report")
			{
			}

			protected override void DelayedBuild()
			{
				base.DelayedBuild();
				sortOrder = new WinBase.DropDownList<SiTimingBase.EntryEvent.SortOrder[]>(this);
				sortOrder.BlankMode = WinBase.DropDownListBlankMode.PickFirstOnClear;
				sortOrder.Label = "Sort by";
			}

			public bool CourseAllowed(SiTimingBase.Course course)
			{
				// Same rule as the on-screen view; the print job's Groups applies its own length
				// check rather than calling this.
				return course.Variants.Length > 1;
			}

			protected override void OpenViewShowData()
			{
				base.OpenViewShowData();
				SiTimingBase.Event eventObj = DataTableCacheGet.Event;
				// Unlike the on-screen view, the class-first choices depend on every class in the
				// event, not on a selection helper.
				sortOrder.Data = GetStandardVariantReportSortOrderData(eventObj, SiTimingBase.Class.AreAnyTrueClasses(SiTimingBase.Class.GetClassesForEvent(eventObj)));
			}

			protected override Base.PrintJobBase Print(Base.PrintJobParameters printJobParameters)
			{
				// The sort order is read when printing starts, and the job keeps its own sorter
				// built from it.
				return new PrintCourseVariantReport(Application, printJobParameters, DataTableCacheGet.Event, sortOrder.Value);
			}

			DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
			{
				get
				{
					return DataTableCacheGet;
				}
			}

			private class PrintCourseVariantReport : SiTimingBase.SiTimingPrintJobEvent
			{
				private SiTimingBase.EntryEvent.EntryEventSorter sorter;

				public PrintCourseVariantReport(Base.Application application, Base.PrintJobParameters printJobParameters, SiTimingBase.Event eventObj, SiTimingBase.EntryEvent.SortOrder[] sortOrder)
					: base(application, printJobParameters, eventObj)
				{
					// One sorter is shared by every course group in the job.
					sorter = new SiTimingBase.EntryEvent.EntryEventSorter(eventObj, sortOrder);
				}

				protected override Base.PrintReportBase.Group[] Groups
				{
					get
					{
						List<VariantReportGroup> groups = new List<VariantReportGroup>();
						// Courses come in the order GetCoursesForEvent returns them, and courses
						// with one or no variant produce no group.
						foreach (SiTimingBase.Course course in SiTimingBase.Course.GetCoursesForEvent(eventObj))
						{
							if (course.Variants.Length > 1)
								groups.Add(new VariantReportGroup(this, course));
						}
						return groups.ToArray();
					}
				}

				protected override string[] Titles
				{
					get
					{
						// Appends the report name after the standard titles from the base job.
						List<string> titles = new List<string>(base.Titles);
						titles.Add("Variants Report");
						return titles.ToArray();
					}
				}

				private class VariantReportGroup : Base.StandardFormatPrintJob.StandardFormatGroup<PrintCourseVariantReportView.PrintCourseVariantReport>
				{
					private SiTimingBase.Course course;
					private SiTimingBase.EntryEvent[] entries;
					private VariantReportColumns variantReportColumns;
					private bool showClass;

					public VariantReportGroup(PrintCourseVariantReportView.PrintCourseVariantReport printJob, SiTimingBase.Course course)
						: base(printJob, course.Name)
					{
						this.course = course;
						// Entries are fetched and sorted once per group, when the group is built,
						// and reused by Rows.
						entries = SiTimingBase.EntryEvent.GetResults(this.course,
							null, null, null,
							false, false, false, null, SiTimingBase.CalcLegPositions.No,
							false, false, null, false, false, null, false, null, null, SiTimingBase.CompetitiveFlags.Results,
							null).ReturnValue;
						Array.Sort(entries, PrintJob.sorter);
						// Whether to show class is decided from the first sorted entry's class
						// alone; an empty course never shows it.
						showClass = entries.Length > 0 && entries[0].Class.ShouldPrintClassName;
						// Registers the layout in the columns list inherited by the group, so the
						// numbers tested in ColumnApplies, ColumnTitle and ColumnAlign match that
						// list.
						variantReportColumns = new VariantReportColumns(columns, course.Variants.Length);
					}

					protected override bool ColumnApplies(int columnNo)
					{
						return VariantReportColumnApplies(PrintJob.eventObj, showClass, variantReportColumns, columnNo);
					}

					protected override string ColumnTitle(int columnNo)
					{
						return VariantReportColumnTitle(PrintJob.eventObj, course.Variants, variantReportColumns, columnNo);
					}

					protected override Base.Alignment ColumnAlign(int columnNo)
					{
						// Variant cells, holding "X" or nothing, are centred; the result is
						// right-aligned and all other columns are left-aligned.
						if (variantReportColumns.Variants.ContainsColumnNo(columnNo))
							return Base.Alignment.Center;
						else if (columnNo == variantReportColumns.Result.Number)
							return Base.Alignment.Right;
						else
							return Base.Alignment.Left;
					}

					protected override Base.PrintReportBase.Group.GroupRow[] Rows
					{
						get
						{
							List<VariantReportGroupRow> rows = new List<VariantReportGroupRow>();
							foreach (SiTimingBase.EntryEvent entry in entries)
							{
								rows.Add(new VariantReportGroupRow(this, entry));
							}

							return rows.ToArray();
						}
					}

					private class VariantReportGroupRow : Base.PrintReportBase.Group<PrintCourseVariantReportView.PrintCourseVariantReport>.GroupRow<VariantReportGroup>
					{
						private SiTimingBase.EntryEvent entry;
						private int variantPtr = -1;

						public VariantReportGroupRow(VariantReportGroup group, SiTimingBase.EntryEvent entry)
							: base(group)
						{
							this.entry = entry;
							// The variant pointer is computed once per row instead of once per
							// cell; -1 means no variant name matched.
							this.variantPtr = FindVariantPtr(entry, group.course.Variants);
						}

						public override string ColumnValue(int columnNo)
						{
							return VariantReportColumnValue(entry, variantPtr, Group.variantReportColumns, columnNo);
						}
					}
				}
			}
		}

		/// <summary>
		/// The constructor order fixes the column order: bib number, class, name, club, country,
		/// result, then the variant columns. Every fixed column exists even when it is later
		/// hidden.
		/// </summary>
		private class VariantReportColumns
		{
			private List<Base.Column> columns;

			public VariantReportColumns(List<Base.Column> columns, int numberVariants)
			{
				this.columns = columns;
				BibNumber = new Base.Column(columns);
				Class = new Base.Column(columns);
				Name = new Base.Column(columns);
				Club = new Base.Column(columns);
				Country = new Base.Column(columns);
				Result = new Base.Column(columns);
				Variants = new Base.RepeatingColumn(columns, numberVariants);
			}

			public int NumberColumns
			{
				get
				{
					return columns.Count;
				}
			}

			public Base.Column BibNumber
			{
				get;
				private set;
			}

			public Base.Column Class
			{
				get;
				private set;
			}

			public Base.Column Name
			{
				get;
				private set;
			}

			public Base.Column Club
			{
				get;
				private set;
			}

			public Base.Column Country
			{
				get;
				private set;
			}

			public Base.Column Result
			{
				get;
				private set;
			}

			public Base.RepeatingColumn Variants
			{
				get;
				private set;
			}
		}

		private static bool VariantReportColumnApplies(SiTimingBase.Event eventObj, bool showClass, VariantReportColumns columns, int columnNo)
		{
			// The variant range is checked before the fixed columns. Club appears only when the
			// combined event has a ClubType, and country only when UseCountry is set.
			if (columns.Variants.ContainsColumnNo(columnNo))
				return true;
			else if (columnNo == columns.BibNumber.Number)
				return eventObj.BibNumberApplies(false);
			else if (columnNo == columns.Class.Number)
				return showClass;
			else if (columnNo == columns.Name.Number)
				return true;
			else if (columnNo == columns.Club.Number)
				return (eventObj.CombinedEvent.ClubType != null);
			else if (columnNo == columns.Country.Number)
				return eventObj.CombinedEvent.UseCountry;
			else if (columnNo == columns.Result.Number)
				return true;
			else
				return false;
		}

		private static string VariantReportColumnTitle(SiTimingBase.Event eventObj, SiTimingBase.CourseVariant[] variants, VariantReportColumns columns, int columnNo)
		{
			// The variant title is taken by repeat pointer into the variants array passed in,
			// which must be the array whose length built the layout.
			if (columns.Variants.ContainsColumnNo(columnNo))
				return variants[columns.Variants.GetRepeatPtrFromColumnNumber(columnNo)].VariantName;
			else if (columnNo == columns.BibNumber.Number)
				return SiTimingBase.EntryEvent.BibNumberTypeLabel(eventObj, false);
			else if (columnNo == columns.Class.Number)
				return "Class";
			else if (columnNo == columns.Name.Number)
				return "Name";
			else if (columnNo == columns.Club.Number)
			{
				// With no ClubType the title is empty, and VariantReportColumnApplies hides the
				// column in that case too.
				if (eventObj.CombinedEvent.ClubType != null)
					return eventObj.CombinedEvent.ClubType.Label;
				else
					return string.Empty;
			}
			else if (columnNo == columns.Country.Number)
				return "Country";
			else if (columnNo == columns.Result.Number)
				return "Result";
			else
				return string.Empty;
		}

		private static int FindVariantPtr(SiTimingBase.EntryEvent entry, SiTimingBase.CourseVariant[] variants)
		{
			// Linear search on exact string equality of variant names. With duplicate names the
			// first match wins; with no match the result is -1.
			for (int i = 0; i < variants.Length; ++i)
			{
				// Variants named A, B, C and an entry that ran B give 1.
				if (entry.Result.VariantName == variants[i].VariantName)
					return i;
			}
			return -1;
		}

		private static string VariantReportColumnValue(SiTimingBase.EntryEvent entry, int variantPtr, VariantReportColumns columns, int columnNo)
		{
			if (columns.Variants.ContainsColumnNo(columnNo))
			{
				// Only the variant column whose repeat pointer equals variantPtr shows "X"; every
				// other variant cell is blank.
				if (variantPtr != columns.Variants.GetRepeatPtrFromColumnNumber(columnNo))
					return string.Empty;
				else
					return "X";
			}
			else if (columnNo == columns.BibNumber.Number)
				return entry.BibNumberForDisplay(false).Number;
			else if (columnNo == columns.Class.Number)
				return entry.Class.Name;
			else if (columnNo == columns.Name.Number)
				return entry.Entry.NameForDisplay;
			else if (columnNo == columns.Club.Number)
				return entry.Club;
			else if (columnNo == columns.Country.Number)
				return entry.Country;
			else if (columnNo == columns.Result.Number)
				return entry.ResultValue(true, null, true);
			else
				return string.Empty;
		}
	}
}
