/*
 * Writes a CSV of the participants that SafetyCard reports as outstanding for the current event,
 * one row per card. DelayedBuild supplies a filename box and a button bound to the Save action.
 * WriteFile is the write routine of the IWriteFileView interface. It checks the view, builds a
 * fresh Columns layout and writes a heading row through Title. It then writes each card's row
 * through Value, saves the file and shows a confirmation. Title and Value share the same column
 * tests, so a column's header and its data always come from matching branches.
 */
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class ExportSafetyCheckOutstandingView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        CsvControl filename;

        public ExportSafetyCheckOutstandingView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            filename = new CsvControl(this, false);
            filename.Label = "Filename";

            Button save = new Button(this);
            save.SetAction(WinAction.Save);
        }

        public override string GetName()
        {
            return "Export Outstanding Participants";
        }

        /// <summary>
        /// Each property registers a Column in the shared list inherited from ColumnsBase. Title
        /// and Value locate a column by comparing a position with its Number.
        /// </summary>
        class Columns : ColumnsBase
        {
            public Column CardNumber { get; private set; }
            public Column PunchTime { get; private set; }
            public Column Control { get; private set; }
            public Column Source { get; private set; }
            public Column BibNumber { get; private set; }
            public Column Name { get; private set; }
            public Column Category { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column CourseClass { get; private set; }
            public Column Notes { get; private set; }

            public Columns() : base(false)
            {
                CardNumber = new Column(columns);
                PunchTime = new Column(columns);
                Control = new Column(columns);
                Source = new Column(columns);
                BibNumber = new Column(columns);
                Name = new Column(columns);
                Category = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                CourseClass = new Column(columns);
                Notes = new Column(columns);
            }
        }

        /// <summary>
        /// Nothing is written unless ValidateView succeeds. Any exception while building or saving
        /// the CSV is passed to LogException, so no confirmation is shown.
        /// </summary>
        public void WriteFile()
        {
            if (ValidateView())
            {
                try
                {
                    Columns columns = new Columns();

                    CSV csv = new CSV(columns.NumberColumns);
                    string[] headings = csv.CreateLineTemplate();
                    for (int colNo = 0; colNo < columns.NumberColumns; colNo++)
                    {
                        headings[colNo] = Title(columns, colNo);
                    }
                    csv.AddLine(headings);

                    // Cards are written in the order GetOutstandingCards returns them.
                    foreach (SafetyCard card in SafetyCard.GetOutstandingCards(DataTableCacheGet.Event, false))
                    {
                        string[] values = csv.CreateLineTemplate();
                        for (int colNo = 0; colNo < columns.NumberColumns; colNo++)
                        {
                            values[colNo] = Value(card, columns, colNo);
                        }
                        csv.AddLine(values);
                    }

                    filename.Save(csv);
                    Application.ShowMessage("Outstanding participants exported.");
                }
                catch (System.Exception e)
                {
                    Application.LogException(e);
                }
            }
        }

        /// <summary>
        /// Maps a column position to its header. The bib header comes from the event's bib label.
        /// The category and club headers use the event's configured type labels. When a type is
        /// unset, or when country is off, the header is empty but the column is still written. Any
        /// unmatched position gives an empty string.
        /// </summary>
        string Title(Columns columns, int columnNo)
        {
            if (columnNo == columns.CardNumber.Number) { return "SI-Card"; }
            else if (columnNo == columns.PunchTime.Number) { return "Punch Time"; }
            else if (columnNo == columns.Control.Number) { return "Control"; }
            else if (columnNo == columns.Source.Number) { return "Source"; }
            else if (columnNo == columns.BibNumber.Number) { return SiCard.BibNumberTypeLabel(DataTableCacheGet.Event, false); }
            else if (columnNo == columns.Name.Number) { return "Name"; }
            else if (columnNo == columns.Category.Number) { return DataTableCacheGet.Event.CombinedEvent.CategoryType != null ? DataTableCacheGet.Event.CombinedEvent.CategoryType.Label : string.Empty; }
            else if (columnNo == columns.Club.Number) { return DataTableCacheGet.Event.CombinedEvent.ClubType != null ? DataTableCacheGet.Event.CombinedEvent.ClubType.Label : string.Empty; }
            else if (columnNo == columns.Country.Number) { return DataTableCacheGet.Event.CombinedEvent.UseCountry ? "Country" : string.Empty; }
            else if (columnNo == columns.CourseClass.Number) { return "Course/Class"; }
            else if (columnNo == columns.Notes.Number) { return "Notes"; }
            else { return string.Empty; }
        }

        /// <summary>
        /// Builds one cell for a card, keeping the same blanking rules as Title. Category, club and
        /// country values are emptied when the heading is. The bib cell is empty unless the event
        /// uses bib numbers. The punch time uses the last punch's time of day, falling back to an
        /// approximate time when the calculated time is null.
        /// </summary>
        string Value(SafetyCard outstanding, Columns columns, int columnNo)
        {
            if (columnNo == columns.CardNumber.Number) { return outstanding.CardNumber.ToString(); }
            else if (columnNo == columns.PunchTime.Number) { return DataTableCacheGet.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, outstanding.LastPunch.CalculatedTimeOfDayApproxIfNull, true); }
            else if (columnNo == columns.Control.Number) { return SafetyCard.ControlLegend(outstanding.LastPunch, DataTableCacheGet.Event); }
            else if (columnNo == columns.Source.Number) { return outstanding.Source; }
            else if (columnNo == columns.BibNumber.Number) { return DataTableCacheGet.Event.BibNumberApplies(false) ? outstanding.BibNumberForDisplay(false).Number : string.Empty; }
            else if (columnNo == columns.Name.Number) { return outstanding.NameForDisplay; }
            else if (columnNo == columns.Category.Number) { return DataTableCacheGet.Event.CombinedEvent.CategoryType != null ? outstanding.Category : string.Empty; }
            else if (columnNo == columns.Club.Number) { return DataTableCacheGet.Event.CombinedEvent.ClubType != null ? outstanding.Club : string.Empty; }
            else if (columnNo == columns.Country.Number) { return DataTableCacheGet.Event.CombinedEvent.UseCountry ? outstanding.Country : string.Empty; }
            else if (columnNo == columns.CourseClass.Number) { return Class.CourseClassFormat(outstanding.Class); }
            else if (columnNo == columns.Notes.Number) { return outstanding.SafetyNotes; }
            else { return string.Empty; }
        }

    }
}
