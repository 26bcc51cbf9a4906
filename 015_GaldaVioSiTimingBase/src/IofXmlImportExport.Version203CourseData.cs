/*
 * Imports the course section of an IOF XML 2.0.3 file into an event in three passes over the same
 * course-data element. The first pass creates or updates a control master for each direct Control,
 * StartPoint and FinishPoint child and records them in a list. The second pass turns each Course
 * element into one or more courses, with their variants, controls and classes, and records which
 * course each CourseId and CourseVariationId pair maps to. The third pass, for relay events only,
 * uses that map to point each team leg at the class of the course its variation belongs to. Every
 * control, course and team combination is written in its own RunTransaction call.
 */
using OfficeOpenXml;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using static GaldaVio.Data.Database;
using Measurements = GaldaVio.Base.Measurements;

namespace GaldaVio.SiTimingBase {
    public static partial class IofXmlImportExport {
        #region Version203

        private static partial class Version203 {
            /// <summary>
            /// Runs the three passes in order, because course controls are filtered against the
            /// masters read in the first pass and gaffles are resolved through the lookup filled in
            /// the second pass.
            /// </summary>
            public static void ImportCourseData(Event eventObj, ProcessingResult result, XmlElement courseDataNode, ClassesImport classesImport,
                CourseControlConfig.CourseControlTimePrecedence[] startTimePrecedence, bool ignoreGaffleData) {
                // Keeps map-position parse failures to a single error message no matter how many
                // controls fail.
                bool mapPointParseErrorReported = false;
                // Shared with ImportCourseVariant, where a course control is kept only when this
                // list is empty or contains its master.
                List<ControlMaster> mastersInFile = new List<ControlMaster>();

                foreach (XmlNode childNode in courseDataNode.ChildNodes) {
                    // Only direct children are examined here, so control definitions nested deeper
                    // in the course data are not picked up by this pass.
                    if ((childNode.Name == "Control") || (childNode.Name == "StartPoint") || (childNode.Name == "FinishPoint")) {
                        string publishedCode = null;

                        // For a Control, PublishedCode wins, and the element's ControlCode is the
                        // fallback when PublishedCode is missing or empty.
                        if (childNode.Name == "Control") {
                            publishedCode = XML.getNodeValue((XmlElement) childNode, "PublishedCode");
                            if (string.IsNullOrEmpty(publishedCode)) {
                                // Use control code
                                publishedCode = XML.getNodeValue((XmlElement) childNode, "ControlCode");
                            }
                            if (publishedCode != null) {
                                publishedCode = publishedCode.Trim();
                            }
                        } else if (childNode.Name == "StartPoint") {
                            // Start and finish codes go through
                            // ConvertPublishedCodeToCorrectLength, as they do again when
                            // ImportCourseVariant looks them up, so both sides produce the same
                            // code.
                            publishedCode = ConvertPublishedCodeToCorrectLength(XML.getNodeValue((XmlElement) childNode, "StartPointCode"));
                        } else if (childNode.Name == "FinishPoint") {
                            publishedCode = ConvertPublishedCodeToCorrectLength(XML.getNodeValue((XmlElement) childNode, "FinishPointCode"));
                        }

                        // Covers a missing element, an empty value and a Control whose code was
                        // only whitespace before trimming.
                        if (string.IsNullOrEmpty(publishedCode)) {
                            result.AddError("Can't import control without published code or electronic code.");
                            continue;
                        }

                        // The delegate captures childNode and publishedCode from this iteration
                        // and runs once per control element.
                        eventObj.Database.RunTransaction(delegate(DataTransaction transaction) {
                            ControlMaster objControlMaster = ControlMaster.FindOrCreate(eventObj, publishedCode.Trim());
                            // Existing descriptions are overwritten only when the file supplies a
                            // non-empty value, so a blank element never clears stored text.
                            if (!string.IsNullOrEmpty(XML.getNodeValue((XmlElement) childNode, "TextDescription"))) {
                                objControlMaster.Description = XML.getNodeValue((XmlElement) childNode, "TextDescription");
                            }
                            if (!string.IsNullOrEmpty(XML.getNodeValue((XmlElement) childNode, "TextShortDescription"))) {
                                objControlMaster.ShortDescription = XML.getNodeValue((XmlElement) childNode, "TextShortDescription");
                            }
                            // double.Parse uses the current culture, so a file written with a
                            // decimal point can raise FormatException on a machine that uses a
                            // decimal comma.
                            if (XML.getXmlElement((XmlElement) childNode, "MapPosition") != null) {
                                try {
                                    objControlMaster.LonLat = new PointDouble(
                                        double.Parse(XML.getAttributeValue((XmlElement) childNode, "MapPosition", "x")),
                                        double.Parse(XML.getAttributeValue((XmlElement) childNode, "MapPosition", "y")));
                                } catch (FormatException) {
                                    // Later parse failures are swallowed silently and leave that
                                    // control without a position.
                                    if (!mapPointParseErrorReported) {
                                        result.AddError("Failed to parse map points (incorrect international settings for decimal point?).");
                                        mapPointParseErrorReported = true;
                                    }
                                }
                            }

                            // GetElementsByTagName searches all descendants, so every nested
                            // ControlCode with a numeric value is registered, and non-numeric ones
                            // are skipped here without an error.
                            foreach (XmlElement altControlCodeNode in ((XmlElement) childNode).GetElementsByTagName("ControlCode")) {
                                int altControlCode;
                                if (int.TryParse(XML.getNodeValue(altControlCodeNode, ""), out altControlCode)) {
                                    objControlMaster.AddControlAllowForCard5(altControlCode);
                                }
                            }

                            // Start and finish points additionally get a station in the matching
                            // mode.
                            if (childNode.Name == "StartPoint") {
                                objControlMaster.AddStation(new StationConfigCourse(StationMode.Start));
                            }
                            if (childNode.Name == "FinishPoint") {
                                objControlMaster.AddStation(new StationConfigCourse(StationMode.Finish));
                            }
                            objControlMaster.Save(transaction, false, false);
                            // Added only after Save has been called, so the course pass filters
                            // against the masters handled in this pass.
                            mastersInFile.Add(objControlMaster);
                        }, null, result.AddError);
                    }
                }

                // Also a descendant search, which is why the relay pass can re-scan this same list
                // later to find a course by its CourseId.
                XmlNodeList courseElements = courseDataNode.GetElementsByTagName("Course");
                // Maps a file CourseId and CourseVariationId pair to the course created for it,
                // which the relay pass needs to turn a leg's variation into a course.
                Dictionary<CourseAndVariantIds, Course> courseLookup = new Dictionary<CourseAndVariantIds, Course>();
                foreach (XmlElement courseElement in courseElements) {
                    eventObj.Database.RunTransaction(delegate(DataTransaction transaction) {
                        XmlNodeList courseVariantNodes = courseElement.GetElementsByTagName("CourseVariation");
                        // When the event cannot hold variants and the course has more than one,
                        // each variant becomes a separate course, while a single variant, or an
                        // event that allows variants, goes to the combined branch below.
                        if (courseVariantNodes.Count > 1 && !eventObj.VariantsAllowed) {
                            // We need to create a course for each variant
                            foreach (XmlElement courseVariant in courseVariantNodes) {
                                // The name is CourseName, plus an underscore and the variant name
                                // when present; for example, course "Long" with variant "A"
                                // becomes course "Long_A".
                                string courseName = "";
                                if (XML.getNodeValue(courseElement, "CourseName") != null) {
                                    courseName = XML.getNodeValue(courseElement, "CourseName").Trim();
                                }
                                if (XML.getNodeValue(courseVariant, "Name") != null) {
                                    courseName += "_" + XML.getNodeValue(courseVariant, "Name").Trim();
                                }

                                // An existing course of that name is reused with its variants
                                // deleted, so re-importing replaces the variant instead of adding
                                // a second one.
                                Course objCourse = FindOrCreateCourse(transaction, eventObj, courseName);
                                // Each split course holds exactly one variant, so it is always
                                // imported as that course's first variant.
                                ImportCourseVariant(transaction, result, courseVariant, startTimePrecedence, objCourse, mastersInFile, true);
                                objCourse.SaveAndVariants(transaction);
                                // Import classes
                                switch (classesImport) {
                                    case ClassesImport.ImportFromFile:
                                        ImportClasses(transaction, result, courseElement, objCourse);
                                        break;
                                    case ClassesImport.CreateClassWithCourseName:
                                    case ClassesImport.CreateDefaultClasses:
                                        Class.CreateDefaultClass(objCourse).Save(transaction, false, false);
                                        break;
                                }

                                // Fill lookup information so we can use it later to fill gaffle/team info
                                CourseAndVariantIds ids =
                                    CourseAndVariantIds.CreateCourseAndVariantIds(XML.getNodeValue(courseElement, "CourseId"), XML.getNodeValue(courseVariant, "CourseVariationId"));
                                // Dictionary.Add throws on a duplicate key, so two variants with
                                // the same CourseId and CourseVariationId pair fail this course's
                                // transaction.
                                if (ids != null) {
                                    courseLookup.Add(ids, objCourse);
                                }
                            }
                        } else {
                            // Combined branch: every variant of the Course element goes into one
                            // course named after CourseName alone.
                            string courseName = "";
                            if (XML.getNodeValue(courseElement, "CourseName") != null) {
                                courseName = XML.getNodeValue(courseElement, "CourseName").Trim();
                            }

                            Course objCourse = FindOrCreateCourse(transaction, eventObj, courseName);
                            // Only the first variant is flagged; later variants are added to the
                            // same course object before it is saved once with SaveAndVariants.
                            bool isFirstVariant = true;
                            foreach (XmlElement courseVariant in courseVariantNodes) {
                                ImportCourseVariant(transaction, result, courseVariant, startTimePrecedence, objCourse, mastersInFile, isFirstVariant);
                                isFirstVariant = false;
                            }
                            objCourse.SaveAndVariants(transaction);
                            // Import classes
                            switch (classesImport) {
                                case ClassesImport.ImportFromFile:
                                    ImportClasses(transaction, result, courseElement, objCourse);
                                    break;
                                case ClassesImport.CreateClassWithCourseName:
                                case ClassesImport.CreateDefaultClasses:
                                    Class.CreateDefaultClass(objCourse).Save(transaction, false, false);
                                    break;
                            }

                            // Fill lookup information so we can use it later to fill gaffle/team info
                            if (courseVariantNodes.Count > 0) {
                                // Only the first variant's id is registered here, so a relay leg
                                // that names a later variation of a combined course is reported as
                                // "Cannot find course/variant".
                                CourseAndVariantIds ids =
                                    CourseAndVariantIds.CreateCourseAndVariantIds(
                                        XML.getNodeValue(courseElement, "CourseId"), XML.getNodeValue((XmlElement) courseVariantNodes[0], "CourseVariationId"));
                                if (ids != null) {
                                    courseLookup.Add(ids, objCourse);
                                }
                            }
                        }
                    }, null, result.AddError);
                }

                /* If it's a relay event, we'll need to do a bit more work - create gaffles */
                if (eventObj.IsRelay && !ignoreGaffleData) {
                    Dictionary<String, RelayClass> courseIdToRelayClass = new Dictionary<string, RelayClass>();

                    // Each TeamCombination describes one team: its CourseId picks the relay class
                    // and each Leg's CourseVariationId picks the class for that leg.
                    foreach (XmlElement teamCombinationElement in courseDataNode.GetElementsByTagName("TeamCombination")) {
                        eventObj.Database.RunTransaction(delegate(DataTransaction transaction) {
                            // This CourseId is used both to find the relay class and as the course
                            // half of each leg's lookup key.
                            String newCourseId = XML.getNodeValue(teamCombinationElement, "CourseId");
                            XmlNodeList legs = teamCombinationElement.GetElementsByTagName("Leg");

                            RelayClass relayClass = null;

                            // Find the class
                            if (courseIdToRelayClass.ContainsKey(newCourseId)) {
                                relayClass = courseIdToRelayClass[newCourseId];
                            } else {
                                // Scans the Course elements for the one with this CourseId; the
                                // first match ends the search, whether or not a relay class is
                                // found.
                                foreach (XmlElement courseElement in courseElements) {
                                    if (XML.getNodeValue(courseElement, "CourseId") == newCourseId) {
                                        // Look up class


                                        if (courseElement.GetElementsByTagName("ClassShortName").Count != 1) {
                                            // The class name comes from the course's
                                            // ClassShortName, which must appear exactly once,
                                            // because several would make the relay class
                                            // ambiguous.
                                            result.AddError("Need exactly one relay class for course ID: " + newCourseId);
                                            break;
                                        }
                                        string className = XML.getNodeValue((XmlElement) courseElement.GetElementsByTagName("ClassShortName")[0], "");

                                        relayClass = RelayClass.GetByName(eventObj, className);

                                        if (relayClass != null) {
                                            break;
                                        } else {
                                            result.AddError("Cannot find relay class: " + className);
                                            break;
                                        }
                                    }
                                }
                            }
                            // Reached for a missing CourseId match as well as for the two errors
                            // above, so one failing combination can yield two messages.
                            if (relayClass == null) {
                                result.AddError("Cannot find relay class for course ID: " + newCourseId);
                                return;
                            }

                            int teamNumber;

                            // StartNo must be an integer because it becomes the team number; for
                            // example, "12" gives team 12 and "12a" is rejected.
                            if (!int.TryParse(XML.getNodeValue(teamCombinationElement, "StartNo"), out teamNumber)) {
                                result.AddError("Non-numeric team number: " + XML.getNodeValue(teamCombinationElement, "StartNo"));
                                return;
                            }

                            // The file must give one Leg per relay leg; for example, a three-leg
                            // class needs exactly three Leg elements.
                            if (legs.Count != relayClass.NumLegs) {
                                result.AddError("Incorrect number of legs for " + teamNumber + " on " + relayClass.Name + ".");
                                return;
                            }

                            // Find or create the team
                            RelayTeam team = RelayTeam.GetTeamByClassAndTeamNumber(relayClass, teamNumber);
                            // A team created here gets default values, such as the name "Team 12"
                            // for start number 12, and is saved before its leg entries are made.
                            if (team == null) {
                                team = new RelayTeam(relayClass);
                                team.TeamNumber = teamNumber;
                                team.TeamName = "Team " + teamNumber;
                                team.NonCompetitive = false;
                                team.Save(transaction, false, false);
                                // Creates the per-leg entries that the loop below fills in.
                                team.CreateOrRemoveEntriesForNumLegs(transaction);
                            }
                            // Entry count stands in for leg index, and each entry is paired with
                            // the Leg element at the same position in the file.
                            for (int count = 0; count < team.AllEntryEvents.Length; count++) {
                                // Pair up team and leg number
                                CourseAndVariantIds ids = CourseAndVariantIds.CreateCourseAndVariantIds(newCourseId, XML.getNodeValue((XmlElement) legs[count], "CourseVariationId"));
                                if (ids == null) {
                                    result.AddError("Cannot create gaffle because variant ID information missing.");
                                    continue;
                                }
                                // A key is missing when the variation was never imported or, for
                                // combined courses, was not the first variant.
                                if (!courseLookup.ContainsKey(ids)) {
                                    result.AddError("Cannot find course/variant: " + ids);
                                    continue;
                                }
                                Course course = courseLookup[ids];
                                // Look up class linked to this course
                                Class[] classes = Class.GetClassesForCourse(course);
                                // A leg can only be assigned when its course has exactly one
                                // class; zero or several classes skip that leg with an error and
                                // leave the other legs processed.
                                if (classes.Length != 1) {
                                    result.AddError("Cannot create gaffle because not one and only one class on course: " + course.Name);
                                    continue;
                                }

                                // Sets the class on the leg entry, and so the course variant that
                                // the runner on that leg must run.
                                team.AllEntryEvents[count].Class = classes[0];
                                team.AllEntryEvents[count].Save(transaction, false, false);
                            }
                        }, null, result.AddError);
                    }
                }
            }

