/*
 * Moves entries' manual values ("Additional Values") between tabular files and the database, and
 * copies them automatically from a previous event of a combined event. The import and export views
 * share a base that offers an optional course filter, a checkbox list of value prototypes and a
 * descriptions toggle; choosing a course rebuilds that list and pre-selects fields. The import
 * view resolves each file row to exactly one entry by bib number or SI-Card, and the automatic
 * view reads previous-event result columns. Both hand each entry's values to ImportManualValues,
 * which validates them, builds a change set, saves it in one transaction per entry and collects
 * classes whose recalculation is run once after all entries. The export view writes a title row,
 * then one row per entry that has any selected value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using ComplexScoringConfig = GaldaVio.SiTimingBase.ComplexScoringConfig;
using ManualValue = GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTiming
{
    public static partial class ImportExportManualValuesViews
    {
        /// <summary>
        /// Shared by the view names, the prototype list label and the export file title.
        /// </summary>
        private const string NameCommon = "Additional Values";

        /// <summary>
        /// Common controls and field selection for the file import and export views; subclasses
        /// call base.DelayedBuild first, so these controls exist before their own.
        /// </summary>
        public abstract class ImportExportManualValuesViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
        {
            /// <summary>
            /// Optional filter: with no course chosen, the whole event applies.
            /// </summary>
            protected DropDownList<Course> course;
            /// <summary>
            /// Ticked prototypes, in list order, fix the order of the value columns in the file.
            /// </summary>
            protected CheckBoxList<ManualValuePrototype> manualValuePrototype;
            /// <summary>
            /// When ticked, each field gets a second column holding its description.
            /// </summary>
            protected CheckBox descriptions;

            public ImportExportManualValuesViewBase(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected  override void DelayedBuild()
            {
                course = new DropDownList<Course>(this);
                course.Label = "Course";
                // The blank option together with Required = false lets "no course" be a valid
                // choice.
                course.BlankMode = DropDownListBlankMode.AddBlankOption;
                course.ChangeDelegate = ChangeCourse;
                course.Required = false;

                manualValuePrototype = new CheckBoxList<ManualValuePrototype>(this, CheckBoxListStyle.Vertical);
                manualValuePrototype.Label = NameCommon;
                manualValuePrototype.ChangeDelegate = ChangeManualValue;

                descriptions = new CheckBox(this);
                descriptions.Label = "Include Description Column(s)";
            }

            /// <summary>
            /// Layout of file columns. The key column is created before the repeating pattern, so
            /// it precedes the field columns. Each field gets a group of one column, or two when
            /// descriptions are on. Example: 3 prototypes with descriptions give the key plus 3
            /// groups of 2, so 6 field columns. GetColumn(i, 0) is the value of field i and
            /// GetColumn(i, 1) is its description.
            /// </summary>
            protected class Columns : ColumnsBase
            {
	            public Columns(int numFields, bool descriptions) : base(false)
                {
                    Key = new Column(columns);
                    Fields = new RepeatingColumnPattern(columns, numFields, descriptions ? 2 : 1);
                }

                public Column Key { get; private set; }
                public RepeatingColumnPattern Fields { get; private set; }

                /// <summary>
                /// Single-element array holding the key column number, for error reporting.
                /// </summary>
                public int[] KeyColumnsForErrors
                {
                    get
                    {
                        return new int[] { Key.Number };
                    }
                }
            }

            protected override bool CanShowView()
            {
                bool result = base.CanShowView();

                // Relay events never show this view, whatever the base decides.
                if (DataTableCacheGet.Event.IsRelay)
                {
                    result = false;
                }

                return result;
            }
            
            /// <summary>
            /// Fills the course list with the event's courses, then builds the prototype list for
            /// the current (initially blank) course choice.
            /// </summary>
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                Event evt = DataTableCacheGet.Event;

                List<DropDownList<Course>.DropDownListData> dataCourse = new List<DropDownList<Course>.DropDownListData>();
                foreach (Course c in Course.GetCoursesForEvent(evt))
                {
                    dataCourse.Add(new DropDownList<Course>.DropDownListData(c.Name, c));
                }
                course.Data = dataCourse.ToArray();

                RefreshManualValues();
            }

            private void ChangeCourse()
            {
                RefreshManualValues();
            }

            /// <summary>
            /// Rebuilds the prototype checkboxes and their pre-selection. Prototypes of the
            /// combined event come first, followed by either the event's own prototypes (no course)
            /// or the selected course's prototypes. Pre-selection happens only for a
            /// complex-scoring course whose config lists manual value fields. A prototype is ticked
            /// when a config field has the same name and is not marked DoNotImportOnFile. Example:
            /// config fields A (DoNotImportOnFile) and B give B ticked and A unticked. Any ticks
            /// the user made are replaced by this pre-selection.
            /// </summary>
            private void RefreshManualValues()
            {
                Event evt = DataTableCacheGet.Event;

                Course courseSelected = null;
                // ValueSelected is false for the blank option, which leaves courseSelected null.
                if (course.ValueSelected)
                {
                    courseSelected = course.Value;
                }

                List<ManualValuePrototype> listManualValuePrototypes = new List<ManualValuePrototype>();
                List<ManualValuePrototype> listManualValuePrototypesSelected = new List<ManualValuePrototype>();

                listManualValuePrototypes.AddRange(ManualValuePrototype.GetManualValuePrototypes(evt.CombinedEvent));

                if (courseSelected == null)
                {
                    listManualValuePrototypes.AddRange(ManualValuePrototype.GetManualValuePrototypes(evt));
                }
                else
                {
                    foreach (ManualValuePrototype p in ManualValuePrototype.GetManualValuePrototypes(courseSelected))
                    {
                        listManualValuePrototypes.Add(p);

                        // Checked per prototype; a course without complex scoring, or with no
                        // field list, pre-selects nothing.
                        if (courseSelected.ComplexScoring && courseSelected.ComplexScoringConfig.ManualValueField != null)
                        {
                            foreach (ComplexScoringConfig.ManualValueField manualValue in courseSelected.ComplexScoringConfig.ManualValueField)
                            {
                                // Only the first config field with a matching name decides; both
                                // branches break.
                                if (manualValue.Name == p.Name)
                                {
                                    if (manualValue.DoNotImportOnFile)
                                    {
                                        break;  //  Do not pre-select - not for import
                                    }
                                    else
                                    {
                                        listManualValuePrototypesSelected.Add(p);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                
                {
                    List<CheckBoxList<ManualValuePrototype>.CheckBoxListData> listData = new List<CheckBoxList<ManualValuePrototype>.CheckBoxListData>();
                    foreach (ManualValuePrototype prototype in listManualValuePrototypes)
                    {
                        listData.Add(new CheckBoxList<ManualValuePrototype>.CheckBoxListData(prototype.DisplayNameToUse, prototype));
                    }
                    // The new items are assigned before the selection, so Value picks from the
                    // freshly built list; with no course the selection becomes empty.
                    manualValuePrototype.Data = listData.ToArray();
                    manualValuePrototype.Value = listManualValuePrototypesSelected.ToArray();
                }
            }

            /// <summary>
            /// Hook run when the ticked prototypes change; empty here, and the import view uses it
            /// to refresh the replace options.
            /// </summary>
            protected virtual void ChangeManualValue()
            {
            }
        }
    
        /// <summary>
        /// Reads a file of manual values and imports them into the matching entries, reporting the
        /// counts and errors in a log window.
        /// </summary>
        public class ImportManualValuesView : ImportExportManualValuesViewBase, IReadFileView
        {
            private ReadCsvOrExcelControl importFile;
            /// <summary>
            /// True means the key column holds bib numbers, false means SI-Card numbers.
            /// </summary>
            private DropDownList<bool> loadByBibNumber;
            /// <summary>
            /// True replaces existing values; false adds the imported value to the existing one.
            /// </summary>
            private DropDownList<bool> replace;
            private LogWindowReportable logWindow;

            public ImportManualValuesView(SiTiming application, View parentView)
                : base(application, parentView)
            {
            }

            protected override void DelayedBuild()
            {
                base.DelayedBuild();

                importFile = new ReadCsvOrExcelControl(this);

                loadByBibNumber = new DropDownList<bool>(this);
                // When cleared, the first choice is picked, so the key mode and replace mode
                // always hold a value.
                loadByBibNumber.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                loadByBibNumber.Label = "Key Used in File";

                replace = new DropDownList<bool>(this);
                replace.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                replace.Label = "Existing Values are";
                
                Button buttonAction = new Button(this);
                buttonAction.SetAction(WinAction.ReadFile);
                
                logWindow = new LogWindowReportable(this);
            }

            public override string GetName()
            {
                return "Import " + NameCommon;
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                Event evt = DataTableCacheGet.Event;

                List<DropDownList<bool>.DropDownListData> dataLoadByBibNnumber = new List<DropDownList<bool>.DropDownListData>();
                // The bib option is offered only when bib numbers apply; SI-Card is always
                // offered, so the list is never empty.
                if (evt.BibNumberApplies(false))
                {
                    dataLoadByBibNnumber.Add(new DropDownList<bool>.DropDownListData(EntryEvent.BibNumberTypeLabel(evt, false), true));
                }
                dataLoadByBibNnumber.Add(new DropDownList<bool>.DropDownListData("SI-Card", false));
                loadByBibNumber.Data = dataLoadByBibNnumber.ToArray();

                RefreshReplaceOptions();

                importFile.Configure();
            }

            protected override void ChangeManualValue()
            {
                base.ChangeManualValue();

                RefreshReplaceOptions();
            }

            /// <summary>
            /// "Added To" is offered only when exactly one prototype is ticked and that prototype
            /// supports mathematics. Example: with two fields ticked, only "Replaced" is listed.
            /// The list is rebuilt every time the ticked set changes, through ChangeManualValue.
            /// </summary>
            private void RefreshReplaceOptions()
            {
                List<DropDownList<bool>.DropDownListData> dataReplace = new List<DropDownList<bool>.DropDownListData>();
                dataReplace.Add(new DropDownList<bool>.DropDownListData("Replaced", true));
                if (manualValuePrototype.Value.Length == 1 && manualValuePrototype.Value[0].MathematicsPossible())
                {
                    dataReplace.Add(new DropDownList<bool>.DropDownListData("Added To", false));
                }
                replace.Data = dataReplace.ToArray();
            }

            /// <summary>
            /// Validates the controls, then asks for confirmation; the import runs in ok only after
            /// the user accepts.
            /// </summary>
            public void ReadFile()
            {
                if (ValidateView())
                {
                    Application.ShowQuestion("Import the file?", ok);
                }
            }

            /// <summary>
            /// Processes the rows one by one against the current event. Column positions come from
            /// the ticked prototypes and the descriptions setting. Recalculations that need
            /// coordination are deferred until every row is done.
            /// </summary>
            private void ok()
            {
                Event evt = DataTableCacheGet.Event;

                ManualValuePrototype[] prototypes = manualValuePrototype.Value;
                Columns columns = new Columns(prototypes.Length, descriptions.Value);
                CSV reader = new CSV(columns.NumberColumns);

                // The replace drop-down is true for "Replaced", so its negation is the
                // add-to-existing flag.
                ImportManualValues result = new ImportManualValues(this, prototypes, !replace.Value);
                
                foreach (CSV.Row row in reader.Rows)
                {
                    // Empty lines are skipped entirely and are not counted as processed.
                    if (!CSV.IsLineEmpty(row))
                    {
                        // Stays Error unless ImportEntry runs, so every failed lookup or key check
                        // below is counted as an error row.
                        ProcessingResultWithCount.CountType rowResult = ProcessingResultWithCount.CountType.Error;

                        bool success = true;
                        int cardNumber = 0;
                        if (loadByBibNumber.Value)
                        {
                            // Only a blank bib is rejected here; an unknown bib is caught later as
                            // "Cannot find entry".
                            if (string.IsNullOrEmpty(row.Contents[columns.Key.Number]))
                            {
                                success = false;
                                result.AddError("Blank bib number: " + row.Contents[columns.Key.Number], row);
                            }
                        }
                        else
                        {
                            if (!CardNumber.TryParse(row.Contents[columns.Key.Number], out cardNumber))
                            {
                                success = false;
                                result.AddError("SI-Card " + row.Contents[columns.Key.Number] + " is not valid.", row);
                            }
                        }

                        if (success)
                        {
                            EntryEvent[] entries;
                            if (loadByBibNumber.Value)
                            {
                                // A bib number can match several entries; that case is rejected
                                // below rather than guessed.
                                entries = EntryEvent.FindByBibNumber(evt, row.Contents[columns.Key.Number]);
                            }
                            else
                            {
                                // One entry can hold several SI-Cards with the same number, so
                                // duplicates are dropped. This keeps a single entry from being
                                // reported as "More than one entry".
                                List<EntryEvent> entriesFound = new List<EntryEvent>();
                                foreach (SiCard c in EntryEvent.GetByCardNumber(evt, cardNumber))
                                {
                                    if (!entriesFound.Contains(c.EntryEvent))
                                    {
                                        entriesFound.Add(c.EntryEvent);
                                    }
                                }

                                entries = entriesFound.ToArray();
                            }

                            // The row is imported only when exactly one entry is found, it has a
                            // class, and, if a course is chosen, that class runs on the chosen
                            // course. Otherwise one matching error is recorded.
                            if (entries.Length == 0)
                            {
                                result.AddError("Cannot find entry", row);
                            }
                            else if (entries.Length > 1)
                            {
                                result.AddError("More than one entry", row);
                            }
                            else if (entries[0].Class == null)
                            {
                                result.AddError("Entry has no class set", row);
                            }
                            else if (course.ValueSelected && entries[0].Class.Course != course.Value)
                            {
                                result.AddError("Entry is not from selected course", row);
                            }
                            else
                            {
                                // The local name descriptions shadows the checkbox field, so the
                                // checkbox is reached as this.descriptions. The array stays null
                                // when descriptions are off, and ImportEntry then leaves
                                // descriptions unset.
                                string[] values = new string[prototypes.Length];
                                string[] descriptions = null;
                                if (this.descriptions.Value)
                                {
                                    descriptions = new string[prototypes.Length];
                                }
                                for (int i = 0; i < prototypes.Length; i++)
                                {
                                    values[i] = row.Contents[columns.Fields.GetColumn(i, 0).Number];
                                    if (this.descriptions.Value)
                                    {
                                        descriptions[i] = row.Contents[columns.Fields.GetColumn(i, 1).Number];
                                    }
                                }

                                rowResult = result.ImportEntry(entries[0], values, descriptions, row);
                            }
                        }

                        // Called once per non-empty row with Error, Imported or Overwritten.
                        result.AddProcessed(rowResult);
                    }
                }

                // Classes flagged for coordinated complex-scoring recalculation are recalculated
                // once here, not once per row.
                result.DoCoordinatedRecalcs();

                logWindow.ShowReport(result);
            }
        }

        /// <summary>
        /// Writes the selected manual values of the event's entries, or of one course's entries, to
        /// a CSV file.
        /// </summary>
        public class ExportManualValuesView : ImportExportManualValuesViewBase, IWriteFileView
        {
            private CsvControl filename;

            public ExportManualValuesView(SiTiming application, View parentView)
                : base(application, parentView)
            {
            }

            protected override void DelayedBuild()
            {
                base.DelayedBuild();

                filename = new CsvControl(this, false);
                filename.Label = "Filename";

                Button buttonAction = new Button(this);
                buttonAction.SetAction(WinAction.WriteFile);
            }

            public override string GetName()
            {
                return "Export " + NameCommon;
            }

            /// <summary>
            /// The delegate builds and returns the CSV that the filename control writes under the
            /// NameCommon title.
            /// </summary>
            public void WriteFile()
            {
                filename.WriteFile(NameCommon, delegate
                    {
                        Event evt = DataTableCacheGet.Event;

                        ManualValuePrototype[] prototypes = manualValuePrototype.Value;
                        Columns columns = new Columns(prototypes.Length, descriptions.Value);
                        CSV csv = new CSV(columns.NumberColumns);
                        string[] lineTemplate = csv.CreateLineTemplate();

                        // The key title matches the key used for each data row below: the bib
                        // label when bib numbers apply, otherwise SI-Card.
                        if (evt.BibNumberApplies(false))
                        {
                            lineTemplate[columns.Key.Number] = EntryEvent.BibNumberTypeLabel(evt, false);
                        }
                        else
                        {
                            lineTemplate[columns.Key.Number] = "SI-Card Number";
                        }

                        for (int i = 0; i < prototypes.Length; i++)
                        {
                            // Value columns are titled with the prototype name and description
                            // columns with the name plus " Description", in the same layout that
                            // import reads.
                            lineTemplate[columns.Fields.GetColumn(i, 0).Number] = prototypes[i].Name;
                            if (descriptions.Value)
                            {
                                lineTemplate[columns.Fields.GetColumn(i, 1).Number] = prototypes[i].Name + " Description";
                            }
                        }

                        csv.Titles = lineTemplate;
                        
                        EntryEvent[] entries;
                        
                        // A chosen course limits the export to that course's entries; otherwise
                        // all entries of the event are taken.
                        if (course.ValueSelected)
                        {
                            entries = EntryEvent.GetEntriesByCourse(course.Value);
                        }
                        else
                        {
                            entries = EntryEvent.GetAllEntriesOnEventSiCardJoin(evt);
                        }

                        // Sorted by the same key that fills the first column.
                        if (evt.BibNumberApplies(false))
                        {
                            Array.Sort<EntryEvent>(entries, new EntryEvent.EntryEventSorter(evt, EntryEvent.SortOrder.BibNumber));
                        }
                        else
                        {
                            Array.Sort<EntryEvent>(entries, new EntryEvent.EntryEventSorter(evt, EntryEvent.SortOrder.CardNumber));
                        }

                        foreach (EntryEvent entry in entries)
                        {
                            string[] lineToAdd = csv.CreateLineTemplate();
                            bool anyManualValues = false;
                            for (int i = 0; i < prototypes.Length; i++)
                            {
                                ManualValue.IManualValue mv;
                                // Entry-event prototypes are read from the entry-event record; the
                                // others are read from the entry itself.
                                if (prototypes[i].IsEntryEvent)
                                {
                                    mv = entry.GetManualValue(prototypes[i].Name);
                                }
                                else
                                {
                                    mv = entry.Entry.GetManualValue(prototypes[i].Name);
                                }

                                if (mv != null)
                                {
                                    anyManualValues = true;

                                    lineToAdd[columns.Fields.GetColumn(i, 0).Number] = mv.StringValue(TimeFormatType.Display, evt, true);
                                    if (descriptions.Value)
                                    {
                                        lineToAdd[columns.Fields.GetColumn(i, 1).Number] = mv.Description;
                                    }
                                }
                            }
                            
                            // Entries holding none of the selected values are left out of the
                            // file.
                            if (anyManualValues)
                            {
                                if (evt.BibNumberApplies(false))
                                {
                                    lineToAdd[columns.Key.Number] = entry.BibNumberForDisplay(false).Number;
                                }
                                else
                                {
                                    // With no bib numbers and no SI-Card, no key can be written,
                                    // so the exception leaves the delegate and stops building the
                                    // file at this entry.
                                    if (entry.SiCards.Length == 0)
                                    {
                                        throw new InvalidOperationException("Cannot export entry because there are no bib numbers and entry has no SI-Cards.");
                                    }
                                    else
                                    {
                                        // When an entry has several cards, only its first card
                                        // number is written.
                                        lineToAdd[columns.Key.Number] = entry.SiCards[0].CardNumber.ToString();
                                    }
                                }

                                csv.AddLine(lineToAdd);
                            }
                        }

                        return csv;
                    });
            }            
        }

        /// <summary>
        /// Copies manual values into the last event of a combined event class from complex-scoring
        /// result columns of the event before it. Each automatic field names its source column in
        /// AutoImportFromPreviousEvent.
        /// </summary>
        public class ImportManualValuesAutomaticView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
        {
            private LogWindowReportable logWindow;
            private DropDownList<CombinedEventClass> combinedEventClass;
            
            public ImportManualValuesAutomaticView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                combinedEventClass = new DropDownList<CombinedEventClass>(this);
                combinedEventClass.Label = "Combined Event Class";

                Button buttonAction = new Button(this);
                buttonAction.SetAction(WinAction.ReadFile);

                logWindow = new LogWindowReportable(this);
            }

            public override string GetName()
            {
                return "Import " + NameCommon + " Automatic";
            }

            /// <summary>
            /// Shown only when combined results are available and at least one combined class
            /// qualifies for automatic import.
            /// </summary>
            protected override bool CanShowView()
            {
                bool result = base.CanShowView();

                if (!CombinedEventClass.CombinedResultsAvailable(DataTableCacheGet.Event) || GetCombinedEventClasses().Length == 0)
                {
                    result = false;
                }

                return result;
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                combinedEventClass.SetDataDirect(GetCombinedEventClasses());
            }

            /// <summary>
            /// A combined class qualifies when it has at least two event details, the last two
            /// courses both use complex scoring, and the last course has at least one automatic
            /// field. Example: with three events, indexes 2 and 1 are checked, and index 0 is
            /// ignored.
            /// </summary>
            private CombinedEventClass[] GetCombinedEventClasses()
            {
                List<CombinedEventClass> combinedEventClasses = new List<CombinedEventClass>();

                foreach (CombinedEventClass c in CombinedEventClass.GetCoursesClassesForResults(DataTableCacheGet.Event, false).ReturnValue)
                {
                    if (c.EventDetails.Length >= 2
                        && c.EventDetails[c.EventDetails.Length - 1].CourseClass.CourseDetails.ComplexScoring
                        && c.EventDetails[c.EventDetails.Length - 2].CourseClass.CourseDetails.ComplexScoring
                        && AutomaticFieldsForCourse(c.EventDetails[c.EventDetails.Length - 1].CourseClass.CourseDetails).Length > 0)
                    {
                        combinedEventClasses.Add(c);
                    }
                }

                return combinedEventClasses.ToArray();
            }

            /// <summary>
            /// Returns the course's manual value fields that name a previous-event column. The
            /// result is empty when the course has no complex scoring or no field list.
            /// </summary>
            private ComplexScoringConfig.ManualValueField[] AutomaticFieldsForCourse(Course course)
            {
                List<ComplexScoringConfig.ManualValueField> automaticManualValueFields = new List<ComplexScoringConfig.ManualValueField>();

                if (course.ComplexScoring && course.ComplexScoringConfig.ManualValueField != null)
                {
                    foreach (ComplexScoringConfig.ManualValueField manualValueField in course.ComplexScoringConfig.ManualValueField)
                    {
                        if (!string.IsNullOrEmpty(manualValueField.AutoImportFromPreviousEvent))
                        {
                            automaticManualValueFields.Add(manualValueField);
                        }
                    }
                }

                return automaticManualValueFields.ToArray();
            }

            public void ReadFile()
            {
                if (ValidateView())
                {
                    // Automatic fields of the last event's course, and the course prototypes whose
                    // names match one of those fields.
                    ComplexScoringConfig.ManualValueField[] manualValueFields = AutomaticFieldsForCourse(combinedEventClass.Value.EventDetails[combinedEventClass.Value.EventDetails.Length - 1].CourseClass.CourseDetails);
                    ManualValuePrototype[] prototypes = Array.FindAll<ManualValuePrototype>(ManualValuePrototype.GetManualValuePrototypes(combinedEventClass.Value.EventDetails[combinedEventClass.Value.EventDetails.Length - 1].CourseClass.CourseDetails),
                        findPrototype => Array.Exists<ComplexScoringConfig.ManualValueField>(manualValueFields, findManualValue => findPrototype.Name == findManualValue.Name));

                    // The counts differ when an automatic field has no prototype of the same name,
                    // or when names repeat; the import then stops before asking.
                    if (manualValueFields.Length != prototypes.Length)
                    {
                        Application.ShowError("Cannot get manual value prototypes to match all the automatic manual value fields.");
                        return;
                    }

                    Application.ShowQuestion("Import?", delegate
                    {
                        // Passing false makes the import replace existing values rather than add
                        // to them.
                        ImportManualValues result = new ImportManualValues(this, prototypes, false);

                        // The work runs in the background; the report is shown by the completion
                        // delegate, and an unexpected exception is only logged.
                        Application.BackgroundProcess("Importing", delegate
                        {
                            EntryEventResults previousEvents = EntryEvent.GetResults(combinedEventClass.Value.EventDetails[combinedEventClass.Value.EventDetails.Length - 2].CourseClass);
                            // Errors from computing the previous results are copied into the
                            // report before any entry is imported.
                            foreach (string error in previousEvents.Errors)
                            {
                                result.AddError(error);
                            }

                            foreach (EntryEvent entryThisEvent in combinedEventClass.Value.EventDetails[combinedEventClass.Value.EventDetails.Length - 1].CourseClass.GetEntries())
                            {
                                ProcessingResultWithCount.CountType rowResult = ProcessingResultWithCount.CountType.Error;

                                // The previous result is matched by the same Entry, i.e. the same
                                // competitor across events.
                                EntryEvent entryPrevious = Array.Find<EntryEvent>(previousEvents.ReturnValue, findPreviousResult => findPreviousResult.Entry == entryThisEvent.Entry);
                                if (entryPrevious == null)
                                {
                                    result.AddError("Cannot find previous result for " + entryThisEvent.RecordRepresentationLong);
                                }
                                else
                                {
                                    string[] values = new string[prototypes.Length];
                                    for (int i = 0; i < prototypes.Length; i++)
                                    {
                                        ExportColumn exportColumn = entryPrevious.GetComplexScoringResultExportColumn(manualValueFields[i].AutoImportFromPreviousEvent);
                                        // A missing source column leaves values[i] null.
                                        // ImportEntry treats null as an empty cell, which removes
                                        // any existing value for that field, because this import
                                        // replaces.
                                        if (exportColumn == null)
                                        {
                                            result.AddError("Cannot find column " + manualValueFields[i].AutoImportFromPreviousEvent);
                                            continue;
                                        }
                                        values[i] = exportColumn.Value(TimeFormatType.Display, false);
                                    }

                                    // No CSV row exists here, so errors are recorded without a
                                    // row.
                                    rowResult = result.ImportEntry(entryThisEvent, values, null);
                                }

                                result.AddProcessed(rowResult);
                            }

                            result.DoCoordinatedRecalcs();
                        }, delegate
                        {
                            logWindow.ShowReport(result);
                        }, delegate(Exception e)
                        {
                            Application.LogException(e);
                        });
                    });
                }
            }
        }

        private partial class ImportManualValues : ProcessingResultWithCount
        {
            /// <summary>
            /// The view whose transaction and cache context each entry's save uses.
            /// </summary>
            private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;
            /// <summary>
            /// Index i of the prototypes matches index i of the values passed to ImportEntry.
            /// </summary>
            private ManualValuePrototype[] prototypes;
            private bool addToExisting;
            /// <summary>
            /// Keyed by field index; when present, an imported string must equal one choice's
            /// ValueString to be accepted.
            /// </summary>
            private Dictionary<int, ManualValuePrototype.ManualValueChoice[]> choices;
            /// <summary>
            /// Distinct classes needing a coordinated recalculation after all entries are imported.
            /// </summary>
            private List<Class> classesForCoordinatedRecalc;

            /// <summary>
            /// Applies one entry's values across all prototypes and saves them in a single
            /// transaction. An empty cell means "no value", and an invalid cell is reported and
            /// skipped while the other fields still apply. Returns Imported or Overwritten when the
            /// save succeeds. It returns Error when the save fails, and also when nothing needed
            /// changing, for example when every cell is empty and no values exist.
            /// </summary>
            public ProcessingResultWithCount.CountType ImportEntry(EntryEvent entryEvent, string[] values, string[] descriptions, CSV.Row row = null)
            {
                ProcessingResultWithCount.CountType rowResult = ProcessingResultWithCount.CountType.Error;

                ManualValueChanges manualValueChanges = new ManualValueChanges();
                // Created once and reused for later fields. The lambda captures the shared loop
                // variable fieldNo, so each call compares against the current field's value.
                Predicate<ManualValuePrototype.ManualValueChoice> predicateFindChoice = null;

                for (int fieldNo = 0; fieldNo < prototypes.Length; fieldNo++)
                {
                    ManualValue.IManualValue mvNew = null;
                    bool success = true;

                    if (!string.IsNullOrEmpty(values[fieldNo]))
                    {
                        mvNew = prototypes[fieldNo].CreateManualValue();
                        if (descriptions != null)
                        {
                            mvNew.Description = descriptions[fieldNo];
                        }

                        // The value must parse for the event and, when the field has a choice
                        // list, must exactly match one of its choice strings.
                        if (mvNew.TrySetStringValue(entryEvent.Event, values[fieldNo], true)
                            && (!choices.ContainsKey(fieldNo)
                            || Array.Exists<ManualValuePrototype.ManualValueChoice>(choices[fieldNo], predicateFindChoice != null ? predicateFindChoice :
                            (predicateFindChoice = delegate(ManualValuePrototype.ManualValueChoice choice) { return choice.ValueString == values[fieldNo]; }))))
                        {
                            // A null-equivalent value is handled like an empty cell.
                            if (mvNew.ValueIsNullEquivalent)
                            {
                                mvNew = null;
                            }
                        }
                        else
                        {
                            AddError("Invalid value: " + values[fieldNo], row);
                            success = false;
                        }
                    }

                    if (success)
                    {
                        ManualValue.IManualValue mvExisting;
                        if (prototypes[fieldNo].IsEntryEvent)
                        {
                            mvExisting = entryEvent.GetManualValue(prototypes[fieldNo].Name);
                        }
                        else
                        {
                            mvExisting = entryEvent.Entry.GetManualValue(prototypes[fieldNo].Name);
                        }

                        // No existing value: add the new one, if any. Add mode: fold the existing
                        // value into the new one and swap them, and leave the existing value
                        // untouched when the cell is empty. Replace mode: swap in the new value,
                        // or remove the existing one when the cell is empty.
                        if (mvExisting == null)
                        {
                            if (mvNew != null)
                            {
                                manualValueChanges.AddManualValue(prototypes[fieldNo], mvNew);
                            }
                        }
                        else
                        {
                            if (addToExisting)
                            {
                                if (mvNew != null)
                                {
                                    mvNew.Add(mvExisting);
                                    manualValueChanges.ReplaceManualValue(prototypes[fieldNo], mvExisting, mvNew);
                                }
                            }
                            else
                            {
                                manualValueChanges.ReplaceManualValue(prototypes[fieldNo], mvExisting, mvNew);
                            }
                        }
                    }
                }

                if (manualValueChanges.AnyChanges)
                {
                    // Places this entry and entry event in the view cache so
                    // DataTableCacheGetEntryEvent inside the transaction resolves them; they are
                    // removed again after the transaction, whether it succeeded or failed.
                    View.DataTableCacheSetBase[] newCacheSets = DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(view, entryEvent);

                    // The first delegate performs the save, the second runs on success and the
                    // third on failure; on failure rowResult stays Error and the exception is
                    // recorded against the row.
                    view.RunTransaction(delegate(DataTransaction transaction)
                    {
                        ChangeManualValues(transaction, new DataTableCacheGetEntryEvent(view), manualValueChanges);
                    }, delegate
                    {
                        rowResult = manualValueChanges.RowResult;

                        // Entries whose result needs coordinated complex scoring register their
                        // class once for DoCoordinatedRecalcs.
                        if (entryEvent.ResultCalculationError == EntryEvent.ResultCalculationErrorType.ComplexScoringCoordinationRequired)
                        {
                            if (!classesForCoordinatedRecalc.Contains(entryEvent.Class))
                            {
                                classesForCoordinatedRecalc.Add(entryEvent.Class);
                            }
                        }
                    }, delegate(Exception e)
                    {
                        view.Application.LogExceptionNonVocal(e);
                        AddError(e, row);
                    });

                    foreach (View.DataTableCacheSetBase newCacheSet in newCacheSets)
                    {
                        newCacheSet.RemoveFromCache();
                    }
                }

                return rowResult;
            }

            /// <summary>
            /// Applies the change set to the entry event fetched through the cache set placed in
            /// ImportEntry.
            /// </summary>
            private void ChangeManualValues(DataTransaction transaction, DataTableCacheGetEntryEvent getEntryEvent, ManualValueChanges manualValueChanges)
            {
                manualValueChanges.Save(transaction, getEntryEvent.EntryEvent);
            }

            /// <summary>
            /// The automatic import passes no row, so errors are recorded without one.
            /// </summary>
            public void AddError(string error, CSV.Row row)
            {
                if (row == null)
                {
                    base.AddError(error);
                }
                else
                {
                    base.AddError(error, row);
                }
            }

            public void AddError(Exception e, CSV.Row row)
            {
                if (row == null)
                {
                    base.AddError(e);
                }
                else
                {
                    base.AddError(e, row);
                }
            }

            /// <summary>
            /// Recalculates each collected class once, routing recalculation errors into this
            /// report; call it after all entries are imported.
            /// </summary>
            public void DoCoordinatedRecalcs()
            {
                if (classesForCoordinatedRecalc.Count > 0)
                {
                    foreach (Class c in classesForCoordinatedRecalc)
                    {
                        c.Recalc(this.AddError);
                    }
                }
            }

            /// <summary>
            /// Per-entry change set, kept in separate lists for values stored on the entry and
            /// values stored on the entry event.
            /// </summary>
            private class ManualValueChanges
            {
                private int importedCount = 0;
                private int overwrittenCount = 0;

                private List<ManualValue.IManualValue> addEntryMaster = new List<ManualValue.IManualValue>();
                private List<ManualValue.IManualValue> removeEntryMaster = new List<ManualValue.IManualValue>();
                private List<ManualValue.IManualValue> addEntryEvent = new List<ManualValue.IManualValue>();
                private List<ManualValue.IManualValue> removeEntryEvent = new List<ManualValue.IManualValue>();

                public void AddManualValue(ManualValuePrototype prototype, ManualValue.IManualValue manualValue)
                {
                    importedCount++;

                    if (prototype.IsEntryEvent)
                    {
                        addEntryEvent.Add(manualValue);
                    }
                    else
                    {
                        addEntryMaster.Add(manualValue);
                    }
                }

                public void RemoveManualValue(ManualValuePrototype prototype, ManualValue.IManualValue manualValue)
                {
                    if (prototype.IsEntryEvent)
                    {
                        removeEntryEvent.Add(manualValue);
                    }
                    else
                    {
                        removeEntryMaster.Add(manualValue);
                    }
                }

                /// <summary>
                /// Counts as an overwrite. A non-null replacement also goes through AddManualValue,
                /// so importedCount rises too. Example: one new field plus one replaced field give
                /// importedCount 2 and overwrittenCount 1, so RowResult is Overwritten.
                /// </summary>
                public void ReplaceManualValue(ManualValuePrototype prototype, ManualValue.IManualValue existingManualValue, ManualValue.IManualValue newManualValue)
                {
                    overwrittenCount++;

                    RemoveManualValue(prototype, existingManualValue);
                    if (newManualValue != null)
                    {
                        AddManualValue(prototype, newManualValue);
                    }
                }

                /// <summary>
                /// A replacement by an empty cell only removes a value, but it still counts,
                /// through overwrittenCount.
                /// </summary>
                public bool AnyChanges
                {
                    get
                    {
                        return importedCount > 0 || overwrittenCount > 0;
                    }
                }

                /// <summary>
                /// For each record, removals run before additions so a replaced value is gone
                /// before its successor is added. A record is saved only when it has changes, and
                /// both saves use the caller's transaction.
                /// </summary>
                public void Save(DataTransaction transaction, EntryEvent entryEvent)
                {
                    if (addEntryMaster.Count > 0 || removeEntryMaster.Count > 0)
                    {
                        foreach (ManualValue.IManualValue manualValue in removeEntryMaster)
                        {
                            entryEvent.Entry.RemoveManualValue(manualValue);
                        }
                        foreach (ManualValue.IManualValue manualValue in addEntryMaster)
                        {
                            entryEvent.Entry.AddManualValue(manualValue);
                        }

                        entryEvent.Entry.Save(transaction);
                    }

                    if (addEntryEvent.Count > 0 || removeEntryEvent.Count > 0)
                    {
                        foreach (ManualValue.IManualValue manualValue in removeEntryEvent)
                        {
                            entryEvent.RemoveManualValue(manualValue);
                        }
                        foreach (ManualValue.IManualValue manualValue in addEntryEvent)
                        {
                            entryEvent.AddManualValue(manualValue);
                        }

                        entryEvent.Save(transaction);
                    }
                }

                /// <summary>
                /// Any overwrite in the entry makes the whole row Overwritten; otherwise it is
                /// Imported.
                /// </summary>
                public ProcessingResultWithCount.CountType RowResult
                {
                    get
                    {
                        if (overwrittenCount == 0)
                        {
                            return CountType.Imported;
                        }
                        else
                        {
                            return CountType.Overwritten;
                        }
                    }
                }
            }
        }
    }
}
