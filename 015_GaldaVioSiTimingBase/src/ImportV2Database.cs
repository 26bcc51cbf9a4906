/*
 * Copies events from an older database (the "v2" source, of one of three shapes) into the
 * SiTimingDatabase held in v4, and reports progress through a caller-supplied log delegate. Import
 * opens the source and picks the shape from the highest DBPatch number. It then walks the combined
 * and single event rows: each becomes a CombinedEvent, and each v2 event or stage becomes an Event
 * filled with controls, courses, classes, entries, SI-cards, downloads and loose punches, in that
 * order. The fields v2, typeV2 and the correction counter are set or read by every helper, so the
 * helpers only work while Import is running. Records are written through v4.RunTransaction, mostly
 * via SaveSimple, with LogException passed as the error callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.GPS;
using System.Xml;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Use one instance per source: construct it with the target database and a log delegate, call
    /// Import, then read EventsImported. The methods are not reentrant, because they share the v2
    /// connection and typeV2 through fields.
    /// </summary>
    public class ImportV2Database
    {
        /// <summary>
        /// Receives each progress line and each formatted exception text. It is called
        /// synchronously from inside Import and its helpers.
        /// </summary>
        public delegate void LogMessageDelegate(string message);

        /// <summary>
        /// Read only by LogException, which uses it to turn exceptions into log text.
        /// </summary>
        private Application application;

        /// <summary>
        /// Target of every save. Its CombinedEvent.GetById lookup is also what stops an event with
        /// the same ID from being imported twice.
        /// </summary>
        private SiTimingDatabase v4;

        /// <summary>
        /// Connection details for the source; a new DatabaseV2 is opened from them at the start of
        /// each Import.
        /// </summary>
        private GaldaVio.Base.ConnectionString fromConnection;

        /// <summary>
        /// Called without a null check from Import and LogException, so the constructor must
        /// receive a non-null delegate.
        /// </summary>
        private LogMessageDelegate logMessageDelegate;

        /// <summary>
        /// Created and opened at the start of Import, then closed and set to null at its end. Every
        /// helper builds queries through it, so the helpers can only run while Import is in
        /// progress.
        /// </summary>
        private DatabaseV2 v2;

        /// <summary>
        /// Chosen once per Import from the patch number. Almost every helper switches on it to pick
        /// table names, column mappings and default settings.
        /// </summary>
        private TypeV2 typeV2;

        /// <summary>
        /// Incremented by CreateDownload each time it replaces an implausible download time. Import
        /// logs the total when it is above zero.
        /// </summary>
        private int downloadDateTimeCorrections = 0;

        /// <summary>
        /// Lower-cases the name once per test and returns true if it contains any entry from a
        /// fixed list of substrings. ImportEvent uses it so that live-monitored events whose names
        /// match keep a Points or Time result method instead of LiveEventMonitor.
        /// </summary>
        private static bool IsLemRaceName(string eventName)
        {
            return eventName.ToLower().Contains("west highland way") || eventName.ToLower().Contains("glen coe skyline") ||
                   eventName.ToLower().Contains("quadrathlon") || eventName.ToLower().Contains("three peaks") ||
                   eventName.ToLower().Contains("3 peaks") || eventName.ToLower().Contains("open cycling");
        }

        /// <summary>
        /// Only stores its dependencies; nothing is opened or read until Import is called.
        /// </summary>
        public ImportV2Database(Application application, SiTimingDatabase v4, GaldaVio.Base.ConnectionString fromConnection, LogMessageDelegate logMessage)
        {
            this.application = application;
            this.v4 = v4;
            this.fromConnection = fromConnection;
            logMessageDelegate = logMessage;
        }

        /// <summary>
        /// Holds each CombinedEvent created by this run. It is appended to right after the
        /// CombinedEvent's first save, so an event is listed even if its later child imports log
        /// errors.
        /// </summary>
        private List<CombinedEvent> eventsImported = new List<CombinedEvent>();

        /// <summary>
        /// Runs a whole import: open the source, detect its type, log a summary, import the events,
        /// then report corrections and elapsed time. An exception from the open, from the type
        /// check or from an uncaught helper error leaves this method before the close call.
        /// </summary>
        public void Import()
        {
            // Resets the list so EventsImported reflects only the current run.
            eventsImported.Clear();

            v2 = new DatabaseV2();
            // The two null arguments are passed straight to Database.Open. An exception captured
            // in the return value is rethrown as is; a result that simply did not open becomes an
            // ApplicationException.
            Database.OpenDatabaseReturnValue openDatabaseReturnValue = v2.Open(fromConnection, null, null);
            if (openDatabaseReturnValue.Exception != null)
            {
                throw openDatabaseReturnValue.Exception;
            }
            else if (openDatabaseReturnValue.HasOpened == false)
            {
                throw new ApplicationException("Failed to open the v2 data connection.");
            }
            // Reads the highest applied patch number. If the table is empty or the maximum is
            // null, patchNo stays 0, which the switch below rejects.
            DatabaseV2.DataRow[] patchDataSet = DatabaseV2.DataRow.GetDataSet(v2, "SELECT Max(PatchNumber) AS PatchNumber FROM DBPatch");
            int patchNo = 0;
            if (patchDataSet.Length > 0)
            {
                if (patchDataSet[0].GetInteger("PatchNumber").HasValue)
                {
                    patchNo = patchDataSet[0].GetInteger("PatchNumber").Value;
                }
            }
            // Only these three exact patch numbers are accepted, and each maps to one source
            // shape. Any other value, including the 0 default, throws before anything has been
            // written to v4.
            switch (patchNo)
            {
                case 85:
                    typeV2 = TypeV2.LappedEnduro;
                    break;
                case 46:
                    typeV2 = TypeV2.TeamResultSheet;
                    break;
                case 534:
                    typeV2 = TypeV2.AutoDownload;
                    break;
                default:
                    throw new ApplicationException("Unknown source database type, probably not final v2 software and patches.");
            }

            // Taken after detection, so the final "Done in" time covers only the logging and
            // import work.
            DateTime startTime = DateTime.Now;

            logMessageDelegate("Opened v2 database successfully - type is " + typeV2.ToString());
            // Only logs a notice; the CardArchive rows are not read anywhere else in this class.
            if (typeV2 == TypeV2.AutoDownload && DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM CardArchive").Length > 0)
            {
                logMessageDelegate("Card Archive will not be imported.");
            }

            // The three shapes feed ImportEvents differently. For AutoDownload, MultiDay rows are
            // combined events and Event rows without a MultiDayID are singles. For LappedEnduro,
            // every Event row is a single. For TeamResultSheet, every Event row is a combined
            // event whose Stage rows become its events. In every case rows are taken newest Date
            // first.
            switch (typeV2)
            {
                case TypeV2.AutoDownload:
                    ImportEvents(DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM MultiDay ORDER BY Date DESC"), DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Event WHERE MultiDayID IS NULL ORDER BY Date DESC"));
                    break;
                case TypeV2.LappedEnduro:
                    ImportEvents(null, DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Event ORDER BY Date DESC"));
                    break;
                case TypeV2.TeamResultSheet:
                    ImportEvents(DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Event ORDER BY Date DESC"), null);
                    break;
            }

            // The counter is logged only when something was corrected.
            if (downloadDateTimeCorrections > 0)
            {
                logMessageDelegate("Corrected " + downloadDateTimeCorrections.ToString() + " download date/times.");
            }

            // Elapsed wall-clock time in HH:MM:SS form.
            logMessageDelegate("Done in " + TimeFunctions.TimeSpanToTime(DateTime.Now - startTime, "HH:MM:SS", false) + ".");

            // Clearing the field after closing makes any later helper call fail instead of
            // querying a closed connection.
            v2.Close();
            v2 = null;
        }

        /// <summary>
        /// A null array means that kind of event does not exist in this source shape, which is
        /// different from an empty array. The summary text is built from whichever arrays are
        /// present. For example, 3 combined and 5 single rows log "This v2 database contains 3
        /// Combined and 5 Single Events."
        /// </summary>
        private void ImportEvents(DatabaseV2.DataRow[] combinedEvents, DatabaseV2.DataRow[] singleEvents)
        {
            string txt = "This v2 database contains ";
            if (combinedEvents != null)
            {
                txt += combinedEvents.Length.ToString() + " Combined ";
            }
            if (singleEvents != null)
            {
                if (combinedEvents != null)
                {
                    txt += "and ";
                }
                txt += singleEvents.Length.ToString() + " Single ";
            }
            txt += "Events.";
            logMessageDelegate(txt);

            // Combined rows are imported before single rows, so their events take the earlier
            // positions in EventsImported.
            if (combinedEvents != null)
            {
                foreach (DatabaseV2.DataRow combinedEventRow in combinedEvents)
                {
                    // The Date column must be non-null here; calling Value on a null Date throws
                    // and ends the whole import.
                    logMessageDelegate("Importing " + combinedEventRow.GetString("Name") + " " + combinedEventRow.GetDate("Date").Value.ToSmartString());

                    ImportCombinedEvent(combinedEventRow, true);
                }
            }
            if (singleEvents != null)
            {
                // The loop variable name is reused from the combined loop, but these rows are
                // single events and are passed with isCombinedEventV2 false.
                foreach (DatabaseV2.DataRow combinedEventRow in singleEvents)
                {
                    logMessageDelegate("Importing " + combinedEventRow.GetString("Name") + " " + combinedEventRow.GetDate("Date").Value.ToSmartString());

                    ImportCombinedEvent(combinedEventRow, false);
                }
            }
        }

        /// <summary>
        /// Turns one combined or single v2 row into a CombinedEvent, sets shape-specific options,
        /// saves it, and then imports its child events and logo. A row whose ID already exists in
        /// v4 is logged and skipped, so importing the same source twice does not duplicate events.
        /// </summary>
        private void ImportCombinedEvent(DatabaseV2.DataRow combinedOrSingleEventRow, bool isCombinedEventV2)
        {
            if (CombinedEvent.GetById(v4, combinedOrSingleEventRow.GetGuid("ID").Value) != null)
            {
                LogException(new ApplicationException("This Event already exists in the v4 database."));
                return;
            }
            // The v2 row ID becomes the v4 CombinedEvent ID. That shared ID is what makes the
            // duplicate check above work.
            CombinedEvent combinedEvent = new CombinedEvent(v4, combinedOrSingleEventRow.GetGuid("ID").Value);
            combinedEvent.Name = combinedOrSingleEventRow.GetString("Name");
            combinedEvent.Date = combinedOrSingleEventRow.GetDate("Date").Value;
            // Comes from which list the row was in. TeamResultSheet may later set this to true
            // when the event has exactly one stage.
            combinedEvent.IsSingleEvent = !isCombinedEventV2;
            // Only the AutoDownload branch sets this. It is then passed to each ImportEvent call,
            // so every child event gets the same handicap conversion.
            int? handicapTypeV2 = null;

            switch (typeV2)
            {
                case TypeV2.AutoDownload:
                    // AutoDownload entries allow between 1 and MaxTeamSize competitors.
                    // MaxTeamSize must be non-null.
                    combinedEvent.MinNumberCompetitors = 1;
                    combinedEvent.MaxNumberCompetitors = combinedOrSingleEventRow.GetInteger("MaxTeamSize").Value;
                    // The same stored format is used for both time-format slots.
                    combinedEvent.SetTimeFormats(combinedOrSingleEventRow.GetString("TimeFormat"), combinedOrSingleEventRow.GetString("TimeFormat"));
                    combinedEvent.CustomFieldsRaw = combinedOrSingleEventRow.GetString("CustomFields");
                    combinedEvent.EligibilityRaw = combinedOrSingleEventRow.GetString("Eligibility");
                    // The old integer codes for category, club/country and name-sort types are
                    // passed to converter helpers. All of these columns must be non-null because
                    // Value is read directly.
                    combinedEvent.CategoryTypeConfig = CategoryTypeConfigHelper.ConvertOldCategoryType(combinedOrSingleEventRow.GetInteger("CategoryType").Value);
                    combinedEvent.ClubType = ClubTypeConfigHelper.OldClubCountryTypeConvertClub(combinedOrSingleEventRow.GetInteger("ClubCountryType").Value);
                    combinedEvent.UseCountry = ClubTypeConfigHelper.OldClubCountryTypeWasUseCountry(combinedOrSingleEventRow.GetInteger("ClubCountryType").Value);
                    combinedEvent.NameStyleConfig = NameStyleType.ConvertOldNameStyleType(combinedOrSingleEventRow.GetInteger("NameSortType").Value);
                    // A ResultsSortOrder above zero marks the whole event as non-competitive; zero
                    // or a negative value leaves it competitive.
                    combinedEvent.NonCompetitiveEvent = combinedOrSingleEventRow.GetInteger("ResultsSortOrder").Value > 0;
                    // Left null when the column is null; ImportEvent then leaves
                    // HandicapTypeConfig at its default.
                    handicapTypeV2 = combinedOrSingleEventRow.GetInteger("HandicapType");  
                    if (combinedOrSingleEventRow.GetInteger("DefaultCourseClassSortType").HasValue)
                    {
                        // The converter receives the event as well as the old code, so it can take
                        // existing event settings into account.
                        combinedEvent.CourseClassSortOptions = CourseClassSortHelper.ConvertOldCourseClassSortType(combinedEvent, combinedOrSingleEventRow.GetInteger("DefaultCourseClassSortType").Value);
                    }
	                // Builds up to three membership types from MembershipType1 to MembershipType3,
	                // skipping null columns and keeping column order. ImportEntries pairs index 0,
	                // 1 and 2 of this array with the columns MembershipNumber, MembershipNumber2
	                // and MembershipNumber3.
	                List<MembershipType> memberships = new List<MembershipType>();
                    if (combinedOrSingleEventRow.GetInteger("MembershipType1").HasValue)
                    {
                        memberships.Add(MembershipType.GetMembershipType((MembershipType.MembershipTypeEnum)(combinedOrSingleEventRow.GetInteger("MembershipType1").Value)));
                    }
                    if (combinedOrSingleEventRow.GetInteger("MembershipType2").HasValue)
                    {
                        memberships.Add(MembershipType.GetMembershipType((MembershipType.MembershipTypeEnum)(combinedOrSingleEventRow.GetInteger("MembershipType2").Value)));
                    }
                    if (combinedOrSingleEventRow.GetInteger("MembershipType3").HasValue)
                    {
                        memberships.Add(MembershipType.GetMembershipType((MembershipType.MembershipTypeEnum)(combinedOrSingleEventRow.GetInteger("MembershipType3").Value)));
                    }
                    combinedEvent.MembershipTypes = memberships.ToArray();
                    if (combinedOrSingleEventRow.GetInteger("CategoryResultsType").HasValue)
                    {
                        // The stored integer is cast straight to the enum, with no range check.
                        combinedEvent.CategoryResultsType = (CategoryResultsType)combinedOrSingleEventRow.GetInteger("CategoryResultsType").Value;
                    }
                    // Multi-day rows always use race numbers, copy their class configuration, and
                    // turn on the TalviNia results format when SpecialResultsFormats is above
                    // zero. Single rows use race numbers only if RaceNumberType is set.
                    if (isCombinedEventV2)
                    {
                        combinedEvent.RaceNumbers = RaceNumbers.RaceNumbers;
                        combinedEvent.ClassConfigRaw = combinedOrSingleEventRow.GetString("ClassConfig");
                        if (combinedOrSingleEventRow.GetInteger("SpecialResultsFormats").Value > 0)
                        {
                            combinedEvent.AllSpecialResultsFormats = SpecialResultsFormats.TalviNia;
                        }
                    }
                    else
                    {
                        if (combinedOrSingleEventRow.GetInteger("RaceNumberType").HasValue)
                        {
                            combinedEvent.RaceNumbers = RaceNumbers.RaceNumbers;
                        }
                        else
                        {
                            combinedEvent.RaceNumbers = RaceNumbers.NoRaceNumbers;
                        }
                    }
                    // A solo event (max 1) ties each card to a specific competitor. A team event
                    // allows one card per competitor without naming which competitor holds it.
                    if (combinedEvent.MaxNumberCompetitors == 1)
                    {
                        combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerSpecificCompetitor);
                    }
                    else
                    {
                        combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerCompetitorNotSpecified);
                    }
                    // A single live-monitored team event is turned into a solo event whose
                    // competitor may hold several cards. ImportEvent passes the same
                    // LiveEventMonitoring flag to ImportEntries as areChangingToSoloMultiple, so
                    // extra competitor rows there are dropped without a "greater than max"
                    // message.
                    if (isCombinedEventV2 == false)
                    {
                        if (combinedOrSingleEventRow.GetBoolean("LiveEventMonitoring").Value && combinedEvent.MaxNumberCompetitors > 1)
                        {
                            combinedEvent.MaxNumberCompetitors = 1;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.MultiplePerSpecificCompetitor);
                        }
                    }
                    break;
                case TypeV2.LappedEnduro:
                    // Lapped events always use race numbers, place no restriction on categories
                    // and use fixed HH:MM:SS formats.
                    combinedEvent.RaceNumbers = RaceNumbers.RaceNumbers;
                    combinedEvent.CategoryTypeConfig = CategoryTypeConfigHelper.CreateNoRestrictionConfig(false);
                    //No time format in v2
                    combinedEvent.SetTimeFormats("HH:MM:SS", "HH:MM:SS");
                    // The inner query counts riders per team and the spread of their race numbers.
                    // The outer query takes the smallest and largest team sizes. For example,
                    // teams of 1, 2 and 4 riders give MinCount 1 and MaxCount 4.
                    string sqlMaxTeamSize = "SELECT Min(Count) AS MinCount, Max(Count) AS MaxCount, Max(RaceNumberDiff) AS RaceNumberDiff FROM " +
                                                  "(SELECT Team.ID, Count(*) AS Count, Max(RaceNumber) - Min(RaceNumber) AS RaceNumberDiff FROM Team INNER JOIN Rider ON Rider.TeamID = Team.ID " +
                                                  "WHERE EventID = " + v2.Parameter("EventID") + " GROUP BY Team.ID) AS TeamCount";
                    DatabaseV2.DataRow[] teamCountRows = DatabaseV2.DataRow.GetDataSet(v2, sqlMaxTeamSize, new DataParameter("EventID", combinedOrSingleEventRow.GetGuid("ID").Value));
                    if (teamCountRows.Length > 0)
                    {
                        // With no teams the aggregates are null, and the competitor limits are
                        // left unset here.
                        if (teamCountRows[0].GetInteger("MinCount").HasValue)
                        {
                            combinedEvent.MinNumberCompetitors = teamCountRows[0].GetInteger("MinCount").Value;
                            combinedEvent.MaxNumberCompetitors = teamCountRows[0].GetInteger("MaxCount").Value;
                        }
                    }
                    // Teams flagged OneCardPerTeam that can have more than one rider share one
                    // card for the team. Otherwise each card belongs to a specific rider.
                    combinedEvent.CardAllocation = new CardAllocation(combinedOrSingleEventRow.GetBoolean("OneCardPerTeam").Value && combinedEvent.MaxNumberCompetitors > 1 ? CardAllocation.CardAllocationType.OnePerCompetitorNotSpecified : CardAllocation.CardAllocationType.OnePerSpecificCompetitor);
                    combinedEvent.NameStyleConfig = NameStyleType.ConvertOldNameStyleType(3);
                    // A DefaultSortOrder of 4 sorts classes by course first; any other value
                    // leaves the default sort options.
                    if (combinedOrSingleEventRow.GetInteger("DefaultSortOrder").Value == 4)
                    {
                        combinedEvent.CourseClassSortOptions = CourseClassSortHelper.CourseClassSortOptions.SortClassesByCourseFirst;
                    }
                    break;
                case TypeV2.TeamResultSheet:
                    // Team result sheets require race numbers to be unique. ImportEntries takes
                    // them from the TeamNumber column.
                    combinedEvent.RaceNumbers = RaceNumbers.UniqueRaceNumbers;
                    // Counts only team cards with a non-empty Name, so teams whose cards carry no
                    // names do not affect the size range.
                    string sqlTeamSize = "SELECT Min(Count) AS MinCount, Max(Count) AS MaxCount FROM " +
                        "(SELECT Team.ID, Count(*) AS Count FROM Team INNER JOIN TeamCard ON TeamCard.TeamID = Team.ID WHERE EventID = " + v2.Parameter("EventID") + " " +
                        "AND TeamCard.Name IS NOT NULL AND TeamCard.Name > '' GROUP BY Team.ID) AS TeamCount";
                    DatabaseV2.DataRow[] teamSizeRows = DatabaseV2.DataRow.GetDataSet(v2, sqlTeamSize, new DataParameter("EventID", combinedOrSingleEventRow.GetGuid("ID").Value));
                    if (teamSizeRows.Length > 0)
                    {
                        // At least one team has named cards, so teams are imported as fixed-size
                        // groups of named competitors, each with their own card.
                        if (teamSizeRows[0].GetInteger("MinCount").HasValue)
                        {
                            combinedEvent.MinNumberCompetitors = teamSizeRows[0].GetInteger("MinCount").Value;
                            combinedEvent.MaxNumberCompetitors = teamSizeRows[0].GetInteger("MaxCount").Value;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.OnePerSpecificCompetitor);
                            combinedEvent.NameStyleConfig = NameStyleType.ConvertOldNameStyleType(3);
                        }
                        else
                        {
                            // No team has named cards, so entries have no competitors and the
                            // cards belong to the entry as a whole. With MaxNumberCompetitors 0,
                            // ImportEntries creates no Competitor rows.
                            combinedEvent.MinNumberCompetitors = 0;
                            combinedEvent.MaxNumberCompetitors = 0;
                            combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.MultiplePerEntry);
                            combinedEvent.NameStyleConfig = NameStyleType.ConvertOldNameStyleType(1);
                        }
                    }
                    else
                    {
                        // Same settings as above, for a query that returned no row at all.
                        combinedEvent.MinNumberCompetitors = 0;
                        combinedEvent.MaxNumberCompetitors = 0;
                        combinedEvent.CardAllocation = new CardAllocation(CardAllocation.CardAllocationType.MultiplePerEntry);
                        combinedEvent.NameStyleConfig = NameStyleType.ConvertOldNameStyleType(1);
                    }
                    // The Categories column supplies the custom field definitions. ImportEntries
                    // converts each team's Categories value into manual values against them.
                    combinedEvent.CustomFieldsRaw = combinedOrSingleEventRow.GetString("Categories");
                    combinedEvent.SetTimeFormats("HH:MM:SS", "HH:MM:SS");
                    break;
            }

            // Saved before any child event is created, because Event, Entry and logo records all
            // refer to this CombinedEvent.
            SaveSimple(combinedEvent);
            eventsImported.Add(combinedEvent);

            if (isCombinedEventV2 == false)
            {
                // A single row acts as both the combined row and the event row, so its own columns
                // drive ImportEvent.
                ImportEvent(combinedEvent, null, combinedOrSingleEventRow, handicapTypeV2);
            }
            else
            {
                // There is no LappedEnduro case here, because Import never passes combined rows
                // for that shape.
                switch (typeV2)
                {
                    case TypeV2.AutoDownload:
                        // Days of a multi-day event are imported in MultiDayEventOrder, and each
                        // one takes the next event order in ImportEvent.
                        DatabaseV2.DataRow[] eventRows = DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Event WHERE MultiDayID = " + v2.Parameter("MultiDayID") + " ORDER BY MultiDayEventOrder",
                            new DataParameter("MultiDayID", combinedOrSingleEventRow.GetGuid("ID").Value));
                        foreach (DatabaseV2.DataRow eventRow in eventRows)
                        {
                            ImportEvent(combinedEvent, combinedOrSingleEventRow.GetGuid("ID").Value, eventRow, handicapTypeV2);
                        }
                        break;
                    case TypeV2.TeamResultSheet:
                        // Stages are imported in StageNumber order; each stage becomes one Event.
                        DatabaseV2.DataRow[] stageRows = DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Stage WHERE EventID = " + v2.Parameter("EventID") + " ORDER BY StageNumber",
                            new DataParameter("EventID", combinedOrSingleEventRow.GetGuid("ID").Value));
                        // A result sheet with one stage is treated as a single event and saved
                        // again before its stage is imported.
                        if (stageRows.Length == 1)
                        {
                            combinedEvent.IsSingleEvent = true;
                            SaveSimple(combinedEvent);
                        }
                        foreach (DatabaseV2.DataRow stageRow in stageRows)
                        {
                            ImportEvent(combinedEvent, combinedOrSingleEventRow.GetGuid("ID").Value, stageRow, handicapTypeV2);
                        }
                        break;
                }
            }

            // The logo is read from the combined or single row and then copied to each Event of
            // this CombinedEvent, after all of them have been imported. An empty byte array counts
            // as no logo.
            byte[] logo = combinedOrSingleEventRow.GetByteArray("Logo");
            if (logo != null && logo.Length > 0)
            {
                GaldaVio.SiTimingBase.EventLogo.LogoType logoType;
                switch (typeV2)
                {
                    case TypeV2.AutoDownload:
                        logoType = EventLogo.LogoType.PrintBannerNarrow;
                        break;
                    case TypeV2.TeamResultSheet:
                        logoType = EventLogo.LogoType.Screen;
                        break;
                    // A logo on a lapped source throws ArgumentException, which nothing in this
                    // class catches.
                    case TypeV2.LappedEnduro:
                    default:
                        throw new ArgumentException();
                }
                foreach (Event eventObj in combinedEvent.Events)
                {
                    EventLogo eventLogo = new EventLogo(eventObj, logoType, null);
                    eventLogo.SetImageRaw(logo);
                    SaveSimple(eventLogo);
                }
            }
        }

        /// <summary>
        /// Builds one Event from a v2 event, day or stage row. The steps run in a fixed order:
        /// event settings, then a save, then controls, courses and classes, then a download
        /// control, then telemetry devices, then entries and cards, then downloads and loose
        /// punches, and finally the FinalForResults flag.
        /// </summary>
        private void ImportEvent(CombinedEvent combinedEvent, Guid? combinedEventIdv2, DatabaseV2.DataRow eventRow, int? handicapTypeV2)
        {
            // Each new event takes the next order after the last existing one, so events keep the
            // order in which they are imported.
            Event eventObj = new Event(combinedEvent, combinedEvent.LastEventOrder + 1);
            if (handicapTypeV2.HasValue)
            {
                eventObj.HandicapTypeConfig = HandicapTypeHelper.OldHandicapTypeConvert(handicapTypeV2.Value);
            }

            // Parsed only for TeamResultSheet, from the stage's Config column. The stage settings
            // code and the TeamResultSheet course block below both require it to have a
            // StageSettings element.
            XmlDocument stageSettingsDOM = null;

            switch (typeV2)
            {
                case TypeV2.AutoDownload:
                    // Bit 2 of UseSubStageReporting means the event takes no downloads and relies
                    // only on non-download data. A null column makes the lifted & give null, which
                    // compares as not greater than zero, so null counts as the bit being clear.
                    // For example, 3 has the bit set and 1 does not.
                    if ((eventRow.GetInteger("UseSubStageReporting") & 2) > 0)
                    {
                        eventObj.NumberDownloads = NumberDownloads.Zero;
                        eventObj.UseNonDownloadData = UseNonDownloadData.Yes;
                    }
                    else
                    {
                        eventObj.NumberDownloads = NumberDownloads.One;
                        // With downloads, non-download data is used always (live monitoring),
                        // until download (commentary) or not at all. The checks run in that
                        // priority order.
                        if (eventRow.GetBoolean("LiveEventMonitoring").Value)
                        {
                            eventObj.UseNonDownloadData = UseNonDownloadData.Yes;
                        }
                        else if (eventRow.GetBoolean("UseCommentary").Value)
                        {
                            eventObj.UseNonDownloadData = UseNonDownloadData.UntilDownload;
                        }
                        else
                        {
                            eventObj.UseNonDownloadData = UseNonDownloadData.No;
                        }
                    }
                    eventObj.Name = eventRow.GetString("Name");
                    eventObj.Date = eventRow.GetDate("Date").Value;
                    eventObj.IsRelay = eventRow.GetBoolean("IsRelay").Value;
                    eventObj.SeriesName = eventRow.GetString("SeriesName");
                    // Maps TeamConfig to a team punching rule: 0 is no window, 1 is lazy 15
                    // minutes, 2 is non-lazy 15 minutes, 3 is non-lazy 1 minute, 4 is non-lazy 5
                    // minutes and 5 is lazy 12 hours. Any other value leaves the Event defaults.
                    switch (eventRow.GetInteger("TeamConfig").Value)
                    {
                        case 0:
                            eventObj.LazyPunching = false;
                            eventObj.PunchWindow = TimeSpan.Zero;
                            break;
                        case 1:
                            eventObj.LazyPunching = true;
                            eventObj.PunchWindow = TimeSpan.FromMinutes(15);
                            break;
                        case 2:
                            eventObj.LazyPunching = false;
                            eventObj.PunchWindow = TimeSpan.FromMinutes(15);
                            break;
                        case 3:
                            eventObj.LazyPunching = false;
                            eventObj.PunchWindow = TimeSpan.FromMinutes(1);
                            break;
                        case 4:
                            eventObj.LazyPunching = false;
                            eventObj.PunchWindow = TimeSpan.FromMinutes(5);
                            break;
                        case 5:
                            eventObj.LazyPunching = true;
                            eventObj.PunchWindow = TimeSpan.FromHours(12);
                            break;
                    }
                    // Solo events cannot have team punching rules, so the window is cleared
                    // whatever TeamConfig said.
                    if (combinedEvent.MaxNumberCompetitors == 1)
                    {
                        eventObj.LazyPunching = false;
                        eventObj.PunchWindow = TimeSpan.Zero;
                    }
                    eventObj.AutoDownloadCourseMatch = eventRow.GetInteger("AutoDownloadCourseMatch").Value > 0;
                    // If the card archive was matched on download, course matching uses hardware
                    // and card number; otherwise it uses the hardware number only.
                    eventObj.AutoDownloadCardMatch = eventRow.GetBoolean("AutoDownloadCardArchiveMatch").Value ? CardMatchMode.HardwareAndCardNumber : CardMatchMode.HardwareNumberOnly;
                    eventObj.UseAllocatedStartTimes = eventRow.GetBoolean("UseStartTimeAllocation").Value;
                    // Allocated start times are also switched on when the converted start-time
                    // precedence lists Allocated as a source, even if UseStartTimeAllocation was
                    // false.
                    if (TimePrecedenceHelper.ContainsSource(TimePrecedenceHelper.ConvertOldStartTimePrecedence(eventRow.GetInteger("StartTimePrecedence").Value, eventRow.GetBoolean("UseStartTimeAllocation").Value, eventRow.GetBoolean("UniqueStartTimes").Value), TimePrecedence.Allocated))
                    {
                        eventObj.UseAllocatedStartTimes = true; 
                    }
                    eventObj.MaxDuration = (MaxDuration)eventRow.GetInteger("MaxDuration").Value;
                    // SI-Card 5 cards are accepted only for the TwelveHour and Card5NonBytesOnly
                    // duration settings.
                    eventObj.Card5Allowed = eventObj.MaxDuration == MaxDuration.TwelveHour || eventObj.MaxDuration == MaxDuration.Card5NonBytesOnly;
                    eventObj.EarliestPunch = eventRow.GetTime("EarliestPunch");
                    eventObj.SplitsAdvertising = eventRow.GetString("SplitsAdvertising");
                    eventObj.MessagePrefix = eventRow.GetString("MessagePrefix");
                    // The v2 ResultSMSFormat column is stored as the message suffix.
                    eventObj.MessageSuffix = eventRow.GetString("ResultSMSFormat");
                    eventObj.StartTimeAllocatorConfigRaw = eventRow.GetString("StartTimeAllocatorConfig");
                    eventObj.CertificateBackgroundRaw = eventRow.GetByteArray("CertificateBackground");
                    if (eventRow.GetInteger("RaceNumberType").HasValue)
                    {
                        eventObj.RaceNumberType = RaceNumberType.GetRaceNumberType((RaceNumberType.RaceNumberTypeEnum)(eventRow.GetInteger("RaceNumberType").Value));
                    }
                    eventObj.DisqReasonModel = (DisqReasonModel)(eventRow.GetInteger("DisqReasonModel").Value);
                    // Live-monitored events only record DNF as a disqualification reason, whatever
                    // the stored model was.
                    if (eventRow.GetBoolean("LiveEventMonitoring").Value)
                    {
                        eventObj.DisqReasonModel = DisqReasonModel.DNFOnly;
                    }
                    // The whole UseSubStageReporting flag value, including bit 2 tested above, is
                    // cast to activity options.
                    eventObj.AllActivityOptions = (ActivityOptions)(eventRow.GetInteger("UseSubStageReporting").Value);
                    eventObj.AllSplitsPrintOptions = (SplitsPrintOptions)(eventRow.GetInteger("SplitsPrintOptions").Value);
                    if (eventRow.GetBoolean("PrintCertificate").Value)
                    {
                        // The separate v2 print-certificate flag becomes one bit of the splits
                        // print options.
                        eventObj.SetSplitsPrintOption(SplitsPrintOptions.PrintCertificate, true);
                    }
                    eventObj.CertificateLayoutRaw = eventRow.GetString("CertificatePrintingLayout");
                    eventObj.ControlNamingModel = ControlNamingModel.GetControlNamingModel((ControlNamingModel.ControlNamingModelEnum)(eventRow.GetInteger("ControlNamingModel").Value));
                    if (eventRow.GetInteger("LiveEventUpdateMedia").HasValue)
                    {
                        // SMS updates are enabled only for a positive media value; null or 0
                        // leaves the default.
                        if (eventRow.GetInteger("LiveEventUpdateMedia").Value > 0)
                        {
                            eventObj.LiveEventSms = true;
                        }
                    }
                    eventObj.EnableForceValidResult = eventRow.GetBoolean("EnableCreditAll").Value;
                    eventObj.RelayResultsSortOrder = (RelayTeam.ResultsSort)(eventRow.GetInteger("RelayResultsSortOrder").Value);
                    // Cards may be reused only with exactly one download, without the
                    // Card5NonBytesOnly duration, and without live monitoring.
                    eventObj.AllowCardReuse = eventObj.NumberDownloads == NumberDownloads.One && eventObj.MaxDuration != MaxDuration.Card5NonBytesOnly && eventRow.GetBoolean("LiveEventMonitoring").Value == false;
                    break;
                case TypeV2.LappedEnduro:
                    // Lapped events have fixed settings: no downloads, only non-download data,
                    // lazy punching with no window, and SI-Card 5 allowed.
                    eventObj.IsRelay = false;
                    eventObj.MaxDuration = MaxDuration.TwentyFourCards;
                    eventObj.EarliestPunch = TimeSpan.Zero;
                    eventObj.NumberDownloads = NumberDownloads.Zero;
                    eventObj.UseNonDownloadData = UseNonDownloadData.Yes;
                    eventObj.AllowCardReuse = false;
                    eventObj.Card5Allowed = true;
                    eventObj.LazyPunching = true;
                    eventObj.PunchWindow = TimeSpan.Zero;
                    // Finds the largest race-number spread among riders of the same team. For
                    // example, riders numbered 101 and 102 give a spread of 1, so each competitor
                    // gets their own bib number. ImportEntries then copies rider race numbers into
                    // BibNumber. A spread of 0, or no teams, keeps one race number per team.
                    DatabaseV2.DataRow[] dataRow = DatabaseV2.DataRow.GetDataSet(v2, "SELECT Max(RaceNumberDiff) AS RaceNumberDiff FROM (SELECT Team.ID, Max(RaceNumber) - Min(RaceNumber) AS RaceNumberDiff FROM Team INNER JOIN Rider ON Rider.TeamID = Team.ID WHERE EventID = " + v2.Parameter("EventID") + " GROUP BY Team.ID) AS TeamCount", new DataParameter("EventID", eventRow.GetGuid("ID").Value));
                    if (dataRow.Length >= 1 && dataRow[0].GetInteger("RaceNumberDiff").HasValue && dataRow[0].GetInteger("RaceNumberDiff").Value > 0)
                    {
                        eventObj.RaceNumberType = RaceNumberType.GetRaceNumberType(RaceNumberType.RaceNumberTypeEnum.CompetitorBibNumber);
                    }
                    else
                    {
                        eventObj.RaceNumberType = RaceNumberType.GetRaceNumberType(RaceNumberType.RaceNumberTypeEnum.RaceNumber);
                    }
                    eventObj.Name = eventRow.GetString("Name");
                    eventObj.Date = eventRow.GetDate("Date").Value;
                    eventObj.UseAllocatedStartTimes = false;
                    eventObj.ControlNamingModel = ControlNamingModel.GetControlNamingModel(ControlNamingModel.ControlNamingModelEnum.DescriptionOnly);
                    break;
                case TypeV2.TeamResultSheet:
                    // XML.loadDocumentFromString parses the stage's Config column.
                    stageSettingsDOM = XML.loadDocumentFromString(eventRow.GetString("Config"));
                    eventObj.IsRelay = false;
                    // Built from the two stage columns as "number - name", for example "2 -
                    // Forest".
                    eventObj.Name = eventRow.GetString("StageNumber") + " - " + eventRow.GetString("StageName");
                    if (eventRow.GetDateTime("StartTime").HasValue)
                    {
                        eventObj.Date = new Date(eventRow.GetDateTime("StartTime").Value);
                    }
                    else
                    {
                        //This was found necessary because the DB contained some club champs, with StartTime not set
                        eventObj.Date = combinedEvent.Date;
                    }
                    eventObj.MaxDuration = (MaxDuration)(eventRow.GetInteger("MaxDuration").Value);
                    eventObj.EarliestPunch = TimeSpan.Zero;
                    // The earliest accepted punch is the start's time of day minus
                    // EarliestPunchBeforeStartOffset. For example, a 10:00 start with offset
                    // 00:30:00 gives 09:30. Stages without a start time, or with the
                    // TwentyFourCards duration, keep TimeSpan.Zero.
                    if (eventRow.GetDateTime("StartTime").HasValue && eventObj.MaxDuration != MaxDuration.TwentyFourCards)
                    {
                        TimeSpan earliestPunch = eventRow.GetDateTime("StartTime").Value.TimeOfDay;
                        // XmlElement.GetAttribute returns an empty string for a missing attribute,
                        // which skips the subtraction. A StageSettings element must exist, or
                        // indexing its attributes fails.
                        string earlierBy = stageSettingsDOM.DocumentElement["StageSettings"].GetAttribute("EarliestPunchBeforeStartOffset");
                        if (earlierBy != null && earlierBy.Length > 0)
                        {
                            // TimeSpan.Parse throws FormatException on an offset it cannot read,
                            // which ends the import.
                            earliestPunch -= TimeSpan.Parse(earlierBy);
                        }
                        eventObj.EarliestPunch = earliestPunch;
                    }
                    // Only the exact lower-case text "true" marks a manual stage, which has no
                    // cards and no downloads.
                    if (stageSettingsDOM.DocumentElement["StageSettings"].GetAttribute("ManualStage") == "true")
                    {
                        eventObj.TeamResultSheetNumberCards = 0;
                        eventObj.NumberDownloads = NumberDownloads.Zero;
                    }
                    else
                    {
                        // A stage whose cards are downloaded more than once is imported with many
                        // downloads.
                        eventObj.NumberDownloads = eventRow.GetInteger("NumDownloadsPerCard").Value > 1 ? NumberDownloads.Many : NumberDownloads.One;
                        string teamMembers = stageSettingsDOM.DocumentElement["StageSettings"].GetAttribute("TeamMembers");
                        // An absent or empty TeamMembers attribute leaves the card count null; a
                        // number sets it. int.Parse throws on text that is not a number.
                        if (string.IsNullOrEmpty(teamMembers))
                        {
                            eventObj.TeamResultSheetNumberCards = null;
                        }
                        else
                        {
                            eventObj.TeamResultSheetNumberCards = int.Parse(teamMembers);
                            if (eventObj.TeamResultSheetNumberCards == 0)
                            {
                                //Zero download version of a Team Result Sheet, but different format
                                eventObj.NumberDownloads = NumberDownloads.Zero;
                            }
                        }
                    }
                    // Result sheet stages never use non-download data or card reuse. They count
                    // team race numbers and name controls by description only.
                    eventObj.UseNonDownloadData = UseNonDownloadData.No;
                    eventObj.AllowCardReuse = false;
                    eventObj.RaceNumberType = RaceNumberType.GetRaceNumberType(RaceNumberType.RaceNumberTypeEnum.RaceNumber);
                    eventObj.Card5Allowed = eventObj.MaxDuration == MaxDuration.TwelveHour || eventObj.MaxDuration == MaxDuration.Card5NonBytesOnly;
                    eventObj.ControlNamingModel = ControlNamingModel.GetControlNamingModel(ControlNamingModel.ControlNamingModelEnum.DescriptionOnly);
                    eventObj.UseAllocatedStartTimes = false;
                    // Stage notes, when present, become the text printed on splits.
                    if (stageSettingsDOM.DocumentElement["StageNotes"] != null)
                    {
                        eventObj.SplitsAdvertising = stageSettingsDOM.DocumentElement["StageNotes"].InnerText;
                    }
                    eventObj.LazyPunching = true;
                    // The PunchWindow attribute is required. GetAttribute returns an empty string
                    // when it is missing, and TimeSpan.Parse then throws.
                    eventObj.PunchWindow = TimeSpan.Parse(stageSettingsDOM.DocumentElement["StageSettings"].GetAttribute("PunchWindow"));
                    eventObj.IgnorePunchesNotFromThisEvent = true;
                    // A plain substring search of the whole stage XML. If category-specific
                    // settings appear anywhere and the CombinedEvent has no category type, an
                    // unrestricted category config is added and the CombinedEvent is saved again.
                    if (stageSettingsDOM.InnerXml.Contains("AppliesToCategory") && eventObj.CombinedEvent.CategoryType == null)
                    {
                        eventObj.CombinedEvent.CategoryTypeConfig = CategoryTypeConfigHelper.CreateNoRestrictionConfig(false);
                        SaveSimple(eventObj.CombinedEvent);
                    }
                    break;
            }

            // The Event must be saved before the controls, courses and classes below, which refer
            // to it.
            SaveSimple(eventObj);

            // These locals are filled by the type-specific branch below and read later. The class
            // lookups feed ImportEntries, and the sprinter values feed ImportNonDownloadPunches
            // and the Recalc call.
            Dictionary<Guid, Class> classLookup = null;
            Dictionary<int, Class> lappedEnduroClassLookup = null;
            Class teamResultSheetClass = null;
            bool sprinterStationsAdded = false;
            int? sprinterStartCode = null;
            int? sprinterFinishCode = null;

            switch (typeV2)
            {
                case TypeV2.AutoDownload:
                    // Maps v2 ControlMaster IDs to the new objects so course controls can be
                    // linked to them. The second list collects the IDs of controls flagged for
                    // live-event SMS.
                    Dictionary<Guid, ControlMaster> controlLookup = new Dictionary<Guid, ControlMaster>();
                    List<Guid> liveEventSMSControlMasters = new List<Guid>();
                    foreach (DatabaseV2.DataRow controlRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM ControlMaster WHERE EventID = " + v2.Parameter("EventID"), new DataParameter("EventID", eventRow.GetGuid("ID").Value)))
                    {
                        ControlMaster controlMaster = new ControlMaster(eventObj, false);
                        controlLookup.Add(controlRow.GetGuid("ID").Value, controlMaster);
                        controlMaster.PublishedCode = controlRow.GetString("PublishedCode");
                        controlMaster.Description = controlRow.GetString("Description");
                        controlMaster.ShortDescription = controlRow.GetString("ShortDescription");
                        controlMaster.InterimResults = controlRow.GetBoolean("RadioControl").Value;
                        // Only xPos is tested, so yPos must be non-null whenever xPos is set.
                        if (controlRow.GetDouble("xPos").HasValue)
                        {
                            controlMaster.LonLat = new PointDouble(controlRow.GetDouble("xPos").Value, controlRow.GetDouble("yPos").Value);
                        }
                        List<ControlMasterConfig.Station> stations = new List<ControlMasterConfig.Station>();
                        // Reads up to five station slots from the StationMode and ElectronicCode
                        // columns numbered 1 to 5. A slot is skipped only when both columns are
                        // null; a slot with a code but no mode keeps its mode unset.
                        for (int i = 1; i <= 5; i++)
                        {
                            if (controlRow.GetInteger("StationMode" + i.ToString()).HasValue == false && controlRow.GetInteger("ElectronicCode" + i.ToString()).HasValue == false)
                            {
                                continue;
                            }
                            ControlMasterConfig.Station station = new ControlMasterConfig.Station();
                            if (controlRow.GetInteger("StationMode" + i.ToString()).HasValue)
                            {
                                station.StationMode = (StationMode)(controlRow.GetInteger("StationMode" + i.ToString()).Value);
                            }
                            station.ElectronicCode = controlRow.GetInteger("ElectronicCode" + i.ToString());
                            stations.Add(station);
                        }
                        controlMaster.StationsConfig = stations.ToArray();
                        SaveSimple(controlMaster);
                        
                        // A control with an SMS number and a station type also gets a telemetry
                        // device, and that device's stored receipts are imported straight away.
                        if (string.IsNullOrEmpty(controlRow.GetString("SMSNumber")) == false && controlRow.GetInteger("GPPStationType").HasValue)
                        {
                            TelemetryDevice telemetryDevice = new TelemetryDevice(eventObj);
                            telemetryDevice.Type = (TelemetryDevice.DeviceType)controlRow.GetInteger("GPPStationType").Value;
                            telemetryDevice.SerialNumber = controlRow.GetString("SMSNumber");
                            telemetryDevice.Description = controlRow.GetString("Description");
                            SaveSimple(telemetryDevice);

                            ImportReceipts(telemetryDevice, eventRow.GetGuid("ID").Value);
                        }

                        // Remembers the v2 ID so that each course control using this control
                        // master is later flagged for live updates.
                        if (controlRow.GetBoolean("LiveEventSMS").Value)
                        {
                            liveEventSMSControlMasters.Add(controlRow.GetGuid("ID").Value);
                        }
                    }
                    // Keyed by v2 Class ID. When a course has no classes, its default class is
                    // keyed by the course's own v2 ID, which is why ImportEntries tries ClassID
                    // first and then CourseID.
                    Dictionary<System.Guid, Class> classLookupThing = new Dictionary<System.Guid, Class>();
                    classLookup = classLookupThing;
                    // A single "S" start control shared by all courses of this event. It is
                    // created only when a variant first needs a start that the source did not
                    // have.
                    ControlMaster v2StartControlMaster = null;
                    // Lists the control masters that some course uses. On live-monitored events,
                    // every control not in this list is turned into a stop control afterwards.
                    List<ControlMaster> controlMastersUsed = new List<ControlMaster>();
                    foreach (DatabaseV2.DataRow courseRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Course WHERE EventID = " + v2.Parameter("EventID"), new DataParameter("EventID", eventRow.GetGuid("ID").Value)))
                    {
                        // Converted for each course so that mass-start entries can take this
                        // course's MassStartTime. The converted array is shared by the course's
                        // start controls.
                        GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] timePrecedenceOverall = TimePrecedenceHelper.ConvertOldStartTimePrecedence(eventRow.GetInteger("StartTimePrecedence").Value, eventRow.GetBoolean("UseStartTimeAllocation").Value, eventRow.GetBoolean("UniqueStartTimes").Value);
                        TimeSpan? massStartTime = courseRow.GetTime("MassStartTime");
                        if (massStartTime.HasValue)
                        {
                            foreach (GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence CourseControlTimePrecedence in timePrecedenceOverall)
                            {
                                if (CourseControlTimePrecedence.Source == TimePrecedence.Mass)
                                {
                                    CourseControlTimePrecedence.MassStartTime = courseRow.GetTime("MassStartTime").Value;
                                }
                            }
                        }

                        Course course = new Course(eventObj);
                        course.Name = courseRow.GetString("Name");
                        int v2CourseCheckingType = courseRow.GetInteger("CourseCheckingType").Value;
                        // Live-monitored events use the live monitor result method unless the name
                        // matches IsLemRaceName. Otherwise checking types 2 and 6 give Points and
                        // every other type gives Time.
                        if (eventRow.GetBoolean("LiveEventMonitoring").Value && IsLemRaceName(eventObj.Name) == false)
                        {
                            course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.LiveEventMonitor, false, false);
                        }
                        else
                        {
                            course.ResultMethodExtraOptions = new ResultMethodExtraOptions(v2CourseCheckingType == 2 || v2CourseCheckingType == 6 ? ResultMethod.Points : ResultMethod.Time, false, false);
                        }
                        course.MeasurementsRaw = courseRow.GetString("Measurements");
                        SaveSimple(course);

                        // Groups course controls by VariationName, with null treated as an empty
                        // name, so each group becomes one CourseVariant. Within a group the rows
                        // keep the query's Number order.
                        Dictionary<string, List<DatabaseV2.DataRow>> byVariant = new Dictionary<string, List<DatabaseV2.DataRow>>();

                        foreach (DatabaseV2.DataRow courseControlRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM CourseControl WHERE CourseID = " + v2.Parameter("CourseID") + " ORDER BY Number", new DataParameter("CourseID", courseRow.GetGuid("ID").Value)))
                        {
                            string variantName = courseControlRow.GetString("VariationName") ?? string.Empty;
                            if (byVariant.ContainsKey(variantName) == false)
                            {
                                byVariant.Add(variantName, new List<DatabaseV2.DataRow>());
                            }
                            byVariant[variantName].Add(courseControlRow);
                        }
                        foreach (string variantName in byVariant.Keys)
                        {
                            CourseVariant courseVariant = new CourseVariant(course, false);
                            courseVariant.VariantName = variantName;
                            // Each variant starts from the course-level checking configuration
                            // stored on the v2 course row.
                            courseVariant.CourseCheckingConfigRaw = courseRow.GetString("CourseCheckingConfig");
                            if (v2CourseCheckingType != 6)
                            {
                                //Old v2 database had these, but not multidisc status
                                courseVariant.CourseCheckingConfig.MultiDisciplineScoreConfig = null;
                            }

                            // Both flags are reset for each variant. addTransitionNextRow shifts
                            // numbers after a converted start, and isStart records that the
                            // variant already has a number-0 control.
                            bool addTransitionNextRow = false;
                            bool isStart = false;
                            for (int i = 0; i < byVariant[variantName].Count; i++)
                            {
                                DatabaseV2.DataRow courseControlRow = byVariant[variantName][i];
                                int number = courseControlRow.GetInteger("Number").Value;
                                int? publishedNumber = courseControlRow.GetInteger("PublishedNumber");
                                // With sub-stage reporting, the first row numbered 1 becomes the
                                // start (0), the last row becomes the finish (1000), and the rows
                                // in between shift down by one. For example, numbers 1,2,3,4
                                // become 0,1,2,1000. A published number that matched the old
                                // number follows the shift.
                                if ((eventRow.GetInteger("UseSubStageReporting") & 2) > 0)
                                {
                                    if (i == 0 && number == 1)
                                    {
                                        number = 0;
                                        publishedNumber = null;
                                        addTransitionNextRow = true;
                                    }
                                    else if (i == (byVariant[variantName].Count - 1))
                                    {
                                        number = 1000;
                                        publishedNumber = null;
                                    }
                                    else if (addTransitionNextRow)
                                    {
                                        number--;
                                        if (publishedNumber.HasValue && publishedNumber.Value == number + 1)
                                        {
                                            publishedNumber = number;
                                        }
                                    }
                                }

                                // When the first numbered control arrives and no start exists yet,
                                // a start course control numbered 0 is added to this variant. It
                                // uses the shared "S" control and the overall start precedence.
                                if (number > 0 && isStart == false)
                                {
                                    //Add Transition
                                    if (v2StartControlMaster == null)
                                    {
                                        // Created once per event and saved immediately, so later
                                        // course variants link to the same record.
                                        v2StartControlMaster = new ControlMaster(eventObj, false);
                                        v2StartControlMaster.PublishedCode = "S";
                                        v2StartControlMaster.Description = "Start";
                                        SaveSimple(v2StartControlMaster);
                                    }
                                    CourseControl courseControl = new CourseControl(courseVariant, false);
                                    courseControl.ControlMaster = v2StartControlMaster;
                                    courseControl.Number = 0;
                                    courseControl.TimePrecedence = timePrecedenceOverall;
                                    isStart = true;
                                }
                                GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] timePrecedence;
                                // Picks how this course control's time is found. A start uses the
                                // overall start precedence, a finish uses the converted finish
                                // precedence, and other controls use a mass restart time when one
                                // is set, or otherwise a punching precedence with priority Never.
                                switch (number)
                                {
                                    case 0://Start Transition
                                        timePrecedence = timePrecedenceOverall;
                                        break;
                                    case 1000://Finish Transition
                                        timePrecedence = TimePrecedenceHelper.ConvertOldFinishTimePrecedence(eventRow.GetInteger("FinishTimePrecedence").Value);
                                        break;
                                    default:
                                        TimeSpan? massRestartTime = courseControlRow.GetTime("MassRestartTime");
                                        if (massRestartTime.HasValue == false)
                                        {
                                            timePrecedence = new GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] { TimePrecedenceHelper.CreatePunchingPrecedence(GaldaVio.SiTimingBase.CourseControlConfig.TimePrecedencePriority.Never) };
                                        }
                                        else
                                        {
                                            GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence CourseControlTimePrecedence = TimePrecedenceHelper.CreatePrecedence(TimePrecedence.Mass);
                                            CourseControlTimePrecedence.MassStartTime = courseControlRow.GetTime("MassRestartTime").Value;
                                            timePrecedence = new GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] { CourseControlTimePrecedence };
                                        }
                                        break;
                                }
                                CourseControl courseControlObj = new CourseControl(courseVariant, courseControlRow.GetString("CourseControlCheckingConfig"), timePrecedence);
                                // The referenced control master must be one of this event's v2
                                // controls; an unknown ID throws KeyNotFoundException.
                                courseControlObj.ControlMaster = controlLookup[courseControlRow.GetGuid("ControlMasterID").Value];
                                courseControlObj.Number = number;
                                courseControlObj.PublishedNumber = publishedNumber;
                                // ControlTypeNew and ExcludeFromTime are cast straight to enums,
                                // with no range check.
                                courseControlObj.ControlType = (ControlType)courseControlRow.GetInteger("ControlTypeNew").Value;
                                courseControlObj.ExcludeFromTime = (CourseControl.LegTimeExcluded)(courseControlRow.GetInteger("ExcludeFromTime").Value);
                                courseControlObj.ExcludedLimit = courseControlRow.GetTime("ExcludedLimit");
                                courseControlObj.MissedPenalty = courseControlRow.GetTime("MissedPenalty");
                                courseControlObj.Discipline = courseControlRow.GetString("Discipline");
                                courseControlObj.VisitedBonus = courseControlRow.GetTime("VisitedBonus");
                                courseControlObj.Activities = CourseControl.ActivitiesConstants.Split(courseControlRow.GetString("SubStages"));
                                courseControlObj.Description = courseControlRow.GetString("Description");
                                courseControlObj.HideControlResults = courseControlRow.GetBoolean("LiveEventHideControl").Value;

                                // Only the finish control of a Points course gets a time limit,
                                // and only when ScoreMinutes is set. Its penalty and bonus rows
                                // are read in IsBonus, then SecondsFrom order.
                                if (course.ResultMethod == ResultMethod.Points)
                                {
                                    if (courseControlObj.Number == 1000)
                                    {
                                        if (courseRow.GetInteger("ScoreMinutes").HasValue)
                                        {
                                            courseControlObj.TimeLimitConfig = new GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimeLimit();
                                            courseControlObj.TimeLimitConfig.TimeLimit = TimeSpan.FromMinutes(courseRow.GetInteger("ScoreMinutes").Value);
                                            List<GaldaVio.SiTimingBase.CourseControlConfig.CourseControlScorePenalty> penalties = new List<GaldaVio.SiTimingBase.CourseControlConfig.CourseControlScorePenalty>();
                                            foreach (DatabaseV2.DataRow scorePenaltyRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM ScorePenalty WHERE CourseID = " + v2.Parameter("CourseID") + " ORDER BY IsBonus, SecondsFrom", new DataParameter("CourseID", courseRow.GetGuid("ID").Value)))
                                            {
                                                GaldaVio.SiTimingBase.CourseControlConfig.CourseControlScorePenalty scorePenalty = new GaldaVio.SiTimingBase.CourseControlConfig.CourseControlScorePenalty();
                                                scorePenalty.IsBonus = scorePenaltyRow.GetBoolean("IsBonus").Value;
                                                if (scorePenaltyRow.GetInteger("SecondsFrom").HasValue)
                                                {
                                                    // The v2 start second is moved back by one. For
                                                    // example, SecondsFrom 61 becomes a From of 60
                                                    // seconds. A null start means the band starts at
                                                    // zero.
                                                    scorePenalty.From = TimeSpan.FromSeconds(scorePenaltyRow.GetInteger("SecondsFrom").Value - 1);
                                                }
                                                else
                                                {
                                                    scorePenalty.From = TimeSpan.Zero;
                                                }
                                                if (scorePenaltyRow.GetInteger("SecondsTo").HasValue)
                                                {
                                                    scorePenalty.To = TimeSpan.FromSeconds(scorePenaltyRow.GetInteger("SecondsTo").Value);
                                                }
                                                if (scorePenaltyRow.GetInteger("SecondsInterval").HasValue)
                                                {
                                                    scorePenalty.Repeat = TimeSpan.FromSeconds(scorePenaltyRow.GetInteger("SecondsInterval").Value);
                                                }
                                                scorePenalty.PointsLostOrGained = scorePenaltyRow.GetInteger("PointsLost") == null ? null : (decimal?)(scorePenaltyRow.GetInteger("PointsLost").Value);
                                                if (scorePenalty.IsBonus)
                                                {
                                                    // A bonus row is given the largest possible points
                                                    // requirement.
                                                    scorePenalty.PointsRequired = decimal.MaxValue;
                                                }
                                                penalties.Add(scorePenalty);
                                            }
                                            // An empty penalty list leaves the time limit without
                                            // any penalty bands.
                                            if (penalties.Count > 0)
                                            {
                                                courseControlObj.TimeLimitConfig.CourseControlScorePenalty = penalties.ToArray();
                                            }
                                        }
                                    }
                                }

                                if (liveEventSMSControlMasters.Contains(courseControlRow.GetGuid("ControlMasterID").Value))
                                {
                                    courseControlObj.LiveEventUpdate = true;
                                }

                                if (number == 0)
                                {
                                    isStart = true;
                                }
                                if (controlMastersUsed.Contains(courseControlObj.ControlMaster) == false)
                                {
                                    controlMastersUsed.Add(courseControlObj.ControlMaster);
                                }
                                // On live-monitored events, the control at v2 number 1000 becomes
                                // a stop control. This tests the original column value, not the
                                // renumbered one.
                                if (eventRow.GetBoolean("LiveEventMonitoring").Value)
                                {
                                    if (courseControlRow.GetInteger("Number").Value == 1000)
                                    {
                                        if (courseControlObj.ControlMaster.StopControl == false)
                                        {
                                            courseControlObj.ControlMaster.StopControl = true;
                                            SaveSimple(courseControlObj.ControlMaster);
                                        }
                                    }
                                }

                                // With sub-stage reporting, each intermediate control that counts
                                // towards time reports interim results. The control master is
                                // saved at most once for this change, because the test requires
                                // the flag to be off first.
                                if ((eventRow.GetInteger("UseSubStageReporting") & 2) > 0 && number > 0 && number < 1000 && courseControlObj.ExcludeFromTime == CourseControl.LegTimeExcluded.Include && courseControlObj.ControlMaster.InterimResults == false)
                                {
                                    courseControlObj.ControlMaster.InterimResults = true;
                                    SaveSimple(courseControlObj.ControlMaster);
                                }
                                // On live-monitored events, every non-start control not hidden
                                // from results reports interim results.
                                if (eventRow.GetBoolean("LiveEventMonitoring").Value && number > 0)
                                {
                                    if (courseControlRow.GetBoolean("LiveEventHideControl").Value == false && courseControlObj.ControlMaster.InterimResults == false)
                                    {
                                        courseControlObj.ControlMaster.InterimResults = true;
                                        SaveSimple(courseControlObj.ControlMaster);
                                    }
                                }

                                // When the start precedence includes Sprinter and the control has
                                // no sprinter stations, its Start stations become PrimeStart and
                                // their code is remembered. If several stations qualify, the last
                                // code found wins. The code later fills in missing control codes
                                // on read-error punches, and sprinterStationsAdded triggers an
                                // event Recalc after the punches are imported.
                                if (courseControlObj.Number == 0 && TimePrecedenceHelper.ContainsSource(courseControlObj.TimePrecedence, TimePrecedence.Sprinter) && courseControlObj.ControlMaster.SprinterStations.Length == 0)
                                {
                                    //Convert start stations to sprinter start stations
                                    sprinterStationsAdded = true;
                                    foreach (ControlMasterConfig.Station station in courseControlObj.ControlMaster.StationsConfig)
                                    {
                                        if (station.StationMode.HasValue && station.StationMode.Value == StationMode.Start)
                                        {
                                            station.StationMode = StationMode.PrimeStart;
                                            if (station.ElectronicCode.HasValue)
                                            {
                                                sprinterStartCode = station.ElectronicCode;
                                            }
                                        }
                                    }
                                    SaveSimple(courseControlObj.ControlMaster);
                                }
                                // The same conversion as the start, for the finish: Finish
                                // stations become PrimeEnd and their code is kept for
                                // ImportNonDownloadPunches.
                                if (courseControlObj.Number == 1000 && TimePrecedenceHelper.ContainsSource(courseControlObj.TimePrecedence, TimePrecedence.Sprinter) && courseControlObj.ControlMaster.SprinterStations.Length == 0)
                                {
                                    //Convert finish stations to sprinter finish stations
                                    sprinterStationsAdded = true;
                                    foreach (ControlMasterConfig.Station station in courseControlObj.ControlMaster.StationsConfig)
                                    {
                                        if (station.StationMode.HasValue && station.StationMode.Value == StationMode.Finish)
                                        {
                                            station.StationMode = StationMode.PrimeEnd;
                                            if (station.ElectronicCode.HasValue)
                                            {
                                                sprinterFinishCode = station.ElectronicCode;
                                            }
                                        }
                                    }
                                    SaveSimple(courseControlObj.ControlMaster);
                                }

                                // Start and finish controls cannot be free-order or optional. Each
                                // bit is tested before the XOR, so the XOR only clears bits that
                                // are set. For example, Optional|FreeOrder becomes None.
                                if (courseControlObj.Number == 0 || courseControlObj.Number == 1000)
                                {
                                    if ((courseControlObj.ControlType & ControlType.FreeOrder) > 0)
                                    {
                                        courseControlObj.ControlType = courseControlObj.ControlType ^ ControlType.FreeOrder;
                                    }
                                    if ((courseControlObj.ControlType & ControlType.Optional) > 0)
                                    {
                                        courseControlObj.ControlType = courseControlObj.ControlType ^ ControlType.Optional;
                                    }
                                }
                            }
                        }

                        // The course controls are only built in memory by the loop above. This
                        // single transaction saves the course together with all its variants and
                        // controls.
                        Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
                        {
                            course.SaveAndVariants(transaction);
                        };
                        v4.RunTransaction(transactionDataChanges, null, LogException);

                        bool classesAdded = false;
                        // Each v2 class on this course becomes a Class linked to the course and is
                        // added to the lookup under its v2 ID.
                        foreach (DatabaseV2.DataRow classRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Class WHERE CourseID = " + v2.Parameter("CourseID"), new DataParameter("CourseID", courseRow.GetGuid("ID").Value)))
                        {
                            Class classObj = new Class(eventObj);
                            classObj.Course = course;
                            classObj.Name = classRow.GetString("Name");
                            SaveSimple(classObj);
                            classLookup.Add(classRow.GetGuid("ID").Value, classObj);
                            classesAdded = true;
                        }
                        // A course without classes gets a default class, keyed by the v2 course
                        // ID.
                        if (classesAdded == false)
                        {
                            Class classObj = Class.CreateDefaultClass(course);
                            SaveSimple(classObj);
                            classLookup.Add(courseRow.GetGuid("ID").Value, classObj);
                        }

                        foreach (DatabaseV2.DataRow awardLevelRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM AwardLevel WHERE CourseID = " + v2.Parameter("CourseID"), new DataParameter("CourseID", courseRow.GetGuid("ID").Value)))
                        {
                            // Award levels on a course that is not time-based are logged but still
                            // imported.
                            if (course.ResultMethod != ResultMethod.Time)
                            {
                                LogException(new ApplicationException("Course is not time based and award levels exist!"));
                            }
                            AwardLevel awardLevel = new AwardLevel(course);
                            // Only "M" maps to male; any other value, including null, is imported
                            // as female. AgeFrom, AgeTo and Time must be non-null.
                            if (awardLevelRow.GetString("Sex") == "M")
                            {
                                awardLevel.Gender = Gender.Male;
                            }
                            else
                            {
                                awardLevel.Gender = Gender.Female;
                            }
                            awardLevel.AgeFrom = new int?(awardLevelRow.GetInteger("AgeFrom").Value);
                            awardLevel.AgeTo = new int?(awardLevelRow.GetInteger("AgeTo").Value);
                            awardLevel.Time = awardLevelRow.GetTime("Time").Value;
                            awardLevel.Standard = awardLevelRow.GetString("Standard");
                            SaveSimple(awardLevel);
                        }
                    }
                    // On live-monitored events, control masters that no course uses are marked as
                    // stop controls.
                    if (eventRow.GetBoolean("LiveEventMonitoring").Value)
                    {
                        foreach (ControlMaster controlMaster in controlLookup.Values)
                        {
                            if (controlMastersUsed.Contains(controlMaster) == false)
                            {
                                controlMaster.StopControl = true;
                                SaveSimple(controlMaster);
                            }
                        }
                    }
                    break;
                case TypeV2.LappedEnduro:
                    {
                        // Keyed by team size. Each class below stands for teams of one rider
                        // count, and ImportEntries chooses the class from the entry's competitor
                        // count.
                        Dictionary<int, Class> lookup = new Dictionary<int, Class>();
                        lappedEnduroClassLookup = lookup;
                        ControlMaster startControlMaster = null;
                        // A RequireRejoin value of 2 adds a separate start control with code STA.
                        // With any other value the rejoin control itself serves as the start.
                        if (eventRow.GetInteger("RequireRejoin").Value == 2)
                        {
                            startControlMaster = new ControlMaster(eventObj, false);
                            startControlMaster.PublishedCode = "STA";
                            SaveSimple(startControlMaster);
                        }
                        // The lap, rejoin and stopped controls each get one Normal station whose
                        // code comes from the event row. The stopped control is the stop control.
                        ControlMaster lapControlMaster = new ControlMaster(eventObj, false);
                        lapControlMaster.PublishedCode = eventRow.GetInteger("LapCode").Value.ToString();
                        lapControlMaster.Description = "Lap";
                        lapControlMaster.AddStation(new StationConfigCourse(StationMode.Normal, eventRow.GetInteger("LapCode").Value));
                        SaveSimple(lapControlMaster);
                        ControlMaster lapRejoinControlMaster = new ControlMaster(eventObj, false);
                        lapRejoinControlMaster.PublishedCode = eventRow.GetInteger("RejoinCode").Value.ToString();
                        lapRejoinControlMaster.AddStation(new StationConfigCourse(StationMode.Normal, eventRow.GetInteger("RejoinCode").Value));
                        lapRejoinControlMaster.Description = "Rejoin";
                        SaveSimple(lapRejoinControlMaster);
                        ControlMaster lapFinishControlMaster = new ControlMaster(eventObj, false);
                        lapFinishControlMaster.PublishedCode = eventRow.GetInteger("StoppedCode").Value.ToString();
                        lapFinishControlMaster.Description = "Stopped";
                        lapFinishControlMaster.AddStation(new StationConfigCourse(StationMode.Normal, eventRow.GetInteger("StoppedCode").Value));
                        lapFinishControlMaster.StopControl = true;
                        SaveSimple(lapFinishControlMaster);

                        Course course = new Course(eventObj);
                        course.Name = "Lap";
                        course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Laps, false, false);
                        SaveSimple(course);

                        CourseVariant courseVariant = new CourseVariant(course, false);
                        // The single variant has one lap section, whose minimum lap time is given
                        // in whole minutes.
                        courseVariant.CourseCheckingConfig.LapConfig = new CourseCheckingConfig.LapConfig[1];
                        courseVariant.CourseCheckingConfig.LapConfig[0] = new CourseCheckingConfig.LapConfig();
                        courseVariant.CourseCheckingConfig.LapConfig[0].LapSectionName = "Laps";
                        courseVariant.CourseCheckingConfig.LapConfig[0].MinLapTime = TimeSpan.FromMinutes(eventRow.GetInteger("MinLapTime").Value);
                        // The next course-control number after the start, which is always number
                        // 0.
                        int counter = 1;
                        #region StartControl
                        CourseControl courseControl = new CourseControl(courseVariant, false);
                        // The start uses a mass start, at the event's StartTime when one is set.
                        GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence PunchingPrecedence = TimePrecedenceHelper.CreatePrecedence(TimePrecedence.Mass);
                        if (eventRow.GetTime("StartTime").HasValue)
                        {
                            PunchingPrecedence.MassStartTime = eventRow.GetTime("StartTime").Value;
                        }
                        courseControl.TimePrecedence = new GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] { PunchingPrecedence };
                        courseControl.Number = 0;
                        // With STA, the layout is 0 STA, then 1 rejoin, then 2 lap. Without it,
                        // the layout is 0 rejoin (as start), then 1 lap. LapTimeOnly excludes the
                        // rejoin leg from timing.
                        if (startControlMaster != null)
                        {
                            courseControl.ControlMaster = startControlMaster;
                            courseControl.ControlType = ControlType.None;

                            CourseControl readerControl = new CourseControl(courseVariant, false);
                            readerControl.Number = counter++;
                            readerControl.ControlMaster = lapRejoinControlMaster;
                            if (eventRow.GetInteger("RequireRejoin").Value == 0)
                            {
                                readerControl.ControlType = ControlType.Lap | ControlType.Possible | ControlType.Rejoin;
                            }
                            else
                            {
                                readerControl.ControlType = ControlType.Lap | ControlType.Rejoin;
                            }
                            if (eventRow.GetBoolean("LapTimeOnly").Value)
                            {
                                readerControl.ExcludeFromTime = CourseControl.LegTimeExcluded.Excluded;
                            }
                        }
                        else
                        {
                            courseControl.ControlMaster = lapRejoinControlMaster;
                            // RequireRejoin 0 adds Possible to the rejoin control's type; other
                            // values leave it as Lap|Rejoin.
                            if (eventRow.GetInteger("RequireRejoin").Value == 0)
                            {
                                courseControl.ControlType = ControlType.Lap | ControlType.Possible | ControlType.Rejoin;
                            }
                            else
                            {
                                courseControl.ControlType = ControlType.Lap | ControlType.Rejoin;
                            }
                        }
                        #endregion
                        #region RealControl
                        CourseControl realControl = new CourseControl(courseVariant, false);
                        realControl.Number = counter++;
                        realControl.ControlMaster = lapControlMaster;
                        realControl.ControlType = ControlType.Lap;
                        #endregion

                        // Saves the lap course, its variant and all three course controls
                        // together.
                        Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
                        {
                            course.SaveAndVariants(transaction);
                        };
                        v4.RunTransaction(transactionDataChanges, null, LogException);

                        // Creates one class per distinct team size, named by
                        // NumberCompetitorsSmart. For example, teams of 1 and 3 riders produce two
                        // classes, keyed 1 and 3.
                        foreach (DatabaseV2.DataRow classRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT RiderCount.Count FROM Team INNER JOIN " +
                            "(SELECT TeamID, Count(*) AS Count FROM Rider GROUP BY TeamID) AS RiderCount ON RiderCount.TeamID = Team.ID " +
                            "WHERE EventID = " + v2.Parameter("EventID") + " GROUP BY RiderCount.Count", new DataParameter("EventID", eventRow.GetGuid("ID").Value)))
                        {
                            Class classObj = new Class(eventObj);
                            classObj.Course = course;
                            classObj.Name = GaldaVio.Base.CommonFunctions.NumberCompetitorsSmart(classRow.GetInteger("Count").Value);
                            SaveSimple(classObj);
                            lookup.Add(classRow.GetInteger("Count").Value, classObj);
                        }
                    }
                    break;
                case TypeV2.TeamResultSheet:
                    {
                        // Result sheet stages have one course. It is time-based when the stage
                        // settings contain TimeSettings and points-based otherwise, and it keeps
                        // the whole StageSettings XML as its scoring configuration.
                        Course course = new Course(eventObj);
                        course.Name = "Course";
                        course.ResultMethodExtraOptions = new ResultMethodExtraOptions(stageSettingsDOM.DocumentElement["StageSettings"]["TimeSettings"] != null ? ResultMethod.Time : ResultMethod.Points, true, false);
                        course.ComplexScoringConfigRaw = "<CourseSettings>" + stageSettingsDOM.DocumentElement["StageSettings"].InnerXml + "</CourseSettings>";

                        CourseVariant courseVariant = new CourseVariant(course, false);
                        // The TimeOfDay of the full StartTime value is used here; the HasValue
                        // test only checks that the column is not null.
                        GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence PunchingPrecedence = TimePrecedenceHelper.CreatePrecedence(TimePrecedence.Mass);
                        if (eventRow.GetTime("StartTime").HasValue)
                        {
                            PunchingPrecedence.MassStartTime = eventRow.GetDateTime("StartTime").Value.TimeOfDay;
                        }
                        // Start controls try punching with priority Never first and then the mass
                        // start.
                        GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] commonTimePrecedence = new GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] { TimePrecedenceHelper.CreatePunchingPrecedence(GaldaVio.SiTimingBase.CourseControlConfig.TimePrecedencePriority.Never), PunchingPrecedence };

                        // A stage without downloads and without non-download data skips its
                        // Control elements and gets only an optional synthetic start.
                        bool noStartControlSpecified = course.Event.UseNonDownloadData == UseNonDownloadData.No && course.Event.NumberDownloads == NumberDownloads.Zero;
                        bool startControlSpecified = false;
                        if (noStartControlSpecified == false)
                        {
                            int number = 1;
                            // Reads every Control element in document order. Descriptions are cut
                            // to 50 characters.
                            foreach (XmlElement controlElement in stageSettingsDOM.DocumentElement.GetElementsByTagName("Control"))
                            {
                                string code = controlElement.GetAttribute("Code");
                                string description = controlElement.GetAttribute("Description") ?? string.Empty;
                                if (description.Length > 50)
                                {
                                    description = description.Substring(0, 50);
                                }

                                // Control masters are found by code within the event, so two
                                // elements with the same code share one control master.
                                ControlMaster controlObj = ControlMaster.FindOrCreate(course.Event, code);
                                controlObj.Description = description;
                                if (string.IsNullOrEmpty(controlElement.GetAttribute("PunchWindow")) == false)
                                {
                                    controlObj.PunchWindow = TimeSpan.Parse(controlElement.GetAttribute("PunchWindow"));
                                }
                                else
                                {
                                    controlObj.PunchWindow = null;
                                }
                                controlObj.Label = controlElement.GetAttribute("Label");
                                controlObj.ThreeLetterWord = controlElement.GetAttribute("ThreeLetterWord");
                                if (string.IsNullOrEmpty(controlElement.GetAttribute("NumberStations")) == false)
                                {
                                    controlObj.NumberStations = int.Parse(controlElement.GetAttribute("NumberStations"));
                                }
                                else
                                {
                                    controlObj.NumberStations = 1;
                                }
                                controlObj.StationFittingNotes = controlElement.GetAttribute("StationFittingNotes");
                                // Stations are added only to control masters created here. A
                                // numeric code gets a Normal station plus a Start or Finish
                                // station with the same code. A code starting with S gets a start
                                // station without a code, and one starting with F a finish
                                // station.
                                if (controlObj.IsNewRecord)
                                {
                                    int codeInt;
                                    if (int.TryParse(code, out codeInt))
                                    {
                                        controlObj.AddStation(new StationConfigCourse(StationMode.Normal, codeInt));
                                        if (controlElement["StartControl"] != null)
                                        {
                                            controlObj.AddStation(new StationConfigCourse(StationMode.Start, codeInt));
                                        }
                                        else if (controlElement["FinishControl"] != null)
                                        {
                                            controlObj.AddStation(new StationConfigCourse(StationMode.Finish, codeInt));
                                        }
                                    }
                                    else if (code.StartsWith("S"))
                                    {
                                        controlObj.AddStation(new StationConfigCourse(StationMode.Start));
                                    }
                                    else if (code.StartsWith("F"))
                                    {
                                        controlObj.AddStation(new StationConfigCourse(StationMode.Finish));
                                    }
                                }
                                SaveSimple(controlObj);

                                // Numbering follows element order: the StartControl element
                                // becomes 0, FinishControl becomes 1000, and the others are
                                // numbered 1, 2, 3 and so on. For example, Start, A, B, Finish
                                // become 0, 1, 2, 1000.
                                CourseControl courseControl = new CourseControl(courseVariant, false);
                                if (controlElement["StartControl"] != null)
                                {
                                    courseControl.Number = 0;
                                    courseControl.TimePrecedence = commonTimePrecedence;
                                    startControlSpecified = true;
                                    courseControl.ControlType = ControlType.Optional;
                                }
                                else if (controlElement["FinishControl"] != null)
                                {
                                    courseControl.Number = 1000;
                                    courseControl.TimePrecedence = new GaldaVio.SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] { TimePrecedenceHelper.CreatePunchingPrecedence(GaldaVio.SiTimingBase.CourseControlConfig.TimePrecedencePriority.Never) };
                                    courseControl.ControlType = ControlType.Optional | ControlType.FreeOrder;
                                }
                                else
                                {
                                    courseControl.Number = number++;
                                    courseControl.ControlType = ControlType.Optional | ControlType.FreeOrder;
                                }
                                courseControl.ControlMaster = controlObj;
                                courseControl.Description = description;
                                // NumberToPunch is set only when the attribute is present;
                                // int.Parse throws on text that is not a number.
                                if (string.IsNullOrEmpty(controlElement.GetAttribute("NumberToPunch")) == false)
                                {
                                    courseControl.NumberToPunch = int.Parse(controlElement.GetAttribute("NumberToPunch"));
                                }
                                // Each control keeps its own XML children as its scoring
                                // configuration.
                                courseControl.ComplexScoringConfigRaw = "<ControlSettings>" + controlElement.InnerXml + "</ControlSettings>";
                            }
                        }

                        // With no explicit start element, a start control with code STA is added.
                        // It is Optional when the stage skips controls and None otherwise, and it
                        // is marked with a StartControl element.
                        if (startControlSpecified == false)
                        {
                            ControlMaster controlMaster = ControlMaster.FindOrCreate(course.Event, "STA");
                            if (controlMaster.IsNewRecord)
                            {
                                controlMaster.Description = "Start";
                                controlMaster.ShortDescription = "Start";
                                SaveSimple(controlMaster);
                            }
                            CourseControl courseControl = new CourseControl(courseVariant, false);
                            courseControl.Number = 0;
                            courseControl.TimePrecedence = commonTimePrecedence;
                            if (noStartControlSpecified)
                            {
                                courseControl.ControlType = ControlType.Optional;
                            }
                            else
                            {
                                courseControl.ControlType = ControlType.None;
                            }
                            courseControl.ControlMaster = controlMaster;
                            courseControl.ComplexScoringConfigRaw = "<ControlSettings><StartControl/></ControlSettings>";
                        }

                        // Saves the stage course with its variant and course controls before any
                        // device or class refers to them.
                        Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
                        {
                            course.SaveAndVariants(transaction);
                        };
                        v4.RunTransaction(transactionDataChanges, null, LogException);

                        // Runs after the course is saved. Each control with an Eider serial number
                        // gets a telemetry device, and its receipts are imported.
                        foreach (XmlElement controlElement in stageSettingsDOM.DocumentElement.GetElementsByTagName("Control"))
                        {
                            if (string.IsNullOrEmpty(controlElement.GetAttribute("EiderSerialNumber")) == false)
                            {
                                TelemetryDevice telemetryDevice = new TelemetryDevice(course.Event);
                                telemetryDevice.Type = TelemetryDevice.DeviceType.EiderNewServer;
                                telemetryDevice.SerialNumber = controlElement.GetAttribute("EiderSerialNumber");
                                telemetryDevice.Description = controlElement.GetAttribute("Description");
                                SaveSimple(telemetryDevice);

                                ImportReceipts(telemetryDevice, eventRow.GetGuid("ID").Value);
                            }
                        }

                        // One default class covers the whole stage; ImportEntries assigns it to
                        // every team's entry event.
                        teamResultSheetClass = Class.CreateDefaultClass(course);
                        SaveSimple(teamResultSheetClass);
                    }
                    break;
            }

            // Any event that takes downloads gets an "RDO" download control. It is a stop control
            // whose split is suppressed.
            if (eventObj.NumberDownloads != NumberDownloads.Zero)
            {
                //Add Download
                ControlMaster controlMaster = new ControlMaster(eventObj, false);
                controlMaster.PublishedCode = "RDO";
                controlMaster.Description = "Download";
                controlMaster.ShortDescription = "Download";
                controlMaster.AddStation(new StationConfigCourse(StationMode.Download));
                controlMaster.StopControl = true;
                controlMaster.SuppressSplit = true;
                SaveSimple(controlMaster);
            }

            // Adds Osprey devices that appear only in the receipts table.
            AddNotSpecificallyListedOpsreys(eventObj, eventRow.GetGuid("ID").Value);

            switch (typeV2)
            {
                case TypeV2.AutoDownload:
                    Dictionary<Guid, RelayTeam> relayTeamLookup = null;
                    // Relay classes and teams must exist before entries, because relay entries are
                    // found through their teams.
                    if (eventRow.GetBoolean("IsRelay").Value)
                    {
                        relayTeamLookup = ImportRelayClasses(eventObj, eventRow.GetGuid("ID").Value, classLookup);
                    }
                    // Entries are read in Disq DESC order. The event's StartTimeOffset is
                    // subtracted from download times, and the LiveEventMonitoring flag is passed
                    // on as areChangingToSoloMultiple.
                    ImportEntries(eventObj, eventRow.GetTime("StartTimeOffset"), combinedEventIdv2 != null, eventRow.GetBoolean("LiveEventMonitoring").Value, eventRow.GetGuid("ID").Value, classLookup, relayTeamLookup, DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Entry WHERE EventID = " + v2.Parameter("EventID") + " ORDER BY Disq DESC", new DataParameter("EventID", eventRow.GetGuid("ID").Value)));
                    break;
                case TypeV2.LappedEnduro:
                    ImportEntries(eventObj, null, combinedEventIdv2 != null, false, eventRow.GetGuid("ID").Value, lappedEnduroClassLookup, null, DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Team WHERE EventID = " + v2.Parameter("EventID"), new DataParameter("EventID", eventRow.GetGuid("ID").Value)));
                    break;
                case TypeV2.TeamResultSheet:
                    // Teams belong to the v2 combined event, not to a stage, so they are read by
                    // combinedEventIdv2 and every stage imports the same teams.
                    ImportEntries(eventObj, null, combinedEventIdv2 != null, false, eventRow.GetGuid("ID").Value, teamResultSheetClass, null, DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Team WHERE EventID = " + v2.Parameter("EventID"), new DataParameter("EventID", combinedEventIdv2)));
                    break;
            }

            switch (typeV2)
            {
                case TypeV2.AutoDownload:
                    // Each punch assigned to a mini mass start becomes a non-download punch. If it
                    // resolves to an SI-card, it is linked to that card, and the mini mass start
                    // is turned into a manual value on the card's entry event in the same
                    // transaction. MassStartTime must be non-null.
                    DatabaseV2.DataRow[] minimassStartRows = DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM MiniMassStart WHERE EventID = " + v2.Parameter("EventID"), new DataParameter("EventID", eventRow.GetGuid("ID").Value));
                    for (int i = 0; i < minimassStartRows.Length; i++)
                    {
                        DatabaseV2.DataRow miniMassStartRow = minimassStartRows[i];
                        foreach (DatabaseV2.DataRow punchRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Punch WHERE MiniMassStartID = " + v2.Parameter("MiniMassStartID"),
                            new DataParameter("MiniMassStartID", miniMassStartRow.GetGuid("ID").Value)))
                        {
                            DataRowPunch dataRowPunch = new DataRowPunch(punchRow);
                            GaldaVio.Base.PunchData clonedCode = new GaldaVio.Base.PunchData();
                            PunchDataHelper.CopyPunch(dataRowPunch, clonedCode);
                            NonDownloadPunch nonDownloadPunch = new NonDownloadPunch(eventObj, clonedCode);
                            nonDownloadPunch.Notes = punchRow.GetString("Notes");
                            Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
                            {
                                nonDownloadPunch.Save(transaction);
                                SiCard siCard = SiCardNonDownloadPunch.SiCardShouldBe(nonDownloadPunch);
                                if (siCard != null)
                                {
                                    new SiCardNonDownloadPunch(siCard, nonDownloadPunch).Save(transaction);
                                    ManualValueHelper.ConvertOldMiniMassStart(transaction, siCard.EntryEvent, miniMassStartRow.GetTime("MassStartTime").Value, miniMassStartRow.GetString("Name"), false);
                                }
                            };
                            v4.RunTransaction(transactionDataChanges, null, LogException);
                        }
                    }

                    // Then come the remaining punches that belong to no competitor and no mini
                    // mass start, in time order, with the sprinter codes found during course
                    // import.
                    ImportNonDownloadPunches(eventObj, eventRow.GetGuid("ID").Value, sprinterStartCode, sprinterFinishCode, DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Punch WHERE EventID = " + v2.Parameter("EventID") + " AND CompetitorID IS NULL AND MiniMassStartID IS NULL ORDER BY CalculatedTimeOfDay", new DataParameter("EventID", eventRow.GetGuid("ID").Value)));
                    // Recalculates the event when start or finish stations were converted to
                    // sprinter modes.
                    if (sprinterStationsAdded)
                    {
                        eventObj.Recalc(LogException, true);
                    }

                    break;
                case TypeV2.LappedEnduro:
                    ImportNonDownloadPunches(eventObj, eventRow.GetGuid("ID").Value, sprinterStartCode, sprinterFinishCode, DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Punch WHERE EventID = " + v2.Parameter("EventID"), new DataParameter("EventID", eventRow.GetGuid("ID").Value)));
                    break;
                case TypeV2.TeamResultSheet:
                    // Each estimate is matched to a team by race or bib number. Zero or several
                    // matches are logged and skipped; otherwise the estimate becomes a manual
                    // value and the entry event is saved.
                    foreach (DatabaseV2.DataRow estimateRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Estimate WHERE StageID = " + v2.Parameter("StageID"), new DataParameter("StageID", eventRow.GetGuid("ID").Value)))
                    {
                        EntryEvent[] entryEvents = EntryEvent.GetByRaceOrBibNumber(eventObj, estimateRow.GetInteger("TeamNumber").Value.ToString());
                        if (entryEvents.Length == 0 || entryEvents.Length > 1)
                        {
                            LogException(new ApplicationException("Cannot find team to bring in manual values."));
                        }
                        else
                        {
#pragma warning disable CS0618 // Type or member is obsolete
                            entryEvents[0].AddManualValue(ManualValueHelper.ConvertOldManualValue(entryEvents[0], estimateRow.GetString("Name"), estimateRow.GetString("Estimate")));
#pragma warning restore CS0618 // Type or member is obsolete
                            SaveSimple(entryEvents[0]);
                        }
                    }
                    bool recalcRequired = false;
                    // Each stage download is rebuilt by CreateDownload from its punches. It is
                    // saved with its punches and, when a matching SI-card exists, linked to it in
                    // the same transaction.
                    foreach (DatabaseV2.DataRow downloadRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Download WHERE StageID = " + v2.Parameter("StageID"), new DataParameter("StageID", eventRow.GetGuid("ID").Value)))
                    {
                        Download download = CreateDownload(eventObj, downloadRow.GetInteger("CardNumber").Value, downloadRow.GetDateTime("DownloadTime").Value, DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Punch WHERE DownloadID = " + v2.Parameter("DownloadID"), new DataParameter("DownloadID", downloadRow.GetGuid("ID").Value)));
                        Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
                        {
                            download.SaveAndPunches(transaction);
                            SiCard siCard = SiCardDownload.SiCardShouldBe(download);
                            if (siCard != null)
                            {
                                new SiCardDownload(siCard, download).Save(transaction);
                            }
                        };
                        v4.RunTransaction(transactionDataChanges, null, LogException);
                    }
                    // Then come the stage punches that are not part of any download.
                    ImportNonDownloadPunches(eventObj, eventRow.GetGuid("ID").Value, sprinterStartCode, sprinterFinishCode, DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Punch WHERE StageID = " + v2.Parameter("StageID") + " AND DownloadID IS NULL", new DataParameter("StageID", eventRow.GetGuid("ID").Value)));
                    if (recalcRequired)
                    {
                        teamResultSheetClass.Recalc(LogException);
                    }
                    break;
            }

            // Set only after every child record has been imported, and saved with a final save.
            eventObj.FinalForResults = true;
            SaveSimple(eventObj);
        }

        /// <summary>
        /// Finds each distinct Osprey mobile number in this event's receipts. Numbers that already
        /// have a device, such as ones created from control rows, are skipped; for the others a
        /// device is created and its receipts are imported.
        /// </summary>
        private void AddNotSpecificallyListedOpsreys(Event eventObj, Guid v2EventId)
        {
            foreach (DatabaseV2.DataRow dataRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT MobileNumber FROM OspreyReceipt WHERE EventID = " + v2.Parameter("EventID") + " AND StationType = " + v2.Parameter("StationType") + " GROUP BY MobileNumber",
                new DataParameter("EventID", v2EventId), new DataParameter("StationType", TelemetryDevice.DeviceType.Osprey)))
            {
                TelemetryDevice telemetryDevice = TelemetryDevice.GetBySerialNumber(eventObj, TelemetryDevice.DeviceType.Osprey, dataRow.GetString("MobileNumber"));
                if (telemetryDevice == null)
                {
                    telemetryDevice = new TelemetryDevice(eventObj);
                    telemetryDevice.Type = TelemetryDevice.DeviceType.Osprey;
                    telemetryDevice.SerialNumber = dataRow.GetString("MobileNumber");
                    SaveSimple(telemetryDevice);
                    ImportReceipts(telemetryDevice, v2EventId);
                }
            }
        }

        /// <summary>
        /// Copies every stored receipt for the device's event, type and serial number. A receipt
        /// with battery data gets extra info such as "Bat: 80 Charging:1"; the charging part
        /// appears only when that column is set.
        /// </summary>
        private void ImportReceipts(TelemetryDevice device, Guid v2EventId)
        {
            foreach (DatabaseV2.DataRow dataRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM OspreyReceipt WHERE EventID = " + v2.Parameter("EventID") + " AND StationType = " + v2.Parameter("StationType") + " AND MobileNumber = " + v2.Parameter("MobileNumber"),
                new DataParameter("EventID", v2EventId), new DataParameter("StationType", device.Type), new DataParameter("MobileNumber", device.SerialNumber)))
            {
                string extraInfo = null;
                if (dataRow.GetInteger("BatteryPercent").HasValue)
                {
                    extraInfo = "Bat: " + dataRow.GetInteger("BatteryPercent").Value.ToString();
                    if (dataRow.GetInteger("Charging").HasValue)
                    {
                        extraInfo += " Charging:" + dataRow.GetInteger("Charging").Value.ToString();
                    }
                }
                // A positive MessageType sets the packet's first flag. The Sent and Received
                // columns must both be non-null.
                TelemetryPacket telemetryPacket = new TelemetryPacket(dataRow.GetInteger("MessageType").Value > 0, dataRow.GetInteger("PacketNumber").Value, dataRow.GetDateTime("Sent").Value, dataRow.GetString("Raw"), null, null, extraInfo);
                TelemetryReceipt telemetryReceipt = TelemetryReceipt.ImportReceipt(device, telemetryPacket, dataRow.GetDateTime("Received").Value);
                SaveSimple(telemetryReceipt);
            }
        }

        /// <summary>
        /// Imports one entry or team row at a time: its competitors, then its Entry and EntryEvent,
        /// then SI-cards and downloads. classLookupThing depends on the shape: a Guid-keyed
        /// dictionary for AutoDownload, an int-keyed dictionary for LappedEnduro, and a single
        /// Class for TeamResultSheet.
        /// </summary>
        private void ImportEntries(Event eventObj, TimeSpan? v2ExternalOffset, bool isCombinedEventV2, bool areChangingToSoloMultiple, Guid v2EventId, object classLookupThing, Dictionary<Guid, RelayTeam> relayTeamLookup, DatabaseV2.DataRow[] entries)
        {
            foreach (DatabaseV2.DataRow dataRow in entries)
            {
                DatabaseV2.DataRow[] competitorRows;
                switch (typeV2)
                {
                    case TypeV2.AutoDownload:
                        // Competitor rows come from Competitor, Rider or TeamCard depending on the
                        // shape, always in TeamOrder.
                        competitorRows = DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Competitor WHERE EntryID = " + v2.Parameter("EntryID") + " ORDER BY TeamOrder",
                            new DataParameter("EntryID", dataRow.GetGuid("ID").Value));
                        break;
                    case TypeV2.LappedEnduro:
                        competitorRows = DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Rider WHERE TeamID = " + v2.Parameter("TeamID") + " ORDER BY TeamOrder",
                            new DataParameter("TeamID", dataRow.GetGuid("ID").Value));
                        break;
                    case TypeV2.TeamResultSheet:
                        competitorRows = DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM TeamCard WHERE TeamID = " + v2.Parameter("TeamID") + " ORDER BY TeamOrder",
                            new DataParameter("TeamID", dataRow.GetGuid("ID").Value));
                        break;
                    default:
                        throw new ArgumentException();
                }

                bool isTimeImportEvent = false;
                if (typeV2 == TypeV2.AutoDownload)
                {
                    // An AutoDownload entry named with exactly three space-separated parts that
                    // parse as an integer, a date and a time counts as a time import. It gets no
                    // Entry, EntryEvent or SiCard; only its downloads are imported, without any
                    // card link.
                    string[] teamNameBits = dataRow.GetString("Name").Split(' ');
                    int timeNo;
                    DateTime timeDateTime;
                    TimeSpan timeTimeSpan;
                    if (teamNameBits.Length == 3 && int.TryParse(teamNameBits[0], out timeNo) && DateTime.TryParse(teamNameBits[1], out timeDateTime) && TimeSpan.TryParse(teamNameBits[2], out timeTimeSpan))
                    {
                        isTimeImportEvent = true;
                    }
                }

                EntryEvent entryEvent;
                if (isTimeImportEvent)
                {
                    entryEvent = null;
                }
                else
                {
                    Entry entry = null;
                    int? raceNumberObj = null;
                    // The race number comes from the entry row, from the first rider (so a lapped
                    // team needs at least one rider), or from TeamNumber. Relay entries get a new
                    // maximum plus one instead.
                    if (eventObj.CombinedEvent.UseRaceNumbers)
                    {
                        switch (typeV2)
                        {
                            case TypeV2.AutoDownload:
                                if (relayTeamLookup != null)
                                {
                                    //Race number for entry not required - RaceNumber for RelayClass does that job
                                    raceNumberObj = Entry.MaxRaceNumber(eventObj.CombinedEvent) + 1;
                                }
                                else
                                {
                                    raceNumberObj = dataRow.GetInteger("RaceNumber").Value;
                                }
                                break;
                            case TypeV2.LappedEnduro:
                                raceNumberObj = competitorRows[0].GetInteger("RaceNumber").Value;
                                break;
                            case TypeV2.TeamResultSheet:
                                raceNumberObj = dataRow.GetInteger("TeamNumber").Value;
                                break;
                        }
                        if (isCombinedEventV2)
                        {
                            //This only works because the v2 CombinedEvent is definitely the first event
                            Entry[] raceNumberEntries = Entry.GetByRaceNumber(eventObj.CombinedEvent, raceNumberObj.Value);
                            // A race number that matches exactly one existing entry reuses it;
                            // zero or several matches create a new entry below.
                            if (raceNumberEntries.Length == 1)
                            {
                                entry = raceNumberEntries[0];
                            }
                        }
                    }
                    if (relayTeamLookup == null)
                    {
                        // Non-relay events copy the race number, and relay events take the next
                        // free number. The Entry is saved after its fields are mapped below.
                        if (entry == null)
                        {
                            entry = new Entry(eventObj.CombinedEvent);
                            if (eventObj.IsRelay == false)
                            {
                                entry.RaceNumber = raceNumberObj;
                            }
                            else
                            {
                                entry.RaceNumber = Entry.MaxRaceNumber(eventObj.CombinedEvent) + 1;
                            }
                        }
                        //Entries will be saved below
                        entryEvent = new EntryEvent(eventObj, entry);
                    }
                    else
                    {
                        // The relay team is looked up by its v2 ID. The entry event is the team's
                        // first member on the row's lap number; if there is no such member, the
                        // row is logged and skipped.
                        RelayTeam relayTeam = relayTeamLookup[dataRow.GetGuid("RelayTeamID").Value];
                        if (relayTeam == null)
                        {
                            LogException(new ApplicationException("Cannot find relay team."));
                        }
                        entryEvent = relayTeam.GetMemberForLapNumberAndMemberNoOnLap(dataRow.GetInteger("LapNumber").Value, 1);
                        if (entryEvent == null)
                        {
                            LogException(new ApplicationException("Cannot find relay lap."));
                            continue;
                        }
                        else
                        {
                            entry = entryEvent.Entry;
                        }
                    }

                    switch (typeV2)
                    {
                        case TypeV2.AutoDownload:
                            // AutoDownload rows supply entry name, category, club, country,
                            // envelope number and handicap directly. Eligibility must be non-null.
                            entry.EntryName = dataRow.GetString("Name");
                            entry.Category = dataRow.GetString("AgeClass");
                            entry.Club = dataRow.GetString("Club");
                            entry.Country = dataRow.GetString("Country");
                            entry.EnvelopeNumber = dataRow.GetInteger("EnvelopeNumber");
                            entry.Handicap = dataRow.GetInteger("Handicap");
                            entry.EligibilityRaw = dataRow.GetInteger("Eligibility").Value;
                            // Stored custom field values become manual values on the entry.
                            if (string.IsNullOrEmpty(dataRow.GetString("CustomFields")) == false)
                            {
                                foreach (GaldaVio.SiTimingBase.ManualValue.IManualValue customValue in ManualValueHelper.ConvertOldCustomFieldValues(dataRow.GetString("CustomFields")))
                                {
                                    entry.AddManualValue(customValue);
                                }
                            }
                            // The registration note is kept as a string manual value named
                            // RegistrationNotes.
                            if (string.IsNullOrEmpty(dataRow.GetString("ReportToRegistration")) == false)
                            {
                                ManualValueString registrationNotes = new ManualValueString();
                                registrationNotes.Name = "RegistrationNotes";
                                registrationNotes.Value = dataRow.GetString("ReportToRegistration");
                                entry.AddManualValue(registrationNotes);
                            }
                            break;
                        case TypeV2.LappedEnduro:
                            // Lapped categories must be non-null. Longer ones are cut to their
                            // first six characters.
                            entry.EntryName = dataRow.GetString("Name");
                            //Category for LEM is like SM (not S[G]M) so clip to max size
                            if (dataRow.GetString("Category").Length > 6)
                            {
                                entry.Category = dataRow.GetString("Category").Substring(0, 6);
                            }
                            else
                            {
                                entry.Category = dataRow.GetString("Category");
                            }
                            break;
                        case TypeV2.TeamResultSheet:
                            entry.EntryName = dataRow.GetString("TeamName");
                            if (string.IsNullOrEmpty(dataRow.GetString("Categories")) == false)
                            {
                                foreach (GaldaVio.SiTimingBase.ManualValue.IManualValue customValue in ManualValueHelper.ConvertOldCustomFieldValues(dataRow.GetString("Categories")))
                                {
                                    entry.AddManualValue(customValue);
                                }
                            }
                            // When the event uses categories, the entry's category is taken from
                            // the first manual value whose name contains "category" in any case.
                            if (eventObj.CombinedEvent.CategoryType != null)
                            {
                                foreach (IManualValue manualValue in entry.ManualValues)
                                {
                                    if (manualValue.Name.ToLower().Contains("category"))
                                    {
                                        entry.Category = manualValue.StringValue(TimeFormatType.Display, eventObj, false);
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                    // Saved before the competitors and the entry event, which refer to it.
                    SaveSimple(entry);

                    // rowNo is the position among this entry's competitor rows. When the entry was
                    // reused, row n updates existing competitor n. New competitors are added only
                    // while there are fewer than MaxNumberCompetitors. For example, with a maximum
                    // of 2 and three rows, the third is logged, or dropped silently when changing
                    // to solo.
                    int rowNo = 0;
                    foreach (DatabaseV2.DataRow competitorRow in competitorRows)
                    {
                        // With a maximum of 0 no competitor is touched, so result sheet teams
                        // without named cards import no competitors.
                        if (eventObj.CombinedEvent.MaxNumberCompetitors > 0)
                        {
                            Competitor competitor = null;
                            if (entry.Competitors.Length > rowNo)
                            {
                                competitor = entry.Competitors[rowNo];
                            }
                            else
                            {
                                if (entry.Competitors.Length >= eventObj.CombinedEvent.MaxNumberCompetitors)
                                {
                                    if (areChangingToSoloMultiple == false)
                                    {
                                        LogException(new ApplicationException("Num competitors greater than max!"));
                                    }
                                }
                                else
                                {
                                    competitor = new Competitor(entry, competitorRow.GetInteger("TeamOrder").Value);
                                }
                            }
                            if (competitor != null)
                            {
                                switch (typeV2)
                                {
                                    case TypeV2.AutoDownload:
                                        competitor.EntrySystemId = competitorRow.GetInteger("SiEntriesID");
                                        competitor.SocialMediaRaw = competitorRow.GetString("SocialMedia");
                                        // Membership type index 0 reads MembershipNumber, and
                                        // index i reads MembershipNumber plus (i+1), for example
                                        // MembershipNumber2.
                                        for (int i = 0; i < eventObj.CombinedEvent.MembershipTypes.Length; i++)
                                        {
                                            string membershipNumber = "MembershipNumber";
                                            if (i > 0)
                                            {
                                                membershipNumber += (i + 1).ToString();
                                            }
                                            competitor.SetMembershipNumber(eventObj.CombinedEvent.MembershipTypes[i], competitorRow.GetString(membershipNumber));
                                        }
                                        break;
                                    case TypeV2.LappedEnduro:
                                        if (string.IsNullOrEmpty(competitorRow.GetString("Name")) == false)
                                        {
                                            // StandardSplitLegacy splits the single stored name
                                            // into forename and surname.
                                            competitor.ForenameSurname = NameStyleType.StandardSplitLegacy(competitorRow.GetString("Name"));
                                        }
                                        // When riders carry their own numbers, the rider's race
                                        // number becomes their bib number.
                                        if (eventObj.RaceNumberType != null && eventObj.RaceNumberType.RaceNumberTypeValue == RaceNumberType.RaceNumberTypeEnum.CompetitorBibNumber)
                                        {
                                            competitor.BibNumber = competitorRow.GetInteger("RaceNumber").Value.ToString();
                                        }
                                        break;
                                    case TypeV2.TeamResultSheet:
                                        if (string.IsNullOrEmpty(competitorRow.GetString("Name")) == false)
                                        {
#pragma warning disable CS0618 // Type or member is obsolete
                                            competitor.ForenameSurname = NameStyleType.StandardSplitLegacy(competitorRow.GetString("Name"));
#pragma warning restore CS0618 // Type or member is obsolete
                                        }
                                        break;
                                }
                                SaveSimple(competitor);
                            }
                            rowNo++;
                        }
                    }
                    switch (typeV2)
                    {
                        case TypeV2.AutoDownload:
                            // The class is found by the row's ClassID first, then by CourseID,
                            // which finds the default class of a course without classes. A row
                            // with neither keeps no class.
                            if (dataRow.GetGuid("ClassID").HasValue)
                            {
                                //Not exactly sure what this could be
                                entryEvent.Class = ((Dictionary<Guid, Class>)classLookupThing)[dataRow.GetGuid("ClassID").Value];
                            }
                            else if (dataRow.GetGuid("CourseID").HasValue)
                            {
                                entryEvent.Class = ((Dictionary<Guid, Class>)classLookupThing)[dataRow.GetGuid("CourseID").Value];
                            }
                            entryEvent.DisqManual = dataRow.GetBoolean("DisqManual").Value;
                            // A non-competitive entry is marked with a Competitive value of 0.
                            if (dataRow.GetBoolean("NonCompetitive").Value)
                            {
                                entryEvent.Competitive = 0;
                            }
                            entryEvent.AllocatedStartTime = dataRow.GetTime("StartTime");
                            // Finish, time-adjust and score-adjust columns become named manual
                            // values only when they are set.
                            if (dataRow.GetTime("FinishTime").HasValue)
                            {
                                ManualValueTimeOfDay manualFinishTime = new ManualValueTimeOfDay();
                                manualFinishTime.Name = "ManualFinishTime";
                                manualFinishTime.Value = dataRow.GetTime("FinishTime").Value;
                                entryEvent.AddManualValue(manualFinishTime);
                            }
                            if (dataRow.GetInteger("StartTimePref").HasValue)
                            {
                                entryEvent.StartTimePref = (StartTimePreference)dataRow.GetInteger("StartTimePref").Value;
                            }
                            if (dataRow.GetBoolean("Seeded").HasValue)
                            {
                                entryEvent.Seeded = dataRow.GetBoolean("Seeded").Value;
                            }
                            entryEvent.BibNumber = dataRow.GetString("BibNumber");
                            entryEvent.SafetyComment = dataRow.GetString("SafetyComment");
                            entryEvent.SMSSentUpToControl = dataRow.GetInteger("SMSSentUpToControl");
                            if (dataRow.GetTime("ManualTimeAdjust").HasValue)
                            {
                                ManualValueSeconds manualTimeAdjust = new ManualValueSeconds();
                                manualTimeAdjust.Name = "ManualTimeAdjust";
                                manualTimeAdjust.ValueAsTimeSpan = dataRow.GetTime("ManualTimeAdjust").Value;
                                entryEvent.AddManualValue(manualTimeAdjust);
                            }
                            if (dataRow.GetInteger("ManualScoreAdjust").HasValue)
                            {
                                ManualValueDecimal manualScoreAdjust = new ManualValueDecimal();
                                manualScoreAdjust.Name = "ManualScoreAdjust";
                                manualScoreAdjust.Value = dataRow.GetInteger("ManualScoreAdjust").Value;
                                entryEvent.AddManualValue(manualScoreAdjust);
                            }
                            break;
                        case TypeV2.LappedEnduro:
                            // The class is chosen by the entry's competitor count, which must be
                            // one of the team sizes created in ImportEvent, or the lookup throws.
                            entryEvent.Class = ((Dictionary<int, Class>)classLookupThing)[entry.Competitors.Length];
                            break;
                        case TypeV2.TeamResultSheet:
                            entryEvent.Class = (Class)classLookupThing;
                            break;
                    }
                    // Saved before SI-cards, which are created against this entry event.
                    SaveSimple(entryEvent);
                }

                // cardNo counts competitor rows, not cards, so all of one rider's cards get the
                // same position.
                int cardNo = 0;
                foreach (DatabaseV2.DataRow competitorRow in competitorRows)
                {
                    DatabaseV2.DataRow[] siCardRows;
                    // AutoDownload and TeamResultSheet competitor rows carry their own CardNumber.
                    // Lapped riders have separate SiCard rows and may have several.
                    switch (typeV2)
                    {
                        case TypeV2.AutoDownload:
                        case TypeV2.TeamResultSheet:
                            siCardRows = new DatabaseV2.DataRow[] { competitorRow };
                            break;
                        case TypeV2.LappedEnduro:
                            siCardRows = DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM SiCard WHERE RiderID = " + v2.Parameter("RiderID"),
                                new DataParameter("RiderID", competitorRow.GetGuid("ID").Value));
                            break;
                        default:
                            throw new ArgumentException();
                    }
                    foreach (DatabaseV2.DataRow siCardRow in siCardRows)
                    {
                        // Rows without a card number are skipped.
                        if (siCardRow.GetInteger("CardNumber").HasValue)
                        {
                            int hardwareNumber = siCardRow.GetInteger("CardNumber").Value;
                            SiCard siCard = null;
                            if (isTimeImportEvent == false)
                            {
                                // A relay member that already has a card is logged, but a further
                                // card is still created.
                                if (eventObj.IsRelay && entryEvent.SiCards.Length > 0)
                                {
                                    LogException(new ApplicationException("Default Relay member already has SI-Card!"));
                                }
                                siCard = new SiCard(entryEvent, hardwareNumber);
                                // With specific-competitor allocation, the card goes to the
                                // competitor at the same position. A position past the end falls
                                // back to the first competitor.
                                if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
                                {
                                    if (cardNo < entryEvent.Entry.Competitors.Length)
                                    {
                                        siCard.Competitor = entryEvent.Entry.Competitors[cardNo];
                                    }
                                    else
                                    {
                                        siCard.Competitor = entryEvent.Entry.Competitors[0];
                                    }
                                }
                            }

                            Download download = null;
                            switch (typeV2)
                            {
                                case TypeV2.AutoDownload:
                                    // AutoDownload download times have the event's external offset
                                    // subtracted, and the download is rebuilt from the
                                    // competitor's punches and saved. For real entries, a missing
                                    // download or one that failed to read marks the card as lost
                                    // or broken.
                                    if (competitorRow.GetDateTime("DownloadDateTime").HasValue)
                                    {
                                        DateTime downloadDateTime = competitorRow.GetDateTime("DownloadDateTime").Value;
                                        if (v2ExternalOffset != null)
                                        {
                                            downloadDateTime -= v2ExternalOffset.Value;
                                        }
                                        download = CreateDownload(eventObj, hardwareNumber, downloadDateTime, DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Punch WHERE CompetitorID = " + v2.Parameter("CompetitorID"), new DataParameter("CompetitorID", competitorRow.GetGuid("ID"))));
                                        if (download != null)
                                        {
                                            Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
                                            {
                                                download.SaveAndPunches(transaction);
                                            };
                                            v4.RunTransaction(transactionDataChanges, null, LogException);
                                        }
                                        if (isTimeImportEvent == false)
                                        {
                                            if (download == null || download.DownloadStatus == PunchDataStatus.CardReadError)
                                            {
                                                siCard.CardLostBroken = true;
                                            }
                                        }
                                    }
                                    break;
                                case TypeV2.LappedEnduro:
                                    break;
                                case TypeV2.TeamResultSheet:
                                    break;
                            }
                            // The card and its link to the download are saved together in one
                            // transaction.
                            if (isTimeImportEvent == false)
                            {
                                Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
                                {
                                    siCard.Save(transaction);
                                    if (download != null)
                                    {
                                        new SiCardDownload(siCard, download).Save(transaction);
                                    }
                                };
                                v4.RunTransaction(transactionDataChanges, null, LogException);
                            }
                        }
                    }
                    cardNo++;
                }
            }
        }

        /// <summary>
        /// Creates each relay class and its teams. Every team is saved and gets members for its
        /// number of laps in one transaction, and the returned lookup is keyed by the v2 RelayTeam
        /// ID for ImportEntries.
        /// </summary>
        private Dictionary<Guid, RelayTeam> ImportRelayClasses(Event eventObj, Guid v2EventId, Dictionary<Guid, Class> classLookup)
        {
            Dictionary<Guid, RelayTeam> relayTeamLookup = new Dictionary<Guid, RelayTeam>();
            foreach (DatabaseV2.DataRow relayClassRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM RelayClass WHERE EventID = " + v2.Parameter("EventID"), new DataParameter("EventID", v2EventId)))
            {
                RelayClass relayClass = new RelayClass(eventObj);
                relayClass.Name = relayClassRow.GetString("ClassName");
                relayClass.NumLaps = relayClassRow.GetInteger("NumLaps").Value;
                relayClass.MassStartTime = relayClassRow.GetTime("MassStartTime");
                SaveSimple(relayClass);
                foreach (DatabaseV2.DataRow relayTeamRow in DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM RelayTeam WHERE RelayClassID = " + v2.Parameter("RelayClassID"), new DataParameter("RelayClassID", relayClassRow.GetGuid("ID").Value)))
                {
                    RelayTeam relayTeam = new RelayTeam(relayClass);
                    relayTeam.RaceNumber = relayTeamRow.GetInteger("RaceNumber").Value;
                    relayTeam.TeamName = relayTeamRow.GetString("TeamName");
                    relayTeam.Club = relayTeamRow.GetString("Club");
                    relayTeam.Country = relayTeamRow.GetString("Country");
                    relayTeam.NonCompetitive = relayTeamRow.GetBoolean("NonCompetitive").Value;
                    Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
                    {
                        relayTeam.Save(transaction);
                        relayTeam.CreateOrRemoveMembersForNumLaps(transaction);
                    };
                    v4.RunTransaction(transactionDataChanges, null, LogException);
                    relayTeamLookup.Add(relayTeamRow.GetGuid("ID").Value, relayTeam);
                }
            }
            return relayTeamLookup;
        }

        /// <summary>
        /// Rebuilds a download from stored punches. The status starts as CardReadError and becomes
        /// OK once any kept punch is not a read error. A punch with no station mode, no control
        /// code and read-error status is a placeholder and is dropped.
        /// </summary>
        private Download CreateDownload(Event eventObj, int cardNo, DateTime downloadDateTime, DatabaseV2.DataRow[] punchSet)
        {
            bool noStartRecordedReallyAPunch = false;
            PunchDataStatus v2Status = PunchDataStatus.CardReadError;
            List<GaldaVio.Base.PunchData> punches = new List<GaldaVio.Base.PunchData>();
            foreach (DatabaseV2.DataRow punchRow in punchSet)
            {
                DataRowPunch dataRowPunch = new DataRowPunch(punchRow);
                GaldaVio.Base.PunchData cloneCode = new GaldaVio.Base.PunchData();
                PunchDataHelper.CopyPunch(dataRowPunch, cloneCode);

                if (cloneCode.PunchStationMode == null && cloneCode.ControlCode == null && cloneCode.PunchStatus == PunchDataStatus.CardReadError)
                {
                    noStartRecordedReallyAPunch = true;
                    continue;
                }
                punches.Add(cloneCode);
                if (cloneCode.PunchStatus != PunchDataStatus.CardReadError)
                {
                    v2Status = PunchDataStatus.OK;
                }
            }
            // Returns null only when every row was such a placeholder. An empty punch set still
            // yields a Download with read-error status and no punches.
            if (punches.Count == 0 & noStartRecordedReallyAPunch)
            {
                return null;
            }
            else
            {
                GaldaVio.Base.PunchData[] punchesArray = punches.ToArray();
                // Punches are put back into card order before being added.
                Array.Sort(punchesArray, (Comparison<GaldaVio.Base.PunchData>)GaldaVio.Base.PunchDataHelper.CompareCardOrder);
                GaldaVio.Base.DownloadData downloadData = new GaldaVio.Base.DownloadData(cardNo, v2Status, false);
                foreach (GaldaVio.Base.PunchData punchData in punchesArray)
                {
                    downloadData.AddPunch(punchData);
                }
                // Only a successfully read card gets a closing Download punch at the download
                // time.
                if (v2Status != PunchDataStatus.CardReadError)
                {
                    GaldaVio.Base.PunchData finish = new GaldaVio.Base.PunchData(cardNo, new PunchDateTime(downloadDateTime.TimeOfDay, new Date(downloadDateTime.Date)), StationMode.Download);
                    // For AutoDownload events with a card-based duration, the latest resolved
                    // punch time is found, ignoring Clear and Check stations.
                    if (typeV2 == TypeV2.AutoDownload && eventObj.MaxDuration != MaxDuration.NoSiNoDownload)
                    {
                        TimeSpan? lastPunchTimeSpan = null;
                        foreach (GaldaVio.Base.PunchData punch in downloadData.AllPunches)
                        {
                            if (punch.PunchStationMode != null)
                            {
                                if (punch.PunchStationMode.Value != StationMode.Clear && punch.PunchStationMode.Value != StationMode.Check)
                                {
                                    TimeSpan? punchTimeSpan = PunchDataHelper.ResolvedPunchTimeSpan(punch, eventObj);
                                    if (punchTimeSpan != null)
                                    {
                                        if (lastPunchTimeSpan == null || punchTimeSpan.Value > lastPunchTimeSpan.Value)
                                        {
                                            lastPunchTimeSpan = punchTimeSpan;
                                        }
                                    }
                                }
                            }
                        }
                        if (lastPunchTimeSpan != null)
                        {
                            TimeSpan? downloadTimeSpan = PunchDataHelper.ResolvedPunchTimeSpan(finish, eventObj);
                            // A download time before the event date, after the end of the window,
                            // or earlier than the last punch is replaced by the event date plus
                            // the last punch time plus SafetyGracePeriod. For example, a last
                            // punch at 11:42 gives 11:42 plus the grace period, and the counter
                            // goes up by one.
                            if (downloadDateTime.Date < eventObj.Date.ToDateTime() || downloadDateTime > PunchDataConfigHelper.EndOfWindow(eventObj, true)
                                || (downloadTimeSpan != null && downloadTimeSpan.Value < lastPunchTimeSpan.Value))
                            {
                                ++downloadDateTimeCorrections;
                                downloadDateTime = eventObj.Date.ToDateTime() + lastPunchTimeSpan.Value + PunchDataHelper.SafetyGracePeriod;
                                finish.PunchDateTime = new PunchDateTime(downloadDateTime.TimeOfDay, new Date(downloadDateTime.Date));
                            }
                        }

                    }
                    downloadData.AddPunch(finish);
                }
                return new Download(eventObj, downloadData);
            }
        }

        /// <summary>
        /// Imports loose punches one at a time. Each row runs inside its own try block, so a bad
        /// row is logged and the rest continue.
        /// </summary>
        private void ImportNonDownloadPunches(Event eventObj, Guid v2EventId, int? sprinterStartCode, int? sprinterFinishCode, DatabaseV2.DataRow[] punches)
        {
            foreach (DatabaseV2.DataRow punchRow in punches)
            {
                try
                {
                    DataRowPunch dataRowPunch = new DataRowPunch(punchRow);
                    GaldaVio.Base.PunchData cloneCode = new GaldaVio.Base.PunchData();
                    PunchDataHelper.CopyPunch(dataRowPunch, cloneCode);
                    NonDownloadPunch nonDownloadPunch = new NonDownloadPunch(eventObj, cloneCode);

                    if (typeV2 == TypeV2.AutoDownload)
                    {
                        nonDownloadPunch.Notes = punchRow.GetString("Notes");
                    }
                    // A read-error punch with a sprinter mode but no control code takes the code
                    // remembered from the converted start or finish stations; it stays null if
                    // none was found.
                    if (nonDownloadPunch.PunchStatus == PunchDataStatus.CardReadError)
                    {
                        if (nonDownloadPunch.PunchStationMode != null && nonDownloadPunch.ControlCode == null)
                        {
                            if (nonDownloadPunch.PunchStationMode.Value == StationMode.PrimeStart)
                            {
                                nonDownloadPunch.ControlCode = sprinterStartCode;
                            }
                            if (nonDownloadPunch.PunchStationMode.Value == StationMode.PrimeEnd)
                            {
                                nonDownloadPunch.ControlCode = sprinterFinishCode;
                            }
                        }
                    }
                    if (nonDownloadPunch.PunchDateTime == null)
                    {
                        // A punch without a time but with a station serial number and memory slot
                        // gets an approximate time from the nearest slot on the same station that
                        // has a time.
                        if (nonDownloadPunch.SerialNumber != null && nonDownloadPunch.MemorySlot != null)
                        {
                            //Try to work out a time for things like time stations with no time recorded. Check previous and next memory slot.
                            DatabaseV2.DataRow[] memorySlotMaxRows = DatabaseV2.DataRow.GetDataSet(v2, "SELECT Max(MemorySlot) AS MaxMemorySlot FROM Punch WHERE Punch.EventID = " + v2.Parameter("EventID") + " AND SerialNumber = " + v2.Parameter("SerialNumber"),
                                new DataParameter("EventID", v2EventId), new DataParameter("SerialNumber", nonDownloadPunch.SerialNumber.Value));
                            if (memorySlotMaxRows.Length > 0)
                            {
                                if (memorySlotMaxRows[0].GetInteger("MaxMemorySlot").HasValue)
                                { 
                                    int memorySlotMax = memorySlotMaxRows[0].GetInteger("MaxMemorySlot").Value;
                                    bool afterNotBefore = false;
                                    int counter = 0;
                                    bool stopInTheNameOfLoveReally = false;
                                    // Searches forward first, then backward. For example, with
                                    // slot 5 and maximum 7 it tries 6, 7, then 4, 3, 2, 1, and
                                    // stops. The search also ends as soon as a neighbouring row
                                    // supplies a non-null time.
                                    while (stopInTheNameOfLoveReally == false && nonDownloadPunch.ApproxPunchDateTime == null)
                                    {
                                        counter++;
                                        int nextMemorySlot = nonDownloadPunch.MemorySlot.Value;
                                        if (afterNotBefore)
                                        {
                                            nextMemorySlot = nextMemorySlot - counter;
                                        }
                                        else
                                        {
                                            nextMemorySlot = nextMemorySlot + counter;
                                        }
                                        // Once the forward search passes the highest slot, it
                                        // switches to the slot just below the punch and counts
                                        // downward.
                                        if (nextMemorySlot > memorySlotMax)
                                        {
                                            afterNotBefore = true;
                                            counter = 1;
                                            nextMemorySlot = nonDownloadPunch.MemorySlot.Value - 1;
                                        }
                                        if (nextMemorySlot < 1)
                                        {
                                            stopInTheNameOfLoveReally = true;
                                        }
                                        else
                                        {
                                            DatabaseV2.DataRow[] memorySlotRows = DatabaseV2.DataRow.GetDataSet(v2, "SELECT * FROM Punch WHERE Punch.EventID = " + v2.Parameter("EventID") + " AND SerialNumber = " + v2.Parameter("SerialNumber") + " AND MemorySlot = " + v2.Parameter("MemorySlot"),
                                                new DataParameter("EventID", v2EventId), new DataParameter("SerialNumber", nonDownloadPunch.SerialNumber.Value), new DataParameter("MemorySlot", nextMemorySlot));
                                            // A slot with no row, or whose row has no time, leaves
                                            // the approximate time null, so the loop moves on to
                                            // the next slot.
                                            if (memorySlotRows.Length > 0)
                                            {
                                                DataRowPunch nextDataRowPunch = new DataRowPunch(memorySlotRows[0]);
                                                nonDownloadPunch.ApproxPunchDateTime = nextDataRowPunch.PunchDateTime;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The punch is saved and, when it belongs to a known SI-card, linked to that
                    // card in the same transaction.
                    Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
                    {
                        nonDownloadPunch.Save(transaction);
                        SiCard siCard = SiCardNonDownloadPunch.SiCardShouldBe(nonDownloadPunch);
                        if (siCard != null)
                        {
                            new SiCardNonDownloadPunch(siCard, nonDownloadPunch).Save(transaction);
                        }
                    };
                    v4.RunTransaction(transactionDataChanges, null, LogException);
                }
                catch (Exception exceptionObj)
                {
                    LogException(exceptionObj);
                }
            }
        }

        /// <summary>
        /// Saves one record in its own transaction, with LogException as the error callback.
        /// </summary>
        private void SaveSimple(DataTable record)
        {
            Database.TransactionDataChangesDelegate transactionDataChanges = delegate(DataTransaction transaction)
            {
                record.Save(transaction);
            };
            v4.RunTransaction(transactionDataChanges, null, LogException);
        }

        /// <summary>
        /// The application formats the exception text, and the result is passed to the log
        /// delegate.
        /// </summary>
        private void LogException(Exception e)
        {
            logMessageDelegate(application.ExceptionMessage(e));
        }

        /// <summary>
        /// Returns a new array, so callers cannot change the internal list.
        /// </summary>
        public CombinedEvent[] EventsImported
        {
            get
            {
                return eventsImported.ToArray();
            }
        }

        /// <summary>
        /// A minimal Database used only to run SQL against the source. It reports Version 0 and a
        /// null collection list.
        /// </summary>
        private class DatabaseV2 : Database
        {
            public DatabaseV2()
            {
            }

            public override int Version
            {
                get
                {
                    return 0;
                }
            }

            public override DataTable.DataCollection[] Collections
            {
                get
                {
                    return null;
                }
            }

            /// <summary>
            /// Lets the importer build parameter placeholders for its SQL strings through a public
            /// member.
            /// </summary>
            public new string Parameter(string parameterName)
            {
                return base.Parameter(parameterName);
            }

            /// <summary>
            /// Holds one result row as parallel lists of column names and values, with database
            /// nulls stored as null.
            /// </summary>
            public class DataRow
            {
                private List<string> _objColumnNames = new List<string>();
                private List<object> _objValues = new List<object>();

                private DatabaseV2 database;
                /// <summary>
                /// Reads every row eagerly into an array. An empty result gives an empty array, not
                /// null.
                /// </summary>
                public static DataRow[] GetDataSet(DatabaseV2 database, string sql, params DataParameter[] parameters)
                {
                    List<DataRow> dataSet = new List<DataRow>();
                    foreach (GaldaVio.Data.Database.ReadData readData in database.GetData(sql, parameters))
                    {
                        DataRow dataRow = new DataRow(database);
                        foreach (GaldaVio.Data.Database.ReadData.ReadDataField readDataField in readData.Fields)
                        {
                            dataRow._objColumnNames.Add(readDataField.FieldName);
                            if (readDataField.IsNull)
                            {
                                dataRow._objValues.Add(null);
                            }
                            else
                            {
                                dataRow._objValues.Add(readDataField.FieldValue);
                            }
                        }
                        dataSet.Add(dataRow);
                    }
                    return dataSet.ToArray();
                }

                private DataRow(DatabaseV2 database)
                {
                    this.database = database;
                }

                /// <summary>
                /// Time-only columns hold a DateTime on this base date, and GetTime subtracts it. A
                /// stored value of the base date plus 9:30 gives 09:30:00; one day later gives
                /// 1.09:30:00.
                /// </summary>
                private static readonly DateTime DateValueForTimeField = new DateTime(1900, 1, 1);
                /// <summary>
                /// A linear, case-insensitive search that returns the first matching column, or -1.
                /// Every getter throws ApplicationException for -1, so a misspelt column name fails
                /// instead of reading as null.
                /// </summary>
                private int ColumnIndex(string columnName)
                {
                    for (int i = 0; i < _objColumnNames.Count; i++)
                    {
                        if (_objColumnNames[i] != null)
                        {
                            if (_objColumnNames[i].ToLower() == columnName.ToLower())
                            {
                                return i;
                            }
                        }
                    }
                    return -1;
                }

                public Guid? GetGuid(string columnName)
                {
                    int columnIndex = ColumnIndex(columnName);
                    if (columnIndex > -1)
                    {

                        if (_objValues[columnIndex] == null)
                        {
                            return null;
                        }
                        else
                        {
                            // Each getter unboxes with a direct cast, so the stored value must be
                            // exactly that type. For example, a long in an integer column makes
                            // GetInteger throw InvalidCastException.
                            return (Guid)_objValues[columnIndex];
                        }
                    }
                    throw new ApplicationException("Invalid column name \"" + columnName + "\".");
                }

                public string GetString(string columnName)
                {
                    int columnIndex = ColumnIndex(columnName);
                    if (columnIndex > -1)
                    {

                        if (_objValues[columnIndex] == null)
                        {
                            return null;
                        }
                        else
                        {
                            // Strings are trimmed at both ends before they are returned.
                            return ((string)_objValues[columnIndex]).Trim();
                        }
                    }
                    throw new ApplicationException("Invalid column name \"" + columnName + "\".");
                }

                public int? GetInteger(string columnName)
                {
                    int columnIndex = ColumnIndex(columnName);
                    if (columnIndex > -1)
                    {

                        if (_objValues[columnIndex] == null)
                        {
                            return null;
                        }
                        else
                        {
                            return (int)_objValues[columnIndex];
                        }
                    }
                    throw new ApplicationException("Invalid column name \"" + columnName + "\".");
                }

                public DateTime? GetDateTime(string columnName)
                {
                    int columnIndex = ColumnIndex(columnName);
                    if (columnIndex > -1)
                    {

                        if (_objValues[columnIndex] == null)
                        {
                            return null;
                        }
                        else
                        {
                            return (DateTime)_objValues[columnIndex];
                        }
                    }
                    throw new ApplicationException("Invalid column name \"" + columnName + "\".");
                }

                /// <summary>
                /// Wraps the DateTime in a Date, or returns null for a null column.
                /// </summary>
                public Date? GetDate(string columnName)
                {
                    DateTime? dateTime = GetDateTime(columnName);
                    if (dateTime != null)
                    {
                        return new Date(dateTime.Value);
                    }
                    return null;
                }

                /// <summary>
                /// Returns the offset from the base date, or null for a null column.
                /// </summary>
                public TimeSpan? GetTime(string columnName)
                {
                    DateTime? dateTime = GetDateTime(columnName);
                    if (dateTime != null)
                    {
                        return dateTime - ImportV2Database.DatabaseV2.DataRow.DateValueForTimeField;
                    }
                    return null;
                }

                public bool? GetBoolean(string columnName)
                {
                    int columnIndex = ColumnIndex(columnName);
                    if (columnIndex > -1)
                    {
                        if (_objValues[columnIndex] == null)
                        {
                            return null;
                        }
                        else
                        {
                            return (bool)_objValues[columnIndex];
                        }
                    }
                    throw new ApplicationException("Invalid column name \"" + columnName + "\".");
                }

                public double? GetDouble(string columnName)
                {
                    int columnIndex = ColumnIndex(columnName);
                    if (columnIndex > -1)
                    {
                        if (_objValues[columnIndex] == null)
                        {
                            return null;
                        }
                        else
                        {
                            return (double)_objValues[columnIndex];
                        }
                    }
                    throw new ApplicationException("Invalid column name \"" + columnName + "\".");
                }

                public byte[] GetByteArray(string columnName)
                {
                    int columnIndex = ColumnIndex(columnName);
                    if (columnIndex > -1)
                    {
                        if (_objValues[columnIndex] == null)
                        {
                            return null;
                        }
                        else
                        {
                            return (byte[])_objValues[columnIndex];
                        }
                    }
                    throw new ApplicationException("Invalid column name \"" + columnName + "\".");
                }
            }
        }

        /// <summary>
        /// The three source shapes, chosen in Import from the patch number.
        /// </summary>
        private enum TypeV2
        {
            AutoDownload,
            LappedEnduro,
            TeamResultSheet
        }

        /// <summary>
        /// A read-only IPunchData view over one source Punch row. It serves as the copy source for
        /// PunchDataHelper.CopyPunch and for neighbouring-slot times. Every setter throws, and the
        /// SIAC properties return fixed empty values without reading the row.
        /// </summary>
        private class DataRowPunch : IPunchData
        {
            private DatabaseV2.DataRow punchRow;

            public DataRowPunch(DatabaseV2.DataRow punchRow)
            {
                this.punchRow = punchRow;
            }

            public int CardNumber
            {
                get
                {
                    return punchRow.GetInteger("CardNumber").Value;
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public int? ControlCode
            {
                get
                {
                    return punchRow.GetInteger("ControlCode");
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            /// <summary>
            /// Null when TimeOfDay is null. Otherwise it uses the full Date when set, or a weekday
            /// from DayOfWeek, or the time of day alone.
            /// </summary>
            public PunchDateTime PunchDateTime
            {
                get
                {
                    if (punchRow.GetTime("TimeOfDay") == null)
                    {
                        return null;
                    }
                    else if (punchRow.GetDateTime("Date").HasValue)
                    {
                        return new PunchDateTime(punchRow.GetTime("TimeOfDay").Value, punchRow.GetDate("Date").Value);
                    }
                    else if (punchRow.GetInteger("DayOfWeek").HasValue)
                    {
                        return new PunchDateTime(punchRow.GetTime("TimeOfDay").Value, (DayOfWeek)(punchRow.GetInteger("DayOfWeek").Value));
                    }
                    else
                    {
                        return new PunchDateTime(punchRow.GetTime("TimeOfDay").Value);
                    }
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public string ErrorCode
            {
                get
                {
                    return punchRow.GetString("ErrorCode");
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public int? SerialNumber
            {
                get
                {
                    return punchRow.GetInteger("SerialNumber");
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public int? VisitedOrder
            {
                get
                {
                    return punchRow.GetInteger("VisitedOrder");
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public int? VisitedOrder2
            {
                get
                {
                    return punchRow.GetInteger("VisitedOrder2");
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public StationMode? PunchStationMode
            {
                get
                {
                    if (punchRow.GetInteger("StationMode").HasValue)
                    {
                        return (StationMode)(punchRow.GetInteger("StationMode").Value);
                    }
                    else
                    {
                        return null;
                    }
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public PunchDataStatus PunchStatus
            {
                get
                {
                    // Status must be non-null; the integer is cast straight to PunchDataStatus.
                    return (PunchDataStatus)(punchRow.GetInteger("Status").Value);
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public int? MemorySlot
            {
                get
                {
                    return punchRow.GetInteger("MemorySlot");
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public bool Reserve
            {
                get
                {
                    // Reserve must be non-null, because Value is read directly.
                    return punchRow.GetBoolean("Reserve").Value;
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public double? SiacVoltage
            {
                get
                {
                    return null;
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public bool SiacLowBattery
            {
                get
                {
                    return false;
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public string SiacHardwareVersion
            {
                get
                {
                    return null;
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public string SiacSoftwareVersion
            {
                get
                {
                    return null;
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public Date? SiacBatteryDate
            {
                get
                {
                    return null;
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public int? SiacClearCount
            {
                get
                {
                    return null;
                }
                set
                {
                    throw new ApplicationException("Cannot set in to this Punch!");
                }
            }

            public IDownloadData DownloadData
            {
                get
                {
                    // Throws whenever read.
                    throw new ApplicationException("Don't think this should be called on here but can't be certain!");
                }
            }
        }
    }
}
