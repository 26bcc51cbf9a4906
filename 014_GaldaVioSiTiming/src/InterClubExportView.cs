/*
 * Exports the event's inter-club trophy results to a CSV file. The view appears only when the
 * combined event has a club type and inter-club configuration text. CanOpenViewError builds the
 * calculator and refuses to open while its configuration has errors. WriteFile runs ExportFile in
 * the background, which refreshes the results and builds the CSV in memory. ExportFinished then
 * saves the shared csv field through the file control and reports completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class InterClubExportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        /// <summary>
        /// Created in CanOpenViewError. ExportFile uses it, so the view must have been opened
        /// before WriteFile can work.
        /// </summary>
        private InterClubCalculator calculator;

        private CsvControl filename;

        /// <summary>
        /// Filled by ExportFile on the background process and read afterwards by ExportFinished.
        /// </summary>
        private CSV csv;

        public InterClubExportView(SiTiming application, View parentView) : base(application, parentView, false) {}

        protected override void DelayedBuild()
        {
            filename = new CsvControl(this, false, null);
            filename.Label = "Filename";
            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
        }

        /// <summary>
        /// Seven fixed columns in order, then a repeating group of three per scorer: bib, name and
        /// result.
        /// </summary>
        private class Columns : ColumnsBase
        {
            public Columns(int numScorers) : base(false)
            {
                Trophy = new Column(columns);
                Position = new Column(columns);
                Club = new Column(columns);
                Category = new Column(columns);
                NumScorers = new Column(columns);
                LastLocation = new Column(columns);
                Result = new Column(columns);
                // With numScorers of 2, this adds six columns after Result, and scorer i's fields
                // are found with GetColumn(i, 0), (i, 1) and (i, 2).
                Scorers = new RepeatingColumnPattern(columns, numScorers, 3);
            }

            public Column Trophy { get; private set; }
            public Column Position { get; private set; }
            public Column Club { get; private set; }
            public Column Category { get; private set; }
            public Column NumScorers { get; private set; }
            public Column LastLocation { get; private set; }
            public Column Result { get; private set; }
            public RepeatingColumnPattern Scorers { get; private set; }
        }

        public override string GetName() { return "Export Inter-Club Results"; }

        protected override bool CanShowView()
        {
            bool can = base.CanShowView();

            Event event_ = this.DataTableCacheGet.Event;
            if (event_.CombinedEvent.ClubType == null || String.IsNullOrEmpty(event_.InterClubConfigRaw)) can = false;

            return can;
        }

        protected override String CanOpenViewError()
        {
            string result = base.CanOpenViewError();
            calculator = new InterClubCalculator(this.DataTableCacheGet.Event);
            // Any configuration error replaces the base message, so the view will not open until
            // the configuration is corrected.
            if (calculator.ConfigErrors.Length > 0) result = calculator.ConfigErrorsMessage;
            return result;
        }

        private void ExportFile()
        {
            // Results are recalculated on each export, so the file reflects the current data.
            this.calculator.RefreshResults();

            bool showLastLocation = false;
            Boolean allScoreIsTime = true;
            List<String> numberScorerLabels = new List<string>();

            int numScorers = 0;
            // The first pass decides which optional columns have content and finds the largest
            // team. For example, teams of 3 and 5 scorers give numScorers 5.
            foreach (InterClubCalculator.InterClubTrophyResult trophyResult in this.calculator.Results) {
                if (trophyResult.ShouldShowLastLocation) showLastLocation = true;
                if (!trophyResult.ScoreIsTime) allScoreIsTime = false;
                String numberScorerLabel = trophyResult.NumberScorersLabel;
                // Only distinct, non-empty labels are collected. Their count then picks the
                // NumScorers header: "Unused" for none, the label itself for one, "Scorers" for
                // several.
                if(!String.IsNullOrEmpty(numberScorerLabel) && !numberScorerLabels.Contains(numberScorerLabel))
                    numberScorerLabels.Add(numberScorerLabel);

                foreach (InterClubCalculator.InterClubTrophyResult.InterClubTeam team in trophyResult.Results()) {
                    numScorers = Math.Max(numScorers, team.Scorers.Length);
                }
            }

            Columns columns = new Columns(numScorers);
            csv = new CSV(columns.NumberColumns);

            string[] titles = columns.Titles;
            {
                titles[columns.Club.Number] = this.calculator.Event.CombinedEvent.ClubType.Label;
                // Columns with no data stay in the file but are titled "Unused", so every column
                // keeps its position.
                if (!calculator.ShowCategory) titles[columns.Category.Number] = "Unused";
                if (numberScorerLabels.Count == 0) titles[columns.NumScorers.Number] = "Unused";
                else if (numberScorerLabels.Count == 1) titles[columns.NumScorers.Number] = numberScorerLabels[0];
                else titles[columns.NumScorers.Number] = "Scorers";

                if (!showLastLocation) titles[columns.LastLocation.Number] = "Unused";

                // The header reads "Time" only when every trophy scores by time. Any trophy scored
                // otherwise makes it "Score" for the whole file.
                var timeOrScore = allScoreIsTime ? "Time" : "Score";
                titles[columns.Result.Number] = timeOrScore;

                for (var i = 0; i < numScorers; ++i) {
                    var iPlus1 = (i + 1).ToString();
                    // The bib column of each scorer is titled with the event's bib label only when
                    // bib numbers apply to the event.
                    titles[columns.Scorers.GetColumn(i, 0).Number] = this.calculator.Event.BibNumberApplies(true) ?
                        EntryEvent.BibNumberTypeLabel(this.calculator.Event, true) + iPlus1 : "Unused";
                    titles[columns.Scorers.GetColumn(i, 1).Number] = "Name" + iPlus1;
                    titles[columns.Scorers.GetColumn(i, 2).Number] = timeOrScore + iPlus1;
                }
                csv.AddLine(titles);

                foreach (InterClubCalculator.InterClubTrophyResult trophyResult in this.calculator.Results) {
                    // Only trophies with a scorers label fill the NumScorers cell of their rows.
                    var hasTeams = !String.IsNullOrEmpty(trophyResult.NumberScorersLabel);
                    foreach (InterClubCalculator.InterClubTrophyResult.InterClubTeam team in trophyResult.Results()) {
                        // Each row starts from a template sized to the CSV's column count. Cells
                        // not set below keep the template's contents.
                        var data = csv.CreateLineTemplate();
                        data[columns.Trophy.Number] = trophyResult.Name;
                        // Position is left blank when the team has no position or no result yet.
                        if (team.Position != null && team.Position.GotResult) {
                            data[columns.Position.Number] = team.Position.PositionOrdinal.ToString();
                        }
                        data[columns.Club.Number] = team.Name;
                        if (calculator.ShowCategory)
                        {
                            data[columns.Category.Number] = team.Category;
                        }
                        if (hasTeams) {
                            data[columns.NumScorers.Number] = team.Scorers.Length.ToString();
                        }
                        InterClubCalculator.InterClubTrophyResult.InterClubScore scoreDisplay = team.ScoreForDisplay(true);
                        data[columns.LastLocation.Number] = scoreDisplay.LastLocationName;
                        data[columns.Result.Number] = scoreDisplay.Result;
                        // A team with fewer scorers than the largest team leaves its trailing
                        // scorer columns as the template gave them.
                        for (var i = 0; i < team.Scorers.Length; ++i) {
                            data[columns.Scorers.GetColumn(i, 0).Number] = team.Scorers[i].BibNumberForDisplay(true).Number;
                            data[columns.Scorers.GetColumn(i, 1).Number] = team.Scorers[i].NameForDisplay;
                            data[columns.Scorers.GetColumn(i, 2).Number] = team.Scorers[i].ScoreForDisplay(true).Result;
                        }
                        csv.AddLine(data);
                    }
                }
            }
        }

        public void WriteFile()
        {
            if (ValidateView())
            {
                // ExportFile runs off the UI path. ExportFinished runs when it completes, and
                // exceptions from the export go to LogException.
                Application.BackgroundProcess("Exporting", ExportFile, ExportFinished, Application.LogException);
            }
        }

        private void ExportFinished()
        {
            try {
                // Save errors are logged instead of thrown, and the completion message appears
                // only after a successful save.
                filename.Save(csv);
                this.Application.ShowMessage("Export complete.");
            }
            catch (Exception exception) {
                this.Application.LogException(exception);
            }
        }
    }
}
