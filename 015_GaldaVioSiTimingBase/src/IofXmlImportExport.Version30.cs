/*
 * Loads parsed IOF XML 3.0 data into the database and builds IOF course data for export.
 * Individual entries, relay teams and card-archive competitors are each checked, with problems
 * recorded in the processing result, and each record is saved in its own database transaction.
 * Success and failure callbacks on each transaction add the Insert, Update or Error counts. Within
 * one import, a list of card numbers already saved is shared across all transactions, so a card
 * that appears again later in the file is rejected. Relay import only fills teams that already
 * exist: each class keeps a queue of its teams, and entries take them in file order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.IOF;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using IofCompetitor = GaldaVio.SiTimingBase.IOF.Competitor;
using IofCourse = GaldaVio.SiTimingBase.IOF.Course;
using IofCourseControl = GaldaVio.SiTimingBase.IOF.CourseControl;
using IofControlType = GaldaVio.SiTimingBase.IOF.ControlType;

namespace GaldaVio.SiTimingBase
{
    public static partial class IofXmlImportExport
    {
        private static partial class Version30
        {
            #region Use Hard Coded XML to import entry list
            /// <summary>
            /// Imports each individual entry in its own transaction, skipping entries for other
            /// races. Problems found while checking a field are recorded in the result, and the
            /// entry is still imported without that value. An entry counts as an Error only when no
            /// entry can be matched, or when its transaction fails.
            /// </summary>
            public static void ImportEntryListIndvidual(EntryEventKey entryEventKey, ProcessingResultWithCount result, PersonEntry[] personEntries, EntriesImportModeExtended modeExtended)
            {
                var success = true;
                // In delete-then-add mode every existing entry of the event is removed first; if
                // that fails, nothing is imported.
                if (modeExtended.Mode == EntriesImportMode.DeleteExistingThenAddAll)
                {
                    success = EntriesImportHelper.DeleteAll(entryEventKey.Event, result);
                }
                if (!success) return;

                // Holds the card numbers already saved in this run. SaveEntry adds to it inside
                // each transaction, and later entries check it to reject cards already found in
                // the file.
                var commit = new
                {
                    importedCardNumbers = new List<int>()
                };

                foreach (var personEntry in personEntries)
                {
                    // Wraps the current entry in an object that the transaction delegate below
                    // captures.
                    var entryManager = new
                    {
                        personEntry
                    };
                    // Entries whose race numbers do not include this event are skipped silently
                    // and not counted.
                    if (IsEventEntered(entryEventKey.Event, entryManager.personEntry.RaceNumber))
                    {
                        // Always null here, so the ?? on the RunTransaction call builds a new
                        // delegate for this entry.
                        GaldaVio.Data.Database.TransactionDataChangesDelegate transactionChangesDelegate = null;

                        var bibNumber = BibNumberAndColour.NoBib;
                        var cardNumbers = new List<int>();
                        var memberIds = new Dictionary<MembershipTypeConfig.MembershipTypeConfig, string>();
                        if (entryManager.personEntry.Id != null)
                        {
                            // The entry Id becomes the bib number, with no colour; without an Id
                            // the entry has no bib.
                            bibNumber = new BibNumberAndColour(entryManager.personEntry.Id.Value, null);
                        }
                        // A badly formatted bib is only recorded as an error; the bib is still
                        // passed on to matching and saving.
                        var error = BibNumberTable.ValidateBibNumberFormatOnly(entryEventKey.Event.CombinedEvent.BibNumberTypeEntry, bibNumber);
                        if (!string.IsNullOrEmpty(error))
                        {
                            result.AddError(error);
                        }
                        if (entryManager.personEntry.ControlCard != null)
                        {
                            foreach (var cardEntry in entryManager.personEntry.ControlCard)
                            {
                                if (!string.IsNullOrEmpty(cardEntry.Value))
                                {
                                    // A card is taken when it names no punching system or names
                                    // this program's punching system; cards for other systems are
                                    // ignored without an error.
                                    if (string.IsNullOrEmpty(cardEntry.punchingSystem) || cardEntry.punchingSystem == PunchingSystem)
                                    {
                                        int cardNumber;
                                        if (!CardNumber.TryParse(cardEntry.Value, out cardNumber))
                                        {
                                            result.AddError("SI-Card not a valid number: " + cardEntry.Value);
                                        }
                                        else if (!entryEventKey.Event.CardTypesAllowed.HasFlag(CardNumber.CardType(cardNumber).Value))
                                        {
                                            result.AddError("SI-Card is not an allowed type for this event: " + cardEntry.Value);
                                        }
                                        else if (commit.importedCardNumbers.Contains(cardNumber))
                                        {
                                            result.AddError(cardEntry.Value + " already found in the file.");
                                        }
                                        else
                                        {
                                            cardNumbers.Add(cardNumber);
                                        }
                                    }
                                }
                            }
                        }
                        // Every membership type of the combined event gets a value in memberIds,
                        // which is empty when nothing valid is found. SaveEntry can then write,
                        // and so clear, every type.
                        foreach (
                            var membershipType in
                                entryEventKey.Event.CombinedEvent.MembershipTypes)
                        {
                            var memebershipNumber = string.Empty;
                            if (entryManager.personEntry.Person.Id != null)
                            {
                                foreach (var id in entryManager.personEntry.Person.Id)
                                {
                                    // An id matches a membership type when its type equals the
                                    // type's IofXmlType. It also matches when the event has
                                    // exactly one membership type and the person has exactly one
                                    // id, whatever that id's type. For example, one type and a
                                    // single id of type "Club" gives that id's value. When several
                                    // ids match, the last one wins.
                                    if ((!string.IsNullOrEmpty(membershipType.IofXmlType) &&
                                        id.type == membershipType.IofXmlType)
                                        ||
                                        (entryEventKey.Event.CombinedEvent.MembershipTypes.Length == 1 &&
                                        entryManager.personEntry.Person.Id.Length == 1))
                                    {
                                        memebershipNumber = id.Value;
                                    }
                                }
                            }
                            // A missing number is an error only for types marked ShouldHave.
                            // Otherwise the number is left empty.
                            if (string.IsNullOrEmpty(memebershipNumber))
                            {
                                if (membershipType.MembershipNumberRequired == RequiredField.ShouldHave)
                                {
                                    result.AddError(MembershipTypeHelper.MembershipNumberName(membershipType) + " missing.");
                                }
                            }
                            else if (!MembershipTypeHelper.Validate(membershipType, memebershipNumber))
                            {
                                result.AddError(MembershipTypeHelper.MembershipNumberName(membershipType) + " invalid.");
                                // A number that fails validation is reported and then cleared, so
                                // no invalid number is stored.
                                memebershipNumber = string.Empty;
                            }
                            memberIds.Add(membershipType, memebershipNumber);
                        }
                        var forenameSurname = ImportForenameSurname(result, entryManager.personEntry.Person);

                        // Matching uses the bib number and the forename and surname, for an entry
                        // of one competitor. CanImport, EntryMaster, EntryEvent and Errors from
                        // the result drive what follows.
                        var findEntryResult = EntriesImportHelper.FindEntryForUpdate(entryEventKey, modeExtended, null, bibNumber, null, new[] { forenameSurname }, 1);
                        var success1 = findEntryResult.CanImport;
                        var entryMaster = findEntryResult.EntryMaster;
                        var entryEvent = findEntryResult.EntryEvent;
                        foreach (var findError in findEntryResult.Errors)
                        {
                            result.AddError(findError);
                        }
                        // An entry that cannot be imported is counted as an Error, and nothing is
                        // saved for it.
                        if (!success1)
                        {
                            result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                            continue;
                        }
                        // No EntryEvent was found, so this is an insert. The success callback then
                        // counts an Insert, and an Update otherwise.
                        var inserting = entryEvent == null;

                        GaldaVio.Data.Database.TransactionSuccessDelegate successCallback = () =>
                        {
                            if (inserting)
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Insert);
                            }
                            else
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Update);
                            }
                        };
                        // The transaction writes the entry master (made when none was found), its
                        // competitor, the entry event with its class, and its cards.
                        entryEventKey.Event.Database.RunTransaction(transactionChangesDelegate ??
                            (transactionChangesDelegate = t => SaveEntry(t, entryEventKey, modeExtended, entryManager.personEntry, entryMaster, entryEvent, bibNumber, forenameSurname, memberIds, cardNumbers, commit.importedCardNumbers, result)), successCallback, ex =>
                            {
                                // A failed transaction records the exception and counts this entry
                                // as an Error.
                                result.AddError(ex);
                                result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                            });
                    }
                }
            }

            /// <summary>
            /// Saves one person entry in the order CreateEntry (version 2.0.3) does: entry master and
            /// competitor (only when masters may be updated), then the entry event with its class,
            /// then its cards, which then look for downloads already read.
            /// </summary>
            private static void SaveEntry(DataTransaction transaction, EntryEventKey entryEventKey, EntriesImportModeExtended modeExtended, PersonEntry personEntry,
                Entry entryMaster, EntryEvent entryEvent, BibNumberAndColour bibNumber, ForenameSurname forenameSurname,
                Dictionary<MembershipTypeConfig.MembershipTypeConfig, string> memberIds, List<int> cardNumbers, List<int> importedCardNumbers, ProcessingResultWithCount result)
            {
                // The combined event supplies the club, country, category and card allocation
                // settings used below.
                CombinedEvent combinedEvent = entryEventKey.Event.CombinedEvent;
                // When no entry master was matched, a new one is made for the combined event.
                if (entryMaster == null)
                {
                    entryMaster = new Entry(combinedEvent);
                }
                // Name, gender, date of birth, category, membership numbers, club, country and bib
                // are written only when the mode allows master entries to be updated. Otherwise an
                // existing master keeps its values.
                if (modeExtended.ShouldUpdateEntryMasters)
                {
                    // Ensures the master has exactly one competitor, so index 0 below refers to
                    // the runner being imported.
                    EntriesImportHelper.EnsureNumberCompetitors(transaction, entryEventKey.Event, entryMaster, 1, entryEvent);
                    entryMaster.BibNumberAndColour = bibNumber;
                    EntriesImportHelper.ImportSoloName(entryMaster, forenameSurname);
                    ImportGenderDateOfBirthAndCategory(result, entryMaster, personEntry.Person);
                    foreach (var membershipType in memberIds.Keys)
                    {
                        entryMaster.Competitors[0].SetMembershipNumber(membershipType, memberIds[membershipType]);
                    }
                    // The club is cleared first, so an entry without a valid organisation name
                    // ends up with no club.
                    entryMaster.Club = string.Empty;
                    if (combinedEvent.ClubType != null && personEntry.Organisation != null && !string.IsNullOrEmpty(personEntry.Organisation.Name))
                    {
                        string club = personEntry.Organisation.Name;
                        // Names longer than the club type's limit are cut. For example, with
                        // MaxLength 10, "Orienteering Club" (17 characters) becomes "Orienteeri",
                        // and an error is recorded.
                        if (club.Length > combinedEvent.ClubType.MaxLength)
                        {
                            result.AddError(combinedEvent.ClubType.Label + " is too long and has been truncated: " + club);
                            club = club.Substring(0, combinedEvent.ClubType.MaxLength);
                        }
                        if (combinedEvent.ClubType.CapsLock)
                        {
                            club = club.ToUpper();
                        }
                        // Validation runs after truncation and upper-casing; a club that still
                        // fails is reported and stored as empty.
                        if (!ClubTypeConfigHelper.ValidateClub(combinedEvent.ClubType, club))
                        {
                            result.AddError(combinedEvent.ClubType.Label + " is invalid: " + club);
                            club = string.Empty;
                        }
                        entryMaster.Club = club;
                    }
                    // Country is cleared too, and is set from the nationality code only when the
                    // event uses countries.
                    entryMaster.Country = string.Empty;
                    if (combinedEvent.UseCountry && personEntry.Person.Nationality != null)
                    {
                        entryMaster.Country = ConvertCountryCode(personEntry.Person.Nationality.code);
                    }
                    // The master is saved before its competitors, and both are saved before the
                    // entry event that points at the master.
                    entryMaster.Save(transaction);
                    foreach (var competitor in entryMaster.Competitors)
                    {
                        competitor.Save(transaction);
                    }
                }
                if (entryEvent == null)
                {
                    entryEvent = new EntryEvent(entryMaster, entryEventKey);
                }
                // Only the first class named in the file is used. A class name not found in the
                // event is reported, and the entry event keeps its current class.
                if (personEntry.Class != null && personEntry.Class.Length > 0)
                {
                    Class classObj = Class.GetByName(entryEventKey.Event, personEntry.Class[0].Name);
                    if (classObj == null)
                    {
                        result.AddError("Cannot find class: " + personEntry.Class[0].Name);
                    }
                    else
                    {
                        entryEvent.Class = classObj;
                    }
                }
                // A card the entry event already holds is not added again, but it still goes into
                // importedCardNumbers so that a later entry cannot claim it.
                foreach (var cardNumber in cardNumbers)
                {
                    if (!entryEvent.SiCards.Any(siCard => siCard.CardNumber == cardNumber))
                    {
                        SiCard siCard = new SiCard(entryEvent, cardNumber);
                        // When cards are allocated to a specific competitor, the new card is tied
                        // to the single competitor.
                        if (combinedEvent.CardAllocation.SpecificCompetitor)
                        {
                            siCard.Competitor = entryMaster.Competitors[0];
                        }
                    }
                    importedCardNumbers.Add(cardNumber);
                }
                // The entry event is saved before its cards. Then every card it holds, new or old,
                // is saved and searched for downloads already read.
                entryEvent.Save(transaction, false, false);
                foreach (SiCard siCard in entryEvent.SiCards)
                {
                    siCard.Save(transaction, false, false);
                    siCard.FindDownloads(transaction);
                }
            }

            /// <summary>
            /// Imports relay team entries onto teams that already exist in each relay class, one
            /// transaction per team. It throws when the event's name style is unsuitable for
            /// relays. Per-entry problems are recorded and counted as errors instead.
            /// </summary>
            public static void ImportEntryListRelay(Event eventObj, ProcessingResultWithCount result, TeamEntry[] teamEntries)
            {
                var error = eventObj.CombinedEvent.NameStyleRelayError();
                if (!string.IsNullOrEmpty(error))
                {
                    throw new InvalidOperationException(error);
                }
                // Existing team details are cleared first; if that fails, the errors are already
                // in the result and nothing is imported.
                if (!RelayTeam.RemoveAllExistingTeamDetails(eventObj, result.AddError)) return;

                var commit = new
                {
                    importedCardNumbers = new List<int>()
                };
                // Maps each relay class name, in lower case, to a queue of its teams, so class
                // names from the file match whatever their case. Team entries take teams in file
                // order. For example, a class with 3 teams can take 3 entries, and a 4th entry
                // gets "Not enough teams".
                var teams = new Dictionary<string, Queue<RelayTeam>>();
                foreach (var relayClass in RelayClass.GetClassesForEvent(eventObj))
                {
                    teams.Add(relayClass.Name.ToLower(), new Queue<RelayTeam>(RelayTeam.GetTeamsInClass(relayClass)));
                }

                foreach (var teamEntry in teamEntries)
                {
                    var teamEntryManager = new
                    {
                        teamEntry
                    };
                    // Team entries for other races are skipped without being counted.
                    if (IsEventEntered(eventObj, teamEntryManager.teamEntry.Race))
                    {
                        // A team entry must name a class; only the first class named is used.
                        if (teamEntryManager.teamEntry.Class == null ||
                            teamEntryManager.teamEntry.Class.Length == 0)
                        {
                            result.AddError("No relay class specified");
                            result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                            continue;
                        }
                        var classNameLower = teamEntryManager.teamEntry.Class[0].Name.ToLower();
                        if (!teams.ContainsKey(classNameLower))
                        {
                            result.AddError("Unknown relay class: " + teamEntryManager.teamEntry.Class[0].Name);
                            result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                            continue;
                        }
                        if (teams[classNameLower].Count == 0)
                        {
                            result.AddError("Not enough teams in class " + teamEntryManager.teamEntry.Class[0].Name);
                            result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                            continue;
                        }

                        // Both callbacks are null here, so the ?? expressions below always create
                        // them.
                        GaldaVio.Data.Database.TransactionSuccessDelegate successCallback = null;
                        GaldaVio.Data.Database.TransactionFailDelegate failCallback = null;

                        // The team is dequeued before the transaction runs, so it is used up
                        // whether the save succeeds or fails.
                        var data = new
                        {
                            teamEntryManager,
                            commit,
                            result,
                            relayTeam = teams[classNameLower].Dequeue()
                        };
                        // Each team saved is counted as an Insert, since the team itself already
                        // existed and only its details are written.
                        eventObj.Database.RunTransaction(t => SaveTeam(t, data.relayTeam, data.teamEntryManager.teamEntry, data.commit.importedCardNumbers, data.result), successCallback ??
                            (successCallback = () => result.AddProcessed(ProcessingResultWithCount.CountType.Insert)), failCallback ??
                            (failCallback = ex =>
                            {
                                result.AddError(ex);
                                result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                            }));
                    }
                }
            }

            /// <summary>
            /// Copies one team entry onto a team whose details were cleared: its name, club, country
            /// and entry system id, then each runner onto the entry of the leg and parallel (LegOrder,
            /// 1 when not given) the file names, with name, gender, date of birth, membership numbers
            /// and cards, checked as for individual entries.
            /// </summary>
            private static void SaveTeam(DataTransaction transaction, RelayTeam relayTeam, TeamEntry teamEntry, List<int> importedCardNumbers, ProcessingResultWithCount result)
            {
                // Team-level fields are written and saved first. Then each runner is written onto
                // the entry of its leg.
                CombinedEvent combinedEvent = relayTeam.Event.CombinedEvent;
                relayTeam.TeamName = teamEntry.Name;
                // Club and country come only from the first organisation. The club goes through
                // the same truncate, upper-case and validate steps as for individual entries.
                if (teamEntry.Organisation != null && teamEntry.Organisation.Length > 0)
                {
                    string club = teamEntry.Organisation[0].Name;
                    if (combinedEvent.ClubType != null && !string.IsNullOrEmpty(club))
                    {
                        if (club.Length > combinedEvent.ClubType.MaxLength)
                        {
                            result.AddError(combinedEvent.ClubType.Label + " is too long and has been truncated: " + club);
                            club = club.Substring(0, combinedEvent.ClubType.MaxLength);
                        }
                        if (combinedEvent.ClubType.CapsLock)
                        {
                            club = club.ToUpper();
                        }
                        if (!ClubTypeConfigHelper.ValidateClub(combinedEvent.ClubType, club))
                        {
                            result.AddError(combinedEvent.ClubType.Label + " is invalid: " + club);
                            club = string.Empty;
                        }
                        relayTeam.Club = club;
                    }
                    if (combinedEvent.UseCountry && teamEntry.Organisation[0].Country != null)
                    {
                        relayTeam.Country = ConvertCountryCode(teamEntry.Organisation[0].Country.code);
                    }
                }
                // The entry system id is stored only when it parses as an integer; otherwise an
                // error is recorded and the team is still saved.
                if (teamEntry.Id != null)
                {
                    int id;
                    if (int.TryParse(teamEntry.Id.Value, out id))
                    {
                        relayTeam.EntrySystemId = id;
                    }
                    else
                    {
                        result.AddError("Non-numeric Entry System ID: " + teamEntry.Id.Value);
                    }
                }
                relayTeam.Save(transaction);
                foreach (var teamEntryPerson in teamEntry.TeamEntryPerson ?? new TeamEntryPerson[0])
                {
                    int legNumber, parallelNumber;
                    EntryEvent entryEvent = null;
                    // A missing LegOrder counts as parallel 1. For example, Leg "2" without
                    // LegOrder looks up leg 2, parallel 1. If Leg or LegOrder does not parse as an
                    // integer, no entry is found.
                    if (int.TryParse(teamEntryPerson.Leg, out legNumber) && int.TryParse(teamEntryPerson.LegOrder ?? "1", out parallelNumber))
                    {
                        entryEvent = relayTeam.GetEntryEvent(new RelayClass.LegAndParallelNumber(legNumber, parallelNumber));
                    }
                    // A runner whose leg cannot be found is reported and skipped, and the
                    // remaining runners are still imported.
                    if (entryEvent == null)
                    {
                        result.AddError("No leg " + teamEntryPerson.Leg + " for team: " + relayTeam.TeamName + " (" + relayTeam.RelayClass.Name + ")");
                        continue;
                    }
                    Entry entryMaster = entryEvent.Entry;
                    EntriesImportHelper.ImportSoloName(entryMaster, ImportForenameSurname(result, teamEntryPerson.Person));
                    ImportGenderDateOfBirthAndCategory(result, entryMaster, teamEntryPerson.Person);
                    // Membership numbers are matched, validated and cleared on failure by the same
                    // rule as individual entries, and every type of the event is set.
                    foreach (var membershipType in combinedEvent.MembershipTypes)
                    {
                        var membershipNumber = string.Empty;
                        foreach (var id in teamEntryPerson.Person.Id ?? new Id[0])
                        {
                            if ((!string.IsNullOrEmpty(membershipType.IofXmlType) && id.type == membershipType.IofXmlType) ||
                                (combinedEvent.MembershipTypes.Length == 1 && teamEntryPerson.Person.Id.Length == 1))
                            {
                                membershipNumber = id.Value;
                            }
                        }
                        if (string.IsNullOrEmpty(membershipNumber))
                        {
                            if (membershipType.MembershipNumberRequired == RequiredField.ShouldHave)
                            {
                                result.AddError(MembershipTypeHelper.MembershipNumberName(membershipType) + " missing.");
                            }
                        }
                        else if (!MembershipTypeHelper.Validate(membershipType, membershipNumber))
                        {
                            result.AddError(MembershipTypeHelper.MembershipNumberName(membershipType) + " invalid.");
                            membershipNumber = string.Empty;
                        }
                        entryMaster.Competitors[0].SetMembershipNumber(membershipType, membershipNumber);
                    }
                    // The master and its competitors are saved before any card of this runner is
                    // created.
                    entryMaster.Save(transaction);
                    foreach (var competitor in entryMaster.Competitors)
                    {
                        competitor.Save(transaction);
                    }
                    foreach (var controlCard in teamEntryPerson.ControlCard ?? new ControlCard[0])
                    {
                        // Cards with no number, or for a different punching system, are skipped
                        // without an error.
                        if (string.IsNullOrEmpty(controlCard.Value) || (!string.IsNullOrEmpty(controlCard.punchingSystem) && controlCard.punchingSystem != PunchingSystem))
                        {
                            continue;
                        }
                        int cardNumber;
                        if (!CardNumber.TryParse(controlCard.Value, out cardNumber))
                        {
                            result.AddError("SI-Card not a valid number: " + controlCard.Value);
                        }
                        else if (!relayTeam.Event.CardTypesAllowed.HasFlag(CardNumber.CardType(cardNumber).Value))
                        {
                            result.AddError("SI-Card is not an allowed type for this event: " + controlCard.Value);
                        }
                        else if (importedCardNumbers.Contains(cardNumber))
                        {
                            result.AddError(controlCard.Value + " already found in the file.");
                        }
                        else
                        {
                            // Unlike individual import, each card is created and saved at once,
                            // without checking the cards the entry event already holds.
                            SiCard siCard = new SiCard(entryEvent, cardNumber);
                            if (combinedEvent.CardAllocation.SpecificCompetitor)
                            {
                                siCard.Competitor = entryMaster.Competitors[0];
                            }
                            siCard.Save(transaction);
                            siCard.FindDownloads(transaction);
                            importedCardNumbers.Add(cardNumber);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns true when the list of race numbers is null or empty, meaning every race.
            /// Otherwise returns true only when one entry equals the event's CombinedEventOrder as
            /// text. For example, order 2 with ["1", "2"] gives true, and with ["1"] gives false.
            /// </summary>
            private static bool IsEventEntered(Event eventObj, string[] eventNumbers)
            {
                if (eventNumbers == null || eventNumbers.Length == 0) return true;
                foreach (var eventNumber in eventNumbers)
                {
                    if (eventObj.CombinedEventOrder.ToString() == eventNumber) return true;
                }
                return false;
            }

            /// <summary>
            /// Each name part is cut to 35 characters, and an error is recorded. For example, a
            /// 40-character given name keeps its first 35 characters, and the entry is still
            /// imported.
            /// </summary>
            private static ForenameSurname ImportForenameSurname(ProcessingResult result, SiTimingBase.IOF.Person person)
            {
                var forename = person.Name.Given;
                const int maxForename = 35;
                if (forename.Length > maxForename)
                {
                    result.AddError("Forename is too long and has been truncated: " + forename);
                    forename = forename.Substring(0, maxForename);
                }
                var surname = person.Name.Family;
                const int maxSurname = 35;
                if (surname.Length > maxSurname)
                {
                    result.AddError("Surname is too long and has been truncated: " + surname);
                    surname = surname.Substring(0, maxSurname);
                }
                return new ForenameSurname(forename, surname);
            }

            /// <summary>
            /// Sets the single competitor's gender and date of birth from the file, and then the
            /// master's category from those values.
            /// </summary>
            private static void ImportGenderDateOfBirthAndCategory(ProcessingResultWithCount result, Entry entryMaster, SiTimingBase.IOF.Person person)
            {
                // Gender and date of birth are cleared first, so a value missing from the file
                // removes any earlier one.
                entryMaster.Competitors[0].Gender = null;
                entryMaster.Competitors[0].DateOfBirth = null;
                if (person.sex.HasValue)
                {
                    Gender? gender = null;
                    // Only M and F map to a gender. Any other value is reported and leaves the
                    // gender null.
                    switch (person.sex.GetValueOrDefault())
                    {
                        case PersonSex.M:
                            gender = Gender.Male;
                            break;
                        case PersonSex.F:
                            gender = Gender.Female;
                            break;
                    }
                    if (gender.HasValue)
                    {
                        entryMaster.Competitors[0].Gender = gender.Value;
                    }
                    else
                    {
                        result.AddError("Invalid gender: " + person.sex);
                    }
                }
                if (person.BirthDate.HasValue)
                {
                    // A birth date outside the MinBirthDate to MaxBirthDate range is reported and
                    // not stored.
                    if (person.BirthDate.Value < MinBirthDate || person.BirthDate.Value > MaxBirthDate)
                    {
                        result.AddError("Unlikely birth date: " + person.BirthDate.Value.ToShortString());
                    }
                    else
                    {
                        entryMaster.Competitors[0].DateOfBirth = person.BirthDate;
                    }
                }
                // Category is cleared and then derived from the gender and date of birth just set,
                // measured at the event's DateForAge.
                entryMaster.Category = string.Empty;
                if (entryMaster.CombinedEvent.CategoryType != null)
                {
                    var category = entryMaster.CombinedEvent.CategoryType.CategoryFromGenderDateOfBirth(entryMaster.CombinedEvent.DateForAge,
                        entryMaster.Competitors[0].Gender, entryMaster.Competitors[0].DateOfBirth);
                    // A derived category longer than 6 characters is reported and cut to its first
                    // 6.
                    if (category != null && category.Length > 6)
                    {
                        result.AddError(entryMaster.CombinedEvent.CategoryType.Label + " too long: " + category);
                        category = category.Substring(0, 6);
                    }
                    if (category != null && entryMaster.CombinedEvent.CategoryType.CategoryCapsLock)
                    {
                        category = category.ToUpper();
                    }
                    // The category is kept only when the category type accepts it. Otherwise an
                    // error is recorded and the category stays empty.
                    if (entryMaster.CombinedEvent.CategoryType.ValidCategory(category))
                    {
                        entryMaster.Category = category;
                    }
                    else
                    {
                        result.AddError(entryMaster.NameForDisplay + " has an invalid " + entryMaster.CombinedEvent.CategoryType.Label + ".");
                    }
                }
            }
            #endregion
            #region Use Hard Coded XML to import competitor list
            /// <summary>
            /// Loads a competitor list into the card archive in two passes. The first pass finds
            /// card numbers that occur more than once in the file. The second pass runs one
            /// transaction per competitor, removing the competitor's earlier memberships and then
            /// attaching the competitor to archive records by card.
            /// </summary>
            public static void ImportCompetitorList(Singleton singleton, ProcessingResultWithCount result,
                CompetitorList competitorList)
            {
                var cardNumbers = new List<int>();
                var cardNumbersToSkip = new List<int>();
                // Invalid card numbers are reported here, once, by passing result. Each extra
                // occurrence of a card records a duplicate error, and the card goes into
                // cardNumbersToSkip once.
                foreach (var comp in competitorList.Competitor)
                {
                    foreach (var cardNumber in CompetitorCardNumbers(comp, result))
                    {
                        if (!cardNumbers.Contains(cardNumber))
                        {
                            cardNumbers.Add(cardNumber);
                        }
                        else
                        {
                            result.AddError("SI-Card duplicate within the file: " + cardNumber);
                            if (!cardNumbersToSkip.Contains(cardNumber))
                            {
                                cardNumbersToSkip.Add(cardNumber);
                            }
                        }
                    }
                }
                // Every competitor is counted as an Insert unless an archive record was found for
                // one of its membership numbers, in which case it counts as an Update.
                foreach (var comp in competitorList.Competitor)
                {
                    var inserting = true;

                    var data = new
                    {
                        comp
                    };

                    singleton.Database.RunTransaction(transaction =>
                    {
                        // For each membership id of a known type, removes the memberships already
                        // stored under that number. An archive record with no card whose only
                        // membership this is gets deleted entirely. Otherwise only that one
                        // membership is deleted.
                        foreach (var memberId in data.comp.Person.Id)
                        {
                            var membershipType =
                                Array.Find(
                                    singleton.CardArchiveMembershipTypesAll,
                                    membershipTypeToFind =>
                                        !string.IsNullOrEmpty(membershipTypeToFind.IofXmlType) && membershipTypeToFind.IofXmlType == memberId.type);
                            if (membershipType == null)
                            {
                                result.AddError("Unknown membership type: " + memberId.type);
                                continue;
                            }
                            foreach (var cardArchiveMembership in CardArchive.FindByMembershipNumber(singleton.Database, membershipType, memberId.Value))
                            {
                                // Finding an existing record marks this competitor as an update
                                // for the success callback.
                                inserting = false;
                                if (cardArchiveMembership.Status == CardArchiveStatus.NoCard && cardArchiveMembership.CardArchiveMemberships.Length == 1)
                                {
                                    cardArchiveMembership.DeleteAndMemberships(transaction);
                                    continue;
                                }
                                cardArchiveMembership.GetCardArchiveMembership(membershipType).Delete(transaction, false);
                            }
                        }
                        var updated = false;
                        // No result is passed this time, so invalid cards are not reported twice.
                        foreach (var cardNumber in CompetitorCardNumbers(data.comp))
                        {
                            // A card listed by more than one competitor is given to none of them.
                            if (cardNumbersToSkip.Contains(cardNumber))
                            {
                                continue;
                            }
                            var archive = CardArchive.FindByCardNumber(singleton.Database, cardNumber);
                            // A card with no archive record gets a new owned record for this
                            // competitor.
                            if (archive == null)
                            {
                                ImportCompetitor(transaction, singleton, result, data.comp, cardNumber);
                                updated = true;
                            }
                            else
                            {
                                if (archive.Status == CardArchiveStatus.Owned)
                                {
                                    // The file's name is compared with the archive's names after
                                    // normalising the archive side, and matching either the given
                                    // or the family name is enough. The archive's gender must also
                                    // be set and equal to the file's. Otherwise that card is left
                                    // alone.
                                    if (data.comp.Person.Name.Given == IOFNameNormaliser.Normalise(archive.ForenameSurname.Forename) || data.comp.Person.Name.Family == IOFNameNormaliser.Normalise(archive.ForenameSurname.Surname))
                                    {
                                        if (archive.Gender.HasValue && ImportGender(data.comp.Person.sex, null) == archive.Gender)
                                        {
                                            // A matching owned record takes the competitor's
                                            // memberships, keeping its own name and details.
                                            ImportCompetitorMembership(transaction, singleton, archive, result, data.comp);
                                            updated = true;
                                        }
                                    }
                                }
                            }
                        }
                        // When no card created or updated a record, the competitor is stored as a
                        // record without a card.
                        if (!updated)
                        {
                            ImportCompetitor(transaction, singleton, result, data.comp, null);
                        }
                    }, () =>
                    {
                        // inserting is set inside the transaction body, which runs before this
                        // callback.
                        if (inserting)
                        {
                            result.AddProcessed(ProcessingResultWithCount.CountType.Insert);
                        }
                        else
                        {
                            result.AddProcessed(ProcessingResultWithCount.CountType.Update);
                        }
                    }, ex =>
                    {
                        result.AddError(ex);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                    });
                }
            }

            /// <summary>
            /// Returns only cards whose punching system equals this program's exactly; unlike entry
            /// import, a card naming no system is not taken. Errors for numbers that do not parse
            /// are recorded only when result is given.
            /// </summary>
            private static int[] CompetitorCardNumbers(IofCompetitor competitor, ProcessingResultWithCount result = null)
            {
                var cardNumbers = new List<int>();
                if (competitor.ControlCard != null)
                {
                    int cardNumber;
                    foreach (var cardEntry in competitor.ControlCard)
                    {
                        if (cardEntry.punchingSystem == PunchingSystem)
                        {
                            if (CardNumber.TryParse(cardEntry.Value, out cardNumber))
                            {
                                cardNumbers.Add(cardNumber);
                            }
                            else if (result != null)
                            {
                                result.AddError("SI-Card not a valid number: " + cardEntry.Value);
                            }
                        }
                    }
                }
                return cardNumbers.ToArray();
            }

            /// <summary>
            /// Maps M to Male and F to Female. No value gives null. Any other value gives null, and
            /// an error is recorded when result is given.
            /// </summary>
            private static Gender? ImportGender(PersonSex? sex, ProcessingResultWithCount result = null)
            {
                if (!sex.HasValue)
                {
                    return null;
                }
                switch (sex.Value)
                {
                    case PersonSex.M:
                        return Gender.Male;
                    case PersonSex.F:
                        return Gender.Female;
                    default:
                        if (result != null)
                        {
                            result.AddError("Invalid gender: " + sex.Value);
                        }
                        return null;
                }
            }

            /// <summary>
            /// Creates a new archive record: Owned when a card number is given, NoCard otherwise.
            /// It is filled with the competitor's name, gender, date of birth in range, and
            /// country, and saved before its memberships, which refer to it.
            /// </summary>
            private static void ImportCompetitor(DataTransaction transaction, Singleton singleton, ProcessingResultWithCount result, IofCompetitor competitor, int? cardNo)
            {
                var cardArchive = new CardArchive(singleton.Database, cardNo);
                if (cardNo.HasValue)
                {
                    cardArchive.Status = CardArchiveStatus.Owned;
                }
                else
                {
                    cardArchive.Status = CardArchiveStatus.NoCard;
                }
                cardArchive.ForenameSurname = ImportForenameSurname(result, competitor.Person);
                cardArchive.Gender = ImportGender(competitor.Person.sex, result);
                if (competitor.Person.BirthDate.HasValue)
                {
                    if (competitor.Person.BirthDate.Value < MinBirthDate ||
                            competitor.Person.BirthDate.Value > MaxBirthDate)
                    {
                        result.AddError("Unlikely birth date: " + competitor.Person.BirthDate.Value.ToShortString());
                    }
                    else
                    {
                        cardArchive.DateOfBirth = competitor.Person.BirthDate;
                    }
                }
                cardArchive.Country = ConvertCountryCode(competitor.Person.Nationality.code);
                cardArchive.Save(transaction, false, false);
                ImportCompetitorMembership(transaction, singleton, cardArchive, result, competitor);
            }

            /// <summary>
            /// The club comes from the first organisation and is cut to 50 characters. Every valid
            /// membership then gets that same club.
            /// </summary>
            private static void ImportCompetitorMembership(DataTransaction transaction, Singleton singleton, CardArchive cardArchive, ProcessingResultWithCount result, IofCompetitor competitor)
            {
                var club = string.Empty;
                if (competitor.Organisation != null)
                {
                    club = competitor.Organisation[0].Name;
                    var maxClub = 50;
                    if (club.Length > maxClub)
                    {
                        result.AddError("Club is too long and has been truncated: " + club);
                        club = club.Substring(0, maxClub);
                    }
                }
                // Each id must match a membership type by its IofXmlType and pass validation. Ids
                // that fail either check are reported and skipped, and the rest are still saved.
                foreach (var memberId in competitor.Person.Id)
                {
                    var membershipType =
                        Array.Find(
                            singleton.CardArchiveMembershipTypesAll,
                            membershipTypeToFind =>
                                !string.IsNullOrEmpty(membershipTypeToFind.IofXmlType) && membershipTypeToFind.IofXmlType == memberId.type);
                    if (membershipType == null)
                    {
                        result.AddError("Unknown membership type: " + memberId.type);
                        continue;
                    }
                    if (!MembershipTypeHelper.Validate(membershipType, memberId.Value))
                    {
                        result.AddError("Invalid " + MembershipTypeHelper.MembershipNumberName(membershipType) + ": " + memberId.Value);
                        continue;
                    }
                    var cardArchiveMembership = new CardArchiveMembership(cardArchive, membershipType.Name)
                    {
                        MembershipNumber = memberId.Value,
                        Club = club
                    };
                    cardArchiveMembership.Save(transaction, false, false);
                }
            }
            #endregion
            #region Create IOF 3.0 XML of existing data
            /// <summary>
            /// Builds IOF course data for one race, holding the event and every control that has a
            /// position. Courses are added only for relay events exported for Routegadget: each
            /// relay class becomes a course of just start and finish. In any other case an error is
            /// recorded, but the controls are still exported.
            /// </summary>
            public static XmlDocument ExportCourseData(Application application, Event eventObj, ProcessingResult result, bool routegadgetVersion, bool includeCombinedEventDetails)
            {
                var courseData = new CourseData();
                courseData.Event = ExportEvent(eventObj, includeCombinedEventDetails);
                courseData.RaceCourseData = new[]
                {
                    new RaceCourseData()
                };
                var controls = new List<SiTimingBase.IOF.Control>();
                string startCode = null, finishCode = null;
                foreach (var controlMaster in eventObj.ControlMasters)
                {
                    // Controls without a longitude/latitude are left out, since the export needs a
                    // map position.
                    if (controlMaster.LonLat == null) continue;
                    var control = new SiTimingBase.IOF.Control();
                    // Start is checked before finish, so a control matching both is exported as a
                    // start. When several controls match, the last one's code becomes startCode or
                    // finishCode.
                    if (controlMaster.ContainsStationCourseMatch(new StationConfigCourse(StationMode.Start)))
                    {
                        control.type = IofControlType.Start;
                        startCode = controlMaster.PublishedCode;
                    }
                    else if (controlMaster.ContainsStationCourseMatch(new StationConfigCourse(StationMode.Finish)))
                    {
                        control.type = IofControlType.Finish;
                        finishCode = controlMaster.PublishedCode;
                    }
                    else
                    {
                        control.type = IofControlType.Control;
                    }

                    control.Id = new SiTimingBase.IOF.Id();
                    control.Id.Value = controlMaster.PublishedCode;

                    control.MapPosition = new MapPosition();
                    // MapPosition takes x from the longitude/latitude X and y from Y, unchanged.
                    control.MapPosition.x = controlMaster.LonLat.X;
                    control.MapPosition.y = controlMaster.LonLat.Y;

                    controls.Add(control);
                }
                courseData.RaceCourseData[0].Control = controls.ToArray();
                if (!eventObj.IsRelay || !routegadgetVersion)
                {
                    result.AddError("Can only export Course Data for routegadget for relays.");
                }
                else
                {
                    var courses = new List<IofCourse>();
                    foreach (var relayClass in RelayClass.GetClassesForEvent(eventObj))
                    {
                        var course = new IofCourse();
                        course.Name = relayClass.Name;
                        // Each course holds only two course controls, the start code then the
                        // finish code found above. If no start or finish control was found, that
                        // code is null.
                        course.CourseControl = new IofCourseControl[2];
                        course.CourseControl[0] = new IofCourseControl();
                        course.CourseControl[0].type = IofControlType.Start;
                        course.CourseControl[0].Control = new[] { startCode };
                        course.CourseControl[1] = new IofCourseControl();
                        course.CourseControl[1].type = IofControlType.Finish;
                        course.CourseControl[1].Control = new[] { finishCode };
                        courses.Add(course);
                    }
                    courseData.RaceCourseData[0].Course = courses.ToArray();
                }

                // The object tree is turned into an XML document by ToXml, which also receives the
                // application.
                return ToXml(application, courseData);
            }
            #endregion
        }
    }
}
