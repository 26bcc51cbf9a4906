/*
 * Exports series scores for the event's series to a CSV file, on demand or on a timer. CanShowView
 * hides the view for events that cannot do series results. CanOpenViewError creates the series
 * calculator and, when the configuration is valid, a column layout sized to the number of events
 * in the series. WriteFiles needs both and runs on a background process. It refreshes the results
 * and logs any processing errors, writes a heading row and then one row per series result within
 * each class, and saves the file. ColumnTitle and ColumnValue translate a column position into a
 * header or a cell.
 */
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class ExportSeriesResultsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// Set when the view is opened, in CanOpenViewError, and reused by every write.
        /// </summary>
        SeriesResultCalculator seriesCalculator;
        /// <summary>
        /// Stays unset if the series configuration has errors, since the view does not open then.
        /// </summary>
        Columns columns;

        CsvControl file;
        AutoRefreshController write;
        LogWindow log;

        public ExportSeriesResultsView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            file = new CsvControl(this, false);
            file.Label = "Filename";

            write = new AutoRefreshController(this, true, false);
            write.RefreshName = "Write Now";
            write.RefreshImage = "Write.gif";
            write.SetRange(15, 1, 60, 1);
            write.Refresh = WriteFiles;
            write.StartStop = StartStopTimer;

            log = new LogWindow(this, true);

        }

        public override string GetName()
        {
            return "Export Series Scores";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if (!DataTableCacheGet.Event.CanDoSeriesResults) { result = false; }
            return result;
        }

        /// <summary>
        /// The calculator is rebuilt every time the view opens, so configuration changes take
        /// effect. Configuration errors become the open error, and the columns are built only when
        /// there are none.
        /// </summary>
        protected override string CanOpenViewError()
        {
            string result = base.CanOpenViewError();
            seriesCalculator = new SeriesResultCalculator(Application, DataTableCacheGet.Event);
            if (seriesCalculator.ConfigErrors.Length > 0) { result = seriesCalculator.ConfigErrorsMessage; }
            else { columns = new Columns(seriesCalculator.Events.Length); }
            return result;
        }

        protected override string CloseViewQuestion
        {
            get
            { return write.Running ? "Leaving this screen will stop the export on timer.\r\n\r\nAre you sure?" : base.CloseViewQuestion; }
        }

        /// <summary>
        /// Only the file name is locked while the timer runs, as it is the sole option.
        /// </summary>
        void StartStopTimer(bool running)
        {
            RedrawSmoothly(delegate
            {
                file.Enabled = !running;
            });
        }

        bool WriteFiles(bool fromTimer)
        {
            // Refreshes the results before every write, so each timed export reflects the current
            // data. Processing errors go to the log but do not stop the file being written.
            Application.BackgroundProcess("Writing", delegate
            {
                seriesCalculator.RefreshResults();
                foreach (string error in seriesCalculator.ProcessingResult.Errors)
                { log.LogMessage(error); }

                CSV csv = new CSV(columns.NumberColumns);
                string[] headings = csv.CreateLineTemplate();
                for (int colNo = 0; colNo < columns.NumberColumns; colNo++)
                {
                    headings[colNo] = ColumnTitle(seriesCalculator, colNo);
                }
                csv.AddLine(headings);

                // Rows are grouped by class, in the order the calculator lists classes and their
                // results.
                foreach (ISeriesResultCalculatorClass seriesClass in seriesCalculator.Classes)
                {
                    foreach (SeriesResultCalculator.SeriesResult result in seriesCalculator.SeriesResults(seriesClass))
                    {
                        string[] values = csv.CreateLineTemplate();
                        for (int colNo = 0; colNo < columns.NumberColumns; colNo++)
                        {
                            values[colNo] = ColumnValue(seriesCalculator, seriesClass, result, colNo);
                        }
                        csv.AddLine(values);
                    }
                }

                file.Save(csv);
            }, delegate
            {
                log.LogMessage("Data exported.");
                write.EndAsyncronousRefresh();
            }, delegate(System.Exception e)
            {
                Application.LogExceptionNonVocal(e);
                log.LogMessage(Application.ExceptionMessage(e).Replace("\r\n", " "));
                write.EndAsyncronousRefresh();
            });

            // Returns at once; the two callbacks end the asynchronous refresh after success or
            // failure.
            return true;
        }

        class Columns : ColumnsBase
        {
            public Column Class { get; private set; }
            public Column Position { get; private set; }
            public Column MembershipNumber { get; private set; }
            public Column Name { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column Category { get; private set; }
            public Column Gender { get; private set; }
            public Column DateOfBirth { get; private set; }
            public Column Overall { get; private set; }
            public RepeatingColumn Events { get; private set; }

            /// <summary>
            /// Builds thirteen single columns followed by a repeating group with one column per
            /// series event. For example, a four-event series adds four event columns after
            /// Overall.
            /// </summary>
            public Columns(int eventsInSeries)
                : base(false)
            {
                Class = new Column(columns);
                Position = new Column(columns);
                MembershipNumber = new Column(columns);
                Name = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                Category = new Column(columns);
                Gender = new Column(columns);
                DateOfBirth = new Column(columns);
                // These three placeholder columns are titled "Not Used" and stay empty in every
                // row, because no branch in ColumnValue matches them.
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                new NotUsedColumn(columns);
                Overall = new Column(columns);
                Events = new RepeatingColumn(columns, eventsInSeries);
            }
        }

        /// <summary>
        /// The event columns are checked first, and the repeat pointer picks which series event
        /// names the column. Club and category fall back to fixed titles when the event has no
        /// configured type.
        /// </summary>
        string ColumnTitle(SeriesResultCalculator seriesCalculator, int colNo)
        {
            if (columns.Events.ContainsColumnNo(colNo))
            {
                return seriesCalculator.EventName(columns.Events.GetRepeatPtrFromColumnNumber(colNo), true);
            }
            else if (colNo == columns.Class.Number) { return "Class"; }
            else if (colNo == columns.Position.Number) { return "Position"; }
            else if (colNo == columns.MembershipNumber.Number) { return MembershipTypeHelper.MembershipNumberName(seriesCalculator.MembershipType); }
            else if (colNo == columns.Name.Number) { return "Name"; }
            else if (colNo == columns.Club.Number) { return DataTableCacheGet.Event.CombinedEvent.ClubType != null ? DataTableCacheGet.Event.CombinedEvent.ClubType.Label : "Club"; }
            else if (colNo == columns.Country.Number) { return "Country"; }
            else if (colNo == columns.Category.Number) { return DataTableCacheGet.Event.CombinedEvent.CategoryType != null ? DataTableCacheGet.Event.CombinedEvent.CategoryType.Label : "Category"; }
            else if (colNo == columns.Gender.Number) { return "Gender"; }
            else if (colNo == columns.DateOfBirth.Number) { return "Date of Birth"; }
            else if (colNo == columns.Overall.Number) { return "Overall"; }
            else { return "Not Used"; }
        }

        /// <summary>
        /// Event cells use the repeat pointer to pick that event's score string from the result.
        /// Placeholder or unmatched columns give an empty cell.
        /// </summary>
        string ColumnValue(SeriesResultCalculator seriesCalculator, ISeriesResultCalculatorClass seriesClass, SeriesResultCalculator.SeriesResult result, int colNo)
        {
            if (columns.Events.ContainsColumnNo(colNo))
            {
                return result.AllEvents[columns.Events.GetRepeatPtrFromColumnNumber(colNo)].SeriesScoreString;
            }
            else if (colNo == columns.Class.Number) { return seriesClass.Name; }
            else if (colNo == columns.Position.Number) { return result.Position.GotResult ? result.Position.PositionOrdinal.ToString() : string.Empty; }
            else if (colNo == columns.MembershipNumber.Number) { return string.Join("~", (object[])result.Entry.MemberNos); }
            else if (colNo == columns.Name.Number) { return result.Entry.NameForDisplay; }
            else if (colNo == columns.Club.Number) { return seriesCalculator.ClubInfoAvailable(seriesClass) ? result.Entry.Club : string.Empty; }
            else if (colNo == columns.Country.Number) { return seriesCalculator.CountryInfoAvailable(seriesClass) ? result.Entry.Country : string.Empty; }
            else if (colNo == columns.Category.Number) { return DataTableCacheGet.Event.CombinedEvent.CategoryType != null ? result.Entry.Category : string.Empty; }
            else if (colNo == columns.Gender.Number) { return result.Entry.Gender != null ? result.Entry.Gender.Value.ToString() : string.Empty; }
            else if (colNo == columns.DateOfBirth.Number) { return result.Entry.DateOfBirth != null ? result.Entry.DateOfBirth.Value.ToShortString() : string.Empty; }
            else if (colNo == columns.Overall.Number) { return result.SeriesOverallScoreString; }
            else { return string.Empty; }
        }
    }
}
