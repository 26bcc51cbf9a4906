/*
 * Builds the inter-club results page for an event. It runs the inter-club calculator, keeps the
 * trophies named in the export config in config order, and writes one table per trophy with one
 * row per team. Two optional sub-pages can hang off each trophy: a class breakdown page gets one
 * table per class, whose URL becomes the link on that class's column header, and a team breakdown
 * page gets one entry per team, linked from the team's name. Which columns exist is decided once
 * per trophy from the trophy's flags. The row loop repeats the same checks, so cells only go into
 * columns that were defined.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace GaldaVio.SiTimingBase
{
    public partial class HTMLExport
    {
        private partial class HTMLFileInterClubResults : HTMLFileEvent
        {
            /// <summary>
            /// A club search box is offered only when some kept trophy has strictly more teams than
            /// this: 31 teams gets search, 30 does not.
            /// </summary>
            private const int MinNumTeamsForSearch = 30;
            /// <summary>
            /// Detail groups for the class columns. A trophy uses the stages group instead when
            /// every one of its classes is a stage, and the choice is made separately for each
            /// trophy below.
            /// </summary>
            private readonly HTMLFile.DetailsSetInfo DetailsSetClasses;
            private readonly HTMLFile.DetailsSetInfo DetailsSetStages;

            public HTMLFileInterClubResults(HTMLExport coordinator, Event eventObj, string filenameNoPath, HTMLExportConfig.HTMLExportLinkTo backToPage, HTMLExportConfig.HTMLExportEventInterClub exportInterClub) : base(coordinator, eventObj, filenameNoPath, false, backToPage, HtmlPageTitleCreator.Create(eventObj.CombinedEvent.ClubType.Label + " Results", eventObj), CreateMetaTags(eventObj))
            {
                // Both groups are created before the config check, so the fields are set even when
                // the constructor returns early.
                DetailsSetClasses = new HTMLFile.DetailsSetInfo(this, "Classes");
                DetailsSetStages = new HTMLFile.DetailsSetInfo(this, "Stages");

                // some config error stuff
                InterClubCalculator calc = new InterClubCalculator(eventObj);
                // On any config error, each message is logged and the constructor stops before
                // results are calculated, so no trophy tables are added to this page.
                if (calc.ConfigErrors.Length > 0)
                {
                    foreach (string message in calc.ConfigErrors)
                    {
                        coordinator.logMessage(message);
                    }
                    return; // SKIP!
                }

                // Results are refreshed only once the config is known to be valid, and the trophy
                // filter below then reads calc.Results.
                calc.RefreshResults();

                // ****
                // *** filter and order required trophies
                // ****
                List<InterClubCalculator.InterClubTrophyResult> trophieResults = new List<InterClubCalculator.InterClubTrophyResult>();
                // Trophies follow the order of the config list, not of calc.Results. Each config
                // name takes the first result with the same name, names with no matching result
                // are dropped, and a name listed twice adds that result twice. A null list leaves
                // no trophies, so no tables are written.
                if (exportInterClub.InterClubTrophies != null)
                {
                    foreach (HTMLExportConfig.HTMLExportNamedItem trophyName in exportInterClub.InterClubTrophies)
                    {
                        foreach (InterClubCalculator.InterClubTrophyResult trophyResult in calc.Results)
                        {
                            if (trophyResult.Name == trophyName.Name)
                            {
                                trophieResults.Add(trophyResult);
                                break;
                            }
                        }
                    }
                }

                // ****
                // *** Search?
                // ****

                int maxTeams = 0;
                // maxTeams is the largest team count over the kept trophies only, and the
                // resulting single search setting is then used for every trophy's club column.
                foreach (InterClubCalculator.InterClubTrophyResult trophy in trophieResults)
                {
                    maxTeams = Math.Max(maxTeams, trophy.Results().Length);
                }
                HTMLFile.SearchType? search = null;
                if (maxTeams > MinNumTeamsForSearch)
                {
                    search = HTMLFile.SearchType.Club;
                }

                // One link back to this page, shared by every breakdown page created below.
                HTMLExportConfig.HTMLExportLinkTo backAndForthLink = CreateLink(eventObj.CombinedEvent.ClubType.Label + " Results", filenameNoPath);

                foreach (InterClubCalculator.InterClubTrophyResult trophyResult in trophieResults)
                {
                    // The repeating class columns are sized by the class count only when classes
                    // are shown; otherwise a count of zero is passed.
                    HTMLFileInterClubResultsColumns columns = new HTMLFileInterClubResultsColumns(trophyResult.ShouldShowClasses ? trophyResult.Classes.Length : 0);
                    // Entries for optional columns stay null when their flag is off. The row loop
                    // tests the same flags, so it never fills a column that has no entry.
                    HTMLFile.ColumnInformation[] columnInfo = new HTMLFile.ColumnInformation[columns.NumberColumns];
                    // Position is the only column given sort info on this page.
                    columnInfo[columns.Position.Number] = new HTMLFile.ColumnInformation(Alignment.Left, new HTMLFile.TitleInfo("Pos"), sortInfo: new HTMLFile.SortInfo[] { new HTMLFile.SortInfo("Position") });
                    columnInfo[columns.Club.Number] = new HTMLFile.ColumnInformation(Alignment.Left, new HTMLFile.TitleInfo(eventObj.CombinedEvent.ClubType.Label), searchType: search);
                    if (calc.ShowCategory)
                    {
                        columnInfo[columns.Category.Number] = new HTMLFile.ColumnInformation(Alignment.Center, new HTMLFile.TitleInfo(calc.Event.CombinedEvent.CategoryType.Label), DetailsSetGeneral);
                    }
                    if (!String.IsNullOrEmpty(trophyResult.NumberScorersLabel))
                    {
                        columnInfo[columns.NumberScorers.Number] = new HTMLFile.ColumnInformation(Alignment.Center, new HTMLFile.TitleInfo(trophyResult.NumberScorersLabel), DetailsSetGeneral);
                    }
                    if (trophyResult.ShouldShowLastLocation)
                    {
                        columnInfo[columns.LastLocation.Number] = new HTMLFile.ColumnInformation(Alignment.Left, new HTMLFile.TitleInfo("Last Location"));
                    }
                    // The score header reads Time when the trophy's score is a time and Score
                    // otherwise. The separate Time column is added only when ShouldShowTime is
                    // set.
                    columnInfo[columns.Score.Number] = new HTMLFile.ColumnInformation(Alignment.Right, new HTMLFile.TitleInfo(trophyResult.ScoreIsTime ? "Time" : "Score"));
                    if (trophyResult.ShouldShowTime)
                    {
                        columnInfo[columns.Time.Number] = new HTMLFile.ColumnInformation(Alignment.Right, new HTMLFile.TitleInfo("Time"), DetailsSetGeneral);
                    }
                    if (trophyResult.ShouldShowTimeOfDay)
                    {
                        columnInfo[columns.TimeOfDay.Number] = new HTMLFile.ColumnInformation(Alignment.Right, new HTMLFile.TitleInfo("Time of Day"), DetailsSetGeneral);
                    }
                    if (trophyResult.ShouldShowClasses)
                    {
                        HTMLFileInterClubClassBreakdown classBreakdown = null;
                        // The class breakdown page is made only when the export config asks for
                        // it; otherwise the class headers get no link. Its file name comes from
                        // this page's name, so interclub.html gives interclub_, then the
                        // trophy-derived name, then _classes.html.
                        if (exportInterClub.ClassBreakdown)
                        {
                            string filenameClassBreakdown = Path.GetFileNameWithoutExtension(filenameNoPath) + "_" + CommonFunctions.MakeFilenameNoExtension(trophyResult.Name, true) + "_classes.html";
                            classBreakdown = new HTMLFileInterClubClassBreakdown(coordinator, eventObj, filenameClassBreakdown, backAndForthLink, trophyResult);
                        }
                        // The detail group is picked once for the whole trophy, so every class
                        // column of that trophy shares it.
                        HTMLFile.DetailsSetInfo detailsSet = InterClubCalculator.ClassesAreAllStages(trophyResult.Classes) ? DetailsSetStages : DetailsSetClasses;
                        for (int classNumber = 0; classNumber < trophyResult.Classes.Length; classNumber++)
                        {
                            string tableBreakdownURL = null;
                            if (classBreakdown != null)
                            {
                                // AddClass adds this class's table to the breakdown page and
                                // returns that table's URL, which becomes the header link.
                                tableBreakdownURL = classBreakdown.AddClass(trophyResult.Classes[classNumber]);
                            }
                            // The title spans NumberInPattern columns, so one header covers the
                            // class's score column and, when shown, its scorers column. Both
                            // columns are given this same title.
                            HTMLFile.TitleInfo titleInfo = new HTMLFile.TitleInfo(trophyResult.Classes[classNumber].Name, columns.Classes.NumberInPattern, Alignment.Center, tableBreakdownURL);
                            // sectionEnd marks the last column of the whole class block. That is
                            // the score column of the last class when scorers per class are
                            // hidden, and otherwise the scorers column added just below.
                            columnInfo[columns.Classes.GetColumn(classNumber, 0).Number] = new HTMLFile.ColumnInformation(Alignment.Right, titleInfo, detailsSet, extraCssClasses: new[] { "wrap" }, sectionEnd: !trophyResult.ShouldShowScorersPerClass && classNumber == trophyResult.Classes.Length - 1);
                            if (trophyResult.ShouldShowScorersPerClass)
                            {
                                columnInfo[columns.Classes.GetColumn(classNumber, 1).Number] = new HTMLFile.ColumnInformation(Alignment.Left, titleInfo, detailsSet, sectionEnd: classNumber == trophyResult.Classes.Length - 1);
                            }
                        }
                    }
                    HTMLFileTable table = new HTMLFileTable(this, new HTMLFile.TableTitle(trophyResult.Name), columnInfo);
                    HTMLFileInterClubTeamBreakdown teamBreakdown = null;
                    // The team breakdown file name is built like the class one but ends in
                    // _teams.html.
                    if (exportInterClub.TeamBreakdown)
                    {
                        string filenameTeamBreakdown = Path.GetFileNameWithoutExtension(filenameNoPath) + "_" + CommonFunctions.MakeFilenameNoExtension(trophyResult.Name, true) + "_teams.html";
                        teamBreakdown = new HTMLFileInterClubTeamBreakdown(coordinator, eventObj, filenameTeamBreakdown, backAndForthLink, trophyResult);
                    }
                    // Rows are written in the order Results() returns the teams, and the position
                    // is stored in sortable form.
                    foreach (InterClubCalculator.InterClubTrophyResult.InterClubTeam team in trophyResult.Results())
                    {
                        HTMLFileTable.HTMLFileTableRow row = new HTMLFileTable.HTMLFileTableRow(table);
                        row.AddSortablePositionContent(columns.Position.Number, team.Position);
                        // Without a team breakdown page, the name is passed as plain text for the
                        // table to encode. With one, the name is encoded here because the cell
                        // holds raw link markup built around the URL that AddTeam returns for this
                        // team.
                        if (teamBreakdown == null)
                        {
                            row.AddContent(columns.Club.Number, team.Name, false);
                        }
                        else
                        {
                            StringBuilder html = new StringBuilder();
                            html.Append("<a href=\"");
                            html.Append(teamBreakdown.AddTeam(team));
                            html.Append("\">");
                            html.Append(HttpUtility.HtmlEncode(team.Name));
                            html.Append("</a>");
                            row.AddContent(columns.Club.Number, html.ToString(), true); // dont encode as already done
                        }
                        if (calc.ShowCategory)
                        {
                            row.AddContent(columns.Category.Number, team.Category, false);
                        }
                        if (!String.IsNullOrEmpty(trophyResult.NumberScorersLabel))
                        {
                            row.AddContent(columns.NumberScorers.Number, team.Scorers.Length.ToString(), false);
                        }
                        if (trophyResult.ShouldShowLastLocation)
                        {
                            // ScoreForDisplay(false) is called afresh for each cell that needs it;
                            // last location, result, time and time of day all come from it.
                            row.AddContent(columns.LastLocation.Number, team.ScoreForDisplay(false).LastLocationName, false);
                        }
                        row.AddContent(columns.Score.Number, team.ScoreForDisplay(false).Result, false);
                        if (trophyResult.ShouldShowTime)
                        {
                            // A team with no time gets an empty cell instead of a formatted value.
                            // Time of day below is handled the same way.
                            row.AddContent(columns.Time.Number, team.ScoreForDisplay(false).Time.HasValue ? eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, team.ScoreForDisplay(false).Time) : string.Empty, false);
                        }
                        if (trophyResult.ShouldShowTimeOfDay)
                        {
                            row.AddContent(columns.TimeOfDay.Number, team.ScoreForDisplay(false).LastLocationTimeOfDay.HasValue ? eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, team.ScoreForDisplay(false).LastLocationTimeOfDay, false) : string.Empty, false);
                        }
                        if (trophyResult.ShouldShowClasses)
                        {
                            for (int classNumber = 0; classNumber < trophyResult.Classes.Length; classNumber++)
                            {
                                // The class score comes back in parts, and only as many parts as
                                // the pattern has columns are written. Extra parts are dropped and
                                // missing parts leave their cells empty: with a two-column pattern
                                // and a one-part value, only the first cell is filled.
                                string[] value = team.GetScorePerClassForDisplayTwoPart(trophyResult.Classes[classNumber], false);
                                for (int i = 0; i < Math.Min(value.Length, columns.Classes.NumberInPattern); i++ )
                                {
                                    row.AddContent(columns.Classes.GetColumn(classNumber, i).Number, value[i], false);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Secondary page for a single trophy, holding one table per class that lists each
            /// competitor with club and score.
            /// </summary>
            private class HTMLFileInterClubClassBreakdown : HTMLFileEvent
            {
                /// <summary>
                /// Fixed column set for a class table; unlike the main page, it has no repeating
                /// class columns.
                /// </summary>
                private class HTMLFileInterClubClassBreakdownColumns : ColumnsBase
                {
                    public Column Name { get; private set; }
                    public Column Club { get; private set; }
                    public Column LastLocation { get; private set; }
                    public Column Score { get; private set; }
                    public Column TimeOfDay { get; private set; }

                    public HTMLFileInterClubClassBreakdownColumns() : base(false)
                    {
                        Name = new Column(columns);
                        Club = new Column(columns);
                        LastLocation = new Column(columns);
                        Score = new Column(columns);
                        TimeOfDay = new Column(columns);
                    }
                }

                /// <summary>
                /// The trophy whose flags and class results drive every table on this page.
                /// </summary>
                private InterClubCalculator.InterClubTrophyResult trophyResult;

                public HTMLFileInterClubClassBreakdown(HTMLExport coordinator, Event eventObj, string filenameNoPath, HTMLExportConfig.HTMLExportLinkTo backToPage, InterClubCalculator.InterClubTrophyResult trophyResult)
                    : base(coordinator, eventObj, filenameNoPath, false, backToPage, HtmlPageTitleCreator.Create("Class Breakdown - " + trophyResult.Name, eventObj),  CreateMetaTags(eventObj))
                {
                    this.trophyResult = trophyResult;
                }

                /// <summary>
                /// Builds one table for the given class from trophyResult.GetClassResults. It
                /// returns a URL made from this page's file name and the new table's number, which
                /// the caller uses as a link.
                /// </summary>
                public string AddClass(InterClubConfig.InterClubClass trophyClass)
                {
                    HTMLFileInterClubClassBreakdownColumns columns = new HTMLFileInterClubClassBreakdownColumns();
                    HTMLFile.ColumnInformation[] columnInfo = new HTMLFile.ColumnInformation[columns.NumberColumns];
                    columnInfo[columns.Name.Number] = new HTMLFile.ColumnInformation(Alignment.Left, new HTMLFile.TitleInfo("Name"));
                    columnInfo[columns.Club.Number] = new HTMLFile.ColumnInformation(Alignment.Left, new HTMLFile.TitleInfo(eventObj.CombinedEvent.ClubType.Label), DetailsSetGeneral);
                    // Last location and time of day follow the same trophy flags as the main
                    // table. There is no separate Time column here.
                    if (trophyResult.ShouldShowLastLocation)
                    {
                        columnInfo[columns.LastLocation.Number] = new HTMLFile.ColumnInformation(Alignment.Left, new HTMLFile.TitleInfo("Last Location"));
                    }
                    columnInfo[columns.Score.Number] = new HTMLFile.ColumnInformation(Alignment.Right, new HTMLFile.TitleInfo(trophyResult.ScoreIsTime ? "Time" : "Score"));
                    if (trophyResult.ShouldShowTimeOfDay)
                    {
                        columnInfo[columns.TimeOfDay.Number] = new HTMLFile.ColumnInformation(Alignment.Right, new HTMLFile.TitleInfo("Time of Day"), DetailsSetGeneral);
                    }
                    HTMLFileTable table = new HTMLFileTable(this, new HTMLFile.TableTitle(trophyClass.Name), columnInfo);
                    foreach (InterClubCalculator.InterClubTrophyResult.InterClubCompetitor competitor in trophyResult.GetClassResults(trophyClass))
                    {
                        HTMLFileTable.HTMLFileTableRow row = new HTMLFileTable.HTMLFileTableRow(table);
                        row.AddContent(columns.Name.Number, competitor.NameForDisplay, false);
                        row.AddContent(columns.Club.Number, competitor.Club, false);
                        // The score is fetched once per competitor and reused for every cell in
                        // the row.
                        InterClubCalculator.InterClubTrophyResult.InterClubScore score = competitor.ScoreForDisplay(false);
                        if (trophyResult.ShouldShowLastLocation)
                        {
                            row.AddContent(columns.LastLocation.Number, score.LastLocationName, false);
                        }
                        row.AddContent(columns.Score.Number, score.Result, false);
                        if (trophyResult.ShouldShowTimeOfDay)
                        {
                            row.AddContent(columns.TimeOfDay.Number, score.LastLocationTimeOfDay.HasValue ? eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, score.LastLocationTimeOfDay, false) : string.Empty, false);
                        }

                    }
                    return CreateBreakdownURL(filenameNoPath, table.TableNumber);
                }
            }

            private partial class HTMLFileInterClubTeamBreakdown : HTMLFileEvent
            {
                /// <summary>
                /// The trophy whose teams this page breaks down.
                /// </summary>
                private InterClubCalculator.InterClubTrophyResult trophyResult;

                public HTMLFileInterClubTeamBreakdown(HTMLExport coordinator, Event eventObj, string filenameNoPath, HTMLExportConfig.HTMLExportLinkTo backToPage, InterClubCalculator.InterClubTrophyResult trophyResult)
                    : base(coordinator, eventObj, filenameNoPath, false, backToPage, HtmlPageTitleCreator.Create(eventObj.CombinedEvent.ClubType.Label + " Breakdown - " + trophyResult.Name, eventObj),  CreateMetaTags(eventObj))
                {
                    this.trophyResult = trophyResult;
                    // Tables are compared for the menu by their title text, so menu entries are
                    // ordered by title.
                    CompareTableForMenu = (x, y) => x.Title.Title.CompareTo(y.Title.Title);
                }

                private List<HTMLFile.HTMLFileTable> teamTablesForMenu = new List<HTMLFile.HTMLFileTable>();
                private Dictionary<string, int> teamNameToCount = new Dictionary<string, int>();
            }
        }
    }
}