            /// <summary>
            /// Returns a course that the caller still has to save; existing courses keep their
            /// settings but lose their variants.
            /// </summary>
            private static Course FindOrCreateCourse(DataTransaction transaction, Event eventObj, string courseName) {
                // Lookup tolerates leading zeros in the name, so "01" in the file can match an
                // existing course named "1".
                Course objCourse = Course.GetByNameAllowLeadingZeros(eventObj, courseName);
                // New courses start with the time result method; ImportCourseVariant switches this
                // to points if any control carries score points.
                if (objCourse == null) {
                    objCourse = new Course(eventObj);
                    objCourse.Name = courseName;
                    objCourse.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Time, false, false);
                } else {
                    // Delete existing variants
                    objCourse.DeleteAllVariants(transaction);
                }
                return objCourse;
            }

            /// <summary>
            /// Builds one variant of the course: length and climb, the start control, the numbered
            /// course controls and the finish control.
            /// </summary>
            private static void ImportCourseVariant(DataTransaction transaction, ProcessingResult result, XmlElement variantElement, CourseControlConfig.CourseControlTimePrecedence[] startTimePrecedence,
                Course course, List<ControlMaster> mastersInFile, bool isFirstVariant) {
                string variantName = string.Empty;
                if (XML.getNodeValue(variantElement, "Name") != null) {
                    variantName = XML.getNodeValue(variantElement, "Name").Trim();
                    // Names are capped at 10 characters; for example, "LongVariant1" (12
                    // characters) is stored as "LongVarian" and reported.
                    if (variantName.Length > 10) {
                        result.AddError("Variant name too long and has been trimmed to " + 10 + " characters: " + variantName);
                        variantName = variantName.Substring(0, 10);
                    }
                }

                // Measurements
                Measurements.Measurement courseLength = null;
                if (XML.getNodeValue(variantElement, "CourseLength") != null) {
                    // A parse failure leaves distance at 0, so the length is simply not set and
                    // processing continues.
                    decimal distance = 0;
                    try {
                        distance = decimal.Parse(XML.getNodeValue(variantElement, "CourseLength"));
                    } catch (FormatException) {
                        result.AddError("Failed to parse course distance: " + XML.getNodeValue(variantElement, "CourseLength") + " (incorrect international settings for decimal point?)");
                    }
                    // Zero or negative lengths are treated as absent, which passes a null length
                    // on to SetMeasurements.
                    if (distance > 0) {
                        string distanceUnit = XML.getAttributeValue(variantElement, "CourseLength", "unit");
                        Measurements.UnitOfMeasure distanceUnitOfMeasure = Measurements.UnitOfMeasure.Metres;
                        if (!string.IsNullOrEmpty(distanceUnit)) {
                            // Enum.Parse is case-sensitive and throws on an unknown unit name,
                            // which aborts this course's transaction.
                            distanceUnitOfMeasure = (Measurements.UnitOfMeasure) Enum.Parse(typeof(Measurements.UnitOfMeasure), distanceUnit);
                        }
                        // Metres are stored as kilometres; for example, 5600 m becomes 5.6 km.
                        if (distanceUnitOfMeasure == Measurements.UnitOfMeasure.Metres) {
                            distance = distance/1000.0m;
                            distanceUnitOfMeasure = Measurements.UnitOfMeasure.Kilometres;
                        }
                        // Feet are stored as miles; for example, 15840 feet becomes 3 miles.
                        if (distanceUnitOfMeasure == Measurements.UnitOfMeasure.Feet) {
                            distance = distance/5280.0m;
                            distanceUnitOfMeasure = Measurements.UnitOfMeasure.Miles;
                        }
                        courseLength = MeasurementsHelper.CreateMeasurement(distance, distanceUnitOfMeasure);
                    }
                }
                Measurements.Measurement climb = null;
                if (XML.getNodeValue(variantElement, "CourseClimb") != null && XML.getNodeValue(variantElement, "CourseClimb").Trim() != "") {
                    string climbAsStr = XML.getNodeValue(variantElement, "CourseClimb").Trim();
                    // A trailing "m" is stripped; for example, "120 m" becomes "120", and the
                    // value stays in metres unless a unit attribute says otherwise.
                    if (climbAsStr.EndsWith("m")) {
                        climbAsStr = climbAsStr.Substring(0, climbAsStr.Length - 1).Trim();
                    }
                    string climbUnit = XML.getAttributeValue(variantElement, "CourseClimb", "unit");
                    Measurements.UnitOfMeasure climbUnitOfMeasure = Measurements.UnitOfMeasure.Metres;
                    if (!string.IsNullOrEmpty(climbUnit)) {
                        climbUnitOfMeasure = (Measurements.UnitOfMeasure) Enum.Parse(typeof(Measurements.UnitOfMeasure), climbUnit);
                    }
                    // Climb is not converted, and decimal.Parse throws on a non-numeric value,
                    // which is not caught here.
                    climb = MeasurementsHelper.CreateMeasurement(decimal.Parse(climbAsStr), climbUnitOfMeasure);
                }
                // Called once per variant, so in a combined course each variant sets the course's
                // length and climb again.
                course.SetMeasurements(courseLength, climb);

                // The variant is only handed to its controls' constructors here; the caller saves
                // it with the course through SaveAndVariants.
                CourseVariant objCourseOption = new CourseVariant(course, false);
                objCourseOption.VariantName = variantName;

                // Start point
                string startPointCode = null;
                if (!string.IsNullOrEmpty(XML.getNodeValue(variantElement, "StartPointCode"))) {
                    startPointCode = XML.getNodeValue(variantElement, "StartPointCode");
                }
                // The nested StartPoint/StartPointCode form is checked last, so it takes
                // precedence when both forms are present.
                if (!string.IsNullOrEmpty(XML.getNodeValue(variantElement, "StartPoint/StartPointCode"))) {
                    startPointCode = XML.getNodeValue(variantElement, "StartPoint/StartPointCode");
                }
                if (!string.IsNullOrEmpty(startPointCode)) {
                    startPointCode = ConvertPublishedCodeToCorrectLength(startPointCode);
                    // The start is only linked to a master that already exists; an unknown start
                    // code leaves the variant without a start control.
                    ControlMaster controlMaster = course.Event.GetControlMasterByPublishedCode(startPointCode.Trim());
                    if (controlMaster != null) {
                        // Like every CourseControl in this method, it gets its variant through the
                        // constructor and is not otherwise kept here.
                        CourseControl objCourseControlStart = new CourseControl(objCourseOption, false);
                        objCourseControlStart.ControlMaster = controlMaster;
                        objCourseControlStart.Number = CourseControl.StartControlNumber;
                        objCourseControlStart.TimePrecedence = startTimePrecedence;
                        objCourseControlStart.ControlType = ControlType.None;
                    }
                }

                // Counts accepted controls only, so controls skipped by the filter below leave no
                // gaps in the numbering, which runs 1, 2, 3 and so on.
                int iCurrentControlNumber = 0;
                foreach (XmlElement courseControlNode in variantElement.GetElementsByTagName("CourseControl")) {
                    string publishedCode = XML.getNodeValue(courseControlNode, "PublishedCode");
                    bool usingControlCode = false;
                    // When there is no PublishedCode, the ControlCode is used instead, and this
                    // fallback also decides the published number further down.
                    if (string.IsNullOrEmpty(publishedCode)) {
                        // Use control code
                        usingControlCode = true;
                        publishedCode = XML.getNodeValue(courseControlNode, "ControlCode");
                    }
                    if (publishedCode != null) {
                        publishedCode = publishedCode.Trim();
                    }

                    if (string.IsNullOrEmpty(publishedCode)) {
                        result.AddError("Can't import control without published code or electronic code.");
                        continue;
                    }

                    string textDescription = XML.getNodeValue(courseControlNode, "TextDescription");
                    int? publishedSequence = null;
                    // A non-numeric PublishedSequence is kept as the description when the control
                    // has no TextDescription of its own.
                    if (!string.IsNullOrEmpty(XML.getNodeValue(courseControlNode, "PublishedSequence"))) {
                        int parsedNumber;
                        if (int.TryParse(XML.getNodeValue(courseControlNode, "PublishedSequence"), out parsedNumber)) {
                            publishedSequence = parsedNumber;
                        } else {
                            if (string.IsNullOrEmpty(textDescription)) {
                                textDescription = XML.getNodeValue(courseControlNode, "PublishedSequence");
                            }
                        }
                    }

                    // FindOrCreate can create a master for a code that the first pass did not see.
                    ControlMaster objControlMaster = ControlMaster.FindOrCreate(course.Event, publishedCode);
                    // When the file defines controls, only controls whose master was read in the
                    // first pass are placed on the course; when it defines none, every control is
                    // accepted.
                    if ((mastersInFile.Count == 0) || mastersInFile.Contains(objControlMaster)) {
                        iCurrentControlNumber++;

                        int? scorePoints = null;
                        // The scorePoints attribute is read first and a ScoreOPoints element
                        // overrides it, and int.Parse throws on a non-numeric value.
                        if (XML.getAttributeValue(courseControlNode, "", "scorePoints") != null) {
                            scorePoints = int.Parse(XML.getAttributeValue(courseControlNode, "", "scorePoints"));
                        }
                        if (XML.getNodeValue(courseControlNode, "ScoreOPoints") != null) {
                            scorePoints = int.Parse(XML.getNodeValue(courseControlNode, "ScoreOPoints"));
                        }
                        // One scored control is enough to switch the whole course to the points
                        // result method.
                        if (scorePoints != null && course.ResultMethod != ResultMethod.Points) {
                            // Gotta change to Score
                            course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Points, false, false);
                        }

                        // Unlike the first pass, a description from here only fills an empty one
                        // and never overwrites existing text.
                        if (string.IsNullOrEmpty(objControlMaster.Description) && !string.IsNullOrEmpty(textDescription)) {
                            objControlMaster.Description = textDescription;
                        }
                        // Unlike the first pass, non-numeric codes are reported here before being
                        // skipped.
                        foreach (XmlElement altControlCodeNode in courseControlNode.GetElementsByTagName("ControlCode")) {
                            int altControlCode;
                            if (!int.TryParse(XML.getNodeValue(altControlCodeNode, ""), out altControlCode)) {
                                result.AddError("Cannot import non-numeric control code " + XML.getNodeValue(altControlCodeNode, ""));
                                continue;
                            }
                            objControlMaster.AddControlAllowForCard5(altControlCode);
                        }
                        // AlternativeCode is parsed with int.Parse, so a non-numeric value throws
                        // instead of being reported.
                        if (XML.getNodeValue(courseControlNode, "AlternativeCode") != null) {
                            objControlMaster.AddControlAllowForCard5(int.Parse(XML.getNodeValue(courseControlNode, "AlternativeCode")));
                        }
                        // Saved here because this method may have changed the description, codes
                        // or the newly created master itself.
                        objControlMaster.Save(transaction, false, false);

                        // Number is the running position on the variant, while PublishedNumber,
                        // set below, is the number shown to runners.
                        CourseControl objCourseControl = new CourseControl(objCourseOption, false);
                        objCourseControl.ControlMaster = objControlMaster;
                        objCourseControl.Number = iCurrentControlNumber;
                        if (scorePoints != null) {
                            objCourseControl.ScorePoints = scorePoints.Value;
                            objCourseControl.ControlType = ControlType.Optional | ControlType.FreeOrder;
                        }
                        // A control identified only by ControlCode with no sequence gets its
                        // position; for example, the third accepted control gets 3, while
                        // otherwise the parsed sequence is used, which may be null.
                        if ((publishedSequence == null) && (usingControlCode != false)) {
                            objCourseControl.PublishedNumber = iCurrentControlNumber;
                        } else {
                            objCourseControl.PublishedNumber = publishedSequence;
                        }

                        // bool.Parse accepts only "true" or "false" in any letter case, so a value
                        // such as "1" throws.
                        if (XML.getAttributeValue(courseControlNode, "", "excludeFromTime") != null) {
                            objCourseControl.ExcludeFromTime = bool.Parse(XML.getAttributeValue(courseControlNode, "", "excludeFromTime")) ? CourseControl.LegTimeExcluded.Excluded : CourseControl.LegTimeExcluded.No;
                            if (objCourseControl.ExcludeFromTime != CourseControl.LegTimeExcluded.No) {
                                if (!string.IsNullOrEmpty(XML.getAttributeValue(courseControlNode, "", "excludedLimit"))) {
                                    // The limit is read only for excluded controls, and
                                    // TimeSpan.Parse expects a form such as "00:02:00".
                                    objCourseControl.ExcludedLimit = TimeSpan.Parse(XML.getAttributeValue(courseControlNode, "", "excludedLimit"));
                                }
                            }
                        }
                    }
                }

