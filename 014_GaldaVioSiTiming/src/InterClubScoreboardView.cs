/*
 * Shows inter-club trophy standings as a scoreboard, with one result set for each selected trophy
 * on each panel. CanOpenViewError builds the InterClubCalculator. OpenViewShowData then uses it to
 * size the column layout and fill the trophy lists, so the base class must call these two in that
 * order. Each panel has its own checkbox list of trophies. EnabledColumns turns the union of those
 * selections into the visible columns, and RefreshResults recalculates and renders every ticked
 * trophy into header and row strings through GetTitleInternal and GetResultValue.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class InterClubScoreboardView : SiTimingScoreboard
    {
        /// <summary>
        /// Column layout made of eight fixed columns and a block of two columns per class. Pattern
        /// slot 0 holds the per-class score part and slot 1 holds the scorers part.
        /// </summary>
        private class Columns : ColumnsBase
        {

            public Columns(int numClasses)
                : base(false)
            {
                this.Position = new GaldaVio.Base.Column(this.columns);
                this.Club = new GaldaVio.Base.Column(this.columns);
                this.Category = new GaldaVio.Base.Column(this.columns);
                this.NumberScorers = new GaldaVio.Base.Column(this.columns);
                this.LastLocation = new GaldaVio.Base.Column(this.columns);
                this.Score = new GaldaVio.Base.Column(this.columns);
                this.Time = new GaldaVio.Base.Column(this.columns);
                this.TimeOfDay = new GaldaVio.Base.Column(this.columns);

                // numClasses sets how many two-column repeats the class block holds.
                this.Classes = new RepeatingColumnPattern(this.columns, numClasses, 2);
            }

            public Column Position { get; private set; }
            public Column Club { get; private set; }
            public Column Category { get; private set; }
            public Column NumberScorers { get; private set; }
            public Column LastLocation { get; private set; }
            public Column Score { get; private set; }
            public Column Time { get; private set; }
            public Column TimeOfDay { get; private set; }
            public RepeatingColumnPattern Classes { get; private set; }
        }


        /// <summary>
        /// Built afresh in CanOpenViewError each time the view opens; every method that reads
        /// trophies or results goes through it.
        /// </summary>
        private InterClubCalculator calculator;
        private Columns columns;  // initialized at start of OpenViewShowData
        /// <summary>
        /// Stand-alone "Trophies" label, shown only when there is more than one panel. With a
        /// single panel, its text moves onto the first checkbox list instead.
        /// </summary>
        private WinBase.Label trophiesLabelMultiplePanels;
        /// <summary>
        /// Container that parents every panel's trophy checkbox list.
        /// </summary>
        private LayoutPanel trophiesRow;
        /// <summary>
        /// One checkbox list per panel, indexed by panel number. Lists are created as the panel
        /// count grows and are hidden, not removed, when it shrinks.
        /// </summary>
        private List<CheckBoxList<InterClubCalculator.InterClubTrophyResult>> trophies;

        public InterClubScoreboardView(SiTiming application, View parentView)
            : base(application, parentView, 1)
        {
            // Nothing else to do
        }

        /// <summary>
        /// Creates the trophy label and the row container; the checkbox lists themselves are added
        /// later by ChangedPanelCount. The returned row label sits inside the trophy row and gets
        /// no text here.
        /// </summary>
        protected override WinBase.Label[] CreateSelectionControls(ScoreboardControl scoreboardControl)
        {
            this.trophiesLabelMultiplePanels = new WinBase.Label(this);
            this.trophiesLabelMultiplePanels.Text = "Trophies";

            this.trophiesRow = new LayoutPanel(this, true);
            WinBase.Label trophyRowLabel = new WinBase.Label(this.trophiesRow);
            this.trophies = new List<CheckBoxList<InterClubCalculator.InterClubTrophyResult>>();
            return new WinBase.Label[] { trophyRowLabel };
        }

        /// <summary>
        /// The view is offered only if the base class allows it and the event has both a club type
        /// and a non-empty inter-club configuration.
        /// </summary>
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();

            SiTimingBase.Event eventById = this.DataTableCacheGet.Event;
            if (eventById.CombinedEvent.ClubType == null || string.IsNullOrEmpty(eventById.InterClubConfigRaw))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Creating the calculator here is a side effect the rest of the view relies on.
        /// Configuration errors replace whatever message the base returned, even a non-empty one.
        /// </summary>
        protected override string CanOpenViewError()
        {
            string result = base.CanOpenViewError();

            this.calculator = new InterClubCalculator(this.DataTableCacheGet.Event);
            if (this.calculator.ConfigErrors.Length > 0)
            {
                result = this.calculator.ConfigErrorsMessage;
            }

            return result;
        }

        /// <summary>
        /// Sizes the class block by the largest class count among all trophies, not just the
        /// selected ones, so any later selection fits. Example: trophies with 2, 4 and 3 classes
        /// give 4 repeats, or 8 class columns. Redimension runs before the base shows data so the
        /// grid already has the new column count.
        /// </summary>
        protected override void OpenViewShowData()
        {
            int maxClasses = 0;
            foreach (InterClubCalculator.InterClubTrophyResult trophy in calculator.Results)
            {
                maxClasses = Math.Max(maxClasses, trophy.Classes.Length);
            }
            this.columns = new Columns(maxClasses);
            Redimension(this.columns.NumberColumns);
            base.OpenViewShowData();

            // Fills every existing panel list, hidden ones included, with the calculator's current
            // trophies.
            this.RefreshTrophies();
        }

        private void RefreshTrophies()
        {
            foreach (CheckBoxList<InterClubCalculator.InterClubTrophyResult> trophy in trophies)
            {
                trophy.SetDataDirect(this.calculator.Results);
            }
        }

        /// <summary>
        /// Reruns the base class's column adjustment on any change to a panel's trophy selection,
        /// since EnabledColumns depends on which trophies are ticked.
        /// </summary>
        private void ChangeTrophies()
        {
            this.AdjustDisabledColumns();
        }

        // Return the selected trophies on this page, ignoring duplicates.
        private InterClubCalculator.InterClubTrophyResult[] DistinctSelections
        {
            get
            {
                // Order follows first appearance, scanning panels from 0 upward; Contains relies
                // on the trophy type's equality.
                List<GaldaVio.SiTimingBase.InterClubCalculator.InterClubTrophyResult> distinctTrophies = new List<GaldaVio.SiTimingBase.InterClubCalculator.InterClubTrophyResult>();
                for (int panelNo = 0; panelNo < this.PanelCount; panelNo++)
                {
                    // The same trophy may be selected on more than one panel.
                    foreach (SiTimingBase.InterClubCalculator.InterClubTrophyResult trophy in this.trophies[panelNo].Value)
                    {
                        if (!distinctTrophies.Contains(trophy))
                        {
                            distinctTrophies.Add(trophy);
                        }
                    }
                }
                return distinctTrophies.ToArray();
            }
        }

        // Return true if every panel is filled with every trophy on it
        private bool AllSelectedOnEveryPanel
        {
            get
            {
                for (int panelNo = 0; panelNo < this.PanelCount; panelNo++)
                {
                    // A panel counts as full only when its ticked values equal its item count, so
                    // a panel with no items also counts as full. With zero panels the result is
                    // true.
                    if (this.trophies[panelNo].Value.Length != this.trophies[panelNo].Count)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Brings the set of checkbox lists up to PanelCount by creating any missing ones, then
        /// hides those beyond it.
        /// </summary>
        protected override void ChangedPanelCount()
        {
            for (int panelNo = 0; panelNo < this.PanelCount; panelNo++)
            {
                // Lists are appended in panel order, so the count equals panelNo exactly when this
                // panel has no list yet.
                if (this.trophies.Count == panelNo)
                {
                    // We are creating a new panel
                    CheckBoxList<InterClubCalculator.InterClubTrophyResult> trophy = new CheckBoxList<InterClubCalculator.InterClubTrophyResult>(this.trophiesRow, CheckBoxListStyle.Vertical);
                    trophy.ChangeDelegate = this.ChangeTrophies;
                    if (panelNo > 0)
                    {
                        // On creating a new panel by split, use the same data as the first panel.
                        trophy.Data = this.trophies[0].Data;
                    }
                    this.trophies.Add(trophy);
                }
                // Re-shows a list hidden by an earlier reduction; nothing here clears its previous
                // ticks.
                this.trophies[panelNo].Visible = true;
            }
            // There may also be some more panels that were created earlier, but need to be hidden because the panel count was reduced
            for (int panelNo = this.PanelCount; panelNo < this.trophies.Count; panelNo++)
            {
                this.trophies[panelNo].Visible = false;
            }

            this.trophiesLabelMultiplePanels.Visible = this.PanelCount > 1;
            // With several panels the separate label shows and the first list's label is cleared;
            // with one panel, the list carries the text itself. Assumes at least one panel exists,
            // since trophies[0] is read unconditionally.
            this.trophies[0].Label = this.PanelCount > 1 ? string.Empty : this.trophiesLabelMultiplePanels.Text;
        }

        /// <summary>
        /// Column selector titles use the generic form, which does not depend on any trophy.
        /// </summary>
        protected override string GetColumnNameForColumnSelector(int columnNo)
        {
            return this.GetTitleInternal(columnNo, null);
        }

        // if trophy is null, returns the title for a dropdown selector for that column.
        private string GetTitleInternal(int columnNo, InterClubCalculator.InterClubTrophyResult trophy = null)
        {
            // Without a trophy, class columns read "Class N" or "Scorers". With a trophy, repeats
            // past its class count are blank.
            if (this.columns.Classes.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers ptrs = this.columns.Classes.GetPointersFromColumnNumber(columnNo);
                if (trophy == null)
                {
                    if (ptrs.PatternPtr == 0)
                    {
                        // RepeatPtr is zero-based, so the first class block reads "Class 1".
                        return "Class " + (ptrs.RepeatPtr + 1).ToString();
                    }
                    else
                    {
                        return "Scorers";
                    }
                }
                else
                {
                    // A trophy with fewer classes than the widest leaves the extra repeats blank.
                    // For example, a 2-class trophy in a 4-repeat layout blanks repeats 2 and 3.
                    if (ptrs.RepeatPtr >= trophy.Classes.Length)
                    {
                        return string.Empty;
                    }
                    if (ptrs.PatternPtr == 0)
                    {
                        return trophy.Classes[ptrs.RepeatPtr].Name;
                    }
                    else
                    {
                        // When the class's score column is not on the scoreboard, the scorers
                        // column carries the class name so the class stays labelled.
                        if (this.ColumnOnScoreboard(this.columns.Classes.GetColumn(ptrs.RepeatPtr, 0).Number))
                        {
                            return "Scorers";
                        }
                        else
                        {
                            return trophy.Classes[ptrs.RepeatPtr].Name;
                        }
                    }
                }
            }
            else if (columnNo == this.columns.Position.Number)
            {
                return "Pos.";
            }
            else if (columnNo == this.columns.Club.Number)
            {
                // The club header uses the event's club type label, or is empty if there is none.
                if (this.DataTableCacheGet.Event.CombinedEvent.ClubType != null)
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (columnNo == this.columns.Category.Number)
            {
                if (this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null)
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.CategoryType.Label;
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (columnNo == this.columns.NumberScorers.Number)
            {
                if (trophy == null)
                {
                    return "Scorers";
                }
                // Each trophy supplies its own label for the total scorers column.
                return trophy.NumberScorersLabel;
            }
            else if (columnNo == this.columns.LastLocation.Number)
            {
                return "Last Location";
            }
            else if (columnNo == this.columns.Score.Number)
            {
                // The score column is titled "Time" only for a given trophy whose score is a time;
                // the generic title is always "Score".
                if (trophy == null || !trophy.ScoreIsTime)
                {
                    return "Score";
                }
                return "Time";
            }
            else if (columnNo == this.columns.Time.Number)
            {
                return "Time";
            }
            else if (columnNo == this.columns.TimeOfDay.Number)
            {
                return "Time of Day";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Widths are in the base class's units; any unrecognised column falls back to 100.
        /// </summary>
        protected override int GetDefaultWidth(int columnNo)
        {
            if (this.columns.Classes.ContainsColumnNo(columnNo))
            {
                if (this.columns.Classes.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                {
                    return 9;  // time element
                }
                else
                {
                    return 6;  // number of scorers per class
                }
            }
            else if (columnNo == this.columns.Position.Number)
            {
                return 5;
            }
            else if (columnNo == this.columns.Club.Number)
            {
                return DefaultClubWidth(this.DataTableCacheGet.Event.CombinedEvent);
            }
            else if (columnNo == this.columns.Category.Number)
            {
                return 6;
            }
            else if (columnNo == this.columns.NumberScorers.Number)
            {
                return 6;
            }
            else if (columnNo == this.columns.LastLocation.Number)
            {
                return 12;
            }
            else if (columnNo == this.columns.Score.Number)
            {
                return 9;
            }
            else if (columnNo == this.columns.Time.Number)
            {
                return 10;
            }
            else if (columnNo == this.columns.TimeOfDay.Number)
            {
                return 10;
            }
            else
            {
                return 100;
            }
        }

        /// <summary>
        /// Numeric columns are right-aligned; text columns and the per-class scorers column are
        /// left-aligned.
        /// </summary>
        protected override bool GetRightAlign(int columnNo)
        {
            if (this.columns.Classes.ContainsColumnNo(columnNo))
            {
                if (this.columns.Classes.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                {
                    // (Time)
                    return true;
                }
                else
                {
                    // number of scorers per class
                    return false;
                }
            }
            else if (columnNo == this.columns.NumberScorers.Number ||
                columnNo == this.columns.Score.Number ||
                columnNo == this.columns.Time.Number ||
                columnNo == this.columns.TimeOfDay.Number)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Position, Club and Score are always enabled. Category depends on the calculator, and
        /// every other column on the union of selected trophies across panels.
        /// </summary>
        protected override int[] EnabledColumns()
        {
            List<int> result = new List<int>();
            result.Add(this.columns.Position.Number);
            result.Add(this.columns.Club.Number);
            result.Add(this.columns.Score.Number);
            if (this.calculator.ShowCategory)
            {
                result.Add(this.columns.Category.Number);
            }
            int maxClasses = 0;
            bool anyScorersPerClass = false;
            foreach (SiTimingBase.InterClubCalculator.InterClubTrophyResult trophy in this.DistinctSelections)
            {
                // The Contains checks keep each optional column from being added twice when
                // several trophies ask for it.
                if (!string.IsNullOrEmpty(trophy.NumberScorersLabel) && !result.Contains(this.columns.NumberScorers.Number))
                {
                    result.Add(this.columns.NumberScorers.Number);
                }
                if (trophy.ShouldShowLastLocation && !result.Contains(this.columns.LastLocation.Number))
                {
                    result.Add(this.columns.LastLocation.Number);
                }
                if (trophy.ShouldShowTime && !result.Contains(this.columns.Time.Number))
                {
                    result.Add(this.columns.Time.Number);
                }
                if (trophy.ShouldShowTimeOfDay && !result.Contains(this.columns.TimeOfDay.Number))
                {
                    result.Add(this.columns.TimeOfDay.Number);
                }
                // Only trophies that show classes widen the block. Example: selected trophies with
                // 3 classes (shown) and 5 classes (not shown) give maxClasses 3.
                if (trophy.ShouldShowClasses)
                {
                    maxClasses = Math.Max(maxClasses, trophy.Classes.Length);
                }
                if (trophy.ShouldShowScorersPerClass)
                {
                    anyScorersPerClass = true;
                }
            }
            // Each class adds its score column, plus its scorers column if any selected trophy
            // shows scorers per class. In the example above, with scorers shown, this adds 6
            // columns.
            for (int classNo = 0; classNo < maxClasses; classNo++)
            {
                result.Add(this.columns.Classes.GetColumn(classNo, 0).Number);
                if (anyScorersPerClass)
                {
                    result.Add(this.columns.Classes.GetColumn(classNo, 1).Number);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Recalculates, then emits one result set per ticked trophy per panel, in panel order.
        /// Each set has per-trophy header titles and one string row per team, with topN passed
        /// through to the trophy's Results.
        /// </summary>
        protected override ScoreboardResultsSetsTransfer RefreshResults(int? topN)
        {
            this.calculator.RefreshResults();

            // Trophy names must be unique, since Dictionary.Add throws on a repeated key.
            Dictionary<string, InterClubCalculator.InterClubTrophyResult> trophyByName = new Dictionary<string, InterClubCalculator.InterClubTrophyResult>();
            foreach (InterClubCalculator.InterClubTrophyResult trophy in this.calculator.Results)
            {
                trophyByName.Add(trophy.Name, trophy);
            }

            List<ScoreboardResultSet> resultSets = new List<ScoreboardResultSet>();

            List<string> includedTrophyNames = new List<string>();

            for (int i = 0; i < this.PanelCount; i++)
            {
                List<string> trophyNamesThisPanel = new List<string>();
                foreach (InterClubCalculator.InterClubTrophyResult trophy in this.trophies[i].Value)
                {
                    List<string> fields = new List<string>();
                    for (int j = 0; j < this.columns.NumberColumns; j++)
                    {
                        // Ticked trophies are matched by name to the just-refreshed Results, so
                        // headers and rows use those objects rather than the list items.
                        fields.Add(this.GetTitleInternal(j, trophyByName[trophy.Name]));
                    }
                    trophyNamesThisPanel.Add(trophy.Name);
                    List<string[]> results = new List<string[]>();
                    foreach (InterClubCalculator.InterClubTrophyResult.InterClubTeam team in trophyByName[trophy.Name].Results(topN))
                    {
                        InterClubCalculator.InterClubTrophyResult.InterClubScore scoreForDisplay = team.ScoreForDisplay(false);
                        List<string> columns = new List<string>();
                        for (int j = 0; j < this.columns.NumberColumns; j++)
                        {
                            columns.Add(this.GetResultValue(team, scoreForDisplay, j));
                        }
                        results.Add(columns.ToArray());
                    }
                    resultSets.Add(new ScoreboardResultSet(i, trophy.Name, fields.ToArray(), results.ToArray()));
                }
                // A panel's caption lists its trophy names only when it shows more than one trophy
                // and some panel lacks a tick. Otherwise it gets an empty string, which keeps one
                // entry per panel.
                if (trophyNamesThisPanel.Count > 1 && !this.AllSelectedOnEveryPanel)
                {
                    includedTrophyNames.Add(String.Join(", ", trophyNamesThisPanel.ToArray()));
                }
                else
                {
                    includedTrophyNames.Add(String.Empty);
                }
            }
            // The second argument is true when the first panel's list offers more than one trophy.
            return new ScoreboardResultsSetsTransfer(resultSets.ToArray(), this.trophies[0].Count > 1, includedTrophyNames.ToArray(), false);
        }

        /// <summary>
        /// Maps a column to a team's display text. Class columns pick part PatternPtr of the
        /// two-part per-class score, and any unrecognised column is empty.
        /// </summary>
        private string GetResultValue(SiTimingBase.InterClubCalculator.InterClubTrophyResult.InterClubTeam team, SiTimingBase.InterClubCalculator.InterClubTrophyResult.InterClubScore scoreForDisplay, int columnNo)
        {
            if (this.columns.Classes.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers ptrs = this.columns.Classes.GetPointersFromColumnNumber(columnNo);
                // The team's own trophy may have fewer classes than the layout; those repeats stay
                // blank.
                if (ptrs.RepeatPtr >= team.Trophy.Classes.Length)
                {
                    return string.Empty;
                }
                return team.GetScorePerClassForDisplayTwoPart(team.Trophy.Classes[ptrs.RepeatPtr], false)[ptrs.PatternPtr];
            }
            else if (columnNo == this.columns.Position.Number)
            {
                return ((object)team.Position).ToString();
            }
            else if (columnNo == this.columns.Club.Number)
            {
                return team.Name;
            }
            else if (columnNo == this.columns.Category.Number)
            {
                return team.Category;
            }
            else if (columnNo == this.columns.NumberScorers.Number)
            {
                return team.Scorers.Length.ToString();
            }
            else if (columnNo == this.columns.LastLocation.Number)
            {
                return scoreForDisplay.LastLocationName;
            }
            else if (columnNo == this.columns.Score.Number)
            {
                return scoreForDisplay.Result;
            }
            else if (columnNo == this.columns.Time.Number)
            {
                // Time and Time of Day stay blank for trophies that do not show them, because
                // another selected trophy can enable those columns.
                if (!team.Trophy.ShouldShowTime)
                {
                    return string.Empty;
                }
                if (scoreForDisplay.Time == null)
                {
                    return string.Empty;
                }
                return team.Trophy.Calculator.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, scoreForDisplay.Time);
            }
            else if (columnNo == this.columns.TimeOfDay.Number)
            {
                if (!team.Trophy.ShouldShowTimeOfDay)
                {
                    return string.Empty;
                }
                if (scoreForDisplay.LastLocationTimeOfDay == null)
                {
                    return string.Empty;
                }
                return team.Trophy.Calculator.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, scoreForDisplay.LastLocationTimeOfDay, false);
            }
            else
            {
                return string.Empty;
            }
        }

        override public string GetName()
        {
            return "Inter-Club Scoreboard";
        }
    }
}
