/*
 * Shows, for one selected course or class whose course has more than one variation, a grid listing
 * each result entry with a mark in the column of the variation it ran. DelayedBuild creates the
 * selection helper, the course/class control, the sort combo and the grid, and wires their change
 * delegates to ShowVariations. OpenView loads the event's courses into the helper, configures the
 * selector, fills the sort options and then draws the grid. Every redraw rebuilds titles, column
 * visibility and rows from scratch, so nothing from an earlier course or class carries over.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class CourseVariationReportView : View<SiTiming>, ICourseTypeRestrictedView
    {
        /// <summary>
        /// Caps the variation columns. The grid always has 5 fixed columns plus this many, so 29 in
        /// all. An entry whose variation sits past index 23 gets no column and no mark.
        /// </summary>
        private const int MaxVariations = 24;
        CourseClassSelectionHelper courseClassSelectionHelper;
        CourseClassSelectionControl courseClass;
        ComboBox3<EntryEvent.SortOrder[]> sortOrder;
        GridNoData grid;

        public CourseVariationReportView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            courseClassSelectionHelper = new CourseClassSelectionHelper();
            // The helper offers only courses this delegate accepts, which are those with at least
            // two variation names.
            courseClassSelectionHelper.AppliesDelegate = new CourseClassSelectionHelper.CourseAppliesDelegate(CourseApplies);

            courseClass = new CourseClassSelectionControl(this, courseClassSelectionHelper);
            // Choosing another course or class redraws the grid through ShowVariations.
            courseClass.ChangeCourseClass = new CourseClassSelectionControl.ChangeCourseClassDelegate(ChangeCourseClass);

            sortOrder = new ComboBox3<EntryEvent.SortOrder[]>(this);
            sortOrder.BlankMode = ComboBoxBlankMode.IfMultiple;
            sortOrder.Label = "Sort by";
            // Changing the sort order re-sorts by rebuilding the whole grid.
            sortOrder.ChangeDelegate = new ComboBox3<EntryEvent.SortOrder[]>.ComboBox3ChangeDelegate(ChangeSortOrder);

            grid = new GridNoData(this, 5 + MaxVariations);
            // Widths are set per column index: the five fixed columns first, then a narrow width
            // for every variation slot.
            int[] colWidths = new int[grid.getColumnCount()];
            colWidths[0] = 100;
            colWidths[1] = 60;
            colWidths[2] = 150;
            colWidths[3] = 120;
            colWidths[4] = 50;
            for (int no = 5; no < colWidths.Length; no++)
            {
                colWidths[no] = 40;
            }
            grid.setColumnWidths(colWidths);
        }

        public override string GetName()
        {
            return "Variations Report";
        }

        /// <summary>
        /// Uses the same test as CourseApplies. A course with one variation name gives false, and
        /// one with two gives true.
        /// </summary>
        public bool CourseAllowed(Course course)
        {
            return course.VariationNames.Length > 1;
        }

        protected override void OpenView(bool closingChildView)
        {
            // The view is cleared before the helper reloads courses, so the old selection does not
            // show while the data is refreshed.
            base.OpenView(closingChildView);
            ClearView();

            // GetCourses must run before Configure and before AllClasses is read below, because
            // both rely on the courses and classes it loads.
            courseClassSelectionHelper.GetCourses(DataTableCacheGet<Event>());
            courseClass.Configure();

            sortOrder.Data = (Application as SiTiming).GetStandardVariationReportSortOrderData(DataTableCacheGet<Event>(), Class.AreAnyTrueClasses(courseClassSelectionHelper.AllClasses));
            sortOrder.Clear();

            ShowVariations();
        }

        bool CourseApplies(Course course)
        {
            return course.VariationNames.Length > 1;
        }

        void ChangeCourseClass(ICourseClass courseClass )
        {
            ShowVariations();
        }

        void ChangeSortOrder()
        {
            ShowVariations();
        }

        void ShowVariations()
        {
            // With nothing selected, the grid is emptied and titles and visibility are left
            // unchanged.
            if (courseClass.CourseClass == null)
            {
                grid.Clear();
                return;
            }

            string[] variationNames = courseClass.CourseClass.CourseDetails.VariationNames;

            // Titles are sized to the full grid. Slots for hidden columns, such as club with no
            // club type, stay null.
            string[] titles = new string[ grid.getColumnCount()];
            titles[0] = "Race Number";
            grid.setColumnHide(0, courseClass.CourseClass.Event.RaceNumberType == null);

            titles[1] = "Class";
            grid.setColumnHide(1, !courseClass.ShowClassName);

            titles[2] = "Name";

            if (courseClass.CourseClass.Event.CombinedEvent.ClubType != null)
            {
                titles[3] = courseClass.CourseClass.Event.CombinedEvent.ClubType.Label;
            }
            grid.setColumnHide(3, courseClass.CourseClass.Event.CombinedEvent.ClubType == null);

            titles[4] = "Country";
            grid.setColumnHide(4, !courseClass.CourseClass.Event.CombinedEvent.UseCountry);

            // Loops over all 24 slots, not just the current variations, so columns left visible by
            // a course with more variations get hidden again. For example, 3 variations show
            // columns 5 to 7 and hide 8 to 28.
            for (int no = 0; no < MaxVariations; no++)
            {
                if (no < variationNames.Length)
                {
                    titles[5 + no] = variationNames[no];
                }
                grid.setColumnHide(5+no, variationNames.Length <= no);
            }
            grid.SetTitles(titles);

            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();

            // Non-competitors are included, so every entry with a result on the course or class
            // gets a row.
            EntryEvent[] entries = EntryEvent.GetResults(courseClass.CourseClass,
                                                         null,
                                                         null,
                                                         null,
                                                         false,
                                                         false,
                                                         false,
                                                         null,
                                                         false,
                                                         false,
                                                         null,
                                                         null,
                                                         false,
                                                         false,
                                                         false,
                                                         null,
                                                         null,
                                                         CompetitiveFlags.IncludeNonCompetitors,
                                                         null);
            // Sorts in place using the event and the combo's current value. Each course, class or
            // sort change repeats the query and the sort.
            Array.Sort<EntryEvent>(entries, new EntryEvent.EntryEventSorter(courseClass.CourseClass.Event, sortOrder.Value));

            foreach (EntryEvent entry in entries)
            {
                string[] cells = new string[grid.getColumnCount()];
                // Race numbers are filled in only when the event has a race number type, matching
                // the column hide rule above.
                if (courseClass.CourseClass.Event.RaceNumberType != null)
                {
                    cells[0] = entry.RaceNumberForDisplay;
                }
                cells[1] = entry.Class.Name;
                cells[2] = entry.Entry.Name;
                cells[3] = entry.Club;
                cells[4] = entry.Country;

                // Marks at most one column: the first variation name equal to the entry's result
                // variation. A variation beyond the cap, or one with no matching name, leaves
                // every variation cell empty.
                for (int no = 0; no < Math.Min(variationNames.Length, MaxVariations); no++)
                {
                    if (entry.Result.VariationName == variationNames[no])
                    {
                        cells[5 + no] = "X";
                        break;
                    }
                }
                rows.Add(new GridNoData.GridNoDataRow(cells));
            }
            grid.SetData(rows.ToArray());
        }
    }
}
