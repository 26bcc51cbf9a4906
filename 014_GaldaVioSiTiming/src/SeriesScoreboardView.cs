using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Scoreboard of the series standings; each panel has its own series class checklist and shows
    /// one result set per checked class, with a score column for each event of the series. Laid
    /// out as the inter-club scoreboard.
    /// </summary>
    public class SeriesScoreboardView : SiTimingScoreboard
    {
        private class Columns : ColumnsBase
        {
            public Columns(int numEvents)
                : base(false)
            {
                // The creation order here is the column order: position, name, club, country,
                // category, one column per event, then total. With 3 events that gives the events
                // columns 5 to 7, total column 8, and 9 columns in all.
                this.Position = new GaldaVio.Base.Column(this.columns);
                this.Name = new GaldaVio.Base.Column(this.columns);
                this.Club = new GaldaVio.Base.Column(this.columns);
                this.Country = new GaldaVio.Base.Column(this.columns);
                this.Category = new GaldaVio.Base.Column(this.columns);
                // Each repeat is one column wide, and there is one repeat for each event of the
                // series.
                this.Events = new RepeatingColumnPattern(this.columns, numEvents, 1);
                this.Total = new GaldaVio.Base.Column(this.columns);
            }

            public Column Position { get; private set; }
            public Column Name { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column Category { get; private set; }
            public RepeatingColumnPattern Events { get; private set; }
            public Column Total { get; private set; }
        }

        private SeriesResultCalculator calculator;
        /// <summary>
        /// Built only in OpenViewShowData, so every column lookup below assumes the view has been
        /// opened first.
        /// </summary>
        private Columns columns;
        private WinBase.Label classesLabelMultiplePanels;
        private LayoutPanel classesRow;
        private List<CheckBoxList<ISeriesResultCalculatorClass>> seriesClasses;

        public SeriesScoreboardView(SiTiming application, View parentView)
            : base(application, parentView, 1)
        {
        }

        protected override WinBase.Label[] CreateSelectionControls(ScoreboardControl scoreboardControl)
        {
            this.classesLabelMultiplePanels = new WinBase.Label(this);
            this.classesLabelMultiplePanels.Text = "Series Classes";

            // One checklist per panel is added to this row by ChangedPanelCount.
            this.classesRow = new LayoutPanel(this, true);
            WinBase.Label classesRowLabel = new WinBase.Label(this.classesRow);
            this.seriesClasses = new List<CheckBoxList<ISeriesResultCalculatorClass>>();
            // This label starts the classes row, and the per-panel checklists are added after it.
            return new WinBase.Label[] { classesRowLabel };
        }

        public override string GetName()
        {
            return "Series Scoreboard";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if (!this.DataTableCacheGet.Event.CanDoSeriesResults)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The calculator reflects the series configuration at open time; a configuration error
        /// stops the screen opening.
        /// </summary>
        protected override string CanOpenViewError()
        {
            string result = base.CanOpenViewError();

            // The calculator is rebuilt on every open, so series configuration changes take effect
            // the next time the screen opens.
            this.calculator = new SeriesResultCalculator(this.Application, this.DataTableCacheGet.Event);
            if (this.calculator.ConfigErrors.Length > 0)
            {
                result = this.calculator.ConfigErrorsMessage;
            }

            return result;
        }

        protected override void OpenViewShowData()
        {
            // The number of event columns comes from the calculator built in CanOpenViewError, so
            // that must run first.
            this.columns = new Columns(this.calculator.Events.Length);
            // Must come after the columns are built and before the base call, which shows data
            // using that column count.
            Redimension(this.columns.NumberColumns);
            base.OpenViewShowData();

            List<CheckBoxList<ISeriesResultCalculatorClass>.CheckBoxListData> data = new List<CheckBoxList<ISeriesResultCalculatorClass>.CheckBoxListData>();
            foreach (ISeriesResultCalculatorClass seriesClass in this.calculator.Classes)
            {
                data.Add(new CheckBoxList<ISeriesResultCalculatorClass>.CheckBoxListData(seriesClass.Name, seriesClass));
            }
            // Every panel's checklist, including hidden ones, is offered the same list of series
            // classes.
            foreach (CheckBoxList<ISeriesResultCalculatorClass> classes in this.seriesClasses)
            {
                classes.Data = data.ToArray();
            }
        }

        protected override void ChangedPanelCount()
        {
            for (int panelNo = 0; panelNo < this.PanelCount; panelNo++)
            {
                // A checklist is created only when the panel count exceeds the lists made so far.
                // Lists are hidden rather than removed, so a hidden panel keeps its list if the
                // count rises again.
                if (this.seriesClasses.Count == panelNo)
                {
                    CheckBoxList<ISeriesResultCalculatorClass> classes = new CheckBoxList<ISeriesResultCalculatorClass>(this.classesRow, CheckBoxListStyle.Vertical);
                    // Changing a panel's classes recomputes which columns are enabled.
                    classes.ChangeDelegate = this.AdjustDisabledColumns;
                    if (panelNo > 0)
                    {
                        // A panel made by a split starts with the first panel's classes.
                        classes.Data = this.seriesClasses[0].Data;
                    }
                    this.seriesClasses.Add(classes);
                }
                this.seriesClasses[panelNo].Visible = true;
            }
            for (int panelNo = this.PanelCount; panelNo < this.seriesClasses.Count; panelNo++)
            {
                this.seriesClasses[panelNo].Visible = false;
            }

            // With several panels, the separate label is shown above the row and the first list's
            // own label is cleared. With one panel, the first list carries the label itself.
            this.classesLabelMultiplePanels.Visible = this.PanelCount > 1;
            this.seriesClasses[0].Label = this.PanelCount > 1 ? string.Empty : this.classesLabelMultiplePanels.Text;
        }

        /// <summary>
        /// The selected classes on every panel, each once.
        /// </summary>
        private ISeriesResultCalculatorClass[] DistinctSelections
        {
            get
            {
                List<ISeriesResultCalculatorClass> distinct = new List<ISeriesResultCalculatorClass>();
                for (int panelNo = 0; panelNo < this.PanelCount; panelNo++)
                {
                    foreach (ISeriesResultCalculatorClass seriesClass in this.seriesClasses[panelNo].Value)
                    {
                        // A class checked on two panels is listed only once.
                        if (!distinct.Contains(seriesClass))
                        {
                            distinct.Add(seriesClass);
                        }
                    }
                }
                return distinct.ToArray();
            }
        }

        protected override string GetColumnNameForColumnSelector(int columnNo)
        {
            if (this.columns.Events.ContainsColumnNo(columnNo))
            {
                return this.calculator.EventName(this.columns.Events.GetRepeatPtrFromColumnNumber(columnNo), true);
            }
            if (columnNo == this.columns.Position.Number) return "Pos.";
            if (columnNo == this.columns.Name.Number) return "Name";
            if (columnNo == this.columns.Club.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.ClubType != null ? this.DataTableCacheGet.Event.CombinedEvent.ClubType.Label : "Club";
            }
            if (columnNo == this.columns.Country.Number) return "Country";
            if (columnNo == this.columns.Category.Number)
            {
                return this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null ? this.DataTableCacheGet.Event.CombinedEvent.CategoryType.Label : "Category";
            }
            if (columnNo == this.columns.Total.Number) return "Total";
            return string.Empty;
        }

        protected override int GetDefaultWidth(int columnNo)
        {
            if (this.columns.Events.ContainsColumnNo(columnNo)) return 7;
            if (columnNo == this.columns.Position.Number) return 5;
            if (columnNo == this.columns.Name.Number) return 19;
            if (columnNo == this.columns.Club.Number) return DefaultClubWidth(this.DataTableCacheGet.Event.CombinedEvent);
            if (columnNo == this.columns.Country.Number) return 4;
            if (columnNo == this.columns.Category.Number) return 6;
            if (columnNo == this.columns.Total.Number) return 8;
            // This width applies only to a column number that matches none of the columns built
            // above.
            return 100;
        }

        protected override bool GetRightAlign(int columnNo)
        {
            return this.columns.Events.ContainsColumnNo(columnNo) || columnNo == this.columns.Total.Number;
        }

        /// <summary>
        /// Club, country and category show only when some selected class has that information.
        /// </summary>
        protected override int[] EnabledColumns()
        {
            List<int> result = new List<int>();
            result.Add(this.columns.Position.Number);
            result.Add(this.columns.Name.Number);
            foreach (ISeriesResultCalculatorClass seriesClass in this.DistinctSelections)
            {
                // Each optional column is added at most once, however many selected classes carry
                // that information.
                if (this.calculator.ClubInfoAvailable(seriesClass) && !result.Contains(this.columns.Club.Number))
                {
                    result.Add(this.columns.Club.Number);
                }
                if (this.calculator.CountryInfoAvailable(seriesClass) && !result.Contains(this.columns.Country.Number))
                {
                    result.Add(this.columns.Country.Number);
                }
                if (this.calculator.CategoryInfoAvailable(seriesClass) && !result.Contains(this.columns.Category.Number))
                {
                    result.Add(this.columns.Category.Number);
                }
            }
            // Position, name, every event column and total are always enabled. Only club, country
            // and category depend on the selection.
            for (int eventPtr = 0; eventPtr < this.columns.Events.NumberRepeats; eventPtr++)
            {
                result.Add(this.columns.Events.GetColumn(eventPtr).Number);
            }
            result.Add(this.columns.Total.Number);
            return result.ToArray();
        }

        protected override ScoreboardResultsSetsTransfer RefreshResults(int? topN)
        {
            // Results are refreshed once, before any panel is built, so all panels show the same
            // calculation.
            this.calculator.RefreshResults();

            List<ScoreboardResultSet> resultSets = new List<ScoreboardResultSet>();
            List<string> panelSubtitles = new List<string>();
            for (int panelNo = 0; panelNo < this.PanelCount; panelNo++)
            {
                List<string> classNamesThisPanel = new List<string>();
                foreach (ISeriesResultCalculatorClass seriesClass in this.seriesClasses[panelNo].Value)
                {
                    List<string> titles = new List<string>();
                    // Titles cover every column, not only the enabled ones.
                    for (int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++)
                    {
                        titles.Add(this.GetColumnNameForColumnSelector(columnNo));
                    }
                    List<string[]> results = new List<string[]>();
                    foreach (SeriesResultCalculator.SeriesResult result in this.calculator.SeriesResults(seriesClass, topN))
                    {
                        List<string> row = new List<string>();
                        for (int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++)
                        {
                            row.Add(this.GetResultValue(result, columnNo));
                        }
                        results.Add(row.ToArray());
                    }
                    classNamesThisPanel.Add(seriesClass.Name);
                    resultSets.Add(new ScoreboardResultSet(panelNo, seriesClass.Name, titles.ToArray(), results.ToArray()));
                }
                // The subtitle lists the panel's classes only when there is more than one, for
                // example "M21, W21". A single class leaves it blank.
                panelSubtitles.Add(classNamesThisPanel.Count > 1 ? string.Join(", ", classNamesThisPanel.ToArray()) : string.Empty);
            }
            // This flag depends on the series having more than one class, whatever each panel
            // shows.
            return new ScoreboardResultsSetsTransfer(resultSets.ToArray(), this.calculator.Classes.Length > 1, panelSubtitles.ToArray(), false);
        }

        private string GetResultValue(SeriesResultCalculator.SeriesResult result, int columnNo)
        {
            if (this.columns.Events.ContainsColumnNo(columnNo))
            {
                int eventPtr = this.columns.Events.GetRepeatPtrFromColumnNumber(columnNo);
                // A result may hold fewer events than there are event columns. A missing or
                // unattended event shows blank instead of indexing past the end.
                if (eventPtr >= result.AllEvents.Length || !result.AllEvents[eventPtr].Attended)
                {
                    return string.Empty;
                }
                return result.AllEvents[eventPtr].SeriesScoreString;
            }
            // An entry without a position shows a blank cell.
            if (columnNo == this.columns.Position.Number) return result.Position == null ? string.Empty : result.Position.ToString();
            if (columnNo == this.columns.Name.Number) return result.Entry.NameForDisplay;
            if (columnNo == this.columns.Club.Number) return result.Entry.Club;
            if (columnNo == this.columns.Country.Number) return result.Entry.Country;
            if (columnNo == this.columns.Category.Number) return result.Entry.Category;
            if (columnNo == this.columns.Total.Number) return result.SeriesOverallScoreString;
            return string.Empty;
        }
    }
}
