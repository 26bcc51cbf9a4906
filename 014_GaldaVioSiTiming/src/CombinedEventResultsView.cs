/*
 * Displays the combined-event results of one selected class in a grid whose columns are rebuilt on
 * every refresh. DelayedBuild creates the class selection helper, the selection control built on
 * it and the grid, and wires the control's course-basis, class and selection callbacks to Refresh.
 * OpenViewShowData loads the courses into the helper, configures the control and refreshes, so
 * Refresh relies on all three objects from DelayedBuild already existing. Refresh derives a
 * Columns layout from the selected class and the event's visible custom fields, asks the four
 * Column* methods for each column's title, width, visibility and alignment, then fills rows
 * through ColumnValue using results from CombinedEventResult.CalcResults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Refresh is public as part of IRefreshView, and each call recomputes columns and rows from
    /// the current selection rather than updating them in part.
    /// </summary>
    public class CombinedEventResultsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
    {
        /// <summary>
        /// Shared between this view and the selection control; OpenViewShowData fills it with
        /// courses through GetCourses.
        /// </summary>
        private CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper;
        /// <summary>
        /// Supplies the currently selected CombinedEventClass and the Selections (categories,
        /// eligibility, handicap) that Refresh passes to CalcResults.
        /// </summary>
        private CombinedEventClassResultsSelectionControl combinedEventClassResultsSelectionControl;
        /// <summary>
        /// Results grid; Refresh resets its column count with Redimension before setting titles and
        /// rows.
        /// </summary>
        private GridNoData results;


        /// <summary>
        /// Builds nothing itself; the helper, control and grid stay null until DelayedBuild runs.
        /// </summary>
        public CombinedEventResultsView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            // The helper is created first because the selection control's constructor takes it.
            combinedEventClassSelectionHelper = new CombinedEventClassSelectionHelper<DataTableCacheGetEvent>(this);

            combinedEventClassResultsSelectionControl = new CombinedEventClassResultsSelectionControl(this, combinedEventClassSelectionHelper);
            // Each of these callbacks ends in a full Refresh, so changing course basis, class or a
            // selection filter rebuilds both the columns and the rows.
            combinedEventClassResultsSelectionControl.ChangeCourseBased = ChangeCourseBased;
            combinedEventClassResultsSelectionControl.ChangeCourseClasses = ClassChanged;
            combinedEventClassResultsSelectionControl.Selections.ChangeSelection = ChangeSelection;

            // The grid starts with the column count of a layout with no events and no custom
            // fields; Refresh resizes it once the class and custom fields are known.
            results = new GridNoData(this, new Columns(0, 0).NumberColumns);
        }

        public override string GetName()
        {
            return "Combined Event Results";
        }

        /// <summary>
        /// This handler and the two below only call Refresh; there is no partial update path.
        /// </summary>
        private void ChangeCourseBased()
        {
            Refresh();
        }

        private void ClassChanged()
        {
            Refresh();
        }

        private void ChangeSelection()
        {
            Refresh();
        }

        protected override bool CanShowView()
        {
            // The result is true only when the base check passes and the current event also has
            // combined results available.
            bool result = base.CanShowView();

            if (!CombinedEventClass.CombinedResultsAvailable(DataTableCacheGet.Event))
                result = false;

            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Courses are loaded into the helper before the control is configured, then Refresh
            // draws the grid for whatever class the control now selects.
            combinedEventClassSelectionHelper.GetCourses();
            combinedEventClassResultsSelectionControl.Configure();

            Refresh();
        }

        public void Refresh()
        {
            CombinedEvent combinedEvent = DataTableCacheGet.Event.CombinedEvent;
            CombinedEventClass classObj = combinedEventClassResultsSelectionControl.CombinedEventClass;
            Columns columns;

            // With no class selected the layout gets zero event columns but still reserves
            // custom-field columns. Example: a class with 3 events and 2 visible custom fields
            // gives ten fixed columns, three result/position pairs, one eligibility column and two
            // custom-field columns.
            if (classObj == null)
            {
                columns = new Columns(0, combinedEvent.VisibleCustomFields.Length);
            }
            else
            {
                columns = new Columns(classObj.EventDetails.Length, combinedEvent.VisibleCustomFields.Length);
            }

            // The grid is resized first so that the title, width, hide and alignment arrays built
            // below match its new column count.
            results.Redimension(columns.NumberColumns);

            string[] titles = new string[columns.NumberColumns];
            int[] widths = new int[columns.NumberColumns];
            bool[] hides = new bool[columns.NumberColumns];
            bool[] rightAligns = new bool[columns.NumberColumns];

            // Hides is the negation of ColumnApplies, so a column that does not apply stays in the
            // layout but hidden, and the column numbers used by the Column* methods stay the same
            // for both titles and values.
            for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++)
            {
                titles[columnNo] = ColumnTitle(combinedEvent, classObj, columns, columnNo);
                widths[columnNo] = ColumnWidth(columns, columnNo);
                hides[columnNo] = !ColumnApplies(combinedEvent, classObj, columns, columnNo);
                rightAligns[columnNo] = ColumnRightAlign(columns, columnNo);
            }

            results.SetTitles(titles);
            results.setColumnWidths(widths);
            results.SetColumnHides(hides);
            results.SetColumnRightAligns(rightAligns);

            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();

            // Rows are only calculated and set when a class is selected; with none, SetData is not
            // called by this method.
            if (classObj != null)
            {
                try
                {
                    // Only the category, eligibility and handicap selections vary between calls;
                    // the other arguments are fixed, and ReturnValue on the returned object holds
                    // the result array.
                    CombinedEventResult[] combinedEventResults = CombinedEventResult.CalcResults(
                        classObj,
                        combinedEventClassResultsSelectionControl.Selections.Categories,
                        combinedEventClassResultsSelectionControl.Selections.Eligibility,
                        false,
                        combinedEventClassResultsSelectionControl.Selections.Handicap,
                        null,
                        false,
                        false,
                        null,
                        null,
                        CompetitiveFlags.Results,
                        null,
                        false).ReturnValue;

                    foreach (CombinedEventResult combinedEventResult in combinedEventResults)
                    {
                        // The cell array is sized from the grid's column count and filled by index
                        // for every layout column through ColumnValue.
                        GridCell[] gridCells = new GridCell[results.getColumnCount()];

                        for (int columnNo = 0; columnNo < columns.NumberColumns; columnNo++)
                        {
                            gridCells[columnNo] = ColumnValue(combinedEventResult, columns, columnNo);
                        }

                        rows.Add(new GridNoData.GridNoDataRow(gridCells));
                    }

                    results.SetData(rows.ToArray());
                }
                catch (Exception exception)
                {
                    // Any exception from the calculation or row building is logged rather than
                    // rethrown; SetData is then skipped, so this call leaves titles set but
                    // supplies no new rows.
                    Application.LogException(exception);
                }
            }
        }


        #region Columns

        /// <summary>
        /// Column layout for the grid: ten single columns, then Events as a repeating pattern of
        /// two columns per event, then Eligibility, then one CustomFields column per visible custom
        /// field.
        /// </summary>
        private class Columns : ColumnsBase
        {
            public Columns(int numEvents, int numCustomFields) : base(false)
            {
                Position = new Column(columns);
                BibNumber = new Column(columns);
                Name = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                Category = new Column(columns);
                Total = new Column(columns);
                TotalTime = new Column(columns);
                Handicap = new Column(columns);
                HandicapTotal = new Column(columns);
                // In each event pair, pattern position 0 is the event result and position 1 its
                // placing; with numEvents zero the pattern adds no columns.
                Events = new RepeatingColumnPattern(columns, numEvents, 2);
                Eligibility = new Column(columns);
                CustomFields = new RepeatingColumn(columns, numCustomFields);
            }

            public Column Position { get; private set; }
            public Column BibNumber { get; private set; }
            public Column Name { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column Category { get; private set; }
            public Column Total { get; private set; }
            public Column TotalTime { get; private set; }
            public Column Handicap { get; private set; }
            public Column HandicapTotal { get; private set; }
            public RepeatingColumnPattern Events { get; private set; }
            public Column Eligibility { get; private set; }
            public RepeatingColumn CustomFields { get; private set; }
        }

        /// <summary>
        /// Repeating blocks are tested before the fixed columns; for events, RepeatPtr indexes
        /// classObj.EventDetails and PatternPtr picks the result or position column of the pair.
        /// </summary>
        private string ColumnTitle(CombinedEvent combinedEvent, CombinedEventClass classObj, Columns columns, int columnNo)
        {
            if (columns.Events.ContainsColumnNo(columnNo))
            {
                // Without a class there are no event details to name, and ColumnApplies hides
                // these columns anyway.
                if (classObj == null)
                    return string.Empty;

                RepeatingColumnPattern.Pointers pointers = columns.Events.GetPointersFromColumnNumber(columnNo);

                switch (pointers.PatternPtr)
                {
                    case 0:
                        // Only the result column of each pair carries the event title; the
                        // position column beside it has a blank header.
                        return classObj.EventDetails[pointers.RepeatPtr].EventTitle;

                    case 1:
                        return string.Empty;
                }
            }
            else if (columns.CustomFields.ContainsColumnNo(columnNo))
            {
                // The repeat index points into VisibleCustomFields, the same array whose length
                // sized the CustomFields block in Refresh.
                return combinedEvent.VisibleCustomFields[columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)].CustomFieldName;
            }
            else if (columnNo == columns.Position.Number)
            {
                return "Pos.";
            }
            else if (columnNo == columns.BibNumber.Number)
            {
                return Entry.BibNumberTypeLabel(combinedEvent, true);
            }
            else if (columnNo == columns.Name.Number)
            {
                return "Name";
            }
            else if (columnNo == columns.Club.Number)
            {
                if (combinedEvent.ClubType != null)
                    return combinedEvent.ClubType.Label;
                else
                    return string.Empty;
            }
            else if (columnNo == columns.Country.Number)
            {
                return "Country";
            }
            else if (columnNo == columns.Category.Number)
            {
                if (combinedEvent.CategoryType != null)
                    return combinedEvent.CategoryType.Label;
                else
                    return string.Empty;
            }
            else if (columnNo == columns.Total.Number)
            {
                // The class supplies its own total label; the generic "Total" is used only when no
                // class is selected.
                if (classObj != null)
                    return classObj.LabelForTotal;
                else
                    return "Total";
            }
            else if (columnNo == columns.TotalTime.Number)
            {
                return "Total Time";
            }
            else if (columnNo == columns.Handicap.Number)
            {
                return HandicapTypeHelper.HandicapName(classObj);
            }
            else if (columnNo == columns.HandicapTotal.Number)
            {
                if (classObj == null)
                    return string.Empty;

                // The header joins the handicap name with the class's total label.
                return HandicapTypeHelper.HandicapName(classObj) + classObj.LabelForTotal;
            }
            else if (columnNo == columns.Eligibility.Number)
            {
                // Several eligibility categories give a generic header, exactly one gives that
                // category's name, and none gives a blank header, which ColumnApplies also hides.
                if (combinedEvent.Eligibility.Length > 1)
                {
                    return "Eligibility";
                }
                else if (combinedEvent.Eligibility.Length == 1)
                {
                    return combinedEvent.Eligibility[0].Name;
                }
                else
                {
                    return string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Widths are fixed per column kind; in each event pair the result gets 80 and the
        /// bracketed position 40, and any unmatched column number gets 0.
        /// </summary>
        private int ColumnWidth(Columns columns, int columnNo)
        {
            if (columns.Events.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = columns.Events.GetPointersFromColumnNumber(columnNo);

                switch (pointers.PatternPtr)
                {
                    case 0:
                        return 80;

                    case 1:
                        return 40;
                }
            }
            else if (columns.CustomFields.ContainsColumnNo(columnNo))
            {
                return 100;
            }
            else if (columnNo == columns.Position.Number)
            {
                return 50;
            }
            else if (columnNo == columns.BibNumber.Number)
            {
                return 50;
            }
            else if (columnNo == columns.Name.Number)
            {
                return 200;
            }
            else if (columnNo == columns.Club.Number)
            {
                return 150;
            }
            else if (columnNo == columns.Country.Number)
            {
                return 50;
            }
            else if (columnNo == columns.Category.Number)
            {
                return 100;
            }
            else if (columnNo == columns.Total.Number)
            {
                return 100;
            }
            else if (columnNo == columns.TotalTime.Number)
            {
                return 80;
            }
            else if (columnNo == columns.Handicap.Number)
            {
                return 80;
            }
            else if (columnNo == columns.HandicapTotal.Number)
            {
                return 100;
            }
            else if (columnNo == columns.Eligibility.Number)
            {
                return 100;
            }

            return 0;
        }

        /// <summary>
        /// Decides visibility only; Refresh stores the negated value as the column's hide flag.
        /// </summary>
        private bool ColumnApplies(CombinedEvent combinedEvent, CombinedEventClass classObj, Columns columns, int columnNo)
        {
            if (columns.Events.ContainsColumnNo(columnNo))
            {
                // Event columns need a selected class, so both columns of every pair are hidden
                // without one.
                if (classObj == null)
                    return false;

                RepeatingColumnPattern.Pointers pointers = columns.Events.GetPointersFromColumnNumber(columnNo);

                switch (pointers.PatternPtr)
                {
                    case 0:
                        return true;

                    case 1:
                        // The result column of each event is always shown, but its position column
                        // only when the class's ShowPosition is set.
                        return classObj.ShowPosition;
                }
            }
            else if (columns.CustomFields.ContainsColumnNo(columnNo))
            {
                return true;
            }
            else if (columnNo == columns.Position.Number)
            {
                // The overall position is hidden whenever the combined event has a non-competitive
                // sort order value.
                return !combinedEvent.NonCompetitiveEventSortOrder.HasValue;
            }
            else if (columnNo == columns.BibNumber.Number)
            {
                return combinedEvent.BibNumberApplies(true);
            }
            else if (columnNo == columns.Name.Number)
            {
                return true;
            }
            else if (columnNo == columns.Club.Number)
            {
                return combinedEvent.ClubType != null;
            }
            else if (columnNo == columns.Country.Number)
            {
                return combinedEvent.UseCountry;
            }
            else if (columnNo == columns.Category.Number)
            {
                return combinedEvent.CategoryType != null;
            }
            else if (columnNo == columns.Total.Number)
            {
                return true;
            }
            else if (columnNo == columns.TotalTime.Number)
            {
                // Total time, handicap and handicap total all require a selected class; handicap
                // and handicap total share the same applicability test.
                return classObj != null && classObj.TotalTimeColumnApplies;
            }
            else if (columnNo == columns.Handicap.Number)
            {
                return classObj != null && HandicapTypeHelper.HandicapResultsApply(classObj) != HandicapTypeHelper.HandicapResultType.None;
            }
            else if (columnNo == columns.HandicapTotal.Number)
            {
                return classObj != null && HandicapTypeHelper.HandicapResultsApply(classObj) != HandicapTypeHelper.HandicapResultType.None;
            }
            else if (columnNo == columns.Eligibility.Number)
            {
                // show if at least 1 eligibility category
                return combinedEvent.Eligibility.Length > 0;
            }

            return false;
        }

        /// <summary>
        /// Right-aligns both columns of every event pair and the four total and handicap columns;
        /// every other column is left-aligned.
        /// </summary>
        private bool ColumnRightAlign(Columns columns, int columnNo)
        {
            if (columns.Events.ContainsColumnNo(columnNo))
            {
                return true;
            }
            else if (columnNo == columns.Total.Number || columnNo == columns.TotalTime.Number ||
                     columnNo == columns.Handicap.Number || columnNo == columns.HandicapTotal.Number)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one cell for one result, using the same dispatch order as ColumnTitle so values
        /// line up under their headers.
        /// </summary>
        private GridCell ColumnValue(CombinedEventResult result, Columns columns, int columnNo)
        {
            if (columns.Events.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = columns.Events.GetPointersFromColumnNumber(columnNo);
                FontStyle? fontStyle = null;

                // A discarded event strikes through both its result and its position cell; for
                // example a discarded second event (RepeatPtr 1) strikes out the second pair only.
                if (result.Discarded(pointers.RepeatPtr))
                {
                    fontStyle = FontStyle.Strikeout;
                }

                switch (pointers.PatternPtr)
                {
                    case 0:
                        return new GridCell(result.EventResultDisplay(false, pointers.RepeatPtr), null, null, fontStyle, null);

                    case 1:
                        Position combinedEventPosition = result.EventPosition(pointers.RepeatPtr);

                        // The placing is shown in parentheses only when a position object exists
                        // and has a result; otherwise the cell is empty.
                        if (combinedEventPosition != null && combinedEventPosition.GotResult)
                            return new GridCell("(" + combinedEventPosition.PositionOrdinal + ")", null, null, fontStyle, null);
                        else
                            return GridCell.Empty;
                }
            }
            else if (columns.CustomFields.ContainsColumnNo(columnNo))
            {
                // Looks up the custom field through the result's own combined event with the same
                // repeat index used for the header.
                return new GridCell(result.Entry.GetManualValueAsString(result.CombinedEventClass.CombinedEvent.VisibleCustomFields[columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)]));
            }
            else if (columnNo == columns.Position.Number)
            {
                // The overall position cell is empty when the result carries no position.
                if (result.Position != null)
                    return new GridCell(result.Position.ToString());
                else
                    return GridCell.Empty;
            }
            else if (columnNo == columns.BibNumber.Number)
            {
                return Application.GridCellDisplayBibNumber(result.Entry.BibNumberForDisplay(true), null, null);
            }
            else if (columnNo == columns.Name.Number)
            {
                return new GridCell(result.Entry.NameForDisplay);
            }
            else if (columnNo == columns.Club.Number)
            {
                return new GridCell(result.Entry.Club);
            }
            else if (columnNo == columns.Country.Number)
            {
                return new GridCell(result.Entry.Country);
            }
            else if (columnNo == columns.Category.Number)
            {
                return new GridCell(result.Entry.Category);
            }
            else if (columnNo == columns.Total.Number)
            {
                return new GridCell(result.OverallResultDisplay(false, null));
            }
            else if (columnNo == columns.TotalTime.Number)
            {
                // Total time is formatted with the combined event's display elapsed-time format,
                // and left empty when there is no value.
                if (result.TotalTime().HasValue)
                    return new GridCell(result.CombinedEventClass.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, result.TotalTime()));
                else
                    return GridCell.Empty;
            }
            else if (columnNo == columns.Handicap.Number)
            {
                // The handicap cell shows the entry's raw handicap value, or nothing when the
                // entry has none.
                if (result.Entry.Handicap.HasValue)
                    return new GridCell(result.Entry.Handicap.Value.ToString());
                else
                    return GridCell.Empty;
            }
            else if (columnNo == columns.HandicapTotal.Number)
            {
                // The handicap total uses OverallResultDisplay with true, while the plain Total
                // column passes false, and is only filled when handicap results apply to the
                // result's class.
                if (HandicapTypeHelper.HandicapResultsApply(result.CombinedEventClass) != HandicapTypeHelper.HandicapResultType.None)
                    return new GridCell(result.OverallResultDisplay(true, null));
                else
                    return GridCell.Empty;
            }
            else if (columnNo == columns.Eligibility.Number)
            {
                // The entry's eligibility text is shown only when the combined event defines
                // eligibility categories.
                if (result.CombinedEventClass.CombinedEvent.Eligibility.Length > 0)
                    return new GridCell(result.Entry.EligibilityString);
                else
                    return GridCell.Empty;
            }

            // Any column number not matched above gets an empty cell.
            return GridCell.Empty;
        }

        #endregion
    }
}
