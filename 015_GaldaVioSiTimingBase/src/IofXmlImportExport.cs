/*
 * Routes IOF XML import and export requests for an orienteering timing event to a handler for
 * either the 2.0.3 or the 3.0 form of the standard. Each import opens the file through
 * OpenDocumentReturnRootElement, which may unzip it and checks the root element name.
 * DetectVersion then reads the version attribute, and a switch picks the path. 2.0.3 handlers get
 * the raw XmlElement, while 3.0 text is first deserialised against IOF.xsd into typed objects.
 * Each method creates a ProcessingResult, gathers problems on it as errors rather than throwing
 * (except that DetectVersion throws when it cannot recognise the version) and returns it. Exports
 * take the version from the caller, refuse option combinations that version cannot express, and
 * return the built XmlDocument, null when refused, wrapped with its result in
 * XmlWithProcessingResult.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.IOF;
using GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTimingBase
{
    //Reference IOF XML documentation - http://orienteering.org/resources/it/iof-xml-3-0-data-exchange-standard-for-orienteering-sports-results/
    public static partial class IofXmlImportExport
    {
        private const string PunchingSystem = "SI";

        /// <summary>
        /// Used during import of course data.
        /// </summary>
        private const string CourseToVariantSeparator = "_";

        #region import

        /// <summary>
        /// Import course data into existing data structure. 
        /// </summary>
        /// <param name="application"></param>
        /// <param name="eventObj"></param>
        /// <param name="filename"></param>
        /// <param name="classesImport">how classes are matched or updated during the import</param>
        /// <param name="coursePlanningSoftware"></param>
        /// <param name="startTimePrecedence"></param>
        /// <returns></returns>
        public static ProcessingResult ImportCourseData(Application application, SiTimingBase.Event eventObj, string filename,
            ClassesImport classesImport, CoursePlanningSoftware coursePlanningSoftware, CourseControlConfig.CourseControlTimePrecedence[] startTimePrecedence)
        {
            // The result is created before anything else, so every later failure, including a file
            // that cannot be opened, reaches the caller through it.
            ProcessingResult result = new ProcessingResult(application, "Import of Course Data");
            // A null root means the file could not be read or parsed, or held a different document
            // type; whatever error was recorded is already in result, and the method simply
            // returns it.
            XmlElement xml = OpenDocumentReturnRootElement(filename, "CourseData", result);
            if (xml != null)
            {
                // DetectVersion is called outside OpenDocumentReturnRootElement's try block, so a
                // missing or unrecognised version attribute reaches the caller as an
                // ApplicationException rather than as an error in result.
                Version version = DetectVersion(xml);
                switch (version)
                {
                    case Version.TwoPointZeroPointThree:
                        // The 2.0.3 path works on the raw XML element and never receives the
                        // CoursePlanningSoftware value, so that choice only affects 3.0 files.
                        Version203.ImportCourseData(eventObj, result, xml, classesImport, startTimePrecedence, true);
                        break;
                    case Version.ThreePointZero:
                    {
                        // The root's outer XML is parsed a second time into the typed CourseData
                        // class and checked against IOF.xsd; errors are copied into result but do
                        // not stop the import by themselves, only a null Config does.
                        XmlSerialisationHelper.DeserialisedWithErrors<CourseData> deserialised = XmlSerialisationHelper.DeserialiseWithErrors<CourseData>(xml.OuterXml, @"IOF.xsd");
                        foreach (var error in deserialised.Errors)
                            result.AddError(error);
                        // With no deserialised object there is nothing to import, and the errors
                        // copied above are all the caller receives.
                        if (deserialised.Config == null)
                            break;
                        // Only the first RaceCourseData is imported; with two or more races the
                        // extras are reported as an error, yet the first race still goes ahead.
                        if (deserialised.Config.RaceCourseData.Length > 1)
                            result.AddError("Second and subsequent race courses have been ignored.");
                        Version30.ImportCourseData(eventObj, result, deserialised.Config.RaceCourseData[0], classesImport, coursePlanningSoftware, startTimePrecedence);
                        break;
                    }
                    // Reached only for a Version member that has no case in this switch, since
                    // DetectVersion can return any member of the enum.
                    default:
                        result.AddError("Unknown version " + version.ToString() + ".");
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Import course data, including blank course/variant records for Gaffles events.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="eventObj"></param>
        /// <param name="filename"></param>
        /// <param name="coursePlanningSoftware"></param>
        /// <param name="defaultRelayClass">the class to use for Gaffles</param>
        /// <returns></returns>
        public static ProcessingResult ImportCourseDataGaffles(Application application, SiTimingBase.Event eventObj, string filename, CoursePlanningSoftware coursePlanningSoftware, RelayClass defaultRelayClass)
        {
            ProcessingResult result = new ProcessingResult(application, "Import of Course Data Gaffles");
            XmlElement xml = OpenDocumentReturnRootElement(filename, "CourseData", result);
            if (xml != null)
            {
                Version version = DetectVersion(xml);
                switch (version)
                {
                    case Version.TwoPointZeroPointThree:
                        // Gaffle import is 3.0 only; a 2.0.3 CourseData file is rejected once its
                        // version is read, and no data is changed.
                        result.AddError("You cannot import gaffles in version 2.0.3.");
                        break;
                    case Version.ThreePointZero:
                        {
                            XmlSerialisationHelper.DeserialisedWithErrors<CourseData> deserialised = XmlSerialisationHelper.DeserialiseWithErrors<CourseData>(xml.OuterXml, @"IOF.xsd");
                            foreach (var error in deserialised.Errors)
                                result.AddError(error);
                            if (deserialised.Config == null)
                                break;
                            if (deserialised.Config.RaceCourseData.Length > 1)
                                result.AddError("Second and subsequent race courses have been ignored.");
                            // Unlike ImportCourseData there is no ClassesImport choice and no
                            // start time precedence here; defaultRelayClass is handed to the 3.0
                            // handler instead.
                            Version30.ImportCourseDataGaffles(eventObj, result, deserialised.Config.RaceCourseData[0], coursePlanningSoftware, defaultRelayClass);
                            break;
                        }
                    default:
                        result.AddError("Unknown version " + version.ToString() + ".");
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Import individual entry List into existing data structure. 
        /// </summary>
        /// <param name="application"></param>
        /// <param name="entryEventKey"></param>
        /// <param name="filename"></param>
        /// <param name="modeExtended"></param>
        /// <returns></returns>
        public static ProcessingResultWithCount ImportEntryListIndividual(Application application, EntryEventKey entryEventKey, string filename, EntriesImportModeExtended modeExtended)
        {
            // The result counts in three categories, Others, Inserted and Updated, unlike the
            // relay import, which has only the last two.
            ProcessingResultWithCount result = new ProcessingResultWithCount(application, "Import of Entry List", new ProcessingResultWithCount.CountType[] { ProcessingResultWithCount.CountType.Others, ProcessingResultWithCount.CountType.Inserted, ProcessingResultWithCount.CountType.Updated });
            // The event type is checked before the file is opened, so a relay event fails without
            // the file being read at all.
            if (entryEventKey.Event.IsRelay)
            {
                result.AddError(new InvalidOperationException("Cannot import individual entries on a relay event!"));
            }
            else
            {
                XmlElement xml = OpenDocumentReturnRootElement(filename, "EntryList", result);
                if (xml != null)
                {
                    Version version = DetectVersion(xml);
                    switch (version)
                    {
                        case Version.TwoPointZeroPointThree:
                            // GetElementsByTagName searches every descendant of the root, so
                            // ClubEntry elements are found at any depth, not just as direct
                            // children.
                            Version203.ImportEntryListIndividual(entryEventKey, result, xml.GetElementsByTagName("ClubEntry"), modeExtended);
                            break;
                        case Version.ThreePointZero:
                            {
                                XmlSerialisationHelper.DeserialisedWithErrors<EntryList> deserialised = XmlSerialisationHelper.DeserialiseWithErrors<EntryList>(xml.OuterXml, @"IOF.xsd");
                                foreach (var error in deserialised.Errors)
                                    result.AddError(error);
                                if (deserialised.Config == null)
                                    break;
                                // A null or empty PersonEntry array adds an error and imports
                                // nothing from this branch.
                                if (deserialised.Config.PersonEntry == null || deserialised.Config.PersonEntry.Length == 0)
                                    result.AddError("No entries in the file.");
                                else
                                    Version30.ImportEntryListIndvidual(entryEventKey, result, deserialised.Config.PersonEntry, modeExtended);
                                // This check runs after the person import and tests only for a
                                // non-null array, so a file holding both kinds has its person
                                // entries imported, while even an empty TeamEntry array adds the
                                // error.
                                if (deserialised.Config.TeamEntry != null)
                                    result.AddError("Team entries exist in the file - cannot import!");
                                break;
                            }
                        default:
                            result.AddError("Unknown version " + version.ToString() + ".");
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Import relay entry List into existing data structure. 
        /// </summary>
        /// <param name="application"></param>
        /// <param name="eventObj"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static ProcessingResultWithCount ImportEntryListRelay(Application application, SiTimingBase.Event eventObj, string filename)
        {
            // Relay imports count only Inserted and Updated.
            ProcessingResultWithCount result = new ProcessingResultWithCount(application, "Import of Entry List", new ProcessingResultWithCount.CountType[] { ProcessingResultWithCount.CountType.Inserted, ProcessingResultWithCount.CountType.Updated });
            if (eventObj.IsRelay == false)
            {
                result.AddError(new InvalidOperationException("Cannot import relay entries on a individual event!"));
            }
            else
            {
                XmlElement xml = OpenDocumentReturnRootElement(filename, "EntryList", result);
                if (xml != null)
                {
                    Version version = DetectVersion(xml);
                    switch (version)
                    {
                        case Version.TwoPointZeroPointThree:
                            // Relay entries need 3.0; a 2.0.3 file is rejected once its version is
                            // known.
                            result.AddError("Invalid to use this version of IOF XML on a Relay.");
                            break;
                        case Version.ThreePointZero:
                            {
                                XmlSerialisationHelper.DeserialisedWithErrors<EntryList> deserialised = XmlSerialisationHelper.DeserialiseWithErrors<EntryList>(xml.OuterXml, @"IOF.xsd");
                                foreach (var error in deserialised.Errors)
                                    result.AddError(error);
                                if (deserialised.Config == null)
                                    break;
                                // The team import mirrors the individual one: teams are imported
                                // first, then any PersonEntry array present, even an empty one,
                                // adds an error afterwards.
                                if (deserialised.Config.TeamEntry == null || deserialised.Config.TeamEntry.Length == 0)
                                    result.AddError("No team entries in the file.");
                                else
                                    Version30.ImportEntryListRelay(eventObj, result, deserialised.Config.TeamEntry);
                                if (deserialised.Config.PersonEntry != null)
                                    result.AddError("Individual entries exist in the file - cannot import!");
                                break;
                            }
                        default:
                            result.AddError("Unknown version " + version.ToString() + ".");
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Import competitor list into existing data structure. 
        /// </summary>
        /// <param name="application"></param>
        /// <param name="singleton"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static ProcessingResultWithCount ImportCompetitorList(Application application, Singleton singleton, string filename)
        {
            ProcessingResultWithCount result = new ProcessingResultWithCount(application, "Import of Competitor List", new ProcessingResultWithCount.CountType[] { ProcessingResultWithCount.CountType.Others, ProcessingResultWithCount.CountType.Inserted, ProcessingResultWithCount.CountType.Updated });
            XmlElement xml = OpenDocumentReturnRootElement(filename, "CompetitorList", result);
            if (xml != null)
            {
                Version version = DetectVersion(xml);
                switch (version)
                {
                    case Version.TwoPointZeroPointThree:
                        // Competitor lists exist only in 3.0; a 2.0.3 file is rejected with an
                        // error.
                        result.AddError("Cannot do Competitor List import on this version of IOF XML.");
                        break;
                    case Version.ThreePointZero:
                        {
                            XmlSerialisationHelper.DeserialisedWithErrors<CompetitorList> deserialised = XmlSerialisationHelper.DeserialiseWithErrors<CompetitorList>(xml.OuterXml, @"IOF.xsd");
                            foreach (var error in deserialised.Errors)
                                result.AddError(error);
                            if (deserialised.Config == null)
                                break;
                            // The whole deserialised list is handed over together with singleton
                            // rather than an event, and no emptiness check is made here.
                            Version30.ImportCompetitorList(singleton, result, deserialised.Config);
                            break;
                        }
                    default:
                        result.AddError("Unknown version " + version.ToString() + ".");
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Import organisation list into provided array. 
        /// </summary>
        /// <param name="application"></param>
        /// <param name="filename"></param>
        /// <param name="organisations"></param>
        /// <returns></returns>
        public static ProcessingResult ImportOrganisationList(Application application, string filename, out IOF.Organisation[] organisations)
        {
            ProcessingResult result = new ProcessingResult(application, "Import of Organisation List");
            // The out parameter must be assigned on every path, so it starts null and stays null
            // whenever opening, version detection or deserialisation fails.
            organisations = null;
            XmlElement xml = OpenDocumentReturnRootElement(filename, "OrganisationList", result);
            if (xml != null)
            {
                Version version = DetectVersion(xml);
                switch (version)
                {
                    case Version.TwoPointZeroPointThree:
                        result.AddError("Cannot do OrganisationList import on this version of IOF XML.");
                        break;
                    case Version.ThreePointZero:
                        {
                            XmlSerialisationHelper.DeserialisedWithErrors<OrganisationList> deserialised = XmlSerialisationHelper.DeserialiseWithErrors<OrganisationList>(xml.OuterXml, @"IOF.xsd");
                            foreach (var error in deserialised.Errors)
                                result.AddError(error);
                            if (deserialised.Config == null)
                                break;
                            // The deserialised array is returned as it is; nothing is stored by
                            // this method, so what happens to the organisations is left to the
                            // caller.
                            organisations = deserialised.Config.Organisation;
                            break;
                        }
                    default:
                        result.AddError("Unknown version " + version.ToString() + ".");
                        break;
                }
            }
            return result;
        }
        #endregion

        #region export
        /// <summary>
        /// Pairs an exported document with the ProcessingResult describing how the export went;
        /// both are set only by the constructor, as the setters are private.
        /// </summary>
        public class XmlWithProcessingResult
        {
            public XmlWithProcessingResult(XmlDocument xml, ProcessingResult result)
            {
                this.Xml = xml;
                this.Result = result;
            }
            /// <summary>
            /// Null when the export was refused or no document was built, so Result should be
            /// checked before the document is used.
            /// </summary>
            public XmlDocument Xml { get; private set; }
            public ProcessingResult Result { get; private set; }
        }

        /// <summary>
        /// Create XML structure for course data export.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="eventObj"></param>
        /// <param name="version"></param>
        /// <param name="routegadgetVersion">if possible, use the more complicated RouteGadget version of the XML</param>
        /// <param name="includeCombinedEventDetails"></param>
        /// <returns></returns>
        public static XmlWithProcessingResult ExportCourseData(Application application, SiTimingBase.Event eventObj, Version version, bool routegadgetVersion, bool includeCombinedEventDetails)
        {
            ProcessingResult result = new ProcessingResult(application, "Export of Course Data");
            XmlDocument xml = null;
            switch (version)
            {
                // Course data export exists only for 3.0; routegadgetVersion and
                // includeCombinedEventDetails matter only on that path.
                case Version.TwoPointZeroPointThree:
                    result.AddError("Cannot do Course Data export on this version of IOF XML.");
                    break;
                case Version.ThreePointZero:
                    xml = Version30.ExportCourseData(application, eventObj, result, routegadgetVersion, includeCombinedEventDetails);
                    break;
                default:
                    result.AddError("Unknown version " + version.ToString() + ".");
                    break;
            }

            // The wrapper is returned on every path, with Xml null unless the 3.0 handler produced
            // a document.
            return new XmlWithProcessingResult(xml, result);
        }

        /// <summary>
        /// Create XML structure for entry list export.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="eventObj"></param>
        /// <param name="version"></param>
        /// <param name="membershipTypes"></param>
        /// <param name="selectedCourseClasses"></param>
        /// <param name="selectedRelayClasses"></param>
        /// <param name="attemptGenderDobFromCategory"></param>
        /// <param name="eventorVersion">not possible in v2.0.3</param>
        /// <param name="includeCombinedEventDetails">not possible in v2.0.3</param>
        /// <returns></returns>
        public static XmlWithProcessingResult ExportEntryList(Application application, SiTimingBase.Event eventObj, Version version, MembershipTypeConfig.MembershipTypeConfig[] membershipTypes,
            ICourseClass[] selectedCourseClasses, RelayClass[] selectedRelayClasses, bool attemptGenderDobFromCategory, bool eventorVersion, bool includeCombinedEventDetails)
        {
            ProcessingResult result = new ProcessingResult(application, "Export of Entry List");
            XmlDocument xml = null;
            switch (version)
            {
                case Version.TwoPointZeroPointThree:
                    // Options are checked in a fixed order, Eventor first and combined-event
                    // details second, so only the first unsupported option is reported even when
                    // both are set.
                    if (eventorVersion)
                    {
                        result.AddError("Cannot do Eventor version within " + FormatVersionNumber(version) + ".");
                    }
                    else if (includeCombinedEventDetails)
                    {
                        result.AddError("Cannot include Combined Event details within " + FormatVersionNumber(version) + ".");
                    }
                    else
                    {
                        MembershipTypeConfig.MembershipTypeConfig oneMembershipType;
                        // 2.0.3 output takes a single membership type; when
                        // TryGetSingleMembershipType returns false, no document is built and xml
                        // stays null.
                        if (Version203.TryGetSingleMembershipType(result, membershipTypes, out oneMembershipType))
                        {
                            xml = Version203.ExportEntryList(eventObj, oneMembershipType, selectedCourseClasses, selectedRelayClasses, attemptGenderDobFromCategory);
                        }
                    }
                    break;
                case Version.ThreePointZero:
                    // Entry list export for 3.0 is refused with an error, so only 2.0.3 can
                    // produce an entry list through this method.
                    result.AddError("Version 3.0 not finalised.");
                    break;
                default:
                    result.AddError("Unknown version " + version.ToString() + ".");
                    break;
            }
            return new XmlWithProcessingResult(xml, result);
        }       

        /// <summary>
        /// Create XML structure for start list export.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="eventObj"></param>
        /// <param name="version"></param>
        /// <param name="membershipTypes"></param>
        /// <param name="selectedRelayClasses"></param>
        /// <param name="selectedCourseClasses"></param>
        /// <param name="attemptGenderDobFromCategory"></param>
        /// <param name="eventorVersion">not possible in v2.0.3</param>
        /// <param name="includeCombinedEventDetails">not possible in v2.0.3</param>
        /// <returns></returns>
        public static XmlWithProcessingResult ExportStartList(Application application, SiTimingBase.Event eventObj, Version version, MembershipTypeConfig.MembershipTypeConfig[] membershipTypes,
            RelayClass[] selectedRelayClasses, ICourseClass[] selectedCourseClasses, bool attemptGenderDobFromCategory, bool eventorVersion, bool includeCombinedEventDetails)
        {
            // The parameters here list relay classes before course classes, the reverse of
            // ExportEntryList and ExportResultList, so callers must match positions with care.
            ProcessingResult result = new ProcessingResult(application, "Export of Start List");
            XmlDocument xml = null;
            switch (version)
            {
                case Version.TwoPointZeroPointThree:
                    if (eventorVersion)
                    {
                        result.AddError("Cannot do Eventor version within " + FormatVersionNumber(version) + ".");
                    }
                    else if (includeCombinedEventDetails)
                    {
                        result.AddError("Cannot include Combined Event details within " + FormatVersionNumber(version) + ".");
                    }
                    else if (eventObj.IsRelay)
                    {
                        result.AddError("Not implemented this version of IOF XML on a Relay.");
                    }
                    else
                    {
                        MembershipTypeConfig.MembershipTypeConfig oneMembershipType;
                        if (Version203.TryGetSingleMembershipType(result, membershipTypes, out oneMembershipType))
                        {
                            xml = Version203.ExportStartList(eventObj, oneMembershipType, selectedCourseClasses, attemptGenderDobFromCategory);
                        }
                    }
                    break;
                case Version.ThreePointZero:
                    // The 3.0 handler receives the full membership type array, with no reduction
                    // to a single type, together with result to report into.
                    xml = Version30.ExportStartList(application, eventObj, membershipTypes, result, selectedRelayClasses, selectedCourseClasses, attemptGenderDobFromCategory, eventorVersion, includeCombinedEventDetails);
                    break;
                default:
                    result.AddError("Unknown version " + version.ToString() + ".");
                    break;
            }
            return new XmlWithProcessingResult(xml, result);
        }

        /// <summary>
        /// Create XML structure for result list export.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="eventObj"></param>
        /// <param name="version"></param>
        /// <param name="membershipTypes"></param>
        /// <param name="competitiveFlags"></param>
        /// <param name="selectedCourseClasses"></param>
        /// <param name="selectedRelayClasses"></param>
        /// <param name="attemptGenderDobFromCategory"></param>
        /// <param name="eventorVersion">not possible in v2.0.3</param>
        /// <param name="includeCombinedEventDetails">not possible in v2.0.3</param>
        /// <param name="emmaClient">not possible in v2.0.3</param>
        /// <returns></returns>
        public static XmlWithProcessingResult ExportResultList(Application application, SiTimingBase.Event eventObj, Version version, MembershipTypeConfig.MembershipTypeConfig[] membershipTypes, 
            CompetitiveFlags competitiveFlags, ICourseClass[] selectedCourseClasses, RelayClass[] selectedRelayClasses, bool attemptGenderDobFromCategory, 
            bool eventorVersion, bool includeCombinedEventDetails, bool emmaClient)
        {
            ProcessingResult result = new ProcessingResult(application, "Export of Result List");
            XmlDocument xml = null;
            switch (version)
            {
                case Version.TwoPointZeroPointThree:
                    // Same fixed order of option checks as the other 2.0.3 exports, with the Emma
                    // client option tested last.
                    if (eventorVersion)
                    {
                        result.AddError("Cannot do Eventor version within " + FormatVersionNumber(version) + ".");
                    }
                    else if (includeCombinedEventDetails)
                    {
                        result.AddError("Cannot include Combined Event details within " + FormatVersionNumber(version) + ".");
                    }
                    else if (emmaClient)
                    {
                        result.AddError("Cannot do Emma Client version within " + FormatVersionNumber(version) + ".");
                    }
                    else
                    {
                        MembershipTypeConfig.MembershipTypeConfig oneMembershipType;
                        if (Version203.TryGetSingleMembershipType(result, membershipTypes, out oneMembershipType))
                        {
                            xml = Version203.ExportResultList(eventObj, oneMembershipType, competitiveFlags, selectedCourseClasses, selectedRelayClasses, attemptGenderDobFromCategory);
                        }
                    }
                    break;
                case Version.ThreePointZero:
                    // competitiveFlags and the selected classes go to either version handler
                    // unchanged; only the 3.0 handler also gets the application and result.
                    xml = Version30.ExportResultList(application, eventObj, membershipTypes, competitiveFlags, result, selectedCourseClasses, selectedRelayClasses, attemptGenderDobFromCategory, eventorVersion, includeCombinedEventDetails, emmaClient);
                    break;
                default:
                    result.AddError("Unknown version " + version.ToString() + ".");
                    break;
            }
            return new XmlWithProcessingResult(xml, result);
        }
        #endregion

        #region common code

        /// <summary>
        /// Reads the file, which might be zipped, and checks the root element matches the request. 
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="expectedRootElementName">should match XmlElement.Name</param>
        /// <param name="result"></param>
        /// <returns>the XmlElement if was able to open and parse; otherwise null</returns>
        private static XmlElement OpenDocumentReturnRootElement(string filename, string expectedRootElementName, ProcessingResult result)
        {
            // Everything, unzipping included, sits inside one try block, so any failure becomes an
            // error on result and a null return instead of an exception.
            try
            {
                XmlDocument xml = null;
                // The document is captured by the callback; if the callback never runs or
                // LoadDocument yields null, xml stays null and null is returned without any error
                // being added.
                XmlSerialisationHelper.ReadTextFileWhichMightBeZipped(
                    filename,
                    textReader => xml = XML.LoadDocument(textReader));
                if (xml == null)
                {
                    return null;
                }
                // The check compares the element's qualified name, case-sensitively, so for
                // example an EntryList file given to a course import is rejected with both names
                // in the message.
                if (xml.DocumentElement.Name != expectedRootElementName)
                {
                    result.AddError("The file selected is a " + xml.DocumentElement.Name + " not a " + expectedRootElementName + ".");
                    return null;
                }
                return xml.DocumentElement;
            }
            catch (XmlException exception)
            {
                // Parse failures are wrapped so the message says the file itself is bad, while the
                // XmlException, with its line and position, is kept as the inner exception.
                result.AddError(new ApplicationException("There is an error in the XML file:", exception));
                return null;
            }
            catch (Exception exception)
            {
                // Any other failure, such as a missing file or an I/O error, is added as it is.
                result.AddError(exception);
                return null;
            }
        }

        /// <summary>
        /// Configuration must use competitor names with max 1 competitor.
        /// </summary>
        /// <param name="combinedEvent"></param>
        /// <returns></returns>
        public static bool CanShowIofXmlView(CombinedEvent combinedEvent)
        {
            // Both conditions must hold; a combined event that allows two competitors, or that
            // does not use competitor names, gives false.
            return combinedEvent.NameStyleType.UseCompetitorNames && (combinedEvent.MaxNumberCompetitors == 1);
        }

        /// <summary>
        /// Converts <see cref="Version.ThreePointZero"/> to "3.0", etc. Suitable for output to user.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string FormatVersionNumber(Version version)
        {
            // The enum name is turned into text by plain case-sensitive replacements. For
            // TwoPointZeroPointThree, replacing Point gives Two.Zero.Three, and then Zero, Two and
            // Three give 2.0.3. DetectVersion relies on exactly this text.
            string result = version.ToString();
            // No digit word contains another or the word Point, so the order of these replacements
            // does not change the outcome.
            result = result.Replace("Point", ".");
            result = result.Replace("Zero", "0");
            result = result.Replace("One", "1");
            result = result.Replace("Two", "2");
            result = result.Replace("Three", "3");
            result = result.Replace("Four", "4");
            result = result.Replace("Five", "5");
            result = result.Replace("Six", "6");
            result = result.Replace("Seven", "7");
            result = result.Replace("Eight", "8");
            result = result.Replace("Nine", "9");
            return result;
        }

        /// <summary>
        /// Examines the file to see whether it should be imported as the 2.0.3 version or the 3.0 version.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static Version DetectVersion(XmlElement xml)
        {
            //version 2.0.3 uses the attribute iofVersion and 
            //version 3.0 uses IOFVersion with attribute version.
            string version = XML.getAttributeValue(xml, "", "iofVersion");
            // An empty value counts as missing, so the 3.0 location is tried whenever the 2.0.3
            // attribute is absent or blank.
            if (String.IsNullOrEmpty(version))
            {
                version = XML.getAttributeValue(xml, "IOFVersion", "version");
            }
            if (String.IsNullOrEmpty(version))
            {
                // A file with no version in either place cannot be routed, so this throws instead
                // of guessing a format.
                throw new ApplicationException("Cannot find version in XML.");
            }
            // Each enum member is formatted and compared with the attribute text exactly, so 3.0
            // matches ThreePointZero, but 3.00 or text with surrounding spaces matches nothing and
            // the method throws below.
            foreach (Version enumVersion in Enum.GetValues(typeof(Version)))
            {
                string enumStr = FormatVersionNumber(enumVersion);
                if (enumStr == version) return enumVersion;
            }
            throw new ApplicationException("Unknown version " + version + ".");
        }

        /// <summary>
        /// Convert into a 3 letter code.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string ConvertPublishedCodeToCorrectLength(string input)
        {
            // Trim runs first, so input must not be null, and surrounding whitespace does not
            // count towards the length; codes of three characters or fewer come back trimmed but
            // otherwise unchanged, and short codes are not padded.
            string result = input.Trim();
            if (result.Length > 3)
            {
                // For longer codes, the first character is kept and joined to the result of
                // StripNonNumericChars on the whole trimmed string, and the joined text is then
                // cut to at most three characters.
                result = result.Substring(0, 1) + CommonFunctions.StripNonNumericChars(result);
                if (result.Length > 3)
                {
                    result = result.Substring(0, 3);
                }
            }
            return result;
        }

        /// <summary>
        /// If null or a string representation of "other", convert to empty.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string ConvertCountryCode(string input)
        {
            // Only the exact lowercase text other is cleared; Other or OTHER pass through
            // unchanged, and so does an empty string.
            if ((input == null) || (input == "other"))
                return string.Empty;
            return input;
        }

        /// <summary>
        /// Convert the Entry's Competitors and CompetitorGenderDOBs into a GenderDateOfBirth, or not know depending on whether we can use categories or not.
        /// </summary>
        /// <param name="entryMaster"></param>
        /// <param name="attemptGenderDobFromCategory"></param>
        /// <returns></returns>
        private static GenderDateOfBirth GenderDateOfBirthToUse(Entry entryMaster, bool attemptGenderDobFromCategory)
        {
            // With no competitors there is no gender or date of birth to take, so an empty value
            // is returned before any indexing.
            if (entryMaster.Competitors.Length == 0)
                return new GenderDateOfBirth();
            // Only the first competitor is consulted; when the combined event records gender and
            // date of birth, those stored values take priority over anything derived from a
            // category.
            if (entryMaster.CombinedEvent.UseGenderDOB)
            {
                return new GenderDateOfBirth(entryMaster.Competitors[0].Gender, entryMaster.Competitors[0].DateOfBirth);
            }
            else if (attemptGenderDobFromCategory)
            {
                // The first CompetitorGenderDOBs value is used only when the caller asked for
                // category-based values; otherwise the empty value below stands for unknown.
                return entryMaster.CompetitorGenderDOBs[0];
            }
            else
            {
                return new GenderDateOfBirth();
            }
        }
        #endregion

        /// <summary>
        /// Chosen by the caller of ImportCourseData and passed unchanged to either version handler;
        /// ImportCourseDataGaffles takes no such choice.
        /// </summary>
        public enum ClassesImport
        {
            CreateDefaultClasses = 0,
            ImportFromFile = 1,
            DoNotCreateClasses = 2,
            // Relay events: a class named as each course, as default classes are; the gaffle
            // import needs exactly one class per course.
            CreateClassWithCourseName = 3,
        }

        /// <summary>
        /// Passed only to the 3.0 course imports; the 2.0.3 course import never receives it.
        /// </summary>
        public enum CoursePlanningSoftware
        {
            PurplePen = 0,
            Condes = 1,
            OCAD = 2,
        }

        /// <summary>
        /// Member names must spell the version in words joined by Point, because
        /// FormatVersionNumber builds both the displayed text and DetectVersion's match from them.
        /// A new member such as ThreePointOne would be detected as 3.1, but every switch in this
        /// class would send it to its unknown-version branch until a case is added.
        /// </summary>
        public enum Version
        {
            TwoPointZeroPointThree = 0,
            ThreePointZero = 1,
        }
    }
}
