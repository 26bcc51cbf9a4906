/*
 * Lists, for the current event, one grid row per location summary from
 * ControlDataSummary.GetControlDataSummaries, showing last punch time and counts of participants
 * visited, outstanding, due next and unallocated SI-Cards. Refresh rebuilds every row from scratch
 * and stamps the refresh time; it runs each time the view opens. Drilling into a row stores that
 * row's control master through DataTableCacheSetControlMaster and opens one of two nested child
 * views built once in the constructor. A row with an Outstanding value opens the outstanding list,
 * and any other row opens the stopped list. The nested view shows the participants for that
 * location, with column titles, visibility and widths worked out on each open, and drilling into a
 * participant opens the entry view.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ParticipantSummaryView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView, ILicenceRestrictedView
    {
        /// <summary>
        /// Both child views are created once and reused for every drill-down; the location they
        /// show is read from their DataTableCacheGet.ControlMaster, not set on the view objects.
        /// </summary>
        private StoppedOrOutstandingView outstandingView;

        private StoppedOrOutstandingView stoppedView;

        /// <summary>
        /// Shows the local time at which Refresh last ran.
        /// </summary>
        private DataLabel lastRefreshTime;
        /// <summary>
        /// Each grid row carries its ControlDataSummary, so DrillDown receives the summary object
        /// rather than the displayed strings.
        /// </summary>
        private Grid<ControlDataSummary> grid;

        public ParticipantSummaryView(SiTiming application, View parentView)
          : base(application, parentView, false)
        {
            // The false flag makes this the outstanding list and the true flag below makes the
            // stopped list.
            this.outstandingView = new StoppedOrOutstandingView(application, this, false);
            this.stoppedView = new StoppedOrOutstandingView(application, this, true);
        }

        /// <summary>
        /// The six titles and six widths match the column count of 6 given to the grid, and Refresh
        /// fills cells 0 to 5 in this same order.
        /// </summary>
        protected override void DelayedBuild()
        {
            this.lastRefreshTime = new DataLabel(this);
            this.grid = new Grid<ControlDataSummary>(this, 6);
            this.grid.DrillDownDelegate = new Grid<ControlDataSummary>.GridDrillDownDelegate(this.DrillDown);
            this.grid.SetTitles(new string[6]
            {
        "Location",
        "Last Data",
        "No. Visited",
        "No. Outstanding",
        "No. Due Here Next",
        "Unallocated SI-Cards"
            });
            this.grid.setColumnWidths(new int[6]
            {
        150,
        80,
        100,
        100,
        120,
        120
            });
            // Columns 2 to 5 hold counts and are right-aligned, while location and last data time
            // stay left-aligned.
            this.grid.setColumnRightAlign(2, true);
            this.grid.setColumnRightAlign(3, true);
            this.grid.setColumnRightAlign(4, true);
            this.grid.setColumnRightAlign(5, true);
        }

        public override string GetName()
        {
            return "Participant Summary";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.Presentation;
        }

        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Every open reloads the rows, so the counts are current each time the view is shown.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            this.Refresh();
        }

        /// <summary>
        /// Builds a fresh row list and replaces the grid contents with SetData instead of updating
        /// rows in place. For example, a summary with no LastPunchTime, Outstanding 3 and no Due
        /// value gives a row of location name, null, visited count, "3", null and the unallocated
        /// count.
        /// </summary>
        public void Refresh()
        {
            this.lastRefreshTime.Text = "Last Refreshed: " + System.DateTime.Now.ToString();
            Event @event = this.DataTableCacheGet.Event;
            List<Grid<ControlDataSummary>.GridRow> gridRowList = new List<Grid<ControlDataSummary>.GridRow>();
            foreach (ControlDataSummary summary in ControlDataSummary.GetControlDataSummaries(@event))
            {
                // The array length comes from the grid's column count, and any cell not assigned
                // below stays null.
                string[] rowValues = new string[this.grid.getColumnCount()];
                rowValues[0] = @event.ControlNamingModel.ControlMasterNameLong(summary.Master);
                // A location with no punch yet leaves the Last Data cell null.
                if (summary.LastPunchTime.HasValue)
                    rowValues[1] = @event.FormatTimespanTimeOfDay(TimeFormatType.Display, summary.LastPunchTime, false);
                rowValues[2] = summary.Visited.ToString();
                // Outstanding and Due are nullable, and a null value leaves its cell empty.
                // Whether Outstanding has a value also decides which list DrillDown opens.
                int? outstanding = summary.Outstanding;
                if (outstanding.HasValue)
                    rowValues[3] = summary.Outstanding.Value.ToString();
                int? due = summary.Due;
                if (due.HasValue)
                    rowValues[4] = summary.Due.Value.ToString();
                rowValues[5] = summary.UnallocatedCardCount.ToString();
                gridRowList.Add(new Grid<ControlDataSummary>.GridRow(rowValues, summary));
            }
            this.grid.SetData(gridRowList.ToArray());
        }

        private void DrillDown(ControlDataSummary control)
        {
            // The object is created only for the effect of its constructor and is not kept.
            new DataTableCacheSetControlMaster<DataTableCacheGetEvent>(this, control.Master);
            // A row showing an outstanding count opens the outstanding list, and a row with that
            // column blank opens the stopped list.
            if (control.Outstanding.HasValue)
                this.Application.OpenView(this.outstandingView);
            else
                this.Application.OpenView(this.stoppedView);
        }

        /// <summary>
        /// Lists the participants who are stopped at, or still outstanding at, the control master
        /// taken from the data cache. Which of the two lists it shows is fixed when it is
        /// constructed.
        /// </summary>
        private class StoppedOrOutstandingView : View<SiTiming, SiTimingDatabase, DataTableCacheGetControlMaster>, IRefreshView, ILicenceRestrictedView
        {
            /// <summary>
            /// Chooses the data source in Refresh, the labels, and whether the LastLocation cell is
            /// filled.
            /// </summary>
            private bool isStopped;
            private ViewEntryEventView entryView;
            /// <summary>
            /// Narrows courses and classes to those passing CourseApplies, and its
            /// ApplicableClasses limit the outstanding list.
            /// </summary>
            private CourseClassSelectionHelper<DataTableCacheGetControlMaster> courseClassSelectionHelper;
            /// <summary>
            /// Defines the column numbers that ColumnWidth and CellValue compare against.
            /// </summary>
            private LiveEventMonitoringParticipantVisit.Columns columns;
            /// <summary>
            /// Shows how many rows Refresh produced.
            /// </summary>
            private TextBoxInteger count;

            /// <summary>
            /// Its value counts only while the checkbox is visible.
            /// </summary>
            private CheckBox sortByEta;
            private Grid<EntryEvent> grid;

            public StoppedOrOutstandingView(SiTiming application, View parentView, bool isStopped)
              : base(application, parentView, false)
            {
                this.isStopped = isStopped;
                this.entryView = new ViewEntryEventView(application, this);
            }

            protected override void DelayedBuild()
            {
                this.courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetControlMaster>(this);
                this.courseClassSelectionHelper.AppliesDelegate = new CourseClassSelectionHelper<DataTableCacheGetControlMaster>.CourseAppliesDelegate(this.CourseApplies);
                this.count = new TextBoxInteger(this);
                this.count.Label = "Number " + (this.isStopped ? "Stopped" : "Outstanding");
                // Disabled so that the count is display-only.
                this.count.Enabled = false;
                this.sortByEta = new CheckBox(this);
                this.sortByEta.Text = "Sort by ETA (as opposed to time of day)?";
                this.columns = new LiveEventMonitoringParticipantVisit.Columns();
                this.grid = new Grid<EntryEvent>(this, this.columns.NumberColumns);
                this.grid.DrillDownDelegate = new Grid<EntryEvent>.GridDrillDownDelegate(this.ShowEntry);
            }

            public override string GetName()
            {
                return (this.isStopped ? "Stopped" : "Outstanding") + " Participants";
            }

            /// <summary>
            /// Returns true as soon as any control in any variant of the course uses the selected
            /// control master, comparing by reference. A course whose variants have no controls
            /// returns false.
            /// </summary>
            private bool CourseApplies(Course course)
            {
                ControlMaster controlMaster = this.DataTableCacheGet.ControlMaster;
                foreach (CourseVariant variant in course.Variants)
                {
                    foreach (CourseControl courseControl in variant.Controls)
                    {
                        if (courseControl.ControlMaster == controlMaster)
                            return true;
                    }
                }
                return false;
            }

            public LicenceDetails.Products LicenceProductRequired()
            {
                return LicenceDetails.Products.Presentation;
            }

            /// <summary>
            /// GetCourses must run before the ETA visibility check and ColumnApplies, because both
            /// read AllCourses or AllClasses from the helper.
            /// </summary>
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                ControlMaster controlMaster = this.DataTableCacheGet.ControlMaster;
                this.courseClassSelectionHelper.GetCourses();
                this.sortByEta.Visible = this.SortByEtaVisisble();
                string[] titles = new string[this.columns.NumberColumns];
                bool[] columnHides = new bool[this.columns.NumberColumns];
                int[] columnWidths = new int[this.columns.NumberColumns];
                for (int columnNo = 0; columnNo < this.columns.NumberColumns; ++columnNo)
                {
                    titles[columnNo] = LiveEventMonitoringParticipantVisit.ColumnTitle(controlMaster.Event, this.columns, columnNo);
                    // A column is hidden when it does not apply to this event, to the selected
                    // courses and classes, and to the stopped or outstanding mode.
                    columnHides[columnNo] = !LiveEventMonitoringParticipantVisit.ColumnApplies(controlMaster.Event, this.courseClassSelectionHelper.AllCourses, this.courseClassSelectionHelper.AllClasses, this.isStopped, this.columns, columnNo);
                    // Columns not matched in ColumnWidth get a width of 0.
                    columnWidths[columnNo] = this.ColumnWidth(columnNo);
                }
                this.grid.SetTitles(titles);
                this.grid.SetColumnHides(columnHides);
                this.grid.setColumnWidths(columnWidths);
                this.Refresh();
            }

            /// <summary>
            /// Whether ETA sorting is offered depends on the selected courses and on the stopped or
            /// outstanding mode.
            /// </summary>
            private bool SortByEtaVisisble()
            {
                return LiveEventMonitoringParticipantVisit.ShowEtas(this.courseClassSelectionHelper.AllCourses, this.isStopped);
            }

            /// <summary>
            /// Returning from the entry view reloads the list, so the rows reflect the current
            /// data.
            /// </summary>
            protected override void OpenViewFromChildShowData()
            {
                base.OpenViewFromChildShowData();
                this.Refresh();
            }

            /// <summary>
            /// The stopped list takes the Visitors of ControlVisitsControlMaster over every entry
            /// on the event. The outstanding list comes from OutstandingAndDueNext for the
            /// applicable classes. ETA ordering is used only when the checkbox is both visible and
            /// ticked, so a ticked but hidden box has no effect.
            /// </summary>
            public void Refresh()
            {
                ControlMaster controlMaster = this.DataTableCacheGet.ControlMaster;
                LiveEventMonitoringParticipantVisit[] entries;
                if (this.isStopped)
                {
                    entries = new ControlVisitsControlMaster(controlMaster, EntryEvent.GetAllEntriesOnEvent(controlMaster.Event), true).Visitors;
                }
                else
                {
                    entries = OutstandingAndDueNext.OutstandingAtControl(controlMaster, this.courseClassSelectionHelper.ApplicableClasses, this.SortByEtaVisisble() && this.sortByEta.Value);
                }
                // The count equals the number of rows shown, for example 0 when no one matches.
                this.count.Value = new int?(entries.Length);
                List<Grid<EntryEvent>.GridRow> gridRowList = new List<Grid<EntryEvent>.GridRow>();
                foreach (LiveEventMonitoringParticipantVisit entry in entries)
                {
                    // The cell array is sized from the grid, and the loop fills one cell for each
                    // defined column.
                    GridCell[] columnValues = new GridCell[this.grid.getColumnCount()];
                    for (int columnNo = 0; columnNo < this.columns.NumberColumns; ++columnNo)
                        columnValues[columnNo] = this.CellValue(entry, columnNo);
                    // Each row is keyed by the visit's EntryEvent, which ShowEntry then receives.
                    gridRowList.Add(new Grid<EntryEvent>.GridRow(entry.SiCard.EntryEvent, columnValues));
                }
                this.grid.SetData(gridRowList.ToArray());
            }

            /// <summary>
            /// Maps each known column number to a fixed width, for example 200 for Notes and 50 for
            /// Country. Any other column gets 0.
            /// </summary>
            private int ColumnWidth(int columnNo)
            {
                if (columnNo == this.columns.Name.Number)
                    return 150;
                if (columnNo == this.columns.SiCard.Number)
                    return 80;
                if (columnNo == this.columns.CompetitorName.Number)
                    return 150;
                if (columnNo == this.columns.BibNumber.Number)
                    return 80;
                if (columnNo == this.columns.Club.Number)
                    return 100;
                if (columnNo == this.columns.Country.Number)
                    return 50;
                if (columnNo == this.columns.Category.Number)
                    return 80;
                if (columnNo == this.columns.CourseClass.Number)
                    return 100;
                if (columnNo == this.columns.LastLocation.Number)
                    return 100;
                if (columnNo == this.columns.TimeOfDay.Number)
                    return 80;
                if (columnNo == this.columns.EtaLower.Number)
                    return 80;
                if (columnNo == this.columns.EtaUpper.Number)
                    return 80;
                if (columnNo == this.columns.Notes.Number)
                    return 200;
                return 0;
            }

            /// <summary>
            /// Builds one cell by matching the column number against the defined columns. Missing
            /// optional data, such as no competitor, no class, no split or no ETA, gives
            /// GridCell.Empty.
            /// </summary>
            private GridCell CellValue(LiveEventMonitoringParticipantVisit entry, int columnNo)
            {
                if (columnNo == this.columns.Name.Number)
                    return new GridCell(entry.SiCard.EntryEvent.Entry.NameForDisplay);
                if (columnNo == this.columns.SiCard.Number)
                    return new GridCell(entry.SiCard.CardNumber.ToString());
                if (columnNo == this.columns.CompetitorName.Number)
                {
                    if (entry.SiCard.Competitor != null)
                        return new GridCell(entry.SiCard.Competitor.NameForDisplay);
                    return GridCell.Empty;
                }
                if (columnNo == this.columns.BibNumber.Number)
                    return this.Application.GridCellDisplayBibNumber(entry.SiCard.BibNumberForDisplay(false));
                if (columnNo == this.columns.Club.Number)
                    return new GridCell(entry.SiCard.EntryEvent.Club);
                if (columnNo == this.columns.Country.Number)
                    return new GridCell(entry.SiCard.EntryEvent.Country);
                if (columnNo == this.columns.Category.Number)
                    return new GridCell(entry.SiCard.EntryEvent.Entry.Category);
                if (columnNo == this.columns.CourseClass.Number)
                {
                    if (entry.SiCard.EntryEvent.Class != null)
                        return new GridCell(entry.SiCard.EntryEvent.Class.Name);
                    return GridCell.Empty;
                }
                if (columnNo == this.columns.LastLocation.Number)
                {
                    // The last location is filled only in the outstanding list, so it stays blank
                    // in the stopped list.
                    if (!this.isStopped && entry.Split.HasValue)
                        return new GridCell(entry.Split.Value.ControlNameLong);
                    return GridCell.Empty;
                }
                if (columnNo == this.columns.TimeOfDay.Number)
                {
                    if (entry.Split.HasValue)
                        return new GridCell(entry.SiCard.EntryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, entry.Split.Value.TimeOfDay, false));
                    return GridCell.Empty;
                }
                if (columnNo == this.columns.EtaLower.Number)
                {
                    // The lower and upper ETA cells both come from the entry result's NextETA, and
                    // both stay empty when there is no estimate.
                    if (entry.SiCard.EntryEvent.Result.NextETA.HasValue)
                        return new GridCell(entry.SiCard.EntryEvent.Event.FormatTimespanTimeOfDayEstimate(entry.SiCard.EntryEvent.Result.NextETA.Value.ETALower));
                    return GridCell.Empty;
                }
                if (columnNo == this.columns.EtaUpper.Number)
                {
                    if (entry.SiCard.EntryEvent.Result.NextETA.HasValue)
                        return new GridCell(entry.SiCard.EntryEvent.Event.FormatTimespanTimeOfDayEstimate(entry.SiCard.EntryEvent.Result.NextETA.Value.ETAUpper));
                    return GridCell.Empty;
                }
                if (columnNo == this.columns.Notes.Number)
                    return new GridCell(entry.SiCard.EntryEvent.SafetyComment);
                return GridCell.Empty;
            }

            /// <summary>
            /// The entry and entry-event are placed in the data cache before the view opens, so the
            /// entry view shows the row that was clicked.
            /// </summary>
            private void ShowEntry(EntryEvent entry)
            {
                DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetControlMaster>.SetEntryAndEntryEvent(this, entry);
                this.Application.OpenView(this.entryView);
            }
        }
    }

}
