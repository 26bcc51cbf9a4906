/*
 * Shared base for views that show a grid of classes with their entry counts. Subclasses choose
 * which classes appear (GetClasses), what drill-down does (DrillDown) and which columns to hide
 * (ColumnApplies). DelayedBuild creates the total-entries box and a grid sized for a column set
 * with no eligibility columns. Each OpenViewShowData then rebuilds the column set with one entries
 * column per eligibility of the event's combined event. It resizes the grid, sets titles, widths
 * and hides, and fills one row per class while summing all entries into the total box.
 */
namespace GaldaVio.SiTiming
{
    using GaldaVio.Base;
    using GaldaVio.SiTimingBase;
    using GaldaVio.WinBase;
    using System.Collections.Generic;

    public abstract class ClassesViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetEvent
    {
        /// <summary>
        /// Null until the first OpenViewShowData, then rebuilt on every show because the number of
        /// eligibility columns can change. Subclasses read it in ColumnApplies.
        /// </summary>
        protected ClassesViewBase<T>.Columns columns;
        private TextBoxText totalEntries;
        private Grid<Class> grid;

        public ClassesViewBase(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.totalEntries = new TextBoxText(this);
            this.totalEntries.Label = "Total Entries";
            this.totalEntries.Enabled = false;
            // A throwaway Columns with zero eligibility fields only supplies the initial column
            // count. The real count comes from Redimension when data is shown.
            this.grid = new Grid<Class>(this, new ClassesViewBase<T>.Columns(0).NumberColumns);
            // Drill-down on a row hands the Class stored in that row to the subclass's DrillDown.
            this.grid.DrillDownDelegate = new Grid<Class>.GridDrillDownDelegate(this.DrillDown);
        }

        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Maps a column number to its width by testing each column in turn. A number that matches
        /// none gets 0, and every eligibility column shares the width 120.
        /// </summary>
        private int ColumnWidth(int columnNo)
        {
            if (this.columns.EntriesCountEligibility.ContainsColumnNo(columnNo))
            {
                return 120;
            }
            if (columnNo == this.columns.ClassName.Number)
            {
                return 200;
            }
            if (columnNo == this.columns.CourseName.Number)
            {
                return 200;
            }
            if (columnNo == this.columns.MassStart.Number)
            {
                return 100;
            }
            if (columnNo == this.columns.Requirements.Number)
            {
                return 50;
            }
            if (columnNo == this.columns.EntriesCount.Number)
            {
                return 120;
            }
            if (columnNo == this.columns.EntriesPunchDataCount.Number)
            {
                return 120;
            }
            return 0;
        }
        /// <summary>
        /// The default keeps every column visible; subclasses return false for a column to hide it
        /// in the grid.
        /// </summary>
        protected virtual bool ColumnApplies(int columnNo)
        {
            return true;
        }
        /// <summary>
        /// Eligibility columns take their title from the eligibility at the column's repeat
        /// position, so an eligibility named X gives "Entries X". Numbers that match no column get
        /// an empty title.
        /// </summary>
        private string ColumnTitle(int columnNo)
        {
            if (this.columns.EntriesCountEligibility.ContainsColumnNo(columnNo))
            {
                return ("Entries " + base.DataTableCacheGet.Event.CombinedEvent.Eligibility[this.columns.EntriesCountEligibility.GetRepeatPtrFromColumnNumber(columnNo)].Name);
            }
            if (columnNo == this.columns.ClassName.Number)
            {
                return "Name";
            }
            if (columnNo == this.columns.CourseName.Number)
            {
                return "Course";
            }
            if (columnNo == this.columns.MassStart.Number)
            {
                return "Mass Start";
            }
            if (columnNo == this.columns.Requirements.Number)
            {
                return "Requirements";
            }
            if (columnNo == this.columns.EntriesCount.Number)
            {
                return "Entries";
            }
            if (columnNo == this.columns.EntriesPunchDataCount.Number)
            {
                return "Entries with punch data";
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds one cell's text from the class and that class's entries. The caller fetches the
        /// entries once per class and passes them in, so every column reuses the same array.
        /// </summary>
        private string ColumnValue(Class classObj, EntryEvent[] entries, int columnNo)
        {
            int num;
            if (this.columns.EntriesCountEligibility.ContainsColumnNo(columnNo))
            {
                // Counts the entries left after filtering against the eligibility at this column's
                // repeat position. The eligibility comes from the class's own event, while
                // ColumnTitle reads the cached event.
                int eligibleCount = EntryEvent.FilterEntriesForNonEligible(entries, classObj.Event.CombinedEvent.Eligibility[this.columns.EntriesCountEligibility.GetRepeatPtrFromColumnNumber(columnNo)]).Length;
                return eligibleCount.ToString();
            }
            if (columnNo == this.columns.ClassName.Number)
            {
                return classObj.Name;
            }
            if (columnNo == this.columns.CourseName.Number)
            {
                return classObj.Course.Name;
            }
            if (columnNo == this.columns.MassStart.Number)
            {
                // A class without a mass start time gets an empty cell rather than a formatted
                // time.
                if (classObj.MassStartTime.HasValue)
                {
                    return classObj.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, classObj.MassStartTime, false);
                }
                return string.Empty;
            }
            if (columnNo == this.columns.Requirements.Number)
            {
                // Shows only whether requirements exist: null or empty raw text gives an empty
                // cell, and anything else gives "Set".
                if (string.IsNullOrEmpty(classObj.RequirementsRaw))
                {
                    return string.Empty;
                }
                return "Set";
            }
            if (columnNo == this.columns.EntriesCount.Number)
            {
                return entries.Length.ToString();
            }
            if (columnNo == this.columns.EntriesPunchDataCount.Number)
            {
                // Counts entries whose AnyData is true; for example, 5 entries of which 3 have
                // data give "3".
                num = 0;
                foreach (EntryEvent entryEvent in entries)
                {
                    if (entryEvent.AnyData)
                    {
                        num++;
                    }
                }
                return num.ToString();
            }
            return string.Empty;
        }
        protected abstract void DrillDown(Class classObj);
        protected abstract Class[] GetClasses();
        public override string GetName()
        {
            return "Classes";
        }
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Class[] classArray = this.GetClasses();
            // Order matters here. The columns must be rebuilt before the grid is redimensioned and
            // before any ColumnTitle, ColumnWidth or ColumnApplies call, since all of them read
            // this field.
            this.columns = new ClassesViewBase<T>.Columns(base.DataTableCacheGet.Event.CombinedEvent.Eligibility.Length);
            this.grid.Redimension(this.columns.NumberColumns);
            string[] titles = new string[this.columns.NumberColumns];
            int[] widths = new int[this.columns.NumberColumns];
            bool[] hide = new bool[this.columns.NumberColumns];
            // One pass gathers the title, width and hide flag of each column, so the grid gets
            // them as three parallel arrays.
            for (int i = 0; i < this.columns.NumberColumns; i++)
            {
                titles[i] = this.ColumnTitle(i);
                widths[i] = this.ColumnWidth(i);
                hide[i] = !this.ColumnApplies(i);
            }
            this.grid.SetTitles(titles);
            this.grid.setColumnWidths(widths);
            this.grid.SetColumnHides(hide);
            int totalCount = 0;
            List<Grid<Class>.GridRow> list = new List<Grid<Class>.GridRow>();
            foreach (Class class2 in classArray)
            {
                // Each class's entries are fetched once and shared by all its cells, and the
                // running total sums them; for example, classes with 4 and 6 entries give 10.
                EntryEvent[] entries = EntryEvent.GetEntriesByClass(class2, null);
                totalCount += entries.Length;
                string[] values = new string[this.grid.getColumnCount()];
                for (int j = 0; j < this.columns.NumberColumns; j++)
                {
                    values[j] = this.ColumnValue(class2, entries, j);
                }
                // The row keeps the Class itself next to its texts, and that Class is what
                // drill-down later receives.
                list.Add(new Grid<Class>.GridRow(values, class2));
            }
            this.grid.SetData(list.ToArray());
            this.totalEntries.Value = totalCount.ToString();
        }

        /// <summary>
        /// Defines the grid's column set. The constructor argument sets how many repeating
        /// eligibility columns there are, and each Column or RepeatingColumn is created against the
        /// base's columns collection in the order written here.
        /// </summary>
        protected class Columns : ColumnsBase
        {
            public Columns(int eligibilityFields) : base(false)
            {
                this.ClassName = new Column(this.columns);
                this.CourseName = new Column(this.columns);
                this.MassStart = new Column(this.columns);
                this.Requirements = new Column(this.columns);
                this.EntriesCount = new Column(this.columns);
                this.EntriesCountEligibility = new RepeatingColumn(this.columns, eligibilityFields);
                this.EntriesPunchDataCount = new Column(this.columns);
            }

            public Column ClassName { get; private set; }

            public Column CourseName { get; private set; }

            public Column MassStart { get; private set; }

            public Column Requirements { get; private set; }

            public Column EntriesCount { get; private set; }

            public RepeatingColumn EntriesCountEligibility { get; private set; }

            public Column EntriesPunchDataCount { get; private set; }
        }
    }
}
