/*
 * Writes person results, persons and the event header as IOF XML elements through the XML writer
 * helper, and reads persons, control points and courses from IOF XML into entries, control masters
 * and courses. Export methods open and close nested elements in matched pairs, so the order of
 * writes is the layout of the output. Import methods report most bad values as errors on a result
 * object and keep going. A CourseImportContext holds the state for one course import run.
 * ControlPointImporter saves each control master and appends it to mastersInFile.
 * CourseElementImporter passes that list to ImportCourseVariant and records each course it creates
 * in courseLookup under its CourseAndVariantIds key.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.CourseControlConfig;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.SiTimingBase.DisqReasonConfig;

namespace GaldaVio.SiTimingBase
{
    public static partial class IofXmlImportExport
    {
        static partial class Version203
        {
            /// <summary>
            /// Writes one PersonResult for an entry in an event. It holds the Person, a Club block,
            /// and a Result with bib, cards, start and finish clocks, elapsed time, position,
            /// status, an optional leg number, intermediate splits and points. The Club block has
            /// an empty ClubId, the entry's club as ShortName and a fixed "other" country.
            /// legNumber is null for an individual result; when it is set, a TeamSequence element
            /// carries it.
            /// </summary>
            static void ExportPersonResult(XML xml, MembershipTypeConfig.MembershipTypeConfig membershipType, CompetitiveFlags competitiveFlags, bool attemptGenderDobFromCategory,
                EntryEvent entry, int? legNumber)
            {
                xml.openXmlElement("PersonResult");
                ExportPerson(xml, membershipType, entry.Entry, attemptGenderDobFromCategory);
                xml.openXmlElement("Club");
                xml.addXmlElement("ClubId", "");
                xml.addXmlElement("ShortName", entry.Entry.Club);
                xml.openXmlElement("CountryId");
                xml.addAttribute("value", "other");
                xml.closeXmlElement();
                // The second close ends Club, so the Result opened next is a sibling of Club
                // inside PersonResult.
                xml.closeXmlElement();

                xml.openXmlElement("Result");
                // BibNumber
                if (entry.Event.IsRelay)
                {
                    // Relay legs write only the display bib. Individual events can write two
                    // numbers: a StartNumber from the entry and a BibNumber from the entry-event.
                    // Each is written only when its bib type is configured and the number is
                    // non-empty.
                    xml.addXmlElement("BibNumber", entry.BibNumberForDisplay(true).Number);
                }
                else
                {

                    if (entry.Event.CombinedEvent.BibNumberTypeEntry != null &&
                         !string.IsNullOrEmpty(entry.Entry.BibNumberAndColour.Number))
                    {
                        xml.addXmlElement("StartNumber", entry.Entry.BibNumberAndColour.Number);
                    }

                    if (entry.Event.BibNumberTypeEntryEvent != null &&
                        !string.IsNullOrEmpty(entry.BibNumberAndColour.Number))
                    {
                        xml.addXmlElement("BibNumber", entry.BibNumberAndColour.Number);
                    }
                }
                // With no cards an empty CCard is still written, so every result carries a CCard
                // element with the punching unit type. Otherwise there is one CCard per card, in
                // array order.
                if (entry.SiCards.Length == 0)
                {
                    xml.openXmlElement("CCard");
                    xml.addXmlElement("CCardId", "");
                    xml.addXmlElementWithAttribute("PunchingUnitType", null, "value", PunchingSystem);
                    xml.closeXmlElement();
                }
                else
                {
                    foreach (SiCard siCard in entry.SiCards)
                    {
                        xml.openXmlElement("CCard");
                        xml.addXmlElement("CCardId", siCard.CardNumber.ToString());
                        xml.addXmlElementWithAttribute("PunchingUnitType", null, "value", PunchingSystem);
                        xml.closeXmlElement();
                    }
                }

                // Start and finish times
                foreach (StoredSplit split in entry.Result.Splits)
                {
                    // Only splits whose control number equals the start or finish constant and
                    // that have a time of day produce a clock. A start or finish split without a
                    // time of day leaves StartTime or FinishTime out entirely.
                    if (split.CourseControlNumber != null && split.CourseControlNumber == CourseControl.StartControlNumber && split.TimeOfDay != null)
                    {
                        xml.openXmlElement("StartTime");
                        xml.addXmlElement("Clock", entry.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay.Value, false));
                        xml.closeXmlElement();
                    }
                    if (split.CourseControlNumber != null && split.CourseControlNumber == CourseControl.FinishControlNumber && split.TimeOfDay != null)
                    {
                        xml.openXmlElement("FinishTime");
                        xml.addXmlElement("Clock", entry.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay.Value, false));
                        xml.closeXmlElement();
                    }
                }

                // Time is written only when a total exists. The timeFormat attribute and the value
                // use the same display format type, so a reader can parse one with the other.
                if (entry.Result.TotalTime != null)
                {
                    xml.openXmlElement("Time");
                    xml.addAttribute("timeFormat", entry.Event.CombinedEvent.TimeFormat(TimeFormatType.Display));
                    xml.addValue(entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, entry.Result.TotalTime.Value));
                    xml.closeXmlElement();
                }

                // A non-competitive sort order forces an empty ResultPosition even when a position
                // is known. Otherwise the position is written only when it exists and GotResult is
                // true, and an empty element is written in every other case. The object cast makes
                // the null test a plain reference check that no == overload can affect.
                if (entry.Event.CombinedEvent.NonCompetitiveEventSortOrder != null)
                {
                    xml.addXmlElement("ResultPosition", "");
                }
                else if ((object)entry.Position != null && entry.Position.GotResult)
                {
                    xml.addXmlElement("ResultPosition", entry.Position.ToString());
                }
                else
                {
                    xml.addXmlElement("ResultPosition", "");
                }
                xml.openXmlElement("CompetitorStatus");
                // The status string is worked out by IofXmlStatus(EntryEvent, CompetitiveFlags)
                // from the entry's data, disqualification state and the competitive flags.
                xml.addAttribute("value", IofXmlStatus(entry, competitiveFlags));
                xml.closeXmlElement();
                if (legNumber != null)
                {
                    xml.addXmlElement("TeamSequence", legNumber.Value.ToString());
                }

                foreach (StoredSplit split in entry.Result.Splits)
                {
                    // Only intermediate controls are written: the control number must lie strictly
                    // between the start and finish constants, and the published sequence must not
                    // be "*". Splits marked "*" are left out of the export.
                    if (split.CourseControlNumber != null && split.CourseControlNumber > CourseControl.StartControlNumber && split.CourseControlNumber < CourseControl.FinishControlNumber &&
                        split.PublishedSequence != "*")
                    {
                        xml.openXmlElement("SplitTime");
                        xml.addAttribute("sequence", split.Sequence);
                        if (entry.Class.Course.ResultMethod == ResultMethod.Points)
                        {
                            // The scorePoints attribute appears only on points courses, and the
                            // same test decides whether the FinalScore Point elements below are
                            // written.
                            xml.addAttribute("scorePoints", split.Points.ToString());
                        }
                        xml.addXmlElement("ControlCode", split.PublishedCode);
                        // A split with no cumulative Total still gets its SplitTime and
                        // ControlCode, just without a Time child.
                        if (split.Total != null)
                        {
                            xml.openXmlElement("Time");
                            xml.addAttribute("timeFormat", entry.Event.CombinedEvent.TimeFormat(TimeFormatType.Display));
                            xml.addValue(entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Total.Value));
                            xml.closeXmlElement();
                        }
                        xml.closeXmlElement();
                    }
                }

                if (entry.Class.Course.ResultMethod == ResultMethod.Points)
                {
                    xml.openXmlElement("Point");
                    xml.addAttribute("type", "FinalScore");
                    xml.addAttribute("value", entry.Result.FinalScore.ToString());
                    xml.closeXmlElement();

                    // FinalScore is always written on points courses. PenaltyScore is written only
                    // when the penalty is non-zero, with a minus sign prefixed: a penalty of 20
                    // becomes "-20".
                    if (entry.Result.Penalty != 0)
                    {
                        xml.openXmlElement("Point");
                        xml.addAttribute("type", "PenaltyScore");
                        xml.addAttribute("value", "-" + entry.Result.Penalty.ToString());
                        xml.closeXmlElement();
                    }
                }

                // An Award point needs both that the course has awards and that a non-empty level
                // comes back for this entry.
                if (entry.Class.Course.GotAwards)
                {
                    string awardLevel = AwardLevel.GetAwardLevel(entry);
                    if (!string.IsNullOrEmpty(awardLevel))
                    {
                        xml.openXmlElement("Point");
                        xml.addAttribute("type", "Award");
                        xml.addAttribute("value", awardLevel);
                        xml.closeXmlElement();
                    }
                }

                // These two closes match the Result and PersonResult opens earlier in this method;
                // dropping either would leave the following output nested wrongly.
                xml.closeXmlElement(); // Result
                xml.closeXmlElement(); // PersonResult
            }

            /// <summary>
            /// Key pairing a course id with a course variation id, used for courseLookup. Instances
            /// come only from the factory, which refuses null or empty parts, so both fields are
            /// non-null and GetHashCode and Equals can use them directly.
            /// </summary>
            class CourseAndVariantIds
            {
                public static bool operator ==(CourseAndVariantIds x, CourseAndVariantIds y)
                {
                    if (object.ReferenceEquals(x, y)) { return true; }
                    // The casts to object stop these null tests from calling this operator again,
                    // which would recurse without end.
                    if ((object)x == null || (object)y == null) { return false; }
                    return x.Equals(y);
                }
                public static bool operator !=(CourseAndVariantIds x, CourseAndVariantIds y)
                {
                    return !(x == y);
                }
                /// <summary>
                /// Builds a key from the two ids, or returns null when either is null or empty;
                /// callers skip null keys. For example (" C1 ", "V2") gives C1/V2, and ("C1", "")
                /// gives null. Emptiness is tested before trimming, so an all-space id passes the
                /// test and is stored as an empty string.
                /// </summary>
                public static CourseAndVariantIds CreateCourseAndVariantIds(string courseId, string courseVariantId)
                {
                    if(!string.IsNullOrEmpty(courseId) && !string.IsNullOrEmpty(courseVariantId))
                    {
                        return new CourseAndVariantIds(courseId, courseVariantId);
                    }
                    return null;
                }
                private CourseAndVariantIds(string courseId, string courseVariantId)
                {
                    this.courseId = courseId.Trim();
                    this.courseVariantId = courseVariantId.Trim();
                }
                string courseId;
                string courseVariantId;
                public override bool Equals(object obj)
                {
                    // Any other type falls through to reference equality, which is false for an
                    // object that is not this instance.
                    if (obj is CourseAndVariantIds) { return Equals(obj as CourseAndVariantIds); }
                    return base.Equals(obj);
                }
                public bool Equals(CourseAndVariantIds obj)
                {
                    // string == compares ordinally and case-sensitively, so "c1" and "C1" make
                    // different keys. Trimming in the constructor makes surrounding spaces
                    // irrelevant.
                    return (this.courseId == obj.courseId && this.courseVariantId == obj.courseVariantId);
                }
                public override int GetHashCode()
                {
                    // XOR of the two hashes gives equal keys equal hashes, as Dictionary requires.
                    // A swapped pair hashes the same, but Equals still tells the two apart.
                    return this.courseId.GetHashCode() ^ this.courseVariantId.GetHashCode();
                }
                public override string ToString()
                {
                    // Shows the key as course id and variant id joined by a slash, e.g. C1/V2.
                    return this.courseId + "/" + this.courseVariantId;
                }
            }

            /// <summary>
            /// Fills entryMaster from one Person element: name, sex, birth date, category,
            /// handicap, membership numbers and nationality. Problems are added to result as errors
            /// and the rest of the element is still read. A non-numeric Handicap is the exception:
            /// int.Parse throws a FormatException instead.
            /// </summary>
            static void ImportPerson(DataTransaction transaction, ProcessingResultWithCount result, XmlElement personElement, Entry entryMaster)
            {
                string forename = XML.getNodeValue(personElement, "PersonName/Given");
                // Given and family names are capped at 35 characters: a 40-character name keeps
                // its first 35 and an error records the full value.
                if (forename.Length > 35)
                {
                    result.AddError("Forename is too long and has been truncated: " + forename);
                    forename = forename.Substring(0, 35);
                }
                string surname = XML.getNodeValue(personElement, "PersonName/Family");
                if (surname.Length > 35)
                {
                    result.AddError("Name is too long and has been truncated: " + surname);
                    surname = surname.Substring(0, 35);
                }
                EntriesImportHelper.ImportSoloName(entryMaster, new ForenameSurname(forename, surname));

                // Sex and birth date are stored on the first competitor, so they are read only
                // when the entry has at least one.
                if (entryMaster.Competitors.Length > 0)
                {
                    // Sex is read from an attribute on the Person element itself, where
                    // ExportPerson writes it. Only "M" and "F" are accepted. Missing or empty
                    // leaves the gender unchanged, and any other value is reported.
                    string genderString = XML.getAttributeValue(personElement, "", "sex");
                    if (!string.IsNullOrEmpty(genderString))
                    {
                        switch (genderString)
                        {
                            case "M":
                                entryMaster.Competitors[0].Gender = Gender.Male;
                                break;
                            case "F":
                                entryMaster.Competitors[0].Gender = Gender.Female;
                                break;
                            default:
                                result.AddError("Invalid gender: " + genderString);
                                break;
                        }
                    }

                    string birthDateString = XML.getNodeValue(personElement, "BirthDate/Date");
                    if (!string.IsNullOrEmpty(birthDateString))
                    {
                        // A 4-character value is taken as a year alone and stored as 31 December
                        // of that year, so "1985" becomes 1985-12-31. A 10-character value must
                        // match yyyy-MM-dd exactly under the invariant culture. Any other length
                        // is reported as an unknown format.
                        if (birthDateString.Length == 4)
                        {
                            int birthDateInt;
                            if (int.TryParse(birthDateString, out birthDateInt))
                            {
                                entryMaster.Competitors[0].DateOfBirth = new Date(birthDateInt, 12, 31);
                            }
                            else
                            {
                                result.AddError("Cannot parse year of birth: " + birthDateString);
                            }
                        }
                        else if (birthDateString.Length == 10)
                        {
                            DateTime birthDateDateTime;
                            if (DateTime.TryParseExact(birthDateString,
                                "yyyy-MM-dd",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.None,
                                out birthDateDateTime))
                            {
                                entryMaster.Competitors[0].DateOfBirth = new Date(birthDateDateTime);
                            }
                            else
                            {
                                result.AddError("Cannot parse date of birth: " + birthDateString);
                            }
                        }
                        else
                        {
                            result.AddError("Unkown date of birth format: " + birthDateString);
                        }
                    }
                }

                // Category
                if (entryMaster.CombinedEvent.CategoryType != null)
                {
                    // An AgeClass in the file takes priority. When it is absent and a competitor
                    // exists, the category is derived from the gender and birth date set just
                    // above, as of the event's DateForAge. That is why the sex and birth-date
                    // steps must come first.
                    string category = XML.getNodeValue(personElement, "AgeClass");
                    if (category == null && entryMaster.Competitors.Length > 0)
                    {
                        category = entryMaster.CombinedEvent.CategoryType.CategoryFromGenderDateOfBirth(
                            entryMaster.CombinedEvent.DateForAge, entryMaster.Competitors[0].Gender, entryMaster.Competitors[0].DateOfBirth);
                    }
                    // The category is cut to 6 characters, then upper-cased when CategoryCapsLock
                    // is set, and only then validated. An invalid category leaves the entry's
                    // existing category untouched and reports an error.
                    if (category != null && category.Length > 6)
                    {
                        result.AddError(entryMaster.CombinedEvent.CategoryType.Label + " too long: " + category);
                        category = category.Substring(0, 6);
                    }
                    if (category != null && 
                        entryMaster.CombinedEvent.CategoryType.CategoryCapsLock)
                    {
                        category = category.ToUpper();
                    }
                    if (entryMaster.CombinedEvent.CategoryType.ValidCategory(category))
                    {
                        entryMaster.Category = category;
                    }
                    else
                    {
                        result.AddError(entryMaster.NameForDisplay + " has an invalid " + entryMaster.CombinedEvent.CategoryType.Label + ".");
                    }
                }

                // Handicap
                if (!string.IsNullOrEmpty(XML.getNodeValue(personElement, "Handicap")))
                {
                    entryMaster.Handicap = int.Parse(XML.getNodeValue(personElement, "Handicap"));
                }

                // Membership numbers
                foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in entryMaster.CombinedEvent.MembershipTypes)
                {
                    // Every PersonId under the element is tested against each configured
                    // membership type. GetElementsByTagName searches all descendants, not just
                    // direct children.
                    XmlNodeList personIds = personElement.GetElementsByTagName("PersonId");
                    foreach (XmlElement personId in personIds)
                    {
                        string iofXmlTypeString = XML.getAttributeValue(personId, "", "type");
                        bool gotIofMatchingType = false;
                        // A PersonId matches when any of these tests passes, tried in this order:
                        // its type equals the membership type's Name; it equals the type's
                        // IofXmlType; it is "nat" and this is the first configured type; it is
                        // "int" and this is the standard IOF type; or it has no type while the
                        // file holds exactly one PersonId and the event has exactly one membership
                        // type.
                        if (iofXmlTypeString == membershipType.Name.ToString())
                        {
                            gotIofMatchingType = true;
                        }
                        else if (!string.IsNullOrEmpty(membershipType.IofXmlType) && iofXmlTypeString == membershipType.IofXmlType.ToString())
                        {
                            gotIofMatchingType = true;
                        }
                        else if (iofXmlTypeString == "nat" && (object)membershipType == (object)entryMaster.CombinedEvent.MembershipTypes[0])
                        {
                            gotIofMatchingType = true;
                        }
                        else if (iofXmlTypeString == "int" && membershipType.Name == MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.IOF).Name)
                        {
                            gotIofMatchingType = true;
                        }
                        else if (String.IsNullOrEmpty(iofXmlTypeString) && personIds.Count == 1 && entryMaster.CombinedEvent.MembershipTypes.Length == 1)
                        {
                            gotIofMatchingType = true; // if no match, and only one in file and one in program, then allow it
                        }

                        if (gotIofMatchingType)
                        {
                            // For a matched id, an empty number is reported only when the type
                            // says the number should be present. A number that fails validation is
                            // reported, and only a valid number is stored on the first competitor.
                            string importedMembershipNumber = XML.getNodeValue(personId, "");
                            if (string.IsNullOrEmpty(importedMembershipNumber))
                            {
                                if (membershipType.MembershipNumberRequired == RequiredField.ShouldHave)
                                {
                                    result.AddError(entryMaster.NameForDisplay + " " + MembershipTypeHelper.MembershipNumberName(membershipType) + " missing.");
                                }
                            }
                            else if (!MembershipTypeHelper.Validate(membershipType, importedMembershipNumber))
                            {
                                result.AddError(entryMaster.NameForDisplay + " " + MembershipTypeHelper.MembershipNumberName(membershipType) + " invalid.");
                            }
                            else
                            {
                                entryMaster.Competitors[0].SetMembershipNumber(membershipType, importedMembershipNumber);
                            }
                        }
                    }
                }

                // Country
                if (XML.getXmlElement(personElement, "Nationality/CountryId") != null)
                {
                    // Nationality is read only when Nationality/CountryId exists. Its value
                    // attribute goes through ConvertCountryCode before being stored.
                    entryMaster.Country = ConvertCountryCode(XML.getAttributeValue(personElement, "Nationality/CountryId", "value"));
                }
            }

            /// <summary>
            /// Writes one Person element. Names are written only when the name style uses
            /// competitor names and a competitor exists. A PersonId typed "nat" is always written;
            /// it carries the first competitor's number for the given membership type, or no value
            /// when either is missing. Gender and birth date come from GenderDateOfBirthToUse,
            /// which also receives attemptGenderDobFromCategory.
            /// </summary>
            static void ExportPerson(XML xml, MembershipTypeConfig.MembershipTypeConfig membershipType, Entry entryMaster, bool attemptGenderDobFromCategory)
            {
                xml.openXmlElement("Person");
                if (entryMaster.CombinedEvent.NameStyleType.UseCompetitorNames && entryMaster.Competitors.Length > 0)
                {
                    xml.openXmlElement("PersonName");
                    xml.addXmlElement("Family", entryMaster.Competitors[0].ForenameSurname.Surname);
                    xml.addXmlElement("Given", entryMaster.Competitors[0].ForenameSurname.Forename);
                    xml.closeXmlElement();
                }
                xml.openXmlElement("PersonId");
                xml.addAttribute("type", "nat");
                if (entryMaster.Competitors.Length > 0 && membershipType != null)
                {
                    xml.addValue(entryMaster.Competitors[0].GetMembershipNumber(membershipType));
                }
                xml.closeXmlElement();

                GenderDateOfBirth genderDateOfBirth = GenderDateOfBirthToUse(entryMaster, attemptGenderDobFromCategory);

                // PersonName and PersonId have been closed by this point, so Person is the open
                // element when sex is added. That is where ImportPerson looks for it. A gender
                // value other than Male or Female writes no sex attribute.
                if (genderDateOfBirth.Gender != null)
                {
                    switch (genderDateOfBirth.Gender.Value)
                    {
                        case Gender.Male:
                            xml.addAttribute("sex", "M");
                            break;
                        case Gender.Female:
                            xml.addAttribute("sex", "F");
                            break;
                    }
                }
                if (genderDateOfBirth.DateOfBirth != null)
                {
                    xml.openXmlElement("BirthDate");
                    xml.openXmlElement("Date");
                    // The yyyy-MM-dd form is the 10-character layout that ImportPerson parses
                    // exactly.
                    xml.addValue(genderDateOfBirth.DateOfBirth.Value.ToString("yyyy-MM-dd"));
                    xml.closeXmlElement();
                    xml.closeXmlElement();
                }

                // Nationality is written only when the event uses countries and the entry has one.
                // The using block stands in for the explicit close used elsewhere, which keeps
                // Person's own close below balanced.
                if (entryMaster.CombinedEvent.UseCountry && !string.IsNullOrEmpty(entryMaster.Country))
                {
                    using (xml.openXmlElement("Nationality"))
                    {
                        xml.addXmlElementWithAttribute("CountryId", null, "value", entryMaster.Country);
                    }
                }

                xml.closeXmlElement();
            }

            /// <summary>
            /// Writes the Event header. eventForm is teamSingleDay for relays and IndSingleDay
            /// otherwise. It also writes the numeric ID, the name, a "loc" classification and the
            /// start date. The organiser club is the club on the active licence, with a fixed GBR
            /// country.
            /// </summary>
            static void ExportEvent(XML xml, Event eventObj)
            {
                xml.openXmlElement("Event");
                xml.addAttribute("eventForm", eventObj.IsRelay ? "teamSingleDay" : "IndSingleDay");
                xml.addXmlElement("EventId", eventObj.ID.ToString());
                xml.addXmlElement("Name", eventObj.Name);
                xml.openXmlElement("EventClassificationId");
                xml.addAttribute("type", "loc");
                xml.closeXmlElement();
                xml.openXmlElement("StartDate");
                xml.openXmlElement("Date");
                // The dateFormat attribute text and the .NET pattern passed to ToString describe
                // the same layout; change them together.
                xml.addAttribute("dateFormat", "YYYY-MM-DD");
                xml.addValue(eventObj.Date.ToString("yyyy-MM-dd"));
                xml.closeXmlElement();
                xml.closeXmlElement();
                xml.openXmlElement("Organiser");
                xml.openXmlElement("Club");
                xml.addXmlElement("ClubId", "");
                xml.addXmlElement("ShortName", eventObj.Database.ActiveLicence.LicenceDetails.Club); 
                xml.openXmlElement("CountryId");
                xml.addAttribute("value", "GBR");
                // These four closes end CountryId, Club, Organiser and Event, in that order.
                xml.closeXmlElement();
                xml.closeXmlElement();
                xml.closeXmlElement();
                xml.closeXmlElement();
            }

            /// <summary>
            /// Maps an entry to an IOF competitor status. Before the results are final, while not
            /// every card is back, an entry reads Inactive without data and Active with it. After
            /// that the tests run in this order: no data gives DidNotStart; a manual
            /// disqualification gives Disqualified; with result data, a disqualification gives
            /// DidNotFinish or MisPunch, then non-competitive gives NotCompeting, and otherwise OK.
            /// Data without result data gives DidNotFinish.
            /// </summary>
            static string IofXmlStatus(EntryEvent entry, CompetitiveFlags competitiveFlags)
            {
                if (!entry.AllReturnedOrLostBroken && !entry.Event.FinalForResults)
                {
                    if (!entry.AnyData)
                    {
                        return "Inactive";
                    }
                    else
                    {
                        return "Active"; 
                    }
                }
                else if (!entry.AnyData)
                {
                    return "DidNotStart";
                }
                else if(entry.DisqManual)
                {
                    // The manual disqualification is tested before the result data, so it
                    // overrides any computed status.
                    return "Disqualified";
                }
                else if(entry.GotResultData)
                {
                    if (entry.Result.Disq)
                    {
                        // This is a substring test. Any disqualification reason text that contains
                        // the configured did-not-finish code is reported as DidNotFinish, and
                        // every other disqualification as MisPunch.
                        if (entry.Result.DisqReason.Contains(DisqReasonHelper.StandardCodeToString(entry.Event.DisqReasonConfig,
                            DisqReasonConfig.StandardCode.DidNotFinish)))
                        {
                            return "DidNotFinish";
                        }
                        else
                        {
                            return "MisPunch";
                        }
                    }
                    else if (!entry.GetCompetitive(competitiveFlags))
                    {
                        return "NotCompeting";
                    }
                    else
                    {
                        return "OK";
                    }
                }
                return "DidNotFinish";
            }

            /// <summary>
            /// Maps a relay team to an IOF status. A non-competitive team is NotCompeting whatever
            /// its team status. Otherwise each known team status maps to one string, and any other
            /// value throws ApplicationException.
            /// </summary>
            static string IofXmlStatus(RelayTeam relayTeam)
            {
                if(relayTeam.NonCompetitive)
                {
                    return "NotCompeting";
                }
                RelayTeam.Status teamStatus = relayTeam.GetTeamStatus(null);
                switch(teamStatus)
                {
                    case RelayTeam.Status.ok:
                        return "OK";
                    case RelayTeam.Status.dns:
                        return "DidNotStart";
                    case RelayTeam.Status.dnf:
                        return "DidNotFinish";
                    case RelayTeam.Status.disq:
                        return "Disqualified";
                    case RelayTeam.Status.mp:
                        return "MisPunch";
                    default:
                        throw new ApplicationException("Unknown relay team status: " + teamStatus.ToString());
                }
            }

            /// <summary>
            /// State shared by the importers during one course import run: the error flag, the
            /// control masters gathered so far, the course elements, the event, the result for
            /// errors, the class handling mode, the start time precedence and the course lookup.
            /// </summary>
            sealed class CourseImportContext
            {
                /// <summary>
                /// Set once the first map-position parse error has been added, so a file with many
                /// bad positions produces one error.
                /// </summary>
                public bool mapPointParseErrorReported;
                public List<ControlMaster> mastersInFile;
                public XmlNodeList courseElements;
                public Event eventObj;
                public ProcessingResult result;
                public ClassesImport classesImport;
                public CourseControlTimePrecedence[] startTimePrecedence;
                /// <summary>
                /// CourseElementImporter fills this with Dictionary.Add, so the same course and
                /// variation id pair appearing twice raises ArgumentException.
                /// </summary>
                public Dictionary<CourseAndVariantIds, Course> courseLookup;
            }

            /// <summary>
            /// Carries the XML node of the control point currently being imported.
            /// </summary>
            sealed class ControlNodeContext
            {
                public XmlNode childNode;
            }

            /// <summary>
            /// Imports one control point element into a control master found or created by its
            /// trimmed published code. It copies the descriptions, map position, card-5 codes and a
            /// start or finish station, saves the master, and appends it to mastersInFile for the
            /// course variants that follow.
            /// </summary>
            sealed class ControlPointImporter
            {
                public ControlNodeContext nodeContext;
                public CourseImportContext importContext;
                public string publishedCode;

                public void Import(DataTransaction transaction)
                {
                    ControlMaster controlMaster = ControlMaster.FindOrCreate(importContext.eventObj, publishedCode.Trim());
                    XmlElement childElement = (XmlElement)nodeContext.childNode;

                    // Descriptions are overwritten only when the file gives a non-empty value, so
                    // an empty element keeps what the master already has.
                    if (!string.IsNullOrEmpty(XML.getNodeValue(childElement, "TextDescription")))
                    {
                        controlMaster.Description = XML.getNodeValue(childElement, "TextDescription");
                    }
                    if (!string.IsNullOrEmpty(XML.getNodeValue(childElement, "TextShortDescription")))
                    {
                        controlMaster.ShortDescription = XML.getNodeValue(childElement, "TextShortDescription");
                    }

                    // Map point
                    if (XML.getXmlElement(childElement, "MapPosition") != null)
                    {
                        try
                        {
                            // double.Parse uses the current culture, so "1.5" fails where the
                            // decimal separator is a comma. The FormatException is caught, an
                            // error is reported once per run, and LonLat keeps its old value.
                            controlMaster.LonLat = new PointDouble(
                                double.Parse(XML.getAttributeValue(childElement, "MapPosition", "x")),
                                double.Parse(XML.getAttributeValue(childElement, "MapPosition", "y")));
                        }
                        catch (System.FormatException)
                        {
                            if (!importContext.mapPointParseErrorReported)
                            {
                                importContext.result.AddError("Failed to parse map points (incorrect international settings for decimal point?).");
                                importContext.mapPointParseErrorReported = true;
                            }
                        }
                    }

                    // Card 5 numbers
                    foreach (XmlElement controlCode in childElement.GetElementsByTagName("ControlCode"))
                    {
                        // Each ControlCode descendant that parses as an integer is added as a
                        // card-5 control code; codes that are not numeric are skipped without an
                        // error.
                        int card5;
                        if (int.TryParse(XML.getNodeValue(controlCode, ""), out card5))
                        {
                            controlMaster.AddControlAllowForCard5(card5);
                        }
                    }

                    // The element name decides the station: StartPoint adds a start station,
                    // FinishPoint a finish station, and any other element adds none.
                    if (nodeContext.childNode.Name == "StartPoint")
                    {
                        controlMaster.AddStation(new StationConfigCourse(StationMode.Start));
                    }
                    if (nodeContext.childNode.Name == "FinishPoint")
                    {
                        controlMaster.AddStation(new StationConfigCourse(StationMode.Finish));
                    }

                    // The master is saved before it is added to mastersInFile, so the list holds
                    // only saved masters.
                    controlMaster.Save(transaction, false, false);

                    importContext.mastersInFile.Add(controlMaster);
                }
            }

            /// <summary>
            /// Imports one Course element. When it has more than one variation and the event does
            /// not allow variants, each variation becomes its own course. Otherwise one course
            /// takes every variation as a variant. Each course is saved with its variants, given
            /// classes according to classesImport, and registered in courseLookup when its ids are
            /// present.
            /// </summary>
            sealed class CourseElementImporter
            {
                public CourseImportContext importContext;
                public XmlElement courseElement;

                public void Import(DataTransaction transaction)
                {
                    XmlNodeList courseVariations = courseElement.GetElementsByTagName("CourseVariation");
                    // For example, course "Blue" with variations "A" and "B" in an event without
                    // variants becomes courses "Blue_A" and "Blue_B". With variants allowed, or
                    // with a single variation, there is one course "Blue".
                    if (courseVariations.Count > 1 && !importContext.eventObj.VariantsAllowed)
                    {
                        foreach (XmlElement courseVariation in courseVariations)
                        {
                            string courseNameVariation = "";
                            // The null checks run before Trim, so a missing CourseName gives an
                            // empty base name and a missing variation Name adds no suffix. For
                            // example, "Blue" with no variation name stays "Blue".
                            if (XML.getNodeValue(courseElement, "CourseName") != null)
                            {
                                courseNameVariation = XML.getNodeValue(courseElement, "CourseName").Trim();
                            }
                            if (XML.getNodeValue(courseVariation, "Name") != null)
                            {
                                courseNameVariation += "_" + XML.getNodeValue(courseVariation, "Name").Trim();
                            }
                            Course course = FindOrCreateCourse(transaction, importContext.eventObj, courseNameVariation);
                            // true is passed for every split course, since each one receives
                            // exactly one variant.
                            ImportCourseVariant(transaction, importContext.result, courseVariation, importContext.startTimePrecedence, course, importContext.mastersInFile, true);
                            course.SaveAndVariants(transaction);

                            // ImportFromFile reads classes from the shared Course element, so
                            // every split course gets the classes listed there. Both create modes
                            // make one default class, and any other mode creates none.
                            switch (importContext.classesImport)
                            {
                                case ClassesImport.ImportFromFile:
                                    ImportClasses(transaction, importContext.result, courseElement, course);
                                    break;
                                case ClassesImport.CreateClassWithCourseName:
                                case ClassesImport.CreateDefaultClasses:
                                    Class.CreateDefaultClass(course).Save(transaction, false, false);
                                    break;

                            }

                            // The key uses the course's CourseId with this variation's own
                            // CourseVariationId. When either is missing, the course is simply not
                            // registered.
                            CourseAndVariantIds ids = CourseAndVariantIds.CreateCourseAndVariantIds(
                                XML.getNodeValue(courseElement, "CourseId"), XML.getNodeValue(courseVariation, "CourseVariationId"));
                            if (ids != null)
                            {
                                importContext.courseLookup.Add(ids, course);
                            }
                        }
                    }
                    else
                    {
                        string courseName = "";
                        if (XML.getNodeValue(courseElement, "CourseName") != null)
                        {
                            courseName = XML.getNodeValue(courseElement, "CourseName").Trim();
                        }
                        Course courseObj = FindOrCreateCourse(transaction, importContext.eventObj, courseName);
                        // Only the first variation gets true as the last argument; later variants
                        // are imported with false.
                        bool isFirst = true;
                        foreach (XmlElement courseVariation in courseVariations)
                        {
                            ImportCourseVariant(transaction, importContext.result, courseVariation, importContext.startTimePrecedence, courseObj, importContext.mastersInFile, isFirst);
                            isFirst = false; // only set updating controls when first
                        }
                        courseObj.SaveAndVariants(transaction);

                        switch (importContext.classesImport)
                        {
                            case ClassesImport.ImportFromFile:
                                ImportClasses(transaction, importContext.result, courseElement, courseObj);
                                break;
                            case ClassesImport.CreateClassWithCourseName:
                            case ClassesImport.CreateDefaultClasses:
                                Class.CreateDefaultClass(courseObj).Save(transaction, false, false);
                                break;
                        }

                        // A course with no variations is still created and saved but not
                        // registered in courseLookup. Only the first variation's id is registered,
                        // so ids of later variations do not map to the course.
                        if (courseVariations.Count > 0) // observed that courses can have zero variants
                        {
                            CourseAndVariantIds ids = CourseAndVariantIds.CreateCourseAndVariantIds(
                                XML.getNodeValue(courseElement, "CourseId"),
                                XML.getNodeValue((XmlElement)courseVariations[0], "CourseVariationId"));
                            if (ids != null)
                            {
                                importContext.courseLookup.Add(ids, courseObj);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the value attribute of the first Point descendant whose type matches
            /// pointsTypeName ignoring case, or null when none matches. "finalscore" finds the
            /// FinalScore point that ExportPersonResult writes.
            /// </summary>
            private static string getPointsType(XmlElement resultElement, string pointsTypeName)
            {
                XmlNodeList points = resultElement.GetElementsByTagName("Point");
                foreach (XmlElement point in points)
                {
                    if (point.GetAttribute("type").ToLower() == pointsTypeName.ToLower())
                    {
                        return point.GetAttribute("value");
                    }
                }
                return null;
            }

            /// <summary>
            /// Holds a map from course id text to relay class; TeamCombinationImporter carries one
            /// alongside the shared course import state.
            /// </summary>
            sealed class RelayClassContext
            {
                public Dictionary<string, RelayClass> courseIdToRelayClass;
            }

            sealed partial class TeamCombinationImporter
            {
                /// <summary>
                /// The relay class map, the shared course import state and the TeamCombination
                /// element being read.
                /// </summary>
                public RelayClassContext relayClassContext;
                public CourseImportContext importContext;
                public XmlElement teamCombinationElement;
            }

            /// <summary>
            /// Parses an element's text as a time span, returning null when the text is empty. The
            /// format comes from timeFormat, then clockFormat, then defaultFormat. Time elements
            /// written by ExportPersonResult carry timeFormat, so they name their own format when
            /// read back.
            /// </summary>
            private static TimeSpan? ParseTimeSpan(XmlElement element, string defaultFormat)
            {
                string nodeValue = XML.getNodeValue(element, "");
                if(string.IsNullOrEmpty(nodeValue))
                {
                    return null;
                }
                string format = XML.getAttributeValue(element, "", "timeFormat");
                if (string.IsNullOrEmpty(format))
                {
                    format = XML.getAttributeValue(element, "", "clockFormat");
                }
                if (string.IsNullOrEmpty(format))
                {
                    format = defaultFormat;
                }

                return TimeFunctions.ParseTimeSpan(nodeValue, format);
            }
        }
    }
}
