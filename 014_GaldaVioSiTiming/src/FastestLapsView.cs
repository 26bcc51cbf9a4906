/*
 * Shows a grid of the fastest laps for one chosen course or class and lap section, with optional
 * filters. DelayedBuild creates the selectors and a grid whose column count comes from the nested
 * Columns layout. OpenViewShowData loads the allowed courses, fills the lap-section list, then
 * calls Refresh. Each selector change calls Refresh, and a course or class change first refills
 * the lap sections. Refresh rebuilds the headings, widths and hidden flags from the current event
 * settings, asks EntryEvent.GetFastestLaps for the laps, and turns each lap into one row through
 * the per-column dispatch methods.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class FastestLapsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView, ILicenceRestrictedView, ICourseTypeRestrictedView
    {
        /// <summary>
        /// Fixed column layout shared by every per-column method; its NumberColumns sizes the grid
        /// and every heading, width, hidden and value array.
        /// </summary>
        private Columns columns;

        /// <summary>
        /// Supplies the courses offered by the course/class selector, filtered through
        /// CourseAllowed.
        /// </summary>
        private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        private CourseClassResultsSelectionControl courseClass;
        /// <summary>
        /// The value is a zero-based lap section index, not a lap number.
        /// </summary>
        private DropDownList< int> lapSectionPtr;
        private CheckBox onePerCompetitor;
        private TopNControl topN;
        private GridNoData grid;

        public FastestLapsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            // Must exist before the grid is built, because the grid takes its column count from
            // it.
            columns = new Columns();

            #region Initialise Controls

            courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            courseClassSelectionHelper.AppliesDelegate = CourseAllowed;

            courseClass = new CourseClassResultsSelectionControl(this, courseClassSelectionHelper, false);
            courseClass.ChangeCourseClass = ChangeCourseClass;
            courseClass.Selections.ChangeSelection = ChangeSelection;

            lapSectionPtr = new DropDownList<int>(this);
            // The blank option lets the list have no section chosen, in which case Refresh
            // produces no rows.
            lapSectionPtr.BlankMode = DropDownListBlankMode.AddBlankOption;
            lapSectionPtr.Label = "Lap Section";
            lapSectionPtr.ChangeDelegate = ChangeLapSection;

            onePerCompetitor = new CheckBox(this);
            onePerCompetitor.Text = "Only show each competitor's best lap?";
            onePerCompetitor.ChangeDelegate = ChangeOnePerCompetitor;

            topN = new TopNControl(this);

            // The column count is fixed here for the life of the view; Refresh only hides columns,
            // it never adds them.
            grid = new GridNoData(this, this.columns.NumberColumns);

            #endregion
        }

        public override string GetName()
        {
            return "Fastest Laps";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.SubsidiaryScoring;
        }
        
        /// <summary>
        /// A course qualifies if it is scored by laps or has lap controls; for example, a course
        /// with another result method still qualifies when GotLapControls is true.
        /// </summary>
        public bool CourseAllowed(Course course)
        {
            return course.ResultMethod == ResultMethod.Laps ||
                   course.GotLapControls;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Courses must be loaded and the selector configured before the lap sections are
            // filled, since RefillLapSections reads the selected course class, and Refresh must
            // come last because it reads both.
            courseClassSelectionHelper.GetCourses();
            courseClass.Configure();

            RefillLapSections();
            Refresh();
        }

        private void ChangeCourseClass(ICourseClass courseClass)
        {
            // A new course or class can have a different set of lap sections, so the list is
            // rebuilt before Refresh reads the section index.
            RefillLapSections();
            Refresh();
        }

        private void ChangeSelection()
        {
            Refresh();
        }

        /// <summary>
        /// Refresh list of lap sections
        /// </summary>
        private void RefillLapSections()
        {
            // Each entry pairs a display name with its section index, which becomes the value
            // Refresh passes on.
            List<DropDownList<int>.DropDownListData> data = new List<DropDownList<int>.DropDownListData>();

            if (courseClass.CourseClass != null)
            {
                // Sections come only from the course's OnlyVariant; with no class selected the
                // list stays empty.
                int number = courseClass.CourseClass.CourseDetails.OnlyVariant.NumberLapSections;

                for (int l = 0; l < number; l++)
                {
                    // A null section name becomes an empty string so every entry still has text.
                    data.Add(new DropDownList<int>.DropDownListData(courseClass.CourseClass.CourseDetails.OnlyVariant.LapSectionNameForReporting(l) ?? string.Empty, l));
                }
            }
            lapSectionPtr.Data = data.ToArray();
            // The list is shown only when there is a real choice, that is with two or more
            // sections.
            lapSectionPtr.Visible = (data.Count > 1);

            // With a single section the list is hidden, so that section is selected here;
            // otherwise ValueSelected would stay false and the grid would stay empty. With zero
            // sections nothing is selected.
            if (data.Count == 1)
            {
                lapSectionPtr.Value = data[0].Data;
            }
        }
        private void ChangeLapSection()
        {
            Refresh();
        }

        private void ChangeOnePerCompetitor()
        {
            Refresh();
        }

        /// <summary>
        /// Recomputes the layout on every call because column visibility depends on event settings
        /// and on the class selector, which can change between calls.
        /// </summary>
        public void Refresh()
        {
            string[] headings = new string[columns.NumberColumns];
            int[] widths = new int[columns.NumberColumns];
            bool[] hidden = new bool[columns.NumberColumns];

            for (int c = 0; c < columns.NumberColumns; c++)
            {
                headings[c] = ColumnTitle(c);
                widths[c] = ColumnWidth(c);
                // A column is hidden exactly when ColumnApplies says it does not apply.
                hidden[c] = !ColumnApplies(c);
            }
            grid.SetTitles(headings);
            grid.setColumnWidths(widths);
            grid.SetColumnHides(hidden);

            List<GridNoData.GridNoDataRow> data = new List<GridNoData.GridNoDataRow>();

            // Without both a class and a lap section, an empty row array is passed, which clears
            // any previous rows.
            if ((courseClass.CourseClass != null) &&
                (lapSectionPtr.ValueSelected))
            {
                // The checkbox chooses between one lap per competitor and all laps. The selections
                // supply the category, handicap and eligibility filters, and topN limits how many
                // laps come back.
                IEnumerable<Lap> laps = EntryEvent.GetFastestLaps(courseClass.CourseClass, lapSectionPtr.Value, onePerCompetitor.Value ? FastestLapsType.OnePerCompetitor : FastestLapsType.All,
                                                       courseClass.Selections.Categories, courseClass.Selections.Handicap, courseClass.Selections.Eligibility, topN.Value, null);
                foreach (Lap lap in laps)
                {
                    string[] values = new string[columns.NumberColumns];
                    for (int c = 0; c < columns.NumberColumns; c++)
                    {
                        // Each row gets one value per column, hidden columns included, so row
                        // positions line up with the headings.
                        values[c] = ColumnValue(lap, c);
                    }
                    data.Add(new GridNoData.GridNoDataRow(values));
                }
            }
            grid.SetData(data.ToArray());
        }

        /// <summary>
        /// Each per-column method compares the index with each column's Number in turn; an index
        /// that matches none gives an empty title.
        /// </summary>
        private string ColumnTitle(int columnNo)
        {
            if (columnNo == columns.Position.Number)
            {
                return "Pos";
            }
            if (columnNo == columns.BibNumber.Number)
            {
                return EntryEvent.BibNumberTypeLabel(DataTableCacheGet.Event, true);
            }
            if (columnNo == columns.TeamName.Number)
            {
                return "Name";
            }
            if (columnNo == columns.Club.Number)
            {
                // The Club heading is the event's configured club type label, or empty when no
                // type is set, which is also when ColumnApplies hides the column.
                var clubType = DataTableCacheGet.Event.CombinedEvent.ClubType;
                if (clubType != null)
                {
                    return clubType.Label;
                }
                return string.Empty;
            }
            if (columnNo == columns.Country.Number)
            {
                return "Country";
            }
            if (columnNo == columns.Category.Number)
            {
                // Works the same way as the Club heading, using the event's category type.
                var category = DataTableCacheGet.Event.CombinedEvent.CategoryType;
                if (category != null)
                {
                    return category.Label;
                }
                return string.Empty;
            }
            if (columnNo == columns.Class.Number)
            {
                return "Class";
            }
            if (columnNo == columns.LapTime.Number)
            {
                return "Lap Time";
            }
            if (columnNo == columns.Competitor.Number)
            {
                return "Competitor";
            }
            if (columnNo == columns.LapNo.Number)
            {
                return "Lap";
            }
            return string.Empty;
        }

        /// <summary>
        /// Widths for each column; an unmatched index gets zero.
        /// </summary>
        private int ColumnWidth(int columnNo)
        {
            if (columnNo == columns.Position.Number)
            {
                return 80;
            }
            if (columnNo == columns.BibNumber.Number)
            {
                return 80;
            }
            if (columnNo == columns.TeamName.Number)
            {
                return 150;
            }
            if (columnNo == columns.Club.Number)
            {
                return 100;
            }
            if (columnNo == columns.Country.Number)
            {
                return 80;
            }
            if (columnNo == columns.Category.Number)
            {
                return 80;
            }
            if (columnNo == columns.Class.Number)
            {
                return 100;
            }
            if (columnNo == columns.LapTime.Number)
            {
                return 80;
            }
            if (columnNo == columns.Competitor.Number)
            {
                return 100;
            }
            if (columnNo == columns.LapNo.Number)
            {
                return 80;
            }
            return 0;
        }

        /// <summary>
        /// Position, name, lap time and lap number always show. The other columns follow event
        /// settings or the class selector.
        /// </summary>
        private bool ColumnApplies(int columnNo)
        {
            if (columnNo == columns.Position.Number)
            {
                return true;
            }
            if (columnNo == columns.BibNumber.Number)
            {
                // Whether a bib number is shown is decided by LapSectionHelper for the current
                // event.
                return LapSectionHelper.ShowBibNumberColumn(this.DataTableCacheGet.Event);
            }
            if (columnNo == columns.TeamName.Number)
            {
                return true;
            }
            if (columnNo == columns.Club.Number)
            {
                return DataTableCacheGet.Event.CombinedEvent.ClubType != null;
            }
            if (columnNo == columns.Country.Number)
            {
                return DataTableCacheGet.Event.CombinedEvent.UseCountry;
            }
            if (columnNo == columns.Category.Number)
            {
                return DataTableCacheGet.Event.CombinedEvent.CategoryType != null;
            }
            if (columnNo == columns.Class.Number)
            {
                return courseClass.ShowClassName;
            }
            if (columnNo == columns.LapTime.Number)
            {
                return true;
            }
            if (columnNo == columns.Competitor.Number)
            {
                return DataTableCacheGet.Event.CanShowCompetitorRepresentationOnSplit;
            }
            if (columnNo == columns.LapNo.Number)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Produces the cell text for one lap; an unmatched index gives an empty string.
        /// </summary>
        private string ColumnValue(Lap lap, int columnNo)
        {
            if (columnNo == columns.Position.Number)
            {
                return lap.Position.ToString();
            }
            if (columnNo == columns.BibNumber.Number)
            {
                return lap.BibNumberForDisplay(true).Number;
            }
            if (columnNo == columns.TeamName.Number)
            {
                return lap.EntryEvent.Entry.NameForDisplay;
            }
            if (columnNo == columns.Club.Number)
            {
                return lap.EntryEvent.Entry.Club;
            }
            if (columnNo == columns.Country.Number)
            {
                return lap.EntryEvent.Entry.Country;
            }
            if (columnNo == columns.Category.Number)
            {
                return lap.EntryEvent.Entry.Category;
            }
            if (columnNo == columns.Class.Number)
            {
                return lap.EntryEvent.Class.Name;
            }
            if (columnNo == columns.LapTime.Number)
            {
                // Lap times use the event's display format for elapsed times, not a fixed format.
                return DataTableCacheGet.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, lap.LapTime);
            }
            if (columnNo == columns.Competitor.Number)
            {
                return lap.CompetitorRepresentation;
            }
            if (columnNo == columns.LapNo.Number)
            {
                // The lap number goes through CommonFunctions.SmartPosition and then has " lap"
                // appended.
                return CommonFunctions.SmartPosition(lap.LapNumber) + " lap";
            }
            return string.Empty;
        }

        #region ICourseTypeRestrictedView Members

        /// <summary>
        /// Explicit interface implementation so ICourseTypeRestrictedView can reach the view's
        /// event cache.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get { return DataTableCacheGet; }
        }

        #endregion

        /// <summary>
        /// Adding a column means creating it here and adding a branch to each of the four
        /// per-column methods. Without those branches it gets an empty title, zero width, a hidden
        /// flag and empty values.
        /// </summary>
        private class Columns : ColumnsBase
        {
            public Columns()
                : base(false)
            {
                this.Position = new Column(this.columns);
                this.BibNumber = new Column(this.columns);
                this.TeamName = new Column(this.columns);
                this.Club = new Column(this.columns);
                this.Country = new Column(this.columns);
                this.Category = new Column(this.columns);
                this.Class = new Column(this.columns);
                this.LapTime = new Column(this.columns);
                this.Competitor = new Column(this.columns);
                this.LapNo = new Column(this.columns);
            }

            public Column Position { get; private set; }
            public Column BibNumber { get; private set; }
            public Column TeamName { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column Category { get; private set; }
            public Column Class { get; private set; }
            public Column LapTime { get; private set; }
            public Column Competitor { get; private set; }
            public Column LapNo { get; private set; }
        }
    }
}
