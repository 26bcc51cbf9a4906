/*
 * Builds the pieces of an IOF XML 3.0 export and turns a finished message object into an
 * XmlDocument. ExportPerson, ExportEvent and ExportClub each create one IOF node from the
 * program's entry, event and club data. When the eventorVersion flag is set, they also normalise
 * names and report missing IDs to the shared ProcessingResult. The three IofXmlStatus overloads
 * map a single race entry, a combined multi-race result or a relay team to an IOF ResultStatus,
 * and the combined overload reuses the single-entry one for each race. ToXml stamps the message
 * with creator details, serialises it and adds a schema location to the root element.
 */
namespace GaldaVio.SiTimingBase
{
    using Base;
    using Base.Measurements;
    using ClubTypeConfig;
    using Constants;
    using CourseControlConfig;
    using Data;
    using GPS;
    using IOF;
    using MembershipTypeConfig;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    public static partial class IofXmlImportExport
    {
        private static partial class Version30
        {
            /// <summary>
            /// Lower bound of the birth-date range. It is held with MaxBirthDate as a pair of
            /// static fields shared by the whole class.
            /// </summary>
            private static readonly Date MinBirthDate = new Date(1900, 01, 01);
            /// <summary>
            /// Set once, when the static fields initialise, so it holds the date on which the class
            /// was first used rather than the current date at each call.
            /// </summary>
            private static readonly Date MaxBirthDate = Date.Today;

            /// <summary>
            /// Turns accented Latin letters into plain ASCII letters so names can go into the
            /// eventorVersion export. Any character not in the table passes through unchanged.
            /// </summary>
            private static class IOFNameNormaliser
            {
                /// <summary>
                /// Maps a character code to the one or more ASCII bytes that replace it. Ligatures
                /// and thorn map to two letters, for example 'Æ' becomes "Ae" and 'þ' becomes "th".
                /// </summary>
                private static readonly Dictionary<short, byte[]> converter;

                static IOFNameNormaliser()
                {
                    // Built once in the static constructor and only read afterwards. Each key must
                    // appear once, because Dictionary.Add throws on a duplicate key and would make
                    // the whole class unusable.
                    converter = new Dictionary<short, byte[]>();

                    converter.Add((short) 'À', new[] { (byte) 'A' });
                    converter.Add((short) 'Á', new[] { (byte) 'A' });
                    converter.Add((short) 'Â', new[] { (byte) 'A' });
                    converter.Add((short) 'Ã', new[] { (byte) 'A' });
                    converter.Add((short) 'Ä', new[] { (byte) 'A' });
                    converter.Add((short) 'Å', new[] { (byte) 'A' });
                    converter.Add((short) 'à', new[] { (byte) 'a' });
                    converter.Add((short) 'á', new[] { (byte) 'a' });
                    converter.Add((short) 'â', new[] { (byte) 'a' });
                    converter.Add((short) 'ã', new[] { (byte) 'a' });
                    converter.Add((short) 'ä', new[] { (byte) 'a' });
                    converter.Add((short) 'å', new[] { (byte) 'a' });
                    converter.Add((short) 'Æ', new[] { (byte) 'A', (byte) 'e' });
                    converter.Add((short) 'æ', new[] { (byte) 'a', (byte) 'e' });
                    converter.Add((short) 'Ç', new[] { (byte) 'C' });
                    converter.Add((short) 'ç', new[] { (byte) 'c' });
                    converter.Add((short) 'È', new[] { (byte) 'E' });
                    converter.Add((short) 'É', new[] { (byte) 'E' });
                    converter.Add((short) 'Ê', new[] { (byte) 'E' });
                    converter.Add((short) 'Ë', new[] { (byte) 'E' });
                    converter.Add((short) 'è', new[] { (byte) 'e' });
                    converter.Add((short) 'é', new[] { (byte) 'e' });
                    converter.Add((short) 'ê', new[] { (byte) 'e' });
                    converter.Add((short) 'ë', new[] { (byte) 'e' });
                    converter.Add((short) 'Ì', new[] { (byte) 'I' });
                    converter.Add((short) 'Í', new[] { (byte) 'I' });
                    converter.Add((short) 'Î', new[] { (byte) 'I' });
                    converter.Add((short) 'Ï', new[] { (byte) 'I' });
                    converter.Add((short) 'ì', new[] { (byte) 'i' });
                    converter.Add((short) 'í', new[] { (byte) 'i' });
                    converter.Add((short) 'î', new[] { (byte) 'i' });
                    converter.Add((short) 'ï', new[] { (byte) 'i' });
                    converter.Add((short) 'Ð', new[] { (byte) 'D' });
                    converter.Add((short) 'ð', new[] { (byte) 'd' });
                    converter.Add((short) 'Ñ', new[] { (byte) 'N' });
                    converter.Add((short) 'ñ', new[] { (byte) 'n' });
                    converter.Add((short) 'Ò', new[] { (byte) 'O' });
                    converter.Add((short) 'Ó', new[] { (byte) 'O' });
                    converter.Add((short) 'Ô', new[] { (byte) 'O' });
                    converter.Add((short) 'Õ', new[] { (byte) 'O' });
                    converter.Add((short) 'Ö', new[] { (byte) 'O' });
                    converter.Add((short) 'Ø', new[] { (byte) 'O' });
                    converter.Add((short) 'ò', new[] { (byte) 'o' });
                    converter.Add((short) 'ó', new[] { (byte) 'o' });
                    converter.Add((short) 'ô', new[] { (byte) 'o' });
                    converter.Add((short) 'õ', new[] { (byte) 'o' });
                    converter.Add((short) 'ö', new[] { (byte) 'o' });
                    converter.Add((short) 'ø', new[] { (byte) 'o' });
                    converter.Add((short) 'Ù', new[] { (byte) 'U' });
                    converter.Add((short) 'Ú', new[] { (byte) 'U' });
                    converter.Add((short) 'Û', new[] { (byte) 'U' });
                    converter.Add((short) 'Ü', new[] { (byte) 'U' });
                    converter.Add((short) 'ù', new[] { (byte) 'u' });
                    converter.Add((short) 'ú', new[] { (byte) 'u' });
                    converter.Add((short) 'û', new[] { (byte) 'u' });
                    converter.Add((short) 'ü', new[] { (byte) 'u' });
                    converter.Add((short) 'Ý', new[] { (byte) 'Y' });
                    converter.Add((short) 'ý', new[] { (byte) 'y' });
                    converter.Add((short) 'ÿ', new[] { (byte) 'y' });
                    converter.Add((short) 'Þ', new[] { (byte) 'T', (byte) 'h' });
                    converter.Add((short) 'þ', new[] { (byte) 't', (byte) 'h' });

                    converter.Add((short) 'Š', new[] { (byte) 'S' });
                    converter.Add((short) 'š', new[] { (byte) 's' });
                    converter.Add((short) 'Ž', new[] { (byte) 'Z' });
                    converter.Add((short) 'ž', new[] { (byte) 'z' });
                }

                /// <summary>
                /// Walks the name one character at a time and either expands it through the table
                /// or copies it as it is. For example, "Müller" becomes "Muller" and "Ærø" becomes
                /// "Aero". A null name throws when ToCharArray is called, and an empty name returns
                /// an empty string.
                /// </summary>
                public static string Normalise(string correctName)
                {
                    List<char> bytes = new List<char>();

                    foreach (char ch in correctName.ToCharArray())
                    {
                        if (converter.ContainsKey((short) ch))
                        {
                            // A list is used because one input character can become two output
                            // characters, so the output length can exceed the input length.
                            foreach (byte b in converter[(short) ch])
                                bytes.Add(Convert.ToChar(b));
                        }
                        else
                            bytes.Add(ch);
                    }

                    return new string(bytes.ToArray());
                }

            }

            // Person 30 **************************************


            private static IOF.Person ExportPerson(MembershipTypeConfig.MembershipTypeConfig[] membershipTypes, ProcessingResult result, Entry entryMaster, bool attemptGenderDobFromCategory, bool eventorVersion)
            {
                // Fields left unset here stay null or default in the serialised Person, so
                // optional IOF elements are left out rather than written empty.
                IOF.Person personObj = new IOF.Person();

                // Only the first competitor's name is exported, and only when the event's name
                // style uses competitor names. Without the Length check, Competitors[0] would
                // throw for an entry with no competitors.
                if (entryMaster.CombinedEvent.NameStyleType.UseCompetitorNames && entryMaster.Competitors.Length > 0)
                {
                    personObj.Name = new PersonName();

                    // In the eventorVersion export, both name parts go through IOFNameNormaliser
                    // so that accented letters are replaced by ASCII letters.
                    if (eventorVersion)
                    {
                        personObj.Name.Family = IofXmlImportExport.Version30.IOFNameNormaliser.Normalise(entryMaster.Competitors[0].ForenameSurname.Surname); // Eventor regexp restriction
                        personObj.Name.Given = IofXmlImportExport.Version30.IOFNameNormaliser.Normalise(entryMaster.Competitors[0].ForenameSurname.Forename); // Eventor regexp restriction
                    }
                    else
                    {
                        personObj.Name.Family = entryMaster.Competitors[0].ForenameSurname.Surname;
                        personObj.Name.Given = entryMaster.Competitors[0].ForenameSurname.Forename;
                    }
                }

                if (entryMaster.Competitors.Length > 0)
                {
                    List<Id> personIds = new List<Id>();

                    // Produces one Id for each configured membership type that the first
                    // competitor has a number for. The IOF id type comes from the membership
                    // type's IofXmlType.
                    foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in membershipTypes)
                    {
                        string membershipId = entryMaster.Competitors[0].GetMembershipNumber(membershipType);

                        // A missing number is skipped in both modes. It is reported as an error
                        // only for the eventorVersion export, and that export gets one error per
                        // missing type.
                        if (string.IsNullOrEmpty(membershipId))
                        {
                            if (eventorVersion)
                                result.AddError("Cannot find membership ID for: " + entryMaster.RecordRepresentation);
                        }
                        else
                        {
                            Id personId = new Id();
                            personId.type = membershipType.IofXmlType;
                            personId.Value = membershipId;
                            personIds.Add(personId);
                        }
                    }

                    // Id stays null when no membership numbers were found, so no empty Id list is
                    // written.
                    if (personIds.Count > 0)
                        personObj.Id = personIds.ToArray();
                }

                // The gender and birth date may be taken from the entry or, when
                // attemptGenderDobFromCategory is set, derived from the category by
                // GenderDateOfBirthToUse.
                GenderDateOfBirth genderDOB = GenderDateOfBirthToUse(entryMaster, attemptGenderDobFromCategory);

                if (genderDOB.Gender != null)
                {
                    // Only Male and Female map to an IOF sex. Any other gender value leaves sex at
                    // its default.
                    switch (genderDOB.Gender.Value)
                    {
                        case Gender.Male:
                            personObj.sex = PersonSex.M;
                            break;
                        case Gender.Female:
                            personObj.sex = PersonSex.F;
                            break;
                        default:
                            break;
                    }
                }
                if (genderDOB.DateOfBirth != null)
                    personObj.BirthDate = genderDOB.DateOfBirth.Value;

                // Nationality is written only when the combined event uses countries and the entry
                // has a non-empty country code.
                if (entryMaster.CombinedEvent.UseCountry && !string.IsNullOrEmpty(entryMaster.Country))
                {
                    personObj.Nationality = new Country();
                    personObj.Nationality.code = entryMaster.Country;
                }


                return personObj;
            }

            // *************************************************
            // IofXmlTime
            // *************************************************

            private static double IofXmlTime(TimeSpan input)
            {
                // The time is converted to seconds through the decimal helper and then cast to
                // double, which is the numeric type of the IOF time fields.
                return (double) TimeFunctions.TotalSecondsAsDecimal(input);
            }

            // *************************************************
            // IofXmlStatus
            // *************************************************

            private static ResultStatus IofXmlStatus(EntryEvent entry, CompetitiveFlags competitiveFlags, bool emmaClient)
            {
                // This branch covers a race whose results are still open: the event is not final
                // and not every card has come back. Here the status reports progress: Inactive
                // when there is no data, Active while on course, and a finished status once a
                // valid finish punch is seen.
                if (!entry.AllReturnedOrLostBroken && !entry.Event.FinalForResults)
                {
                    if (!entry.AnyData)
                        return ResultStatus.Inactive;

                    bool started = false;

                    // Despite its name, started becomes true only for a split on the finish
                    // control that is not marked Invalid. Any other splits leave the entry Active.
                    if (entry.GotResultData)
                    {
                        foreach (StoredSplit split in entry.Result.Splits)
                        {
                            if (split.CourseControlNumber != null && split.CourseControlNumber.Value == CourseControl.FinishControlNumber && !split.Invalid)
                            {
                                started = true;
                                break;
                            }
                        }
                    }
                    // A finished entry reports OK for the emmaClient caller and Finished
                    // otherwise. Finished does not claim the result is valid before it is final.
                    if (!started)
                        return ResultStatus.Active;
                    else
                    {
                        // Need to have some status!!

                        if (emmaClient)
                            return ResultStatus.OK;
                        else
                            return ResultStatus.Finished;

                        // DidNotFinish may be suitable, but teams are marked at active until all legs have finished so DNF doesn't fit better for the 'within a team' case
                    }
                }
                else
                {
                    // Final results are checked in this order: no data gives DidNotStart, a manual
                    // disqualification gives Disqualified, then the result data decides.
                    if (!entry.AnyData)
                        return ResultStatus.DidNotStart;
                    else if (entry.DisqManual)
                        return ResultStatus.Disqualified;

                    if (entry.GotResultData)
                    {
                        if (entry.Result.Disq)
                        {
                            // A disqualified result counts as DidNotFinish only when its reason
                            // text contains the configured DidNotFinish text. Every other
                            // disqualification is reported as MissingPunch.
                            if (entry.Result.DisqReason.Contains(DisqReasonHelper.StandardCodeToString(entry.Event.DisqReasonConfig, DisqReasonConfig.StandardCode.DidNotFinish)))
                                return ResultStatus.DidNotFinish;
                            else
                                return ResultStatus.MissingPunch;
                        }
                        else
                        {
                            // A valid result is reported as NotCompeting when the entry is
                            // non-competitive under the given flags, and as OK otherwise.
                            if (!entry.GetCompetitive(competitiveFlags))
                                return ResultStatus.NotCompeting;
                            else
                                return ResultStatus.OK;
                        }
                    }
                    else
                    {
                        // The entry has data but no result data, for example it was registered on
                        // course but no readout was stored, so it is treated as not finished.
                        return ResultStatus.DidNotFinish;
                    }
                }
            }

            /// <summary>
            /// Folds the statuses of each race in a combined event into one overall status.
            /// Non-competitive comes first, then overall OK, and otherwise the count of races with
            /// some outcome decides.
            /// </summary>
            private static ResultStatus IofXmlStatus(CombinedEventResult combinedEventResult, CompetitiveFlags competitiveFlags)
            {
                // OK        Runner    Competitor finished within the (possibly valid) time limit.
                // Finished  Runner    Competitor finished, but is not accepted as successfull finish. Used if competitor is disqualified for no other reason.
                // MissingPunch        Runner    Competitor finished, but did not punch needed controls. Note that this value makes more sense than DSQ for practical use,
                //                          but is not included in Eventor external ResultStatus type.
                // Disqualified        Runner    For this value there is no more specific one to use for instance used to indicate that a competitor is disqualified
                //                           because having been aided in route choice (cut across control line). <Note> Is it absolutely sure there exists no cases
                //                           where more specific values apply?
                // DidNotFinish        Runner    Competitor did not finish for some reason, for instance abandoned, hurt, misfortune, etc.
                //                              Can also indicate that competitor withdrew (intentional withdrawal) from the competition.
                // OverTime            Runner    Competitor exceeded the time limit. His/her result is (probably) not valid.
                // SportingWithdrawal  Runner    Competitor did not start after the call-up time. It can also indicate that the competitor voluntarily decided
                // NotCompeting

                if (!combinedEventResult.GetCompetitive(competitiveFlags))
                    return ResultStatus.NotCompeting;
                // When OKOverallAllEvents is false, the status is worked out from the count below.
                if (combinedEventResult.OKOverallAllEvents)
                    return ResultStatus.OK;

                // Counts races that have any recorded outcome. A race without an entry (null), or
                // one whose status is Inactive, Active, DidNotStart or NotCompeting, does not
                // count.
                int countSomeResult = 0;

                for (int i = 0; i < combinedEventResult.CombinedEventClass.EventDetails.Length; i++)
                {
                    EntryEvent entry = combinedEventResult.EventResult(i);

                    if (entry != null)
                    {
                        // emmaClient is false, so a race still open but past the finish reports
                        // Finished. Finished is in the counted list.
                        ResultStatus entryStatus = IofXmlStatus(entry, competitiveFlags, false);
                        switch (entryStatus) // CAREFUL HERE - ANY RESULT SUBJECT TO TIME LIMITS LIKE DNF, MP ETC COUNTS AS SOMETHING
                        {
                            case ResultStatus.OK:
                            case ResultStatus.Finished:
                            case ResultStatus.MissingPunch:
                            case ResultStatus.Disqualified:
                            case ResultStatus.DidNotFinish:
                            case ResultStatus.OverTime:
                            case ResultStatus.SportingWithdrawal:
                                countSomeResult++;
                                break;
                        }
                    }
                }

                // Worked example with three races. If no race counts, the result is DidNotStart.
                // If all three count while the overall result is not OK, the result is
                // MissingPunch. If one or two count, the result is DidNotFinish.
                if (countSomeResult == 0)
                    return ResultStatus.DidNotStart;
                else if (countSomeResult == combinedEventResult.CombinedEventClass.EventDetails.Length)
                    return ResultStatus.MissingPunch;
                else
                    return ResultStatus.DidNotFinish;
            }

            /// <summary>
            /// Maps a relay team's own status to an IOF status. Non-competitive teams are handled
            /// first, whatever their legs show.
            /// </summary>
            private static ResultStatus IofXmlStatus(RelayInterimResultSettings interimResultSettings, RelayTeam relayTeam)
            {
                if (relayTeam.NonCompetitive)
                    return ResultStatus.NotCompeting;

                // The team status depends on the interim settings passed in, so the same team can
                // map differently before and after results are final.
                RelayTeam.Status status = relayTeam.GetTeamStatus(interimResultSettings);

                switch (status)
                {
                    case RelayTeam.Status.ok:
                        return ResultStatus.OK;
                    // A team that has not started counts as DidNotStart only once the event is
                    // final for results. Before that it is reported as Inactive.
                    case RelayTeam.Status.dns:
                        if (relayTeam.Event.FinalForResults)
                            return ResultStatus.DidNotStart;
                        else
                            return ResultStatus.Inactive;
                    case RelayTeam.Status.dnf:
                        return ResultStatus.DidNotFinish;
                    case RelayTeam.Status.disq:
                        return ResultStatus.Disqualified;
                    case RelayTeam.Status.mp:
                        return ResultStatus.MissingPunch;
                    default:
                        // Adding a new value to RelayTeam.Status without a case here makes every
                        // export of such a team throw.
                        throw new ApplicationException("Unknown relay team status: " + status.ToString());
                }
            }

            // *************************************************
            // ExportEvent
            // *************************************************

            private static IOF.Event ExportEvent(Event eventObj, bool includeCombinedEventDetails)
            {
                // Only Name and one start date are filled in. The chosen shape decides whether the
                // date sits on the Event or on its single Race.
                IOF.Event eventNode = new IOF.Event();

                // For one race of a multi-race event, when details are requested, the Event
                // carries the combined name. One Race node then carries this race's order as
                // RaceNumber, plus its own name and date.
                if (!eventObj.CombinedEvent.IsSingleEvent && includeCombinedEventDetails)
                {
                    eventNode.Name = eventObj.CombinedEvent.Name;
                    eventNode.Race = new Race[1];
                    eventNode.Race[0] = new Race();
                    eventNode.Race[0].RaceNumber = eventObj.CombinedEventOrder.ToString();
                    eventNode.Race[0].Name = eventObj.Name;

                    eventNode.Race[0].StartTime = new DateAndOptionalTime();
                    eventNode.Race[0].StartTime.Date = eventObj.Date;
                }
                else
                {
                    // A single event, or a race exported without combined details, puts its own
                    // name and date straight on the Event.
                    eventNode.Name = eventObj.Name;

                    eventNode.StartTime = new DateAndOptionalTime();
                    eventNode.StartTime.Date = eventObj.Date;
                }

                return eventNode;
            }

            // *************************************************
            // ExportClub
            // *************************************************

            private static Organisation ExportClub(Event eventObj, ProcessingResult result, string club, bool eventorVersion)
            {
                // Returns null, so no organisation is written, when the event uses no club type or
                // the club text is null or empty.
                if (eventObj.CombinedEvent.ClubType == null || string.IsNullOrEmpty(club))
                    return null;

                Organisation organisationNode = new Organisation();
                // The entered club text is used for both names unless a configured club matches.
                organisationNode.Name = club;
                organisationNode.ShortName = club;

                if (eventObj.CombinedEvent.ClubType.ClubList != null)
                {
                    if (eventObj.CombinedEvent.ClubType.ClubList.Club != null)
                    {
                        foreach (Club clubInConfig in eventObj.CombinedEvent.ClubType.ClubList.Club)
                        {
                            // The match ignores case by comparing upper-cased names, and the first
                            // matching club wins. The configured spelling then replaces the
                            // entered one, so "city oc" would be exported under its configured
                            // name.
                            if (clubInConfig.Name.ToUpper() == club.ToUpper())
                            {
                                organisationNode.Name = clubInConfig.Name;
                                organisationNode.ShortName = clubInConfig.Name;

                                // A matching club with no configured ID keeps its configured name
                                // but gets no Id.
                                if (string.IsNullOrEmpty(clubInConfig.ID))
                                    break;

                                organisationNode.Id = new Id();
                                organisationNode.Id.Value = clubInConfig.ID;

                                break;
                            }
                        }
                    }

                    // Reported only for the eventorVersion export and only when a club list
                    // exists. An event with no ClubList exports names without IDs and reports no
                    // error.
                    if (eventorVersion && organisationNode.Id == null)
                        result.AddError("Cannot find ID for Club/Organisation: " + club);
                }

                return organisationNode;
            }

            // *************************************************
            // ToXml
            // *************************************************

            private static XmlDocument ToXml(Base.Application application, BaseMessageElement baseElement)
            {
                // These header fields are set before serialisation so that they appear in the
                // output. This call changes the passed message object.
                baseElement.createTime = DateTime.Now;
                baseElement.creator = application.Name + " v" + application.Version.ToString();

                XmlSerializer serializer = new XmlSerializer(baseElement.GetType());

                XmlDocument result = null;

                // The serialiser writes into memory, and the stream is rewound before loading.
                // Without resetting Position, the loader would start at the end of the stream and
                // find no document.
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    serializer.Serialize(stream, baseElement);

                    stream.Position = 0;
                    result = Base.XML.LoadDocument(stream);
                }

                // The namespace manager is used only to get the XML Schema instance namespace URI
                // for the new attribute, so that it is written as xsi:schemaLocation.
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(result.NameTable);
                nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                // The value pairs the IOF 3.0 namespace with its schema file, and the attribute is
                // appended to the root element after serialisation.
                XmlAttribute attr = result.CreateAttribute("schemaLocation", nsmgr.LookupNamespace("xsi"));
                attr.Value = "http://www.orienteering.org/datastandard/3.0 http://www.orienteering.org/datastandard/IOF.xsd";

                result.DocumentElement.Attributes.Append(attr);

                return result;
            }
        }
    }
}
