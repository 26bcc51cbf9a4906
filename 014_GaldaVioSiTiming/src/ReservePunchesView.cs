/*
 * Prints a report of SI-Card downloads in which one station mode, start or finish, was punched
 * both as a main and as a reserve punch, listing the two times and the gap between them. The view
 * builds three inputs (station mode, a SIAC-only filter and a sort order) and fills the sort
 * choices once the event is known. Print then hands their current values to PrintReservePunches.
 * That job adds a title naming the station mode and supplies one ReservePunchesGroup, whose Rows
 * property walks every entry, card and download and builds one ReservePunchGroupRow per qualifying
 * download. Each row formats its own cells from the card and the two punches it holds.
 */
using System;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using System.Collections.Generic;


namespace GaldaVio.SiTiming
{
    public class ReservePunchesView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private DropDownList<StationMode> stationMode;
        private CheckBox siacOnly;
        private DropDownList<EntryEvent.SortOrder?> sortOrder;

        public ReservePunchesView(SiTiming application, View parentView)
            : base(application, parentView, "Reserve Punches")
        {
        }

        /// <summary>
        /// Creates the controls here rather than in the constructor. stationMode offers only Start
        /// and Finish, while sortOrder stays without choices until OpenViewShowData fills it for
        /// the current event.
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            stationMode = new DropDownList<StationMode>(this);
            stationMode.Label = "Station Mode";
            stationMode.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            stationMode.SetDataDirect(new StationMode[] { StationMode.Start, StationMode.Finish });

            siacOnly = new CheckBox(this);
            siacOnly.Text = "Report SIACs only (i.e. exclude Card 10 and 11)?";

