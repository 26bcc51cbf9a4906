/*
 * Prints a table of the event's control stations for programming, one row per station.
 * OpenViewShowData builds the station list from the current event and shows any error text the
 * list carries through the application. Print then passes that list's stations to a private print
 * job, so the view must have shown its data before printing. The job adds its own title to the
 * inherited ones and produces a single group whose five columns each read one station field. The
 * TLW and Notes columns are hidden when no station has a value for them.
 */
using GaldaVio.Base;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class PrintControlProgrammingListView : PrintViewBase<SiTiming, SiTimingDatabase, 
        DataTableCacheGetEvent>
    {
        /// <summary>
        /// Rebuilt each time the view shows data and read by Print; it stays null until
        /// OpenViewShowData has run.
        /// </summary>
        private ControlMasterStationsForProgramming controlMasterStationsForProgramming;

        public PrintControlProgrammingListView(SiTiming application, View parentView)
            : base(application, parentView, "Control Programming List")
        { }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            controlMasterStationsForProgramming = new ControlMasterStationsForProgramming(DataTableCacheGet.Event);
            // A non-empty error is only shown. Execution continues, and Print still uses whatever
            // Stations the object holds.
            if (!string.IsNullOrEmpty(controlMasterStationsForProgramming.Error))
                Application.ShowError(controlMasterStationsForProgramming.Error);
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            return new PrintControlProgrammingList(Application, printJobParameters, 
                DataTableCacheGet.Event, controlMasterStationsForProgramming.Stations);
        }

        private class PrintControlProgrammingList : SiTimingPrintJobEvent
        {
            /// <summary>
            /// The same array the view passed in; both the group constructor and Rows enumerate it.
            /// </summary>
            private ControlMasterStationsForProgramming.Station[] stations;

            public PrintControlProgrammingList(Application application, PrintJobParameters 
                printJobParameters, Event eventObj, ControlMasterStationsForProgramming.Station[]
                stations)
                : base(application, printJobParameters, eventObj)
            {
                this.stations = stations;
            }

            protected override string[] Titles
            {
                get
                {
                    // The inherited titles are copied first so the list title comes last; for
                    // example, base titles [A, B] become [A, B, Control Programming List].
                    List<string> titles = new List<string>(base.Titles);
                    titles.Add("Control Programming List");
                    return titles.ToArray();
                }
            }

            protected override Group[] Groups
            {
                // A single group holds every station, so the list prints as one table.
                get { return new Group[] { new ControlListGroup(this) }; }
            }

            private class ControlListGroup : StandardFormatGroup<PrintControlProgrammingList>
            {
                /// <summary>
                /// Set in the constructor by one pass over the stations; ColumnApplies uses them to
                /// drop a column that would be empty.
                /// </summary>
                private bool anyTLW;
                private bool anyNotes;

                public ControlListGroup(PrintControlProgrammingList printJob)
                    : base(printJob)
                {
                    // Each of the five columns is kept in a property, and every method below
                    // identifies a column by comparing its Number rather than by position.
                    Code = new Column(columns);
                    Pub = new Column(columns);
                    Label = new Column(columns);
                    TLW = new Column(columns);
                    Notes = new Column(columns);
                    anyTLW = false;
                    anyNotes = false;
                    foreach (ControlMasterStationsForProgramming.Station station in printJob.stations)
                    {
                        // A null or empty value does not count. With three stations where only one
                        // has notes and none has a TLW, Notes is shown and TLW is hidden.
                        if (!string.IsNullOrEmpty(station.ThreeLetterWord))
                            anyTLW = true;
                        if (!string.IsNullOrEmpty(station.StationFittingNotes))
                            anyNotes = true;
                    }
                }

                private Column Code { get; set; }
                private Column Pub { get; set; }
                private Column Label { get; set; }
                private Column TLW { get; set; }
                private Column Notes { get; set; }
                
                /// <summary>
                /// Every title and every cell gets all borders, giving a fully ruled grid.
                /// </summary>
                protected override Borders ColumnBordersTitle(int columnNo)
                {
                    return Borders.All;
                }

                protected override Borders ColumnBordersCell(int columnNo)
                {
                    return Borders.All;
                }

                protected override bool ColumnApplies(int columnNo)
                {
                    // Code, Pub and Label always apply; TLW and Notes apply only if at least one
                    // station filled them.
                    if (columnNo == TLW.Number)
                        return anyTLW;
                    if (columnNo == Notes.Number)
                        return anyNotes;
                    return true;
                }

                protected override string ColumnTitle(int columnNo)
                {
                    if (columnNo == Code.Number)
                        return "Code";
                    if (columnNo == Pub.Number)
                        return "Pub";
                    if (columnNo == Label.Number)
                        return "Label";
                    if (columnNo == TLW.Number)
                        return "TLW";
                    if (columnNo == Notes.Number)
                        return "Notes";
                    // Any number that matches none of the five columns gets an empty title.
                    return string.Empty;
                }

                protected override Alignment ColumnAlign(int columnNo)
                {
                    // Only Pub and TLW are centred. The other columns, and any unmatched number,
                    // align left.
                    if (columnNo == Code.Number)
                        return Alignment.Left;
                    if (columnNo == Pub.Number)
                        return Alignment.Center;
                    if (columnNo == Label.Number)
                        return Alignment.Left;
                    if (columnNo == TLW.Number)
                        return Alignment.Center;
                    if (columnNo == Notes.Number)
                        return Alignment.Left;
                    return Alignment.Left;
                }

                protected override GroupRow[] Rows
                {
                    get
                    {
                        List<ControlListGroupRow> rows = new List<ControlListGroupRow>();
                        // One row per station, in the order of the stations array.
                        foreach (ControlMasterStationsForProgramming.Station station in PrintJob.stations)
                            rows.Add(new ControlListGroupRow(this, station));
                        return rows.ToArray();
                    }
                }

                private class ControlListGroupRow : GroupRow<ControlListGroup>
                {
                    private ControlMasterStationsForProgramming.Station station;
                    
                    public ControlListGroupRow(ControlListGroup group, ControlMasterStationsForProgramming.Station station)
                        : base(group)
                    {
                        this.station = station;
                    }

                    public override string ColumnValue(int columnNo)
                    {
                        // Maps the same five columns to station fields: the Code column shows
                        // ModeCodeLabel, and an unmatched number gives an empty string.
                        if (columnNo == Group.Code.Number)
                            return station.ModeCodeLabel;
                        if (columnNo == Group.Pub.Number)
                            return station.PublishedCode;
                        if (columnNo == Group.Label.Number)
                            return station.Label;
                        if (columnNo == Group.TLW.Number)
                            return station.ThreeLetterWord;
                        if (columnNo == Group.Notes.Number)
                            return station.StationFittingNotes;
                        return string.Empty;
                    }
                }
            }
        }
    }
}
