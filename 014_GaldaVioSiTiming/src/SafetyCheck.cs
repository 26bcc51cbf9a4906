/*
 * Provides the safety check screens for an event. A hub view warns when no non-download punches
 * exist, shows how many participants are still outstanding, and links to the detailed safety
 * views. A summary grid lists each control with its SI-Card and unidentified counts. Drilling into
 * a row puts that control master into the data cache and opens a per-control grid. The per-control
 * grid and its CSV export share one abstract base that defines the columns, their titles, whether
 * each applies to the event, and each cell's text, so the screen and the file use the same rules.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Hub view for an event's safety check. Its two labels are recomputed every time it is shown,
    /// including on return from a child view.
    /// </summary>
    public class SafetyCheckView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
    {
        /// <summary>
        /// Red warning label, visible only while the event has no non-download punches at all.
        /// </summary>
        private Label noNonDownloadPunches;
        private DataLabel outstandingCount;

        public SafetyCheckView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // Child views for navigation. SafetySummaryView in turn creates its own per-control
            // view to drill into.
            AddToNavigationPanel(new SafetyCheckOutstandingView(application, this));
            AddToNavigationPanel(new PrintSafetyCheckView(application, this));
            AddToNavigationPanel(new ExportSafetyCheckOutstandingView(application, this));
            AddToNavigationPanel(new SafetyCheckCourseClassSummary(application, this));
            AddToNavigationPanel(new SafetySummaryView(application, this));
            AddToNavigationPanel(new PrintNonStartersView(application, this));
            AddToNavigationPanel(new ParticipantSummaryView(application, this));
            AddToNavigationPanel(new ProgressSummaryView(application, this));
            AddToNavigationPanel(new TeamResultSheetViews.TeamResultSheetMonitorView(application, this));
        }

        /// <summary>
        /// The labels are created here and not in the constructor, and Refresh reads both of them,
        /// so Refresh can only work after this build has run.
        /// </summary>
        protected override void DelayedBuild()
        {
            noNonDownloadPunches = new Label(this);
            noNonDownloadPunches.SetFont(Label.FontType.Default, Color.Red);
            noNonDownloadPunches.Text = "No non-download punch data exists!";
            outstandingCount = new DataLabel(this);
        }

        public override string GetName()
        {
            return "Safety Check";
        }

        /// <summary>
        /// True so the data is shown again when the view is opened from a child, which keeps the
        /// counts current after work done there.
        /// </summary>
        protected override bool OpenViewFromChildReshowData
        {
            get { return true; }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Refresh();
        }

        public void Refresh()
        {
            Event @event = DataTableCacheGet.Event;
            // The warning shows only when the count is exactly zero; any positive count hides it.
            noNonDownloadPunches.Visible = NonDownloadPunch.GetPunchCountEvent(@event) == 0;
            // For example, an outstanding count of 3 gives the text "3 Outstanding Participants".
            outstandingCount.Text = SafetyCard.OutstandingCount(@event) + " Outstanding Participants";
        }
    }

    /// <summary>
    /// Shared base for the per-control safety views, bound to the control master held in the data
    /// cache. Subclasses supply their layout, what happens when a filter changes, and whether time
    /// text is formatted for CSV.
    /// </summary>
    public abstract class SafetyControlViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetControlMaster>
    {
        /// <summary>
        /// Used both as the grid view's name and as the name given to the export's file write.
        /// </summary>
        protected const string CommonName = "Safety Control Data";

        /// <summary>
        /// Eight columns created in this order. The methods below identify a column by comparing
        /// against its Number, not by fixed indices.
        /// </summary>
        protected class Columns : Base.ColumnsBase
        {
            public Columns()
                : base(false)
            {
                BibNumber = new Base.Column(columns);
                SiCard = new Base.Column(columns);
                Name = new Base.Column(columns);
                Club = new Base.Column(columns);
                Country = new Base.Column(columns);
                Course = new Base.Column(columns);
                TimeOfDay = new Base.Column(columns);
                Source = new Base.Column(columns);
            }

            public Base.Column BibNumber { get; private set; }
            public Base.Column SiCard { get; private set; }
            public Base.Column Name { get; private set; }
            public Base.Column Club { get; private set; }
            public Base.Column Country { get; private set; }
            public Base.Column Course { get; private set; }
            public Base.Column TimeOfDay { get; private set; }
            public Base.Column Source { get; private set; }
        }

        protected Columns columns;

        private TextBoxText controlMasterLabel;
        private CheckBox showDeleted;
        /// <summary>
        /// Each option carries an array of SafetyCard sort orders, and the selected value is passed
        /// straight to GetControlSummary. A blank option is offered as well.
        /// </summary>
        private DropDownList<SafetyCard.SortOrder[]> sortBy;

        public SafetyControlViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        /// <summary>
        /// The columns object is created here, so each subclass calls this first, before it uses
        /// columns.NumberColumns to size its grid or file.
        /// </summary>
        protected override void DelayedBuild()
        {
            columns = new Columns();
            controlMasterLabel = new TextBoxText(this);
            controlMasterLabel.Label = "Control";
            // Read-only field that only displays the selected control.
            controlMasterLabel.Enabled = false;
            showDeleted = new CheckBox(this);
            showDeleted.Text = "Include Deleted?";
            // Both filters report changes through abstract handlers. The grid view refreshes at
            // once; the export does nothing until the file is written, when it reads the filters.
            showDeleted.ChangeDelegate = ChangeShowDeleted;
            sortBy = new DropDownList<SafetyCard.SortOrder[]>(this);
            sortBy.BlankMode = DropDownListBlankMode.AddBlankOption;
            sortBy.Label = "Sort by";
            sortBy.ChangeDelegate = ChangeSortBy;
        }

        protected abstract void ChangeShowDeleted();

        /// <summary>
        /// Fills the control label as "code - description", or with the code alone when the
        /// description is null or empty. For example, code 101 with description Bridge gives "101 -
        /// Bridge". It then loads the sort options for the control's event.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            ControlMaster controlMaster = DataTableCacheGet.ControlMaster;
            controlMasterLabel.Value = controlMaster.PublishedCode;
            if (!string.IsNullOrEmpty(controlMaster.Description))
                controlMasterLabel.Value += " - " + controlMaster.Description;
            sortBy.Data = Application.GetStandardSafetyCheckSortOrderData(controlMaster.Event);
        }

        protected abstract void ChangeSortBy();

        /// <summary>
        /// Reads the deleted checkbox and the sort selection on every call, so the grid and the
        /// export reflect the inputs as they are at that moment.
        /// </summary>
        protected SafetyCard[] GetSafetyCards()
        {
            return SafetyCard.GetControlSummary(DataTableCacheGet.ControlMaster, showDeleted.Value, sortBy.Value).SafetyCards;
        }

        /// <summary>
        /// Heading for a column number. A number that matches no column gives an empty string.
        /// </summary>
        protected string ColumnTitle(int columnNo)
        {
            if (columnNo == columns.BibNumber.Number)
            {
                string bibNumberTypeLabel = SiCard.BibNumberTypeLabel(DataTableCacheGet.ControlMaster.Event, false);
                // Falls back to "Bib Number" when the event gives no label.
                if (string.IsNullOrEmpty(bibNumberTypeLabel))
                    bibNumberTypeLabel = "Bib Number";
                return bibNumberTypeLabel;
            }
            if (columnNo == columns.SiCard.Number)
                return "SI-Card";
            if (columnNo == columns.Name.Number)
                return "Name";
            if (columnNo == columns.Club.Number)
            {
                // Uses the event's club type label. With no club type the heading stays "Club",
                // and ColumnApplies reports the column as not applying.
                if (DataTableCacheGet.ControlMaster.Event.CombinedEvent.ClubType != null)
                    return DataTableCacheGet.ControlMaster.Event.CombinedEvent.ClubType.Label;
                return "Club";
            }
            if (columnNo == columns.Country.Number)
                return "Country";
            if (columnNo == columns.Course.Number)
                return "Course";
            if (columnNo == columns.TimeOfDay.Number)
                return "Time of Day";
            if (columnNo == columns.Source.Number)
                return "Source";
            return string.Empty;
        }

        /// <summary>
        /// Bib number, club and country depend on the event's settings, the other five columns
        /// always apply, and an unknown number does not apply.
        /// </summary>
        protected bool ColumnApplies(int columnNo)
        {
            if (columnNo == columns.BibNumber.Number)
                return DataTableCacheGet.ControlMaster.Event.BibNumberApplies(false);
            if (columnNo == columns.SiCard.Number)
                return true;
            if (columnNo == columns.Name.Number)
                return true;
            if (columnNo == columns.Club.Number)
                return DataTableCacheGet.ControlMaster.Event.CombinedEvent.ClubType != null;
            if (columnNo == columns.Country.Number)
                return DataTableCacheGet.ControlMaster.Event.CombinedEvent.UseCountry;
            if (columnNo == columns.Course.Number)
                return true;
            if (columnNo == columns.TimeOfDay.Number)
                return true;
            if (columnNo == columns.Source.Number)
                return true;
            return false;
        }

        /// <summary>
        /// Text of one cell for a card. An unknown column number gives empty text.
        /// </summary>
        protected string CellValue(SafetyCard safetyCard, int columnNo)
        {
            if (columnNo == columns.BibNumber.Number)
                return safetyCard.BibNumberForDisplay(false).Number;
            if (columnNo == columns.SiCard.Number)
                return safetyCard.CardNumber.ToString();
            if (columnNo == columns.Name.Number)
                return safetyCard.NameForDisplay;
            if (columnNo == columns.Club.Number)
                return safetyCard.Club;
            if (columnNo == columns.Country.Number)
                return safetyCard.Country;
            if (columnNo == columns.Course.Number)
                return Class.CourseClassFormat(safetyCard.Class);
            // The time of day comes from the card's last punch and is formatted according to
            // ForCsv, so the grid and the file can show it differently.
            if (columnNo == columns.TimeOfDay.Number)
                return safetyCard.LastPunch.CalculatedTimeOfDaySafety(TimeFormatType.Display, ForCsv);
            if (columnNo == columns.Source.Number)
                return safetyCard.Source;
            return string.Empty;
        }

        /// <summary>
        /// True in the CSV export and false in the on-screen grid.
        /// </summary>
        protected abstract bool ForCsv { get; }
    }

    /// <summary>
    /// On-screen grid of the cards for the selected control, with a card count and the export as a
    /// child view.
    /// </summary>
    public class SafetyControlView : SafetyControlViewBase, IRefreshView
    {
        private DataLabel count;
        private GridNoData grid;

        public SafetyControlView(SiTiming application, View parentView)
            : base(application, parentView)
        {
            AddToNavigationPanel(new ExportSafetyControlView(application, this));
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            count = new DataLabel(this);
            // One grid column per defined column. This relies on columns, which the base build has
            // just created.
            grid = new GridNoData(this, columns.NumberColumns);
        }

        public override string GetName()
        {
            return CommonName;
        }

        /// <summary>
        /// Titles, widths and hidden flags are worked out per column number; a column is hidden
        /// when it does not apply to the event.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            string[] titles = new string[columns.NumberColumns];
            int[] columnWidths = new int[columns.NumberColumns];
            bool[] columnsHides = new bool[columns.NumberColumns];
            for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++)
            {
                titles[columnNo] = ColumnTitle(columnNo);
                columnWidths[columnNo] = ColumnWidth(columnNo);
                columnsHides[columnNo] = !ColumnApplies(columnNo);
            }
            grid.SetTitles(titles);
            grid.setColumnWidths(columnWidths);
            grid.SetColumnHides(columnsHides);
            // The headings are set on every opening because they depend on the current control
            // master's event.
            Refresh();
        }

        protected override void ChangeShowDeleted()
        {
            Refresh();
        }

        protected override void ChangeSortBy()
        {
            Refresh();
        }

        /// <summary>
        /// Rebuilds every row from the current filters. All cells in a row take the colour of the
        /// status of the card's last punch.
        /// </summary>
        public void Refresh()
        {
            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
            foreach (SafetyCard safetyCard in GetSafetyCards())
            {
                GridCell[] gridData = new GridCell[grid.getColumnCount()];
                Color statusColour = Base.PunchDataHelper.StatusColour(SafetyCard.PunchStatus(safetyCard.LastPunch));
                for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++)
                {
                    // The bib number cell comes from the application's bib-number cell builder
                    // instead of plain text.
                    if (columnNo == columns.BibNumber.Number)
                        gridData[columnNo] = Application.GridCellDisplayBibNumber(safetyCard.BibNumberForDisplay(false), statusColour);
                    else
                        gridData[columnNo] = new GridCell(CellValue(safetyCard, columnNo), statusColour);
                }
                rows.Add(new GridNoData.GridNoDataRow(gridData));
            }
            grid.SetData(rows.ToArray());
            // For example, 12 rows give "12 SI-Cards". Deleted cards are counted only when the
            // checkbox is ticked.
            count.Text = rows.Count + " SI-Cards";
        }

        /// <summary>
        /// Fixed width for each column; an unknown column gets 0.
        /// </summary>
        private int ColumnWidth(int columnNo)
        {
            if (columnNo == columns.BibNumber.Number)
                return 60;
            if (columnNo == columns.SiCard.Number)
                return 80;
            if (columnNo == columns.Name.Number)
                return 150;
            if (columnNo == columns.Club.Number)
                return 120;
            if (columnNo == columns.Country.Number)
                return 50;
            if (columnNo == columns.Course.Number)
                return 100;
            if (columnNo == columns.TimeOfDay.Number)
                return 150;
            if (columnNo == columns.Source.Number)
                return 80;
            return 0;
        }

        protected override bool ForCsv
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Writes the same card list for the selected control to a CSV file.
    /// </summary>
    public class ExportSafetyControlView : SafetyControlViewBase, IWriteFileView
    {
        private CsvControl filename;

        public ExportSafetyControlView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            filename = new CsvControl(this, false);
            filename.Label = "Filename";
            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Export Safety Control Data";
        }

        /// <summary>
        /// Filter changes need no immediate action here, because WriteFile reads the filters when
        /// it runs.
        /// </summary>
        protected override void ChangeShowDeleted()
        {
        }

        protected override void ChangeSortBy()
        {
        }

        /// <summary>
        /// The CSV is built inside the delegate passed to the file control. Every column keeps its
        /// position and title, but a column that does not apply is left null in every line, so the
        /// values still line up under their headings.
        /// </summary>
        public void WriteFile()
        {
            filename.WriteFile(CommonName, delegate
            {
                Base.CSV csv = new Base.CSV(columns.NumberColumns);
                string[] titles = new string[columns.NumberColumns];
                for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++)
                    titles[columnNo] = ColumnTitle(columnNo);
                csv.Titles = titles;
                foreach (SafetyCard safetyCard in GetSafetyCards())
                {
                    string[] line = new string[columns.NumberColumns];
                    for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++)
                    {
                        if (ColumnApplies(columnNo))
                            line[columnNo] = CellValue(safetyCard, columnNo);
                    }
                    csv.AddLine(line);
                }
                return csv;
            });
        }

        protected override bool ForCsv
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Lists one row per control for the event and drills into the per-control card grid.
    /// </summary>
    public class SafetySummaryView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
    {
        private SafetyControlView controlView;
        private WinBase.Grid<ControlMaster> grid;

        public SafetySummaryView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // A single drill-down target is created here and reused for every row the user opens.
            controlView = new SafetyControlView(application, this);
        }

        protected override void DelayedBuild()
        {
            // Five columns, matching the titles and line values set in Refresh.
            grid = new WinBase.Grid<ControlMaster>(this, 5);
            grid.setColumnWidths(new int[] { 50, 150, 70, 70, 70 });
            grid.DrillDownDelegate = ViewControl;
        }

        public override string GetName()
        {
            return "Safety Summary";
        }

        protected override bool OpenViewFromChildReshowData
        {
            get { return true; }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Refresh();
        }

        public void Refresh()
        {
            grid.SetTitles(new string[] { "Code", "Description", "SI-Cards", "Unidentified", "Total" });
            List<WinBase.Grid<ControlMaster>.GridRow> gridRows = new List<WinBase.Grid<ControlMaster>.GridRow>();
            // Each summary becomes one row tagged with its control master, which the drill-down
            // delegate receives.
            foreach (SafetyCard.ControlSummary controlSummary in SafetyCard.GetControlSummaries(DataTableCacheGet.Event, false))
            {
                string[] line = new string[grid.getColumnCount()];
                line[0] = controlSummary.Control.PublishedCode;
                line[1] = controlSummary.Control.Description;
                line[2] = controlSummary.SiCards.ToString();
                line[3] = controlSummary.Unidentified.ToString();
                // The total is SI-Cards plus unidentified; for example, 8 and 2 give 10.
                line[4] = (controlSummary.SiCards + controlSummary.Unidentified).ToString();
                gridRows.Add(new WinBase.Grid<ControlMaster>.GridRow(line, controlSummary.Control));
            }
            grid.SetData(gridRows.ToArray());
        }

        private void ViewControl(ControlMaster controlMaster)
        {
            // The cache must hold the chosen control master before the view opens, because that
            // view reads DataTableCacheGet.ControlMaster when it shows its data.
            new DataTableCacheSetControlMaster<DataTableCacheGetEvent>(this, controlMaster);
            Application.OpenView(controlView);
        }
    }
}
