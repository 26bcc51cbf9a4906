/*
 * Builds the relay results HTML page. The constructor looks up each configured relay class by
 * name, writes a main table for each one found, and adds handicap, category and eligibility tables
 * when the settings ask for them. For final (non-interim) results it can also produce a PDF of
 * every class found, which is attached as an extra file and linked from the page. AddTable lays
 * out fixed team columns plus two columns per leg, fetches team results (with interim settings
 * when interim), and writes one row per team. The leg columns show each leg's time and position
 * alongside the team's cumulative time and position at that leg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.CustomFieldsConfig;
using GaldaVio.SiTimingBase.EligibilityConfig;
using GaldaVio.SiTimingBase.HTMLExportConfig;
namespace GaldaVio.SiTimingBase
{
    public partial class HTMLExport
    {
        /// <summary>
        /// HTML file for relay event results.
        /// </summary>
        private partial class HTMLFileRelayResults : HTMLFileEvent
        {
            /// <summary>
            /// Separate details set that groups all per-leg columns under "Legs", apart from the
            /// general details. It is set in the constructor before any AddTable call, because
            /// AddTable uses it.
            /// </summary>
            private readonly DetailsSetInfo DetailsSetLegs;
            private CourseClassHelperRelay courseClassHelper;


            /// <summary>
            /// Create HTML 'relay results' page on an event.
            /// </summary>
            /// <param name="coordinator">Coordinating <see cref="HTMLExport" /> object.</param>
            /// <param name="eventObj">Event.</param>
            /// <param name="filenameNoPath">Filename without the path.</param>
            /// <param name="backToPage">What the "back to" link goes to.</param>
            /// <param name="interim">Interim results or multi-day main results.</param>
            /// <param name="relayClassSettings">Relay event export settings</param>
            /// <param name="relayClassesConfig">Relay classes to export.</param>
            public HTMLFileRelayResults(HTMLExport coordinator, Event eventObj, string filenameNoPath,
                HTMLExportConfig.HTMLExportLinkTo backToPage, bool interim,
                HTMLExportConfig.HTMLExportEventSettingsRelayClassSettings relayClassSettings,
                HTMLExportConfig.HTMLExportNamedItem[] relayClassesConfig)
                : base(coordinator, eventObj, filenameNoPath, false, backToPage, 
                      HtmlPageTitleCreator.Create("Relay Results", eventObj),
                      CreateMetaTags(eventObj, false))
            {
                // Both must be set before the class loop below, since every AddTable call and
                // every class lookup depends on them.
                DetailsSetLegs = new DetailsSetInfo(this, "Legs", null, false);
                courseClassHelper = new CourseClassHelperRelay(eventObj);

                // Output the relay classes
                if ((relayClassesConfig != null) && (relayClassSettings != null) && (relayClassSettings.HTMLExportCourseClassSettings != null))
                {
                    // Only classes that were found, in configuration order. This list is the class
                    // list for the PDF.
                    List<RelayClass> relayClassesOutput = new List<RelayClass>();

                    // A name listed twice in the configuration produces its tables twice and puts
                    // the class twice in the PDF list; a name not found is logged and skipped.
                    foreach (HTMLExportNamedItem relayClassToOutput in relayClassesConfig)
                    {
                        RelayClass relayClass = courseClassHelper.GetRelayClass(relayClassToOutput.Name);
                        if (relayClass == null)
                        {
                            coordinator.logMessage("Cannot find relay class " + relayClassToOutput.Name);
                        }
                        else
                        {
                            // Tables for one class appear in this order: main, then handicap, then
                            // one per category group, then one per eligibility field.
                            AddTable(interim, relayClassSettings.HTMLExportCourseClassSettings, relayClass, mainResults: true);

                            if (relayClassSettings.HTMLExportCourseClassSettings.HandicapResults)
                            {
                                AddTable(interim, relayClassSettings.HTMLExportCourseClassSettings, relayClass, isHandicap: true);
                            }

                            if (relayClassSettings.HTMLExportCourseClassSettings.CategoryResults)
                            {
                                foreach (CategoryResultsCategories categories in CategoryResultsCategories.GetCategories(relayClass))
                                {
                                    AddTable(interim, relayClassSettings.HTMLExportCourseClassSettings, relayClass, categories: categories);
                                }
                            }

                            // One table is added for each eligibility field the settings return;
                            // if there are none, no eligibility tables are added.
                            foreach (var eligibilityField in EligibilityFromConfig(relayClassSettings.HTMLExportCourseClassSettings.HTMLExportEligibilitySettings))
                            {
                                AddTable(interim, relayClassSettings.HTMLExportCourseClassSettings, relayClass, eligibility: eligibilityField);
                            }

                            relayClassesOutput.Add(relayClass);
                        }
                    }


                    // The PDF is produced only for final results. It is still created when no
                    // configured class was found, in which case it gets an empty class array.
                    if (relayClassSettings.ResultsPDF && (!interim))
                    {
                        // PDF of the relay results
                        MemoryStream pdfFile = new MemoryStream();
                        PrintRelayResults pdfResults = new PrintRelayResults(coordinator.application,
                            PrintJobParameters.CreateForPdfStream(coordinator.application, pdfFile, eventObj.Config.PrintRelayResultsLandscape,
                                eventObj.Config.PrintRelayResultsPercentageFontSize),
                            eventObj, true, true, null, null, relayClassesOutput.ToArray(), false);
                        // The PDF name comes from the page's filename without its extension. For
                        // example, "results.html" gives "results_relayresults.pdf".
                        PrintJobPdf pdfJob = new PrintJobPdf(Path.GetFileNameWithoutExtension(filenameNoPath) + "_relayresults.pdf", pdfFile, pdfResults);
                        AddOtherResultsFileLink(pdfJob, "Relay Results PDF");
                        // The PDF is registered with the coordinator as an extra file, and any
                        // errors the print object collected are then copied into the export log.
                        coordinator.extraFiles.Add(pdfJob);

                        foreach (string logMessageToAdd in pdfResults.Errors)
                        {
                            coordinator.logMessage(logMessageToAdd);
                        }
                    }
                }
            }


            /// <summary>
            /// Writes one table per call. With all the optional arguments left at their defaults it
            /// is a plain, unlabelled table; the caller sets exactly one of them to choose the
            /// main, category, eligibility or handicap variant.
            /// </summary>
            private void AddTable(bool interim, HTMLExportCourseClassSettings relayClassSettings, RelayClass relayClass, 
                bool mainResults = false, CategoryResultsCategories categories = null, 
                EligibilityFieldResult eligibility = null, bool isHandicap = false)
            {
                // The column set is sized by the number of legs. Array entries left null
                // (category, club, country, courses) are columns this event does not show, and the
                // row code below repeats the same conditions before writing to them.
                HTMLFileRelayResultsColumns columns = new HTMLFileRelayResultsColumns(relayClass.NumLegs);

                ColumnInformation[] columnList = new ColumnInformation[columns.NumberColumns];


                // Columns
                columnList[columns.Position.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Pos"),
                    sortInfo: new[] { new SortInfo("Position", null) });
                columnList[columns.Time.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Time"));
                columnList[columns.TeamNumber.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Team No"), DetailsSetGeneral,
                    null, SearchType.Number);
                columnList[columns.TeamName.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Team Name"), null, null, SearchType.RelayTeamName);
                if (eventObj.RelayCategoryType != null)
                {
                    columnList[columns.Category.Number] = new ColumnInformation(Alignment.Left, new TitleInfo(eventObj.RelayCategoryType.Label), DetailsSetGeneral);
                }
                if (eventObj.CombinedEvent.ClubType != null)
                {
                    columnList[columns.Club.Number] = new ColumnInformation(Alignment.Left, new TitleInfo(eventObj.CombinedEvent.ClubType.Label), DetailsSetGeneral,
                        null, SearchType.Club);

                }
                if (eventObj.CombinedEvent.UseCountry)
                {
                    columnList[columns.Country.Number] = new ColumnInformation(Alignment.Centre, new TitleInfo("Country"), DetailsSetGeneral);
                }



                // Each leg owns two columns. For example, with 3 legs, leg 2 uses GetColumn(1, 0)
                // for times and GetColumn(1, 1) for positions. Only the last leg's position column
                // ends the section.
                for (int legNumber = 1; legNumber <= relayClass.NumLegs; legNumber++)
                {
                    TitleInfo legTitle = new TitleInfo("Leg " + legNumber, columns.Legs.NumberInPattern, Alignment.Centre, null);
                    // Both columns of a leg share one title, which spans the pattern's width. The
                    // first column holds the times.
                    columnList[columns.Legs.GetColumn(legNumber - 1, 0).Number] = new ColumnInformation(Alignment.Right, legTitle, DetailsSetLegs);
                    // The position column can be sorted either by the position on the leg ("L") or
                    // by the team's cumulative position ("O"). These match the two positions each
                    // row writes into this cell.
                    columnList[columns.Legs.GetColumn(legNumber - 1, 1).Number] = new ColumnInformation(Alignment.Left, legTitle, DetailsSetLegs,
                        sortInfo: new []{ new SortInfo("Leg", "L"), new SortInfo("Overall", "O") },
                        sectionEnd: legNumber == relayClass.NumLegs);
                }


                columnList[columns.EntryNames.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Competitors"), DetailsSetGeneral,
                    null, SearchType.CompetitorNames);
                // The Courses column is only described for final results; rows follow the same
                // rule when they fill it.
                if (!interim)
                {
                    columnList[columns.Courses.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Courses"), DetailsSetGeneral);
                }



                HTMLFileTable table = new HTMLFileTable(this,
                    courseClassHelper.GetTitle(relayClass.Name, true, mainResults, categories,
                        isHandicap ? "Handicap" : null, eligibility, relayClassSettings),
                    columnList);


                // Relay results
                RelayInterimResultSettings relayInterimResultSettings = null;
                // Interim settings cover all of the class's legs. For final results they stay
                // null, and that null is passed on to the results, status and time calls.
                if (interim)
                {
                    relayInterimResultSettings = new RelayInterimResultSettings(relayClass.NumLegs, null, false);
                }
                // Errors from building the results are logged, but whatever teams were returned
                // are still written.
                var results = RelayTeam.GetResults(relayClass, categories, null, relayInterimResultSettings, true, true, null, eligibility);
                foreach (string logMessageToAdd in results.Errors)
                {
                    coordinator.logMessage(logMessageToAdd);
                }


                // Add results
                foreach (RelayTeam team in results.ReturnValue)
                {
                    HTMLFileTable.HTMLFileTableRow row = new HTMLFileTable.HTMLFileTableRow(table);
                    row.AddContent(columns.TeamNumber.Number, team.TeamNumber.ToString());
                    row.AddContent(columns.TeamName.Number, team.TeamName);
                    if (eventObj.RelayCategoryType != null)
                    {
                        row.AddContent(columns.Category.Number, team.Category);
                    }
                    if (eventObj.CombinedEvent.ClubType != null)
                    {
                        row.AddContent(columns.Club.Number, team.Club);
                    }
                    if (eventObj.CombinedEvent.UseCountry)
                    {
                        row.AddContent(columns.Country.Number, FlagsHelper.CreateFlagsCell(team.Country), true);
                    }
                    row.AddSortablePositionContent(columns.Position.Number, team.Position);
                    string timeText = null;
                    // Any status other than ok shows its name in place of a time.
                    RelayTeam.Status status = team.GetTeamStatus(relayInterimResultSettings);
                    if (status != RelayTeam.Status.ok)
                    {
                        timeText = status.ToString();
                    }
                    else
                    {
                        // A team with ok status but no result time gets an empty time cell.
                        TimeSpan? resultTime = team.GetResultTime(relayInterimResultSettings);
                        if (resultTime != null)
                        {
                            timeText = eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultTime);
                        }
                    }
                    row.AddContent(columns.Time.Number, timeText);

                    for (int legIndex = 0; legIndex < relayClass.NumLegs; legIndex++)
                    {
                        int legNumber = legIndex + 1;
                        // The leg's time cell holds the disqualification reason or the formatted
                        // leg time, but only when the leg result has a position. Otherwise the leg
                        // line stays empty while the cumulative line is still filled.
                        EntryEvent relayResult = team.GetResultForLegNumber(legNumber);
                        string timeResultText = null;
                        string timeResultStyle = null;
                        Position position = relayResult.Position;
                        if (relayResult.Position != null)
                        {
                            if (relayResult.Result.Disq)
                            {
                                timeResultText = relayResult.Result.DisqReason;
                            }
                            else
                            {
                                timeResultText = eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, relayResult.Result.TotalTime);
                            }
                            // Marks the winner of the leg with the "fastest" style. The same rule
                            // is applied on its own to the cumulative position.
                            if (position.GotResult && position.PositionOrdinal == 1)
                            {
                                timeResultStyle = "fastest";
                            }
                        }

                        string cumulativeTimeResultText = null;
                        // Cumulative time up to and including this leg; when it is null, the
                        // cumulative line of the cell stays empty.
                        if (team.GetResultTime(legNumber) != null)
                        {
                            cumulativeTimeResultText = eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, team.GetResultTime(legNumber));
                        }
                        Position cumulativePosition = team.GetLegCumulativePosition(legNumber);
                        string cumulativePositionStyle = null;
                        if ((cumulativePosition != null) && (cumulativePosition.GotResult) && (cumulativePosition.PositionOrdinal == 1))
                        {
                            cumulativePositionStyle = "fastest";
                        }
                        
                        int x = columns.Legs.GetColumn(legIndex, 0).Number;
                        row.AddMultiLineContent(x, new[] { timeResultText, cumulativeTimeResultText }, new[] { timeResultStyle, cumulativePositionStyle });
                        x = columns.Legs.GetColumn(legIndex, 1).Number;
                        row.AddMultiLineSortablePositionContent(x, new[] { position, cumulativePosition }, new[] { timeResultStyle, cumulativePositionStyle });
                    }

                    // Gathers everyone who ran any leg; a leg can yield several entries. Empty
                    // display names and null classes are skipped, so the two lists need not line
                    // up.
                    List<string> allEntryNames = new List<string>();
                    List<string> allClassNames = new List<string>();
                    for (int legNumber = 1; legNumber <= relayClass.NumLegs; legNumber++)
                    {
                        foreach (EntryEvent entryEvent in team.GetAllEntryEventsForLegNumber(legNumber))
                        {
                            if (!string.IsNullOrEmpty(entryEvent.Entry.NameForDisplay))
                            {
                                allEntryNames.Add(entryEvent.Entry.NameForDisplay);
                            }
                            if (entryEvent.Class != null)
                            {
                                allClassNames.Add(entryEvent.Class.Name);
                            }
                        }
                    }

                    // Names are joined with ", " and course names with a bare ",".
                    row.AddContent(columns.EntryNames.Number, string.Join(", ", allEntryNames.ToArray()));
                    if (!interim)
                    {
                        row.AddContent(columns.Courses.Number, string.Join(",", allClassNames.ToArray()));
                    }
                }
            }


            /// <summary>
            /// Course/class helper for relay classes.
            /// </summary>
            private partial class CourseClassHelperRelay : CourseClassHelperBase
            {
                /// <summary>
                /// Dictionary.Add throws on a duplicate key, so two relay classes with the same
                /// name make the constructor fail.
                /// </summary>
                private Dictionary<string, RelayClass> relayClassLookup = new Dictionary<string, RelayClass>();


                public CourseClassHelperRelay(Event eventObj) : base(eventObj.CombinedEvent)
                {
                    foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventObj))
                    {
                        relayClassLookup.Add(relayClass.Name, relayClass);
                    }
                }


                /// <summary>
                /// Get a relay class by its name.
                /// </summary>
                /// <param name="name">Relay class name.</param>
                /// <returns>The relay class, or null if there is none with that name.</returns>
                public RelayClass GetRelayClass(string name)
                {
                    // Unknown names return null, and the caller logs and skips them.
                    if (relayClassLookup.ContainsKey(name))
                    {
                        return relayClassLookup[name];
                    }
                    return null;
                }


                public override bool MoreThanOneCourse
                {
                    get
                    {
                        // True when the event has more than one relay class, counted from the
                        // lookup built at construction.
                        return relayClassLookup.Count > 1;
                    }
                }
            }
        }
    }
}
