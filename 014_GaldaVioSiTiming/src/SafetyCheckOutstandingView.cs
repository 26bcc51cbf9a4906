/*
 * Lists the SI cards that GetOutstandingCards reports as outstanding for the safety check, with
 * their last punch, entry details, start time and time elapsed since that start, and opens a
 * details view on drill-down. Opening the view fills the sort, course and exclude-at drop-downs,
 * resets Include Deleted to checked and calls Refresh. Every filter change and every return from a
 * child view also calls Refresh. Refresh reads the time of day once, fetches the cards and may
 * re-sort them, rebuilds the column titles, widths and visibility, filters the rows and updates
 * the count and last-refreshed labels. ColumnTitle, ColumnWidth, ColumnApplies and CellValue each
 * map a column number to its column through the same chain of comparisons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class SafetyCheckOutstandingView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
    {
        /// <summary>
        /// Row filter used in Refresh. All keeps every card, EntriesOnly drops unidentified cards
        /// and UnidentifiedOnly keeps only unidentified cards.
        /// </summary>
        private enum Show
        {
            All,
            EntriesOnly,
            UnidentifiedOnly
        }

        /// <summary>
        /// Each choice is an array of sort orders passed to GetOutstandingCards. An empty array
        /// makes Refresh do its own sort by elapsed time.
        /// </summary>
        private DropDownList<SafetyCard.SortOrder[]> sortBy;
        /// <summary>
        /// When a control master is chosen, cards whose last punch maps to it are left out of the
        /// grid.
        /// </summary>
        private DropDownList<ControlMaster> excludeAtControlMaster;
        private DropDownList<Show> show;
        private DropDownList<Course> course;
        private CheckBox showDeleted;
        private DataLabel outstandingCount;
        private DataLabel lastRefreshTime;
        private Grid<SafetyCard> outstanding;
        private Columns columns;
        /// <summary>
        /// Set in OpenViewShowData when the event's courses have more than one distinct common
        /// start control. Only then is the Start column shown.
        /// </summary>
        private bool multipleStarts;
        /// <summary>
        /// Built once and reused for every drill-down.
        /// </summary>
        private SafetyPunchDetailsView safetyPunchDetailsView;

        /// <summary>
        /// Holds one Column per grid column. ColumnTitle, ColumnWidth, ColumnApplies and CellValue
        /// compare a column index against these Number values, and NumberColumns sizes the grid and
        /// every per-column array.
        /// </summary>
        private class Columns : ColumnsBase
        {
            public Columns()
                : base(false)
            {
                // A new column must be added here and handled in all four column methods.
                // Otherwise it gets an empty title and width 0, it is hidden, and its cells are
                // empty.
                SiCard = new Column(columns);
                Time = new Column(columns);
                Control = new Column(columns);
                BibNumber = new Column(columns);
                Name = new Column(columns);
                Category = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                CourseClass = new Column(columns);
                StartControl = new Column(columns);
                StartTime = new Column(columns);
                ElapsedTime = new Column(columns);
                Source = new Column(columns);
                Notes = new Column(columns);
            }

            public Column SiCard { get; private set; }
            public Column Time { get; private set; }
            public Column Control { get; private set; }
            public Column BibNumber { get; private set; }
            public Column Name { get; private set; }
            public Column Category { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column CourseClass { get; private set; }
            public Column StartControl { get; private set; }
            public Column StartTime { get; private set; }
            public Column ElapsedTime { get; private set; }
            public Column Source { get; private set; }
            public Column Notes { get; private set; }
        }

        public SafetyCheckOutstandingView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            this.safetyPunchDetailsView = new SafetyPunchDetailsView(application, this);
        }

        /// <summary>
        /// Every drop-down and the check box send their changes to Refresh, so a new filter takes
        /// effect at once. The sort, course and exclude lists are filled later in OpenViewShowData
        /// because they depend on the event.
        /// </summary>
        protected override void DelayedBuild()
        {
            this.sortBy = new DropDownList<SafetyCard.SortOrder[]>(this);
            this.sortBy.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.sortBy.Label = "Sort by";
            this.sortBy.ChangeDelegate = ChangeSortBy;
            this.show = new DropDownList<Show>(this);
            this.show.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.show.Label = "Show";
            this.show.ChangeDelegate = ChangeShow;
            // The Show choices come from the enum, so they are fixed and set once here instead of
            // on each open.
            this.show.SetDataDirect(CommonFunctions.GetEnumData<Show>(typeof(Show)));
            this.course = new DropDownList<Course>(this);
            this.course.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.course.Label = "Course";
            this.course.ChangeDelegate = ChangeCourse;
            this.excludeAtControlMaster = new DropDownList<ControlMaster>(this);
            this.excludeAtControlMaster.Label = "Exclude those at";
            this.excludeAtControlMaster.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.excludeAtControlMaster.ChangeDelegate = ChangeExcludeAtControlMaster;
            this.showDeleted = new CheckBox(this);
            this.showDeleted.Text = "Include Deleted?";
            this.showDeleted.ChangeDelegate = new CheckBox.CheckBoxChangeDelegate(ChangeShowDeleted);
            LayoutPanel panelRefreshTimes = new LayoutPanel(this, true);
            this.outstandingCount = new DataLabel(panelRefreshTimes);
            this.lastRefreshTime = new DataLabel(panelRefreshTimes);
            this.columns = new Columns();
            // The grid always has every column. Columns that do not apply are only hidden, through
            // SetColumnHides in Refresh.
            this.outstanding = new Grid<SafetyCard>(this, this.columns.NumberColumns);
            this.outstanding.DrillDownDelegate = new Grid<SafetyCard>.GridDrillDownDelegate(ViewDetails);
        }

        /// <summary>
        /// Each change handler only refreshes and keeps no state of its own.
        /// </summary>
        private void ChangeSortBy()
        {
            Refresh();
        }

        private void ChangeShow()
        {
            Refresh();
        }

        private void ChangeCourse()
        {
            Refresh();
        }

        private void ChangeExcludeAtControlMaster()
        {
            Refresh();
        }

        private void ChangeShowDeleted()
        {
            Refresh();
        }

        public override string GetName()
        {
            return "View Outstanding Participants";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Starts from the application's standard safety-check sort orders and adds "Elapsed
            // Time" with an empty order array. Refresh checks for that empty array and then sorts
            // by elapsed time itself.
            List<DropDownList<SafetyCard.SortOrder[]>.DropDownListData> sortByData = new List<DropDownList<SafetyCard.SortOrder[]>.DropDownListData>(this.Application.GetStandardSafetyCheckSortOrderData(this.DataTableCacheGet.Event));
            sortByData.Add(new DropDownList<SafetyCard.SortOrder[]>.DropDownListData("Elapsed Time", new SafetyCard.SortOrder[] { }));
            this.sortBy.Data = sortByData.ToArray();
            // The same course list feeds the course filter and the search for distinct start
            // controls.
            Course[] courses = Course.GetCoursesForEvent(this.DataTableCacheGet.Event);
            this.course.SetDataDirect(courses);
            // it's important to use a list rather than a hashtable to get the ordering correct
            List<ControlMaster> allStarts = new List<ControlMaster>();
            foreach (Course courseTmp in courses)
            {
                // Courses with no common start across all variants are skipped, so they add no
                // start and cannot make multipleStarts true. For example, three courses starting
                // at S1, S1 and S2 give two distinct starts, so the Start column is shown.
                ControlMaster startControl = courseTmp.CommonStartControlAllVariants;
                if (startControl != null)
                {
                    if (!allStarts.Contains(startControl))
                    {
                        allStarts.Add(startControl);
                    }
                }
            }
            this.multipleStarts = allStarts.Count > 1;
            List<DropDownList<ControlMaster>.DropDownListData> dataForStartControls = new List<DropDownList<ControlMaster>.DropDownListData>();
            // The exclude list offers every control master of the event, not just the starts found
            // above, each shown by its short control name.
            foreach (ControlMaster startControl in this.DataTableCacheGet.Event.ControlMasters)
            {
                dataForStartControls.Add(new DropDownList<ControlMaster>.DropDownListData(startControl.Event.ControlNamingModel.ControlMasterNameShort(startControl), startControl));
            }
            this.excludeAtControlMaster.Data = dataForStartControls.ToArray();
            // Include Deleted is reset to checked each time the view is opened from its parent.
            this.showDeleted.Value = true;
            Refresh();
        }

        /// <summary>
        /// Coming back from the details view refreshes the list, so elapsed times and card states
        /// are current.
        /// </summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            Refresh();
        }

        public void Refresh()
        {
            // Read once, so the elapsed-time sort, every Elapsed Time cell and the Last Refreshed
            // label all use the same instant.
            TimeSpan refreshTime = this.DataTableCacheGet.Event.TimeNowTimeOfDay(false);
            SafetyCard[] allOutstanding = SafetyCard.GetOutstandingCards(this.DataTableCacheGet.Event, this.showDeleted.Value, this.sortBy.Value);
            // because we can't sort the results of GetOutstandingCards all the time as it's also used by the edit screen
            // we will do it after the call
            if (this.sortBy.Value.Length == 0)
            {
                // Negating CompareTimes reverses its ordering of the two elapsed times. Both times
                // are computed against the same refreshTime.
                Array.Sort(allOutstanding, (x, y) => -CommonFunctions.CompareTimes(SafetyCheckOutstandingView.ElapsedTime(refreshTime, x), SafetyCheckOutstandingView.ElapsedTime(refreshTime, y), false));
            }
            // Titles, widths and hides are recomputed on every refresh. The bib, category, club,
            // country and start columns depend on event settings and on multipleStarts.
            string[] titles = new string[this.columns.NumberColumns];
            int[] widths = new int[this.columns.NumberColumns];
            bool[] hides = new bool[this.columns.NumberColumns];
            for (int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++)
            {
                titles[columnNo] = ColumnTitle(columnNo);
                widths[columnNo] = ColumnWidth(columnNo);
                hides[columnNo] = !ColumnApplies(columnNo);
            }
            this.outstanding.Titles = titles;
            this.outstanding.setColumnWidths(widths);
            this.outstanding.SetColumnHides(hides);
            List<Grid<SafetyCard>.GridRow> rows = new List<Grid<SafetyCard>.GridRow>();
            int outstandingCount = 0;
            // The filters combine: if the show, course or exclude-at check clears add, the card is
            // dropped.
            foreach (SafetyCard curSafetyCard in allOutstanding)
            {
                bool add = true;
                // Show.All has no case, so it leaves add true.
                switch (this.show.Value)
                {
                    case Show.EntriesOnly:
                        {
                            if (curSafetyCard.Unidentified)
                            {
                                add = false;
                            }
                            break;
                        }
                    case Show.UnidentifiedOnly:
                        {
                            if (!curSafetyCard.Unidentified)
                            {
                                add = false;
                            }
                            break;
                        }
                }
                // Once a course is chosen, cards with no class are dropped as well, because they
                // cannot match it.
                if (this.course.ValueSelected)
                {
                    if (curSafetyCard.Class == null || this.course.Value != curSafetyCard.Class.Course)
                    {
                        add = false;
                    }
                }
                if (this.excludeAtControlMaster.Value != null)
                {
                    // If the last punch's station maps to no control master, the card is kept even
                    // when an exclusion is set.
                    ControlMaster cm = this.DataTableCacheGet.Event.GetControlMasterForStation(curSafetyCard.LastPunch.StationConfig);
                    if (cm != null)
                    {
                        if (cm == this.excludeAtControlMaster.Value)
                        {
                            add = false;
                        }
                    }
                }
                if (add)
                {
                    // The row's text colour comes from the status of the last punch and is used
                    // for every cell in the row.
                    System.Drawing.Color defaultForeColour = PunchDataHelper.StatusColour(SafetyCard.PunchStatus(curSafetyCard.LastPunch));
                    GridCell[] values = new GridCell[this.columns.NumberColumns];
                    for (int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++)
                    {
                        values[columnNo] = CellValue(refreshTime, curSafetyCard, defaultForeColour, columnNo);
                    }
                    rows.Add(new Grid<SafetyCard>.GridRow(curSafetyCard, values));
                    // Only displayed rows that are outstanding and not deleted are counted, so
                    // deleted cards shown under Include Deleted do not raise the count. For
                    // example, five shown rows where two are deleted and three are outstanding and
                    // not deleted read "3 Outstanding Participants".
                    if (curSafetyCard.OutstandingAndNotDeleted)
                    {
                        outstandingCount++;
                    }
                }
            }
            this.outstanding.SetData(rows.ToArray());
            this.outstandingCount.Text = outstandingCount + " Outstanding Participants";
            this.lastRefreshTime.Text = "Last Refreshed: " + this.DataTableCacheGet.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, refreshTime, false);
        }

        /// <summary>
        /// Returns an empty title for any column number that matches no column.
        /// </summary>
        private string ColumnTitle(int columnNo)
        {
            if (columnNo == this.columns.SiCard.Number)
            {
                return "SI-Card";
            }
            else if (columnNo == this.columns.Time.Number)
            {
                return "Time";
            }
            else if (columnNo == this.columns.Control.Number)
            {
                return "Control";
            }
            else if (columnNo == this.columns.BibNumber.Number)
            {
                // The bib column title comes from the event's own bib label.
                return SiCard.BibNumberTypeLabel(this.DataTableCacheGet.Event, false);
            }
            else if (columnNo == this.columns.Name.Number)
            {
                return "Name";
            }
            else if (columnNo == this.columns.Category.Number)
            {
                // The category and club titles use the combined event's configured labels. They
                // are empty when no type is set, and ColumnApplies then hides those columns too.
                CategoryType categoryType = this.DataTableCacheGet.Event.CombinedEvent.CategoryType;
                if (categoryType != null)
                {
                    return categoryType.Label;
                }
                return string.Empty;
            }
            else if (columnNo == this.columns.Club.Number)
            {
                SiTimingBase.ClubTypeConfig.ClubTypeConfig clubType = this.DataTableCacheGet.Event.CombinedEvent.ClubType;
                if (clubType != null)
                {
                    return clubType.Label;
                }
                return string.Empty;
            }
            else if (columnNo == this.columns.Country.Number)
            {
                return "Country";
            }
            else if (columnNo == this.columns.CourseClass.Number)
            {
                return "Course/Class";
            }
            else if (columnNo == this.columns.StartControl.Number)
            {
                return "Start";
            }
            else if (columnNo == this.columns.StartTime.Number)
            {
                return "Start Time";
            }
            else if (columnNo == this.columns.ElapsedTime.Number)
            {
                return "Elapsed Time";
            }
            else if (columnNo == this.columns.Source.Number)
            {
                return "Source";
            }
            else if (columnNo == this.columns.Notes.Number)
            {
                return "Notes";
            }
            return string.Empty;
        }

        /// <summary>
        /// Fixed width for each column, with Notes the widest at 400. Any unmatched column number
        /// gets 0.
        /// </summary>
        private int ColumnWidth(int columnNo)
        {
            if (columnNo == this.columns.SiCard.Number)
            {
                return 80;
            }
            else if (columnNo == this.columns.Time.Number)
            {
                return 80;
            }
            else if (columnNo == this.columns.Control.Number)
            {
                return 100;
            }
            else if (columnNo == this.columns.BibNumber.Number)
            {
                return 80;
            }
            else if (columnNo == this.columns.Name.Number)
            {
                return 120;
            }
            else if (columnNo == this.columns.Category.Number)
            {
                return 60;
            }
            else if (columnNo == this.columns.Club.Number)
            {
                return 60;
            }
            else if (columnNo == this.columns.Country.Number)
            {
                return 50;
            }
            else if (columnNo == this.columns.CourseClass.Number)
            {
                return 100;
            }
            else if (columnNo == this.columns.StartControl.Number)
            {
                return 120;
            }
            else if (columnNo == this.columns.StartTime.Number)
            {
                return 120;
            }
            else if (columnNo == this.columns.ElapsedTime.Number)
            {
                return 80;
            }
            else if (columnNo == this.columns.Source.Number)
            {
                return 80;
            }
            else if (columnNo == this.columns.Notes.Number)
            {
                return 400;
            }
            return 0;
        }

        /// <summary>
        /// A false result hides the column. Bib, category, club, country and start depend on event
        /// settings or multipleStarts, and every other column is shown.
        /// </summary>
        private bool ColumnApplies(int columnNo)
        {
            if (columnNo == this.columns.SiCard.Number)
            {
                return true;
            }
            else if (columnNo == this.columns.Time.Number)
            {
                return true;
            }
            else if (columnNo == this.columns.Control.Number)
            {
                return true;
            }
            else if (columnNo == this.columns.BibNumber.Number)
            {
                return this.DataTableCacheGet.Event.BibNumberApplies(false);
            }
            else if (columnNo == this.columns.Name.Number)
            {
                return true;
            }
            else if (columnNo == this.columns.Category.Number)
            {
                return (this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null);
            }
            else if (columnNo == this.columns.Club.Number)
            {
                return (this.DataTableCacheGet.Event.CombinedEvent.ClubType != null);
            }
            else if (columnNo == this.columns.Country.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.UseCountry;
            }
            else if (columnNo == this.columns.CourseClass.Number)
            {
                return true;
            }
            else if (columnNo == this.columns.StartControl.Number)
            {
                return this.multipleStarts;
            }
            else if (columnNo == this.columns.StartTime.Number)
            {
                return true;
            }
            else if (columnNo == this.columns.ElapsedTime.Number)
            {
                return true;
            }
            else if (columnNo == this.columns.Source.Number)
            {
                return true;
            }
            else if (columnNo == this.columns.Notes.Number)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one cell for a card, mostly from a card property in the row colour. Start, Start
        /// Time and Elapsed Time return GridCell.Empty when their data is missing.
        /// </summary>
        private GridCell CellValue(TimeSpan refreshTime, SafetyCard outstanding, Color defaultForeColour, int columnNo)
        {
            if (columnNo == this.columns.SiCard.Number)
            {
                return new GridCell(outstanding.CardNumber.ToString(), defaultForeColour);
            }
            else if (columnNo == this.columns.Time.Number)
            {
                return new GridCell(outstanding.LastPunch.CalculatedTimeOfDaySafety(TimeFormatType.Display, false), defaultForeColour);
            }
            else if (columnNo == this.columns.Control.Number)
            {
                return new GridCell(SafetyCard.ControlLegend(outstanding.LastPunch, this.DataTableCacheGet.Event), defaultForeColour);
            }
            else if (columnNo == this.columns.BibNumber.Number)
            {
                return this.Application.GridCellDisplayBibNumber(outstanding.BibNumberForDisplay(false), defaultForeColour, null);
            }
            else if (columnNo == this.columns.Name.Number)
            {
                return new GridCell(outstanding.NameForDisplay, defaultForeColour);
            }
            else if (columnNo == this.columns.Category.Number)
            {
                return new GridCell(outstanding.Category, defaultForeColour);
            }
            else if (columnNo == this.columns.Club.Number)
            {
                return new GridCell(outstanding.Club, defaultForeColour);
            }
            else if (columnNo == this.columns.Country.Number)
            {
                return new GridCell(outstanding.Country, defaultForeColour);
            }
            else if (columnNo == this.columns.CourseClass.Number)
            {
                return new GridCell(Class.CourseClassFormat(outstanding.Class), defaultForeColour);
            }
            else if (columnNo == this.columns.StartControl.Number)
            {
                Class cls = outstanding.Class;
                if (cls == null)
                {
                    return GridCell.Empty;
                }
                // Shows the course's common start control. The cell is empty when the card has no
                // class or its course has no common start across variants.
                ControlMaster startControl = cls.Course.CommonStartControlAllVariants;
                if (startControl == null)
                {
                    return GridCell.Empty;
                }
                return new GridCell(startControl.RecordRepresentation, defaultForeColour);
            }
            else if (columnNo == this.columns.StartTime.Number)
            {
                StoredTimeSource? startTime = outstanding.StartTime;
                if (startTime != null)
                {
                    // The text is the start source's enum name run through FormatEnumName, then a
                    // space, then the formatted start time.
                    return new GridCell(CommonFunctions.FormatEnumName(startTime.Value.Source.ToString()) + " " + DataTableCacheGet.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, startTime.Value.Time, false), defaultForeColour);
                }
                return GridCell.Empty;
            }
            else if (columnNo == this.columns.ElapsedTime.Number)
            {
                // Uses the same calculation as the elapsed-time sort, so the sort order and this
                // column agree.
                TimeSpan? elapsedTime = SafetyCheckOutstandingView.ElapsedTime(refreshTime, outstanding);
                if (elapsedTime != null)
                {
                    return new GridCell(DataTableCacheGet.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, elapsedTime, false), defaultForeColour);
                }
                return GridCell.Empty;
            }
            else if (columnNo == this.columns.Source.Number)
            {
                return new GridCell(outstanding.Source, defaultForeColour);
            }
            else if (columnNo == this.columns.Notes.Number)
            {
                return new GridCell(outstanding.SafetyNotes, defaultForeColour);
            }
            return GridCell.Empty;
        }

        /// <summary>
        /// Returns refreshTime minus the card's stored start time, or null when the card has no
        /// start time. For example, a refresh at 11:20:00 with a start at 10:05:00 gives 1:15:00.
        /// </summary>
        private static TimeSpan? ElapsedTime(TimeSpan refreshTime, SafetyCard outstanding)
        {
            StoredTimeSource? startTime = outstanding.StartTime;
            if (startTime == null)
            {
                return null;
            }
            StoredTimeSource startTimeValue = startTime.Value;
            TimeSpan? elapsedTime = refreshTime - startTimeValue.Time;
            if (elapsedTime == null)
            {
                return null;
            }
            return refreshTime - startTimeValue.Time;
        }

        /// <summary>
        /// Hands the card to the reused details view before opening it. OpenViewFromChildShowData
        /// refreshes the list when the user comes back.
        /// </summary>
        private void ViewDetails(SafetyCard safetyCard)
        {
            this.safetyPunchDetailsView.SetSafetyCard(safetyCard);
            this.Application.OpenView(this.safetyPunchDetailsView);
        }
    }
}
