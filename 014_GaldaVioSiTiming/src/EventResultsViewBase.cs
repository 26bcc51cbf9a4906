/*
 * Shows an event's entries in a grid. The basic columns are position, bib, name, club, country,
 * class and category, with optional handicap, eligibility and per-event custom-field columns.
 * Subclasses supply the column layout and the rows. Refresh takes the rows, asks virtual methods
 * for each column's title, width, alignment and visibility (each branches on the column number),
 * then pushes it all into the grid. The grid exists only after DelayedBuild has run, so Refresh
 * depends on that. Visibility comes from event settings, or from the data when ColumnApplies
 * returns null.
 */
using System;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using GaldaVio.Base;
using RalteRel = GaldaVio.SiTiming.SiTiming;
using RalteRelDatabase = GaldaVio.SiTimingBase.SiTimingDatabase;
using ClubTypeConfig = GaldaVio.SiTimingBase.ClubTypeConfig;
using EligibilityConfig = GaldaVio.SiTimingBase.EligibilityConfig;

namespace GaldaVio.SiTiming
{
    public abstract class EventResultsViewBase : View<RalteRel, RalteRelDatabase, DataTableCacheGetEvent>, IRefreshView
    {
        protected const int PositionColumnWidth = 50;
        protected const int TimeBehindColumnWidth = 100;
        /// <summary>
        /// Created in DelayedBuild, not in the constructor. It stays null until then, and Refresh
        /// uses it directly.
        /// </summary>
        GridNoData results;

        public EventResultsViewBase(RalteRel application, View parentView) :
            base(application, parentView, false)
        {
        }

        protected abstract ColumnsBasic Columns
        {
            get;
        }

        protected abstract bool ShowClassName
        {
            get;
        }

        protected override void DelayedBuild()
        {
            // With no column layout yet, the grid starts with one column. Refresh later resizes it
            // to the real count when they differ.
            results = new GridNoData(this, Columns != null ? Columns.NumberColumns : 1);
        }

        public void Refresh()
        {
            // Rows are fetched before any column settings because the data-driven visibility case
            // below scans their cell texts.
            GridNoData.GridNoDataRow[] rows = GetGridData();
            string[] columnTitles = new string[Columns.NumberColumns];
            int[] columnWidths = new int[Columns.NumberColumns];
            bool[] columnRightAligns = new bool[Columns.NumberColumns];
            bool[] columnHides = new bool[Columns.NumberColumns];
            for (int col = 0; col < Columns.NumberColumns; col++)
            {
                columnTitles[col] = ColumnTitle(col);
                columnWidths[col] = ColumnWidth(col);
                columnRightAligns[col] = ColumnRightAlign(col);
                // A null from ColumnApplies means the data decides. With three rows where only one
                // has club text, the club column shows. If every row's cell is null or empty, it
                // hides.
                bool? applies = ColumnApplies(col);
                bool hide;
                if (applies != null)
                    hide = !applies.Value;
                else
                {
                    hide = true;
                    foreach (GridNoData.GridNoDataRow row in rows)
                        if (!String.IsNullOrEmpty(row.Cells[col].Text))
                        {
                            hide = false;
                            break;
                        }
                }
                columnHides[col] = hide;
            }
            // Redimension runs only when the counts differ, for example a grid built with 1 column
            // and a layout of 9.
            if (results.getColumnCount() != Columns.NumberColumns)
                results.Redimension(Columns.NumberColumns);
            results.SetTitles(columnTitles);
            results.setColumnWidths(columnWidths);
            results.SetColumnRightAligns(columnRightAligns);
            results.SetColumnHides(columnHides);
            results.SetData(rows);
        }

