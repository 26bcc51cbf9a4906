/*
 * Lists the additional values of a non-relay event, filtered by course and class and optionally
 * sorted. Each prototype is registered against the courses it applies to. The course/class helper
 * uses the base FilterApplies to decide which courses and classes to offer. GetEntries takes the
 * chosen course or class (or the whole event), keeps entries whose class course passes the filter,
 * and sorts them. The constructor also adds the import and export views to the navigation panel.
 */
namespace GaldaVio.SiTiming {
	using System;
	using System.Collections.Generic;
	using GaldaVio.SiTimingBase;
	using GaldaVio.WinBase;

	public class ManualValuesEventView : ManualValuesEventViewBase<Course> {

		private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;

		private CourseClassSelectionControl courseClass;
		private DropDownList<EntryEvent.SortOrder[]> sortOrder;

		public ManualValuesEventView(SiTiming application, View parentView) : base(application, parentView) {
			this.AddToNavigationPanel(new ImportExportManualValuesViews.ImportManualValuesView(application, this));
			this.AddToNavigationPanel(new ImportExportManualValuesViews.ExportManualValuesView(application, this));
			this.AddToNavigationPanel(new ImportExportManualValuesViews.ImportManualValuesAutomaticView(application, this));
		}

		protected override void CreateSelectors() {
			this.courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
			// The helper offers only courses and classes that pass the current prototype filter.
			this.courseClassSelectionHelper.AppliesDelegate = this.FilterApplies;

			this.courseClass = new CourseClassSelectionControl(this, this.courseClassSelectionHelper);
			this.courseClass.ChangeCourseClass = this.ChangeCourseClass;

			this.sortOrder = new DropDownList<EntryEvent.SortOrder[]>(this);
			this.sortOrder.Label = "Sort by";
			this.sortOrder.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.sortOrder.ChangeDelegate = this.ChangeSortBy;
		}

		protected override bool CanShowView() {
			bool ret = base.CanShowView();
			if(this.DataTableCacheGet.Event.IsRelay) {
				ret = false;
			}
			return ret;
		}

		protected override void InitaliseSelectors() {
			//Entry Classes
			this.courseClassSelectionHelper.GetCourses();
			// Single-course behaviour is switched on when the event has exactly one course.
			this.courseClass.SingleCourseBehaviour = this.courseClassSelectionHelper.AllCourses.Length == 1;

			//Sort by
			List<DropDownList<EntryEvent.SortOrder[]>.DropDownListData> sortData = new List<DropDownList<EntryEvent.SortOrder[]>.DropDownListData>();
			// Sorting by bib number is offered only when bib numbers apply to the event.
			if(this.DataTableCacheGet.Event.BibNumberApplies(false)) {
				sortData.Add(new DropDownList<EntryEvent.SortOrder[]>.DropDownListData(EntryEvent.BibNumberTypeLabel(this.DataTableCacheGet.Event, false), new [] { EntryEvent.SortOrder.BibNumber }));
			}
			// The Name option carries the default value of the SortOrder enum.
			sortData.Add(new DropDownList<EntryEvent.SortOrder[]>.DropDownListData("Name", new [] { default(EntryEvent.SortOrder) }));

			this.sortOrder.Data = sortData.ToArray();
			// Resets the selection after the options are replaced on each open.
			this.sortOrder.Clear();

			//Find which Manual Value Prototypes to Show
			foreach(Course course in this.courseClassSelectionHelper.AllCourses) {
				ManualValuePrototype[] manualValuePrototypesClass = ManualValuePrototype.GetManualValuePrototypes(course);
				foreach(ManualValuePrototype manualValuePrototype in manualValuePrototypesClass) {
					this.AddManualValue(manualValuePrototype, course);
				}
			}
		}

		protected override void RefreshSelectors() {
			// Repopulates the course/class control so that it reflects the prototype now selected.
			this.courseClass.Configure();
		}

		private void ChangeCourseClass(ICourseClass courseClass) {
			this.RefreshGrid();
		}

		private void ChangeSortBy() {
			this.RefreshGrid();
		}

		protected override EntryEvent[] GetEntries() {
			Event evt = this.DataTableCacheGet.Event;

			EntryEvent[] entriesEvent;
			// A chosen course or class supplies its own entries; otherwise all entries of the
			// event are used.
			if(this.courseClass.CourseClass != null) {
				entriesEvent = this.courseClass.CourseClass.GetEntries();
			} else {
				entriesEvent = EntryEvent.GetAllEntriesOnEvent(evt);
			}
			entriesEvent = Array.FindAll(entriesEvent, delegate(EntryEvent findEntry) {
				// Entries with no class pass null. FilterApplies rejects null unless no prototype
				// is selected or the prototype applies to every course.
				return this.FilterApplies(findEntry.Class==null?null:findEntry.Class.Course);
			});
			// The sort order may be blank because of AddBlankOption; its value is passed to the
			// sorter as it stands.
			Array.Sort(entriesEvent, new EntryEvent.EntryEventSorter(evt, this.sortOrder.Value));
			return entriesEvent;
		}
	}
}
