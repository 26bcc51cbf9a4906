/*
 * Shows, and exports to CSV, a minute-by-minute grid of allocated start times for one class of a
 * multi-event combined event, with one column per event that the class runs in. Refresh and
 * WriteFile each build a new Matrix from the selected class. The matrix runs from the earliest to
 * the latest start-time limit of the class's events. Each entry with a whole-minute allocated
 * start lands in the row for that minute and the column for its event. The detail-level choice
 * decides both how entries are formatted and the grid column widths, and changing either drop-down
 * rebuilds the grid. The view is offered only for events using allocated start times that are
 * neither single events nor relays.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class CombinedEventStartMatrixView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, IRefreshView
    {
        /// <summary>
        /// First column heading, used both by the empty placeholder grid in Refresh and by
        /// Matrix.Titles, so the first heading is the same whether or not a matrix exists.
        /// </summary>
        private const string TimeColumnTitle = "Time";

        private DropDownList<StartMatrixDetailLevel> detailsLevel;
        private DropDownList<CombinedEventClass> combinedEventClass;
        private CsvControl file;
        private GridNoData grid;

        public CombinedEventStartMatrixView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            this.detailsLevel = new DropDownList<StartMatrixDetailLevel>(this);
            this.detailsLevel.Label = "Details Level";
            this.detailsLevel.ChangeDelegate = ChangeDetailLevel;

            this.combinedEventClass = new DropDownList<CombinedEventClass>(this);
            this.combinedEventClass.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.combinedEventClass.Label = "Class";
            this.combinedEventClass.ChangeDelegate = ChangeClass;

            this.file = new CsvControl(this, false);
            this.file.Label = "Export File";

            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);

            // The grid starts with one column; Refresh resizes it to the matrix column count once
            // a matrix exists.
            this.grid = new GridNoData(this, 1);
            this.grid.GridLines = true;
        }

        public override string GetName()
        {
            return "Combined Event Start Matrix";
        }

        protected override bool CanShowView()
        {
            // Starts from the base decision and can only narrow it: the view is hidden when the
            // event has no allocated start times, when its combined event is a single event, or
            // when it is a relay.
            bool canShow = base.CanShowView();
            Event eventObj = this.DataTableCacheGet.Event;
            if (!eventObj.UseAllocatedStartTimes)
            {
                canShow = false;
            }
            if (eventObj.CombinedEvent.IsSingleEvent || eventObj.IsRelay)
            {
                canShow = false;
            }
            return canShow;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Every enum value is offered, so a level not listed in Refresh's switch falls through
            // to the full-details width.
            this.detailsLevel.SetDataDirect((StartMatrixDetailLevel[])Enum.GetValues(typeof(StartMatrixDetailLevel)));

            RefreshClasses();
        }

        private void RefreshClasses()
        {
            // Classes come from the current event's combined event, and only the ReturnValue of
            // the lookup is used.
            this.combinedEventClass.SetDataDirect(GaldaVio.SiTimingBase.CombinedEventClass.GetCoursesClassesForEntries(this.DataTableCacheGet.Event.CombinedEvent, false).ReturnValue);
        }

        private void ChangeDetailLevel()
        {
            Refresh();
        }

        private void ChangeClass()
        {
            Refresh();
        }

        public void WriteFile()
        {
            // The matrix is rebuilt here rather than taken from the grid, and a null matrix means
            // one of the start-time limits was missing.
            if (ValidateView())
            {
                Matrix matrix = Matrix.GetMatrix(this.combinedEventClass.Value);

                if (matrix == null)
                {
                    this.Application.ShowError("Cannot create matrix.");
                    return;
                }

                try
                {
                    // The CSV width equals the time column plus one column per event, which
                    // matches both Titles and every row from ToRows.
                    CSV csv = new CSV(matrix.ColumnCount);

                    csv.AddLine(matrix.Titles());

                    foreach (string[] row in matrix.ToRows(this.detailsLevel.Value))
                    {
                        csv.AddLine(row);
                    }

                    this.file.Save(csv);

                    this.Application.ShowMessage("Export completed.");
                }
                catch (Exception ex)
                {
                    // Errors while building rows or saving are logged, and no completion message
                    // is shown in that case.
                    this.Application.LogException(ex);
                }
            }
        }

        public void Refresh()
        {
            Matrix matrix = null;

            // A matrix is built only when both drop-downs have a selection; a build that throws is
            // logged and treated as no matrix, leaving a one-column Time grid with no rows.
            if (this.detailsLevel.ValueSelected && this.combinedEventClass.ValueSelected)
            {
                try
                {
                    matrix = Matrix.GetMatrix(this.combinedEventClass.Value);
                }
                catch (Exception exception)
                {
                    this.Application.LogException(exception);
                }
            }

            // The grid is resized before titles and widths are set, because the widths array is
            // sized from its column count.
            if (matrix == null)
            {
                this.grid.Redimension(1);
            }
            else
            {
                this.grid.Redimension(matrix.ColumnCount);
            }

            if (matrix == null)
            {
                this.grid.SetTitles(new string[] { TimeColumnTitle });
            }
            else
            {
                this.grid.SetTitles(matrix.Titles());
            }

            var widths = new int[this.grid.getColumnCount()];
            // The time column is fixed at 50 and every event column takes its width from the
            // detail level, e.g. ClassAndClub with three events gives 50, 80, 80, 80.
            widths[0] = 50;
            for (int i = 1; i < widths.Length; i++)
            {
                switch (this.detailsLevel.Value)
                {
                    case StartMatrixDetailLevel.FullDetails:
                    // default shares the FullDetails width, so any unlisted level gets 120.
                    default:
                        widths[i] = 120;
                        break;
                    case StartMatrixDetailLevel.ClassAndClub:
                        widths[i] = 80;
                        break;
                    case StartMatrixDetailLevel.Club:
                        widths[i] = 50;
                        break;
                    case StartMatrixDetailLevel.X:
                        widths[i] = 12;
                        break;
                }
            }
            this.grid.setColumnWidths(widths);

            var gridRows = new List<GridNoData.GridNoDataRow>();

            if (matrix != null)
            {
                foreach (string[] cells in matrix.ToRows(this.detailsLevel.Value))
                {
                    gridRows.Add(new GridNoData.GridNoDataRow(cells));
                }

                // This message is shown on every refresh that meets such starts, including one
                // caused only by changing the detail level.
                if (matrix.FoundNonWholeMinuteStarts)
                {
                    this.Application.ShowMessage("One or more start times that are not whole minutes have been found. These have been excluded.");
                }
            }

            this.grid.SetData(gridRows.ToArray());
        }

        /// <summary>
        /// One row per minute from the first to the last start-time limit and one column per event
        /// detail of the class, with at most one entry in each cell.
        /// </summary>
        private class Matrix
        {
            /// <summary>
            /// Gathers the event of every event detail in order and asks EntryEvent for the
            /// earliest and latest start-time limits across them; if either is missing, null is
            /// returned and no matrix is built.
            /// </summary>
            public static Matrix GetMatrix(CombinedEventClass combinedEventClass)
            {
                var events = new List<Event>();
                foreach (CombinedEventClass.CombinedEventClassEventDetail details in combinedEventClass.EventDetails)
                {
                    events.Add(details.Event);
                }

                TimeSpan? startTimeLimitFirst = EntryEvent.GetStartTimeLimit(events.ToArray(), true);
                TimeSpan? startTimeLimitLast = EntryEvent.GetStartTimeLimit(events.ToArray(), false);

                if (startTimeLimitFirst.HasValue && startTimeLimitLast.HasValue)
                {
                    return new Matrix(combinedEventClass, startTimeLimitFirst.Value, startTimeLimitLast.Value);
                }

                return null;
            }

            private CombinedEventClass combinedEventClass;
            private TimeSpan firstStart;
            private MatrixRow[] rows;
            private bool foundNonWholeMinuteStarts;

            private Matrix(CombinedEventClass combinedEventClass, TimeSpan firstStart, TimeSpan lastStart)
            {
                this.combinedEventClass = combinedEventClass;
                this.firstStart = firstStart;

                TimeSpan t = lastStart - firstStart;
                // Floor of the span in minutes plus one, so both ends get a row; e.g. first
                // 10:00:00 and last 10:05:30 span 5.5 minutes, floor 5, giving six rows from 10:00
                // to 10:05.
                int count = (int)Math.Floor(t.TotalMinutes) + 1;

                this.rows = new MatrixRow[count];

                for (int r = 0; r < count; r++)
                {
                    this.rows[r] = new MatrixRow(this, firstStart + TimeSpan.FromMinutes(r), combinedEventClass.EventDetails.Length);
                }

                for (int i = 0; i < combinedEventClass.EventDetails.Length; i++)
                {
                    // Index i is the event detail's position, the same position used for the title
                    // in column i + 1.
                    foreach (EntryEvent entry in EntryEvent.GetEntriesByCourse(combinedEventClass.EventDetails[i].CourseClass.CourseDetails, null))
                    {
                        if (entry.AllocatedStartTime.HasValue)
                        {
                            // Starts with non-zero seconds are only flagged and never placed in
                            // any row.
                            if (entry.AllocatedStartTime.Value.Seconds != 0)
                            {
                                this.foundNonWholeMinuteStarts = true;
                            }
                            else
                            {
                                // Row index is the whole minutes since firstStart; e.g. an entry
                                // at 10:07:00 with firstStart 10:00:00 goes to row 7.
                                int row = (int)Math.Floor((entry.AllocatedStartTime.Value - this.firstStart).TotalMinutes);
                                // When firstStart is not on a whole minute, row times carry its
                                // seconds and cannot equal a whole-minute start (firstStart
                                // 10:00:30 puts 10:02:00 into row 1 at 10:01:30), so the build
                                // throws; Refresh logs that and shows an empty grid.
                                if (this.rows[row].StartTime != entry.AllocatedStartTime.Value)
                                {
                                    throw new ApplicationException("Start times do not match - contact support.");
                                }
                                // A later entry for the same minute and event replaces an earlier
                                // one, so each cell keeps only one entry.
                                this.rows[row].SetEntry(i, entry);
                            }
                        }
                    }
                }
            }

            public int ColumnCount
            {
                get
                {
                    // Time column plus one per event detail; a class run in three events gives 4.
                    return 1 + combinedEventClass.EventDetails.Length;
                }
            }

            public string[] Titles()
            {
                string[] titles = new string[this.ColumnCount];

                titles[0] = TimeColumnTitle;

                for (int i = 0; i < this.combinedEventClass.EventDetails.Length; i++)
                {
                    // Each event column is titled with the course-class name, then " on ", then
                    // the event title.
                    titles[1 + i] = this.combinedEventClass.EventDetails[i].CourseClass.CourseDetails.Name + " on " + this.combinedEventClass.EventDetails[i].EventTitle;
                }

                return titles;
            }

            public string[][] ToRows(StartMatrixDetailLevel level)
            {
                var rows = new List<string[]>();

                foreach (MatrixRow row in this.rows)
                {
                    rows.Add(row.ToRow(level));
                }

                return rows.ToArray();
            }

            public bool FoundNonWholeMinuteStarts
            {
                get
                {
                    return this.foundNonWholeMinuteStarts;
                }
            }

            /// <summary>
            /// Holds one minute's start time and one entry slot per event, in the same order as the
            /// title columns, shifted by one.
            /// </summary>
            private class MatrixRow
            {
                private Matrix matrix;
                private TimeSpan startTime;
                private EntryEvent[] entries;

                public MatrixRow(Matrix matrix, TimeSpan startTime, int events)
                {
                    this.matrix = matrix;
                    this.startTime = startTime;
                    this.entries = new EntryEvent[events];
                }

                public TimeSpan StartTime
                {
                    get
                    {
                        return this.startTime;
                    }
                }

                public void SetEntry(int eventNo, EntryEvent entry)
                {
                    this.entries[eventNo] = entry;
                }

                public string[] ToRow(StartMatrixDetailLevel level)
                {
                    string[] row = new string[this.matrix.ColumnCount];

                    // The time cell uses the combined event's display time-of-day format.
                    row[0] = TimeFunctions.TimeSpanToTime(this.startTime, this.matrix.combinedEventClass.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display), false);

                    for (int i = 0; i < this.entries.Length; i++)
                    {
                        // Slots with no entry stay null, so the grid and the CSV receive null
                        // cells for minutes with no start in that event.
                        if (this.entries[i] != null)
                        {
                            row[1 + i] = this.entries[i].FormatForStartMatrix(level);
                        }
                    }

                    return row;
                }
            }
        }
    }
}
