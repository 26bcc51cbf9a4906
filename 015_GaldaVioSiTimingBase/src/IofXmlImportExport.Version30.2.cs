/*
 * Imports IOF XML 3.0 data into an event's stored records: per-leg course assignments for relay
 * teams, individual person entries and relay team entries. Each Import method first reads and
 * matches existing records outside a transaction. It then writes inside DataTransaction.Run and
 * reports problems by adding messages to the result object rather than stopping the whole file.
 * CourseName turns a course name from the course-planning software into the name looked up in the
 * event. The person and team entry imports both add every saved card number to the caller's
 * importedCardNumbers list, and the team import rejects any card already in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.IOF;
using GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTimingBase
{
    public static partial class IofXmlImportExport
    {
        private static partial class Version30
        {
            /// <summary>
            /// Builds the course name to look up from the names given by the planning software. For
            /// Condes the name is split on underscores: with variants allowed, "A_1_x" has three
            /// parts and gives "A 1"; without variants, "A_x" has two parts and gives "A". Any
            /// other part count falls through and returns the name unchanged. For OCAD the family
            /// is prefixed, so family "Long" and name "1" give "Long 1". Any other software returns
            /// courseName as it is.
            /// </summary>
            public static string CourseName(CoursePlanningSoftware coursePlanningSoftware, string courseFamily, string courseName, bool variantsAllowed)
            {
                if (coursePlanningSoftware == CoursePlanningSoftware.Condes)
                {
                    string[] components = courseName.Split('_');
                    // The last underscore part is dropped in both Condes cases. The three-part
                    // form is taken only when variants are allowed, and the two-part form only
                    // when they are not.
                    if (variantsAllowed && components.Length == 3)
                        return components[0] + " " + components[1];
                    else if (!variantsAllowed && components.Length == 2)
                        return components[0];
                }
                else if (coursePlanningSoftware == CoursePlanningSoftware.OCAD)
                {
                    return courseFamily + " " + courseName;
                }
                return courseName;
            }

            /// <summary>
            /// Applies one team's gaffle (per-leg course) assignment. It resolves the relay class,
            /// then finds or creates the team by number. Each leg's entry event then gets the
            /// single class that runs on the course named for that leg. All writes share one
            /// transaction.
            /// </summary>
            public static void Import(Event eventObj, TeamCourseAssignment teamCourseAssignment, ProcessingResult result, RelayClass defaultRelayClass, CoursePlanningSoftware coursePlanningSoftware)
            {
                int teamNumber = Convert.ToInt32(teamCourseAssignment.BibNumber); // Already tested for convertability before calling this function

                DataTransaction.Run(transaction =>
                {
                    // Set when the class or team cannot be resolved. Lookups still run so their
                    // errors are reported, but the per-leg update below is skipped.
                    bool stop = false;

                    RelayClass classObj = null;
                    // With no class name in the file the caller's default class is used. If that
                    // is also null, the team is looked up by number across the whole event in the
                    // branch below.
                    if (string.IsNullOrEmpty(teamCourseAssignment.ClassName))
                    {
                        classObj = defaultRelayClass;
                    }
                    else
                    {
                        classObj = RelayClass.GetByName(eventObj, teamCourseAssignment.ClassName);
                        // An unknown class name leaves classObj null. The event-wide team-number
                        // lookup below therefore still runs and may add its own error, but stop is
                        // already set.
                        if (classObj == null)
                        {
                            result.AddError("Cannot find relay class: " + teamCourseAssignment.ClassName);
                            stop = true;
                        }
                    }

                    RelayTeam team = null;

                    if (classObj != null)
                    {
                        // Within a known class, a missing team is created with this number. Its
                        // name comes from the file, or "Team 12" for number 12 when the file gives
                        // none.
                        team = RelayTeam.GetTeamByClassAndTeamNumber(classObj, teamNumber);
                        if (team == null)
                        {
                            team = new RelayTeam(classObj);
                            team.TeamNumber = teamNumber;
                            if (!string.IsNullOrEmpty(teamCourseAssignment.TeamName))
                            {
                                team.TeamName = teamCourseAssignment.TeamName;
                            }
                            else
                            {
                                team.TeamName = "Team " + teamNumber.ToString();
                            }

                            team.NonCompetitive = false;

                            team.Save(transaction);

                            // Called after the team is saved, in the same transaction. The leg
                            // check below compares against team.AllEntryEvents.
                            team.CreateOrRemoveEntriesForNumLegs(transaction);
                        }
                    }
                    else
                    {
                        // Without a class the team number must identify exactly one team in the
                        // event. Zero matches and several matches are both errors.
                        RelayTeam[] teams = RelayTeam.GetTeamsByTeamNumber(eventObj, teamNumber);
                        if (teams.Length == 0)
                        {
                            result.AddError("Cannot find relay team with number: " + teamNumber.ToString());
                            stop = true;
                        }
                        else if (teams.Length > 1)
                        {
                            result.AddError("Found more than one relay team with number: " + teamNumber.ToString());
                            stop = true;
                        }
                        else
                        {
                            team = teams[0];
                        }
                    }

                    // When the file lists no member assignments, the found or newly created team
                    // is left with no class changes.
                    if (!stop && team != null && teamCourseAssignment.TeamMemberCourseAssignment != null)
                    {
                        // The file must list exactly one assignment per entry event. On a mismatch
                        // the transaction body returns without assigning any leg.
                        if (teamCourseAssignment.TeamMemberCourseAssignment.Length != team.AllEntryEvents.Length)
                        {
                            result.AddError("Incorrect number of legs for " + teamNumber.ToString() + " on " + team.RelayClass.Name + ".");
                            return;
                        }

                        // Assignments are matched to entry events by position: the i-th assignment
                        // in the file sets the class of the i-th entry event.
                        for (int i = 0; i < team.AllEntryEvents.Length; ++i)
                        {
                            string courseName = Version30.CourseName(coursePlanningSoftware, teamCourseAssignment.TeamMemberCourseAssignment[i].CourseFamily, teamCourseAssignment.TeamMemberCourseAssignment[i].CourseName, eventObj.VariantsAllowed);
                            Course course = Course.GetByName(eventObj, courseName);
                            if (course == null)
                            {
                                result.AddError("Cannot find course for relay gaffle assigment: " + courseName);
                                // A missing course skips only this leg, and the remaining legs are
                                // still assigned.
                                continue;
                            }

                            // An entry event stores a class, not a course, so the course must
                            // belong to exactly one class. With none, or with two or more, the leg
                            // is skipped.
                            Class[] classes = Class.GetClassesForCourse(course);
                            if (classes.Length != 1)
                            {
                                result.AddError("Cannot create gaffle because not one and only one class on course: " + course.Name);
                                continue;
                            }

                            team.AllEntryEvents[i].Class = classes[0];
                            team.AllEntryEvents[i].Save(transaction);
                        }
                    }
                });
            }
            
            /// <summary>
            /// Imports one individual entry. It finds an existing master entry and reads a bib from
            /// the person's ids. It then decides whether to keep that entry's competitor or start a
            /// new entry, and reuses an existing entry event when the file gives a class. Inside a
            /// transaction it updates the master when the mode allows, sets the class and start
            /// preference, and syncs the entry event's SI cards with the card numbers in the file.
            /// The success callback counts the entry as Inserted or Updated, and the failure
            /// callback counts it as Error.
            /// </summary>
            public static void Import(Event eventObj, PersonEntry personEntry, List<int> importedCardNumbers, ProcessingResultWithCount result, EntryEventKey entryEventKey, EntriesImportModeExtended modeExtended)
            {
                // A club is required for matching only when the combined event has a club type
                // configured.
                Entry entryMaster = EntriesImportHelper.FindExistingEntryMaster(result, entryEventKey.Event.CombinedEvent, personEntry, clubRequired: entryEventKey.Event.CombinedEvent.ClubType != null);

                BibNumberAndColour bibNumber = null;
                // The bib comes from the first person id whose type equals the event's long
                // identifier type. The loop stops at that first match.
                if (personEntry.Person.Id != null && entryEventKey.Event.CombinedEvent.LongEventIdentifier != null)
                {
                    foreach (Id id in personEntry.Person.Id)
                    {
                        if (id.type == entryEventKey.Event.CombinedEvent.LongEventIdentifier.IofXmlId)
                        {
                            bibNumber = new BibNumberAndColour(id.Value);
                            break;
                        }
                    }
                }
                // After this block entryMaster is never null, so the matching block below always
                // runs against either the found entry or this freshly built one.
                if (entryMaster != null)
                {
                    // keep existing
                }
                else
                {
                    entryMaster = new Entry(entryEventKey.Event.CombinedEvent);
                    // Called with a null transaction, before DataTransaction.Run has opened one.
                    EntriesImportHelper.EnsureNumberCompetitors(null, entryEventKey.Event, entryMaster, 1);
                    {
                        entryMaster.BibNumberAndColour = bibNumber;
                        if (entryMaster.BibNumberAndColour == null)
                        {
                            // A missing bib is reported, but import carries on with a null bib.
                            result.AddError("No bib number for " + FileName.Escape(personEntry.Person.Name.@Family) + ", " + FileName.Escape(personEntry.Person.Name.@Given));
                        }
                    }
                }

                EntryEvent entryEvent = null;

                // The name is read once. It is used both for the match test below and for the name
                // stored on the master.
                ForenameSurname forenameSurname = ImportForenameSurname(result, personEntry.Person);

                // Membership numbers are worked out before the transaction. The dictionary is
                // filled from the same MembershipTypes list that the save loop iterates, so every
                // lookup there finds its key.
                Dictionary<MembershipTypeConfig.MembershipTypeConfig, string> memberIds = new Dictionary<MembershipTypeConfig.MembershipTypeConfig, string>();
                foreach (MembershipTypeConfig.MembershipTypeConfig membershipTypeConfig in entryEventKey.Event.CombinedEvent.MembershipTypes)
                {
                    memberIds[membershipTypeConfig] = EntriesImportHelper.ShortMembershipNumber(membershipTypeConfig, entryEventKey.Event.CombinedEvent, personEntry.Person);
                }

                // A copy of the file's card numbers. It is used both to remove cards no longer
                // listed and to add new ones.
                List<int> cardNumbers = new List<int>(personEntry.CardNumbers);

                {
                    if (entryMaster != null)
                    {
                        // The existing master is kept when a bib identifies it and the identifier
                        // is not flagged UseWithImport, or when the full names are equal by string
                        // Equals. Otherwise entryMaster is cleared and a new entry is created in
                        // the transaction.
                        if ((bibNumber != null && !entryEventKey.Event.CombinedEvent.LongEventIdentifier.UseWithImport)
                            || entryMaster.ForenameSurname.ForenameAndSurname.Equals(forenameSurname.ForenameAndSurname))
                        {
                            // keep existing competitor

                            EntryEvent[] entryEvents = EntryEvent.GetEntryEventsForEntry(entryEventKey.Event, entryMaster);

                            // Each existing entry event is checked against every class in the
                            // file, and a differing class name records an error. The break leaves
                            // only the inner loop, so there is at most one error per entry event.
                            foreach (EntryEvent existingEntryEvent in entryEvents)
                            {
                                if (existingEntryEvent.Class != null)
                                {
                                    foreach (IOF.Class @class in personEntry.Class)
                                    {
                                        if (!@class.Name.Equals(existingEntryEvent.Class.Name))
                                        {
                                            result.AddError("It is only possible to update the course/class of an existing entry, not add one: " + entryMaster.ForenameSurname.Forename + " " + entryMaster.ForenameSurname.Surname + " " + GetUKName(MembershipTypeHelper.ShortestLabel(entryEventKey.Event.CombinedEvent.MembershipTypes), personEntry.Person));
                                            break;
                                        }
                                    }
                                }
                                // When the file names any class, the existing entry event is
                                // reused and its class cleared, to be set again later. With
                                // several entry events, the last one wins.
                                if (personEntry.Class.Length > 0)
                                {
                                    entryEvent = existingEntryEvent;
                                    entryEvent.Class = null;
                                }
                            }

                            // Now find competitor

                            Competitor competitor = null;

                            // Competitors are matched by comparing display strings. With label "L"
                            // and number "123", GetUKName must return "L: 123" for the competitor
                            // whose shortest membership number is "123".
                            foreach (Competitor entryMasterCompetitor in entryMaster.Competitors)
                            {
                                if (GetUKName(MembershipTypeHelper.ShortestLabel(entryEventKey.Event.CombinedEvent.MembershipTypes), personEntry.Person).Equals(MembershipTypeHelper.ShortestLabel(entryEventKey.Event.CombinedEvent.MembershipTypes) + ": " + entryMasterCompetitor.ShortestMembershipNumber(entryEventKey.Event.CombinedEvent.MembershipTypes)))
                                {
                                    competitor = entryMasterCompetitor;
                                    break;
                                }
                            }
                            // A matched competitor only gets the combined event set in memory. It
                            // is written to the database by the competitor save loop, which runs
                            // only when masters are updated.
                            if (competitor != null)
                            {
                                // keep existing competitor
                                competitor.CombinedEvent = entryEventKey.Event.CombinedEvent;
                            }
                            else if (personEntry.Class.Length > 0)
                            {
                                result.AddError("It is only possible to update the course/class of an existing entry, not add one: " + entryMaster.ForenameSurname.Forename + " " + entryMaster.ForenameSurname.Surname + " " + GetUKName(MembershipTypeHelper.ShortestLabel(entryEventKey.Event.CombinedEvent.MembershipTypes), personEntry.Person));
                                // No matching competitor while the file gives a class ends the
                                // import of this person before any transaction, with no processed
                                // count recorded.
                                return;
                            }
                        }
                        else
                        {
                            entryMaster = null;
                        }
                    }

                    // Worked out before the transaction: true when no existing entry event was
                    // reused. The success callback uses it to pick Inserted or Updated.
                    bool inserting = entryEvent == null;

                    DataTransaction.Run(transaction =>
                    {
                        // entryMaster is null here only when the name and bib test above discarded
                        // it.
                        if (entryMaster == null)
                        {
                            entryMaster = new Entry(entryEventKey.Event.CombinedEvent);
                        }

                        // Master fields, competitor membership numbers, club and country are
                        // overwritten only in modes that update entry masters.
                        if (modeExtended.ShouldUpdateEntryMasters)
                        {
                            EntriesImportHelper.EnsureNumberCompetitors(transaction, entryEventKey.Event, entryMaster, 1, entryEvent);
                            entryMaster.BibNumberAndColour = bibNumber;
                            EntriesImportHelper.ImportSoloName(entryMaster, forenameSurname);
                            ImportGenderDateOfBirthAndCategory(result, entryMaster, personEntry.Person);
                            foreach (MembershipTypeConfig.MembershipTypeConfig membershipTypeConfig in entryEventKey.Event.CombinedEvent.MembershipTypes)
                            {
                                entryMaster.Competitors[0].SetMembershipNumber(membershipTypeConfig, memberIds[membershipTypeConfig]);
                            }
                            // Club is reset first, so a missing or empty organisation name clears
                            // any club stored before.
                            entryMaster.Club = string.Empty;

                            if (entryEventKey.Event.CombinedEvent.ClubType != null)
                            {
                                if (personEntry.Organisation != null)
                                {
                                    string clubTypeStr = personEntry.Organisation.Name;

                                    if (!string.IsNullOrEmpty(clubTypeStr))
                                    {
                                        // An overlong club name is cut to MaxLength: with
                                        // MaxLength 10, a 14-character name keeps its first 10
                                        // characters. It is then uppercased if CapsLock is set and
                                        // validated, and an invalid result is stored as empty.
                                        if (clubTypeStr.Length > entryEventKey.Event.CombinedEvent.ClubType.MaxLength)
                                        {
                                            result.AddError(entryEventKey.Event.CombinedEvent.ClubType.Label + " is too long and has been truncated: " + clubTypeStr);
                                            clubTypeStr = clubTypeStr.Substring(0, entryEventKey.Event.CombinedEvent.ClubType.MaxLength);
                                        }

                                        if (entryEventKey.Event.CombinedEvent.ClubType.CapsLock)
                                        {
                                            clubTypeStr = clubTypeStr.ToUpper();
                                        }

                                        if (!ClubTypeConfigHelper.ValidateClub(entryEventKey.Event.CombinedEvent.ClubType, clubTypeStr))
                                        {
                                            result.AddError(entryEventKey.Event.CombinedEvent.ClubType.Label + " is invalid: " + clubTypeStr);
                                            clubTypeStr = string.Empty;
                                        }

                                        entryMaster.Club = clubTypeStr;
                                    }
                                }
                            }

                            // Country is cleared first and set again only when the event uses
                            // countries and the person has a nationality.
                            entryMaster.Country = string.Empty;

                            if (entryEventKey.Event.CombinedEvent.UseCountry)
                            {
                                if (personEntry.Person.Nationality != null)
                                {
                                    entryMaster.Country = ConvertCountryCode(personEntry.Person.Nationality.code);
                                }
                            }

                            entryMaster.Save(transaction);

                            foreach (Competitor competitorToSave in entryMaster.Competitors)
                            {
                                competitorToSave.Save(transaction);
                            }
                        }

                        // The master may already have been saved above when this error is hit. The
                        // body then returns before any entry event is created.
                        if (entryEventKey.Event.IsRelay)
                        {
                            result.AddError("Cannot add individual entries to a relay.");
                            return;
                        }

                        if (entryEvent == null)
                        {
                            entryEvent = new EntryEvent(entryMaster, entryEventKey);
                        }
                        // Class is cleared and then set from the file's first class only. An
                        // unknown class name leaves it null, and any further classes are reported
                        // but ignored.
                        entryEvent.Class = null;
                        
                        {
                            if (personEntry.Class != null && personEntry.Class.Length > 0)
                            {
                                string className = personEntry.Class[0].Name;
                                Class classObj = Class.GetByName(entryEventKey.Event, className);
                                if (classObj == null)
                                {
                                    result.AddError("Cannot find class: " + className);
                                }
                                else
                                {
                                    entryEvent.Class = classObj;
                                }
                                if (personEntry.Class.Length > 1)
                                {
                                    result.AddError("Cannot deal with more than one course/class per entry.");
                                }
                            }

                            // The preference is cleared, then mapped from the request type: Normal
                            // becomes Middle, EarlyStart becomes Early and LateStart becomes Late.
                            // Any other type is reported and leaves it null.
                            entryEvent.StartTimePref = null;

                            if (personEntry.StartTimeAllocationRequest != null)
                            {
                                switch (personEntry.StartTimeAllocationRequest.type)
                                {
                                    case StartTimeAllocationRequestType.Normal:
                                        entryEvent.StartTimePref = StartTimePreference.Middle;
                                        break;
                                    case StartTimeAllocationRequestType.EarlyStart:
                                        entryEvent.StartTimePref = StartTimePreference.Early;
                                        break;
                                    case StartTimeAllocationRequestType.LateStart:
                                        entryEvent.StartTimePref = StartTimePreference.Late;
                                        break;
                                    default:
                                        result.AddError("Cannot currently deal with start time request: " + personEntry.StartTimeAllocationRequest.type.ToString());
                                        break;
                                }
                            }
                        }
                        
                        // Now properties worked out, save entryEvent
                        
                        entryEvent.Save(transaction);

                        // Cards stored on this entry event but absent from the file are deleted,
                        // with their downloads and punches reassigned.
                        foreach (SiCard siCardInDatabase in entryEvent.SiCards)
                        {
                            bool stillInFile = false;
                            foreach (int cardNumberInFile in cardNumbers)
                            {
                                if (siCardInDatabase.CardNumber == cardNumberInFile)
                                {
                                    stillInFile = true;
                                    break;
                                }
                            }
                            if (!stillInFile)
                                siCardInDatabase.DeleteAndReassignDownloadsAndPunches(transaction, false);
                        }

                        // For each card number in the file, a card already on this entry event is
                        // reused. Otherwise the card's other uses are checked before a new one is
                        // made.
                        foreach (int cardNumberInFile in cardNumbers)
                        {
                            SiCard siCard = null;

                            foreach (SiCard siCardOfThisEntryEvent in entryEvent.SiCards)
                            {
                                if (siCardOfThisEntryEvent.CardNumber == cardNumberInFile)
                                {
                                    siCard = siCardOfThisEntryEvent;
                                    break;
                                }
                            }

                            if (siCard == null)
                            {
                                SiCardUsesHelper uses = new SiCardUsesHelper(entryEvent, cardNumberInFile, true, false);
                                // If the card-use check reports an error, only that card number is
                                // skipped.
                                if (!string.IsNullOrEmpty(uses.Error))
                                {
                                    result.AddError(uses.Error);
                                    continue;
                                }

                                // A card that can be reassigned from elsewhere is reported with a
                                // message and moved, then attached to this entry event.
                                if (uses.GotSiCardCouldBeReassigned)
                                {
                                    result.AddError(uses.ReassignSiCardMessage);
                                    uses.ReassignSiCards(transaction);
                                }

                                siCard = new SiCard(entryEvent, cardNumberInFile);
                            }

                            if (siCard != null)
                            {
                                // Cards are tied to the single competitor only when the event
                                // allocates cards to specific competitors.
                                if (entryEventKey.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                                {
                                    siCard.Competitor = entryMaster.Competitors[0];
                                }

                                // Read before Save, so FindDownloads runs only for cards this
                                // import creates and not for reused ones.
                                bool newSiCard = siCard.IsNewRecord;

                                siCard.Save(transaction);

                                if (newSiCard)
                                {
                                    siCard.FindDownloads(transaction);
                                }
                                // Every saved card number is recorded in the shared list, which
                                // the team import checks for duplicates within the file.
                                importedCardNumbers.Add(siCard.CardNumber);
                            }
                        }
                    },
                    () =>
                    {
                        // Success callback: counts an Inserted when no entry event was reused, and
                        // an Updated otherwise.
                        if (inserting)
                        {
                            result.AddProcessed(ProcessingResultWithCount.CountType.Inserted);
                            return;
                        }
                        result.AddProcessed(ProcessingResultWithCount.CountType.Updated);
                    },
                    e =>
                    {
                        // Failure callback: records the exception and counts the entry as an
                        // error.
                        result.AddError(e);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                    });
                }
            }
            
            /// <summary>
            /// Imports one relay team entry. It finds an existing team by entry-system id or by
            /// club name, or else creates one in the key's relay class. Inside a transaction it
            /// sets the team's name, club, country and id, and saves the team. It then fills each
            /// leg and parallel slot from the matching team member in the file, including
            /// membership numbers and SI cards. Success always counts as Updated.
            /// </summary>
            public static void Import(Event eventObj, TeamEntry teamEntry, List<int> importedCardNumbers, ProcessingResultWithCount result, EntryEventKey entryEventKey, EntriesImportModeExtended modeExtended)
            {
                RelayTeam relayTeam = null;
                // Without an organisation no lookup is tried, so a new team is always created.
                if (teamEntry.Organisation != null && teamEntry.Organisation.Length > 0) // Assume 1
                {
                    if (teamEntry.Id != null)
                    {
                        int id = -1;
                        // A numeric id such as "42" is looked up as an entry-system id. A
                        // non-numeric one such as "A42" is looked up as a software vendor id.
                        if (int.TryParse(teamEntry.Id.Value, out id))
                        {
                            relayTeam = RelayTeam.GetByEntrySystemId(eventObj, id, false);
                        }
                        else
                        {
                            relayTeam = RelayTeam.GetBySoftwareVendorEntrySystemId(eventObj, teamEntry.Id.Value, false);
                        }
                    }
                    if (relayTeam == null)
                    {
                        string clubName = teamEntry.Organisation[0].Name;
                        // If no team is found by id, the first organisation's name is tried as the
                        // club.
                        relayTeam = RelayTeam.GetByClub(eventObj, clubName, false);
                    }
                    if (relayTeam != null && relayTeam.RelayClass != entryEventKey.RelayClass) // Should be redundant
                    {
                        relayTeam = null;
                    }
                }
                {
                    // A new team is created in the key's relay class when no lookup matched or the
                    // match was dropped for being in another class.
                    if (relayTeam == null)
                    {
                        relayTeam = new RelayTeam(entryEventKey.RelayClass);
                    }

                    DataTransaction.Run(transaction =>
                    {
                        // The team name is always replaced by the file's name, even on an existing
                        // team.
                        relayTeam.TeamName = teamEntry.Name;
                        
                        if (eventObj.CombinedEvent.ClubType != null)
                        {
                            if (teamEntry.Organisation != null)
                            {
                                string clubTypeStr = teamEntry.Organisation[0].Name;

                                // Unlike the person import, an empty organisation name leaves any
                                // stored club unchanged. A non-empty name is truncated, uppercased
                                // and validated the same way as in the person import.
                                if (!string.IsNullOrEmpty(clubTypeStr))
                                {
                                    if (clubTypeStr.Length > eventObj.CombinedEvent.ClubType.MaxLength)
                                    {
                                        result.AddError(eventObj.CombinedEvent.ClubType.Label + " is too long and has been truncated: " + clubTypeStr);
                                        clubTypeStr = clubTypeStr.Substring(0, eventObj.CombinedEvent.ClubType.MaxLength);
                                    }

                                    if (eventObj.CombinedEvent.ClubType.CapsLock)
                                    {
                                        clubTypeStr = clubTypeStr.ToUpper();
                                    }

                                    if (!ClubTypeConfigHelper.ValidateClub(eventObj.CombinedEvent.ClubType, clubTypeStr))
                                    {
                                        result.AddError(eventObj.CombinedEvent.ClubType.Label + " is invalid: " + clubTypeStr);
                                        clubTypeStr = string.Empty;
                                    }

                                    relayTeam.Club = clubTypeStr;
                                }

                                // Country is only read when the event has a club type and an
                                // organisation is given, because this check sits inside those
                                // branches.
                                if (eventObj.CombinedEvent.UseCountry)
                                {
                                    if (teamEntry.Organisation[0].Country != null)
                                    {
                                        relayTeam.Country = ConvertCountryCode(teamEntry.Organisation[0].Country.code);
                                    }
                                }
                            }
                        }
                        
                        relayTeam.NonCompetitive = false;
                        
                        // Only a numeric id is stored as EntrySystemId. A vendor id that was used
                        // for lookup above is reported here as non-numeric.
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

                        // The team is saved before its legs are filled in, and per-leg data is
                        // read through GetEntryEvent.
                        relayTeam.Save(transaction);
                        
                        if (teamEntry.TeamEntryPerson != null)
                        {
                            // A working copy of the file's team members. Each matched member is
                            // removed, so whatever remains at the end is reported as too many.
                            List<TeamEntryPerson> teamEntryPersonsInFile = new List<TeamEntryPerson>(teamEntry.TeamEntryPerson);
                            
                            // Walks every slot from leg 1 to NumLegs, and parallel 1 to that leg's
                            // Parallel count.
                            for (int legNumber = 1; legNumber <= relayTeam.RelayClass.NumLegs; ++legNumber)
                            {
                                for (int parallelNumber = 1; parallelNumber <= relayTeam.RelayClass.GetLegConfig(legNumber).Parallel; ++parallelNumber)
                                {
                                    RelayClass.LegAndParallelNumber legAndParallelNumber = new RelayClass.LegAndParallelNumber(legNumber, parallelNumber);

                                    // Matching compares strings: leg 2, parallel 1 needs Leg "2"
                                    // and LegOrder "1". A member with no LegOrder never matches a
                                    // slot.
                                    TeamEntryPerson teamEntryPerson = teamEntryPersonsInFile.Find(entryInFileToFind => entryInFileToFind.Leg == legNumber.ToString() && entryInFileToFind.LegOrder == parallelNumber.ToString());

                                    // A slot with no member in the file is reported and left as it
                                    // is. The remaining slots are still processed.
                                    if (teamEntryPerson == null)
                                    {
                                        result.AddError("No entry person specified for team: " + relayTeam.TeamName + " (" + relayTeam.RelayClass.Name + ") on leg " + legNumber.ToString());
                                        continue;
                                    }
                                    else
                                    {
                                        teamEntryPersonsInFile.Remove(teamEntryPerson);
                                    }
                                    
                                    EntryEvent entryEvent = relayTeam.GetEntryEvent(legAndParallelNumber);

                                    EntriesImportHelper.ImportSoloName(entryEvent.Entry, ImportForenameSurname(result, teamEntryPerson.Person));
                                    ImportGenderDateOfBirthAndCategory(result, entryEvent.Entry, teamEntryPerson.Person);
                                    foreach (MembershipTypeConfig.MembershipTypeConfig membershipTypeConfig in eventObj.CombinedEvent.MembershipTypes)
                                    {
                                        string valueString = string.Empty;
                                        if (teamEntryPerson.Person.Id != null)
                                        {
                                            foreach (Id id in teamEntryPerson.Person.Id)
                                            {
                                                // An id is used when its type equals the membership
                                                // type's IofXmlType. It is also used when the event
                                                // has exactly one membership type and the person
                                                // exactly one id, whatever that id's type. With no
                                                // break, the last matching id wins.
                                                if ((!string.IsNullOrEmpty(membershipTypeConfig.IofXmlType) && id.type == membershipTypeConfig.IofXmlType) || (eventObj.CombinedEvent.MembershipTypes.Length == 1 && teamEntryPerson.Person.Id.Length == 1))
                                                {
                                                    valueString = id.Value;
                                                }
                                            }
                                        }
                                        // A missing number is an error only for ShouldHave types,
                                        // and an invalid number is reported and cleared. The value
                                        // is always written, so a missing or invalid number clears
                                        // any number stored before.
                                        if (string.IsNullOrEmpty(valueString))
                                        {
                                            if (membershipTypeConfig.MembershipNumberRequired == RequiredField.ShouldHave)
                                            {
                                                result.AddError(MembershipTypeHelper.MembershipNumberName(membershipTypeConfig) + " missing.");
                                            }
                                        }
                                        else if (!MembershipTypeHelper.Validate(membershipTypeConfig, valueString))
                                        {
                                            result.AddError(MembershipTypeHelper.MembershipNumberName(membershipTypeConfig) + " invalid.");
                                            valueString = string.Empty;
                                        }
                                        entryEvent.Entry.Competitors[0].SetMembershipNumber(membershipTypeConfig, valueString);
                                    }

                                    // The slot's entry is saved, then each of its competitors.
                                    entryEvent.Entry.Save(transaction);
                                    foreach (Competitor competitor in entryEvent.Entry.Competitors)
                                    {
                                        competitor.Save(transaction);
                                    }

                                    if (teamEntryPerson.ControlCard != null)
                                    {
                                        foreach (ControlCard controlCard in teamEntryPerson.ControlCard)
                                        {
                                            if (!string.IsNullOrEmpty(controlCard.Value))
                                            {
                                                // Only non-empty card values are imported, and only
                                                // when the card's punching system is empty or equals
                                                // PunchingSystem.
                                                if (string.IsNullOrEmpty(controlCard.punchingSystem) || controlCard.punchingSystem == PunchingSystem)
                                                {
                                                    int cardNumber;
                                                    // Checks run in this order: the value parses as a
                                                    // card number, its card type is allowed for the
                                                    // event, and it has not already been imported from
                                                    // this file. Only then are the card's other uses
                                                    // checked.
                                                    if (!CardNumber.TryParse(controlCard.Value, out cardNumber))
                                                    {
                                                        result.AddError("SI-Card not a valid number: " + controlCard.Value);
                                                    }
                                                    else if (!eventObj.CardTypesAllowed.HasFlag(CardNumber.CardType(cardNumber).Value))
                                                    {
                                                        result.AddError("SI-Card is not an allowed type for this event: " + controlCard.Value);
                                                    }
                                                    else if (importedCardNumbers.Contains(cardNumber))
                                                    {
                                                        // This catches repeats across the whole file,
                                                        // including cards already added by person entry
                                                        // imports.
                                                        result.AddError(controlCard.Value + " already found in the file.");
                                                    }
                                                    else
                                                    {
                                                        SiCardUsesHelper uses = new SiCardUsesHelper(entryEvent, cardNumber, true, false);
                                                        if (!string.IsNullOrEmpty(uses.Error))
                                                        {
                                                            result.AddError(uses.Error);
                                                        }
                                                        else
                                                        {
                                                            if (uses.GotSiCardCouldBeReassigned)
                                                            {
                                                                result.AddError(uses.ReassignSiCardMessage);
                                                                uses.ReassignSiCards(transaction);
                                                            }

                                                            // Unlike the person import, existing cards on the
                                                            // entry event are neither looked up nor removed
                                                            // here. Each accepted card gets a new SiCard, and
                                                            // FindDownloads then runs for it.
                                                            SiCard siCard = new SiCard(entryEvent, cardNumber);
                                                            if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
                                                            {
                                                                siCard.Competitor = entryEvent.Entry.Competitors[0];
                                                            }
                                                            siCard.Save(transaction);
                                                            
                                                            siCard.FindDownloads(transaction);
                                                            importedCardNumbers.Add(siCard.CardNumber);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Members left in the list matched no leg and parallel slot of the
                            // team's class.
                            if (teamEntryPersonsInFile.Count > 0)
                            {
                                result.AddError("Too many team entries specified for team: " + relayTeam.TeamName + " (" + relayTeam.RelayClass.Name + ")");
                            }
                        }
                    },
                    () =>
                    {
                        // Success callback: counts the team as Updated, whether it was found or
                        // newly created.
                        result.AddProcessed(ProcessingResultWithCount.CountType.Updated);
                    },
                    e =>
                    {
                        // Failure callback: records the exception and counts the team as an error.
                        result.AddError(e);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                    });
                }
            }
        }
    }
}
