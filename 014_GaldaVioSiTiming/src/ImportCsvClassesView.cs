/*
 * Reads a CSV or Excel file of classes and makes the event's classes match it: rows update
 * existing classes matched by name, unknown names create classes, and classes absent from the file
 * are deleted. ReadFile first asks for confirmation if the event has started, then makes a
 * checking pass that pairs each row with an existing class and rejects blank or duplicate names
 * and deletions of classes that have entries. Any of these file-level errors stops all changes.
 * Otherwise deletes run, then each row is converted and saved in its own transaction, and a
 * row-level error skips only that row. The requirements column accepts either XML or the packed
 * form "[gender]min-max<AgeAt letter>".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ClassRequirementsConfig;
using GaldaVio.Base;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ImportCsvClassesView : ImportExportCsvClassesViewBase, IReadFileView
    {
        /// <summary>
        /// CanShowView shows the view only when this flag equals whether the event has any true
        /// classes, so the two instances of this view cover the two cases.
        /// </summary>
        private bool showIfTrueClasses;
        private ReadCsvOrExcelControl filename = null;
        private CheckBox useSortOrder = null;
        private LogWindowReportable logWindow = null;

        public ImportCsvClassesView(SiTiming application, View parentView, bool showIfTrueClasses)
            : base(application, parentView)
        {
            this.showIfTrueClasses = showIfTrueClasses;
        }


        #region View

        // overridden methods
        override protected void DelayedBuild()
        {
            filename = new ReadCsvOrExcelControl(this);

            useSortOrder = new CheckBox(this);
            useSortOrder.Text = "Use the order of the Classes in the file to be the order for Results etc";

            Button buttonReadFile = new Button(this);
            buttonReadFile.SetAction(WinAction.ReadFile);

            logWindow = new LogWindowReportable(this);
        }

        /// <summary>
        /// Adds two sample-file actions to the base actions so users can see the expected layouts.
        /// </summary>
        override protected View.Action[] Actions
        {
            get
            {
                List<View.Action> actions = new List<View.Action>(base.Actions);
                actions.Add(Application.ShowSampleFile("OrienteeringClasses.csv", "Orienteering Classes Example"));
                actions.Add(Application.ShowSampleFile("EnduroClasses.csv", "Enduro Classes Example"));

                return actions.ToArray();
            }
        }

        public override string GetName()
        {
            return "Import Classes";
        }

        override protected bool CanShowView()
        {
            return showIfTrueClasses == Class.AreAnyTrueClasses(DataTableCacheGet.Event.ClassCache);
        }

        override protected void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Configure runs after the base data is shown, each time the view opens.
            filename.Configure();
        }

        public void ReadFile()
        {
            // Nothing is read or changed unless the view's own validation passes.
            if (ValidateView())
            {
                var questions = new List<MultipleQuestion>();

                // The started-event question is the only question, so the list is empty for an
                // event that has not started.
                if (DataTableCacheGet.Event.EventStarted)
                    questions.Add(new MultipleQuestion("The event has started! Continue anyway?", true));

                Application.MultipleQuestions(questions.ToArray(), () =>
                {
                    // File-level flag: once false no deletes or saves are started and no
                    // recalculation runs, although the report is still shown. Row-level problems
                    // use the separate ok flag instead.
                    bool canImportFile = true;
                    ProcessingResultWithCount result = new ProcessingResultWithCount(Application, GetName(), ProcessingResultWithCount.CountType.New, ProcessingResultWithCount.CountType.Update, ProcessingResultWithCount.CountType.Error, ProcessingResultWithCount.CountType.Deleted);

                    Event eventObj = DataTableCacheGet.Event;

                    // check file for validity
                    Columns columns = new Columns();
                    CSV csv = CSV.Read(filename.Value, columns.NumberColumns, true, new int[] { columns.ClassName.Number });

                    // Starts with every class of the event; each one matched by a row is removed,
                    // so what remains are the classes to delete.
                    List<Class> classesMissingFromFile = new List<Class>(Class.GetClassesForEvent(eventObj));
                    // Keyed by CaseInsensitiveString; the duplicate check uses this key's
                    // equality. The key order is also the order rows are later saved and numbered.
                    Dictionary<CaseInsensitiveString, CSV.Row> classNamesInFile = new Dictionary<CaseInsensitiveString, CSV.Row>();
                    Dictionary<CaseInsensitiveString, Class> classNamesToExistingClasses = new Dictionary<CaseInsensitiveString, Class>();

                    foreach (CSV.Row row in csv.Rows)
                    {
                        // don't process blank rows
                        if (CSV.IsLineEmpty(row))
                            continue;

                        // must have class name
                        if (String.IsNullOrEmpty(row.Contents[columns.ClassName.Number]))
                        {
                            // The loop continues after a file-level error so every bad row is
                            // reported in one run.
                            result.AddError("Class name cannot be blank.", row);
                            canImportFile = false;
                            continue;
                        }

                        CaseInsensitiveString className = new CaseInsensitiveString(row.Contents[columns.ClassName.Number]);

                        if (classNamesInFile.ContainsKey(className))
                        {
                            result.AddError("Duplicate Class name: " + className.Value, row);
                            canImportFile = false;
                            continue;
                        }

                        // find existing class
                        Class existingClass = classesMissingFromFile.Find(classObj => className.CompareTo(new CaseInsensitiveString(classObj.Name)) == 0);
                        // Removing the match means a row that matches an existing class can never
                        // also cause that class to be deleted.
                        if (existingClass != null)
                            classesMissingFromFile.Remove(existingClass);

                        classNamesInFile.Add(className, row);
                        // A null value marks a row that will create a new class in the save
                        // transaction.
                        classNamesToExistingClasses.Add(className, existingClass);
                    }

                    // check classes that would be deleted
                    foreach (Class classObj in classesMissingFromFile)
                    {
                        // Any class with one or more entries blocks the whole import, not just its
                        // own deletion.
                        if (EntryEvent.EntryCount(eventObj, classObj, ResultLevel.NoData) > 0)
                        {
                            result.AddError(classObj.Name + " is not in the file but has entries so cannot be deleted.");
                            canImportFile = false;
                        }
                    }

                    // do deletes
                    if (canImportFile)
                    {
                        // Each delete commits in its own transaction. A failure sets canImportFile
                        // to false, which stops the adds and updates, but earlier deletes stay
                        // committed and later ones in this loop are still attempted.
                        foreach (Class existingClass in classesMissingFromFile)
                        {
                            Application.Database.RunTransaction(transaction =>
                            {
                                // shouldn't get any errors because will pass EntryEvent checks above
                                existingClass.Delete(transaction, false);
                            }, () =>
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Deleted);
                            }, ex =>
                            {
                                result.AddError(ex);
                                canImportFile = false;
                            });
                        }
                    }

                    int sortIndex;

                    // do adds/updates
                    if (canImportFile)
                    {
                        // The first row saved gets SortIndex 1, the second 2, and so on; rows that
                        // fail still use up a number.
                        sortIndex = 0;

                        foreach (CaseInsensitiveString className in classNamesInFile.Keys)
                        {
                            CSV.Row row = classNamesInFile[className];
                            sortIndex++;
                            // Errors for this row are collected through ok so one row can report
                            // several problems before it is skipped.
                            bool ok = true;

                            // convert course name to object
                            Course course = Course.GetByName(eventObj, row.Contents[columns.CourseName.Number]);
                            // A missing course is a row error; the course-change check below is
                            // skipped because it needs the course.
                            if (course == null)
                            {
                                result.AddError("Cannot find course: " + row.Contents[columns.CourseName.Number], row);
                                ok = false;
                            }
                            else
                            {
                                // check Class not changing Course if will affect StartControlWithAllocatedUnique
                                if (classNamesToExistingClasses[className] != null && classNamesToExistingClasses[className].Course != course && course.GotStartControlWithAllocatedUnique)
                                {
                                    // Runs only for an existing class moving to a different course
                                    // that has GotStartControlWithAllocatedUnique set. Each
                                    // entry's allocated start time is checked against the new
                                    // course, and the first clash fails the row.
                                    foreach (EntryEvent entryEvent in EntryEvent.GetEntriesByClass(classNamesToExistingClasses[className]))
                                    {
                                        if (!EntryEvent.ValidateStartTimeUniqueCourse(course, entryEvent.AllocatedStartTime, entryEvent))
                                        {
                                            result.AddError("Cannot change the Class to " + course.Name + " because it would create start time(s) which are not unique.", row);
                                            ok = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            // convert mass start time
                            TimeSpan? massStartTime = null;
                            // A blank cell leaves massStartTime null, so saving clears any
                            // existing mass start time.
                            if (!string.IsNullOrEmpty(row.Contents[columns.MassStartTime.Number]))
                            {
                                massStartTime = ImportExportCSVMiscellaneous.ParseTimeOfDay(eventObj, row.Contents[columns.MassStartTime.Number]);
                                if (massStartTime == null)
                                {
                                    result.AddError("Mass start time not a valid time.", row);
                                    ok = false;
                                }
                            }

                            // convert requirements
                            ClassRequirements requirements = null;
                            // A blank or whitespace-only cell leaves requirements null, so saving
                            // clears any existing requirements.
                            if (!String.IsNullOrWhiteSpace(row.Contents[columns.Requirements.Number]))
                            {
                                if (ImportExportCSVMiscellaneous.IsXml(row.Contents[columns.Requirements.Number]))
                                {
                                    var deserialised = XmlSerialisationHelper.DeserialiseWithErrors<ClassRequirements>(row.Contents[columns.Requirements.Number]);
                                    // Every deserialisation error is reported. Config is still
                                    // assigned, but the row is not saved because ok is false.
                                    foreach (string error in deserialised.Errors)
                                    {
                                        result.AddError("Requirements Error: " + error, row);
                                        ok = false;
                                    }
                                    requirements = deserialised.Config;
                                }
                                else
                                {
                                    // must be a packed format
                                    if (!CsvPackAllowed)
                                    {
                                        result.AddError("Event configuration incompatible with CSV packed Requirements.", row);
                                        ok = false;
                                    }
                                    else
                                    {
                                        // Worked example for "10-14Y": no gender prefix is
                                        // recognised, Y is matched and stripped to leave "10-14",
                                        // which splits to ages 10 and 14.
                                        string csvPackedRequirements = row.Contents[columns.Requirements.Number].Trim();

                                        // Trimmed input is non-empty here because the blank check
                                        // treats a whitespace-only value as blank.
                                        Gender? csvPackGender = ImportExportCSVMiscellaneous.GenderFromString(csvPackedRequirements.Substring(0, 1));
                                        // The first character is removed only when it is
                                        // recognised as a gender; otherwise it stays and takes
                                        // part in the age parsing.
                                        if (csvPackGender != null)
                                            csvPackedRequirements = csvPackedRequirements.Substring(1);

                                        CsvPackAgeAt? csvPackAgeAt = null;
                                        int minAge = 0;
                                        int maxAge = 0;
                                        bool ok2 = false;

                                        // A value that held only a gender gives a gender
                                        // requirement and no age requirement.
                                        if (String.IsNullOrEmpty(csvPackedRequirements))
                                        {
                                            ok2 = true;
                                        }
                                        else
                                        {
                                            // Each enum name is tested as a suffix. The loop does
                                            // not stop at a match, so later names are tested
                                            // against the already shortened text.
                                            foreach (CsvPackAgeAt ageAt in Enum.GetValues(typeof(CsvPackAgeAt)))
                                            {
                                                string ageAtString = ageAt.ToString();

                                                if (csvPackedRequirements.EndsWith(ageAtString))
                                                {
                                                    csvPackAgeAt = ageAt;
                                                    csvPackedRequirements = csvPackedRequirements.Substring(0, csvPackedRequirements.Length - ageAtString.Length);
                                                }
                                            }

                                            // The error paths here leave ok2 false, which fails
                                            // the row below.
                                            if (csvPackAgeAt == null)
                                            {
                                                result.AddError("CSV packed Requirements - No AgeAt character specified.", row);
                                            }
                                            else
                                            {
                                                // The text must split on '-' into exactly two parts,
                                                // so a leading minus sign such as "-5-10" gives
                                                // three parts and is rejected.
                                                string[] ages = csvPackedRequirements.Split('-');
                                                if (ages.Length != 2)
                                                {
                                                    result.AddError("CSV packed Requirements - Not exactly two ages specified.", row);
                                                }
                                                else if (!Int32.TryParse(ages[0], out minAge) || !Int32.TryParse(ages[1], out maxAge))
                                                {
                                                    result.AddError("CSV packed Requirements - One or both ages not whole numbers.", row);
                                                }
                                                else if (minAge > maxAge)
                                                {
                                                    // Equal ages are accepted, so "12-12Y" is a
                                                    // single-age class.
                                                    result.AddError("CSV packed Requirements - Min age greater than Max age.", row);
                                                }
                                                else
                                                {
                                                    ok2 = true;
                                                }
                                            }
                                        }

                                        if (!ok2)
                                        {
                                            ok = false;
                                        }
                                        else
                                        {
                                            // Built only when packed parsing succeeded; a
                                            // gender-only value gives a gender part and no age
                                            // part.
                                            requirements = new ClassRequirements();

                                            if (csvPackGender != null)
                                            {
                                                requirements.ClassRequirementGender = new ClassRequirementsClassRequirementGender();
                                                requirements.ClassRequirementGender.GenderRequirement = new GenderRequirement[1];
                                                requirements.ClassRequirementGender.GenderRequirement[0] = new GenderRequirement();
                                                // Only the gender is set on the single entry;
                                                // MinNumber is left as created.
                                                requirements.ClassRequirementGender.GenderRequirement[0].Gender = (Gender)csvPackGender;
                                            }

                                            if (csvPackAgeAt != null)
                                            {
                                                requirements.ClassRequirementAge = new ClassRequirementsClassRequirementAge();
                                                requirements.ClassRequirementAge.AgeRequirement = new AgeRequirement();
                                                requirements.ClassRequirementAge.AgeRequirement.MinAge = minAge;
                                                requirements.ClassRequirementAge.AgeRequirement.MaxAge = maxAge;

                                                // Only Y gets an AgeAt. For E the AgeAt stays null,
                                                // which is the case the exporter writes as E.
                                                switch (csvPackAgeAt)
                                                {
                                                    case CsvPackAgeAt.Y:
                                                        requirements.ClassRequirementAge.AgeAt = new AgeAt();
                                                        // Only the month number is set here; the other AgeAt
                                                        // fields keep the values AgeAt is created with.
                                                        requirements.ClassRequirementAge.AgeAt.AgeAtMonthNumber = 12;
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // A failed row is counted as an error and gets no transaction, so the
                            // existing class is left unchanged.
                            if (!ok)
                            {
                                result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                                continue;
                            }

                            // Set inside the transaction and read in the success callback to pick
                            // the New or Update count.
                            bool wasNewRecord = false;

                            Application.Database.RunTransaction(transaction =>
                            {
                                Class classObj = classNamesToExistingClasses[className];
                                if (classObj == null)
                                {
                                    classObj = new Class(eventObj);
                                    classObj.Name = className.Value;
                                    wasNewRecord = true;
                                }

                                classObj.Course = course;
                                classObj.MassStartTime = massStartTime;
                                classObj.Requirements = requirements;
                                // With the box unticked, existing classes keep their SortIndex and
                                // new classes keep the SortIndex they are created with.
                                if (useSortOrder.Value)
                                    classObj.SortIndex = sortIndex;

                                classObj.Save(transaction, false, false);
                            }, () =>
                            {
                                if (wasNewRecord)
                                    result.AddProcessed(ProcessingResultWithCount.CountType.New);
                                else
                                    result.AddProcessed(ProcessingResultWithCount.CountType.Update);
                            }, ex =>
                            {
                                // A failed save counts against this row only; canImportFile stays
                                // true, so other rows and the recalculation still go ahead.
                                result.AddError(ex, row);
                                result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                            });
                        }
                    }

                    // The report is shown whether or not the import went ahead, so file-level
                    // errors are visible too.
                    logWindow.ShowReport(result);

                    // Recalculation runs only when no file-level check or delete failed, even if
                    // some rows failed to save.
                    if (canImportFile)
                        Recalculator.RecalcCheckEvent<DataTableCacheGetEvent>(this, null);
                });
            }
        }

        #endregion // View
    }
}
