/*
 * Lists classes in a grid, one row per class, showing name, course, mass start time and entry
 * counts. In event-wide mode it shows every class of the cached event; in course-filtered mode it
 * shows only the classes of the cached course. Each time the view opens, OpenViewShowData rebuilds
 * the Columns layout, because the number of per-eligibility count columns follows the combined
 * event's Eligibility array. It then asks ColumnTitle, ColumnWidth, ColumnApplies and ColumnValue
 * about every column number. The grid and text boxes are built once in DelayedBuild. Drilling into
 * a row puts that class in the data cache and opens the shared modify view.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ClassesView : View<SiTiming>
    {
        // -------------  Helpers  -------------

        private class Columns : ColumnsBase
        {
            /// <summary>
            /// An argument of 0 gives a layout with no eligibility columns, which is what
            /// DelayedBuild uses before any combined event is read.
            /// </summary>
            public Columns( int eligibilityFields )
                : base( false )
            {
                ClassName = new Column( columns );
                CourseName = new Column( columns );
                MassStart = new Column( columns );
                EntriesCount = new Column( columns );
                // A single RepeatingColumn covers eligibilityFields adjacent columns, so two
                // eligibility entries give two "Entries ..." columns.
                EntriesCountEligibility = new RepeatingColumn( columns, eligibilityFields );
                EntriesPunchDataCount = new Column( columns );
            }

            public Column ClassName { get; private set; }
            public Column CourseName { get; private set; }
            public Column MassStart { get; private set; }
            public Column EntriesCount { get; private set; }
            public RepeatingColumn EntriesCountEligibility { get; private set; }
            public Column EntriesPunchDataCount { get; private set; }
        }

        // -------------  Members  -------------

        private bool courseFilter;

        /// <summary>
        /// Replaced on every OpenViewShowData. ColumnTitle, ColumnWidth, ColumnApplies and
        /// ColumnValue read it, so they are only meaningful after a show.
        /// </summary>
        private Columns columns;

        /// <summary>
        /// One instance serves every drill-down. The class to edit reaches it through the data
        /// cache, not through its constructor.
        /// </summary>
        private AddModifyClassView modifyView;

        private TextBoxText courseName;
        private TextBoxText totalEntries;

        private Grid<Class> grid;

        // -------------  Constructor  -------------

        public ClassesView( SiTiming application, View parentView, bool courseFilter )
            : base( application, parentView, false )
        {
            this.courseFilter = courseFilter;
            
            modifyView = new AddModifyClassView( application, this, true, !courseFilter );

            AddToNavigationPanel( new AddModifyClassView( application, this, false, !courseFilter ) );
            // Sort, CSV import and export, and override views are only offered in the event-wide
            // list.
            if( !courseFilter )
            {
                AddToNavigationPanel( new ClassSortView( application, this ) );
                AddToNavigationPanel( new ImportCsvClassesView( application, this, true ) );
                AddToNavigationPanel( new ExportCsvClassesView( application, this ) );
                AddToNavigationPanel( new BadgeCalcOverrideView( application, this ) );
                AddToNavigationPanel( new ColourCalcOverrideViewClass( application, this ) );
            }
        }

        // -------------  Database connecting views  -------------

        protected override void DelayedBuild()
        {
            courseName = new TextBoxText( this );
            courseName.Label = "Course";
            courseName.Enabled = false;
            totalEntries = new TextBoxText( this );
            totalEntries.Label = "Total Entries";
            totalEntries.Enabled = false;

            // Starts with zero eligibility columns because the eligibility count is only read in
            // OpenViewShowData, which redimensions the grid.
            grid = new Grid<Class>( this, new Columns( 0 ).NumberColumns );
            grid.DrillDownDelegate = DrillDown;
        }

        // -------------  iniName overrides  -------------

        public override string GetName()
        {
            return "Classes";
        }

        // -------------  CanShowView  -------------

        protected override bool CanShowView()
        {
            bool show = base.CanShowView();
            // In event-wide mode the view is hidden unless Class.AreAnyTrueClasses finds one in
            // the event's class cache. Course-filtered mode does not make this check.
            if( !courseFilter && !Class.AreAnyTrueClasses( DataTableCacheGet<Event>().ClassCache ) )
            {
                show = false;
            }
            return show;
        }

        // -------------  If this wasn't the parent, should the parent rebuild when return from end?  -------------

        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                // Always true, so this list reshows its data when returning from a child view,
                // such as after an edit in modifyView.
                return true;
            }
        }

        // -------------  Show and Hide data  -------------

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // The course name box is only visible in course-filtered mode, where the cached Course
            // also supplies the class list.
            courseName.Visible = courseFilter;
            Class[] classes;
            if( !courseFilter )
            {
                classes = Class.GetClassesForEvent( DataTableCacheGet<Event>() );
            }
            else
            {
                Course course = DataTableCacheGet<Course>();
                courseName.Value = course.Name;
                classes = Class.GetClassesForCourse( course );
            }

            // The layout is rebuilt on each show because the eligibility count can differ between
            // combined events. The grid is redimensioned before titles, widths and hides are set
            // for the new count.
            columns = new Columns( DataTableCacheGet<CombinedEvent>().Eligibility.Length );
            grid.Redimension( columns.NumberColumns );
            string[] titles = new string[columns.NumberColumns];
            int[] widths = new int[columns.NumberColumns];
            bool[] hides = new bool[columns.NumberColumns];
            for( int id = 0; id < columns.NumberColumns; id++ )
            {
                titles[id] = ColumnTitle( id );
                widths[id] = ColumnWidth( id );
                // Hides are the negation of ColumnApplies, so the only hidden column is the course
                // column in course-filtered mode.
                hides[id] = !ColumnApplies( id );
            }
            grid.SetTitles( titles );
            grid.setColumnWidths( widths );
            grid.SetColumnHides( hides );

            int totalEntriesInt = 0;
            List<Grid<Class>.GridRow> rows = new List<Grid<Class>.GridRow>();
            foreach( Class classObj in classes )
            {
                // Entries are fetched once per class and shared by every ColumnValue call for that
                // row.
                EntryEvent[] entriesForClass = EntryEvent.GetEntriesByClass( classObj, null );
                // The sum of each listed class's entry count, shown in the Total Entries box once
                // all rows are built.
                totalEntriesInt += entriesForClass.Length;
                string[] row = new string[grid.getColumnCount()];
                for( int columnNo = 0; columnNo < columns.NumberColumns; columnNo++ )
                {
                    row[columnNo] = ColumnValue( classObj, entriesForClass, columnNo );
                }
                rows.Add( new Grid<Class>.GridRow( row, classObj ) );
            }
            grid.SetData( rows.ToArray() );
            totalEntries.Value = totalEntriesInt.ToString();
        }

        // -------------  Grid  -------------

        private string ColumnTitle( int columnNo )
        {
            // The eligibility block is checked first. A column's offset within the block picks the
            // Eligibility element, so the second repeat is titled "Entries " plus
            // Eligibility[1].Name.
            if( columns.EntriesCountEligibility.ContainsColumnNo( columnNo ) )
            {
                return "Entries " + DataTableCacheGet<CombinedEvent>().Eligibility[columns.EntriesCountEligibility.GetRepeatPtrFromColumnNumber( columnNo )].Name;
            }
            if( columnNo == columns.ClassName.Number )
            {
                return "Name";
            }
            if( columnNo == columns.CourseName.Number )
            {
                return "Course";
            }
            if( columnNo == columns.MassStart.Number )
            {
                return "Mass Start";
            }
            if( columnNo == columns.EntriesCount.Number )
            {
                return "Entries";
            }
            if( columnNo == columns.EntriesPunchDataCount.Number )
            {
                return "Entries with punch data";
            }
            // Column numbers that match no column get an empty title.
            return string.Empty;
        }

        private int ColumnWidth( int columnNo )
        {
            // Fixed widths per column kind; all eligibility columns share one width, and an
            // unmatched column gets 0.
            if( columns.EntriesCountEligibility.ContainsColumnNo( columnNo ) )
            {
                return 120;
            }
            if( columnNo == columns.ClassName.Number )
            {
                return 200;
            }
            if( columnNo == columns.CourseName.Number )
            {
                return 200;
            }
            if( columnNo == columns.MassStart.Number )
            {
                return 100;
            }
            if( columnNo == columns.EntriesCount.Number )
            {
                return 120;
            }
            if( columnNo == columns.EntriesPunchDataCount.Number )
            {
                return 120;
            }
            return 0;
        }

        /// <summary>
        /// Every column applies except the course column in course-filtered mode, where every row
        /// would show the same course.
        /// </summary>
        private bool ColumnApplies( int columnNo )
        {
            if( columns.EntriesCountEligibility.ContainsColumnNo( columnNo ) )
            {
                return true;
            }
            if( columnNo == columns.CourseName.Number && courseFilter )
            {
                return false;
            }
            return true;
        }

        private string ColumnValue( Class classObj, EntryEvent[] entries, int columnNo )
        {
            if( columns.EntriesCountEligibility.ContainsColumnNo( columnNo ) )
            {
                // Counts this class's entries that remain after FilterEntriesForNonEligible with
                // this repeat's eligibility. Here the eligibility is reached through the class's
                // own event rather than through the cache used for titles.
                return EntryEvent.FilterEntriesForNonEligible( entries, classObj.Event.CombinedEvent.Eligibility[columns.EntriesCountEligibility.GetRepeatPtrFromColumnNumber( columnNo )] ).Length.ToString();
            }
            if( columnNo == columns.ClassName.Number )
            {
                return classObj.Name;
            }
            if( columnNo == columns.CourseName.Number )
            {
                return classObj.Course.Name;
            }
            if( columnNo == columns.MassStart.Number )
            {
                // Blank when the class has no mass start time; otherwise the class's event formats
                // it as hours, minutes and seconds.
                return classObj.MassStartTime.HasValue ? classObj.Event.FormatTimespanTimeOfDay( TimeFormatType.HoursMinutesSeconds, classObj.MassStartTime, false ) : string.Empty;
            }
            if( columnNo == columns.EntriesCount.Number )
            {
                return entries.Length.ToString();
            }
            if( columnNo == columns.EntriesPunchDataCount.Number )
            {
                // Counts entries whose AnyData is true, so 5 entries of which 3 have data gives
                // "3".
                int entriesWithData = 0;
                foreach( EntryEvent entry in entries )
                {
                    if( entry.AnyData )
                    {
                        entriesWithData++;
                    }
                }
                return entriesWithData.ToString();
            }
            return string.Empty;
        }

        // -------------  Drill Down  -------------

        /** Drill down for grid */
        private void DrillDown( Class classObj )
        {
            // The class is put in the cache, together with Application.RefreshClass, before
            // opening, because the shared modifyView takes its class from the cache.
            DataTableCacheSet( classObj, Application.RefreshClass );
            Application.OpenView( modifyView );
        }
    }
}
