/*
 * Two views follow teams on courses that use a team result sheet, and they share one seven-column
 * team grid, one row builder and one rule for when they may open. The download view reads cards
 * through a chosen control master and saves each download in a transaction. It then moves the team
 * to the top of its grid and, if asked, prints the team's splits once no downloads remain for the
 * card. The monitor view lists the teams of one class in a chosen order and counts stopped and
 * outstanding teams. On each poll it also shows the time elapsed since the class's mass start and
 * the time remaining.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public static class TeamResultSheetViews
    {
        /// <summary>
        /// Both grids and FillRow size their rows with this value, so it must match the seven
        /// widths and seven titles in ConfigureTeamsGrid.
        /// </summary>
        private const int GridColumns = 7;

        /// <summary>
        /// Widths and titles are given in the same column order that FillRow fills indices 0 to 6,
        /// so reordering one means reordering the other.
        /// </summary>
        private static void ConfigureTeamsGrid(GridNoData grid)
        {
            grid.setColumnWidths(new[]{60, 250, 100, 50, 50, 50, 200});
            grid.SetTitles(new[]{"Team No.", "Team Name", "Last Download", "Count Stopped", "Cards Issued", "Max Punches", "Cards not Stopped"});
        }

        /// <summary>
        /// Keeps the event's classes whose course has TeamResultSheetApplies set, in their original
        /// order; returns an empty array when none qualify.
        /// </summary>
        private static Class[] GetTeamResultSheetClasses(Event eventObj)
        {
            var output = new List<Class>();
            foreach (var currClass in Class.GetClassesForEvent(eventObj))
            {
                if (currClass.Course.TeamResultSheetApplies)
                {
                    output.Add(currClass);
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Both views call this from CanShowView. It returns false when the event has zero
        /// downloads or no control master RDO status, and also when no class qualifies; either
        /// check alone is enough to hide the view.
        /// </summary>
        private static bool CanShowTeamResultsSheetView(Event eventObj)
        {
            var result = true;
            if (eventObj.NumberDownloads == NumberDownloads.Zero || eventObj.GetControlMasterRdoStatus() == ControlMasterRdoStatus.None)
            {
                result = false;
            }
            if (GetTeamResultSheetClasses(eventObj).Length == 0)
            {
                // No classes with Team Results Sheet - Nothing to monitor
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Download view: each card read is saved, matched to a team where possible, and shown
        /// newest first, with unmatched card numbers listed in red above the grid.
        /// </summary>
        public class DownloadTeamResultSheetView : DownloadViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ILicenceRestrictedView, IEventInProgressView
        {
            private ControlMasterHardwareSelector downloadControlMaster;
            private TextBoxBrowsePrinter printer;

            /// <summary>
            /// Holds team entries in download order with the most recent last. SaveDownload keeps
            /// each entry at most once, and RefreshGridEtc shows the list reversed.
            /// </summary>
            private List<EntryEvent> history;
            /// <summary>
            /// Holds downloads that matched no card. The same card number can appear more than once
            /// here; RefreshGridEtc lists each number only once.
            /// </summary>
            private List<Download> unidentifiedDownloads;
            private CheckBox printAutomatically;

            private DataLabel unidentified;

            private Grid<EntryEvent> teams;
         
            public DownloadTeamResultSheetView(SiTiming application, View parentView) : base(application, parentView, false, false, false)
            {
            }

            /// <summary>
            /// The two lists are created here and emptied again in OpenViewShowData, so each
            /// opening of the view starts with an empty grid.
            /// </summary>
            protected override void DelayedBuild()
            {
                base.DelayedBuild();

                history = new List<EntryEvent>();
                unidentifiedDownloads = new List<Download>();

                var printerSettings = new LayoutPanel(this, true);
                printer = new TextBoxBrowsePrinter(printerSettings, "DefaultPrinter");

                printAutomatically = new CheckBox(printerSettings);
                printAutomatically.Text = "Print Automatically on Download?";

                unidentified = new DataLabel(this);
                unidentified.SetFont(Label.FontType.Title, Color.Red);
                unidentified.Visible = false;

                // Clicking the print image on a row passes that row's entry to PrintTeamManual.
                teams = new Grid<EntryEvent>(this, GridColumns);
                ConfigureTeamsGrid(teams);
                teams.DrillDownImage = "Print.gif";
                teams.DrillDownDelegate = PrintTeamManual;
            }

            /// <summary>
            /// downloadControlMaster is assigned only here, and OpenViewShowData, SaveDownload and
            /// GetAllowedStationConfig all dereference it, so those rely on this having run first.
            /// </summary>
            protected override SerialPortConnectionControl[] CreateExtraConnectControls()
            {
                var output = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());
                downloadControlMaster = new ControlMasterHardwareSelector(this);
                downloadControlMaster.Label = "Download Control Master";
                output.Add(downloadControlMaster.ToConnectionControl());
                return output.ToArray();
            }

            public override string GetName()
            {
                return "Download Team Result Sheet";
            }
   
            public LicenceDetails.Products LicenceProductRequired()
            {
                return LicenceDetails.Products.Timing;
            }

            /// <summary>
            /// The view opens only when the base check passes and the shared team result sheet rule
            /// also passes.
            /// </summary>
            protected override bool CanShowView()
            {
                var result = base.CanShowView();
                if (!CanShowTeamResultsSheetView(DataTableCacheGet.Event))
                {
                    result = false;
                }
                return result;
            }
            
            /// <summary>
            /// Printing automatically is turned on again at every opening. The selector is limited
            /// to check-control mode and gets a change callback, so the SIAC switch-off default
            /// follows the chosen control master.
            /// </summary>
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                history.Clear();
                unidentifiedDownloads.Clear();

                printAutomatically.Value = true;
                downloadControlMaster.Configure(this, new[] { StationMode.CheckControl });
                downloadControlMaster.ChangeControlMaster = ChangeDownloadControlMaster;
                SetDefaultSwitchOffSiac();

                RefreshGridEtc();
            }

            /// <summary>
            /// SIAC cards are allowed only when the event's CardTypesAllowed flags include
            /// CardType.Siac.
            /// </summary>
            protected override bool CardTypeSiacAllowed
            {
                get { return DataTableCacheGet.Event.CardTypesAllowed.HasFlag(CardType.Siac); }
            }

            private void ChangeDownloadControlMaster()
            {
                SetDefaultSwitchOffSiac();
            }

            /// <summary>
            /// Switch-off is set only when a class and leg is selected and it is a stop control;
            /// with no selection it is false.
            /// </summary>
            private void SetDefaultSwitchOffSiac()
            {
                var classAndLeg = downloadControlMaster.Value;
                var switchOffSiac = classAndLeg != null && classAndLeg.StopControl;
                SetSwitchOffSiac(switchOffSiac);
            }

            /// <summary>
            /// The cache is refreshed first so that DownloadedBefore checks against current data. A
            /// card already downloaded at this control master is reported, acknowledged on the
            /// reader and not saved again.
            /// </summary>
            protected override void SaveDownload(DownloadData waitingDownload)
            {
                DataTableCacheRefresh();

                if (Download.DownloadedBefore(DataTableCacheGet.Event, downloadControlMaster.Value, waitingDownload) != null)
                {
                    Application.ShowError(waitingDownload.CardNumber + " has already been downloaded.");
                    Reader.RequestAcknowledge();
                    return;
                }

                DownloadSave download = null;
                // The first delegate saves the download inside the transaction. The second
                // delegate acknowledges the reader and files the result: if no card matched, the
                // download goes to the unidentified list, and otherwise the team goes to the
                // history.
                RunTransactionShowError(delegate(DataTransaction transaction)
                {
                    download = DownloadSave.Save(transaction, DataTableCacheGet.Event, waitingDownload);
                }, delegate
                {
                    Reader.RequestAcknowledge();
                    if (download.SiCardDownload == null)
                    {
                        unidentifiedDownloads.Add(download.Download);
                    }
                    else
                    {
                        // Removing before adding moves a repeat team to the end, and so to the top
                        // of the grid. For example, history A, B, C becomes A, C, B when B
                        // downloads again, and the grid shows B, C, A.
                        if (history.Contains(download.SiCardDownload.SiCard.EntryEvent))
                        {
                            history.Remove(download.SiCardDownload.SiCard.EntryEvent);
                        }
                        history.Add(download.SiCardDownload.SiCard.EntryEvent);

                        // Printing happens automatically only when the checkbox is on, the team
                        // can print splits, and no downloads remain for this card. An earlier card
                        // of the team therefore triggers no print.
                        if (printAutomatically.Value 
                            && download.SiCardDownload.SiCard.EntryEvent.CanPrintSplits()
                            && DownloadControl.DownloadsRemaining(download.SiCardDownload) == 0)
                        {
                            Print(download.SiCardDownload.SiCard.EntryEvent);
                        }
                    }
                    RefreshGridEtc();
                });
            }

            /// <summary>
            /// Rebuilds the whole grid from the history each time instead of adding one row, so a
            /// repeat team shows one row that is up to date.
            /// </summary>
            private void RefreshGridEtc()
            {
                var rows = new List<Grid<EntryEvent>.GridRow>();
                var historySorted = history.ToArray();
                Array.Reverse(historySorted);
                foreach (EntryEvent entryEvent in historySorted)
                {
                    rows.Add(new Grid<EntryEvent>.GridRow(entryEvent, FillRow(Application, entryEvent)));
                }
                teams.SetData(rows.ToArray());

                var multipleDownload = new List<int>();
                var unknown = new List<int>();
                foreach (Download download in unidentifiedDownloads)
                {
                    // A card number counts as a multiple download when cards cannot be reused and
                    // an entry already holds that number; every other number is unknown. For
                    // example, unmatched downloads of 101, 101 and 205, with only 101 entered,
                    // give "Multiple Downloads: 101" and "Unknown Cards: 205".
                    if (!download.Event.AllowCardReuse && EntryEvent.GetByCardNumber(download.Event, download.CardNumber).Length > 0)
                    {
                        if (!multipleDownload.Contains(download.CardNumber))
                            multipleDownload.Add(download.CardNumber);
                    }
                    else
                    {
                        if (!unknown.Contains(download.CardNumber))
                            unknown.Add(download.CardNumber);
                    }
                }

                var output = new List<string>();
                if (multipleDownload.Count > 0)
                {
                    output.Add("Multiple Downloads: " + String.Join(", ", multipleDownload.ToArray()));
                }
                if (unknown.Count > 0)
                {
                    output.Add("Unknown Cards: " + String.Join(", ", unknown.ToArray()));
                }
                // The two messages are joined with five spaces, and the label is hidden when both
                // lists are empty.
                unidentified.Text = String.Join("     ", output.ToArray());
                unidentified.Visible = output.Count > 0;
            }

            /// <summary>
            /// The entry is loaded again by ID from the current cache, so the check and the print
            /// use fresh data and not the row's stored object.
            /// </summary>
            private void PrintTeamManual(EntryEvent entry)
            {
                var entryEvent = EntryEvent.GetById(DataTableCacheGet.Event, entry.ID);
                if (entryEvent.CanPrintSplits())
                {
                    Print(entryEvent);
                }
                else
                {
                    Application.ShowMessage("This team has no result to print.");
                }
            }

            /// <summary>
            /// With no printer chosen the user sees an error and nothing prints. Print errors are
            /// logged and not rethrown, so a failed automatic print does not stop the download
            /// handling around it.
            /// </summary>
            private void Print(EntryEvent entry)
            {
                if (printer.Value == null)
                {
                    Application.ShowError("Please select a printer");
                    return;
                }
                try
                {
                    PrintSplits.PrintSplitsPrinter(Application, printer.Value, entry, null, null);
                }
                catch (Exception exception)
                {
                    Application.LogException(exception);
                }
            }

            /// <summary>
            /// With no control master selected, the default allowed download configuration is used;
            /// otherwise the stations are filtered by the selection for check-control mode.
            /// </summary>
            protected override StationConfigCourse[] GetAllowedStationConfig()
            {
                return downloadControlMaster.Value == null ? GetAllowedDownloadConfig(false) : downloadControlMaster.Value.StationsFilterAllowed(StationMode.CheckControl);
            }
        }

        /// <summary>
        /// Monitor view: shows one class's teams with card counts, together with the stopped and
        /// outstanding totals and the mass-start timing.
        /// </summary>
        public class TeamResultSheetMonitorView : ViewPollForData<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ILicenceRestrictedView, IRefreshView
        {
            private DropDownList<Class> classObj;
            private DataLabel elapsedAndRemainingTime;
            private DataLabel lastRefresh;
            private DataLabel outstandingTeams;
            private DataLabel downloadedTeams;
            private DropDownList<SortOrder> sortOrder;
            private CheckBox showNonRunners;
            private GridNoData teams;

            /// <summary>
            /// The drop-down lists these values in declared order, so LastDownload is the first
            /// entry.
            /// </summary>
            private enum SortOrder
            {
                LastDownload,
                CountStopped,
                MaxPunches,
                TeamNumber,
                TeamName
            };

            public TeamResultSheetMonitorView(SiTiming application, View parentView) : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                var classInfo = new LayoutPanel(this, true);
                classObj = new DropDownList<Class>(classInfo);
                classObj.ChangeDelegate = ChangeClass;

                elapsedAndRemainingTime = new DataLabel(this);

                var refreshInfo = new LayoutPanel(this, true);
                lastRefresh = new DataLabel(refreshInfo);
                outstandingTeams = new DataLabel(refreshInfo);
                downloadedTeams = new DataLabel(refreshInfo);

                var sortAndShow = new LayoutPanel(this, true);

                sortOrder = new DropDownList<SortOrder>(sortAndShow);
                // PickFirstOnClear means that clearing the choice falls back to LastDownload, so
                // the sort switch always has a value to use.
                sortOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                sortOrder.SetDataDirect((SortOrder[])Enum.GetValues(typeof (SortOrder)));
                sortOrder.ChangeDelegate = SortOrderChange;

                showNonRunners = new CheckBox(sortAndShow);
                showNonRunners.Text = "Show Non-Runners";
                showNonRunners.ChangeDelegate = ChangeNonRunners;

                teams = new GridNoData(this, GridColumns);
                ConfigureTeamsGrid(teams);
            }

            public override string GetName()
            {
                return "Team Result Sheet Monitor";
            }

            public LicenceDetails.Products LicenceProductRequired()
            {
                return LicenceDetails.Products.Timing;
            }

            protected override bool CanShowView()
            {
                var result = base.CanShowView();
                if (!CanShowTeamResultsSheetView(DataTableCacheGet.Event))
                {
                    result = false;
                }
                return result;
            }

            /// <summary>
            /// Fills the class list from the qualifying classes. With one class the list is hidden
            /// and that class is picked; with several a blank option is added and nothing shows
            /// until a class is picked. With none an error is shown, but the list is still set,
            /// empty.
            /// </summary>
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                var classDataList = new List<DropDownList<Class>.DropDownListData>();
                foreach (var currClass in GetTeamResultSheetClasses(DataTableCacheGet.Event))
                {
                    classDataList.Add(new DropDownList<Class>.DropDownListData(currClass.Name, currClass));
                }

                if (classDataList.Count == 0)
                {
                    Application.ShowError("No classes with Complex Scoring course with Team Result Sheet have been found.");
                }
                classObj.BlankMode = classDataList.Count == 1 ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption;
                classObj.Visible = classDataList.Count != 1;
                classObj.Data = classDataList.ToArray();

                // The default order is by team number when bib numbers apply and by name
                // otherwise. Refresh then draws the grid with that order.
                if (DataTableCacheGet.Event.BibNumberApplies(false))
                {
                    sortOrder.Value = SortOrder.TeamNumber;
                }
                else
                {
                    sortOrder.Value = SortOrder.TeamName;
                }

                Refresh();
            }

            private void ChangeClass()
            {
                Refresh();
            }

            private void SortOrderChange()
            {
                Refresh();
            }

            private void ChangeNonRunners()
            {
                Refresh();
            }

            /// <summary>
            /// Uses the first mass-start source in the start control's time precedence and stops
            /// after it. If that source has no start time, an error is shown and both times stay
            /// null.
            /// </summary>
            protected override void PollForData()
            {
                var eventObj = DataTableCacheGet.Event;
                TimeSpan? timeElapsed = null;
                TimeSpan? timeRemaining = null;

                if (classObj.Value != null)
                {
                    var startConfig = classObj.Value.Course.OnlyVariant.StartControl;
                    if (startConfig != null)
                    {
                        foreach (var currConfig in startConfig.TimePrecedence)
                        {
                            if (currConfig.Source == TimePrecedence.Mass)
                            {
                                // Stage mass start source
                                TimeSpan? massStart = currConfig.MassStartTime;
                                if (massStart == null)
                                {
                                    Application.ShowError("No stage start time!");
                                    break;
                                }
                                var now = DateTime.Now;
                                // The current time is cut to whole seconds and the event date is
                                // taken away, giving time of day. Example: at 10:15:30.7, with a
                                // mass start of 09:00 and a limit of 3:00, elapsed is 1:15:30 and
                                // remaining is 09:00 + 3:00 − 10:15:30 = 1:44:30.
                                var timeOfDay = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second) - eventObj.Date;
                                timeElapsed = timeOfDay - massStart.Value;

                                TimeSpan? timeLimit = null;
                                // A course time limit takes precedence over the close time; when
                                // neither is set, remaining stays null and only elapsed is filled.
                                if (classObj.Value.Course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                                {
                                    timeLimit = classObj.Value.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
                                }
                                else if (classObj.Value.Course.ComplexScoringConfig.RalriTroSettings != null)
                                {
                                    // Time cutoff
                                    timeLimit = classObj.Value.Course.ComplexScoringConfig.RalriTroSettings.Close.Time;
                                }
                                if (timeLimit == null)
                                {
                                    break;
                                }

                                timeRemaining = massStart.Value + timeLimit.Value - timeOfDay;
                                break;
                            }
                        }
                    }
                }

                elapsedAndRemainingTime.Text = "Elapsed: " + eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeElapsed) +
                                               "     Remaining: " + eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeRemaining);
            }

            /// <summary>
            /// Teams with no cards count as non-runners: they appear only when the checkbox is on
            /// and never count in either total. A team with cards is stopped if at least one card
            /// is stopped, and outstanding otherwise. With no class selected the grid is empty and
            /// both totals are zero.
            /// </summary>
            public void Refresh()
            {
                var eventObj = DataTableCacheGet.Event;
                var outstanding = 0;
                var downloaded = 0;
                var rows = new List<GridNoData.GridNoDataRow>();

                if (classObj.Value != null)
                {
                    foreach (var team in GetEntriesSorted())
                    {
                        var noCards = team.SiCards.Length == 0;
                        if (showNonRunners.Value || !noCards)
                        {
                            rows.Add(new GridNoData.GridNoDataRow(FillRow(Application, team)));
                        }
                        if (!noCards)
                        {
                            if (StoppedCount(team) > 0)
                            {
                                downloaded++;
                            }
                            else
                            {
                                outstanding++;
                            }
                        }
                    }
                }
                lastRefresh.Text = "Last Refreshed: " + eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, eventObj.TimeNowTimeOfDay(false));
                outstandingTeams.Text = "Outstanding Teams: " + outstanding;
                downloadedTeams.Text = "Stopped Teams: " + downloaded;
                teams.SetData(rows.ToArray());
            }

            /// <summary>
            /// The comparer reads the current sort choice on every comparison, and the name and
            /// download sorters are built anew each time.
            /// </summary>
            private EntryEvent[] GetEntriesSorted()
            {
                var entries = EntryEvent.GetEntriesByClass(classObj.Value, null);
                Array.Sort(entries,
                    delegate(EntryEvent x, EntryEvent y)
                    {
                        switch (sortOrder.Value)
                        {
                            case SortOrder.LastDownload:
                                var lastDownloadSorter = new EntryEvent.EntryEventSorter(DataTableCacheGet.Event, EntryEvent.SortOrder.DownloadedDateTime);
                                return lastDownloadSorter.Compare(x, y);

                            // CountStopped sorts in ascending order, so teams with the fewest
                            // stopped cards come first.
                            case SortOrder.CountStopped:
                                var xStopped = StoppedCount(x);
                                return xStopped.CompareTo(StoppedCount(y));

                            case SortOrder.MaxPunches:
                                // Negating the comparison puts the highest maximum first, so a
                                // team with 12 punches comes before one with 8.
                                return -MaxControlPunches(x).CompareTo(MaxControlPunches(y));

                            case SortOrder.TeamNumber:
                                return BibNumberTable.CompareBibNumbers(x.BibNumberForDisplay(false), y.BibNumberForDisplay(false), false);

                            case SortOrder.TeamName:
                                var nameSorter = new EntryEvent.EntryEventSorter(DataTableCacheGet.Event, EntryEvent.SortOrder.Name);
                                return nameSorter.Compare(x, y);
                                
                            default:
                                return 0;
                        }
                    });
                return entries;
            }
        }

        /// <summary>
        /// Counts the team's cards that are returned, or lost or broken; a team with no cards gives
        /// 0.
        /// </summary>
        private static int StoppedCount(EntryEvent entryEvent)
        {
            var output = 0;
            foreach (SiCard currCard in entryEvent.SiCards)
            {
                if (currCard.ReturnedOrLostBroken)
                {
                    output++;
                }
            }
            return output;
        }

        /// <summary>
        /// Takes the largest punch count over all the team's cards, starting from 0, so a team with
        /// no cards shows 0.
        /// </summary>
        private static int MaxControlPunches(EntryEvent entryEvent)
        {
            var output = 0;

            foreach (SiCard currCard in entryEvent.SiCards)
            {
                output = Math.Max(output, currCard.MaxControlPunches);
            }
            return output;
        }

        /// <summary>
        /// Lists unstopped card numbers only after at least one card has stopped. For example, with
        /// 101 stopped and 102 and 103 not, the result is "102, 103". If no card has stopped the
        /// result is empty, even when cards exist.
        /// </summary>
        private static string CardsNotStopped(EntryEvent entryEvent)
        {
            var stopped = false;
            var notStopped = new List<int>();
            foreach (SiCard currCard in entryEvent.SiCards)
            {
                if (currCard.ReturnedOrLostBroken)
                {
                    stopped = true;
                    continue;
                }
                notStopped.Add(currCard.CardNumber);
            }
            return stopped ? string.Join(", ", notStopped.ToArray()) : string.Empty;
        }

        /// <summary>
        /// Fills the cells in the same column order as the titles in ConfigureTeamsGrid. The last
        /// download cell is left empty when the team has none.
        /// </summary>
        private static GridCell[] FillRow(SiTiming application, EntryEvent entryEvent)
        {
            var row = new GridCell[GridColumns];

            row[0] = application.GridCellDisplayBibNumber(entryEvent.BibNumberForDisplay(false));
            row[1] = new GridCell(entryEvent.Entry.NameForDisplay);

            var lastDataLoad = entryEvent.LastDownload;
            row[2] = lastDataLoad == null ? GridCell.Empty : new GridCell(entryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, lastDataLoad.Value));

            row[3] = new GridCell(StoppedCount(entryEvent).ToString());
            row[4] = new GridCell(entryEvent.SiCards.Length.ToString());
            row[5] = new GridCell(MaxControlPunches(entryEvent).ToString());
            row[6] = new GridCell(CardsNotStopped(entryEvent));

            return row;
        }
    }
}
