/*
 * Builds the HTML tables for three kinds of page: one table per inter-club team, series results
 * for each configured class, and start lists for each configured class or course. Each table
 * follows the same pattern. A columns object registers its columns in a fixed order. A
 * ColumnInformation array indexed by column number is filled, and columns that are not shown are
 * left null. An HTMLFileTable is created from that array. Rows are then added by constructing
 * HTMLFileTableRow objects on the table and putting content into them by column number. Lookup and
 * calculation problems are passed to coordinator.logMessage instead of stopping the export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
  public partial class HTMLExport
  {
    /// <summary>
    /// Signature for a callback that receives one text message.
    /// </summary>
    public delegate void LogMessageDelegate(string message);

    private delegate void RenderDelegate(TextWriter textWriter, bool addWhiteSpace);

    private partial class HTMLFileInterClubResults : HTMLFileEvent
    {
      /// <summary>
      /// Column layout for the inter-club results table. Columns are registered in the order the
      /// constructor creates them.
      /// </summary>
      private class HTMLFileInterClubResultsColumns : ColumnsBase
      {
        public HTMLFileInterClubResultsColumns(int numClasses)
          :
            base(false)
        {
          Position = new Column(columns);
          Club = new Column(columns);
          Category = new Column(columns);
          NumberScorers = new Column(columns);
          LastLocation = new Column(columns);
          Score = new Column(columns);
          Time = new Column(columns);
          TimeOfDay = new Column(columns);
          // Each class gets a pair of columns. With numClasses = 3, this pattern covers 3 × 2 = 6
          // columns after TimeOfDay.
          Classes = new RepeatingColumnPattern(columns, numClasses, 2);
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

      private partial class HTMLFileInterClubTeamBreakdown : HTMLFileEvent
      {
        private class HTMLFileInterClubTeamBreakdownColumns : ColumnsBase
        {
          /// <summary>
          /// Registration order sets the column order: Name, Class, LastLocation, Score, TimeOfDay.
          /// </summary>
          public HTMLFileInterClubTeamBreakdownColumns()
            :
              base(false)
          {
            Name = new Column(columns);
            Class = new Column(columns);
            LastLocation = new Column(columns);
            Score = new Column(columns);
            TimeOfDay = new Column(columns);
          }

          public Column Name { get; private set; }
          public Column Class { get; private set; }
          public Column LastLocation { get; private set; }
          public Column Score { get; private set; }
          public Column TimeOfDay { get; private set; }
        }

        /// <summary>
        /// Creates one table for the team and adds it to teamTablesForMenu. It returns a URL built
        /// from this file's name and the new table's number. When clubs can field several teams,
        /// each team name gets a running suffix from teamNameToCount. That counter lives on this
        /// object, so two teams named "North" become "North (1)" and "North (2)" across successive
        /// calls.
        /// </summary>
        public string AddTeam(InterClubCalculator.InterClubTrophyResult.InterClubTeam team)
        {
          string teamName = team.Name;

          if (trophyResult.MultipleTeamsPerClub)
          {
            if (!teamNameToCount.ContainsKey(team.Name))
              teamNameToCount.Add(team.Name, 0);
            teamNameToCount[team.Name]++;
            teamName = teamName + " (" + teamNameToCount[team.Name].ToString() + ")";
          }

          HTMLFileInterClubTeamBreakdownColumns columns = new HTMLFileInterClubTeamBreakdownColumns();
          // The array has a slot for every column. Class, LastLocation and TimeOfDay stay null
          // when their trophy flags are off, and the row code below checks the same flags, so
          // cells are only added for columns that have a header.
          ColumnInformation[] columnInformations = new ColumnInformation[columns.NumberColumns];

          columnInformations[columns.Name.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Name"), null, null, null, null, false, false);

          if (trophyResult.ShouldShowClasses)
            columnInformations[columns.Class.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Class"), DetailsSetGeneral, null, null, null, false, false);

          if (trophyResult.ShouldShowLastLocation)
            columnInformations[columns.LastLocation.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Last Location"), null, null, null, null, false, false);

          // The same column is headed "Time" when scores are times, and "Score" otherwise.
          columnInformations[columns.Score.Number] = new ColumnInformation(Alignment.Right, new TitleInfo(trophyResult.ScoreIsTime ? "Time" : "Score"), null, null, null, null, false, false);

          if (trophyResult.ShouldShowTimeOfDay)
            columnInformations[columns.TimeOfDay.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Time of Day"), DetailsSetGeneral, null, null, null, false, false);

          HTMLFileTable teamTable = new HTMLFileTable(this, new TableTitle(teamName), columnInformations);
          teamTablesForMenu.Add(teamTable);

          // This flag turns true once any competitor row has been written. From
          // then on, each further non-empty class group gets a blank row before it. The first
          // group gets no leading blank row, and empty groups add none.
          bool anyClassWritten = false;
          foreach (InterClubCalculator.InterClubTrophyResult.InterClubCompetitor[] competitors in team.CompetitorsForDisplay)
          {
            if (competitors.Length > 0)
            {
              if (anyClassWritten)
                new HTMLFileTable.HTMLFileTableRow(teamTable);

              foreach (InterClubCalculator.InterClubTrophyResult.InterClubCompetitor competitor in competitors)
              {
                HTMLFileTable.HTMLFileTableRow foundTableRow = new HTMLFileTable.HTMLFileTableRow(teamTable);

                foundTableRow.AddContent(columns.Name.Number, competitor.NameForDisplay, false);

                if (trophyResult.ShouldShowClasses)
                  foundTableRow.AddContent(columns.Class.Number, competitor.Class.Name, false);

                InterClubCalculator.InterClubTrophyResult.InterClubScore score = competitor.ScoreForDisplay(false);

                if (trophyResult.ShouldShowLastLocation)
                  foundTableRow.AddContent(columns.LastLocation.Number, score.LastLocationName, false);

                foundTableRow.AddContent(columns.Score.Number, score.Result, false);

                // When the competitor has no time of day at the last location, an empty string is
                // written, so the cell is blank.
                if (trophyResult.ShouldShowTimeOfDay)
                  foundTableRow.AddContent(columns.TimeOfDay.Number, score.LastLocationTimeOfDay.HasValue ? eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, score.LastLocationTimeOfDay) : string.Empty, false);

                anyClassWritten = true;
              }
            }
          }

          return CreateBreakdownURL(filenameNoPath, teamTable.TableNumber);
        }
      }
    }

    private class HTMLFileSeriesResults : HTMLFileEvent
    {
      /// <summary>
      /// Details set named "Events". Every per-event column is assigned to it, separately from
      /// DetailsSetGeneral, which the optional info columns use.
      /// </summary>
      private readonly HTMLFile.DetailsSetInfo DetailsSetEvents;

      private class HTMLFileSeriesResultsColumns : ColumnsBase
      {
        /// <summary>
        /// Column order: Position, MembershipNumbers, Name, Club, Country, Category, then two
        /// columns per event, then Total. Each event pair holds the event result and the series
        /// score earned from that event. With 4 events, 8 columns sit between Category and Total.
        /// </summary>
        public HTMLFileSeriesResultsColumns(int numEvents)
          :
            base(false)
        {
          Position = new Column(columns);
          MembershipNumbers = new Column(columns);
          Name = new Column(columns);
          Club = new Column(columns);
          Country = new Column(columns);
          Category = new Column(columns);
          Events = new RepeatingColumnPattern(columns, numEvents, 2);
          Total = new Column(columns);
        }

        public Column Position { get; private set; }
        public Column MembershipNumbers { get; private set; }
        public Column Name { get; private set; }
        public Column Club { get; private set; }
        public Column Country { get; private set; }
        public Column Category { get; private set; }
        public RepeatingColumnPattern Events { get; private set; }
        public Column Total { get; private set; }
      }

      /// <summary>
      /// Page meta tags. The event name is the series name, and the hidden flag comes from the
      /// combined event's online-results setting.
      /// </summary>
      private static Dictionary<OnlineResultsMetaTag, string> CreateSeriesMetaTags(Event eventObj)
      {
        // The page status is Final only when the event is final for results. Otherwise it is
        // reported as Provisional.
        return new Dictionary<OnlineResultsMetaTag, string>
        {
          { OnlineResultsMetaTag.EventName, eventObj.SeriesName },
          { OnlineResultsMetaTag.PageStatus, (eventObj.FinalForResults ? OnlineResultsPageStatus.Final : OnlineResultsPageStatus.Provisional).ToString() },
          { OnlineResultsMetaTag.Hidden, eventObj.CombinedEvent.OnlineResultsHideEvent.ToString() }
        };
      }

      /// <summary>
      /// All work happens in the constructor. It builds the calculator and stops early on
      /// configuration errors. Otherwise it refreshes results and then makes one table for each
      /// match between a configured class name and a calculator class. The tables follow the
      /// configuration order. A configured name that matches nothing produces no table and no log
      /// message. A name listed twice produces two tables.
      /// </summary>
      public HTMLFileSeriesResults(HTMLExport coordinator, Event eventObj, string filenameNoPath, bool skinIsCombinedEvent, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backToPage, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportSeries exportSeries)
        :
          base(coordinator, eventObj, filenameNoPath, skinIsCombinedEvent, backToPage, HtmlPageTitleCreator.Create("Series Results", eventObj.SeriesName, null, eventObj.FinalForResults), HTMLFileSeriesResults.CreateSeriesMetaTags(eventObj))
      {
        DetailsSetEvents = new HTMLFile.DetailsSetInfo(this, "Events", null);

        SeriesResultCalculator calculator = new SeriesResultCalculator(coordinator.application, eventObj);

        if (calculator.ConfigErrors.Length > 0)
        {
          foreach (string s in calculator.ConfigErrors)
            coordinator.logMessage(s);
          // After configuration errors, the page keeps only what the base constructor set up and
          // gets no result tables.
          return;
        }

        // Results are refreshed here, before the processing errors and the per-class results below
        // are read.
        calculator.RefreshResults();

        // Processing errors are only logged. Unlike configuration errors, they do not stop the
        // tables from being built.
        foreach (string s in calculator.ProcessingResult.Errors)
          coordinator.logMessage(s);

        // With no configured series classes, the page has no tables.
        if (exportSeries.SeriesClasses != null)
        {
          foreach (GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportNamedItem className in exportSeries.SeriesClasses)
          {
            foreach (ISeriesResultCalculatorClass theClass in calculator.Classes)
            {
              if (theClass.Name == className.Name)
              {
                HTMLFileSeriesResultsColumns columns = new HTMLFileSeriesResultsColumns(calculator.Events.Length);
                ColumnInformation[] columnInformations = new ColumnInformation[columns.NumberColumns];

                // Position is sortable under the "Position" key.
                columnInformations[columns.Position.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Pos"), null, null, null, new SortInfo[] { new SortInfo("Position") }, false, false);
                if (!exportSeries.HideMembershipNumbers)
                  columnInformations[columns.MembershipNumbers.Number] = new ColumnInformation(Alignment.Left, new TitleInfo(MembershipTypeHelper.MembershipNumberName(calculator.MembershipType)), DetailsSetGeneral, null, null, null, false, false);
                columnInformations[columns.Name.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Name"), null, null, SearchType.Name, null, false, false);

                // The Club, Country and Category columns are decided per class by the calculator.
                // Each row repeats the same checks so that cells match the headers.
                if (calculator.ClubInfoAvailable(theClass))
                  columnInformations[columns.Club.Number] = new ColumnInformation(Alignment.Left, new TitleInfo(eventObj.CombinedEvent.ClubType.Label), DetailsSetGeneral, null, SearchType.Club, null, false, false);

                if (calculator.CountryInfoAvailable(theClass))
                  columnInformations[columns.Country.Number] = new ColumnInformation(Alignment.Center, new TitleInfo("Country"), DetailsSetGeneral, null, null, null, false, false);

                if (calculator.CategoryInfoAvailable(theClass))
                  columnInformations[columns.Category.Number] = new ColumnInformation(Alignment.Center, new TitleInfo(eventObj.CombinedEvent.CategoryType.Label), DetailsSetGeneral, null, null, null, false, false);

                for (int e = 0; e < calculator.Events.Length; e++)
                {
                  // A shared group header carrying the event name, spanning the columns of one
                  // event pair (NumberInPattern, here 2).
                  TitleInfo titleInfo = new TitleInfo(calculator.EventName(e, false), columns.Events.NumberInPattern, Alignment.Center, null);
                  // The event-result column is left-aligned when the class's result for that event
                  // is a position, and right-aligned when it is a score.
                  columnInformations[columns.Events.GetColumn(e, 0).Number] = new ColumnInformation(calculator.EventResultIsPostion(theClass, e) ? Alignment.Left : Alignment.Right, new TitleInfo(calculator.EventScoreTitle(e)), DetailsSetEvents, titleInfo, null, new SortInfo[] { new SortInfo("Event") }, true, false);
                  // The final flag is true only for the series-score column of the last event.
                  // With 3 events, only e = 2 sets it.
                  columnInformations[columns.Events.GetColumn(e, 1).Number] = new ColumnInformation(Alignment.Right, new TitleInfo(calculator.SeriesScoreTitle), DetailsSetEvents, titleInfo, null, null, false, e == calculator.Events.Length - 1);
                }

                columnInformations[columns.Total.Number] = new ColumnInformation(Alignment.Right, new TitleInfo("Total"), null, null, null, null, false, false);

                string tableSubtitle = null;
                // The club type label becomes a subtitle only for inter-club series classes, and
                // only when the class name differs from that label.
                if (theClass is SeriesResultCalculatorConfig.SeriesResultCalculatorInterClub && eventObj.CombinedEvent.ClubType != null && theClass.Name != eventObj.CombinedEvent.ClubType.Label)
                  tableSubtitle = eventObj.CombinedEvent.ClubType.Label;

                // The "Series scoring: " prefix is added only when the legend has text. An empty
                // or null legend is passed on unchanged.
                string tableFooter = calculator.ClassEventsToCountLegend(theClass);
                if (!string.IsNullOrEmpty(tableFooter))
                  tableFooter = "Series scoring: " + tableFooter;

                HTMLFileTable newTable = new HTMLFileTable(this, new TableTitle(theClass.Name, tableSubtitle), columnInformations, tableFooter);

                SeriesResultCalculator.SeriesResult[] scores = calculator.SeriesResults(theClass);

                foreach (SeriesResultCalculator.SeriesResult s in scores)
                {
                  HTMLFileTable.HTMLFileTableRow foundTableRow = new HTMLFileTable.HTMLFileTableRow(newTable);

                  foundTableRow.AddSortablePositionContent(columns.Position.Number, s.Position);
                  if (!exportSeries.HideMembershipNumbers)
                    foundTableRow.AddContent(columns.MembershipNumbers.Number, String.Join("/", s.Entry.MemberNos.Select(memberNo => memberNo.ToString())), false);
                  foundTableRow.AddContent(columns.Name.Number, s.Entry.NameForDisplay, false);
                  if (calculator.ClubInfoAvailable(theClass))
                    foundTableRow.AddContent(columns.Club.Number, s.Entry.Club, false);
                  if (calculator.CountryInfoAvailable(theClass))
                    foundTableRow.AddContent(columns.Country.Number, FlagsHelper.CreateFlagsCell(s.Entry.Country), true);
                  if (calculator.CategoryInfoAvailable(theClass))
                    foundTableRow.AddContent(columns.Category.Number, s.Entry.Category, false);

                  for (int e = 0; e < calculator.Events.Length; e++)
                  {
                    // Both cells of the event pair get the same class string. "discarded" is added
                    // when the event has result text but does not count toward the series.
                    // "fastest" is added when the entry placed first. An entry matching both gets
                    // "discarded fastest", and one matching neither gets "".
                    List<string> classList = new List<string>();
                    // An event with no result text is never marked discarded, even if it does not
                    // count.
                    if (!String.IsNullOrEmpty(s.AllEvents[e].EventResult) && !s.IsCountingEvent(e))
                      classList.Add("discarded");
                    // EventPosition is checked for null before GotResult and PositionOrdinal are
                    // read.
                    if (s.AllEvents[e].EventPosition != null && s.AllEvents[e].EventPosition.GotResult && s.AllEvents[e].EventPosition.PositionOrdinal == 1)
                      classList.Add("fastest");
                    string cl = String.Join(" ", classList.ToArray());
                    foundTableRow.AddSortablePositionContent(columns.Events.GetColumn(e, 0).Number, s.AllEvents[e].EventPosition, s.AllEvents[e].EventResult, cl);
                    foundTableRow.AddContent(columns.Events.GetColumn(e, 1).Number, s.AllEvents[e].SeriesScoreString, false, cl);
                  }

                  foundTableRow.AddContent(columns.Total.Number, s.SeriesOverallScoreString, false);
                }
              }
            }
          }
        }
      }
    }

    private class HTMLFileStartList : HTMLFileIndividual
    {
      private class HTMLFileStartListColumns : HTMLFileIndividualColumns
      {
        /// <summary>
        /// Only StartTime and Class are declared here; the other columns set here belong to the
        /// base type. StartTime comes first, and there is one Eligibility column and one
        /// CustomField column for each field in use.
        /// </summary>
        public HTMLFileStartListColumns(int numEligibilityFields, int numCustomFields)
        {
          StartTime = new Column(columns);
          BibNumber = new Column(columns);
          Name = new Column(columns);
          CompetitorNames = new Column(columns);
          Club = new Column(columns);
          Country = new Column(columns);
          Category = new Column(columns);
          Class = new Column(columns);
          Eligibility = new RepeatingColumn(columns, numEligibilityFields);
          CustomField = new RepeatingColumn(columns, numCustomFields);
        }

        public Column StartTime { get; private set; }
        public Column Class { get; private set; }
      }

      private CourseClassHelperEvent courseClassHelper;

      /// <summary>
      /// Class tables are created before course tables because classes are published first.
      /// </summary>
      public HTMLFileStartList(HTMLExport coordinator, Event eventObj, string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backToPage, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportNamedItem[] classesConfig, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportNamedItem[] coursesConfig)
        :
          base(coordinator, eventObj, filenameNoPath, false, backToPage, HtmlPageTitleCreator.Create("Start Times", eventObj, false, true), CreateMetaTags(eventObj, false, true))
      {
        courseClassHelper = new CourseClassHelperEvent(eventObj);

        PublishCourseClasses(false, classesConfig);
        PublishCourseClasses(true, coursesConfig);
      }

      /// <summary>
      /// For each configured name, this looks up the class or course. If it is missing, it logs
      /// "Cannot find class X" or "Cannot find course X" and moves on. If it is found, it adds one
      /// table with its entries sorted by start-list time. A null configuration adds nothing.
      /// </summary>
      private void PublishCourseClasses(bool courseBased, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportNamedItem[] coursesClassesConfig)
      {
        if (coursesClassesConfig != null)
        {
          foreach (GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportNamedItem en in coursesClassesConfig)
          {
            ICourseClass foundClass = courseClassHelper.GetCourseClass(courseBased, en.Name);

            if (foundClass == null)
              coordinator.logMessage("Cannot find " + (courseBased ? "course" : "class") + " " + en.Name);
            else
            {
              EntryEvent[] entries = foundClass.GetEntries(null);

              Array.Sort(entries, EntryEvent.EntryEventSorter.CreateStartTimeSorter(foundClass.Event, new EntryEvent.SortOrder[] { EntryEvent.SortOrder.StartListTime }));

              // The eligibility and custom fields come from this table's own entries, so each
              // table can have a different number of repeating columns.
              EligibilityConfig.EligibilityField[] eligibilityFields = GetEligibilityFieldsInUse(entries);
              CustomFieldsConfig.CustomFieldEvent[] customFieldEvents = GetCustomFieldsInUse(entries);

              HTMLFileStartListColumns columns = new HTMLFileStartListColumns(eligibilityFields.Length, customFieldEvents.Length);
              // The shared individual columns are filled by the base helper. StartTime and Class
              // are filled after it, because only this page has them.
              ColumnInformation[] columnInformations = CreateColumnInformation(columns, EntryEvent.BibNumberTypeLabel(eventObj, true), eventObj.CombinedEvent.NameStyleType.ShowCompetitorNames(entries), eligibilityFields, customFieldEvents);

              columnInformations[columns.StartTime.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Start Time"), null, null, null, null, false, false);
              // The Class column appears only on course tables whose course includes at least one
              // true class. Class tables never show it.
              if (foundClass is Course && Class.AreAnyTrueClasses(Class.GetClassesForCourse(foundClass.CourseDetails)))
                columnInformations[columns.Class.Number] = new ColumnInformation(Alignment.Center, new TitleInfo("Class"), DetailsSetGeneral, null, null, null, false, false);

              HTMLFileTable foundTable = new HTMLFileTable(this, courseClassHelper.GetTitle(foundClass.Name, foundClass is Course, true), columnInformations, CourseInfo(foundClass.CourseDetails));

              foreach (EntryEvent entry in entries)
              {
                HTMLFileTable.HTMLFileTableRow foundTableRow = new HTMLFileTable.HTMLFileTableRow(foundTable);

                FillIndividualDetails(columns, foundTableRow, eligibilityFields, customFieldEvents, entry.Entry);

                // An entry without a start-list time shows "Punching" in place of a time.
                foundTableRow.AddContent(columns.StartTime.Number, entry.StartListTime.HasValue ? foundClass.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, entry.StartListTime.Value) : "Punching", false);
                // Bib and class cells are added only when their column has header information,
                // which keeps rows in step with the headers built above.
                if (columnInformations[columns.BibNumber.Number] != null)
                  foundTableRow.AddBibNumberContent(columns.BibNumber.Number, entry.BibNumberForDisplay(true));
                if (columnInformations[columns.Class.Number] != null)
                  foundTableRow.AddContent(columns.Class.Number, entry.Class.Name, false);
              }

            }
          }
        }
      }

      protected override string MenuTitle { get { return "Start Times"; } }
    }

    /// <summary>
    /// Signature for a factory that creates an HTMLFile from a file name and a back-link target.
    /// </summary>
    private delegate HTMLFile HTMLFileCreationDelegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo);
  }
}