            sortOrder = new DropDownList<EntryEvent.SortOrder?>(this);
            sortOrder.Label = "Sort by";
            sortOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
        }

        /// <summary>
        /// Rebuilds the sort choices on every open because one option depends on the event. The
        /// null "Maximum Difference" entry is listed first, and a null sort order later means the
        /// finished rows are sorted by their time gap rather than by entry. The bib option uses the
        /// event's own bib label and is left out when bib numbers do not apply.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event eventObj = DataTableCacheGet.Event;

            List<DropDownList<EntryEvent.SortOrder?>.DropDownListData> data = new List<DropDownList<EntryEvent.SortOrder?>.DropDownListData>();
            data.Add(new DropDownList<EntryEvent.SortOrder?>.DropDownListData("Maximum Difference", null));

            if (eventObj.BibNumberApplies(false))
            {
                data.Add(new DropDownList<EntryEvent.SortOrder?>.DropDownListData(EntryEvent.BibNumberTypeLabel(eventObj, false), EntryEvent.SortOrder.BibNumber));
            }
            data.Add(new DropDownList<EntryEvent.SortOrder?>.DropDownListData("Name", EntryEvent.SortOrder.Name));

            sortOrder.Data = data.ToArray();
        }

        /// <summary>
        /// Reads the control values when Print runs, so the report reflects what is selected at
        /// that moment.
        /// </summary>
        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            return new PrintReservePunches(base.Application, printJobParameters, DataTableCacheGet.Event, stationMode.Value, siacOnly.Value, sortOrder.Value);
        }

        /// <summary>
        /// Holds the three choices passed in from the view. eventObj comes from the base job and is
        /// read by the group and its rows through PrintJob.
        /// </summary>
        private class PrintReservePunches : SiTimingPrintJobEvent
        {
            private StationMode stationMode;
            private bool siacOnly;
            private EntryEvent.SortOrder? sortOrder;

            public PrintReservePunches(Application application, PrintJobParameters printJobParameters, Event eventObj, StationMode stationMode, bool siacOnly, EntryEvent.SortOrder? sortOrder)
                : base(application, printJobParameters, eventObj)
            {
                this.stationMode = stationMode;
                this.siacOnly = siacOnly;
                this.sortOrder = sortOrder;
            }

            /// <summary>
            /// Keeps the base titles and appends one line naming the station mode, formatted
            /// through CommonFunctions.FormatEnumName.
            /// </summary>
            protected override string[] Titles
            {
                get
                {
                    List<string> titles = new List<string>(base.Titles);
                    titles.Add("Reserve " + CommonFunctions.FormatEnumName(stationMode.ToString()) + " Punches");
                    return titles.ToArray();
                }
            }

            /// <summary>
            /// The report has a single group that holds every row.
            /// </summary>
            protected override PrintReportBase.Group[] Groups
            {
                get
                {
                    return new ReservePunchesGroup[] { new ReservePunchesGroup(this) };
                }
            }

            /// <summary>
            /// Each Column is created against the shared columns collection in declaration order.
            /// The overrides below identify a column by comparing the column number they receive
            /// with each property's Number.
            /// </summary>
            private class ReservePunchesGroup : StandardFormatPrintJob.StandardFormatGroup<PrintReservePunches>
            {
                private Column BibNumber { get; set; }

                private Column Name { get; set; }

                private Column SiCard { get; set; }

                private Column ReserveTime { get; set; }

                private Column MainTime { get; set; }

                private Column Difference { get; set; }

                public ReservePunchesGroup(PrintReservePunches printJob)
                    : base(printJob, null)
                {
                    BibNumber = new Column(columns);
                    Name = new Column(columns);
                    SiCard = new Column(columns);
                    ReserveTime = new Column(columns);
                    MainTime = new Column(columns);
                    Difference = new Column(columns);
                }

                /// <summary>
                /// Only the bib column can be hidden, which happens when bib numbers do not apply
                /// to the event; every other column always applies.
                /// </summary>
                protected override bool ColumnApplies(int columnNo)
                {
                    return columnNo != BibNumber.Number || PrintJob.eventObj.BibNumberApplies(false);
                }

                /// <summary>
                /// The three time columns are right aligned and the text columns left aligned.
                /// </summary>
                protected override Alignment ColumnAlign(int columnNo)
                {
                    if (columnNo == ReserveTime.Number || columnNo == MainTime.Number || columnNo == Difference.Number)
                    {
                        return Alignment.Right;
                    }
                    else
                    {
                        return Alignment.Left;
                    }
                }

                /// <summary>
                /// The reserve punch column is titled "First Time" and the main punch column "Last
                /// Time". An unknown column number gets an empty title.
                /// </summary>
                protected override string ColumnTitle(int columnNo)
                {
                    if (columnNo == BibNumber.Number)
                    {
                        return SiTimingBase.SiCard.BibNumberTypeLabel(PrintJob.eventObj, false);
                    }
                    else if (columnNo == Name.Number)
                    {
                        return "Name";
                    }
                    else if (columnNo == SiCard.Number)
                    {
                        return "SI-Card";
                    }
                    else if (columnNo == ReserveTime.Number)
                    {
                        return "First Time";
                    }
                    else if (columnNo == MainTime.Number)
                    {
                        return "Last Time";
                    }
                    else if (columnNo == Difference.Number)
                    {
                        return "Difference";
                    }

                    return string.Empty;
                }

                /// <summary>
                /// The rows are rebuilt each time this property is read. When a sort order was
                /// chosen, the entries are sorted before the walk, so rows come out in entry order
                /// with each entry's cards and downloads kept together. With no sort order, the
                /// finished rows are sorted instead.
                /// </summary>
                protected override GroupRow[] Rows
                {
                    get
                    {
                        List<ReservePunchGroupRow> rows = new List<ReservePunchGroupRow>();
                        EntryEvent[] entryEvents = EntryEvent.GetAllEntriesOnEventSiCardJoin(PrintJob.eventObj);

                        if (PrintJob.sortOrder != null)
                        {
                            Array.Sort(entryEvents, new EntryEvent.EntryEventSorter(PrintJob.eventObj, PrintJob.sortOrder.Value));
                        }

                        foreach (EntryEvent entryEvent in entryEvents)
                        {
                            // A card with several downloads can give several rows, one for each
                            // download that qualifies.
                            foreach (SiCard siCard in entryEvent.SiCards)
                            {
                                foreach (SiCardDownload siCardDownload in siCard.Downloads(false))
                                {
                                    DownloadPunch reservePunch = null;
                                    DownloadPunch mainPunch = null;

                                    // Punches that failed raw-data checks or that have no station
                                    // mode are skipped. Among punches of the chosen mode, each
                                    // non-reserve punch overwrites mainPunch and each reserve
                                    // punch overwrites reservePunch. If several match, the last of
                                    // each kind in AllPunchesAsPunch is kept.
                                    foreach (DownloadPunch punch in siCardDownload.Download.AllPunchesAsPunch)
                                    {
                                        if (punch.PunchStatus != PunchDataStatus.RawDataPunchFailedChecks && punch.PunchStationMode != null)
                                        {
                                            if (punch.PunchStationMode.Value == PrintJob.stationMode)
                                            {
                                                if (punch.Reserve == false)
                                                {
                                                    mainPunch = punch;
                                                }
                                                else
                                                {
                                                    reservePunch = punch;
                                                }
                                            }
                                        }
                                    }

                                    // A row needs both punches, so a download with only main or
                                    // only reserve punches for this mode gives no row. With the
                                    // SIAC filter on, only cards whose number
                                    // CardNumber.CardTypeIs reports as SIAC pass.
                                    if(reservePunch != null && mainPunch != null)
                                    {
                                        bool punchShouldBeIncluded = false;
                                        if (!PrintJob.siacOnly)
                                        {
                                            punchShouldBeIncluded = true;
                                        }
                                        else
                                        {
                                            if (CardNumber.CardTypeIs(siCard.CardNumber, CardType.SIAC))
                                            {
                                                punchShouldBeIncluded = true;
                                            }
                                        }

                                        if (punchShouldBeIncluded == true)
                                        {
                                            rows.Add(new ReservePunchGroupRow(this, siCard, reservePunch, mainPunch));
                                        }
                                    }
                                }
                            }
                        }

                        ReservePunchGroupRow[] rowArray = rows.ToArray();

                        // A null sort order is the "Maximum Difference" choice, and it is applied
                        // to the finished rows.
                        if (PrintJob.sortOrder == null)
                        {
                            Array.Sort(rowArray, ReservePunchGroupRow.CompareByMaxDifference);
                        }

                        return rowArray;
                    }
                }

                /// <summary>
                /// One report line: a card together with the reserve and main punch found in one of
                /// its downloads.
                /// </summary>
                private class ReservePunchGroupRow : GroupRow<ReservePunchesGroup>
                {
                    private SiCard sicard;
                    private DownloadPunch reservePunch;
                    private DownloadPunch mainPunch;

                    /// <summary>
                    /// Negates CompareTo so that larger gaps sort first. For gaps of 3 s and 10 s,
                    /// CompareTo gives a negative value, the negation makes it positive, and the 10
                    /// s row goes ahead.
                    /// </summary>
                    public static int CompareByMaxDifference(ReservePunchGroupRow x, ReservePunchGroupRow y)
                    {
                        return -x.Difference.CompareTo(y.Difference);
                    }

                    public ReservePunchGroupRow(ReservePunchesGroup group, SiCard sicard, DownloadPunch reservePunch, DownloadPunch mainPunch)
                        : base(group)
                    {
                        this.sicard = sicard;
                        this.reservePunch = reservePunch;
                        this.mainPunch = mainPunch;
                    }

                    /// <summary>
                    /// The gap used both by the Difference column and by the Maximum Difference
                    /// sort. It is the main time of day minus the reserve time of day, passed
                    /// through TimeFunctions.Abs.
                    /// </summary>
                    private TimeSpan Difference
                    {
                        get
                        {
                            TimeSpan timeOfDay = mainPunch.CalculatedTimeOfDay.Value;
                            return TimeFunctions.Abs(timeOfDay - reservePunch.CalculatedTimeOfDay.Value);
                        }
                    }

                    /// <summary>
                    /// Bib and name are read through the card and its entry. The two times are
                    /// formatted as event times of day, and the difference is formatted as elapsed
                    /// time through the combined event. Any other column number gives an empty
                    /// string.
                    /// </summary>
                    public override string ColumnValue(int columnNo)
                    {
                        if (columnNo == Group.BibNumber.Number)
                        {
                            return sicard.BibNumberForDisplay(false).Number;
                        }
                        else if (columnNo == Group.Name.Number)
                        {
                            return sicard.EntryEvent.Entry.NameForDisplay;
                        }
                        else if (columnNo == Group.SiCard.Number)
                        {
                            return sicard.CardNumber.ToString();
                        }
                        else if (columnNo == Group.ReserveTime.Number)
                        {
                            return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, reservePunch.CalculatedTimeOfDay.Value, false);
                        }
                        else if (columnNo == Group.MainTime.Number)
                        {
                            return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, mainPunch.CalculatedTimeOfDay.Value, false);
                        }
                        else if (columnNo == Group.Difference.Number)
                        {
                            return Group.PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, Difference);
                        }
                        
                        return string.Empty;
                    }
                }


            }
        }
    }
}