        /// <summary>
        /// Custom-field columns are tested first. The repeat pointer turns the column number into
        /// an index into the event's visible custom fields, whose names become the titles. Position
        /// has a fixed label. Any column with no branch here, such as handicap, gets an empty
        /// title.
        /// </summary>
        protected virtual string ColumnTitle(int columnNo)
        {
            if (Columns.CustomFields.ContainsColumnNo(columnNo))
                return DataTableCacheGet.Event.CombinedEvent.VisibleCustomFields[Columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)].CustomFieldName;
            else if (columnNo == Columns.Position.Number)
                return "Pos.";
            else if (columnNo == Columns.BibNumber.Number)
                return EntryEvent.BibNumberTypeLabel(DataTableCacheGet.Event, true);
            else if (columnNo == Columns.Name.Number)
                return "Name";
            else if (columnNo == Columns.Club.Number)
            {
                ClubTypeConfig.ClubTypeConfig clubType = DataTableCacheGet.Event.CombinedEvent.ClubType;
                return clubType != null ? clubType.Label : String.Empty;
            }
            else if (columnNo == Columns.Country.Number)
                return "Country";
            else if (columnNo == Columns.Class.Number)
                return "Class";
            else if (columnNo == Columns.Category.Number)
            {
                CategoryType categoryType = DataTableCacheGet.Event.CombinedEvent.CategoryType;
                return categoryType != null ? categoryType.Label : String.Empty;
            }
            else if (columnNo == Columns.Eligibility.Number)
            {
                // Several eligibility fields share a generic title, a single field uses its own
                // name, and none gives an empty title.
                EligibilityConfig.EligibilityField[] fields = DataTableCacheGet.Event.CombinedEvent.Eligibility;
                if (fields.Length > 1)
                    return "Eligibility";
                else if (fields.Length == 1)
                    return fields[0].Name;
                return String.Empty;
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// Custom fields and club share the same width. Position, bib and country reuse the
        /// position width, and eligibility reuses the time-behind width. Any column not matched
        /// gets width 0.
        /// </summary>
        protected virtual int ColumnWidth(int columnNo)
        {
            if (Columns.CustomFields.ContainsColumnNo(columnNo))
                return 150;
            else if (columnNo == Columns.Position.Number)
                return PositionColumnWidth;
            else if (columnNo == Columns.BibNumber.Number)
                return PositionColumnWidth;
            else if (columnNo == Columns.Name.Number)
                return 180;
            else if (columnNo == Columns.Club.Number)
                return 150;
            else if (columnNo == Columns.Country.Number)
                return PositionColumnWidth;
            else if (columnNo == Columns.Class.Number)
                return 60;
            else if (columnNo == Columns.Category.Number)
                return 60;
            else if (columnNo == Columns.Handicap.Number)
                return 60;
            else if (columnNo == Columns.Eligibility.Number)
                return TimeBehindColumnWidth;
            else
                return 0;
        }

        /// <summary>
        /// All columns are left-aligned here. Subclasses override this per column.
        /// </summary>
        protected virtual bool ColumnRightAlign(int columnNo)
        {
            return false;
        }

        /// <summary>
        /// Most columns get a fixed answer from event settings. Position is hidden when the event
        /// has a non-competitive sort order. Club and category show only when their type is
        /// configured. Eligibility shows when at least one field exists. Handicap has no branch, so
        /// it falls to false unless an override handles it. This base version never returns null.
        /// </summary>
        protected virtual bool? ColumnApplies(int columnNo)
        {
            if (Columns.CustomFields.ContainsColumnNo(columnNo))
                return true;
            else if (columnNo == Columns.Position.Number)
                return DataTableCacheGet.Event.CombinedEvent.NonCompetitiveEventSortOrder == null;
            else if (columnNo == Columns.BibNumber.Number)
                return DataTableCacheGet.Event.BibNumberApplies(true);
            else if (columnNo == Columns.Name.Number)
                return true;
            else if (columnNo == Columns.Club.Number)
                return DataTableCacheGet.Event.CombinedEvent.ClubType != null;
            else if (columnNo == Columns.Country.Number)
                return DataTableCacheGet.Event.CombinedEvent.UseCountry;
            else if (columnNo == Columns.Class.Number)
                return ShowClassName;
            else if (columnNo == Columns.Category.Number)
                return DataTableCacheGet.Event.CombinedEvent.CategoryType != null;
            else if (columnNo == Columns.Eligibility.Number)
                return DataTableCacheGet.Event.CombinedEvent.Eligibility.Length > 0;
            else
                return false;
        }

        /// <summary>
        /// Position has no branch, so it yields an empty string here and must be filled by the
        /// subclass building the rows. The custom-field lookup uses the same column-to-index
        /// mapping as ColumnTitle.
        /// </summary>
        protected string ColumnValue(EntryEvent result, int columnNo)
        {
            if (Columns.CustomFields.ContainsColumnNo(columnNo))
                return result.Entry.GetManualValueAsString(result.Event.CombinedEvent.VisibleCustomFields[Columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)]);
            else if (columnNo == Columns.BibNumber.Number)
            {
                BibNumberAndColour bibNumberInfo = result.BibNumberForDisplay(true);
                return bibNumberInfo.Number;
            }
            else if (columnNo == Columns.Name.Number)
                return result.Entry.NameForDisplay;
            else if (columnNo == Columns.Club.Number)
                return result.Club;
            else if (columnNo == Columns.Country.Number)
                return result.Country;
            else if (columnNo == Columns.Class.Number)
                return result.Class.Name;
            else if (columnNo == Columns.Category.Number)
                return result.Entry.Category;
            else if (columnNo == Columns.Handicap.Number)
                return result.Entry.Handicap != null ? result.Entry.Handicap.Value.ToString() : String.Empty;
            else if (columnNo == Columns.Eligibility.Number)
                return result.Entry.EligibilityString;
            else
                return String.Empty;
        }

        /// <summary>
        /// Each returned row must hold cells indexed by the same column numbers as Columns, because
        /// Refresh reads row.Cells[col] for every column.
        /// </summary>
        protected abstract GridNoData.GridNoDataRow[] GetGridData();

        /// <summary>
        /// Each new Column registers itself in the shared columns collection, so creation order
        /// fixes the column numbers. Handicap and Eligibility are not created here and have public
        /// setters, so a subclass creates them when needed. CustomFields stays unset until
        /// CreateCustomFieldsColumns runs.
        /// </summary>
        protected abstract class ColumnsBasic : ColumnsBase
        {
            public ColumnsBasic() : base(false)
            {
                Position = new Column(columns);
                BibNumber = new Column(columns);
                Name = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                Class = new Column(columns);
                Category = new Column(columns);
            }

            /// <summary>
            /// Adds one repeating column per visible custom field of the event. Their numbers
            /// follow whatever columns were registered before the call.
            /// </summary>
            protected void CreateCustomFieldsColumns(Event eventObj)
            {
                CustomFields = new RepeatingColumn(columns, eventObj.CombinedEvent.VisibleCustomFields.Length);
            }

            public Column Position { get; private set; }
            public Column BibNumber { get; private set; }
            public Column Name { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column Class { get; private set; }
            public Column Category { get; private set; }
            public Column Handicap { get; set; }
            public Column Eligibility { get; set; }
            public RepeatingColumn CustomFields { get; private set; }
        }
    }
}
