/*
 * Prints inter-club trophy results taken from an InterClubCalculator. Only trophies whose names
 * are in the selected list are printed. Each one gets a team results group, which may be followed
 * by per-team breakdown groups and per-class breakdown groups listing individual competitors. The
 * team group uses a repeating pair of columns per class, holding the class score and its scorers.
 * The breakdown groups use a simpler standard format with no column titles, and they draw a line
 * between blocks of competitors. All groups read topN, NarrowPaper and eventObj from the owning
 * print job.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public class PrintInterClub : PrintResultsBase
    {
        private InterClubCalculator calculator;
        private bool clubBreakdown;
        private bool classBreakdown;
        /// <summary>
        /// The names of the trophies to print. A trophy is matched only if its name is exactly
        /// equal to one of these.
        /// </summary>
        private string[] trophyNames;

        public PrintInterClub(Application application, PrintJobParameters printJobParameters, Event eventObj, 
            bool printCompetitorNames, bool newPagePerCourse, int? topN, InterClubCalculator calculator,
            bool clubBreakdown, bool classBreakdown, string[] trophyNames)
            : base(application, printJobParameters, eventObj, false, printCompetitorNames, newPagePerCourse, topN)
        {
            this.calculator = calculator;
            this.clubBreakdown = clubBreakdown;
            this.classBreakdown = classBreakdown;
            this.trophyNames = trophyNames;
        }

        protected override string ResultsNameForTitles =>
            "Inter-Club Results";

        protected override Group[] Groups
        {
            get
            {
                List<Group> result = new List<Group>();

                // Groups follow the order of calculator.Results, not the order of trophyNames.
                // Trophies whose names were not selected produce no groups.
                foreach (InterClubCalculator.InterClubTrophyResult trophyResult in calculator.Results)
                {
                    if (Array.Exists(trophyNames, delegate (string trophyName) { return trophyResult.Name == trophyName; }))
                    {
                        result.Add(new InterClubResultGroup(this, trophyResult));
                        // The club breakdown makes one group per team, limited by topN. Each group
                        // gets that team's competitors as an array of arrays, and every non-empty
                        // inner array becomes a block of rows.
                        if (clubBreakdown)
                            foreach (InterClubCalculator.InterClubTrophyResult.InterClubTeam team in trophyResult.Results(topN))
                                result.Add(new InterClubBreakdownGroup(this, team.Name, trophyResult, true, team.CompetitorsForDisplay));
                        // For a class breakdown, the class results are wrapped in a one-element
                        // outer array so that the same breakdown group can print them. With only
                        // one block there is no separating line, because the first block's first
                        // row never has lineAbove set.
                        if (classBreakdown && trophyResult.ShouldShowClasses)
                            foreach (InterClubConfig.InterClubClass interClubClass in trophyResult.Classes)
                                result.Add(new InterClubBreakdownGroup(this, interClubClass.Name, trophyResult, false, new InterClubCalculator.InterClubTrophyResult.InterClubCompetitor[][] { trophyResult.GetClassResults(interClubClass) }));
                    }
                }

                return result.ToArray();
            }
        }

        private class InterClubResultGroup : ResultsBaseGroup<PrintInterClub>
        {
            private InterClubCalculator.InterClubTrophyResult trophyResult;

            /// <summary>
            /// Returns the largest number of scorers in any team. It uses Results(null), so all
            /// teams are counted whatever topN is, and the value becomes the last base constructor
            /// argument.
            /// </summary>
            private static int MaxScorers(InterClubCalculator.InterClubTrophyResult trophyResult)
            {
                int result = 0;
                foreach (InterClubCalculator.InterClubTrophyResult.InterClubTeam team in trophyResult.Results(null))
                    result = Math.Max(result, team.Scorers.Length);
                return result;
            }

            public InterClubResultGroup(PrintInterClub printJob, InterClubCalculator.InterClubTrophyResult trophyResult)
            : base(printJob, trophyResult.Name, null, MaxScorers(trophyResult))
            {
                this.trophyResult = trophyResult;
                NumberScorers = new Column(columns);
                // Two columns repeat for each trophy class: pattern slot 0 holds the class score
                // and slot 1 holds that class's scorers. For example, three classes give six
                // columns.
                Classes = new RepeatingColumnPattern(columns, trophyResult.Classes.Length, 2);
                LastLocation = new Column(columns);
                Score = new Column(columns);
                Time = new Column(columns);
                TimeOfDay = new Column(columns);
                CompetitorNames = new Column(columns);
            }

            private Column NumberScorers { get; set; }

            private RepeatingColumnPattern Classes { get; set; }

            private Column LastLocation { get; set; }

            private Column Score { get; set; }

            private Column Time { get; set; }

            private Column TimeOfDay { get; set; }

            protected override GroupRow[] Rows
            {
                get
                {
                    List<InterClubResultGroupRow> result = new List<InterClubResultGroupRow>();

                    foreach (var team in trophyResult.Results(PrintJob.topN))
                        result.Add(new InterClubResultGroupRow(this, team));

                    return result.ToArray();
                }
            }

            /// <summary>
            /// Class columns are hidden entirely when the trophy does not show classes, or when the
            /// paper is narrow. Otherwise the score slot is always shown, and the scorers slot only
            /// when scorers per class are shown.
            /// </summary>
            protected override bool ColumnApplies(int columnNo)
            {
                if (Classes.ContainsColumnNo(columnNo))
                {
                    if (!trophyResult.ShouldShowClasses || PrintJob.NarrowPaper)
                        return false;

                    switch (Classes.GetPointersFromColumnNumber(columnNo).PatternPtr)
                    {
                        case 0:
                            return true;
                        case 1:
                            return trophyResult.ShouldShowScorersPerClass;
                        default:
                            return false;
                    }
                }

                // A team row shows no Name or Country column; team names come in through the base
                // row's names list instead.
                if (columnNo == Position.Number)
                    return true;
                else if (columnNo == Name.Number)
                    return false;
                else if (columnNo == Country.Number)
                    return false;
                else if (columnNo == Category.Number)
                    return trophyResult.Calculator.ShowCategory;
                else if (columnNo == NumberScorers.Number)
                    return !String.IsNullOrEmpty(trophyResult.NumberScorersLabel);
                else if (columnNo == LastLocation.Number)
                    return trophyResult.ShouldShowLastLocation;
                else if (columnNo == Score.Number)
                    return true;
                else if (columnNo == Time.Number)
                    return trophyResult.ShouldShowTime;
                else if (columnNo == TimeOfDay.Number)
                    return trophyResult.ShouldShowTimeOfDay;
                else
                    return base.ColumnApplies(columnNo);
            }

            /// <summary>
            /// Each class score column is titled with its class name, found through the repeat
            /// pointer. Each scorers column is titled "Scorers".
            /// </summary>
            protected override string ColumnTitle(int columnNo)
            {
                if (Classes.ContainsColumnNo(columnNo))
                {
                    var pointers = Classes.GetPointersFromColumnNumber(columnNo);

                    if (pointers.PatternPtr == 0)
                        return trophyResult.Classes[pointers.RepeatPtr].Name;
                    else
                        return "Scorers";
                }
                else if (columnNo == NumberScorers.Number)
                    return trophyResult.NumberScorersLabel;
                else if (columnNo == LastLocation.Number)
                    return "Last Location";
                else if (columnNo == Score.Number)
                {
                    // When the trophy's score is itself a time, the Score column is titled "Time".
                    if (!trophyResult.ScoreIsTime)
                        return "Score";
                    else
                        return "Time";
                }
                else if (columnNo == Time.Number)
                    return "Time";
                else if (columnNo == TimeOfDay.Number)
                    return "Time of Day";
                else
                    return base.ColumnTitle(columnNo);
            }

            /// <summary>
            /// Class score columns are right-aligned like the other numeric columns, while class
            /// scorer columns are left-aligned.
            /// </summary>
            protected override Alignment ColumnAlign(int columnNo)
            {
                if (Classes.ContainsColumnNo(columnNo))
                {
                    if (Classes.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                        return Alignment.Right;
                    else
                        return Alignment.Left;
                }

                if (columnNo == Score.Number || columnNo == Time.Number || columnNo == TimeOfDay.Number)
                    return Alignment.Right;

                if (columnNo == NumberScorers.Number)
                    return Alignment.Center;

                return base.ColumnAlign(columnNo);
            }

            /// <summary>
            /// Hands the class pattern to the base through RepeatingColumnsKeepTogether, so it is
            /// treated as the group's repeating columns.
            /// </summary>
            protected override RepeatingColumnPattern RepeatingColumnsKeepTogether => Classes;

            /// <summary>
            /// These columns are handed to the base as OverallCols: last location, score, time and
            /// time of day.
            /// </summary>
            protected override int[] OverallCols =>
                new int[] { LastLocation.Number, Score.Number, Time.Number, TimeOfDay.Number };

            /// <summary>
            /// One team in a trophy's results table. Its display score and per-class scores are
            /// computed once, in the constructor.
            /// </summary>
            private class InterClubResultGroupRow : ResultsBaseGroupRow<InterClubResultGroup>
            {
                private InterClubCalculator.InterClubTrophyResult.InterClubTeam team;
                private InterClubCalculator.InterClubTrophyResult.InterClubScore scoreForDisplay;
                /// <summary>
                /// Indexed first by class and then by pattern slot. ColumnValue reads slot 0 or
                /// slot 1, so each inner array must have at least two entries.
                /// </summary>
                private string[][] classScoresTwoPart;

                public InterClubResultGroupRow(InterClubResultGroup group, InterClubCalculator.InterClubTrophyResult.InterClubTeam team)
                : base(group, team.Name, null, team.NamesForDisplay)
                {
                    this.team = team;
                    // The display score is fetched once here and shared by the last location,
                    // score, time and time-of-day columns.
                    this.scoreForDisplay = team.ScoreForDisplay(false);
                    this.classScoresTwoPart = new string[Group.trophyResult.Classes.Length][];
                    // Follows the order of Group.trophyResult.Classes, so the repeat pointer of a
                    // class column selects the matching entry.
                    for (int classPtr = 0; classPtr < this.classScoresTwoPart.Length; classPtr++)
                        this.classScoresTwoPart[classPtr] = team.GetScorePerClassForDisplayTwoPart(Group.trophyResult.Classes[classPtr], false);
                }

                public override string ColumnValue(int columnNo)
                {
                    // Class columns are checked first because their numbers come from the
                    // repeating pattern rather than from a single Column.
                    if (Group.Classes.ContainsColumnNo(columnNo))
                    {
                        RepeatingColumnPattern.Pointers pointers = Group.Classes.GetPointersFromColumnNumber(columnNo);
                        return this.classScoresTwoPart[pointers.RepeatPtr][pointers.PatternPtr];
                    }
                    if (columnNo == Group.Position.Number)
                        return FormatPosition(this.team.Position);
                    if (columnNo == Group.Category.Number)
                        return this.team.Category;
                    if (columnNo == Group.NumberScorers.Number)
                        return this.team.Scorers.Length.ToString();
                    if (columnNo == Group.LastLocation.Number)
                        return this.scoreForDisplay.LastLocationName;
                    if (columnNo == Group.Score.Number)
                        return this.scoreForDisplay.Result;
                    // A missing time or time of day prints as an empty string. Elapsed time is
                    // formatted by the combined event, but time of day is formatted by the event
                    // itself.
                    if (columnNo == Group.Time.Number)
                        if (this.scoreForDisplay.Time.HasValue)
                            return this.team.Trophy.Calculator.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, this.scoreForDisplay.Time);
                        else
                            return String.Empty;
                    if (columnNo == Group.TimeOfDay.Number)
                        if (this.scoreForDisplay.LastLocationTimeOfDay.HasValue)
                            return this.team.Trophy.Calculator.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, this.scoreForDisplay.LastLocationTimeOfDay, false);
                        else
                            return String.Empty;
                    return base.ColumnValue(columnNo);
                }

                protected override Position GetRepeatingColumnPosition(int repeatPtr)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Lists individual competitors under a team or class heading. It uses a standard-format
        /// base instead of the results base, so it has no position, bib or category columns.
        /// </summary>
        private class InterClubBreakdownGroup : StandardFormatPrintJob.StandardFormatGroup<PrintInterClub>
        {
            private InterClubCalculator.InterClubTrophyResult trophyResult;
            private bool isClubBreakdown;
            private InterClubCalculator.InterClubTrophyResult.InterClubCompetitor[][] competitors;

            public InterClubBreakdownGroup(PrintInterClub printJob, string title, InterClubCalculator.InterClubTrophyResult trophyResult,
                bool isClubBreakdown, InterClubCalculator.InterClubTrophyResult.InterClubCompetitor[][] competitors)
            : base(printJob, title)
            {
                this.trophyResult = trophyResult;
                this.isClubBreakdown = isClubBreakdown;
                this.competitors = competitors;
                Name = new Column(columns);
                ClassName = new Column(columns);
                Club = new Column(columns);
                LastLocation = new Column(columns);
                Score = new Column(columns);
                TimeOfDay = new Column(columns);
            }

            protected Column Name { get; private set; }

            protected Column ClassName { get; private set; }

            protected Column Club { get; private set; }

            protected Column LastLocation { get; private set; }

            protected Column Score { get; private set; }

            protected Column TimeOfDay { get; private set; }

            /// <summary>
            /// In a club breakdown all rows come from one team, so the class column is shown. In a
            /// class breakdown the club column is shown instead. Every other column always applies.
            /// </summary>
            protected override bool ColumnApplies(int columnNo)
            {
                if (columnNo == ClassName.Number)
                    return this.isClubBreakdown;
                else if (columnNo == Club.Number)
                    return !this.isClubBreakdown;
                else
                    return true;
            }

            protected override Alignment ColumnAlign(int columnNo)
            {
                if (columnNo == Score.Number || columnNo == TimeOfDay.Number)
                    return Alignment.Right;
                else
                    return Alignment.Left;
            }

            /// <summary>
            /// Every column title is empty, so the header row of these groups prints blank.
            /// </summary>
            protected override string ColumnTitle(int columnNo)
            {
                return String.Empty;
            }

            /// <summary>
            /// Empty inner arrays are skipped. The first row of every non-empty block after the
            /// first gets a line above it. For example, blocks [A, B], [] and [C] give rows A, B
            /// and C, with the line only above C.
            /// </summary>
            protected override GroupRow[] Rows
            {
                get
                {
                    List<InterClubBreakdownGroupRow> result = new List<InterClubBreakdownGroupRow>();

                    foreach (InterClubCalculator.InterClubTrophyResult.InterClubCompetitor[] competitors in this.competitors)
                    {
                        if (competitors.Length > 0)
                        {
                            bool lineAbove = result.Count > 0;
                            foreach (InterClubCalculator.InterClubTrophyResult.InterClubCompetitor competitor in competitors)
                            {
                                result.Add(new InterClubBreakdownGroupRow(this, competitor, lineAbove));
                                // Only the first row of a block can carry the separator.
                                lineAbove = false;
                            }
                        }
                    }

                    return result.ToArray();
                }
            }

            /// <summary>
            /// One competitor in a breakdown. lineAbove marks the first row of a block that follows
            /// an earlier block.
            /// </summary>
            private class InterClubBreakdownGroupRow : GroupRow<InterClubBreakdownGroup>
            {
                private InterClubCalculator.InterClubTrophyResult.InterClubCompetitor competitor;
                private bool lineAbove;
                private InterClubCalculator.InterClubTrophyResult.InterClubScore scoreForDisplay;

                public InterClubBreakdownGroupRow(InterClubBreakdownGroup group,
                    InterClubCalculator.InterClubTrophyResult.InterClubCompetitor competitor, bool lineAbove)
                : base(group)
                {
                    this.competitor = competitor;
                    this.lineAbove = lineAbove;
                    // The display score is fetched once and then used by the last location, score
                    // and time-of-day columns.
                    this.scoreForDisplay = competitor.ScoreForDisplay(false);
                }

                public override string ColumnValue(int columnNo)
                {
                    // Any column not handled here prints as an empty string, not the base value.
                    if (columnNo == Group.Name.Number)
                        return competitor.NameForDisplay;
                    else if (columnNo == Group.ClassName.Number)
                        return this.competitor.Class.Name;
                    else if (columnNo == Group.Club.Number)
                        return this.competitor.Club;
                    else if (columnNo == Group.LastLocation.Number)
                        return this.scoreForDisplay.LastLocationName;
                    else if (columnNo == Group.Score.Number)
                        return this.scoreForDisplay.Result;
                    else if (columnNo == Group.TimeOfDay.Number)
                        if (this.scoreForDisplay.LastLocationTimeOfDay.HasValue)
                            return Group.PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, this.scoreForDisplay.LastLocationTimeOfDay, false);
                        else
                            return String.Empty;
                    else
                        return String.Empty;
                }

                /// <summary>
                /// When lineAbove is set, every cell in the row returns Borders with only the first
                /// flag true. This draws one continuous line across the row.
                /// </summary>
                public override PrintJobBase.Borders ColumnBordersCell(int columnNo)
                {
                    if (lineAbove)
                        return new PrintJobBase.Borders(true, false, false, false);
                    else
                        return base.ColumnBordersCell(columnNo);
                }
            }
        }
    }
}
