/*
 * Imports IOF XML data into the event database. The Version203 types give a relay team's legs
 * their classes from a team-combination element, and build one entry with its competitor, entry
 * event and SI cards from an entry element, reporting problems through a shared processing result.
 * The Version30 methods read parsed course data in a fixed order: control masters first, then
 * courses with their variants, then classes from class-course assignments. A separate method gives
 * relay legs their classes from team course assignments. Each control, course, new class or team
 * is written in its own database transaction, with errors passed to result.AddError. CourseName
 * and VariantName turn a course family and course name into stored names, and course lookups
 * elsewhere rely on the same rule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using GaldaVio.Base;
using GaldaVio.Base.Measurements;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.IOF;
using static GaldaVio.Data.Database;

namespace GaldaVio.SiTimingBase
{
    public static partial class IofXmlImportExport
    {
        #region Version 2.0.3

        private static partial class Version203
        {
            #region Types

            sealed partial class TeamCombinationImporter
            {
                /// <summary>
                /// Sets the class of each leg's entry event on one relay team, using the element
                /// held in teamCombinationElement. It first resolves the relay class for the
                /// element's CourseId, then parses StartNo as the team number and checks the leg
                /// count. Next it finds or creates the team and maps each leg's course variation
                /// through importContext.courseLookup to the single class running that course. A
                /// failure before the per-leg loop adds an error and returns before anything is
                /// written; a failure inside the loop adds an error and skips only that leg.
                /// </summary>
                public void ImportTeamCombination(DataTransaction transaction)
                {
                    string courseId = Base.XML.getNodeValue(teamCombinationElement, "CourseId");
                    XmlNodeList legElements = teamCombinationElement.GetElementsByTagName("Leg");
                    RelayClass relayClass = null;
                    // Cached course-ID mappings in relayClassContext are tried first; otherwise
                    // the course elements gathered in importContext are scanned for one with the
                    // same CourseId.
                    if (relayClassContext.courseIdToRelayClass.ContainsKey(courseId))
                    {
                        relayClass = relayClassContext.courseIdToRelayClass[courseId];
                    }
                    else
                    {
                        foreach (XmlElement courseElement in importContext.courseElements)
                        {
                            if (XML.getNodeValue(courseElement, "CourseId") == courseId)
                            {
                                // The relay class is named by the course's ClassShortName child;
                                // zero or several such children make it ambiguous, so the scan
                                // stops with relayClass still null.
                                if (courseElement.GetElementsByTagName("ClassShortName").Count != 1)
                                {
                                    importContext.result.AddError("Need exactly one relay class for course ID: " + courseId);
                                    break;
                                }
                                string className = Base.XML.getNodeValue((XmlElement)courseElement.GetElementsByTagName("ClassShortName")[0], "");
                                relayClass = RelayClass.GetByName(importContext.eventObj, className);
                                if (relayClass == null)
                                {
                                    importContext.result.AddError("Cannot find relay class: " + className);
                                    break;
                                }
                                // Stops at the first course element whose CourseId matches,
                                // whether or not a class was found for it.
                                break;
                            }
                        }
                    }
                    // Null here when no course element matched or when the scan stopped on an
                    // error, so a failed lookup inside the scan reports two errors: the specific
                    // one and this general one.
                    if (relayClass == null)
                    {
                        importContext.result.AddError("Cannot find relay class for course ID: " + courseId);
                        return;
                    }
                    int teamNumber;
                    // StartNo holds the team number, e.g. "12" becomes team 12; a non-numeric
                    // value ends the import of this team before anything is written.
                    if (!int.TryParse(Base.XML.getNodeValue(teamCombinationElement, "StartNo"), out teamNumber))
                    {
                        importContext.result.AddError("Non-numeric team number: " + Base.XML.getNodeValue(teamCombinationElement, "StartNo"));
                        return;
                    }
                    // The element must list one Leg per leg of the relay class, e.g. a three-leg
                    // class needs exactly three Leg elements, because legElements is indexed by
                    // the same position as the team's entry events below.
                    if (legElements.Count != relayClass.NumLegs)
                    {
                        importContext.result.AddError("Incorrect number of legs for " + teamNumber + " on " + relayClass.Name + ".");
                        return;
                    }
                    // A missing team is created with the name "Team <number>" and marked
                    // competitive. It is saved, then CreateOrRemoveEntriesForNumLegs runs in the
                    // same transaction, and the loop below works on the team's AllEntryEvents.
                    RelayTeam relayTeam = RelayTeam.GetTeamByClassAndTeamNumber(relayClass, teamNumber);
                    if (relayTeam == null)
                    {
                        relayTeam = new RelayTeam(relayClass);
                        relayTeam.TeamNumber = teamNumber;
                        relayTeam.TeamName = "Team " + teamNumber;
                        relayTeam.NonCompetitive = false;
                        relayTeam.Save(transaction, false, false);
                        relayTeam.CreateOrRemoveEntriesForNumLegs(transaction);
                    }
                    // Leg element i is paired with entry event i of the team.
                    for (int i = 0; i < relayTeam.AllEntryEvents.Length; i++)
                    {
                        // The lookup key combines the team's CourseId with the leg's
                        // CourseVariationId; a null key means the variation information is missing
                        // and this leg is skipped with an error.
                        Version203.CourseAndVariantIds courseAndVariantIds = Version203.CourseAndVariantIds.CreateCourseAndVariantIds(courseId, Base.XML.getNodeValue((XmlElement)legElements[i], "CourseVariationId"));
                        if (courseAndVariantIds == null)
                        {
                            importContext.result.AddError("Cannot create gaffle because variant ID information missing.");
                        }
                        else if (importContext.courseLookup.ContainsKey(courseAndVariantIds))
                        {
                            Course course = importContext.courseLookup[courseAndVariantIds];
                            Class[] classesForCourse = Class.GetClassesForCourse(course);
                            // A gaffle is set by giving the leg's entry event the class that runs
                            // the matched course, so the course must be used by exactly one class;
                            // zero or several classes leave this leg unchanged.
                            if (classesForCourse.Length != 1)
                            {
                                importContext.result.AddError("Cannot create gaffle because not one and only one class on course: " + course.Name);
                            }
                            else
                            {
                                // Each changed entry event is saved on its own inside the caller's
                                // transaction.
                                relayTeam.AllEntryEvents[i].Class = classesForCourse[0];
                                relayTeam.AllEntryEvents[i].Save(transaction, false, false);
                            }
                        }
                        else
                        {
                            importContext.result.AddError("Cannot find course/variant: " + courseAndVariantIds.ToString());
                        }
                    }
                }
            }

            /// <summary>
            /// Pairs the key of the entry event being imported with the counting result that
            /// reports on it.
            /// </summary>
            internal sealed class EntryImportStatus
            {
                public EntryEventKey entryEventKey;

                public ProcessingResultWithCount result;

                public void AddSuccess()
                {
                    result.AddProcessed(Base.ProcessingResultWithCount.CountType.Success);
                }

                /// <summary>
                /// Records the exception and also counts the entry as an error, so the processed
                /// totals include failures as well as successes.
                /// </summary>
                public void AddFailure(Exception e)
                {
                    result.AddError(e);
                    result.AddProcessed(Base.ProcessingResultWithCount.CountType.Error);
                }
            }

            /// <summary>
            /// Holder for the list that collects the card number of each SI card created;
            /// CreateEntry appends to it, so any code holding this same instance sees the
            /// additions.
            /// </summary>
            internal sealed class ImportedCards
            {
                public List<int> importedCardNumbers;
            }

            /// <summary>
            /// Club name and the country taken from that club; CreateEntry uses them as the entry's
            /// club and as its fallback country.
            /// </summary>
            internal sealed class ClubInfo
            {
                public string club;

                public string countryFromClub;
            }

            /// <summary>
            /// Holder for the XML element of the entry being imported; CreateEntry reads the Person
            /// child, the attributes and the nested values from it.
            /// </summary>
            internal sealed class EntryElementHolder
            {
                public XmlElement entryElement;
            }

            /// <summary>
            /// Gathers everything needed to build one imported entry. The holder fields are
            /// references, so several EntryCreation objects can point at the same club, card list
            /// or status object.
            /// </summary>
            internal sealed class EntryCreation
            {

                public GaldaVio.SiTimingBase.IofXmlImportExport.Version203.EntryElementHolder entryElementHolder;

                public GaldaVio.SiTimingBase.IofXmlImportExport.Version203.ClubInfo clubInfo;

                public GaldaVio.SiTimingBase.IofXmlImportExport.Version203.ImportedCards importedCards;

                public GaldaVio.SiTimingBase.IofXmlImportExport.Version203.EntryImportStatus importStatus;

                /// <summary>
                /// Bib assigned to the entry as a whole.
                /// </summary>
                public BibNumberAndColour entryMasterBibNumber;

                /// <summary>
                /// Bib assigned to the entry's entry event, kept separate from the entry-level bib.
                /// </summary>
                public BibNumberAndColour entryEventBibNumber;

                /// <summary>
                /// Card numbers to create SI cards for; an empty list gives an entry without cards.
                /// </summary>
                public List<int> cardNumbers;

                /// <summary>
                /// Builds an entry, its single competitor, one entry event and its SI cards from
                /// the held element and saves them in the given transaction. Values are set in
                /// memory first and written together at the end. Non-fatal problems (unknown class,
                /// unknown allocation control, non-numeric envelope number) only add errors to
                /// importStatus.result, and the entry is still saved without that value.
                /// </summary>
                public void CreateEntry(DataTransaction transaction)
                {
                    // The entry belongs to the combined event of the target event, while the entry
                    // event created below is tied to the target event through entryEventKey.
                    Entry entry = new Entry(importStatus.entryEventKey.Event.CombinedEvent);
                    Competitor competitor = new Competitor(entry, 1);
                    entry.BibNumberAndColour = entryMasterBibNumber;
                    entry.Club = clubInfo.club;
                    // Fills the person details from the Person child element. This runs after the
                    // club is set and before the country fallback, so a country read from the
                    // person wins over the club's country.
                    IofXmlImportExport.Version203.ImportPerson(transaction, importStatus.result, entryElementHolder.entryElement["Person"], entry);
                    if (string.IsNullOrEmpty(entry.Country))
                    {
                        entry.Country = clubInfo.countryFromClub;
                    }
                    EntryEvent entryEvent = new EntryEvent(entry, importStatus.entryEventKey);
                    entryEvent.BibNumberAndColour = entryEventBibNumber;
                    // One SI card per listed card number, each created against the new entry
                    // event.
                    for (int i = 0; i < cardNumbers.Count; i++)
                    {
                        SiCard siCard = new SiCard(entryEvent, cardNumbers[i]);
                        if (importStatus.entryEventKey.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                        {
                            // With competitor-specific allocation, every card is given to the
                            // single competitor created here.
                            siCard.Competitor = competitor;
                        }
                        // The card's own CardNumber is recorded in the shared list of imported
                        // cards.
                        importedCards.importedCardNumbers.Add(siCard.CardNumber);
                    }
                    string attributeValue = Base.XML.getAttributeValue(entryElementHolder.entryElement, "", "nonCompetitor");
                    // Only the exact value "Y" marks a non-competitor; a missing attribute or any
                    // other value, including lowercase "y", makes the entry competitive for all.
                    if (attributeValue != null && attributeValue == "Y")
                    {
                        entryEvent.Competitive = 0;
                    }
                    else
                    {
                        entryEvent.Competitive = CompetitiveHelper.CompetitiveAll;
                    }
                    string attributeValue2 = Base.XML.getAttributeValue(entryElementHolder.entryElement, "", "seeded");
                    // Seeded follows the same rule: true only for an exact "Y".
                    entryEvent.Seeded = (attributeValue2 != null && attributeValue2 == "Y");
                    // The class is looked up by short name in the target event, not the combined
                    // event; an empty value leaves the class unset without an error, and an
                    // unknown name adds an error and also leaves it unset.
                    string nodeValue = Base.XML.getNodeValue(entryElementHolder.entryElement, "EntryClass/ClassShortName");
                    if (!string.IsNullOrEmpty(nodeValue))
                    {
                        Class classObj = Class.GetByName(importStatus.entryEventKey.Event, nodeValue);
                        if (classObj == null)
                        {
                            importStatus.result.AddError("Cannot find class: " + nodeValue);
                        }
                        else
                        {
                            entryEvent.Class = classObj;
                        }
                    }
                    // Any AllocationControlType value, even an unrecognised one, switches the
                    // event to allocated start times. The event is saved only when the flag
                    // changes from false, so later entries in the same import do not save it
                    // again.
                    string attributeValue3 = Base.XML.getAttributeValue(entryElementHolder.entryElement, "AllocationControl/AllocationControlType", "value");
                    if (attributeValue3 != null)
                    {
                        if (!importStatus.entryEventKey.Event.UseAllocatedStartTimes)
                        {
                            importStatus.entryEventKey.Event.UseAllocatedStartTimes = true;
                            importStatus.entryEventKey.Event.Save(transaction, false, false);
                        }
                        // Maps the IOF allocation value to a start-time preference, e.g.
                        // "earlyStart" becomes Early and "other" becomes Any; the comparisons are
                        // case-sensitive.
                        if (attributeValue3 == "normal")
                        {
                            entryEvent.StartTimePref = new StartTimePreference?(StartTimePreference.Middle);
                        }
                        else if (attributeValue3 == "veryEarlyStart")
                        {
                            entryEvent.StartTimePref = new StartTimePreference?(StartTimePreference.VeryEarly);
                        }
                        else if (attributeValue3 == "earlyStart")
                        {
                            entryEvent.StartTimePref = new StartTimePreference?(StartTimePreference.Early);
                        }
                        else if (attributeValue3 == "lateStart")
                        {
                            entryEvent.StartTimePref = new StartTimePreference?(StartTimePreference.Late);
                        }
                        else if (attributeValue3 == "veryLateStart")
                        {
                            entryEvent.StartTimePref = new StartTimePreference?(StartTimePreference.VeryLate);
                        }
                        else if (attributeValue3 == "other")
                        {
                            entryEvent.StartTimePref = new StartTimePreference?(StartTimePreference.Any);
                        }
                        else if (attributeValue3 == "punching")
                        {
                            entryEvent.StartTimePref = new StartTimePreference?(StartTimePreference.Punching);
                        }
                        else if (attributeValue3 == "manual")
                        {
                            entryEvent.StartTimePref = new StartTimePreference?(StartTimePreference.Manual);
                        }
                        else
                        {
                            // An unknown value leaves StartTimePref as it was, though the event's
                            // allocated-start flag has already been set above.
                            importStatus.result.AddError("Unknown allocation control " + attributeValue3 + ".");
                        }
                    }
                    // EnvelopeNumber is optional; a non-numeric value adds an error and leaves the
                    // entry's envelope number unset.
                    string nodeValue2 = Base.XML.getNodeValue(entryElementHolder.entryElement, "AllocationControl/EnvelopeNumber");
                    if (!string.IsNullOrEmpty(nodeValue2))
                    {
                        int envelopeNumber;
                        if (int.TryParse(nodeValue2, out envelopeNumber))
                        {
                            entry.EnvelopeNumber = new int?(envelopeNumber);
                        }
                        else
                        {
                            importStatus.result.AddError("Non-numeric envelope number.");
                        }
                    }
                    // Saving runs in dependency order: the entry first, then the competitor and
                    // entry event built from it, then each card of the entry event.
                    entry.Save(transaction, false, false);
                    competitor.Save(transaction, false, false);
                    entryEvent.Save(transaction, false, false);
                    // Walks the entry event's SiCards collection, saving each card and then
                    // calling FindDownloads on it inside the same transaction.
                    foreach (SiCard siCard2 in entryEvent.SiCards)
                    {
                        siCard2.Save(transaction, false, false);
                        siCard2.FindDownloads(transaction);
                    }
                }
            }

            #endregion

        }

        #endregion

        #region Version 3.0

        private static partial class Version30
        {
            #region Constants

            /// <summary>
            /// Schema file name for the IOF 3.0 format.
            /// </summary>
            public const string SchemaName = "IOF.xsd";

            #endregion

            #region Fields

            /// <summary>
            /// Join delegate typed for ControlMasterInterimResultVisit records; being static, it is
            /// shared by every caller in the process.
            /// </summary>
            private static CommonFunctions.GenericJoinDelegate<ControlMasterInterimResultVisit> _updateInterimResultVisitsDelegate;

            private static CommonFunctions.GenericJoinDelegate<ControlMasterInterimResultVisit> _updateInterimResultVisitsDelegateGandLeg;

            #endregion

            #region Methods

            /// <summary>
            /// Imports IOF 3.0 course data into eventObj in three passes. Controls of type Control,
            /// Start or Finish become control masters, each in its own transaction. Courses then
            /// become course variants, and consecutive courses of one family merge into a single
            /// course when it allows variants. When classesImport is ImportFromFile, class-course
            /// assignments last of all create missing classes or check existing ones. Problems with
            /// single records are added to result.
            /// </summary>
            public static void ImportCourseData(Event eventObj, ProcessingResult result, RaceCourseData courseDataNode,
                ClassesImport classesImport, CoursePlanningSoftware coursePlanningSoftware,
                CourseControlConfig.CourseControlTimePrecedence[] startTimePrecedence
                )
            {
                // Control masters saved in the controls pass. When it is non-empty, the courses
                // pass accepts only course controls whose master is in this list; when the file
                // has no controls, course controls create or reuse masters without this check.
                List<ControlMaster> mastersInFile = new List<ControlMaster>();

                // Create controls
                if (courseDataNode.Control != null)
                {
                    foreach (IOF.Control control in courseDataNode.Control)
                    {
                        // Controls of any other type get no master here.
                        if (control.type == IOF.ControlType.Control ||
                            control.type == IOF.ControlType.Start ||
                            control.type == IOF.ControlType.Finish)
                        {
                            TransactionDataChangesDelegate transactionDataChangesDelegate = null;
                            SiTimingDatabase siTimingDatabase = eventObj.Database;
                            if (transactionDataChangesDelegate == null)
                            {
                                transactionDataChangesDelegate = delegate (DataTransaction transaction)
                                {
                                    // The master is keyed by the control's Id normalised by
                                    // ConvertPublishedCodeToCorrectLength, and FindOrCreate reuses
                                    // a master with that code when the event already has one.
                                    ControlMaster controlMaster = ControlMaster.FindOrCreate(eventObj, IofXmlImportExport.ConvertPublishedCodeToCorrectLength(control.Id.Value));
                                    // Only the first name is used as the description.
                                    if (control.Name != null && control.Name.Length > 0) controlMaster.Description = control.Name[0].Value;
                                    if (control.Position != null)
                                    {
                                        // Support non-standard versions of IOF 3.0, where the control positions are in British National Grid instead of long-lat position
                                        if (control.Position.lng > 180.0 || control.Position.lat > 90.0) controlMaster.LonLat = LonLatConversions.ConvertOSToLonLat(control.Position.lng, control.Position.lat);
                                        else controlMaster.LonLat = new PointDouble(control.Position.lng, control.Position.lat);
                                    }
                                    else if (control.MapPosition != null)
                                    {
                                        // Map coordinates are stored in LonLat as x and y without
                                        // conversion.
                                        controlMaster.LonLat = new PointDouble(control.MapPosition.x, control.MapPosition.y);
                                    }
                                    // Explicit punching unit IDs are all added as allowed codes,
                                    // and IDs that are not whole numbers are skipped without an
                                    // error. When there are none, start and finish masters get a
                                    // course start or finish station, and ordinary controls use
                                    // their published code as the punching code.
                                    if (control.PunchingUnitId != null)
                                    {
                                        foreach (GaldaVio.SiTimingBase.IOF.Id punchingUnitIdNode in control.PunchingUnitId)
                                        {
                                            int punchingUnitId;
                                            if (int.TryParse(punchingUnitIdNode.Value, out punchingUnitId)) controlMaster.AddControlAllowForCard5(punchingUnitId);
                                        }
                                    }
                                    else
                                    {
                                        switch (control.type)
                                        {
                                            case IOF.ControlType.Start:
                                                controlMaster.AddStation(new StationConfigCourse(StationMode.CourseStart));
                                                break;
                                            case IOF.ControlType.Finish:
                                                controlMaster.AddStation(new StationConfigCourse(StationMode.CourseFinish));
                                                break;
                                            case IOF.ControlType.Control:
                                                // If not specified, the punching unit ID is the numeric code.
                                                int punchingUnitId;
                                                // A published code such as "031" parses to 31; a
                                                // non-numeric code adds nothing.
                                                if (int.TryParse(controlMaster.PublishedCode, out punchingUnitId)) controlMaster.AddControlAllowForCard5(punchingUnitId);
                                                break;
                                            default:
                                                // Case already handled by containing if statement
                                                break;
                                        }
                                    }

                                    controlMaster.Save(transaction, false, false);
                                    // Appended only after the save call, so a save that throws
                                    // leaves the master out of mastersInFile.
                                    mastersInFile.Add(controlMaster);
                                };
                            }
                            // Each control runs in its own transaction, with errors passed to
                            // result.AddError.
                            siTimingDatabase.RunTransaction(transactionDataChangesDelegate, null, result.AddError);
                        }
                    }
                }

                // Create courses
                if (courseDataNode.Course != null)
                {
                    // Course and family from the previous completed course transaction, used to
                    // merge consecutive courses of one family into a single course with several
                    // variants. Both are set at the end of the delegate, so a course whose
                    // transaction failed does not become the merge target.
                    Course lastCourse = null;
                    string lastCourseFamily = null;
                    foreach (GaldaVio.SiTimingBase.IOF.Course courseNode in courseDataNode.Course)
                    {
                        // score courses become point courses
                        ResultMethod resultMethod = ResultMethod.Time;
                        // A course with any scored control is imported as a points course,
                        // otherwise as a timed one; the method is only applied when the course is
                        // newly created.
                        foreach (IOF.CourseControl courseControl in courseNode.CourseControl)
                        {
                            if (courseControl.Score != null)
                            {
                                resultMethod = ResultMethod.Points;
                                break;
                            }
                        }

                        TransactionDataChangesDelegate transactionDataChangesDelegate = null;
                        SiTimingDatabase siTimingDatabase = eventObj.Database;
                        if (transactionDataChangesDelegate == null)
                        {
                            transactionDataChangesDelegate = delegate (DataTransaction transaction)
                            {
                                string variantName = null;
                                // Courses without a family get no variant name. With a family, the
                                // variant name is the course name without the family prefix, e.g.
                                // under the OCAD setting family "A" and name "A_2" give "2".
                                if (!string.IsNullOrEmpty(courseNode.CourseFamily))
                                {
                                    variantName = IofXmlImportExport.Version30.VariantName(coursePlanningSoftware, courseNode.CourseFamily, courseNode.Name);
                                    // Names longer than 10 characters are cut to their first 10
                                    // after an error is recorded, e.g. "LongVariant1" becomes
                                    // "LongVarian".
                                    if (variantName.Length > 10)
                                    {
                                        result.AddError("Variant name too long and has been trimmed to 10 characters: " + variantName);
                                        variantName = variantName.Substring(0, 10);
                                    }
                                }

                                Course courseObj;
                                // Reuses the previous course only when this course has the same
                                // family as the one just imported and that course allows variants;
                                // its variants are kept, so this variant joins them.
                                if (lastCourseFamily != null && lastCourseFamily == courseNode.CourseFamily && lastCourse.VariantsAllowed)
                                {
                                    // Work out course from last iteration
                                    courseObj = lastCourse;
                                }
                                else
                                {
                                    // Find or create the course
                                    string courseName = IofXmlImportExport.Version30.CourseName(coursePlanningSoftware, courseNode.CourseFamily, courseNode.Name, eventObj.VariantsAllowed);
                                    // Finds the course by the name CourseName builds, tolerating
                                    // leading zeros in it.
                                    courseObj = Course.GetByNameAllowLeadingZeros(eventObj, courseName);
                                    // A new course takes the result method chosen above. An
                                    // existing course keeps its settings but has all its variants
                                    // deleted, so a reimport replaces the variants instead of
                                    // adding to them.
                                    if (courseObj == null)
                                    {
                                        courseObj = new Course(eventObj);
                                        courseObj.Name = courseName;
                                        courseObj.ResultMethodExtraOptions = new ResultMethodExtraOptions(resultMethod, false, false);
                                    }
                                    else
                                    {
                                        // delete all existing variants to prepare for new import
                                        courseObj.DeleteAllVariants(transaction);
                                    }
                                }

                                Measurement courseLength = null;
                                // Length arrives in metres and is stored in kilometres, e.g. 4500
                                // becomes 4.5 km, while climb stays in metres. A missing or zero
                                // value is passed as null, and for a merged family the last
                                // variant's values are the ones set.
                                if (courseNode.Length != null && courseNode.Length != 0) courseLength = MeasurementsHelper.CreateMeasurement(Convert.ToDecimal(courseNode.Length / 1000.0), UnitOfMeasure.Kilometres);
                                Measurement climb = null;
                                if (courseNode.Climb != null && courseNode.Climb != 0) climb = MeasurementsHelper.CreateMeasurement(Convert.ToDecimal(courseNode.Climb), UnitOfMeasure.Metres);
                                courseObj.SetMeasurements(courseLength, climb);

                                // create course
                                CourseVariant courseVariant = new CourseVariant(courseObj, false);
                                // Null for courses without a family.
                                courseVariant.VariantName = variantName;
                                // Running count of ordinary controls, giving them course numbers
                                // 1, 2, 3 and so on in file order.
                                int controlNumber = 0;
                                for (int controlCount = 0; controlCount < courseNode.CourseControl.Length; controlCount++)
                                {
                                    // If undefined (which is uncommon), assume control
                                    IOF.ControlType courseControlType = IOF.ControlType.Control;
                                    // Course controls with no type are treated as ordinary
                                    // controls.
                                    if (courseNode.CourseControl[controlCount].type != null) courseControlType = courseNode.CourseControl[controlCount].type.Value;

                                    int? controlCode = null;
                                    // A start gets the start number only as the first entry, any
                                    // finish gets the finish number, and ordinary controls get the
                                    // next running number. Any other type, or a start not in first
                                    // place, leaves controlCode null and the entry is skipped.
                                    // E.g. Start, 31, 45, Finish give start, 1, 2, finish.
                                    switch (courseControlType)
                                    {
                                        case IOF.ControlType.Start:
                                            if (controlCount == 0) controlCode = CourseControl.StartControlNumber;
                                            break;
                                        case IOF.ControlType.Finish:
                                            controlCode = CourseControl.FinishControlNumber;
                                            break;
                                        case IOF.ControlType.Control:
                                            controlCode = ++controlNumber;
                                            break;
                                    }
                                    if (controlCode.HasValue)
                                    {
                                        // The first listed code identifies the master; all listed
                                        // codes of an ordinary control are also added as allowed
                                        // punching codes below.
                                        string publishedCode = IofXmlImportExport.ConvertPublishedCodeToCorrectLength(courseNode.CourseControl[controlCount].Control[0]);
                                        ControlMaster controlMaster = ControlMaster.FindOrCreate(eventObj, publishedCode);
                                        // Rejects a course control whose master was not created
                                        // from this file's controls; the check is skipped when the
                                        // file had no controls.
                                        if (mastersInFile.Count > 0 && !mastersInFile.Contains(controlMaster))
                                        {
                                            result.AddError("Cannot find master control: " + publishedCode);
                                        }
                                        else
                                        {
                                            // Add allowed codes to control masters and save them
                                            if (courseControlType == IOF.ControlType.Control)
                                            {
                                                // Each listed code that is a whole number is allowed
                                                // on the master; a non-numeric code adds an error,
                                                // but the course control is still added.
                                                foreach (string controlCodeString in courseNode.CourseControl[controlCount].Control)
                                                {
                                                    int allowedControlForCard5;
                                                    if (!int.TryParse(controlCodeString, out allowedControlForCard5)) result.AddError("Cannot import non-numeric control code " + controlCodeString);
                                                    else controlMaster.AddControlAllowForCard5(allowedControlForCard5);
                                                }
                                            }
                                            else
                                            {
                                                switch (courseControlType)
                                                {
                                                    case IOF.ControlType.Start:
                                                        controlMaster.AddStation(new StationConfigCourse(StationMode.CourseStart));
                                                        break;
                                                    case IOF.ControlType.Finish:
                                                        controlMaster.AddStation(new StationConfigCourse(StationMode.CourseFinish));
                                                        break;
                                                    default:
                                                        // Case already handled by containing if statement
                                                        break;
                                                }
                                            }
                                            // The master is saved again because codes or stations
                                            // may have been added to it above.
                                            controlMaster.Save(transaction, false, false);

                                            // Ordinary controls marked randomOrder or carrying a
                                            // score become free-order, and any scored control also
                                            // becomes optional. E.g. a scored ordinary control is
                                            // FreeOrder and Optional, while an unscored
                                            // randomOrder control is only FreeOrder.
                                            ControlType controlType = ControlType.None;
                                            double? score;
                                            score = courseNode.CourseControl[controlCount].Score;
                                            if (courseNode.CourseControl[controlCount].randomOrder || score != null)
                                            {
                                                if (courseControlType == IOF.ControlType.Control) controlType |= ControlType.FreeOrder;
                                            }
                                            score = courseNode.CourseControl[controlCount].Score;
                                            if (score != null) controlType |= ControlType.Optional;

                                            // Add course control to the variant
                                            CourseControl courseControl = new CourseControl(courseVariant, false);
                                            // The course control is created against the variant
                                            // and is written with the course through
                                            // SaveAndVariants below.
                                            courseControl.ControlMaster = controlMaster;
                                            courseControl.Number = controlCode.Value;
                                            // Only the start control takes the start-time
                                            // precedence passed in by the caller.
                                            if (courseControl.Number == CourseControl.StartControlNumber) courseControl.TimePrecedence = startTimePrecedence;
                                            // Only ordinary controls get a published number, equal
                                            // to their course number.
                                            if (courseControlType == IOF.ControlType.Control) courseControl.PublishedNumber = controlCode;
                                            score = courseNode.CourseControl[controlCount].Score;
                                            // Scores are rounded down to whole points, e.g. 2.7
                                            // becomes 2.
                                            if (score != null) courseControl.ScorePoints = Convert.ToInt32(Math.Floor(courseNode.CourseControl[controlCount].Score.Value));
                                            courseControl.ControlType = controlType;
                                        }
                                    }
                                }

                                // IsNewRecord is captured before SaveAndVariants, so a course
                                // created in this transaction still counts as new.
                                bool createClass = courseObj.IsNewRecord;
                                courseObj.SaveAndVariants(transaction);
                                // A default class is only created for a course made by this
                                // import, and only under the two class options that ask for one.
                                if (createClass && (classesImport == ClassesImport.CreateDefaultClasses || classesImport == ClassesImport.CreateClassWithCourseName)) Class.CreateDefaultClass(courseObj).Save(transaction, false, false);

                                // Remembered only once everything above in this transaction has
                                // run.
                                lastCourse = courseObj;
                                lastCourseFamily = courseNode.CourseFamily;
                            };
                        }
                        // Each course runs in its own transaction, with errors passed to
                        // result.AddError.
                        siTimingDatabase.RunTransaction(transactionDataChangesDelegate, null, result.AddError);
                    }
                }

                // Create classes and associate them with courses
                if (classesImport == ClassesImport.ImportFromFile && courseDataNode.ClassCourseAssignment != null)
                {
                    // Each assignment's course is found by the same CourseName rule used when
                    // courses were created, so the names line up.
                    foreach (ClassCourseAssignment classCourseAssignment in courseDataNode.ClassCourseAssignment)
                    {
                        string courseName = IofXmlImportExport.Version30.CourseName(coursePlanningSoftware, classCourseAssignment.CourseFamily, classCourseAssignment.CourseName, eventObj.VariantsAllowed);
                        Course findCourse = Course.GetByName(eventObj, courseName);
                        if (findCourse == null)
                        {
                            result.AddError("Cannot find course to add class: " + courseName);
                        }
                        else
                        {
                            TransactionDataChangesDelegate transactionDataChangesDelegate = null;
                            // An existing class is only checked and never moved to another course;
                            // a mismatch adds an error and the class keeps its course.
                            Class classObj = Class.GetByName(eventObj, classCourseAssignment.ClassName);
                            if (classObj != null)
                            {
                                // Validate
                                if (classObj.Course != findCourse) result.AddError("Course for class " + classCourseAssignment.ClassName + " is not the same in the import as in the existing event.");
                            }
                            else
                            {
                                SiTimingDatabase siTimingDatabase = eventObj.Database;
                                if (transactionDataChangesDelegate == null)
                                {
                                    transactionDataChangesDelegate = delegate (DataTransaction transaction)
                                    {
                                        // New classes get only a course and a name.
                                        classObj = new Class(eventObj);
                                        classObj.Course = findCourse;
                                        classObj.Name = classCourseAssignment.ClassName;
                                        classObj.Save(transaction, false, false);
                                    };
                                }
                                siTimingDatabase.RunTransaction(transactionDataChangesDelegate, null, result.AddError);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Gives relay legs their classes from team course assignments, each assignment in its
            /// own transaction. The team number comes from the bib number and the relay class from
            /// the class name or defaultRelayClass; the team is then found or created in that
            /// class. When no class is known, the team is looked up by number across the event and
            /// must be unique. Each leg's course must be run by exactly one class, which becomes
            /// that leg's entry event class.
            /// </summary>
            public static void ImportCourseDataGaffles(Event eventObj, ProcessingResult result, RaceCourseData courseDataNode, CoursePlanningSoftware coursePlanningSoftware, RelayClass defaultRelayClass)
            {
                // A file without team course assignments gets a single error and nothing is
                // imported.
                if (courseDataNode.TeamCourseAssignment == null || courseDataNode.TeamCourseAssignment.Length == 0)
                {
                    result.AddError("No gaffle information in this file.");
                    return;
                }

                foreach (TeamCourseAssignment teamCourseAssignment in courseDataNode.TeamCourseAssignment)
                {
                    TransactionDataChangesDelegate transactionDataChangesDelegate = null;

                    int teamNumber;
                    // The bib number is the team number; a non-numeric bib skips this team before
                    // any transaction is opened.
                    if (!int.TryParse(teamCourseAssignment.BibNumber, out teamNumber))
                    {
                        result.AddError("Non-numeric team number: " + teamCourseAssignment.BibNumber);
                        continue;
                    }

                    SiTimingDatabase siTimingDatabase = eventObj.Database;
                    if (transactionDataChangesDelegate == null)
                    {
                        transactionDataChangesDelegate = delegate (DataTransaction transaction)
                        {
                            bool error = false;
                            RelayClass relayClass = null;
                            RelayTeam relayTeam = null;

                            // An empty class name falls back to defaultRelayClass, which may
                            // itself be null.
                            if (string.IsNullOrEmpty(teamCourseAssignment.ClassName))
                            {
                                relayClass = defaultRelayClass;
                            }
                            else
                            {
                                relayClass = RelayClass.GetByName(eventObj, teamCourseAssignment.ClassName);
                                // An unknown named class sets error, and relayClass stays null, so
                                // the search by team number below still runs but nothing is
                                // assigned for this team.
                                if (relayClass == null)
                                {
                                    result.AddError("Cannot find relay class: " + teamCourseAssignment.ClassName);
                                    error = true;
                                }
                            }

                            // With a class, a missing team is created, named from TeamName or
                            // "Team <number>", saved and given entries for its legs.
                            if (relayClass != null)
                            {
                                relayTeam = RelayTeam.GetTeamByClassAndTeamNumber(relayClass, teamNumber);
                                if (relayTeam == null)
                                {
                                    relayTeam = new RelayTeam(relayClass);
                                    relayTeam.TeamNumber = teamNumber;
                                    if (!string.IsNullOrEmpty(teamCourseAssignment.TeamName)) relayTeam.TeamName = teamCourseAssignment.TeamName;
                                    else relayTeam.TeamName = "Team " + teamNumber;
                                    relayTeam.NonCompetitive = false;
                                    relayTeam.Save(transaction, false, false);
                                    relayTeam.CreateOrRemoveEntriesForNumLegs(transaction);
                                }
                            }
                            else
                            {
                                // Without a class, the team number must match exactly one team
                                // anywhere in the event.
                                RelayTeam[] relayTeams = RelayTeam.GetTeamsByTeamNumber(eventObj, teamNumber);
                                if (relayTeams.Length == 0)
                                {
                                    result.AddError("Cannot find relay team with number: " + teamNumber);
                                    error = true;
                                }
                                else if (relayTeams.Length > 1)
                                {
                                    result.AddError("Found more than one relay team with number: " + teamNumber);
                                    error = true;
                                }
                                else
                                {
                                    relayTeam = relayTeams[0];
                                }
                            }

                            // Nothing is assigned after a lookup error or when the assignment
                            // lists no team members.
                            if (!error && relayTeam != null && teamCourseAssignment.TeamMemberCourseAssignment != null)
                            {
                                // The number of member assignments must equal the team's legs; a
                                // mismatch adds an error and ends this team's work.
                                if (teamCourseAssignment.TeamMemberCourseAssignment.Length != relayTeam.AllEntryEvents.Length)
                                {
                                    result.AddError("Incorrect number of legs for " + teamNumber + " on " + relayTeam.RelayClass.Name + ".");
                                    return;
                                }

                                for (int legNumber = 0; legNumber < relayTeam.AllEntryEvents.Length; legNumber++)
                                {
                                    // Member n is paired with leg n, and the course name is built
                                    // with the same rule used for course import.
                                    string courseName = IofXmlImportExport.Version30.CourseName(coursePlanningSoftware, teamCourseAssignment.TeamMemberCourseAssignment[legNumber].CourseFamily,
                                        teamCourseAssignment.TeamMemberCourseAssignment[legNumber].CourseName, eventObj.VariantsAllowed);
                                    Course foundCourse = Course.GetByName(eventObj, courseName);
                                    if (foundCourse == null)
                                    {
                                        result.AddError("Cannot find course for relay gaffle assigment: " + courseName);
                                    }
                                    else
                                    {
                                        // The leg's class is the one class that runs the course;
                                        // zero or several classes add an error and leave the leg
                                        // unchanged.
                                        Class[] classesWithCourse = Class.GetClassesForCourse(foundCourse);
                                        if (classesWithCourse.Length != 1)
                                        {
                                            result.AddError("Cannot create gaffle because not one and only one class on course: " + foundCourse.Name);
                                        }
                                        else
                                        {
                                            relayTeam.AllEntryEvents[legNumber].Class = classesWithCourse[0];
                                            relayTeam.AllEntryEvents[legNumber].Save(transaction, false, false);
                                        }
                                    }
                                }
                            }
                        };
                    }
                    siTimingDatabase.RunTransaction(transactionDataChangesDelegate, null, result.AddError);
                }
            }

            /// <summary>
            /// Builds the stored course name. Without a family the IOF course name is used as it
            /// is. With a family and variants allowed, the family alone names the course, so all
            /// its variants share one course. Otherwise each variant is its own course named
            /// family_variant, e.g. under the PurplePen setting family "Long" with course "Long 2"
            /// gives "Long_2".
            /// </summary>
            private static string CourseName(CoursePlanningSoftware coursePlanningSoftware, string courseFamily, string courseName, bool variantsAllowed)
            {
                string returnValue;

                if (string.IsNullOrEmpty(courseFamily))
                {
                    returnValue = courseName;
                }
                else if (variantsAllowed)
                {
                    returnValue = courseFamily;
                }
                else
                {
                    // With no prefix stripped, as for other software settings, the full course
                    // name is kept, so family "A" with course "A_1" gives "A_A_1".
                    returnValue = courseFamily + "_" + IofXmlImportExport.Version30.VariantName(coursePlanningSoftware, courseFamily, courseName);
                }

                return returnValue;
            }

            /// <summary>
            /// Removes the family prefix that matches the given course planning software setting,
            /// comparing without regard to case, then trims spaces. courseFamily must be non-null
            /// for the OCAD and PurplePen settings; both callers pass only non-empty families.
            /// </summary>
            private static string VariantName(CoursePlanningSoftware coursePlanningSoftware, string courseFamily, string courseName)
            {
                string returnValue = courseName;
                switch (coursePlanningSoftware)
                {
                    case CoursePlanningSoftware.OCAD:
                        // Under the OCAD setting the prefix is the family plus an underscore, e.g.
                        // family "a" and course "A_3" give "3"; a name without that prefix is
                        // kept.
                        if (returnValue.ToUpper().StartsWith(courseFamily.ToUpper() + "_")) returnValue = returnValue.Substring(courseFamily.Length + 1);
                        break;
                    case CoursePlanningSoftware.PurplePen:
                        // Under the PurplePen setting the prefix is the family plus a space, e.g.
                        // family "Long" and course "Long 2B" give "2B".
                        if (returnValue.ToUpper().StartsWith(courseFamily.ToUpper() + " ")) returnValue = returnValue.Substring(courseFamily.Length + 1);
                        break;
                    default:
                        // Do nothing
                        break;
                }
                // Trimming also removes spaces left after the prefix, e.g. "A_ 1" gives "1".
                return returnValue.Trim();
            }

            #endregion
        }

        #endregion
    }
}
