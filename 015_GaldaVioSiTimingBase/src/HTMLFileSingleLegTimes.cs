/*
 * Builds the leg times page. For each configured leg, it looks up the leg's times, decides which
 * optional columns the event needs, and writes one table whose rows give each competitor's time on
 * that leg with position, course, class and lap. Column choices come from the event's courses and
 * from which eligibility and custom fields the times use. Each row fills a column only when that
 * column was defined. GetControlNames turns the leg's control codes into names for the default
 * table title.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace GaldaVio.SiTimingBase
{
    public partial class HTMLExport
    {
        private class HTMLFileSingleLegTimes : HTMLFileSingleLegBase
        {
            public HTMLFileSingleLegTimes(HTMLExport coordinator, Event eventObj, string filenameNoPath, HTMLExportConfig.HTMLExportLinkTo backToPage, HTMLExportConfig.HTMLExportEventSingleLegTime[] singleLegConfigs) : base(coordinator, eventObj, filenameNoPath, backToPage, HtmlPageTitleCreator.Create("Leg Times", eventObj, false))
            {
                // Each config entry produces its own table, and the course, class and lap facts
                // are worked out again for every entry.
                foreach (HTMLExportConfig.HTMLExportEventSingleLegTime singleLegConfig in singleLegConfigs)
                {
                    LegTimeHelper.Leg leg = LegFromConfig(singleLegConfig.ControlMaster);
                    Course[] coursesForEvent = Course.GetCoursesForEvent(eventObj);
                    bool someCoursesHaveClasses = Class.AreAnyTrueClasses(Class.GetClassesForEventFast(eventObj, coursesForEvent));
                    // Set when any course scores by laps; the loop stops at the first such course.
                    bool someCoursesHaveLaps = false;
                    foreach (Course course in coursesForEvent)
                    {
                        if (course.ResultMethod == ResultMethod.Laps)
                        {
                            someCoursesHaveLaps = true;
                            break;
                        }
                    }

                    string[] startControlNames = GetControlNames(leg.PublishedCodeFrom);
                    string[] endControlNames = GetControlNames(leg.PublishedCodeTo);

                    LegTimeHelper.LegTime[] times = LegTimeHelper.GetLegTimes(leg, eventObj, singleLegConfig.ExcludeUnclassified);
                    // Only the eligibility and custom fields that these times use get columns, and
                    // their counts size the repeating column blocks.
                    EligibilityConfig.EligibilityField[] eligibilityFieldsInUse = GetEligibilityFieldsInUse(times);
                    CustomFieldsConfig.CustomFieldEvent[] customFieldsInUse = GetCustomFieldsInUse(times);

                    HTMLFileSingleLegTimesColumns columns = new HTMLFileSingleLegTimesColumns(eligibilityFieldsInUse.Length, customFieldsInUse.Length);
                    // The shared setup fills in the individual columns first. Position is then
                    // replaced so that it carries sort info.
                    ColumnInformation[] columnInfo = CreateColumnInformation(columns, EntryEvent.BibNumberTypeLabel(eventObj, true), eventObj.CombinedEvent.NameStyleType.ShowCompetitorNames(times), eligibilityFieldsInUse, customFieldsInUse);
                    columnInfo[columns.Position.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Pos"), null, null, null, new[] { new SortInfo("Position") });
                    // The course column appears only when the event has more than one course; rows
                    // test the same condition before filling it.
                    if (coursesForEvent.Length > 1)
                    {
                        columnInfo[columns.Course.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Course"), DetailsSetGeneral);
                    }
                    if (someCoursesHaveClasses)
                    {
                        columnInfo[columns.Class.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Class"), DetailsSetGeneral);
                    }
                    columnInfo[columns.Time.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Time"));
                    if (someCoursesHaveLaps)
                    {
                        // If any course uses laps, the Lap column exists for every row, but only
                        // rows on a Laps course fill it and the rest stay blank.
                        columnInfo[columns.LapNo.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Lap"));
                    }

                    // The config description is used as the title when present. Otherwise the
                    // title is built from control names: start codes 31 and 32 and end code 45
                    // with no matching control masters give "31 or 32 to 45".
                    string html = singleLegConfig.Description;
                    if (string.IsNullOrEmpty(html))
                    {
                        html = String.Join(" or ", startControlNames) + " to " + String.Join(" or ", endControlNames);
                    }
                    HTMLFileTable table = new HTMLFileTable(this, new TableTitle(html), columnInfo);

                    foreach (LegTimeHelper.LegTime times2 in times)
                    {
                        HTMLFileTable.HTMLFileTableRow row = new HTMLFileTable.HTMLFileTableRow(table);
                        FillIndividualDetails(columns, row, eligibilityFieldsInUse, customFieldsInUse, times2.EntryEvent.Entry);
                        // Bib number and competitor cells are filled only when the shared setup
                        // created those columns, which shows as a non-null entry.
                        if (columnInfo[columns.BibNumber.Number] != null)
                        {
                            row.AddBibNumberContent(columns.BibNumber.Number, times2.EntryEvent.BibNumberForDisplay(true));
                        }
                        if (coursesForEvent.Length > 1)
                        {
                            row.AddContent(columns.Course.Number, times2.EntryEvent.Class.Course.Name, false);
                        }
                        if (someCoursesHaveClasses)
                        {
                            // A class that is not meant to print its name gets an empty cell.
                            row.AddContent(columns.Class.Number, times2.EntryEvent.Class.ShouldPrintClassName ? times2.EntryEvent.Class.Name : string.Empty, false);

                        }
                        row.AddSortablePositionContent(columns.Position.Number, times2.Position);
                        row.AddContent(columns.Time.Number, eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, times2.Split.Leg), false);
                        if (times2.EntryEvent.Class.Course.ResultMethod == ResultMethod.Laps)
                        {
                            row.AddContent(columns.LapNo.Number, CommonFunctions.SmartPosition(times2.LapNo) + " lap", false);
                        }
                        if (columnInfo[columns.Competitor.Number] != null)
                        {
                            row.AddContent(columns.Competitor.Number, times2.Split.CompetitorRepresentation, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Maps each published code to the long name of its control master, keeping the code
            /// itself when no control master matches. The output has the same order and count as
            /// the input, and an empty input gives an empty array.
            /// </summary>
            private string[] GetControlNames(string[] publishedCodes)
            {
                List<string> names = new List<string>();
                foreach (string publishedCode in publishedCodes)
                {
                    ControlMaster cm = eventObj.GetControlMasterByPublishedCode(publishedCode);
                    if (cm != null)
                    {
                        names.Add(eventObj.ControlNamingModel.ControlMasterNameLong(cm));
                    }
                    else
                    {
                        names.Add(publishedCode);
                    }
                }
                return names.ToArray();
            }

            /// <summary>
            /// Columns are created in display order, including the ones declared on the base class.
            /// The eligibility and custom field blocks are sized by the counts actually in use.
            /// </summary>
            private class HTMLFileSingleLegTimesColumns : HTMLFileSingleLegBaseColumns
            {
                public Column Position { get; private set; }
                public Column Course { get; private set; }
                public Column Class { get; private set; }
                public Column Time { get; private set; }
                public Column LapNo { get; private set; }

                public HTMLFileSingleLegTimesColumns(int numEligibilityFields, int numCustomFields)
                {
                    Position = new Column(columns);
                    BibNumber = new Column(columns);
                    Name = new Column(columns);
                    CompetitorNames = new Column(columns);
                    Competitor = new Column(columns);
                    Club = new Column(columns);
                    Country = new Column(columns);
                    Category = new Column(columns);
                    Course = new Column(columns);
                    Class = new Column(columns);
                    Eligibility = new RepeatingColumn(columns, numEligibilityFields);
                    CustomField = new RepeatingColumn(columns, numCustomFields);
                    Time = new Column(columns);
                    LapNo = new Column(columns);
                }
            }
        }
    }
}