                string endPointCode = null;
                if (!string.IsNullOrEmpty(XML.getNodeValue(variantElement, "FinishPointCode"))) {
                    endPointCode = XML.getNodeValue(variantElement, "FinishPointCode");
                }
                // As with the start, the nested FinishPoint/FinishPointCode form wins when both
                // forms are present.
                if (!string.IsNullOrEmpty(XML.getNodeValue(variantElement, "FinishPoint/FinishPointCode"))) {
                    endPointCode = XML.getNodeValue(variantElement, "FinishPoint/FinishPointCode");
                }
                if (!string.IsNullOrEmpty(endPointCode)) {
                    endPointCode = ConvertPublishedCodeToCorrectLength(endPointCode);
                    // The finish is linked only to an existing master; unlike the start, no time
                    // precedence is set on it.
                    ControlMaster controlMaster = course.Event.GetControlMasterByPublishedCode(endPointCode.Trim());
                    if (controlMaster != null) {
                        CourseControl objCourseControlEnd = new CourseControl(objCourseOption, false);
                        objCourseControlEnd.ControlMaster = controlMaster;
                        objCourseControlEnd.Number = CourseControl.FinishControlNumber;
                        objCourseControlEnd.ControlType = ControlType.None;
                    }
                }
            }

            /// <summary>
            /// Links classes to the course by reading every ClassShortName under the Course
            /// element, which includes those inside any of its variants.
            /// </summary>
            private static void ImportClasses(DataTransaction transaction, ProcessingResult result, XmlElement courseElement, Course course) {
                XmlNodeList classShortNames = courseElement.GetElementsByTagName("ClassShortName");
                // Without any ClassShortName, a class named after the course is created or
                // matched.
                if (classShortNames.Count == 0) {
                    ImportClass(transaction, result, course, course.Name);
                    return;
                }
                // Whitespace around each name is trimmed, so " H21 " and "H21" refer to the same
                // class.
                foreach (XmlElement classShortName in classShortNames) {
                    string className = XML.getNodeValue(classShortName, "").Trim();
                    ImportClass(transaction, result, course, className);
                }
            }

            /// <summary>
            /// Never changes an existing class: it either reports that the class belongs to another
            /// course or creates a new class.
            /// </summary>
            private static void ImportClass(DataTransaction transaction, ProcessingResult result, Course objCourse, string className) {
                Class objClass = Class.GetByName(objCourse.Event, className);
                // An existing class on another course is reported but left linked to that course.
                if (objClass != null) {
                    // Check that the class is for the same course!
                    if (objClass.Course.ID != objCourse.ID) {
                        result.AddError("Course for class " + className + " is not the same in the import as in the existing event.");
                    }
                    return;
                }
                // Create a new class
                objClass = new Class(objCourse.Event);
                // New classes are bound to this course and saved in the caller's transaction.
                objClass.Course = objCourse;
                objClass.Name = className;
                objClass.Save(transaction, false, false);
            }
        }

        #endregion
    }
}
